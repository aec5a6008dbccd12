/*
 * Handles the battle-side consequences of gem matches and spells on the puzzle screen.
 * AdjustPlayerMana adds per-color bonuses and runs the "match_mana" traits. It then credits mana
 * and turns the skull count into damage to the opponent, passing it through the skull trait hooks.
 * StartAITurn and AIPerformAction pick and play AI moves. SelectTheSpellTarget collects valid
 * troop or grid targets and sends them to the AI choosers or to the human highlight. The damage
 * and mana effect methods read origins stored by the SetDamageOrigin and SetManaOrigin calls, then
 * reset them. StartedSpellCast and EndedSpellCast keep a nesting count of casts in progress.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class PuzzleUI : GWMenu
{
	/// <summary>
	/// Credits collected mana to one player and deals skull damage to the other. Only index 6 of
	/// the array feeds skull damage, and index 7 is added to it. activateManaMatchTraits is passed
	/// by ref and set to false once the match traits fire, so later calls in the same resolution
	/// skip them. A negative playerIndex is treated as player 0.
	/// </summary>
	public void AdjustPlayerMana(int playerIndex, int[] manaCollected, ref bool activateManaMatchTraits, bool collectedFromBoard = false, bool wasMatch = false, PuzzleTroop pAdjustmentCause = null)
	{
		if (!this.IsBattle)
		{
			return;
		}
		if (playerIndex < 0)
		{
			playerIndex = 0;
		}
		PuzzlePlayer player = this.GetPlayer(playerIndex);
		int opponentIndex;
		if (playerIndex == 0)
		{
			opponentIndex = 1;
		}
		else
		{
			opponentIndex = 0;
		}
		PuzzlePlayer opponent = this.GetPlayer(opponentIndex);
		// Tracks only the bonus part of each color so AdjustMana gets it apart from the base
		// amount.
		int[] manaBonus = new int[9];
		if (wasMatch)
		{
			// Bonuses go only to colors that were actually collected. For example, 3 red gems with
			// a red bonus of 1 become 4 red, and manaBonus records 1.
			for (int i = 0; i < manaCollected.Length; i++)
			{
				if (manaCollected[i] != 0)
				{
					manaBonus[i] += this.m_nManaBonus[playerIndex][i];
					manaCollected[i] += this.m_nManaBonus[playerIndex][i];
				}
			}
			if (!this.HasDamageBeenRecorded(manaCollected) && activateManaMatchTraits)
			{
				string sEffect = "match_mana";
				PuzzleTroop activeTroop = player.GetActiveTroop();
				TraitParams traitParams = new TraitParams();
				traitParams.nManaCollected = manaCollected;
				traitParams.nPlayerTurn = this.GetPlayerTurn();
				// The "match_mana" traits may rewrite the array, so the result replaces
				// manaCollected before any totals are taken.
				TraitParams matchManaResult = this.ActivateTraits(sEffect, activeTroop, traitParams);
				manaCollected = matchManaResult.nManaCollected;
				activateManaMatchTraits = false;
			}
		}
		int manaEarned = 0;
		// m_nManaEarned counts only mana gem types, so skull entries in the same array are left
		// out of this total.
		for (int j = 0; j < manaCollected.Length; j++)
		{
			if (GemColorFunctions.IsManaGemType((GemColor)j))
			{
				manaEarned += manaCollected[j];
			}
		}
		player.m_nManaEarned += manaEarned;
		player.AdjustMana(manaCollected, null, manaBonus);
		if (this.HasDamageBeenRecorded(manaCollected))
		{
			bool trueDamage = false;
			int skullDamage = manaCollected[6];
			PuzzleTroop damageCause = null;
			// Damage from the active troop's attack applies only to gems collected from the board,
			// and only when the opponent's first troop can take skull damage. Otherwise the raw
			// skull count is the damage.
			if (collectedFromBoard && opponent.IsFirstTroopEligibleForSkullDamage())
			{
				if (wasMatch)
				{
					damageCause = player.GetActiveTroop();
					if (damageCause != null)
					{
						int attack = damageCause.GetAttack();
						// Match size sets the damage from the attacker's attack. A 3-skull match
						// deals attack, 4 deals attack+1, and 5 or more deals attack+2. With
						// attack 6 and 4 skulls this gives 7, before index 7 is added. If there is
						// no active troop, the skull count itself stays as the damage.
						if (skullDamage == 4)
						{
							skullDamage = attack + 1;
						}
						else if (skullDamage >= 5)
						{
							skullDamage = attack + 2;
						}
						else
						{
							skullDamage = attack;
						}
					}
					skullDamage += manaCollected[7];
					// The trait chain runs in a fixed order: attacker "match_skulls", then
					// defender "on_skull_attacked" (skipped while the attacker is enraged), then
					// attacker "on_skull_damage". Each step may change the amount and the
					// true-damage flag, and each result feeds the next step.
					if (activateManaMatchTraits)
					{
						PuzzleTroop defender = opponent.GetActiveTroop();
						string matchSkullsEffect = "match_skulls";
						PuzzleTroop matchSkullsTroop = damageCause;
						TraitParams traitParams = new TraitParams();
						traitParams.nDamageAmount = skullDamage;
						traitParams.bTrueDamage = trueDamage;
						traitParams.pPuzzleTroop = defender;
						TraitParams matchSkullsResult = this.ActivateTraits(matchSkullsEffect, matchSkullsTroop, traitParams);
						skullDamage = matchSkullsResult.nDamageAmount;
						trueDamage = matchSkullsResult.bTrueDamage;
						if (damageCause != null && !damageCause.HasEnraged())
						{
							// The defender is fetched again after each trait step, because a trait
							// may have changed the opponent's active troop.
							defender = opponent.GetActiveTroop();
							string skullAttackedEffect = "on_skull_attacked";
							PuzzleTroop skullAttackedTroop = defender;
							TraitParams skullAttackedParams = new TraitParams();
							skullAttackedParams.nDamageAmount = skullDamage;
							skullAttackedParams.bTrueDamage = trueDamage;
							skullAttackedParams.pPuzzleTroop = damageCause;
							TraitParams skullAttackedResult = this.ActivateTraits(skullAttackedEffect, skullAttackedTroop, skullAttackedParams);
							skullDamage = skullAttackedResult.nDamageAmount;
							trueDamage = skullAttackedResult.bTrueDamage;
						}
						defender = opponent.GetActiveTroop();
						// "on_skull_damage" fires only if damage is still positive, no dodge is
						// active, and the current defender exists and has no barrier.
						if (skullDamage > 0 && !this.OtherPlayer.IsDodgeActive() && defender != null && !defender.HasBarrier())
						{
							string skullDamageEffect = "on_skull_damage";
							PuzzleTroop skullDamageTroop = damageCause;
							TraitParams skullDamageParams = new TraitParams();
							skullDamageParams.nDamageAmount = skullDamage;
							skullDamageParams.bTrueDamage = trueDamage;
							skullDamageParams.pPuzzleTroop = opponent.GetActiveTroop();
							TraitParams skullDamageResult = this.ActivateTraits(skullDamageEffect, skullDamageTroop, skullDamageParams);
							skullDamage = skullDamageResult.nDamageAmount;
							trueDamage = skullDamageResult.bTrueDamage;
						}
						activateManaMatchTraits = false;
					}
					// Records the attacker for the later ShowTroopAttack. If there is no active
					// troop, the earlier value is kept.
					this.m_pTroopToAttack = (damageCause ?? this.m_pTroopToAttack);
					// Enrage is consumed by this attack. It scales the damage by the configured
					// multiplier, rounded to the nearest int, and skips the defender's
					// "received_skull_damage" traits.
					if (damageCause != null && damageCause.HasEnraged())
					{
						damageCause.PopEnraged();
						damageCause.RemoveEnraged();
						skullDamage = Mathf.RoundToInt((float)skullDamage * GWGameState.Inst.Features.EnragedDamageMultiplier);
					}
					else if (skullDamage > 0 && !this.OtherPlayer.IsDodgeActive())
					{
						string receivedSkullDamageEffect = "received_skull_damage";
						PuzzleTroop receivedSkullDamageTroop = opponent.GetActiveTroop();
						TraitParams traitParams = new TraitParams();
						traitParams.nDamageAmount = skullDamage;
						traitParams.bTrueDamage = trueDamage;
						traitParams.pPuzzleTroop = damageCause;
						TraitParams receivedSkullDamageResult = this.ActivateTraits(receivedSkullDamageEffect, receivedSkullDamageTroop, traitParams);
						skullDamage = receivedSkullDamageResult.nDamageAmount;
						trueDamage = receivedSkullDamageResult.bTrueDamage;
					}
					// Dodge is checked again after every trait, so an active dodge always leaves
					// zero damage here, whatever the traits returned.
					if (this.OtherPlayer.IsDodgeActive())
					{
						skullDamage = 0;
					}
					// Submerged and blessed are removed from the attacker once it has made a skull
					// attack.
					if (damageCause != null)
					{
						if (damageCause.HasSubmerged())
						{
							damageCause.RemoveSubmerged(false);
						}
						if (damageCause.HasBlessed())
						{
							damageCause.RemoveBlessed();
						}
					}
				}
				else
				{
					skullDamage += manaCollected[7];
				}
			}
			// Hunter's mark doubles the final amount for every skull path, including damage not
			// collected from the board.
			if (this.OtherPlayer.IsFirstTroopAffectedByHuntersMark())
			{
				skullDamage *= 2;
			}
			player.m_nCombatDamageDone += skullDamage;
			// The attacking troop is credited as the source when there is one. Otherwise the
			// caller's pAdjustmentCause is used.
			opponent.AdjustHealth(-skullDamage, null, false, trueDamage, false, 1, false, true, false, true, (damageCause != null) ? damageCause : pAdjustmentCause);
		}
	}

	public void DoSpell(PuzzlePlayer player, PuzzleTroop troop, AISpellMove spellMove = null)
	{
		// Counts the cast as in progress before the spell runs, so EndedSpellCast can later
		// balance it.
		this.StartedSpellCast(false);
		this.m_bCanShowHint = false;
		this.PuzzleSpell.DoSpell(this, player, troop, spellMove);
	}

	private void DoStatusEffects()
	{
		if (!this.IsBattle)
		{
			return;
		}
		// The flags gather what the current player's status effects did this turn. Each sound
		// plays at most once per call, however many troops were affected.
		AppliedEffects appliedEffects = new AppliedEffects();
		this.CurrentPlayer.DoStatusEffects(appliedEffects);
		if (appliedEffects.Poison)
		{
			PuzzleTroop.PlayStatusEffectSound(PuzzleTroop.StatusEffect.Poison);
		}
		if (appliedEffects.Cleanse)
		{
			SoundManager.Inst.PlayByPath("Sounds/FX/Cleanse");
		}
		if (appliedEffects.Burning)
		{
			PuzzleTroop.PlayStatusEffectSound(PuzzleTroop.StatusEffect.Burning);
		}
		if (appliedEffects.DeathMark)
		{
			PuzzleTroop.PlayStatusEffectSound(PuzzleTroop.StatusEffect.DeathMark);
		}
	}

	private Coroutine StartPlayerAITurn()
	{
		return base.StartCoroutine(this.StartAITurn(this.HumanPlayer));
	}

	private Coroutine StartOpponentAITurn()
	{
		return base.StartCoroutine(this.StartAITurn(this.AIPlayer));
	}

	/// <summary>
	/// Plays one AI turn for checkPlayer. With enhanced AI, it scores moves and keeps taking the
	/// next best one until one completes or none are left. If nothing was played, or enhanced AI is
	/// off (after a one-second pause), it falls back to the simple rules. A skull match or a
	/// 4-match is played first. Otherwise it tries a spell, and makes a match if no spell was cast.
	/// </summary>
	private System.Collections.IEnumerator StartAITurn(PuzzlePlayer checkPlayer)
	{
		if (!this.IsBattle)
		{
			yield break;
		}
		if (!this.m_bGameOver)
		{
			bool moveCast = false;


			if (GWGameState.Inst.Features.Use_Enhanced_AI)
			{
				PuzzleAI puzzleAI = new PuzzleAI();
				yield return StartCoroutine(puzzleAI.CalculateWeighting(this, checkPlayer, 1f));
				if (puzzleAI.MovesAvailable != null)
				{
					// AIPerformAction calls the callback only when a move really started, so a
					// rejected move makes the loop ask for the next best one.
					while (!moveCast)
					{
						AIBaseMove bestMove = puzzleAI.GetBestMove();
						if (bestMove == null) 
						{
							break;
						}
						yield return StartCoroutine(AIPerformAction(bestMove, () =>
						{
							moveCast = true;
						}));
					}
				}
			}
			else
			{
				yield return new WaitForSeconds(1f);
			}

			if (!moveCast)
			{
				if (HasMatchOfType(GemColor.Skull) || HasMatchOfSize(4, true))
				{
					StartCoroutine(DoAIMoveV1());
				}
				else if (!checkPlayer.DoAISpellV1())
				{
					StartCoroutine(DoAIMoveV1());
				}
			}
		}
	}

	/// <summary>
	/// Carries out one chosen AI move. A match shows the swap hint, waits 0.8 seconds, then swaps.
	/// A spell is cast only if its troop can cast now. moveCompleteFunction runs only when one of
	/// these actually happened. Any early exit leaves it uncalled.
	/// </summary>
	private System.Collections.IEnumerator AIPerformAction(AIBaseMove aiMove, Action moveCompleteFunction)
	{
		if (aiMove == null)
		{
			yield break;
		}
		bool moveComplete = false;
		if (aiMove.Type == AIBaseMove.MoveType.Match)
		{
			AIMatchMove aiMatchMove = aiMove as AIMatchMove;
			if (aiMatchMove == null)
			{
				yield break;
			}
			PuzzleUI.MatchData matchToMove = aiMatchMove.GetMatchData();
			if (matchToMove == null)
			{
				yield break;
			}
			Point newGrid = new Point(matchToMove.GridLoc);
			// Turns the move direction into the neighbouring cell. Down decreases Y and Up
			// increases it, and Left and Right change X.
			if (matchToMove.MoveDirection == PuzzleUI.MoveDirections.Down) 
			{
				newGrid.Y--;
			}
			else if (matchToMove.MoveDirection == MoveDirections.Up)
			{
				newGrid.Y++;
			}
			else if (matchToMove.MoveDirection == MoveDirections.Left)
			{
				newGrid.X--;
			}
			else if (matchToMove.MoveDirection == MoveDirections.Right)
			{
				newGrid.X++;
			}

			StartCoroutine(ShowAIMoveEffect(matchToMove.GridLoc, newGrid));
			yield return new WaitForSeconds(0.8f);
			// The swap coroutine is started but not awaited, and the move is flagged as started
			// straight away.
			StartCoroutine(ForceSwapGems(matchToMove.GridLoc, newGrid));
			this.m_bStartedMove = true;
			this.m_bDoneHeroicEffort = false;
			moveComplete = true;
		}
		else if (aiMove.Type == AIBaseMove.MoveType.CastSpell)
		{
			AISpellMove aiSpellMove = aiMove as AISpellMove;
			if (aiSpellMove == null)
			{
				yield break;
			}
			PuzzleTroop castingTroop = aiSpellMove.CastingTroop;
			if (castingTroop == null || !castingTroop.CanCastSpell())
			{
				yield break;
			}
			bool useEnhancedTargeting = GWGameState.Inst.Features.Use_Enhanced_AI_Targetting;
			// When enhanced targeting is off, null is passed so the troop picks its own target
			// instead of the one planned in the move.
			castingTroop.AICastSpell(useEnhancedTargeting ? aiSpellMove : null);
			moveComplete = true;
		}

		if (moveComplete)
		{
			moveCompleteFunction();
		}
	}

	private void ShowTurn()
	{
		if (this.IsBattle)
		{
			this.CurrentPlayer.TurnIndicator.gameObject.SetActive(true);
			this.OtherPlayer.TurnIndicator.gameObject.SetActive(false);
		}
	}

	public void SetDamageOrigin(float fPosX, float fPosY)
	{
		this.m_pDamageOrigin = new Vector3(fPosX, fPosY);
	}

	public void SetDamageOrigin(Vector3 value)
	{
		this.m_pDamageOrigin = value;
	}

	/// <summary>
	/// Does nothing unless a damage origin has been set. Vector3.zero serves as the "no origin"
	/// value, and the coroutine resets to it after each use.
	/// </summary>
	public void ShowDamageEffect(PuzzlePlayer player, int?[] nTroopDamageAmount, int nTargetIndex = -1)
	{
		if (this.m_pDamageOrigin == Vector3.zero)
		{
			return;
		}
		base.StartCoroutine(this.OnShowDamageEffect(player, nTroopDamageAmount, nTargetIndex));
	}

	/// <summary>
	/// Damage arrays have four slots, one per troop index. A null entry means the troop was not
	/// hit. Dead troops are shown only for non-zero amounts. Effect time starts at 0.6 seconds and
	/// adds 0.3 per troop shown, so two troops give 1.2. With a target index, only that troop gets
	/// the main effect. Its left and right neighbours, if they have entries, get splash effects
	/// that start 0.5 seconds later from the target's position.
	/// </summary>
	private System.Collections.IEnumerator OnShowDamageEffect(PuzzlePlayer player, int?[] nTroopDamageAmount, int nTargetIndex = -1)
	{
		DamageEffectData[] damageEffects = new DamageEffectData[4];
		float effectDuration = 0.6f;
		for (int i = 0; i < nTroopDamageAmount.Length; i++)
		{
			if (nTroopDamageAmount[i] != null)
			{
				if (nTargetIndex < 0 || i == nTargetIndex)
				{
					PuzzleTroop troop = player.GetTroop(i);
					if (troop != null && (!troop.IsDead || nTroopDamageAmount[i].Value != 0))
					{
						damageEffects[i] = new DamageEffectData
						{
							pPos = this.GetObjectPosition(troop.GetTroopCard().EffectsGroup),
							nAmount = nTroopDamageAmount[i].Value,
							troop = troop
						};
						effectDuration += 0.3f;
					}
				}
			}
		}
		GameObject gameObject = this.CreateGameObject(this.DamageEffectPrefab, base.transform);
		DamageEffect component = gameObject.GetComponent<DamageEffect>();
		component.Init(player, this.m_pDamageOrigin, damageEffects);
		this.StartScreenShake(GWMenu.ShakeAmount.Moderate, 0.2f);
		this.PlaySound("Sounds/FX/Damage");
		if (nTargetIndex >= 0)
		{
			Vector3 objectPosition = this.GetObjectPosition(player.GetTroop(nTargetIndex).GetTroopCard().EffectsGroup);
			int i = nTargetIndex - 1;
			if (i >= 0 && i < nTroopDamageAmount.Length && nTroopDamageAmount[i] != null)
			{
				PuzzleTroop leftTroop = player.GetTroop(i);
				if (leftTroop != null)
				{
					base.StartCoroutine(this.OnShowDamageEffectSplashDamage(new DamageEffectData
					{
						pPos = this.GetObjectPosition(leftTroop.GetTroopCard().EffectsGroup),
						nAmount = nTroopDamageAmount[i].Value,
						troop = leftTroop
					}, objectPosition, 0.5f));
				}
			}
			// Only the right-hand splash adds its 1.1 seconds to the effect duration.
			i = nTargetIndex + 1;
			if (i <= 3 && i < nTroopDamageAmount.Length && nTroopDamageAmount[i] != null)
			{
				PuzzleTroop rightTroop = player.GetTroop(i);
				if (rightTroop != null)
				{
					base.StartCoroutine(this.OnShowDamageEffectSplashDamage(new DamageEffectData
					{
						pPos = this.GetObjectPosition(rightTroop.GetTroopCard().EffectsGroup),
						nAmount = nTroopDamageAmount[i].Value,
						troop = rightTroop
					}, objectPosition, 0.5f));
					effectDuration += 1.1f;
				}
			}
		}
		// Clears the origin so the next damage effect needs a fresh SetDamageOrigin.
		this.m_pDamageOrigin = Vector3.zero;
		this.EffectsPlaying(effectDuration);
		yield break;
	}

	/// <summary>
	/// Shows one splash hit after a delay, in the troop's own slot of a four-slot array. It is
	/// skipped if the game ended during the wait.
	/// </summary>
	private System.Collections.IEnumerator OnShowDamageEffectSplashDamage(DamageEffectData effectData, Vector3 damageOrigin, float delay)
	{
		yield return new WaitForSeconds(delay);
		if (this.m_bGameOver)
		{
			yield break;
		}
		int troopIndex = effectData.troop.GetTroopIndex();
		DamageEffectData[] damageEffects = new DamageEffectData[4];
		damageEffects[troopIndex] = effectData;
		GameObject gameObject = this.CreateGameObject(this.DamageEffectPrefab, base.transform);
		DamageEffect component = gameObject.GetComponent<DamageEffect>();
		component.Init(effectData.troop.PuzzlePlayer, damageOrigin, damageEffects);
		yield break;
	}

	public void ShowTroopAttack(PuzzlePlayer player, int[] nTroopDamageAmount)
	{
		if (this.m_pTroopToAttack == null)
		{
			return;
		}
		base.StartCoroutine(this.OnShowTroopAttack(player, nTroopDamageAmount));
	}

	/// <summary>
	/// Troops with zero damage get no effect. The duration is 0.4 seconds plus 0.2 per troop hit.
	/// The attacker stored by AdjustPlayerMana is used as the effect source and then cleared, so
	/// the next call draws nothing until another skull attack sets it.
	/// </summary>
	private System.Collections.IEnumerator OnShowTroopAttack(PuzzlePlayer player, int[] nTroopDamageAmount)
	{
		DamageEffectData[] damageEffects = new DamageEffectData[4];
		float effectDuration = 0.4f;
		for (int i = 0; i < nTroopDamageAmount.Length; i++)
		{
			if (nTroopDamageAmount[i] != 0)
			{
				PuzzleTroop troop = player.GetTroop(i);
				if (troop != null)
				{
					damageEffects[i] = new DamageEffectData
					{
						pPos = this.GetObjectPosition(troop.GetTroopCard().EffectsGroup),
						nAmount = nTroopDamageAmount[i],
						troop = troop
					};
					effectDuration += 0.2f;
				}
			}
		}
		GameObject gameObject = this.CreateGameObject(this.TroopAttackEffectPrefab, base.transform);
		TroopAttackEffect component = gameObject.GetComponent<TroopAttackEffect>();
		component.Init(player, this.m_pTroopToAttack, damageEffects);
		this.m_pTroopToAttack = null;
		this.EffectsPlaying(effectDuration);
		this.StartScreenShake(GWMenu.ShakeAmount.Moderate, 0.2f);
		this.PlaySound("Sounds/FX/Damage");
		yield break;
	}

	public void SetManaOrigin(PuzzleGem gem)
	{
		this.SetManaOrigin(this.GetObjectPosition(gem.gameObject), gem.GemColor);
	}

	/// <summary>
	/// Each color keeps its own list of source positions. The Set overloads replace a color's list,
	/// while the Add overloads append and ignore colors that are not mana types.
	/// </summary>
	public void SetManaOrigin(Vector3 value, GemColor color)
	{
		this.m_pManaOrigin[(int)color].Clear();
		this.m_pManaOrigin[(int)color].Add(value);
	}

	public void SetManaOrigin(List<Vector3> value, GemColor color)
	{
		this.m_pManaOrigin[(int)color].Clear();
		this.m_pManaOrigin[(int)color].AddRange(value);
	}

	public void SetManaOrigin(float fPosX, float fPosY, GemColor color)
	{
		this.m_pManaOrigin[(int)color].Clear();
		this.m_pManaOrigin[(int)color].Add(new Vector3(fPosX, fPosY));
	}

	public void AddToManaOrigin(PuzzleGem gem)
	{
		this.AddToManaOrigin(this.GetObjectPosition(gem.gameObject), gem.GemColor);
	}

	public void AddToManaOrigin(Vector3 value, GemColor color)
	{
		if (GemColorFunctions.IsManaGemType(color))
		{
			this.m_pManaOrigin[(int)color].Add(value);
		}
	}

	public void AddToManaOrigin(List<Vector3> value, GemColor color)
	{
		if (GemColorFunctions.IsManaGemType(color))
		{
			this.m_pManaOrigin[(int)color].AddRange(value);
		}
	}

	/// <summary>
	/// Uses up the stored origins for one color. The first position places the effect, and every
	/// stored position is copied to each receiving troop. The list is then cleared, so a second
	/// call for the same color without new origins does nothing. Troops with zero mana are skipped,
	/// and the duration is 0.6 seconds plus 0.3 per troop.
	/// </summary>
	public void ShowManaEffect(PuzzlePlayer pPlayer, int[] nTroopManaAmount, GemColor nType, bool[] bTroopReceivedBonus)
	{
		if (this.m_pManaOrigin[(int)nType].Count == 0)
		{
			return;
		}
		List<ManaEffect.DisplayData> manaDisplays = new List<ManaEffect.DisplayData>();
		float effectDuration = 0.6f;
		for (int i = 0; i < nTroopManaAmount.Length; i++)
		{
			if (nTroopManaAmount[i] != 0)
			{
				PuzzleTroop troop = pPlayer.GetTroop(i);
				Vector3 objectPosition = this.GetObjectPosition(troop.GetTroopCard().ManaIcon.gameObject);
				bool bBonus = bTroopReceivedBonus != null && bTroopReceivedBonus[i];
				Vector3[] pGemPos = this.m_pManaOrigin[(int)nType].ToArray();
				manaDisplays.Add(new ManaEffect.DisplayData
				{
					pPos = objectPosition,
					nAmount = nTroopManaAmount[i],
					bBonus = bBonus,
					pGemPos = pGemPos,
					Troop = troop
				});
				effectDuration += 0.3f;
			}
		}
		ManaEffect manaEffect = this.CreateManaEffect(this.m_pManaOrigin[(int)nType][0]);
		manaEffect.Init(pPlayer, this.m_pManaOrigin[(int)nType][0], manaDisplays, nType);
		this.m_pManaOrigin[(int)nType].Clear();
		this.EffectsPlaying(effectDuration);
		this.PlaySound("Sounds/FX/Mana" + (int)nType);
	}

	public void SelectedSpellTarget(PuzzleSpell.TargetData pData)
	{
		this.PuzzleSpell.DoSteps(pData);
	}

	/// <summary>
	/// Before choosing, stealth is removed from every opponent troop and their
	/// "select_spell_target" traits run. The chooser then gets up to ten attempts. If all fail, the
	/// cast ends with a no-target message. When no other cast is still open, the turn counts as a
	/// move.
	/// </summary>
	private void AISpellSelectTroopTarget(int playerIndex, string sTarget, int nTroopCasterIndex)
	{
		int opponentIndex = (playerIndex == 1) ? 0 : 1;
		PuzzlePlayer player = this.GetPlayer(playerIndex);
		PuzzlePlayer opponent = this.GetPlayer(opponentIndex);
		PuzzleTroop troop = player.GetTroop(nTroopCasterIndex);
		Spell spellData = troop.GetSpellData();
		foreach (PuzzleTroop puzzleTroop in opponent.Troops)
		{
			puzzleTroop.MakeTraitStealth(false);
			this.ActivateTraits("select_spell_target", puzzleTroop, null);
		}
		PuzzleSpell.TargetData targetData = null;
		int i = 10;
		while (targetData == null && i > 0)
		{
			targetData = PuzzleAISpell.ChooseTroopTarget(this, this, player, opponent, nTroopCasterIndex, spellData, sTarget);
			i--;
		}
		if (targetData == null)
		{
			this.ShowNoLegalTarget();
			this.EndedSpellCast();
			if (this.m_nCastingSpell == 0)
			{
				this.m_bStartedMove = true;
			}
			Debug.LogError("Failed to find valid target for spell: " + spellData.Name);
			return;
		}
		this.SelectedSpellTarget(targetData);
	}

	private void AISpellSelectGridTarget(int playerIndex, List<PuzzleSpell.TargetData> pValidGrids, int nTroopCasterIndex)
	{
		int opponentIndex = (playerIndex == 1) ? 0 : 1;
		PuzzlePlayer player = this.GetPlayer(playerIndex);
		PuzzlePlayer opponent = this.GetPlayer(opponentIndex);
		PuzzleTroop troop = player.GetTroop(nTroopCasterIndex);
		Spell spellData = troop.GetSpellData();
		// The choice is made from the valid grids already filtered by SelectTheSpellTarget.
		PuzzleSpell.TargetData targetData = PuzzleAISpell.ChooseBoardTarget(this, this, player, opponent, nTroopCasterIndex, spellData, pValidGrids);
		this.SelectedSpellTarget(targetData);
	}

	/// <summary>
	/// Sends a spell's target request to the right handler. Player 1 is always AI-controlled, and
	/// player 0 is too under the player AI override or IsSaltyBet. Human troop targets only set
	/// waiting flags and a prompt. "Enemy" and "Ally" exclude no troop (-1), while "AllyButNotSelf"
	/// excludes the caster. Any other string is treated as a grid target.
	/// </summary>
	public void SelectTheSpellTarget(string sTarget, int nPlayerIndex, int nTroopCasterIndex, string sBoardTarget)
	{
		List<PuzzleSpell.TargetData> targetGrids = new List<PuzzleSpell.TargetData>();
		PuzzlePlayer player = this.GetPlayer(nPlayerIndex);
		int opponentIndex;
		if (nPlayerIndex == 0)
		{
			opponentIndex = 1;
		}
		else
		{
			opponentIndex = 0;
		}
		PuzzlePlayer opponent = this.GetPlayer(opponentIndex);
		if (sTarget == "Enemy")
		{
			if (nPlayerIndex == 1 || ((GWGameState.PlayerAIOverride || this.IsSaltyBet) && nPlayerIndex == 0))
			{
				this.AISpellSelectTroopTarget(nPlayerIndex, sTarget, nTroopCasterIndex);
			}
			else
			{
				opponent.SetWaitingForTargetTroop(true);
				opponent.SetCannotSelectTroopOfIndex(-1);
				this.ShowSpellTargetInfo("SelectEnemy");
			}
		}
		else if (sTarget == "Ally")
		{
			if (nPlayerIndex == 1 || ((GWGameState.PlayerAIOverride || this.IsSaltyBet) && nPlayerIndex == 0))
			{
				this.AISpellSelectTroopTarget(nPlayerIndex, sTarget, nTroopCasterIndex);
			}
			else
			{
				player.SetWaitingForTargetTroop(true);
				player.SetCannotSelectTroopOfIndex(-1);
				this.ShowSpellTargetInfo("SelectAlly");
			}
		}
		else if (sTarget == "AllyButNotSelf")
		{
			if (nPlayerIndex == 1 || ((GWGameState.PlayerAIOverride || this.IsSaltyBet) && nPlayerIndex == 0))
			{
				this.AISpellSelectTroopTarget(nPlayerIndex, sTarget, nTroopCasterIndex);
			}
			else
			{
				player.SetWaitingForTargetTroop(true);
				player.SetCannotSelectTroopOfIndex(nTroopCasterIndex);
				this.ShowSpellTargetInfo("SelectAlly");
			}
		}
		else
		{
			List<GemColor> excludedTypes = new List<GemColor>();
			// Blocks are excluded from every grid target except "AllGemsIncludingBlocks".
			if (sTarget != "AllGemsIncludingBlocks")
			{
				excludedTypes.Add(GemColor.Block);
			}
			switch (sTarget)
			{
			case "AllGemsIncludingBlocks":
				// Only "AllGemsIncludingBlocks" keeps block gems in a not-type query. "Board" uses
				// the same query with blocks left out.
				targetGrids = this.GetGridsOfNotType(excludedTypes, true);
				break;
			case "Board":
				excludedTypes.Add(GemColor.Block);
				targetGrids = this.GetGridsOfNotType(excludedTypes, true);
				break;
			case "BlueGems":
				targetGrids = this.GetGridsOfType(GemColor.Blue, true);
				break;
			case "GreenGems":
				targetGrids = this.GetGridsOfType(GemColor.Green, true);
				break;
			case "RedGems":
				targetGrids = this.GetGridsOfType(GemColor.Red, true);
				break;
			case "YellowGems":
				targetGrids = this.GetGridsOfType(GemColor.Yellow, true);
				break;
			case "PurpleGems":
				targetGrids = this.GetGridsOfType(GemColor.Purple, true);
				break;
			case "BrownGems":
				targetGrids = this.GetGridsOfType(GemColor.Brown, true);
				break;
			case "SkullGems":
				targetGrids = this.GetGridsOfType(GemColor.Skull, true);
				break;
			case "DoomskullGems":
				targetGrids = this.GetGridsOfType(GemColor.Doomskull, true);
				break;
			case "BlockGems":
				targetGrids = this.GetGridsOfType(GemColor.Block, true);
				break;
			case "ManaGemsOnly":
				excludedTypes.Add(GemColor.Skull);
				targetGrids = this.GetGridsOfNotType(excludedTypes, true);
				break;
			default:
				// A "Not" string that matches none of the names below excludes only blocks. A
				// string that is neither listed nor starts with "Not" leaves the list empty, which
				// is reported as having no legal target.
				if (sTarget.StartsWith("Not"))
				{
					if (sTarget == "NotBlueGems")
					{
						excludedTypes.Add(GemColor.Blue);
					}
					else if (sTarget == "NotBlueOrSkullGems")
					{
						excludedTypes.Add(GemColor.Blue);
						excludedTypes.Add(GemColor.Skull);
					}
					else if (sTarget == "NotGreenGems")
					{
						excludedTypes.Add(GemColor.Green);
					}
					else if (sTarget == "NotGreenOrSkullGems")
					{
						excludedTypes.Add(GemColor.Green);
						excludedTypes.Add(GemColor.Skull);
					}
					else if (sTarget == "NotRedGems")
					{
						excludedTypes.Add(GemColor.Red);
					}
					else if (sTarget == "NotRedOrSkullGems")
					{
						excludedTypes.Add(GemColor.Red);
						excludedTypes.Add(GemColor.Skull);
					}
					else if (sTarget == "NotYellowGems")
					{
						excludedTypes.Add(GemColor.Yellow);
					}
					else if (sTarget == "NotYellowOrSkullGems")
					{
						excludedTypes.Add(GemColor.Yellow);
						excludedTypes.Add(GemColor.Skull);
					}
					else if (sTarget == "NotPurpleGems")
					{
						excludedTypes.Add(GemColor.Purple);
					}
					else if (sTarget == "NotPurpleOrSkullGems")
					{
						excludedTypes.Add(GemColor.Purple);
						excludedTypes.Add(GemColor.Skull);
					}
					else if (sTarget == "NotBrownGems")
					{
						excludedTypes.Add(GemColor.Brown);
					}
					else if (sTarget == "NotBrownOrSkullGems")
					{
						excludedTypes.Add(GemColor.Brown);
						excludedTypes.Add(GemColor.Skull);
					}
					targetGrids = this.GetGridsOfNotType(excludedTypes, true);
				}
				break;
			}
			// With no valid grids the cast ends here. As in the troop path, the turn counts as a
			// move only when no other cast remains open.
			if (targetGrids.Count == 0)
			{
				this.ShowNoLegalTarget();
				this.EndedSpellCast();
				if (this.m_nCastingSpell == 0)
				{
					this.m_bStartedMove = true;
				}
			}
			else if (sBoardTarget == "Column")
			{
				this.ShowSpellTargetInfo("SelectColumn");
			}
			else if (sBoardTarget == "Row")
			{
				this.ShowSpellTargetInfo("SelectRow");
			}
			else
			{
				this.ShowSpellTargetInfo("SelectGem");
			}
			// The AI picks a grid straight away, while a human gets the highlighted grids and
			// waits for input.
			if (targetGrids.Count > 0)
			{
				if (nPlayerIndex == 1 || ((GWGameState.PlayerAIOverride || this.IsSaltyBet) && nPlayerIndex == 0))
				{
					this.AISpellSelectGridTarget(nPlayerIndex, targetGrids, nTroopCasterIndex);
				}
				else
				{
					this.HighlightGrids(targetGrids);
				}
			}
		}
	}

	/// <summary>
	/// Casts can nest. Each start raises the counter and each EndedSpellCast lowers it, and casting
	/// mode turns off only when the count returns to zero.
	/// </summary>
	public void StartedSpellCast(bool bMoveStarted = false)
	{
		this.m_nCastingSpell++;
		this.SetSpellCasting(true);
		if (bMoveStarted)
		{
			this.m_bStartedMove = true;
		}
	}

	public void EndedSpellCast()
	{
		// The count is clamped at zero, so an extra end call cannot make it negative.
		this.m_nCastingSpell = Mathf.Max(this.m_nCastingSpell - 1, 0);
		if (this.m_nCastingSpell == 0)
		{
			this.SetSpellCasting(false);
		}
	}

	public void OnRetreat()
	{
		// The retreat coroutine runs on the game-state object rather than on this menu, so its
		// lifetime follows that object.
		GWGameState.Inst.StartCoroutine(this.DoRetreat());
	}
}
