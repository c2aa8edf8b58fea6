/*
 * Runs QQ sign-in and QQ sharing inside two translucent Android activities that stay open only
 * while the Tencent SDK is working. Login starts in OnCreate. The SDK result comes back through
 * OnActivityResult to a LoginListener, which puts the token and open id on the shared static
 * Tencent instance and then asks for the QQ profile through a UserInfoListener. That listener
 * posts the profile to the mall server. It then either opens mobile binding or loads the full
 * account through SaveUserInfo, fills the static LoginClass and Settings fields, and navigates
 * according to LoginClass.JumpPage and JumpType. Sharing works the same way: intent extras become
 * a share bundle, and ShareListener closes its activity on every outcome.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Com.Tencent.Tauth;
using Org.Json;
using Xamarin.Forms;

using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using Newtonsoft.Json.Linq;

namespace com.norvirex.mall.Droid
{
    /// <summary>
    /// The translucent theme keeps the Forms page underneath visible while the SDK's own login
    /// screens run over it.
    /// </summary>
    [Activity(Label = "QQActivity", Theme = "@android:style/Theme.Translucent")]
    public class QQActivity : Activity
    {
        /// <summary>
        /// Static, so the instance outlives each activity and the nested listeners can reach it
        /// without a reference. The first OnCreate creates it and later activities reuse it.
        /// </summary>
        private static Tencent mTencent;
        private String scope;
        private static String APPID = "YOUR_QQ_APP_ID";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // RequestWindowFeature has to come before any content is set on the window, which is
            // why it sits right after base.OnCreate.
            RequestWindowFeature(WindowFeatures.NoTitle);

            // CreateInstance receives only the first activity that reaches this point as its
            // context, because later instances skip creation.
            if (mTencent == null)
            {
                mTencent = Tencent.CreateInstance(APPID, this);
            }
            scope = "all";
            LoginListener DLogin = new LoginListener { qqActivity = this };
            // When the SDK still reports a valid session, no login call is made here, so no
            // listener callback runs from OnCreate.
            if (!mTencent.IsSessionValid)
            {
                mTencent.Login(this, scope, DLogin);
            }
        }

        /// <summary>
        /// The SDK login screen returns here. OnActivityResultData parses the result and calls the
        /// matching listener method, so a listener bound to this activity must be passed in; the
        /// one from OnCreate is not kept in a field.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            LoginListener DLogin = new LoginListener { qqActivity = this };
            // The SDK takes the result code as an int, so the Result enum is converted first.
            Tencent.OnActivityResultData(requestCode, Convert.ToInt32(resultCode), data, DLogin);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Logs out the shared static instance each time this activity closes. Most listener
            // outcomes end in Finish, which leads here.
            mTencent.Logout(this);
        }

        /// <summary>
        /// Gets the login outcome. Cancel and error show a toast and close the activity; success
        /// continues to the profile request.
        /// </summary>
        class LoginListener : Java.Lang.Object, IUiListener
        {
            public QQActivity qqActivity;

            public void OnCancel()
            {
                Android.Widget.Toast.MakeText(qqActivity, "登录授权取消", ToastLength.Long).Show();
                qqActivity.Finish();
            }

            public void OnComplete(Java.Lang.Object p0)
            {
                // A null result returns without a toast and without calling Finish.
                if (p0 == null)
                {
                    return;
                }

                try
                {
                    // GetString throws JSONException when a key is missing, and the catch below
                    // turns that into a toast and closes the activity.
                    JSONObject obj = (JSONObject)p0;
                    string openId = obj.GetString("openid");
                    string accessToken = obj.GetString("access_token");
                    string expires = obj.GetString("expires_in");
                    // The token, expiry and open id are set on the shared instance before
                    // getUserInfo, because getUserInfo reads QQToken from that same instance.
                    mTencent.SetAccessToken(accessToken, expires);
                    mTencent.OpenId = openId;
                    getUserInfo(openId);
                }
                catch (JSONException ex)
                {
                    Toast.MakeText(qqActivity, ex.Message, ToastLength.Long).Show();
                    qqActivity.Finish();
                }
            }

            public void OnError(UiError p0)
            {
                Android.Widget.Toast.MakeText(qqActivity, "登录授权出错", ToastLength.Long).Show();
                qqActivity.Finish();
            }

            /// <summary>
            /// Builds a UserInfo request from the current session token. The open id is handed to
            /// the listener because the profile response is not read for it.
            /// </summary>
            public void getUserInfo(string openid)
            {
                UserInfoListener listener = new UserInfoListener { thisActivity = qqActivity, openid = openid };
                global::Com.Tencent.Connect.Auth.QQToken token = QQActivity.mTencent.QQToken;
                global::Com.Tencent.Connect.UserInfo info = new global::Com.Tencent.Connect.UserInfo(qqActivity, token);
                info.GetUserInfo(listener);
            }
        }

        /// <summary>
        /// Gets the QQ profile, registers or looks up the account on the mall server, and drives
        /// the rest of the login.
        /// </summary>
        class UserInfoListener : Java.Lang.Object, IUiListener
        {
            public QQActivity thisActivity;
            /// <summary>
            /// Filled by getUserInfo before the request is sent; it stays empty only if the
            /// listener is built some other way.
            /// </summary>
            public string openid = string.Empty;

            public void OnCancel()
            {
                Android.Widget.Toast.MakeText(thisActivity, "获取用户信息取消", ToastLength.Long).Show();
                thisActivity.Finish();
            }

            public void OnComplete(Java.Lang.Object p0)
            {
                if (p0 == null)
                {
                    return;
                }

                try
                {
                    JSONObject obj = (JSONObject)p0;
                    string openId = this.openid;
                    string name = obj.GetString("nickname");
                    string img = obj.GetString("figureurl_qq_2");
                    // sex is 0 when the gender string equals the literal compared here, and 1 for
                    // any other value, including an empty one.
                    int sex = (obj.GetString("gender") == "男" ? 0 : 1);

                    // Every string value is escaped with Uri.EscapeDataString before it is joined
                    // into the form body; for example, a nickname "a b" is sent as "a%20b". sex is
                    // an int and goes in as is. The continuation runs off the UI thread, so all UI
                    // work inside it is posted through BeginInvokeOnMainThread, and the
                    // JSONException catch below does not cover it.
                    NetHelper.Post_FormData(Common.appDomain + "account/QQRegist", "QQ=" + Uri.EscapeDataString(openId) + "&RealName=" + Uri.EscapeDataString(name) + "&Photo=" + Uri.EscapeDataString(img) + "&Sex=" + sex).ContinueWith(t =>
                    {
                        // A faulted request shows its message on the main thread and closes the
                        // activity.
                        if (t.Exception != null)
                        {
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                Toast.MakeText(thisActivity, "登录错误" + t.Exception.Message, ToastLength.Long).Show();
                            });
                            thisActivity.Finish();
                            return;
                        }

                        // Only a task that ran to completion is handled; a canceled task falls
                        // through and does nothing.
                        if (t.Status == TaskStatus.RanToCompletion)
                        {

                            // LoadTryTwo parses the response body into a JObject. An empty
                            // ToString result is sent to the error toast branch below.
                            JObject Login_Obj = NetHelper.LoadTryTwo(t.Result);
                            if (!string.IsNullOrEmpty(Login_Obj.ToString()))
                            {
                                // The null-conditional makes a missing "return" key count as
                                // failure; success requires the exact string "200".
                                if (Login_Obj["return"]?.ToString() == "200")
                                {
                                    // An account with no mobile number is sent to
                                    // BindingMobilePage with LoginClass primed for binding. The
                                    // return skips SaveUserInfo, so the account fields are not
                                    // loaded on this path.
                                    if (string.IsNullOrEmpty(Login_Obj["Mobile"].ToString()))
                                    {
                                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                        {
                                            LoginClass.type = "账号统一";
                                            LoginClass.loginid = Login_Obj["Memloginid"].ToString();
                                            LoginClass.melogid = Login_Obj["Memloginid"].ToString();
                                            LoginClass.loginpwd = "";
                                            ViewHelper.OpenPage(new com.norvirex.mall.Views.PersonalCenter.AccountManage.BindingMobilePage(), false);
                                            ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                                            thisActivity.Finish();
                                        });
                                        return;
                                    }

                                    // A non-empty Fatherid means the account is loaded by that id
                                    // instead of by Memloginid.
                                    if (string.IsNullOrEmpty(Login_Obj["Fatherid"].ToString()))
                                    {
                                        SaveUserInfo(Login_Obj["Memloginid"].ToString());
                                    }
                                    else
                                    {
                                        SaveUserInfo(Login_Obj["Fatherid"].ToString());
                                    }

                                    // These lines run as soon as SaveUserInfo has started its
                                    // request, so they are set before its continuation fills the
                                    // other LoginClass fields.
                                    LoginClass.loginid = Login_Obj["Memloginid"].ToString();
                                    LoginClass.loginpwd = "";
                                }
                                else
                                {
                                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                    {
                                        Toast.MakeText(thisActivity, "登录失败", ToastLength.Long).Show();
                                    });
                                    thisActivity.Finish();
                                }
                            }
                            else
                            {
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {
                                    Toast.MakeText(thisActivity, "登录错误", ToastLength.Long).Show();
                                });
                            }
                        }
                    });
                }
                catch (JSONException ex)
                {
                    Toast.MakeText(thisActivity, ex.Message, ToastLength.Long).Show();
                    thisActivity.Finish();
                }
            }

            public void OnError(UiError p0)
            {
                Android.Widget.Toast.MakeText(thisActivity, "获取用户信息出错", ToastLength.Long).Show();
                thisActivity.Finish();
            }

            /// <summary>
            /// Fetches account/{text} and copies the AccoutInfo object into the static LoginClass
            /// fields. It then saves the credentials to Settings, registers distribution, and
            /// closes the login by navigating to the page chosen from LoginClass.JumpPage.
            /// </summary>
            private void SaveUserInfo(String text)
            {
                // text is joined into the path unescaped; it is either Memloginid or Fatherid from
                // the registration response.
                NetHelper.GetStringByUrl(Common.appDomain + "account/" + text).ContinueWith(t =>
                {
                    if (t.Exception != null)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            Toast.MakeText(thisActivity, "登录错误" + t.Exception.Message, ToastLength.Long).Show();
                        });
                        thisActivity.Finish();
                        return;
                    }
                    JObject Login_Obj = NetHelper.LoadTryTwo(t.Result);

                    if (!string.IsNullOrEmpty(Login_Obj.ToString()))
                    {
                        // Each field is copied from AccoutInfo as its string form.
                        LoginClass.Login_Guid = Login_Obj["AccoutInfo"]["Guid"].ToString();
                        LoginClass.Login_MemLoginID = Login_Obj["AccoutInfo"]["MemLoginID"].ToString();
                        LoginClass.Login_Pwd = Login_Obj["AccoutInfo"]["Pwd"].ToString();
                        LoginClass.Login_PayPwd = Login_Obj["AccoutInfo"]["PayPwd"].ToString();
                        LoginClass.Login_Email = Login_Obj["AccoutInfo"]["Email"].ToString();
                        LoginClass.Login_AdvancePayment = Login_Obj["AccoutInfo"]["AdvancePayment"].ToString();
                        LoginClass.Login_Mobile = Login_Obj["AccoutInfo"]["Mobile"].ToString();
                        LoginClass.Login_Score = Login_Obj["AccoutInfo"]["Score"].ToString();
                        LoginClass.Login_MemberRank = Login_Obj["AccoutInfo"]["MemberRank"].ToString();
                        LoginClass.Login_RememberMe = Login_Obj["AccoutInfo"]["RememberMe"].ToString();
                        LoginClass.Login_Url = Login_Obj["AccoutInfo"]["Url"].ToString();
                        LoginClass.Login_RealName = Login_Obj["AccoutInfo"]["RealName"].ToString();
                        LoginClass.Login_Name = Login_Obj["AccoutInfo"]["Name"].ToString();
                        LoginClass.Login_QQ = Login_Obj["AccoutInfo"]["QQ"].ToString();
                        LoginClass.Login_Photo = Login_Obj["AccoutInfo"]["Photo"].ToString();
                        LoginClass.Login_MemberType = Login_Obj["AccoutInfo"]["MemberType"].ToString();

                        // Must come before SetDistribution, which reads Settings.loginAccount.
                        Settings.loginAccount = LoginClass.Login_MemLoginID;
                        Settings.loginPassword = LoginClass.Login_Pwd;

                        SetDistribution();

                        // With no page waiting on the login, the user goes to the center page.
                        if (LoginClass.JumpPage == null)
                        {
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                ViewHelper.OpenPage(ViewHelper.CenterPage, false);
                                ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                                thisActivity.Finish();
                            });
                            return;
                        }

                        // Pages are matched by the full type name of JumpPage. Because JumpPage
                        // has one runtime type, at most one of the page blocks below runs.
                        if (LoginClass.JumpPage.GetType().FullName == (typeof(com.norvirex.mall.Views.Category.ProductDetailsPage).FullName))
                        {
                            // For ProductDetailsPage, JumpType chooses the follow-up. Order and
                            // Cart call back into that page before removing the login page.
                            if (LoginClass.JumpType == "Order")
                            {
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {
                                    ((com.norvirex.mall.Views.Category.ProductDetailsPage)LoginClass.JumpPage).Open_OrderDetailPage();
                                    ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                                    thisActivity.Finish();
                                });
                            }

                            if (LoginClass.JumpType == "Cart")
                            {
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {
                                    ((com.norvirex.mall.Views.Category.ProductDetailsPage)LoginClass.JumpPage).Open_CartPage();
                                    ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                                    thisActivity.Finish();
                                });
                            }

                            // Collect and both voucher types only remove the login page and close,
                            // which leaves the user on the product page.
                            if (LoginClass.JumpType == "Collect")
                            {
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {
                                    ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                                    thisActivity.Finish();
                                });
                            }

                            if (LoginClass.JumpType == "DetailsVoucher")
                            {
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {
                                    ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                                    thisActivity.Finish();
                                });
                            }

                            if (LoginClass.JumpType == "ShopVoucher")
                            {
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {
                                    ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                                    thisActivity.Finish();
                                });
                            }
                        }

                        // A shop details page only needs the login page removed.
                        if (LoginClass.JumpPage.GetType().FullName == (typeof(com.norvirex.mall.Views.Shop.ShopDetailsPage).FullName))
                        {
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                                thisActivity.Finish();
                            });
                        }

                        // MainPage, CategoryPage and ImagePage each open their cart page through
                        // their own OpenCartPage method.
                        if (LoginClass.JumpPage.GetType().FullName == (typeof(com.norvirex.mall.Views.MainPage).FullName))
                        {
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                ((com.norvirex.mall.Views.MainPage)LoginClass.JumpPage).OpenCartPage();
                                ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                                thisActivity.Finish();
                            });
                        }

                        if (LoginClass.JumpPage.GetType().FullName == (typeof(com.norvirex.mall.Views.Category.CategoryPage).FullName))
                        {
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                ((com.norvirex.mall.Views.Category.CategoryPage)LoginClass.JumpPage).OpenCartPage();
                                ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                                thisActivity.Finish();
                            });
                        }

                        if (LoginClass.JumpPage.GetType().FullName == (typeof(com.norvirex.mall.Views.ImagePage.ImagePage).FullName))
                        {
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                ((com.norvirex.mall.Views.ImagePage.ImagePage)LoginClass.JumpPage).OpenCartPage();
                                ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                                thisActivity.Finish();
                            });
                        }

                        // Opens a new AgentListPage with PageSource "Daili" instead of reusing
                        // JumpPage.
                        if (LoginClass.JumpPage.GetType().FullName == (typeof(com.norvirex.mall.Views.Category.AgentListPage).FullName))
                        {
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {

                                ViewHelper.OpenPage(new com.norvirex.mall.Views.Category.AgentListPage { PageSource = "Daili" }, false);
                                ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                                thisActivity.Finish();
                            });
                        }

                        // Opens a new CenterFreeNaPage instead of reusing JumpPage.
                        if (LoginClass.JumpPage.GetType().FullName == (typeof(com.norvirex.mall.Views.PersonalCenter.CenterFreeNaPage).FullName))
                        {
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                ViewHelper.OpenPage(new com.norvirex.mall.Views.PersonalCenter.CenterFreeNaPage(), false);
                                ViewHelper.RemovePage(LoginClass.JumpRemvPage);
                                thisActivity.Finish();
                            });
                        }
                    }
                });
            }

            /// <summary>
            /// Sends the saved interest code only when one is set and it differs from the logged-in
            /// account. For example, account "u1" with code "s9" requests appDomain +
            /// "AddAppIPShopid/u1?shopid=s9". The completion handler is empty, so the response is
            /// not read.
            /// </summary>
            private void SetDistribution()
            {
                if (!String.IsNullOrWhiteSpace(Settings.InterestCode) && !Settings.loginAccount.Equals(Settings.InterestCode))
                {
                    var Msg = new AsyncMsg();
                    string url = Common.appDomain + "AddAppIPShopid/";
                    string para = Settings.loginAccount + "?shopid=" + Settings.InterestCode ?? "";
                    Msg.Completion += (Result, e) =>
                    {
                    };
                    NetHelper.GetStringByUrl(url + para, Msg);
                }
            }
        }
    }

    /// <summary>
    /// Shares a link to QQ. It holds its own static Tencent instance, separate from QQActivity's,
    /// and closes once the SDK reports back.
    /// </summary>
    [Activity(Label = "QQShareActivity", Theme = "@android:style/Theme.Translucent")]
    public class QQShareActivity : Activity
    {
        private static Tencent mTencent;
        private static String APPID = "YOUR_QQ_APP_ID";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RequestWindowFeature(WindowFeatures.NoTitle);

            if (mTencent == null)
            {
                mTencent = Tencent.CreateInstance(APPID, this);
            }
            ShareListener listener = new ShareListener { activity = this };
            // Each extra is read as a string; a missing extra comes back null and is put into the
            // bundle as null.
            String url = Intent.GetStringExtra("url");
            String title = Intent.GetStringExtra("title");
            String desc = Intent.GetStringExtra("desc");
            String imgurl = Intent.GetStringExtra("imgurl");
            String tag = Intent.GetStringExtra("tag");

            var bundle = new Bundle();
            // Tag "hy" sets req_type to 1. Any other tag, including null, sets cflag to 1 instead.
            // Both branches put the same title, summary, target and image keys.
            if (tag == "hy")
            {
                bundle.PutInt("req_type", 1);
                bundle.PutString("title", title);
                bundle.PutString("summary", desc);
                bundle.PutString("targetUrl", url);
                bundle.PutString("imageUrl", imgurl);
            }
            else
            {
                bundle.PutInt("cflag", 1);
                bundle.PutString("title", title);
                bundle.PutString("summary", desc);
                bundle.PutString("targetUrl", url);
                bundle.PutString("imageUrl", imgurl);
            }

            mTencent.ShareToQQ(this, bundle, listener);
        }

        /// <summary>
        /// Works like the login activity: the SDK result is routed to a new ShareListener bound to
        /// this activity.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            ShareListener listener = new ShareListener { activity = this };
            Tencent.OnActivityResultData(requestCode, Convert.ToInt32(resultCode), data, listener);
        }

        /// <summary>
        /// Every outcome shows a toast and closes the share activity; OnComplete does not read the
        /// result object.
        /// </summary>
        class ShareListener : Java.Lang.Object, IUiListener
        {
            public QQShareActivity activity;
            public void OnCancel()
            {
                Android.Widget.Toast.MakeText(activity, "分享取消", ToastLength.Long).Show();
                activity.Finish();
            }

            public void OnComplete(Java.Lang.Object p0)
            {
                Android.Widget.Toast.MakeText(activity, "分享成功", ToastLength.Long).Show();
                activity.Finish();
            }

            public void OnError(UiError p0)
            {
                Android.Widget.Toast.MakeText(activity, "分享出错", ToastLength.Long).Show();
                activity.Finish();
            }
        }
    }

}
