/*
 * Holds the static world definitions read from World.json and the lookups over them. HeroClassData
 * derives a class's colour bonuses, weapon magic bonus, unlocked augments and names from its
 * deserialized arrays. TraitMgr, TeamBonusMgr and VIPDataMgr wrap arrays that other code sets,
 * then query them. WorldData is the deserialized root: its id getters try a direct index from a
 * base id before falling back to a linear search, and several of its methods read
 * GWGameState.Inst.WorldData rather than this instance. GWWorldLoader waits for config and assets,
 * obtains the JSON, deserializes it, publishes the arrays into the game-state managers and then
 * runs their initialisation in a fixed order, retrying through a dialog on failure.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One hero class as deserialized from the world data; ArmorIncrease, AttackIncrease and
/// HealthIncrease are indexed by level, and Augment and AugmentName are parallel arrays that share
/// an index.
/// </summary>
[System.Serializable]
public class HeroClassData
{
    public string Code;
    public string Abbreviation;
    /// <summary>
    /// Excluded from JSON so it starts empty and is filled lazily the first time LocalizedName is
    /// read.
    /// </summary>
    [Newtonsoft.Json.JsonIgnoreAttribute]
    private string _LocalizedName;
    public string Name;
    public string BonusColor;
    public string BonusWeapon;
    /// <summary>
    /// Matched against a weapon id by WorldData.IsClassWeapon to find which class owns a weapon.
    /// </summary>
    public int ClassWeaponId;
    public int KingdomId;
    public int Id;

    public string[] Traits;
    public string[] TalentTrees;

    /// <summary>
    /// Entry n is the gain for levelling from n to n+1 in WorldData.GetHeroLevelUpIncreases, so
    /// each array must be at least as long as the highest target level.
    /// </summary>
    public int[] ArmorIncrease;
    public int[] AttackIncrease;
    public int[] HealthIncrease;
    /// <summary>
    /// Kept in unlock order: entry i becomes active once class wins reach the economy model's
    /// ClassUnlockPerkWinsRequired[i].
    /// </summary>
    public string[] Augment;
    public string[] AugmentName;
    
    /// <summary>
    /// GemColor.None doubles as "not parsed yet", so an unrecognised colour string is re-parsed on
    /// every read and keeps returning None.
    /// </summary>
    [Newtonsoft.Json.JsonIgnoreAttribute]
    private GemColor _BonusGemColor = GemColor.None;
    [Newtonsoft.Json.JsonIgnoreAttribute]
    private GemColor _BonusWeaponColor = GemColor.None;

    static public int BASE_CLASS_ID = 14000;

    public HeroClassData()
    {
    }

    [Newtonsoft.Json.JsonIgnoreAttribute]
    public string LocalizedName
    {
        get
        {
            // Only a non-empty result is kept, so an empty localization result leads to another
            // lookup on the next read.
            if (string.IsNullOrEmpty(_LocalizedName))
            {
                _LocalizedName = LocalizationMgr.GetTextNonParams(Name, null);
            }
            return _LocalizedName;
        }
    }

    /// <summary>
    /// Returns 1 + classLevel / 5 when the weapon's mana colours contain the class's BonusWeapon
    /// colour, equal "all", or the caller passes pretendWeaponMatches; otherwise 0. For example,
    /// classLevel 12 gives 1 + 2 = 3, and classLevel 4 gives 1.
    /// </summary>
    public int GetWeaponMagicBonus(int classLevel, bool pretendWeaponMatches, int weaponId = -1)
    {
        int result = 0;
        Weapon weapon = null;
        // With pretendWeaponMatches and the default weaponId of -1, GetWeapon computes a negative
        // index and returns null, so lower stays empty and the bonus rests on the flag alone.
        if (pretendWeaponMatches || weaponId > 0)
        {
            weapon = GWGameState.Inst.WorldData.GetWeapon(weaponId);
            if (pretendWeaponMatches || weapon != null)
            {
                // Both sides are lowercased and compared by substring, so a multi-colour string
                // that includes the bonus colour counts as a match.
                string lower = weapon != null ? weapon.ManaColors.GetColorsString(true).ToLower() : string.Empty;
                if (pretendWeaponMatches || lower.Contains(BonusWeapon.ToLower()) || lower == "all")
                {
                    // Integer division makes the bonus step up once every five class levels.
                    result += 1 + (classLevel / 5);
                }
            }
        }
        return result;
    }

    [Newtonsoft.Json.JsonIgnoreAttribute]
    public GemColor BonusGemColor
    {
        get
        {
            if(_BonusGemColor == GemColor.None)
            {
                // Only the exact lowercase names are recognised; any other value leaves the field
                // at None.
                switch(BonusColor)
                {
                    case "blue": { _BonusGemColor = GemColor.Blue; } break;
                    case "green": { _BonusGemColor = GemColor.Green; } break;
                    case "red": { _BonusGemColor = GemColor.Red; } break;
                    case "yellow": { _BonusGemColor = GemColor.Yellow; } break;
                    case "purple": { _BonusGemColor = GemColor.Purple; } break;
                    case "brown": { _BonusGemColor = GemColor.Brown; } break;
                }
            }

            return _BonusGemColor;
        }
    }

    [Newtonsoft.Json.JsonIgnoreAttribute]
    public GemColor BonusWeaponColor
    {
        get
        {
            if (_BonusWeaponColor == GemColor.None)
            {
                switch (BonusWeapon)
                {
                    case "blue": { _BonusWeaponColor = GemColor.Blue; } break;
                    case "green": { _BonusWeaponColor = GemColor.Green; } break;
                    case "red": { _BonusWeaponColor = GemColor.Red; } break;
                    case "yellow": { _BonusWeaponColor = GemColor.Yellow; } break;
                    case "purple": { _BonusWeaponColor = GemColor.Purple; } break;
                    case "brown": { _BonusWeaponColor = GemColor.Brown; } break;
                }
            }

            return _BonusWeaponColor;
        }
    }

    /// <summary>
    /// Returns the enum names of both colours, for example "Blue", or "None" for a colour that
    /// failed to parse.
    /// </summary>
    public string[] GetClassColorStrings()
    {
        return new string[]
        {
            BonusGemColor.ToString(),
            BonusWeaponColor.ToString()
        };
    }

    /// <summary>
    /// Walks the augments in order and stops at the first one whose win threshold is not met, so
    /// the active set is always a prefix. For example, thresholds {10, 25, 50} and 30 wins yield
    /// the first two. ClassUnlockPerkWinsRequired must be at least as long as Augment, and a null
    /// Augment yields an empty array.
    /// </summary>
    public string[] GetActiveAugments(HeroClassProgress classProgress)
    {
        GWEconomyModel economyModel = GWGameState.Inst.EconomyModel;
        List<string> augments = new List<string>();
        
        if (Augment != null)
        {
            for (int i = 0; i < Augment.Length; ++i)
            {
                if (classProgress.Wins >= economyModel.ClassUnlockPerkWinsRequired[i])
                {
                    augments.Add(Augment[i]);
                }
                else
                {
                    break;
                }
            }
        }

        return augments.ToArray();
    }

    /// <summary>
    /// Starts from a new TroopStatBonuses and visits each augment string returned by
    /// GetActiveAugments, in unlock order.
    /// </summary>
    public TroopStatBonuses GetActiveAugmentBonuses(HeroClassProgress classProgress)
    {
        TroopStatBonuses bonuses = new TroopStatBonuses();
        string[] activeAugmentStrings = GetActiveAugments(classProgress);
        for (int i = 0; i < activeAugmentStrings.Length; ++i)
        {
            switch (activeAugmentStrings[i])
            {
                case "Armor": { } break;
                case "Attack": { } break;
                case "Life": { } break;
                case "Mana": { } break;
                default: { } break;
            }
        }
        return bonuses;
    }

    /// <summary>
    /// Returns the AugmentName at the index of the first matching Augment entry, or an empty string
    /// when none matches; Augment must be non-null.
    /// </summary>
    public string GetAugmentName(string augment)
    {
        string result = string.Empty;
        for (int i = 0; i < Augment.Length; ++i)
        {
            if (Augment[i] == augment)
            {
                result = AugmentName[i];
                break;
            }
        }
        return result;
    }
}

/// <summary>
/// A named talent tree listing trait codes; NUM_TRAITS_PER_TREE is a fixed count that callers can
/// use.
/// </summary>
[System.Serializable]
public class TalentTree
{
    public const int NUM_TRAITS_PER_TREE = 7;

    public TalentTree()
    {
    }

    public string Code { get; set; }
    public string[] Traits { get; set; }
}

/// <summary>
/// Holds trait recipes and trait descriptions supplied through the setters; every lookup returns
/// the first match from a linear search.
/// </summary>
[System.Serializable]
public class TraitMgr
{
    public TraitMgr()
    {
    }

    public TraitRecipe[] Recipe { get; private set; }
    public void SetRecipes(TraitRecipe[] traitCosts)
    {
        Recipe = traitCosts;
    }
    /// <summary>
    /// Logs a warning and returns null when no recipes have been set; otherwise returns the first
    /// recipe whose Troop equals troopId, or null.
    /// </summary>
    public TraitRecipe GetRecipe(int troopId)
    {
        if (Recipe == null || Recipe.Length == 0)
        {
            Debug.LogWarning("TraitMgr.GetRecipe() - Recipe is not valid");
            return null;
        }

        return System.Array.Find(Recipe, e => e.Troop == troopId);
    }

    /// <summary>
    /// Same guard as GetRecipe, including its warning text, but matches on ClassCode.
    /// </summary>
    public TraitRecipe GetClassRecipe(string classCode)
    {
        if (Recipe == null || Recipe.Length == 0)
        {
            Debug.LogWarning("TraitMgr.GetRecipe() - Recipe is not valid");
            return null;
        }

        return System.Array.Find(Recipe, e => e.ClassCode == classCode);
    }


    public TraitDescription[] Descriptions { get; private set; }
    
    public void SetDescriptions(TraitDescription[] descriptions)
    {
        Descriptions = descriptions;
    }

    /// <summary>
    /// Expects SetDescriptions to have been given a non-null array, which the world loader passes
    /// from WorldData.Traits.
    /// </summary>
    public TraitDescription GetDescription(string code)
    {
        return System.Array.Find(Descriptions, e => e.Code == code);
    }
}

/// <summary>
/// Holds team bonus entries and scales them by the user's pet effect bonus on lookup.
/// </summary>
public class TeamBonusMgr
{
    public TeamBonusMgr()
    {
    }

    public TeamBonusData[] Bonuses { get; private set; }

    public void SetBonuses(TeamBonusData[] bonuses)
    {
        Bonuses = bonuses;
    }

    /// <summary>
    /// Finds the entry whose Name equals the heading; an unknown heading returns a new entry
    /// carrying only the name. The pet multiplier is clamped to at least 1.0, so pets never reduce
    /// stats. For example, Health 100 with a pet bonus of 1.15 gives 115, and a pet bonus of 0.5 is
    /// clamped to 1.0, giving 100.
    /// </summary>
    public TeamBonusData GetBonus(GWUserData userData, TeamBonus value, bool includePetBonuses = true)
    {
        TeamBonusData retVal = System.Array.Find(Bonuses, e => e.Name == value.Heading);
        if(retVal == null)
        {
            return new TeamBonusData() { Name = value.Heading };
        }
        
        float multiplier = 1.0f;
        if (includePetBonuses)
        {
            // A non-empty string filter takes precedence over the other filter value.
            if (!string.IsNullOrEmpty(value.PetBonusEffectStringFilter))
            {
                multiplier = Mathf.Max(1.0f, userData.GetPetEffectBonus(value.PetBonusEffectType, value.PetBonusEffectStringFilter));
            }
            else
            {
                multiplier = Mathf.Max(1.0f, userData.GetPetEffectBonus(value.PetBonusEffectType, value.PetBonusEffectFilter));
            }
        }

        // Builds a new TeamBonusData, so the stored entry is not scaled in place and repeated
        // calls do not compound the multiplier.
        return new TeamBonusData() { Name = retVal.Name, Masteries = retVal.Masteries, Health = Mathf.RoundToInt(retVal.Health * multiplier), Attack = Mathf.RoundToInt(retVal.Attack * multiplier), Armor = Mathf.RoundToInt(retVal.Armor * multiplier), SpellPower = Mathf.RoundToInt(retVal.SpellPower * multiplier) };
    }
}
/// <summary>
/// GetVIPData indexes the array directly, so level must lie between 0 and VIPData.Length - 1, with
/// level 0 reading the first element.
/// </summary>
public class VIPDataMgr
{
    public VIPData[] VIPData;

    public VIPDataMgr() { }

    public VIPData GetVIPData(int level)
    {
        return VIPData[level];
    }
}


/// <summary>
/// Root object deserialized from World.json; the loader copies several of its arrays into the
/// game-state managers.
/// </summary>
public class WorldData
{
    public HeroClassData[] HeroClasses;
    public GWTroopData[] Troops;
    public KingdomData[] Kingdoms;
    public CloudData[] Clouds;
    public Weapon[] Weapons;
    public QuestData[] Quests;
    public TraitDescription[] Traits;
    public ConversationCharacter[] ConversationCharacters;
    public Spell[] Spells;
    public PetData[] Pets;
    public RoomData[] Rooms;
    public EmojiPack[] EmojiSets;
    public AvatarSkin[] AvatarSkins;
    public TalentTree[] TalentTrees;

    /// <summary>
    /// Cache for GetTotalReleasedWeapons, excluded from JSON; any value of zero or below means
    /// "count again".
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public int _GetTotalReleasedWeapons = -1;

    /// <summary>
    /// The fast path assumes Troops is ordered by id starting at BASE_TROOP_ID. For example,
    /// BASE_TROOP_ID + 5 checks Troops[5], and if the id stored there differs because of a gap, a
    /// linear search is used instead. Ids below the base return null.
    /// </summary>
    public GWTroopData GetTroop(int troopId)
    {
        int index = troopId - GWTroopData.BASE_TROOP_ID;
        if (index < 0)
        {
            return null;
        }
        if (index < this.Troops.Length && this.Troops[index].Id == troopId)
        {
            return this.Troops[index];
        }
        return Array.Find<GWTroopData>(this.Troops, (GWTroopData e) => e.Id == troopId);
    }

    public KingdomData GetKingdom(int kingdomId)
    {
        kingdomId = KingdomIds.GetKingdomId(kingdomId); //Get kingdom Id back to the form 3001 or 3002 so array works correctly. 
        // After normalisation, the same direct-index-then-search pattern as GetTroop is used,
        // relative to BaseKingdomId.
        int index = kingdomId - KingdomIds.BaseKingdomId;
        if (index < 0)
        {
            return null;
        }
        if (index < this.Kingdoms.Length && this.Kingdoms[index].Id == kingdomId)
        {
            return this.Kingdoms[index];
        }
        return Array.Find<KingdomData>(this.Kingdoms, (KingdomData e) => e.Id == kingdomId);
    }

    /// <summary>
    /// Exact, case-sensitive match on ReferenceName; returns the first match or null.
    /// </summary>
    public KingdomData GetKingdom(string kingdomName)
    {
        return Array.Find<KingdomData>(this.Kingdoms, (KingdomData e) => e.ReferenceName == kingdomName);
    }

    /// <summary>
    /// Same direct-index-then-search pattern as GetTroop, relative to BASE_SPELL_ID.
    /// </summary>
    public Spell GetSpell(int spellId)
    {
        int index = spellId - Spell.BASE_SPELL_ID;
        if (index < 0)
        {
            return null;
        }
        if (index < this.Spells.Length && this.Spells[index].Id == spellId)
        {
            return this.Spells[index];
        }
        return Array.Find<Spell>(this.Spells, (Spell e) => e.Id == spellId);
    }

    /// <summary>
    /// The first pass marks a weapon released when it is a class weapon with the class mastery
    /// requirement and belongs to a released class, when its requirement is below the unreleased
    /// threshold, or when it has the soulforge requirement. The second pass can only force listed
    /// weapons to unreleased and never sets a weapon to released.
    /// </summary>
    public void UpdateWeaponReleaseDates()
    {
        Weapon currentWeapon;
        for(int i = 0; i < Weapons.Length; i++)
        {
            currentWeapon = Weapons[i];
            if (currentWeapon != null)
            {
                // IsClassWeapon is called with its default argument, so weapons of unreleased
                // classes fail this test.
                currentWeapon.IsReleased = (currentWeapon.MasteryRequirement == Weapon.CLASS_WEAPON_MASTERY_REQUIREMENT && GWGameState.Inst.WorldData.IsClassWeapon(currentWeapon.Id)) || currentWeapon.MasteryRequirement < Weapon.UNRELEASED_MASTERY_REQUIREMENT || currentWeapon.MasteryRequirement == Weapon.SOULFORGE_MASTERY_REQUIREMENT;
            }
        }

        // Handle exceptions to the above rule
        GWEconomyModel.WeaponReleaseDate[] weaponReleaseDates = GWGameState.Inst.EconomyModel.WeaponReleaseDates;
        // Without an economy release list, the first-pass result stands.
        if (weaponReleaseDates == null)
        {
            return;
        }
        for (int j = 0; j < weaponReleaseDates.Length; j++)
        {
            GWEconomyModel.WeaponReleaseDate item = weaponReleaseDates[j];
            if (!item.IsReleased)
            {
                currentWeapon = GetWeapon(item.WeaponId);
                if(currentWeapon != null)
                {
                    currentWeapon.IsReleased = false;
                }
            }
        }
    }

    /// <summary>
    /// Counts non-null weapons whose IsReleased is set and caches the count. A count of zero is
    /// recomputed on every read. UpdateWeaponReleaseDates does not clear this cache, so a read
    /// before it runs fixes the count from the flags as they stood at that time.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public int GetTotalReleasedWeapons
    {
        get
        {
            if(_GetTotalReleasedWeapons <= 0)
            {
                Weapon[] weaponData = Weapons;
                int weaponCount = 0;
                if (weaponData != null)
                {
                    for (int i = 0; i < weaponData.Length; ++i)
                    {
                        if (weaponData[i] == null || weaponData[i].IsReleased == false)
                        {
                            continue;
                        }
                        ++weaponCount;
                    }
                }
                _GetTotalReleasedWeapons = weaponCount;
            }
            return _GetTotalReleasedWeapons;
        }
        
    }

    /// <summary>
    /// Same direct-index-then-search pattern as GetTroop, relative to BASE_WEAPON_ID; ids below the
    /// base, including -1, return null.
    /// </summary>
    public Weapon GetWeapon(int weaponId)
    {
        int index = weaponId - Weapon.BASE_WEAPON_ID;
        if (index < 0)
        {
            return null;
        }
        if (index < this.Weapons.Length && this.Weapons[index].Id == weaponId)
        {
            return this.Weapons[index];
        }
        return Array.Find<Weapon>(this.Weapons, (Weapon e) => e.Id == weaponId);
    }

    public ConversationCharacter GetConversationCharacter(int characterId)
    {
        return Array.Find<ConversationCharacter>(this.ConversationCharacters, (ConversationCharacter e) => e.Id == characterId);
    }

    /// <summary>
    /// Searches the game-state world data's skins rather than this instance's.
    /// </summary>
    public AvatarSkin GetAvatarSkin(int skinID)
    {
        return Array.Find<AvatarSkin>(GWGameState.Inst.WorldData.AvatarSkins, (AvatarSkin e) => e.Id == skinID);
    }

    /// <summary>
    /// Keeps the quests of the given kingdom for which the economy model's IsClassReleased accepts
    /// the quest Id, sorted by ascending Priority. List.Sort is not stable, so quests with equal
    /// priority have no guaranteed order.
    /// </summary>
    public List<QuestData> GetKingdomQuestData(int kingdomId)
    {
        GWEconomyModel economyModel = GWGameState.Inst.EconomyModel;

        List<QuestData> retVal = new List<QuestData>();
        foreach(var questEntry in Quests)
        {
            if(questEntry.KingdomId == kingdomId && economyModel.IsClassReleased(questEntry.Id))
            {
                retVal.Add(questEntry);
            }
        }

        retVal.Sort(delegate(QuestData a, QuestData b)
        {
            return a.Priority.CompareTo(b.Priority);
        });

        return retVal;
    }

    /// <summary>
    /// The arena kingdom counts only while the Arena_Mode feature is on; the other listed kingdoms
    /// always count.
    /// </summary>
    public bool HasMiniGame(int kingdomId)
    {
        //if arena kingdom
        if (kingdomId == (int)eKingdoms.crescent01 && GWGameState.Inst.Features.Arena_Mode == true)
        {
            return true;
        }

        //if manafall kingdom
        if (kingdomId == (int)eKingdoms.amore06)
        {
            return true;
        }

        //if lightning storm kingdom
        if (kingdomId == (int)eKingdoms.kingdom04)
        {
            return true;
        }

        //if vine kingdom
        if (kingdomId == (int)eKingdoms.shemuyin01)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// First class whose Code equals className exactly, including case; null when there is no match
    /// or no class array. Reads from the game-state world data.
    /// </summary>
    public HeroClassData GetHeroClass(string className)
    {
        HeroClassData[] heroClasses = GWGameState.Inst.WorldData.HeroClasses;
        if (heroClasses == null)
        {
            return null;
        }
        for (int i = 0; i < heroClasses.Length; ++i)
        {
            if (heroClasses[i].Code == className)
            {
                return heroClasses[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Same search as the string overload, matching on Id.
    /// </summary>
    public HeroClassData GetHeroClass(int classId)
    {
        HeroClassData[] heroClasses = GWGameState.Inst.WorldData.HeroClasses;
        if (heroClasses == null)
        {
            return null;
        }
        for (int i = 0; i < heroClasses.Length; ++i)
        {
            if (heroClasses[i].Id == classId)
            {
                return heroClasses[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first class whose KingdomId matches, so only one class per kingdom can be found.
    /// </summary>
    public HeroClassData GetHeroClassForKingdom(int kingdomId)
    {
        HeroClassData[] heroClasses = GWGameState.Inst.WorldData.HeroClasses;
        if (heroClasses == null)
        {
            return null;
        }
        for (int i = 0; i < heroClasses.Length; ++i)
        {
            if (heroClasses[i].KingdomId == kingdomId)
            {
                return heroClasses[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Convenience overload that discards the localized class name.
    /// </summary>
    public bool IsClassWeapon(int weaponId, bool includeUnreleasedClasses = false)
    {
        string localizedClassName;
        return IsClassWeapon(weaponId, includeUnreleasedClasses, out localizedClassName);
    }

    /// <summary>
    /// Skips unreleased classes unless includeUnreleasedClasses is set, and returns at the first
    /// class whose ClassWeaponId matches, along with that class's localized name. The name stays
    /// empty when the result is false. HeroClasses must be non-null here.
    /// </summary>
    public bool IsClassWeapon(int weaponId, bool includeUnreleasedClasses, out string localizedClassName)
    {
        localizedClassName = string.Empty;
        foreach (HeroClassData heroClass in GWGameState.Inst.WorldData.HeroClasses)
        {
            if (includeUnreleasedClasses || GWGameState.Inst.EconomyModel.IsClassReleased(heroClass.Code))
            {
                if(heroClass.ClassWeaponId == weaponId)
                {
                    localizedClassName = LocalizationMgr.GetText(heroClass.Name);
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Get increases stat points from leveling a hero up
    /// </summary>
    public TroopStatBonuses GetHeroLevelUpIncreases(string sClassCode, int nCurrentLevel, int nNewLevel)
    {
        // Sums the per-level entries from nCurrentLevel up to, but not including, nNewLevel. For
        // example, levels 3 to 5 add entries 3 and 4, and nNewLevel at or below nCurrentLevel adds
        // nothing. An unknown class yields all zeros.
        TroopStatBonuses increaseValues = new TroopStatBonuses();
        HeroClassData classData = GWGameState.Inst.WorldData.GetHeroClass(sClassCode);

        if(classData == null)
        {
            return increaseValues;
        }

        // add all individual gains from the current to new level
        for (int nLevel = nCurrentLevel; nLevel < nNewLevel; ++nLevel)
        {
            increaseValues.Armor += classData.ArmorIncrease[nLevel];
            increaseValues.Attack += classData.AttackIncrease[nLevel];
            increaseValues.Health += classData.HealthIncrease[nLevel];
        }

        return increaseValues;
    }
    
    /// <summary>
    /// Candidates are troops that are released, visible, not notId and of the given type. When
    /// there are none, including when the game state or world data is missing, the method returns
    /// 0.
    /// </summary>
    static public int GetRandomTroopIdFromType(string type, int notId)
    {
        List<int> usableIds = new List<int>();
        GWTroopData[] troops = GWGameState.Inst != null && GWGameState.Inst.WorldData != null ? GWGameState.Inst.WorldData.Troops : new GWTroopData[0];
        for (int i = 0; i < troops.Length; ++i)
        {
            if (!troops[i].IsReleased || (troops[i].Id == notId) || troops[i].Invisible)
            {
                continue;
            }

            // Check if troop type (string - e.g. 'Dragon') matches type troop belongs to
            if (troops[i].IsTroopType(type))
            {
                usableIds.Add(troops[i].Id);
            }
        }

        if (usableIds.Count <= 0)
        {
            usableIds.Add(0);
        }

        // Random.value can return exactly 1.0, so the index is clamped. For example, with 4
        // candidates a value of 1.0 gives floor 4, which becomes 3.
        int index = Mathf.Min(Mathf.FloorToInt(UnityEngine.Random.value * usableIds.Count), usableIds.Count - 1);

        return usableIds[index];
    }

    /// <summary>
    /// Candidates are the kingdom's ReleasedTroopIds other than notId; an id listed twice is added
    /// twice and is twice as likely to be picked. An unknown kingdom or missing state returns 0.
    /// </summary>
    static public int GetRandomTroopIdFromKingdom(int kingdomId, int notId)
    {
        List<int> usableIds = new List<int>();
        KingdomData kingdom = GWGameState.Inst != null && GWGameState.Inst.WorldData != null ? GWGameState.Inst.WorldData.GetKingdom(kingdomId) : null;
        int[] releasedTroopIds = kingdom != null ? kingdom.ReleasedTroopIds : new int[0];
        for (int i = 0; i < releasedTroopIds.Length; ++i)
        {
            if (releasedTroopIds[i] != notId)
            {
                usableIds.Add(releasedTroopIds[i]);
            }
        }

        if (usableIds.Count <= 0)
        {
            usableIds.Add(0);
        }

        // Random.value can return exactly 1.0, so the index is clamped to the last entry, as in
        // the type-based picker.
        int index = Mathf.Min(Mathf.FloorToInt(UnityEngine.Random.value * usableIds.Count), usableIds.Count - 1);

        return usableIds[index];
    }

    /// <summary>
    /// Returns the Image of the first trait with the given code. The code itself is returned when
    /// that trait has no image, when no trait matches, or when Traits is null.
    /// </summary>
    public string GetTraitImageFromCode(string traitCode)
    {
        if ( Traits != null )
        {
            for ( int i = 0; i < Traits.Length; ++i )
            {
                if ( Traits[i].Code == traitCode )
                {
                    if ( !string.IsNullOrEmpty(Traits[i].Image) )
                    {
                        return Traits[i].Image;
                    }
                    else
                    {
                        return traitCode;
                    }
                }
            }
        }

        return traitCode;
    }

    /// <summary>
    /// Case-insensitive invariant match that skips null trees and empty codes; TalentTrees must be
    /// non-null, and null is returned when nothing matches.
    /// </summary>
    public TalentTree GetTalentTree(string name)
    {
        foreach(TalentTree tree in TalentTrees)
        {
            if(tree != null && !string.IsNullOrEmpty(tree.Code) && tree.Code.Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return tree;
            }
        }
        return null;
    }
}

/// <summary>
/// Loader that obtains, deserializes and publishes the world data.
/// </summary>
public class GWWorldLoader : GWLoader
{
    /// <summary>
    /// Searches the loader list on every access; null when no GWWorldLoader is registered.
    /// </summary>
    public static GWWorldLoader Inst
    {
        get
        {
            return (GWLoaderMgr.Inst.Loaders.Find(el => el is GWWorldLoader) as GWWorldLoader);
        }
    }

    /// <summary>
    /// Set only after a successful deserialize and publish.
    /// </summary>
    public WorldData LoadedData = null;
    /// <summary>
    /// Holds the raw world text between fetching and deserializing; it is cleared after each
    /// attempt.
    /// </summary>
    private string worldJson = string.Empty;

    /// <summary>
    /// Returns null when no loader is registered; otherwise starts the request on the loader.
    /// </summary>
    public static Coroutine DoRequest()
    {
        GWWorldLoader gwWorldLoader = GWWorldLoader.Inst;
        if (gwWorldLoader == null)
        {
            return null;
        }
        return gwWorldLoader.StartCoroutine(gwWorldLoader.DoRequestAsync());
    }

    /// <summary>
    /// Waits out any load already running, refreshes remote assets, then starts the base Load.
    /// </summary>
    private IEnumerator DoRequestAsync()
    {
        while (this.Loading)
        {
            yield return null;
        }

        if (GWAssetManager.Inst != null)
        {
            yield return GWAssetManager.Inst.UpdateAssetsRemote();
        }
        yield return this.Load();
    }

    /// <summary>
    /// Waits for config and the initial asset bundles, reporting bundle progress meanwhile.
    /// </summary>
    protected override IEnumerator LoadAsync()
    {
        while (!GoWConfig.Ready)
        {
            yield return null;
        }

        while (!GWAssetManager.Inst.InitialAssetsLoaded)
        {
            this.LoadingProgress = GWAssetManager.Inst.GetTotalBundleProgress();
            yield return null;
        }

        // When world data already exists and no newer World.json is available, the method returns
        // without touching any manager.
        if (GWGameState.Inst.WorldData != null && !IsWorldUpdateAvailable())
        {
            yield break;
        }

        if (string.IsNullOrEmpty(worldJson))
        {
            yield return StartCoroutine(DownloadWorldAsync());
        }

        // When the download left no text, the method falls back to the data-manager entry whose
        // path ends in "/World.json", or to the built-in Debug/TestWorld resource if that entry is
        // absent.
        if (string.IsNullOrEmpty(worldJson))
        {
            GWDataManager.Entry worldEntry = GWDataManager.Inst.Entries.Find((GWDataManager.Entry el) => el.DataListing.FilePath.EndsWith("/World.json"));
            if (worldEntry == null)
            {
                Debug.LogError("World.xml not found in Data! Defaulting to Debug/TestWorld");
                worldJson = GetJsonFromResource("Debug/TestWorld");
            }
            else
            {
                yield return GWDataManager.Inst.LoadData(worldEntry);
                // The entry's text goes through CryptKeeper.GoToWork before it is deserialized.
                worldJson = CryptKeeper.GoToWork(worldEntry.Data.text);
            }
        }

        WorldData worldData = null;

        // On the threaded path, the success callback sets worldData and the failure callback logs
        // and reports. The loop yields each frame until the job finishes or the data arrives.
        if (GWGameState.Inst.Features != null && GWGameState.Inst.Features.DeserializeJSONThreaded)
        {
            ThreadedJob deserializeJob = DeserializeJSONThreadedJob.DeserializeAsset<WorldData>(worldJson, delegate (System.Object data)
            {
                worldData = data as WorldData;
            }, delegate(Exception exception, string report)
            {
                Debug.LogError("Failed to deserialize world: " + exception);
                Port.GoWUtilities.SendParseError(report, "Load World Data", worldJson.Remove(Mathf.Min(1000, worldJson.Length - 1)), exception.StackTrace);
            });

            while (!deserializeJob.IsDone && worldData == null)
            {
                yield return HelperFunctions.waitForEndOfFrame;
            }
        }
        else
        {
            // Any exception leaves worldData null, which the retry branch below handles.
            try
            {
                worldData = GWJson.DeserializeObject<WorldData>(worldJson);
            }
            catch (Exception)
            {
            }
        }
        
        // Clearing the text means a later LoadAsync fetches it again instead of reusing the old
        // text.
        worldJson = string.Empty;

        // On failure, shows a blocking error with a retry button, waits for the press, deletes the
        // cached World.json and runs LoadAsync again on GWMaster. This repeats until
        // deserialization succeeds.
        if (worldData == null)
        {
            bool hasFinished = false;
            MessageDialog.ShowError("[ERROR]", string.Format("{0}\n\n{1}: {2}", LocalizationMgr.GetText("[ASSET_CORRUPTION_ERROR]", new object[] { 768 }), LocalizationMgr.GetText("[ERROR_CODE]", new object[0]), 768), "[RETRY]", null, delegate (int results)
            {
                hasFinished = true;
            }, null, null, null);
            while (!hasFinished)
            {
                yield return null;
            }
            GWAssetManager.Inst.DeleteAsset("World.json");
            yield return GWMaster.Inst.StartCoroutine(LoadAsync());
        }
        else
        {
            // The arrays are published before any InitData call so the managers read the new
            // world.
            GWGameState.Inst.WorldData = worldData;
            GWGameState.Inst.TroopDataMgr.TroopData = worldData.Troops;
            GWGameState.Inst.CloudDataMgr.CloudData = worldData.Clouds;
            GWGameState.Inst.KingdomDataMgr.KingdomData = worldData.Kingdoms;
            GWGameState.Inst.QuestDataMgr.QuestData = worldData.Quests;
            GWGameState.Inst.TraitsMgr.SetDescriptions(worldData.Traits);            
            GWGameState.Inst.PetDataMgr.Pets = (worldData.Pets != null) ? worldData.Pets : null;
            GWGameState.Inst.RoomDataMgr.Rooms = (worldData.Rooms != null) ? worldData.Rooms : null;
            GWGameState.Inst.EmojiMgr.EmojiPacks = (worldData.EmojiSets != null) ? worldData.EmojiSets : null;
            yield return null;
            // Manager initialisation runs only when user data exists, and it runs in this order.
            // The yields spread the work across frames. Weapon release flags are recomputed after
            // the other managers, and the highest troop rarity is recorded last.
            if (GWGameState.Inst.UserData != null)
            {
                GWGameState.Inst.UserData.UpdateLinks(true);
                GWTroopDataMgr.Inst.InitData();
                yield return null;
                KingdomDataMgr.Inst.UpdateReleaseDates();
                PetDataMgr.Inst.InitData();
                yield return null;
                RoomDataMgr.Inst.InitData();
                yield return null;
                GWGameState.Inst.EmojiMgr.Init();
                GWGameState.Inst.EmojiMgr.InitData();
                SocialMgr.Inst.InitSocialData();
                yield return null;
                GWGameState.Inst.WorldData.UpdateWeaponReleaseDates();
                GWGameState.Inst.UserData.RecordHighestTroopRarity();
            }
            // Troop type usage is counted whether or not user data exists.
            GWTroopDataMgr.Inst.CountTroopTypeUsage();
            this.LoadedData = worldData;
            this.FixupData();
        }
        yield break;
    }

    /// <summary>
    /// Refreshes and loads World.json, retrying once. If worldJson is still empty afterward,
    /// LoadAsync falls back to the data manager.
    /// </summary>
    protected IEnumerator DownloadWorldAsync()
    {
        this.worldJson = string.Empty;
        yield return GWAssetManager.Inst.UpdateAsset("World.json", false, false, false, true, true, true);
        if (!GWAssetManager.Inst.Load("World.json", out this.worldJson, true))
        {
            Debug.LogError("Failed to get world D:");
            yield return GWAssetManager.Inst.UpdateAsset("World.json", false, false, false, true, true, true);
            if (!GWAssetManager.Inst.Load("World.json", out this.worldJson, true))
            {
                Debug.LogError("Failed to get World.json a second time! Something is wrong.");
            }
        }
        yield break;
    }

    private void FixupData()
    {
    }

    /// <summary>
    /// True when the asset manager reports that World.json needs downloading.
    /// </summary>
    public static bool IsWorldUpdateAvailable()
    {
        return GWAssetManager.Inst.AssetNeedsDownloading("World.json", false);
    }
}

/// <summary>
/// Loader that records a trophy index and then asks for trophy information.
/// </summary>
public class GWAwardTrophyLoader : GWLoader
{
    public static GWAwardTrophyLoader Inst {
        get
        {
            return (GWLoaderMgr.Inst.Loaders.Find(el => el is GWAwardTrophyLoader) as GWAwardTrophyLoader);
        }
    }

    public int TrophyIndex;

    /// <summary>
    /// Requires a registered loader, because Inst is used without a null check.
    /// </summary>
    public static Coroutine DoRequest(int trophyIndex)
    {
        GWAwardTrophyLoader gwAwardTrophyLoader = Inst;
        return gwAwardTrophyLoader.StartCoroutine(gwAwardTrophyLoader.DoRequestAsync(trophyIndex));
    }

    /// <summary>
    /// TrophyIndex is set before Load runs. After Load, the method waits one second and then starts
    /// the trophy info request.
    /// </summary>
    private IEnumerator DoRequestAsync(int trophyIndex)
    {
        TrophyIndex = trophyIndex;
        yield return Load();
        yield return HelperFunctions.WaitOneSecond;
        yield return GWRequestTrophyInfoLoader.DoRequest();
    }

    protected override IEnumerator LoadAsync()
    {
        yield break;
    }
}
