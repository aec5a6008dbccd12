/*
 * Exposes one scene-placed instance through a static Inst, set in Awake, so other code can read
 * debug options.
 */
using UnityEngine;

public class DebugConfig : MonoBehaviour
{
	public static DebugConfig Inst { get; private set; }

	public bool AllowResponsesFromFiles;

	public string UserName = "DEBUG_USERNAME_PLACEHOLDER";
	public string Password = "DEBUG_PASSWORD_PLACEHOLDER";

	private void Awake()
	{
		Inst = this;
	}

	public static bool GetAllowResponsesFromFiles()
	{
		// Returns false until an instance has awoken.
		if ( Inst == null ) return false;
		return Inst.AllowResponsesFromFiles;
	}
}
