/*
 * Binds a mobile number in three steps. A code request first checks the number with the server,
 * and on success starts a 120-second countdown. Submit verifies the SMS code, then posts the bind.
 * After a normal bind the new number is stored locally, and the page can go on to
 * UpdataBindingMobilePage for the password change named by Type. In unify mode, set from
 * LoginClass.type when the page appears, the bind uses LoginClass.melogid and then completes login
 * through SaveUserInfo.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using Xamarin.Forms;

namespace com.norvirex.mall.Views.PersonalCenter.AccountManage
{
    /// <summary>
    /// 绑定手机：短信验证后把手机号绑定到账号。
    /// LoginClass.type 为 "账号统一" 时绑定刚登录的账号（LoginClass.melogid）并完成这次登录；
    /// 有 Type（修改登录密码/修改支付密码）时绑定后接着修改该密码。
    /// </summary>
    public partial class BindingMobilePage : ContentPage
    {
        public string Type { get; set; }
        /// <summary>
        /// Set in OnAppearing and never reset on this instance, so unify mode lasts for the life of
        /// the page.
        /// </summary>
        bool unify;
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        iHUD ihud = DependencyService.Get<iHUD>();
        public BindingMobilePage()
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
            // The shared flag is cleared once it is read, so only this page takes up the unify
            // request.
            if (LoginClass.type == "账号统一")
            {
                unify = true;
                LoginClass.type = "";
            }
        }

        private void BtnGetCode_Clicked(object sender, EventArgs e)
        {
            // The trimmed number must pass Common.IsTelphone before any request is made; a null
            // entry is also refused here.
            if (!Common.IsTelphone(ety_Mobile.Text?.Trim()))
            {
                ihud.Show_Toast("请输入正确的手机号码！");
                return;
            }
            AsyncMsg msg = new AsyncMsg();
            msg.Completion += (obj, ee) =>
            {
                JObject result = NetHelper.LoadTryTwo(obj.ToString());
                Device.BeginInvokeOnMainThread(() =>
                {
                    // A "result" of "0" means the number was accepted, and only then does the
                    // countdown start.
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
            NetHelper.GetStringByUrl(Common.appDomain + "imms/checkmobile/?Mobile=" + Uri.EscapeDataString(ety_Mobile.Text.Trim()) + "&key=0", msg);
        }

        private void Btn_Submit_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(ety_Mobile.Text) || string.IsNullOrWhiteSpace(ety_Code.Text))
            {
                ihud.Show_Toast("请输入手机号和短信验证码！");
                return;
            }
            string mobile = ety_Mobile.Text.Trim();
            // In unify mode the bind targets the account that just logged in (melogid), not the
            // current login ID.
            string id = unify ? LoginClass.melogid : LoginClass.Login_MemLoginID;
            AsyncMsg msg = new AsyncMsg();
            msg.Completion += (obj, ee) =>
            {
                // The check is case-insensitive; a missing "result" gives null, which fails the
                // comparison and stops the flow.
                if (NetHelper.LoadTryTwo(obj.ToString())["result"]?.ToString().ToUpper() != "PASS")
                {
                    Device.BeginInvokeOnMainThread(() => { ihud.Show_Error("短信验证失败！"); });
                    return;
                }
                AsyncMsg bindMsg = new AsyncMsg();
                bindMsg.Completion += (result, eee) =>
                {
                    JObject jObj = NetHelper.LoadTryTwo(result.ToString());
                    if (jObj["return"]?.ToString() != "200")
                    {
                        Device.BeginInvokeOnMainThread(() => { ihud.Show_Error(jObj["detail"]?.ToString() ?? "绑定手机失败！"); });
                        return;
                    }
                    if (unify)
                    {
                        //账号统一：绑定后用主账号（若有）完成登录
                        SaveUserInfo(string.IsNullOrEmpty(jObj["Fatherid"]?.ToString()) ? id : jObj["Fatherid"].ToString());
                        return;
                    }
                    // Normal mode updates the local mobile number only after the server confirms
                    // the bind with "200".
                    LoginClass.Login_Mobile = mobile;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Success("绑定成功！");
                        if (!string.IsNullOrEmpty(Type))
                        {
                            // The password page opens before this page is removed, so this page
                            // drops out of the back stack.
                            ViewHelper.OpenPage(new UpdataBindingMobilePage() { Type = Type });
                        }
                        ViewHelper.RemovePage(this);
                    });
                };
                NetHelper.Post_FormData(Common.appDomain + "account/BindingMobile", "MemLoginID=" + Uri.EscapeDataString(id) + "&Mobile=" + Uri.EscapeDataString(mobile), bindMsg);
            };
            NetHelper.GetStringByUrl(Common.appDomain + "imms/CheckCode/?mobile=" + Uri.EscapeDataString(mobile) + "&code=" + Uri.EscapeDataString(ety_Code.Text.Trim()), msg);
        }

        /// <summary>
        /// 账号统一：读取账号信息，保存登录，打开个人中心
        /// </summary>
        private void SaveUserInfo(string id)
        {
            // This uses the Task form of GetStringByUrl, and the continuation runs off the UI
            // thread. Only the view and settings work is moved back to the main thread.
            NetHelper.GetStringByUrl(Common.appDomain + "account/" + id).ContinueWith(t =>
            {
                // The response key is read as "AccoutInfo", exactly as spelled here.
                JToken info = NetHelper.LoadTryTwo(t.Result)["AccoutInfo"];
                LoginClass.SetAccount(info);
                Device.BeginInvokeOnMainThread(() =>
                {
                    Settings.loginAccount = LoginClass.Login_MemLoginID;
                    Settings.loginPassword = LoginClass.Login_Pwd;
                    ihud.Show_Success("登陆成功");
                    ViewHelper.OpenPage(ViewHelper.CenterPage);
                    // ToList copies the matching pages first, because removing pages while
                    // enumerating the live stack would change it mid-loop.
                    foreach (Page page in ViewHelper.AppNavigationPage.Navigation.NavigationStack.OfType<LoginPage>().ToList())
                    {
                        ViewHelper.RemovePage(page);
                    }
                    ViewHelper.RemovePage(this);
                });
            });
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
        /// The countdown runs on a one-second timer. For example, 120 becomes 119 on the first
        /// tick. When it reaches 1 the button comes back, and on the next tick it reaches 0, the
        /// callback returns false and the timer stops.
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
