/*
 * Shows the daishouhuo list, where an order with a shipment number opens logistics.
 */
namespace com.norvirex.mall.Views.PersonalCenter.Order
{
    /// <summary>
    /// 待收货订单，点击查看物流
    /// </summary>
    public class PendingReceiptPage : AllOrderPage
    {
        public PendingReceiptPage()
        {
            Title = "待收货";
            orderType = "daishouhuo";
        }
    }
}
