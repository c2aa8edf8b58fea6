/*
 * Holds the server addresses, all built on one base URL that the MALL_SERVER environment variable
 * can replace. Adds helpers for the WeChat pay signing string, timestamps, random codes and phone
 * or password checks. Every random value comes from one shared Random, locked on each use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace com.norvirex.mall.Helpers
{
    public static class Common
    {
        /// <summary>
        /// 服务器地址，默认本机的商城服务（MALL_SERVER 可指向别处）
        /// </summary>
        static readonly string server = Environment.GetEnvironmentVariable("MALL_SERVER") ?? "http://127.0.0.1:5080/";
        /// <summary> 商城接口 </summary>
        public static string appDomain = server + "api/";
        /// <summary> 微分销网页 </summary>
        public static string wfxDomain = server + "wfx/";
        /// <summary> 支付网页与图片 </summary>
        public static string appPay = server + "pay/";
        /// <summary> 微信登录接口（代替 https://api.weixin.qq.com/） </summary>
        public static string wxApiDomain = server + "weixin/";
        /// <summary> 微信支付接口（代替 https://api.mch.weixin.qq.com/） </summary>
        public static string wxPayDomain = server + "wxpay/";
        /// <summary> 快递查询接口 </summary>
        public static string kdApiDomain = server + "kdniao/";

        /// <summary>
        /// Random is not thread-safe, so each use below is locked.
        /// </summary>
        static readonly Random random = new Random();

        /// <summary>
        /// 微信支付签名串：参数名按 ASCII 排序，空值不参与，k=v 以 &amp; 连接
        /// </summary>
        public static string GetSignContent(Dictionary<string, string> parameters)
        {
            // For example, {b=2, a=1, c=""} gives "a=1&b=2". Ordinal order puts uppercase keys
            // before lowercase ones.
            return string.Join("&", parameters.Where(p => !string.IsNullOrEmpty(p.Value)).OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
        }

        /// <summary> 时间戳（秒） </summary>
        public static string getTimestamp()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
        }

        /// <summary> 指定长度的字母数字随机串 </summary>
        public static string GenerateRandomNumber(int length)
        {
            return CreateRandom("0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz", length);
        }

        /// <summary> 三位随机数，接在订单号后 </summary>
        public static string getTreeNumRandom()
        {
            lock (random)
            {
                // The upper bound is exclusive, so results run from 100 to 999 and always have
                // three digits.
                return random.Next(100, 1000).ToString();
            }
        }

        /// <summary> 手机号 </summary>
        public static bool IsTelphone(string str)
        {
            // Null is treated as empty and fails. A match is 11 digits: a 1, then 3–9, then nine
            // more digits.
            return Regex.IsMatch(str ?? "", @"^1[3-9]\d{9}$");
        }

        /// <summary> 6-16位英文+数字组合密码 </summary>
        public static bool IsPassWord(string str)
        {
            // The lookaheads require at least one digit and one letter; "abc123" passes and
            // "abcdef" fails.
            return Regex.IsMatch(str ?? "", @"^(?=.*[0-9])(?=.*[a-zA-Z])[0-9a-zA-Z]{6,16}$");
        }

        /// <summary> 指定长度的数字验证码 </summary>
        public static string CreateRandomCode(int length)
        {
            return CreateRandom("0123456789", length);
        }

        static string CreateRandom(string chars, int length)
        {
            StringBuilder sb = new StringBuilder();
            lock (random)
            {
                for (int i = 0; i < length; i++)
                {
                    // A length of zero or less yields an empty string.
                    sb.Append(chars[random.Next(chars.Length)]);
                }
            }
            return sb.ToString();
        }
    }
}
