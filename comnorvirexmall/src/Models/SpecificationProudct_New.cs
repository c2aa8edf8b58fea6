/*
 * Holds one specification combination of a product, with its own price, stock, number and sales
 * count, keyed by ProductGuid and SpecTotalId. No values are checked.
 */
namespace com.norvirex.mall.Models
{
    public class SpecificationProudct_New
    {
        public string ProductGuid { get; set; }

        public string SpecDetail { get; set; }

        public string SpecTotalId { get; set; }

        public decimal GoodsPrice { get; set; }

        public int GoodsStock { get; set; }

        public string GoodsNumber { get; set; }

        public int SalesCount { get; set; }

        public string GoodColor { get; set; }

        public string TbProp { get; set; }

        public string ShopID { get; set; }
    }
}
