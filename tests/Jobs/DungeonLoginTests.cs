using System.IO;
using System.Linq;
using GameServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>The dungeon's progress at a new start: the sign-in brings the day's battle and its boss, before the dungeon menu loads them.</summary>
	[Collection(JobsCollection.Name)]
	public class DungeonLoginTests
	{
		private readonly JobsHost m_Host;

		public DungeonLoginTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>The record's dungeon day as given, and the game signed in again as a new start does (login_user).</summary>
		private void SignInWithDungeonDay(JObject day)
		{
			UserRecord record = m_Host.Record();
			record.Dungeon = day;
			File.WriteAllText(Path.Combine(m_Host.Dir, "server", "users", record.Username + ".json"), JsonConvert.SerializeObject(record));
			GuildMemberStartTests.SignInAgain(m_Host);
		}

		[Fact]
		public void ASecondStartShowsTheDungeonDaysBattleWon()
		{
			m_Host.ToMap();
			JObject before = m_Host.Record().Dungeon;
			// Today's dungeon day, its first battle won.
			long today = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 86400000 * 86400000;
			SignInWithDungeonDay(new JObject(new JProperty("Day", today), new JProperty("BattleIndex", 1), new JProperty("GemOfferTaken", false)));

			// The minigames' dungeon card, before the dungeon menu is opened (the dungeon opens after its quest line, or with
			// the debug menu's unlock of all modes), and the boss of the day's second battle.
			GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = true;
			try
			{
				m_Host.MapButton("MinigameButton");
				MinigameChoiceMenu minigames = Assert.IsType<MinigameChoiceMenu>(m_Host.Primary.GetTopMenu());
				MinigameChoiceButton dungeon = minigames.GetComponentsInChildren<MinigameChoiceButton>().Single(b => b.Heading.text == LocalizationMgr.GetText("[MINIGAME_DUNGEON]"));
				Assert.Equal("Battles won today: 1 of 3", dungeon.Description.text);
				Assert.Equal(6005, GWGameState.Inst.DungeonDataSmall.CurrentBossTroopId);

				// Yesterday's day, its battles all won: the sign-in starts the dungeon day anew, at its first battle.
				m_Host.ToMap();
				SignInWithDungeonDay(new JObject(new JProperty("Day", today - 86400000), new JProperty("BattleIndex", 3), new JProperty("GemOfferTaken", true)));
				m_Host.MapButton("MinigameButton");
				dungeon = m_Host.Primary.GetTopMenu().GetComponentsInChildren<MinigameChoiceButton>().Single(b => b.Heading.text == LocalizationMgr.GetText("[MINIGAME_DUNGEON]"));
				Assert.Equal("Battles won today: 0 of 3", dungeon.Description.text);
				Assert.Equal(6004, GWGameState.Inst.DungeonDataSmall.CurrentBossTroopId);
			}
			finally
			{
				GoWApplication.CHEATS = GWGameState.UnlockAllGameModes = false;
			}

			// The record's dungeon day back as it was, and the game's with it.
			m_Host.ToMap();
			SignInWithDungeonDay(before);
		}
	}
}
