/*
 * Opens a shop from its push notification and checks the shop page, first signed out and then
 * signed in. It covers the header, the product tabs, the category panel, search, paging by
 * scrolling, vouchers, collecting, sharing and customer service. OpenShop starts a fresh session
 * for each test. Tiles counts the products on a screen by their price labels, and the paging tests
 * compare that count from scroll to scroll. Some steps call the server API directly, to confirm or
 * change the collected state behind the page's back.
 */
using System.Net.Http;
using Xunit;

namespace MallTests
{
    /// <summary>
    /// The shop page (issue 7, job B8): header, products all/new/by shop category, search, paging, vouchers,
    /// collecting the shop, sharing and customer service, through the app as a person uses it.
    /// </summary>
    public class ShopTests
    {
        /// <summary>Starts the app and opens a shop from its "shopid" push notification.</summary>
        static Mall OpenShop(string shop)
        {
            // The session starts signed out, and the push then shows the shop with the given ID.
            var mall = new Mall();
            mall.Do("push shopid " + shop);
            return mall;
        }

        /// <summary>The product tiles on the screen (each shows one price).</summary>
        static int Tiles(string screen) => screen.Split("Label \"¥").Length - 1;

        [Fact]
        public void B8_ShopShowsItsProductsCategoriesNewProductsSearchAndVouchers()
        {
            using var mall = OpenShop("shop1");
            string home = mall.Screen();
            Assert.Contains("page ShopDetailsPage", home);
            Assert.Contains("Label lab_ShopName \"海淘优选旗舰店\"", home);
            Assert.Contains("Image img_ShopLogo " + mall.Url + "pay/ImgUpload/shop/shop1.jpg", home);
            Assert.Contains("Label \"意大利进口深度烘焙咖啡豆 500g\"", home);
            Assert.Contains("Label \"¥88\"", home);

            // The category tab opens the stak_fenglei panel. Choosing a category closes it and
            // shows only that category's products.
            string categories = mall.Screen("tap 商品分类");
            Assert.Contains("StackLayout stak_fenglei", categories);
            Assert.Contains("Label \"纸尿裤\"", categories);
            string nappies = mall.Screen("tap 纸尿裤");
            Assert.DoesNotContain("stak_fenglei", nappies);
            Assert.Contains("Label \"超薄透气纸尿裤 L码 54片\"", nappies);
            Assert.DoesNotContain("咖啡豆", nappies);

            string news = mall.Screen("tap 新品上架");
            Assert.Contains("Label \"法国波尔多干红葡萄酒 750ml\"", news);
            Assert.DoesNotContain("超薄透气纸尿裤", news);

            // Search replaces the tab's list with products whose names match the keyword.
            string found = mall.Screen("type ety_Search 奶粉", "tap pic_Search");
            Assert.Contains("Label \"新西兰婴儿配方奶粉 3段 900g\"", found);
            Assert.Contains("Label \"荷兰进口婴幼儿羊奶粉 1段 800g\"", found);
            Assert.DoesNotContain("法国波尔多干红", found);

            string vouchers = mall.Screen("tap 优惠券");
            Assert.Contains("list_DownMoney (3 rows)", vouchers);
            // Row 0 shows the amount, title, threshold, end date and claim button.
            Assert.Contains("[0] \"¥10\", \"满99减10元\", \"满99元可用\", \"06.01\", \"领取\"", vouchers);

            // The all-products tab brings the full list back so a tile can be tapped. img_Return
            // then leaves the shop for the main page.
            Assert.Contains("page ProductDetailsPage", mall.Screen("tap 全部商品", "tap 意大利进口深度烘焙咖啡豆 500g"));
            mall.Do("back");
            Assert.Contains("page MainPage", mall.Screen("tap img_Return"));
        }

        [Fact]
        public void B8_ScrollingToTheEndLoadsTheNextPageUntilNoneIsLeft()
        {
            using var mall = OpenShop("shop1");
            string first = mall.Screen();
            // The first screen holds 10 tiles, and one scroll to the end loads the next ten,
            // bringing a product that was not shown before.
            Assert.Equal(10, Tiles(first));
            Assert.DoesNotContain("\"原味南瓜子 500g\"", first);
            string second = mall.Screen("scroll scro_All 100");
            Assert.Equal(20, Tiles(second));
            Assert.Contains("Label \"原味南瓜子 500g\"", second);
            mall.Do("scroll scro_All 200");
            mall.Do("scroll scro_All 300");
            string all = mall.Screen("scroll scro_All 400");
            Assert.Contains("Label \"坚果燕麦脆 400g\"", all);
            // Once the last product has appeared, another scroll adds no tiles.
            Assert.Equal(Tiles(all), Tiles(mall.Screen("scroll scro_All 500")));
        }

        [Fact]
        public void B8_PagingAfterASearchContinuesTheSearchNotTheEarlierTab()
        {
            using var mall = OpenShop("shop1");
            mall.Do("tap 新品上架");
            // The search for "g", made after the new-products tab, is what paging continues: the
            // next page brings a match missing from the first page.
            string first = mall.Screen("type ety_Search g", "tap pic_Search");
            Assert.Contains("Label \"意大利进口深度烘焙咖啡豆 500g\"", first);
            Assert.DoesNotContain("\"新疆阿克苏薄皮核桃 1kg\"", first);
            string second = mall.Screen("scroll scro_All 100");
            Assert.Contains("Label \"新疆阿克苏薄皮核桃 1kg\"", second);
            Assert.DoesNotContain("\"五香瓜子 1kg\"", second);
        }

