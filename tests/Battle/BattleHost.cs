using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GameServer;
using Start;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

// The engine stand-in is one per process: tests that run it must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Tests.Battle.JobsFirst", "Tests")]

namespace Tests.Battle
{
	/// <summary>
	/// The job tests' one game is the first the process boots; the collections with games of their own come
	/// after it, in name order.
	/// </summary>
	public sealed class JobsFirst : ITestCollectionOrderer
	{
		public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
		{
			return testCollections.OrderBy(c => c.DisplayName == "Jobs" ? 0 : 1).ThenBy(c => c.DisplayName, StringComparer.Ordinal);
		}
	}

	[CollectionDefinition(Name)]
	public sealed class BattleCollection : ICollectionFixture<BattleHost>
	{
		public const string Name = "Battle";
	}

	/// <summary>
	/// The game as the start program runs it: its Main scene, booted against the server stand-in
	/// to the world map with a new player, then battles launched the way the game launches them.
	/// </summary>
	public class BattleHost : IDisposable
	{
		public const float Frame = 1f / 10f;
		private const int KingdomId = 3001;

		private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "battle-tests-" + Guid.NewGuid().ToString("N"));
		private readonly Device m_Device = new Device();
		private readonly GameServerHost m_Server = new GameServerHost();

		/// <summary>The server stand-in the game talks to; its records are in Dir/server.</summary>
		public GameServerHost Server => m_Server;
		public string Dir => m_Dir;

		public BattleHost()
		{
			Environment.SetEnvironmentVariable(EngineHost.PersistentDataPathVariable, Path.Combine(m_Dir, "player"));
			m_Server.Start(0, Path.Combine(m_Dir, "server"));
			Reset();
			global::Start.Program.PointAtServer(m_Server.Url);
			MainScene.Register();
			EngineHost.LoadScene(MainScene.Name);
			// A new player continues from the engagement menu with the confirm button.
			Until(() =>
			{
				if (Time.frameCount % 30 == 0 && GWGameState.Inst.UserData != null && GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() is EngagementMenu)
					m_Device.Handle("confirm");
				return GWGameState.Inst.HasGameLoaded;
			}, 300);
			// The board's first-time steps (a gnome's spawn, a status effect, ...) are seen, as the debug tab's Finish
			// Tutorials marks them, so none stands over the battles' presses; the map's first step shows as ever.
			GWGameState.Inst.UserData.MarkAllTutorialsComplete();
		}

		/// <summary>Runs frames until done is true; fails after the given seconds of game time.</summary>
		public void Until(Func<bool> done, float seconds = 60f)
		{
			for (int frame = 0; !done(); frame++)
			{
				Assert.True(frame * Frame < seconds, "Timed out after " + seconds + " s of game time, with on the screen:\n" + Device.ScreenText());
				EngineHost.Step(Frame);
				EngineHost.WaitForLocalTransfers(2000);
				m_Device.AfterFrame();
				// The server answers in real time.
				Thread.Sleep(frame % 10 == 0 ? 1 : 0);
			}
		}

		/// <summary>One typed line of the start's device, then the given seconds of game time and the end of the menus' transition.</summary>
		public void Press(string line, float seconds)
		{
			m_Device.Handle(line);
			float end = Time.realtimeSinceStartup + seconds;
			Until(() => Time.realtimeSinceStartup >= end && !GWMenuSuperSystem.Inst.PrimaryMenuSystem.Transitioning);
		}

