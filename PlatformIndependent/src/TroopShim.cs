/*
 * Gives one view of a troop built from whichever source is at hand: a troop id, static troop data,
 * owned progress, a guild member entry or a troop in a puzzle battle. Each property walks a
 * fallback chain across these sources, usually the live battle troop first, then progress, then
 * static troop data, then guild data, and finally a default. Building from a puzzle troop wraps
 * its progress with team bonuses when there are any, and weapon overrides feed mana colours and
 * spells and are pushed into hero progress.
 */
using System;
using UnityEngine;

public class TroopShim
{
    /// <summary>
    /// Leaves every source null, so IsNull is true.
    /// </summary>
    public TroopShim() { }

    int _TeamUsage;
    int _WeaponOverride;

    public TroopShim(int troopID, string classCode = "")
    {
        // An id of -1 gives the same empty shim as the parameterless constructor.
        if (troopID == -1)
            return; // no null/nil troop

        // Id 1 builds hero progress for the given class code and takes the troop data from it.
        if (troopID == 1) //HERO
        {
            Progress = new GWHeroDataProgress(false, classCode);
            Troop = Progress.TroopData;
        }
        else
        {
            Troop = GWGameState.Inst.WorldData.GetTroop(troopID);
            // An id with no troop in world data leaves both Troop and Progress null.
            Progress = Troop == null ? null : Troop.GetProgress();
        }
    }

    public TroopShim(GWTroopData troop)
    {
        Troop = troop;
        Progress = Troop.GetProgress();
    }

    public TroopShim(UserGuildResponseUsers guildTroop)
    {
        GuildTroop = guildTroop;
    }

    public TroopShim(GWTroopDataProgress progress)
    {
        Progress = progress;
        Troop = progress.TroopData;
    }

    public TroopShim(PuzzleTroop puzzleTroop)
    {
        PuzzleTroop = puzzleTroop;
        // Bonuses are read only when the puzzle troop has a player with a team; otherwise they
        // stay null and no bonus wrapper is used.
        var teamBonuses = PuzzleTroop.PuzzlePlayer != null && PuzzleTroop.PuzzlePlayer.Team != null
                ? PuzzleTroop.PuzzlePlayer.Team.GetBonuses(PuzzleTroop.PuzzlePlayer.UserData, false, PuzzleTroop.PuzzlePlayer.GetIndex())
                : null;

        // Heroes get HeroBonusProgress and other troops TroopBonusProgress, each only when at
        // least one bonus exists; Troop then comes from whichever progress was chosen.
        if (PuzzleTroop.IsHero && PuzzleTroop.TroopProgress is GWHeroDataProgress)
        {
            var heroProgress = PuzzleTroop.TroopProgress as GWHeroDataProgress;
            if (teamBonuses != null && teamBonuses.Count > 0)
            {
                Progress = new HeroBonusProgress(heroProgress, teamBonuses);
            }
            else
            {
                Progress = heroProgress;
            }

        }
        else
        {
            if (teamBonuses != null && teamBonuses.Count > 0)
            {
                Progress = new TroopBonusProgress(PuzzleTroop.TroopProgress, teamBonuses);
            }
            else
            {
                Progress = PuzzleTroop.TroopProgress;
            }
        }
        Troop = Progress.TroopData;
    }

    public GWTroopData Troop { get; private set; }
    public UserGuildResponseUsers GuildTroop { get; private set; }
    public GWTroopDataProgress Progress { get; private set; }
    public PuzzleTroop PuzzleTroop { get; private set; }

    public bool IsHero { get { return Progress == null ? false : Progress.IsHero; } }
    public bool IsNull { get { return Troop == null && GuildTroop == null && Progress == null; } }
    public bool IsPvP { get { return Progress == null ? false : Progress.IsPvP; } }
    public bool IsSummoned { get { return PuzzleTroop == null ? false : PuzzleTroop.IsSummoned; } }

    public void UpdateTroopData(GWTroopData troopData)
    {
        Troop = troopData;
        Progress = Troop.GetProgress();
    }

    public void UpdateTroopProgress(GWTroopDataProgress progress)
    {
        // Accepts only progress whose TroopData is the same object as Troop; anything else logs a
        // warning and keeps the current progress.
        if (progress != null && progress.TroopData == Troop)
        {
            Progress = progress;
        }
        else
        {
            Debug.LogWarning(string.Format("UpdateTroopProgress failed - TroopData is wrong type."));
        }
    }

