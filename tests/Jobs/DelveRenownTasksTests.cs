using GameServer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>
	/// The rules of a completed faction delve's renown tasks, on another real player's delve as its game sends it
	/// (start_delve, its rooms' start_battle and submit_result, submit_delve), so the hero's own faction stays as the
	/// other classes find it.
	/// </summary>
	[Collection(JobsCollection.Name)]
	public class DelveRenownTasksTests
	{
		private const int Faction = 3100;

		private readonly JobsHost m_Host;

		public DelveRenownTasksTests(JobsHost host)
		{
			m_Host = host;
		}

		private JObject Call(UserRecord player, JObject request)
		{
			request["HeroData"] = new JObject();
			JObject reply = GuildTests.CallAs(m_Host, player, request);
			Assert.Null(reply["error"]);
			return reply;
		}

		/// <summary>
		/// A delve (Delve.json's layout 3100: three rooms) won to its end with a troop lost in its second room's battle, by
		/// the player's own team (not the faction's troops): only the highest delve level's task rises.
		/// </summary>
		[Fact]
		public void ATroopLostKeepsTheNoDeathsTask_AndATeamNotOfTheFactionsTroopsTheFactionTeamTask()
		{
			UserRecord player = new PadMenuTests(m_Host).Player("Tancred");
			Call(player, new JObject { ["functionName"] = "start_delve", ["DelveId"] = Faction, ["DelveLevel"] = 5 });
			for (int room = 0; room < 3; room++)
			{
				JObject started = Call(player, new JObject { ["functionName"] = "start_battle", ["DelveId"] = Faction, ["CurrentBattleId"] = room, ["KingdomId"] = Faction });
				Call(player, new JObject { ["functionName"] = "submit_result", ["BattleToken"] = started["result"]["BattleToken"], ["KingdomId"] = Faction, ["Result"] = 1, ["TroopsLost"] = room == 1 ? 1 : 0 });
			}
			Call(player, new JObject { ["functionName"] = "submit_delve", ["DelveId"] = Faction });
			JObject progress = (JObject)new PadMenuTests(m_Host).Player("Tancred").Hero["Progress"][Faction.ToString()];
			Assert.Equal(new[] { 5, 0, 0, 0 }, progress["RenownTaskLevels"].ToObject<int[]>());
			Assert.Equal(50, (int)progress["Renown"]);
		}
	}
}
