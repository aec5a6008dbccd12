using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>
	/// Team slots from levels: the level-up that reaches a slot's level (submit_levelup) adds the hero's next
	/// team, shown as its unlock; the troops menu's team list shows it above the next slot's locked entry, and
	/// save_hero keeps it.
	/// </summary>
	[Collection(JobsCollection.Name)]
	public class TeamSlotTests
	{
		private readonly JobsHost m_Host;

		public TeamSlotTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>A cheat of the debug menu's, sent with the game's own loader.</summary>
		private void Cheat(string name, int value0)
		{
			GWSubmitCheatLoader.DoRequest(name, value0, 0);
			m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading);
		}

		/// <summary>From the map's buttons, a vault battle (for a vault key the debug menu adds), won up to its results.</summary>
		internal static void WinVaultBattle(JobsHost host)
		{
			GWSubmitCheatLoader.DoRequest("VaultKeys_" + (GWGameState.Inst.UserData.VaultKeys + 1), 0, 0);
			host.Until(() => !GWSubmitCheatLoader.Inst.Loading);
			host.MapButton("MinigameButton");
			foreach (string line in new[] { "right", "right", "confirm" })
				host.Press(line, 1f);
			host.Until(() => host.Primary.GetTopMenu() is PuzzleIntroMenu && !host.Primary.Transitioning);
			host.Press("confirm", 2f);
			host.WinBattle();
		}

		[Fact]
		public void ALevelUpPastTheFirstSlotsLevelAddsASecondTeam_KeptByTheTroopsMenu()
		{
			// The hero (the debug menu's Set Level, where below it) a level short of the first slot, its glory a point
			// short of its next level, which a vault battle won (for a vault key the debug menu adds) passes; the results
			// are confirmed through the level-up, the mastery choice and the unlocks' cards.
			m_Host.ToMap();
			int slot = GWGameState.Inst.Features.TeamSlotLevelInterval;
			if (GWGameState.Inst.UserData.Level < slot - 1)
				Cheat("setlevel", slot - 1);
			int level = GWGameState.Inst.UserData.Level;
			Cheat("glory_" + (50 * (level + 1) * level - 1), 0);
			WinVaultBattle(m_Host);
			string unlocks = null;
			m_Host.Until(() =>
			{
				GWMenu top = m_Host.Primary.GetTopMenu();
				if (UnityEngine.Time.frameCount % 20 != 0)
					return false;
				if (top is UnlockCardMenu)
					unlocks = global::Start.Device.ScreenText();
				if (!(top is WorldMap) && !m_Host.Primary.Transitioning && !(top is RoundResultsMenu && RoundResultsMenu.IntroAnimationRunning))
					m_Host.Press("confirm", 0f);
				return top is WorldMap && !m_Host.Primary.Transitioning;
			}, 60);
			Assert.Equal(level + 1, (int)m_Host.Record().Hero["Level"]);
			Assert.Equal(2, ((JArray)m_Host.Record().Hero["Teams"]).Count);
			// The level that reached the slot (not one past it, where an earlier test levelled the hero) answered it as its unlock.
			if (level + 1 == slot)
			{
				Assert.Contains("Textbox: New team slot", unlocks);
				Assert.Equal(UnlocksListEntry.ListTypes.TeamSlot, UnlocksListEntry.ResolveListType(GWSubmitLevelupLoader.Inst.LoadResult.result.UnlockData.Single()));
			}

			// The troops menu lists both teams and the next slot's level; the second team taken, its second troop
			// swapped with its first, and back keeps it (save_hero).
			m_Host.ToMap();
			m_Host.MapButton("TroopsButton");
			TroopCollectionMenu troops = null;
			m_Host.Until(() => (troops = m_Host.Primary.GetTopMenu() as TroopCollectionMenu) != null);
			Assert.Equal(new[] { "Team 1", "Team 2", "Unlocks at level " + 2 * slot }, troops.TeamList.TeamsGroup.GetComponentsInChildren<TeamListTeam>().Select(t => t.Name.text));
			int?[] team = (int?[])GWGameState.Inst.UserData.Teams[1].Troops.Clone();
			foreach (string line in new[] { "up", "down", "confirm", "down", "x", "confirm" })
			{
				m_Host.Press(line, 1f);
				m_Host.Until(() => !troops.TeamList.ChangingUIMode);
			}
			m_Host.Press("back", 2f);
			int?[] kept = ((JArray)m_Host.Record().Hero["Teams"][1]["Troops"]).ToObject<int?[]>();
			Assert.Equal(new[] { team[1], team[0], team[2], team[3] }, kept);
			m_Host.ToMap();
		}
	}
}
