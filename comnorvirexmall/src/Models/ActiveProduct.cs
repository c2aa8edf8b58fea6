/*
 * Plain data holder of four string auto-properties, including the product Guid as text, with no
 * behaviour.
 */
namespace com.norvirex.mall.Models
{
    /// <summary>
    /// 尖货（推荐）商品：图片地址不带 http://
    /// </summary>
    public class ActiveProduct
    {
        public string ProductGuid { get; set; }

        public string Oimg { get; set; }

        public string Title { get; set; }

        public string ActiveDetail { get; set; }
    }
}
