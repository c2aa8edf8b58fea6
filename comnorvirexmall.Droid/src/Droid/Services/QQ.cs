/*
 * Starts QQActivity to log in, or QQShareActivity to share, passing the link, title, description,
 * image URL and tag as intent extras. Both are launched from PA, which must be set before either
 * call.
 */
using Android.App;
using Android.Content;
using com.norvirex.mall.Services;

[assembly: Xamarin.Forms.Dependency(typeof(com.norvirex.mall.Droid.Services.QQ))]
namespace com.norvirex.mall.Droid.Services
{
    //QQ登录、分享：分别由 QQActivity、QQShareActivity 完成
    public class QQ : iQQ
    {
        public static Activity PA;

        public void QQLogin()
        {
            PA.StartActivity(new Intent(PA, typeof(QQActivity)));
        }

        public void QQShare(string url, string title, string desc, string imgurl, string tag)
        {
            Intent intent = new Intent(PA, typeof(QQShareActivity));
            intent.PutExtra("url", url);
            intent.PutExtra("title", title);
            intent.PutExtra("desc", desc);
            intent.PutExtra("imgurl", imgurl);
            intent.PutExtra("tag", tag);
            PA.StartActivity(intent);
        }
    }
}
