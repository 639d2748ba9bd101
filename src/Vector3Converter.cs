using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

/// <summary>
/// Writes a Vector3 as a JSON object {"x", "y", "z"} and reads it back; Json.NET cannot map
/// Vector3 itself, whose derived properties refer back to Vector3.
/// </summary>
public class Vector3Converter : JsonConverter
{
	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		Vector3 vector = (Vector3)value;

		writer.WriteStartObject();
		writer.WritePropertyName("x");
		writer.WriteValue(vector.x);
		writer.WritePropertyName("y");
		writer.WriteValue(vector.y);
		writer.WritePropertyName("z");
		writer.WriteValue(vector.z);
		writer.WriteEndObject();
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
	{
		if (reader.TokenType == JsonToken.Null) {
			return Vector3.zero;
		}

		JObject json = JObject.Load(reader);
		return new Vector3((float)json["x"], (float)json["y"], (float)json["z"]);
	}

	public override bool CanConvert(Type objectType)
	{
		return objectType == typeof(Vector3);
	}
}
