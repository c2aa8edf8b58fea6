// Mall server stand-in (see Server.cs), area Personal: what the personal centre reads (Data/personal.json).
// "spreadTeam": who joined through whose promotion (MemLoginID the promoter, Member the one who joined, IsUser "0"
// while the joined one has not registered yet); "earnings": an agent's commissions; "withdrawals": withdrawals of
// those earnings, to the payout account kept on the member (AliPayName, AliPayAccount, WeiXinQcrd: area Account);
// "freeNaProducts": the free-take campaign's products (rows of "products" taken free for Number helpers until
// EndTime), "freeNaClaims" the products members took. It also reads "collectProducts" (MemLoginID, ProductGuid),
// "collectShops" and "memberVouchers" of other areas. Web pages under B/wfx/: the campaign's rules, banner and
// product page, the withdrawal help page and the promotion page.
using System.Globalization;
using System.Net;
using Newtonsoft.Json.Linq;

namespace MallServer.Areas
{
    public static class Personal
    {
        public static void Map(Routes r)
        {
            r.Map("api/account/AddMember", AddMember);
            r.Map("api/account/YiYingLi/{id}", Earned);
            r.Map("api/account/MySpread/{id}", MySpread);
            r.Map("api/account/MemberVoucher/{id}", MemberVouchers);
            r.Map("api/Shopcollect/list", CollectedShops);
            r.Map("api/productcollect/list", CollectedProducts);
            r.Map("api/FreenaProduct/FreenaProduct20171018", FreeProducts);
            r.Map("api/FreenaProduct/MyTeamCount20171018", TeamCount);
            r.Map("api/FreenaProduct/MyTeam20171018", Team);
            r.Map("api/FreenaProduct/ReceiveFreeNaProduct20171101", Receive);
            r.Map("api/FreenaProduct/MyFreenaProduct", MyFreeProducts);
            r.Map("api/membertixianrecord", Withdrawals);
            r.Map("api/yongjingtixiantoalipay", req => Withdraw(req, "支付宝", req["AliPayAccount"], req["OwnerName"]));
            r.Map("api/yongjingtixiantoweixin", req => Withdraw(req, "微信", req["WeiXinQcrd"], null));
            r.Map("api/ProductComment/WiXinQRcodeImgSave", SaveQrCode);
            r.Map("pay/ImgUpload/qrcode/{name}", QrCode);
            r.Map("wfx/Active/freeTake/appFreeTakeRule.html", Rules);
            r.Map("wfx/Active/freeTake/images/freeTakeBanner.png", req => Reply.Png(Images.Placeholder("freeTakeBanner")));
            r.Map("wfx/Active/freeTake/detail.html", Detail);
            r.Map("wfx/uploadIntroduction.html", req => Reply.Page("如何获取微信收款码", "打开微信，点击“我” → “服务” → “收付款” → “二维码收款”，保存收款码图片后在提现页上传。"));
            r.Map("wfx/Spread/register.html", Spread);
        }

        private static string Money(decimal d) => d.ToString("0.00", CultureInfo.InvariantCulture);

        // POST account/AddMember  MemLoginID, PromotionMemLoginID  ->  return "200": the member joins the promoter's
        // team (once: a member already in a team stays there); "404" unknown member or promoter, "400" own id.
        private static object AddMember(Req req)
        {
            var member = Account.FindMember(req.Store, req["MemLoginID"]);
            var promoter = Account.FindMember(req.Store, req["PromotionMemLoginID"]);
            if (member == null || promoter == null)
            {
                return new { @return = "404" };
            }
            var id = Store.Text(member, "MemLoginID");
            if (id == Store.Text(promoter, "MemLoginID"))
            {
                return new { @return = "400" };
            }
            var joined = req.Store.Find("spreadTeam", "Member", id);
            if (joined == null)
            {
                req.Store.Table("spreadTeam").Add(new JObject { ["MemLoginID"] = Store.Text(promoter, "MemLoginID"), ["Member"] = id, ["DownLoadDate"] = Store.Now(), ["IsUser"] = "1" });
            }
            else
            {
                joined["IsUser"] = "1";
            }
            return new { @return = "200" };
        }

        // GET account/YiYingLi/{id}  ->  return: the member's earnings in all, Today: those of today.
        private static object Earned(Req req)
        {
            var rows = req.Store.Where("earnings", "MemLoginID", req["id"] ?? "").ToList();
            return new
            {
                @return = Money(rows.Sum(e => e.Value<decimal>("Money"))),
                Today = Money(rows.Where(e => Store.Date(e, "CreateTime").Date == DateTime.Today).Sum(e => e.Value<decimal>("Money"))),
            };
        }

