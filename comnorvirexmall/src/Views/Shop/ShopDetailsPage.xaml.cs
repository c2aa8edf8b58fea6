/*
 * Shows one shop's page. On first appearance it fetches the shop's details by StoreID and the
 * first page of its products, then lays the products out in two columns, alternating items between
 * a left and a right stack. Scrolling past the bottom requests the next page, and the locked flag
 * keeps it to one request until a page returns products. Buttons switch the product source between
 * all products, new products, a category picked from a grid of the shop's categories, or the
 * shop's vouchers; the product switches reset to page 1 and clear both columns. Header, search,
 * sharing and collect taps share one recognizer and one handler, and every network reply comes
 * back through AsyncMsg.Completion and is marshalled to the main thread before it touches the UI.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Models;
using com.norvirex.mall.Helpers;
using Newtonsoft.Json.Linq;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.Index;
using com.norvirex.mall.Views.Category;

namespace com.norvirex.mall.Views.Shop
{
    public partial class ShopDetailsPage : ContentPage
    {

        /// <summary>
        /// 1-based page number put into product requests. Scrolling increments it; search, category
        /// and the all/new buttons set it back to 1.
        /// </summary>
        int pageIndex = 1;
        /// <summary>
        /// Set once any page returns products and not cleared by any reset path, so the no-products
        /// label can only appear if no page has ever returned products.
        /// </summary>
        bool HasData;
        /// <summary>
        /// Code and MemLoginID come from the tapped category and are used only in the "Category"
        /// request URL.
        /// </summary>
        string Code;
        string MemLoginID;
        /// <summary>
        /// Banner URL from the shop details reply, reused as the image for every share target.
        /// </summary>
        public string Orimg { get; set; }
        public string ShopName { get; set; }
        /// <summary>
        /// Must be set by the code opening the page before it appears; it goes into the details,
        /// product search, collect and share URLs.
        /// </summary>
        public string StoreID = string.Empty;
        /// <summary>
        /// Filled from the details reply and used in the category URL, so a category request made
        /// before that reply arrives uses the empty string.
        /// </summary>
        public string StoreName = string.Empty;
        public string VoucherGuid { get; set; }
        // 控制是否需要再次加载 仅限加载
        bool locked = true;
        // 请求列表
        string loadUrl = string.Empty;
        /// <summary>
        /// Current product source tag: "all", "Category" or "sx". Scrolling reuses it so the next
        /// page comes from the same source, and LoadData treats any tag other than "all" or
        /// "Category" as new products (isnew=1).
        /// </summary>
        string cate = string.Empty;
        // HUD 接口
        iHUD ihud = DependencyService.Get<iHUD>();
        // 分享
        iWX iwx = DependencyService.Get<iWX>();

        // QQ
        iQQ iqq = DependencyService.Get<iQQ>();
        // 轻触
        TapGestureRecognizer tgr = new TapGestureRecognizer();

        /// <summary>
        /// True until the first OnAppearing has loaded data; later appearances, such as returning
        /// from a product page, keep the list already shown.
        /// </summary>
        bool loadLocker = true;

        /// <summary>
        /// The two product columns, each half the screen width. Each page appends a new Grid to
        /// each column instead of rebuilding it, and the reset paths clear their children.
        /// </summary>
        StackLayout stack_l = new StackLayout() { WidthRequest = App.ScreenWidth / 2 };
        StackLayout stack_r = new StackLayout() { WidthRequest = App.ScreenWidth / 2 };
        /// <summary>
        /// One TapGestureRecognizer instance is attached to all the header and share controls, so
        /// Tgr_Tapped has to tell them apart by comparing the sender with each control.
        /// </summary>
        public ShopDetailsPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;
            img_Return.GestureRecognizers.Add(tgr);
            img_CollectShop.GestureRecognizers.Add(tgr);
            pic_Search.GestureRecognizers.Add(tgr);
            stak_fenglei.GestureRecognizers.Add(tgr);
            img_ShopLogo.GestureRecognizers.Add(tgr);
            Stack_HY.GestureRecognizers.Add(tgr);
            Stack_KJ.GestureRecognizers.Add(tgr);
            Stack_WXF.GestureRecognizers.Add(tgr);
            Stack_WXQ.GestureRecognizers.Add(tgr);
            st_black.GestureRecognizers.Add(tgr);
            st_fenxiang.GestureRecognizers.Add(tgr);
            img_Share_Close.GestureRecognizers.Add(tgr);
            img_server.GestureRecognizers.Add(tgr);
            list_DownMoney.ItemTapped += List_DownMoney_ItemTapped;
            scro_All.Scrolled += Scro_All_Scrolled;
        }

        /// <summary>
        /// ItemTapped hands over the ShopVoucher bound in the list's ItemsSource; its Guid is
        /// stored in VoucherGuid before the claim request, which reads that property.
        /// </summary>
        private void List_DownMoney_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = (ShopVoucher)e.Item;
            VoucherGuid = item.Guid.ToString();

            OPen_Voucher();
        }
        /// <summary>
        /// Claims the voucher in VoucherGuid for the logged-in member. When nobody is logged in, no
        /// request is made and the login page is opened with this page and the type "ShopVoucher".
        /// </summary>
        public void OPen_Voucher()
        {
            if (LoginClass.IsLogin)
            {
                string url = Common.appDomain + "addmembervoucher/?memloginid=" + LoginClass.Login_MemLoginID + "&VoucherGuid=" + VoucherGuid;
                string Release = "";
                AsyncMsg asyncm = new AsyncMsg();
                asyncm.Completion += (async, ess) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Release = async.ToString();
                        // The reply's "result" code picks the message: 0 not found, 1 expired, 2
                        // all claimed, 3 a request to leave some for other customers, 4 success, 5
                        // failure. Any other code shows nothing.
                        Newtonsoft.Json.Linq.JObject jo = NetHelper.LoadTryTwo(Release);
                        string resultCode = jo["result"].ToString();
                        if (!string.IsNullOrEmpty(jo.ToString())&&jo["result"].ToString()=="0")
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Error("优惠券不存在");
                            });
                        }
                       else if (jo["result"].ToString() == "1")
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Toast("优惠券已过期");
                            });
                        }
                        else if (jo["result"].ToString() == "2")
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Toast("抱歉，优惠券已被领完");
                            });
                        }
                        else if (jo["result"].ToString() == "3")
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Toast("请手下留情，给其他顾客留点吧");
                            });
                        }
                        else if (jo["result"].ToString() == "4")
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Success("领取成功");
                            });
                        }
                        else if (jo["result"].ToString() == "5")
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Error("领取失败");
                            });
                        }
                    });

                };
                NetHelper.GetStringByUrl(url, asyncm);
            }
            else
            {
                //跳转登录页面
                ViewHelper.OpenPage(new LoginPage() { JumpPage = this, JumpType = "ShopVoucher" });
            }
        }
        /// <summary>
        /// Requests vouchers by the shop name shown in lab_ShopName, not by StoreID, so it depends
        /// on ShopDetailData having filled that label.
        /// </summary>
        private void LoadVoucher()
        {
            string url = Common.appDomain + "shopvoucher/" +lab_ShopName.Text;
            AsyncMsg asyncm = new AsyncMsg();
            asyncm.Completion += (obj, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    List<ShopVoucher> list = NetHelper.LoadTry<ShopVoucher>(obj, "shopvoucher");
                    // Adds display fields to each voucher: ShowTime is ModifyTime as two-digit
                    // month and day joined by a dot, and ConditionsMoneyData is the threshold
                    // amount as text for binding.
                    for (int i = 0; i < list.Count; i++)
                    {
                        list[i].ShowTime = list[i].ModifyTime.ToString("MM.dd");
                        list[i].ConditionsMoneyData = list[i].ConditionsMoney.ToString();
                    }
                    list_DownMoney.ItemsSource = list;
                });

            };
            NetHelper.GetStringByUrl(url, asyncm);
        }
        // 生命周期
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The header background is sized from the screen width; for example, a width of 375
            // gives 375 × 0.47 = 176.25.
            Grid_Background.HeightRequest = App.ScreenWidth * 0.47;
            if (loadLocker)
            {
                // The details request and the first product request run at the same time. The
                // product search needs only StoreID, so it does not wait for the shop name.
                ShopDetailData();
                // 仅加载首页数据
                ety_Search.Text = "";
                // The search box is emptied first, so the first load is the unfiltered "all" list
                // sorted by sales.
                var search = ety_Search.Text.Trim();
                LoadData("all",pageIndex, StoreID, search);
                cate = "all";
                loadLocker = false;
            }


            // Hides the Stack_HY and Stack_KJ share options when running on iOS.
            if (Device.OS == TargetPlatform.iOS)
            {
                Stack_HY.IsVisible = false;
                Stack_KJ.IsVisible = false;
            }

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Dismisses the HUD so a loading indicator left by an unfinished request does not stay
            // over the next page.
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Dismiss();
            });
        }
        private void Scro_All_Scrolled(object sender, ScrolledEventArgs e)
        {

            // Fires only when scrolled beyond the bottom. For example, with content 2000 high and
            // a viewport of 600, ScrollY must exceed 1400. locked is cleared here and set again
            // only when a page returns products, so after an empty or "empty" reply further
            // scrolling loads nothing until a later LoadData returns products.
            if ((scro_All.ScrollY > (scro_All.ContentSize.Height - scro_All.Height))
                   && locked)
            {
                pageIndex++;
                var search = ety_Search.Text.Trim();
                LoadData(cate, pageIndex, StoreID, search);
                locked = false;



            }
        }
        /// <summary>
        /// Builds the category overlay: a 6-column grid of square cells, each a seventh of the
        /// screen width. It needs StoreName from the details reply.
        /// </summary>
        public void ShopproductCategoryData()
        {
            string url = Common.appDomain + "shopproductcategory/" + StoreName;
            AsyncMsg asyncm = new AsyncMsg();
            asyncm.Completion += (obj, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    List<ShopProductCategory> cates = NetHelper.LoadTry<ShopProductCategory>(obj, "shopproductcategory");

                    if (cates.Count > 0)
                    {
                        stak_fenglei.Children.Clear();
                        stak_fenglei.IsVisible = true;
                        stak_bg.IsVisible = true;
                        Grid grid = new Grid()
                        {
                            RowSpacing = 5,
                            ColumnSpacing = 5,
                            BackgroundColor = Xamarin.Forms.Color.Transparent,
                            Padding = new Thickness(5, 5, 5, 0),
                        };
                        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(App.ScreenWidth / 7) });
                        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(App.ScreenWidth / 7) });
                        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(App.ScreenWidth / 7) });
                        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(App.ScreenWidth / 7) });
                        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(App.ScreenWidth / 7) });
                        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(App.ScreenWidth / 7) });

                        // Row count is the ceiling of count / 6. For example, 13 categories give
                        // 13 / 6 = 2 with remainder 1, so 3 rows.
                        int row = cates.Count / 6;
                        if (cates.Count % 6 != 0)
                        {
                            row++;
                        }

                        for (int j = 0; j < row; j++)
                        {
                            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(App.ScreenWidth / 7) });
                        }
                        int columnIndex = 0;
                        int rowIndex = 0;
                        for (int i = 0; i < cates.Count; i++)
                        {

                            // The category is stored as the cell's BindingContext so the
                            // shared-style tap lambda can read it back from the sender.
                            StackLayout serck = new StackLayout() { BackgroundColor = Color.White, BindingContext = cates[i] };
                            Label labCateName = new Label()
                            {
                                Text = cates[i].Name,
                                TextColor = Color.Black,
                                HeightRequest = App.ScreenWidth / 7,
                                WidthRequest = App.ScreenWidth / 7,
                                VerticalTextAlignment = TextAlignment.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                                FontSize = 10,
                            };
                            serck.Children.Add(labCateName);
                            grid.Children.Add(serck, columnIndex, rowIndex);
                            columnIndex++;
                            // Cells fill left to right; after column index 5 the next cell starts
                            // a new row at column 0.
                            if (columnIndex > 5)
                            {
                                columnIndex = 0;
                                rowIndex++;
                            }

                            TapGestureRecognizer tap = new TapGestureRecognizer();
                            serck.GestureRecognizers.Add(tap);
                            // Choosing a category hides the overlay and the vouchers, clears both
                            // columns and restarts at page 1 with the "Category" source. The
                            // search text is cleared because the category URL carries no name
                            // filter.
                            tap.Tapped += (senders, e) =>
                            {
                                var category = (ShopProductCategory)((StackLayout)senders).BindingContext;
                                Code = category.Code;
                                MemLoginID = category.MemLoginID;
                                stak_fenglei.IsVisible = false;
                                stak_bg.IsVisible = false;
                                list_DownMoney.IsVisible = false;
                                cate = "Category";
                                stack_l.Children.Clear();
                                stack_r.Children.Clear();
                                pageIndex = 1;
                                ety_Search.Text = "";
                                var search = ety_Search.Text.Trim();
                                LoadData("Category", pageIndex, StoreID, search);
                            };
                        }

                        stak_fenglei.Children.Add(grid);
                    }
                    else
                    {
                        // An empty category list hides the overlay and its dimmed background
                        // instead of showing an empty grid.
                        stak_fenglei.IsVisible = false;
                        stak_bg.IsVisible = false;
                    }

                });

            };
            NetHelper.GetStringByUrl(url, asyncm);
        }
        /// <summary>
        /// Loads the shop's banner and name. StoreName feeds the category URL and lab_ShopName
        /// feeds the voucher URL, so those requests depend on this reply.
        /// </summary>
        private void ShopDetailData()
        {
            string url = Common.appDomain + "shopsinfo/" + StoreID;
            AsyncMsg asyncm = new AsyncMsg();
            asyncm.Completion += (obj, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    JObject json = NetHelper.LoadTryTwo(obj.ToString());
                    // An empty JSON object leaves the header unchanged. Otherwise the reply must
                    // contain Shop.Banner and Shop.ShopName.
                    if (json.Count > 0)
                    {
                        img_ShopLogo.Source = json["Shop"]["Banner"].ToString();
                        Orimg = json["Shop"]["Banner"].ToString();
                        StoreName = json["Shop"]["ShopName"].ToString();
                        lab_ShopName.Text = StoreName;
                        // The share title is a fixed prefix followed by the shop name.
                        ShopName = "示例商城·" + json["Shop"]["ShopName"].ToString();
                    }
                });

            };
            NetHelper.GetStringByUrl(url, asyncm);
        }
        /// <summary>
        /// Requests one page of 10 products and appends it to the columns. The pageIndex parameter
        /// hides the field, so the first-page check in the callback uses the value passed for this
        /// request. The "Category" URL uses MemLoginID and Code and ignores the search text and
        /// StoreID; the other two escape the search text and differ only in isnew.
        /// </summary>
        private void LoadData(string tag, int pageIndex, string StoreID, string strSearch)
        {
            if (tag == "all")
            {
                loadUrl = Common.appDomain + "product/search2/-1?sorts=SaleNumber&isASC=true&pageIndex=" + pageIndex + "&pageCount=10&name=" + Uri.EscapeDataString(strSearch) + "&shopid=" + StoreID + "&isnew=0";
            }
            else if (tag == "Category")
            {
                loadUrl = Common.appDomain + "shopproductbycategory/?shopmemloginid=" + MemLoginID + "&code=" + Code + "&sorts=ModifyTime&isASC=true&pageIndex=" + pageIndex + "&pageCount=10";
            }
            else
            {
                loadUrl = Common.appDomain + "product/search2/-1?sorts=SaleNumber&isASC=true&pageIndex=" + pageIndex + "&pageCount=10&name=" + Uri.EscapeDataString(strSearch) + "&shopid=" + StoreID + "&isnew=1";
            }
            // The results panel and loading HUD are shown before the request, and every reply path
            // dismisses the HUD.
            searchList.IsVisible = true;
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Show_StatusMessage("加载中...");
            });
            AsyncMsg asyncm = new AsyncMsg();
            asyncm.Completion += (obj, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Any reply containing the substring "empty" is treated as no more products,
                    // before any parsing.
                    if (obj.ToString().Contains("empty"))
                    {
                        // Only an empty first page clears the columns; past the last page the
                        // products already shown stay.
                        if (pageIndex == 1)
                        {
                            stack_l.Children.Clear();
                            stack_r.Children.Clear();
                        }
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Dismiss();

                        });
                        return;
                    }

                    // Products are read from the reply's "Data" array.
                    var products = NetHelper.LoadTry<Product>(obj, "Data");
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Dismiss();

                    });
                    if (products.Count > 0)
                    {
                        lab_NoShop.IsVisible = false;
                        HasData = true;
                        // Products are split by index parity. With 10 products, indexes 0, 2, 4,
                        // 6, 8 go left and 1, 3, 5, 7, 9 go right; with 7 products, left gets 4
                        // and right gets 3.
                        List<ProductCell<Guid, string, string, decimal, decimal>> leftProducts = products
                            .Where((d, index) => index % 2 == 0)
                            .Select(d => new ProductCell<Guid, string, string, decimal, decimal>(d.Guid, d.ThumbImage, d.Name, d.ShopPrice, d.MarketPrice)).ToList();
                        List<ProductCell<Guid, string, string, decimal, decimal>> rightProducts = products
                            .Where((d, index) => index % 2 != 0)
                            .Select(d => new ProductCell<Guid, string, string, decimal, decimal>(d.Guid, d.ThumbImage, d.Name, d.ShopPrice, d.MarketPrice)).ToList();



                        // Each page gets its own one-column Grid, stacked below the grids of
                        // earlier pages in stack_l.
                        Grid leftGrid = new Grid()
                        {
                            RowSpacing = 10
                        };
                        for (int i = 0; i < leftProducts.Count; i++)
                        {
                            StackLayout summ = new StackLayout()
                            {
                                Spacing = 0
                            };
                            // The image height comes from the screen width; for example, 375 gives
                            // (375 − 20) / 2 − 30 = 147.5.
                            summ.Children.Add(new Image()
                            {
                                Source = leftProducts[i].sImage,
                                HeightRequest = (App.ScreenWidth - 20) / 2 - 30,
                                Aspect = Aspect.Fill
                            });
                            summ.Children.Add(new StackLayout()
                            {
                                Orientation = StackOrientation.Vertical,
                                Children = {
                                    new Label()
                                    {
                                        Text = leftProducts[i].Name,
                                        TextColor = Color.FromHex("#666666"),
                                        VerticalTextAlignment = TextAlignment.Center,
                                        FontSize = Controls.Style.TwoFontSize,
                                        LineBreakMode = LineBreakMode.TailTruncation,
                                        HeightRequest = 40
                                    },
                                    new StackLayout()
                                    {
                                        Orientation = StackOrientation.Horizontal,
                                        Spacing = 0,
                                        Children =
                                        {
                                            new Label()
                                            {
                                                // The "0.##" format drops trailing zeros: 12.50
                                                // shows as ¥12.5 and 12.00 as ¥12.
                                                Text = "¥" +leftProducts[i].shopPrice.ToString("0.##"),
                                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                                FontSize = Controls.Style.DistributionFontSize,
                                                TextColor = Color.FromHex("#c83015"),
                                                VerticalOptions= LayoutOptions.EndAndExpand
                                            }
                                        }
                                    }
                                }
                            });
                            // A hidden label carries the product Guid as the cell's third child.
                            // The tap handler reads it by position (Children[2]), so inserting or
                            // reordering children would break navigation.
                            summ.Children.Add(new Label()
                            {
                                Text = leftProducts[i].Guid.ToString(),
                                IsVisible = false
                            });
                            leftGrid.Children.Add(summ, 0, i);
                            TapGestureRecognizer tap = new TapGestureRecognizer();
                            summ.GestureRecognizers.Add(tap);
                            tap.Tapped += (sender, e) =>
                            {
                                // The sender is the tapped cell, so the Guid comes from that cell
                                // rather than from a loop variable captured in the lambda.
                                var pid = ((Label)(((StackLayout)sender).Children[2])).Text;
                                ViewHelper.OpenPage(new ProductDetailsPage() { ProductGuid = pid.ToString() });
                            };
                        }

                        stack_l.Children.Add(leftGrid);
                        // The right column is built the same way from the odd-indexed products.
                        Grid rightGrid = new Grid()
                        {
                            RowSpacing = 10
                        };
                        for (int i = 0; i < rightProducts.Count; i++)
                        {
                            StackLayout summ = new StackLayout()
                            {
                                Spacing = 0
                            };
                            summ.Children.Add(new Image()
                            {
                                Source = rightProducts[i].sImage,
                                HeightRequest = (App.ScreenWidth - 20) / 2 - 30,
                                Aspect = Aspect.Fill
                            });
                            summ.Children.Add(new StackLayout()
                            {
                                Orientation = StackOrientation.Vertical,
                                Children = {
                                    new Label()
                                    {
                                        Text = rightProducts[i].Name,
                                        TextColor = Color.FromHex("#666666"),
                                        VerticalTextAlignment = TextAlignment.Center,
                                        FontSize = Controls.Style.TwoFontSize,
                                        LineBreakMode = LineBreakMode.TailTruncation,
                                        HeightRequest = 40
                                    },
                                    new StackLayout()
                                    {
                                        Orientation = StackOrientation.Horizontal,
                                        Spacing = 0,
                                        Children =
                                        {
                                            new Label()
                                            {
                                                Text = "¥" +rightProducts[i].shopPrice.ToString("0.##"),
                                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                                FontSize = Controls.Style.DistributionFontSize,
                                                TextColor = Color.FromHex("#c83015"),
                                                VerticalOptions= LayoutOptions.EndAndExpand
                                            }
                                        }
                                    }
                                }
                            });
                            summ.Children.Add(new Label()
                            {
                                Text = rightProducts[i].Guid.ToString(),
                                IsVisible = false
                            });
                            rightGrid.Children.Add(summ, 0, i);
                            TapGestureRecognizer tap = new TapGestureRecognizer();
                            tap.Tapped += (sender, e) =>
                            {
                                var pid = ((Label)(((StackLayout)sender).Children[2])).Text;
                                ViewHelper.OpenPage(new ProductDetailsPage() { ProductGuid = pid.ToString() });
                            };
                            summ.GestureRecognizers.Add(tap);
                        }

                        stack_r.Children.Add(rightGrid);
                        // The two columns join the results panel once, on the first load with products.
                        if (!searchList.Children.Contains(stack_l))
                        {
                            searchList.Children.Add(stack_l);
                            searchList.Children.Add(stack_r);
                        }
                        // Re-enables scroll paging only after a page has delivered products.
                        locked = true;
                    }
                    else
                    {
                        if (!HasData)
                        {
                            // Shown only when no page has ever returned products; an empty later
                            // page keeps the products already shown.
                            lab_NoShop.IsVisible = true;
                        }
                    }

                });

            };
            NetHelper.GetStringByUrl(loadUrl, asyncm);
        }
        /// <summary>
        /// Dispatches on the button's Text, so the button captions in the layout must match these
        /// exact strings.
        /// </summary>
        private void btn_fenglei(object sender, EventArgs e)
        {
            var bt = (Button)sender;
            if (bt.Text == "商品分类")
            {
                // The category button toggles the overlay: if it is showing, it is hidden;
                // otherwise the categories are fetched, and the overlay only appears if the list
                // is non-empty.
                stak_fenglei.Children.Clear();
                if (stak_fenglei.IsVisible)
                {
                    stak_fenglei.IsVisible = false;
                    stak_bg.IsVisible = false;
                }
                else
                {
                    ShopproductCategoryData();
                }
            }
            // Resets to the unfiltered sales-sorted list from page 1.
            if (bt.Text == "全部商品")
            {
                searchList.IsVisible = true;
                stak_fenglei.IsVisible = false;
                stak_bg.IsVisible = false;
                list_DownMoney.IsVisible = false;
                stack_l.Children.Clear();
                stack_r.Children.Clear();
                pageIndex = 1;
                cate = "all";
                ety_Search.Text = "";
                var search = ety_Search.Text.Trim();
                LoadData(cate, pageIndex, StoreID, search);
            }
            if (bt.Text == "新品上架")
            {
                searchList.IsVisible = true;
                stak_fenglei.IsVisible = false;
                stak_bg.IsVisible = false;
                list_DownMoney.IsVisible = false;
                stack_l.Children.Clear();
                stack_r.Children.Clear();
                pageIndex = 1;
                // "sx" falls into LoadData's final branch, which requests with isnew=1.
                cate = "sx";
                ety_Search.Text = "";
                var search = ety_Search.Text.Trim();
                LoadData(cate, pageIndex, StoreID, search);
            }
            if (bt.Text == "优惠券")
            {
                // The voucher view only swaps visibility and loads vouchers. It leaves cate and
                // pageIndex alone, and scrolling can still request product pages for the hidden
                // list.
                searchList.IsVisible = false;
                list_DownMoney.IsVisible = true;
                LoadVoucher();
            }

        }
        private void Tgr_Tapped(object sender, EventArgs e)
        {

            // Each control is checked with its own if rather than else-if; a sender that matches
            // no control does nothing.
            if (sender.Equals(img_Return))
            {
                ViewHelper.ClosePage();
            }

            if (sender.Equals(img_CollectShop))
            {
                // Collecting requires login; otherwise the login page opens with this page as
                // JumpPage.
                if (LoginClass.IsLogin)
                {
                    CollectShop();
                }
                else
                {
                    ViewHelper.OpenPage(new LoginPage() { JumpPage = this });
                }
            }
            // Search keeps the typed text, switches to the "all" source and restarts from page 1
            // with cleared columns.
            if (sender.Equals(pic_Search))
            {
                stack_l.Children.Clear();
                stack_r.Children.Clear();
                pageIndex = 1;
                var search = ety_Search.Text.Trim();
                list_DownMoney.IsVisible = false;
                cate = "all";
                LoadData("all", pageIndex, StoreID, search);
            }
            if (sender.Equals(stak_fenglei))
            {
                stak_fenglei.IsVisible = false;
                stak_bg.IsVisible = false;
            }
            if (sender.Equals(img_ShopLogo))
            {
                // Tapping the shop logo opens the share panel and its dimmed backdrop.
                if (st_fenxiang.IsVisible == false)
                {
                    st_fenxiang.IsVisible = true;
                    st_black.IsVisible = true;
                }
            }
            if (sender.Equals(img_Share_Close))
            {
                st_fenxiang.IsVisible = false;
                st_black.IsVisible = false;
            }
            if (sender.Equals(Stack_WXF))
            {
                // Each share target links to the same shop page built from wfxDomain and StoreID.
                // The title is ShopName and the image is Orimg, so sharing before the details
                // reply arrives sends empty values.
                var urlString = Common.wfxDomain + "ShopIndex.aspx?id=" + StoreID;
                // The iwx service gets the scene "Chat" here and "Friends" below; the iqq calls
                // get "hy" and "kj".
                iwx.shareWebPage(urlString, ShopName, LoginClass.Product_Name, "Chat", Orimg);
            }
            if (sender.Equals(Stack_WXQ))
            {
                var urlString = Common.wfxDomain + "ShopIndex.aspx?id=" + StoreID;
                iwx.shareWebPage(urlString, ShopName, LoginClass.Product_Name, "Friends", Orimg);
            }
            if (sender.Equals(Stack_HY))
            {
                var urlString = Common.wfxDomain + "ShopIndex.aspx?id=" + StoreID;
                iqq.QQShare(urlString, ShopName, LoginClass.Product_Name, Orimg, "hy");
            }

            if (sender.Equals(Stack_KJ))
            {
                var urlString = Common.wfxDomain + "ShopIndex.aspx?id=" + StoreID;
                iqq.QQShare(urlString, ShopName, LoginClass.Product_Name, Orimg, "kj");
            }
            if (sender.Equals(img_Share_Close))
            {
                st_fenxiang.IsVisible = false;
                st_black.IsVisible = false;
            }
            if(sender.Equals(img_server))
            {
                // Opens a URL through the platform's iOpenUrl service.
                DependencyService.Get<iOpenUrl>().OpenLocalUrl();
            }
        }
        /// <summary>
        /// Toggles collection of this shop. It first asks the server whether the shop is already
        /// collected, then either confirms removal or adds it.
        /// </summary>
        public void CollectShop()
        {
            isCollected(StoreID, LoginClass.Login_MemLoginID);
        }
        /// <summary>
        /// Cleared when a collection check starts and set back to true on every path that finishes
        /// it: decline, removal success or failure, and each add outcome.
        /// </summary>
        bool iscollected = true;
        public void isCollected(string shopID, string LoginID)
        {
            iscollected = false;
            string url = Common.appDomain + "Shopcollect/Check?memLoginID=" + LoginID + "&shopid=" + shopID;
            AsyncMsg asyncm = new AsyncMsg();
            string result = "";
            asyncm.Completion += (async, ess) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    result = async.ToString();
                    // A reply containing "true" means the shop is already collected and leads to
                    // the removal prompt; any other reply, including an error, leads to an add
                    // request.
                    if (result.Contains("true"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ConfirmCancel();
                        });
                    }
                    else
                    {
                        JoinCollected();
                    }
                });

            };
            NetHelper.GetStringByUrl(url, asyncm);
        }
        /// <summary>
        /// async void because it awaits the alert. Declining only restores iscollected and sends no
        /// request.
        /// </summary>
        public async void ConfirmCancel()
        {
            var isSure = await DisplayAlert("提示", "该店铺已经被收藏，确定取消此店铺收藏吗？", "确定", "取消");
            if (isSure)
            {
                CancelCollected();
            }
            else
            {
                iscollected = true;
            }
        }
       
        public void CancelCollected()
        {
            string url = Common.appDomain + "Shopcollect/delete/?shopid=" + StoreID + "&memLoginID=" + LoginClass.Login_MemLoginID;
            AsyncMsg asyncm = new AsyncMsg();
            asyncm.Completion += (async, ess) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The substring "200" anywhere in the reply counts as success.
                    if (async.ToString().Contains("200"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Success("取消店铺收藏成功！");
                            img_CollectShop.Source = "icon_shop_Collection.png";
                            // An empty cached count is treated as "0" before the decrement; for
                            // example, "5" becomes "4". A non-numeric value would make
                            // Convert.ToInt32 throw.
                            if (string.IsNullOrEmpty(LoginClass.Login_CollectShopCount))
                            {
                                LoginClass.Login_CollectShopCount = "0";

                            }
                            iscollected = true;
                            LoginClass.Login_CollectShopCount = (Convert.ToInt32(LoginClass.Login_CollectShopCount) - 1).ToString();
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Error("取消店铺收藏失败！");
                        });
                        iscollected = true;
                    }
                });
            };
            NetHelper.GetStringByUrl(url, asyncm);
        }
        /// <summary>
        /// Adds the shop to the member's collection. "200" in the reply means success, "909" means
        /// the add failed, and anything else is reported as an interface error.
        /// </summary>
        public void JoinCollected()
        {
            string url = Common.appDomain + "Shopcollect/Add?memLoginID=" + LoginClass.Login_MemLoginID + "&shopid=" + StoreID;
            AsyncMsg asyncm = new AsyncMsg();
            asyncm.Completion += (async, ess) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    string result = async.ToString();
                    if (result.Contains("200"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Success("店铺收藏成功！");
                            img_CollectShop.Source = "icon_shop_NoCollection.png";
                            if (string.IsNullOrEmpty(LoginClass.Login_CollectShopCount))
                            {
                                LoginClass.Login_CollectShopCount = "0";

                            }
                            iscollected = true;
                            // The shared count in LoginClass is incremented; for example, "3"
                            // becomes "4", with empty treated as "0" first.
                            LoginClass.Login_CollectShopCount = (Convert.ToInt32(LoginClass.Login_CollectShopCount) + 1).ToString();

                        });
                    }
                    else if (result.Contains("909"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Error("店铺收藏失败！");
                            iscollected = true;
                        });


                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Error("店铺收藏接口访问错误！");
                            iscollected = true;
                        });


                    }
                });

            };
            NetHelper.GetStringByUrl(url, asyncm);
        }
    }
}
