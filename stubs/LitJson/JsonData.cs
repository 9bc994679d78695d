// Stands in for LitJSON's JsonData (this fork adds IsNatural/IsReal): a JSON value read by Newtonsoft.Json, with LitJSON's typed checks and casts.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace LitJson
{
	internal enum JsonType
	{
		None,
		Object,
		Array,
		String,
		Int,
		Long,
		Double,
		Boolean
	}

	public class JsonData
	{
		private JsonType type;
		private object value;
		private Dictionary<string, JsonData> objectValue;
		private List<JsonData> arrayValue;

		public bool IsArray { get { return type == JsonType.Array; } }
		public bool IsBoolean { get { return type == JsonType.Boolean; } }
		public bool IsObject { get { return type == JsonType.Object; } }
		public bool IsString { get { return type == JsonType.String; } }
		// Whole numbers (int or long) and fractional ones (double).
		public bool IsNatural { get { return type == JsonType.Int || type == JsonType.Long; } }
		public bool IsReal { get { return type == JsonType.Double; } }

		public ICollection<string> Keys
		{
			get { return AsObject().Keys; }
		}

		public int Count
		{
			get
			{
				if (type == JsonType.Array)
				{
					return arrayValue.Count;
				}
				return AsObject().Count;
			}
		}

		public JsonData this[string prop_name]
		{
			get { return AsObject()[prop_name]; }
			set
			{
				AsObject()[prop_name] = value;
			}
		}

		public static explicit operator bool(JsonData data)
		{
			if (data.type != JsonType.Boolean)
			{
				throw new InvalidCastException("Instance of JsonData doesn't hold a boolean");
			}
			return (bool)data.value;
		}

		public static explicit operator double(JsonData data)
		{
			if (data.type != JsonType.Double)
			{
				throw new InvalidCastException("Instance of JsonData doesn't hold a double");
			}
			return (double)data.value;
		}

		public static explicit operator int(JsonData data)
		{
			// Long values get past this check too, unlike LitJSON's cast, which accepts only Int.
			// FromToken stores only values outside the int range as Long, so casting one (for
			// example 3000000000) makes Convert.ToInt32 throw OverflowException rather than
			// InvalidCastException.
			if (data.type != JsonType.Int && data.type != JsonType.Long)
			{
				throw new InvalidCastException("Instance of JsonData doesn't hold an int");
			}
			return Convert.ToInt32(data.value);
		}

		public static explicit operator string(JsonData data)
		{
			if (data.type != JsonType.String)
			{
				throw new InvalidCastException("Instance of JsonData doesn't hold a string");
			}
			return (string)data.value;
		}

		private Dictionary<string, JsonData> AsObject()
		{
			if (type == JsonType.None)
			{
				type = JsonType.Object;
				objectValue = new Dictionary<string, JsonData>();
			}
			if (type != JsonType.Object)
			{
				throw new InvalidOperationException("Instance of JsonData is not a dictionary");
			}
			return objectValue;
		}

		internal static JsonData FromToken(JToken token)
		{
			var data = new JsonData();
			switch (token.Type)
			{
				case JTokenType.Object:
					data.AsObject();
					foreach (var prop in ((JObject)token).Properties())
					{
						data[prop.Name] = FromToken(prop.Value);
					}
					break;
				case JTokenType.Array:
					data.type = JsonType.Array;
					data.arrayValue = new List<JsonData>();
					foreach (var item in (JArray)token)
					{
						data.arrayValue.Add(FromToken(item));
					}
					break;
				case JTokenType.String:
					data.type = JsonType.String;
					data.value = (string)token;
					break;
				case JTokenType.Integer:
					object n = ((JValue)token).Value;
					if (n is long && (long)n >= int.MinValue && (long)n <= int.MaxValue)
					{
						data.type = JsonType.Int;
						data.value = (int)(long)n;
					}
					else
					{
						data.type = JsonType.Long;
						data.value = Convert.ToInt64(n);
					}
					break;
				case JTokenType.Float:
					data.type = JsonType.Double;
					data.value = (double)token;
					break;
				case JTokenType.Boolean:
					data.type = JsonType.Boolean;
					data.value = (bool)token;
					break;
				default:
					// JSON null
					return null;
			}
			return data;
		}
	}
}
