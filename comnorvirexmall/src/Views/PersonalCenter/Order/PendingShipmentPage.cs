/*
 * Shows AllOrderPage's daifahuo list under 待发货 and adds no behaviour.
 */
namespace com.norvirex.mall.Views.PersonalCenter.Order
{
    /// <summary>
    /// 待发货订单
    /// </summary>
    public class PendingShipmentPage : AllOrderPage
    {
        public PendingShipmentPage()
        {
            Title = "待发货";
            orderType = "daifahuo";
        }
    }
}
