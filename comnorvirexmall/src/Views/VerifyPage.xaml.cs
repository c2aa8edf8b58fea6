/*
 * Completes phone-number registration for a RegisterPage: the user enters the SMS code and a
 * password, then a chain of requests checks the code, creates the account, loads the account
 * details into LoginClass, claims a voucher and links the member to a shop code. Each request
 * takes an AsyncMsg whose Completion handler starts the next step, and UI changes from those
 * handlers go through Device.BeginInvokeOnMainThread. A 120-second countdown starts when the page
 * is built and restarts after each successful resend, keeping the resend button hidden meanwhile.
 * The verify button is disabled on each tap and re-enabled on each failure branch.
 */
using System;
using System.Threading.Tasks;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views
{
    public partial class VerifyPage : ContentPage
    {
        /// <summary>
        /// False means the agreement box is ticked; registration is refused while this is true.
        /// </summary>
        public bool agreementUnchecked = false;
        /// <summary>
        /// Supplies userMobile; it must be set before either button is clicked, since both handlers
        /// read it without a null check.
        /// </summary>
        public RegisterPage OwnerPage { get; set; }
        /// <summary>
        /// One global HUD instance serves all status, toast and error messages on this page.
        /// </summary>
        iHUD ihud = DependencyService.Get<iHUD>(DependencyFetchTarget.GlobalInstance);
        /// <summary>
        /// A single recognizer is shared by the close icon and the agreement label; Tgr_Tapped
        /// tells them apart by sender.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer(); 

        public VerifyPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            // The countdown starts on construction, so the resend button stays hidden for the
            // first 120 seconds.
            GetVerifyCode();
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
            lbl_Agreement.GestureRecognizers.Add(tgr); 

            btn_Verify.Clicked += Btn_Verify_Clicked;
            btnGetCode.Clicked += BtnGetCode_Clicked1;
        }
        private void BtnGetCode_Clicked1(object sender, EventArgs e)
        {

            if (!String.IsNullOrWhiteSpace(OwnerPage.userMobile))
            {
                AsyncMsg msg = new AsyncMsg();
                // A result of 0 from this check counts as success and restarts the countdown; any
                // other value shows an SMS-interface error.
                string url = Common.appDomain + "imms/checkmobile/?Mobile=" + Uri.EscapeDataString(OwnerPage.userMobile) + "&key=" + "0";

                msg.Completion += (s, ee) =>
                {
                    JObject result = NetHelper.LoadTryTwo(s.ToString());
                    if (!string.IsNullOrEmpty(result.ToString()) && result["result"].ToString() == "0")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            btnGetCode.IsVisible = false;
                            CountDown.IsVisible = true;
                            GetVerifyCode();
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Error("连接短信接口失败！");
                        });
                    }
                };
                NetHelper.GetStringByUrl(url, msg);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("请输入预绑定的手机号码！");
                });
            }
        }
        private void Btn_Verify_Clicked(object sender, EventArgs e)
        {

            Device.BeginInvokeOnMainThread(() =>
            {
                // Disabling first stops repeated taps from starting parallel registrations; each
                // failure branch below turns it back on, while a successful registration leaves it
                // off.
                btn_Verify.IsEnabled = false;
            });
            if (agreementUnchecked == false)
            {
                if (!String.IsNullOrWhiteSpace(ety_Verify.Text))
                {
                    // The password must pass Common.IsPassWord; the toast below describes the
                    // expected rule as 6 to 16 letters and digits.
                    if (!String.IsNullOrWhiteSpace(ety_PassWord.Text) && Common.IsPassWord(ety_PassWord.Text))
                    {
                        AsyncMsg msg = new AsyncMsg();
                        string Code = ety_Verify.Text.Trim();
                        string PassWord = ety_PassWord.Text.Trim();

                        string UserMobile = OwnerPage.userMobile;

                        string url = Common.appDomain + "imms/CheckCode/?mobile=" + Uri.EscapeDataString(UserMobile) + "&code=" + Uri.EscapeDataString(Code);
                        msg.Completion += (s, ee) =>
                        {
                            JObject result = NetHelper.LoadTryTwo(s.ToString());
                            // The code check passes when result equals PASS in any letter case,
                            // since the value is upper-cased before comparing.
                            if (!string.IsNullOrEmpty(result.ToString()) && result["result"].ToString().ToUpper() == "PASS")
                            {

                                AsyncMsg asyncMsg = new AsyncMsg();
                                string RquestAddr = Common.appDomain + "account/Regist20171102";
                                Device.BeginInvokeOnMainThread(() => {
                                    ihud.Show_StatusMessage("注册中...");
                                });
                                asyncMsg.Completion += (s1, ee1) =>
                                {
                                    JObject results = NetHelper.LoadTryTwo(s1.ToString());
                                    // A return value of 202 means the account was created; 417 is
                                    // reported as a failed registration, and anything else as an
                                    // interface error.
                                    if (!string.IsNullOrEmpty(results.ToString()) && results["return"].ToString() == "202")
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            ihud.Show_Success("注册成功！");
                                        });
                                        // Credentials are stored before the profile load, so
                                        // SetDistribution() can later read Settings.loginAccount.
                                        Settings.loginAccount = UserMobile;
                                        Settings.loginPassword = PassWord;
                                        // The profile is loaded by memloginid when the reply
                                        // carries a non-empty one; if it is missing or empty, the
                                        // mobile number is used as the id.
                                        if (results["memloginid"] !=null)
                                        {
                                            if (!String.IsNullOrEmpty(results["memloginid"].ToString()))
                                            {
                                                SaveUserInfo(results["memloginid"].ToString());
                                                Device.BeginInvokeOnMainThread(() =>
                                                {
                                                    ihud.Dismiss();
                                                });


                                            }
                                            else
                                            {
                                                Device.BeginInvokeOnMainThread(() =>
                                                {
                                                    ihud.Dismiss();
                                                });
                                                SaveUserInfo(UserMobile);
                                            }
                                        }
                                        else
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                ihud.Dismiss();
                                            });
                                            SaveUserInfo(UserMobile);
                                        }
                                    }
                                    else if (results["return"].ToString() == "417")
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            ihud.Show_Error("注册失败！");
                                            ihud.Dismiss();
                                            btn_Verify.IsEnabled = true;
                                        });
                                    }
                                    else
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            ihud.Show_Error("注册用户接口异常！");
                                            btn_Verify.IsEnabled = true;
                                        });
                                    }
                                };
                                // Each attempt posts a fresh Guid together with the escaped mobile
                                // number and password as form data.
                                NetHelper.Post_FormData(RquestAddr, "Guid=" + Guid.NewGuid().ToString() + "&MemLoginID=" + Uri.EscapeDataString(UserMobile) + "&Pwd=" + Uri.EscapeDataString(PassWord), asyncMsg);
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Error("短信验证失败！");
                                    btn_Verify.IsEnabled = true;
                                });
                            }
                        };
                        NetHelper.GetStringByUrl(url, msg);
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("请输入6-16位英文+数字组合密码！");
                            btn_Verify.IsEnabled = true;
                        });
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("请输入短信验证码！");
                        btn_Verify.IsEnabled = true;
                    });
                }
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("请勾选用户协议后，再进行注册！");
                    btn_Verify.IsEnabled = true;
                });
            }

        }

        private async void Tgr_Tapped(object sender, EventArgs e)
        {
            // Closing asks for confirmation first; tapping the agreement label opens
            // AgreementPage.
            if (sender.Equals(img_Close))
            {
                if (await DisplayAlert("确认放弃注册？", "直接离开，注册将被终止", "确定", "取消"))
                {
                    ViewHelper.ClosePage();
                }
            }
            if (sender.Equals(lbl_Agreement))
            {
                ViewHelper.OpenPage(new AgreementPage());
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Dismissing here keeps a HUD message from staying on screen after the page is left.
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Dismiss();
            });
        }

        #region 倒记时
        private void GetVerifyCode()
        {
			// Trace: each one-second tick subtracts one, so after 119 ticks the value is 1 and the
			// resend button reappears; the next tick reaches 0, and returning false stops the
			// timer.
			float initialSeconds = 120f;
            CountDown.Text = initialSeconds.ToString() + "s后重新获取";
            CountDown.IsVisible = true;
            btnGetCode.IsVisible = false;
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                float newInitialSeconds = initialSeconds - 1;
                CountDown.Text = newInitialSeconds.ToString() + "s后重新获取";
                initialSeconds = newInitialSeconds;

                if (newInitialSeconds == 1f)
                {
                    CountDown.IsVisible = false;
                    btnGetCode.IsVisible = true;
                }
                return newInitialSeconds > 0;
            });
        }
        #endregion

        private void OnTap_CheckBox_Tapped(object sender, EventArgs args)
        {
            // Each tap flips the flag and swaps the checkbox image to match: the normal image
            // means unticked, the pressed image ticked.
            if (agreementUnchecked == false)
            {
                im_pressed.Source = "checkbox_normal.png";
                agreementUnchecked = true;
            }
            else
            {
                im_pressed.Source = "checkbox_pressed.png";
                agreementUnchecked = false;
            }

        }

        public void SaveUserInfo(string text)
        {
            // The account id becomes the last path segment of the request.
            string Url = Common.appDomain + "account/" + text;
            // Only the HUD call is marshalled to the main thread; the LoginClass assignments run
            // inside the continuation itself.
            NetHelper.GetStringByUrl(Url).ContinueWith(a =>
                {
                    // A failed request shows its message and stops, so nothing is stored in
                    // LoginClass and neither the voucher nor the shop link is requested.
                    if (a.Exception != null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Error("登录异常:" + a.Exception.Message);
                        });
                        return;
                    }
                    JObject obj = NetHelper.LoadTryTwo(a.Result.ToString());
                    // Every field is read from the AccoutInfo object of the reply into LoginClass.
                    LoginClass.Login_Guid = obj["AccoutInfo"]["Guid"].ToString();
                    LoginClass.Login_MemLoginID = obj["AccoutInfo"]["MemLoginID"].ToString();
                    LoginClass.Login_Pwd = obj["AccoutInfo"]["Pwd"].ToString();
                    LoginClass.Login_PayPwd = obj["AccoutInfo"]["PayPwd"].ToString();
                    LoginClass.Login_Email = obj["AccoutInfo"]["Email"].ToString();
                    LoginClass.Login_AdvancePayment = obj["AccoutInfo"]["AdvancePayment"].ToString();
                    LoginClass.Login_Mobile = obj["AccoutInfo"]["Mobile"].ToString();
                    LoginClass.Login_Score = obj["AccoutInfo"]["Score"].ToString();
                    LoginClass.Login_MemberRank = obj["AccoutInfo"]["MemberRank"].ToString();
                    LoginClass.Login_RememberMe = obj["AccoutInfo"]["RememberMe"].ToString();
                    LoginClass.Login_Url = obj["AccoutInfo"]["Url"].ToString();
                    LoginClass.Login_RealName = obj["AccoutInfo"]["RealName"].ToString();
                    LoginClass.Login_Name = obj["AccoutInfo"]["Name"].ToString();
                    LoginClass.Login_QQ = obj["AccoutInfo"]["QQ"].ToString();
                    LoginClass.Login_Photo = obj["AccoutInfo"]["Photo"].ToString();
                    LoginClass.Login_MemberType = obj["AccoutInfo"]["MemberType"].ToString();
                    // The voucher claim and the shop link run only after LoginClass is filled,
                    // because both use Login_MemLoginID.
                    SetDistribution(LoginClass.Login_MemLoginID);
                    SetDistribution();
                });

        }
        /// <summary>
        /// 领券
        /// </summary>
        /// <param name="MeLoginID"></param>
        private void SetDistribution(string MeLoginID)
        {
            // The voucher is requested by a fixed voucher name in the path, for the member id
            // given in the query.
            string routeAddress = Common.appDomain + "account/AddMallVoucher/" + "新人专享" + "?memloginid=" + MeLoginID;
            AsyncMsg msg = new AsyncMsg();
                string Release = string.Empty;

                msg.Completion += (obj, ee) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Release = obj.ToString();
                        // Success is detected by the substring success anywhere in the reply text,
                        // not by parsing it.
                        if (Release.Contains("success"))
                        {

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Task.Delay(20000);
                                ihud.Show_Toast("恭喜得到优惠券哦,请到我的卷包查看吧");
                            });
                        }
                        // Whether or not a voucher was granted, the app then returns to the root
                        // page, which ends the registration flow.
                        ViewHelper.AppNavigationPage.Navigation.PopToRootAsync();
                    });
                };
                msg.Cancel += (obj, ee) =>
                {
                };
                NetHelper.GetStringByUrl(routeAddress, msg);
        }

        /// <summary>
        /// 建立会员关系
        /// </summary>
        private void SetDistribution()
        {
            // The shop link is skipped when the member id equals the stored InterestCode, so a
            // member is not linked to its own code.
            if (!LoginClass.Login_MemLoginID.Equals(Settings.InterestCode))
            {
                AsyncMsg asyncMsg1 = new AsyncMsg();
                string RoadString = Common.appDomain + "AddAppIPShopid/";
                // The path is the saved login account followed by shopid set to InterestCode; the
                // Completion handler ignores the reply.
                string RoadStringInternal = Settings.loginAccount + "?shopid=" + (Settings.InterestCode);
                asyncMsg1.Completion += (Result, ee) =>
                {
                };
                NetHelper.GetStringByUrl(RoadString + RoadStringInternal, asyncMsg1);
            }
        }
    }
}
