// Stand-in for the game's server: saltybet_get_teams, the AI-versus-AI exhibition's fighters (the players' teams) and their records.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		/// <summary>
		/// Takes the last round's results (Results: UserId and Result) into the fighters' exhibition
		/// records, then hands out up to TeamsNeeded fighters: the named heroes with a team, each with
		/// its first team, looks and record, leaving out those already queued (UpcomingFighters). Its players are of
		/// this server's platform: asked as the consoles' server, it has none to hand out.
		/// The server hands out no codes.
		/// </summary>
		private JToken SaltyBetGetTeams(FunctionCall call)
		{
			Authenticate(call);
			JArray results = call.Request["Results"] as JArray;
			if (results != null)
			{
				foreach (JObject result in results.Children<JObject>())
				{
					string userId = (string)result["UserId"];
					UserRecord fighter = userId == call.Record.Username ? call.Record : Users.Find(userId);
					if (fighter == null)
						continue;
					fighter.SaltyBet = fighter.SaltyBet ?? new SaltyBetMgr.SaltyBetData.SaltyBetRecord();
					fighter.SaltyBet.UpdateResult((SaltyBetMgr.Results)((int?)result["Result"] ?? 0));
					// Saved at once, the caller's record too: the fighters below are read from the saved records.
					Users.Save(fighter);
					call.Log("  exhibition " + userId + ": " + (SaltyBetMgr.Results)fighter.SaltyBet.LastResult);
				}
			}

			JObject queued = call.Request["UpcomingFighters"] as JObject;
			int needed = call.GetInt("TeamsNeeded");
			JArray fighters = new JArray();
			foreach (UserRecord record in Users.Heroes(r => !call.GetBool("ConsoleServer") && (string)r.Hero["Name"] != "unknown" && queued?[r.Username] == null))
			{
				JObject team = (record.Hero["Teams"] as JArray)?[0] as JObject;
				if (fighters.Count >= needed || team == null || !(team["Troops"] is JArray troops) || troops.Count == 0)
					continue;
				JObject fighter = new JObject(
					new JProperty("UserId", record.Username),
					new JProperty("Name", record.Hero["Name"]),
					new JProperty("GuildName", record.Hero["GuildName"]),
					new JProperty("Level", record.Hero["Level"]),
					new JProperty("BannerId", team["Banner"]),
					new JProperty("TroopIds", troops.DeepClone()),
					new JProperty("Platform", (int)GoWApplication.PLATFORM),
					new JProperty("Records", JObject.FromObject(record.SaltyBet ?? new SaltyBetMgr.SaltyBetData.SaltyBetRecord())));
				foreach (string look in new[] { "Skin_Body", "Skin_Head", "Race", "RaceAlt", "Gender", "Skin_Costume", "Skin_FaceFeature", "Skin_FaceFeatureColor", "Skin_Hair", "Skin_HairColor", "DefenseTeamPreferences" })
				{
					if (record.Hero[look] != null)
						fighter[look] = record.Hero[look].DeepClone();
				}
				fighters.Add(fighter);
			}
			return new JObject(
				new JProperty("SaltyBetData", fighters),
				new JProperty("Codes", new JArray()));
		}
	}
}
