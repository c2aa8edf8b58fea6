// Mall server stand-in (see Server.cs), area Cart (Data/cart.json): the members' carts (table "cart": Guid,
// MemLoginID, ProductGuid, BuyNumber, SpecificationValue; the rest is read from the product; Catalogue.cs adds to
// it), moving cart items to the favourites ("collectProducts"), the freight templates ("feeTemplates": a shop's
// Express, free from FreeMoney) and full reductions ("fullReductions": Down off from Full) of the shops, the
// member's vouchers ("memberVouchers") usable for an amount, the cross-border shops ("kjgShops") and the member's
// ID card, the orders placed from the cart and by "buy now" (table "orders", see Orders.cs; PayPrice is what the
// trade still has to pay), the balance payment of an order, and the agent package ("agentPackage", "agentOrders").
using System.Globalization;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace MallServer.Areas
{
    public static class Cart
    {
        public static void Map(Routes r)
        {
            r.Map("api/shoppingcartnew/{id}", List);
            r.Map("api/shoppingcart/deleteAll", Delete);
            r.Map("api/newcollectAll", Collect);
            r.Map("api/product/LikeProduct", Like);
            r.Map("api/product/feetemplate", Fees);
            r.Map("api/product/shopfeetemplate/{shop}", ShopFee);
            r.Map("api/account/GetMemberVoucher/{id}", Vouchers);
            r.Map("api/IsKJGShop", IsKjgShop);
            r.Map("api/IDCardBind", BindIdCard);
            r.Map("api/orderNew20171025", CartOrder);
            r.Map("api/order2", SingleOrder);
            r.Map("api/order/payinfo", PayInfo);
            r.Map("api/order/balancepay", BalancePay);
            r.Map("api/daili/price", AgentPackage);
            r.Map("api/dailiorder/three", AgentOrder);
            r.Map("api/dailiorder/yuxunkuan", AgentBalanceOrder);
            r.Map("pay/alipay/Appdefault.aspx", Alipay);
        }

        public static decimal D(JToken value) =>
            decimal.TryParse(value?.Type == JTokenType.Null ? "" : value?.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out var d) ? d : 0m;

        private static decimal D(string value) => D((JToken)value);

        /// <summary>An amount as JSON, rounded to fen and without trailing zeros (79.0 -> 79, 45.90 -> 45.9).</summary>
        private static JToken Money(decimal d)
        {
            var fen = decimal.Parse(d.ToString("0.##", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            return fen == decimal.Truncate(fen) ? new JValue((long)fen) : new JValue(fen);
        }

        private static JObject Product(Store store, string guid) =>
            store.Table("products").FirstOrDefault(p => string.Equals(Store.Text(p, "Guid"), guid ?? "", StringComparison.OrdinalIgnoreCase));

        private static string MemberId(Req req, string field) => Store.Text(Account.FindMember(req.Store, req[field]), "MemLoginID");

        // ---- cart ------------------------------------------------------------------------------------------

        /// <summary>A cart row as the app reads it (Models.ShoppingCart), unticked.</summary>
        private static JObject CartOut(Store store, JObject row)
        {
            var p = Product(store, Store.Text(row, "ProductGuid"));
            return new JObject
            {
                ["Guid"] = row["Guid"],
                ["ProductGuid"] = row["ProductGuid"],
                ["MemLoginID"] = row["MemLoginID"],
                ["BuyNumber"] = row["BuyNumber"],
                ["SpecificationName"] = Store.Text(row, "SpecificationValue") == "" ? "" : "规格",
                ["SpecificationValue"] = Store.Text(row, "SpecificationValue"),
                ["Name"] = Store.Text(p, "Name"),
                ["OriginalImge"] = Store.Text(p, "OriginalImage"),
                ["ShopID"] = Store.Text(p, "MemLoginID"),
                ["ShopName"] = Store.Text(p, "ShopName"),
                ["BuyPrice"] = Money(D(p?["ShopPrice"])),
                ["MarketPrice"] = Money(D(p?["MarketPrice"])),
                ["RepertoryCount"] = p?["RepertoryCount"],
                ["SuiFei"] = Money(D(p?["SuiFei"])).ToString(),
                ["CheckBoxFlag"] = false,
                ["CheckBoxImg"] = "icon_CarNoCheck.png",
            };
        }

        // GET shoppingcartnew/{member}?pageIndex=&pageCount=  ->  shoppingCart: one page of the member's cart, the
        // latest first (an empty array past the end).
        private static object List(Req req)
        {
            var rows = req.Store.Where("cart", "MemLoginID", MemberId(req, "id")).Reverse();
            return new { shoppingCart = Catalogue.Page(rows, req).Select(row => CartOut(req.Store, row)).ToList() };
        }

        // POST shoppingcart/deleteAll/  loginId, carId (cart Guids, comma-separated)  ->  return "200" when rows of
        // the member were removed, "400" when none matched.
        private static object Delete(Req req)
        {
            var ids = (req["carId"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var id = MemberId(req, "loginId");
            var removed = req.Store.Table("cart").RemoveAll(c =>
                Store.Text(c, "MemLoginID") == id && ids.Contains(Store.Text(c, "Guid"), StringComparer.OrdinalIgnoreCase));
            return new { @return = removed > 0 ? "200" : "400" };
        }

        // POST newcollectAll  Data=[{productGuid, cardguid, sellLoginid, shopname, MemLoginID, ShopPrice}]  ->  each
        // product becomes the member's favourite ("collectProducts") unless it is one already, and its cart row
        // (cardguid, when given) leaves the cart: return "202" when at least one was new, "300" when all were
        // favourites already, "400" for bad data or an unknown member.
        private static object Collect(Req req)
        {
            JArray items;
            try
            {
                items = JArray.Parse(req["Data"] ?? "");
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return new { @return = "400" };
            }
            var added = 0;
            foreach (var item in items.OfType<JObject>())
            {
                var id = Store.Text(Account.FindMember(req.Store, Store.Text(item, "MemLoginID")), "MemLoginID");
                var product = Product(req.Store, Store.Text(item, "productGuid"));
                if (id == "" || product == null)
                {
                    return new { @return = "400" };
                }
                if (!req.Store.Where("collectProducts", "MemLoginID", id).Any(c => Store.Text(c, "ProductGuid") == Store.Text(product, "Guid")))
                {
                    req.Store.Table("collectProducts").Add(new JObject
                    {
                        ["Guid"] = Guid.NewGuid().ToString(),
                        ["MemLoginID"] = id,
                        ["ProductGuid"] = Store.Text(product, "Guid"),
                        ["ShopID"] = Store.Text(product, "MemLoginID"),
                        ["ShopName"] = Store.Text(product, "ShopName"),
                        ["ShopPrice"] = product["ShopPrice"],
                        ["CreateTime"] = Store.Now(),
                    });
                    added++;
                }
                req.Store.Table("cart").RemoveAll(c => Store.Text(c, "MemLoginID") == id && Store.Text(c, "Guid") == Store.Text(item, "cardguid"));
            }
            return new { @return = added > 0 ? "202" : "300" };
        }

        // GET product/LikeProduct  ->  Data: the six best-selling products.
        private static object Like(Req req) => new
        {
            Data = req.Store.Table("products").Where(p => (p.Value<int?>("RepertoryCount") ?? 0) > 0)
                .OrderByDescending(p => p.Value<int?>("SaleNumber") ?? 0).Take(6).ToList(),
        };

        // ---- freight, full reduction, vouchers, cross-border --------------------------------------------------

        /// <summary>A shop's freight for goods worth amount: its template's Express, 0 from FreeMoney on (0 without template).</summary>
        private static decimal Express(Store store, string shop, decimal amount)
        {
            var t = store.Find("feeTemplates", "Shop", shop);
            return t == null || amount >= D(t["FreeMoney"]) ? 0m : D(t["Express"]);
        }

        /// <summary>A shop's full reduction for goods worth amount: the largest Down whose Full it reaches.</summary>
        private static decimal DownMoney(Store store, string shop, decimal amount) =>
            store.Where("fullReductions", "Shop", shop).Where(f => amount >= D(f["Full"])).Select(f => D(f["Down"])).DefaultIfEmpty(0m).Max();

        // POST product/feetemplate/  carguid=<shop>,<amount>,<product>￥<number>^...|<shop>,...  code=<region>  ->
        // Data: per shop {Shop, Express, DownMoney} for the goods worth of its products at their prices.
        private static object Fees(Req req)
        {
            var data = new List<object>();
            foreach (var part in (req["carguid"] ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries))
            {
                var fields = part.Split(',', 3);
                if (fields.Length < 3)
                {
                    continue;
                }
                var amount = 0m;
                foreach (var line in fields[2].Split('^', StringSplitOptions.RemoveEmptyEntries))
                {
                    var pair = line.Split('￥');
                    amount += D(Product(req.Store, pair[0])?["ShopPrice"]) * (pair.Length > 1 ? D(pair[1]) : 0m);
                }
                data.Add(new { Shop = fields[0], Express = Money(Express(req.Store, fields[0], amount)), DownMoney = Money(DownMoney(req.Store, fields[0], amount)) });
            }
            return new { Data = data };
        }

        // GET product/shopfeetemplate/{shop}?totalMoney=&productguid=&buynumber=&code=  ->  Express, DownMoney of
        // the shop for goods worth totalMoney.
        private static object ShopFee(Req req)
        {
            var amount = D(req["totalMoney"]);
            return new { Express = Money(Express(req.Store, req["shop"], amount)), DownMoney = Money(DownMoney(req.Store, req["shop"], amount)) };
        }

        // GET account/GetMemberVoucher/{member}?money=  ->  DATA: the member's unused, unexpired vouchers whose
        // condition the amount meets, the largest first.
        private static object Vouchers(Req req)
        {
            var money = D(req["money"]);
            var rows = req.Store.Where("memberVouchers", "MemLoginID", MemberId(req, "id"))
                .Where(v => Store.Text(v, "IsUsed") != "1" && Store.Date(v, "Validity") > DateTime.Now)
                .Where(v => Store.Text(v, "IsCondition") != "1" || money >= D(v["ConditionsMoney"]))
                .OrderByDescending(v => D(v["ParValue"]))
                .Select(v => new
                {
                    Guid = Store.Text(v, "Guid"),
                    VoucherGuid = Store.Text(v, "VoucherGuid"),
                    Name = Store.Text(v, "Name"),
                    ParValue = Money(D(v["ParValue"])),
                    IsCondition = v.Value<int?>("IsCondition") ?? 0,
                    ConditionsMoney = Money(D(v["ConditionsMoney"])),
                    ShopMemLoginID = Store.Text(v, "ShopMemLoginID"),
                    Validity = Store.Text(v, "Validity"),
                });
            return new { DATA = rows.ToList() };
        }

        // GET IsKJGShop/?memloginid=&shopmemloginid=<shop>,<shop>...  ->  KJGShopCount: how many of the shops are
        // cross-border, IDCard: the member's bound ID card ("" when none).
        private static object IsKjgShop(Req req)
        {
            var shops = (req["shopmemloginid"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Distinct();
            return new
            {
                KJGShopCount = shops.Count(s => req.Store.Find("kjgShops", "MemLoginID", s) != null).ToString(),
                IDCard = Store.Text(Account.FindMember(req.Store, req["memloginid"]), "IDCard"),
            };
        }

        // GET IDCardBind/?memloginid=&IDCard=  ->  result "200" bound to the member, "400" for an unknown member or
        // a number that is not 15 or 18 characters (digits, the last may be X).
        private static object BindIdCard(Req req)
        {
            var member = Account.FindMember(req.Store, req["memloginid"]);
            var card = req["IDCard"] ?? "";
            if (member == null || !Regex.IsMatch(card, @"^(\d{15}|\d{17}[\dXx])$"))
            {
                return new { result = "400" };
            }
            member["IDCard"] = card;
            return new { result = "200" };
        }

        // ---- orders and payment ----------------------------------------------------------------------------

        /// <summary>
        /// Stores the orders of one trade as posted, unpaid, after checking the member, the products and the voucher
        /// (a VoucherMoney above 0 needs an unused voucher of the member with that VoucherGuid and ParValue, which it
        /// uses up); the ordered products leave the member's cart. PayPrice is each order's ShouldPayPrice, less the
        /// voucher on the first order when the price is before the voucher. False when a check fails.
        /// </summary>
        private static bool Place(Req req, List<JObject> orders, bool voucherInPrice)
        {
            var id = orders.Count == 0 ? "" : Store.Text(Account.FindMember(req.Store, Store.Text(orders[0], "MemLoginID")), "MemLoginID");
            if (id == "" || orders.Any(o => Store.Text(o, "MemLoginID") != id || !(o["ProductList"] is JArray list) || list.Count == 0
                || list.Any(p => Product(req.Store, Store.Text((JObject)p, "ProductGuid")) == null || D(p["BuyNumber"]) < 1)))
            {
                return false;
            }
            var voucherMoney = D(orders[0]["VoucherMoney"]);
            if (voucherMoney > 0)
            {
                var voucher = req.Store.Where("memberVouchers", "MemLoginID", id).FirstOrDefault(v => Store.Text(v, "IsUsed") != "1"
                    && string.Equals(Store.Text(v, "VoucherGuid"), Store.Text(orders[0], "VoucherGuid"), StringComparison.OrdinalIgnoreCase) && D(v["ParValue"]) == voucherMoney);
                if (voucher == null)
                {
                    return false;
                }
                voucher["IsUsed"] = 1;
            }
            for (int i = 0; i < orders.Count; i++)
            {
                var o = orders[i];
                o["Guid"] = Guid.NewGuid().ToString();
                o["PaymentStatus"] = 0;
                o["CreateTime"] = Store.Now();
                o["PayPrice"] = D(o["ShouldPayPrice"]) - (i == 0 && !voucherInPrice ? voucherMoney : 0m);
                req.Store.Table("orders").Add(o);
                foreach (var p in ((JArray)o["ProductList"]).OfType<JObject>())
                {
                    req.Store.Table("cart").RemoveAll(c => Store.Text(c, "MemLoginID") == id && Store.Text(c, "ProductGuid") == Store.Text(p, "ProductGuid")
                        && Store.Text(c, "SpecificationValue") == Store.Text(p, "SpecificationValue"));
                }
            }
            return true;
        }

        // POST orderNew20171025  {"JsonData":[order of a shop, ...]} (one trade; ShouldPayPrice before the voucher,
        // VoucherMoney in every order)  ->  return "200" placed, "400" refused.
        private static object CartOrder(Req req)
        {
            var orders = (req.Json?["JsonData"] as JArray)?.OfType<JObject>().ToList() ?? new List<JObject>();
            return new { @return = Place(req, orders, false) ? "200" : "400" };
        }

        // POST order2  model={order} ("buy now": ShouldPayPrice after the voucher)  ->  return "200" placed, "202"
        // refused.
        private static object SingleOrder(Req req)
        {
            JObject order;
            try
            {
                order = JObject.Parse(req["model"] ?? "");
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return new { @return = "202" };
            }
            return new { @return = Place(req, new List<JObject> { order }, true) ? "200" : "202" };
        }

        /// <summary>What an order still has to pay: its PayPrice, or ShouldPayPrice for an order placed before PayPrice was kept.</summary>
        private static decimal Due(JObject order) => D(order["PayPrice"] ?? order["ShouldPayPrice"]);

        private static List<JObject> Unpaid(Req req, string member) =>
            req.Store.Where("orders", "TradeID", req["tradeid"] ?? "").Where(o => Store.Text(o, "MemLoginID") == member && Store.Text(o, "PaymentStatus") != "1").ToList();

        // GET order/payinfo/?memloginid=&tradeid=  ->  return "200" and ShouldPayPrice: what the member's unpaid
        // orders of the trade still have to pay; "404" when there are none.
        private static object PayInfo(Req req)
        {
            var orders = Unpaid(req, MemberId(req, "memloginid"));
            if (orders.Count == 0)
            {
                return new { @return = "404" };
            }
            return new { @return = "200", ShouldPayPrice = Money(orders.Sum(o => Due(o))).ToString() };
        }

        /// <summary>
        /// Takes amount from the member's balance (AdvancePayment) when payPwd is the member's pay password and the
        /// balance covers it: null; else the refusal, "-1" wrong pay password, "-2" balance too low.
        /// </summary>
        private static string PayFromBalance(JObject member, string payPwd, decimal amount)
        {
            if (Store.Text(member, "PayPwd") == "" || Store.Text(member, "PayPwd") != (payPwd ?? ""))
            {
                return "-1";
            }
            if (D(member["AdvancePayment"]) < amount)
            {
                return "-2";
            }
            member["AdvancePayment"] = D(member["AdvancePayment"]) - amount;
            return null;
        }

        // POST order/balancepay/  memloginid, mempwd (login password), paypwd, tradeid  ->  pays the member's unpaid
        // orders of the trade from the balance (AdvancePayment): return "200" paid, "-1" wrong pay password, "-2"
        // balance too low, "400" unknown member, wrong login password or nothing to pay.
        private static object BalancePay(Req req)
        {
            var member = Account.FindMember(req.Store, req["memloginid"]);
            var orders = member == null ? new List<JObject>() : Unpaid(req, Store.Text(member, "MemLoginID"));
            if (member == null || Store.Text(member, "Pwd") != (req["mempwd"] ?? "") || orders.Count == 0)
            {
                return new { @return = "400" };
            }
            var refused = PayFromBalance(member, req["paypwd"], orders.Sum(o => Due(o)));
            if (refused != null)
            {
                return new { @return = refused };
            }
            foreach (var o in orders)
            {
                o["PaymentStatus"] = 1;
                o["PayType"] = "余额支付";
            }
            return new { @return = "200" };
        }

        // GET pay/alipay/Appdefault.aspx?subject=&out_trade_no=&total_fee=  ->  the Alipay web payment page of the
        // order; payment itself is Alipay's, which is not here, so the page only shows what is to be paid.
        private static object Alipay(Req req) => Reply.Page("支付宝支付",
            "<p>订单：" + System.Net.WebUtility.HtmlEncode(req["out_trade_no"] ?? "") + "</p>"
            + "<p>金额：" + System.Net.WebUtility.HtmlEncode(req["total_fee"] ?? "") + " 元</p>"
            + "<p>请在支付宝中完成支付</p>");

        // ---- agent package ---------------------------------------------------------------------------------

        // GET daili/price/  ->  Data: the agent package (ProductPIC, ProductName, DaliPrice, Detail).
        private static object AgentPackage(Req req) => new { Data = req.Store.Values["agentPackage"] };

        private static bool IsPackage(Req req) => D(req["ProductPrice"]) == D(req.Store.Values["agentPackage"]?["DaliPrice"]);

        // POST dailiorder/three/  memlogid, ProductName, ProductPrice, PayType, OrderNumber  ->  an unpaid agent order
        // ("agentOrders"): return "200"; "null" without an account; "400" for an unknown member or another price.
        private static object AgentOrder(Req req)
        {
            if (string.IsNullOrEmpty(req["memlogid"]))
            {
                return new { @return = "null" };
            }
            var id = MemberId(req, "memlogid");
            if (id == "" || !IsPackage(req))
            {
                return new { @return = "400" };
            }
            req.Store.Table("agentOrders").Add(new JObject
            {
                ["OrderNumber"] = req["OrderNumber"], ["MemLoginID"] = id, ["ProductName"] = req["ProductName"],
                ["ProductPrice"] = D(req["ProductPrice"]), ["PayType"] = req["PayType"], ["PaymentStatus"] = 0,
            });
            return new { @return = "200" };
        }

        // POST dailiorder/yuxunkuan/  memlogid, pwd (pay password), ProductName, ProductPrice, PayType, OrderNumber  ->
        // pays the agent package from the balance and makes the member an agent (isWDStore 1): "200"; "-1" wrong
        // pay password, "-2" balance too low, "400" unknown member or another price.
        private static object AgentBalanceOrder(Req req)
        {
            var member = Account.FindMember(req.Store, req["memlogid"]);
            if (member == null || !IsPackage(req))
            {
                return new { @return = "400" };
            }
            var price = D(req["ProductPrice"]);
            var refused = PayFromBalance(member, req["pwd"], price);
            if (refused != null)
            {
                return new { @return = refused };
            }
            member["isWDStore"] = 1;
            req.Store.Table("agentOrders").Add(new JObject
            {
                ["OrderNumber"] = req["OrderNumber"], ["MemLoginID"] = Store.Text(member, "MemLoginID"), ["ProductName"] = req["ProductName"],
                ["ProductPrice"] = price, ["PayType"] = req["PayType"], ["PaymentStatus"] = 1,
            });
            return new { @return = "200" };
        }
    }
}
