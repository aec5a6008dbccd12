/*
 * Builds and fills the puzzle board and drives the in-battle tutorial prompts for PuzzleUI.
 * SetupGems runs a coroutine on the game state. It creates or reuses one gem per existing cell,
 * parked above the board, then applies a tutorial or kingdom layout and passes it to
 * RearrangeStartBoardIfNecessary; StartGemAnimation later drops those gems into place.
 * TryLaunchTutorials tries tutorial steps in order and uses m_nShowingTutorial as a shared flag:
 * values below 1 mean no tutorial is up, and each launch helper returns 1 on success so callers
 * can store it there. Random draws go through GetRandomRange and GetRandomValue, which use Unity's
 * global generator during tutorial battles, the one SetTutorialData seeds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class PuzzleUI : GWMenu
{
	/// <summary>
	/// Shows or hides the mana value labels on every troop card of every player to match the
	/// ShowManaValues setting; the weapon label is touched only when the card has one.
	/// </summary>
	private void OnSettingsChanged()
	{
		foreach (PuzzlePlayer puzzlePlayer in Players)
		{
			foreach (PuzzleTroop puzzleTroop in puzzlePlayer.Troops)
			{
				puzzleTroop.GetTroopCard().ManaValue.gameObject.SetActive(GWGameState.Inst.ShowManaValues);
				if (puzzleTroop.GetTroopCard().WeaponManaValue != null)
				{
					puzzleTroop.GetTroopCard().WeaponManaValue.gameObject.SetActive(GWGameState.Inst.ShowManaValues);
				}
			}
		}
	}

	/// <summary>
	/// Callouts are shown only outside treasure mode and TreasureGroup only inside it, and both
	/// input blockers start hidden.
	/// </summary>
	private void SetupUI()
	{
		Callouts.SetActive(!IsTreasureMode);
		TreasureGroup.SetActive(IsTreasureMode);
		PlayAreaBlocker.SetActive(false);
		TroopAreaBlocker.SetActive(false);
	}

	/// <summary>
	/// Copies m_pGridData value by value into freshly allocated arrays, so later changes to
	/// m_bGridExists do not alter m_pGridData.
	/// </summary>
	public void SetupGrid()
	{
		m_bGridExists = new bool[m_pGridData.Length][];
		for (int i = 0; i < GRID_SIZE; i++)
		{
			m_bGridExists[i] = new bool[m_pGridData[i].Length];
			for (int j = 0; j < GRID_SIZE; j++)
			{
				m_bGridExists[i][j] = m_pGridData[i][j];
			}
		}
	}

	/// <summary>
	/// Runs the gem setup as a coroutine on GWGameState.Inst rather than on this menu, and returns
	/// the Coroutine so a caller can yield until the board is built and laid out. batchCount sets
	/// how many cell positions pass between frame yields.
	/// </summary>
	public Coroutine SetupGems(bool initialSetup, int batchCount = 64)
	{
		return GWGameState.Inst.StartCoroutine(SetupGemsAsync(initialSetup, batchCount));
	}

	/// <summary>
	/// For each cell that CheckGridExists accepts, it reuses the gem already stored there or
	/// creates one, clears it to GemColor.None and parks it at row GRID_SIZE + y, above the visible
	/// board, since row 0 is the bottom; StartGemAnimation later drops it to row y. The custom
	/// layout is applied only after the loops finish, so SetupCustomBoard can color every gem the
	/// loops placed.
	/// </summary>
	private IEnumerator SetupGemsAsync(bool initialSetup, int batchCount)
	{
		if (Gems == null)
		{
			Gems = new PuzzleGem[GRID_SIZE][];
		}
		int y = 0;
		while (y < GRID_SIZE)
		{
			if (Gems[y] == null)
			{
				Gems[y] = new PuzzleGem[GRID_SIZE];
			}
			int x = 0;
			while (x < GRID_SIZE)
			{
				if (CheckGridExists(y, x))
				{
					PuzzleGem gem = GetGemYX(y, x);
					if (gem == null)
					{
						gem = CreateGem();
					}
					gem.SetupPuzzleGem(GemColor.None, false, initialSetup);
					gem.SetGrid(new Point(x, GRID_SIZE + y));
					gem.UpdatePosition(true);
					SetGemYX(gem, y, x);
					// The yield test uses the cell's position index, not a count of gems made.
					// With batchCount 16 the coroutine pauses a frame after indexes 16, 32 and 48,
					// and a cell at one of those indexes that does not exist skips that pause.
					// With the default 64 on a 64-cell board, indexes run 0 to 63 and no pause
					// happens.
					int gemIndex = y * GRID_SIZE + x;
					if (gemIndex != 0 && gemIndex % batchCount == 0)
					{
						yield return null;
					}
				}
				x++;
			}
			y++;
		}
		// gemData is null when neither a tutorial nor a kingdom board applies, and
		// RearrangeStartBoardIfNecessary receives it as is.
		string[] gemData = SetupCustomBoard();
		yield return RearrangeStartBoardIfNecessary(gemData);
		yield break;
	}

	/// <summary>
	/// Moves each existing gem's grid slot to its real row and column, then animates it down from
	/// GRID_SIZE rows above. Each row waits 0.05 s longer than the row below it, so row 0 starts
	/// first and row 4 starts 0.2 s later. m_bGameStarted is set right after the drops are
	/// requested.
	/// </summary>
	public void StartGemAnimation()
	{
		for (int i = 0; i < GRID_SIZE; i++)
		{
			for (int j = 0; j < GRID_SIZE; j++)
			{
				if (CheckGridExists(i, j))
				{
					PuzzleGem gemYX = GetGemYX(i, j);
					if (gemYX != null)
					{
						Point point = new Point(j, i);
						gemYX.SetGrid(point);
						gemYX.DropToGridPos(point, GRID_SIZE, true, (float)i * 0.05f);
					}
				}
			}
		}
		m_bGameStarted = true;
	}

	/// <summary>
	/// Applies only in the kingdom with id 3031: the AI is set to Dumb, and for the first two
	/// tutorial battles Unity's global Random is seeded from a fixed field. GetRandomRange and
	/// GetRandomValue use that generator during tutorials, so gem draws then follow the seeded
	/// sequence.
	/// </summary>
	private void SetTutorialData()
	{
		if (GWGameState.Inst.UserData.CurrentKingdomId == 3031)
		{
			m_nAISmartness = AIIntelligence.Dumb;
			if (GWGameState.Inst.UserData.IsFirstTutorialBattle())
			{
				UnityEngine.Random.InitState(FirstTutorialSeed);
			}
			else if (GWGameState.Inst.UserData.IsSecondTutorialBattle())
			{
				UnityEngine.Random.InitState(SecondTutorialSeed);
			}
		}
	}

	/// <summary>
	/// Returns the layout it applied so the caller can pass it on, or null when none applies.
	/// Tutorial battles take precedence over the kingdom board, and only the first tutorial turns
	/// on EarlyGameGemBias.
	/// </summary>
	public string[] SetupCustomBoard()
	{
		string[] result = null;
		if (GWGameState.Inst.UserData.IsFirstTutorialBattle())
		{
			result = LoadPuzzleLayout("TutorialPuzzle0");
			EarlyGameGemBias = true;
		}
		else if (GWGameState.Inst.UserData.IsSecondTutorialBattle())
		{
			result = LoadPuzzleLayout("TutorialPuzzle1");
			PuzzleTroop puzzleTroop = null;
			for (int i = 0; i < HumanPlayer.Troops.Count; i++)
			{
				puzzleTroop = HumanPlayer.Troops[i];
				// Starts each human troop at half its required mana, rounded up: ManaRequired 7
				// gives CeilToInt(3.5) = 4.
				puzzleTroop.SetMana(Mathf.CeilToInt((float)puzzleTroop.ManaRequired / 2f));
			}
		}
		else if (GWGameState.Inst.UserData.IsThirdTutorialBattle())
		{
			result = LoadPuzzleLayout("TutorialPuzzle2");
		}
		else if (GWGameState.Inst.UserData.IsFourthTutorialBattle())
		{
			result = LoadPuzzleLayout("TutorialPuzzle3");
		}
		else
		{
			KingdomData kingdomData = UserData.GetKingdomData(-3);
			// The board setup of kingdom -3 is used only in Delve, Normal and LiveEvents modes;
			// its rows are flattened in order into one 64-entry array and applied with the same
			// loader the text files use.
			if (kingdomData.BoardSetup != null && (GWGameState.Inst.BattleMode == GWGameState.BattleModes.Delve || GWGameState.Inst.BattleMode == GWGameState.BattleModes.Normal || GWGameState.Inst.BattleMode == GWGameState.BattleModes.LiveEvents))
			{
				string[] boardLayout = new string[64];
				int cellIndex = 0;
				foreach (string[] row in kingdomData.BoardSetup)
				{
					foreach (string cell in row)
					{
						boardLayout[cellIndex] = cell;
						cellIndex++;
					}
				}
				LoadPuzzleLayout(boardLayout, "No name");
				result = boardLayout;
			}
		}
		return result;
	}

	/// <summary>
	/// Each attempt runs only while m_nShowingTutorial is below 1, so the first step that launches
	/// blocks the later ones in this call. The return value is m_nShowingTutorial as it was on
	/// entry, except in the treasure vault case, where it becomes the new value. Nothing runs while
	/// start-of-battle traits are playing, before battle traits have played outside treasure mode,
	/// or when IsSaltyBet is set.
	/// </summary>
	private int TryLaunchTutorials(PuzzleGem gem, Vector2 tutorialTargetPos, TutorialMenu.VerticalAlignments verticalAlign)
	{
		int result = m_nShowingTutorial;
		if (m_bStartBattleTraitsPlaying || (!m_bBattleTraitsPlayed && !IsTreasureMode) || IsSaltyBet)
		{
			return result;
		}
		if (UserData.IsFirstTutorialBattle())
		{
			// The match list is computed once here and captured by the close callback below, so
			// the follow-up skull step searches this list rather than the board as it is at close
			// time.
			List<MatchData> possibleMatches = GetPossibleMatches(false);
			TryShowGemMatchTutorial(TutorialMenu.TutorialStep.FirstBattleMatch1, possibleMatches, GemColor.Red, 3);
			TryShowGemMatchTutorial(TutorialMenu.TutorialStep.FirstBattleMatch2, possibleMatches, GemColor.Brown, 3);
			TryShowGemMatchTutorial(TutorialMenu.TutorialStep.FirstBattleSkullMatch1, possibleMatches, GemColor.Skull, 3);
			// The breakdown highlights the human's first troop's attack icon and the AI's first
			// troop's armor and health icons. The arrow gets two steps: a move and a rotation to
			// 90 degrees over 0.55 s after a 1 s delay, then a 0.35 s move and rotation, with wait
			// times of 1.85 s and 1.5 s.
			TutorialMenu.TutorialStep tutorialStep = TutorialMenu.TutorialStep.FirstBattleSkullsBreakdown;
			if (m_nShowingTutorial < 1 && !UserData.HasCompletedTutorial(tutorialStep))
			{
				GameObject[] highlightObjects = new GameObject[]
				{
					HumanPlayer.Troops[0].GetTroopCard().AttackIcon.gameObject,
					AIPlayer.Troops[0].GetTroopCard().ArmorIcon.gameObject,
					AIPlayer.Troops[0].GetTroopCard().HealthIcon.gameObject
				};
				List<Hashtable> arrowMoveToArgs = new List<Hashtable>();
				List<Hashtable> arrowRotateToArgs = new List<Hashtable>();
				List<float> waitTimes = new List<float>();
				arrowMoveToArgs.Add(iTween.Hash(new object[]
				{
					"islocal",
					true,
					"time",
					0.55f,
					"delay",
					1f,
					"easetype",
					iTween.EaseType.easeInOutQuad
				}));
				arrowRotateToArgs.Add(iTween.Hash(new object[]
				{
					"islocal",
					true,
					"z",
					90f,
					"time",
					0.55f,
					"delay",
					1f,
					"easetype",
					iTween.EaseType.easeInOutQuad
				}));
				waitTimes.Add(1.85f);
				arrowMoveToArgs.Add(iTween.Hash(new object[]
				{
					"islocal",
					true,
					"time",
					0.35f,
					"easetype",
					iTween.EaseType.easeInOutQuad
				}));
				arrowRotateToArgs.Add(iTween.Hash(new object[]
				{
					"islocal",
					true,
					"time",
					0.35f,
					"easetype",
					iTween.EaseType.easeInOutQuad
				}));
				waitTimes.Add(1.5f);
				// A successful launch stores 1; the close callback sets the flag back to 0 before
				// trying the next skull match step, which the flag would otherwise block.
				m_nShowingTutorial = ((!GWMenuSuperSystem.Inst.LaunchHighlightTutorialMenu(tutorialStep, ref highlightObjects, arrowMoveToArgs.ToArray(), arrowRotateToArgs.ToArray(), waitTimes.ToArray(), 0f, -300f, TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Center, delegate
				{
					m_nShowingTutorial = 0;
					TryShowGemMatchTutorial(TutorialMenu.TutorialStep.FirstBattleSkullMatch2, possibleMatches, GemColor.Skull, 3);
				})) ? 0 : 1);
			}
			TryShowGemMatchTutorial(TutorialMenu.TutorialStep.FirstBattleManaMatch1, possibleMatches, GemColor.Blue, 3);
			TryShowGemMatchTutorial(TutorialMenu.TutorialStep.FirstBattleManaMatch2, possibleMatches, GemColor.Blue, 3);
			TryShowGemMatchTutorial(TutorialMenu.TutorialStep.FirstBattleSkullMatch3, possibleMatches, GemColor.Skull, 3);
		}
		else if (UserData.IsSecondTutorialBattle())
		{
			List<MatchData> possibleMatches = GetPossibleMatches(false);
			TutorialMenu.TutorialStep tutorialStep = TutorialMenu.TutorialStep.SecondBattleIntro;
			if (m_nShowingTutorial < 1 && !UserData.HasCompletedTutorial(tutorialStep))
			{
				// Non-hero troop cards are disabled while they are highlighted, and the close
				// callback re-enables the same cards before chaining the four-gem match step with
				// GemColor.None.
				List<GameObject> troopCardObjects = new List<GameObject>();
				for (int i = 0; i < HumanPlayer.Troops.Count; i++)
				{
					if (HumanPlayer.Troops[i] != null && !HumanPlayer.Troops[i].IsHero && HumanPlayer.Troops[i].GetTroopCard() != null)
					{
						TroopCard troopCard = HumanPlayer.Troops[i].GetTroopCard();
						troopCard.Disabled = true;
						troopCardObjects.Add(troopCard.gameObject);
					}
				}
				GameObject[] highlightObjects = troopCardObjects.ToArray();
				m_nShowingTutorial = ((!GWMenuSuperSystem.Inst.LaunchHighlightTutorialMenu(tutorialStep, ref highlightObjects, 0f, 0f, TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Center, delegate
				{
					for (int troopIndex = 0; troopIndex < HumanPlayer.Troops.Count; troopIndex++)
					{
						if (HumanPlayer.Troops[troopIndex] != null && !HumanPlayer.Troops[troopIndex].IsHero && HumanPlayer.Troops[troopIndex].GetTroopCard() != null)
						{
							HumanPlayer.Troops[troopIndex].GetTroopCard().Disabled = false;
						}
					}
					m_nShowingTutorial = 0;
					TryShowGemMatchTutorial(TutorialMenu.TutorialStep.SecondBattle4Match, possibleMatches, GemColor.None, 4);
				})) ? 0 : 1);
			}
			// The blue, purple and brown match hints are tried only for the colors the human
			// player still needs mana of.
			TryShowGemMatchTutorial(TutorialMenu.TutorialStep.SecondBattleSkullMatch, possibleMatches, GemColor.Skull, 3);
			if (HumanPlayer.NeedsManaOftype(GemColor.Blue))
			{
				TryShowGemMatchTutorial(TutorialMenu.TutorialStep.SecondBattleBlueMatch, possibleMatches, GemColor.Blue, 3);
			}
			if (HumanPlayer.NeedsManaOftype(GemColor.Purple))
			{
				TryShowGemMatchTutorial(TutorialMenu.TutorialStep.SecondBattlePurpleMatch, possibleMatches, GemColor.Purple, 3);
			}
			if (HumanPlayer.NeedsManaOftype(GemColor.Brown))
			{
				TryShowGemMatchTutorial(TutorialMenu.TutorialStep.SecondBattleBrownMatch, possibleMatches, GemColor.Brown, 3);
			}
			tutorialStep = TutorialMenu.TutorialStep.SecondBattleAIMatch;
			// The AI match step waits until m_pTroopCollectedMana has been set, and highlights the
			// mana icons of AI troops that still have health.
			if (m_nShowingTutorial < 1 && m_pTroopCollectedMana != null && !UserData.HasCompletedTutorial(tutorialStep))
			{
				List<GameObject> manaIcons = new List<GameObject>();
				for (int j = 0; j < AIPlayer.Troops.Count; j++)
				{
					if (AIPlayer.Troops[j] != null && AIPlayer.Troops[j].GetTroopCard() != null && AIPlayer.Troops[j].GetHealth() > 0)
					{
						manaIcons.Add(AIPlayer.Troops[j].GetTroopCard().ManaIcon.gameObject);
					}
				}
				GameObject[] highlightObjects = manaIcons.ToArray();
				m_nShowingTutorial = ((!GWMenuSuperSystem.Inst.LaunchHighlightTutorialMenu(tutorialStep, ref highlightObjects, 0f, 0f, TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Center, null)) ? 0 : 1);
			}
			tutorialStep = TutorialMenu.TutorialStep.SecondBattleTroopInfo;
			// Troop info waits until the turn number passes 4 and highlights the living troop
			// cards of both sides, human cards first.
			if (m_nShowingTutorial < 1 && m_nTurnNumber > 4 && !UserData.HasCompletedTutorial(tutorialStep))
			{
				List<GameObject> troopCards = new List<GameObject>();
				List<PuzzleTroop> troops = HumanPlayer.Troops;
				for (int k = 0; k < troops.Count; k++)
				{
					if (troops[k] != null && troops[k].GetTroopCard() != null && troops[k].GetHealth() > 0)
					{
						troopCards.Add(troops[k].GetTroopCard().gameObject);
					}
				}
				troops = AIPlayer.Troops;
				for (int l = 0; l < troops.Count; l++)
				{
					if (troops[l] != null && troops[l].GetTroopCard() != null && troops[l].GetHealth() > 0)
					{
						troopCards.Add(troops[l].GetTroopCard().gameObject);
					}
				}
				GameObject[] highlightObjects = troopCards.ToArray();
				m_nShowingTutorial = ((!GWMenuSuperSystem.Inst.LaunchHighlightTutorialMenu(tutorialStep, ref highlightObjects, 0f, 0f, TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Center, null)) ? 0 : 1);
			}
			tutorialStep = TutorialMenu.TutorialStep.SecondBattleFreePick;
			if (m_nShowingTutorial < 1 && !UserData.HasCompletedTutorial(tutorialStep))
			{
				// The free pick step uses the plain tutorial menu with the four right stick
				// directions as its buttons.
				m_nShowingTutorial = ((!GWMenuSuperSystem.Inst.LaunchTutorialMenu(tutorialStep, 0f, 0f, new GameController.Buttons[]
				{
					GameController.Buttons.RStickDown,
					GameController.Buttons.RStickLeft,
					GameController.Buttons.RStickRight,
					GameController.Buttons.RStickUp
				}, false)) ? 0 : 1);
			}
		}
		else if (MenuSystem.GetTopMenu() == this)
		{
			// Reached only while this menu is the top menu.
			if (IsTreasureMode)
			{
				if (!m_bFirstTurn)
				{
					// m_pMatchToShow here is the match last chosen by TryShowGemMatchTutorial; a
					// 5-gem match takes the Match5 treasure step and a 4-gem one the Match4 step.
					if (m_pMatchToShow.Size == 5)
					{
						TryShowGemMatchTutorial(TutorialMenu.TutorialStep.TreasureMapGameMatch5, m_pMatchToShow);
					}
					else if (m_pMatchToShow.Size == 4)
					{
						TryShowGemMatchTutorial(TutorialMenu.TutorialStep.TreasureMapGameMatch4, m_pMatchToShow);
					}
					// The vault step is tried only if neither match step launched, and it
					// highlights just the first loot safe gem returned.
					if (m_nShowingTutorial == 0 && CountGemsOfType(GemColor.LootSafe, null, false) > 0 && !UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.TreasureMapGameVault))
					{
						PuzzleGem[] lootSafeGems = GetGemsOfType(GemColor.LootSafe, null);
						GameObject highlightObject = lootSafeGems[0].gameObject;
						m_nShowingTutorial += ((!GWMenuSuperSystem.Inst.LaunchHighlightTutorialMenu(TutorialMenu.TutorialStep.TreasureMapGameVault, ref highlightObject, 0f, 0f, TutorialMenu.HorizontalAlignments.Automatic, TutorialMenu.VerticalAlignments.Automatic, null)) ? 0 : 1);
						if (m_nShowingTutorial > 0)
						{
							result = m_nShowingTutorial;
						}
					}
				}
			}
			else
			{
				// Gem match hints stop at the level set by
				// Features.DisablePuzzleBoardTutorialsAfterLevel; the doomskull and stone block
				// steps below have no level limit.
				if (UserData.Level < GWGameState.Inst.Features.DisablePuzzleBoardTutorialsAfterLevel)
				{
					TryShowGemMatchTutorial(TutorialMenu.TutorialStep.CriticalHit, GemColor.Skull, 4);
					if (m_nShowingTutorial < 1 && (!UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.Match5Line) || !UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.Match5LShape)))
					{
						MatchData matchData = null;
						TutorialMenu.TutorialStep tid = TutorialMenu.TutorialStep.Match5Line;
						// A non-skull match of 5 or more picks the line step when it runs in one
						// direction and the L-shape step when MatchDirection is Both; each is
						// skipped once completed.
						if (m_pMatchToShow.Size >= 5 && m_pMatchToShow.MatchColor != GemColor.Skull)
						{
							if (!UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.Match5Line) && m_pMatchToShow.MatchDirection != MatchDirections.Both)
							{
								matchData = m_pMatchToShow;
							}
							else if (!UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.Match5LShape) && m_pMatchToShow.MatchDirection == MatchDirections.Both)
							{
								matchData = m_pMatchToShow;
								tid = TutorialMenu.TutorialStep.Match5LShape;
							}
						}
						if (matchData != null)
						{
							TryShowGemMatchTutorial(tid, matchData);
						}
					}
				}
				// Highlights every doomskull on the board at once, passing a -1000 bubble position
				// with Left and Below alignment.
				if (m_nShowingTutorial < 1 && !UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.PuzzleBoardDoomskull))
				{
					PuzzleGem[] doomskullGems = GetGemsOfType(GemColor.Doomskull, null);
					if (doomskullGems.Length > 0)
					{
						GameObject[] doomskullObjects = new GameObject[doomskullGems.Length];
						for (int m = 0; m < doomskullGems.Length; m++)
						{
							doomskullObjects[m] = doomskullGems[m].gameObject;
						}
						m_nShowingTutorial = ((!GWMenuSuperSystem.Inst.LaunchHighlightTutorialMenu(TutorialMenu.TutorialStep.PuzzleBoardDoomskull, ref doomskullObjects, -1000f, -1000f, TutorialMenu.HorizontalAlignments.Left, TutorialMenu.VerticalAlignments.Below, null)) ? 0 : 1);
					}
				}
				// Same pattern for stone blocks, tried only if no earlier step launched.
				if (m_nShowingTutorial < 1 && !UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.PuzzleBoardStoneBlock))
				{
					PuzzleGem[] blockGems = GetGemsOfType(GemColor.Block, null);
					if (blockGems.Length > 0)
					{
						GameObject[] blockObjects = new GameObject[blockGems.Length];
						for (int n = 0; n < blockGems.Length; n++)
						{
							blockObjects[n] = blockGems[n].gameObject;
						}
						m_nShowingTutorial = ((!GWMenuSuperSystem.Inst.LaunchHighlightTutorialMenu(TutorialMenu.TutorialStep.PuzzleBoardStoneBlock, ref blockObjects, -1000f, -1000f, TutorialMenu.HorizontalAlignments.Left, TutorialMenu.VerticalAlignments.Below, null)) ? 0 : 1);
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Scans the board only when the step could show, so no GetPossibleMatches pass runs while a
	/// tutorial is up or once the step is completed.
	/// </summary>
	private void TryShowGemMatchTutorial(TutorialMenu.TutorialStep nextStep, GemColor gemMatchColor = GemColor.None, int minGemCount = 3)
	{
		if (m_nShowingTutorial < 1 && !UserData.HasCompletedTutorial(nextStep))
		{
			List<MatchData> possibleMatches = GetPossibleMatches(false);
			TryShowGemMatchTutorial(nextStep, possibleMatches, gemMatchColor, minGemCount);
		}
	}

	/// <summary>
	/// Shows the step for the match FindMatch returns for the given color and minimum size; nothing
	/// happens when it returns null.
	/// </summary>
	private void TryShowGemMatchTutorial(TutorialMenu.TutorialStep nextStep, List<MatchData> possibleMatches, GemColor gemMatchColor = GemColor.None, int minGemCount = 3)
	{
		if (m_nShowingTutorial < 1 && !UserData.HasCompletedTutorial(nextStep))
		{
			MatchData matchData = HelperExtensions.FindMatch(possibleMatches, gemMatchColor, minGemCount);
			if (matchData != null)
			{
				TryShowGemMatchTutorial(nextStep, matchData);
			}
		}
	}

	/// <summary>
	/// Stores the match in m_pMatchToShow whether or not the launch succeeds, then anchors the text
	/// bubble on a nearby gem. Matches ending in column 4 or beyond anchor on column GridLoc.X;
	/// otherwise a rightward move shifts the anchor one column right, and an upward move ending in
	/// row 3 or below shifts it one row up. Example: ToMatchGridLoc (5,2), GridLoc (4,2), moving Up
	/// gives anchor (4,3). On success the ToMatchGridLoc cell is selected.
	/// </summary>
	private void TryShowGemMatchTutorial(TutorialMenu.TutorialStep nextStep, MatchData gemMatch)
	{
		m_pMatchToShow = gemMatch;
		Point a = new Point(m_pMatchToShow.ToMatchGridLoc);
		TutorialMenu.HorizontalAlignments hAlign = TutorialMenu.HorizontalAlignments.Right;
		if (m_pMatchToShow.ToMatchGridLoc.X >= 4)
		{
			a.X += m_pMatchToShow.GridLoc.X - a.X;
			hAlign = TutorialMenu.HorizontalAlignments.Left;
		}
		else if (m_pMatchToShow.MoveDirection == MoveDirections.Right)
		{
			a.X++;
		}
		if (m_pMatchToShow.ToMatchGridLoc.Y <= 3 && m_pMatchToShow.MoveDirection == MoveDirections.Up)
		{
			a.Y++;
		}
		Vector3 positionOfChildRelativeToMenu = GetPositionOfChildRelativeToMenu(GetGem(a).gameObject);
		m_nShowingTutorial = LaunchGemMatchTutorial(nextStep, this, m_pMatchToShow, out OnGemMatchMade, positionOfChildRelativeToMenu.x, positionOfChildRelativeToMenu.y, hAlign, TutorialMenu.VerticalAlignments.Above);
		if (m_nShowingTutorial > 0)
		{
			SetSelectedGem(m_pMatchToShow.ToMatchGridLoc.X, m_pMatchToShow.ToMatchGridLoc.Y);
		}
	}

	/// <summary>
	/// Pops any menus above PuzzleUI first, so the match tutorial launches with the board as the
	/// top menu. A successful launch sets LockToSuggestedMatch and returns 1, matching the 0 or 1
	/// convention of m_nShowingTutorial; OnMatchMade is whatever the tutorial menu hands back.
	/// </summary>
	private int LaunchGemMatchTutorial(TutorialMenu.TutorialStep step, PuzzleUI puzzleBoard, MatchData puzzleMatch, out Action OnMatchMade, float textBubblePosX = 0f, float textBubblePosY = 0f, TutorialMenu.HorizontalAlignments hAlign = TutorialMenu.HorizontalAlignments.Automatic, TutorialMenu.VerticalAlignments vAlign = TutorialMenu.VerticalAlignments.Automatic)
	{
		if (MenuSystem.GetTopMenu() != this)
		{
			MenuSystem.PopToMenu(typeof(PuzzleUI));
		}
		if (GWMenuSuperSystem.Inst.LaunchMatchGemsTutorialMenu(step, puzzleBoard, puzzleMatch, out OnMatchMade, textBubblePosX, textBubblePosY, TutorialMenu.HorizontalAlignments.Automatic, TutorialMenu.VerticalAlignments.Automatic))
		{
			LockToSuggestedMatch = true;
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// Wraps the interaction tutorial menu in the same 0 or 1 result; interactionButtons is passed
	/// by reference, so any change the menu makes reaches the caller.
	/// </summary>
	private int LaunchInteractionTutorial(TutorialMenu.TutorialStep id, ref GWButton interactionButtons, float textBubblePosX = 0f, float textBubblePosY = 0f, TutorialMenu.OnTutorialControllerEventDelegate onControllerEventHandler = null, GameObject[] highlightObjects = null, Action OnTutorialCloseAction = null, bool showHighlightArrow = true, TutorialMenu.HorizontalAlignments hAlign = TutorialMenu.HorizontalAlignments.Automatic, TutorialMenu.VerticalAlignments vAlign = TutorialMenu.VerticalAlignments.Automatic)
	{
		if (GWMenuSuperSystem.Inst.LaunchInteractionTutorialMenu(id, ref interactionButtons, textBubblePosX, textBubblePosY, showHighlightArrow, onControllerEventHandler, hAlign, vAlign, highlightObjects, OnTutorialCloseAction))
		{
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// Offers the four right stick directions as interact buttons for every step except
	/// FirstEnemyMana, which gets none; returns 1 when the menu launched.
	/// </summary>
	private int LaunchTutorial(TutorialMenu.TutorialStep step, float posX = 0f, float posY = 0f, TutorialMenu.HorizontalAlignments horizontalAlignment = TutorialMenu.HorizontalAlignments.Automatic, TutorialMenu.VerticalAlignments verticalAlignment = TutorialMenu.VerticalAlignments.Automatic, bool showArrow = true)
	{
		GameController.Buttons[] interactButtons = (step != TutorialMenu.TutorialStep.FirstEnemyMana) ? new GameController.Buttons[]
		{
			GameController.Buttons.RStickDown,
			GameController.Buttons.RStickRight,
			GameController.Buttons.RStickLeft,
			GameController.Buttons.RStickUp
		} : null;
		if (GWMenuSuperSystem.Inst.LaunchTutorialMenu(step, posX, posY, horizontalAlignment, verticalAlignment, showArrow, interactButtons, null, false))
		{
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// Forwards only the left bumper to the play area handler and returns true for every event,
	/// forwarded or not.
	/// </summary>
	protected bool QuickCastTutorialControllerEvent(ControllerEvent controllerEvent)
	{
		if (controllerEvent.Button == GameController.Buttons.LeftBumper)
		{
			OnPlayAreaControllerEvent(controllerEvent);
		}
		return true;
	}

	/// <summary>
	/// Expects 64 entries listed top row first. Each is converted with gem bias on, so "." cells
	/// draw from InitialGemWeightings. An unknown symbol is logged with its column and row but
	/// still written as GemColor.None. All 64 symbols are converted before any gem is colored, so
	/// random draws happen in list order.
	/// </summary>
	private void LoadPuzzleLayout(string[] gemData, string name = "No name")
	{
		GemColor[] gemColors = new GemColor[64];
		for (int i = 0; i < 64; i++)
		{
			GemColor gemColor = GetGemColor(gemData[i], true);
			if (gemColor == GemColor.None)
			{
				int column = i % GRID_SIZE;
				int row = i / GRID_SIZE;
				Debug.LogError(string.Format("PuzzleLayout({0}) is not valid. Invalid GemColor at ({1},{2})", name, column, row));
			}
			gemColors[i] = gemColor;
		}
		for (int j = 0; j < GRID_SIZE; j++)
		{
			for (int k = 0; k < GRID_SIZE; k++)
			{
				PuzzleGem gemYX = GetGemYX(j, k);
				// Layout text lists the top row first, so board row j reads text row 7 - j.
				// Example: j = 0, k = 2 reads gemColors[2 + 56] = gemColors[58], the third entry of the
				// last text row.
				gemYX.SetGemColor(gemColors[k + (7 - j) * GRID_SIZE]);
			}
		}
	}

	/// <summary>
	/// Loads a text asset from Resources, drops line breaks, trims commas at both ends and splits
	/// on commas, so "R,G,\nB," becomes R, G, B. Spaces are kept, so " R" maps to GemColor.None.
	/// Only a 64-entry list is applied to the board; any other count is logged and returned
	/// unapplied, and a missing asset returns null.
	/// </summary>
	private string[] LoadPuzzleLayout(string filename = "TutorialPuzzle0")
	{
		TextAsset textAsset = Resources.Load<TextAsset>(filename);
		string[] gemData = null;
		if (textAsset != null)
		{
			gemData = textAsset.text.Replace("\n", string.Empty).Replace("\r", string.Empty).Trim(new char[]
			{
				','
			}).Split(new char[]
			{
				','
			});
			if (gemData.Length == 64)
			{
				LoadPuzzleLayout(gemData, filename);
				return gemData;
			}
			Debug.LogError(string.Format("PuzzleLayout({0}) is not valid. GemCount = {1}", filename, gemData.Length));
		}
		return gemData;
	}

	/// <summary>
	/// Tutorial battles, or a null RNG, use Unity's global generator, which SetTutorialData seeds;
	/// otherwise the RNG instance is used.
	/// </summary>
	public int GetRandomRange(int min, int max)
	{
		if (UserData.IsBattleTutorial() || RNG == null)
		{
			return UnityEngine.Random.Range(min, max);
		}
		return RNG.Range(min, max);
	}

	/// <summary>
	/// Same source choice as GetRandomRange, for a value between 0 and 1.
	/// </summary>
	public float GetRandomValue()
	{
		return (!UserData.IsBattleTutorial() && RNG != null) ? RNG.Value : UnityEngine.Random.value;
	}

	public GemColor PickRandomGemColor(bool gemBiased = false, bool ignoreGemStorm = false)
	{
		// During a gem storm outside treasure mode, the storm color can win first with its own
		// chance: the entry of PuzzleStormGemSpawnChanceArray at that color's index when the array
		// exists and covers it, else the single PuzzleStormGemSpawnChance.
		if (!ignoreGemStorm && GemStormColor != GemColor.None && !IsTreasureMode)
		{
			Features features = GWGameState.Inst.Features;
			float stormChance = (features.PuzzleStormGemSpawnChanceArray == null || (int)GemStormColor >= features.PuzzleStormGemSpawnChanceArray.Length) ? features.PuzzleStormGemSpawnChance : features.PuzzleStormGemSpawnChanceArray[(int)GemStormColor];
			if (GetRandomValue() < stormChance)
			{
				return GemStormColor;
			}
		}
		// Missing weight data falls back to the puzzle or the loot table by mode and is stored, so
		// later calls skip this step.
		if (GemWeightData == null)
		{
			GemWeightData = ((!IsTreasureMode) ? FallbackPuzzleGemWeights : FallbackLootGemWeights);
		}
		Dictionary<GemColor, int> gemWeights = null;
		// Biased draws, such as those from layout "." cells, use the initial weightings.
		if (gemBiased)
		{
			gemWeights = GemWeightData.InitialGemWeightings;
		}
		else
		{
			gemWeights = GemWeightData.GemWeightings;
		}
		int totalWeight = 0;
		foreach (KeyValuePair<GemColor, int> keyValuePair in gemWeights)
		{
			totalWeight += keyValuePair.Value;
		}
		// A weighted roulette pick: draw lies between 0 and the weight total, and each positive
		// weight is subtracted in dictionary order until draw reaches 0 or below. Example: Red 2
		// then Blue 3 gives total 5; a value of 0.5 gives draw 2.5, then 0.5 after Red and -2.5
		// after Blue, so Blue is returned.
		float draw = GetRandomValue() * (float)totalWeight;
		foreach (KeyValuePair<GemColor, int> weightEntry in gemWeights)
		{
			int value = weightEntry.Value;
			if (value > 0)
			{
				draw -= (float)value;
				if (draw <= 0f)
				{
					return weightEntry.Key;
				}
			}
		}
		// Reached when no entry brings draw to 0, for instance when every weight is 0; the first
		// key is returned.
		Dictionary<GemColor, int>.Enumerator weightEnumerator = gemWeights.GetEnumerator();
		weightEnumerator.MoveNext();
		KeyValuePair<GemColor, int> firstWeight = weightEnumerator.Current;
		return firstWeight.Key;
	}

	/// <summary>
	/// Instantiates a copy of GemPrefab under PlayArea with its transform reset to the parent's
	/// origin, unit scale and no rotation, then links it to this board through Init.
	/// </summary>
	private PuzzleGem CreateGem()
	{
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(GemPrefab.gameObject);
		gameObject.transform.parent = PlayArea.transform;
		gameObject.transform.position = Vector3.zero;
		gameObject.transform.rotation = Quaternion.identity;
		gameObject.transform.localScale = Vector3.one;
		gameObject.transform.localPosition = Vector3.zero;
		PuzzleGem component = gameObject.GetComponent<PuzzleGem>();
		component.Init(this);
		return component;
	}

	/// <summary>
	/// Maps one layout symbol, compared in upper case, to a gem color; "." draws a random color
	/// with gemBiased choosing the weights. Any symbol not listed gives GemColor.None.
	/// </summary>
	private GemColor GetGemColor(string gemChar, bool gemBiased = false)
	{
		gemChar = gemChar.ToUpper();
		switch (gemChar)
		{
		case "B":
			return GemColor.Blue;
		case "G":
			return GemColor.Green;
		case "R":
			return GemColor.Red;
		case "Y":
			return GemColor.Yellow;
		case "P":
			return GemColor.Purple;
		case "O":
			return GemColor.Brown;
		case "S":
			return GemColor.Skull;
		case "D":
			return GemColor.Doomskull;
		case "=":
			return GemColor.Block;
		case ".":
			return PickRandomGemColor(gemBiased, false);
		default:
			return GemColor.None;
		}
	}

	/// <summary>
	/// Tests cells row by row from row 0, passing the column then the row to CheckPossibleMatch.
	/// ResetMatchArrays runs before each cell so every cell's check starts from cleared arrays.
	/// With endOnceFound, it returns after the first cell that yields any match, with all of that
	/// cell's matches.
	/// </summary>
	public List<MatchData> GetPossibleMatches(bool endOnceFound = false)
	{
		List<MatchData> possibleMatches = new List<MatchData>();
		for (int i = 0; i < GRID_SIZE; i++)
		{
			for (int j = 0; j < GRID_SIZE; j++)
			{
				ResetMatchArrays();
				List<MatchData> cellMatches = CheckPossibleMatch(j, i);
				if (cellMatches.Count > 0)
				{
					possibleMatches.AddRange(cellMatches);
					if (endOnceFound)
					{
						return possibleMatches;
					}
				}
			}
		}
		return possibleMatches;
	}

	/// <summary>
	/// Each match joins the first group whose IsMatch accepts it, otherwise it starts a new group;
	/// groups keep the order in which they were created.
	/// </summary>
	public List<SingleMoveMatchData> GetPossibleSingleMoveMatches()
	{
		List<SingleMoveMatchData> singleMoveMatches = new List<SingleMoveMatchData>();
		List<MatchData> possibleMatches = GetPossibleMatches(false);
		for (int i = 0; i < possibleMatches.Count; i++)
		{
			MatchData matchData = possibleMatches[i];
			bool grouped = false;
			for (int j = 0; j < singleMoveMatches.Count; j++)
			{
				SingleMoveMatchData singleMoveMatchData = singleMoveMatches[j];
				if (singleMoveMatchData.IsMatch(matchData))
				{
					singleMoveMatchData.AddMatch(matchData);
					grouped = true;
					break;
				}
			}
			if (!grouped)
			{
				SingleMoveMatchData newMoveMatch = new SingleMoveMatchData(matchData);
				singleMoveMatches.Add(newMoveMatch);
			}
		}
		return singleMoveMatches;
	}

	/// <summary>
	/// Splits GridDimensions into 8 columns and 8 rows; with GridDimensions (800, 800), cell (2, 3)
	/// maps to (200, 300, 0).
	/// </summary>
	public Vector3 GridToWorld(Point grid)
	{
		return new Vector3(this.GridDimensions.x / 8f * (float)grid.X, (float)grid.Y * (this.GridDimensions.y / 8f));
	}

	/// <summary>
	/// Inverse of GridToWorld, flooring to the cell that contains the point: (250, 399) on an 800
	/// by 800 grid gives (2, 3). Points left of or below the origin give negative cells.
	/// </summary>
	public Vector2 WorldToGrid(float xPos, float yPos)
	{
		float x = Mathf.Floor(xPos / (this.GridDimensions.x / 8f));
		// The row counts upward with the world y value, so row 0 is the bottom of the grid, as in
		// GridToWorld.
		float y = Mathf.Floor(yPos / (this.GridDimensions.y / 8f));
		return new Vector2(x, y);
	}

	/// <summary>
	/// Calls Deselect on every gem on the board, skipping empty cells.
	/// </summary>
	private void DeselectAllGems()
	{
		for (int i = 0; i < GRID_SIZE; i++)
		{
			for (int j = 0; j < GRID_SIZE; j++)
			{
				PuzzleGem gemYX = GetGemYX(i, j);
				if (gemYX != null)
				{
					gemYX.Deselect();
				}
			}
		}
	}
}
