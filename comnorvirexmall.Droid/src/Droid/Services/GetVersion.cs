/*
 * Returns the app's version name from the package manager. It uses the activity stored in PA,
 * which must be set first, as PushPageActivity.OnCreate does.
 */
using Android.App;
using com.norvirex.mall.Services;

[assembly: Xamarin.Forms.Dependency(typeof(com.norvirex.mall.Droid.Services.GetVersion))]
namespace com.norvirex.mall.Droid.Services
{
    public class GetVersion : iGetVersion
    {
        public static Activity PA;

        //APP版本号
        public string GetVersionData()
        {
            return PA.PackageManager.GetPackageInfo(PA.PackageName, 0).VersionName;
        }
    }
}
