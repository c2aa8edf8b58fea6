/*
 * Runs the home page. The first appearance loads the banner ads from the server into the carousel
 * and starts the product list loading. A single shared tap recognizer routes the search icon, the
 * two shortcut labels and the five footer buttons to their pages. The cart and personal centre
 * buttons check the login state first and send a user who is not logged in to a login page.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace com.norvirex.mall.Views
{
    /// <summary>
    /// 首页：搜索、轮播广告、精选与全部商品入口、商品列表和底部按钮
    /// </summary>
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// This one recognizer is attached to every tappable element, so Tgr_Tapped tells them
        /// apart only by sender.
        /// </summary>
        private TapGestureRecognizer tgr = new TapGestureRecognizer();
        /// <summary>
        /// 只在第一次显示时加载
        /// </summary>
        private bool loadLocker = true;

        public MainPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;
            img_Search.GestureRecognizers.Add(tgr);
            lbl_Top.GestureRecognizers.Add(tgr);
            lbl_Selling.GestureRecognizers.Add(tgr);
            btn_Footer_home.GestureRecognizers.Add(tgr);
            btn_Footer_tip.GestureRecognizers.Add(tgr);
            btn_Footer_cate.GestureRecognizers.Add(tgr);
            btn_Footer_cart.GestureRecognizers.Add(tgr);
            btn_Footer_center.GestureRecognizers.Add(tgr);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Banner images are appended in LoadBanner, so loading them a second time would add
            // duplicate slides; the flag prevents that.
            if (loadLocker)
            {
                loadLocker = false;
                LoadBanner();
                list_Product.ShowLoad = true;
                // LoadData first: isShow holds the list's loading flag until the list is bound
                list_Product.LoadData();
                list_Product.isShow();
            }
        }

        /// <summary>
        /// 轮播广告，点击与图片推广页的条目一样跳转
        /// </summary>
        void LoadBanner()
        {
            AsyncMsg msg = new AsyncMsg();
            // The completion handler parses the result, then moves all view changes onto the main
            // thread.
            msg.Completion += (Result, ee) =>
            {
                List<ADimg> data = NetHelper.LoadTry<ADimg>(Result, "ImageList");
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (ADimg item in data)
                    {
                        // The ad item is stored as BindingContext so that the shared ImagePage tap
                        // handler can tell which ad was tapped and where to go.
                        Image image = new Image { Source = item.Value, Aspect = Aspect.AspectFill, BindingContext = item };
                        TapGestureRecognizer tap = new TapGestureRecognizer();
                        tap.Tapped += ImagePage.ImagePage.Tap_Tapped;
                        image.GestureRecognizers.Add(tap);
                        carousel_Banner.AddView(new ContentView { Content = image });
                    }
                });
            };
            NetHelper.GetStringByUrl(Common.appDomain + "ShopGGlist/1", msg);
        }

        /// <summary>
        /// Each element is its own object, so at most one of these independent checks matches a
        /// given tap.
        /// </summary>
        void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Search))
            {
                ViewHelper.OpenPage(new SearchPage(), false);
            }
            if (sender.Equals(lbl_Top))
            {
                ViewHelper.OpenPage(new Top.TopPage(), false);
            }
            if (sender.Equals(lbl_Selling))
            {
                ViewHelper.OpenPage(new ImagePage.SellingPage(), false);
            }
            if (sender.Equals(btn_Footer_home))
            {
                // The home button pops back to the root of the app's navigation stack instead of
                // opening a new page.
                ViewHelper.AppNavigationPage.Navigation.PopToRootAsync();
            }
            if (sender.Equals(btn_Footer_tip))
            {
                // The agent list page is a shared instance, so its PageSource is set before every
                // opening.
                ViewHelper.AgentListPage.PageSource = "Daili";
                ViewHelper.OpenPage(ViewHelper.AgentListPage, false);
            }
            if (sender.Equals(btn_Footer_cate))
            {
                ViewHelper.OpenPage(ViewHelper.CatePage, false);
            }
            if (sender.Equals(btn_Footer_cart))
            {
                OpenCartPage();
            }
            if (sender.Equals(btn_Footer_center))
            {
                // The personal centre opens the shared login page directly, without a JumpPage,
                // unlike the cart flow.
                if (!LoginClass.IsLogin)
                {
                    ViewHelper.OpenPage(ViewHelper.LoginPage, false);
                }
                else
                {
                    ViewHelper.OpenPage(ViewHelper.CenterPage, false);
                }
            }
        }

        /// <summary>
        /// 未登录时先登录，登录后回到这里打开购物车
        /// </summary>
        public void OpenCartPage()
        {
            // Passing this page as JumpPage tells the login page where to return after a
            // successful login.
            if (!LoginClass.IsLogin)
            {
                ViewHelper.OpenPage(new LoginPage { JumpPage = this }, false);
            }
            else
            {
                ViewHelper.OpenPage(ViewHelper.CartPage, false);
            }
        }
    }
}
