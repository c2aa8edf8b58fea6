/*
 * Posts express-tracking requests to the endpoint under Common.kdApiDomain. The JSON request is
 * signed with the merchant key and escaped into a form body with the merchant ID and request type.
 * The reply text comes back as a task.
 */
using com.norvirex.mall.Services;
using System;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace com.norvirex.mall.Helpers
{
    /// <summary>
    /// 快递查询接口（Common.kdApiDomain）：单号识别与物流轨迹即时查询
    /// </summary>
    public static class KdApiSearch
    {
        //商户ID
        static string EBusinessID = "100001";
        //电商加密私钥
        static string AppKey = "mall-kd-key";
        //请求地址
        static string ReqURL = Common.kdApiDomain + "Ebusiness/EbusinessOrderHandle.aspx";

        /// <summary>
        /// 单号识别（RequestType 2002）
        /// </summary>
        public static Task<string> orderTracesSubByJson(string requestData)
        {
            return SendPost(requestData, "2002");
        }

        /// <summary>
        /// 物流轨迹即时查询（RequestType 1002）
        /// </summary>
        public static Task<string> getOrderTracesByJson(string requestData)
        {
            return SendPost(requestData, "1002");
        }

        static Task<string> SendPost(string requestData, string requestType)
        {
            string dataSign = encrypt(requestData, AppKey, "UTF-8");
            // Escaping is needed because the Base64 sign can hold +, / and =, which would change
            // the form body once it is decoded.
            string param = "RequestData=" + Uri.EscapeDataString(requestData) + "&EBusinessID=" + EBusinessID + "&RequestType=" + requestType + "&DataSign=" + Uri.EscapeDataString(dataSign) + "&DataType=2";
            return NetHelper.Post_FormData(ReqURL, param);
        }

        /// <summary>
        /// 签名：内容加私钥取 MD5，再 Base64
        /// </summary>
        static string encrypt(string content, string keyValue, string charset)
        {
            // Hashes the content followed by the key. The text of the lowercase hex digest, not
            // the raw digest bytes, is what gets Base64-encoded.
            string md5 = DependencyService.Get<iKdApiSearchMD5>().KdApiMD5(content + keyValue, charset);
            return Convert.ToBase64String(Encoding.GetEncoding(charset).GetBytes(md5));
        }
    }
}
