// Stand-in for the QQ open SDK (com.tencent.tauth, com.tencent.connect): sign-in, user info and share calls.
// QQ itself is not on this phone: a request stays pending (Tencent.Pending) until something answers its
// listener; nothing answers it yet.
using Android.App;
using Android.Content;
using Android.OS;
using Com.Tencent.Connect.Auth;

namespace Com.Tencent.Tauth
{
    public interface IUiListener
    {
        void OnCancel();
        void OnComplete(Java.Lang.Object p0);
        void OnError(UiError p0);
    }

    public class UiError : Java.Lang.Object
    {
        public UiError(int errorCode, string errorMessage, string errorDetail)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
            ErrorDetail = errorDetail;
        }

        public int ErrorCode { get; }
        public string ErrorMessage { get; }
        public string ErrorDetail { get; }
    }

    public class Tencent : Java.Lang.Object
    {
        Tencent(string appId) { AppId = appId; }

        public static Tencent CreateInstance(string appId, Context context) => new Tencent(appId);

        /// <summary>The last request sent to QQ (login, user info or share) and its listener, until answered.</summary>
        public static (string Request, IUiListener Listener)? Pending { get; set; }

        public string AppId { get; }
        public string OpenId { get; set; }
        public string AccessToken { get; private set; }
        public bool IsSessionValid => AccessToken != null;
        public QQToken QQToken => new QQToken(AppId, OpenId, AccessToken);

        public int Login(Activity activity, string scope, IUiListener listener)
        {
            Pending = ("login " + scope, listener);
            return 0;
        }

        public void Logout(Context context)
        {
            AccessToken = null;
            OpenId = null;
        }

        public void SetAccessToken(string accessToken, string expiresIn) => AccessToken = accessToken;

        public void ShareToQQ(Activity activity, Bundle @params, IUiListener listener) =>
            Pending = ("share " + @params.GetString("targetUrl"), listener);

        /// <summary>Passes an activity result from QQ to the listener; false if it is not QQ's.</summary>
        public static bool OnActivityResultData(int requestCode, int resultCode, Intent data, IUiListener listener) => false;
    }
}

namespace Com.Tencent.Connect.Auth
{
    public class QQToken : Java.Lang.Object
    {
        public QQToken(string appId, string openId, string accessToken)
        {
            AppId = appId;
            OpenId = openId;
            AccessToken = accessToken;
        }

        public string AppId { get; }
        public string OpenId { get; }
        public string AccessToken { get; }
    }
}

namespace Com.Tencent.Connect
{
    public class UserInfo : Java.Lang.Object
    {
        readonly Auth.QQToken token;

        public UserInfo(Context context, Auth.QQToken token) { this.token = token; }

        public void GetUserInfo(Tauth.IUiListener listener) =>
            Tauth.Tencent.Pending = ("userinfo " + token.OpenId, listener);
    }
}
