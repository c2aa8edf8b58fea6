/*
 * Lists the member's favourite shops or products, chosen by Type, and opens the detail page of a
 * tapped entry. Each appearance requests the matching list for memLoginID, then shows either that
 * list or the empty label and leaves the other list untouched. A shop tap opens ShopDetailsPage
 * with the shop id; a product tap opens ProductDetailsPage with the product Guid.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Views.Category;
using com.norvirex.mall.Views.Shop;
using System;
using Xamarin.Forms;

namespace com.norvirex.mall.Views.Home
{
    /// <summary>
    /// 我的收藏：Type 为 "Shop" 时是收藏的店铺，否则是收藏的商品
    /// </summary>
    public partial class MyCollectionPage : ContentPage
    {
        TapGestureRecognizer tgr = new TapGestureRecognizer();

        public string memLoginID { get; set; }
        public string Type { get; set; }

        public MyCollectionPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
            list_Shop.ItemTapped += List_Shop_ItemTapped;
            list_Product.ItemTapped += List_Product_ItemTapped;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Loaded on every appearance, so a favourite removed on the opened page is gone here.
            if (Type == "Shop")
            {
                lbl_Title.Text = "收藏的店铺";
                AsyncMsg am = new AsyncMsg();
                am.Completion += (object obj, string ee) =>
                {
                    var list = NetHelper.LoadTry<ShopCollect>(obj, "Data");
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Only the active list's visibility is set; the other list keeps whatever
                        // visibility it already had.
                        lbl_Empty.IsVisible = list.Count == 0;
                        list_Shop.IsVisible = list.Count > 0;
                        list_Shop.ItemsSource = list;
                    });
                };
                // memLoginID goes into the query string as given, so it must be set before the
                // page appears.
                NetHelper.GetStringByUrl(Common.appDomain + "Shopcollect/list?memLoginID=" + memLoginID, am);
            }
            else
            {
                lbl_Title.Text = "收藏的商品";
                AsyncMsg am = new AsyncMsg();
                am.Completion += (object obj, string ee) =>
                {
                    var list = NetHelper.LoadTry<ProductList>(obj, "Data");
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        lbl_Empty.IsVisible = list.Count == 0;
                        list_Product.IsVisible = list.Count > 0;
                        list_Product.ItemsSource = list;
                    });
                };
                NetHelper.GetStringByUrl(Common.appDomain + "productcollect/list?memLoginID=" + memLoginID, am);
            }
        }

        private void List_Shop_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ViewHelper.OpenPage(new ShopDetailsPage() { StoreID = ((ShopCollect)e.Item).ShopID }, false);
        }

        private void List_Product_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The product's Guid is passed as ProductGuid, so ProductDetailsPage loads it without
            // needing a Product object.
            ViewHelper.OpenPage(new ProductDetailsPage() { ProductGuid = ((ProductList)e.Item).Guid }, false);
        }

        private void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
        }
    }
}
