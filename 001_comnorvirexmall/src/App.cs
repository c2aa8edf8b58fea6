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
            if (string.IsNullOrEmpty(Settings.loginAccount))
            {
                return;
            }
            NetHelper.Post_FormData(Common.appDomain + "account/login/", "MemLoginID=" + Settings.loginAccount + "&Pwd=" + Settings.loginPassword).ContinueWith(t =>
            {
                JObject jModel = NetHelper.LoadTryTwo(t.Result);
                if (jModel["return"]?.ToString() != "200")
                {
                    return;
                }
                string id = String.IsNullOrEmpty(jModel["Fatherid"]?.ToString()) ? jModel["MemLoginID"].ToString() : jModel["Fatherid"].ToString();
                NetHelper.GetStringByUrl(Common.appDomain + "account/" + id).ContinueWith(a =>
                {
                    JToken info = NetHelper.LoadTryTwo(a.Result)["AccoutInfo"];
                    if (info == null)
                    {
                        return;
                    }
                    LoginClass.Login_MemLoginID = info["MemLoginID"].ToString();
                    LoginClass.Login_Pwd = info["Pwd"].ToString();
                    LoginClass.Login_PayPwd = info["PayPwd"].ToString();
                    LoginClass.Login_Email = info["Email"].ToString();
                    LoginClass.Login_AdvancePayment = info["AdvancePayment"].ToString();
                    LoginClass.Login_Mobile = info["Mobile"].ToString();
                    LoginClass.Login_Score = info["Score"].ToString();
                    LoginClass.Login_MemberRank = info["MemberRank"].ToString();
                    LoginClass.Login_RememberMe = info["RememberMe"].ToString();
                    LoginClass.Login_Url = info["Url"].ToString();
                    LoginClass.Login_RealName = info["RealName"].ToString();
                    LoginClass.Login_Name = info["Name"].ToString();
                    LoginClass.Login_QQ = info["QQ"].ToString();
                    LoginClass.Login_Photo = info["Photo"].ToString();
                    LoginClass.Login_MemberType = info["MemberType"].ToString();
                    LoginClass.Login_CartCount = info["CartCount"].ToString();
                    LoginClass.Login_CollectProductCount = info["CollectProductCount"].ToString();
                    LoginClass.Login_CollectShopCount = info["CollectShopCount"].ToString();
                    LoginClass.Login_isWDStore = String.IsNullOrEmpty(info["isWDStore"].ToString()) ? 0 : Convert.ToInt32(info["isWDStore"].ToString());
                    LoginClass.loginid = jModel["MemLoginID"].ToString();
                    LoginClass.loginpwd = Settings.loginPassword;
                    LoginClass.Login_Guid = info["Guid"].ToString();
                });
            });
        }
    }
}
