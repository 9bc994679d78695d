/*
 * Reads typed values from LitJson JsonData without throwing. Each key-based getter finds the raw
 * value with GetSafeValue, then hands it to the value-based overload of the same name. That
 * overload checks the JSON type and returns either the converted value or the caller's default. A
 * null document, a missing key and a type mismatch all fall back in the same way.
 */
using LitJson;
using System;
using UnityEngine;

/// <summary>
/// JsonData 拡張クラス
/// JsonMapperクラスによりjsonShapeの取得が不安定なため、
/// 安定しているJsonDataクラスから両者の良い点を取った機能を提供する
/// </summary>
public static class JsonUtils
{
	public static bool ContainsKey(JsonData jsonData, string key)
	{
		// A null document is reported as not having the key, so every getter built on this returns
		// null or the default instead of throwing.
		return (jsonData != null && jsonData.Keys.Contains(key));
	}

	public static JsonData GetSafeValue(JsonData jsonData, string key)
	{
		if (ContainsKey(jsonData, key))
		{
			return jsonData[key];
		}

		return null;
	}

	public static JsonData GetSafeObject(JsonData jsonData, string key)
	{
		JsonData value = GetSafeValue(jsonData, key);
		if (value != null && value.IsObject)
		{
			return value;
		}

		return null;
	}

	public static JsonData GetSafeArray(JsonData jsonData, string key)
	{
		JsonData value = GetSafeValue(jsonData, key);
		if (value != null && value.IsArray)
		{
			return value;
		}

		return null;
	}

	public static string GetSafeString(JsonData jsonData, string key, string defaultValue)
	{
		return GetSafeString(GetSafeValue(jsonData, key), defaultValue);
	}

	public static int GetSafeInt(JsonData jsonData, string key, int defaultValue)
	{
		return GetSafeInt(GetSafeValue(jsonData, key), defaultValue);
	}

	public static float GetSafeFloat(JsonData jsonData, string key, float defaultValue)
	{
		return GetSafeFloat(GetSafeValue(jsonData, key), defaultValue);
	}

	public static bool GetSafeBool(JsonData jsonData, string key, bool defaultValue)
	{
		return GetSafeBool(GetSafeValue(jsonData, key), defaultValue);
	}

	public static string GetSafeString(JsonData value, string defaultValue)
	{
		if (value != null && value.IsString)
		{
			return (string)value;
		}
		return defaultValue;
	}

	public static int GetSafeInt(JsonData value, int defaultValue)
	{
		if (value != null && value.IsNatural)
		{
			// A value that fails the IsNatural test, such as a string or a boolean, yields
			// defaultValue.
			return (int)value;
		}
		return defaultValue;
	}

	public static float GetSafeFloat(JsonData value, float defaultValue)
	{
		if (value != null && value.IsReal)
		{
			// The value is read as a double and narrowed to float, so precision beyond float range
			// is lost.
			return (float)(double)value;
		}
		return defaultValue;
	}

	public static bool GetSafeBool(JsonData value, bool defaultValue)
	{
		if (value != null && value.IsBoolean)
		{
			return (bool)value;
		}
		return defaultValue;
	}

	public static int GetSafeJsonArrayCount(JsonData jsonData)
	{
		// A null or non-array value counts as 0, so a loop bounded by this count runs zero times.
		if (jsonData != null && jsonData.IsArray)
		{
			return jsonData.Count;
		}
		return 0;
	}
}
