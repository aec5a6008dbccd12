/*
 * Implements a toggle whose state lives in a property reflector. Reading gives false when there is
 * no reflector. Setting raises OnToggle with the property name before the value is written.
 */
using System;
using UnityEngine;

public class GWReflectorToggle : GWToggle
{
	public GWObjectPropertyReflector Reflector;
	public event Action<bool, string> OnToggle = (a,b) => {};

	public override bool Toggled 
	{ 
		get { return Reflector == null ? false : Reflector.BoolValue; }
		set
		{
			if (Reflector != null)
			{
				OnToggle(value, Reflector.PropertyName);
				Reflector.SetBoolValue(value);
			}
		}
	}
}
