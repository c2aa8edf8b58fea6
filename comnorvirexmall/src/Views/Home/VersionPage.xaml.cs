/*
 * Shows the app's version number on a page with no navigation bar. The version string comes from
 * the platform through the dependency service and is read once, when the page is built. Tapping
 * the close image closes the page.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Services;
using System;
using Xamarin.Forms;

namespace com.norvirex.mall.Views.Home
{
    /// <summary>
    /// 关于我们：应用的版本号来自平台
    /// </summary>
    public partial class VersionPage : ContentPage
    {
        TapGestureRecognizer tgr = new TapGestureRecognizer();

        public VersionPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
            // The text is filled only in the constructor, so it is not read again when the page
            // reappears.
            lbl_Version.Text = "版本号：" + DependencyService.Get<iGetVersion>().GetVersionData();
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
