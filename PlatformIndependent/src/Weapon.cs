/*
 * Holds a weapon's stats, colours and ids, and derives display names and upgrade data from them
 * through the global game state. LocalizedName and GetTemperedName both look up the weapon's spell
 * through GWGameState.Inst.WorldData and fall back to Name when none is found.
 * GetForgeScrollUpgradeId builds on IsDoomedWeapon and the mana colours. WeaponProgress and
 * MaterialData are plain field holders.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using UnityEngine;

public class Weapon : ManaColorOwner
{
    public int[] Affixes;
    public int[] ArmorIncrease;
    public int[] AttackIncrease;
    public string FileBase;
    public int[] HealthIncrease;
    public int Id;
    public int KingdomId;
    public ManaColors ManaColors;
    public string Name;
    public string ReferenceName;
    public int SpellId;
    public int[] SpellPowerIncrease;
    public string Type;
    public string WeaponRarity;

    [JsonIgnore]
    public bool IsReleased = true;

    /// <summary>
    /// The initializer is what sets UNRELEASED_MASTERY_REQUIREMENT on a new weapon; the attribute
    /// alone would leave 0.
    /// </summary>
    [DefaultValue(UNRELEASED_MASTERY_REQUIREMENT)]
    public int MasteryRequirement = UNRELEASED_MASTERY_REQUIREMENT;
    private string _LocalizedName;

    public const int SPECIAL_MASTERY_REQUIREMENT = 1000;
    public const int UNRELEASED_MASTERY_REQUIREMENT = 1001;
    public const int CLASS_WEAPON_MASTERY_REQUIREMENT = 1002;
    public const int SOULFORGE_MASTERY_REQUIREMENT = 1003;

    public const int BASE_WEAPON_ID = 1000; // Used to differentiate weapon spells and spells.

    /// <summary>
    /// Caches the spell's localized name after the first successful lookup. When the spell is
    /// missing, it returns Name with an added exclamation mark and caches nothing, so the lookup
    /// repeats on each call.
    /// </summary>
    [JsonIgnore]
    public string LocalizedName
    {
        get
        {
            if (string.IsNullOrEmpty(_LocalizedName))
            {
                Spell spell = GWGameState.Inst.WorldData.GetSpell(SpellId);
                if (spell == null)
                {
                    return (Name + "!");
                }
                _LocalizedName = spell.LocalizedName;
            }
            return _LocalizedName;
        }
    }

    public bool IsDoomedWeapon()
    {
        return (GetRarityIndex() == 6);
    }

    public int GetRarityIndex()
    {
        return Hero.GetRarityIndex(WeaponRarity);
    }

    public ManaColors GetManaColors()
    {
        return ManaColors;
    }

    /// <summary>
    /// Uses the spell's Name as the text key, or the weapon Name when there is no spell. With a
    /// level above 0 outside arena mode, the key goes into the tempered template together with the
    /// level; for example, level 3 fills the template with 3 and the localized name.
    /// </summary>
    public string GetTemperedName(GWUserData userData)
    {
        int shatterlvl = userData.GetWeaponLevel(Id);
        Spell spell = GWGameState.Inst.WorldData.GetSpell(SpellId);
        string sWeaponName = Name;
        if (spell != null)
        {
            sWeaponName = spell.Name;
        }
        if (shatterlvl > 0 && !GWGameState.Inst.IsArenaMode())
        {
            return LocalizationMgr.GetText("[TEMPERED_WEAPON_NAME]", new object[]
            {
                shatterlvl,
                LocalizationMgr.GetText(sWeaponName)
            });
        }
        return LocalizationMgr.GetText(sWeaponName);
    }

    /// <summary>
    /// Returns -1 unless the weapon is doomed and has exactly one colour, in which case the
    /// colour's enum value is returned; a doomed weapon with zero or several colours also logs an
    /// error.
    /// </summary>
    public int GetForgeScrollUpgradeId()
    {
        if (!IsDoomedWeapon())
        {
            return -1;
        }

        var colorList = GetManaColors().GetGemColorList();
        if (colorList == null || colorList.Count != 1)
        {
            Debug.LogError("Doomed weapon has incorrect amount of colours!");
            return -1;
        }
        return (int)colorList[0];
    }
}

public class WeaponProgress
{
    public int Level;
    public int IngotsSpent;
    public int ScrollsSpent;
}

public class MaterialData
{
    public string FileBase;
    public string Name;
    public ManaColors ManaColors;
    public string MaterialRarity;
    public int Id;
    public string Description;
}
