/*
 * Decides which PvP badges each troop earns from its recorded battle stats, and turns an earned
 * badge into localized text, an icon name, a color and achievement progress. AwardBadges walks the
 * static Badges table for every bundle in the list and asks GetBadgeFulfilmentLevel about each
 * rule. It stores an AwardedBadge whenever every rule of a badge passes. Rules either compare a
 * stat with fixed thresholds through CompareTo or, for Highest and Lowest, with the same stat of
 * the other bundles that have no HeroDataProgress. The badge level is the highest level index any
 * of its rules reached, and AwardedBadge reads that index back for its name, description and icon
 * color.
 */
using PlatformIndependent;
using static PuzzleTroop;
using Achievement = GWAchievements;

using System;
using System.Collections.Generic;

using UnityEngine;

public static class PvPRankMenuBadges {
  [System.Serializable]
  public class BadgeData {
    public string Name;
    public BadgeRule[] Rules;
  }

  [System.Serializable]
  public class BadgeRule {
    public TroopStatType TroopStatName;
    /// <summary>
    /// A rule left at Count is never fulfilled, because GetBadgeFulfilmentLevel sends it to
    /// CompareTo, which returns false for Count.
    /// </summary>
    public ComparisonOp ValueComparisonOp = ComparisonOp.Count;
    /// <summary>
    /// Single threshold, used only when LevelValues is null; Highest and Lowest rules ignore it.
    /// </summary>
    public int Value;
    /// <summary>
    /// Per-level thresholds in level order; the fulfilled level is the last index whose comparison
    /// passes, e.g. GemsCreated 65 against {30,60,90} passes 30 and 60 and gives index 1.
    /// </summary>
    public int[] LevelValues;

    /// <summary>
    /// Marks the rule whose threshold goes into the description and whose levels add a numeral to
    /// the name.
    /// </summary>
    public bool UseThisValueInText;
  }

  public class AwardedBadge {
    /// <summary>
    /// Zero-based level: 0, 1 or 2 for the table here, and -1 only if a badge with an empty rule
    /// list were awarded.
    /// </summary>
    public int LevelIdx;
    public BadgeData Data;

    public bool IsLevel3Badge() {
      // Index 2 is the third level.
      return LevelIdx == 2;
    }
    public bool HasBadgeLevels() {
      if (Data == null || Data.Rules == null) {
        return false;
      }

      foreach (BadgeRule rule in Data.Rules) {
        if (rule.LevelValues != null) {
          return true;
        }
      }

      return false;
    }

    public string GetLocalizedName() {
      string levelRoman = null;

      // A numeral is added only when the level is set and some rule both has levels and is shown
      // in text, so badges such as Bastion keep the bare name.
      if (LevelIdx >= 0) {
        // Find out if this badge shows a level in its description rather than a size
        foreach (BadgeRule rule in Data.Rules) {
          if (rule.UseThisValueInText && rule.LevelValues != null) {
            // LevelIdx + 1 turns the zero-based index into the level number, so index 1 is shown
            // as level 2.
            levelRoman = HelperFunctions.ToRoman(LevelIdx + 1);
          }
        }
      }

      string localized = LocalizationMgr.GetText($"[TROOP_BADGE_{Data.Name.ToUpper()}_NAME]");
      if (levelRoman != null) {
        localized = LocalizationMgr.GetText("[TROOP_BADGE_LEVEL]", localized, levelRoman);
      }

      return localized;
    }

    public string GetLocalizedDesc() {
      int valueToShow = 0;
      bool showValue = false;

      // The value shown is the threshold the level required, not the troop's actual stat, e.g.
      // Creator at index 1 shows 60; if several rules qualify, the last one wins, and an index
      // outside LevelValues leaves no value.
      foreach (BadgeRule rule in Data.Rules) {
        if (rule.UseThisValueInText) {
          if (rule.LevelValues != null) {
            if (LevelIdx >= 0 && LevelIdx < rule.LevelValues.Length) {
              valueToShow = rule.LevelValues[LevelIdx];
              showValue = true;
            }
          } else {
            valueToShow = rule.Value;
            showValue = true;
          }
        }
      }

      if (showValue) {
        return LocalizationMgr.GetText($"[TROOP_BADGE_{Data.Name.ToUpper()}_DESC]", HelperFunctions.LocalizeInt(valueToShow));
      } else {
        // Without a value the description key is fetched with no argument.
        return LocalizationMgr.GetText($"[TROOP_BADGE_{Data.Name.ToUpper()}_DESC]");
      }
    }

    public string GetIconName() {
      return $"mvp_badge_{Data.Name.ToLower()}";
    }