        /// <summary>What a member can withdraw: earnings less the withdrawals that were not turned down (Status 2).</summary>
        public static decimal Withdrawable(Store store, string id) =>
            store.Where("earnings", "MemLoginID", id).Sum(e => e.Value<decimal>("Money"))
            - store.Where("withdrawals", "MemLoginID", id).Where(w => Store.Text(w, "Status") != "2").Sum(w => w.Value<decimal>("WithdrawPrice"));

        // GET account/MySpread/{id}  ->  return "200", Code (the member's promotion code: its MemLoginID) and Url (the
        // promotion page); "404" for an unknown member.
        private static object MySpread(Req req)
        {
            var member = Account.FindMember(req.Store, req["id"]);
            if (member == null)
            {
                return new { @return = "404" };
            }
            var code = Store.Text(member, "MemLoginID");
            return new { @return = "200", Code = code, Url = "~/wfx/Spread/register.html?code=" + Uri.EscapeDataString(code) };
        }

        // GET account/MemberVoucher/{id}  ->  Data: the member's unused vouchers, the latest first.
        private static object MemberVouchers(Req req) => new
        {
            Data = req.Store.Where("memberVouchers", "MemLoginID", req["id"] ?? "").Where(v => Store.Text(v, "IsUsed") != "1")
                .OrderByDescending(v => Store.Text(v, "CreateTime")).ToList(),
        };

        // GET Shopcollect/list?memLoginID=  ->  Data: the member's collected shops (ShopCollect) with the shop's banner
        // and goods, the latest first.
        private static object CollectedShops(Req req)
        {
            var rows = req.Store.Where("collectShops", "MemLoginID", req["memLoginID"] ?? "").Reverse().Select(c =>
            {
                var shop = req.Store.Find("shops", "MemLoginID", Store.Text(c, "ShopID"));
                return new JObject
                {
                    ["MemLoginID"] = Store.Text(c, "MemLoginID"),
                    ["ShopID"] = Store.Text(c, "ShopID"),
                    ["ShopName"] = Store.Text(shop, "ShopName") is var name && name != "" ? name : Store.Text(c, "ShopName"),
                    ["Banner"] = Store.Text(shop, "Banner"),
                    ["MainGoods"] = Store.Text(shop, "SalesRange"),
                    ["CollectTime"] = Store.Text(c, "CreateTime"),
                };
            });
            return new { Data = rows.ToList() };
        }

        // GET productcollect/list?memLoginID=  ->  Data: the member's collected products (Guid, Name, OriginalImage,
        // ShopPrice), the latest first; a collected product no longer sold is left out.
        private static object CollectedProducts(Req req)
        {
            var rows = req.Store.Where("collectProducts", "MemLoginID", req["memLoginID"] ?? "").Reverse()
                .Select(c => req.Store.Find("products", "Guid", Store.Text(c, "ProductGuid")))
                .Where(p => p != null)
                .Select(p => new JObject { ["Guid"] = p["Guid"], ["Name"] = p["Name"], ["OriginalImage"] = p["OriginalImage"], ["ShopPrice"] = p["ShopPrice"] });
            return new { Data = rows.ToList() };
        }

        /// <summary>A free-take row joined with its product, as FreeNaProduct.</summary>
        private static JObject FreeProduct(Store store, JObject free)
        {
            var product = store.Find("products", "Guid", Store.Text(free, "ProductGuid"));
            return new JObject
            {
                ["ProductGuid"] = Store.Text(free, "ProductGuid"),
                ["ProductName"] = Store.Text(product, "Name"),
                ["ProductImg"] = Store.Text(product, "OriginalImage"),
                ["ShopPrice"] = product?["ShopPrice"] ?? 0,
                ["Number"] = free["Number"],
                ["EndTime"] = Store.Text(free, "EndTime"),
                ["Url"] = "~/wfx/Active/freeTake/detail.html?productguid=" + Store.Text(free, "ProductGuid"),
            };
        }

        private static IEnumerable<JObject> Running(Store store) =>
            store.Table("freeNaProducts").Where(f => Store.Date(f, "EndTime") > DateTime.Now);

        // GET FreenaProduct/FreenaProduct20171018?pageIndex=&pageCount=  ->  Data: a page of the running products.
        private static object FreeProducts(Req req) => new
        {
            Data = Catalogue.Page(Running(req.Store), req).Select(f => FreeProduct(req.Store, f)).ToList(),
        };

        /// <summary>Those who joined the member's team and registered.</summary>
        private static int Helpers(Store store, string id) =>
            store.Where("spreadTeam", "MemLoginID", id).Count(t => Store.Text(t, "IsUser") != "0");

