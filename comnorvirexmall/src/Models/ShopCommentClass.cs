/*
 * Holds a comment on a shop and a product from an order. Speed and CommentType are non-nullable
 * ints defaulting to 0, while Attitude and Character are nullable, so a missing score stays
 * distinct from a zero score.
 */
using System;
using com.norvirex.mall.WebServices;

namespace com.norvirex.mall.Models
{
    public class ShopCommentClass
    {
        public Guid Guid { get; set; }

        public int CommentType { get; set; }

        public int Speed { get; set; }

        public int? Attitude { get; set; }

        public int? Character { get; set; }

        public string Comment { get; set; }

        public string ProductGuid { get; set; }

        public string ShopID { get; set; }

        public string MemLoginID { get; set; }

        public string ShopLoginId { get; set; }

        public string ShopName { get; set; }

        public DateTime CommentTime { get; set; }

        public string OrderGuid { get; set; }

        public string ProductName { get; set; }

        public decimal? ProductPrice { get; set; }
    }
}
