/*
 * Computes the horizontal heading of a direction as a yaw angle, either 0 to 360 degrees or -180
 * to 180 degrees.
 */
using UnityEngine;

public static class QuaternionExtension {

	public enum HeadingType {
		Degrees360,
		Degrees180
	}

	public static float GetHeadingTo(this Quaternion theQuat, Vector3 incoming, HeadingType headingType = HeadingType.Degrees360)
	{
		Vector3 ignoreElevation = incoming;
		// Dropping y makes the heading depend on horizontal direction only.
		ignoreElevation.y = 0;
		theQuat.SetFromToRotation (Vector3.forward, ignoreElevation.normalized);  // n.b. set the quaternion, not the transform.

    float heading = theQuat.eulerAngles.y;

    if (headingType == HeadingType.Degrees360) {
      return heading;
    } else if (headingType == HeadingType.Degrees180) {
      // A heading of 270 becomes -90, and 180 stays 180.
      if (heading > 180) heading -= 360;
      return heading;
    }
		return heading;
	}
}
