using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GameServer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>Guild wars, for the hero's guild (GuildTests, which runs before, founds it with the hero as its leader).</summary>
	[Collection(JobsCollection.Name)]
	public class GuildAtWarTests
	{
		private readonly JobsHost m_Host;

		public GuildAtWarTests(JobsHost host)
		{
			m_Host = host;
		}

		private JObject Guild(string id)
		{
			return JObject.Parse(File.ReadAllText(Path.Combine(m_Host.Dir, "server", "guilds", id + ".json")));
		}

		/// <summary>From the map, the guild's hub and its guild wars button (below the admin button).</summary>
		private GuildWarsMenu OpenGuildWars()
		{
			m_Host.MapButton("GuildButton");
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is GuildPopup && !m_Host.Primary.Transitioning);
			m_Host.Press("down", 1f);
			m_Host.Press("down", 1f);
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => m_Host.Primary.MenuStack.Exists(m => m is GuildWarsMenu) && !m_Host.Primary.Transitioning);
			return (GuildWarsMenu)m_Host.Primary.MenuStack.Find(m => m is GuildWarsMenu);
		}

		[Fact]
		public void AGuildRegistersForTheWarAndFightsTheGuildItIsPairedWith()
		{
			m_Host.ToMap();
			UserRecord leader = m_Host.Record();
			Assert.True(InGuildAtRank(leader, 3), "The hero leads the guild GuildTests founds.");
			string guildId = (string)leader.Hero["GuildId"];

			// Another real player founds a guild of its own and registers it.
			UserRecord rival = HeroTests.SecondPlayer(m_Host, "Rowena", "guildrival");
			Assert.Null(GuildTests.CallAs(m_Host, rival, new JObject { ["functionName"] = "create_guild", ["Name"] = "Rival Keep", ["HeroData"] = new JObject() })["error"]);
			Assert.Null(GuildTests.CallAs(m_Host, rival, new JObject { ["functionName"] = "guild_wars_register", ["HeroData"] = new JObject() })["error"]);

			// Not yet registered, the leader's guild wars menu opens on the register menu, whose button registers it.
			OpenGuildWars();
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is GuildWarsRegisterMenu && !m_Host.Primary.Transitioning);
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => (bool?)Guild(guildId)["GuildWarsRegistered"] == true && GWGameState.Inst.GuildWarsData.GuildWarsRegistered);
			m_Host.ToMap();

			// The war's next step (the debug menu's guild wars cheat) begins it: the registered guilds are paired.
			GWSimpleLoader.LoadAction("guild_wars_progress", new Dictionary<string, object> { ["Name"] = "guildwars_nextstep" });
			m_Host.Until(() => Guild(guildId)["GuildWarsSchedule"] is JArray schedule && schedule.Count == 5);
			Assert.Equal((string)Hero(rival)["GuildId"], (string)Guild(guildId)["GuildWarsSchedule"][0]);

			// The guild stays registered while the war runs: as after a new start of the game (its register prompt not
			// shown yet), the guild wars menu opens with no register menu over it.
			typeof(GuildWarsMenu).GetField("ShownRegisterPopup", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			// The attack tab (rb three times) has the day's first battle selected, against the rival guild's member.
			GuildWarsMenu menu = OpenGuildWars();
			Assert.Same(menu, m_Host.Primary.GetTopMenu());
			Assert.True((bool)Guild(guildId)["GuildWarsRegistered"] && GWGameState.Inst.GuildWarsData.GuildWarsRegistered);
			Assert.True(GWGameState.Inst.GuildWarsData.IsPlayingGuildWars);
			// The schedule tab's first day, selected first, opens the profile of the guild it is against
			// (get_guild_profile), with the guild's place in the week's ranking.
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is GuildProfileMenu && !m_Host.Primary.Transitioning);
			GuildProfileMenu rivalProfile = (GuildProfileMenu)m_Host.Primary.GetTopMenu();
			Assert.Equal("Rival Keep", rivalProfile.GuildName.text);
			Assert.Contains(rivalProfile.GuildWarsRank.text, new[] { "1", "2" });
			m_Host.Press("back", 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() == menu && !m_Host.Primary.Transitioning);
			foreach (string line in new[] { "rb", "rb", "rb" })
				m_Host.Press(line, 1f);
			Assert.Equal(GuildWarsMenu.TabTypes.Attack, menu.ActiveTab);
			Assert.Equal(rival.Username, GWGameState.Inst.GuildWarsData.GuildWarsOpponent.Id);
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is PuzzleIntroMenu && !m_Host.Primary.Transitioning);
			m_Host.Press("confirm", 2f);
			m_Host.WinBattle();

			// The victory counts for the hero and the guild, with the first battle's points, which the game's result reads.
			Assert.Equal(50, ((GWSubmitResultLoader)GWLoaderMgr.Inst.GetLoader(typeof(GWSubmitResultLoader))).RewardData.GuildWarsScore);
			JObject results = (JObject)Guild(guildId)["GuildWarsResults"][0];
			Assert.Equal(1, (int)results["W"]);
			Assert.Equal(50, (int)results["S"]);
			Assert.Equal(1, (int)m_Host.Record().Hero["GuildWarsProgress"]["Fought"][0]);

			// The ranking tab (rb five times) lists the guild at its rank, under its bracket; y lists the top guilds.
			m_Host.ToMap();
			menu = OpenGuildWars();
			foreach (string line in new[] { "rb", "rb", "rb", "rb", "rb" })
				m_Host.Press(line, 1f);
			GuildWarsMenuTabRanking ranking = menu.GetComponentInChildren<GuildWarsMenuTabRanking>();
			string[] Listed(UnityEngine.Component list) => list.GetComponentsInChildren<GuildWarsRankingEntry>().Select(e => e.Rank.text + " " + e.Name.text).ToArray();
			string[] topGuilds = { "1. " + Guild(guildId)["Name"], "2. Rival Keep" };
			Assert.Equal(topGuilds.Take(1), Listed(ranking));
			Assert.Equal("Ranks 1-10", ranking.GuildWarsRankingBrakectDividers[0].DividerLabels[1].text.Trim('(', ')'));
			m_Host.Press("y", 1f);
			Assert.Equal(topGuilds, Listed(ranking));

			// On the sentinels tab (rb twice) the first sentinel's upgrade menu buys its first level for its gold.
			m_Host.ToMap();
			int gold = (int)m_Host.Record().Hero["Gold"];
			menu = OpenGuildWars();
			m_Host.Press("rb", 1f);
			m_Host.Press("rb", 1f);
			Assert.Equal(GuildWarsMenu.TabTypes.Sentinels, menu.ActiveTab);
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is GuildWarsUpgradeSentinelsMenu && !m_Host.Primary.Transitioning);
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => (int?)m_Host.Record().Hero["GuildWarsSentinelLevels"]?[0] == 1 && GWGameState.Inst.GuildWarsData.UserGuildWarsSentinelLevels[0] == 1);
			Assert.Equal(gold - 100, (int)m_Host.Record().Hero["Gold"]);
			m_Host.ToMap();

			// The week's end (the step after its last day) keeps its top guilds: on the ranking tab (under the register
			// menu, which back closes) the last week's winners button, selected first, shows them.
			JObject Week() => JObject.Parse(File.ReadAllText(Path.Combine(m_Host.Dir, "server", "guildwars.json")));
			for (int day = (int)Week()["Day"]; day >= 0; day = (int)Week()["Day"])
			{
				GWSimpleLoader.LoadAction("guild_wars_progress", new Dictionary<string, object> { ["Name"] = "guildwars_nextstep" });
				m_Host.Until(() => (int)Week()["Day"] != day);
			}
			menu = OpenGuildWars();
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is GuildWarsRegisterMenu && !m_Host.Primary.Transitioning);
			// The register menu's last week's results show the hero's own points.
			Assert.Equal("50", ((GuildWarsRegisterMenu)m_Host.Primary.GetTopMenu()).LastWeekMyPoints.Value.text);
			foreach (string line in new[] { "back", "rb", "rb", "rb", "rb", "rb", "confirm" })
				m_Host.Press(line, 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is GuildWarsTopGuildsMenu && !m_Host.Primary.Transitioning);
			Assert.Equal(topGuilds, Listed(m_Host.Primary.GetTopMenu()));
			// Below it, the last week's results button lists the members' results the week's end kept: the hero's points.
			foreach (string line in new[] { "back", "down", "confirm" })
				m_Host.Press(line, 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is GuildWarsGuildResultsMenu && !m_Host.Primary.Transitioning);
			GuildWarsResultsEntry heroResults = m_Host.Primary.GetTopMenu().GetComponentsInChildren<GuildWarsResultsEntry>().Single(e => e.MemberNameLabel.text == (string)leader.Hero["Name"]);
			Assert.Contains("50", heroResults.TotalPointsLabel.text);
			m_Host.ToMap();
		}

		[Fact]
		public void AMemberLeavesAndJoinsAgainOnlyByInviteOnceTheGuildIsInviteOnlyAndBelowTheAdminRanksIsRefused()
		{
			m_Host.ToMap();
			UserRecord leader = m_Host.Record();
			Assert.True(InGuildAtRank(leader, 1), "The hero leads the guild GuildTests founds.");
			string guildId = (string)leader.Hero["GuildId"];
			UserRecord member = Player(r => (string)r.Hero["GuildId"] == guildId && (int)r.Hero["GuildRank"] > 2);
			JObject Call(UserRecord player, string function, JObject fields)
			{
				fields["functionName"] = function;
				fields["HeroData"] = new JObject();
				return GuildTests.CallAs(m_Host, player, fields);
			}

			// A member below the admin ranks may not announce; the leader may: from the hub's admin button (below its
			// guild button), the admin menu's announcement, typed in its dialog, and the recruit tab's invite-only
			// toggle (rb) are saved as the menu closes (guild_management).
			Assert.Equal("<recoverable_error>[ERROR_GUILD_PERMISSION]", (string)Call(member, "guild_announcement", new JObject { ["Announcement"] = "Hello" })["error"]);
			OpenAdminMenu();
			m_Host.Press("confirm", 1f);
			m_Host.Until(() => GWMenuSuperSystem.Inst.PopupMenuSystem.GetTopMenu() is MessageDialog);
			foreach (string line in new[] { "confirm", "type Invited only", "confirm", "down", "confirm", "rb", "confirm", "back" })
				m_Host.Press(line, 1f);
			m_Host.Until(() => (string)Guild(guildId)["Announcement"] == "Invited only" && !m_Host.Primary.Transitioning);
			Assert.Equal(1, (int)Guild(guildId)["InviteOnly"]);
			m_Host.ToMap();

			// The admin menu's ranks tab (rb twice) shows under each rank its members of its most: the leader's rank, 1.
			OpenAdminMenu();
			m_Host.Press("rb", 1f);
			m_Host.Press("rb", 1f);
			GuildRankDisplay leaders = m_Host.Primary.GetTopMenu().GetComponentsInChildren<GuildRankDisplay>()[0];
			Assert.Contains("1 / " + GWGameState.Inst.GuildData.GetMaxMembersForRank(0), leaders.FeaturesSizer.GetComponentsInChildren<UILabel>(true).Select(label => label.text));
			m_Host.ToMap();

			// The member leaves, and may not join again uninvited. The recruit tab's invite button (below the toggle)
			// opens the invite menu: the member's name, typed in, opens the member's profile, whose recruit button mails
			// an invite (guild_invite), confirmed in its dialog; then the member joins with the invite's Yes (accept_mail,
			// join_guild).
			Assert.Null(Call(member, "leave_guild", new JObject())["error"]);
			Assert.Equal("none", (string)Hero(member)["GuildId"]);
			Assert.Equal("<recoverable_error>[GUILD_JOIN_REFUSED]", (string)Call(member, "join_guild", new JObject { ["GuildId"] = guildId })["error"]);
			int Invites() => Player(r => r.Username == member.Username).Mail.Count(m => (string)m["GuildInviteGuildId"] == guildId);
			int invites = Invites();
			OpenAdminMenu();
			foreach (string line in new[] { "rb", "down", "confirm" })
				m_Host.Press(line, 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is GuildInviteMenu && !m_Host.Primary.Transitioning);
			GuildInviteMenu invite = (GuildInviteMenu)m_Host.Primary.GetTopMenu();
			foreach (string line in new[] { "confirm", "type " + Hero(member)["Name"] })
				m_Host.Press(line, 1f);
			// (Once the name is found (download_user_names): until then the menu takes no input.)
			m_Host.Until(() => invite.NameIsGood && !invite.ProcessingName);
			foreach (string line in new[] { "confirm", "down", "confirm" })
				m_Host.Press(line, 1f);
			// (Once the profile (get_hero_profile) has faded in.)
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is ProfileMenu profile && profile.HeroProfileData?.Id == member.Username && profile.BackgroundGroup.alpha == 1f && !m_Host.Primary.Transitioning);
			m_Host.Press("confirm", 1f);
			GWMenuSystem popups = GWMenuSuperSystem.Inst.PopupMenuSystem;
			m_Host.Until(() => popups.GetTopMenu() is MessageDialog dialog && !dialog.InputBlocked);
			m_Host.Press("right", 1f);
			m_Host.Press("confirm", 1f);
			m_Host.Until(() => Invites() == invites + 1 && popups.GetTopMenu() is MessageDialog dialog && !dialog.InputBlocked);
			m_Host.Press("confirm", 1f);
			m_Host.Until(() => popups.GetTopMenu() == null);
			m_Host.ToMap();
			JToken mail = Player(r => r.Username == member.Username).Mail.Last(m => (string)m["GuildInviteGuildId"] == guildId);
			Assert.Null(Call(member, "accept_mail", new JObject { ["Mail"] = new JArray(new JObject { ["Id"] = mail["Id"] }) })["error"]);
			Assert.Null(Call(member, "join_guild", new JObject { ["GuildId"] = guildId })["error"]);
			Assert.Equal(guildId, (string)Hero(member)["GuildId"]);

			// The leader can't disband the guild while others are in it: the manage tab's disband button (the last
			// below the announcement's), confirmed in its dialog, is refused (disband_guild).
			OpenAdminMenu();
			foreach (string line in new[] { "down", "down", "down", "down", "down", "confirm" })
				m_Host.Press(line, 1f);
			m_Host.Until(() => popups.GetTopMenu() is MessageDialog dialog && !dialog.InputBlocked);
			m_Host.Press("right", 1f);
			m_Host.Press("confirm", 1f);
			Assert.Contains(LocalizationMgr.GetText("[ERROR_GUILD_DISBAND_MEMBERS]"), m_Host.ErrorShown());
			Assert.True(File.Exists(Path.Combine(m_Host.Dir, "server", "guilds", guildId + ".json")));
			m_Host.ToMap();

			// On the guild menu's roster (rb three times) the member's options' kick button (right of promote and
			// demote) puts the member out (guild_kick_user), confirmed in its dialog.
			m_Host.MapButton("GuildButton");
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is GuildPopup && !m_Host.Primary.Transitioning);
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is GuildMenu && !m_Host.Primary.Transitioning);
			GuildMenu guild = (GuildMenu)m_Host.Primary.GetTopMenu();
			foreach (string line in new[] { "rb", "rb", "rb" })
				m_Host.Press(line, 1f);
			for (int i = 0; i < 5 && (guild.SelectedElement as GuildRosterEntry)?.GuildUserData.Id != member.Username; i++)
				m_Host.Press("down", 1f);
			foreach (string line in new[] { "confirm", "right", "right", "confirm" })
				m_Host.Press(line, 1f);
			m_Host.Until(() => popups.GetTopMenu() is MessageDialog dialog && !dialog.InputBlocked);
			m_Host.Press("right", 1f);
			m_Host.Press("confirm", 1f);
			m_Host.Until(() => (string)Hero(member)["GuildId"] == "none" && popups.GetTopMenu() is MessageDialog dialog && !dialog.InputBlocked);
			m_Host.Press("confirm", 1f);
			m_Host.Until(() => popups.GetTopMenu() == null);
			m_Host.ToMap();
		}

		[Fact]
		public void AGuildWarWhoseOpponentGuildIsDisbandedStillOpens_ItsDaysWithNoOpponent()
		{
			m_Host.ToMap();
			// The hero's guild (GuildTests' or, alone, a guild of its own founded here) and another player's, both registered
			// for a war that begins (the debug menu's guild wars steps: a week's end first, should one run).
			void Step(string name)
			{
				GWSimpleLoader.LoadAction("guild_wars_progress", new Dictionary<string, object> { ["Name"] = name });
				m_Host.Until(() => !GWSimpleLoader.Inst.Loading);
			}
			Step("guildwars_endweek");
			bool founded = !GWGameState.Inst.UserData.IsInGuild;
			try
			{
				if (founded)
				{
					GWCreateGuildLoader.DoRequest("Lone Tower");
					m_Host.Until(() => GWGameState.Inst.UserData.IsInGuild);
				}
				UserRecord rival = HeroTests.SecondPlayer(m_Host, "Sigrun", "guildfallen");
				Assert.Null(GuildTests.CallAs(m_Host, rival, new JObject { ["functionName"] = "create_guild", ["Name"] = "Fallen Keep", ["HeroData"] = new JObject() })["error"]);
				string rivalGuild = (string)Hero(rival)["GuildId"];
				Assert.Null(GuildTests.CallAs(m_Host, rival, new JObject { ["functionName"] = "guild_wars_register", ["HeroData"] = new JObject() })["error"]);
				Assert.Null(GuildTests.CallAs(m_Host, m_Host.Record(), new JObject { ["functionName"] = "guild_wars_register", ["HeroData"] = new JObject() })["error"]);
				Step("guildwars_nextstep");
				Assert.Equal(rivalGuild, (string)Guild((string)m_Host.Record().Hero["GuildId"])["GuildWarsSchedule"][0]);

				// The other guild is disbanded; the hero's guild wars menu still opens (get_guild_data), its days with no opponent.
				Assert.Null(GuildTests.CallAs(m_Host, rival, new JObject { ["functionName"] = "disband_guild" })["error"]);
				OpenGuildWars();
				Assert.True(GWGameState.Inst.GuildWarsData.IsPlayingGuildWars);
				Assert.All(GWGameState.Inst.GuildWarsData.GuildWarsSchedule, day => Assert.True(string.IsNullOrEmpty(day.Id) && day.Name == string.Empty));
				Assert.Null(GWGameState.Inst.GuildWarsData.GuildWarsOpponent);
			}
			finally
			{
				m_Host.ToMap();
				Step("guildwars_endweek");
				if (founded)
				{
					GWDisbandGuildLoader.DoRequest();
					m_Host.Until(() => !GWGameState.Inst.UserData.IsInGuild);
				}
			}
		}

		/// <summary>From the map, the guild's hub and its admin button (below its guild button).</summary>
		private void OpenAdminMenu()
		{
			m_Host.MapButton("GuildButton");
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is GuildPopup && !m_Host.Primary.Transitioning);
			m_Host.Press("down", 1f);
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is GuildAdminMenu && !m_Host.Primary.Transitioning);
		}

		private UserRecord Player(System.Func<UserRecord, bool> match)
		{
			foreach (string file in Directory.GetFiles(Path.Combine(m_Host.Dir, "server", "users"), "*.json"))
			{
				UserRecord record = Newtonsoft.Json.JsonConvert.DeserializeObject<UserRecord>(File.ReadAllText(file));
				if (record.Username != m_Host.Record().Username && record.Hero?["GuildId"] != null && match(record))
					return record;
			}
			return null;
		}

		private static bool InGuildAtRank(UserRecord record, int rank)
		{
			string id = (string)record.Hero["GuildId"];
			return id != null && id != "none" && (int?)record.Hero["GuildRank"] <= rank;
		}

		private JObject Hero(UserRecord record)
		{
			return JObject.Parse(File.ReadAllText(Path.Combine(m_Host.Dir, "server", "users", record.Username + ".json")))["Hero"] as JObject;
		}
	}
}
