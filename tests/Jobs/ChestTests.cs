using System.Linq;
using GameServer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	internal static class MapButtons
	{
		/// <summary>On the map in its buttons mode: the pad walks to the start of the buttons' row, then right to the named button, and presses it.</summary>
		public static void MapButton(this JobsHost host, string name)
		{
			WorldMap map = (WorldMap)host.Primary.GetTopMenu();
			for (int i = 0; i < 20 && map.SelectedElement.LinkLeft != null; i++)
				host.Press("left", 1f);
			for (int i = 0; i < 20 && map.SelectedElement.name != name; i++)
				host.Press("right", 1f);
			Assert.Equal(name, map.SelectedElement.name);
			host.Press("confirm", 2f);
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
	}
}
