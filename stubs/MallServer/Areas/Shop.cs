// Mall server stand-in (see Server.cs), area Shop: the shops of table "shops" (Data/shop.json), keyed by their
// MemLoginID (the app's StoreID), whose products are the rows of "products" (Data/catalogue.json) with that
// MemLoginID; "NewProducts" lists a shop's new products. "shopCategories" are a shop's own categories, each
// holding the shop's products in the catalogue categories "CatalogueCodes"; "shopVouchers" the vouchers a shop
// issues, claimed into "memberVouchers"; "collectShops" the shops members collect (MemLoginID, ShopID);
// "service" the customer-service page's details.
using Newtonsoft.Json.Linq;

namespace MallServer.Areas
{
    public static class Shop
    {
        private static readonly string[] CategoryFields = { "ID", "Name", "Keywords", "Description", "OrderID", "IsShow", "CategoryLevel", "FatherID", "Family", "Code", "MemLoginID" };

        public static void Map(Routes r)
        {
            r.Map("api/shopsinfo/{id}", Info);
            r.Map("api/product/search2/{code}", Search);
            r.Map("api/shopproductbycategory", ByCategory);
            r.Map("api/shopproductcategory/{name}", Categories);
            r.Map("api/shopvoucher/{name}", Vouchers);
            r.Map("api/addmembervoucher", Claim);
            r.Map("api/Shopcollect/Check", IsCollected);
            r.Map("api/Shopcollect/Add", Collect);
            r.Map("api/Shopcollect/delete", Uncollect);
            r.Map("wfx/Service.aspx", Service);
        }

        // GET wfx/Service.aspx  ->  the customer-service web page (the app's customer-service address) from "service".
        private static object Service(Req req)
        {
            var s = req.Store.Values["service"] as JObject ?? new JObject();
            return Reply.Page(Store.Text(s, "Title"), "<p>客服电话：" + Store.Text(s, "Phone") + "</p><p>服务时间：" + Store.Text(s, "Hours")
                + "</p><p>客服QQ：" + Store.Text(s, "QQ") + "</p>");
        }

        // GET shopsinfo/{id}  ->  Shop: the shop's fields; {} for an unknown shop.
        private static object Info(Req req)
        {
            var shop = req.Store.Find("shops", "MemLoginID", req["id"]);
            if (shop == null)
            {
                return new JObject();
            }
            var info = (JObject)shop.DeepClone();
            info.Remove("NewProducts");
            return new { Shop = info };
        }

        // GET product/search2/{code}?sorts=&isASC=&pageIndex=&pageCount=&name=&shopid=&isnew=  ->  Data: one page of
        // the products in category code (-1: all) of shop shopid (blank: all shops) whose name contains name, only
        // the shop's new products when isnew=1; an empty Data past the end.
        private static object Search(Req req)
        {
            var code = req["code"] == "-1" ? "" : req["code"] ?? "";
            var name = req["name"] ?? "";
            var shopId = req["shopid"] ?? "";
            var products = req.Store.Table("products").Where(p =>
                Store.Text(p, "ProductCategoryCode").StartsWith(code, StringComparison.Ordinal)
                && Store.Text(p, "Name").Contains(name, StringComparison.OrdinalIgnoreCase)
                && (shopId == "" || Store.Text(p, "MemLoginID") == shopId));
            if (req["isnew"] == "1")
            {
                var news = req.Store.Table("shops").Where(s => shopId == "" || Store.Text(s, "MemLoginID") == shopId)
                    .SelectMany(s => s["NewProducts"]?.Values<string>() ?? Enumerable.Empty<string>()).ToHashSet();
                products = products.Where(p => news.Contains(Store.Text(p, "Guid")));
            }
            return new { Data = Catalogue.SortedPage(products, req) };
        }

        // GET shopproductbycategory/?shopmemloginid=&code=&sorts=&isASC=&pageIndex=&pageCount=  ->  Data: one page of
        // the shop's products in its categories whose Code starts with code.
        private static object ByCategory(Req req)
        {
            var code = req["code"] ?? "";
            var shop = req["shopmemloginid"] ?? "";
            var codes = req.Store.Where("shopCategories", "MemLoginID", shop)
                .Where(c => Store.Text(c, "Code").StartsWith(code, StringComparison.Ordinal))
                .SelectMany(c => c["CatalogueCodes"]?.Values<string>() ?? Enumerable.Empty<string>()).ToList();
            var products = req.Store.Where("products", "MemLoginID", shop)
                .Where(p => codes.Any(c => Store.Text(p, "ProductCategoryCode").StartsWith(c, StringComparison.Ordinal)));
            return new { Data = Catalogue.SortedPage(products, req) };
        }

