/*
 * Hosts a web view that loads an address supplied by the caller and turns specially formed links
 * into native page navigation. The caller sets WebSource before the page first appears, and
 * OnAppearing assigns it only once. After that, Web_view_Navigated inspects each completed
 * navigation and opens a page through ViewHelper according to the command in the address. Tapping
 * the close image pops the page through ViewHelper.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Helpers;

namespace com.norvirex.mall.Views
{
    public partial class ActivityPage : ContentPage
    {
        public string WebSource { get; set; }
        /// <summary>
        /// Attached to img_Close in the constructor; its handler closes the page.
        /// </summary>
        TapGestureRecognizer tap = new TapGestureRecognizer();
        public ActivityPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            img_Close.GestureRecognizers.Add(tap);
            tap.Tapped += Tap_Tapped;
            // Links are dispatched once, when the load completes.
            Web_view.Navigated += Web_view_Navigated; ;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // State starts true and is cleared after the first load, so returning here from a page
            // opened by a link keeps the current web content instead of reloading WebSource.
            if (State)
            {


                Web_view.Source = WebSource;

                State = false;
            }
        }
        bool State = true;

        private void Web_view_Navigated(object sender, WebNavigatedEventArgs e)
        {

            string url = e.Url.ToString();
            // Links have the form "...?norvirex=CMD=ARG". Splitting on '=' gives WQ[1] as the
            // command and WQ[2] as its argument, e.g. "x?norvirex=S=shoes" becomes ["x?norvirex", "S",
            // "shoes"]. A link with no second '=' has no WQ[2], and the index throws.
            if (url.Contains("?norvirex="))
            {
                // Only WQ[1] and WQ[2] are read, so any further '=' segments in the address are
                // dropped.
                string[] WQ = url.Split('=');
                if (WQ[1].Equals("SingleProductId"))
                {
                    ViewHelper.OpenPage(new Category.ProductDetailsPage { ProductGuid = WQ[2] });
                }
                else if (WQ[1].Equals("ProductCategoryCode"))
                {
                    ViewHelper.OpenPage(new Category.CategoryListPage { PageSource = "d", LevelCode = WQ[2] });
                }
                else if (WQ[1].Equals("FreeTake"))
                {
                    ViewHelper.OpenPage(new PersonalCenter.CenterFreeNaPage());
                }
                else if (WQ[1].Equals("WH"))
                {
                    // WH and GPS arguments hold two parts separated by '&', e.g. "12&abc" gives
                    // LevelCode "12" and bewrite "abc"; the two branches differ only in
                    // PageSource. Without '&', WHCKID[1] throws.
                    string[] WHCKID = WQ[2].Split('&');
                    ViewHelper.OpenPage(new Category.AgentListPage { LevelCode = WHCKID[0], PageSource = "WH", bewrite = WHCKID[1] });
                }
                else if (WQ[1].Equals("GPS"))//开启GPS获取定位地址
                {
                    string[] WHCKID = WQ[2].Split('&');
                    ViewHelper.OpenPage(new Category.AgentListPage { LevelCode = WHCKID[0], PageSource = "GPS", bewrite = WHCKID[1] });
                }
                else if (WQ[1].Equals("O"))
                {
                    string[] WH = WQ[2].Split('&');
                    // Here the part before '&' goes to Ooid and the part after it to Odetail.
                    ViewHelper.OpenPage(new Category.CategoryListPage { Odetail = WH[1], Ooid = WH[0], PageSource = "O" });
                }
                else if (WQ[1].Equals("WHH")) ViewHelper.OpenPage(new ImagePage.ImagePage { type = WQ[2] });
                else if (WQ[1].Equals("KEY")) ViewHelper.OpenPage(new ImagePage.ImagePageList { type = WQ[2] });
                else if (WQ[1].Equals("S")) ViewHelper.OpenPage(new Category.CategoryListPage { PageSource = "S", SearchName = WQ[2] });
                else if (WQ[1].Equals("H"))
                {

                    Category.CategoryListPage CLP = new Category.CategoryListPage();
                    // Without '&' the list page opens with none of its properties set by this
                    // handler.
                    if (WQ[2].Contains("&"))
                    {
                        string[] WH = WQ[2].Split('&');
                        CLP.Odetail = WH[1];
                        CLP.PageSource = "H";
                        CLP.Ooid = WH[0];
                    }
                    ViewHelper.OpenPage(CLP);
                }
            }
        }

        private void Tap_Tapped(object sender, System.EventArgs e)
        {
           ViewHelper.ClosePage();
        }
    }
}
