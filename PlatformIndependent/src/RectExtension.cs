/*
 * Parses four comma-separated numbers into a Rect's x, y, width and height, using the invariant
 * culture. It accepts a bare list or a parenthesised form with x:, y:, width: and height: labels.
 * Malformed input returns the given Rect unchanged.
 */
using UnityEngine;
using System;
using System.Globalization;

public static class RectExtension
{
	public static Rect FromString(this Rect theRect, string input)
	{
		string nextInput = input;
		if (!string.IsNullOrEmpty(nextInput))
		{
			if (nextInput.StartsWith ("(")) {
				// For example, "(x:1.00, y:2.00, width:3.00, height:4.00)" ends up as
				// "1.00,2.00,3.00,4.00" once spaces are removed.
				nextInput = nextInput.Replace ("(", string.Empty).Replace (")", string.Empty).Replace ("x:", string.Empty).Replace ("y:", string.Empty).Replace ("width:", string.Empty).Replace ("height:", string.Empty);
			}

			string[] parameters = nextInput.Replace(" ", string.Empty).Split(',');
			float x, y, width, height;
			if (parameters.Length == 4
				&& float.TryParse(parameters[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out x)
				&& float.TryParse(parameters[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out y)
				&& float.TryParse(parameters[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out width)
				&& float.TryParse(parameters[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out height))
			{
				// theRect is a copy, so callers must use the returned value.
				theRect.x = x;
				theRect.y = y;
				theRect.width = width;
				theRect.height = height;
			}
		}
		return theRect;
	}
}
