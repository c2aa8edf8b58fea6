/*
 * Shows a toast when the boot-completed broadcast arrives, then starts the launch activity of the
 * app's own package. The NewTask flag is needed because a receiver's context has no activity task
 * to start into.
 */
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using CN.Jpush.Android.Api;
namespace com.norvirex.mall.Droid
{
    //初始化后开机自动启动程序
    [BroadcastReceiver, IntentFilter(new[] { Intent.ActionBootCompleted })]
    public class BootReceiver : BroadcastReceiver
    {

        public override void OnReceive(Context context, Intent intent)
        {
            Toast.MakeText(context, "接收到开机广播", ToastLength.Long).Show();
            Intent launchIntent = context.PackageManager.GetLaunchIntentForPackage("com.norvirex.mall");
            context.StartActivity(launchIntent.AddFlags(ActivityFlags.NewTask));
        }
    }
}
