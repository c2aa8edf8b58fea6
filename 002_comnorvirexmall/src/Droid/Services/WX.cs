using Android.App;

namespace com.norvirex.mall.Droid.Services
{
    public class WX
    {
        public static Activity PA;
    }
}
