/*
 * Reads and writes strings in Application.Current.Properties and saves after every write, so
 * values survive restarts. Missing, null or non-string entries read as empty.
 */
using Xamarin.Forms;

namespace com.norvirex.mall.Helpers
{
    /// <summary>
    /// 保存在应用属性里的设置，重启后仍在
    /// </summary>
    public static class Settings
    {
        public static string loginAccount
        {
            get { return Get("loginAccount"); }
            set { Set("loginAccount", value); }
        }

        public static string loginPassword
        {
            get { return Get("loginPassword"); }
            set { Set("loginPassword", value); }
        }

        /// <summary> 推广人的会员号 </summary>
        public static string InterestCode
        {
            // Read-only here; no code in this class writes InterestCode.
            get { return Get("InterestCode"); }
        }

        public static string Log
        {
            get { return Get("Log"); }
            set { Set("Log", value); }
        }

        static string Get(string key)
        {
            return Application.Current.Properties.TryGetValue(key, out object value) ? value as string ?? "" : "";
        }

        static void Set(string key, string value)
        {
            // Null is stored as empty, so a cleared value reads back the same as one never set.
            Application.Current.Properties[key] = value ?? "";
            Application.Current.SavePropertiesAsync();
        }
    }
}
