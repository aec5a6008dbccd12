// Stand-in for the game's server: the chat's side of the game functions (the chat server's address handed out at sign-in, block lists, reports, the players' names) and the rating reward.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		/// <summary>
		/// The chat server (ChatServer) the host runs beside this one; a port of 0 leaves chat off.
		/// </summary>
		public string ChatHost;
		public int ChatPort;

		/// <summary>
		/// The game's settings handed out at sign-in, with the chat switched on and pointed at the chat server.
		/// </summary>
		private JObject Features()
		{
			JObject features = (JObject)Data.FeaturesJson.DeepClone();
			if (ChatPort > 0)
			{
				features["Global_Chat"] = true;
				features["Global_Chat_IP"] = ChatHost;
				features["Global_Chat_Port"] = ChatPort;
			}
			return features;
		}
	

		/// <summary>
		/// The players who have this one in their chat block list (the login's pBlockedByList).
		/// </summary>
		private JArray BlockedBy(UserRecord record)
		{
			JArray blockedBy = new JArray();
			foreach (UserRecord other in Users.Heroes(r => r.Hero["ChatBlockList"] is JArray list && list.Any(b => (string)b["UserId"] == record.Username)))
				blockedBy.Add(new JObject(new JProperty("UserId", other.Username), new JProperty("Name", (string)other.Hero["Name"])));
			return blockedBy;
		}

		/// <summary>
		/// Another player's record by the id sent (UserId); the caller's own, or none, is refused.
		/// </summary>
		private UserRecord OtherPlayer(FunctionCall call, UserRecord other)
		{
			if (other == null || other.Hero == null || other.Username == call.Record.Username)
				throw FunctionError.Recoverable("[PLAYER_NOT_FOUND]");
			return other;
		}

		/// <summary>
		/// Adds another player to the hero's chat block list (ChatUserInfo: UserId, Name).
		/// </summary>
		private JToken BlockUser(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			UserRecord other = OtherPlayer(call, Users.Find(call.GetString("UserId")));
			JArray list = call.Record.Hero["ChatBlockList"] as JArray ?? new JArray();
			if (!list.Any(b => (string)b["UserId"] == other.Username))
				list.Add(new JObject(new JProperty("UserId", other.Username), new JProperty("Name", (string)other.Hero["Name"])));
			call.Changes.Set("ChatBlockList", list);
			return new JObject(new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)));
		}

		/// <summary>
		/// Takes a player off the hero's chat block list; one not on it is refused.
		/// </summary>
		private JToken UnblockUser(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			JArray list = call.Record.Hero["ChatBlockList"] as JArray ?? new JArray();
			JToken entry = list.FirstOrDefault(b => (string)b["UserId"] == call.GetString("UserId"));
			if (entry == null)
				throw FunctionError.Recoverable("[PLAYER_NOT_FOUND]");
			list.Remove(entry);
			call.Changes.Set("ChatBlockList", list);
			return new JObject(new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)));
		}

		/// <summary>
		/// Files a report (ReportCategoryId) on the player with the name code sent (ReportedPlayerNameCode)
		/// in that player's record; a second report of the same player by the same reporter is refused.
		/// </summary>
		private JToken ReportUser(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			string nameCode = call.GetString("ReportedPlayerNameCode");
			UserRecord other = OtherPlayer(call, Users.Heroes(r => (string)r.Hero["NameCode"] == nameCode).FirstOrDefault());
			if (other.Reports.Any(r => (string)r["By"] == call.Record.Username))
				throw FunctionError.Recoverable("[USER_ALREADY_REPORTED]");
			other.Reports.Add(new JObject(new JProperty("By", call.Record.Username), new JProperty("Category", call.GetInt("ReportCategoryId")), new JProperty("Time", call.Now)));
			Users.Save(other);
			call.Log("  " + call.Record.Username + " reports " + other.Username);
			return SimpleResult(call);
		}

		/// <summary>
		/// The heroes' names that start with SearchText (without case), by name: Limit of them from StartAt.
		/// </summary>
		private JToken DownloadUserNames(FunctionCall call)
		{
			Authenticate(call);
			string search = call.GetString("SearchText") ?? string.Empty;
			List<UserRecord> found = Users.Heroes(r => r.Hero["Name"] != null && ((string)r.Hero["Name"]).StartsWith(search, StringComparison.OrdinalIgnoreCase));
			return new JObject(new JProperty("Usernames", new JArray(found
				.OrderBy(r => (string)r.Hero["Name"], StringComparer.OrdinalIgnoreCase)
				.Skip(Math.Max(call.GetInt("StartAt"), 0))
				.Take(Math.Max(call.GetInt("Limit"), 0))
				.Select(r => new JObject(new JProperty("Name", (string)r.Hero["Name"]), new JProperty("Id", r.Username))))));
		}
	

		/// <summary>
		/// The reward for rating the game (RateMenu, CalloutActionMenu): the economy's Rating_Gems, paid once.
		/// </summary>
		private JToken ClaimRateReward(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			if (call.Record.RateRewardClaimed)
				throw FunctionError.Recoverable("The rating reward was claimed already.");
			call.Record.RateRewardClaimed = true;
			call.Changes.Add("Gems", Data.Economy.Rating_Gems);
			return new JObject(new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)));
		}
	}
}
