/*
 * Lets the logged-in member bind or change an email address. The entry starts with the current
 * email. Submit rejects a blank entry, posts the trimmed address with the member ID, and copies
 * the new address into the local login state only when the server returns "200".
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
    /// 绑定邮箱
    /// </summary>
    public partial class BindingEmailPage : ContentPage
    {
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        iHUD ihud = DependencyService.Get<iHUD>();
        public BindingEmailPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // The entry is prefilled once, when the page is built, with the email held in the
            // login state.
            ety_Email.Text = LoginClass.Login_Email;
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
            btn_Submit.Clicked += Btn_Submit_Clicked;
        }

        private void Btn_Submit_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(ety_Email.Text))
            {
                ihud.Show_Toast("请输入邮箱！");
                return;
            }
            // The trimmed value is captured here, so the local state stores exactly what was sent,
            // even if the entry changes while the request is running.
            string email = ety_Email.Text.Trim();
            AsyncMsg msg = new AsyncMsg();
            msg.Completion += (obj, ee) =>
            {
                JObject result = NetHelper.LoadTryTwo(obj.ToString());
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (result["return"]?.ToString() == "200")
                    {
                        // Local state changes only after the server confirms, so a failed bind
                        // leaves the old email in place.
                        LoginClass.Login_Email = email;
                        ihud.Show_Success("绑定成功！");
                        ViewHelper.ClosePage();
                    }
                    else
                    {
                        // The server's detail text is shown when present; otherwise a default
                        // failure message is used.
                        ihud.Show_Error(result["detail"]?.ToString() ?? "绑定邮箱失败！");
                    }
                });
            };
            NetHelper.Post_FormData(Common.appDomain + "account/BindingEmail", "MemLoginID=" + Uri.EscapeDataString(LoginClass.Login_MemLoginID) + "&Email=" + Uri.EscapeDataString(email), msg);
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
