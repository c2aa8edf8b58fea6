/*
 * Receives WeChat's payment result. The intent goes to a WeChat API instance, which calls back
 * OnResp. A payment response shows a toast with the order number and amount held in LoginClass,
 * and the activity finishes in every case.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Com.Tencent.MM.Sdk.Modelbase;
using Com.Tencent.MM.Sdk.Openapi;

namespace com.norvirex.mall.wxapi
{
    //微信支付返回Activity
    [Activity(Label = "WXPayEntryActivity"
       , Exported = true
       , Theme = "@android:style/Theme.Translucent"
       , Name = "com.norvirex.mall.wxapi.WXPayEntryActivity"
       , LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
    public class WXPayEntryActivity : Activity, IWXAPIEventHandler
    {
        private IWXAPI api;

        public void OnReq(BaseReq req)
        {

        }

        public void OnResp(BaseResp resp)
        {
            if (resp.Type == ConstantsAPI.CommandPayByWx)
            {
                // Any code other than ErrOk, cancellation included, is shown as not paid.
                string text = resp.MyErrCode == BaseResp.ErrCode.ErrOk ? "支付成功" : "未支付";
                Android.Widget.Toast.MakeText(this, text + "，订单号：" + Models.LoginClass.payOrderNo + "，金额：" + Models.LoginClass.payOrderPrice, Android.Widget.ToastLength.Long).Show();
            }
            Finish();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            api = WXAPIFactory.CreateWXAPI(this, Droid.MainActivity.APP_ID, false);
            api.HandleIntent(this.Intent, this);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // Storing the new intent keeps Intent current when SingleTop delivers a further result
            // to the running instance.
            this.Intent = intent;
            api.HandleIntent(intent, this);
        }
    }
}
