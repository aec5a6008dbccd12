using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>
	/// The soulforge from the map's minigames: its recipes (soulforge_get_info) and one forged by the pad
	/// (soulforge_forge) for its sources in the record.
	/// </summary>
	[Collection(JobsCollection.Name)]
	public class SoulforgeTests
	{
		private readonly JobsHost m_Host;

		public SoulforgeTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>The minigames button, the soulforge's button (under the big button), once its recipes came.</summary>
		private SoulforgeMenu OpenSoulforge()
		{
			m_Host.ToMap();
			m_Host.MapButton("MinigameButton");
			GWMenu minigames = Assert.IsType<MinigameChoiceMenu>(m_Host.Primary.GetTopMenu());
			m_Host.Press("down", 0.5f);
			Assert.Equal(LocalizationMgr.GetText("[MINIGAME_SOULFORGE]"), minigames.SelectedElement.GetComponentInParent<BaseChoiceButton>().Heading.text);
			m_Host.Press("confirm", 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is SoulforgeMenu menu && menu.CurrentSoulforgeData != null && !m_Host.Primary.Transitioning && GWMenuSuperSystem.Inst.LoadingMenuSystem.GetTopMenu() == null);
			GWGameState.UnlockAllGameModes = false;
			return (SoulforgeMenu)m_Host.Primary.GetTopMenu();
		}

		[Fact]
		public void ARecipeIsForgedForItsSourcesAndMoreIsRefused()
		{
			// The soulforge opens after its quest line, or with the debug menu's unlock of all modes.
			GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = true;
			try
			{
				SoulforgeMenu soulforge = OpenSoulforge();
				for (int i = 0; i < 3; i++)
					m_Host.Press("rb", 0.5f);
				Assert.Equal(SoulforgeMenu.TabType.Troops, soulforge.ActiveTab);

				// The goblin's recipe (20 souls and 100 gold) shows how many times the record pays for it.
				JObject before = m_Host.Record().Hero;
				int souls = (int)before["Souls"], gold = (int)before["Gold"], goblins = (int?)before["Troops"]["6004"]?["Amount"] ?? 0;
				SoulforgeRecipeEntry entry = soulforge.SelectedElement.GetComponentInParent<SoulforgeRecipeEntry>();
				Assert.Equal(1, entry.Recipe.RecipeId);
				Assert.Equal(Math.Min(souls / 20, gold / 100), entry.Recipe.ForgeLimit);
				Assert.True(entry.Recipe.ForgeLimit > 0, "The hero can't pay for a goblin: " + souls + " souls, " + gold + " gold.");

				// confirm on the recipe asks, right to yes, confirm forges one.
				foreach (string line in new[] { "confirm", "right", "confirm" })
					m_Host.Press(line, 0.5f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is UnlockCardMenu);
				JObject after = m_Host.Record().Hero;
				Assert.Equal(souls - 20, (int)after["Souls"]);
				Assert.Equal(gold - 100, (int)after["Gold"]);
				Assert.Equal(goblins + 1, (int)after["Troops"]["6004"]["Amount"]);
				// confirm closes the troop's card (once it has come in).
				m_Host.Until(() =>
				{
					if (m_Host.Primary.GetTopMenu() is UnlockCardMenu && !m_Host.Primary.Transitioning && UnityEngine.Time.frameCount % 20 == 0)
						m_Host.Press("confirm", 0f);
					return m_Host.Primary.GetTopMenu() == soulforge && !m_Host.Primary.Transitioning;
				});
				SoulforgeRecipe goblin = soulforge.CurrentSoulforgeData.pRecipeArray.Single(r => r.RecipeId == 1);
				Assert.Equal(Math.Min((souls - 20) / 20, (gold - 100) / 100), goblin.ForgeLimit);

				// One more than the record pays for is refused, and nothing is taken.
				GWSoulforgeForgeLoader forge = GWSoulforgeForgeLoader.Inst;
				forge.SoulforgeToken = soulforge.CurrentSoulforgeData.sSoulforgeToken;
				forge.Quantity = goblin.ForgeLimit + 1;
				forge.Load();
				Assert.Contains(LocalizationMgr.GetText("[SOULFORGE_NOT_ENOUGH_RESOURCES]"), m_Host.ErrorShown());
				Assert.Equal(after.ToString(), m_Host.Record().Hero.ToString());
				m_Host.ToMap();
			}
			finally
			{
				GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = false;
			}
		}

		[Fact]
		public void ItsTabsGoRoundToTheLastAndBackToItsLevel()
		{
			// The soulforge opens after its quest line, or with the debug menu's unlock of all modes.
			GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = true;
			try
			{
				SoulforgeMenu soulforge = OpenSoulforge();
				for (int i = 0; i < 5; i++)
					m_Host.Press("rb", 0.5f);
				Assert.Equal(SoulforgeMenu.TabType.Other, soulforge.ActiveTab);
				for (int i = 0; i < 5; i++)
					m_Host.Press("lb", 0.5f);
				Assert.Equal(SoulforgeMenu.TabType.Level, soulforge.ActiveTab);
				Assert.Single(soulforge.TabButtons, tab => tab.ActivatedPanel.gameObject.activeSelf);
				m_Host.ToMap();
			}
			finally
			{
				GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = false;
			}
		}
	}
}
