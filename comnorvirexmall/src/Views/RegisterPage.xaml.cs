/*
 * Validates the entered mobile number, then chains two requests. The first asks whether the number
 * is already registered; only if it is not does the second ask the server to send an SMS code. On
 * success the number goes into userMobile, and VerifyPage opens with this page as OwnerPage.
 * Messages appear through the iHUD service, which is dismissed whenever the page disappears.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Services;
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Forms;

namespace com.norvirex.mall.Views
{
    /// <summary>
    /// 注册第一步：输入手机号，确认未注册后发送短信验证码，进入 VerifyPage
    /// </summary>
    public partial class RegisterPage : ContentPage
    {
        /// <summary>
        /// Set only after the code request succeeds, just before VerifyPage opens, so it always
        /// holds the number the code was sent to.
        /// </summary>
        public string userMobile { get; set; }
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        iHUD ihud = DependencyService.Get<iHUD>();
        public RegisterPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
            btn_Next.Clicked += Btn_Next_Clicked;
        }

        private void Btn_Next_Clicked(object sender, EventArgs e)
        {
            // The ?. operator turns a null Entry text into a null argument instead of throwing,
            // leaving Common.IsTelphone to reject it.
            if (!Common.IsTelphone(ety_Mobile.Text?.Trim()))
            {
                ihud.Show_Toast("请输入正确的手机号码！");
                return;
            }
            // Captured before the requests, so both callbacks use this value even if the entry is
            // edited while they are pending.
            string mobile = ety_Mobile.Text.Trim();
            //1.手机号是否已注册
            AsyncMsg existMsg = new AsyncMsg();
            existMsg.Completion += (obj, ee) =>
            {
                JObject result = NetHelper.LoadTryTwo(obj.ToString());
                // Only a return of true, in any letter case, stops here. False, a missing key or
                // any other value goes on to send the code.
                if (result["return"]?.ToString().ToLower() == "true")
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("该手机号已注册，请直接登录");
                    });
                    return;
                }
                //2.发送短信验证码
                AsyncMsg codeMsg = new AsyncMsg();
                codeMsg.Completion += (temp, eee) =>
                {
                    JObject resultOk = NetHelper.LoadTryTwo(temp.ToString());
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // A result of "0" means the code was sent. Anything else shows the
                        // server's detail text.
                        if (resultOk["result"]?.ToString() == "0")
                        {
                            userMobile = mobile;
                            ViewHelper.OpenPage(new VerifyPage() { OwnerPage = this });
                        }
                        else
                        {
                            ihud.Show_Error(resultOk["detail"]?.ToString());
                        }
                    });
                };
                NetHelper.GetStringByUrl(Common.appDomain + "imms/checkmobile/?Mobile=" + Uri.EscapeDataString(mobile) + "&key=0", codeMsg);
            };
            NetHelper.GetStringByUrl(Common.appDomain + "account/userexist/" + Uri.EscapeDataString(mobile), existMsg);
        }

        private void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
        }

        /// <summary>
        /// Hides any toast or spinner still showing when the page is left, for example when
        /// VerifyPage opens on top of it.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Dismiss();
            });
        }
    }
}
