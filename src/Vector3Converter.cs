using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

/// <summary>
/// Writes a Vector3 as a JSON array [x, y, z] and reads it back in that order.
/// </summary>
public class Vector3Converter : JsonConverter
{
	public Vector3Converter ()
	{
	}

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		Vector3 vector = (Vector3)value;

		writer.WriteStartArray ();
		writer.WriteValue(vector.x);
		writer.WriteValue(vector.y);
		writer.WriteValue(vector.z);
		writer.WriteEndArray ();
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
	{
		if (reader.TokenType == JsonToken.Null) {
			return Vector3.zero;
		}

		JArray json = JArray.Load(reader);

		float x = json[0].Value<float>();
		float y = json[1].Value<float>();
		float z = json[2].Value<float>();
		return new Vector3(x, y, z);
	}

	public override bool CanConvert(Type objectType)
	{
		return objectType == typeof(Vector3);
	}
}
