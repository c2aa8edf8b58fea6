using com.norvirex.mall.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(com.norvirex.mall.Droid.Services.DroidMethod))]
namespace com.norvirex.mall.Droid.Services
{
    /// <summary>
    /// 退出应用：结束当前任务的全部界面
    /// </summary>
    public class DroidMethod : iDroidMethod
    {
        public void CloseApp()
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.FinishAffinity();
        }
    }
}
