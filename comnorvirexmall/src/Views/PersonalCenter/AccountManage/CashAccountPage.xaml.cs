/*
 * Edits the Alipay account and real name used for withdrawals. Each appearance fetches the saved
 * account and fills both entries. Submit requires both fields, posts them trimmed and encoded with
 * the member ID, and closes the page on a "200" return.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Forms;

namespace com.norvirex.mall.Views.PersonalCenter.AccountManage
{
    /// <summary>
    /// 提现账户：提现到的支付宝账号和姓名
    /// </summary>
    public partial class CashAccountPage : ContentPage
    {
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        iHUD ihud = DependencyService.Get<iHUD>();
        public CashAccountPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
            btn_Submit.Clicked += Btn_Submit_Clicked;
        }

        /// <summary>
        /// The fetch runs on every appearance, so any values the user has typed are overwritten
        /// when the page shows again.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            AsyncMsg msg = new AsyncMsg();
            msg.Completion += (obj, ee) =>
            {
                JToken data = NetHelper.LoadTryTwo(obj.ToString())["Data"];
                // When no Data object comes back, the entries are left as they are, which keeps
                // them empty for a new account.
                if (data == null)
                {
                    return;
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    ety_RealName.Text = data["RealName"].ToString();
                    ety_AliPayAccount.Text = data["AliPayAccount"].ToString();
                });
            };
            NetHelper.GetStringByUrl(Common.appDomain + "membertixianaccount/?memloginid=" + LoginClass.Login_MemLoginID, msg);
        }

        private void Btn_Submit_Clicked(object sender, EventArgs e)
        {
            // Both fields must be non-blank; whitespace alone counts as empty.
            if (string.IsNullOrWhiteSpace(ety_RealName.Text) || string.IsNullOrWhiteSpace(ety_AliPayAccount.Text))
            {
                ihud.Show_Toast("支付宝的账号和姓名不能为空");
                return;
            }
            AsyncMsg msg = new AsyncMsg();
            msg.Completion += (obj, ee) =>
            {
                // The success flag is worked out off the UI thread, and only the resulting bool is
                // passed to the main thread.
                bool ok = NetHelper.LoadTryTwo(obj.ToString())["return"]?.ToString() == "200";
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (ok)
                    {
                        ihud.Show_Success("保存成功！");
                        ViewHelper.ClosePage();
                    }
                    else
                    {
                        ihud.Show_Error("保存失败！");
                    }
                });
            };
            // Each value is trimmed and URL encoded, so spaces or symbols in a name or account
            // cannot break the form body.
            NetHelper.Post_FormData(Common.appDomain + "membertixianaccount/save", "MemloginId=" + Uri.EscapeDataString(LoginClass.Login_MemLoginID) + "&RealName=" + Uri.EscapeDataString(ety_RealName.Text.Trim()) + "&AliPayAccount=" + Uri.EscapeDataString(ety_AliPayAccount.Text.Trim()), msg);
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
