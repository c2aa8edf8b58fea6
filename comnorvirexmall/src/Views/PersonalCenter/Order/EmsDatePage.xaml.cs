/*
 * Looks up parcel tracking for ShipmentNumber each time the page appears, and shows it either as a
 * timeline in listView or as a message in lbl_Error. LoadData first asks KdApiSearch which carrier
 * the number belongs to. It then requests that carrier's trace list, sorts it newest first and
 * styles each Ems row before binding it. A toast is shown at the start, and every outcome branch
 * dismisses it on the main thread. ShipmentNumber must be set before the page appears, because a
 * null number skips both queries.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Services;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace com.norvirex.mall.Views.PersonalCenter.Order
{
    public partial class EmsDatePage : ContentPage
    {
        //物流公司编号
        public string LogisticsCompanyCode { get; set; }
        //物流单号
        public string ShipmentNumber { get; set; }
        /// <summary>
        /// One recognizer is attached only to img_Close, and Tap_Tapped still checks the sender
        /// before closing the page.
        /// </summary>
        TapGestureRecognizer tap = new TapGestureRecognizer();
        private iHUD ihud = DependencyService.Get<iHUD>();

        public EmsDatePage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            tap.Tapped += Tap_Tapped;
            img_Close.GestureRecognizers.Add(tap);
            // Clearing the selection right after it happens keeps rows from staying highlighted.
            // The null assignment raises ItemSelected again, which simply clears it once more.
            listView.ItemSelected += (sender, e) => { listView.SelectedItem = null; };
        }
        void Tap_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so returning to this page repeats both queries and
            // rebuilds the list.
            LoadData();
        }
        private async void LoadData()
        {
            // The number and a generic carrier label are shown before any query, and the label is
            // replaced once a carrier is identified.
            lbl_ShopEmsCode.Text = ShipmentNumber;
            lbl_ShopEmsName.Text = "快递";
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Show_Toast("查询中，请稍后");
            });

            if (ShipmentNumber != null)
            {
               
                // The first query sends only the shipment number. Its reply, turned into a JObject
                // by NetHelper.LoadTryTwo, is read for Success, Shippers and Code below.
                JObject data = NetHelper .LoadTryTwo(await KdApiSearch.orderTracesSubByJson("{'LogisticCode': '" + ShipmentNumber + "'}"));

                if (!string.IsNullOrEmpty(data.ToString()) && data["Success"].ToString() == "True")
                {
                    // An empty Shippers array means no carrier matched the number, which leads to
                    // the invalid-number message in the else branch.
                    if (!string.IsNullOrEmpty(data.ToString()) && data["Shippers"].ToString() != "[]")
                    {
                        
                        // Only the first candidate carrier is used, both for the label and for the
                        // trace query.
                        string shipperCode = data["Shippers"][0]["ShipperCode"].ToString();
                        lbl_ShopEmsName.Text = data["Shippers"][0]["ShipperName"].ToString();
                        //物流轨迹即时查询API
                        string strResult = await KdApiSearch.getOrderTracesByJson("{'OrderCode':'','ShipperCode':'" + shipperCode + "','LogisticCode':'" + ShipmentNumber + "'}");
                        List<Ems> EmsList = NetHelper.LoadTry<Ems>(strResult, "Traces");
                        // Comparing p2 to p1 sorts in descending order, so the latest scan ends up
                        // at index 0.
                        EmsList.Sort
                        (delegate (Ems p1, Ems p2)
                        {
                            return p2.AcceptTime.CompareTo(p1.AcceptTime);
                        }
                        );

                        // Rows are styled by position: index 0, the newest, is red with size 20
                        // and icon_pl.png, and the rest are grey with size 16 and icon_pv.png.
                        // State is false only on the last row, so with three traces the values are
                        // true, true, false.
                        for (int i = 0; i < EmsList.Count; i++)
                        {
                            if (i == 0)
                            {
                                EmsList[i].color = Color.Red;
                                EmsList[i].pl = "icon_pl.png";
                                EmsList[i].Size = 20;
                            }
                            else
                            {
                                EmsList[i].color = Color.FromHex("#aaaaaa");
                                EmsList[i].Size = 16;
                                EmsList[i].pl = "icon_pv.png";
                            }
                            if (i == EmsList.Count - 1)
                            {
                                EmsList[i].State = false;
                            }
                            else
                            {
                                EmsList[i].State = true;
                            }
                            // ShowDate holds the scan time as text in year/month/day and 24-hour
                            // form.
                            EmsList[i].ShowDate = EmsList[i].AcceptTime.ToString("yyyy/MM/dd HH:mm:ss");
                        }
                       
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Dismiss();
                            listView.ItemsSource = EmsList;
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Dismiss();
                            listView.IsVisible = false;
                            lbl_Error.IsVisible = true;
                            lbl_Error.Text = "快递单号无效，请与卖家联系";
                        });

                    }

                }
                else
                {
                    // Reached when Success is not True. The Code field is then mapped to a reason
                    // that is placed in the error message.
                    listView.IsVisible = false;
                    //获取错误码
                    int ReasonCode = Convert.ToInt32(data["Code"].ToString());
                    string Name = string.Empty;
                    // A code outside the listed cases leaves Name empty, so the message shows
                    // empty parentheses.
                    switch (ReasonCode)
                    {
                        case 100:
                            Name = "成功";
                            break;
                        case 101:
                            Name = "缺少必要参数";
                            break;
                        case 102:
                            Name = "校验问题";
                            break;
                        case 103:
                            Name = "格式问题";
                            break;
                        case 104:
                            Name = "用户问题";
                            break;
                        case 105:
                            Name = "其他问题";
                            break;
                        case 401:
                            Name = "RequestData格式有误";
                            break;
                        case 402:
                            Name = "缺少快递单号";
                            break;
                        case 403:
                            Name = "快递单号有特殊字符";
                            break;
                        case 404:
                            Name = "快递单号长度不符";
                            break;
                        case 405:
                            Name = "超出查询次数限制(日查询次数<=3万)";
                            break;
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Dismiss();
                        lbl_Error.IsVisible = true;
                        lbl_Error.Text = "填写的物流单号可能有误（" + Name + "），请直接联系卖家确认。";
                    });

                }

            }
            else
            {
                // Without a shipment number no query is made, and a message asking the user to
                // check back later is shown.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Dismiss();
                    listView.IsVisible = false;
                    lbl_Error.IsVisible = true;
                    lbl_Error.Text = "暂时没有您的物流信息，请过段时间再查看。";
                });

            }
        }
    }
    // 物流信息
    public class Ems
    {
        //是否不是最后一条
        public Boolean State { get; set; }
        /// <summary>
        /// Sort key for the trace list and the source of ShowDate.
        /// </summary>
        public DateTime AcceptTime { get; set; }

        public string AcceptStation { get; set; }

        public String ShowDate { get; set; }
        //物流信息颜色
        public Color color { get; set; }
        /// <summary>
        /// Image file name, set to icon_pl.png for the newest row and icon_pv.png for the others.
        /// </summary>
        public string pl { get; set; }

        /// <summary>
        /// 20 for the newest row and 16 for the others.
        /// </summary>
        public double Size { get; set; }
    }
}
