/*
 * Works in two modes, chosen by Type when the page appears. "Agent" and "Explain" show a web view
 * at url. Any other Type shows the balance form and fetches the amount due for the trade number.
 * The pay button checks for a password and posts the member credentials, the pay password and the
 * trade number. It then maps the server's return code to a message, and closes the page only when
 * payment succeeds.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Services;
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.Pay
{
    /// <summary>
    /// Type 为 "Agent"（支付宝网页）或 "Explain"（说明网页）时显示 url；
    /// 否则用会员余额支付交易号 OrderNumber 下的订单，需输入支付密码。
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PayPage : ContentPage
    {
        /// <summary>
        /// The caller must fill these public fields before the page appears; OnAppearing and both
        /// requests read them.
        /// </summary>
        public string Type = string.Empty;
        public string url = string.Empty;
        public string Memloginid = string.Empty;
        public string MemPwd = string.Empty;
        public string OrderNumber = string.Empty;
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        iHUD ihud = DependencyService.Get<iHUD>();

        public PayPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
            btn_Pay.Clicked += Btn_Pay_Clicked;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Web mode returns early, so the balance section stays hidden and no order request is
            // made.
            if (Type == "Agent" || Type == "Explain")
            {
                lbl_Title.Text = Type == "Agent" ? "支付宝支付" : "说明";
                web_Pay.IsVisible = true;
                web_Pay.Source = url;
                return;
            }
            lbl_Title.Text = "余额支付";
            lbl_OrderNumber.Text = OrderNumber;
            Stack_Balance.IsVisible = true;
            LoadOrder();
        }

        /// <summary>
        /// 订单应付金额
        /// </summary>
        private void LoadOrder()
        {
            AsyncMsg am = new AsyncMsg();
            // The member ID and trade number are placed in the query string as they are, without
            // URL encoding.
            string uri = Common.appDomain + "order/payinfo/?memloginid=" + Memloginid + "&tradeid=" + OrderNumber;
            am.Completion += (obj, ee) =>
            {
                JObject job = NetHelper.LoadTryTwo(obj.ToString());
                Device.BeginInvokeOnMainThread(() =>
                {
                    // If ShouldPayPrice is missing, the null-conditional gives null and the amount
                    // label is left empty.
                    lbl_Amount.Text = job["ShouldPayPrice"]?.ToString();
                });
            };
            am.Cancel += (obj, ee) =>
            {
                Device.BeginInvokeOnMainThread(() => ihud.Show_Error("服务端接口访问失败，请检查网络:" + ee));
            };
            NetHelper.GetStringByUrl(uri, am);
        }

        private void Btn_Pay_Clicked(object sender, EventArgs e)
        {
            // A null entry becomes an empty string, so a field the user never touched is caught by
            // the blank check below.
            string pwd = ety_PayPwd.Text ?? string.Empty;
            if (string.IsNullOrWhiteSpace(pwd))
            {
                ihud.Show_Toast("支付密码不能为空。");
                return;
            }
            AsyncMsg am = new AsyncMsg();
            string uri = Common.appDomain + "order/balancepay/";
            am.Completion += (obj, ee) =>
            {
                // Only the "return" field is read; it is null when the field is missing, which
                // falls through to the generic error.
                string result = NetHelper.LoadTryTwo(obj.ToString())["return"]?.ToString();
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Return codes: "200" means success and closes the page, "-1" means wrong
                    // password, "-2" means insufficient balance, and anything else shows a generic
                    // failure.
                    if (result == "200")
                    {
                        ihud.Show_Success("支付成功");
                        ViewHelper.ClosePage();
                    }
                    else if (result == "-1")
                    {
                        ihud.Show_Toast("密码错误");
                    }
                    else if (result == "-2")
                    {
                        ihud.Show_Toast("账户余额不足");
                    }
                    else
                    {
                        ihud.Show_Toast("支付异常");
                    }
                });
            };
            am.Cancel += (obj, ee) =>
            {
                Device.BeginInvokeOnMainThread(() => ihud.Show_Error("服务端接口访问失败，请检查网络:" + ee));
            };
            // The form body is built by plain string concatenation, so none of the values is URL
            // encoded.
            NetHelper.Post_FormData(uri, "memloginid=" + Memloginid + "&mempwd=" + MemPwd + "&paypwd=" + pwd + "&tradeid=" + OrderNumber, am);
        }

        private void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
        }
    }
}
