// Mall server stand-in (see Server.cs), area Orders (Data/orders.json): the members' addresses and the regions
// picked level by level; the members' orders by state, their counts, reviews and refunds; and, under B/kdniao/,
// the courier-tracking API that the app's KdApiSearch calls (table "shipments": carrier and traces).
//
// Table "orders", one row an order, as the app posts it (orderNew20171025 / order2: OrderNumber, TradeID,
// MemLoginID, Name, Mobile, Address, ShouldPayPrice, DispatchPrice, ..., ProductList [{ProductGuid, Name,
// BuyPrice, BuyNumber, ProductImg, ...}]) plus its state, absent = 0: PaymentStatus (1 paid), ShipmentStatus
// (1 shipped, 2 received), RefundStatus (1 asked, 2 refunded), IsComment (1 reviewed); a shipped order has
// ShipmentType (carrier code) and ShipmentNumber.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace MallServer.Areas
{
    public static class Orders
    {
        /// <summary>The list and count keys of the order states (PersonalPage's badges).</summary>
        private static readonly Dictionary<string, Func<JObject, bool>> States = new()
        {
            ["daifukuan"] = o => N(o, "PaymentStatus") == 0 && N(o, "RefundStatus") == 0,
            ["daifahuo"] = o => N(o, "PaymentStatus") == 1 && N(o, "ShipmentStatus") == 0 && N(o, "RefundStatus") == 0,
            ["daishouhuo"] = o => N(o, "PaymentStatus") == 1 && N(o, "ShipmentStatus") == 1 && N(o, "RefundStatus") == 0,
            // 待退款: paid orders not yet received, whose refund can be asked or is asked
            ["daituikuan"] = o => N(o, "PaymentStatus") == 1 && N(o, "ShipmentStatus") < 2 && N(o, "RefundStatus") < 2,
            ["daipingjia"] = o => N(o, "ShipmentStatus") == 2 && N(o, "IsComment") == 0 && N(o, "RefundStatus") == 0,
            ["yipingjia"] = o => N(o, "ShipmentStatus") == 2 && N(o, "IsComment") == 1,
        };

        public static void Map(Routes r)
        {
            r.Map("api/address/{id}", AddressList);
            r.Map("api/getmemberaddressisdefault", DefaultAddress);
            r.Map("api/getmemberaddressisdefault20171019", DefaultAddress);
            r.Map("api/addressnew", SaveAddress);
            r.Map("api/getaddressinfonew", Regions);
            r.Map("api/order/member/OrderListCount", OrderCount);
            r.Map("api/order/member/OrderList", OrderList);
            r.Map("api/order/member/Comment", Comment);
            r.Map("api/order/member/Refund", Refund);
            r.Map("kdniao/Ebusiness/EbusinessOrderHandle.aspx", Courier);
        }

        private static int N(JObject row, string field) =>
            int.TryParse(Store.Text(row, field), out var v) ? v : 0;

        private static decimal D(JObject row, string field) =>
            decimal.TryParse(Store.Text(row, field), NumberStyles.Number, CultureInfo.InvariantCulture, out var v) ? v : 0m;

        // ---- addresses -------------------------------------------------------------------------------------

        private static IEnumerable<JObject> Addresses(Store store, string member) => store.Where("addresses", "MemLoginID", member ?? "");

        /// <summary>An address as the app reads it (MemberAddress); AddressDesc is the regions and the street.</summary>
        private static object AddressOut(JObject a) => new
        {
            Guid = Store.Text(a, "Guid"),
            NAME = Store.Text(a, "NAME"),
            Mobile = Store.Text(a, "Mobile"),
            Address = Store.Text(a, "Address"),
            AddressCode = Store.Text(a, "AddressCode"),
            AddressValue = Store.Text(a, "AddressValue"),
            AddressDesc = Store.Text(a, "AddressValue").Replace(",", "") + Store.Text(a, "Address"),
            IsDefault = N(a, "IsDefault"),
        };

        // GET address/{member}  ->  AddressList: the member's addresses, the default one first.
        private static object AddressList(Req req) => new
        {
            AddressList = Addresses(req.Store, req["id"]).OrderByDescending(a => N(a, "IsDefault")).Select(AddressOut).ToList(),
        };

        // GET getmemberaddressisdefault[20171019]/?MemLoginID=  ->  Data: the member's default address, or null.
        private static object DefaultAddress(Req req)
        {
            var a = Addresses(req.Store, req["MemLoginID"]).FirstOrDefault(x => N(x, "IsDefault") == 1);
            return new { Data = a == null ? null : AddressOut(a) };
        }

        // GET addressnew/?id=-1|<guid>&NAME&Address&Mobile&MemLoginID&AddressCode&AddressValue&IsDefault  ->  return
        // "201" created (id -1), "200" updated (the member's address id), "417" refused: unknown member or address,
        // a blank name or street, a mobile that is not 11 digits from 1, or an AddressCode that is not a district.
        // IsDefault=1 makes it the member's only default address.
        private static object SaveAddress(Req req)
        {
            var member = Account.FindMember(req.Store, req["MemLoginID"]);
            var district = req.Store.Find("regions", "Code", req["AddressCode"] ?? "");
            if (member == null || string.IsNullOrWhiteSpace(req["NAME"]) || string.IsNullOrWhiteSpace(req["Address"])
                || !Regex.IsMatch(req["Mobile"] ?? "", @"^1\d{10}$") || district == null || N(district, "CategoryLevel") != 3)
            {
                return new { @return = "417" };
            }
            var memberId = Store.Text(member, "MemLoginID");
            JObject address;
            if (req["id"] == "-1")
            {
                address = new JObject { ["Guid"] = Guid.NewGuid().ToString(), ["MemLoginID"] = memberId };
                req.Store.Table("addresses").Add(address);
            }
            else
            {
                address = Addresses(req.Store, memberId).FirstOrDefault(a => string.Equals(Store.Text(a, "Guid"), req["id"], StringComparison.OrdinalIgnoreCase));
                if (address == null)
                {
                    return new { @return = "417" };
                }
            }
            var isDefault = req["IsDefault"] == "1" ? 1 : 0;
            if (isDefault == 1)
            {
                foreach (var other in Addresses(req.Store, memberId))
                {
                    other["IsDefault"] = 0;
                }
            }
            address["NAME"] = req["NAME"].Trim();
            address["Address"] = req["Address"].Trim();
            address["Mobile"] = req["Mobile"];
            address["AddressCode"] = req["AddressCode"];
            address["AddressValue"] = req["AddressValue"] ?? "";
            address["IsDefault"] = isDefault;
            return new { @return = req["id"] == "-1" ? "201" : "200" };
        }

        // GET getaddressinfonew?id=<region ID>  ->  Data: the regions under it by OrderID ("0": the provinces; a
        // district: none).
        private static object Regions(Req req) => new
        {
            Data = req.Store.Where("regions", "FatherID", req["id"] ?? "0").OrderBy(g => N(g, "OrderID")).ToList(),
        };

        // ---- orders ----------------------------------------------------------------------------------------

        private static string StateName(JObject o) =>
            N(o, "RefundStatus") == 1 ? "退款中"
            : N(o, "RefundStatus") == 2 ? "已退款"
            : N(o, "PaymentStatus") == 0 ? "待付款"
            : N(o, "ShipmentStatus") == 0 ? "待发货"
            : N(o, "ShipmentStatus") == 1 ? "待收货"
            : N(o, "IsComment") == 0 ? "待评价" : "已完成";

        private static IEnumerable<JObject> MemberOrders(Store store, string member) => store.Where("orders", "MemLoginID", member ?? "");

        private static JObject FindOrder(Req req) =>
            MemberOrders(req.Store, req["MemLoginID"]).FirstOrDefault(o => Store.Text(o, "OrderNumber") == (req["OrderNumber"] ?? ""));

        // GET order/member/OrderListCount/?memLoginID=  ->  the number of the member's orders in each state.
        private static object OrderCount(Req req)
        {
            var orders = MemberOrders(req.Store, req["memLoginID"]).ToList();
            return States.ToDictionary(s => s.Key, s => orders.Count(s.Value).ToString());
        }

        // GET order/member/OrderList/?memLoginID=&orderType=all|<state>  ->  OrderList: the member's orders of that
        // state, newest first, each with StateName and ProductList (OrderProduct); for daituikuan also RefundReason.
        private static object OrderList(Req req)
        {
            var type = req["orderType"] ?? "all";
            var orders = MemberOrders(req.Store, req["memLoginID"]).Where(o => type == "all" || (States.TryGetValue(type, out var s) && s(o)));
            var reply = new JObject
            {
                ["OrderList"] = new JArray(orders.OrderByDescending(o => Store.Text(o, "CreateTime")).Select(o => JObject.FromObject(new
                {
                    Guid = Store.Text(o, "Guid"),
                    OrderNumber = Store.Text(o, "OrderNumber"),
                    ShouldPayPrice = D(o, "ShouldPayPrice"),
                    StateName = StateName(o),
                    RefundStatus = N(o, "RefundStatus"),
                    ShipmentType = Store.Text(o, "ShipmentType"),
                    ShipmentNumber = Store.Text(o, "ShipmentNumber"),
                    ProductList = (o["ProductList"] as JArray ?? new JArray()).OfType<JObject>().Select(p => new
                    {
                        ProductGuid = Store.Text(p, "ProductGuid"),
                        ProductName = Store.Text(p, "Name") != "" ? Store.Text(p, "Name") : Store.Text(p, "ProductName"),
                        BuyNumber = N(p, "BuyNumber"),
                        BuyPrice = D(p, "BuyPrice"),
                        ProductImg = Store.Text(p, "ProductImg"),
                        OrderInfoGuid = Store.Text(o, "Guid"),
                        Number = Store.Text(o, "OrderNumber"),
                    }),
                }))),
            };
            if (type == "daituikuan")
            {
                reply["RefundReason"] = new JArray(req.Store.Where("refundReasons", "State", "1"));
            }
            return reply;
        }

        // POST order/member/Comment  MemLoginID, OrderNumber, CommentType (1 good, 2 middle, 3 poor), CommentCenxt  ->
        // "200": one review a product of the order (table "comments"), the order is reviewed; "400" when the order
        // is not the member's order awaiting review, or the rating or text is missing.
        private static object Comment(Req req)
        {
            var order = FindOrder(req);
            var type = req.Int("CommentType", 0);
            if (order == null || !States["daipingjia"](order) || type < 1 || type > 3 || string.IsNullOrWhiteSpace(req["CommentCenxt"]))
            {
                return new { @return = "400" };
            }
            foreach (var p in (order["ProductList"] as JArray ?? new JArray()).OfType<JObject>())
            {
                req.Store.Table("comments").Add(new JObject
                {
                    ["ProductGuid"] = Store.Text(p, "ProductGuid"),
                    ["OrderNumber"] = Store.Text(order, "OrderNumber"),
                    ["MemLoginID"] = Store.Text(order, "MemLoginID"),
                    ["CommentType"] = type,
                    ["CommentCenxt"] = req["CommentCenxt"].Trim(),
                    ["CreateTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                });
            }
            order["IsComment"] = 1;
            return new { @return = "200" };
        }

        // POST order/member/Refund  MemLoginID, OrderNumber, ReasonID  ->  "200": the refund is asked with that reason
        // and the amount (the paid sum, less the freight unless the reason refunds it, IsRefundYF); "400" when the
        // order is not the member's paid order that is not yet received nor refunded, or the reason is unknown.
        private static object Refund(Req req)
        {
            var order = FindOrder(req);
            var reason = req.Store.Where("refundReasons", "id", req["ReasonID"] ?? "").FirstOrDefault(x => N(x, "State") == 1);
            if (order == null || reason == null || !States["daituikuan"](order) || N(order, "RefundStatus") != 0)
            {
                return new { @return = "400" };
            }
            order["RefundStatus"] = 1;
            order["RefundReason"] = Store.Text(reason, "Reason");
            order["RefundMoney"] = D(order, "ShouldPayPrice") - (N(reason, "IsRefundYF") == 1 ? 0m : D(order, "DispatchPrice"));
            return new { @return = "200" };
        }

        // ---- courier tracking (B/kdniao/) ------------------------------------------------------------------

        // POST Ebusiness/EbusinessOrderHandle.aspx  RequestData, EBusinessID, RequestType, DataSign, DataType=2
        // (DataSign = Base64 of the lower-case hex MD5 of RequestData + the merchant's AppKey, UTF-8). Failures:
        // Success false with Code 101 (a field missing), 102 (unknown merchant or bad sign), 401 (RequestData not
        // JSON), 402 (no LogisticCode), 403 (not letters and digits), 404 (not 8-20 long), 105 (no such shipment).
        // RequestType 2002 (LogisticCode)  ->  Shippers [{ShipperCode, ShipperName}];
        // 1002 (ShipperCode, LogisticCode)  ->  Traces [{AcceptTime, AcceptStation}] oldest first.
        private static object Courier(Req req)
        {
            var business = req["EBusinessID"];
            var type = req["RequestType"];
            var data = req["RequestData"];
            JObject Fail(int code, string reason) => new JObject
            {
                ["EBusinessID"] = business ?? "", ["Success"] = false, ["Code"] = code, ["Reason"] = reason,
            };
            if (string.IsNullOrEmpty(business) || string.IsNullOrEmpty(data) || string.IsNullOrEmpty(req["DataSign"])
                || (type != "2002" && type != "1002"))
            {
                return Fail(101, "缺少必要参数");
            }
            var merchant = req.Store.Find("kdMerchants", "EBusinessID", business);
            if (merchant == null || req["DataSign"] != Sign(data, Store.Text(merchant, "AppKey")))
            {
                return Fail(102, "校验问题");
            }
            JObject request;
            try
            {
                request = JObject.Parse(data);
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return Fail(401, "RequestData格式有误");
            }
            var number = Store.Text(request, "LogisticCode").Trim();
            if (number == "")
            {
                return Fail(402, "缺少快递单号");
            }
            if (!Regex.IsMatch(number, "^[A-Za-z0-9]+$"))
            {
                return Fail(403, "快递单号有特殊字符");
            }
            if (number.Length < 8 || number.Length > 20)
            {
                return Fail(404, "快递单号长度不符");
            }
            var shipment = req.Store.Find("shipments", "LogisticCode", number);
            if (type == "1002" && shipment != null && Store.Text(shipment, "ShipperCode") != Store.Text(request, "ShipperCode"))
            {
                shipment = null;
            }
            if (shipment == null)
            {
                return Fail(105, "没有该单号的物流信息");
            }
            var reply = new JObject
            {
                ["EBusinessID"] = business,
                ["Success"] = true,
                ["LogisticCode"] = number,
            };
            if (type == "2002")
            {
                reply["Shippers"] = new JArray(new JObject { ["ShipperCode"] = Store.Text(shipment, "ShipperCode"), ["ShipperName"] = Store.Text(shipment, "ShipperName") });
            }
            else
            {
                reply["ShipperCode"] = Store.Text(shipment, "ShipperCode");
                reply["Traces"] = new JArray((shipment["Traces"] as JArray ?? new JArray()).OfType<JObject>().OrderBy(t => DateTime.Parse(Store.Text(t, "AcceptTime"), CultureInfo.InvariantCulture)));
            }
            return reply;
        }

        /// <summary>Base64 of the lower-case hex MD5 (UTF-8) of content + key.</summary>
        public static string Sign(string content, string key)
        {
            var hex = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(content + key))).ToLowerInvariant();
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(hex));
        }
    }
}
