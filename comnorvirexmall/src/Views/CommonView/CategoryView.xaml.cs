/*
 * Builds a category browser from the second-level categories assigned to Level2Data. Each
 * assignment fires one request per category, and each reply with rows adds a title label and a
 * three-column grid of sub-category labels to Stack_Level. The requests run independently, so
 * sections are appended in the order replies arrive, and this code never removes earlier sections.
 * Tapping a visible label opens CategoryListPage with that entry's code, its text as the name and
 * PageSource "L".
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.Category;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.CommonView
{
    public partial class CategoryView : ContentView
    {
        /// <summary>
        /// Null until first read or first assignment.
        /// </summary>
        private List<ProductCatagory> _Level2Data;

        /// <summary>
        /// The getter never returns null. Assigning starts the GetLevlel3 requests, so the value
        /// must not be null, and each assignment adds one more section per category on top of what
        /// is already shown.
        /// </summary>
        public List<ProductCatagory> Level2Data
        {
            get
            {
                if (_Level2Data == null)
                {
                    _Level2Data = new List<ProductCatagory>();
                }
                return _Level2Data;
            }
            set
            {
                _Level2Data = value;
                if (_Level2Data.Count > 0)
                {
                    foreach (var model in _Level2Data)
                    {
                        GetLevlel3(model.ID,model.Name);
                    }
                }
            }
        }
        iHUD ihud = DependencyService.Get<iHUD>();
        public CategoryView()
        {
            InitializeComponent();
        }
        //查询分类的下级数据
        void GetLevlel3(int cateID,string Name)
        {
            // Fetches the sub-categories of cateID and, when any come back, renders them under a
            // title showing Name; an empty reply adds nothing and shows no toast.
            AsyncMsg amsg = new AsyncMsg();
            var Url = Common.appDomain + "productcatagorynew/" + cateID;
            amsg.Completion += delegate (object senders, string ee)
            {
                // Each CatagoryNew row carries up to three entries, Name1 to Name3 with codes
                // code1 to code3, one per grid column.
                List<CatagoryNew> categoryRows = NetHelper.LoadTry<CatagoryNew>(senders, "productcatagory");
                if (categoryRows.Count > 0)
                {
                    // The toast appears only once data has arrived and is dismissed after the
                    // section is added, so it covers the time spent building labels.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("加载中,请稍候");
                    });
                    Label lbl_Title = new Label
                    {
                        Text = Name,
                        TextColor = Color.FromHex("#555555"),
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontSize = Controls.Style.TitleFontSize
                    };
                    // Cells are addressed by column and row in Children.Add, and no row or column
                    // definitions are set here.
                    Grid grid = new Grid
                    {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.Fill,
                        RowSpacing = 2,
                        ColumnSpacing = 2
                    };
                    // row advances once per CatagoryNew and column stays 0, so entries land in
                    // columns 0, 1 and 2 of that row; 7 entries sent as 3 rows fill 3, 3 and 1
                    // visible cells.
                    int row = 0;
                    int column = 0;
                    for (int j = 0; j < categoryRows.Count; j++)
                    {
                        //第一列
                        if (categoryRows[j].Name1 != null)
                        {
                            // The tap handler reads ClassId and Text from the tapped label itself,
                            // so it needs nothing captured from the loop.
                            Label lbl_1 = new Label
                            {
                                Text = categoryRows[j].Name1,
                                BackgroundColor = Color.White,
                                VerticalOptions = LayoutOptions.Fill,
                                HeightRequest = 30,
                                ClassId = categoryRows[j].code1,
                                VerticalTextAlignment = TextAlignment.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                                TextColor = Color.FromHex("#555555"),
                                FontSize = Controls.Style.ThreeFontSize,
                            };
                            grid.Children.Add(lbl_1, column, row);
                            TapGestureRecognizer opgl = new TapGestureRecognizer();
                            opgl.Tapped += (sender, e) =>
                            {
                                var label = sender as Label;
                                string ClassCode = label.ClassId;
                                ViewHelper.OpenPage(new CategoryListPage() { LevelCode = ClassCode, LevelName = label.Text, PageSource = "L" });
                            };
                            lbl_1.GestureRecognizers.Add(opgl);
                        }
                        else
                        {
                            // A null name still gets a label in its cell, hidden and with no tap
                            // recognizer.
                            Label lbl_1 = new Label
                            {
                                Text = categoryRows[j].Name1,
                                BackgroundColor = Color.White,
                                VerticalOptions = LayoutOptions.Fill,
                                HeightRequest = 30,
                                ClassId = categoryRows[j].code1,
                                VerticalTextAlignment = TextAlignment.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                                TextColor = Color.FromHex("#555555"),
                                FontSize = Controls.Style.FontSize,
                                IsVisible=false
                            };
                            grid.Children.Add(lbl_1, column, row);
                        }

                        //第二列
                        if (categoryRows[j].Name2 != null)
                        {
                            // The second entry goes to column 1 under the same rules as the first.
                            Label lbl_2 = new Label
                            {
                                Text = categoryRows[j].Name2,
                                BackgroundColor = Color.White,
                                VerticalOptions = LayoutOptions.Fill,
                                HeightRequest = 30,
                                ClassId = categoryRows[j].code2,
                                VerticalTextAlignment = TextAlignment.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                                TextColor = Color.FromHex("#555555"),
                                FontSize = Controls.Style.ThreeFontSize
                            };
                            grid.Children.Add(lbl_2, column + 1, row);
                            TapGestureRecognizer opgl = new TapGestureRecognizer();
                            opgl.Tapped += (sender, e) =>
                            {
                                var label = sender as Label;
                                string ClassCode = label.ClassId;
                                ViewHelper.OpenPage(new CategoryListPage() { LevelCode = ClassCode, LevelName = label.Text, PageSource = "L" });
                            };
                            lbl_2.GestureRecognizers.Add(opgl);
                        }
                        else
                        {
                            Label lbl_2 = new Label
                            {
                                Text = categoryRows[j].Name2,
                                BackgroundColor = Color.White,
                                VerticalOptions = LayoutOptions.Fill,
                                HeightRequest = 30,
                                ClassId = categoryRows[j].code2,
                                VerticalTextAlignment = TextAlignment.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                                TextColor = Color.FromHex("#555555"),
                                FontSize = Controls.Style.FontSize,
                                IsVisible=false
                            };
                            grid.Children.Add(lbl_2, column + 1, row);
                        }

                        //第三列
                        if (categoryRows[j].Name3 != null)
                        {
                            // The third entry goes to column 2 under the same rules.
                            Label lbl_3 = new Label
                            {
                                Text = categoryRows[j].Name3,
                                BackgroundColor = Color.White,
                                VerticalOptions = LayoutOptions.Fill,
                                HeightRequest = 30,
                                ClassId = categoryRows[j].code3,
                                VerticalTextAlignment = TextAlignment.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                                TextColor = Color.FromHex("#555555"),
                                FontSize = Controls.Style.ThreeFontSize
                            };
                            grid.Children.Add(lbl_3, column + 2, row);
                            TapGestureRecognizer opgl = new TapGestureRecognizer();
                            opgl.Tapped += (sender, e) =>
                            {
                                var label = sender as Label;
                                string ClassCode = label.ClassId;
                                ViewHelper.OpenPage(new CategoryListPage() { LevelCode = ClassCode, LevelName = label.Text, PageSource = "L" });
                            };
                            lbl_3.GestureRecognizers.Add(opgl);
                        }
                        else
                        {
                            Label lbl_3 = new Label
                            {
                                Text = categoryRows[j].Name3,
                                BackgroundColor = Color.White,
                                VerticalOptions = LayoutOptions.Fill,
                                HeightRequest = 30,
                                ClassId = categoryRows[j].code3,
                                VerticalTextAlignment = TextAlignment.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                                TextColor = Color.FromHex("#555555"),
                                FontSize = Controls.Style.ThreeFontSize,
                                IsVisible=false
                            };
                            grid.Children.Add(lbl_3, column + 2, row);
                        }

                        // The next CatagoryNew goes one grid row lower.
                        row = row + 1;
                    }
                    // Title and grid are added in one main-thread action, so each title sits
                    // directly above its own grid even when replies to several requests arrive
                    // close together.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Stack_Level.Children.Add(lbl_Title);
                        Stack_Level.Children.Add(grid);
                        ihud.Dismiss();
                    });
                }
            };
            // Starts the request; all rendering happens in the completion handler registered
            // above.
            NetHelper.GetStringByUrl(Url, amsg);
        }
    }
}
