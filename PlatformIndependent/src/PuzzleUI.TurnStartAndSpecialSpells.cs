using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

public partial class PuzzleUI : GWMenu
{
	#region startturnvalues

	private IEnumerator StartTurnAsync(bool bUsedExtraTurn)
	{
		m_bStartTurnRunning = true;
		
		m_bExtraTurn = false;
		// Cascade counting starts at 1 for each turn. ForceSwapGems sets it back to 1 after the AI
		// swap for the same reason.
		m_nCascades = 1; // make sure this is reset to 1 when the player has made a move
		m_nLastActiveTime = Time.time;
		m_bCanShowHint = IsPlayerTurn;
		if(TutorialMenu.TutorialActive) {
			m_nShowingTutorial = 1;
		} else {
			m_nShowingTutorial = 0;
			m_pMatchToShow = null; // Find any available match to display
		}
		m_bTreasureGameExtraTurnAwarded = false;
		m_pTreasureHuntExtraTurnAt = Vector3.zero;
		
		HumanPlayer.HeroUsedWeapon = false;
		HumanPlayer.ClearManaAdded();
		AIPlayer.ClearManaAdded();

		UpdateCardCallout();

		m_bStopAICascade = false;
		m_bStupidAI = false;
		if(m_nPlayerTurn == 1 && UserData.IsBattleTutorial() == false && IsPvP == false) // On the AI's turn, possibly have the AI make a specific mistake.
		{
			// Check to see if we should end the cascade
			float fChance = (30 - UserData.Level) * 0.05f;
			// Both chances fall as UserData.Level rises. Example: level 10 gives fChance = 20 *
			// 0.05 = 1.0, so the cascade always stops, and fChance2 = 0.0. Level 30 or above gives
			// fChance <= 0, so the cascade never stops.
			float fChance2 = (10 - UserData.Level) * 0.1f;
			if(fChance2 < 0.0f && UserData.Level < 20)
			{
				// Above level 10 fChance2 is negative, so the AI would never misplay; this floor
				// keeps a 5% mistake chance through level 19. Example: level 15 gives (10 - 15) *
				// 0.1 = -0.5, which is raised to 0.05. From level 20 on it stays negative and
				// never triggers.
				fChance2 = 0.05f;
			}

			// Random.value is in [0, 1], so a chance of 1.0 or more always hits and a chance of 0
			// or less never does.
			if(UnityEngine.Random.value < fChance)
			{
				m_bStopAICascade = true;
			}
			if(UnityEngine.Random.value < fChance2)
			{
				m_bStupidAI = true;
			}
		}

		// An extra turn skips the turn banner, status effects, the storm tick and start_turn
		// traits, so these only happen once per real turn change.
		if(bUsedExtraTurn == false)
		{
			m_nTurnsInARow = 0;
			ShowNewTurn();
			ShowTurn();
			DoStatusEffects();

			// The storm does not tick on the first turn. When TickDownStorm reports that it ended,
			// the storm colour is cleared.
			if(!m_bFirstTurn && PuzzleStormController.TickDownStorm())
			{
				GemStormColor = GemColor.None;
			}

			// Allow traits to trigger at the start of the turn.
			ActivateTraits("start_turn", GetPlayer(m_nPlayerTurn), null);

			// Wait for the board to stop moving before continuing.
			while(AreGemsWaitingForDestroy() || AreGemsMoving() || AreEffectsPlaying() || GemStateCheckData.EmptySpace || CheckBoardMatches)
			{
				yield return HelperFunctions.WaitTenthSecond;
			}
	
			// On the first turn, check for a board reset before continuing.
			if(m_bFirstTurn)
			{
				// The board reset can start new gem movement. That is why a second settle wait
				// follows before battle stats are read and play goes on.
				CheckForBoardReset();

				//Initial battle stats record
				HumanPlayer.RecordStartBattleStats();
				AIPlayer.RecordStartBattleStats();

				//wait for the board to stop moving before continuing.
				while(AreGemsWaitingForDestroy() || AreGemsMoving() || AreEffectsPlaying() || GemStateCheckData.EmptySpace || CheckBoardMatches)
				{
					yield return HelperFunctions.WaitTenthSecond;
				}
			}
		}
		else if(UserData.IsBattleTutorial())
		{
			// Always display the power / mana info when starting the tutorial, no matter if it's the first round or not.
			ShowNewTurn();
			ShowTurn();
		}

		if(IsPlayerTurn && SelectedGem == null)
		{
			SetSelectedGem(GetGem(SelectedGemGrid));
		}
		SetupStartTurn();

		if(IsPlayerTurn && !IsSaltyBet) // Never display troop tutorials in salty bet mode.
		{
			ShowTroopTutorials();
		}
		
		// This counts the turn before the game-over check, so a turn that ends the game is still
		// counted.
		GetPlayer(m_nPlayerTurn).m_nTurnsTaken++; // update the number of turns the player has taken for use in Troop Intelligence
		
		if(IsTreasureMode == false)
		{
			CheckForGhostTroops();
			// A player with no troops left, or an opponent already dead, makes the game-over check
			// run. If it ends the game the coroutine exits early, so m_bStartTurnRunning stays
			// true and the AI is never started.
			if(CurrentPlayer.GetTroopsAlive(PuzzlePlayer.TroopOptions.AllTroops) <= 0 || OtherPlayer.IsDead())
			{
				CurrentPlayer.CheckEndGame();
				if(CurrentPlayer.IsDead() || OtherPlayer.IsDead())
				{
					StartCoroutine( OnGameOver() );
					yield break;
				}
			}
		}

		// START THE AI ON THIS TURN, IF IT'S ITS TURN 
		if( (m_nPlayerTurn == 1) && (!m_bGameOver) )
		{
			StartOpponentAITurn();
		}
		else
		{
			if(((GoWApplication.CHEATS && GWGameState.PlayerAIOverride) || IsSaltyBet) && m_nPlayerTurn == 0)
			{
				StartPlayerAITurn();
			}			
			else
			{
				ShowSuggestedMatch(false);
			}
		}

		// This is only cleared on the normal path. See the early yield break above.
		m_bStartTurnRunning = false;
	}

