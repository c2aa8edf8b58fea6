// Stand-in for the JPush push SDK (cn.jpush.android.api): setup calls, and the broadcast actions and extras
// keys its receiver reads. The push service is not here: a notification reaches the app only as a broadcast
// with these actions and extras.
namespace CN.Jpush.Android.Api
{
    public static class JPushInterface
    {
        public const string ActionRegistrationId = "jpush.action.REGISTRATION";
        public const string ActionMessageReceived = "jpush.action.MESSAGE_RECEIVED";
        public const string ActionNotificationReceived = "jpush.action.NOTIFICATION_RECEIVED";
        public const string ActionNotificationOpened = "jpush.action.NOTIFICATION_OPENED";
        public const string ActionRichpushCallback = "jpush.action.RICHPUSH_CALLBACK";
        public const string ActionConnectionChange = "jpush.action.CONNECTION_CHANGE";

        public const string ExtraRegistrationId = "jpush.extra.REGISTRATION_ID";
        public const string ExtraNotificationId = "jpush.extra.NOTIFICATION_ID";
        public const string ExtraAlert = "jpush.extra.ALERT";
        public const string ExtraExtra = "jpush.extra.EXTRA";
        public const string ExtraNotificationTitle = "jpush.extra.NOTIFICATION_TITLE";
        public const string ExtraConnectionChange = "jpush.extra.CONNECTION_CHANGE";

        static bool initialized;

        public static void SetDebugMode(bool enable) { }

        public static void Init(global::Android.Content.Context context) => initialized = true;

        /// <summary>This phone's id with the push service.</summary>
        public static string GetRegistrationID(global::Android.Content.Context context) => initialized ? "device-standin-0001" : "";
    }
}
