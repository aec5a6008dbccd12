/*
 * Lets Json.NET write a GenericObject as a plain JSON object whose properties are the entries of
 * its Fields dictionary. Reading logs an error and yields null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Port;

/// <summary>
/// Converts a GenericObject to/from JSON.
/// </summary>
public class GenericObjectConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(GenericObject);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        UnityEngine.Debug.LogError("GenericObjectConverter.ReadJson NYI");

        return null;
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        var genericObject = value as GenericObject;

        // Passing the same serializer means nested GenericObject values inside Fields are also
        // written through this converter.
        JObject jObject = JObject.FromObject(genericObject.Fields, serializer);
        jObject.WriteTo(writer);
    }

}
