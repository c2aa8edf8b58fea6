/*
 * Drives a signed-in app session through the address book, the order lists with their centre
 * badges, and parcel tracking, checking the text that each screen step returns. Every test starts
 * a fresh session from the same seeded account. Counts such as two stored addresses, six orders or
 * three refund orders therefore hold at the start of each test and change only within it. A test
 * sends a sequence of command steps, reads the resulting screen, and checks its page name, labels,
 * list rows and toasts.
 */
using Xunit;

namespace MallTests
{
    /// <summary> Jobs C6-C8: addresses, my orders, parcel tracking. </summary>
    public class OrdersTests
    {
        [Fact] // C6
        public void Addresses_AddOneWithTheRegionPicker_ListsIt()
        {
            // The account starts with two stored addresses, and the new one is expected at row 0,
            // ahead of them.
            using var mall = Mall.SignedIn("13800138000", "abc123456");
            Assert.Contains("listView (2 rows)", mall.Screen("tap stack_Address"));
            Assert.Contains("lbl_Title \"添加收货地址\"", mall.Screen("tap btn_Add"));
            // The trailing pair of numbers picks region picker entries. With 0 and 1 the area
            // label must read the three region parts asserted next, and the picker panel st_top
            // must be gone once the choice is made.
            string picked = mall.FillAddress("王五", "13512345678", "车公庙泰然九路1号", 0, 1);
            Assert.Contains("lbl_Area \"广东省,深圳市,福田区\"", picked);
            Assert.DoesNotContain("st_top", picked);
            string list = mall.Screen("tap btn_Submit");
            Assert.Contains("page AddressPage", list);
            Assert.Contains("toast: 新增收货地址成功！", list);
            // The list row joins region and street with no separators, while the form label
            // separates the same region parts with commas.
            Assert.Contains("[0] \"王五\", \"13512345678\", \"广东省深圳市福田区车公庙泰然九路1号\"", list);
        }

        [Fact]
        public void Addresses_BlankFieldsABadMobileOrNoRegion_AreRefused()
        {
            using var mall = Mall.SignedIn("13800138000", "abc123456");
            mall.Do("tap stack_Address");
            // The first submit is on an empty form, so the combined required-fields toast comes
            // before any mobile check.
            Assert.Contains("toast: 请输入收货人、手机号、详细地址！", mall.Screen("tap btn_Add", "tap btn_Submit"));
            // Name, street and a seven-digit mobile are filled in, so only the mobile format is
            // refused here.
            Assert.Contains("toast: 手机格式错误，请重新输入！", mall.Screen("type ety_Name 王五", "type ety_Phone 1351234", "type ety_Address 泰然九路1号", "tap btn_Submit"));
            // With a valid mobile but no region, the refusal is the failure toast, and the form
            // page stays open instead of returning to the list.
            string noRegion = mall.Screen("type ety_Phone 13512345678", "tap btn_Submit");
            Assert.Contains("page OperationPage", noRegion);
            Assert.Contains("toast: 新增收货地址失败！", noRegion);
        }

        [Fact]
        public void Addresses_EditKeepsTheStoredDefaultFlagUntilItIsToggled()
        {
            using var mall = Mall.SignedIn("13800138000", "abc123456");
            mall.Do("tap stack_Address");
            // Row 1 is not the default address, so its form opens with the unchecked icon.
            string edit = mall.Screen("row listView 1");
            Assert.Contains("lbl_Title \"修改收货地址\"", edit);
            Assert.Contains("ety_Name \"张丽\"", edit);
            Assert.Contains("img_Default icon_CarNoCheck.png", edit);
            string list = mall.Screen("type ety_Name 张丽丽", "tap btn_Submit");
            Assert.Contains("toast: 修改收货地址成功！", list);
            Assert.Contains("[0] \"张伟\"", list);
            Assert.Contains("[1] \"张丽丽\"", list);
            // Saving a name change without touching the flag keeps the stored value rather than
            // setting it, and the rows keep their order.
            Assert.Contains("img_Default icon_CarNoCheck.png", mall.Screen("row listView 1"));

            // Row 0 is the default and opens checked. Tapping Stack_Default and saving clears it,
            // as the reopened form shows.
            Assert.Contains("img_Default icon_Check.png", mall.Screen("tap img_Close", "row listView 0"));
            mall.Do("tap Stack_Default");
            mall.Do("tap btn_Submit");
            Assert.Contains("img_Default icon_CarNoCheck.png", mall.Screen("row listView 0"));
        }

        [Fact] // C7
        public void Orders_EachListShowsTheOrdersOfItsStateAndTheBadgesCountThem()
        {
            using var mall = Mall.SignedIn("13800138000", "abc123456");
            // With no steps, Screen returns the centre the session starts on: each state badge
            // reads 1 and the refund badge reads 3.
            string centre = mall.Screen();
            Assert.Contains("lbl_Dfk \"1\"", centre);
            Assert.Contains("lbl_Dfh \"1\"", centre);
            Assert.Contains("lbl_Dsh \"1\"", centre);
            Assert.Contains("lbl_Dpj \"1\"", centre);
            Assert.Contains("lbl_Dtk \"3\"", centre);
            string all = mall.Screen("tap stack_All");
            Assert.Contains("lbl_Title \"全部订单\"", all);
            Assert.Contains("listView (6 rows)", all);
            // Row 3 lists both items of one order as name and quantity, joined by a full-width
            // comma, then the paid total.
            Assert.Contains("[3] \"订单号：201705250918453\", \"待收货\", \"意大利进口深度烘焙咖啡豆 500g ×1，新疆阿克苏薄皮核桃 1kg ×1\", \"实付：¥143.90\"", all);
            // back returns to the centre first, and the pending-payment list holds only the one
            // order its badge counted.
            string pay = mall.Screen("back", "tap btn_Dfk");
            Assert.Contains("lbl_Title \"待付款\"", pay);
            Assert.Contains("listView (1 rows)", pay);
            Assert.Contains("[0] \"订单号：201706011020301\", \"待付款\", \"丹麦风味黄油曲奇饼干 908g铁盒装 ×1\", \"实付：¥89.00\"", pay);
        }

