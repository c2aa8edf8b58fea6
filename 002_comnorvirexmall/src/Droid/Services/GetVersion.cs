using Android.App;
using com.norvirex.mall.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(com.norvirex.mall.Droid.Services.GetVersion))]
namespace com.norvirex.mall.Droid.Services
{
    /// <summary>
    /// 应用的版本名（包信息里的 versionName）
    /// </summary>
    public class GetVersion : iGetVersion
    {
        public static Activity PA;

        public string GetVersionData()
        {
            return PA.PackageManager.GetPackageInfo(PA.PackageName, 0).VersionName;
        }
    }
}
