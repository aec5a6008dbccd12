/*
 * Fills a PvP stats tab from the user's data each time it is activated: the tier icon and label,
 * the score, the leaderboard rank, the event name and time left, and weekly and lifetime win/loss
 * counts with rounded win-rate percentages. It then starts a coroutine that loads the "Arena"
 * background, cuts it onto both reward images, and, when the stats name them, fills in the favored
 * troop card and the most-invaded kingdom's background, name and shield. Two rect helpers turn
 * widget positions into the region handed to FitToAtlasAspectRatio. The toggle methods flip label
 * and name visibility, and controller events are left unhandled.
 */
#pragma warning disable 0649
using System;
using System.Collections;
using UnityEngine;

public class GWPvPStatsTabPanel : GWPvPTabPanel
{
	// Icon reflecting your tier
	public UITexture PlayerTierIcon;
	
	// Labels
	public UILabel PlayerTierLabel;
	public UILabel EventEndTime;
	public UILabel EventWinRatePercentage;		// Percentage eval'd from: (EventInvadeWins + EventDefendWins) / (EventInvadeLosses + EventInvadeWins + EventDefendLosses + EventDefendWins)
	public UILabel TotalWinRatePercentage;		// Percentage eval'd from: (TotalInvadeWins + TotalDefendWins) / (TotalInvadeLosses + TotalInvadeWins + TotalDefendLosses + TotalDefendWins)

	// Calendar Event Data
	public UILabel EventName;
	public UILabel PVPScore;					// From: User.PvPScore
	public UILabel PVPRank;						// From: HeroLeaderboardEntry.GetRank

	public UILabel InvadeWinsEvent;				// From: User.PvPStats.InvadesWonWeekly	
	public UILabel InvadeWinsTotal;				// From: User.PvPStats.InvadesWon
	public UILabel InvadeLossesEvent;			// From: User.PvPStats.InvadesLostWeekly
	public UILabel InvadeLossesTotal;			// From: User.PvPStats.InvadesLost
	public UILabel DefenseWinsEvent;			// From: User.PvPStats.DefendsWonWeekly
	public UILabel DefenseWinsTotal;			// From: User.PvPStats.DefendsWon
	public UILabel DefenseLossesEvent;			// From: User.PvPStats.DefendsLostWeekly
	public UILabel DefenseLossesTotal;			// From: User.PvPStats.DefendsLost

	// Side Buttons to expand content inside
	// From User.PvPStats
	public UITexture FavoredTroopImage;			// From MostUsedTroop (troopId > GWTroopDataMgr.GetTroopData > troopData.FileBase > SetCardTextureAndCalculateUVs)
	public UILabel FavoredTroopLabel;
	public UILabel FavoredTroopName;			// From MostUsedTroop (troopId > GWTroopDataMgr.GetTroopData > troopData.Name)

	public UITexture MostInvadedKingdomShield;		// From MostInvadedKingdom (kingdomId -> KingdomDataMgr.GetKingdomData -> GetShieldTextureFilePath(kingdomData.MapIndex)
	public UITexture MostInvadedKingdomImage;		// From MostInvadedKingdom (kingdomId -> KingdomDataMgr.GetKingdomData -> GetBackgroundTextureFilePath(kingdomData.FileBase)
	public UILabel MostInvadedLabel;
	public UILabel MostInvadedName;					// Kingdom name

	// Rewards
	public UITexture TierRewardsImage;
	public UITexture RankedRewardsImage;

	/// <summary>
	/// Calls base.Activate first, then refreshes every field from the current game state, so the
	/// tab shows fresh data whenever it is shown.
	/// </summary>
	public override void Activate() {
		base.Activate();
		UpdatePanelData();
	}

	public void UpdatePanelData() {
		UpdatePanelData(GWGameState.Inst.UserData);
		
	}