        [Fact]
        public void Orders_AReviewNeedsItsTextAndLeavesPendingReview()
        {
            using var mall = Mall.SignedIn("13800138000", "abc123456");
            // The title carries how many orders already have feedback, 1 at the start.
            Assert.Contains("lbl_Title \"待评价（已评价1）\"", mall.Screen("tap btn_Dpj"));
            // Tapping the negative option puts the tick label right after it and not after the
            // positive one. The two regexes check this across the line break.
            string panel = mall.Screen("row listView 0", "tap 差评");
            Assert.Contains("Label \"手工黑糖姜茶 12块装 ×2\"", panel);
            Assert.Matches("Label \"差评\"\\s+Label \"✔\"", panel);
            Assert.DoesNotMatch("Label \"好评\"\\s+Label \"✔\"", panel);
            Assert.Contains("toast: 请填写评价内容", mall.Screen("tap btn_Comment"));
            // Once text is given the submit succeeds and the list empties. The centre then drops
            // the badge altogether rather than showing 0, and the title count goes from 1 to 2.
            string done = mall.Screen("type ety_Comment 姜味太淡", "tap btn_Comment");
            Assert.Contains("toast: 评价成功", done);
            Assert.Contains("listView (0 rows)", done);
            Assert.DoesNotContain("lbl_Dpj", mall.Screen("back"));
            Assert.Contains("lbl_Title \"待评价（已评价2）\"", mall.Screen("tap btn_Dpj"));
        }

        [Fact]
        public void Orders_ARefundIsAskedOnceWithAReason()
        {
            using var mall = Mall.SignedIn("13800138000", "abc123456");
            // Row 0 of the refund list is already refunding, so tapping it opens no refund panel.
            string refunds = mall.Screen("tap btn_Dtk", "row listView 0");
            Assert.Contains("[0] \"订单号：201705301101386\", \"退款中\"", refunds);
            Assert.DoesNotContain("st_Refund", refunds);
            Assert.Contains("list_Reason (4 rows)", mall.Screen("row listView 1"));
            Assert.Contains("toast: 请选择退款原因", mall.Screen("tap btn_Refund"));
            // Choosing reason 2 ticks only that row, and row 0 keeps the unchecked icon.
            string reason = mall.Screen("row list_Reason 2");
            Assert.Contains("[2] icon_Check.png, \"商品与描述不符\"", reason);
            Assert.Contains("[0] icon_CarNoCheck.png, \"不想要了\"", reason);
            // After the request, row 1 also reads refunding. The awaiting-shipment badge vanishes
            // from the centre, so the order asked for was the one it counted.
            string asked = mall.Screen("tap btn_Refund");
            Assert.Contains("toast: 退款申请已提交", asked);
            Assert.Contains("[1] \"订单号：201705281532102\", \"退款中\"", asked);
            Assert.DoesNotContain("lbl_Dfh", mall.Screen("back"));
        }

        [Fact] // C8
        public void Tracking_AShippedOrderShowsItsCarrierAndTracesNewestFirst()
        {
            using var mall = Mall.SignedIn("13800138000", "abc123456");
            string ems = mall.Screen("tap btn_Dsh", "row listView 0");
            Assert.Contains("page EmsDatePage", ems);
            Assert.Contains("lbl_ShopEmsName \"顺丰速运\"", ems);
            Assert.Contains("lbl_ShopEmsCode \"SF1402981234567\"", ems);
            Assert.Contains("listView (4 rows)", ems);
            // Traces run newest first: row 0 has the later timestamp and icon_pl, and the oldest,
            // row 3, has icon_pv.
            Assert.Contains("[0] icon_pl.png, \"【深圳市】快件交给 李师傅，正在派送途中（联系电话：13500135000）\", \"2017/05/26 10:05:00\"", ems);
            Assert.Contains("[3] icon_pv.png, \"【深圳市】顺丰速运 已收取快件\", \"2017/05/25 18:30:00\"", ems);
        }

        [Fact]
        public void Tracking_ANumberTheCourierDoesNotKnow_ShowsTheMessageOfItsCode()
        {
            using var mall = Mall.SignedIn("13800138000", "abc123456");
            // Row 5 of all orders has a number the courier lookup does not know. The page shows
            // the message for its code in lbl_Error and no trace list.
            string ems = mall.Screen("tap stack_All", "row listView 5");
            Assert.Contains("lbl_ShopEmsCode \"YT1000420551\"", ems);
            Assert.Contains("lbl_Error \"填写的物流单号可能有误（其他问题），请直接联系卖家确认。\"", ems);
            Assert.DoesNotContain("listView", ems);
        }
    }
}
