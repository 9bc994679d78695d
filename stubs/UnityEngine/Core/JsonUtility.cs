// Stand-in for UnityEngine.JsonUtility (Unity's field rules: public or [SerializeField] fields of [Serializable] types).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public static class JsonUtility
	{
		const int MaxDepth = 10;
		const BindingFlags Flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		static readonly Dictionary<Type, List<FieldInfo>> s_Fields = new Dictionary<Type, List<FieldInfo>>();

		public static string ToJson(object obj) { return ToJson(obj, false); }

		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			StringBuilder sb = new StringBuilder();
			WriteObject(sb, obj, obj.GetType(), prettyPrint, 0);
			return sb.ToString();
		}

		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json) || type == null) return null;
			if (typeof(Object).IsAssignableFrom(type))
				throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			object target = Create(type);
			using (JsonDocument doc = Parse(json))
				ReadInto(doc.RootElement, target, type);
			return target;
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (objectToOverwrite == null) throw new ArgumentNullException("objectToOverwrite");
			if (string.IsNullOrEmpty(json)) return;
			using (JsonDocument doc = Parse(json))
				ReadInto(doc.RootElement, objectToOverwrite, objectToOverwrite.GetType());
		}

		static JsonDocument Parse(string json)
		{
			JsonDocument doc;
			try
			{
				doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
			}
			catch (JsonException e)
			{
				throw new ArgumentException("JSON parse error: " + e.Message);
			}
			if (doc.RootElement.ValueKind != JsonValueKind.Object)
			{
				doc.Dispose();
				throw new ArgumentException("JSON must represent an object type.");
			}
			return doc;
		}

		static object Create(Type type)
		{
			if (type.IsValueType) return Activator.CreateInstance(type);
			ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
		}

		// --- which fields ---

		static List<FieldInfo> Fields(Type type)
		{
			List<FieldInfo> list;
			if (s_Fields.TryGetValue(type, out list)) return list;
			list = new List<FieldInfo>();
			List<Type> chain = new List<Type>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				if (typeof(Object).IsAssignableFrom(t) && t.Assembly == typeof(Object).Assembly) continue;
				chain.Insert(0, t);
			}
			foreach (Type t in chain)
			{
				foreach (FieldInfo f in t.GetFields(Flags))
				{
					if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
					if (!Supported(f.FieldType, false)) continue;
					list.Add(f);
				}
			}
			s_Fields[type] = list;
			return list;
		}

		static bool Supported(Type t, bool inCollection)
		{
			if (t.IsPrimitive) return t != typeof(IntPtr) && t != typeof(UIntPtr);
			if (t == typeof(string) || t.IsEnum) return true;
			if (t.IsArray) return !inCollection && t.GetArrayRank() == 1 && Supported(t.GetElementType(), true);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return !inCollection && Supported(t.GetGenericArguments()[0], true);
			return IsSerializableClass(t);
		}

		static bool IsSerializableClass(Type t)
		{
			// Fields holding a UnityEngine.Object are left out, so ToJson omits them and FromJson
			// never sets them, unlike Unity's JsonUtility, which writes such a reference as its
			// instance ID.
			if (t.IsGenericType || t.IsAbstract || t.IsInterface || t.IsPointer || typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
			if (t.Assembly == typeof(object).Assembly) return false;
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		// --- writing ---

		static void WriteObject(StringBuilder sb, object obj, Type type, bool pretty, int depth)
		{
			sb.Append('{');
			bool first = true;
			foreach (FieldInfo f in Fields(type))
			{
				if (!first) sb.Append(',');
				first = false;
				NewLine(sb, pretty, depth + 1);
				WriteString(sb, f.Name);
				sb.Append(pretty ? ": " : ":");
				WriteValue(sb, f.GetValue(obj), f.FieldType, pretty, depth + 1);
			}
			if (!first) NewLine(sb, pretty, depth);
			sb.Append('}');
		}

		static void NewLine(StringBuilder sb, bool pretty, int depth)
		{
			if (!pretty) return;
			sb.Append('\n');
			sb.Append(' ', depth * 4);
		}

		static void WriteValue(StringBuilder sb, object v, Type t, bool pretty, int depth)
		{
			if (t == typeof(string)) { WriteString(sb, (string)v ?? ""); return; }
			if (t == typeof(bool)) { sb.Append((bool)v ? "true" : "false"); return; }
			if (t == typeof(float)) { WriteReal(sb, ((float)v).ToString("R", CultureInfo.InvariantCulture)); return; }
			if (t == typeof(double)) { WriteReal(sb, ((double)v).ToString("R", CultureInfo.InvariantCulture)); return; }
			if (t == typeof(char)) { sb.Append(((int)(char)v).ToString(CultureInfo.InvariantCulture)); return; }
			if (t.IsEnum) { sb.Append(Convert.ToInt64(v, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)); return; }
			if (t.IsPrimitive) { sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture)); return; }
			if (t.IsArray || t.IsGenericType)
			{
				Type elem = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				sb.Append('[');
				bool first = true;
				if (v != null)
				{
					foreach (object e in (IEnumerable)v)
					{
						if (!first) sb.Append(',');
						first = false;
						NewLine(sb, pretty, depth + 1);
						WriteValue(sb, e, elem, pretty, depth + 1);
					}
				}
				if (!first) NewLine(sb, pretty, depth);
				sb.Append(']');
				return;
			}
			if (depth > MaxDepth) { sb.Append("{}"); return; }
			WriteObject(sb, v ?? Create(t), t, pretty, depth);
		}

		static void WriteReal(StringBuilder sb, string s)
		{
			sb.Append(s);
			if (s.IndexOfAny(new[] { '.', 'E', 'e', 'N', 'n', 'I', 'i' }) < 0) sb.Append(".0");
		}

		static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					default:
						if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
						else sb.Append(c);
						break;
				}
			}
			sb.Append('"');
		}

		// --- reading ---

		static void ReadInto(JsonElement e, object target, Type type)
		{
			if (e.ValueKind != JsonValueKind.Object) return;
			foreach (FieldInfo f in Fields(type))
			{
				JsonElement v;
				if (!e.TryGetProperty(f.Name, out v)) continue;
				f.SetValue(target, ReadValue(v, f.FieldType, f.GetValue(target)));
			}
		}

		static object ReadValue(JsonElement v, Type t, object existing)
		{
			JsonValueKind k = v.ValueKind;
			if (t == typeof(string))
			{
				if (k == JsonValueKind.String) return v.GetString();
				if (k == JsonValueKind.Null) return existing;
				return v.GetRawText();
			}
			if (t == typeof(bool))
			{
				if (k == JsonValueKind.True) return true;
				if (k == JsonValueKind.False) return false;
				if (k == JsonValueKind.Number) return v.GetDouble() != 0;
				return existing;
			}
			if (t.IsEnum || t.IsPrimitive)
			{
				double d;
				if (k == JsonValueKind.Number) d = v.GetDouble();
				else if (k != JsonValueKind.String || !double.TryParse(v.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return existing;
				if (t == typeof(float)) return (float)d;
				if (t == typeof(double)) return k == JsonValueKind.Number ? v.GetDouble() : d;
				long l;
				if (k != JsonValueKind.Number || !v.TryGetInt64(out l)) l = (long)d;
				if (t.IsEnum) return Enum.ToObject(t, l);
				if (t == typeof(ulong))
				{
					ulong ul;
					return k == JsonValueKind.Number && v.TryGetUInt64(out ul) ? ul : unchecked((ulong)l);
				}
				if (t == typeof(char)) return unchecked((char)l);
				return Convert.ChangeType(unchecked(t == typeof(int) ? (object)(int)l : t == typeof(uint) ? (object)(uint)l : t == typeof(short) ? (object)(short)l :
					t == typeof(ushort) ? (object)(ushort)l : t == typeof(byte) ? (object)(byte)l : t == typeof(sbyte) ? (object)(sbyte)l : (object)l), t, CultureInfo.InvariantCulture);
			}
			if (t.IsArray || t.IsGenericType)
			{
				Type elem = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				int n = k == JsonValueKind.Array ? v.GetArrayLength() : 0;
				if (k != JsonValueKind.Array && k != JsonValueKind.Null) return existing;
				IList list = t.IsArray ? (IList)Array.CreateInstance(elem, n) : (IList)Activator.CreateInstance(t);
				int i = 0;
				if (n > 0)
				{
					foreach (JsonElement item in v.EnumerateArray())
					{
						object value = ReadValue(item, elem, DefaultOf(elem));
						if (t.IsArray) list[i++] = value;
						else list.Add(value);
					}
				}
				return list;
			}
			object obj = existing ?? Create(t);
			if (k == JsonValueKind.Object) ReadInto(v, obj, t);
			return obj;
		}

		static object DefaultOf(Type t)
		{
			if (t == typeof(string)) return "";
			if (t.IsValueType) return Activator.CreateInstance(t);
			return null;
		}
	}
}
