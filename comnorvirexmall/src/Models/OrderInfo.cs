using System.Collections.Generic;
using System.Linq;

namespace com.norvirex.mall.Models
{
    /// <summary>
    /// 会员订单（订单列表的一行）
    /// </summary>
    public class OrderInfo
    {
        public string OrderNumber { get; set; }

        public decimal ShouldPayPrice { get; set; }

        /// <summary>
        /// 订单状态文字：待付款、待发货、待收货、待评价、已完成、退款中、已退款
        /// </summary>
        public string StateName { get; set; }

        /// <summary>
        /// 0 未申请退款，1 退款中，2 已退款
        /// </summary>
        public int RefundStatus { get; set; }

        /// <summary>
        /// 物流编号，未发货为空
        /// </summary>
        public string ShipmentNumber { get; set; }

        public List<OrderProduct> ProductList { get; set; } = new List<OrderProduct>();

        /// <summary>
        /// 商品：名称 ×数量
        /// </summary>
        public string Products
        {
            get { return string.Join("，", ProductList.Select(p => p.ProductName + " ×" + p.BuyNumber)); }
        }
    }
}
