// Replacement for the SimpleJSON Unity plug-in: JSON.Parse and JSONNode read a Newtonsoft.Json JToken; a missing key or index gives an empty node.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
	public static class JSON
	{
		public static JSONNode Parse(string aJSON)
		{
			JsonTextReader reader = new JsonTextReader(new StringReader(aJSON)) { DateParseHandling = DateParseHandling.None };
			return new JSONNode(JToken.ReadFrom(reader));
		}
	}

	public class JSONNode
	{
		readonly JToken _token;

		internal JSONNode(JToken token)
		{
			_token = token;
		}

		public virtual JSONNode this[string aKey]
		{
			get { return new JSONNode(_token is JObject ? _token[aKey] : null); }
		}

		public virtual JSONNode this[int aIndex]
		{
			get
			{
				JArray array = _token as JArray;
				return new JSONNode(array != null && aIndex >= 0 && aIndex < array.Count ? array[aIndex] : null);
			}
		}

		public virtual string Value
		{
			get
			{
				JValue v = _token as JValue;
				if (v == null || v.Value == null)
					return "";
				if (v.Type == JTokenType.Boolean)
					return (bool)v.Value ? "true" : "false";
				// A number comes back reformatted from its parsed value, so 1.0 reads as "1" and
				// 1e3 as "1000", while SimpleJSON itself keeps a number's digits as written.
				return System.Convert.ToString(v.Value, CultureInfo.InvariantCulture);
			}
		}

		public virtual bool AsBool
		{
			get
			{
				bool b;
				if (bool.TryParse(Value, out b))
					return b;
				return !string.IsNullOrEmpty(Value);
			}
		}

		public virtual int Count
		{
			get { return _token is JContainer ? ((JContainer)_token).Count : 0; }
		}

		public virtual IEnumerable<JSONNode> Childs
		{
			get
			{
				if (_token is JObject)
				{
					foreach (JProperty p in ((JObject)_token).Properties())
						yield return new JSONNode(p.Value);
				}
				else if (_token is JArray)
				{
					foreach (JToken t in (JArray)_token)
						yield return new JSONNode(t);
				}
			}
		}
	}
}
