/*
 * Defines JSON shapes read with Unity's JsonUtility: a generic wrapper that parses a bare JSON
 * array by nesting it under a values field, and a push message whose alert, identifier and
 * key-value extras are filled from JSON and exposed read-only. PushMessage.FromJson returns null
 * when all three parts are absent.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace UrbanAirship { 

	[Serializable]
	class JsonArray<T> {
		public T[] values;
		public JsonArray() {}

		public static JsonArray<T> FromJson(string jsonString) {
			// JsonUtility cannot parse a top-level array, so [1,2] is wrapped as { "values":
			// [1,2]} before parsing.
			string newJsonString = string.Format("{{ \"{0}\": {1}}}", "values", jsonString);
			return JsonUtility.FromJson<JsonArray<T>>(newJsonString);
		}

		public IEnumerable<T> AsEnumerable() {
			// A missing array yields an empty sequence instead of null.
			return values == null ? new T[0].AsEnumerable() : values.AsEnumerable();
		}

		public string ToJson() {
			return JsonUtility.ToJson(this);
		}
	}

	[Serializable]
	public class PushMessage {
		[SerializeField]
		string alert;

		[SerializeField]
		string identifier;

		[Serializable]
		private class Extra {

			public string key;
			public string value;

		}

		[SerializeField]
		Extra[] extras;


		Dictionary<string, string> extrasDictionary;

		public PushMessage() {}

		/// <summary>
		/// Gets the alert text, or null if no alert was sent.
		/// </summary>
		/// <returns>The alert text.</returns>
		public string Alert { 
			get { return alert; }
		}
			
		/// <summary>
		/// Gets the ID of this push message, or null if no ID was set.
		/// </summary>
		/// <returns>The send ID.</returns>
		public string Identifier { 
			get { return identifier; }
		}

		/// <summary>
		/// Built from the extras array on first read and then cached; a repeated key makes
		/// Dictionary.Add throw.
		/// </summary>
		public Dictionary<string, string> Extras {
			get {
				if (extras == null) { 
					return null; 
				}
				if (extrasDictionary == null) {
					extrasDictionary = new Dictionary<string, string>();
					foreach (Extra e in extras) {
						extrasDictionary.Add(e.key, e.value);
					}
				}
				return extrasDictionary;
			}
		}

		internal static PushMessage FromJson(string jsonString) {
			PushMessage message = JsonUtility.FromJson<PushMessage>(jsonString);
			// Reading Extras here also builds the cached dictionary.
			if (message.Alert == null && 
				message.Identifier == null && 
				message.Extras == null) {
				return null;
			}
			return message;
		}

	}

}
