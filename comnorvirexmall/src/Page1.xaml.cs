/*
 * A full-screen page with no navigation bar that shows the text of Settings.Log and closes through
 * ViewHelper when the close image is tapped.
 */
using com.norvirex.mall.Helpers;
using System;
using Xamarin.Forms;

namespace com.norvirex.mall
{
    public partial class Page1 : ContentPage
    {
        TapGestureRecognizer tgr = new TapGestureRecognizer();

        public Page1()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);


            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Set here rather than in the constructor, so the text is reloaded every time the page
            // appears.
            lbl_content.Text = Settings.Log;
        }


        private void Tgr_Tapped(object sender, EventArgs e)
        {
            // Only img_Close has this recognizer, so this check always matches when the handler
            // runs.
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
        }
    }
}
