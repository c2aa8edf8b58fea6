// Stand-in for the servers the mall app talks to, all under one base address B:
//   B/api/     the mall's web API (the app's Common.appDomain)
//   B/wfx/     the shop's H5 web pages (Common.wfxDomain)
//   B/pay/     the payment web pages and the uploaded images, ImgUpload/... (Common.appPay)
//   B/weixin/  WeChat web sign-in (in place of the WeChat API host)
//   B/wxpay/   WeChat Pay (in place of the WeChat Pay API host)
//   B/kdniao/  the courier-tracking API that KdApiSearch calls
// A small working replacement, not the shop's real server: in-memory data seeded from Data/*.json (one file an
// area), real logic on that data (accounts, SMS codes, carts, ...), replies computed from the data and the request.
// Each area of the API is one static class in Areas/ with a Map(Routes) method, registered in MapAreas below.
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MallServer
{
    /// <summary>A started server: its base address (ends in "/"), its data, and Stop.</summary>
    public sealed class RunningServer : IDisposable
    {
        private readonly WebApplication app;

        internal RunningServer(WebApplication app, Store store, string baseAddress)
        {
            this.app = app;
            Store = store;
            BaseAddress = baseAddress;
        }

        /// <summary>The actual base address B, e.g. "http://127.0.0.1:43567/".</summary>
        public string BaseAddress { get; }

        /// <summary>The server's data; lock Store.Sync around any use from outside a request.</summary>
        public Store Store { get; }

        public void Stop()
        {
            app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)app).Dispose();
        }

        public void Dispose() => Stop();
    }

    public static class Server
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";

        /// <summary>The area registrations, one line an area, in alphabetical order.</summary>
        private static void MapAreas(Routes r)
        {
            Areas.Account.Map(r);
            Areas.Cart.Map(r);
            Areas.Catalogue.Map(r);
            Areas.Home.Map(r);
            Areas.Images.Map(r);
            Areas.Orders.Map(r);
            Areas.Personal.Map(r);
            Areas.Shop.Map(r);
            Areas.WxPay.Map(r);
        }

        /// <summary>
        /// Starts a server with fresh data from the seed files on url (e.g. "http://127.0.0.1:0" for a free port)
        /// and returns once it listens.
        /// </summary>
        public static RunningServer Start(string url)
        {
            var store = Store.Load();
            var app = Build(Array.Empty<string>(), url, store, quiet: true);
            app.StartAsync().GetAwaiter().GetResult();
            return new RunningServer(app, store, app.Urls.First().TrimEnd('/') + "/");
        }

        /// <summary>Runs until stopped (Ctrl+C); "--urls URL" picks the address, DefaultUrl otherwise.</summary>
        public static void Run(string[] args)
        {
            var app = Build(args, null, Store.Load(), quiet: false);
            app.Lifetime.ApplicationStarted.Register(() =>
                Console.WriteLine("MallServer listening on " + string.Join(", ", app.Urls)));
            app.Run();
        }

        private static WebApplication Build(string[] args, string url, Store store, bool quiet)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ContentRootPath = AppContext.BaseDirectory,
            });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            if (quiet)
            {
                builder.Services.Configure<ConsoleLifetimeOptions>(o => o.SuppressStatusMessages = true);
            }
            if (url != null)
            {
                builder.WebHost.UseUrls(url);
            }
            else if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                builder.WebHost.UseUrls(DefaultUrl);
            }

            var app = builder.Build();
            app.UseRouting();
            app.Use(async (ctx, next) =>
            {
                await next();
                if (ctx.GetEndpoint() == null && ctx.Response.StatusCode == 404)
                {
                    Console.WriteLine("MallServer: no route for " + ctx.Request.Method + " " + ctx.Request.Path + ctx.Request.QueryString);
                }
            });
            MapAreas(new Routes(app, store));
            return app;
        }
    }

    /// <summary>The routing helper the areas map their endpoints with.</summary>
    public sealed class Routes
    {
        private static readonly string[] Methods = { "GET", "HEAD", "POST" };
        private readonly IEndpointRouteBuilder endpoints;

        public Routes(IEndpointRouteBuilder endpoints, Store store)
        {
            this.endpoints = endpoints;
            Store = store;
        }

        public Store Store { get; }

        /// <summary>
        /// Maps GET, HEAD and POST of an ASP.NET route template under B, e.g. "api/account/{id}" or
        /// "pay/ImgUpload/{**path}". Matching is case-insensitive and a trailing slash is tolerated; literal
        /// segments win over parameters. The handler runs under the store lock; what it returns is the reply:
        /// a string is sent as text, an IResult (Reply.Page, Reply.Png, ...) as it is, anything else as JSON in
        /// which every string that starts with "~/" is rewritten to the base address B (so seed data can hold
        /// "~/pay/ImgUpload/x.jpg").
        /// </summary>
        public void Map(string pattern, Func<Req, object> handler)
        {
            endpoints.MapMethods(pattern, Methods, async ctx =>
            {
                var req = await Req.ReadAsync(ctx, Store);
                object result;
                lock (Store.Sync)
                {
                    result = handler(req);
                }
                await Reply.WriteAsync(ctx, req, result);
            });
        }
    }

    /// <summary>
    /// One request: route values, query, and the body, read as JSON (when it looks like JSON) or as a form
    /// (k=v&amp;k2=v2, tolerating unencoded values).
    /// </summary>
    public sealed class Req
    {
        private readonly Dictionary<string, string> form = new(StringComparer.OrdinalIgnoreCase);

        private Req(HttpContext http, Store store)
        {
            Http = http;
            Store = store;
            Base = http.Request.Scheme + "://" + http.Request.Host + "/";
        }

        public HttpContext Http { get; }
        public Store Store { get; }

        /// <summary>The base address B as the client used it, ends in "/".</summary>
        public string Base { get; }

        /// <summary>The raw body text ("" when none).</summary>
        public string Body { get; private set; } = "";

        /// <summary>The body parsed as JSON, or null.</summary>
        public JToken Json { get; private set; }

        /// <summary>
        /// A parameter by name, case-insensitive: route value, then query, then form field, then top-level JSON
        /// property. Null when absent.
        /// </summary>
        public string this[string name]
        {
            get
            {
                if (Http.Request.RouteValues.TryGetValue(name, out var rv) && rv != null)
                {
                    return rv.ToString();
                }
                if (Http.Request.Query.TryGetValue(name, out var q))
                {
                    return q.ToString();
                }
                if (form.TryGetValue(name, out var f))
                {
                    return f;
                }
                if (Json is JObject jo && jo.GetValue(name, StringComparison.OrdinalIgnoreCase) is JToken t && t.Type != JTokenType.Null)
                {
                    return t.Type == JTokenType.String ? (string)t : t.ToString(Formatting.None);
                }
                return null;
            }
        }

        public int Int(string name, int fallback) => int.TryParse(this[name], out var v) ? v : fallback;

        public bool Bool(string name, bool fallback) => bool.TryParse(this[name], out var v) ? v : fallback;

        internal static async Task<Req> ReadAsync(HttpContext ctx, Store store)
        {
            var req = new Req(ctx, store);
            using (var reader = new StreamReader(ctx.Request.Body, Encoding.UTF8))
            {
                req.Body = await reader.ReadToEndAsync();
            }
            var body = req.Body.Trim();
            if (body.StartsWith("{") || body.StartsWith("["))
            {
                try
                {
                    req.Json = JToken.Parse(body);
                }
                catch (JsonException)
                {
                    req.Json = null;
                }
            }
            if (req.Json == null && body.Length > 0)
            {
                foreach (var pair in body.Split('&'))
                {
                    var eq = pair.IndexOf('=');
                    var key = Decode(eq < 0 ? pair : pair.Substring(0, eq));
                    if (key.Length > 0)
                    {
                        req.form[key] = eq < 0 ? "" : Decode(pair.Substring(eq + 1));
                    }
                }
            }
            return req;
        }

        private static string Decode(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));
    }

    /// <summary>Reply kinds besides JSON and text, and the writer.</summary>
    public static class Reply
    {
        private static readonly JsonSerializer Serializer = JsonSerializer.CreateDefault();

        private static IResult Html(string html) => Results.Content(html, "text/html; charset=utf-8");

        /// <summary>A web page: the title (encoded here) as its title and heading, then body (HTML).</summary>
        public static IResult Page(string title, string body) => Html(
            "<html><head><meta charset=\"utf-8\"><title>" + System.Net.WebUtility.HtmlEncode(title) + "</title></head><body><h3>"
            + System.Net.WebUtility.HtmlEncode(title) + "</h3>" + body + "</body></html>");

        public static IResult Png(byte[] png) => Results.Bytes(png, "image/png");

        internal static async Task WriteAsync(HttpContext ctx, Req req, object result)
        {
            switch (result)
            {
                case null:
                    ctx.Response.StatusCode = 404;
                    return;
                case IResult r:
                    await r.ExecuteAsync(ctx);
                    return;
                case string s:
                    await Results.Text(s, "text/plain; charset=utf-8").ExecuteAsync(ctx);
                    return;
            }
            var token = result is JToken jt ? jt.DeepClone() : JToken.FromObject(result, Serializer);
            Rebase(token, req.Base);
            await Results.Text(token.ToString(Formatting.None), "application/json; charset=utf-8").ExecuteAsync(ctx);
        }

        private static void Rebase(JToken token, string baseAddress)
        {
            var all = token is JContainer c ? c.DescendantsAndSelf() : new[] { token };
            foreach (var v in all.OfType<JValue>())
            {
                if (v.Type == JTokenType.String && ((string)v.Value).StartsWith("~/"))
                {
                    v.Value = baseAddress + ((string)v.Value).Substring(2);
                }
            }
        }
    }
}
