/*
 * Defines the plain data classes that server responses deserialize into (credentials, guild rank
 * thresholds, chest rewards and chests) and the loader for the "new_user" call. DoRequest finds
 * the registered loader, and its coroutine waits until no load is running before calling Load. The
 * overrides supply a request body holding only the console id and copy the parsed result into
 * GWGameState, TaskManager and the request timeout.
 */
using System;
using System.Collections;
using Port;
using UnityEngine;

public class Credentials
{
    public string password;
    public string username;
    /// <summary>
    /// Login overwrites this with the response's sSessionToken after assigning the credentials,
    /// while the new-user path keeps whatever pCredentials carried.
    /// </summary>
    public string sessionToken;
}

public class GuildRank
{
    public int Demotion;
    public int Promotion;
}

public class ChestRewardData
{
    public string Type;
    public float Chance;
    public int Max;
    public int Min;
    public float[] RarityChance;
    public int[] Included;
}

public class ChestData
{
    public int Cost;
    public string Type;
    /// <summary>
    /// Both times are epoch seconds, which the date properties multiply by 1000 before converting.
    /// </summary>
    public long StartTime;
    public long EndTime;
    public int[] DisplayTroopIds;
    public int KingdomId;

    public DateTime StartDateTime
    {
        get
        {
            // StartTime is in seconds; it is scaled to milliseconds before conversion, for example
            // 1500 becomes 1500000.
            return TimeUtil.EpochToDateTime(StartTime * 1000, true);
        }
    }
    public DateTime EndDateTime
    {
        get
        {
            // Same seconds-to-milliseconds scaling as StartDateTime.
            return TimeUtil.EpochToDateTime(EndTime * 1000, true);
        }
    }
}

public class GWNewUserLoader : GWParseLoader<GWNewUserLoader.Data>
{
	public static GWNewUserLoader Inst
	{
		get
		{
			// Find returns null when no GWNewUserLoader is registered, and DoRequest would then
			// throw when it starts the coroutine.
			return (GWNewUserLoader)GWLoaderMgr.Inst.Loaders.Find((GWLoader el) => el is GWNewUserLoader);
		}
	}

	public override string FunctionName
	{
		get
		{
			return "new_user";
		}
	}

	public static Coroutine DoRequest()
	{
		GWNewUserLoader loader = GWNewUserLoader.Inst;
		return loader.StartCoroutine(loader.DoRequestAsync());
	}

	private IEnumerator DoRequestAsync()
	{
		while (Loading)
		{
			yield return null;
		}
		yield return this.Load();
		yield break;
	}

	protected override void SetupRequestData(GenericObject pData)
	{
		// Unlike login, no settings or platform are sent, only the console id.
		pData.Set("ConsoleId", GWMaster.Inst.UserConsoleId);
	}

	/// <summary>
	/// Unlike login, this always reports the user as loaded and never checks for a null result, so
	/// a response missing result or pFeatures throws.
	/// </summary>
	protected override IEnumerator OnLoadFinished(GWNewUserLoader.Data loadResult)
	{
		GWGameState.Inst.ServerToken = loadResult.result.ServerToken;
		GWGameState.Inst.UserCredentials = loadResult.result.pCredentials;
		GWGameState.Inst.EconomyModel = loadResult.result.pEconomyModel;
		GWGameState.Inst.CommunityNews = loadResult.result.pCommunityNews;
		GWGameState.Inst.EventList = loadResult.result.pEvents;
		GWGameState.Inst.GuildRanks = loadResult.result.pGuildRanks;
		GWGameState.Inst.SetUserData(loadResult.result.pUser);
		// This must be assigned before the NextRefreshTime line below, which reads Features back
		// from game state.
		GWGameState.Inst.Features = loadResult.result.pFeatures;
		GWGameState.Inst.MessageMgr = loadResult.result.pMessageData;
		GWGameState.Inst.TraitsMgr.SetRecipes(loadResult.result.pTraitsTable);
		GWGameState.Inst.TeamBonusMgr.SetBonuses(loadResult.result.pBonuses);
		TaskManager.Inst.TaskData = loadResult.result.pTasksData;
		// Same refresh rule as login: server time in milliseconds plus the feature interval in
		// seconds times 1000.
		GWGameState.Inst.NextRefreshTime = GWGameState.Inst.CurrentServerTime + (long)GWGameState.Inst.Features.DynamicDataCheck_Time * 1000L;
		// For example, a Parse_Timeout of 30 sets the request timeout to 30f, and 0 keeps the
		// current value.
		if (loadResult.result.pFeatures.Parse_Timeout > 0)
		{
			URLRequestManager.DURATION_BEFORE_TIMEOUT = (float)loadResult.result.pFeatures.Parse_Timeout;
		}
		// ExistingUserFound defaults to 0 here, so a response without the field is treated as a
		// new user.
		GWMaster.Inst.OnUserLoaded(loadResult.result.ExistingUserFound == 0);
		yield break;
	}

	public class Data
	{
		public GWNewUserLoader.Result result;
	}

	public class Result
	{
		public string ServerToken = string.Empty;

		public string objectId = string.Empty;

		public Credentials pCredentials;

		public GWEconomyModel pEconomyModel;

		public NewsData[] pCommunityNews;

		public GuildRank[] pGuildRanks;

		public GWUserData pUser;

		public Features pFeatures;

		public MessageMgr pMessageData;

		public TraitRecipe[] pTraitsTable;

		public TeamBonusData[] pBonuses;

		public ChestData[] pChests;

		public TaskData pTasksData;

		public EventData[] pEvents;

		public int ExistingUserFound;
	}
}
