/*
 * Lets D-pad left and right cycle the guild's player level requirement through the allowed values
 * from the game features. The current value is shown, localized, in NameLabel. Awake caches the
 * GuildData and the list of values before the first Refresh, and other input goes to GWButton.
 */
using UnityEngine;

public class GuildLevelRequirementToggle : GWButton {

	public UILabel NameLabel;

	public GuildData Data { get; private set; }

	protected int[] LevelRequirements;

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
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
		if (Data != null)
		{
			NameLabel.TextId( LocalizationMgr.Inst.LocalizeInt( Data.PlayerLevelRequirement ));
		}
	}

	private void Awake()
	{
		Data = GWGameState.Inst.GuildData;
		LevelRequirements = GWGameState.Inst.Features.GetGuildLevelRequirement();
		Refresh();
	}

	public void NextValue()
	{
		SetNextValue(1);
	}

	public void PreviousValue()
	{
		SetNextValue(-1);
	}

	protected void SetNextValue(int dir)
	{
		// Stepping starts from the closest allowed value, so a requirement not in the list snaps
		// to it. Adding the length keeps the index non-negative and the modulo wraps it: with 4
		// entries, back from index 0 gives 3 and forward from 3 gives 0.
		var currentIndex = HelperFunctions.ClosestIndex(ref LevelRequirements, Data.PlayerLevelRequirement);
		int nextIndex = (currentIndex + dir + LevelRequirements.Length) % LevelRequirements.Length;
		Data.PlayerLevelRequirement = LevelRequirements[nextIndex];
		Refresh();
	}
}
