namespace com.norvirex.mall.Models
{
    /// <summary>
    /// 品牌：有 WebSite 时打开该店铺，否则按 Keywords 搜索
    /// </summary>
    public class Brand
    {
        public string Name { get; set; }

        public string Logo { get; set; }

        public string WebSite { get; set; }

        public string Keywords { get; set; }
    }
}
