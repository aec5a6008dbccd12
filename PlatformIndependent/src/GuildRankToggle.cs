/*
 * Displays one guild rank: a title chosen by the guild's RankTitle and this component's RankIndex,
 * and the rank's member count out of its maximum, refreshed every frame. D-pad left and right step
 * RankTitle through 0 to 9, wrapping at both ends. Any other input goes to GWButton.
 */
using System;
using UnityEngine;

public class GuildRankToggle : GWButton 
{
	public UILabel NameLabel;
	public UILabel CountLabel;
	public int RankIndex = 0;
	public GuildData Data { get; private set; }

	void Awake()
	{
		Data = GWGameState.Inst.GuildData;
		Refresh();
	}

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

	protected override void Update()
	{
		base.Update();
		Refresh();
	}

	public void Refresh()
	{
		if (Data == null)
		{
			return;
		}

		// The text id uses RankIndex minus one: RankTitle 2 with RankIndex 1 gives
		// [GUILDRANK_2_0].
		string rankName = String.Format("[GUILDRANK_{0}_{1}]", Data.RankTitle, RankIndex - 1);
		NameLabel.UpdateText( rankName );

		// Counts come from the game state's current GuildData, looked up again here rather than
		// through Data.
		GuildData GuildData = GWGameState.Inst.GuildData;
		if ( null == GuildData )
		{
			return;
		}

		int curRankCount = 0;
		int maxRankCount = 0;
		// Only RankIndex values from 1 to 5 pick a rank's counts; any other value shows 0/0.
		if ( 1 == RankIndex )
		{
			curRankCount = GuildData.Rank1Members;
			maxRankCount = GuildData.Rank1Max;
		}
		else if ( 2 == RankIndex )
		{
			curRankCount = GuildData.Rank2Members;
			maxRankCount = GuildData.Rank2Max;
		}
		else if ( 3 == RankIndex )
		{
			curRankCount = GuildData.Rank3Members;
			maxRankCount = GuildData.Rank3Max;
		}
		else if ( 4 == RankIndex )
		{
			curRankCount = GuildData.Rank4Members;
			maxRankCount = GuildData.Rank4Max;
		}
		else if ( 5 == RankIndex )
		{
			curRankCount = GuildData.Rank5Members;
			maxRankCount = GuildData.Rank5Max;
		}

		CountLabel.TextId(string.Format("{0}/{1}", curRankCount, maxRankCount));
	}

	public void NextValue()
	{
		Data.RankTitle++;
		if (Data.RankTitle > 9)
		{
			Data.RankTitle = 0;
		}
		Refresh();
	}

	public void PreviousValue()
	{
		Data.RankTitle--;
		if (Data.RankTitle < 0)
		{
			Data.RankTitle = 9;
		}
		Refresh();
	}
}
