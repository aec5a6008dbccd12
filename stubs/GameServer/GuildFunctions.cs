// Stand-in for the game's server: the guilds (create_guild, download_guild_names, search_guilds, join_guild, get_user_guild, get_guild_data, get_guild_scores, get_guild_profile, get_guild_activity (its log kept in the guild's record), guild_promote_user, guild_demote_user, guild_kick_user, claim_seals, leave_guild, disband_guild, guild_invite, guild_management, guild_announcement, gift_user; the tasks in GuildBonusFunctions), kept one JSON file per guild in the data folder's "guilds"; a guild's members are the users whose hero carries its GuildId.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		#region Guilds

		private const int GuildNameMinLength = 6;
		private const int GuildNameMaxLength = 20;
		/// <summary>The rank of a guild's leader, who made it; a member who joins starts at the lowest rank.</summary>
		private const int GuildLeaderRank = 1;
		private const int GuildLowestRank = global::GuildData.MAX_RANKS;
		/// <summary>How many members each rank above the lowest holds (the lowest holds the rest).</summary>
		private static readonly int[] GuildRankMax = { 1, 2, 4, 8 };
		/// <summary>How many guilds the league's top list shows.</summary>
		private const int GuildLeagueTop = 20;

		private string GuildFile(string guildId)
		{
			return Path.Combine(Users.DataDir, "guilds", guildId + ".json");
		}

		/// <summary>The guild's own record, as the game's GuildData holds it (without its members), or null.</summary>
		private JObject FindGuild(string guildId)
		{
			if (string.IsNullOrEmpty(guildId) || guildId.Any(c => !Uri.IsHexDigit(c)) || !File.Exists(GuildFile(guildId)))
				return null;
			return JObject.Parse(File.ReadAllText(GuildFile(guildId)));
		}

		private void SaveGuild(JObject guild)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(GuildFile((string)guild["Id"])));
			File.WriteAllText(GuildFile((string)guild["Id"]), guild.ToString());
		}

		private IEnumerable<JObject> AllGuilds()
		{
			string folder = Path.Combine(Users.DataDir, "guilds");
			return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.json").Select(f => JObject.Parse(File.ReadAllText(f))) : Enumerable.Empty<JObject>();
		}

		/// <summary>The guild the caller's hero is in; a hero in none is refused.</summary>
		private JObject CallersGuild(FunctionCall call)
		{
			JObject guild = FindGuild((string)call.Record.Hero["GuildId"]);
			if (guild == null)
				throw FunctionError.Recoverable("[ERROR_USER_NOT_IN_GUILD]");
			return guild;
		}

		/// <summary>
		/// The guild as the game reads it: its record, with its members (their heroes' fields that a guild's
		/// user entry has, by the user's id) and the counts of each rank. The caller's record stands for itself,
		/// as it is before it is saved.
		/// </summary>
		private JObject GuildAnswer(JObject guild, UserRecord caller)
		{
			string id = (string)guild["Id"];
			List<UserRecord> members = Users.Heroes(r => r.Username != caller.Username && (string)r.Hero["GuildId"] == id);
			if ((string)caller.Hero["GuildId"] == id)
				members.Add(caller);
			string[] userFields = typeof(UserGuildResponseUsers).GetFields().Select(f => f.Name).ToArray();
			JObject data = (JObject)guild.DeepClone();
			data.Remove("ActivityLog");
			data["Users"] = new JArray(members.Select(m =>
			{
				JObject user = new JObject(userFields.Where(f => m.Hero[f] != null).Select(f => new JProperty(f, m.Hero[f].DeepClone())));
				user["Id"] = m.Username;
				return user;
			}));
			int membersMax = global::GuildData.GetMaxMembers((int)guild["Level"]);
			data["StatueData"] = Data.GuildsJson["StatueData"].DeepClone();
			AddGuildTaskFields(data);
			data["TotalMembers"] = members.Count;
			data["MembersMax"] = membersMax;
			for (int rank = 1; rank <= global::GuildData.MAX_RANKS; rank++)
			{
				data["Rank" + rank + "Max"] = rank <= GuildRankMax.Length ? GuildRankMax[rank - 1] : membersMax;
				data["Rank" + rank + "Members"] = members.Count(m => (int?)m.Hero["GuildRank"] == rank);
			}
			return data;
		}

		/// <summary>The hero's fields that tell its guild.</summary>
		private static void SetHeroGuild(HeroChanges changes, JObject guild, int rank, long now)
		{
			changes.Set("GuildId", guild == null ? "none" : (string)guild["Id"]);
			changes.Set("GuildName", guild == null ? "none" : (string)guild["Name"]);
			changes.Set("GuildRank", rank);
			changes.Set("GuildJoinTime", guild == null ? JValue.CreateNull() : (JToken)now);
		}

		/// <summary>
		/// Founds a guild under a name no other guild has (compared without case), for the economy's
		/// gold; its founder leads it.
		/// </summary>
		private JToken CreateGuild(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			string name = (call.GetString("Name") ?? string.Empty).Trim();
			if (FindGuild((string)call.Record.Hero["GuildId"]) != null)
				throw FunctionError.Recoverable("You're in a guild already.");
			if (name.Length < GuildNameMinLength || name.Length > GuildNameMaxLength || AllGuilds().Any(g => string.Equals((string)g["Name"], name, StringComparison.OrdinalIgnoreCase)))
				throw FunctionError.Recoverable("[INVALID_GUILD_NAME]");
			if (call.Changes.GetInt("Gold") < Data.Economy.CreateGuild_Gold)
				throw FunctionError.Recoverable("[NOT_ENOUGH_GOLD]");

			JObject guild = new JObject(
				new JProperty("Id", NewToken()),
				new JProperty("Name", name),
				new JProperty("Level", 1),
				new JProperty("Xp", 0),
				new JProperty("Active", 1),
				new JProperty("InviteOnly", 0),
				new JProperty("PlayerLevelRequirement", 0),
				new JProperty("Announcement", string.Empty),
				new JProperty("StatueLevels", new JArray(new int[global::GuildData.STATUE_COUNT])),
				new JProperty("StatueXp", new JArray(new int[global::GuildData.STATUE_COUNT])));
			SaveGuild(guild);
			call.Changes.Add("Gold", -Data.Economy.CreateGuild_Gold);
			SetHeroGuild(call.Changes, guild, GuildLeaderRank, call.Now);
			call.Log("  guild " + name + " founded by " + call.Record.Username);
			return new JObject(
				new JProperty("GuildData", GuildAnswer(guild, call.Record)),
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)));
		}

		/// <summary>The names of the guilds whose name holds the text (without case), in lower case as the game compares them.</summary>
		private JToken DownloadGuildNames(FunctionCall call)
		{
			string text = call.GetString("SearchText") ?? string.Empty;
			return new JObject(new JProperty("GuildNames", new JArray(AllGuilds()
				.Where(g => ((string)g["Name"]).Contains(text, StringComparison.OrdinalIgnoreCase))
				.Select(g => new JObject(new JProperty("Name", ((string)g["Name"]).ToLowerInvariant()))))));
		}

		/// <summary>
		/// The guilds a player could join: not full, open to all, whose level requirement the hero meets,
		/// filtered by name (part of it, without case) and, with the filters, by the guild's least level.
		/// </summary>
		private JToken SearchGuilds(FunctionCall call)
		{
			Authenticate(call);
			string name = call.GetString("Name") ?? string.Empty;
			int minLevel = call.GetBool("UseFilters") ? call.GetInt("MinGuildLevel") : 0;
			int heroLevel = call.Changes.GetInt("Level");
			return new JObject(new JProperty("GuildData", new JArray(AllGuilds()
				.Where(g => ((string)g["Name"]).Contains(name, StringComparison.OrdinalIgnoreCase) && (int)g["Level"] >= minLevel
					&& (int)g["InviteOnly"] == 0 && (int)g["PlayerLevelRequirement"] <= heroLevel)
				.Select(g => GuildAnswer(g, call.Record))
				.Where(g => (int)g["TotalMembers"] < (int)g["MembersMax"]))));
		}

		/// <summary>A hero in no guild joins one that is open to it and not full, at the lowest rank.</summary>
		private JToken JoinGuild(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			JObject guild = FindGuild(call.GetString("GuildId"));
			if (guild == null)
				throw FunctionError.Recoverable("[GUILD_NOT_FOUND]");
			if (FindGuild((string)call.Record.Hero["GuildId"]) != null)
				throw FunctionError.Recoverable("You're in a guild already.");
			JObject data = GuildAnswer(guild, call.Record);
			if ((int)data["TotalMembers"] >= (int)data["MembersMax"])
				throw FunctionError.Recoverable("[GUILD_FULL]");
			// The invite's mail, which the game accepts (collects) with its Yes just before it joins.
			bool invited = call.Record.GuildInviteAccepted == (string)guild["Id"];
			if (((int)guild["InviteOnly"] != 0 && !invited) || (int)guild["PlayerLevelRequirement"] > call.Changes.GetInt("Level"))
				throw FunctionError.Recoverable("[GUILD_JOIN_REFUSED]");

			SetHeroGuild(call.Changes, guild, GuildLowestRank, call.Now);
			AddGuildActivity(guild, GuildActivityLog.GuildActivity.Join, call.Record, call.Now);
			call.Log("  " + call.Record.Username + " joins guild " + guild["Name"]);
			return new JObject(
				new JProperty("GuildData", GuildAnswer(guild, call.Record)),
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)));
		}

		/// <summary>The caller's guild.</summary>
		private JToken GetUserGuild(FunctionCall call)
		{
			Authenticate(call);
			return new JObject(
				new JProperty("GuildData", UserGuildAnswer(call, CallersGuild(call))),
				new JProperty("GloryData", new JArray()));
		}

		/// <summary>The caller's guild as get_user_guild and login_user answer it: with its members and its place in the league.</summary>
		private JObject UserGuildAnswer(FunctionCall call, JObject guild)
		{
			JObject data = GuildAnswer(guild, call.Record);
			data["LeagueData"] = GuildLeague(call, guild);
			return data;
		}

		/// <summary>The caller's guild and its guild war, with the hero as the server has it.</summary>
		private JToken GetGuildData(FunctionCall call)
		{
			Authenticate(call);
			JObject guild = CallersGuild(call);
			JObject data = GuildWarsGuildAnswer(call, guild);
			// The admin menu asks for what the guild has unlocked of shields and backdrops: none beyond the first.
			if (call.GetBool("GetUnlockData"))
				data["UnlockData"] = new JObject(new[] { "ShieldFrameProgress", "ShieldMaskProgress", "ShieldEmblemProgress", "BackdropProgress" }.Select(f => new JProperty(f, new JArray())));
			return new JObject(
				new JProperty("GuildData", data),
				new JProperty("GuildWarsData", GuildWarsAnswer(call, guild)),
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)));
		}

		/// <summary>
		/// The member of the caller's guild with the name code the game sends (as Name), other than the caller,
		/// whom the caller outranks and the caller's rank lets it act on; else the call is refused.
		/// </summary>
		private UserRecord GuildMemberActedOn(FunctionCall call, JObject guild, int rankRequired, string noAuthority)
		{
			UserRecord member = GuildMember(call, guild, call.GetString("Name"));
			int rank = call.Changes.GetInt("GuildRank");
			if (rank > rankRequired || rank >= (int)member.Hero["GuildRank"])
				throw FunctionError.Recoverable(noAuthority);
			return member;
		}

		/// <summary>The member of the caller's guild with the name code, other than the caller; else the call is refused.</summary>
		private UserRecord GuildMember(FunctionCall call, JObject guild, string nameCode)
		{
			UserRecord member = Users.Heroes(r => r.Username != call.Record.Username && (string)r.Hero["NameCode"] == nameCode && (string)r.Hero["GuildId"] == (string)guild["Id"]).FirstOrDefault();
			if (member == null)
				throw FunctionError.Recoverable("[PLAYER_NOT_FOUND]");
			return member;
		}

		/// <summary>A member moved one rank up (promote) or down (demote), into a rank that has room.</summary>
		private JToken ChangeGuildRank(FunctionCall call, int step)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			JObject guild = CallersGuild(call);
			UserRecord member = step < 0
				? GuildMemberActedOn(call, guild, Data.Economy.GuildRankRequiredToPromote, "[GUILD_PROMOTE_NO_AUTHORITY]")
				: GuildMemberActedOn(call, guild, Data.Economy.GuildRankRequiredToDemote, "[GUILD_DEMOTE_NO_AUTHORITY]");
			int next = (int)member.Hero["GuildRank"] + step;
			JObject data = GuildAnswer(guild, call.Record);
			if (call.GetInt("NextRank") != next || next < 1 || next > global::GuildData.MAX_RANKS || (int)data["Rank" + next + "Members"] >= (int)data["Rank" + next + "Max"])
				throw FunctionError.Recoverable(step < 0 ? "[GUILD_PROMOTE_ERROR_FULL]" : "[GUILD_DEMOTE_ERROR_FULL]");
			member.Hero["GuildRank"] = next;
			Users.Save(member);
			AddGuildActivity(guild, step < 0 ? GuildActivityLog.GuildActivity.Promoted : GuildActivityLog.GuildActivity.Demoted, member, call.Now);
			call.Log("  " + member.Username + " to guild rank " + next + " by " + call.Record.Username);
			return new JObject(
				new JProperty("GuildData", GuildAnswer(guild, call.Record)),
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)));
		}

		private JToken GuildPromoteUser(FunctionCall call)
		{
			return ChangeGuildRank(call, -1);
		}

		private JToken GuildDemoteUser(FunctionCall call)
		{
			return ChangeGuildRank(call, 1);
		}

		/// <summary>A member put out of the guild by one who outranks it.</summary>
		private JToken GuildKickUser(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			JObject guild = CallersGuild(call);
			UserRecord member = GuildMemberActedOn(call, guild, Data.Economy.GuildRankRequiredToKick, "[GUILD_KICK_NO_AUTHORITY]");
			SetHeroGuild(new HeroChanges(member.Hero), null, 0, call.Now);
			Users.Save(member);
			AddGuildActivity(guild, GuildActivityLog.GuildActivity.Kick, member, call.Now);
			call.Log("  " + member.Username + " put out of guild " + guild["Name"] + " by " + call.Record.Username);
			return new JObject(
				new JProperty("GuildData", GuildAnswer(guild, call.Record)),
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)));
		}

		/// <summary>
		/// Seals for the caller and its guild, up to the week's caps: an orb of clans used (OrbUsed, one or
		/// OrbUsedCount of them) gives the economy's seals for its kind; with no orb, the seal tasks the hero
		/// completed are claimed, each paying its reward's seals.
		/// </summary>
		private JToken ClaimSeals(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			JObject guild = CallersGuild(call);
			int orb = call.GetInt("OrbUsed", -1);
			int seals = 0;
			if (orb == (int)OrbType.Clans || orb == (int)OrbType.ClansMajor)
			{
				int count = Math.Max(1, call.GetInt("OrbUsedCount", 1));
				int orbs = (int?)(call.Record.Hero["Orbs"] as JObject)?[orb.ToString()] ?? 0;
				if (orbs < count)
					throw FunctionError.Recoverable("[NOT_ENOUGH_ORBS]");
				call.Changes.SetEntry("Orbs", orb.ToString(), orbs - count);
				seals = count * Data.Economy.OrbPowerIncrements[orb];
			}
			else if (orb == (int)OrbType.None)
			{
				int[] done = call.Record.Hero["SealsTasksCompleteWeekly"]?.ToObject<int[]>() ?? new int[0];
				for (int i = 0; i < done.Length && i < Data.Economy.GuildSealsRewards.Length; i++)
					seals += done[i] * Data.Economy.GuildSealsRewards[i].Amount;
				if (seals == 0)
					throw FunctionError.Recoverable("[NO_SEALS_TO_CLAIM]");
				call.Record.SealsClaimedTime = call.Now;
			}
			else
				throw FunctionError.Recoverable("An orb of " + (OrbType)orb + " gives no seals.");

			seals = Math.Min(seals, Math.Max(0, Data.Economy.GuildSealsWeeklyMaxUser - call.Changes.GetInt("GuildSealsWeekly")));
			call.Changes.Add("GuildSealsWeekly", seals);
			call.Changes.Add("GuildSealsTotal", seals);
			call.Changes.Add("Seals", seals);
			guild["SealsWeekly"] = Math.Min(Data.Economy.GuildSealsWeeklyMaxGuild, ((int?)guild["SealsWeekly"] ?? 0) + seals);
			guild["ChestLevel"] = Data.Economy.GuildSealsChestUpgrades.Count(needed => (int)guild["SealsWeekly"] >= needed);
			SaveGuild(guild);
			call.Log("  " + seals + " seals for " + call.Record.Username + " and guild " + guild["Name"]);
			return new JObject(
				new JProperty("GuildData", GuildAnswer(guild, call.Record)),
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)));
		}

		/// <summary>
		/// The hero's seal tasks done since its last claim (SealsTasksCompleteWeekly), after each call: of each of
		/// the economy's GuildSealsRewards, a Battle task for each battle the record has won since; and the hero's
		/// weekly cap of seals (GuildSealsWeeklyMaxUser). Returns whether either changed.
		/// </summary>
		private bool CountSealTasks(UserRecord record, HeroChanges changes)
		{
			JArray done = new JArray(Data.Economy.GuildSealsRewards.Select(r => r.Type == "Battle" ? record.Results.Count(b => b.Result > 0 && b.Time > record.SealsClaimedTime) : 0));
			if (JToken.DeepEquals(done, changes.Hero["SealsTasksCompleteWeekly"]) && changes.GetInt("GuildSealsWeeklyMaxUser") == Data.Economy.GuildSealsWeeklyMaxUser)
				return false;
			changes.Set("SealsTasksCompleteWeekly", done);
			changes.Set("GuildSealsWeeklyMaxUser", Data.Economy.GuildSealsWeeklyMaxUser);
			return true;
		}

		/// <summary>The lowest rank that may invite players, and the lowest that may manage the guild and announce.</summary>
		private const int GuildRankToInvite = 4;
		private const int GuildRankToManage = 2;

		/// <summary>A member leaves its guild; its leader can't while others are in it.</summary>
		private JToken LeaveGuild(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			JObject guild = CallersGuild(call);
			if (call.Changes.GetInt("GuildRank") == GuildLeaderRank && (int)GuildAnswer(guild, call.Record)["TotalMembers"] > 1)
				throw FunctionError.Recoverable("[ERROR_GUILD_PERMISSION]");
			SetHeroGuild(call.Changes, null, 0, call.Now);
			AddGuildActivity(guild, GuildActivityLog.GuildActivity.Leave, call.Record, call.Now);
			call.Log("  " + call.Record.Username + " leaves guild " + guild["Name"]);
			return new JObject(new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)));
		}

		/// <summary>The leader disbands its guild, once no other member is in it: the guild's record goes.</summary>
		private JToken DisbandGuild(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request);
			JObject guild = CallersGuild(call);
			if (call.Changes.GetInt("GuildRank") != GuildLeaderRank)
				throw FunctionError.Recoverable("[ERROR_GUILD_PERMISSION]");
			if ((int)GuildAnswer(guild, call.Record)["TotalMembers"] > 1)
				throw FunctionError.Recoverable("[ERROR_GUILD_DISBAND_MEMBERS]");
			File.Delete(GuildFile((string)guild["Id"]));
			SetHeroGuild(call.Changes, null, 0, call.Now);
			call.Log("  guild " + guild["Name"] + " disbanded by " + call.Record.Username);
			return new JObject(new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)));
		}

		/// <summary>A member of a rank that recruits invites a player in no guild (by name code, as Name): the invite is mailed to the player, who may then join though the guild is invite-only.</summary>
		private JToken GuildInvite(FunctionCall call)
		{
			Authenticate(call);
			JObject guild = CallersGuild(call);
			if (call.Changes.GetInt("GuildRank") > GuildRankToInvite)
				throw FunctionError.Recoverable("[ERROR_GUILD_PERMISSION]");
			string nameCode = call.GetString("Name");
			UserRecord invitee = Users.Heroes(r => r.Username != call.Record.Username && string.Equals((string)r.Hero["NameCode"], nameCode, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
			if (invitee == null)
				throw FunctionError.Recoverable("[PLAYER_NOT_FOUND]");
			if (FindGuild((string)invitee.Hero["GuildId"]) != null)
				throw FunctionError.Recoverable("[ERROR_GUILD_INVITE_IN_GUILD]");
			FileMail(invitee, new JObject(new JProperty("Title", "[GUILD_INVITE_MAIL_TITLE]"), new JProperty("Message", guild["Name"]),
				new JProperty("GuildInviteGuildId", guild["Id"]), new JProperty("DaysToExpire", 7)), call.Now);
			Users.Save(invitee);
			call.Log("  " + invitee.Username + " invited to guild " + guild["Name"] + " by " + call.Record.Username);
			return "[GUILD_INVITE_SENT]";
		}

		/// <summary>A member of an admin rank sets the guild's settings (its shield, rank titles, recruiting and goals) as the request holds them.</summary>
		private JToken GuildManagement(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			JObject guild = CallersGuild(call);
			if (call.Changes.GetInt("GuildRank") > GuildRankToManage)
				throw FunctionError.Recoverable("[ERROR_GUILD_PERMISSION]");
			foreach (string field in new[] { "Shield", "ShieldColor", "ShieldMask", "ShieldMaskColor", "ShieldFrame", "ShieldFrameColor", "ShieldEmblem", "ShieldEmblemColor",
				"RankTitlesMale", "RankTitlesFemale", "PlayerLevelRequirement", "InviteOnly", "RecruitmentMessage", "GuildStyle", "Announcement",
				"WeeklyGoldRequirement", "WeeklySealRequirement", "WeeklyTrophyRequirement", "Backdrop", "TaskPriorities" })
			{
				if (call.Request[field] != null && call.Request[field].Type != JTokenType.Null)
					guild[field] = call.Request[field].Type == JTokenType.Boolean ? (JToken)((bool)call.Request[field] ? 1 : 0) : call.Request[field].DeepClone();
			}
			SaveGuild(guild);
			call.Log("  guild " + guild["Name"] + " managed by " + call.Record.Username);
			return new JObject(
				new JProperty("GuildData", GuildAnswer(guild, call.Record)),
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)));
		}

		/// <summary>A member of an admin rank sets the guild's announcement.</summary>
		private JToken GuildAnnouncement(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			JObject guild = CallersGuild(call);
			if (call.Changes.GetInt("GuildRank") > GuildRankToManage)
				throw FunctionError.Recoverable("[ERROR_GUILD_PERMISSION]");
			guild["Announcement"] = call.GetString("Announcement") ?? string.Empty;
			SaveGuild(guild);
			return new JObject(
				new JProperty("GuildData", GuildAnswer(guild, call.Record)),
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)));
		}

		/// <summary>A member gives another member of its guild (by name code) one of its guild gifts (GiftType), which the other gets to unpack.</summary>
		private JToken GiftUser(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			JObject guild = CallersGuild(call);
			string type = call.GetInt("GiftType").ToString();
			int gifts = (int?)(call.Record.Hero["Gifts"] as JObject)?[type] ?? 0;
			UserRecord member = GuildMember(call, guild, call.GetString("NameCode"));
			if (gifts < 1)
				throw FunctionError.Recoverable("[NOT_ENOUGH_GIFTS]");
			call.Changes.SetEntry("Gifts", type, gifts - 1);
			string unpacked = ((int)GiftType.NormalUnpacked).ToString();
			JObject received = member.Hero["Gifts"] as JObject ?? new JObject();
			received[unpacked] = ((int?)received[unpacked] ?? 0) + 1;
			member.Hero["Gifts"] = received;
			Users.Save(member);
			call.Log("  a gift from " + call.Record.Username + " to " + member.Username);
			return new JObject(
				new JProperty("GuildData", GuildAnswer(guild, call.Record)),
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)));
		}

		/// <summary>
		/// The guilds' league: all guilds by their trophies (the most first), each with its place; the top ones,
		/// and the caller's own.
		/// </summary>
		private JToken GetGuildScores(FunctionCall call)
		{
			Authenticate(call);
			JObject own = CallersGuild(call);
			List<JObject> ranked = GuildsByTrophies();
			JObject Entry(JObject guild)
			{
				JObject entry = GuildAnswer(guild, call.Record);
				entry.Remove("Users");
				entry["Rank"] = ranked.FindIndex(g => (string)g["Id"] == (string)guild["Id"]) + 1;
				return entry;
			}
			return new JObject(
				new JProperty("TopGuildData", new JArray(ranked.Take(GuildLeagueTop).Select(Entry))),
				new JProperty("YourGuildData", new JArray(Entry(own))));
		}

		/// <summary>An entry at the head of the guild's activity log (kept in its record): what a member did, when (in seconds).</summary>
		private void AddGuildActivity(JObject guild, GuildActivityLog.GuildActivity activity, UserRecord member, long now)
		{
			JArray log = guild["ActivityLog"] as JArray ?? new JArray();
			log.Insert(0, new JObject(new JProperty("ActivityId", (int)activity), new JProperty("Data", new JArray((string)member.Hero["Name"])),
				new JProperty("Date", now / 1000), new JProperty("UserId", member.Username), new JProperty("NameCode", member.Hero["NameCode"])));
			guild["ActivityLog"] = log;
			SaveGuild(guild);
		}

		/// <summary>The guild's place in the league (by trophies, as get_guild_scores ranks them), with the top guilds' rows and its own.</summary>
		/// <summary>The guilds by trophies, most first (then by name): the league's and the scores' order.</summary>
		private List<JObject> GuildsByTrophies()
		{
			return AllGuilds().OrderByDescending(g => (int?)g["Trophies"] ?? 0).ThenBy(g => (string)g["Name"], StringComparer.Ordinal).ToList();
		}

		private JObject GuildLeague(FunctionCall call, JObject guild)
		{
			List<JObject> ranked = GuildsByTrophies();
			JObject Entry(JObject other, int rank)
			{
				JObject entry = GuildAnswer(other, call.Record);
				entry.Remove("Users");
				entry["Rank"] = rank;
				return entry;
			}
			int own = ranked.FindIndex(g => (string)g["Id"] == (string)guild["Id"]) + 1;
			return new JObject(new JProperty("Rank", own), new JProperty("Trophies", (int?)guild["Trophies"] ?? 0),
				new JProperty("RankingsTop", new JArray(ranked.Take(GuildLeagueTop).Select((g, i) => Entry(g, i + 1)))),
				new JProperty("RankingsGuild", new JArray(Entry(guild, own))));
		}

		/// <summary>Any guild's profile (by its Id): its record with its members' count and its place in the league.</summary>
		private JToken GetGuildProfile(FunctionCall call)
		{
			Authenticate(call);
			JObject guild = FindGuild(call.GetString("Id"));
			if (guild == null)
				throw FunctionError.Recoverable("[GUILD_NOT_FOUND]");
			JObject data = GuildAnswer(guild, call.Record);
			data["LeagueData"] = GuildLeague(call, guild);
			// Its place in the week's guild wars ranking, while it is at war.
			int warRank = GuildWarsRanked(AllGuilds()).FindIndex(g => (string)g["Id"] == (string)guild["Id"]) + 1;
			return new JObject(new JProperty("guildData", data), new JProperty("guildWarsData", warRank == 0 ? null : new JObject(
				new JProperty("GuildWarsData", new JObject(new JProperty("Rank", warRank), new JProperty("GuildWarsScoreTotal", GuildWarsScore(guild)))))));
		}

		/// <summary>
		/// The caller's guild's activity log, the latest first: up to LogCount entries, older than Predate
		/// (in seconds) when it is sent.
		/// </summary>
		private JToken GetGuildActivity(FunctionCall call)
		{
			Authenticate(call);
			JObject guild = CallersGuild(call);
			if (call.GetString("GuildId") != (string)guild["Id"])
				throw FunctionError.Recoverable("[ERROR_USER_NOT_IN_GUILD]");
			long predate = call.Request["Predate"] != null ? (long)call.Request["Predate"] : 0;
			IEnumerable<JToken> log = (guild["ActivityLog"] as JArray ?? new JArray()).Where(e => predate <= 0 || (long)e["Date"] < predate);
			return new JObject(new JProperty("GuildActivityLog", new JArray(log.Take(Math.Max(1, call.GetInt("LogCount", 100))))));
		}

		#endregion
	}
}
