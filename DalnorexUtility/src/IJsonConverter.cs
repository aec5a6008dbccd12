/*
 * JSON contract that turns objects into text, optionally formatted, and parses text into an
 * untyped, given or generic type.
 */
using System;

namespace Dalnorex.Utility
{
    public interface IJsonConverter
    {
        string ToString(object obj);
        string ToString(object obj, bool format);
        object ToObject(string json, Type type);
        object ToObject(string json);
        T ToObject<T>(string json);
    }
}