	#endregion

	#region ai

	IEnumerator DoAIMoveV1()
	{
		bool bChangeSortOrder = false;
		List<MatchData> possibleMatches = GetPossibleMatches(false);

		foreach(MatchData pMatch in possibleMatches)
		{
			// Take into account the possible weighting of the match to favor one match over another.
			foreach(Point pGrid in pMatch.Grids)
			{
				PuzzleGem pGem = GetGem(pGrid);
				if(pGem != null)
				{
					float fAIWeight = AIPlayer.GetManaWeight(pGem.GemColor);
					float fHumanWeight = HumanPlayer.GetManaWeight(pGem.GemColor);

					bool bHumanNeedsMana = HumanPlayer.NeedsManaOftype(pGem.GemColor);
					if(pGem.GemColor == GemColor.Skull)
					{
						if(m_nAISmartness == AIIntelligence.Smart && m_bStupidAI == false)
						{
							// Try to use enemy damage gems against them if possible.
							pMatch.Random += 2.5f;
						}
						else if(m_nAISmartness == AIIntelligence.Dumb || m_bStupidAI == true)
						{
							// Dumb intelligence AI won't be as suspectable to enemy damage
							pMatch.Random -= 1.0f;
						}
					}
					else if(bHumanNeedsMana)
					{
						if(m_nAISmartness == AIIntelligence.Smart && m_bStupidAI == false)
						{
							// See if we can gobble up mana types that the other guy needs to add to our own reserves.
							pMatch.Random += (fHumanWeight / 2);
						}
						else if(m_nAISmartness == AIIntelligence.Dumb || m_bStupidAI == true)
						{
							// Dumb intelligence AI won't be as suspectable to this thought process
							pMatch.Random -= 1.0f;
						}
						// This match also gives mana to ourselves.
						pMatch.Random += fAIWeight;
					}
					else
					{
						pMatch.Random += fAIWeight;
					}

					// Any gem colour that would not give the AI an extra turn switches the whole
					// list to weight ordering. Otherwise MatchData's default ordering is used and
					// the weights are ignored.
					if(!AIPlayer.IsEligibleForExtraTurn (pGem.GemColor, -1, false) && UserData.IsBattleTutorial() == false)
					{
						bChangeSortOrder = true;
						if(pMatch.Size >= 4)
						{
							// This is subtracted for every gem in the match, not once. A 4-gem
							// match loses 4 * 3.95 = 15.8, nearly one size step of 16.
							pMatch.Random -= 3.95f;	// Favor large matches less when they won't grant an extra turn.
						}
					}
				}
			}

			// Size outweighs the per-gem bonus: each extra gem adds 16. Example: a 3-match scoring
			// +2.5 has weight 50.5, and a 4-match scoring -3.95 has weight 60.05.
			pMatch.Weighting = (pMatch.Size * 16) + pMatch.Random;
		}

		if(bChangeSortOrder)
		{
			CompareMatchesByWeight c =new CompareMatchesByWeight();
			possibleMatches.Sort(c);
		}
		else
		{
			possibleMatches.Sort();
		}

		if(possibleMatches.Count > 0)
		{
			// After sorting, element 0 is the chosen move. An empty list means the AI makes no
			// move this call, and m_bStartedMove is left unchanged.
			MatchData matchToMove = possibleMatches[0];
	
			// This is the neighbour the gem swaps with. Note that Down is Y - 1 and Up is Y + 1 in
			// grid coordinates.
			Point newGrid = new Point(matchToMove.GridLoc);
			if(matchToMove.MoveDirection == MoveDirections.Down)
			{
				newGrid.Y--;
			}
			else if(matchToMove.MoveDirection == MoveDirections.Up)
			{
				newGrid.Y++;
			}
			else if(matchToMove.MoveDirection == MoveDirections.Left)
			{
				newGrid.X--;
			}
			else if(matchToMove.MoveDirection == MoveDirections.Right)
			{
				newGrid.X++;
			}
			StartCoroutine(ShowAIMoveEffect(matchToMove.GridLoc, newGrid));

			// The 0.8 s wait lets both hint effects play; the second one starts 0.4 s after the
			// first.
			yield return new WaitForSeconds(0.8f); // wait a bit for the effect to show up before we move gems into position.
			StartCoroutine(ForceSwapGems(matchToMove.GridLoc, newGrid));

			m_bStartedMove = true;
			m_bDoneHeroicEffort = false;
		}
	}

	IEnumerator ShowAIMoveEffect(Point grid1, Point grid2)
	{
		PuzzleGem gem1 = GetGem(grid1);
		if(EffectAIMatchPrefab && gem1 && gem1.Icon)
		{
			ParticleEffect.Create(EffectAIMatchPrefab, gem1.transform, gem1.Icon, gem1.Icon.depth);
		}

		yield return new WaitForSeconds(0.4f); // display the hints at different times so they match up with the first icon movement.

		PuzzleGem gem2 = GetGem(grid2);
		if(EffectAIMatchPrefab && gem2 && gem2.Icon)
		{
			ParticleEffect.Create(EffectAIMatchPrefab, gem2.transform, gem2.Icon, gem2.Icon.depth);
		}
	}

