// Stands in for LitJSON's JsonMapper and JsonWriter: objects are read and written by Newtonsoft.Json (public fields and properties), through the exporters and importers registered here.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LitJson
{
	public delegate void ExporterFunc<T>(T obj, JsonWriter writer);
	public delegate TValue ImporterFunc<TJson, TValue>(TJson input);

	public class JsonWriter
	{
		private readonly StringWriter text;
		internal readonly JsonTextWriter writer;

		public JsonWriter()
		{
			text = new StringWriter();
			writer = new JsonTextWriter(text);
			writer.StringEscapeHandling = StringEscapeHandling.EscapeNonAscii;
		}

		internal JsonWriter(JsonTextWriter writer)
		{
			this.writer = writer;
		}

		public bool PrettyPrint
		{
			get { return writer.Formatting == Formatting.Indented; }
			set
			{
				writer.Formatting = value ? Formatting.Indented : Formatting.None;
				writer.Indentation = 4;
			}
		}

		// Writes characters outside ASCII as they are instead of as \uXXXX.
		public bool NoStringHex
		{
			get { return writer.StringEscapeHandling == StringEscapeHandling.Default; }
			set { writer.StringEscapeHandling = value ? StringEscapeHandling.Default : StringEscapeHandling.EscapeNonAscii; }
		}

		/// <summary>
		/// LitJSON's JsonWriter also has Write overloads for string, int, long and bool, plus the
		/// object and array start and end calls. This writer has only the double overload, which
		/// hands the number to Newtonsoft.
		/// </summary>
		public void Write(double number)
		{
			writer.WriteValue(number);
		}

		public override string ToString()
		{
			writer.Flush();
			return text != null ? text.ToString() : string.Empty;
		}
	}

	public class JsonMapper
	{
		private static readonly Dictionary<Type, Action<object, JsonWriter>> exporters = new Dictionary<Type, Action<object, JsonWriter>>();
		private static readonly Dictionary<Type, Dictionary<Type, Func<object, object>>> importers = new Dictionary<Type, Dictionary<Type, Func<object, object>>>();

		public static void RegisterExporter<T>(ExporterFunc<T> exporter)
		{
			exporters[typeof(T)] = (obj, writer) => exporter((T)obj, writer);
		}

		public static void RegisterImporter<TJson, TValue>(ImporterFunc<TJson, TValue> importer)
		{
			Dictionary<Type, Func<object, object>> byJson;
			if (!importers.TryGetValue(typeof(TValue), out byJson))
			{
				byJson = new Dictionary<Type, Func<object, object>>();
				importers[typeof(TValue)] = byJson;
			}
			byJson[typeof(TJson)] = input => importer((TJson)input);
		}

		public static string ToJson(object obj)
		{
			var writer = new JsonWriter();
			ToJson(obj, writer);
			return writer.ToString();
		}

		public static void ToJson(object obj, JsonWriter writer)
		{
			Serializer().Serialize(writer.writer, obj);
		}

		public static JsonData ToObject(string json)
		{
			return JsonData.FromToken(Parse(json));
		}

		public static T ToObject<T>(string json)
		{
			return Parse(json).ToObject<T>(Serializer());
		}

		private static JToken Parse(string json)
		{
			using (var reader = new JsonTextReader(new StringReader(json)))
			{
				reader.DateParseHandling = DateParseHandling.None;
				reader.FloatParseHandling = FloatParseHandling.Double;
				return JToken.ReadFrom(reader);
			}
		}

		private static JsonSerializer Serializer()
		{
			var serializer = new JsonSerializer();
			serializer.Converters.Add(new Registered());
			return serializer;
		}

		// Hands the types that have an exporter or importer to them.
		private class Registered : JsonConverter
		{
			public override bool CanConvert(Type objectType)
			{
				return exporters.ContainsKey(objectType) || importers.ContainsKey(objectType);
			}

			public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer)
			{
				Action<object, JsonWriter> exporter;
				if (exporters.TryGetValue(value.GetType(), out exporter))
				{
					exporter(value, new JsonWriter((JsonTextWriter)writer));
				}
				else
				{
					JToken.FromObject(value).WriteTo(writer);
				}
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				JToken token = JToken.ReadFrom(reader);
				Dictionary<Type, Func<object, object>> byJson;
				if (importers.TryGetValue(objectType, out byJson))
				{
					object input = Natural(token);
					Func<object, object> importer;
					if (input != null && byJson.TryGetValue(input.GetType(), out importer))
					{
						return importer(input);
					}
				}
				return token.ToObject(objectType);
			}

			// The value as LitJSON reads it: int, long, double, string or bool.
			private static object Natural(JToken token)
			{
				switch (token.Type)
				{
					case JTokenType.Integer:
						long n = Convert.ToInt64(((JValue)token).Value);
						return n >= int.MinValue && n <= int.MaxValue ? (object)(int)n : n;
					case JTokenType.Float:
						return (double)token;
					case JTokenType.String:
						return (string)token;
					case JTokenType.Boolean:
						return (bool)token;
					default:
						return null;
				}
			}
		}
	}
}
