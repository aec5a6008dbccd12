using System.Linq;
using System.Reflection;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>The guild wars menu's weekly rewards, for the hero's guild.</summary>
	[Collection(JobsCollection.Name)]
	public class GuildWarsRewardsTests
	{
		private readonly JobsHost m_Host;

		public GuildWarsRewardsTests(JobsHost host)
		{
			m_Host = host;
		}

		[Fact]
		public void TheRankingTabsWestButtonListsTheRankBandsRewards()
		{
			m_Host.ToMap();
			// Alone, the hero founds a guild first, as the create guild menu does, and disbands it at the end; whether the
			// register menu (shown once a start) was shown is left as it was, as GuildTests and GuildAtWarTests expect.
			bool founded = !GWGameState.Inst.UserData.IsInGuild;
			if (founded)
			{
				GWCreateGuildLoader.DoRequest("War Chest");
				m_Host.Until(() => GWGameState.Inst.UserData.IsInGuild);
			}
			FieldInfo registerShown = typeof(GuildWarsMenu).GetField("ShownRegisterPopup", BindingFlags.NonPublic | BindingFlags.Static);
			object wasShown = registerShown.GetValue(null);

			try
			{
				// The guild's hub, its guild wars button (below the admin button), and under the register menu (back closes
				// it, where it is shown) the ranking tab (rb five times).
				m_Host.MapButton("GuildButton");
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is GuildPopup && !m_Host.Primary.Transitioning);
				foreach (string line in new[] { "down", "down", "confirm" })
					m_Host.Press(line, 2f);
				m_Host.Until(() => m_Host.Primary.MenuStack.Exists(m => m is GuildWarsMenu) && !m_Host.Primary.Transitioning);
				// The menu's OnEnter marks the register menu shown and pushes it, which comes on top a frame after its own push.
				if (!(bool)wasShown && (bool)registerShown.GetValue(null))
				{
					m_Host.Until(() => m_Host.Primary.GetTopMenu() is GuildWarsRegisterMenu && !m_Host.Primary.Transitioning);
					m_Host.Press("back", 2f);
				}
				GuildWarsMenu menu = Assert.IsType<GuildWarsMenu>(m_Host.Primary.GetTopMenu());
				foreach (string line in new[] { "rb", "rb", "rb", "rb", "rb" })
					m_Host.Press(line, 1f);
				Assert.Equal(GuildWarsMenu.TabTypes.Ranking, menu.ActiveTab);

				// x opens the rewards of the economy's rank bands, the first rank's first, each with its gold, gems and
				// cards of the week's reward troop, one of the world's troops.
				m_Host.Press("x", 2f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is RewardBannersMenu && !m_Host.Primary.Transitioning);
				RewardBannersMenu rewards = (RewardBannersMenu)m_Host.Primary.GetTopMenu();
				string Band(int i) => string.Join(" ", new[] { ((RewardsBanner)rewards.BannersList.GetEntry(i)).Title.text }
					.Concat(((RewardsBanner)rewards.BannersList.GetEntry(i)).RewardIcons.Select(r => r.rewardLabel.text)));
				Assert.Equal(new[] { "Rank 1 x3 x5,000 x50", "Rank 2+ x2 x2,500 x25", "Rank 11+ x1 x1,000 x10" }, new[] { Band(0), Band(1), Band(2) });
				Assert.Contains(GWGameState.Inst.GuildWarsData.GuildWarsTroopIdReward, GWGameState.Inst.WorldData.Troops.Select(t => t.Id));
				m_Host.Press("back", 1f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() == menu && !m_Host.Primary.Transitioning);
			}
			finally
			{
				m_Host.ToMap();
				registerShown.SetValue(null, wasShown);
				if (founded)
				{
					GWDisbandGuildLoader.DoRequest();
					m_Host.Until(() => !GWGameState.Inst.UserData.IsInGuild);
				}
			}
		}
	}
}