    /// <summary>
    /// Falls back from static data to progress, and to -1 when neither exists.
    /// </summary>
    public int Id { get { return Troop != null ? Troop.Id : Progress != null ? Progress.GetTroopId() : -1; } }
    /// <summary>
    /// Without progress, reads as 1 and ignores writes.
    /// </summary>
    public int Limit { get { return Progress != null ? Progress.Limit : 1; } set { if (Progress != null) Progress.Limit = value; } }

    public string Description { get { return Progress != null ? Progress.Description() : Troop != null ? Troop.Description : string.Empty; } }
    public string ReferenceName { get { return Troop != null ? Troop.ReferenceName : string.Empty; } }

    public int GetRarityIndex() { return Troop != null ? Troop.GetRarityIndex() : (int)TroopRarity.Common; }

    public int CurrentRarity
    {
        get
        {
            if (Progress != null)
                return Progress.CurrentRarity;
            return GetRarityIndex();
        }
    }

    public KingdomData[] KingdomData
    {
        get
        {
            // Heroes use the player's home kingdom; other troops use their own kingdoms, then a
            // guild member's home kingdom, else null.
            if (IsHero)
                return GWGameState.Inst.KingdomDataMgr.GetKingdomDataAsArray(GWGameState.Inst.UserData.HomeKingdomId);
            return Troop != null ? Troop.GetKingdoms() : GuildTroop != null ? GWGameState.Inst.KingdomDataMgr.GetKingdomDataAsArray(GuildTroop.HomeKingdomId) : null;
        }
    }

    public int Mana { get { return PuzzleTroop != null ? PuzzleTroop.GetMana() : 0; } }
    /// <summary>
    /// Each stat prefers the live battle value, then progress, then the base value, then the guild
    /// entry, and is 0 when no source exists.
    /// </summary>
    public int Attack { get { return PuzzleTroop != null ? PuzzleTroop.GetAttack() : Progress != null ? Progress.Attack() : Troop != null ? Troop.Attack_Base : GuildTroop != null ? GuildTroop.Attack : 0; } }
    public int Armor { get { return PuzzleTroop != null ? PuzzleTroop.GetArmor() : Progress != null ? Progress.Armor() : Troop != null ? Troop.Armor_Base : GuildTroop != null ? GuildTroop.Armor : 0; } }
    public int Health { get { return PuzzleTroop != null ? PuzzleTroop.GetHealth() : Progress != null ? Progress.Health() : Troop != null ? Troop.Health_Base : GuildTroop != null ? GuildTroop.MaxHealth : 0; } }
    public int SpellPower { get { return PuzzleTroop != null ? PuzzleTroop.GetSpellPower() : Progress != null ? Progress.SpellPower() : Troop != null ? Troop.SpellPower_Base : GuildTroop != null ? GuildTroop.SpellPower : 0; } }
    
    public ManaColors ManaColors
    {
        get
        {
            Weapon weapon = null;
            // A positive weapon override that resolves wins; otherwise progress, then static troop
            // data, then any weapon, and finally an empty ManaColors.
            if (WeaponOverride > 0)
            {
                weapon = GetWeapon();
                if (weapon != null)
                {
                    return weapon.ManaColors;
                }
            }

            if (Progress != null)
                return Progress.ManaColors();

            if (Troop != null)
                return Troop.ManaColors;

            weapon = GetWeapon();
            if (weapon != null)
            {
                return weapon.ManaColors;
            }
            return new ManaColors();
        }
    }
    
    public string Name { get { return Progress != null ? Progress.Name() : Troop != null ? Troop.Name : GuildTroop != null ? GuildTroop.Name : string.Empty; } }
    /// <summary>
    /// Same order as the stats, but the default level is 1.
    /// </summary>
    public int Level { get { return PuzzleTroop != null ? PuzzleTroop.Level : Progress != null ? Progress.GetLevel() : Troop != null ? Troop.GetLevel() : GuildTroop != null ? GuildTroop.LevelNew : 1; } }

    public int TeamUsage
    {
        get { return _TeamUsage; }
        set { _TeamUsage = value; }
    }