        // GET FreenaProduct/MyTeamCount20171018?memloginid=  ->  Data: the member's helpers ("error" for an unknown
        // member), Sum: the most helpers a running product asks for.
        private static object TeamCount(Req req)
        {
            var member = Account.FindMember(req.Store, req["memloginid"]);
            var sum = Running(req.Store).Select(f => f.Value<int>("Number")).DefaultIfEmpty(0).Max();
            return new { Data = member == null ? "error" : Helpers(req.Store, Store.Text(member, "MemLoginID")).ToString(), Sum = sum.ToString() };
        }

        // GET FreenaProduct/MyTeam20171018?memloginid=&pageIndex=&pageCount=  ->  Data: a page of the member's team
        // (FreeNaProductMember), the latest first.
        private static object Team(Req req)
        {
            var rows = req.Store.Where("spreadTeam", "MemLoginID", req["memloginid"] ?? "").OrderByDescending(t => Store.Date(t, "DownLoadDate"))
                .Select(t => new JObject { ["MemLoginID"] = t["Member"], ["DownLoadDate"] = t["DownLoadDate"], ["IsUser"] = Store.Text(t, "IsUser") });
            return new { Data = Catalogue.Page(rows, req) };
        }

        // GET FreenaProduct/ReceiveFreeNaProduct20171101/?MemLoginID=&productguid=&recivename=&mobile=&address=&spec=
        //   ->  Data "200": taken (a row of "freeNaClaims"); "400" when the product is not running, the member has
        //   fewer helpers than it asks for, or has taken it already; "error" for an unknown member or a blank name,
        //   mobile or address.
        private static object Receive(Req req)
        {
            var member = Account.FindMember(req.Store, req["MemLoginID"]);
            if (member == null || string.IsNullOrWhiteSpace(req["recivename"]) || string.IsNullOrWhiteSpace(req["mobile"]) || string.IsNullOrWhiteSpace(req["address"]))
            {
                return new { Data = "error" };
            }
            var id = Store.Text(member, "MemLoginID");
            var free = Running(req.Store).FirstOrDefault(f => Store.Text(f, "ProductGuid") == req["productguid"]);
            if (free == null || Helpers(req.Store, id) < free.Value<int>("Number")
                || req.Store.Where("freeNaClaims", "MemLoginID", id).Any(c => Store.Text(c, "ProductGuid") == req["productguid"]))
            {
                return new { Data = "400" };
            }
            var claim = FreeProduct(req.Store, free);
            claim["MemLoginID"] = id;
            claim["ReciveName"] = req["recivename"];
            claim["Mobile"] = req["mobile"];
            claim["Address"] = req["address"];
            claim["Spec"] = req["spec"] ?? "";
            claim["CreateTime"] = Store.Now();
            req.Store.Table("freeNaClaims").Add(claim);
            return new { Data = "200" };
        }

        // GET FreenaProduct/MyFreenaProduct?memloginid=  ->  Data: the products the member took, the latest first.
        private static object MyFreeProducts(Req req) => new
        {
            Data = req.Store.Where("freeNaClaims", "MemLoginID", req["memloginid"] ?? "").Reverse().ToList(),
        };

        // GET membertixianrecord/?memloginid=  ->  Data: the member's withdrawals (TiXianModel), the latest first.
        private static object Withdrawals(Req req) => new
        {
            Data = req.Store.Where("withdrawals", "MemLoginID", req["memloginid"] ?? "").OrderByDescending(w => Store.Date(w, "CreateTime")).ToList(),
        };

        // POST yongjingtixiantoalipay/ MemloginId, WithdrawPrice, AliPayAccount, OwnerName, or yongjingtixiantoweixin/
        // MemloginId, WithdrawPrice, WeiXinQcrd  ->  return "200": a withdrawal waiting to be paid out, and the account
        // is kept for next time; "400" when the amount is not a whole multiple of 10 from 10 up to what can be
        // withdrawn, or the account is blank; "404" for an unknown member.
        private static object Withdraw(Req req, string bank, string number, string owner)
        {
            var member = Account.FindMember(req.Store, req["MemloginId"]);
            if (member == null)
            {
                return new { @return = "404" };
            }
            var id = Store.Text(member, "MemLoginID");
            if (!decimal.TryParse(req["WithdrawPrice"], NumberStyles.Number, CultureInfo.InvariantCulture, out var price)
                || price < 10 || price % 10 != 0 || price > Withdrawable(req.Store, id)
                || string.IsNullOrWhiteSpace(number) || (owner != null && string.IsNullOrWhiteSpace(owner)))
            {
                return new { @return = "400" };
            }
            req.Store.Table("withdrawals").Add(new JObject
            {
                ["MemLoginID"] = id,
                ["WithdrawPrice"] = price,
                ["CreateTime"] = Store.Now(),
                ["BankName"] = bank,
                ["BankNumber"] = number,
                ["OwnerName"] = owner ?? Store.Text(member, "RealName"),
                ["Status"] = 0,
                ["State"] = "审核中",
            });
            if (owner != null)
            {
                member["AliPayName"] = owner;
                member["AliPayAccount"] = number;
            }
            else
            {
                member["WeiXinQcrd"] = number;
            }
            return new { @return = "200" };
        }

