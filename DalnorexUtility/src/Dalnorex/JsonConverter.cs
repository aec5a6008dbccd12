/*
 * Static facade that forwards JSON serialization and parsing to whatever IJsonConverter is stored
 * in Converter, and Converter must be assigned before any call. JsonNetJsonConverter is one such
 * implementation, built on Newtonsoft.Json's JsonConvert.
 */
using System;


namespace Dalnorex
{
namespace Utility
{
    public static class JsonConverter
    {
        public static IJsonConverter Converter;


        public static string ToString(object obj)
        {
            return Converter.ToString(obj);
        }

        public static string ToString(object obj, bool format)
        {
            return Converter.ToString(obj, format);
        }

        public static object ToObject(string json, System.Type type)
        {
            return Converter.ToObject(json, type);
        }

        public static object ToObject(string json)
        {
            return Converter.ToObject(json);
        }

        public static T ToObject<T>(string json)
        {
            // Goes through the Type overload and casts the result, so the implementation's own
            // generic method is not used here.
            return (T)Converter.ToObject(json, typeof(T));
        }
    }

    public class JsonNetJsonConverter : IJsonConverter
    {
        public string ToString(object obj)
        {
            return ToString(obj, false);
        }

        public string ToString(object obj, bool format)
        {
            // format true gives indented, multi-line output; false gives compact single-line JSON.
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj, format ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None);
        }

        public object ToObject(string json, System.Type type)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject(json, type);
        }

        public object ToObject(string json)
        {
            // With no target type, JsonConvert returns its own token objects rather than an
            // instance of a specific class.
            return Newtonsoft.Json.JsonConvert.DeserializeObject(json);
        }

        public T ToObject<T>(string json)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
        }
    }
}

}