	/// <summary>
	/// Updates the data for the PvPStats tab of the PvPPopup
	/// </summary>
	/// <param name="userData">GWUserData</param>
	public void UpdatePanelData(GWUserData userData)
	{
		// With no user data nothing is touched and the button coroutine is not started, so labels
		// keep whatever text they held before.
		if (userData == null) {
			return;
		}
		
		PvPStats pvpStats = userData.PvPStats;
		GWEventData eventData = userData.CurrentEventData;
		// A tier of zero or below hides the icon. The icon coroutine runs on GWGameState.Inst
		// rather than on this panel.
		if (userData.PvPTier > 0) {
			PlayerTierIcon.gameObject.SetActive(true);
			GWGameState.Inst.StartCoroutine ( IconTextureHelper.SetPvPRankImage (PlayerTierIcon, userData.PvPTier, null ) );	
		} else {
			PlayerTierIcon.gameObject.SetActive(false);
		}
		
		// The label is set even when the icon is hidden, so tier 0 looks up "[PVP_RANK_0]"; tier 3
		// gives "[PVP_RANK_3]".
		PlayerTierLabel.text = LocalizationMgr.GetText(string.Format("[PVP_RANK_{0}]", userData.PvPTier));			
		PVPScore.text = userData.PvPScore.ToString("N0");
		
		// Without a leaderboard entry the rank label is left unchanged rather than cleared.
		if (GWGameState.Inst.HeroLeaderboardEntry != null) {
			PVPRank.text = GWGameState.Inst.HeroLeaderboardEntry.GetRank.ToString("N0");
		}
		
		// The event name comes from the localised object if present, else from the current news
		// item's heading, else from the raw EventName used as a text id. If both are null or
		// empty, the name is not updated.
		if (eventData != null) {
			if (eventData.EventNameLocalised != null) {
				EventName.text = eventData.EventNameLocalised.GetLocalisedString ( false );
			}
			else if (!String.IsNullOrEmpty (eventData.EventName)) {
				NewsData newsItem = GWGameState.Inst.GetCurrentEventNewsItem ();
				if (newsItem != null) {
					EventName.TextId (newsItem.HeadingTextLocalised);
				} else {
					EventName.TextId (eventData.EventName);
				}
			}
			
			// Both values are epoch times compared directly: a negative difference means the event
			// has ended, while equal times still show a zero countdown.
			if ((eventData.EndTime - GWGameState.Inst.CurrentServerTime) < 0)
			{
				EventEndTime.TextId("[EVENT_HAS_ENDED]");
			}
			else
			{
				//If the event has started calculate the time the event ends (epoch to number of days, hours, minutes)
				DateTime endTime = TimeUtil.EpochToDateTime(eventData.EndTime, true);
				DateTime currentTime = TimeUtil.EpochToDateTime(GWGameState.Inst.CurrentServerTime, true);

				// For 38h15m remaining, TotalDays is about 1.59 and truncates to 1, Hours is 14
				// and Minutes is 15, giving 1 day, 14 hours, 15 minutes.
				TimeSpan remainingTime = endTime - currentTime;

				EventEndTime.TextId("[EVENT_ENDS_IN]", new object[] { (int)remainingTime.TotalDays, remainingTime.Hours, remainingTime.Minutes});
			}
		}
		if (pvpStats != null)
		{	
			InvadeWinsEvent.text = pvpStats.InvadesWonWeekly.ToString("N0");
			InvadeLossesEvent.text = pvpStats.InvadesLostWeekly.ToString("N0");
			DefenseWinsEvent.text = pvpStats.DefendsWonWeekly.ToString("N0");
			DefenseLossesEvent.text = pvpStats.DefendsLostWeekly.ToString("N0");
			// Example: 3 invade wins, 1 defend win, 2 invade losses and 2 defend losses give 4
			// wins out of 8 battles, a rate of 0.5 and a label of 50. With zero battles the rate
			// is forced to 0 instead of dividing by zero.
			int totalWins = pvpStats.InvadesWonWeekly + pvpStats.DefendsWonWeekly;
			int totalBattles = pvpStats.InvadesLostWeekly + pvpStats.DefendsLostWeekly + totalWins;
			float totalWinRate = totalBattles != 0 ? ((float)totalWins / (float)totalBattles) : 0f;
			// RoundToInt rounds to the nearest whole percent, so 2 wins out of 3 shows 67.
			EventWinRatePercentage.TextId("[WIN_RATE_%1]", Mathf.RoundToInt(totalWinRate*100.0f));
			
			InvadeWinsTotal.text = pvpStats.InvadesWon.ToString("N0");
			InvadeLossesTotal.text = pvpStats.InvadesLost.ToString("N0");
			DefenseWinsTotal.text = pvpStats.DefendsWon.ToString("N0");
			DefenseLossesTotal.text = pvpStats.DefendsLost.ToString("N0");
			// The same calculation as for the event, reusing the variables with lifetime totals.
			totalWins = pvpStats.InvadesWon + pvpStats.DefendsWon;
			totalBattles = pvpStats.InvadesLost + pvpStats.DefendsLost + totalWins;
			totalWinRate = totalBattles != 0 ? ((float)totalWins / (float)totalBattles) : 0f;
			
			TotalWinRatePercentage.TextId("[WIN_RATE_%1]", Mathf.RoundToInt(totalWinRate*100.0f));
		}

		// Starts even when pvpStats is null, so the reward images are still set up.
		this.StartCoroutine ( SetupButtons(pvpStats) );
	}

