// Stand-in for the WeChat open SDK (com.tencent.mm.sdk): the app-side API object, and the request/response
// types that WXEntryActivity reads. WeChat itself is not on this phone: an answer reaches the app only as an
// intent to WXEntryActivity carrying the extras below, which HandleIntent turns into a response.
// SendReq plays the WeChat app: a sign-in request is allowed by the phone's WeChat user (PhoneUser), whose code
// comes from the WeChat web sign-in stand-in (B/weixin/, B = env MALL_SERVER or http://127.0.0.1:5080/); a share
// is sent; a pay request goes to the WeChat Pay (billing) stand-in (WeChatPay.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.StandIn;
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
            public const int ErrAuthDenied = -4;
        }

        public int MyErrCode { get; set; }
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
            public override int Type => Openapi.ConstantsAPI.CommandSendauth;
        }
    }

    public static class SendMessageToWX
    {
        public class Req : BaseReq
        {
            public const int WXSceneSession = 0;
            public const int WXSceneTimeline = 1;
            public WXMediaMessage Message { get; set; }
            public int Scene { get; set; }
            public override int Type => Openapi.ConstantsAPI.CommandSendmessageToWx;
        }

        public class Resp : BaseResp
        {
            public override int Type => Openapi.ConstantsAPI.CommandSendmessageToWx;
        }
    }
}

namespace Com.Tencent.MM.Sdk.Modelmsg
{
    public interface IMediaObject { }

    public class WXWebpageObject : Java.Lang.Object, IMediaObject
    {
        public string WebpageUrl { get; set; }
    }

    public class WXTextObject : Java.Lang.Object, IMediaObject
    {
        public string Text { get; set; }
    }

    public class WXMediaMessage : Java.Lang.Object
    {
        public WXMediaMessage(IMediaObject mediaObject) { MediaObject = mediaObject; }
        public IMediaObject MediaObject { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
    }
}

namespace Com.Tencent.MM.Sdk.Modelpay
{
    public class PayReq : BaseReq
    {
        public string AppId { get; set; }
        public string PartnerId { get; set; }
        public string PrepayId { get; set; }
        public string NonceStr { get; set; }
        public string TimeStamp { get; set; }
        public string PackageValue { get; set; }
        public string Sign { get; set; }
        public override int Type => Openapi.ConstantsAPI.CommandPayByWx;
    }
}

namespace Com.Tencent.MM.Sdk.Openapi
{
    public static class ConstantsAPI
    {
        public const int CommandSendauth = 1;
        public const int CommandSendmessageToWx = 2;
        public const int CommandPayByWx = 5;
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
        bool SendReq(BaseReq req);
        bool IsWXAppInstalled { get; }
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

        public bool RegisterApp(string appId) => appId == AppId;

        /// <summary>The WeChat user signed in to WeChat on this phone (a nickname).</summary>
        public static string PhoneUser { get; } = "微信用户";

        public bool IsWXAppInstalled => true;

        /// <summary>WeChat takes the request and answers through WXEntryActivity (a pay request: WeChat Pay, through WXPayEntryActivity).</summary>
        public bool SendReq(BaseReq req)
        {
            switch (req)
            {
                case SendAuth.Req:
                    string code = Authorize();
                    Answer(ConstantsAPI.CommandSendauth, code == null ? BaseResp.ErrCode.ErrComm : BaseResp.ErrCode.ErrOk, code);
                    return true;
                case SendMessageToWX.Req share:
                    Host.Screen.AddExternal("WeChat share (" + (share.Scene == SendMessageToWX.Req.WXSceneTimeline ? "moments" : "chat") + "): "
                        + share.Message?.Title + " " + (share.Message?.MediaObject as WXWebpageObject)?.WebpageUrl);
                    Answer(ConstantsAPI.CommandSendmessageToWx, BaseResp.ErrCode.ErrOk, null);
                    return true;
                case Modelpay.PayReq pay:
                    Modelpay.WeChatPay.Pay(pay);
                    return true;
            }
            return false;
        }

        /// <summary>The phone's WeChat user allows the sign-in: WeChat's server issues a one-time code (null: no answer).</summary>
        string Authorize() => Fetch(async client =>
        {
            var body = new FormUrlEncodedContent(new[] { KeyValuePair.Create("appid", AppId), KeyValuePair.Create("user", PhoneUser) });
            string reply = await (await client.PostAsync(Server + "weixin/sns/oauth2/authorize", body)).Content.ReadAsStringAsync();
            return (string)Newtonsoft.Json.Linq.JObject.Parse(reply)["code"];
        });

        /// <summary>Where the WeChat web sign-in and WeChat Pay stand-ins answer: env MALL_SERVER, else this machine.</summary>
        internal static string Server => Environment.GetEnvironmentVariable("MALL_SERVER") ?? "http://127.0.0.1:5080/";

        /// <summary>Makes a call to those stand-ins (request and reading of the reply) and waits for it; null if any of it fails.</summary>
        internal static string Fetch(Func<HttpClient, System.Threading.Tasks.Task<string>> call)
        {
            try
            {
                using var client = new HttpClient();
                return System.Threading.Tasks.Task.Run(() => call(client)).Result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>WeChat opens the app's activity (package + ".wxapi." + entry) with its answer.</summary>
        internal static void Answer(int type, int errCode, string code, string entry = "WXEntryActivity")
        {
            Type activity = Host.AppAssembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.Name == Host.PackageName + ".wxapi." + entry);
            var intent = new Intent(Host.Application, activity).AddFlags(ActivityFlags.NewTask).PutExtra(ExtraType, type).PutExtra(ExtraErrCode, errCode);
            if (code != null) intent.PutExtra(ExtraCode, code);
            Host.StartActivity(Host.Application, intent);
        }

        /// <summary>Hands WeChat's answer in the intent to the handler; false if the intent carries none.</summary>
        public bool HandleIntent(Intent intent, IWXAPIEventHandler handler)
        {
            if (intent?.Extras?.ContainsKey(ExtraType) != true) return false;
            int errCode = intent.GetIntExtra(ExtraErrCode, BaseResp.ErrCode.ErrOk);
            int type = intent.GetIntExtra(ExtraType, 0);
            BaseResp resp = type switch
            {
                ConstantsAPI.CommandPayByWx => new Modelpay.PayResp { MyErrCode = errCode },
                ConstantsAPI.CommandSendmessageToWx => new SendMessageToWX.Resp { MyErrCode = errCode },
                _ => new SendAuth.Resp { MyErrCode = errCode, Code = intent.GetStringExtra(ExtraCode) },
            };
            handler.OnResp(resp);
            return true;
        }
    }
}
