/*
 * Collects the daily login bonus by sending hero data. The reply updates hero data and stores the
 * bonus details in DailyBonusData. It also refreshes the login calendar, subscriptions and limit
 * data, each only when present. When bonus details come back, an analytics event reports the days
 * logged in plus the gold and weekly tokens gained. WeeklyReward, WeeklyReset and DailyBonusData
 * describe the shapes of that reply.
 */
using System.Collections;
using System.Collections.Generic;

public class WeeklyReward
{
	public int Reward;
	public string Name;
	public int CostType;
	public int RewardType;
	public int Cost;
	public string IconFile;
	public string ReferenceName;
	public string IconTexture;
}

public class WeeklyReset
{
	public int ResetRewardSouls;
	public bool ResetReward;
	public int ResetRewardRank;
}

[System.Serializable]
public class DailyBonusData
{
	public string EventName;
	public string Background;
	public string LeftTroop;
	public string RightTroop;
	public int DaysLoggedIn;
	public long EndTime;
	public int[] GoldPerDay;
	public int GuildRank;
	public int GoldBonus;
	public int[] IngotsBonus;
	public int FlatGoldBonus;
	public int GoldWithoutBonus;
	public int SealsBonus;

	public int WeeklyTokensToday;
	public int WeeklyTokensGained;
	public WeeklyReset WeeklyReset;
	public WeeklyReward[] WeeklyRewards;
	public Dictionary<string, int> WeeklyRank;
}

public class GWDoDailyBonusLoader : GWParseLoader<GWDoDailyBonusLoader.Data>
{
    public class Data
    {
        public string error;
        public Result result;
    }

    public class Result
    {
        public object NewHeroData;
        public DailyBonusData DailyBonusData;

        public GWSubscription[] Subscriptions;
        public LoginCalendarData[] DailyLoginCalendarData;
        public Dictionary<string, int>[] LimitData;
    }

	/// <summary>
	/// Overwritten on each finished load, so it becomes null when a reply carries no bonus details.
	/// </summary>
	public DailyBonusData DailyBonusData = null;

    public GWDoDailyBonusLoader() : base() { }

    public override string FunctionName { get { return "do_daily_bonus"; } }

    protected override void SetupRequestData(Port.GenericObject pData)
    {
        pData.Set("HeroData", new ParseRequestHeroData());
    }

    protected override IEnumerator OnLoadFinished(Data loadResult)
    {
        yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
        DailyBonusData = loadResult.result.DailyBonusData;

        // We need to update the daily calendar data
        if (loadResult.result.DailyLoginCalendarData != null)
        {
            // Calendar, subscriptions and limit data are replaced only when present, so a reply
            // without them keeps the previous values.
            GWGameState.Inst.DailyLoginCalendarData = loadResult.result.DailyLoginCalendarData;
        }

        // Update subscriptions, if present
        if (loadResult.result.Subscriptions != null)
        {
            GWShopDataMgr.Inst.Subscriptions = loadResult.result.Subscriptions;
        }

		//Set the Verification limit data
		if (loadResult.result.LimitData != null)
		{
			GWShopDataMgr.Inst.SetPCMobLimitData(loadResult.result.LimitData);
		}

        if(loadResult.result.DailyBonusData != null)
        {
            SubmitDailyBonusCollected(loadResult);

        }
    }

    /// <summary>
    /// Expects pData.result.DailyBonusData to be non-null; OnLoadFinished checks this before
    /// calling.
    /// </summary>
    public void SubmitDailyBonusCollected(Data pData)
    {
        DailyBonusData dailyBonus = pData.result.DailyBonusData;

        Port.GenericObject data = new Port.GenericObject();
        data.Set("consecutiveDays", dailyBonus.DaysLoggedIn);

        List<Port.GenericObject> currencies = new List<Port.GenericObject>();

        // Each currency is added only when positive. With GoldBonus 50 and WeeklyTokensToday 0,
        // the list holds just the gold entry; with both at zero, the list is empty but the event
        // is still sent.
        if (dailyBonus.GoldBonus > 0)
            HelperExtensions.DeltaAddVirtualCurrencyGold(currencies, dailyBonus.GoldBonus);

		    // Weekly tokens earned today are reported as glory.
		    if (dailyBonus.WeeklyTokensToday > 0)
            HelperExtensions.DeltaAddVirtualCurrencyGlory(currencies, dailyBonus.WeeklyTokensToday);

        // The GenericObject constructor takes key and value pairs here, nesting the currency list
        // under reward, then rewardProducts, then virtualCurrencies.
        data.Set("reward", new Port.GenericObject(
            "rewardName", "REWARD_DAILYBONUS",
            "rewardProducts", new Port.GenericObject(
                "virtualCurrencies", currencies)));
    
        Port.GoWUtilities.SendEvent("dailyBonusCollected", data);

    }
}
