/*
 * Opens the web activity page and loads the address that the push stored in App.Release.
 */
using Android.App;
using Xamarin.Forms;

namespace com.norvirex.mall.Droid.PageActivity
{
    //推送 url：网页活动页
    [Activity(Label = "H5Activity")]
    public class H5Activity : PushPageActivity
    {
        protected override Page PushPage()
        {
            return new Views.ActivityPage { WebSource = App.Release };
        }
    }
}
