/*
 * Launcher activity that only starts MainActivity and finishes itself. NoHistory keeps it off the
 * back stack, so Back never returns to it.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace com.norvirex.mall.Droid.PageActivity
{
    //启动页：打开APP主页面
    [Activity(Label = "com.norvirex.mall", Icon = "@drawable/icon", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            StartActivity(new Intent(this, typeof(MainActivity)));
            Finish();
        }
    }
}
