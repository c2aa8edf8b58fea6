// The mall server stand-in's in-memory data (see Server.cs): loaded fresh from the seed files Data/*.json.
// Each seed file is a JSON object; every property whose value is an array of objects is a table (rows are
// JObjects; files that name the same table add to it), any other property goes into Values.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MallServer
{
    public sealed class Store
    {
        private readonly Dictionary<string, List<JObject>> tables = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>Held around every request's handler; hold it too when reading or changing data from outside.</summary>
        public object Sync { get; } = new object();

        /// <summary>The non-table properties of all seed files.</summary>
        public JObject Values { get; } = new JObject();

        /// <summary>Where the seed files are: Data/ beside this assembly.</summary>
        public static string SeedDirectory =>
            Path.Combine(Path.GetDirectoryName(typeof(Store).Assembly.Location) ?? AppContext.BaseDirectory, "Data");

        public static Store Load()
        {
            var store = new Store();
            foreach (var file in Directory.GetFiles(SeedDirectory, "*.json").OrderBy(f => f, StringComparer.Ordinal))
            {
                using var reader = new JsonTextReader(new StreamReader(file)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal };
                foreach (var prop in JObject.Load(reader).Properties())
                {
                    if (prop.Value is JArray rows)
                    {
                        store.Table(prop.Name).AddRange(rows.OfType<JObject>());
                    }
                    else
                    {
                        store.Values[prop.Name] = prop.Value;
                    }
                }
            }
            return store;
        }

        /// <summary>The table by name (case-insensitive), created empty when no seed file has it.</summary>
        public List<JObject> Table(string name)
        {
            if (!tables.TryGetValue(name, out var rows))
            {
                rows = new List<JObject>();
                tables[name] = rows;
            }
            return rows;
        }

        /// <summary>The rows of a table whose field, as text, equals value (ordinal).</summary>
        public IEnumerable<JObject> Where(string table, string field, string value) =>
            Table(table).Where(r => Text(r, field) == value);

        /// <summary>The first such row, or null.</summary>
        public JObject Find(string table, string field, string value) => Where(table, field, value).FirstOrDefault();

        /// <summary>A field of a row as text: "" when absent or null.</summary>
        public static string Text(JObject row, string field)
        {
            var t = row?.GetValue(field, StringComparison.OrdinalIgnoreCase);
            return t == null || t.Type == JTokenType.Null ? "" : t.Type == JTokenType.String ? (string)t : t.ToString(Formatting.None);
        }

        /// <summary>A field of a row as a date, read in the invariant culture (FormatException when it is none).</summary>
        public static DateTime Date(JObject row, string field) =>
            DateTime.Parse(Text(row, field), System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>The local time now as the rows keep it, e.g. "2025-06-08T09:13:00".</summary>
        public static string Now() => DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");

        /// <summary>
        /// "Sends" a new 6-digit SMS code to a mobile: logs "SMS to &lt;mobile&gt;: &lt;code&gt;" on the console and keeps
        /// it in table "sms" (Mobile, Code, Sent) for CheckSms.
        /// </summary>
        public string SendSms(string mobile)
        {
            var code = Random.Shared.Next(0, 1000000).ToString("D6");
            Table("sms").Add(new JObject { ["Mobile"] = mobile, ["Code"] = code, ["Sent"] = DateTime.UtcNow.ToString("o") });
            Console.WriteLine("SMS to " + mobile + ": " + code);
            return code;
        }

        /// <summary>Whether code is the last code sent to mobile and was sent less than 10 minutes ago.</summary>
        public bool CheckSms(string mobile, string code)
        {
            var last = Table("sms").LastOrDefault(r => Text(r, "Mobile") == mobile);
            return last != null && !string.IsNullOrEmpty(code) && Text(last, "Code") == code
                && DateTime.UtcNow - DateTime.Parse(Text(last, "Sent"), null, System.Globalization.DateTimeStyles.RoundtripKind) < TimeSpan.FromMinutes(10);
        }
    }
}
