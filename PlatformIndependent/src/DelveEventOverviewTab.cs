/*
 * Overview tab for delve events: shows the event's gacha troop art, the kingdom backdrop and the
 * faction name. It replaces the base progress, damage, battle-count and energy-timer displays with
 * delve-specific versions. Progress comes from the current reward stage when one exists, and
 * otherwise from the battle index.
 */
using System;
using UnityEngine;

public class DelveEventOverviewTab : LiveEventsOverviewTab
{
	public UILabel CurrentPointsLabel;
	public UILabel FactionNameLabel;
	public UITexture TroopImage;
	public UITexture[] ButtonBackgrounds;
	public SetKingdomBackdrop KingdomBackdropSetter;

	private GWTroopData GachaTroopData;

	protected override void InitInfo()
	{
		if (liveEventsData == null)
			return;

		base.InitInfo();

		GachaTroopData = GWTroopDataMgr.Inst.GetTroopData(liveEventsData.GachaTroop);
		if(GachaTroopData != null)
			TroopImage.SetTextureName(HelperFunctions.GetTroopTextureFilePath(GachaTroopData.FileBase), false, true, default(Rect), () => { TroopImage.FitInWidget(HelperFunctions.GetTroopTextureFilePath(GachaTroopData.FileBase), GachaTroopData.FileBase, GWTextureManager_UITextureExtensions.HorizontalAnchor.Left, GWTextureManager_UITextureExtensions.VerticalAnchor.Bottom, false); }, false);

		SetBackgrounds(ButtonBackgrounds, BackgroundArea, "Delve");
		// CurrentKingdomId is set to the event kingdom before the backdrop is put in
		// CurrentKingdom mode and refreshed.
		GWGameState.Inst.UserData.CurrentKingdomId = liveEventsData.Kingdom;
		KingdomBackdropSetter.Mode = SetKingdomBackdrop.SetKingdomMode.CurrentKingdom;
		KingdomBackdropSetter.RefreshKingdomId();

		var kingdom = KingdomDataMgr.Inst.GetKingdomData(liveEventsData.Kingdom);
		FactionNameLabel.TextId(kingdom != null ? kingdom.LocalizedName : "[FACTION_EVENT]");
	}

	protected override void SetProgressData()
	{
		if (liveEventsData == null)
			return;

		var eventReward = liveEventsData.GetCurrentRewardStage();
		if (eventReward != null)
		{
			StageName.TextId(eventReward.Name);
			StageProgress.text = string.Format("{0} / {1}", eventReward.Current, eventReward.Total);
			// For example, Current 30 of Total 120 shows "30 / 120" and a bar at 0.25.
			StageBar.value = (float)eventReward.Current / (float)eventReward.Total;
		}
		else // Current battle count
		{
			int battles = liveEventsData.BattleArray != null ? liveEventsData.BattleArray.Length : 0;
			// Without a reward stage, CurrentBattleIndex 4 of 10 battles shows stage 5, "4 / 10"
			// and a bar at 0.4. The stage number is capped at the battle count.
			StageName.TextId("[STAGE_N]", Mathf.Min(liveEventsData.CurrentBattleIndex + 1, battles));
			StageProgress.text = string.Format("{0} / {1}", liveEventsData.CurrentBattleIndex, battles);
			StageBar.value = (float)liveEventsData.CurrentBattleIndex / (float)battles;
		}

		CurrentPointsLabel.TextId("[%_POINTS_EARNED]", HelperFunctions.LocalizeInt(liveEventsData.GetProgress(LiveEventsData.ScoreType.IndividualScore)));
	}

	/// <summary>
	/// This override has an empty body, so the base behaviour does not run and no damage text is
	/// set for delves.
	/// </summary>
	protected override void SetDamageDone()
	{
	}

	protected override void SetBattlesRemaining()
	{
		// The singular key is used only when exactly one delve remains.
		BattlesRemaining.TextId(liveEventsData.Energy == 1 ? "[N_DELVE_REMAINING]" : "[N_DELVES_REMAINING]", liveEventsData.Energy);
	}

	protected override void StartEnergyLabelUpdateCoroutine()
	{
		if (gameObject.activeInHierarchy && liveEventsData != null && isInited)
		{
			// EndDate is in epoch seconds and is scaled by 1000 to milliseconds. Any running timer
			// is stopped first, so only one coroutine updates the label.
			DateTime endDate = TimeUtil.EpochToDateTime(liveEventsData.EndDate * 1000L, true);
			StopEnergyLabelUpdateCoroutine();
			UpdateEnergyLabelCoroutine = StartCoroutine(HelperFunctions.LiveEventsEnergyInLabel(NextEnergyTime, endDate, liveEventsData.EnergyPerDay, "[MORE_DELVES_TIMER]"));
		}
	}
}
