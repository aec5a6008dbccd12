/*
 * Caches reflection-built accessors for the public instance properties of a type, so values are
 * read and written through typed delegates instead of PropertyInfo calls. CacheManager.GetEntry
 * builds one CacheEntry per type under a lock. The entry asks GetProperties, which skips
 * properties marked with IgnoreAttribute and wraps each of the rest in a CachedProperty made by a
 * generic factory that is invoked through reflection. When a property carries a
 * ConvertorAttribute, its values pass through that converter, so the stored form and the external
 * form can differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Dalnorex.Utility.ReflectionCache
{
	/// <summary>
	/// Marks a property that GetProperties leaves out of the cache.
	/// </summary>
	public class IgnoreAttribute : System.Attribute
	{
	}

	/// <summary>
	/// CachedProperty.Get applies NativeToForeign to values it reads, and Set applies
	/// ForeignToNative to values it writes.
	/// </summary>
	public abstract class ConvertorAttribute : Attribute
	{
		public abstract object NativeToForeign(object value);
		public abstract object ForeignToNative(object value);
	}

	public class EnumToStringAttribute : ConvertorAttribute
	{
		private Type EnumType;

		public EnumToStringAttribute(Type type)
		{
			EnumType = type;
		}

		public override object NativeToForeign(object value)
		{
			// An enum value becomes its member name; a flags combination becomes comma-joined
			// names.
			return value.ToString();
		}

		public override object ForeignToNative(object value)
		{
			// Enum.Parse throws when the text matches no member of EnumType; a value that is not a
			// string arrives as null and also throws.
			return Enum.Parse(EnumType, value as string);
		}
	}

	public class StringArrayToStringAttribute : ConvertorAttribute
	{
		private string Separator;
		public StringArrayToStringAttribute(string separator)
		{
			Separator = separator;
		}
		public override object ForeignToNative(object value)
		{
			// Splits on the whole separator and keeps empty entries, so with "," the text "a,,b"
			// gives "a", "" and "b".
			return (value as string).Split(new string[] { Separator },StringSplitOptions.None);
		}

		public override object NativeToForeign(object value)
		{
			// An empty array joins to "", which ForeignToNative splits back into one empty string,
			// not an empty array.
			return string.Join(Separator, value as string[]);
		}
	}


	/// <summary>
	/// Untyped handle, so properties with different value types fit in one array.
	/// </summary>
	public abstract class CachedPropertyHandle
	{
		public abstract PropertyInfo GetPropertyInfo();
		public abstract void Set(object target, object value);
		public abstract object Get(object target);
	}

	public class CachedProperty<TTarget, TValue> : CachedPropertyHandle
	{
		private Action<TTarget, TValue> Setter;
		private Func<TTarget, TValue> Getter;
		private Func<object, object> ForeignToNative, NativeToForeign;
		private PropertyInfo Info;

		public CachedProperty(PropertyInfo pi)
		{
			Bind(pi);
		}

		private void Bind(PropertyInfo propInfo)
		{
			Info = propInfo;
			// These are open-instance delegates, so the target is passed on each call. The
			// accessor getters return only public accessors, so a property without a public getter
			// or setter yields null, CreateDelegate throws, and the whole entry for the type fails
			// to build.
			Setter = (Action<TTarget, TValue>)System.Delegate.CreateDelegate(typeof(Action<TTarget, TValue>), Info.GetSetMethod());
			Getter = (Func<TTarget, TValue>)System.Delegate.CreateDelegate(typeof(Func<TTarget, TValue>), Info.GetGetMethod());
			// Looking up the abstract base type also finds derived converters; more than one on a
			// property throws AmbiguousMatchException.
			var converter = (ConvertorAttribute)Attribute.GetCustomAttribute(propInfo, typeof(ConvertorAttribute));
			if (converter != null)
			{
				ForeignToNative = converter.ForeignToNative;
				NativeToForeign = converter.NativeToForeign;
			}
			else
			{
				//identity transform
				ForeignToNative = (x) => x;
				NativeToForeign = (x) => x;
			}
		}

		public override PropertyInfo GetPropertyInfo()
		{
			return Info;
		}

		public override void Set(object target, object value)
		{
			// The cast unboxes, so the converter must return exactly TValue: an int property given
			// a boxed long throws InvalidCastException.
			Setter((TTarget)target, (TValue)ForeignToNative(value));
		}

		public override object Get(object target)
		{
			return NativeToForeign(Getter((TTarget)target));
		}

	}

	public class CacheEntry<TTarget>
	{
		/// <summary>
		/// OrderedProps and NamedProps hold the same handles, one by position and one by property
		/// name.
		/// </summary>
		private CachedPropertyHandle[] OrderedProps;
		private Dictionary<string, CachedPropertyHandle> NamedProps;

		public int GetPropertyCount()
		{
			return OrderedProps.Length;
		}

		public CachedPropertyHandle GetProperty(int i)
		{
			return OrderedProps[i];
		}

		public CachedPropertyHandle GetProperty(string name)
		{
			// An unknown or ignored name throws KeyNotFoundException.
			return NamedProps[name];
		}

		public Type GetTargetType()
		{
			return typeof(TTarget);
		}

		public CacheEntry()
		{
			OrderedProps = CacheManager.GetProperties(typeof(TTarget));
			NamedProps = new Dictionary<string, CachedPropertyHandle>();
			for (int i = 0; i < OrderedProps.Length; i++)
			{
				// Add throws ArgumentException if two handles share a name.
				NamedProps.Add(OrderedProps[i].GetPropertyInfo().Name, OrderedProps[i]);
			}
		}
	}

	public static class CacheManager
	{
		/// <summary>
		/// Values are CacheEntry objects with differing type arguments, so they are stored as
		/// object and cast back in GetEntry.
		/// </summary>
		private static Dictionary<Type, object> Cache = new Dictionary<Type, object>();

		public static CacheEntry<TTarget> GetEntry<TTarget>()
		{
			// The lock makes the check and the add atomic, so each type is built once and then
			// reused. If the build throws, nothing is cached and the next call tries again.
			lock (Cache)
			{
				object entry = null;
				if (!Cache.TryGetValue(typeof(TTarget), out entry))
				{
					entry = new CacheEntry<TTarget>();
					Cache.Add(typeof(TTarget), entry);
				}

				return entry as CacheEntry<TTarget>;
			}
		}

		/// <summary>
		/// Build a cacheable list of properties that can be read from and  written to from a type
		/// </summary>
		/// <param name="type">Type to reflect</param>
		/// <returns>List of property handles we can query</returns>
		public static CachedPropertyHandle[] GetProperties(Type type)
		{
			// Only public instance properties are read; static and non-public ones never enter the
			// cache.
			var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).ToList();
			List<CachedPropertyHandle> ret = new List<CachedPropertyHandle>();
			for (int i = 0; i < properties.Count; ++i)
			{
				var pi = properties[i];
				if (Attribute.GetCustomAttribute(pi, typeof(IgnoreAttribute)) != null) continue;
				ret.Add(CreateProperty(type, pi));
			}
			return ret.ToArray();
		}

		/// <summary>
		/// Create a cacheable handle to a property info
		/// </summary>
		/// <param name="target">Target container type</param>
		/// <param name="propInfo">property for value type</param>
		/// <returns></returns>
		static private CachedPropertyHandle CreateProperty(Type target, PropertyInfo propInfo)
		{
			// The property type is known only at run time, so the generic factory is found by name
			// and closed over both types. Renaming CreateGenericProperty makes GetMethod return
			// null, and exceptions from the constructor surface wrapped in
			// TargetInvocationException.
			var fn = typeof(CacheManager).GetMethod("CreateGenericProperty", BindingFlags.Static | BindingFlags.NonPublic);
			var generic = fn.MakeGenericMethod(target, propInfo.PropertyType);
			return generic.Invoke(null, new object[] { propInfo }) as CachedPropertyHandle;
		}

		private static CachedProperty<TTarget, TValue> CreateGenericProperty<TTarget, TValue>(PropertyInfo propInfo)
		{
			return new CachedProperty<TTarget, TValue>(propInfo);
		}
	}
}
