// Stand-in for the Unity engine API (PlayerPrefs kept in a JSON file under Application.persistentDataPath), written for this game's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        public const string FileName = "PlayerPrefs.json";

        private static readonly object s_Lock = new object();
        private static Dictionary<string, object> s_Values;
        private static string s_LoadedFrom;
        private static bool s_HookedExit;

        // The store for the current persistentDataPath, read from its file the first time.
        private static Dictionary<string, object> Values
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, FileName);
                // The store is cached per file path, so if persistentDataPath later points
                // elsewhere, the next access reads that folder's file in place of the values held
                // so far. Unity's path does not change while the game runs.
                if (s_Values != null && s_LoadedFrom == file)
                    return s_Values;
                s_Values = Read(file);
                s_LoadedFrom = file;
                if (!s_HookedExit)
                {
                    s_HookedExit = true;
                    // Apart from calls to Save, including the one in Application.Quit, the file is
                    // written only by this exit handler, hooked on the first access. Unity writes
                    // preferences during OnApplicationQuit.
                    AppDomain.CurrentDomain.ProcessExit += (sender, args) => Save();
                }
                return s_Values;
            }
        }

        private static Dictionary<string, object> Read(string file)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            if (!File.Exists(file))
                return values;
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file)))
            {
                foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                {
                    string type = p.Value.GetProperty("type").GetString();
                    JsonElement v = p.Value.GetProperty("value");
                    if (type == "int")
                        values[p.Name] = v.GetInt32();
                    else if (type == "float")
                        values[p.Name] = v.GetSingle();
                    else
                        values[p.Name] = v.GetString();
                }
            }
            return values;
        }

        public static void Save()
        {
            lock (s_Lock)
            {
                if (s_Values == null || s_LoadedFrom == null)
                    return;
                Directory.CreateDirectory(Path.GetDirectoryName(s_LoadedFrom));
                using (FileStream stream = File.Create(s_LoadedFrom))
                using (Utf8JsonWriter w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
                {
                    w.WriteStartObject();
                    foreach (KeyValuePair<string, object> pair in s_Values)
                    {
                        w.WriteStartObject(pair.Key);
                        if (pair.Value is int i)
                        {
                            w.WriteString("type", "int");
                            w.WriteNumber("value", i);
                        }
                        else if (pair.Value is float f)
                        {
                            w.WriteString("type", "float");
                            w.WriteNumber("value", f);
                        }
                        else
                        {
                            w.WriteString("type", "string");
                            w.WriteString("value", (string)pair.Value);
                        }
                        w.WriteEndObject();
                    }
                    w.WriteEndObject();
                }
            }
        }

        private static void Set(string key, object value)
        {
            lock (s_Lock)
                Values[key] = value;
        }

        private static bool TryGet(string key, out object value)
        {
            lock (s_Lock)
                return Values.TryGetValue(key, out value);
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            object v;
            return TryGet(key, out v) && v is int i ? i : defaultValue;
        }

        public static float GetFloat(string key)
        {
            return GetFloat(key, 0f);
        }

        public static float GetFloat(string key, float defaultValue)
        {
            object v;
            return TryGet(key, out v) && v is float f ? f : defaultValue;
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            object v;
            return TryGet(key, out v) && v is string s ? s : defaultValue;
        }

        public static bool HasKey(string key)
        {
            object v;
            return TryGet(key, out v);
        }

        public static void DeleteKey(string key)
        {
            lock (s_Lock)
                Values.Remove(key);
        }

        public static void DeleteAll()
        {
            lock (s_Lock)
                Values.Clear();
        }
    }
}
