/*
 * Opens the ZXing barcode scanner and returns the decoded text, or null when the scan is cancelled
 * and no result comes back.
 */
using System.Threading.Tasks;
using Android.App;
using com.norvirex.mall.Services;
using ZXing.Mobile;

[assembly: Xamarin.Forms.Dependency(typeof(com.norvirex.mall.Droid.Services.Scanner))]
namespace com.norvirex.mall.Droid.Services
{
    public class Scanner : IScanner
    {
        public static Activity PA;

        //扫码，取消时返回null
        public async Task<string> Scan()
        {
            var result = await new MobileBarcodeScanner().Scan();
            return result?.Text;
        }
    }
}
