/*
 * Keeps the client's session state on one MonoBehaviour reached through Inst: the player's user
 * data, the PvP opponent, guild, events, live events, delves, the current battle, unlock rewards
 * and content callouts. New user data arrives as JSON through SetUserData. It is deserialized
 * either on a worker thread, with the result queued and applied in Update, or inline. The private
 * UserData setter then syncs the server clock and compares old with new data to raise task,
 * achievement and mail notifications. BattleMode, LiveEventId and CurrentDelveDataId set the
 * context for the bonus, affix, trait and filter getters, while callouts, pet-rescue notices and
 * deep links open dialogs or menus and report each interaction as a popup event.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using UnityEngine;
using Facebook.Unity;
using Newtonsoft.Json;

public class GWGameState : MonoBehaviour
{
	/// <summary>
	/// Holds closures queued by the threaded deserialization callback so that the new user data is
	/// assigned on Unity's main thread. Update runs at most one of them per frame. SetUserDataAsync
	/// keeps yielding until this queue is empty, so its coroutine does not finish before the queued
	/// assignment has run.
	/// </summary>
	private Queue<Action> MainThreadActions = new Queue<Action>();

	/// <summary>
	/// The quest whose completion opens the underworld.
	/// </summary>
	public const int UNDERWORLD_UNLOCK_QUEST_ID = QuestData.UNDERWORLD_ENTRY_QUEST_ID;

    /// <summary>
    /// Resolves through GWMaster.Inst on every read, so it returns null until the master object
    /// exists. Code that can run during early startup must allow for a null result.
    /// </summary>
    public static GWGameState Inst { get { return GWMaster.Inst == null ? null : GWMaster.Inst.GameState; } }

	public GoWApplication.Platforms Platform;
	public string Version { get; set; }
	public string ServerToken { get; set; }
	public int NextContentCalloutShowTime;

    /// <summary>
    /// Each of the three cheat-backed flags reads as false whenever GoWApplication.CHEATS is off,
    /// even if the saved local setting is true. The setters always write through to GWLocalSave, so
    /// a value set with cheats off takes effect once cheats are on.
    /// </summary>
    public static bool ShowUnreleasedTroopsAndKingdoms { 
            get { return GoWApplication.CHEATS && GWLocalSave.ShowUnreleasedTroopsAndKingdoms; } 
            set { GWLocalSave.ShowUnreleasedTroopsAndKingdoms = value; } }
    public static bool IgnoreKingdomLockedCondition { get; set; }
    public static bool UnlockAllGameModes { 
            get { return GoWApplication.CHEATS && GWLocalSave.UnlockAllModes; } 
            set { GWLocalSave.UnlockAllModes = value; } }
    public static bool ShowTroopBonusesButton { 
            get { return GoWApplication.CHEATS && GWLocalSave.ShowTroopBonusesButton; } 
            set { GWLocalSave.ShowTroopBonusesButton = value; } }
    public static bool PlayerAIOverride { get; set; }
    public static bool NoAIMoveMode { get; set; }
    public static bool IgnoreGuildUnlockDataStatus { get; set; }
    public static bool LoadedLinkedAccount { get; set; }
    public static float ControllerMapHighlightSensitivity { get; set; }

    /// <summary>
    /// Receives the server's list of completed-task rewards. UpdateTasks raises the event once per
    /// user-data update that carries rewards.
    /// </summary>
    public delegate void TaskCompletedRewardEvent(TaskCompleteData[] taskRewardsUnlockData);

    /// <summary>
    /// Both events start with an empty handler so they can be invoked without a null check.
    /// OnGotMail is raised from UpdateMail only when the new-mail flag turns on.
    /// </summary>
    public event TaskCompletedRewardEvent OnTaskRewardsGained = (TaskCompleteData[] a) => { };
    public event Action OnGotMail = () => { };

	public float SafeAdjustLR;
	public float SafeAdjustTB;

	[Tooltip("Length should match MouseCursorMode.Count enum. First entry should be null, as setting the cursor to null should return the cursor to the default.")]
	public Texture2D[] MouseCursorTextures;

    /// <summary>
    /// The hero getters return placeholder values ("?", 0, or 100 for the XP range) while no user
    /// data is loaded, so UI bindings can read them before login without failing.
    /// </summary>
    public string HeroName { get { return UserData == null ? "?" : UserData.Name; } }
    public int HeroLevel { get { return UserData == null ? 0 : UserData.Level; } }
    public int HeroLevelMin { get { return 0; } }
	public int HeroLevelMax { get { return 20; } }
	/// <summary>
	/// XP inside the current level is counted from the previous glory target. For example,
	/// GloryTargetPrev 100, GloryTargetNext 250 and Glory 160 give 60 here against a range of 150
	/// from HeroLevelMaxXP.
	/// </summary>
	public int HeroLevelXP { get { return UserData == null ? 0 : UserData.Glory - UserData.GloryTargetPrev; } }
	public int HeroLevelMinXP { get { return UserData == null ? 0 : 0; } }
	public int HeroLevelMaxXP { get { return UserData == null ? 100 : UserData.GloryTargetNext - UserData.GloryTargetPrev; } }
    public int HeroChampionClassLevelMin { get { return 0; } }
	public int Gold { get { return UserData == null ? 0 : UserData.Gold; } }
	public int Gems { get { return UserData == null ? 0 : UserData.Gems; } }
	public int Souls { get { return UserData == null ? 0 : UserData.Souls; } }
	public int Glory { get { return UserData == null ? 0 : UserData.Glory; } }
	/// <summary>
	/// Two separate null checks: no user data, or user data without a weekly-token record, both
	/// give 0.
	/// </summary>
	public int WeeklyTokens { get { return UserData == null ? 0 : UserData.WeeklyTokens == null ? 0 : UserData.WeeklyTokens.Amount; } }
	public int SoulforgeLevel { get { return UserData == null ? 0 : UserData.SoulforgeLevel; } }

	public int JewelDiamond { get { return UserData == null ? 0 : UserData.Diamonds; } }
	public int JewelShards { get { return UserData == null ? 0 : UserData.JewelShards; } }
	/// <summary>
	/// Each jewel getter first checks that the array is long enough for its own slot. With a
	/// three-entry Jewels array, Jewel0 to Jewel2 return entries and Jewel3 to Jewel5 return 0
	/// instead of throwing.
	/// </summary>
	public int Jewel0 { get { return UserData == null || UserData.Jewels == null || UserData.Jewels.Length < 1 ? 0 : UserData.Jewels[0]; } }
	public int Jewel1 { get { return UserData == null || UserData.Jewels == null || UserData.Jewels.Length < 2 ? 0 : UserData.Jewels[1]; } }
	public int Jewel2 { get { return UserData == null || UserData.Jewels == null || UserData.Jewels.Length < 3 ? 0 : UserData.Jewels[2]; } }
	public int Jewel3 { get { return UserData == null || UserData.Jewels == null || UserData.Jewels.Length < 4 ? 0 : UserData.Jewels[3]; } }
	public int Jewel4 { get { return UserData == null || UserData.Jewels == null || UserData.Jewels.Length < 5 ? 0 : UserData.Jewels[4]; } }
	public int Jewel5 { get { return UserData == null || UserData.Jewels == null || UserData.Jewels.Length < 6 ? 0 : UserData.Jewels[5]; } }

	public int DelveAttempts { get { return UserData == null ? 0 : UserData.DelveAttempts; } }
	public int ChaosShards { get { return UserData == null ? 0 : UserData.ChaosShards; } }

    /// <summary>
    /// Wins come from the progress record of the hero's current class through GetClassProgress. The
    /// result is 0 when there is no user data or no progress record.
    /// </summary>
    public int HeroClassProgress { get { if (UserData != null) { var prog = UserData.GetClassProgress(); if (prog != null) return prog.Wins; } return 0; } }
    public int HeroClassMin { get { return 0; } }
    /// <summary>
    /// Uses 250 as the ceiling until an economy model has been assigned.
    /// </summary>
    public int HeroClassMax { get { if (EconomyModel != null) return EconomyModel.MaxHeroClassWins; else return 250; } }
    public int HeroClassLevel
    {
        get
        {
            // A level is reported only when the hero has a class and a progress record; otherwise
            // the result is 0. HeroChampionClassLevel below follows the same rule for the champion
            // level.
            if (UserData != null && UserData.HasClass()) { var prog = UserData.GetClassProgress(); if (prog != null) return prog.Level; }
            return 0;
        }
    }

	/// <summary>
	/// Shows the localized name of UserData.RecentClass. The "[NO_CLASS]" text is used when there
	/// is no user data, no class, no world data, or a class code that WorldData does not know.
	/// </summary>
	public string HeroClassName { get { if (UserData != null && UserData.HasClass() && this.WorldData != null && this.WorldData.GetHeroClass(UserData.RecentClass) != null) return LocalizationMgr.GetText(this.WorldData.GetHeroClass(UserData.RecentClass).Name); else return LocalizationMgr.GetText("[NO_CLASS]"); } }

    public int HeroChampionClassLevel
    {
        get
        {
            if (UserData != null && UserData.HasClass()) { var prog = UserData.GetClassProgress(); if (prog != null) return prog.ChampionLevel; }
            return 0;
        }
    }
    /// <summary>
    /// The champion maximum is the last entry of ChampionMilestoneLevels, so {10, 50, 100} gives
    /// 100. The value 100 is also returned when the array is null.
    /// </summary>
    public int HeroChampionClassLevelMax { get { if (EconomyModel.ChampionMilestoneLevels != null) { return EconomyModel.ChampionMilestoneLevels[EconomyModel.ChampionMilestoneLevels.Length - 1]; } return 100; } }

	public int TotalKeys
	{
		get
		{
			if (UserData == null)
				return 0;
			int totalKeys = 0;
			// Adds the counts of every key type. For example, KeyTypes {3, 0, 2} gives 5.
			foreach (int keyCount in UserData.KeyTypes)
				totalKeys += keyCount;
			return totalKeys;
		}
	}

	public URLRequestManager URLRequests;
	public GWLoaderMgr Loaders;
	public GWWorldLoader WorldLoader;
	public GWShopDataLoader ShopDataLoader;
	public GWLoginLoader LoginLoader;
	public WorldData WorldData;
	public GWTroopDataMgr TroopDataMgr;
	public GWShopDataMgr ShopDataMgr;
	public GWTroopImageMgr TroopImageMgr;
	public CloudDataMgr CloudDataMgr;
	public KingdomDataMgr KingdomDataMgr;
	public QuestDataMgr QuestDataMgr;
	public GWTrophyMgr TrophyMgr;
	public RichPresenceMgr RichPresenceMgr;
	public TraitMgr TraitsMgr;
	public TeamBonusMgr TeamBonusMgr;
	public VIPDataMgr VIPDataMgr;
	public SaltyBetMgr SaltyBetMgr;
	public PetDataMgr PetDataMgr;
	public RoomDataMgr RoomDataMgr;
	public WebViewMgr WebViewMgr;
	public GWEmojiMgr EmojiMgr;

	public Credentials UserCredentials;

    private GWUserData _UserData;
    /// <summary>
    /// SetUserDataCoroutine holds the coroutine that is still in flight, so overlapping
    /// SetUserData(object) calls get back the same one. SetUserDataRunning tells SetUserData
    /// whether that coroutine already finished during StartCoroutine.
    /// </summary>
    private UnityEngine.Coroutine SetUserDataCoroutine;
    private bool SetUserDataRunning;
    private GWUserData _PvPUserData;
    private UnityEngine.Coroutine pvpCountdownTimer;
	public int PvPGoldToWin;
	public int PvPTrophiesToWin;
	public float MostRecentServerTimeRealTime { get; set; }
	public long MostRecentServerTime { get; set; }
    /// <summary>
    /// Extrapolates the server clock in milliseconds from the last sync using Unity real time,
    /// which ignores Time.timeScale. For example, a server time of 1,000,000 ms synced 2.5 s ago
    /// gives 1,002,500.
    /// </summary>
    public long CurrentServerTime { get { return MostRecentServerTime + (long)((Time.realtimeSinceStartup - MostRecentServerTimeRealTime) * 1000); } }
	/// <summary>
	/// Both fields must be written together; otherwise CurrentServerTime would add real-time drift
	/// to the wrong base. The UserData setter calls this with every new user data's ServerTime.
	/// </summary>
	public void UpdateServerTime(long serverTime) { MostRecentServerTimeRealTime = Time.realtimeSinceStartup; MostRecentServerTime = serverTime; }
	public DateTime ServerTime { get { var tempTime = TimeUtil.EpochToDateTime(Inst.CurrentServerTime, true); return tempTime; } }
	public bool PuzzleHints { get; set; }
	public bool ShowManaValues { get; set; }
	public bool HideFacebook { get; set; }
	public bool UseVibration { get; set; }
	public bool ShowWorldMapChatPopups { get; set; }
	public bool OnlyShowSystemChatMessages { get; set; }
	public bool ShowNewGlobalChatNotificationIcon { get; set; }
	public bool ShowNewGuildChatNotificationIcon { get; set; }
    public bool HasRated { get; set; }
    public bool HasGameLoaded { get; set; }
    public bool Dirty;

	public float ChatInactiveFadeAmount { get; set; }
	public Vector2 ChatCachedPosition { get; set; }
	public Vector2 ChatCachedSize { get; set; }
	public int ChatFontSize { get; set; }
	public ChatUserInfo[] ChatBlockedByList { get; set; }

	public GWGrowthPack[] GrowthPacks { get; set; }
	public long LastKingdomCollectionTime { get; set; }

	public long NextRefreshTime { get; set; }
	public bool AllowAccountCopying { get; set; }
    public bool HasEverStartedSaltyBet { get; set; }

	public void NullifyUserData()
	{
		// this will cause almost everything to throw null references. use with caution.
		_UserData = null;
		// The private backing fields are cleared directly because the UserData and PvPUserData
		// setters return early on null. GuildData goes through its setter, which skips
		// consolidation when the new value is null.
		_PvPUserData = null;
		GuildData = null;
		WorldData = null;
		_CurrentBattle = null;
	}

	public GWUserData UserData
	{
		get { return _UserData; } 
        private set
        {
            // A null assignment is ignored and keeps the current data. To clear user data, use
            // ResetUserData or NullifyUserData.
            if (value == null) { return; }
            GWUserData old = _UserData;
            _UserData = value;
            // Links are rebuilt before anything else reads the object. The embedded server time
            // then resyncs CurrentServerTime.
            _UserData.UpdateLinks();
            UpdateServerTime(_UserData.ServerTime);
			// Marking the data dirty makes Update raise OnUserDataChanged on the next frame.
			// Several assignments within one frame produce a single event.
			_UserData.Dirty = true;

			// Only the first user data after LastKingdomCollectionTime is zero seeds this value.
			// Later updates leave it alone, so a value set elsewhere is not overwritten by the
			// server's copy.
			if(LastKingdomCollectionTime == 0)
				LastKingdomCollectionTime = _UserData.LastCollectTime;

			// Consolidation runs before the diff handlers, so tasks, achievements and mail compare
			// the old object against the already-consolidated new one.
			_UserData.ConsolidatePreviousData(old);

			UpdateTasks(old, _UserData);
			UpdateAchievements(old, _UserData);
			UpdateMail(old, _UserData);

            // Compares against the Version string read by UpdateVersion, which is "Unknown" when
            // the Version resource is missing.
            if (_UserData.IsNewVersionAvailable(Version))
			{
				GoWApplication.ShowNewVersionAvailableDialog();
			}
		}
	}

	/// <summary>
	/// StartCoroutine runs the coroutine until its first yield. On the inline path SetUserDataAsync
	/// finishes immediately, so SetUserDataRunning is already false and nothing is stored. On the
	/// threaded path it yields, the flag stays true, and later callers get this same coroutine
	/// until it clears the field. The argument is turned into a string with SafeToString.
	/// </summary>
	public UnityEngine.Coroutine SetUserData(object newUserDataJsonString)
	{
		if(SetUserDataCoroutine == null)
		{
			SetUserDataRunning = true;
			UnityEngine.Coroutine started = StartCoroutine(SetUserDataAsync(newUserDataJsonString.SafeToString()));
			if (SetUserDataRunning)
				SetUserDataCoroutine = started;
			return started;
		}

		return SetUserDataCoroutine;
	}

	public System.Collections.IEnumerator SetUserDataAsync(string newUserDataJsonString)
	{
		// Features is null before configuration has loaded; in that case the inline path is taken.
		if (Features != null && Features.DeserializeJSONThreaded)
		{
			// The job deserializes on a worker thread and hands the result to QueueSetUserData.
			// Precedence makes the loop wait while the job is still running or while any queued
			// main-thread action is left.
			ThreadedJob updateJob = UpdateUserDataThreadedJob.DeserializeNewUserData(newUserDataJsonString, QueueSetUserData);
			
			while(updateJob != null && !updateJob.IsDone || MainThreadActions.Count > 0)
				yield return null;
		}
		else
		{
			// The inline path deserializes onto a clone, or onto a fresh object when none is
			// loaded. The current UserData therefore stays untouched until SetUserData assigns the
			// result and it becomes the "old" side of the diffs.
			GWUserData userData = UserData != null ? UserData.CloneUserData() : null;
			if (userData == null)
				userData = new GWUserData();
			HelperFunctions.DeserializeVariables<GWUserData>(ref userData, newUserDataJsonString);
			SetUserData(userData);
		}
		// Clearing both flags lets the next SetUserData(object) call start a new coroutine instead
		// of returning a finished one.
		SetUserDataRunning = false;
		SetUserDataCoroutine = null;
	}

	//Main thread queue
	private void QueueSetUserData(GWUserData newUserData)
	{
		// The assignment is wrapped instead of being done directly because the setter raises
		// events, opens dialogs and touches Unity objects, all of which must happen on the main
		// thread that drains this queue.
		MainThreadActions.Enqueue(() => SetUserData(newUserData));
	}

	public void SetUserData(GWUserData newUserData)
	{
		UserData = newUserData;
	}

    public void SetUMGRestricted(bool value)
    {
        // The local flag changes at once while the loader request continues in the coroutine;
        // UserData must already be loaded.
        StartCoroutine(OnSetUMGRestricted(value));
		UserData.UGMRestricted = value;
    }

    IEnumerator OnSetUMGRestricted(bool value)
    {
        // The loader is looked up by type from GWLoaderMgr. Its flag is set before Load so the
        // request carries the new value.
        GWUMGRestrictedLoader umgLoader = GWLoaderMgr.Inst.GetLoader(typeof(GWUMGRestrictedLoader)) as GWUMGRestrictedLoader;
        umgLoader.UGMRestricted = value;
        yield return umgLoader.Load();
    }

	void UpdateTasks(GWUserData oldData, GWUserData newData)
	{
		// The diff needs world data and both snapshots, so the first user data after login never
		// triggers task rewards.
		if(Inst.WorldData == null || oldData == null || newData == null)
			return;

		// Rewards are delivered once. After the handlers run, TaskRewardsData is nulled and the
		// "clear_task_rewards" action is sent, so the same rewards are not raised again on the
		// next update.
		if(newData.TaskRewardsData != null && OnTaskRewardsGained != null && newData.TaskRewardsData.Length > 0)
		{
			OnTaskRewardsGained(newData.TaskRewardsData);
			newData.TaskRewardsData = null;
			GWSimpleLoader.LoadAction("clear_task_rewards");
		}

		// The StartUserUpdateChanges flag is raised only around LoadTaskData, so TaskManager can
		// tell that this reload comes from a user-data update; it is lowered right afterwards.
		TaskManager.Inst.StartUserUpdateChanges = true;
		TaskManager.Inst.LoadTaskData();
		TaskManager.Inst.StartUserUpdateChanges = false;
	}

	public void UpdateAchievements(GWUserData oldData, GWUserData newData)
	{
        // Nothing is checked until HasGameLoaded is set, so user data applied during loading
        // updates no achievements.
        if (HasGameLoaded == false) { return; }
        if (newData == null) { return; }
		
        // oldData may be null here, for example on the first assignment; it is passed through as
        // is.
        newData.CheckTroopAchievements(oldData);

		//Kingdom achievement
		int kp = newData.GetMaximumKingdomPower();
		// Both achievements receive the same maximum kingdom power, computed once from the new
		// data.
		PlatformIndependent.AchievementManager.UpdateAchievementStatic(23, kp);
		PlatformIndependent.AchievementManager.UpdateAchievementStatic(46, kp);
		
		//This one has it's own special call, as it also will award a trophy.
		if (oldData != null && newData.HasIncreasedKingdomPower(oldData))
			GWTrophyMgr.Inst.AwardKingdomPowerAward(kp);
		
		//Social achievement
		newData.CheckSocialAchievements();
	}

	private void UpdateMail(GWUserData oldData, GWUserData newData)
	{
		if (oldData == null || newData == null || OnGotMail == null)
			return;
		
		// Only the change from no new mail to new mail raises the event; mail already flagged in
		// the old data does not raise it again.
		if (!oldData.HasNewMail && newData.HasNewMail)
			OnGotMail();
	}
    
    /// <summary>
    /// Unlike NullifyUserData, this clears only the user data and leaves PvP, guild, world and
    /// battle state in place.
    /// </summary>
    public void ResetUserData()
    {
        _UserData = null;
    }

    public void ResetPVPData()
    {
        // Clears only the NameCode of the current PvP data and assumes that data exists; Init
        // gives PvPUserData a starting value.
        _PvPUserData.NameCode = null;
    }

	public GWUserData[] RankedOpponents { get; set; }
	public GWUserData[] CasualOpponents { get; set; }
	public LeaderboardEntry[] Leaderboard { get; set; }
	public LeaderboardEntry HeroLeaderboardEntry { get; set; }
	public BattleLogEntry[] BattleLogs { get; set; }
	public bool ForcePvPUpdate { get; set; }
	public int EventKingdomId { get; set; }

	public GWUserData PvPUserData
	{
		get { return _PvPUserData; }
		set
		{
            // A null opponent is ignored and the previous one stays.
            if (value == null) { return; }
            // Strip old kingdoms IDs (temporarily)
            if (value.HomeKingdomId == 3031 || value.HomeKingdomId == 3032) { value.HomeKingdomId = 3000; }
            if (value.CurrentKingdomId == 3031 || value.CurrentKingdomId == 3032) { value.CurrentKingdomId = 3000; }
            // switch over
            _PvPUserData = value;
			_PvPUserData.UpdateLinks();
			// Nullable server values fall back to 0 when the server omits them.
			PvPGoldToWin = _PvPUserData.GoldToWin.GetValueOrDefault();
			PvPTrophiesToWin = _PvPUserData.TrophiesToWin.GetValueOrDefault();
		}
	}

	public bool IsPvPUpdateRequired()
	{
		// A PvP refresh is needed when no countdown is running (before the first one, after it
		// expires, or after ResetPvPData) or when ForcePvPUpdate is set.
		return pvpCountdownTimer == null || ForcePvPUpdate;
	}

	public void StartPvPUpdateRequiredTimer()
	{
		// Stopping any running timer first ensures only one countdown exists at a time.
		ResetPvPData();
		pvpCountdownTimer = Inst.StartCoroutine(PvPUpdateRequiredTimerCoroutine());
	}

	public void ResetPvPData()
	{
		ForcePvPUpdate = false;
		if (pvpCountdownTimer != null)
		{
			// Stops the coroutine on Inst, the same object that started it in
			// StartPvPUpdateRequiredTimer.
			Inst.StopCoroutine(pvpCountdownTimer);
			pvpCountdownTimer = null;
		}
	}

	IEnumerator PvPUpdateRequiredTimerCoroutine()
	{
		// The delay comes from the economy model in seconds. When it has passed, ResetPvPData
		// clears the handle so IsPvPUpdateRequired becomes true again.
		int delayAmount = EconomyModel.PVPData_Refresh_Time;

		yield return new WaitForSeconds(delayAmount);

		ResetPvPData();
	}

	public GuildRank[] GuildRanks { get; set; }

	public Features Features { get; set; }

    public LoginCalendarData[] DailyLoginCalendarData { get; set; }

	public KingdomLink[] KingdomLinks { get; set; }

    public CalloutData[] _ContentCallouts;
	public string CalloutTypeToShow;

	/// <summary>
	/// FixupData runs on every assignment, so the value must be non-null.
	/// </summary>
	public GWEconomyModel EconomyModel {
		get { return _EconomyModel; }
		set
		{
			_EconomyModel = value;
			_EconomyModel.FixupData();
		}
	}


	private NewsData[] _CommunityNews;
	public NewsData[] CommunityNews {
		get { return _CommunityNews; }
		set { _CommunityNews = value; }
	}
	/// <summary>
	/// Returns the first sale-event news item, in array order, that passes IsItemValid. Returns
	/// null when none passes or no news has been loaded.
	/// </summary>
	public NewsData GetCurrentEventNewsItem()
	{
		NewsData newsData = null;
		if (_CommunityNews != null)
		{
			for (int i = 0; i < _CommunityNews.Length; i++)
			{
				if (_CommunityNews[i].NewsType == NewsItemElement.NewsItemType.SaleEvent)
				{
                    if (_CommunityNews[i].IsItemValid ())
                    {
                        newsData = _CommunityNews[i];
                        break;
                    }
				}
			}
		}
		return newsData;
	}

	private EventData[] _EventList;
	public EventData[] EventList
	{
		get { return _EventList; }
		set { _EventList = value; }
	}
	/// <summary>
	/// Returns the first event of the requested type in list order, or null.
	/// </summary>
	public EventData GetEventDataByType(EventData.Type type)
	{
		if (_EventList == null)
			return null;
		for (int i = 0; i < _EventList.Length; i++)
		{
			if (_EventList[i].GetEventType == type)
				return _EventList[i];
		}
		return null;
	}

	public bool DoesKillingTroopGiveEventPoint(int troopId, bool? isPvP = null, bool? isExplore = null)
	{
		// The id overloads look up troop progress through UserData, so user data must be loaded.
		GWTroopDataProgress tempTroopProgress = UserData.GetTroopProgress(troopId);
		return DoesKillingTroopGiveEventPoint(tempTroopProgress, isPvP, isExplore);
	}

	public bool DoesKillingTroopGiveEventPoint(GWTroopDataProgress troopProgress, bool? isPvP = null, bool? isExplore = null)
	{
		// Null arguments fall back to the current battle. PvP counts only when not training, and
		// Explore only in Explore mode; an explicit true or false overrides both.
		bool checkIsPvP = isPvP.GetValueOrDefault(BattleMode == BattleModes.PvP && !IsTraining);
		bool checkIsExplore = isExplore.GetValueOrDefault(BattleMode == BattleModes.Explore);
		return DoesFunctionGiveEventPoint(troopProgress, checkIsPvP, checkIsExplore, CheckEventKillingTroop);
	}

	/// <summary>
	/// A check that decides whether one event point condition matches a troop; the kill and summon
	/// variants below plug into DoesFunctionGiveEventPoint.
	/// </summary>
	public delegate bool EventPointCheckFunction(EventData.RewardDisplay checkCondition, GWTroopDataProgress troopProgress);

	public bool DoesSummonTroopGiveEventPoint(int troopId, bool? isPvP = null, bool? isExplore = null)
	{
		GWTroopDataProgress tempTroopProgress = UserData.GetTroopProgress(troopId);
		return DoesSummonTroopGiveEventPoint(tempTroopProgress, isPvP, isExplore);
	}

	public bool DoesSummonTroopGiveEventPoint(GWTroopDataProgress troopProgress, bool? isPvP = null, bool? isExplore = null)
	{
		bool checkIsPvP = isPvP.GetValueOrDefault(BattleMode == BattleModes.PvP && !IsTraining);
		bool checkIsExplore = isExplore.GetValueOrDefault(BattleMode == BattleModes.Explore);
		return DoesFunctionGiveEventPoint(troopProgress, checkIsPvP, checkIsExplore, CheckEventSummonTroop);
	}

	/// <summary>
	/// "kill_kingdom" expects a numeric Data string, parsed with the invariant culture; a
	/// non-numeric value makes int.Parse throw. "kill_color" uses DataInt cast to GemColor.
	/// </summary>
	private bool CheckEventKillingTroop(EventData.RewardDisplay checkCondition, GWTroopDataProgress troopProgress)
	{
        if (checkCondition.Type == "kill_type" && troopProgress.IsTroopType(checkCondition.Data))
            return true;
        if (checkCondition.Type == "kill_kingdom" && troopProgress.IsFromKingdom(int.Parse(checkCondition.Data, CultureInfo.InvariantCulture.NumberFormat)))
            return true;
        if (checkCondition.Type == "kill_color" && troopProgress.ManaColors().HasColor((GemColor)(checkCondition.DataInt)))
            return true;
		return false;
	}

	private bool CheckEventSummonTroop(EventData.RewardDisplay checkCondition, GWTroopDataProgress troopProgress)
	{
		// A plain "summon" condition matches any troop; "summon_type" also needs a matching troop
		// type.
		if (checkCondition.Type == "summon")
			return true;
		else if (checkCondition.Type == "summon_type" && troopProgress.IsTroopType(checkCondition.Data))
			return true;
		return false;
	}

	/// <summary>
	/// Returns true on the first match. The event must be a progress event with points and a
	/// difficulty the player meets, and it must be an all-mode event or match the PvP or Explore
	/// scope. Then any one of its point conditions must accept the troop.
	/// </summary>
	private bool DoesFunctionGiveEventPoint(GWTroopDataProgress troopProgress, bool isPvP, bool isExplore, EventPointCheckFunction checkFunction)
	{
		if (_EventList == null || troopProgress == null)
			return false;

		for (int i = 0; i < _EventList.Length; i++)
		{
			EventData thisEvent = _EventList[i];
			if (thisEvent.GetEventType == EventData.Type.ProgressEvent && thisEvent.Points != null && DoesDifficultyMatch(thisEvent.Difficulty, UserData.Difficulty) )
			{
				if (thisEvent.IsAllEvent() || (isPvP && thisEvent.IsPvPEvent()) || (isExplore && thisEvent.IsExploreEvent()))
				{
					for (int j = 0; j < thisEvent.Points.Length; j++)
					{
						if (checkFunction(thisEvent.Points[j], troopProgress))
							return true;
					}	
				}
			}
		}
		return false;
	}

    /// <summary>
    /// Maps a difficulty name to a level and passes when the player's difficulty is at least that
    /// level. For example, "warlord1" needs 2 or more, so difficulty 1 fails. A null or
    /// unrecognized name leaves int.MinValue, which every difficulty passes.
    /// </summary>
    public static bool DoesDifficultyMatch(string difficultyString, int checkDifficulty)
    {
		int diffNum = int.MinValue;
		switch(difficultyString){
		case "normal": diffNum = 0; break;
		case "hard": diffNum = 1; break;
		case "warlord1": diffNum = 2; break;
		case "warlord2": diffNum = 3; break;
		case "warlord3": diffNum = 4; break;
		case "warlord4": diffNum = 5; break;
		}
		return (checkDifficulty >= diffNum);
    }
	public int[] FestiveGems;
	public int[] GetCurrentFestiveGems()
	{
		// A null or empty list is replaced with a single 0, so callers always get at least one
		// entry.
		if (FestiveGems == null || FestiveGems.Length <= 0)
		{
			FestiveGems = new int[1];
			FestiveGems[0] = 0;
		}
		return FestiveGems;
	}
	public PuzzleGem.FestiveGem GetFestiveGem(int index = -1)
	{
		return (PuzzleGem.FestiveGem)GetFestiveGemInt(index);
	}
	public int GetFestiveGemInt(int index = -1)
	{
		int[] gemList = GetCurrentFestiveGems();
		// Any out-of-range index, including the default -1, picks a random entry; Random.Range
		// with ints excludes the upper bound. For example, {2, 4} with index 1 returns 4, and with
		// -1 returns 2 or 4.
		if (index < 0 || index >= gemList.Length)
			index = UnityEngine.Random.Range(0, gemList.Length);
		return gemList[index];
	}

	#region LiveEvents_CenteredCalloutData
	/// <summary>
	/// Slots are indexed by the integer value of LiveEventsData.EventType. The array starts with
	/// ten and grows on demand in SetLiveEventData.
	/// </summary>
	public LiveEventsData[] LiveEventsDataArray = new LiveEventsData[10];

	public LiveEventsData GetLiveEventData(LiveEventsData.EventType eventType)
	{
		return GetLiveEventData((int)eventType);
	}
	public LiveEventsData GetLiveEventData(int eventIndex)
	{
		// Out-of-range indexes return null instead of throwing.
		if (LiveEventsDataArray == null || eventIndex < 0 || eventIndex >= LiveEventsDataArray.Length)
			return null;
		return LiveEventsDataArray[eventIndex];
	}
	public LiveEventsData GetLiveEventDataFromId(int eventId)
	{
		if (LiveEventsDataArray == null)
			return null;
		// A linear search by event Id that skips empty slots; it returns the first slot whose Id
		// matches.
		for (int i = 0; i < LiveEventsDataArray.Length; i++)
		{
			var eventData = LiveEventsDataArray [i];
			if (eventData == null)
				continue;
			if (eventData.Id == eventId)
				return eventData;
		}
		return null;
	}
	public void SetLiveEventData(LiveEventsData data)
	{
		// The overload taking only data places the event in the slot given by its own Type.
		if (data == null)
			return;
		SetLiveEventData(data.Type, data);
	}
	public void SetLiveEventData(LiveEventsData.EventType eventType, LiveEventsData data)
	{
		SetLiveEventData((int)eventType, data);
	}
	public void SetLiveEventData(int eventIndex, LiveEventsData data)
	{
		if (data == null || eventIndex < 0)
			return;

		// The array grows to eventIndex + 1. For example, ten slots and eventIndex 12 become 13,
		// with entries 0 to 9 copied and 10 to 12 left null before the assignment.
		if (eventIndex >= LiveEventsDataArray.Length)
		{
			List<LiveEventsData> tempList = new List<LiveEventsData>();
			for (int i = 0; i <= eventIndex; i++)
			{
				LiveEventsData something = (i < LiveEventsDataArray.Length) ? LiveEventsDataArray[i] : null;
				tempList.Add(something);
			}
			LiveEventsDataArray = tempList.ToArray();
		}

		//Check for 'new version to avoid overlaps
		if (LiveEventsDataArray[eventIndex] != null && LiveEventsDataArray[eventIndex].Id != data.Id && !ShouldOverrideStartEndTimes(LiveEventsDataArray[eventIndex].StartDateMilliseconds, LiveEventsDataArray[eventIndex].EndDateMilliseconds, data.StartDateMilliseconds, data.EndDateMilliseconds))
			return;

		// Init runs only on accepted data. When the overlap check rejects a different event, the
		// existing slot keeps its event and the new object is never initialized.
		data.Init();
		LiveEventsDataArray[eventIndex] = data;
	}

	/// <summary>
	/// Decides whether a new event window replaces a different event in the same slot. With the
	/// server time at 1000: a new event ending at 900 is refused, and an existing event running 500
	/// to 1500 is kept. A new event running 800 to 1200 replaces one that has not started. When
	/// neither has started, the one that starts first wins.
	/// </summary>
	protected bool ShouldOverrideStartEndTimes(long existingStartTimeMS, long existingEndTimeMS, long newStartTimeMS, long newEndTimeMs)
	{
		long compareTime = CurrentServerTime;

		//The new event shouldn't be shown due to already being due to end
		if (newEndTimeMs < compareTime)
			return false;

		//The event we already have is active at the moment.
		if (existingStartTimeMS < compareTime && compareTime < existingEndTimeMS)
			return false;

		//The new event is the current event
		if (newStartTimeMS < compareTime && compareTime < newEndTimeMs)
			return true;

		// Time from now until each start; a negative span means that event has already started.
		long newEventStartTimeSpan = newStartTimeMS - compareTime;
		long existingEventStartTimeSpan = existingStartTimeMS - compareTime;

		//The new event is the next event , the old one overlaps into it
		if (existingEventStartTimeSpan > 0 && existingEventStartTimeSpan < newEventStartTimeSpan)
			return false;
		
		//The new event  is the event.
		return true;
	}
	
	/// <summary>
	/// A parallel array of start and end times indexed by EventType. It follows the same growth and
	/// overlap rules as LiveEventsDataArray, but its entries are stored without Init.
	/// </summary>
	public LiveEventsStartEndTime[] LiveEventsStartEndTimeArray = new LiveEventsStartEndTime[10];
	
	public LiveEventsStartEndTime GetLiveEventStartEndTime(LiveEventsData.EventType eventType)
	{
		return GetLiveEventStartEndTime((int)eventType);
	}
	public LiveEventsStartEndTime GetLiveEventStartEndTime(int eventIndex)
	{
		if (LiveEventsStartEndTimeArray == null || eventIndex < 0 || eventIndex >= LiveEventsStartEndTimeArray.Length)
			return null;
		return LiveEventsStartEndTimeArray[eventIndex];
	}
	public LiveEventsStartEndTime GetLiveEventStartEndTimeById(int id)
	{
		if (LiveEventsStartEndTimeArray == null)
			return null;
		for (int i = 0; i < LiveEventsStartEndTimeArray.Length; i++)
		{
			if (LiveEventsStartEndTimeArray[i] != null && LiveEventsStartEndTimeArray[i].Id == id)
				return LiveEventsStartEndTimeArray[i];
		}
		return null;
	}
	public void SetLiveEventStartEndTime(LiveEventsStartEndTime[] data)
	{
		if (data == null)
			return;
		// Entries are applied in array order, so two entries of the same type compete through the
		// overlap check just as separate calls would.
		for (int i = 0; i < data.Length; i++)
		{
			SetLiveEventStartEndTime(data[i]);
		}
	}
	public void SetLiveEventStartEndTime(LiveEventsStartEndTime data)
	{
		if (data == null)
			return;
		// The slot is the integer value of the entry's Type; negative values are ignored.
		int eventIndex = (int)data.Type;
		if (eventIndex < 0)
			return;

		if (eventIndex >= LiveEventsStartEndTimeArray.Length)
		{
			List<LiveEventsStartEndTime> tempList = new List<LiveEventsStartEndTime>();
			for (int i = 0; i <= eventIndex; i++)
			{
				LiveEventsStartEndTime something = (i < LiveEventsStartEndTimeArray.Length) ? LiveEventsStartEndTimeArray[i] : null;
				tempList.Add(something);
			}
			LiveEventsStartEndTimeArray = tempList.ToArray();
		}

		//Check for 'new version to avoid overlaps
		if (LiveEventsStartEndTimeArray[eventIndex] != null && LiveEventsStartEndTimeArray[eventIndex].Id != data.Id && !ShouldOverrideStartEndTimes(LiveEventsStartEndTimeArray[eventIndex].StartDateMilliseconds, LiveEventsStartEndTimeArray[eventIndex].EndDateMilliseconds, data.StartDateMilliseconds, data.EndDateMilliseconds))
			return;

		LiveEventsStartEndTimeArray[eventIndex] = data;
	}

	public string GetCurrentTroopTypeFilter()
	{
		// Event filters apply only while a known live event is being played. Otherwise the troop
		// type filter is "All" and the kingdom filter is -1.
		if (BattleMode == BattleModes.LiveEvents)
		{
			LiveEventsData lvData = GetLiveEventDataFromId(LiveEventId);
			if (lvData != null)
			{
				return lvData.GetTroopTypeFilterForEvent();
			}
		}
		return "All";
	}

	public int GetCurrentKingdomFilter()
	{
		if (BattleMode == BattleModes.LiveEvents)
		{
			LiveEventsData lvData = GetLiveEventDataFromId(LiveEventId);
			if (lvData != null)
			{
				return lvData.GetKingdomFilterForEvent();
			}
		}
		return -1;
	}

	public List<GemColor> GetCurrentManaColorFilter(out bool filterUseAllManaColors)
	{
		// Delve uses the mana colors of the defending team's banner kingdom, Tower of Doom uses
		// the event's single color, and any other mode returns null. The out flag is false on
		// every path.
		if (IsDelveMode())
		{
			List<GemColor> tempColors = new List<GemColor>(6);
			// With no defending team, or a banner kingdom that is not found, the delve list stays
			// empty.
			KingdomData kingdomData = (Inst.DefendingTeam != null) ? Inst.KingdomDataMgr.GetKingdomData(Inst.DefendingTeam.Banner) : null;
			// Counts up from GemColor.Blue while the integer value is below 6, testing each color
			// against the kingdom.
			for (GemColor i = GemColor.Blue; (int)i < 6; i++)
			{
				if (kingdomData != null && kingdomData.ManaColors.HasColor(i))
					tempColors.Add(i);
			}
			filterUseAllManaColors = false;
			return tempColors;
		}
		else if (IsTowerOfDoomMode())
		{
			List<GemColor> tempColors = new List<GemColor>();
			LiveEventsData lvData = GetLiveEventData(LiveEventsData.EventType.TowerOfDoom);
			if (lvData != null)
			{
				tempColors.Add((GemColor)(lvData.Color));
			}
			filterUseAllManaColors = false;
			return tempColors;
		}
		filterUseAllManaColors = false;
		return null;
	}

	public int CurrentDelveDataId { get; set; }

	public DelveDataProgress GetCurrentDelveDataProgress()
	{
		return GetDelveDataProgress(CurrentDelveDataId);
	}

	public DelveDataProgress GetDelveDataProgress(int delveId)
	{
		// Returns null when the dictionary is missing or holds no entry for the id.
		if (DelveDataProgressDictionary == null || !DelveDataProgressDictionary.ContainsKey(delveId))
			return null;
		return DelveDataProgressDictionary[delveId];
	}

	public void SetDelveData(int delveId, DelveDataProgress data)
	{
		// A null value is ignored. Otherwise the data is initialized and then replaces any entry
		// with the same id.
		if (data == null)
			return;
		data.Init();
		DelveDataProgressDictionary[delveId] = data;
	}
	public Dictionary<int, DelveDataProgress> DelveDataProgressDictionary = new Dictionary<int, DelveDataProgress>();

	public bool IsDelveActive(int delveId)
	{
		// A linear search of ActiveDelveIds; false while the array is null.
		return (ActiveDelveIds != null && (Array.FindIndex(ActiveDelveIds, el => el == delveId) >= 0));
	}
	public int[] ActiveDelveIds;

	/// <summary>
	/// The ref data caches the delve progress between calls, so a loop over stats looks it up once.
	/// Player index 1 reads the enemy bonuses, any other index the ally bonuses. The stat's integer
	/// value indexes that array, and any out-of-range value gives 0.
	/// </summary>
	public int GetCurrentDelveStat(int playerIndex, GuildWarsSentinelDisplay.SentinelType statType, ref object data)
	{
		if (IsDelveMode() == false)
			return 0;

		var tempData = data as DelveDataProgress;
		if (tempData == null)
		{
			tempData = GetCurrentDelveDataProgress();
			data = tempData;
		}

		if (tempData == null)
			return 0;

		int statIntType = (int)statType;
		int[] skillBonus = (playerIndex == 1) ? tempData.EnemySkillBonus : tempData.AllySkillBonus;
		if (skillBonus == null || statIntType < 0 || statIntType >= skillBonus.Length)
			return 0;
		
		return skillBonus[statIntType];
	}

	public CalloutData[] ContentCallouts
	{
		get { return _ContentCallouts; }
		set { _ContentCallouts = value; }
	}

	/// <summary>
	/// Get Team Bonuses for the current Game Mode
	/// </summary>
	/// <returns>The mode skill bonus.</returns>
	/// <param name="playerIndex">0 for player, 1 for AI</param>
	public List<TeamBonus> GetGameModeTeamBonus(int playerIndex)
	{
		List<TeamBonus> newTeamBonus = null;
		// Row 0 holds the live-event potion combat bonuses and row 1 the game-mode skill bonuses,
		// each ordered Attack, Health, Armor, Spell Power.
		int[][] allSkillBonuses = GetCurrentSkillBonuses(playerIndex);

		// Check existence of non-zero bonuses
		bool isAllEmpty = true;
		for (int i = 0; i < allSkillBonuses.Length; i++ )
		{
			if (allSkillBonuses[i].CountUpValues() > 0)
			{
				isAllEmpty = false;
				break;
			}
		}

		// Returns null, not an empty list, when CountUpValues reports nothing above zero in either
		// row.
		if (isAllEmpty)
			return newTeamBonus;

		newTeamBonus = new List<TeamBonus>();
		TeamBonus tempTeamBonus = new TeamBonus();
		// The kingdom shown on the bonus card starts at 3000. It is replaced by the live event's
		// kingdom, the Tower of Doom event's kingdom, or the player's current kingdom in Delve.
		int displayKingdomId = 3000;
		if (BattleMode == BattleModes.LiveEvents)
		{
			LiveEventsData lvData = GetLiveEventDataFromId(LiveEventId);
			if(lvData != null)
			{
				displayKingdomId = lvData.Kingdom;
			}

			// The potion card is added only in live events, and CreatePotionTeamBonus returns null
			// for an all-zero row, so it can be absent.
			tempTeamBonus = CreatePotionTeamBonus(allSkillBonuses[0], displayKingdomId);
			if (tempTeamBonus != null)
				newTeamBonus.Add(tempTeamBonus);
		}
		// The mode name builds the localization keys. Tower of Doom gives
		// "[BONUS_GAMEMODE_TOWEROFDOOM]", the Delve enemy side uses DELVE_ENEMY, and any other
		// mode leaves the name empty.
		string gameModeString = string.Empty;
		if (IsTowerOfDoomMode())
		{
			gameModeString = "TOWEROFDOOM";
			LiveEventsData lvData = GetLiveEventData(LiveEventsData.EventType.TowerOfDoom);
			if(lvData != null)
			{
				displayKingdomId = lvData.Kingdom;
			}
		}
		else if(IsDelveMode())
		{
			gameModeString = (playerIndex == 0) ? "DELVE" : "DELVE_ENEMY";
			displayKingdomId = UserData.CurrentKingdomId;
		}
		tempTeamBonus = CreateTeamBonus(allSkillBonuses[1], "[BONUS_GAMEMODE_" + gameModeString +"]", "[BONUS_GAMEMODE_DESCRIPTION_" + gameModeString +"]", "icon_bonuses_trooptype", displayKingdomId, "["+gameModeString+"]");
		if (tempTeamBonus != null)
			newTeamBonus.Add(tempTeamBonus);
		return newTeamBonus;
	}

	public static TeamBonus CreatePotionTeamBonus(int[] skillBonuses, int displayKingdomId)
	{
		return CreateTeamBonus(skillBonuses, "[BONUS_POTIONS]", "[BONUS_POTIONS_DESCRIPTION]", "icon_bonuses_kingdomlevel", displayKingdomId, "[POTIONS]");
	}
	
	public static TeamBonus CreateTeamBonus(int[] skillBonuses, string heading, string description, string icon, int displayKingdomId, string name)
	{
		// Needs at least four values with CountUpValues above zero; otherwise no card is created.
		if (skillBonuses == null || skillBonuses.Length < 4 || skillBonuses.CountUpValues() <= 0)
			return null;
		TeamBonus tempTeamBonus = new TeamBonus();
		tempTeamBonus.Heading = heading;
		tempTeamBonus.Description = description;
		tempTeamBonus.Icon = icon;
		
		KingdomData tempKingdomData = KingdomDataMgr.Inst.GetKingdomData(displayKingdomId);
		if (tempKingdomData != null)
			tempTeamBonus.DisplayKingdomFileBase = tempKingdomData.FileBase;
		
		tempTeamBonus.Data = new TeamBonusData();
		tempTeamBonus.Data.Name = name;
		// The indexes map to Attack 0, Health 1, Armor 2 and Spell Power 3, as in
		// GetCurrentSkillBonuses; the assignments are not written in index order.
		tempTeamBonus.Data.Armor = skillBonuses[2];
		tempTeamBonus.Data.Health = skillBonuses[1];
		tempTeamBonus.Data.Attack = skillBonuses[0];
		tempTeamBonus.Data.SpellPower = skillBonuses[3];
		return tempTeamBonus;
	}

	/// <summary>
	/// Gets the skill bonuses as a 2d array. Array is of size [2][4]. Index 0 is Combat Bonuses and Index 1 is Skill Bonuses
	/// Each has 4 entries for Attack, Health, Armor, and Spell Power respectively.
	/// </summary>
	/// <returns>The current skill bonuses.</returns>
	/// <param name="playerIndex">Player index.</param>
	public int[][] GetCurrentSkillBonuses(int playerIndex)
	{
		int[][] allCurrentSkillBonuses = new int[2][];
		int[] potionCombatStats = new int[4];
		int[] bonusSkillStats = new int[4];
		// One cache object is shared by both rows. The first lookup stores its event or delve
		// object, and later calls reuse it when its type fits or look up and overwrite it
		// otherwise.
		object unusedData = null;
		allCurrentSkillBonuses[0] = GetCurrentLiveEventPotionSkillBonuses(playerIndex, ref unusedData);
		
		for (int i = 0; i < potionCombatStats.Length; i++)
		{
			// Runs four times, once per row slot; each integer is cast to a SentinelType whose
			// values 0 to 3 must line up with Attack, Health, Armor and Spell Power.
			bonusSkillStats[i] = GetCurrentSkillBonus(playerIndex, (GuildWarsSentinelDisplay.SentinelType)i, ref unusedData);
		}
		allCurrentSkillBonuses[1] = bonusSkillStats;
		return allCurrentSkillBonuses;
	}

	private int GetCurrentSkillBonus(int playerIndex, GuildWarsSentinelDisplay.SentinelType statType, ref object data)
	{
		int skillBonus = 0;
		// Tower of Doom boons apply only to player 0, while Delve bonuses apply to both sides
		// through GetCurrentDelveStat.
		if(IsTowerOfDoomMode())
		{
			if (playerIndex == 0)
			{
				var tempData = data as LiveEventsData;
				if (tempData == null)
				{
					// When the cache does not hold a live-event object, the data is looked up in
					// slot 8 of LiveEventsDataArray.
					tempData = GetLiveEventData(8);
					data = tempData;
				}
				if (tempData != null)
					skillBonus += tempData.GetTowerOfDoomSkillBoon(statType);
			}
		}
		else if(IsDelveMode())
		{
			skillBonus += GetCurrentDelveStat(playerIndex, statType, ref data);
		}
		return skillBonus;
	}

	/// <summary>
	/// Gets the skill bonuses as an array
	/// Each has 4 entries for Attack, Health, Armor, and Spell Power respectively.
	/// </summary>
	/// <returns>The current skill bonuses.</returns>
	/// <param name="playerIndex">Player index.</param>
	public int[] GetCurrentLiveEventPotionSkillBonuses(int playerIndex, ref object data)
	{
		int[] bonusLiveEventPotionStats = new int[4];
		for (int i = 0; i < bonusLiveEventPotionStats.Length; i++)
		{
			bonusLiveEventPotionStats[i] = GetCurrentLiveEventPotionSkillBonus(playerIndex, i, ref data);
		}
		return bonusLiveEventPotionStats;
	}

	private int GetCurrentLiveEventPotionSkillBonus(int playerIndex, int statIndex, ref object data)
	{
		int skillBonus = 0;
		// Potion bonuses exist only in live events and only for player 0. The event is fetched by
		// LiveEventId and kept in the shared cache.
		if (BattleMode != BattleModes.LiveEvents)
			return skillBonus;

		var tempData = data as LiveEventsData;
		if (tempData == null)
		{
			tempData = GetLiveEventDataFromId(LiveEventId);
			data = tempData;
		}

		if (tempData != null && playerIndex == 0)
		{
			skillBonus += tempData.GetPotionSkillBonus(statIndex);
		}
		return skillBonus;
	}

	public int[] GetCurrentAffixes(int playerIndex)
	{
		List<int> tempAffixArray = new List<int>();
		// Delve affixes come first, the enemy's for index 1 and the ally's otherwise. Then player
		// 0 in a live event gets the event's potion affixes. An empty result becomes null.
		if (IsDelveMode())
		{
			DelveDataProgress tempData = GetCurrentDelveDataProgress();
			if (tempData != null)
				tempAffixArray.AddRange((playerIndex == 1) ? tempData.EnemyAffixes : tempData.AllyAffixes);
		}
		if (BattleMode == BattleModes.LiveEvents)
		{
			LiveEventsData lvData = GetLiveEventDataFromId(LiveEventId);
			if (playerIndex == 0 && lvData != null && lvData.PotionAffixes != null && lvData.PotionAffixes.Length > 0)
			{
				tempAffixArray.AddRange(lvData.PotionAffixes);
			}
		}
		if(tempAffixArray.Count > 0)
		{
			return tempAffixArray.ToArray();
		}
		return null;
	}

	public string[] GetCurrentGlobalTraits(int playerIndex, bool includePotions = true)
	{
		List<string> tempTraitArray = new List<string>();
		if (IsDelveMode())
		{
			DelveDataProgress tempData = GetCurrentDelveDataProgress();
			if (tempData != null)
				tempTraitArray.AddRange((playerIndex == 1) ? tempData.EnemyTraits : tempData.AllyTraits);
		}
		// Follows the same pattern as GetCurrentAffixes. Passing includePotions false leaves the
		// live-event potion traits out even for player 0.
		if (BattleMode == BattleModes.LiveEvents && includePotions && playerIndex == 0)
		{
			string[] potionTraitArray = GetCurrentLiveEventPotionTraits();
			if (potionTraitArray != null && potionTraitArray.Length > 0)
			{
				tempTraitArray.AddRange(potionTraitArray);
			}
		}
		if(tempTraitArray.Count > 0)
		{
			return tempTraitArray.ToArray();
		}
		return null;
	}
	
	public string[] GetCurrentLiveEventPotionTraits()
	{
		// Returns null instead of an empty array when the current event has no potion traits.
		LiveEventsData lvData = GetLiveEventDataFromId(LiveEventId);
		if (lvData != null && lvData.PotionTraits != null && lvData.PotionTraits.Length> 0)
		{
			return lvData.PotionTraits;
		}
		return null;
	}
	#endregion	// LiveEvents_CenteredCalloutData

	private MessageMgr _MessageMgr;
	public MessageMgr MessageMgr
	{
		get { return _MessageMgr; }
		// Localization is applied on every assignment, so the value must be non-null.
		set { _MessageMgr = value; _MessageMgr.ApplyLocalization(); }
	}

	private Dictionary<int, ChestData> _Chests;
	public Dictionary<int, ChestData> Chests
	{
		get { return _Chests; }
		set { _Chests = value; }
	}

    private GuildData _GuildData;
    /// <summary>
    /// When both the old and the new guild data are non-null, ConsolidateOldData merges the
    /// previous object into the new one; assigning null, or the first assignment, skips it.
    /// </summary>
    public GuildData GuildData { get { return _GuildData; } set { var oldData = _GuildData; _GuildData = value; if (oldData != null && _GuildData != null) _GuildData.ConsolidateOldData(oldData); } }

    private GuildWarsDataClass _GuildWarsData;
    public GuildWarsDataClass GuildWarsData { get { return _GuildWarsData; } set { _GuildWarsData = value; } }

	private DungeonData _DungeonData;
	public DungeonData DungeonData { get { return _DungeonData; } set { _DungeonData = value; } }
	
	private DungeonDataSmall _DungeonDataSmall;
	public DungeonDataSmall DungeonDataSmall { get { return _DungeonDataSmall; } set { _DungeonDataSmall = value; } }

	private bool _ShowRatePrompt;
	public bool ShowRatePrompt { get { return _ShowRatePrompt; } set { _ShowRatePrompt = value; } }

	private int _ShowAlertPromptAtLevel;
	public int ShowAlertPromptAtLevel { get { return _ShowAlertPromptAtLevel; } set { _ShowAlertPromptAtLevel = value; } }

    public string GuildName { get { return GuildData == null ? string.Empty : GuildData.Name; } }
    /// <summary>
    /// The user's guild rank is 1-based, so one is subtracted to index the title list, and the
    /// title variant follows the hero's gender. UserData must be loaded whenever guild data is
    /// present.
    /// </summary>
    public string GuildRankTitle { get { if (GuildData == null) { return string.Empty; } string titleEntry = GuildData.GetGuildRankTitleName(UserData.GuildRank - 1, UserData.Gender);  return LocalizationMgr.Inst.GetEntry(titleEntry); ; } }

	public int GuildMemberCount { get { return GuildData == null ? 0 : GuildData.TotalMembers; } }
	public int GuildMaxMemberCount { get { return GuildData == null ? 0 : GuildData.GetMaxMembers(); } }
    public int GuildLevel { get { return GuildData == null ? 0 : GuildData.Level; } }
	public float GuildLevelProgress { get { return GuildData == null ? 0f : GuildData.GetLevelProgress(); } }
	public float GuildMinLevelProgress { get { return 0f; } }
	public float GuildMaxLevelProgress { get { return 100f; } }
	/// <summary>
	/// Produces text such as "XP: 40/100" with a localized label, or "0/0" without a guild.
	/// </summary>
	public string GuildLevelXPProgressString { get { return GuildData == null ? "0/0" : string.Format("{0}: {1}/{2}", LocalizationMgr.GetText("[XP]"), GuildData.GetXpLevelProgress(), GuildData.GetXPForNextLevel()); } }
	/// <summary>
	/// Returns 0 when there is no guild or no league data.
	/// </summary>
	public int GuildRank { get { return GuildData == null || GuildData.LeagueData == null ? 0 : GuildData.LeagueData.Rank; } }

	public string InviteCode { get { return UserData == null ? string.Empty : UserData.NameCode; } }
	public int GuildSeals { get { return UserData == null ? 0 : UserData.Seals; } }

	/// <summary>
	/// Unlock rewards are pushed onto a stack, so the newest is on top. CachedUnlockList is the
	/// merged, sorted view that CacheUnlockData builds from it.
	/// </summary>
	private Stack<UnlockData> _UnlockData = new Stack<UnlockData>();
	private List<UnlockData> _CachedUnlockList = new List<UnlockData>();
	public Stack<UnlockData> UnlockData { get { return _UnlockData; } }
	public List<UnlockData> CachedUnlockList { get { return _CachedUnlockList; } }

	/// <summary>
	/// One merge rule for unlock rewards. ShouldCollapseFunc selects the entries the rule covers,
	/// and FindCollapsibleEntry finds an already collected entry to merge into (null means entries
	/// are never merged). ShouldCollapseAmounts adds the Amount fields, and DoSpecialCollapseFunc
	/// merges type-specific counts.
	/// </summary>
	private class FunctionsForUnlockCollapsing{
		public Predicate<UnlockData> ShouldCollapseFunc;
		public Func<UnlockData, UnlockData, bool> FindCollapsibleEntry;
		public bool ShouldCollapseAmounts = true;
		public Action<UnlockData, UnlockData> DoSpecialCollapseFunc;

		/// <summary>
		/// The merged entry is marked new if either entry was new, and the amounts are summed.
		/// </summary>
		public static Action<UnlockData, UnlockData> CollapseUnlockAmounts = delegate (UnlockData entry, UnlockData existingEntry) {
			GWGameState.CheckForNewFlag(existingEntry, entry);
			existingEntry.Amount += entry.Amount;
		};

		/// <summary>
		/// Merges on ListType equality; the jewel, shard and diamond rules use this so that
		/// different jewel kinds stay separate.
		/// </summary>
		public static Func<UnlockData, UnlockData, bool> CompareUnlocksByListType = delegate (UnlockData entry, UnlockData existingEntry) {
			return (entry.ListType == existingEntry.ListType);
		};
	}

	/// <summary>
	/// Rules are tested in list order and the first whose ShouldCollapseFunc matches decides, so an
	/// entry with a TroopId is handled by the troop rule even if it also has a reward type. Troops
	/// merge by TroopId, adding Amount and TroopAmount. Runes merge by RuneId, adding RuneAmount.
	/// Jewel amounts, shards and diamonds merge by ListType and add their own counts. Weapon and
	/// orb entries never merge.
	/// </summary>
	private List<FunctionsForUnlockCollapsing> CollapseData = new List<FunctionsForUnlockCollapsing>(){
		// Currency
		new FunctionsForUnlockCollapsing(){ ShouldCollapseFunc = delegate(UnlockData entry) {
			// Currency and each key type merge only with entries of the identical ListType. For
			// example, gold rewards of 50 and 30 become one gold entry of 80.
			return entry.ListType == "[GOLD]";
		}, FindCollapsibleEntry = delegate(UnlockData entry, UnlockData existingEntry) {
			return entry.ListType == "[GOLD]" && existingEntry.ListType == "[GOLD]";
		}, DoSpecialCollapseFunc = null},
		new FunctionsForUnlockCollapsing(){ ShouldCollapseFunc = delegate(UnlockData entry) {
			return entry.ListType == "[SOULS]";
		}, FindCollapsibleEntry = delegate(UnlockData entry, UnlockData existingEntry) {
			return entry.ListType == "[SOULS]" && existingEntry.ListType == "[SOULS]";
		}, DoSpecialCollapseFunc = null},
		new FunctionsForUnlockCollapsing(){ ShouldCollapseFunc = delegate(UnlockData entry) {
			return entry.ListType == "[GLORY]";
		}, FindCollapsibleEntry = delegate(UnlockData entry, UnlockData existingEntry) {
			return entry.ListType == "[GLORY]" && existingEntry.ListType == "[GLORY]";
		}, DoSpecialCollapseFunc = null},
		new FunctionsForUnlockCollapsing(){ 
			ShouldCollapseFunc = delegate(UnlockData entry) {return entry.ListType == "[GEMS]";}, 
			FindCollapsibleEntry = delegate(UnlockData entry, UnlockData existingEntry) {return entry.ListType == "[GEMS]" && existingEntry.ListType == "[GEMS]";}, 
			DoSpecialCollapseFunc = null
		},

		// Chests
		new FunctionsForUnlockCollapsing(){ 
			ShouldCollapseFunc = delegate(UnlockData entry) {return entry.ListType == "[KEYTYPE_0]";}, 
			FindCollapsibleEntry = delegate(UnlockData entry, UnlockData existingEntry) {return entry.ListType == "[KEYTYPE_0]" && existingEntry.ListType == "[KEYTYPE_0]";}, 
			DoSpecialCollapseFunc = null
		},
		new FunctionsForUnlockCollapsing(){ 
			ShouldCollapseFunc = delegate(UnlockData entry) {return entry.ListType == "[KEYTYPE_1]";}, 
			FindCollapsibleEntry = delegate(UnlockData entry, UnlockData existingEntry) {return entry.ListType == "[KEYTYPE_1]" && existingEntry.ListType == "[KEYTYPE_1]";}, 
			DoSpecialCollapseFunc = null
		},
		new FunctionsForUnlockCollapsing(){ 
			ShouldCollapseFunc = delegate(UnlockData entry) {return entry.ListType == "[KEYTYPE_2]";}, 
			FindCollapsibleEntry = delegate(UnlockData entry, UnlockData existingEntry) {return entry.ListType == "[KEYTYPE_2]" && existingEntry.ListType == "[KEYTYPE_2]";}, 
			DoSpecialCollapseFunc = null
		},
		new FunctionsForUnlockCollapsing(){ 
			ShouldCollapseFunc = delegate(UnlockData entry) {return entry.ListType == "[KEYTYPE_3]";}, 
			FindCollapsibleEntry = delegate(UnlockData entry, UnlockData existingEntry) {return entry.ListType == "[KEYTYPE_3]" && existingEntry.ListType == "[KEYTYPE_3]";}, 
			DoSpecialCollapseFunc = null
		},
		new FunctionsForUnlockCollapsing(){ 
			ShouldCollapseFunc = delegate(UnlockData entry) {return entry.ListType == "[KEYTYPE_4]";}, 
			FindCollapsibleEntry = delegate(UnlockData entry, UnlockData existingEntry) {return entry.ListType == "[KEYTYPE_4]" && existingEntry.ListType == "[KEYTYPE_4]";}, 
			DoSpecialCollapseFunc = null
		},
		new FunctionsForUnlockCollapsing(){ 
			ShouldCollapseFunc = delegate(UnlockData entry) {return entry.ListType == "[KEYTYPE_5]";}, 
			FindCollapsibleEntry = delegate(UnlockData entry, UnlockData existingEntry) {return entry.ListType == "[KEYTYPE_5]" && existingEntry.ListType == "[KEYTYPE_5]";}, 
			DoSpecialCollapseFunc = null
		},
		new FunctionsForUnlockCollapsing(){ 
			ShouldCollapseFunc = delegate(UnlockData entry) {return entry.ListType == "[KEYTYPE_6]";}, 
			FindCollapsibleEntry = delegate(UnlockData entry, UnlockData existingEntry) {return entry.ListType == "[KEYTYPE_6]" && existingEntry.ListType == "[KEYTYPE_6]";}, 
			DoSpecialCollapseFunc = null
		},
		
		// MISC
		new FunctionsForUnlockCollapsing(){ ShouldCollapseFunc = delegate(UnlockData entry) {
			// Vault keys, VIP points, trophies, treasure maps and seals follow the same pattern,
			// each summing Amount within its own ListType.
			return entry.ListType == "[VAULT_KEYS]";
		}, FindCollapsibleEntry = delegate(UnlockData entry, UnlockData existingEntry) {
			return entry.ListType == "[VAULT_KEYS]" && existingEntry.ListType == "[VAULT_KEYS]";
		}, DoSpecialCollapseFunc = null},
		new FunctionsForUnlockCollapsing(){ ShouldCollapseFunc = delegate(UnlockData entry) {
			return entry.ListType == "[VIP_POINTS]";
		}, FindCollapsibleEntry = delegate(UnlockData entry, UnlockData existingEntry) {
			return entry.ListType == "[VIP_POINTS]" && existingEntry.ListType == "[VIP_POINTS]";
		}, DoSpecialCollapseFunc = null},
		new FunctionsForUnlockCollapsing(){ ShouldCollapseFunc = delegate(UnlockData entry) {
			return entry.ListType == "[TROPHIES]";
		}, FindCollapsibleEntry = delegate(UnlockData entry, UnlockData existingEntry) {
			return entry.ListType == "[TROPHIES]" && existingEntry.ListType == "[TROPHIES]";
		}, DoSpecialCollapseFunc = null},
		new FunctionsForUnlockCollapsing(){ ShouldCollapseFunc = delegate(UnlockData entry) {
			return entry.ListType == "[TREASURE_MAPS]";
		}, FindCollapsibleEntry = delegate(UnlockData entry, UnlockData existingEntry) {
			return entry.ListType == "[TREASURE_MAPS]" && existingEntry.ListType == "[TREASURE_MAPS]";
		}, DoSpecialCollapseFunc = null},
		new FunctionsForUnlockCollapsing(){ ShouldCollapseFunc = delegate(UnlockData entry) {
			return entry.ListType == "[SEALS]";
		}, FindCollapsibleEntry = delegate(UnlockData entry, UnlockData existingEntry) {
			return entry.ListType == "[SEALS]" && existingEntry.ListType == "[SEALS]";
		}, DoSpecialCollapseFunc = null},

		//Subscription Specific Items
		new FunctionsForUnlockCollapsing(){ ShouldCollapseFunc = delegate(UnlockData entry) {
				// Subscription and growth-pack entries are matched so that later rules do not
				// claim them, but they are never merged.
				return entry.ListType == "[SUBSCRIPTION]";
			}, FindCollapsibleEntry = null, DoSpecialCollapseFunc = null},

		//Growth Pack Specific Items
		new FunctionsForUnlockCollapsing(){ ShouldCollapseFunc = delegate(UnlockData entry) {
				return entry.ListType == "[GROWTHPACK]";
			}, FindCollapsibleEntry = null, DoSpecialCollapseFunc = null},

		//TroopData
		new FunctionsForUnlockCollapsing(){ 
			ShouldCollapseFunc = delegate(UnlockData entry) {return entry.TroopId > 0 ;}, 
			FindCollapsibleEntry = delegate(UnlockData entry, UnlockData existingEntry) {return entry.TroopId == existingEntry.TroopId;}, 
			DoSpecialCollapseFunc = delegate(UnlockData entry, UnlockData existingEntry) { existingEntry.TroopAmount += entry.TroopAmount; }
		},
		//WeaponData
		new FunctionsForUnlockCollapsing() { 
			ShouldCollapseFunc = delegate(UnlockData entry) {return entry.WeaponId > 0 ;}, 
			FindCollapsibleEntry = null, DoSpecialCollapseFunc = null
		},
		//RuneData
		new FunctionsForUnlockCollapsing(){ 
			ShouldCollapseFunc = delegate(UnlockData entry) {return entry.RuneAmount > 0 ;}, 
			FindCollapsibleEntry = delegate(UnlockData entry, UnlockData existingEntry) {return entry.RuneId == existingEntry.RuneId;}, 
			DoSpecialCollapseFunc = delegate(UnlockData entry, UnlockData existingEntry) { existingEntry.RuneAmount += entry.RuneAmount; }
		},

		//Gold Jewel
		new FunctionsForUnlockCollapsing(){ 
			ShouldCollapseFunc = delegate(UnlockData entry) {return entry.JewelAmount > 0 ;}, 
			FindCollapsibleEntry = FunctionsForUnlockCollapsing.CompareUnlocksByListType, 
			DoSpecialCollapseFunc = delegate(UnlockData entry, UnlockData existingEntry) { existingEntry.JewelAmount += entry.JewelAmount; }
		},
		new FunctionsForUnlockCollapsing(){ 
			ShouldCollapseFunc = delegate(UnlockData entry) {return entry.JewelShards > 0 ;}, 
			FindCollapsibleEntry = FunctionsForUnlockCollapsing.CompareUnlocksByListType, 
			DoSpecialCollapseFunc = delegate(UnlockData entry, UnlockData existingEntry) { existingEntry.JewelShards += entry.JewelShards; }
		},
		new FunctionsForUnlockCollapsing(){ 
			ShouldCollapseFunc = delegate(UnlockData entry) {return entry.DiamondAmount > 0 ;}, 
			FindCollapsibleEntry = FunctionsForUnlockCollapsing.CompareUnlocksByListType,
			DoSpecialCollapseFunc = delegate(UnlockData entry, UnlockData existingEntry) { existingEntry.DiamondAmount += entry.DiamondAmount; }
		},
		new FunctionsForUnlockCollapsing(){ 
			ShouldCollapseFunc = delegate(UnlockData entry) {return entry.OrbAmount > 0 ;}, 
			FindCollapsibleEntry = null, DoSpecialCollapseFunc = null
		},
		new FunctionsForUnlockCollapsing(){ 
			ShouldCollapseFunc = delegate(UnlockData entry) {
				// Champion level-ups with the same reward type and Id keep the higher amount
				// instead of adding them. For example, entries of 3 and 5 become one entry of 5.
				return (entry.RewardType == GWShopData.RewardTypes.ChampionLevelUp); }, 
			FindCollapsibleEntry = delegate(UnlockData entry, UnlockData existingEntry) {
				return (existingEntry.RewardType == entry.RewardType && existingEntry.Id == entry.Id);
			}, ShouldCollapseAmounts = false, 
			DoSpecialCollapseFunc = delegate(UnlockData entry, UnlockData existingEntry) {
				existingEntry.Amount = Mathf.Max(existingEntry.Amount, entry.Amount); 
		}},
		new FunctionsForUnlockCollapsing(){ 
			ShouldCollapseFunc = delegate(UnlockData entry) {
				// Any other reward type merges with an entry of the same RewardType and Id,
				// summing Amount.
				return (entry.RewardType != GWShopData.RewardTypes.None); }, 
			FindCollapsibleEntry = delegate(UnlockData entry, UnlockData existingEntry) {
				return (existingEntry.RewardType == entry.RewardType && existingEntry.Id == entry.Id);
			}, DoSpecialCollapseFunc = null
		},

		//Kingdom
		new FunctionsForUnlockCollapsing(){ ShouldCollapseFunc = delegate(UnlockData entry) {
			// Kingdom, weapon, challenge, team and minigame entries are matched and kept as
			// separate rows.
			return entry.IncomeKingdomId != 0;
		}, FindCollapsibleEntry = null, DoSpecialCollapseFunc = null},
		new FunctionsForUnlockCollapsing(){ ShouldCollapseFunc = delegate(UnlockData entry) {
			return entry.KingdomId != 0;
		}, FindCollapsibleEntry = null, DoSpecialCollapseFunc = null},

		//Weapons
		new FunctionsForUnlockCollapsing(){ ShouldCollapseFunc = delegate(UnlockData entry) {
			return entry.WeaponId != 0;
		}, FindCollapsibleEntry = null, DoSpecialCollapseFunc = null},

		//Challenge
		new FunctionsForUnlockCollapsing(){ ShouldCollapseFunc = delegate(UnlockData entry) {
			return entry.ChallengeId != 0;
		}, FindCollapsibleEntry = null, DoSpecialCollapseFunc = null},

		new FunctionsForUnlockCollapsing(){ ShouldCollapseFunc = delegate(UnlockData entry) {
			return entry.Team != 0;
		}, FindCollapsibleEntry = null, DoSpecialCollapseFunc = null},
		new FunctionsForUnlockCollapsing(){ ShouldCollapseFunc = delegate(UnlockData entry) {
			return entry.MiniGameId != 0;
		}, FindCollapsibleEntry = null, DoSpecialCollapseFunc = null},

		//Supply
		new FunctionsForUnlockCollapsing(){ ShouldCollapseFunc = delegate(UnlockData entry) {
			// Supply entries merge by LiveEventEnergyId and add their Amount.
			return  entry.LiveEventEnergyId > 0;
		}, FindCollapsibleEntry = delegate(UnlockData entry, UnlockData existingEntry) {
			return existingEntry.LiveEventEnergyId == entry.LiveEventEnergyId;
		}, DoSpecialCollapseFunc = null},

		//Race
		new FunctionsForUnlockCollapsing(){ ShouldCollapseFunc = delegate(UnlockData entry) {
			// Race entries merge by Race value and add their Amount.
			return  entry.Race > 0;
		}, FindCollapsibleEntry = delegate(UnlockData entry, UnlockData existingEntry) {
			return existingEntry.Race == entry.Race;
		}, DoSpecialCollapseFunc = null},

		//HeroSkin
		new FunctionsForUnlockCollapsing(){ ShouldCollapseFunc = delegate(UnlockData entry) {
			// Hero skins and hero classes are matched but always kept as separate rows.
			return  entry.SkinId != 0;
		}, FindCollapsibleEntry = null, DoSpecialCollapseFunc = null},

		//HeroClass
		new FunctionsForUnlockCollapsing(){ ShouldCollapseFunc = delegate(UnlockData entry) {
			return !string.IsNullOrEmpty(entry.HeroClass);
		}, FindCollapsibleEntry = null, DoSpecialCollapseFunc = null},
	};

	public NotificationData[] NotificationData{ get; set; }

	public bool IsArenaMode()
	{
		return (BattleMode == BattleModes.Arena);
	}

    public bool IsSaltyBetMode()
    {
        return (BattleMode == BattleModes.SaltyBet);
    }

	public bool InBattle{ get; set; }

	public bool IsDelveMode()
	{
		// Delve mode means either the Delve battle mode or a live event whose type is Delve. The
		// bonus, affix, trait and filter getters all rely on this.
		if (BattleMode == BattleModes.Delve)
			return true;
		else if (BattleMode == BattleModes.LiveEvents)
		{
			LiveEventsData lvData = GetLiveEventDataFromId(LiveEventId);
			if (lvData != null && lvData.Type == LiveEventsData.EventType.Delve)
				return true;
		}
		return false;
	}

	public bool IsTowerOfDoomMode()
	{
		// Tower of Doom exists only as a live event type, so it requires LiveEvents mode and a
		// known event.
		if (BattleMode == BattleModes.LiveEvents)
		{
			LiveEventsData lvData = GetLiveEventDataFromId(LiveEventId);
			if (lvData != null && lvData.Type == LiveEventsData.EventType.TowerOfDoom)
				return true;
		}
		return false;
	}

	public string GetCurrentBattleModeString()
	{
		return GetCurrentBattleModeString(BattleMode);
	}
	public string GetCurrentBattleModeString(BattleModes battleMode)
	{
		// Only LiveEvents is replaced, by the event's type name; a LiveEvents battle for a Tower
		// of Doom event gives "TowerOfDoom". Any other mode returns its enum name.
		string battleModeString = battleMode.ToString();
		switch(battleMode)
		{
		case BattleModes.LiveEvents:
			LiveEventsData lvData = GetLiveEventDataFromId(LiveEventId);
			if(lvData != null)
			{
				battleModeString = lvData.Type.ToString();
			}
			break;
		}

		return battleModeString;
	}

	private float _GammaValue = 1f;
	private float _AspectRatio = 1f;
	public float GammaValue { get { return _GammaValue; } set { _GammaValue = value; } }
	public float AspectRatio { get { return _AspectRatio; } set { _AspectRatio = value; } }

    public RankData RankData { get; set; }

	//----BATTLE DATA--------

	// Important to match the order of the battle mode enum
	public enum BattleModes
    {
        Quest,
        Challenge,
        Arena,
        PvP,
        Treasure,
        Explore,
        Dungeon,
        LiveEvents,
        Vault,
        SaltyBet,
        Delve,
        Adventure,
        Normal
    }

	public enum ChallengeUnlockLevels
	{
		Locked, Normal, Elite, Heroic, Legendary, Epic, Mastered
	}

	public BattleModes BattleMode;
	public bool IsInvade;
	public bool IsCasual;
	public bool IsTraining;
	public bool IsGuildWar;
	public uint DungeonBattleId;
	public int LiveEventId;

	private KingdomBattle _CurrentBattle;
	/// <summary>
	/// Starts at -1 until an opponent guild rank is set.
	/// </summary>
	public int OpponentGuildWarRank = -1;

	public KingdomBattle CurrentBattle
	{
		get { return _CurrentBattle; }
		private set { _CurrentBattle = value; }
	}

	/// <summary>
	/// Both overloads set the battle and mode, clear DungeonBattleId outside Dungeon mode and turn
	/// training off. UserData must already be loaded.
	/// </summary>
	public void SetCurrentBattle(KingdomBattle battleData, BattleModes battleMode, int teamLevels)
	{
		CurrentBattle = battleData;
		BattleMode = battleMode;

		// The battle index is the battle Id modulo 100, so Id 1207 gives 7.
		UserData.CurrentBattleIndex = CurrentBattle.Id % 100;
		if (battleMode != BattleModes.Dungeon)
			DungeonBattleId = 0;

		// The second tutorial battle takes its enemy level from Features instead of teamLevels.
		SetDefendingTeam(new Team(battleData.TroopIds) { Name = string.Empty, Banner = battleData.KingdomId, TeamLevel = (UserData.IsSecondTutorialBattle() ? Features.Tutorial_SecondBattleEnemyLevels : teamLevels) });

		IsTraining = false;
	}
	public void SetCurrentBattle(KingdomBattle battleData, BattleModes battleMode, TeamOverride teamOverride)
	{
		CurrentBattle = battleData;
		BattleMode = battleMode;
		
		UserData.CurrentBattleIndex = CurrentBattle.Id % 100;
		if (battleMode != BattleModes.Dungeon)
			DungeonBattleId = 0;

		SetDefendingTeam(new Team(battleData.TroopIds) { Name = string.Empty, Banner = battleData.KingdomId });
		// No team level is set here. The override is stored as given and activated, and the
		// DefendingTeam getter applies its troops on each read.
		DefenseTeamOverride = teamOverride;
		DefenseTeamOverride.IsActive = true;
		IsTraining = false;
	}

	private Team _AttackingTeam;

	public Team AttackingTeam
	{
		get { return _AttackingTeam; }
	}

	public void SetAttackingTeam(Team team)
	{
		_AttackingTeam = team;
	}

	private Team _DefendingTeam;
	public TeamOverride DefenseTeamOverride = new TeamOverride();

	/// <summary>
	/// While the override is active, every read copies it, runs Fixup (passing whether the mode is
	/// PvP) and recruits its first four troops into the stored team. The stored team is changed in
	/// place. The override must hold at least four troops and a defending team must have been set.
	/// </summary>
	public Team DefendingTeam
	{
		get
		{
			if (DefenseTeamOverride.IsActive)
			{
				var fixedOverride = new TeamOverride(DefenseTeamOverride);
				fixedOverride.Fixup(Inst.BattleMode == BattleModes.PvP);

				for (int i = 0; i < 4; i++ )
				{
					_DefendingTeam.RecruitTroop(i, fixedOverride.Troops[i].Id);
				}
			}
			return _DefendingTeam;
		}
	}

	public void SetDefendingTeam(Team team)
	{
		_DefendingTeam = team;
	}

	public int BattleKingdomId;

	/// <summary>
	/// Orders troop ids by rarity from highest to lowest. Unknown troops count as -1 and sort last,
	/// and Array.Sort does not keep the original order of equal items.
	/// </summary>
	public class TroopRarityComparer : IComparer<int>
	{
		public int Compare(int firstID, int secondID)
		{
			int firstRarity = -1;
			GWTroopData firstTroopData = GWTroopDataMgr.Inst.GetTroopData(firstID);
			if(firstTroopData != null)
			{
				firstRarity = firstTroopData.GetRarityIndex();
			}
			int secondRarity = -1;
			GWTroopData secondTroopData = GWTroopDataMgr.Inst.GetTroopData(secondID);
			if(secondTroopData != null)
			{
				secondRarity = secondTroopData.GetRarityIndex();
			}

			// The operands are reversed for descending order: rarities 4 and 2 give
			// 2.CompareTo(4), which is -1, so the rarity-4 troop comes first.
			return secondRarity.CompareTo(firstRarity);
		}
	}

	/// <summary>
	/// Called from Awake. It sets the default cursor, reads the version, gives PvPUserData a
	/// non-null starting value, creates the trait, team-bonus and VIP managers, and starts the
	/// config wait.
	/// </summary>
	void Init()
	{
		SetMouseMode(MouseCursorMode.Default);

		UpdateVersion ();

		PvPUserData = new GWUserData(true);
		TraitsMgr = new TraitMgr();
		TeamBonusMgr = new TeamBonusMgr();
		VIPDataMgr = new VIPDataMgr();
		StartCoroutine(InitAsync());
	}
	
	IEnumerator InitAsync()
	{
		// Yields each frame until GoWConfig.Ready; Init itself returns without waiting.
		while(!GoWConfig.Ready){			
			yield return null;
		}
	}

	void Update()
	{
		// Runs at most one queued action per frame. An action is dequeued only when the head of
		// the queue is non-null.
		if (MainThreadActions.Count > 0)
		{
			Action act = MainThreadActions.Peek();
			if (act != null)
				MainThreadActions.Dequeue().Invoke();
		}

        // The flag is cleared before the event is raised, so a handler that assigns new user data
        // marks it dirty again and triggers another event on the next frame.
        if (_UserData != null && _UserData.Dirty == true)
		{
            _UserData.Dirty = false;
			OnUserDataChanged();
		}
	}

	public event Action OnUserDataChanged = () => { };

	void UpdateVersion()
	{
		// Reads the "Version" text asset from Resources. "Unknown" is used when it is missing, and
		// that is the value passed to IsNewVersionAvailable.
		TextAsset textAsset = Resources.Load<TextAsset>("Version");
		if(textAsset != null)
		{
			Version = textAsset.text;
		}
		else
		{
			Version = "Unknown";
		}
	}

	void Awake()
	{
		// Platform is copied from GoWApplication.PLATFORM only after Init has run.
		Init();
		Platform = GoWApplication.PLATFORM;
		HasEverStartedSaltyBet = false;
	}

	private GWEconomyModel _EconomyModel;

    public void UpdateCredentials( string objectId, string newUserName, string sessionToken, string newPassword )
    {
		// A new Credentials object replaces the previous one, and the local save is written at
		// once through SaveUsers.
		Credentials userCredentials = new Credentials();
		userCredentials.username = newUserName;
		userCredentials.password = newPassword;
		userCredentials.sessionToken = sessionToken;

		UserCredentials = userCredentials;
				
		GWLocalSave.Inst.SaveUsers();
    }

    public float[] GetAnimationSpeeds()
    {
        // Features must be loaded. When no speeds are configured, a single speed of 1 is returned.
        var r = Features.Animation_Speeds;
        if (r != null && r.Length > 0) { return r; }
        return new float[] { 1f };
    }

	public void SetMouseMode(MouseCursorMode newMode)
	{
		// An index beyond the array falls back to entry 0, and an empty array gives null, which
		// restores the default cursor. For example, three textures and mode 5 use entry 0. The
		// hotspot is always the top-left corner.
		Texture2D tex = (int)newMode < MouseCursorTextures.Length ? MouseCursorTextures[(int)newMode] : MouseCursorTextures.Length > 0 ? MouseCursorTextures[0] : null;
		UnityEngine.Cursor.SetCursor(tex, Vector3.zero, CursorMode.Auto);
	}

	/// <summary>
	/// Start dates of pet-rescue events already announced this run, so each event is offered at
	/// most once per session. The list is kept only in memory.
	/// </summary>
	private List<long> DisplayedPetRescueEventStartTimes = new List<long>();

	public bool CheckForPetRescueNotification(bool offerMenuShortcut)
	{
		bool showPetRescueCallout = false;

		LiveEventsStartEndTime leData = GetLiveEventStartEndTime(LiveEventsData.EventType.PetRescue);
		long nowTick = CurrentServerTime;
		// The notice needs an unfinished event that has not yet been announced and is running at
		// the current server time. The player must be loaded, past the listed tutorial battles and
		// at level 10 or higher, and must not be in SaltyBet mode.
		if (leData != null && leData.Completed == false && !DisplayedPetRescueEventStartTimes.Contains(leData.StartDate) && leData.StartDateMilliseconds < nowTick && leData.EndDateMilliseconds > nowTick &&
				UserData != null && UserData.IsBattleTutorial() == false && UserData.IsThirdTutorialBattle() == false && UserData.IsFourthTutorialBattle() == false && UserData.Level >= 10 && !IsSaltyBetMode())
		{
			showPetRescueCallout = true;
		}
		if (showPetRescueCallout == false)
			return false;

        // Once SaltyBet has ever been started in this run, pet-rescue notices are not shown.
        if (HasEverStartedSaltyBet)
        {
            return false;
        }
		
		// An unknown pet id logs a warning and returns false without recording the start date, so
		// a later call tries again.
		PetData petData = PetDataMgr.Inst.GetPetData(leData.GachaTroop);
		if (petData == null)
		{
			Debug.LogWarning("Invalid pet id: " + leData.GachaTroop + ". EventId: " + leData.Id);
			return false;
		}

		// The start date is recorded before the dialog opens, so a deep link or a second check
		// cannot show it twice.
		DisplayedPetRescueEventStartTimes.Add(leData.StartDate);
		AssetBundleLink backgroundLink, calloutLink;
		KingdomData kingdomData = KingdomDataMgr.Inst.GetKingdomData(petData.KingdomId);
		string kingdomFileBase = kingdomData != null ? kingdomData.FileBase : string.Empty;
		calloutLink.FileBase = petData.FileBase;
		calloutLink.FileName = HelperFunctions.GetPetTextureFilePath(petData.FileBase);
		backgroundLink.FileBase = kingdomFileBase;
		backgroundLink.FileName = HelperFunctions.GetBackgroundTextureFilePath(kingdomFileBase);
		MessageDialog.LayoutData layoutData = new MessageDialog.LayoutData();
		layoutData.BackgroundLink = backgroundLink;
		layoutData.CalloutLink = calloutLink;
		layoutData.DialogType = MessageDialog.LayoutData.DialogTypes.Callout;
		layoutData.MessageColor = new Color32(255, 255, 255, 255);

		// Milliseconds are converted to seconds for the timed dialog; for example, 90,000 ms
		// remaining gives 90.
		float timeRemaining = leData.EventTimeRemainingMilliseconds / 1000f;
		SendPetNotificationEvent("Impression", petData, leData);

		MessageDialog.ShowTimedMessage(
			LocalizationMgr.GetText("[PET_RESCUE_AVAILABLE_TITLE]", LocalizationMgr.GetText(petData.Name)), 
			LocalizationMgr.GetText("[PET_RESCUE_AVAILABLE_MESSAGE]", LocalizationMgr.GetText(petData.Name), "%1"), 
			timeRemaining, "[DISMISS]", offerMenuShortcut ? "[RESCUE]" : null,
			delegate(int results)
			{
				string actionString = string.Empty;
				// Result 1 accepts and opens the pet rescue menu, 0 declines, and any other value
				// counts as a dismissal. Every outcome is reported as a popup event.
				switch (results)
				{
					case 1:
						actionString = "Accept";
						GWMenuSuperSystem.Inst.GoToPetRescueMenu();
						break;
					
					case 0:
						actionString = "Decline";
						break;
					default:
						actionString = "Dismiss";
						break;
				}

				SendPetNotificationEvent(actionString, petData, leData);
			}, layoutData
		);
		return true;
	}

	private void SendPetNotificationEvent(string messageInteractionAction, PetData petData, LiveEventsStartEndTime leData)
	{
		// Reports a popup event with the player's VIP points, pet mastery, remaining and total
		// event time, notification settings and device name.
		if (petData == null || leData == null)
			return;

		float timeRemaining = leData.EventTimeRemainingMilliseconds / 1000f;
		// Adding the remaining seconds to server time and subtracting it again yields the
		// remaining time as a TimeSpan; 5400 s gives 1 hour 30 minutes for the message text.
		DateTime targetTime = new DateTime(ServerTime.Ticks);
		targetTime = targetTime.AddSeconds(timeRemaining);
		TimeSpan ts = targetTime - ServerTime;
		
		Port.GoWUtilities.SendEvent("popup", new Port.GenericObject(
			"messageAsset", string.Format("Pets/{0}.png", petData.FileBase), 
			"messageHeaderText", LocalizationMgr.GetText("[PET_RESCUE_AVAILABLE_TITLE]", LocalizationMgr.GetText(petData.Name)), 
			"messageHeaderId", "[MESSAGE_PET_RESCUE_" + petData.Id + "]", 
			"messageBody", LocalizationMgr.GetText("[PET_RESCUE_AVAILABLE_MESSAGE]", LocalizationMgr.GetText(petData.Name), HelperFunctions.TimeSpanToShortTimePeriodString(ts)),
			"messageType", "PetRescue", 
			"messageAction", messageInteractionAction,
			"vipPoints", UserData.VIPPoints,
			"petMastery", UserData.PetMastery,
			"timeRemaining", Mathf.RoundToInt(leData.EventTimeRemainingMilliseconds / 1000f),
			"eventDuration", leData.EventDurationSeconds,
			"notificationEnrolledPlayer", UserData.AreNotificationsEnabledForPlayer(),
			"notificationEnrolledDevice", UserData.AreNotificationsEnabledForDevice(),
			"deviceModel", Port.GoWUtilities.GetDeviceName()));
	}

	/// <summary>
	/// Picks at most one callout and shows it. Returns true only when a dialog or action menu was
	/// opened.
	/// </summary>
	public bool CheckForContentCallout(bool enableActionCalloutsForTesting = false)
	{
		// show any callouts?
		if (ContentCallouts == null || MessageDialog.ShowingDialog || GWMenuSuperSystem.Inst.IsChatMenuActive)
			return false;

		// Starting at 99 means priorities below 99 always compete, priority 99 wins only on the
		// coin flip below, and anything above 99 is never chosen.
		int priorityToBeat = 99; //Lower numbers are higher priorities
		CalloutData chosenCallout = null;
		for (int i = 0; i < ContentCallouts.Length; i++)
		{
			CalloutData tempCalloutData = ContentCallouts[i];
			if (tempCalloutData == null)
				continue;

			// There are two types of callouts, time based and user action based. The following condition works with both.
			// That is, it will be possible to force callouts of action based types to be displayed, and forcing callouts of time based types to
			// not be shown.
			if (!string.IsNullOrEmpty(CalloutTypeToShow) || (tempCalloutData.HasConditions && !enableActionCalloutsForTesting))
			{
				if (tempCalloutData.CalloutTypeString != CalloutTypeToShow)
					continue;
			}

			// A candidate with a worse priority is skipped. On a tie it is skipped unless
			// Random.value is at most 0.5, so two priority-3 callouts each have roughly even odds
			// of being the one kept.
			if (tempCalloutData.Priority >= priorityToBeat
			    && (tempCalloutData.Priority != priorityToBeat || UnityEngine.Random.value <= 0.5f))
				continue;

			// A true value here means the callout is suppressed, not shown.
			bool isConditionMet = false;
			if (!enableActionCalloutsForTesting)
			{
				switch (tempCalloutData.CalloutTypeString)
				{
					// Rate is suppressed once the player has rated, or when the utility manager is
					// missing or refuses the popup. AlertOptIn and AccountLink follow the same
					// pattern with their own prompts, GuildJoin is hidden for guild members, and
					// AccountLink is also hidden below level 20 or when email is linked or
					// HasLinkedAccount is 1 or 2.
					case "Rate":
						if (UserData.HasRated || PlatformIndependent.UtilityManager.Inst == null || !PlatformIndependent.UtilityManager.Inst.CanShowRatePopup() )
						{
							isConditionMet = true;
						}
						break;
					case "AlertOptIn":
						if (GWGameState.Inst.UserData.HasViewedAlertsPrompt || PlatformIndependent.UtilityManager.Inst == null || !PlatformIndependent.UtilityManager.Inst.CanShowAlertPromptPopup() )
						{
							isConditionMet = true;
						}
						break;
					case "GuildJoin":
						if (UserData.IsInGuild)
						{
							isConditionMet = true;
						}
						break;
					case "AccountLink":
						if (UserData.Level < 20 || GWGameState.Inst.UserData.EmailLinked || GWGameState.Inst.UserData.HasLinkedAccount == 1 || GWGameState.Inst.UserData.HasLinkedAccount == 2 || PlatformIndependent.UtilityManager.Inst == null || !PlatformIndependent.UtilityManager.Inst.CanShowLinkPromptPopup() )
						{
							isConditionMet = true;
						}
						break;
				}
			}
			else if (PlatformIndependent.UtilityManager.Inst == null || !PlatformIndependent.UtilityManager.Inst.CanShowRatePopup())
			{
				// In testing mode every callout is suppressed whenever the rate popup cannot be
				// shown.
				isConditionMet = true;
			}

			// Callouts the player has already dismissed by Id are suppressed.
			if (UserData.CalloutsDismissed != null)
			{
				for (int j = 0; j < UserData.CalloutsDismissed.Count && !isConditionMet; j++)
				{
					if (UserData.CalloutsDismissed[j] == tempCalloutData.Id)
					{
						isConditionMet = true;
						break;
					}
				}
			}

			if (!isConditionMet)
			{
				// The chosen callout's priority becomes the bar that later candidates must beat.
				chosenCallout = tempCalloutData;
				priorityToBeat = tempCalloutData.Priority;
			}
		}
		
		// show callout
		if (chosenCallout == null)
			return false;
		
		// The struct starts from default so its fields can be set one at a time; FileName stays
		// empty unless a branch below sets it.
		AssetBundleLink calloutLink = default(AssetBundleLink), backgroundLink;
		calloutLink.FileName = string.Empty;
		GWTroopData troopData = null;
		string calloutTroopBase = string.Empty;
		if (chosenCallout.TroopId != 0)
		{
			// A non-zero TroopId must exist in WorldData, because its FileBase is read straight
			// away.
			troopData = Inst.WorldData.GetTroop(chosenCallout.TroopId);
			calloutTroopBase = troopData.FileBase;
		}
		// Falls back to the "K00" background when the callout names none.
		string calloutBackgroundBase = string.IsNullOrEmpty(chosenCallout.Background) ? "K00" : chosenCallout.Background;
		
		string calloutTitleText = chosenCallout.CustomTitleTextLocalised;
		string calloutSubTitleText = chosenCallout.CustomSubTitleTextLocalised;
		string calloutMessageText = chosenCallout.CustomMessageTextLocalised;
		string calloutSubMessageText = chosenCallout.CustomSubMessageTextLocalised;
		string calloutButton0Text = chosenCallout.CustomButton0TextLocalised;
		if (string.IsNullOrEmpty(calloutButton0Text))
			calloutButton0Text = "[CONTINUE]";
		// The header id is built from the upper-cased type and the Id; type "Sale" with Id 12
		// gives "[MESSAGE_SALE_12]".
		string messageLocalizeId = "[MESSAGE_" + chosenCallout.CalloutTypeString.ToUpper() + "_" + chosenCallout.Id + "]";
		string messageHeaderEnglish = string.Empty;
		// The English header comes from the custom message's en_US text. If that is empty, the
		// title is used later.
		if (chosenCallout.CustomMessageText != null && !string.IsNullOrEmpty(chosenCallout.CustomMessageText.en_US))
			messageHeaderEnglish = chosenCallout.CustomMessageText.en_US;

        string callouButton1Text = chosenCallout.CustomButton1TextLocalised;
		// Notify callouts open a MessageDialog and Action callouts open the callout action menu.
		// Any other type shows nothing and returns false.
		if (chosenCallout.Type == CalloutType.Notify)
        {
            MessageDialog.LayoutData layoutData = new MessageDialog.LayoutData();
            layoutData.DialogType = MessageDialog.LayoutData.DialogTypes.Callout;
            layoutData.TextAlignment = NGUIText.Alignment.Left;

            // A class callout takes its background from the class's kingdom, shows the class
            // shield centered at 1.5 times scale and fills in any empty texts. Its help button
            // opens the class weapon's spell card.
            if (chosenCallout.ClassCode != null)
            {
                HeroClassData heroClass = Inst.WorldData.GetHeroClass(chosenCallout.ClassCode);
                KingdomData kingdom = Inst.KingdomDataMgr.GetKingdomData(heroClass.KingdomId);
                calloutBackgroundBase = kingdom.FileBase;
                calloutLink.FileBase = chosenCallout.ClassCode;
                calloutLink.FileName = HelperFunctions.GetClassShieldFilePath();
				if (string.IsNullOrEmpty(calloutTitleText))
					calloutTitleText = LocalizationMgr.GetText(heroClass.Name);
				if (string.IsNullOrEmpty(calloutSubTitleText))
                	calloutSubTitleText = LocalizationMgr.GetText("[NEW_HERO_CLASS_AVAILABLE]");
				if (string.IsNullOrEmpty(calloutMessageText))
				{
					Weapon weapon = Inst.WorldData.GetWeapon(heroClass.ClassWeaponId);
					Spell spell = Inst.WorldData.GetSpell(weapon.SpellId);
                	calloutMessageText = HelperFunctions.ColourString(heroClass.BonusWeaponColor, LocalizationMgr.GetText("[KINGDOM]"), true) + ": " + LocalizationMgr.GetText(kingdom.Name) +
                    	"\n" + HelperFunctions.ColourString(heroClass.BonusWeaponColor, weapon.Name, true) + ": " + spell.GetSpellDescription(UserData.SpellPower);
				}
				if (string.IsNullOrEmpty(calloutSubMessageText))
					calloutSubMessageText = LocalizationMgr.GetText("[UNLOCK_BY_FINISHING_QUEST]", LocalizationMgr.GetText(kingdom.Name));

				calloutSubTitleText = HelperFunctions.ColourString(heroClass.BonusWeaponColor, calloutSubTitleText, true);
				
				layoutData.MessageColor = new Color32(255, 255, 255, 255);
				layoutData.CalloutLink = calloutLink;
                layoutData.DialogType = MessageDialog.LayoutData.DialogTypes.CenteredCallout;
                layoutData.CalloutHorizontalAnchor = GWTextureManager_UITextureExtensions.HorizontalAnchor.Center;
                layoutData.CalloutVerticalAnchor = GWTextureManager_UITextureExtensions.VerticalAnchor.Center;
                layoutData.CalloutScaleModifier = 1.5f;
                layoutData.HelpDelegate = delegate() {
					GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(heroClass.ClassWeaponId, TroopInfoMenu.ButtonFlags.Inspecting, -1, false, TroopInfoMenu.CardStates.Spell, TutorialMenu.TutorialStep.Unset, string.Empty, GWMenuSuperSystem.Inst.PopupMenuSystem);
                };
            }

            // A troop image replaces the class shield when both are set.
            if (!string.IsNullOrEmpty(calloutTroopBase))
            {
                calloutLink.FileBase = calloutTroopBase;
                calloutLink.FileName = HelperFunctions.GetTroopTextureFilePath(calloutTroopBase);
                layoutData.CalloutLink = calloutLink;
            }

            backgroundLink.FileBase = calloutBackgroundBase;
            backgroundLink.FileName = HelperFunctions.GetBackgroundTextureFilePath(calloutBackgroundBase);
            layoutData.BackgroundLink = backgroundLink;
            // An explicit color needs at least three entries; each is cast to a byte, so values
            // should be 0 to 255.
            if (chosenCallout.Color != null)
            {
                layoutData.SubTitleColor = new Color32((byte)chosenCallout.Color[0], (byte)chosenCallout.Color[1], (byte)chosenCallout.Color[2], 255);
            }
            else
            {
                // Rarity 4 or 5 is set by the Legendary and Mythic types and drives the troop text
                // defaults below; every other type leaves it at 0.
                int rarity = 0;
				switch (chosenCallout.CalloutTypeString)
                {
                    case "MythicTroop":
                        layoutData.SubTitleColor = new Color32(27, 234, 205, 255);
                        rarity = 5;
                        break;
                    case "LegendaryTroop":
                        layoutData.SubTitleColor = new Color32(255, 204, 0, 255);
                        rarity = 4;
                        break;
                    // A sale with no troop shows the gems shop icon centered at double scale. The
                    // help button closes the dialog and opens the gems tab of the store.
                    case "Sale":
                        layoutData.SubTitleColor = new Color32(27, 234, 205, 255);
                        if (string.IsNullOrEmpty(calloutTroopBase))
                        {
                            calloutLink.FileBase = "item_gems5";
                            calloutLink.FileName = GWAssetManager.ASSET_GRAPHICS_QUALITY_PATH + "Shop/Shop_Icons.png";
                            layoutData.DialogType = MessageDialog.LayoutData.DialogTypes.CenteredCallout;
                            layoutData.CalloutHorizontalAnchor = GWTextureManager_UITextureExtensions.HorizontalAnchor.Center;
                            layoutData.CalloutVerticalAnchor = GWTextureManager_UITextureExtensions.VerticalAnchor.Center;
                            layoutData.CalloutScaleModifier = 2f;
                            layoutData.CalloutLink = calloutLink;
                        }
                        layoutData.HelpDelegate = delegate()
                        {
							MessageDialog.DismissDialog();
							GWMenuSuperSystem.Inst.LaunchStore(GWShopData.Tabs.Gems);
                        };
                        break;
					// A faction callout fills empty texts from the callout's kingdom, and its help
					// button opens the callout troop's card.
					case "Faction":
						layoutData.SubTitleColor = new Color32(229, 16, 237, 255);
						KingdomData factionKingdom = Inst.KingdomDataMgr.GetKingdomData(chosenCallout.KingdomId);
						if (string.IsNullOrEmpty(calloutTitleText))
							calloutTitleText = LocalizationMgr.GetText(factionKingdom.Name);
						if (string.IsNullOrEmpty(calloutSubTitleText))
							calloutSubTitleText = LocalizationMgr.GetText("[NEW_FACTION_AVAILABLE]");
						if (string.IsNullOrEmpty(calloutSubMessageText))
							calloutSubMessageText = LocalizationMgr.GetText("[UNLOCK_FACTION_IN_UNDERWORLD]");
						if (string.IsNullOrEmpty(calloutMessageText))
							calloutMessageText = LocalizationMgr.GetText(factionKingdom.Description);
						layoutData.HelpDelegate = delegate () {
							GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(chosenCallout.TroopId, TroopInfoMenu.ButtonFlags.Inspecting, -1, false, TroopInfoMenu.CardStates.Troop, TutorialMenu.TutorialStep.Unset, string.Empty, GWMenuSuperSystem.Inst.PopupMenuSystem);
						};
						break;
					default:
                        layoutData.SubTitleColor = new Color32(255, 255, 255, 255);
                        break;
                }

                // The troop text defaults apply only to Legendary or Mythic callouts whose troop
                // was found.
                if (rarity > 0 && troopData != null)
                {
					if (string.IsNullOrEmpty(calloutTitleText))
						calloutTitleText = LocalizationMgr.GetText(troopData.Name);
					if (string.IsNullOrEmpty(calloutSubTitleText))
						calloutSubTitleText = LocalizationMgr.GetText("[TROOP_AVAILABLE_MESSAGE]", LocalizationMgr.GetText("[RARITY_" + rarity + "]"));
					if (string.IsNullOrEmpty(calloutMessageText))
						calloutMessageText = troopData.GetSpellDescription();
					if (string.IsNullOrEmpty(calloutSubMessageText))
					{
                        // Rarity 4 says the troop is found in event chests and rarity 5 says it is
                        // exclusive to chests; any custom sub-message is kept.
                        if (rarity == 4)
                        {
                            calloutSubMessageText = LocalizationMgr.GetText("[FIND_IN_EVENT_CHESTS]", LocalizationMgr.GetText("[RARITY_" + rarity + "]"));
                        }
                        else if (rarity == 5)
                        {
                            calloutSubMessageText = LocalizationMgr.GetText("[EXCLUSIVE_IN_CHESTS]", LocalizationMgr.GetText("[RARITY_" + rarity + "]"));
                        }
					}
                    layoutData.HelpDelegate = delegate()
                    {
                        var cardState = TroopInfoMenu.CardStates.Troop;

                        GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(troopData.Id, TroopInfoMenu.ButtonFlags.Inspecting, -1, false, cardState, TutorialMenu.TutorialStep.Unset, string.Empty, GWMenuSuperSystem.Inst.PopupMenuSystem);
                    };
                }

                layoutData.SubMessage = calloutSubMessageText;
                layoutData.Subtitle = calloutSubTitleText;
                layoutData.Title = calloutTitleText;
                layoutData.Message = calloutMessageText;
            }

			// The impression is reported before the dialog opens; the same event object is reused
			// for the response.
			if (string.IsNullOrEmpty(messageHeaderEnglish))
				messageHeaderEnglish = calloutTitleText;
			Port.GenericObject contentEvent = new Port.GenericObject(
				"messageAsset", calloutLink.FileName,
				"messageBody", calloutMessageText,
				"messageHeaderId", messageLocalizeId,
				"messageHeaderText", messageHeaderEnglish,
				"messageType", chosenCallout.CalloutTypeString,
				"vipPoints", Inst.UserData != null ? Inst.UserData.VIPPoints : 0,
				"notificationEnrolledPlayer", Inst.UserData.AreNotificationsEnabledForPlayer(),
				"notificationEnrolledDevice", Inst.UserData.AreNotificationsEnabledForDevice());
			contentEvent.Set("messageAction", "Impression");
			contentEvent.Set("deviceModel", Port.GoWUtilities.GetDeviceName());
			Port.GoWUtilities.SendEvent("popup", contentEvent);
            MessageDialog.ShowMessage(
				LocalizationMgr.GetText(calloutTitleText), 
				LocalizationMgr.GetText(calloutMessageText), 
				LocalizationMgr.GetText(calloutButton0Text), 
				LocalizationMgr.GetText(callouButton1Text), 
				delegate (int results)
                        {
                            // Button 1 with a deep link hands the link to HandleDeepLink. The Id
                            // is added to the dismissed list whichever button was pressed, so the
                            // callout is not picked again, and the hero is saved afterwards.
                            if (results == 1 && chosenCallout.DeepLink != null)
                            {
                                DeepLinkMgr.DeepLinkReceived = chosenCallout.DeepLink;
                                HandleDeepLink();
                            }
                            UserData.CalloutsDismissed.Add(chosenCallout.Id);
							if (results == 1)
								contentEvent.Set("messageAction", "Impression");
							else
								contentEvent.Set("messageAction", "Dismiss");
							contentEvent.Set("deviceModel", Port.GoWUtilities.GetDeviceName());
							Port.GoWUtilities.SendEvent("popup", contentEvent);
							GWSaveHeroLoader.DoRequest();
                        }, 
				layoutData);
			return true;
        }
        else if (chosenCallout.Type == CalloutType.Action)
        {
            // Action callouts always use the troop texture path, built from an empty base when the
            // callout has no troop.
            calloutLink.FileBase = calloutTroopBase;
            calloutLink.FileName = HelperFunctions.GetTroopTextureFilePath(calloutTroopBase);
            backgroundLink.FileBase = calloutBackgroundBase;
            backgroundLink.FileName = HelperFunctions.GetBackgroundTextureFilePath(calloutBackgroundBase);

            CalloutActionMenu.LayoutData calloutActionLayoutData = new CalloutActionMenu.LayoutData();
            calloutActionLayoutData.BackgroundLink = backgroundLink;
            calloutActionLayoutData.CalloutLink = calloutLink;
            if (chosenCallout.CalloutTypeString != null)
            {
                calloutActionLayoutData.CalloutType = chosenCallout.CalloutTypeString;
            }
            if (chosenCallout.Color != null)
            {
                calloutActionLayoutData.Color = new Color32((byte)chosenCallout.Color[0], (byte)chosenCallout.Color[1], (byte)chosenCallout.Color[2], 255);
            }
            else
            {
                calloutActionLayoutData.Color = new Color32(255, 255, 255, 255);
            }

			if (string.IsNullOrEmpty(messageHeaderEnglish))
				messageHeaderEnglish = calloutTitleText;
			Port.GenericObject contentEvent = new Port.GenericObject(
				"messageAsset", calloutLink.FileName,
				"messageBody", calloutMessageText,
				"messageHeaderId", messageLocalizeId,
				"messageHeaderText", messageHeaderEnglish,
				"messageType", chosenCallout.CalloutTypeString,
				"vipPoints", Inst.UserData != null ? Inst.UserData.VIPPoints : 0,
				"notificationEnrolledPlayer", Inst.UserData.AreNotificationsEnabledForPlayer(),
				"notificationEnrolledDevice", Inst.UserData.AreNotificationsEnabledForDevice());
			contentEvent.Set("messageAction", "Impression");
			contentEvent.Set("deviceModel", Port.GoWUtilities.GetDeviceName());
			Port.GoWUtilities.SendEvent("popup", contentEvent);

			GWMenuSuperSystem.Inst.LaunchCalloutActionMenu(calloutTitleText, calloutSubTitleText, calloutMessageText, calloutSubMessageText, 
				calloutButton0Text, callouButton1Text, delegate (int results) {
										// Button 1 with a deep link hands it to HandleDeepLink,
										// and the response is reported as in the Notify branch.
										if (results == 1 && chosenCallout.DeepLink != null)
										{
											DeepLinkMgr.DeepLinkReceived = chosenCallout.DeepLink;
											HandleDeepLink();
										}
										if (results == 1)
											contentEvent.Set("messageAction", "Impression");
										else
											contentEvent.Set("messageAction", "Dismiss");
										contentEvent.Set("deviceModel", Port.GoWUtilities.GetDeviceName());
										Port.GoWUtilities.SendEvent("popup", contentEvent);
									}, calloutActionLayoutData);

            return true;
        }
		return false;
	}

	public UnityEngine.Coroutine HandleDeepLink(bool retry = false, bool refreshUserData = false)
	{
		// Returns the started coroutine so a caller can yield until the link has been handled.
		return StartCoroutine(HandleDeepLinkAsync(retry, false));
	}

	protected IEnumerator HandleDeepLinkAsync(bool retry, bool refreshUserData = false)
	{
		// With no pending link the coroutine ends at once.
		if (string.IsNullOrEmpty(DeepLinkMgr.DeepLinkReceived))
			yield break;

		bool shouldRetry = false;
		yield return HelperFunctions.waitForEndOfFrame;

		// Before the second map quest is complete, the link is discarded instead of being kept for
		// later.
		if (!UserData.IsSecondMapQuestComplete())
		{
			DeepLinkMgr.DeepLinkReceived = null;
			yield break;
		}

		// wait until nothing else is blocking the menus
		while (GWMenuSystem.DisableSettingsMenu || GWMenuSystem.DisableChatMenu)
			yield return null;
		while (GWMenuSuperSystem.Inst.PrimaryMenuSystem.Transitioning)
			yield return null;
		while (MessageDialog.ShowingDialog)
			yield return null;
		while (GWMenuSuperSystem.Inst.LoadingScreenUsageCounter > 0)
			yield return null;

		// The link is checked again because it can be consumed by other code while this coroutine
		// waits.
		if (string.IsNullOrEmpty(DeepLinkMgr.DeepLinkReceived))
			yield break;

		if (refreshUserData)
			yield return GWMenuSuperSystem.Inst.DoWithLoadingScreen(GWRefreshUserLoader.DoRequest());

		try
		{
			// The menu name is lower-cased, but the tab is passed to Enum.Parse as written and
			// must match the enum name exactly. On a retry the tab is null, so every menu opens
			// its default tab.
			string menuName = HelperFunctions.GetValueFromUrl(DeepLinkMgr.DeepLinkReceived, "menu").ToLower();
			string tabName = retry ? null : HelperFunctions.GetValueFromUrl(DeepLinkMgr.DeepLinkReceived, "tab");
			// During a battle the player only gets a notice and no menu is opened.
			if (InBattle)
			{
				MessageDialog.ShowMessage("[DEEPLINK_IN_BATTLE]", LocalizationMgr.GetText("[DEEPLINK_IN_BATTLE_MESSAGE]"), "[OK]", null, null, null);
			}
			else
			{
				switch (menuName)
				{
					case "pvp":
						if (string.IsNullOrEmpty(tabName))
							GWMenuSuperSystem.Inst.LaunchPvPMenu(PvPv2Menu.PvPTabs.Ranked);
						else
							GWMenuSuperSystem.Inst.LaunchPvPMenu((PvPv2Menu.PvPTabs)Enum.Parse(typeof(PvPv2Menu.PvPTabs), tabName));
						break;
					case "guildtab":
						if (!Inst.UserData.IsInGuild)
							GWMenuSuperSystem.Inst.LaunchGuildNoneMenu();
						else if (string.IsNullOrEmpty(tabName))
							GWMenuSuperSystem.Inst.LaunchGuildMenu(GuildMenu.GuildTabs.Statues);
						else
							GWMenuSuperSystem.Inst.LaunchGuildMenu((GuildMenu.GuildTabs)Enum.Parse(typeof(GuildMenu.GuildTabs), tabName));
						break;
					case "guild":
						if (!Inst.UserData.IsInGuild)
							GWMenuSuperSystem.Inst.LaunchGuildNoneMenu();
						else
							GWMenuSuperSystem.Inst.LaunchGuildPopupMenu();
						break;
					case "hero":
						if (string.IsNullOrEmpty(tabName))
							tabName = HeroMenu.HeroTabs.Inventory.ToString();
						GWMenuSuperSystem.Inst.TryLaunchHeroMenu((HeroMenu.HeroTabs)Enum.Parse(typeof(HeroMenu.HeroTabs), tabName));
						break;
					case "shop":
						// The shop, offers and troops menus are launched only if that menu is not
						// already open.
						ShopMenu shopMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType<ShopMenu>();
						if (shopMenu == null)
						{
							if (string.IsNullOrEmpty(tabName))
								GWMenuSuperSystem.Inst.LaunchStore(GWShopData.Tabs.Gems);
							else
								GWMenuSuperSystem.Inst.LaunchStore((GWShopData.Tabs)Enum.Parse(typeof(GWShopData.Tabs), tabName));
						}
						break;
					case "mail":
						GWMenuSuperSystem.Inst.LaunchMailMenu();
						break;
					case "chests":
						if (string.IsNullOrEmpty(tabName))
							GWMenuSuperSystem.Inst.LaunchKeysMenu(RewardKeyType.GoldKeys);
						else
							GWMenuSuperSystem.Inst.LaunchKeysMenu((RewardKeyType)Enum.Parse(typeof(RewardKeyType), tabName));
						break;
					case "events":
						if (string.IsNullOrEmpty(tabName))
							GWMenuSuperSystem.Inst.LaunchEventMenu(EventsMenu.TabTypes.News);
						else
							GWMenuSuperSystem.Inst.LaunchEventMenu((EventsMenu.TabTypes)Enum.Parse(typeof(EventsMenu.TabTypes), tabName));
						break;
					case "offers":
						OffersMenu offersMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType<OffersMenu>();
						if (offersMenu == null)
						{
							if (string.IsNullOrEmpty(tabName))
								GWMenuSuperSystem.Inst.LaunchOffersMenu(OffersMenu.TabTypes.BundlePacks);
							else
								GWMenuSuperSystem.Inst.LaunchOffersMenu((OffersMenu.TabTypes)Enum.Parse(typeof(OffersMenu.TabTypes), tabName));
						}
						break;
					case "troops":
						TroopCollectionMenu troopsMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType<TroopCollectionMenu>();
						if (troopsMenu == null)
						{
							TroopCollectionMenu.UIModes troopsMode = string.IsNullOrEmpty(tabName) ? TroopCollectionMenu.UIModes.Troops : (TroopCollectionMenu.UIModes)Enum.Parse(typeof(TroopCollectionMenu.UIModes), tabName);
							GWMenuSuperSystem.Inst.LaunchTroopsMenu(troopsMode, -1, false, -1, "All", -1, null, false, TutorialMenu.TutorialStep.Unset, -1);
						}
						break;
					case "kingdom":
						// For this menu the tab value carries the kingdom id to move the map to.
						GWMenuSuperSystem.Inst.WorldMap.MoveMapToKingdomID(Convert.ToInt32(tabName), false);
						break;
					case "games":
						GWMenuSuperSystem.Inst.LaunchChoiceMenu(BaseChoiceMenu.MenuType.Minigames, null);
						break;
					case "rate":
						// Forcing the Rate type makes CheckForContentCallout consider only rate
						// callouts.
						Inst.CalloutTypeToShow = "Rate";
						Inst.CheckForContentCallout();
						break;
					case "settings":
						if (string.IsNullOrEmpty(tabName))
							GWMenuSuperSystem.Inst.TryLaunchSettingsMenu(false, SettingsMenu.TabType.General);
						else
							GWMenuSuperSystem.Inst.TryLaunchSettingsMenu(false, (SettingsMenu.TabType)Enum.Parse(typeof(SettingsMenu.TabType), tabName));
						break;
					case "petrescue":
						if (!CheckForPetRescueNotification(true))
							MessageDialog.ShowMessage("[PETRESCUE_EXPIRED]", LocalizationMgr.GetText("[PETRESCUE_EXPIRED_MESSAGE]"), "[OK]", null, null, null);
						break;
				}
				// The link is cleared only after a successful dispatch outside battle.
				DeepLinkMgr.DeepLinkReceived = null;
			}
		}
		catch (Exception e)
		{
			// The first failure, for example an unknown tab name, is reported and one retry is
			// scheduled. A failure during that retry is swallowed.
			if (!retry)
			{
				Port.GoWUtilities.SendError("Deeplink failed trying to load '" + DeepLinkMgr.DeepLinkReceived.SafeToString() + "'. Exception message: " + e.Message, e.StackTrace, "report_error");
				shouldRetry = true;
			}
		}

		if (shouldRetry)
		{
			// The retry is awaited and the link is then cleared whatever its outcome.
			yield return HandleDeepLink(true);
			DeepLinkMgr.DeepLinkReceived = null;
		}
	}

	public void ClearCachedUnlockData()
	{
		UnityEngine.Debug.Log("ClearCachedUnlockData");
		_CachedUnlockList.Clear();
	}

	public void ClearUnlockData()
	{
		UnityEngine.Debug.Log("ClearUnlockData");
		this.UnlockData.Clear();
	}

    /// <summary>
    /// Entries are pushed in array order, so the last element ends up on top of the stack; a null
    /// array is ignored.
    /// </summary>
    public void PushUnlockData(UnlockData[] newData)
    {
        if (newData != null)
        {
            for (int i = 0; i < newData.Length; i++)
            {
				PushSingleUnlockData(newData[i]);
            }
        }
    }

	public void CacheUnlockData()
	{
		ClearCachedUnlockData();
		// Stack.ToArray returns entries newest first, so merges go into the newest matching entry.
		// Merged counts are written into objects that the stack still holds.
		CollapseDuplicateUnlockData(_UnlockData.ToArray(), _CachedUnlockList);
		_CachedUnlockList.Sort(delegate(UnlockData a, UnlockData b)
		                       { 
			// Sorting puts new entries first, then higher rarity, then descriptions in ascending
			// order; for example, a new common reward comes before an old legendary one.
			int newValue = a.New.CompareTo(b.New);
			if (newValue != 0) return -newValue;
			int rarityValue = a.GetRarity().CompareTo(b.GetRarity());
			if (rarityValue != 0) return -rarityValue;

			return a.GetDescription().CompareTo(b.GetDescription());
		}); // sort by rarity
	}

	private static void CheckForNewFlag(UnlockData existingEntry, UnlockData checkEntry)
	{
		// Once an entry is new it stays new; an old entry becomes new when merged with a new one.
		if (!existingEntry.New)
			existingEntry.New = checkEntry.New;
	}

	public void CollapseDuplicateUnlockData (UnlockData[] originalData, List<UnlockData> collapsedData)
	{
		if (originalData == null)
			return;
		
		Action<UnlockData> addUnlockEntry = delegate(UnlockData data) {
			collapsedData.Add(data); 
		};
		
		foreach (UnlockData unlockEntry in originalData)
		{
			// Entries at or above 6000 skip the merge rules and are always added as their own row.
			if (unlockEntry.TreasureTroopId >= 6000)
			{
				// can't stack guild trophies
				addUnlockEntry(unlockEntry);
			}
			else
			{
				// Only the first rule whose ShouldCollapseFunc accepts the entry is used.
				FunctionsForUnlockCollapsing evalFunc = CollapseData.Find(delegate(FunctionsForUnlockCollapsing eval)
                { 
                    return eval.ShouldCollapseFunc(unlockEntry); 
                });

                if (evalFunc != null)
				{
					if (evalFunc.FindCollapsibleEntry == null)
					{
						addUnlockEntry(unlockEntry);
					}
					else
					{
						// The target must be covered by the same rule and match it. For example, a
						// new gold entry finds the gold row already in the list and is folded into
						// it instead of being added.
						UnlockData collapsibleUnlockEntry = collapsedData.Find(delegate(UnlockData searchEntry)
                                                                               {
							return ( evalFunc.ShouldCollapseFunc( searchEntry ) && evalFunc.FindCollapsibleEntry( unlockEntry, searchEntry ) );
						});
						
						if (collapsibleUnlockEntry == null)
						{
							addUnlockEntry(unlockEntry);
						}
						else 
						{
							// The amounts are summed first, then any special merge adds the
							// type-specific count.
							if (evalFunc.ShouldCollapseAmounts)
							{
								FunctionsForUnlockCollapsing.CollapseUnlockAmounts(unlockEntry, collapsibleUnlockEntry);
							}

							if (evalFunc.DoSpecialCollapseFunc != null)
							{
								evalFunc.DoSpecialCollapseFunc(unlockEntry, collapsibleUnlockEntry);
							}
						}
					}
	            }
	            else
	            {
	                // Entries that no rule covers are always kept as separate rows.
	                addUnlockEntry(unlockEntry);
	            }
			}
		}
	}

	private void PushSingleUnlockData(UnlockData newData)
	{
		//Begin gather data for ProgressionCallout
		if (newData.TroopAmount > 0)
		{
			// A troop reward of rarity index 5 forces the next content callout to be of the Rate
			// type and zeroes NextContentCalloutShowTime.
			GWTroopData troopData = Inst.WorldData.GetTroop(newData.TroopId);
			if (troopData != null && troopData.GetRarityIndex() == 5)
			{
				Inst.CalloutTypeToShow = "Rate";
				Inst.NextContentCalloutShowTime = 0;
			}
		}
		//End gather data for ProgressionCallout
		this.UnlockData.Push(newData);
	}

    public int[] GetPossibleTroopsForKeyType(RewardKeyType keyType, KingdomData kingdomData = null)
    {
        ChestData chestData = GetChestData(keyType, kingdomData);
        // Returns the chest's display troops; the same lookup rules as GetChestData apply.
        return chestData.DisplayTroopIds;
    }

    public ChestData GetChestData(RewardKeyType keyType, KingdomData kingdomData = null)
    {
        ChestData chestData;
        // A kingdom-specific chest, keyed by kingdom id, wins when present; otherwise the chest is
        // keyed by the key type's integer value. Chests must be loaded, and the dictionary indexer
        // throws KeyNotFoundException for a missing key.
        if (kingdomData != null && Chests.ContainsKey(kingdomData.Id))
        {
            chestData = Chests[kingdomData.Id];
        }
        else
        {
            chestData = Chests[(int)keyType];
        }

        return chestData;
    }

	public int[] GetUniqueRaritySortedTroopList(int[] possibleTroops)
	{
		// Duplicates are removed first, then the troops are ordered from highest to lowest rarity
		// by TroopRarityComparer.
		int[] result = possibleTroops.Distinct().ToArray();
		Array.Sort(result, new GWGameState.TroopRarityComparer());
		
		return result;
	}

	public int[] GetTroopRaritiesInTroopList(int[] possibleTroops)
	{
		// Collects each known troop's rarity once and returns them in ascending order; troops with
		// rarities 3, 1 and 3 give {1, 3}. Unknown troops are skipped.
		List<int> rarities = new List<int>();
		foreach (int troopId in possibleTroops)
		{
			GWTroopData troopData = GWTroopDataMgr.Inst.GetTroopData(troopId);
			if(troopData != null)
			{
				int rarity = troopData.GetRarityIndex();
				if(rarities.Contains(rarity) == false)
				{
					rarities.Add(rarity);
				}
			}
		}
		
		rarities.Sort();
		
		return rarities.ToArray();
	}

	
	public int[] GetUniqueTroopListInRarity(int[] possibleTroops, int rarity)
	{
		int[] result = possibleTroops.Distinct().ToArray();
		List<int> finalResults = new List<int>();
		for(int i=0; i<result.Length; ++i)
		{
			GWTroopData troopData = GWTroopDataMgr.Inst.GetTroopData(result[i]);
			if(troopData != null && troopData.GetRarityIndex() == rarity)
			{
				finalResults.Add(result[i]);
			}
		}
		
		// When no troop has the requested rarity, the search steps down one rarity at a time. For
		// example, rarity 3 with only rarity-1 troops tries 3, then 2, then 1 and returns those
		// troops.
		if(finalResults.Count == 0)
		{
			if(rarity >= 0)
			{
				finalResults.AddRange(GetUniqueTroopListInRarity(possibleTroops, (rarity - 1)));
			}
			if(finalResults.Count == 0)
			{
				// When the step-down finds nothing, the list falls back to the single id 6000, and
				// that value passes up through every level of the recursion.
				finalResults.Add(6000);
			}
		}
		
		return finalResults.ToArray();
	}

	public static int GetRuneRarityIndex(int runeId)
	{
		// Rune ids below 6 map to rarity 0, 6 to 11 to rarity 1, 12 to 17 to rarity 2, 18 to 38 to
		// rarity 3, and everything else to rarity 4; for example, rune 20 gives 3 and rune 40
		// gives 4.
		int rarityIndex = 4;

		if (runeId < 6)
		{
			rarityIndex = 0;
		}
		else if (runeId < 12)
		{
			rarityIndex = 1;
		}
		else if (runeId < 18)
		{
			rarityIndex = 2;
		}
		else if (runeId < 39)
		{
			rarityIndex = 3;
		}

		return rarityIndex;
	}	
	
	public UnityEngine.Color GetRuneRarityColor(int runeId)
	{
		int rarityIndex = GetRuneRarityIndex(runeId);
		// RarityColors must hold at least five entries, because GetRuneRarityIndex can return 4.
		return TroopDataMgr.RarityColors[rarityIndex];
	}

	/// <summary>
	/// Logs three tab-separated tables to the console: traits sorted by code, troops sorted by
	/// localized name with their kingdoms, and weapons in world-data order.
	/// </summary>
	public void DumpTroopInformation()
	{
		// Traits
		List<TraitDescription> tempTraits = new List<TraitDescription>(TraitsMgr.Descriptions);
		tempTraits.Sort(delegate(TraitDescription a, TraitDescription b) {
			return a.Code.CompareTo(b.Code);
		});
		StringBuilder traits = new StringBuilder();
		StringBuilder header = new StringBuilder();
		header.Append("Code\t");
		header.Append("Name\t");
		header.Append("Activation\t");
		header.Append("TraitType\t");
		header.Append("Filter\t");
		header.Append("Modifier\t");
		header.Append("Trigger\t");
		header.Append("Description");
		traits.AppendLine(header.ToString());
		foreach (var l in tempTraits)
		{
			// Traits with an empty code are left out of the table.
			if (string.IsNullOrEmpty(l.Code))
				continue;
			StringBuilder line = new StringBuilder();
			line.Append(l.Code + "\t");
			line.Append(LocalizationMgr.Inst.GetEntry(l.Name) + "\t");
			line.Append(l.Activation + "\t");
			line.Append(l.TraitType + "\t");
			line.Append(l.Filter + "\t");
			line.Append(l.Modifier + "\t");
			line.Append(l.Trigger + "\t");
			line.Append(LocalizationMgr.Inst.GetEntry(l.Description) + "\t");
			traits.AppendLine(line.ToString());
		}
		Debug.Log(traits);
		
		// Troops Data
		List<GWTroopData> tempTroops = new List<GWTroopData>(Inst.WorldData.Troops);
		tempTroops.Sort(delegate(GWTroopData a, GWTroopData b) {
			return LocalizationMgr.Inst.GetEntry(a.Name).CompareTo(LocalizationMgr.Inst.GetEntry(b.Name));
		});
		traits = new StringBuilder();
		traits.AppendLine("Id\tName\tType\tRarity\tSpell\tTrait1\tTrait2\tTrait3\tId\tName");
		foreach (var troop in tempTroops)
		{
			StringBuilder line = new StringBuilder();
			line.Append(troop.Id + "\t");
			line.Append(LocalizationMgr.Inst.GetEntry(troop.Name) + "\t");
			// The number of type columns follows the troop's type array, so the columns after it
			// can shift from row to row.
			string[] troopTypes = troop.GetTroopTypeArray();
			for(int i=0; i<troopTypes.Length; ++i)
			{
				line.Append(troopTypes[i] + "\t");
			}
			line.Append(troop.TroopRarity + "\t");
			line.Append(LocalizationMgr.Inst.GetEntry(troop.Spell.Name) + "\t");
			// Expects every troop to have at least three traits.
			line.Append(troop.Traits[0] + "\t");
			line.Append(troop.Traits[1] + "\t");
			line.Append(troop.Traits[2] + "\t");
			bool found = false;
			// Every kingdom containing the troop is appended, so a troop found in two kingdoms
			// gets two id and name pairs.
			foreach (KingdomData kingdom in Inst.KingdomDataMgr.KingdomData)
			{
				if (kingdom.HasTroop(troop.Id))
				{
					found = true;
					line.Append(kingdom.Id + "\t");
					line.Append(LocalizationMgr.Inst.GetEntry(kingdom.Name) + "\t");
				}
			}
			if (!found)
				line.Append("\tERROR: Kingdom not found");
			traits.AppendLine(line.ToString());
		}
		Debug.Log(traits);
		
		// Weapons
		traits = new StringBuilder();
		header = new StringBuilder();
		header.Append("Id\tName");
		traits.AppendLine(header.ToString());
		foreach (var weapon in Inst.WorldData.Weapons)
		{
			StringBuilder line = new StringBuilder();
			line.Append(weapon.Id + "\t" + weapon.Name);
			traits.AppendLine(line.ToString());
		}
		Debug.Log(traits);
	}
}
