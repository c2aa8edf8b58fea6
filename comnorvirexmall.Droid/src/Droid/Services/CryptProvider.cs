/*
 * Registers two MD5 services with the Forms DependencyService. CryptProvider hashes UTF-8 text and
 * KdApiSearchMD5 hashes text in a named charset; both turn the 16-byte digest into text through
 * the shared Hex helper.
 */
using System.Security.Cryptography;
using System.Text;
using com.norvirex.mall.Services;

[assembly: Xamarin.Forms.Dependency(typeof(com.norvirex.mall.Droid.Services.CryptProvider))]
[assembly: Xamarin.Forms.Dependency(typeof(com.norvirex.mall.Droid.Services.KdApiSearchMD5))]
namespace com.norvirex.mall.Droid.Services
{
    //MD5：小写十六进制
    public class CryptProvider : iCryptProvider
    {
        public string CreateMD5(string text)
        {
            return GetMD5(text);
        }

        public string GetMD5(string encypStr)
        {
            return KdApiSearchMD5.Hex(MD5.HashData(Encoding.UTF8.GetBytes(encypStr)));
        }
    }

    public class KdApiSearchMD5 : iKdApiSearchMD5
    {
        public string KdApiMD5(string str, string charset)
        {
            return Hex(MD5.HashData(Encoding.GetEncoding(charset).GetBytes(str)));
        }

        /// <summary>
        /// Writes each byte as two lowercase hex digits, so a 16-byte digest becomes 32 characters;
        /// for example, byte 0x0A gives "0a".
        /// </summary>
        internal static string Hex(byte[] hash)
        {
            var text = new StringBuilder();
            foreach (byte b in hash) text.Append(b.ToString("x2"));
            return text.ToString();
        }
    }
}
