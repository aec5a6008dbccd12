/*
 * Wraps Newtonsoft.Json for deserializing into new-able classes and for serializing with reference
 * loops ignored. It also lists the public instance properties and fields of a type, for code that
 * walks serialized members by reflection.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;

public static class GWJson
{
	public static T DeserializeObject<T>( string json ) where T: class, new()
	{
			return JsonConvert.DeserializeObject<T>( json );
	}

	public static T DeserializeObject<T>( string json, JsonSerializerSettings serializerSettings ) where T: class, new()
	{
			return JsonConvert.DeserializeObject<T>( json, serializerSettings );
	}

	public static string SerializeObject( object obj, bool pretty=false )
	{
		// Reference loops are skipped rather than raising an error; pretty selects indented
		// output.
		return JsonConvert.SerializeObject( obj, (pretty) ? Formatting.Indented : Formatting.None, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore } );
	}

	public static PropertyInfo[] GetSerializedPropertyInfos( Type type )
	{
		return type.GetProperties( BindingFlags.Instance | BindingFlags.Public );
	}

	public static FieldInfo[] GetSerializedTypeFields( Type type )
	{
		return type.GetFields( BindingFlags.Instance | BindingFlags.Public );
	}
}
