using UnityEngine;

/// <summary>
/// A static class holding various camera functions
/// </summary>
public static class CameraExtension
{
	public enum Normal
	{
		Back,

		Up

	}

	/// <summary>
	/// Projects a screen position onto a target transform
	/// </summary>
	/// <returns>The point to local transform space.</returns>
	/// <param name="targetCamera">Target camera</param>
	/// <param name="screenPos">Screen position to get</param>
	/// <param name="targetTransform">Target the needs matching depth</param>
	/// <param name="normal">What normal vector to use: back or up</param>
	public static Vector3 ScreenPointToLocalPoint(this Camera targetCamera, Vector3 screenPos, Transform targetTransform, Normal normal = Normal.Back)
	{
		Vector3 dir;

		switch (normal)
		{
			case Normal.Back:
				dir = -targetTransform.forward;
				break;

			case Normal.Up:
				dir = targetTransform.up;
				break;

			default:
				dir = -targetTransform.forward;
				break;
		}

		Ray camRay = targetCamera.ScreenPointToRay(screenPos);
		Plane TransformPlane = new Plane(dir, targetTransform.position);
		float rayDistance;
		// If the ray is parallel to the plane, Raycast gives a distance of 0, so the result is the
		// camera ray's origin. A plane behind the camera gives a negative distance, which still
		// yields a point behind the camera.
		TransformPlane.Raycast(camRay, out rayDistance);
		Vector3 globalPos = camRay.origin + camRay.direction * rayDistance;
		Vector3 localPos = targetTransform.InverseTransformPoint(globalPos);

		return localPos;
	}
}
