/*
 * Runs an order confirmation page in one of two modes: when the shopp collection holds cart items
 * it prices and submits a cart order split by shop, otherwise it loads the single product whose
 * guid, price and quantity come from LoginClass and submits one order. Each mode keeps its own
 * figures, the c-prefixed fields for the cart and the o-prefixed ones for the single product.
 * Every change of address, quantity, delivery choice or voucher recomputes goods + express −
 * DownMoney − voucher + SuiFei and writes it to lbl_sum. OnAppearing starts LoData once; it draws
 * the product rows and chains the default-address, fee, voucher and ID-card requests, whose
 * callbacks touch the UI through Device.BeginInvokeOnMainThread. Submitting may first bind an ID
 * card. SubmitOrder then builds JSON by hand, posts it, and on success replaces this page with the
 * payment page that matches the chosen payment option.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Helpers;
using Newtonsoft.Json;
using com.norvirex.mall.Models;
using com.norvirex.mall.Views.Shopping;
using com.norvirex.mall.Services;
using Newtonsoft.Json.Linq;
using com.norvirex.mall.Views.Pay;
using com.norvirex.mall.Views.PersonalCenter.AddressManage;
using System.Collections.ObjectModel;

namespace com.norvirex.mall.Views.OrderDetail
{
    using ShoppingCart = com.norvirex.mall.Models.ShoppingCart;

    public partial class OrderDetailPage : ContentPage
    {
        public string State { get; set; }

        /// <summary>
        /// Address code for single-product mode, sent as code in the shopfeetemplate request of
        /// DeilEmsMoneny. Once it is non-empty, DeilEmsMoneny and LoadDefaultAddress stop replacing
        /// the shown address with the default one, so a picked address survives later refreshes.
        /// </summary>
        public string oAddressCode { get; set; }

        /// <summary>
        /// Copied from the product response in LoData's single-product branch and written unquoted
        /// into the MarketPrice field of the single-product order JSON.
        /// </summary>
        public string MarketPrice { get; set; }

        /// <summary>
        /// Seller id of the single product, taken from product.MemLoginID. It goes into the
        /// shopfeetemplate URL in DeilEmsMoneny and into the ShopID field of the order JSON, and it
        /// stays null until the product response has been handled.
        /// </summary>
        public string ShopID { get; set; }

        /// <summary>
        /// ShopName, OriginalImge and ProductName are copied from the product response and only
        /// feed the single-product order JSON.
        /// </summary>
        public string ShopName { get; set; }

        public string OriginalImge { get; set; }

        public string ProductName { get; set; }

        /// <summary>
        /// Guid of the applied voucher, kept as text. GetVoucher presets it to the first returned
        /// voucher, a tap in list_Voucher replaces it, and it is empty when no voucher is
        /// available. Every order object sent to the server carries it, in both modes.
        /// </summary>
        public string VoucherGuid { get; set; }

        /// <summary>
        /// Cart items handed to the page. A non-empty collection switches every method into cart
        /// mode. The getter creates an empty collection on first read, so the many shopp.Count
        /// checks never meet null.
        /// </summary>
        public ObservableCollection<ShoppingCart> shopp
        {
            get
            {
                if (_shopp == null)
                {
                    _shopp = new ObservableCollection<ShoppingCart>();
                }
                return _shopp;
            }
            set
            {
                _shopp = value;
            }
        }

        /// <summary>
        /// Address code for cart mode, posted as code with the feetemplate request in GetEmsMoneny.
        /// It is set from the default address in LoData and again whenever a row of the address
        /// list is tapped.
        /// </summary>
        public string cAddressCode { get; set; }

        /// <summary>
        /// Body of the last cart fee request built by GetEmsMoneny, shaped as shopId,amount,items
        /// segments joined by |.
        /// </summary>
        public string cParams { get; set; }

        /// <summary>
        /// Address list last loaded by LoadAddress. The listView ItemTapped handler looks the
        /// tapped row up here by Guid, so this list must match what listView displays.
        /// </summary>
        public List<MemberAddress> QueryData
        {
            get
            {
                if (_QueryData == null)
                {
                    _QueryData = new List<MemberAddress>();
                }
                return _QueryData;
            }
            set
            {
                _QueryData = value;
            }
        }

        /// <summary>
        /// One entry per shop from the feetemplate response. GetEmsMoneny sums Express and
        /// DownMoney over all entries to get the cart totals, and SubmitOrder picks the entry whose
        /// Shop equals each group's ShopID to price that shop's order.
        /// </summary>
        public class cSet
        {
            public string Shop { get; set; }
            public decimal Express { get; set; }
            public decimal DownMoney { get; set; }
        }

        /// <summary>
        /// Comma-joined seller ids built in LoData, one per cart item, so the same id can repeat.
        /// It ends with a comma that LoDataIdCard strips before sending the list to IsKJGShop.
        /// </summary>
        public string Shopmemloginid = string.Empty;

        public string Source = string.Empty;

        /// <summary>
        /// Remark typed in single-product mode, sent as ClientToSellerMsg in the order2 payload.
        /// Cart mode keeps remarks on each ShoppingCart item instead.
        /// </summary>
        public string leirong = string.Empty;

        bool locker = true;

        /// <summary>
        /// Single-product figures: oamounta is price × quantity, oExpress and oDownMoney come from
        /// the shop fee response, and oAmount is the payable total shown in lbl_sum. These are
        /// nullable, so a null term makes the whole sum null.
        /// </summary>
        public decimal? oAmount = 0;

        public decimal? oamounta = 0;

        public decimal? oExpress = 0;

        public decimal? oDownMoney = 0;

        /// <summary>
        /// Sum of per-unit SuiFei × quantity over the whole order. It is added to whichever total
        /// is active and shown in lbl_suifei when it is above zero.
        /// </summary>
        public decimal? SuiFei = 0;

        /// <summary>
        /// ParValue of the applied voucher, subtracted from the active total. It is 0 when no
        /// voucher is available or when the appended no-voucher entry is tapped.
        /// </summary>
        public decimal? Vouchermoeny = 0;

        /// <summary>
        /// Cart figures: camounta is the sum of the items' BuySum from ShopSum, and cAmount is the
        /// cart's payable total. For example, camounta 100, totalExpress 10, totalDownMoney 5,
        /// Vouchermoeny 20 and SuiFei 3 give 100 + 10 − 5 − 20 + 3 = 88.
        /// </summary>
        public decimal? cAmount = 0;

        public decimal? camounta = 0;

        public decimal Taxation;

        /// <summary>
        /// Holds the latest fee response so SubmitOrder can split express and DownMoney by shop. It
        /// is empty until a response arrives, and the per-shop lookups then fall back to 0 through
        /// FirstOrDefault.
        /// </summary>
        List<cSet> cList = new List<cSet>();

        string pUrl = string.Empty;

        ObservableCollection<ShoppingCart> _shopp;

        /// <summary>
        /// Sums of Express and DownMoney over cList. Choosing self-pickup sets totalExpress to 0,
        /// and the next fee response after choosing delivery again restores it.
        /// </summary>
        decimal totalExpress;

        decimal totalDownMoney;

        /// <summary>
        /// Shared recognizer for the address, overlay-close, page-close and ID-card controls.
        /// Tgr_Tapped tells the sources apart by comparing sender.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();

        /// <summary>
        /// Shared recognizer for the delivery, payment, bk/gr/gs and voucher-summary stacks.
        /// Tap_Tapped dispatches by comparing sender with each stack.
        /// </summary>
        TapGestureRecognizer tap = new TapGestureRecognizer();

        public bool isHasAddress;

        List<MemberAddress> _QueryData;

        /// <summary>
        /// Lets OnAppearing run LoData only on the first appearance, so the rows appended to
        /// Stack_Bill are not added a second time when the page shows again after the add-address
        /// page.
        /// </summary>
        bool LoadLocker = true;

        /// <summary>
        /// True when the Stack_zt option is chosen. Express is then left out of every total and out
        /// of each shop's DispatchPrice in SubmitOrder.
        /// </summary>
        bool SinceFlag = false;

        /// <summary>
        /// BalanceFlag, WeChatFlag and AlipayFlag hold the payment choice, and Tap_Tapped always
        /// sets exactly one of them. SubmitOrder checks BalanceFlag first, then WeChatFlag, and
        /// sends anything else down the Alipay path.
        /// </summary>
        bool BalanceFlag = false;

        bool AlipayFlag = false;

        iHUD ihud = DependencyService.Get<iHUD>();

        /// <summary>
        /// Starts true while SinceFlag starts false, so delivery is the initial choice. The pair
        /// also stops Tap_Tapped from re-running the handler for the option that is already
        /// selected.
        /// </summary>
        bool ExpressFlag = true;

        /// <summary>
        /// Starts true, so the WeChat path is the default until another payment stack is tapped.
        /// </summary>
        bool WeChatFlag = true;

        public string strResult = string.Empty;

        /// <summary>
        /// Only wires gestures and list events; no data is requested here, because loading starts
        /// in OnAppearing.
        /// </summary>
        public OrderDetailPage()
        {
            InitializeComponent();

            // The navigation bar is hidden, so img_Close and the hardware back button handled in
            // OnBackButtonPressed are the ways off this page.
            NavigationPage.SetHasNavigationBar(this, false);

            tgr.Tapped += Tgr_Tapped;
            img_Buy_Close.GestureRecognizers.Add(tgr);
            lbl_cannel.GestureRecognizers.Add(tgr);
            lbl_Update.GestureRecognizers.Add(tgr);
            Stack_Address.GestureRecognizers.Add(tgr);
            img_Close.GestureRecognizers.Add(tgr);
            Stack_NoAddress.GestureRecognizers.Add(tgr);
            img_balk.GestureRecognizers.Add(tgr);
            st_black.GestureRecognizers.Add(tgr);
            // 提交订单
            btn_Submit.Clicked += Btn_Submit_Clicked;

            // ListView_ItemSelected only clears the selection so the same row can be tapped again.
            // The actual address choice happens in the ItemTapped handler further down.
            listView.ItemSelected += ListView_ItemSelected;
            // 输入优惠券选择
            list_Voucher.ItemSelected += List_Voucher_ItemSelected;
            // 优惠券选择
            list_Voucher.ItemTapped += (sender, e) => {
                // Applies the tapped voucher and recomputes the active total with its ParValue.
                // The no-voucher entry that GetVoucher appends has ParValue 0, so choosing it
                // removes the deduction while keeping the other terms.
                ShopVoucher voucher = (ShopVoucher)e.Item;
                VoucherGuid = voucher.VoucherGuid.ToString();

                Vouchermoeny = voucher.ParValue;
                if (shopp.Count > 0)
                {
                    // Self-pickup leaves the express term out. Otherwise totalExpress is added:
                    // camounta 100, ParValue 10, totalExpress 8, totalDownMoney 0 and SuiFei 0
                    // give 98.
                    if (SinceFlag)
                    {
                        cAmount = camounta - Vouchermoeny - totalDownMoney + SuiFei;

                        lbl_sum.Text = cAmount.ToString();
                    }
                    else
                    {
                        cAmount = camounta - Vouchermoeny + totalExpress - totalDownMoney + SuiFei;

                        lbl_sum.Text = cAmount.ToString();
                    }
                }
                else
                {
                    // Single-product mode follows the same rule with oExpress and oDownMoney
                    // instead of the cart totals.
                    if (SinceFlag)
                    {
                        oAmount = oamounta - oDownMoney - Vouchermoeny + SuiFei;

                        lbl_sum.Text = oAmount.ToString();
                    }
                    else
                    {
                        oAmount = oamounta + oExpress - oDownMoney - Vouchermoeny + SuiFei;

                        lbl_sum.Text = oAmount.ToString();
                    }
                }

                // ShopurlVoucher holds the text GetVoucher composed for each entry, so the summary
                // row now names the chosen voucher.
                lbl_Favorable.Text = voucher.ShopurlVoucher;

                st_black.IsVisible = false;

                st_Voucher.IsVisible = false;

                list_Voucher.IsVisible = false;

            };
            // 添加地址
            btnAdd.Clicked += (sender, e) =>
            {
                // When OperationPage raises pushData, the address list is reloaded so the new
                // address can be picked from listView.
                OperationPage opePage = new OperationPage() { OperationType = "add" };
                opePage.pushData += () =>
                {
                    LoadAddress();
                };

                ViewHelper.OpenPage(opePage, false);
            };
            // 设置地址
            listView.ItemTapped += (sender, e) =>
            {
                // Finds the tapped address in QueryData by Guid and shows it. The check on the
                // item type guards against taps on anything that is not a MemberAddress.
                if (e.Item != null && e.Item is MemberAddress)
                {
                    var selectedGuid = ((MemberAddress)e.Item).Guid;

                    foreach (MemberAddress address in QueryData)
                    {
                        if (address.Guid == selectedGuid)
                        {
                            lbl_UserName.Text = address.NAME;
                            lbl_UserPhone.Text = address.Mobile;
                            lbl_UserAddress.Text = address.AddressDesc;
                            // Both codes are set, so whichever mode is active uses the picked
                            // address for its fee request. A non-empty oAddressCode also stops
                            // DeilEmsMoneny from putting the default address back on screen.
                            cAddressCode = oAddressCode = address.AddressCode;
                        }
                    }

                    // Fees depend on the address code, so the active mode re-prices express and
                    // DownMoney right away.
                    if (shopp.Count > 0)
                    {
                        GetEmsMoneny();
                    }
                    else
                    {
                        DeilEmsMoneny();
                    }

                    st_black.IsVisible = false;

                    st_Address.IsVisible = false;
                }
            };
            #region 配送方式tap
            // The delivery, payment, bk/gr/gs and voucher-summary stacks all share one recognizer,
            // and Tap_Tapped handles them all.
            tap.Tapped += Tap_Tapped;
            Stack_Ems.GestureRecognizers.Add(tap);
            Stack_zt.GestureRecognizers.Add(tap);

            stack_Favorable.GestureRecognizers.Add(tap);

            Stack_ye.GestureRecognizers.Add(tap);
            Stack_wx.GestureRecognizers.Add(tap);
            Stack_zfb.GestureRecognizers.Add(tap);

            Stack_bk.GestureRecognizers.Add(tap);
            Stack_gr.GestureRecognizers.Add(tap);
            Stack_gs.GestureRecognizers.Add(tap);
            #endregion
        }

        /// <summary>
        /// Clearing the selection keeps no row highlighted and lets the same voucher be tapped
        /// twice; the ItemTapped handler in the constructor applies the choice.
        /// </summary>
        private void List_Voucher_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            list_Voucher.SelectedItem = null;
        }

        private void VoucherData()
        {

            AsyncMsg asyncmsg = new AsyncMsg();

            string urlPath = Common.appDomain + "account/GetMemberVoucher/" + LoginClass.Login_MemLoginID + "?money=" + camounta;

            asyncmsg.Completion += (senders, ee) =>
            {
                NetHelper.LoadTry<ShopVoucher>(senders, "shopvoucher");
            };
            NetHelper.GetStringByUrl(urlPath, asyncmsg);
        }

        /// <summary>
        /// Recomputes camounta and SuiFei from the cart and refreshes lbl_sum with the delivery
        /// formula. It reads each item's stored BuySum rather than multiplying price by quantity,
        /// so BuySum must already be current when it runs, as the quantity handlers in LoData
        /// ensure.
        /// </summary>
        private void ShopSum()
        {
            decimal? Amounts = 0;

            decimal iAmounts = new decimal();

            decimal? iSuiFei = 0;

            foreach (ShoppingCart item in shopp)
            {
                iAmounts = item.BuySum;
                Amounts += iAmounts;
                // An empty SuiFei is normalised to "0" on the item itself. SubmitOrder later calls
                // Convert.ToDecimal on every SuiFei, and that call would throw on an empty string.
                // Example: SuiFei "2.5" with BuyNumber 4 adds 10 to iSuiFei.
                if (string.IsNullOrEmpty(item.SuiFei))
                {
                    item.SuiFei = "0";
                }
                if (!string.IsNullOrEmpty(item.SuiFei))
                {
                    iSuiFei += Convert.ToDecimal(item.SuiFei) * item.BuyNumber;
                }
            }

            SuiFei = iSuiFei;

            camounta = Amounts;

            // totalExpress is always added here. After self-pickup was chosen, Tap_Tapped had
            // already set it to 0.
            cAmount = camounta + totalExpress - totalDownMoney - Vouchermoeny + SuiFei;

            // The SuiFei row is revealed only when the sum is positive; its text is set on the UI
            // thread together with the total.
            if (SuiFei > 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    stack_suifei.IsVisible = true;
                    lbl_suifei.Text = "¥" + SuiFei.ToString();
                });
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                lbl_sum.Text = cAmount.ToString();
            });
        }

        /// <summary>
        /// Dispatches every tap from the shared recognizer by comparing sender with each stack. The
        /// checks are separate ifs, but a sender matches at most one of them.
        /// </summary>
        void Tap_Tapped(object sender, EventArgs e)
        {
            // Acts only when delivery is not already chosen. The total is written at once with the
            // current express value, which is 0 after self-pickup. GetEmsMoneny or DeilEmsMoneny
            // then fetches the real express and rewrites lbl_sum when the response arrives.
            if (sender.Equals(Stack_Ems) && ExpressFlag == false)
            {
                ExpressFlag = true;
                SinceFlag = false;
                img_Ems.Source = "icon_Check.png";
                img_zt.Source = "icon_CarNoCheck.png";

                lbl_EmsMomoney.IsVisible = true;
                if (shopp.Count > 0)
                {
                    GetEmsMoneny();
                    lbl_sum.Text = camounta + totalExpress - totalDownMoney - Vouchermoeny + SuiFei + "";
                }
                else
                {
                    DeilEmsMoneny();
                    oAmount = oamounta + oExpress - oDownMoney - Vouchermoeny + SuiFei;
                    lbl_sum.Text = oAmount + "";
                }
            }
            // Zeroes the stored express for the active mode so later recalculations leave it out.
            // cList keeps its per-shop values, which SubmitOrder ignores while SinceFlag is true.
            if (sender.Equals(Stack_zt) && SinceFlag == false)
            {
                img_Ems.Source = "icon_CarNoCheck.png";
                img_zt.Source = "icon_Check.png";
                ExpressFlag = false;
                SinceFlag = true;
                lbl_EmsMomoney.IsVisible = false;
                if (shopp.Count > 0)
                {
                    totalExpress = 0;
                    lbl_sum.Text = camounta - totalDownMoney - Vouchermoeny + SuiFei + "";
                }
                else
                {
                    oExpress = 0;
                    oAmount = oamounta - oDownMoney - Vouchermoeny + SuiFei;
                    lbl_sum.Text = oAmount + "";
                }
            }
            // The three payment stacks are mutually exclusive. SubmitOrder reads only the flags;
            // the icons merely mirror them.
            if (sender.Equals(Stack_ye))
            {
                img_ye.Source = "icon_Check.png";
                img_wx.Source = "icon_CarNoCheck.png";
                img_zfb.Source = "icon_CarNoCheck.png";

                BalanceFlag = true;
                WeChatFlag = false;
                AlipayFlag = false;
            }
            if (sender.Equals(Stack_wx))
            {
                img_ye.Source = "icon_CarNoCheck.png";
                img_wx.Source = "icon_Check.png";
                img_zfb.Source = "icon_CarNoCheck.png";

                BalanceFlag = false;
                WeChatFlag = true;
                AlipayFlag = false;
            }
            if (sender.Equals(Stack_zfb))
            {
                img_ye.Source = "icon_CarNoCheck.png";
                img_wx.Source = "icon_CarNoCheck.png";
                img_zfb.Source = "icon_Check.png";

                BalanceFlag = false;
                WeChatFlag = false;
                AlipayFlag = true;
            }
            // The bk, gr and gs stacks only swap their check icons. No field records which one was
            // chosen, and none of the submitted payloads reflect it.
            if (sender.Equals(Stack_bk))
            {
                img_bk.Source = "icon_Check.png";
                img_gr.Source = "icon_CarNoCheck.png";
                img_gs.Source = "icon_CarNoCheck.png";
            }
            if (sender.Equals(Stack_gr))
            {
                img_bk.Source = "icon_CarNoCheck.png";
                img_gr.Source = "icon_Check.png";
                img_gs.Source = "icon_CarNoCheck.png";
            }
            if (sender.Equals(Stack_gs))
            {
                img_bk.Source = "icon_CarNoCheck.png";
                img_gr.Source = "icon_CarNoCheck.png";
                img_gs.Source = "icon_Check.png";
            }
            // The voucher overlay opens only when GetVoucher found vouchers. The check relies on
            // the exact placeholder text GetVoucher writes into lbl_Favorable when the list comes
            // back empty.
            if (sender.Equals(stack_Favorable))
            {
                if (!lbl_Favorable.Text.Equals("暂无优惠券"))
                {
                    st_black.IsVisible = true;
                    st_Voucher.IsVisible = true;
                    list_Voucher.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Clearing the selection lets the same address row be tapped again; the ItemTapped handler
        /// in the constructor does the work.
        /// </summary>
        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            listView.SelectedItem = null;
        }

        /// <summary>
        /// Escapes a value for use inside a hand-built JSON string literal. JsonConvert.ToString
        /// returns the value quoted and escaped, and Substring cuts off the outer quotes. Example:
        /// a"b becomes a\"b. A null value is treated as empty and yields an empty result.
        /// </summary>
        private static string JsonText(string value)
        {
            string quoted = JsonConvert.ToString(value ?? string.Empty);
            return quoted.Substring(1, quoted.Length - 2);
        }

        /// <summary>
        /// 拼接运费参数
        /// </summary>
        /// <param name="ShopID1"></param>
        /// <param name="cart"></param>
        /// <param name="tAmount"></param>
        /// <returns></returns>
        public string PlicingExpress(string ShopID1, ObservableCollection<ShoppingCart> cart, ref decimal tAmount)
        {
            // 拼接字符
            StringBuilder sb = new StringBuilder();

            // 根据商家ID获取该商家产品信息
            List<ShoppingCart> sc_list = cart.Where(t => t.ShopID == ShopID1).ToList();

            // Filters the cart to one shop, builds that shop's item list for the fee request and
            // returns its goods amount through tAmount, overwriting whatever the caller passed in.
            string xString = string.Empty;

            decimal xSum = 0;

            for (int i = 0; i < sc_list.Count; i++)
            {
                // Example: items g1 at 10 × 2 and g2 at 5 × 1 give xString g1￥2^g2￥1^ and xSum 25.
                xSum += sc_list[i].BuyPrice * sc_list[i].BuyNumber;
                // 运费参数变量
                xString += sc_list[i].ProductGuid + "￥" + sc_list[i].BuyNumber + "^";
            }

            sb.Append(xString);

            // Drops the trailing ^. The shop needs at least one item in cart, since otherwise
            // LastIndexOf returns −1 and StringBuilder.Remove throws ArgumentOutOfRangeException.
            // GetEmsMoneny only passes shop ids taken from the cart itself.
            sb.Remove(sb.ToString().LastIndexOf("^"), 1);

            tAmount = xSum;

            return sb.ToString();
        }

        /// <summary>
        /// 拼接购物车json
        /// </summary>
        /// <param name="ShopID1"></param>
        /// <param name="cart"></param>
        /// <param name="tAmount"></param>
        /// <param name="removeID"></param>
        /// <returns></returns>
        public string PlicingProducts(string ShopID1, List<ShoppingCart> cart, ref decimal tAmount, ref string removeID)
        {
            // 拼接字符
            StringBuilder sb = new StringBuilder();

            // 根据商家ID获取该商家产品信息
            List<ShoppingCart> sc_list = cart.Where(t => t.ShopID == ShopID1).ToList();

            // Same per-shop filtering as PlicingExpress, but it produces comma-joined product JSON
            // objects. The goods amount comes back through tAmount, and through removeID comes
            // MemLoginID~Guid pairs joined by |.
            decimal xSum = 0;

            string removeStr = string.Empty;

            for (int i = 0; i < sc_list.Count; i++)
            {
                xSum += sc_list[i].BuyPrice * sc_list[i].BuyNumber;

                // Example: two items with guids a and b of member m give removeStr m~a|m~b|, and
                // the final Substring leaves m~a|m~b.
                removeStr += sc_list[i].MemLoginID + "~" + sc_list[i].Guid + "|";

                sb.Append("{\"BuyPrice\":" + sc_list[i].BuyPrice + ",\"BuyNumber\":" + sc_list[i].BuyNumber + ",\"Attributes\":\"\",\"MarketPrice\":" + sc_list[i].MarketPrice +
                          ",\"SpecificationValue\":\"" + sc_list[i].SpecificationValue + "\",\"ExtensionAttriutes\":\"\",\"ShopName\":\"" + sc_list[i].ShopName +
                          "\",\"ChildSelected\":true,\"RepertoryNumber\":\"\",\"IsJoinActivity\":0,\"Name\":\"" + sc_list[i].Name + "\",\"ProductImg\":\"" + sc_list[i].OriginalImge +
                          "\",\"Guid\":\"" + Guid.NewGuid() + "\",\"RepertoryCount\":\"399\",\"ShopID\":\"" + sc_list[i].ShopID + "\",\"ProductGuid\":\"" + sc_list[i].ProductGuid + "\"" +
                          ",\"CreateTime\":\"" + DateTime.Now + "\",\"MemLoginID\":\"" + LoginClass.Login_MemLoginID + "\",\"SpecificationName\":\"" + sc_list[i].SpecificationName + "\"},");
            }

            // Removes the comma after the last object. As in PlicingExpress, at least one matching
            // item is required or Remove receives −1.
            sb.Remove(sb.ToString().LastIndexOf(","), 1);

            tAmount = xSum;

            removeID = removeStr.Substring(0, removeStr.Length - 1);

            return sb.ToString();

        }

        /// <summary>
        /// 提交订单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Btn_Submit_Clicked(object sender, EventArgs e)
        {

            // The button is disabled first so a second tap cannot start a parallel submit. Every
            // failure path below turns it back on, while success removes the page.
            btn_Submit.IsEnabled = false;

            // St_IDCard is shown by LoDataIdCard when IsKJGShop reports a non-zero KJGShopCount.
            // In that case the ID card has to be bound on the server before the order is created.
            if (St_IDCard.IsVisible)
            {
                // lbl_IDCard is filled either from the server's saved number or after the entered
                // number passes the regex in Tgr_Tapped. Tapping update clears it, so the user
                // must confirm a number again before submitting.
                if (string.IsNullOrWhiteSpace(lbl_IDCard.Text.ToString()))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("请先输入身份证号和地址，才能提交订单");
                    });

                    btn_Submit.IsEnabled = true;
                    return;
                }

                AsyncMsg cardMsg = new AsyncMsg();
                // The binding request carries the member id and the card number in the query
                // string. SubmitOrder runs only after the server answers with result 200.
                string carDPath = Common.appDomain + "IDCardBind/?memloginid=" + LoginClass.Login_MemLoginID + "&IDCard=" + lbl_IDCard.Text;

                cardMsg.Completion += (senders, ee) =>
                {
                    JObject jobbj = NetHelper.LoadTryTwo(senders.ToString());

                    // A result of 400 and any other value keep the page open with an error toast
                    // and the button re-enabled.
                    if (jobbj["result"].ToString() == "200")
                    {
                        SubmitOrder();
                    }
                    else if (jobbj["result"].ToString() == "400")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Error("绑定失败");
                        });

                        btn_Submit.IsEnabled = true;
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Error("绑定异常");
                        });

                        btn_Submit.IsEnabled = true;
                    }
                };

                // A cancelled request gets the same treatment as a failed one: an error and a
                // re-enabled button.
                cardMsg.Cancel += (senders, ee) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Error("订单提交失败！");
                        btn_Submit.IsEnabled = true;
                    });
                };

                NetHelper.GetStringByUrl(carDPath, cardMsg);

                // Returns here because SubmitOrder now continues from the completion callback
                // instead.
                return;
            }
            else
            {
                // Without the ID-card section the label is cleared, so the IDCard fields of the
                // order JSON go out empty.
                Device.BeginInvokeOnMainThread(() =>
                {
                    lbl_IDCard.Text = string.Empty;
                });

                SubmitOrder();
            }
        }

        /// <summary>
        /// Builds and posts the order for the active mode and payment choice. All three payment
        /// branches build identical payloads for the same mode and differ only in the page opened
        /// after success: PayPage with member id and password for BalanceFlag, WXPayPage with the
        /// displayed total for WeChatFlag, and PayPage in Agent mode with an Alipay URL otherwise.
        /// </summary>
        private void SubmitOrder()
        {
            // A blank name label means no address is shown, so the order is refused with a toast
            // and the button re-enabled.
            if (!string.IsNullOrWhiteSpace(lbl_UserName.Text.Trim()))
            {
                if (BalanceFlag)
                {
                    if (shopp.Count > 0)
                    {
                        // 生成订单号
                        DateTime dateTime = DateTime.Now;

                        // TradeID is a 16-character timestamp down to hundredths of a second. It
                        // is shared by every shop's order and handed to the payment page, while
                        // each shop gets its own OrderNumber with Common.getTreeNumRandom()
                        // appended.
                        string TradeID = dateTime.ToString("yyyyMMddHHmmssff");

                        // Groups the cart by ShopID; each group's BuyAmount is Σ BuyPrice ×
                        // BuyNumber, for example 10 × 2 + 5 × 1 = 25.
                        var query = shopp.GroupBy(x => x.ShopID, x => x)
                         .Select(x => new ShopAmount<string, decimal>(x.Key, x.Sum(s => s.BuyPrice * s.BuyNumber)));

                        StringBuilder sb = new StringBuilder();

                        foreach (var item in query)
                        {
                            var shopOrderNo = string.Empty;

                            dateTime = DateTime.Now;

                            shopOrderNo = dateTime.ToString("yyyyMMddHHmmssff") + Common.getTreeNumRandom();

                            List<ShoppingCart> scs = shopp.Where(t => t.ShopID == item.Key).ToList();

                            List<decimal> Expresss = cList.Where(t => t.Shop == item.Key).Select(t => t.Express).ToList();

                            List<decimal> DownMoneys = cList.Where(t => t.Shop == item.Key).Select(t => t.DownMoney).ToList();

                            // ShopExpress adds the shop's express, which is 0 for self-pickup or
                            // when cList has no entry for the shop, to its items' SuiFei ×
                            // BuyNumber. Example: express 8 and one item at SuiFei 1.5 × 2 give
                            // 11. With BuyAmount 100 and DownMoney 5, Shouldmoney = 100 + 11 − 5 =
                            // 106.
                            var ShopExpress = (SinceFlag ? 0 : Expresss.FirstOrDefault()) + scs.Sum(s => Convert.ToDecimal(s.SuiFei) * s.BuyNumber);

                            var ShopDownMoney = DownMoneys.FirstOrDefault();

                            var Feemoney = item.BuyAmount + ShopExpress;

                            decimal? Shouldmoney = Feemoney - ShopDownMoney;

                            // This local leirong shadows the field and collects this shop's
                            // product objects, each ending in a comma. SyncLeirong joins the
                            // non-empty remarks as Name:remark| and becomes ClientToSellerMsg.
                            string leirong = string.Empty;
                            string SyncLeirong = string.Empty;
                            foreach (ShoppingCart scitem in scs)
                            {
                                if (!string.IsNullOrEmpty(scitem.leirong))
                                {
                                    SyncLeirong += scitem.Name + ":" + scitem.leirong + "|";
                                }
                                leirong += "{\"BuyPrice\":" + scitem.BuyPrice + ",\"BuyNumber\":" + scitem.BuyNumber + ",\"Attributes\":\"\",\"MarketPrice\":" + scitem.MarketPrice +
                                          ",\"SpecificationValue\":\"" + JsonText(scitem.SpecificationValue) + "\",\"ExtensionAttriutes\":\"\",\"ShopName\":\"" + JsonText(scitem.ShopName) +
                                          "\",\"ChildSelected\":true,\"RepertoryNumber\":\"\",\"IsJoinActivity\":0,\"Name\":\"" + JsonText(scitem.Name) + "\",\"ProductImg\":\"" + scitem.OriginalImge +
                                          "\",\"Guid\":\"" + Guid.NewGuid() + "\",\"RepertoryCount\":\"399\",\"ShopID\":\"" + scitem.ShopID + "\",\"ProductGuid\":\"" + scitem.ProductGuid + "\"" +
                                          ",\"CreateTime\":\"" + DateTime.Now + "\",\"MemLoginID\":\"" + LoginClass.Login_MemLoginID + "\",\"SpecificationName\":\"" + JsonText(scitem.SpecificationName) + "\"},";
                            }

                            // The voucher is not subtracted from Shouldmoney. Instead VoucherGuid
                            // and VoucherMoney are written into every shop's order object, and
                            // OrderPrice repeats Shouldmoney.
                            sb.Append("{\"ShouldPayPrice\":\"" + Shouldmoney + "\",\"ClientToSellerMsg\":\"" + JsonText(SyncLeirong) + "\",\"ProductPrice\":\"" + item.BuyAmount + "\",\"Name\":\"" + JsonText(lbl_UserName.Text) + "\",\"OutOfStockOperate\":\"\",\"Email\":\"\",\"DispatchPrice\":\"" + ShopExpress +
                                      "\",\"OrderNumber\":\"" + shopOrderNo + "\",\"TradeID\":\"" + TradeID + "\",\"IDCard\":\"" + JsonText(lbl_IDCard.Text) + "\",\"VoucherGuid\":\"" + VoucherGuid + "\",\"VoucherMoney\":\"" + Vouchermoeny + "\",\"FullReceiveMoney\":\"" + ShopDownMoney + "\",\"Address\":\"" + JsonText(lbl_UserAddress.Text) +
                                      "\",\"Mobile\":\"" + JsonText(lbl_UserPhone.Text) + "\",\"MemLoginID\":\"" + LoginClass.Login_MemLoginID + "\",\"Postalcode\":\"\",\"OrderPrice\":\"" + Shouldmoney + "\",\"Tel\":\"\",\"RegionCode\":\"\",\"PostType\":\"2\",\"ProductList\":[");

                            sb.Append(leirong);

                            // Removes the comma after the last product object. Because leirong was
                            // appended last and is never empty, LastIndexOf finds that comma
                            // rather than one inside the header.
                            sb.Remove(sb.ToString().LastIndexOf(","), 1);

                            // A ~ separates the shop objects so they can be split and rejoined
                            // into a JSON array below.
                            sb.Append("]}~");
                        }

                        var jsonDatas = string.Empty;

                        // Example with two shops: sb is A~B~, Split gives A, B and an empty last
                        // part, the loop makes A,B,, and cutting two characters leaves A,B.
                        string[] jsonsingle = sb.ToString().Split('~');
                        for (int index = 0; index < jsonsingle.Count(); index++)
                        {
                            jsonDatas += jsonsingle[index] + ",";
                        }

                        jsonDatas = jsonDatas.Substring(0, jsonDatas.Length - 2);

                        AsyncMsg jsonorder = new AsyncMsg();

                        // All shop orders travel in one body whose JsonData array holds one object
                        // per shop.
                        string urljson = Common.appDomain + "orderNew20171025";

                        jsonorder.Completion += (tage, ee) =>
                        {
                            // Success is judged by whether the response text contains 200
                            // anywhere; any other answer shows an error and re-enables the button.
                            if (tage.ToString().Contains("200"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    // PayPage receives the member id, password and the shared
                                    // TradeID, so one payment covers every shop's order; this page
                                    // is then removed from the navigation stack.
                                    PayPage payPage = new PayPage();
                                    payPage.Memloginid = LoginClass.Login_MemLoginID;
                                    payPage.MemPwd = LoginClass.Login_Pwd;
                                    payPage.OrderNumber = TradeID;
                                    ViewHelper.OpenPage(payPage, false, true);
                                    ViewHelper.RemovePage(this);
                                });
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Error("订单创建失败！");
                                });

                                btn_Submit.IsEnabled = true;
                            }
                        };

                        jsonorder.Cancel += (tagess, ee) =>
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Error("订单提交失败！");
                                btn_Submit.IsEnabled = true;
                            });
                        };

                        NetHelper.Post_Data(urljson, "{\"JsonData\":[" + jsonDatas + "]}", jsonorder);

                        return;
                    }

                    // Single-product path. Its payload is one order object posted to order2,
                    // rather than a JsonData array.
                    AsyncMsg cmsg = new AsyncMsg();
                    string url = Common.appDomain + "order2";

                    // 生成订单号
                    DateTime dateTimes = DateTime.Now;

                    // OrderNumber and TradeID are set to this same value in the single-product
                    // payload.
                    string orderNo = dateTimes.ToString("yyyyMMddHHmmssff") + Common.getTreeNumRandom();

                    // ShouldPayPrice is the text of lbl_sum, the total as displayed, while
                    // ProductPrice, OrderPrice and BuyPrice are the raw LoginClass.Product_Price.
                    // FullReceiveMoney adds SuiFei to oDownMoney, whereas the cart branch puts
                    // SuiFei into DispatchPrice.
                    string objjson = "{\"ShouldPayPrice\":\"" + lbl_sum.Text + "\",\"ClientToSellerMsg\":\"" + JsonText(leirong) + "\",\"ProductPrice\":\"" + LoginClass.Product_Price + "\",\"Name\":\"" + JsonText(lbl_UserName.Text) +
                                     "\",\"OutOfStockOperate\":\"\",\"Email\":\"\",\"DispatchPrice\":\"" + oExpress + "\",\"OrderNumber\":\"" + orderNo + "\",\"TradeID\":\"" + orderNo + "\",\"IDCard\":\"" + JsonText(lbl_IDCard.Text) + "\",\"VoucherGuid\":\"" + VoucherGuid + "\",\"VoucherMoney\":\"" + Vouchermoeny +
                                     "\",\"FullReceiveMoney\":\"" + (oDownMoney + Convert.ToDecimal(SuiFei)) + "\",\"Address\":\"" + JsonText(lbl_UserAddress.Text) + "\",\"Mobile\":\"" + JsonText(lbl_UserPhone.Text) + "\",\"MemLoginID\":\"" + LoginClass.Login_MemLoginID +
                                     "\",\"Postalcode\":\"\",\"OrderPrice\":\"" + LoginClass.Product_Price + "\",\"Tel\":\"\",\"RegionCode\":\"\",\"ProductList\":[{\"BuyPrice\":" + LoginClass.Product_Price + ",\"BuyNumber\":" + LoginClass.Product_Qty +
                                     ",\"Attributes\":\"\",\"MarketPrice\":" + MarketPrice + ",\"SpecificationValue\":\"" + JsonText(LoginClass.Product_Spec) + "\",\"ExtensionAttriutes\":\"\",\"ShopName\":\"" + JsonText(ShopName) +
                                     "\",\"ChildSelected\":true,\"RepertoryNumber\":\"\",\"IsJoinActivity\":0,\"Name\":\"" + JsonText(ProductName) + "\",\"ProductImg\":\"" + OriginalImge + "\",\"Guid\":\"" + Guid.NewGuid() + "\",\"RepertoryCount\":\"399\",\"ShopID\":\"" +
                                     ShopID + "\",\"ProductGuid\":\"" + LoginClass.Product_Guid + "\",\"CreateTime\":\"" + DateTime.Now + "\",\"MemLoginID\":\"" + LoginClass.Login_MemLoginID + "\",\"SpecificationName\":\"" + JsonText(LoginClass.Product_Spec) + "\"}],\"PostType\":\"2\"}";

                    cmsg.Completion += (tage, ee) =>
                    {
                        // A response containing 200 opens payment; one containing 202 shows an
                        // error and re-enables the button. Both checks are substring matches on
                        // the whole response text.
                        if (tage.ToString().Contains("200"))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                PayPage payPage = new PayPage();
                                payPage.Memloginid = LoginClass.Login_MemLoginID;
                                payPage.MemPwd = LoginClass.Login_Pwd;
                                payPage.OrderNumber = orderNo;
                                ViewHelper.OpenPage(payPage, false);
                                ViewHelper.RemovePage(this);
                            });
                        }
                        if (tage.ToString().Contains("202"))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Error("创建订单失败！");
                            });

                            btn_Submit.IsEnabled = true;
                        }
                    };

                    cmsg.Cancel += (tagess, ee) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Error("订单提交失败！");
                            btn_Submit.IsEnabled = true;
                        });
                    };

                    // The JSON is URL-escaped and posted as the form field model.
                    NetHelper.Post_FormData(url, "model=" + Uri.EscapeDataString(objjson), cmsg);
                }
                else if (WeChatFlag)
                {
                    // WeChat path: both payloads are built exactly as in the BalanceFlag branch.
                    // On success WXPayPage opens with the order id and the amount parsed from
                    // lbl_sum.
                    if (shopp.Count > 0)
                    {
                        // 生成订单号
                        DateTime dateTime = DateTime.Now;

                        string TradeID = dateTime.ToString("yyyyMMddHHmmssff");

                        var query = shopp.GroupBy(x => x.ShopID, x => x)
                         .Select(x => new ShopAmount<string, decimal>(x.Key, x.Sum(s => s.BuyPrice * s.BuyNumber)));

                        StringBuilder sb = new StringBuilder();

                        foreach (var item in query)
                        {
                            var shopOrderNo = string.Empty;

                            dateTime = DateTime.Now;

                            shopOrderNo = dateTime.ToString("yyyyMMddHHmmssff") + Common.getTreeNumRandom();

                            List<ShoppingCart> scs = shopp.Where(t => t.ShopID == item.Key).ToList();

                            List<decimal> Expresss = cList.Where(t => t.Shop == item.Key).Select(t => t.Express).ToList();

                            List<decimal> DownMoneys = cList.Where(t => t.Shop == item.Key).Select(t => t.DownMoney).ToList();

                            var ShopExpress = (SinceFlag ? 0 : Expresss.FirstOrDefault()) + scs.Sum(s => Convert.ToDecimal(s.SuiFei) * s.BuyNumber);

                            var ShopDownMoney = DownMoneys.FirstOrDefault();

                            var Feemoney = item.BuyAmount + ShopExpress;

                            decimal? Shouldmoney = Feemoney - ShopDownMoney;

                            string leirong = string.Empty;
                            string SyncLeirong = string.Empty;
                            foreach (ShoppingCart scitem in scs)
                            {
                                if (!string.IsNullOrEmpty(scitem.leirong))
                                {
                                    SyncLeirong += scitem.Name + ":" + scitem.leirong + "|";
                                }

                                leirong += "{\"BuyPrice\":" + scitem.BuyPrice + ",\"BuyNumber\":" + scitem.BuyNumber + ",\"Attributes\":\"\",\"MarketPrice\":" + scitem.MarketPrice +
                                          ",\"SpecificationValue\":\"" + JsonText(scitem.SpecificationValue) + "\",\"ExtensionAttriutes\":\"\",\"ShopName\":\"" + JsonText(scitem.ShopName) +
                                          "\",\"ChildSelected\":true,\"RepertoryNumber\":\"\",\"IsJoinActivity\":0,\"Name\":\"" + JsonText(scitem.Name) + "\",\"ProductImg\":\"" + scitem.OriginalImge +
                                          "\",\"Guid\":\"" + Guid.NewGuid() + "\",\"RepertoryCount\":\"399\",\"ShopID\":\"" + scitem.ShopID + "\",\"ProductGuid\":\"" + scitem.ProductGuid + "\"" +
                                          ",\"CreateTime\":\"" + DateTime.Now + "\",\"MemLoginID\":\"" + LoginClass.Login_MemLoginID + "\",\"SpecificationName\":\"" + JsonText(scitem.SpecificationName) + "\"},";
                            }

                            sb.Append("{\"ShouldPayPrice\":\"" + Shouldmoney + "\",\"ClientToSellerMsg\":\"" + JsonText(SyncLeirong) + "\",\"ProductPrice\":\"" + item.BuyAmount + "\",\"Name\":\"" + JsonText(lbl_UserName.Text) + "\",\"OutOfStockOperate\":\"\",\"Email\":\"\",\"DispatchPrice\":\"" + ShopExpress +
                                      "\",\"OrderNumber\":\"" + shopOrderNo + "\",\"TradeID\":\"" + TradeID + "\",\"IDCard\":\"" + JsonText(lbl_IDCard.Text) + "\",\"VoucherGuid\":\"" + VoucherGuid + "\",\"VoucherMoney\":\"" + Vouchermoeny + "\",\"FullReceiveMoney\":\"" + ShopDownMoney + "\",\"Address\":\"" + JsonText(lbl_UserAddress.Text) +
                                      "\",\"Mobile\":\"" + JsonText(lbl_UserPhone.Text) + "\",\"MemLoginID\":\"" + LoginClass.Login_MemLoginID + "\",\"Postalcode\":\"\",\"OrderPrice\":\"" + Shouldmoney + "\",\"Tel\":\"\",\"RegionCode\":\"\",\"PostType\":\"2\",\"ProductList\":[");

                            sb.Append(leirong);

                            sb.Remove(sb.ToString().LastIndexOf(","), 1);

                            sb.Append("]}~");
                        }

                        var jsonDatas = string.Empty;

                        string[] jsonsingle = sb.ToString().Split('~');

                        for (int index = 0; index < jsonsingle.Count(); index++)
                        {
                            jsonDatas += jsonsingle[index] + ",";
                        }

                        jsonDatas = jsonDatas.Substring(0, jsonDatas.Length - 2);

                        AsyncMsg jsonorder = new AsyncMsg();

                        string urljson = Common.appDomain + "orderNew20171025";

                        jsonorder.Completion += (tage, ee) =>
                        {
                            if (tage.ToString().Contains("200"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    // Amount is parsed from the displayed total, so lbl_sum must
                                    // hold a plain decimal string; it is the cart total as last
                                    // recomputed, voucher included.
                                    ViewHelper.OpenPage(new WXPayPage()
                                    {
                                        OrderNo = TradeID,
                                        Amount = Convert.ToDecimal(lbl_sum.Text)

                                    }, false);
                                    ViewHelper.RemovePage(this);
                                });
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Error("订单创建失败！");
                                });

                                btn_Submit.IsEnabled = true;
                            }
                        };

                        jsonorder.Cancel += (tagess, ee) =>
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Error("订单提交失败！");
                                btn_Submit.IsEnabled = true;
                            });
                        };

                        NetHelper.Post_Data(urljson, "{\"JsonData\":[" + jsonDatas + "]}", jsonorder);

                        return;
                    }

                    AsyncMsg cmsg = new AsyncMsg();
                    string url = Common.appDomain + "order2";

                    // 生成订单号
                    DateTime dateTimes = DateTime.Now;

                    // This format keeps one fractional-second digit, so the timestamp part here is
                    // 15 characters rather than the 16 used by the other branches.
                    string orderNo = dateTimes.ToString("yyyyMMddHHmmssf") + Common.getTreeNumRandom();

                    string objjson = "{\"ShouldPayPrice\":\"" + lbl_sum.Text + "\",\"ClientToSellerMsg\":\"" + JsonText(leirong) + "\",\"ProductPrice\":\"" + LoginClass.Product_Price + "\",\"Name\":\"" + JsonText(lbl_UserName.Text) +
                                     "\",\"OutOfStockOperate\":\"\",\"Email\":\"\",\"DispatchPrice\":\"" + oExpress + "\",\"OrderNumber\":\"" + orderNo + "\",\"TradeID\":\"" + orderNo + "\",\"IDCard\":\"" + JsonText(lbl_IDCard.Text) + "\",\"VoucherGuid\":\"" + VoucherGuid + "\",\"VoucherMoney\":\"" + Vouchermoeny +
                                     "\",\"FullReceiveMoney\":\"" + (oDownMoney + Convert.ToDecimal(SuiFei)) + "\",\"Address\":\"" + JsonText(lbl_UserAddress.Text) + "\",\"Mobile\":\"" + JsonText(lbl_UserPhone.Text) + "\",\"MemLoginID\":\"" + LoginClass.Login_MemLoginID +
                                     "\",\"Postalcode\":\"\",\"OrderPrice\":\"" + LoginClass.Product_Price + "\",\"Tel\":\"\",\"RegionCode\":\"\",\"ProductList\":[{\"BuyPrice\":" + LoginClass.Product_Price + ",\"BuyNumber\":" + LoginClass.Product_Qty +
                                     ",\"Attributes\":\"\",\"MarketPrice\":" + MarketPrice + ",\"SpecificationValue\":\"" + JsonText(LoginClass.Product_Spec) + "\",\"ExtensionAttriutes\":\"\",\"ShopName\":\"" + JsonText(ShopName) +
                                     "\",\"ChildSelected\":true,\"RepertoryNumber\":\"\",\"IsJoinActivity\":0,\"Name\":\"" + JsonText(ProductName) + "\",\"ProductImg\":\"" + OriginalImge + "\",\"Guid\":\"" + Guid.NewGuid() + "\",\"RepertoryCount\":\"399\",\"ShopID\":\"" +
                                     ShopID + "\",\"ProductGuid\":\"" + LoginClass.Product_Guid + "\",\"CreateTime\":\"" + DateTime.Now + "\",\"MemLoginID\":\"" + LoginClass.Login_MemLoginID + "\",\"SpecificationName\":\"" + JsonText(LoginClass.Product_Spec) + "\"}],\"PostType\":\"2\"}";

                    cmsg.Completion += (tage, ee) =>
                    {
                        if (tage.ToString().Contains("200"))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ViewHelper.OpenPage(new WXPayPage()
                                {
                                    OrderNo = orderNo,
                                    Amount = Convert.ToDecimal(lbl_sum.Text)

                                }, false);
                                ViewHelper.RemovePage(this);
                            });
                        }
                        // On 202 this branch only re-enables the button and shows no message.
                        if (tage.ToString().Contains("202"))
                        {
                            btn_Submit.IsEnabled = true;
                        }
                    };
                    cmsg.Cancel += (tagess, ee) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Error("订单提交失败！");
                            btn_Submit.IsEnabled = true;
                        });
                    };
                    NetHelper.Post_FormData(url, "model=" + Uri.EscapeDataString(objjson), cmsg);
                }
                else
                {
                    // Alipay path, reached whenever neither BalanceFlag nor WeChatFlag is set.
                    if (shopp.Count > 0)
                    {
                        // 生成订单号
                        DateTime dateTime = DateTime.Now;

                        string TradeID = dateTime.ToString("yyyyMMddHHmmssff");

                        var query = shopp.GroupBy(x => x.ShopID, x => x)
                         .Select(x => new ShopAmount<string, decimal>(x.Key, x.Sum(s => s.BuyPrice * s.BuyNumber)));

                        StringBuilder sb = new StringBuilder();

                        foreach (var item in query)
                        {
                            dateTime = DateTime.Now;

                            // tradeids plays the part that shopOrderNo plays in the other two
                            // branches: the per-shop OrderNumber.
                            var tradeids = dateTime.ToString("yyyyMMddHHmmssff") + Common.getTreeNumRandom();

                            List<ShoppingCart> scs = shopp.Where(t => t.ShopID == item.Key).ToList();

                            List<decimal> Expresss = cList.Where(t => t.Shop == item.Key).Select(t => t.Express).ToList();

                            List<decimal> DownMoneys = cList.Where(t => t.Shop == item.Key).Select(t => t.DownMoney).ToList();

                            var ShopExpress = (SinceFlag ? 0 : Expresss.FirstOrDefault()) + scs.Sum(s => Convert.ToDecimal(s.SuiFei) * s.BuyNumber);

                            var ShopDownMoney = DownMoneys.FirstOrDefault();

                            var Feemoney = item.BuyAmount + ShopExpress;

                            decimal? Shouldmoney = Feemoney - ShopDownMoney;

                            string leirong = string.Empty;
                            string SyncLeirong = string.Empty;
                            foreach (ShoppingCart scitem in scs)
                            {
                                if (!string.IsNullOrEmpty(scitem.leirong))
                                {
                                    SyncLeirong += scitem.Name + ":" + scitem.leirong + "|";
                                }

                                leirong += "{\"BuyPrice\":" + scitem.BuyPrice + ",\"BuyNumber\":" + scitem.BuyNumber + ",\"Attributes\":\"\",\"MarketPrice\":" + scitem.MarketPrice +
                                          ",\"SpecificationValue\":\"" + JsonText(scitem.SpecificationValue) + "\",\"ExtensionAttriutes\":\"\",\"ShopName\":\"" + JsonText(scitem.ShopName) +
                                          "\",\"ChildSelected\":true,\"RepertoryNumber\":\"\",\"IsJoinActivity\":0,\"Name\":\"" + JsonText(scitem.Name) + "\",\"ProductImg\":\"" + scitem.OriginalImge +
                                          "\",\"Guid\":\"" + Guid.NewGuid() + "\",\"RepertoryCount\":\"399\",\"ShopID\":\"" + scitem.ShopID + "\",\"ProductGuid\":\"" + scitem.ProductGuid + "\"" +
                                          ",\"CreateTime\":\"" + DateTime.Now + "\",\"MemLoginID\":\"" + LoginClass.Login_MemLoginID + "\",\"SpecificationName\":\"" + JsonText(scitem.SpecificationName) + "\"},";
                            }

                            sb.Append("{\"ShouldPayPrice\":\"" + Shouldmoney + "\",\"ClientToSellerMsg\":\"" + JsonText(SyncLeirong) + "\",\"ProductPrice\":\"" + item.BuyAmount + "\",\"Name\":\"" + JsonText(lbl_UserName.Text) + "\",\"OutOfStockOperate\":\"\",\"Email\":\"\",\"DispatchPrice\":\"" + ShopExpress +
                                      "\",\"OrderNumber\":\"" + tradeids + "\",\"TradeID\":\"" + TradeID + "\",\"IDCard\":\"" + JsonText(lbl_IDCard.Text) + "\",\"VoucherGuid\":\"" + VoucherGuid + "\",\"VoucherMoney\":\"" + Vouchermoeny + "\",\"FullReceiveMoney\":\"" + ShopDownMoney + "\",\"Address\":\"" + JsonText(lbl_UserAddress.Text) +
                                      "\",\"Mobile\":\"" + JsonText(lbl_UserPhone.Text) + "\",\"MemLoginID\":\"" + LoginClass.Login_MemLoginID + "\",\"Postalcode\":\"\",\"OrderPrice\":\"" + Shouldmoney + "\",\"Tel\":\"\",\"RegionCode\":\"\",\"PostType\":\"2\",\"ProductList\":[");

                            sb.Append(leirong);

                            sb.Remove(sb.ToString().LastIndexOf(","), 1);

                            sb.Append("]}~");
                        }

                        var jsonDatas = string.Empty;

                        string[] jsonsingle = sb.ToString().Split('~');
                        for (int index = 0; index < jsonsingle.Count(); index++)
                        {
                            jsonDatas += jsonsingle[index] + ",";
                        }

                        jsonDatas = jsonDatas.Substring(0, jsonDatas.Length - 2);

                        AsyncMsg jsonorder = new AsyncMsg();

                        string urljson = Common.appDomain + "orderNew20171025";

                        jsonorder.Completion += (tage, ee) =>
                        {
                            if (tage.ToString().Contains("200"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    // subject is TD followed by TradeID. The URL passes TradeID as
                                    // out_trade_no and the displayed total as total_fee, and
                                    // PayPage is opened in Agent mode with that URL.
                                    string subject = "TD" + TradeID;

                                    PayPage payPage = new PayPage();

                                    payPage.Type = "Agent";
                                    payPage.url = Common.appPay + "alipay/Appdefault.aspx?subject=" + subject + "&out_trade_no=" + TradeID + "&total_fee=" + lbl_sum.Text + "";

                                    ViewHelper.OpenPage(payPage, false);
                                    ViewHelper.RemovePage(this);
                                });
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Error("订单创建失败！");
                                });

                                btn_Submit.IsEnabled = true;
                            }
                        };

                        jsonorder.Cancel += (tagess, ee) =>
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Error("订单提交失败！");
                                btn_Submit.IsEnabled = true;
                            });
                        };

                        NetHelper.Post_Data(urljson, "{\"JsonData\":[" + jsonDatas + "]}", jsonorder);

                        return;
                    }

                    AsyncMsg cmsg = new AsyncMsg();
                    string url = Common.appDomain + "order2";

                    // 生成订单号
                    DateTime dateTimes = DateTime.Now;

                    string orderNo = dateTimes.ToString("yyyyMMddHHmmssff") + Common.getTreeNumRandom();

                    string objjson = "{\"ShouldPayPrice\":\"" + lbl_sum.Text + "\",\"ClientToSellerMsg\":\"" + JsonText(leirong) + "\",\"ProductPrice\":\"" + LoginClass.Product_Price + "\",\"Name\":\"" + JsonText(lbl_UserName.Text) +
                                     "\",\"OutOfStockOperate\":\"\",\"Email\":\"\",\"DispatchPrice\":\"" + oExpress + "\",\"OrderNumber\":\"" + orderNo + "\",\"TradeID\":\"" + orderNo + "\",\"IDCard\":\"" + JsonText(lbl_IDCard.Text) + "\",\"VoucherGuid\":\"" + VoucherGuid + "\",\"VoucherMoney\":\"" + Vouchermoeny +
                                     "\",\"FullReceiveMoney\":\"" + (oDownMoney + Convert.ToDecimal(SuiFei)) + "\",\"Address\":\"" + JsonText(lbl_UserAddress.Text) + "\",\"Mobile\":\"" + JsonText(lbl_UserPhone.Text) + "\",\"MemLoginID\":\"" + LoginClass.Login_MemLoginID +
                                     "\",\"Postalcode\":\"\",\"OrderPrice\":\"" + LoginClass.Product_Price + "\",\"Tel\":\"\",\"RegionCode\":\"\",\"ProductList\":[{\"BuyPrice\":" + LoginClass.Product_Price + ",\"BuyNumber\":" + LoginClass.Product_Qty +
                                     ",\"Attributes\":\"\",\"MarketPrice\":" + MarketPrice + ",\"SpecificationValue\":\"" + JsonText(LoginClass.Product_Spec) + "\",\"ExtensionAttriutes\":\"\",\"ShopName\":\"" + JsonText(ShopName) +
                                     "\",\"ChildSelected\":true,\"RepertoryNumber\":\"\",\"IsJoinActivity\":0,\"Name\":\"" + JsonText(ProductName) + "\",\"ProductImg\":\"" + OriginalImge + "\",\"Guid\":\"" + Guid.NewGuid() + "\",\"RepertoryCount\":\"399\",\"ShopID\":\"" +
                                     ShopID + "\",\"ProductGuid\":\"" + LoginClass.Product_Guid + "\",\"CreateTime\":\"" + DateTime.Now + "\",\"MemLoginID\":\"" + LoginClass.Login_MemLoginID + "\",\"SpecificationName\":\"" + JsonText(LoginClass.Product_Spec) + "\"}],\"PostType\":\"2\"}";

                    cmsg.Completion += (tage, ee) =>
                    {
                        if (tage.ToString().Contains("200"))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // Same URL shape as the cart branch, built from the single order
                                // number.
                                string subject = "TD" + orderNo;

                                PayPage payPage = new PayPage();

                                payPage.Type = "Agent";
                                payPage.url = Common.appPay + "alipay/Appdefault.aspx?subject=" + subject + "&out_trade_no=" + orderNo + "&total_fee=" + lbl_sum.Text + "";

                                ViewHelper.OpenPage(payPage, false);
                                ViewHelper.RemovePage(this);
                            });
                        }
                        if (tage.ToString().Contains("202"))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Error("创建订单失败！");

                            });

                            btn_Submit.IsEnabled = true;
                        }
                    };
                    cmsg.Cancel += (tagess, ee) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Error("订单提交失败！");
                            btn_Submit.IsEnabled = true;
                        });
                    };
                    NetHelper.Post_FormData(url, "model=" + Uri.EscapeDataString(objjson), cmsg);
                }
            }
            else
            {
                // Reached when no address name is shown; the order is not sent.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("请选择一个收货地址，再提交订单！");
                });

                btn_Submit.IsEnabled = true;
            }
        }

        /// <summary>
        /// LoadDefaultAddress runs on every appearance, so an address added on OperationPage can
        /// show up, but it leaves an already chosen address alone. LoData is guarded by LoadLocker
        /// and runs once.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            LoadDefaultAddress();

            if (LoadLocker)
            {
                LoData();
                LoadLocker = false;
            }
        }

        /// <summary>
        /// Draws the order rows and starts the request chain for the active mode. Cart mode sums
        /// totals, draws one row per item, then fetches the default address whose code feeds
        /// GetEmsMoneny and GetVoucher. Single mode first fetches the product, then draws its row
        /// and sets the product fields, and only after that fetches the default address and the
        /// ID-card status.
        /// </summary>
        void LoData()
        {
            if (shopp.Count > 0)
            {
                ShopSum();

                foreach (ShoppingCart item in shopp)
                {
                    // Appended synchronously, outside the queued UI work, so LoDataIdCard below
                    // already sees every seller id.
                    Shopmemloginid = Shopmemloginid + item.ShopID + ",";

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // BuySum is reset to price × quantity when the row is drawn; the quantity
                        // handlers below keep it in step before they call ShopSum.
                        item.BuySum = item.BuyPrice * item.BuyNumber;

                        Label ShopPrice = new Label()
                        {
                            Text = "¥" + item.BuySum.ToString(),
                            FontSize = 14,
                            TextColor = Color.FromHex("#af2828"),

                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            VerticalOptions = LayoutOptions.End

                        };

                        
                        //数量增加
                        Label lbl_add = new Label()
                        {
                            Text = "+",
                            TextColor = Color.FromHex("#363636"),
                            FontSize = 18,

                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalTextAlignment = TextAlignment.Center

                        };

                        //数量减少
                        Label lbl_Reduce = new Label()
                        {
                            Text = "-",
                            TextColor = Color.FromHex("#363636"),
                            FontSize = 18,

                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalTextAlignment = TextAlignment.Center
                        };

                        //数量
                        Label lbl_Number = new Label()
                        {
                            Text = item.BuyNumber.ToString(),
                            FontSize = 14,
                            TextColor = Color.FromHex("#363636"),

                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalTextAlignment = TextAlignment.Center
                        };

                        StackLayout stack_Quantity = new StackLayout()
                        {
                            Orientation = StackOrientation.Horizontal,
                            Spacing = 10,
                            HorizontalOptions = LayoutOptions.EndAndExpand

                        };

                        // BindingContext ties the remark entry to its cart item so the TextChanged
                        // handler can find that item again.
                        Controls.MyEntry ety_Purpose = new Controls.MyEntry()
                        {
                            Text = "",
                            HeightRequest= App.ScreenWidth/10,
                            TextColor = Color.FromHex("#363636"),
                            FontSize = 12,
                            Placeholder = "有什么话想对卖家说的呢？",
                            PlaceholderColor = Color.FromHex("#e4e4e4"),
                            BindingContext = item
                        };

                        // Stores the remark on every cart entry with the same Guid; SubmitOrder
                        // later reads item.leirong into ClientToSellerMsg.
                        ety_Purpose.TextChanged += (sendersd, e) => {

                            var st = (Controls.MyEntry)sendersd;

                            var cartItem = (ShoppingCart)st.BindingContext;

                            string remark = e.NewTextValue;

                            foreach (var ss in shopp)
                            {
                                if (ss.Guid.Equals(cartItem.Guid))
                                {
                                    ss.leirong = remark;
                                }
                            }
                        };

                        StackLayout stack_Purpose = new StackLayout()
                        {
                            Orientation = StackOrientation.Horizontal,
                            Spacing = 3
                        };
                        stack_Purpose.HeightRequest = App.ScreenWidth/10;

                        stack_Purpose.Children.Add(new Xamarin.Forms.Label()
                        {
                            Text = "备注",
                            TextColor = Color.FromHex("#363636"),
                            FontSize = 12,

                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalTextAlignment = TextAlignment.Center
                        });

                        stack_Purpose.Children.Add(ety_Purpose);

                        stack_Quantity.Children.Add(lbl_Reduce);
                        stack_Quantity.Children.Add(lbl_Number);
                        stack_Quantity.Children.Add(lbl_add);

                        // A local recognizer per row, shadowing the tap field, so each row's
                        // handler captures its own item and labels.
                        TapGestureRecognizer tap = new TapGestureRecognizer();
                        lbl_add.GestureRecognizers.Add(tap);
                        lbl_Reduce.GestureRecognizers.Add(tap);

                        tap.Tapped += (sender, e) =>
                        {
                            if (sender.Equals(lbl_add))
                            {
                                // Increase is capped at RepertoryCount and decrease stops at 1.
                                // After either change ShopSum refreshes camounta, GetEmsMoneny
                                // re-prices express for the new quantities, and GetVoucher queries
                                // with the camounta that ShopSum has just updated.
                                if (item.BuyNumber < item.RepertoryCount)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        item.BuyNumber += 1;
                                        item.BuySum = item.BuyPrice * item.BuyNumber;
                                        ShopPrice.Text = "¥" + item.BuySum.ToString();
                                        lbl_suifei.Text = "¥" + SuiFei.ToString();
                                        lbl_Number.Text = item.BuyNumber.ToString();

                                        ShopSum();
                                        GetEmsMoneny();
                                        GetVoucher();
                                    });
                                }
                            }

                            if (sender.Equals(lbl_Reduce))
                            {
                                if (item.BuyNumber > 1)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        item.BuyNumber -= 1;
                                        item.BuySum = item.BuyPrice * item.BuyNumber;
                                        lbl_Number.Text = item.BuyNumber.ToString();
                                        ShopPrice.Text = "¥" + item.BuySum.ToString();
                                        lbl_Number.Text = item.BuyNumber.ToString();

                                        ShopSum();
                                        GetEmsMoneny();
                                        GetVoucher();
                                    });
                                }
                            }
                        };

                        //产品图片
                        StackLayout stack_box = new StackLayout()
                        {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                        };

                        stack_box.Children.Add(new Xamarin.Forms.Image
                        {
                            Source = item.OriginalImge,
                            HeightRequest = App.ScreenWidth/4,
                            WidthRequest = App.ScreenWidth/4
                        });

                        ////产品详情
                        StackLayout stack_Products = new StackLayout()
                        {
                            Orientation = StackOrientation.Vertical,
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        };

                        stack_Products.Children.Add(new Xamarin.Forms.Label//名称
                        {
                            Text = item.Name,
                            TextColor = Color.FromHex("#363636"),
                            HorizontalOptions = LayoutOptions.Start,
                            FontSize = 14
                        });

                        //价格和数量组件
                        StackLayout stack_PQ = new StackLayout()
                        {
                            Orientation = StackOrientation.Horizontal,
                        };
                        stack_PQ.Children.Add(ShopPrice);

                        Frame Fame_stack_Quantitys = new Frame()
                        {
                            Padding = new Thickness(5,0,5,0),
                            HeightRequest = App.ScreenWidth/10,
                            BackgroundColor = Color.White,
                            OutlineColor = Color.Silver,
                            Content = stack_Quantity,
                            HasShadow = false
                        };
                        stack_PQ.Children.Add(Fame_stack_Quantitys);

                        stack_Products.Children.Add(stack_PQ);

                        stack_box.Children.Add(stack_Products);

                        Label lbl_Line = new Label()
                        {
                            BackgroundColor = Color.FromHex("#e4e4e4"),
                            HeightRequest = 1,
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        };

                        StackLayout stackAll = new StackLayout();

                        stackAll.Children.Add(stack_box);
                        stackAll.Children.Add(stack_Purpose);
                        stackAll.Children.Add(lbl_Line);

                        Stack_Bill.Children.Add(stackAll);

                    });
                }



                // Default-address fetch for cart mode. Its AddressCode becomes cAddressCode before
                // GetEmsMoneny runs, so the first fee request uses it.
                AsyncMsg asyncmsg = new AsyncMsg();

                string urlPath = Common.appDomain + "getmemberaddressisdefault/?GetMemberAddressIsDefault&MemLoginID=" + LoginClass.Login_MemLoginID;

                asyncmsg.Completion += (senders1, ee1) =>
                {
                    JObject job = NetHelper.LoadTryTwo(senders1.ToString());

                    // Data deserialises to null when the member has no default address. Vouchers
                    // are still loaded in that case, but no fee request is sent.
                    MemberAddress model = JsonConvert.DeserializeObject<MemberAddress>(job["Data"].ToString());

                    if (model != null)
                    {
                        cAddressCode = model.AddressCode;

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // 设置地址
                            Stack_Address.IsVisible = true;

                            Stack_NoAddress.IsVisible = false;

                            lbl_UserName.Text = model.NAME;

                            lbl_UserPhone.Text = model.Mobile;

                            lbl_UserAddress.Text = model.AddressDesc;

                            GetEmsMoneny();

                            GetVoucher();
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("请设置默认地址！");
                            // 设置地址
                            Stack_Address.IsVisible = false;

                            Stack_NoAddress.IsVisible = true;

                            // 设置优惠券
                            GetVoucher();
                        });
                    }

                };

                NetHelper.GetStringByUrl(urlPath, asyncmsg);
                // Called right after the request starts rather than from its callback, because it
                // only needs Shopmemloginid, which is already complete here.
                LoDataIdCard();
            }
            else
            {
                // Single-product mode: the product guid, price and quantity are read from
                // LoginClass, and the price found there is used instead of the product's own
                // ShopPrice.
                string id = LoginClass.Product_Guid;

                string strPrice = LoginClass.Product_Price;

                string strQty = LoginClass.Product_Qty;

                AsyncMsg asyncmsg = new AsyncMsg();

                string urlPath = Common.appDomain + "product/" + id;

                asyncmsg.Completion += (senders, ee) =>
                {
                    JObject job = NetHelper.LoadTryTwo(senders.ToString());

                    com.norvirex.mall.Models.Product product = JsonConvert.DeserializeObject<com.norvirex.mall.Models.Product>(job["ProductInfo"].ToString());
                    Shopmemloginid = Shopmemloginid + product.MemLoginID + ",";
                    // ShopPrice is replaced with the LoginClass price, so both the row and
                    // oamounta use that price.
                    product.ShopPrice = Convert.ToDecimal(strPrice);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // SuiFei for the single product is its per-unit SuiFei × strQty, for
                        // example 3 × 2 = 6.
                        if (!string.IsNullOrEmpty(product.SuiFei) && Convert.ToDecimal(product.SuiFei) > 0)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                SuiFei = Convert.ToDecimal(product.SuiFei) * Convert.ToDecimal(strQty);
                                stack_suifei.IsVisible = true;
                                lbl_suifei.Text = "¥" + SuiFei.ToString();
                            });
                        }

                        Label ShopPrice = new Label()
                        {
                            Text = "¥" + product.ShopPrice.ToString(),
                            FontSize = 14,
                            TextColor = Color.FromHex("#af2828"),

                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            VerticalOptions = LayoutOptions.End

                        };
              
                        //增加数量
                        Label lbl_add = new Label()
                        {
                            Text = "+",
                            TextColor = Color.FromHex("#363636"),
                            FontSize = 18,

                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalTextAlignment = TextAlignment.Center

                        };

                        //减少数量
                        Label lbl_Reduce = new Label()
                        {
                            Text = "-",
                            TextColor = Color.FromHex("#363636"),
                            FontSize = 18,

                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalTextAlignment = TextAlignment.Center
                        };

                        //数量
                        Label lbl_Number = new Label()
                        {
                            Text = LoginClass.Product_Qty.ToString(),
                            FontSize = 14,
                            TextColor = Color.FromHex("#363636"),

                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalTextAlignment = TextAlignment.Center
                        };

                        StackLayout stack_Quantity = new StackLayout()
                        {
                            Orientation = StackOrientation.Horizontal,
                            Spacing = 10,
                            HorizontalOptions = LayoutOptions.EndAndExpand

                        };

                        stack_Quantity.Children.Add(lbl_Reduce);
                        stack_Quantity.Children.Add(lbl_Number);
                        stack_Quantity.Children.Add(lbl_add);

                        TapGestureRecognizer tap = new TapGestureRecognizer();
                        lbl_add.GestureRecognizers.Add(tap);
                        lbl_Reduce.GestureRecognizers.Add(tap);


                        tap.Tapped += (sender, e) =>
                        {
                            if (sender.Equals(lbl_add))
                            {
                                // Product_Qty is a string, and an empty one counts as 0 before
                                // parsing. Unlike cart mode, increases here are not capped by
                                // stock.
                                if (string.IsNullOrEmpty(LoginClass.Product_Qty))
                                {
                                    LoginClass.Product_Qty = "0";
                                }

                                var newQty = Convert.ToInt32(LoginClass.Product_Qty) + 1;

                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    lbl_Number.Text = newQty.ToString();

                                    // oamounta and SuiFei are recomputed from newQty and folded
                                    // into oAmount; then DeilEmsMoneny re-prices express and
                                    // GetVoucher re-queries with the new oamounta. Example:
                                    // ShopPrice 20, newQty 3 and SuiFei 1 give oamounta 60 and
                                    // SuiFei 3.
                                    oamounta = product.ShopPrice * newQty;

                                    if (string.IsNullOrEmpty(product.SuiFei))
                                    {
                                        product.SuiFei = "0";
                                    }
                                    SuiFei = Convert.ToDecimal(product.SuiFei) * newQty;

                                    lbl_suifei.Text = "¥" + SuiFei;

                                    oAmount = oamounta + oExpress - oDownMoney - Vouchermoeny + SuiFei;

                                    lbl_sum.Text = oAmount.ToString();

                                    DeilEmsMoneny();

                                    GetVoucher();
                                });

                                // Written back to LoginClass because DeilEmsMoneny and the
                                // single-product order JSON read the quantity from there.
                                LoginClass.Product_Qty = newQty.ToString();
                            }

                            if (sender.Equals(lbl_Reduce))
                            {
                                if (string.IsNullOrEmpty(LoginClass.Product_Qty))
                                {
                                    LoginClass.Product_Qty = "0";
                                }

                                // Decrease stops at 1; at 1 the tap does nothing.
                                if (Convert.ToInt32(LoginClass.Product_Qty) > 1)
                                {
                                    var newQty = Convert.ToInt32(LoginClass.Product_Qty) - 1;

                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        lbl_Number.Text = newQty.ToString();

                                        oamounta = product.ShopPrice * newQty;

                                        if (string.IsNullOrEmpty(product.SuiFei))
                                        {
                                            product.SuiFei = "0";
                                        }
                                        SuiFei = Convert.ToDecimal(product.SuiFei) * newQty;
                                        lbl_suifei.Text = "¥" + SuiFei;

                                        oAmount = oamounta + oExpress - oDownMoney - Vouchermoeny + SuiFei;

                                        lbl_sum.Text = oAmount.ToString();

                                        DeilEmsMoneny();

                                        GetVoucher();
                                    });

                                    LoginClass.Product_Qty = newQty.ToString();
                                }
                            }
                        };

                        StackLayout stack_box = new StackLayout()
                        {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                        };

                        stack_box.Children.Add(new Xamarin.Forms.Image
                        {
                            Source = LoginClass.Product_img,
                            HeightRequest = App.ScreenWidth/4,
                            WidthRequest = App.ScreenWidth/4

                        });

                        ////产品详情
                        StackLayout Product_box = new StackLayout()
                        {
                            Orientation = StackOrientation.Vertical,
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        };

                        Product_box.Children.Add(new Xamarin.Forms.Label//名称
                        {
                            Text = product.Name,
                            TextColor = Color.FromHex("#363636"),
                            HorizontalOptions = LayoutOptions.Start,
                            FontSize = 14
                        });


                        //价格数量组件
                        StackLayout stack_PQ = new StackLayout()
                        {
                            Orientation = StackOrientation.Horizontal
                        };

                        stack_PQ.Children.Add(ShopPrice);

                        Frame Fame_Quantity = new Frame()
                        {
                            HorizontalOptions = LayoutOptions.EndAndExpand,
                            Padding = new Thickness(5, 0, 5, 0),
                            HeightRequest = App.ScreenWidth/10,
                            BackgroundColor = Color.White,
                            OutlineColor = Color.Silver,
                            Content = stack_Quantity,
                            HasShadow = false
                        };

                        stack_PQ.Children.Add(Fame_Quantity);

                        Product_box.Children.Add(stack_PQ);

                        stack_box.Children.Add(Product_box);

                        //备注
                        Controls.MyEntry ety_Purpose = new Controls.MyEntry()
                        {
                            Text = "",
                            HeightRequest= App.ScreenWidth/10,
                            TextColor = Color.FromHex("#363636"),
                            FontSize = 12,
                            Placeholder = "有什么话想对卖家说的呢？",
                            PlaceholderColor = Color.FromHex("#e4e4e4")
                        };

                        // Single mode has one remark, kept in the leirong field.
                        ety_Purpose.TextChanged += (sendersd, e) => {

                           leirong = e.NewTextValue;
                        };

                        StackLayout stack_Purpose = new StackLayout()
                        {
                            Orientation = StackOrientation.Horizontal,
                            Spacing = 3
                        };
                        stack_Purpose.HeightRequest = App.ScreenWidth/10;

                        stack_Purpose.Children.Add(new Xamarin.Forms.Label()
                        {
                            Text = "备注",
                            TextColor = Color.FromHex("#363636"),
                            FontSize = 12,

                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalTextAlignment = TextAlignment.Center
                        });

                        stack_Purpose.Children.Add(ety_Purpose);

                        StackLayout stackall = new StackLayout();
                        stackall.Children.Add(stack_box);
                        stackall.Children.Add(stack_Purpose);

                        Stack_Bill.Children.Add(stackall);

                        // oamounta is set here from the LoginClass price and quantity, before the
                        // first DeilEmsMoneny and GetVoucher calls read it.
                        oamounta = Convert.ToDecimal(strPrice) * Convert.ToDecimal(strQty);

                        DeilEmsMoneny();

                        GetVoucher();

                    });

                    // These fields are set inside the product callback before the default-address
                    // request starts; SubmitOrder and DeilEmsMoneny read them.
                    MarketPrice = product.MarketPrice.ToString();
                    ShopID = product.MemLoginID;
                    ShopName = product.ShopName;
                    OriginalImge = product.OriginalImage;
                    ProductName = product.Name;

                    // The default address is fetched only after the product has arrived, so its
                    // DeilEmsMoneny call already has ShopID for the fee URL.
                    AsyncMsg asyncmsgsp = new AsyncMsg();

                    string urlPathsp = Common.appDomain + "getmemberaddressisdefault/?GetMemberAddressIsDefault&MemLoginID=" + LoginClass.Login_MemLoginID;

                    asyncmsgsp.Completion += (senders1, ee1) =>
                    {
                        JObject job1 = NetHelper.LoadTryTwo(senders1.ToString());

                        MemberAddress model = JsonConvert.DeserializeObject<MemberAddress>(job1["Data"].ToString());

                        if (model != null)
                        {
                            // oAddressCode is set before DeilEmsMoneny runs, so that method keeps
                            // the labels as drawn here and uses this code for the fee request.
                            oAddressCode = model.AddressCode;
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // 设置地址
                                Stack_Address.IsVisible = true;

                                Stack_NoAddress.IsVisible = false;

                                lbl_UserName.Text = model.NAME;

                                lbl_UserPhone.Text = model.Mobile;

                                lbl_UserAddress.Text = model.AddressDesc;

                                DeilEmsMoneny();
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // 设置地址
                                Stack_Address.IsVisible = false;

                                Stack_NoAddress.IsVisible = true;
                            });
                        }

                        // Runs here, after Shopmemloginid has received the product's seller id.
                        LoDataIdCard();
                    };

                    NetHelper.GetStringByUrl(urlPathsp, asyncmsgsp);
                };
                NetHelper.GetStringByUrl(urlPath, asyncmsg);

            }
        }

        /// <summary>
        /// Asks IsKJGShop about the sellers in Shopmemloginid. A KJGShopCount of 0 hides the
        /// ID-card section. Otherwise the section is shown: in entry mode when the server has no
        /// saved IDCard, or showing the saved number with the update option.
        /// </summary>
        private void LoDataIdCard()
        {
            if (Shopmemloginid.Length > 0)
            {
                if (!string.IsNullOrEmpty(Shopmemloginid))
                {
                    AsyncMsg cardMsg = new AsyncMsg();

                    // Strips the trailing comma, so A,B,A, becomes A,B,A. The field itself is
                    // changed, so this is meant to run once per load.
                    Shopmemloginid = Shopmemloginid.Remove(Shopmemloginid.Length - 1, 1);

                    string carDPath = Common.appDomain + "IsKJGShop/?memloginid=" + LoginClass.Login_MemLoginID + "&shopmemloginid=" + Shopmemloginid;

                    cardMsg.Completion += (senders, ee) =>
                    {
                        JObject jobj = NetHelper.LoadTryTwo(senders.ToString());

                        if (jobj["KJGShopCount"].ToString() == "0")
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                St_IDCard.IsVisible = false;
                            });
                        }
                        else
                        {
                            if (string.IsNullOrWhiteSpace(jobj["IDCard"].ToString()))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    St_IDCard.IsVisible = true;

                                    St_IDCard_update.IsVisible = false;

                                    St_IDCard_cannel.IsVisible = true;
                                });
                            }
                            else
                            {

                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    St_IDCard.IsVisible = true;

                                    St_IDCard_update.IsVisible = true;

                                    St_IDCard_cannel.IsVisible = false;

                                    lbl_IDCard.Text = jobj["IDCard"].ToString();
                                });
                            }
                        }

                    };

                    NetHelper.GetStringByUrl(carDPath, cardMsg);
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Handles the shared tgr recognizer by comparing sender. The overlays are plain stacks
        /// toggled with IsVisible, with st_black as their backdrop.
        /// </summary>
        void Tgr_Tapped(object sender, EventArgs e)
        {
            // Opens the address overlay and reloads the list so it reflects addresses added since
            // the page opened.
            if (sender.Equals(Stack_Address))
            {
                st_black.IsVisible = true;

                st_Address.IsVisible = true;

                LoadAddress();
            }

            if (sender.Equals(img_Buy_Close))
            {
                st_black.IsVisible = false;

                st_Address.IsVisible = false;
            }
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }

            if (sender.Equals(lbl_cannel))
            {
                // Accepts 15 digits, 18 digits, or 17 digits followed by a digit or X in either
                // case; seventeen digits then x passes, sixteen digits fail. Only a passing number
                // reaches lbl_IDCard, which is the value Btn_Submit_Clicked checks and sends.
                if (Regex.IsMatch(ety_IDCard.Text ?? string.Empty, @"^(^\d{15}$|^\d{18}$|^\d{17}(\d|X|x))$", RegexOptions.IgnoreCase))
                {
                    lbl_IDCard.Text = ety_IDCard.Text;

                    St_IDCard_cannel.IsVisible = false;

                    St_IDCard_update.IsVisible = true;
                }
                else
                {
                    ihud.Show_Toast("请输入正确的身份证号");
                }
            }

            if (sender.Equals(lbl_Update))
            {
                // Keeps the old number visible as the placeholder and clears the label, so submit
                // is refused until a new number is confirmed.
                ety_IDCard.Placeholder = lbl_IDCard.Text;

                lbl_IDCard.Text = string.Empty;

                St_IDCard_cannel.IsVisible = true;

                St_IDCard_update.IsVisible = false;
            }

            if (sender.Equals(Stack_NoAddress))
            {
                // Opens the add-address page with order set to add; when the page reappears,
                // OnAppearing calls LoadDefaultAddress again.
                ViewHelper.OpenPage(new OperationPage() { OperationType = "add", order = "add" });
            }

            if (sender.Equals(img_balk))
            {
                st_black.IsVisible = false;

                st_Voucher.IsVisible = false;

                list_Voucher.IsVisible = false;
            }

            // A tap on the backdrop closes the voucher and address overlays together.
            if (sender.Equals(st_black))
            {

                st_black.IsVisible = false;

                st_Voucher.IsVisible = false;

                list_Voucher.IsVisible = false;

                st_Address.IsVisible = false;
            }
        }

        /// <summary>
        /// Fetches all addresses of the member and binds them. QueryData is replaced too, so the
        /// tap handler searches the same list that is displayed.
        /// </summary>
        void LoadAddress()
        {
            AsyncMsg asyncmsg = new AsyncMsg();

            string id = LoginClass.Login_MemLoginID.ToString();
            string urlPath = Common.appDomain + "address/" + id;

            asyncmsg.Completion += (senders, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    List<MemberAddress> items = NetHelper.LoadTry<MemberAddress>(senders, "AddressList");

                    QueryData = items;

                    listView.ItemsSource = items;
                });
            };

            NetHelper.GetStringByUrl(urlPath, asyncmsg);
        }

        /// <summary>
        /// 加载默认地址
        /// </summary>
        void LoadDefaultAddress()
        {
            // Only refreshes the address labels and visibility and never sets an address code, so
            // fees are not re-priced from here.
            AsyncMsg asyncmsg = new AsyncMsg();
            string urlPath = Common.appDomain + "getmemberaddressisdefault/?GetMemberAddressIsDefault&MemLoginID=" + LoginClass.Login_MemLoginID;

            asyncmsg.Completion += (senders, ee) =>
            {
                JObject job = NetHelper.LoadTryTwo(senders.ToString());

                MemberAddress model = JsonConvert.DeserializeObject<MemberAddress>(job["Data"].ToString());

                // Once an address's code is set (the default's or a picked one's), that address stays
                // shown when the page appears again.
                if (model != null && string.IsNullOrEmpty(cAddressCode) && string.IsNullOrEmpty(oAddressCode))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        isHasAddress = true;
                        lbl_UserName.Text = model.NAME;
                        lbl_UserPhone.Text = model.Mobile;
                        lbl_UserAddress.Text = model.AddressDesc;
                        // 设置地址
                        Stack_NoAddress.IsVisible = false;
                        Stack_Address.IsVisible = true;
                    });
                }
                else if (model == null)
                {
                    // With no default address it clears isHasAddress and shows a toast. A non-null
                    // model while a code is already set changes nothing.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        isHasAddress = false;
                        ihud.Show_Toast("请先设置配送地址！");
                    });
                }
            };

            NetHelper.GetStringByUrl(urlPath, asyncmsg);
        }

        /// <summary>
        /// Pops to the root page instead of the previous one, and returns true so the platform's
        /// own back handling does not also run.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            ViewHelper.AppNavigationPage.Navigation.PopToRootAsync();

            return true;
        }

        /// <summary>
        /// 优惠券
        /// </summary>
        private void GetVoucher()
        {
            // Queries the vouchers the member can use for the current goods amount (camounta in
            // cart mode, oamounta otherwise), applies the first one returned, and fills
            // list_Voucher with all of them plus a no-voucher entry.
            if (shopp.Count > 0)
            {
                AsyncMsg asyncmsg = new AsyncMsg();

                string urlPath = Common.appDomain + "account/GetMemberVoucher/" + LoginClass.Login_MemLoginID + "?money=" + camounta;

                asyncmsg.Completion += (result, ee) =>
                {
                    JObject job = NetHelper.LoadTryTwo(result.ToString());

                    List<ShopVoucher> ShopVoucher = JsonConvert.DeserializeObject<List<ShopVoucher>>(job["DATA"].ToString());

                    if (ShopVoucher != null && ShopVoucher.Count > 0)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // The first voucher is applied right away: the total is recomputed
                            // with its ParValue, then Vouchermoeny and VoucherGuid are taken from
                            // it. Example: camounta 120, ParValue 10, totalExpress 8 and the rest
                            // 0 give 118.
                            lbl_Favorable.Text = "满" + ShopVoucher[0].ConditionsMoney + "减" + ShopVoucher[0].ParValue;

                            if (SinceFlag)
                            {
                                cAmount = camounta - ShopVoucher[0].ParValue - totalDownMoney + SuiFei;

                                lbl_sum.Text = cAmount.ToString();
                            }
                            else
                            {
                                cAmount = camounta - ShopVoucher[0].ParValue + totalExpress - totalDownMoney + SuiFei;

                                lbl_sum.Text = cAmount.ToString();
                            }


                            // 优惠券
                            Vouchermoeny = ShopVoucher[0].ParValue;

                            VoucherGuid = ShopVoucher[0].VoucherGuid.ToString();
                        });

                        // 优惠券
                        foreach (ShopVoucher item in ShopVoucher)
                        {
                            // Label text joins ConditionsMoney and ParValue, so 100 and 10 give
                            // 满100减10; the voucher tap handler copies it into lbl_Favorable.
                            item.ShopurlVoucher = "满" + item.ConditionsMoney + "减" + item.ParValue;
                        }

                        // The no-voucher entry with ParValue 0 is appended last, so index 0 stays
                        // the voucher that was applied automatically.
                        ShopVoucher.Add(new ShopVoucher { ShopurlVoucher = "不使用优惠券", ParValue=0 });

                        list_Voucher.ItemsSource = ShopVoucher;

                        lbl_Favorable.Text = "满" + ShopVoucher[0].ConditionsMoney + "减" + ShopVoucher[0].ParValue;
                    }
                    else
                    {
                        // No vouchers: the deduction and guid are cleared, the total is
                        // recomputed, and the summary gets the text that Tap_Tapped checks to keep
                        // the overlay closed.
                        Vouchermoeny = 0;

                        VoucherGuid = string.Empty;

                        cAmount = camounta + totalExpress - totalDownMoney - Vouchermoeny + SuiFei;

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lbl_sum.Text = cAmount.ToString();

                            lbl_Favorable.Text = "暂无优惠券";
                        });
                    }
                };

                NetHelper.GetStringByUrl(urlPath, asyncmsg);
            }
            else
            {
                AsyncMsg asyncmsg = new AsyncMsg();

                // Single-product mode asks with oamounta; the handling mirrors the cart branch but
                // uses oExpress and oDownMoney.
                string urlPath = Common.appDomain + "account/GetMemberVoucher/" + LoginClass.Login_MemLoginID + "?money=" + oamounta;

                asyncmsg.Completion += (senders, ee) =>
                {
                    JObject job = NetHelper.LoadTryTwo(senders.ToString());

                    List<ShopVoucher> ShopVoucher = JsonConvert.DeserializeObject<List<ShopVoucher>>(job["DATA"].ToString());

                    if (ShopVoucher != null && ShopVoucher.Count > 0)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lbl_Favorable.Text = "满" + ShopVoucher[0].ConditionsMoney + "减" + ShopVoucher[0].ParValue;

                            // Example: oamounta 60, oExpress 8, oDownMoney 5, ParValue 10 and
                            // SuiFei 3 give 56.
                            oAmount = oamounta + oExpress - oDownMoney - ShopVoucher[0].ParValue + SuiFei;

                            lbl_sum.Text = oAmount.ToString();

                            // 优惠券
                            Vouchermoeny = ShopVoucher[0].ParValue;

                            VoucherGuid = ShopVoucher[0].VoucherGuid.ToString();
                        });

                        // 优惠券
                        foreach (ShopVoucher item in ShopVoucher)
                        {
                            item.ShopurlVoucher = "满" + item.ConditionsMoney + "减" + item.ParValue;
                        }

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ShopVoucher.Add(new ShopVoucher { ShopurlVoucher = "不使用优惠券", ParValue = 0 });

                            list_Voucher.ItemsSource = ShopVoucher;

                            lbl_Favorable.Text = "满" + ShopVoucher[0].ConditionsMoney + "减" + ShopVoucher[0].ParValue;
                        });
                    }
                    else
                    {
                        Vouchermoeny = 0;

                        VoucherGuid = string.Empty;

                        oAmount = oamounta + oExpress - oDownMoney - Vouchermoeny + SuiFei;

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lbl_sum.Text = oAmount.ToString();

                            lbl_Favorable.Text = "暂无优惠券";
                        });
                    }
                };
                NetHelper.GetStringByUrl(urlPath, asyncmsg);
            }
        }

        /// <summary>
        /// 获取运费和满减
        /// </summary>
        private void GetEmsMoneny()
        {
            // Cart-mode fee pricing. With self-pickup it only recomputes the total without express
            // and sends nothing. Otherwise it posts every shop's amount and items together with
            // cAddressCode and keeps the per-shop result in cList.
            if (SinceFlag)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    cAmount = camounta - totalDownMoney - Vouchermoeny + SuiFei;

                    lbl_sum.Text = cAmount.ToString();
                });

                return;
            }

            //根据商铺Id分组
            List<string> strList = shopp.OrderBy(t => t.ShopID).Select(t => t.ShopID).Distinct().ToList();

            StringBuilder sb = new StringBuilder();

            decimal tAmount = 0;

            for (int i = 0; i < strList.Count; i++)
            {
                string tmpString = PlicingExpress(strList[i], shopp, ref tAmount);
                List<ShoppingCart> sc_list = shopp.Where(t => t.ShopID == strList[i]).ToList();
                // Each segment is shopId,amount,items; shop A with g1 at 10 × 2 and g2 at 5 × 1
                // gives A,25,g1￥2^g2￥1, and the segments are joined with |.
                sb.Append(sc_list[0].ShopID + "," + tAmount + ",");//TAmount 金额

                sb.Append(tmpString + "|");
            }

            // Drops the final |. shopp must be non-empty or Remove receives −1; every caller
            // checks shopp.Count first.
            sb.Remove(sb.ToString().LastIndexOf("|"), 1);

            cParams = sb.ToString();

            AsyncMsg asyncmsg = new AsyncMsg();

            string urlPath = Common.appDomain + "product/feetemplate/";

            string strJson = "carguid=" + cParams + "&code=" + cAddressCode;

            asyncmsg.Completion += (senders, ee) =>
            {
                JObject job = NetHelper.LoadTryTwo(senders.ToString());

                // cList is replaced as a whole by the new response, so SubmitOrder always works
                // from the latest prices.
                cList = JsonConvert.DeserializeObject<List<cSet>>(job["Data"].ToString());

                decimal Express, DownMoney = new decimal();

                Express = new decimal();

                // When Data is an empty list, the previous totals stay as they were.
                if (cList.Count > 0)
                {

                    foreach (cSet item in cList)
                    {
                        Express += item.Express;
                        DownMoney += item.DownMoney;
                    }

                    totalExpress = Express;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Example: entries (A: Express 8, DownMoney 0) and (B: 6, 5) give
                        // totalExpress 14 and totalDownMoney 5, shown as +14元 and -5元.
                        totalDownMoney = DownMoney;

                        lbl_EmsMomoney.Text = "+" + totalExpress + "元";

                        lbl_active.Text = "-" + totalDownMoney + "元";

                        cAmount = camounta + totalExpress - totalDownMoney - Vouchermoeny + SuiFei;

                        lbl_sum.Text = cAmount.ToString();
                    });
                    this.locker = false;

                }
            };

            NetHelper.Post_FormData(urlPath, strJson, asyncmsg);
        }

        /// <summary>
        /// Single-product fee pricing in two steps. First it re-reads the default address to fill
        /// oAddressCode if none was chosen. Then, unless self-pickup is on, it asks shopfeetemplate
        /// for Express and DownMoney using the shop, amount, product, quantity and address code,
        /// and recomputes oAmount.
        /// </summary>
        private void DeilEmsMoneny()
        {
            AsyncMsg asyncmsg = new AsyncMsg();

            string urlPath = Common.appDomain + "getmemberaddressisdefault/?GetMemberAddressIsDefault&MemLoginID=" + LoginClass.Login_MemLoginID;

            asyncmsg.Completion += (senders, ee) =>
            {
                JObject job = NetHelper.LoadTryTwo(senders.ToString());

                MemberAddress model = JsonConvert.DeserializeObject<MemberAddress>(job["Data"].ToString());

                // A picked address, meaning a non-empty oAddressCode, wins over the default; the
                // labels are overwritten only when nothing was picked.
                if (model != null && string.IsNullOrEmpty(oAddressCode))
                {
                    oAddressCode = model.AddressCode;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        lbl_UserName.Text = model.NAME;
                        lbl_UserPhone.Text = model.Mobile;
                        lbl_UserAddress.Text = model.AddressDesc;
                    });
                }
                else if (model == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("请设置默认地址！");
                    });

                }


                // Self-pickup stops before the fee request; oExpress was already set to 0 when
                // pickup was chosen.
                if (SinceFlag)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // 选择自提 运费为0
                        oAmount = oamounta - oDownMoney - Vouchermoeny + SuiFei;

                        lbl_sum.Text = oAmount.ToString();
                    });
                    return;
                }

                AsyncMsg asyncmsg1 = new AsyncMsg();

                // The query carries oamounta and LoginClass.Product_Qty, so both must already
                // reflect the current quantity; code is empty when no address is known.
                string urlPath1 = Common.appDomain + "product/shopfeetemplate/" + ShopID + "?totalMoney=" + oamounta + "&productguid=" + LoginClass.Product_Guid + "&buynumber=" + LoginClass.Product_Qty + "&code=" + oAddressCode + "";

                asyncmsg1.Completion += (senderss, ees) =>
                {
                    JObject job1 = NetHelper.LoadTryTwo(senderss.ToString());

                    // Express and DownMoney arrive as JSON values and are converted to decimals.
                    // Example: oamounta 60, Express 8, DownMoney 5, voucher 10 and SuiFei 3 give a
                    // total of 56.
                    oExpress = Convert.ToDecimal(job1["Express"].ToString());

                    oDownMoney = Convert.ToDecimal(job1["DownMoney"].ToString());

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        lbl_EmsMomoney.Text = "+" + oExpress + "元";

                        lbl_active.Text = "-" + oDownMoney + "元";

                        oAmount = oamounta + oExpress - oDownMoney - Vouchermoeny + SuiFei;

                        lbl_sum.Text = oAmount.ToString();
                    });
                };

                NetHelper.GetStringByUrl(urlPath1, asyncmsg1);
            };

            NetHelper.GetStringByUrl(urlPath, asyncmsg);
        }

    }
}