	IEnumerator ForceSwapGems(Point pGrid1, Point pGrid2)
	{
		PuzzleGem pGem1 = GetGem(pGrid1);
		PuzzleGem pGem2 = GetGem(pGrid2);

		if(pGem1 != null && pGem2 != null)
		{
			pGem1.MoveToGridPosition(pGrid2, null, GEM_MOVE_DURATION);
			pGem2.MoveToGridPosition(pGrid1, null, GEM_MOVE_DURATION);

			// The gem's own grid and the board array are both updated here, before match checks
			// run, so CheckMatch sees the swapped board.
			pGem1.SetGrid(pGrid2);
			pGem2.SetGrid(pGrid1);

			SetGem(pGem1, pGrid2);
			SetGem(pGem2, pGrid1);

			// This waits for part of the move animation before matches are checked and destroyed.
			yield return new WaitForSeconds(0.3f);
	
			// The endresult of the action is to destroy matching gems.
			bool bTriggerMatchTraits = true;
			bool[] bTriggerMatchColorTraits = GetActivateMatchManaTraitArray();
			ResetMatchArrays();
			MatchData pMatch1 = CheckMatch(pGrid1, false, pGrid2, false);
			MatchData pMatch2 = CheckMatch(pGrid2, false, pGrid1, false);

			DestroySwapGemMatches(pMatch1, pMatch2, pGrid1, pGrid2, ref bTriggerMatchTraits, ref bTriggerMatchColorTraits);
			m_nCascades = 1;
			PlaySound("Sounds/FX/Cascade1");
		}
	}

	#endregion

	public void PlayBounceGemSound()
	{
		StartCoroutine( DoPlayBounceGemSound() );
	}

	IEnumerator DoPlayBounceGemSound()
	{
		// Only one stop-gem sound plays at a time. Calls made while one is playing are dropped,
		// not queued.
		if(BounceGemSoundPlaying == true)
		{
			// Don't overlap this sound, background it and let it be.
			yield break;
		}
		BounceGemSoundPlaying = true;
		yield return SoundManager.Inst.PlayByPath("Sounds/FX/StopGem" + m_nStopGemSound) ;
		// This cycles through sound variants 0 to 3. Example: 3 becomes (3 + 1) % 4 = 0.
		m_nStopGemSound = (m_nStopGemSound + 1) % 4; ;
		BounceGemSoundPlaying = false;
	}

	#region Special Spells


	/// <summary>
	/// Destroy a number of gems randomly using the nType1 parameter.
	/// </summary>
	/// <param name="nIncludedGrids">==> Allows us to exclude certain grid points from even being used. (Use for gem storm logic/selection)</param>
	public void DestroyGemsOfType(int nAmount, bool[][] nIncludedGrids, GemColor nType1=GemColor.None, GemColor nType2=GemColor.None, bool bGiveEffect = true, PuzzleSpell.SpellEffect nShowEffect = PuzzleSpell.SpellEffect.None, bool bIncludeSubtypes = true, PuzzleTroop pDestroyer = null )
	{
		// Destroy a number of gems randomly using the nType1 parameter.
		
		// Add all gem surrounding grids 
		List<PuzzleSpell.TargetData> cGridPool = new List<PuzzleSpell.TargetData>();
		
		// The board is 8x8. i is the row (Y) and j is the column (X), matching GetGemYX(y, x).
		for(int i = 0; i < GRID_SIZE; i++)
		{
			for(int j = 0; j < GRID_SIZE; j++)
			{
				PuzzleGem pGem = GetGemYX(i,j);
				System.Func<GemColor, bool> CheckTypes = compareColor =>
				{
					if(pGem != null)
					{
						if( (pGem.GemColor == compareColor) ||
							(bIncludeSubtypes && GemColorFunctions.IsSubtypeGemOf(pGem.GemColor, compareColor))) 
						{
							return true;
						}
					}
					return false;
				};

				if(pGem != null) 
				{
					// nType1 == None means any gem qualifies, whatever nType2 is.
					if(CheckTypes(nType1) || CheckTypes(nType2) || nType1 == GemColor.None)
					{
						// nIncludedGrids is indexed [row][column]. When it is not null it must be
						// 8x8.
						if(nIncludedGrids == null || nIncludedGrids[i][j]) // If we included all gems, or the list has this gem as an inclusion, add it to the list of potential grids to be used.
						{
							cGridPool.Add(new PuzzleSpell.TargetData(){nGridX = j, nGridY = i, fRandom = UnityEngine.Random.value});
						}
					}
				}
			}
		}

		// Sorting 
		cGridPool.Sort(new Comparison<PuzzleSpell.TargetData>( (a, b) => a.fRandom.CompareTo(b.fRandom) ));

		// Shorten the number of items in our list if necesary
		if(cGridPool.Count > nAmount)
		{
			// Random values sort ascending, so taking the first nAmount entries picks nAmount gems
			// at random. If fewer gems qualify, all of them are used.
			cGridPool = cGridPool.GetRange(0, nAmount); // Should only store grids that we add into the board.
		}

		// Destroy the gems at the following points

		// Grab a list of all gems that we need to destroy for chain explosions.
		List<PuzzleGem> cGemsToDestroy = new List<PuzzleGem>();
		foreach(PuzzleSpell.TargetData checkGrid in cGridPool)
		{
			List<PuzzleGem> cGemsThatWillExplode = new List<PuzzleGem>();
			PuzzleGem pTargetDestroy = GetGemYX(checkGrid.nGridY, checkGrid.nGridX);
			if(pTargetDestroy != null && GemColorFunctions.ExplodesOnMatch(pTargetDestroy.GemColor))
			{
				// Add all exploding gems encapsulated by this grid so that we add them to our list of gems to destroy
				GetExplodingGemsRecursively(pTargetDestroy, ref cGemsThatWillExplode, null, 1);
				foreach(PuzzleGem pExplosionGem in cGemsThatWillExplode)
				{
					if(!cGemsToDestroy.Contains(pExplosionGem))
					{
						cGemsToDestroy.Add(pExplosionGem);
					}
				}
			}
		}

		// Gems caught in a chain explosion are added beyond nAmount. The final count can therefore
		// exceed nAmount, but a grid is never listed twice.
		foreach(PuzzleGem pExplodeGem in cGemsToDestroy)
		{
			if(!cGridPool.Exists(checkGem => checkGem.nGridX == pExplodeGem.Grid.X && checkGem.nGridY == pExplodeGem.Grid.Y))
			{
				cGridPool.Add(new PuzzleSpell.TargetData(){nGridX = pExplodeGem.Grid.X, nGridY = pExplodeGem.Grid.Y, fRandom = UnityEngine.Random.value});
			}
		}

		int[] nManaAdded = new int[9];
		foreach(PuzzleSpell.TargetData checkGrid in cGridPool)
		{
			if(bGiveEffect)
			{
				// Track all mana added by this destruction. Does NOT count items that have an additional trait (Defend, attack, etc..)
				PuzzleGem pThisGem = GetGemYX(checkGrid.nGridY, checkGrid.nGridX);
				// Mana is indexed by GemColor cast to int, which assumes the enum values fit in 0
				// to 8.
				nManaAdded[(int)pThisGem.GemColor] += pThisGem.GetManaAmount( false );
				if(GemColorFunctions.IsDamageGemType(pThisGem.GemColor))
				{
					SetDamageOrigin(GridToWorld(pThisGem.Grid));
				}
				else
				{
					AddToManaOrigin(pThisGem);
				}
			}
			DestroyGemAt(checkGrid.nGridX, checkGrid.nGridY);
		}
		AdjustPlayerMana(m_nPlayerTurn, nManaAdded, true, false, pDestroyer);
		if(pDestroyer != null)
		{
			// Add stats for destroying this gem!
			pDestroyer.TroopStats.AddToStat(PuzzleTroop.TroopStatType.GemsDestroyed, cGridPool.Count);
		}

		if(nShowEffect == PuzzleSpell.SpellEffect.ExplodeRow && cGridPool.Count > 0)
		{
			PlaySound("Sounds/FX/Explosion");
			StartScreenShake(ShakeAmount.Large, 0f);
			// This reads cGridPool[0], so it needs at least one gem to have been destroyed.
			ShowExplodeRow(cGridPool[0]);
		}
	}

