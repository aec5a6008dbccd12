/*
 * Fight tab for delve events: builds a DelveMap child from the stored delve progress, routes
 * controller input to it, shows delve points, and cycles localized help tips in a label with
 * fades. Tip 0 is rewritten to match the map state. The tip coroutine is restarted on activation
 * and on progress refresh, and stopped on deactivation. InvasionFightStage is a fight stage button
 * for invasion events that shows stage number, towers, level and fights won.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DelveFightTab : LiveEventsFightTab, DelveMapParent
{
	public UILabel DelvePointsLabel;
	public DelveMap DelveMapPrefab;
	public UILabel HelpText;
	public float CycleTipDisplayTime;
	public float CycleTipFadeTime;
	public string[] CycleTips; // Dynamically gets overriden at times.

	public GameObject MapHolder;
	public DelveMap Map { get; protected set; }

	protected override void InitInfo()
	{
		base.InitInfo();
		InitDelveMap();
	}

	protected void InitDelveMap()
	{
		if (liveEventsData == null)
			return;

		var mapProgress = GWGameState.Inst.GetDelveDataProgress(liveEventsData.Id);
		// Without delve progress no map is built, so Map stays null and controller input goes to
		// the base tab.
		if (mapProgress == null)
			return;

		string name = null;
		Map = MapHolder.InstantiateChild(DelveMapPrefab, name);
		Map.Init(mapProgress, this);
	}

	protected override void SetupButtons()
	{
		base.SetupButtons();

		if (liveEventsData == null)
			return;

		energyRemaining.text = HelperFunctions.LocalizeInt(liveEventsData.Energy);
	}

	public override void Activate()
	{
		base.Activate();

		// The delve help popup opens on every activation until that tutorial step is recorded as
		// done.
		if (!GWGameState.Inst.UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.DelveHelpPopup))
		{
			GWMenuSuperSystem.Inst.LaunchDelveHelpMenu();
		}

		StartCyclingTips();
	}

	public override void Deactivate()
	{
		base.Deactivate();

		if (CycleTipCoroutine != null)
			StopCoroutine(CycleTipCoroutine);
	}

	private void StartCyclingTips()
	{
		if(CycleTipCoroutine != null)
			StopCoroutine(CycleTipCoroutine);
		CycleTipCoroutine = StartCoroutine(SetupCyclingTips());
	}

	private Coroutine CycleTipCoroutine;
	private int CurrentCycleTipIndex;
	private IEnumerator SetupCyclingTips()
	{
		// With nothing to show, the handle is cleared and the coroutine ends.
		if (HelpText == null || CycleTips == null || CycleTips.Length == 0)
		{
			CycleTipCoroutine = null;
			yield break;
		}

		UpdateFirstHelpText();

		CurrentCycleTipIndex = 0;
		HelpText.text = LocalizationMgr.Inst.GetEntry(CycleTips[CurrentCycleTipIndex]);

		// Each cycle shows a tip for CycleTipDisplayTime, fades it out, swaps the text and fades
		// back in. With 5 s display and 0.5 s fades a tip changes every 6 s, and 3 tips run in the
		// order 0, 1, 2, 0.
		while(true)
		{
			yield return new WaitForSeconds(CycleTipDisplayTime);
			iTween.FadeTo(HelpText.gameObject, iTween.Hash("alpha", 0f, "time", CycleTipFadeTime));
			yield return new WaitForSeconds(CycleTipFadeTime);
			CurrentCycleTipIndex = (CurrentCycleTipIndex + 1) % CycleTips.Length;
			HelpText.text = LocalizationMgr.Inst.GetEntry(CycleTips[CurrentCycleTipIndex]);
			iTween.FadeTo(HelpText.gameObject, iTween.Hash("alpha", 1f, "time", CycleTipFadeTime));
			yield return new WaitForSeconds(CycleTipFadeTime);
		}
	}

	protected override void UpdateProgress()
	{
		base.UpdateProgress();

		if (liveEventsData == null)
			return;

		DelvePointsLabel.text = HelperFunctions.LocalizeInt(liveEventsData.GetProgress(LiveEventsData.ScoreType.IndividualScore));
		HelpText.text = string.Empty;

		var mapData = GWGameState.Inst.GetDelveDataProgress(liveEventsData.Id);
		// The map refresh and tip handling run only when both the map and its progress data exist.
		if (Map == null || mapData == null)
			return;

		Map.RefreshMapData(mapData);

		// A non-empty label only has tip 0 refreshed. An empty label restarts the tip cycle, but
		// only while this component is active and enabled.
		if (HelpText != null && HelpText.text != string.Empty)
			UpdateFirstHelpText();
		else if (isActiveAndEnabled)
            StartCyclingTips();
    }


	private void UpdateFirstHelpText()
	{
		if (CycleTips != null && CycleTips.Length > 0)
		{
			var mapData = GWGameState.Inst.GetDelveDataProgress(liveEventsData.Id);
			// Tip 0 follows the map state: once the map reaches InProgress or later it gives the
			// in-progress hint, before that the preparation hint.
			CycleTips[0] = mapData != null && mapData.Status >= DelveDataProgress.State.Progress ? "[DELVE_EVENT_FIGHT_HELP_PROGRESS]" : "[DELVE_EVENT_FIGHT_HELP_PREP]";
			// The label is rewritten only while tip 0 is the one on screen.
			if (CurrentCycleTipIndex == 0)
				HelpText.text = LocalizationMgr.Inst.GetEntry(CycleTips[CurrentCycleTipIndex]);
		}
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		// When a map is present it receives every controller event and its answer is returned, so
		// the base tab never sees the event.
		if (Map != null)
			return Map.OnControllerEvent(controllerEvent);
		return base.OnControllerEvent(controllerEvent);
	}

	GWMenu DelveMapParent.GetParentMenu()
	{
		return Menu;
	}
}

public class InvasionFightStage : LiveEventsFightStage
{
	public UILabel Stage;
	public UILabel Subtitle;
	public UITexture StageIcon;
	public UIProgressBar ProgressBar;
	public GameObject ProgressBarHolder;
	public UILabel ProgressText;
	public UILabel StageLevel;
	public UILabel StageNumOfTowers;

	private LiveEventsData eventData;
	private LiveEventsReward eventReward;

	
	public override void Init(LiveEventsData eventsData, LiveEventsReward eventsReward, Action callback) 
	{
		if (eventsData == null || eventsReward == null)
			return;

		eventData = eventsData;
		eventReward = eventsReward;

		// The fields are set before base.Init because base.Init calls the overridden
		// UpdateProgress, which reads eventReward.
		base.Init(eventData, eventReward, callback);

		InitInfo();
	}

    /// <summary>
    /// Index is zero-based: Index 0 shows stage 1 and the [INVASION_STAGE_0] subtitle.
    /// </summary>
    private void InitInfo()
    {
		// Stage (stage #)
		Stage.TextId("[STAGE_N]", HelperFunctions.LocalizeInt(eventReward.Index + 1));
		// Subtitle (Cyclops King, etc.)
		Subtitle.TextId(string.Format("[INVASION_STAGE_{0}]", eventReward.Index));
		// Number of towers
		StageNumOfTowers.text = HelperFunctions.LocalizeInt(eventReward.Towers);
    }

    public override void UpdateProgress(LiveEventsData eventsData, LiveEventsReward eventsReward)
	{
		if (eventsData == null || eventsReward == null)
			return;
		
		base.UpdateProgress(eventsData, eventsReward);

		int fightsWon = eventsData.GetProgressForStage(eventsReward.Index, true);
		int fightsInStage = eventsData.GetFightsForStage(eventsReward.Index);
		// Current Progress Bar
		ProgressBar.value = Mathf.Clamp01((float)eventsReward.Current / (float)eventsReward.Total);
		// Fights Won
		ProgressText.text = string.Format("{0}/{1}", fightsWon, fightsInStage);
		// Level of tower
		StageLevel.text = HelperFunctions.LocalizeInt(eventsReward.Level);

		// Only the Active stage shows its progress bar; other stages show the subtitle instead.
		bool activeStage = eventsReward.State == LiveEventsReward.RewardState.Active;
		ProgressBarHolder.gameObject.SetActive(activeStage);
		Subtitle.gameObject.SetActive(!activeStage);

		// The last stage (for example index 3 of 4 stages) hides the bar, shows the subtitle and
		// takes its level from NextBattle.
		if (eventReward.Index == eventsData.StageArray.Length - 1)
		{
			ProgressBarHolder.SetActive(false);
			Subtitle.gameObject.SetActive(true);
			StageLevel.text = HelperFunctions.LocalizeInt(eventsData.NextBattle.Level);
		}
	}

}