    public bool CanBeRecruitedToCurrentTeam
    {
        get
        {
            if (Progress != null)
            {
                // True while owned copies exceed those already placed on the team: 3 owned with 2
                // used gives 1, so true.
                return Progress.Amount - TeamUsage > 0;
            }
            return false;
        }
    }

    public int Amount
    {
        get
        {
            // Arena battles, summoned troops and AI players' troops always count as one copy;
            // otherwise it is owned copies minus team usage, one for a guild entry, or 0.
            if (GWGameState.Inst.BattleMode == GWGameState.BattleModes.Arena)
                return 1;

            if (PuzzleTroop != null)
            {
                if (PuzzleTroop.IsSummoned)
                    return 1;

                if (PuzzleTroop.PuzzlePlayer != null && PuzzleTroop.PuzzlePlayer.IsAI)
                    return 1;
            }

            return Progress != null ? Progress.Amount - TeamUsage : GuildTroop != null ? 1 : 0;
        }
    }
    public bool IsOwned
    {
        get
        {
            if (Progress != null && Progress.Amount > 0)
                return true;
            return false;
        }
    }
    public string FileBase { get { return Troop != null ? Troop.FileBase : string.Empty; } }

    public int WeaponOverride
    {
        get { return _WeaponOverride; }
        set
        {
            _WeaponOverride = value;
            // Also copied into hero progress, so the hero's own weapon lookup sees the same
            // override.
            if (Progress != null && Progress.IsHero)
            {
                (Progress as GWHeroDataProgress).WeaponOverride = value;
            }
        }
    }

    public Weapon GetWeapon()
    {
        Weapon weapon = null;
        // An override of 0 or less means none; an override id with no weapon falls through to the
        // hero's weapon, and non-heroes get null.
        if (WeaponOverride > 0)
        {
            weapon = GWGameState.Inst.WorldData.GetWeapon(WeaponOverride);
            if (weapon != null)
                return weapon;
        }

        if (IsHero && Progress != null)
        {
            var progress = Progress as GWHeroDataProgress;
            return progress.GetWeapon();
        }

        return weapon;
    }

    public Spell Spell
    {
        get
        {
            Weapon weapon = null;
            // A hero's weapon supplies the spell first; the last fallback is the spell of the
            // first weapon in world data.
            if ( IsHero )
            {
                weapon = GetWeapon();
                if (weapon != null)
                {
                    return GWGameState.Inst.WorldData.GetSpell(weapon.SpellId);
                }
            }

            if (Progress != null)
                return Progress.Spell(null);

            if (Troop != null)
                return Troop.Spell;

            weapon = GetWeapon();
            if (weapon != null)
                return GWGameState.Inst.WorldData.GetSpell(weapon.SpellId);

            return GWGameState.Inst.WorldData.GetSpell(GWGameState.Inst.WorldData.Weapons[0].SpellId);
        }
    }

    public TraitRecipe Traits { get { return Progress != null ? Progress.Traits : null; } }

    public int TraitsOwned
    {
        get
        {
            // Arena mode always reports no owned traits.
            return GWGameState.Inst.IsArenaMode() ? 0 : Progress != null ? Progress.TraitsOwned : 0; 
        }
    }

    public string[] TraitNames
    {
        get
        {
            if (IsHero)
            {
                var progress = Progress as GWHeroDataProgress;
                var heroClassData = GWGameState.Inst.WorldData.GetHeroClass(progress.ClassCode);
                // Three empty names stand in when the hero's class is not in world data;
                // non-heroes read the troop's own traits.
                return (heroClassData == null) ? new string[] { string.Empty, string.Empty, string.Empty } :
                    GWGameState.Inst.WorldData.GetHeroClass(progress.ClassCode).Traits;
            }
            return Troop.Traits;
        }
    }

    public KingdomData GetKingdom(int desiredIndex = 0)
    {
        var rawKingdoms = KingdomData;
        // Null or empty kingdom lists give null; otherwise the index is clamped, so index 5 with
        // three kingdoms returns the last and a negative index returns the first.
        if (rawKingdoms == null || rawKingdoms.Length <= 0)
            return null;
        else
            return rawKingdoms[Mathf.Clamp(desiredIndex, 0, rawKingdoms.Length - 1)];
    }

    public KingdomData GetKrystaraKingdom()
    {
        // int.MaxValue clamps to the last kingdom in the list.
        return GetKingdom(int.MaxValue);
    }
}
