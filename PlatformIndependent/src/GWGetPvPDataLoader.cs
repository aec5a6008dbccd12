/*
 * Refreshes PvP state from get_pvp_data: opponent lists, leaderboard, battle logs, stats, rank,
 * score and the current event. DoRequest waits for any running load to finish and then starts one
 * Load. OnLoadFinished first applies the returned hero data, then writes the PvP fields onto
 * UserData and the rest onto GWGameState. It finishes by setting ForcePvPUpdate and starting the
 * PvP update timer.
 */
using System;
using System.Collections;
using Dalnorex;
using UnityEngine;

public class GWGetPvPDataLoader : GWParseLoader<GWGetPvPDataLoader.Data>
{
	public override string FunctionName
	{
		get
		{
			return "get_pvp_data";
		}
	}

	public PvPv2Menu PvPMenu
	{
		get;
		set;
	}

	/// <summary>
	/// These three flags are sent as RefreshRanked, RefreshCasual and WeeklyToken. This class never
	/// resets them, so they carry over to later requests until a caller changes them.
	/// </summary>
	public bool IsRankedRefresh;
	public bool IsCasualRefresh;
	public bool UpdateWeeklyToken;

	public static GWGetPvPDataLoader Inst
	{
		get
		{
			return GWLoaderMgr.Inst.Loaders.Find(el => el is GWGetPvPDataLoader) as GWGetPvPDataLoader;
		}
	}

	protected override void SetupRequestData(Port.GenericObject pData)
	{
		pData.Set("RefreshRanked", this.IsRankedRefresh);
		pData.Set("RefreshCasual", this.IsCasualRefresh);
		pData.Set("WeeklyToken", this.UpdateWeeklyToken);
		pData.Set("HeroData", new ParseRequestHeroData());
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		// Everything below is written only after SetUserData has completed, so the PvP fields go
		// onto the user data that is current at that point.
		yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);

		var userData = GWGameState.Inst.UserData;
		userData.PvPStats = loadResult.result.Stats;
		// MyRank feeds both the user's Rank here and HeroLeaderboardEntry below.
		userData.Rank = loadResult.result.MyRank.GetRank;
		userData.PvPScore = loadResult.result.PvPScore;
		// EventEndTime is multiplied by 1000 before it is handed on. Because the field is a long,
		// a value such as 1,700,000,000 becomes 1,700,000,000,000 without overflowing. An existing
		// event object is updated in place; otherwise a new one is created.
		if (userData.CurrentEventData != null)
		{
			userData.CurrentEventData.Set(loadResult.result.EventName, loadResult.result.EventNameLocalized, loadResult.result.EventEndTime*1000);
		}
		else
		{
			userData.CurrentEventData = new GWEventData(loadResult.result.EventName, loadResult.result.EventNameLocalized, loadResult.result.EventEndTime*1000);
		}

		// Server defense preferences are taken only when the user has none locally, so an existing
		// local list is kept over the response.
		if (loadResult.result.DefensePreference != null && userData.DefenseTeamPreferences == null)
		{
			userData.DefenseTeamPreferences = loadResult.result.DefensePreference;
		}

		GWGameState gameState = GWGameState.Inst;
		gameState.RankedOpponents = loadResult.result.Opponents;
		gameState.CasualOpponents = loadResult.result.OpponentsCasual;
		gameState.Leaderboard = loadResult.result.Leaderboard;
		gameState.HeroLeaderboardEntry = loadResult.result.MyRank;
		gameState.BattleLogs = loadResult.result.BattleLogs;
		gameState.EventKingdomId = loadResult.result.EventKingdomId;
		// The force flag and the timer are set last, after every field above has been filled in.
		gameState.ForcePvPUpdate = true;
		gameState.StartPvPUpdateRequiredTimer();
	}

	
	public class Data
	{
		public string error;
		public Result result;
	}
	
	public class SpecialReward
	{
		public int Amount;
		public string Type;
		public int Id;
	}
	public class PvPReward
	{
		public int Count;
		public int Gold;
		public int Souls;
		public int Glory;
		public int Keys;
		public int Keys1;
		public int MagicKeys;
		public int Keys3;
		public int Gems;
		public int Tribute;
		public int Masteries;

		public int Armor;
		public int Life;
		public int Attack;
		public int Magic;
		public int Trophies;
		
		public int Ingots2;
		public int Ingots3;
		public int Ingots4;
		public int Ingots5;

		public SpecialReward Specials;
		public int[] Order;
		public int Rank;
		public int RankText;
	}
	
	public class Result
	{
		public GWUserData[] Opponents;
		public GWUserData[] OpponentsCasual;
		public BattleLogEntry[] BattleLogs;
		public LeaderboardEntry[] Leaderboard;
		public LeaderboardEntry MyRank;
		public PvPStats Stats;
		public int PvPScore;
		public int PvPTier;

		public string EventName;
		public ServerLocalizedString EventNameLocalized;
		public long EventEndTime;

		public int CurrentRankingReward;
		public int PvPTierRewardCollected;
		public PvPReward[] RankingRewards;
		public PvPReward[] WeeklyRewards;
		
		public object NewHeroData;

		public int[] DefensePreference;
		public int EventKingdomId;
	}
	
	public static Coroutine DoRequest(int keyType)
	{
		GWGetPvPDataLoader inst = Inst;
		return inst.StartCoroutine(inst.DoRequestAsync());
	}
	
	/// <summary>
	/// Yields one frame at a time while a load is running, then starts exactly one Load.
	/// </summary>
	private IEnumerator DoRequestAsync()
	{
		while (this.Loading)
		{
			yield return null;
		}
		
		yield return Load();
	}
}
