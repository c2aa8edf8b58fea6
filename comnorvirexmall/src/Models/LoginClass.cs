/*
 * Holds the signed-in member's session as process-wide static fields. SetAccount copies an account
 * JSON object into the Login_ strings, and IsLogin derives the signed-in state from Login_Guid
 * alone. Alongside the session sit the return target for after login and the product being bought
 * at once; pages write these before opening the next page, so any page sees whatever was last
 * written.
 */
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Forms;

namespace com.norvirex.mall.Models
{
    /// <summary>
    /// 当前登录会员、登录后的跳转和正在购买的商品
    /// </summary>
    public static class LoginClass
    {
        /// <summary> 已登录：会员 Guid 不为空（退出登录时清空） </summary>
        public static bool IsLogin
        {
            get { return !string.IsNullOrEmpty(Login_Guid); }
        }

        /// <summary> 登录后返回的页面 </summary>
        public static Page JumpPage;
        /// <summary> 登录后移除的登录页 </summary>
        public static Page JumpRemvPage;
        /// <summary> Order / Cart / Collect / DetailsVoucher / ShopVoucher </summary>
        public static string JumpType = "";

        /// <summary>
        /// Every session string starts empty, so IsLogin is false until SetAccount runs.
        /// </summary>
        public static string Login_Guid = "";
        public static string Login_MemLoginID = "";
        public static string Login_Pwd = "";
        public static string Login_PayPwd = "";
        public static string Login_Email = "";
        public static string Login_AdvancePayment = "";
        public static string Login_Mobile = "";
        public static string Login_Score = "";
        public static string Login_MemberRank = "";
        public static string Login_RememberMe = "";
        public static string Login_Url = "";
        public static string Login_RealName = "";
        public static string Login_Name = "";
        public static string Login_QQ = "";
        public static string Login_Photo = "";
        public static string Login_MemberType = "";
        public static string Login_CartCount = "";
        public static string Login_CollectProductCount = "";
        public static string Login_CollectShopCount = "";
        /// <summary> 代理等级，0 为非代理 </summary>
        public static int Login_isWDStore;
        public static bool Login_State;

        /// <summary> 绑定手机前暂存的登录信息（账号统一） </summary>
        public static string type = "";
        public static string loginid = "";
        public static string loginpwd = "";
        public static string melogid = "";

        /// <summary> 立即购买的商品 </summary>
        public static string Product_Guid = "";
        public static string Product_Price = "";
        public static string Product_Qty = "";
        public static string Product_Spec = "";
        public static string Product_Name = "";
        public static string Product_img = "";

        /// <summary>
        /// 保存账号信息（account/{id} 的 AccoutInfo），Guid 最后写入，之后即为已登录
        /// </summary>
        public static void SetAccount(JToken info)
        {
            // SetAccount expects every key read below to be present: JObject's indexer gives null
            // for a missing key and the ToString call then throws, leaving the fields already
            // copied in place.
            Login_MemLoginID = info["MemLoginID"].ToString();
            Login_Pwd = info["Pwd"].ToString();
            Login_PayPwd = info["PayPwd"].ToString();
            Login_Email = info["Email"].ToString();
            Login_AdvancePayment = info["AdvancePayment"].ToString();
            Login_Mobile = info["Mobile"].ToString();
            Login_Score = info["Score"].ToString();
            Login_MemberRank = info["MemberRank"].ToString();
            Login_RememberMe = info["RememberMe"].ToString();
            Login_Url = info["Url"].ToString();
            Login_RealName = info["RealName"].ToString();
            Login_Name = info["Name"].ToString();
            Login_QQ = info["QQ"].ToString();
            Login_Photo = info["Photo"].ToString();
            Login_MemberType = info["MemberType"].ToString();
            Login_CartCount = info["CartCount"].ToString();
            Login_CollectProductCount = info["CollectProductCount"].ToString();
            Login_CollectShopCount = info["CollectShopCount"].ToString();
            // An empty isWDStore becomes 0 (not an agent); otherwise the text must parse as an
            // int, e.g. "2" gives 2, and non-numeric text makes Convert.ToInt32 throw before
            // Login_Guid is assigned.
            Login_isWDStore = String.IsNullOrEmpty(info["isWDStore"].ToString()) ? 0 : Convert.ToInt32(info["isWDStore"].ToString());
            // If any line above throws, this assignment is skipped and IsLogin keeps the value it
            // had before the call.
            Login_Guid = info["Guid"].ToString();
        }

        /// <summary> 微信支付中的订单 </summary>
        public static string payOrderNo = "";
        public static string payOrderPrice = "";
    }
}
