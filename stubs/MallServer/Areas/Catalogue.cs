// Mall server stand-in (see Server.cs), area Catalogue: tables "categories" and "products" (Data/catalogue.json).
// A product belongs to the category whose Code is its ProductCategoryCode; codes nest by prefix
// (level 1 "001", level 2 "001001", level 3 "001001001"). Also "brands" (by Group; "pinpai" is the logo grid),
// "activities" (oid, detail, ProductGuids), "jianhuo" (top picks), "specifications" (ProductGuid, SpecValueName,
// Values), the reviews in "comments", the activity web pages "activepages", and adding to the members' carts (table
// "cart", which the cart area shows).
using Newtonsoft.Json.Linq;

namespace MallServer.Areas
{
    public static class Catalogue
    {
        public static void Map(Routes r)
        {
            r.Map("api/product/list/{code?}", List);
            r.Map("api/productcatagory/{id}", Categories);
            r.Map("api/productcatagorynew/{id}", CategoryRows);
            r.Map("api/product/GetPinPai", Brands);
            r.Map("api/product/search/{shop}", Search);
            r.Map("api/product/newlist/{code?}", List);
            r.Map("api/product/ActiveProduct1", Activity);
            r.Map("api/daili/ProductList", Daili);
            r.Map("api/shop/productlist", ShopList);
            r.Map("api/product/indexallProduct", req => new { Data = req.Store.Table("products") });
            r.Map("api/product/JianHuoProduct", TopPicks);
            r.Map("api/product/{guid}", Details);
            r.Map("api/SpecificationList/{guid}", Specifications);
            r.Map("api/ProductComment/{guid}", Comments);
            r.Map("api/shoppingcart/add", AddToCart);
            r.Map("wfx/Active/{name}", ActivePage);
        }

        // POST shoppingcart/add/  MemLoginID, ProductGuid, BuyNumber, SpecificationValue  ->  "200" when the product is
        // in the member's cart (table "cart" of the cart area; the same product and specification add up), "400" for
        // an unknown member or product, a number below 1, or more than the stock.
        private static object AddToCart(Req req)
        {
            var member = Account.FindMember(req.Store, req["MemLoginID"]);
            var product = req.Store.Find("products", "Guid", req["ProductGuid"] ?? "");
            var number = req.Int("BuyNumber", 0);
            var spec = req["SpecificationValue"] ?? "";
            if (member == null || product == null || number < 1)
            {
                return "400";
            }
            var id = Store.Text(member, "MemLoginID");
            var row = req.Store.Where("cart", "MemLoginID", id).FirstOrDefault(c => Store.Text(c, "ProductGuid") == Store.Text(product, "Guid") && Store.Text(c, "SpecificationValue") == spec);
            var total = number + (row?.Value<int?>("BuyNumber") ?? 0);
            if (total > (product.Value<int?>("RepertoryCount") ?? 0))
            {
                return "400";
            }
            if (row == null)
            {
                req.Store.Table("cart").Add(new JObject
                {
                    ["Guid"] = Guid.NewGuid().ToString(),
                    ["MemLoginID"] = id,
                    ["ProductGuid"] = Store.Text(product, "Guid"),
                    ["BuyNumber"] = total,
                    ["SpecificationValue"] = spec,
                });
            }
            else
            {
                row["BuyNumber"] = total;
            }
            return "200";
        }

        // GET wfx/Active/{name}  ->  the activity's web page (table "activepages"): its title and one link a line,
        // each "{the page}?norvirex={CMD=ARG}", the in-app links ActivityPage turns into pages.
        private static object ActivePage(Req req)
        {
            var page = req.Store.Find("activepages", "Name", req["name"] ?? "");
            if (page == null)
            {
                return null;
            }
            var self = req.Base + "wfx/Active/" + Store.Text(page, "Name");
            var links = page["Links"].OfType<JObject>().Select(l => "<p><a href=\"" + self + "?norvirex=" + Store.Text(l, "Link") + "\">" + Store.Text(l, "Text") + "</a></p>");
            return Reply.Page(Store.Text(page, "Title"), string.Concat(links));
        }

