/*
 * Lists the prize products the member has received. Each appearance requests them, sets a display
 * price on every item, and then binds the list and an empty-state label on the main thread.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using System;
using Xamarin.Forms;

namespace com.norvirex.mall.Views.PersonalCenter
{
    /// <summary>
    /// 我的奖品：会员已领取的免费拿商品
    /// </summary>
    public partial class FreeActivivtyShopPage : ContentPage
    {
        TapGestureRecognizer tgr = new TapGestureRecognizer();

        public FreeActivivtyShopPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AsyncMsg am = new AsyncMsg();
            am.Completion += (object obj, string ee) =>
            {
                var list = NetHelper.LoadTry<FreeNaProduct>(obj, "Data");
                // Prices are formatted before binding, so the cells already see ShopPriceData. For
                // example, ShopPrice 9.9 gives "¥9.9" under a culture that uses a dot as the
                // decimal separator.
                foreach (var item in list)
                {
                    item.ShopPriceData = "¥" + item.ShopPrice.ToString();
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    lbl_Empty.IsVisible = list.Count == 0;
                    list_Data.ItemsSource = list;
                });
            };
            NetHelper.GetStringByUrl(Common.appDomain + "FreenaProduct/MyFreenaProduct?memloginid=" + LoginClass.Login_MemLoginID, am);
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
