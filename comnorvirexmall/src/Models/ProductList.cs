/*
 * Carries data for two products in one object and has no logic. Almost every field comes in a
 * pair: an unsuffixed one for the first product and one ending in 1 for the second. productData
 * and productData1 hold the full Product objects. Prices are nullable decimals with separate
 * string forms, while counts, sale flags and times are kept as strings.
 */
using com.norvirex.mall.Helpers;
using System;
using Xamarin.Forms;

namespace com.norvirex.mall.Models
{
    public class ProductList
    {
        public string Guid { get; set; }

        public string Guid1 { get; set; }

        public string Name { get; set; }

        public string Name1 { get; set; }

        public string OriginalImage { get; set; }

        public string OriginalImage1 { get; set; }

        public string ThumbImage { get; set; }

        public string ThumbImage1 { get; set; }

        public string SmallImage { get; set; }

        public string SmallImage1 { get; set; }

        public string RepertoryCount { get; set; }

        public string RepertoryCount1 { get; set; }

        public Product productData1 { get; set; }

        public Product productData { get; set; }

        /// <summary>
        /// Null means no price was supplied. MarketPriceMomey holds a separate string form that
        /// nothing here derives from this value.
        /// </summary>
        public decimal? MarketPrice { get; set; }

        public decimal? MarketPrice1 { get; set; }

        public string ClickCount { get; set; }

        public string ClickCount1 { get; set; }

        public string CollectCount { get; set; }

        public string CollectCount1 { get; set; }

        public string IsSaled { get; set; }

        public string IsSaled1 { get; set; }

        public decimal? ShopPrice { get; set; }

        public decimal? ShopPrice1 { get; set; }

        /// <summary>
        /// Start, end and modify times stay as strings with no parsing here, while ModifyTime
        /// further down is a nullable DateTime.
        /// </summary>
        public string starttime { get; set; }

        public string starttime1 { get; set; }

        public string endtime { get; set; }

        public string endtime1 { get; set; }

        public string Longitude { get; set; }

        public string Longitude1 { get; set; }

        public string Latitude { get; set; }

        public string Latitude1 { get; set; }

        public string modifytime { get; set; }

        public string modifytime1 { get; set; }

        /// <summary>
        /// imageH, SaleNumber and ModifyTime exist only once, not per product, so both products
        /// held share the same values.
        /// </summary>
        public double imageH { get; set; }

        public bool State { get; set; }

        public bool State1 { get; set; }

        public string MarketPriceMomey { get; set; }

        public string MarketPriceMomey1 { get; set; }

        public string ShopPriceMomey { get; set; }

        public string ShopPriceMomey1 { get; set; }

        public int SaleNumber { get; set; }

        public string Dail { get; set; }

        public string Dail1 { get; set; }

        public DateTime? ModifyTime { get; set; }
    }
}
