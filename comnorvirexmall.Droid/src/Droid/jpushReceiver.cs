/*
 * Handles JPush broadcasts, and only the opened-notification action leads to navigation. In that
 * case the extras JSON's MsgType picks a target. Its MsgValue is copied into App.Release, and for
 * "oid" it is split across App.Release and App.Odetail. openNotification then starts the matching
 * activity in a new task, carrying the original extras. Any exception in either method is caught
 * and discarded, so a malformed notification opens nothing.
 */
using Android.Content;
using Android.OS;
using CN.Jpush.Android.Api;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace com.norvirex.mall.Droid
{
    //用户接受jpush推送过来的信息通过后台推送功能
    [BroadcastReceiver]
    [Android.App.IntentFilter(new[] { JPushInterface.ActionRegistrationId, JPushInterface.ActionMessageReceived, JPushInterface.ActionNotificationReceived, JPushInterface.ActionNotificationOpened, JPushInterface.ActionRichpushCallback, JPushInterface.ActionConnectionChange }, Categories = new[] { "com.norvirex.mall" })]
    public class jpushReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                Bundle bundle = intent.Extras;
                if (JPushInterface.ActionRegistrationId.Equals(intent.Action))
                {
                    string regId = bundle.GetString(JPushInterface.ExtraRegistrationId);
                }
                else if (JPushInterface.ActionMessageReceived.Equals(intent.Action))
                {
                }
                else if (JPushInterface.ActionNotificationReceived.Equals(intent.Action))
                {
                    int notifactionId = bundle.GetInt(JPushInterface.ExtraNotificationId);
                    String alert = bundle.GetString(JPushInterface.ExtraAlert);
                    String extra = bundle.GetString(JPushInterface.ExtraExtra);

                    String title = bundle.GetString(JPushInterface.ExtraNotificationTitle);

                }
                else if (JPushInterface.ActionNotificationOpened.Equals(intent.Action))
                {
                    string message = bundle.GetString(JPushInterface.ExtraAlert);
                    string data = bundle.GetString(JPushInterface.ExtraExtra);
                    string title = bundle.GetString(JPushInterface.ExtraNotificationTitle);

                    JObject json;
                    // The extras string must hold a JSON object. A null string, or JSON that is an
                    // array or a scalar, throws here and ends in the outer catch.
                    json = (JObject)JsonConvert.DeserializeObject(data);

                    // If MsgType is missing, the cast gives null and ToString throws, so nothing
                    // opens.
                    string MsgType = ((JValue)json["MsgType"]).ToString();

                    // These comparisons are case-sensitive, except for "free", which is
                    // lower-cased before comparing. Any other MsgType value falls through and
                    // starts nothing.
                    if (MsgType == "url")//根据传递的url参数跳转对应的页面
                    {
                        // App.Release carries the notification's value to the activity that is
                        // about to open.
                        App.Release = ((JValue)json["MsgValue"]).ToString();
                        openNotification(context, bundle, "url");
                    }
                    else if (MsgType == "productguid")//商品详情
                    {
                        App.Release = ((JValue)json["MsgValue"]).ToString();
                        openNotification(context, bundle, "productguid");
                    }
                    else if (MsgType == "shopid")//店铺详情
                    {
                        App.Release = ((JValue)json["MsgValue"]).ToString();
                        openNotification(context, bundle, "shopid");
                    }
                    else if (MsgType == "code")
                    {
                        App.Release = ((JValue)json["MsgValue"]).ToString();
                        openNotification(context, bundle, "code");
                    }
                    else if (MsgType == "oid")
                    {
                        // MsgValue is split on commas. The first part goes to App.Release, and the
                        // second goes to App.Odetail when it exists and is not blank. For example,
                        // "A12,B7" gives Release "A12" and Odetail "B7". Both "A12" and "A12, "
                        // give Odetail "". Any third part is ignored.
                        String[] parts = ((JValue)json["MsgValue"]).ToString().Split(',');
                        if (parts.Length < 2 || string.IsNullOrWhiteSpace(parts[1]))
                        {
                            App.Odetail = "";
                        }
                        else {
                            App.Odetail = parts[1];
                        }
                        App.Release = parts[0];
                        openNotification(context, bundle, "oid");
                    }
                    else if (MsgType.ToLower() == "free")
                    {
                        // "free" changes no App state; only the activity choice and the extras
                        // travel on.
                        openNotification(context, bundle, "free");
                    }
                }
                else if (JPushInterface.ActionRichpushCallback.Equals(intent.Action))
                {

                }
                else if (JPushInterface.ActionConnectionChange.Equals(intent.Action))
                {
                    bool connected = intent.GetBooleanExtra(JPushInterface.ExtraConnectionChange, false);
                }
            }
            catch (Exception e)
            {
            }
        }

        // Maps each type string to its activity and forwards the whole extras bundle, so the
        // opened activity gets the alert, extras and title. OnReceive only ever passes one of the
        // six literals handled here, so one branch always sets notificationIntent.
        private void openNotification(Context context, Bundle sender_bundle, string type)
        {
            try
            {
                Intent notificationIntent = null;
                if (type == "url")//根据传递的url参数跳转对应的页面
                {
                    notificationIntent = new Intent(context, typeof(PageActivity.H5Activity));
                }
                else if (type == "productguid")//商品详情
                {
                    notificationIntent = new Intent(context, typeof(PageActivity.Detailactivity));
                }
                else if (type == "shopid")//店铺详情
                {
                    notificationIntent = new Intent(context, typeof(PageActivity.ShopDetailsActivity));
                }
                else if (type == "code")
                {
                    notificationIntent = new Intent(context, typeof(PageActivity.CategoryActivity));
                }
                else if (type == "oid")
                {
                    notificationIntent = new Intent(context, typeof(PageActivity.CategoryOidActivity));
                }
                else if (type.ToLower() == "free")
                {
                    notificationIntent = new Intent(context, typeof(PageActivity.FreePageActivity));
                }

                notificationIntent.PutExtras(sender_bundle);
                // NewTask is required because the context belongs to a receiver, not an activity.
                // SetFlags replaces any flags already on the intent rather than adding to them.
                notificationIntent.SetFlags(ActivityFlags.NewTask);
                context.StartActivity(notificationIntent);
            }
            catch
            {

            }

        }
    }
}