	#endregion

	/// <summary>
	/// Explodes a number of randomly chosen gems of the given types, including any chain explosions.
	/// </summary>
	/// <param name="nAmount">How many gems to explode.</param>
	/// <param name="nIncludedGrids">Restricts which grid points may be chosen (null = all).</param>
	/// <param name="nType1">Contains gems of this type only (default = no exclusions)</param>
	/// <param name="nType2">Contains gems of this type only (default = no exclusions)</param>
	public Coroutine ExplodeGemsOfType(int nAmount, bool[][] nIncludedGrids, GemColor nType1=GemColor.None, GemColor nType2=GemColor.None, bool bGiveEffect = true, bool bIncludeSubtypes = true, int playerIndex = -1, PuzzleTroop pExplosionCause = null)
	{
		return StartCoroutine(ExplodeGemsOfTypeAsync(nAmount, nIncludedGrids, nType1, nType2, bGiveEffect, bIncludeSubtypes, playerIndex, pExplosionCause));
	}
	/// <summary>
	/// Explodes a number of randomly chosen gems of the given types, including any chain explosions.
	/// </summary>
	/// <param name="nAmount">How many gems to explode.</param>
	/// <param name="nIncludedGrids">Restricts which grid points may be chosen (null = all).</param>
	/// <param name="nType1">Contains gems of this type only (default = no exclusions)</param>
	/// <param name="nType2">Contains gems of this type only (default = no exclusions)</param>
	public IEnumerator ExplodeGemsOfTypeAsync(int nAmount, bool[][] nIncludedGrids, GemColor nType1=GemColor.None, GemColor nType2=GemColor.None, bool bGiveEffect = true, bool bIncludeSubtypes = true, int playerIndex = -1, PuzzleTroop pExplosionCause = null)
	{
		// Allow all gems of the given type (and death gems that are array adjacent) to explode and give it's mana (or damage) back to the correct places.

		// Add all gem surrounding grids 
		List<PuzzleSpell.TargetData> cGridPool = new List<PuzzleSpell.TargetData>();
		// Create the prerequisite arrays.

		bool[][] bSurroundingGemsToDestroy = new bool[GRID_SIZE][];
		bool[][] bDestroyedGems = new bool[GRID_SIZE][];
		for(int i = 0; i < GRID_SIZE; i++)
		{
			bSurroundingGemsToDestroy[i] = new bool[GRID_SIZE];
			bDestroyedGems[i] = new bool[GRID_SIZE];
			for(int j = 0; j < GRID_SIZE; j++)
			{
				bDestroyedGems[i][j] = false;
				bSurroundingGemsToDestroy[i][j] = false;
				PuzzleGem pGem = GetGemYX(i,j);
				System.Func<GemColor, bool> CheckTypes = compareColor =>
				{
					// Unlike DestroyGemsOfType, this lambda does not check pGem for null. It must
					// only be called inside the null check below.
					if( pGem.GemColor == compareColor || 
						(bIncludeSubtypes && GemColorFunctions.IsSubtypeGemOf(pGem.GemColor, compareColor))) 
					{
						return true;
					}
					return false;
				};

				if(pGem != null) 
				{
					if(CheckTypes(nType1) || CheckTypes(nType2) || nType1 == GemColor.None)
					{
						// If we included all gems, or the list has this gem as an inclusion, add it to the list of potential grids to be used.
						if(nIncludedGrids == null || nIncludedGrids[i][j])
						{
							cGridPool.Add(new PuzzleSpell.TargetData(){nGridX = j, nGridY = i, fRandom = UnityEngine.Random.value});
						}
					}
				}
			}
		}

		// Sorting 
		cGridPool.Sort(new Comparison<PuzzleSpell.TargetData>( (a, b) => a.fRandom.CompareTo(b.fRandom) ));

		// Shorten the number of items in our list if necesary
		int nGemsToDestroy = nAmount > cGridPool.Count ? cGridPool.Count : nAmount;
		if(cGridPool.Count > nGemsToDestroy)
		{
			cGridPool.RemoveRange(nGemsToDestroy, cGridPool.Count - nGemsToDestroy); // Should only store grids that we add into the board.
		}

		// BoardExplosion
		StartScreenShake(ShakeAmount.Large);
		int nSkullDamage = 0;
		List<List<PuzzleGem>> DestroyedGems = new List<List<PuzzleGem>>(nGemsToDestroy);
		int[] nManaCollected = new int[9];
		List<PuzzleGem> cChainExplosionGems = new List<PuzzleGem>();
		int nChainExplosionCount = 0;

		for(int i = 0; i < nGemsToDestroy; i++)
		{
			int nNextGrid = cGridPool[i].nGridX;
			int nNextRow = cGridPool[i].nGridY;
			PuzzleGem pThisGem = GetGem(new Point(nNextGrid, nNextRow));

			if(pThisGem == null)
			{
				continue;
			}

			// DestroyedGems starts empty, with capacity only. Skipped null grids leave no entry,
			// so later indices may be out of step with i.
			if(i < DestroyedGems.Count)
			{
				DestroyedGems[i] = new List<PuzzleGem>();
			}
			else
			{
				DestroyedGems.Add(new List<PuzzleGem>());
			}

			List<PuzzleGem> cThisLine = DestroyedGems[i];

			GetExplodingGemsNonRecursively( pThisGem, ref cThisLine, ref cChainExplosionGems, 1);

			// Queue any newly found chain explosions so that this loop handles them as well.
			for(int nChain = nChainExplosionCount; nChain < cChainExplosionGems.Count; nChain++)
			{
				nGemsToDestroy++;
				// Chain gems found for this grid are added to the end of the pool, and the loop
				// bound grows to include them.
				cGridPool.Add(new PuzzleSpell.TargetData(cChainExplosionGems[nChain]));
			}
			nChainExplosionCount = cChainExplosionGems.Count;

			// Need to add gems that have surrounding explodes to this grid, and no duplicates. (Go backwards through the list to do so)
			for(int surroundingGems = cThisLine.Count - 1; surroundingGems >= 0; surroundingGems--)
			{
				PuzzleGem pExplodeGem = cThisLine[surroundingGems];
				if(pExplodeGem == null)
				{
					continue;
				}

				// Don't interfere if this gem has already marked this grid as destroyed, we just need to ensure it's destroyed too.
				if(!bSurroundingGemsToDestroy[pExplodeGem.Grid.Y][pExplodeGem.Grid.X] && bGiveEffect && !pExplodeGem.Used && !pExplodeGem.MarkedForDestroy && !pExplodeGem.Matched)
				{
					// Create new mana for each gem, so that the mana can have the cumulative effect.
					nManaCollected[(int)pExplodeGem.GemColor] += pExplodeGem.GetManaAmount( false );
					if(GemColorFunctions.IsDamageGemType(pExplodeGem.GemColor))
					{
						// Damage gems count as skull damage instead of mana
						nSkullDamage += pExplodeGem.GetManaAmount( false );
						// Damage gems are first added to the mana array and then taken out again.
						// They end up only in nSkullDamage.
						nManaCollected[(int)pExplodeGem.GemColor] -= pExplodeGem.GetManaAmount( false );
					}

					pExplodeGem.MarkUsed();

				}
				else
				{
					if(bGiveEffect)
					{
						// Mana will be given to us elsewhere (in the main explosion pass)
						cThisLine.RemoveAt(surroundingGems); // We'll need this gem to explode, but it won't be part of the destroy function.
					}
				}
				bSurroundingGemsToDestroy[pExplodeGem.Grid.Y][pExplodeGem.Grid.X] = true;
			}
		}

		// Add some time to our movement so that the gems can "all" breath.
		EffectsPlaying(Mathf.Max(nGemsToDestroy * 0.03f, 0.25f));

		// Copy this routine's mana total list in order to keep track of gems being created and given back to the creator over the whole
		// course of the explosion.
		int[] nManaCollectedTracker = new int[nManaCollected.Length];
		int[] nManaGivenTracker = new int[nManaCollected.Length];

		for(int i = 0; i < nManaCollected.Length; i++)
		{
			// Mana is scaled once here. The tracker copies keep the scaled totals so they can be
			// checked against what is given out.
			nManaCollected[i] = GetEconomyScaledExplosionMana(nManaCollected[i]);
			nManaCollectedTracker[i] = nManaCollected[i];
			nManaGivenTracker[i] = 0;
		}

		int[] nManaCollectedFromExplosion = new int[9];
		int gemIndex = 0;
		int nGemsExploded = 0;
		for(int i = 0; i < nGemsToDestroy; i++)
		{
			foreach(PuzzleGem pGem in DestroyedGems[i])
			{
				if(pGem != null)
				{	
					if(GemColorFunctions.IsManaGemType(pGem.GemColor))
					{
						gemIndex = (int)pGem.GemColor;

						// Track all mana added by this destruction. Does NOT count items that have an additional trait (Defend, attack, etc..)
						if(nManaCollected[gemIndex] > 0)
						{
							// Raw per-gem amounts are taken out of the scaled total as long as
							// some remains. Whatever is left is paid out on the last pass, so the
							// total given equals the scaled total.
							nManaCollected[gemIndex] -= pGem.GetManaAmount( false );
							nManaCollectedFromExplosion[gemIndex] += pGem.GetManaAmount( false );
							nManaGivenTracker[gemIndex] += pGem.GetManaAmount( false );
							AddToManaOrigin(pGem);
						}
					}
					else
					{
						SetDamageOrigin(GridToWorld(pGem.Grid));
					}

					DestroyGem(pGem);
					nGemsExploded++;
				}
			}

			// On the last pass every remaining positive balance is given out. This is what lets
			// the check below pass even when scaling made the total differ from the raw sum.
			if(i == (nGemsToDestroy - 1)) // On the last loop, dump the leftover mana and ensure that it will be given off.
			{
				for(int nColor = 0; nColor < nManaCollected.Length; nColor++)
				{
					if(nManaCollected[nColor] > 0)
					{
						nManaCollectedFromExplosion[nColor] += nManaCollected[nColor];
						nManaGivenTracker[nColor] += nManaCollected[nColor];
						
						nManaCollected[nColor] = 0;
					}
				}
			}
			
			// Give mana, with floaters, and animate that.
			if(DestroyedGems[i].Count > 0 || HelperExtensions.CountUpValues(nManaCollectedFromExplosion) > 0)
			{
				int nThisGridX = cGridPool[i].nGridX;
				int nThisGridY = cGridPool[i].nGridY;
				ShowExplosion(nThisGridX, nThisGridY);

				AdjustPlayerMana(playerIndex >= 0 ? playerIndex : m_nPlayerTurn, nManaCollectedFromExplosion, true, false, pExplosionCause);

				// PLAY THE REGULAR SMALL EXPLOSION SOUND FX EVERY 20 GEMS WE EXPLODE
				if(i % 20 == 0)
				{
					PlaySound("Sounds/FX/Explosion");
				}
				for(int j = 0; j < nManaCollectedFromExplosion.Length; j++)
				{
					nManaCollectedFromExplosion[j] = 0;
				}

				yield return new WaitForSeconds(0.03f);
			}
		}

		// Give mana from skulls
		if(nSkullDamage > 0)
		{
			// Skulls are applied as one lump at the end. The leftover values are all 0 after the
			// last pass, so only the skull slot carries a value here.
			nManaCollected[(int)GemColor.Skull] = nSkullDamage;
			AdjustPlayerMana(playerIndex >= 0 ? playerIndex : m_nPlayerTurn, nManaCollected, true, false, pExplosionCause);
		}

		// Make sure that the mana given equals the mana lost.
		for(int i = 0; i < nManaCollectedTracker.Length; i++)
		{
			if(GemColorFunctions.IsManaGemType((GemColor)i))
			{
				if(nManaCollectedTracker[i] != nManaGivenTracker[i])
				{
					Debug.LogError("Our mana collected tracking number " + nManaCollectedTracker[i] + " does not match our mana given tracking number " + nManaGivenTracker[i] + " for color: " + (GemColor)i);
				}
			}
		}

		if(pExplosionCause != null)
		{
			// Track the number of gems exploded.
			pExplosionCause.TroopStats.AddToStat(PuzzleTroop.TroopStatType.GemsExploded, nGemsExploded);
		}
	}