        [Fact]
        public void B8_ShopWithoutProductsOrCategories()
        {
            // shop9 has no products. A second push switches the same session to shop3, whose
            // category tab opens no panel.
            using var mall = OpenShop("shop9");
            Assert.Contains("Label lab_NoShop \"暂无商品\"", mall.Screen());
            mall.Do("push shopid shop3");
            Assert.Contains("Label lab_ShopName \"家居生活馆\"", mall.Screen());
            Assert.DoesNotContain("stak_fenglei", mall.Screen("tap 商品分类"));
        }

        [Fact]
        public void B8_ClaimingAVoucherNeedsALoginAndKeepsToItsLimits()
        {
            using var mall = OpenShop("shop1");
            mall.Do("tap 优惠券");
            // Claiming while signed out opens the login page, and logging in returns to the shop.
            Assert.Contains("page LoginPage", mall.Screen("row list_DownMoney 0"));
            Assert.Contains("page ShopDetailsPage", mall.LogIn("13800138000", "abc123456"));
            Assert.Contains("toast: 领取成功", mall.Screen("row list_DownMoney 0"));
            // A second claim of the same voucher is refused by its per-member limit. Row 1 has
            // none left and row 2 has expired.
            Assert.Contains("toast: 请手下留情，给其他顾客留点吧", mall.Screen("row list_DownMoney 0"));
            Assert.Contains("toast: 抱歉，优惠券已被领完", mall.Screen("row list_DownMoney 1"));
            Assert.Contains("toast: 优惠券已过期", mall.Screen("row list_DownMoney 2"));
        }

        [Fact]
        public void B8_CollectingAndUncollectingThisShop()
        {
            using var mall = OpenShop("shop1");
            // The check endpoint reports the collected state as the server holds it, apart from
            // the page.
            string check = mall.Url + "api/Shopcollect/Check?memLoginID=ceshi-wang&shopid=shop1";
            Assert.Contains("page LoginPage", mall.Screen("tap img_CollectShop"));
            Assert.Contains("page ShopDetailsPage", mall.LogIn("ceshi-wang", "ceshi123"));

            // After collecting, the image switches to icon_shop_NoCollection.png and the server
            // check answers true.
            string collected = mall.Screen("tap img_CollectShop");
            Assert.Contains("toast: 店铺收藏成功！", collected);
            Assert.Contains("Image img_CollectShop icon_shop_NoCollection.png", collected);
            Assert.Contains("true", new HttpClient().GetStringAsync(check).Result);

            // A tap on a collected shop asks for confirmation. Cancelling leaves the shop
            // collected and raises no toast.
            Assert.Contains("alert: 提示 | 该店铺已经被收藏，确定取消此店铺收藏吗？", mall.Screen("tap img_CollectShop"));
            Assert.DoesNotContain("toast:", mall.Screen("alert 取消"));
            mall.Do("tap img_CollectShop");
            string cancelled = mall.Screen("alert 确定");
            Assert.Contains("toast: 取消店铺收藏成功！", cancelled);
            Assert.Contains("Image img_CollectShop icon_shop_Collection.png", cancelled);
            Assert.DoesNotContain("true", new HttpClient().GetStringAsync(check).Result);

            // Collected again, then uncollected elsewhere while the question is open: the page says it failed.
            mall.Do("tap img_CollectShop");
            mall.Do("tap img_CollectShop");
            // The record is deleted through the API while the question is open, so confirming
            // reports failure.
            new HttpClient().GetStringAsync(mall.Url + "api/Shopcollect/delete/?shopid=shop1&memLoginID=ceshi-wang").Wait();
            Assert.Contains("toast: 取消店铺收藏失败！", mall.Screen("alert 确定"));
        }

        [Fact]
        public void B8_SharingTheShopAndCustomerService()
        {
            using var mall = OpenShop("shop1");
            string link = mall.Url + "wfx/ShopIndex.aspx?id=shop1";
            // The logo opens the share panel. Each target opens with the site and shop name
            // followed by the shop link, and the share callback raises the success toast.
            Assert.Contains("StackLayout st_fenxiang", mall.Screen("tap img_ShopLogo"));
            foreach (var (stack, share) in new[] { ("Stack_WXF", "WeChat share (chat)"), ("Stack_WXQ", "WeChat share (moments)"), ("Stack_HY", "QQ share (friend)"), ("Stack_KJ", "QQ share (Qzone)") })
            {
                string shared = mall.Screen("tap " + stack);
                Assert.Contains("opened: " + share + ": 示例商城·海淘优选旗舰店 " + link, shared);
                Assert.Contains("toast: 分享成功", shared);  // D4, D5: the share callbacks
            }
            Assert.DoesNotContain("st_fenxiang", mall.Screen("tap img_Share_Close"));

            // Customer service opens the service page through an Android VIEW intent.
            string service = mall.Screen("tap img_server");
            Assert.Contains("opened: Intent { act=android.intent.action.VIEW dat=" + mall.Url + "wfx/Service.aspx }", service);
        }
    }
}
