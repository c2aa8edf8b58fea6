/*
 * Shows a two-column, endlessly scrolling product list, fetched 20 items a page from one of three
 * endpoints chosen by PageSource ("GPS", "Daili" or "WH"), with LevelCode and bewrite filling the
 * query. LoadData builds the URL from pageIndex. Its completion callback turns each Product into a
 * ProductList, folds pairs of them into one row, then replaces ShopData on page 1 or appends to it
 * on later pages. List_Data_ItemAppearing calls LoadData again near the end of the list, and the
 * loading flag keeps a single request in flight. The two tap handlers decide, per product, whether
 * to open its details, ask for login or show the Stack_Blank/Stack_YcAlipay overlay.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.MainView;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.Category
{
    public partial class AgentListPage : ContentPage
    {
        /// <summary>
        /// Backing list of rows; each ProductList holds the first product of a pair in its plain
        /// fields and the second product in the fields ending in 1.
        /// </summary>
        private ObservableCollection<ProductList> _ShopData;
        /// <summary>
        /// The getter never returns null, because it creates an empty collection on first read;
        /// OnAppearing and List_Data_ItemAppearing rely on this when they read Count.
        /// </summary>
        private ObservableCollection<ProductList> ShopData
        {
            get
            {
                if (_ShopData == null)
                {
                    _ShopData = new ObservableCollection<ProductList>();
                }
                return _ShopData;
            }
            set
            {
                _ShopData = value;
            }
        }

        iHUD ihud = DependencyService.Get<iHUD>();
        /// <summary>
        /// Chooses the endpoint in LoadData. It must be set before the page first appears, along
        /// with LevelCode and bewrite for GPS and WH, since OnAppearing starts the first load.
        /// </summary>
        public string PageSource = string.Empty;
        /// <summary>
        /// Used both as the title when not empty and, for GPS and WH, as a query value appended to
        /// the URL as given.
        /// </summary>
        public string bewrite = string.Empty;
        /// <summary>
        /// For GPS it is a path segment, for WH it is sent as shopid, and Daili does not use it.
        /// </summary>
        public string LevelCode = string.Empty;
        /// <summary>
        /// Next page to request. It starts at 1 and advances only after a page that returned
        /// products, so an empty page is asked for again on the next trigger.
        /// </summary>
        int pageIndex = 1;
        /// <summary>
        /// Must be true for scrolling to trigger further loads; it is set true again after each
        /// page that returned products.
        /// </summary>
        bool locker = true;
        /// <summary>
        /// True while a request is in flight so that LoadData ignores overlapping calls; cleared at
        /// the end of the completion callback.
        /// </summary>
        bool loading = false;
        /// <summary>
        /// One recognizer is shared by img_Close and Stack_Blank, and Tgr_Tapped tells them apart
        /// by sender.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        public AgentListPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // Clearing the selection at once leaves no row highlighted; taps on the products
            // themselves go to TapGestureRecognizer_r and TapGestureRecognizer_l.
            list_Data.ItemSelected += (sender, e) =>
            {
                ((ListView)sender).SelectedItem = null;
            };
            list_Data.ItemAppearing += List_Data_ItemAppearing;
            img_Close.GestureRecognizers.Add(tgr);
            Stack_Blank.GestureRecognizers.Add(tgr);
            tgr.Tapped += Tgr_Tapped;
        }
        //关闭点击事件
        void Tgr_Tapped(object sender, EventArgs e)
        {
            // Close pops this page and hides any HUD still showing, such as the loading toast.
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Dismiss();
                });
            }
            // Tapping the backdrop hides the overlay that the tap handlers open for logged-in
            // users whose Login_isWDStore is below 1.
            if (sender.Equals(Stack_Blank))
            {
                Stack_Blank.IsVisible = false;
                Stack_YcAlipay.IsVisible = false;
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Loads only while the list is empty, so coming back from a detail page keeps the list
            // and does not ask for the next page.
            if (ShopData.Count == 0)
                LoadData();
        }
        //加载代理专区数据
        private void LoadData()
        {
            // Stops overlapping requests, for example when ItemAppearing fires again while the
            // previous page is still loading.
            if (loading)
            {
                return;
            }
            loading = true;
            //代理专区所有商品
            AsyncMsg amsg = new AsyncMsg();
            string Url = string.Empty;
            // Only these three sources build a URL; for any other PageSource, Url stays empty.
            if (PageSource.Equals("GPS"))
            {
                if (string.IsNullOrEmpty(bewrite))
                {
                    lbl_Title.Text = "商品列表";
                }
                else
                {
                    lbl_Title.Text = bewrite;
                }
                // Sorted by SaleNumber descending, 20 per page, with LevelCode as a path segment.
                Url = Common.appDomain + "product/newlist/" + LevelCode + "?sorts=SaleNumber&isASC=false&pageIndex=" + pageIndex + "&pageCount=20&bewrite=" + bewrite;
            }
            else if (PageSource.Equals("Daili"))
            {
                // Daily ignores LevelCode and bewrite and always uses the same title.
                Url = Common.appDomain + "daili/ProductList/" + "?pageIndex=" + pageIndex + "&pageCount=20&sorts=SaleNumber&isASC=false";
                lbl_Title.Text = "代理专区";
            }
            else if (PageSource.Equals("WH"))
            {
                if (string.IsNullOrEmpty(bewrite))
                {
                    lbl_Title.Text = "商品列表";
                }
                else
                {
                    lbl_Title.Text = bewrite;
                }
                Url = Common.appDomain + "shop/productlist/" + "?shopid=" + LevelCode + "&pageIndex=" + pageIndex + "&pageCount=20&sorts=SaleNumber&isASC=false&bewrite=" + bewrite;
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                // Shown before the request and dismissed at the end of the completion callback,
                // whichever branch runs.
                ihud.Show_Toast("加载中 请稍候...");
            });
            amsg.Completion += delegate (object obj, string ee)
            {
                List<Product> sList = new List<Product>();
                // A response containing "error" only raises an alert. sList stays empty, so
                // control then reaches the empty-page branch below, which on page 1 also shows the
                // no-products label.
                if (obj.ToString().Contains("error"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("提示", "服务端数据错误~", "知道了");
                    });
                }
                else
                {
                    // The same response is read twice: as a JObject for ImgPath and as the Data
                    // array of Product items.
                    JObject jobj = NetHelper.LoadTryTwo(obj.ToString());
                    sList = NetHelper.LoadTry<Product>(obj, "Data");
                    //第一页再去设置抬头图片
                    if (!string.IsNullOrEmpty(jobj.ToString()) && pageIndex == 1)
                    { 
                        // The header image is handled only with page 1, so later pages leave it
                        // alone. An empty or whitespace ImgPath hides it; otherwise its height is
                        // 0.47 of the screen width, so a width of 375 gives 176.25.
                        if (string.IsNullOrWhiteSpace(jobj["ImgPath"].ToString()))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                img_TopImg.IsVisible = false;
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                img_TopImg.IsVisible = true;
                                img_TopImg.HeightRequest = App.ScreenWidth * 0.47;
                                img_TopImg.Source = jobj["ImgPath"].ToString();
                            });
                        }
                    }
                }
                if (sList.Count > 0)
                {
                    List<ProductList> products = new List<ProductList>();
                    for (int i = 0; i < sList.Count; i++)
                    {
                        ProductList p = new ProductList();
                        p.OriginalImage = sList[i].OriginalImage;
                        p.Guid = sList[i].Guid.ToString();
                        p.ShopPriceMomey = "¥" + sList[i].ShopPrice.ToString();
                        p.Name = sList[i].Name;
                        // Image height per column is half the screen width after 30 units of
                        // margin, e.g. (375 - 30) / 2 = 172.5.
                        p.imageH = (App.ScreenWidth - 30) / 2;
                        p.State = true;
                        // A WdgradeCashbackP1 equal to null is replaced by 0 before the Daili
                        // earnings below are computed.
                        if (sList[i].WdgradeCashbackP1.Equals(null))
                        {
                            sList[i].WdgradeCashbackP1 = 0;
                        }
                        if (PageSource.Equals("Daili"))
                        {
                            // Earnings are the price times the cashback percentage over 100, to
                            // two decimals: a price of 199 with 10 gives 19.90.
                            p.Dail = "买后赚" + (Convert.ToDouble(sList[i].ShopPrice) * (Convert.ToDouble(sList[i].WdgradeCashbackP1)) / 100).ToString("0.00");
                        }
                        else
                        {
                            // Other sources get a single space instead of an empty string.
                            p.Dail = " ";
                        }
                        p.productData = sList[i];
                        products.Add(p);
                    }

                    //把处理过的列表 换到另一个数据源去
                    var rows = new List<ProductList>();
                    // Even index j opens row j/2, and the next odd index fills that row's fields
                    // ending in 1. With 5 products the rows hold (0,1), (2,3) and (4), and the
                    // last row gets no second-column fields from this loop; a full page of 20
                    // gives 10 rows.
                    for (int j = 0; j < products.Count; j++)
                    {
                        if (j % 2 == 0)
                        {
                            rows.Add(products[j]);
                        }
                        else
                        {
                            // A second product with an empty name leaves the right cell with
                            // State1 false and copies none of its data.
                            if (!string.IsNullOrEmpty(products[j].Name.ToString()))
                            {
                                rows[j / 2].Name1 = products[j].Name;
                                rows[j / 2].Guid1 = products[j].Guid;
                                rows[j / 2].OriginalImage1 = products[j].OriginalImage;
                                rows[j / 2].State1 = true;
                                rows[j / 2].ShopPriceMomey1 = products[j].ShopPriceMomey.ToString();
                                rows[j / 2].productData1 = products[j].productData;
                                rows[j / 2].Dail1 = products[j].Dail;
                            }
                            else
                            {
                                rows[j / 2].State1 = false;
                            }
                        }
                    }
                    // Page 1 builds a new collection and rebinds ItemsSource, discarding rows from
                    // any earlier load; later pages append to the bound collection so only the new
                    // rows are added.
                    if (pageIndex == 1)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ShopData = new ObservableCollection<ProductList>(rows);
                            list_Data.ItemsSource = ShopData;
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                foreach (var model in rows)
                                {
                                    ShopData.Add(model);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure while appending is only logged, and rows added before
                                // it stay in the list.
                                NetHelper.SetLog("* 获取数据失败 GetStringByUrl", "," + ex.Message);
                            }
                        });
                    }

                    // The index advances here, before the UI posts above have run, which is safe
                    // because they only read the captured rows.
                    pageIndex++;
                    locker = true;
                }
                else
                {
                    // When nothing is returned, page 1 replaces the list with a no-products
                    // message and later pages show a no-more toast.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (pageIndex == 1)
                        {
                            list_Data.IsVisible = false;
                            lbl_NoShopData.IsVisible = true;
                            lbl_NoShopData.Text = "抱歉，此分类暂无商品信息哦~";
                        }
                        else
                        {
                            ihud.Show_Toast("抱歉，没有更多商品信息哦~");
                        }
                    });
                    loading = false;
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Dismiss();
                });
                loading = false;
            };
            NetHelper.GetStringByUrl(Url, amsg);
        }
        /// <summary>
        /// The sender must be a StackLayout whose BindingContext is a ProductList row; this handler
        /// acts on the row's first product, productData.
        /// </summary>
        private void TapGestureRecognizer_r(object senders, EventArgs e)
        {
            // Hides any HUD left over from loading before navigating.
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Dismiss();
            });
            var Data = (ProductList)((StackLayout)senders).BindingContext;
            // The product is gated while DaiLiTime is in the future and youjingbili is at least
            // 30. A gated product opens LoginPage, returning here, when the user is not logged in;
            // it shows the overlay when Login_isWDStore is below 1, and opens details otherwise.
            // youjingbili must parse as a decimal or decimal.Parse throws.
            if (Data.productData.DaiLiTime > DateTime.Now && (decimal.Parse(Data.productData.youjingbili) >= 30))
            {
                if (LoginClass.IsLogin)
                {
                    if (LoginClass.Login_isWDStore < 1)
                    {
                        if (LoginClass.IsLogin)
                        {
                            Stack_Blank.IsVisible = true;
                            Stack_YcAlipay.IsVisible = true;
                        }
                        else
                        {
                            ViewHelper.OpenPage(new LoginPage() { JumpPage = this });
                        }
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ViewHelper.OpenPage(new ProductDetailsPage() { Product = Data.productData });
                        });
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (LoginClass.IsLogin)
                        {
                            Stack_Blank.IsVisible = true;
                            Stack_YcAlipay.IsVisible = true;
                        }
                        else
                        {
                            ViewHelper.OpenPage(new LoginPage() { JumpPage = this });
                        }
                    });
                }
            }
            else
            {
                // On the Daili page a tap on an ungated product does nothing.
                if (!PageSource.Equals("Daili"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ViewHelper.OpenPage(new ProductDetailsPage() { Product = Data.productData });
                    });
                }
            }
        }
        /// <summary>
        /// Makes the same decisions as TapGestureRecognizer_r for the row's second product,
        /// productData1; here the logged-out branch opens LoginPage directly, not through
        /// BeginInvokeOnMainThread.
        /// </summary>
        private void TapGestureRecognizer_l(object senders, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Dismiss();
            });
            var Data = (ProductList)((StackLayout)senders).BindingContext;
            if (Data.productData1.DaiLiTime > DateTime.Now && (decimal.Parse(Data.productData1.youjingbili) >= 30))
            {
                if (LoginClass.IsLogin)
                {
                    if (LoginClass.Login_isWDStore < 1)
                    {
                        if (LoginClass.IsLogin)
                        {
                            Stack_Blank.IsVisible = true;
                            Stack_YcAlipay.IsVisible = true;
                        }
                        else
                        {
                            ViewHelper.OpenPage(new LoginPage() { JumpPage = this });
                        }
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ViewHelper.OpenPage(new ProductDetailsPage() { Product = Data.productData1 });
                        });
                    }
                }
                else
                {
                    if (LoginClass.IsLogin)
                    {
                        Stack_Blank.IsVisible = true;
                        Stack_YcAlipay.IsVisible = true;
                    }
                    else
                    {
                        ViewHelper.OpenPage(new LoginPage() { JumpPage = this });
                    }
                }
            }
            else
            {
                if (!PageSource.Equals("Daili"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ViewHelper.OpenPage(new ProductDetailsPage() { Product = Data.productData1 });
                    });
                }
            }
        }
        private void btn_Open_clicked(object senders, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ViewHelper.OpenPage(new NoAgentPage());
            });
        }
        private void List_Data_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Requests the next page when the third-from-last row appears, provided there are more
            // than 3 rows; with 10 rows that is the row at index 7. The match is by reference
            // against ShopData, so it compares the same row objects the list shows.
            if (locker && ShopData.Count > 3 && (ProductList)e.Item == ShopData[ShopData.Count - 3])
            {
                LoadData();
            }
        }
    }
}
