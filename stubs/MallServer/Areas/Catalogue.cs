// Mall server stand-in (see Server.cs), area Catalogue: tables "categories" and "products" (Data/catalogue.json).
// A product belongs to the category whose Code is its ProductCategoryCode; codes nest by prefix
// (level 1 "001", level 2 "001001", level 3 "001001001").
using Newtonsoft.Json.Linq;

namespace MallServer.Areas
{
    public static class Catalogue
    {
        public static void Map(Routes r)
        {
            r.Map("api/product/list/{code?}", List);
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
                Data = Page(Sort(products, req["sorts"], req.Bool("isASC", false)), req),
            };
        }

        /// <summary>
        /// Orders products by sorts: "SaleNumber", "shopprice" or "modifytime" (any case), ascending when asc;
        /// any other sorts keeps the data's order.
        /// </summary>
        public static IEnumerable<JObject> Sort(IEnumerable<JObject> products, string sorts, bool asc)
        {
            Func<JObject, IComparable> key = (sorts ?? "").ToLowerInvariant() switch
            {
                "salenumber" => p => p.Value<int?>("SaleNumber") ?? 0,
                "shopprice" => p => p.Value<decimal?>("ShopPrice") ?? 0m,
                "modifytime" => p => Store.Text(p, "ModifyTime"),
                _ => null,
            };
            if (key == null)
            {
                return products;
            }
            return asc ? products.OrderBy(key) : products.OrderByDescending(key);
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
