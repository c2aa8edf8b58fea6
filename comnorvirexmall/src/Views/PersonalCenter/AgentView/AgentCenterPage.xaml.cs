/*
 * Shows the member's withdrawable amount and routes taps to the close icon and to the three
 * entries for profit, withdrawal and withdrawal records. The amount is read from the
 * membertixianaccount reply each time the page appears. All four taps go through one shared
 * recognizer, and its handler tells them apart by sender.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Forms;

namespace com.norvirex.mall.Views.PersonalCenter.AgentView
{
    /// <summary>
    /// 代理中心：可提现金额，以及收益、提现、提现记录入口
    /// </summary>
    public partial class AgentCenterPage : ContentPage
    {
        /// <summary>
        /// One recognizer is shared by four views, so Tgr_Tapped must compare the sender to know
        /// which one was tapped.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();

        public AgentCenterPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
            stack_Shouyi.GestureRecognizers.Add(tgr);
            stack_Tixian.GestureRecognizers.Add(tgr);
            stack_Record.GestureRecognizers.Add(tgr);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Read again on every appearance, so the amount is current after a withdrawal.
            AsyncMsg am = new AsyncMsg();
            am.Completion += (object obj, string ee) =>
            {
                JObject json = NetHelper.LoadTryTwo(obj.ToString());
                // If Data is missing or is not an object, for example null or an array, nothing is
                // updated and the label keeps its previous text.
                if (json["Data"] is JObject data)
                {
                    // Xamarin.Forms views must be changed on the main thread, so the label update
                    // is posted there from the request callback.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        lbl_Money.Text = data["KeTIxianMoney"].ToString();
                    });
                }
            };
            NetHelper.GetStringByUrl(Common.appDomain + "membertixianaccount/?memloginid=" + LoginClass.Login_MemLoginID, am);
        }

        /// <summary>
        /// A tap comes from exactly one view, so at most one of these checks matches, even though
        /// they are not chained with else.
        /// </summary>
        private void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
            if (sender.Equals(stack_Shouyi))
            {
                ViewHelper.OpenPage(new TadayFRPage(), false);
            }
            if (sender.Equals(stack_Tixian))
            {
                ViewHelper.OpenPage(new AgentPostlPage(), false);
            }
            if (sender.Equals(stack_Record))
            {
                ViewHelper.OpenPage(new PresentationRecordPage(), false);
            }
        }
    }
}
