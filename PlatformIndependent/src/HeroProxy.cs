/*
 * Presents the current hero's stats, per-color gem mastery and mana surge chance, costume details
 * and reward bonus breakdowns as plain properties for the map. Every getter reads live from
 * GWHeroDataProgress.HeroProgress or GWGameState.Inst on each access, so nothing is cached and
 * values follow the latest game state. Armor bonuses and the shop texture go through GetHeroArmor,
 * which looks up the equipped body skin. Difficulty bonuses index the economy model's difficulty
 * settings by the hero's difficulty level.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Convenience class that holds all the data the Map needs from GWGameState
/// </summary>
public class HeroProxy : MonoBehaviour
{
    /// <summary>
    /// Static progress object; every stat getter below resolves through it at call time rather than
    /// holding a reference.
    /// </summary>
    public GWHeroDataProgress Hero
    {
        get
        {
            return GWHeroDataProgress.HeroProgress;
        }
    }

    public int Health
    {
        get
        {
            return this.Hero.Health();
        }
    }

    public int Attack
    {
        get
        {
            return this.Hero.Attack();
        }
    }

    public int Armor
    {
        get
        {
            return this.Hero.Armor();
        }
    }

    public int Magic
    {
        get
        {
            return this.Hero.SpellPower();
        }
    }
    /// <summary>
    /// Mastery and surge getters each pass one GemColor, with one property per color for Blue,
    /// Green, Red, Yellow, Purple and Brown.
    /// </summary>
    public int BlueManaMastery
    {
        get
        {
            return this.Hero.GemMastery(GemColor.Blue);
        }
    }

    public int GreenManaMastery
    {
        get
        {
            return this.Hero.GemMastery(GemColor.Green);
        }
    }

    public int RedManaMastery
    {
        get
        {
            return this.Hero.GemMastery(GemColor.Red);
        }
    }

    public int YellowManaMastery
    {
        get
        {
            return this.Hero.GemMastery(GemColor.Yellow);
        }
    }

    public int PurpleManaMastery
    {
        get
        {
            return this.Hero.GemMastery(GemColor.Purple);
        }
    }

    public int BrownManaMastery
    {
        get
        {
            return this.Hero.GemMastery(GemColor.Brown);
        }
    }

    public float BlueManaSurgeChance
    {
        get
        {
            return this.Hero.ManaSurgeChance(GemColor.Blue);
        }
    }

    public float GreenManaSurgeChance
    {
        get
        {
            return this.Hero.ManaSurgeChance(GemColor.Green);
        }
    }

    public float RedManaSurgeChance
    {
        get
        {
            return this.Hero.ManaSurgeChance(GemColor.Red);
        }
    }

    public float YellowManaSurgeChance
    {
        get
        {
            return this.Hero.ManaSurgeChance(GemColor.Yellow);
        }
    }

    public float PurpleManaSurgeChance
    {
        get
        {
            return this.Hero.ManaSurgeChance(GemColor.Purple);
        }
    }

    public float BrownManaSurgeChance
    {
        get
        {
            return this.Hero.ManaSurgeChance(GemColor.Brown);
        }
    }

    /// <summary>
    /// Read from the avatar data rather than from GetHeroArmor, so it does not depend on the skin
    /// lookup finding a match.
    /// </summary>
    public string LocalizedCostumeName
    {
        get
        {
            return GWGameState.Inst.UserData.AvatarData.ArmorLocalizedName;
        }
    }

    public string HeroArmorShopTexture
    {
        get
        {
            // Strips every case-sensitive "Armor" from the equipped skin's reference name and
            // lowercases the rest, e.g. "KnightArmor" becomes "costume_knight".
            return "costume_" + this.GetHeroArmor().ReferenceName.Replace("Armor", string.Empty).ToLower();
        }
    }

    public int HeroArmorGoldBonus
    {
        get
        {
            return this.GetHeroArmor().Bonus_Gold;
        }
    }

    public int HeroArmorSoulsBonus
    {
        get
        {
            return this.GetHeroArmor().Bonus_Souls;
        }
    }

    public int HeroArmorXPBonus
    {
        get
        {
            return this.GetHeroArmor().Bonus_XP;
        }
    }

    public int HeroDifficulty
    {
        get
        {
            return this.Hero.UserData.Difficulty;
        }
    }

    /// <summary>
    /// HeroDifficulty is used directly as the index into DifficultySettings, so it has to lie
    /// within that array's bounds.
    /// </summary>
    public Difficulty CurrentDifficultyBonuses
    {
        get
        {
            return GWGameState.Inst.EconomyModel.DifficultySettings[this.HeroDifficulty];
        }
    }

    /// <summary>
    /// Scales the stored multiplier by 100 for display, e.g. a Gold value of 0.25 gives 25.
    /// </summary>
    public float HeroDifficultyGoldBonus
    {
        get
        {
            return this.CurrentDifficultyBonuses.Gold * 100f;
        }
    }

    public float HeroDifficultySoulsBonus
    {
        get
        {
            return this.CurrentDifficultyBonuses.Souls * 100f;
        }
    }

    public float HeroDifficultyXPBonus
    {
        get
        {
            return this.CurrentDifficultyBonuses.XP * 100f;
        }
    }

    public float HeroDifficultyMonsterBonus
    {
        get
        {
            return this.CurrentDifficultyBonuses.Monster * 100f;
        }
    }

    public string HeroDifficultySpriteName
    {
        get
        {
            // Produces sprite names such as "difficulty2" for a difficulty of 2.
            return "difficulty" + this.HeroDifficulty;
        }
    }

    public int HeroVIPGoldBonus
    {
        get
        {
            return this.Hero.UserData.VIPBonus.BonusGold;
        }
    }

    public int HeroVIPSoulsBonus
    {
        get
        {
            return this.Hero.UserData.VIPBonus.BonusSouls;
        }
    }

    public int HeroVIPXPBonus
    {
        get
        {
            return this.Hero.UserData.VIPBonus.BonusXP;
        }
    }

    public int HeroGuildGoldBonus
    {
        get
        {
            //No guild gold bonuses
            return 0;
        }
    }

    /// <summary>
    /// Gives 0 when the user is not in a guild or no guild data is loaded, so GetGuildSoulsBonus is
    /// only reached with non-null guild data.
    /// </summary>
    public int HeroGuildSoulsBonus
    {
        get
        {
            return !this.Hero.UserData.IsInGuild || GWGameState.Inst.GuildData == null ? 0 : GWGameState.Inst.GuildData.GetGuildSoulsBonus();
        }
    }

    public int HeroGuildXPBonus
    {
        get
        {
            return !this.Hero.UserData.IsInGuild || GWGameState.Inst.GuildData == null ? 0 : GWGameState.Inst.GuildData.GetGuildXPBonus();
        }
    }
    /// <summary>
    /// Adds the user's summed bonus percent to a base of 100, e.g. a bonus of 35 gives 135, the
    /// total multiplier as a percent.
    /// </summary>
    public int HeroTotalGoldPercent
    {
        get
        {
            return 100 + this.Hero.UserData.GetGoldBonusPercent();
        }
    }
    public int HeroTotalSoulsPercent
    {
        get
        {
            return 100 + this.Hero.UserData.GetSoulsBonusPercent();
        }
    }
    public int HeroTotalXPPercent
    {
        get
        {
            return 100 + this.Hero.UserData.GetXPBonusPercent();
        }
    }

    public int HeroVIPLevel
    {
        get
        {
            return this.Hero.UserData.VIPLevel;
        }
    }

    /// <summary>
    /// Matches the user's body skin id against the world's skin list; Array.Find returns null when
    /// no skin has that id.
    /// </summary>
    public AvatarSkin GetHeroArmor()
    {
        return Array.Find<AvatarSkin>(GWGameState.Inst.WorldData.AvatarSkins, (AvatarSkin el) => el.Id == GWGameState.Inst.UserData.Skin_Body);
    }
}
