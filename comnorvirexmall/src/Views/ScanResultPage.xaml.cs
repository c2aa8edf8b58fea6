using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace com.norvirex.mall.Views
{
    using System.CodeDom.Compiler;
    using Xamarin.Forms.Xaml;

    [XamlFilePath("Views\\ScanResultPage.xaml")]
    public class ScanResultPage : ContentPage
    {
        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Xamarin.Forms.Image img_Close;
        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Xamarin.Forms.Label lbl_Title;
        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Xamarin.Forms.WebView Web_ScanUrl;
        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Xamarin.Forms.StackLayout Stack_ScannResult;
        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private Xamarin.Forms.Label lbl_ScannResult;

        public string Result = string.Empty;

        TapGestureRecognizer tap = new TapGestureRecognizer();

        public ScanResultPage()
        {
            this.InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            tap.Tapped += Tap_Tapped;
            this.img_Close.GestureRecognizers.Add(tap);

            Web_ScanUrl.Navigated += Web_ScanUrl_Navigated;
        }

        private void Web_ScanUrl_Navigated(object sender, WebNavigatedEventArgs e)
        {
            var uri = e.Url;
        }

        private void Tap_Tapped(object sender, EventArgs e)
        {
            Helpers.ViewHelper.ClosePage();
        }

        protected override void OnAppearing()
        {
            this.lbl_Title.Text = "扫描结果";

            string strRegex = @"^http(s)?://([\w-]+\.)+[\w-]+(/[\w- ./?%&=]*)?$";
            if (Regex.IsMatch(Result, strRegex))
            {
                Stack_ScannResult.IsVisible = false;
                Web_ScanUrl.Source = Result;
            }
            else
            {
                Web_ScanUrl.IsVisible = false;
                Stack_ScannResult.IsVisible = true;
                lbl_ScannResult.Text = "已扫描的内容是：" + Result;//显示扫描的结果
            }
        }

        [GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private void InitializeComponent()
        {
            this.LoadFromXaml(typeof(ScanResultPage));
            img_Close = this.FindByName<Xamarin.Forms.Image>("img_Close");
            lbl_Title = this.FindByName<Xamarin.Forms.Label>("lbl_Title");
            Web_ScanUrl = this.FindByName<Xamarin.Forms.WebView>("Web_ScanUrl");
            Stack_ScannResult = this.FindByName<Xamarin.Forms.StackLayout>("Stack_ScannResult");
            lbl_ScannResult = this.FindByName<Xamarin.Forms.Label>("lbl_ScannResult");
        }

    }
}
