/*
 * Wraps a GWTroopData definition with one player's progress on that troop (level, rarity, owned
 * traits, copies, fusion cards) and derives combat stats, eligibility checks and server actions
 * from it. Each stat follows the same chain: a NoBonus method adds per-level increases to the
 * base, a NoEvent method adds the owning user's bonuses and rarity bonuses, and the public method
 * applies event percentages and then the difficulty multiplier. Whose bonuses apply is decided by
 * UserData, which switches between the local player, the PvP opponent and an alternate user set
 * through SetAlternateUserData. Ascend, LevelUp and UnlockTrait start coroutines on GWGameState
 * that send requests. Most getters return neutral defaults when TroopData is null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class GWTroopDataProgress : ManaColorOwner
{
   public const int HeroId = 1;

    public int Level;
	public int Limit;
	public int _CurrentRarity;
	public int FusionCards;
	public int _TraitsOwned;
    public int TroopId;
    public int _Amount;
    /// <summary>
    /// Defaults to true, so a troop uses the local player's bonuses until SetAlternateUserData
    /// clears it.
    /// </summary>
    public bool _BelongsToLocalPlayer = true;
    private GWUserData otherUserData;

    public GWTroopDataProgress()
    {
    }

    /// <summary>
    /// Copies through the properties, so CurrentRarity takes the source's resolved value: a source
    /// with _CurrentRarity 0 yields its TroopData rarity index here. IsPvP, DifficultyMultiplier,
    /// ownership and event bonus state are not copied and keep their defaults; a null source leaves
    /// every field at its default.
    /// </summary>
    public GWTroopDataProgress(GWTroopDataProgress source)
    {
        if (source != null)
        {
            Level = source.Level;
            Limit = source.Limit;
            CurrentRarity = source.CurrentRarity;
            FusionCards = source.FusionCards;
            TraitsOwned = source.TraitsOwned;
            TroopId = source.TroopId;
            Amount = source.Amount;
            TroopData = source.TroopData;
        }
    }

    /// <summary>
    /// Shows the definition's id and reference name when TroopData is set, otherwise the class
    /// name.
    /// </summary>
    public override string ToString()
    {
        if (TroopData != null)
        {
            return string.Format("{0} - {1}", TroopData.Id, TroopData.ReferenceName);
        }
        return "GWTroopDataProgress";
    }

    public bool IsPvP { get; set; }

    public bool BelongsToLocalPlayer
    {
        get
        {
            return _BelongsToLocalPlayer;
        }

        set
        {
            _BelongsToLocalPlayer = value;
        }
    }

    /// <summary>
    /// Resolves whose bonuses feed the stat methods: the local player's data when owned locally;
    /// otherwise, in PvP or Arena battles, the PvP opponent's data regardless of OtherUserData; in
    /// any other mode the alternate user set via SetAlternateUserData, which may be null.
    /// </summary>
    public GWUserData UserData
    {
        get
        {
            if (BelongsToLocalPlayer)
            {
                return GWGameState.Inst.UserData;
            }
            else
            {
                if (GWGameState.Inst.BattleMode == GWGameState.BattleModes.PvP || GWGameState.Inst.BattleMode == GWGameState.BattleModes.Arena)
                {
                    return GWGameState.Inst.PvPUserData;
                }
            }
            return OtherUserData;
        }
    }

    /// <summary>
    /// Left at 0 by default; the stat methods only scale by it when it is above 1 and the battle
    /// mode is not PvP.
    /// </summary>
    public float DifficultyMultiplier { get; set; }    

	/// <summary>
	/// A stored value of 0 means no rarity was set, and the getter falls back to the definition's
	/// rarity index; any non-zero value overrides it.
	/// </summary>
	public int CurrentRarity
	{
		get
		{
			if (_CurrentRarity == 0 && TroopData != null)
			{
				return TroopData.GetRarityIndex();
			}
			return _CurrentRarity;
		}

		set
		{
            _CurrentRarity = value;
		}
	}

	/// <summary>
	/// Counts rarity steps gained above the definition's base, never negative. Example: base index
	/// 2 and CurrentRarity 4 give 2; a stored rarity below the base gives 0.
	/// </summary>
	public int AscendedLevels
	{
		get
		{
			if (TroopData == null)
			{
				return 0;
			}
            int baseRarity = TroopData.GetRarityIndex();
            return Mathf.Max(0,CurrentRarity - baseRarity);
		}
	}

	/// <summary>
	/// Falls back to a freshly constructed TroopStatBonuses when TroopData is null.
	/// </summary>
	public TroopStatBonuses RarityBonuses
	{
		get {
            return TroopData != null ? TroopData.GetRarityBonus(CurrentRarity) : new TroopStatBonuses();
        }
	}

	public virtual int TraitsOwned {
		get
		{
            return _TraitsOwned;
		}

		set
		{
            _TraitsOwned = value;
		}
	}

	public virtual int TraitsOwnedIncludingChampionTraits {
		get
		{
			return TraitsOwned;
		}
	}

    public virtual int GetTroopId() {
        return TroopId;
    }

    public virtual int Amount
    {
        get
        {
            return _Amount;
        }

        set
        {
            _Amount = value;
        }
    }

    /// <summary>
    /// Looks up the trait recipe by definition id from the shared traits manager; null without
    /// TroopData.
    /// </summary>
    public virtual TraitRecipe Traits
    {
        get
        {
            if (TroopData == null)
            {
                return null;
            }
            return GWGameState.Inst.TraitsMgr.GetRecipe(TroopData.Id);
        }
    }

    public GWTroopData TroopData { get; set; }

    public virtual bool IsHero
    {
        get
        {
            return false;
        }
    }

    public GWUserData OtherUserData
    {
        get
        {
            return otherUserData;
        }

        protected set
        {
            otherUserData = value;
        }
    }

    /// <summary>
    /// Without TroopData this yields the single type "None", which TroopTypesLocalizedString turns
    /// into a [TROOPTYPE_NONE] lookup.
    /// </summary>
    public virtual string[] TroopTypes
    {
        get
        {
            return (TroopData != null) ? TroopData.GetTroopTypeArray() : (new string[]{"None"});
        }
    }

    public List<EventData> EventBonuses { get; protected set; }

    public int EventBonusPercentage { get; protected set; }

    protected string _TroopTypesLocalizedString;

    /// <summary>
    /// Built lazily and cached: each type becomes a localization key, "Hero" mapping to [HERO] and
    /// others to [TROOPTYPE_&lt;upper-case type&gt;], with results joined by " / ". Example: types
    /// Dragon and Beast look up [TROOPTYPE_DRAGON] and [TROOPTYPE_BEAST]. Once non-empty the cached
    /// text is kept even if TroopData changes; an empty result is rebuilt on every read.
    /// </summary>
    public string TroopTypesLocalizedString
    {
        get
        {
            if (string.IsNullOrEmpty(_TroopTypesLocalizedString))
            {
                _TroopTypesLocalizedString = string.Empty;
                var troopTypes = TroopTypes;
                for (int i = 0, count = troopTypes.Length; i < count; i++)
                {
                    if (i != 0)
                    {
                        _TroopTypesLocalizedString += " / ";
                    }

                    var troopType = troopTypes[i];
                    var key = (troopType == "Hero") ? "[HERO]" : string.Format("[TROOPTYPE_{0}]", troopType.ToUpper());
                    _TroopTypesLocalizedString += LocalizationMgr.Inst.GetEntry(key);
                }
            }
            return _TroopTypesLocalizedString;
        }
    }

	public virtual bool IsTroopType( string checkType )
	{
        return TroopData != null && TroopData.IsTroopType(checkType);
	}

	public virtual bool IsFromKingdom( int kingdomId )
	{
        return TroopData != null && TroopData.DoesBelongToKingdom(kingdomId);
	}

    /// <summary>
    /// Builds the event list on first use, and on every call for heroes, then reports false
    /// whenever the local user's level is below EventBonus_LevelBegin or IsSaltyBetMode is true,
    /// even if matching events exist. The level gate reads the local player's level even for a
    /// troop owned by someone else.
    /// </summary>
    public virtual bool HasEventBonuses()
    {
        if (EventBonuses == null || IsHero)
        {
            SetUpEventBonuses();
        }

        if ((GWGameState.Inst.UserData.Level < GWGameState.Inst.EconomyModel.EventBonus_LevelBegin) || GWGameState.Inst.IsSaltyBetMode())
        {
            return false;
        }

        return EventBonusPercentage > 0;
    }

    /// <summary>
    /// Sums the bonuses of every current event that targets one of this troop's types or its
    /// kingdom and keeps the matching events. Example: a 10% troop-type event and a 15% kingdom
    /// event give EventBonusPercentage 25. Totals restart from zero on each call, so repeated calls
    /// do not accumulate.
    /// </summary>
    protected virtual void SetUpEventBonuses()
    {
        EventBonusPercentage = 0;
        EventBonuses = new List<EventData>();

        // An absent or empty event list leaves the bonus at 0 with an empty list.
        var eventList = GWGameState.Inst.EventList;
        if (eventList == null || eventList.Length <= 0)
        {
            return;
        }

        for (int idx = 0, count = eventList.Length; idx < count; ++idx)
        {
            var eventData = eventList[idx];
            if (eventData.GetEventType == EventData.Type.TroopBonusEvent && IsTroopType(eventData.BonusType))
            {
                EventBonusPercentage += eventData.Bonus;
                EventBonuses.Add(eventData);
            }
            if (eventData.GetEventType == EventData.Type.TroopKingdomBonusEvent && IsFromKingdom(eventData.BonusKingdom))
            {
                EventBonusPercentage += eventData.Bonus;
                EventBonuses.Add(eventData);
            }
        }
    }

    /// <summary>
    /// Marks the troop as another player's, so UserData returns otherData outside PvP and Arena;
    /// ResetAlternateUserData reverses both steps.
    /// </summary>
    public virtual void SetAlternateUserData(GWUserData otherData)
    {
        OtherUserData = otherData;
        BelongsToLocalPlayer = false;
    }

    public virtual void ResetAlternateUserData()
    {
        OtherUserData = null;
        BelongsToLocalPlayer = true;
    }

    public virtual int GetLevel()
    {
        return Level;
    }

    /// <summary>
    /// Max level comes from the economy model for the current, possibly ascended, rarity.
    /// </summary>
    public virtual int GetMaxLevel()
    {
        return GWGameState.Inst.EconomyModel.GetTroopMaxLevel(CurrentRarity);
    }

    public virtual bool IsMaxLevel()
    {
        return (GetLevel() >= GetMaxLevel());
    }

    public virtual int GetHeroClassLevel()
    {
        return GetLevel();
    }

    /// <summary>
    /// The event bonus is applied to the NoEvent value first, then the difficulty multiplier,
    /// truncating to int. Example: NoEvent attack 40 with EventBonusPercentage 25 becomes 40 +
    /// round(10) = 50, and a DifficultyMultiplier of 1.5 outside PvP returns 75.
    /// </summary>
    public virtual int Attack()
    {
        if (TroopData == null)
        {
            return 0;
        }

        int atkNoEvent = GetAttackNoEvent();
        if (HasEventBonuses())
        {
            atkNoEvent += Mathf.RoundToInt(atkNoEvent * EventBonusPercentage * 0.01f);
        }
        
        //don't apply extra difficulty on attack to code cards
        if (GWGameState.Inst.BattleMode != GWGameState.BattleModes.PvP && DifficultyMultiplier > 1)
            return (int)(atkNoEvent * DifficultyMultiplier);

        return atkNoEvent;
    }

    /// <summary>
    /// Accumulates per-level increases as a float and floors once at the end. Levels with an entry
    /// in AttackIncrease add that entry; later levels add 1, or 0.5 from index 20 on. Example: base
    /// 10, AttackIncrease {1, 2}, Level 23: 10 + 3 + 18×1 + 3×0.5 = 32.5, returned as 32.
    /// </summary>
    public virtual int GetAttackNoBonus()
    {
        if (TroopData == null)
        {
            return 0;
        }

        float atk = TroopData.Attack_Base;
        for (int i = 0; i < Level; i++)
        {
            if (i < TroopData.AttackIncrease.Length)
                atk += TroopData.AttackIncrease[i];
            else if (i > 19)
                atk += 0.5f; //half point for levels after 20
            else
                ++atk;
        }
        int atkFloor = Mathf.FloorToInt(atk);
        return atkFloor;
    }

    /// <summary>
    /// Adds account, guild and renown attack bonuses from UserData, plus GuildWarsStatBonuses[0] in
    /// guild wars; these are skipped without UserData or when IsArenaMode or IsSaltyBetMode is
    /// true. Rarity bonuses are added in every mode except arena.
    /// </summary>
    public virtual int GetAttackNoEvent()
    {
        int atkNoBonus = GetAttackNoBonus();
        var gs = GWGameState.Inst;
        if (UserData != null && !gs.IsArenaMode() && !gs.IsSaltyBetMode())
        {
            atkNoBonus += UserData.TroopAttackBonus;
            atkNoBonus += UserData.GuildTroopAttackBonus;
            atkNoBonus += UserData.RenownTroopAttackBonus;
            if (gs.IsGuildWar && UserData.GuildWarsStatBonuses != null)
            {
                atkNoBonus += UserData.GuildWarsStatBonuses[0];
            }
        }

        if (!gs.IsArenaMode())
        {
            atkNoBonus += RarityBonuses.Attack;
        }
        return atkNoBonus;
    }

    /// <summary>
    /// Same order as Attack: event percentage on the NoEvent value, rounded, then the difficulty
    /// multiplier outside PvP.
    /// </summary>
    public virtual int Armor()
    {
        if (TroopData == null)
        {
            return 0;
        }

        int armorNoEvent = GetArmorNoEvent();
        if (HasEventBonuses())
        {
            armorNoEvent += Mathf.RoundToInt(armorNoEvent * EventBonusPercentage * 0.01f);
        }

        if (GWGameState.Inst.BattleMode != GWGameState.BattleModes.PvP && DifficultyMultiplier > 1)
            return (int)(armorNoEvent * DifficultyMultiplier);

        return armorNoEvent;
    }

    /// <summary>
    /// Integer sum: each level with an ArmorIncrease entry adds that entry and every later level
    /// adds 1; unlike attack there is no half-point tier.
    /// </summary>
    public virtual int GetArmorNoBonus()
    {
        if (TroopData == null)
        {
            return 0;
        }

        int armor = TroopData.Armor_Base;
        for (int i = 0; i < Level; i++)
        {
            if (i < TroopData.ArmorIncrease.Length)
                armor += TroopData.ArmorIncrease[i];
            else
                ++armor;
        }
        return armor;
    }

    /// <summary>
    /// Same bonus rules as GetAttackNoEvent, reading the armor fields and GuildWarsStatBonuses[2].
    /// </summary>
    public virtual int GetArmorNoEvent()
    {
        int armorNoBonus = GetArmorNoBonus();
        var gs = GWGameState.Inst;
        if (UserData != null && !gs.IsArenaMode() && !gs.IsSaltyBetMode())
        {
            armorNoBonus += UserData.TroopArmorBonus;
            armorNoBonus += UserData.GuildTroopArmorBonus;
            armorNoBonus += UserData.RenownTroopArmorBonus;
            if (gs.IsGuildWar && UserData.GuildWarsStatBonuses != null)
            {
                armorNoBonus += UserData.GuildWarsStatBonuses[2];
            }
        }

        if (!gs.IsArenaMode())
        {
            armorNoBonus += RarityBonuses.Armor;
        }
        return armorNoBonus;
    }

    /// <summary>
    /// Same order as Attack: event percentage first, then the difficulty multiplier outside PvP.
    /// </summary>
    public virtual int Health()
    {
        if (TroopData == null)
        {
            return 0;
        }

        int hpNoEvent = GetHealthNoEvent();
        if (HasEventBonuses())
        {
            hpNoEvent += Mathf.RoundToInt(hpNoEvent * EventBonusPercentage * 0.01f);
        }

        if (GWGameState.Inst.BattleMode != GWGameState.BattleModes.PvP && DifficultyMultiplier > 1)
            return (int)(hpNoEvent *DifficultyMultiplier);

        return hpNoEvent;
    }

    /// <summary>
    /// Integer sum of per-level HealthIncrease entries, with 1 added per level beyond the array.
    /// </summary>
    public virtual int GetHealthNoBonus()
    {
        if (TroopData == null)
        {
            return 0;
        }

        int hp = TroopData.Health_Base;
        for (int i = 0; i < Level; i++)
        {
            if (i < TroopData.HealthIncrease.Length)
                hp += TroopData.HealthIncrease[i];
            else
                ++hp;
        }
        return hp;
    }

    /// <summary>
    /// Same bonus rules as GetAttackNoEvent, using the health fields and GuildWarsStatBonuses[1].
    /// </summary>
    public virtual int GetHealthNoEvent()
    {
        int hpNoBonus = GetHealthNoBonus();
        var gs = GWGameState.Inst;
        if (UserData != null && !gs.IsArenaMode() && !gs.IsSaltyBetMode())
        {
            hpNoBonus += UserData.TroopHealthBonus;
            hpNoBonus += UserData.GuildTroopHealthBonus;
            hpNoBonus += UserData.RenownTroopHealthBonus;
            if (gs.IsGuildWar && UserData.GuildWarsStatBonuses != null)
            {
                hpNoBonus += UserData.GuildWarsStatBonuses[1];
            }
        }

        if (!gs.IsArenaMode())
        {
            hpNoBonus += RarityBonuses.Health;
        }
        return hpNoBonus;
    }

    /// <summary>
    /// Same order as Attack: event percentage, then the difficulty multiplier outside PvP.
    /// </summary>
    public virtual int SpellPower()
    {
        if (TroopData == null)
        {
            return 0;
        }

        int spNoEvent = GetSpellPowerNoEvent();
        if (HasEventBonuses())
        {
            spNoEvent += Mathf.RoundToInt(spNoEvent * EventBonusPercentage * 0.01f);
        }

        if (GWGameState.Inst.BattleMode != GWGameState.BattleModes.PvP && DifficultyMultiplier > 1)
            return (int)(spNoEvent *  DifficultyMultiplier);
        return spNoEvent;
    }
    
    /// <summary>
    /// Levels beyond SpellPowerIncrease add 0.25 each, so the floor at the end matters. Example:
    /// base 5, empty SpellPowerIncrease, Level 10 gives 7.5, returned as 7.
    /// </summary>
    public virtual int GetSpellPowerNoBonus()
    {
        if (TroopData == null)
        {
            return 0;
        }

        float magic = TroopData.SpellPower_Base;
        for (int i = 0; i < Level; i++)
        {
            if (i < TroopData.SpellPowerIncrease.Length)
                magic += TroopData.SpellPowerIncrease[i];
            else
                magic += 0.25f;
        }
        int magicFloor = Mathf.FloorToInt(magic);
        return magicFloor;
    }

    /// <summary>
    /// Same bonus rules as GetAttackNoEvent, using the magic fields and GuildWarsStatBonuses[3].
    /// </summary>
    public virtual int GetSpellPowerNoEvent()
    {
        int spNoBonus = GetSpellPowerNoBonus();
        var gs = GWGameState.Inst;
        if (UserData != null && !gs.IsArenaMode() && !gs.IsSaltyBetMode())
        {
            spNoBonus += UserData.TroopMagicBonus;
            spNoBonus += UserData.GuildTroopMagicBonus;
            spNoBonus += UserData.RenownTroopMagicBonus;
            if (gs.IsGuildWar && UserData.GuildWarsStatBonuses != null)
            {
                spNoBonus += UserData.GuildWarsStatBonuses[3];
            }
        }

        if (!gs.IsArenaMode())
        {
            spNoBonus += RarityBonuses.SpellPower;
        }
        return spNoBonus;
    }

    public virtual int SpellCost()
    {
        if (TroopData == null)
        {
            return 1000;
        }

        return TroopData.Spell.Cost;
    }

    /// <summary>
    /// The team index is 0 for the local player's troop and 1 otherwise; affixes are fetched for
    /// that team before the TroopData check, so a troop without data still queries them and then
    /// returns null.
    /// </summary>
    public virtual Spell Spell(int[] affixes = null)
    {
		int team = (BelongsToLocalPlayer ? 0 : 1);
		// When no affixes are given, the team's current affixes are used.
		if (affixes == null)
		    affixes = GWGameState.Inst.GetCurrentAffixes(team);	

        if (TroopData == null)
        {
            return null;
        }

        return TroopData.Spell.AddAffixes(affixes);
    }

    /// <summary>
    /// A troop without data yields a default ManaColors rather than null.
    /// </summary>
    public virtual ManaColors ManaColors()
    {
        if (TroopData == null)
        {
            return new ManaColors();
        }
        return TroopData.ManaColors;
    }

    public virtual string Name()
    {
        if (TroopData != null)
        {
            return TroopData.GetTroopLocalizedName();
        }
        return "?";
    }

    public virtual string Description()
    {
        if (TroopData != null)
        {
            return TroopData.Description;
        }
        return "?";
    }

    /// <summary>
    /// Subtracts from the owned Amount the number of selectedKingdomTroops entries that
    /// CountMatches reports for this troop id; the result goes negative if more are selected than
    /// owned, and is 0 for a null list.
    /// </summary>
    public virtual int GetAmountAvailableForRecruitment(List<GWTroopDataProgress> selectedKingdomTroops)
    {
        if (selectedKingdomTroops == null)
        {
            return 0;
        }

        int troopId = GetTroopId();
        int selectedAmount = selectedKingdomTroops.CountMatches(el => (el.GetTroopId() == troopId));
        return (Amount - selectedAmount);
    }

    public ManaColors GetManaColors()
    {
        return TroopData.ManaColors;
    }

    /// <summary>
    /// This version ignores bIncludeChampionTraits and returns the definition trait at that index.
    /// </summary>
    public virtual string GetActiveTrait(int traitIndex, bool bIncludeChampionTraits = false)
    {
        return GetTrait(traitIndex);
    }

    /// <summary>
    /// Out-of-range indices and a definition without traits return the string "none" instead of
    /// throwing.
    /// </summary>
    public virtual string GetTrait(int traitIndex)
	{
        if (traitIndex < 0 || TroopData.Traits == null || traitIndex >= TroopData.Traits.Length)
        {
            return "none";
        }
        return TroopData.Traits[traitIndex];
	}

    public virtual int GetTotalTraits()
    {
        if (TroopData == null || TroopData.Traits == null)
        {
            return 0;
        }
        return TroopData.Traits.Length;
    }

    /// <summary>
    /// False when every trait is already owned or no recipe exists. Otherwise takes the rune
    /// requirements for the next tier (index TraitsOwned) and needs the local player to hold at
    /// least Required of each rune id; entries past the rune array or past the trait count are not
    /// checked.
    /// </summary>
    public virtual bool CanUpgradeTraits()
    {
        int totalTraits = GetTotalTraits();
        if (TraitsOwned >= totalTraits)
        {
            return false;
        }

        var runes = Traits;
        if (runes == null)
        {
            return false;
        }

        var runeArray = runes.GetRunes(TraitsOwned);
        for (int i = 0; i < totalTraits; i++)
        {
            if (i < runeArray.Length && GWGameState.Inst.UserData.GetNumRunes(runeArray[i].Id) < runeArray[i].Required)
                return false;
        }
        return true;
    }

    /// <summary>
    /// A troop at rarity 5 cannot ascend further. The next step costs
    /// TroopFusionCost_Cards[AscendedLevels + 1] cards minus those already sacrificed, and one copy
    /// is held back. Example: cost 4 with 1 already sacrificed needs 3 more; Amount 4 leaves 3
    /// spare and returns true.
    /// </summary>
    public virtual bool CanAscend()
    {
        if (CurrentRarity == 5)
        {
            return false;
        }

        int requiredFusionCards = GWGameState.Inst.EconomyModel.TroopFusionCost_Cards[AscendedLevels + 1];
        int alreadySacrificed = GetSacrificedCardCount();
        int until = requiredFusionCards - alreadySacrificed;
        return (Amount - 1 >= until);
    }

    /// <summary>
    /// Like CanAscend, but holds back as many copies as teamTroopCounts lists for this troop id,
    /// never fewer than 1. Example: 2 copies used in teams, Amount 5 and 3 still needed: 5 - 2
    /// &gt;= 3 is true.
    /// </summary>
    public virtual bool CanAscendWithoutRemovingCopiesFromTeams(Dictionary<int, int> teamTroopCounts)
    {
        if (CurrentRarity == 5)
        {
            return false;
        }

        var fusionCost = GWGameState.Inst.EconomyModel.TroopFusionCost_Cards[AscendedLevels + 1];
        var alreadySacrificed = GetSacrificedCardCount();
        var until = fusionCost - alreadySacrificed;
        var lowestNumAvailableToSacrifice = 1;
        if (teamTroopCounts.ContainsKey(TroopId))
        {
            lowestNumAvailableToSacrifice = Mathf.Max(teamTroopCounts[TroopId], lowestNumAvailableToSacrifice);
        }
        return ((Amount - lowestNumAvailableToSacrifice) >= until);
    }

    /// <summary>
    /// The max-level lookup clamps CurrentRarity to the last index of TroopMaxLevelPerRarity, so
    /// rarities past the table use its final entry. Leveling is then allowed only if the local
    /// player's souls cover Hero.GetSoulsToLevelUp from Level to Level + 1.
    /// </summary>
    public virtual bool CanLevel()
    {
        var em = GWGameState.Inst.EconomyModel;
        if (Level >= em.TroopMaxLevelPerRarity[Mathf.Min(em.TroopMaxLevelPerRarity.Length - 1, CurrentRarity)])
        {
            return false;
        }
        
        return GWGameState.Inst.UserData.Souls >= Hero.GetSoulsToLevelUp(TroopData.TroopRarity, Level, Level + 1);
    }

	/// <summary>
	/// Fusion cards beyond what the current ascension already consumed: FusionCards minus the costs
	/// at indices 0 through AscendedLevels. Example: FusionCards 7, AscendedLevels 1, costs[0] 0
	/// and costs[1] 5 give 2 toward the next step.
	/// </summary>
	public int GetSacrificedCardCount()
	{
        int totalDiff = FusionCards;
		for (int ii = 0; ii <= AscendedLevels; ii++)
		{
			totalDiff -= GWGameState.Inst.EconomyModel.TroopFusionCost_Cards[ii];
		}
		return totalDiff;
	}

	/// <summary>
	/// Uses this troop's base rarity and current ascension; fusionCosts is only read.
	/// </summary>
	public int GetUpgradeCostForRarity(int rarityIndex, ref int[] fusionCosts)
	{
        return GetUpgradeCostForRarity(rarityIndex, TroopData.GetRarityIndex(), AscendedLevels, ref fusionCosts);
	}   

	/// <summary>
	/// Sums fusionCosts[ii + 1] for each step from currentAscendedLevels up to the distance between
	/// target and base rarity. Example: target 4, base 2, ascended 0 adds fusionCosts[1] +
	/// fusionCosts[2]; with ascended 1 only fusionCosts[2]. A target at or below the reached level
	/// yields 0, and a negative sum logs a warning and is clamped to 0.
	/// </summary>
	public static int GetUpgradeCostForRarity(int rarityIndex, int baseRarityIndex, int currentAscendedLevels, ref int[] fusionCosts)
	{
		var distance = rarityIndex - baseRarityIndex;
		
		int upgradeCost = 0;

		for (int ii = currentAscendedLevels; ii < distance; ++ii)
		{
			upgradeCost += fusionCosts[ii + 1];
		}				

        if (upgradeCost < 0)
        {
            Debug.LogWarning("Fusion cost is less than 0, is this correct?");
        }
		return Mathf.Max(upgradeCost, 0);
	}

    public virtual Spell GetSpellOrWeaponOverride(int[] affixes = null)
    {
        return Spell(affixes);
    }

    /// <summary>
    /// Formats the spell description with a computed spell power: the first step flagged
    /// Primarypower supplies a base Amount and a multiplier applied to SpellPower(), and the sum is
    /// floored. Example: Amount 5, multiplier 1.5, SpellPower 7 gives 15.5, shown as 15. With no
    /// such step the base is 0 and the multiplier 1; with no spell the result is an empty string.
    /// </summary>
    public virtual string GetSpellDescriptionText()
    {
        var loadedSpell = GetSpellOrWeaponOverride();

        string result = string.Empty;
        if (loadedSpell == null)
        {
            return result;
        }

        int baseSpellPower = 0;
        float spellPowerMultiplier = 1;
        var spellStep = loadedSpell.SpellSteps != null ? System.Array.Find(loadedSpell.SpellSteps, el => el.Primarypower) : null;
        if (spellStep != null)
        {
            baseSpellPower = spellStep.Amount;
            spellPowerMultiplier = spellStep.SpellPowerMultiplier;
        }

        var spellPower = (float)baseSpellPower;
        spellPower += spellPowerMultiplier * SpellPower();
        var spellPowerInt = Mathf.FloorToInt(spellPower);

        // The secondary value comes from the step's own modifier, or equals the primary value when
        // no step was found.
        var secondary = spellStep != null ? spellStep.GetSecondaryModifier(spellPowerInt) : spellPowerInt;

        // Argument order depends on the step type: the random high damage types put the secondary
        // value first, summoning types pass the value clamped to 1..TroopMaxLevel_WithAscension as
        // a troop level, and all others pass power then secondary.
        if (spellStep != null && (spellStep.Type == "RandomHighDamage" || spellStep.Type == "RandomTrueHighDamage"))
        {
            result = LocalizationMgr.GetText(loadedSpell.Description, secondary, spellPowerInt);
        }
        else if (spellStep != null && spellStep.Type.Contains("Summoning"))
        {
			int maxLevel = GWGameState.Inst.EconomyModel.TroopMaxLevel_WithAscension;
			var trooplevel = Mathf.Clamp(spellPowerInt, 1, maxLevel);				
			result = LocalizationMgr.GetText(loadedSpell.Description, trooplevel, secondary);
        }
        else
        {
            result = LocalizationMgr.GetText(loadedSpell.Description, spellPowerInt, secondary);
        }

        return result;
    }

    /// <summary>
    /// Starts AscendAsync on GWGameState and returns that coroutine for callers to yield on.
    /// </summary>
    public UnityEngine.Coroutine Ascend(int sacrificeCount, OrbType orbUsed = OrbType.None)
    {
        return GWGameState.Inst.StartCoroutine(AscendAsync(sacrificeCount, orbUsed));
    }

    /// <summary>
    /// Sends fuse_troop with the troop id, sacrifice count, orb type, the user's current count of
    /// that orb and the copies owned; on failure it stops before any reporting. Afterwards it sends
    /// a troopAscended analytics event, updates an achievement with the user's highest troop
    /// rarity, and posts a chat message when CurrentRarity, read after the request, equals
    /// TroopFusion_MaxRarity.
    /// </summary>
    protected virtual System.Collections.IEnumerator AscendAsync(int sacrificeCount, OrbType orbUsed)
    {
        var args = new Dictionary<string, object>();
        args.Add("TroopId", TroopId);
        args.Add("FuseAmount", sacrificeCount);
        args.Add("OrbUsed", (int)orbUsed);
        args.Add("OrbUsedCount", UserData.GetNumOrbs(orbUsed));
        args.Add("Amount", Amount);
        yield return GWSimpleLoader.LoadAction("fuse_troop", args);
        if (GWSimpleLoader.Inst.GetFailed())
            yield break;

        var kingdomPowerKingdom = TroopData.GetKrystaraKingdom();
        Port.GoWUtilities.SendEvent("troopAscended", new Port.GenericObject("troopName", TroopData.ReferenceName, "troopRarity", TroopData.TroopRarity, "troopLevel", Level, "troopsSacrificed", sacrificeCount, "totalKingdomPower", UserData.TotalKingdomPower, "kingdomName", (kingdomPowerKingdom != null) ? kingdomPowerKingdom.ReferenceName : "none", "kingdomPower", UserData.GetKingdomPower(kingdomPowerKingdom)));
        PlatformIndependent.AchievementManager.UpdateAchievementStatic(22, GWGameState.Inst.UserData.GetMaximumTroopRarity());
        if (CurrentRarity == GWGameState.Inst.EconomyModel.TroopFusion_MaxRarity)
        {
            Chat.SendMessage("[CHAT_TROOP_ASCENDED_TO_MYTHIC]", NewChat.ChatType.All, new string[] { UserData.Name, TroopData.GetTroopName() }, NewChat.MessageType.Mythic);
        }
    }

    public UnityEngine.Coroutine LevelUp(int targetLevel, int upgradeCost, OrbType orbUsed = OrbType.None)
    {
        return GWGameState.Inst.StartCoroutine(LevelUpAsync(targetLevel, upgradeCost, orbUsed));
    }

    /// <summary>
    /// Delegates entirely to GWTrainTroopLoader with the requested level, cost and orb.
    /// </summary>
    protected virtual System.Collections.IEnumerator LevelUpAsync(int targetLevel, int upgradeCost, OrbType orbUsed)
    {
        yield return GWTrainTroopLoader.DoRequest(TroopId, targetLevel, upgradeCost, orbUsed);
    }

    public UnityEngine.Coroutine UnlockTrait(int upgradeTraitIndex, OrbType orbUsed = OrbType.None)
    {
        return GWGameState.Inst.StartCoroutine(UnlockTraitAsync(upgradeTraitIndex, orbUsed));
    }

    /// <summary>
    /// TraitsOwned is captured before upgrade_trait and read again after it, and one
    /// troopTraitUpgraded event is sent per newly owned tier. Example: going from 1 to 3 sends
    /// events for indices 1 and 2, reported as tiers 2 and 3. If the count did not change, nothing
    /// is sent.
    /// </summary>
    protected virtual System.Collections.IEnumerator UnlockTraitAsync(int upgradeTraitIndex, OrbType orbUsed)
    {
        var startingTraitsOwned = TraitsOwned;
        var troop = new Dictionary<string, object>();
        troop.Add("TroopId", TroopId);
        troop.Add("TraitToUpgrade", upgradeTraitIndex);
        troop.Add("OrbUsed", (int)orbUsed);
        troop.Add("OrbUsedCount", UserData.GetNumOrbs(orbUsed));
        yield return GWSimpleLoader.LoadAction("upgrade_trait", troop, null);

        var finishedTraitsOwned = TraitsOwned;
        string troopName = TroopData.ReferenceName;
        string troopRarity = TroopData.TroopRarity;
        for (int i = startingTraitsOwned; i < finishedTraitsOwned; i++)
        {
            var kingdom = TroopData.GetKrystaraKingdom();
            Port.GoWUtilities.SendEvent("troopTraitUpgraded", new Port.GenericObject("troopName", troopName, "troopRarity", troopRarity, "troopLevel", Level, "traitName", GetTrait(i), "traitTier", i + 1, "totalKingdomPower", UserData.TotalKingdomPower, "kingdomName", (kingdom != null) ? kingdom.ReferenceName : "none", "kingdomPower", UserData.GetKingdomPower(kingdom)));
        }
        
    }
}
