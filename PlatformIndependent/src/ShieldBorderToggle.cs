/*
 * Lets a controller cycle the guild's shield frame colour: D-pad left and right step
 * GuildData.ShieldFrameColor through 0 to ColorsAvailable - 1 with wraparound. Each change
 * relabels the button and fires OnRefresh so listeners can redraw.
 */
using System;
using UnityEngine;

public class ShieldBorderToggle : GWButton
{
	public UILabel NameLabel;
	
	public System.Action OnRefresh;
	
	public GuildData Data
	{
		get;
		private set;
	}
	
	public void Refresh()
	{
		if (Data != null)
		{
			// The label uses the 1-based colour, so colour 0 gives [SHIELD_RIM_1].
			string rimColor = string.Format("[SHIELD_RIM_{0}]", Data.ShieldFrameColor + 1);
			NameLabel.UpdateText(rimColor);
		}
		
		if (OnRefresh != null)
		{
			OnRefresh();
		}
	}

	void OnEnable()
	{
		Data = GWGameState.Inst.GuildData;
		Refresh();
	}
	
	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if (controllerEvent.IsPressedEvent)
		{
			if (controllerEvent.Button == GameController.Buttons.DPadLeft)
			{
				PreviousValue();
				return true;
			}

			if (controllerEvent.Button == GameController.Buttons.DPadRight)
			{
				NextValue();
				return true;
			}
		}
		
		if (base.OnControllerEvent(controllerEvent))
		{
			return true;
		}
		
		return false;
	}
	
	public void NextValue()
	{
		// Writes straight into the GuildData taken from game state in OnEnable; with 8 colours
		// available, stepping up from 7 wraps to 0.
		Data.ShieldFrameColor++;
		if (Data.ShieldFrameColor >= GuildShieldMgr.Inst.ColorsAvailable)
		{
			Data.ShieldFrameColor = 0;
		}
		
		Refresh();
	}
	
	public void PreviousValue()
	{
		Data.ShieldFrameColor--;
		if (Data.ShieldFrameColor < 0)
		{
			Data.ShieldFrameColor = GuildShieldMgr.Inst.ColorsAvailable -1;
		}
		
		Refresh();
	}	
}
