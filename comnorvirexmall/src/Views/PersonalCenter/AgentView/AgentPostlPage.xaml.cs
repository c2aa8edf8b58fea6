/*
 * Runs a withdrawal form for the logged-in member, paying out either to an Alipay account or
 * through a WeChat QR code image. OnAppearing calls LoadAccountData, which fills the balance
 * label, the Alipay fields and the saved QR image from the server. One shared tap recognizer sends
 * every tap to Tgr_Tapped, which branches on the sender. On submit the amount is checked, and then
 * a form post is sent. A newly picked QR image is first uploaded as base64 JSON, and the returned
 * path goes into the form post. The PostState flag blocks a second submit until a check fails or a
 * request callback resets it.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.Pay;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace com.norvirex.mall.Views.PersonalCenter.AgentView
{
    public partial class AgentPostlPage : ContentPage
    {
        /// <summary>
        /// A single recognizer is attached to all seven tappable controls, so Tgr_Tapped must
        /// compare the sender against each control to know what was tapped.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        iHUD ihud = DependencyService.Get<iHUD>(DependencyFetchTarget.GlobalInstance);
        iReduceImage ReduceImage = DependencyService.Get<iReduceImage>(DependencyFetchTarget.GlobalInstance);
        /// <summary>
        /// Alipay starts selected; tapping either stack sets one of these flags true and the other
        /// false.
        /// </summary>
        bool Alipay = true;
        bool WeChat;
        /// <summary>
        /// Becomes true only when the image control first reads the picked photo's stream, and it
        /// picks the upload-then-submit path over the saved-URL path.
        /// </summary>
        bool isimage = false;
        string imgurl = string.Empty;
        /// <summary>
        /// Base64 of the resized picked photo; while it is non-empty, LoadAccountData leaves the
        /// preview and imgurl alone.
        /// </summary>
        string imgByte = string.Empty;
        /// <summary>
        /// True while a submit may start. It is cleared when a submit begins and set back on each
        /// failed check and inside every request callback.
        /// </summary>
        bool PostState = true;
        public AgentPostlPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
            Stack_Alipay.GestureRecognizers.Add(tgr);
            Stack_WeChat.GestureRecognizers.Add(tgr);
            Grid_Submit.GestureRecognizers.Add(tgr);
            lbl_postimg.GestureRecognizers.Add(tgr);
            lbl_postExplain.GestureRecognizers.Add(tgr);
            img_closicon.GestureRecognizers.Add(tgr);
        }

        async void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close)) { ViewHelper.ClosePage(); }
            if (sender.Equals(Stack_Alipay)) { img_Alipay.Source = "icon_Check.png"; img_WeChat.Source = "icon_CarNoCheck.png"; Stack_AlipayUpdata.IsVisible = true; Stack_WeChatUpdata.IsVisible = false; Alipay = true; WeChat = false; }
            if (sender.Equals(Stack_WeChat)) { img_Alipay.Source = "icon_CarNoCheck.png"; img_WeChat.Source = "icon_Check.png"; Stack_AlipayUpdata.IsVisible = false; Stack_WeChatUpdata.IsVisible = true; Alipay = false; WeChat = true; }
            // PostState is cleared before any check, so every early return below has to set it
            // back or the button stays blocked.
            if (sender.Equals(Grid_Submit) && PostState)
            {
                PostState = false;
                string tx_Number = ety_Number.Text;
                if (!string.IsNullOrWhiteSpace(tx_Number))
                {
                    // The balance text comes from LoadAccountData writing lbl_sum.
                    double keTixianMoney = Convert.ToDouble(lbl_sum.Text);
                    // && binds tighter than ||. Input is rejected if it does not parse, or if it
                    // fails the integer pattern and rounds to a positive int. For example, "15.5"
                    // parses, fails the pattern, and Convert.ToInt32 rounds it to 16, so it is
                    // rejected. "-5" matches the pattern, passes here and is caught by the minimum
                    // check.
                    if (!double.TryParse(tx_Number, out double tixianMoney) || !Regex.IsMatch(tx_Number, "^-?[1-9]\\d*$|^0$") && Convert.ToInt32(tixianMoney) > 0)
                    {
                        Device.BeginInvokeOnMainThread(() => {  ihud.Show_Toast("请输入正确的金额");  });
                        PostState = true;
                        return;
                    }
                    // Both sides are rounded to int with banker's rounding before comparing. A
                    // balance of 99.6 counts as 100, so entering 100 passes.
                    if (Convert.ToInt32(tixianMoney) > Convert.ToInt32(keTixianMoney))
                    {
                        Device.BeginInvokeOnMainThread(() => { ihud.Show_Toast("对不起，您输入的金额超出可提现金额");PostState = true; });
                        PostState = true;
                        return;
                    }
                    if (Convert.ToInt32(tixianMoney) < 10)
                    {
                        Device.BeginInvokeOnMainThread(() => { ihud.Show_Toast("对不起，提现金额不能低于10元");PostState = true; });
                        PostState = true;
                        return;
                    }
                    // For example, 25 gives remainder 5 and is rejected, while 30 passes.
                    if (Convert.ToInt32(tixianMoney) % 10 != 0)
                    {
                        Device.BeginInvokeOnMainThread(() => { ihud.Show_Toast("对不起你的提现金额只能是10的整数倍");PostState = true; });
                        PostState = true;
                        return;
                    }
                    if (Alipay)
                    {
                        if (!string.IsNullOrWhiteSpace(ety_AlipayName.Text) && !string.IsNullOrWhiteSpace(ety_AlipayNumber.Text))
                        {
                            AsyncMsg async_1 = new AsyncMsg();
                            string url_1 = Common.appDomain + "yongjingtixiantoalipay/";
                            // The amount is sent as the raw typed text. The account and name are
                            // URL-escaped, while the member id is not.
                            string postData_1 = "MemloginId=" + LoginClass.Login_MemLoginID + "&WithdrawPrice=" + ety_Number.Text + "&AliPayAccount=" + Uri.EscapeDataString(ety_AlipayNumber.Text) + "&OwnerName=" + Uri.EscapeDataString(ety_AlipayName.Text);
                            async_1.Completion += (Object Result, string ee) =>
                            {
                                // Success is judged only by the response text containing "200"
                                // somewhere.
                                if (Result.ToString().Contains("200"))
                                {
                                    Device.BeginInvokeOnMainThread(() => { ihud.Show_Toast("提交成功，请等待提现成功"); ViewHelper.ClosePage();PostState = true; });
                                }
                                else
                                {
                                    Device.BeginInvokeOnMainThread(() => { ihud.Show_Toast("提交失败，请稍候重试");PostState = true; });
                                }
                            };
                            NetHelper.Post_FormData(url_1, postData_1, async_1);
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() => { ihud.Show_Toast("支付宝的账号和姓名不能为空");PostState = true; });
                        }
                    }
                    else if (WeChat)
                    {
                        // A freshly picked photo takes two requests: the image upload, then the
                        // withdrawal post that carries the path the server returned.
                        if (isimage)
                        {
                            AsyncMsg async_2 = new AsyncMsg();
                            string url_2 = Common.appDomain + "ProductComment/WiXinQRcodeImgSave/";
                            async_2.Completion += (Object Result, string ee) =>
                            {
                                // Any response text containing "error" stops the chain before the
                                // withdrawal post is sent.
                                if (Result.ToString().Contains("error")) { Device.BeginInvokeOnMainThread(() => { ihud.Show_Toast("上传失败");PostState = true; }); return; }
                                var jObj = NetHelper.LoadTryTwo(Result.ToString());
                                string ImgPath = jObj["ImgPath"].ToString();
                                AsyncMsg async_3 = new AsyncMsg();
                                string url_3 = Common.appDomain + "yongjingtixiantoweixin/";
                                string postData_3 = "MemloginId=" + LoginClass.Login_MemLoginID + "&WithdrawPrice=" + ety_Number.Text + "&WeiXinQcrd=" + ImgPath;
                                async_3.Completion += (Object tage, string ee1) =>
                                {
                                    if (tage.ToString().Contains("200"))
                                    {
                                        Device.BeginInvokeOnMainThread(() => { ihud.Show_Toast("提交成功，请等待提现成功"); ViewHelper.ClosePage();PostState = true; });
                                    }
                                    else
                                    {
                                        Device.BeginInvokeOnMainThread(() => { ihud.Show_Toast("提交失败，请稍候重试");PostState = true; });
                                    }
                                };
                                NetHelper.Post_FormData(url_3, postData_3, async_3);
                            };
                            // The JSON body is built by string concatenation around imgByte, whose
                            // '+' characters were already turned into "%2B".
                            NetHelper.Post_Data(url_2, "{\"content\":\"" + imgByte + "\"}", async_2);

                        }
                        else if (!string.IsNullOrEmpty(imgurl))
                        {
                            AsyncMsg async_2 = new AsyncMsg();
                            string url_2 = Common.appDomain + "yongjingtixiantoweixin/";
                            string postData_2 = "MemloginId=" + LoginClass.Login_MemLoginID + "&WithdrawPrice=" + ety_Number.Text + "&WeiXinQcrd=" + imgurl;
                            async_2.Completion += (Object tage, string ee1) =>
                            {
                                if (tage.ToString().Contains("200"))
                                {
                                    Device.BeginInvokeOnMainThread(() => { ihud.Show_Toast("提交成功，请等待提现成功"); ViewHelper.ClosePage(); PostState = true; });
                                }
                                else
                                {
                                    Device.BeginInvokeOnMainThread(() => { ihud.Show_Toast("提交失败，请稍候重试"); PostState = true; });
                                }
                            };
                            NetHelper.Post_FormData(url_2, postData_2, async_2);
                        }
                        else { Device.BeginInvokeOnMainThread(() => { Device.BeginInvokeOnMainThread(() => { ihud.Show_Toast("请上传图片");PostState = true; }); }); }
                    }
                }
                else { Device.BeginInvokeOnMainThread(() => { ihud.Show_Toast("请输入正确的金额"); }); PostState = true; }

            }
            else if (sender.Equals(Grid_Submit)) { Device.BeginInvokeOnMainThread(() => { ihud.Show_Toast("请勿重新提交"); }); }
            if (sender.Equals(lbl_postimg))
            {
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await DisplayAlert("Photos Not Supported", ":( Permission not granted to photos.", "OK");
                    return;
                }
                // PickPhotoAsync returns null when the user cancels, and the page is then left
                // unchanged.
                var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions { PhotoSize = PhotoSize.Medium, });
                if (file == null)
                    return;
                Stream stream = file.GetStream();
                // StreamToBytes rewinds the stream afterwards, so the same stream can still feed
                // the preview below from its start.
                byte[] imageByte = StreamToBytes(stream);
                // The resized bytes, not the original photo, are what gets base64-encoded and
                // uploaded.
                byte[] rImage = ReduceImage.ResizeImage(imageByte, 400, 600);

                imgByte = ByteToBase64String(rImage);
                // The factory runs when the image control loads the source, so isimage turns true
                // at that point rather than at pick time.
                img_Camera.Source = ImageSource.FromStream(() =>
                {
                    isimage = true;

                    file.Dispose();
                    return stream;
                });

            }
            if (sender.Equals(lbl_postExplain))
            {
                // Opens PayPage in its "Explain" mode on a help page under Common.wfxDomain.
                ViewHelper.OpenPage(new PayPage { Type = "Explain", url = Common.wfxDomain + "uploadIntroduction.html" }, false, false);
            }
            if (sender.Equals(img_closicon))
            {
                Device.BeginInvokeOnMainThread(() => { ety_Number.Text = ""; });
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The label only carries size values for bindings. For a screen width of 400 it gives
            // a height of 200, a width of 280 and a minimum height of 60.
            Label _LayoutLabel = new Label { HeightRequest = App.ScreenWidth * 0.5, WidthRequest = App.ScreenWidth * 0.7, MinimumHeightRequest = App.ScreenWidth * 0.15 };
            BindingContext = _LayoutLabel;
            // This runs on every appearance, so the form is refreshed from the server each time
            // the page is shown.
            LoadAccountData();
        }
        void LoadAccountData()
        {
            AsyncMsg async = new AsyncMsg();
            string url = Common.appDomain + "membertixianaccount/?memloginid=" + LoginClass.Login_MemLoginID;
            async.Completion += (Object Result, string ee) =>
            {
                var jObj = NetHelper.LoadTryTwo(Result.ToString());
                // An error is reported only when the parsed object is empty and the raw text also
                // contains "error". Otherwise the fields below are read from Data.
                if (string.IsNullOrEmpty(jObj.ToString()) && Result.ToString().Contains("error"))
                {
                    Device.BeginInvokeOnMainThread(() => { ihud.Show_Toast("提现的账户有误"); });
                    return;
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    lbl_sum.Text = jObj["Data"]["KeTIxianMoney"].ToString();
                    ety_AlipayName.Text = jObj["Data"]["RealName"].ToString();
                    // The Alipay name and account are overwritten with the server values on every
                    // load.
                    ety_AlipayNumber.Text = jObj["Data"]["AliPayAccount"].ToString();
                    // The amount field is prefilled with the full withdrawable balance, unless an
                    // amount is already typed; the saved QR code is shown unless one was picked.
                    if (string.IsNullOrEmpty(ety_Number.Text)) { ety_Number.Text = jObj["Data"]["KeTIxianMoney"].ToString(); }
                    // A picked photo (non-empty imgByte) keeps both its preview and the upload
                    // path instead of the saved QR URL.
                    if (string.IsNullOrEmpty(imgByte)) { img_Camera.Source = jObj["Data"]["WeiXinQcrd"].ToString(); }
                    if (string.IsNullOrEmpty(imgByte))
                    {
                        imgurl = jObj["Data"]["WeiXinQcrd"].ToString();
                    }
                });
            };
            NetHelper.GetStringByUrl(url, async);
        }
        /// <summary>
        /// Reads the whole stream in one Read call sized by stream.Length, then seeks back to 0.
        /// The stream must support Length and Seek.
        /// </summary>
        public byte[] StreamToBytes(Stream stream)
        {
            byte[] bytes = new byte[stream.Length];
            stream.Read(bytes, 0, bytes.Length);
            stream.Seek(0, SeekOrigin.Begin);
            return bytes;
        }
        /// <summary>
        /// Only '+' is replaced; '/' and '=' stay. For example, bytes FB FF encode to "+/8=" and
        /// come back as "%2B/8=".
        /// </summary>
        public string ByteToBase64String(byte[] Array)
        {
            return Convert.ToBase64String(Array).Replace("+", "%2B");
        }
    }
}
