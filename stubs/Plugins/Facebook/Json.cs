// Stand-in for the Prime31 plugins' Json helper and JsonObject: Json.decodeObject<JsonObject>(object)
// and JsonObject's string indexer, as src/Framework/Social/FacebookProxy.cs uses them on a Graph
// picture reply ({"data":{"url":...}}). It hands on to Newtonsoft's JToken: a string is parsed as
// JSON, any other object is read as one; a JSON object becomes a JsonObject whose nested objects
// are JsonObjects too, arrays become List<object> and values their plain .NET value.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Prime31
{
	public static class Json
	{
		// Returns null for null input or when the JSON is not an object; throws on malformed JSON.
		public static T decodeObject<T>(object json) where T : JsonObject
		{
			if (json == null)
				return null;
			T already = json as T;
			if (already != null)
				return already;

			string text = json as string;
			JToken token = text != null ? JToken.Parse(text) : JToken.FromObject(json);
			return ToValue(token) as T;
		}

		private static object ToValue(JToken token)
		{
			JObject obj = token as JObject;
			if (obj != null)
			{
				Dictionary<string, object> values = new Dictionary<string, object>();
				foreach (JProperty property in obj.Properties())
					values[property.Name] = ToValue(property.Value);
				return new JsonObject(values);
			}

			JArray array = token as JArray;
			if (array != null)
			{
				List<object> items = new List<object>();
				foreach (JToken item in array)
					items.Add(ToValue(item));
				return items;
			}

			JValue value = token as JValue;
			return value != null ? value.Value : null;
		}
	}

	public class JsonObject
	{
		private readonly Dictionary<string, object> _values;

		internal JsonObject(Dictionary<string, object> values)
		{
			_values = values;
		}

		// A missing key gives null.
		public object this[string key]
		{
			get
			{
				object value;
				return _values.TryGetValue(key, out value) ? value : null;
			}
		}
	}
}