        // POST ProductComment/WiXinQRcodeImgSave/  {"content": base64 of a PNG or JPEG, '+' sent as %2B}  ->  ImgPath: where
        // the picture is served now (B/pay/ImgUpload/qrcode/...); the text "error" when content is no such picture.
        private static object SaveQrCode(Req req)
        {
            byte[] bytes;
            try
            {
                bytes = Convert.FromBase64String((req["content"] ?? "").Replace("%2B", "+"));
            }
            catch (FormatException)
            {
                return "error";
            }
            bool png = bytes.Length > 8 && bytes[0] == 0x89 && bytes[1] == 0x50 && bytes[2] == 0x4E && bytes[3] == 0x47;
            bool jpeg = bytes.Length > 3 && bytes[0] == 0xFF && bytes[1] == 0xD8;
            if (!png && !jpeg)
            {
                return "error";
            }
            var name = Guid.NewGuid().ToString("N") + (png ? ".png" : ".jpg");
            req.Store.Table("uploads").Add(new JObject { ["Name"] = name, ["Content"] = Convert.ToBase64String(bytes) });
            return new { ImgPath = "~/pay/ImgUpload/qrcode/" + name };
        }

        // GET pay/ImgUpload/qrcode/{name}  ->  the uploaded picture.
        private static object QrCode(Req req)
        {
            var upload = req.Store.Find("uploads", "Name", req["name"] ?? "");
            if (upload == null)
            {
                return null;
            }
            var bytes = Convert.FromBase64String(Store.Text(upload, "Content"));
            return Results.Bytes(bytes, Store.Text(upload, "Name").EndsWith(".png") ? "image/png" : "image/jpeg");
        }

        // GET wfx/Active/freeTake/appFreeTakeRule.html  ->  the rules, with what each running product asks for.
        private static object Rules(Req req)
        {
            var items = Running(req.Store).Select(f => FreeProduct(req.Store, f))
                .Select(p => "<li>" + WebUtility.HtmlEncode(Store.Text(p, "ProductName")) + "：" + Store.Text(p, "Number") + "人助力可免费拿</li>");
            return Reply.Page("免费拿活动规则",
                "<p>1. 分享商品海报给好友，好友下载并注册商城APP即为您助力成功。</p>"
                + "<p>2. 助力人数达到商品要求后，填写收货地址即可免费领取，每件商品每人限领一次。</p>"
                + "<p>3. 活动商品在倒计时结束后下架。</p><ul>" + string.Concat(items) + "</ul>");
        }

        // GET wfx/Active/freeTake/detail.html?productguid=  ->  the product's campaign page; its link opens the product
        // in the app (ActivityPage's ?norvirex=SingleProductId=).
        private static object Detail(Req req)
        {
            var free = req.Store.Find("freeNaProducts", "ProductGuid", req["productguid"] ?? "");
            if (free == null)
            {
                return null;
            }
            var p = FreeProduct(req.Store, free);
            return Reply.Page(Store.Text(p, "ProductName"),
                "<p>" + Store.Text(p, "Number") + "人助力可免费拿，截止 " + WebUtility.HtmlEncode(Store.Text(p, "EndTime")) + "</p>"
                + "<a href=\"detail.html?norvirex=SingleProductId=" + Store.Text(p, "ProductGuid") + "\">查看商品详情</a>");
        }

        // GET wfx/Spread/register.html?code=[&productguid=]  ->  the promotion page a member shares: whose code it is.
        private static object Spread(Req req)
        {
            var member = Account.FindMember(req.Store, req["code"]);
            if (member == null)
            {
                return null;
            }
            var name = Store.Text(member, "RealName") is var n && n != "" ? n : Store.Text(member, "MemLoginID");
            return Reply.Page("邀请您加入商城",
                "<p>" + WebUtility.HtmlEncode(name) + " 邀请您下载商城APP，注册时填写推广码 " + WebUtility.HtmlEncode(Store.Text(member, "MemLoginID")) + "，即可为TA助力。</p>");
        }
    }
}
