using Android.App;

namespace com.norvirex.mall.Droid.Services
{
    public class OpenUrl
    {
        public static Activity PA;
    }
}
