// Stand-in for small parts of Android: android.view window features, android.net.Uri, and namespaces that
// the Android head only imports (each needs one type to exist for a `using`).
namespace Android.Views
{
    public enum WindowFeatures
    {
        NoTitle = 1,
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => text;
    }
}

namespace Android.Util
{
    public class AndroidRuntimeException : System.Exception
    {
        public AndroidRuntimeException(string message) : base(message) { }
    }
}

namespace Android.Webkit
{
    // Stand-in placeholder: the namespace is imported by the Android head, no member is used.
    internal sealed class WebViewClient { }
}

namespace Android.Appwidget
{
    // Stand-in placeholder: the namespace is imported by the Android head, no member is used.
    internal sealed class AppWidgetManager { }
}

namespace Android.Nfc.CardEmulators
{
    // Stand-in placeholder: the namespace is imported by the Android head, no member is used.
    internal sealed class HostApduService { }
}
