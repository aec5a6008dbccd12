using System.IO;
using System.Linq;
using GameServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	[Collection(JobsCollection.Name)]
	public class ArenaTests
	{
		private readonly JobsHost m_Host;

		public ArenaTests(JobsHost host)
		{
			m_Host = host;
		}

		[Fact]
		public void AnArenaRunFromTheMapIsDraftedFoughtAndPaidByItsWins()
		{
			m_Host.ToMap();
			// The arena's opponents are the other players in the server's data folder who drafted an arena team.
			string self = m_Host.Record().Username;
			UserRecord other = Directory.GetFiles(Path.Combine(m_Host.Dir, "server", "users"), "*.json").Select(f => JsonConvert.DeserializeObject<UserRecord>(File.ReadAllText(f)))
				.FirstOrDefault(r => r.Username != self && (string)r.Hero["Name"] != "unknown") ?? HeroTests.SecondPlayer(m_Host, "Cuthbert", "arena");
			// The arena's entry costs 100 gold: the debug menu's cheat makes sure the hero has it.
			if ((int)m_Host.Record().Hero["Gold"] < 100)
			{
				GWSubmitCheatLoader.DoRequest("gold_1000", 0, 0);
				m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading);
			}
			UserRecord before = m_Host.Record();

			// The arena opens after the first kingdom's quests, or with the debug menu's unlock of all modes.
			GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = true;
			try
			{
				m_Host.MapButton("MinigameButton");
				// The treasure hunt's card stands right of the big button, the arena's below it.
				m_Host.Press("right", 1f);
				m_Host.Press("down", 1f);
				m_Host.Press("confirm", 2f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is ArenaTroopSelect && !m_Host.Primary.Transitioning);
			}
			finally
			{
				GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = false;
			}
			JObject hero = m_Host.Record().Hero;
			Assert.Equal((int)before.Hero["Gold"] - 100, (int)hero["Gold"]);
			JArray draft = (JArray)hero["ProgressArena"]["TroopSelectionData"];

			// The draft: the weapon is the hero's own; of each pick's three troops the middle one, recruited
			// from its card; then the team is saved.
			for (int pick = 0; pick < 3; pick++)
			{
				m_Host.Press("confirm", 1f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is TroopInfoMenu && !m_Host.Primary.Transitioning);
				m_Host.Press("x", 1f);
			}
			m_Host.Until(() => m_Host.Record().Hero["ProgressArena"]["TroopSelectionData"].Type == JTokenType.Null && m_Host.Primary.GetTopMenu() is PuzzleIntroMenu intro && !intro.ActionStarted);
			hero = m_Host.Record().Hero;
			Assert.Equal(draft.Select(row => (int)row[1]), hero["ArenaTroops"].Skip(1).Select(t => (int)t));

			// No other player has drafted an arena team: none is found to fight.
			m_Host.Press("confirm", 2f);
			m_Host.ErrorShown();
			Assert.Empty(m_Host.Record().Hero["ProgressArena"]["Opponents"]);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is PuzzleIntroMenu intro && !intro.ActionStarted && !m_Host.Primary.Transitioning);

			// The other player drafts one, as that player's game sends it (its gold from its debug menu).
			GuildTests.CallAs(m_Host, other, new JObject { ["functionName"] = "submit_cheat", ["Name"] = "gold_100", ["HeroData"] = new JObject() });
			JToken offered = GuildTests.CallAs(m_Host, other, new JObject { ["functionName"] = "start_arena", ["HeroData"] = new JObject() })["result"]["TroopData"];
			GuildTests.CallAs(m_Host, other, new JObject { ["functionName"] = "save_arena_troops", ["ArenaTroops"] = new JArray(other.Hero["WeaponsOwned"][0], offered[0][0], offered[1][0], offered[2][0]), ["HeroData"] = new JObject() });

			// A battle against its team, won.
			m_Host.Press("confirm", 2f);
			m_Host.WinBattle();
			Assert.Equal(GWGameState.BattleModes.Arena, GWGameState.Inst.BattleMode);
			Assert.Equal(1, (int)m_Host.Record().Hero["ProgressArena"]["Wins"]);
			m_Host.Until(() => !RoundResultsMenu.IntroAnimationRunning);
			for (int i = 0; i < 10 && !(m_Host.Primary.GetTopMenu() is PuzzleIntroMenu); i++)
				m_Host.Press("confirm", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is PuzzleIntroMenu && !m_Host.Primary.Transitioning);

			// Retired: the run is paid for its one win, which the reward cards show before the map.
			int gold = (int)m_Host.Record().Hero["Gold"];
			foreach (string line in new[] { "right", "confirm", "right", "confirm" })
				m_Host.Press(line, 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is UnlockCardMenu || m_Host.Primary.GetTopMenu() is WorldMap);
			UnlockCardMenu cards = Assert.IsType<UnlockCardMenu>(m_Host.Primary.GetTopMenu());
			hero = m_Host.Record().Hero;
			Assert.Equal(0, (int)hero["ProgressArena"]["Status"]);
			Assert.Equal(gold + 50, (int)hero["Gold"]);
			Assert.Equal(50, cards.CardManager.Cards.Single(c => c.CardData.type == RewardType.Gold).CardData.amount);
			for (int i = 0; i < 5 && !(m_Host.Primary.GetTopMenu() is WorldMap); i++)
				m_Host.Press("confirm", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is WorldMap);
			m_Host.ToMap();
		}
	}
}
