/*
 * Lets a shopper sign in with an account and password, or start the WX or QQ sign-in, then loads
 * the account profile and returns to whichever page asked for the login. The submit handler posts
 * the credentials and reads the JSON status code. On success it passes the member ID, or the
 * Fatherid when one is set, to SaveUserInfo. SaveUserInfo fetches the profile into the static
 * Models.LoginClass fields, stores the credentials in Settings, calls SetDistribution and then
 * navigates by JumpPage and JumpType. Network continuations run off the UI thread, so the view
 * changes made inside them are marshalled through Device.BeginInvokeOnMainThread.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Services;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views
{
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Page that opened the login. SaveUserInfo compares its exact runtime type to choose where
        /// to go after sign-in, and null sends the user to ViewHelper.CenterPage.
        /// </summary>
        public Page JumpPage { get; set; }
        public Page RemovPage { get; set; }
        /// <summary>
        /// Read only when JumpPage is a ProductDetailsPage. "Order" and "Cart" reopen that page's
        /// order or cart view on non-iOS, while "Collect", "DetailsVoucher" and "ShopVoucher" just
        /// close the login page.
        /// </summary>
        public String JumpType { get; set; }
        /// <summary>
        /// HUD service resolved once per page instance and used for toasts, errors, success
        /// messages and Dismiss.
        /// </summary>
        private iHUD ihud = DependencyService.Get<iHUD>();
        /// <summary>
        /// One recognizer is shared by five views, and Tgr_Tapped tells them apart by comparing the
        /// sender.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        public String Data = "z";
        public LoginPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
            lbl_Reg.GestureRecognizers.Add(tgr);
            lbl_Retrieve.GestureRecognizers.Add(tgr);
            Stack_WX.GestureRecognizers.Add(tgr);
            Stack_QQ.GestureRecognizers.Add(tgr);

            btn_Submit.Clicked += Btn_Submit_Clicked;
        }

        /// <summary>
        /// The checks are separate ifs rather than else-ifs, but the sender is a single view, so at
        /// most one branch runs per tap.
        /// </summary>
        private void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
            if (sender.Equals(lbl_Reg))
            {
                ViewHelper.OpenPage(new RegisterPage());
            }
            if (sender.Equals(lbl_Retrieve))
            {
                ViewHelper.OpenPage(new RetrievePwdPage());
            }
            if (sender.Equals(Stack_WX))
            {
                // The return target and this page are copied into static LoginClass fields, which
                // stay set after this page is removed from navigation.
                Models.LoginClass.JumpPage = this.JumpPage;
                Models.LoginClass.JumpType = this.JumpType;
                Models.LoginClass.JumpRemvPage = this;
                DependencyService.Get<iWX>().WXLogin();
                // The Stack_WX branch removes this page straight after starting its call, while
                // the Stack_QQ branch below leaves the page on the stack.
                ViewHelper.RemovePage(this);
            }
            if (sender.Equals(Stack_QQ))
            {
                Models.LoginClass.JumpPage = this.JumpPage;
                Models.LoginClass.JumpType = this.JumpType;
                Models.LoginClass.JumpRemvPage = this;
                DependencyService.Get<iQQ>().QQLogin();
            }
        }

        /// <summary>
        /// The button is disabled while a login runs, and each outcome of the request re-enables it
        /// from the main thread.
        /// </summary>
        private void Btn_Submit_Clicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                btn_Submit.IsEnabled = false;
            });

            // Whitespace-only input counts as empty and only shows a toast. The values sent are
            // trimmed, so " user1 " is posted as "user1".
            if (!string.IsNullOrWhiteSpace(ety_Account.Text) && !string.IsNullOrWhiteSpace(ety_Password.Text))
            {
                String loginAccount = ety_Account.Text.Trim();
                String loginPassword = ety_Password.Text.Trim();

                String strurl = Helpers.Common.appDomain + "account/login/";

                // Both values are percent-encoded so that characters such as & or = cannot split
                // the form body. For example, account user1 with password a&b becomes
                // MemLoginID=user1&Pwd=a%26b. The continuation may run off the UI thread, so it
                // touches views only through BeginInvokeOnMainThread.
                NetHelper.Post_FormData(strurl, "MemLoginID=" + Uri.EscapeDataString(loginAccount) + "&Pwd=" + Uri.EscapeDataString(loginPassword)).ContinueWith(t =>
                {
                    // A faulted request shows the exception message and re-enables the button. A
                    // cancelled task has no Exception and is not RanToCompletion, so it reaches
                    // neither branch.
                    if (t.Exception != null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Error("登录异常:" + t.Exception.Message);
                            btn_Submit.IsEnabled = true;
                        });
                        return;
                    }
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        // The reply must carry a "return" value. "200" means accepted, "404" shows
                        // a wrong-credentials error, and any other value shows a generic interface
                        // error.
                        JObject jModel = NetHelper.LoadTryTwo(t.Result);
                        if (jModel["return"].ToString() == "200")
                        {
                            // An account with no mobile number is not logged in yet. Its
                            // credentials and member ID are kept in LoginClass, type is set to a
                            // fixed marker, and the binding page opens instead of SaveUserInfo
                            // running.
                            if (String.IsNullOrEmpty(jModel["Mobile"].ToString())){
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    PersonalCenter.AccountManage.BindingMobilePage BindingMobilePage = new PersonalCenter.AccountManage.BindingMobilePage();
                                    Models.LoginClass.type = "账号统一";
                                    Models.LoginClass.loginid = loginAccount;
                                    Models.LoginClass.loginpwd = loginPassword;
                                    Models.LoginClass.melogid = jModel["MemLoginID"].ToString();
                                    ViewHelper.OpenPage(BindingMobilePage);
                                    btn_Submit.IsEnabled = true;
                                });
                            }
                            else
                            {
                                // When Fatherid is present, the profile fetched and stored is that
                                // account's rather than the one typed in. For example, a reply
                                // with MemLoginID "u2" and Fatherid "u1" loads account u1.
                                if (String.IsNullOrEmpty(jModel["Fatherid"].ToString()))
                                {
                                    SaveUserInfo(jModel["MemLoginID"].ToString());
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        ihud.Show_Success("登陆成功");
                                        btn_Submit.IsEnabled = true;
                                    });
                                }
                                else
                                {
                                    SaveUserInfo(jModel["Fatherid"].ToString());
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        ihud.Show_Success("登陆成功");
                                        btn_Submit.IsEnabled = true;
                                    });
                                }
                                // These assignments run as soon as SaveUserInfo has started its
                                // request, so they are set before the profile arrives.
                                Models.LoginClass.loginid = jModel["MemLoginID"].ToString();
                                Models.LoginClass.loginpwd = loginPassword;
                            }
                            Device.BeginInvokeOnMainThread(() => btn_Submit.IsEnabled = true);
                        }
                        else if (jModel["return"].ToString() == "404")
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Error("账号密码不正确！");
                                btn_Submit.IsEnabled = true;
                            });

                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Error("登录接口出现异常！");
                                btn_Submit.IsEnabled = true;
                            });

                        }
                    }
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                 {
                     ihud.Show_Toast("请输入账户名和密码！");
                     btn_Submit.IsEnabled = true;
                 });
            }
            btn_Submit.IsEnabled = true;
        }

        /// <summary>
        /// On iOS the QQ option is always hidden, and the WX option is hidden when iWX.Visible()
        /// returns false. On other platforms this method leaves both unchanged.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Device.OS == TargetPlatform.iOS)
            {
                if (!DependencyService.Get<iWX>().Visible())
                {
                    Stack_WX.IsVisible = false;
                }
                Stack_QQ.IsVisible = false;
            }
        }
        /// <summary>
        /// Dismisses any HUD still showing when the page leaves the screen, including one raised by
        /// a network reply that arrived late.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Dismiss();
            });
        }
        /// <summary>
        /// Returning true consumes the hardware back press. Instead of popping only this page, the
        /// app navigation stack is popped to its root.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            ViewHelper.AppNavigationPage.Navigation.PopToRootAsync();
            return true;
        }

        /// <summary>
        /// The argument is a member ID appended to the path, for example account/u1. The reply must
        /// hold an AccoutInfo object with every key read below, and each value is copied as a
        /// string into the static LoginClass fields.
        /// </summary>
        public void SaveUserInfo(string text)
        {
            String url = Helpers.Common.appDomain + "account/" + text;
            NetHelper.GetStringByUrl(url).ContinueWith(t =>
            {
                // On failure only an error is shown. LoginClass, Settings and navigation are left
                // as they were.
                if (t.Exception != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Error("登录异常:" + t.Exception.Message);
                    });
                    return;
                }
                JObject jModel = NetHelper.LoadTryTwo(t.Result);
                Models.LoginClass.Login_Guid = jModel["AccoutInfo"]["Guid"].ToString();
                Models.LoginClass.Login_MemLoginID = jModel["AccoutInfo"]["MemLoginID"].ToString();
                Models.LoginClass.Login_Pwd = jModel["AccoutInfo"]["Pwd"].ToString();
                Models.LoginClass.Login_PayPwd = jModel["AccoutInfo"]["PayPwd"].ToString();
                Models.LoginClass.Login_Email = jModel["AccoutInfo"]["Email"].ToString();
                Models.LoginClass.Login_AdvancePayment = jModel["AccoutInfo"]["AdvancePayment"].ToString();
                Models.LoginClass.Login_Mobile = jModel["AccoutInfo"]["Mobile"].ToString();
                Models.LoginClass.Login_Score = jModel["AccoutInfo"]["Score"].ToString();
                Models.LoginClass.Login_MemberRank = jModel["AccoutInfo"]["MemberRank"].ToString();
                Models.LoginClass.Login_RememberMe = jModel["AccoutInfo"]["RememberMe"].ToString();
                Models.LoginClass.Login_Url = jModel["AccoutInfo"]["Url"].ToString();
                Models.LoginClass.Login_RealName = jModel["AccoutInfo"]["RealName"].ToString();
                Models.LoginClass.Login_Name = jModel["AccoutInfo"]["Name"].ToString();
                Models.LoginClass.Login_QQ = jModel["AccoutInfo"]["QQ"].ToString();
                Models.LoginClass.Login_Photo = jModel["AccoutInfo"]["Photo"].ToString();
                Models.LoginClass.Login_MemberType = jModel["AccoutInfo"]["MemberType"].ToString();
                Models.LoginClass.Login_CartCount = jModel["AccoutInfo"]["CartCount"].ToString();
                Models.LoginClass.Login_CollectProductCount = jModel["AccoutInfo"]["CollectProductCount"].ToString();
                Models.LoginClass.Login_CollectShopCount = jModel["AccoutInfo"]["CollectShopCount"].ToString();
                // An empty isWDStore becomes 0. Otherwise the value must parse as an integer, so
                // "1" gives 1.
                if (String.IsNullOrEmpty(jModel["AccoutInfo"]["isWDStore"].ToString())){
                    Models.LoginClass.Login_isWDStore = 0;
                }
                else{
                    Models.LoginClass.Login_isWDStore = Convert.ToInt32(jModel["AccoutInfo"]["isWDStore"].ToString());
                }
                // Settings is written before SetDistribution runs in the same main-thread
                // callback, because SetDistribution reads Settings.loginAccount.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Settings.loginAccount = Models.LoginClass.Login_MemLoginID;
                    Settings.loginPassword = Models.LoginClass.Login_Pwd;

                    SetDistribution();
                });
                // The navigation below is queued after that callback, so the credentials are
                // stored and the distribution request starts before any page change.
                if (this.JumpPage == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ViewHelper.OpenPage(ViewHelper.CenterPage);
                    });
                }
                else
                {
                    // Types are compared by FullName equality, so only exact types match and
                    // subclasses do not. The type checks are independent ifs, but at most one can
                    // match. A JumpPage of any other type, or a ProductDetailsPage with an
                    // unlisted JumpType, leaves the login page open.
                    if (this.JumpPage.GetType().FullName == typeof(Category.ProductDetailsPage).FullName)
                    {
                        if (this.JumpType == "Order")
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // On iOS the product page is only uncovered. Elsewhere its
                                // Open_OrderDetailPage runs first, and then the login page is
                                // removed.
                                if (Device.OS.Equals(TargetPlatform.iOS))
                                {
                                    ViewHelper.RemovePage(this);
                                }
                                else
                                {
                                    ((Category.ProductDetailsPage)this.JumpPage).Open_OrderDetailPage();
                                    ViewHelper.RemovePage(this);
                                }
                            });
                        }
                        if (this.JumpType == "Cart")
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // The same platform split as the Order case, with Open_CartPage in
                                // place of the order view.
                                if (Device.OS.Equals(TargetPlatform.iOS))
                                {
                                    ViewHelper.RemovePage(this);
                                }
                                else
                                {
                                    ((Category.ProductDetailsPage)this.JumpPage).Open_CartPage();
                                    ViewHelper.RemovePage(this);
                                }
                            });
                        }
                        if (this.JumpType == "Collect")
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ViewHelper.RemovePage(this);
                            });
                        }
                        if (this.JumpType == "DetailsVoucher")
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ViewHelper.RemovePage(this);
                            });
                        }
                        if (this.JumpType == "ShopVoucher")
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ViewHelper.RemovePage(this);
                            });
                        }

                    }
                    if (this.JumpPage.GetType().FullName == typeof(Shop.ShopDetailsPage).FullName)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                              ViewHelper.RemovePage(this);
                        });
                    }
                    // MainPage, CategoryPage and ImagePage each have the login page removed and
                    // then their own OpenCartPage called.
                    if (this.JumpPage.GetType().FullName == typeof(MainPage).FullName)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ViewHelper.RemovePage(this);
                            ((MainPage)this.JumpPage).OpenCartPage();
                        });
                    }
                    if (this.JumpPage.GetType().FullName == typeof(Category.CategoryPage).FullName)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ViewHelper.RemovePage(this);
                            ((Category.CategoryPage)this.JumpPage).OpenCartPage();
                        });
                    }
                    if (this.JumpPage.GetType().FullName == typeof(ImagePage.ImagePage).FullName)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ViewHelper.RemovePage(this);
                            ((ImagePage.ImagePage)this.JumpPage).OpenCartPage();
                        });
                    }
                    // These three targets are not reused. A fresh instance is opened instead, and
                    // AgentListPage gets PageSource "Daili".
                    if (this.JumpPage.GetType().FullName == typeof(MainView.NoAgentPage).FullName)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ViewHelper.RemovePage(this);
                            ViewHelper.OpenPage(new MainView.NoAgentPage());
                        });
                    }
                    if (this.JumpPage.GetType().FullName == typeof(Category.AgentListPage).FullName)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ViewHelper.RemovePage(this);
                            ViewHelper.OpenPage(new Category.AgentListPage() { PageSource = "Daili" });
                        });
                    }
                    if (this.JumpPage.GetType().FullName == typeof(PersonalCenter.CenterFreeNaPage).FullName)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ViewHelper.RemovePage(this);
                            ViewHelper.OpenPage(new PersonalCenter.CenterFreeNaPage());
                        });
                    }
                }
            });
        }

        /// <summary>
        /// Reports the stored InterestCode for the newly logged-in account, using Settings values
        /// written just before this call.
        /// </summary>
        private void SetDistribution()
        {
            // Runs only when an InterestCode is stored and differs from the logged-in account, so
            // an account never registers against its own code.
            if (!string.IsNullOrWhiteSpace(Settings.InterestCode) && !Settings.loginAccount.Equals(Settings.InterestCode))
            {
                AsyncMsg msg = new AsyncMsg();
                // The completion handler is empty, so the reply is ignored and nothing is shown
                // either way.
                msg.Completion += delegate(object Result, string ee) { };
                string url = Common.appDomain + "AddAppIPShopid/";
                // The account goes into the path and the code into the query. Account u1 with code
                // 88 requests appDomain + "AddAppIPShopid/u1?shopid=88".
                String param = Settings.loginAccount + "?shopid=" + Settings.InterestCode;
                NetHelper.GetStringByUrl(url + param, msg);
            }
        }
    }
}
