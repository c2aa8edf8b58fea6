/*
 * Shows the member's promotion code and link. On each appearance it fetches account/MySpread for
 * the logged-in member and fills the two labels on the main thread, but only when the reply
 * reports success.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Forms;

namespace com.norvirex.mall.Views.PersonalCenter.DistributionManage
{
    /// <summary>
    /// 我的推广：会员的推广码与推广链接
    /// </summary>
    public partial class MySpreadPage : ContentPage
    {
        TapGestureRecognizer tgr = new TapGestureRecognizer();

        public MySpreadPage()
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
                // The order of the checks matters. Count > 0 is tested first, so an empty reply
                // never reaches the return lookup, where the indexer would give null and ToString
                // would throw. Only a return of "200" fills the labels; any other value leaves
                // them unchanged.
                if (json.Count > 0 && json["return"].ToString() == "200")
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        lbl_Code.Text = json["Code"].ToString();
                        lbl_Url.Text = json["Url"].ToString();
                    });
                }
            };
            NetHelper.GetStringByUrl(Common.appDomain + "account/MySpread/" + LoginClass.Login_MemLoginID, am);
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
