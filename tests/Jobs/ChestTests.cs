using System.Linq;
using GameServer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	internal static class MapButtons
	{
		/// <summary>On the map in its buttons mode: the pad walks to the start of the buttons' row, then right to the named button, and presses it (or the given button there).</summary>
		public static void MapButton(this JobsHost host, string name, string press = "confirm")
		{
			WorldMap map = (WorldMap)host.Primary.GetTopMenu();
			for (int i = 0; i < 20 && map.SelectedElement.LinkLeft != null; i++)
				host.Press("left", 1f);
			for (int i = 0; i < 20 && map.SelectedElement.name != name; i++)
				host.Press("right", 1f);
			Assert.Equal(name, map.SelectedElement.name);
			host.Press(press, 2f);
		}

		/// <summary>Waits for the game's error dialog and closes it with its button; returns its message.</summary>
		public static string ErrorShown(this JobsHost host)
		{
			GWMenuSystem errors = GWMenuSuperSystem.Inst.ErrorMenuSystem;
			host.Until(() => errors.GetTopMenu() is MessageDialog);
			string message = ((MessageDialog)errors.GetTopMenu()).Message.text;
			for (int i = 0; i < 10 && errors.GetTopMenu() != null; i++)
				host.Press("confirm", 1f);
			Assert.Null(errors.GetTopMenu());
			return message;
		}
	}

	[Collection(JobsCollection.Name)]
	public class ChestTests
	{
		private readonly JobsHost m_Host;

		public ChestTests(JobsHost host)
		{
			m_Host = host;
		}

		private static int TroopCount(UserRecord record)
		{
			return ((JObject)record.Hero["Troops"]).Properties().Sum(p => (int)p.Value["Amount"]);
		}

		[Fact]
		public void AGoldChestOpenedFromTheMapGivesOneOfItsTroops()
		{
			m_Host.ToMap();
			m_Host.MapButton("ChestButton");
			// The keys menu: the gem chest, the glory chest below it, the gold chest to its right.
			foreach (string line in new[] { "down", "right", "confirm" })
				m_Host.Press(line, 1f);
			ChestsMenu chests = Assert.IsType<ChestsMenu>(m_Host.Primary.GetTopMenu());
			Assert.Equal(RewardKeyType.GoldKeys, chests.KeyType);
			UserRecord before = m_Host.Record();
			int keys = (int)before.Hero["KeyTypes"][0], gold = (int)before.Hero["Gold"];

			// One chest opened, its reveal skipped: the troop is listed.
			m_Host.Press("confirm", 2f);
			m_Host.Press("back", 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is UnlocksListMenu);
			UserRecord after = m_Host.Record();
			Assert.Equal(TroopCount(before) + 1, TroopCount(after));
			// A key pays when there is one, else the chest's gold.
			Assert.Equal(keys > 0 ? keys - 1 : 0, (int)after.Hero["KeyTypes"][0]);
			Assert.Equal(keys > 0 ? gold : gold - 100, (int)after.Hero["Gold"]);
			int[] goldChest = { 6000, 6001, 6002, 6003, 6004, 6005, 6006, 6007 };
			Assert.Contains(((JObject)after.Hero["Troops"]).Properties().First(p => (int)p.Value["Amount"] > ((int?)before.Hero["Troops"][p.Name]?["Amount"] ?? 0)).Value["TroopId"].Value<int>(), goldChest);
		}

		[Fact]
		public void ChestsThatNeitherKeysNorTheChestsCurrencyPayForAreRefused()
		{
			m_Host.ToMap();
			UserRecord before = m_Host.Record();
			// Fifty gem chests: the hero has no gem keys and far fewer gems than they cost.
			GWOpenKeysLoader.DoRequest((int)RewardKeyType.GemKeys, 50);
			Assert.Contains("Not enough keys or Gems", m_Host.ErrorShown());
			UserRecord after = m_Host.Record();
			Assert.Equal((int)before.Hero["Gems"], (int)after.Hero["Gems"]);
			Assert.Equal(TroopCount(before), TroopCount(after));
		}

		[Fact]
		public void GloryChestsArePaidWithTheWeeksGlory_AndGuildChestsWithSeals()
		{
			m_Host.ToMap();
			GoWApplication.CHEATS = true;
			try
			{
				// The week's glory for ten glory chests (20 each), and the seals for one guild chest (100).
				GWSubmitCheatLoader.DoRequest("setglory_200", 0, 0);
				GWSubmitCheatLoader.DoRequest("seals_100", 0, 0);
				m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading && (int?)m_Host.Record().Hero["Seals"] == 100);
			}
			finally
			{
				GoWApplication.CHEATS = false;
			}
			UserRecord before = m_Host.Record();

			// Ten glory chests from the keys menu's glory chest, confirmed in the dialog (its right button), their
			// reveal skipped.
			m_Host.MapButton("ChestButton");
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is KeysMenu && !m_Host.Primary.Transitioning);
			m_Host.Press("down", 1f);
			m_Host.Press("confirm", 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is ChestsMenu && !m_Host.Primary.Transitioning);
			Assert.Equal(RewardKeyType.GloryKeys, ((ChestsMenu)m_Host.Primary.GetTopMenu()).KeyType);
			foreach (string line in new[] { "right", "confirm", "right", "confirm" })
				m_Host.Press(line, 1f);
			m_Host.Press("back", 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is UnlocksListMenu);
			Assert.Equal(0, (int)m_Host.Record().Hero["WeeklyTokens"]["Amount"]);

			// A guild chest, for its seals, once the guild keys the guild shop gave are spent.
			int guildKeys = (int)before.Hero["KeyTypes"][(int)RewardKeyType.GuildKeys];
			if (guildKeys > 0)
			{
				GWOpenKeysLoader.DoRequest((int)RewardKeyType.GuildKeys, guildKeys);
				m_Host.Until(() => !GWOpenKeysLoader.Inst.Loading && (int)m_Host.Record().Hero["KeyTypes"][(int)RewardKeyType.GuildKeys] == 0);
			}
			GWOpenKeysLoader.DoRequest((int)RewardKeyType.GuildKeys, 1);
			m_Host.Until(() => !GWOpenKeysLoader.Inst.Loading && (int)m_Host.Record().Hero["Seals"] == 0);
			Assert.Equal(TroopCount(before) + 11 + guildKeys, TroopCount(m_Host.Record()));
			m_Host.ToMap();
		}

		[Fact]
		public void AFactionsChaosPortalOpenedWithShardsGivesATroopAndAChaosOrbRevealed()
		{
			GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = true;
			DelveTests delves = new DelveTests(m_Host);
			try
			{
				// Shards for one portal (the debug menu's field), then the faction's portal button, below its delve.
				int shards = (int?)m_Host.Record().Hero["ChaosShards"] ?? 0;
				GWSubmitCheatLoader.DoRequest("chaosshards_" + (shards + 10), 0, 0);
				m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading && (int?)m_Host.Record().Hero["ChaosShards"] == shards + 10);
				FactionPopupMenu popup = delves.OpenFaction();
				m_Host.Press("down", 0.5f);
				Assert.Same(popup.PortalsBtn.ButtonComponent, popup.SelectedElement);
				m_Host.Press("confirm", 1f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is ChaosPortalMenu && !m_Host.Primary.Transitioning);
				ChaosPortalMenu portal = (ChaosPortalMenu)m_Host.Primary.GetTopMenu();
				Assert.Equal(RewardKeyType.ChaosKeys, portal.KeyType);
				UserRecord before = m_Host.Record();

				// One portal opened, its reveal skipped, its cards closed: the chaos orb's contents are revealed.
				m_Host.Press("confirm", 2f);
				m_Host.Until(() =>
				{
					GWMenu top = m_Host.Primary.GetTopMenu();
					// The portal's chest reveal is skipped (back), the cards are closed (confirm).
					if (!m_Host.Primary.Transitioning && UnityEngine.Time.frameCount % 30 == 0 && (top is UnlockCardMenu || portal.OpeningChests && top == portal))
						m_Host.Press(top is UnlockCardMenu ? "confirm" : "back", 0f);
					return top is RevealChaosOrbContentsMenu;
				}, 30);
				// The orb inside shown (confirm plays the reveal, confirm again closes it), back on the portal.
				RevealChaosOrbContentsMenu reveal = (RevealChaosOrbContentsMenu)m_Host.Primary.GetTopMenu();
				UserRecord after = m_Host.Record();
				int orb = ((JObject)after.Hero["Orbs"]).Properties().Select(p => int.Parse(p.Name)).Single(o => (int)after.Hero["Orbs"][o.ToString()] > ((int?)before.Hero["Orbs"]?[o.ToString()] ?? 0));
				m_Host.Until(() =>
				{
					if (!m_Host.Primary.Transitioning && UnityEngine.Time.frameCount % 30 == 0 && m_Host.Primary.GetTopMenu() == reveal)
						m_Host.Press("confirm", 0f);
					return reveal.RevealOrbEffects[0].RevealedOrbName.text.Length > 0 && m_Host.Primary.GetTopMenu() is ChaosPortalMenu && !m_Host.Primary.Transitioning;
				}, 30);
				Assert.Equal(((OrbType)orb).GetLocalizedName(), reveal.RevealOrbEffects[0].RevealedOrbName.text);
				// The record: the shards of one portal spent, one troop of the portal's and the orb inside gained.
				Assert.Equal(shards, (int)after.Hero["ChaosShards"]);
				Assert.Equal(TroopCount(before) + 1, TroopCount(after));
				Assert.Equal(((int?)before.Hero["Orbs"]?[orb.ToString()] ?? 0) + 1, (int)after.Hero["Orbs"][orb.ToString()]);
				Assert.Contains(orb, new[] { 0, 2, 4, 6 });
			}
			finally
			{
				if (WorldMapManager.Inst.ActiveMap != WorldMapManager.MapType.Main)
					delves.ChangeMap(WorldMapManager.MapType.Main);
				m_Host.ToMap();
				GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = false;
			}
		}

		[Fact]
		public void TenChaosPortalsOpenedAtOnceRevealEveryOrbOfAPageBeforeItAsksToContinue()
		{
			GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = true;
			DelveTests delves = new DelveTests(m_Host);
			try
			{
				// Shards for ten portals, the faction's portal button, and its second button (ten portals).
				int shards = (int?)m_Host.Record().Hero["ChaosShards"] ?? 0;
				GWSubmitCheatLoader.DoRequest("chaosshards_" + (shards + 100), 0, 0);
				m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading && (int?)m_Host.Record().Hero["ChaosShards"] == shards + 100);
				delves.OpenFaction();
				m_Host.Press("down", 0.5f);
				m_Host.Press("confirm", 1f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is ChaosPortalMenu && !m_Host.Primary.Transitioning);
				ChaosPortalMenu portal = (ChaosPortalMenu)m_Host.Primary.GetTopMenu();
				m_Host.Press("down", 0.5f);
				m_Host.Press("confirm", 1f);
				// Ten are asked about first; its second button (to the right) confirms.
				m_Host.Until(() => MessageDialog.ShowingDialog);
				m_Host.Press("right", 0.5f);
				m_Host.Press("confirm", 2f);
				m_Host.Until(() =>
				{
					GWMenu top = m_Host.Primary.GetTopMenu();
					if (!m_Host.Primary.Transitioning && UnityEngine.Time.frameCount % 30 == 0 && (top is UnlockCardMenu || top is UnlocksListMenu || portal.OpeningChests && top == portal))
						m_Host.Press(top == portal ? "back" : "confirm", 0f);
					return top is RevealChaosOrbContentsMenu;
				}, 60);
				Assert.Equal(shards, (int)m_Host.Record().Hero["ChaosShards"]);

				// Ten orbs, four a page: after the tap that reveals a page, its orbs are revealed one after another, and only
				// then does it ask to continue.
				RevealChaosOrbContentsMenu reveal = (RevealChaosOrbContentsMenu)m_Host.Primary.GetTopMenu();
				string revealPrompt = reveal.ContinueLabel.text;
				int pages = 0, tapFrame = -1;
				bool wasAsked = false;
				m_Host.Until(() =>
				{
					bool asked = m_Host.Primary.GetTopMenu() == reveal && reveal.ContinueLabel.text != revealPrompt;
					if (asked && !wasAsked)
					{
						pages++;
						int shown = reveal.RevealOrbEffects.Count(o => o.gameObject.activeSelf);
						float waited = (UnityEngine.Time.frameCount - tapFrame) * JobsHost.Frame;
						Assert.True(waited >= (shown - 1) * reveal.TimeBetweenOrbReveals, "Page " + pages + " asks to continue " + waited + " s after its tap, before its " + shown + " orbs are revealed");
					}
					if (wasAsked && !asked)
						tapFrame = -1;
					wasAsked = asked;
					if (!m_Host.Primary.Transitioning && UnityEngine.Time.frameCount % 30 == 0 && m_Host.Primary.GetTopMenu() == reveal)
					{
						if (!asked && tapFrame < 0)
							tapFrame = UnityEngine.Time.frameCount;
						m_Host.Press("confirm", 0f);
					}
					return m_Host.Primary.GetTopMenu() is ChaosPortalMenu && !m_Host.Primary.Transitioning;
				}, 120);
				Assert.Equal(3, pages);
			}
			finally
			{
				if (WorldMapManager.Inst.ActiveMap != WorldMapManager.MapType.Main)
					delves.ChangeMap(WorldMapManager.MapType.Main);
				m_Host.ToMap();
				GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = false;
			}
		}

		[Fact]
		public void AnUnlocksListClosedWhileItsEntriesAreBuiltTakesItsLoadingScreenDown()
		{
			m_Host.ToMap();
			// A chest's troops listed, the list closed by the game before its build is done.
			GWMenuSuperSystem.Inst.LaunchUnlocksListMenu(new[] { 6000, 6001, 6002 }.Select(id => new SimpleReward { Type = "troop", Data = id, Amount = 1 }).ToArray());
			Assert.True(GWMenuSuperSystem.Inst.IsShowingLoadingScreen());
			m_Host.Primary.PopActiveMenu();
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is WorldMap && !m_Host.Primary.Transitioning);
			Assert.False(GWMenuSuperSystem.Inst.IsShowingLoadingScreen());
		}
	}
}