        // GET shopproductcategory/{ShopName}  ->  shopproductcategory: the shown categories of that shop by OrderID.
        private static object Categories(Req req)
        {
            var shop = Store.Text(req.Store.Find("shops", "ShopName", req["name"]), "MemLoginID");
            var rows = req.Store.Where("shopCategories", "MemLoginID", shop)
                .Where(c => Store.Text(c, "IsShow") == "1")
                .OrderBy(c => c.Value<int?>("OrderID") ?? 0)
                .Select(c => new JObject(CategoryFields.Select(f => new JProperty(f, c[f]))));
            return new { shopproductcategory = rows.ToList() };
        }

        // GET shopvoucher/{ShopName}  ->  shopvoucher: the audited, not deleted vouchers of that shop by OrderID.
        private static object Vouchers(Req req)
        {
            var shop = Store.Text(req.Store.Find("shops", "ShopName", req["name"]), "MemLoginID");
            var rows = req.Store.Where("shopVouchers", "ShopMemLoginID", shop)
                .Where(v => Store.Text(v, "IsAudit") == "1" && Store.Text(v, "IsDeleted") == "0")
                .OrderBy(v => v.Value<int?>("OrderID") ?? 0);
            return new { shopvoucher = rows.ToList() };
        }

        // GET addmembervoucher/?memloginid=&VoucherGuid=  ->  result: "0" no such voucher, "1" expired, "2" all
        // claimed (Circulation reached), "5" unknown member, "3" the member holds EveryOnlyNumber of it already,
        // "4" claimed (a row of "memberVouchers").
        private static object Claim(Req req)
        {
            var voucher = req.Store.Find("shopVouchers", "Guid", req["VoucherGuid"] ?? "");
            if (voucher == null || Store.Text(voucher, "IsDeleted") != "0")
            {
                return new { result = "0" };
            }
            if (Store.Date(voucher, "Validity") < DateTime.Now)
            {
                return new { result = "1" };
            }
            var claimed = req.Store.Where("memberVouchers", "VoucherGuid", Store.Text(voucher, "Guid")).ToList();
            if (claimed.Count >= (voucher.Value<int?>("Circulation") ?? 0))
            {
                return new { result = "2" };
            }
            var member = Account.FindMember(req.Store, req["memloginid"]);
            if (member == null)
            {
                return new { result = "5" };
            }
            if (claimed.Count(c => Store.Text(c, "MemLoginID") == Store.Text(member, "MemLoginID")) >= (voucher.Value<int?>("EveryOnlyNumber") ?? 1))
            {
                return new { result = "3" };
            }
            GiveVoucher(req.Store, Store.Text(member, "MemLoginID"), voucher);
            return new { result = "4" };
        }

        /// <summary>Gives the member a voucher (a row of "shopVouchers" or "mallVouchers") as an unused row of "memberVouchers".</summary>
        public static void GiveVoucher(Store store, string memberId, JObject voucher)
        {
            store.Table("memberVouchers").Add(new JObject
            {
                ["Guid"] = Guid.NewGuid().ToString(),
                ["MemLoginID"] = memberId,
                ["VoucherGuid"] = Store.Text(voucher, "Guid"),
                ["ShopMemLoginID"] = voucher["ShopMemLoginID"],
                ["Name"] = voucher["Name"],
                ["ParValue"] = voucher["ParValue"],
                ["IsCondition"] = voucher["IsCondition"],
                ["ConditionsMoney"] = voucher["ConditionsMoney"],
                ["Validity"] = voucher["Validity"],
                ["IsUsed"] = 0,
                ["CreateTime"] = Store.Now(),
            });
        }

        private static JObject Collected(Req req) =>
            req.Store.Where("collectShops", "MemLoginID", req["memLoginID"] ?? "").FirstOrDefault(c => Store.Text(c, "ShopID") == req["shopid"]);

        // GET Shopcollect/Check?memLoginID=&shopid=  ->  Data: true when the member collects the shop, else false.
        private static object IsCollected(Req req) => new { Data = Collected(req) != null };

        // GET Shopcollect/Add?memLoginID=&shopid=  ->  return "200" collected; "909" for an unknown member or shop or
        // a shop already collected.
        private static object Collect(Req req)
        {
            var member = Account.FindMember(req.Store, req["memLoginID"]);
            var shop = req.Store.Find("shops", "MemLoginID", req["shopid"] ?? "");
            if (member == null || shop == null || Collected(req) != null)
            {
                return new { @return = "909" };
            }
            req.Store.Table("collectShops").Add(new JObject
            {
                ["MemLoginID"] = Store.Text(member, "MemLoginID"),
                ["ShopID"] = Store.Text(shop, "MemLoginID"),
                ["ShopName"] = shop["ShopName"],
                ["CreateTime"] = Store.Now(),
            });
            return new { @return = "200" };
        }

        // GET Shopcollect/delete/?shopid=&memLoginID=  ->  return "200" removed, "404" when not collected.
        private static object Uncollect(Req req)
        {
            var row = Collected(req);
            if (row == null)
            {
                return new { @return = "404" };
            }
            req.Store.Table("collectShops").Remove(row);
            return new { @return = "200" };
        }
    }
}
