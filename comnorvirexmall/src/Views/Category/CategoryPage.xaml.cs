/*
 * Builds the category browsing page: a first-level category list on the left, and on the right
 * either a second-level category panel or a brand panel made of logos and named brand groups. Each
 * request goes through NetHelper.GetStringByUrl with an AsyncMsg whose Completion handler parses
 * the response and updates views on the main thread. Selecting a first-level entry decides which
 * right-hand panel is visible and starts its request. level2Msg and brandMsg hold the most recent
 * request of each kind, so only its response reaches the screen. A single TapGestureRecognizer
 * serves the footer buttons and the search icon.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.CommonView;
using com.norvirex.mall.Views.Shop;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.Category
{
    public partial class CategoryPage : ContentPage
    {

        private List<ProductCatagory> _Level1Data;
        /// <summary>
        /// The getter creates an empty list on first read without touching the list view, so only
        /// the setter binds data to listview_btn.
        /// </summary>
        public List<ProductCatagory> Level1Data
        {
            get
            {
                if (_Level1Data == null)
                {
                    _Level1Data = new List<ProductCatagory>();
                }
                return _Level1Data;
            }
            set
            {
                _Level1Data = value;
                this.listview_btn.ItemsSource = _Level1Data;
            }
        }
        /// <summary>
        /// One recognizer is shared by every footer button and the search image; Tgr_Tapped tells
        /// them apart by comparing the sender.
        /// </summary>
        private TapGestureRecognizer tgr = new TapGestureRecognizer();
        /// <summary>
        /// Starts true so the first OnAppearing loads data; it is then cleared, so returning to the
        /// page keeps the loaded lists instead of requesting them again.
        /// </summary>
        private bool loadLocker = true;
        iHUD ihud = DependencyService.Get<iHUD>();
        //最近一次的子分类与品牌请求，较早请求的应答不再加入
        AsyncMsg level2Msg, brandMsg;

        /// <summary>
        /// The recognizer's handler is attached before it is added to the views, so every tap on
        /// them reaches Tgr_Tapped.
        /// </summary>
        public CategoryPage()
		{
			InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;
            btn_Footer_home.GestureRecognizers.Add(tgr);
            btn_Footer_tip.GestureRecognizers.Add(tgr);
            btn_Footer_cate.GestureRecognizers.Add(tgr);
            btn_Footer_cart.GestureRecognizers.Add(tgr);
            btn_Footer_center.GestureRecognizers.Add(tgr);
            img_sear.GestureRecognizers.Add(tgr);
        }

        /// <summary>
        /// On first appearance this requests the first-level categories and also preloads the brand
        /// panel.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (loadLocker)
            {
                Load_LevelData();
                LoadBrand();
                this.loadLocker = false;
            }
        }
        /// <summary>
        /// Requests the top-level categories under parent 0 and binds them to the left list once
        /// they arrive.
        /// </summary>
        private void Load_LevelData()
        {

            AsyncMsg msg = new AsyncMsg();
            var url = Common.appDomain + "productcatagory/0";
            // Parsing and binding both run on the main thread, because assigning Level1Data sets
            // the list view's ItemsSource.
            msg.Completion += (senders, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var HttpResult = NetHelper.LoadTry<ProductCatagory>(senders, "productcatagory");
                    if (HttpResult.Count > 0)
                    {
                        NetHelper.s = "h";
                        // The first entry is painted Silver to look selected, matching the
                        // colouring list_item applies; this does not request its second-level
                        // data.
                        HttpResult[0].bColor = Color.Silver;
                        this.Level1Data = HttpResult;
                    }
                });
            };
            NetHelper.GetStringByUrl(url, msg);
        }
        /// <summary>
        /// Replaces the second-level panel with the children of cateID. The old panel is cleared at
        /// once, so it stays empty until a non-empty response arrives; only the response to the
        /// latest selection is added.
        /// </summary>
        private void Load_Level2Data(int cateID)
        {
            AsyncMsg msg = level2Msg = new AsyncMsg();
            this.vStack.Children.Clear();
            var url = Common.appDomain + "productcatagory/" + cateID;
            NetHelper.GetStringByUrl(url, msg);
            // The response is sorted by OrderID before the view is built, so the server's order
            // does not decide the display order.
            msg.Completion += (senders, ee) =>
            {
                var HttpResult = NetHelper.LoadTry<ProductCatagory>(senders, "productcatagory");
                if (HttpResult.Count > 0)
                {
                    CategoryView categoryView = new CategoryView();
                    categoryView.Level2Data = HttpResult.OrderBy(a => a.OrderID).ToList<ProductCatagory>();
                    Device.BeginInvokeOnMainThread(() =>
                   {
                       // The comparison runs on the main thread, so a response from an earlier
                       // selection is dropped even if it arrives after a newer request started.
                       if (msg == level2Msg)
                           this.vStack.Children.Add(categoryView);
                   });
                }
            };
        }
        /// <summary>
        /// Runs when the selection changes; a null SelectedItem, as when the selection is cleared,
        /// is ignored.
        /// </summary>
        private void list_item(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                ProductCatagory item = (ProductCatagory)((ListView)sender).SelectedItem;

                // The entry with this exact name shows the brand panel and rebuilds it; any other
                // entry shows the second-level panel for its ID.
                if (item.Name == "品牌")
                {
                    this.vStack.IsVisible = false;
                    this.GroupedView.IsVisible = true;
                    LoadBrand();
                }
                else
                {
                    this.vStack.IsVisible = true;
                    this.GroupedView.IsVisible = false;
                    int C1ID = item.ID;
                    Load_Level2Data(C1ID);
                }


                // Colours are set by reference comparison: the selected entry becomes Silver and
                // every other entry White, so exactly one entry looks selected.
                foreach (ProductCatagory c1 in Level1Data)
                {
                    if (e.SelectedItem == c1)
                        c1.bColor = Color.Silver;
                    else
                        c1.bColor = Color.White;
                }
            }
        }
        void Search_clicked(object sender, EventArgs e)
        {

            // Unlike the image-tap search, this path does not refuse blank text.
            var keyWords = (sear_name.Text ?? string.Empty).ToString();
            Task.Delay(2000);
            // Unlike the image tap, this leaves the typed text in the search box.
            ViewHelper.OpenPage(new CategoryListPage
            {
                PageSource = "S",
                SearchName = keyWords
            }, false);
        }

        /// <summary>
        /// Returning true marks the back press as handled, so instead of the default single pop the
        /// app goes straight back to its root page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {

            ViewHelper.AppNavigationPage.Navigation.PopToRootAsync();
            return true;
        }

        #region 底部按钮
        /// <summary>
        /// Each check is a separate if, but one sender can match only one view; btn_Footer_cate has
        /// no branch, so tapping it does nothing.
        /// </summary>
        void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(btn_Footer_home))
            {
                ViewHelper.AppNavigationPage.Navigation.PopToRootAsync();
            }
            if (sender.Equals(btn_Footer_tip))
            {
                ViewHelper.AgentListPage.PageSource = "Daili";
                ViewHelper.OpenPage(ViewHelper.AgentListPage, false);
            }

            if (sender.Equals(btn_Footer_cart))
            {
                OpenCartPage();
            }
            if (sender.Equals(btn_Footer_center))
            {
                // Without a login the shared LoginPage opens; the cart path instead creates a new
                // LoginPage with JumpPage set.
                if (!LoginClass.IsLogin)
                {
                    ViewHelper.OpenPage(ViewHelper.LoginPage, false);
                }
                else
                {
                    ViewHelper.OpenPage(ViewHelper.CenterPage, false);
                }
            }
            if (sender.Equals(img_sear))
            {
                var keyWords = (sear_name.Text ?? string.Empty).ToString();
                // Text that is empty or only whitespace shows a toast instead of opening the
                // search results.
                if (!string.IsNullOrWhiteSpace(keyWords.Trim()))
                {
                    CategoryListPage categoryListPage = new CategoryListPage();
                    categoryListPage.PageSource = "S";
                    categoryListPage.SearchName = keyWords;
                    // The box is cleared before navigating, so the old keywords are gone when the
                    // user comes back.
                    sear_name.Text = string.Empty;
                    ViewHelper.OpenPage(categoryListPage, false);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.ihud.Show_Toast("请输入搜索内容");
                    });
                }
            }
        }
        #endregion
        /// <summary>
        /// Public, so other code can open the cart with the same login check.
        /// </summary>
        public void OpenCartPage()
        {
            if (!LoginClass.IsLogin)
            {
                ViewHelper.OpenPage(new LoginPage { JumpPage = this }, false);
            }
            else
            {
                ViewHelper.OpenPage(ViewHelper.CartPage, false);
            }
        }


        /// <summary>
        /// Rebuilds both brand sections from scratch. Clearing first, and building only from the
        /// latest call's response, stops repeated calls, such as reselecting the brand entry, from
        /// stacking duplicate content.
        /// </summary>
        public void LoadBrand()
        {
            Stack_Header.Children.Clear();
            Stack_Concent.Children.Clear();
            AsyncMsg msg = brandMsg = new AsyncMsg();
            var url = Common.appDomain + "product/GetPinPai";
            msg.Completion += (senders, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (msg != brandMsg) return;
                    // Parsing happens only after the stale check, so an outdated response is never
                    // processed.
                    var HttpResult = NetHelper.LoadTry<DataList>(senders, "DataList");
                    if (HttpResult.Count > 0)
                    {
                        List<DataList> groups = new List<DataList>();
                        List<Brand> logoBrands = new List<Brand>();
                        // The group named "pinpai" supplies the logo grid; every other group
                        // becomes a titled text section, keeping the server's order.
                        foreach (var item in HttpResult)
                        {
                            if (item.name == "pinpai")
                            {
                                foreach (var pinpai in item.data)
                                {
                                    logoBrands.Add(pinpai);
                                }
                                continue;
                            }
                            groups.Add(item);
                        }
                        #region Header
                        Grid headerGrid = new Grid
                        {
                            RowSpacing = 0,
                            ColumnSpacing = 2,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand
                        };
                        // Column and row indexes for the logo grid, three logos per row.
                        int I_C = 0;
                        int I_R = 0;
                        for (int i = 0; i < logoBrands.Count; i++)
                        {
                            var tg = new TapGestureRecognizer();
                            // Each side is (ScreenWidth - 130) / 3; for a width of 430 that gives
                            // 100. The brand is stored as BindingContext for the tap handler.
                            Image img = new Image { Source = logoBrands[i].Logo, Aspect = Aspect.AspectFit ,BindingContext= logoBrands[i],HeightRequest= (App.ScreenWidth - 130) / 3, WidthRequest = (App.ScreenWidth - 130) / 3, HorizontalOptions=LayoutOptions.FillAndExpand, VerticalOptions=LayoutOptions.FillAndExpand};
                            img.GestureRecognizers.Add(tg);
                            tg.Tapped += (object sender, EventArgs e) =>
                            {
                                // The brand is read from the tapped image rather than
                                // logoBrands[i], because i is one variable shared by the whole
                                // loop and would point past the end by the time of a tap.
                                Brand b = (Brand)((Image)sender).BindingContext; 
                                // WebSite, when not blank, is used as the store ID for a shop
                                // page; otherwise Keywords starts a search; if both are blank the
                                // tap does nothing.
                                if (!string.IsNullOrWhiteSpace(b.WebSite))
                                {
                                    ViewHelper.OpenPage(new ShopDetailsPage
                                    {
                                        StoreID = b.WebSite.ToString()
                                    });
                                }
                                else if (!string.IsNullOrWhiteSpace(b.Keywords))
                                {
                                    ViewHelper.OpenPage(new CategoryListPage
                                    {
                                        SearchName = b.Keywords.ToString(),
                                        PageSource = "S"
                                    });
                                }
                            };
                            headerGrid.Children.Add(img, I_C, I_R);
                            I_C++;
                            // After column 2 the column wraps to 0 and the row advances; five
                            // logos go to (0,0), (1,0), (2,0), (0,1), (1,1).
                            if (I_C > 2)
                            {
                                I_C = 0;
                                I_R++;
                            }
                        }
                        Stack_Header.Children.Add(headerGrid);
                        #endregion

                        #region Content
                        // All group sections go into one stack, which is added to Stack_Concent
                        // after the loop.
                        StackLayout contentStack = new StackLayout
                        {
                            Padding = new Thickness(15, 20, 0, 0),
                            Spacing = 0,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand
                        };
                        for (int i = 0; i < groups.Count; i++)
                        {
                            // A bold title row for the group, followed by one label per brand in
                            // it.
                            Label l_nmae = new Label
                            {
                                Text = "  " + groups[i].name,
                                TextColor = Color.Black,
                                FontAttributes = FontAttributes.Bold,
                                FontSize = Controls.Style.FontSize,
                                HeightRequest = 40,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions=LayoutOptions.Fill,
                                VerticalTextAlignment=TextAlignment.Center
                            };
                            contentStack.Children.Add(l_nmae);
                            for (int j = 0; j < groups[i].data.Count; j++)
                            {
                                var tg = new TapGestureRecognizer();
                                Label label = new Label
                                {
                                    Text = groups[i].data[j].Name,
                                    FontSize = Controls.Style.ThreeFontSize,
                                    BackgroundColor = Color.Transparent,
                                    TextColor = Color.Black,
                                    HeightRequest = 30,
                                    VerticalOptions=LayoutOptions.Fill,
                                    VerticalTextAlignment=TextAlignment.Center    ,BindingContext=groups[i].data[j],
                                };
                                label.GestureRecognizers.Add(tg);
                                // Same navigation rule as the logo taps, with the brand taken from
                                // the tapped label's BindingContext.
                                tg.Tapped += (object sender, EventArgs e) =>
                                 {
                                     Brand b = (Brand)((Label)sender).BindingContext;
                                     if (!string.IsNullOrWhiteSpace(b.WebSite))
                                     {
                                         ViewHelper.OpenPage(new ShopDetailsPage
                                         {
                                             StoreID = b.WebSite.ToString()
                                         });
                                     }
                                     else if (!string.IsNullOrWhiteSpace(b.Keywords))
                                     {
                                         ViewHelper.OpenPage(new CategoryListPage
                                         {
                                             PageSource = "S",
                                             SearchName = b.Keywords.ToString()
                                         });
                                     }
                                 };
                                contentStack.Children.Add(label);
                            }
                        }
                        Stack_Concent.Children.Add(contentStack);
                        #endregion    
                    }
                    else
                    {
                        // An empty or unparsable brand response leaves both sections empty, since
                        // they were cleared when the call began.
                        ihud.Show_Toast("获取数据失败");
                    }
                });
            };
            // The request starts only after the Completion handler is attached, so the handler is
            // in place before any response can arrive.
            Helpers.NetHelper.GetStringByUrl(url, msg);
        }
    }
    /// <summary>
    /// Shape of one entry in the brand response: a group name and the brands in it.
    /// </summary>
    public class DataList
    {
        public string name { get; set; }
        public List<Brand> data { get; set; }
    }
    /// <summary>
    /// A list of brands that also carries a group name.
    /// </summary>
    public class Brand_Group : List<Brand>
    {
        public string name { get; set; }
    }
}
