/*
 * Hands web addresses to the system viewer through the activity stored in PA, including the mall
 * service page under wfxDomain. It also fetches the text of a URL synchronously.
 */
using System.Net.Http;
using Android.App;
using Android.Content;
using com.norvirex.mall.Services;

[assembly: Xamarin.Forms.Dependency(typeof(com.norvirex.mall.Droid.Services.OpenUrl))]
namespace com.norvirex.mall.Droid.Services
{
    //打开网址：客服页面和其他网址交给浏览器；同步读取网址内容
    public class OpenUrl : iOpenUrl
    {
        public static Activity PA;

        //客服页面：商城服务的客服页
        public void OpenLocalUrl()
        {
            OpenLocal(Helpers.Common.wfxDomain + "Service.aspx");
        }

        public void OpenLocal(string url)
        {
            PA.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
        }

        public string GetSyncData(string url)
        {
            using (var client = new HttpClient())
            {
                // Blocks the caller until the download ends. A failed request surfaces from Result
                // as an AggregateException.
                return client.GetStringAsync(url).Result;
            }
        }
    }
}
