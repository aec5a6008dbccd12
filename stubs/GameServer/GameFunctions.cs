// Stand-in for the game's server: the game functions posted to /call_function, answered from the request and the user's record.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	/// <summary>
	/// An error answered to the game. Its tag (see GWParseLoader) decides what the game does:
	/// "&lt;recoverable_error&gt;" shows the message and drops the result.
	/// </summary>
	public class FunctionError : Exception
	{
		public FunctionError(string message) : base(message)
		{
		}

		public static FunctionError Recoverable(string message)
		{
			return new FunctionError("<recoverable_error>" + message);
		}
	}

	/// <summary>
	/// The changes a function makes to the hero: they are written to the record's hero and collected
	/// into NewHeroData, which the game lays over its copy of the hero.
	/// </summary>
	public class HeroChanges
	{
		public readonly JObject Hero;
		public readonly JObject Delta = new JObject();

		public HeroChanges(JObject hero)
		{
			Hero = hero;
		}

		public int GetInt(string field)
		{
			JToken value = Hero[field];
			return (value == null || value.Type == JTokenType.Null) ? 0 : (int)value;
		}

		public void Set(string field, JToken value)
		{
			Hero[field] = value;
			Delta[field] = value.DeepClone();
		}

		public void Add(string field, int amount)
		{
			Set(field, GetInt(field) + amount);
		}

		/// <summary>
		/// Sets one entry of a dictionary field (Progress, ProgressQuest, Troops ...).
		/// </summary>
		public void SetEntry(string field, string key, JToken value)
		{
			JObject table = Hero[field] as JObject;
			if (table == null)
			{
				table = new JObject();
				Hero[field] = table;
			}
			table[key] = value;

			JObject deltaTable = Delta[field] as JObject;
			if (deltaTable == null)
			{
				deltaTable = new JObject();
				Delta[field] = deltaTable;
			}
			deltaTable[key] = value.DeepClone();
		}

		/// <summary>
		/// The NewHeroData of the reply; the server's clock goes with it.
		/// </summary>
		public JObject NewHeroData(long now)
		{
			Hero["ServerTime"] = now;
			Delta["ServerTime"] = now;
			return Delta;
		}
	}

	public partial class GameFunctions
	{
		/// <summary>
		/// The hero fields the game sends with its calls (ParseRequestHeroData) and the server keeps.
		/// "Class" is the team's class and "SelectedKingdomId" only the map's selection, so neither is
		/// kept.
		/// </summary>
		private static readonly string[] HeroDataFields = Array.ConvertAll(
			Array.FindAll(typeof(ParseRequestHeroData).GetFields(), f => f.Name != nameof(ParseRequestHeroData.Class) && f.Name != nameof(ParseRequestHeroData.SelectedKingdomId)),
			f => f.Name);

		/// <summary>
		/// List fields the game appends to when a hero is laid over its copy; a whole hero sent as
		/// NewHeroData or RefreshHeroData leaves them out.
		/// </summary>
		private static readonly string[] AppendedListFields = { "CalloutsDismissed", "LocallyConsumedDLC" };

		private const int HeroNameMaxLength = 20;
		private const long DayMilliseconds = 24L * 60 * 60 * 1000;

		private readonly GameData Data;
		private readonly UserStore Users;
		private readonly Dictionary<string, Func<FunctionCall, JToken>> Handlers;

		/// <summary>
		/// One call: the request, and the user's record once the caller is known.
		/// </summary>
		public class FunctionCall
		{
			public JObject Request;
			public Action<string> Log;
			public UserRecord Record;
			public HeroChanges Changes;
			public long Now;

			public string GetString(string field)
			{
				JToken value = Request[field];
				return (value == null || value.Type == JTokenType.Null) ? null : (string)value;
			}

			public int GetInt(string field, int fallback = 0)
			{
				JToken value = Request[field];
				if (value == null || value.Type == JTokenType.Null)
					return fallback;
				int result;
				return int.TryParse(value.ToString(), out result) ? result : fallback;
			}

			public bool GetBool(string field)
			{
				JToken value = Request[field];
				return value != null && value.Type == JTokenType.Boolean && (bool)value;
			}
		}

		public GameFunctions(GameData data, UserStore users)
		{
			Data = data;
			Users = users;
			Handlers = new Dictionary<string, Func<FunctionCall, JToken>>
			{
				{ "check_maintenance", CheckMaintenance },
				{ "login_user", LoginUser },
				{ "new_user", NewUser },
				{ "save_hero", SaveHero },
				{ "name_hero", NameHero },
				{ "user_rename_get_info", UserRenameGetInfo },
				{ "user_rename", UserRename },
				{ "refresh_user", RefreshUser },
				{ "get_store_data", GetStoreData },
				{ "update_tasks_v2", UpdateTasks },
				{ "clear_task_rewards", ClearTaskRewards },
				{ "claim_event_reward", ClaimEventReward },
				{ "live_event_get_info", LiveEventGetInfo },
				{ "live_event_save_team", LiveEventSaveTeam },
				{ "live_event_collect_rewards", LiveEventCollectRewards },
				{ "live_event_use_scroll", LiveEventUseScroll },
				{ "process_action", ProcessAction },
				{ "report_error", ReportError },
				{ "complete_purchase", CompletePurchase },
				{ "init_android_purchase", InitAndroidPurchase },
				{ "init_steam_purchase", Unpaid },
				{ "get_unconsumed_purchases", UnconsumedPurchases },
				{ "flash_offer_seen", FlashOfferSeen },
				{ "collect_vip", CollectVIP },
				{ "start_battle", StartBattle },
				{ "unlock_kingdom", UnlockKingdom },
				{ "set_home_kingdom", SetHomeKingdom },
				{ "levelup_kingdom", LevelupKingdom },
				{ "kingdom_power_rankup_viewed", KingdomPowerRankupViewed },
				{ "levelup_treasure_hoard", LevelupTreasureHoard },
				{ "delve_get_info", DelveGetInfo },
				{ "start_delve", StartDelve },
				{ "submit_delve", SubmitDelve },
				{ "collect_gold", CollectGold },
				{ "submit_retreat", SubmitRetreat },
				{ "submit_result", SubmitResult },
				{ "complete_quest", CompleteQuest },
				{ "submit_levelup", SubmitLevelup },
				{ "upgrade_weapon", UpgradeWeapon },
				{ "hero_class_gain_wins", HeroClassGainWins },
				{ "get_hero_profile", GetHeroProfile },
				{ "honor_player", HonorPlayer },
				{ "update_settings", UpdateSettings },
				{ "link_email", LinkEmail },
				{ "recover_account", RecoverAccount },
				{ "get_other_account", GetOtherAccount },
				{ "override_user", OverrideUser },
				{ "copy_account", CopyAccount },
				{ "train_troop_v2", TrainTroop },
				{ "soulforge_get_info", SoulforgeGetInfo },
				{ "soulforge_forge", SoulforgeForge },
				{ "soulforge_upgrade", SoulforgeUpgrade },
				{ "feed_pet", FeedPet },
				{ "fuse_pet", FusePet },
				{ "name_pet", NamePet },
				{ "trade_pet_for_food", TradePetForFood },
				{ "user_equip_pet", UserEquipPet },
				{ "upgrade_trait", UpgradeTrait },
				{ "use_power_orb", UsePowerOrb },
				{ "set_champion_traits", SetChampionTraits },
				{ "sell_troop", SellTroop },
				{ "sell_extra_troop", SellExtraTroop },
				{ "sell_extra_all_troop", SellExtraAllTroop },
				{ "sell_troops_of_amount", SellTroopsOfAmount },
				{ "refund_troop", RefundTroop },
				{ "fuse_troop", FuseTroop },
				{ "fuse_all_troops", FuseAllTroops },
				{ "open_key", OpenKey },
				{ "start_loot", StartLoot },
				{ "submit_loot", SubmitLoot },
				{ "get_pvp_data", GetPvPData },
				{ "do_daily_bonus", DoDailyBonus },
				{ "submit_cheat", SubmitCheat },
				{ "saltybet_get_teams", SaltyBetGetTeams },
				{ "dungeon_get_info", DungeonGetInfo },
				{ "dungeon_accept_offer", DungeonAcceptOffer },
				{ "create_guild", CreateGuild },
				{ "download_guild_names", DownloadGuildNames },
				{ "search_guilds", SearchGuilds },
				{ "join_guild", JoinGuild },
				{ "get_user_guild", GetUserGuild },
				{ "get_guild_data", GetGuildData },
				{ "get_guild_scores", GetGuildScores },
				{ "get_guild_profile", GetGuildProfile },
				{ "get_guild_activity", GetGuildActivity },
				{ "guild_promote_user", GuildPromoteUser },
				{ "guild_demote_user", GuildDemoteUser },
				{ "guild_kick_user", GuildKickUser },
				{ "leave_guild", LeaveGuild },
				{ "disband_guild", DisbandGuild },
				{ "guild_invite", GuildInvite },
				{ "guild_management", GuildManagement },
				{ "guild_announcement", GuildAnnouncement },
				{ "contribute_guild_task", ContributeGuildTask },
				{ "gift_user", GiftUser },
				{ "guild_wars_register", GuildWarsRegister },
				{ "guild_wars_team_change", GuildWarsTeamChange },
				{ "guild_wars_upgrade_sentinel", GuildWarsUpgradeSentinel },
				{ "guild_wars_skip", GuildWarsSkip },
				{ "guild_wars_progress", GuildWarsProgress },
				{ "claim_seals", ClaimSeals },
				{ "get_mail", GetMail },
				{ "accept_mail", AcceptMail },
				{ "block_user", BlockUser },
				{ "unblock_user", UnblockUser },
				{ "report_user", ReportUser },
				{ "download_user_names", DownloadUserNames },
				{ "claim_rate_reward", ClaimRateReward },
				{ "chat_purchase_social_item", ChatPurchaseSocialItem },
				{ "submit_survey", SubmitSurvey },
				{ "open_web_alert", OpenWebAlert },
				{ "send_web_alert_email", SendWebAlertEmail },
				{ "test_alert", TestAlert },
				{ "start_arena", StartArena },
				{ "save_arena_troops", SaveArenaTroops },
				{ "get_invade_player_v2", GetInvadePlayer },
				{ "complete_arena", CompleteArena },
				{ "buy_arena_troops", BuyArenaTroops },
				{ "set_defenders", SetDefenders },
				{ "scout_opponent", ScoutOpponent },
				{ "collect_pvp_rewards", CollectPvPRewards },
			};
		}

		/// <summary>
		/// Answers one call with {"result": ...} or {"error": ...}.
		/// </summary>
		public JObject Call(JObject request, Action<string> log)
		{
			string functionName = (string)request["functionName"] ?? string.Empty;
			Func<FunctionCall, JToken> handler;
			if (!Handlers.TryGetValue(functionName, out handler))
			{
				log("  unknown function " + functionName);
				return new JObject(new JProperty("error", "<recoverable_error>This server does not offer " + functionName + "."));
			}

			FunctionCall call = new FunctionCall
			{
				Request = request,
				Log = log,
				Now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
			};
			try
			{
				JToken result = handler(call);
				if (call.Changes != null && result is JObject answer && answer["NewHeroData"] != null && (UpdateKingdomPower(call.Changes) | CountSealTasks(call.Record, call.Changes)))
					answer["NewHeroData"] = call.Changes.NewHeroData(call.Now);
				if (call.Record != null)
				{
					if (functionName != "accept_mail")
						call.Record.GuildInviteAccepted = null;
					Users.Save(call.Record);
				}
				return new JObject(new JProperty("result", result));
			}
			catch (FunctionError e)
			{
				log("  " + functionName + ": " + e.Message);
				return new JObject(new JProperty("error", e.Message));
			}
		}

		#region Helpers

		private static string NewToken()
		{
			return RandomNumberGenerator.GetHexString(32, true);
		}

		/// <summary>
		/// Finds the caller's record by the username and password of the call.
		/// </summary>
		private void Authenticate(FunctionCall call)
		{
			string username = call.GetString("username");
			UserRecord record = Users.Find(username);
			if (record == null || record.Password != (call.GetString("password") ?? string.Empty))
			{
				throw FunctionError.Recoverable("Unknown user or wrong password.");
			}
			call.Record = record;
			call.Changes = new HeroChanges(record.Hero);
		}

		/// <summary>
		/// Keeps the editable hero state the game sends, under "HeroData" or (save_hero) at the top.
		/// </summary>
		private static void KeepHeroData(JObject hero, JObject heroData)
		{
			if (heroData == null)
				return;
			foreach (string field in HeroDataFields)
			{
				JToken value = heroData[field];
				if (value != null)
					hero[field] = value.DeepClone();
			}
		}

		private static JObject WholeHero(JObject hero)
		{
			JObject copy = (JObject)hero.DeepClone();
			foreach (string field in AppendedListFields)
				copy.Remove(field);
			return copy;
		}

		/// <summary>
		/// The day boundaries (UTC) the game counts daily things from, and the clock.
		/// </summary>
		private static void SetServerTimes(JObject hero, long now)
		{
			long startDay = now - now % DayMilliseconds;
			hero["ServerTime"] = now;
			hero["StartDayTime"] = startDay;
			hero["NextStartDayTime"] = startDay + DayMilliseconds;
			hero["UnixDateOffset"] = 0;
		}

		#endregion

		#region Start and sign-in

		private JToken CheckMaintenance(FunctionCall call)
		{
			return new JObject(new JProperty("Maintenance", false));
		}

		/// <summary>
		/// A known username with its password signs in; an unknown pair creates a user with that pair (and a
		/// new password if it has none), and a call without a username creates a user with new credentials.
		/// </summary>
		private JToken LoginUser(FunctionCall call)
		{
			string username = call.GetString("username");
			string password = call.GetString("password") ?? string.Empty;
			bool isNew = false;
			UserRecord record;
			if (string.IsNullOrEmpty(username))
			{
				record = CreateUser(call, null, null);
				isNew = true;
			}
			else
			{
				record = Users.Find(username);
				if (record == null)
				{
					record = CreateUser(call, username, password);
					isNew = true;
				}
				else if (record.Password != password)
				{
					throw FunctionError.Recoverable("Wrong password for " + username + ".");
				}
			}
			call.Record = record;

			SignIn(call);
			JObject result = SignInResult(call);
			result["pKingdomLinks"] = Data.KingdomLinks();
			result["pContentCallouts"] = new JArray();
			// The dungeon day's battle and its boss (none once the day's battles are won), as dungeon_get_info has them.
			int dungeonBattle = (int)DungeonDay(call)["BattleIndex"];
			JArray dungeonBattles = (JArray)Data.DungeonJson["Battles"];
			result["pDungeonBattleIndex"] = dungeonBattle;
			result["pDungeonCurrentBossTroopId"] = dungeonBattle < dungeonBattles.Count ? (int)dungeonBattles[dungeonBattle]["DisplayTroopId"] : 0;
			result["ChestInfo"] = Data.ChestsJson["ChestInfo"].DeepClone();
			// A chest's featured kingdom and troops hold for the week (the PvP week): each chest ends with it.
			foreach (JObject chest in ((JObject)result["ChestInfo"]).PropertyValues())
				chest["EndTime"] = (PvPWeek(call.Now) * 7 + 4) * DayMilliseconds / 1000;
			result["pBlockedByList"] = BlockedBy(record);
			result["BasicLiveEventArray"] = BasicLiveEvents(record, call.Now);
			result["ActiveDelveIdArray"] = ActiveDelveIds(record);
			result["pFestiveGems"] = new JArray();
			result["pNotificationData"] = NotificationData(record);
			result["pLoginCalendarData"] = LoginCalendar(record);
			result["AllowAccountCopying"] = !string.IsNullOrEmpty(MasterPassword);
			JObject guild = FindGuild((string)record.Hero["GuildId"]);
			if (guild != null)
				result["GuildInfo"] = UserGuildAnswer(call, guild);
			result["ExistingUserFound"] = isNew ? 0 : 1;
			call.Log("  " + (isNew ? "new user " : "signed in ") + record.Username);
			return result;
		}

		/// <summary>
		/// The debug menu's way to start over: always a new user with new credentials.
		/// </summary>
		private JToken NewUser(FunctionCall call)
		{
			call.Record = CreateUser(call, null, null);
			SignIn(call);
			JObject result = SignInResult(call);
			result["objectId"] = call.Record.Username;
			result["ExistingUserFound"] = 0;
			call.Log("  new user " + call.Record.Username);
			return result;
		}

		private UserRecord CreateUser(FunctionCall call, string username, string password)
		{
			if (string.IsNullOrEmpty(username))
			{
				do
				{
					username = "player" + RandomNumberGenerator.GetHexString(12, true);
				}
				while (Users.Find(username) != null);
			}
			// A user without a password gets one (the game takes its credentials from the answer).
			if (string.IsNullOrEmpty(password))
				password = NewToken();

			JObject hero = (JObject)Data.NewHeroJson.DeepClone();
			hero["Id"] = username;
			hero["NameCode"] = NewNameCode();
			hero["Gold"] = Data.Economy.Initial_Gold;
			hero["Gems"] = Data.Economy.Initial_Gems;
			hero["Souls"] = Data.Economy.Initial_Souls;
			hero["GloryTargetNext"] = GloryForLevel(((int?)hero["Level"] ?? 1) + 1);

			// The hero starts past the tutorial's quest (its battles), which opens the settings and chat; the
			// tutorial's steps after it are all to come (its ProgressTutorial is empty).
			hero["ProgressQuest"][QuestData.TUTORIAL_QUEST_ID.ToString()] = new JObject(new JProperty("Status", QuestComplete), new JProperty("Progress", new JArray()));

			UserRecord record = new UserRecord
			{
				Username = username,
				Password = password ?? string.Empty,
				Hero = hero,
			};
			foreach (JObject mail in Data.MailJson["NewUser"])
				FileMail(record, mail, call.Now);
			Users.Save(record);
			return record;
		}

		/// <summary>
		/// A friend code of eight capital letters and digits, unique among the records.
		/// </summary>
		private string NewNameCode()
		{
			const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
			string code;
			do
			{
				code = RandomNumberGenerator.GetString(letters, 8);
			}
			while (Users.IsNameCodeTaken(code));
			return code;
		}

		private void SignIn(FunctionCall call)
		{
			UserRecord record = call.Record;
			record.SessionToken = NewToken();
			record.ServerToken = NewToken();
			record.Hero["ChatToken"] = NewToken();
			record.Hero["LastLoginTime"] = record.LastLoginTime;
			record.LastLoginTime = call.Now;
			SetServerTimes(record.Hero, call.Now);
			AssignTasks(call);
			GiveDelveAttempts(record, call.Now);
			record.Hero["CanCollectVIP"] = CanCollectVIP(record, call.Now);
			// The shop's running offers (its flash offers), each handed out once, to run for its Duration (seconds) from
			// then, and then kept as the hero sees it.
			JObject offers = record.Hero["RunningOffers"] as JObject ?? new JObject();
			foreach (JProperty offer in ((JObject)Data.ShopJson["RunningOffers"]).Properties())
			{
				if (offers[offer.Name] != null)
					continue;
				JObject running = (JObject)offer.Value.DeepClone();
				running.Remove("Duration");
				running["StartTime"] = call.Now / 1000;
				running["EndTime"] = call.Now / 1000 + (long)offer.Value["Duration"];
				offers[offer.Name] = running;
			}
			record.Hero["RunningOffers"] = offers;
			// The vault's kingdom (which the vault's team screen makes the current one) has its progress as a new hero's,
			// given to a hero saved without it.
			string vault = Data.FeaturesJson["VaultKingdomId"].ToString();
			if (record.Hero["Progress"][vault] == null)
				record.Hero["Progress"][vault] = Data.NewHeroJson["Progress"][vault].DeepClone();
		}

		/// <summary>
		/// What login_user and new_user both hand out: the user, the tokens and the game's settings.
		/// </summary>
		private JObject SignInResult(FunctionCall call)
		{
			UserRecord record = call.Record;
			return new JObject(
				new JProperty("ServerToken", record.ServerToken),
				new JProperty("sSessionToken", record.SessionToken),
				new JProperty("pCredentials", new JObject(
					new JProperty("username", record.Username),
					new JProperty("password", record.Password))),
				new JProperty("pUser", SignInHero(record.Hero)),
				new JProperty("pEconomyModel", Data.EconomyModelJson.DeepClone()),
				new JProperty("pFeatures", Features()),
				new JProperty("pGuildRanks", Data.GuildsJson["Ranks"].DeepClone()),
				new JProperty("pCommunityNews", new JArray()),
				new JProperty("pMessageData", new JObject(new JProperty("Localization", new JArray()))),
				new JProperty("pTraitsTable", Data.TraitRecipesJson.DeepClone()),
				new JProperty("pBonuses", new JArray()),
				new JProperty("pEvents", RunningEvents(call.Now)),
				new JProperty("pTasksData", Data.TasksJson.DeepClone()));
		}

		/// <summary>
		/// The hero as sign-in hands it out: an unnamed hero's carries the names it is offered (RandomNameMale,
		/// RandomNameFemale, and RandomName of its gender), each drawn from the data's names of that gender that no hero has.
		/// </summary>
		private JObject SignInHero(JObject hero)
		{
			JObject user = (JObject)hero.DeepClone();
			if ((string)hero["Name"] != "unknown")
				return user;
			foreach (string gender in new[] { "Male", "Female" })
			{
				string[] free = Data.NamesJson[gender].Values<string>().Where(n => !Users.IsNameTaken(n, null)).ToArray();
				user["RandomName" + gender] = free.Length == 0 ? string.Empty : free[Random.Shared.Next(free.Length)];
			}
			user["RandomName"] = user[(int?)hero["Gender"] == GenderType.FEMALE ? "RandomNameFemale" : "RandomNameMale"].DeepClone();
			return user;
		}

		#endregion

		#region The hero

		private JToken SaveHero(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request);
			KeepCostumeBonus(call.Changes);
			foreach (string field in new[] { "DefenseTeamPreferences", "GuildWarsTeams" })
			{
				if (call.Request[field] != null)
					call.Changes.Set(field, call.Request[field].DeepClone());
			}
			return new JObject(new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)));
		}

		private JToken NameHero(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			JObject nameData = call.Request["NameData"] as JObject;
			string name = CheckHeroName(call, nameData == null ? null : (string)nameData["Name"]);
			call.Changes.Set("Name", name);
			return new JObject(new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)));
		}

		/// <summary>
		/// A hero name: 4 to 20 letters, digits or spaces, and not "unknown".
		/// </summary>
		private string CheckHeroName(FunctionCall call, string name)
		{
			name = (name ?? string.Empty).Trim();
			if (name.Length < 4)
				throw FunctionError.Recoverable("[MUST_BE_4_CHARACTERS_LONG]");
			if (name.Length > HeroNameMaxLength || name.Equals("unknown", StringComparison.OrdinalIgnoreCase))
				throw FunctionError.Recoverable("[INVALID_NAME]");
			foreach (char c in name)
			{
				if (!char.IsLetterOrDigit(c) && c != ' ')
					throw FunctionError.Recoverable("[NAME_HAS_INVALID_CHARACTERS]");
			}
			return name;
		}

		/// <summary>
		/// The first rename is free; later ones cost the economy's rename price in gems.
		/// </summary>
		private JToken UserRenameGetInfo(FunctionCall call)
		{
			Authenticate(call);
			return new JObject(
				new JProperty("GemCost", Data.Economy.UserRenameGemCost),
				new JProperty("Free", call.Record.Renames == 0));
		}

		private JToken UserRename(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			string name = CheckHeroName(call, call.GetString("Name"));
			if (Users.IsNameTaken(name, call.Record.Username))
				throw FunctionError.Recoverable("[CHOSEN_NAME_IS_INVALID]");
			if (call.Record.Renames > 0)
			{
				int cost = Data.Economy.UserRenameGemCost;
				if (call.Changes.GetInt("Gems") < cost)
					throw FunctionError.Recoverable("Not enough gems to rename the hero.");
				call.Changes.Add("Gems", -cost);
			}
			call.Record.Renames++;
			call.Changes.Set("Name", name);
			return new JObject(new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)));
		}

		private JToken RefreshUser(FunctionCall call)
		{
			Authenticate(call);
			SetServerTimes(call.Record.Hero, call.Now);
			return new JObject(new JProperty("RefreshHeroData", WholeHero(call.Record.Hero)));
		}

		#endregion

		#region Shop, messages and errors

		/// <summary>
		/// No purchase is ever paid.
		/// </summary>
		private JToken Unpaid(FunctionCall call)
		{
			throw FunctionError.Recoverable("The purchase was not paid.");
		}

		private JToken UnconsumedPurchases(FunctionCall call)
		{
			Authenticate(call);
			return new JObject(new JProperty("UnconsumedItems", new JArray()));
		}

		/// <summary>
		/// process_action: "MessagesRead" clears the hero's messages once the game has shown them.
		/// </summary>
		private JToken ProcessAction(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			string action = call.GetString("Action");
			if (action != "MessagesRead")
				throw FunctionError.Recoverable("This server does not offer the action " + action + ".");
			call.Changes.Set("Messages", new JArray());
			return SimpleResult(call);
		}

		private JObject SimpleResult(FunctionCall call)
		{
			return new JObject(
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)),
				new JProperty("UnlockData", new JArray()),
				new JProperty("SimpleRewardArray", new JArray()));
		}

		/// <summary>
		/// Logs the report and answers the code it is filed under: the game's own code when it sent
		/// one.
		/// </summary>
		private JToken ReportError(FunctionCall call)
		{
			string code = call.GetString("ErrorCode") ?? RandomNumberGenerator.GetHexString(8);
			call.Log("  error report " + code + " from " + (call.GetString("username") ?? "?")
				+ (call.GetString("FunctionName") == null ? string.Empty : " in " + call.GetString("FunctionName"))
				+ ": " + Regex.Replace(call.GetString("ErrorMessage") ?? string.Empty, "(\"\\w*(?:password|token)\\w*\"\\s*:\\s*)\"[^\"]*\"", "$1\"-\"", RegexOptions.IgnoreCase));
			string stackTrace = call.GetString("StackTrace");
			if (!string.IsNullOrEmpty(stackTrace))
				call.Log("    " + stackTrace.Replace("\n", "\n    "));
			return code;
		}

		#endregion
	}
}
