using Xunit;

namespace Tests.Jobs
{
	/// <summary>The faction popup shows the faction's renown as it is now when it is back on top.</summary>
	[Collection(JobsCollection.Name)]
	public class FactionPopupRenownTests
	{
		private const int Faction = 3100;

		private readonly JobsHost m_Host;

		public FactionPopupRenownTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>The faction's highest delve level (the debug menu's cheat), and with it the delve level task's renown.</summary>
		internal void Cheat(int delveLevel)
		{
			GWSubmitCheatLoader.DoRequest("sethighestdelvelevel", Faction, delveLevel);
			m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading);
		}

		/// <summary>
		/// The popup open, the faction's renown raised (the debug menu's highest delve level), and the faction's info
		/// opened over the popup and closed: the popup's renown label shows the new renown.
		/// </summary>
		[Fact]
		public void TheFactionsRenownRaised_ShowsOnThePopupWhenItIsBackOnTop()
		{
			DelveTests delve = new DelveTests(m_Host);
			GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = true;
			int level = -1;
			try
			{
				delve.GoldForTheFaction();
				FactionPopupMenu popup = delve.OpenFaction();
				GWUserData user = GWGameState.Inst.UserData;
				level = user.GetKingdomProgressData(Faction).CurrentDelveLevel;
				int renown = user.GetKingdomRenown(Faction);
				Cheat(level + 1);
				Assert.True(user.GetKingdomRenown(Faction) > renown);

				new PadMenuTests(m_Host).Press("down", "down", "down", "confirm");
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is FactionInfoMenu && !m_Host.Primary.Transitioning);
				m_Host.Press("back", 1f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is FactionPopupMenu && !m_Host.Primary.Transitioning);
				Assert.Equal(HelperFunctions.LocalizeInt((int)m_Host.Record().Hero["Progress"][Faction.ToString()]["Renown"]), popup.FactionRenownLabel.text);
			}
			finally
			{
				if (level >= 0)
					Cheat(level);
				if (WorldMapManager.Inst.ActiveMap != WorldMapManager.MapType.Main)
					delve.ChangeMap(WorldMapManager.MapType.Main);
				m_Host.ToMap();
				GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = false;
			}
		}
	}
}
