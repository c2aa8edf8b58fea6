// Stand-in for the WeChat open SDK (com.tencent.mm.sdk): the app-side API object, and the request/response
// types that WXEntryActivity reads. WeChat itself is not on this phone: an answer reaches the app only as an
// intent to WXEntryActivity carrying the extras below, which HandleIntent turns into a response.
using Android.Content;
using Com.Tencent.MM.Sdk.Modelbase;
using Com.Tencent.MM.Sdk.Modelmsg;

namespace Com.Tencent.MM.Sdk.Modelbase
{
    public abstract class BaseReq : Java.Lang.Object
    {
        public string Transaction { get; set; }
        public abstract int Type { get; }
    }

    public abstract class BaseResp : Java.Lang.Object
    {
        public static class ErrCode
        {
            public const int ErrOk = 0;
            public const int ErrComm = -1;
            public const int ErrUserCancel = -2;
            public const int ErrSentFailed = -3;
            public const int ErrAuthDenied = -4;
        }

        public int MyErrCode { get; set; }
        public string ErrStr { get; set; }
        public string Transaction { get; set; }
        public abstract int Type { get; }
    }
}

namespace Com.Tencent.MM.Sdk.Modelmsg
{
    public static class SendAuth
    {
        public class Req : BaseReq
        {
            public string Scope { get; set; }
            public string State { get; set; }
            public override int Type => Openapi.ConstantsAPI.CommandSendauth;
        }

        public class Resp : BaseResp
        {
            public string Code { get; set; }
            public string State { get; set; }
            public override int Type => Openapi.ConstantsAPI.CommandSendauth;
        }
    }

    public static class SendMessageToWX
    {
        public class Resp : BaseResp
        {
            public override int Type => Openapi.ConstantsAPI.CommandSendmessageToWx;
        }
    }
}

namespace Com.Tencent.MM.Sdk.Openapi
{
    public static class ConstantsAPI
    {
        public const int CommandSendauth = 1;
        public const int CommandSendmessageToWx = 2;
    }

    public interface IWXAPIEventHandler
    {
        void OnReq(BaseReq req);
        void OnResp(BaseResp resp);
    }

    public interface IWXAPI
    {
        bool RegisterApp(string appId);
        bool HandleIntent(Intent intent, IWXAPIEventHandler handler);
    }

    public static class WXAPIFactory
    {
        public static IWXAPI CreateWXAPI(Context context, string appId, bool checkSignature) => new WXApi(appId);
    }

    /// <summary>The app's handle on WeChat.</summary>
    public sealed class WXApi : IWXAPI
    {
        /// <summary>Extras of an intent that carries WeChat's answer.</summary>
        public const string ExtraType = "wechat.type", ExtraErrCode = "wechat.errcode", ExtraCode = "wechat.code";

        public WXApi(string appId) { AppId = appId; }

        public string AppId { get; }
        public bool Registered { get; private set; }

        public bool RegisterApp(string appId)
        {
            Registered = appId == AppId;
            return Registered;
        }

        /// <summary>Hands WeChat's answer in the intent to the handler; false if the intent carries none.</summary>
        public bool HandleIntent(Intent intent, IWXAPIEventHandler handler)
        {
            if (intent?.Extras?.ContainsKey(ExtraType) != true) return false;
            int errCode = intent.GetIntExtra(ExtraErrCode, BaseResp.ErrCode.ErrOk);
            BaseResp resp = intent.GetIntExtra(ExtraType, 0) == ConstantsAPI.CommandSendmessageToWx
                ? new SendMessageToWX.Resp { MyErrCode = errCode }
                : new SendAuth.Resp { MyErrCode = errCode, Code = intent.GetStringExtra(ExtraCode) };
            handler.OnResp(resp);
            return true;
        }
    }
}
