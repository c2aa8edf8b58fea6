/*
 * Drives the member's personal-centre screen. The constructor attaches one shared
 * TapGestureRecognizer to every tappable element, and Tgr_Tapped routes each tap to a page by
 * comparing the sender against the named controls. On every appearance, OnAppearing sets a sizing
 * Label as the binding context, requests order counts, fills the profile labels from the static
 * LoginClass values, and fires the profit and promoter-binding requests. Network calls go through
 * NetHelper with an AsyncMsg whose Completion handler moves onto the main thread before touching
 * the UI. The HUD is shown while the distribution check runs and is dismissed when the page
 * disappears.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.Home;
using com.norvirex.mall.Views.MainView;
using com.norvirex.mall.Views.PersonalCenter.AddressManage;
using com.norvirex.mall.Views.PersonalCenter.AgentView;
using com.norvirex.mall.Views.PersonalCenter.DistributionManage;
using com.norvirex.mall.Views.PersonalCenter.Order;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.PersonalCenter
{
    public partial class PersonalPage : ContentPage
    {
        /// <summary>
        /// 手势监听
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        /// <summary>
        /// The scanner is resolved through DependencyService when the page is constructed, and only
        /// the scan icon branch uses it.
        /// </summary>
        IScanner iscan = DependencyService.Get<IScanner>();
        /// <summary>
        /// The HUD shows loading, error and toast messages. OnDisappearing dismisses it so a
        /// spinner does not outlive the page.
        /// </summary>
        iHUD ihud = DependencyService.Get<iHUD>();

        public string memLoginID { get; set; }
        //订单管理——已评价数量
        public string YPJ;
        /// <summary>
        /// InitializeComponent must run before the registrations below, because it creates the
        /// named controls they reference.
        /// </summary>
        public PersonalPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // The handler is attached once here, so adding the same recognizer to many views
            // routes all of their taps into Tgr_Tapped.
            tgr.Tapped += Tgr_Tapped;
            btn_Footer_home.GestureRecognizers.Add(tgr);
            btn_Footer_tip.GestureRecognizers.Add(tgr);
            btn_Footer_cate.GestureRecognizers.Add(tgr);
            btn_Footer_cart.GestureRecognizers.Add(tgr);
            btn_Footer_center.GestureRecognizers.Add(tgr);
            ico_Scan.GestureRecognizers.Add(tgr);
            ico_Search.GestureRecognizers.Add(tgr);
            stack_All.GestureRecognizers.Add(tgr);
            btn_Dfk.GestureRecognizers.Add(tgr);
            btn_Dsh.GestureRecognizers.Add(tgr);
            btn_Dtk.GestureRecognizers.Add(tgr);
            btn_Dpj.GestureRecognizers.Add(tgr);

            btn_Dfh.GestureRecognizers.Add(tgr);
            stack_ShopCollect.GestureRecognizers.Add(tgr);
            stack_Collect.GestureRecognizers.Add(tgr);
            stack_Voucher.GestureRecognizers.Add(tgr);
            stack_AccountManage.GestureRecognizers.Add(tgr);
            stack_Address.GestureRecognizers.Add(tgr);
            stack_Tixian.GestureRecognizers.Add(tgr);
            stack_TuiGuang.GestureRecognizers.Add(tgr);
            stack_Agent.GestureRecognizers.Add(tgr);
            stack_Shouyi.GestureRecognizers.Add(tgr);
            Stack_WeChatGroup.GestureRecognizers.Add(tgr);
            img_Headimg.GestureRecognizers.Add(tgr);

            lbl_clear.GestureRecognizers.Add(tgr);
            lbl_Open.GestureRecognizers.Add(tgr);
            lbl_look.GestureRecognizers.Add(tgr);

            Stack_GYWM.GestureRecognizers.Add(tgr);
            Stack_MFN.GestureRecognizers.Add(tgr);
        }

        /// <summary>
        /// Opens the to-ship order list for the logged-in member, which is the same target the
        /// btn_Dfh tap branch opens.
        /// </summary>
        private void Btn_Dfh_Clicked(object sender, EventArgs e)
        {
            ViewHelper.OpenPage(new PendingShipmentPage() { memLoginID = LoginClass.Login_MemLoginID }, false);
        }

        /// <summary>
        /// OnAppearing
        /// </summary>
        protected override void OnAppearing()
        {
            //解决ios 屏幕拉伸
            Label layoutLabel = new Label()
            {
                HeightRequest = App.ScreenWidth * 0.156,
                WidthRequest = App.ScreenWidth * 0.09
            };
            // The Label is never displayed; as BindingContext it exposes HeightRequest and
            // WidthRequest derived from screen width. For example, a 375-wide screen gives 58.5
            // and 33.75.
            BindingContext = layoutLabel;

            // Counts are requested on every appearance so the badges reflect status changes made
            // on other pages. The reply arrives later and updates the badges asynchronously.
            LoadOrdweNumber();//重新获取订单数量
            base.OnAppearing();

            // The log panel is shown only when the saved account contains the marker string. Its
            // label text is set from App.Logset, and Tgr_Tapped reads that text back to choose the
            // toggle direction, so the two text constants must match in both places.
            if (Settings.loginAccount.Contains("ceshi-"))
            {
                Stack_Data.IsVisible = true;
                if (App.Logset.Equals("Set"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        lbl_Open.Text = "关闭日志";
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        lbl_Open.Text = "开启日志";
                    });
                }
            }
            else
            {

                Stack_Data.IsVisible = false;
            }
            //判断是否为维店
            if (LoginClass.Login_isWDStore.Equals(0))
            {
                // Level 0 hides the badge and levels 1 and 2 pick their own icons. Any other
                // value, including negatives or values above 2, falls through to the third icon.
                img_vip.IsVisible = false;
            }
            else if (LoginClass.Login_isWDStore.Equals(1))
            {
                img_vip.Source = "icon_Vip1.png";
                img_vip.IsVisible = true;
            }
            else if (LoginClass.Login_isWDStore.Equals(2))
            {
                img_vip.Source = "icon_Vip2.png";
                img_vip.IsVisible = true;
            }
            else {
                img_vip.Source = "icon_Vip3.png";
                img_vip.IsVisible = true;
            }
            //页面展示内容从源数据加载
            if (!string.IsNullOrEmpty(LoginClass.Login_Photo))
            {
                // Photo and real name are written only when non-empty, so an empty value keeps
                // what the control already shows. The name falls back to the login ID.
                img_Headimg.Source = LoginClass.Login_Photo;
            }
            if (!string.IsNullOrEmpty(LoginClass.Login_RealName))
            {
                lbl_username.Text = LoginClass.Login_RealName;
            }
            else
            {
                lbl_username.Text = LoginClass.Login_MemLoginID;
            }
            // Balance and collection counts are copied as strings straight from LoginClass,
            // without formatting.
            lbl_Predeposit.Text = LoginClass.Login_AdvancePayment;
            lbl_CollectProductCount.Text = LoginClass.Login_CollectProductCount;
            lbl_CollectShopCount.Text = LoginClass.Login_CollectShopCount;

            getDistributionprofit(LoginClass.Login_MemLoginID);
            //如果分销码不为空，调接口
            SetDistribution();
            // Credentials held in LoginClass are copied into Settings. This also updates the
            // account string that the log-panel check reads on the next appearance.
            if (!string.IsNullOrEmpty(LoginClass.loginid))
            {
                Settings.loginAccount = LoginClass.loginid;
                Settings.loginPassword = LoginClass.loginpwd;
            }
        }
        /// <summary>
        /// Binds the current member under the promoter code stored in Settings.InterestCode by
        /// posting both IDs as form data to account/AddMember. The call is skipped when either
        /// value is blank or when both are equal; for example, member A with code A sends nothing.
        /// </summary>
        void SetDistribution() 
        {
            //调取接口成为当前会员的上级推广员
            if (!string.IsNullOrWhiteSpace(LoginClass.Login_MemLoginID) && !string.IsNullOrWhiteSpace(Settings.InterestCode) && !LoginClass.Login_MemLoginID.Equals(Settings.InterestCode))
            {
                string url = Common.appDomain + "account/AddMember";
                string str = "MemLoginID=" + LoginClass.Login_MemLoginID + "&PromotionMemLoginID=" + Settings.InterestCode ?? "";
                string reStr = string.Empty;
                AsyncMsg am = new AsyncMsg();
                am.Completion += (object obj, string ee) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        reStr = obj.ToString();
                    });
                };
                Helpers.NetHelper.Post_FormData(url, str, am);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Dismissal is queued on the main thread so it also works when the page disappears
            // while a reply handler is pending.
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Dismiss();
            });
        }

        /// <summary>
        /// 订单数量——订单状态有变动重新获取
        /// </summary>
        private void LoadOrdweNumber()
        {
            // The member ID travels in the query string. The reply is read as a JSON object
            // holding one count per order state.
            string url = Common.appDomain + "order/member/OrderListCount/?memLoginID=" + LoginClass.Login_MemLoginID;
            AsyncMsg am = new AsyncMsg();
            am.Completion += (object obje, string ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Parsing and branching happen inside the main-thread callback because every
                    // branch below changes grid visibility or label text.
                    JObject json = NetHelper.LoadTryTwo(obje.ToString());
                    // A reply without the counts leaves the badges as they are.
                    if (json["daifukuan"] != null)
                    {
                        // Each state follows one rule: a count of exactly "0" hides its badge
                        // grid, and any other value shows the grid with that text. For example,
                        // daifahuo 3 shows Grid_Dfh with 3. Only daifukuan is checked for
                        // presence, and that check gates the whole group.
                        if (json["daifukuan"].ToString().Equals("0"))
                        {
                            Grid_Dfk.IsVisible = false;
                        }
                        else
                        {
                            Grid_Dfk.IsVisible = true;
                            lbl_Dfk.Text = json["daifukuan"].ToString();
                        }

                        if (json["daifahuo"].ToString().Equals("0"))
                        {
                            Grid_Dfh.IsVisible = false;
                        }
                        else
                        {
                            Grid_Dfh.IsVisible = true;
                            lbl_Dfh.Text = json["daifahuo"].ToString();
                        }

                        if (json["daishouhuo"].ToString().Equals("0"))
                        {
                            Grid_Dsh.IsVisible = false;
                        }
                        else
                        {
                            Grid_Dsh.IsVisible = true;
                            lbl_Dsh.Text = json["daishouhuo"].ToString();
                        }

                        if (json["daituikuan"].ToString().Equals("0"))
                        {
                            Grid_Dtk.IsVisible = false;
                        }
                        else
                        {
                            Grid_Dtk.IsVisible = true;
                            lbl_Dtk.Text = json["daituikuan"].ToString();
                        }


                        if (json["daipingjia"].ToString().Equals("0"))
                        {
                            Grid_Dpj.IsVisible = false;

                        }
                        else
                        {
                            Grid_Dpj.IsVisible = true;
                            lbl_Dpj.Text = json["daipingjia"].ToString();
                        }
                        // Kept for the to-evaluate page opened from btn_Dpj. Until a reply with
                        // counts arrives, it keeps its previous value, which is null on first use.
                        YPJ = json["yipingjia"].ToString();
                    }
                });
            };
            // The request is asynchronous, so this method returns before any badge changes.
            NetHelper.GetStringByUrl(url, am);
        }
        /// <summary>
        /// 分销管理view点击事件
        /// </summary>
        private void Btn_Distribution_Clicked()
        {//申请成为分销/进入分销信息页面/进入分销申请状态页面
            // The server decides which distribution page opens. A return of 200 opens
            // DistributionPage and 400 opens NoDistributionPage. Any other value, a missing return
            // field or an empty parse result shows the error message instead.
            string loginid = LoginClass.Login_MemLoginID;
            string url = Common.appDomain + "CheckIsWDStore/" + loginid;//调取维店检测接口
            url = url ?? "";
            Device.BeginInvokeOnMainThread(() =>
            {
                // The loading HUD appears before the request, and the reply handler dismisses it
                // before branching. Every outcome therefore leaves it closed or replaced by the
                // error.
                ihud.Show_StatusMessage("载入中...");
            });
            AsyncMsg packet = new AsyncMsg();
            packet.Completion += (object obje, string ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    JObject json = Helpers.NetHelper.LoadTryTwo(obje.ToString());
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Dismiss();
                    });
                    if (!string.IsNullOrEmpty(json.ToString()))
                    {
                        if (json["return"]?.ToString() == "200")//为分销员，去分销管理
                        {
                            ViewHelper.OpenPage(new DistributionPage(), false);
                            // Returning here skips the error message that follows the status
                            // checks.
                            return;
                        }
                        else if (json["return"]?.ToString() == "400")//非分销员,判断为维店审核中还是未申请还是申请后被驳回
                        {
                            ViewHelper.OpenPage(new NoDistributionPage(), false);
                            return;
                        }
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Error("分销管理接口异常！");
                    });
                });
            };
            NetHelper.GetStringByUrl(url, packet);
        }
        /// <summary>
        /// 已赚收益
        /// </summary>
        /// <param name="loginId"></param>
        private void getDistributionprofit(string loginId)
        {
            string Distributionprofit = string.Empty;
            // The profit value is the return field of a non-empty JSON reply, or "0" when the
            // reply object is empty.
            string url = Common.appDomain + "account/YiYingLi/" + loginId;
            AsyncMsg am = new AsyncMsg();
            am.Completion += (object obje, string ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    JObject jsonadvdata = NetHelper.LoadTryTwo(obje.ToString());
                    // Count is the number of top-level properties, so an empty object such as {}
                    // takes the "0" default.
                    if (jsonadvdata.Count > 0)
                    {
                        Distributionprofit = jsonadvdata["return"].ToString();
                    }
                    else
                    {
                        Distributionprofit = "0";
                    }
                });
            };
            NetHelper.GetStringByUrl(url, am);
        }

        /// <summary>
        /// 页面的点击事件
        /// </summary>
        private async void Tgr_Tapped(object sender, EventArgs e)
        {
            //首页
            if (sender.Equals(btn_Footer_home))
            {
                // The branches are independent if statements tested in order on every tap. Since a
                // sender is a single control, at most one branch matches. PopToRootAsync is not
                // awaited, so the handler returns before navigation finishes.
                ViewHelper.AppNavigationPage.Navigation.PopToRootAsync();
            }
            //返佣
            if (sender.Equals(btn_Footer_tip))
            {
                // The shared agent list page gets its source flag before opening; the earnings
                // prompt below sets the same flag.
                ViewHelper.AgentListPage.PageSource = "Daili";
                ViewHelper.OpenPage(ViewHelper.AgentListPage, false);
            }
            //分类
            if (sender.Equals(btn_Footer_cate))
            {
                ViewHelper.OpenPage(ViewHelper.CatePage, false);
            }
            //购物车
            if (sender.Equals(btn_Footer_cart))
            {
                ViewHelper.OpenPage(ViewHelper.CartPage, false);
            }

            /*该页面的内容对象*/
            if (sender.Equals(stack_All))
            {
                //点击全部订单
                ViewHelper.OpenPage(new AllOrderPage() { orderType = "all", memLoginID = LoginClass.Login_MemLoginID }, false);
            }

            if (sender.Equals(ico_Search))
            {
                ViewHelper.OpenPage(new SearchPage(), false);
            }
            //扫一扫
            if (sender.Equals(ico_Scan))
            {
                // The scanner call is awaited. A null or empty result opens nothing, and any other
                // result is passed unchanged to ScanResultPage.
                string result = await iscan.Scan();
                if (!string.IsNullOrEmpty(result))
                {
                    ViewHelper.OpenPage(new ScanResultPage() { Result = result }, false);
                }
            }

            if (sender.Equals(btn_Dfk))
            {
                ViewHelper.OpenPage(new PendingPayPage() { memLoginID = LoginClass.Login_MemLoginID }, false);
            }

            if (sender.Equals(btn_Dfh))
            {
                ViewHelper.OpenPage(new PendingShipmentPage() { memLoginID = LoginClass.Login_MemLoginID }, false);
            }
            if (sender.Equals(btn_Dsh))
            {
                ViewHelper.OpenPage(new PendingReceiptPage() { memLoginID = LoginClass.Login_MemLoginID }, false);
            }

            if (sender.Equals(btn_Dtk))
            {
                ViewHelper.OpenPage(new PendingRefundPage() { memLoginID = LoginClass.Login_MemLoginID }, false);
            }
            if (sender.Equals(btn_Dpj))
            {
                // YPJ carries the evaluated count from the last counts reply, or null if none has
                // arrived yet.
                ViewHelper.OpenPage(new PendingEvaluatePage() { memLoginID = LoginClass.Login_MemLoginID, YPJ = YPJ }, false);
            }

            // This branch sets Type to Shop, while the stack_ShopCollect branch leaves Type at the
            // page's default. The two branches differ only in that property.
            if (sender.Equals(stack_Collect))
            {
                ViewHelper.OpenPage(new MyCollectionPage()
                {
                    memLoginID = LoginClass.Login_MemLoginID,
                    Type = "Shop"
                }, false);
            }

            if (sender.Equals(stack_ShopCollect))
            {
                ViewHelper.OpenPage(new MyCollectionPage()
                {
                    memLoginID = LoginClass.Login_MemLoginID,

                }, false);
            }

            if (sender.Equals(stack_Voucher))
            {
                ViewHelper.OpenPage(new MyVoucherPage() { memLoginID = LoginClass.Login_MemLoginID }, false);
            }

            if (sender.Equals(stack_AccountManage))
            {
                ViewHelper.OpenPage(new AccountManagePage() { memLoginID = LoginClass.Login_MemLoginID }, false);
            }

            if (sender.Equals(stack_Address))
            {
                ViewHelper.OpenPage(new AddressPage(), false);
            }

            if (sender.Equals(stack_Tixian))
            {
                ViewHelper.OpenPage(new PresentationRecordPage(), false);
            }

            if (sender.Equals(stack_TuiGuang))
            {
                ViewHelper.OpenPage(new MySpreadPage(), false);
            }

            if (sender.Equals(stack_Agent))
            {
                // Agent access uses the same level as the VIP badge. Values below 1, zero or
                // negative, open the application page; 1 and above open the agent centre.
                if (LoginClass.Login_isWDStore < 1)
                {
                    ViewHelper.OpenPage(new NoAgentPage(), false);
                }
                else
                {
                    ViewHelper.OpenPage(new AgentCenterPage(), false);
                }
            }

            if (sender.Equals(stack_Shouyi))
            {
                if (LoginClass.Login_isWDStore < 1)
                {
                    // Non-agents get a confirmation dialog instead of the earnings page. Accepting
                    // opens the shared agent list with the same source flag, and either choice
                    // returns before the remaining checks run.
                    bool confirmed = await DisplayAlert("提示", "您还不是代理商，请去代理中心申请成为代理商后查看【进入代理商中心】", "进入代理商中心", "取消");
                    if (confirmed)
                    {
                        ViewHelper.AgentListPage.PageSource = "Daili";
                        ViewHelper.OpenPage(ViewHelper.AgentListPage, false);
                    }
                    return;
                }
                else
                {
                    ViewHelper.OpenPage(new TadayFRPage(), false);
                }
            }
            //微信群
            if (sender.Equals(Stack_WeChatGroup))
            {
                ViewHelper.OpenPage(new WeChatGroupPage(), false);
            }
            //头像
            if (sender.Equals(img_Headimg))
            {
                ViewHelper.OpenPage(new AccountManagePage() { memLoginID = LoginClass.Login_MemLoginID }, false);
            }

            //日志
            if (sender.Equals(lbl_Open))
            {
                // The direction comes from the current label text, not from App.Logset. App.Logset
                // becomes Set or off, and the label swaps to the other text.
                if (lbl_Open.Text.Equals("开启日志"))
                {
                    App.Logset = "Set";
                    Device.BeginInvokeOnMainThread(() =>
                    {

                        lbl_Open.Text = "关闭日志";
                    });
                }
                else
                {
                    App.Logset = "off";
                    Device.BeginInvokeOnMainThread(() =>
                    {

                        lbl_Open.Text = "开启日志";
                    });
                }

            }
            if (sender.Equals(lbl_clear))
            {
                // Emptying the stored log makes the view option show the empty-log toast instead
                // of opening Page1.
                Settings.Log = string.Empty;
            }
            if (sender.Equals(lbl_look))
            {
                // The view option checks the stored log before opening anything, so an empty log
                // produces only a toast.
                if (string.IsNullOrEmpty(Settings.Log))
                {
                    ihud.Show_Toast("日志为空");
                }
                else
                {
                    ViewHelper.OpenPage(new Page1(), false);
                }
      
            }
            if (sender.Equals(Stack_GYWM)) {
                // These two rows each open a fresh page instance on every tap.
                ViewHelper.OpenPage(new VersionPage(), false);
            }
            if (sender.Equals(Stack_MFN)) {
                ViewHelper.OpenPage(new CenterFreeNaPage(), false);
            }
        }

        /// <summary>
        /// 设置返回按键事件
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed()
        {
            // The hardware back button returns to the root page rather than popping one level.
            // Returning true marks the press as handled, so the default back navigation does not
            // also run.
            ViewHelper.AppNavigationPage.Navigation.PopToRootAsync();
            return true;
        }
    }
}
