/*
 * Shows a page with its navigation bar hidden and a close image that pops the page through
 * ViewHelper when tapped.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Helpers;

namespace com.norvirex.mall.Views
{
    public partial class AgreementPage : ContentPage
    {
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        public AgreementPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

        }

        private void Tgr_Tapped(object sender, EventArgs e)
        {
            // The sender is the tapped view; tgr is attached only to img_Close, so this check
            // passes for every tap it reports.
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
        }
    }
}