	/// <summary>
	/// Destroys a number of gems randomly and creates another type in its place.
	/// </summary>
	public int ConvertGemsOfType(int nAmount, bool[][] nIncludedGrids, GemColor nTypeToConvert=GemColor.None, GemColor nTypeToCreate=GemColor.None, float fDelay = -1f, bool bIncludeSubtypes = true, bool skipUiUpdate = false)
	{
		return ConvertGemsOfType(nAmount, nIncludedGrids, new GemColor[]{nTypeToConvert}, new GemColor[]{nTypeToCreate}, fDelay, bIncludeSubtypes, skipUiUpdate);
	}

	/// <summary>
	/// skipUiUpdate converts every gem at once and does not hold the board for the conversion
	/// effects.
	/// </summary>
	public int ConvertGemsOfType(int nAmount, bool[][] nIncludedGrids, GemColor[] nTypeToConvert, GemColor[] nTypeToCreate, float fDelay = -1f, bool bIncludeSubtypes = true, bool skipUiUpdate = false)
	{
		// Add all gem surrounding grids 
		List<PuzzleSpell.TargetData> cGridPool = new List<PuzzleSpell.TargetData>();
		List<GemColor> cConvertList = new List<GemColor>(nTypeToConvert);
		List<GemColor> cCreateList = new List<GemColor>(nTypeToCreate);

		for(int i = 0; i < GRID_SIZE; i++)
		{
			for(int j = 0; j < GRID_SIZE; j++)
			{
				PuzzleGem pGem = GetGemYX(i,j);
				Predicate<GemColor> CheckTypes = color =>
				{
					return (color == pGem.GemColor || 
					(bIncludeSubtypes && GemColorFunctions.IsSubtypeGemOf(pGem.GemColor, color)));
				};

				if(pGem != null) 
				{
					if(cConvertList.Exists(CheckTypes) || cConvertList.Contains(GemColor.None))
					{
						// Don't convert gems to the same exact color
						if( cCreateList.Count > 1 || !cCreateList.Contains(pGem.GemColor))
						{
							// If we included all gems, or the list has this gem as an inclusion, add it to the list of potential grids to be used.
							if(nIncludedGrids == null || nIncludedGrids[i][j])
							{
								// Gems already in their destroy animation are left out so they are
								// not converted as they vanish.
								if(pGem.DoingDestroyAnimation == false)
								{
									cGridPool.Add(new PuzzleSpell.TargetData(){nGridX = j, nGridY = i, fRandom = UnityEngine.Random.value});
								}
							}
						}
					}
				}
			}
		}

		// Weight against gem spamming after a few turns in a row, to avoid gem-spam looping
		if(m_nTurnsInARow > 0 && cCreateList.Count > 0)
		{
			// Candidates that would create a new match of a spammed colour get higher random
			// values. Since the sort is ascending, this makes them less likely to be picked, and
			// the effect grows with m_nTurnsInARow.
			AdjustForGemSpamLooping(ref cGridPool, cCreateList, m_nTurnsInARow);
		}

		// Sorting
		cGridPool.Sort(new Comparison<PuzzleSpell.TargetData>((a, b) => a.fRandom.CompareTo(b.fRandom)));

		// Shorten the number of items in our list if necesary
		int nResult = Mathf.Min(nAmount, cGridPool.Count);
		// skipUiUpdate converts every gem at once.
		if (skipUiUpdate)
			fDelay = 0f;
		for(int i = 0; i < nResult; i++)
		{
			// A negative fDelay means each gem gets its own random delay between 0 and 0.5 s.
			float fTempDelay = fDelay < 0f ? UnityEngine.Random.value / 2f : fDelay;
			ConvertGemAt(cGridPool[i].nGridX, cGridPool[i].nGridY, cCreateList, fTempDelay);
		}
		if (!skipUiUpdate)
		{
			EffectsPlaying(1f);
		}
		return nResult;
	}

