using System;


namespace com.norvirex.mall.Helpers
{
     /// <summary>
     /// Double clicked events must be filtered in a short time.
     /// </summary>
    public class ClickFilter
    {
        /// <summary>
        /// Interval is in milliseconds and is shared across the whole app, so changing it affects
        /// every caller.
        /// </summary>
        public static int Interval = 500;
        static DateTime? lastClickTime;
        /// <summary>
        /// Returns true when the call should be ignored. Only an accepted click resets the timer,
        /// so steady taps spaced under 500 ms are all dropped after the first one.
        /// </summary>
        public static bool filter()
        {
            if (!lastClickTime.HasValue || DateTime.Now - lastClickTime > new TimeSpan(0, 0, 0, 0, Interval))
            {
                lastClickTime = DateTime.Now;
                return false;
            }
            else
                return true;
        }
    }
}