    public Color GetIconColor() {
      // Index 2 maps to Mythic, 1 to Epic, and 0 or -1 to Common.
      switch (LevelIdx) {
        case 2:
          return GWTroopDataMgr.Inst.GetRarityColor(TroopRarity.Mythic);

        case 1:
          return GWTroopDataMgr.Inst.GetRarityColor(TroopRarity.Epic);

        default:
          return GWTroopDataMgr.Inst.GetRarityColor(TroopRarity.Common);
      }
    }
  }

  /// <summary>
  /// Highest and Lowest are judged against other troops in GetBadgeFulfilmentLevel, the comparison
  /// operators go through CompareTo, and Count matches nothing.
  /// </summary>
  public enum ComparisonOp {
    Highest,
    Lowest,

    Equal,

    GreaterThan,
    GreaterThanOrEqual,

    LessThan,
    LessThanOrEqual,

    Count
  }

  /// <summary>
  /// Badges are checked in this order, so each AwardedBadges list keeps it. A Highest rule alone
  /// passes for every troop when all stats tie at zero, so the paired GreaterThan 0 rule blocks
  /// that. Survivor's LessThanOrEqual thresholds descend {5,3,1}, so lower end-of-round health
  /// gives a higher level, while its other rules require health above 0 and some damage taken.
  /// </summary>
  static BadgeData[] Badges = new BadgeData[] {
    new BadgeData {
      Name = "Bastion",
      Rules = new BadgeRule[] {
        new BadgeRule { TroopStatName = TroopStatType.DamageTaken, ValueComparisonOp = ComparisonOp.Highest },
        new BadgeRule { TroopStatName = TroopStatType.DamageTaken, ValueComparisonOp = ComparisonOp.GreaterThan, Value = 0 },
      }
    },
    new BadgeData {
      Name = "Spellmaster",
      Rules = new BadgeRule[] {
        new BadgeRule { TroopStatName = TroopStatType.SpellDamageDealt, ValueComparisonOp = ComparisonOp.Highest },
        new BadgeRule { TroopStatName = TroopStatType.SpellDamageDealt, ValueComparisonOp = ComparisonOp.GreaterThan, Value = 0 },
      }
    },
    new BadgeData {
      Name = "Skullmaster",
      Rules = new BadgeRule[] {
        new BadgeRule { TroopStatName = TroopStatType.SkullDamageDealt, ValueComparisonOp = ComparisonOp.Highest },
        new BadgeRule { TroopStatName = TroopStatType.SkullDamageDealt, ValueComparisonOp = ComparisonOp.GreaterThan, Value = 0 },
      }
    },
    new BadgeData {
      Name = "Creator",
      Rules = new BadgeRule[] {
        new BadgeRule { TroopStatName = TroopStatType.GemsCreated, ValueComparisonOp = ComparisonOp.GreaterThanOrEqual, LevelValues=new int[]{30,60,90}, UseThisValueInText = true }
      }
    },
    new BadgeData {
      Name = "Assassin",
      Rules = new BadgeRule[] {
        new BadgeRule { TroopStatName = TroopStatType.EnemiesDealtLethalDamage, ValueComparisonOp = ComparisonOp.GreaterThanOrEqual, LevelValues=new int[]{1,2,4}, UseThisValueInText = true }
      }
    },
    new BadgeData {
      Name = "Summoner",
      Rules = new BadgeRule[] {
        new BadgeRule { TroopStatName = TroopStatType.AlliesSummoned, ValueComparisonOp = ComparisonOp.GreaterThanOrEqual, LevelValues=new int[]{2,4,6}, UseThisValueInText = true }
      }
    },
    new BadgeData {
      Name = "ChangerOfWays",
      Rules = new BadgeRule[] {
        new BadgeRule { TroopStatName = TroopStatType.EnemiesTransformed, ValueComparisonOp = ComparisonOp.GreaterThanOrEqual, LevelValues=new int[]{3,4,5}, UseThisValueInText = true }
      }
    },
    new BadgeData {
      Name = "Murderer",
      Rules = new BadgeRule[] {
        new BadgeRule { TroopStatName = TroopStatType.EnemiesKilled, ValueComparisonOp = ComparisonOp.GreaterThanOrEqual, LevelValues=new int[]{4,5,6}, UseThisValueInText = true }
      }
    },
    new BadgeData {
      Name = "Survivor",
      Rules = new BadgeRule[] {
        new BadgeRule { TroopStatName = TroopStatType.EndOfRoundHealth, ValueComparisonOp = ComparisonOp.LessThanOrEqual, LevelValues=new int[]{5,3,1}, UseThisValueInText = true },
        new BadgeRule { TroopStatName = TroopStatType.EndOfRoundHealth, ValueComparisonOp = ComparisonOp.GreaterThan, Value = 0 },
        new BadgeRule { TroopStatName = TroopStatType.DamageTaken, ValueComparisonOp = ComparisonOp.GreaterThan, Value = 0 },
      }
    },
    new BadgeData {
      Name = "Archmage",
      Rules = new BadgeRule[] {
        new BadgeRule { TroopStatName = TroopStatType.SpellsCast, ValueComparisonOp = ComparisonOp.GreaterThanOrEqual, LevelValues=new int[]{4,6,8}, UseThisValueInText = true }
      }
    },
    new BadgeData {
      Name = "Charmer",
      Rules = new BadgeRule[] {
        new BadgeRule { TroopStatName = TroopStatType.SpellCharmCast, ValueComparisonOp = ComparisonOp.GreaterThanOrEqual, LevelValues=new int[]{3,4,6}, UseThisValueInText = true }
      }
    },
    new BadgeData {
      Name = "Transformer",
      Rules = new BadgeRule[] {
        new BadgeRule { TroopStatName = TroopStatType.GemsTransformed, ValueComparisonOp = ComparisonOp.GreaterThanOrEqual, LevelValues=new int[]{25,50,75}, UseThisValueInText = true }
      }
    },
    new BadgeData {
      Name = "Boom",
      Rules = new BadgeRule[] {
        new BadgeRule { TroopStatName = TroopStatType.GemsExploded, ValueComparisonOp = ComparisonOp.GreaterThanOrEqual, LevelValues=new int[]{40,70,100}, UseThisValueInText = true }
      }
    },
    new BadgeData {
      Name = "Lucky",
      Rules = new BadgeRule[] {
        new BadgeRule { TroopStatName = TroopStatType.SurvivalsStatEffectDeathmark, ValueComparisonOp = ComparisonOp.GreaterThanOrEqual,LevelValues=new int[]{1,2,3}, UseThisValueInText = true },
      }
    },
    new BadgeData {
      Name = "Armorer",
      Rules = new BadgeRule[] {
        new BadgeRule { TroopStatName = TroopStatType.AlliesStatArmorAdded, ValueComparisonOp = ComparisonOp.GreaterThanOrEqual,LevelValues=new int[]{80,140,200}, UseThisValueInText = true },
      }
    },
    new BadgeData {
      Name = "Healer",
      Rules = new BadgeRule[] {
        new BadgeRule { TroopStatName = TroopStatType.AlliesStatLifeAdded, ValueComparisonOp = ComparisonOp.GreaterThanOrEqual,LevelValues=new int[]{80,140,200}, UseThisValueInText = true },
      }
    },
    new BadgeData {
      Name = "Hungry",
      Rules = new BadgeRule[] {
        new BadgeRule { TroopStatName = TroopStatType.EnemiesDevoured, ValueComparisonOp = ComparisonOp.GreaterThanOrEqual,LevelValues=new int[]{2,3,4}, UseThisValueInText = true },
      }
    },
    new BadgeData {
      Name = "Inciteful",
      Rules = new BadgeRule[] {
        new BadgeRule { TroopStatName = TroopStatType.AlliesStatAttackAdded, ValueComparisonOp = ComparisonOp.GreaterThanOrEqual,LevelValues=new int[]{40,90,140}, UseThisValueInText = true },
      }
    },
    new BadgeData {
      Name = "Ethereal",
      Rules = new BadgeRule[] {
        new BadgeRule { TroopStatName = TroopStatType.AlliesStatMagicAdded, ValueComparisonOp = ComparisonOp.GreaterThanOrEqual,LevelValues=new int[]{20,60,100}, UseThisValueInText = true },
      }
    },
    new BadgeData {
      Name = "Destroyer",
      Rules = new BadgeRule[] {
        new BadgeRule { TroopStatName = TroopStatType.GemsDestroyed, ValueComparisonOp = ComparisonOp.GreaterThanOrEqual,LevelValues=new int[]{25,80,150}, UseThisValueInText = true },
      }
    },
  };

