/*
 * Sends "submit_levelup" with the chosen mana type and hero data. It applies the returned hero
 * data, unlocks and growth packs, then reports the level-up. SubmitLevelUp sends an analytics
 * event with any weapon rewards and the mastery colour, updates achievements, picks a content
 * callout, and passes trophy thresholds and early-level tracking events. These all use the user's
 * level after the new hero data has been applied.
 */
using System.Collections;
using Port;
using System;

/// <summary>
/// Get the new Hero data after a level up
/// </summary>
public class GWSubmitLevelupLoader : GWParseLoader<GWSubmitLevelupLoader.Data>
{
    public class Data
    {
        public string error;
        public Result result;
    }

    public class Result
    {
        public object NewHeroData;
        public UnlockData[] UnlockData;
        public SimpleReward[] SimpleRewardArray;
        public GWGrowthPack[] GrowthPacks;
    }

	public override string FunctionName => "submit_levelup";

    public static GWSubmitLevelupLoader Inst
    {
        get
        {
            return (GWSubmitLevelupLoader)GWLoaderMgr.Inst.Loaders.Find(el => el is GWSubmitLevelupLoader);
        }
    }

    public int ManaType;

	protected override void SetupRequestData(GenericObject pData)
	{
		pData.Set("ManaType", ManaType);
        pData.Set("HeroData", new ParseRequestHeroData());
	}

    /// <summary>
    /// The argument is passed through to DoRequestAsync and ends up in ManaType.
    /// </summary>
    public static UnityEngine.Coroutine DoRequest(int questId)
    {
        var loader = Inst;
        return loader.StartCoroutine(loader.DoRequestAsync(questId));
    }

    /// <summary>
    /// Waits until no load is in progress before setting ManaType, so a request already being sent
    /// keeps its value.
    /// </summary>
    private IEnumerator DoRequestAsync(int manaColor)
    {
        while (Loading)
        {
            yield return null;
        }

        ManaType = manaColor;

        yield return Load();
    }

    protected override IEnumerator OnLoadFinished(Data loadResult)
    {
        // Applied first and awaited, so UserData.Level read in SubmitLevelUp is the level from
        // this reply.
        yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);

