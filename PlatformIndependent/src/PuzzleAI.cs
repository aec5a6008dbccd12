/*
 * Scores every move the AI side could make this turn, both gem swaps and castable spells, and
 * keeps them in MovesAvailable for the caller to pick from. CalculateWeighting is the entry point
 * and runs as a coroutine. It picks an AIWeighting, clears earlier state, snapshots living troops
 * and works out per-colour gem weights, then scores each possible swap in AddMatchData. It then
 * scores each spell per candidate target in AddSpellData, gives every move a random factor and
 * sorts. Spell scoring runs step by step through GetSpellStepWeighting, and the board-area helpers
 * build a shape stencil and slide it over the board. GetBestMove, GetWorstMove and GetRandomMove
 * only return something after a CalculateWeighting run has filled the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An instance can be reused across turns, because each CalculateWeighting call runs ResetValues,
/// which clears the previous move list and both troop snapshots before anything new is added.
/// </summary>
public class PuzzleAI
{
    /// <summary>
    /// Used as the starting "best so far" value in GetBestGemColorFromWeightings and AnalyseBoard,
    /// so that any real weight, even a negative one, beats it on the first comparison.
    /// </summary>
    private const int DO_NOT_CAST_SPELL = int.MinValue;

	/// <summary>
	/// Filled by CalculateWeighting with match moves and spell moves, then sorted. Each Get...Move
	/// method removes the move it returns, so calling them again yields successive moves until the
	/// list is empty and null comes back.
	/// </summary>
	public List<AIBaseMove> MovesAvailable = new List<AIBaseMove>();
	/// <summary>
	/// One multiplier per gem colour index, rebuilt in InitVariables from the player's stored
	/// preferences. A value of 1 leaves the colour's weight unchanged.
	/// </summary>
	public float[] UserSelectedGemMatchWeighting;
	
	/// <summary>
	/// Nine weights indexed by (int)GemColor. ResetValues sets the base value, and InitVariables
	/// then adds troop-need bonuses and scales each entry by UserSelectedGemMatchWeighting. Storm
	/// scoring, best-colour picks and match scoring all read these entries.
	/// </summary>
	private int[] gemMatchWeighting = new int[9];
	/// <summary>
	/// Troops with IsDead false and health above zero, in team order, captured once per
	/// CalculateWeighting. Index 0 is therefore the frontmost living troop, which several scoring
	/// rules treat as the "front" ally or enemy.
	/// </summary>
	private List<PuzzleTroop> ourAliveTroops = new List<PuzzleTroop>();
	private List<PuzzleTroop> theirAliveTroops = new List<PuzzleTroop>();

	private PuzzleUI puzzleUI;
	private PuzzlePlayer currentPlayer;
	private PuzzlePlayer otherPlayer;

	/// <summary>
	/// The range from which each move's Random factor is drawn at the end of CalculateWeighting.
	/// InitVariables starts from the weighting's values and then widens or narrows the range by
	/// level, difficulty and win streak.
	/// </summary>
	private float RandomMultiplierMin;
	private float RandomMultiplierMax;
	private AIWeighting chosenWeighting;

	private bool isTutorialBattle;

	// Stateful
	private int lastCountAmount;
	/// <summary>
	/// Together with lastCountAmount, this holds state shared by the steps of one spell evaluation.
	/// The first board-targeting step caches its chosen area here, and later steps reuse it.
	/// AddSpellData clears both before each candidate target, and the cached area is handed to the
	/// resulting AISpellMove.
	/// </summary>
	private BoardSpellArea spellBoardTargetSpellArea;
	
	/// <summary>
	/// Tuning values for move scoring, supplied by the economy model's GetAIWeighting. In spell
	/// scoring BaseSpellStep, PositiveSpellStep and ExcellentSpellStep act as small, medium and
	/// large increments, while BaseSpell is the starting score of every spell before its steps are
	/// added.
	/// </summary>
	public class AIWeighting
	{
		public string Name;

		/// <summary>
		/// Multiplies attack in GetTroopCombinedStat and mana in ManaBurn scoring, so with the
		/// default of 2 a troop with 6 attack contributes 12.
		/// </summary>
		public int AttackStatMultiplier = 2;
		// These values have been scaled by 2 because 1000 would always win over and over from SkullMatch if damage is 10
		public int ManaGemMatch = 1000;
		public int SkullMatch = 5000;
		public int DoomskullMatchBonusPerGem = 20;
		public int OurTroopManaAdd = 2000;
		public int TheirTroopManaAdd = 1000;
		public int FourOfAKindMatch = 6000;
		public int FiveOfAKindMatch = 12000;
		/// <summary>
		/// Every spell evaluation starts from this total, so the steps only need to add or subtract
		/// from a score already comparable to a mana match.
		/// </summary>
		public int BaseSpell = 4000;
		public int BaseSpellStep = 10;
		public int PositiveSpellStep = 300;
		public int ExcellentSpellStep = 1000;
		/// <summary>
		/// Range of the random score given to a step type no branch recognises, and also added when
		/// scoring a step throws.
		/// </summary>
		public int UnknownSpellStepMin = 10;
		public int UnknownSpellStepMax = 600;
		/// <summary>
		/// Halves a reward in several spell rules and scales Count results. With the default 0.5, a
		/// PositiveSpellStep of 300 becomes 150.
		/// </summary>
		public float SpellCountMultiply = 0.5f;
		public float ConditionalSpellMultiplierMin = 0.5f;
		public float ConditionalSpellMultiplierMax = 1.25f;
		public float RandomMultiplierMin = 0.8f;
		public float RandomMultiplierMax = 1.2f;
		/// <summary>
		/// At level 0 the random move multiplier can range from these values. InitVariables lerps
		/// toward RandomMultiplierMin and RandomMultiplierMax as the level nears the cap.
		/// </summary>
		public float RandomLowLevelMultiplierMin = 0.01f;
		public float RandomLowLevelMultiplierMax = 10f;
		public float NormalDifficultyRandomRangeExtender = 2f;
		public float UserSelectedGemMultiplierMin = 0.1f;
		public float UserSelectedGemMultiplierMax = 2f;
	}

	/// <summary>
	/// Must run after chosenWeighting, puzzleUI and both players are set, and after ResetValues,
	/// because the gem loop at the end adds to the values that ResetValues writes.
	/// </summary>
	private void InitVariables()
	{
		GWUserData userData = GWGameState.Inst.UserData;
        int level = userData.Level;
		var gwDifficulty = userData.Difficulty;
		var gwEconomyModel = GWGameState.Inst.EconomyModel;

		isTutorialBattle = (userData.IsBattleTutorial() == true);

		RandomMultiplierMin = chosenWeighting.RandomMultiplierMin;
		RandomMultiplierMax = chosenWeighting.RandomMultiplierMax;
		
		// In PvE or casual PvP, outside tutorials, SaltyBet and live events, low-level players
		// face a wider random range. For level 25 with cap 50, t = 0.5, so min = Lerp(0.01, 0.8,
		// 0.5) = 0.405 and max = Lerp(10, 1.2, 0.5) = 5.6. On Normal difficulty, with the default
		// extender of 2, these become 0.2025 and 11.2. Mathf.Lerp clamps t, so from the cap upward
		// the standard values apply.
		if (!puzzleUI.IsPvP || puzzleUI.isCasualPvP == true)
		{
			if (!isTutorialBattle && !puzzleUI.IsSaltyBet && !puzzleUI.IsLiveEvent)
			{
				float randomNormalDifficultyRangeExtend = 1f;
				if (gwDifficulty == (int)GWUserData.DifficultyType.Normal)
				{
					randomNormalDifficultyRangeExtend = chosenWeighting.NormalDifficultyRandomRangeExtender;
				}
				// Falls back to 50 when the economy model's cap is not positive, which also keeps
				// the level / cap division from dividing by zero.
				int levelCap = gwEconomyModel.AIDifficultyLevelToStandardCap > 0 ? gwEconomyModel.AIDifficultyLevelToStandardCap : 50;
				RandomMultiplierMin = Mathf.Lerp(chosenWeighting.RandomLowLevelMultiplierMin, chosenWeighting.RandomMultiplierMin, (float)level / (float)levelCap ) / randomNormalDifficultyRangeExtend;
				RandomMultiplierMax = Mathf.Lerp(chosenWeighting.RandomLowLevelMultiplierMax, chosenWeighting.RandomMultiplierMax, (float)level / (float)levelCap ) * randomNormalDifficultyRangeExtend;
			}
		}
		
		// Above AILevelRandomStartsDecreasing, on non-Normal difficulty, both bounds slide toward
		// exactly 1, so ranking comes to rest on the weightings alone. With a start of 100, a
		// "becomes one" level of 150 and level 125, t = 25 * (1/50) = 0.5, so a min of 0.8 becomes
		// 0.9. An unset start becomes int.MaxValue and the branch never runs.
		int levelRandomStartsDecreasing = gwEconomyModel.AILevelRandomStartsDecreasing > 0 ? gwEconomyModel.AILevelRandomStartsDecreasing : int.MaxValue;
		if (userData.Level > levelRandomStartsDecreasing && gwDifficulty != (int)GWUserData.DifficultyType.Normal)
		{
			// When AILevelRandomBecomesOne is unset the difference becomes int.MinValue, which
			// makes randomLerpMultiply 0 and leaves the range unchanged.
			int levelRandomBecomesOneDifference = gwEconomyModel.AILevelRandomBecomesOne > 0 ? gwEconomyModel.AILevelRandomBecomesOne - levelRandomStartsDecreasing : int.MinValue;
			float randomLerpMultiply = levelRandomBecomesOneDifference > 0 ? 1f / levelRandomBecomesOneDifference : 0f;
			RandomMultiplierMin = Mathf.Lerp(RandomMultiplierMin, 1f, (level - levelRandomStartsDecreasing) * randomLerpMultiply);
			RandomMultiplierMax = Mathf.Lerp(RandomMultiplierMax, 1f, (level - levelRandomStartsDecreasing) * randomLerpMultiply);
		}
		
		int maxWinStreak = userData.GetHighestWinStreak(puzzleUI.isCasualPvP);
		// In PvP, and in guild wars only when GWAIWSApply is set, a highest win streak below
		// AIMaxStreak scales the range. Each bound's factor lerps from the configured streak
		// amount toward 1 as the streak grows, so a streak of 5 out of 10 lands halfway and a
		// streak at or above the maximum skips the branch.
		if (puzzleUI.IsPvP == true)
		{
			if (puzzleUI.IsGuildWar == false || gwEconomyModel.GWAIWSApply == true)
			{
				if (maxWinStreak < gwEconomyModel.AIMaxStreak && gwEconomyModel.AIMaxStreak > 0)
				{
					float streakPercent = (float)maxWinStreak / (float)gwEconomyModel.AIMaxStreak;
					float minStreakAmount = Mathf.Lerp(gwEconomyModel.AIMinStreakRandomAmount, 1f, streakPercent);
					float maxStreakAmount = Mathf.Lerp(gwEconomyModel.AIMaxStreakRandomAmount, 1f, streakPercent);
					RandomMultiplierMin *= minStreakAmount;
					RandomMultiplierMax *= maxStreakAmount;
				}
			}
		}
		
		// Skips troops that are flagged dead or have no health left. Order is kept, so the lists
		// mirror team order without gaps.
		var currentPlayerTroops = currentPlayer.Troops;
		for (int idx = 0; idx < currentPlayerTroops.Count; idx++)
		{
			if (currentPlayerTroops[idx].IsDead || currentPlayerTroops[idx].GetHealth() <= 0)
			{
				continue;
			}
			ourAliveTroops.Add(currentPlayerTroops[idx]);
		}
		
		var otherPlayerTroops = otherPlayer.Troops;
		for (int idx = 0; idx < otherPlayerTroops.Count; idx++)
		{
			if (otherPlayerTroops[idx].IsDead || otherPlayerTroops[idx].GetHealth() <= 0)
			{
				continue;
			}
			theirAliveTroops.Add(otherPlayerTroops[idx]);
		}
		
		// Preferences come from the AI side's own user data, and only while gem priority editing
		// is enabled. Otherwise selectedGemPreference stays null and every ratio stays 1.
		int[] selectedGemPreference = null;
		GWUserData currentPlayerData = currentPlayer.UserData;
		if (currentPlayerData != null)
		{
			if (GWGameState.Inst.Features.DisableGemPriorityEditing == false)
			{
				selectedGemPreference = currentPlayerData.DefenseTeamPreferences;
			}
		}
		UserSelectedGemMatchWeighting = new float[gemMatchWeighting.Length];
		for (int idx = 0; idx < UserSelectedGemMatchWeighting.Length; idx++)
		{
			float ratio = 1f;
			if (selectedGemPreference != null)
			{
				if (idx < selectedGemPreference.Length)
				{
					// A preference of 50 is neutral. Below it the ratio runs from
					// UserSelectedGemMultiplierMin at 0 up to 1 at 50, and above it from 1 up to
					// the max at 100. So 25 gives Lerp(0.1, 1, 0.5) = 0.55, and 75 gives Lerp(1,
					// 2, 0.5) = 1.5. Indexes beyond the preference array keep 1.
					if (selectedGemPreference[idx] < 50)
					{
						ratio = Mathf.Lerp(chosenWeighting.UserSelectedGemMultiplierMin, 1f, selectedGemPreference[idx] * 0.02f);
					}
					else if (selectedGemPreference[idx] > 50)
					{
						ratio = Mathf.Lerp(1f, chosenWeighting.UserSelectedGemMultiplierMax, (selectedGemPreference[idx] - 50) * 0.02f);
					}
				}
			}
			UserSelectedGemMatchWeighting[idx] = ratio;
		}
		// The final colour weight is (base + troop bonus) * ratio, truncated to int. A mana colour
		// with base 1000, plus OurTroopManaAdd 2000, at ratio 1.5 becomes 4500.
		for (int idx = 0; idx < gemMatchWeighting.Length; idx++)
		{
			GemColor checkColor = (GemColor)idx;
			gemMatchWeighting[idx] += GetTroopColorWeightingAmount(checkColor);
			gemMatchWeighting[idx] = (int)(gemMatchWeighting[idx] * UserSelectedGemMatchWeighting[idx]);
		}
	}

	/// <summary>
	/// Meant to be driven by StartCoroutine. It yields between phases to spread work over frames,
	/// and it never finishes before delay seconds have passed since the call, because endTime is
	/// taken before any work starts.
	/// </summary>
	public System.Collections.IEnumerator CalculateWeighting(PuzzleUI puzUI, PuzzlePlayer curPlayer, float delay = 1f)
	{
        float endTime = Time.time + delay;

		// The weighting must be chosen before ResetValues, which reads SkullMatch and ManaGemMatch
		// from it.
		chosenWeighting = GWGameState.Inst.EconomyModel.GetAIWeighting();
		ResetValues();
		puzzleUI = puzUI;
		currentPlayer = curPlayer;
		otherPlayer = puzzleUI.GetOtherPlayer(currentPlayer);
		// InitVariables needs puzzleUI, currentPlayer and otherPlayer, so those three assignments
		// must stay above this call.
		InitVariables();

		var possibleMatches = puzzleUI.GetPossibleSingleMoveMatches();

		yield return null;
		
		for (int eachMatch = 0; eachMatch < possibleMatches.Count; eachMatch++)
		{
			AddMatchData(possibleMatches[eachMatch]);
		}
		
		yield return null;

		// Runs the spell scoring as a nested coroutine on the game state object and waits until it
		// has finished adding every spell move.
		yield return GWGameState.Inst.StartCoroutine(AddSpellData());

		for (int idx = 0; idx < MovesAvailable.Count; idx++)
		{
			// Random factors are drawn only after all weightings exist. How the factor combines
			// with Weighting is decided by AIBaseMove's own comparison, which the parameterless
			// Sort relies on.
			MovesAvailable[idx].Random = UnityEngine.Random.Range(RandomMultiplierMin, RandomMultiplierMax);
		}
		MovesAvailable.Sort();

		while (Time.time < endTime) yield return null;

        yield break;
	}
	
	/// <summary>
	/// In the battle tutorial, play uses the last move in the list. Until both the first and second
	/// map quests of the global user data are complete, the move is random. Otherwise the first
	/// move in the sorted list is taken. Returns null when there are no moves.
	/// </summary>
	public AIBaseMove GetBestMove()
	{
		// This will cause the AI to play terribly if its during the first map tutorial
		if (isTutorialBattle == true)
		{
			return GetWorstMove();
		}
		if (GWGameState.Inst.UserData.IsFirstMapQuestComplete() == false ||
		    GWGameState.Inst.UserData.IsSecondMapQuestComplete() == false)
		{
			return GetRandomMove();
		}
		if (MovesAvailable != null && MovesAvailable.Count > 0)
		{
			AIBaseMove bestMove = MovesAvailable[0];
			MovesAvailable.RemoveAt(0);
			return bestMove;
		}
		
		return null;
	}

	/// <summary>
	/// Takes and removes the last element of the sorted list, or returns null when the list is
	/// empty.
	/// </summary>
	public AIBaseMove GetWorstMove()
	{
		if (MovesAvailable != null && MovesAvailable.Count > 0)
		{
			int indexToGet = MovesAvailable.Count - 1;
			AIBaseMove worstMove = MovesAvailable[indexToGet];
			MovesAvailable.RemoveAt(indexToGet);
			return worstMove;
		}
		
		return null;
	}

	public AIBaseMove GetRandomMove()
	{
		if (MovesAvailable != null && MovesAvailable.Count > 0)
		{
			// The integer overload of Random.Range excludes the upper bound, so every index from 0
			// to Count - 1 can be drawn.
			int indexToGet = UnityEngine.Random.Range(0, MovesAvailable.Count);
			AIBaseMove randomMove = MovesAvailable[indexToGet];
			MovesAvailable.RemoveAt(indexToGet);
			return randomMove;
		}
		
		return null;
	}
	
	/// <summary>
	/// Scores one swap, which may produce several matches. Each match earns its size bonus, its
	/// colour weight and any Doomskull bonus. The match scores are sorted from high to low and the
	/// i-th is divided by i + 1 before summing, so the best match counts fully and the extras count
	/// less.
	/// </summary>
	private void AddMatchData(PuzzleUI.SingleMoveMatchData matchData)
    {
        AIMatchMove move = new AIMatchMove(0, matchData);

        // calculate match weightings
        List<int> matchWeightings = new List<int>(matchData.AllMatches.Count);
        for (int i = 0; i < matchData.AllMatches.Count; i++)
        {
            PuzzleUI.MatchData data = matchData.AllMatches[i];
            
            // size score
            int matchWeight = 0;
            matchWeight += GetMatchSizeScore(data.Size);

            GemColor checkColor = data.MatchColor;
			// For a damage colour the Doomskull scan covers the gems of every match in the swap,
			// not just this one. With two Doomskull gems in the swap, each damage-colour match
			// gains 2 * 20 = 40.
			if (GemColorFunctions.IsDamageGemType(checkColor))
            {
                foreach (PuzzleUI.MatchData matchdata in matchData.AllMatches)
                {
                    foreach (Point gridPoint in matchdata.Grids)
                    {
                        PuzzleGem gem = puzzleUI.GetGem(new Point(gridPoint.X, gridPoint.Y));
                        // The bare gem test uses Unity's object-to-bool conversion, which is false
                        // for a null or destroyed object.
                        if (gem && gem.GemColor == GemColor.Doomskull)
                        {
                            // aoe weighting
                            matchWeight += chosenWeighting.DoomskullMatchBonusPerGem;
                        }
                    }
                }
            }
            matchWeight += gemMatchWeighting[(int)data.MatchColor];

            // add to list
            matchWeightings.Add(matchWeight);
        }

        // sort from highest to lowest
        matchWeightings.Sort(delegate(int a, int b)
        {
            return -a.CompareTo(b);
        });

        // apply weightings to score, priority towards highest ones
        for (int i = 0; i < matchWeightings.Count; i++)
        {
            // Integer division. For match scores 7000 and 3000 the move gets 7000 / 1 + 3000 / 2 =
            // 8500.
            move.Weighting += matchWeightings[i] / (i + 1);
        }
        MovesAvailable.Add(move);
	}

	/// <summary>
	/// For each living ally that can cast, each candidate target is scored separately. The score is
	/// BaseSpell plus the weighting of every step, and a non-negative total becomes its own
	/// AISpellMove. The coroutine yields one frame after each move it adds.
	/// </summary>
	private System.Collections.IEnumerator AddSpellData()
	{
		for (int puzzleTroopIndex = 0; puzzleTroopIndex < ourAliveTroops.Count; puzzleTroopIndex++)
		{
			PuzzleTroop checkTroop = ourAliveTroops[puzzleTroopIndex];
			if (checkTroop.CanCastSpell())
			{
				Spell checkSpell = checkTroop.GetSpellData();
				SpellStep[] checkSteps = checkSpell.SpellSteps;
                string spellTarget = checkSpell.Target;
				int calculatedWeighting = chosenWeighting.BaseSpell;

				List<PuzzleTroop> spellTargetTroops = GetSpellTargetTroops(checkSpell, checkTroop);

				// The same spell is evaluated once per candidate troop, which lets the sorted list
				// prefer casting it at the target that scores highest.
				for (int targetTroopIndex = 0; targetTroopIndex < spellTargetTroops.Count; targetTroopIndex++)
				{
					calculatedWeighting = chosenWeighting.BaseSpell;
					// Clearing these keeps the counter and the cached board area from leaking from
					// one target's evaluation into the next.
					lastCountAmount = 0;
					spellBoardTargetSpellArea = null;
					int spellStepWeighting = 0;
					for (int stepIndex = 0; stepIndex < checkSteps.Length; stepIndex++)
					{
						try
						{
							SpellStep checkStep = checkSteps[stepIndex];
							List<PuzzleTroop> currentStepTargetTroops;
							// A step with target "None" is scored against the caster itself, so
							// self-only effects still receive a weighting.
							if (checkStep.Target == "None")
							{
								currentStepTargetTroops = new List<PuzzleTroop>();
								currentStepTargetTroops.Add(checkTroop);
							}
							else
							{
								currentStepTargetTroops = GetTargetTroopsSpellStep(checkSteps, stepIndex, checkTroop, spellTargetTroops[targetTroopIndex]);
							}

							// A step that resolves to no troops adds nothing and is skipped, but
							// the steps after it are still scored.
							if (currentStepTargetTroops.Count <= 0)
							{
								continue;
							}
							int[] stepTargetTroopWeightings = new int[currentStepTargetTroops.Count];
							for (int weightingTargetIndex = 0; weightingTargetIndex < currentStepTargetTroops.Count; weightingTargetIndex++)
							{
								stepTargetTroopWeightings[weightingTargetIndex] += GetSpellStepWeighting(checkStep, checkTroop, currentStepTargetTroops[weightingTargetIndex], spellTarget);
							}
                            // Several troops hit by one step are merged into one number: summed
                            // with a falloff for "All" targets, otherwise the best single troop.
                            spellStepWeighting = CalculateWeightingFromTroopsDependingOnTarget(checkStep, stepTargetTroopWeightings);
							calculatedWeighting += spellStepWeighting;
						}
						catch (Exception ex)
						{
							// A failed step is reported only when the Report_AI_Error feature is
							// on, IsSaltyBet is set, or the environment is not Production. Either
							// way the step then receives a random UnknownSpellStep amount, so the
							// spell stays a candidate.
							if (GWGameState.Inst.Features.Report_AI_Error == true || puzzleUI.IsSaltyBet || GoWApplication.EnvironmentID != GoWApplication.eEnvironment.Production)
							{
								string saltyBetString = puzzleUI.IsSaltyBet ? " - SaltyBet" : string.Empty;
								string errorString = "PuzzleAI Error" + saltyBetString + "!\n";
								errorString += "SpellId: " + checkSpell.Id + ", SpellName: " + checkSpell.Name + ", ";
								if (checkSteps != null && stepIndex < checkSteps.Length && checkSteps[stepIndex] != null)
								{
									errorString += "SpellStep: " + checkSteps[stepIndex].Type + "\n";
								}
								errorString += "CastTroopId:" + checkTroop.Id + ", Player" + checkTroop.GetPlayer().GetIndex() + " Position" + checkTroop.GetTroopIndex();
								if (spellTargetTroops[targetTroopIndex] != null)
								{
									errorString += ", TargetTroopId: " + spellTargetTroops[targetTroopIndex].Id + ", Player" + spellTargetTroops[targetTroopIndex].GetPlayer().GetIndex() + " Position" + spellTargetTroops[targetTroopIndex].GetTroopIndex() + "\n";
								}
								if (currentPlayer.UserData != null)
								{
									errorString += "(" + currentPlayer.UserData.Name + ") ";
								}
								errorString += "AITeam: ";
								var currentPlayerTroops = currentPlayer.Troops;
								for (int idx = 0; idx < currentPlayerTroops.Count; idx++)
								{
									errorString += currentPlayerTroops[idx].Id + "(" + (currentPlayerTroops[idx].GetHealth() > 0 ? "Alive" : "Dead") + "), ";
								}
								errorString += "\n";
								if (otherPlayer.UserData != null)
								{
									errorString += "(" + otherPlayer.UserData.Name + ") ";
								}
								errorString += "PlayerTeam: ";
								var otherPlayerTroops = otherPlayer.Troops;
								for (int idx = 0; idx < otherPlayerTroops.Count; idx++)
								{
									errorString += otherPlayerTroops[idx].Id + "(" + (otherPlayerTroops[idx].GetHealth() > 0 ? "Alive" : "Dead") + "), ";
								}
								errorString += "\n";
								errorString += "ERROR: " + ex.Message;
								
								Port.GoWUtilities.SendError(errorString, ex.StackTrace, "report_error");
							}
							calculatedWeighting += UnityEngine.Random.Range(chosenWeighting.UnknownSpellStepMin, chosenWeighting.UnknownSpellStepMax);
						}
						// Once the running total drops below zero the remaining steps are skipped
						// and no move is added for this target. With the defaults, one invalid
						// board step costs 3000, which leaves 4000 - 3000 = 1000, so a single such
						// step does not exclude the spell by itself.
						if (calculatedWeighting < 0)
						{
							break;
						}
					}

					if (calculatedWeighting >= 0)
					{
						// The move carries the board area cached by the steps and the candidate
						// target, so the cast can reuse the same choices.
						AISpellMove spellMove = new AISpellMove(calculatedWeighting, checkTroop, checkSpell, spellBoardTargetSpellArea, spellTargetTroops[targetTroopIndex]);
						MovesAvailable.Add(spellMove);
						yield return null;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Also clears the move list and both troop snapshots. Skull and Doomskull start at SkullMatch
	/// and every other colour at ManaGemMatch, before InitVariables adds its bonuses.
	/// </summary>
	private void ResetValues()
	{
		MovesAvailable.Clear();
		ourAliveTroops.Clear();
		theirAliveTroops.Clear();
		for (int idx = 0; idx < gemMatchWeighting.Length; idx++)
		{
			switch(idx)
			{
				case (int)GemColor.Skull :
				case (int)GemColor.Doomskull :
					gemMatchWeighting[idx] = chosenWeighting.SkullMatch;
					break;
				default :
					gemMatchWeighting[idx] = chosenWeighting.ManaGemMatch;
					break;
			}
		}
	}
	
	/// <summary>
	/// The first rule that applies wins and bonuses never stack. A living ally that needs this
	/// colour and cannot cast yet gives OurTroopManaAdd. Failing that, such an enemy gives
	/// TheirTroopManaAdd. Failing both, damage colours get a score from the two front troops, and
	/// any other colour gets 0.
	/// </summary>
	private int GetTroopColorWeightingAmount(GemColor checkColor)
	{
		for (int idx = 0; idx < ourAliveTroops.Count; idx++)
		{
			if (ourAliveTroops[idx].NeedsManaOfType(checkColor) && !ourAliveTroops[idx].CanCastSpell())
			{
				return chosenWeighting.OurTroopManaAdd;
			}
		}
		for (int idx = 0; idx < theirAliveTroops.Count; idx++)
		{
			if (theirAliveTroops[idx].NeedsManaOfType(checkColor) && !theirAliveTroops[idx].CanCastSpell())
			{
				return chosenWeighting.TheirTroopManaAdd;
			}
		}

		if (GemColorFunctions.IsDamageGemType(checkColor) && ourAliveTroops.Count > 0)
		{
			int weighting = 0;
			PuzzleTroop firstAlly = ourAliveTroops[0];
			// A front ally with no attack replaces the skull value with spell value. With the
			// defaults, the base 5000 plus (-5000 + 4000) leaves 4000.
			if (firstAlly.GetAttack() <= 0)
			{
				weighting -= chosenWeighting.SkullMatch;
				weighting += chosenWeighting.BaseSpell;
			}
			if (theirAliveTroops.Count > 0)
			{
				PuzzleTroop firstEnemy = theirAliveTroops[0];
				// Adds the enemy front troop's attack times BaseSpellStep, so 12 attack adds 120.
				// A further random 0 to 299 is added when that attack exceeds the ally's health
				// plus armour.
				weighting += firstEnemy.GetAttack() * chosenWeighting.BaseSpellStep;
				weighting += firstEnemy.GetAttack() > firstAlly.GetHealth() + firstAlly.GetArmor() ? UnityEngine.Random.Range(0, chosenWeighting.PositiveSpellStep) : 0;
			}
			return weighting;
		}
		return 0;
	}
	
	/// <summary>
	/// A match of 3 adds nothing beyond its colour weight. A match of 4 adds FourOfAKindMatch, and
	/// any size of 5 or more adds FiveOfAKindMatch.
	/// </summary>
	private int GetMatchSizeScore(int size)
	{
		if (size >= 4)
		{
			int weighting = size >= 5 ? chosenWeighting.FiveOfAKindMatch : chosenWeighting.FourOfAKindMatch;
			return weighting;
		}
		
		return 0;
	}
	
	/// <summary>
	/// Scores one step against one troop. The step Type is tested by substring in a fixed order and
	/// the first matching branch decides, so a type containing both "Cause" and "Damage" is scored
	/// as Cause. A positive result is then adjusted for Conditional steps and status modifiers.
	/// "None" and "Delay" steps score 0.
	/// </summary>
	private int GetSpellStepWeighting(SpellStep spellStep, PuzzleTroop castingTroop, PuzzleTroop targetTroop, string spellTarget)
	{
		string spellStepType = spellStep.Type;
		if (spellStepType == "None" || spellStepType == "Delay")
		{
			return 0;
		}
		
		BoardSpellArea affectedBoardArea = null;
		bool[][] fullAffectedBoard = null;
		string boardTarget = spellStep.BoardTarget;
        // "FromTarget" and "SpecialGem" colours are drawn at random from the valid targets, so
        // each call can resolve them differently.
        GemColor spellGemColor1 = GetTargetGemColor(ref spellStep.Color1, ref spellTarget);
		GemColor spellGemColor2 = GetTargetGemColor(ref spellStep.Color2, ref spellTarget);
		if (boardTarget != "None")
		{
			// Only the first board-targeting step of an evaluation analyses the board. Later steps
			// reuse the cached area, so all of a spell's board steps aim at the same spot.
			if (spellBoardTargetSpellArea == null || spellBoardTargetSpellArea.IsValid == false)
			{
				var setupArea = GetAffectedBoardTarget(spellStep);
				affectedBoardArea = AnalyseBoard(ref setupArea, spellGemColor1, spellGemColor2, spellTarget);
				if (affectedBoardArea.IsValid == false)
				{
					// An area with no valid position returns -(BaseSpell - ManaGemMatch), which is
					// -3000 with the defaults.
					return -(chosenWeighting.BaseSpell - chosenWeighting.ManaGemMatch);
				}
				fullAffectedBoard = affectedBoardArea != null ? affectedBoardArea.AffectedBoardArea : null;
				spellBoardTargetSpellArea = affectedBoardArea;
			}
			else
			{
				affectedBoardArea = spellBoardTargetSpellArea;
			}
			if (affectedBoardArea.IsValid == false)
			{
				return -(chosenWeighting.BaseSpell - chosenWeighting.ManaGemMatch);
			}
			fullAffectedBoard = affectedBoardArea != null ? affectedBoardArea.AffectedBoardArea : null;
		}
		
		int spellStepPower = chosenWeighting.BaseSpellStep;
		// With UseCounterForAmount, the value left by an earlier Count or Challenge step is added.
		// If a Count step stored 6 and Amount is 2, the amount becomes 8.
		int spellStepAmount = spellStep.Amount + (spellStep.UseCounterForAmount ? lastCountAmount : 0);

		// Looks at the first 19 StatusEffect values. An effect counts when its name appears in the
		// type string, or when it is positive or negative for the AllPositive or AllNegative
		// variants, and only if the target does not already have it. Each counted effect adds its
		// own reward below.
		if (spellStepType.Contains("Cause"))
		{
			int statusAmount = 0;
			bool causeAllPositive = spellStepType.Contains("AllPositive");
			bool causeAllNegative = spellStepType.Contains("AllNegative");
			for (int statusIndex = 0; statusIndex < 19; statusIndex++)
			{
				PuzzleTroop.StatusEffect checkEffect = (PuzzleTroop.StatusEffect)statusIndex;
				bool alreadyContainsStatus = spellStepType.Contains(checkEffect.ToString());
				if (causeAllPositive) alreadyContainsStatus = alreadyContainsStatus || PuzzleTroop.IsPositiveStatusEffect(checkEffect);
				if (causeAllNegative) alreadyContainsStatus = alreadyContainsStatus || PuzzleTroop.IsNegativeStatusEffect(checkEffect);
				if (alreadyContainsStatus && !targetTroop.HasStatusEffect(checkEffect))
				{
					statusAmount++;
					switch (checkEffect)
					{
						case PuzzleTroop.StatusEffect.Entangle :
							// Entangle earns the full PositiveSpellStep on the enemy front troop
							// and half of it (150 by default) on any other troop.
							if (theirAliveTroops.Count > 0 && targetTroop == theirAliveTroops[0])
							{
								spellStepPower += chosenWeighting.PositiveSpellStep;
							}
							else
							{
								spellStepPower += (int)(chosenWeighting.PositiveSpellStep * chosenWeighting.SpellCountMultiply);
							}
							break;
						case PuzzleTroop.StatusEffect.Frozen :
							// Frozen adds a reward for each of nine gem colours: half for colours
							// the target needs and full for the rest. A troop needing two colours
							// gives 2 * 150 + 7 * 300 = 2400.
							for (int manaTypeIndex = 0; manaTypeIndex < 9; manaTypeIndex++)
							{
								spellStepPower += targetTroop.NeedsManaOfType((GemColor)manaTypeIndex) ? (int)(chosenWeighting.PositiveSpellStep * chosenWeighting.SpellCountMultiply) : chosenWeighting.PositiveSpellStep;
							}
							break;
						case PuzzleTroop.StatusEffect.Stun :
							// Stun is worth PositiveSpellStep per trait the target owns (3 traits
							// give 900), or only BaseSpellStep when it owns none.
							if (targetTroop.TraitsOwned <= 0)
							{
								spellStepPower += chosenWeighting.BaseSpellStep;
							}
							else
							{
								spellStepPower += chosenWeighting.PositiveSpellStep * targetTroop.TraitsOwned;
							}
							break;
						case PuzzleTroop.StatusEffect.Silence :
							// Silence is worth more the fuller the target's mana, from 150 when
							// empty to 300 when full.
							spellStepPower += (int)Mathf.Lerp(chosenWeighting.PositiveSpellStep * chosenWeighting.SpellCountMultiply, chosenWeighting.PositiveSpellStep, targetTroop.GetManaPercentage());
							break;
						case PuzzleTroop.StatusEffect.Enchanted :
							// Enchanted only scores on the AI's own troops, and it is worth more
							// the emptier their mana: 300 when empty, falling to 150 when full.
							if (targetTroop.PuzzlePlayer.PlayerIndex == currentPlayer.PlayerIndex)
							{
								spellStepPower += (int)Mathf.Lerp(chosenWeighting.PositiveSpellStep, chosenWeighting.PositiveSpellStep * chosenWeighting.SpellCountMultiply, targetTroop.GetManaPercentage());
							}
							break;
						case PuzzleTroop.StatusEffect.Enraged :
							if (targetTroop.PuzzlePlayer.PlayerIndex == currentPlayer.PlayerIndex)
							{
								// Enraged on an own troop adds 300 + 10 * (4 - position), so a
								// troop at position 0 adds 340 and one at position 3 adds 310.
								spellStepPower += chosenWeighting.PositiveSpellStep + (chosenWeighting.BaseSpellStep * (4 - targetTroop.GetTroopIndex()));
							}
							break;
						default :
							// Other effects replace the accumulated power with PositiveSpellStep.
							// They add BaseSpellStep times 1 to 4 when a positive effect lands on
							// an own troop or a negative effect on an enemy.
							spellStepPower = chosenWeighting.PositiveSpellStep;
							if (PuzzleTroop.IsPositiveStatusEffect(checkEffect) && targetTroop.PuzzlePlayer.PlayerIndex == currentPlayer.PlayerIndex)
							{
								spellStepPower += chosenWeighting.BaseSpellStep * UnityEngine.Random.Range(1, 5);
							}
							else if ( PuzzleTroop.IsNegativeStatusEffect(checkEffect) && targetTroop.PuzzlePlayer.PlayerIndex != currentPlayer.PlayerIndex)
							{
								spellStepPower += chosenWeighting.BaseSpellStep * UnityEngine.Random.Range(1, 5);
							}
							break;
					}
				}
			}
			// Several new effects are damped by dividing by 0.4n + 1. Two effects totalling 700
			// become RoundToInt(700 / 1.8) = 389.
			if (statusAmount > 1)
			{
				spellStepPower = Mathf.RoundToInt(spellStepPower / (statusAmount * 0.4f + 1f));
			}
		}
		else if (spellStepType.Contains("Damage"))
		{
			bool highDamage = spellStepType.Contains("High");
			// Only damage against the other side is rewarded: 300 + (Amount + floor(spell power *
			// multiplier)) * 10. Amount 5 with spell power 10 at multiplier 1 gives 300 + 150 =
			// 450. Against own troops the power stays at BaseSpellStep plus the extras below.
			if (castingTroop.PuzzlePlayer != targetTroop.PuzzlePlayer)
			{
				spellStepPower = chosenWeighting.PositiveSpellStep;
				int spellPowerSpellStepMultiplied = Mathf.FloorToInt(castingTroop.GetSpellPower() * spellStep.SpellPowerMultiplier);
				int damageAmount = spellStepAmount + spellPowerSpellStepMultiplied;
				spellStepPower += damageAmount * chosenWeighting.BaseSpellStep;
			}
			if (spellStepType.Contains("Splash"))
			{
				// Splash looks only at the immediately neighbouring slots above and below. Each
				// living neighbour adds 10, or a random 75 to 225 for "High" damage, plus 10 more
				// when it has a barrier.
				List<PuzzleTroop> adjacentTroops = GetAdjacentTroops(targetTroop, true, true, true, false);
				for (int idx = 0; idx < adjacentTroops.Count; idx++)
				{
					if (adjacentTroops[idx].HasBarrier())
					{
						spellStepPower += chosenWeighting.BaseSpellStep;
					}
					spellStepPower += highDamage ? (int)(UnityEngine.Random.Range(0.25f, 0.75f) * chosenWeighting.PositiveSpellStep) : chosenWeighting.BaseSpellStep;
				}
			}
			else if (spellStepType.Contains("Scatter"))
			{
				// Scatter adds BaseSpellStep for every living troop on the target's side that has
				// a barrier.
				List<PuzzleTroop> otherTroops = (targetTroop.GetPlayer() == otherPlayer ? theirAliveTroops : ourAliveTroops);
				for (int idx = 0; idx < otherTroops.Count; idx++)
				{
					if (otherTroops[idx].HasBarrier())
					{
						spellStepPower += chosenWeighting.BaseSpellStep;
					}
				}
			}
			else if (spellStepType.Contains("Lethal"))
			{
				// Lethal scales with the target's health fraction, up to ExcellentSpellStep: full
				// health adds 1000 and half health adds 500.
				spellStepPower += (int)Mathf.Lerp(0, chosenWeighting.ExcellentSpellStep, targetTroop.GetHealth() / (float)targetTroop.GetMaxHealth());
			}
			
			if (spellStepType.Contains("True") && targetTroop.GetArmor() > 0)
			{
				spellStepPower += chosenWeighting.BaseSpellStep;
			}
			if (highDamage)
			{
				spellStepPower += chosenWeighting.BaseSpellStep;
			}
		}
		else if (spellStepType.Contains("Count"))
		{
			// Count steps measure something and store it in lastCountAmount for later
			// UseCounterForAmount steps. Power is count * Amount * 0.5, capped at 2 *
			// PositiveSpellStep + count. Count 8 with Amount 10 gives 40, while count 100 with
			// Amount 20 gives 1000, which is capped to 600 + 100 = 700.
			int countAmount = 0;
			if (spellStepType.Contains("Gems"))
			{
				GemColor countColor = spellGemColor1;
				if (countColor != GemColor.None)
				{
					// Gems are counted inside the area chosen by an earlier board-targeting step
					// of this same call, or against a null board when the step has no board
					// target.
					countAmount = puzzleUI.CountGemsOfType(countColor, fullAffectedBoard);
				}
			}
			else if (spellStepType.Contains("Allies") || spellStepType.Contains("Enemies"))
			{
				PuzzlePlayer playerToCount = spellStepType.Contains("Allies") ? currentPlayer : otherPlayer;
				if (spellStepType.EndsWith("FullHealth"))
				{
					// For ally and enemy counts the troop count is multiplied by Amount here, and
					// then multiplied by Amount again in the power formula below.
					countAmount = playerToCount.GetTroopsAlive(PuzzlePlayer.TroopOptions.FullHealth) * spellStepAmount;
				}
				else if (spellStepType.EndsWith("FullMana"))
				{
					countAmount = playerToCount.GetTroopsAlive(PuzzlePlayer.TroopOptions.FullMana) * spellStepAmount;
				}
				else
				{
					countAmount = playerToCount.GetTroopsAlive(PuzzlePlayer.TroopOptions.AllTroops) * spellStepAmount;
				}
			}
			else
			{
				// These counter operations change lastCountAmount and return BaseSpellStep
				// straight away. They skip the Conditional and modifier adjustments and the
				// counter assignment at the end of this branch. CountMin with Amount 10 lowers a
				// stored 12 to 10, while CountMax would keep 12.
				if (spellStepType.Equals("CountMin") || spellStepType.Equals("CountMax"))
				{
					int lastCountMinMax = lastCountAmount;
					if (spellStepType.Contains("Magic"))
					{
						lastCountMinMax = spellStep.Amount + Mathf.FloorToInt(castingTroop.GetSpellPower() * spellStep.SpellPowerMultiplier);
					}
					lastCountMinMax = (spellStepType.Contains("Min") ? Mathf.Min(lastCountMinMax, spellStep.Amount) : Mathf.Max(lastCountMinMax, spellStep.Amount));
					lastCountAmount = lastCountMinMax;
					return chosenWeighting.BaseSpellStep;
				}
				if (spellStepType.Equals("Multiply"))
				{
					// Multiply scales the stored count by Amount, so 4 times 3 stores 12, and Set
					// overwrites it with Amount outright.
					lastCountAmount = Mathf.RoundToInt((float)(lastCountAmount * spellStep.Amount));
					return chosenWeighting.BaseSpellStep;
				}
				if (spellStepType.Equals("Set"))
				{
					lastCountAmount = spellStep.Amount;
					return chosenWeighting.BaseSpellStep;
				}
				List<int> targetTroopIndexes = new List<int>();
				// Steps that target the spell's target, or the previous step's troop, measure just
				// that troop. Other targets are resolved on their own, without earlier steps, so a
				// "Previous" target cannot chain here.
				if (spellStep.Target.Contains("Target") || spellStep.Target.Contains("Previous"))
				{
					targetTroopIndexes.Add(targetTroop.GetTroopIndex());
				}
				else
				{
					List<PuzzleTroop> targetTroops = GetTargetTroopsSingleSpellStep(spellStep, castingTroop, targetTroop);
					targetTroopIndexes = ConvertTroopListToIntIndexList(ref targetTroops);
				}
				// The keyword tests below are ordered: "AttackArmorLife" must come before "Life",
				// "Attack" and "Armor", or one of those shorter tests would catch it first.
				if (spellStepType.Contains("StatusEffect"))
				{
					if (spellStepType.Contains("Specific"))
					{
						PuzzleTroop.StatusEffect[] statusEffects = PuzzleTroop.StringToStatusEffectEnum(spellStep.Data);
						for (int idx = 0; idx < statusEffects.Length; idx++)
						{
							countAmount += targetTroop.GetPlayer().CountSpecificStatusEffects(targetTroopIndexes, statusEffects[idx]);
						}
					}
					else
					{
						countAmount = targetTroop.GetPlayer().CountStatusEffects(targetTroopIndexes);
					}
				}
				else if (spellStepType.Contains("AttackArmorLife"))
				{
					countAmount = targetTroop.GetPlayer().CountAttackArmorLife(targetTroopIndexes);
				}
				else if (spellStepType.Contains("Life"))
				{
					countAmount = targetTroop.GetPlayer().CountLife(targetTroopIndexes);
				}
				else if (spellStepType.Contains("Attack"))
				{
					countAmount = targetTroop.GetPlayer().CountAttack(targetTroopIndexes);
				}
				else if (spellStepType.Contains("Armor"))
				{
					countAmount = targetTroop.GetPlayer().CountArmor(targetTroopIndexes);
				}
				else if (spellStepType.Contains("Magic"))
				{
					countAmount = targetTroop.GetPlayer().CountSpellPower(targetTroopIndexes);
				}
				else if (spellStepType.Contains("Mana"))
				{
					countAmount = targetTroop.GetPlayer().CountMana(targetTroopIndexes, spellStepType.Contains("Drainable"));
				}
				else if (spellStepType.Contains("MissingHealth"))
				{
					countAmount = targetTroop.GetPlayer().CountMissingHealth(targetTroopIndexes);
				}
				else if (spellStepType.Contains("ArmyType"))
				{
					countAmount = targetTroop.GetPlayer().CountArmyType(targetTroopIndexes, spellStep.Data);
				}
				else if (spellStepType.Contains("ArmyKingdom"))
				{
					countAmount = targetTroop.GetPlayer().CountArmyKingdom(targetTroopIndexes, spellStep.DataInt);
				}
				else if (spellStepType.Contains("ArmyColor"))
				{
					countAmount = targetTroop.GetPlayer().CountArmyColor(targetTroopIndexes, (GemColor)spellStep.DataInt);
				}
				else if (spellStepType.Contains("Gold"))
				{
					// Gold, Maps, Souls and Deaths read the whole player's totals, with the other
					// player chosen when the type contains "Enemy".
					countAmount = (spellStepType.Contains("Enemy") ? otherPlayer : currentPlayer).GetEarnedGold();
				}
				else if (spellStepType.Contains("Maps"))
				{
					countAmount = (spellStepType.Contains("Enemy") ? otherPlayer : currentPlayer).GetEarnedMaps();
				}
				else if (spellStepType.Contains("Souls"))
				{
					countAmount = (spellStepType.Contains("Enemy") ? otherPlayer : currentPlayer).GetEarnedSouls();
				}
				else if (spellStepType.Contains("Deaths"))
				{
					countAmount = (spellStepType.Contains("Enemy") ? otherPlayer : currentPlayer).GetTroopIdsKilled().Count;
				}
			}
			spellStepPower = (int)(countAmount * spellStepAmount * chosenWeighting.SpellCountMultiply);
			if (spellStepPower > chosenWeighting.PositiveSpellStep * 2)
			{
				spellStepPower = chosenWeighting.PositiveSpellStep * 2 + countAmount;
			}
			lastCountAmount = countAmount;
		}
		else if (spellStepType.Contains("Challenge"))
		{
			// Compares the summed chosen stats of caster and target. "Greater" succeeds when the
			// caster's sum is at least the target's, and otherwise when it is at most. The outcome
			// is stored as 100 or 0 for later counter steps, and the step itself keeps
			// BaseSpellStep. Caster attack 8 plus armour 4 (12) against a target's 10 succeeds
			// under "Greater".
			bool greaterTest = spellStepType.Contains("Greater");
			string challengeType = spellStep.Type;
			int casterStat = 0;
			int targetStat = 0;
			if (challengeType.Contains("Attack"))
			{
				casterStat += castingTroop.GetAttack();
				targetStat += targetTroop.GetAttack();
			}
			if (challengeType.Contains("Armor"))
			{
				casterStat += castingTroop.GetArmor();
				targetStat += targetTroop.GetArmor();
			}
			if (challengeType.Contains("Spell") || challengeType.Contains("Magic"))
			{
				casterStat += castingTroop.GetSpellPower();
				targetStat += targetTroop.GetSpellPower();
			}
			if (challengeType.Contains("Health"))
			{
				casterStat += castingTroop.GetHealth();
				targetStat += targetTroop.GetHealth();
			}
			bool successfulChallenge = greaterTest ? casterStat >= targetStat : casterStat <= targetStat;
			lastCountAmount = (successfulChallenge) ? 100 : 0;
		}
		else if (spellStepType.Contains("Decrease") || spellStepType.Contains("Increase"))
		{
			// Increase is worth 300 + Amount * 10, so Amount 3 gives 330. Decrease lerps 0 to 300
			// by the integer quotient stat / Amount, which Lerp clamps to 1. Attack 12 against
			// Amount 5 gives quotient 2 and the full 300, while attack 3 gives quotient 0 and
			// nothing.
			bool negaitveMagnitude = spellStepType.Contains("Decrease");
			// When no stat suffix matches, a Decrease keeps int.MaxValue as its magnitude, so the
			// quotient is large and the step scores the full PositiveSpellStep.
			int magnitude = negaitveMagnitude ? int.MaxValue : 0;
			int divisor = spellStepAmount == 0 ? 1 : spellStepAmount;
			
			if (spellStepType.EndsWith("Armor"))
			{
				magnitude = targetTroop.GetArmor();
			}
			else if (spellStepType.EndsWith("Attack"))
			{
				magnitude = targetTroop.GetAttack();
			}
			else if (spellStepType.EndsWith("Health"))
			{
				magnitude = targetTroop.GetHealth();
			}
			else if (spellStepType.EndsWith("Mana"))
			{
				magnitude = targetTroop.GetMana();
			}
			else if (spellStepType.EndsWith("SpellPower"))
			{
				magnitude = targetTroop.GetSpellPower();
			}
			else if (spellStepType.EndsWith("Random"))
			{
				magnitude = targetTroop.GetRandomStat();
			}
			else if (spellStepType.EndsWith("AllStats"))
			{
				magnitude = targetTroop.GetArmor() + targetTroop.GetAttack() + targetTroop.GetHealth() + targetTroop.GetSpellPower();
			}
			
			if (negaitveMagnitude)
			{
				spellStepPower = (int)Mathf.Lerp(0, chosenWeighting.PositiveSpellStep, Mathf.Abs(magnitude / divisor));
			}
			else
			{
				spellStepPower = chosenWeighting.PositiveSpellStep + (spellStepAmount * chosenWeighting.BaseSpellStep);
			}
		}
		else if (spellStepType.Contains("Disable"))
		{
			// Disable is worth nothing against own troops and PositiveSpellStep against the other
			// side.
			if (targetTroop.GetPlayer() == currentPlayer)
			{
				spellStepPower = 0;
			}
			else
			{
				spellStepPower = chosenWeighting.PositiveSpellStep;
			}
		}
		else if (spellStepType.Contains("ExtraTurn"))
		{
			// An extra turn is valued like a five-gem match, 12000 with the defaults, which
			// outweighs most single steps.
			spellStepPower = chosenWeighting.FiveOfAKindMatch;
		}
		else if (spellStepType.Contains("Generate"))
		{
			// Generate only rewards own troops. For Mana, manaMissing is the required mana minus
			// Amount, and manaOver works out to Amount (or 1 when that is 0). With required 12,
			// Amount 4 and mana 2, the quotient (2 - 8) / 4 = -1 clamps to 0, so the full 300 is
			// added. With mana 12 the quotient is 4 / 4 = 1 and nothing is added.
			if (targetTroop.GetPlayer() == currentPlayer)
			{
				int generateAmount = spellStepAmount;
				if (spellStepType.Contains("Mana"))
				{
					int manaMissing = targetTroop.GetManaRequired() - generateAmount;
					int manaOver = targetTroop.GetManaRequired() - manaMissing;
					manaOver = manaOver == 0 ? 1 : manaOver;
					spellStepPower += (int)Mathf.Lerp(chosenWeighting.PositiveSpellStep, 0, (float)((targetTroop.GetMana() - manaMissing) / manaOver));
				}
			}
			else
			{
				spellStepPower = 0;
			}
		}
		else if (spellStepType.Contains("Give"))
		{
			int addingValue = spellStepAmount;
			bool enemyGetsValue = spellStepType.Contains("Enemy");
			PuzzlePlayer playerToAddAmount = (enemyGetsValue ? otherPlayer : currentPlayer);
			int playerCurrentValue = 0;
			int playerMaxValue = 0;
			if (spellStepType.Contains("Gold"))
			{
				playerCurrentValue = playerToAddAmount.GetEarnedGold();
				playerMaxValue = playerToAddAmount.GetEarnedGoldMax();
			}
			else if (spellStepType.Contains("Maps"))
			{
				playerCurrentValue = playerToAddAmount.GetEarnedMaps();
				playerMaxValue = playerToAddAmount.GetEarnedMapsMax();
			}
			else if (spellStepType.Contains("Souls"))
			{
				playerCurrentValue = playerToAddAmount.GetEarnedSouls();
				playerMaxValue = playerToAddAmount.GetEarnedSoulsMax();
			}
			int minLerpNumber = chosenWeighting.PositiveSpellStep;
			int maxLerpNumber = chosenWeighting.BaseSpellStep;
			if (enemyGetsValue)
			{
				minLerpNumber = chosenWeighting.BaseSpellStep;
				maxLerpNumber = chosenWeighting.PositiveSpellStep;
			}
			if (addingValue != 0)
			{
				spellStepPower += (int)Mathf.Lerp(minLerpNumber, maxLerpNumber, (float)(playerCurrentValue + addingValue - playerMaxValue) / addingValue);
			}
		}
		else if (spellStepType.Contains("Steal"))
		{
			// The flag slots correspond to armour, attack, life and magic in the order of the
			// tests below. "AllStats" sets all four and "RandomStat" sets one at random, and named
			// stats in the type string add to these.
			bool[] checkStats = new bool[4];
			if (spellStepType.Contains("AllStats"))
			{
				for (int idx = 0; idx < checkStats.Length; idx++)
				{
					checkStats[idx] = true;
				}
			}
			else if (spellStepType.Contains("RandomStat"))
			{
				checkStats[UnityEngine.Random.Range(0, checkStats.Length)] = true;
			}
			int stealAmount = spellStepAmount == 0 ? 1 : spellStepAmount;
			int totalStolenAmount = 0;
			if (checkStats[0] || spellStepType.Contains("Armor"))
			{
				totalStolenAmount += Mathf.Min(stealAmount, targetTroop.GetArmor());
			}
			if (checkStats[1] || spellStepType.Contains("Attack"))
			{
				totalStolenAmount += Mathf.Min(stealAmount, targetTroop.GetAttack());
			}
			if (checkStats[2] || spellStepType.Contains("Life"))
			{
				totalStolenAmount += Mathf.Min(stealAmount, targetTroop.GetHealth());
			}
			if (checkStats[3] || spellStepType.Contains("Magic"))
			{
				totalStolenAmount += Mathf.Min(stealAmount, targetTroop.GetSpellPower());
			}
			if (spellStepType.Contains("Mana"))
			{
				totalStolenAmount += Mathf.Min(stealAmount, targetTroop.GetMana());
			}
			// Each stat contributes at most the steal amount. Stealing 5 from attack 3 and armour
			// 10 totals 8, and the integer quotient 8 / 5 = 1 gives the full 300 + 80 = 380.
			spellStepPower += (int)Mathf.Lerp(0, chosenWeighting.PositiveSpellStep + totalStolenAmount * chosenWeighting.BaseSpellStep, totalStolenAmount / stealAmount);
		}
		else if (spellStepType.Contains("Summon"))
		{
			// Summon starts from 0 and only scores when the target's side has room, in which case
			// it earns 300 plus a random 0 to 9.
			spellStepPower = 0;
			if (targetTroop.GetPlayer().HasRoomToSummon())
			{
				spellStepPower += chosenWeighting.PositiveSpellStep + UnityEngine.Random.Range(0, chosenWeighting.BaseSpellStep);
			}
		}
		else if (spellStepType.Contains("Transform"))
		{
			// Transforming an enemy adds its combined stat plus mana, and transforming an own
			// troop subtracts them. An enemy with health 20, armour 5, attack 6 (doubled to 12)
			// and mana 4 adds 41, for a total of 10 + 300 + 41 = 351.
			int corerctedSign = targetTroop.GetPlayer() == currentPlayer ? -1 : 1;
			spellStepPower += chosenWeighting.PositiveSpellStep;
			spellStepPower += corerctedSign * (GetTroopCombinedStat(targetTroop) + targetTroop.GetMana());
		}
		else if (spellStepType.Contains("TroopOrder") || spellStepType.Contains("SwapFirstLast"))
		{
			// Reordering is worth a random 0 to 299 only when the target's side has more than one
			// living troop, and 0 otherwise.
			List<PuzzleTroop> teamTroops = targetTroop.GetPlayer() == otherPlayer ? theirAliveTroops : ourAliveTroops;
			if (teamTroops.Count > 1)
			{
				spellStepPower += UnityEngine.Random.Range(0, chosenWeighting.PositiveSpellStep);
			}
			else
			{
				spellStepPower = 0;
			}
		}
		else if (spellStepType.Contains("Take"))
		{
			// The lerp factor (current - take) / take + 1 equals current / take. Taking from own
			// stock rises from 10 toward 300, while taking from the enemy falls from 300 toward
			// 10. An enemy with 5 gold against a take of 10 gives t = 0.5, which adds 155.
			int takeAmount = spellStepAmount;
			bool enemyGivesValue = spellStepType.Contains("Enemy");
			PuzzlePlayer playerToTakeFrom = (enemyGivesValue ? otherPlayer : currentPlayer);
			int playerCurrentValue = 0;
			if (spellStepType.Contains("Gold"))
			{
				playerCurrentValue = playerToTakeFrom.GetEarnedGold();
			}
			else if (spellStepType.Contains("Maps"))
			{
				playerCurrentValue = playerToTakeFrom.GetEarnedMaps();
			}
			else if (spellStepType.Contains("Souls"))
			{
				playerCurrentValue = playerToTakeFrom.GetEarnedSouls();
			}
			int minLerpNumber = chosenWeighting.BaseSpellStep;
			int maxLerpNumber = chosenWeighting.PositiveSpellStep;
			if (enemyGivesValue)
			{
				minLerpNumber = chosenWeighting.PositiveSpellStep;
				maxLerpNumber = chosenWeighting.BaseSpellStep;
			}
			if (takeAmount != 0)
			{
				spellStepPower += (int)Mathf.Lerp(minLerpNumber, maxLerpNumber, (float)(playerCurrentValue - takeAmount) / takeAmount + 1f);
			}
		}
		else if (spellStepType.Contains("Storm"))
		{
			// The storm colour is read from the type name. When none is found, or it is out of
			// range, a random colour from 0 to 8 is used instead.
			GemColor checkStormColor = HelperFunctions.ContainsGemColor(spellStepType);
			if (checkStormColor == GemColor.None || (int)checkStormColor >= gemMatchWeighting.Length)
			{
				checkStormColor = (GemColor)UnityEngine.Random.Range(0, 9);
			}
			int checkStormColorIndex = (int)checkStormColor;
			int checkStormColorWeighting = gemMatchWeighting[checkStormColorIndex];
			bool isDamageColor = GemColorFunctions.IsDamageGemType(checkStormColor);
			// A mana colour that a living ally needs is valued like a damage colour and gains
			// OurTroopManaAdd.
			if (!isDamageColor && ourAliveTroops != null)
			{
				for (int idx = 0; idx < ourAliveTroops.Count; idx++)
				{
					if (ourAliveTroops[idx].NeedsManaOfType(checkStormColor))
					{
						isDamageColor = true;
						checkStormColorWeighting += chosenWeighting.OurTroopManaAdd;
						break;
					}
				}
			}

			int maxSpellPoints = chosenWeighting.FiveOfAKindMatch > 0 ? chosenWeighting.FiveOfAKindMatch : 10000;
			// Lerps from BaseSpellStep toward ExcellentSpellStep for damage-like colours, or
			// toward PositiveSpellStep for others, by colour weight over FiveOfAKindMatch. A skull
			// weight of 5000 out of 12000 gives 10 + 990 * 0.4167, which truncates to 422.
			spellStepPower = (int)Mathf.Lerp(chosenWeighting.BaseSpellStep, isDamageColor ? chosenWeighting.ExcellentSpellStep : chosenWeighting.PositiveSpellStep, (float)checkStormColorWeighting / (float)maxSpellPoints);
		}
		else if (spellStepType.Contains("Convert"))
		{
			if (spellGemColor1 == GemColor.None)
			{
				// An unspecified colour is replaced by GetBestGemTarget's pick. Each gem of the
				// colour anywhere on the board then adds BaseSpellStep.
				spellGemColor1 = GetBestGemTarget(spellTarget);
			}
			spellStepPower += puzzleUI.CountGemsOfType(spellGemColor1) * chosenWeighting.BaseSpellStep;

			if (spellGemColor2 != GemColor.None)
			{
				spellStepPower += puzzleUI.CountGemsOfType(spellGemColor2) * chosenWeighting.BaseSpellStep;
			}
		}
		else if (spellStepType.Contains("Create"))
		{
			// Create scores the gems already on the board of each colour plus Amount *
			// BaseSpellStep for the gems made. The second colour counts only for "2Colors".
			bool createTwoColors = spellStepType.Contains("2Colors");
			if (spellGemColor1 == GemColor.None)
			{
				spellGemColor1 = GetBestGemTarget(spellTarget);
			}
			if (createTwoColors && spellGemColor2 == GemColor.None)
			{
				spellGemColor2 = GetBestGemTarget(spellTarget);
			}
			spellStepPower += puzzleUI.CountGemsOfType(spellGemColor1) * chosenWeighting.BaseSpellStep;
			spellStepPower += spellStepAmount * chosenWeighting.BaseSpellStep;

			if (createTwoColors && spellGemColor2 != GemColor.None)
			{
				spellStepPower += puzzleUI.CountGemsOfType(spellGemColor2) * chosenWeighting.BaseSpellStep;
			}
		}
		else if (spellStepType.Contains("Destroy") || spellStepType.Contains("Remove"))
		{
			// Destroy and Remove count only gems inside the area chosen by an earlier board step.
			// A null area is passed when there was none.
			if (spellGemColor1 != GemColor.None)
			{
				spellStepPower += puzzleUI.CountGemsOfType(spellGemColor1, fullAffectedBoard) * chosenWeighting.BaseSpellStep;
			}
			if (spellGemColor2 != GemColor.None)
			{
				spellStepPower += puzzleUI.CountGemsOfType(spellGemColor2, fullAffectedBoard) * chosenWeighting.BaseSpellStep;
			}
		}
		else if (spellStepType.Contains("Explode"))
		{
			// Explode places a 3x3 block around matching gems, at most Amount times, and counts
			// the spell colours inside the union. The "Gems" variant places the blocks around the
			// best colour and a drawn special colour, but still counts the spell's own colours.
			int maxMatches = spellStepAmount;
			var area = GetAffectedBoardTarget("Block3x3");

			if (spellStepType.Contains("Color"))
			{
				fullAffectedBoard = GetFullBoardFromBoardSpellArea(ref area, spellGemColor1, spellGemColor2, maxMatches);
				spellStepPower += puzzleUI.CountGemsOfType(spellGemColor1, fullAffectedBoard) * chosenWeighting.BaseSpellStep;
				if (spellGemColor2 != GemColor.None)
				{
					spellStepPower += puzzleUI.CountGemsOfType(spellGemColor2, fullAffectedBoard) * chosenWeighting.BaseSpellStep;
				}
			}
			else if (spellStepType.Contains("Gems"))
			{
				string specialGemString = "SpecialGem";
				fullAffectedBoard = GetFullBoardFromBoardSpellArea(ref area, GetBestGemTarget(string.Empty), GetTargetGemColor(ref specialGemString, ref spellTarget), maxMatches);
				spellStepPower += puzzleUI.CountGemsOfType(spellGemColor1, fullAffectedBoard) * chosenWeighting.BaseSpellStep;
				if (spellGemColor2 != GemColor.None)
				{
					spellStepPower += puzzleUI.CountGemsOfType(spellGemColor2, fullAffectedBoard) * chosenWeighting.BaseSpellStep;
				}
			}
		}
		else if (spellStepType.Contains("Charm"))
		{
			// Charm is -1 when the target has no living immediate neighbour. Because the
			// adjustment block at the end only runs on positive power, the -1 is returned as is.
			// Otherwise it earns 300 plus the target's attack once per neighbour.
			spellStepPower = -1;
			List<PuzzleTroop> adjacentTroops = GetAdjacentTroops(targetTroop, true, true, true, false);
			if (adjacentTroops.Count > 0)
			{
				spellStepPower = chosenWeighting.PositiveSpellStep; // add base spell amount
				// add atk from target troop for each adjacent troop
				for (int idx = 0; idx < adjacentTroops.Count; idx++)
				{
					spellStepPower += targetTroop.GetAttack();
				}
			}
		}
		else if (spellStepType.Contains("Cleanse"))
		{
			// Cleanse looks at the first 19 effects, regardless of side or whether they are
			// positive or negative. The first effect found adds PositiveSpellStep and each further
			// one adds BaseSpellStep, so three effects give 300 + 10 + 10 = 320.
			spellStepPower = 0;
			bool first = false;
			for (int statusIndex = 0; statusIndex < 19; statusIndex++)
			{
				if (targetTroop.HasStatusEffect((PuzzleTroop.StatusEffect)statusIndex))
				{
					spellStepPower += first ? chosenWeighting.BaseSpellStep : chosenWeighting.PositiveSpellStep;
					first = true;
				}
			}
		}
		else if (spellStepType.Contains("Dispel"))
		{
			// Dispel only scores against an enemy troop that currently has a positive effect.
			if (targetTroop.PuzzlePlayer.PlayerIndex != currentPlayer.PlayerIndex && targetTroop.HasPositiveStatusEffect())
			{
				spellStepPower += chosenWeighting.PositiveSpellStep;
			}
		}
		else if (spellStepType.Contains("Consume"))
		{
			spellStepPower += chosenWeighting.PositiveSpellStep + GetTroopCombinedStat(targetTroop);
		}
		else if (spellStepType.Contains("Heal"))
		{
			// Against an enemy the power is first zeroed, and against an own troop it keeps
			// BaseSpellStep. Both then add a term that falls from 300 at zero health to 0 at full
			// health. An own troop at 15 of 30 gets 10 + 150 = 160.
			if (targetTroop.GetPlayer() != currentPlayer)
			{
				spellStepPower = 0;
			}
			spellStepPower += (int)Mathf.Lerp(chosenWeighting.PositiveSpellStep, 0, targetTroop.Health / (float)targetTroop.GetMaxHealth());
		}
		else if (spellStepType.Contains("JumbleBoard"))
		{
			spellStepPower += UnityEngine.Random.Range(0, chosenWeighting.PositiveSpellStep);
		}
		else if (spellStepType.Contains("ManaBurn"))
		{
			// ManaBurn lerps by the target's mana fraction, from 10 up to 300 + 2 * mana. Mana 6
			// out of 12 gives Lerp(10, 312, 0.5) = 161.
			spellStepPower += (int)Mathf.Lerp(chosenWeighting.BaseSpellStep, chosenWeighting.PositiveSpellStep + (targetTroop.GetMana() * chosenWeighting.AttackStatMultiplier), targetTroop.GetMana() / (float)targetTroop.GetManaRequired());
		}
		else if (spellStepType.Contains("InflictEffectOnRandomTroops"))
		{
			// For each listed effect, other than None and RandomPositive, enemies are walked in
			// team order until Amount troops without that effect are found. The first adds 300 and
			// each later one 10, so Amount 2 with no enemy affected gives 310 per effect.
			PuzzleTroop.StatusEffect[] effectsToDo = PuzzleTroop.StringToStatusEffectEnum(spellStep.Data);
			spellStepPower = 0;
			for (int let = 0; let < effectsToDo.Length; let++)
			{
				int debuffsCast = 0;
				if (effectsToDo[let] != PuzzleTroop.StatusEffect.None && effectsToDo[let] != PuzzleTroop.StatusEffect.RandomPositive)
				{
					for (int enemyIndex = 0; enemyIndex < theirAliveTroops.Count; enemyIndex++)
					{
						if (debuffsCast >= spellStepAmount)
						{
							break;
						}
						PuzzleTroop checkTroop = theirAliveTroops[enemyIndex];
						if (!checkTroop.HasStatusEffect(effectsToDo[let]))
						{
							spellStepPower += debuffsCast > 0 ? chosenWeighting.BaseSpellStep : chosenWeighting.PositiveSpellStep;
							debuffsCast += 1;
						}
					}
				}
			}
		}
		else if (spellStepType.Contains("RunAway"))
		{
			spellStepPower += UnityEngine.Random.Range(chosenWeighting.BaseSpellStep, chosenWeighting.ExcellentSpellStep);
		}
		else
		{
			// Unrecognised step types get a random 10 to 599, so unknown spells neither dominate
			// nor vanish from the ranking.
			spellStepPower += UnityEngine.Random.Range(chosenWeighting.UnknownSpellStepMin, chosenWeighting.UnknownSpellStepMax);
		}
		
		// ability checks
		if (spellStepPower > 0)
		{
			// Conditional Spell Step weightings
			if (spellStepType.Contains("Conditional"))
			{
				spellStepPower = (int)(spellStepPower * GetConditionalWeighting(spellStep));
			}
			GetSpellStepEffectModifierWeighting(ref spellStepPower, spellStep, castingTroop, targetTroop);
		}

		return spellStepPower;
	}

	/// <summary>
	/// Tests the step's StatusModifier condition and changes the weighting in place. On success, an
	/// "Add..." modifier adds StatusAmount * BaseSpellStep and a "Multiply..." modifier multiplies
	/// by StatusAmount. On failure, a modifier containing "If" zeroes the weighting. Any other
	/// outcome leaves it unchanged.
	/// </summary>
	private void GetSpellStepEffectModifierWeighting(ref int calculatedWeighting, SpellStep spellStep, PuzzleTroop castingTroop, PuzzleTroop targetTroop)
	{
		string statusModifier = spellStep.StatusModifier;
		if (statusModifier == "None")
		{
			return;
		}
		
		PuzzleTroop.StatusEffect[] checkStatusEffects = PuzzleTroop.StringContainsToStatusEffectEnum(statusModifier);
        string checkIfHasTroopType = PuzzleSpell.TroopTypeModifierType(statusModifier);
        int statusEffectAmount = spellStep.StatusAmount;
		
		bool successComparison = false;
		// don't parse further if we're checking for any status effect at all
		if (statusModifier.Contains("AnyStatusEffect"))
		{
			// The checks below are ordered, so a modifier naming any status effect is handled by
			// the effect branch before the troop-type and keyword branches are considered.
			successComparison = targetTroop.HasStatusEffect();
		}
		else if (checkStatusEffects.Length > 0)
		{
			if (statusModifier.Contains("EnemyHas"))
			{
				successComparison = otherPlayer.HasStatusEffect(checkStatusEffects);
			}
			else if (statusModifier.Contains("IHave"))
			{
				successComparison = castingTroop.HasStatusEffect(checkStatusEffects);
			}
			else
			{
				successComparison = targetTroop.HasStatusEffect(checkStatusEffects);
			}
		}
		else if (checkIfHasTroopType != string.Empty)
		{
			if (statusModifier.Contains("EnemyHas"))
			{
				successComparison = otherPlayer.HasTroopType(checkIfHasTroopType);
			}
			else if (statusModifier.Contains("IHave"))
			{
				successComparison = currentPlayer.HasTroopType(checkIfHasTroopType);
			}
			else
			{
				successComparison = targetTroop.IsTroopType(checkIfHasTroopType);
			}
		}
		else if (statusModifier.Contains("Damaged"))
		{
			var checkTroop = statusModifier.Contains("Caster") ? castingTroop : targetTroop;
			successComparison = checkTroop.GetHealth() < checkTroop.GetMaxHealth();
		}
		else if (statusModifier.Contains("Kill"))
		{
			// Succeeds when the health fraction is below a random value, so a target at 25% health
			// passes about three times in four.
			successComparison = targetTroop.GetHealthPercentage() < UnityEngine.Random.value;
		}
		else if (statusModifier.Contains("Health") || statusModifier.Contains("Mana"))
		{
			float checkPercent = statusModifier.Contains("Mana") ? targetTroop.GetManaPercentage() : targetTroop.GetHealthPercentage();
			// Full means at least 100%, Half at most 50% and Quarter at most 25%. Half is tested
			// first, so a modifier containing both words is treated as Half.
			if (statusModifier.Contains("Full"))
			{
				successComparison = checkPercent >= 1f;
			}
			else if (statusModifier.Contains("Half"))
			{
				successComparison = checkPercent <= 0.5f;
			}
			else if (statusModifier.Contains("Quarter"))
			{
				successComparison = checkPercent <= 0.25f;
			}
		}
		else if (statusModifier.Contains("FrontTroop"))
		{
			// Succeeds only when the target is the first troop with positive health in its side's
			// living list.
			List<PuzzleTroop> troopList = targetTroop.GetPlayer() == currentPlayer ? ourAliveTroops : theirAliveTroops;
			for (int idx = 0; idx < troopList.Count; idx++)
			{
				if (troopList[idx].GetHealth() > 0)
				{
					successComparison = troopList[idx] == targetTroop;
					break;
				}
			}
		}
		else if (statusModifier.Contains("Gems"))
		{
			GemColor gemsColor = HelperFunctions.ContainsGemColor(statusModifier);
			// Succeeds when the board holds 13 or more gems of the colour named in the modifier.
			successComparison = puzzleUI.CountGemsOfType(gemsColor) >= 13;
		}
		else if (statusModifier.Contains("Target"))
		{
			GemColor checkColor = HelperFunctions.ContainsGemColor(statusModifier);
			if (checkColor != GemColor.None)
			{
				successComparison = targetTroop.NeedsManaOfType(checkColor);
			}
			else if (statusModifier.Contains("Strong"))
			{
				successComparison = targetTroop.GetPlayer().IsStrong(new List<int>() {targetTroop.GetTroopIndex()});
			}
			else if (statusModifier.Contains("Weak"))
			{
				successComparison = !targetTroop.GetPlayer().IsHealthy(new List<int>() {targetTroop.GetTroopIndex()});
			}
			else if (statusModifier.Contains("Unhealthy"))
			{
				// "Unhealthy" must be tested before "Healthy", because the longer word contains
				// the shorter one. "Weak" uses the same negated test.
				successComparison = !targetTroop.GetPlayer().IsHealthy(new List<int>() {targetTroop.GetTroopIndex()});
			}
			else if (statusModifier.Contains("Healthy"))
			{
				successComparison = targetTroop.GetPlayer().IsHealthy(new List<int>() {targetTroop.GetTroopIndex()});
			}
		}
		else
		{
			// Unrecognised modifiers pass or fail on a coin flip.
			successComparison = UnityEngine.Random.value >= 0.5f;
		}
		
		// check if add or multiply
		if (successComparison)
		{
			if (statusModifier.StartsWith("Add"))
			{
				calculatedWeighting = calculatedWeighting + (statusEffectAmount * chosenWeighting.BaseSpellStep);
			}
			else if (statusModifier.StartsWith("Multiply"))
			{
				calculatedWeighting = calculatedWeighting * statusEffectAmount;
			}
		}
		else if (statusModifier.Contains("If"))
		{
			calculatedWeighting = 0;
		}
	}

	/// <summary>
	/// Returns the colour with the highest current weight. Ties keep the lower index because the
	/// comparison is strict. When ignoreSkulls is set, damage colours are skipped, and None is
	/// returned only if nothing is left.
	/// </summary>
	private GemColor GetBestGemColorFromWeightings(bool ignoreSkulls = false)
	{
		GemColor bestGem = GemColor.None;
		int bestWeight = DO_NOT_CAST_SPELL;
		for (int weightingIndex = 0; weightingIndex < gemMatchWeighting.Length; weightingIndex++)
		{
			if (gemMatchWeighting[weightingIndex] > bestWeight)
			{
				GemColor checkColor = (GemColor)weightingIndex;
				if (GemColorFunctions.IsDamageGemType(checkColor) && ignoreSkulls)
				{
					continue;
				}
				bestWeight = gemMatchWeighting[weightingIndex];
				bestGem = checkColor;
			}
		}
		return bestGem;
	}

	/// <summary>
	/// Draws a random factor between ConditionalSpellMultiplierMin and Max, then pulls it toward
	/// the max by Amount percent. Amount 100 always gives 1.25, Amount 0 leaves the raw draw, and
	/// Amount 50 with a draw of 0.7 gives 0.975.
	/// </summary>
	private float GetConditionalWeighting(SpellStep spellStep)
	{
		int minMaxAmount = spellStep.Amount;
		float randomFunction = UnityEngine.Random.Range(chosenWeighting.ConditionalSpellMultiplierMin, chosenWeighting.ConditionalSpellMultiplierMax);
		return Mathf.Lerp(randomFunction, chosenWeighting.ConditionalSpellMultiplierMax, minMaxAmount * 0.01f);
	}

	/// <summary>
	/// Converts troops to their team positions, as the player's Count... methods expect. A null
	/// list gives an empty list.
	/// </summary>
	private List<int> ConvertTroopListToIntIndexList(ref List<PuzzleTroop> troops)
	{
		List<int> convertedList = new List<int>();
		
		if (troops == null)
		{
			return convertedList;
		}
		
		for (int idx = 0; idx < troops.Count; idx++)
		{
			convertedList.Add(troops[idx].GetTroopIndex());
		}
		return convertedList;
	}

	/// <summary>
	/// Lists the troops a spell could be aimed at. "None", "Self" and unrecognised targets give
	/// only the caster. "Enemy" gives every living enemy, and "Ally" gives every living ally,
	/// without the caster for "NotSelf".
	/// </summary>
	private List<PuzzleTroop> GetSpellTargetTroops(Spell checkSpell, PuzzleTroop castingTroop)
	{
		string target = checkSpell.Target;
		List<PuzzleTroop> checkTroops = new List<PuzzleTroop>();
		
		if (target == "None" || target == "Self")
		{
			checkTroops.Add(castingTroop);
		}
		else if (target.Contains("Enemy"))
		{
			checkTroops.AddRange(theirAliveTroops);
		}
		else if (target.Contains("Ally"))
		{
			if (target.Contains("NotSelf"))
			{
				for (int allyIndex = 0; allyIndex < ourAliveTroops.Count; allyIndex++)
				{
					if (ourAliveTroops[allyIndex] != castingTroop)
					{
						checkTroops.Add(ourAliveTroops[allyIndex]);
					}
				}
			}
			else
			{
				checkTroops.AddRange(ourAliveTroops);
			}
		}
		else
		{
			checkTroops.Add(castingTroop);
		}
		
		return checkTroops;
	}
	
	private List<PuzzleTroop> GetTargetTroopsSingleSpellStep(SpellStep step, PuzzleTroop currentTroop, PuzzleTroop spellTargetTroop)
	{
		// Wraps the step in a one-element array at index 0, so a "Previous" target finds no
		// earlier step and yields an empty list.
		return GetTargetTroopsSpellStep(new SpellStep[]{step}, 0, currentTroop, spellTargetTroop);
	}
	
	/// <summary>
	/// The target string is tested in a fixed order. ManaColor and status-effect targets come
	/// before the plain Enemy test because those targets can also contain "Enemy". The result is
	/// then filtered by RemoveUnnecessaryTroopsFromList.
	/// </summary>
	private List<PuzzleTroop> GetTargetTroopsSpellStep(SpellStep[] steps, int index, PuzzleTroop currentTroop, PuzzleTroop spellTargetTroop)
	{
		string target = steps[index].Target;
		List<PuzzleTroop> getTroops = new List<PuzzleTroop>();
		if (target == "None")
		{
			return getTroops;
		}
		else if (target == "Self")
		{
			getTroops.Add(currentTroop);
		}
		else if (target.Contains("ManaColor"))
		{
			getTroops = GetTroopsForManaColor(target, target.Contains("Enemy") ? theirAliveTroops : ourAliveTroops, steps[index]);
		}
		else if (PuzzleSpell.IsStatusEffectTarget(target))
		{
			getTroops = GetTroopsForStatusEffect(target, target.Contains("Enemy") ? theirAliveTroops : ourAliveTroops);
		}
		else if (target.Contains("Enemy") || target.Contains("Enemies"))
		{
			getTroops = GetTroopsFromOrderedTargetType(target, theirAliveTroops);
		}
		else if (target.Contains("Previous"))
		{
			if (index > 0)
			{
				// Resolves the earlier step recursively and takes its first troop, falling back to
				// the spell's target when that step resolved to nobody.
				List<PuzzleTroop> targetTroops = GetTargetTroopsSpellStep(steps, index - 1, currentTroop, spellTargetTroop);
                PuzzleTroop targetOfLastStep = targetTroops.Count > 0 ? targetTroops[0] : spellTargetTroop;
				getTroops.AddRange(GetTroopsForTargetSpellStep(target, targetOfLastStep));
			}
		}
		else if (target.Contains("Target"))
		{
			getTroops.AddRange(GetTroopsForTargetSpellStep(target, spellTargetTroop));
		}
		else if (target.Contains("Ally") || target.Contains("Allies"))
		{
			getTroops = GetTroopsFromOrderedTargetType(target, ourAliveTroops);
		}
		else
		{
			// Unmatched targets fall back to every living troop on the caster's side.
			getTroops.AddRange((currentTroop.GetPlayer() == currentPlayer ? ourAliveTroops : theirAliveTroops));
		}
		
		RemoveUnnecessaryTroopsFromList(ref getTroops, steps[index], currentTroop);
		
		return getTroops;
	}
	
	/// <summary>
	/// Picks troops relative to a given troop. Adjacent gives the nearest living troop on each
	/// side, skipping dead slots. NextUp and NextDown give the nearest on one side. Above and Below
	/// give every living troop on that side. Anything else gives the troop itself.
	/// </summary>
	private List<PuzzleTroop> GetTroopsForTargetSpellStep(string currentStepTarget, PuzzleTroop spellTargetTroop)
	{
		List<PuzzleTroop> getTroops = new List<PuzzleTroop>();
		if (currentStepTarget.Contains("Adjacent"))
		{
			getTroops.AddRange(GetAdjacentTroops(spellTargetTroop, true, true, true, true));
		}
		else if (currentStepTarget.Contains("NextUp"))
		{
			getTroops.AddRange(GetAdjacentTroops(spellTargetTroop, true, false, true, true));
		}
		else if (currentStepTarget.Contains("NextDown"))
		{
			getTroops.AddRange(GetAdjacentTroops(spellTargetTroop, false, true, true, true));
		}
		else if (currentStepTarget.Contains("Above"))
		{
			getTroops.AddRange(GetAdjacentTroops(spellTargetTroop, true, false, false, true));
		}
		else if (currentStepTarget.Contains("Below"))
		{
			getTroops.AddRange(GetAdjacentTroops(spellTargetTroop, false, true, false, true));
		}
		else
		{
			getTroops.Add(spellTargetTroop);
		}

		return getTroops;
	}
	
	/// <summary>
	/// Resolves ordered targets within a side's living list. "Two" expands to the target and its
	/// "Second" form, so "FirstTwoEnemies" gives positions 0 and 1, because "Second" is tested
	/// before "First". "FirstLast" gives positions 0 and 3, "Last" 3 and "SecondLast" 2. Weakest
	/// and Strongest compare health plus armour, and unmatched targets return the whole list.
	/// </summary>
	private List<PuzzleTroop> GetTroopsFromOrderedTargetType(string currentStepTarget, List<PuzzleTroop> teamTroops, int repeats = 0)
	{
		// Stops recursion at depth 10 and returns null at that point.
		if (repeats >= 10)
		{
			Debug.LogError("Recursive Function FOUND! Breaking out before we crash the game!");
			return null;
		}
		List<PuzzleTroop> getTroops = new List<PuzzleTroop>();
		repeats += 1;
		if (currentStepTarget.Contains("Two"))
		{
			string targetSingular = currentStepTarget.Replace("Two", string.Empty);
			getTroops.AddRange(GetTroopsFromOrderedTargetType(targetSingular, teamTroops, repeats));
			getTroops.AddRange(GetTroopsFromOrderedTargetType("Second" + targetSingular, teamTroops, repeats));
		}
		else if (currentStepTarget.Contains("FirstLast"))
		{
			getTroops.AddRange(GetTroopsFromOrderedTargetType("First", teamTroops, repeats));
			getTroops.AddRange(GetTroopsFromOrderedTargetType("Last", teamTroops, repeats));
		}
		else if (currentStepTarget.Contains("Second"))
		{
			getTroops.Add(currentStepTarget.Contains("Last") ? GetTroopFromListByIndex(ref teamTroops, 2) : GetTroopFromListByIndex(ref teamTroops, 1));
		}
		else if (currentStepTarget.Contains("First") || currentStepTarget.Contains("Front"))
		{
			getTroops.Add(GetTroopFromListByIndex(ref teamTroops, 0));
		}
		else if (currentStepTarget.Contains("Last"))
		{
			getTroops.Add(GetTroopFromListByIndex(ref teamTroops, 3));
		}
		else if (currentStepTarget.Contains("Weakest"))
		{
			getTroops.Add(GetWeakestEnemy(ref teamTroops));
		}
		else if (currentStepTarget.Contains("Strongest"))
		{
			getTroops.Add(GetStrongestEnemy(ref teamTroops));
		}
		else
		{
			getTroops.AddRange(teamTroops);
		}
		
		return getTroops;
	}
	
	private List<PuzzleTroop> GetTroopsForStatusEffect(string currentStepTarget, List<PuzzleTroop> teamTroops)
	{
		PuzzleTroop.StatusEffect[] checkEffects = PuzzleTroop.StringContainsToStatusEffectEnum(currentStepTarget);
		
		List<PuzzleTroop> getTroops = new List<PuzzleTroop>();
		for (int idx = 0; idx < teamTroops.Count; idx++)
		{
			PuzzleTroop checkTroop = teamTroops[idx];
			if (checkTroop != null && checkTroop.HasStatusEffect(checkEffects))
			{
				getTroops.Add(checkTroop);
			}
		}
		return getTroops;
	}
	
	private List<PuzzleTroop> GetTroopsForManaColor(string currentStepTarget, List<PuzzleTroop> teamTroops, SpellStep spellStep)
	{
		List<PuzzleTroop> getTroops = new List<PuzzleTroop>();

        GemColor gemColor1 = GetTargetGemColor(ref spellStep.Color1, ref currentStepTarget);
		GemColor gemColor2 = GetTargetGemColor(ref spellStep.Color2, ref currentStepTarget);
		
		for (int idx = 0; idx < teamTroops.Count; idx++)
		{
			PuzzleTroop checkTroop = teamTroops[idx];
			if (checkTroop != null)
			{
				if (checkTroop.NeedsManaOfType(gemColor1) || checkTroop.NeedsManaOfType(gemColor2))
				{
					getTroops.Add(checkTroop);
				}
			}
		}
		return getTroops;
	}

	/// <summary>
	/// Positions refer to the living list, not team slots, and they are clamped. Asking for
	/// position 3 when two troops live returns the one at position 1. Returns null for a null or
	/// empty list.
	/// </summary>
	private PuzzleTroop GetTroopFromListByIndex(ref List<PuzzleTroop> troops, int selectIndex)
	{
		if (troops == null || troops.Count == 0)
		{
			return null;
		}
		if (troops.Count <= selectIndex)
		{
			selectIndex = troops.Count - 1;
		}
		else if (selectIndex < 0)
		{
			selectIndex = 0;
		}
		return troops[selectIndex];
	}
	
	/// <summary>
	/// Starts from the troop's team slot and walks the full team through GetTroop. Without
	/// ignoreGaps only the immediately adjacent slot on each side is tried, so a dead neighbour
	/// yields nothing on that side. With onlyOneTroop false and ignoreGaps true, every living troop
	/// in that direction is collected.
	/// </summary>
	private List<PuzzleTroop> GetAdjacentTroops(PuzzleTroop targetTroop, bool getAbove = true, bool getBelow = true, bool onlyOneTroop = true, bool ignoreGaps = false)
	{
		List<PuzzleTroop> adjacentTroops = new List<PuzzleTroop>();
		PuzzlePlayer troopPlayer = targetTroop.PuzzlePlayer;
		int index = targetTroop.GetTroopIndex();
		int indexAbove = index - 1;
		int indexBelow = index + 1;
		
		if (getAbove)
		{
			PuzzleTroop troopAbove = null;
			while (indexAbove >= 0)
			{
				troopAbove = troopPlayer.GetTroop(indexAbove);
				if (troopAbove != null && !troopAbove.IsDead)
				{
					adjacentTroops.Add(troopAbove);
					if (onlyOneTroop)
					{
						break;
					}
				}
				if (!ignoreGaps)
				{
					break;
				}
				indexAbove--;
			}
		}
		if (getBelow)
		{
			PuzzleTroop troopBelow = null;
			while (indexBelow < troopPlayer.Troops.Count)
			{
				troopBelow = troopPlayer.GetTroop(indexBelow);
				if (troopBelow != null && !troopBelow.IsDead)
				{
					adjacentTroops.Add(troopBelow);
					if (onlyOneTroop)
					{
						break;
					}
				}
				if (!ignoreGaps)
				{
					break;
				}
				indexBelow++;
			}
		}
		
		return adjacentTroops;
	}

	private int GetTroopCombinedStat(PuzzleTroop checkTroop)
	{
		// Health plus armour plus attack times AttackStatMultiplier. Health 20, armour 5 and
		// attack 6 give 37 with the default multiplier.
		return checkTroop.GetHealth() + checkTroop.GetArmor() + checkTroop.GetAttack() * chosenWeighting.AttackStatMultiplier;
	}
	
	/// <summary>
	/// The lowest health plus armour wins, and ties keep the earlier troop. An empty list returns
	/// null.
	/// </summary>
	private PuzzleTroop GetWeakestEnemy(ref List<PuzzleTroop> troops)
	{
		int checkWeakness = int.MaxValue;
		PuzzleTroop weakestTroop = null;
		for (int troopIndex = 0; troopIndex < troops.Count; troopIndex++)
		{
			PuzzleTroop checkTroop = troops[troopIndex];
			int calculatedWeakness = checkTroop.GetHealth() + checkTroop.GetArmor();
			if (calculatedWeakness < checkWeakness)
			{
				checkWeakness = calculatedWeakness;
				weakestTroop = checkTroop;
			}
		}
		return weakestTroop;
	}
	
	private PuzzleTroop GetStrongestEnemy(ref List<PuzzleTroop> troops)
	{
		// Because the best score starts at 0, a troop whose health plus armour is not above zero
		// is never chosen.
		int checkStrength = 0;
		PuzzleTroop strongestTroop = null;
		for (int troopIndex = 0; troopIndex < troops.Count; troopIndex++)
		{
			PuzzleTroop checkTroop = troops[troopIndex];
			int calculatedStrength = checkTroop.GetHealth() + checkTroop.GetArmor();
			if (calculatedStrength > checkStrength)
			{
				checkStrength = calculatedStrength;
				strongestTroop = checkTroop;
			}
		}
		return strongestTroop;
	}
	
	/// <summary>
	/// Only the first matching keyword filters: NotSelf, then Color (DataInt read as a gem colour),
	/// then Kingdom, then Type. Removal walks backward so that removing an entry does not shift the
	/// ones still to be checked.
	/// </summary>
	private void RemoveUnnecessaryTroopsFromList(ref List<PuzzleTroop> troopCheckList, SpellStep step, PuzzleTroop currentTroop)
	{
		string target = step.Target;
		if (target.Contains("NotSelf") && troopCheckList.Contains(currentTroop))
		{
			troopCheckList.Remove(currentTroop);
		}
		else if (target.Contains("Color"))
		{
			for (int troopIndex = troopCheckList.Count - 1; troopIndex >= 0; troopIndex--)
			{
				if (!troopCheckList[troopIndex].NeedsManaOfType((GemColor)step.DataInt))
				{
					troopCheckList.RemoveAt(troopIndex);
				}
			}
		}
		else if (target.Contains("Kingdom"))
		{
			for (int troopIndex = troopCheckList.Count - 1; troopIndex >= 0; troopIndex--)
			{
				if (!troopCheckList[troopIndex].IsFromKingdom(step.DataInt))
				{
					troopCheckList.RemoveAt(troopIndex);
				}
			}
		}
		else if (target.Contains("Type"))
		{
			for (int troopIndex = troopCheckList.Count - 1; troopIndex >= 0; troopIndex--)
			{
				if (!troopCheckList[troopIndex].IsTroopType(step.Data))
				{
					troopCheckList.RemoveAt(troopIndex);
				}
			}
		}
	}

	/// <summary>
	/// "All" targets that hit several troops are summed with a falloff. [300, 100, 200] sorts to
	/// 300, 200, 100 and gives 300 + 100 + 33 = 433 with integer division. Any other target takes
	/// the best single troop. An empty array gives 0.
	/// </summary>
	private int CalculateWeightingFromTroopsDependingOnTarget(SpellStep step, int[] calculatedWeightings)
	{
		if (calculatedWeightings.Length <= 0)
		{
			return 0;
		}
		
		string target = step.Target;
        int weightingCount = calculatedWeightings.Length;
		if (weightingCount > 1 && target.Contains("All"))
		{
            int finalWeighted = 0;
			List<int> sortedWeightings = new List<int>();
			sortedWeightings.AddRange(calculatedWeightings);
            sortedWeightings.Sort(delegate (int a, int b)
			{
				return -a.CompareTo(b);
			});
            
            for (int i = 0; i < weightingCount; i++)
            {
                finalWeighted += sortedWeightings[i] / (i + 1);
			}

            return finalWeighted;
		}
		return Mathf.Max(calculatedWeightings);
	}

	private BoardSpellArea GetAffectedBoardTarget(SpellStep step)
	{
		string boardTarget = step.BoardTarget;
		return GetAffectedBoardTarget(boardTarget);
	}

	/// <summary>
	/// Builds a stencil of rows of bools plus a centre cell. Single is 1x1. Block has 3 rows when
	/// it ends with "3" and 3 columns when it contains "3x". Row and Column together make a 15x15
	/// cross, Column alone is 16x1 and Row alone is 1x16. Surrounding is a 3x3 ring, and Diagonals
	/// is an X on 15x15, or GRID_SIZE when "Fixed".
	/// </summary>
	private BoardSpellArea GetAffectedBoardTarget(string boardTarget)
	{
		BoardSpellArea returnArea = new BoardSpellArea();
		// "None" or empty returns an area with no stencil whose IsValid keeps its default of true.
		if (boardTarget == "None" || string.IsNullOrEmpty(boardTarget))
		{
			return returnArea;
		}

		bool[][] affectedArea = null;
		Point centerPos = new Point();
		bool rebaseCenter = false;
		bool hasCenter = false;
		if (boardTarget.Contains("Single"))
		{
			affectedArea = new bool[1][];
			affectedArea[0] = new bool[1];
		}
		else if (boardTarget.Contains("Block"))
		{
			int vertRow = boardTarget.EndsWith("3") ? 3 : 1;
            affectedArea = new bool[vertRow][];
			int horHor = boardTarget.Contains("3x") ? 3 : 1;
			for (int arrayIndex = 0; arrayIndex < affectedArea.Length; arrayIndex++)
			{
				affectedArea[arrayIndex] = new bool[horHor];
			}
		}
		else if (boardTarget.Contains("Row") || boardTarget.Contains("Column"))
		{
			bool isRow = boardTarget.Contains("Row");
			bool isColumn = boardTarget.Contains("Column");
			if (isColumn && isRow)
			{
				int width = 15;
				int height = 15;
				int centerX = Mathf.FloorToInt(width * 0.5f);
				int centerY = Mathf.FloorToInt(height * 0.5f);
                affectedArea = new bool[width][];
				for (int arrayIndex = 0; arrayIndex < affectedArea.Length; arrayIndex++)
				{
					affectedArea[arrayIndex] = new bool[height];
					for (int insideIndex = 0; insideIndex < affectedArea[arrayIndex].Length; insideIndex++)
					{
						affectedArea[arrayIndex][insideIndex] = arrayIndex == centerX || insideIndex == centerY;
					}
				}
				rebaseCenter = true;
			}
			else if (isColumn)
			{
                affectedArea = new bool[16][];
				for (int idx = 0; idx < affectedArea.Length; idx++)
				{
					affectedArea[idx] = new bool[1] { true };
				}
			}
			else if (isRow)
			{
				affectedArea = new bool[1][];
				affectedArea[0] = new bool[16];
				for (int idx = 0; idx < affectedArea[0].Length; idx++)
				{
					affectedArea[0][idx] = true;
				}
			}
		}
		else if (boardTarget.Contains("Surrounding"))
		{
			affectedArea = new bool[3][];
			for (int arrayIndex = 0; arrayIndex < affectedArea.Length; arrayIndex++)
			{
				affectedArea[arrayIndex] = new bool[3];
				for (int idx = 0; idx < affectedArea[arrayIndex].Length; idx++)
				{
					affectedArea[arrayIndex][idx] = true;
				}
			}
			affectedArea[1][1] = false;
			rebaseCenter = true;
		}
		else if (boardTarget.Contains("Diagonals"))
		{
			int length, height;
			if (boardTarget.Contains("Fixed"))
			{
				length = PuzzleUI.GRID_SIZE;
				height = PuzzleUI.GRID_SIZE;
			}
			else
			{
				length = 15;
				height = 15;
			}
            affectedArea = new bool[length][];
			for (int arrayIndex = 0; arrayIndex < affectedArea.Length; arrayIndex++)
			{
				affectedArea[arrayIndex] = new bool[height];
				affectedArea[arrayIndex][arrayIndex] = true;
				affectedArea[arrayIndex][affectedArea[arrayIndex].Length - arrayIndex - 1] = true;
			}
			rebaseCenter = true;
		}

		// Shapes without their own pattern (Single, Block, Row, Column) start all false, so they
		// are filled completely here. The cross, ring and X keep their pattern.
		if (!rebaseCenter && affectedArea != null)
		{
			// All should just return all spell targets
			for (int arrayNum = 0; arrayNum < affectedArea.Length; arrayNum++)
			{
				for (int innerNum = 0; innerNum < affectedArea[arrayNum].Length; innerNum++)
				{
					affectedArea[arrayNum][innerNum] = true;
				}
			}
		}

		if (!hasCenter && affectedArea != null)
		{
			// The centre is the middle row and the middle of that row, rounded down. A 3x3 block
			// centres on (1,1), and a 1x16 row centres on column 8, so placing it at column c
			// covers columns c - 8 to c + 7.
			centerPos.Y = Mathf.FloorToInt(affectedArea.Length * 0.5f);
			if (centerPos.Y < affectedArea.Length && centerPos.Y >= 0 && affectedArea[centerPos.X] != null)
			{
				centerPos.X = Mathf.FloorToInt(affectedArea[centerPos.Y].Length * 0.5f);
			}
		}

		returnArea.AffectedBoardArea = affectedArea;
		returnArea.CenterPosition = centerPos;
		return returnArea;
	}
	
	/// <summary>
	/// AffectedBoardArea is indexed [row][column]. CenterPosition has X as column and Y as row.
	/// Stencil cell [r][c] placed at (x, y) lands on column x + c - X and row y + r - Y. IsValid is
	/// false when AnalyseBoard found no usable position.
	/// </summary>
	public class BoardSpellArea
	{
		public bool[][] AffectedBoardArea;
		public Point CenterPosition;
		public bool IsValid = true;

		public BoardSpellArea()
		{
		
		}

		public BoardSpellArea(bool[][] affectedArea, int x, int y, bool isValid)
		{
			AffectedBoardArea = affectedArea;
			CenterPosition = new Point(x, y);
			IsValid = isValid;
		}

		public BoardSpellArea(bool[][] affectedArea, Point centerPos, bool isValid)
		{
			AffectedBoardArea = affectedArea;
			CenterPosition = centerPos;
			IsValid = isValid;
		}
	}
	/// <summary>
	/// AnalyseBoard: Returns the valid affected area with a center position at the highest value in the return.
    /// The center position is 0,0 if the board target is unaffected by the specific gems
	/// </summary>
	public BoardSpellArea AnalyseBoard(ref BoardSpellArea affectedArea, GemColor color1, GemColor color2, string spellTarget)
	{
		if (affectedArea == null)
		{
			return null;
		}
		int[][] affectedSpellArea = new int[PuzzleUI.GRID_SIZE][];
		for (int idx = 0; idx < affectedSpellArea.Length; idx++)
		{
			affectedSpellArea[idx] = new int[PuzzleUI.GRID_SIZE];
		}

		// With no colours given, the step looks for Skull plus the best non-damage colour. With
		// only the first colour given, both slots use it.
		if (color2 == GemColor.None)
		{
			color2 = color1 == GemColor.None ? GetBestGemColorFromWeightings(true) : color1;
		}
		if (color1 == GemColor.None)
		{
			color1 = GemColor.Skull;
		}

		List<GemColor> validTargets = GetValidGemTargets(spellTarget);
		int bestWeight = DO_NOT_CAST_SPELL;
		Point bestPosition = new Point();
		bool isValid = false;
		// Tries the stencil centred on every cell whose gem has a valid target colour and keeps
		// the best score. Equal scores replace the current best on a coin flip, so ties do not
		// always favour the first cell scanned.
		for (int idx = 0; idx < affectedSpellArea.Length; idx++)
		{
			for (int idy = 0; idy < affectedSpellArea[idx].Length; idy++)
			{
				// The outer loop is the row and the inner the column, which is why BoardAreaWeight
				// and bestPosition receive them in (column, row) order.
				var gem = puzzleUI.GetGemYX(idx, idy);
				if (gem == null || !validTargets.Contains(gem.GemColor))
				{
					continue;
				}
				affectedSpellArea[idx][idy] = BoardAreaWeight(ref affectedArea, idy, idx, color1, color2);
				if (affectedSpellArea[idx][idy] > bestWeight || (affectedSpellArea[idx][idy] == bestWeight && UnityEngine.Random.value > 0.5f))
				{
					bestWeight = affectedSpellArea[idx][idy];
					bestPosition.X = idy;
					bestPosition.Y = idx;
					isValid = true;
				}
			}
		}

		bool[][] trueAffectedArea = GetFullBoardFromBoardSpellArea(ref affectedArea, bestPosition.X, bestPosition.Y);
		var returnSpellArea = new BoardSpellArea(trueAffectedArea, bestPosition, isValid);
		return returnSpellArea;
	}

	/// <summary>
	/// Builds the target colours from those present on the board. ManaGemsOnly takes indices below
	/// Skull, and AllGemsIncludingBlocks takes the first 8 indices. "Gems" targets keep colours
	/// whose own or parent name appears in the target, or, with "Not", those whose name does not,
	/// up to 8 indices, or 9 with "Block". Anything else takes every present colour of the first 9.
	/// </summary>
	private List<GemColor> GetValidGemTargets(string spellTarget)
	{
		var getColors = new List<GemColor>();
		bool manaOnlyTarget = spellTarget == "ManaGemsOnly";
		bool blockColorsTarget = spellTarget.Contains("Block");
		bool getAllGems = spellTarget == "AllGemsIncludingBlocks";
		int maxColors = 8;
		if (manaOnlyTarget)
		{
			maxColors = (int)GemColor.Skull;
		}
		else if (blockColorsTarget)
		{
			maxColors = 9;
		}
		if (manaOnlyTarget || getAllGems)
		{
			for (int idx = 0; idx < maxColors; idx++)
			{
				if (puzzleUI.CountGemsOfType((GemColor)idx, null, false) > 0)
				{
					getColors.Add((GemColor)idx);
				}
			}
		}
		else if (spellTarget.Contains("Gems"))
		{
			bool containsGems = !spellTarget.Contains("Not");
			for (int idx = 0; idx < maxColors; idx++)
			{
                GemColor checkColor = (GemColor)idx;
				if (puzzleUI.CountGemsOfType((GemColor)idx, null, false) == 0)
				{
					continue;
				}
				bool foundColor = spellTarget.Contains(checkColor.ToString());
				if (!foundColor && GemColorFunctions.GetSubtypeParent(checkColor) != GemColor.None)
				{
					if (spellTarget.Contains(GemColorFunctions.GetSubtypeParent(checkColor).ToString()))
					{
						foundColor = true;
					}
				}
				if (containsGems && foundColor)
				{
					getColors.Add(checkColor);
				}
				else if (!containsGems && !foundColor)
				{
					getColors.Add(checkColor);
				}
			}
		}
		else
		{
			for (int idx = 0; idx < 9; idx++)
			{
				if (puzzleUI.CountGemsOfType((GemColor)idx) > 0)
				{
					getColors.Add((GemColor)idx);
				}
			}
		}
		return getColors;
	}

	/// <summary>
	/// "None" gives None. "FromTarget" and "SpecialGem" draw a random valid target colour. Any
	/// other string, or those two when no valid colour exists, is parsed by GemColors.GetValue.
	/// </summary>
	public GemColor GetTargetGemColor(ref string checkColorString, ref string spellTarget)
	{
		if (checkColorString == "None")
		{
			return GemColor.None;
		}
		else if (checkColorString == "FromTarget" || checkColorString == "SpecialGem")
		{
			var validTargets = GetValidGemTargets(spellTarget);
			if (validTargets.Count > 0)
			{
				return validTargets[UnityEngine.Random.Range(0, validTargets.Count)];
			}
		}
		return GemColors.GetValue(checkColorString);
	}

	/// <summary>
	/// Ranks colours by gem count divided by colour weight, so plentiful colours that the AI values
	/// less win. 10 gems at weight 1000 (0.01) beat 20 gems at weight 4000 (0.005). A zero weight
	/// is treated as 1 and ties are settled by coin flip.
	/// </summary>
	public GemColor GetBestGemTarget(string spellTarget)
	{
		var getTargets = GetValidGemTargets(spellTarget);
		if (getTargets.Count <= 0)
		{
			return GemColor.None;
		}

		float bestWeighting = float.MinValue;
		GemColor bestColor = GemColor.None;
		for (int idx = 0; idx < getTargets.Count; idx++)
		{
			int checkNumber = puzzleUI.CountGemsOfType(getTargets[idx]);
			int colorIndex = (int)getTargets[idx];
			float checkWeighting = checkNumber / (float)(gemMatchWeighting[colorIndex] == 0 ? 1 : gemMatchWeighting[colorIndex]);
			if (checkWeighting > bestWeighting || (checkWeighting == bestWeighting && UnityEngine.Random.value > 0.5f))
			{
				bestColor = getTargets[idx];
				bestWeighting = checkWeighting;
			}
		}
		return bestColor;
	}

	/// <summary>
	/// Scores a placement: +1 for each stencil cell over a gem of either colour and -1 for each
	/// cell where GetGemYX returns no gem. Placements that hang off the grid are therefore pushed
	/// down.
	/// </summary>
	private int BoardAreaWeight(ref BoardSpellArea affectedArea, int posX, int posY, GemColor color1, GemColor color2)
	{
		if (affectedArea == null)
		{
			return 0;
		}
		int returnAmount = 0;
		int centerX = affectedArea.CenterPosition.X;
		int centerY = affectedArea.CenterPosition.Y;
		for (int idx = 0; idx < affectedArea.AffectedBoardArea.Length; idx++)
		{
			for (int idy = 0; idy < affectedArea.AffectedBoardArea[idx].Length; idy++)
			{
				if (affectedArea.AffectedBoardArea[idx][idy] == false)
				{
					continue;
				}
				int offsetX = posX + (idy - centerX);
				int offsetY = posY + (idx - centerY);
				var gem = puzzleUI.GetGemYX(offsetY, offsetX);
				if (gem != null)
				{
					GemColor color = gem.GemColor;
					returnAmount += (color == color1 || color == color2) ? 1 : 0;
				}
				else
				{
					returnAmount--;
				}
			}
		}
		return returnAmount;
	}
	
	/// <summary>
	/// Stamps the stencil onto a GRID_SIZE square board at one position, leaving out cells that
	/// ValidGemPosition rejects.
	/// </summary>
	private bool[][] GetFullBoardFromBoardSpellArea(ref BoardSpellArea affectedArea, int posX, int posY)
	{
		if (affectedArea == null)
		{
			return null;
		}
		bool[][] returnBoard = new bool[PuzzleUI.GRID_SIZE][];
		for (int idx = 0; idx < returnBoard.Length; idx++)
		{
			returnBoard[idx] = new bool[PuzzleUI.GRID_SIZE];
		}
		int centerX = affectedArea.CenterPosition.X;
		int centerY = affectedArea.CenterPosition.Y;
		for (int idx = 0; idx < affectedArea.AffectedBoardArea.Length; idx++)
		{
			for (int idy = 0; idy < affectedArea.AffectedBoardArea[idx].Length; idy++)
			{
				if (affectedArea.AffectedBoardArea[idx][idy] == false)
				{
					continue;
				}
				int offsetX = posX + (idy - centerX);
				int offsetY = posY + (idx - centerY);
				if (puzzleUI.ValidGemPosition(offsetX, offsetY))
				{
					returnBoard[offsetY][offsetX] = true;
				}
			}
		}
		return returnBoard;
	}
	
	/// <summary>
	/// Stamps the stencil around gems of either colour, scanning row by row. A numMatches of zero
	/// or less means no limit. Once a positive budget is spent, later matches are still stamped on
	/// a coin flip, so with a budget of 2 and 5 matching gems the first two always count and each
	/// of the other three half the time.
	/// </summary>
	private bool[][] GetFullBoardFromBoardSpellArea(ref BoardSpellArea affectedArea, GemColor color1 = GemColor.None, GemColor color2 = GemColor.None, int numMatches = 0)
	{
		if (affectedArea == null)
		{
			return null;
		}
		bool[][] returnBoard = new bool[PuzzleUI.GRID_SIZE][];
		for (int idx = 0; idx < returnBoard.Length; idx++)
		{
			returnBoard[idx] = new bool[PuzzleUI.GRID_SIZE];
		}
		numMatches = numMatches <= 0 ? int.MaxValue : numMatches;
		for (int idx = 0; idx < returnBoard.Length; idx++)
		{
			for (int idy = 0; idy < returnBoard[idx].Length; idy++)
			{
				var gem = puzzleUI.GetGemYX(idx, idy);
				if (gem == null)
				{
					continue;
				}
				if (color1 == gem.GemColor || color2 == gem.GemColor)
				{
					if (numMatches > 0 || UnityEngine.Random.value > 0.5f)
					{
						SetBoardDataAtPosition(ref affectedArea, ref returnBoard, idy, idx);
						numMatches--;
					}
				}
			}
		}
		return returnBoard;
	}

	/// <summary>
	/// Marks cells true without clearing any, so overlapping stamps simply union.
	/// </summary>
	private void SetBoardDataAtPosition(ref BoardSpellArea affectedArea, ref bool[][] fullBoard, int posX, int posY)
	{
		int centerX = affectedArea.CenterPosition.X;
		int centerY = affectedArea.CenterPosition.Y;
		for (int idx = 0; idx < affectedArea.AffectedBoardArea.Length; idx++)
		{
			for (int idy = 0; idy < affectedArea.AffectedBoardArea[idx].Length; idy++)
			{
				if (affectedArea.AffectedBoardArea[idx][idy] == false)
				{
					continue;
				}
				int offsetX = posX + (idy - centerX);
				int offsetY = posY + (idx - centerY);
				if (puzzleUI.ValidGemPosition(offsetX, offsetY))
				{
					fullBoard[offsetY][offsetX] = true;
				}
			}
		}
	}
	
	private int TroopHasTrait(PuzzleTroop troop, bool isEnemy = true)
	{
		return 0;
	}

	/// <summary>
	/// Returns a new list holding the same troop references.
	/// </summary>
	public List<PuzzleTroop> CopyList(ref List<PuzzleTroop> refList) {
        return new List<PuzzleTroop>(refList);
	}

	/// <summary>
	/// Logs the moves in their current list order, numbered from 1.
	/// </summary>
	public void DisplayDebugInfo()
	{
		string returnString = string.Empty;
		for (int moveIndex = 0; moveIndex < MovesAvailable.Count; moveIndex++)
		{
			returnString += ((moveIndex + 1) + ". " + MovesAvailable[moveIndex].ToString() + "\n");
		}
		Debug.Log(returnString);
	}
}
