/*
 * Shows a no-network message whose wording and exit button depend on the platform, checked each
 * time the page appears.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views
{
    public partial class ErrorPage : ContentPage
    {
        public ErrorPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            btnExit.Clicked += BtnExit_Clicked;
        }
        protected override void OnAppearing()
        {
            // On iOS the message asks the user to quit the app themselves and the exit button is
            // hidden. Other platforms get a shorter message and a visible button.
            if (Device.OS == TargetPlatform.iOS)
            {
                lbl_text.Text = "无网络连接，请退出程序检查网络后重试...";
                lbl_text.FontSize = Controls.Style.FontSize;
                btnExit.IsVisible = false;
            }
            else
            {
                lbl_text.Text = "无网络连接，请检查网络...";
                lbl_text.FontSize = Controls.Style.FontSize;
                btnExit.IsVisible = true;
            }
        }

        private void BtnExit_Clicked(object sender, EventArgs e)
        {
            // Only Android acts here: the app is closed through the iDroidMethod implementation
            // resolved from DependencyService.
            if (Device.OS == TargetPlatform.Android)
            {
                Services.iDroidMethod _DroidMethod;
                _DroidMethod = DependencyService.Get<Services.iDroidMethod>();
                _DroidMethod.CloseApp();
            }
        }

    }
}
