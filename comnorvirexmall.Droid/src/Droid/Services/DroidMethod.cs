/*
 * Closes the app by finishing the current activity together with the activities below it that
 * share its affinity; it does nothing when no activity is current.
 */
using com.norvirex.mall.Services;
using Plugin.CurrentActivity;

[assembly: Xamarin.Forms.Dependency(typeof(com.norvirex.mall.Droid.Services.DroidMethod))]
namespace com.norvirex.mall.Droid.Services
{
    public class DroidMethod : iDroidMethod
    {
        //关闭APP：结束所有页面
        public void CloseApp()
        {
            CrossCurrentActivity.Current.Activity?.FinishAffinity();
        }
    }
}