	private IEnumerator SetupButtons(PvPStats userPVPStats){
		// The texture must finish loading before its entries are looked up. If the lookup fails,
		// yield break also skips the troop and kingdom setup below.
		yield return GWTextureManager.Inst.LoadTexture(HelperFunctions.GetBackgroundTextureFilePath("Arena"));
		GWTextureManager.Entry kingdomBackgroundEntry;
		GWTextureAtlas.Entry atlasEntry;
		if (GWTextureManager.Inst.GetTextureAndAtlasEntries(HelperFunctions.GetBackgroundTextureFilePath("Arena"), "Arena", out kingdomBackgroundEntry, out atlasEntry) == false) { yield break; }

		// One rect is computed and shared by both reward images, so both show the same cutout.
		Rect imageRect = CalculateKingdomBackgroundImageSize(true, atlasEntry);

		HelperFunctions.SetTextureCutout(TierRewardsImage, HelperFunctions.GetBackgroundTextureFilePath("Arena"), "Arena", imageRect, kingdomBackgroundEntry, atlasEntry);
		HelperFunctions.SetTextureCutout(RankedRewardsImage, HelperFunctions.GetBackgroundTextureFilePath("Arena"), "Arena", imageRect, kingdomBackgroundEntry, atlasEntry);

		if(userPVPStats != null){
			if(userPVPStats.MostUsedTroop != null){
				GWTroopData favoredTroopData = GWTroopDataMgr.Inst.GetTroopData(userPVPStats.MostUsedTroop.Id);

				// The card texture loads in its own coroutine and is not awaited, so the kingdom
				// setup continues meanwhile.
				this.StartCoroutine(HelperFunctions.SetCardTextureAndCalculateUVs(FavoredTroopImage, favoredTroopData.FileBase, TroopCard.CardStyles.LargeTroop));

				FavoredTroopName.TextId(favoredTroopData.Name);
			}

			if(userPVPStats.MostInvadedKingdom != null){
				KingdomData invadedKingdomData = KingdomDataMgr.Inst.GetKingdomData(userPVPStats.MostInvadedKingdom.Id);

				MostInvadedName.TextId(invadedKingdomData.Name);

				// Waits for the kingdom background to load. A failed lookup ends the coroutine
				// before the image cutout and shield are set.
				yield return GWTextureManager.Inst.LoadTexture(HelperFunctions.GetBackgroundTextureFilePath(invadedKingdomData.FileBase));
				if (GWTextureManager.Inst.GetTextureAndAtlasEntries(HelperFunctions.GetBackgroundTextureFilePath(invadedKingdomData.FileBase), invadedKingdomData.FileBase, out kingdomBackgroundEntry, out atlasEntry) == false) { yield break; }

				imageRect = CalculateInvadedKingdomBackgroundImageSize(true, atlasEntry);

				HelperFunctions.SetTextureCutout(MostInvadedKingdomImage, HelperFunctions.GetBackgroundTextureFilePath(invadedKingdomData.FileBase), invadedKingdomData.FileBase, imageRect, kingdomBackgroundEntry, atlasEntry);

				// The delegate fits the shield inside its widget using the same path and file base
				// that set the texture.
				MostInvadedKingdomShield.SetTextureName(HelperFunctions.GetShieldTextureFilePath(false, invadedKingdomData.MapIndex), invadedKingdomData.FileBase, false, true, new Rect(), delegate() {
					MostInvadedKingdomShield.FitInWidget(HelperFunctions.GetShieldTextureFilePath(false, invadedKingdomData.MapIndex), invadedKingdomData.FileBase);
				});
			}
		}
	}

