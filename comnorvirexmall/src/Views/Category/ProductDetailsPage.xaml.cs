/*
 * Shows one product and lets the member buy it, add it to the cart or favourite it. On first
 * appearance it starts three independent requests, for the product, its specifications and its
 * comments; each answers on a callback that moves UI changes to the main thread. The product
 * response fills the field info, which the buy, cart, collect and shop actions need before they do
 * anything. specValues holds the chosen value label of each spec row, and Spec() joins them into
 * the text sent with the cart and order. Actions that need a member open the login page when
 * signed out.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.OrderDetail;
using com.norvirex.mall.Views.Shop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace com.norvirex.mall.Views.Category
{
    public partial class ProductDetailsPage : ContentPage
    {
        /// <summary>
        /// 商品 Guid；只传了 Product 时取 Product.Guid
        /// </summary>
        public string ProductGuid { get; set; }

        /// <summary>
        /// 列表页传来的商品
        /// </summary>
        public Models.Product Product { get; set; }

        iHUD ihud = DependencyService.Get<iHUD>();
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        bool loadLocker = true;
        // 服务器返回的商品信息
        Models.Product info;
        // 购买数量
        int qty = 1;
        // 每个规格当前选中的值，按规格顺序
        List<Label> specValues = new List<Label>();

        public ProductDetailsPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // One recognizer serves both the close icon and the shop label, and Tgr_Tapped tells
            // them apart by sender; the minus and plus buttons share one handler the same way.
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);
            lbl_Shop.GestureRecognizers.Add(tgr);
            btn_Minus.Clicked += Btn_Qty_Clicked;
            btn_Plus.Clicked += Btn_Qty_Clicked;
            btn_Collect.Clicked += Btn_Collect_Clicked;
            btn_Cart.Clicked += Btn_Cart_Clicked;
            btn_Buy.Clicked += Btn_Buy_Clicked;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // 只在第一次显示时加载，从登录页或店铺返回时保留已选的规格和数量
            if (loadLocker)
            {
                if (string.IsNullOrEmpty(ProductGuid))
                {
                    // One of ProductGuid or Product must be set before the page appears; the Guid
                    // becomes its standard hyphenated text for the request URLs.
                    ProductGuid = Product.Guid.ToString();
                }
                // The three requests run at once and may complete in any order; only LoadProduct
                // shows the loading HUD.
                LoadProduct();
                LoadSpec();
                LoadComment();
                loadLocker = false;
            }
        }

        /// <summary>
        /// 商品信息 product/{guid}
        /// </summary>
        private void LoadProduct()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Show_StatusMessage("加载中...");
            });
            AsyncMsg msg = new AsyncMsg();
            msg.Completion += (obj, ee) =>
            {
                JToken job = NetHelper.LoadTryTwo(obj.ToString())["ProductInfo"];
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Dismiss();
                    // The two checks cover both an absent ProductInfo and one sent as JSON null;
                    // info stays null on this path, which keeps the buy, cart, collect and shop
                    // actions inert.
                    if (job == null || job.Type == JTokenType.Null)
                    {
                        ihud.Show_Toast("商品不存在或已下架");
                        return;
                    }
                    info = JsonConvert.DeserializeObject<Models.Product>(job.ToString());
                    img_Product.Source = info.OriginalImage;
                    // Setting the height to the screen width gives a square image area.
                    img_Product.HeightRequest = App.ScreenWidth;
                    lbl_Name.Text = info.Name;
                    // The "0.##" format drops trailing zeros, e.g. 99.50 shows as ¥99.5 and 100.00
                    // as ¥100.
                    lbl_ShopPrice.Text = "¥" + info.ShopPrice.ToString("0.##");
                    lbl_MarketPrice.Text = "¥" + info.MarketPrice.ToString("0.##");
                    lbl_SaleNumber.Text = "销量 " + info.SaleNumber;
                    lbl_ShopName.Text = info.ShopName;
                });
            };
            // Only the product request reports a network failure; the spec and comment requests
            // have no Cancel handler.
            msg.Cancel += (obj, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Dismiss();
                    ihud.Show_Toast("网络访问失败。请稍候重试");
                });
            };
            NetHelper.GetStringByUrl(Common.appDomain + "product/" + ProductGuid, msg);
        }

        /// <summary>
        /// 规格 SpecificationList/{guid}：每个规格一行，默认选中第一个值，点击换选
        /// </summary>
        private void LoadSpec()
        {
            AsyncMsg msg = new AsyncMsg();
            msg.Completion += (obj, ee) =>
            {
                var data = NetHelper.LoadTry<SpecificationProudct>(obj, "SpecificationProudct");
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (SpecificationProudct sp in data)
                    {
                        StackLayout row = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 8 };
                        row.Children.Add(new Label { Text = sp.SpecValueName, FontSize = 14, TextColor = Color.Gray, VerticalTextAlignment = TextAlignment.Center });
                        // chosen keeps the first value label of the row, so each row starts with
                        // its first value selected; a row with no values adds nothing to
                        // specValues.
                        Label chosen = null;
                        foreach (Specification s in sp.Specification)
                        {
                            Label lbl = new Label { Text = s.SpecValueName, FontSize = 14, TextColor = Color.Black, BackgroundColor = Color.FromHex("#e4e4e4"), Padding = new Thickness(8, 4) };
                            TapGestureRecognizer tap = new TapGestureRecognizer();
                            // All value labels share Spec_Tapped, which finds its row through the
                            // label's Parent.
                            tap.Tapped += Spec_Tapped;
                            lbl.GestureRecognizers.Add(tap);
                            row.Children.Add(lbl);
                            if (chosen == null)
                            {
                                chosen = lbl;
                            }
                        }
                        if (chosen != null)
                        {
                            Select(chosen);
                            // specValues gets one entry per non-empty row, in row order, which
                            // fixes the order of the values in Spec().
                            specValues.Add(chosen);
                        }
                        Stack_Spec.Children.Add(row);
                    }
                    // The text is empty when the product has no specification values.
                    lbl_Spec.Text = specValues.Count > 0 ? "已选：" + Spec() : "";
                });
            };
            NetHelper.GetStringByUrl(Common.appDomain + "SpecificationList/" + ProductGuid, msg);
        }

        /// <summary>
        /// 换选同一行中的规格值
        /// </summary>
        private void Spec_Tapped(object sender, EventArgs e)
        {
            Label lbl = (Label)sender;
            // The tapped label's parent is the row StackLayout built in LoadSpec.
            StackLayout row = (StackLayout)lbl.Parent;
            // Finds the row's current choice by matching parents, restores its unselected colours
            // and replaces it in place, which keeps the row order; tapping the label already
            // chosen resets it and then selects it again.
            for (int i = 0; i < specValues.Count; i++)
            {
                if (specValues[i].Parent == row)
                {
                    specValues[i].BackgroundColor = Color.FromHex("#e4e4e4");
                    specValues[i].TextColor = Color.Black;
                    specValues[i] = lbl;
                }
            }
            Select(lbl);
            lbl_Spec.Text = "已选：" + Spec();
        }

        private void Select(Label lbl)
        {
            lbl.BackgroundColor = Color.FromHex("#c83015");
            lbl.TextColor = Color.White;
        }

        /// <summary>
        /// 选中的规格值，以逗号连接，例如 "红色,L"
        /// </summary>
        private string Spec()
        {
            // With nothing selected the result is an empty string.
            List<string> values = new List<string>();
            foreach (Label lbl in specValues)
            {
                values.Add(lbl.Text);
            }
            return string.Join(",", values);
        }

        /// <summary>
        /// 商品评价 ProductComment/{guid}
        /// </summary>
        private void LoadComment()
        {
            AsyncMsg msg = new AsyncMsg();
            msg.Completion += (obj, ee) =>
            {
                var data = NetHelper.LoadTry<Shop_ProductComment>(obj, "Data");
                Device.BeginInvokeOnMainThread(() =>
                {
                    lbl_Comment.Text = "商品评价(" + data.Count + ")";
                    // An empty list shows a placeholder, and the loop below then adds nothing.
                    if (data.Count == 0)
                    {
                        Stack_Comment.Children.Add(new Label { Text = "暂无评价", FontSize = 13, TextColor = Color.Gray });
                    }
                    foreach (Shop_ProductComment c in data)
                    {
                        // Each comment is a header row of user, image and time, with the time
                        // pushed right by EndAndExpand, above the comment text.
                        Stack_Comment.Children.Add(new StackLayout
                        {
                            Spacing = 3,
                            Children =
                            {
                                new StackLayout
                                {
                                    Orientation = StackOrientation.Horizontal,
                                    Children =
                                    {
                                        new Label { Text = c.CommentUser, FontSize = 13, TextColor = Color.Gray },
                                        new Image { Source = c.imgUrl, HeightRequest = 14, WidthRequest = 70 },
                                        new Label { Text = c.ShortCommentTime, FontSize = 13, TextColor = Color.Gray, HorizontalOptions = LayoutOptions.EndAndExpand }
                                    }
                                },
                                new Label { Text = c.Comment, FontSize = 14, TextColor = Color.Black }
                            }
                        });
                    }
                });
            };
            NetHelper.GetStringByUrl(Common.appDomain + "ProductComment/" + ProductGuid, msg);
        }

        private void Tgr_Tapped(object sender, EventArgs e)
        {
            // The two checks run independently; the shop check needs info, so a tap on the shop
            // before the product loads does nothing.
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
            if (sender.Equals(lbl_Shop) && info != null)
            {
                // The seller's member id is passed as the store id.
                ViewHelper.OpenPage(new ShopDetailsPage { StoreID = info.MemLoginID });
            }
        }

        private void Btn_Qty_Clicked(object sender, EventArgs e)
        {
            // The quantity stays at least 1: minus at 1 does nothing, e.g. 1 stays 1 and 3 becomes
            // 2.
            if (sender.Equals(btn_Plus))
            {
                qty++;
            }
            else if (qty > 1)
            {
                qty--;
            }
            lbl_Qty.Text = qty.ToString();
        }

        /// <summary>
        /// 未登录时先登录，登录页按 JumpType 回到这里完成这一步
        /// </summary>
        private bool CheckLogin(string jumpType)
        {
            // When signed out, the login page is opened and false is returned, so the caller's
            // action does not run now.
            if (!LoginClass.IsLogin)
            {
                ViewHelper.OpenPage(new LoginPage { JumpPage = this, JumpType = jumpType });
            }
            return LoginClass.IsLogin;
        }

        private void Btn_Buy_Clicked(object sender, EventArgs e)
        {
            // info is checked first, so a signed-out member is sent to login only once the product
            // has loaded.
            if (info != null && CheckLogin("Order"))
            {
                Open_OrderDetailPage();
            }
        }

        private void Btn_Cart_Clicked(object sender, EventArgs e)
        {
            if (info != null && CheckLogin("Cart"))
            {
                Open_CartPage();
            }
        }

        /// <summary>
        /// 立即购买：记下商品、数量和规格，打开确认订单页
        /// </summary>
        public void Open_OrderDetailPage()
        {
            // These shared static fields hold the purchase and are overwritten by each new Buy;
            // Product_Spec uses the same comma-joined text as the cart request.
            LoginClass.Product_Guid = ProductGuid;
            LoginClass.Product_Price = info.ShopPrice.ToString();
            LoginClass.Product_Qty = qty.ToString();
            LoginClass.Product_Spec = Spec();
            LoginClass.Product_Name = info.Name;
            LoginClass.Product_img = info.OriginalImage;
            ViewHelper.OpenPage(new OrderDetailPage());
        }

        /// <summary>
        /// 加入购物车，成功后打开购物车
        /// </summary>
        public void Open_CartPage()
        {
            AsyncMsg msg = new AsyncMsg();
            msg.Completion += (obj, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Any response text that contains "200" counts as success; anything else shows
                    // the failure message.
                    if (obj.ToString().Contains("200"))
                    {
                        ihud.Show_Success("加入购物车成功");
                        // Opens the shared CartPage instance held by ViewHelper instead of a new
                        // page.
                        ViewHelper.OpenPage(ViewHelper.CartPage);
                    }
                    else
                    {
                        ihud.Show_Error("加入购物车失败");
                    }
                });
            };
            msg.Cancel += (obj, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The cancel message ee is appended to the error text.
                    ihud.Show_Error("加入购物车失败:" + ee);
                });
            };
            // The spec text is URL-escaped because it can hold commas and non-ASCII text, e.g.
            // "红色,L" is sent with the comma as %2C and each Chinese character as UTF-8 percent
            // escapes.
            string body = "MemLoginID=" + LoginClass.Login_MemLoginID + "&ProductGuid=" + ProductGuid + "&BuyNumber=" + qty + "&SpecificationValue=" + Uri.EscapeDataString(Spec());
            NetHelper.Post_FormData(Common.appDomain + "shoppingcart/add/", body, msg);
        }

        /// <summary>
        /// 收藏商品，与购物车移入收藏同一接口：202 收藏成功，300 已收藏过
        /// </summary>
        private void Btn_Collect_Clicked(object sender, EventArgs e)
        {
            // Returns without a message when the product has not loaded; otherwise a signed-out
            // member is sent to login.
            if (info == null || !CheckLogin("Collect"))
            {
                return;
            }
            AsyncMsg msg = new AsyncMsg();
            msg.Completion += (obj, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The checks are substring tests, "202" before "300", so a response that
                    // contains both counts as success.
                    if (obj.ToString().Contains("202"))
                    {
                        ihud.Show_Success("收藏成功");
                        // An empty count is treated as 0 before adding one, e.g. "" becomes "1"
                        // and "4" becomes "5"; non-numeric text would make Convert.ToInt32 throw.
                        if (string.IsNullOrEmpty(LoginClass.Login_CollectProductCount))
                        {
                            LoginClass.Login_CollectProductCount = "0";
                        }
                        LoginClass.Login_CollectProductCount = (Convert.ToInt32(LoginClass.Login_CollectProductCount) + 1).ToString();
                    }
                    else if (obj.ToString().Contains("300"))
                    {
                        ihud.Show_Toast("您已收藏过该商品");
                    }
                    else
                    {
                        ihud.Show_Error("收藏失败");
                    }
                });
            };
            // A one-element JSON array built by string concatenation; cardguid is sent empty, and
            // ShopPrice goes in as an unquoted number.
            string data = "[{\"productGuid\":\"" + ProductGuid + "\",\"cardguid\":\"\",\"sellLoginid\":\"" + info.MemLoginID + "\",\"shopname\":\"" + info.ShopName +
                          "\",\"MemLoginID\":\"" + LoginClass.Login_MemLoginID + "\",\"ShopPrice\":" + info.ShopPrice + "}]";
            // The JSON text is posted as the single form field Data.
            NetHelper.Post_FormData(Common.appDomain + "newcollectAll", "Data=" + data, msg);
        }
    }
}
