/*
 * Forwards GammaValue reads and writes to GWGameState.Inst, which must exist.
 */
using UnityEngine;

public class GammaSettingsProxy : MonoBehaviour
{
	public float GammaValue
	{
		set
		{
			GWGameState.Inst.GammaValue = value;
		}

		get
		{
			return GWGameState.Inst.GammaValue;
		}
	}
}