	private void AdjustForGemSpamLooping(ref List<PuzzleSpell.TargetData> pGridPool, List<GemColor> typesToStopSpam, int numTurnsTaken)
	{
		//Look at all of the gridpool spots that can potentually be matcched by the convert function.
		float fDelay = m_nPlayerTurn == 0 ? GWGameState.Inst.Features.GemSpamDenyTurn_Weighting : GWGameState.Inst.Features.GemSpamDenyTurn_Weighting_AI;

		// Check for cascading grids.
		for(int i = 0; i < pGridPool.Count; i++)
		{
			int nGridX = pGridPool[i].nGridX;
			int nGridY = pGridPool[i].nGridY;
			int nLeftGridX, nRightGridX, nThirdGridX, nUpGridY, nDownGridY, nThirdGridYorX;
			PuzzleGem pGem1, pGem2, pGem3;

			//check for match 3s
			for(int j = 0; j < lookupArray_match3.Length; j++)
			{
				nLeftGridX = nGridX + lookupArray_match3[j][0].X;
				nRightGridX = nGridX + lookupArray_match3[j][1].X;
				nUpGridY = nGridY + lookupArray_match3[j][0].Y;
				nDownGridY = nGridY + lookupArray_match3[j][1].Y;

				//pull up the gems
				pGem1 = GetGemYX(nUpGridY, nLeftGridX);
				pGem2 = GetGemYX(nDownGridY, nRightGridX);
				if( pGem1 != null && pGem2 != null && 
					pGem1.GemColor == pGem2.GemColor && 
					typesToStopSpam.Contains(pGem1.GemColor))
				{
					// The match-3 penalty scales with GEM_MOVE_DURATION and the match-4 penalty
					// with 0.3. Both are multiplied by turns in a row and the feature weighting.
					pGridPool[i].fRandom += GEM_MOVE_DURATION * numTurnsTaken * fDelay; //adjusts the weight by a constant factor depending on how many times you've done it.
				}
			}
			//check for match 4s
			for(int j = 0; j < lookupArray_match4.Length; j++)
			{
				nLeftGridX = nGridX + lookupArray_match4[j][0].X;
				nRightGridX = nGridX + lookupArray_match4[j][1].X;
				nThirdGridX = nGridX + lookupArray_match4[j][2].X;
				nUpGridY = nGridY + lookupArray_match4[j][0].Y;
				nDownGridY = nGridY + lookupArray_match4[j][1].Y;
				nThirdGridYorX = nGridY + lookupArray_match4[j][2].Y;

				//pull up the gems
				pGem1 = GetGemYX(nUpGridY, nLeftGridX);
				pGem2 = GetGemYX(nDownGridY, nRightGridX);
				pGem3 = GetGemYX(nThirdGridYorX, nThirdGridX);
				if( pGem1 != null && pGem2 != null && pGem3 != null &&
					pGem1.GemColor == pGem2.GemColor && pGem2.GemColor == pGem3.GemColor &&
					typesToStopSpam.Contains(pGem1.GemColor))
				{
					pGridPool[i].fRandom += 0.3f  * numTurnsTaken * fDelay; //adjusts the weight by a constant factor depending on how many times you've done it.
				}
			}
		}
	}

