/*
 * Runs a free-take activity page. It reads the signed-in member's helper count, then loads pages
 * of ten products whose progress widths and button labels depend on that count, and it pages the
 * member's helper list separately. OnAppearing resets both page counters and starts two loads:
 * FreeNumber, which then starts LoadFreeData, and LoadFreeNumber. Scrolling either list pulls
 * further pages through its ItemAppearing handler. Replies arrive in AsyncMsg Completion
 * callbacks. The shared State flag keeps each product's one-second countdown timer alive, and
 * clearing it ends every timer on its next tick.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.ImagePage;
using com.norvirex.mall.Views.PersonalCenter.AddressManage;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.PersonalCenter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CenterFreeNaPage : ContentPage
    {
        /// <summary>
        /// One recognizer is shared by six views, so Tgr_Tapped tells them apart by comparing the
        /// sender.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        
        /// <summary>
        /// Next product page to request, starting at 1.
        /// </summary>
        int pageIndex = 1;
        /// <summary>
        /// Next helper page to request. When it is 1, LoadFreeNumber clears the helper list before
        /// loading.
        /// </summary>
        int freeNumberd = 1;
        /// <summary>
        /// Helper count read by FreeNumber. LoadFreeData uses it to set each product's progress
        /// width and button label.
        /// </summary>
        int number;
        /// <summary>
        /// Countdown gate: every timer tick returns false, ending that timer, once this is false.
        /// </summary>
        bool State = true;
        /// <summary>
        /// Reset by CountDown to the moment a product page's reply is handled.
        /// </summary>
        DateTime start_time = DateTime.Now;
        /// <summary>
        /// Created lazily, so assigning null clears the list: the next read returns a fresh empty
        /// collection.
        /// </summary>
        public ObservableCollection<FreeNaProduct> ShopData
        {
            get
            {
                if(_ShopData==null)
                {
                    _ShopData = new ObservableCollection<FreeNaProduct>();
                }

                return _ShopData;
            }
            set { _ShopData=value; }
        }
        /// <summary>
        /// Same lazy pattern as ShopData, used for the helper rows.
        /// </summary>
        public ObservableCollection<FreeNaProductMember> NaProductMember
        {
            get
            {
                if(_NaProductMember==null)
                {
                    _NaProductMember = new ObservableCollection<FreeNaProductMember>();
                }

                return _NaProductMember;
            }
            set { _NaProductMember = value; }
        }
        private ObservableCollection<FreeNaProduct> _ShopData;
        private ObservableCollection<FreeNaProductMember> _NaProductMember;

        /// <summary>
        /// Shared HUD service, used here only for toast messages.
        /// </summary>
        iHUD ihud = DependencyService.Get<iHUD>(DependencyFetchTarget.GlobalInstance);
        /// <summary>
        /// Only wires handlers and gestures. All data loading starts in OnAppearing.
        /// </summary>
        public CenterFreeNaPage()
        {
            InitializeComponent();
            tgr.Tapped += Tgr_Tapped;
            NavigationPage.SetHasNavigationBar(this,false);
            img_Close.GestureRecognizers.Add(tgr);
            img_closeimg.GestureRecognizers.Add(tgr);
            img_TopImg.GestureRecognizers.Add(tgr);
            lbl_FreeNumber.GestureRecognizers.Add(tgr);
            lbl_shoplist.GestureRecognizers.Add(tgr);
            lbl_jiang.GestureRecognizers.Add(tgr);
            listView_Vip.ItemAppearing += ListView_Vip_ItemAppearing;
            list_Data.ItemAppearing += List_Data_ItemAppearing;

            
        }

        private void List_Data_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Paging goes on only while the list holds whole pages of 10 items. It fires when the
            // second-to-last row appears, so a shorter page never asks for more.
            if(ShopData.Count > 0 && ShopData.Count % 10 == 0)
            {
                // Matches by reference against the second-to-last item. With 20 products, the item
                // at index 18 triggers the request for page 3.
                if(e.Item as FreeNaProduct == ShopData[ShopData.Count-2])
                {
                    LoadFreeData();
                }
            }
            
        }

        private void ListView_Vip_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Same rule as the product list: a further page is requested only while whole pages
            // of 10 helpers are held, when the second-to-last one appears.
            if (NaProductMember.Count > 0 && NaProductMember.Count % 10 == 0)
            {
                if (e.Item as FreeNaProductMember == NaProductMember[NaProductMember.Count-2])
                {
                    LoadFreeNumber();
                }
               
            }
        }

        /// <summary>
        /// Runs on every return to the page, so both lists restart from page 1 instead of appending
        /// to stale rows.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            pageIndex = 1;
            freeNumberd = 1;
            ShopData = null;
            FreeNumber();
           
            Web_name.Source= Common.wfxDomain+ "Active/freeTake/appFreeTakeRule.html";
            img_TopImg.Source= Common.wfxDomain + "Active/freeTake/images/freeTakeBanner.png";
            State = true;
            
            // The banner keeps a fixed aspect ratio; on a 400-unit-wide screen its height is 188.
            img_TopImg.HeightRequest = App.ScreenWidth * 0.47;
            // Runs alongside FreeNumber, so helpers and products load independently.
            LoadFreeNumber();
        }

        private void Tgr_Tapped(object sender, EventArgs e)
        {

            // Closing also clears State so the countdown timers stop.
            if(sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
                State = false;
                
            }
            else if(sender.Equals(img_TopImg))
            {
                // The banner opens an overlay made of three views, and img_closeimg hides the same
                // three.
                st_black.IsVisible = true;
                st_Daili.IsVisible = true;
                img_closeimg.IsVisible = true;
            }else if(sender.Equals(img_closeimg))
            {
                st_black.IsVisible = false;
                st_Daili.IsVisible = false;
                img_closeimg.IsVisible = false;
            }
            else if(sender.Equals(lbl_shoplist))
            {
                
                Device.BeginInvokeOnMainThread(() => {
                    // Resets product paging and reloads page 1 into a fresh list, as the helper tab
                    // does.
                    pageIndex = 1;
                    listView_Vip.IsVisible = false;
                    list_Data.IsVisible = true;
                    ShopData = null;
                    LoadFreeData();
                });
            }else if(sender.Equals(lbl_FreeNumber))
            {
                Device.BeginInvokeOnMainThread(() => {
                    // Resets helper paging before reloading; LoadFreeNumber starts the rows afresh
                    // for page 1.
                    freeNumberd = 1;
                    listView_Vip.IsVisible = true;
                    list_Data.IsVisible = false;
                    LoadFreeNumber();
                });
                
            }else if(sender.Equals(lbl_jiang))
            {
                
                // Both collections are cleared, so the next read of either starts empty.
                ViewHelper.OpenPage(new FreeActivivtyShopPage(), false, false);
                ShopData = null;
                NaProductMember = null;
            }
        }

        /// <summary>
        /// Requests page pageIndex of ten products and shows the product list. The callback parses
        /// the reply's "Data" array.
        /// </summary>
        private void LoadFreeData()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                list_Data.IsVisible = true;
                listView_Vip.IsVisible = false;
            });

            AsyncMsg msg = new AsyncMsg();
            string url = Common.appDomain + "FreenaProduct/FreenaProduct20171018?pageIndex=" + pageIndex + "&pageCount=10";
            msg.Completion += delegate (object senders, string e)
            {
                List<FreeNaProduct> FreeListData = NetHelper.LoadTry<FreeNaProduct>(senders.ToString(), "Data");
                // An empty first page adds a red message label to Stack_list, and an empty later
                // page shows a toast. Both return before pageIndex, ItemsSource or the timers
                // change.
                if(pageIndex == 1 && FreeListData.Count.Equals(0))
                {
                    Label lb = new Label() { Text = "抱歉，没有相关商品", TextColor = Color.Red, HorizontalOptions = LayoutOptions.CenterAndExpand };
                    Device.BeginInvokeOnMainThread(() => { Stack_list.Children.Add(lb); });
                    
                    return;
                }
                else if (FreeListData.Count.Equals(0))
                {
                    ihud.Show_Toast("抱歉，没有更过商品了");
                    return;
                }
                else
                {
                    // The page index advances only after a non-empty page. Each load appends its
                    // products to ShopData, below the ones already shown.
                    pageIndex++;

                    foreach (var datalist in FreeListData)
                    {
                        datalist.FreeNumber = datalist.Number + "人助力可拿";
                        // Integer percentage of helpers against the product's target, capped at
                        // 100. With 3 helpers and a target of 10 it is 30; with 15 helpers, 150 is
                        // cut to 100.
                        if (number * 100 / datalist.Number > 100)
                        {
                            datalist.width = 100;
                        }
                        else
                        {
                            datalist.width = number * 100 / datalist.Number;
                        }

                        datalist.ShopPriceData = "¥" + datalist.ShopPrice.ToString();

                        // Below the target the product gets the label that Button_Clicked sends to
                        // FreeimagePage; at or above it, the other label, which leads to
                        // OperationPage.
                        if (number < datalist.Number)
                        {
                            datalist.BtnName = "免费拿";
                        }
                        else
                        {
                            datalist.BtnName = "立即领取";
                        }
                        ShopData.Add(datalist);
                    }
                }
                
                Device.BeginInvokeOnMainThread(() => {
                    // The same collection is assigned again after each page, now holding all pages
                    // loaded so far.
                    list_Data.ItemsSource = ShopData;
                });
                // Timers start only for this page's products; earlier pages keep their own timers.
                CountDown(FreeListData);
            };
            NetHelper.GetStringByUrl(url, msg);
            
        }
        
        //最上方人数
        private void FreeNumber()
        {
            AsyncMsg msg = new AsyncMsg();
            string url = Common.appDomain + "FreenaProduct/MyTeamCount20171018?memloginid="+LoginClass.Login_MemLoginID;
            msg.Completion += delegate (object senders, string e)
            {
                JObject FreeNumber = NetHelper.LoadTryTwo(senders.ToString());
                if (string.IsNullOrEmpty(FreeNumber.ToString()) || string.IsNullOrEmpty(FreeNumber["Data"].ToString()) || FreeNumber["Data"].ToString().Equals("error"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        number = 0;
                    });
                }
                else
                {
                    number = Convert.ToInt32(FreeNumber["Data"].ToString());
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    lbl_FreeNumber.Text = "助力人数(" + number + "/" + FreeNumber["Sum"].ToString() + ")";
                });

                    // Products are requested from here so that their widths and labels use the
                    // count just read.
                    LoadFreeData();
                };
            NetHelper.GetStringByUrl(url, msg);

        }
        /// <summary>
        /// Loads page freeNumberd of the member's helpers. Each row gets a date string and a status
        /// colour and text, and is appended to NaProductMember.
        /// </summary>
        private void LoadFreeNumber()
        {

            if (freeNumberd == 1) NaProductMember = null;
            AsyncMsg msg = new AsyncMsg();
            string url = Common.appDomain+ "FreenaProduct/MyTeam20171018?memloginid="+LoginClass.Login_MemLoginID+"&pageIndex=" + freeNumberd + "&pageCount=10";
            msg.Completion += delegate (object senders, string e)
              {
                  List<FreeNaProductMember> JsonNumber = NetHelper.LoadTry<FreeNaProductMember>(senders.ToString(), "Data");
                  // An empty reply leaves freeNumberd unchanged. The toast appears only while the
                  // helper list is visible, so background loads stay silent.
                  if (string.IsNullOrEmpty(JsonNumber.ToString()) || JsonNumber.Count < 1)
                  {
                      if (listView_Vip.IsVisible)
                      {
                          Device.BeginInvokeOnMainThread(() =>
                          {
                              ihud.Show_Toast("抱歉，没有更多人数了");
                          });
                      }
                      return;
                  }
                  else
                  {
                      freeNumberd++;
                  }
                ObservableCollection<FreeNaProductMember> _Number = new ObservableCollection<FreeNaProductMember>(JsonNumber);
                  foreach (var datalist in _Number)
                  {
                    // The date is formatted as year/month/day with slashes.
                    datalist.TimeString=datalist.DownLoadDate.ToString("yyyy/MM/dd");
                    
                    // IsUser "0" marks a helper still waiting and is shown in red. Any other value
                    // is shown in green as a finished helper.
                    if (datalist.IsUser.Equals("0"))
                    {
                        datalist.color = Color.Red;
                        datalist.UserType = "等待助力";
                    }
                    else
                    {
                        datalist.color = Color.FromHex("#018004");
                        datalist.UserType = "成功助力";
                    }

                    NaProductMember.Add(datalist);
                  }
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Assigned again after each page, like the product list.
                    listView_Vip.ItemsSource = NaProductMember;
                });
              };
            NetHelper.GetStringByUrl(url,msg);
        }



        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Stops the countdown timers whenever the page is left; OnAppearing starts new ones.
            State = false;
        }

         /// <summary>
         /// Starts one Device.StartTimer per product. Each closure keeps its own seconds counter,
         /// so timers don't share remaining time. A timer ends when State is false or its count
         /// reaches 0.
         /// </summary>
         void CountDown(List<FreeNaProduct> products)
        {
            
            try
            {
                // Each countdown is measured from now, when the page's data has arrived.
                start_time = DateTime.Now;
                foreach (var item in products)
                {
                    TimeSpan ts = item.EndTime.Subtract(start_time);
                    // Convert.ToInt32 rounds the fractional seconds to the nearest whole second.
                    // An end time already passed gives a negative value, which the tick clamps to
                    // 0.
                    int totalseconds =  Convert.ToInt32(ts.TotalSeconds);
                    
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        if(!State)
                        {
                            return false;
                        }
                        int days, hours, minutes, Tseconds;
                        
                        // Decrementing before dividing makes the first tick show one second less
                        // than the start. Example: 90061 s becomes 90060, giving 01 day, 01 hour,
                        // 01 minute, 00 seconds. The count stops at 0, so an end time already
                        // passed shows zeros.
                        totalseconds = Math.Max(totalseconds - 1, 0);
                        days = totalseconds / 86400;
                        int dayRemainder = totalseconds % 86400;
                        hours = dayRemainder / 3600;
                        int hourRemainder = dayRemainder % 3600;
                        minutes = hourRemainder / 60;
                        Tseconds = hourRemainder % 60;

                        item.Timed = days < 10 ? "0" + days.ToString() : days.ToString();
                        item.Timeh = hours < 10 ? "0" + hours.ToString() : hours.ToString();
                        item.Timem = minutes < 10 ? "0" + minutes.ToString() : minutes.ToString();
                        item.Times = Tseconds < 10 ? "0" + Tseconds.ToString() : Tseconds.ToString();
                        return totalseconds > 0;
                    });
                }
            }
            catch (Exception ex)
            {
                // Any exception while setting up timers is shown to the user as a toast.
                ihud.Show_Toast("错误" + ex.Message);
            }
        }
        /// <summary>
        /// The button's BindingContext is its product row. Every path clears State, stopping the
        /// countdowns before another page opens; OnAppearing sets State again on return.
        /// </summary>
        private void Button_Clicked(object sender, EventArgs e)
        {
            if(LoginClass.IsLogin)
            {
                // The button label chosen in LoadFreeData decides which page opens next.
                FreeNaProduct product = (FreeNaProduct)((Button)sender).BindingContext;
                if(product.BtnName.Equals("免费拿"))
                {
                    State = false;
                    ViewHelper.OpenPage(new FreeimagePage() { GuidData= product.ProductGuid, imgData= product.ProductName, imgurl= product.ProductImg, type= "Free" }, false, false);
                }
                else
                {
                    State = false;
                    ViewHelper.OpenPage(new OperationPage() { OperationType = "Free", GuidData = product.ProductGuid, imgData = product.ProductName, imgurl = product.ProductImg }, false, false);
                }
                   
                
                
            }
            else
            {
                State = false;
                // Passes this page as JumpPage to LoginPage.
                ViewHelper.OpenPage(new LoginPage() {JumpPage=this },false,false);
            }
           
        }

        private void StackTapGestureRecognizerTapped(object sender, EventArgs e)
        {
            Label lbl = (Label)sender;
            // The tapped label's ClassId is passed as the web address for ActivityPage.
            ViewHelper.OpenPage(new ActivityPage() { WebSource =lbl.ClassId},false,false);
        }
    }

}
