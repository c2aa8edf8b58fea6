/*
 * Covers start-up: the home page filled from the server, login again from a saved account after a
 * phone restart, the error page when the server is down, home navigation and paging, and start by
 * boot broadcast. Each test owns a Mall session whose phone and server it can stop and start.
 */
using Xunit;

namespace MallTests
{
    /// <summary>
    /// The start and the home page (issue 2): Android starts the app from its launcher; the home page shows what the
    /// server has; a saved account logs in again; the boot broadcast starts the app.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void A1_StartShowsTheHomePageWithTheServersProductsAndBanners()
        {
            using var mall = new Mall();
            string screen = mall.Screen();
            Assert.Contains("page MainPage", screen);
            // The first home page holds 12 products and the first banner, and shows no new-version
            // mark.
            Assert.Contains("list_Data (12 rows)", screen);
            Assert.Contains("pay/ImgUpload/ad/home1.jpg", screen);
            Assert.DoesNotContain("ctrl_HasNew.png", screen);
        }

        [Fact]
        public void A1_SavedAccountLogsInAgainAtTheNextStart()
        {
            using var mall = Mall.SignedIn("13800138000", "abc123456");
            // The phone restarts with the stored account, so the centre footer opens without a
            // login.
            mall.StopPhone();

            mall.StartPhone();
            Assert.Contains("page PersonalPage", mall.Screen("tap btn_Footer_center"));
        }

        [Fact]
        public void A1_WithoutTheServerTheErrorPageClosesTheApp()
        {
            using var mall = new Mall(serverUp: false);
            string screen = mall.Screen();
            Assert.Contains("page ErrorPage", screen);
            Assert.Contains("无网络连接，请检查网络...", screen);
            // Exit on the error page closes the app, leaving the phone's home screen.
            Assert.Contains("home screen", mall.Screen("tap btnExit"));
        }

        [Fact]
        public void A2_HomeOpensSearchTopSellingAndProducts()
        {
            using var mall = new Mall();
            Assert.Contains("page SearchPage", mall.Screen("tap img_Search"));
            mall.Do("back");
            Assert.Contains("page TopPage", mall.Screen("tap lbl_Top"));
            mall.Do("back");
            Assert.Contains("page SellingPage", mall.Screen("tap lbl_Selling"));
            mall.Do("back");
            Assert.Contains("page ProductDetailsPage", mall.Screen("tap 坚果燕麦脆 400g"));
            mall.Do("back");
            // the first banner carries a search keyword: it opens the list for it
            Assert.Contains("page CategoryListPage", mall.Screen("tap " + mall.Url + "pay/ImgUpload/ad/home1.jpg"));
        }

        [Fact]
        public void A2_ScrollingToTheEndLoadsTheNextPage()
        {
            using var mall = new Mall();
            // One scroll must load more rows than the first 12; the pattern accepts 13 to 99.
            Assert.Matches(@"list_Data \((1[3-9]|[2-9]\d) rows\)", mall.Screen("scroll list_Data 10"));
        }

        [Fact]
        public void A5_BootBroadcastStartsTheApp()
        {
            using var mall = new Mall();
            mall.StopPhone();
            // After starting with "--off", the main page appears once the boot step runs, together
            // with the receiver's message.
            mall.StartPhone("--off");
            string screen = mall.Screen("boot");
            Assert.Contains("接收到开机广播", screen);
            Assert.Contains("page MainPage", screen);
        }
    }
}
