/*
 * Walks the personal centre as two seeded accounts use it: a plain member, and an agent test
 * account that also sees the debug-log switch. Each test starts its own session and moves through
 * pages with command steps, checking the text of each resulting screen. Some steps go straight to
 * the server's HTTP API or its in-memory store to set up or verify state that the screens alone do
 * not show. Store writes are made while holding Store.Sync. JpegSize supports the upload test by
 * reading the pixel size of the image fetched back from the server.
 */
using System.Net.Http;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MallTests
{
    /// <summary>
    /// The personal centre (issue 8): profile, favourites, vouchers, agent pages and withdrawals, free-take, scan
    /// and the debug log, through the app as a person uses it.
    /// </summary>
    public class PersonalTests
    {
        [Fact]
        public void E1_CentreShowsTheProfileAndOrderBadgesAndOpensItsEntries()
        {
            // The plain member has one pending-payment order, two collected products and one
            // collected shop. Neither the VIP image nor the log switch lbl_Open appears for this
            // account.
            using var mall = Mall.SignedIn("13800138000", "abc123456");
            string screen = mall.Screen();
            Assert.Contains("Label lbl_username \"张伟\"", screen);
            Assert.Contains("Label lbl_Predeposit \"268.50\"", screen);
            Assert.Contains("Label lbl_CollectProductCount \"2\"", screen);
            Assert.Contains("Label lbl_CollectShopCount \"1\"", screen);
            Assert.Contains("Label lbl_Dfk \"1\"", screen);
            Assert.DoesNotContain("img_vip", screen);
            Assert.DoesNotContain("lbl_Open", screen);

            Assert.Contains("page MyVoucherPage", mall.Screen("tap stack_Voucher"));
            Assert.Contains("page PersonalPage", mall.Screen("tap img_Close"));
            // Only the version label's prefix is pinned, not the number after it.
            Assert.Contains("page VersionPage", mall.Screen("tap Stack_GYWM"));
            Assert.Contains("Label lbl_Version \"版本号：", mall.Screen());
            mall.Do("tap img_Close");
            // This member is not an agent, so the agent entry opens NoAgentPage. The earnings
            // entry only raises an alert, which is dismissed with its cancel button.
            Assert.Contains("page NoAgentPage", mall.Screen("tap stack_Agent"));
            mall.Do("tap img_Close");
            Assert.Contains("alert: 提示", mall.Screen("tap stack_Shouyi"));
            mall.Do("alert 取消");
            // The spread page shows the member's own login ID as the code.
            Assert.Contains("page MySpreadPage", mall.Screen("tap stack_TuiGuang"));
            Assert.Contains("Label lbl_Code \"13800138000\"", mall.Screen());
        }

        [Fact]
        public void E2_FavouriteShopsAndProductsAndVouchers()
        {
            using var mall = Mall.SignedIn("13800138000", "abc123456");
            string shops = mall.Screen("tap stack_Collect");
            Assert.Contains("Label lbl_Title \"收藏的店铺\"", shops);
            Assert.Contains("list_Shop (1 rows)", shops);
            Assert.Contains("海淘优选旗舰店", shops);
            // The collected shop opens its detail page; back returns to the list and img_Close to
            // the centre.
            mall.Do("row list_Shop 0");
            Assert.Contains("page ShopDetailsPage", mall.Screen());
            mall.Do("back");
            mall.Do("tap img_Close");

            string products = mall.Screen("tap stack_ShopCollect");
            Assert.Contains("Label lbl_Title \"收藏的商品\"", products);
            Assert.Contains("list_Product (2 rows)", products);
            Assert.Contains("意大利进口深度烘焙咖啡豆 500g", products);
            mall.Do("tap img_Close");

            // The voucher is granted through the server API, not the UI. The voucher list then
            // shows it with its threshold and discount.
            new HttpClient().GetStringAsync(mall.Url + "api/addmembervoucher/?memloginid=13800138000&VoucherGuid=d1a2b3c4-0001-4e5f-8a9b-0c1d2e3f4a01").Wait();
            string vouchers = mall.Screen("tap stack_Voucher");
            Assert.Contains("list_Voucher (1 rows)", vouchers);
            Assert.Contains("满99减10元", vouchers);
            Assert.Contains("满99可用", vouchers);
        }

        [Fact]
        public void E3_AgentWithdrawsToAlipayAndSeesTheRecord()
        {
            using var mall = Mall.SignedIn("ceshi-wang", "ceshi123");
            // The agent can withdraw 255.50, while the earnings page totals 355.50.
            Assert.Contains("Label lbl_Money \"255.50\"", mall.Screen("tap stack_Agent"));
            Assert.Contains("Label lbl_Total \"355.50\"", mall.Screen("tap stack_Shouyi"));
            mall.Do("tap img_Close");
            string form = mall.Screen("tap stack_Tixian");
            Assert.Contains("Label lbl_sum \"255.50\"", form);
            mall.Do("type ety_Number 20");
            mall.Do("type ety_AlipayName 王芳");
            mall.Do("type ety_AlipayNumber wangfang@mail.example");
            // Withdrawing 20 leaves 255.50 - 20 = 235.50 on the agent page.
            string after = mall.Screen("tap Grid_Submit");
            Assert.Contains("toast: 提交成功，请等待提现成功", after);
            Assert.Contains("Label lbl_Money \"235.50\"", after);
            string records = mall.Screen("tap stack_Record");
            Assert.Contains("list_Record (2 rows)", records);
            // The new record is row 0 of two. It shows the channel, the account, a time made of
            // digits, dashes, colons and spaces, the whole amount without decimals, and the
            // pending-audit status.
            Assert.Matches("\\[0\\] \"支付宝\", \"wangfang@mail.example\", \"[-0-9: ]+\", \"¥20\", \"审核中\"", records);
        }

        [Fact]
        public void E3_WithdrawalAmountRules()
        {
            using var mall = Mall.SignedIn("ceshi-wang", "ceshi123");
            mall.Do("tap stack_Agent");
            mall.Do("tap stack_Tixian");
            mall.Do("type ety_AlipayName 王芳");
            mall.Do("type ety_AlipayNumber wangfang@mail.example");
            // Each pair retypes the amount against a balance of 255.50. Text, a decimal and an
            // empty field fail the format check; 300 exceeds the balance; 5 is under the minimum
            // of 10; 25 passes both but is not a multiple of 10.
            foreach (var (amount, toast) in new[]
            {
                ("abc", "请输入正确的金额"),
                ("12.5", "请输入正确的金额"),
                ("", "请输入正确的金额"),
                ("300", "对不起，您输入的金额超出可提现金额"),
                ("5", "对不起，提现金额不能低于10元"),
                ("25", "对不起你的提现金额只能是10的整数倍"),
            })
            {
                mall.Do("type ety_Number " + amount);
                Assert.Contains("toast: " + toast, mall.Screen("tap Grid_Submit"));
            }
            // 30 is within the balance, at least 10 and a multiple of 10, so it is accepted.
            mall.Do("type ety_Number 30");
            Assert.Contains("toast: 提交成功，请等待提现成功", mall.Screen("tap Grid_Submit"));
        }

        [Fact]
        public void E3_WeChatWithdrawalUploadsTheResizedQrPhoto()
        {
            using var mall = Mall.SignedIn("ceshi-wang", "ceshi123");
            mall.Do("tap stack_Agent");
            mall.Do("tap stack_Tixian");
            mall.Do("tap Stack_WeChat");
            // Once WeChat is chosen, a valid amount alone is refused until a QR photo is given.
            Assert.Contains("toast: 请上传图片", mall.Screen("type ety_Number 10", "tap Grid_Submit"));

            string photo = Path.Combine(mall.DataDir, "qr.png");
            // A 1200 x 900 PNG is written into DataDir and handed to the app by the photo command.
            // Tapping lbl_postimg then shows it in img_Camera.
            File.WriteAllBytes(photo, MallServer.Areas.Images.Placeholder("qr", 1200, 900));
            mall.Do("photo " + photo);
            Assert.Contains("Image img_Camera (image)", mall.Screen("tap lbl_postimg"));
            Assert.Contains("toast: 提交成功，请等待提现成功", mall.Screen("tap Grid_Submit"));

            // Group 1 captures the URL of the uploaded image under /qrcode/ from record row 0.
            string url = Regex.Match(mall.Screen("tap stack_Record"), "\\[0\\] \"微信\", \"(http://[^\"]*/qrcode/[^\"]*)\"").Groups[1].Value;
            byte[] uploaded = new HttpClient().GetByteArrayAsync(url).Result;
            // The fetched file must be a 400 x 300 JPEG, a third of 1200 x 900 on each side, so
            // the 4:3 shape is kept.
            Assert.Equal((400, 300), JpegSize(uploaded));
        }

        [Fact]
        public void E4_FreeTakeShowsHelpersAndProductsAndClaimsOne()
        {
            using var mall = Mall.SignedIn("ceshi-wang", "ceshi123");
            string page = mall.Screen("tap Stack_MFN", "wait 2");
            // The counter shows three helpers out of ten.
            Assert.Contains("Label lbl_FreeNumber \"助力人数(3/10)\"", page);
            Assert.Contains("list_Data (3 rows)", page);
            // Row 0 needs three helpers, which the three on hand meet, so it offers the claim
            // button, with a remaining-days field of four digits. Row 1 needs five and still shows
            // the free-take button.
            Assert.Matches("\\[0\\] [^\n]*\"手工黑糖姜茶 12块装\", \"¥39.9\", \"3人助力可拿\", \"剩余\", \"\\d{4}\", \"天\"[^\n]*\"立即领取\"", page);
            Assert.Matches("\\[1\\] [^\n]*\"5人助力可拿\"[^\n]*\"免费拿\"", page);

            // The free-take button opens a poster whose registration link carries the agent's
            // login ID as its code.
            string poster = mall.Screen("tap 免费拿 1");
            Assert.Contains("Label lbl_Name \"新疆阿克苏薄皮核桃 1kg\"", poster);
            Assert.Contains("Spread/register.html?code=ceshi-wang", poster);
            mall.Do("tap img_Close");
            // Claiming asks for a spec first. Tapping it lists two choices, and row 1 picks the
            // second, which the server's claim record later stores as Spec.
            Assert.Contains("Label \"原味\"", mall.Screen("tap 立即领取"));
            Assert.Contains("list_spec (2 rows)", mall.Screen("tap 原味"));
            Assert.Contains("Label \"红枣\"", mall.Screen("row list_spec 1"));
            mall.FillAddress("王芳", "13900139000", "科苑路15号", 0, 0);
            string done = mall.Screen("tap btn_Submit");
            Assert.Contains("Label lbl_Title \"领取成功\"", done);
            Assert.Contains("Label lbl_Name \"手工黑糖姜茶 12块装\"", done);
            // After the success page is closed, the prize list holds the one claimed product.
            string prizes = mall.Screen("tap img_Close", "tap lbl_jiang");
            Assert.Contains("list_Data (1 rows)", prizes);
            Assert.Contains("手工黑糖姜茶 12块装", prizes);
            Assert.Contains("\"Spec\":\"红枣\"", new HttpClient().GetStringAsync(mall.Url + "api/FreenaProduct/MyFreenaProduct?memloginid=ceshi-wang").Result);
        }

        [Fact]
        public void E4_HelpersAreListedOnceAndAProductIsTakenOnce()
        {
            using var mall = Mall.SignedIn("ceshi-wang", "ceshi123");
            mall.Do("tap Stack_MFN");
            mall.Do("tap lbl_FreeNumber");
            mall.Do("tap lbl_jiang");
            // Before any claim, the prize list shows its empty message.
            Assert.Contains("您还没有领取免费商品哦", mall.Screen());
            // Opening the helper list again still shows four rows, so reopening does not add the
            // same helpers a second time.
            string again = mall.Screen("tap img_Close", "tap lbl_FreeNumber");
            Assert.Contains("listView_Vip (4 rows)", again);
            Assert.Contains("[0] \"13612345678\", \"2025/06/01\", \"等待助力\"", again);

            // The product is first claimed through the API, so the same claim through the form is
            // then refused.
            new HttpClient().GetStringAsync(mall.Url + "api/FreenaProduct/ReceiveFreeNaProduct20171101/?MemLoginID=ceshi-wang&productguid=0becd7b0-3898-4190-b9eb-dacc0cb1e29c&recivename=王芳&mobile=13900139000&address=x").Wait();
            mall.Do("tap lbl_shoplist");
            mall.Do("tap 立即领取");
            mall.FillAddress("王芳", "13900139000", "科苑路15号", 0, 0);
            Assert.Contains("toast: 对不起，领取商品失败", mall.Screen("tap btn_Submit"));
        }

        [Fact]
        public void E4_ProductsAndHelpersPageOnPastTheSecondPage()
        {
            using var mall = Mall.SignedIn("ceshi-wang", "ceshi123");
            // Twenty-two products and 22 helpers are added to the store while holding Store.Sync.
            lock (mall.Store.Sync)
            {
                for (int i = 0; i < 22; i++)
                {
                    mall.Store.Table("freeNaProducts").Add(new JObject { ["ProductGuid"] = "0becd7b0-3898-4190-b9eb-dacc0cb1e29c", ["Number"] = 3, ["EndTime"] = "2040-06-30T20:00:00" });
                    mall.Store.Table("spreadTeam").Add(new JObject { ["MemLoginID"] = "ceshi-wang", ["Member"] = "helper" + i, ["DownLoadDate"] = "2025-04-01T10:00:00", ["IsUser"] = "1" });
                }
            }
            // Pages hold ten rows. The 3 seeded products plus 22 make 25, loaded as 10, 20 and
            // then 25. The 4 seeded helpers plus 22 make 26, loaded as 10, 20 and then 26.
            Assert.Contains("list_Data (10 rows)", mall.Screen("tap Stack_MFN"));
            Assert.Contains("list_Data (20 rows)", mall.Screen("scroll list_Data 8"));
            Assert.Contains("list_Data (25 rows)", mall.Screen("scroll list_Data 18"));
            Assert.Contains("listView_Vip (10 rows)", mall.Screen("tap lbl_FreeNumber"));
            Assert.Contains("listView_Vip (20 rows)", mall.Screen("scroll listView_Vip 8"));
            Assert.Contains("listView_Vip (26 rows)", mall.Screen("scroll listView_Vip 18"));
        }

        [Fact]
        public void E4_CountdownRunsFromWhenTheProductsArrive()
        {
            using var mall = Mall.SignedIn("ceshi-wang", "ceshi123");
            // The end time is one hour ahead and written without a zone, so DateTime.Parse reads
            // it back as local time, like DateTime.Now.
            string endTime = DateTime.Now.AddHours(1).ToString("yyyy-MM-ddTHH:mm:ss");
            lock (mall.Store.Sync)
            {
                mall.Store.Find("freeNaProducts", "ProductGuid", "0becd7b0-3898-4190-b9eb-dacc0cb1e29c")["EndTime"] = endTime;
            }
            mall.Do("tap Stack_MFN");
            // The session spends 6 seconds on the poster, away from the list, before returning.
            mall.Do("tap 免费拿 1");
            mall.Do("wait 6");
            // Groups 1 to 3 capture hours, minutes and seconds from row 0, whose day field reads
            // 00 for an end one hour away.
            var time = Regex.Match(mall.Screen("tap img_Close", "wait 2"), "\\[0\\] [^\n]*\"剩余\", \"00\", \"天\", \"(\\d+)\", \":\", \"(\\d+)\", \":\", \"(\\d+)\"").Groups;
            // For example, 00:59:50 gives 0*3600 + 59*60 + 50 = 3590 seconds.
            double shown = int.Parse(time[1].Value) * 3600 + int.Parse(time[2].Value) * 60 + int.Parse(time[3].Value);
            double left = (DateTime.Parse(endTime) - DateTime.Now).TotalSeconds;
            // The shown remainder may trail the true one by up to 3 seconds or lead it by up to 2.
            Assert.InRange(shown, left - 3, left + 2);
        }

        [Fact]
        public void E5_ScanOpensTheResult()
        {
            using var mall = Mall.SignedIn("13800138000", "abc123456");
            // With nothing scanned, the scan icon leaves the centre open.
            mall.Do("tap ico_Scan");
            Assert.Contains("page PersonalPage", mall.Screen());
            // Scanned text opens the result page with the text after its prefix. A scanned URL
            // opens in Web_ScanUrl instead, with no text label.
            string text = mall.Screen("scan 优惠码 MALL-2017", "tap ico_Scan");
            Assert.Contains("page ScanResultPage", text);
            Assert.Contains("Label lbl_ScannResult \"已扫描的内容是：优惠码 MALL-2017\"", text);
            mall.Do("tap img_Close");
            string web = mall.Screen("scan https://mall.example/wfx/index.html?code=ceshi-wang", "tap ico_Scan");
            Assert.Contains("WebView Web_ScanUrl https://mall.example/wfx/index.html?code=ceshi-wang", web);
            Assert.DoesNotContain("lbl_ScannResult", web);
        }

        [Fact]
        public void A6_DebugLogForTestAccounts()
        {
            using var mall = Mall.SignedIn("ceshi-wang", "ceshi123");
            // This test account shows the log switch, starting with the open-log text, and the log
            // starts empty.
            Assert.Contains("Label lbl_Open \"开启日志\"", mall.Screen());
            Assert.Contains("toast: 日志为空", mall.Screen("tap lbl_look"));
            // The tap turns logging on, and the label changes to the close-log text.
            Assert.Contains("Label lbl_Open \"关闭日志\"", mall.Screen("tap lbl_Open"));
            // With the server stopped, opening the spread page fails. The log then holds the page
            // name Page1 and the fetch failure message.
            mall.StopServer();
            mall.Do("tap stack_TuiGuang");
            mall.Do("tap img_Close");
            string log = mall.Screen("tap lbl_look");
            Assert.Contains("page Page1", log);
            Assert.Contains("获取数据失败", log);
            mall.Do("tap img_Close");
            // Clearing empties the log again.
            Assert.Contains("toast: 日志为空", mall.Screen("tap lbl_clear", "tap lbl_look"));
        }

        [Fact]
        public void A3_FootersAndBackReachTheSharedPagesWithoutPushingThemTwice()
        {
            // Signed out, the category footer opens directly, while the cart footer needs a login
            // and back returns to the main page.
            using var mall = new Mall();
            Assert.Contains("page CategoryPage", mall.Screen("tap btn_Footer_cate"));
            Assert.Contains("page LoginPage", mall.Screen("tap btn_Footer_cart"));
            Assert.Contains("page MainPage", mall.Screen("back"));
            // After a banner and a web-page link are opened, the cart footer still leads to login,
            // and logging in lands on the cart that was asked for.
            mall.Do("tap " + mall.Url + "pay/ImgUpload/ad/home5.jpg");
            mall.Do("link " + mall.Url + "wfx/Active/jianguojie.html?norvirex=WHH=2");
            Assert.Contains("page LoginPage", mall.Screen("tap btn_Footer_cart"));
            Assert.Contains("page CartPage", mall.LogIn("13800138000", "abc123456"));
            mall.Do("tap btn_Footer_center");
            // Signing out from account management returns to the main page. The tip footer's agent
            // list opens without a login.
            Assert.Contains("page MainPage", mall.Screen("tap stack_AccountManage", "tap btn_SignOut"));
            Assert.Contains("page AgentListPage", mall.Screen("tap btn_Footer_tip"));
            Assert.Contains("page MainPage", mall.Screen("back"));
            Assert.Contains("page PersonalPage", mall.LogInFrom("center", "13800138000", "abc123456"));
            // Each footer tap must show its own page, including pages already opened earlier in
            // the loop.
            foreach (var (button, page) in new[]
            {
                ("cate", "CategoryPage"), ("center", "PersonalPage"), ("cart", "CartPage"), ("cate", "CategoryPage"), ("center", "PersonalPage"), ("tip", "AgentListPage"),
            })
            {
                Assert.Contains("page " + page, mall.Screen("tap btn_Footer_" + button));
            }
            // Each shared page was moved to the top, so the page under the agent list is the centre opened last.
            Assert.Contains("page PersonalPage", mall.Screen("back"));
            // Tapping the category footer and then back must reach the main page.
            Assert.Contains("page MainPage", mall.Screen("tap btn_Footer_cate", "back"));
        }

        /// <summary>Width and height from a JPEG's start-of-frame marker.</summary>
        static (int, int) JpegSize(byte[] jpeg)
        {
            // The file must start with the start-of-image marker FF D8 before segments are walked
            // from offset 2.
            Assert.True(jpeg[0] == 0xFF && jpeg[1] == 0xD8, "not a JPEG");
            // The bound at + 9 < Length keeps bytes up to at + 8 readable for a frame header.
            for (int at = 2; at + 9 < jpeg.Length;)
            {
                // Each segment is FF and a marker byte, then a big-endian length that counts its
                // own two bytes but not the marker pair.
                byte marker = jpeg[at + 1];
                int length = (jpeg[at + 2] << 8) | jpeg[at + 3];
                // Markers C0 to C3 start a frame, with height at +5 and width at +7, both
                // big-endian, returned as (width, height). For example, bytes 01 2C and 01 90 give
                // height 300 and width 400.
                if (marker >= 0xC0 && marker <= 0xC3)
                    return ((jpeg[at + 7] << 8) | jpeg[at + 8], (jpeg[at + 5] << 8) | jpeg[at + 6]);
                // Skips the marker pair and the counted length to reach the next segment.
                at += 2 + length;
            }
            // The test fails if the walk ends without a frame header.
            throw new Xunit.Sdk.XunitException("no frame in the JPEG");
        }
    }
}
