/*
 * Holds a shop voucher's settings and audit data with no logic. ParValue is nullable, but every
 * DateTime here is non-nullable and reads as DateTime.MinValue until set. Flags such as
 * IsCondition, IsAudit and IsDeleted are ints, not bools.
 */
using System;

namespace com.norvirex.mall.Models
{
    public class ShopVoucher
    {

        public Guid Guid { get; set; }


        public Guid VoucherGuid { get; set; }


        public decimal? ParValue { get; set; }


        public string Name { get; set; }


        public int Circulation { get; set; }


        public DateTime Validity { get; set; }


        public int EveryOnlyNumber { get; set; }

        /// <summary>
        /// ConditionsMoney is a separate decimal, and nothing here ties the amount to this flag.
        /// </summary>
        public int IsCondition { get; set; }

        public decimal ConditionsMoney { get; set; }

        public string ShopMemLoginID { get; set; }

        public string SkinImage { get; set; }

        public string CreateUser { get; set; }

        public DateTime CreateTime { get; set; }

        public string ModifyUser { get; set; }

        public DateTime ModifyTime { get; set; }

        public int OrderID { get; set; }

        public int IsAudit { get; set; }

        public DateTime AuditTime { get; set; }

        public int IsDeleted { get; set; }

        public int Type { get; set; }

        public DateTime StartTime { get; set; }
        /// <summary>
        /// ShowTime and ConditionsMoneyData are strings kept alongside the typed values, with no
        /// code here deriving them from StartTime, Validity or ConditionsMoney.
        /// </summary>
        public string ShowTime { get; set; }
        public string ConditionsMoneyData { get; set; }

        public string ShopurlVoucher { get; set; }
    }
}