  /// <summary>
  /// Each bundle is compared against the whole list, itself included; its own equal value never
  /// fails a Highest or Lowest check.
  /// </summary>
  public static void AwardBadges(List<TroopStatDataBundle> troopStatList) {
    foreach (TroopStatDataBundle stats in troopStatList) {
      AwardBadges(stats, troopStatList);
    }
  }

  static void AwardBadges(TroopStatDataBundle troopStats, List<TroopStatDataBundle> allOtherTroopStats) {
    // The list is replaced rather than appended to, so a second call recomputes the badges from
    // scratch.
    troopStats.AwardedBadges = new List<AwardedBadge>();

    if (troopStats == null || troopStats.TroopData == null) {
      return;
    }

    foreach (BadgeData badge in Badges) {
      if (badge == null || badge.Rules == null) {
        Debug.LogWarning("Badge " + (badge != null ? badge.Name : "<null>") + " doesn't have any data or rules. Ignoring");
        continue;
      }

      // awarded starts true and any rule returning -1 clears it; the loop does not stop there, so
      // later rules still run.
      bool awarded = true;
      int awardedLevelIdx = -1;
      foreach (BadgeRule rule in badge.Rules) {

        // Figure out which level of badge to award
        int ruleLevelIdx = GetBadgeFulfilmentLevel(rule, troopStats.StatsRecorded, allOtherTroopStats);
        
        if (ruleLevelIdx == -1) {
          awarded = false;
        } else {
          // The badge level is the best level across its rules, e.g. Survivor with health 3 gets 1
          // from its first rule and 0 from the other two, so 1.
          awardedLevelIdx = Math.Max(ruleLevelIdx, awardedLevelIdx);
        }
      }

      if (awarded) {
        troopStats.AwardedBadges.Add(
          new AwardedBadge {
            Data = badge,
            LevelIdx = awardedLevelIdx
          }
        );
      }
    }
  }