	/// <summary>
	/// Destroys a row randomly, from top to bottom or left to right.
	/// </summary>
	/// <param name="nAmount">How many rows to destroy.</param>
	public void DestroyRow(int nAmount, bool bGiveEffect = true, PuzzleTroop pDestroyer = null)
	{
		// Add all gem surrounding grids 
		List<PuzzleSpell.TargetData> cGridPool = new List<PuzzleSpell.TargetData>();

		for(int i = 0; i < GRID_SIZE; i++)
		{
			int nGemsInRow = 0;
			for(int j = 0; j < GRID_SIZE; j++)
			{
				PuzzleGem pGem = GetGemYX(i,j);
				if(pGem != null) 
				{
					nGemsInRow++;
				}
			}
			// Rows with fewer gems sort first. The random fraction below 1 only breaks ties
			// between rows with equal counts.
			cGridPool.Add(new PuzzleSpell.TargetData(){nGridY = i, fRandom = nGemsInRow + UnityEngine.Random.value});
		}

		// Sorting 
		cGridPool.Sort(new Comparison<PuzzleSpell.TargetData>( (a, b) => a.fRandom.CompareTo(b.fRandom) ));

		// Destroy the gems at the following points
		int nGemsExploded = nAmount > cGridPool.Count ? cGridPool.Count : nAmount; // Clamp to not exceed the maximum possible list about, although it shouldn't matter since they are empties.

		int[] nManaAdded = new int[9];
		int nGemsDestroyed = 0;
		for(int nRow = 0; nRow < nGemsExploded; nRow++)
		{
			int nDestroyRow = cGridPool[nRow].nGridY;
			for(int nDestGemInRow = 0; nDestGemInRow < GRID_SIZE; nDestGemInRow++)
			{
				PuzzleGem pGem = GetGemYX(nDestroyRow, nDestGemInRow);
				if(pGem != null)
				{
					if(bGiveEffect)
					{
						// Track all mana added by this destruction. Does NOT count items that have an additional trait (Defend, attack, etc..)
						nManaAdded[(int)pGem.GemColor] += pGem.GetManaAmount( false );
					}
					if(pGem.GemColor == GemColor.Skull)
					{
						// If it's a skull gem, show that it's more destructive than normal.
						SetDamageOrigin(GridToWorld(pGem.Grid));
					}
					else
					{
						AddToManaOrigin(pGem);
					}
				}
				// Destruction and the count run for every cell, even empty ones, so nGemsDestroyed
				// is always 8 per row.
				DestroyGemAt(nDestGemInRow, nDestroyRow);
				nGemsDestroyed++;
			}
		}

		if(pDestroyer != null)
		{
			pDestroyer.TroopStats.AddToStat(PuzzleTroop.TroopStatType.GemsDestroyed, nGemsDestroyed);
		}
		AdjustPlayerMana(m_nPlayerTurn, nManaAdded, true, false, pDestroyer);
	}

