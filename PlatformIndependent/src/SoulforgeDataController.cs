/*
 * Plain data holders for soulforge content: recipes with a target reward, source rewards, limits
 * and a date window, plus reward, per-level cost and summon tables grouped under SoulforgeData.
 * SoulforgeRecipe holds the only logic here: a name fallback, a target-based match and millisecond
 * views of its dates.
 */
using System;

public class SoulforgeRecipe
{
    public int RecipeId;
    public int Tab;
    public int Level;
    public int ForgeLimit;
    public bool SoldOut;
    public string ReferenceName;
    public long StartDate;
    public long EndDate;

    public SimpleReward Target;
    public SimpleReward[] Source;

    private string _Name = null;
    public string Name
    {
        get
        {
            // When no name was set and the target is a troop, the troop's name from GWTroopDataMgr
            // is returned; otherwise the stored value is returned, possibly null.
            if (String.IsNullOrEmpty(_Name) && Target != null && Target.Type == "troop")
            {
                GWTroopData troop = GWTroopDataMgr.Inst.GetTroopData(Target.Data);
                if (troop != null)
                    return troop.Name;
            }

            return _Name;
        }
        set { _Name = value; }
    }

    /// <summary>
    /// Two recipes match when their targets share type and data, whatever the other fields hold;
    /// this overload does not replace object.Equals.
    /// </summary>
    public bool Equals(SoulforgeRecipe compareRecipe)
    {
        if (compareRecipe != null)
        {
            return compareRecipe.Target.Type == this.Target.Type && compareRecipe.Target.Data == this.Target.Data;
        }

        return false;
    }

    /// <summary>
    /// StartDate multiplied by 1000, so 90 becomes 90000.
    /// </summary>
    public long StartDateMilliseconds { get { return StartDate * 1000L; } }
    public long EndDateMilliseconds { get { return EndDate * 1000L; } }
}

public class SoulforgeReward
{
    public int JewelId;
    public int JewelAmount;
    public bool New;
    public String Name;
    public String Description;
    public String IconFile;
    public int Amount;
    public String IconTextureName;
}

public class SoulforgeLevelData
{
    public SoulforgeDataUpgradeCost pUpgradeCost;
    public String[] sRecipeDescriptionArray;
}

public class SoulforgeDataUpgradeCost
{
    public int nNumTroopDefeated;
    public int nNumGem;
}

public class SoulforgeSummonTroopEntry
{
    public int nTroopId;
    public int nQuantity;
}

public class SoulforgeData
{
    public String sSoulforgeToken;
    public SoulforgeDataUpgradeCost pUpgradeCost;
    public SoulforgeLevelData[] pLevelArray;
    public SoulforgeRecipe[] pRecipeArray;
    public SoulforgeSummonTroopEntry[][] pSummonTroopArray;
}
