/*
 * Replacement of MiniJSON as the Facebook SDK ships it: objects become Dictionary<string, object>,
 * arrays List<object>, whole numbers long and others double. It hands on to Newtonsoft.Json.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook.MiniJSON
{
	public static class Json
	{
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

		public static object Deserialize(string json)
		{
			try { return Convert(JsonConvert.DeserializeObject<JToken>(json, settings)); }
			catch (JsonException) { return null; }
		}

		public static string Serialize(object obj) => JsonConvert.SerializeObject(obj);

		static object Convert(JToken token)
		{
			switch (token) {
				case JObject o:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JProperty p in o.Properties()) dict[p.Name] = Convert(p.Value);
					return dict;
				case JArray a:
					List<object> list = new List<object>();
					foreach (JToken item in a) list.Add(Convert(item));
					return list;
				case JValue v:
					return v.Type == JTokenType.Integer ? System.Convert.ToInt64(v.Value) : v.Value;
				default:
					return null;
			}
		}
	}
}
