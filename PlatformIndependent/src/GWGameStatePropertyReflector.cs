/*
 * Sets the reflected target to the game-state singleton when none is set, and reports whether a
 * target exists.
 */
#region References
using UnityEngine;
#endregion

public class GWGameStatePropertyReflector : GWObjectPropertyReflector
{
	public override bool DetermineTargetObject()
	{
		if ( TargetObject == null )
		{
			TargetObject = GWGameState.Inst;
		}

		return TargetObject != null;
	}
}
