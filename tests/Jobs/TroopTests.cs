using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>
	/// The troop collection from the map's troops button: a troop's card, its upgrade menu and a level
	/// bought with souls; the team edited in the collection and kept by save_hero.
	/// </summary>
	[Collection(JobsCollection.Name)]
	public class TroopTests
	{
		private const string Archer = "6001";
		private readonly JobsHost m_Host;

		public TroopTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>The troops button, in the map's row: the pad walks to it.</summary>
		private void OpenCollection()
		{
			m_Host.ToMap();
			m_Host.MapButton("TroopsButton");
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is TroopCollectionMenu);
			Assert.IsType<TroopCollectionMenu>(m_Host.Primary.GetTopMenu());
		}

		private static int Souls(JObject hero)
		{
			return (int)hero["Souls"];
		}

		[Fact]
		public void ATroopIsLevelledUpWithSouls()
		{
			JObject before = m_Host.Record().Hero;
			OpenCollection();
			// The team list has the pad first; right goes to the cards, the first of which (A to Z) is the Archer.
			m_Host.Press("right", 1f);
			m_Host.Press("confirm", 2f);
			Assert.IsType<TroopInfoMenu>(m_Host.Primary.GetTopMenu());
			m_Host.Press("y", 2f);
			Assert.IsType<UpgradeMenu>(m_Host.Primary.GetTopMenu());
			m_Host.Press("confirm", 2f);
			Assert.IsType<UpgradeMenuLevelUp>(m_Host.Primary.GetTopMenu());
			m_Host.Press("confirm", 3f);
			Assert.IsType<LevelUpMenu>(m_Host.Primary.GetTopMenu());

			JObject after = m_Host.Record().Hero;
			int level = (int)before["Troops"][Archer]["Level"];
			Assert.Equal(level + 1, (int)after["Troops"][Archer]["Level"]);
			// A common troop's next level costs the economy's soul cost from its level.
			Assert.Equal(Souls(before) - GWGameState.Inst.EconomyModel.TroopLevelCost_Souls[level], Souls(after));
			Assert.Equal(level + 1, GWGameState.Inst.UserData.GetTroopProgress(int.Parse(Archer)).Level);
		}

		[Fact]
		public void LevelsTheRecordCannotPayForAreRefused()
		{
			OpenCollection();
			JObject before = m_Host.Record().Hero;
			// The game asks for the levels to the troop's last at the cost it reckons, here none.
			GWTrainTroopLoader.DoRequest(int.Parse(Archer), GWGameState.Inst.EconomyModel.TroopMaxLevelPerRarity[0], 0, OrbType.None);
			m_Host.Until(() => GWMenuSuperSystem.Inst.ErrorMenuSystem.GetTopMenu() != null, 10f);

			JObject after = m_Host.Record().Hero;
			Assert.Equal(before["Troops"][Archer].ToString(), after["Troops"][Archer].ToString());
			Assert.Equal(Souls(before), Souls(after));
			m_Host.Press("confirm", 1f);
		}

		[Fact]
		public void TheTriggerPagesOnPastLettersWithoutCards()
		{
			OpenCollection();
			TroopCollectionMenu collection = (TroopCollectionMenu)m_Host.Primary.GetTopMenu();
			// Name (A-Z): right goes to the Archer; the trigger pages to the next initial a card has (Fire Mage), and on.
			m_Host.Press("right", 1f);
			m_Host.Press("rt", 1f);
			Assert.Equal(6003, ((TroopCard)collection.SelectedElement).TroopId);
			m_Host.Press("rt", 1f);
			Assert.NotEqual(6003, ((TroopCard)collection.SelectedElement).TroopId);
		}

		[Fact]
		public void ATeamEditedInTheCollectionIsKept()
		{
			OpenCollection();
			int?[] team = (int?[])GWGameState.Inst.UserData.Teams[0].Troops.Clone();
			// The first team, its second troop, swapped with the first.
			TroopCollectionMenu collection = (TroopCollectionMenu)m_Host.Primary.GetTopMenu();
			foreach (string line in new[] { "confirm", "down", "x", "confirm" })
			{
				m_Host.Press(line, 1f);
				// The team list takes no input while its troops come in, their art from the asset server.
				m_Host.Until(() => !collection.TeamList.ChangingUIMode);
			}
			m_Host.Press("back", 2f);

			int?[] kept = ((JArray)m_Host.Record().Hero["Teams"][0]["Troops"]).ToObject<int?[]>();
			Assert.Equal(new[] { team[1], team[0], team[2], team[3] }, kept);
		}

		[Fact]
		public void ACardShownAgainWithItsTroopLoadsTheNextTroopsImage()
		{
			OpenCollection();
			TroopCollectionMenu menu = (TroopCollectionMenu)m_Host.Primary.GetTopMenu();
			TroopCard card = TroopCardMgr.InitTroopCard(menu.TroopsGroup, TroopCard.CardStyles.LargeTroop);
			card.Init(menu, int.Parse(Archer), TroopCard.CardStyles.LargeTroop);
			float end = UnityEngine.Time.realtimeSinceStartup + 2f;
			m_Host.Until(() => UnityEngine.Time.realtimeSinceStartup >= end);
			card.Init(menu, int.Parse(Archer), TroopCard.CardStyles.LargeTroop);
			card.Init(menu, 6000, TroopCard.CardStyles.LargeTroop);
			// The Stone Guard's image load has started (it clears the flag as it starts).
			Assert.False(card.TroopImageDirty);
			TroopCardMgr.ReturnTroopCard(card);
			m_Host.ToMap();
		}
	}
}
