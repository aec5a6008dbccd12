using System.IO;
using System.Linq;
using GameServer;
using Newtonsoft.Json;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>Menus worked by the pad through their controls' links: the troop filter and its drop-downs, the guild roster's sort
	/// menu, the guild search's refine menu and the PvP leaders' rows.</summary>
	[Collection(JobsCollection.Name)]
	public class PadMenuTests
	{
		private readonly JobsHost m_Host;

		public PadMenuTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>The pad's lines, each once the top menu has come in.</summary>
		private void Press(params string[] lines)
		{
			foreach (string line in lines)
			{
				m_Host.Until(() => !m_Host.Primary.Transitioning && !(m_Host.Primary.GetTopMenu() is TroopCollectionFilterMenu filter && filter.InputBlocked));
				m_Host.Press(line, 1f);
			}
		}

		/// <summary>The other real players in the server's data folder.</summary>
		private UserRecord[] Others()
		{
			return Directory.GetFiles(Path.Combine(m_Host.Dir, "server", "users"), "*.json").Select(f => JsonConvert.DeserializeObject<UserRecord>(File.ReadAllText(f)))
				.Where(r => r.Username != m_Host.Record().Username && (string)r.Hero["Name"] != "unknown").ToArray();
		}

		/// <summary>The other player of that name, started (HeroTests.SecondPlayer) if there is none.</summary>
		private UserRecord Player(string name)
		{
			return Others().FirstOrDefault(r => (string)r.Hero["Name"] == name) ?? HeroTests.SecondPlayer(m_Host, name, "pad-" + name);
		}

		/// <summary>The troops the collection shows.</summary>
		private static int[] Listed(TroopCollectionMenu collection)
		{
			return collection.GetComponentsInChildren<TroopCardLarge>().Select(c => c.TroopId).OrderBy(id => id).ToArray();
		}

		[Fact]
		public void TheTroopFilterListsTheUnownedTroopsAndAKingdomPickedInItsDropDownNarrowsTheList()
		{
			m_Host.ToMap();
			m_Host.MapButton("TroopsButton");
			TroopCollectionMenu collection = Assert.IsType<TroopCollectionMenu>(m_Host.Primary.GetTopMenu());
			GWUserData user = GWGameState.Inst.UserData;
			int[] kingdomTroops = GWGameState.Inst.WorldData.Kingdoms.SelectMany(k => k.TroopIds ?? new int[0]).Distinct().OrderBy(id => id).ToArray();

			// From the cards, the filter (y) opens on its apply button: up past the keyword to the kinds of card shown, right to
			// the unowned, confirm; down to apply, confirm.
			m_Host.Press("right", 1f);
			Press("y", "up", "up", "right", "confirm", "down", "down", "confirm");
			m_Host.Until(() => m_Host.Primary.GetTopMenu() == collection && !m_Host.Primary.Transitioning);
			Assert.Equal(kingdomTroops.Where(id => user.GetTroopProgress(id) == null || user.GetTroopProgress(id).Amount == 0), Listed(collection));
			Assert.NotEmpty(Listed(collection));

			// Again: right to all kinds, up to the kingdom's drop-down, whose options (all kingdoms first) are walked down to
			// Ironhold; its troops alone are listed once applied (y).
			Press("y", "up", "up", "right", "right", "confirm", "up", "up", "up", "up", "confirm");
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is DropDownOptionsMenu && !m_Host.Primary.Transitioning);
			DropDownOptionsMenu options = (DropDownOptionsMenu)m_Host.Primary.GetTopMenu();
			for (int i = 0; i < 6 && ((DropDownMenuOption)options.SelectedElement).OptionName.text != "Ironhold"; i++)
				Press("down");
			Press("confirm", "y");
			m_Host.Until(() => m_Host.Primary.GetTopMenu() == collection && !m_Host.Primary.Transitioning);
			Assert.Equal(GWGameState.Inst.WorldData.Kingdoms.First(k => k.Name == "Ironhold").TroopIds.OrderBy(id => id), Listed(collection));

			// The collection keeps its filter from one visit to the next: back to the default for the other tests.
			collection.TroopsFilter.Init(true);
			m_Host.ToMap();
		}

		[Fact]
		public void TheLeadersTabsSecondRowOpensItsPlayersHonourMenu()
		{
			// Two other players at least, so that the second row is another's whatever the hero's score.
			foreach (string name in new[] { "Hollis", "Isolde" })
				if (Others().Length < 2)
					Player(name);
			new PvPTests(m_Host).OpenPvPMenu();
			PvPv2Menu pvp = (PvPv2Menu)m_Host.Primary.GetTopMenu();
			// The leaders tab (rb five times) selects its first row; down goes to the second, whose confirm opens its player's
			// honour menu (get_hero_profile).
			Press("rb", "rb", "rb", "rb", "rb");
			Assert.Equal(PvPv2Menu.PvPTabs.Leaders, pvp.ActiveTab);
			Press("down", "confirm");
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is ProfileHonorMenu && !m_Host.Primary.Transitioning);
			LeaderboardEntry second = GWGameState.Inst.Leaderboard[1];
			Assert.NotEqual(GWGameState.Inst.UserData.Id, second.UserId);
			m_Host.Until(() => ((ProfileHonorMenu)m_Host.Primary.GetTopMenu()).MenuTitle.text == second.Name);
			m_Host.ToMap();
		}
	}
}
