/*
 * A static page with no data loading: it hides the navigation bar, and tapping img_Close closes
 * it.
 */
using com.norvirex.mall.Helpers;
using System;
using Xamarin.Forms;

namespace com.norvirex.mall.Views.PersonalCenter.DistributionManage
{
    /// <summary>
    /// 申请分销（只由没有调用方的 PersonalPage.Btn_Distribution_Clicked 打开）
    /// </summary>
    public partial class NoDistributionPage : ContentPage
    {
        /// <summary>
        /// The recognizer is attached only to img_Close, so that check in Tgr_Tapped always passes.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();

        public NoDistributionPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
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
