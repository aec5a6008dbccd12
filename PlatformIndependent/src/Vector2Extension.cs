/*
 * Vector2 helpers for resizing, parsing and mapping onto the XZ plane, plus a NaN sentinel that
 * stands for a missing vector.
 */
using UnityEngine;
using System;
using System.Globalization;

public static class Vector2Extension
{
    /// <summary>
    /// A struct cannot be null and NaN compares unequal, so IsNull tests the components instead of
    /// comparing against this value.
    /// </summary>
    public static readonly Vector2 NullVector = new Vector2(float.NaN, float.NaN);

    public static Vector2 ScaledToMagnitude(this Vector2 theVector, float magnitude)
    {
        return theVector.normalized * magnitude;
    }

    public static Vector2 ClampedToMagnitude(this Vector2 theVector, float maxMagnitude)
    {
        // (3,4) with a maximum of 2.5 becomes (1.5,2); shorter vectors are returned as they are.
        return (theVector.magnitude > maxMagnitude) ? ScaledToMagnitude(theVector, maxMagnitude) : theVector;
    }

    public static bool IsNull(this Vector2 theVector)
    {
        return float.IsNaN(theVector.x) || float.IsNaN(theVector.y);
    }

    public static Vector2 FromString(this Vector2 theVector, string input)
    {
        string nextInput = input.Trim(new char[] { ' ', '(', ')' }).Replace(" ", string.Empty);
        string[] lines = nextInput.Split(',');
        float x, y;
        // Extra components are ignored, so "(1,2,3)" gives (1,2). Any parse failure returns the
        // input unchanged.
        if (lines.Length >= 2
            && float.TryParse(lines[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
            && float.TryParse(lines[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
        {
            theVector.x = x;
            theVector.y = y;
            return theVector;
        }

        return theVector;
    }

    /// <summary>
    /// Maps y onto z: (3,4) becomes (3,y,4).
    /// </summary>
    public static Vector3 ToVector3XZ(this Vector2 theVector, float y=0)
    {
        return new Vector3(theVector.x, y, theVector.y);
    }

}
