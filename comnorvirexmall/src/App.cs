/*
 * Sets up shared app state and the root navigation, then probes the API domain. A reply starts a
 * background re-login with the saved account; a failure replaces the main page with an error page.
 * The re-login posts the saved credentials, loads account info under the parent id when there is
 * one, and stores it in LoginClass.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Forms;

namespace com.norvirex.mall
{
    public class App : Application
    {
        /// <summary> 屏幕宽度（与设备无关的单位），各页面按它计算尺寸 </summary>
        public static double ScreenWidth;
        /// <summary> "Set" 打开日志，"off" 关闭 </summary>
        public static string Logset = "off";
        /// <summary> 推送消息的值 </summary>
        public static string Release;
        /// <summary> 推送消息 "oid,detail" 中的 detail </summary>
        public static string Odetail;

        /// <summary>
        /// "homepage": the NavigationPage is empty and the home page becomes its root.
        /// "jpush": the root is already in it.
        /// </summary>
        public App(NavigationPage navigationPage, string type)
        {
            ScreenWidth = Device.Info.ScaledScreenSize.Width;
            // Any other type leaves the navigation stack as given.
            if (type == "homepage")
            {
                navigationPage.PushAsync(new Views.MainPage());
            }
            ViewHelper.AppNavigationPage = navigationPage;
            MainPage = navigationPage;

            AsyncMsg msg = new AsyncMsg();
            msg.Completion += delegate (object Result, string e)
            {
                LoginAgain();
            };
            // Cancel is raised on a background thread, so the page swap is moved to the main
            // thread.
            msg.Cancel += delegate (object Result, string e)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    MainPage = new Views.ErrorPage();
                });
            };
            NetHelper.GetStringByUrl(Common.appDomain, msg);
        }

        /// <summary>
        /// 用保存的账号在后台重新登录
        /// </summary>
        private void LoginAgain()
        {
            // With no saved account there is nothing to log in with.
            if (string.IsNullOrEmpty(Settings.loginAccount))
            {
                return;
            }
            NetHelper.Post_FormData(Common.appDomain + "account/login/", "MemLoginID=" + Settings.loginAccount + "&Pwd=" + Settings.loginPassword).ContinueWith(t =>
            {
                JObject jModel = NetHelper.LoadTryTwo(t.Result);
                // Stops without notice on any return other than "200", including the empty object
                // that unparsable text produces.
                if (jModel["return"]?.ToString() != "200")
                {
                    return;
                }
                // Fatherid wins when present. For example, MemLoginID A with Fatherid B fetches
                // account/B, but loginid still stores A.
                string id = String.IsNullOrEmpty(jModel["Fatherid"]?.ToString()) ? jModel["MemLoginID"].ToString() : jModel["Fatherid"].ToString();
                NetHelper.GetStringByUrl(Common.appDomain + "account/" + id).ContinueWith(a =>
                {
                    JToken info = NetHelper.LoadTryTwo(a.Result)["AccoutInfo"];
                    // A missing AccoutInfo leaves LoginClass unchanged.
                    if (info == null)
                    {
                        return;
                    }
                    LoginClass.SetAccount(info);
                    LoginClass.loginid = jModel["MemLoginID"].ToString();
                    LoginClass.loginpwd = Settings.loginPassword;
                });
            });
        }
    }
}
