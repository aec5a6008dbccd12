/*
 * Static text helpers that format seconds as clock strings, put spaces before capitals, consume
 * delimited tokens from a string passed by ref, and flatten hashtables, arrays and dictionaries
 * into text. Extract2NumbersIntoVector2 relies on ExtractString removing each token from the ref
 * argument before the next call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;
using System.Globalization;


public class StringUtil
{
    /// <summary>
    /// A per-element formatter that ArrayToString uses instead of ToString.
    /// </summary>
    public delegate string ToStringDelegate<T>(T obj);
		 
    public static string getTimeStringMMSSS(float time)
    {
			// Time is first rounded up to whole seconds: 125.2 gives "02:06". Minutes are not
			// capped, so 3700 gives "61:40".
			int minutes = (int)Mathf.Floor(Mathf.Ceil(time) / 60);
			float seconds = Mathf.Floor(Mathf.Ceil(time) - (minutes * 60) );
    	return string.Format("{0:00}:{1:00}", minutes, seconds);
    }

    public static string getTimeStringHHMMSSS(float time)
    {
      string negativeString = string.Empty;
      // The sign is handled separately so the fields come from the absolute value: -3725.9 gives
      // "-01:02:05", with fractional seconds truncated.
      if (time < 0) negativeString = "-";

      time = Mathf.Abs(time);

      int hours = (int)Mathf.Floor(time/3600);
      int minutes = (int)Mathf.Floor((time-(hours*3600))/60);
      float seconds = Mathf.Floor(time - (hours*3600) - (minutes*60));
      return string.Format("{0}{1:00}:{2:00}:{3:00}", negativeString, hours, minutes, seconds);
    }

    public static string SpaceatizeString(string value)
    {
		// Every capital gets a leading space, and Trim then removes the one before the first:
		// "PlayerName" becomes "Player Name".
		string retval = Regex.Replace(value,"([A-Z])"," $1");
		retval = retval.Trim();
		return retval;
    }

    public static String ExtractString(ref string stringToExtractFrom, char toChar = ' ')
    {
      int colon = stringToExtractFrom.IndexOf(toChar);
      if (colon == -1)
        return stringToExtractFrom;      
      String result = stringToExtractFrom.Substring(0,colon);
      // Removes the token and its delimiter: "12 34" returns "12" and leaves "34". With no
      // delimiter, the ref argument is left unchanged.
      stringToExtractFrom = stringToExtractFrom.Substring(colon+1);
      return result;
    }

    public static Vector2 Extract2NumbersIntoVector2(ref string stringToExtractFrom, char toChar=' ')
    {
        Vector2 v = Vector2.zero;

        float.TryParse(ExtractString(ref stringToExtractFrom, toChar), 
            NumberStyles.Float, CultureInfo.InvariantCulture, out v.x);
        
        // When only one token remains, the second call finds no delimiter and reads it again, so
        // "7" yields (7,7). A failed parse leaves 0.
        float.TryParse(ExtractString(ref stringToExtractFrom, toChar),
            NumberStyles.Float, CultureInfo.InvariantCulture, out v.y);

        return v;
    }

    public static String HashtableToString(Hashtable hashTable)
    {
        string result = string.Empty;
        if (hashTable != null)
        {
            var e = hashTable.GetEnumerator();
            while (e.MoveNext())
            {
                // Each pair is written as key=value with a trailing space, in the hashtable's
                // enumeration order.
                result = result + e.Key.ToString() + "=" + e.Value.ToString() + " ";
            }
        }
        return result;
    }

    public static string ArrayToString<T>(T[] array, ToStringDelegate<T> stringDelegate = null)
    {
        string result = string.Empty;
        if (array != null)
        {
            foreach(T a in array) {
	            if (stringDelegate == null) {
	                result += a.ToString();
	            } else {
					result += stringDelegate(a);
				}
        	}
        }
        return result;
    }


    public static String DictionaryToString<K,V>(Dictionary<K,V> dictionary)
    {
        string result = string.Empty;
        if (dictionary != null)
        {
            var e = dictionary.GetEnumerator();
            while (e.MoveNext())
            {
				KeyValuePair<K,V> kv = e.Current;
                K key = kv.Key;
                V value = kv.Value;
                // For keys containing "password" in any case, non-null values are written as
                // "****".
                if (key.ToString().ToLower().Contains("password"))
                {
                    result = result + (key == null ? "NULL" : key.ToString()) + "=" + (value == null ? "NULL" : "****") + " ";
                }
                else
                {
                    result = result + (key == null ? "NULL" : key.ToString()) + "=" + (value == null ? "NULL" : value.ToString()) + " ";
                }
            }
        }
        return result;
    }

} // StringUtil 
