/*
 * Registers the attached camera with AspectRatioManager on Awake and unregisters it on OnDestroy.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class FixedAspectCamera : MonoBehaviour
{
	void Awake()
	{
		ValvaLor.AspectRatioManager.Inst.AddCamera(GetComponent<Camera>() );
	}

	void OnDestroy()
	{
		ValvaLor.AspectRatioManager.Inst.RemoveCamera(GetComponent<Camera>() );
	}
}
