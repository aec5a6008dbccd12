using UnityEngine;
using System;

/// WARNING: Only use this script to save out ENUM data to the inspector. Do NOT use them for serialization from / to JSON!
///     We renamed the value field to m_EnumValue from just Value to ensure that all user facing Value functions are wrapped in custom 
///     property functions - similar to how e.g. GenePropertyParam was already setup.
///     If we are to serialize data from these properties we MIGHT as well use a basic List<T> instead!
[Serializable]
public class SerializableEnum<T> where T : struct, IConvertible
{
	[SerializeField] private string m_EnumValueAsString;
	[SerializeField] private T m_EnumValue;

	public SerializableEnum() { }

	/// <summary>
	/// Value wraps m_EnumValue so callers go through a property instead of the serialized field.
	/// Only m_EnumValue is read or written here.
	/// </summary>
	public T Value { get { return m_EnumValue; } set { m_EnumValue = value; } }
}