	/// <summary>
	/// Calculates the size of the background image given image size on nguiAtlas for a background with the specified atlasId and spriteName
	/// </summary>
	/// <returns>Rect defining the piece of texture that should be used on the UITexture.</returns>
	/// <param name="fitToWidth">If set to <c>true</c> fit to width otherwise fit to height.</param>
	/// <param name="atlasEntry">Atlas entry for the background we want to use</param>
	private Rect CalculateKingdomBackgroundImageSize(bool fitToWidth, GWTextureAtlas.Entry atlasEntry) {
		// The region runs from the left edge of TierRewardsImage to the right edge of
		// MostInvadedKingdomImage, and from the top of TierRewardsImage down to
		// RankedRewardsImage's centre minus twice TierRewardsImage's height. With a height of 100
		// the half is 50, so top = tierY + 50 and bottom = rankedY - 200.
		float rewardsImageTop = TierRewardsImage.height / 2.0f;
		float widgetLeft = TierRewardsImage.transform.localPosition.x - TierRewardsImage.width / 2.0f;
		float widgetRight = MostInvadedKingdomImage.transform.localPosition.x + MostInvadedKingdomImage.width / 2.0f;
		float widgetTop = TierRewardsImage.transform.localPosition.y + rewardsImageTop;
		float widgetBottom = RankedRewardsImage.transform.localPosition.y - rewardsImageTop * 4f;
		float widgetWidth = widgetRight - widgetLeft;
		float widgetHeight = widgetTop - widgetBottom;
		
		Rect newRect = GWTextureManager.FitToAtlasAspectRatio(fitToWidth, atlasEntry, widgetLeft, widgetBottom, widgetWidth, widgetHeight);
		return newRect;
	}

	private Rect CalculateInvadedKingdomBackgroundImageSize(bool fitToWidth, GWTextureAtlas.Entry atlasEntry) {
		// Uses only MostInvadedKingdomImage's own bounds. A widget 200 wide and 80 high at (10, 0)
		// spans from -90 to 110 and from -40 to 40.
		float rewardsImageTop = MostInvadedKingdomImage.height / 2.0f;
		float widgetLeft = MostInvadedKingdomImage.transform.localPosition.x - MostInvadedKingdomImage.width / 2.0f;
		float widgetRight = MostInvadedKingdomImage.transform.localPosition.x + MostInvadedKingdomImage.width / 2.0f;
		float widgetTop = MostInvadedKingdomImage.transform.localPosition.y + rewardsImageTop;
		float widgetBottom = MostInvadedKingdomImage.transform.localPosition.y - rewardsImageTop;
		float widgetWidth = widgetRight - widgetLeft;
		float widgetHeight = widgetTop - widgetBottom;
		
		Rect newRect = GWTextureManager.FitToAtlasAspectRatio(fitToWidth, atlasEntry, widgetLeft, widgetBottom, widgetWidth, widgetHeight);
		return newRect;
	}

	#region Side Buttons

	/// <summary>
	/// Each object flips from its own activeInHierarchy, so a shown label and a hidden name swap
	/// places on every call.
	/// </summary>
	public void ToggleFavoredTroop() {
		FavoredTroopLabel.gameObject.SetActive(!FavoredTroopLabel.gameObject.activeInHierarchy);
		FavoredTroopName.gameObject.SetActive(!FavoredTroopName.gameObject.activeInHierarchy);
	}

	public void ToggleInvadedKingdom() {
		MostInvadedLabel.gameObject.SetActive(!MostInvadedLabel.gameObject.activeInHierarchy);
		MostInvadedName.gameObject.SetActive(!MostInvadedName.gameObject.activeInHierarchy);
	}

	#endregion
	
	#region Controller Event

	/// <summary>
	/// Returns false for every event, so this panel never handles controller input.
	/// </summary>
	public override bool OnControllerEvent(ControllerEvent controllerEvent) {
		return false;
	}

	#endregion
}
