// Stand-in for the QQ open SDK (com.tencent.tauth, com.tencent.connect): sign-in, user info and share calls.
// QQ itself is not on this phone: the stand-in plays it. The phone's QQ user (Tencent.PhoneUser) allows every
// sign-in (openid derived from the nickname, a new access token each time) and sends every share; the answer
// reaches the request's listener on the main thread, as QQ's activity result would.
using System;
using System.Security.Cryptography;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Com.Tencent.Connect.Auth;
using Org.Json;

namespace Com.Tencent.Tauth
{
    public interface IUiListener
    {
        void OnCancel();
        void OnComplete(Java.Lang.Object p0);
        void OnError(UiError p0);
    }

    /// <summary>A failed request's error; the phone's QQ user never lets a request fail.</summary>
    public class UiError : Java.Lang.Object
    {
    }

    public class Tencent : Java.Lang.Object
    {
        Tencent() { }

        public static Tencent CreateInstance(string appId, Context context) => new Tencent();

        public string OpenId { get; set; }
        public string AccessToken { get; private set; }
        public bool IsSessionValid => AccessToken != null;
        public QQToken QQToken => new QQToken();

        /// <summary>The QQ user signed in to QQ on this phone (a nickname).</summary>
        public static string PhoneUser { get; } = "QQ用户";

        /// <summary>The openid of the phone's QQ user for this app.</summary>
        public static string PhoneOpenId =>
            Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("qq:" + PhoneUser)));

        /// <summary>QQ answers the request: its listener gets the reply on the main thread.</summary>
        internal static void Answer(IUiListener listener, JSONObject reply) => Host.Post(() => listener.OnComplete(reply));

        public int Login(Activity activity, string scope, IUiListener listener)
        {
            Answer(listener, new JSONObject().Put("openid", PhoneOpenId)
                .Put("access_token", Guid.NewGuid().ToString("N").ToUpperInvariant()).Put("expires_in", "7776000"));
            return 0;
        }

        public void Logout(Context context)
        {
            AccessToken = null;
            OpenId = null;
        }

        public void SetAccessToken(string accessToken, string expiresIn) => AccessToken = accessToken;

        public void ShareToQQ(Activity activity, Bundle @params, IUiListener listener)
        {
            Host.Screen.AddExternal("QQ share (" + (@params.GetInt("req_type") == 1 ? "friend" : "Qzone") + "): "
                + @params.GetString("title") + " " + @params.GetString("targetUrl"));
            Answer(listener, new JSONObject().Put("ret", "0"));
        }

        /// <summary>Passes an activity result from QQ to the listener; false if it is not QQ's.</summary>
        public static bool OnActivityResultData(int requestCode, int resultCode, Intent data, IUiListener listener) => false;
    }
}

namespace Com.Tencent.Connect.Auth
{
    /// <summary>The signed-in session that a user-info request is made with.</summary>
    public class QQToken : Java.Lang.Object
    {
    }
}

namespace Com.Tencent.Connect
{
    public class UserInfo : Java.Lang.Object
    {
        public UserInfo(Context context, Auth.QQToken token) { }

        /// <summary>QQ answers with the phone's QQ user.</summary>
        public void GetUserInfo(Tauth.IUiListener listener) =>
            Tauth.Tencent.Answer(listener, new Org.Json.JSONObject().Put("ret", "0")
                .Put("nickname", Tauth.Tencent.PhoneUser).Put("gender", "男").Put("figureurl_qq_2", ""));
    }
}
