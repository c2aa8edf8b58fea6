/*
 * Sends HTTP requests through one shared HttpClient, each run on the thread pool by Send. Send
 * treats non-success status codes as errors, logs each failure and rethrows it. Task forms return
 * the body text; AsyncMsg forms pass the task to Raise, which fires the message's events. LoadTry
 * and LoadTryTwo turn reply text into JSON without throwing on bad input.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace com.norvirex.mall.Helpers
{
    /// <summary>
    /// 网络请求。带 AsyncMsg 的方法在调用返回之后、在后台线程上触发 Completion（结果文本）或 Cancel（错误信息）。
    /// </summary>
    public static class NetHelper
    {
        public static string s;

        /// <summary>
        /// A single client serves every call, so connections can be reused between requests.
        /// </summary>
        static readonly HttpClient client = new HttpClient();

        public static Task<string> GetStringByUrl(string url)
        {
            return Send(() => client.GetAsync(url));
        }

        public static void GetStringByUrl(string url, AsyncMsg msg)
        {
            Raise(GetStringByUrl(url), msg);
        }

        /// <summary> 表单提交，formBody 为 k=v&amp;k2=v2 </summary>
        public static Task<string> Post_FormData(string url, string formBody)
        {
            return Send(() => client.PostAsync(url, new StringContent(formBody, Encoding.UTF8, "application/x-www-form-urlencoded")));
        }

        public static void Post_FormData(string url, string formBody, AsyncMsg msg)
        {
            Raise(Post_FormData(url, formBody), msg);
        }

        /// <summary> 提交 JSON </summary>
        public static void Post_Data(string url, string jsonBody, AsyncMsg msg)
        {
            Raise(Send(() => client.PostAsync(url, new StringContent(jsonBody, Encoding.UTF8, "application/json"))), msg);
        }

        /// <summary> 微信统一下单，提交 XML </summary>
        public static Task<string> Unifiedorder(string xml, string url)
        {
            return Send(() => client.PostAsync(url, new StringContent(xml, Encoding.UTF8, "text/xml")));
        }

        static Task<string> Send(Func<Task<HttpResponseMessage>> request)
        {
            return Task.Run(async () =>
            {
                try
                {
                    HttpResponseMessage response = await request();
                    // A 404 or 500 throws here and takes the same path as a network error.
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsStringAsync();
                }
                catch (Exception ex)
                {
                    SetLog("* 获取数据失败 GetStringByUrl", "," + ex.Message);
                    // Rethrowing faults the task, so callers and Raise both see the error.
                    throw;
                }
            });
        }

        static void Raise(Task<string> task, AsyncMsg msg)
        {
            task.ContinueWith(t =>
            {
                if (t.Exception != null)
                {
                    // The task's AggregateException wraps the real error. Its message goes to
                    // Cancel along with a null result.
                    msg.OnCancel(null, t.Exception.InnerException.Message);
                }
                else
                {
                    msg.OnCompletion(t.Result, "");
                }
            }, TaskScheduler.Default);
        }

        /// <summary>
        /// 取 JSON 对象中 key 的数组；空、非 JSON 或没有该键时返回空列表，从不返回 null
        /// </summary>
        public static List<T> LoadTry<T>(object tag, string key)
        {
            try
            {
                // A missing key or a value that is not a list yields an empty list. For example,
                // {"items":[1,2]} with key "items" gives two entries.
                return LoadTryTwo(tag?.ToString())[key]?.ToObject<List<T>>() ?? new List<T>();
            }
            catch (Exception ex) when (ex is JsonException || ex is ArgumentException || ex is InvalidCastException)
            {
                return new List<T>();
            }
        }

        /// <summary>
        /// 解析 JSON 对象；空或非 JSON 时返回空对象，从不返回 null
        /// </summary>
        public static JObject LoadTryTwo(string text)
        {
            try
            {
                // Null text throws ArgumentNullException, and malformed JSON or a JSON array
                // throws JsonReaderException. Both end in an empty JObject.
                return JObject.Parse(text);
            }
            catch (Exception ex) when (ex is JsonException || ex is ArgumentNullException || ex is InvalidCastException)
            {
                return new JObject();
            }
        }

        /// <summary>
        /// 日志打开（App.Logset 为 "Set"）时，把一行记录追加到 Settings.Log
        /// </summary>
        public static void SetLog(string title, string message)
        {
            // The comparison is case-sensitive, so only exactly "Set" turns logging on.
            if (App.Logset.Equals("Set"))
            {
                // Application properties change on the main thread, even when a failure in Send's
                // background task logs here.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    Settings.Log += DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + title + message + "\n";
                });
            }
        }
    }
}
