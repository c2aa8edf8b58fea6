/*
 * Shows the member's vouchers. Each appearance requests them for memLoginID, fills two display
 * strings on every voucher on the callback thread, then binds the list on the main thread and
 * shows the empty label when none came back.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using System;
using Xamarin.Forms;

namespace com.norvirex.mall.Views.Home
{
    /// <summary>
    /// 我的优惠券
    /// </summary>
    public partial class MyVoucherPage : ContentPage
    {
        TapGestureRecognizer tgr = new TapGestureRecognizer();

        public string memLoginID { get; set; }

        public MyVoucherPage()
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
                var list = NetHelper.LoadTry<ShopVoucher>(obj, "Data");
                // The display strings are set before binding, so the list shows them from its
                // first render.
                foreach (var item in list)
                {
                    // "满99可用" when the voucher has a minimum spend, otherwise usable on any order.
                    item.ConditionsMoneyData = item.IsCondition == 1 ? "满" + item.ConditionsMoney + "可用" : "无门槛";
                    // The yyyy-MM-dd format keeps only the date and drops the time of day.
                    item.ShowTime = "有效期至" + item.Validity.ToString("yyyy-MM-dd");
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    lbl_Empty.IsVisible = list.Count == 0;
                    list_Voucher.ItemsSource = list;
                });
            };
            NetHelper.GetStringByUrl(Common.appDomain + "account/MemberVoucher/" + memLoginID, am);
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
