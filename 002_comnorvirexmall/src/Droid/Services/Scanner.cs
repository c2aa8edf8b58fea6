using System.Threading.Tasks;
using Android.App;
using com.norvirex.mall.Services;
using Xamarin.Forms;
using ZXing.Mobile;

[assembly: Dependency(typeof(com.norvirex.mall.Droid.Services.Scanner))]
namespace com.norvirex.mall.Droid.Services
{
    /// <summary>
    /// 扫一扫：ZXing 打开摄像头，返回扫到的内容；取消时为 null
    /// </summary>
    public class Scanner : IScanner
    {
        public static Activity PA;

        public async Task<string> Scan()
        {
            MobileBarcodeScanner scanner = new MobileBarcodeScanner();
            ZXing.Result result = await scanner.Scan();
            return result?.Text;
        }
    }
}