		/// <summary>
		/// Opens the battle of the kingdom's first quest as the quest and team screens do: the quest
		/// battle and the team are set, start_battle hands out the token (and the gem weights, unless
		/// the test gives its own), and the board is launched with them. Once the board is built,
		/// and before the first turn, its gems are set from layout (rows from the top, letters as in
		/// the game's preset boards). Returns when it is the player's move, unless the AI plays the
		/// player's side.
		/// </summary>
		public PuzzleUI Launch(string[] layout, GemWeightDataSet weights = null, bool aiPlaysPlayer = false)
		{
			GWMenuSuperSystem menus = GWMenuSuperSystem.Inst;
			GWMenuSystem primary = menus.PrimaryMenuSystem;
			// What the last test left above the world map is taken off, with the game's own DestroyMenu.
			while (!(primary.GetTopMenu() is WorldMap))
				primary.DestroyMenu(primary.GetTopMenu());
			Until(() => !primary.Transitioning && menus.ErrorMenuSystem.GetTopMenu() == null);
			GoWApplication.CHEATS = GWGameState.PlayerAIOverride = aiPlaysPlayer;
			UnityEngine.Random.InitState(1234);

			// The kingdom's first quest, at its first objective, as the quest screen sets it.
			GWGameState state = GWGameState.Inst;
			QuestData quest = state.QuestDataMgr.GetKingdomQuests(KingdomId)[0];
			state.UserData.CurrentQuestId = quest.Id;
			state.UserData.CurrentObjectiveIndex = 0;
			state.SetCurrentBattle(state.KingdomDataMgr.GetKingdomData(KingdomId).GetBattle(quest.Objectives[0].Data), GWGameState.BattleModes.Quest, 1);
			state.SetAttackingTeam(state.UserData.Teams[0]);
			state.BattleKingdomId = KingdomId;
			GWStartBattleLoader start = (GWStartBattleLoader)GWLoaderMgr.Inst.GetLoader(typeof(GWStartBattleLoader));
			start.BattleData = new BattleData();
			start.CollectionData = new CollectionData[0];
			start.KingdomId = KingdomId;
			start.CurrentBattleId = state.CurrentBattle.Id;
			start.IsQuest = true;
			start.VaultBattleIndex = start.DelveId = -1;
			start.Load();
			Until(() => !start.Loading);
			menus.LaunchPuzzleBattle(start.LoadResult.result.BattleToken, weights ?? start.LoadResult.result.GemWeightings);

			// The board is on top of the stack once built, and its first turn waits for its push to end.
			Until(() => primary.GetTopMenu() is PuzzleUI);
			PuzzleUI board = (PuzzleUI)primary.GetTopMenu();
			for (int row = 0; layout != null && row < 8; row++)
				for (int x = 0; x < 8; x++)
					board.GetGemYX(7 - row, x).SetupPuzzleGem((GemColor)"BGRYPOSD=".IndexOf(layout[row][x]));
			Until(() => aiPlaysPlayer || !board.IsBusy);
			return board;
		}

		/// <summary>The battles the server has taken results for, in order: true for a victory.</summary>
		public bool[] SubmittedResults()
		{
			return Record().Results.Select(r => r.Result > 0).ToArray();
		}

		/// <summary>The player's record as the server keeps it.</summary>
		public UserRecord Record()
		{
			// The server writes the record to a .tmp file first and then moves it over.
			// Other players may have records beside it.
			string file = Path.Combine(m_Dir, "server", "users", GWGameState.Inst.UserData.Id + ".json");
			for (int attempt = 0; ; attempt++)
			{
				try
				{
					return Newtonsoft.Json.JsonConvert.DeserializeObject<UserRecord>(File.ReadAllText(file));
				}
				catch (Exception) when (attempt < 10)
				{
					// The server may be writing the record.
					Thread.Sleep(10);
				}
			}
		}

		/// <summary>
		/// What outlives a scene in this process goes back to how a new process has it: the settings
		/// that point the game at its server, the cheat flags, and the loaders' busy flag, which a
		/// loader that went with an earlier test's scene in mid-request never cleared.
		/// </summary>
		private static void Reset()
		{
			GoWApplication.STATUS_SERVER_URL = GoWApplication.DELTADNA_API_URL = null;
			GoWApplication.CHEATS = GWGameState.PlayerAIOverride = false;
			GWLoader.LoaderIsBusy = false;
		}

		public void Dispose()
		{
			Reset();
			m_Server.Stop();
			try
			{
				Directory.Delete(m_Dir, true);
			}
			catch (IOException)
			{
			}
		}
	}
}
