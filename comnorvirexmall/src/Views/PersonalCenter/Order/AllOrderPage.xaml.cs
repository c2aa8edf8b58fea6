/*
 * One order-list page, configured by orderType, which subclasses set in their constructors. Each
 * appearance loads the order list, along with refund reasons, for memLoginID. Tapping an order
 * opens the comment panel on daipingjia, opens the refund panel for daituikuan orders with
 * RefundStatus 0, and otherwise opens logistics when a shipment number exists. The tap handlers
 * fill the shared fields order, review and reason, which Btn_Comment_Clicked or Btn_Refund_Clicked
 * then send through Submit. A successful submit hides the panels and reloads the list.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace com.norvirex.mall.Views.PersonalCenter.Order
{
    /// <summary>
    /// 我的订单：orderType 为 all（全部）、daifukuan、daifahuo、daishouhuo、daituikuan、daipingjia，
    /// 与个人中心角标的键相同。已发货的订单点击查看物流；待评价写评价，待退款申请退款。
    /// </summary>
    public partial class AllOrderPage : ContentPage
    {
        /// <summary>
        /// Sent unchanged as the orderType query value, and also decides what an item tap does.
        /// Subclasses must set it before OnAppearing runs.
        /// </summary>
        public string orderType = "all";
        /// <summary>
        /// Never assigned in this class, so whoever opens the page sets it. A null value gives an
        /// empty memLoginID parameter in every request.
        /// </summary>
        public string memLoginID { get; set; }
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        iHUD ihud = DependencyService.Get<iHUD>();
        //正在评价或退款的订单
        OrderInfo order;
        //评价
        OrderProduct review;
        //退款原因
        RefundReason reason;

        public AllOrderPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
            // Tapping st_top hides it and both panels, which is how a panel is left without
            // submitting.
            st_top.GestureRecognizers.Add(tgr);
            // The three rating choices share the page's recognizer, and Tgr_Tapped tells them
            // apart by sender.
            st_Good.GestureRecognizers.Add(tgr);
            st_In.GestureRecognizers.Add(tgr);
            st_Poor.GestureRecognizers.Add(tgr);
            listView.ItemTapped += ListView_ItemTapped;
            list_Reason.ItemTapped += List_Reason_ItemTapped;
            btn_Comment.Clicked += Btn_Comment_Clicked;
            btn_Refund.Clicked += Btn_Refund_Clicked;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subclass constructors set Title, and PendingEvaluatePage may change it before
            // calling this method. Copying it into lbl_Title shows it, because the navigation bar
            // is hidden.
            lbl_Title.Text = Title;
            LoadData();
        }

        private void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
            if (sender.Equals(st_top))
            {
                st_top.IsVisible = false;
                st_Comment.IsVisible = false;
                st_Refund.IsVisible = false;
            }
            // 好评 1、中评 2、差评 3，只选其一
            if (sender.Equals(st_Good) || sender.Equals(st_In) || sender.Equals(st_Poor))
            {
                // Exactly one flag ends up true. For example, tapping st_In gives GoodState false,
                // InState true, PoorState false and CommentType 2.
                review.GoodState = sender.Equals(st_Good);
                review.InState = sender.Equals(st_In);
                review.PoorState = sender.Equals(st_Poor);
                review.CommentType = review.GoodState ? 1 : review.InState ? 2 : 3;
            }
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection removes the row highlight after the tap is handled.
            listView.SelectedItem = null;
            // Kept in a field because Btn_Refund_Clicked reads order.OrderNumber after this
            // handler returns.
            order = (OrderInfo)e.Item;
            if (orderType.Equals("daipingjia"))
            {
                // Each opening builds a fresh review preset to good (CommentType 1) and clears the
                // text box, so nothing from a previous order carries over into the panel's
                // bindings.
                review = new OrderProduct { ProductName = order.Products, Number = order.OrderNumber, GoodState = true, CommentType = 1 };
                st_Comment.BindingContext = review;
                ety_Comment.Text = "";
                st_top.IsVisible = true;
                st_Comment.IsVisible = true;
            }
            else if (orderType.Equals("daituikuan") && order.RefundStatus == 0)
            {
                // Only RefundStatus 0 opens the refund panel. Other statuses on this tab fall
                // through to the shipment check below.
                st_top.IsVisible = true;
                st_Refund.IsVisible = true;
            }
            else if (!string.IsNullOrEmpty(order.ShipmentNumber))
            {
                // Reached on every other tab, including all, and for daituikuan orders whose
                // refund is already under way, whenever a shipment number exists.
                ViewHelper.OpenPage(new EmsDatePage() { ShipmentNumber = order.ShipmentNumber }, false);
            }
        }

        private void List_Reason_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            list_Reason.SelectedItem = null;
            reason = (RefundReason)e.Item;
            // Sets the tapped reason's image to checked and every other reason's to unchecked. The
            // cast holds because LoadData binds the List that NetHelper.LoadTry returns.
            foreach (RefundReason item in (List<RefundReason>)list_Reason.ItemsSource)
            {
                item.img = item == reason ? "icon_Check.png" : "icon_CarNoCheck.png";
            }
        }

        /// <summary>
        /// 订单列表（待退款时同时返回退款原因）
        /// </summary>
        void LoadData()
        {
            // For example, PendingPayPage requests
            // order/member/OrderList/?memLoginID=…&orderType=daifukuan.
            string url = Common.appDomain + "order/member/OrderList/?memLoginID=" + memLoginID + "&orderType=" + orderType;
            AsyncMsg asyncmsg = new AsyncMsg();
            asyncmsg.Completion += (senders, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    List<OrderInfo> list = NetHelper.LoadTry<OrderInfo>(senders, "OrderList");
                    lbl_NoData.IsVisible = list.Count == 0;
                    listView.ItemsSource = list;
                    // The refund reasons come from the same reply, under RefundReason, so a reload
                    // replaces them together with the orders.
                    list_Reason.ItemsSource = NetHelper.LoadTry<RefundReason>(senders, "RefundReason");
                    // The new list holds new reason objects, so an earlier choice is dropped
                    // rather than left pointing at an object no longer shown.
                    reason = null;
                });
            };
            // On a failed request only an error is shown, and the list from the previous load
            // stays.
            asyncmsg.Cancel += (senders, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Error("服务端接口访问失败，请检查网络:" + ee);
                });
            };
            NetHelper.GetStringByUrl(url, asyncmsg);
        }

        /// <summary>
        /// 发表评价，订单内的商品都记为这条评价
        /// </summary>
        private void Btn_Comment_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(ety_Comment.Text))
            {
                ihud.Show_Toast("请填写评价内容");
                return;
            }
            // The text is user input placed in a form body, so it is percent-escaped. For example,
            // "good value" is sent as good%20value.
            review.CommentCenxt = ety_Comment.Text.Trim();
            string url = Common.appDomain + "order/member/Comment";
            string body = "MemLoginID=" + memLoginID + "&OrderNumber=" + review.Number + "&CommentType=" + review.CommentType + "&CommentCenxt=" + Uri.EscapeDataString(review.CommentCenxt);
            Submit(url, body, "评价成功", "评价失败");
        }

        /// <summary>
        /// 申请退款
        /// </summary>
        private void Btn_Refund_Clicked(object sender, EventArgs e)
        {
            // Still null until a reason is tapped after the latest load, because LoadData resets
            // it.
            if (reason == null)
            {
                ihud.Show_Toast("请选择退款原因");
                return;
            }
            string url = Common.appDomain + "order/member/Refund";
            string body = "MemLoginID=" + memLoginID + "&OrderNumber=" + order.OrderNumber + "&ReasonID=" + reason.id;
            Submit(url, body, "退款申请已提交", "退款申请失败");
        }

        /// <summary>
        /// Shared by comment and refund. It posts the form; a return of "200" shows success, hides
        /// the panels and reloads the list so the handled order updates. Any other result keeps the
        /// panel open and shows the error text.
        /// </summary>
        void Submit(string url, string body, string success, string error)
        {
            AsyncMsg asyncmsg = new AsyncMsg();
            asyncmsg.Completion += (senders, ee) =>
            {
                JObject job = NetHelper.LoadTryTwo(senders.ToString());
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Value<string> gives null when return is absent, and that counts as a
                    // failure.
                    if (job.Value<string>("return") == "200")
                    {
                        ihud.Show_Success(success);
                        st_top.IsVisible = false;
                        st_Comment.IsVisible = false;
                        st_Refund.IsVisible = false;
                        LoadData();
                    }
                    else
                    {
                        ihud.Show_Error(error);
                    }
                });
            };
            asyncmsg.Cancel += (senders, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Error("服务端接口访问失败，请检查网络:" + ee);
                });
            };
            NetHelper.Post_FormData(url, body, asyncmsg);
        }
    }
}