	/// <summary>
	/// Destroys a column randomly, from top to bottom or left to right.
	/// </summary>
	/// <param name="nAmount">How many columns to destroy.</param>
	public void DestroyColumn(int nAmount, bool bGiveEffect = true, PuzzleTroop pDestroyer = null)
	{
		// Add all gem surrounding grids 
		List<PuzzleSpell.TargetData> cGridPool = new List<PuzzleSpell.TargetData>();

		for(int i = 0; i < GRID_SIZE; i++)
		{
			int nGemsInRow = 0;

			for(int j = 0; j < GRID_SIZE; j++)
			{
				// Here i is the column and j is the row, which is the transpose of the row
				// version.
				PuzzleGem pGem = GetGemYX(j,i);
				if(pGem != null) 
				{
					nGemsInRow++;
				}
			}

			cGridPool.Add(new PuzzleSpell.TargetData(){nGridX = i, fRandom = nGemsInRow + UnityEngine.Random.value});
		}

		// Sorting 
		cGridPool.Sort(new Comparison<PuzzleSpell.TargetData>( (a, b) => a.fRandom.CompareTo(b.fRandom) ));

		// Destroy the gems at the following points
		int nGemsExploded = nAmount > cGridPool.Count ? cGridPool.Count : nAmount; // Clamp to not exceed the maximum possible list about, although it shouldn't matter since they are empties.

		int[] nManaAdded = new int[9];
		int nGemsDestroyed = 0;
		for(int nColumn = 0; nColumn < nGemsExploded; nColumn++)
		{
			int nDestroyColumn = cGridPool[nColumn].nGridX;
			for(int nDestGemInColumn = 0; nDestGemInColumn < GRID_SIZE; nDestGemInColumn++)
			{
				PuzzleGem pGem = GetGemYX(nDestGemInColumn, nDestroyColumn);
				if(pGem != null)
				{
					if(pGem != null)
					{
						if(bGiveEffect)
						{
							// Track all mana added by this destruction. Does NOT count items that have an additional trait (Defend, attack, etc..)
							nManaAdded[(int)pGem.GemColor] += pGem.GetManaAmount( false );
						}
						if(pGem.GemColor == GemColor.Skull)
						{
							// If it's a skull gem, show that it's more destructive than normal.
							SetDamageOrigin(GridToWorld(pGem.Grid));
						}
						else
						{
							AddToManaOrigin(pGem);
						}
					}
					// Unlike DestroyRow, destruction and the count only happen for cells that hold
					// a gem.
					DestroyGemAt(nDestroyColumn, nDestGemInColumn); // Not using Point helper goes x then y in arguments
					nGemsDestroyed++;
				}
			}
		}
		if(pDestroyer != null)
		{
			pDestroyer.TroopStats.AddToStat(PuzzleTroop.TroopStatType.GemsDestroyed, nGemsDestroyed);
		}
		AdjustPlayerMana(m_nPlayerTurn, nManaAdded, true, false, pDestroyer);
	}
}
