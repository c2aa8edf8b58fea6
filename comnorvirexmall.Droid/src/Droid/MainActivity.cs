/*
 * Hosts the Xamarin.Forms app on Android. MainActivity sets up the Forms runtime and its plug-ins,
 * registers with the WeChat SDK, hands itself to several service classes and starts JPush. It then
 * loads App with the "homepage" route. MainPageActivity loads the same App with a MainPage root
 * and the "jpush" route instead. MainApplication tracks the current activity through lifecycle
 * callbacks so plug-ins can reach it. PlatformHelper gets or creates the Forms renderer for an
 * element.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using CarouselView.FormsPlugin.Android;

using ImageCircle.Forms.Plugin.Droid;
using Com.Tencent.MM.Sdk.Openapi;

using ZXing.Mobile;
using Android.Nfc.CardEmulators;
using Com.Tencent.MM.Sdk.Modelmsg;
using CN.Jpush.Android.Api;
using Newtonsoft.Json.Linq;
using com.norvirex.mall.Droid.PageActivity;

namespace com.norvirex.mall.Droid
{
    /// <summary>
    /// Because ScreenSize and Orientation are declared here, rotation and size changes reach the
    /// running instance instead of recreating it and rerunning the setup in OnCreate.
    /// </summary>
    [Activity(Label = "com.norvirex.mall",
        Icon = "@drawable/icon",
        ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation,
        MainLauncher = false)]
    //APP主页面
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsApplicationActivity
    {

        /// <summary> 微信 </summary>
        public static IWXAPI wxApi;
        public static readonly string APP_ID = "YOUR_WECHAT_APP_ID";

        protected override void OnCreate(Bundle bundle)
        {

            // Forms.Init must come after base.OnCreate and before LoadApplication. The renderer
            // and scanner plug-ins are set up before any page that uses them is built.
            base.OnCreate(bundle);

            Forms.Init(this, bundle);
            ImageCircleRenderer.Init();
            MobileBarcodeScanner.Initialize(Application);

            CarouselViewRenderer.Init();

            // The true argument turns on the SDK's signature check. wxApi is static, so other code
            // sends requests through this one registered instance.
            wxApi = WXAPIFactory.CreateWXAPI(this, APP_ID, true);
            wxApi.RegisterApp(APP_ID);

            // Each service stores this activity in its static PA so it can act through it. A
            // recreated MainActivity overwrites these values with the newer instance.
            Services.OpenUrl.PA = this;
            Services.WX.PA = this;
            Services.QQ.PA = this;
            Services.Scanner.PA = this;
            Services.GetVersion.PA = this;

            JPushInterface.SetDebugMode(true);
            // JPush is initialised before its registration ID is requested.
            JPushInterface.Init(this);
            JPushInterface.GetRegistrationID(this);
            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
            var navigationPage = new NavigationPage();
            LoadApplication(new App(navigationPage, "homepage"));
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void OnStart()
        {
            base.OnStart();
        }
    }

    /// <summary>
    /// 获取当前的页面Context
    /// </summary>
    [Application]
    public class MainApplication : Android.App.Application, Android.App.Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// Xamarin.Android needs this constructor to build the managed object around an existing
        /// Java-side handle.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transer)
          : base(handle, transer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // Registering here means every activity created afterwards reports its lifecycle to
            // this object.
            RegisterActivityLifecycleCallbacks(this);
        }

        public override void OnTerminate()
        {
            base.OnTerminate();
            UnregisterActivityLifecycleCallbacks(this);
        }

        /// <summary>
        /// Created, started and resumed all set CrossCurrentActivity, so it holds the most recently
        /// shown activity. The remaining callbacks leave it unchanged.
        /// </summary>
        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityDestroyed(Activity activity)
        {
        }

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivityResumed(Activity activity)
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityStarted(Activity activity)
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityStopped(Activity activity)
        {
        }
    }


    [Activity(Label = "MainPageActivity")]
    class MainPageActivity : Xamarin.Forms.Platform.Android.FormsApplicationActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Forms.Init(this, savedInstanceState);
            // MainPage starts a fresh navigation stack, unlike MainActivity's empty
            // NavigationPage.
            var navigationPage = new NavigationPage(new Views.MainPage());
            LoadApplication(new App(navigationPage, "jpush"));
        }
    }
}

namespace com.norvirex.mall.Droid
{
    static class PlatformHelper
    {
        /// <summary>
        /// Returns the renderer already attached to the element. If there is none, it creates one
        /// and attaches it, so later calls get the same instance.
        /// </summary>
        public static IVisualElementRenderer GetOrCreateRenderer(this VisualElement bindable)
        {
            IVisualElementRenderer renderer = Xamarin.Forms.Platform.Android.Platform.GetRenderer(bindable);

            if (renderer == null)
            {
                renderer = Xamarin.Forms.Platform.Android.Platform.CreateRenderer(bindable);
                Xamarin.Forms.Platform.Android.Platform.SetRenderer(bindable, renderer);
            }
            return renderer;
        }
    }
}
