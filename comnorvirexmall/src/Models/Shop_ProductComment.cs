/*
 * Holds a product comment with its reply and follow-up data. It adds three read-only display
 * properties computed on each read: a star image name chosen from CommentType, the comment date
 * without its time, and a masked form of the commenter's login ID.
 */
using System;

namespace com.norvirex.mall.Models
{
    public class Shop_ProductComment
    {
        public Shop_ProductComment()
        {
        }

        public Guid Guid { get; set; }

        public int CommentType { get; set; }

        public int Speed { get; set; }

        public string Comment { get; set; }

        public DateTime CommentTime { get; set; }

        public string Reply { get; set; }

        public DateTime? ReplyTime { get; set; }

        public int? IsNick { get; set; }

        public string SpecValue { get; set; }

        public string ProductGuid { get; set; }

        public string ShopID { get; set; }

        public string ShopLoginId { get; set; }

        public string ShopName { get; set; }

        public string MemLoginID { get; set; }

        public string OrderGuid { get; set; }

        public string ProductName { get; set; }

        public decimal? ProductPrice { get; set; }

        public int IsAudit { get; set; }

        public int? Attitude { get; set; }

        public int? Character { get; set; }

        public int? BuyerAttitude { get; set; }

        public string ContinueComment { get; set; }

        public DateTime? ContinueTime { get; set; }

        public int ContinueState { get; set; }

        public string ContinueReply { get; set; }

        public DateTime? ContinueReplyTime { get; set; }

        public string Photo { get; set; }
        public string imgUrl 
        { 
            get 
            {
                // CommentType values 1 to 4 pick Stars_001.png to Stars_004.png. Any other value,
                // including 0, 5 or a negative number, falls through to Stars_005.png.
                return CommentType == 1 ? "Stars_001.png" : CommentType == 2 ? "Stars_002.png" : CommentType == 3 ? "Stars_003.png" : CommentType == 4 ? "Stars_004.png" : "Stars_005.png"; 
            } 
        }
        public string ShortCommentTime 
        { 
            get 
            {
                // Drops the time of day, giving a four-digit year, month and day joined by
                // hyphens.
                return CommentTime.ToString("yyyy-MM-dd"); 
            } 
        }
        public string CommentUser 
        {
            get
            {
                // Keeps the first three characters and the last one with *** between them, so
                // "abcdefg" becomes "abc***g". IDs of three characters or fewer are returned
                // unchanged. A null MemLoginID throws NullReferenceException on reading Length.
                return MemLoginID.Length > 3 ? MemLoginID.Substring(0, 3) + "***" + MemLoginID.Substring(MemLoginID.Length - 1, 1) : MemLoginID; 
            } 
        }
    }
}
