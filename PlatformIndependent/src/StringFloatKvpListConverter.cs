/*
 * Writes a StringFloatKvpList as one JSON object whose property names number the keys from 1.
 * Reading is not implemented: it logs an error and returns null.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;

public class StringFloatKvpListConverter : JsonConverter
{
	public StringFloatKvpListConverter() { }

	public override bool CanConvert(Type objectType)
	{
		return objectType == typeof(StringFloatKvpList);
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
	{
		Debug.LogError("StringFloatKeyValuePairListConverter.ReadJson NYI");

		return null;
	}

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		StringFloatKvpList keyvalPairs = value as StringFloatKvpList;

		writer.WriteStartObject(); // {

		// Vals needs at least as many entries as Keys. For keys "a","a" with values 1 and 2, the
		// output is {"1 - a":1,"2 - a":2}.
		for (int i = 0; i < keyvalPairs.Keys.Count; i++)
		{
			// Get key
			string key = keyvalPairs.Keys[i];

			// Get value
			float val = keyvalPairs.Vals[i];

			// Format key name - Simplify reading for a Game Designer and allow duplicate names.
			writer.WritePropertyName((i + 1) + " - " + key);

			// Write value
			writer.WriteValue(val);
		}

		writer.WriteEndObject(); // }
	}
}
