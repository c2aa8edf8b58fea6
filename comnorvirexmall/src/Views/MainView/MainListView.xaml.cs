/*
 * Shows products in a two-column list that loads page by page. Each request fetches twelve
 * products, pairs them into rows and appends the rows to ShopData on the main thread. When the
 * second-to-last row appears, loadNumber is cleared and LoadData runs. LoadData then chains itself
 * after each response until an even page number has been added, so each trigger loads two pages.
 * The loading flag keeps requests from overlapping.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.Category;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.MainView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainListView : ContentView
    {
        /// <summary>
        /// LoadData returns at once while this is true; every completion, cancel and error path
        /// clears it.
        /// </summary>
        bool loading = false;
        public bool ShowLoad = false;
        /// <summary>
        /// Set after each even-numbered page is added and cleared by ItemAppearing; while it is
        /// true, LoadData does nothing.
        /// </summary>
        bool loadNumber = false;//是否已加载全部数据
        ObservableCollection<Product> _ShopData;
        public ObservableCollection<Product> ShopData
        {
            get
            {
                if (_ShopData == null)
                {
                    _ShopData = new ObservableCollection<Product>();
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
        /// Advanced after every successful response, even one that returned no items.
        /// </summary>
        public int pageIndex = 1;
        public String LevelCode = string.Empty;
        public MainListView()
        {
            InitializeComponent();
            list_Data.ItemAppearing += List_Data_ItemAppearing;

            list_Data.ItemSelected += (sender, e) =>
            {
                //列表选择后返回为空值（借此屏蔽选择后改变底色为灰色）
                ((ListView)sender).SelectedItem = null;
            };

        }
        /// <summary>
        /// Opens the first product of the tapped row, read through Guid from the row bound to the
        /// StackLayout; the _l handler uses Guid1, the row's second product.
        /// </summary>
        void TapGestureRecognizer_r(object senders, EventArgs e)
        {
            Product Product = (Product)(((StackLayout)senders).BindingContext);
            ViewHelper.OpenPage(new ProductDetailsPage() { ProductGuid = Product.Guid.ToString() }, false, false);
        }

        void TapGestureRecognizer_l(object senders, EventArgs e)
        {
            Product Product = (Product)(((StackLayout)senders).BindingContext);
            ViewHelper.OpenPage(new ProductDetailsPage() { ProductGuid = Product.Guid1.ToString() }, false, false);
        }


        void List_Data_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Count > 1 guards the Count - 2 index; with 12 rows the trigger is row index 10, so
            // loading starts before the end of the list is reached.
            if (ShopData.Count > 1 && e.Item as Product == ShopData[ShopData.Count - 2])
            {
                loadNumber = false;
                LoadData();
                if (ShowLoad)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("加载中，请稍候...");
                    });
                }

            }
        }

        /// <summary>
        /// Binds ShopData once, and only when ShowLoad is set; loading stays true until the binding
        /// runs on the main thread, which blocks LoadData in the meantime.
        /// </summary>
        public void isShow()
        {
            if (ShowLoad && list_Data.ItemsSource == null)
            {
                loading = true;
                Device.BeginInvokeOnMainThread(() =>
                {
                    list_Data.ItemsSource = ShopData;
                    loading = false;
                });
            }
        }

        /// <summary>
        /// Trace from a fresh view: page 1 loads and pageIndex becomes 2, the chained call loads
        /// page 2, 2 % 2 == 0 sets loadNumber, pageIndex becomes 3, and the next chained call
        /// returns.
        /// </summary>
        public void LoadData()
        {
            if (loadNumber == true)
            {
                return;
            }
            if (loading == true)
            {
                return;
            }
            loading = true;
            AsyncMsg am = new AsyncMsg();
            // The bool false concatenates as "False", so results are sorted by SaleNumber in
            // descending order.
            var url =
                Common.appDomain + "product/list/" + LevelCode + "?sorts=SaleNumber&isASC=" + false + "&pageIndex=" +
                pageIndex + "&pageCount=12";
            am.Completion += delegate (object senders, String ee)
            {
                List<Product> Data = new List<Product>();
                // pageIndex is not advanced on this path, so the next trigger requests the same
                // page again.
                if (senders.ToString().Contains("error"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("服务端数据错误~");
                    });
                    loading = false;
                    return;
                }
                Data = NetHelper.LoadTry<Product>(senders, "Data");
                if (Data.Count == 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("加载中，请稍候...");
                    });
                }
                List<Product> listData = new List<Product>();
                for (int i = 0; i < Data.Count; i++)
                {
                    Data[i].ShopPricemoneny = "¥" + Data[i].ShopPrice;
                    // For example, a screen width of 390 gives 180.
                    Data[i].imageH = (App.ScreenWidth - 30) / 2;
                    Data[i].State = true;
                    // Even indexes start a row and odd ones fill the *1 fields of row i / 2, so
                    // items 0..4 give rows (0,1), (2,3) and (4), the last with no second product
                    // copied.
                    if (i % 2 == 0)
                    {
                        listData.Add(Data[i]);
                    }
                    else
                    {
                        // Appending "" turns a null Name into an empty string, so a nameless
                        // product sets State1 = false instead of being copied.
                        if (!string.IsNullOrEmpty(Data[i].Name + ""))
                        {
                            listData[i / 2].Name1 = Data[i].Name;
                            listData[i / 2].Guid1 = Data[i].Guid;
                            listData[i / 2].OriginalImage1 = Data[i].OriginalImage;
                            listData[i / 2].State1 = true;
                            listData[i / 2].ShopPricemoneny1 = Data[i].ShopPricemoneny;

                        }
                        else
                        {
                            listData[i / 2].State1 = false;
                        }
                    }
                }
                ObservableCollection<Product> data = new ObservableCollection<Product>(listData);
                try
                {
                    // The additions run later on the main thread, after pageIndex has already been
                    // advanced below.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        foreach (var item in data)
                        {
                            ShopData.Add(item);
                        }
                    });
                }
                catch (Exception exceptionObj)
                {
                    NetHelper.SetLog("* 获取数据失败 GetStringByUrl", "," + exceptionObj.Message);
                }
                if (pageIndex % 2 == 0)
                {
                    loadNumber = true;
                }
                pageIndex++;
                loading = false;
                // loading must be cleared first, or this chained call would return at once.
                this.LoadData();
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Dismiss();
                });
            };
            am.Cancel += delegate
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Dismiss();
                    ihud.Show_Toast("网络访问失败。请稍候重试");
                });
                loading = false;
                return;
            };
            NetHelper.GetStringByUrl(url, am);
        }
    }
}
