// Stand-in for the Xamarin.Forms Android platform (Xamarin.Forms.Platform.Android): Forms.Init/Context,
// FormsApplicationActivity.LoadApplication, and the Platform renderer calls. There are no renderers: the
// device stand-in reads the Forms element tree itself.
using Android.OS;
using Android.StandIn;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>The activity that last called Init.</summary>
        public static global::Android.Content.Context Context { get; private set; }

        public static void Init(global::Android.Content.Context activity, Bundle bundle)
        {
            Context = activity;
            // The idiom is always Phone here. Xamarin.Forms chooses Phone or Tablet from the
            // screen size.
            Device.SetIdiom(TargetIdiom.Phone);
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new PhoneDeviceInfo();
            Ticker.SetDefault(null);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, PropertiesDeserializer>();
            FormsScreen.Attach(Host.MainLooper);
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
    }

    public static class Platform
    {
        public static readonly BindableProperty RendererProperty =
            BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);

        public static IVisualElementRenderer GetRenderer(VisualElement bindable) =>
            (IVisualElementRenderer)bindable.GetValue(RendererProperty);

        public static void SetRenderer(VisualElement bindable, IVisualElementRenderer value) =>
            bindable.SetValue(RendererProperty, value);

        /// <summary>
        /// The renderer here holds only the element and has no Android view. Xamarin.Forms creates
        /// the renderer registered for the element's type.
        /// </summary>
        public static IVisualElementRenderer CreateRenderer(VisualElement element) => new PlainRenderer(element);

        sealed class PlainRenderer : IVisualElementRenderer
        {
            public PlainRenderer(VisualElement element) { Element = element; }
            public VisualElement Element { get; }
        }
    }

    /// <summary>An activity that shows a Forms application.</summary>
    public class FormsApplicationActivity : global::Android.App.Activity
    {
        Xamarin.Forms.Application application;
        bool started, appStarted;

        protected FormsApplicationActivity() { }

        /// <summary>The application this activity shows (null before LoadApplication).</summary>
        public Xamarin.Forms.Application LoadedApplication => application;

        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            this.application = application ?? throw new System.ArgumentNullException(nameof(application));
            Xamarin.Forms.Application.Current = application;
            if (started) StartApplication();
        }

        void StartApplication()
        {
            if (appStarted) application.SendResume();
            else application.SendStart();
            appStarted = true;
        }

        protected override void OnStart()
        {
            base.OnStart();
            started = true;
            if (application != null) StartApplication();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (application != null) Xamarin.Forms.Application.Current = application;
        }

        protected override void OnStop()
        {
            base.OnStop();
            started = false;
            application?.SendSleep();
        }

        public override void OnBackPressed()
        {
            if (application != null && FormsScreen.SendBack(application)) return;
            base.OnBackPressed();
        }
    }
}
