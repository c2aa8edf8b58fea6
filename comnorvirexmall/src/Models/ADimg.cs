/*
 * Plain data holder with only auto-properties and no behaviour; every field is a string, so values
 * that look numeric, such as ids or codes, stay as text for whatever code reads them.
 */
namespace com.norvirex.mall.Models
{
    /// <summary>
    /// 广告图：Value 是图片地址，其余字段决定点击后打开的页面
    /// </summary>
    public class ADimg
    {
        public string Value { get; set; }

        public string bewrite { get; set; }

        public string type { get; set; }

        public string key { get; set; }

        public string url { get; set; }

        public string productguid { get; set; }

        public string shopid { get; set; }

        public string code { get; set; }

        public string oid { get; set; }

        public string detail { get; set; }
    }
}
