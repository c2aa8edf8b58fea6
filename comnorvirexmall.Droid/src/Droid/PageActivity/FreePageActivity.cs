/*
 * Opens the free-item page of the personal center when a push asks for it; no push value is passed
 * to it.
 */
using Android.App;
using Xamarin.Forms;

namespace com.norvirex.mall.Droid.PageActivity
{
    //推送 free：免费拿
    [Activity(Label = "FreePageActivity")]
    public class FreePageActivity : PushPageActivity
    {
        protected override Page PushPage()
        {
            return new Views.PersonalCenter.CenterFreeNaPage();
        }
    }
}
