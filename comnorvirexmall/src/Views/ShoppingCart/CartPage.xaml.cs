/*
 * Shows the signed-in member's shopping cart, fetched five items per page and appended to one
 * shared collection bound to the list. When the third-from-last row scrolls into view, the next
 * page is requested. Ticking rows, changing quantities and select-all only change items in memory,
 * and MomenySum then recomputes the total and the checkout count. Checkout passes the ticked
 * in-stock items to the order page. Delete and collect post the ticked items and then reset the
 * page state and reload from page one. An empty first page shows a two-column grid of suggested
 * products instead. PageIndex, isLoad and allChecked are shared between the handlers and the
 * network callbacks, and every reset must clear them together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Models;
using System.Collections.ObjectModel;
using com.norvirex.mall.Helpers;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using com.norvirex.mall.Services;
using com.norvirex.mall.Controls;
namespace com.norvirex.mall.Views.ShoppingCart
{
    public partial class CartPage : ContentPage
    {
        /// <summary>
        /// Whether select-all is currently on. It decides which way the next select-all tap goes,
        /// tap_Check keeps it in step, and every reset path sets it back to false.
        /// </summary>
        bool allChecked;
        /// <summary>
        /// One recognizer is shared by the footer buttons and the search icon, so Tgr_Tapped has to
        /// tell them apart by sender.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        ObservableCollection<Models.ShoppingCart> _Shopping;
        /// <summary>
        /// The collection is created on demand. Assigning null is how a reset empties the cart: the
        /// next read returns a fresh empty collection, and LoadData fills it and binds it again.
        /// </summary>
        ObservableCollection<Models.ShoppingCart> Shopping
        {
            get
            {
                if (this._Shopping == null)
                {
                    this._Shopping = new ObservableCollection<Models.ShoppingCart>();
                }
                return this._Shopping;
            }
            set { this._Shopping = value; }
        }
        /// <summary>
        /// The HUD comes from the platform's DependencyService registration. It shows toasts,
        /// errors and the loading message.
        /// </summary>
        iHUD ihud = DependencyService.Get<iHUD>();
        /// <summary>
        /// The next cart page to request, starting at 1. It advances only after a non-empty page
        /// has been added.
        /// </summary>
        int PageIndex = 1;
        public CartPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;
            btn_Footer_home.GestureRecognizers.Add(tgr);
            btn_Footer_tip.GestureRecognizers.Add(tgr);
            btn_Footer_cate.GestureRecognizers.Add(tgr);
            btn_Footer_cart.GestureRecognizers.Add(tgr);
            btn_Footer_center.GestureRecognizers.Add(tgr);
            ico_Search.GestureRecognizers.Add(tgr);
            // Clearing the selection straight away stops a row from staying highlighted. Rows
            // react through their own tap handlers instead.
            listView.ItemSelected += (sender, e) => {
                listView.SelectedItem = null;
            };
            btn_Edit.Clicked += Btn_Edit_Clicked;
            btn_Complate.Clicked += Btn_Complate_Clicked;
            btn_Collect.Clicked += Btn_Collect_Clicked;
            btn_Delete.Clicked += Btn_Delete_Clicked;
            btn_Settlement.Clicked += Btn_Settlement_Clicked;
            btn_CheckAll.Clicked += Btn_CheckAll_Clicked;
            listView.ItemAppearing += ListView_ItemAppearing;
        }
        /// <summary>
        /// Pages are requested lazily. With more than three items loaded, the row three from the
        /// end triggers the next page. For example, with 5 items, showing the item at index 2
        /// requests page 2, and with 10 items, index 7 requests page 3. The isLoad flag in LoadData
        /// drops repeat triggers while a request is pending.
        /// </summary>
        private void ListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if(Shopping.Count > 3 && (Models.ShoppingCart)e.Item == Shopping[Shopping.Count - 3])
            {
                LoadData();
            }
        }

        /// <summary>
        /// Ticks or unticks every loaded item as a group, sold-out ones too, so that edit mode can
        /// delete them or move them to favourites. Items loaded after this tap keep whatever
        /// checkbox state the server gave them.
        /// </summary>
        private void Btn_CheckAll_Clicked(object sender, EventArgs e)
        {
            if (allChecked)
            {
                foreach (Models.ShoppingCart shoppingCart in Shopping)
                {
                    shoppingCart.CheckBoxImg = "icon_CarNoCheck.png";
                    shoppingCart.CheckBoxFlag = false;
                }
                img_CheckAll.Source = "icon_CarNoCheck.png";
                MomenySum();
                allChecked = false;
            }
            else
            {
                foreach (Models.ShoppingCart shoppingCart in Shopping)
                {
                    shoppingCart.CheckBoxImg = "icon_Check.png";
                    shoppingCart.CheckBoxFlag = true;
                }
                img_CheckAll.Source = "icon_Check.png";
                MomenySum();
                allChecked = true;
            }
        }

        /// <summary>
        /// Disabling the button while the list is scanned stops a second tap from starting another
        /// checkout at the same time.
        /// </summary>
        private void Btn_Settlement_Clicked(object sender, EventArgs e)
        {
            btn_Settlement.IsEnabled = false;
            // Only ticked items with stock other than 0 go to checkout. That is the same set
            // MomenySum counts, so the button's number matches what is sent.
            ObservableCollection<Models.ShoppingCart> shopp = new ObservableCollection<Models.ShoppingCart>();
            foreach (var item in Shopping)
            {
                if (item.CheckBoxFlag)
                {
                    if (!item.RepertoryCount.Equals(0))
                    {
                        shopp.Add(item);
                    }
                }
            }
            
            if (shopp.Count > 0)
            {
                    ViewHelper.OpenPage(new Views.OrderDetail.OrderDetailPage { shopp = shopp ,Source = "Cart"});
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => ihud.Show_Toast("请您先勾选商品，再结算！"));
            }
            
            btn_Settlement.IsEnabled = true;
        }

        /// <summary>
        /// Removes every ticked item in one request. Sold-out items ticked by select-all are
        /// included here, unlike in checkout.
        /// </summary>
        private void Btn_Delete_Clicked(object sender, EventArgs e)
        {
            string GuidStr = string.Empty;
            foreach (Models.ShoppingCart Sc in Shopping)
            {
                if (Sc.CheckBoxFlag)
                {
                    // Builds a comma-joined list of cart GUIDs. For two ticked items this gives
                    // "g1,g2,", and the trailing comma is cut off below.
                    GuidStr += Sc.Guid.ToString() + ",";
                }
            }
            if (string.IsNullOrEmpty(GuidStr))
            {
                Device.BeginInvokeOnMainThread(() => ihud.Show_Toast("请先勾选商品"));
                return;
            }
            else
            {
                GuidStr = GuidStr.Remove(GuidStr.Length - 1, 1);
                string data = "loginId=" + LoginClass.Login_MemLoginID + "&carId=" + GuidStr;
                var uri = Common.appDomain + "shoppingcart/deleteAll/";
                var strResult = string.Empty;
                AsyncMsg am = new AsyncMsg();
                am.Completion += (obj, ee) =>
                {
                    strResult = obj.ToString();
                    // Success is judged by the reply text containing "200". It resets the totals,
                    // select-all, the collection and the page number, then reloads from page 1, so
                    // the list comes back from the server without the deleted rows.
                    if (strResult.Contains("200"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Success("删除成功");
                            lbl_Total.Text = "合计：¥0";
                            btn_Settlement.Text = "去结算(0)";
                            allChecked = false;
                            Shopping = null;
                            listView.ItemsSource = null;
                            img_CheckAll.Source = "icon_CarNoCheck.png";
                            PageIndex = 1;
                            LoadData();
                        });
                    }
                    else if (strResult.Contains("400"))
                    {
                        Device.BeginInvokeOnMainThread(() => ihud.Show_Error("删除失败"));
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() => ihud.Show_Error("购物车删除商品接口访问失败"));
                    }
                };
                // Cancel is the network-failure path. It shows the event argument text in the
                // error message.
                am.Cancel += (obj, ee) =>
                {
                    Device.BeginInvokeOnMainThread(() => ihud.Show_Error("服务端接口访问失败，请检查网络:" + ee.ToString()));
                };
                NetHelper.Post_FormData(uri, data, am);
            }
        }

        /// <summary>
        /// Adds every ticked item to the favourites in one request, as a JSON array sent in the
        /// form field Data.
        /// </summary>
        private void Btn_Collect_Clicked(object sender, EventArgs e)
        {
            string productList = string.Empty;
            foreach (Models.ShoppingCart Sc in Shopping)
            {
                if (Sc.CheckBoxFlag)
                {
                    // Each ticked item becomes one hand-built JSON object; the shop name is written
                    // as a JSON string and ShopPrice as a JSON number, whatever the device culture.
                    productList += "{\"productGuid\":\"" + Sc.ProductGuid + "\",\"cardguid\":\"" + Sc.Guid + "\",\"sellLoginid\":\"" + Sc.ShopID + "\",\"shopname\":" + JsonConvert.ToString(Sc.ShopName) + ",\"MemLoginID\":\"" + Sc.MemLoginID + "\",\"ShopPrice\":" + JsonConvert.ToString(Sc.BuyPrice) + "},";
                }
            }
            if (string.IsNullOrEmpty(productList))
            {
                Device.BeginInvokeOnMainThread(() => ihud.Show_Toast("请先勾选商品"));
                return;
            }
            else
            {
                // Cuts the trailing comma, wraps the objects in brackets to make an array, and
                // URL-escapes the result so the JSON survives form encoding.
                productList = "[" + productList.Remove(productList.Length - 1, 1) + "]";
                productList = "Data=" + Uri.EscapeDataString(productList);
                string url1 = Common.appDomain + "newcollectAll";
                AsyncMsg am = new AsyncMsg();
                am.Completion += (obj, ee) =>
                {
                    // A reply containing "202" is treated as newly saved. The stored favourite
                    // count goes up by the number of ticked items.
                    if (obj.ToString().Contains("202"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Success("收藏成功");
                            if(string.IsNullOrEmpty(LoginClass.Login_CollectProductCount))
                            {
                                LoginClass.Login_CollectProductCount = "0";
                            }
                            // The ticked count is read here, before Shopping is set to null a few
                            // lines later. After the reset it would count an empty collection and
                            // add 0.
                            LoginClass.Login_CollectProductCount = (Convert.ToInt32(LoginClass.Login_CollectProductCount) + Shopping.Count(s => s.CheckBoxFlag)).ToString();
                            lbl_Total.Text = "合计：¥0";
                            btn_Settlement.Text = "去结算(0)";
                            img_CheckAll.Source = "icon_CarNoCheck.png";
                            allChecked = false;
                            Shopping = null;
                            listView.ItemsSource = null;
                            PageIndex = 1;
                            LoadData();
                        });
                        ihud.Dismiss();
                        return;
                    }
                    // A reply with "300" is handled only when "202" was absent. It means the items
                    // were already saved, so the list is reset and reloaded but the stored
                    // favourite count is left unchanged. Any other reply gets no handling.
                    if(obj.ToString().Contains("300"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Error("收藏成功，该商品已加入收藏");
                            lbl_Total.Text = "合计：¥0";
                            btn_Settlement.Text = "去结算(0)";
                            img_CheckAll.Source = "icon_CarNoCheck.png";
                            allChecked = false;
                            Shopping = null;
                            listView.ItemsSource = null;
                            PageIndex = 1;
                            LoadData();
                        });
                    }
                };
                am.Cancel += (obj, ee) =>
                {
                    Device.BeginInvokeOnMainThread(() => ihud.Show_Error("服务端接口访问失败，请检查网络:" + ee.ToString()));
                };
                NetHelper.Post_FormData(url1, productList, am);
            }
        }

        /// <summary>
        /// Leaves edit mode by showing the total and checkout again and hiding collect and delete.
        /// Ticks are kept across both modes.
        /// </summary>
        private void Btn_Complate_Clicked(object sender, EventArgs e)
        {
            btn_Edit.IsVisible = true;
            lbl_Total.IsVisible = true;
            btn_Settlement.IsVisible = true;

            btn_Complate.IsVisible = false;
            btn_Collect.IsVisible = false;
            btn_Delete.IsVisible = false;
        }

        /// <summary>
        /// Enters edit mode, the reverse of Btn_Complate_Clicked. The same ticked items then feed
        /// collect and delete instead of checkout.
        /// </summary>
        private void Btn_Edit_Clicked(object sender, EventArgs e)
        {
            btn_Edit.IsVisible = false;
            lbl_Total.IsVisible = false;
            btn_Settlement.IsVisible = false;
            btn_Complate.IsVisible = true;
            btn_Collect.IsVisible = true;
            btn_Delete.IsVisible = true;
        }

        /// <summary>
        /// Each time the page shows, it clears isLoad so a request left pending cannot block
        /// loading. It then resets every piece of list state and reloads from page 1, so changes
        /// made on other pages appear.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            isLoad = false ;
            
            lbl_Total.Text = "合计：¥0";
            btn_Settlement.Text = "去结算(0)";
            img_CheckAll.Source = "icon_CarNoCheck.png";
            allChecked = false;
            listView.ItemsSource = null;
            Shopping = null;
            PageIndex = 1;
            LoadData();
        }
        /// <summary>
        /// Lets only one cart request run at a time. Every way out of LoadData clears it: an error
        /// reply, an empty page, a successful page (inside the UI block) and a cancel.
        /// </summary>
        bool isLoad = false;
        public void LoadData()
        {
            if (isLoad)
            {
                return;
            }
            isLoad = true;
            string MemLoginID = LoginClass.Login_MemLoginID;
            // The request carries the member ID, the page number and a fixed page size of 5.
            var uri = Common.appDomain + "shoppingcartnew/" + MemLoginID + "?&pageIndex=" + PageIndex + "&pageCount=5";
            AsyncMsg am = new AsyncMsg();
            am.Completion += (obj, ee) =>
            {
                string strResult = obj.ToString();
                // Any reply containing "error" is treated as a failure before any parsing. The
                // page number stays where it was.
                if (strResult.Contains("error"))
                {
                    Device.BeginInvokeOnMainThread(() => ihud.Show_Error("购物车异常,请稍候再试。。。"));
                    isLoad = false;
                    return;
                }
                JObject JOResult = NetHelper.LoadTryTwo(strResult);
                // The items are read from the "shoppingCart" array inside the parsed reply.
                ObservableCollection<Models.ShoppingCart> Shopp = JsonConvert.DeserializeObject<ObservableCollection<Models.ShoppingCart>>(JOResult["shoppingCart"].ToString());

                // An empty page 1 means the cart is empty, so the empty view and suggestions are
                // shown. An empty later page only means the end of the list: PageIndex is not
                // advanced, so scrolling near the end again asks for the same page.
                if (Shopp.Count.Equals(0))
                {
                    if (PageIndex.Equals(1))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Stack_NoResult.IsVisible = true;
                            Stack_List.IsVisible = false;
                            Stack_Pay.IsVisible = false;
                            isLoad = false;
                        });
                        // GuessLikeData is started from the network callback. It only touches the
                        // view through the main thread.
                        GuessLikeData();
                    }
                    else
                    {
                        isLoad = false;
                    }    
                    return;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    Stack_List.IsVisible = true;
                    Stack_Pay.IsVisible = true;
                    Stack_NoResult.IsVisible = false;
                    foreach (Models.ShoppingCart Result in Shopp)
                    {
                        // The row's line total, for example 12.5 × 3 = 37.5. MomenySum adds these
                        // stored values and does not multiply again.
                        Result.BuySum = (Result.BuyPrice * Result.BuyNumber);
                        // Sizes are taken from the screen width. On a 360-wide screen they are 90
                        // wide and 36 high.
                        Result.width = (App.ScreenWidth) / 4;
                        Result.height = (App.ScreenWidth) / 10;
                        // Sold-out rows are always loaded unticked, whatever state the server
                        // sent.
                        if (Result.RepertoryCount.Equals(0))
                        {
                            Result.CheckBoxImg = "icon_CarNoCheck.png";
                            Result.CheckBoxFlag = false;
                        }
                        Shopping.Add(Result);
                    }
                    // ItemsSource is assigned again on every page because a reset sets it to null
                    // and replaces the collection.
                    listView.ItemsSource = Shopping;
                    // The page number moves forward inside the UI block, after the items are
                    // added, and only then may the next request start.
                    PageIndex = PageIndex + 1;
                    isLoad = false;
                });
            };
            am.Cancel += (tagers, ee) =>
            {
                isLoad = false;
            };
            NetHelper.GetStringByUrl(uri, am);
        }
        /// <summary>
        /// The sender must be an Image whose BindingContext is a cart item. The item is found again
        /// in Shopping by Guid and its tick is toggled. Sold-out items cannot be ticked.
        /// </summary>
        private void tap_Check(object senders, EventArgs e)
        {
            Models.ShoppingCart Shop = (Models.ShoppingCart)((Image)senders).BindingContext;
            Guid guid = Shop.Guid;
            if (Shop.RepertoryCount.Equals(0))
            {
                Device.BeginInvokeOnMainThread(() => ihud.Show_Toast("亲，此商品已经售完。"));
                return;
            }
            int Inumber = 0;
            foreach (Models.ShoppingCart Result in Shopping)
            {
                if (Result.Guid == guid)
                {
                    if (Result.CheckBoxFlag)
                    {
                        Result.CheckBoxImg = "icon_CarNoCheck.png";
                        Result.CheckBoxFlag = false;
                        // Unticking any item also turns select-all off at once, before the full
                        // scan below.
                        img_CheckAll.Source = "icon_CarNoCheck.png";
                    }
                    else
                    {
                        Result.CheckBoxImg = "icon_Check.png";
                        Result.CheckBoxFlag = true;
                    }
                }
                // Any unticked item anywhere in the list that is not sold out, including the one
                // just toggled, makes select-all show as unticked.
                if(!Result.CheckBoxFlag && !Result.RepertoryCount.Equals(0))
                {
                    Inumber = 1;
                }
            }
            // With three items, one of them sold out and the other two ticked, Inumber stays 0 and
            // select-all shows as ticked.
            if (Inumber == 0)
            {
                Device.BeginInvokeOnMainThread(() => img_CheckAll.Source = "icon_Check.png");
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => img_CheckAll.Source = "icon_CarNoCheck.png");
            }
            // Keeps the flag in step with the icon, so the next select-all tap goes the right way.
            allChecked = Inumber == 0;
            MomenySum();
        }
        /// <summary>
        /// Lowers the quantity of the tapped item by one, but never below 1. At 1 a toast is shown
        /// instead. BuySum is recalculated so the total stays correct.
        /// </summary>
        private void Tap_Reduce(object senders, EventArgs e)
        {
            Models.ShoppingCart Shop = (Models.ShoppingCart)((StackLayout)senders).BindingContext;
            Guid guid = Shop.Guid;
            if (Shop.RepertoryCount.Equals(0))
            {
                Device.BeginInvokeOnMainThread(() => ihud.Show_Toast("亲，此商品已经售完。"));
                return;
            }
            foreach (Models.ShoppingCart Result in Shopping)
            {
                if (Result.Guid == guid)
                {
                    if (Result.BuyNumber > 1)
                    {
                        Result.BuyNumber = (Result.BuyNumber - 1);
                        Result.BuySum = Result.BuyPrice * Result.BuyNumber;
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() => ihud.Show_Toast("亲，不能在减咯。"));
                    }
                }
            }
            MomenySum();
        }
        /// <summary>
        /// Opens the product's detail page from an Image sender. tap_1 does the same, and tap_2
        /// does it from a Frame. Each cast must match the element the handler is attached to.
        /// </summary>
        private void tap_Product(object senders, EventArgs e)
        {
            Models.ShoppingCart Shop = (Models.ShoppingCart)((Image)senders).BindingContext;
            ViewHelper.OpenPage(new Views.Category.ProductDetailsPage() { ProductGuid = Shop.ProductGuid.ToString() });
        }
        private void tap_1(object senders, EventArgs e)
        {
            Models.ShoppingCart Shop = (Models.ShoppingCart)((Image)senders).BindingContext;
            ViewHelper.OpenPage(new Views.Category.ProductDetailsPage() { ProductGuid = Shop.ProductGuid.ToString() });
        }
        private void tap_2(object senders, EventArgs e)
        {

            Models.ShoppingCart Shop = (Models.ShoppingCart)((Frame)senders).BindingContext;
            ViewHelper.OpenPage(new Views.Category.ProductDetailsPage() { ProductGuid = Shop.ProductGuid.ToString() });
        }
        /// <summary>
        /// Raises the quantity by one, up to the stock count. For example, with stock 5 and
        /// quantity 5, a toast is shown instead. No request is made here, so the change lasts only
        /// until the next reload.
        /// </summary>
        private void Tap_add(object senders, EventArgs e)
        {
            Models.ShoppingCart Shop = (Models.ShoppingCart)((StackLayout)senders).BindingContext;
            Guid guid = Shop.Guid;
            if (Shop.RepertoryCount.Equals(0))
            {
                Device.BeginInvokeOnMainThread(() => ihud.Show_Toast("亲，此商品已经售完。"));
                return;
            }
            foreach (Models.ShoppingCart Result in Shopping)
            {
                if (Result.Guid == guid)
                {
                    if (Result.BuyNumber < Result.RepertoryCount)
                    {
                        Result.BuyNumber = (Result.BuyNumber + 1);
                        Result.BuySum = Result.BuyPrice * Result.BuyNumber;
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() => ihud.Show_Toast("亲，不能在加满咯。"));
                    }
                }
            }
            MomenySum();
        }
        /// <summary>
        /// Totals only ticked items that are not sold out, using BuySum values that are already
        /// stored, and also counts them for the checkout button.
        /// </summary>
        private void MomenySum()
        {
            decimal? Sum = 0;
            int Number = 0;
            foreach (Models.ShoppingCart Result in Shopping)
            {
                if (Result.CheckBoxFlag && !Result.RepertoryCount.Equals(0))
                {
                    Sum += Result.BuySum;
                    Number += 1;
                }
            }
            Device.BeginInvokeOnMainThread(() => lbl_Total.Text = "合计 ¥" + Sum);
            Device.BeginInvokeOnMainThread(() => btn_Settlement.Text = "结算(" + Number + ")");
        }
        /// <summary>
        /// Each if checks one sender. The cart button is registered but has no branch, so tapping
        /// it does nothing.
        /// </summary>
        void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(btn_Footer_home))
            {
                // Home means popping back to the root of the app's navigation stack.
                ViewHelper.AppNavigationPage.Navigation.PopToRootAsync();
            }
            if (sender.Equals(btn_Footer_tip))
            {
                // The agent list is a shared page instance, so PageSource is set before every
                // open.
                ViewHelper.AgentListPage.PageSource = "Daili";
                ViewHelper.OpenPage(ViewHelper.AgentListPage);
            }
            if (sender.Equals(btn_Footer_cate))
            {
                ViewHelper.OpenPage(ViewHelper.CatePage);
            }
            if (sender.Equals(btn_Footer_center))
            {
                ViewHelper.OpenPage(ViewHelper.CenterPage);
            }
            if (sender.Equals(ico_Search))
            {
                ViewHelper.OpenPage(new SearchPage());
            }
        }
        /// <summary>
        /// Loads suggested products for the empty-cart view and builds them into a two-column grid.
        /// A local recognizer shared by all tiles opens the detail page of the tapped tile's
        /// Product.
        /// </summary>
        private void GuessLikeData()
        {
            var uri = Common.appDomain + "product/LikeProduct";
            ihud.Show_StatusMessage("加载中...");
            TapGestureRecognizer tgr = new TapGestureRecognizer();
            tgr.Tapped += (sender, e) =>
            {
                Models.Product product = (Models.Product)((StackLayout)sender).BindingContext;
                ViewHelper.OpenPage(new Views.Category.ProductDetailsPage { ProductGuid = product.Guid.ToString() });
            };
            AsyncMsg am = new AsyncMsg();
            am.Completion += (obj, ee) =>
            {
                // Products are read from the reply's "Data" list. An empty list shows a toast and
                // builds no grid.
                List<Models.Product> list = NetHelper.LoadTry<Models.Product>(obj, "Data");
                if (list.Count == 0)
                {
                    Device.BeginInvokeOnMainThread(() => ihud.Show_Toast("暂时还没有数据哦"));
                    return;
                }
                Grid grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    RowSpacing = 5
                };
                int j = 0;
                int k = 0;
                foreach (Models.Product product in list)
                {
                    StackLayout layout = new StackLayout
                    {
                        BindingContext = product,
                        Padding = new Thickness(0, 0, 0, 10),
                        Spacing = 0,
                        Children = {
                            new Image { Source = product.OriginalImage,HeightRequest = (App.ScreenWidth-25)/2 },
                            new Label{ Text = product.Name,LineBreakMode = LineBreakMode.TailTruncation,
                                FontSize = Controls.Style.TwoFontSize,TextColor = Color.FromHex("#666666"),
                                VerticalTextAlignment = TextAlignment.Center,HorizontalOptions = LayoutOptions.StartAndExpand,VerticalOptions = LayoutOptions.StartAndExpand },
                            new Label{ Text = "￥" + product.ShopPrice,FontSize = Controls.Style.TwoFontSize,
                                TextColor = Color.FromHex("#c83015"),VerticalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.StartAndExpand,VerticalOptions = LayoutOptions.StartAndExpand },
                        }
                    };
                    layout.GestureRecognizers.Add(tgr);
                    // Tiles fill two columns, row by row: 5 products land at (0,0), (1,0), (0,1),
                    // (1,1) and (0,2).
                    grid.Children.Add(layout, j, k);
                    j++;
                    if(j > 1)
                    {
                        j = 0;
                        k++;
                    }
                }
                // The grid is built on the callback thread and attached on the main thread, where
                // the loading message is also dismissed.
                Device.BeginInvokeOnMainThread(() =>
                {
                    productGrid.Children.Add(grid);
                    ihud.Dismiss();
                });
            };
            // On failure the loading message is dismissed first, then the error is shown.
            am.Cancel += (obj, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Dismiss();
                    ihud.Show_Error("服务端接口访问失败，请检查网络:" + ee);
                });
            };
            NetHelper.GetStringByUrl(uri, am);
        }
        protected override bool OnBackButtonPressed()
        { //重写返回按钮 
            // The back button pops to the root and returns true, which stops the default back
            // step.
            ViewHelper.AppNavigationPage.Navigation.PopToRootAsync();
            return true;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Removes the suggestion grid. Without this, each later empty-cart visit would add
            // another grid below the old one.
            productGrid.Children.Clear();
        }
    }
}
