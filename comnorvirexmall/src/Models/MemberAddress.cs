/*
 * Plain data holder for one delivery address with no behaviour; its Guid is a System.Guid value
 * and IsDefault an int flag rather than a bool.
 */
using System;

namespace com.norvirex.mall.Models
{
    /// <summary>
    /// 会员的收货地址。AddressValue 为省市区（"省,市,区"），AddressDesc 为完整地址。
    /// </summary>
    public class MemberAddress
    {
        public Guid Guid { get; set; }

        public string NAME { get; set; }

        public string Mobile { get; set; }

        public string Address { get; set; }

        public string AddressCode { get; set; }

        public string AddressValue { get; set; }

        public string AddressDesc { get; set; }

        public int IsDefault { get; set; }
    }
}
