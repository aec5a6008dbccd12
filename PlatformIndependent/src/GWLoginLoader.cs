/*
 * Sends the "login_user" request through the shared parse-loader base and copies the returned
 * account, economy, social and event data into GWGameState. DoRequest waits out any load already
 * in progress on the instance, then runs Load, which drives LoadAsync. LoadAsync waits for config
 * and repeats the request while the status is Incomplete, or Retry within five attempts. It shows
 * errors for banned, retry or discarded results and calls OnLoadFinished only on Complete.
 * IsRefresh marks logins after the first successful one, so the new-user callback and cache
 * clearing run once.
 */
using System.Collections;
using System.Collections.Generic;
using Port;
using UnityEngine;

public class GWLoginLoader : GWParseLoader<GWLoginLoader.Data>
{
	public static GWLoginLoader Inst
	{
		get
		{
			// The cast gives null when no GWLoginLoader is registered in the manager's list.
			return (GWLoginLoader)GWLoaderMgr.Inst.Loaders.Find((GWLoader el) => el is GWLoginLoader);
		}
	}

	public override string FunctionName
	{
		get
		{
			return "login_user";
		}
	}

	public static Coroutine DoRequest()
	{
		GWLoginLoader loader = GWLoginLoader.Inst;
		return loader.StartCoroutine(loader.DoRequestAsync());
	}

	private IEnumerator DoRequestAsync()
	{
		// Waiting here keeps a second request from overlapping one already in flight on this
		// loader.
		while (Loading)
		{
			yield return null;
		}
		yield return this.Load();
		yield break;
	}

	protected override IEnumerator OnLoadFinished(GWLoginLoader.Data loadResult)
	{
		// With no result nothing is copied and IsRefresh keeps its value, so the next success
		// still counts as the first.
		if (loadResult.result == null)
		{
			yield break;
		}
		GWGameState.Inst.ServerToken = loadResult.result.ServerToken;
		GWGameState.Inst.SetUserData(loadResult.result.pUser);
		GWGameState.Inst.UserCredentials = loadResult.result.pCredentials;
		// Must follow the credentials assignment, because the session token is written into the
		// object just stored.
		GWGameState.Inst.UserCredentials.sessionToken = loadResult.result.sSessionToken;
		GWGameState.Inst.GuildRanks = loadResult.result.pGuildRanks;
		GWGameState.Inst.EconomyModel = loadResult.result.pEconomyModel;
		GWGameState.Inst.KingdomLinks = loadResult.result.pKingdomLinks;
		GWGameState.Inst.CommunityNews = loadResult.result.pCommunityNews;
		GWGameState.Inst.ContentCallouts = loadResult.result.pContentCallouts;
		GWGameState.Inst.EventList = loadResult.result.pEvents;
		GWGameState.Inst.Features = loadResult.result.pFeatures;
		// A login without calendar data keeps the calendar from an earlier login.
		if (loadResult.result.pLoginCalendarData != null)
		{
			GWGameState.Inst.DailyLoginCalendarData = loadResult.result.pLoginCalendarData;
		}
		GWGameState.Inst.MessageMgr = loadResult.result.pMessageData;
		GWGameState.Inst.TraitsMgr.SetRecipes(loadResult.result.pTraitsTable);
		GWGameState.Inst.TeamBonusMgr.SetBonuses(loadResult.result.pBonuses);
		GWGameState.Inst.Chests = loadResult.result.ChestInfo;
		GWGameState.Inst.DungeonDataSmall = new DungeonDataSmall();
		GWGameState.Inst.DungeonDataSmall.BattleIndex = loadResult.result.pDungeonBattleIndex;
		GWGameState.Inst.DungeonDataSmall.CurrentBossTroopId = loadResult.result.pDungeonCurrentBossTroopId;
		GWGameState.Inst.ChatBlockedByList = loadResult.result.pBlockedByList;
		GWGameState.Inst.NotificationData = loadResult.result.pNotificationData;
		TaskManager.Inst.TaskData = loadResult.result.pTasksData;
		GWGameState.Inst.FestiveGems = loadResult.result.pFestiveGems;
		GWGameState.Inst.SetLiveEventStartEndTime(loadResult.result.BasicLiveEventArray);
		GWGameState.Inst.ActiveDelveIds = loadResult.result.ActiveDelveIdArray;
		GWGameState.Inst.GuildData = loadResult.result.GuildInfo;
		// The check interval is scaled by 1000 before it is added to the current server time. For
		// example, an interval of 60 puts the next refresh 60000 later.
		GWGameState.Inst.NextRefreshTime = GWGameState.Inst.CurrentServerTime + (long)GWGameState.Inst.Features.DynamicDataCheck_Time * 1000L;
		GWGameState.Inst.AllowAccountCopying = loadResult.result.AllowAccountCopying;
		// Only a positive timeout replaces the request timeout. Zero or a negative value keeps the
		// existing one.
		if (loadResult.result.pFeatures.Parse_Timeout > 0)
		{
			URLRequestManager.DURATION_BEFORE_TIMEOUT = (float)loadResult.result.pFeatures.Parse_Timeout;
		}
		if (!this.IsRefresh)
		{
			// ExistingUserFound of 0 passes true. Any other value, including the default of -1
			// when the field is absent, passes false.
			GWMaster.Inst.OnUserLoaded(loadResult.result.ExistingUserFound == 0);
			if (loadResult.result.ClearAssetCache)
			{
				Caching.ClearCache();
			}
		}
		this.IsRefresh = true;
		yield break;
	}

