// Stand-in for org.json (JSONObject, JSONException) as the Android bindings expose it.
using Newtonsoft.Json.Linq;

namespace Org.Json
{
    public class JSONException : Java.Lang.Exception
    {
        public JSONException(string message) : base(message) { }
    }

    public class JSONObject : Java.Lang.Object
    {
        readonly JObject data;

        public JSONObject() { data = new JObject(); }

        public string GetString(string name)
        {
            JToken value = data[name];
            if (value == null) throw new JSONException("No value for " + name);
            return value.ToString();
        }

        /// <summary>
        /// Put stores a null value here, where org.json's put removes the name instead.
        /// </summary>
        public JSONObject Put(string name, string value)
        {
            data[name] = value;
            return this;
        }

        public override string ToString() => data.ToString(Newtonsoft.Json.Formatting.None);
    }
}
