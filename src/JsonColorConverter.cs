/*
 * Writes a Unity Color as a JSON array of r, g, b and a, and reads such an array back; a JSON null
 * reads as black. For example, opaque red becomes the numbers 1, 0, 0, 1.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

public class JsonColorConverter : JsonConverter
{
	public JsonColorConverter ()
	{
	}

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		Color color = (Color)value;

		writer.WriteStartArray ();
		writer.WriteValue(color.r);
		writer.WriteValue(color.g);
		writer.WriteValue(color.b);
		writer.WriteValue(color.a);
		writer.WriteEndArray ();
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
	{
		if (reader.TokenType == JsonToken.Null) {
			return Color.black;
		}

		JArray json = JArray.Load(reader);

		// The array needs at least four elements in r, g, b, a order; any further elements are
		// ignored.
		float r = float.Parse (json[0].ToString());
		float g = float.Parse (json[1].ToString());
		float b = float.Parse (json[2].ToString());
		float a = float.Parse (json[3].ToString());
		return new Color(r, g, b, a);
	}

	public override bool CanConvert(Type objectType)
	{
		return objectType == typeof(Color);
	}
}
