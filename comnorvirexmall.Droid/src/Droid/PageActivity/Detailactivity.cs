/*
 * Opens the product details page for the product whose guid the push stored in App.Release.
 */
using Android.App;
using Xamarin.Forms;

namespace com.norvirex.mall.Droid.PageActivity
{
    //推送 productguid：商品详情
    [Activity(Label = "Detailactivity")]
    public class Detailactivity : PushPageActivity
    {
        protected override Page PushPage()
        {
            return new Views.Category.ProductDetailsPage { ProductGuid = App.Release };
        }
    }
}
