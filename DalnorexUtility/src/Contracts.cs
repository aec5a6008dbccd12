using System;
using System.Reflection;
using System.Linq;
using System.Text.RegularExpressions;
	
namespace Dalnorex.Utility
{
	/// <summary>
	/// An abstract representation of a contract attribute.
	/// </summary>
	public abstract class ContractAttribute : Attribute
	{
		/// <summary>
		/// Abstract function for validating the value of the contract.
		/// </summary>
		/// <param name="value">the value to validate.</param>
		/// <returns>True upon success, false otherwise.</returns>
		public abstract bool ValidateValue(object value);

		/// <summary>
		/// Validates the specified obj.
		/// </summary>
		/// <typeparam name="T">The type of the object to validate.</typeparam>
		/// <param name="obj">Object.</param>
		public static bool Validate<T>(T obj)
		{
			// Only public instance fields are checked; properties and non-public fields are
			// ignored.
			var fields = typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public);
			// Only the first ContractAttribute on each field is applied, and any others are
			// ignored.
			var q =
				from f in fields
				let attrs = f.GetCustomAttributes(typeof(ContractAttribute), true)
				where ((attrs != null) && attrs.Length > 0)
				let c = attrs[0] as ContractAttribute
				where ((c != null) && (c.ValidateValue(f.GetValue(obj)) == false))
				select new { Attr = c, Field = f };

			// The object is valid only when no field fails its contract. A type with no contracts
			// always validates.
			return q.Any() == false;
		}
	}

	/// <summary>
	/// A contract attribute for NULL.
	/// </summary>
	public class NullContractAttribute : ContractAttribute
	{
		/// <summary>
		/// Validates the value.
		/// </summary>
		/// <returns>True if the value is null.</returns>
		/// <param name="value">The value to validate.</param>
		public override bool ValidateValue(object value)
		{
			return value == null;
		}
	}

	/// <summary>
	/// A contract attribute for not null.
	/// </summary>
	public class NotNullContractAttribute : ContractAttribute
	{
		/// <summary>
		/// Validates the value.
		/// </summary>
		/// <returns>True if the value not null.</returns>
		/// <param name="value">The value to validate.</param>
		public override bool ValidateValue(object value)
		{
			return value != null;
		}
	}

	/// <summary>
	/// A contract attribute to restrict by type.
	/// </summary>
	public class TypeContractAttribute : ContractAttribute
	{
		Type ValueType;

		/// <summary>
		/// Initializes a new instance of the <see cref="Dalnorex.Utility.TypeContractAttribute"/> class.
		/// </summary>
		/// <param name="valueType">The Type of the value we expect to receive.</param>
		public TypeContractAttribute(Type valueType)
		{
			this.ValueType = valueType;
		}

		/// <summary>
		/// Validates the value.
		/// </summary>
		/// <returns>True if the value matches the defined Type</returns>
		/// <param name="value">The value to validate.</param>
		public override bool ValidateValue(object value)
		{
			// A null value always fails the type contract.
			if (value == null)
				return false;
			
			return this.ValueType.IsAssignableFrom(value.GetType());
		}
	}

	/// <summary>
	/// A contract attribute for validating strings..
	/// </summary>
	public abstract class StringContractAttribute : ContractAttribute
	{
		/// <summary>
		/// Abstract function for validating a string.
		/// </summary>
		/// <param name="value">Value to validate.</param>
		/// <returns>True upon success, false otherwise.</returns>
		public abstract bool ValidateString(string value);

		/// <summary>
		/// Validates the value.
		/// </summary>
		/// <returns>True if the value is a string, and passes the specific string validation in use.</returns>
		/// <param name="value">The value to validate.</param>
		public override bool ValidateValue (object value)
		{
			var valAsString = value as string;
			// A null value, or a value that is not a string, fails every string contract.
			if (valAsString == null)
				return false;
			
			return ValidateString(valAsString);
		}
	}

	/// <summary>
	/// A contract attribute for valid numeric strings.
	/// </summary>
	public class NumericContractAttribute : StringContractAttribute
	{
		/// <summary>
		/// Validates the string.
		/// </summary>
		/// <returns>True if the value contains only numeric data.</returns>
		/// <param name="value">The value to validate.</param>
		public override bool ValidateString(string value)
		{
			// Digits and '-' are allowed anywhere and in any number, so "--1-" passes. The empty
			// string also passes.
			string noNumbers = Regex.Replace(value, @"[^0-9-]", string.Empty);
			return noNumbers == value;
		}
	}

	/// <summary>
	/// A contract attribute for alpha-numeric strings.
	/// </summary>
	public class AlphaNumericContractAttribute : StringContractAttribute
	{
		/// <summary>
		/// Validates the string.
		/// </summary>
		/// <returns>True if the value contains only alphanumeric data.</returns>
		/// <param name="value">The value to validate.</param>
		public override bool ValidateString(string value)
		{
			// Only ASCII letters and digits are allowed; the empty string passes.
			string justAlphaNumeric = Regex.Replace(value, @"[^a-zA-Z0-9]", string.Empty);
			return justAlphaNumeric == value;
		}
	}

	/// <summary>
	/// A contract attribute for strings that look like GUID's (defined as alphanumeric and a '-').
	/// </summary>
	public class GuidContractAttribute : StringContractAttribute
	{
		/// <summary>
		/// Validates the string.
		/// </summary>
		/// <returns>True if the value contains only alphanumeric and '-' data.</returns>
		/// <param name="value">The value to validate.</param>
		public override bool ValidateString(string value)
		{
			// Only the character set is checked, not the GUID layout or length, so "a-b" passes.
			string justGuid = Regex.Replace(value, @"[^a-zA-Z0-9-]", string.Empty);
			return justGuid == value;
		}
	}

	/// <summary>
	/// A string contract attribute for validating enumerables.
	/// </summary>
	public class EnumContractAttribute : StringContractAttribute
	{
		Type EnumType;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="Dalnorex.Utility.EnumContractAttribute"/> class.
		/// </summary>
		/// <param name="enumType">The type of the enumeration.</param>
		public EnumContractAttribute(Type enumType)
		{
			this.EnumType = enumType;
		}
		
		/// <summary>
		/// Validates the string.
		/// </summary>
		/// <returns>True if the value contains only values in the enumeration.</returns>
		/// <param name="value">The value to validate.</param>
		public override bool ValidateString(string value)
		{
			// The match is case-sensitive against member names; numeric values such as "1" fail.
			return Enum.GetNames(this.EnumType).Contains(value);
		}
	}
}
