/*
 * Debug menu tab that builds cheat entries for the server time offset, live event rewards and
 * Guild Wars state, and rewrites a status label every frame. Init builds the entries once, and
 * Activate scrolls the list back to its first entry and selects it for controller input. When the
 * offset group fires, it reads the chosen days and hours, closes the debug menu, then runs a
 * coroutine on the game state object. That coroutine shows a timed dialog, submits the offset in
 * seconds under a loading screen and may reload the main scene. Guild Wars buttons send a named
 * command through GWSimpleLoader; the other buttons go through GWSubmitCheatLoader.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class DebugTabMenuLiveEventsTab : DebugTabMenuTab
{
	public UILabel StatusText;

	//---------------------------------------//



	#region GWMenuElement Overrides
	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);

		InitializeCheatEntries();
	}

	public override void Activate()
	{
		base.Activate();

		RefreshCheatsList(0);
		SelectFirstElementForController();
	}
	#endregion



	#region MonoBehaviour Overrides
	public void Update()
	{
		DrawStatus();
	}
	#endregion



	#region Private
	private void InitializeCheatEntries()
	{
		// Integer division truncates toward zero, so days and hours share the sign of the offset:
		// 183600 s gives 2 days and 3 hours, and -90000 s gives -1 day and -1 hour.
		int days = GWGameState.Inst.UserData.UnixDateOffset / 60 / 60 / 24;
		int hours = (GWGameState.Inst.UserData.UnixDateOffset - (days * 60 * 60 * 24)) / 60 / 60;
		int daysSelection = 0;
		int hoursSelection = 0;

		List<string> daysOptions = new List<string>();
		// The list holds -999 to 998, and the entry matching the current days becomes the default;
		// 2 days selects index 1001. If the offset is outside that range, the default stays at
		// index 0 ("-999").
		for (int i = -999; i < 999; i++)
		{
			if (i == days)
			{
				daysSelection = daysOptions.Count;
			}

			daysOptions.Add(i.ToString());
		}

		List<string> hoursOptions = new List<string>();
		for (int i = -24; i < 24; i++)
		{
			if (i == hours)
			{
				hoursSelection = hoursOptions.Count;
			}

			hoursOptions.Add(i.ToString());
		}

		// SetUnixDateOffset reads the group's entries by position, so the days list must stay
		// first and the hours list second.
		CheatEntryGroup unixTimeOffsetEntryGroup = new CheatEntryGroup(SetUnixDateOffset);

		unixTimeOffsetEntryGroup.AddEntry(CreateCheatEntryList("Offset Days", daysOptions, daysSelection, null));
		unixTimeOffsetEntryGroup.AddEntry(CreateCheatEntryList("Offset Hours", hoursOptions, hoursSelection, null));
		unixTimeOffsetEntryGroup.AddEntry(CreateCheatEntryButton("Set Server Time Offset", null, string.Empty));

		CreateCheatEntryButton("Get Live Event Energy", GetLiveEventEnergy, null);
		CreateCheatEntryButton("Get Tower of Doom scrolls", GetTowerOfDoomScrolls, null);

		CreateCheatEntryButton("Progress Guild Wars to the next day", ProgressGuildWarsNextDay, null);
		CreateCheatEntryButton("Reset Guild Wars", ResetGuildWarsCheat, null);
		CreateCheatEntryButton("Force End Guild Wars Week", ForceEndGuildWarsWeek, null);
		CreateCheatEntryButton("Enable 1 hour Guild Wars Days", EnableOneHrGuildWarsDays, null);
		CreateCheatEntryButton("Resume regular Guild Wars day times", ResumeRegularGuildWarsDays,
			"Activating Guild Wars cheats will change the state of Guild Wars on the dev server for all users");
	}

	private void DrawStatus()
	{
		// Unity's object bool check skips an unassigned or destroyed label.
		if (StatusText)
		{
			StatusText.text = GetStatusText();
		}
	}

	private string GetStatusText()
	{
		if (GWGameState.Inst.UserData == null)
		{
			return string.Empty;
		}

		string status = string.Empty;

		//--[Server time offset]---//
		int unixDateAbsoluteOffset = Math.Abs(GWGameState.Inst.UserData.UnixDateOffset); // We'll use the abs value and prepend the sign string

		// Splits the absolute offset one unit at a time: 90061 s leaves 1 s, then 1 m, then 1 h,
		// then 1 d, shown as "- 1d 1h 1m 1s" for a negative offset.
		int seconds = unixDateAbsoluteOffset % 60;
		unixDateAbsoluteOffset = (unixDateAbsoluteOffset - seconds) / 60;

		int minutes = unixDateAbsoluteOffset % 60;
		unixDateAbsoluteOffset = (unixDateAbsoluteOffset - minutes) / 60;

		int hours = unixDateAbsoluteOffset % 24;
		unixDateAbsoluteOffset = (unixDateAbsoluteOffset - hours) / 24;

		int days = unixDateAbsoluteOffset;

		status += string.Format("Server time offset:\t {0} {1}d {2}h {3}m {4}s\n", GWGameState.Inst.UserData.UnixDateOffset < 0 ? "-" : string.Empty, days, hours, minutes, seconds);
		status += string.Format("Server time:\t = {0}\n", GWGameState.Inst.ServerTime);

		status += "\n" + GetActiveLoadersStrings();

		return status;
	}

	private void SetUnixDateOffset(List<CheatEntry> cheatEntries)
	{
		// Entries are taken by index in the order AddEntry added them.
		CheatEntryList days = cheatEntries[0] as CheatEntryList;
		CheatEntryList hours = cheatEntries[1] as CheatEntryList;

		int result = int.MinValue;
		// The options were built from integers, so parsing normally succeeds; a failed parse falls
		// back to 0.
		bool parsed = int.TryParse(days.Options[days.SelectionIndex], out result);
		int daysOffset = (parsed ? result : 0);

		result = int.MinValue;
		parsed = int.TryParse(hours.Options[hours.SelectionIndex], out result);
		int hoursOffset = (parsed ? result : 0);

		GWMenuSuperSystem.Inst.DebugMenuSystem.PopActiveMenu(true);

		// The coroutine runs on GWGameState.Inst rather than on this tab, so it does not depend on
		// this tab's object staying active after the menu is popped.
		GWGameState.Inst.StartCoroutine(SetUnixDateTimeOffsetAsync(daysOffset, hoursOffset));
	}

	protected IEnumerator SetUnixDateTimeOffsetAsync(int nDays, int nHours)
	{
		bool hasResult = false;
		bool shouldReload = false;

		yield return MessageDialog.ShowTimedMessage("Notice", "Game needs to be restarted to properly apply the 'Time Offset' changes to be [6DFFFCFF]" + nDays + " Days[-], [F56DFFFF]" + nHours + " Hours[-] Offset.\n" +
			"Cancelling will not break the game, but the game will not function 100% as intended.\n Restarting in %1", 15,
			"Restart Now!", "Cancel",
			(int result) =>
			{
				hasResult = true;
				// Any dialog result other than 1 requests a scene reload after the offset is
				// submitted.
				shouldReload = !(result == 1);
			});
		// Waits until the dialog callback has actually reported a result before submitting
		// anything.
		while (!hasResult)
		{
			yield return null;
		}

		// The offset is sent in seconds: 2 days and -3 hours give 45 hours, which is 162000
		// seconds.
		int nTotalHours = nDays * 24 + nHours;
		int nTotalSecs = nTotalHours * 60 * 60;

		// The request completes under the loading screen before any reload, so the reloaded scene
		// sees the new offset.
		yield return Menu.DoWithLoadingScreen(GWSubmitCheatLoader.DoRequest("setunixdateoffset", nTotalSecs));

		// Data is fresh, so reload the scene...
		if (shouldReload)
		{
			yield return HelperFunctions.ReloadMainSceneSafe();
		}
	}

	private void ProgressGuildWarsNextDay()
	{
		ProgressGuildWarsCheat("guildwars_nextstep");
	}

	private void GetLiveEventEnergy()
	{
		GWSubmitCheatLoader.DoRequest("liveeventenergy");
	}

	private void GetTowerOfDoomScrolls()
	{
		GWSubmitCheatLoader.DoRequest("liveeventscrollstowerofdoom");
	}

	private void ResetGuildWarsCheat()
	{
		ProgressGuildWarsCheat("guildwars_reset");
	}

	private void ForceEndGuildWarsWeek()
	{
		ProgressGuildWarsCheat("guildwars_endweek");
	}

	private void EnableOneHrGuildWarsDays()
	{
		ProgressGuildWarsCheat("guildwars_timedtest_start");
	}

	private void ResumeRegularGuildWarsDays()
	{
		ProgressGuildWarsCheat("guildwars_timedtest_end");
	}

	private void ProgressGuildWarsCheat(string cheat)
	{
		// Every Guild Wars cheat goes through the same "guild_wars_progress" action, with the
		// cheat name as its only "Name" parameter.
		Dictionary<string, object> curCommand = new Dictionary<string, object>();
		curCommand.Add("Name", cheat);

		GWSimpleLoader.LoadAction("guild_wars_progress", curCommand);
	}
	#endregion
}
