using System;
using Dalnorex.Utility;

namespace ValvaLor
{
	/// <summary>
	/// Converter used for generating JSON objects.
	/// </summary>
	public static class JsonConverter
	{
		/// <summary>
		/// An implementation of <see cref="IJsonConverter"/> to be used when strings and objects need to be converted.
		/// </summary>
		public static IJsonConverter Converter;

		/// <summary>
		/// Converts the specified object into a JSON-formatted string.
		/// </summary>
		/// <param name="obj">The object to convert into a JSON-formatted string.</param>
		/// <returns>A JSON-formatted string representing the object provided.</returns>
		public static string ToString(object obj)
		{
			return Converter.ToString(obj, false);
		}

		/// <summary>
		/// Converts the specified JSON-formatted string into an object of the specified type.
		/// </summary>
		/// <param name="json">The JSON-formatted string to convert.</param>
		/// <param name="type">The type of the object to return.</param>
		/// <returns>An object of the specified type representing the JSON-formatted string provided.</returns>
		public static object ToObject(string json, Type type)
		{
			return Converter.ToObject(json, type);
		}

		/// <summary>
		/// Converts the specified JSON-formatted string into a catch-all object type.
		/// </summary>
		/// <param name="json">The JSON-formatted string to convert.</param>
		/// <returns>An object representing the JSON-formatted string provided.</returns>
		public static object ToObject(string json)
		{
			return Converter.ToObject(json);
		}

		/// <summary>
		/// Converts the specified JSON-formatted string into an object of a given type.
		/// </summary>
		/// <typeparam name="T">The type that the object will be converted into.</typeparam>
		/// <param name="json">The JSON-formatted string to convert.</param>
		/// <returns>An object of the specified type representing the JSON-formatted string provided.</returns>
		public static T ToObject<T>(string json)
		{
			return Converter.ToObject<T>(json);
		}
	}
}
