/*
 * Receives WeChat SDK callbacks for login and sharing. For a successful login, OnResp exchanges
 * the auth code for an access token and then for user info, both with synchronous downloads. It
 * posts that profile to the server's account/WXRegist endpoint. The reply decides between opening
 * the mobile-binding page and loading the full account through SaveUserInfo. SaveUserInfo fills
 * the static LoginClass and Settings, calls SetDistribution and returns to the page recorded in
 * LoginClass.JumpPage. Share callbacks only show a toast and close. UI work from background
 * continuations is posted with Device.BeginInvokeOnMainThread.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Com.Tencent.MM.Sdk.Modelbase;
using Com.Tencent.MM.Sdk.Modelmsg;
using Com.Tencent.MM.Sdk.Openapi;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZXing.Mobile;

namespace com.norvirex.mall.wxapi
{
    //微信登录返回Activity
    [Activity(Label = "WXEntryActivity"
       , Exported = true
       , Theme = "@android:style/Theme.Translucent"
       , Name = "com.norvirex.mall.wxapi.WXEntryActivity"
       , LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
    public class WXEntryActivity : Activity, IWXAPIEventHandler
    {
        /// <summary>
        /// GetToken uses these to build the token request. WX_APP_ID also creates this activity's
        /// own SDK instance in OnCreate.
        /// </summary>
        private string WX_APP_SECRET = "YOUR_WECHAT_APP_SECRET";
        private string WX_APP_ID = "YOUR_WECHAT_APP_ID";
        /// <summary>
        /// Set in OnCreate. OnNewIntent relies on it, because SingleTop delivers repeat launches to
        /// the existing instance rather than creating a new one.
        /// </summary>
        private IWXAPI api;
        /// <summary>
        /// A single WebClient serves GetToken and GetUserInfo, which OnResp calls one after the
        /// other.
        /// </summary>
        private WebClient webClient = new WebClient();

        public void OnReq(BaseReq req)
        {

        }
        /// <summary>
        /// Switches on the response type. Share results have their own case, and every other type
        /// goes to default, where it is handled as a login result with a nested switch on the error
        /// code.
        /// </summary>
        public void OnResp(BaseResp resp)
        {
            switch (resp.Type)
            {
                default:
                    switch (resp.MyErrCode)
                    {
                        case BaseResp.ErrCode.ErrOk:

                            // The code taken from the SendAuth response can be exchanged for a
                            // token only once.
                            string code = ((SendAuth.Resp)resp).Code;
                            // Both downloads block, so this callback waits for two round trips
                            // before the server post begins.
                            string tokenResponse = GetToken(code);
                            
                            JObject jsonTokenObj = Helpers.NetHelper.LoadTryTwo(tokenResponse);
                            // An error reply is recognised by its raw text containing "errcode".
                            // Its errmsg is shown and the activity closes without changing any
                            // login state.
                            if (!string.IsNullOrEmpty(jsonTokenObj.ToString()) && tokenResponse.Contains("errcode"))
                            {
                                Android.Widget.Toast.MakeText(Xamarin.Forms.Forms.Context, "登录错误:" + jsonTokenObj["errmsg"].ToString(), Android.Widget.ToastLength.Short).Show();
                                Finish();
                                break;
                            }
                            // access_token and openid from the token reply are the two inputs
                            // GetUserInfo needs.
                            string token = jsonTokenObj["access_token"].ToString();
                            string openId = jsonTokenObj["openid"].ToString();
                            string userInfoResponse = GetUserInfo(token, openId);
                            JObject jsonObj = Helpers.NetHelper.LoadTryTwo(userInfoResponse);
                            if (!string.IsNullOrEmpty(jsonObj.ToString()))
                            {
                                if (userInfoResponse.Contains("errcode"))
                                {
                                    Android.Widget.Toast.MakeText(Xamarin.Forms.Forms.Context, "登录错误:" + jsonObj["errmsg"].ToString(), Android.Widget.ToastLength.Short).Show();
                                    Finish();
                                    break;
                                }
                                //初始化返回微信的信息
                                string url1 = Helpers.Common.appDomain + "account/WXRegist";
                                string openid = jsonObj["openid"].ToString();
                                string nickname = jsonObj["nickname"].ToString();
                                string headimgurl = jsonObj["headimgurl"].ToString();
                                string sex = jsonObj["sex"].ToString();

                                // Every field except Sex is URL-escaped; Sex is sent as the raw
                                // value from the user-info reply. The continuation may run off the
                                // UI thread, which is why the toasts and page changes inside it
                                // are posted to the main thread.
                                Helpers.NetHelper.Post_FormData(url1, "WeiXin=" + Uri.EscapeDataString(openid) + "&RealName=" + Uri.EscapeDataString(nickname) + "&Photo=" + Uri.EscapeDataString(headimgurl) + "&Sex=" + sex).ContinueWith(t =>
                                {
                                    // A failed post closes the activity without touching
                                    // LoginClass.
                                    if (t.Exception != null)
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            Android.Widget.Toast.MakeText(Xamarin.Forms.Forms.Context, "登录错误:" + t.Exception.Message, Android.Widget.ToastLength.Short).Show();
                                        });
                                        Finish();
                                        return;
                                    }
                                    if (t.Status == TaskStatus.RanToCompletion)
                                    {
                                        JObject Login_Obj = Helpers.NetHelper.LoadTryTwo(t.Result);
                                        if (!string.IsNullOrEmpty(Login_Obj.ToString()))
                                        {
                                            // The server reports success with "return" equal to
                                            // "200". The null-conditional makes a missing key
                                            // compare unequal, so it shows "登录失败" instead of
                                            // throwing.
                                            if (Login_Obj["return"]?.ToString() == "200")
                                            {
                                                //当判断微信没有绑定过手机登录会返回绑定页面。
                                                if(string.IsNullOrEmpty(Login_Obj["Mobile"].ToString()))
                                                {
                                                    Device.BeginInvokeOnMainThread(() =>
                                                    {
                                                        Models.LoginClass.type = "账号统一";
                                                        Models.LoginClass.loginid = Login_Obj["Memloginid"].ToString();
                                                        Models.LoginClass.melogid = Login_Obj["Memloginid"].ToString();
                                                        Models.LoginClass.loginpwd = "";
                                                        Helpers.ViewHelper.OpenPage(new Views.PersonalCenter.AccountManage.BindingMobilePage(), false, false);
                                                        Finish();
                                                    });
                                                    return;
                                                }
                                                //根据商城登录功能进行登录保存
                                                if (string.IsNullOrEmpty(Login_Obj["Fatherid"].ToString()))
                                                {
                                                    SaveUserInfo(Login_Obj["Memloginid"].ToString());
                                                }
                                                else {
                                                    SaveUserInfo(Login_Obj["Fatherid"].ToString());
                                                }
                                                Models.LoginClass.loginid = Login_Obj["Memloginid"].ToString();//账号
                                                Models.LoginClass.loginpwd = "";//密码
                                            }
                                            else 
                                            {
                                                Device.BeginInvokeOnMainThread(() =>
                                                {
                                                    Android.Widget.Toast.MakeText(Xamarin.Forms.Forms.Context, "登录失败", Android.Widget.ToastLength.Short).Show();
                                                });
                                                Finish();
                                            }
                                        }
                                        else 
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                Android.Widget.Toast.MakeText(Xamarin.Forms.Forms.Context, "登录出错", Android.Widget.ToastLength.Short).Show();
                                            });
                                            Finish();
                                        }
                                    }
                                });
                            }
                            else 
                            {
                                Android.Widget.Toast.MakeText(Xamarin.Forms.Forms.Context, "登录出错:" + jsonObj["errmsg"].ToString(), Android.Widget.ToastLength.Short).Show();
                                Finish();
                            }
                            break;

                        // User cancel and denial close silently. Any other error code reaches no
                        // case and leaves the activity open.
                        case BaseResp.ErrCode.ErrUserCancel:
                            Finish();
                            break;
                        case BaseResp.ErrCode.ErrAuthDenied:
                            Finish();
                            break;
                    }
                    break;
                case ConstantsAPI.CommandSendmessageToWx://微信分享回调
                    switch (resp.MyErrCode)
                    {
                        //用户取消
                        case BaseResp.ErrCode.ErrUserCancel:
                            // Share toasts use this activity as their context. Finish is called
                            // right after each toast is posted.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Android.Widget.Toast.MakeText(this, "取消分享", Android.Widget.ToastLength.Long).Show();
                            });
                            Finish();
                            break;
                        //成功分享
                        case BaseResp.ErrCode.ErrOk:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Android.Widget.Toast.MakeText(this, "分享成功", Android.Widget.ToastLength.Long).Show();
                            });
                            Finish();
                            break;
                        //用户拒绝授权
                        case BaseResp.ErrCode.ErrAuthDenied:
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Android.Widget.Toast.MakeText(this, "分享失败", Android.Widget.ToastLength.Long).Show();
                            });
                            Finish();
                            break;
                    }
                    break;
            }

        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RequestWindowFeature(Android.Views.WindowFeatures.NoTitle);

            // false skips the signature check that MainActivity's shared instance performs.
            // HandleIntent reads the SDK extras and calls OnReq or OnResp on this object.
            api = WXAPIFactory.CreateWXAPI(this, WX_APP_ID, false);
            api.HandleIntent(this.Intent, this);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // Replacing Intent keeps the activity's current intent matched to the one just
            // handled, since SingleTop reuses this instance.
            this.Intent = intent;
            api.HandleIntent(intent, this);
        }

        /// <summary>
        /// 根据登录ID保存用户信息
        /// </summary>
        /// <param name="text"></param>
        private void SaveUserInfo(string text)
        {
            // Fetches appDomain + "account/" + text. For example, text "u1" requests
            // ".../account/u1". The continuation copies AccoutInfo into static state off the UI
            // thread and posts navigation to the main thread.
            Helpers.NetHelper.GetStringByUrl(Helpers.Common.appDomain + "account/" + text).ContinueWith(t =>
            {
                if (t.Exception != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Android.Widget.Toast.MakeText(Xamarin.Forms.Forms.Context, "登录错误:" + t.Exception.Message, Android.Widget.ToastLength.Short).Show();
                    });
                    Finish();
                    return;
                }
                JObject jsonObj = Helpers.NetHelper.LoadTryTwo(t.Result);

                // Each AccoutInfo key is read without a null check. A missing key throws inside
                // the continuation, and the later steps, including navigation, do not run.
                Models.LoginClass.Login_Guid = jsonObj["AccoutInfo"]["Guid"].ToString();
                Models.LoginClass.Login_MemLoginID = jsonObj["AccoutInfo"]["MemLoginID"].ToString();
                Models.LoginClass.Login_Pwd = jsonObj["AccoutInfo"]["Pwd"].ToString();
                Models.LoginClass.Login_PayPwd = jsonObj["AccoutInfo"]["PayPwd"].ToString();
                Models.LoginClass.Login_Email = jsonObj["AccoutInfo"]["Email"].ToString();
                Models.LoginClass.Login_AdvancePayment = jsonObj["AccoutInfo"]["AdvancePayment"].ToString();
                Models.LoginClass.Login_Mobile = jsonObj["AccoutInfo"]["Mobile"].ToString();
                Models.LoginClass.Login_Score = jsonObj["AccoutInfo"]["Score"].ToString();
                Models.LoginClass.Login_MemberRank = jsonObj["AccoutInfo"]["MemberRank"].ToString();
                Models.LoginClass.Login_RememberMe = jsonObj["AccoutInfo"]["RememberMe"].ToString();
                Models.LoginClass.Login_Url = jsonObj["AccoutInfo"]["Url"].ToString();
                Models.LoginClass.Login_RealName = jsonObj["AccoutInfo"]["RealName"].ToString();
                Models.LoginClass.Login_Name = jsonObj["AccoutInfo"]["Name"].ToString();
                Models.LoginClass.Login_QQ = jsonObj["AccoutInfo"]["QQ"].ToString();
                Models.LoginClass.Login_Photo = jsonObj["AccoutInfo"]["Photo"].ToString();
                Models.LoginClass.Login_MemberType = jsonObj["AccoutInfo"]["MemberType"].ToString();
                // The Settings credentials copy the LoginClass values just read.
                Helpers.Settings.loginAccount = jsonObj["AccoutInfo"]["MemLoginID"].ToString();
                Helpers.Settings.loginAccount = Models.LoginClass.Login_MemLoginID;
                Helpers.Settings.loginPassword = Models.LoginClass.Login_Pwd;

                // An empty isWDStore becomes 0. Otherwise the text must parse as an integer: "1"
                // gives 1, and non-numeric text throws.
                if (string.IsNullOrEmpty(jsonObj["AccoutInfo"]["isWDStore"].ToString()))
                {
                    Models.LoginClass.Login_isWDStore = 0;
                }
                else
                {
                    Models.LoginClass.Login_isWDStore = Convert.ToInt32(jsonObj["AccoutInfo"]["isWDStore"].ToString());
                }

                // Runs after loginAccount is set, because SetDistribution compares it with
                // InterestCode.
                SetDistribution();

                // With no recorded JumpPage, the user lands on ViewHelper.CenterPage.
                if (Models.LoginClass.JumpPage == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Helpers.ViewHelper.OpenPage(Helpers.ViewHelper.CenterPage, false, false);
                        Finish();
                    });
                    return;
                }
                // Each check compares full type names exactly, so at most one page type matches.
                // For ProductDetailsPage, JumpType chooses the order or cart flow. Collect and
                // both voucher types only close the activity. A JumpType or page type that matches
                // nothing leaves the activity open.
                if (Models.LoginClass.JumpPage.GetType().FullName == typeof(Views.Category.ProductDetailsPage).FullName)
                {
                    if (Models.LoginClass.JumpType == "Order")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ((Views.Category.ProductDetailsPage)Models.LoginClass.JumpPage).Open_OrderDetailPage();

                            // Only the Order path sets Login_State here.
                            Models.LoginClass.Login_State = true;
                            Finish();
                        });
                    }
                    if (Models.LoginClass.JumpType == "Cart")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ((Views.Category.ProductDetailsPage)Models.LoginClass.JumpPage).Open_CartPage();
                            Finish();
                        });
                    }
                    if (Models.LoginClass.JumpType == "Collect")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Finish();
                        });
                    }
                    if (Models.LoginClass.JumpType == "DetailsVoucher")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Finish();
                        });
                    }
                    if (Models.LoginClass.JumpType == "ShopVoucher")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Finish();
                        });
                    }
                }
                if (Models.LoginClass.JumpPage.GetType().FullName == typeof(Views.Shop.ShopDetailsPage).FullName)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Finish();
                    });
                }
                if (Models.LoginClass.JumpPage.GetType().FullName == typeof(Views.MainPage).FullName)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ((Views.MainPage)Models.LoginClass.JumpPage).OpenCartPage();
                        Finish();
                    });
                }

                if (Models.LoginClass.JumpPage.GetType().FullName == typeof(Views.Category.CategoryPage).FullName)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ((Views.Category.CategoryPage)Models.LoginClass.JumpPage).OpenCartPage();
                        Finish();
                    });
                }
                if (Models.LoginClass.JumpPage.GetType().FullName == typeof(Views.ImagePage.ImagePage).FullName)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ((Views.ImagePage.ImagePage)Models.LoginClass.JumpPage).OpenCartPage();
                        Finish();
                    });
                }
                if (Models.LoginClass.JumpPage.GetType().FullName == typeof(Views.Category.AgentListPage).FullName)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The recorded AgentListPage is not reused; a new one with PageSource
                        // "Daili" is opened.
                        Helpers.ViewHelper.OpenPage(new Views.Category.AgentListPage() { PageSource = "Daili" }, false, false);
                        Finish();
                    });
                }
                if (Models.LoginClass.JumpPage.GetType().FullName == typeof(Views.PersonalCenter.CenterFreeNaPage).FullName)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Helpers.ViewHelper.OpenPage(new Views.PersonalCenter.CenterFreeNaPage(), false, false);
                        Finish();
                    });
                }
            });
        }

        /// <summary>
        /// Sends the stored InterestCode to the server for the logged-in account. It is skipped
        /// when InterestCode is blank or equals the account itself. For example, loginAccount "u1"
        /// with InterestCode "s9" requests appDomain + "AddAppIPShopid/u1?shopid=s9". The
        /// completion handler ignores the result.
        /// </summary>
        private void SetDistribution()
        {
            if (!string.IsNullOrWhiteSpace(Helpers.Settings.InterestCode) && !Helpers.Settings.loginAccount.Equals(Helpers.Settings.InterestCode))
            {

                Helpers.AsyncMsg Asyn = new Helpers.AsyncMsg();
                string StrUrl = Helpers.Common.appDomain + "AddAppIPShopid/";
                string StrParam = Helpers.Settings.loginAccount + "?shopid=" + Helpers.Settings.InterestCode ?? "";
                Asyn.Completion += new Helpers.AsyncMsg.AsyncMsgEventHandler((Object Result, string ee) =>
                {
                });
                Helpers.NetHelper.GetStringByUrl(StrUrl + StrParam, Asyn);
            }
        }

        /// <summary>
        /// 获取token
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        private string GetToken(string code)
        {
            var url = string.Empty;
            // Builds the token-exchange URL from the app id, secret and one-time code, then
            // returns the raw reply text. Callers detect errors by searching that text for
            // "errcode".
            url = Helpers.Common.wxApiDomain + "sns/oauth2/access_token?appid=" + WX_APP_ID + "&secret=" + WX_APP_SECRET + "&code=" + code + "&grant_type=authorization_code";

            return webClient.DownloadString(url);
        }

        /// <summary>
        /// 获取用户信息
        /// </summary>
        /// <param name="token"></param>
        /// <param name="openid"></param>
        /// <returns></returns>
        private string GetUserInfo(string token, string openid)
        {
            var url = string.Empty;
            // Requests the profile for this openid with the access token. OnResp reads openid,
            // nickname, headimgurl and sex from the reply.
            url = Helpers.Common.wxApiDomain + "sns/userinfo?access_token=" + token + "&openid=" + openid ?? "";
            return webClient.DownloadString(url);
        }
    }
}
