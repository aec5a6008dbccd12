/*
 * Runs an automated mode that takes queued teams fetched from several platform servers, pairs them
 * two at a time and hands out codes on timers. GetTeamsAndResultAsync drives each round. It points
 * GWMaster.Inst.ServerConfig at each platform's config in turn, sends that platform's results from
 * the last SelectedTeams pair along with the queue's upcoming fighters, and merges the teams and
 * codes that come back. It then picks the next pair and restores the original config. The
 * SaltyBetTeams queue, the SelectedTeams pair and the Codes dictionary are shared by these steps,
 * and the static settings may be replaced from a settings file on every round.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Platforms = GoWApplication.Platforms;

public class SaltyBetMgr : MonoBehaviour
{
	/// <summary>
	/// Results is cast to and from int in SaltyBetRecord.LastResult and in ServerReturnData, so the
	/// order of its members fixes those stored numbers.
	/// </summary>
	public enum Results
	{
		NotStarted,
		Win,
		Loss,
		Draw,
		Count
	}

	public enum SortingType
	{
		None,
		Count
	}

	public class SaltyBetGameData
	{
		public long GameLength = 900L;

		public string[] LocalCodes;

		public bool CheckForGameDataMods = true;

		public long WorldJsonIntervalTime = 3600L;

		public int CodeMinIntervalTime = 7200;

		public int CodeMaxIntervalTime = 14400;

		public int CodeMinDisplayTime = 300;

		public float RandomCodeChance = 0.5f;

		public float StartGameSpeed = 1.5f;

		public bool CleanUpMemory = true;

		public int IdealQueueSize = 10;

		public int MaxQueueFightsOutput = int.MaxValue;

		public string QueueOutputTextStyle = "{0} vs. {1}";

		public string StatOutputTextStyle = "{0} ({3})\nLevel: {2}\nGuild: {1}\nWins: {4}, Losses: {5}, Draws: {6}\nStreak: {7}, Best Streak: {8}, LastResult: {9}";
	}

	public class SaltyBetData
	{
		/// <summary>
		/// Keeps running totals for one team. Only Win, Loss and Draw change it.
		/// </summary>
		public class SaltyBetRecord
		{
			public int Wins;

			public int Losses;

			public int Draws;

			public int CurrentWinStreak;

			public int LongestWinStreak;

			public int LastResult;

			public Results GetLastResult()
			{
				return (Results)LastResult;
			}

			/// <summary>
			/// NotStarted, Count and any int outside the enum fall through to the localized
			/// not-available text.
			/// </summary>
			public string GetLastResultString()
			{
				Results lastResult = GetLastResult();
				switch (lastResult)
				{
				case Results.Win:
				case Results.Loss:
				case Results.Draw:
					return lastResult.ToString();
				default:
					return LocalizationMgr.GetText("[N_A]", new object[0]);
				}
			}

			/// <summary>
			/// Results other than Win, Loss and Draw return early, leaving even LastResult
			/// untouched. A win raises the streak and the best streak, a loss resets the streak,
			/// and a draw leaves the streak as it is. For example, Win, Win, Loss, Win ends with
			/// CurrentWinStreak 1 and LongestWinStreak 2.
			/// </summary>
			public void UpdateResult(Results newResult)
			{
				if (newResult != Results.Win && newResult != Results.Loss && newResult != Results.Draw)
				{
					return;
				}
				switch (newResult)
				{
				case Results.Win:
					Wins++;
					CurrentWinStreak++;
					LongestWinStreak = ((CurrentWinStreak > LongestWinStreak) ? CurrentWinStreak : LongestWinStreak);
					break;
				case Results.Loss:
					Losses++;
					CurrentWinStreak = 0;
					break;
				case Results.Draw:
					Draws++;
					break;
				}
				LastResult = (int)newResult;
			}
		}

		public string UserId;

		public string Name;

		public string GuildName;

		public int Level;

		/// <summary>
		/// Opponent fields keep these defaults until SetOpponentData gets a non-null team, so
		/// ServerReturnData reports them for a team that never had an opponent set.
		/// </summary>
		public string OpponentName = "Unknown";

		public string OpponentGuildName = "none";

		public int OpponentLevel = 1;

		public int BannerId = 3000;

		public int[] TroopIds;

		public Platforms Platform;

		public Platforms OpponentPlatform;

		public int Skin_Body;

		public int Skin_Head;

		public int Race;

		public int RaceAlt;

		public int Gender;

		public int Skin_Costume;

		public int Skin_FaceFeature;

		public int Skin_FaceFeatureColor;

		public int Skin_Hair;

		public int Skin_HairColor;

		public int PetId;

		public int[] DefenseTeamPreferences;

		public long SubmitTime;

		public int Priority;

		public SaltyBetRecord Records;

		public Results Result;

		public string TimeTaken = string.Empty;

		/// <summary>
		/// Built lazily from the Race, Gender and Skin_ fields on first read and cached after that,
		/// so later changes to those fields do not reach the avatar unless the cache is replaced
		/// through the setter.
		/// </summary>
		protected AvatarData _avatarData;

		public AvatarData AvatarData
		{
			get
			{
				if (_avatarData == null)
				{
					_avatarData = new AvatarData();
					_avatarData.Race = (Avatar.Races)Race;
					_avatarData.Gender = (Avatar.Genders)Gender;
					_avatarData.Armor = Skin_Body;
					_avatarData.RaceAlt = RaceAlt;
					_avatarData.CostumeHelmet = Skin_Head;
					_avatarData.CostumeArmor = Skin_Costume;
					_avatarData.FaceFeature = Skin_FaceFeature;
					_avatarData.FaceFeatureColor = Skin_FaceFeatureColor;
					_avatarData.Hair = Skin_Hair;
					_avatarData.HairColor = Skin_HairColor;
					_avatarData.PetId = PetId;
				}
				return _avatarData;
			}
			set
			{
				_avatarData = value;
			}
		}

		public bool IsValid()
		{
			return true;
		}

		public SaltyBetRecord GetSaltyBetRecord()
		{
			if (Records == null)
			{
				Records = new SaltyBetRecord();
			}
			return Records;
		}

		/// <summary>
		/// Steam, iOS and Android share one server config, so all three map to Steam. Other values
		/// pass through unchanged, including Platforms.Count on generic teams, which therefore
		/// matches none of the platform keys used in GetTeamsAndResultAsync.
		/// </summary>
		public Platforms GetServerPlatform()
		{
			switch (Platform)
			{
			case Platforms.Steam:
			case Platforms.iOS:
			case Platforms.Android:
				return Platforms.Steam;
			default:
				return Platform;
			}
		}

		public void SetOpponentData(SaltyBetData otherData)
		{
			if (otherData != null)
			{
				OpponentName = otherData.Name;
				OpponentGuildName = otherData.GuildName;
				OpponentLevel = otherData.Level;
				OpponentPlatform = otherData.Platform;
			}
		}

		/// <summary>
		/// Packs this team's outcome with its opponent's name, guild, level and platform. The enums
		/// are written as ints.
		/// </summary>
		public Port.GenericObject ServerReturnData()
		{
			Port.GenericObject genericObject = new Port.GenericObject();
			genericObject.Set("UserId", UserId);
			genericObject.Set("Result", (int)Result);
			genericObject.Set("OtherName", OpponentName);
			genericObject.Set("OtherGuild", OpponentGuildName);
			genericObject.Set("OtherLevel", OpponentLevel);
			genericObject.Set("OtherPlatform", (int)OpponentPlatform);
			genericObject.Set("TimeTaken", TimeTaken);
			return genericObject;
		}

		/// <summary>
		/// Teams match when they are the same object or have equal UserId strings. Two teams whose
		/// UserId are both null also match, because == on strings treats two nulls as equal.
		/// </summary>
		public bool DoesOtherDataMatch(SaltyBetData other)
		{
			if (other == null)
			{
				return false;
			}
			if (this == other)
			{
				return true;
			}
			if (UserId == other.UserId)
			{
				return true;
			}
			return false;
		}
	}

	public const string SALTYBET_DIRECTORY = "C:/GemsOfWar/LongBoi/SaltyBet/";

	public static string RandomKey = string.Empty;

	/// <summary>
	/// Set false when a round fails to load and true only after a full round has finished and the
	/// next pair is chosen.
	/// </summary>
	public static bool IsReady = false;

	/// <summary>
	/// These static settings start at the same defaults as SaltyBetGameData, and
	/// SetGameDataFromFile overwrites them from the settings file on each round.
	/// </summary>
	public static long GameLength = 900L;

	public static long LastStartTime = 0L;

	public static float StartGameSpeed = 1.5f;

	public static bool CleanUpMemory = true;

	public static int IdealQueueSize = 10;

	public static int MaxQueueFightsOutput = int.MaxValue;

	public static string QueueOutputTextStyle = "{0} vs. {1}";

	public static string StatOutputStyle = "{0} ({3})\nLevel: {2}\nGuild: {1}\nWins: {4}, Losses: {5}, Draws: {6}\nStreak: {7}, Best Streak: {8}, LastResult: {9}";

	/// <summary>
	/// Holds the config loaded for each server platform. Keys are only PS4, XboxOne or Steam,
	/// because SetServerLinkToPlatformAsync folds every other platform into Steam.
	/// </summary>
	protected Dictionary<Platforms, GoWServerConfig> ServerConfigs;

	protected bool isInitialized;

	/// <summary>
	/// The config that was active before any platform switch. ResetServerConfig puts it back after
	/// each round or failure.
	/// </summary>
	protected GoWServerConfig OriginalConfig;

	protected Coroutine closeDialogsCoroutine;

	/// <summary>
	/// Maps each code to whether it has already been shown (true) or is still available (false).
	/// </summary>
	public Dictionary<string, bool> Codes;

	/// <summary>
	/// These times are in the same units as GWGameState.CurrentServerTime, and interval settings
	/// are multiplied by 1000 before being added. A starting value of -1 means the first check
	/// always passes.
	/// </summary>
	protected long nextUpdateTime = -1L;

	protected long nextCodeTime = -1L;

	protected long codeHideTime = -1L;

	protected string lastShownCode = string.Empty;

	protected bool checkForWorldJsonMods = true;

	protected long worldJsonUpdateInterval = 3600L;

	protected int codeMinimumIntervalTime = 7200;

	protected int codeMaximumIntervalTime = 14400;

	protected int codeMinimumDisplayTime = 300;

	protected float randomCodeChance = 0.5f;

	/// <summary>
	/// The queue of teams waiting to fight, in fight order. Every two entries form one upcoming
	/// round.
	/// </summary>
	public List<SaltyBetData> SaltyBetTeams = new List<SaltyBetData>(32);

	/// <summary>
	/// Exactly two slots for the current pair. They stay set after a round so the next fetch can
	/// report their Result to the servers.
	/// </summary>
	public SaltyBetData[] SelectedTeams = new SaltyBetData[2];

	public static SaltyBetMgr Inst
	{
		get
		{
			return GWGameState.Inst.SaltyBetMgr;
		}
	}

	public Coroutine GetTeamsAndResult()
	{
		return StartCoroutine(GetTeamsAndResultAsync());
	}

	public IEnumerator GetTeamsAndResultAsync()
	{
		// Captured before any platform switch so the original config can be restored afterwards.
		if (OriginalConfig == null)
		{
			OriginalConfig = GWMaster.Inst.ServerConfig;
		}
		// Starts the dismissal loop again, so any dialog still open from an earlier round is
		// confirmed automatically.
		CloseErrorMessages();
		if (!isInitialized)
		{
			// On the first run, every platform's config is loaded one by one. Each switch is
			// yielded so the loads do not overlap.
			for (int platformIndex = 0; platformIndex < (int)Platforms.Count; platformIndex++)
			{
				yield return SetServerLinkToPlatform((Platforms)platformIndex);
			}
			ResetServerConfig();
			List<string> usedCodes = GetUsedCodes();
			// Known used codes go in marked as shown, without overriding codes that are already
			// listed.
			AddCodesToDictionary(usedCodes.ToArray(), true, false);
			WriteQueueToTextFile(SaltyBetTeams, true);
			WritePlayerStatsToTextFile(new SaltyBetData[2]);
			isInitialized = true;
		}
		// When no unused code is left, the loaders are asked to generate more.
		bool needsMoreCodes = !HasValidCodes();
		// Fills the queue up to IdealQueueSize. For example, with an ideal of 10 and 7 queued, 3
		// teams are requested, and a full queue asks for 0.
		int newTeamsRequired = Mathf.Clamp(IdealQueueSize - SaltyBetTeams.Count, 0, int.MaxValue);
		List<SaltyBetData> newSaltyBetTeams = new List<SaltyBetData>(newTeamsRequired * ServerConfigs.Count);
		foreach (KeyValuePair<Platforms, GoWServerConfig> serverType in ServerConfigs)
		{
			yield return SetServerLinkToPlatform(serverType.Key);
			GWSaltyBetGetLoader saltyBetLoader = GWSaltyBetGetLoader.Inst;
			// Only the teams from the last pair that belong to this server are reported. The
			// loader gets null when none of them do.
			saltyBetLoader.RoundResults = GetDataForPlatform(serverType.Key, SelectedTeams);
			saltyBetLoader.GenerateCodes = needsMoreCodes;
			saltyBetLoader.TeamsNeeded = newTeamsRequired;
			saltyBetLoader.UpcomingFighters = GetUpcomingFighters(serverType.Key, SaltyBetTeams);
			yield return saltyBetLoader.DoRequest();
			// Any loader error stops the whole round. The config is restored and IsReady cleared,
			// and SelectedTeams and the queue stay as they were.
			if (saltyBetLoader.LoadResult != null && !string.IsNullOrEmpty(saltyBetLoader.LoadResult.error))
			{
				ResetServerConfig();
				IsReady = false;
				yield return MessageDialog.ShowError("[ERROR]", "Error loading SaltyBet. Exiting out now and please try again later!");
				yield break;
			}
			SaltyBetData[] newFights = saltyBetLoader.NewFights;
			int newTeamsFound = 0;
			if (newFights != null)
			{
				newSaltyBetTeams.AddRange(newFights);
				newTeamsFound = newFights.Length;
			}
			// A platform that returns fewer teams than IdealQueueSize raises the request for the
			// next platform. For example, 3 required and 4 returned makes the next request 3 + (10
			// - 4) = 9.
			if (newTeamsFound < IdealQueueSize)
			{
				newTeamsRequired += IdealQueueSize - newTeamsFound;
			}
			// Codes returned by the server are marked unused, including ones already listed as
			// shown.
			AddCodesToDictionary(saltyBetLoader.GameCodes, false, true);
		}
		AddTeamsToQueue(newSaltyBetTeams);
		// Read after fetching, so edits to the settings file take effect for the next round's
		// queue size and for the timing of later code and refresh checks.
		SetGameDataFromFile();
		long currentServerTime = GWGameState.Inst.CurrentServerTime;
		// World data and language are reloaded at most once per worldJsonUpdateInterval. For
		// example, 3600 pushes the next check 3,600,000 server-time units ahead.
		if (checkForWorldJsonMods && currentServerTime > nextUpdateTime)
		{
			if (GWGameState.Inst.Features != null && GWGameState.Inst.Features.Load_World_JSON_On_Relogin)
			{
				yield return GWWorldLoader.DoRequest();
			}
			if (GWGameState.Inst.Features != null && GWGameState.Inst.Features.Load_Language_On_Relogin && LocalizationMgr.IsLanguageUpdateAvailable())
			{
				yield return LocalizationMgr.UpdateCurrentLanguage(false);
				LocalizationMgr.Inst.LoadLanguage();
			}
			nextUpdateTime = currentServerTime + worldJsonUpdateInterval * 1000;
		}
		// Takes the first two non-null, valid entries in queue order for the next pair.
		int teamsFound = 0;
		for (int i = 0; i < SaltyBetTeams.Count; i++)
		{
			SaltyBetData saltyBetData = SaltyBetTeams[i];
			if (saltyBetData != null && saltyBetData.IsValid())
			{
				SelectedTeams[teamsFound] = saltyBetData;
				if (++teamsFound >= SelectedTeams.Length)
				{
					break;
				}
			}
		}
		// When the queue holds fewer than two usable teams, the empty slots are filled with random
		// generic teams.
		if (teamsFound < SelectedTeams.Length)
		{
			while (teamsFound < SelectedTeams.Length)
			{
				SaltyBetData genericTeam = GetGenericTeam();
				SelectedTeams[teamsFound] = genericTeam;
				teamsFound++;
			}
		}
		// The chosen teams are removed by UserId match after selection, so the queue keeps only
		// teams that have not fought yet.
		RemoveTeamsFromQueue(SelectedTeams);
		WritePlayerStatsToTextFile(SelectedTeams);
		WriteQueueToTextFile(SaltyBetTeams);
		// This runs before IsReady is set, so the cleanup finishes (or is skipped) before the next
		// pair is marked ready.
		yield return ReleaseMemory();
		IsReady = true;
		ResetServerConfig();
	}

	/// <summary>
	/// Drops every incoming team whose UserId is already in the queue, then shuffles the rest and
	/// appends them. It walks backwards so RemoveAt does not skip entries, and it changes the
	/// caller's list. Duplicates that occur only within the incoming list are not removed.
	/// </summary>
	protected void AddTeamsToQueue(List<SaltyBetData> newFighters, SortingType sortType = SortingType.None)
	{
		if (newFighters == null || newFighters.Count <= 0)
		{
			return;
		}
		for (int fighterIndex = newFighters.Count - 1; fighterIndex >= 0; fighterIndex--)
		{
			SaltyBetData check = newFighters[fighterIndex];
			for (int i = 0; i < SaltyBetTeams.Count; i++)
			{
				SaltyBetData saltyBetData = SaltyBetTeams[i];
				if (!saltyBetData.DoesOtherDataMatch(check))
				{
					continue;
				}
				newFighters.RemoveAt(fighterIndex);
				break;
			}
		}
		newFighters.Shuffle();
		SaltyBetTeams.AddRange(newFighters);
	}

	public void RemoveTeamsFromQueue(SaltyBetData[] removeDataArray)
	{
		if (removeDataArray == null)
		{
			return;
		}
		for (int i = 0; i < removeDataArray.Length; i++)
		{
			RemoveTeamFromQueue(removeDataArray[i]);
		}
	}

	/// <summary>
	/// Removes at most one entry per call, scanning from the end of the queue, so the last matching
	/// entry goes.
	/// </summary>
	public void RemoveTeamFromQueue(SaltyBetData removeData)
	{
		if (removeData == null || SaltyBetTeams == null)
		{
			return;
		}
		for (int teamIndex = SaltyBetTeams.Count - 1; teamIndex >= 0; teamIndex--)
		{
			if (SaltyBetTeams[teamIndex].DoesOtherDataMatch(removeData))
			{
				SaltyBetTeams.RemoveAt(teamIndex);
				break;
			}
		}
	}

	/// <summary>
	/// Returns null when cleanup is disabled. Yielding null lets the caller go on after one frame.
	/// </summary>
	protected Coroutine ReleaseMemory()
	{
		if (!CleanUpMemory)
		{
			return null;
		}
		return StartCoroutine(ReleaseMemoryAsync());
	}

	/// <summary>
	/// Each stage catches and logs its own exceptions, so a failure here never stops the round.
	/// Waiting a frame and then to the end of the frame before unloading assets and collecting
	/// gives the released draw calls time to settle.
	/// </summary>
	protected IEnumerator ReleaseMemoryAsync()
	{
		try
		{
			UIDrawCall.ReleaseInactive();
		}
		catch (Exception exception)
		{
			if (exception != null)
			{
				Debug.LogWarning("Error Releasing Inactive Drawcalls in SaltyBet. What went wrong? Error: " + exception);
			}
		}
		yield return null;
		yield return HelperFunctions.waitForEndOfFrame;
		try
		{
			if (!HelperFunctions.ShouldLoadAssetsOnStart())
			{
				Resources.UnloadUnusedAssets();
			}
			GC.Collect();
		}
		catch (Exception exception)
		{
			if (exception != null)
			{
				Debug.LogWarning("Error Unloading Unused Assets and Garbage Collection in SaltyBet. What went wrong? Error: " + exception);
			}
		}
	}

	/// <summary>
	/// OverwriteParseURL is called after the config is restored so the derived URL follows the
	/// original config again.
	/// </summary>
	protected void ResetServerConfig()
	{
		GWMaster.Inst.ServerConfig = OriginalConfig;
		GoWApplication.OverwriteParseURL();
	}

	/// <summary>
	/// Rebuilds the pair array if it does not have exactly two slots, and clamps the index, so -1
	/// reads slot 0 and 5 reads slot 1. An empty slot is filled with a generic team.
	/// </summary>
	public SaltyBetData GetDataForPlayerIndex(int index)
	{
		if (SelectedTeams == null || SelectedTeams.Length != 2)
		{
			SelectedTeams = new SaltyBetData[2];
		}
		index = Mathf.Clamp(index, 0, SelectedTeams.Length - 1);
		if (SelectedTeams[index] == null)
		{
			SelectedTeams[index] = GetGenericTeam();
		}
		return SelectedTeams[index];
	}

	/// <summary>
	/// Starts from a clone of the local user's data and replaces its identity, avatar, level and
	/// guild with the chosen team's, marking the clone as PvP data.
	/// </summary>
	public GWUserData GetUserDataForPlayerIndex(int index)
	{
		SaltyBetData playerData = GetDataForPlayerIndex(index);
		GWUserData userData = GWGameState.Inst.UserData.CloneUserData();
		userData.IsPvPData = true;
		userData.Name = playerData.Name;
		userData.Id = playerData.UserId;
		userData.SetAvatarData(playerData.AvatarData);
		userData.Level = playerData.Level;
		userData.GuildName = playerData.GuildName;
		return userData;
	}

	/// <summary>
	/// Returns null instead of an empty array when no team maps to this server.
	/// GetTeamsAndResultAsync passes that null straight to the loader.
	/// </summary>
	public SaltyBetData[] GetDataForPlatform(Platforms platform, SaltyBetData[] checkData)
	{
		if (checkData == null)
		{
			return null;
		}
		List<SaltyBetData> platformData = new List<SaltyBetData>();
		for (int i = 0; i < checkData.Length; i++)
		{
			SaltyBetData saltyBetData = checkData[i];
			if (saltyBetData != null && saltyBetData.GetServerPlatform() == platform)
			{
				platformData.Add(saltyBetData);
			}
		}
		if (platformData.Count > 0)
		{
			return platformData.ToArray();
		}
		return null;
	}

	/// <summary>
	/// Each fighter's round number comes from its index in the whole queue, not only among this
	/// platform's teams. With two fighters per round, indices 0 and 1 get round 1 and index 4 gets
	/// round 3. When a UserId appears more than once, only its earliest round is kept.
	/// </summary>
	public Dictionary<string, int> GetUpcomingFighters(Platforms platform, List<SaltyBetData> checkData, int fightersPerRound = 2)
	{
		if (checkData == null)
		{
			return null;
		}
		Dictionary<string, int> fighterRounds = new Dictionary<string, int>();
		for (int i = 0; i < checkData.Count; i++)
		{
			SaltyBetData saltyBetData = checkData[i];
			if (saltyBetData != null && saltyBetData.GetServerPlatform() == platform && !fighterRounds.ContainsKey(saltyBetData.UserId))
			{
				fighterRounds.Add(saltyBetData.UserId, Mathf.FloorToInt((float)i / (float)fightersPerRound) + 1);
			}
		}
		return fighterRounds;
	}

	public void SetGameDataFromFile()
	{
		// A missing or unreadable file, or any exception, leaves the current settings as they are.
		// Codes from the file are added as unused, but codes already listed keep their state.
		try
		{
			string path = "C:/GemsOfWar/LongBoi/SaltyBet/Settings.cfg";
			if (!File.Exists(path))
			{
				return;
			}
			string value = File.ReadAllText(path);
			SaltyBetGameData saltyBetGameData = GWJson.DeserializeObject<SaltyBetGameData>(value);
			if (saltyBetGameData == null)
			{
				return;
			}
			GameLength = saltyBetGameData.GameLength;
			checkForWorldJsonMods = saltyBetGameData.CheckForGameDataMods;
			worldJsonUpdateInterval = saltyBetGameData.WorldJsonIntervalTime;
			codeMaximumIntervalTime = saltyBetGameData.CodeMaxIntervalTime;
			codeMinimumIntervalTime = saltyBetGameData.CodeMinIntervalTime;
			codeMinimumDisplayTime = saltyBetGameData.CodeMinDisplayTime;
			randomCodeChance = saltyBetGameData.RandomCodeChance;
			StartGameSpeed = saltyBetGameData.StartGameSpeed;
			CleanUpMemory = saltyBetGameData.CleanUpMemory;
			IdealQueueSize = saltyBetGameData.IdealQueueSize;
			MaxQueueFightsOutput = saltyBetGameData.MaxQueueFightsOutput;
			QueueOutputTextStyle = saltyBetGameData.QueueOutputTextStyle;
			StatOutputStyle = saltyBetGameData.StatOutputTextStyle;
			AddCodesToDictionary(saltyBetGameData.LocalCodes);
		}
		catch (Exception)
		{
		}
	}

	public Coroutine SetServerLinkToPlatform(Platforms platform)
	{
		return StartCoroutine(SetServerLinkToPlatformAsync(platform));
	}

	public IEnumerator SetServerLinkToPlatformAsync(Platforms platform)
	{
		if (OriginalConfig == null)
		{
			OriginalConfig = GWMaster.Inst.ServerConfig;
		}
		if (ServerConfigs == null)
		{
			ServerConfigs = new Dictionary<Platforms, GoWServerConfig>();
		}
		// Any non-console platform is folded into Steam. A config is loaded once per server key
		// and then reused, so after the first round switching costs only the assignment below.
		if (!ServerConfigs.ContainsKey(platform) || ServerConfigs[platform] == null)
		{
			string statusUrl = "https://status.servers.example/";
			switch (platform)
			{
			case Platforms.PS4:
				statusUrl += "gemsofwar_ps4_status_v2.txt";
				break;
			case Platforms.XboxOne:
				statusUrl += "gemsofwar_xb1_status_v2.txt";
				break;
			case Platforms.Steam:
			case Platforms.iOS:
			case Platforms.Android:
			default:
				platform = Platforms.Steam;
				statusUrl += "gemsofwar_pcmobunity_status_v2.txt";
				break;
			}
			if (!ServerConfigs.ContainsKey(platform))
			{
				// Right after the load, the config is taken from GWMaster.Inst.ServerConfig, which
				// is why the original must be restored afterwards.
				yield return GoWServerManager.LoadServerData(statusUrl, false);
				ServerConfigs.Add(platform, GWMaster.Inst.ServerConfig);
			}
		}
		GWMaster.Inst.ServerConfig = ServerConfigs[platform];
		GoWApplication.OverwriteParseURL();
	}

	/// <summary>
	/// Builds a placeholder team with four random released, visible troops (repeats allowed), a
	/// random name and level from 1 to 999, and a random avatar. The troop loop only ends if at
	/// least one such troop exists. Platform is set to Platforms.Count so the team maps to no
	/// server.
	/// </summary>
	public static SaltyBetData GetGenericTeam()
	{
		GWTroopData[] troopData = GWTroopDataMgr.Inst.TroopData;
		List<int> troopIds = new List<int>();
		while (troopIds.Count < 4)
		{
			GWTroopData randomValue = HelperFunctions.GetRandomValue(troopData);
			if ((randomValue != null && randomValue.IsReleased) && !randomValue.Invisible)
			{
				troopIds.Add(randomValue.Id);
			}
		}
		List<KingdomData> releasedKingdoms = KingdomDataMgr.Inst.GetReleasedKingdoms();
		SaltyBetData saltyBetData = new SaltyBetData();
		saltyBetData.Platform = Platforms.Count;
		saltyBetData.Name = "Random AI Bot " + UnityEngine.Random.Range(1, 1000);
		saltyBetData.Level = UnityEngine.Random.Range(1, 1000);
		// The banner uses a random released kingdom's Id, or 3000 when the list is null.
		saltyBetData.BannerId = ((releasedKingdoms != null) ? releasedKingdoms[UnityEngine.Random.Range(0, releasedKingdoms.Count)].Id : 3000);
		saltyBetData.TroopIds = troopIds.ToArray();
		saltyBetData.AvatarData = new AvatarData();
		saltyBetData.AvatarData.Randomize();
		saltyBetData.AvatarData.Armor = UnityEngine.Random.Range(0, GWGameState.Inst.WorldData.AvatarSkins.Length);
		saltyBetData.AvatarData.CostumeArmor = saltyBetData.AvatarData.Armor;
		PetData[] pets = PetDataMgr.Inst.Pets;
		// Starts at a random pet and scans each pet once, wrapping around, and takes the first
		// released one. For example, with 5 pets and a start of 3, it checks 3, 4, 0, 1 and 2.
		// PetId stays 0 if none is released.
		int petIndex = UnityEngine.Random.Range(0, pets.Length);
		for (int i = 0; i < pets.Length; i++)
		{
			if (pets[petIndex].IsReleased)
			{
				saltyBetData.PetId = pets[petIndex].Id;
				break;
			}
			petIndex = (petIndex + 1) % pets.Length;
		}
		saltyBetData.AvatarData.PetId = saltyBetData.PetId;
		return saltyBetData;
	}

	/// <summary>
	/// New codes are added with hasUsed. Codes already listed change state only when
	/// overrideUsedState is true.
	/// </summary>
	public void AddCodesToDictionary(string[] newCodes, bool hasUsed = false, bool overrideUsedState = false)
	{
		if (newCodes == null || newCodes.Length <= 0)
		{
			return;
		}
		if (Codes == null)
		{
			Codes = new Dictionary<string, bool>();
		}
		for (int i = 0; i < newCodes.Length; i++)
		{
			if (Codes.ContainsKey(newCodes[i]))
			{
				if (overrideUsedState)
				{
					Codes[newCodes[i]] = hasUsed;
				}
			}
			else
			{
				Codes.Add(newCodes[i], hasUsed);
			}
		}
	}

	public string GetCode()
	{
		// Schedules the currently shown code to be written at the end of the frame. The delegate
		// reads the field at that time, so it writes whatever this call leaves behind.
		HelperFunctions.DoActionAtEndOfFrame(delegate
		{
			WriteSaltyBetTextToFile("CurrentShownCode.txt", lastShownCode.SafeToString());
		});
		long currentServerTime = GWGameState.Inst.CurrentServerTime;
		if (!string.IsNullOrEmpty(lastShownCode) && currentServerTime <= codeHideTime)
		{
			return lastShownCode;
		}
		lastShownCode = string.Empty;
		if (Codes == null || currentServerTime <= nextCodeTime)
		{
			return string.Empty;
		}
		// The first pass only sets the timer. The first code comes a random 7200 to 14399 seconds
		// (scaled by 1000) later, since the int Random.Range excludes its maximum.
		if (nextCodeTime <= 0)
		{
			nextCodeTime = currentServerTime + UnityEngine.Random.Range(codeMinimumIntervalTime, codeMaximumIntervalTime) * 1000;
			return string.Empty;
		}
		string chosenCode = string.Empty;
		// The first unused code is taken, and each later one replaces it with chance
		// randomCodeChance, so later codes in the enumeration order are favored. With three codes
		// A, B and C at 0.5, the odds are 0.25, 0.25 and 0.5.
		foreach (KeyValuePair<string, bool> code in Codes)
		{
			if (!code.Value)
			{
				if (string.IsNullOrEmpty(chosenCode) || UnityEngine.Random.value < randomCodeChance)
				{
					chosenCode = code.Key;
				}
			}
		}
		// When no unused code is left, nothing is marked and nextCodeTime is not moved, so each
		// later call tries again.
		if (!string.IsNullOrEmpty(chosenCode) && Codes.ContainsKey(chosenCode))
		{
			Codes[chosenCode] = true;
			codeHideTime = currentServerTime + codeMinimumDisplayTime * 1000;
			nextCodeTime = currentServerTime + UnityEngine.Random.Range(codeMinimumIntervalTime, codeMaximumIntervalTime) * 1000;
			lastShownCode = chosenCode;
			AddToUsedCodes(chosenCode);
		}
		return chosenCode;
	}

	public bool HasValidCodes()
	{
		if (Codes == null || Codes.Count <= 0)
		{
			return false;
		}
		foreach (KeyValuePair<string, bool> code in Codes)
		{
			if (!code.Value)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Only one dismissal loop runs at a time, because starting a new one stops the previous one.
	/// </summary>
	public Coroutine CloseErrorMessages(float waitDuration = 5f)
	{
		if (closeDialogsCoroutine != null)
		{
			StopCoroutine(closeDialogsCoroutine);
			closeDialogsCoroutine = null;
		}
		closeDialogsCoroutine = StartCoroutine(CloseErrorMessagesAsync(waitDuration));
		return closeDialogsCoroutine;
	}

	protected IEnumerator CloseErrorMessagesAsync(float waitDuration)
	{
		GWGameState gameState = GWGameState.Inst;
		// Waits frame by frame until the mode is active. After that, every waitDuration seconds it
		// confirms every MessageDialog in the primary, popup and error menu systems, and it stops
		// once the mode ends.
		while (!gameState.IsSaltyBetMode())
		{
			yield return null;
		}
		WaitForSeconds yieldWaitDuration = new WaitForSeconds(waitDuration);
		while (gameState.IsSaltyBetMode())
		{
			yield return yieldWaitDuration;
			List<MessageDialog> dialogs = new List<MessageDialog>();
			MessageDialog[] systemDialogs = GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetAllMenusOfType<MessageDialog>();
			dialogs.AddRange(systemDialogs);
			systemDialogs = GWMenuSuperSystem.Inst.PopupMenuSystem.GetAllMenusOfType<MessageDialog>();
			dialogs.AddRange(systemDialogs);
			systemDialogs = GWMenuSuperSystem.Inst.ErrorMenuSystem.GetAllMenusOfType<MessageDialog>();
			dialogs.AddRange(systemDialogs);
			for (int i = 0; i < dialogs.Count; i++)
			{
				dialogs[i].OnButtonConfirm();
			}
		}
	}

	public static List<string> GetUsedCodes()
	{
		return new List<string>();
	}

	/// <summary>
	/// Joins the codes with commas and no trailing comma, so {"A","B","C"} becomes "A,B,C". An
	/// empty array passes an empty string.
	/// </summary>
	public static void AddToUsedCodes(string[] codes)
	{
		if (codes == null)
		{
			return;
		}
		string joinedCodes = string.Empty;
		for (int i = 0; i < codes.Length; i++)
		{
			joinedCodes = joinedCodes + codes[i] + ((i == codes.Length - 1) ? string.Empty : ",");
		}
		AddToUsedCodes(joinedCodes);
	}

	public static void AddToUsedCodes(string code)
	{
	}

	public static bool IsSaltyBetAvailable()
	{
		return false;
	}

	public static string GetPlatformSprite(Platforms platform)
	{
		switch (platform)
		{
		case Platforms.Android:
			return "logo_google";
		case Platforms.iOS:
			return "logo_apple";
		case Platforms.PS4:
			return "logo_ps4";
		case Platforms.Steam:
			return "logo_steam";
		case Platforms.XboxOne:
			return "logo_xb1";
		default:
			return string.Empty;
		}
	}

	public static void WriteQueueToTextFile(List<SaltyBetData> Queue, bool isFirstRun = false)
	{
	}

	public static void WritePlayerStatsToTextFile(SaltyBetData[] data)
	{
		if (data == null)
		{
			return;
		}
		for (int i = 0; i < data.Length; i++)
		{
			WritePlayerStatsToTextFile(data[i], i);
		}
	}

	public static void WritePlayerStatsToTextFile(SaltyBetData data, int playerIndex)
	{
	}

	protected static void WriteSaltyBetTextToFile(string filename, string output, string directory = null)
	{
	}
}
