/*
 * Shows a product list as two products per row, loading pages of 20 from a server address chosen
 * by PageSource. OnAppearing loads page 1 once. Scrolling near the end of the list requests the
 * next page. The three sort buttons change the sort field and direction, then reload from page 1.
 * LoadData's completion handler parses the reply, sorts that page locally, pairs the products into
 * rows, and either replaces or appends to ShopData. It shares pageIndex, conditions, sort,
 * loading, locker and request with the scroll and button handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Helpers;

namespace com.norvirex.mall.Views.Category
{
    public partial class CategoryListPage : ContentPage
    {
        public string Homeimageid { get; set; }
        /// <summary>
        /// 活动也面名称
        /// </summary>
        public string OverName { get; set; }
        /// <summary>
        /// 活动名条件一
        /// </summary>
        public string Ooid { get; set; }
        /// <summary>
        /// 活动名条件二
        /// </summary>
        public string Odetail { get; set; }

        /// <summary>
        /// 正常状态条件一
        /// </summary>
        public string oid { get; set; }
        /// <summary>
        /// 正常状态条件二
        /// </summary>
        public string detail { get; set; }

        /// <summary>
        /// H 首页跳转 S搜索页面
        /// </summary>
        public string PageSource { get; set; } = string.Empty;

        /// <summary>
        /// 店铺号
        /// </summary>
        public string ShopID { get; set; }

        /// <summary>
        /// 查询品牌明细
        /// </summary>
        public string bewrite { get; set; }

        //搜索值
        public string SearchName { get; set; }

        //分类的值
        public string LevelCode { get; set; }

        //分类的名称
        public string LevelName { get; set; }

        /// <summary>
        /// True while a page request is outstanding. LoadData refuses pages above 1 while it is
        /// set, and the completion and cancel handlers of the current request clear it.
        /// </summary>
        private bool loading = false;
        //最近一次请求，较早请求的应答不再绑定
        private AsyncMsg request;
        //升序 or 降序
        private bool sort = false;

        //加载提示框
        private iHUD ihud = DependencyService.Get<iHUD>();

        //页码
        private int pageIndex = 1;
        /// <summary>
        /// Must be true for List_Data_ItemAppearing to request more pages or toggle the banner; it
        /// is set true again after each non-empty page.
        /// </summary>
        private bool locker = true;

        /// <summary>
        /// Sort field sent as sorts= and used for the local re-sort; the buttons set it to
        /// modifytime, shopprice or SaleNumber.
        /// </summary>
        private string conditions = "modifytime";

        /// <summary>
        /// Each flag sets the direction of its button's next click. While true, the click sorts
        /// descending and clears the flag; while false, it sorts ascending and sets it. Repeated
        /// clicks therefore alternate, starting with descending.
        /// </summary>
        private bool isModify = true;
        private bool isPrice = true;
        private bool isSale = true;


        private ObservableCollection<ProductList> _ShopData;
        /// <summary>
        /// The getter creates an empty collection whenever the backing field is null, so the sort
        /// buttons can set it to null and later reads still get a usable collection.
        /// </summary>
        private ObservableCollection<ProductList> ShopData
        {
            set { this._ShopData = value; }
            get
            {
                if (this._ShopData == null)
                {
                    this._ShopData = new ObservableCollection<ProductList>();
                }

                return _ShopData;
            }
        }

        /// <summary>
        /// Lets OnAppearing load only on the first appearance, so returning from a detail page
        /// keeps the current list and page position.
        /// </summary>
        private bool loadLocker = true;
        private TapGestureRecognizer tgr = new TapGestureRecognizer();

        private string CateName = string.Empty;
        /// <summary>
        /// Wires the close tap, scroll paging, sort buttons and selection clearing; no data is
        /// requested until OnAppearing.
        /// </summary>
        public CategoryListPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            tgr.Tapped += Tgr_Tapped;
            //顶部返回按钮
            img_Close.GestureRecognizers.Add(tgr);

            list_Data.ItemAppearing += List_Data_ItemAppearing;

            btn_SaleNumber.Clicked += Btn_SaleNumber_Clicked;
            btn_shopprice.Clicked += Btn_shopprice_Clicked;
            btn_modifytime.Clicked += Btn_modifytime_Clicked;

            list_Data.ItemSelected += (sender, e) =>
            {
                // Clearing the selection at once keeps a row from staying highlighted and lets the
                // same row be tapped again.
                list_Data.SelectedItem = null;
            };
            list_Data.ItemDisappearing += List_Data_ItemDisappearing;
        }


        private void List_Data_ItemDisappearing(object sender, ItemVisibilityEventArgs e)
        {
        }

        /// <summary>
        /// Requests the next page when the third-from-last row appears, e.g. with 10 rows the
        /// trigger is ShopData[7]; with three rows or fewer nothing happens. It also shows the
        /// banner image while one of the first three rows appears and hides it otherwise.
        /// </summary>
        private void List_Data_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (locker)
            {
                if (ShopData.Count > 3)
                {
                    if ((ProductList)e.Item == ShopData[ShopData.Count - 3])
                    {
                        // pageIndex already points past the last bound page; if a request is still
                        // outstanding, LoadData returns without sending.
                        LoadData(pageIndex, conditions, sort, false);
                    }

                    if ((ProductList)e.Item == ShopData[0] || (ProductList)e.Item == ShopData[1] || (ProductList)e.Item == ShopData[2])
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            img_TopImg.IsVisible = true;
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            img_TopImg.IsVisible = false;
                        });
                    }
                }
            }
        }

        private void TapGestureRecognizer_r(object senders, EventArgs e)
        {
            // The tapped layout's binding context is a two-product row; this opens the product
            // stored in its first slot (productData).
            var product = (ProductList)((StackLayout)senders).BindingContext;
            ViewHelper.OpenPage(new ProductDetailsPage
            {
                Product = product.productData
            });
        }

        private void TapGestureRecognizer_l(object senders, EventArgs e)
        {
            // Same as TapGestureRecognizer_r, but opens the product in the row's second slot
            // (productData1).
            var product = (ProductList)((StackLayout)senders).BindingContext;
            ViewHelper.OpenPage(new ProductDetailsPage
            {
                Product = product.productData1
            });
        }

        /// <summary>
        /// Closes the page and dismisses any loading toast still showing.
        /// </summary>
        private void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Dismiss();
                });
            }
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (loadLocker)
            {
                LoadData(pageIndex, conditions, sort, true);
                loadLocker = !loadLocker;
            }
        }


        /// <summary>
        /// Builds the URL from PageSource, shows a loading toast and sends the request through
        /// NetHelper.GetStringByUrl; the reply arrives in msg's Completion or Cancel event. The
        /// conditions and sort parameters hide the fields of the same name, so the handlers use the
        /// values passed in.
        /// </summary>
        private void LoadData(int pIndex, string conditions, bool sort, bool isASC)
        {
            // Only one paging request may run at a time; a page-1 request (a new sort) replaces the
            // one in flight. Every exit of the completion and cancel handlers must reset this
            // flag, or paging stops for good.
            if (loading && pIndex > 1)
            {
                return;
            }
            loading = true;

            AsyncMsg msg = new AsyncMsg();
            request = msg;
            string url = string.Empty;
            // "S" searches by SearchName; "H" and "O" use the same endpoint and hide the sort bar;
            // "GPS" and "WH" use LevelCode plus bewrite; "Daili" is a fixed list. Any other value,
            // including the default empty string, lists the LevelCode category.
            if (PageSource.Equals("S"))//*搜索
            {
                CateName = SearchName;
                // Concatenating the bool gives isASC=True or isASC=False.
                url = Common.appDomain + "product/search/-1?sorts=" + conditions + "&isASC=" + sort + "&pageIndex=" + pIndex + "&pageCount=20&name=" + SearchName;
            }
            else if (PageSource.Equals("H"))//*首页
            {
                stack_isASC.IsVisible = false;
                url = Common.appDomain + "product/ActiveProduct1/?oid=" + Ooid + "&detail=" + Odetail + "&pageIndex=" + pIndex + "&pageCount=20";
            }
            else if (PageSource.Equals("O"))
            {
                stack_isASC.IsVisible = false;
                //活动专场页面
                url = Common.appDomain + "product/ActiveProduct1/?oid=" + Ooid + "&detail=" + Odetail + "&pageIndex=" + pIndex + "&pageCount=20";
            }
            else if (PageSource.Equals("GPS"))
            {
                url = Common.appDomain + "product/newlist/" + LevelCode + "?sorts=" + conditions + "&isASC=" + sort + "&pageIndex=" + pIndex + "&pageCount=20&bewrite=" + bewrite;

                if (string.IsNullOrEmpty(bewrite))
                {
                    lbl_Title.Text = "好物优选";
                }
                else
                {
                    lbl_Title.Text = bewrite;
                }
            }
            else if (PageSource.Equals("Daili"))
            {
                url = Common.appDomain + "daili/ProductList/?pageIndex=" + pIndex + "&pageCount=20&sorts=" + conditions + "&isASC=" + sort;
                lbl_Title.Text = "代理专区";
            }
            else if (PageSource.Equals("WH"))
            {
                url = Common.appDomain + "shop/productlist/?shopid=" + LevelCode + "&pageIndex=" + pIndex + "&pageCount=20&sorts=" + conditions + "&isASC=" + sort + "&bewrite=" + bewrite;

                if (string.IsNullOrEmpty(bewrite))
                {
                    lbl_Title.Text = "好物优选";
                }
                else
                {
                    lbl_Title.Text = bewrite;
                }
            }
            else
            {
                CateName = LevelName;
                url = Common.appDomain + "product/list/" + LevelCode + "?sorts=" + conditions + "&isASC=" + sort + "&pageIndex=" + pIndex + "&pageCount=20";
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Show_Toast("加载中 请稍候...");
            });

            msg.Completion += (obj, ee) =>
            {
                // A handler for a request that a newer one has replaced returns here without
                // touching loading, since the newer request now owns that flag.
                if (msg != request) return;
                var entries = new List<Product>();
                // A reply containing the text "error" anywhere is treated as a failure. entries
                // stays empty, so the empty-result branch below shows the no-data message or
                // toast.
                if (obj.ToString().Contains("error"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("提示", "服务端数据错误~", "知道了");
                    });
                }
                else
                {
                    var jobj = NetHelper.LoadTryTwo(obj.ToString());
                    entries = NetHelper.LoadTry<Product>(obj, "Data");
                    // pageIndex still holds the page just requested here, because it advances only
                    // after a non-empty page is bound.
                    if (pageIndex == 1)//加载页面第一页数据完成
                    {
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
                                // The banner height follows the screen width, e.g. a width of 360
                                // gives 169.2; showing a banner also hides the sort bar.
                                img_TopImg.HeightRequest = App.ScreenWidth * 0.47;
                                img_TopImg.Source = jobj["ImgPath"].ToString();
                                stack_isASC.IsVisible = false;
                            });
                        }
                    }
                }
                //排序
                if (sort)
                {
                    // Each page is re-sorted on its own by the chosen field, ascending in this
                    // branch and descending in the else branch; rows are never reordered across
                    // pages.
                    if (conditions == "SaleNumber")
                    {
                        entries = entries.OrderBy(t => t.SaleNumber).ToList();
                    }
                    if (conditions == "shopprice")
                    {
                        entries = entries.OrderBy(t => t.ShopPrice).ToList();
                    }
                    if (conditions == "modifytime")
                    {
                        entries = entries.OrderBy(t => t.ModifyTime).ToList();
                    }
                }
                else
                {
                    if (conditions == "SaleNumber")
                    {
                        entries = entries.OrderByDescending(t => t.SaleNumber).ToList();
                    }
                    if (conditions == "shopprice")
                    {
                        entries = entries.OrderByDescending(t => t.ShopPrice).ToList();
                    }
                    if (conditions == "modifytime")
                    {
                        entries = entries.OrderByDescending(t => t.ModifyTime).ToList();
                    }
                }


                if (entries.Count > 0)
                {
                    var release = new List<ProductList>();

                    for (int i = 0; i < entries.Count; i++)
                    {
                        var _product = new ProductList();
                        _product.OriginalImage = entries[i].OriginalImage;
                        _product.Guid = entries[i].Guid.ToString();
                        _product.ShopPriceMomey = "¥" + entries[i].ShopPrice.ToString();
                        _product.Name = entries[i].Name;
                        // Each image takes half of the screen width minus 30, e.g. 360 wide gives
                        // (360 - 30) / 2 = 165.
                        _product.imageH = (App.ScreenWidth - 30) / 2F;
                        _product.State = true;
                        if (PageSource.Equals("Daili"))
                        {
                            // The saving is price × WdgradeCashbackP1 / 100 with two decimals,
                            // e.g. price 200 and 5 give "代理省10.00".
                            _product.Dail = "代理省" + (Convert.ToDouble(entries[i].ShopPrice) * Convert.ToDouble(entries[i].WdgradeCashbackP1) / 100).ToString("0.00");
                        }
                        else
                        {
                            _product.Dail = "";
                        }
                        _product.productData = entries[i];
                        release.Add(_product);
                    }

                    // Products at even indexes start a row, and each odd index fills the second
                    // slot of row i / 2. For example, 5 products give 3 rows, and the last row has
                    // only its first slot filled.
                    var rows = new List<ProductList>();
                    for (int i = 0; i < release.Count; i++)
                    {
                        if (i % 2 == 0)
                        {
                            rows.Add(release[i]);
                        }
                        else
                        {
                            // A second product with an empty name sets State1 false and leaves
                            // that slot's other fields unfilled.
                            if (!string.IsNullOrEmpty(release[i].Name.ToString()))
                            {
                                rows[i / 2].Name1 = release[i].Name;
                                rows[i / 2].Guid1 = release[i].Guid;
                                rows[i / 2].OriginalImage1 = release[i].OriginalImage;
                                rows[i / 2].State1 = true;
                                rows[i / 2].ShopPriceMomey1 = release[i].ShopPriceMomey.ToString();
                                rows[i / 2].productData1 = release[i].productData;
                                rows[i / 2].Dail1 = release[i].Dail;
                            }
                            else
                            {
                                rows[i / 2].State1 = false;
                            }
                        }
                    }

                    // Page 1 builds a new collection and rebinds the list; later pages are
                    // appended to the existing ObservableCollection so the list grows in place.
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
                                foreach (var item in rows)
                                {
                                    ShopData.Add(item);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Errors while appending are only logged; rows already added stay
                                // in the list.
                                NetHelper.SetLog("* 获取数据失败 GetStringByUrl", "," + ex.Message);
                            }
                        });
                    }
                    // An empty page does not advance pageIndex, so the next scroll trigger asks
                    // for the same page again.
                    pageIndex++;
                    locker = true;
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // An empty first page hides the list and shows the no-data label; an empty
                        // later page only shows a toast.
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

            // A cancel only dismisses the toast and frees loading, so pageIndex is unchanged and
            // the same page can be requested again.
            msg.Cancel += (obj, ee) =>
            {
                if (msg != request) return;
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Dismiss();
                });
                loading = false;
            };
            NetHelper.GetStringByUrl(url, msg);
        }

        /// <summary>
        /// 根据修改时间排序
        /// </summary>
        private void Btn_modifytime_Clicked(object sender, EventArgs e)
        {
            // Only the direction changes between clicks; the field is modifytime either way.
            if (isModify)
            {
                conditions = "modifytime";
                sort = false;
                isModify = false;
            }
            else
            {
                conditions = "modifytime";
                sort = true;
                isModify = true;
            }
            // The active button gets the highlight colour and the other two turn grey.
            btn_SaleNumber.TextColor = Color.Gray;
            btn_shopprice.TextColor = Color.Gray;
            btn_modifytime.TextColor = Color.FromHex("#c83015");
            pageIndex = 1;
            // A page-1 request is sent even while another is loading, and it replaces that one as
            // the current request.
            LoadData(pageIndex, conditions, sort, true);

            // Clears the shown list; the page-1 completion then binds a newly built collection.
            ShopData = null;
            list_Data.ItemsSource = null;
        }
        /// <summary>
        /// 根据价格排序
        /// </summary>
        private void Btn_shopprice_Clicked(object sender, EventArgs e)
        {
            // Same flow as Btn_modifytime_Clicked, with shopprice as the field and isPrice as the
            // direction flag.
            if (isPrice)
            {
                conditions = "shopprice";
                sort = false;
                isPrice = false;
            }
            else
            {
                conditions = "shopprice";
                sort = true;
                isPrice = true;
            }
            btn_SaleNumber.TextColor = Color.Gray;
            btn_shopprice.TextColor = Color.FromHex("#c83015");
            btn_modifytime.TextColor = Color.Gray;
            pageIndex = 1;
            LoadData(pageIndex, conditions, sort, true);

            ShopData = null;
            list_Data.ItemsSource = null;
        }

        /// <summary>
        /// 根据销量排序
        /// </summary>
        private void Btn_SaleNumber_Clicked(object sender, EventArgs e)
        {
            // Same flow as Btn_modifytime_Clicked, with SaleNumber as the field and isSale as the
            // direction flag.
            if (isSale)
            {
                conditions = "SaleNumber";
                sort = false;
                isSale = false;
            }
            else
            {
                conditions = "SaleNumber";
                sort = true;
                isSale = true;
            }
            btn_SaleNumber.TextColor = Color.FromHex("#c83015");
            btn_shopprice.TextColor = Color.Gray;
            btn_modifytime.TextColor = Color.Gray;
            pageIndex = 1;
            LoadData(pageIndex, conditions, sort, true);

            ShopData = null;
            list_Data.ItemsSource = null;
        }
    }
}
