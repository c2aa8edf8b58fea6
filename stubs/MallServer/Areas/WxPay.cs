// Stand-in for WeChat Pay (billing) under B/wxpay/, in place of the WeChat Pay API host: the unified order
// creates the prepay order of a trade (table "wxpayOrders": prepay_id, out_trade_no, total_fee, body, trade_state;
// a trade ordered again keeps its prepay_id), and the WeChat app stand-in asks here how the payment of a prepay
// order went. Payment never happens here: every trade stays NOTPAY, unless a test marks it paid with MarkPaid (no
// route does).
using System.Security.Cryptography;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace MallServer.Areas
{
    public static class WxPay
    {
        public static void Map(Routes r)
        {
            r.Map("wxpay/pay/unifiedorder", UnifiedOrder);
            r.Map("wxpay/pay/apppay", AppPay);
        }

        /// <summary>For tests only: the trade out_trade_no answers paid from now on (also when it is ordered later).</summary>
        public static void MarkPaid(Store store, string outTradeNo)
        {
            lock (store.Sync)
            {
                var row = store.Find("wxpayOrders", "out_trade_no", outTradeNo);
                if (row == null)
                {
                    row = new JObject { ["out_trade_no"] = outTradeNo };
                    store.Table("wxpayOrders").Add(row);
                }
                row["trade_state"] = "SUCCESS";
            }
        }

        private static IResult Xml(params (string Name, string Value)[] fields) =>
            Results.Content(new XElement("xml", fields.Select(f => new XElement(f.Name, new XCData(f.Value)))).ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8");

        private static string Nonce() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16));

        // POST pay/unifiedorder  <xml> appid, mch_id, nonce_str, sign, body, out_trade_no, total_fee, trade_type
        // </xml>  ->  <xml> return_code SUCCESS, result_code SUCCESS, prepay_id (the trade's), nonce_str, trade_type </xml>; FAIL
        // with return_msg when the XML or a field is missing or total_fee is not a positive whole number of fen.
        private static object UnifiedOrder(Req req)
        {
            XElement xml;
            try
            {
                xml = XDocument.Parse(req.Body).Element("xml");
            }
            catch (System.Xml.XmlException)
            {
                xml = null;
            }
            string F(string name) => xml?.Element(name)?.Value.Trim() ?? "";
            var required = new[] { "appid", "mch_id", "nonce_str", "sign", "body", "out_trade_no", "total_fee", "trade_type" };
            if (xml == null || required.Any(n => F(n) == "") || !int.TryParse(F("total_fee"), out var fee) || fee <= 0)
            {
                return Xml(("return_code", "FAIL"), ("return_msg", "参数错误"));
            }
            var row = req.Store.Find("wxpayOrders", "out_trade_no", F("out_trade_no"));
            if (row == null)
            {
                row = new JObject { ["out_trade_no"] = F("out_trade_no"), ["trade_state"] = "NOTPAY" };
                req.Store.Table("wxpayOrders").Add(row);
            }
            if (Store.Text(row, "prepay_id") == "")
            {
                row["prepay_id"] = "wx" + DateTime.Now.ToString("yyyyMMddHHmmss") + Nonce().Substring(0, 18);
            }
            row["total_fee"] = fee;
            row["body"] = F("body");
            return Xml(("return_code", "SUCCESS"), ("return_msg", "OK"), ("appid", F("appid")), ("mch_id", F("mch_id")),
                ("nonce_str", Nonce()), ("result_code", "SUCCESS"), ("prepay_id", Store.Text(row, "prepay_id")), ("trade_type", F("trade_type")));
        }

        // GET pay/apppay?prepayid=  (the WeChat app stand-in paying a prepay order)  ->  <xml> return_code SUCCESS,
        // trade_state NOTPAY or SUCCESS </xml>; FAIL for an unknown prepay order.
        private static object AppPay(Req req)
        {
            var row = req.Store.Find("wxpayOrders", "prepay_id", req["prepayid"] ?? "");
            if (row == null)
            {
                return Xml(("return_code", "FAIL"), ("return_msg", "prepay_id不存在"));
            }
            return Xml(("return_code", "SUCCESS"), ("out_trade_no", Store.Text(row, "out_trade_no")), ("trade_state", Store.Text(row, "trade_state")));
        }
    }
}
