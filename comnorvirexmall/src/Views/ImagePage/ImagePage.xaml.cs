/*
 * Fetches a list of ad entries from the server the first time the page appears and shows them as a
 * vertical list of tappable image-and-caption stacks, with a close image and a five-button footer.
 * OnAppearing calls ImageDate once, guarded by Stype, and ImageDate builds the request URL from
 * Common.appDomain and the type property. The AsyncMsg completion callback parses the "ImageList"
 * entries and builds one stack per entry. Each stack carries its ADimg as BindingContext and
 * shares the one tap recognizer, whose static handler Tap_Tapped reads that context to choose the
 * page to open. The footer buttons share a second recognizer, and Tgr_Tapped tells them apart by
 * the sender.
 */
namespace com.norvirex.mall.Views.ImagePage
{
    using System;
    using System.Collections.Generic;
    using Xamarin.Forms;
    using com.norvirex.mall.Controls;
    using com.norvirex.mall.Helpers;
    using com.norvirex.mall.Models;
    using com.norvirex.mall.Views.Category;

    public partial class ImagePage : ContentPage
    {

        /// <summary>
        /// Attached only to img_Close in the constructor.
        /// </summary>
        private TapGestureRecognizer tgr_lmge = new TapGestureRecognizer();
        /// <summary>
        /// Attached to every entry stack built in ImageDate. One instance serves all entries
        /// because Tap_Tapped reads the ADimg from whichever element was tapped.
        /// </summary>
        private TapGestureRecognizer tap = new TapGestureRecognizer();
        /// <summary>
        /// Shared by all five footer buttons, so Tgr_Tapped must compare the sender to find out
        /// which button was tapped.
        /// </summary>
        private TapGestureRecognizer tgr = new TapGestureRecognizer();

        /// <summary>
        /// Sent as the last URL segment in ImageDate. The value "2" also switches the title in
        /// OnAppearing.
        /// </summary>
        public string type { get; set; }

        /// <summary>
        /// True until the first OnAppearing has started the load. OnAppearing runs again whenever
        /// the page is shown, and without this flag each visit would append another copy of the
        /// list to stack_image.
        /// </summary>
        private bool Stype = true;

        public ImagePage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            img_Close.GestureRecognizers.Add(this.tgr_lmge);
            this.tgr_lmge.Tapped += Tgr_lmge_Tapped;

            // Only the handler is wired here. The recognizer is added to entry stacks later, in
            // ImageDate.
            this.tap.Tapped += Tap_Tapped;

            this.tgr.Tapped += this.Tgr_Tapped;

            this.btn_Footer_home.GestureRecognizers.Add(this.tgr);
            this.btn_Footer_tip.GestureRecognizers.Add(this.tgr);
            this.btn_Footer_cate.GestureRecognizers.Add(this.tgr);
            this.btn_Footer_cart.GestureRecognizers.Add(this.tgr);
            this.btn_Footer_center.GestureRecognizers.Add(this.tgr);
        }

        /// <summary>
        /// Checks the fields in a fixed order, and the first non-blank one decides the page: key
        /// opens a search list, url opens a web page, productguid opens product details, shopid
        /// opens an agent list ("WH"), code opens an agent list ("GPS"), and oid opens a category
        /// list ("O"). For example, an entry with both url and productguid opens the web page. If
        /// every field is blank, nothing opens.
        /// </summary>
        internal static void Tap_Tapped(object sender, EventArgs e)
        {
            ADimg data;
            // The sender can be a tapped Image or a StackLayout. Both expose the ADimg, because an
            // Image placed inside an entry stack inherits the stack's BindingContext.
            if (!(sender is Xamarin.Forms.Image))
            {
                var result = sender as StackLayout;
                data = result.BindingContext as ADimg;
            }
            else
            {
                var result = sender as Xamarin.Forms.Image;
                data = result.BindingContext as ADimg;
            }
            string oid = data.oid;
            string detail = data.detail;
            string code = data.code;
            string shopid = data.shopid;
            string productguid = data.productguid;
            string type = data.type;
            string url = data.url;
            string key = data.key;
            string bewrite = data.bewrite;
            if(!string.IsNullOrWhiteSpace(key))
            {
                ViewHelper.OpenPage(new Views.Category.CategoryListPage() { PageSource = "S", SearchName = key }, false, false);
            }
            else if(!string.IsNullOrWhiteSpace(url))
            {
                ViewHelper.OpenPage(new Views.ActivityPage() { WebSource = url }, false, false);
            }
            else if (!string.IsNullOrWhiteSpace(productguid))
            {
                ViewHelper.OpenPage(new Views.Category.ProductDetailsPage() { ProductGuid = productguid }, false, false);
            }
            else if (!string.IsNullOrWhiteSpace(shopid))
            {
                ViewHelper.OpenPage(new Views.Category.AgentListPage() { LevelCode = shopid, PageSource = "WH", bewrite = bewrite }, false, false);
            }
            else if (!string.IsNullOrWhiteSpace(code))
            {
                    ViewHelper.OpenPage(new Views.Category.AgentListPage() { LevelCode = code, PageSource = "GPS", bewrite = bewrite },
                        false, false);
            }
            else if (!string.IsNullOrWhiteSpace(oid))
            {
                var Next = new Views.Category.CategoryListPage();
                // A null or whitespace-only detail is passed on as an empty string.
                if (!string.IsNullOrWhiteSpace(detail))
                {
                    Next.Odetail = detail;
                }
                else
                {
                    Next.Odetail = "";
                }
                Next.Ooid = oid;
                Next.PageSource = "O";
                ViewHelper.OpenPage(Next, false, false);
            }
        }

