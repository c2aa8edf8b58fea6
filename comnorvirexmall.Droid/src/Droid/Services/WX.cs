/*
 * Builds WeChat login, payment and share requests and sends them through MainActivity.wxApi. That
 * API must already be created and registered, as PushPageActivity does. Payment results come back
 * to WXPayEntryActivity instead of to these methods.
 */
using Android.App;
using Com.Tencent.MM.Sdk.Modelmsg;
using Com.Tencent.MM.Sdk.Modelpay;
using com.norvirex.mall.Services;

[assembly: Xamarin.Forms.Dependency(typeof(com.norvirex.mall.Droid.Services.WX))]
namespace com.norvirex.mall.Droid.Services
{
    //微信登录、支付、分享：请求经 MainActivity.wxApi 发给微信，结果回到 WXEntryActivity
    public class WX : iWX
    {
        public static Activity PA;

        public void WXLogin()
        {
            SendAuth.Req req = new SendAuth.Req();
            req.Scope = "snsapi_userinfo";
            req.State = "wechat_login";
            MainActivity.wxApi.SendReq(req);
        }

        public void WXPay(string resultPayid, string resultNoncestr, string resultSign, string timestamp)
        {
            PayReq req = new PayReq();
            req.AppId = MainActivity.APP_ID;
            req.PartnerId = "YOUR_WECHAT_MCH_ID";
            req.PrepayId = resultPayid;
            req.NonceStr = resultNoncestr;
            req.TimeStamp = timestamp;
            // The caller supplies the prepay ID, nonce, timestamp and signature. Only the app ID,
            // the merchant field and the fixed package value are set here.
            req.PackageValue = "Sign=WXPay";
            req.Sign = resultSign;
            MainActivity.wxApi.SendReq(req);
        }

        public void shareText(string text, string tag)
        {
            WXMediaMessage msg = new WXMediaMessage(new WXTextObject { Text = text });
            msg.Description = text;
            Send(msg, tag);
        }

        public void shareWebPage(string url, string webpageTitle, string webpageDesc, string tag, string imgurl)
        {
            WXMediaMessage msg = new WXMediaMessage(new WXWebpageObject { WebpageUrl = url });
            msg.Title = webpageTitle;
            msg.Description = webpageDesc;
            Send(msg, tag);
        }

        //tag：Chat 发给好友，Friends 分享到朋友圈
        void Send(WXMediaMessage msg, string tag)
        {
            SendMessageToWX.Req req = new SendMessageToWX.Req();
            // The tick count gives each share request a distinct transaction string.
            req.Transaction = System.DateTime.Now.Ticks.ToString();
            req.Message = msg;
            // Any tag other than "Friends", null included, sends the message to a chat session.
            req.Scene = tag == "Friends" ? SendMessageToWX.Req.WXSceneTimeline : SendMessageToWX.Req.WXSceneSession;
            MainActivity.wxApi.SendReq(req);
        }

        public bool Visible()
        {
            // Reports only whether WeChat is installed; it makes no request.
            return MainActivity.wxApi.IsWXAppInstalled;
        }
    }
}
