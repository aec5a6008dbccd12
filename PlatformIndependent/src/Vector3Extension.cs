/*
 * Adds Vector3 extension helpers for flat XZ-plane work and magnitude scaling, plus a NaN-filled
 * sentinel that IsNull detects.
 */
using UnityEngine;

public static class Vector3Extension
  {
    /// <summary>
    /// Test for this with IsNull; a NaN in any one component counts as null.
    /// </summary>
    public static readonly Vector3 NullVector = new Vector3(float.NaN, float.NaN, float.NaN);

    /// <summary>
    /// Distance across the XZ plane only; height differences are ignored.
    /// </summary>
    public static float PlanerDistanceTo(this Vector3 theVector, Vector3 a)
    {
      return Mathf.Sqrt(Mathf.Pow(theVector.x - a.x, 2) + Mathf.Pow(theVector.z - a.z, 2));
    }
		
		public static Vector3 ScaledToMagnitude(this Vector3 theVector, float magnitude)
		{
			return theVector.normalized * magnitude;
		}
		
		public static Vector3 ClampedToMagnitude(this Vector3 theVector, float maxMagnitude)
		{
			// Only vectors longer than maxMagnitude are rescaled, so (6,8,0) with a maximum of 5
			// becomes (3,4,0).
			return (theVector.magnitude > maxMagnitude) ? ScaledToMagnitude(theVector, maxMagnitude) : theVector;
		}
		
		public static bool IsNull(this Vector3 theVector)
		{
			return float.IsNaN (theVector.x) || float.IsNaN (theVector.y) || float.IsNaN (theVector.z);
		}
		
		public static Vector3 SwapYZ(this Vector3 theVector)
		{
			// Vector3 is a struct, so the swap changes only this copy and leaves the caller's
			// vector as it was.
			float placeholder = theVector.z;
			theVector.z = theVector.y;
			theVector.y = placeholder;
			return theVector;
		}
		
		public static Vector2 XZ(this Vector3 theVector)
		{
			return new Vector2(theVector.x, theVector.z);
		}

  }
