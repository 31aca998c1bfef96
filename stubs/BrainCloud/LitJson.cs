// Stand-in for brainCloud's bundled LitJson: a JSON value read through Newtonsoft.Json; a missing key or a JSON null reads as null.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BrainCloud.LitJson
{
    public class JsonData : IEnumerable
    {
        private readonly JToken _token;

        internal JsonData(JToken token)
        {
            _token = token;
        }

        internal static JsonData Wrap(JToken token) => token == null || token.Type == JTokenType.Null ? null : new JsonData(token);

        public JsonData this[string key] => Wrap((_token as JObject)?[key]);

        public ICollection<string> Keys => _token is JObject o ? o.Properties().Select(p => p.Name).ToList() : new List<string>();

        public bool IsInt => _token.Type == JTokenType.Integer && (long)_token >= int.MinValue && (long)_token <= int.MaxValue;

        public bool IsLong => _token.Type == JTokenType.Integer && !IsInt;

        public static explicit operator int(JsonData data) => (int)data._token;

        public static explicit operator long(JsonData data) => (long)data._token;

        public static explicit operator string(JsonData data) => (string)data?._token;

        public override string ToString() => _token.ToString();

        // An array gives its items, an object its values.
        public IEnumerator GetEnumerator() => (_token is JObject o ? o.PropertyValues() : _token.Children()).Select(Wrap).GetEnumerator();
    }

    public static class JsonMapper
    {
        public static JsonData ToObject(string json) => JsonData.Wrap(JToken.Parse(json));
    }
}