	protected override IEnumerator LoadAsync()
	{
		base.LoadAsync();
		while (!GoWConfig.Ready)
		{
			yield return null;
		}
		// Starting at Incomplete makes the loop run at least once.
		base.LastLoadResult = GWParseLoader<GWLoginLoader.Data>.ResultStatus.Incomplete;
		bool loadDataFile = this.GetLoadDataFile();
		int attempts = 0;
		// attempts counts every pass, Incomplete ones included. For example, passes returning
		// Incomplete, then Retry four times, reach five attempts, and a further Retry ends the
		// loop. Incomplete alone has no cap.
		while ((base.LastLoadResult == GWParseLoader<GWLoginLoader.Data>.ResultStatus.Retry && attempts < 5) || base.LastLoadResult == GWParseLoader<GWLoginLoader.Data>.ResultStatus.Incomplete)
		{
			attempts++;
			if (loadDataFile)
			{
				// When GetLoadDataFile is set, the response is read through LoadFromDebugAsync
				// instead of the server call.
				yield return base.StartCoroutine(base.LoadFromDebugAsync());
			}
			else
			{
				// The flag tells LoadFromParse whether this pass repeats a Retry.
				yield return base.StartCoroutine(this.LoadFromParse(base.LastLoadResult == GWParseLoader<GWLoginLoader.Data>.ResultStatus.Retry));
			}
			string errorString = base.GetErrorString(base.LoadResult);
			base.LastLoadResult = base.GetResultStatusFromError(errorString);
			if (base.LastLoadResult == GWParseLoader<GWLoginLoader.Data>.ResultStatus.Banned || base.LastLoadResult == GWParseLoader<GWLoginLoader.Data>.ResultStatus.Retry || base.LastLoadResult == GWParseLoader<GWLoginLoader.Data>.ResultStatus.DiscardResults)
			{
				// The shared busy flag is released while the error dialog is up. After dismissal,
				// the loop waits until no one else holds the flag before taking it back.
				GWLoader.LoaderIsBusy = false;
				yield return base.StartCoroutine(base.ShowErrorAsync(errorString));
				yield return base.StartCoroutine(base.WaitForErrorDismissal());
				while (GWLoader.LoaderIsBusy)
				{
					yield return null;
				}
				GWLoader.LoaderIsBusy = true;
			}
		}
		// Banned, DiscardResults or an exhausted Retry leave the game state untouched.
		if (base.LastLoadResult == GWParseLoader<GWLoginLoader.Data>.ResultStatus.Complete)
		{
			yield return base.StartCoroutine(this.OnLoadFinished(base.LoadResult));
		}
		yield break;
	}

	protected override void SetupRequestData(GenericObject pData)
	{
		// The same fixed settings values are sent with every login, next to the console id and
		// platform.
		pData.Set("facebook", 0);
		pData.Set("fullScreen", 1);
		pData.Set("hint", 2);
		pData.Set("music", 1);
		pData.Set("rated", 0);
		pData.Set("savetime", 1423527580051L);
		pData.Set("sound", 1);
		pData.Set("ConsoleId", GWMaster.Inst.UserConsoleId);
		// The platform enum goes out as its integer value.
		int platform = (int)GoWApplication.PLATFORM;
		pData.Set("Platform", platform);
	}

	/// <summary>
	/// Set after the first successful login, so later logins skip the first-login steps.
	/// </summary>
	public bool IsRefresh;

	public class Data
	{
		public string error;

		public GWLoginLoader.Result result;
	}

	public class Result
	{
		public GuildRank[] pGuildRanks;

		public GWUserData pUser;

		public long nLastDynamicDataCheck;

		public string ServerToken = string.Empty;

		public string sSessionToken;

		public GWEconomyModel pEconomyModel;

		public KingdomLink[] pKingdomLinks;

		public NewsData[] pCommunityNews;

		public CalloutData[] pContentCallouts;

		public Credentials pCredentials;

		public Features pFeatures;

		public MessageMgr pMessageData;

		public TraitRecipe[] pTraitsTable;

		public TeamBonusData[] pBonuses;

		public int pDungeonBattleIndex;

		public int pDungeonCurrentBossTroopId;

		public Dictionary<int, ChestData> ChestInfo;

		public ChatUserInfo[] pBlockedByList;

		public EventData[] pEvents;

		public TaskData pTasksData;

		public LiveEventsStartEndTime[] BasicLiveEventArray;

		public int[] ActiveDelveIdArray;

		public int[] pFestiveGems;

		public LoginCalendarData[] pLoginCalendarData;

		public bool ClearAssetCache;

		public NotificationData[] pNotificationData;

		public bool AllowAccountCopying;

		public GuildData GuildInfo;

		/// <summary>
		/// Stays -1 when the response omits the field.
		/// </summary>
		public int ExistingUserFound = -1;
	}
}
