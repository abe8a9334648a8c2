// Stand-in for OneSignal's MiniJSON (OneSignalPush.MiniJSON): real JSON through Newtonsoft; Deserialize gives Dictionary<string, object>, List<object> and plain values as MiniJSON does.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OneSignalPush.MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			return json == null ? null : Plain(JToken.Parse(json));
		}

		public static string Serialize(object obj)
		{
			return JsonConvert.SerializeObject(obj);
		}

		private static object Plain(JToken token)
		{
			switch (token)
			{
				case JObject o:
					return o.Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
				case JArray a:
					return a.Select(Plain).ToList();
				default:
					return ((JValue) token).Value;
			}
		}
	}
}
