/*
 * Lets a member enter a delivery address in one of three modes, chosen by OperationType: "add"
 * creates an address, "Free" saves an address and then claims a free product with a chosen
 * specification, and any other value edits list[0]. Callers must set OperationType, plus list for
 * editing or GuidData for "Free", before the page appears, because OnAppearing reads them. Region
 * is picked as a cascade: LoadArea fills listView with one level of Region items, and
 * ListView_ItemTapped moves down a level until a third-level pick fills lbl_Area and lbl_AreaCode.
 * Every server call goes through an AsyncMsg whose Completion handler parses the reply, and UI
 * changes are pushed back with Device.BeginInvokeOnMainThread. The fields spec, isDefault and
 * addresstype are written by the loaders and tap handlers and read later by Btn_Submit_Clicked.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.ImagePage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Region = com.norvirex.mall.Models.Region;

namespace com.norvirex.mall.Views.PersonalCenter.AddressManage
{
	public partial class OperationPage : ContentPage
    {
        /// <summary>
        /// Called after a successful add (when order is not "add") and after a successful edit. It
        /// is invoked without a null check, so a caller using those paths must assign it or a
        /// NullReferenceException is thrown.
        /// </summary>
        public Action pushData;
        public string OperationType { get; set; }
        /// <summary>
        /// In edit mode, only list[0] is read, both to fill the form and to supply the Guid sent as
        /// id. In "Free" mode, DefaultAddress replaces it with a one-item list holding the member's
        /// default address.
        /// </summary>
        public  List<MemberAddress> list { get; set; }
        
        public string GuidData = string.Empty;
        public string type = string.Empty;
        public string imgData=string.Empty;
        public string imgurl = string.Empty;
        /// <summary>
        /// Comma-joined values of the chosen specifications, in row order, such as "Red,XL". It is
        /// sent as the spec parameter when a free product is claimed, and stays empty when the
        /// product has no specifications.
        /// </summary>
        string spec = string.Empty;
        /// <summary>
        /// ID of the region picked most recently in listView. OnTap_Area_Tapped reopens the picker
        /// from this value.
        /// </summary>
        string code = "0";
        /// <summary>
        /// Only read, never assigned, so every create request sends -1 as its id.
        /// </summary>
        int newAddressId = -1;
        /// <summary>
        /// Either 1 or 0, sent as IsDefault on every save. It starts at 1, LoadData overwrites it
        /// with the edited address's flag, and Tgr_Tapped changes it.
        /// </summary>
        private int isDefault = 1;
        /// <summary>
        /// Set to "Default" only by DefaultAddress when the server returns no default address. In
        /// that case the "Free" submit creates an address instead of updating one.
        /// </summary>
        private string addresstype=string.Empty;
        /// <summary>
        /// When equal to "add", the default checkbox can only be switched on, and a successful add
        /// closes the page without calling pushData.
        /// </summary>
        public string order = string.Empty;
        /// <summary>
        /// Shared by the three region labels and the st_top overlay. Tap_Tapped tells them apart by
        /// sender.
        /// </summary>
        TapGestureRecognizer tap = new TapGestureRecognizer();
        iHUD ihud = DependencyService.Get<iHUD>();
        /// <summary>
        /// Shared by Stack_Default and img_Close. Tgr_Tapped branches on sender.
        /// </summary>
        private TapGestureRecognizer tgr = new TapGestureRecognizer();

        public OperationPage ()
		{
			InitializeComponent ();
            NavigationPage.SetHasNavigationBar(this,false);

            // Btn_Confirm_Clicked has an empty body, so this subscription does nothing when the
            // button is clicked.
            btn_Confirm.Clicked += Btn_Confirm_Clicked;
            btn_Cancel.Clicked += Btn_Cancel_Clicked;
            btn_Submit.Clicked += Btn_Submit_Clicked;
            Stack_Default.GestureRecognizers.Add(tgr);

            //省市区选择
            tap.Tapped += Tap_Tapped;

            lbl_one.GestureRecognizers.Add(tap);
            lbl_two.GestureRecognizers.Add(tap);
            lbl_three.GestureRecognizers.Add(tap);
            // A tap on the dimmed st_top overlay closes both the overlay and the specification
            // panel (see Tap_Tapped).
            st_top.GestureRecognizers.Add(tap);

            listView.ItemTapped += ListView_ItemTapped;
            list_spec.ItemTapped += List_spec_ItemTapped;

            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);

        }

        /// <summary>
        /// The tapped item is one option of a specification. The matching row in
        /// Stack_SpecificationList is the one whose left label equals option.SpecName, and its
        /// right label takes the new value. spec is then rebuilt from every row's right label.
        /// Example: rows Color=Red and Size=M; tapping Size XL gives "Red,XL,", which the last line
        /// trims to "Red,XL".
        /// </summary>
        private void List_spec_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var option = (Specification)e.Item;
            spec = string.Empty;
            // Each child is one row built by LoadSpec: a StackLayout holding a left name label at
            // index 0 and a right value label at index 1.
            for (int i = 0; i < Stack_SpecificationList.Children.Count; i++)
            { 
                var stack = (StackLayout)Stack_SpecificationList.Children[i];
                if (((Label)(stack.Children[0])).Text.Equals(option.SpecName))
                {
                    ((Label)(stack.Children[1])).Text = option.SpecValueName;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        st_top.IsVisible = false;
                        st_spec.IsVisible = false;
                    });
                }
                spec = spec + ((Label)(stack.Children[1])).Text + ",";
            }
            // Removes the trailing comma added by the loop. This relies on at least one row
            // existing, which holds whenever list_spec has been filled from a row tap.
            spec = spec.Substring(0, spec.Length - 1);
        }

        /// <summary>
        /// Branches on OperationType. "Free" saves an address and then claims the product. "add"
        /// creates an address. Any other value updates list[0]. Each branch first requires name,
        /// phone and detail address to be non-blank; an empty field shows a toast and nothing is
        /// sent. The requests run asynchronously, and their outcome is handled only in the
        /// Completion callbacks.
        /// </summary>
        private void Btn_Submit_Clicked(object sender, EventArgs e)
        {
            if (OperationType == "Free")
            {
                // addresstype is "Default" only when DefaultAddress found no default address for
                // the member. In that case, or while no default address has been loaded into list,
                // a new address is created instead of updating list[0].
                if (addresstype.Equals("Default") || list == null)
                {
                    // All three inputs must contain non-whitespace text. Otherwise the else branch
                    // shows a prompt and no request is made.
                    if (!string.IsNullOrWhiteSpace(ety_Name.Text) && !string.IsNullOrWhiteSpace(ety_Phone.Text) && !string.IsNullOrWhiteSpace(ety_Address.Text))
                    {
                        // Stops before any network call when Common.IsTelphone rejects the number.
                        if (!Common.IsTelphone(ety_Phone.Text))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Toast("手机格式错误，请重新输入！");
                            });
                            return;
                        }
                        AsyncMsg amin = new AsyncMsg();
                        string strName = ety_Name.Text.Trim();//收货人
                        string strPhone = ety_Phone.Text.Trim();
                        // lbl_AreaCode and lbl_Area hold what the region picker or a loaded
                        // address last set. They are sent as the AddressCode and AddressValue
                        // parameters.
                        string strCode = lbl_AreaCode.Text.Trim();
                        string strAddress = ety_Address.Text.Trim();
                        var loginMemLoginId = LoginClass.Login_MemLoginID;
                        var strArea = lbl_Area.Text.Trim() + "|" + strCode;
                        // newAddressId stays -1 here, which is used as the id when creating a new
                        // address. IsDefault sends the checkbox state held in isDefault, either 1 or 0.
                        string url = Common.appDomain + "addressnew/?id=" + newAddressId + "&NAME=" + Uri.EscapeDataString(strName) + "&Address=" + Uri.EscapeDataString(strAddress) + "&Mobile=" + Uri.EscapeDataString(strPhone) + "&MemLoginID=" + loginMemLoginId + "&AddressCode=" + Uri.EscapeDataString(strCode) + "&AddressValue=" + Uri.EscapeDataString(lbl_Area.Text.Trim()) + "&IsDefault=" + isDefault;
                        amin.Completion += (object senders, string ee) =>
                        {
                            // The create endpoint reports success as return "201" and failure as
                            // "417". Any other value is treated as an interface error.
                            JObject objSoure = NetHelper.LoadTryTwo(senders.ToString());
                            if (!string.IsNullOrEmpty(objSoure.ToString()) && objSoure["return"].ToString() == "201")
                            {
                                // The claim request is sent only after the address has been saved,
                                // so a failed save never claims the product.
                                AsyncMsg am = new AsyncMsg();
                                am.Completion += (object tagess, string eee) =>
                                {
                                    JObject result = NetHelper.LoadTryTwo(tagess.ToString());
                                    if (string.IsNullOrEmpty(tagess.ToString()))
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            ihud.Show_Toast("对不起，领取商品失败");
                                        });
                                        return;
                                    }
                                    else
                                    {
                                        // Data is matched by substring, so any Data text
                                        // containing "200" counts as success. On success the
                                        // result page opens with this page's GuidData and image
                                        // fields, and this page is removed. Data text matching
                                        // none of the three checks shows nothing.
                                        if (result["Data"].ToString().Contains("200"))
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                ViewHelper.OpenPage(new FreeimagePage { type = "success", GuidData = GuidData, imgData = imgData,imgurl=imgurl }, false, false);
                                                ViewHelper.RemovePage(this);
                                            });
                                            return;
                                        }
                                        else if (result["Data"].ToString().Contains("400"))
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                ihud.Show_Toast("对不起，领取商品失败");
                                            });
                                            return;
                                        }
                                        else if (result["Data"].ToString().Contains("error"))
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                ihud.Show_Toast("对不起，领取商品失败");
                                            });
                                            return;
                                        }
                                    }
                                };
                                // The address parameter is the area text followed directly by the
                                // detail address, with no separator. For example, "P,C,D" and
                                // "No.1 Road" become "P,C,DNo.1 Road".
                                string recurl = Common.appDomain + "FreenaProduct/ReceiveFreeNaProduct20171101/?MemLoginID=" + LoginClass.Login_MemLoginID + "&productguid=" + GuidData + "&recivename=" + Uri.EscapeDataString(strName) + "&mobile=" + Uri.EscapeDataString(strPhone) + "&address=" + Uri.EscapeDataString(lbl_Area.Text.Trim() + strAddress) + "&spec=" + Uri.EscapeDataString(spec);
                                NetHelper.GetStringByUrl(recurl, am);
                            }
                            else if (objSoure["return"].ToString() == "417")
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Error("新增收货地址失败！");
                                });
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Error("添加收货地址接口异常！");
                                });
                            }
                        };
                        NetHelper.GetStringByUrl(url, amin);
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("请输入收货人、手机号、详细地址！");
                        });
                    }
                }
                else
                {
                    // A default address was loaded into list, so that address is updated in place.
                    // The update endpoint reports success as "200" rather than "201".
                    if (!string.IsNullOrWhiteSpace(ety_Name.Text) && !string.IsNullOrWhiteSpace(ety_Phone.Text) && !string.IsNullOrWhiteSpace(ety_Address.Text))
                    {
                        if (!Common.IsTelphone(ety_Phone.Text))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Toast("手机格式错误，请重新输入！");
                            });
                            return;
                        }
                        AsyncMsg amin = new AsyncMsg();
                        string Name = ety_Name.Text.Trim();//收货人
                        string Phone = ety_Phone.Text.Trim();
                        string Code = lbl_AreaCode.Text.Trim();
                        string Address = ety_Address.Text.Trim();
                        var loginMemLoginId = LoginClass.Login_MemLoginID;
                        var Area = lbl_Area.Text.Trim() + "|" + Code;
                        // Sends the loaded address's Guid as id, so the server updates that record
                        // instead of creating a new one.
                        string url = Common.appDomain + "addressnew/?id=" + list[0].Guid + "&NAME=" + Uri.EscapeDataString(Name) + "&Address=" + Uri.EscapeDataString(Address) + "&Mobile=" + Uri.EscapeDataString(Phone) + "&MemLoginID=" + loginMemLoginId + "&AddressCode=" + Uri.EscapeDataString(Code) + "&AddressValue=" + Uri.EscapeDataString(lbl_Area.Text.Trim()) + "&IsDefault=" + isDefault;
                        amin.Completion += (object senders, string ee) =>
                        {
                            JObject objSoure = NetHelper.LoadTryTwo(senders.ToString());
                            if (!string.IsNullOrEmpty(objSoure.ToString()) && objSoure["return"].ToString() == "200")
                            {
                                AsyncMsg am = new AsyncMsg();
                                // Built before the callback is attached. It captures the trimmed
                                // inputs and the spec value current at submit time.
                                string recurl = Common.appDomain + "FreenaProduct/ReceiveFreeNaProduct20171101/?MemLoginID=" + LoginClass.Login_MemLoginID + "&productguid=" + GuidData + "&recivename=" + Uri.EscapeDataString(Name) + "&mobile=" + Uri.EscapeDataString(Phone) + "&address=" + Uri.EscapeDataString(lbl_Area.Text.Trim() + Address) + "&spec=" + Uri.EscapeDataString(spec);
                                am.Completion += (object tagess, string eee) =>
                                {
                                    JObject result = NetHelper.LoadTryTwo(tagess.ToString());
                                    if (string.IsNullOrEmpty(tagess.ToString()))
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            ihud.Show_Toast("对不起，领取商品失败");
                                        });
                                        return;
                                    }
                                    else
                                    {
                                        if (result["Data"].ToString().Contains("200"))
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                ViewHelper.OpenPage(new FreeimagePage { type = "success", GuidData = GuidData, imgData = imgData,imgurl=imgurl }, false, false);
                                                ViewHelper.RemovePage(this);
                                            });
                                            return;
                                        }
                                        else if (result["Data"].ToString().Contains("400"))
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                ihud.Show_Toast("对不起，领取商品失败");
                                            });
                                            return;
                                        }
                                        else if (result["Data"].ToString().Contains("error"))
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                ihud.Show_Toast("对不起，领取商品失败");
                                            });
                                            return;
                                        }
                                    }
                                };
                                NetHelper.GetStringByUrl(recurl, am);
                            }
                            else if (objSoure["return"].ToString() == "417")
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Error("修改收货地址失败！");
                                });
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Error("修改收货地址接口异常！");
                                });
                            }
                        };
                        NetHelper.GetStringByUrl(url, amin);
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("请输入收货人、手机号、详细地址！");
                        });
                    }
                }
            }
            else if (OperationType == "add")
            {

                // Same validation and create request as the "Free" create path, but there is no
                // claim step after it.
                if (!string.IsNullOrWhiteSpace(ety_Name.Text) && !string.IsNullOrWhiteSpace(ety_Phone.Text) && !string.IsNullOrWhiteSpace(ety_Address.Text))
                {
                    if (!Common.IsTelphone(ety_Phone.Text))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("手机格式错误，请重新输入！");
                        });
                        return;
                    }
                    AsyncMsg amin = new AsyncMsg();
                    string strName = ety_Name.Text.Trim();//收货人
                    string strPhone = ety_Phone.Text.Trim();
                    string strCode = lbl_AreaCode.Text.Trim();
                    string strAddress = ety_Address.Text.Trim();
                    var loginMemLoginId = LoginClass.Login_MemLoginID;
                    var strArea = lbl_Area.Text.Trim()+ "|" + strCode;
                    string url = Common.appDomain + "addressnew/?id=" + newAddressId + "&NAME=" + Uri.EscapeDataString(strName) + "&Address=" + Uri.EscapeDataString(strAddress) + "&Mobile=" + Uri.EscapeDataString(strPhone) + "&MemLoginID=" + loginMemLoginId + "&AddressCode=" + Uri.EscapeDataString(strCode) + "&AddressValue=" + Uri.EscapeDataString(lbl_Area.Text.Trim()) + "&IsDefault=" + isDefault;
                    amin.Completion += (object senders, string ee) =>
                    {
                        JObject objSoure = NetHelper.LoadTryTwo(senders.ToString());
                        if (!string.IsNullOrEmpty(objSoure.ToString()) && objSoure["return"].ToString() == "201")
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // When order is "add", the page just closes. Otherwise pushData
                                // lets the caller refresh before a success message is shown and
                                // the page is removed.
                                if (order.Equals("add"))
                                {
                                    ViewHelper.ClosePage();
                                }
                                else
                                {
                                    pushData();
                                    ihud.Show_Success("新增收货地址成功！");
                                    ViewHelper.RemovePage(this);
                                }
                            });
                        }
                        else if (objSoure["return"].ToString() == "417")
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Error("新增收货地址失败！");
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Error("添加收货地址接口异常！");
                            });
                        }
                    };
                    NetHelper.GetStringByUrl(url, amin);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("请输入收货人、手机号、详细地址！");
                    });
                }

            }
            else
            {
                // Edit mode: updates the address identified by list[0].Guid. This branch does not
                // check the phone format.
                if (!string.IsNullOrWhiteSpace(ety_Name.Text) && !string.IsNullOrWhiteSpace(ety_Phone.Text) && !string.IsNullOrWhiteSpace(ety_Address.Text))
                {
                    AsyncMsg amin = new AsyncMsg();
                    string strName = ety_Name.Text.Trim();//收货人
                    string strPhone = ety_Phone.Text.Trim();
                    string strCode = lbl_AreaCode.Text.Trim();
                    string strAddress = ety_Address.Text.Trim();
                    var loginMemLoginId = LoginClass.Login_MemLoginID;
                    var strArea = lbl_Area.Text.Trim() + "|" + strCode;
                    string url = Common.appDomain + "addressnew/?id=" + list[0].Guid + "&NAME=" + Uri.EscapeDataString(strName) + "&Address=" + Uri.EscapeDataString(strAddress) + "&Mobile=" + Uri.EscapeDataString(strPhone) + "&MemLoginID=" + loginMemLoginId + "&AddressCode=" + Uri.EscapeDataString(strCode) + "&AddressValue=" + Uri.EscapeDataString(lbl_Area.Text.Trim()) + "&IsDefault=" + isDefault;

                    amin.Completion += (object senders, string ee) =>
                    {
                        JObject objSoure = NetHelper.LoadTryTwo(senders.ToString());
                        if (!string.IsNullOrEmpty(objSoure.ToString()) && objSoure["return"].ToString() == "200")
                        {
                            // The caller's refresh runs before the success message and the page
                            // close are queued on the main thread.
                            pushData();
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Success("修改收货地址成功！");
                                ViewHelper.ClosePage();
                            });
                        }
                        else if (objSoure["return"].ToString() == "417")
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Error("修改收货地址失败！");
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Error("修改收货地址接口异常！");
                            });
                        }
                    };
                    NetHelper.GetStringByUrl(url, amin);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("请输入收货人、手机号、详细地址！");
                    });
                }
            }

        }

        /// <summary>
        /// Hides the overlay and the region picker panel. Any region labels already chosen keep
        /// their values.
        /// </summary>
        private void Btn_Cancel_Clicked(object sender, EventArgs e)
        {
            st_top.IsVisible = false;
            st_fenxiang.IsVisible = false;
        }

        private void Btn_Confirm_Clicked(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Runs each time the page appears, so in "Free" mode the specifications and the default
        /// address are requested again on every appearance. OperationType must be non-null here,
        /// because Equals is called on it when the value is not "add".
        /// </summary>
        protected override void OnAppearing()
        {
            if (OperationType == "add")
            {
                lbl_Title.Text = "添加收货地址";
            }
            else if (OperationType.Equals("Free"))
            {
                lbl_Title.Text = "领取商品";
                //指定规格
                Fra_SpecificationList.IsVisible = true;
                LoadSpec();
                DefaultAddress();
            }
            else
            {
                lbl_Title.Text = "修改收货地址";
                LoadData();
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        
        /// <summary>
        /// 修改地址加载默认
        /// </summary>
        private void LoadData()
        {
            //默认添加
            if (list[0].IsDefault.Equals(1))
            {
                img_Default.Source = ImageSource.FromFile("icon_Check.png");
            }
            else
            {
                img_Default.Source = ImageSource.FromFile("icon_CarNoCheck.png");
            }
            // Carries the stored flag into isDefault, so a save sends the existing default state
            // unless the checkbox is tapped.
            isDefault = list[0].IsDefault;
            ety_Name.Text = list[0].NAME;//收货人
            ety_Phone.Text = list[0].Mobile;
            lbl_Area.Text = list[0].AddressValue;
            ety_Address.Text = list[0].Address;
            lbl_AreaCode.Text = list[0].AddressCode;
        }
        
        /// <summary>
        /// 手势
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Tgr_Tapped(object sender, EventArgs e)
        {
            // img_Close closes the page. Stack_Default updates both the checkbox image and
            // isDefault.
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
            if (sender.Equals(Stack_Default))
            {
                // In the "add" order the default flag can only be turned on, never off. Elsewhere
                // each tap toggles isDefault between 1 and 0.
                if (order.Equals("add"))
                {
                    img_Default.Source = ImageSource.FromFile("icon_Check.png");
                    isDefault = 1;
                }
                else
                {
                    if (isDefault.Equals(1))
                    {
                        img_Default.Source = ImageSource.FromFile("icon_CarNoCheck.png");
                        isDefault = 0;
                    }
                    else
                    {
                        img_Default.Source = ImageSource.FromFile("icon_Check.png");
                        isDefault = 1;
                    }
                }
            }
        }
        /// <summary>
        /// 点击items事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Moves the region cascade down one level. A province stores its ID in
            // lbl_two.ClassId, and a city stores its ID in lbl_three.ClassId, so tapping those
            // labels later reloads the right child list. A third-level pick ends the cascade: it
            // fills the area text and code and hides the picker.
            var region = (Region)e.Item;
            if (region.CategoryLevel==1)
            {
                //获取省
                lbl_one.Text = region.Name;
                lbl_two.ClassId = region.ID.ToString();
                code = region.ID.ToString();
                LoadArea(code);
            }
            else if(region.CategoryLevel==2)
            {
                lbl_two.IsVisible = true;
                lbl_two.Text = region.Name;
                lbl_three.ClassId = region.ID.ToString();
                code = region.ID.ToString();
                LoadArea(code);
            }
            else if(region.CategoryLevel==3)
            {
                lbl_three.IsVisible = true;
                lbl_three.Text = region.Name;
                code = region.ID.ToString();
                // Reloads the list of the chosen city's districts, the same list the pick was made
                // from, so reopening the picker still shows that level.
                LoadArea(lbl_three.ClassId);
                // The stored area code comes from region.Code, while the IDs above are used only
                // to load child lists.
                lbl_AreaCode.Text = region.Code;
                // The area text is the three names joined by commas, for example "P,C,D". This
                // exact text is sent as AddressValue.
                lbl_Area.Text = lbl_one.Text + "," + lbl_two.Text + "," + lbl_three.Text;
                st_fenxiang.IsVisible = false;
                st_top.IsVisible = false;
            }
        }
        /// <summary>
        /// 选择地区
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Tap_Tapped(object sender, EventArgs e)
        {
            // The checks are separate ifs, but each control is a different sender, so only one
            // branch runs. Tapping a level label reloads that level's options and hides the labels
            // below it. Tapping lbl_one restarts from the list loaded with id "0".
            if (sender.Equals(lbl_one))
            {
                LoadArea("0");
                lbl_two.IsVisible = false;
                lbl_three.IsVisible = false;
            }
            if (sender.Equals(lbl_two))
            {
                lbl_three.IsVisible = false;
                // ClassId was set in ListView_ItemTapped when the parent level was picked. It
                // holds the parent region's ID.
                string parentId = ((Label)sender).ClassId;
                LoadArea(parentId);
            }
            if (sender.Equals(lbl_three))
            {
                string parentId = ((Label)sender).ClassId;
                LoadArea(parentId);
            }
            // A tap on the overlay itself closes both the overlay and the specification panel.
            if (sender.Equals(st_top))
            {
                st_top.IsVisible = false;
                st_spec.IsVisible = false;
            }
        }

        /// <summary>
        /// Requests the regions under the given id and shows them in listView. The reply's Data
        /// field is deserialized into a Region list. Parsing and binding both happen inside the
        /// main-thread callback.
        /// </summary>
        private void LoadArea(string code)
        {
            AsyncMsg amin = new AsyncMsg();
            string Url = Common.appDomain + "getaddressinfonew?id=" + code;
            amin.Completion += (object senders, string ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var data = NetHelper.LoadTryTwo(senders.ToString());
                    var returnList = JsonConvert.DeserializeObject<List<Region>>(data["Data"].ToString());
                    listView.ItemsSource = returnList;
                });
            };
            NetHelper.GetStringByUrl(Url, amin);
        }
        /// <summary>
        /// 区域选择
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnTap_Area_Tapped(object sender, EventArgs args)
        {
            // Opens the overlay and region panel, then loads the list for the last picked region
            // ID. Before any pick, that ID is "0".
            st_top.IsVisible = true;
            st_fenxiang.IsVisible = true;
            LoadArea(code);
        }
        /// <summary>
        /// Builds one tappable row per specification of the product identified by GuidData. The
        /// left label holds the specification item's SpecValueName, and the right label holds its
        /// first option, which is also appended to spec as the default choice. With no data, a
        /// single "默认规格" label is added and spec stays empty.
        /// </summary>
        private void LoadSpec()
        {
            AsyncMsg amin = new AsyncMsg();
            string Url = Common.appDomain + "SpecificationList/" + GuidData;
            amin.Completion += (object senders, string ee) =>
            {
                // Null or an empty list both lead to the single default-specification label.
                var data = NetHelper.LoadTry<SpecificationProudct>(senders, "SpecificationProudct");
                if (data == null || data.Count.Equals(0))
                {
                    Label lbl = new Label { Text = "默认规格", TextColor = Color.Black };
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Stack_SpecificationList.Children.Add(lbl);
                    });
                }
                else
                {
                    for (int i = 0; i < data.Count; i++)
                    {
                        // The BindingContext is what the row's tap handler reads back to find that
                        // row's options.
                        StackLayout stack = new StackLayout
                        {
                            BindingContext = data[i],
                            Spacing = 5
                        };
                        Label lbLeft = new Label
                        {
                            Text = data[i].SpecValueName,
                            TextColor = Color.Black,
                            FontSize = 14
                        };

                        // Reads Specification[0], so each returned item needs at least one option.
                        Label lbRight = new Label
                        {
                            Text = data[i].Specification[0].SpecValueName,
                            TextColor = Color.Black,
                            FontSize = 14,
                            BackgroundColor = Color.FromHex("#e4e4e4"),
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                        };
                        // Until the user picks another option, the first option of each
                        // specification is the one that gets sent.
                        spec += data[i].Specification[0].SpecValueName + ",";
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            stack.Children.Add(lbLeft);
                            stack.Children.Add(lbRight);
                            Stack_SpecificationList.Children.Add(stack);

                        });

                        TapGestureRecognizer tapstack = new TapGestureRecognizer();
                        stack.GestureRecognizers.Add(tapstack);
                        tapstack.Tapped += (sender, e) =>
                        {
                            // sender is the row StackLayout, so its BindingContext is the
                            // SpecificationProudct assigned above.
                            SpecificationProudct BindContext = (sender as StackLayout).BindingContext as SpecificationProudct;
                            // With only one option there is nothing to choose, so a toast is shown
                            // and the panel stays closed.
                            if (BindContext.Specification.Count.Equals(1))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Toast("对不起，当前仅有一个规格");
                                });
                                return;
                            }
                            //商品规格
                            list_spec.ItemsSource = BindContext.Specification;
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                st_top.IsVisible = true;
                                st_spec.IsVisible = true;
                            });

                            return;
                        };
                    }
                    // Removes the trailing comma. This runs only in the non-empty branch, so spec
                    // always has at least one value at this point.
                    spec = spec.Substring(0, spec.Length - 1);
                }

            };
            NetHelper.GetStringByUrl(Url, amin);
        }
        /// <summary>
        /// 自动配送收货地址
        /// </summary>
        private void DefaultAddress()
        {
            // Fetches the member's default address for "Free" mode. A null result marks
            // addresstype as "Default", and submit then creates a new address. A result fills the
            // form and becomes list[0], and submit then updates it.
            AsyncMsg amin = new AsyncMsg();
            string Url = Common.appDomain + "getmemberaddressisdefault20171019/?GetMemberAddressIsDefault&MemLoginID=" + LoginClass.Login_MemLoginID;
            amin.Completion += (object senders1, string ee1) =>
            {
                JObject objSoure1 = NetHelper.LoadTryTwo(senders1.ToString());
                // The reply's Data field is deserialized directly into a MemberAddress. A null
                // model means the member has no default address.
                var model = JsonConvert.DeserializeObject<MemberAddress>(objSoure1["Data"].ToString());
                if (model == null)
                {
                    // Returns without touching the form or list, so the fields stay as the user
                    // left them.
                    addresstype = "Default";
                    return;
                }
                
                Device.BeginInvokeOnMainThread(() =>
                {
                    ety_Name.Text = model.NAME;//收货人
                    ety_Phone.Text = model.Mobile;
                    lbl_Area.Text = model.AddressValue;
                    ety_Address.Text = model.Address;
                    lbl_AreaCode.Text = model.AddressCode;
                    // list is replaced on the main thread, together with the form fields. Until
                    // then, list keeps whatever value the caller gave it.
                    list = new List<MemberAddress>();
                    list.Add(model);
                });
            };
            NetHelper.GetStringByUrl(Url, amin);
        }
    }
}
