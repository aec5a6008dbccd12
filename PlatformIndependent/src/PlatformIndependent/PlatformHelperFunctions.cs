/*
 * Static helpers shared by the platform layer: coroutine wrappers that run a callback at the end
 * of the frame or after a delay, random values, a table from long language names to two-letter
 * codes, hand-built JSON fragments, placeholder substitution in localised text, time stamps and
 * boxed-type checks. The coroutine wrappers run on PlatformManager.Inst unless a host behaviour is
 * given, so PlatformManager must exist before they are called. The static Random and
 * WaitForEndOfFrame instances are shared by every caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PlatformIndependent
{
	public static class PlatformHelperFunctions
	{
		/// <summary>
		/// One instance is reused for every end-of-frame wait, here and in UtilityManager's
		/// screenshot coroutines, instead of allocating a new one per yield.
		/// </summary>
		public static WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();

		/// <summary>
		/// The coroutine lives on PlatformManager.Inst, so it stops if that behaviour is disabled
		/// or destroyed before the frame ends. A null action just waits and does nothing.
		/// </summary>
		public static Coroutine DoActionAtEndOfFrame( Action action )
		{
			return PlatformManager.Inst.StartCoroutine( DoActionAtEndOfFrameCoroutine( action ) );
		}

		public static IEnumerator DoActionAtEndOfFrameCoroutine( Action action )
		{
			yield return waitForEndOfFrame;

			if ( action != null )
			{
				action();
			}
		}

		public static Coroutine DoActionAfterDelay( Action action, float delay )
		{
			return PlatformManager.Inst.StartCoroutine( DoActionAfterDelayCoroutine( action, delay ) );
		}

		/// <summary>
		/// Running on parentBehaviour ties the delay to that object's lifetime: disabling or
		/// destroying it stops the coroutine, and the action never runs. A null parent falls back
		/// to PlatformManager.
		/// </summary>
		public static Coroutine DoActionAfterDelay( MonoBehaviour parentBehaviour, Action action, float delay )
		{
			if ( parentBehaviour == null )
			{
				return DoActionAfterDelay( action, delay );
			}

			return parentBehaviour.StartCoroutine( DoActionAfterDelayCoroutine( action, delay ) );
		}

		public static IEnumerator DoActionAfterDelayCoroutine( Action action, float delay )
		{
			// WaitForSeconds counts scaled time, so while Time.timeScale is 0 the action does not
			// fire.
			yield return new WaitForSeconds( delay );

			if ( action != null )
			{
				action();
			}
		}


		public static System.Random CachedRandom = new System.Random();

		public static ulong RandomLong()
		{
			// Eight random bytes are reinterpreted in the machine's byte order, so any value in
			// the full ulong range can come back.
			byte[] buffer = new byte[8];
			CachedRandom.NextBytes( buffer );
			return BitConverter.ToUInt64( buffer, 0 );
		}

		/// <summary>
		/// Keys are lower-case long names. Several keys share a code: brazilian and portuguese both
		/// give PT, and schinese and tchinese both give ZH.
		/// </summary>
		public static readonly Dictionary<string, string> LanguageCodeDictionary =
			new Dictionary<string, string>()
			{
				{"brazilian", "PT"},
				{"bulgarian", "BG"},
				{"czech", "CS"},
				{"danish", "DA"},
				{"dutch", "NL"},
				{"english", "EN"},
				{"finnish", "FI"},
				{"french", "FR"},
				{"german", "DE"},
				{"greek", "EL"},
				{"hungarian", "HU"},
				{"italian", "IT"},
				{"japanese", "JA"},
				{"koreana", "KO"},
				{"norwegian", "NO"},
				{"polish", "PL"},
				{"portuguese", "PT"},
				{"romanian", "RO"},
				{"russian", "RU"},
				{"schinese", "ZH"},
				{"spanish", "ES"},
				{"swedish", "SV"},
				{"tchinese", "ZH"},
				{"thai", "TH"},
				{"turkish", "TR"},
				{"arabic", "AR"},
				{"ukrainian", "UK"}
			};


		// JSON utility functions

		public static string CreateJSONVariable( string key, string value )
		{
			// Produces a single key/value pair without braces. For key a and value b the text is
			// "a" : "b"; the numeric overloads below leave the value unquoted, e.g. "a" : 5.
			return string.Format( "\"{0}\" : \"{1}\"", key, value );
		}

		public static string CreateJSONVariable( string key, int value )
		{
			return string.Format( "\"{0}\" : {1}", key, value );
		}

		public static string CreateJSONVariable( string key, uint value )
		{
			return string.Format( "\"{0}\" : {1}", key, value );
		}

		public static string CreateJSONVariable( string key, long value )
		{
			return string.Format( "\"{0}\" : {1}", key, value );
		}

		public static string CreateJSONVariable( string key, ulong value )
		{
			return string.Format( "\"{0}\" : {1}", key, value );
		}

		/// <summary>
		/// Formats localised text with the passed in parameters. Replaces ALL instances of %1 with the parameter[0] value, %2 to parameter[1] etc...
		/// </summary>
		public static string FormatLocalisedText( string originalText, string[] parameters )
		{
			if ( parameters == null )
			{
				return originalText;
			}

			// Parameter i is written over both the %k and {k} placeholders, where k = i + 1. For
			// example, "Hi %1, {2} left" with ["Ann", "3"] becomes "Hi Ann, 3 left". A null entry
			// removes its placeholders.
			string updatedText = originalText;
			for ( int i = 0; i < parameters.Length; i++ )
			{
				string key = string.Format( "%{0}", i + 1 );
				string secondKey = string.Format( "{{{0}}}", i + 1 );

				string value = parameters[i] == null ? string.Empty : parameters[i].ToString();

				updatedText = updatedText.Replace( key, value );
				updatedText = updatedText.Replace( secondKey, value );
			}

			return updatedText;
		}

		public static string GetLanguageCodeISO639Dash1( string longLanguageName )
		{
			// Lookup uses the dictionary's default case-sensitive comparison, so "English" is not
			// found. Every unmatched name yields "EN", and a null name makes ContainsKey throw.
			if ( LanguageCodeDictionary.ContainsKey( longLanguageName ) )
			{
				return LanguageCodeDictionary[longLanguageName];
			}

			return "EN";
		}

		// Utility functions for dealing with time

		public static int GetCurrentEpochTime()
		{
			// Truncates the fractional part of the seconds elapsed in UTC since the Unix epoch.
			return (int)GetCurrentEpochTimeSpan().TotalSeconds;
		}

		public static TimeSpan GetCurrentEpochTimeSpan()
		{
			DateTime epoch = new System.DateTime( 1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc );
			TimeSpan timeSinceEpoch = DateTime.UtcNow - epoch;
			return timeSinceEpoch;
		}

		public static string GetCurrentFormattedTimeString()
		{
			return GetCurrentFormattedTimeString( DateTime.Now );
		}

		public static string GetCurrentFormattedTimeString( DateTime dateTime )
		{
			// Gives eighteen digits with no separators, running from the year down to four
			// fractional-second digits, so these strings sort in time order. The parameterless
			// overload passes local time.
			return dateTime.ToString( "yyyyMMddHHmmssffff" );
		}

		// Object helper functions
		public static bool IsObjectBool( object checkObj )
		{
			return ( checkObj is bool );
		}

		public static bool IsObjectInt( object checkObj )
		{
			// Only the four boxed types int, long, byte and short count; unsigned types, sbyte and
			// char return false.
			return ( ( checkObj is int ) || ( checkObj is long ) || ( checkObj is byte ) || ( checkObj is short ) );
		}

		public static bool IsObjectFloat( object checkObj )
		{
			return ( ( checkObj is float ) || ( checkObj is double ) || ( checkObj is decimal ) );
		}

		// Random String functions
		public static string GenerateRandomString( int length = 12 )
		{
			string result = String.Empty;
			// The pool leaves out I, O, l and 0. Random.Range with int arguments excludes the
			// upper bound, so every index is valid. A length of zero or less yields an empty
			// string.
			string pool = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz123456789";

			for ( int i = 0; i < length; i++ )
			{
				result += pool[UnityEngine.Random.Range( 0, pool.Length )];
			}

			return result;
		}
	}
}
