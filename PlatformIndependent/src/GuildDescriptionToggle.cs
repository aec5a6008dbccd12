/*
 * A guild setting button that caches the game's GuildData in Awake. D-pad left and right presses
 * call PreviousValue and NextValue, and any other event goes to GWButton.
 */
using UnityEngine;

public class GuildDescriptionToggle : GWButton {

	public UILabel NameLabel;

	public GuildData Data { get; private set; }

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		// D-pad presses are always consumed; false is returned only when GWButton also leaves the
		// event unhandled.
		if (controllerEvent.IsPressedEvent && controllerEvent.Button == GameController.Buttons.DPadLeft)
		{
			PreviousValue();
			return true;
		}
		else if (controllerEvent.IsPressedEvent && controllerEvent.Button == GameController.Buttons.DPadRight)
		{
			NextValue();
			return true;
		}
		else if ( base.OnControllerEvent( controllerEvent ) )
		{
			return true;
		}
		return false;
	}

	public void Refresh()
	{
	}

	private void Awake()
	{
		Data = GWGameState.Inst.GuildData;
		Refresh();
	}

	public void NextValue()
	{
	}

	public void PreviousValue()
	{
	}
}
