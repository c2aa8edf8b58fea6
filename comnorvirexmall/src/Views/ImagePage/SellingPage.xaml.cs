/*
 * Shows a two-column grid of all products, fetched once from the server, where tapping a card
 * opens the product details page. OnAppearing calls LoadData only on the first appearance.
 * LoadData shows a HUD message, downloads and parses the product list and dismisses the HUD. It
 * then deals the products in turn into a left Grid and a right Grid, held by stack_l and stack_r,
 * which are added to searchList. Each card keeps its product Guid in a hidden Label that its tap
 * handler reads back. When the list is empty and nothing has been shown before, lblNoResult is
 * shown instead.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.Category;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.ImagePage
{
    public partial class SellingPage : ContentPage
    {
        public string LevelCode { get; set; }
        /// <summary>
        /// Set to true by the first non-empty load, so the "no result" label is only shown while no
        /// products have ever been displayed.
        /// </summary>
        private bool HasData = false;
        private int pageIndex = 1;
        private bool locker = true;
        /// <summary>
        /// Starts true and is cleared after the first LoadData call, so later OnAppearing calls,
        /// such as returning from a details page, do not fetch and rebuild the list again.
        /// </summary>
        private bool loadLocker = true;
        /// <summary>
        /// Platform HUD resolved through DependencyService in the constructor; LoadData uses it for
        /// the loading message, so the constructor must run first.
        /// </summary>
        iHUD ihud;
        /// <summary>
        /// Page-level recognizer used only for the close image; each product card gets its own new
        /// local recognizer in LoadData instead.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        private string CateName = string.Empty;
        /// <summary>
        /// Each column is half the screen wide, e.g. 180 on a 360-wide screen; both columns are
        /// created once and filled by the single LoadData run.
        /// </summary>
        private StackLayout stack_l = new StackLayout() { WidthRequest = App.ScreenWidth / 2 };
        private StackLayout stack_r = new StackLayout() { WidthRequest = App.ScreenWidth / 2 };
        public SellingPage()
        {
            InitializeComponent();
            ihud = DependencyService.Get<iHUD>();
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            //初始化 设置返回点击事件监听
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
        }

        private void Tgr_Tapped(object sender, EventArgs e)
        {
            // The shared recognizer is attached only to img_Close, so this check passes for close
            // taps and the method does nothing for any other sender.
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
                return;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reading and clearing the flag here keeps the fetch to once per page instance even
            // though OnAppearing fires every time the page becomes visible.
            if (loadLocker)
            {
                LoadData(pageIndex);
                loadLocker = false;
            }
        }
        /// <summary>
        /// The pageIndex parameter shadows the field of the same name; the call from OnAppearing
        /// passes the field's value, 1.
        /// </summary>
        private async void LoadData(int pageIndex)
        {
            string url = Common.appDomain + "product/indexallProduct";
            // The HUD is shown through the main-thread dispatcher before the request starts, and
            // it is dismissed the same way after parsing whether or not the request succeeded.
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Show_StatusMessage("加载中...");
            });
            string strResult = string.Empty;
            try
            {
                // Any exception from the request is swallowed here, leaving strResult empty.
                strResult = await NetHelper.GetStringByUrl(url);
            }
            catch
            {

            }
            // An empty or failed response, or a body without a "Data" array of products, yields an
            // empty list, which leads to the "no result" branch.
            List<Product> datas = NetHelper.LoadTry<Product>(strResult, "Data");
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Dismiss();
            });

            // With no products, the page keeps whatever is already shown, and only reveals the "no
            // result" label if nothing was shown before.
            if (datas.Count > 0)
            {
                HasData = true;
                lblNoResult.IsVisible = false;
                // The index overload of Where deals products alternately: with five products,
                // indices 0, 2, 4 go left and 1, 3 go right, so the left column has at most one
                // card more. The projection renames ThumbImage to sImage and ShopPrice to
                // shopPrice.
                var leftProducts = datas.Where((d, i) => i % 2 == 0).Select(d => new { d.Guid, sImage = d.ThumbImage, d.Name, shopPrice = d.ShopPrice, d.MarketPrice }).ToList();
                var rightProducts = datas.Where((d, i) => i % 2 != 0).Select(d => new { d.Guid, sImage = d.ThumbImage, d.Name, shopPrice = d.ShopPrice, d.MarketPrice }).ToList();
                // pageIndex starts at 1 and is never changed, so this branch
                // always runs when data arrives.
                if (pageIndex > 0)
                {
                    // One Grid per column; each card goes in column 0, row i, so cards stack
                    // vertically in list order.
                    Grid leftGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill };
                    for (int i = 0; i < leftProducts.Count; i++)
                    {
                        RelativeLayout RL = new RelativeLayout();
                        StackLayout St = new StackLayout()
                        {
                            Spacing = 2,
                            Children = {
                                new Image() {

                                // Image size depends on the screen width, e.g. 360 gives a height
                                // of (360-20)/2-30 = 140 and a width of 120.
                                Source=leftProducts[i].sImage,
                                HeightRequest= ( App.ScreenWidth-20)/2-30,
                                WidthRequest = ( App.ScreenWidth-20)/2-50,
                                Aspect=Aspect.Fill,
                            },
                                new StackLayout()
                                {
                                    Orientation=StackOrientation.Vertical,
                                    Children = {
                                        new MultiLineLabel()
                                {

                                    Text = leftProducts[i].Name,
                                    TextColor = Color.Black,
                                    VerticalTextAlignment=TextAlignment.Center,
                                    FontSize=com.norvirex.mall.Controls.Style.TwoFontSize,
                                    LineBreakMode=LineBreakMode.TailTruncation,
                                    Lines=2
                                },
                                new Label()
                                {

                                    Text = "¥"+leftProducts[i].MarketPrice.ToString("0.##"),
                                    TextColor=Color.Black,
                                    VerticalTextAlignment=TextAlignment.Center,
                                    HorizontalTextAlignment=TextAlignment.Start,
                                    FontSize=com.norvirex.mall.Controls.Style.TwoFontSize,
                                }
                                    },

                                },
                                new Label()
                                {

                                    Text = leftProducts[i].Guid.ToString(),
                                    IsVisible=false
                                },

                            },

                        };
                        // Both constraints multiply by zero, so St sits at the top-left corner of
                        // the RelativeLayout.
                        RL.Children.Add(St, Constraint.RelativeToParent((parent) => { return parent.X * 0; }), Constraint.RelativeToParent((parent) => { return parent.Y * 0; }));
                        // The shop price is drawn in white, centered over the tag image in the
                        // Grid below, while the market price is shown in black under the name.
                        StackLayout priceSt = new StackLayout()
                        {
                            Spacing = 3,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            Children = {
                                 new Label()
                                {
                                    Text = "¥"+leftProducts[i].shopPrice.ToString("0.##"),
                                    TextColor = Color.White,
                                    HorizontalTextAlignment=TextAlignment.Center,
                                     VerticalTextAlignment=TextAlignment.Start,
                                     HorizontalOptions=LayoutOptions.Center,
                                     VerticalOptions=LayoutOptions.CenterAndExpand,
                                    FontSize=com.norvirex.mall.Controls.Style.FourFontSize
                                }
                            },
                        };
                        // Both children go into row 0, column 0 by default, so the price stack
                        // overlaps the tag icon.
                        Grid Grid = new Grid()
                        {
                            Children = {
                            new Image()
                            {
                                Source=ImageSource.FromFile("icon_tally.png"),
                                HeightRequest=60,
                                WidthRequest=60
                            },
                            priceSt,
                        },
                            RowSpacing = 0,
                        };
                        // Both children span two rows, so the icon and price stay stacked in the
                        // same cell across the whole height of the Grid.
                        Grid.SetRowSpan(Grid.Children[0], 2);
                        Grid.SetRowSpan(Grid.Children[1], 2);
                        // Places the price tag over the top-right of the card: for a layout 160
                        // wide, x = 96 and width = 64, with a height of 30% of the layout's
                        // height.
                        RL.Children.Add(Grid, Constraint.RelativeToParent((parent) => { return parent.Width * 0.6; }), Constraint.RelativeToParent((parent) => { return parent.Height * 0; }), Constraint.RelativeToParent((parent) => { return parent.Width * 0.4; }), Constraint.RelativeToParent((parent) => { return parent.Height * 0.3; }));
                        // The outer stack's padding of 1 with a light grey background frames the
                        // white, 10-padded card with a one-unit grey border.
                        StackLayout outerStack = new StackLayout()
                        {
                            Children = {
                            new StackLayout()
                            {
                                Children={RL},
                                Padding=new Thickness(10,10,10,10),
                                BackgroundColor=Color.White
                            },
                        },

                            Padding = new Thickness(1, 1, 1, 1),
                            BackgroundColor = Color.FromHex("#f0f0f0"),
                        };
                        leftGrid.Children.Add(outerStack, 0, i);

                        // A new recognizer is made for each card, so each tap reports its own St
                        // as the sender.
                        TapGestureRecognizer tgr = new TapGestureRecognizer();
                        tgr.Tapped += (sender, e) =>
                        {
                            // Reads the Guid from the tapped card's hidden label instead of
                            // capturing leftProducts[i] in the closure; a change to St's child
                            // order breaks this cast.
                            string guid = ((Label)((StackLayout)sender).Children[2]).Text;
                            ViewHelper.OpenPage(new ProductDetailsPage()
                            {
                                ProductGuid = guid.ToString()
                            });
                        };
                        St.GestureRecognizers.Add(tgr);

                    }

                    // The left column is filled completely before the right column is built.
                    stack_l.Children.Add(leftGrid);

                    // The right column repeats the left column's card layout for the odd-indexed
                    // products.
                    Grid rightGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill };
                    for (int i = 0; i < rightProducts.Count; i++)
                    {
                        StackLayout St = new StackLayout()
                        {
                            Spacing = 2,
                            Children = {
                                new Image() {

                                Source=rightProducts[i].sImage,
                                HeightRequest= ( App.ScreenWidth-20)/2-30,
                                WidthRequest = ( App.ScreenWidth-20)/2-50,
                                Aspect=Aspect.Fill,
                            },
                                new StackLayout()
                                {
                                    Orientation=StackOrientation.Vertical,
                                    Children = {
                                        new MultiLineLabel()
                                {

                                    Text = rightProducts[i].Name,
                                    TextColor = Color.Black,
                                    VerticalTextAlignment=TextAlignment.Center,
                                    FontSize=com.norvirex.mall.Controls.Style.TwoFontSize,
                                    LineBreakMode=LineBreakMode.TailTruncation,
                                    Lines=2
                                },
                                new Label()
                                {

                                    Text = "¥"+rightProducts[i].MarketPrice.ToString("0.##"),
                                    TextColor=Color.Black,
                                    VerticalTextAlignment=TextAlignment.Center,
                                    HorizontalTextAlignment=TextAlignment.Start,
                                    FontSize=com.norvirex.mall.Controls.Style.TwoFontSize,
                                }
                                    },

                                },
                                new Label()
                                {

                                    Text = rightProducts[i].Guid.ToString(),
                                    IsVisible=false
                                },

                            },

                        };
                        RelativeLayout RL = new RelativeLayout();
                        // Here the RelativeLayout is created after St, unlike the left column, but
                        // St is still placed at the top-left corner in the same way.
                        RL.Children.Add(St, Constraint.RelativeToParent((parent) => { return parent.X * 0; }), Constraint.RelativeToParent((parent) => { return parent.Y * 0; }));
                        StackLayout priceSt = new StackLayout()
                        {
                            Spacing = 3,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            Children = {
                                 new Label()
                                {
                                    Text = "¥"+rightProducts[i].shopPrice.ToString("0.##"),
                                    TextColor = Color.White,
                                    HorizontalTextAlignment=TextAlignment.Center,
                                     VerticalTextAlignment=TextAlignment.Start,
                                     HorizontalOptions=LayoutOptions.CenterAndExpand,
                                     VerticalOptions=LayoutOptions.CenterAndExpand,
                                    FontSize=com.norvirex.mall.Controls.Style.FourFontSize
                                }
                            },
                        };
                        Grid Grid = new Grid()
                        {
                            Children = {
                            new Image()
                            {
                                Source=ImageSource.FromFile("icon_tally.png"),
                                HeightRequest=60,
                                WidthRequest=60
                            },
                            priceSt,
                        },
                            RowSpacing = 0,
                        };
                        Grid.SetRowSpan(Grid.Children[0], 2);
                        Grid.SetRowSpan(Grid.Children[1], 2);
                        RL.Children.Add(Grid, Constraint.RelativeToParent((parent) => { return parent.Width * 0.6; }), Constraint.RelativeToParent((parent) => { return parent.Height * 0; }), Constraint.RelativeToParent((parent) => { return parent.Width * 0.4; }), Constraint.RelativeToParent((parent) => { return parent.Height * 0.3; }));
                        StackLayout outerStack = new StackLayout()
                        {
                            Children = {
                            new StackLayout()
                            {
                                Children={RL},
                                Padding=new Thickness(10,10,10,10),
                                BackgroundColor=Color.White
                            },
                        },

                            Padding = new Thickness(1, 1, 1, 1),
                            BackgroundColor = Color.FromHex("#f0f0f0"),
                        };
                        // Row i of the right column holds product 2i+1 of the full list, next to
                        // product 2i in the left column.
                        rightGrid.Children.Add(outerStack, 0, i);

                        TapGestureRecognizer tgr = new TapGestureRecognizer();
                        tgr.Tapped += (sender, e) =>
                        {
                            // The same Children[2] lookup as in the left column, so both columns
                            // must keep the hidden Guid label as St's third child.
                            string guid = ((Label)((StackLayout)sender).Children[2]).Text;
                            ViewHelper.OpenPage(new ProductDetailsPage()
                            {
                                ProductGuid = guid.ToString()
                            });
                        };
                        St.GestureRecognizers.Add(tgr);

                    }
                    stack_r.Children.Add(rightGrid);
                    // The left stack is added before the right one, so the even-indexed products
                    // come first in searchList.
                    searchList.Children.Add(stack_l);
                    searchList.Children.Add(stack_r);
                }

                //更改状态 允许加载数据
                locker = true;
            }
            else if (!HasData)
            {
                // Reached only when the first and only load returns no products, because HasData
                // is still false.
                lblNoResult.IsVisible = true;
                lblNoResult.Text = string.Format("抱歉，没有找到的相关信息");
            }

        }
    }
}
