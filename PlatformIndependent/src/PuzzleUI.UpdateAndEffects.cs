using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public partial class PuzzleUI : GWMenu
{
	#region Mono Functions

	public virtual void Update()
	{
		if( GWGameState.Inst.UserData == null || !m_bGameStarted )
			return;
		
		// Checks if game needs to be sped up or not at this instance
		ModifyAnimationSpeed();

		// Update Quick Cast Info
		QuickCastModeUpdate();

		//Cheat Update
		CheatUpdate();

        //Check for garbage in column
        float fTime = Time.time;
		bool bGridMissing = false;
		for( int i = 0; i < GRID_SIZE; ++i )
		{
            for (int j = 0; j < GRID_SIZE; j++)
            {
                PuzzleGem pGem = GetGemYX(i, j);
                if (pGem != null)
                {
                    GemColor type = pGem.NewType;
                    if (pGem.MarkedForDestroy && fTime > pGem.DestroyAt)
                    {
                        DestroyGem(pGem);
                        CheckBoardMatches = true;
                    }
                    else if (type != GemColor.None && fTime > pGem.ConversionTime)
                    {
                        pGem.ConvertGem(GemColor.None);
                        CheckBoardMatches = true;
                    }
                }
                else
                {
                    if (CheckGridExists(i, j))
                    {
                        bGridMissing = true;
                        CheckBoardMatches = true;
                    }
                }
            }
		}
		
		//Check if animations need to be played
		if( !IsShowingLootReward && !AreGemsWaitingForConversion() && !AreGemsWaitingForDestroy() && !AreGemsMoving() && !AreEffectsPlaying() && !IsSpellCasting() )
		{
			if( CheckBoardMatches || m_bStartedMove )
			{
				if( !MatchAllBoardMatches() )
				{
					CheckBoardMatches = false;
					if( bGridMissing )
					{
						DropGems();
						CheckBoardMatches = true;

						// clear current match; current match could've been dropped and it needs to be matched again
						m_pMatchToShow = null;
					}
					else if( m_bStartedMove )
					{
						m_bStartedMove = false;
						m_bFirstTurn = false;
						EndTurn();
					}
				}
			}
		}
		
		//Hints
		if( m_bCanShowHint && !m_bGameOver && fTime > m_nLastActiveTime + 5 && m_nPlayerTurn == 0 && !IsSpellCasting() && !m_bStartBattleTraitsPlaying && !m_bSpecialEffectsPlaying )
			ShowSuggestedMatch(true);
		
		//The Battle Area
		if( m_bFirstTurn && !AreGemsMoving() )
		{
            if (!m_bSpecialEffectsPlayed)
            {
                m_bSpecialEffectsPlayed = true;
                m_bSpecialEffectsPlaying = true;
                StartCoroutine(StartBattlePlaySpecialEffects());
            }
#if !BUGS || !TEST_SKIP_TUTORIAL
            //First Turn Tutorial
            if (m_nShowingTutorial < 1 && !m_bSpecialEffectsPlaying)
            {
                if ( GWGameState.Inst.UserData.IsBattleTutorial() )
                {
                    if (UserData.IsOgreTutorialBattle())
                    {
                        m_nShowingTutorial = LaunchTutorial(TutorialMenu.TutorialStep.FirstEnemy, 0, 200, TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Automatic);
	                }
                    else
                    {
	                    ShowSuggestedMatch(false);
                    }
                }
                else if (IsSpellCasting())
                {
                    if (m_bOpponentCannotTakeTurn)
                        ShowSuggestedMatch(false);
                }
            }
#endif

            //Battle Traits
            if (!m_bBattleTraitsPlayed && !m_bSpecialEffectsPlaying)
            {
                m_bBattleTraitsPlayed = true;
                m_bStartBattleTraitsPlaying = true;
                ActivateTraits("start_battle", this, null);
                StartCoroutine(StartBattleTraitsDelay());
            }
            
            //Spawn Effects
            if (!m_bSpawnEffectsPlayed && !m_bStartBattleTraitsPlaying && !m_bSpecialEffectsPlaying)
            {
                m_nPlayerTurn = 0;
                StartTurn(false);
                m_bSpawnEffectsPlayed = true;

                string strSound = null;

                if (!string.IsNullOrEmpty(strSound))
                    PlaySound(strSound);
                StartCoroutine(PlaySpawnEffects());
            }
        }

		if (m_nEffectsPlayingTimer > 0)
			m_nEffectsPlayingTimer -= Time.deltaTime;
	}
	#endregion	
	
	#region Container for Gem Selection

	public void HandleGemSelection()
	{
		if( SelectedGem != null )
			SelectedGem.Shake = !SelectedGem.Shake;
	}
	#endregion
	private void UpdateCardCallout()
	{
		bool troopCanCastSpell = false;
		if ( IsPlayerTurn )
		{
			PuzzlePlayer player = GetPlayer(0);
			foreach ( PuzzleTroop troop in player.Troops )
			{
				if (troop.CanCastSpell()) 
				{
					troopCanCastSpell = true;
				}
			}
		}
		
		if ( troopCanCastSpell )
		{
			CardCallout.transform.localScale = Vector3.one * 1;
			iTween.ScaleTo( CardCallout, iTween.Hash( "islocal",true,
			                                       "scale", Vector3.one * 1.2f,
			                                       "time",0.7f,
			                                       "easetype",iTween.EaseType.easeInOutCubic,
			                                       "looptype",iTween.LoopType.pingPong) );
		}
		else
		{
			iTween.Stop( CardCallout );
			CardCallout.transform.localScale = Vector3.one * 1;
		}
	}
	private void ShowTroopTutorials()
	{
		PuzzlePlayer player = GetPlayer(0);
		foreach(PuzzleTroop troop in player.Troops)
		{
			if (troop.GetHealth() <= 0) 
				continue;
				
			if (troop.CanCastSpell())
			{
				GWButton troopCard = troop.GetTroopCard();
				if(UserData.IsFirstTutorialBattle())
				{
					m_nShowingTutorial = LaunchInteractionTutorial(TutorialMenu.TutorialStep.FirstBattleWeaponReady, ref troopCard, troop.EffectsPosition.x + troop.GetTroopCard().TroopImage.width / 2f, troop.EffectsPosition.y, QuickCastTutorialControllerEvent, new GameObject[] { CardCallout }, ResetRestrictedQuickCast, true);
					if(m_nShowingTutorial > 0)
						SetRestrictedQuickCast((GameController.Buttons)troop.QuickCastButton);
				}
				else if(UserData.IsSecondTutorialBattle())
				{
					if(m_nShowingTutorial < 1 && !troop.IsHero && !UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.SecondBattleTroopReady))
					{
						m_nShowingTutorial = LaunchInteractionTutorial(TutorialMenu.TutorialStep.SecondBattleTroopReady, ref troopCard, troop.EffectsPosition.x + troop.GetTroopCard().TroopImage.width / 2f, troop.EffectsPosition.y, QuickCastTutorialControllerEvent, new GameObject[] { CardCallout }, ResetRestrictedQuickCast, true, TutorialMenu.HorizontalAlignments.Right);
					}
					
					if(m_nShowingTutorial < 1 && !UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.SecondBattleUseSpellReminder) && UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.SecondBattleTroopReady))
					{					
						m_nShowingTutorial = LaunchInteractionTutorial(TutorialMenu.TutorialStep.SecondBattleUseSpellReminder, ref troopCard, troop.EffectsPosition.x + troop.GetTroopCard().TroopImage.width / 2f, troop.EffectsPosition.y, QuickCastTutorialControllerEvent, new GameObject[] { CardCallout }, ResetRestrictedQuickCast, true);
					}					
					
					if(m_nShowingTutorial > 0)
						SetRestrictedQuickCast((GameController.Buttons)troop.QuickCastButton);
				}
			}
			
			if (m_nShowingTutorial < 1 && (troop.HasStatusEffect() || troop.HasPositiveStatusEffect()))
			{
				ShowStatusEffectTutorials(troop);
			}

			if (m_nShowingTutorial >= 1) return;
		}

		player = GetPlayer(1);
		foreach( PuzzleTroop troop in player.Troops )
		{
			if (troop.GetHealth() <= 0) 
				continue;
			
			bool isGnome = troop.IsTreasureGnome;
			if( m_nShowingTutorial < 1 && isGnome )
			{
				TutorialMenu.TutorialStep step = TutorialMenu.TutorialStep.TreasureGnomeSpawn;
				LiveEventsStartEndTime hijackEvent = GWGameState.Inst.GetLiveEventStartEndTime( LiveEventsData.EventType.Hijack );
				if (hijackEvent != null && hijackEvent.IsEventActive() && troop.Id == hijackEvent.GachaTroop)
				{
					step = TutorialMenu.TutorialStep.HijackTroopSpawn;
				}
				else switch( troop.Id )
				{
				case 6556:
					step = TutorialMenu.TutorialStep.PetGnomeSpawn;
					break;
				case 6557:
					step = TutorialMenu.TutorialStep.SoulGnomeSpawn;
					break;
				case 6596:
					step = TutorialMenu.TutorialStep.GloryGnomeSpawn;
					break;
				case 6673:
					step = TutorialMenu.TutorialStep.JewelGnomeSpawn;
					break;
				default:
					step = GWGameState.Inst.BattleMode == GWGameState.BattleModes.LiveEvents ? TutorialMenu.TutorialStep.DuelGnomeSpawn : TutorialMenu.TutorialStep.GnomeSpawn;
					break;
				}
				
			    try
			    {
				    m_nShowingTutorial = LaunchTutorial(step, troop.EffectsPosition.x - troop.GetTroopCard().TroopImage.width / 2f, troop.EffectsPosition.y, TutorialMenu.HorizontalAlignments.Automatic, TutorialMenu.VerticalAlignments.Below, true);
			    }
			    catch (Exception error)
			    {
				    Debug.LogError("Failed showing gnome tutorial: " + error);
			    }
            }
        }		
	}

	private void ResetRestrictedQuickCast()
	{
		SetRestrictedQuickCast( GameController.Buttons.None );
	}

	private void SetRestrictedQuickCast( GameController.Buttons restrictedQuickCastTroopButton )
	{
		restrictedQuickCast = restrictedQuickCastTroopButton;
	}
	
	#region Status Effect Tutorials

	private void ShowStatusEffectTutorials( PuzzleTroop troop )
	{
		if (m_nShowingTutorial >= 1 || MenuSystem.GetTopMenu() != this) return;
        
		if (m_nShowingTutorial < 1 && troop.HasBurning())
		{
			ShowStatusEffectTutorial(TutorialMenu.TutorialStep.StatusEffectBurning, troop.Armor > 0 ? troop.GetTroopCard().BurningArmour.gameObject : troop.GetTroopCard().BurningHealth.gameObject);
		}
		if (m_nShowingTutorial < 1 && troop.HasFrozen())
		{
			ShowStatusEffectTutorial(TutorialMenu.TutorialStep.StatusEffectFrozen, troop.GetTroopCard().gameObject);
		}
		if (m_nShowingTutorial < 1 && troop.HasPoison())
		{
			ShowStatusEffectTutorial(TutorialMenu.TutorialStep.StatusEffectPoison, troop.GetTroopCard().HealthIcon.gameObject);
		}
        if (m_nShowingTutorial < 1 && troop.HasDisease())
        {
            ShowStatusEffectTutorial(TutorialMenu.TutorialStep.StatusEffectDiseased, troop.GetTroopCard().gameObject);
        }
        if (m_nShowingTutorial < 1 && troop.HasDeathMark())
        {
            ShowStatusEffectTutorial(TutorialMenu.TutorialStep.StatusEffectDeathMark, troop.GetTroopCard().DeathMarkGroup);
        }
        if (m_nShowingTutorial < 1 && troop.HasWeb())
        {
            ShowStatusEffectTutorial(TutorialMenu.TutorialStep.StatusEffectWebbed, troop.GetTroopCard().WebGroup);
        }
        if (m_nShowingTutorial < 1 && troop.HasEntangle())
        {
            ShowStatusEffectTutorial(TutorialMenu.TutorialStep.StatusEffectEntangled, troop.GetTroopCard().EntangledGroup);
        }
        if (m_nShowingTutorial < 1 && troop.HasSilence())
        {
            ShowStatusEffectTutorial(TutorialMenu.TutorialStep.StatusEffectSilenced, troop.GetTroopCard().ManaSilenceOverlay.gameObject);
        }
        if (m_nShowingTutorial < 1 && troop.HasStun())
        {
            ShowStatusEffectTutorial(TutorialMenu.TutorialStep.StatusEffectStunned, troop.GetTroopCard().StunGroup);
        }
        if (m_nShowingTutorial < 1 && troop.HasSubmerged())
        {
            ShowStatusEffectTutorial(TutorialMenu.TutorialStep.StatusEffectSubmerged, troop.GetTroopCard().SubmergedGroup);
        }
		if (m_nShowingTutorial < 1 && troop.HasEnraged())
		{
			ShowStatusEffectTutorial(TutorialMenu.TutorialStep.StatusEffectEnraged, troop.GetTroopCard().AttackIcon.gameObject);
		}
        if (m_nShowingTutorial < 1 && troop.HasBarrier())
        {
            ShowStatusEffectTutorial(TutorialMenu.TutorialStep.StatusEffectBarrier, troop.GetTroopCard().BarrierGroup);
        }
        if (m_nShowingTutorial < 1 && troop.HasEnchanted())
        {
            ShowStatusEffectTutorial(TutorialMenu.TutorialStep.StatusEffectEnchanted, troop.GetTroopCard().EnchantedGroup);
        }
        if (m_nShowingTutorial < 1 && troop.HasHuntersMark())
        {
            ShowStatusEffectTutorial(TutorialMenu.TutorialStep.StatusEffectHuntersMark, troop.GetTroopCard().gameObject);
        }
        if (m_nShowingTutorial < 1 && troop.HasFaerieFire())
        {
            ShowStatusEffectTutorial(TutorialMenu.TutorialStep.StatusEffectFaerieFire, troop.GetTroopCard().FaerieFireHealth.gameObject);
        }
        if (m_nShowingTutorial < 1 && troop.HasBlessed())
        {
            ShowStatusEffectTutorial(TutorialMenu.TutorialStep.StatusEffectBlessed, troop.GetTroopCard().gameObject);
        }
        if (m_nShowingTutorial < 1 && troop.HasCursed())
        {
            ShowStatusEffectTutorial(TutorialMenu.TutorialStep.StatusEffectCursed, troop.GetTroopCard().gameObject);
        }
        if (m_nShowingTutorial < 1 && troop.HasBleed())
        {
            ShowStatusEffectTutorial(TutorialMenu.TutorialStep.StatusEffectBleed, troop.GetTroopCard().gameObject);
        }
	}
	
	private void ShowStatusEffectTutorial( TutorialMenu.TutorialStep step, GameObject highlightObject )
	{
		Vector3 position = GetObjectPosition(highlightObject.gameObject);
		m_nShowingTutorial = GWMenuSuperSystem.Inst.LaunchHighlightTutorialMenu(step, ref highlightObject, position.x, position.y, TutorialMenu.HorizontalAlignments.Right) ? 1 : 0;
	}
	#endregion

	public void EnemyCollectedMana(PuzzleTroop troop)
	{
		m_pTroopCollectedMana = troop;
	}

	private void ResetMatchArrays()
	{
		MatchTypeHorizontal = new bool[ 19 ];
		MatchTypeVertical = new bool[ 19 ];
	}
	
	public static MoveDirections GetOppositeDirection(MoveDirections originDirection)
	{
		switch (originDirection)
		{
		case MoveDirections.Up:
			return MoveDirections.Down;
		case MoveDirections.Down:
			return MoveDirections.Up;
		case MoveDirections.Left:
			return MoveDirections.Right;
		case MoveDirections.Right:
			return MoveDirections.Left;
			
		}
		
		Debug.LogError("Opposite Direction for "+originDirection.ToString()+" does not exist", null);
		return MoveDirections.Count;
	}
	public override void PlaySound(string sound)
	{
		if (SoundsToPlayList.Contains(sound))
			return;

		SoundsToPlayList.Add(sound);
		
		if (PlaySoundsCoroutine == null)
		{
			PlaySoundsCoroutine = GWGameState.Inst.StartCoroutine(PlaySoundsAtEndOfFrame());
		}
	}
	
	private IEnumerator PlaySoundsAtEndOfFrame()
	{
		// This prevents SoundsToPlayList.Clear() from being called multiple times in one frame. Triggers a "collection was modified" error
		yield return HelperFunctions.waitForEndOfFrame;
		// This works because sound don't try to play their sound immediately when have an overridden PlaySound called.
		foreach (string soundName in SoundsToPlayList)
		{
			SoundManager.Inst.PlayByPath(soundName + ".mp3");
		}
		
		SoundsToPlayList.Clear();
		PlaySoundsCoroutine = null;
	}

	public void OnStopHintPulse()
	{
		m_bShowingSuggestedMatch = false;
		m_nLastActiveTime = Time.time;
	}
	
	#region Effects

	private void ShowExplodeRow(PuzzleSpell.TargetData targetData)
	{
		float[] arrDelay = new[]{0.3f, GEM_MOVE_DURATION, 0.1f, 0.0f, 0.0f, 0.1f, GEM_MOVE_DURATION, 0.3f};
		int[] arrIndex = new[]{3, 4, 2, 5, 1, 6, 0, 7};
		for( int i = 0; i < 8; i++ )
		{
			StartCoroutine( OnShowExplodeRow( arrDelay[i] , arrIndex[i] , targetData.nGridY ) );
		}
	}

	private IEnumerator OnShowExplodeRow(float delay, int gridX, int gridY)
	{
		yield return new WaitForSeconds(delay);
		if( ExplodeGemRowPrefab )
		{
			Vector3 position = GridToWorld( new Point( gridX, gridY ) );
			ParticleEffect pEffect = ParticleEffect.Create( ExplodeGemRowPrefab, PlayArea.transform, PARTICLE_EFFECT_DEPTH );
			pEffect.transform.localPosition = position;
		}
	}

	private void ShowExplosion(int gridX, int gridY)
	{
		if( ExplodeGemsPrefab )
		{
			Vector3 position = GridToWorld( new Point( gridX, gridY ) );
			ParticleEffect pEffect = ParticleEffect.Create( ExplodeGemsPrefab, PlayArea.transform, PARTICLE_EFFECT_DEPTH );
			pEffect.transform.localPosition = position;
		}
	}

	public void StartScreenShake(GWMenu.ShakeAmount shakeAmount, float fDelay = 0)
	{
		if( m_bGameOver )
			return;

		ScreenShake(shakeAmount, fDelay);
	}

	public void ShowTroopDiedEffect( PuzzleTroop troop )
	{
		StartCoroutine( OnShowTroopDiedEffect( troop ) );
	}

	private IEnumerator OnShowTroopDiedEffect( PuzzleTroop troop )
	{
		if( troop.GetTroopCard() && troop.GetTroopCard().Parent )
		{
			bool isGnome = troop.IsTreasureGnome;
			
			ParticleEffect prefab = EffectTroopDeathPrefab;
			if( EffectTroopGnomeDeathPrefab && isGnome )
			{
				prefab = EffectTroopGnomeDeathPrefab;
			}
			
			if( prefab )
			{
				ParticleEffect pEffect = ParticleEffect.Create(prefab, troop.GetTroopCard().Parent.transform, PARTICLE_EFFECT_DEPTH);
				pEffect.transform.localPosition = troop.EffectsPosition;
			}
			
			if( isGnome )
				PlaySound( "Sounds/FX/TreasureGnome" );
		}

		yield return new WaitForSeconds(1f);
		SCMLEffect effect = CreateEffect( troop.EffectsPosition, transform );
		effect.Init( "PickupSoul", "PuzzleEffects1", 1.0f, 1.0f, 95 );

		if( EffectPickupSoulPrefab && effect.transform.childCount > 0 )
		{
			Transform gold = effect.transform.Find( "Gold" );
			Transform myGold = gold ? gold.Find("Gold") : null;
			UIWidget pSprite = myGold ? myGold.gameObject.GetComponent<UIWidget>() : null;
			if(pSprite)
			{
				ParticleEffect.Create(EffectPickupSoulPrefab, effect.transform, pSprite, pSprite.depth);
			}
		}
		SoundManager.Inst.PlayByPath( "Sounds/FX/PickupSoul" );

		if (troop.PuzzlePlayer.PlayerIndex == 1 && !GWGameState.Inst.IsTraining)
		{
			if (GWGameState.Inst.DoesKillingTroopGiveEventPoint(troop.TroopProgress))
			{
				yield return new WaitForSeconds(0.75f);
				ShowEventPointGainedEffect(troop);
			}
		}
	}
	
	private IEnumerator StartBattlePlaySpecialEffects()
	{
		// Skip for Loot Battle
		if( IsTreasureMode )
		{
			m_bSpecialEffectsPlaying = false;
			yield break;
		}
		
		List<PuzzleTroop> playerTroops = Players[1].Troops;
		if( !IsVault )
		{
			for( int i = 0; i < playerTroops.Count; i++ )
			{
				if (playerTroops[i] == null || !playerTroops[i].IsTreasureGnome || HelperFunctions.IsHijackTroopId(playerTroops[i].Id))
					continue;

				CastSpellEffect.Init( Players[1], playerTroops[i], "Sounds/FX/TreasureGnome" );
				CastSpellEffect.SpellName.TextId(playerTroops[i].TroopData != null ? playerTroops[i].TroopData.LocalizedName : "[Troop_Vault_00_NAME]");
				while( CastSpellEffect.EffectPlaying )
				{
					yield return null;
				}
			}
		}

		List<PuzzleTroop> hijackedTroops = Players[1].HijackKillTroops;
		if( hijackedTroops != null && hijackedTroops.Count > 0 )
		{
			for( int i = 0; i < hijackedTroops.Count; i++ )
			{
				int troopIndex = hijackedTroops[i].GetTroopIndex();
				CastSpellEffect.Init( Players[1], playerTroops[troopIndex], playerTroops[troopIndex].TroopData != null ? string.Format("Sounds/Troops/{0}", playerTroops[troopIndex].TroopData.SoundSelection) : null );
				CastSpellEffect.SpellName.TextId("[BATTLECRASHER!]");
				while( CastSpellEffect.EffectPlaying )
				{
					yield return null;
				}

				TroopCardPuzzle troopCard = playerTroops[troopIndex].GetTroopCard();
				troopCard.SetUIDepth(25);
				Coroutine moveCoroutine = HelperFunctions.MoveToTransform( troopCard.transform,
				                                                         hijackedTroops[i].GetTroopCard().transform.localPosition,
				                                                         0.5f, -1, iTween.EaseType.easeInQuart );
				yield return HelperFunctions.WaitTenthSecond;
				hijackedTroops[i].AdjustHealth(-10000,
				                               false,
				                               true, false, 0,
				                               true, null, false);
				yield return moveCoroutine;
				troopCard.SetUIDepth(0);
			}
		}

		if( GWGameState.Inst.BattleMode == GWGameState.BattleModes.LiveEvents && PotionsActivatedEffect != null )
		{
			LiveEventsData checkLiveEvent = GWGameState.Inst.GetLiveEventDataFromId( GWGameState.Inst.LiveEventId );
			Dictionary< int, int > potions = null;
			if (checkLiveEvent != null && checkLiveEvent.PotionTraits != null && checkLiveEvent.PotionTraits.Length > 0)
			{
				potions = checkLiveEvent.Potions;
			}
			
			if( potions != null && potions.Count > 0 )
			{
				ParticleEffect potionEffect = ParticleEffect.Create(PotionsActivatedEffect, PotionsActivatedEffectParent, PuzzleStormController.GemBackgroundSprite, PotionsActivatedEffect.m_target != null ? PotionsActivatedEffect.m_target.depth : -1);
				UITexture[] actionEffectPotionTextures = potionEffect.GetComponentsInDescendants<UITexture>();
				if( actionEffectPotionTextures != null )
				{
					int index = 0;
					foreach( var potion in potions )
					{
						if( index >= actionEffectPotionTextures.Length )
						{
							Debug.Log( "No more potion textures past: " + index);
							break;
						}
						IconTextureHelper.SetTextureFromType( RewardType.LiveEventPotion, potion.Key, actionEffectPotionTextures[index++] );
					}
					for( int i = index; i < actionEffectPotionTextures.Length; ++i )
						actionEffectPotionTextures[i].gameObject.SetActive( false );
				}
				yield return new WaitForSeconds(potionEffect.LifeTime);
			}
		}
		
		m_bSpecialEffectsPlaying = false;
	}
	#endregion

	#region Events

	public Coroutine ShowEventPointGainedEffectWithDelay(float delay, Vector3 position, bool useParent = true)
	{
		return StartCoroutine(ShowEventPointGainedEffectWithDelayCoroutine(delay, position, useParent));
	}
	
	private IEnumerator ShowEventPointGainedEffectWithDelayCoroutine(float delay, Vector3 position, bool useParent)
	{
		yield return new WaitForSeconds(delay);
		ShowEventPointGainedEffect(position, useParent);
	}
	
	public SCMLEffect ShowEventPointGainedEffect(PuzzleTroop troop, bool useParent = true)
	{
		return ShowEventPointGainedEffect(troop.EffectsPosition, useParent);
	}
	
	public SCMLEffect ShowEventPointGainedEffect(Vector3 position, bool useParent = true)
	{
		SCMLEffect effect = CreateEffect( position, useParent ? transform : null);
		effect.Init( "PickupEventPoint", "PuzzleEffects1", 1.0f, 1.0f, 90 );
		
		if( IsTreasureMode && LootEventPointPickupPrefab )
		{
			ParticleEffect pEffect = ParticleEffect.Create( LootEventPointPickupPrefab, PlayArea.transform, PARTICLE_EFFECT_DEPTH );
			pEffect.transform.localPosition = position;
		}
		
		SoundManager.Inst.PlayByPath( "Sounds/FX/PickupSoul" );
		return effect;
	}
	#endregion

	#region Effects Creation

	public PickupEffect CreatePickupEffect( Vector3 position, Transform parent = null, ParticleEffect particleEffectPrefab = null )
	{
		if( parent == null )
		{
			parent = gameObject.transform;
		}
		GameObject pSelfCasting = CreateGameObject( PickupEffectPrefab, parent );
		PickupEffect pickupEffect = pSelfCasting.GetComponent<PickupEffect>();
		pickupEffect.transform.localPosition = position;
		pickupEffect.SCMLEffect = CreateEffect( Vector3.zero, pickupEffect.transform );
		
		if( particleEffectPrefab )
		{
			HelperFunctions.DoActionAtEndOfFrame( () =>
			                                      ParticleEffect.Create( particleEffectPrefab, pickupEffect.transform,
			                               pickupEffect.SCMLEffect != null && pickupEffect.SCMLEffect.Animations != null && pickupEffect.SCMLEffect.Animations.Count > 0 ?
			                               pickupEffect.SCMLEffect.Animations[0].Texture : null,
				PARTICLE_EFFECT_DEPTH ) );
		}
		return pickupEffect;
	}

	public ManaEffect CreateManaEffect( Vector3 position )
	{
		GameObject pSelfCasting = CreateGameObject( ManaEffectPrefab, transform );
		ManaEffect manaEffect = pSelfCasting.GetComponent<ManaEffect>();
		manaEffect.transform.localPosition = position;
		return manaEffect;
	}

	public TraitEffect CreateTraitEffect( Transform parent )
	{
		GameObject pSelfCasting = CreateGameObject( TraitEffectPrefab, parent );
		TraitEffect traitEffect = pSelfCasting.GetComponent<TraitEffect>();
		traitEffect.transform.localPosition = Vector3.zero;
		return traitEffect;
	}

	public SCMLEffect CreateEffect( GameObject targetObject )
	{
		Vector3 position = GetObjectPosition( targetObject );
		return CreateEffect( position, transform );
	}

	public SCMLEffect CreateEffect( Vector3 position, Transform parent = null )
	{
		if( parent == null )
		{
			parent = PlayAreaEffects.transform;
		}
		return SCMLEffect.CreateEffect( parent, position );
	}

    public GameObject CreateGameObject(GameObject prefab, Transform parent = null)
	{
		if( parent == null )
		{
			parent = PlayArea.transform;
		}
		GameObject pSelfCasting =  GameObject.Instantiate(prefab) as GameObject;
		pSelfCasting.transform.parent = parent;
		pSelfCasting.transform.position = Vector3.zero;
		pSelfCasting.transform.localScale = Vector3.one;
		pSelfCasting.transform.rotation = Quaternion.identity;
		return pSelfCasting;
	}

	public Vector3 GetObjectPosition( GameObject target )
	{
		if( target == null || target.transform == null )
			return Vector3.zero;
		Transform parent = target.transform;
		Vector3 position = Vector3.zero;
		while( parent != transform && parent != null  )
		{
			position += parent.localPosition;
			parent = parent.parent;
		}
		
		return (position);
	}
	#endregion

    #region animation speed up
    protected bool CanPlayAnimations()
    {
        return IsBusy || m_bStartBattleTraitsPlaying || IsSaltyBet;
    }
	
    protected void ModifyAnimationSpeed(bool forceNormalSpeed = false)
	{
		if( forceNormalSpeed )
		{
			ZendaRa.TimeManager.timeScale = 1.0f;
			hasModifiedAnimationSpeed = false;
			return;
		}
		
        if ((CanPlayAnimations() && hasModifiedAnimationSpeed)
            || !CanPlayAnimations() && !hasModifiedAnimationSpeed
            || !isTopMenu
            || blockAnimationSpeedChange)
        {
            return;
        }

        float time = hasModifiedAnimationSpeed ? 1.0f : animationSpeedArray[animationSpeed];
        ZendaRa.TimeManager.timeScale = time;
        
			hasModifiedAnimationSpeed = !hasModifiedAnimationSpeed;
	}
	#endregion
}
