// Stand-in for the SmartFoxServer 2X client's wire format (this stand-in's own: one JSON object per frame behind a 4-byte big-endian length), written for this game's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using Sfs2X.Entities.Data;

namespace Sfs2X
{
    /// <summary>
    /// Requests sent:
    ///   {"request":"login","zone":Z,"userName":U,"password":P,"params":{...}}
    ///   {"request":"extension","cmd":C,"params":{...}}
    /// Events read:
    ///   {"event":"login","user":NAME}
    ///   {"event":"loginError","errorCode":N,"errorParams":[TEXT,...]}
    ///   {"event":"roomJoin","room":NAME}
    ///   {"event":"publicMessage","room":NAME,"message":TEXT,"data":{...}}
    ///   {"event":"extensionResponse","cmd":C,"room":NAME or null,"params":{...}}
    /// A data object is a JSON object: strings, numbers, booleans, arrays of strings, arrays of
    /// objects and nested objects.
    /// </summary>
    public static class Wire
    {
        private const int MaxFrameLength = 16 * 1024 * 1024;

        public static void WriteFrame(Stream stream, byte[] json)
        {
            byte[] frame = new byte[4 + json.Length];
            frame[0] = (byte)(json.Length >> 24);
            frame[1] = (byte)(json.Length >> 16);
            frame[2] = (byte)(json.Length >> 8);
            frame[3] = (byte)json.Length;
            Buffer.BlockCopy(json, 0, frame, 4, json.Length);
            stream.Write(frame, 0, frame.Length);
            stream.Flush();
        }

        /// <summary>
        /// Returns null when the stream ends cleanly between frames.
        /// </summary>
        public static byte[] ReadFrame(Stream stream)
        {
            byte[] header = new byte[4];
            if (!ReadExactly(stream, header, true))
            {
                return null;
            }

            int length = (header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3];
            if (length < 0 || length > MaxFrameLength)
            {
                throw new IOException("Bad frame length " + length);
            }

            byte[] body = new byte[length];
            ReadExactly(stream, body, false);
            return body;
        }

        private static bool ReadExactly(Stream stream, byte[] buffer, bool endAllowed)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                if (n == 0)
                {
                    if (read == 0 && endAllowed)
                    {
                        return false;
                    }
                    throw new EndOfStreamException("Connection closed inside a frame");
                }
                read += n;
            }
            return true;
        }

        public static byte[] Encode(Action<Utf8JsonWriter> write)
        {
            using (MemoryStream buffer = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(buffer))
                {
                    writer.WriteStartObject();
                    write(writer);
                    writer.WriteEndObject();
                }
                return buffer.ToArray();
            }
        }

        public static void WriteObject(Utf8JsonWriter writer, string name, ISFSObject data)
        {
            writer.WritePropertyName(name);
            WriteObject(writer, data as SFSObject);
        }

        private static void WriteObject(Utf8JsonWriter writer, SFSObject data)
        {
            writer.WriteStartObject();
            if (data != null)
            {
                foreach (KeyValuePair<string, object> pair in data.Values)
                {
                    writer.WritePropertyName(pair.Key);
                    WriteValue(writer, pair.Value);
                }
            }
            writer.WriteEndObject();
        }

        private static void WriteValue(Utf8JsonWriter writer, object value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
            }
            else if (value is string)
            {
                writer.WriteStringValue((string)value);
            }
            else if (value is bool)
            {
                writer.WriteBooleanValue((bool)value);
            }
            else if (value is int)
            {
                writer.WriteNumberValue((int)value);
            }
            else if (value is long)
            {
                writer.WriteNumberValue((long)value);
            }
            else if (value is double)
            {
                writer.WriteNumberValue((double)value);
            }
            else if (value is string[])
            {
                writer.WriteStartArray();
                foreach (string item in (string[])value)
                {
                    WriteValue(writer, item);
                }
                writer.WriteEndArray();
            }
            else if (value is SFSArray)
            {
                SFSArray array = (SFSArray)value;
                writer.WriteStartArray();
                for (int i = 0; i < array.Size(); ++i)
                {
                    WriteObject(writer, array.GetSFSObject(i) as SFSObject);
                }
                writer.WriteEndArray();
            }
            else if (value is SFSObject)
            {
                WriteObject(writer, (SFSObject)value);
            }
            else
            {
                throw new ArgumentException("Unsupported data value " + value.GetType());
            }
        }

        public static string GetString(JsonElement root, string name)
        {
            JsonElement element;
            if (root.TryGetProperty(name, out element) && element.ValueKind == JsonValueKind.String)
            {
                return element.GetString();
            }
            return null;
        }

        public static SFSObject GetObject(JsonElement root, string name)
        {
            JsonElement element;
            if (root.TryGetProperty(name, out element) && element.ValueKind == JsonValueKind.Object)
            {
                return ReadObject(element);
            }
            return null;
        }

        private static SFSObject ReadObject(JsonElement element)
        {
            SFSObject data = new SFSObject();
            foreach (JsonProperty property in element.EnumerateObject())
            {
                data.Put(property.Name, ReadValue(property.Value));
            }
            return data;
        }

        /// <summary>
        /// An empty array reads as an empty string array; the data object's getters also accept it
        /// as an empty object array.
        /// </summary>
        private static object ReadValue(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                // Each whole number is stored as a long, and GetInt converts it back. The real
                // client keeps the type the sender used, such as int or long.
                case JsonValueKind.Number:
                    long whole;
                    if (element.TryGetInt64(out whole))
                    {
                        return whole;
                    }
                    return element.GetDouble();
                case JsonValueKind.Object:
                    return ReadObject(element);
                case JsonValueKind.Array:
                    List<JsonElement> items = new List<JsonElement>(element.EnumerateArray());
                    if (items.Count > 0 && items[0].ValueKind == JsonValueKind.Object)
                    {
                        SFSArray array = new SFSArray();
                        foreach (JsonElement item in items)
                        {
                            array.Add(ReadObject(item));
                        }
                        return array;
                    }
                    // Arrays of numbers or booleans become string arrays holding each item's JSON
                    // text. The real client keeps typed arrays for these.
                    string[] strings = new string[items.Count];
                    for (int i = 0; i < items.Count; ++i)
                    {
                        strings[i] = items[i].ValueKind == JsonValueKind.String ? items[i].GetString() : items[i].ToString();
                    }
                    return strings;
                default:
                    return null;
            }
        }

        public static string Describe(byte[] json)
        {
            return Encoding.UTF8.GetString(json);
        }
    }
}
