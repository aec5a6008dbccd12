/*
 * Lets a controller step the guild's shield emblem with the D-pad, wrapping within 1 to 16. It
 * shows the choice as a label, then fires OnRefresh so listeners can redraw.
 */
using UnityEngine;

public class ShieldEmblemToggle : GWButton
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
			// The label number is the emblem plus one, so emblem 16 shows [SHIELD_EMBLEM_17].
			string emblemLabel = string.Format("[SHIELD_EMBLEM_{0}]", Data.ShieldEmblem + 1);

			NameLabel.UpdateText(emblemLabel);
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
		Data.ShieldEmblem++;
		// The range here is 1 to 16: stepping past 16 returns to 1, and stepping below 1 goes to
		// 16.
		if(Data.ShieldEmblem > 16)
		{
			Data.ShieldEmblem = 1;
		}
		
		Refresh();
	}
	
	public void PreviousValue()
	{
		Data.ShieldEmblem--;
		if(Data.ShieldEmblem < 1)
		{
			Data.ShieldEmblem = 16;
		}
		
		Refresh();
	}
}
