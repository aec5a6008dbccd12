using System;

namespace Dalnorex.Utility
{
	/// <summary>
	/// Abstract comparator attribute
	/// </summary>
	public abstract class ComparatorAttribute : Attribute
	{
		/// <summary>
		/// Do the work of comparing two objects given the comparator
		/// </summary>
		/// <param name="x">The first object to compare.</param>
		/// <param name="y">The second object to compare.</param>
		public abstract bool Compare(object x, object y);

		/// <summary>
		/// Do the work of converting the comparator to a string representation
		/// </summary>
		/// <returns>The string representation of the comparator.</returns>
		public abstract string GetComparisonString();
	}

	/// <summary>
	/// An abstract greater than or equal to comparator attribute
	/// </summary>
	public abstract class GreaterThanAttribute : ComparatorAttribute
	{
		/// <summary>
		/// Gets the comparison string.
		/// </summary>
		/// <returns>The comparison string.</returns>
		public override string GetComparisonString()
		{
			// All subclasses report ">=", regardless of how their Compare is written.
			return ">=";
		}
	}

	/// <summary>
	/// An integer greater than or equal to comaparator attribute
	/// </summary>
	public class IntGreaterThanEqualAttribute : GreaterThanAttribute
	{
		/// <summary>
		/// See <see cref="ComparatorAttribute.Compare(object,object)"/>
		/// </summary>
		public override bool Compare(object x, object y)
		{
			// Both arguments must be boxed ints or the cast throws.
			return (int)x >= (int)y;
		}
	}

	/// <summary>
	/// A date time greater than or equal to comparator attribute
	/// </summary>
	public class DateGreaterThanEqual : GreaterThanAttribute
	{
		/// <summary>
		/// See <see cref="ComparatorAttribute.Compare(object,object)"/>
		/// </summary>
		public override bool Compare(object x, object y)
		{
			// Both arguments must be boxed DateTime values.
			return (DateTime)x >= (DateTime)y;
		}
	}
}
