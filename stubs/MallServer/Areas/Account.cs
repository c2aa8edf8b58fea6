// Mall server stand-in (see Server.cs), area Account: members of table "members" (Data/account.json), their SMS
// codes, sign-in with WeChat and QQ, password, mobile, e-mail and withdrawal account changes, the new-member voucher
// (table "mallVouchers"); and the WeChat web sign-in under B/weixin/ (in place of the WeChat API host).
// Passwords are kept as the app sends them: in plain text (LoginPage posts the typed password, and the app
// saves AccoutInfo.Pwd to log in again at start).
using Newtonsoft.Json.Linq;

namespace MallServer.Areas
{
    public static class Account
    {
        public static void Map(Routes r)
        {
            r.Map("api/account/login", Login);
            r.Map("api/account/{id}", Info);
            r.Map("api/AddAppIPShopid/{id}", AddShopId);
            r.Map("api/account/userexist/{id}", UserExist);
            r.Map("api/imms/checkmobile", SendCode);
            r.Map("api/imms/CheckCode", CheckCode);
            r.Map("api/account/Regist20171102", Register);
            r.Map("api/account/AddMallVoucher/{name}", AddMallVoucher);
            r.Map("api/account/WXRegist", req => SignIn(req, "WeiXin", "wx_"));
            r.Map("api/account/QQRegist", req => SignIn(req, "QQ", "qq_"));
            r.Map("api/updateloginpwdnew", req => SetPassword(req, "Pwd"));
            r.Map("api/updatepaypwdnew", req => SetPassword(req, "PayPwd"));
            r.Map("api/account/BindingMobile", BindMobile);
            r.Map("api/account/BindingEmail", BindEmail);
            r.Map("api/membertixianaccount", CashAccount);
            r.Map("api/membertixianaccount/save", SaveCashAccount);
            r.Map("weixin/sns/oauth2/authorize", WxAuthorize);
            r.Map("weixin/sns/oauth2/access_token", WxAccessToken);
            r.Map("weixin/sns/userinfo", WxUserInfo);
        }

        /// <summary>
        /// The member whose MemLoginID, or else whose bound Mobile, is id (the main account before one unified with
        /// it); null when none.
        /// </summary>
        public static JObject FindMember(Store store, string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            return store.Find("members", "MemLoginID", id)
                ?? store.Table("members").FirstOrDefault(m => Store.Text(m, "Mobile") == id && Store.Text(m, "Fatherid") == "")
                ?? store.Find("members", "Mobile", id);
        }

        // POST account/login/  MemLoginID, Pwd  ->  return "200" with MemLoginID, Mobile, Fatherid; "404" when the
        // account is unknown or the password is wrong.
        private static object Login(Req req)
        {
            var member = FindMember(req.Store, req["MemLoginID"]);
            if (member == null || Store.Text(member, "Pwd") != (req["Pwd"] ?? ""))
            {
                return new { @return = "404" };
            }
            return new
            {
                @return = "200",
                MemLoginID = Store.Text(member, "MemLoginID"),
                Mobile = Store.Text(member, "Mobile"),
                Fatherid = Store.Text(member, "Fatherid"),
            };
        }

        // GET account/{id}  ->  AccoutInfo, every field as text; the counts come from the member's rows in the
        // tables "cart", "collectProducts" and "collectShops" (rows carry the member's MemLoginID).
        private static object Info(Req req)
        {
            var member = FindMember(req.Store, req["id"]);
            if (member == null)
            {
                return new { @return = "404" };
            }
            var id = Store.Text(member, "MemLoginID");
            return new
            {
                @return = "200",
                AccoutInfo = new
                {
                    Guid = Store.Text(member, "Guid"),
                    MemLoginID = id,
                    Pwd = Store.Text(member, "Pwd"),
                    PayPwd = Store.Text(member, "PayPwd"),
                    Email = Store.Text(member, "Email"),
                    AdvancePayment = (member.Value<decimal?>("AdvancePayment") ?? 0m).ToString("0.00"),
                    Mobile = Store.Text(member, "Mobile"),
                    Score = Store.Text(member, "Score"),
                    MemberRank = Store.Text(member, "MemberRank"),
                    RememberMe = Store.Text(member, "RememberMe"),
                    Url = Store.Text(member, "Url"),
                    RealName = Store.Text(member, "RealName"),
                    Name = Store.Text(member, "Name"),
                    QQ = Store.Text(member, "QQ"),
                    Photo = Store.Text(member, "Photo"),
                    MemberType = Store.Text(member, "MemberType"),
                    CartCount = req.Store.Where("cart", "MemLoginID", id).Count().ToString(),
                    CollectProductCount = req.Store.Where("collectProducts", "MemLoginID", id).Count().ToString(),
                    CollectShopCount = req.Store.Where("collectShops", "MemLoginID", id).Count().ToString(),
                    isWDStore = Store.Text(member, "isWDStore"),
                },
            };
        }

