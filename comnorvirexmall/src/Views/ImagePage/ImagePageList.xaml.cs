/*
 * Shows a fixed-title gallery of server-supplied ad entries, loaded once on first appearance, with
 * a close image and a five-button footer that behave as in ImagePage. ImageDate requests the same
 * "ShopGGlist/" address with the type property. The completion callback parses the "ImageList"
 * entries and builds a one-column Grid on the main thread. Each row stacks an image, a caption
 * overlay and a transparent tap layer in the same cell. Each tap layer gets its own recognizer,
 * whose handler picks a destination in the same order as ImagePage.Tap_Tapped, except that shopid
 * and code open CategoryListPage instead of AgentListPage.
 */
namespace com.norvirex.mall.Views.ImagePage
{
    using System;
    using com.norvirex.mall.Controls;
    using com.norvirex.mall.Helpers;
    using com.norvirex.mall.Models;
    using Xamarin.Forms;


    public partial class ImagePageList : ContentPage
    {
        /// <summary>
        /// Attached only to img_Close.
        /// </summary>
        private TapGestureRecognizer tgr_lmge = new TapGestureRecognizer();
        /// <summary>
        /// Shared by all five footer buttons. Tgr_Tapped tells them apart by the sender.
        /// </summary>
        private TapGestureRecognizer tgr = new TapGestureRecognizer();

        /// <summary>
        /// Sent as the last URL segment of the request in ImageDate.
        /// </summary>
        public string type { get; set; }

        /// <summary>
        /// Cleared after the first load so that later appearances do not add a second grid.
        /// </summary>
        private bool Stype = true;

        public ImagePageList()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            img_Close.GestureRecognizers.Add(this.tgr_lmge);
            this.tgr_lmge.Tapped += Tgr_lmge_Tapped;

            // Each footer check matches a single button, so a tap runs only that button's branch.
            this.tgr.Tapped += this.Tgr_Tapped;

            this.btn_Footer_home.GestureRecognizers.Add(this.tgr);
            this.btn_Footer_tip.GestureRecognizers.Add(this.tgr);
            this.btn_Footer_cate.GestureRecognizers.Add(this.tgr);
            this.btn_Footer_cart.GestureRecognizers.Add(this.tgr);
            this.btn_Footer_center.GestureRecognizers.Add(this.tgr);
        }

