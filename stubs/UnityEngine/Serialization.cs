// Stand-in for the Unity engine API (which fields are serialised, and JsonUtility over them), written for this game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    // The engine's rule: public fields and [SerializeField] fields, not static, const, readonly or [NonSerialized].
    internal static class SerializedFields
    {
        private static readonly Dictionary<Type, FieldInfo[]> s_Cache = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] Of(Type type, Type stopAt)
        {
            FieldInfo[] fields;
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(type, out fields))
                    return fields;
            }
            List<FieldInfo> list = new List<FieldInfo>();
            Stack<Type> chain = new Stack<Type>();
            for (Type t = type; t != null && t != stopAt && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                chain.Push(t);
            foreach (Type t in chain)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
                        continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
                        continue;
                    list.Add(f);
                }
            }
            fields = list.ToArray();
            lock (s_Cache)
                s_Cache[type] = fields;
            return fields;
        }

        internal static bool IsListType(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        // A plain class or struct the engine stores by value: [Serializable], not an engine object.
        internal static bool IsSerializableValue(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
                return false;
            if (t.IsAbstract || t.IsInterface || t.IsGenericTypeDefinition || typeof(Delegate).IsAssignableFrom(t))
                return false;
            // Any struct passes this check even without [Serializable]; Unity serializes a field
            // of a custom struct type only when that struct carries the attribute.
            return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            if (obj == null)
                return "";
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream))
                    WriteObject(writer, obj, 0);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
                return default(T);
            Type type = typeof(T);
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object)
                    throw new ArgumentException("JSON must represent an object type.");
                // This stub builds an instance of any T, including types derived from
                // UnityEngine.Object; Unity's FromJson throws an ArgumentException for those and
                // leaves them to FromJsonOverwrite.
                object target = Activator.CreateInstance(type, true);
                return (T)ReadInto(doc.RootElement, target, 0);
            }
        }

        private static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            w.WriteStartObject();
            foreach (FieldInfo f in SerializedFields.Of(obj.GetType(), null))
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.FieldType, f.GetValue(obj), depth + 1);
            }
            w.WriteEndObject();
        }

        private static void WriteValue(Utf8JsonWriter w, Type type, object value, int depth)
        {
            if (type == typeof(string))
            {
                w.WriteStringValue((string)value ?? "");
            }
            else if (type == typeof(bool))
            {
                w.WriteBooleanValue((bool)value);
            }
            else if (type.IsEnum)
            {
                w.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            else if (type == typeof(float) || type == typeof(double))
            {
                w.WriteNumberValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            }
            else if (type.IsPrimitive)
            {
                w.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            else if (type.IsArray || SerializedFields.IsListType(type))
            {
                // An element type that is itself an array or list is written here as a nested JSON
                // array; Unity's serializer does not serialize nested or jagged collection fields.
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                w.WriteStartArray();
                if (value != null)
                {
                    foreach (object item in (IEnumerable)value)
                        WriteValue(w, element, item, depth + 1);
                }
                w.WriteEndArray();
            }
            else if (typeof(Object).IsAssignableFrom(type))
            {
                w.WriteStartObject();
                w.WriteNumber("instanceID", value is Object o && o ? o.GetInstanceID() : 0);
                w.WriteEndObject();
            }
            else if (SerializedFields.IsSerializableValue(type) && depth < 10)
            {
                WriteObject(w, value ?? Activator.CreateInstance(type, true), depth);
            }
            else
            {
                w.WriteNullValue();
            }
        }

        private static object ReadInto(JsonElement e, object target, int depth)
        {
            foreach (FieldInfo f in SerializedFields.Of(target.GetType(), null))
            {
                JsonElement value;
                if (!e.TryGetProperty(f.Name, out value))
                    continue;
                object current = f.GetValue(target);
                f.SetValue(target, ReadValue(value, f.FieldType, current, depth + 1));
            }
            return target;
        }

        private static object ReadValue(JsonElement e, Type type, object current, int depth)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Null:
                case JsonValueKind.Undefined:
                    return type.IsValueType ? current : null;
            }
            if (type == typeof(string))
                return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            if (type == typeof(bool))
                return e.ValueKind == JsonValueKind.True || (e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0);
            if (type.IsEnum)
                return Enum.ToObject(type, e.ValueKind == JsonValueKind.Number ? e.GetInt64() : 0L);
            if (type.IsPrimitive)
                return Convert.ChangeType(e.ValueKind == JsonValueKind.Number ? e.GetDouble() : 0d, type, CultureInfo.InvariantCulture);
            if (type.IsArray || SerializedFields.IsListType(type))
            {
                if (e.ValueKind != JsonValueKind.Array)
                    return current;
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                foreach (JsonElement item in e.EnumerateArray())
                    list.Add(ReadValue(item, element, element.IsValueType ? Activator.CreateInstance(element) : null, depth + 1));
                if (!type.IsArray)
                    return list;
                Array array = Array.CreateInstance(element, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            if (SerializedFields.IsSerializableValue(type) && e.ValueKind == JsonValueKind.Object && depth < 10)
                return ReadInto(e, current ?? Activator.CreateInstance(type, true), depth);
            return current;
        }
    }
}