        // GET AddAppIPShopid/{member}?shopid=<promoter>  ->  binds the member to the promoter's shop once (the first
        // binding stays); "404" for an unknown member, "400" for a blank shopid or the member's own id.
        private static object AddShopId(Req req)
        {
            var member = FindMember(req.Store, req["id"]);
            var shopId = req["shopid"];
            if (member == null)
            {
                return new { @return = "404" };
            }
            if (string.IsNullOrWhiteSpace(shopId) || shopId == Store.Text(member, "MemLoginID"))
            {
                return new { @return = "400" };
            }
            if (Store.Text(member, "ShopId") == "")
            {
                member["ShopId"] = shopId;
            }
            return new { @return = "200", ShopId = Store.Text(member, "ShopId") };
        }

        private static bool IsMobile(string s) => System.Text.RegularExpressions.Regex.IsMatch(s ?? "", @"^1[3-9]\d{9}$");

        private static string NewPassword() => Guid.NewGuid().ToString("N").Substring(0, 12);

        // GET account/userexist/{id}  ->  return "true" when a member has that login id or mobile, else "false".
        private static object UserExist(Req req) => new { @return = FindMember(req.Store, req["id"]) != null ? "true" : "false" };

        // GET imms/checkmobile/?Mobile=&key=  ->  "sends" a new code to the mobile: result "0"; "1" with detail for a
        // number that is not a mobile.
        private static object SendCode(Req req)
        {
            if (!IsMobile(req["Mobile"]))
            {
                return new { result = "1", detail = "手机号码格式不正确" };
            }
            req.Store.SendSms(req["Mobile"]);
            return new { result = "0", detail = "验证码已发送" };
        }

        // GET imms/CheckCode/?mobile=&code=  ->  result "PASS" when code is the last one sent to it and fresh, else "FAIL".
        private static object CheckCode(Req req) => new { result = req.Store.CheckSms(req["mobile"], req["code"]) ? "PASS" : "FAIL" };

        // POST account/Regist20171102  Guid, MemLoginID (a mobile), Pwd  ->  return "202" and memloginid for a new
        // member whose mobile is that number; "417" when the number is not a mobile or already a member's.
        private static object Register(Req req)
        {
            var mobile = req["MemLoginID"];
            if (!IsMobile(mobile) || FindMember(req.Store, mobile) != null || string.IsNullOrEmpty(req["Pwd"]))
            {
                return new { @return = "417" };
            }
            req.Store.Table("members").Add(NewMember(req["Guid"], mobile, req["Pwd"], mobile));
            return new { @return = "202", memloginid = mobile };
        }

        private static JObject NewMember(string guid, string id, string pwd, string mobile) => new JObject
        {
            ["Guid"] = Guid.TryParse(guid, out var g) ? g.ToString() : Guid.NewGuid().ToString(),
            ["MemLoginID"] = id, ["Pwd"] = pwd, ["PayPwd"] = "", ["Email"] = "", ["AdvancePayment"] = 0m, ["Mobile"] = mobile,
            ["Score"] = 0, ["MemberRank"] = "普通会员", ["RememberMe"] = "", ["Url"] = "", ["RealName"] = "", ["Name"] = "",
            ["QQ"] = "", ["Photo"] = "", ["MemberType"] = "1", ["isWDStore"] = 0, ["Fatherid"] = "", ["ShopId"] = "",
            ["CreateTime"] = Store.Now(),
        };

