// Stand-in for android.graphics Bitmap and BitmapFactory: the members the Android head calls to shrink a picture
// (decode, scale, compress), done for real by SkiaSharp.
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
        readonly SKBitmap pixels;

        internal Bitmap(SKBitmap pixels) { this.pixels = pixels; }

        public int Width => pixels.Width;
        public int Height => pixels.Height;

        public enum CompressFormat
        {
            Jpeg,
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            return new Bitmap(src.pixels.Resize(new SKImageInfo(dstWidth, dstHeight), filter ? SKFilterQuality.Medium : SKFilterQuality.None));
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (SKData data = pixels.Encode(SKEncodedImageFormat.Jpeg, quality))
            {
                if (data == null) return false;
                data.SaveTo(stream);
                return true;
            }
        }
    }

    public static class BitmapFactory
    {
        /// <summary>The picture in the bytes, or null when they hold none.</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            SKBitmap pixels = SKBitmap.Decode(new MemoryStream(data, offset, length));
            return pixels == null ? null : new Bitmap(pixels);
        }
    }
}