        // GET productcatagory/{id}  ->  productcatagory: the categories whose FatherID is id (0: the first level).
        private static object Categories(Req req)
        {
            var rows = req.Store.Where("categories", "FatherID", req["id"]).OrderBy(c => c.Value<int?>("OrderID") ?? 0);
            return new { productcatagory = rows.ToList() };
        }

        // GET productcatagorynew/{id}  ->  productcatagory: the sub-categories of category id, three a row as
        // Name1/code1 .. Name3/code3 (a short last row leaves its names null).
        private static object CategoryRows(Req req)
        {
            var children = req.Store.Where("categories", "FatherID", req["id"]).OrderBy(c => c.Value<int?>("OrderID") ?? 0).ToList();
            var rows = new List<JObject>();
            for (int i = 0; i < children.Count; i++)
            {
                if (i % 3 == 0)
                {
                    rows.Add(new JObject());
                }
                rows[i / 3]["Name" + (i % 3 + 1)] = Store.Text(children[i], "Name");
                rows[i / 3]["code" + (i % 3 + 1)] = Store.Text(children[i], "Code");
            }
            return new { productcatagory = rows };
        }

        // GET product/GetPinPai  ->  DataList: the brands grouped by Group, in the seed's order.
        private static object Brands(Req req)
        {
            var groups = req.Store.Table("brands").GroupBy(b => Store.Text(b, "Group"))
                .Select(g => new { name = g.Key, data = g.ToList() });
            return new { DataList = groups.ToList() };
        }

        // GET product/search/-1?name=&sorts=&isASC=&pageIndex=&pageCount=  ->  the products in whose name or category
        // name every word of name is found (blank name: none).
        private static object Search(Req req)
        {
            var words = (req["name"] ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var products = req.Store.Table("products").Where(p => words.Length > 0
                && (Store.Text(p, "Name") + " " + Store.Text(req.Store.Find("categories", "Code", Store.Text(p, "ProductCategoryCode")), "Name")) is var text
                && words.All(w => text.Contains(w, StringComparison.OrdinalIgnoreCase)));
            return new { ImgPath = "", Data = SortedPage(products, req) };
        }

        // GET product/ActiveProduct1/?oid=&detail=&pageIndex=&pageCount=  ->  the activity's banner and products
        // (the row with that oid and detail; none when there is no such activity).
        private static object Activity(Req req)
        {
            var activity = req.Store.Table("activities").FirstOrDefault(a => Store.Text(a, "oid") == (req["oid"] ?? "") && Store.Text(a, "detail") == (req["detail"] ?? ""));
            var guids = activity?["ProductGuids"]?.Values<string>().ToList() ?? new List<string>();
            var products = guids.Select(g => req.Store.Find("products", "Guid", g)).Where(p => p != null);
            return new { ImgPath = Store.Text(activity, "ImgPath"), Data = Page(products, req) };
        }

        // GET daili/ProductList/?sorts=&isASC=&pageIndex=&pageCount=  ->  the agent zone: products that pay the agent
        // a cashback (WdgradeCashbackP1 above 0), under the zone's banner.
        private static object Daili(Req req)
        {
            var products = req.Store.Table("products").Where(p => (p.Value<decimal?>("WdgradeCashbackP1") ?? 0m) > 0m);
            return new { ImgPath = Store.Text(req.Store.Values, "DailiImgPath"), Data = SortedPage(products, req) };
        }

        // GET shop/productlist/?shopid=&sorts=&isASC=&pageIndex=&pageCount=  ->  the products of one shop.
        private static object ShopList(Req req)
        {
            var products = req.Store.Where("products", "MemLoginID", req["shopid"] ?? "");
            return new { ImgPath = "", Data = SortedPage(products, req) };
        }

