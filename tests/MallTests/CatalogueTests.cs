/*
 * Each test starts its own Mall, which is a fresh server with a device process on an empty data
 * folder, and drives it with text commands. Screen runs the commands and then prints the device's
 * screen, and each assertion searches that text. Activity, Count and Nuts are helpers: one builds
 * in-app links under the server's address, one counts literal matches, and one walks to a category
 * list. The using on each Mall kills the device, stops the server and deletes the data folder when
 * the test ends.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace MallTests
{
    /// <summary> Jobs B1-B7 and A4: categories, product lists, search, product details, top picks and all products,
    /// the agent zone, activity pages and promotions, and push notifications. </summary>
    public class CatalogueTests
    {
        /// <summary>
        /// Product id given to "push productguid", which opens the product's details without
        /// tapping through the lists.
        /// </summary>
        const string Sheets = "c7ac1491-def8-4334-a647-cb8f74e69a5d";  // 天丝冰丝夏凉四件套 1.5m床, with colour and size

        /// <summary>
        /// The command is appended as it stands, not escaped, so callers such as "H=2&amp;" keep
        /// their trailing ampersand in the link.
        /// </summary>
        static string Activity(Mall mall, string command) => mall.Url + "wfx/Active/jianguojie.html?norvirex=" + command;

        /// <summary>
        /// Escaping makes quotes and brackets match literally, and Count returns the number of
        /// non-overlapping matches, so a label listed twice gives 2.
        /// </summary>
        static int Count(string screen, string text) => Regex.Matches(screen, Regex.Escape(text)).Count;

        /// <summary>
        /// Goes from the footer to the category page, then 食品饮料, then 坚果炒货. Callers that ignore the
        /// returned screen rely only on the device being left on that list.
        /// </summary>
        static string Nuts(Mall mall) => mall.Screen("tap btn_Footer_cate", "tap 食品饮料", "tap 坚果炒货");

        [Fact] // B1
        public void Categories_ShowTheBrandsFirstThenTheSubcategoriesOfTheChosenCategory()
        {
            // Disposing at the end of the test kills the device process, stops the server and
            // deletes the device's data folder.
            using var mall = new Mall();
            string screen = mall.Screen("tap btn_Footer_cate");
            Assert.Contains("[0] \"品牌\"", screen);
            Assert.Contains("Label \"  食品品牌\"", screen);
            Assert.Contains("Label \"丹麦曲奇\" *", screen);
            screen = mall.Screen("tap 食品饮料");
            Assert.Contains("Label \"进口零食\"", screen);
            Assert.Contains("Label \"坚果炒货\" *", screen);
            Assert.DoesNotContain("丹麦曲奇", screen);
            // Switching back to the 品牌 tab and tapping a brand lists that brand's products.
            Assert.Contains("丹麦风味黄油曲奇饼干", mall.Screen("tap 品牌", "tap 丹麦曲奇"));
        }

        [Fact] // B2
        public void ProductList_LoadsTheNextPageOnScrollAndOpensAProduct()
        {
            using var mall = new Mall();
            string screen = Nuts(mall);
            Assert.Contains("page CategoryListPage", screen);
            // The first page holds 10 rows.
            Assert.Contains("list_Data (10 rows)", screen);
            // Scrolling to row 7 loads the next page, which adds one row, so the list grows from
            // 10 to 11 rows.
            Assert.Contains("list_Data (11 rows)", mall.Screen("scroll list_Data 7"));
            screen = mall.Screen("tap 开心果 原色无漂白 500g");
            Assert.Contains("lbl_Name \"开心果 原色无漂白 500g\"", screen);
            Assert.Contains("lbl_ShopPrice \"¥35.2\"", screen);
        }

        [Fact]
        public void ProductList_PriceSortsDownThenUp_AndPagingStopsAtTheFirstEmptyPage()
        {
            using var mall = new Mall();
            Nuts(mall);
            // The first tap sorts by price descending, so the ¥119 product is at row 0.
            Assert.Matches("\\[0\\][^\\n]*\"每日坚果混合果仁 30袋装\", \"¥119\"", mall.Screen("tap btn_shopprice"));
            // A second tap on the same button reverses the order, so the ¥20.9 product comes
            // first.
            Assert.Matches("\\[0\\][^\\n]*\"临安山核桃仁 200g\", \"¥20.9\"", mall.Screen("tap btn_shopprice"));
            // Scrolling to row 7 loads page two, giving 11 rows.
            mall.Do("scroll list_Data 7");
            // Scrolling to row 8 then asks for a third page, which is empty. The row count stays
            // at 11 and a toast says there are no more products.
            string screen = mall.Screen("scroll list_Data 8");
            Assert.Contains("list_Data (11 rows)", screen);
            Assert.Contains("toast: 抱歉，没有更多商品信息哦~", screen);
        }

        [Fact] // B3
        public void Search_FromTheHomeSearchIcon_ListsTheProductsOfTheWords()
        {
            using var mall = new Mall();
            // Typing into sear and pressing enter submits the search from the home page.
            string screen = mall.Screen("tap img_Search", "type sear 曲奇", "enter sear");
            Assert.Contains("page CategoryListPage", screen);
            Assert.Contains("list_Data (1 rows)", screen);
            Assert.Contains("\"丹麦风味黄油曲奇饼干 908g铁盒装\"", screen);
        }

        [Fact]
        public void Search_OnTheCategoryPage_NeedsWordsAndTellsWhenNothingIsFound()
        {
            using var mall = new Mall();
            // An empty search box only raises a toast.
            Assert.Contains("toast: 请输入搜索内容", mall.Screen("tap btn_Footer_cate", "tap img_sear"));
            // Two words together find nothing in this category, while after closing, the single
            // word finds the coffee beans.
            string screen = mall.Screen("type sear_name 咖啡 礼盒", "tap img_sear");
            Assert.Contains("Label lbl_NoShopData \"抱歉，此分类暂无商品信息哦~\"", screen);
            screen = mall.Screen("tap img_Close", "type sear_name 咖啡", "tap img_sear");
            Assert.Contains("\"意大利进口深度烘焙咖啡豆 500g\"", screen);
        }

        [Fact] // B4
        public void ProductDetails_BuyNowAfterLogIn_OpensTheOrderWithTheSpecificationAndQuantity()
        {
            using var mall = new Mall();
            string screen = mall.Screen("tap 天丝冰丝夏凉四件套 1.5m床");
            // Details open with a specification already selected.
            Assert.Contains("lbl_Spec \"已选：浅灰,1.5m床\"", screen);
            Assert.Contains("Label \"摸着很凉快，颜色和图片一样。\"", screen);
            // Picks another colour and size, and btn_Plus raises the quantity from 1 to 2.
            screen = mall.Screen("tap 豆绿", "tap 1.8m床", "tap btn_Plus");
            Assert.Contains("lbl_Spec \"已选：豆绿,1.8m床\"", screen);
            Assert.Contains("lbl_Qty \"2\"", screen);
            // Buying while logged out opens the login page first.
            Assert.Contains("page LoginPage", mall.Screen("tap btn_Buy"));
            // After login, the order opens with the chosen specification and quantity, and the
            // product name stays as listed.
            screen = mall.LogIn("13800138000", "abc123456");
            Assert.Contains("page OrderDetailPage", screen);
            Assert.Contains("Label \"天丝冰丝夏凉四件套 1.5m床\"", screen);
            Assert.Contains("lbl_sum \"518.0\"", screen);
        }

        [Fact]
        public void ProductDetails_AddToCartAfterLogIn_OpensTheCartWithTheProduct()
        {
            using var mall = new Mall();
            // Opens the product's details directly by push.
            mall.Do("push productguid " + Sheets);
            Assert.Contains("page LoginPage", mall.Screen("tap btn_Cart"));
            // Logging in completes the pending add to cart and shows the cart with a success
            // toast.
            string screen = mall.LogIn("13800138000", "abc123456");
            Assert.Contains("page CartPage", screen);
            Assert.Contains("toast: 加入购物车成功", screen);
            Assert.Contains("\"天丝冰丝夏凉四件套 1.5m床\"", screen);
        }

        [Fact]
        public void ProductDetails_CollectsOnceAndOpensTheShop()
        {
            using var mall = new Mall();
            mall.Do("push productguid " + Sheets);
            // A collect tap while logged out leads to login.
            mall.Do("tap btn_Collect");
            // Login returns to the details page, and the test then taps collect again.
            Assert.Contains("page ProductDetailsPage", mall.LogIn("13800138000", "abc123456"));
            Assert.Contains("toast: 收藏成功", mall.Screen("tap btn_Collect"));
            // A second collect of the same product is refused with a toast.
            Assert.Contains("toast: 您已收藏过该商品", mall.Screen("tap btn_Collect"));
            string screen = mall.Screen("tap 进店逛逛");
            Assert.Contains("page ShopDetailsPage", screen);
            Assert.Contains("lab_ShopName \"家居生活馆\"", screen);
        }

        [Fact] // B5
        public void TopPicksAndAllProducts_OpenFromHome_AndTopPicksDoNotRepeatOnReturn()
        {
            using var mall = new Mall();
            string screen = mall.Screen("tap lbl_Top");
            Assert.Contains("page TopPage", screen);
            // The label must appear exactly once.
            Assert.Equal(1, Count(screen, "Label \"声波电动牙刷\""));
            Assert.Contains("lbl_Name \"声波电动牙刷 附3支刷头\"", mall.Screen("tap 声波电动牙刷"));
            // After returning from the product, the count is checked again so the top-picks list
            // does not repeat its rows.
            screen = mall.Screen("tap img_Close");
            Assert.Contains("page TopPage", screen);
            Assert.Equal(1, Count(screen, "Label \"声波电动牙刷\""));
            // The first close leaves TopPage for home, where lbl_Selling opens the all-products
            // page.
            screen = mall.Screen("tap img_Close", "tap lbl_Selling");
            Assert.Contains("page SellingPage", screen);
            Assert.Contains("MultiLineLabel \"法国波尔多干红葡萄酒 750ml\"", screen);
            Assert.Contains("lbl_Name \"法国波尔多干红葡萄酒 750ml\"", mall.Screen("tap 法国波尔多干红葡萄酒 750ml"));
        }

        [Fact] // B6
        public void AgentZone_AnAgentOnlyProduct_AsksToLogInThenToBecomeAnAgent()
        {
            using var mall = new Mall();
            string screen = mall.Screen("tap btn_Footer_tip");
            Assert.Contains("lbl_Title \"代理专区\"", screen);
            // The agent zone shows price and earnings per product even before login.
            Assert.Contains("\"每日坚果礼盒 750g\", \"¥79.7\", \"买后赚23.91\"", screen);
            // Logged out, an agent-only product opens login.
            Assert.Contains("page LoginPage", mall.Screen("tap 每日坚果礼盒 750g"));
            // After login the agent list is back on screen, not the product.
            Assert.Contains("page AgentListPage", mall.LogIn("13800138000", "abc123456"));
            screen = mall.Screen("tap 每日坚果礼盒 750g");
            // An account that is not an agent only sees the agent-only notice.
            Assert.Contains("Label \"该商品为代理专享商品，开通代理后即可购买\"", screen);
            screen = mall.Screen("tap 立即开通代理");
            Assert.Contains("page NoAgentPage", screen);
            Assert.Contains("Img_Sperad " + mall.Url + "pay/ImgUpload/daili.jpg", screen);
        }

        [Fact]
        public void AgentZone_AnAgentOpensAgentOnlyProducts_AndOtherProductsDoNotOpenThere()
        {
            using var mall = new Mall();
            mall.Do("tap btn_Footer_tip");
            mall.Do("tap 每日坚果礼盒 750g");
            // Logs in with the agent account from the product tap, which returns to the agent
            // list.
            mall.LogIn("ceshi-wang", "ceshi123");
            // A product that is not agent-only stays on the agent list.
            Assert.Contains("page AgentListPage", mall.Screen("tap 坚果燕麦脆 400g"));
            Assert.Contains("lbl_Name \"每日坚果礼盒 750g\"", mall.Screen("tap 每日坚果礼盒 750g"));
        }

        [Fact] // B7
        public void ActivityPage_EachInAppLinkOpensItsPageOnce_AndPromotionsOpenTheirItems()
        {
            using var mall = new Mall();
            // Tapping the home banner by its image address opens the activity page.
            Assert.Contains("page ActivityPage", mall.Screen("tap " + mall.Url + "pay/ImgUpload/ad/home5.jpg"));
            string screen = mall.Screen("link " + Activity(mall, "S=坚果"));
            Assert.Contains("page CategoryListPage", screen);
            Assert.Contains("\"夏威夷果 奶油味 500g\"", screen);
            // Closing the opened page returns to the activity page, one page per link.
            Assert.Contains("page ActivityPage", mall.Screen("tap img_Close"));
            screen = mall.Screen("link " + Activity(mall, "WHH=2"));
            Assert.Contains("lbl_Title \"网红汇\"", screen);
            Assert.Contains("lbl_Name \"蚕丝补水保湿面膜 10片装\"", mall.Screen("tap 网红面膜 补水神器"));
            // Two closes step back from the product and from 网红汇 to the activity page before the
            // next link.
            screen = mall.Screen("tap img_Close", "tap img_Close", "link " + Activity(mall, "KEY=3"));
            Assert.Contains("lbl_Title \"国家馆\"", screen);
            Assert.Contains("\"澳洲西拉干红葡萄酒 750ml×2支\"", mall.Screen("tap 澳洲馆"));
        }

        [Fact]
        public void ActivityPage_ActivityLinks_ListTheActivitysProducts()
        {
            using var mall = new Mall();
            Assert.Contains("page ActivityPage", mall.Screen("tap " + mall.Url + "pay/ImgUpload/ad/home5.jpg"));
            // This link lists two products.
            string screen = mall.Screen("link " + Activity(mall, "H=2&"));
            Assert.Contains("list_Data (2 rows)", screen);
            Assert.Contains("\"新西兰婴儿配方奶粉 3段 900g\"", screen);
            // This link shows the activity's top image and four products, without the price sort
            // button.
            screen = mall.Screen("tap img_Close", "link " + Activity(mall, "O=1&"));
            Assert.Contains("img_TopImg " + mall.Url + "pay/ImgUpload/active/jianguojie.jpg", screen);
            Assert.Contains("list_Data (4 rows)", screen);
            Assert.DoesNotContain("btn_shopprice", screen);
            // The "all" value must still open a category list, and the screen must not contain
            // "crash".
            screen = mall.Screen("tap img_Close", "link " + Activity(mall, "H=all"));
            Assert.Contains("page CategoryListPage", screen);
            Assert.DoesNotContain("crash", screen);
        }

        [Fact] // A4
        public void Push_AProductNotification_OpensTheProductOverTheHomePage_OrOverThePageOfTheRunningApp()
        {
            using var mall = new Mall();
            mall.StopPhone();
            // "--off" leaves the app closed, so the push starts it and opens the product over the
            // home page.
            mall.StartPhone("--off");
            string screen = mall.Screen("push productguid " + Sheets);
            Assert.Contains("page ProductDetailsPage", screen);
            Assert.Contains("lbl_Name \"天丝冰丝夏凉四件套 1.5m床\"", screen);
            Assert.Contains("page MainPage", mall.Screen("tap img_Close"));
            // With the app running on the category page, the push opens the details over that
            // page, and closing returns there.
            Assert.Contains("page ProductDetailsPage", mall.Screen("tap btn_Footer_cate", "push productguid " + Sheets));
            Assert.Contains("page CategoryPage", mall.Screen("tap img_Close"));
            // The footer still works afterwards and asks for login.
            screen = mall.Screen("tap btn_Footer_center");
            Assert.Contains("page LoginPage", screen);
            Assert.DoesNotContain("crash", screen);
        }

        [Fact]
        public void Push_EachMessageType_OpensItsPage()
        {
            using var mall = new Mall();
            // Each push type opens its own page: a web page, a shop, a code's products, a search
            // within a category, and the free page.
            Assert.Contains("WebView Web_view " + mall.Url + "wfx/Active/jianguojie.html", mall.Screen("push url " + mall.Url + "wfx/Active/jianguojie.html"));
            Assert.Contains("lab_ShopName \"美妆个护专营店\"", mall.Screen("push shopid shop2"));
            Assert.Contains("\"玻尿酸补水保湿面霜 50g\"", mall.Screen("push code 002001"));
            string screen = mall.Screen("push oid 2,奶粉");
            Assert.Contains("list_Data (1 rows)", screen);
            Assert.Contains("\"荷兰进口婴幼儿羊奶粉 1段 800g\"", screen);
            Assert.Contains("page CenterFreeNaPage", mall.Screen("push free"));
        }
    }
}
