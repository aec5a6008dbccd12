/*
 * Holds game settings as plain public fields with defaults, plus three methods that derive values
 * from some of them. Fields without an initializer start at the C# defaults (false, 0 or null)
 * until assigned. GetGuildLevelRequirement and GetChatFontSizesAvailable return their arrays, but
 * first replace a null or empty array with built-in values, writing the replacement back into the
 * field. GetChatFrameIndex maps a user level to a frame index and an embellishment index by
 * walking ChatFrameMaxLevels and then ChatFrameEmbellishmentIncrements. The activity log arrays
 * are read as index-paired tables, and CommunityLink and NotificationTypeData are small records
 * held in arrays here.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Mostly a data holder: the only logic is in the two array getters and GetChatFrameIndex, and no
/// field is validated when it is assigned.
/// </summary>
public class Features
{
    /// <summary>
    /// Character used to split status effect names.
    /// </summary>
    public const char STATUS_EFFECT_SPLIT_CHAR = '_';
    /// <summary>
    /// From here to OffersMenuLevelStartShowing, only Send_PS4_Store_Error_Timeout,
    /// Default_Arena_Team, PuzzleStormDuration, PuzzleStormGemSpawnChance,
    /// MinGuildRankRequiredForGuildWarsRegister and RNGoddessAlgorithmIndex have initializers.
    /// Every other field reads false, 0 or null until it is set.
    /// </summary>
    public bool Arena_Mode;
    public string BadDataError_Link;
    public bool Costume_Bonus;
    public bool Defend_Mode;
    public int DynamicDataCheck_Time;
    public bool Free_Gems;
    public int GuildUserInvite_Limit;
    public bool Guild_Roster_Info;
    public bool Kingdom_Menu_Rank;
    public bool Multiple_Disenchant;
    public bool News_Menu;
    public int Parse_Timeout;
    public bool PvP_Steals_Gold;
    public string ShopError_Link;
    public bool Souls_In_Shop;
    public bool StarterOffer_Menu;
    public bool Use_Matchmaking_Table;
    public int Hero_Level_To_Begin_Scout;
    public int Last_Mastery_Choice_Hero_Level;
    public bool SummonWithBuffs;
    public int Hero_Starting_Weapon;
    public string Global_Chat_IP;
    public string Global_Chat_IP_Dev;
    public int Global_Chat_Login_Timeout;
    public int Global_Chat_Port;
    public int Global_Chat_Room_Soft_Limit;
    public int Global_Chat_Room_Hard_Limit;
    public int Global_Chat_Room_Join_Tries_Before_Fail;
    public int Global_Chat_Ping_Time;
    public int Global_Chat_Message_Chance;
    public int[] Global_Chat_Apply_Chance_On_Types;
    public bool Global_Chat;
    public bool Guild_Chat;
    public bool Chat_Block_Bidirectional;
    public int Chat_Num_Rooms_Created_Before_Login_Refresh;
    public bool CodeRedemption;
    public bool Use_Enhanced_AI;
    public bool Use_Enhanced_AI_Targetting;
    public bool Report_AI_Error;
    public int Maintenance_Interval;
    public bool Send_PS4_Store_Error;
    public int Send_PS4_Store_Error_Timeout = 30;
    /// <summary>
    /// Holds four ids by default. Nothing in this class checks the length of a replacement array.
    /// </summary>
    public int[] Default_Arena_Team = new int[4] { 1064, 6044, 6005, 6019 };
    /// <summary>
    /// Null by default, so a reader must handle a list that was never assigned.
    /// </summary>
    public List<string> Display_PS4_Store_Errors_Usernames;
    public int DailyGuildWarsBattles;
    public int PuzzleStormDuration = 8;
    /// <summary>
    /// A fraction, 0.15, rather than a percentage. PuzzleStormGemSpawnChanceArray is a separate
    /// field and is null by default.
    /// </summary>
    public float PuzzleStormGemSpawnChance = 0.15f;
    public int MinGuildRankRequiredForGuildWarsRegister = 3;
    public bool DisableGemPriorityEditing;
    public int DeathMarkSafetyTurns;
    public CommunityLink[] Community_Links;
    public float[] Animation_Speeds;
    public int Tutorial_SecondBattleEnemyLevels;
    public int MaxLevelForTeamSlots;
    public int MaxFreeTeamSlots;    
    public int MaxTeamSlotImages;
    public int TeamSlotLevelInterval;
    public int CollectedMailLimit;
    public float EnragedDamageMultiplier;
    public bool UseRNGoddess;
    public int RNGoddessAlgorithmIndex = 1;
    public float GemSpamDenyTurn_Weighting;
    public float GemSpamDenyTurn_Weighting_AI;
    public int DisablePuzzleBoardTutorialsAfterLevel;
    public int NewsEventMenuLevelStartShowing;
    public int OffersMenuLevelStartShowing;

    public bool AnimateDownloadTexture = true;
    public int Guild_Announcement_Limit = 140;
    public bool Surge_4_Of_A_Kind;
    public bool Load_World_JSON_On_Relogin;
    /// <summary>
    /// InitialAvatarData and InitialAvatarKingdomIds are separate arrays that both start null.
    /// Nothing here ties their lengths together.
    /// </summary>
    public AvatarData[] InitialAvatarData;
    public int[] InitialAvatarKingdomIds;
    public bool Load_Language_On_Relogin = false;
    public string[] Offer_Menu_Weekly_Bundle_Codes;
    public string Offer_Menu_Monthly_Bundle_Code;
    public bool Reverse_Shop_Items = true;
    public int[] OpenChestAmountWithKeys;
    public int VaultKingdomId;
    /// <summary>
    /// A jagged array, so each inner array may have its own length, and each inner array may be
    /// null.
    /// </summary>
    public int[][] VaultBattleTroops;
    public int EnableRepeatBattleModesAfterLevel;
    /// <summary>
    /// Six consecutive ids, 6490 through 6495, by default.
    /// </summary>
    public int[] SpellCastEffectFromCentreTroopIds = new int[]{ 6490, 6491, 6492, 6493, 6494, 6495 };
    public int LiveEventsRefreshTime = 60;
    public bool NotificationsEnabled = false;
    public NotificationTypeData[] Notification_Types;
    public bool DeserializeJSONThreaded = false;
    public int GachaTroopBountyPointMultiplier = 2;
    public bool RateRewardShowiOS;
    public bool RateRewardShowAndroid;
    public int PvPUnlockLevel = 10;
    public float Chat_FindRoomsInterval = 1.5f;
    public int HeroClassKingdomUnlockLevel = 10;
    public bool AccountRecoveryEnabled;
    public int NumKingdomPowerLevels = 20;
    /// <summary>
    /// Null until assigned, unlike the single PuzzleStormGemSpawnChance value, which has a default.
    /// </summary>
    public float[] PuzzleStormGemSpawnChanceArray;
    public int DelveStartLevel;
    public int DelveLevelIncrement;
    public int DelveMaxLevel;
    /// <summary>
    /// Six entries that rise by 0.1 per index, so index i holds 0.5 plus 0.1 times i. For example,
    /// index 3 holds 0.8 and index 5 holds 1.0.
    /// </summary>
    public float[] DelveRoomLevelPercentPerRarity = new float[]{0.5f, 0.6f, 0.7f, 0.8f, 0.9f, 1.0f}; 
	public int DelveMaxChestLevel;
	public int TreasureHoardStartLevel;
    public bool WebViewEnabled = false;
    public bool UnderworldAutoUnlock = false;
    public int[] DelveRunAwayTroopIds = new int[] { 6219, 6185 };
    public int UpgradeTutorialsTroopId = 6044;
    public int TowerOfDoomUltimateDoomFloor;
    public int OffersMenuFirstShowTime = 0;
    public int FlashOfferFirstShowTime = 0;
    public int FlashOfferDuplicateLeewayTime = 10;
    public int FlashOfferManualSeenSeconds = 60;
    public int HeroMenuUnlockLevel = 5;
    public int[] GuildLevelRequirements;
    public float EnemyTransformLevelModifier = 0.5f;
    /// <summary>
    /// Defaults to int.MaxValue, so no int level is greater than it unless another value is
    /// assigned.
    /// </summary>
    public int FactionEventLevelUnlock = int.MaxValue;
    public bool NotificaitonsWebEnabled = false;
    public int AscendAllButtonLevelRequirement = 1;
    public int AscendAllButtonNotificationLevelRequirement = 100;
    public int GuildRankNameLimit;
    public int GuildRecruitMessageLimit;
    public int GuildRequirementCharLimit;
    public float CursedStatusCleanseModifier = 0.5f;
    /// <summary>
    /// Four entries by default. Reading an index past 3 on the default array would throw.
    /// </summary>
    public int[] BleedStackDamage = new int[] { 1, 3, 6, 10 };
    /// <summary>
    /// Stored as a long, as is GuildJoinCooldown below.
    /// </summary>
    public long GuildActivityLogCooldownTime = 10000;
    /// <summary>
    /// Matched by index with ActivityLogCategories, so both arrays must keep the same length and
    /// order.
    /// </summary>
    public string[] GuildActivityLogBackgrounds = {
                                                      "K29",
                                                      "K06",
                                                      "K21",
                                                      "K27",
                                                      "K13",
                                                      "K23",
                                                      "Vault",
                                                      "Guild",
                                                      "Guild",
                                                      "Guild",
                                                      "Guild",
                                                      "Invasion",
                                                      "RaidBoss",
                                                      "TowerOfDoom",
                                                      "K29",
                                                      "K06",
                                                      "K21",
                                                      "K27",
                                                      "K13",
                                                      "K23",
                                                      "Vault",
                                                      "GuildWars",
                                                      "Arena",
                                                      "Guild",
                                                      "Guild",
                                                      "GuildWars",
                                                      "Vault",
                                                      "Vault",
                                                      "Guild",
                                                      "K29",
                                                      "K06",
                                                      "K21",
                                                      "K27",
                                                      "K13",
                                                      "K23",
                                                      "Guild",
                                                      "K29",
                                                      "K06",
                                                      "K21",
                                                      "K27",
                                                      "K13",
                                                      "K23",
                                                      "Guild",
                                                      "Guild",
                                                      "Guild",
                                                      "Guild",
                                                      "Guild",
                                                      "Guild",
                                                      "Guild",
                                                      "Guild",
                                                      "Guild",
                                                      "Guild"
                                                  };
    public long GuildJoinCooldown;
    /// <summary>
    /// Read by index together with GuildActivityLogBackgrounds, and both default arrays hold 52
    /// entries. For example, index 0 pairs background "K29" with category "Tasks", which
    /// GuildActivityCategoryIcons maps to "icon_gold_flat".
    /// </summary>
    public string[] ActivityLogCategories = {
                                                    "Tasks",
                                    				"Tasks",
                                    				"Tasks",
                                    				"Tasks",
                                    				"Tasks",
                                    				"Tasks",
                                    				"Tasks",
                                    				"Admin",
                                    				"Admin",
                                    				"Admin",
                                    				"Admin",
                                    				"Event",
                                    				"Event",
                                    				"Event",
                                    				"Statue",
                                    				"Statue",
                                    				"Statue",
                                    				"Statue",
                                    				"Statue",
                                    				"Statue",
                                    				"Admin",
                                    				"Admin",
                                    				"Event",
                                    				"Admin",
                                    				"Admin",
                                    				"Event",
                                    				"Tasks",
                                    				"Tasks",
                                    				"Admin",
                                    				"Tasks",
                                    				"Tasks",
                                    				"Tasks",
                                    				"Tasks",
                                    				"Tasks",
                                    				"Tasks",
                                    				"Admin",
                                    				"Tasks",
                                    				"Tasks",
                                    				"Tasks",
                                    				"Tasks",
                                    				"Tasks",
                                    				"Tasks",
                                    				"Admin",
                                    				"Admin",
                                    				"Admin",
                                    				"Admin",
                                    				"Admin",
                                    				"Admin",
                                    				"Admin",
                                    				"Admin",
                                    				"Admin",
                                    				"Admin"
                                };
	/// <summary>
	/// Keys must cover every value used in ActivityLogCategories.
	/// </summary>
	public Dictionary<string, string> GuildActivityCategoryIcons = new Dictionary<string, string>(){
	                                                                                                    { "Tasks", "icon_gold_flat" },
	                                                                                                    { "Admin", "icon_guild_standing" },
	                                                                                                    { "Event", "icon_guild_trophies" },
	                                                                                                    { "Statue", "icon_gold_flat" }
	                                                                                                };

    /// <summary>
    /// Defaults to 0 and has no fallback getter, unlike GuildLevelRequirements.
    /// </summary>
    public int GuildActivityTimeDetail;


    /// <summary>
    /// An empty or missing array from the server is replaced by eleven default thresholds. The
    /// field itself is overwritten.
    /// </summary>
    public int[] GetGuildLevelRequirement()
    {
        // After the first call that fills in defaults, the field is non-null, so later calls
        // return that same array. Callers share the field's array, so changing an element changes
        // the setting.
        if ( GuildLevelRequirements == null || GuildLevelRequirements.Length <= 0 )
            GuildLevelRequirements = new int[]{ 1, 10, 20, 30, 40, 50, 60, 70, 80, 90, 100 };

        return GuildLevelRequirements;
    }
    public bool NotificaitonsCanWebSendEmailInGame;
    public string Invalid_Characters;

    /// <summary>
    /// Sorted ascending. The frame index is the number of thresholds the user level has reached.
    /// </summary>
    public int[] ChatFrameMaxLevels = new int[] { 100, 200, 300, 400, 500, 600, 700, 800, 900, 1000 }; // After Level X, the title would test at X level (+Embellishment) and lower
    /// <summary>
    /// Sorted ascending, with three entries, so the embellishment index runs from 0 to 3. As with
    /// ChatFrameMaxLevels, the index counts how many entries the remainder has reached.
    /// </summary>
    public int[] ChatFrameEmbellishmentIncrements = new int[] { 25, 50, 70 }; // After Level X, the embellishment would test at X level and lower (0% == Level, 25% == Level + 25, 50% == Level + 50, 75% == Level + 75, On Level Up == Level + 100 == Very Next Level)

    /// <summary>
    /// For example, level 250 reaches 100 and 200, so the frame index is 2. The remainder is 250
    /// minus 200, which is 50, so the embellishment index is 2. Level 1050 passes every threshold,
    /// so the frame index is 10, which is one past the last index. The remainder is then 50
    /// measured against 1000, giving an embellishment index of 2.
    /// </summary>
    public void GetChatFrameIndex( int userLevel, out int frameIndex, out int frameEmbellishmentIndex )
    {
        // With ten default thresholds the frame index runs from 0 to 10. It is 10 only when the
        // level reaches the last threshold.
        frameIndex = 0;
        while ( frameIndex < ChatFrameMaxLevels.Length )
        {
            // Reaching a threshold exactly counts as passing it. For example, level 100 stops at
            // index 1, not 0.
            if ( userLevel < ChatFrameMaxLevels[frameIndex] )
                break;

            frameIndex++;
        }

        // ChatFrameMaxLevels must hold at least one entry, because index 0 is read even when no
        // threshold was reached. Below the first threshold the remainder is negative. For example,
        // level 40 gives 40 minus 100, which is -60, so the embellishment index stays 0.
        int remainingLevelsFromMax = userLevel;
        // The last reached threshold is used; below the first threshold, the first entry is used.
        remainingLevelsFromMax -= ChatFrameMaxLevels[( frameIndex > 0 ) ? frameIndex - 1 : 0];

        // An embellishment index is always produced, even when frameIndex is 0.
        frameEmbellishmentIndex = 0;
        while ( frameEmbellishmentIndex < ChatFrameEmbellishmentIncrements.Length )
        {
            // For example, a remainder of 70 reaches 25, 50 and 70, giving index 3. A remainder of
            // 69 stops at 70, giving index 2.
            if ( remainingLevelsFromMax < ChatFrameEmbellishmentIncrements[frameEmbellishmentIndex] )
                break;

            frameEmbellishmentIndex++;
        }
    }

    /// <summary>
    /// Four options with ids 0 to 3, each paired with an icon sprite name.
    /// </summary>
    public ReportDialog.ReportOption[] ReportOptions = new ReportDialog.ReportOption[] { new ReportDialog.ReportOption( 0, "flaticon_chat" ),
                                                                                         new ReportDialog.ReportOption( 1, "icon_skill_attack" ),
                                                                                         new ReportDialog.ReportOption( 2, "icon_souls_flat" ),
                                                                                         new ReportDialog.ReportOption( 3, "icon_star" ) };

    /// <summary>
    /// Default values are the same as the fallback in GetChatFontSizesAvailable, so a null or empty
    /// array reads the same as the untouched default.
    /// </summary>
    public int[] ChatTextSizes = new int[] { 26, 36, 46 };
    /// <summary>
    /// Falls back to the default sizes when the server sends none, and overwrites the field.
    /// </summary>
    public int[] GetChatFontSizesAvailable()
    {
        // Replacement writes a new array into the field, so later calls skip this branch and
        // return it.
        if ( ChatTextSizes == null || ChatTextSizes.Length <= 0 )
            ChatTextSizes = new int[] { 26, 36, 46 };

        return ChatTextSizes;
    }

    /// <summary>
    /// Six choices by default, in ascending order.
    /// </summary>
    public int[] ChatMessageLimits = new int[] { 50, 100, 200, 250, 300, 400 };

    /// <summary>
    /// Fractions from 0 to 1.0 in four steps, so the first choice is 0 and the last is the full
    /// 1.0.
    /// </summary>
    public float[] ChatWindowSizePercents = new float[] { 0, 0.33f, 0.66f, 1.0f };
    /// <summary>
    /// A fraction between 0 and 1, here 0.75.
    /// </summary>
    public float ChatMaxOpacity = 0.75f;

    public int ContentCalloutFirstShowTime = 0;
    public int ContentCalloutLevelStartShowing = 1;

    public int LevelTutorialTargetLevel = 5;

    public int SurveyFirstShowTime = 300;

    public int ChatXBClearAllowedCommunicationInterval = 3600000;

    public int SurveySpeedCap = 3;
    
    public int ProfileShowHonorRankFrom = 2;
}

/// <summary>
/// Pairs a link string with a localized display name. Both fields start null.
/// </summary>
public class CommunityLink
{
    public string Link;
    public ServerLocalizedString Name;
}

/// <summary>
/// Forms a tree: each entry may hold further entries in SubTypes, which stays null for a leaf
/// unless it is assigned.
/// </summary>
public class NotificationTypeData
{
    public string Name;
    public string Tag;
    public bool Active;
    public NotificationTypeData[] SubTypes = null;
    /// <summary>
    /// Email and Device are separate flags that both default to false, independent of Active.
    /// </summary>
    public bool Email;
    public bool Device;
}
