/*
 * Shows the free-item poster in one of two modes, chosen by the caller through public fields set
 * before the page is shown. When the page appears it fills the poster, the name and a share link
 * built from the logged-in member's ID and the product. In share mode, the share button sends that
 * link to WeChat chat. In "success" mode, the link and the button are hidden.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using System;
using Xamarin.Forms;

namespace com.norvirex.mall.Views.ImagePage
{
    /// <summary>
    /// 免费拿海报：type "Free" 时是分享给好友求助力的海报，"success" 时是领取成功
    /// </summary>
    public partial class FreeimagePage : ContentPage
    {
        TapGestureRecognizer tgr = new TapGestureRecognizer();

        /// <summary>
        /// The caller sets these four fields before the page appears, because OnAppearing reads
        /// them and only then builds the link.
        /// </summary>
        public string GuidData = string.Empty;
        public string imgData = string.Empty;
        public string imgurl = string.Empty;
        public string type = string.Empty;

        /// <summary>
        /// 好友打开的助力链接：带上会员的推广码与商品
        /// </summary>
        string shareUrl;

        public FreeimagePage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
            btn_Share.Clicked += Btn_Share_Clicked;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            img_Poster.HeightRequest = App.ScreenWidth * 0.8;
            img_Poster.Source = imgurl;
            lbl_Name.Text = imgData;
            // The link is rebuilt on each appearance, so it always carries the member ID that is
            // logged in at that moment.
            shareUrl = Common.wfxDomain + "Spread/register.html?code=" + LoginClass.Login_MemLoginID + "&productguid=" + GuidData;
            // Only the exact string "success" selects the success mode; any other value, empty
            // included, shows the share poster.
            if (type == "success")
            {
                lbl_Title.Text = "领取成功";
                lbl_Tip.Text = "恭喜您，领取成功！我们会尽快为您发货";
                lbl_Url.IsVisible = false;
                btn_Share.IsVisible = false;
            }
            else
            {
                lbl_Title.Text = "分享海报";
                lbl_Tip.Text = "分享给好友，好友下载注册即为您助力";
                lbl_Url.Text = shareUrl;
            }
        }

        private void Btn_Share_Clicked(object sender, EventArgs e)
        {
            // shareUrl is set only in OnAppearing, so sharing depends on the page having appeared.
            // The poster image address is passed as the share thumbnail.
            DependencyService.Get<iWX>().shareWebPage(shareUrl, "免费拿：" + imgData, "帮我助力，一起免费拿", "Chat", imgurl);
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
