/*
 * Shows AllOrderPage's daifukuan list under 待付款 and adds no behaviour.
 */
namespace com.norvirex.mall.Views.PersonalCenter.Order
{
    /// <summary>
    /// 待付款订单
    /// </summary>
    public class PendingPayPage : AllOrderPage
    {
        public PendingPayPage()
        {
            Title = "待付款";
            orderType = "daifukuan";
        }
    }
}
