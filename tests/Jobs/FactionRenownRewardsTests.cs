using Xunit;

namespace Tests.Jobs
{
	/// <summary>A faction's renown of 100 walks the total renown rewards past their first pass: the faction's info, its total rewards and the map open.</summary>
	[Collection(JobsCollection.Name)]
	public class FactionRenownRewardsTests
	{
		private const int Faction = 3100;

		private readonly JobsHost m_Host;

		public FactionRenownRewardsTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>
		/// The faction's renown raised to 100 (the debug menu's highest delve level 10): the faction's info opens and shows
		/// the total renown and a gold income bonus, its total renown rewards list opens on its scroll bar, and back from the popup the map
		/// opens. A hang here blocks the game's thread: run under dotnet test's --blame-hang-timeout.
		/// </summary>
		[Fact]
		public void AFactionsRenownOf100_TheFactionsInfoItsTotalRewardsAndTheMapOpen()
		{
			DelveTests delve = new DelveTests(m_Host);
			FactionPopupRenownTests renown = new FactionPopupRenownTests(m_Host);
			GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = true;
			int level = -1;
			try
			{
				delve.GoldForTheFaction();
				delve.OpenFaction();
				GWUserData user = GWGameState.Inst.UserData;
				level = user.GetKingdomProgressData(Faction).CurrentDelveLevel;
				renown.Cheat(10);
				Assert.True((int)m_Host.Record().Hero["Progress"][Faction.ToString()]["Renown"] >= 100);

				new PadMenuTests(m_Host).Press("down", "down", "down", "confirm");
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is FactionInfoMenu && !m_Host.Primary.Transitioning);
				FactionInfoMenu info = (FactionInfoMenu)m_Host.Primary.GetTopMenu();
				Assert.Equal(HelperFunctions.LocalizeInt(user.TotalFactionRenown), info.TotalFactionRenownValue.text);
				Assert.NotEqual(RewardTypeHelperFunctions.GetTextFromType(RewardType.Income, 0, 0, true), info.CurrentGoldIncomeLabel.text);
				m_Host.Press("confirm", 1f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is TotalFactionRenownRewardsMenu && !m_Host.Primary.Transitioning);
				Assert.Equal(HelperFunctions.LocalizeInt(user.TotalFactionRenown), ((TotalFactionRenownRewardsMenu)m_Host.Primary.GetTopMenu()).UserFactionRenown.text);
				Assert.True(((TotalFactionRenownRewardsMenu)m_Host.Primary.GetTopMenu()).RewardList.ScrollBarValue >= 0f, "The rewards list has no scroll bar");
				m_Host.ToMap();
			}
			finally
			{
				if (level >= 0)
					renown.Cheat(level);
				if (WorldMapManager.Inst.ActiveMap != WorldMapManager.MapType.Main)
					delve.ChangeMap(WorldMapManager.MapType.Main);
				m_Host.ToMap();
				GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = false;
			}
		}

		/// <summary>
		/// The total renown rewards walked up to their cap (MaxTotalFactionRenown, which pays MaxTotalFactionRenownReward)
		/// leave the economy's loop as it was: a renown of 100 then gets the rewards it got before. A copy of the game's
		/// economy is walked, so the booted game's stays as it is.
		/// </summary>
		[Fact]
		public void TotalRenownRewardsWalkedToTheCap_LeaveALowerRenownsRewards()
		{
			GWEconomyModel economy = GWGameState.Inst.EconomyModel;
			GWEconomyModel copy = new GWEconomyModel
			{
				MaxTotalFactionRenown = economy.MaxTotalFactionRenown,
				MaxTotalFactionRenownReward = economy.MaxTotalFactionRenownReward,
				TotalFactionRenownRewardsLoop = System.Array.ConvertAll(economy.TotalFactionRenownRewardsLoop, pair => new GWEconomyModel.RewardAmountPair(pair)),
			};
			string Rewards(int renown) => string.Join(", ", System.Array.ConvertAll(copy.GetTotalRenownRewardsForRenown(renown, string.Empty), reward => reward.Type + " " + reward.Amount));
			string before = Rewards(100);
			copy.GetTotalRenownRewardsForRenown(copy.MaxTotalFactionRenown, string.Empty);
			Assert.Equal(before, Rewards(100));
		}
	}
}
