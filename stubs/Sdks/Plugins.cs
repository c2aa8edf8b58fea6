// Stand-ins for the Forms plugins' Android parts: ZXing.Mobile (barcode scanner), ImageCircle and the
// CarouselView plugin (renderer set-up), and Plugin.CurrentActivity (the activity on top).
using System.Threading.Tasks;

namespace ZXing
{
    public class Result
    {
        public Result(string text) { Text = text; }
        public string Text { get; }
    }
}

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        /// <summary>What the camera sees at the next scan (the device stand-in sets it); none: the user backs out.</summary>
        public static string NextCode { get; set; }

        public static void Initialize(global::Android.App.Application app) { }

        /// <summary>Opens the camera and answers the code it reads, or null if the scan is cancelled.</summary>
        public Task<Result> Scan()
        {
            string code = NextCode;
            NextCode = null;
            return Task.FromResult(code == null ? null : new Result(code));
        }
    }
}

namespace ImageCircle.Forms.Plugin.Droid
{
    public static class ImageCircleRenderer
    {
        public static void Init() { }
    }
}

namespace CarouselView.FormsPlugin.Android
{
    public static class CarouselViewRenderer
    {
        public static void Init() { }
    }
}

namespace Plugin.CurrentActivity
{
    public static class CrossCurrentActivity
    {
        public static CurrentActivity Current { get; } = new CurrentActivity();
    }

    public sealed class CurrentActivity
    {
        public global::Android.App.Activity Activity { get; set; }
    }
}
