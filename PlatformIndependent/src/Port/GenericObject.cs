/*
 * A string-keyed bag of values stored in the Fields dictionary and written to JSON by
 * GenericObjectConverter. The params constructor takes alternating keys and values. Add and
 * IEnumerable also let it be filled with a collection initializer. The typed getters return their
 * default only when a key is missing or holds null.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace Port
{
	[JsonConverter(typeof(GenericObjectConverter))]
	public class GenericObject : IEnumerable
	{
		public Dictionary<string, object> Fields { get; set; }

		public GenericObject()
		{
			Fields = new Dictionary<string, object>();
		}
		public GenericObject(params object[] kvplist)
		{
			Fields = new Dictionary<string, object>();
			if (kvplist == null)
			{
				return;
			}

			// An odd argument count logs an error and leaves the object empty.
			if (kvplist.Length % 2 != 0)
			{
                UnityEngine.Debug.LogError($"GenericObject: attempted ctor with odd object count for key value pair list {kvplist.Length}");
				return;
			}

			// Every key is checked before any is stored, so one non-string key leaves the object
			// empty rather than partly filled.
			for (int i = 0; i < kvplist.Length; i += 2)
			{
				object key = kvplist[i];
				if (!(key is string))
				{
                    UnityEngine.Debug.LogError($"GenericObject: attempted ctor with {i}th param not a string");
					return;
				}
			}

			for (int i = 0; i < kvplist.Length; i += 2)
			{
				string key = (string)kvplist[i];
				object val = kvplist[i+1];
				// A repeated key keeps the later value, because Set overwrites.
				Set(key, val);
			}
		}


		public object Get(string key)
		{
			object value = null;
			if (Fields.TryGetValue(key, out value))
			{
				return value;
			}

			return null;
		}

		public void Set(string key, object val)
		{
			if (!Fields.ContainsKey(key))
			{
				Fields.Add(key, val);
			}
			else
			{
				Fields[key] = val;
			}
		}

		/// <summary>
		/// Lets a collection initializer fill the fields: new GenericObject { { "key", value } }.
		/// </summary>
		public void Add(string key, object val)
		{
			Set(key, val);
		}

		/// <summary>
		/// Enumerates KeyValuePair&lt;string, object&gt; entries of Fields.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return Fields.GetEnumerator();
		}

		public int GetInt(string key, int def = 0)
		{
			var val = Get(key);
			if (val == null)
			{
				return def;
			}
			// Unboxing needs the stored value to be a boxed int exactly. A stored long, for
			// example, throws InvalidCastException, and GetLong has the same rule for long.
			return (int)val;
		}

		public long GetLong(string key, long def = 0)
		{
			var val = Get(key);
			if (val == null)
			{
				return def;
			}
			return (long)val;
		}

		public bool GetBool(string key, bool def = false)
		{
			var val = Get(key);
			if (val == null)
			{
				return def;
			}
			return (bool)val;
		}

		public string GetString(string key, string def = "")
		{
			var val = Get(key);
			if (val == null)
			{
				return def;
			}
			return (string)val;
		}

		public string toString()
		{
			return ToString();
		}
	}
}
