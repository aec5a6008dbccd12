/*
 * Shows the guild war schedule as one entry per bonus colour, plus a countdown to the next step of
 * the war. Init builds the entries under a sizer when war data is present. Otherwise it hides the
 * schedule and shows the menu's shared not-involved message. RefreshData fills each entry from the
 * schedule array at the same index and links the entries for D-pad navigation. Activate starts a
 * coroutine that rewrites the countdown label every 20 seconds, and Deactivate stops it.
 * OpenSetDayDefenseTeam pushes the menu for picking one day's defense team.
 */
using System;
using System.Collections;
using UnityEngine;
using Dalnorex;

public class GuildWarsMenuTabSchedule : GuildWarsMenuTab
{
	public GuildWarsScheduleEntry ScheduleEntryPrefab;
	public GuildWarsScheduleEntry[] ScheduleEntries;
	public GuildWarsSetDaysDefenseTeamMenu SetDayDefenseTeamMenuPrefab;
	public UILabel NextStepTimeLabel;
	public GWSizer ScheduleEntriesParent;
	public GameObject ScheduleParent;

	private Coroutine TimeRefreshCoroutine;

	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);
		GuildWarsDataClass guildWarsData = GuildWarsData;
		// With no war data, bonuses or schedule, the schedule is hidden and any existing entries
		// are left as they were.
		if (guildWarsData == null || guildWarsData.GuildWarsBonuses == null || guildWarsData.GuildWarsSchedule == null)
		{
			ScheduleParent.SetActive(false);
			GuildWarsMenu.NotInvolvedInCurrentWarMessage.SetActive(true);
			return;
		}
		ScheduleParent.SetActive(true);
		GuildWarsMenu.NotInvolvedInCurrentWarMessage.SetActive(false);
		// Entries are created only on the first successful Init and reused afterwards, so their
		// count comes from the bonus array at that time. For example, 6 bonuses give 6 children,
		// each named "<colour> War Schedule Entry".
		if (ScheduleEntries == null || ScheduleEntries.Length == 0)
		{
			ScheduleEntries = new GuildWarsScheduleEntry[guildWarsData.GuildWarsBonuses.Length];
			for (int i = 0; i < guildWarsData.GuildWarsBonuses.Length; i++)
			{
				ScheduleEntries[i] = ScheduleEntriesParent.gameObject.InstantiateChild<GuildWarsScheduleEntry>(ScheduleEntryPrefab, string.Format("{0} War Schedule Entry", (GemColor)guildWarsData.GuildWarsBonuses[i]));
				ScheduleEntries[i].Init(parent);
			}
			if (ScheduleEntries.Length > 0)
			{
				InitialSelection = ScheduleEntries[0];
			}
		}
		// The sizer re-lays out its children after entries are created or reused.
		ScheduleEntriesParent.ForceRefresh();
	}

	public override void Activate()
	{
		base.Activate();
		TimeRefreshCoroutine = StartCoroutine(UpdateTimeToNextStep());
	}

	public override void Deactivate()
	{
		base.Deactivate();
		if (TimeRefreshCoroutine != null)
		{
			StopCoroutine(TimeRefreshCoroutine);
		}
		TimeRefreshCoroutine = null;
	}

	public override void RefreshData()
	{
		GuildWarsDataClass guildWarsData = GuildWarsData;
		// Unlike Init, this also bails out on an empty schedule array.
		if (guildWarsData == null || guildWarsData.GuildWarsBonuses == null || guildWarsData.GuildWarsSchedule == null || guildWarsData.GuildWarsSchedule.Length == 0)
		{
			ScheduleParent.SetActive(false);
			GuildWarsMenu.NotInvolvedInCurrentWarMessage.SetActive(true);
			return;
		}
		// Both GuildWarsBonuses and GuildWarsSchedule are indexed by entry index, so each must
		// hold at least as many items as ScheduleEntries. Entry i is flagged as current when
		// GuildWarsCurrentDay equals i.
		for (int i = 0; i < ScheduleEntries.Length; i++)
		{
			ScheduleEntries[i].SetEntryData((GemColor)guildWarsData.GuildWarsBonuses[i], GuildData, guildWarsData, guildWarsData.GuildWarsSchedule[i], i, guildWarsData.GuildWarsCurrentDay == i);
			// Each entry after the first is linked to the one above it through DPadUp.
			if (i - 1 >= 0)
			{
				HelperFunctions.LinkControllerButtons(ScheduleEntries[i], ScheduleEntries[i - 1], GameController.Buttons.DPadUp);
			}
		}
		if (ScheduleEntries.Length > 0)
		{
			// Linking the last entry to the first with DPadDown lets downward navigation wrap
			// around.
			HelperFunctions.LinkControllerButtons(ScheduleEntries[ScheduleEntries.Length - 1], ScheduleEntries[0], GameController.Buttons.DPadDown);
		}
		ScheduleEntriesParent.ForceRefresh();
	}

	public void OpenSetDayDefenseTeam(int warIndex)
	{
		// Uses the team saved for this war index when the user's GuildWarsTeams array is long
		// enough, else the general DefenseTeam. For example, with 3 saved teams, warIndex 4 falls
		// back to DefenseTeam.
		int defenseTeamId = ((GWGameState.Inst.UserData.GuildWarsTeams.Length > warIndex) ? GWGameState.Inst.UserData.GuildWarsTeams[warIndex] : GWGameState.Inst.UserData.DefenseTeam);
		GuildWarsSetDaysDefenseTeamMenu.InitData data = new GuildWarsSetDaysDefenseTeamMenu.InitData(defenseTeamId, warIndex);
		Menu.MenuSystem.PushMenu(SetDayDefenseTeamMenuPrefab, null, false, false, data);
	}

	private IEnumerator UpdateTimeToNextStep()
	{
		long diff = 0L;
		long guildWarsStartTime = 0L;
		long guildWarsEndTime = 0L;
		bool guildWarsInProgress = false;
		while (true)
		{
			long currentServerTime = GWGameState.Inst.CurrentServerTime;
			LiveEventsStartEndTime guildWarsStartEndTime = GWGameState.Inst.GetLiveEventStartEndTime(LiveEventsData.EventType.GuildWars);
			guildWarsStartTime = 0L;
			guildWarsEndTime = 0L;
			if (guildWarsStartEndTime != null)
			{
				guildWarsStartTime = guildWarsStartEndTime.StartDateMilliseconds;
				guildWarsEndTime = guildWarsStartEndTime.EndDateMilliseconds;
			}
			// The war counts as running only strictly between start and end. With no live-event
			// times both stay 0, so it is never in progress.
			guildWarsInProgress = currentServerTime > guildWarsStartTime && currentServerTime < guildWarsEndTime;
			GuildWarsDataClass guildWarsData = GuildWarsData;
			if (!guildWarsInProgress)
			{
				// Outside the war, the label counts down to the start time (held in EndTime). The
				// update is deferred to the end of the frame and run on GWGameState's coroutine
				// runner.
				DateTime EndTime = TimeUtil.EpochToDateTime(guildWarsStartTime, true);
				HelperFunctions.DoActionAtEndOfFrame(delegate
				{
					GWGameState.Inst.StartCoroutine(HelperFunctions.SetStartsInLabel(NextStepTimeLabel, EndTime, "[GUILDWARS_STARTS_IN_DAYS]", "[GUILDWARS_STARTS_IN_HOURS]"));
				});
			}
			else
			{
				// Once the next-day time has passed, an error dialog reports the day ending (day
				// below 5) or the week ending, and the loop stops for good.
				if (guildWarsData.GuildWarsNextDayTime - currentServerTime <= 0)
				{
					GuildWarsMenu.ShowGuildWarsNotAvailableErrorDialog((guildWarsData.GuildWarsCurrentDay < 5) ? "[GUILD_WARS_DAY_ENDED]" : "[GUILD_WARS_WEEK_ENDED]");
					break;
				}
				// Job-processing text takes the place of the countdown while the server job runs.
				if (guildWarsData.GuildWarsJobProcessing && !string.IsNullOrEmpty(guildWarsData.JobProcessingText))
				{
					NextStepTimeLabel.TextId(guildWarsData.JobProcessingText);
				}
				else
				{
					diff = guildWarsData.GuildWarsNextDayTime - currentServerTime;
					HelperFunctions.GetTimeRemainingBreakdown(diff, out var nDays, out var nHours, out var nMins);
					// Day -1 shows day 1 starting and day 5 shows the week ending. Other days show
					// the 1-based day number, so day 2 reads as day 3. The day part of the
					// breakdown is not shown.
					if (guildWarsData.GuildWarsCurrentDay == -1)
					{
						NextStepTimeLabel.TextId(LocalizationMgr.GetText("[GUILD_WARS_DAY_STARTS]", 1, nHours, nMins));
					}
					else if (guildWarsData.GuildWarsCurrentDay == 5)
					{
						NextStepTimeLabel.TextId(LocalizationMgr.GetText("[GUILD_WARS_WEEK_ENDS]", nHours, nMins));
					}
					else
					{
						NextStepTimeLabel.TextId(LocalizationMgr.GetText("[GUILD_WARS_DAY_ENDS]", guildWarsData.GuildWarsCurrentDay + 1, nHours, nMins));
					}
				}
			}
			yield return new WaitForSeconds(20f);
		}
	}
}
