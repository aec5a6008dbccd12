/*
 * Converts strings to enum values ignoring case. ValueFromName writes a match through the ref
 * argument and leaves it unchanged when nothing matches. The ParseEnum pair log failures and fall
 * back to the enum's zero value.
 */
using UnityEngine;
using System;

/// <summary>
/// Enum util
/// </summary>
public class EnumUtil
{
    public EnumUtil()
    {
    }
    /// <summary>
    /// Values from name.
    /// </summary>
    /// <param name="name">Name.</param>
    public static void ValueFromName<T>(ref T theEnum, string name)
    {
        T[] theEnumValues = (T[])Enum.GetValues(typeof(T));
        string[] theEnumNames = Enum.GetNames(typeof(T));
        int theEnumSize = (int)theEnumNames.Length;

        for( int i = 0; i < theEnumSize; i++ )
        {
            if( theEnumNames[i].ToLower() == name.ToLower() )
            {
                // GetValues and GetNames both come back sorted by underlying value, so index i
                // pairs each name with its own value.
                theEnum = (T)theEnumValues[i];
                return;
            }
            
        }
    }

    public static object ParseEnum (System.Type t, string value)
    {
        try
        {
            var val = Enum.Parse(t, value, true);
            return val;
        }
        catch (Exception)
        {

        }
        Debug.LogError("EnumUtil::ParseEnum() failed to parse {"+value+"} as Enum {"+t.ToString()+"}");
        // For an enum type this creates the value zero, even if no member has that value.
        return Activator.CreateInstance(t);
    }
    public static T ParseEnum<T> (string value)
    {
        try 
        {
            var val = (T)Enum.Parse(typeof(T), value, true);
            return val;
        }
        catch (Exception)
        {
			
        }
        Debug.LogError("EnumUtil::ParseEnum() failed to parse {"+value+"} as Enum {"+typeof(T).ToString()+"}");
        return default(T);
    }
}
