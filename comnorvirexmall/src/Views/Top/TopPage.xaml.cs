/*
 * Shows a scrollable list of featured products: a fixed header image, then one tappable card for
 * each item the product/JianHuoProduct endpoint returns. The first appearance calls LoadData,
 * which adds the header at once and then requests the list. The reply is parsed and turned into
 * cards on the main thread. Tapping a card opens ProductDetailsPage for the product whose guid the
 * card keeps in its ClassId.
 */
using System;
using System.Collections.Generic;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.Top
{
    public partial class TopPage : ContentPage
    {
        public TopPage()
        {
            InitializeComponent();

            // The navigation bar is hidden, so the tap on img_Close wired below is the page's way
            // back.
            NavigationPage.SetHasNavigationBar(this, false);

            TapGestureRecognizer tgr = new TapGestureRecognizer();
            tgr.Tapped += Close;
            img_Close.GestureRecognizers.Add(tgr);

        }

        private void Close(object sender, EventArgs e)
        {
            ViewHelper.ClosePage();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // LoadData adds the header image at once, so the count is non-zero after the first
            // call; returning from a product page therefore does not append a second copy of the
            // list.
            if (Stack_Content.Children.Count == 0)
                LoadData();
            
            
        }
        public void LoadData()
         {
            // Heights follow the screen width: with a width of 360 the header is 180 tall and each
            // product image below is 324.
            Stack_Content.Children.Add(new Image { Source = "http://www.shop.example/ImgUpload/AppImg/header.jpg", HeightRequest = App.ScreenWidth * 0.5, HorizontalOptions = LayoutOptions.FillAndExpand });
            string RoadString = Common.appDomain + "product/JianHuoProduct";
            AsyncMsg nm = new AsyncMsg();
            nm.Completion += (obj, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {

                    // The reply is parsed inside the main-thread callback, and the cards are built
                    // from the list under its Data key.
                    List<ActiveProduct> geshi = NetHelper.LoadTry<ActiveProduct>(obj, "Data");
                    if (geshi.Count > 0)
                    {
                        for (int i = 0; i < geshi.Count; i++)
                        {
                            StackLayout sl = new StackLayout
                            {
                                Spacing = 3,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                ClassId = geshi[i].ProductGuid,
                                Padding = new Thickness(5, 10, 5, 0),
                                BackgroundColor = Color.White
                            };
                            Image temp = new Image { Source = "http://" + geshi[i].Oimg, HeightRequest = App.ScreenWidth * 0.9, Aspect = Aspect.Fill };
                            Label label = new Label { Text = geshi[i].Title, TextColor = Color.Black, FontSize = Controls.Style.FontSize, FontAttributes = FontAttributes.Bold };
                            Label label1 = new Label { Text = geshi[i].ActiveDetail, TextColor = Color.Black, FontSize = Controls.Style.FourFontSize };
                            sl.Children.Add(temp);
                            sl.Children.Add(label);
                            sl.Children.Add(label1);
                            var tgr = new TapGestureRecognizer();
                            sl.GestureRecognizers.Add(tgr);
                            tgr.Tapped += (object sender, EventArgs e) =>
                            {
                                // The guid is read back from the tapped card's ClassId instead of
                                // capturing geshi[i]; a lambda capturing i would see its final
                                // value, geshi.Count, at tap time.
                                string id = ((StackLayout)sender).ClassId;
                                ViewHelper.OpenPage(new Category.ProductDetailsPage { ProductGuid = id });
                            };
                            Stack_Content.Children.Add(sl);
                        }
                    }
                    else
                    {
                        Label Prompt = new Label { Text = "抱歉，没有尖货商品。。。。。。", HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, FontSize = Controls.Style.PromptFontSize,BackgroundColor=Color.White, TextColor = Color.Red };
                        Stack_Content.Children.Add(Prompt);
                    }
                });
            };
            NetHelper.GetStringByUrl(RoadString, nm);
        }
    }
}
