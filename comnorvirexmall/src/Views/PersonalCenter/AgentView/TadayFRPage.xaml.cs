/*
 * Shows the member's total and today's profit, read from the account/YiYingLi reply each time the
 * page appears. Only the close icon reacts to taps.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Forms;

namespace com.norvirex.mall.Views.PersonalCenter.AgentView
{
    /// <summary>
    /// 我的收益：今日收益与累计收益
    /// </summary>
    public partial class TadayFRPage : ContentPage
    {
        TapGestureRecognizer tgr = new TapGestureRecognizer();

        public TadayFRPage()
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
                JObject json = NetHelper.LoadTryTwo(obj.ToString());
                // Same reply as PersonalPage's profit: "return" is the total, "Today" today's part.
                if (json.Count > 0)
                {
                    // The labels change only when the reply has at least one property. An empty
                    // object leaves both labels as they were.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        lbl_Total.Text = json["return"].ToString();
                        lbl_Today.Text = json["Today"].ToString();
                    });
                }
            };
            // Here the member ID is a path segment, not a memloginid query parameter as on the
            // withdrawal pages.
            NetHelper.GetStringByUrl(Common.appDomain + "account/YiYingLi/" + LoginClass.Login_MemLoginID, am);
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
