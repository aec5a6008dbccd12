using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using GameServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	[Collection(JobsCollection.Name)]
	public class GuildTests
	{
		private readonly JobsHost m_Host;

		public GuildTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>A call to the server as another player's game posts it, with that player's credentials.</summary>
		internal static JObject CallAs(JobsHost host, UserRecord player, JObject request)
		{
			request["username"] = player.Username;
			request["password"] = player.Password;
			using (HttpClient client = new HttpClient())
				return JObject.Parse(client.PostAsync(host.Server.Url + "call_function", new StringContent(request.ToString())).Result.Content.ReadAsStringAsync().Result);
		}

		private UserRecord Player(string username)
		{
			return JsonConvert.DeserializeObject<UserRecord>(File.ReadAllText(Path.Combine(m_Host.Dir, "server", "users", username + ".json")));
		}

		[Fact]
		public void AGuildIsCreatedForItsGoldJoinedByAnotherPlayerWhoIsPromotedByRankAndSealsAreClaimed()
		{
			m_Host.ToMap();

			// Another real player founds a guild (create_guild, as that player's game sends it).
			UserRecord member = HeroTests.SecondPlayer(m_Host, "Godfrey", "guildmember");
			Assert.Null(CallAs(m_Host, member, new JObject { ["functionName"] = "create_guild", ["Name"] = "Godfreys Hall", ["HeroData"] = new JObject() })["error"]);
			string hall = (string)Player(member.Username).Hero["GuildId"];

			// A player in no guild is offered to join one (its first card, selected first) or, on the right, to create
			// one for its gold. The join menu lists the guilds found (search_guilds): the first entry, selected first,
			// opens its profile, whose join button, selected first, joins it at the lowest rank (join_guild).
			m_Host.MapButton("GuildButton");
			BaseChoiceMenu choice = Assert.IsType<BaseChoiceMenu>(m_Host.Primary.GetTopMenu());
			Assert.Equal(BaseChoiceMenu.MenuType.GuildNone, choice.Type);
			// (Once its cards have come in: until then the menu keeps its focus on the first.)
			m_Host.Until(() => choice.Buttons != null && choice.Buttons.All(b => b.HasLoaded));
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is GuildJoinMenu join && join.GuildJoinEntries.Count > 0 && !m_Host.Primary.Transitioning);
			GuildJoinMenu joinMenu = (GuildJoinMenu)m_Host.Primary.GetTopMenu();
			Assert.Equal(hall, Assert.IsType<GuildJoinEntry>(joinMenu.SelectedElement).Data.Id);
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is GuildProfileMenu && !m_Host.Primary.Transitioning);
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => (string)m_Host.Record().Hero["GuildId"] == hall && GWGameState.Inst.UserData.IsInGuild);
			Assert.Equal(5, (int)m_Host.Record().Hero["GuildRank"]);
			m_Host.ToMap();

			// The other player's guild, made invite-only, puts the member who joined out (guild_kick_user) and invites it
			// twice (guild_invite, as that player's game sends them). An invite's mail, from the map's mail button, has its
			// Yes and No buttons: No (selected first) only collects it, and lets the player join no more than before (the
			// guild's profile, as a player's profile opens it, and its join: join_guild); Yes (left of No) accepts
			// the next and joins the guild.
			string code = (string)m_Host.Record().Hero["NameCode"];
			foreach (JObject call in new[] { new JObject { ["functionName"] = "guild_management", ["InviteOnly"] = 1 }, new JObject { ["functionName"] = "guild_kick_user", ["Name"] = code }, new JObject { ["functionName"] = "guild_invite", ["Name"] = code }, new JObject { ["functionName"] = "guild_invite", ["Name"] = code } })
			{
				call["HeroData"] = new JObject();
				Assert.Null(CallAs(m_Host, member, call)["error"]);
			}
			Assert.Equal("none", (string)m_Host.Record().Hero["GuildId"]);
			m_Host.MapButton("MailButton");
			MailMenu mail = Assert.IsType<MailMenu>(m_Host.Primary.GetTopMenu());
			foreach (string answer in new[] { "confirm", "left" })
			{
				m_Host.Until(() => mail.SelectedElement is MailItemElement && m_Host.Primary.GetTopMenu() == mail && !m_Host.Primary.Transitioning);
				for (int i = 0; i < 10 && !((MailItemElement)mail.SelectedElement).MailData.IsGuildInvite; i++)
					m_Host.Press("down", 1f);
				m_Host.Press("confirm", 1f);
				Assert.IsType<MailOpenMenu>(m_Host.Primary.GetTopMenu());
				m_Host.Press(answer, 1f);
				if (answer == "left")
					break;
				m_Host.Until(() => m_Host.Primary.GetTopMenu() == mail && !m_Host.Primary.Transitioning);
				GWMenuSuperSystem.Inst.LaunchGuildProfileMenu(hall);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is GuildProfileMenu && !m_Host.Primary.Transitioning);
				((GuildProfileMenu)m_Host.Primary.GetTopMenu()).JoinGuild();
				Assert.Contains(LocalizationMgr.GetText("[GUILD_JOIN_REFUSED]"), m_Host.ErrorShown());
				m_Host.Press("back", 1f);
			}
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => (string)m_Host.Record().Hero["GuildId"] == hall && GWGameState.Inst.UserData.GuildId == hall);

			// The hub's button below its guild button leaves the guild for a member, confirmed in its dialog (leave_guild).
			m_Host.ToMap();
			m_Host.MapButton("GuildButton");
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is GuildPopup && !m_Host.Primary.Transitioning);
			foreach (string line in new[] { "down", "confirm", "right", "confirm" })
				m_Host.Press(line, 1f);
			m_Host.Until(() => (string)m_Host.Record().Hero["GuildId"] == "none" && !GWGameState.Inst.UserData.IsInGuild);
			m_Host.ToMap();
			int gold = (int)m_Host.Record().Hero["Gold"];

			// The guild button now offers the choice again: on the right, to create a guild.
			m_Host.MapButton("GuildButton");
			choice = Assert.IsType<BaseChoiceMenu>(m_Host.Primary.GetTopMenu());
			m_Host.Until(() => choice.Buttons != null && choice.Buttons.All(b => b.HasLoaded));
			for (int i = 0; i < 5 && choice.SelectedElement != choice.Buttons[1]; i++)
				m_Host.Press("right", 1f);
			m_Host.Press("confirm", 2f);
			CreateGuildMenu create = Assert.IsType<CreateGuildMenu>(m_Host.Primary.GetTopMenu());

			// The name typed is checked against the guilds' names (download_guild_names) before it is sent (until
			// then the menu takes no input).
			foreach (string line in new[] { "confirm", "type Dragons Den" })
				m_Host.Press(line, 1f);
			m_Host.Until(() => create.NameIsGood && !create.ProcessingName);
			foreach (string line in new[] { "confirm", "down" })
				m_Host.Press(line, 1f);
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is GuildPopup && !m_Host.Primary.Transitioning);
			Assert.Equal("Dragons Den", ((GuildPopup)m_Host.Primary.GetTopMenu()).Title.text);

			// The founder leads the guild, which has its record on the server; the gold is paid.
			UserRecord leader = m_Host.Record();
			Assert.Equal(gold - 500, (int)leader.Hero["Gold"]);
			Assert.Equal(1, (int)leader.Hero["GuildRank"]);
			Assert.Equal("Dragons Den", (string)leader.Hero["GuildName"]);
			Assert.True(File.Exists(Path.Combine(m_Host.Dir, "server", "guilds", leader.Hero["GuildId"] + ".json")));

			// The other player disbands its guild and joins this one (disband_guild, join_guild, as that player's game
			// sends them), at the lowest rank.
			Assert.Null(CallAs(m_Host, member, new JObject { ["functionName"] = "disband_guild", ["HeroData"] = new JObject() })["error"]);
			Assert.Null(CallAs(m_Host, member, new JObject { ["functionName"] = "join_guild", ["GuildId"] = leader.Hero["GuildId"], ["HeroData"] = new JObject() })["error"]);
			Assert.Equal(5, (int)Player(member.Username).Hero["GuildRank"]);

			// The hub's guild button, selected first, opens the guild menu with the guild from the server
			// (get_user_guild); on its roster tab the new member is listed below the leader.
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is GuildMenu && !m_Host.Primary.Transitioning);
			GuildMenu guild = (GuildMenu)m_Host.Primary.GetTopMenu();
			Assert.Equal("Dragons Den", guild.GuildTitle.text);
			Assert.Equal(new[] { leader.Username, member.Username }, GWGameState.Inst.GuildData.Users.Select(u => u.Id).OrderBy(id => id == member.Username));
			foreach (string line in new[] { "rb", "rb", "rb" })
				m_Host.Press(line, 1f);
			Assert.Equal(GuildMenu.GuildTabs.Roster, (GuildMenu.GuildTabs)guild.ActiveTabIndex);

			// The member's entry opens the member's options; the leader promotes the member (guild_promote_user),
			// confirmed in its dialog.
			m_Host.Press("down", 1f);
			Assert.Equal(member.Username, Assert.IsType<GuildRosterEntry>(guild.SelectedElement).GuildUserData.Id);
			m_Host.Press("confirm", 2f);
			Assert.IsType<ProfileHonorGuildMenu>(m_Host.Primary.GetTopMenu());
			m_Host.Press("confirm", 2f);
			m_Host.Press("right", 1f);
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => (int)Player(member.Username).Hero["GuildRank"] == 4);
			Assert.Equal(4, GWGameState.Inst.GuildData.FindUserByUserId(member.Username).GuildRank);
			// The dialog that tells it is closed. The demote button (right of promote) demotes the member again
			// (guild_demote_user).
			GWMenuSystem popups = GWMenuSuperSystem.Inst.PopupMenuSystem;
			m_Host.Until(() => popups.GetTopMenu() is MessageDialog dialog && !dialog.InputBlocked);
			m_Host.Press("confirm", 1f);
			m_Host.Until(() => popups.GetTopMenu() == null);
			foreach (string line in new[] { "right", "confirm", "right", "confirm" })
				m_Host.Press(line, 1f);
			m_Host.Until(() => (int)Player(member.Username).Hero["GuildRank"] == 5 && popups.GetTopMenu() is MessageDialog dialog && !dialog.InputBlocked);
			m_Host.Press("confirm", 1f);
			m_Host.Until(() => popups.GetTopMenu() == null);
			m_Host.Press("back", 1f);
			Assert.IsType<GuildMenu>(m_Host.Primary.GetTopMenu());

			// The roster's north button (y) shows the guild's ranks by their titles.
			m_Host.Press("y", 1f);
			GuildPermissionsMenu ranks = Assert.IsType<GuildPermissionsMenu>(m_Host.Primary.GetTopMenu());
			Assert.Equal(GWGameState.Inst.GuildData.GetGuildRankTitleName(4, GWGameState.Inst.UserData.Gender), ranks.GuildRankLabels[4].text);
			m_Host.Press("back", 1f);
			Assert.IsType<GuildMenu>(m_Host.Primary.GetTopMenu());

			// The shop tab (rb) lists the shop's guild items: its first, a guild key for each member for 50 gems (which the
			// debug menu's cheat makes sure of), is bought as the shop's are, confirmed in its popup (complete_purchase).
			int GuildKeys(UserRecord player) => (int)Player(player.Username).Hero["KeyTypes"][(int)RewardKeyType.GuildKeys];
			int gems = (int)m_Host.Record().Hero["Gems"] + 50, guildKeys = GuildKeys(leader), memberKeys = GuildKeys(member);
			GWSubmitCheatLoader.DoRequest("gems_" + gems);
			m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading && GWGameState.Inst.UserData.Gems == gems);
			m_Host.Press("rb", 1f);
			Assert.Equal(GuildMenu.GuildTabs.Shop, (GuildMenu.GuildTabs)guild.ActiveTabIndex);
			m_Host.Until(() => guild.SelectedElement is ShopListEntry);
			m_Host.Press("confirm", 1f);
			Assert.IsType<PurchasePopupMenu>(m_Host.Primary.GetTopMenu());
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is UnlocksListMenu);
			Assert.Equal(gems - 50, (int)m_Host.Record().Hero["Gems"]);
			Assert.Equal(guildKeys + 1, GuildKeys(leader));
			Assert.Equal(memberKeys + 1, GuildKeys(member));
			m_Host.Press("back", 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() == guild && !m_Host.Primary.Transitioning);
			m_Host.Press("lb", 1f);

			// On the seals tab, an orb of clans (the debug menu's cheat gives one) is used for the guild's seals
			// (claim_seals), confirmed in its dialog: the hero's and the guild's seals of the week grow by its seals.
			GWSubmitCheatLoader.DoRequest("awardorb", (int)OrbType.Clans, 1);
			m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading && m_Host.Record().Hero["Orbs"]?[((int)OrbType.Clans).ToString()] != null);
			int orbs = (int)m_Host.Record().Hero["Orbs"][((int)OrbType.Clans).ToString()];
			int seals = GWGameState.Inst.UserData.Seals;
			m_Host.Press("lb", 1f);
			Assert.Equal(GuildMenu.GuildTabs.Seals, (GuildMenu.GuildTabs)guild.ActiveTabIndex);
			m_Host.Press("confirm", 2f);
			BaseChoiceMenu orbChoice = Assert.IsType<BaseChoiceMenu>(m_Host.Primary.GetTopMenu());
			Assert.Equal(BaseChoiceMenu.MenuType.UseClanOrb, orbChoice.Type);
			m_Host.Until(() => orbChoice.Buttons != null && orbChoice.Buttons.All(b => b.HasLoaded));
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => popups.GetTopMenu() is MessageDialog dialog && !dialog.InputBlocked);
			m_Host.Press("right", 1f);
			m_Host.Press("confirm", 1f);
			m_Host.Until(() => (int?)m_Host.Record().Hero["GuildSealsWeekly"] == 1);
			Assert.Equal(orbs - 1, (int)m_Host.Record().Hero["Orbs"][((int)OrbType.Clans).ToString()]);
			m_Host.Until(() => GWGameState.Inst.GuildData.SealsWeekly == 1 && popups.GetTopMenu() == null);

			// The battles the hero has won are its seal tasks: Claim all (right of the orbs) pays their seals, up to
			// the hero's weekly cap; claimed, they pay nothing again.
			Assert.Equal(100, GWGameState.Inst.UserData.GuildSealsWeeklyMaxUser);
			int tasks = GWGameState.Inst.UserData.SealsTasksCompleteWeekly[0];
			Assert.True(tasks > 0);
			m_Host.Press("right", 1f);
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => (int?)m_Host.Record().Hero["GuildSealsWeekly"] == Math.Min(100, 1 + 5 * tasks));
			// The seals claimed are the hero's own too, which pay for the guild chest (ChestsMenu shows them).
			m_Host.Until(() => GWGameState.Inst.UserData.Seals == seals + Math.Min(100, 1 + 5 * tasks));
			GWClaimSealsLoader.DoRequest(OrbType.None);
			m_Host.ErrorShown();
			Assert.Equal(Math.Min(100, 1 + 5 * tasks), (int)m_Host.Record().Hero["GuildSealsWeekly"]);

			// On the tasks tab the blue task's card, selected first, opens its contribute menu, whose first gold
			// step (1,000 gold, which the debug menu's cheat makes sure of) pays the first task in full
			// (contribute_guild_task): the gold is paid, the task's reward given, and the blue statue gains its
			// experience, which its overview on the statues tab shows.
			int goldBefore = (int)m_Host.Record().Hero["Gold"] + 1000;
			GWSubmitCheatLoader.DoRequest("gold_" + goldBefore);
			m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading && GWGameState.Inst.UserData.Gold == goldBefore);
			int glory = (int)m_Host.Record().Hero["Glory"];
			m_Host.Press("lb", 1f);
			Assert.Equal(GuildMenu.GuildTabs.Tasks, (GuildMenu.GuildTabs)guild.ActiveTabIndex);
			m_Host.Press("confirm", 2f);
			GuildTasksContribute contribute = Assert.IsType<GuildTasksContribute>(m_Host.Primary.GetTopMenu());
			m_Host.Press("confirm", 1f);
			Assert.Equal(1000, contribute.Amount);
			m_Host.Press("down", 1f);
			m_Host.Press("confirm", 1f);
			// The guild menu tells the task is done (once its message has come in, confirm closes it).
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is GuildMenuEventMessage);
			for (int i = 0; i < 5 && m_Host.Primary.GetTopMenu() != guild; i++)
				m_Host.Press("confirm", 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() == guild);
			JObject guildRecord = JObject.Parse(File.ReadAllText(Path.Combine(m_Host.Dir, "server", "guilds", leader.Hero["GuildId"] + ".json")));
			Assert.Equal(1, (int)guildRecord["TasksCompleted"][0]);
			Assert.Equal(1, (int)guildRecord["StatueXp"][0]);
			Assert.Equal(goldBefore - 1000, (int)m_Host.Record().Hero["Gold"]);
			Assert.Equal(glory + 10, (int)m_Host.Record().Hero["Glory"]);
			m_Host.Press("lb", 1f);
			m_Host.Press("confirm", 2f);
			GuildPopupMenuStatueOverview statue = Assert.IsType<GuildPopupMenuStatueOverview>(m_Host.Primary.GetTopMenu());
			Assert.Equal("XP: 1/2", statue.XpSliderValue.text);

			// Below the statues, the activity log (get_guild_activity) lists the guild's record's activity: the
			// member's join, promotion and demotion, the latest first.
			m_Host.Press("back", 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() == guild && !m_Host.Primary.Transitioning);
			m_Host.Press("down", 1f);
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is GuildActivityLog && !m_Host.Primary.Transitioning);
			JArray activity = (JArray)JObject.Parse(File.ReadAllText(Path.Combine(m_Host.Dir, "server", "guilds", leader.Hero["GuildId"] + ".json")))["ActivityLog"];
			Assert.Equal(activity.Select(a => (int)a["ActivityId"]), GWGetGuildActivityLoader.Inst.AllActivityLogs.Select(a => a.ActivityId));
			Assert.Equal(new[] { GuildActivityLog.GuildActivity.Demoted, GuildActivityLog.GuildActivity.Promoted, GuildActivityLog.GuildActivity.Join }, GWGetGuildActivityLoader.Inst.AllActivityLogs.Take(3).Select(a => (GuildActivityLog.GuildActivity)a.ActivityId));
			Assert.Equal(member.Username, GWGetGuildActivityLoader.Inst.AllActivityLogs[0].UserId);
			m_Host.Press("back", 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() == guild && !m_Host.Primary.Transitioning);

			// On the league tab, the guild's row (first: the guilds are ranked by trophies) opens the guild's
			// profile (get_guild_profile), with its name and members from its record.
			m_Host.Press("lb", 1f);
			Assert.Equal(GuildMenu.GuildTabs.League, (GuildMenu.GuildTabs)guild.ActiveTabIndex);
			m_Host.Until(() => guild.SelectedElement is GuildLeagueEntry);
			GuildLeagueEntry row = (GuildLeagueEntry)guild.SelectedElement;
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is GuildProfileMenu && !m_Host.Primary.Transitioning);
			GuildProfileMenu profile = (GuildProfileMenu)m_Host.Primary.GetTopMenu();
			Assert.Equal(row.Data.Name, profile.GuildName.text);
			if (row.Data.Id == (string)leader.Hero["GuildId"])
				Assert.StartsWith("2/", profile.MemberCount.text);
			m_Host.ToMap();

			// A member below the rank that kicks may not put the leader out: refused, and nothing changes.
			Assert.Equal("<recoverable_error>[GUILD_KICK_NO_AUTHORITY]", (string)CallAs(m_Host, member, new JObject { ["functionName"] = "guild_kick_user", ["Name"] = leader.Hero["NameCode"], ["HeroData"] = new JObject() })["error"]);
			Assert.Equal(leader.Hero["GuildId"], m_Host.Record().Hero["GuildId"]);
		}

		[Fact]
		public void GuildsFoundWithFiltersSortNearestStyleFirstAndTiedGuildsInOneOrder()
		{
			// The join menu's refined search sorts its guilds by how far their style is from the one asked for;
			// a sort needs a guild equal to itself and two tied guilds in one order, or it can throw.
			GWSearchGuildsLoader search = GWSearchGuildsLoader.Inst;
			search.GuildStyle = 2;
			GuildData near = new GuildData { Id = "near", GuildStyle = 2 }, tied = new GuildData { Id = "tied", GuildStyle = 2 }, far = new GuildData { Id = "far", GuildStyle = 0 };
			Assert.True(search.GuildJoinSortComparer(near, far) < 0);
			Assert.Equal(0, search.GuildJoinSortComparer(near, near));
			Assert.Equal(-search.GuildJoinSortComparer(near, tied), search.GuildJoinSortComparer(tied, near));
		}
	}
}
