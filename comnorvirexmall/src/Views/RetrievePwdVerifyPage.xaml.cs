using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Services;
using System;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace com.norvirex.mall.Views
{
    using System.CodeDom.Compiler;
    using Xamarin.Forms.Xaml;

    [XamlFilePath("Views\\RetrievePwdVerifyPage.xaml")]
    public class RetrievePwdVerifyPage : ContentPage
    {
        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Xamarin.Forms.Image img_Close;
        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Xamarin.Forms.Label lbl_Title;
        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Xamarin.Forms.Label lbl_Phone;
        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Xamarin.Forms.Label lbl_VerifyCode;
        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Xamarin.Forms.Label lbl_VerifyCodeLine;
        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private MyEntry ety_VerifyCode;
        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Xamarin.Forms.Label CountDown;
        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Xamarin.Forms.Button btnGetCode;
        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Xamarin.Forms.Label lbl_PassWord;
        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Xamarin.Forms.Label lbl_PassWordLine;
        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private MyEntry ety_PassWord;
        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Xamarin.Forms.Label lbl_PassWords;
        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Xamarin.Forms.Label lbl_PassWordsLine;
        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private MyEntry ety_PassWords;
        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Xamarin.Forms.Button btnSubmit;

        public RetrievePwdPage OwnerPage { get; set; }

        TapGestureRecognizer tgr = new TapGestureRecognizer();

        //提示
        iHUD ihud = DependencyService.Get<iHUD>();
        public RetrievePwdVerifyPage()
        {
            this.InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;
            this.img_Close.GestureRecognizers.Add(tgr);

            btnGetCode.Clicked += BtnGetCode_Clicked;
            GetVerifyCode();
            btnSubmit.Clicked += BtnSubmit_Clicked;

            ety_VerifyCode.Focused += Ety_VerifyCode_Focused;
            ety_PassWord.Focused += Ety_PassWord_Focused;
            ety_PassWords.Focused += Ety_PassWords_Focused;
        }

        private void BtnGetCode_Clicked(object sender,EventArgs e)
        {
            if (!String.IsNullOrWhiteSpace(OwnerPage.userMobile))
            {
                AsyncMsg asyncMsg = new AsyncMsg();
                string urls = Common.appDomain + "imms/checkmobile/?Mobile=" + OwnerPage.userMobile +"&key=0";//第一次通过imms/checkmobile/这个接口，去获取验证码，下一次就根据imms/CheckCode/这个接口去通过手机号和验证码去校验
                asyncMsg.Completion += delegate (object senders, string ee)
                {
                    JObject jsonData = NetHelper.LoadTryTwo(senders.ToString());
                    if(!String.IsNullOrEmpty(jsonData.ToString()) && jsonData["result"].ToString() == "0")//result=0表示该用户已经发送验证码
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            btnGetCode.IsVisible = false;//将获取验证码按钮设置为不可见
                            CountDown.IsVisible = true;//将倒计时设置为可见
                            GetVerifyCode();//开始倒计时
                        });                        
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() => {
                            ihud.Show_Error("连接短信接口失败！");
                        });
                    }
                };
                NetHelper.GetStringByUrl(urls, asyncMsg);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => {
                    ihud.Show_Toast("请输入预绑定的手机号码！");
                });
            }
        }

        private void Ety_PassWords_Focused(object sender, FocusEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(ety_VerifyCode.Text))
            {
                lbl_VerifyCode.TranslateTo(0, 0, 800, Easing.SpringIn);
                lbl_VerifyCode.ScaleTo(1, 800, Easing.CubicOut);
                lbl_VerifyCodeLine.BackgroundColor = Color.FromHex("#cccccc");
            }

            if (String.IsNullOrWhiteSpace(ety_PassWord.Text))
            {
                lbl_PassWord.TranslateTo(0, 0, 800, Easing.SpringIn);
                lbl_PassWord.ScaleTo(1, 800, Easing.CubicOut);
                lbl_PassWordLine.BackgroundColor = Color.FromHex("#cccccc");
            }

            lbl_PassWords.TranslateTo(0, -28, 800, Easing.SpringIn);
            lbl_PassWords.ScaleTo(0.8, 800, Easing.CubicOut);
            lbl_PassWordsLine.BackgroundColor = Color.FromHex("#666666");
        }

        private void Ety_PassWord_Focused(object sender, FocusEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(ety_VerifyCode.Text))
            {
                lbl_VerifyCode.TranslateTo(0, 0, 800, Easing.SpringIn);
                lbl_VerifyCode.ScaleTo(1, 800, Easing.CubicOut);
                lbl_VerifyCodeLine.BackgroundColor = Color.FromHex("#cccccc");
            }

            if (String.IsNullOrWhiteSpace(ety_PassWords.Text))
            {
                lbl_PassWords.TranslateTo(0, 0, 800, Easing.SpringIn);
                lbl_PassWords.ScaleTo(1, 800, Easing.CubicOut);
                lbl_PassWordsLine.BackgroundColor = Color.FromHex("#cccccc");
            }

            lbl_PassWord.TranslateTo(0, -28, 800, Easing.SpringIn);
            lbl_PassWord.ScaleTo(0.8, 800, Easing.CubicOut);
            lbl_PassWordLine.BackgroundColor = Color.FromHex("#666666");

        }

        private void Ety_VerifyCode_Focused(object sender, FocusEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(ety_PassWords.Text))
            {
                lbl_PassWords.TranslateTo(0, 0, 800, Easing.SpringIn);
                lbl_PassWords.ScaleTo(1, 800, Easing.CubicOut);
                lbl_PassWordsLine.BackgroundColor = Color.FromHex("#cccccc");
            }

            if (String.IsNullOrWhiteSpace(ety_PassWord.Text))
            {
                lbl_PassWord.TranslateTo(0, 0, 800, Easing.SpringIn);
                lbl_PassWord.ScaleTo(1, 800, Easing.CubicOut);
                lbl_PassWordLine.BackgroundColor = Color.FromHex("#cccccc");
            }

            lbl_VerifyCode.TranslateTo(0, -28, 800, Easing.SpringIn);
            lbl_VerifyCode.ScaleTo(0.8, 800, Easing.CubicOut);
            lbl_VerifyCodeLine.BackgroundColor = Color.FromHex("#666666");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            lbl_Phone.Text = OwnerPage.userMobile;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Device.BeginInvokeOnMainThread(() => {
                ihud.Dismiss();
            });
        }

        private void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
        }
        private void BtnSubmit_Clicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() => {
                btnSubmit.IsEnabled = false;
            });
            if (!String.IsNullOrWhiteSpace(ety_VerifyCode.Text) && !String.IsNullOrWhiteSpace(ety_PassWord.Text) && !String.IsNullOrWhiteSpace(ety_PassWords.Text))
            {
                string strVerifyCode = ety_VerifyCode.Text.Trim();
                string strPassWord = ety_PassWord.Text.Trim();
                string strPassWords = ety_PassWords.Text.Trim();

                if(!strPassWord.Equals(strPassWords))
                {
                    Device.BeginInvokeOnMainThread(() => {
                        ihud.Show_Error("密码输入不一致！");
                        btnSubmit.IsEnabled = true;
                    });
                    return;
                }

                AsyncMsg asyncMsg = new AsyncMsg();
                string urls = Common.appDomain + "imms/CheckCode/?mobile=" + OwnerPage.userMobile +"&code="+ ety_VerifyCode.Text.Trim() ;
                asyncMsg.Completion += delegate (object senders, string ee)
                {
                    JObject jsonData = NetHelper.LoadTryTwo(senders.ToString());
                    if (!String.IsNullOrEmpty(jsonData.ToString()) && jsonData["result"].ToString().ToUpper() == "PASS")
                    {
                        AsyncMsg asyncMsgs = new AsyncMsg();
                        string urlevy = Common.appDomain + "updateloginpwdnew/?MemLoginID="+OwnerPage.userMemloginid+ "&newPwd=" + Uri.EscapeDataString(strPassWords);
                        Device.BeginInvokeOnMainThread(() => {
                            ihud.Show_StatusMessage("修改中...");
                        });
                        asyncMsgs.Completion += delegate (object senders1, string ee1)
                        {
                            JObject jsonResult = NetHelper.LoadTryTwo(senders1.ToString());
                            Device.BeginInvokeOnMainThread(() => {
                                ihud.Dismiss();
                            });

                            if(!String.IsNullOrEmpty(jsonResult.ToString()) && jsonResult["return"].ToString() == "200")
                            {
                                Device.BeginInvokeOnMainThread(() => {
                                    ihud.Show_Success("修改密码成功！");
                                
                                    LoginPage changeJumpLogin = new LoginPage();//跳转到登录界面
                                ViewHelper.RemovePage(this);
                                    ViewHelper.OpenPage(changeJumpLogin, false, false);
                                });
                   
                            }
                            else
                            {
                                if(jsonResult["return"].ToString() == "404")
                                {
                                    Device.BeginInvokeOnMainThread(() => {
                                        ihud.Show_Error("修改密码失败！");
                                        btnSubmit.IsEnabled = true;
                                    });
                                    
                                }
                                else
                                {
                                    Device.BeginInvokeOnMainThread(() => {
                                        ihud.Show_Error("修改密码接口异常！");
                                        btnSubmit.IsEnabled = true;
                                    });
                                    
                                }
                            }

                        };

                        NetHelper.GetStringByUrl(urlevy, asyncMsgs);

                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() => {
                            ihud.Show_Error("短信验证错误！");
                            btnSubmit.IsEnabled = true;
                        });
                    }
                };
                NetHelper.GetStringByUrl(urls, asyncMsg);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => {
                    ihud.Show_Error("请输入短信验证码、密码及新密码！");
                    btnSubmit.IsEnabled = true;
                });
            }
        }


        /// <summary>
        /// 获取验证码
        /// </summary>
        private void GetVerifyCode()
        {
            float initialSeconds = 120f; // 开始的秒数
            CountDown.Text = initialSeconds + "s后重新获取";
            CountDown.IsVisible = true;//倒计时可见
            btnGetCode.IsVisible = false;//获取验证码不可见

            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                var remainingSeconds = initialSeconds - 1;
                CountDown.Text =  remainingSeconds + "s后重新获取";
                initialSeconds = remainingSeconds;

                if (remainingSeconds == 1)
                {
                    CountDown.IsVisible = false;//倒计时不可见
                    btnGetCode.IsVisible = true ;//获取验证码可见
                }

                return remainingSeconds > 0;
            });
        }

        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private void InitializeComponent()
        {
            this.LoadFromXaml(typeof(RetrievePwdVerifyPage));
            img_Close = this.FindByName<Xamarin.Forms.Image>("img_Close");
            lbl_Title = this.FindByName<Xamarin.Forms.Label>("lbl_Title");
            lbl_Phone = this.FindByName<Xamarin.Forms.Label>("lbl_Phone");
            lbl_VerifyCode = this.FindByName<Xamarin.Forms.Label>("lbl_VerifyCode");
            lbl_VerifyCodeLine = this.FindByName<Xamarin.Forms.Label>("lbl_VerifyCodeLine");
            ety_VerifyCode = this.FindByName<MyEntry>("ety_VerifyCode");
            CountDown = this.FindByName<Xamarin.Forms.Label>("CountDown");
            btnGetCode = this.FindByName<Xamarin.Forms.Button>("btnGetCode");
            lbl_PassWord = this.FindByName<Xamarin.Forms.Label>("lbl_PassWord");
            lbl_PassWordLine = this.FindByName<Xamarin.Forms.Label>("lbl_PassWordLine");
            ety_PassWord = this.FindByName<MyEntry>("ety_PassWord");
            lbl_PassWords = this.FindByName<Xamarin.Forms.Label>("lbl_PassWords");
            lbl_PassWordsLine = this.FindByName<Xamarin.Forms.Label>("lbl_PassWordsLine");
            ety_PassWords = this.FindByName<MyEntry>("ety_PassWords");
            btnSubmit = this.FindByName<Xamarin.Forms.Button>("btnSubmit");
        }
    }
}
