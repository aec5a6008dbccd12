/*
 * Resolves serialized type names by placing the type name into TypeFormat and ignoring the
 * assembly name. For example, the format "{0}, Lib" with the name "A.B" gives "A.B, Lib". A name
 * that does not resolve throws, because throwOnError is true.
 */
using System;
using System.Runtime.Serialization;

namespace Dalnorex.Utility
{
	public class SimpleSerializationBinder : SerializationBinder
	{
		public string TypeFormat { get; private set; }

		public SimpleSerializationBinder(string typeFormat)
		{
			TypeFormat = typeFormat;
		}

		public override Type BindToType(string assemblyName, string typeName)
		{
			var typeFull = string.Format(TypeFormat, typeName);
			return Type.GetType(typeFull, true);
		}
	}
}
