using System;
using System.Text;

namespace Dalnorex
{

namespace Utility
{

    public class JsonObjectEncoder : IObjectEncoder
	{
		public const string ContentTypeString = "application/json";

		public string ContentType
		{
			get { return ContentTypeString; }
		}

		/// <summary>
		///  Create a default JSON encoder using UTF8 encodings.
		/// </summary>
		public JsonObjectEncoder()
		{
			// UTF8Encoding created with no arguments writes no byte order mark.
			Encoding = new UTF8Encoding();
		}

		/// <summary>
		/// Create a JSON encoder using a specific character encoding.
		/// </summary>
		public JsonObjectEncoder(Encoding encoding)
		{
			Encoding = encoding;
		}


		public byte[] ToBytes(object obj)
		{
			// Serializes through the static JsonConverter, so that converter must be set as well.
			return Encoding.GetBytes(JsonConverter.ToString(obj));
		}

		public object ToObject(byte[] bytes)
		{
			return JsonConverter.ToObject(Encoding.GetString(bytes));
		}

		public object ToObject(byte[] bytes, Type type)
		{
			return JsonConverter.ToObject(Encoding.GetString(bytes), type);
		}

		public T ToObject<T>(byte[] bytes)
		{
			return JsonConverter.ToObject<T>(Encoding.GetString(bytes));
		}

		/// <summary>
		/// The encoding this serializer is using.
		/// </summary>
		private Encoding Encoding;
	}
}

}