        /// <summary>
        /// Closes the current page through ViewHelper when the close image is tapped.
        /// </summary>
        private void Tgr_lmge_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (this.Stype)
            {
                // Only type "2" replaces the title text. Other values keep the title set in the
                // page markup.
                if (this.type.Equals("2"))
                {
                    Device.BeginInvokeOnMainThread(() => this.lbl_Title.Text = "网红汇");
                }

                ImageDate(this.type);
                this.Stype = false;
            }
        }

        public void ImageDate(string type)
        {
            var Msg = new AsyncMsg();
            // For type "2", the request goes to Common.appDomain followed by "ShopGGlist/2".
            string url = Common.appDomain + "ShopGGlist/" + type;

            // Runs when GetStringByUrl completes. Controls are built here, and each change to the
            // visible tree is posted through BeginInvokeOnMainThread.
            Msg.Completion += delegate (object Result, string ee)
            {
                var AdList = NetHelper.LoadTry<ADimg>(Result, "ImageList");
                if (AdList.Count > 0)
                {
                    // Holds all entry stacks with 10 units between them. It is added to
                    // stack_image once, after the loop.
                    var Stack_Centent = new StackLayout()
                    {
                        Spacing = 10d,
                    };
                    for (int i = 0; i < AdList.Count; i++)
                    {
                        var Stack = new StackLayout()
                        {
                            Spacing = 3d,
                            BindingContext = AdList[i],
                        };
                        var image = new Xamarin.Forms.Image()
                        {
                            Source = AdList[i].Value,
                            Aspect = Aspect.AspectFill,
                        };
                        Label lbl = new Label
                        {
                            Text = AdList[i].bewrite,
                            TextColor = Color.FromHex("#363636"),
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                        };
                        // The first entry gets a taller image and keeps its caption visible. Later
                        // entries get a shorter image with the caption hidden. For a screen width
                        // of 400, the heights are 188 and 156.
                        if (i.Equals(0))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                image.HeightRequest = App.ScreenWidth * .47;
                            });

                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                lbl.IsVisible = false;
                                image.HeightRequest = App.ScreenWidth * .39;
                            });
                        }
                        // Every entry stack gets the same shared recognizer, so a tap anywhere on
                        // an entry reaches Tap_Tapped.
                        Stack.GestureRecognizers.Add(tap);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Stack.Children.Add(image);
                            Stack.Children.Add(lbl);
                            Stack_Centent.Children.Add(Stack);
                        });
                    }

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.stack_image.Children.Add(Stack_Centent);
                    });

                }
                else
                {
                    // When the list is empty, a single red placeholder label is shown instead of
                    // entries.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Label lbl = new Label
                        {
                            Text = "暂时没有数据哦。。。",
                            TextColor = Color.Red,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                        };
                        this.stack_image.Children.Add(lbl);
                    });

                }
            };

            // Starts the request. The page stays empty until the completion callback fills it.
            NetHelper.GetStringByUrl(url, Msg);
        }

        /// <summary>
        /// Each check compares the sender against one footer button, so a tap triggers only that
        /// button's action.
        /// </summary>
        private void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(this.btn_Footer_home))
            {
                ViewHelper.AppNavigationPage.Navigation.PopToRootAsync();
            }

            if (sender.Equals(this.btn_Footer_tip))
            {
                // ViewHelper.AgentListPage is a stored instance, so its PageSource is set before
                // each opening.
                ViewHelper.AgentListPage.PageSource = "Daili";
                ViewHelper.OpenPage(ViewHelper.AgentListPage, false, false);
            }

            if (sender.Equals(this.btn_Footer_cate))
            {
                ViewHelper.OpenPage(ViewHelper.CatePage, false, false);
            }

            if (sender.Equals(this.btn_Footer_cart))
            {
                this.OpenCartPage();
            }

            if (sender.Equals(this.btn_Footer_center))
            {
                // The center button shows the login page to users who are not logged in, and the
                // center page otherwise.
                if (LoginClass.IsLogin == false)
                {
                    ViewHelper.OpenPage(ViewHelper.LoginPage, false, false);
                }
                else
                {
                    ViewHelper.OpenPage(ViewHelper.CenterPage, false, false);
                }
            }
        }

        /// <summary>
        /// A user who is not logged in gets a new LoginPage whose JumpPage is this page. A
        /// logged-in user goes straight to the cart page.
        /// </summary>
        public void OpenCartPage()
        {
            if (LoginClass.IsLogin == false)
            {
                ViewHelper.OpenPage(new LoginPage() { JumpPage = this }, false, false);
            }
            else
            {
                ViewHelper.OpenPage(ViewHelper.CartPage, false, false);
            }
        }


    }
}
