using System.IO;
using System.Linq;
using GameServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	[Collection(JobsCollection.Name)]
	public class PvPTests
	{
		private readonly JobsHost m_Host;

		public PvPTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>The other players in the server's data folder whose defence team is full.</summary>
		private string[] Defenders()
		{
			return Directory.GetFiles(Path.Combine(m_Host.Dir, "server", "users"), "*.json")
				.Select(f => JsonConvert.DeserializeObject<UserRecord>(File.ReadAllText(f)))
				.Where(r => r.Username != m_Host.Record().Username && (string)r.Hero["Name"] != "unknown")
				.Where(r => r.Hero["Teams"][(int?)r.Hero["DefenseTeam"] ?? 0]["Troops"].Count(t => t.Type == JTokenType.Integer) == 4)
				.Select(r => r.Username).OrderBy(u => u).ToArray();
		}

		[Fact]
		public void ThePvPMenuFromTheMapListsTheOtherPlayersDefenceTeams()
		{
			m_Host.ToMap();
			// PvP opens at level 10: the debug menu's cheat gets there.
			GWSubmitCheatLoader.DoRequest("setlevel", 10, 0);
			m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading);
			m_Host.MapButton("PvPButton");
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is PvPv2Menu && GWGameState.Inst.RankedOpponents != null && !m_Host.Primary.Transitioning);
			PvPv2Menu menu = (PvPv2Menu)m_Host.Primary.GetTopMenu();
			Assert.Equal(PvPv2Menu.PvPTabs.Ranked, menu.ActiveTab);

			// Without other players the list is empty and no opponent's card shows.
			string[] defenders = Defenders();
			Assert.Equal(defenders.Take(3), GWGameState.Inst.RankedOpponents.Select(o => o.Id).OrderBy(u => u));
			GWPvPOpponentTabPanel ranked = (GWPvPOpponentTabPanel)menu.TabButtons[0].ActivatedPanel;
			Assert.Equal(System.Math.Min(3, defenders.Length), ranked.OpponentButtons.Count(b => b.gameObject.activeSelf));
			m_Host.ToMap();
		}
	}
}
