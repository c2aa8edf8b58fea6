/*
 * Drives a password-recovery page that checks, in three chained requests, that an account exists,
 * reads the account's mobile number, and checks that number before opening the verification page.
 * Each request result arrives through an AsyncMsg Completion callback. Its handling is marshalled
 * to the main thread, and that handling then starts the next request. An unknown account sends the
 * user to registration instead. A four-character random code is regenerated each time the page
 * appears.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Services;
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views
{
    public partial class RetrievePwdPage : ContentPage
    {
        /// <summary>
        /// Backing field for randomCode; assigning it directly skips the change notification raised
        /// by the property setter.
        /// </summary>
        public string _randomCode = string.Empty;
        public string randomCode
        {
            get { return _randomCode; }
            set
            {
                _randomCode = value;
                OnPropertyChanged("randomCode");
            }
        }
        /// <summary>
        /// Set from the account lookup before the verification page opens.
        /// </summary>
        public string _userMemloginid;
        public string userMemloginid
        {
            get { return _userMemloginid; }
            set
            {
                _userMemloginid = value;
            }
        }
     
        /// <summary>
        /// Holds the mobile number read from the account lookup. The verification page receives
        /// this page as OwnerPage, so it can read this public value.
        /// </summary>
        public string _userMobile;
        public string userMobile
        {
            get { return _userMobile; }
            set
            {
                _userMobile = value;
            }
        }
        /// <summary>
        /// One recognizer is attached only to the close image, so Tgr_Tapped checks the sender
        /// before closing.
        /// </summary>
        private TapGestureRecognizer tgr = new TapGestureRecognizer();
        iHUD ihud = DependencyService.Get<iHUD>();
        public RetrievePwdPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
            btn_Confirm.Clicked += Btn_Confirm_Clicked;
        }

        /// <summary>
        /// The button is disabled for just the synchronous part of this method. The requests are
        /// asynchronous, so it is enabled again as soon as the first request is started, not when
        /// the chain ends.
        /// </summary>
        private void Btn_Confirm_Clicked(object sender, EventArgs e)
        {
            btn_Confirm.IsEnabled = false;
            if (!string.IsNullOrWhiteSpace(ety_Account.Text))
            {
                #region 找回密码
                //1.判断账户是否存在
                string strAccount = ety_Account.Text.Trim();
                // The trimmed account text is appended to the URL path unencoded.
                string url = Common.appDomain + "account/userexist/" + strAccount;
                AsyncMsg objUecasyn = new AsyncMsg();
                objUecasyn.Completion += (obj, ee) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Responses are parsed with NetHelper.LoadTryTwo. The account counts as
                        // existing only if the parsed text is non-empty and its "return" field
                        // reads "true" in any letter case.
                        var result = NetHelper.LoadTryTwo(obj.ToString());
                        if (!string.IsNullOrEmpty(result.ToString()) && result["return"].ToString().ToLower() == "true")
                        {
                            //2.获取账户信息
                            string newurl = Common.appDomain + "account/" + strAccount;
                            AsyncMsg objStrsyn = new AsyncMsg();
                            objStrsyn.Completion += (objTemp, eee) =>
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    var accInfo = NetHelper.LoadTryTwo(objTemp.ToString());

                                    // The mobile number and login id come from the AccoutInfo
                                    // object of the second response. An empty mobile ends the flow
                                    // with a toast.
                                    string mobile = accInfo["AccoutInfo"]["Mobile"].ToString();
                                    string loginId = accInfo["AccoutInfo"]["MemLoginID"].ToString();
                                    if (!string.IsNullOrEmpty(mobile))
                                    {
                                        userMobile = mobile;
                                        userMemloginid = loginId;
                                        //3.判断手机号是否已注册过
                                        string URL = Common.appDomain + "imms/checkmobile/?Mobile=" + mobile + "&key=0";
                                        AsyncMsg objStr = new AsyncMsg();
                                        objStr.Completion += (temp, eeee) =>
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                var resultOk = NetHelper.LoadTryTwo(temp.ToString());
                                                if (!string.IsNullOrEmpty(resultOk.ToString()) && resultOk["result"].ToString() == "0")
                                                {
                                                    // Passing this page as OwnerPage gives the
                                                    // verification page access to the stored mobile
                                                    // number and login id.
                                                    ViewHelper.OpenPage(new RetrievePwdVerifyPage() { OwnerPage = this }, false, false);
                                                }
                                                else
                                                {
                                                    // On any other result, the server's "detail" text is
                                                    // shown as the error.
                                                    ihud.Show_Error(resultOk["detail"].ToString());
                                                }
                                            });
                                        };
                                        NetHelper.GetStringByUrl(URL, objStr);
                                    }
                                    else
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            ihud.Show_Toast("该账户并未绑定手机！");
                                        });
                                    }
                                });
                            };
                            NetHelper.GetStringByUrl(newurl, objStrsyn);
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Toast("该账号还没有注册哦，快去注册吧");
                                // This page is removed before registration opens, so going back
                                // from registration does not return here.
                                RegisterPage re = new RegisterPage();
                                ViewHelper.RemovePage(this);
                                ViewHelper.OpenPage(re, false, false);
                            });
                        }
                    });
                };
                NetHelper.GetStringByUrl(url, objUecasyn);
                #endregion
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("请输入手机号或验证码！");
                });
            }
            btn_Confirm.IsEnabled = true;
        }

        private void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
        }
        /// <summary>
        /// 页面出现在前台时执行
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A new four-character code is made on every appearance, so returning to the page
            // replaces the previous code.
            _randomCode = Common.CreateRandomCode(4);
        }
        /// <summary>
        /// 页面从前台消失时执行
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Any HUD still showing is dismissed when the page leaves the foreground, so it does
            // not stay over the next page.
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Dismiss();
            });
        }
    }
}
