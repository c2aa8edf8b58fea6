/*
 * Plain data holder with no behaviour. The detail page deserializes the product/{guid} response
 * into it and reads only the name, image, both prices, sale count, shop name and seller id. The
 * nullable ModifyTime, WdgradeCashbackP1 and DaiLiTime allow those values to be absent, while the
 * non-nullable numbers default to zero.
 */
using System;

namespace com.norvirex.mall.Models
{
    /// <summary>
    /// 商品。列表、详情和订单都用它；首页两列列表把右边商品放进带 "1" 的属性。
    /// </summary>
    public class Product
    {
        /// <summary>
        /// A System.Guid, so the detail page turns it into text with ToString when it is given only
        /// a Product.
        /// </summary>
        public Guid Guid { get; set; }

        public Guid Guid1 { get; set; }

        public string Name { get; set; }

        public string Name1 { get; set; }

        public string OriginalImage { get; set; }

        public string OriginalImage1 { get; set; }

        public string ThumbImage { get; set; }

        public decimal ShopPrice { get; set; }

        public decimal MarketPrice { get; set; }

        public int SaleNumber { get; set; }

        public DateTime? ModifyTime { get; set; }

        /// <summary> 代理返现百分比 </summary>
        public decimal? WdgradeCashbackP1 { get; set; }

        /// <summary> 代理专享截止时间 </summary>
        public DateTime? DaiLiTime { get; set; }

        /// <summary> 佣金比例（数字文本） </summary>
        public string youjingbili { get; set; }

        /// <summary> 店铺（卖家）会员号 </summary>
        public string MemLoginID { get; set; }

        public string ShopName { get; set; }

        /// <summary> 税费 </summary>
        public string SuiFei { get; set; }

        public string ShopPricemoneny { get; set; }

        public string ShopPricemoneny1 { get; set; }

        public double imageH { get; set; }

        public bool State { get; set; }

        public bool State1 { get; set; }
    }
}
