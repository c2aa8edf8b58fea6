// Mall server stand-in (see Server.cs), area Home: the promotion images of table "adimg" (Data/home.json),
// type "1" the home page carousel, "2" 网红汇 (ImagePage), "3" 国家馆 (ImagePageList).
namespace MallServer.Areas
{
    public static class Home
    {
        private static readonly string[] Fields = { "type", "Value", "bewrite", "key", "url", "productguid", "shopid", "code", "oid", "detail" };

        public static void Map(Routes r)
        {
            r.Map("api", req => "ok");  // the app's connectivity check at start
            r.Map("api/ShopGGlist/{type}", ImageList);
        }

        // GET ShopGGlist/{type}  ->  ImageList: the ADimg rows of that type by OrderID, every field as text.
        private static object ImageList(Req req)
        {
            var rows = req.Store.Where("adimg", "type", req["type"])
                .OrderBy(a => a.Value<int?>("OrderID") ?? 0)
                .Select(a => Fields.ToDictionary(f => f, f => Store.Text(a, f)));
            return new { ImageList = rows.ToList() };
        }
    }
}
