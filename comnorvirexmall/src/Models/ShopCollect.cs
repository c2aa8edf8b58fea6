/*
 * Holds a shop-collect record: shop details, two member login IDs and a nullable count.
 * CollectTime is non-nullable, so it reads as DateTime.MinValue if never set.
 */
using System;
using com.norvirex.mall.WebServices;

namespace com.norvirex.mall.Models
{
    public class ShopCollect
    {

        public Guid Guid { get; set; }


        public string ShopName { get; set; }


        public string ShopID { get; set; }


        public string MemLoginID { get; set; }

        public string MemLoginID2 { get; set; }

        public string Banner { get; set; }

        public string Address { get; set; }

        public string MainGoods { get; set; }

        public int? CollectCount { get; set; }

        public DateTime CollectTime { get; set; }
    }
}
