/*
 * Sets AllOrderPage to the daipingjia list, where tapping an order opens the comment panel.
 */
namespace com.norvirex.mall.Views.PersonalCenter.Order
{
    /// <summary>
    /// 待评价订单，点击写评价
    /// </summary>
    public class PendingEvaluatePage : AllOrderPage
    {
        //已评价数量
        public string YPJ;

        public PendingEvaluatePage()
        {
            Title = "待评价";
            orderType = "daipingjia";
        }

        protected override void OnAppearing()
        {
            // The count is put into Title before base.OnAppearing copies Title to the label. For
            // example, YPJ "3" gives 待评价（已评价3）.
            if (!string.IsNullOrEmpty(YPJ))
            {
                Title = "待评价（已评价" + YPJ + "）";
            }
            base.OnAppearing();
        }
    }
}
