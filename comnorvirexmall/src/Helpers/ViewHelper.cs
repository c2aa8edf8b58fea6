/*
 * Wraps navigation on the app-wide NavigationPage that App stores in AppNavigationPage, which must
 * be set before any method here runs. The bottom-bar pages are created once, on first access, and
 * then reused. Opening one again therefore finds the same instance in the stack.
 */
using com.norvirex.mall.Views;
using com.norvirex.mall.Views.Category;
using com.norvirex.mall.Views.PersonalCenter;
using com.norvirex.mall.Views.ShoppingCart;
using System.Linq;
using Xamarin.Forms;

namespace com.norvirex.mall.Helpers
{
    /// <summary>
    /// 页面导航，以及底部按钮共用的页面
    /// </summary>
    public static class ViewHelper
    {
        public static NavigationPage AppNavigationPage { get; set; }

        static AgentListPage agentListPage;
        public static AgentListPage AgentListPage
        {
            get { return agentListPage ?? (agentListPage = new AgentListPage()); }
        }

        static CategoryPage catePage;
        public static CategoryPage CatePage
        {
            get { return catePage ?? (catePage = new CategoryPage()); }
        }

        static CartPage cartPage;
        public static CartPage CartPage
        {
            get { return cartPage ?? (cartPage = new CartPage()); }
        }

        static PersonalPage centerPage;
        public static PersonalPage CenterPage
        {
            get { return centerPage ?? (centerPage = new PersonalPage()); }
        }

        static LoginPage loginPage;
        public static LoginPage LoginPage
        {
            get { return loginPage ?? (loginPage = new LoginPage()); }
        }

        /// <summary>
        /// 打开页面；已在栈中的页面移到栈顶而不重复压栈
        /// </summary>
        public static void OpenPage(Page page, bool animated = true, bool modal = false)
        {
            INavigation navigation = AppNavigationPage.Navigation;
            if (modal)
            {
                // Modal pages skip the stack checks and are pushed every time.
                navigation.PushModalAsync(page, animated);
                return;
            }
            // Opening the page already on top does nothing, which avoids a duplicate push.
            if (navigation.NavigationStack.LastOrDefault() == page)
            {
                return;
            }
            // The root cannot be removed, so reaching it means popping everything above it.
            if (navigation.NavigationStack.FirstOrDefault() == page)
            {
                navigation.PopToRootAsync(animated);
                return;
            }
            // A page deeper in the stack is cut out and pushed again. For example, stack [Main,
            // Cart, Detail] opening Cart becomes [Main, Detail, Cart].
            if (navigation.NavigationStack.Contains(page))
            {
                navigation.RemovePage(page);
            }
            navigation.PushAsync(page, animated);
        }

        /// <summary>
        /// 关闭当前页面
        /// </summary>
        public static void ClosePage()
        {
            INavigation navigation = AppNavigationPage.Navigation;
            // Modal pages close first. The root is never popped, so one page and no modal means
            // nothing happens.
            if (navigation.ModalStack.Count > 0)
            {
                navigation.PopModalAsync();
            }
            else if (navigation.NavigationStack.Count > 1)
            {
                navigation.PopAsync();
            }
        }

        /// <summary>
        /// 移除页面，无论它在栈顶还是栈中
        /// </summary>
        public static void RemovePage(Page page)
        {
            INavigation navigation = AppNavigationPage.Navigation;
            if (navigation.ModalStack.Contains(page))
            {
                navigation.PopModalAsync();
            }
            else if (navigation.NavigationStack.Count > 1 && navigation.NavigationStack.Last() == page)
            {
                navigation.PopAsync(false);
            }
            else if (navigation.NavigationStack.Skip(1).Contains(page))
            {
                navigation.RemovePage(page);
            }
        }
    }
}
