/*
 * Opens the shop details page for the store ID that the push left in App.Release.
 */
using Android.App;
using Xamarin.Forms;

namespace com.norvirex.mall.Droid.PageActivity
{
    //推送 shopid：店铺详情
    [Activity(Label = "ShopDetailsActivity")]
    public class ShopDetailsActivity : PushPageActivity
    {
        protected override Page PushPage()
        {
            return new Views.Shop.ShopDetailsPage { StoreID = App.Release };
        }
    }
}
