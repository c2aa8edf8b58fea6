/*
 * Shows a full-screen image with a button that opens the agent order page for a logged-in user, or
 * the login page otherwise; tapping the close image closes this page.
 */
using System;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.MainView
{
    public partial class NoAgentPage : ContentPage
    {
        public NoAgentPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Dividing by 0.17 makes the height about 5.9 times the screen width, so a width of
            // 360 gives about 2118.
            Img_Sperad.HeightRequest = App.ScreenWidth / 0.17;
            Img_Sperad.Source = Common.appPay + "ImgUpload/daili.jpg";
        }

        private void Btn_Sperad_clicked(object senders, EventArgs e)
        {
            if (LoginClass.IsLogin)
            {
                ViewHelper.OpenPage(new OrderDetail.AgentOrderPage(), false, false);
            }
            else
            {
                // Passing this page as JumpPage gives the login page a reference back to it.
                ViewHelper.OpenPage(new LoginPage() { JumpPage = this }, false, false);
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so tgr already exists when the
        /// constructor attaches it.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        private void Tgr_Tapped(object sender, EventArgs e)
        {
            // Only taps from the close image close the page.
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
        }
    }
}
