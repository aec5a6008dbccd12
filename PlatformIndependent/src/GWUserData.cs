/*
 * Holds one player's account state as deserialized from server JSON and answers game-rule
 * questions about it: kingdom ownership and income, troop counts and team availability, offers,
 * pets, chat unlocks, tutorials, mastery and achievements. Most collections are dictionaries keyed
 * by the string form of an integer id, so lookups turn ids into strings with ToString before
 * ContainsKey. UpdateLinks has to run after a load to attach static game data (kingdoms, troops,
 * spells, quests, pets) to the progress entries, because several queries read those links rather
 * than looking them up. Many methods also read global state through GWGameState.Inst, chiefly
 * EconomyModel tables, Features flags and CurrentServerTime in milliseconds, and the methods that
 * change KingdomTroops set Dirty.
 */
using Newtonsoft.Json;
using Dalnorex.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class GWUserData
{
     /// <summary>
     /// Key under which SaveArenaWeaponId and GetSavedArenaWeaponId keep the arena weapon inside
     /// KingdomWeapon, so it shares that dictionary with the per-kingdom weapon entries.
     /// </summary>
     public const string ARENA_WEAPON_KINGDOM = "10";

     /// <summary>
     /// Builds non-PvP data: with IsPvPData false, UpdateLinks totals kingdom power instead of
     /// rolling arena weapons, and hero lookups such as GetKingdomTroops and GetSaltyBetTroop
     /// return GWHeroDataProgress.HeroProgress rather than the PvP instance.
     /// </summary>
     public GWUserData() 
     {
        IsPvPData = false;
     }

     /// <summary>
     /// Passing true marks the data as PvP data: UpdateLinks then replaces ArenaTroops placeholders
     /// with random weapons and skips the TotalKingdomPower sum, and hero progress objects created
     /// here receive this flag.
     /// </summary>
     public GWUserData(bool isPvP)
     {
         IsPvPData = isPvP;
     }

	 public bool IsPvPData = false;
     public bool IsDefendData = false;

     public string Name;
     public string NameCode;
     public string RandomName;
     public string RandomNameMale;
     public string RandomNameFemale;
     public string Id;
     /// <summary>
     /// A null UGMRestricted reads as unrestricted; only an explicit true counts.
     /// </summary>
     public bool IsUGMRestricted { get { return UGMRestricted == true; } }
     /// <summary>
     /// Compares for inequality only, so a LevelNew below Level also reports true; there is no
     /// greater-than check.
     /// </summary>
     public bool HasGainedLevel { get { return LevelNew != Level; } }
     public int Level;
     /// <summary>
     /// Compared with Level by HasGainedLevel and with the level-up stat table by
     /// GetNextHeroStatGainedLevel.
     /// </summary>
     public int LevelNew;
     public int Gold;
     public int Gems;
     public int Souls;
     public int Potions;
     public int Attack;
     public int AttackNew;
     public int SpellPower;
     public int SpellPowerNew;
     public int Armor;
     public int ArmorNew;
     public int MaxHealth;
     public int MaxHealthNew;
     public int Keys;
     public int Keys2;
     public int[] KeyTypes;
     public int Glory;
     public int OldGlory;
     public int GloryTargetPrev;
     public int GloryTargetNext;
     public int GloryTargetOld;
     public int UnspentLevelUpPoints;
     /// <summary>
     /// UpdateLinks creates an empty GWWeeklyTokens when this is missing; GetCurrencyAmount reads
     /// its Amount for Glory costs.
     /// </summary>
     public GWWeeklyTokens WeeklyTokens;
     public int TreasureMaps;
     public bool? UGMRestricted;
     /// <summary>
     /// Values of Difficulty; 0 is normal (Hero.GetDifficultyString).
     /// </summary>
     public enum DifficultyType
     {
         Normal = 0,
     }
     /// <summary>
     /// Index into EconomyModel.DifficultySettings for the XP, gold and souls bonus getters, so it
     /// has to lie within that array; DifficultyType names only Normal = 0.
     /// </summary>
     public int Difficulty;
     public int TroopAttackBonus;
     public int TroopArmorBonus;
     public int TroopMagicBonus;
     public int TroopHealthBonus;
     public int ScoutCost;
     /// <summary>
     /// Last highest base rarity seen among owned troops; CheckIfNewTroopBaseRarity compares
     /// against it to detect a newly reached rarity and then rewrites it.
     /// </summary>
     public int HighestRecordedTroopRarity;
     public int VaultKeys;
     public float TreasureGnomeSpawnChance;
     /// <summary>
     /// Starts true and is set again by AddKingdomTroop and RemoveKingdomTroop whenever
     /// KingdomTroops changes; nothing in this class clears it.
     /// </summary>
     public bool Dirty = true;

     //AVATARS
     public int Skin_Body;
     public int Skin_Head;
     public int Race;
     public int RaceAlt;
     public int Gender;

    /// <summary>
    /// Rebuilt from the Race, Gender and Skin_ fields by UpdateLinks and RefreshAvatarData; it
    /// stays null until one of them has run, and outside code cannot assign it.
    /// </summary>
    public AvatarData AvatarData { get; private set; }

     public int Skin_Costume;
     public int Skin_FaceFeature;
     public int Skin_FaceFeatureColor;
     public int Skin_Hair;
     public int Skin_HairColor;
     //Should be named OwnedSkins, but I'm not changing data JSON names while its in production
     public int[] SkinsOwned;
     public int[] RacesOwned;

     /// <summary>
     /// Read without a null check by the XP, gold and souls bonus percent getters.
     /// </summary>
     public CostumeBonuses CostumeBonus;

     //KINGDOMS/QUESTS
     public int HomeKingdomId;
     public int CurrentKingdomId;
     public int CurrentObjectiveIndex;
     /// <summary>
     /// Backing field for CurrentQuestId; GetQuestProgressData falls back to this value when asked
     /// for quest -1, and GetCurrentQuestData always uses it.
     /// </summary>
     private int _CurrentQuestId;

     public int CurrentQuestId
     {
         get { return _CurrentQuestId; }
         set { _CurrentQuestId = value; }
     }

     public int CurrentBattleIndex;

     //GEM MASTERY
     public int[] GemMastery;
     public int[] WeaponsOwned;
     /// <summary>
     /// Weapon choice per kingdom, keyed by kingdom id string; it also holds the arena weapon under
     /// ARENA_WEAPON_KINGDOM. SaveArenaWeaponId and GetSavedArenaWeaponId expect it to be non-null.
     /// </summary>
     public Dictionary<string, int> KingdomWeapon;
     /// <summary>
     /// Troop slots per kingdom, keyed by kingdom id string; slots may be null, which the
     /// NullableIntDictionary converter handles. AddKingdomTroop and RemoveKingdomTroop replace the
     /// whole array rather than editing it in place.
     /// </summary>
     [JsonConverter(typeof(NullableIntDictionary))]
     public Dictionary<string, int?[]> KingdomTroops;
     /// <summary>
     /// Arena slot ids; GetArenaWeaponId picks the weapon among them, and for PvP data UpdateLinks
     /// turns entries equal to 1 into random weapon ids.
     /// </summary>
     public int[] ArenaTroops;

     //PAY OFFER
     public long LastOfferTime;

     public Dictionary<string, KingdomPower> KingdomPower;

     /// <summary>
     /// Kingdom progress keyed by kingdom id string. UpdateKingdomProgressLinks fills each numeric
     /// entry's Kingdom reference, which GetTotalGoldPerDay, GetTotalObjectivesDone and the quest
     /// totals read directly.
     /// </summary>
     public Dictionary<string, GWProgress> Progress;

     /// <summary>
     /// Returns the same dictionary object as Progress, not a copy, so changes through either name
     /// are shared.
     /// </summary>
     public Dictionary<string, GWProgress> KingdomProgress
     {
         get { return Progress; }
     }

     /// <summary>
     /// Owned troop progress keyed by troop id string. UpdateTroopLinks writes TroopId and
     /// TroopData from the key, and most troop queries here iterate this dictionary without a null
     /// check, so it is expected to be present after loading.
     /// </summary>
     public Dictionary<string, GWTroopDataProgress> Troops;
     public Dictionary<string, GWProgressQuest> ProgressQuest;
     /// <summary>
     /// Tutorial step flags keyed by the step's integer value as a string; see HasCompletedTutorial
     /// and the setters below.
     /// </summary>
     public Dictionary<string, bool> ProgressTutorial;
     /// <summary>
     /// Hero class progress keyed by class code; having a key here is what HasClass treats as
     /// owning the class.
     /// </summary>
     public Dictionary<string, HeroClassProgress> ClassData;
     
     //ACHIEVEMENTS
     [JsonConverter(typeof(NullableIntArray))]
     public int?[] AchievementProgress;

     //SELECTED TROOPS
     public int[] SelectedTroops;
     /// <summary>
     /// Falls back to the string "none" when Class is null or empty, the same value RecentClass
     /// uses for no class.
     /// </summary>
     public string GetDefaultClass()
     {
       return String.IsNullOrEmpty(Class) ? "none" : Class;
     }
     /// <summary>
     /// Not serialized; computed on each read from the last selected team. The team's Class is used
     /// only if LastSelectedTeam indexes Teams and ClassData has an entry for that class, otherwise
     /// "none" is returned; for example LastSelectedTeam 4 with three teams gives "none".
     /// </summary>
     [JsonIgnore]
     public string RecentClass
     {
         get
         {
             string recentClass = LastSelectedTeam < Teams.Length && LastSelectedTeam >= 0 ? Teams[LastSelectedTeam].Class : string.Empty;
             return (!string.IsNullOrEmpty(recentClass) && ClassData != null && ClassData.ContainsKey(recentClass)) ? recentClass : "none";
         }
     }

    /// <summary>
    /// Kingdom level per kingdom id as an int key, unlike the string keys of Progress;
    /// GetKingdomLevel and the kingdom mastery bonus read it without a null check.
    /// </summary>
    public Dictionary<int, int> KingdomLevels;
    public int NumKingdomsOwned;
    public TaskProgressGroup Tasks;

    public int[] PendingTutorials;
    /// <summary>
    /// Not serialized; UpdateLinks recomputes it as the sum of every Progress entry's PowerRank for
    /// non-PvP data and leaves it untouched for PvP data.
    /// </summary>
    [JsonIgnore]
    public int TotalKingdomPower;
    /// <summary>
    /// Index into Teams for defending. UpdateLinks raises negative values to 0, GetDefenseTeam caps
    /// it at the last team, and during a guild war GetDefenseTeamIndex may use GuildWarsTeams
    /// instead.
    /// </summary>
    public int DefenseTeam;
    public Team[] Teams;
    /// <summary>
    /// Index of the team whose Class becomes RecentClass; out-of-range values are tolerated there
    /// and yield "none".
    /// </summary>
    public int LastSelectedTeam;
    public int[] DefenseTeamPreferences;
    public Dictionary<int, KingdomBattle> ExploreData;
    public Dictionary<int, int> Runes;
    public Dictionary<int, int> Orbs;

    //VIP
    public bool CanCollectVIP;
    public bool VIPChests;
    public int VIPLevel;
    public int VIPPoints;
    /// <summary>
    /// Read without a null check by the XP, gold and souls bonus percent getters.
    /// </summary>
    public VIPBonus VIPBonus;
    public RingOfWonderBonus RingOfWonderBonus;
    public RMTPurchase[] RMTPurchases;
    public bool HasPurchased;

    //GUILDS
    //
    public bool GuildCanKick
    {
        get
        {
            // Lower GuildRank numbers pass, because the check is rank <= required rank: with a
            // required rank of 2, ranks 1 and 2 may kick and rank 3 may not. Without a loaded
            // EconomyModel all three guild permissions report false.
            if (GWGameState.Inst.EconomyModel == null)
                return false;
            return GuildRank <= GWGameState.Inst.EconomyModel.GuildRankRequiredToKick;
        }
    }

    public bool GuildCanDemote
    {
        get
        {
            // Same rank comparison as GuildCanKick, against the demote threshold.
            if (GWGameState.Inst.EconomyModel == null)
                return false;
            return GuildRank <= GWGameState.Inst.EconomyModel.GuildRankRequiredToDemote;
        }
    }

    public bool GuildCanPromote
    {
        get
        {
            // Same rank comparison, against the promote threshold.
            if (GWGameState.Inst.EconomyModel == null)
                return false;
            return GuildRank <= GWGameState.Inst.EconomyModel.GuildRankRequiredToPromote;
        }
    }

    // Check if user is in a guild, only use this instead of GuildId
    // GuildId will be null or an EmptyString ("") when user is not in a guild
    public bool IsInGuild
    {
        get
        {
            // Besides null and empty, the literal "none" also means no guild, so checking GuildId
            // by hand elsewhere would miss that case.
            return GuildId != null && GuildId != "" && GuildId != "none";
        }
    }
     public string GuildId;
     public string GuildName;
     public int GuildRank;
     public int GuildGoldContributedWeekly;
     public int GuildGoldContributedTotal;
     public int GuildTrophiesWeekly;
     public int GuildTrophiesTotal;
     public int GuildMessage;
     public long? GuildJoinTime;
     public int GuildSealsTotal;
     public int GuildSealsWeekly;
     public int GuildSealsWeeklyMaxUser;
     /// <summary>
     /// Indexed by gem color value; GetGemMasteryContributionFromGuild adds the entry for a color
     /// only while IsInGuild holds and the index is in range.
     /// </summary>
     public int[] GuildStatueLevels;
     public long?[] GuildTaskBonuses;
     public int Seals;
     public int[] SealsTasksCompleteWeekly;
     public int? GuildPurchase;
     public int GuildTroopArmorBonus;
     public int GuildTroopAttackBonus;
     public int GuildTroopMagicBonus;
     public int GuildTroopHealthBonus;

     public int GuildWarsTokens;

     public int[] GuildWarsStatBonuses;
     public int[] GuildWarsTeams;
     public Team[] LockedGuildWarsTeams;
     //
    //-----------------------------------
     public int SoulforgeLevel;
     public int SoulforgeNumTroopDefeated;
     public int JewelShards;
     public int[] Jewels;
     public int Diamonds;

     public int SoulForgeLevelForAnalytics
     {
         get
         {
             // Adds one to SoulforgeLevel once Soulforge is unlocked, so an unlocked level 0
             // reports 1 and stays distinct from the 0 reported while locked. The Soulforge case
             // of IsMiniGameAvailable does not use the kingdom argument.
             if (IsMiniGameAvailable(Minigame.Soulforge, -1))
                 return SoulforgeLevel + 1;
             return 0;
         }
     }

     //DEFENDER TEAM DATA
     public int NumDefenses;
     public int DefendWins;
     public bool CanCollectSubscriptions;
     public int DefenseBanner;
     public GWPvPRewardData DefenseData;
     
     //MESSAGE OF DAY
     public string NewsTitle;
     public string NewsContent;

     //MAIL
     public bool HasNewMail;

     //REFUNDS
     public int[] Refunds;

     //DATE VARIABLES
     public int ServerStatus;
     public long ServerTime;
     public string ServerVersion;
     public int UnixDateOffset;
     /// <summary>
     /// Start of the current day; IsNewDay compares LastLoginTime against it.
     /// </summary>
     public long StartDayTime;
     public long NextStartDayTime;
     public long StartWeekTime;
     public long NextStartWeekTime;
     public long LastLoginTime;
     public long LastPlayed;
     /// <summary>
     /// Milliseconds, like the CurrentServerTime it is compared with in CanCollectGoldFromKingdom.
     /// </summary>
     public long LastCollectTime;
     public long LastDefendTime;
     public long LastDefendCheckTime;
     public long LastDynamicDataCheck;
     public long LastAdTime;
     /// <summary>
     /// Starts as an empty list rather than null, so callers can add to it without creating it
     /// first.
     /// </summary>
     public List<string> LocallyConsumedDLC = new List<string>();
     public string ClientVersionNumber;
     public string NextClientVersionNumber;
     public string OutOfDateURL_IOS;
     public string OutOfDateURL_Android;

     //EMAIL
     public string Email;
     public bool EmailLinked;

     public int HasLinkedAccount;
     public bool HasViewedAlertsPrompt;
     public string EventFile;
    public string ConsoleId;

     //MESSAGING
     public MessageMgr.CSMessage[] Messages;
     
     public GWEventData CurrentEventData;

    public string ChatRoomName;

     // FORCE VIEW
     public string ForceVersionNumber;

     public TaskCompleteData[] TaskRewardsData;

     public long LastTaskResetTime;

     // These can be null if server does not send values
     public int? GoldToWin;
     public int? TrophiesToWin;
     public int? GoldStolen;
     public int? GloryToWin;
     public int? PointsToWin;
     public int? PointsToLose;

     // EVENTS
     public int EventPoints;
     /// <summary>
     /// One entry per event reward index; HasCollectedEventReward treats only the value 1 as
     /// collected.
     /// </summary>
     public int[] EventRewardsCollected;

     // Only avaailble in initial login response
     public ChatUserInfo[] ChatBlockList;

    //Special Offers

    /// <summary>
    /// Returns a list of the current special offers selected for this user or null,
	/// no special offers are available.
	///
    /// This data comes in via the login and must be updated manually.
    /// 
    /// NOTE: This is different for each player.
    /// </summary>
    /// <returns>The current special offers.</returns>
    public List<GWShopData> GetCurrentSpecialOffers()
    {
        // The offer window is checked before any shop lookup, so an expired or unset OfferCurrent
        // never reaches GWShopDataMgr, and the method returns null rather than an empty list.
        if (!IsOfferPackValid())
        {
            // Not valid offers
            return null;
        }

        List<GWShopData> ret = new List<GWShopData>();

        // OfferCurrent is the offerId
        GWShopData mainOfferPack = GWShopDataMgr.Inst.GetShopDataFromOfferId(this.OfferCurrent, false);

        // A missing main pack also yields null, so callers see the same result as for an invalid
        // window.
        if (mainOfferPack == null)
        {
            // Invalid offer
            return null;
        }

        // The main pack is always first; the pack named by its AssociatedOfferId, when found, is
        // appended second, so a non-null result has one or two entries.
        ret.Add(mainOfferPack);

        GWShopData alternateOfferPack = GWShopDataMgr.Inst.GetShopDataFromOfferId(mainOfferPack.AssociatedOfferId, false); // get alt offer
        if (alternateOfferPack != null)
        {
            ret.Add(alternateOfferPack);
        }

        return ret;
    }

    /// <summary>
    /// Offer id of the current special offer; IsOfferPackValid treats values of 0 or below as no
    /// offer.
    /// </summary>
    public int OfferCurrent;
     /// <summary>
     /// Stored in seconds: IsOfferPackValid multiplies OfferEndTime and OfferStartTime by 1000
     /// before comparing them with the millisecond CurrentServerTime.
     /// </summary>
     public long OfferEndTime;
     public long OfferStartTime;
     public long OfferShownTime;

     /// <summary>
     /// Flash offers by string key; GetValidFlashOffers filters them by time, type and shop
     /// validity, and GetBestDisplayFlashOffer picks one of those to show.
     /// </summary>
     public Dictionary<string, GWOfferData> RunningOffers;

     public bool HasRated;

     public List<GWOfferData> GetValidFlashOffers(GWOfferData.OfferType offerType)
     {
         // Casts the enum to its int value; the int overload treats any negative value as no type
         // filter.
         return GetValidFlashOffers((int)offerType);
     }
     /// <summary>
     /// Returns a list of valid flash offers, where there are no expired/invalid offers and if a base/upgrade offer is present then the base campaign is beyond the upgrade campaign (based on offertype).
     /// </summary>
     /// <param name="type">Type of offer to filter </param>
     /// <returns></returns>
     public List<GWOfferData> GetValidFlashOffers(int type = -1)
     {
         // The result is never null: with no RunningOffers an empty list comes back.
         List<GWOfferData> offers = new List<GWOfferData>();
         if (RunningOffers == null)
             return offers;

         // Server time in milliseconds, compared with the offers' millisecond start and end
         // fields.
         long timeNowUNIX = GWGameState.Inst.CurrentServerTime;

         // Get all non-expired offers with the same type
         foreach (KeyValuePair<string, GWOfferData> offerKvp in RunningOffers)
         {
             GWOfferData offerData = offerKvp.Value;
             // Drops null offers and those not yet started or already ended; an offer whose start
             // or end equals the current time is kept.
             if (offerData == null || offerData.StartTimeMilliseconds > timeNowUNIX || offerData.EndTimeMilliseconds < timeNowUNIX)
                 continue;
             // With the default type of -1 every type passes; otherwise only offers of exactly
             // that type remain.
             if (type >= 0 && type != (int)offerData.Type)
                 continue;
             // An offer is kept only if its shop data exists and reports IsValid.
             if (offerData.OfferShopData == null || !offerData.OfferShopData.IsValid)
                 continue;
             offers.Add(offerData);
         }

         // Tolerance for treating two end times as equal; without Features it is 0, so only
         // identical EndTime values count as the same duration.
         int flashOfferDuplicateLeewayTime = (GWGameState.Inst.Features != null ? GWGameState.Inst.Features.FlashOfferDuplicateLeewayTime : 0);

         // Check if we have any upgrade offers still, if we do trim out any basic offers (and any basics with a shorter time duration)
         for (int i = offers.Count - 1; i >= 0; i--)
         {
             // The outer loop walks backwards because offerData, at index i, may be removed below;
             // removing it shifts only entries above i, so the lower indices still to be visited
             // stay in place.
             GWOfferData offerData = offers[i];
             // Only offers with a positive type value can be removed by this pass; offers of type
             // 0 or below are kept as they are.
             if ((int)offerData.Type <= 0)
                 continue;

             // invalidType starts at -1. For TroopUpgrade1 and WeaponOffer1 it becomes the enum
             // value one higher, and any offer of that higher type then removes the current one.
             GWOfferData.OfferType invalidType = (GWOfferData.OfferType)(-1);
             if (offerData.Type == GWOfferData.OfferType.TroopUpgrade1 || offerData.Type == GWOfferData.OfferType.WeaponOffer1)
                 invalidType = (GWOfferData.OfferType)((int)offerData.Type + 1);

             for (int j = 0; j < offers.Count; j++)
             {
                 GWOfferData checkOfferData = offers[j];
                 if (offerData == checkOfferData)
                     continue;

                 // Same type (basic offer vs basic offer) see if one has a shorter time duration
                 if (checkOfferData.Type == offerData.Type)
                 {
                     // Two end times count as the same when they differ by at most the leeway:
                     // with a leeway of 60, EndTime values 1000 and 1050 are the same duration,
                     // 1000 and 1100 are not.
                     bool sameTimeDuration = Mathf.Abs(checkOfferData.EndTime - offerData.EndTime) <= flashOfferDuplicateLeewayTime;

                     // If the check offer ends earlier remove the current examining offer
                     if (!sameTimeDuration && checkOfferData.EndTime < offerData.EndTime)
                     {
                         // Of two same-type offers with clearly different end times, the one
                         // ending later is removed; break stops the scan because offerData is no
                         // longer in the list.
                         offers.Remove(offerData);
                         break;
                     }
                     // If the time duration is the same then check the priority of both to see which one is better
                     else if (sameTimeDuration && checkOfferData.Priority > offerData.Priority)
                     {
                         // When end times match within the leeway, the offer with lower Priority
                         // is removed; equal priorities keep both.
                         offers.Remove(offerData);
                         break;
                     }
                 }
                 if (checkOfferData.Type == invalidType)
                 {
                     // An offer of the higher type removes the current offer whatever its end time
                     // or priority.
                     offers.Remove(offerData);
                     break;
                 }
             }
         }

         return offers;
     }

     /// <summary>
     /// Will return the best flash offer to show based on if the data shows that it should be shown, how many displays remain for that offer, duration left for the offer and how soon the next display time is.
     ///  
     /// Priority of selection of flash offers goes as followed:
     /// 1) Must have displays remaining greater then 0
     /// 2) Must not have an end time less then the current server time
     /// 3) Must happen after the next display time
     /// 4) Will select the offer that has the highest priority,
     /// 5) Will select the offer that ends first
     /// </summary>
     /// <returns>The best display flash offer.</returns>
     public GWOfferData GetBestDisplayFlashOffer()
     {
         // Works only from offers that already passed GetValidFlashOffers, so type and shop
         // validity are not rechecked here.
         List<GWOfferData> validOffers = GetValidFlashOffers();
         if (validOffers == null || validOffers.Count <= 0)
             return null;

         Features features = GWGameState.Inst.Features;

         // Seconds since app start that must pass before an offer may pop up, compared with
         // Time.realtimeSinceStartup; 300 is used when Features is missing.
         int firstShowTime = 300;
         if (features != null)
             firstShowTime = features.FlashOfferFirstShowTime;

         GWOfferData bestOffer = null;
         long timeNowUNIX = GWGameState.Inst.CurrentServerTime;
         for (int i = 0; i < validOffers.Count; i++)
         {
             GWOfferData offer = validOffers[i];
             if (offer == null)
                 continue;
             // If all times have been shown for this offer
             if (offer.DisplaysRemaining <= 0 || offer.EndTimeMilliseconds < timeNowUNIX)
                 continue;
             // Skips offers whose next allowed display time is still in the future.
             if (offer.NextDisplayTimeMilliseconds > timeNowUNIX)
                 continue;
             // Offers flagged IgnoreStartSessionDelay may show right after launch; all others wait
             // for firstShowTime.
             if (!offer.IgnoreStartSessionDelay && Time.realtimeSinceStartup < firstShowTime)
                 continue;
             // The offer must also have run for its own popup delay: with a start of 1,000,000 ms
             // and a delay of 60,000 ms it is eligible from 1,060,000 ms on.
             if (offer.StartTimeMilliseconds + offer.StartPopupDelayTimeMilliseconds > timeNowUNIX)
                 continue;

             // If we found an offer
             if (bestOffer != null)
             {
                 // If the offer is lower in priority, or ends later than the best offer at equal priority, then we will skip it.
                 if (bestOffer.Priority > offer.Priority)
                 {
                     // With equal priority and equal EndTime the later offer in the list replaces
                     // the earlier one. For example, A (priority 2, end 500) followed by B
                     // (priority 2, end 400) gives B, and a priority 3 offer beats both whatever
                     // its end time.
                     continue;
                 }
                 else if (bestOffer.Priority == offer.Priority && bestOffer.EndTime < offer.EndTime)
                     continue;
             }

             // First offer we found or best offer we found
             bestOffer = offer;
         }

         return bestOffer;

     }

    // PETS
    //
    public int EquippedPetId;
    /// <summary>
    /// Pet progress keyed by pet id string; UpdatePetLinks fills PetId and PetData, which the
    /// effect bonus methods below read.
    /// </summary>
    public Dictionary<string, PetDataProgress> Pets;
    public int[] PetFood;
    public int PetMastery;

    /// <summary>
    /// Static pet data for EquippedPetId, looked up through PetDataMgr rather than from the Pets
    /// progress entries.
    /// </summary>
    public PetData GetPetData()
    {
        return GetPetData(EquippedPetId);
    }

    public PetData GetPetData(int petId)
    {
        return PetDataMgr.Inst.GetPetData(petId);
    }

    public PetDataProgress GetPetProgress(int petId)
    {
        string petKey = petId.SafeToString();
        // Returns null when there are no pets or no entry for this id; an entry with Amount 0 is
        // still returned.
        if (Pets == null || !Pets.ContainsKey(petKey))
            return null;
        return Pets[petKey];
    }

    public bool DoesOwnPet(int petId)
    {
        // An entry with Amount 0 counts as not owned; only a positive Amount does.
        return Pets != null && Pets.ContainsKey(petId.ToString()) && Pets[petId.ToString()].Amount > 0;
    }

    public int CountPets()
    {
        int count = 0;
        if (Pets != null)
        {
            foreach (KeyValuePair<string, PetDataProgress> kvp in Pets)
            {
                // Counts entries with a positive Amount; null values and zero amounts are skipped.
                if (kvp.Value != null && kvp.Value.Amount > 0)
                    count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Sums GetEffectBonus over owned pets whose effect matches and whose EffectTroopType matches
    /// the filter through HelperExtensions.ContainsCaseInsenitive with a current-culture,
    /// case-insensitive comparison. It reads PetData on every entry, so UpdatePetLinks must have
    /// run.
    /// </summary>
    public float GetPetEffectBonus(PetData.EffectType effect, string effectTroopTypeFilter)
    {
        if (Pets == null)
            return 0f;

        float bonus = 0f;
        foreach (PetDataProgress petProgress in Pets.Values)
        {
            if (petProgress.Amount > 0 && petProgress.PetData.Effect == effect && HelperExtensions.ContainsCaseInsenitive(petProgress.PetData.EffectTroopType, effectTroopTypeFilter, StringComparison.CurrentCultureIgnoreCase))
                bonus += petProgress.GetEffectBonus();
        }
        return bonus;
    }

    /// <summary>
    /// Same summing, but EffectData must equal the filter exactly;
    /// GetGemMasteryContributionFromPets calls this once with a color and once with -1.
    /// </summary>
    public float GetPetEffectBonus(PetData.EffectType effect, int effectDataFilter)
    {
        if (Pets == null)
            return 0f;

        float bonus = 0f;
        foreach (PetDataProgress petProgress in Pets.Values)
        {
            if (petProgress.Amount > 0 && petProgress.PetData.Effect == effect && petProgress.PetData.EffectData == effectDataFilter)
                bonus += petProgress.GetEffectBonus();
        }
        return bonus;
    }

    /// <summary>
    /// Unfiltered sum over every owned pet with the effect. Effects other than the three loot types
    /// log a warning first but are still summed.
    /// </summary>
    public float GetPetEffectBonus(PetData.EffectType effect)
    {
        if (Pets == null)
            return 0f;

        if (effect != PetData.EffectType.LootGold && effect != PetData.EffectType.LootSouls && effect != PetData.EffectType.LootXP)
            Debug.LogWarning("No filter applied to pet effect. Generally unless getting the loot bonuses this will not behave correctly.");

        float bonus = 0f;
        foreach (PetDataProgress petProgress in Pets.Values)
        {
            if (petProgress.Amount > 0 && petProgress.PetData.Effect == effect)
                bonus += petProgress.GetEffectBonus();
        }
        return bonus;
    }

    /// <summary>
    /// The result has one slot per GemMastery color. Each owned BuffGemMastery pet adds its bonus,
    /// truncated to int, at the index given by EffectData; indices outside the array, such as -1,
    /// are skipped. A pet with EffectData 2 and bonus 3.7 adds 3 to slot 2.
    /// </summary>
    public int[] GetPetMasteriesBonus()
    {
        int[] masteries = new int[GemMastery.Length];
        if (Pets == null)
            return masteries;

        foreach (PetDataProgress petProgress in Pets.Values)
        {
            if (petProgress.Amount > 0 && petProgress.PetData.Effect == PetData.EffectType.BuffGemMastery)
            {
                int colorIndex = petProgress.PetData.EffectData;
                if (colorIndex < masteries.Length && colorIndex >= 0)
                    masteries[colorIndex] += (int)petProgress.GetEffectBonus();
            }
        }
        return masteries;
    }

    public int GetPetFoodColorAmount(PetData.FoodType foodType)
    {
        return GetPetFoodColorAmount((int)foodType);
    }

    public int GetPetFoodColorAmount(int foodTypeInt)
    {
        // Returns 0 for a missing array or a food type outside it instead of indexing.
        if (PetFood == null || foodTypeInt < 0 || foodTypeInt >= PetFood.Length)
            return 0;
        return PetFood[foodTypeInt];
    }
    //

    // ROOMS
    //
    public Dictionary<string, RoomDataProgress> Rooms;

    public RoomData GetRoomData(int roomId)
    {
        return GWGameState.Inst.RoomDataMgr.GetRoomData(roomId);
    }

    public RoomDataProgress GetRoomProgress(int roomId)
    {
        string roomKey = roomId.SafeToString();
        // Null when there are no rooms or no entry; DoesOwnRoom and CountRooms also require a
        // positive Amount.
        if (Rooms == null || !Rooms.ContainsKey(roomKey))
            return null;
        return Rooms[roomKey];
    }

    public bool DoesOwnRoom(int roomId)
    {
        RoomDataProgress roomProgress = GetRoomProgress(roomId);
        if (roomProgress == null)
            return false;
        return roomProgress.Amount > 0;
    }

    public int CountRooms()
    {
        int count = 0;
        if (Rooms != null)
        {
            foreach (KeyValuePair<string, RoomDataProgress> kvp in Rooms)
            {
                if (kvp.Value != null && kvp.Value.Amount > 0)
                    count++;
            }
        }
        return count;
    }
    //

    // FORGE
    //
    public int[] Ingots;
    public Dictionary<int, WeaponProgress> ProgressWeapons;
    //
    public int DelveAttempts;
     //STORM CHAOS
     public int ChaosShards;
     //
     //Underworld
     public int DailyIngotIncome;
     public int RenownTroopAttackBonus;
     public int RenownTroopArmorBonus;
     public int RenownTroopMagicBonus;
     public int RenownTroopHealthBonus;
     public int TotalFactionRenown
     {
         get
         {
             // Sums Renown over Progress entries whose Status is 2 and whose kingdom has MapIndex
             // 1. GetUnderworldBonusIncome and GetUnderworldBonusIngots turn this total into
             // reward amounts. Progress must be non-null here.
             int renown = 0;
             foreach (KeyValuePair<string, GWProgress> kvp in Progress)
             {
                 if (kvp.Value.Status != 2)
                     continue;
                 // Uses the Kingdom link set by UpdateKingdomProgressLinks when present and
                 // otherwise looks the kingdom up by its key, so it also works before links are
                 // built; unknown kingdoms are skipped.
                 KingdomData kingdomData = (kvp.Value.Kingdom != null ? kvp.Value.Kingdom : KingdomDataMgr.Inst.GetKingdomData(kvp.Key));
                 if (kingdomData == null)
                     continue;
                 if (kingdomData.MapIndex != 1) // These should not hard coded!!!
                     continue;
                 renown += kvp.Value.Renown;
             }
             return renown;
         }
     }

     //FORGE SCROLLS
     public int[] ForgeScrolls;
    //

    // GIFTS
    //
    public Dictionary<int, int> Gifts;
    /// <summary>
    /// Returns 0 when there is no gift table or no entry for this type.
    /// </summary>
    public int GetGiftCount(GiftType giftType)
    {
        int count = 0;

        if (this.Gifts != null && this.Gifts.ContainsKey((int)giftType))
        {
            count = Gifts[(int)giftType];
        }

        return count;
    }

    //
    public int[] NotificationsEnabled;
    public string[] WebAlertChannelIds;

    /// <summary>
    /// Scans the global NotificationData list, not this player's arrays. A tag may match a
    /// top-level entry or one of its SubTypes; type 0 tests the Device flag, type 1 the Web flag,
    /// and any other type never returns true. A matching entry that is disabled does not stop the
    /// search, so a later enabled match with the same tag still wins.
    /// </summary>
    public bool IsNotificationEnabledForTag(string tag, int type = 0)
    {
        for (int i = 0; i < GWGameState.Inst.NotificationData.Length; i++)
        {
            NotificationData notificationData = GWGameState.Inst.NotificationData[i];
            if (notificationData == null)
                continue;

            if (notificationData.Tag == tag)
            {
                if ((type == 0 && notificationData.Device) || (type == 1 && notificationData.Web))
                    return true;
            }

            // Sub-types are searched even when the parent's tag matched but was disabled.
            if (notificationData.SubTypes != null)
            {
                for (int j = 0; j < notificationData.SubTypes.Length; j++)
                {
                    NotificationData subType = notificationData.SubTypes[j];
                    if (subType != null && subType.Tag == tag)
                    {
                        if ((type == 0 && subType.Device) || (type == 1 && subType.Web))
                            return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns element 0 of NotificationsEnabled, so the array must be non-null and non-empty.
    /// </summary>
    public int AreNotificationsEnabledForPlayer()
    {
        return NotificationsEnabled[0];
    }

    /// <summary>
    /// Reads the same element 0 as AreNotificationsEnabledForPlayer.
    /// </summary>
    public int AreNotificationsEnabledForDevice()
    {
        return NotificationsEnabled[0];
    }

    public string GuildRankTitleName;
    public int GuildShield;
    public int GuildShieldColor;
    public int GuildShieldMask;
    public int GuildShieldMaskColor;
    public int GuildShieldFrame;
    public int GuildShieldFrameColor;
    public int GuildShieldEmblem;
    public int GuildShieldEmblemColor;

    // PVP
    //
    public string Class;
     /// <summary>
     /// Epoch time of the last class change, converted by TimeUtil.EpochToDateTime in
     /// GetTimeTilFreeClassChange.
     /// </summary>
     public long ClassChangeTime;
     public int PvPTier;
     public int PvPScore;
     public int PvPWinStreak;
     public int PvPWinStreakTemp;
     public int OverallPvPWinStreak;
     public int TeamScoreDefense;
     public bool Revenge;
     public bool Rival;
     public bool HasPvPRewards;

     //arena attempts
     public ProgressArenaData ProgressArena;

     //ACH for kills
     public PvPStats PvPStats;

    public int? Rank;

    /// <summary>
    /// Casual PvP reports only OverallPvPWinStreak; otherwise the largest of the three streaks.
    /// With overall 4, PvPWinStreak 7 and PvPWinStreakTemp 2 this gives 7, or 4 for casual.
    /// </summary>
    public int GetHighestWinStreak(bool isCasualPvP)
    {
        int winStreak = OverallPvPWinStreak;
        if (!isCasualPvP)
            winStreak = Mathf.Max(OverallPvPWinStreak, PvPWinStreak, PvPWinStreakTemp);
        return winStreak;
    }
    //

    // ChatUpdated
    // 
    public string ChatToken;
    public int PortraitId;
    /// <summary>
    /// Starts at -1, which IsChatTitleUnlocked treats as always unlocked.
    /// </summary>
    public int TitleId = -1;
    public int FlairId = -1;
    /// <summary>
    /// Unlock flags keyed by the index as a string; a key present with false counts as locked, the
    /// same as a missing key.
    /// </summary>
    public Dictionary<string, bool> ChatPortraits;
    public Dictionary<string, bool> ChatTitles;
    public Dictionary<string, bool> ChatEmojis;
    public Dictionary<string, bool> ChatStickers;

    /// <summary>
    /// Starts empty rather than null.
    /// </summary>
    public List<int> CalloutsDismissed = new List<int>();

    public TaskProgress[] ChatTasks;

    public int HonorToAward;
    public Dictionary<string, int> RecentlyHonoredPlayers;
    public int HonorRank;

    //user created surveys
    public SurveyMenu.SurveyData[] Surveys;

    public Dictionary<string, int[]> MVPBadges;

    /// <summary>
    /// Checks this player's own block list first and then the blocked-by list. When ChatBlockList
    /// is null the method returns false at once, so the blocked-by list is not consulted in that
    /// case. Ids are compared with ==, an exact, case-sensitive match.
    /// </summary>
    public bool IsUserBlocked(string userId)
    {       
        // block list
        if (ChatBlockList == null)
            return false;
        for (int i = 0; i < ChatBlockList.Length; i++)
        {
            if (ChatBlockList[i].UserId == userId)
                return true;
        }

        // blocked by list
        if (IsUserBlockedBy(userId))
            return true;

        return false;
    }

    /// <summary>
    /// Consults GWGameState.Inst.ChatBlockedByList only while the Chat_Block_Bidirectional feature
    /// is on; with the feature off or no list, nobody counts as having blocked this player.
    /// Features is read without a null check, so it must be loaded.
    /// </summary>
    public bool IsUserBlockedBy(string userId)
    {
        // Look to see if user is blocked (this only works if the feature for bi blocking is turned on)
        if (!GWGameState.Inst.Features.Chat_Block_Bidirectional || GWGameState.Inst.ChatBlockedByList == null)
            return false;

        ChatUserInfo[] checkList = GWGameState.Inst.ChatBlockedByList;
        for (int i = 0; i < checkList.Length; i++)
        {
            if (checkList[i].UserId == userId)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Returns null without a request when the user is already blocked, the id is null or empty, or
    /// it is this player's own Id; otherwise returns the coroutine that runs the block request
    /// behind the loading screen.
    /// </summary>
    public UnityEngine.Coroutine BlockUser(string userId)
    {
        if (IsUserBlocked(userId))
            return null;
        if (String.IsNullOrEmpty(userId))
            return null;

        if (userId == Id)
            return null;

        GWChatBlockUserLoader chatBlockUserLoader = GWChatBlockUserLoader.Inst;
        // GWChatBlockUserLoader.Inst is a shared instance, so its UserId is set right before
        // DoRequest is handed off.
        chatBlockUserLoader.UserId = userId;
        return GWMenuSuperSystem.Inst.DoWithLoadingScreen(chatBlockUserLoader.DoRequest);
    }

    public UnityEngine.Coroutine UnblockUser(string userId)
    {
        // IsUserBlocked also checks the blocked-by list when ChatBlockList is present, so a user
        // who only appears there still passes and an unblock request is sent.
        if (!IsUserBlocked(userId))
            return null;
        GWChatUnblockUserLoader chatUnblockUserLoader = GWChatUnblockUserLoader.Inst;
        chatUnblockUserLoader.UserId = userId;
        return GWMenuSuperSystem.Inst.DoWithLoadingScreen(chatUnblockUserLoader.DoRequest);
    }

    /// <summary>
    /// The null check on ChatEmojis lives here; the string overload indexes ChatEmojis directly and
    /// expects it to be non-null.
    /// </summary>
    public bool IsChatEmojiPackUnlocked(int index)
    {
        if (ChatEmojis == null)
            return false;

        return IsChatEmojiPackUnlocked(index.ToString());
    }

    public bool IsChatEmojiPackUnlocked(string indexString)
    {
        if (ChatEmojis.ContainsKey(indexString))
        {
            return ChatEmojis[indexString];
        }
        return false;
    }

    /// <summary>
    /// Ownership is per pack: the emoji is mapped to its pack id through GWEmojiMgr and that pack's
    /// unlock flag decides. Without an emoji manager the answer is false.
    /// </summary>
    public bool DoesPlayerOwnEmoji(string emoji)
    {
        GWEmojiMgr emojiMgr = GWGameState.Inst.EmojiMgr;
        if (emojiMgr == null)
            return false;

        int packId = emojiMgr.GetPackIdForEmoji(emoji);
        return IsChatEmojiPackUnlocked(packId);
    }

    // Assumtion:: Assumes users can not unlock individual emojis from a pack
    private List<int> OwnedEmojiPacks;
    /// <summary>
    /// Lazily creates the cache, then rescans ChatEmojis whenever its entry count differs from the
    /// cached pack count. Keys flagged true are added once each, and this method never removes any.
    /// For example {"0": true, "1": false} caches [0], and since 2 entries differ from 1 cached id,
    /// every later call rescans.
    /// </summary>
    public List<int> GetOwnedEmojiPackIds()
    {
        if (OwnedEmojiPacks == null)
            OwnedEmojiPacks = new List<int>();

        if (ChatEmojis == null || ChatEmojis.Count == OwnedEmojiPacks.Count)
            return OwnedEmojiPacks;

        foreach (KeyValuePair<string, bool> kvp in ChatEmojis)
        {
            // Don't care about data that the user does not have
            if (!kvp.Value)
                continue;

            int emojiIndex = -1;
            // Keys that are not integers, or are negative, are ignored.
            bool success = Int32.TryParse(kvp.Key, out emojiIndex);
            if (!success || emojiIndex < 0)
                continue;
            if (!OwnedEmojiPacks.Contains(emojiIndex))
                OwnedEmojiPacks.Add(emojiIndex);
        }
        return OwnedEmojiPacks;
    }

    /// <summary>
    /// False when the table is missing, the key is absent or its flag is false.
    /// </summary>
    public bool IsChatPortraitUnlocked(int index)
    {
        if (ChatPortraits == null)
            return false;

        string portraitId = index.ToString();
        if (ChatPortraits.ContainsKey(portraitId))
        {
            return ChatPortraits[portraitId];
        }
        return false;
    }

    /// <summary>
    /// -1, the TitleId default, is unlocked even when ChatTitles is null.
    /// </summary>
    public bool IsChatTitleUnlocked(int index)
    {
        if (index == -1)
            return true;

        if (ChatTitles == null)
            return false;

        string titleId = index.ToString();
        if (ChatTitles.ContainsKey(titleId))
        {
            return ChatTitles[titleId];
        }
        return false;
    }

    /// <summary>
    /// Same rule as portraits, applied to stickers.
    /// </summary>
    public bool IsChatStickerUnlocked(int index)
    {
        if (ChatStickers == null)
            return false;

        string stickerId = index.ToString();
        if (ChatStickers.ContainsKey(stickerId))
        {
            return ChatStickers[stickerId];
        }
        return false;
    }

    /// <summary>
    /// Counts the unlocked (true) entries across emojis, portraits, titles and stickers and reports
    /// the sum as the social achievement progress. The trophy is awarded at 100 or more: for
    /// example 40 emojis, 30 portraits, 20 titles and 10 stickers reach exactly 100.
    /// </summary>
    public void CheckSocialAchievements()
    {
        int emojiCount = 0;
        if (ChatEmojis != null)
        {
            int emojis = 0;
            foreach (KeyValuePair<string, bool> kvp in ChatEmojis)
            {
                if (kvp.Value)
                    emojis++;
            }
            emojiCount += emojis;
        }

        int portraitCount = 0;
        if (ChatPortraits != null)
        {
            int portraits = 0;
            foreach (KeyValuePair<string, bool> kvp in ChatPortraits)
            {
                if (kvp.Value)
                    portraits++;
            }
            portraitCount += portraits;
        }


        int titleCount = 0;
        if (ChatTitles != null)
        {
            int titles = 0;
            foreach (KeyValuePair<string, bool> kvp in ChatTitles)
            {
                if (kvp.Value)
                    titles++;
            }
            titleCount += titles;
        }


        int stickerCount = 0;
        if (ChatStickers != null)
        {
            int stickers = 0;
            foreach (KeyValuePair<string, bool> kvp in ChatStickers)
            {
                if (kvp.Value)
                    stickers++;
            }
            stickerCount += stickers;
        }

        int socialCount = emojiCount + portraitCount + titleCount + stickerCount;

        // To make this account for changes in purchase updates
        var achievementManager = PlatformIndependent.AchievementManager.Inst;
        // The achievement manager may be missing; the trophy check below still runs in that case.
        if (achievementManager != null)
            achievementManager.UpdateAchievement((int)GWAchievements.AchievementID.Social_ProgressTotal, socialCount);

        GWTrophyMgr.Inst.AwardTrophyChecked("Real Housewives of Krystara", socialCount >= 100);
    }
    // CHECK DEFINITION - not serialized, double reference for added speed
    public bool HasCollectedEventReward(int checkIndex)
    {
        // An index outside the array, or a missing array, counts as not collected; inside it only
        // the value 1 counts.
        if (EventRewardsCollected == null || checkIndex < 0 || checkIndex >= EventRewardsCollected.Length)
            return false;
        return (EventRewardsCollected[checkIndex] == 1);
    }

    /// <summary>
    /// A reward becomes collectable once EventPoints reach its Points, inclusive; a null reward
    /// never does.
    /// </summary>
    public bool CanCollectEventReward(EventData.RewardDisplay checkReward)
    {
        if (checkReward == null)
            return false;
        return checkReward.Points <= EventPoints;
    }

    /// <summary>
    /// Scans the global EventList. Each event's rewards are checked by position against the one
    /// EventRewardsCollected array, so reward i of every event reads the same collected flag.
    /// </summary>
    public bool HasAnyUnredeemedEventRewards()
    {
        EventData[] events = GWGameState.Inst.EventList;
        if (events == null)
            return false;

        for (int i = 0; i < events.Length; i++)
        {
            if (events[i] != null && HasUnredeemedEventReward(events[i].Rewards))
                return true;
        }
        return false;
    }

    /// <summary>
    /// True if any reward is both uncollected at its index and affordable with the current
    /// EventPoints.
    /// </summary>
    public bool HasUnredeemedEventReward(EventData.RewardDisplay[] rewards)
    {
        if (rewards == null)
            return false;

        for (int i = 0; i < rewards.Length; i++)
        {
            if (!HasCollectedEventReward(i) && CanCollectEventReward(rewards[i]))
                return true;
        }
        return false;
    }


    // CHECK DEFINITION - not serialized, double reference for added speed
    public bool OwnsGrowthPack(int index)
    {
        // Adjust index for array
        index--;

        // The argument is 1-based: index 1 checks GrowthPacks[0]. Out-of-range or missing packs
        // count as not owned, and only Owned == 1 counts as owned.
        GWGrowthPack[] growthPacks = GWGameState.Inst.GrowthPacks;
        if (growthPacks == null || index < 0 || index >= growthPacks.Length || growthPacks[index] == null)
            return false;
        return (growthPacks[index].Owned == 1);
    }

    public bool CanSeeGrowthPack()
    {  
        // Level at or above the economy's GrowthPack_ShowLevel; EconomyModel must be loaded. The
        // Path to Glory check below uses the same rule with its own level.
        return (Level >= GWGameState.Inst.EconomyModel.GrowthPack_ShowLevel);
    }

    public bool CanSeePathToGloryPack()
    {
        return Level >= GWGameState.Inst.EconomyModel.PathToGlory_ShowLevel;
    }

    public bool IsOfferPackValid()
    {
        long timeNowUNIX = GWGameState.Inst.CurrentServerTime;
        // OfferCurrent must be positive and the server time, in milliseconds, must lie within the
        // start and end times converted from seconds, both ends inclusive. With start 1000 s and
        // end 2000 s, a server time of 1,500,000 ms is valid and 2,000,001 ms is not.
        if ((OfferCurrent > 0 && timeNowUNIX <= OfferEndTime * 1000) && timeNowUNIX >= OfferStartTime * 1000)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Rebuilds the unserialized links and derived values after new data arrives, and does nothing
    /// until WorldData exists. Kingdom, troop, spell, quest and pet links are refreshed on every
    /// call, while troop-to-kingdom links are rebuilt only for a full update. It then fills
    /// WeeklyTokens if missing, rebuilds AvatarData, fixes up each team, handles the PvP or non-PvP
    /// extras, and syncs the guild purchase value.
    /// </summary>
    public void UpdateLinks(bool fullUpdate = false)
    {
        if (GWGameState.Inst.WorldData == null)
        {
            return;
        }

        // Negative defense indices are raised to 0, so DefenseTeam itself is never negative after
        // this call.
        if (DefenseTeam < 0)
            DefenseTeam = 0;

        UpdateKingdomBattleLinks();
        UpdateKingdomProgressLinks();
        // A full update also relinks troops whose TroopData already matches, instead of skipping
        // them.
        UpdateTroopLinks(fullUpdate);
        UpdateTroopSpellLinks();
        UpdateQuestLinks();
        UpdatePetLinks();

        if (fullUpdate)
        {
            UpdateTroopKingdomLinks();
        }

        if (this.WeeklyTokens == null)
            this.WeeklyTokens = new GWWeeklyTokens();

        // Rebuilt on every call, without the race and gender substitutions that RefreshAvatarData
        // applies.
        this.AvatarData = new AvatarData(this);

        if (this.Teams != null)
        {
          foreach (Team t in this.Teams)
            t.FixupData();
        }

        if (this.IsPvPData)
        {
            // Each ArenaTroops entry equal to 1 is replaced by the id of a random weapon from
            // Hero.GetArenaWeapons; Random.Range excludes its upper bound, so the index stays
            // inside the list.
            if (this.ArenaTroops != null) for (int x = 0; x < this.ArenaTroops.Length; x++)
                {
                    if (this.ArenaTroops[x] == 1)
                    {
                        List<Weapon> validWeapons = Hero.GetArenaWeapons();
                        Weapon randomWeapon = validWeapons[UnityEngine.Random.Range(0, validWeapons.Count)];
                        this.ArenaTroops[x] = randomWeapon.Id;
                    }
                }
        }
        else
        {
            if (this.Progress != null)
            {
                // Reset before summing so repeated UpdateLinks calls do not accumulate.
                TotalKingdomPower = 0;
                foreach (KeyValuePair<string, GWProgress> kvp in this.Progress)
                {
                    TotalKingdomPower += kvp.Value.PowerRank;
                }
            }
        }

        // Also update the guild purchase data so data is prefer-stable (so it doesn't flicker due to server data coming back out of sync)
        if(GWGameState.Inst.GuildData != null && GWGameState.Inst.GuildData.Users != null)
        {

            UserGuildResponseUsers[] guildUsersData = GWGameState.Inst.GuildData.Users;
            // Uses the global UserData, not necessarily this instance, to find the player's row by
            // NameCode.
            GWUserData userData = GWGameState.Inst.UserData;

            for (int i = 0; i < guildUsersData.Length; i++)
            {
                if (guildUsersData[i].NameCode == userData.NameCode)
                {
                    // Nulls count as 0 and the larger value is kept on the guild row: a row value
                    // of 2 with a local null stays 2, and a row of null with a local 1 becomes 1.
                    guildUsersData[i].GuildPurchase = Mathf.Max(guildUsersData[i].GuildPurchase ?? 0, userData.GuildPurchase ?? 0);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Carries four fields over from the previous data only where the new data has none; fields the
    /// new data does send are left alone, and a null previousUserData changes nothing.
    /// </summary>
    public void ConsolidatePreviousData(GWUserData previousUserData)
    {
        if (previousUserData == null) return;
        if (this.PvPStats == null && previousUserData.PvPStats != null) 
        {
            this.PvPStats = previousUserData.PvPStats;
        }

        if (this.CurrentEventData == null && previousUserData.CurrentEventData != null)
        {
            this.CurrentEventData = previousUserData.CurrentEventData;
        }

        if (this.DefenseTeamPreferences == null && previousUserData.DefenseTeamPreferences != null)
        {
            this.DefenseTeamPreferences = previousUserData.DefenseTeamPreferences;
        }

        if (this.GuildWarsStatBonuses == null && previousUserData.GuildWarsStatBonuses != null)
        {
            this.GuildWarsStatBonuses = previousUserData.GuildWarsStatBonuses;
        }
    }

    /// <summary>
    /// Writes an edited avatar back into the serialized fields, then rebuilds AvatarData. The
    /// mapping is not name for name: Armor goes to Skin_Body, CostumeArmor to Skin_Costume,
    /// CostumeHelmet to Skin_Head, and the avatar's PetId becomes EquippedPetId.
    /// </summary>
    public void SetAvatarData(AvatarData newAvatarData) {
      this.Race = (int)newAvatarData.Race;
      this.RaceAlt = newAvatarData.RaceAlt;
      this.Gender = (int)newAvatarData.Gender;
      this.Skin_FaceFeature = newAvatarData.FaceFeature;
      this.Skin_FaceFeatureColor = newAvatarData.FaceFeatureColor;
      this.Skin_Body = newAvatarData.Armor;
      this.Skin_Costume = newAvatarData.CostumeArmor;
      this.Skin_Head = newAvatarData.CostumeHelmet;
      this.Skin_Hair = newAvatarData.Hair;
      this.Skin_HairColor = newAvatarData.HairColor;
      this.EquippedPetId = newAvatarData.PetId;
      this.RefreshAvatarData();
    }

    /// <summary>
    /// Rebuilds AvatarData from the fields, then shows a female Dwarf and a male Lapina as Elf.
    /// Only the rebuilt AvatarData changes; the serialized Race field keeps its value.
    /// </summary>
    public void RefreshAvatarData() {
      this.AvatarData = new AvatarData(this);
      if (this.AvatarData.Race == Avatar.Races.Dwarf) {
        if (this.AvatarData.Gender == Avatar.Genders.Female) {
          this.AvatarData.Race = Avatar.Races.Elf;
        }
      }

      if (this.AvatarData.Race == Avatar.Races.Lapina) {
        if (this.AvatarData.Gender == Avatar.Genders.Male) {
          this.AvatarData.Race = Avatar.Races.Elf;
        }
      }
    }
    /// <summary>
    /// Establish reference links for KingdomBattles, since they're serialized multiple times.
    /// </summary>
    void UpdateKingdomBattleLinks()
    {
        // Numbers every battle of every kingdom in the global KingdomDataMgr, independent of this
        // player's data; the count i restarts at 0 for each kingdom.
        int battleID;
        foreach (KingdomData data in GWGameState.Inst.KingdomDataMgr.KingdomData)
        {       
          int i = 0;
          foreach (KingdomBattle battle in data.Battles)
          {
              // give KingdomBattles a consistent (unique!) ID
              // formula to determine consistent ID for msg passing
              // id = 3000 + (kingdomId - 3000)*100 + number within kingdom (lself 0-based)
                battleID = 3000 + (data.Id - 3000) * 100 + i;
              // For kingdom 3005, battle index 2 gets 3000 + 5 * 100 + 2 = 3502. Ids stay distinct
              // across kingdoms only while each kingdom has fewer than 100 battles.
              battle.Id = battleID;
              battle.KingdomId = data.Id;

            i++;
          }
        }
    }

    // do not serailize findingo bject of type returns
    void UpdateKingdomProgressLinks()
    {
        // Links only entries whose key parses as an integer; the lookup result is stored even when
        // it is null.
        if(Progress == null)
            return;
        foreach (string keyString in Progress.Keys)
        {
            int converted;
            if(Int32.TryParse(keyString, out converted))
            {
                KingdomData kingdomData = GWGameState.Inst.KingdomDataMgr.GetKingdomData(keyString);
                Progress[keyString].Kingdom = kingdomData;
            }
        }
    }

    // do not serailize findingo bject of type returns
    void UpdateTroopLinks(bool forceUpdate = false)
    {
        // Unless forceUpdate is set, entries already linked to matching troop data are left as
        // they are. Every other entry gets TroopId from its key and TroopData from TroopDataMgr,
        // and extra souls are recalculated over all troops at the end. Troops must be non-null.
        GWTroopDataProgress progress;

        // Use a foreach loop because dictionaries cant be modified with index loops.
        foreach (var kvp in Troops)
        {
            progress = kvp.Value;

            if (!forceUpdate)
            {
                // Treasure gnome is a user version of the base troop. Its ID must not be changed
                if (progress.TroopId >= GWTroopData.BASE_TROOP_ID && progress.TroopData != null && progress.TroopId == progress.TroopData.Id)
                {
                    continue;
                }
            }

            //convert key from string to int for all TroopDataProgress objects
            int troopProgressId;
            // A key that does not parse leaves the entry untouched, and a failed data lookup keeps
            // any earlier TroopData rather than clearing it.
            if (int.TryParse(kvp.Key, out troopProgressId))
            {
                progress.TroopId = troopProgressId;

                // update TroopData
                GWTroopData data = GWGameState.Inst.TroopDataMgr.GetTroopData(troopProgressId);
                if (data != null)
                {
                    progress.TroopData = data;
                }
            }
        }

        GWTroopDataMgr.Inst.CalculateExtraSouls(Troops);
    }

    void UpdateTroopKingdomLinks()
    {
        // Links every world troop to its kingdoms through KingdomDataMgr; UpdateLinks runs this
        // only on a full update.
        foreach (GWTroopData data in GWGameState.Inst.WorldData.Troops)
            data.KingdomData = GWGameState.Inst.KingdomDataMgr.GetTroopKingdoms(data.Id);
    }

    void UpdateTroopSpellLinks()
    {
        WorldData worldData = GWGameState.Inst.WorldData;
        // Relinks every world troop's Spell from its SpellId on each UpdateLinks call.
        foreach (GWTroopData data in GWGameState.Inst.WorldData.Troops)
            data.Spell = worldData.GetSpell(data.SpellId);
    }

    // do not serailize findingo bject of type returns
    void UpdateQuestLinks()
    {
        // Keys are passed to GetQuestData as strings without parsing, and each entry's QuestData
        // is overwritten with the result.
        if(ProgressQuest == null)
            return;
        foreach (string keyString in ProgressQuest.Keys)
        {
            GWProgressQuest progressQuest = ProgressQuest[keyString];
            progressQuest.QuestData = GWGameState.Inst.QuestDataMgr.GetQuestData(keyString);
        }
    }

    void UpdatePetLinks()
    {
        if (Pets == null)
            return;

        // Same pattern as troops: PetId comes from the parsed key, and PetData is replaced only
        // when the lookup succeeds.
        foreach (string keyString in Pets.Keys)
        {
            int converted;
            if (Int32.TryParse(keyString, out converted))
            {
                Pets[keyString].PetId = converted;

                // update PetData
                PetData data = GWGameState.Inst.PetDataMgr.GetPetData(converted);
                if (data != null)
                {
                    Pets[keyString].PetData = data;
                }
            }
        }
    }

    /// <summary>
    /// Walks all of Progress instead of indexing by key, and returns true only for an owned entry
    /// whose kingdom data exists, is Used or shown by the unreleased-content flag, and has the
    /// requested Id. The first tutorial kingdom is skipped.
    /// </summary>
    public bool IsKingdomsOwned(int kingdomId)
    {
        if (Progress == null)
        {
            Debug.LogError("IsKingdomsOwned: Progress is null.");
            return false;
        }

        foreach (string key in Progress.Keys)
        {
            if (key == GWDataConstants.KINGDOM_ID_TUTORIAL_1.ToString())
                continue;

            GWProgress progress = Progress[key];
            if (progress != null)
            {
                if (progress.Status == (int)KingdomStatus.Owned)
                {
                    KingdomData tempKingdomData = GWGameState.Inst.KingdomDataMgr.GetKingdomData(key);
                    if (tempKingdomData != null)
                    {
                        if (tempKingdomData.Used || GWGameState.ShowUnreleasedTroopsAndKingdoms)
                        {
                            if (tempKingdomData.Id == kingdomId)
                                return true;
                        }
                    }
                }
            }
        }
        return false;
    }
    /// <summary>
    /// The default MapType.Count selects every map, because GetKingdomsFromStatus treats any index
    /// at or above Count as all maps.
    /// </summary>
    public List<KingdomData> GetKingdomsOwnedByMapType(WorldMapManager.MapType mapType = WorldMapManager.MapType.Count)
    {
        return GetKingdomsOwned((int)mapType);
    }
    public List<KingdomData> GetKingdomsOwned(int mapIndex = -1) // < 0 = all
    {
        return GetKingdomsFromStatus(KingdomStatus.Owned, mapIndex);
    }
    public List<KingdomData> GetKingdomsOwned(WorldMapManager.MapType mapType)
    {
        return GetKingdomsOwnedByMapType(mapType);
    }

    public List<KingdomData> GetUnlockedKingdomsByMapType(WorldMapManager.MapType mapType = WorldMapManager.MapType.Count)
    {
        return GetUnlockedKingdoms((int)mapType);
    }
    public List<KingdomData> GetUnlockedKingdoms(int mapIndex = -1) // < 0 = all
    {
        return GetKingdomsFromStatus(KingdomStatus.Unlocked, mapIndex);
    }

    public List<KingdomData> GetLockedKingdomsByMapType(WorldMapManager.MapType mapType = WorldMapManager.MapType.Count)
    {
        return GetLockedKingdoms((int)mapType);
    }
    public List<KingdomData> GetLockedKingdoms(int mapIndex = -1) // < 0 = all
    {
        return GetKingdomsFromStatus(KingdomStatus.Locked, mapIndex);
    }

    public List<KingdomData> GetKingdomsFromStatus(KingdomStatus status, int mapIndex = -1) // mapIndex < 0 = all, 
    {
        // Returns an empty list, never null, and logs an error when Progress is missing.
        List<KingdomData> ret = new List<KingdomData>();

        if(Progress == null)
        {
            Debug.LogError("GetKingdomsFromStatus:: Progress is null.");
            return ret;
        }

        // Negative indices and indices at or above MapType.Count both mean all maps; -1 and Count
        // give the same list.
        bool allMaps = (mapIndex < 0 || !(mapIndex < (int)WorldMapManager.MapType.Count));
        bool isLocked = (status == KingdomStatus.Locked);

		string tutorialOneKey = (GWDataConstants.KINGDOM_ID_TUTORIAL_1).ToString();
        string tutorialTwoKey = (GWDataConstants.KINGDOM_ID_TUTORIAL_2).ToString();

        int stat = (int)status;

        foreach (string key in Progress.Keys)
        {
			// Both tutorial kingdoms are excluded whatever their status.
			if (key == tutorialOneKey || key == tutorialTwoKey)
				continue;

            GWProgress progress = Progress[key];
            if (progress == null || progress.Status != stat)
                continue;

            KingdomData tempKingdomData = GWGameState.Inst.KingdomDataMgr.GetKingdomData(key);
            // Locked kingdoms are only listed once released and linked.
            bool releaseCheck = isLocked ? tempKingdomData != null && tempKingdomData.IsReleased && tempKingdomData.HasLinks() : true;
            if (tempKingdomData != null)
            {
                // && binds tighter than ||, so this reads (releaseCheck && Used) ||
                // ShowUnreleasedTroopsAndKingdoms: the flag alone admits a known kingdom,
                // bypassing both the release check and Used, while the map filter below still
                // applies.
                if (releaseCheck && tempKingdomData.Used || GWGameState.ShowUnreleasedTroopsAndKingdoms)
                {
                    if (allMaps || mapIndex == tempKingdomData.MapIndex)
                    {
                        ret.Add(tempKingdomData);
                    }
                }
            }
        }
        return ret;
    }
    
    public int CountKingdomsOwned(int mapIndex = -1) // < 0 = all
    {
        int ret = 0;
        // When Progress is missing or NumKingdomsOwned is 0 or less, the server count is returned
        // as is and mapIndex is ignored; otherwise owned kingdoms are counted from Progress for
        // the requested map.
        if (Progress == null || NumKingdomsOwned <= 0)
        {
            // Should really only happen in unity dev environment
            ret = NumKingdomsOwned;
        }
        else
        {
            List<KingdomData> kingdomsOwned = GetKingdomsOwned(mapIndex);

            ret = kingdomsOwned.Count;
        }
        return ret;
    }

    public int GetMaximumKingdomPower()
    {
        int maxKingdomPower = 0;

        // Returns 0 for an empty Progress; Progress must be non-null.
        foreach(KeyValuePair<string, GWProgress> kvp in Progress)
        {
            maxKingdomPower = Mathf.Max(maxKingdomPower, kvp.Value.PowerRank);
        }

        return maxKingdomPower;
    }

    public int GetKingdomPower(KingdomData kingdomData)
    {
        if (kingdomData == null)
            return 0;

        return GetKingdomPower(kingdomData.Id);
    }
    public int GetKingdomPower(int kingdomId)
    {
        return GetKingdomPower(kingdomId.ToString());
    }

    public int GetKingdomPower(string kingdomId) {
        // Returns 0 when the kingdom has no entry or a null one; Progress itself must be non-null.
        if(Progress.ContainsKey(kingdomId))
        {
            if(Progress[kingdomId] != null)
                return Progress[kingdomId].PowerRank;
        }
        return 0;
    }

    public bool HasIncreasedKingdomPower(GWUserData oldData)
    {
        bool hasIncreasedPower = false;

        // Only kingdoms present in both old and new data are checked, and the answer comes from
        // each new entry's HasRankedUpPower flag rather than a comparison of PowerRank values;
        // oldData must be non-null.
        Dictionary<string, GWProgress> oldProgress = oldData.Progress;
        if (oldProgress == null)
            return hasIncreasedPower;

        foreach (KeyValuePair<string, GWProgress> kvp in Progress)
        {
            if (!oldProgress.ContainsKey(kvp.Key))
                continue;

            if(kvp.Value.HasRankedUpPower)
            {
                hasIncreasedPower = true;
                break;
            }
        }

        return hasIncreasedPower;
    }
    public int GetKingdomProgressPercentage()
    {
        int numUnlocked = CountKingdomsOwned(-1);
        int totalNum = GWGameState.Inst.KingdomDataMgr.GetNumKingdomsUsed(-1, true);
        // Owned kingdoms across all maps as a rounded percentage of kingdoms in use: 15 owned of
        // 60 gives 25.
        return Mathf.RoundToInt(100 * (float)numUnlocked / (float)totalNum);
    }
    public bool IsKingdomReleased(int kingdomId)
    {
        return GWGameState.Inst.KingdomDataMgr.IsKingdomReleased(kingdomId);
    }
    public GWProgress GetKingdomProgressData(int kingdomId)
    {
        //map check
        kingdomId = KingdomIds.GetKingdomId(kingdomId);

        // The key is built from the id returned by KingdomIds.GetKingdomId, not from the argument
        // as given; null is returned when Progress or the entry is missing.
        string kingdomIdString = kingdomId.ToString();

        if(Progress != null)
        {
            if (Progress.ContainsKey(kingdomIdString))
            {
                return Progress[kingdomIdString];
            }
        }
        return null;
    }
    public KingdomStatus GetKingdomStatus(int kingdomId)
    {
        GWProgress progress = GetKingdomProgressData(kingdomId);
        if (progress != null)
            return (KingdomStatus)progress.Status;
        // A kingdom without progress counts as Locked.
        return KingdomStatus.Locked;
    }
    public KingdomData GetKingdomData(int kingdomId = KingdomIds.CurrentKingdom)
    {
        //map check
        kingdomId = KingdomIds.GetKingdomId(kingdomId);
        return GWGameState.Inst.KingdomDataMgr.GetKingdomData(kingdomId);
    }
    public QuestData GetCurrentQuestData()
    {
        return GWGameState.Inst.QuestDataMgr.GetQuestData(CurrentQuestId);
    }

    public int GetKingdomRank(int kingdomId = -3)
    {
        //map check
        kingdomId = KingdomIds.GetKingdomId(kingdomId);

        // Rank 0 for missing progress or a status below Owned. An owned kingdom gains one for a
        // finished quest line, one for all challenges and one per troop at max level: quests done,
        // challenges open and three max-level troops give 4.
        int rank = 0;
        GWProgress progress = GetKingdomProgressData(kingdomId);
        if (progress != null)
        {
            if (progress.Status < (int)KingdomStatus.Owned)
                return 0;
            if (HasCompletedQuestForKingdom(kingdomId))
                rank++;
            if (HasCompletedChallengesForKingdom(kingdomId))
                rank++;
            rank += GetMaxLevelTroopCount(kingdomId);
        }
        return rank;
    }
    public bool HasCompletedQuestForKingdom(int kingdomId = -1)
    {
        int currentQuestId = GetKingdomQuestId(kingdomId);
        // True only when the quest id from GetKingdomQuestId equals
        // GWDataConstants.QuestData.NULL.
        return currentQuestId == (int)GWDataConstants.QuestData.NULL;
    }
    public bool HasCompletedChallengesForKingdom(int kingdomId = -1)
    {
        GWProgress progress = GetKingdomProgressData(kingdomId);
        if (progress == null)
            return false;
        return progress.HasCompletedAllChallenges();
    }
    public int CountAvailableChallengesInKingdom(int kingdomId)
    {
        int count = 0;
        GWProgress progress = GetKingdomProgressData(kingdomId);
        // Counts every battle in the kingdom's progress, completed or not.
        if (progress != null)
            count += progress.Battles.Length;
        return count;
    }
    public int GetMaxLevelTroopCount(int kingdomId = -3)
    {
        //map check
        kingdomId = KingdomIds.GetKingdomId(kingdomId);

        KingdomData kingdomData = GetKingdomData(kingdomId);
        int count = 0;
        // Counts the kingdom's troops whose progress level is at or above TroopMaxLevel; Amount is
        // not checked.
        foreach (int troopId in kingdomData.TroopIds)
        {
            GWTroopDataProgress troopProgress = GetTroopProgress(troopId);
            if (troopProgress != null && troopProgress.Level >= GWGameState.Inst.EconomyModel.TroopMaxLevel)
                count++;
        }
        return count;
    }

    public int GetMaximumTroopLevel()
    {
        int maxLevel = 0;

        if (!IsBattleTutorial()) // Don't consider heroes since we don't want them overriding the value, since their levels are from the hero's class and not the stats leveling up, that would mess up the alloted stat points if the user trains a troop greater then the allotment.
        {
            foreach (KeyValuePair<string, GWTroopDataProgress> kvp in Troops)
            {
                if (kvp.Value != null)
                {
                    int kvpLevel = kvp.Value.Level;

                    if (kvpLevel > maxLevel)
                        maxLevel = kvpLevel;
                }
            }
        }
        return maxLevel;
    }

    public int GetMaximumTroopRarity()
    {
        int maxRarity = 0;

        foreach (KeyValuePair<string, GWTroopDataProgress> kvp in Troops)
        {
            GWTroopDataProgress troopProgress = kvp.Value;
            // Only owned troops count, and their current rarity is used, not the base rarity from
            // troop data.
            if (troopProgress == null || troopProgress.Amount <= 0)
            {
                continue;
            }

            // Get current rarity
            int troopRarity = troopProgress.CurrentRarity;
            if (troopRarity > maxRarity)
                maxRarity = troopRarity;
        }

        return maxRarity;
    }

    public int GetNumberOfOwnedTroops(bool uniqueOnly = false)
    {
        // Sums Amount, or counts one per owned entry when uniqueOnly is set, then subtracts the
        // treasure gnome entries the same way. With five owned entries totalling 12 copies, one of
        // them a gnome with 2 copies, the unique count is 4 and the total 10.
        int count = 0;
        foreach(string key in Troops.Keys)
        {
		    if(key == 1.ToString()) // Always ignore the hero
			    continue;

            GWTroopDataProgress progress = Troops[key];
            if (progress.Amount == 0)
                continue;
            if (uniqueOnly)
                count += 1;
            else
                count += progress.Amount;
        }

        // Treasure gnome ids are taken as a contiguous range from common to legendary; each owned
        // one is subtracted because the first loop counted it.
        for (int i = (int)GWDataConstants.TroopData.TREASURE_GNOME_COMMON; i <= (int)GWDataConstants.TroopData.TREASURE_GNOME_LEGENDARY; i++)
        {
            string gnomeKey = i.ToString();
            if (Troops.ContainsKey(gnomeKey) && Troops[i.ToString()].Amount > 0)
            {
                if (uniqueOnly)
                    count -= 1;
                else
                    count -= Troops[gnomeKey].Amount;
            }
        }

        return count;
    }

    public int GetGoldPerDayForKingdom(int kingdomId, bool PretendIsHome = false)
    {
        int goldPerDay = 0;
        // The home kingdom, or PretendIsHome, earns the citadel base rate and any other kingdom
        // the kingdom base. Unlike GetKindgomGoldPerDay, no power-rank bonus is added.
        if (HomeKingdomId == kingdomId || PretendIsHome)
        {
            //home citadel bonus
            goldPerDay += GWGameState.Inst.EconomyModel.DailyIncomeCitadel_Gold;
        }
        else
        {
            //base income for non-home citadel
            goldPerDay += GWGameState.Inst.EconomyModel.DailyIncomeKingdom_Gold;
        }

        GWProgress progress = GetKingdomProgressData(kingdomId);
        // Income is nullable and a null Income compares false, so it adds nothing. Each income
        // step above 1 adds one bonus: Income 3 adds 2 * DailyIncomePerBonus_Gold.
        if (progress != null && progress.Income > 0)
        {
            //income increased income
            goldPerDay += (progress.Income.Value - 1) * GWGameState.Inst.EconomyModel.DailyIncomePerBonus_Gold;
        }

        return goldPerDay;
    }

    /// <summary>
    /// Only the home kingdom can be collected from, and only once the wait since LastCollectTime
    /// has passed. Before the second map quest is complete, owning exactly one kingdom, as counted
    /// on the global UserData, blocks collection.
    /// </summary>
    public bool CanCollectGoldFromKingdom(int kingdomId)
    {
        //NOTE: This is for when there is only one kingdom owned, so the daily coin message needs to appear (without crashing the game).
        if (!IsSecondMapQuestComplete() && GWGameState.Inst.UserData.CountKingdomsOwned(-1) == 1)
        {
            return false;
        }

        if (HomeKingdomId != kingdomId)
        {
            return false;
        }
        GWProgress progress = GetKingdomProgressData(kingdomId);
        if (progress == null)
        {
            return false;
        }
        // The wait is GoldCollectionWait minutes converted to milliseconds, so 60 means 3,600,000
        // ms; the absolute difference means a LastCollectTime ahead of server time also counts as
        // elapsed.
        return (Math.Abs(GWGameState.Inst.CurrentServerTime - LastCollectTime) > GWGameState.Inst.EconomyModel.GoldCollectionWait * 60 * 1000);
    }

    public int GetKindgomGoldPerDay(int kingdomID, bool pretendKingdomIsHome)
    {
        GWProgress progressData = GetKingdomProgressData(kingdomID);

        int powerRank = 0;
        int income = 0;
        // Starts from the kingdom base rate whether or not this is the home kingdom.
        int goldPerDay = GWGameState.Inst.EconomyModel.DailyIncomeKingdom_Gold; // base gold amount

        if (progressData != null)
        {
            if (progressData.Income != null)
            {
                income = (int)progressData.Income;
            }

            if (income > 0)
            {
                goldPerDay += (income - 1) * GWGameState.Inst.EconomyModel.DailyIncomePerBonus_Gold; // income bonus
            }

            powerRank = progressData.PowerRank;
        }

        // The power-rank bonus is always added; a kingdom without progress gets the bonus for rank
        // 0.
        goldPerDay += GWGameState.Inst.EconomyModel.GetGoldPerDayForKingdomPowerRank(powerRank); // troop bonus
        return goldPerDay;
    }
    
    public int GetTotalGoldPerDay()
    {
        // Starts from the citadel rate once, then adds each qualifying kingdom's base, income and
        // power-rank gold, and finally the Underworld renown income.
        int goldPerDay = GWGameState.Inst.EconomyModel.DailyIncomeCitadel_Gold; // base gold amount

        // Go though all kingdoms and get the income
        ICollection<GWProgress> kingdomProgress = GWGameState.Inst.UserData.KingdomProgress.Values; // gets the user's kingdom progress saved on client
        // Reads the global UserData's KingdomProgress rather than this instance and uses each
        // entry's Kingdom link, so UpdateLinks must have run for that data.
        foreach (GWProgress progressData in kingdomProgress)
        {

            // Skip the castle town
            if (progressData.Kingdom.Id == GWDataConstants.KINGDOM_ID_TUTORIAL_1)
                continue;

            if (progressData.Status > (int)KingdomStatus.Unlocked) // all kingdom status' greater then unlocked state (late game kingdom)
            {
                goldPerDay += GWGameState.Inst.EconomyModel.DailyIncomeKingdom_Gold; // base gold amount

                int income = 0;
                if (progressData.Income != null)
                    income = (int)progressData.Income;
                // Same income rule as GetGoldPerDayForKingdom: Income 1 adds nothing, Income 4
                // adds three bonuses.
                if (income > 0)
                    goldPerDay += (income - 1) * GWGameState.Inst.EconomyModel.DailyIncomePerBonus_Gold; // income bonus

                goldPerDay += GWGameState.Inst.EconomyModel.GetGoldPerDayForKingdomPowerRank(progressData.PowerRank); // troop bonus
            }
        }

        // Underworld bonus
        goldPerDay += GetUnderworldBonusIncome();

        return goldPerDay;
    }

    public int GetUnderworldBonusIncome()
    {
        int value = 0;

        // Calc Underworld Renown Bonuses
        SimpleReward[] renownRewards = GWGameState.Inst.EconomyModel.GetTotalRenownRewardsForRenown(TotalFactionRenown, "income", 0);
        // Adds the Amount of every renown reward the economy returns for the current
        // TotalFactionRenown under the "income" key.
        for (int sRewardIndex = 0; sRewardIndex < renownRewards.Length; sRewardIndex++)
        {
            value += renownRewards[sRewardIndex].Amount;
        }

        return value;
    }

    public int GetUnderworldBonusIngots()
    {
        int value = 0;

        // Calc Underworld Renown Bonuses
        SimpleReward[] renownRewards = GWGameState.Inst.EconomyModel.GetTotalRenownRewardsForRenown(TotalFactionRenown, "dailyIngotIncome", 0);
        // Same summation for the "dailyIngotIncome" key.
        for (int sRewardIndex = 0; sRewardIndex < renownRewards.Length; sRewardIndex++)
        {
            value += renownRewards[sRewardIndex].Amount;
        }

        return value;
    }

    public int GetKingdomRenown(int kingdomId)
    {
        GWProgress progress = GetKingdomProgressData(kingdomId);
        if (progress != null)
        {
            return progress.Renown;
        }
        return 0;
    }
    public int GetKingdomLevel(int kingdomId)
    {
        int level = 0;
        // Missing kingdoms report level 0; KingdomLevels must be non-null.
        if (this.KingdomLevels.ContainsKey(kingdomId))
            level = this.KingdomLevels[kingdomId];
        return level;
    }
    public bool ShouldRunKingdomLevelTutorial(int kingdomId)
    {
        // All four must hold: Level above 12, Gold strictly above the first level cost, the
        // kingdom exactly at level 1, and the KingdomInfoGeneral1 step not yet done.
        return Level > 12 && Gold > GWGameState.Inst.EconomyModel.KingdomLevelCost[0] && GetKingdomLevel(kingdomId) == 1 && !HasCompletedTutorial(TutorialMenu.TutorialStep.KingdomInfoGeneral1);
    }
    public GWProgressQuest GetQuestProgressData(int questId = -1)
    {
        // -1 stands for CurrentQuestId.
        if (questId == -1)
            questId = CurrentQuestId;
        string questIdString = questId.ToString();

        if (this.ProgressQuest != null && this.ProgressQuest.ContainsKey(questIdString))
        {
            return this.ProgressQuest[questIdString];
        }
        return null;
    }
    public int GetKingdomQuestId(int kingdomId)
    {
        int questId = 0;
        List<QuestData> questDatas = GWGameState.Inst.QuestDataMgr.GetKingdomQuests(kingdomId);
        // Walks the kingdom's quests in list order and stops at the first that either has progress
        // with Status 1 to 3, or has no progress yet and passes IsQuestLocked, which returns true
        // when all its conditions are met. No such quest leaves 0.
        foreach (QuestData data in questDatas)
        {
            GWProgressQuest progress = GetQuestProgressData(data.Id);
            if (progress != null)
            {
                if (progress.Status >= 1 && progress.Status <= 3)
                {
                    questId = data.Id;
                    break;
                }
            }
            else if (IsQuestLocked(data))
            {
                questId = data.Id;
                break;
            }
        }

        // A quest id for which IsClassReleased is false is reported as 0; the check runs on 0 as
        // well.
        if(!GWGameState.Inst.EconomyModel.IsClassReleased(questId))
            questId = 0;

        return questId;
    }

    public bool IsTutorialComplete()
    {
        GWProgressQuest progress = GetQuestProgressData(9012);
        // Each of these three checks needs a progress entry for its fixed quest id with Status
        // above 3; a missing entry reads as incomplete.
        return progress != null && (progress.Status) > 3;
    }
    public bool IsFirstMapQuestComplete()
    {
        GWProgressQuest progress = GetQuestProgressData(9000);
        return progress != null && (progress.Status) > 3;
    }
    public bool IsSecondMapQuestComplete()
    {
        GWProgressQuest progress = GetQuestProgressData(9001);
        return progress != null && (progress.Status) > 3;
    }

    public void UpdateTutorialStatus()
    {
        if (IsBattleTutorial() && IsTutorialComplete())
        {
            // Moves off the battle tutorial kingdom to KINGDOM_ID_1 once the tutorial quest is
            // complete; otherwise CurrentKingdomId is untouched.
            CurrentKingdomId = GWDataConstants.KINGDOM_ID_1;
        }
    }

    public int GetObjectivesInKingdom(int kingdomId)
    {
        int count = 0;
        List<QuestData> quests = GWGameState.Inst.QuestDataMgr.GetKingdomQuests(kingdomId);
        if (quests == null) return count;

        for(int cQuest = 0; cQuest < quests.Count; cQuest++)
        {
            QuestData quest = quests[cQuest];
            if (quest == null)
                continue;
            // Quests whose class is not released are left out of the total.
            if (!GWGameState.Inst.EconomyModel.IsClassReleased(quest.Id))
                continue;

            QuestObjective[] objectives = quest.Objectives;
            if (objectives == null) continue;

            for(int cObjective = 0; cObjective < objectives.Length; cObjective++)
            {
                // Only objectives with positive Data are counted.
                count += objectives[cObjective].Data > 0 ? 1 : 0;
            }
        }

        return count;
    }

    public int GetObjectivesDoneInKingdom(int kingdomId)
    {
        int count = 0;
        List<QuestData> quests = GWGameState.Inst.QuestDataMgr.GetKingdomQuests(kingdomId);
        if (quests == null) return count;

        for (int cQuest = 0; cQuest < quests.Count; cQuest++)
        {
            QuestData quest = quests[cQuest];
            if (quest == null)
                continue;

            // Unlike GetObjectivesInKingdom, unreleased quests are not filtered here; any
            // objective whose progress value reaches QuestObjective.Status.Completed counts.
            GWProgressQuest progress = GetQuestProgressData(quest.Id);
            if(progress == null || progress.Progress == null) continue;

            for (int cObjective = 0; cObjective < progress.Progress.Length; cObjective++)
            {
                count += (progress.Progress[cObjective] >= (int)QuestObjective.Status.Completed) ? 1 : 0; // if its greater then or equal quest objective completed
            }
        }

        return count;
    }

    public int GetTotalObjectivesDone()
    {
        int count = 0;

        if (KingdomProgress != null)
        {
            foreach (KeyValuePair<string, GWProgress> kvp in KingdomProgress)
            {
                // Entries without a Kingdom link are skipped, so the total depends on
                // UpdateKingdomProgressLinks having run.
                if (kvp.Value == null || kvp.Value.Kingdom == null) continue;
                count += GetObjectivesDoneInKingdom(kvp.Value.Kingdom.Id);
            }
        }

        return count;
    }

    public bool IsQuestCompleted(int questId)
    {
        GWProgressQuest progress = GetQuestProgressData(questId);
        // Only the exact Complete status counts, whereas CountQuestsDoneInKingdom accepts Complete
        // or higher.
        if (progress != null && progress.Status == (int)QuestDataProgress.Status.Complete)
            return true;
        return false;
    }
    /// <summary>
    /// Returns true only when every recognised condition holds: required quests complete, required
    /// kingdoms owned and required classes released. Unrecognised condition types are ignored, and
    /// a quest with no conditions returns true.
    /// </summary>
    public bool IsQuestLocked(QuestData questData)
    {
        foreach (QuestCondition condition in questData.Conditions)
        {
            if (condition.Type == GWDataConstants.QuestCondition.QUEST_DONE)
            {
                GWProgressQuest progress = GetQuestProgressData(condition.Data);
                if (progress == null || progress.Status < (int)QuestDataProgress.Status.Complete)
                    return false;
            }
            else if (condition.Type == GWDataConstants.QuestCondition.KINGDOM_OWNED)
            {
                if (GetKingdomStatus(condition.Data) < KingdomStatus.Owned)
                    return false;
            }
            else if (condition.Type == GWDataConstants.QuestCondition.CLASS_RELEASED && !GWGameState.Inst.EconomyModel.IsClassReleased(condition.Data))
            {
                return false;
            }
        }
        return true;
    }
    public int CountQuestsDoneInKingdom(int kingdomId)
    {
        // Uses WorldData's quest list for the kingdom, not QuestDataMgr as the objective counters
        // do.
        List<QuestData> kingdomQuestDas = GWGameState.Inst.WorldData.GetKingdomQuestData(kingdomId);
        int count = 0;
        foreach (QuestData questData in kingdomQuestDas)
        {
            GWProgressQuest progressQuest = GetQuestProgressData(questData.Id);
            if (progressQuest != null && progressQuest.Status >= (int)QuestDataProgress.Status.Complete)
                count++;
        }
        return count;
    }
    public int CountQuestsNotDoneInKingdom(int kingdomId)
    {
        List<QuestData> kingdomQuestDas = GWGameState.Inst.WorldData.GetKingdomQuestData(kingdomId);
        int count = CountQuestsDoneInKingdom(kingdomId);
        // Total quests minus completed ones, so a kingdom with no quests gives 0.
        return (kingdomQuestDas.Count - count);
    }
    public int CountTotalCompletedQuests()
    {
        int count = 0;

        if (KingdomProgress != null)
        {
            foreach (KeyValuePair<string, GWProgress> kvp in KingdomProgress)
            {
                if (kvp.Value == null || kvp.Value.Kingdom == null) continue;
                count += CountQuestsDoneInKingdom(kvp.Value.Kingdom.Id);
            }
        }

        return count;
    }

    public int CountTotalCompletedKingdomQuests()
    {
        int count = 0;

        if (KingdomProgress != null)
        {
            foreach (KeyValuePair<string, GWProgress> kvp in KingdomProgress)
            {
                // Counts owned kingdoms, excluding the first tutorial kingdom, whose quest line
                // has nothing left according to GetKingdomQuestId.
                if (kvp.Value == null || kvp.Value.Kingdom == null || kvp.Value.KingdomStatus != KingdomStatus.Owned || kvp.Value.Kingdom.Id == GWDataConstants.KINGDOM_ID_TUTORIAL_1) continue;
                if (GetKingdomQuestId(kvp.Value.Kingdom.Id) == (int)GWDataConstants.QuestData.NULL)
                    count += 1;
            }
        }

        return count;
    }

    /// <summary>
    /// Maps hero level to a compressed range for difficulty: levels up to 4 map to themselves, 5 to
    /// 13 rise by one every two levels, and each later band adds one up to a cap of 15. Examples: 3
    /// gives 3, 10 gives 7, 13 gives 8, 20 gives 10, 50 gives 15.
    /// </summary>
    public int GetLevelForDifficultyCalculation()
    {
        int level = Level;
        int trueLevelRange = 0;

        if (level <= 4)
        {
            trueLevelRange = level;
        }
        else if (level <= 13)
        {
            // Integer division floors: level 5 gives 4, levels 6 and 7 give 5.
            trueLevelRange = 4 + (level - 4) / 2;
        }
        else if (level <= 17)
        {
            trueLevelRange = 9;
        }
        else if (level <= 21)
        {
            trueLevelRange = 10;
        }
        else if (level <= 25)
        {
            trueLevelRange = 11;
        }
        else if (level <= 29)
        {
            trueLevelRange = 12;
        }
        else if (level <= 34)
        {
            trueLevelRange = 13;
        }
        else if (level <= 39)
        {
            trueLevelRange = 14;
        }
        else
        {
            trueLevelRange = 15;
        }

        return trueLevelRange;
    }

    public Team GetDefenseTeam()
    {
        // With no teams a fixed three-troop team is built and returned after a warning; it is not
        // stored in Teams.
        if (Teams == null || Teams.Length == 0)
        {
            Team defaultTeam = new Team();
            defaultTeam.Banner = 3000;
            defaultTeam.Troops = new int?[3];
            defaultTeam.Troops[0] = 1166;
            defaultTeam.Troops[1] = 6044;
            defaultTeam.Troops[2] = 6046;
            Debug.LogWarning("UserData.GetDefenseTeam() failed to find team - default team created!");
            return defaultTeam;
        }

        // Caps the index at the last team: three teams and a stored index of 5 give Teams[2].
        int defenseTeamIndex = Mathf.Min(Teams.Length - 1, GetDefenseTeamIndex());

        return Teams[defenseTeamIndex];
    }

    public GWTroopDataProgress GetTroopProgress(int troopId, bool weaponToHero = false, string classCode = "")
    {
        // The hero id, or with weaponToHero any id below MIN_TROOP_NUMBER, maps to hero progress:
        // the shared GWHeroDataProgress.HeroProgress without a class code, or a new instance for
        // the given class. IsPvPData only affects the new instance.
        if (troopId == GWDataConstants.Troop_Hero_ID || (weaponToHero && troopId < GWDataConstants.TroopData.MIN_TROOP_NUMBER))
        {
            if (String.IsNullOrEmpty(classCode))
                return GWHeroDataProgress.HeroProgress;
            else
                return new GWHeroDataProgress(IsPvPData, classCode);
        }

        if(Troops != null && Troops.ContainsKey(troopId.ToString()))
        {
            // TroopData is filled lazily here for entries that were never linked, so the returned
            // progress has troop data whenever the manager knows the id.
            if (Troops[troopId.ToString()].TroopData == null)
                Troops[troopId.ToString()].TroopData = GWTroopDataMgr.Inst.GetTroopData(troopId);
            return Troops[troopId.ToString()];
        }
        return null;
    }

    public int CountTotalTroops()
    {
        // Starts at 1 rather than 0 and then adds every positive Amount: amounts 2, 0 and 3 give
        // 6.
        int count = 1;
        foreach (GWTroopDataProgress troop in Troops.Values)
        {
            if (troop.Amount > 0)
            {
                count += troop.Amount;
            }
        }
        return count;
    }

    public List<GWTroopDataProgress> GetAvailableTroops(int teamIndex = -1, int filterKingdom = -1, string filteredTroopType = GWDataConstants.TroopType.ALL, List<GemColor> filteredManaColors = null, bool filterUseAllManaColors = false)
    {
        // A valid team index uses that team's troops and ignores the kingdom, type and color
        // filters; otherwise no troops are excluded for team use and the filters apply.
        if (Teams != null && teamIndex >= 0 && teamIndex < Teams.Length)
        {
            return GetAvailableTroops(Teams[teamIndex], -1, GWDataConstants.TroopType.ALL);
        }
        return GetAvailableTroops(new int?[0], filterKingdom, filteredTroopType, filteredManaColors, filterUseAllManaColors);
    }

  public List<GWTroopDataProgress> GetAvailableTroops(Team team, int filterKingdom = -1, string filteredTroopType = GWDataConstants.TroopType.ALL, List<GemColor> filteredManaColors = null, bool filterUseAllManaColors = false) {
    // A null team counts as an empty team.
    int?[] teamArray = team != null ? team.Troops : new int?[] { };
    return GetAvailableTroops(teamArray, filterKingdom, filteredTroopType, filteredManaColors, filterUseAllManaColors);
  }

    /// <summary>
    /// Returns the player's troops that pass the kingdom, type and mana color filters and still
    /// have copies left after the given team's slots are subtracted. Troop copies count by Amount;
    /// each owned weapon counts as one copy.
    /// </summary>
    public List<GWTroopDataProgress> GetAvailableTroops(int?[] teamTroops, int filterKingdom = -1, string filteredTroopType = GWDataConstants.TroopType.ALL, List<GemColor> filteredManaColors = null, bool filterUseAllManaColors = false)
    {
        List<GWTroopDataProgress> ret = new List<GWTroopDataProgress>();

        if (teamTroops == null)
            teamTroops = new int?[] { };

        List<GWTroopDataProgress> troops = new List<GWTroopDataProgress>();
        if (Troops != null)
            troops.AddRange(Troops.Values);

        GWTroopDataProgress troopProgress = null;

        bool filterOnKingdom = (filterKingdom != -1);
        bool filterOnTroopType = (filteredTroopType != GWDataConstants.TroopType.ALL);
        bool filterOnTroopColors = (filteredManaColors != null && filteredManaColors.Count > 0);
        // Lowercased once up front; IsTroopType receives this lowercase form.
        string filteredTroopTypeLower = filteredTroopType.ToLowerInvariant();

        for (int i = 0; i < troops.Count; i++)
        {
            if (troops[i] == null)
                continue;

            troopProgress = troops[i];

            // Kingdom Filter
            if (filterOnKingdom && !troopProgress.IsFromKingdom(filterKingdom))
                continue;

            // Troop Type Filter
            if (filterOnTroopType && !troopProgress.IsTroopType(filteredTroopTypeLower))
                continue;

            // Mana Color Filter
            if (filterOnTroopColors)
            {
                bool hasFoundColor = false;
                // All-colors mode requires every listed color; otherwise any one listed color is
                // enough.
                if (filterUseAllManaColors)
                {
                    hasFoundColor = true;
                    for (int j = 0; j < filteredManaColors.Count; j++)
                    {
                        if (!troopProgress.ManaColors().HasColor(filteredManaColors[j]))
                        {
                            hasFoundColor = false;
                            break;
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < filteredManaColors.Count; j++)
                    {
                        if (troopProgress.ManaColors().HasColor(filteredManaColors[j]))
                        {
                            hasFoundColor = true;
                            break;
                        }
                    }
                }
                if (hasFoundColor == false)
                    continue;
            }

            int troopId = troopProgress.TroopId;
            bool isWeapon = false;
            int count = 0;

            // An owned weapon in the half-open range [Weapon_ID_Min, Weapon_ID_Max) counts as
            // exactly one copy.
            if (troopId >= GWDataConstants.Weapon_ID_Min && troopId < GWDataConstants.Weapon_ID_Max && OwnsWeapon(troopId))
            {
                count = 1;
                isWeapon = true;
            }
            else
            {
                count = troopProgress.Amount;
            }

            if (count > 0)
            {
                for (int j = 0; j < teamTroops.Length; j++)
                {
                    int selectedTroopId = teamTroops[j] ?? 0;

                    // Any weapon in the team uses up a weapon's single copy, so while the team
                    // holds a weapon every weapon is left out. A troop loses one copy per matching
                    // slot: Amount 2 in one slot leaves 1 and is listed, Amount 1 in one slot
                    // leaves 0 and is not.
                    if (isWeapon && selectedTroopId >= GWDataConstants.Weapon_ID_Min && selectedTroopId < GWDataConstants.Weapon_ID_Max)
                    {
                        count--;
                    }
                    else if (selectedTroopId == troopId)
                    {
                        count--;
                    }
                }
            }

            if (count > 0)
            {
                ret.Add(troopProgress);
            }
        }

        return ret;
    }

    public int CountUniqueTroops()
    {
        int count = 0;
        foreach (GWTroopDataProgress val in Troops.Values)
        {
            // The hero id is excluded; every other entry with a positive Amount counts once.
            if (val.GetTroopId() != GWDataConstants.Troop_Hero_ID && val.Amount > 0)
                count++;
        }
        return count;
    }

    //Get Troop IDs
    public List<GWTroopDataProgress> GetKingdomTroops(int kingdomId = -1)
    {
        //map check
        kingdomId = KingdomIds.GetKingdomId(kingdomId);

        List<GWTroopDataProgress> progress = new List<GWTroopDataProgress>();
        // Looks up the kingdom's saved slots after mapping the id through KingdomIds.GetKingdomId;
        // an unknown kingdom gives an empty list.
        if (KingdomTroops.ContainsKey(kingdomId.ToString()))
        {
            foreach (int? troopId in KingdomTroops[kingdomId.ToString()])
            {
                if (troopId != null)
                {
                    if (troopId.GetValueOrDefault() == GWDataConstants.Troop_Hero_ID && troopId != null)
                    {
                        // The hero slot maps to the shared hero progress, PvP or not per
                        // IsPvPData; slots whose ids are null or missing from Troops are dropped,
                        // so the list can be shorter than the slot array.
                        progress.Add(IsPvPData ? GWHeroDataProgress.PvPHeroProgress : GWHeroDataProgress.HeroProgress);
                    }
                    else if (Troops.ContainsKey(troopId.ToString()))
                    {
                        progress.Add(Troops[troopId.ToString()]);
                    }
                }
            }
        }
        return progress;
    }

    /// <summary>
    /// Pairs team slots with the results list by walking both together, advancing in results only
    /// for slots holding a positive id: with slots [0, 11, 12], slot 1 pairs with results[0] and
    /// slot 2 with results[1]. An entry is true when that result is a treasure gnome and the slot's
    /// TroopIndiciesOverriden flag is set.
    /// </summary>
    bool[] GetIsTreasureGnomeArray(Team team, List<GWTroopDataProgress> results)
    {
        bool[] ret = new bool[results.Count];

        for (int i = 0, j = 0; j < team.Troops.Length && i < results.Count; j++)
        {
            if ((team.Troops[j] ?? 0) > 0)
            {
                ret[i] = (results[i] != null && HelperFunctions.IsTreasureGnomeId(results[i].GetTroopId()) && team.TroopIndiciesOverriden[j]);
                i++;
            }
        }

        return ret;
    }

    // this will also include team's weapon at progress 0 as first if createProgress is true
    public List<GWTroopDataProgress> GetTroops(Team team, bool createProgress, out bool[] isTreasureGnomeResult)
    {
        // Uses the team's class for any hero or weapon entries.
        List<GWTroopDataProgress> results = GetTroops(team.Troops, createProgress, team.Class);

        isTreasureGnomeResult = GetIsTreasureGnomeArray(team, results);

        return results;
    }

    // this will also include team's weapon at progress 0 as first if createProgress is true
    public List<GWTroopDataProgress> GetTroops(int?[] troopIds, bool createProgress = false, string classCode = "")
    {
        // Resolves ids in order: hero and weapon ids become new hero progress for classCode, owned
        // troops come from Troops, and unknown ids are either skipped or, with createProgress,
        // given new placeholder progress at the arena troop level. Null and non-positive ids are
        // skipped.
        List<GWTroopDataProgress> progress = new List<GWTroopDataProgress>();
        // The level sum starts at 1, so the average below is (1 + sum of levels) / count: levels
        // 10 and 20 average to 31 / 2 = 15.5, which RoundToInt makes 16.
        int averageLevel = 1;
        int averageTraits = 0;
        int averageRarity = 0;
        float count = 0;

        List<GWTroopDataProgress> newProgress = new List<GWTroopDataProgress>();

        foreach (int? troopId in troopIds)
        {
            if (troopId != null && troopId.Value > 0)
            {
                //if hero
                if (troopId.GetValueOrDefault() == GWDataConstants.Troop_Hero_ID && troopId != null ||
                    (troopId != null && (troopId.GetValueOrDefault() >= GWDataConstants.Weapon_ID_Min && troopId.GetValueOrDefault() < GWDataConstants.Weapon_ID_Max))
                    )
                {
                    GWHeroDataProgress heroProgress = new GWHeroDataProgress(IsPvPData, classCode);
                    if (troopId.GetValueOrDefault() != GWDataConstants.Troop_Hero_ID || troopId == null)
                    {
                        // A weapon id becomes the hero's WeaponOverride; the hero id itself leaves
                        // the override as constructed.
                        if (heroProgress.WeaponOverride != troopId.GetValueOrDefault() || troopId == null)
                            heroProgress.WeaponOverride = troopId.Value;
                    }
                    progress.Add(heroProgress);

                    // get avg level
                    averageLevel += heroProgress.GetHeroClassLevel();
                    averageTraits += heroProgress.TraitsOwned;
                    // Rarity comes from the equipped weapon if any, else from the hero's UserData
                    // rarity, else from the hero progress itself.
                    Weapon weapon = heroProgress.GetWeapon(true);
                    if (weapon != null)
                    {
                        averageRarity += weapon.GetRarityIndex();
                    }
                    else if(heroProgress.UserData != null)
                    {
                        averageRarity += heroProgress.UserData.GetRarityIndex();
                    }
                    else
                    {
                        averageRarity += heroProgress.CurrentRarity;
                    }
                    count++;
                }
                else if (Troops.ContainsKey(troopId.ToString()))
                {
                    progress.Add(Troops[troopId.ToString()]);

                    // get avg level
                    averageLevel += progress[progress.Count - 1].GetHeroClassLevel();
                    averageTraits += progress[progress.Count - 1].TraitsOwned;
                    averageRarity += progress[progress.Count - 1].CurrentRarity;
                    count++;
                }
                else if (createProgress)
                {
                    // Placeholders are remembered in newProgress so their rarity, level and traits
                    // can be set from the team averages once all ids are read.
                    GWTroopDataProgress data = new GWTroopDataProgress();
                    data.TroopId = troopId.Value;
                    data.TroopData = GWTroopDataMgr.Inst.GetTroopData(troopId.Value);

                    data.Level = GWGameState.Inst.EconomyModel.ArenaTroopLevels;

                    progress.Add(data);
                    newProgress.Add(data);
                }
            }
        }

        if (createProgress && newProgress.Count > 0) // Must be here because we can't calculate this until the roster is full for an arena team
        {
            // At least 1, so a list made only of placeholders does not divide by zero.
            count = Mathf.Max(count, 1);
            // The average level is at least 1; the traits and rarity averages may round to 0.
            averageLevel = Mathf.Max(1, Mathf.RoundToInt(averageLevel / count));
            averageTraits = Mathf.RoundToInt(averageTraits / count);
            averageRarity = Mathf.RoundToInt(averageRarity / count);

            int[] troopLevelsPerRarity = GWGameState.Inst.EconomyModel.TroopMaxLevelPerRarity;

            for (int i = 0; i < newProgress.Count; i++)
            {
                GWTroopDataProgress data = newProgress[i];

                // Make sure the hero is the appropriate level to the other troops by calculating the hero's rarity
                data.CurrentRarity = Mathf.Clamp(Mathf.Max(averageRarity, data.CurrentRarity), 0, troopLevelsPerRarity.Length); // needs to be calculated after troops are found
                // Level is capped by the maximum for the rarity just chosen: with an average of 16
                // and a cap of 12 for that rarity, the placeholder gets level 12.
                data.Level = Mathf.Min(averageLevel, troopLevelsPerRarity[data.CurrentRarity]); // now calculate the level from the newly computed rarity after the fact (so the level is capped be it;s rarity).
                // Traits are capped at the total the troop can have.
                data.TraitsOwned = Mathf.Min(averageTraits, data.GetTotalTraits());
            }
        }

        return progress;
    }

    // this will also include team's weapon at progress 0 as first
    public List<GWTroopDataProgress> GetArenaTroops(Team team, out bool[] isTreasureGnomeResult)
    {
        List<GWTroopDataProgress> results = GetArenaTroops(team.Troops);

        isTreasureGnomeResult = GetIsTreasureGnomeArray(team, results);

        return results;
    }

    // this will also include team's weapon at progress 0 as first
    public List<GWTroopDataProgress> GetArenaTroops(int?[] troopIds)
    {
        List<GWTroopDataProgress> progress = new List<GWTroopDataProgress>();
        // Null results are dropped, so the list can be shorter than the slot array.
        foreach (int? troopId in troopIds)
        {
            GWTroopDataProgress data = GetArenaTroop(troopId);
            if (data != null)
                progress.Add(data);
        }
        return progress;
    }

    // this will also include team's weapon at progress 0
    public GWTroopDataProgress GetArenaTroop(int? troopId)
    {
        GWTroopDataProgress result = null;
        // A null id yields null.
        if (troopId != null)
        {
            //if hero
            if ((troopId.GetValueOrDefault() == GWDataConstants.Troop_Hero_ID && troopId != null) ||
                (troopId != null && troopId.GetValueOrDefault() < GWDataConstants.TroopData.MIN_TROOP_NUMBER)
                )
            {
                // Hero ids and any id below MIN_TROOP_NUMBER produce a new class-less hero, with
                // the slot id stored as WeaponOverride unless it already equals it.
                GWHeroDataProgress heroProgress = new GWHeroDataProgress(IsPvPData, "none");

                if (heroProgress.WeaponOverride != troopId.GetValueOrDefault() || troopId == null)
                    heroProgress.WeaponOverride = troopId.Value;

                result = heroProgress;
            }
            else
            {
                GWTroopDataProgress current = GetTroopProgress(troopId ?? 0, false, string.Empty);
                // Builds a copy of the player's progress at the fixed arena troop level, with
                // TroopData fetched again and TroopId taken from it.
                GWTroopDataProgress arenaTroop = new GWTroopDataProgress(current);
                arenaTroop.Level = GWGameState.Inst.EconomyModel.ArenaTroopLevels;
                arenaTroop.TroopData = GWGameState.Inst.TroopDataMgr.GetTroopData(troopId ?? 0);
                arenaTroop.TroopId = arenaTroop.TroopData.Id;
                result = arenaTroop;
            }
        }
        return result;
    }



    public List<GWTroopDataProgress> GetTeamOverrideTroops(Team team, out bool[] isTreasureGnomeResult, bool onlyOverrideTeam = false)
    {
        List<GWTroopDataProgress> results = new List<GWTroopDataProgress>();

        TeamOverride teamOverride = team.TeamOverrideData;

        // Without override troops this falls back to the regular team built with createProgress,
        // using the global UserData rather than this instance.
        if (teamOverride == null || teamOverride.Troops == null || teamOverride.Troops.Length <= 0) // If we don't have a team override get back the regular team
        {
            results = GWGameState.Inst.UserData.GetTroops(team, true, out isTreasureGnomeResult);
            return results;
        }

        foreach (TeamOverride.Data teamOverrideData in teamOverride.Troops) // Include the gnomes in the results, they are overridden via a field so they can be excluded in the client if needed.
        {
            GWTroopDataProgress result = null;

            int troopId = teamOverrideData.Id;

            // Hero ids and ids from Weapon_ID_Min up to MIN_TROOP_NUMBER become a new hero for the
            // team's class; a weapon id in that range is set as its WeaponOverride.
            if (troopId == GWDataConstants.Troop_Hero_ID || (troopId < GWDataConstants.TroopData.MIN_TROOP_NUMBER && troopId >= GWDataConstants.Weapon_ID_Min))
            {
                result = new GWHeroDataProgress(IsPvPData, team.Class);
                GWHeroDataProgress gwHeroResult = (result as GWHeroDataProgress);
                if (gwHeroResult != null && troopId >= GWDataConstants.Weapon_ID_Min)
                    gwHeroResult.WeaponOverride = troopId;
            }
            else if (troopId >= GWDataConstants.TroopData.MIN_TROOP_NUMBER)
            {
                // Real troop ids take level, rarity and traits straight from the override entry.
                result = OverrideTroopData(troopId, teamOverrideData);
            }

            // Ids fitting neither branch give null, which is kept only when onlyOverrideTeam is
            // true so slots keep their positions.
            if(result != null || onlyOverrideTeam == true)
              results.Add(result);
        }

        isTreasureGnomeResult = GetIsTreasureGnomeArray(team, results);

        return results;
    }

    /// <summary>
    /// Override the troops level, current rarity and traits
    /// 
    /// Strictly used for the moment in the starter team, where we don't want to preform calculations (since these don't exist in any table on the client, server uses another link/table to set these).
    /// </summary>
    /// <returns>The troop data.</returns>
    /// <param name="troopId">Troop identifier.</param>
    /// <param name="teamOverrideData">Team override data.</param>
    GWTroopDataProgress OverrideTroopData(int troopId, TeamOverride.Data teamOverrideData)
    {
        // Starts from a copy of the player's own progress for this troop and overwrites level,
        // rarity and traits with the override values.
        GWTroopDataProgress current = GetTroopProgress(troopId, false);
        GWTroopDataProgress rarityTroop = new GWTroopDataProgress(current);

        rarityTroop.Level = teamOverrideData.Level;
		rarityTroop.CurrentRarity = teamOverrideData.RarityOverride;
        rarityTroop.TraitsOwned = teamOverrideData.Traits;
        rarityTroop.TroopData = GWGameState.Inst.TroopDataMgr.GetTroopData(troopId);
        rarityTroop.TroopId = rarityTroop.TroopData.Id;

        return rarityTroop;
    }

    /// <summary>
    /// Same as GetArenaTroops except that hero slots are resolved by GetSaltyBetTroop.
    /// </summary>
    public List<GWTroopDataProgress> GetSaltyBetTroops(int?[] troopIds)
    {
        List<GWTroopDataProgress> progress = new List<GWTroopDataProgress>();
        foreach (int? troopId in troopIds)
        {
            GWTroopDataProgress data = GetSaltyBetTroop(troopId);
            if (data != null)
                progress.Add(data);
        }
        return progress;
    }

    public GWTroopDataProgress GetSaltyBetTroop(int? troopId)
    {
        GWTroopDataProgress result = null;
        if (troopId != null)
        {
            //if hero
            if ((troopId.GetValueOrDefault() == GWDataConstants.Troop_Hero_ID && troopId != null) ||
                (troopId != null && troopId.GetValueOrDefault() < GWDataConstants.TroopData.MIN_TROOP_NUMBER)
                )
            {
                // Hero and weapon-range ids return GWHeroDataProgress.PvPHeroProgress or
                // HeroProgress per IsPvPData, with no weapon override applied.
                result = IsPvPData ? GWHeroDataProgress.PvPHeroProgress : GWHeroDataProgress.HeroProgress;
            }
            else
            {
                GWTroopDataProgress current = GetTroopProgress(troopId ?? 0, false, string.Empty);
                GWTroopDataProgress arenaTroop = new GWTroopDataProgress(current);
                arenaTroop.Level = GWGameState.Inst.EconomyModel.ArenaTroopLevels;
                arenaTroop.TroopData = GWGameState.Inst.TroopDataMgr.GetTroopData(troopId ?? 0);
                arenaTroop.TroopId = arenaTroop.TroopData.Id;
                result = arenaTroop;
            }
        }
        return result;
    }


    // useful for the vault, where anyone can train you
    public GWTroopDataProgress GetTroopAtLevel(int? troopId, int level, int rarity = -1, bool belongsToLocalPlayer = true)
    {
        GWTroopDataProgress result = null;
        // Negative and null ids give null.
        if (troopId != null && troopId.GetValueOrDefault() >= 0)
        {
            //if hero
            if ((troopId.GetValueOrDefault() == GWDataConstants.Troop_Hero_ID && troopId != null) ||
                (troopId != null && troopId.GetValueOrDefault() < GWDataConstants.TroopData.MIN_TROOP_NUMBER)
                )
            {
                result = IsPvPData ? GWHeroDataProgress.PvPHeroProgress : GWHeroDataProgress.HeroProgress;
            }
            else
            {
                GWTroopDataProgress current = GetTroopProgress(troopId ?? 0, false, string.Empty);
                GWTroopDataProgress trainedTroop = new GWTroopDataProgress(current);
                GWTroopData troopData = GWGameState.Inst.TroopDataMgr.GetTroopData(troopId ?? 0);
                trainedTroop.BelongsToLocalPlayer = belongsToLocalPlayer;

                // Negative levels are raised to 0.
                trainedTroop.Level = Mathf.Max(level, 0);

                if (troopData != null)
                {
                    trainedTroop.TroopData = troopData;
                    trainedTroop.TroopId = trainedTroop.TroopData.Id;
                    int baseRarity = troopData.GetRarityIndex();
                    // Rarity is clamped between the troop's base rarity and Ultralegendary, so the
                    // default -1 gives the base rarity; with base 2, a request of 9 gives the
                    // Ultralegendary index. Without troop data the copied rarity and id are kept.
                    trainedTroop.CurrentRarity = Mathf.Clamp(rarity, baseRarity, (int)GWDataConstants.TroopRarity.Troop_Rarity_Ultralegendary);
                }

                result = trainedTroop;
            }
        }
        return result;
    }

    public int GetArenaWeaponId()
    {
        // Returns INVALID_ID unless HaveArenaTroopsBeenChosen holds, which is when ProgressArena
        // exists with no TroopSelectionData.
        if (HaveArenaTroopsBeenChosen() == false)
            return GWDataConstants.INVALID_ID;

        int weaponId = GWDataConstants.INVALID_ID;
        for (int i = 0; i < ArenaTroops.Length; i++)
        {
            // The last weapon-range id in ArenaTroops wins if there is more than one.
            if (ArenaTroops[i] >= GWDataConstants.Weapon_ID_Min && ArenaTroops[i] < GWDataConstants.Weapon_ID_Max)
                weaponId = ArenaTroops[i];
        }
        return weaponId;
    }

    public void SaveArenaWeaponId(int arenaWeaponId)
    {
        // Ids outside the weapon range are ignored without storing anything.
        if (arenaWeaponId < GWDataConstants.Weapon_ID_Min || arenaWeaponId >= GWDataConstants.Weapon_ID_Max)
            return;

        if (!KingdomWeapon.ContainsKey(ARENA_WEAPON_KINGDOM))
            KingdomWeapon.Add(ARENA_WEAPON_KINGDOM, arenaWeaponId);
        else
            KingdomWeapon[ARENA_WEAPON_KINGDOM] = arenaWeaponId;
    }

    public int GetSavedArenaWeaponId()
    {
        // Returns INVALID_ID when nothing was saved.
        if (!KingdomWeapon.ContainsKey(ARENA_WEAPON_KINGDOM))
            return GWDataConstants.INVALID_ID;
        return KingdomWeapon[ARENA_WEAPON_KINGDOM];
    }

    public void RemoveKingdomTroop(int slotIndex, int kingdomId)
    {
        if (kingdomId == GWDataConstants.INVALID_ID)
            return;

        if (KingdomTroops.ContainsKey(kingdomId.ToString()))
        {
            int?[] troops = KingdomTroops[kingdomId.ToString()];
            // Removes one slot by building an array one shorter: [a, b, c] with slotIndex 1
            // becomes [a, c]. A slotIndex at or past the end changes nothing and leaves Dirty as
            // it was.
            if (troops.Length > slotIndex)
            {
                int?[] newTroops = new int?[troops.Length - 1];
                int iNew = 0;
                for (int i = 0; i < troops.Length; i++)
                {
                    if (i != slotIndex)
                    {
                        newTroops[iNew] = troops[i];
                        iNew++;
                    }
                }
                KingdomTroops[kingdomId.ToString()] = newTroops;
                Dirty = true;
            }
        }
    }

    public void AddKingdomTroop(int troopId, int kingdomId)
    {
        if (kingdomId == GWDataConstants.INVALID_ID)
            return;

        if (kingdomId == GWDataConstants.KINGDOM_ID_TUTORIAL_1) // repoint tutorial kingdom to "Cave of Monsters"
            kingdomId = GWDataConstants.KINGDOM_ID_1;

        if (KingdomTroops.ContainsKey(kingdomId.ToString()))
        {
            int?[] troops = KingdomTroops[kingdomId.ToString()];
            // At most four slots: with fewer than four the troop is appended, so [a, b] plus c
            // becomes [a, b, c]; a full kingdom ignores the new troop but Dirty is still set
            // below.
            if (troops.Length < 4)
            {
                int?[] newTroops = new int?[troops.Length + 1];

                int i = 0;
                for (; i < troops.Length; i++)
                {
                    newTroops[i] = troops[i];
                }
                newTroops[i] = troopId;
                KingdomTroops[kingdomId.ToString()] = newTroops;
            }
        }
        else
        {
            // A kingdom without saved slots starts a new one-slot array.
            KingdomTroops.Add(kingdomId.ToString(), new int?[] { troopId });
        }

        Dirty = true;
    }

    public static int GetTrainCostOfTroop(GWTroopDataProgress troopProgress)
    {
        // Returns -1 when there is no progress or no troop data.
        if (troopProgress == null ||
            troopProgress.TroopData == null)
            return -1;

        // Try to get the cost... else we just default to the most expensive by having it past bounds.
        int level = Mathf.Clamp(troopProgress.Level, 0, GWGameState.Inst.EconomyModel.TroopLevelCost_Souls.Length - 1);
        // The level was clamped with the length of the common-rarity table and that index is used
        // for every rarity table: level 50 with a 30-entry table reads index 29. Rarities beyond
        // Ultrarare fall to the R4 table.
        switch (troopProgress.TroopData.TroopRarity)
        {
            case GWDataConstants.TroopRarity.Common:
                return GWGameState.Inst.EconomyModel.TroopLevelCost_Souls[level];
            case GWDataConstants.TroopRarity.Uncommon:
                return GWGameState.Inst.EconomyModel.TroopLevelCost_Souls_R1[level];
            case GWDataConstants.TroopRarity.Rare:
                return GWGameState.Inst.EconomyModel.TroopLevelCost_Souls_R2[level];
            case GWDataConstants.TroopRarity.Ultrarare:
                return GWGameState.Inst.EconomyModel.TroopLevelCost_Souls_R3[level];
            default:
                return GWGameState.Inst.EconomyModel.TroopLevelCost_Souls_R4[level];
        }
    }

    public int GetExtraTroopDisenchantSoulCount()
    {
        int souls = 0;
        foreach (var kvp in Troops)
        {
            // Only real troops (ids from MIN_TROOP_NUMBER up) with more than one copy count; each
            // adds its copies above Limit times the disenchant value for its base rarity. Amount
            // 5, Limit 3 and 10 souls per copy add 20.
            if (kvp.Value.TroopId >= GWDataConstants.TroopData.MIN_TROOP_NUMBER && kvp.Value.Amount > 1)
            {
                int tempRarity = kvp.Value.TroopData.GetRarityIndex();
                souls += (kvp.Value.Amount - kvp.Value.Limit) * GWGameState.Inst.EconomyModel.Disenchant_Souls[tempRarity];
            }
        }
        return souls;
    }
    public int GetExtraTroopDisenchantCount()
    {
        int count = 0;
        foreach (var kvp in Troops)
        {
            // Counts copies beyond the first for every entry, including ids below
            // MIN_TROOP_NUMBER: Amount 5 adds 4.
            if (kvp.Value.Amount > 1)
                count += kvp.Value.Amount - 1; // Add extra to count (-1 since only first count is fine)
        }
        return count;
    }

    public int GetHighestTroopBaseRarity()
    {
        int highestRarity = 0;
        int tempTroopRarity;
        GWTroopData tempTroopData;
        foreach (GWTroopDataProgress userTroopData in Troops.Values)
        {
            if (userTroopData != null && userTroopData.Amount > 0)
            {
                // Base rarity comes from WorldData's troop, not the progress entry's current
                // rarity; only owned troops count.
                tempTroopData = GWGameState.Inst.WorldData.GetTroop(userTroopData.GetTroopId());
                if (tempTroopData != null)
                {
                    tempTroopRarity = tempTroopData.GetRarityIndex();
                    if (tempTroopRarity > highestRarity)
                        highestRarity = tempTroopRarity;
                }
            }
        }
        return highestRarity;
    }

    public bool CheckIfNewTroopBaseRarity(int lowestRarityToCheck = 0)
    {
        int oldRecordedHighestRarity = HighestRecordedTroopRarity;
        // Returns true only when the highest base rarity rose above the recorded value and reaches
        // lowestRarityToCheck; the record is updated in every case. With recorded 2, new 3 and
        // threshold 4, the record becomes 3 and the result is false.
        if (this.GetHighestTroopBaseRarity() > oldRecordedHighestRarity)
        {
            HighestRecordedTroopRarity = GetHighestTroopBaseRarity();
            if (HighestRecordedTroopRarity >= lowestRarityToCheck)
            {
                return true;
            }
        }
        RecordHighestTroopRarity();
        return false;
    }

    public void RecordHighestTroopRarity()
    {
        HighestRecordedTroopRarity = GetHighestTroopBaseRarity();
    }

    public Dictionary<int, int> GetHighestTroopUseCountInTeams()
    {
        Dictionary<int, int> highestUsageCounts = new Dictionary<int, int>();

        Dictionary<int, int> usageCounts = new Dictionary<int, int>();
        int troopId;
        // For each troop id, the largest number of copies used within any single team: team A [x,
        // x, y] and team B [x] give x = 2 and y = 1. Empty and null slots are skipped; Teams must
        // be non-null.
        foreach (Team usedTeam in Teams)
        {
            if (usedTeam.Troops != null)
            {
                foreach (int? troopIdReference in usedTeam.Troops)
                {
                    troopId = troopIdReference ?? 0;
                    if (troopId == 0)
                        continue;

                    if (!usageCounts.ContainsKey(troopId))
                        usageCounts.Add(troopId, 1);
                    else
                        usageCounts[troopId] += 1;
                }

                // store each value in highestUsageCounts if value is greater than previously stored
                foreach (KeyValuePair<int, int> kvp in usageCounts)
                {
                    if (!highestUsageCounts.ContainsKey(kvp.Key))
                        highestUsageCounts.Add(kvp.Key, kvp.Value);
                    else
                        highestUsageCounts[kvp.Key] = Math.Max(highestUsageCounts[kvp.Key], kvp.Value);
                }

                // Cleanup to allow use in next team (will be reassigned to new dictionary)
                usageCounts.Clear();
            }
        }

        return highestUsageCounts;
    }

    public void HasTroopsToAscend(out bool canAscendTroop, out bool canAscendTroopWithTeamModifications)
    {
        canAscendTroop = false;
        canAscendTroopWithTeamModifications = false;

        // get user troops and their highest use counts
        Dictionary <int, int> highestUsageCounts = GWGameState.Inst.UserData.GetHighestTroopUseCountInTeams();
        // Works on the global UserData, not this instance.
        Dictionary<string, GWTroopDataProgress> allTroops = GWGameState.Inst.UserData.Troops;
        Dictionary<int, GWEconomyModel.TreasureValueData> treasureCostTroops = GWGameState.Inst.EconomyModel.TreasureHoardTreasureData;

        foreach (KeyValuePair<string, GWTroopDataProgress> kvp in allTroops)
        {
            // Troops listed in TreasureHoardTreasureData are never considered.
            if (kvp.Value != null && kvp.Value.CanAscend() && !treasureCostTroops.ContainsKey(kvp.Value.TroopId))
            {
                // The first troop that can ascend without pulling copies out of teams ends the
                // search; until then any ascendable troop sets
                // canAscendTroopWithTeamModifications, so both outputs can end up true.
                if (kvp.Value.CanAscendWithoutRemovingCopiesFromTeams(highestUsageCounts))
                {
                    // this troop can ascend without removing copies from teams, we can break.
                    canAscendTroop = true;
                    break;
                }
                else if (!canAscendTroopWithTeamModifications && kvp.Value.CanAscend())
                {
                    canAscendTroopWithTeamModifications = true;
                }
            }
        }
    }

    public void CheckTroopAchievements(GWUserData oldData)
    {
        int troopCount = CountUniqueTroops();
        int prevTroopCount = oldData != null ? oldData.CountUniqueTroops() : troopCount;
        // Without old data the previous count becomes -1, so the check always runs; with old data
        // it runs only when the unique troop count changed.
        if (oldData == null) prevTroopCount = -1;

        if (prevTroopCount == troopCount)
            return; // Don't need to check if nothing had changed

        CheckTroopAchievements(troopCount);
    }
	
	public void CheckTroopAchievements(int currentTroopCount = -1)
	{
		// A count of 0 or below is recomputed, so an explicit 0 is treated like no argument.
		int troopCount = currentTroopCount > 0 ? currentTroopCount : CountUniqueTroops();

		// The same unique troop count is reported to the total and to every rarity achievement.
		PlatformIndependent.AchievementManager.UpdateAchievementStatic((int)GWAchievements.AchievementID.Troops_ProgressTotal, troopCount);
		PlatformIndependent.AchievementManager.UpdateAchievementStatic((int)GWAchievements.AchievementID.Troops_RarityCommon, troopCount);
		PlatformIndependent.AchievementManager.UpdateAchievementStatic((int)GWAchievements.AchievementID.Troops_RarityUncommon, troopCount);
		PlatformIndependent.AchievementManager.UpdateAchievementStatic((int)GWAchievements.AchievementID.Troops_RarityRare, troopCount);
		PlatformIndependent.AchievementManager.UpdateAchievementStatic((int)GWAchievements.AchievementID.Troops_RarityUltraRare, troopCount);
        PlatformIndependent.AchievementManager.UpdateAchievementStatic((int)GWAchievements.AchievementID.Troops_RarityUltraLegendary, troopCount);
        
		GWTrophyMgr trophyMgr = GWTrophyMgr.Inst;
		// Troop-count trophies unlock at 10, 25, 50, 100, 200 and 300 unique troops.
		trophyMgr.AwardTrophyChecked("Rabble Rouser", troopCount >= 10);
		trophyMgr.AwardTrophyChecked("Raid Leader", troopCount >= 25);
		trophyMgr.AwardTrophyChecked("General", troopCount >= 50);
		trophyMgr.AwardTrophyChecked("Hordemaster", troopCount >= 100);
		trophyMgr.AwardTrophyChecked("Soul Legion", troopCount >= 200);
		trophyMgr.AwardTrophyChecked("Colonel Muster'd", troopCount >= 300);

        // Own Specific Troop Achievements
        CheckOwnSpecificTroopAchievement(GWAchievements.AchievementID.Troops_Mongo, "Game Breaker", GWDataConstants.TroopData.MONGOOSE_RIDER);
        CheckOwnSpecificTroopAchievement(GWAchievements.AchievementID.Troops_Xathenos, "Dark Ritual", GWDataConstants.TroopData.XATHENOS);

        int maximumTroopRarity = GetMaximumTroopRarity();

        // This is to say how rare one of your troops are
        PlatformIndependent.AchievementManager.UpdateAchievementStatic((int)GWAchievements.AchievementID.Troops_MaxRarity, maximumTroopRarity);
        // The max-rarity trophy needs an owned troop at current rarity 5 or higher.
        trophyMgr.AwardTrophyChecked("Mythical Creature", maximumTroopRarity >= 5);
    }

    void CheckOwnSpecificTroopAchievement(GWAchievements.AchievementID achievementId, string achievementName, int troopId)
    {
        GWTroopDataProgress troopProgress = GetTroopProgress(troopId);
        if (troopProgress != null && troopProgress.BelongsToLocalPlayer && troopProgress.Amount > 0) // Only get achievements for your own troops
        {
            // This is so the build report tells us about the tracking of these achievements
            PlatformIndependent.AchievementManager.UpdateAchievementStatic((int)achievementId, troopId);
            GWTrophyMgr.Inst.AwardTrophyChecked(achievementName, true);
        }
    }

    // used to easily see what tutorial flags have been hit
    public bool HasCompletedTutorial(TutorialMenu.TutorialStep step)
    {
        // Steps are stored under the enum's integer value as a string; a missing key and a false
        // value both mean not completed. ProgressTutorial must be non-null.
        string stepString = ((int)step).ToString();
        return ProgressTutorial.ContainsKey(stepString) && ProgressTutorial[stepString];
    }
    public void SetTutorialComplete(TutorialMenu.TutorialStep step)
    {
        string stepString = ((int)step).ToString();
        if (ProgressTutorial.ContainsKey(stepString))
            ProgressTutorial[stepString] = true;
        else
            ProgressTutorial.Add(stepString, true);
    }

    public void SetTutorialIncomplete(params TutorialMenu.TutorialStep[] steps)
    {
        for (int i = 0; i < steps.Length; i++)
            SetTutorialIncomplete(steps[i]);
    }
    public void SetTutorialIncomplete(TutorialMenu.TutorialStep step)
    {
        // Removes the key instead of storing false, which HasCompletedTutorial reads the same way.
        string stepString = ((int)step).ToString();
        if (ProgressTutorial.ContainsKey(stepString))
            ProgressTutorial.Remove(stepString);
    }
    public void ClearTutorialProgress()
    {
        ProgressTutorial.Clear();
    }

    public void MarkAllTutorialsComplete()
    {
        // Sets every step in the TutorialStep enum, adding keys that are missing.
        foreach (TutorialMenu.TutorialStep step in Enum.GetValues(typeof(TutorialMenu.TutorialStep)))
        {
            string stepString = ((int)step).ToString();
            if (ProgressTutorial.ContainsKey(stepString))
                ProgressTutorial[stepString] = true;
            else
                ProgressTutorial.Add(stepString, true);
        }
    }

    public bool IsBattleTutorial()
    {
        // The battle tutorial is identified purely by CurrentKingdomId.
        return CurrentKingdomId == GWDataConstants.KINGDOM_ID_TUTORIAL_BATTLES;
    }
    public bool IsFirstTutorialBattle()
    {
        // These battle checks compare the global CurrentBattle's Id with a fixed tutorial battle
        // id and return false when no battle is running.
        if (GWGameState.Inst.CurrentBattle == null)
        {
            return false;
        }
        return (GWGameState.Inst.CurrentBattle.Id == GWDataConstants.TUTORIAL_FIRST_BATTLE_ID);
    }
    public bool IsSecondTutorialBattle()
    {
        if (GWGameState.Inst.CurrentBattle == null)
        {
            return false;
        }
        return (GWGameState.Inst.CurrentBattle.Id == GWDataConstants.TUTORIAL_SECOND_BATTLE_ID);
    }
    public bool IsOgreTutorialBattle()
    {
        if (GWGameState.Inst.CurrentBattle == null)
        {
            return false;
        }
        return (GWGameState.Inst.CurrentBattle.Id == GWDataConstants.TUTORIAL_OGRE_ID);
    }
    public bool IsThirdTutorialBattle()
    {
        if (GWGameState.Inst.CurrentBattle == null)
        {
            return false;
        }
        return (GWGameState.Inst.CurrentBattle.Id == GWDataConstants.TUTORIAL_THIRD_BATTLE_ID);
    }
    public bool IsFourthTutorialBattle()
    {
        if (GWGameState.Inst.CurrentBattle == null)
        {
            return false;
        }
        return (GWGameState.Inst.CurrentBattle.Id == GWDataConstants.TUTORIAL_FOURTH_BATTLE_ID);
    }
    //

    public bool NeedsTrainTutorial()
    {
        // All three must hold: Level at least 7, at least 10 souls, and no troop trained yet.
        return (Level >= 7 && Souls >= 10 && !HasTrainedTroops());
    }
    public bool HasTrainedTroops()
    {
        Dictionary<string, GWTroopDataProgress>.ValueCollection tempTroops = this.Troops.Values;
        foreach (GWTroopDataProgress tempProgress in tempTroops)
        {
            // A troop counts as trained when its id is above 1 and its level above 1.
            if (tempProgress.GetTroopId() > 1 && tempProgress.GetLevel() > 1)
                return true;
        }
        return false;
    }

    public float ManaSurgeChance(GemColor gemColor, string classCode = GWDataConstants.HeroClass.NONE)
    {
        // Uses the full mastery including guild, kingdom, class and pet bonuses.
        int mastery = GetGemMastery(gemColor, true, classCode);

        float decay = GWGameState.Inst.EconomyModel.MasteryDecay;
        float limit = GWGameState.Inst.EconomyModel.MasteryLimit;
        // y = 100*x/(decay + x), where x = gem mastery, decay = decay constant, and 100 is multiplied in the decay constant to keep all the rates consistent
        // half life at x = decay!

        float mapFactor = 1f; // map factor

        // With mastery 50, decay 50 and limit 0.5 the chance is 50 * 0.5 / 100 * 100 = 25; it
        // approaches limit * 100 as mastery grows.
        float chance = (mastery) * limit / (decay + mastery) * mapFactor * 100f;
        
        return chance;
    }

    public int GetGemMastery(GemColor color, bool includeBonuses = true, string classCode = GWDataConstants.HeroClass.NONE)
    {
        int c = (int)color;
        // GemMastery is indexed by the color's enum value.
        int val = GemMastery[c];
        if (includeBonuses == true)
        {
            val += GetGemMasteryContributionFromGuild(color);
            val += GetGemMasteryContributionFromKingdoms(color);
            val += GetGemMasteryContributionFromHeroClass(color, classCode);
            val += GetGemMasteryContributionFromPets(color);
        }
        return val;
    }

    public int GetGemMasteryContributionFromGuild(GemColor color)
    {
        int c = (int)color;
        // Guild statues count only while IsInGuild holds and the array covers the color.
        if (IsInGuild && GuildStatueLevels != null && c < GuildStatueLevels.Length)
            return GuildStatueLevels[c];
        return 0;
    }

    //Include Mastery gain from kingdom
    //
    public int GetGemMasteryContributionFromKingdoms(GemColor color)
    {
        int c = (int)color;
        int ret = 0;
        // Only keys that parse as kingdom ids are considered; KingdomProgress and KingdomLevels
        // must be non-null.
        foreach (string qString in KingdomProgress.Keys)
        {
            GWProgress val = KingdomProgress[qString];
            int kid;

            if (int.TryParse(qString, out kid))
            {
                KingdomData kdata = KingdomDataMgr.Inst.GetKingdomData(kid);

                // skip this kingdom if it is not released, or if it is the battle tutorial
                if (kdata == null || kid == GWDataConstants.KINGDOM_ID_TUTORIAL_BATTLES || (!kdata.Used || !kdata.IsReleased) && !GWGameState.ShowUnreleasedTroopsAndKingdoms)
                    continue;

                // If kingdom is owned And Color Matches between currentKingdom and mastery bonus color
                if (val.Status > (int)KingdomStatus.Unlocked && GWGameState.Inst.EconomyModel.KingdomLevelData.ContainsKey(kid) && GWGameState.Inst.EconomyModel.KingdomLevelData[kid].Color == c)
                {
                    // Status above Unlocked and a level-data color equal to this gem color add the
                    // mastery for the kingdom's level; a kingdom missing from KingdomLevels uses
                    // the level 0 effect.
                    int level = 0;
                    if (KingdomLevels.ContainsKey(kid))
                        level = KingdomLevels[kid];
                    ret += GWGameState.Inst.EconomyModel.KingdomLevelEffect[level].Mastery;
                }
            }
        }
        return ret;
    }

    public int GetGemMasteryContributionFromHeroClass(GemColor color, string classCode)
    {
        // No class, or "none", contributes nothing.
        if (String.IsNullOrEmpty(classCode) || classCode == GWDataConstants.HeroClass.NONE)
            return 0;

        // Is the hero class's colour the colour in question?
        HeroClassData heroClassData = GWGameState.Inst.WorldData.GetHeroClass(classCode);
        // The class must be known to WorldData and its bonus color must be this color.
        if (GemColors.GetValue(heroClassData.BonusColor) != color)
            return 0;

        // Does the user have the hero class?
        if (!HasClass(classCode))
            return 0;

        // get the level of the class
        HeroClassProgress progress = ClassData[classCode];
        // The bonus equals the player's level in that class.
        return progress.Level;
    }

    public int GetGemMasteryContributionFromPets(GemColor color)
    {
        return
            (int)this.GetPetEffectBonus(PetData.EffectType.BuffGemMastery, (int)color)
            + (int)this.GetPetEffectBonus(PetData.EffectType.BuffGemMastery, -1); // -1 is the filter for all  ("All" == -1 in enum, -2 is unassigned, and 0-5 for their mastery modified by the colour enum value)
    }

    //RUNES

    //get gem choices, which change created mastery point at a level
    public class MasteryChoices
    {
        /// <summary>
        /// The two gem colors offered for the next level's mastery choice, left and right.
        /// </summary>
        public GemColor LeftChoice;
        public GemColor RightChoice;

        public MasteryChoices(GemColor left, GemColor right)
        {
            LeftChoice = left;
            RightChoice = right;
        }
    }

    // this choice decides which root color to mutate

    public MasteryChoices GetMasteryChoices()
    {
        // Red and Brown are the fallback for levels that hit no case, such as a next level of 0 or
        // below.
        GemColor left = GemColor.Red;
        GemColor right = GemColor.Brown;
        // Choices are for the next level, so a player at Level 3 gets the level 4 pair, Red and
        // Brown.
        int level = Level + 1;

        if (level < 5)
        {
            switch (level)
            {
                case 1:
                    left = GemColor.Purple;
                    right = GemColor.Brown;
                    break;
                case 2:
                    left = GemColor.Purple;
                    right = GemColor.Brown;
                    break;
                case 3:
                    left = GemColor.Red;
                    right = GemColor.Purple;
                    break;
                case 4:
                    left = GemColor.Red;
                    right = GemColor.Brown;
                    break;
                default:
                    break;
            }
        }
        else
        {
            // From level 5 on the pairs repeat every 15 levels: level 5 gives case 1 (Red,
            // Yellow), level 19 gives case 0 (Blue, Green) and level 20 case 1 again.
            switch ((level - 4) % 15) // see getMasteryColors for the current brown lock mapping
            {
                case (0):
                    left = GemColor.Blue;
                    right = GemColor.Green;
                    break;
                case (1):
                    left = GemColor.Red;
                    right = GemColor.Yellow;
                    break;
                case (2):
                    left = GemColor.Purple;
                    right = GemColor.Brown;
                    break;
                case (3):
                    left = GemColor.Green;
                    right = GemColor.Yellow;
                    break;
                case (4):
                    left = GemColor.Blue;
                    right = GemColor.Red;
                    break;
                case (5):
                    left = GemColor.Green;
                    right = GemColor.Brown;
                    break;
                case (6):
                    left = GemColor.Blue;
                    right = GemColor.Yellow;
                    break;
                case (7):
                    left = GemColor.Red;
                    right = GemColor.Purple;
                    break;
                case (8):
                    left = GemColor.Yellow;
                    right = GemColor.Brown;
                    break;
                case (9):
                    left = GemColor.Blue;
                    right = GemColor.Purple;
                    break;
                case (10):
                    left = GemColor.Green;
                    right = GemColor.Red;
                    break;
                case (11):
                    left = GemColor.Yellow;
                    right = GemColor.Purple;
                    break;
                case (12):
                    left = GemColor.Blue;
                    right = GemColor.Brown;
                    break;
                case (13):
                    left = GemColor.Green;
                    right = GemColor.Purple;
                    break;
                case (14):
                    left = GemColor.Red;
                    right = GemColor.Brown;
                    break;
                default:
                    break;
            }
        }


        return new MasteryChoices(left, right);
    }
    //

    // PURCHASE
    //
    public int GetCurrencyAmount(GWShopData.CostTypes costType)
    {
        // Cash always reports 0 and Glory reads WeeklyTokens.Amount, or 0 when absent; cost types
        // other than Gems and Glory report 0.
        switch (costType)
        {
            case GWShopData.CostTypes.Cash:
                return 0;
            case GWShopData.CostTypes.Gems:
                return this.Gems;
            case GWShopData.CostTypes.Glory:
                {
                    return this.WeeklyTokens == null ? 0 : this.WeeklyTokens.Amount;
                }
            default:
                return 0;
        }
    }
    public string GetSoundFile(int overrideGender = -1, int overrideRace = -1)
    {
    //better for tutorial
    if (IsBattleTutorial())
    {
      // In the battle tutorial during a BATTLE mode fight, gender 0 and race 3 replace any
      // overrides.
      if (GWGameState.Inst.BattleMode == GWDataConstants.BattleModes.BATTLE) // we should now know a battle is tutorial
      {
        overrideGender = 0;
        overrideRace = 3;
      }
    }

    int gender = overrideGender == -1 ? Gender : overrideGender;
    int race = overrideRace == -1 ? Race : overrideRace;

    // The path is "Sounds/Troops/Hero" plus M for gender 0 or F for any other value, then a digit
    // from race: 1 or 3 give 0, 2, 5 or 6 give 1, everything else 2. Gender 1 with race 5 gives
    // "Sounds/Troops/HeroF1".
    string heroSound = ("Sounds/Troops/Hero");
    if (gender == 0)
    {
      heroSound += ("M");
    }else{
      heroSound += ("F");
    }

    if (race == 1 || race == 3)
    {
      heroSound += ("0");
    }else if (race == 2 || race == 5 || race == 6)
    {
      heroSound += ("1");
    }else{
      heroSound += ("2");
    }
    return heroSound;
    }

    //NEW DAY CHECK - Just checking for the TIME (not the date)
    public bool IsNewDay
    {
        get
        {
            // A LastLoginTime of 0 always counts as a new day; otherwise the last login must fall
            // strictly before StartDayTime.
            return LastLoginTime == 0 || LastLoginTime < StartDayTime;
        }
    }

    // WEAPON CHECK - not serialized, checks weaponId is in the user data
    public bool OwnsWeapon(int weaponId)
    {
        // Linear scan; WeaponsOwned must be non-null.
        foreach (int wepId in this.WeaponsOwned)
        {
            if (weaponId == wepId)
                return true;
        }
        return false;
    }
    
    // SKIN CHECK -- not serialized, checks skinId is in the user data
    public bool OwnsSkin(int skinId)
    {
        // Same linear scan over SkinsOwned, which must be non-null.
        foreach (int id in this.SkinsOwned)
        {
            if (skinId == id)
                return true;
        }
        return false;
    }

    public bool IsRefundAvailable(int troopId)
    {
        if (this.Refunds == null)
            return false;

        // The troop must be listed in Refunds, owned, and trained beyond base, meaning level above
        // 1 or at least one trait. The first matching entry decides when the troop is missing or
        // unowned.
        foreach (int tempTroopId in this.Refunds)
        {
            if (tempTroopId != troopId)
                continue;
            GWTroopDataProgress tempTroopData = this.GetTroopProgress(troopId);
            if (tempTroopData == null)
                return false;
            if (tempTroopData.Amount <= 0)
                return false;
            if (tempTroopData.Level > 1 || tempTroopData.TraitsOwned >= 1)
                return true;
        }

        return false;
    }

    // Currently only used for delverates
    public int GetUnlockedExploreKingdomId(int firstCheckKingdomId = -1) { 
      // Only owned kingdoms are candidates; the start point is random unless firstCheckKingdomId
      // is one of them.
      List<KingdomData> kingdomsOwned = GetKingdomsOwned(-1);

      int startIndex = UnityEngine.Random.Range(0, kingdomsOwned.Count);

      // Check if a data value is in the offer values, if so use that index instead of a random one
      if (firstCheckKingdomId >= 0)
      {
        KingdomData firstCheckKingdomData = GetKingdomData(firstCheckKingdomId);
        if (firstCheckKingdomData != null && kingdomsOwned.Contains(firstCheckKingdomData))
        {
          startIndex = kingdomsOwned.IndexOf(firstCheckKingdomData);
        }
      }

      bool found = false;

      for (int offset = 0; offset < kingdomsOwned.Count; offset++) {
        // Scans every owned kingdom once in circular order: with five kingdoms and start 3 the
        // order is 3, 4, 0, 1, 2. No owned kingdoms, or none with Explore available, gives
        // KINGDOM_ID_1.
        int check = (startIndex + offset) % kingdomsOwned.Count;
        if ( IsMiniGameAvailable(Minigame.Explore,kingdomsOwned[check].Id) ) {
          
          found = true;
          startIndex = check;
          break;
        }
      }

      return found ? kingdomsOwned[startIndex].Id : GWDataConstants.KINGDOM_ID_1;
    }

    public int GetRarityIndex()
    {
    int rarity = 0;

        int[] ascensionLevels = GWGameState.Inst.EconomyModel.HeroAscensionLevels;
        // Scans HeroAscensionLevels from the top and takes the first index whose threshold is
        // strictly below Level. With thresholds [0, 10, 20, 30], Level 25 gives 2 and Level 20
        // gives 1; no threshold below Level leaves 0.
        for (int i = ascensionLevels.Length - 1; i >= 0; i--)
        {
            if (Level > ascensionLevels[i])
            {
                rarity = Mathf.Clamp(i, 0, (int)GWDataConstants.TroopRarity.Troop_Rarity_Ultralegendary);
                break;
            }
        }

        return rarity;
    }

    public int GetXPBonusPercent()
    {
        // Costume and VIP bonuses are whole percents, while the difficulty setting is a fraction
        // turned into percent and floored: costume 5, difficulty 0.25 and VIP 10 give 40. The gold
        // and souls getters below add up the same way. CostumeBonus and VIPBonus must be non-null.
        return CostumeBonus.BonusXP + Mathf.FloorToInt(GWGameState.Inst.EconomyModel.DifficultySettings[Difficulty].XP * 100) + VIPBonus.BonusXP;
    }

    public int GetGoldBonusPercent()
    {
        return CostumeBonus.BonusGold + Mathf.FloorToInt(GWGameState.Inst.EconomyModel.DifficultySettings[Difficulty].Gold * 100) + VIPBonus.BonusGold;
    }

    public int GetSoulsBonusPercent()
    {
        return CostumeBonus.BonusSouls + Mathf.FloorToInt(GWGameState.Inst.EconomyModel.DifficultySettings[Difficulty].Souls * 100) + VIPBonus.BonusSouls;
    }

    public bool IsNewVersionAvailable(string clientVersion = null)
    {
        // Defaults to the running client's version when none is given.
        if (String.IsNullOrEmpty(clientVersion))
            clientVersion = GWGameState.Inst.Version;

        bool isOutOfDate = false;

        // Without a ForceVersionNumber nothing is out of date.
        if(!String.IsNullOrEmpty(this.ForceVersionNumber))
        {
            // Process them to just look at the raw root version
            clientVersion = clientVersion.Substring(0, this.ForceVersionNumber.Length);

            // Only the leading characters, as many as ForceVersionNumber has, are compared: force
            // "4.2" with client "4.2.1" is current, with client "4.1.0" it is out of date.
            isOutOfDate = (this.ForceVersionNumber != clientVersion);
        }

        return isOutOfDate;
    }

    public int GetNextHeroStatGainedLevel()
    {
        // Returns the first Level in HeroLevelUpStats, in table order, that is above LevelNew, or
        // 0 when there is none.
        for (int i = 0; i < GWGameState.Inst.EconomyModel.HeroLevelUpStats.Length; i++)
        {
            if (LevelNew < GWGameState.Inst.EconomyModel.HeroLevelUpStats[i].Level)
            {
                return GWGameState.Inst.EconomyModel.HeroLevelUpStats[i].Level;
            }
        }
        return 0;
    }

    #region Weapon Forging / Level Values
    public int GetIngotsSpentOnWeapon(int weaponId)
    {
        // These weapon getters return 0, or null for the progress object, when there is no
        // progress table or no entry for the weapon.
        if (this.ProgressWeapons != null && this.ProgressWeapons.ContainsKey(weaponId) && this.ProgressWeapons[weaponId] != null)
            return this.ProgressWeapons[weaponId].IngotsSpent;
        return 0;
    }
    public int GetScrollsSpentOnWeapon(int weaponId)
    {
        if (this.ProgressWeapons != null && this.ProgressWeapons.ContainsKey(weaponId) && this.ProgressWeapons[weaponId] != null)
            return this.ProgressWeapons[weaponId].ScrollsSpent;
        return 0;
    }
    public int GetWeaponLevel(int weaponId)
    {
        if (this.ProgressWeapons != null && this.ProgressWeapons.ContainsKey(weaponId) && this.ProgressWeapons[weaponId] != null)
            return this.ProgressWeapons[weaponId].Level;
        return 0;
    }
    public WeaponProgress GetWeaponProgress(int weaponId)
    {
        if (this.ProgressWeapons != null && this.ProgressWeapons.ContainsKey(weaponId) && this.ProgressWeapons[weaponId] != null)
            return this.ProgressWeapons[weaponId];
        return null;
    }
    /// <summary>
    /// Affix level is the weapon level minus WeaponAffixAbilityStartLevel, clamped to -1 ..
    /// Affixes.Length - 1, and -1 when there are no affixes. With start 5 and three affixes, level
    /// 7 gives 2, level 3 gives -1 and level 20 gives 2.
    /// </summary>
    public int GetWeaponAffixLevel(Weapon weapon)
    {
        // Get affix level (or in the editor val for checking the info messages)
        return weapon.Affixes != null ? Mathf.Clamp(GetWeaponLevel(weapon.Id) - GWGameState.Inst.EconomyModel.WeaponAffixAbilityStartLevel, -1, weapon.Affixes.Length - 1) : -1;
    }

    public bool CanWeaponLevel(int weaponId)
    {
        Weapon weapon = GWGameState.Inst.WorldData.GetWeapon(weaponId);
        if (weapon != null)
        {
            int currentLevel = GetWeaponLevel(weaponId);
            int rarityIndex = weapon.GetRarityIndex();
            // Rarities up to Ultralegendary level with ingots of their own rarity: the cost for
            // the current level must not exceed the held ingots, and the level must be below both
            // the cost table length and the rarity's max level.
            if (rarityIndex <= (int)GWDataConstants.TroopRarity.Troop_Rarity_Ultralegendary)
            {
                int[] ingotLevelCost = GWGameState.Inst.EconomyModel.WeaponLevelCost_Ingots;
                bool affordCheck = (currentLevel < ingotLevelCost.Length && ingotLevelCost[currentLevel] <= this.Ingots[rarityIndex] && currentLevel < GWGameState.Inst.EconomyModel.WeaponMaxLevelPerRarity[rarityIndex]);
                return affordCheck;
            }
            else
            {
                int[] scrollLevelCost = GWGameState.Inst.EconomyModel.WeaponLevelCost_ForgeScrolls;
                // Higher rarities level with forge scrolls, needing strictly more than the cost in
                // every mana color of the weapon.
                bool affordCheck = (this.ForgeScrolls != null && currentLevel < scrollLevelCost.Length && currentLevel < GWGameState.Inst.EconomyModel.WeaponMaxLevelPerRarity[rarityIndex]);
                // Check Affordable
                if (affordCheck)
                {
                    ManaColors colors = weapon.GetManaColors();
                    List<GemColor> colorList = colors.GetGemColorList();
                    for (int i = 0; i < colorList.Count; i++)
                    {
                        affordCheck &= this.ForgeScrolls[(int)colorList[i]] > scrollLevelCost[currentLevel];
                    }
                }
                return affordCheck;
            }
        }
        // Unknown weapons cannot level.
        return false;
    }
    #endregion

    public bool IsMapUnlocked(int mapIndex)
    {
        return IsMapUnlocked((WorldMapManager.MapType)mapIndex);
    }

    public bool IsMapUnlocked(WorldMapManager.MapType mapType)
    {
        // Use client overrides
        if(GoWApplication.CHEATS)
        {
            // Use unlocked override
            if(GWGameState.UnlockAllGameModes || GWGameState.ShowUnreleasedTroopsAndKingdoms || GWGameState.IgnoreKingdomLockedCondition)
            {
                return true;
            }
        }

        // Only the Underworld map has a condition: its unlock quest completed or the
        // UnderworldAutoUnlock feature on. Every other map type is unlocked, and with cheats
        // enabled the debug flags above unlock all maps first.
        switch (mapType)
        {
            case WorldMapManager.MapType.Underworld:
                {
                    GWProgressQuest progress = GetQuestProgressData(GWGameState.UNDERWORLD_UNLOCK_QUEST_ID);
                    return (progress != null && progress.Status >= (int)QuestDataProgress.Status.Complete) || GWGameState.Inst.Features.UnderworldAutoUnlock;
                }
        }

        return true;
    }

    public bool IsMiniGameAvailable(int kingdomId)
    {
        // The kingdom must have a minigame in WorldData; the treasure hunt kingdom then always
        // qualifies and any other needs at least 12 completed quests.
        if (!GWGameState.Inst.WorldData.HasMiniGame(kingdomId))
            return false;

        if (kingdomId == GWDataConstants.KINGDOM_ID_TREASURE_HUNT)
            return true;

        // NOTE: Assuming 12 Quests Per Kingdom!!!
        if (this.CountQuestsDoneInKingdom(kingdomId) >= 12)
            return true;
        return false;
    }

    public bool IsMiniGameAvailable(Minigame minigameType, int kingdomId = (int)GWDataConstants.KingdomData.INVALID)
    {
        // The INVALID default stands for the current kingdom.
        if(kingdomId == (int)GWDataConstants.KingdomData.INVALID)
        {
            kingdomId = this.CurrentKingdomId;
        }

        bool isMiniGameUnlocked = false;
        switch (minigameType)
        {
            case Minigame.TreasureHunt:
                isMiniGameUnlocked = true;
                break;
            // Arena always depends on KINGDOM_ID_1's quests, whatever kingdomId was passed.
            case Minigame.Arena:
                {
                    // NOTE: Assuming 12 Quests Per Kingdom!!!
                    isMiniGameUnlocked = (this.CountQuestsDoneInKingdom(GWDataConstants.KINGDOM_ID_1) >= 12 || GWGameState.UnlockAllGameModes);
                    break;
                }
            case Minigame.Explore:
                {
                    // NOTE: Assuming 12 Quests Per Kingdom!!!
                    isMiniGameUnlocked = (this.CountQuestsDoneInKingdom(kingdomId) >= 12 || GWGameState.UnlockAllGameModes);
                    break;
                }
            case Minigame.Soulforge:
                {
                    isMiniGameUnlocked = (this.IsQuestCompleted((int)GWDataConstants.KingdomData.SOLUFORGE_UNLOCK_ID) || GWGameState.UnlockAllGameModes);
                    break;
                }
            case Minigame.Dungeon:
                {
                    isMiniGameUnlocked = (this.IsQuestCompleted((int)GWDataConstants.KingdomData.DUNGEON_UNLOCK_ID) || GWGameState.UnlockAllGameModes);
                    break;
                }
            case Minigame.Vault:
                {
                    isMiniGameUnlocked = true;
                    break;
                }
            case Minigame.Delve:
                {
                    // Delve needs no quests left undone, so a kingdom with no quests at all
                    // qualifies.
                    isMiniGameUnlocked = CountQuestsNotDoneInKingdom(kingdomId) <= 0 || GWGameState.UnlockAllGameModes;
                    break;
                }
            // Unlisted minigame types are never available.
            default:
                break;
        }
        return isMiniGameUnlocked;
    }
    public bool IsArenaInProgress()
    {
        if (this.ProgressArena != null && this.ProgressArena.Status == (int)ArenaProgress.In_Progress)
        {
            return true;
        }
        return false;
    }
    public bool HaveArenaTroopsBeenChosen() {
      // True when ProgressArena exists and its TroopSelectionData is null; no arena progress gives
      // false.
      if (this.ProgressArena != null && this.ProgressArena.TroopSelectionData == null) {
        return true;
      }
      return false;
    }

    public bool HasArenaReward()
    {
        // Any non-zero Reward, negative included, counts.
        if (this.ProgressArena != null && this.ProgressArena.Reward != 0)
        {
            return true;
        }
        return false;
    }

    public KingdomBattle GetExploreKingdomBattle(int kingdomId)
    {
        if (this.ExploreData == null)
            return null;

        if (this.ExploreData.ContainsKey(kingdomId))
        {
            return this.ExploreData[kingdomId];
        }
        return null;
    }

    public void SetExploreKingdomBattle(KingdomBattle exploreBattle, int kingdomId)
    {
        // Creates the table on first use and replaces any earlier battle stored for the kingdom.
        if(this.ExploreData == null)
        {
            ExploreData = new Dictionary<int, KingdomBattle>();
        }

        if(this.ExploreData.ContainsKey(kingdomId))
        {
            // Collected, and new data is set
            this.ExploreData[kingdomId] = exploreBattle;
        }
        else
        {
            // Collected, and new data is set
            this.ExploreData.Add(kingdomId, exploreBattle);
        }
    }

    public int GetNumRunes(int runeId)
    {
        // Runes and Orbs must be non-null; missing ids count as 0.
        if(this.Runes.ContainsKey(runeId))
        {
            return this.Runes[runeId];
        }
        return 0;
    }

    public int GetNumOrbs(OrbType orbType)
    {
        return GetNumOrbs((int)orbType);
    }

    public int GetNumOrbs(int orbId)
    {
        if (this.Orbs.ContainsKey(orbId))
        {
            return this.Orbs[orbId];
        }
        return 0;
    }

    public bool HasClass() {
      // Checks RecentClass, the class of the last selected team.
      return this.HasClass(this.RecentClass);
    }
    public bool HasClass(string sClassCode)
    {
        // Empty codes, "none" and classes without ClassData entries all count as not owned.
        if (String.IsNullOrEmpty(sClassCode) || sClassCode == GWDataConstants.HeroClass.NONE || ClassData == null || !ClassData.ContainsKey(sClassCode))
            return false;
        return true;
    }

    public HeroClassProgress GetClassProgress() {
        return GetClassProgress(RecentClass);
    }

    public HeroClassProgress GetClassProgress(string sClassCode)
    {
        if (HasClass(sClassCode) && this.ClassData.ContainsKey(sClassCode))
            return this.ClassData[sClassCode];
        return null;
    }

    public static string GetClassCodeFromId(int classId)
    {
        HeroClassData[] heroClasses = GWGameState.Inst.WorldData.HeroClasses;
        if (heroClasses == null) return null;

        // Tries the direct index first: for an id of BASE_CLASS_ID + 3, heroClasses[3] is used
        // when its Id matches, otherwise the array is searched; null when no class has the id.
        int index = classId - (int)HeroClassData.BASE_CLASS_ID;
        // First check the index (classId - 10000, the way we set up IDs of classes and orbs)
        if (index >= 0 && index < heroClasses.Length && heroClasses[index].Id == classId)
        {
            return heroClasses[index].Code;
        }

        // Fallback to a search
        for (int i = 0; i < heroClasses.Length; i++)
        {
            if (heroClasses[i].Id == classId)
            {
                return heroClasses[i].Code;
            }
        }

        return null;
    }

    public int GetClassLevel(string sClassCode)
    {
        HeroClassProgress progress = GetClassProgress(sClassCode);
        return progress != null ? progress.Level : 0;
    }

    public TroopStatBonuses GetHeroStatsAs(string sClassCode = null, int nLevel = -1, bool pretendWeaponMatches = false)
    {
        // Starts from the player's base hero stats, which are returned unchanged when the class is
        // unknown to ClassData or WorldData.
        TroopStatBonuses heroStats = new TroopStatBonuses();
        heroStats.Armor = this.Armor;
        heroStats.Attack = this.Attack;
        heroStats.Health = this.MaxHealth;
        heroStats.SpellPower = this.SpellPower;

        // An empty class code means RecentClass.
        if (String.IsNullOrEmpty(sClassCode))
            sClassCode = this.RecentClass;

        //check classes to correct hero back to base stats
        HeroClassProgress curClass = null;
        if (ClassData == null || !ClassData.ContainsKey(sClassCode))
        {
            return heroStats;
        }

        curClass = ClassData[sClassCode];
        int curClassLevel = curClass.Level;

        // A negative nLevel means the player's current class level.
        if (nLevel < 0) nLevel = curClassLevel;

        HeroClassData heroClassData = GWGameState.Inst.WorldData.GetHeroClass(sClassCode);
        if (heroClassData == null) return heroStats;

        // pretend as new class by clearing old one
        heroStats = Hero.GetHeroClassStats(this, sClassCode, -1, pretendWeaponMatches);

        // remove current bonus stats (in case they changed this)
        for (int i = 0; i < curClassLevel; i++)
        {
            // The per-level increases for the current class level are removed and those for nLevel
            // added: current level 3 and nLevel 5 net out to adding increases 3 and 4. SpellPower
            // is not adjusted by level, and the increase arrays must cover both levels.
            heroStats.Armor -= heroClassData.ArmorIncrease[i];
            heroStats.Health -= heroClassData.HealthIncrease[i];
            heroStats.Attack -= heroClassData.AttackIncrease[i];
        }

        // apply specified (or default for relative class?) stats
        for (int i = 0; i < nLevel; i++)
        {
            heroStats.Armor += heroClassData.ArmorIncrease[i];
            heroStats.Health += heroClassData.HealthIncrease[i];
            heroStats.Attack += heroClassData.AttackIncrease[i];
        }

        return heroStats;
    }

    public int GetClassChangeCost()
    {
        // Free once the waiting time has run out, the class change cost otherwise.
        if (GetTimeTilFreeClassChange().TotalMilliseconds <= 0)
            return 0;
        return GWGameState.Inst.EconomyModel.ChangeClassCost;
    }


    public TimeSpan GetTimeTilFreeClassChange()
    {
        // The free change comes ChangeClassFreeTime_Days after ClassChangeTime, and the span is
        // negative once that moment has passed. It is measured against
        // GWGameState.Inst.ServerTime, not this object's ServerTime field.
        DateTime lastChangedTime = TimeUtil.EpochToDateTime(this.ClassChangeTime, true);

        // NOTE: This is a time change that can be adjusted in the economy model data table
        DateTime freeChangeDateTime = lastChangedTime.AddDays(GWGameState.Inst.EconomyModel.ChangeClassFreeTime_Days);

        // CurrentUTCSeconds...it's locked to UTC, so if it says seconds, we don't care and it'll give Current UTC milliseconds
        TimeSpan timeLeftForFree = freeChangeDateTime - GWGameState.Inst.ServerTime;
        return timeLeftForFree;
    }

    // Which type of hero
    public bool IsHeroOfType(string type, string classCode)
    {
        string[] heroTypes = GetHeroTypeArray(classCode);

        for (int i = 0; i < heroTypes.Length; i++)
        {
            if (heroTypes[i] == type)
                return true;
        }

        return false;
    }

    public string[] GetHeroTypeArray(string classCode)
    {
        // Always contains "Hero"; the first active augment that is not one of the listed stat
        // augments is put in front, giving for example ["X", "Hero"]. Without class progress only
        // "Hero" is returned.
        string[] heroTypes = new string[] { "Hero" };

        HeroClassProgress heroClassProgress = this.GetClassProgress(classCode);
        if (heroClassProgress != null)
        {
            HeroClassData heroClassData = GWGameState.Inst.WorldData.GetHeroClass(classCode);

            string[] activeAugments = heroClassData.GetActiveAugments(heroClassProgress);
            for (int i = 0; i < activeAugments.Length; i++)
            {
                if (activeAugments[i] == "Attack" || activeAugments[i] == "Life" || activeAugments[i] == "Armor" || activeAugments[i] == "Mana" || activeAugments[i] == "None")
                    continue;
                heroTypes = new string[] { activeAugments[i], "Hero" };
                break;
            }
        }

        return heroTypes;
    }

    public void CheckHeroClassAchievements(string checkClass)
    {
        List<String> classList = new List<String>(1);
        classList.Add(checkClass.SafeToString());
        CheckHeroClassAchievements(classList);
    }

    public void CheckAllHeroClassAchievements()
    {
        List<String> classList = new List<String>();

        // Nothing is checked when the player has no class data.
        if (this.ClassData == null)
            return;

        foreach (KeyValuePair<string, HeroClassProgress> kvp in this.ClassData)
        {
            classList.Add(kvp.Key);
        }

        CheckHeroClassAchievements(classList);
    }

    public void CheckHeroClassAchievements(List<string> checkClasses)
    {
        if (checkClasses == null)
            return;

        // The equipped check runs once per call; the win and champion checks run per class.
        CheckHeroClassEquippedAchievement(false);
        for(int i = 0; i < checkClasses.Count; i++)
        {
            CheckHeroClassWinAchievement(checkClasses[i]);
            CheckHeroClassChampionLevelAchievement(checkClasses[i]);
        }
    }

    public void CheckHeroClassEquippedAchievement(bool classEquipped = false) {
      // With classEquipped false the achievement is only updated when HasClass holds for the
      // recent class.
      if (!classEquipped && !this.HasClass()) { return; }

		PlatformIndependent.AchievementManager.UpdateAchievementStatic((int)GWAchievements.AchievementID.Class_Equipped, 1);
		GWTrophyMgr.Inst.AwardTrophyChecked("The Hero's Journey", true);
	}

	public void CheckHeroClassWinAchievement(string checkClass = null)
	{
        // An empty argument checks RecentClass.
        if (String.IsNullOrEmpty(checkClass))
            checkClass = this.RecentClass;

        HeroClassProgress progress = this.GetClassProgress(checkClass);
		if (progress != null)
		{
			PlatformIndependent.AchievementManager.UpdateAchievementStatic((int)GWAchievements.AchievementID.Class_Wins, progress.Wins);
			if (progress.Wins >= GWDataConstants.HeroClass.CLASS_ACHIEVE_WINS_A)
			{
				GWTrophyMgr.Inst.AwardTrophyChecked("Professor Campbell Would Be Proud...", true);
			}
		}
	}

	public void CheckHeroClassChampionLevelAchievement(string checkClass = null)
	{
        if (String.IsNullOrEmpty(checkClass))
            checkClass = this.RecentClass;

        HeroClassProgress progress = this.GetClassProgress(checkClass);
		if (progress != null)
		{
			int championLevel = progress.ChampionLevel;
			PlatformIndependent.AchievementManager.UpdateAchievementStatic((int)GWAchievements.AchievementID.Class_Champion, championLevel);
			GWTrophyMgr.Inst.AwardTrophyChecked("We are the Champions", championLevel >= GWDataConstants.HeroClass.CLASS_ACHIEVE_CHAMPION_A);
		}
	}

    public int GetDefenseTeamIndex()
    {
        // During a guild war the team for the current guild index comes from GuildWarsTeams when
        // the array covers that index; otherwise DefenseTeam is used.
        if (GWGameState.Inst.IsGuildWar && this.GuildWarsTeams != null && this.GuildWarsTeams.Length > GWGameState.Inst.GuildWarsData.GuildWarsCurrentGuild)
            return GuildWarsTeams[GWGameState.Inst.GuildWarsData.GuildWarsCurrentGuild];

        return this.DefenseTeam;
    }

    public GWUserData CloneUserData()
    {
        if (this == null)
            return null;

        // MemberwiseClone copies fields shallowly, so dictionaries and arrays are shared with the
        // original; only Teams gets a new array, filled with new Team objects built from the
        // originals. Teams must be non-null.
        GWUserData clone = (GWUserData)MemberwiseClone();
        Team[] clonedTeams = new Team[Teams.Length];
        for (int i = 0; i < Teams.Length; i++)
        {
            clonedTeams[i] = new Team(Teams[i]);
        }
        clone.Teams = clonedTeams;
        return clone;
    }
}
