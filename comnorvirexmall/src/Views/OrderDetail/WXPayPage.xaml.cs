/*
 * Shows an order number and amount and, on submit, starts an in-app payment in two signed steps.
 * The first step signs the order fields with an uppercase MD5 over the sign content plus the key,
 * then posts them as XML to the unified-order endpoint. From the reply's prepay_id and nonce_str
 * it builds and signs a second set of fields. It then stores the displayed order number and amount
 * in LoginClass and passes everything to the iWX service. Errors from either step are shown
 * through the iHUD service on the main thread.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.OrderDetail
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WXPayPage : ContentPage
    {
        /// <summary>
        /// Both values must be set before the page appears, because OnAppearing copies them into
        /// the labels.
        /// </summary>
        public Decimal Amount { get; set; }
        public String OrderNo { get; set; }
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        public WXPayPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
            btn_Submit.Clicked += (sender, e) =>
            {
                String strRandom = Common.GenerateRandomNumber(32);//随机数
                String strNotifyUrl = "http://wxpay.wxutil.com/pub_v2/pay/notify.v2.php";
                String OutKey = "YOUR_API_KEY";
                // Converts the amount to hundredths, rounding to nearest with ties to even: 12.34
                // gives 1234 and 0.125 gives 12.
                int price = Convert.ToInt32(this.Amount * 100);
                Dictionary<String, String> signDic = new Dictionary<string, string>();
                signDic.Add("appid", "YOUR_APP_ID");
                signDic.Add("mch_id", "YOUR_MCH_ID");
                signDic.Add("nonce_str", strRandom);
                signDic.Add("body", "示例电子商城");
                signDic.Add("out_trade_no", OrderNo);
                signDic.Add("total_fee", price.ToString());
                signDic.Add("spbill_create_ip", "127.0.0.1");
                signDic.Add("notify_url", strNotifyUrl);
                signDic.Add("trade_type", "APP");
                // The XML body below repeats these values by hand, so the two must be edited
                // together for the signature to cover what is actually sent.
                String strSign = Common.GetSignContent(signDic);


                iCryptProvider Dependency = DependencyService.Get<iCryptProvider>();
                String strMD5_1 = Dependency.GetMD5(strSign + "&key=" + OutKey).ToUpper();
                //统一下单接口接口
                NetHelper.Unifiedorder("<xml><appid>YOUR_APP_ID</appid><mch_id>YOUR_MCH_ID</mch_id><nonce_str>" + strRandom + "</nonce_str><sign>" + strMD5_1 + "</sign><body>示例电子商城</body><out_trade_no>" + OrderNo + "</out_trade_no> <total_fee>" + price.ToString() + "</total_fee><spbill_create_ip>127.0.0.1</spbill_create_ip><notify_url>" + strNotifyUrl + "</notify_url><trade_type>APP</trade_type></xml>", Common.wxPayDomain + "pay/unifiedorder").ContinueWith((t) =>
                {
                    // The continuation may run off the UI thread, so every UI update below is
                    // posted to the main thread; a faulted request ends here.
                    if (t.Exception != null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            HUDDependency.Show_Error("统一下单失败:" + t.Exception.Message);
                        });
                        return;
                    }
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        XDocument doc = XDocument.Parse(t.Result);
                        // A reply without prepay_id counts as a failure; the message comes from
                        // err_code_des, or else return_msg, and the string cast turns a missing
                        // element into null rather than throwing.
                        if (doc.Element("xml").Element("prepay_id") == null)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                HUDDependency.Show_Error("统一下单失败:" + (string)(doc.Element("xml").Element("err_code_des") ?? doc.Element("xml").Element("return_msg")));
                            });
                            return;
                        }
                        String strPrepayid = doc.Element("xml").Element("prepay_id").Value;
                        // The second signature uses the nonce returned in the reply rather than
                        // strRandom.
                        String strNoncestr = doc.Element("xml").Element("nonce_str").Value;
                        String strTimestamp = Common.getTimestamp();

                        //（第二次签名）（此处用api支付的key签名）
                        Dictionary<String, String> signDic2 = new Dictionary<string, string>();
                        signDic2.Add("appid", "YOUR_APP_ID");
                        signDic2.Add("partnerid", "YOUR_MCH_ID");
                        signDic2.Add("prepayid", strPrepayid);
                        signDic2.Add("noncestr", strNoncestr);
                        signDic2.Add("timestamp", strTimestamp);
                        signDic2.Add("package", "Sign=WXPay");
                        String str2Sign = Common.GetSignContent(signDic2);
                        string sign = Dependency.GetMD5(str2Sign + "&key=" + OutKey).ToUpper();

                        LoginClass.payOrderNo = lbl_OrderNo.Text;
                        LoginClass.payOrderPrice = lbl_OrderAmount.Text;
                        WXDependency.WXPay(strPrepayid, strNoncestr, sign, strTimestamp);
                    }
                });
            };

        }

        /// <summary>
        /// The recognizer is attached only to img_Close, so the check passes for that image and the
        /// page closes.
        /// </summary>
        private void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            lbl_OrderNo.Text = OrderNo;
            lbl_OrderAmount.Text = Amount.ToString();
        }

        /// <summary>
        /// These are resolved by field initializers, which run before the constructor body, so both
        /// are set before the submit handler can fire.
        /// </summary>
        iWX WXDependency = DependencyService.Get<iWX>();
        iHUD HUDDependency = DependencyService.Get<iHUD>();

    }
}