        GWGameState.Inst.PushUnlockData(loadResult.result.UnlockData);
        // A null GrowthPacks keeps the packs already held in game state.
        if (loadResult.result.GrowthPacks != null)
        {
            GWGameState.Inst.GrowthPacks = loadResult.result.GrowthPacks;
        }
        // Simple rewards take priority. The unlock path is used only when there are no simple
        // rewards and at least one unlock. When neither applies, SubmitLevelUp is not called, so
        // no event, achievement or callout update happens for this reply.
        if (loadResult.result.SimpleRewardArray != null)
        {
            GenericObject rewardProducts = GetRewardProductsFromSimpleRewards(loadResult.result.SimpleRewardArray);
            SubmitLevelUp(rewardProducts, ManaType);
        }
        else if (loadResult.result.UnlockData != null && loadResult.result.UnlockData.Length > 0)
        {
            GenericObject rewardProducts = GetRewardProductsFromUnlockData(loadResult.result.UnlockData);
            SubmitLevelUp(rewardProducts, ManaType);
        }
    }

    /// <summary>
    /// Only unlocks with a non-zero WeaponId add an entry. Each entry is an "items" array holding
    /// one weapon with amount 1, named by the weapon's ReferenceName.
    /// </summary>
    private GenericObject GetRewardProductsFromUnlockData(UnlockData[] unlockData)
    {
        GenericObject rewardProducts = new GenericObject();

        for (int i = 0; i < unlockData.Length; i++)
        {
            var unlock = unlockData[i];
            if (unlock.WeaponId != 0)
            {
                Weapon weapon = GWGameState.Inst.WorldData.GetWeapon(unlock.WeaponId);
                rewardProducts.Set("items", new GenericObject[]
                {
                    new GenericObject(
                        "item", new GenericObject(
                            "itemAmount", 1,
                            "itemType", "Weapon",
                            "itemName", weapon.ReferenceName)
                        )
                });
            }
        }
        return rewardProducts;
    }

    /// <summary>
    /// Same shape as the unlock version, but it picks rewards whose RewardType is Weapon and looks
    /// the weapon up by the reward's Id.
    /// </summary>
    public GenericObject GetRewardProductsFromSimpleRewards(SimpleReward[] simpleRewards)
    {
        GenericObject rewardProducts = new GenericObject();

        for (int i = 0; i < simpleRewards.Length; i++)
        {
            SimpleReward simpleReward = simpleRewards[i];
            if (simpleReward.AsRewardTypeContainer.RewardType == RewardType.Weapon)
            {
                Weapon weapon = GWGameState.Inst.WorldData.GetWeapon(simpleReward.AsRewardTypeContainer.Id);
                rewardProducts.Set("items", new GenericObject[]
                {
                    new GenericObject(
                        "item", new GenericObject(
                            "itemAmount", 1,
                            "itemType", "Weapon",
                            "itemName", weapon.ReferenceName)
                        )
                });
            }
        }
        return rewardProducts;
    }

    /// <summary>
    /// The parameter ManaType hides the field of the same name. Its values map 0..5 to BLUE, GREEN,
    /// RED, YELLOW, PURPLE and BROWN, and any other value is sent as "none".
    /// </summary>
    public void SubmitLevelUp(GenericObject pRewardProducts, int ManaType)
    {
        string masterySelected = "none";
        if(ManaType == 0)
        {
            masterySelected = "BLUE";
        }
        else if(ManaType == 1)
        {
            masterySelected = "GREEN";
        }
        else if(ManaType == 2)
        {
            masterySelected = "RED";
        }
        else if(ManaType == 3)
        {
            masterySelected = "YELLOW";
        }
        else if(ManaType == 4)
        {
            masterySelected = "PURPLE";
        }
        else if(ManaType == 5)
        {
            masterySelected = "BROWN";
        }

        // The reward name and level-up name both use the current level, for example "LEVELUP_12"
        // at level 12.
        Port.GoWUtilities.SendEvent("levelUp", new GenericObject(
            "reward", new GenericObject(
                "rewardName", "LEVELUP_" + GWGameState.Inst.UserData.Level,
                "rewardProducts", pRewardProducts),
            "levelUpName", "LEVELUP_" + GWGameState.Inst.UserData.Level,
            "masterySelected", masterySelected
            ),
            false, true, false);

        int userLevel = GWGameState.Inst.UserData.Level;
        PlatformIndependent.AchievementManager am = PlatformIndependent.AchievementManager.Inst;
        // Skipped entirely when no AchievementManager instance exists. Each listed achievement
        // gets the same current level value.
        if (am != null)
        {
            am.UpdateAchievement((int)PlatformIndependent.AchievementType.LevelUp, userLevel);
            am.UpdateAchievement((int)PlatformIndependent.AchievementType.Awaken, userLevel);
            am.UpdateAchievement((int)PlatformIndependent.AchievementType.Destroyer, userLevel);
            am.UpdateAchievement((int)PlatformIndependent.AchievementType.MasterX, userLevel);
            am.UpdateAchievement((int)PlatformIndependent.AchievementType.GreatLibrary, userLevel);
            am.UpdateAchievement((int)PlatformIndependent.AchievementType.LevelUpX, userLevel);
            am.UpdateAchievement((int)PlatformIndependent.AchievementType.Archmage, userLevel);
        }

        // The chains are else-if, so a level listed in several sets gets only the first: 100 and
        // 250 show "Rate", and 150 shows "GuildJoin". Setting NextContentCalloutShowTime to 0
        // comes with each chosen callout.
        if (userLevel == 50 || userLevel == 100 || userLevel == 250 || userLevel == 500 || userLevel == 1000)
        {
            GWGameState.Inst.CalloutTypeToShow = "Rate";
            GWGameState.Inst.NextContentCalloutShowTime = 0;
        }
        else if (userLevel == 20 || userLevel == 45 || userLevel == 70 || userLevel == 100 || userLevel == 150)
        {
            GWGameState.Inst.CalloutTypeToShow = "GuildJoin";
            GWGameState.Inst.NextContentCalloutShowTime = 0;
        }
        else if (userLevel == 25 || userLevel == 40 || userLevel == 60 || userLevel == 150 || userLevel == 250)
        {
            GWGameState.Inst.CalloutTypeToShow = "AccountLink";
            GWGameState.Inst.NextContentCalloutShowTime = 0;
        }

        // Each call passes a trophy name with its level threshold. These calls run on every
        // level-up, whatever the level.
        GWTrophyMgr.Inst.AwardUserLevelAward("Double Digits", 10);
        GWTrophyMgr.Inst.AwardUserLevelAward("Silver Platter", 25);
        GWTrophyMgr.Inst.AwardUserLevelAward("Golden Jubilee", 50);
        GWTrophyMgr.Inst.AwardUserLevelAward("Centurion", 100);
        GWTrophyMgr.Inst.AwardUserLevelAward("Onwards and Upwards", 250);
        GWTrophyMgr.Inst.AwardUserLevelAward("Master of Strength", 500);
        GWTrophyMgr.Inst.AwardUserLevelAward("Millennial", 1000);

        // Adjust tracking events are sent only when the level is exactly 5 or exactly 10.
        if (userLevel == 5)
            com.adjust.sdk.Adjust.SendEvent(com.adjust.sdk.Adjust.AdjustTrackingEvents.level_5);
        else if (userLevel == 10)
            com.adjust.sdk.Adjust.SendEvent(com.adjust.sdk.Adjust.AdjustTrackingEvents.level_10);
    }
}
