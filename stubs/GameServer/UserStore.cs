// Stand-in for the game's server: the per-user records, one JSON file per user in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	/// <summary>
	/// One player's record: the credentials, the tokens handed out, the battle in progress, the
	/// results submitted and the hero in the game's GWUserData format.
	/// </summary>
	public class UserRecord
	{
		public string Username;
		public string Password;
		public string SessionToken;
		public string ServerToken;
		public long LastLoginTime;

		/// <summary>
		/// Renames done after the hero was first named; the first is free.
		/// </summary>
		public int Renames;

		/// <summary>
		/// The tribute chances (percent) each owned kingdom has gathered since it last paid tribute.
		/// </summary>
		public Dictionary<int, int> TributeChances = new Dictionary<int, int>();

		/// <summary>
		/// The day (its start, UTC) the hero's daily task was given.
		/// </summary>
		public long DailyTaskDay;

		/// <summary>
		/// When the VIP level's daily reward was last collected.
		/// </summary>
		public long LastVIPCollectTime;

		/// <summary>
		/// The start of the progress event the hero's EventPoints were earned in.
		/// </summary>
		public long EventStartTime;

		/// <summary>
		/// The honours other players gave this one, counted by HonorType.
		/// </summary>
		public int[] HonorsReceived = new int[Enum.GetValues(typeof(HonorType)).Length];

		/// <summary>
		/// The HonorsReceived counts at the last tribute collection, which answers the honours received since.
		/// </summary>
		public int[] HonorsCollected = new int[Enum.GetValues(typeof(HonorType)).Length];

		/// <summary>
		/// The token of the soulforge's last answer, which its next forge or upgrade must bring.
		/// </summary>
		public string SoulforgeToken;

		/// <summary>
		/// The battle handed out by start_battle and not yet submitted.
		/// </summary>
		public BattleTicket Battle;

		/// <summary>
		/// The troops the last completed arena run offered for gems (buy_arena_troops), or null.
		/// </summary>
		public JObject ArenaOffer;

		/// <summary>
		/// The defence rewards other players' invasions earned since the last collect_pvp_rewards, or null.
		/// </summary>
		public JObject PvPDefenseRewards;

		public List<BattleResult> Results = new List<BattleResult>();

		/// <summary>
		/// The flags of each alert type, as the game last saved them (update_settings).
		/// </summary>
		public JArray NotificationData;

		/// <summary>
		/// The hero's progress in each live event, by the event's id.
		/// </summary>
		public JObject LiveEvents = new JObject();

		/// <summary>
		/// The hero's dungeon day: its start, the battles won that day and whether its gem offer was taken.
		/// </summary>
		public JObject Dungeon = new JObject();

		/// <summary>
		/// The hero's started delves (DelveDataProgress' format), by the delve's id, and the day its delve
		/// attempts were last given.
		/// </summary>
		public JObject Delves = new JObject();
		public long DelveDay;

		/// <summary>
		/// When the daily bonus was last taken, the days in a row it was taken, and the login
		/// calendar's days taken.
		/// </summary>
		public long LastDailyBonusTime;
		public int DaysLoggedIn;
		public int CalendarDays;

		/// <summary>
		/// The hero's mail (MailData's format): the inbox, and the collected mail, latest first.
		/// </summary>
		public JArray Mail = new JArray();
		public JArray MailCollected = new JArray();

		/// <summary>
		/// The guild whose invite the last call accepted (accept_mail): the next call may join it (join_guild, as the
		/// invite's Yes sends them); any other call drops it.
		/// </summary>
		public string GuildInviteAccepted;

		/// <summary>
		/// The reports other players filed on this one (report_user): By, Category, Time.
		/// </summary>
		public JArray Reports = new JArray();

		/// <summary>
		/// Whether the reward for rating the game was paid.
		/// </summary>
		public bool RateRewardClaimed;

		/// <summary>
		/// When the hero last claimed its seal tasks (claim_seals): the battles won since are its tasks to claim.
		/// </summary>
		public long SealsClaimedTime;

		/// <summary>
		/// The surveys the hero answered or skipped (submit_survey): Id, Answers, Skipped, Fast, Time.
		/// </summary>
		public JArray SurveysAnswered = new JArray();

		/// <summary>
		/// The web alerts links handed out and not yet used (their tokens), the links mailed (Email, Link,
		/// Time), and the alerts sent to the player (Message, Tag, Time due).
		/// </summary>
		public JArray WebAlertTokens = new JArray();
		public JArray WebAlertMails = new JArray();
		public JArray Alerts = new JArray();

		public JObject Hero;

		/// <summary>
		/// The hero's results as a fighter of the AI-versus-AI exhibition (saltybet_get_teams).
		/// </summary>
		public SaltyBetMgr.SaltyBetData.SaltyBetRecord SaltyBet;
	}

	public class BattleTicket
	{
		public string Token;
		public int KingdomId;
		public int BattleId;
		public bool IsQuest;
		public bool IsExplore;
		public int LiveEventId;
		public int DungeonBattleId;
		public bool IsVault;
		public int DelveId;

		/// <summary>
		/// The player a PvP battle invades.
		/// </summary>
		public string OpponentId;

		/// <summary>
		/// Whether the battle is a guild war's, against the OpponentId of the hero's next guild war battle.
		/// </summary>
		public bool GuildWar;

		/// <summary>
		/// An arena battle, against OpponentId's drafted team.
		/// </summary>
		public bool IsArena;
	}

	public class BattleResult
	{
		public int Result;
		public long Time;
		public int Gold;
		public int Souls;
	}

	public class UserStore
	{
		private static readonly Regex PlainName = new Regex(@"^[A-Za-z0-9_.-]{1,64}$");

		private readonly string Folder;
		/// <summary>The server's data folder, which the users' folder is in.</summary>
		public readonly string DataDir;
		private readonly object Lock = new object();

		public UserStore(string dataDir)
		{
			DataDir = dataDir;
			Folder = Path.Combine(dataDir, "users");
			Directory.CreateDirectory(Folder);
		}

		private string FileFor(string username)
		{
			string name = PlainName.IsMatch(username) && !username.StartsWith(".", StringComparison.Ordinal)
				? username
				: "_" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(username))).ToLowerInvariant();
			return Path.Combine(Folder, name + ".json");
		}

		public UserRecord Find(string username)
		{
			if (string.IsNullOrEmpty(username))
				return null;

			lock (Lock)
			{
				string file = FileFor(username);
				if (!File.Exists(file))
					return null;
				UserRecord record = JsonConvert.DeserializeObject<UserRecord>(File.ReadAllText(file));
				return (record != null && record.Username == username) ? record : null;
			}
		}

		public void Save(UserRecord record)
		{
			lock (Lock)
			{
				string file = FileFor(record.Username);
				string temp = file + ".tmp";
				File.WriteAllText(temp, JsonConvert.SerializeObject(record, Formatting.Indented));
				File.Move(temp, file, true);
			}
		}

		/// <summary>
		/// Whether another user's hero already has this name (names compare without case).
		/// </summary>
		public bool IsNameTaken(string heroName, string exceptUsername)
		{
			return AnyHero(record => record.Username != exceptUsername
				&& string.Equals((string)record.Hero["Name"], heroName, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Whether any record's hero carries this name code.
		/// </summary>
		public bool IsNameCodeTaken(string nameCode)
		{
			return AnyHero(record => (string)record.Hero["NameCode"] == nameCode);
		}

		/// <summary>
		/// The records with a hero that match.
		/// </summary>
		public List<UserRecord> Heroes(Func<UserRecord, bool> match)
		{
			List<UserRecord> found = new List<UserRecord>();
			AnyHero(record =>
			{
				if (match(record))
					found.Add(record);
				return false;
			});
			return found;
		}

		/// <summary>
		/// The record whose hero has this e-mail address linked (addresses compare without case).
		/// </summary>
		public UserRecord FindByEmail(string email)
		{
			UserRecord found = null;
			AnyHero(record => (bool?)record.Hero["EmailLinked"] == true && string.Equals((string)record.Hero["Email"], email, StringComparison.OrdinalIgnoreCase) && (found = record) != null);
			return found;
		}

		/// <summary>
		/// Whether a record with a hero matches.
		/// </summary>
		private bool AnyHero(Func<UserRecord, bool> match)
		{
			lock (Lock)
			{
				foreach (string file in Directory.GetFiles(Folder, "*.json"))
				{
					UserRecord record = JsonConvert.DeserializeObject<UserRecord>(File.ReadAllText(file));
					if (record != null && record.Hero != null && match(record))
						return true;
				}
				return false;
			}
		}
	}
}