        private void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(this.btn_Footer_home))
            {
                ViewHelper.AppNavigationPage.Navigation.PopToRootAsync();
            }

            if (sender.Equals(this.btn_Footer_tip))
            {
                // The stored AgentListPage instance gets its PageSource reset before being opened.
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
                // The center button opens the login page when not logged in, and the center page
                // otherwise.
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
        /// A user who is not logged in is sent to the stored LoginPage with no JumpPage set.
        /// ImagePage, by contrast, creates a new LoginPage pointing back to itself.
        /// </summary>
        public void OpenCartPage()
        {
            if (LoginClass.IsLogin == false)
            {
                ViewHelper.OpenPage(ViewHelper.LoginPage, false, false);
            }
            else
            {
                ViewHelper.OpenPage(ViewHelper.CartPage, false, false);
            }
        }

        /// <summary>
        /// Closes this page when the close image is the sender.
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
                // The title is set to the same text whatever the type is.
                Device.BeginInvokeOnMainThread(() => this.lbl_Title.Text = "国家馆");
                ImageDate(type);
                this.Stype = false;
            }
        }

        public void ImageDate(string type)
        {
            var Msg = new AsyncMsg();
            string url = Common.appDomain + "ShopGGlist/" + type;

            Msg.Completion += delegate (object ActivityResult, string ee)
            {
                // Parsing and building all run inside one main-thread action, so the controls are
                // created on the UI thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var AdList = NetHelper.LoadTry<ADimg>(ActivityResult, "ImageList");
                    // A single-column grid: column_i stays 0 and row_i grows by one per entry.
                    var ActivityGrid = new Grid
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        RowSpacing = 5d,
                    };

                    int row_i = 0;
                    int column_i = 0;
                    if (AdList.Count > 0)
                    {
                        for (int i = 0; i < AdList.Count; i++)
                        {
                            // Each entry gets its own recognizer. The handler finds its entry
                            // through the sender's BindingContext, not through a captured
                            // variable.
                            var tap = new TapGestureRecognizer();
                            // For a screen width of 400, each image is 220 high.
                            var image = new Xamarin.Forms.Image
                            {
                                VerticalOptions = LayoutOptions.Fill,
                                Source = AdList[i].Value,
                                HeightRequest = App.ScreenWidth * .55,
                                Aspect = Aspect.AspectFill,
                            };

                            // White caption with left and bottom padding. EndAndExpand pushes it
                            // to the lower edge of the cell, over the image.
                            var Ltstack = new StackLayout()
                            {
                                Children = { new Xamarin.Forms.Label { Text = AdList[i].bewrite, TextColor = Color.White, FontSize = Controls.Style.FontSize, } },
                                Spacing = 0,
                                Padding = new Thickness(5, 0, 0, 5),
                                VerticalOptions = LayoutOptions.EndAndExpand,
                            };

                            // A transparent layer that fills the cell and carries the ADimg. It is
                            // added after the image and caption, so it sits on top and receives
                            // the taps.
                            var sl_one = new StackLayout
                            {
                                Spacing = 0,
                                BindingContext = AdList[i],
                                BackgroundColor = Color.Transparent,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                            };
                            sl_one.GestureRecognizers.Add(tap);
                            tap.Tapped += delegate (object sender, EventArgs e)
                            {
                                // Casts directly, because this handler is attached only to sl_one
                                // stacks whose BindingContext is set to an ADimg.
                                var Image_A = (ADimg)((StackLayout)sender).BindingContext;
                                string oid = Image_A.oid;
                                string detail = Image_A.detail;
                                string code = Image_A.code;
                                string shopid = Image_A.shopid;
                                string productguid = Image_A.productguid;
                                string link = Image_A.url;
                                string key = Image_A.key;
                                string bewrite = Image_A.bewrite;
                                // The first non-blank field wins, in the order key, link,
                                // productguid, shopid, code, oid.
                                if (!string.IsNullOrWhiteSpace(key))
                                {
                                    ViewHelper.OpenPage(new Category.CategoryListPage() { PageSource = "S", SearchName = key }, false, false);
                                }
                                else if (!string.IsNullOrWhiteSpace(link))
                                {
                                    ViewHelper.OpenPage(new ActivityPage() { WebSource = link }, false, false);
                                }
                                else if (!string.IsNullOrWhiteSpace(productguid))
                                {
                                    ViewHelper.OpenPage(new Category.ProductDetailsPage() { ProductGuid = productguid }, false, false);
                                }
                                else if (!string.IsNullOrWhiteSpace(shopid))
                                {
                                    // shopid and code both open a category list, with an empty
                                    // LevelName and PageSource "WH" or "GPS" respectively.
                                    ViewHelper.OpenPage(new Category.CategoryListPage() { LevelCode = shopid, LevelName = "", PageSource = "WH", bewrite = bewrite }, false, false);
                                }
                                else if (!string.IsNullOrWhiteSpace(code))
                                {
                                    ViewHelper.OpenPage(new Category.CategoryListPage() { LevelCode = code, LevelName = "", PageSource = "GPS", bewrite = bewrite }, false, false);
                                }
                                else if (!string.IsNullOrWhiteSpace(oid))
                                {
                                    var Next = new Category.CategoryListPage();
                                    // A null or whitespace-only detail is passed on as an empty
                                    // string.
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
                            };

                            // All three views share the same cell. Children added later are drawn
                            // above earlier ones, which gives the image, then the caption, then
                            // the tap layer.
                            ActivityGrid.Children.Add(image, column_i, row_i);
                            ActivityGrid.Children.Add(Ltstack, column_i, row_i);
                            ActivityGrid.Children.Add(sl_one, column_i, row_i);
                            // Moves the next entry down one row. For example, the third entry
                            // lands in row 2.
                            row_i++;
                        }

                        // Posting from inside the main-thread action queues the grid insertion as
                        // a further step, after the loop has finished.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.stack_image.Children.Add(ActivityGrid);
                        });
                    }
                    else
                    {
                        // When the list is empty, a red italic prompt replaces the grid.
                        Label lbl = new Label()
                        {
                            Text = "抱歉没有数据！！！！",
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            FontSize = Controls.Style.PromptFontSize,
                            TextColor = Color.Red,
                            FontAttributes = FontAttributes.Italic
                        };
                        this.stack_image.Children.Add(lbl);
                    }

                });
            };
            // Sends the request. All building waits for the completion callback.
            NetHelper.GetStringByUrl(url, Msg);
        }
    }
}
