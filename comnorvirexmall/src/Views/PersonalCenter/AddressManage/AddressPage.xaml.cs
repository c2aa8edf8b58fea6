/*
 * Lists the member's delivery addresses and opens OperationPage to add a new one or edit a tapped
 * one. Each OperationPage is given a pushData callback that reloads the list. The list loads only
 * in the constructor and after that callback, not on every appearance.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace com.norvirex.mall.Views.PersonalCenter.AddressManage
{
    /// <summary>
    /// 收货地址管理：点击地址修改，新增地址；修改或新增成功后经 pushData 重新加载
    /// </summary>
    public partial class AddressPage : ContentPage
    {
        TapGestureRecognizer tgr = new TapGestureRecognizer();

        public AddressPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
            btn_Add.Clicked += Btn_Add_Clicked;
            listView.ItemTapped += ListView_ItemTapped;
            // Loading runs once here rather than in OnAppearing, so changes show up only through
            // the pushData reloads.
            LoadData();
        }

        private void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
        }

        /// <summary>
        /// 新增收货地址
        /// </summary>
        private void Btn_Add_Clicked(object sender, EventArgs e)
        {
            OperationPage opePage = new OperationPage() { OperationType = "add" };
            // The callback reloads the whole list from the server rather than inserting the new
            // address locally.
            opePage.pushData += () => LoadData();
            ViewHelper.OpenPage(opePage, false);
        }

        /// <summary>
        /// 修改收货地址
        /// </summary>
        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection removes the highlight from the tapped row while the edit page
            // is open.
            listView.SelectedItem = null;
            // Edit mode passes the tapped address to OperationPage as a one-item list.
            OperationPage opePage = new OperationPage() { OperationType = "edit", list = new List<MemberAddress> { (MemberAddress)e.Item } };
            opePage.pushData += () => LoadData();
            ViewHelper.OpenPage(opePage, false);
        }

        /// <summary>
        /// 会员的收货地址
        /// </summary>
        void LoadData()
        {
            AsyncMsg asyncmsg = new AsyncMsg();
            string urlPath = Common.appDomain + "address/" + LoginClass.Login_MemLoginID;
            asyncmsg.Completion += (senders, ee) =>
            {
                // Both the parsing and the list update run on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    List<MemberAddress> items = NetHelper.LoadTry<MemberAddress>(senders, "AddressList");
                    // The "no data" label appears only when the parsed list is empty.
                    lbl_NoData.IsVisible = items.Count == 0;
                    listView.ItemsSource = items;
                });
            };
            NetHelper.GetStringByUrl(urlPath, asyncmsg);
        }
    }
}
