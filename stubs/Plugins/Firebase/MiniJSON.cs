// Stand-in for SimpleFirebaseUnity.MiniJSON: Json.Deserialize gives MiniJSON's shapes (Dictionary<string, object>,
// List<object>, long, double, string, bool, null), handed on to Newtonsoft.Json; null for text that is not JSON.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleFirebaseUnity.MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try
			{
				var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
				return Convert(JToken.ReadFrom(reader));
			}
			catch (JsonException) { return null; }
		}

		static object Convert(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object: return ((JObject)token).Properties().ToDictionary(p => p.Name, p => Convert(p.Value));
				case JTokenType.Array: return token.Select(Convert).ToList();
				case JTokenType.Integer: return token.Value<long>();
				case JTokenType.Float: return token.Value<double>();
				case JTokenType.Null: return null;
				default: return ((JValue)token).Value;
			}
		}
	}
}