        // GET account/AddMallVoucher/{name}?memloginid=  ->  gives the member the mall voucher of that name (table
        // "mallVouchers") as a row of "memberVouchers", once: return "success"; "received" when the member has it,
        // "404" for an unknown member or voucher.
        private static object AddMallVoucher(Req req)
        {
            var member = FindMember(req.Store, req["memloginid"]);
            var voucher = req.Store.Find("mallVouchers", "Name", req["name"] ?? "");
            if (member == null || voucher == null)
            {
                return new { @return = "404" };
            }
            var id = Store.Text(member, "MemLoginID");
            if (req.Store.Where("memberVouchers", "MemLoginID", id).Any(v => Store.Text(v, "VoucherGuid") == Store.Text(voucher, "Guid")))
            {
                return new { @return = "received" };
            }
            Shop.GiveVoucher(req.Store, id, voucher);
            return new { @return = "success" };
        }

        // POST account/WXRegist  WeiXin, RealName, Photo, Sex  /  account/QQRegist  QQ, RealName, Photo, Sex  ->  the
        // member signed in with that openid, created on first sign-in (prefix + openid, a random password, no
        // mobile): return "200", Memloginid, Mobile, Fatherid; "400" without an openid.
        private static object SignIn(Req req, string field, string prefix)
        {
            var openid = req[field];
            if (string.IsNullOrEmpty(openid))
            {
                return new { @return = "400" };
            }
            var member = req.Store.Find("members", field, openid);
            if (member == null)
            {
                member = NewMember(null, prefix + openid, NewPassword(), "");
                member[field] = openid;
                member["RealName"] = req["RealName"] ?? "";
                member["Photo"] = req["Photo"] ?? "";
                member["Sex"] = req["Sex"] ?? "";
                req.Store.Table("members").Add(member);
            }
            var id = Store.Text(member, "MemLoginID");
            return new { @return = "200", Memloginid = id, Mobile = Store.Text(member, "Mobile"), Fatherid = Store.Text(member, "Fatherid") };
        }

        // GET updateloginpwdnew/ (or updatepaypwdnew/) ?MemLoginID=&newPwd=  ->  return "200" after setting the
        // password; "404" for an unknown member or a blank password.
        private static object SetPassword(Req req, string field)
        {
            var member = FindMember(req.Store, req["MemLoginID"]);
            if (member == null || string.IsNullOrWhiteSpace(req["newPwd"]))
            {
                return new { @return = "404" };
            }
            member[field] = req["newPwd"];
            return new { @return = "200" };
        }

        // POST account/BindingMobile  MemLoginID, Mobile  ->  binds the mobile: return "200" with Fatherid. A member
        // without a mobile who binds the mobile of another (main) account is unified with it: Fatherid becomes that
        // account. "409" when a member who has a mobile asks for another's; "404" for no member, "400" for no mobile.
        private static object BindMobile(Req req)
        {
            var member = FindMember(req.Store, req["MemLoginID"]);
            var mobile = req["Mobile"];
            if (member == null)
            {
                return new { @return = "404", detail = "账号不存在" };
            }
            if (!IsMobile(mobile))
            {
                return new { @return = "400", detail = "手机号码格式不正确" };
            }
            var owner = req.Store.Table("members").FirstOrDefault(m => m != member && Store.Text(m, "Mobile") == mobile && Store.Text(m, "Fatherid") == "");
            if (owner != null)
            {
                if (Store.Text(member, "Mobile") != "")
                {
                    return new { @return = "409", detail = "该手机号已绑定其他账号" };
                }
                member["Fatherid"] = Store.Text(owner, "MemLoginID");
            }
            member["Mobile"] = mobile;
            return new { @return = "200", Fatherid = Store.Text(member, "Fatherid") };
        }

        // POST account/BindingEmail  MemLoginID, Email  ->  return "200"; "400" with detail for no member or an
        // address that is not an e-mail address.
        private static object BindEmail(Req req)
        {
            var member = FindMember(req.Store, req["MemLoginID"]);
            var email = req["Email"] ?? "";
            if (member == null || !System.Text.RegularExpressions.Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
            {
                return new { @return = "400", detail = "邮箱格式不正确" };
            }
            member["Email"] = email;
            return new { @return = "200" };
        }

