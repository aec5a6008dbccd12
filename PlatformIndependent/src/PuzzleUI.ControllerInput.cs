/*
 * Turns gamepad, keyboard and card-tap input into actions on the puzzle battle screen.
 * OnControllerEvent first swallows input while the screen is busy, a loot reward or storm help is
 * up, or the game is over. It then routes the event by UIMode to handlers for the gem board, the
 * two troop columns, troop targeting or gem targeting. Each handler moves the gem cursor, swaps
 * gems, cycles the troop selection or sends a spell target, then sets UIMode back to the board.
 * Troop details open through OpenTroopInfoMenu, whose cast button calls back into
 * OnCastButtonPressed. Quick-cast mode starts from a bumper and is then driven by
 * QuickCastModeUpdate, which reads held buttons, while CheatUpdate polls debug combinations in
 * non-production cheat builds.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public partial class PuzzleUI : GWMenu
{
    /// <summary>
    /// Order of checks matters: Escape on touch input opens settings even when the screen is busy,
    /// while every later guard returns true so the event counts as handled and neither the handlers
    /// below nor the base menu see it. Only modes without a case in the switch fall through to the
    /// base class.
    /// </summary>
    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // Only the Escape key reported as a back button, while the primary controller is in touch
        // mode, opens the general settings tab; other back presses go on to the guards below.
        if (controllerEvent.IsBackButton &&
            controllerEvent.Button == GameController.Buttons.KeyboardEscape &&
            GameController.PrimaryController.CurrentInputType == GameController.InputType.Touch)
        {
            GWMenuSuperSystem.Inst.TryLaunchSettingsMenu(true, SettingsMenu.TabType.General);
            return true;
        }

        // Input is dropped, not passed on, while the board is busy or the start-of-battle traits
        // or start-of-turn sequence are running.
        if (IsBusy)
            return true;
        if (m_bStartBattleTraitsPlaying || m_bStartTurnRunning)
            return true;
        // During the loot reward, confirm or back sets the speed multiplier to zero; every other
        // button is ignored.
        if (IsShowingLootReward)
        {
            if (controllerEvent.IsConfirmButton || controllerEvent.IsBackButton)
                LootRewardSpeedMult = 0.0f;
            return true;
        }

        // While storm help is open the only buttons that act close it: confirm, back, or the same
        // left stick click that opens it from the play area.
        if (PuzzleStormController.HelpActive)
        {
            if (controllerEvent.IsConfirmButton || controllerEvent.IsBackButton ||
                controllerEvent.Button == GameController.Buttons.LeftStickClick)
            {
                PuzzleStormController.HideStormHelp();
            }
            return true;
        }

        if (m_bGameOver)
            return true;

        switch (UIMode)
        {
            case UIModes.PlayArea:
                // With a tutorial shown, bumpers are dropped only when the top menu is a
                // TutorialMenu; otherwise they reach the play-area handler and can start troop
                // selection or quick cast.
                if (m_nShowingTutorial >= 1 && controllerEvent.IsBumperButton)
                    if (MenuSystem.GetTopMenu() as TutorialMenu != null) // no quick casting if any tutorial menu is shown
                        return true;
                return OnPlayAreaControllerEvent(controllerEvent);
            case UIModes.LeftPlayer:
            case UIModes.RightPlayer:
                return OnPlayerControllerEvent(controllerEvent);
            case UIModes.AllySelection:
            case UIModes.EnemySelection:
                return OnTroopSelectionControllerEvent(controllerEvent);
            case UIModes.GemSelection:
                return OnGemSelectionControllerEvent(controllerEvent);
            default:
                return base.OnControllerEvent(controllerEvent);
        }
    }

    /// <summary>
    /// Picks one music state and sets it once at the end. Treasure battles get the loot state;
    /// other battles, unless UserData is null or this is a battle tutorial, take the kingdom's
    /// state when its data is found, and adventure battles can override that with the legendary
    /// state. If none of these apply, the in-battle default stays.
    /// </summary>
    private void SetupGameMusicState()
    {
        // default to in battle music
        GWMusicStateManager.eState glowState = GWMusicStateManager.eState.EVENT_GAME;

        GWGameState.BattleModes battleMode = GWGameState.Inst.BattleMode;

        // if treasure battle, do the loot music
        if (battleMode == GWGameState.BattleModes.Treasure)
        {
            glowState = GWMusicStateManager.eState.EVENT_LOOT;
        }
        else if (UserData != null && UserData.IsBattleTutorial() == false)
        {
            KingdomData stageKingdomData = KingdomDataMgr.Inst.GetKingdomData(GWGameState.Inst.BattleKingdomId);
            if (stageKingdomData != null)
                glowState = HelperFunctions.GetKingdomMusicState(stageKingdomData.FileBase);

            // if adventure battle, look for epic or legendary troops and use that music state instead
            if (battleMode == GWGameState.BattleModes.Adventure)
            {
                // enemy team
                Nullable<int>[] defenders = GWGameState.Inst.DefendingTeam.Troops;

                // Scans the defending team in order and stops at the first troop that qualifies,
                // so one such troop is enough. Empty slots read as 0 and fail the 6000 check; for
                // example, troops {null, 6100} skip slot 0 and look up the rarity of 6100.
                for (int i = 0; i < defenders.Length; ++i)
                {
                    if (defenders[i].GetValueOrDefault(0) >= 6000)
                    {
                        GWTroopData defenderTroopData = GWTroopDataMgr.Inst.GetTroopData(defenders[i].Value);
                        // Compares rarity indices, so any rarity whose index is at least Epic's
                        // counts, not only Epic itself.
                        if (defenderTroopData.GetRarityIndex() >= Hero.GetRarityIndex("Epic"))
                        {
                            glowState = GWMusicStateManager.eState.EVENT_LEGENDARYBATTLE;
                            break;
                        }
                    }
                }
            }
        }

        GWMusicStateManager.Inst.State = glowState;
    }

    /// <summary>
    /// Does nothing when m_nPlayerTurn is 1; for any other value it leaves troop browsing, clears
    /// both sides' troop highlights and puts the highlight back on the gem cursor, the same reset
    /// OnPlayerControllerEvent does on the opposite bumper.
    /// </summary>
    private void SetupStartTurn()
    {
        if (m_nPlayerTurn == 1)
            return;

        {
            UIMode = UIModes.PlayArea;
            GetPlayer(0).HighlightSelectedTroop(false);
            GetPlayer(1).HighlightSelectedTroop(false);

            if (SelectedGem != null)
            {
                SelectedGem.IsHighlighted = true;
            }
        }
    }

    /// <summary>
    /// Handles input while the cursor is on a troop column; it always returns true, so the base
    /// menu never gets these events.
    /// </summary>
    private bool OnPlayerControllerEvent(ControllerEvent controllerEvent)
    {
        if (controllerEvent.IsBumperButton)
        {
            // Only the bumper pointing back toward the board leaves the column: right bumper from
            // the left column, left bumper from the right. Pressing the same side's bumper again
            // does nothing here.
            if ((UIMode == UIModes.LeftPlayer && controllerEvent.Button == GameController.Buttons.RightBumper) ||
                 (UIMode == UIModes.RightPlayer && controllerEvent.Button == GameController.Buttons.LeftBumper))
            {
                UIMode = UIModes.PlayArea;
                GetPlayer(0).HighlightSelectedTroop(false);
                GetPlayer(1).HighlightSelectedTroop(false);

                if (SelectedGem != null)
                {
                    SelectedGem.IsHighlighted = true;
                }
            }
        }
        else if (controllerEvent.IsDPadButton)
        {
            // Up moves to the previous troop and down to the next; D-pad left and right are
            // ignored in this mode.
            if (controllerEvent.Button == GameController.Buttons.DPadUp)
                SelectTroop(UIDirection.Previous);
            else if (controllerEvent.Button == GameController.Buttons.DPadDown)
                SelectTroop(UIDirection.Next);
        }
        else if (controllerEvent.IsConfirmButton)
        {
            // LeftPlayer maps to player 0 and the other mode that reaches here, RightPlayer, to
            // player 1.
            PuzzlePlayer player = GetPlayer(UIMode == UIModes.LeftPlayer ? 0 : 1);
            PuzzleTroop troop = player.SelectedTroop;

            OpenTroopInfoMenu(troop);
        }
        else if (GoWApplication.CHEATS)
        {
            // cheat to fill mana
            GameController gamepadState = GameInput.Inst.PrimaryController;
            // Cheat builds only: holding the trigger on the x axis past 0.85 and newly pressing
            // North fills the selected troop's mana; a null selection is skipped.
            if (gamepadState.Triggers.x > 0.85f && gamepadState.ButtonJustPressed(GameController.Buttons.North))
            {
                PuzzlePlayer currentPlayer = GetPlayer(UIMode == UIModes.LeftPlayer ? 0 : 1);
                if (currentPlayer.SelectedTroop != null)
                {
                    currentPlayer.SelectedTroop.DebugFillMana();
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Callback from the troop info menu's cast button. It detaches itself from the open
    /// TroopInfoMenu first, then casts. A null troop means none was named, so the player comes from
    /// the current state: in select-cast the column in UIMode (left is player 0), in quick-cast the
    /// side that started it. A named troop always casts through its own player.
    /// </summary>
    public void OnCastButtonPressed (PuzzleTroop castingPuzzleTroop)
    {
        // unsubscribe from that action
        TroopInfoMenu infoMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType(typeof(TroopInfoMenu)) as TroopInfoMenu;
        if (infoMenu != null)
        {
            infoMenu.OnCastButtonPressed -= OnCastButtonPressed;
        }
        
        if (castingPuzzleTroop == null)
        {
            PuzzlePlayer player;
            if (UIBehavior == UIBehaviors.SelectCast)
            {
                player = GetPlayer(UIMode == UIModes.LeftPlayer ? 0 : 1);
            }
            else // UIBehavior == UIBehaviors.QuickCast
            {
                player = GetPlayer(IsQuickCastHumanPlayer ? 0 : 1);
            }
            player.CastTroopSpell(null);
        }
        else // castingPuzzleTroop != null
        {
            castingPuzzleTroop.PuzzlePlayer.CastTroopSpell(castingPuzzleTroop);
        }
    }

    /// <summary>
    /// Board handler. Returns true on every path, including AI turns where input is dropped
    /// entirely.
    /// </summary>
    private bool OnPlayAreaControllerEvent(ControllerEvent controllerEvent)
    {
        if (CurrentPlayer.IsAI)
            return true;

        // Bumpers never reach the board code below. In treasure mode they do nothing; otherwise
        // select-cast moves the cursor onto the matching troop column and quick-cast opens the
        // overlay for that side.
        if (controllerEvent.IsBumperButton)
        {
            if (!IsTreasureMode)
            {
                if (UIBehavior == UIBehaviors.SelectCast)
                {
                    UIMode = controllerEvent.Button == GameController.Buttons.LeftBumper ? UIModes.LeftPlayer : UIModes.RightPlayer;
                    if (SelectedGem != null)
                    {
                        SelectedGem.IsHighlighted = false;
                    }
                    // Sets the human player's CannotSelectTroopOfIndex to -1 before selecting the
                    // current troop, so the selection that follows runs with it cleared.
                    HumanPlayer.CannotSelectTroopOfIndex = -1;
                    SelectTroop(UIDirection.Current);
                }

                if (UIBehavior == UIBehaviors.QuickCast)
                {
                    StartQuickCastMode(controllerEvent);
                }
            }

            return true;
        }

        // While quick cast is active all other board input is ignored; QuickCastModeUpdate reads
        // the buttons instead.
        if (InQuickCastMode)
            return true;

        if (controllerEvent.IsDPadButton || controllerEvent.IsRStickButton)
        {
#region ControllerEvent
            // Up is +1 and down is -1 on Y, so Grid.Y grows upward. Buttons other than the eight
            // directions leave both offsets at 0, which keeps the cursor on the same gem.
            int xOffset = 0;
            int yOffset = 0;
            switch (controllerEvent.Button)
            {
                case GameController.Buttons.DPadLeft:
                case GameController.Buttons.RStickLeft:
                    xOffset = -1;
                    break;
                case GameController.Buttons.DPadRight:
                case GameController.Buttons.RStickRight:
                    xOffset = 1;
                    break;
                case GameController.Buttons.DPadUp:
                case GameController.Buttons.RStickUp:
                    yOffset = 1;
                    break;
                case GameController.Buttons.DPadDown:
                case GameController.Buttons.RStickDown:
                    yOffset = -1;
                    break;
            }

            // Falls back to the gem at SelectedGemGrid when no gem object is cached; if that cell
            // is empty too, the press is dropped.
            if (SelectedGem == null)
                SelectedGem = GetGem(SelectedGemGrid);
            if (SelectedGem == null)
                return true;
#endregion

            int newX = SelectedGem.Grid.X + xOffset;
            int newY = SelectedGem.Grid.Y + yOffset;

            // GRID_SIZE is added before the modulo because C# % keeps the sign of the dividend.
            // For example, with a grid size of 8, moving left from X 0 gives newX -1 and wrappedX
            // (-1 + 8) % 8 = 7, so the cursor wraps to the far edge.
            int wrappedX = (newX + GRID_SIZE) % GRID_SIZE;
            int wrappedY = (newY + GRID_SIZE) % GRID_SIZE;

            PuzzleGem newGem = GetGemYX(wrappedY, wrappedX);

            if (newGem != null)
            {
                // A held selection or a right-stick press means swap; otherwise the D-pad only
                // moves the cursor, and that move may wrap.
                if (SelectedGem.IsSelected || controllerEvent.IsRStickButton)
                {
                    // Swaps use the unwrapped coordinates, so a swap off an edge is ignored even
                    // though the wrapped gem exists; in the example above, newX -1 fails here and
                    // nothing happens.
                    if (newX >= 0 && newX < GRID_SIZE && newY >= 0 && newY < GRID_SIZE)
                    {
                        // When LockToSuggestedMatch is set, only the suggested pair may be
                        // swapped; any other direction is silently ignored.
                        if (!LockToSuggestedMatch || IsSuggestedMatch(SelectedGem.Grid, newGem.Grid))
                        {
                            if (SelectedGem.IsSwappable && newGem.IsSwappable)
                            {
                                // Selection and the suggested-match lock are cleared and listeners
                                // notified before SwapGems runs, so the swap starts with neither
                                // flag set.
                                SelectedGem.IsSelected = false;
                                LockToSuggestedMatch = false;
                                if (OnGemMatchMade != null)
                                    OnGemMatchMade();
                                SwapGems(SelectedGem.Grid, newGem.Grid);
                            }
                        }
                    }
                }
                else
                {
                    SetSelectedGem(newGem);
                }
            }
        }
        else if (controllerEvent.IsConfirmButton)
        {
            HandleGemSelection();
        }
        else if (controllerEvent.IsBackButton)
        {
            // Back only stops a shaking gem; it does not clear the selection.
            if (SelectedGem != null && SelectedGem.Shake)
            {
                SelectedGem.Shake = false;
            }
        }
        else if (controllerEvent.Button == GameController.Buttons.LeftStickClick)
        {
            // Storm help opens only while a storm colour is set.
            if (GemStormColor != GemColor.None)
            {
                PuzzleStormController.ShowStormHelp();
            }

            return true;
        }

        return true;
    }

    /// <summary>
    /// Seconds built up since the last left-trigger cheat; only those two combinations reset it to
    /// 0.
    /// </summary>
    float CheatInputDelay { get; set; }
    /// <summary>
    /// Debug input, polled rather than event-driven. It runs only in cheat builds outside
    /// production, after the game starts, on a human turn and outside quick cast or game over. Once
    /// 0.25 seconds have built up, one branch acts per call; because only the left-trigger branches
    /// reset the delay, keyboard keys act again on every call while held.
    /// </summary>
    private void CheatUpdate()
    {
        if (!GoWApplication.CHEATS || !m_bGameStarted)
            return;
        if (CurrentPlayer.IsAI)         // don't handle input for the AI
            return;
        if (GoWApplication.EnvironmentID == GoWApplication.eEnvironment.Production)
            return;

        if (InQuickCastMode || m_bGameOver)
            return;

        CheatInputDelay += Time.deltaTime;
        if (CheatInputDelay < 0.25f)     // slow down cheats
            return;

        GameController gamepadState = GameInput.Inst.PrimaryController;
        // debug changing gem color
        if (gamepadState.IsButtonPressed(GameController.Buttons.LeftTrigger) && gamepadState.IsButtonPressed(GameController.Buttons.North))
        {
            CheatInputDelay = 0.0f;
            DebugChangeGemColor(SelectedGem);
            return;
        }

        // With left trigger and West held, the action depends on where the gem cursor sits and, at
        // three spots, on the colour of the gem there; the keyboard keys below are checked only
        // when this combination is not held.
        if (gamepadState.IsButtonPressed(GameController.Buttons.LeftTrigger) && gamepadState.IsButtonPressed(GameController.Buttons.West))
        {
            CheatInputDelay = 0.0f;

            // Top-left spot (0,0) by colour: skull and green apply the nuke and hulk cheats to the
            // human side, white freezes the opponent's four troop slots with a value of 2, and
            // yellow gives the human side a barrier with a value of 2.
            if (SelectedGemGrid.X == 0 && SelectedGemGrid.Y == 0)
            {
                PuzzleGem selectedGem = GetGemYX(0, 0);
                if (selectedGem.GemColor == GemColor.Skull)
                {
                    HumanPlayer.DebugNukeTroops();
                }
                else if (selectedGem.GemColor == GemColor.Green)
                {
                    HumanPlayer.DebugHulkTroops();
                }
                else if (selectedGem.GemColor == GemColor.White) 
                {
                    List<int> indices = new List<int>() { 0, 1, 2, 3 };
                    OtherPlayer.CauseStatusEffect(PuzzleTroop.StatusEffect.Frozen, 2, indices, null);
                }  
                else if (selectedGem.GemColor == GemColor.Yellow)
                {
                    List<int> indices = new List<int>() { 0, 1, 2, 3 };
                    HumanPlayer.CauseStatusEffect(PuzzleTroop.StatusEffect.Barrier, 2, indices, null);
                }
            }
            // Spot (3,4) ends the loot battle in treasure mode and otherwise wins the game.
            if (SelectedGemGrid.X == 3 && SelectedGemGrid.Y == 4)
            {
                if (IsTreasureMode)
                    CheatEndLoot();
                else
                    CheatWinGame();
            }

            // Spot (7,0) mirrors (0,0) on the AI side for skull, green and yellow; it has no white
            // case.
            if (SelectedGemGrid.X == 7 && SelectedGemGrid.Y == 0)
            {
                PuzzleGem selectedGem = GetGemYX(0, 7);
                if (selectedGem.GemColor == GemColor.Skull)
                {
                    AIPlayer.DebugNukeTroops();
                }
                else if (selectedGem.GemColor == GemColor.Green)
                {
                    AIPlayer.DebugHulkTroops();
                }
                else if (selectedGem.GemColor == GemColor.Yellow)
                {
                    List<int> indices = new List<int>() { 0, 1, 2, 3 };
                    AIPlayer.CauseStatusEffect(PuzzleTroop.StatusEffect.Barrier, 2, indices, null);
                }
            }

            // left-bottom dev gem: end loot if loot battle; otherwise set all gems to skulls
            if (SelectedGemGrid.X == 0 && SelectedGemGrid.Y == 7)
            {
                if (IsTreasureMode)
                    CheatEndLoot();
                else
                {
                    PuzzleGem selectedGem = GetGemYX(7, 0);
                    if (selectedGem.GemColor == GemColor.Skull)
                    {
                        // set all gems to skulls
                        for (int nX = 0; nX < GRID_SIZE; nX++)
                        {
                            // GetGemYX receives nX as the row and nY as the column, but since both
                            // loops cover the full square every cell is still recoloured once.
                            for (int nY = 0; nY < GRID_SIZE; nY++)
                            {
                                selectedGem = GetGemYX(nX, nY);
                                if (selectedGem != null)
                                {
                                    selectedGem.SetGemColor(GemColor.Skull);
                                }
                            }
                        }
                    }
                }
            }
        }
        else if (gamepadState.IsButtonPressed(GameController.Buttons.KeyboardBackQuote))     // test winning
        {
            // Backquote does the same as the (3,4) gem spot: end loot in treasure mode, otherwise
            // win.
            if (IsTreasureMode)
                CheatEndLoot();
            else
                CheatWinGame();
        }
        else if (gamepadState.IsButtonPressed(GameController.Buttons.KeyboardAlpha1))  // test end turn
        {
            EndTurn();
        }
        else if (gamepadState.IsButtonPressed(GameController.Buttons.KeyboardAlpha2))   // test losing
        {
            CheatLoseGame();
        }
        else if (gamepadState.IsButtonPressed(GameController.Buttons.KeyboardAlpha3))
        {
            // These letter keys only set CheatButtonsPuzzle.State; nothing else happens in this
            // method for them.
            CheatButtonsPuzzle.State = global::CheatButtonsPuzzle.CheatState.KillTroopMode;
        }
        else if (gamepadState.IsButtonPressed(GameController.Buttons.KeyboardQ))
        {
            CheatButtonsPuzzle.State = global::CheatButtonsPuzzle.CheatState.Normal;
        }
        else if (gamepadState.IsButtonPressed(GameController.Buttons.KeyboardW))
        {
            CheatButtonsPuzzle.State = global::CheatButtonsPuzzle.CheatState.ChangeGemMode;
        }
        else if (gamepadState.IsButtonPressed(GameController.Buttons.KeyboardE))
        {
            CheatButtonsPuzzle.State = global::CheatButtonsPuzzle.CheatState.ChargeManaMode;
        }
        else if (gamepadState.IsButtonPressed(GameController.Buttons.KeyboardR))
        {
            CheatButtonsPuzzle.State = global::CheatButtonsPuzzle.CheatState.ChargeManaAndCastMode;
        }
        else if (gamepadState.IsButtonPressed(GameController.Buttons.KeyboardT))
        {
            CheatButtonsPuzzle.State = global::CheatButtonsPuzzle.CheatState.DrainMode;
        } else if (gamepadState.IsButtonPressed(GameController.Buttons.KeyboardA))
        {
            CheatButtonsPuzzle.State = global::CheatButtonsPuzzle.CheatState.AddAttackMode;
        }
        else if (gamepadState.IsButtonPressed(GameController.Buttons.KeyboardS))
        {
            CheatButtonsPuzzle.State = global::CheatButtonsPuzzle.CheatState.AddHealthMode;
        }
        else if (gamepadState.IsButtonPressed(GameController.Buttons.KeyboardD))
        {
            CheatButtonsPuzzle.State = global::CheatButtonsPuzzle.CheatState.RemoveHealthMode;
        }
        else if (gamepadState.IsButtonPressed(GameController.Buttons.KeyboardF))
        {
            CheatButtonsPuzzle.State = global::CheatButtonsPuzzle.CheatState.AddArmorMode;
        }
        else if (gamepadState.IsButtonPressed(GameController.Buttons.KeyboardG))
        {
            CheatButtonsPuzzle.State = global::CheatButtonsPuzzle.CheatState.AddMagicMode;
        }
        else if (gamepadState.IsButtonPressed(GameController.Buttons.KeyboardZ))
        {
            CheatButtonsPuzzle.State = global::CheatButtonsPuzzle.CheatState.TransformMode;
        }
        else if (gamepadState.IsButtonPressed(GameController.Buttons.KeyboardX))
        {
            // X and C summon on the human and AI side respectively.
            CheatSummon(HumanPlayer);
        }
        else if (gamepadState.IsButtonPressed(GameController.Buttons.KeyboardC))
        {
            CheatSummon(AIPlayer);
        }
        else if (gamepadState.IsButtonPressed(GameController.Buttons.KeyboardV))
        {
            CheatButtonsPuzzle.State = global::CheatButtonsPuzzle.CheatState.ManyKeys;
        }
        else if (gamepadState.IsButtonPressed(GameController.Buttons.KeyboardB))
        {
            CheatButtonsPuzzle.State = global::CheatButtonsPuzzle.CheatState.ManyMaps;
        }
        else if (gamepadState.IsButtonPressed(GameController.Buttons.KeyboardO))
        {
            CheatButtonsPuzzle.State = global::CheatButtonsPuzzle.CheatState.StatusEffectMode;
            // O and P both enter status-effect mode and step the StatusEffectTroop button's text
            // down or up.
            CheatButtonsPuzzle.DecrementStatsEffectButtonString(CheatButtonsPuzzle.GetCheatButton("StatusEffectTroop"));
        }
        else if (gamepadState.IsButtonPressed(GameController.Buttons.KeyboardP))
        {
            CheatButtonsPuzzle.State = global::CheatButtonsPuzzle.CheatState.StatusEffectMode;
            CheatButtonsPuzzle.IncrementStatusEffectButtonString(CheatButtonsPuzzle.GetCheatButton("StatusEffectTroop"));
        }
        else if (gamepadState.IsButtonPressed(GameController.Buttons.KeyboardSemiColon))
        {
            // Semicolon, quote, comma and period pass the current label text of the named cheat
            // button to the matching decrease or increase helper.
            CheatDecreaseAI(CheatButtonsPuzzle.GetCheatButton("AI Value").Label);
        }
        else if (gamepadState.IsButtonPressed(GameController.Buttons.KeyboardQuote))
        {
            CheatIncreaseAI(CheatButtonsPuzzle.GetCheatButton("AI Value").Label);
        }
        else if (gamepadState.IsButtonPressed(GameController.Buttons.KeyboardComma))
        {
            CheatDecreaseFestiveGem(CheatButtonsPuzzle.GetCheatButton("FestiveGem").Label);
        }
        else if (gamepadState.IsButtonPressed(GameController.Buttons.KeyboardPeriod))
        {
            CheatIncreaseFestiveGem(CheatButtonsPuzzle.GetCheatButton("FestiveGem").Label);
        }
        else if (gamepadState.IsButtonPressed(GameController.Buttons.KeyboardDownArrow))
        {
            // Down arrow slides the cheat panel in and up arrow slides it out.
            CheatPanelBoard.SlideIn();
        }
        else if (gamepadState.IsButtonPressed(GameController.Buttons.KeyboardUpArrow))
        {
            CheatPanelBoard.SlideOut();
        }
    }

    /// <summary>
    /// Gem targeting for a spell. Unlike the board, only the D-pad moves and the cursor always
    /// wraps, since no swap is involved, so an edge press lands on the opposite side.
    /// </summary>
    private bool OnGemSelectionControllerEvent(ControllerEvent controllerEvent)
    {
        if (controllerEvent.IsDPadButton)
        {
#region ControllerEvent
            int xOffset = 0;
            int yOffset = 0;
            switch (controllerEvent.Button)
            {
                case GameController.Buttons.DPadLeft:
                    xOffset = -1;
                    break;
                case GameController.Buttons.DPadRight:
                    xOffset = 1;
                    break;
                case GameController.Buttons.DPadUp:
                    yOffset = 1;
                    break;
                case GameController.Buttons.DPadDown:
                    yOffset = -1;
                    break;
            }

            if (SelectedGem == null)
                SelectedGem = GetGem(SelectedGemGrid);

            if (SelectedGem == null)
                return true;
#endregion
            int newX = (SelectedGem.Grid.X + xOffset + GRID_SIZE) % GRID_SIZE;
            int newY = (SelectedGem.Grid.Y + yOffset + GRID_SIZE) % GRID_SIZE;

            var newGem = GetGemYX(newY, newX);
            if (newGem != null)
            {
                SetSelectedGem(newGem);
            }
        }
        else if (controllerEvent.IsConfirmButton &&
            SelectedGem != null)
        {
            // Confirm is accepted only on a cell listed in SelectableGems; on any other cell it
            // does nothing and the mode stays. On a match the cell is sent as the target, then the
            // mode returns to the board, the cursor highlight comes back and the target highlights
            // are removed.
            if (SelectableGems.Find(e => e.nGridX == SelectedGem.Grid.X && e.nGridY == SelectedGem.Grid.Y) != null)
            {
                SelectedSpellTarget(new PuzzleSpell.TargetData()
                {
                    nGridX = SelectedGem.Grid.X,
                    nGridY = SelectedGem.Grid.Y
                });
                UIMode = UIModes.PlayArea;
                SelectedGem.IsHighlighted = true;
                UnhighlightGrids();
            }
        }

        return true;
    }

    /// <summary>
    /// Troop targeting for a spell: up and down cycle through the targeted side, and confirm
    /// targets that side's selected troop, the current player's in AllySelection and the other
    /// player's in EnemySelection.
    /// </summary>
    private bool OnTroopSelectionControllerEvent(ControllerEvent controllerEvent)
    {
        if (controllerEvent.IsDPadButton)
        {
            if (controllerEvent.Button == GameController.Buttons.DPadUp)
                SelectTroop(UIDirection.Previous);
            else if (controllerEvent.Button == GameController.Buttons.DPadDown)
                SelectTroop(UIDirection.Next);
        }
        else if (controllerEvent.IsConfirmButton)
        {
            PuzzlePlayer currentPlayer = (UIMode == UIModes.AllySelection) ? CurrentPlayer : OtherPlayer;
            CastSpellAtTroopTarget(currentPlayer.SelectedTroop);
        }

        return true;
    }

    /// <summary>
    /// Builds the target from the troop's own player index and slot index rather than from UIMode,
    /// so it serves both the gamepad and the card-tap paths. Afterwards it clears troop highlights
    /// on both sides and returns to the board.
    /// </summary>
    void CastSpellAtTroopTarget(PuzzleTroop selectedTroop)
    {
        PuzzlePlayer selectedPlayer = selectedTroop.PuzzlePlayer;
        SelectedSpellTarget(new PuzzleSpell.TargetData()
        {
            nPlayerIndex = selectedPlayer.PlayerIndex,
            nTroopIndex = selectedTroop.GetTroopIndex()
        });
        HighlightTroops(selectedPlayer, false, false);

        GetPlayer(0).HighlightSelectedTroop(false);
        GetPlayer(1).HighlightSelectedTroop(false);
        UIMode = UIModes.PlayArea;
    }

    /// <summary>
    /// Card-tap entry. The tapped troop becomes its player's selection first; in targeting modes it
    /// is then cast at, in browsing modes its info menu opens, and in gem selection or any other
    /// mode only the selection changes.
    /// </summary>
    public void OnTroopSelected(TroopCardPuzzle troopCardPuzzle)
    {
        PuzzleTroop puzzleTroop = troopCardPuzzle.PuzzleTroop;
        PuzzlePlayer player = puzzleTroop.PuzzlePlayer;
        player.SelectTroop(puzzleTroop);

        switch (UIMode)
        {
            case UIModes.AllySelection:
            case UIModes.EnemySelection:
                CastSpellAtTroopTarget(puzzleTroop);
                break;
            case UIModes.LeftPlayer:
            case UIModes.PlayArea:
            case UIModes.RightPlayer:
                OpenTroopInfoMenu(puzzleTroop);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Clears the selection highlight on both sides before moving and re-highlighting on the side
    /// in use. Ally targeting passes true as the second argument; the other modes pass whether only
    /// stealth troops remain on that side. Modes not listed do nothing.
    /// </summary>
    private void SelectTroop(UIDirection direction)
    {
        if (UIMode == UIModes.LeftPlayer)
        {
            PuzzlePlayer leftPlayer = GetPlayer(0);
            PuzzlePlayer rightPlayer = GetPlayer(1);

            rightPlayer.HighlightSelectedTroop(false);
            leftPlayer.HighlightSelectedTroop(false);

            leftPlayer.ChangeTroopSelection(direction, leftPlayer.AreOnlyStealthTroopsRemaining());
            leftPlayer.HighlightSelectedTroop(true);

        }
        else if (UIMode == UIModes.RightPlayer)
        {
            PuzzlePlayer leftPlayer = GetPlayer(0);
            PuzzlePlayer rightPlayer = GetPlayer(1);

            leftPlayer.HighlightSelectedTroop(false);
            rightPlayer.HighlightSelectedTroop(false);

            rightPlayer.ChangeTroopSelection(direction, rightPlayer.AreOnlyStealthTroopsRemaining());
            rightPlayer.HighlightSelectedTroop(true);
        }
        else if (UIMode == UIModes.AllySelection)
        {
            OtherPlayer.HighlightSelectedTroop(false);
            CurrentPlayer.HighlightSelectedTroop(false);
            CurrentPlayer.ChangeTroopSelection(direction, true);
            CurrentPlayer.HighlightSelectedTroop(true);
        }
        else if (UIMode == UIModes.EnemySelection)
        {
            CurrentPlayer.HighlightSelectedTroop(false);
            OtherPlayer.HighlightSelectedTroop(false);
            OtherPlayer.ChangeTroopSelection(direction, OtherPlayer.AreOnlyStealthTroopsRemaining());
            OtherPlayer.HighlightSelectedTroop(true);
        }
    }

    /// <summary>
    /// Does nothing while locked to a suggested match. The left bumper picks the human side and any
    /// other bumper the AI side; GemAreaBlockers index 0 belongs to the human side and 1 to the AI
    /// side, and EndQuickCastMode reads the same IsQuickCastHumanPlayer to undo these changes.
    /// </summary>
    private void StartQuickCastMode(ControllerEvent controllerEvent)
    {
        if (LockToSuggestedMatch)
            return;

        InQuickCastMode = true;
        IsQuickCastHumanPlayer = controllerEvent.Button == GameController.Buttons.LeftBumper;

        PuzzlePlayer player = IsQuickCastHumanPlayer ? HumanPlayer : AIPlayer;

        player.ShowQuickCastButtons(true);
        GemAreaBlockers[IsQuickCastHumanPlayer ? 0 : 1].SetActive(true);

        // Only living troops are raised to the selection depth and have their spell-ready effect
        // hidden; dead ones are left as they were.
        foreach (PuzzleTroop currentPuzzleTroop in player.Troops)
        {
            if (currentPuzzleTroop.GetHealth() > 0)
            {
                currentPuzzleTroop.SetUIDepth(UIDepthForSelection);
                currentPuzzleTroop.GetTroopCard().SpellReadyEffect.gameObject.SetActive(false);
            }
        }

        if (SelectedGem != null)
        {
            SelectedGem.IsHighlighted = false;
        }
    }

    /// <summary>
    /// Reverses StartQuickCastMode for the same side; the spell-ready effect is shown again only on
    /// living troops whose spell is ready.
    /// </summary>
    private void EndQuickCastMode()
    {
        InQuickCastMode = false;

        PuzzlePlayer player = IsQuickCastHumanPlayer ? HumanPlayer : AIPlayer;

        player.ShowQuickCastButtons(false);
        GemAreaBlockers[IsQuickCastHumanPlayer ? 0 : 1].SetActive(false);

        foreach (PuzzleTroop currentPuzzleTroop in player.Troops)
        {
            if (currentPuzzleTroop.GetHealth() > 0)
            {
                currentPuzzleTroop.SetUIDepth(UIDepthNormal);
                currentPuzzleTroop.GetTroopCard().SpellReadyEffect.gameObject.SetActive(currentPuzzleTroop.SpellReady);
            }
        }
    }

    /// <summary>
    /// Reads held buttons instead of events. Releasing the bumper that started the mode ends it and
    /// restores the cursor highlight; otherwise troops are scanned in order and only the first one
    /// whose quick-cast button is pressed is handled, after which the method returns.
    /// </summary>
    private void QuickCastModeUpdate()
    {
        if (!InQuickCastMode)
            return;

        GameController gamepadState = GameInput.Inst.PrimaryController;

        // See if one of the bumpers was let go
        if ((IsQuickCastHumanPlayer && !gamepadState.ButtonPressed(GameController.Buttons.LeftBumper)) ||
             (!IsQuickCastHumanPlayer && !gamepadState.ButtonPressed(GameController.Buttons.RightBumper)))
        {
            if (SelectedGem != null)
            {
                SelectedGem.IsHighlighted = true;
            }

            EndQuickCastMode();
        }
        else
        {
            // check for button presses from players
            PuzzlePlayer player = IsQuickCastHumanPlayer ? HumanPlayer : AIPlayer;

            foreach (PuzzleTroop currentPuzzleTroop in player.Troops)
            {
                // Each troop's QuickCastButton is cast straight to a controller button, so it must
                // hold a Buttons value.
                GameController.Buttons button = (GameController.Buttons)currentPuzzleTroop.QuickCastButton;
                if (gamepadState.IsButtonPressed(button))
                {
                    // When restrictedQuickCast is not None, only that one button is honoured and
                    // presses for other troops are ignored.
                    if (restrictedQuickCast == GameController.Buttons.None ||
                        button == restrictedQuickCast)
                    {
                        // A press on a dead troop's button still ends the scan through the return
                        // below, but opens nothing and keeps quick cast on.
                        if (!currentPuzzleTroop.IsDead)
                        {

                            if (GoWApplication.CHEATS)
                            {
                                // Cheat builds: both triggers past 0.85 drain mana and then fall
                                // into the next check, which fills mana if the spell is not ready;
                                // the x trigger alone fills mana; the y trigger alone adjusts
                                // health by -1000 and refreshes the display. Each cheat returns
                                // without leaving quick cast.
                                if (gamepadState.Triggers.x > 0.85f && gamepadState.Triggers.y > 0.85f)
                                {
                                    currentPuzzleTroop.DebugDrainMana();
                                }
                                if (gamepadState.Triggers.x > 0.85f)
                                {
                                    if (!currentPuzzleTroop.SpellReady)
                                    {
                                        currentPuzzleTroop.DebugFillMana();
                                    }
                                    return;
                                }
                                else if (gamepadState.Triggers.y > 0.85f)
                                {
                                    currentPuzzleTroop.AdjustHealth(-1000, false, false, false, 0);
                                    currentPuzzleTroop.UpdateHealthDisplay();
                                    return;
                                }
                            }

                            // Quick cast is closed before the info menu opens, so the overlay and
                            // blocker are taken down first.
                            EndQuickCastMode();
                            OpenTroopInfoMenu(currentPuzzleTroop);
                        }

                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Entry point for troop details from the gamepad, card taps and quick cast. It selects the
    /// troop on its player if needed, adds the cast button only for the human side, and passes
    /// OnCastButtonPressed as the cast callback plus a close callback that puts the highlight back
    /// on the gem cursor.
    /// </summary>
    public void OpenTroopInfoMenu(PuzzleTroop troop)
    {
        // Because && binds tighter than ||, the tutorial test reads: in a battle tutorial, block
        // when (first tutorial battle and the troop cannot cast), or gems are moving, or it is not
        // the player's turn, or effects are playing. Outside tutorials only game over or an
        // unstarted game blocks the menu.
        if ((GWGameState.Inst.UserData.IsBattleTutorial() && (GWGameState.Inst.UserData.IsFirstTutorialBattle() && !troop.CanCastSpell() || AreGemsMoving() || !IsPlayerTurn || AreEffectsPlaying()))
            || m_bGameOver || !m_bGameStarted)
        {
            return;
        }

        PuzzlePlayer selectedPlayer = troop.PuzzlePlayer;
        if (selectedPlayer.SelectedTroop != troop)
            selectedPlayer.SelectTroop(troop);

        bool bIncludeCastButton = (selectedPlayer == HumanPlayer && !m_bGameOver);

        // While a tutorial is showing, a TutorialMenu on top is closed before the info menu
        // launches.
        if (m_nShowingTutorial > 0)
        {
            // workaround: spell cast button doesn't close during battle tutorial
            TutorialMenu tutorialMenuToClose = MenuSystem.GetTopMenu() as TutorialMenu;
            if (tutorialMenuToClose != null)
                tutorialMenuToClose.CloseMenu();
        }

        // HumanOnlyActions is always set; only the cast flag depends on the troop's side.
        TroopInfoMenu.ButtonFlags flags =
            (bIncludeCastButton ? TroopInfoMenu.ButtonFlags.CastButton : TroopInfoMenu.ButtonFlags.None) |
            TroopInfoMenu.ButtonFlags.HumanOnlyActions;

        GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(
            troop,
            flags,
            OnCastButtonPressed,
            () =>
            {
                if (null != SelectedGem)
                    SelectedGem.IsHighlighted = true;
            },
            TroopInfoMenu.CardStates.Spell,
            this,
            TutorialMenu.TutorialStep.Unset
            );
    }

    /// <summary>
    /// True only when every condition holds: the troop is the human's and can cast, it is the
    /// player's turn, the game is not over and the start-of-battle traits have finished, no move
    /// has started, and no gem motion, pending conversion or destruction, effect, spell, board
    /// match check or empty space is pending.
    /// </summary>
    public bool CanTroopCast(PuzzleTroop troop)
    {
        return (troop.PuzzlePlayer == HumanPlayer && IsPlayerTurn && !m_bGameOver && !m_bStartBattleTraitsPlaying &&
            troop.CanCastSpell() && !m_bStartedMove && !AreGemsMoving() && !AreGemsWaitingForConversion() && !AreGemsWaitingForDestroy() && !AreEffectsPlaying()
            && !IsSpellCasting() && !CheckBoardMatches && !GemStateCheckData.EmptySpace);
    }
}
