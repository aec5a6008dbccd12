/*
 * Tracks a user's holdings of one room: amount, level, XP and ascension, linked to the RoomData
 * that supplies treasure, chest and effect values. Constructors either copy another progress or
 * take or look up a RoomData and set the level. The parameterless constructor leaves every field
 * at its default. Most getters pass through to RoomData and return 0 or null when none is linked.
 * Levelling and ascending start coroutines on GWGameState.Inst.
 */
using UnityEngine;
using System.Collections;

public class RoomDataProgress {

    public RoomData RoomData
    {
        get;
        set;
    }

    public RoomDataProgress(RoomDataProgress petDataProgress)
    {
        CloneRoomDataProgress(petDataProgress);
    }

    public RoomDataProgress(int roomId, int level = 1)
    {
        // An unknown id gives null, and Init then leaves every field at its default.
        RoomData rd = RoomDataMgr.Inst.GetRoomData(roomId);
        Init(rd, level);
    }

    public RoomDataProgress(RoomData roomData, int level = 1)
    {
        Init (roomData, level);
    }

    public RoomDataProgress()
    {
    }

    public int RoomId;
    public string CustomName;
    public int Amount;
    public int Level;
    public int XP;
    public int AscensionLevel;

    public void Init(RoomData roomData, int level)
    {
        if (roomData == null)
        {
            // The object is left untouched, so RoomId stays 0 and RoomData stays null.
            return;
        }

        this.RoomData = roomData;
        this.RoomId = roomData.Id;
        this.Level = level;
    }

    public void CloneRoomDataProgress(RoomDataProgress otherProgress)
    {
        if (otherProgress == null)
        {
            return;
        }

        this.RoomId = otherProgress.RoomId;
        // Only the RoomData reference is copied, so both progress objects share the same RoomData.
        this.RoomData = otherProgress.RoomData;
        this.Amount = otherProgress.Amount;
        this.Level = otherProgress.Level;
        this.XP = otherProgress.XP;
        this.AscensionLevel = otherProgress.AscensionLevel;
        this.CustomName = otherProgress.CustomName;
    }

    public string GetRoomName()
    {
        if (string.IsNullOrEmpty(this.CustomName))
        {
            // RoomData must be linked whenever CustomName is empty, because this branch reads from
            // it directly.
            return this.RoomData.LocalizedName;
        }
        else
        {
            return this.CustomName;
        }
    }

    public float GetTreasureIncrease()
    {
        if (RoomData == null)
        {
            return 0.0f;
        }
        return RoomData.TreasureMultiplierIncrease;

    }

    public float GetChestUpgradeChance()
    {
        if (RoomData == null)
        {
            return 0.0f;
        }
        return RoomData.ChestUpgradeChance;
    }

    public Spell[] GetAllySpellAffixes()
    {
        if (this.RoomData == null)
        {
            return null;
        }
        return this.RoomData.AllySpellAffixes;
    }

    public Spell[] GetEnemySpellAffixes()
    {
        if (this.RoomData == null)
        {
            return null;
        }
        return this.RoomData.EnemySpellAffixes;
    }

    public string[] GetAllyTraits()
    {
        if (this.RoomData == null)
        {
            return null;
        }
        return this.RoomData.AllyTraits;
    }

    public string[] GetEnemyTraits()
    {
        if (this.RoomData == null)
        {
            return null;
        }
        return this.RoomData.EnemyTraits;
    }

    /// <summary>
    /// With no RoomData all three parts are null and count as empty. Appending a null string adds
    /// nothing, so the result is an empty string.
    /// </summary>
    public string GetSpellAndTraitNames(string separator = "\n")
    {
        string allSpellText = GetSpellNames(separator);
        string allTraitsText = GetTraitNames(separator);
        if (!string.IsNullOrEmpty(allSpellText) && !string.IsNullOrEmpty(allTraitsText))
        {
            allSpellText += separator;
        }
        allSpellText += allTraitsText;

        string statText = GetStatNames(separator);
        if (!string.IsNullOrEmpty(allSpellText) && !string.IsNullOrEmpty(statText))
        {
            allSpellText += separator;
        }
        allSpellText += statText;

        return allSpellText;
    }

    public string GetTraitNames(string separator = "\n")
    {
        if (this.RoomData == null)
        {
            return null;
        }

        return this.RoomData.GetAllTraitEffectNames(separator);

    }

    public string GetSpellNames(string separator = "\n")
    {
        if (this.RoomData == null)
        {
            return null;
        }

        return this.RoomData.GetAllSpellEffectNames(separator);
    }

    public string GetStatNames(string separator = "\n")
    {
        if (this.RoomData == null)
        {
            return null;
        }

        return this.RoomData.GetAllStatEffectNames(separator);
    }

    public bool OwnsRoom()
    {
        // Ownership needs both a positive level and a positive amount. Init sets Level but leaves
        // Amount at 0, so a freshly initialised room is not owned yet.
        if (Level <= 0 ||
            Amount <= 0)
        {
            return false;
        }

        return true;
    }

    public bool CanLevel()
    {
        if (!OwnsRoom())
        {
            return false;
        }

        return false;
    }

    public bool CanAscend()
    {
        return false;
    }

    public Coroutine Ascend(int sacrificeCount, OrbType orbUsed = OrbType.None)
    {
        // The coroutine runs on GWGameState.Inst because this plain class cannot start coroutines
        // itself. The returned Coroutine can be yielded on to wait for it to finish.
        return GWGameState.Inst.StartCoroutine(AscendAsync(sacrificeCount, orbUsed));
    }

    protected virtual IEnumerator AscendAsync(int sacrificeCount, OrbType orbUsed)
    {
        yield break;
    }

    public Coroutine LevelRoom(int[] foodUsed, int newPetXP, OrbType orbUsed = OrbType.None)
    {
        return GWGameState.Inst.StartCoroutine(LevelRoomAsync(foodUsed, newPetXP, orbUsed));
    }

    protected virtual IEnumerator LevelRoomAsync(int[] foodUsed, int newPetXP, OrbType orbUsed)
    {
        yield break;
    }
}
