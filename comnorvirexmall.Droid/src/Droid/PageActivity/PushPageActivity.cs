/*
 * Base activity for every page a push opens; each subclass supplies the page through PushPage,
 * which reads App.Release or App.Odetail. When another activity already sits below this one in the
 * task, the page is pushed into the running navigation and this activity finishes. Otherwise it
 * initialises Forms, the plugins, the WeChat API and the service activity fields, loads App over a
 * home-page root, and then opens the page.
 */
using Android.OS;
using CarouselView.FormsPlugin.Android;
using Com.Tencent.MM.Sdk.Openapi;
using ImageCircle.Forms.Plugin.Droid;
using com.norvirex.mall.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ZXing.Mobile;

namespace com.norvirex.mall.Droid.PageActivity
{
    //推送打开的页面：APP 已在运行时，在它的导航中打开推送所指的页面（App.Release / App.Odetail）并结束本活动；
    //否则像 MainActivity 一样初始化，以首页为根载入 App，再打开该页面
    public abstract class PushPageActivity : FormsApplicationActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Not being the task root means an earlier activity runs below this one, so OpenPage
            // relies on the AppNavigationPage that the earlier App set.
            if (!IsTaskRoot)
            {
                ViewHelper.OpenPage(PushPage());
                Finish();
                return;
            }

            Forms.Init(this, bundle);
            ImageCircleRenderer.Init();
            MobileBarcodeScanner.Initialize(Application);
            CarouselViewRenderer.Init();

            MainActivity.wxApi = WXAPIFactory.CreateWXAPI(this, MainActivity.APP_ID, true);
            MainActivity.wxApi.RegisterApp(MainActivity.APP_ID);

            Services.OpenUrl.PA = this;
            Services.WX.PA = this;
            Services.QQ.PA = this;
            Services.Scanner.PA = this;
            Services.GetVersion.PA = this;
            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

            var navigationPage = new NavigationPage(new Views.MainPage());
            // "jpush" stops App from pushing a second home page, because MainPage is already the
            // root here.
            LoadApplication(new App(navigationPage, "jpush"));
            ViewHelper.OpenPage(PushPage());
        }

        /// <summary> 推送所指的页面 </summary>
        protected abstract Page PushPage();
    }
}
