/*
 * Decodes image bytes and scales both sides by one ratio so the image fits within the limits.
 * Returns the result as JPEG bytes at quality 90.
 */
using System;
using System.IO;
using Android.Graphics;
using com.norvirex.mall.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(com.norvirex.mall.Droid.Services.ReduceImage))]
namespace com.norvirex.mall.Droid.Services
{
    /// <summary>
    /// 按比例缩小图片，使它落在 maxWidth × maxHeight 之内（不放大），再压成 JPEG
    /// </summary>
    public class ReduceImage : iReduceImage
    {
        public byte[] ResizeImage(byte[] imageData, double maxWidth, double maxHeight)
        {
            Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
            // Capping the ratio at 1 keeps small images at their size. For example, 4000×3000 with
            // 1000×1000 limits gives min(0.25, 0.333) = 0.25, which yields 1000×750.
            double ratio = Math.Min(1, Math.Min(maxWidth / originalImage.Width, maxHeight / originalImage.Height));
            // The floor of 1 stops a very thin image from truncating to a zero-pixel side.
            int width = Math.Max(1, (int)(originalImage.Width * ratio));
            int height = Math.Max(1, (int)(originalImage.Height * ratio));
            Bitmap resizedImage = Bitmap.CreateScaledBitmap(originalImage, width, height, false);
            using (MemoryStream ms = new MemoryStream())
            {
                resizedImage.Compress(Bitmap.CompressFormat.Jpeg, 90, ms);
                return ms.ToArray();
            }
        }
    }
}
