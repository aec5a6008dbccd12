using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	[Collection(JobsCollection.Name)]
	public class HeroTests
	{
		private readonly JobsHost m_Host;

		public HeroTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>A cheat of the debug menu's, sent with the game's own loader.</summary>
		private void Cheat(string name, int value0, int value1 = 0)
		{
			GWSubmitCheatLoader.DoRequest(name, value0, value1);
			m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading);
		}

		/// <summary>A call to the server as the player, as the game's loaders post it.</summary>
		private JObject Call(JObject request)
		{
			GameServer.UserRecord record = m_Host.Record();
			request["username"] = record.Username;
			request["password"] = record.Password;
			using (HttpClient client = new HttpClient())
				return JObject.Parse(client.PostAsync(m_Host.Server.Url + "call_function", new StringContent(request.ToString())).Result.Content.ReadAsStringAsync().Result);
		}

		/// <summary>From the map's buttons, the hero button (the menu opens at level 5: the debug menu's cheat gets there).</summary>
		private HeroMenu OpenHeroMenu()
		{
			m_Host.ToMap();
			if (GWGameState.Inst.UserData.Level < 5)
				Cheat("setlevel", 5);
			WorldMap map = (WorldMap)m_Host.Primary.GetTopMenu();
			for (int presses = 0; map.SelectedElement.name != "HeroButton"; presses++)
			{
				Assert.True(presses < 12);
				m_Host.Press("right", 0.5f);
			}
			m_Host.Press("confirm", 2f);
			return Assert.IsType<HeroMenu>(m_Host.Primary.GetTopMenu());
		}

		[Fact]
		public void TheMapsHeroButtonOpensEachTabAndTheArmourPutOnIsSaved()
		{
			HeroMenu hero = OpenHeroMenu();

			// The bumper walks the tabs round, each showing its panel.
			for (int i = 1; i <= (int)HeroMenu.HeroTabs.Count; i++)
			{
				m_Host.Press("rb", 0.5f);
				HeroMenu.HeroTabs tab = (HeroMenu.HeroTabs)(i % (int)HeroMenu.HeroTabs.Count);
				Assert.Equal(tab, hero.ActiveTab);
				Assert.True(hero.ActivePanel.gameObject.activeInHierarchy);
			}

			// On the armour tab (owned armours by bonus: the clothes, then the heavy armour) the one not worn is
			// put on; leaving the menu saves it, with its bonus.
			m_Host.Press("rb", 0.5f);
			m_Host.Press("rb", 0.5f);
			Assert.Equal(HeroMenu.HeroTabs.ArmorBonus, hero.ActiveTab);
			int other = GWGameState.Inst.UserData.Skin_Body == 0 ? 2 : 0;
			if (other == 2)
				m_Host.Press("right", 0.5f);
			m_Host.Press("confirm", 0.5f);
			m_Host.Press("back", 2f);
			Assert.IsType<WorldMap>(m_Host.Primary.GetTopMenu());
			JObject saved = m_Host.Record().Hero;
			Assert.Equal(other, (int)saved["Skin_Body"]);
			Assert.Equal(other == 2 ? 5 : 0, (int)saved["CostumeBonus"]["BonusGold"]);
		}

		[Fact]
		public void TheAppearanceTabsRenameButtonRenamesTheHeroOnTheMap()
		{
			string name = (string)m_Host.Record().Hero["Name"];
			HeroMenu hero = OpenHeroMenu();
			foreach (string line in new[] { "rb", "rb", "rb" })
				m_Host.Press(line, 0.5f);
			Assert.Equal(HeroMenu.HeroTabs.Appearance, hero.ActiveTab);

			// The name dialog starts with the hero's name, which the typed letters follow.
			foreach (string line in new[] { "down", "confirm", "confirm", "type Ren", "confirm", "down", "confirm" })
				m_Host.Press(line, 1f);
			m_Host.Until(() => (string)m_Host.Record().Hero["Name"] == name + "Ren");
			m_Host.ToMap();
			Assert.Equal(name + "Ren", ((WorldMap)m_Host.Primary.GetTopMenu()).HeroDataReferenceHolder.HeroNameLabel.text);
		}

		[Fact]
		public void ARenameToATooShortOrATakenNameIsRefusedWithTheGamesMessage()
		{
			m_Host.ToMap();
			string users = Path.Combine(m_Host.Dir, "server", "users");
			GameServer.UserRecord own = m_Host.Record();
			string taken = Directory.GetFiles(users, "*.json").Select(f => Newtonsoft.Json.JsonConvert.DeserializeObject<GameServer.UserRecord>(File.ReadAllText(f)))
				.Where(r => r.Username != own.Username && ((string)r.Hero["Name"] ?? "").Length >= 4).Select(r => (string)r.Hero["Name"]).FirstOrDefault()
				?? (string)SecondPlayer(m_Host, "Cuthbert", "third").Hero["Name"];
			// A rename after the first costs gems, which the dialog only opens for.
			if (GWGameState.Inst.UserData.Gems < GWGameState.Inst.EconomyModel.UserRenameGemCost)
				Cheat("gems_" + GWGameState.Inst.EconomyModel.UserRenameGemCost, 0);
			HeroMenu hero = OpenHeroMenu();
			foreach (string line in new[] { "rb", "rb", "rb" })
				m_Host.Press(line, 0.5f);
			Assert.Equal(HeroMenu.HeroTabs.Appearance, hero.ActiveTab);

			// The name dialog's text cleared for a name under four letters (the game's own check), then for another
			// player's name (the server's).
			string name = (string)own.Hero["Name"];
			GWMenuSystem popups = GWMenuSuperSystem.Inst.PopupMenuSystem;
			foreach (string typed in new[] { "Ann", taken })
			{
				if (hero.SelectedElement is HeroMenuArmourDisplayItem)
					m_Host.Press("down", 1f);
				foreach (string line in new[] { "confirm", "confirm", "type " + new string('\b', name.Length) + typed, "confirm", "down", "confirm" })
					m_Host.Press(line, 1f);
				string message = typed == taken ? m_Host.ErrorShown() : ShownIn(popups);
				Assert.Contains(LocalizationMgr.GetText(typed == taken ? "[CHOSEN_NAME_IS_INVALID]" : "[MUST_BE_4_CHARACTERS_LONG]"), message);
			}
			Assert.Equal(name, (string)m_Host.Record().Hero["Name"]);
			m_Host.ToMap();
		}

		/// <summary>Waits for a message dialog in the menu system and closes it with its button; returns its message.</summary>
		private string ShownIn(GWMenuSystem menus)
		{
			m_Host.Until(() => menus.GetTopMenu() is MessageDialog && !menus.Transitioning);
			string message = ((MessageDialog)menus.GetTopMenu()).Message.text;
			m_Host.Press("confirm", 1f);
			m_Host.Until(() => menus.GetTopMenu() == null);
			return message;
		}

		[Fact]
		public void ANewHerosDataCarriesARandomNameOfEachGender_WhichNamesIt()
		{
			// A new start's sign-in (login_user with no credentials yet): its unnamed hero is offered a name of each gender
			// from the server's names, RandomName its own gender's (a new hero is male).
			JObject names = JObject.Parse(File.ReadAllText(Path.Combine(GameServer.GameServerHost.ContentFolder, "Names.json")));
			JObject signIn = (JObject)GuildTests.CallAs(m_Host, new GameServer.UserRecord(), new JObject { ["functionName"] = "login_user" })["result"];
			string Offered(string field) => (string)signIn["pUser"][field];
			Assert.Contains(Offered(nameof(GWUserData.RandomNameMale)), names["Male"].Values<string>());
			Assert.Contains(Offered(nameof(GWUserData.RandomNameFemale)), names["Female"].Values<string>());
			Assert.Equal(Offered(nameof(GWUserData.RandomNameMale)), Offered(nameof(GWUserData.RandomName)));

			// The name offered names the hero (name_hero, as the name dialog sends it).
			GameServer.UserRecord newcomer = signIn["pCredentials"].ToObject<GameServer.UserRecord>();
			Assert.Null(GuildTests.CallAs(m_Host, newcomer, new JObject { ["functionName"] = "name_hero", ["NameData"] = new JObject { ["Name"] = Offered(nameof(GWUserData.RandomName)) } })["error"]);
		}

		[Fact]
		public void ASecondHeroNamedAsAnotherIsNamedAndGoesOnToTheMap()
		{
			m_Host.ToMap();
			string name = (string)m_Host.Record().Hero["Name"];
			GameServer.UserRecord second = SecondPlayer(m_Host, name, "samename");
			Assert.NotEqual(m_Host.Record().Username, second.Username);
			Assert.Equal(name, (string)second.Hero["Name"]);
		}

		/// <summary>
		/// A second real player: the start program with a player folder of its own, against the same server,
		/// past the engagement menu to a hero named by the pad. Returns the player's record once the name is kept
		/// and its game is on the map.
		/// </summary>
		internal static GameServer.UserRecord SecondPlayer(JobsHost host, string name, string folder = "second")
		{
			string users = Path.Combine(host.Dir, "server", "users");
			ProcessStartInfo info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
			foreach (string arg in new[] { typeof(global::Start.Program).Assembly.Location, "--server", host.Server.Url, "--data", Path.Combine(host.Dir, folder), "--seconds", "1" })
				info.ArgumentList.Add(arg);
			using (Process second = Process.Start(info))
			{
				// Each screen gets its pad lines; a screen that stays put for a while gets them again, as a key
				// pressed while a menu still moved in is lost on a busy machine.
				string screen = string.Empty;
				Stopwatch still = Stopwatch.StartNew();
				bool typed = false;
				Action<bool> send = stalled =>
				{
					still.Restart();
					if (screen == "[screen] Primary: 0_EngagementMenu")
						second.StandardInput.WriteLine("wait 1\nconfirm");
					else if (screen.EndsWith("1_InitialCharacterCreationMenu", StringComparison.Ordinal) && (stalled || !typed))
						second.StandardInput.WriteLine("back\nwait 1\nx\nwait 2\nconfirm");
					else if (screen.EndsWith("Popup: 0_MessageDialogInput", StringComparison.Ordinal) && (typed = true))
						second.StandardInput.WriteLine("wait 1\nconfirm\nwait 1\ntype " + new string('\b', 20) + name + "\nwait 1\nconfirm\nwait 1\ndown\nwait 1\nconfirm");
				};
				second.OutputDataReceived += (sender, e) =>
				{
					if (e.Data != null && e.Data.StartsWith("[screen] ", StringComparison.Ordinal))
						lock (still)
						{
							screen = e.Data;
							send(false);
						}
				};
				second.BeginOutputReadLine();
				GameServer.UserRecord record = null;
				// The other start runs in real time: each frame here waits for it a little, so the few minutes it takes
				// fit in this game's time on a fast machine too.
				host.Until(() =>
				{
					System.Threading.Thread.Sleep(10);
					lock (still)
						if (still.Elapsed.TotalSeconds > 20)
							send(true);
					return UnityEngine.Time.frameCount % 20 == 0 && screen.Contains("WorldMap") && !screen.Contains("InitialCharacterCreationMenu") && (record = Directory.GetFiles(users, "*.json")
						.Select(f => Newtonsoft.Json.JsonConvert.DeserializeObject<GameServer.UserRecord>(File.ReadAllText(f))).FirstOrDefault(r => (string)r.Hero["Name"] == name && r.Username != host.Record().Username)) != null;
				}, 3000);
				second.StandardInput.WriteLine("quit");
				second.WaitForExit(30000);
				return record;
			}
		}

		[Fact]
		public void AnotherPlayersProfileIsHonouredAndTheirRecordCountsIt()
		{
			m_Host.ToMap();
			GameServer.UserRecord other = SecondPlayer(m_Host, "Berengar");
			int honours = (int)m_Host.Record().Hero["HonorToAward"];

			// The other player's honour profile (as chat, the guild roster and PvP open it): its first honour button,
			// selected first, honours the player.
			GWMenuSuperSystem.Inst.LaunchHonorHeroProfileMenu(other.Username);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is ProfileHonorMenu && !m_Host.Primary.Transitioning);
			ProfileHonorMenu profile = (ProfileHonorMenu)m_Host.Primary.GetTopMenu();
			m_Host.Until(() => profile.MenuTitle.text == "Berengar");
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => (int)m_Host.Record().Hero["HonorToAward"] == honours - 1);
			Assert.Equal((int)HonorType.Helpful, (int)m_Host.Record().Hero["RecentlyHonoredPlayers"][other.Username]);
			string otherFile = Path.Combine(m_Host.Dir, "server", "users", other.Username + ".json");
			Assert.Equal(new[] { 1, 0, 0, 0 }, Newtonsoft.Json.JsonConvert.DeserializeObject<GameServer.UserRecord>(File.ReadAllText(otherFile)).HonorsReceived);

			// Once honoured, the player is not honoured again.
			Assert.True(profile.HonorBtns.All(b => b.Disabled));
			m_Host.ToMap();
		}

		[Fact]
		public void AWeaponLevelIsBoughtWithIngotsAndOneTheRecordCannotPayForIsRefused()
		{
			m_Host.ToMap();
			Cheat("awardingots", 0, 25);
			int ingots = (int)m_Host.Record().Hero["Ingots"][0];
			Assert.InRange(ingots, 25, 29);
			// The troops menu's weapons tab, right from the team list to the weapon's card, its card and (rb) its
			// upgrade menu.
			m_Host.MapButton("TroopsButton");
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is TroopCollectionMenu);
			TroopCollectionMenu troops = (TroopCollectionMenu)m_Host.Primary.GetTopMenu();
			for (int i = 0; i < 12 && troops.UIMode != TroopCollectionMenu.UIModes.Weapons; i++)
				m_Host.Press("rb", 1f);
			for (int i = 0; i < 3 && (troops.TeamList.HasFocus || !(troops.SelectedElement is TroopCard)); i++)
				m_Host.Press("right", 1f);
			Assert.Equal(1000, ((TroopCard)troops.SelectedElement).WeaponIdOverride);
			m_Host.Press("confirm", 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is TroopInfoMenu && !m_Host.Primary.Transitioning);
			m_Host.Press("rb", 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is WeaponUpgradeMenu && !m_Host.Primary.Transitioning);

			// The first level (10 common ingots), confirmed in its dialog.
			m_Host.Press("confirm", 1f);
			m_Host.Press("right", 0.5f);
			m_Host.Press("confirm", 2f);
			JObject hero = m_Host.Record().Hero;
			Assert.Equal(ingots - 10, (int)hero["Ingots"][0]);
			Assert.Equal(1, (int)hero["ProgressWeapons"]["1000"]["Level"]);

			// The second level costs 20 more: more than the record holds, so the server refuses it, and nothing is
			// taken.
			Assert.Equal("<recoverable_error>[NOT_ENOUGH_INGOTS]", (string)Call(new JObject { ["functionName"] = "upgrade_weapon", ["WeaponId"] = 1000, ["IngotCost"] = 20, ["TargetLevel"] = 2 })["error"]);
			hero = m_Host.Record().Hero;
			Assert.Equal(ingots - 10, (int)hero["Ingots"][0]);
			Assert.Equal(1, (int)hero["ProgressWeapons"]["1000"]["Level"]);
			m_Host.ToMap();
		}
	}
}
