using Android.App;

namespace com.norvirex.mall.Droid.Services
{
    public class QQ
    {
        public static Activity PA;
    }
}
