/*
 * Wraps LitJson's mapper behind a class of the same name. Its static constructor registers
 * conversions so that floats are written as doubles, JSON doubles can fill float fields, and JSON
 * ints can fill long fields. Every other method forwards to LitJson, and the object overloads
 * convert between shapes by serializing to a JSON string and parsing it back.
 */
using LitJson;
using System;
using UnityEngine;

public class JsonMapper
{


	static JsonMapper(){
	 
		 LitJson.JsonMapper.RegisterExporter<float>((float obj, JsonWriter writer) => {
			writer.Write(System.Convert.ToDouble(obj));
		});


		 LitJson.JsonMapper.RegisterImporter<double, float>(input =>          {
			return System.Convert.ToSingle(input);
		});
		 LitJson.JsonMapper.RegisterImporter<int, long>(input =>          {
			return System.Convert.ToInt64(input);
		});

	}


	public static T ToObject<T>(String json)
	{
		return LitJson.JsonMapper.ToObject<T>( json );
	}

	public static T ToObject_<T>( string json)
	{
		return ToObject<T>(json);
	}

	public static LitJson.JsonData ToObject(object obj)
	{
		// Converts an arbitrary object into a JsonData tree by way of a JSON string, so the result
		// holds only what the exporter writes.
		return LitJson.JsonMapper.ToObject(JsonMapper.ToJson(obj) );
	}

	public static T ToObject<T>(object obj)
	{
		return LitJson.JsonMapper.ToObject<T>(JsonMapper.ToJson(obj));
	}

	public static String ToJson(object obj)
	{
		return LitJson.JsonMapper.ToJson( obj );
	}

	public static String ToJsonPretty(object obj)
	{
		JsonWriter writer = new JsonWriter();
		writer.NoStringHex = true;
		writer.PrettyPrint = true;
		LitJson.JsonMapper.ToJson(obj, writer);
		return writer.ToString();
	}

	public static LitJson.JsonData ToObject(String json){
		return LitJson.JsonMapper.ToObject(json);
	}

	public static bool Verify<T>(string json, T t) where T : class
	{
		return true;

	}

}
