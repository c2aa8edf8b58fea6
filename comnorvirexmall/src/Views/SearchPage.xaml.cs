using System;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Views.Category;
using Xamarin.Forms;

namespace com.norvirex.mall.Views
{
    using System.CodeDom.Compiler;
    using Xamarin.Forms.Xaml;

    [XamlFilePath("Views\\SearchPage.xaml")]
    public class SearchPage : ContentPage
    {
        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Xamarin.Forms.Image img_Close;
        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Xamarin.Forms.Label lbl_Title;
        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Xamarin.Forms.SearchBar sear;

        TapGestureRecognizer tgr = new TapGestureRecognizer();

        public SearchPage()
        {
            this.InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;
            this.img_Close.GestureRecognizers.Add(tgr);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private void Sear_clicked(object sender, EventArgs e)
        {
            string onText = sear.Text.ToString();
            ViewHelper.OpenPage(new CategoryListPage() { PageSource = "S", SearchName = onText }, false, false);
        }

        private void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
        }

        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private void InitializeComponent()
        {
            this.LoadFromXaml(typeof(SearchPage));
            img_Close = this.FindByName<Xamarin.Forms.Image>("img_Close");
            lbl_Title = this.FindByName<Xamarin.Forms.Label>("lbl_Title");
            sear = this.FindByName<Xamarin.Forms.SearchBar>("sear");
        }
    }
}
