using System.IO;
using System.Linq;
using GameServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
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
		internal void Press(params string[] lines)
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
		internal UserRecord Player(string name)
		{
			return Others().FirstOrDefault(r => (string)r.Hero["Name"] == name) ?? HeroTests.SecondPlayer(m_Host, name, "pad-" + name);
		}

		/// <summary>The troops the collection shows.</summary>
		internal static int[] Listed(TroopCollectionMenu collection)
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

		/// <summary>A menu that counts the presses sent to it.</summary>
		private sealed class PressCounter : GWMenu
		{
			public int Presses;

			public override bool OnControllerEvent(ControllerEvent controllerEvent)
			{
				if (controllerEvent.IsPressedEvent)
					Presses++;
				return true;
			}
		}

		[Fact]
		public void AKeyboardKeyIsOnePressToTheMenus()
		{
			m_Host.ToMap();
			GWMenuSystem webView = GWMenuSuperSystem.Inst.WebViewMenuSystem;
			PressCounter counter = new UnityEngine.GameObject("PressCounter").AddComponent<PressCounter>();
			webView.MenuStack.Add(counter);
			try
			{
				m_Host.Press("key Q", 1f);
				Assert.Equal(1, counter.Presses);
			}
			finally
			{
				webView.MenuStack.Remove(counter);
				UnityEngine.Object.Destroy(counter.gameObject);
			}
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

		/// <summary>A call to the server as that player's game sends it.</summary>
		private void Call(UserRecord player, string function, JObject fields)
		{
			fields["functionName"] = function;
			fields["HeroData"] = new JObject();
			Assert.Null(GuildTests.CallAs(m_Host, player, fields)["error"]);
		}

		[Fact]
		public void TheRefineMenusNameFindsAGuildAndTheRostersSortMenuSortsTheMembersByLevel()
		{
			m_Host.ToMap();
			UserRecord hollis = Player("Hollis");
			if ((string)hollis.Hero["GuildId"] == "none")
				Call(hollis, "create_guild", new JObject { ["Name"] = "Hollow Crown" });

			// The join menu (the guild button's first card for a player in no guild) lists the guilds open to the hero; its x
			// opens the refine menu on its minimum level: down twice to the name, typed in, down to search (search_guilds).
			GWMenuSuperSystem.Inst.LaunchGuildJoinMenu();
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is GuildJoinMenu && GWSearchGuildsLoader.Inst.Loaded && !GWSearchGuildsLoader.Inst.Loading);
			GuildJoinMenu join = (GuildJoinMenu)m_Host.Primary.GetTopMenu();
			Press("x", "down", "down", "confirm", "type Hollow", "confirm", "down", "confirm");
			m_Host.Until(() => m_Host.Primary.GetTopMenu() == join && !m_Host.Primary.Transitioning && GWSearchGuildsLoader.Inst.FilterName == "Hollow" && !GWSearchGuildsLoader.Inst.Loading);
			Assert.Equal("Hollow Crown", Assert.Single(join.GuildJoinEntries).Data.Name);

			// A guild with another member: a hero in no guild joins that one (its entry's profile, join_guild; left at the end);
			// a hero alone in its guild invites another player, who joins (guild_invite, accept_mail, join_guild; leaves at the end).
			bool joined = !GWGameState.Inst.UserData.IsInGuild;
			UserRecord invited = null;
			if (joined)
			{
				m_Host.Until(() => join.SelectedElement is GuildJoinEntry);
				Press("confirm");
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is GuildProfileMenu && !m_Host.Primary.Transitioning);
				Press("confirm");
				m_Host.Until(() => GWGameState.Inst.UserData.IsInGuild);
			}
			else if (Others().All(r => (string)r.Hero["GuildId"] != GWGameState.Inst.UserData.GuildId))
			{
				invited = Player("Isolde");
				Call(m_Host.Record(), "guild_invite", new JObject { ["Name"] = invited.Hero["NameCode"] });
				JToken mail = Others().First(r => r.Username == invited.Username).Mail.Last(m => (string)m["GuildInviteGuildId"] == GWGameState.Inst.UserData.GuildId);
				Call(invited, "accept_mail", new JObject { ["Mail"] = new JArray(new JObject { ["Id"] = mail["Id"] }) });
				Call(invited, "join_guild", new JObject { ["GuildId"] = GWGameState.Inst.UserData.GuildId });
			}
			m_Host.ToMap();

			// The hub's guild button opens the guild menu; on its roster (rb three times) x opens the sort menu on its close button:
			// down to the columns, right twice to the level, confirm; down to ascending (right: descending), confirm; up twice
			// to the close button, whose confirm sorts the roster.
			m_Host.MapButton("GuildButton");
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is GuildPopup && !m_Host.Primary.Transitioning);
			Press("confirm");
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is GuildMenu && !m_Host.Primary.Transitioning);
			GuildMenuTabRoster roster = m_Host.Primary.GetTopMenu().GetComponentInChildren<GuildMenuTabRoster>(true);
			Press("rb", "rb", "rb");
			string[] firsts = new[] { new string[0], new[] { "right" } }.Select(descending =>
			{
				Press(new[] { "x", "down", "right", "right", "confirm", "down" }.Concat(descending).Concat(new[] { "confirm", "up", "up", "confirm" }).ToArray());
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is GuildMenu && !m_Host.Primary.Transitioning);
				GuildRosterEntry[] entries = roster.RosterListParent.ListEntries.Cast<GuildRosterEntry>().ToArray();
				int[] levels = entries.Select(e => e.GuildUserData.Level).ToArray();
				Assert.Equal(descending.Length == 0 ? levels.OrderBy(l => l) : levels.OrderByDescending(l => l), levels);
				return entries[0].GuildUserData.Id;
			}).ToArray();
			Assert.NotEqual(firsts[0], firsts[1]);
			m_Host.ToMap();

			if (joined)
			{
				m_Host.MapButton("GuildButton");
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is GuildPopup && !m_Host.Primary.Transitioning);
				Press("down", "confirm", "right", "confirm");
				m_Host.Until(() => !GWGameState.Inst.UserData.IsInGuild);
				m_Host.ToMap();
			}
			if (invited != null)
				Call(invited, "leave_guild", new JObject());
			// The other player's guild goes again, so that the guilds open to a player are as they were.
			Call(hollis, "disband_guild", new JObject());
		}
	}
}
