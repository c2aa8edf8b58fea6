/*
 * Shows the group QR code image on a page with no navigation bar. The image address is built from
 * the app's base address, and the image is sized and reloaded each time the page appears. Tapping
 * the close image closes the page.
 */
using com.norvirex.mall.Helpers;
using System;
using Xamarin.Forms;

namespace com.norvirex.mall.Views.Home
{
    /// <summary>
    /// 微信群：群二维码图片
    /// </summary>
    public partial class WeChatGroupPage : ContentPage
    {
        TapGestureRecognizer tgr = new TapGestureRecognizer();

        public WeChatGroupPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The height follows the screen width on every appearance, so the image area scales
            // with the device.
            img_Group.HeightRequest = App.ScreenWidth;
            img_Group.Source = Common.appPay + "ImgUpload/wechatgroup.jpg";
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