  /// <summary>
  /// Returns false for Highest, Lowest and Count, so those never pass here.
  /// </summary>
  static bool CompareTo(int val1, int val2, ComparisonOp op) {
    switch (op) {
      case ComparisonOp.Equal:
        return val1 == val2;

      case ComparisonOp.GreaterThan:
        return val1 > val2;

      case ComparisonOp.GreaterThanOrEqual:
        return val1 >= val2;

      case ComparisonOp.LessThan:
        return val1 < val2;

      case ComparisonOp.LessThanOrEqual:
        return val1 <= val2;

      default:
        return false;
    }
  }

  // Returns -1 if badge is not awarded. Otherwise, returns the index of the level awarded.
  // If no levels present, then it defaults to 0.
  static int GetBadgeFulfilmentLevel(BadgeRule rule, Dictionary<TroopStatType, int> statsRecorded, List<TroopStatDataBundle> allOtherTroopStats) {
    const int notAwarded = -1;
    const int levelOneAwarded = 0;

    if (rule == null || statsRecorded == null) {
      return notAwarded;
    }

    // The Dictionary indexer throws when the stat is missing, so every bundle must have recorded
    // every stat that Badges uses.
    int statValue = statsRecorded[rule.TroopStatName];

    switch (rule.ValueComparisonOp) {
      case ComparisonOp.Highest:
        // Ties pass, because only a strictly larger value from another bundle fails, so several
        // troops can share the badge; bundles with HeroDataProgress are left out of the
        // comparison.
        int highestStat = statValue;
        foreach (TroopStatDataBundle otherStats in allOtherTroopStats) {
          if (otherStats.HeroDataProgress != null) {
            continue;
          }

          if (otherStats.StatsRecorded[rule.TroopStatName] > highestStat) {
            return notAwarded;
          }
        }

        // Highest and Lowest always give level index 0 and ignore Value and LevelValues.
        return levelOneAwarded;

      case ComparisonOp.Lowest:
        int lowestStat = statValue;
        foreach (TroopStatDataBundle otherStats in allOtherTroopStats) {
          if (otherStats.HeroDataProgress != null) {
            continue;
          }

          if (otherStats.StatsRecorded[rule.TroopStatName] < lowestStat) {
            return notAwarded;
          }
        }

        return levelOneAwarded;

      default:
        if (rule.LevelValues != null) {
          // Find the biggest level fulfused
          int awardedLevelIdx = -1;
          // Every index is tested without breaking, so the last passing index wins; with ascending
          // thresholds and >= that is the highest level reached, and with Survivor's descending
          // {5,3,1} and <=, health 1 passes all three and gets index 2.
          for (int i=0; i < rule.LevelValues.Length; ++i) {
            if (CompareTo(statValue, rule.LevelValues[i], rule.ValueComparisonOp)) {
              awardedLevelIdx = i;
            }
          }

          // Stays -1 when even the first threshold fails.
          return awardedLevelIdx;
        } else {
          if (CompareTo(statValue, rule.Value, rule.ValueComparisonOp)) {
            return levelOneAwarded;
          } else {
            return notAwarded;
          }
        }
    }
  }

  public static void AwardAchievementForBadge(AwardedBadge checkBadgeData) {
    // A null badge changes nothing.
    if (checkBadgeData == null) {
      return;
    }

    // Sends the level number, LevelIdx + 1, so 1 to 3 for the badges awarded here.
    int achievementBarameter = checkBadgeData.LevelIdx + 1;
    AchievementManager.UpdateAchievementStatic(Achievement.AchievementID.AWD_ACH_RANK_MENU, achievementBarameter);

    // The condition is true only for a level number of 3 or more, that is a third-level badge.
    GWTrophyMgr.Inst.AwardTrophyChecked("The Real MVP", achievementBarameter >= 3);
  }
}
