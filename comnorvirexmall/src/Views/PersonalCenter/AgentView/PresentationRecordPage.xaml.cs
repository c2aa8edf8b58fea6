/*
 * Lists the member's withdrawal records. Each appearance requests them for the logged-in member,
 * NetHelper.LoadTry turns the reply's Data part into TiXianModel items, and the list and an
 * empty-state label are then set on the main thread.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using System;
using Xamarin.Forms;

namespace com.norvirex.mall.Views.PersonalCenter.AgentView
{
    /// <summary>
    /// 提现记录
    /// </summary>
    public partial class PresentationRecordPage : ContentPage
    {
        TapGestureRecognizer tgr = new TapGestureRecognizer();

        public PresentationRecordPage()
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
                var list = NetHelper.LoadTry<TiXianModel>(obj, "Data");
                Device.BeginInvokeOnMainThread(() =>
                {
                    // lbl_Empty shows only when no record came back. The list is rebound either
                    // way, so rows from an earlier appearance are replaced.
                    lbl_Empty.IsVisible = list.Count == 0;
                    list_Record.ItemsSource = list;
                });
            };
            NetHelper.GetStringByUrl(Common.appDomain + "membertixianrecord/?memloginid=" + LoginClass.Login_MemLoginID, am);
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
