/*
 * Holds one room's database record, read through Newtonsoft.Json with the JsonIgnore members kept
 * out, and turns it into display text. The rarity index, the rarity key and the ally and enemy
 * spell lists are computed on first read and then cached. The spell lists resolve affix ids
 * through the world data. The text builders join localized trait, spell and stat names for each
 * side, then merge the sides or groups. A separator goes only between two non-empty parts.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

public class RoomData
{
    /// <summary>
    /// This is the lowest room id, and RoomDataMgr subtracts it from an id to get the array index
    /// it tries first.
    /// </summary>
    public const int START_ROOM_ID_INDEX = 16000;

    [JsonIgnore]
    public string LocalizedName
    {
        get;
        private set;
    }

    /// <summary>
    /// These ids are resolved to spells by AllySpellAffixes, and ids the world data does not know
    /// are dropped.
    /// </summary>
    public int[] AllyAffixes;
    /// <summary>
    /// AllySkillBonus and EnemySkillStats are indexed by GuildWarsSentinelDisplay.SentinelType, and
    /// only positive entries appear in the stat text.
    /// </summary>
    public int[] AllySkillBonus;
    public string[] AllyTraits;
    public float ChestUpgradeChance;
    public string EffectDescription;
    public int[] EnemyAffixes;
    public int[] EnemySkillStats;
    public string[] EnemyTraits;
    public string FileBase;
    public int Id;
    public string Name;
    public string Rarity;
    public string ReferenceName;
    public SimpleReward[] Treasure;
    public float TreasureMultiplierIncrease;
    public int[] TroopIds;

    #region Non-DB instance variables

    /// <summary>
    /// Release date for previewing locked rooms
    /// </summary>
    [JsonIgnore]
    public string ReleaseDate;

    /// <summary>
    /// Release gate for this Room
    /// </summary>
    [JsonIgnore]
    public bool IsReleased = true;

    /// <summary>
    /// Looks up the local user's progress on every read, so GWGameState.Inst and its UserData must
    /// be set.
    /// </summary>
    [JsonIgnore]
    public RoomDataProgress LocalUserProgress
    {
        get
        {
            return GWGameState.Inst.UserData.GetRoomProgress(Id);
        }
    }

    #endregion  Non-DB instance variables

    [JsonIgnore]
    public string RoomRarityName
    {
        get
        {
            // The key is cached on first read and carries the rarity index; for example, index 2
            // gives "[ROOM_RARITY_2]".
            if (string.IsNullOrEmpty(_roomRarityName))
            {
                _roomRarityName = string.Format("[ROOM_RARITY_{0}]", RarityIndex);
            }

            return _roomRarityName;
        }
    }
    [JsonIgnore] private string _roomRarityName = string.Empty;

    [JsonIgnore]
    public int RarityIndex
    {
        get
        {
            // -1 marks the index as not yet computed. If GetRarityIndex returns a negative value,
            // the lookup runs again on every read.
            if (_RarityIndex < 0)
            {
                _RarityIndex = Hero.GetRarityIndex(Rarity);
            }
            return _RarityIndex;
        }
    }

    [JsonIgnore] private int _RarityIndex = -1;

    [JsonIgnore]
    public Spell[] AllySpellAffixes
    {
        get
        {
            // The array is built once, so later changes to AllyAffixes are not seen by this getter
            // after the cache is filled.
            if (_allySpellAffixes == null)
            {
                _allySpellAffixes = GetSpellsFromIntArray(AllyAffixes);
            }
            return _allySpellAffixes;
        }
    }
    [JsonIgnore]
    protected Spell[] _allySpellAffixes;

    [JsonIgnore]
    public Spell[] EnemySpellAffixes
    {
        get
        {
            if (_enemySpellAffixes == null)
            {
                _enemySpellAffixes = GetSpellsFromIntArray(EnemyAffixes);
            }
            return _enemySpellAffixes;
        }
    }
    [JsonIgnore]
    protected Spell[] _enemySpellAffixes;

    /// <summary>
    /// Maps ids to spells in their original order and skips unknown ids. A null array gives an
    /// empty array, so the callers' caches never stay null.
    /// </summary>
    protected Spell[] GetSpellsFromIntArray(int[] spellIds)
    {
        if (spellIds == null)
        {
            return new Spell[0];
        }

        List<Spell> allSpells = new List<Spell> (spellIds.Length);
        for (int i = 0; i < spellIds.Length; i++)
        {
            Spell s = GWGameState.Inst.WorldData.GetSpell(spellIds[i]);
            if (s == null)
            {
                continue;
            }
            allSpells.Add(s);
        }

        return allSpells.ToArray();
    }

    /// <summary>
    /// LocalizedName stays null until this runs, and RoomDataMgr.InitData calls it for each room.
    /// </summary>
    public void UpdateLocalizedName()
    {
        LocalizedName = LocalizationMgr.GetTextNonParams(Name);
    }
    public TroopRarity GetCardRarity()
    {
        // A negative index from an unknown rarity is clamped to the enum's zero value. Anything
        // above Legendary is clamped to Legendary.
        int rarityIndex = Mathf.Clamp(RarityIndex, 0, (int)TroopRarity.Legendary);
        return (TroopRarity)rarityIndex;
    }

    public string GetAllTraitEffectNames(string separator = "\n")
    {
        string allAlly = GetAllyTraitEffectNames(separator);
        string allEnemy = GetEnemyTraitEffectNames(separator);
        // The separator is added only when both halves are non-empty, so an empty side leaves no
        // stray separator. For example, ally "A" with enemy "" gives "A", while ally "A" with
        // enemy "B" gives A, separator, B.
        if (!string.IsNullOrEmpty(allAlly) && !string.IsNullOrEmpty(allEnemy))
        {
            allAlly += separator;
        }
        allAlly += allEnemy;
        return allAlly;
    }

    public string GetAllSpellEffectNames(string separator = "\n")
    {
        string allAlly = GetAllySpellEffectNames(separator);
        string allEnemy = GetEnemySpellEffectNames(separator);
        if (!string.IsNullOrEmpty(allAlly) && !string.IsNullOrEmpty(allEnemy))
        {
            allAlly += separator;
        }
        allAlly += allEnemy;
        return allAlly;
    }

    public string GetAllyTraitEffectNames(string separator = "\n")
    {
        return GetTraitEffectNames(AllyTraits, separator);
    }

    public string GetEnemyTraitEffectNames(string separator = "\n")
    {
        return GetTraitEffectNames(EnemyTraits, separator);
    }

    public static string GetTraitEffectNames(string[] traits, string separator = "\n")
    {
        if (traits == null)
        {
            return string.Empty;
        }

        string allText = string.Empty;
        for (int i = 0; i < traits.Length; i++)
        {
            // Every trait except the first is preceded by the separator. Each trait is upper-cased
            // into a key, so "haste" becomes "[TRAIT_HASTE]".
            string extraSpacer = (i > 0) ? separator : string.Empty;
            string traitEffectText = extraSpacer + LocalizationMgr.GetText(string.Format("[TRAIT_{0}]", traits[i].ToUpperInvariant()));
            allText += traitEffectText;
        }

        return allText;
    }

    /// <summary>
    /// This always joins with a newline, trait text first and spell text after, whatever separators
    /// other methods use.
    /// </summary>
    public string GetAllyTraitWindowEffectNames()
    {
        string allyEffectText = GetAllyTraitEffectNames();
        string allySpellText = GetAllySpellEffectNames();
        if (!string.IsNullOrEmpty(allyEffectText) && !string.IsNullOrEmpty(allySpellText))
        {
            allyEffectText += "\n";
        }

        string allyBuffText = allyEffectText + allySpellText;
        return allyBuffText;
    }

    public string GetEnemyTraitWindowEffectNames()
    {
        string enemyEffectText = GetEnemyTraitEffectNames();
        string enemySpellText = GetEnemySpellEffectNames();
        if (!string.IsNullOrEmpty(enemyEffectText) && !string.IsNullOrEmpty(enemySpellText))
        {
            enemyEffectText += "\n";
        }

        string enemyBuffText = enemyEffectText + enemySpellText;
        return enemyBuffText;
    }

    public string GetAllySpellEffectNames(string separator = "\n")
    {
        return GetSpellEffectNames(AllySpellAffixes, separator);
    }

    public string GetEnemySpellEffectNames(string separator = "\n")
    {
        return GetSpellEffectNames(EnemySpellAffixes, separator);
    }

    public static string GetSpellEffectNames(Spell[] spells, string separator = "\n")
    {
        if (spells == null)
        {
            return string.Empty;
        }

        // The code tracks addedFirst instead of testing i > 0 because null spells are skipped. A
        // skipped first entry must not leave a leading separator.
        bool addedFirst = false;
        string allText = string.Empty;
        for (int i = 0; i < spells.Length; i++)
        {
            Spell spell = spells[i];
            if (spell == null)
            {
                continue;
            }

            string extraSpacer = (addedFirst) ? separator: string.Empty;
            addedFirst = true;

            // The spell's Name itself is passed to the localizer as the key.
            string spellEffectText = extraSpacer +  LocalizationMgr.GetText (spell.Name);
            allText += spellEffectText;
        }

        return allText;

    }

    public string GetAllStatEffectNames(string separator = "\n")
    {
        string allAlly = GetAllyStatEffectNames(separator);
        string allEnemy = GetEnemyStatEffectNames(separator);
        if (!string.IsNullOrEmpty(allAlly) && !string.IsNullOrEmpty(allEnemy))
        {
            allAlly += separator;
        }
        allAlly += allEnemy;
        return allAlly;
    }

    public string GetAllyStatEffectNames(string separator = "\n")
    {
        return GetStatEffectNames(AllySkillBonus, separator);
    }

    public string GetEnemyStatEffectNames(string separator = "\n")
    {
        return GetStatEffectNames(EnemySkillStats, separator);
    }

    public static string GetStatEffectNames(int[] statArray, string separator = "\n")
    {
        if (statArray == null)
        {
            return string.Empty;
        }

        bool addedFirst = false;
        string allText = string.Empty;
        for (int i = 0; i < statArray.Length; i++)
        {
            // Zero or negative values are skipped, and the array position picks the sentinel type
            // whose name builds the key.
            if (statArray[i] <= 0)
            {
                continue;
            }

            string extraSpacer = (addedFirst) ? separator : string.Empty;
            addedFirst = true;
            // For example, a value of 5 at some index gives the key [PLUS_N_ plus that type's name
            // in upper case], and the value 5 is passed as the text's parameter.
            string traitEffectText = extraSpacer + LocalizationMgr.GetText(string.Format("[PLUS_N_{0}]", ((GuildWarsSentinelDisplay.SentinelType)i).SafeToString().ToUpperInvariant()), statArray[i]);
            allText += traitEffectText;
        }

        return allText;
    }

    /// <summary>
    /// The order is spells, then traits, then stats, with ally before enemy inside each group.
    /// Separators appear only between non-empty groups.
    /// </summary>
    public string GetSpellAndTraitNames(string separator = "\n")
    {
        string allSpellText = GetAllSpellEffectNames(separator);
        string allTraitsText = GetAllTraitEffectNames(separator);
        if (!string.IsNullOrEmpty(allSpellText) && !string.IsNullOrEmpty(allTraitsText))
        {
            allSpellText += separator;
        }
        allSpellText += allTraitsText;

        string statText = GetAllStatEffectNames(separator);
        if (!string.IsNullOrEmpty(allSpellText) && !string.IsNullOrEmpty(statText))
        {
            allSpellText += separator;
        }
        allSpellText += statText;

        return allSpellText;
    }
}
