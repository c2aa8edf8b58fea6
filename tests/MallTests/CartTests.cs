using System.Net.Http;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MallTests
{
    /// <summary>
    /// Cart, order confirmation and payment (issue 5): the cart, the confirm-order page in cart and buy-now mode,
    /// WeChat Pay (the billing stand-in answers unpaid), the balance payment page and the agent package, through the
    /// app as a person uses it. Seed cart of 13800138000, latest first: 曲奇 ×2 (shop1, 79), 核桃 (shop1, 45.9),
    /// 洗发水 ×2 (shop2, 45), 蜂蜜 (shop1, cross-border, 128, tax 11.9), 护手霜 (shop2, sold out), and on page 2
    /// 保温杯 (shop3, 89). Freight: shop1 10 below 199, shop2 8 below 99; full reduction: shop1 10 from 150.
    /// </summary>
    public class CartTests
    {
        /// <summary>Starts the app, taps the footer's cart and logs in; the cart is then on screen.</summary>
        static Mall Cart(string account, string password)
        {
            // The caller owns the returned Mall and must dispose it; the tests do so with using.
            var mall = new Mall();
            Assert.Contains("page CartPage", mall.LogInFrom("cart", account, password));
            return mall;
        }

        /// <summary>Ticks the rows and checks out; the confirm-order page is then on screen.</summary>
        static string CheckOut(Mall mall, params int[] rows)
        {
            // Each tap toggles a row's tick, so a row listed twice ends up unticked.
            foreach (int row in rows)
            {
                mall.Do("tap img_Check " + row);
            }
            string screen = mall.Screen("tap btn_Settlement");
            Assert.Contains("page OrderDetailPage", screen);
            return screen;
        }

        static List<JObject> Orders(Mall mall, string tradeId)
        {
            lock (mall.Store.Sync)
            {
                // DeepClone gives copies, so later server writes do not change what the test
                // asserts on once the lock is released; an unknown trade id gives an empty list.
                return mall.Store.Where("orders", "TradeID", tradeId).Select(o => (JObject)o.DeepClone()).ToList();
            }
        }

        /// <summary>
        /// Answers the first quoted value after name, ending at the next quote, or an empty string
        /// when no such label is in the dump.
        /// </summary>
        static string Text(string screen, string name) => Regex.Match(screen, name + " \"([^\"]*)\"").Groups[1].Value;

        [Fact]
        public void C1_CartPagesTicksCountsAndChecksOut()
        {
            using var mall = Cart("13800138000", "abc123456");
            string screen = mall.Screen();
            // Page 1 of the cart has five rows; scrolling to row 4, the last, brings in 保温杯 from
            // page 2.
            Assert.Contains("listView (5 rows)", screen);
            Assert.Contains("丹麦风味黄油曲奇饼干 908g铁盒装", screen);
            mall.Do("scroll listView 4");
            Assert.Contains("316不锈钢保温杯 500ml", mall.Screen());

            mall.Do("tap img_Check 0");
            mall.Do("tap + 0");
            // Row 0's 曲奇 is raised from 2 to 3: 3 × 79 = 237. With 核桃 at 45.9 the total is 237 +
            // 45.9 = 282.9 over two ticked rows.
            screen = mall.Screen("tap img_Check 1");
            Assert.Contains("\"¥237\"", screen);
            Assert.Contains("Label lbl_Total \"合计 ¥282.9\"", screen);
            Assert.Contains("Button btn_Settlement \"结算(2)\"", screen);
            Assert.Contains("page OrderDetailPage", mall.Screen("tap btn_Settlement"));
        }

        [Fact]
        public void Cart_SelectAllFollowsItsIconAndDeleteResetsTheCount()
        {
            using var mall = Cart("13800138000", "abc123456");
            // Row 4 is the sold-out 护手霜, which cannot be ticked.
            Assert.Contains("toast: 亲，此商品已经售完。", mall.Screen("tap img_Check 4"));
            mall.Do("tap btn_CheckAll");
            mall.Do("tap ico_Search");
            mall.Do("back");
            // After the trip to search and back, this tap must leave all rows ticked: 4, because
            // the sold-out row is not counted.
            string screen = mall.Screen("tap btn_CheckAll");
            Assert.Contains("Image img_CheckAll icon_Check.png", screen);
            Assert.Contains("Button btn_Settlement \"结算(4)\"", screen);
            mall.Do("tap img_Check 1");
            // Unticking one row turns the select-all icon off, and ticking it again turns the icon
            // back on.
            Assert.Contains("Image img_CheckAll icon_CarNoCheck.png", mall.Screen());
            Assert.Contains("Image img_CheckAll icon_Check.png", mall.Screen("tap img_Check 1"));

            // Unticks all and enters edit mode, where deleting with nothing ticked is refused.
            mall.Do("tap btn_CheckAll");
            mall.Do("tap btn_Edit");
            Assert.Contains("toast: 请先勾选商品", mall.Screen("tap btn_Delete"));
            mall.Do("tap img_Check 0");
            mall.Do("tap img_Check 1");
            screen = mall.Screen("tap btn_Delete");
            Assert.Contains("删除成功", screen);
            // Deleting rows 0 and 1 leaves four of the six cart items, page 2's cup now among
            // them.
            Assert.Contains("listView (4 rows)", screen);
            Assert.DoesNotContain("丹麦风味黄油曲奇饼干", screen);
            mall.Do("tap btn_Complate");
            screen = mall.Screen();
            // Leaving edit mode resets the ticks to count 0 with the icon off; select-all then
            // ticks three, again skipping the sold-out row.
            Assert.Contains("Button btn_Settlement \"去结算(0)\"", screen);
            Assert.Contains("Image img_CheckAll icon_CarNoCheck.png", screen);
            Assert.Contains("Button btn_Settlement \"结算(3)\"", mall.Screen("tap btn_CheckAll"));
            mall.Do("tap btn_Edit");
            Assert.Contains("购物车还是空的", mall.Screen("tap btn_Delete"));
        }

        [Fact]
        public void Cart_MoveToFavouritesThenTheEmptyCartSuggestsProducts()
        {
            using var mall = Cart("ceshi-wang", "ceshi123");
            Assert.Contains("listView (1 rows)", mall.Screen());
            mall.Do("tap btn_Edit");
            mall.Do("tap img_Check 0");
            // btn_Collect moves the ticked row to favourites, which empties the cart, and the
            // empty cart suggests 坚果燕麦脆 400g.
            string screen = mall.Screen("tap btn_Collect");
            Assert.Contains("收藏成功", screen);
            Assert.Contains("购物车还是空的", screen);
            Assert.Contains("坚果燕麦脆 400g", screen);
            lock (mall.Store.Sync)
            {
                // The favourite must be stored for ceshi-wang under the product's guid.
                Assert.Contains(mall.Store.Where("collectProducts", "MemLoginID", "ceshi-wang"), c => (string)c["ProductGuid"] == "ae2eb154-7f15-4524-b4b9-b5df9e7769b1");
            }
            Assert.Contains("page ProductDetailsPage", mall.Screen("tap 坚果燕麦脆 400g"));
            Assert.Contains("Label lbl_Name \"坚果燕麦脆 400g\"", mall.Screen());
        }

        [Fact]
        public void C2_ConfirmOrderFromTheCartPlacesOneOrderPerShop()
        {
            using var mall = Cart("13800138000", "abc123456");
            // Rows 0 and 2 give 曲奇 2 × 79 = 158 (shop1) and 洗发水 2 × 45 = 90 (shop2). Both are
            // under their freight thresholds, so freight is 10 + 8 = 18. shop1's 158 reaches 150,
            // so the reduction is -10: 158 + 90 + 18 - 10 = 256.
            string screen = CheckOut(mall, 0, 2);
            Assert.Contains("Label lbl_UserName \"张伟\"", screen);
            Assert.Contains("Label lbl_UserAddress \"广东省深圳市南山区科苑路15号科兴科学园A栋\"", screen);
            Assert.Contains("Label lbl_EmsMomoney \"+18元\"", screen);
            Assert.Contains("Label lbl_active \"-10元\"", screen);
            Assert.Contains("Label lbl_sum \"256\"", screen);
            mall.Do("type ety_IDCard 11010519491231002X");
            mall.Do("tap lbl_cannel");

            // Stack_zfb picks the web payment, whose page address carries out_trade_no and
            // total_fee; the trade id is read from that address.
            mall.Do("tap Stack_zfb");
            screen = mall.Screen("tap btn_Submit");
            Assert.Contains("page PayPage", screen);
            string trade = Regex.Match(screen, @"out_trade_no=(\d+)&total_fee=256").Groups[1].Value;
            var orders = Orders(mall, trade);
            // One trade splits into one order per shop.
            Assert.Equal(2, orders.Count);
            Assert.Equal(new[] { "shop1", "shop2" }, orders.Select(o => (string)o["ProductList"][0]["ShopID"]).OrderBy(s => s));
            // The ordered items have left the cart.
            Assert.DoesNotContain("丹麦风味黄油曲奇饼干", mall.Screen("tap img_Close", "tap btn_Footer_cart"));
        }

        [Fact]
        public void OrderDetail_CrossBorderShopsNeedAValidIdCardThatIsKept()
        {
            using var mall = Cart("13800138000", "abc123456");
            // Row 3 is the cross-border 蜂蜜, so the page asks for an ID card, and submitting
            // without one is refused.
            string screen = CheckOut(mall, 3);
            Assert.Contains("MyEntry ety_IDCard", screen);
            Assert.Contains("toast: 请先输入身份证号和地址，才能提交订单", mall.Screen("tap btn_Submit"));
            mall.Do("type ety_IDCard 12345");
            // 12345 is refused as soon as the entry is confirmed with lbl_cannel.
            Assert.Contains("toast: 请输入正确的身份证号", mall.Screen("tap lbl_cannel"));
            mall.Do("type ety_IDCard 11010519491231002X");
            mall.Do("tap lbl_cannel");
            mall.Do("tap Stack_zfb");
            Assert.Contains("page PayPage", mall.Screen("tap btn_Submit"));
            // The valid number is saved on the member, so the next confirm page shows it as a
            // label instead of an entry.
            Assert.Equal("11010519491231002X", (string)mall.Member("13800138000")["IDCard"]);

            mall.Do("tap img_Close");
            mall.Do("tap btn_Footer_cart");
            screen = CheckOut(mall, 0);
            Assert.Contains("Label lbl_IDCard \"11010519491231002X\"", screen);
            Assert.DoesNotContain("MyEntry ety_IDCard", screen);
        }

        [Fact]
        public void OrderDetail_SelfPickupChargesNoFreightAndTheTaxOnce()
        {
            using var mall = Cart("13800138000", "abc123456");
            // Rows 0, 2 and 3 give goods of 158 + 90 + 128 = 376. shop1 holds 286, over 199, so it
            // pays no freight and gets -10; shop2's 90 pays 8, and the tax is 11.9: 376 + 11.9 + 8
            // - 10 = 385.9. Self-pickup drops the 8, giving 377.9.
            string screen = CheckOut(mall, 0, 2, 3);
            Assert.Contains("Label lbl_suifei \"¥11.9\"", screen);
            Assert.Contains("Label lbl_sum \"385.9\"", screen);
            Assert.Contains("Label lbl_sum \"377.9\"", mall.Screen("tap Stack_zt"));
            mall.Do("type ety_IDCard 11010519491231002X");
            mall.Do("tap lbl_cannel");
            mall.Do("tap Stack_ye");
            screen = mall.Screen("tap btn_Submit");
            Assert.Contains("Label lbl_Amount \"377.9\"", screen);
            var orders = Orders(mall, Text(screen, "lbl_OrderNumber"));
            // The tax is charged once, as DispatchPrice on one of the two orders; the other order
            // has 0.
            Assert.Equal(new[] { "0", "11.9" }, orders.Select(o => (string)o["DispatchPrice"]).OrderBy(s => s));

            mall.Do("type ety_PayPwd 123456");
            // The member's balance, 268.5 by C4's numbers, is below 377.9.
            Assert.Contains("toast: 账户余额不足", mall.Screen("tap btn_Pay"));
        }

        [Fact]
        public void OrderDetail_VoucherFollowsTheAmountAndCanBeLeftOut()
        {
            using var mall = Cart("13800138000", "abc123456");
            // Gives the member the voucher through the server's API, and Wait holds the test until
            // the call returns, before the confirm page is built.
            new HttpClient().GetStringAsync(mall.Url + "api/addmembervoucher/?memloginid=13800138000&VoucherGuid=d1a2b3c4-0001-4e5f-8a9b-0c1d2e3f4a01").Wait();
            mall.Do("tap + 1");
            mall.Do("tap + 1");
            // Row 1's 核桃 is raised to 3: 3 × 45.9 = 137.7. Freight is 10 (under 199), there is no
            // shop reduction (under 150), and the voucher 满99减10 takes 10: 137.7.
            string screen = CheckOut(mall, 1);
            Assert.Contains("Label lbl_Favorable \"满99减10\"", screen);
            Assert.Contains("Label lbl_sum \"137.7\"", screen);

            mall.Do("tap stack_Favorable");
            // List row 1 means no voucher: 137.7 + 10 freight = 147.7.
            screen = mall.Screen("row list_Voucher 1");
            Assert.Contains("Label lbl_Favorable \"不使用优惠券\"", screen);
            Assert.Contains("Label lbl_sum \"147.7\"", screen);

            mall.Do("tap stack_Favorable");
            mall.Do("row list_Voucher 0");
            // With the voucher picked again, the quantity drops to 2. 91.8 is under 99, so the
            // voucher no longer applies: 91.8 + 10 = 101.8.
            screen = mall.Screen("tap - 0");
            Assert.Contains("Label lbl_Favorable \"暂无优惠券\"", screen);
            Assert.Contains("Label lbl_sum \"101.8\"", screen);
        }

        [Fact]
        public void OrderDetail_APickedAddressStaysWhenAnotherIsAddedOrTheQuantityChanges()
        {
            using var mall = Cart("13800138000", "abc123456");
            // Buy now from row 2's product, then pick the second address in the list.
            mall.Do("tap img_Product 2");
            mall.Do("tap btn_Buy");
            mall.Do("tap Stack_Address");
            mall.Do("row listView 1");
            mall.Do("tap Stack_Address");
            mall.Do("tap btnAdd");
            mall.FillAddress("王五", "13512345678", "车公庙泰然九路1号", 0, 1);
            // Adding a new address and returning must not replace the picked address, and neither
            // may the quantity change that follows.
            Assert.Contains("Label lbl_UserName \"张丽\"", mall.Screen("tap btn_Submit"));
            string screen = mall.Screen("tap + 0");
            Assert.Contains("Label lbl_UserName \"张丽\"", screen);
            mall.Do("tap Stack_zfb");
            screen = mall.Screen("tap btn_Submit");
            // The placed order carries the name from the picked address.
            Assert.Equal("张丽", (string)Assert.Single(Orders(mall, Regex.Match(screen, @"out_trade_no=(\d+)").Groups[1].Value))["Name"]);
        }

        [Fact]
        public void OrderDetail_AQuoteInAProductNameStillPlacesTheOrder()
        {
            using var mall = new Mall();
            lock (mall.Store.Sync)
            {
                // The name is changed in the store before login so that the cart loads it; the
                // quote must survive into the stored order.
                mall.Store.Find("products", "Guid", "57ee05cd-e009-42c7-bebf-f20686734721")["Name"] = "洗发水 \"清爽型\"";
            }
            Assert.Contains("page CartPage", mall.LogInFrom("cart", "13800138000", "abc123456"));
            CheckOut(mall, 2);
            mall.Do("tap Stack_zfb");
            string screen = mall.Screen("tap btn_Submit");
            var order = Assert.Single(Orders(mall, Regex.Match(screen, @"out_trade_no=(\d+)").Groups[1].Value));
            Assert.Equal("洗发水 \"清爽型\"", (string)order["ProductList"][0]["Name"]);
        }

        [Fact]
        public void OrderDetail_AFailedSubmitCanBeRetried()
        {
            using var mall = Cart("13800138000", "abc123456");
            CheckOut(mall, 2);
            // With the server stopped, the submit fails.
            mall.StopServer();
            string screen = mall.Screen("tap btn_Submit");
            Assert.Contains("toast: 订单提交失败！", screen);
            // Line endings are normalized, and the button must still read exactly 提交订单 up to the
            // line's end, so the order can be submitted again.
            Assert.Contains("Button btn_Submit \"提交订单\"\n", screen.Replace("\r", ""));
        }

        [Fact]
        public void C3_WeChatPayStaysUnpaidUntilATestPaysIt()
        {
            using var mall = Cart("13800138000", "abc123456");
            // Row 2 alone gives 90 + 8 freight = 98. No payment is picked here, and the submit
            // opens the WeChat pay page.
            CheckOut(mall, 2);
            string screen = mall.Screen("tap btn_Submit");
            Assert.Contains("page WXPayPage", screen);
            Assert.Contains("Label lbl_OrderAmount \"98\"", screen);
            string orderNo = Text(screen, "lbl_OrderNo");

            // Tapping pay sends a PayReq. WeChatPay finds trade_state NOTPAY and answers
            // ErrUserCancel through WXPayEntryActivity, shown as the unpaid toast; the wait step
            // comes before the screen is read.
            Assert.Contains("toast: 未支付，订单号：" + orderNo + "，金额：98", mall.Screen("tap btn_Submit", "wait 2"));
            MallServer.Areas.WxPay.MarkPaid(mall.Store, orderNo);
            Assert.Contains("toast: 支付成功，订单号：" + orderNo, mall.Screen("tap btn_Submit", "wait 2"));
        }

        [Fact]
        public void C4_BuyNowPaysFromTheBalanceWithThePayPassword()
        {
            using var mall = Cart("13800138000", "abc123456");
            // Buy now on row 3's 蜂蜜: 128 + 11.9 tax + 10 freight (under 199) = 149.9.
            mall.Do("tap img_Product 3");
            string screen = mall.Screen("tap btn_Buy");
            Assert.Contains("page OrderDetailPage", screen);
            Assert.Contains("Label lbl_sum \"149.9\"", screen);
            mall.Do("type ety_IDCard 11010519491231002X");
            mall.Do("tap lbl_cannel");
            mall.Do("tap Stack_ye");
            screen = mall.Screen("tap btn_Submit");
            Assert.Contains("page PayPage", screen);
            Assert.Contains("Label lbl_Amount \"149.9\"", screen);
            string trade = Text(screen, "lbl_OrderNumber");

            // Empty and wrong pay passwords are refused before the right one, 123456, pays.
            Assert.Contains("toast: 支付密码不能为空。", mall.Screen("tap btn_Pay"));
            mall.Do("type ety_PayPwd 654321");
            Assert.Contains("toast: 密码错误", mall.Screen("tap btn_Pay"));
            mall.Do("type ety_PayPwd 123456");
            screen = mall.Screen("tap btn_Pay");
            Assert.Contains("支付成功", screen);
            Assert.Contains("page ProductDetailsPage", screen);
            // The balance falls from 268.5 to 118.6, and the order's PaymentStatus becomes 1.
            Assert.Equal(118.6m, (decimal)mall.Member("13800138000")["AdvancePayment"]);
            Assert.Equal(1, (int)Assert.Single(Orders(mall, trade))["PaymentStatus"]);
        }

        [Fact]
        public void C5_AgentPackageFromTheBalanceMakesAnAgent()
        {
            using var mall = Mall.SignedIn("zhaomin88", "zm123456");
            mall.Do("tap stack_Agent");
            string screen = mall.Screen("tap 立即开通代理");
            Assert.Contains("page AgentOrderPage", screen);
            Assert.Contains("Label lbl_ShopName \"399开通代理礼包\"", screen);
            Assert.Contains("Label lbl_ShopPrice \"¥399\"", screen);

            // Paying the 399 package from the balance leaves 201, so zhaomin88 held 600, and
            // isWDStore becomes 1.
            mall.Do("tap Stack_Ycalipy");
            mall.Do("tap Grid_Submit");
            mall.Do("type ety_Pwd 888888");
            screen = mall.Screen("tap 确定");
            Assert.Contains("page AgentListPage", screen);
            var member = mall.Member("zhaomin88");
            Assert.Equal(201m, (decimal)member["AdvancePayment"]);
            Assert.Equal(1, (int)member["isWDStore"]);
        }

        [Fact]
        public void AgentOrder_AlipayOpensTheWebPayWeChatStaysUnpaidAWrongPasswordAndAShortBalanceAreRefused()
        {
            using var mall = Mall.SignedIn("13800138000", "abc123456");
            mall.Do("tap stack_Agent");
            mall.Do("tap 立即开通代理");
            // The default payment opens the Alipay web page, with a trade number starting with T
            // and total_fee=399.
            string screen = mall.Screen("tap Grid_Submit");
            Assert.Contains("page PayPage", screen);
            Assert.Matches(@"WebView web_Pay http://127\.0\.0\.1:\d+/pay/alipay/Appdefault\.aspx\?subject=DTT\d+&out_trade_no=T\d+&total_fee=399", screen);

            mall.Do("tap img_Close");
            mall.Do("tap Stack_Wechat");
            // WeChat Pay answers unpaid, and the toast's trade number starts with T.
            Assert.Contains("toast: 未支付，订单号：T", mall.Screen("tap Grid_Submit", "wait 2"));
            mall.Do("tap Stack_Ycalipy");
            mall.Do("tap Grid_Submit");
            mall.Do("type ety_Pwd 000000");
            Assert.Contains("toast: 密码错误", mall.Screen("tap 确定"));
            // With the right password, the balance (268.5 by C4's numbers) is short of 399, and
            // the member stays a non-agent.
            Assert.Contains("toast: 账户余额不足", mall.Screen("type ety_Pwd 123456", "tap 确定"));
            Assert.Equal(0, (int)mall.Member("13800138000")["isWDStore"]);
        }
    }
}
