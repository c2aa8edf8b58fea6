/*
 * Verifies the member's already bound mobile with an SMS code, then acts on Type. With a Type set,
 * the page shows the password fields, changes the login password or the pay password, and stores
 * the new one locally. Without a Type, it opens BindingMobilePage to bind a new number and removes
 * itself. Requesting a code checks the bound number with the server and starts a 120-second
 * countdown.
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
    /// 验证已绑定的手机后，按 Type 修改登录密码、修改支付密码；没有 Type 时换绑新手机（BindingMobilePage）
    /// </summary>
    public partial class UpdataBindingMobilePage : ContentPage
    {
        public string Type { get; set; }
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        iHUD ihud = DependencyService.Get<iHUD>();
        public UpdataBindingMobilePage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
            btnGetCode.Clicked += BtnGetCode_Clicked;
            btn_Submit.Clicked += Btn_Submit_Clicked;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Shows the number the code will be sent to; the user cannot edit it here.
            lbl_Phone.Text = LoginClass.Login_Mobile;
            if (!string.IsNullOrEmpty(Type))
            {
                // Type doubles as the page title, so the caller's string is shown as it is.
                lbl_Title.Text = Type;
                Stack_Pwd.IsVisible = true;
            }
        }

        /// <summary>
        /// The code always goes to LoginClass.Login_Mobile, and there is no format check, unlike
        /// the bind page.
        /// </summary>
        private void BtnGetCode_Clicked(object sender, EventArgs e)
        {
            AsyncMsg msg = new AsyncMsg();
            msg.Completion += (obj, ee) =>
            {
                JObject result = NetHelper.LoadTryTwo(obj.ToString());
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (result["result"]?.ToString() == "0")
                    {
                        GetVerifyCode();
                    }
                    else
                    {
                        ihud.Show_Error(result["detail"]?.ToString());
                    }
                });
            };
            NetHelper.GetStringByUrl(Common.appDomain + "imms/checkmobile/?Mobile=" + Uri.EscapeDataString(LoginClass.Login_Mobile) + "&key=0", msg);
        }

        private void Btn_Submit_Clicked(object sender, EventArgs e)
        {
            // The password is trimmed and may be null; it is read only when Type is set.
            string pwd = ety_PassWord.Text?.Trim();
            if (string.IsNullOrWhiteSpace(ety_Code.Text))
            {
                ihud.Show_Toast("请输入短信验证码！");
                return;
            }
            // When Type is set, the new password must be non-empty and match the confirmation
            // entry after trimming; without a Type the password fields are ignored.
            if (!string.IsNullOrEmpty(Type) && (string.IsNullOrEmpty(pwd) || pwd != ety_PassWords.Text?.Trim()))
            {
                ihud.Show_Error("请输入新密码，两次输入须一致！");
                return;
            }
            AsyncMsg msg = new AsyncMsg();
            msg.Completion += (obj, ee) =>
            {
                // The verification check is case-insensitive; a missing "result" fails it.
                if (NetHelper.LoadTryTwo(obj.ToString())["result"]?.ToString().ToUpper() != "PASS")
                {
                    Device.BeginInvokeOnMainThread(() => { ihud.Show_Error("短信验证错误！"); });
                    return;
                }
                // With no Type, the number is being rebound, so the flow moves to the bind page
                // instead of changing a password.
                if (string.IsNullOrEmpty(Type))
                {
                    //换绑：验证旧手机后绑定新手机
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ViewHelper.OpenPage(new BindingMobilePage());
                        ViewHelper.RemovePage(this);
                    });
                    return;
                }
                // Only the exact string "修改支付密码" selects the pay password API; any other non-empty
                // Type changes the login password.
                string api = Type == "修改支付密码" ? "updatepaypwdnew/" : "updateloginpwdnew/";
                AsyncMsg pwdMsg = new AsyncMsg();
                pwdMsg.Completion += (result, eee) =>
                {
                    bool ok = NetHelper.LoadTryTwo(result.ToString())["return"]?.ToString() == "200";
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (!ok)
                        {
                            ihud.Show_Error("修改密码失败！");
                            return;
                        }
                        if (Type == "修改支付密码")
                        {
                            // The pay password is kept only in memory state. The login password is
                            // also saved to Settings, so stored auto-login keeps working.
                            LoginClass.Login_PayPwd = pwd;
                        }
                        else
                        {
                            LoginClass.Login_Pwd = pwd;
                            Settings.loginPassword = pwd;
                        }
                        ihud.Show_Success("修改密码成功！");
                        ViewHelper.RemovePage(this);
                    });
                };
                // The new password is sent URL encoded in the query string of a GET request.
                NetHelper.GetStringByUrl(Common.appDomain + api + "?MemLoginID=" + Uri.EscapeDataString(LoginClass.Login_MemLoginID) + "&newPwd=" + Uri.EscapeDataString(pwd), pwdMsg);
            };
            NetHelper.GetStringByUrl(Common.appDomain + "imms/CheckCode/?mobile=" + Uri.EscapeDataString(LoginClass.Login_Mobile) + "&code=" + Uri.EscapeDataString(ety_Code.Text.Trim()), msg);
        }

        private void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
        }

        #region 倒记时
        /// <summary>
        /// Same countdown as on the bind page: the button reappears when the count reaches 1, and
        /// the timer stops at 0.
        /// </summary>
        private void GetVerifyCode()
        {
            float initialSeconds = 120f;
            CountDown.Text = initialSeconds + "s后重新获取";
            CountDown.IsVisible = true;
            btnGetCode.IsVisible = false;
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                initialSeconds = initialSeconds - 1;
                CountDown.Text = initialSeconds + "s后重新获取";
                if (initialSeconds == 1f)
                {
                    CountDown.IsVisible = false;
                    btnGetCode.IsVisible = true;
                }
                return initialSeconds > 0;
            });
        }
        #endregion
    }
}
