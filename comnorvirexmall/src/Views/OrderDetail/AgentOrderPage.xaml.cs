using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Xml.Linq;
using System.Threading.Tasks;
using System.Linq;
using com.norvirex.mall.Models;
using com.norvirex.mall.Helpers;
using System.Security.Cryptography;
using com.norvirex.mall.Services;
using Newtonsoft.Json.Linq;

namespace com.norvirex.mall.Views.OrderDetail
{
    public partial class AgentOrderPage : ContentPage
    {
        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Image img_Close;
        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Image img_Agentimg;
        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Label lbl_ShopName;
        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Label lbl_ShopData;
        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Label lbl_ShopPrice;
        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private StackLayout Stack_Alipay;
        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Image img_Alipay;
        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private StackLayout Stack_Wechat;
        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Image img_Wechat;
        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private StackLayout Stack_Ycalipy;
        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Image img_Ycalipy;
        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Grid Grid_Submit;
        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private StackLayout Stack_Blank;
        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private StackLayout Stack_YcAlipay;
        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Label lbl_colse;
        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Controls.MyEntry ety_Pwd;
        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Label lbl_ForgotPassword;
        TapGestureRecognizer tap = new TapGestureRecognizer();
        iHUD ihud = DependencyService.Get<iHUD>(DependencyFetchTarget.GlobalInstance);
        bool WeChat, YcAlipay;
        bool Alipay = true;
        iWX WXDependency = DependencyService.Get<iWX>(DependencyFetchTarget.GlobalInstance);
        iHUD HUDDependency = DependencyService.Get<iHUD>(DependencyFetchTarget.GlobalInstance);
        public string ProductName = "399开通乐购坊代理";
        public double ProductPrice = 399.00;
        public AgentOrderPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            tap.Tapped += Tap_Tapped;
            Grid_Submit.GestureRecognizers.Add(tap);
            Stack_Alipay.GestureRecognizers.Add(tap);
            Stack_Wechat.GestureRecognizers.Add(tap);
            Stack_Ycalipy.GestureRecognizers.Add(tap);
            lbl_colse.GestureRecognizers.Add(tap);
            lbl_ForgotPassword.GestureRecognizers.Add(tap);
            img_Close.GestureRecognizers.Add(tap);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            Label widthsetting = new Label();
            widthsetting.WidthRequest = App.ScreenWidth / 4;
            this.BindingContext = widthsetting;
            LoadAgent();
        }
        private void LoadAgent()
        {
            AsyncMsg AM = new AsyncMsg();
            string APIURL = Common.appDomain + "daili/price/";
            AM.Completion += (Result, ee) =>
            {
                JObject jObj = NetHelper.LoadTryTwo(Result.ToString());
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.img_Agentimg.Source = jObj["Data"]["ProductPIC"].ToString();
                this.lbl_ShopName.Text = jObj["Data"]["ProductName"].ToString();
                    this.lbl_ShopPrice.Text = ("¥" + jObj["Data"]["DaliPrice"].ToString());
                    ProductPrice = Convert.ToDouble(jObj["Data"]["DaliPrice"].ToString());
                    this.lbl_ShopData.Text = jObj["Data"]["Detail"].ToString();
                ProductName = jObj["Data"]["ProductName"].ToString();
                });
            };
            NetHelper.GetStringByUrl(APIURL, AM);
        }
        private void Tap_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(this.Grid_Submit))
            {
                if (Alipay)
                {
                    string TradeID = "T" + DateTime.Now.ToString("yyyyMMddHHmmssf");
                    AsyncMsg AM = new AsyncMsg();
                    string APIURL = Common.appDomain + "dailiorder/three/";
                    AM.Completion += (tage, ee) =>
                    {
                        JObject jObj = NetHelper.LoadTryTwo(tage.ToString());
                        if (!String.IsNullOrEmpty(jObj.ToString()) && jObj.ToString().Contains("200"))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                string product = "DT" + TradeID;
                                Pay.PayPage paypage = new Pay.PayPage();
                                paypage.Type = "Agent";
                                paypage.url = Common.appPay + "alipay/Appdefault.aspx?subject=" + product + "&out_trade_no=" + TradeID + "&total_fee=" + ProductPrice;
                                ViewHelper.OpenPage(paypage, false, false);
                            });
                        }
                        else if (!String.IsNullOrEmpty(jObj.ToString()) && jObj.ToString().Contains("400"))
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Toast("创建订单失败");
                            });
                        else if (!string.IsNullOrEmpty(jObj.ToString()) && jObj.ToString().Contains("null"))
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Toast("账号为空");
                            });
                        else if (!string.IsNullOrEmpty(jObj.ToString()) && jObj.ToString().Contains("erroe"))
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Toast("支付异常");
                            });
                    };
                    string poststr = "memlogid=" + LoginClass.Login_MemLoginID + "&ProductName=" + ProductName + "&ProductPrice=" + ProductPrice + "&PayType=支付宝支付&OrderNumber=" + TradeID;
                    NetHelper.Post_FormData(APIURL, poststr, AM);
                }
                else if (WeChat)
                {
                    string TradeID = "T" + DateTime.Now.ToString("yyyyMMddHHmmssf");
                    AsyncMsg AM = new AsyncMsg();
                    string APIURL = Common.appDomain + "dailiorder/three/";
                    AM.Completion += (tage, ee) =>
                    {
                        JObject jObj = NetHelper.LoadTryTwo(tage.ToString());
                        if (!String.IsNullOrEmpty(jObj.ToString()) && jObj.ToString().Contains("200"))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                WxPlay(TradeID);
                            });
                        }
                        else if (!String.IsNullOrEmpty(jObj.ToString()) && jObj.ToString().Contains("400"))
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Toast("创建订单失败");
                            });
                        else if (!string.IsNullOrEmpty(jObj.ToString()) && jObj.ToString().Contains("null"))
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Toast("账号为空");
                            });
                        else if (!string.IsNullOrEmpty(jObj.ToString()) && jObj.ToString().Contains("erroe"))
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Toast("支付异常");
                            });
                    };
                    string poststr = "memlogid=" + LoginClass.Login_MemLoginID + "&ProductName=" + ProductName + "&ProductPrice=" + ProductPrice + "&PayType=微信支付&OrderNumber=" + TradeID;
                    NetHelper.Post_FormData(APIURL, poststr, AM);
                }
                else if (YcAlipay)
                {
                    Stack_Blank.IsVisible = true;
                    Stack_YcAlipay.IsVisible = true;
                }
            }
            if (sender.Equals(this.Stack_Alipay))
            {
                this.img_Alipay.Source = "icon_Check.png";
                this.img_Wechat.Source = "icon_CarNoCheck.png";
                this.img_Ycalipy.Source = "icon_CarNoCheck.png";
                Alipay = true; WeChat = false; YcAlipay = false;
            }
            if (sender.Equals(this.Stack_Wechat))
            {
                this.img_Alipay.Source = "icon_CarNoCheck.png";
                this.img_Wechat.Source = "icon_Check.png";
                this.img_Ycalipy.Source = "icon_CarNoCheck.png";
                Alipay = false; WeChat = true; YcAlipay = false;
            }
            if (sender.Equals(this.Stack_Ycalipy))
            {
                this.img_Alipay.Source = "icon_CarNoCheck.png";
                this.img_Wechat.Source = "icon_CarNoCheck.png";
                this.img_Ycalipy.Source = "icon_Check.png";
                Alipay = false; WeChat = false; YcAlipay = true;
            }
            if (sender.Equals(this.lbl_colse))
            {
                Stack_Blank.IsVisible = false;
                Stack_YcAlipay.IsVisible = false;
            }
            if (sender.Equals(this.lbl_ForgotPassword))
            {
                if (string.IsNullOrEmpty(LoginClass.Login_Mobile))
                {
                    ViewHelper.OpenPage(new PersonalCenter.AccountManage.BindingMobilePage() { Type = "修改支付密码" }, false, false);
                }
                else
                {
                    ViewHelper.OpenPage(new PersonalCenter.AccountManage.UpdataBindingMobilePage() { Type = "修改支付密码" }, false, false);
                }
            }
            if (sender.Equals(this.img_Close))
            {
                ViewHelper.ClosePage();
            }
        }
        private void WxPlay(string OrderNo)
        {
            string randomStr = Common.GenerateRandomNumber(32);
            string notifyUrl = "http://wxpay.wxutil.com/pub_v2/pay/notify.v2.php";
            string appId = "YOUR_WECHAT_APP_ID";
            string mchId = "YOUR_WECHAT_MCH_ID";
            string outKey = "YOUR_WECHAT_API_KEY";
            int price = Convert.ToInt32(ProductPrice * 100);
            Dictionary<string, string> orderParams = new Dictionary<string, string>();
            orderParams.Add("appid", appId);
            orderParams.Add("mch_id", mchId);
            orderParams.Add("nonce_str", randomStr);
            orderParams.Add("body", "乐购坊电子商城");
            orderParams.Add("out_trade_no", OrderNo);
            orderParams.Add("total_fee", price.ToString());
            orderParams.Add("spbill_create_ip", "127.0.0.1");
            orderParams.Add("notify_url", notifyUrl);
            orderParams.Add("trade_type", "APP");
            string orderSignContent = Common.GetSignContent(orderParams);
            iCryptProvider Dependency = DependencyService.Get<iCryptProvider>(DependencyFetchTarget.GlobalInstance);
            string sign = Dependency.GetMD5(orderSignContent + "&key=" + outKey).ToUpper();
            NetHelper.Unifiedorder("<xml><appid>YOUR_WECHAT_APP_ID</appid><mch_id>YOUR_WECHAT_MCH_ID</mch_id><nonce_str>" + randomStr + "</nonce_str><sign>" + sign + "</sign><body>乐购坊电子商城</body><out_trade_no>" + OrderNo + "</out_trade_no> <total_fee>" + price.ToString() + "</total_fee><spbill_create_ip>127.0.0.1</spbill_create_ip><notify_url>" +
                notifyUrl + "</notify_url><trade_type>APP</trade_type></xml>", Common.wxPayDomain + "pay/unifiedorder").ContinueWith(t =>
                {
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
                        if (doc.Element("xml").Element("prepay_id") == null)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                HUDDependency.Show_Error("统一下单失败:" + (string)(doc.Element("xml").Element("err_code_des") ?? doc.Element("xml").Element("return_msg")));
                            });
                            return;
                        }
                        string prepay_id = doc.Element("xml").Element("prepay_id").Value;
                        string nonce_str = doc.Element("xml").Element("nonce_str").Value;
                        string time_stamp = Common.getTimestamp();
                        Dictionary<string, string> payParams = new Dictionary<string, string>();
                        payParams.Add("appid", "YOUR_WECHAT_APP_ID");
                        payParams.Add("partnerid", "YOUR_WECHAT_MCH_ID");
                        payParams.Add("prepayid", prepay_id);
                        payParams.Add("noncestr", nonce_str);
                        payParams.Add("timestamp", time_stamp);
                        payParams.Add("package", "Sign=WXPay");
                        string paySignContent = Common.GetSignContent(payParams);
                        string sign2 = Dependency.GetMD5(paySignContent + "&key=" + outKey).ToUpper();
                        LoginClass.payOrderNo = OrderNo;
                        LoginClass.payOrderPrice = ProductPrice.ToString();
                        WXDependency.WXPay(prepay_id, nonce_str, sign2, time_stamp);
                    }
                });
        }
        void Btn_True_clicked(object sender, System.EventArgs e)
        {
            string OrderNo = "T" + DateTime.Now.ToString("yyyyMMddHHmmssf");
            string pwd = ety_Pwd.Text ?? string.Empty;
            if (!string.IsNullOrWhiteSpace(pwd))
            {
                AsyncMsg AM = new AsyncMsg();
                string APIURL = Common.appDomain + "dailiorder/yuxunkuan/";
                AM.Completion += (tage, ee) =>
                {
                    string resultstr = tage.ToString();
                    if (resultstr.Contains("200"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ViewHelper.OpenPage(new Category.AgentListPage() { PageSource = "Daili" }, false, false);
                            LoginClass.Login_isWDStore = 1;
                            ViewHelper.RemovePage(this);
                        });
                    }
                    else if (resultstr.Contains("-1"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("密码错误");
                        });
                    }
                    else if (resultstr.Contains("-2"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("账户余额不足");
                        });
                    }
                    else if (resultstr.Contains("400"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("支付异常");
                        });
                    }
                };
                string poststr = "memlogid=" + LoginClass.Login_MemLoginID + "&pwd=" + Uri.EscapeDataString(pwd) + "&ProductName=" + ProductName + "&ProductPrice=" + ProductPrice + "&PayType=预存款支付&OrderNumber=" + OrderNo;
                NetHelper.Post_FormData(APIURL, poststr, AM);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("支付密码不能为空。");
                });
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private void InitializeComponent()
        {
            this.LoadFromXaml(typeof(AgentOrderPage));
            img_Close = this.FindByName<Xamarin.Forms.Image>("img_Close");
            img_Agentimg = this.FindByName<Xamarin.Forms.Image>("img_Agentimg");
            lbl_ShopName = this.FindByName<Xamarin.Forms.Label>("lbl_ShopName");
            lbl_ShopData = this.FindByName<Xamarin.Forms.Label>("lbl_ShopData");
            lbl_ShopPrice = this.FindByName<Xamarin.Forms.Label>("lbl_ShopPrice");
            Stack_Alipay = this.FindByName<Xamarin.Forms.StackLayout>("Stack_Alipay");
            img_Alipay = this.FindByName<Xamarin.Forms.Image>("img_Alipay");
            Stack_Wechat = this.FindByName<Xamarin.Forms.StackLayout>("Stack_Wechat");
            img_Wechat = this.FindByName<Xamarin.Forms.Image>("img_Wechat");
            Stack_Ycalipy = this.FindByName<Xamarin.Forms.StackLayout>("Stack_Ycalipy");
            img_Ycalipy = this.FindByName<Xamarin.Forms.Image>("img_Ycalipy");
            Grid_Submit = this.FindByName<Xamarin.Forms.Grid>("Grid_Submit");
            Stack_Blank = this.FindByName<Xamarin.Forms.StackLayout>("Stack_Blank");
            Stack_YcAlipay = this.FindByName<Xamarin.Forms.StackLayout>("Stack_YcAlipay");
            lbl_colse = this.FindByName<Xamarin.Forms.Label>("lbl_colse");
            ety_Pwd = this.FindByName<com.norvirex.mall.Controls.MyEntry>("ety_Pwd");
            lbl_ForgotPassword = this.FindByName<Xamarin.Forms.Label>("lbl_ForgotPassword");
        }
    }
}
