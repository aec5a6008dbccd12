/*
 * Holds economy tuning values as public fields and answers gameplay lookups over them: release
 * checks, per-rarity caps, tiered bonuses, renown reward lists and treasure hoard costs. Class
 * release checks flow from IsKingdomClassReleased to the int overload of IsClassReleased, which
 * either scans HeroClassReleaseDates by quest id or resolves a class id to its code for the string
 * overload. Tiered lookups scan threshold arrays from the end and return the first entry the level
 * reaches, so those arrays must be in ascending order. The nested ReleaseDate types parse their
 * date string once, cache it, and compare it to the server clock. Missing release data is treated
 * as released.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Dalnorex.Core;
using UnityEngine;
using Random = UnityEngine.Random;

// The values coming down off of the Economy Model assigned via initial load/app updates for .Release()'s
public class GWEconomyModel
{
	/// <summary>
	/// Initialized defaults, so these values stand whenever the loaded model leaves the field
	/// unset.
	/// </summary>
	public int[] HeroAscensionLevels = new[] { 0, 10, 25, 50, 100, 500 };

	public int WeaponUpgradeTutorialWeaponIdIfOwned = 1230;

	public float AdaptiveAIFactor_Defend;
	public float[] AdaptiveAIFactor_Invade;
	public float[] AdaptiveAIFactor_Arena;
	public float[] AdaptiveAIFactor_GuildWars;
	public float[] AdaptiveAIFactor_General;
	public float[] AdaptiveAIFactor_Dungeons;
	public float[] AdaptiveAIFactor_LiveEvents;
	public float[] AdaptiveAIFactor_Delve;

	// Logic related to trait level for Invade/Defense battles.
	public int AITraitChance_Max;
	public int AITraitFirstHeroLevel;
	public float AITraitHeroLevel_Modifier;
	public float AITraitTroopLevel_Modifier;
	public float AITraitTroopOrder_Modifier;

	/// <summary>
	/// Nested ReleaseDate subclasses below resolve each entry's Id and IsReleased for these arrays.
	/// </summary>
	public ArenaRewards[] ArenaRewards;
	public float ArenaTroopCostDiscount;
	public int ArenaTroopLevels;
	public int[] ArenaTroopRarities;
	public int ArenaWinsRequiredForOffer;

	public int Base_XP;

	public int BasicKey_Gold;
	public float BasicKeyShinyChance;
	public float[] BasicKeyTroopChance;

	public int Battle_Gold;

	public int Battle_Max_Gems; // The most gems a player can earn in a day.
	public int Battle_Max_Gold; // The most gold a player can earn in a day.
	public int Battle_Max_Souls; // The most cards a player can earn in a day.
	public int Battle_Max_TreasureMaps; // The most treasure maps a player can earn in a day.

	public int BattleCostChallenge_Gold;

	public int BattleCostDefend_Gold;

	public float BattleCostInvade_Factor;

	public int BattleCostInvade_Gold;

	public int[] BattleCostKingdom_AddGold;

	public int BattleCostQuest_Gold;

	public int BattleCostTutorial_Gold;

	public int BattleWin_Gold;

	public int Doomskull_Damage;

	public int CascadesForHeroicEffort;

	public int Casket_Souls;

	public float[] Challenge_Reward_Souls;

	public int Chest10_Discount, Chest50_Discount;

	public int ClassAugmentArmor;
	public int ClassAugmentAttack;
	public int ClassAugmentLife;
	public int ClassAugmentMana;

	public int[] ChampionMilestoneLevels;
	public int ClassLevelForKingdomBonus;

	public int[] ClassUnlockPerkWinsRequired;
	public int ClassUnlockPerk1;
	public int ClassUnlockPerk2;
	public int ClassUnlockPerk3;

	public int ChangeClassCost;
	public int ChangeClassFreeTime_Days;

	public float CleanseChanceCumulative;

	public int CreateGuild_Gold;

	public int CurrentEventKingdomId;

	public int DailyBonus_Gold;

	// Citadel
	public int DailyIncomeCitadel_Gold;

	// Kingdom
	public int DailyIncomeKingdom_Gold;

	public int DailyIncomePerBonus_Gold;


	public DefenceReward[] DefenceRewards;

	public int DefendGoldBonus;

	public int DefendLevelRestriction;

	public int DefendWinsRequired;

	public int DefenseGoldDefeat_Bonus;

	public int DefenseGoldDefeat_Matches;

	public int DefenseGoldVictory_Bonus;

	public float DefenseGoldVictory_GemChance;

	public int DefenseGoldVictory_Glory;

	public float DefenseGoldVictory_KeyChance;

	public int DefenseGoldVictory_Matches;

	public Difficulty[] DifficultySettings;

	public int[] Disenchant_Souls;

	public float EnemyLosesGold_Amount;

	public float ExploderReduction;

	public int Free_Gems;

	public int Rating_Gems;

	public int Link_Account_Gems;

	public int GoldCollectionWait;

	public float[] GuildLeague_Bonus;
	public float GuildLeague_BonusSealsDivider;

	public GuildSealReward[] GuildSealsRewards;

	public int[] GuildSealsChestUpgrades;

	public int GuildSealsWeeklyMaxUser;

	public int GuildSealsWeeklyMaxGuild;

	public int[] GuildSealsCapIncrease;

	public int GuildRankRequiredToKick;

	public int GuildRankRequiredToDemote;

	public int GuildRankRequiredToPromote;

	public HeroLevelUpStats[] HeroLevelUpStats;

	public int HeroMaxLevel;

	public int HourlyIncomeCitadel_MaxHours;

	public int Initial_Gems;

	public int Initial_Gold;

	public int Initial_Souls;

	public int IntermediateOffer_ShoptItemIndex;

	public int InvadeLevelRestriction;

	public int Kill_XP;

	public int LootTurns;

	public int Loot_RuneTurns;

	public int LoyaltyBonusPerDay_Gold;

	public float MagicKeyShinyChance;
	public float[] MagicKeyTroopChance;

	public float MasteryDecay;

	public float MasteryLimit;

	public int Match4_Gold;

	public int Match5_Gold;

	public int Matchmaking_ChanceToRecordUser;

	public int Matchmaking_PlayersPerValue;

	public int MaxHeroClassLevel;
	public int MaxHeroClassWins;

	public int MiniGameCost3000_Gold;

	public int MiniGameCost3029_TreasureMaps;

	public int MiniGameCostVault_VaultKeys;

	public float Offer_IntervalChanceDecreasePerTime;

	public float Offer_MinimumChanceOfActivating;

	public float Offer_PopupChanceOfShowing;

	public int Offer_ShowButtonTime;

	public int Offer_TimeInterval;

	public float PillageGold_Amount;

	public float PillageStronger_Bonus;

	public float PillageWeaker_Bonus;

	public int PvPBonusPerRank_Gold;

	public float PvPGoldToWin_ActualLevelBonusFactor;

	public int PvPGoldToWin_Base;

	public int PvPGoldToWin_BaseEnemyBonusMax;

	public int PvPGoldToWin_BaseEnemyLevel;

	public float PvPGoldToWin_BaseEnemyMultiplierHi;

	public float PvPGoldToWin_BaseEnemyMultiplierLo;

	public float PvPGoldToWin_EnemyLevelFactor;

	public float PvPGoldToWin_EnemyRankFactor;

	public int PvPGoldToWin_LevelDifferenceFactor;

	public int PvPGoldToWin_Max;

	public int PvPGoldToWin_Max_Variance;

	public int PvPGoldToWin_Min;

	public int PvPGoldToWin_RandomFactor;

	public int PvPGoldToWin_RankDifferenceFactor;

	// The cost to skip PvP matchmaking.
	public int PvPSkip_Cost;

	// The cost to refresh the pvp matchmaking list.
	public int PvPRankedRefresh_Cost;
	public int PvPCasualRefresh_Cost;

	// Time until you get the next set of PVP data
	public int PVPData_Refresh_Time;



	public int Quest_Gold;

	public int Quest_XP;

	public float RandomKey_Chance;

	public int SaleEndPurchaseAllowed_Time;

	public int SetHomeKingdom_Gold;

	public int StarterOffer_Gold;

	public int StarterOffer_Keys;

	public int StarterOffer_ShopItemIndex;

	public int StarterOffer_Skin;

	public int StarterOffer_Souls;

	public int Store_RefreshDataTime;

	public int TimeBetweenAds; //In seconds

	public float TributeChance_Base;

	public float TributeChance_Increase;

	public int TroopFusion_MaxRarity;

	public int[] TroopFusionCost_Cards;

	public int[] TroopLevelCost_Souls_Hero;

	/// <summary>
	/// Parallel per-rarity cost tables; which one a caller indexes is decided outside this class.
	/// </summary>
	public int[] TroopLevelCost_Souls, TroopLevelCost_Souls_R1, TroopLevelCost_Souls_R2, TroopLevelCost_Souls_R3, TroopLevelCost_Souls_R4, TroopLevelCost_Souls_R5;

	public int TroopMaxLevel;

	public int TroopMaxLevel_WithAscension;

	/// <summary>
	/// Indexed 0 to 5 by GetTroopMaxLevel's rarity-name mapping; when null, TroopMaxLevel is used
	/// for every rarity.
	/// </summary>
	public int[] TroopMaxLevelPerRarity;

	public int TroopShinyLevel;

	public int[] UnlockKingdom_Gold;

	public int[] WeeklySoulBonus;

	public int[] KingdomLevelCost;

	public TroopReleaseDate[] TroopReleaseDates;

	public KingdomReleaseDate[] KingdomReleaseDates;

	/// <summary>
	/// A null array makes IsClassReleased report every class as released.
	/// </summary>
	public HeroClassReleaseDate[] HeroClassReleaseDates;

	// Kingdom Level Data
	public Dictionary<int, KingdomLevelData> KingdomLevelData;
	public List<KingdomLevelEffect> KingdomLevelEffect;
	
	public Dictionary<int, KingdomTributeData> KingdomTributeData;
	public int KingdomPower_PointsPerLevel;
	public int KingdomPower_PointsPerTrait;
	public int KingdomPower_PointsPerTroop;
	public KingdomPowerRankData[] KingdomPower_Ranks;

	public float Rune_AfterBattleChance;
	public float Rune_AfterBattleDifficultyAdd;
	public float[] Rune_AfterBattleRarityChance;
	public Dictionary<string, int[]> Rune_AfterBattleKingdomData; // A dictionary mapping KingdomName to [MinRarity, MaxRarity] pairs

	public int NumPvPTiers; // Retrieved from GlobalConstants

	// Individual level constant data
	public int PreferredAIWeighting;

	/// <summary>
	/// Looked up through GetAIWeighting, which falls back to PreferredAIWeighting for an
	/// out-of-range index.
	/// </summary>
	public PuzzleAI.AIWeighting[] AIWeightings;

	public int AIDifficultyLevelToStandardCap;

	public int AILevelRandomStartsDecreasing;

	public int AILevelRandomBecomesOne;

	public int AIMaxStreak;
	public float AIMinStreakRandomAmount;
	public float AIMaxStreakRandomAmount;

	public bool GWAIWSApply;

	// Event Data
	public int EventBonus_LevelBegin;

	// Event Tutorial
	public int EventMenuTutorial_ShowLevel;

	public int GrowthPathToGloryPopup_TimeInterval;

	// Growth Packs
	public int GrowthPack_ShowLevel;
	public PathToGloryGrowthPackData[] GrowthPack1_Rewards;
	public PathToGloryGrowthPackData[] GrowthPack2_Rewards;

	// Path to Glory Data
	public int PathToGlory_ShowLevel;

	public int PathToGlory_Days;

	public PathToGloryGrowthPackData[] PathToGlory1Sub_Rewards;

	public PathToGloryGrowthPackData[] PathToGlory2Sub_Rewards;

	public PathToGloryGrowthPackData[] PathToGlory3Sub_Rewards;

	public PathToGloryGrowthPackData[] PathToGlory4Sub_Rewards;

	public int[] GuildWarsBattlePoints;
	public GuildWarsRankRewardsData[] GuildWarsRankRewards;
	public GuildWarsDailyBonusData GuildWarsDailyBonus;

	/// <summary>
	/// GetSentinelData expects the entry at an enum value's index to carry that BonusType, but
	/// still finds misplaced entries by scanning.
	/// </summary>
	public GuildWarsSentinelData[] GuildWarsSentinels;
	public int[] GuildWarsSentinelsGemsCost;

	public int GuildWarsGuildsPerBracket;
	public int GuildWarsUniqueTroopBonus;

	public int[] Dungeon_TroopLevels;
	public int[] Dungeon_RarityOverride;

	// Explore
	public int[] Explore_RuneNumber;

	public int TutorialFreeGemKeys;

	public int TutorialFreeGemKeysLevel;

	public string RingOfWonderSubCode;

	public CostumeBonuses RingOfWonderDayBonusAmount;

	public int[] OrbPowerIncrements;

	public int OrbPowerIncrementAscensionHero;

	public int OrbPowerIncrementAscensionHeroMajor;

	public int MaxNumTroopOverrides;

	public int[] TreasureGnomeSpawnIds;
	public float TreasureGnomeSpawnChance;

	public int PetFoodXPValue;

	public float PetFoodColorMultiplier;

	public float PetFoodNonMatchColorMultiplier;

	public int[] PetLevelCost_Food;

	public int PetMaxLevel_WithAscension;

	public int[] PetMaxLevelPerRarity;

	public int[] PetFusionCost_Cards;

	public int PetFusion_MaxRarity;

	public int[] PetEffect_Levels;

	public PetEffectBonus[] PetEffects;

	public PetReleaseDate[] PetReleaseDates;

	public int[] PetMasteryRewardLevels;

	public SimpleReward[] PetMasteryRewards;

	public int[] PetColorKingdomIds;

	public RoomReleaseDate[] RoomReleaseDates;

	// Amount of scheduled festive games to play before announce button is displayed and festive games can be ran.
	public int FestiveGames_Minimum_Level; 

	// Weapons
	public int[] WeaponMaxLevelPerRarity;

	public int WeaponAffixAbilityStartLevel;

	public int[] WeaponLevelCost_Ingots;
	public int[] WeaponLevelCost_ForgeScrolls;

	public WeaponReleaseDate[] WeaponReleaseDates;

	public float[] KingdomPowerTributeChanceIncrease;
	public int[] KingdomPowerTributeChanceIncreaseLevel;

	public float[] KingdomPowerTributeRewardIncrease;
	public int[] KingdomPowerTributeRewardIncreaseLevel;

	public int[] KingdomPowerSkillIncrease;
	public int[] KingdomPowerSkillIncreaseLevel;

	/// <summary>
	/// Paired by index with KingdomPowerGoldIncreaseLevel, whose thresholds must ascend for
	/// GetGoldPerDayForKingdomPowerRank.
	/// </summary>
	public int[] KingdomPowerGoldIncrease;
	public int[] KingdomPowerGoldIncreaseLevel;
	
	public int MaxFactionRenown;
	public int[] FactionRenownRewardLevels;
	public SimpleReward[] FactionRenownRewards;
	public Dictionary<int, int> FactionRenownRewardPetIds;
	
	// Faction Renown rewards
	public int MaxTotalFactionRenown;
	/// <summary>
	/// Substituted for any loop reward whose running renown total has reached
	/// MaxTotalFactionRenown.
	/// </summary>
	public SimpleReward MaxTotalFactionRenownReward;
	/// <summary>
	/// Each Amount is a cumulative renown threshold within one pass of the loop; a smaller Amount
	/// than the previous entry starts a new pass.
	/// </summary>
	public RewardAmountPair[] TotalFactionRenownRewardsLoop;
	public string[] TotalFactionRenownRewardsSkillLoop;
	public float[] RenownPerTaskLevel;
	public int[] MaxRenownPerTask;

	/// <summary>
	/// Entries must ascend by Level, since the lookup returns the last entry whose Level the target
	/// reaches.
	/// </summary>
	public TreasureHoardQualityChestLevelData[] TreasureHoardQualityBonusChestLevel;
	public TreasureHoardQualityChestRewardsData[] TreasureHoardQualityRewardsMultipliers;
	public Dictionary<int, TreasureValueData> TreasureHoardTreasureData;
	public string[] TreasureHoardLevelSkillLoop;
	public int TreasureHoardMaxLevel;
	public int TreasureHoardMaxQuality;
	/// <summary>
	/// Defaults to 100 unless the loaded model supplies another value.
	/// </summary>
	public int TreasureHoardMaxChancePercentage = 100;
	public int TreasureHoardLevelBaseCost;
	public int TreasureHoardPerLevelCostIncrease;
	public int TreasureHoardMaxSacrifices;

	//Delve Rooms
	public int[] DelveEventDifficultyPoints;
	public float ProgressionDelveStartTreasureMultiplier;
	public float PreviousDelveStartTreasureMultiplier;
	/// <summary>
	/// Starts at 1.0 so the multiplier has no effect until it is set.
	/// </summary>
	public float CurrentDelveStartTreasureMultiplier = 1.0f;
	public int DelveEventRoomPointsBoss;
	public int DelveEventRoomPointsBase;

	// Emojis
	public EmojiReleaseDate[] EmojiPackReleaseDates;
	public int LowestUnreleasedEmojiPackId;
	
	public EmojiReleaseDate[] EmojiPackPurchaseDates;
	public int LowestUnpurchasableEmojiPackId;

	// Portraits
	public PortraitReleaseDate[] PortraitReleaseDates;
	public int LowestUnreleasedPortraitId;
	
	public PortraitReleaseDate[] PortraitPurchaseDates;
	public int LowestUnpurchasablePortraitId;

	// Titles
	public TitleReleaseDate[] TitleReleaseDates;
	public int LowestUnreleasedTitleId;
	
	public TitleReleaseDate[] TitlePurchaseDates;
	public int LowestUnpurchasableTitleId;

	// Stickers
	public StickerReleaseDate[] StickerReleaseDates;
	public int LowestUnreleasedStickerId;
	
	public StickerReleaseDate[] StickerPurchaseDates;
	public int LowestUnpurchasableStickerId;

	public int GrantHonorAfterPlayerLevel;
	public int MaxStoredHonor = 5;
	public int DailyHonorAllowance = 2;
	/// <summary>
	/// Keyed by RewardType names, since the enum overload of GetSocialItemCost passes ToString().
	/// </summary>
	public Dictionary<string, int> SocialItemCosts;
	public int UserRenameGemCost;
	
	// Call this online/offline after pulling down a new econ model.
	public void FixupData()
	{
	}

	/// <summary>
	/// Resolves a kingdom to its final quest and defers to the quest-id release check; a null quest
	/// list counts as released.
	/// </summary>
	public bool IsKingdomClassReleased(int kingdomId)
	{
		List<QuestData> kingdomQuests = GWGameState.Inst.QuestDataMgr.GetKingdomQuests(kingdomId);
		if(kingdomQuests != null) {
			// The last quest in the kingdom's list is the one whose release date gates the class.
			QuestData questData = kingdomQuests[kingdomQuests.Count - 1];
			return IsClassReleased(questData.Id);
		}
		return true;
	}

	/// <summary>
	/// Ids at or above HeroClassData.BASE_CLASS_ID are class ids; lower ids are quest ids matched
	/// against QuestId.
	/// </summary>
	public bool IsClassReleased(int id)
	{
		if (HeroClassReleaseDates == null) {
			return true;
		}
		
		// A class id is resolved to its class code so the string overload can match on ClassCode.
		if(id >= HeroClassData.BASE_CLASS_ID)
		{
			HeroClassData heroClassData = GWGameState.Inst.WorldData.GetHeroClass(id);
			// An id in the class range with no matching class is reported as unreleased, unlike
			// the other missing-data paths.
			if(heroClassData == null)
				return false;
			
			return IsClassReleased(heroClassData.Code);
		}
		
		for(int x = 0; x < HeroClassReleaseDates.Length; ++x)
		{
			HeroClassReleaseDate classRelease = HeroClassReleaseDates[x];
			// Null entries are skipped, and the first entry with a matching QuestId decides the
			// result.
			if(classRelease == null || classRelease.QuestId != id)
			{
				continue;
			}
			
			return classRelease.IsReleased;
		}
		
		// No entry for the quest means there is no gate, so the class counts as released.
		return true;
	}

	public bool IsClassReleased(string classCode)
	{
		if (HeroClassReleaseDates != null) {
			// Array.Find returns the first entry with a matching ClassCode, or null when none
			// matches.
			var heroClass = Array.Find(HeroClassReleaseDates, e => e.ClassCode == classCode);

			if (GoWApplication.CHEATS) {
				// The conditional binds after the &&, so a missing entry or the show-unreleased
				// flag yields true; only a found entry with the flag off uses its date.
				return heroClass != null && !GWGameState.ShowUnreleasedTroopsAndKingdoms ? heroClass.IsReleased : true;
			}
			else {
				return heroClass != null ? heroClass.IsReleased : true;
			}
			
		}
		return true;
	}

	/// <summary>
	/// Maps a rarity name to a slot in TroopMaxLevelPerRarity; "Hero" uses the flat TroopMaxLevel.
	/// </summary>
	public int GetTroopMaxLevel(string rarity)
	{
		if (TroopMaxLevelPerRarity == null)
		{
			return TroopMaxLevel;
		}

		switch (rarity)
		{
			case "Common":
				return TroopMaxLevelPerRarity[0];
			case "Uncommon":
				return TroopMaxLevelPerRarity[1];
			case "Rare":
				return TroopMaxLevelPerRarity[2];
			case "UltraRare":
				return TroopMaxLevelPerRarity[3];
			case "Epic":
				return TroopMaxLevelPerRarity[4];
			case "Mythic":
				return TroopMaxLevelPerRarity[5];
			case "Hero":
				return TroopMaxLevel;
			default:
				// Unrecognized names fall to the Mythic slot, so the array needs at least six
				// entries whenever it is set.
				return TroopMaxLevelPerRarity[5];
		}
	}

	/// <summary>
	/// Indexes the per-rarity array directly, using the same order as the string overload, where 0
	/// is Common.
	/// </summary>
	public int GetTroopMaxLevel(int rarity)
	{
		return TroopMaxLevelPerRarity[rarity];
	}

	public PuzzleAI.AIWeighting GetAIWeighting()
	{
		// Passes false so that a bad PreferredAIWeighting yields a default weighting instead of
		// recursing.
		return GetAIWeighting(PreferredAIWeighting, false);
	}

	/// <summary>
	/// With three weightings and index 5, the flag sends the call to the preferred index; if that
	/// is also out of range, a new default AIWeighting comes back.
	/// </summary>
	public PuzzleAI.AIWeighting GetAIWeighting(int index, bool usePreferredIfError=true)
	{
		if (AIWeightings != null && AIWeightings.Length > 0 && index >= 0 && index < AIWeightings.Length)
		{
			return AIWeightings[index];
		}
		else 
		{
			if (usePreferredIfError) {
				return GetAIWeighting();
			}
			else {
				return new PuzzleAI.AIWeighting();
			}
		}
	}

	public GuildWarsSentinelData GetSentinelData(GuildWarsSentinelDisplay.SentinelType type)
	{
		GuildWarsSentinelData sentinelData = null;

		// The fast path indexes by the enum's integer value when that slot's BonusType matches;
		// otherwise a linear scan finds the first match, and null is returned when there is none.
		if ((int)type < GuildWarsSentinels.Length && GuildWarsSentinels[(int)type].BonusType == type) {
			sentinelData = GuildWarsSentinels[(int)type];
		}
		else {
			for (int i = 0; i < GuildWarsSentinels.Length; ++i) {
				if (GuildWarsSentinels[i].BonusType == type) {
					sentinelData = GuildWarsSentinels[i];
					break;
				}
			}
		}

		return sentinelData;
	}

	/// <summary>
	/// With thresholds {0, 5, 10}, gold {10, 20, 30} and rank 7, index 2 fails because 7 is below
	/// 10, and index 1 returns 20.
	/// </summary>
	public int GetGoldPerDayForKingdomPowerRank(int powerRank)
	{
		for(int i = KingdomPowerGoldIncreaseLevel.Length-1; i >= 0; --i)
		{
			if(powerRank >= KingdomPowerGoldIncreaseLevel[i])
			{
				return KingdomPowerGoldIncrease[i];
			}
		}

		// Ranks below the first threshold earn no bonus gold.
		return 0;
	}

	/// <summary>
	/// Same as the overload below, with the per-reward renown counts discarded.
	/// </summary>
	public SimpleReward[] GetTotalRenownRewardsForRenown(int nTotalRenown, string sRewardTypeFilter, int nStartRenownCount = 0)
	{
		int[] aCounts;
		return GetTotalRenownRewardsForRenown(nTotalRenown, sRewardTypeFilter, out aCounts, nStartRenownCount);
	}

	/// <summary>
	/// Steps through the reward loop, adding the renown each entry needs, and collects rewards
	/// whose running total lies above nStartRenownCount and at or below nTotalRenown. aRenownCounts
	/// is parallel to the returned rewards.
	/// </summary>
	public SimpleReward[] GetTotalRenownRewardsForRenown(int nTotalRenown, string sRewardTypeFilter, out int[] aRenownCounts, int nStartRenownCount = 0)
	{
		List<SimpleReward> lRewards = new List<SimpleReward>();
		List<int> lCounts = new List<int>();

		int rewardCountup = 0;
		int rewardIndex = 0;

		int prevAmount = 0;
		
		RewardAmountPair[] pairs = TotalFactionRenownRewardsLoop;

		// The loop ends on the first step whose total exceeds nTotalRenown, and that step's reward
		// is not collected.
		while (rewardCountup <= nTotalRenown) {
			RewardAmountPair pair = pairs[rewardIndex % pairs.Length];
			// With loop amounts {10, 25, 50}, the totals run 10, 25, 50; the wrap back to 10 adds
			// a full 10, giving 60, and then 15, giving 75.
			rewardCountup += prevAmount > pair.Amount ? pair.Amount : pair.Amount - prevAmount;
			prevAmount = pair.Amount;

			if (rewardCountup >= MaxTotalFactionRenown) {
				// Past the cap the max reward is used on a separate pair, leaving the configured
				// loop entry as it was.
				pair = new RewardAmountPair { Amount = pair.Amount, Reward = MaxTotalFactionRenownReward };
			}

			// With the amounts above, nTotalRenown 60 and start 10, the rewards at 25, 50 and 60
			// are kept, while 10 is excluded because the start bound is exclusive.
			if (rewardCountup > nStartRenownCount && nTotalRenown >= rewardCountup)
			{
				// A null or empty filter keeps every reward type.
				if (string.IsNullOrEmpty(sRewardTypeFilter) || pair.Reward.Type == sRewardTypeFilter)
				{
					// A new SimpleReward is built for each collected entry rather than handing out
					// the pair's instance.
					lRewards.Add(new SimpleReward(pair.Reward));
					lCounts.Add(rewardCountup);
				}
			}

			++rewardIndex;
		}

		aRenownCounts = lCounts.ToArray();

		return lRewards.ToArray();
	}

	public int GetSocialItemCost(RewardType rewardType)
	{
		return GetSocialItemCost(rewardType.ToString());
	}
	
	public int GetSocialItemCost(string rewardTypeString)
	{
		if (SocialItemCosts == null || !SocialItemCosts.ContainsKey(rewardTypeString))
		{
			// Returns -1 when no table is loaded or the key is absent, marking an item with no
			// configured cost.
			return -1;
		}
		
		return SocialItemCosts[rewardTypeString];
	}

	/// <summary>
	/// Delegates the skill bonus calculation to HelperFunctions using the hoard's skill loop
	/// strings.
	/// </summary>
	public int[] CalculateSkillBonusesForTreasureHoardLevel(int targetLevel)
	{
		return HelperFunctions.GetStatBonusArrayForLevel(TreasureHoardLevelSkillLoop, targetLevel, 1);
	}

	/// <summary>
	/// Returns the Reward of the highest tier whose Level the target reaches, converted to float,
	/// or 0 below the first tier or when no data is loaded.
	/// </summary>
	public float GetTreasureHoardQualityBonusChestLevel(int targetLevel)
	{
		if (TreasureHoardQualityBonusChestLevel == null) {
			return 0f;
		}

		for (int i = TreasureHoardQualityBonusChestLevel.Length - 1; i >= 0; --i) {
			TreasureHoardQualityChestLevelData levelData = TreasureHoardQualityBonusChestLevel[i];

			if (targetLevel >= levelData.Level) {
				return levelData.Reward;
			}
		}

		return 0f;
	}

	public float GetTreasureHoardQualityChestRewardsData(string type, int targetLevel) {
		if (TreasureHoardQualityRewardsMultipliers == null) {
			return 0f;
		}

		// The type is lowercased with the invariant culture and compared with ordinal Equals, so
		// configured Type strings must be lowercase to match.
		string paramType = type.SafeToString().ToLowerInvariant();
		for (int i = TreasureHoardQualityRewardsMultipliers.Length - 1; i >= 0; i--) {
			TreasureHoardQualityChestRewardsData levelData = TreasureHoardQualityRewardsMultipliers[i];

			// Both the level and the type must match, so a type with no tier at or below
			// targetLevel yields 0.
			if (targetLevel >= levelData.Level && paramType.Equals(levelData.Type)) {
				return levelData.Multiplier;
			}
		}

		return 0f;
	}

	/// <summary>
	/// Cost grows linearly with level and is multiplied per treasure; base 100, increase 20, level
	/// 3 and two treasures give (100 + 60) × 2 = 320.
	/// </summary>
	public int GetTreasureHoardUpgradeCost(int level, int numTreasures) {
		int cost = TreasureHoardLevelBaseCost + TreasureHoardPerLevelCostIncrease * level;
		return cost * numTreasures;
	}

	//--
	// Release Dates ------------------------------------
	//--
	public abstract class ReleaseDate
	{
		/// <summary>
		/// Parsed with en-US culture rules the first time IsReleased is read.
		/// </summary>
		public string Date;
		
		[JsonIgnore]
		private long DateLong = -1; 
		
		/// <summary>
		/// A fixed culture makes date parsing independent of the device's locale.
		/// </summary>
		private static CultureInfo cultureInfo = new CultureInfo("en-US"); 

		public bool IsReleased
		{
			get
			{
				// The date is parsed only once, so later changes to Date are not picked up by an
				// instance that has already been checked.
				if(DateLong < 0)
				{
					// AdjustToUniversal converts the parsed time to UTC before it becomes an epoch
					// value.
					DateTime compareDate = DateTime.Parse(Date, cultureInfo, DateTimeStyles.AdjustToUniversal);
					DateLong = TimeUtil.DateTimeToEpoch(compareDate);
				}

				// Released once the server time reaches the release moment; the check is repeated
				// on every read against the current server time.
				return DateLong <= GWGameState.Inst.CurrentServerTime;
			}
		}
		
		/// <summary>
		/// Each subclass exposes its own id field through this property, so release lists can be
		/// handled generically.
		/// </summary>
		public abstract int Id
		{
			get;
		}
	}
	
	public class TroopReleaseDate : ReleaseDate
	{
		public int TroopId;
		
		public override int Id
		{
			get
			{
				return TroopId;
			}
		}
	}
	
	public class KingdomReleaseDate : ReleaseDate
	{
		public int KingdomId;
		
		public override int Id
		{
			get
			{
				return KingdomId;
			}
		}
	}
	
	public class HeroClassReleaseDate : ReleaseDate
	{
		/// <summary>
		/// Matched by the quest-id overload of IsClassReleased.
		/// </summary>
		public int QuestId;
		/// <summary>
		/// Matched by the class-code overload of IsClassReleased.
		/// </summary>
		public string ClassCode;

		public override int Id
		{
			get
			{
				return QuestId;
			}
		}
	}
	
	public class PetReleaseDate : ReleaseDate
	{
		public int PetId;

		public override int Id
		{
			get
			{
				return PetId;
			}
		}
	}
	
	public class RoomReleaseDate : ReleaseDate
	{
		public int RoomId;

		public override int Id
		{
			get
			{
				return RoomId;
			}
		}
	}
	
	public class WeaponReleaseDate : ReleaseDate
	{
		public int WeaponId;

		public override int Id
		{
			get
			{
				return WeaponId;
			}
		}
	}

	public class EmojiReleaseDate : ReleaseDate
	{
		public int EmojiPackId;

		public override int Id
		{
			get
			{
				return EmojiPackId;
			}
		}
	}

	public class PortraitReleaseDate : ReleaseDate
	{
		public int PortraitId;

		public override int Id
		{
			get
			{
				return PortraitId;
			}
		}
	}
	
	public class TitleReleaseDate : ReleaseDate
	{
		public int TitleId;
		
		public override int Id
		{
			get
			{
				return TitleId;
			}
		}
	}

	
	public class StickerReleaseDate : ReleaseDate
	{
		public int StickerId;

		public override int Id
		{
			get
			{
				return StickerId;
			}
		}
	}

	//--
	// Other Stuff -------------------------------------
	//--
	public class DefenceReward
	{
		public int Gold;
		public int Souls;
		public int Keys3;
	}

	/// <summary>
	/// One step of the renown reward loop: the cumulative threshold for this step and the reward it
	/// grants.
	/// </summary>
	public class RewardAmountPair
	{
		public int Amount;
		public SimpleReward Reward;

		public RewardAmountPair() { }

		/// <summary>
		/// Builds a new SimpleReward from the source reward instead of sharing the source's reward
		/// instance.
		/// </summary>
		public RewardAmountPair(RewardAmountPair other)
		{
			Amount = other.Amount;
			Reward = new SimpleReward(other.Reward);
		}
	}

	/// <summary>
	/// One tier of the treasure hoard quality bonus chest, read by
	/// GetTreasureHoardQualityBonusChestLevel.
	/// </summary>
	public struct TreasureHoardQualityChestLevelData {
		public int Level;
		public int Reward;
	}

	/// <summary>
	/// One tier of the treasure hoard reward multipliers; Type must be lowercase to match the
	/// lookup.
	/// </summary>
	public struct TreasureHoardQualityChestRewardsData {
		public int Level;
		public string Type;
		public int Multiplier;
	}

	/// <summary>
	/// Value type stored in TreasureHoardTreasureData.
	/// </summary>
	public struct TreasureValueData {
		public int XP;
		public int UpgradeChance;
	}

	private static Dictionary<string, int> cdx;
}
