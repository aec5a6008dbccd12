/*
 * Fills the Stats tab of a profile: guild details and shield, unique-troop and kingdom counts,
 * most-used PvP troop, home kingdom shield and, when allowed, honour rank. Each texture load is
 * started as a coroutine in one list, and all are awaited before TopAreaSizer is refreshed, so the
 * layout sees the final content. The guild shield is taken from a pool on first use and kept until
 * OnPop returns it. The stored favoured-troop id and progress let the West button open troop info;
 * North opens the guild profile through the parent ProfileMenu.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Dalnorex.Utility;

public class ProfileMenuTabStats : ProfileMenuTab
{
	/// <summary>
	/// The streak must be strictly greater than this value before it is described.
	/// </summary>
	public int				PvPWinsBeforeWinStreakDescription   = 1;
	public Color			GuildNameColor						= Color.yellow;

	public UILabel			NoGuildDescription;
	public UILabel			GuildDescription;
	public UILabel			GuildTitle;
	public Transform		GuildShieldParent;
	public GameObject		NoGuildGroup;
	public GameObject		HasGuildGroup;

	public UILabel			KingdomsOwned;
	public UILabel			UniqueTroops;
	public UILabel			HomeKingdomName;
	public UILabel			FavoredTroopName;

	public GWSizer			TopAreaSizer;

	public UILabel			HonorLabel;
	public UITexture		HonorRankTexture;
	public GameObject		HonorGroup;
	
	public UITexture		FavoredTroop;
	public UITexture		HomeKingdomShield;
	public UISprite			GuildControllerIconCallout;

	/// <summary>
	/// Taken from the pool once and reused across loads; cleared in OnPop.
	/// </summary>
	protected Shield		GuildShield;

	/// <summary>
	/// The West button opens this id when no progress record is held. It keeps its value until a
	/// profile with a most-used troop is shown.
	/// </summary>
	private int				FavoredTroopId						= 6000;
	/// <summary>
	/// Null when the viewed player has no progress for the troop; LaunchFavoredTroopInfo then falls
	/// back to the id.
	/// </summary>
	private GWTroopDataProgress FavoredTroopDataProgress		= null;

	protected override IEnumerator InitProfileDataAsync(GWUserData userData)
	{
		string guildName			= userData.GuildName;

		// A guild name of "none" counts the same as an empty one, meaning not in a guild.
		bool isInGuild			= !string.IsNullOrEmpty(guildName) && guildName != "none";

		NoGuildGroup.SetActive(!isInGuild);
		HasGuildGroup.SetActive(isInGuild);

		List<Coroutine> runningCoroutines = new List<Coroutine>();

		if (isInGuild)
		{
			GuildDescription.text   = GetDescription(userData, true);
			GuildTitle.TextId("[GUILD_RANK_OF_GUILD]", LocalizationMgr.GetText(userData.GuildRankTitleName), HelperFunctions.ColourString(GuildNameColor, guildName, true));

			if (GuildShield == null)
			{
				GuildShield = GuildShieldMgr.Inst.GetGuildShieldFromStack(GuildShieldParent);
			}
			runningCoroutines.Add(GuildShield.Init(userData.GuildShield, userData.GuildShieldMask, userData.GuildShieldFrame, userData.GuildShieldEmblem, userData.GuildShieldColor, userData.GuildShieldMaskColor, userData.GuildShieldFrameColor, userData.GuildShieldEmblemColor));
		}
		else
		{
			NoGuildDescription.text = GetDescription(userData, false);
		}

		// Shown on the same guildName test as the guild group.
		GuildControllerIconCallout.gameObject.SetActive(isInGuild);

		int overworldMapIndex					= 0;
		// For example, 42 owned troops out of 300 released gives "42/300" in CountsColour.
		string troopCount						= HelperFunctions.ColourString
													(ParentProfileMenu.CountsColour
													,	HelperFunctions.LocalizeInt(userData.CountUniqueTroops()) + "/" + HelperFunctions.LocalizeInt(GWTroopDataMgr.Inst.GetTotalReleasedTroops)
													,	false);
		// Both counts use map index 0, so only kingdoms on that map count toward, say, "5/30".
		string kingdomCount						= HelperFunctions.ColourString
													(ParentProfileMenu.CountsColour
													, HelperFunctions.LocalizeInt(userData.CountKingdomsOwned(overworldMapIndex))
															+ "/"
															+ GWGameState.Inst.KingdomDataMgr.GetNumKingdomsUsed(overworldMapIndex, true)
													, false);
		UniqueTroops.TextId("[TROOPS_N]", troopCount);
		KingdomsOwned.text						= LocalizationMgr.Inst.GetEntry("[LINK_HERO_KINGDOMS]") + kingdomCount;

		//----------------
		// Current Stats
		//----------------

		PvPStats userPvPStats					= userData.PvPStats;

		if (userPvPStats != null)
		{
			// If PvPStats is null, this block is skipped and FavoredTroop keeps its earlier
			// visibility, id and progress record.
			bool hasFavoredTroop				= userPvPStats.MostUsedTroop != null;	//uses TroopScoreData.Id
			FavoredTroop.gameObject.SetActive(hasFavoredTroop);
			if (hasFavoredTroop)
			{
				// get the favoured troop information
				FavoredTroopId				= userPvPStats.MostUsedTroop.Id;
				string favouredTroopName	= "[N_A]";

				//  userData.GetTroopProgress means we don't have to load the troop as we don't need to change anything about it
				FavoredTroopDataProgress	= userData.GetTroopProgress(FavoredTroopId);
				GWTroopData favoredTroopData= GWTroopDataMgr.Inst.GetTroopData(FavoredTroopId) ;
				if (favoredTroopData == null)
				{
					// An id with no troop data falls back to a fixed id. FavoredTroopId is
					// overwritten too, so without a progress record the West button opens the
					// fallback troop.
					FavoredTroopId			= 6231;
					favoredTroopData		= GWTroopDataMgr.Inst.GetTroopData(FavoredTroopId);
				}
				if (favoredTroopData != null)
				{
					favouredTroopName		= favoredTroopData.GetTroopLocalizedName();
					
					runningCoroutines.Add(
						ParentTabPanelMenu.StartCoroutine
						(	HelperFunctions.SetCardTextureAndCalculateUVs(FavoredTroop, favoredTroopData.FileBase, TroopCard.CardStyles.LargeTroop)
						)
					);
				}
				// Stays "[N_A]" when even the fallback has no troop data.
				FavoredTroopName.TextId(favouredTroopName);
			}
		}
		
		//----------------
		// Home Kingdom
		//----------------
		
		KingdomData kingdomData					= KingdomDataMgr.Inst.GetKingdomData(userData.HomeKingdomId);
		// An unknown kingdom leaves the name label unchanged, but the shield below still loads,
		// using file base "K00" on map 0.
		if (kingdomData != null)
		{
			HomeKingdomName.TextId(kingdomData.LocalizedName);
		}
		
		// set the Image
		string kingdomFileBase					= (kingdomData == null) ? "K00" : kingdomData.FileBase;
		int kingdomMapIndex						= (kingdomData == null) ? 0 : kingdomData.MapIndex;
		runningCoroutines.Add(
			HomeKingdomShield.SetTextureName
			(	HelperFunctions.GetShieldTextureFilePath(false, kingdomMapIndex)
			,	kingdomFileBase
			,	false, true, default(Rect)
			,	delegate
				{
					HomeKingdomShield.FitInWidget(HelperFunctions.GetShieldTextureFilePath(false, kingdomMapIndex), kingdomFileBase);
				}
			,	true
			)
		);

		// Honor
		if (userData.NameCode == GWGameState.Inst.UserData.NameCode || userData.HonorRank >= GWGameState.Inst.Features.ProfileShowHonorRankFrom)
		{
			HonorGroup.SetActive(true);
			Color[] honorRankColours			= GWHonorPlayerLoader.Inst.HonorRankColours;
			// The rank is clamped into the colour array: with 4 colours, rank 7 uses index 3. An
			// empty array gives white.
			Color honorRankColour				= honorRankColours.Length == 0 ? Color.white : honorRankColours[Mathf.Clamp(userData.HonorRank, 0, honorRankColours.Length - 1)];
			// D2 pads the rank to two digits, so rank 3 looks up [HONOR_RANK_03]; the texture base
			// below becomes honor_rank03.
			HonorLabel.TextId(HelperFunctions.ColourString(honorRankColour, LocalizationMgr.GetText(string.Format("[HONOR_RANK_{0:D2}]", userData.HonorRank)), true));

			string honorRankFilePath			= GWAssetManager.ASSET_GRAPHICS_QUALITY_PATH + "HonorRanks/HonorRanks.png";
			string honorRankFileBase			= string.Format("honor_rank{0:D2}", userData.HonorRank);
			runningCoroutines.Add
				(HonorRankTexture.SetTextureName
					(honorRankFilePath
					, honorRankFileBase
					, false, true, default(Rect)
					,	delegate {
						HonorRankTexture.FitInWidget(honorRankFilePath, honorRankFileBase);
					}
					, false));
		}
		else
		{
			HonorGroup.SetActive(false);
		}
		
		for (int i = 0; i < runningCoroutines.Count; i++)
		{
			yield return runningCoroutines[i];

		}
		// Runs only after every texture has loaded, so the sizer measures the final content.
		TopAreaSizer.ForceRefresh();
		runningCoroutines.Clear();
	}

	/// <summary>
	/// Follows the same sentence rules as ProfileMenu.GetDescription, but colours the guild name
	/// and can leave out the guild sentence; when includeGuild is false it starts with the
	/// last-seen sentence.
	/// </summary>
	private string GetDescription(GWUserData userData, bool includeGuild)
	{
		string description			= string.Empty;

		// build the PvP guild message
		string guildName			= userData.GuildName;

		if (!string.IsNullOrEmpty(guildName) && guildName != "none" && includeGuild)
		{
			description				+= LocalizationMgr.GetText("[MEMBER_OF_GUILD]", HelperFunctions.ColourString(GuildNameColor, guildName, true),
																	HelperFunctions.UTCTimeToShortTimePeriodString(userData.GuildJoinTime.GetValueOrDefault(0))) + " ";
		}
		
		// write about when the user has last played
		if (userData.LastPlayed > 0 )
		{
			string timeAgo			= HelperFunctions.UTCTimeToShortTimePeriodString(userData.LastPlayed);
			KingdomData kingdom		= KingdomDataMgr.Inst.GetKingdomData(userData.CurrentKingdomId);
			if (kingdom != null)
			{
				description			+= LocalizationMgr.GetText("[LAST_SEEN_IN]", timeAgo, LocalizationMgr.GetText(kingdom.Name)) + " ";
			}
		}
		
		// write about the player's win streak
		if (userData.PvPWinStreak > PvPWinsBeforeWinStreakDescription)
		{
			description				+= LocalizationMgr.GetText("[CURRENTLY_UNDEFEATED]", userData.PvPWinStreak) + " ";
		}

		return description;
	}
	
	#region GWPanel_Overrides
	/// <summary>
	/// Returning the shield and nulling the field makes the next load take a fresh shield from the
	/// pool.
	/// </summary>
	public override void OnPop()
	{
		base.OnPop();
		GuildShieldMgr.ReturnShieldToPool(GuildShield);
		GuildShield = null;
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // West is always consumed, even when no favoured troop was loaded, in which case the last
        // stored FavoredTroopId is opened.
        if (controllerEvent.Button == GameController.Buttons.West)
        {
            LaunchFavoredTroopInfo();

			return true;
        }
		else if (controllerEvent.Button == GameController.Buttons.North && ParentProfileMenu.HeroProfileData.IsInGuild)
		{
			ParentProfileMenu.LaunchGuildProfileMenu();

			return true;
		}

		return base.OnControllerEvent(controllerEvent);
    }
	#endregion

	/// <summary>
	/// Prefers the viewed player's progress record, which carries their troop state, over a plain
	/// id lookup.
	/// </summary>
	public void LaunchFavoredTroopInfo()
    {
		if (FavoredTroopDataProgress != null)
		{
			GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(FavoredTroopDataProgress, TroopInfoMenu.ButtonFlags.Inspecting);
		}
		else
		{
			GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(FavoredTroopId, TroopInfoMenu.ButtonFlags.Inspecting);
		}
    }
}