        // GET membertixianaccount/?memloginid=  ->  Data: the member's withdrawable commission KeTIxianMoney (area Personal) and the
        // withdrawal account (RealName, AliPayAccount, WeiXinQcrd); "404" for an unknown member.
        private static object CashAccount(Req req)
        {
            var member = FindMember(req.Store, req["memloginid"]);
            if (member == null)
            {
                return new { @return = "404" };
            }
            return new
            {
                Data = new
                {
                    KeTIxianMoney = Personal.Withdrawable(req.Store, Store.Text(member, "MemLoginID")).ToString("0.00"),
                    RealName = Store.Text(member, "AliPayName"),
                    AliPayAccount = Store.Text(member, "AliPayAccount"),
                    WeiXinQcrd = Store.Text(member, "WeiXinQcrd"),
                },
            };
        }

        // POST membertixianaccount/save  MemloginId, RealName, AliPayAccount  ->  return "200"; "400" when a value
        // is blank or the member unknown.
        private static object SaveCashAccount(Req req)
        {
            var member = FindMember(req.Store, req["MemloginId"]);
            if (member == null || string.IsNullOrWhiteSpace(req["RealName"]) || string.IsNullOrWhiteSpace(req["AliPayAccount"]))
            {
                return new { @return = "400" };
            }
            member["AliPayName"] = req["RealName"];
            member["AliPayAccount"] = req["AliPayAccount"];
            return new { @return = "200" };
        }

        // WeChat web sign-in stand-in. POST weixin/sns/oauth2/authorize  appid, user  ->  what the WeChat app gets
        // when the phone's WeChat user (a nickname) allows the sign-in: a one-time code (table "wxUsers" holds each
        // WeChat user with an openid made on first use).
        private static object WxAuthorize(Req req)
        {
            var nickname = req["user"];
            if (string.IsNullOrEmpty(nickname) || string.IsNullOrEmpty(req["appid"]))
            {
                return new { errcode = 41002, errmsg = "appid or user missing" };
            }
            var user = req.Store.Find("wxUsers", "nickname", nickname);
            if (user == null)
            {
                user = new JObject { ["openid"] = "o" + Guid.NewGuid().ToString("N").Substring(0, 27), ["nickname"] = nickname, ["sex"] = 0, ["headimgurl"] = "" };
                req.Store.Table("wxUsers").Add(user);
            }
            var code = Guid.NewGuid().ToString("N");
            req.Store.Table("wxCodes").Add(new JObject { ["code"] = code, ["openid"] = user["openid"], ["used"] = false });
            return new { code };
        }

        // GET weixin/sns/oauth2/access_token?appid=&secret=&code=&grant_type=authorization_code  ->  access_token and
        // openid for an unused code (the code is then used); errcode 40029 otherwise.
        private static object WxAccessToken(Req req)
        {
            var row = req.Store.Find("wxCodes", "code", req["code"] ?? "");
            if (row == null || (bool)row["used"])
            {
                return new { errcode = 40029, errmsg = "invalid code" };
            }
            row["used"] = true;
            row["access_token"] = Guid.NewGuid().ToString("N");
            return new { access_token = row["access_token"], expires_in = 7200, refresh_token = Guid.NewGuid().ToString("N"), openid = row["openid"], scope = "snsapi_userinfo" };
        }

        // GET weixin/sns/userinfo?access_token=&openid=  ->  the WeChat user of that token: openid, nickname, sex,
        // headimgurl; errcode 40001 for a token that is not that user's.
        private static object WxUserInfo(Req req)
        {
            var row = req.Store.Find("wxCodes", "access_token", req["access_token"] ?? "");
            var user = req.Store.Find("wxUsers", "openid", req["openid"] ?? "");
            if (row == null || user == null || Store.Text(row, "openid") != Store.Text(user, "openid"))
            {
                return new { errcode = 40001, errmsg = "invalid credential, access_token is invalid or not latest" };
            }
            return new { openid = user["openid"], nickname = user["nickname"], sex = user["sex"], headimgurl = user["headimgurl"], privilege = new string[0] };
        }
    }
}
