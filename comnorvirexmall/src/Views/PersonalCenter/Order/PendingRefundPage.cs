/*
 * Shows the daituikuan list, where orders with RefundStatus 0 open the refund panel.
 */
namespace com.norvirex.mall.Views.PersonalCenter.Order
{
    /// <summary>
    /// 待退款订单：已付款未收货的订单可申请退款，已申请的显示退款中
    /// </summary>
    public class PendingRefundPage : AllOrderPage
    {
        public PendingRefundPage()
        {
            Title = "退款/售后";
            orderType = "daituikuan";
        }
    }
}
