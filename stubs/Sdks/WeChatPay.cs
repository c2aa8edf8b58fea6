// Stand-in for the WeChat app paying a WeChat Pay order (billing): the pay request the app sends (PayReq, through
// WXApi.SendReq) is put to the WeChat Pay stand-in (B/wxpay/pay/apppay, B = env MALL_SERVER or
// http://127.0.0.1:5080/), which says whether the prepay order is paid; it always stays unpaid unless a test marked
// it paid. WeChat then opens the app's WXPayEntryActivity (package + ".wxapi.WXPayEntryActivity") with a PayResp:
// ErrOk when paid, ErrUserCancel when not, ErrComm when the pay stand-in gave no answer.
using System;
using System.Xml.Linq;
using Com.Tencent.MM.Sdk.Modelbase;
using Com.Tencent.MM.Sdk.Openapi;

namespace Com.Tencent.MM.Sdk.Modelpay
{
    public class PayResp : BaseResp
    {
        public override int Type => ConstantsAPI.CommandPayByWx;
    }

    static class WeChatPay
    {
        internal static void Pay(PayReq req)
        {
            string state = TradeState(req.PrepayId);
            int errCode = state == "SUCCESS" ? BaseResp.ErrCode.ErrOk : state == null ? BaseResp.ErrCode.ErrComm : BaseResp.ErrCode.ErrUserCancel;
            WXApi.Answer(ConstantsAPI.CommandPayByWx, errCode, null, "WXPayEntryActivity");
        }

        /// <summary>The prepay order's trade_state at the WeChat Pay stand-in (NOTPAY, SUCCESS), null without an answer.</summary>
        static string TradeState(string prepayId) => WXApi.Fetch(async client =>
        {
            string reply = await client.GetStringAsync(WXApi.Server + "wxpay/pay/apppay?prepayid=" + Uri.EscapeDataString(prepayId ?? ""));
            XElement xml = XDocument.Parse(reply).Element("xml");
            return xml?.Element("return_code")?.Value == "SUCCESS" ? xml.Element("trade_state")?.Value : null;
        });
    }
}
