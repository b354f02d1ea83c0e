// Replacement for the JsonFx.Json Unity plug-in: JsonReader/JsonWriter hand on to Newtonsoft.Json (public fields and settable properties, JsonIgnore skipped, exact round-trip).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace JsonFx.Json
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class JsonIgnoreAttribute : Attribute
	{
	}

	public class JsonReader
	{
		public static T Deserialize<T>(string value)
		{
			return JsonConvert.DeserializeObject<T>(value, JsonSettings.Settings);
		}
	}

	public class JsonWriter
	{
		public static string Serialize(object value)
		{
			return JsonConvert.SerializeObject(value, JsonSettings.Settings);
		}
	}

	static class JsonSettings
	{
		internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
		{
			ContractResolver = new Resolver(),
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			DateParseHandling = DateParseHandling.None,
			Converters = { new RoundTripDateConverter(), new ExactFloatConverter(), new StringEnumConverter() },
			Culture = CultureInfo.InvariantCulture,
		};

		class Resolver : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				List<MemberInfo> members = new List<MemberInfo>();
				foreach (FieldInfo f in objectType.GetFields(BindingFlags.Public | BindingFlags.Instance))
					if (!f.IsDefined(typeof(JsonIgnoreAttribute), true) && !f.IsInitOnly)
						members.Add(f);
				foreach (PropertyInfo p in objectType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
					if (!p.IsDefined(typeof(JsonIgnoreAttribute), true) && p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null && p.GetSetMethod() != null)
						members.Add(p);
				return members;
			}
		}

		// A float is read as a double and then narrowed. Its shortest text is written when that comes
		// back as the same float, else the double's text, so every float reads back bit for bit
		// (".0" keeps -0 a float token).
		class ExactFloatConverter : JsonConverter
		{
			public override bool CanRead
			{
				get { return false; }
			}

			public override bool CanConvert(Type objectType)
			{
				return objectType == typeof(float);
			}

			public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer)
			{
				float f = (float)value;
				if (!float.IsFinite(f))
				{
					writer.WriteValue(f);
					return;
				}
				string s = f.ToString("R", CultureInfo.InvariantCulture);
				if (BitConverter.SingleToInt32Bits((float)double.Parse(s, CultureInfo.InvariantCulture)) != BitConverter.SingleToInt32Bits(f))
					s = ((double)f).ToString("R", CultureInfo.InvariantCulture);
				writer.WriteRawValue(s.IndexOfAny(new[] { '.', 'E' }) < 0 ? s + ".0" : s);
			}

			public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				throw new NotSupportedException();
			}
		}

		// DateTime as the round-trip "o" text, read back with its kind, so ticks and kind survive.
		class RoundTripDateConverter : JsonConverter
		{
			public override bool CanConvert(Type objectType)
			{
				return objectType == typeof(DateTime) || objectType == typeof(DateTime?);
			}

			public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer)
			{
				writer.WriteValue(((DateTime)value).ToString("o", CultureInfo.InvariantCulture));
			}

			public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				if (reader.TokenType == JsonToken.Null)
					return objectType == typeof(DateTime) ? (object)default(DateTime) : null;
				if (reader.TokenType == JsonToken.Date)
					return (DateTime)reader.Value;
				return DateTime.Parse((string)reader.Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			}
		}
	}
}
