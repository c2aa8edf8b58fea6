// Mall server stand-in (see Server.cs), area Account: members of table "members" (Data/account.json).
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
        }

        /// <summary>The member whose MemLoginID, or else whose bound Mobile, is id; null when none.</summary>
        public static JObject FindMember(Store store, string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            return store.Find("members", "MemLoginID", id) ?? store.Find("members", "Mobile", id);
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
    }
}
