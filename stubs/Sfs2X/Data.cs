// Stand-in for the SmartFoxServer 2X client's data objects (typed values by key, arrays of objects), written for this game's calls.
using System;
using System.Collections.Generic;

namespace Sfs2X.Entities.Data
{
    public interface ISFSObject
    {
        /// <summary>
        /// Only these getters exist. The real ISFSObject also has getters such as GetSFSObject and
        /// GetDouble, so nested objects and fractional numbers read off the wire cannot be reached
        /// through this interface.
        /// </summary>
        bool ContainsKey(string key);
        string GetUtfString(string key);
        int GetInt(string key);
        long GetLong(string key);
        bool GetBool(string key);
        string[] GetUtfStringArray(string key);
        ISFSArray GetSFSArray(string key);
    }

    public interface ISFSArray
    {
        int Size();
        ISFSObject GetSFSObject(int index);
    }

    /// <summary>
    /// A missing key reads as the type's default (null, 0 or false).
    /// </summary>
    public class SFSObject : ISFSObject
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal IEnumerable<KeyValuePair<string, object>> Values
        {
            get { return values; }
        }

        internal void Put(string key, object value)
        {
            values[key] = value;
        }

        public bool ContainsKey(string key)
        {
            return values.ContainsKey(key);
        }

        public void PutUtfString(string key, string value)
        {
            values[key] = value;
        }

        public void PutInt(string key, int value)
        {
            values[key] = value;
        }

        public void PutBool(string key, bool value)
        {
            values[key] = value;
        }

        public void PutUtfStringArray(string key, string[] value)
        {
            values[key] = value;
        }

        public string GetUtfString(string key)
        {
            object value;
            return values.TryGetValue(key, out value) ? (string)value : null;
        }

        public int GetInt(string key)
        {
            object value;
            return values.TryGetValue(key, out value) ? Convert.ToInt32(value) : 0;
        }

        public long GetLong(string key)
        {
            object value;
            return values.TryGetValue(key, out value) ? Convert.ToInt64(value) : 0L;
        }

        public bool GetBool(string key)
        {
            object value;
            return values.TryGetValue(key, out value) && (bool)value;
        }

        public string[] GetUtfStringArray(string key)
        {
            object value;
            return values.TryGetValue(key, out value) ? (string[])value : null;
        }

        /// <summary>
        /// An empty array that came in over the wire reads as an empty object array too.
        /// </summary>
        public ISFSArray GetSFSArray(string key)
        {
            object value;
            if (!values.TryGetValue(key, out value))
            {
                return null;
            }
            string[] strings = value as string[];
            if (strings != null && strings.Length == 0)
            {
                return new SFSArray();
            }
            return (ISFSArray)value;
        }
    }

    public class SFSArray : ISFSArray
    {
        private readonly List<ISFSObject> items = new List<ISFSObject>();

        /// <summary>
        /// An array is filled only through this internal Add. The real SFSArray gives callers a
        /// public AddSFSObject.
        /// </summary>
        internal void Add(ISFSObject item)
        {
            items.Add(item);
        }

        public int Size()
        {
            return items.Count;
        }

        public ISFSObject GetSFSObject(int index)
        {
            return items[index];
        }
    }
}