        // GET product/JianHuoProduct  ->  Data: the top picks by OrderID; Oimg is host and path without the scheme,
        // since the app puts "http://" in front.
        private static object TopPicks(Req req)
        {
            var host = req.Base.Substring(req.Base.IndexOf("//", StringComparison.Ordinal) + 2);
            var rows = req.Store.Table("jianhuo").OrderBy(t => t.Value<int?>("OrderID") ?? 0).Select(t => new
            {
                ProductGuid = Store.Text(t, "ProductGuid"),
                Oimg = host + Store.Text(t, "Oimg"),
                Title = Store.Text(t, "Title"),
                ActiveDetail = Store.Text(t, "ActiveDetail"),
            });
            return new { Data = rows.ToList() };
        }

        // GET product/{guid}  ->  ProductInfo: the product, null when there is none.
        private static object Details(Req req) => new { ProductInfo = req.Store.Find("products", "Guid", req["guid"]) };

        // GET SpecificationList/{guid}  ->  SpecificationProudct: each specification of the product with its values
        // as Specification entries (SpecName, SpecValueName).
        private static object Specifications(Req req)
        {
            var rows = req.Store.Where("specifications", "ProductGuid", req["guid"]).OrderBy(s => s.Value<int?>("OrderID") ?? 0).Select(s => new
            {
                SpecValueName = Store.Text(s, "SpecValueName"),
                Specification = s["Values"].Values<string>().Select(v => new { SpecName = Store.Text(s, "SpecValueName"), SpecValueName = v }).ToList(),
            });
            return new { SpecificationProudct = rows.ToList() };
        }

        // GET ProductComment/{guid}  ->  Data: the product's reviews (table "comments", where reviewing an order adds
        // them), newest first.
        private static object Comments(Req req)
        {
            var rows = req.Store.Where("comments", "ProductGuid", req["guid"]).OrderByDescending(c => Store.Text(c, "CreateTime")).Select(c => new
            {
                ProductGuid = Store.Text(c, "ProductGuid"),
                MemLoginID = Store.Text(c, "MemLoginID"),
                CommentType = c.Value<int?>("CommentType") ?? 0,
                Comment = Store.Text(c, "CommentCenxt"),
                CommentTime = Store.Text(c, "CreateTime"),
            });
            return new { Data = rows.ToList() };
        }

        // GET product/list/{code}?sorts=&isASC=&pageIndex=&pageCount=  ->  ImgPath (the category's banner, "" when
        // none) and Data: one page of the products in the category and its sub-categories (all when code is blank).
        private static object List(Req req)
        {
            var code = req["code"] ?? "";
            var products = req.Store.Table("products").Where(p => Store.Text(p, "ProductCategoryCode").StartsWith(code, StringComparison.Ordinal));
            return new
            {
                ImgPath = Store.Text(req.Store.Find("categories", "Code", code), "ImgPath"),
                Data = SortedPage(products, req),
            };
        }

        /// <summary>
        /// The page (see Page) of products ordered by the request's sorts: "SaleNumber", "shopprice" or "modifytime"
        /// (any case), ascending when isASC is true; any other sorts keeps the data's order.
        /// </summary>
        public static List<JObject> SortedPage(IEnumerable<JObject> products, Req req)
        {
            Func<JObject, IComparable> key = (req["sorts"] ?? "").ToLowerInvariant() switch
            {
                "salenumber" => p => p.Value<int?>("SaleNumber") ?? 0,
                "shopprice" => p => p.Value<decimal?>("ShopPrice") ?? 0m,
                "modifytime" => p => Store.Text(p, "ModifyTime"),
                _ => null,
            };
            if (key != null)
            {
                products = req.Bool("isASC", false) ? products.OrderBy(key) : products.OrderByDescending(key);
            }
            return Page(products, req);
        }

        /// <summary>Page pageIndex (from 1) of pageCount rows (20 when not given).</summary>
        public static List<JObject> Page(IEnumerable<JObject> rows, Req req)
        {
            var index = Math.Max(1, req.Int("pageIndex", 1));
            var count = Math.Max(1, req.Int("pageCount", 20));
            return rows.Skip((index - 1) * count).Take(count).ToList();
        }
    }
}
