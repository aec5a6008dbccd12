/*
 * Runs the board side of the match puzzle. It picks colors for new gems, resolves matches already
 * on the board, collects gems caught in explosions, reshuffles the board until it has no complete
 * match but at least one possible move, and moves play between turns. MatchAllBoardMatches checks
 * every cell with CheckMatch and files each match under an effective size. It merges same-colored
 * matches that share gems and sends each group to DestroyMatch, then updates cascade state and
 * plays effects that were queued. A queued effect is a non-zero position in one of the
 * m_pShow...At fields, and each Show method resets its field when it displays the effect. EndTurn
 * first reshuffles a board with no moves, then handles game over, and otherwise picks the next
 * player and calls StartTurn.
 */
using System.Collections.Generic;
using System.Linq;

public partial class PuzzleUI : GWMenu
{
    /// <summary>
    /// Draws random colors for the cell at (gridX, gridY) until one is accepted; the loop has no
    /// try limit. When m_bStopAICascade is set, a color is rejected if any offset pair in
    /// lookupArray_match3 lands on two existing gems of that color, since the new gem would
    /// complete three in a row. Outside treasure and SaltyBet modes, a nonzero LuckyMoveRating is
    /// registered and then removed again if AllowLuck refuses it. The luck tally therefore only
    /// keeps ratings from accepted draws.
    /// </summary>
    private GemColor GetNewRandomGemType(int gridX, int gridY)
    {
        GemColor type = GemColor.None;

        bool success = false;
        while (success == false)
        {
            type = PickRandomGemColor(EarlyGameGemBias);
            success = true;

            if (m_bStopAICascade) 
            {
                for (int k = 0; k < lookupArray_match3.Length; k++)
                {
                    int matchOneGridX = gridX + lookupArray_match3[k][0].X;
                    int matchOneGridY = gridY + lookupArray_match3[k][0].Y;
                    int matchTwoGridX = gridX + lookupArray_match3[k][1].X;
                    int matchTwoGridY = gridY + lookupArray_match3[k][1].Y;

                    // GetGemYX takes the row first, so Y comes before X here; the null check below
                    // skips any position without a gem.
                    PuzzleGem matchOneGridGem = GetGemYX(matchOneGridY, matchOneGridX);
                    PuzzleGem matchTwoGridGem = GetGemYX(matchTwoGridY, matchTwoGridX);

                    if (matchOneGridGem != null && matchTwoGridGem != null)
                    {
                        if (matchOneGridGem.GemColor == type && matchTwoGridGem.GemColor == type)
                        {
                            success = false;
                            break;
                        }
                    }
                }
            }

            // Prevent a massive skull chain of disaster from one first match
            if (IsTreasureMode == false && IsSaltyBet == false)
            {
                // Luck is rated only for the player whose turn it is. A rating of zero skips the
                // register, allow and remove steps entirely.
                int lucky = LuckyMoveRating(m_nPlayerTurn, type, gridX, gridY);
                if (lucky != 0 )
                {
                    RegisterLuck(m_nPlayerTurn, lucky);
                    if (AllowLuck(m_nPlayerTurn, lucky) == false)
                    {
                        success = false;
                        RemoveLuck(m_nPlayerTurn, lucky);
                    }
                }
            }
        }

        return type;
    }


    /// <summary>
    /// Only runs while the board is at rest, with nothing moving and nothing waiting to be
    /// destroyed. If GetPossibleMatches(true) then finds no move, it starts an animated reshuffle
    /// and returns true, which EndTurn treats as a started move instead of passing play.
    /// RearrangeBoard only starts a coroutine, so the board is still being rearranged when this
    /// returns.
    /// </summary>
    private bool CheckForBoardReset()
    {
        if (AreGemsMoving() == false && AreGemsWaitingForDestroy() == false)
        {
            List<MatchData> matchesPossible = GetPossibleMatches(true);

            if (matchesPossible.Count == 0)
            {
                RearrangeBoard(true);
                return true;
            }
        }
        return false;
    }

    public void ResetBoard()
    {
        SetupGems(false, 0x40);
    }

    /// <summary>
    /// Counts gems row by row. An optional mask is indexed [row][column]: a null mask counts every
    /// cell, and a null mask row skips that whole row. With nType None every gem counts. Otherwise
    /// a gem counts when its color equals nType or, if includeSubtypes is set, when
    /// GemColorFunctions reports it as a subtype of nType. With the default includeSubtypes of
    /// true, this can count more gems than GetGemsOfType returns for the same color.
    /// </summary>
    public int CountGemsOfType(GemColor nType = GemColor.None, bool[][] nIncludedGrids = null, bool includeSubtypes = true)
    {
        int nTotal = 0;

        for (int i = 0; i < GRID_SIZE; i++)
        {
            if (nIncludedGrids == null || nIncludedGrids[i] != null)
            {
                for (int j = 0; j < GRID_SIZE; j++)
                {
                    // Each non-null mask row must hold at least GRID_SIZE entries, or this index
                    // goes out of range.
                    if (nIncludedGrids == null || nIncludedGrids[i][j])
                    {
                        PuzzleGem pGem = GetGemYX(i, j);

                        if (pGem != null)
                        {
                            // The lambda captures pGem and includeSubtypes, so it tests the gem in
                            // the current cell.
                            System.Func<GemColor, bool> FunctionCheckIfMatches = (GemColor compareColor) =>
                            {
                                if (pGem.GemColor == compareColor || (includeSubtypes && GemColorFunctions.IsSubtypeGemOf(pGem.GemColor, compareColor)))
                                    return true;
                                else
                                    return false;
                            };

                            if (nType == GemColor.None || FunctionCheckIfMatches(nType))
                            {
                                nTotal++;
                            }
                        }
                    }
                }
            }
        }

        return nTotal;
    }

    /// <summary>
    /// Returns a new array in row-major order, with row 0 first. It uses the same mask rules as
    /// CountGemsOfType but matches only the exact color, never subtypes. An empty board or an
    /// all-false mask gives an empty array, not null.
    /// </summary>
    public PuzzleGem[] GetGemsOfType(GemColor nType = GemColor.None, bool[][] nIncludedGrids = null)
    {
        List<PuzzleGem> lGems = new List<PuzzleGem>();

        for (int i = 0; i < GRID_SIZE; i++)
        {
            if (nIncludedGrids == null || nIncludedGrids[i] != null)
            {
                for (int j = 0; j < GRID_SIZE; j++)
                {
                    if (nIncludedGrids == null || nIncludedGrids[i][j])
                    {
                        PuzzleGem pGem = GetGemYX(i, j);

                        if (pGem != null)
                        {
                            if (nType == GemColor.None || pGem.GemColor == nType)
                            {
                                lGems.Add(pGem);
                            }
                        }
                    }
                }
            }
        }

        return lGems.ToArray();
    }

    /// <summary>
    /// Resolves every match already on the board in one pass and returns whether any was found.
    /// Damage to the other player is limited to its top troop for the whole pass. That limit is
    /// lifted, and the other player's dodge deactivated, only after every DestroyMatch call, so
    /// these calls must stay around the destruction loop. The queued crit, surge and extra-turn
    /// effects are shown at the end whether or not a match was found.
    /// </summary>
    private bool MatchAllBoardMatches()
    {

        MatchData nextMatch = null;


        PuzzlePlayer activatingPlayer = GetPlayer(m_nPlayerTurn);
        // This flag is passed as bShowPickup to the crit, surge and extra-turn displays at the
        // end, so their gold pickups appear only on player 0's turn.
        bool activatingPlayerIsPlayer = m_nPlayerTurn == 0;

        bool foundBoardMatch = false;


        OtherPlayer.RestrictDamageToTopTroop();


        //Collect all of the matches on the board
        Dictionary<int, List<MatchData>> allMatches = new Dictionary<int, List<MatchData>>();

        int size;
        for (int i = 0; i < GRID_SIZE; i++)
        {
            for (int j = 0; j < GRID_SIZE; j++)
            {

                PuzzleGem gem = GetGemYX(i, j);
                if (gem != null)
                {
                    // Match bookkeeping is reset before each cell, so nothing recorded for an
                    // earlier cell affects this check. Overlapping results are merged later
                    // through the gems they share.
                    ResetMatchArrays();

                    MatchData match = CheckMatch(j, i, true, -1, -1, true);
                    if (match != null)
                    {
                        foundBoardMatch = true;

                        // A 3-gem match that runs in both directions is filed as size 5, so it is
                        // handled with the larger matches; any other 3-gem match stays in bucket
                        // 3. Other sizes are filed as reported, so a straight 4 goes in bucket 4.
                        size = match.Size;
                        if (match.Size == 3)
                        {
                            if (match.MatchDirection == MatchDirections.Both)
                            {
                                size += 2;
                            }
                            else
                            {
                                size = 3;
                            }
                        }

                        if (!allMatches.ContainsKey(size)) allMatches.Add(size, new List<MatchData>());
                        allMatches[size].Add(match);
                    }
                }
            }
        }

        // reservedMatchPieces is refilled for each match. outlyingPieces is not cleared here, so
        // it can gather extra gems from every match and is passed whole to each DestroyMatch call.
        List<PuzzleGem> reservedMatchPieces = new List<PuzzleGem>();
        List<PuzzleGem> outlyingPieces = new List<PuzzleGem>();
        // Each key is the match that started its group. Buckets are walked from large to small, so
        // the key comes from the highest bucket in the group. Each value holds the group's
        // distinct gems.
        Dictionary<MatchData, List<PuzzleGem>> consolidatedMatches = new Dictionary<MatchData, List<PuzzleGem>>();




        //Reserve match pieces of horizontal or vertical matches
        bool areAllStatusTraitsUsed = true;
        bool[] activateTraits = GetActivateMatchManaTraitArray();

        // Buckets 6 down to 2 are processed largest first, so bigger and crossing matches claim
        // their gems before smaller ones. Within a bucket, the match found last is handled first.
        for (int crossType = 6; crossType >= 2; crossType--)
        {
            if (!allMatches.ContainsKey(crossType) || allMatches[crossType] == null)
                continue;

            for (int i = allMatches[crossType].Count - 1; i >= 0; i--)
            {
                nextMatch = allMatches[crossType][i];

                if (nextMatch != null)
                {
                    reservedMatchPieces.Clear();
                    GetGemsFromMatch(nextMatch.GridLoc, nextMatch.MatchDirection, GetGem(nextMatch.GridLoc), null, ref reservedMatchPieces, ref outlyingPieces);


                    bool areNoMatchingMatches = true;



                    // A new match joins only the first same-colored group that shares at least one
                    // gem with it. It adds the gems that group lacks, and the break below ends the
                    // search there.
                    foreach (KeyValuePair<MatchData, List<PuzzleGem>> matchPair in consolidatedMatches)
                    {

                        //If two matches have the same color then consolidate the pieces together
                        if (GemColorFunctions.MatchesColor(matchPair.Key.MatchColor, nextMatch.MatchColor))
                        {
                            for (int g = 0; g < matchPair.Value.Count && areNoMatchingMatches; g++)
                            {
                                for (int h = 0; h < reservedMatchPieces.Count; h++)
                                {
                                    if (reservedMatchPieces[h] == matchPair.Value[g])
                                    {
                                        areNoMatchingMatches = false;
                                        break;
                                    }
                                }
                            }

                            //Some of the pieces existing in this new match match a previous match, so combine these matches together
                            if (!areNoMatchingMatches)
                            {
                                for (int h = 0; h < reservedMatchPieces.Count; h++)
                                {
                                    if (!matchPair.Value.Contains(reservedMatchPieces[h]))
                                    {
                                        matchPair.Value.Add(reservedMatchPieces[h]);
                                    }
                                }
                                break;
                            }
                        }
                    }


                    // With no overlap in any same-colored group, the match starts its own group.
                    // The pieces are copied because reservedMatchPieces is cleared for the next
                    // match.
                    if (areNoMatchingMatches)
                    {
                        consolidatedMatches.Add(nextMatch, new List<PuzzleGem>(reservedMatchPieces));
                    }
                }
            }
        }






        //Handle all the consolidated matches on the board
        foreach (KeyValuePair<MatchData, List<PuzzleGem>> kvp in consolidatedMatches)
        {
            // Each group is destroyed once, anchored on its key match's starting gem. The trait
            // arguments are passed by ref, so changes made while destroying one group are seen by
            // the next.
            DestroyMatch(kvp.Value, GetGem(kvp.Key.GridLoc), ref areAllStatusTraitsUsed, ref activateTraits, outlyingPieces);
        }













        OtherPlayer.DeactivateDodge();
        OtherPlayer.RemoveRestrictDamageToTopTroop();

        if (foundBoardMatch)
        {
            // m_nCascades counts successive board resolutions, and the capped copy nCascades picks
            // the sound and the shake. For example, if CascadesForHeroicEffort were 4, a sixth
            // cascade gives min(6,7)=6, which is then capped to 5, playing Cascade5 with a Small
            // shake. In mini-games only the cap of 7 applies.
            m_nCascades++;

            //Cap cascades
            int nCascades = UnityEngine.Mathf.Min(m_nCascades, 7);
            if (!IsMiniGame)
            {
                if (nCascades > Economy.CascadesForHeroicEffort + 1)
                    nCascades = Economy.CascadesForHeroicEffort + 1;

                // Heroic effort is awarded only on player 0's turn, and m_bDoneHeroicEffort keeps
                // it from repeating. The pickup appears at the last match handled by the bucket
                // loop above.
                if (m_nCascades >= Economy.CascadesForHeroicEffort && m_bDoneHeroicEffort == false && m_nPlayerTurn == 0)
                {
                    activatingPlayer.AddHeroicEffort();
                    UnityEngine.Vector3 newPosition = GridToWorld(nextMatch.GridLoc);
                    ShowHeroicEffort(newPosition);
                    m_bDoneHeroicEffort = true;
                }
            }

            PlaySound("Sounds/FX/Cascade" + nCascades);
            if (nCascades >= 3)
            {
                if (nCascades <= 4)
                    StartScreenShake(ShakeAmount.Tiny);
                else if (nCascades <= 5)
                    StartScreenShake(ShakeAmount.Small);
                else if (nCascades <= 6)
                    StartScreenShake(ShakeAmount.Moderate);
                else
                    StartScreenShake(ShakeAmount.Large);
            }
        }

        // A non-zero position means the effect is queued; each Show call resets its own position
        // when it displays.
        if (m_pShowCriticalHitAt != UnityEngine.Vector3.zero)
            ShowCriticalHit(m_pShowCriticalHitAt, activatingPlayerIsPlayer);

        if (m_pShowManaSurgeAt != UnityEngine.Vector3.zero)
            ShowManaSurge(m_pShowManaSurgeAt, activatingPlayerIsPlayer);

        if (m_pTreasureHuntExtraTurnAt != UnityEngine.Vector3.zero)
            ShowTreasureHuntExtraTurn(m_pTreasureHuntExtraTurnAt);

        if (m_pShowExtraTurnAt != UnityEngine.Vector3.zero)
            ShowExtraTurn(m_pShowExtraTurnAt, activatingPlayerIsPlayer);

        return foundBoardMatch;
    }

    /// <summary>
    /// Adds every gem in the square of side 2*squareRange+1 around originalGem, clipped to the
    /// board, skipping gems already listed or already part of the original match. The centre gem is
    /// included under the same rules. A newly added gem that explodes on match recurses with the
    /// default range 1, not the caller's squareRange. Because it is listed before the recursive
    /// call, the chain cannot return to it. explodingGems must be non-null whenever a gem gets
    /// added. Example: with range 1, a gem at corner (0,0) covers only four cells.
    /// </summary>
    private void GetExplodingGemsRecursively(PuzzleGem originalGem, ref List<PuzzleGem> explodingGems, List<PuzzleGem> originalMatchGems = null, int squareRange = 1)
    {
        // Uses the Unity object truth test, which is false for null and for destroyed objects.
        if (!originalGem)
            return;

        Point originalGemGrid = originalGem.GetGrid();

        for (int i = originalGemGrid.Y - squareRange; i <= originalGemGrid.Y + squareRange; i++)
        {
            for (int j = originalGemGrid.X - squareRange; j <= originalGemGrid.X + squareRange; j++)
            {
                if (j >= 0 && j < GRID_SIZE && i >= 0 && i < GRID_SIZE)
                {
                    PuzzleGem gemOfX = GetGem(new Point(j, i));
                    bool alreadyGonnaExplode = gemOfX != null && explodingGems != null && explodingGems.Contains(gemOfX);
                    bool alreadyPartOfMatch = gemOfX != null && originalMatchGems != null && originalMatchGems.Contains(gemOfX);

                    // gemXGrid stays null when the cell holds no live gem, and that makes the
                    // check below skip the cell.
                    Point gemXGrid = gemOfX ? gemOfX.GetGrid() : null;
                    if (gemXGrid != null && !alreadyGonnaExplode && !alreadyPartOfMatch)
                    {
                        explodingGems.Add(gemOfX);

                        if (GemColorFunctions.ExplodesOnMatch(gemOfX.GemColor))
                        {
                            GetExplodingGemsRecursively(gemOfX, ref explodingGems, originalMatchGems);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Scans the same clipped square once and splits what it finds instead of recursing. Neighbours
    /// that explode on match go into chainExplosionGems, so the caller can process them in a later
    /// step. Every other gem, including the centre, goes into explodingGems. Gems already in
    /// explodingGems, neighbours already in the chain list, and gems marked Used are skipped. The
    /// centre is never counted as its own chain entry, so a chain gem passed back in as originalGem
    /// lands in explodingGems.
    /// </summary>
    private void GetExplodingGemsNonRecursively(PuzzleGem originalGem, ref List<PuzzleGem> explodingGems, ref List<PuzzleGem> chainExplosionGems, int squareRange = 1)
    {

        if (!originalGem)
            return;

        Point originalGemGrid = originalGem.GetGrid();

        for (int i = originalGemGrid.Y - squareRange; i <= originalGemGrid.Y + squareRange; i++)
        {
            for (int j = originalGemGrid.X - squareRange; j <= originalGemGrid.X + squareRange; j++)
            {
                if (j >= 0 && j < GRID_SIZE && i >= 0 && i < GRID_SIZE)
                {
                    PuzzleGem gemOfX = GetGem(new Point(j, i));

                    //Check if the explosion came from the initial explosion OR pending match explosions OR is part of a match
                    bool alreadyGonnaExplode = gemOfX != null && explodingGems != null && explodingGems.Contains(gemOfX);
                    bool alreadyMarkedForChain = gemOfX != originalGem && gemOfX != null && chainExplosionGems != null && chainExplosionGems.Contains(gemOfX);

                    Point gemXGrid = gemOfX ? gemOfX.GetGrid() : null;
                    if (gemXGrid != null && !alreadyGonnaExplode && !alreadyMarkedForChain && !gemOfX.Used)
                    {
                        if (gemOfX != originalGem && GemColorFunctions.ExplodesOnMatch(gemOfX.GemColor))
                        {
                            chainExplosionGems.Add(gemOfX);
                        }
                        else
                        {
                            explodingGems.Add(gemOfX);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears the queued position first, so a surge is consumed even in mini-games, where nothing
    /// is shown. The extra-turn sound plays only when the current player's active troop is eligible
    /// for an extra turn. Gold uses variation 5, which selects the Gold5 prefab.
    /// </summary>
    private void ShowManaSurge(UnityEngine.Vector3 position, bool bShowPickup)
    {
        m_pShowManaSurgeAt = UnityEngine.Vector3.zero;
        if (!IsMiniGame)
        {
            SCMLEffect manaSurgeEffect = CreateEffect(position, null);
            manaSurgeEffect.Init("ManaSurge", "PuzzleEffectsText", 1f, 1f, 95);


            // Mana surge vfx
            if (EffectManaSurgePrefab != null)
            {
                ParticleEffect.Create(EffectManaSurgePrefab, manaSurgeEffect.transform, PARTICLE_EFFECT_DEPTH);
            }

            PlaySound("Sounds/Voice/ManaSurge");
            if (CurrentPlayer.GetActiveTroop() != null && CurrentPlayer.IsEligibleForExtraTurn(GemColor.None, CurrentPlayer.GetActiveTroop().GetTroopIndex()))
            {
                PlaySound("Sounds/FX/ExtraTurn");
            }

            if (bShowPickup)
                ShowGold(position, 5);
        }
    }

    /// <summary>
    /// Follows the same pattern as ShowManaSurge, but it also runs in mini-games and has no
    /// particle effect.
    /// </summary>
    private void ShowCriticalHit(UnityEngine.Vector3 position, bool bShowPickup)
    {
        m_pShowCriticalHitAt = UnityEngine.Vector3.zero;
        SCMLEffect critEffect = CreateEffect(position, null);
        critEffect.Init("CriticalHit", "PuzzleEffectsText", 1f, 1f, 95);
        PlaySound("Sounds/Voice/CriticalHit");
        if (CurrentPlayer.GetActiveTroop() != null && CurrentPlayer.IsEligibleForExtraTurn(GemColor.None, CurrentPlayer.GetActiveTroop().GetTroopIndex()))
        {
            PlaySound("Sounds/FX/ExtraTurn");
        }

        if (bShowPickup)
            ShowGold(position, 5);
    }

    /// <summary>
    /// Acts only in treasure mode, and at most once while m_bTreasureGameExtraTurnAwarded stays
    /// set. Outside treasure mode, or after the award, the queued position is left untouched.
    /// </summary>
    public void ShowTreasureHuntExtraTurn(UnityEngine.Vector3 position)
    {
        if (IsTreasureMode)
        {
            if (m_bTreasureGameExtraTurnAwarded == true)
                return;


            SCMLEffect extraTurn = CreateEffect(position, null);
            extraTurn.Init("ExtraTurn", "PuzzleEffectsText", 1f, 1f, 95);

            // Extra turn VFX
            if(LootExtraTurnPrefab != null) 
            {
                ParticleEffect.Create(LootExtraTurnPrefab, extraTurn.transform, PARTICLE_EFFECT_DEPTH);
            }
            
			PlaySound("Sounds/Voice/ExtraTurn");
            PlaySound("Sounds/FX/ExtraTurn");

            m_bTreasureGameExtraTurnAwarded = true;
            m_pTreasureHuntExtraTurnAt = UnityEngine.Vector3.zero;
        }
    }

    /// <summary>
    /// Returns before clearing m_pShowExtraTurnAt when the opponent cannot take a turn, so in that
    /// case the position stays queued. The gold pickup is placed 150 units below the effect, with z
    /// set to 0 by the two-argument Vector3 constructor, and uses variation 4, which selects the
    /// Gold4 prefab.
    /// </summary>
    public void ShowExtraTurn(UnityEngine.Vector3 position, bool bShowPickup)
    {
        if (m_bOpponentCannotTakeTurn)
        {
            return;
        }


        m_pShowExtraTurnAt = UnityEngine.Vector3.zero;
        SCMLEffect extraTurn = CreateEffect(position, null);
        extraTurn.Init("ExtraTurn", "PuzzleEffectsText", 1f, 1f, 95);


        // Extra turn VFX
        if (EffectExtraTurnPrefab != null)
        {
            ParticleEffect.Create(EffectExtraTurnPrefab, extraTurn.transform, PARTICLE_EFFECT_DEPTH);
        }
        
        PlaySound("Sounds/FX/ExtraTurn");
        if (bShowPickup)
        {
            UnityEngine.Vector3 offset = new UnityEngine.Vector3(position.x, position.y - 150f);
            ShowGold(offset, 4);
        }
    }

    private void ShowNewTurn()
    {
        ParticleEffect.Create(EffectNewTurnPrefab, CurrentPlayer.transform, CurrentPlayer.TurnIndicator, PARTICLE_EFFECT_DEPTH);

        PlaySound("Sounds/FX/NewTurn");
    }

    public void ShowKey(UnityEngine.Vector3 position)
    {
        PickupEffect key = CreatePickupEffect(position, PlayArea.transform, EffectPickupKeyPrefab);
        key.Init(PickupEffect.Types.Key);
    }

    public void ShowHeroicEffort(UnityEngine.Vector3 position)
    {
        PickupEffect treasureMap = CreatePickupEffect(position, PlayArea.transform, EffectPickupMapPrefab);
        treasureMap.Init(PickupEffect.Types.TreasureMap);
    }

    public void ShowSoul(PuzzleTroop troop)
    {
        PickupEffect generalPickup = CreatePickupEffect(troop.EffectsPosition, null, EffectPickupSoulPrefab);
        generalPickup.Init(PickupEffect.Types.Soul);
        SoundManager.Inst.PlayByPath("Sounds/FX/PickupSoul");
    }

    /// <summary>
    /// Variation 4 selects the Gold4 prefab; any other value, including the default 0, uses Gold5.
    /// This overload passes no parent, while the position overload parents the pickup to the play
    /// area.
    /// </summary>
    public void ShowGold(PuzzleTroop troop, int nVariation = 0)
    {
        PickupEffect generalPickup = CreatePickupEffect(troop.EffectsPosition, null, (nVariation == 4) ? EffectPickupGold4Prefab : EffectPickupGold5Prefab);
        generalPickup.Init(PickupEffect.Types.Gold, nVariation);
    }

    public void ShowGold(UnityEngine.Vector3 position, int nVariation = 0)
    {
        PickupEffect generalPickup = CreatePickupEffect(position, PlayArea.transform, (nVariation == 4) ? EffectPickupGold4Prefab : EffectPickupGold5Prefab);
        generalPickup.Init(PickupEffect.Types.Gold, nVariation);
    }

    public void ShowRune(UnityEngine.Vector3 position, int nVariation = 0)
    {
        // A prefab is passed only in treasure mode; otherwise null is handed to
        // CreatePickupEffect.
        PickupEffect generalPickup = CreatePickupEffect(position, PlayArea.transform, IsTreasureMode ? LootTraitstonePickupPrefab : null);
        generalPickup.Init(PickupEffect.Types.Rune, nVariation);
    }


    public void ShowNoLegalTarget()
    {
        SCMLEffect legalTarget = CreateEffect(UnityEngine.Vector3.zero, transform);
        legalTarget.Init("NoLegalTarget", "PuzzleEffectsText", 1f, 1f, 95);

        PlaySound("Sounds/FX/Error");
    }

    /// <summary>
    /// Does something only when the current player is not AI: it switches UIMode to the selection
    /// that sType names, then shows a text effect named by sType itself. The three gem-selection
    /// types behave alike. For ally or enemy selection, if no first troop can be selected,
    /// NoSelectionAvailable ends the turn and no text is shown. An unrecognised sType leaves UIMode
    /// unchanged but still shows its text.
    /// </summary>
    public void ShowSpellTargetInfo(string sType)
    {
        if (!CurrentPlayer.IsAI)
        {
            switch (sType)
            {
                case "SelectGem":
                    if (SelectedGem != null)
                    {
                        SelectedGem.IsHighlighted = true;
                    }
                    UIMode = UIModes.GemSelection;
                    break;
                case "SelectRow":
                    if (SelectedGem != null)
                    {
                        SelectedGem.IsHighlighted = true;
                    }
                    UIMode = UIModes.GemSelection;
                    break;
                case "SelectColumn":
                    if (SelectedGem != null)
                    {
                        SelectedGem.IsHighlighted = true;
                    }
                    UIMode = UIModes.GemSelection;
                    break;
                case "SelectAlly":
                    UIMode = UIModes.AllySelection;
                    HighlightTroops(CurrentPlayer, true);
                    bool isSelectionSelf = CurrentPlayer.SelectFirstTroop(true);
                    OtherPlayer.HighlightSelectedTroop(false);
                    if (!isSelectionSelf)
                    {
                        NoSelectionAvailable();
                        return;
                    }
                    break;
                case "SelectEnemy":
                    UIMode = UIModes.EnemySelection;
                    // The same isOnlyStealth flag goes to highlighting and to selection, so both
                    // treat the remaining stealth troops the same way.
                    bool isOnlyStealth = OtherPlayer.AreOnlyStealthTroopsRemaining();
                    HighlightTroops(OtherPlayer, true, isOnlyStealth);
                    bool isSelectionOpponent = OtherPlayer.SelectFirstTroop(isOnlyStealth);
                    CurrentPlayer.HighlightSelectedTroop(false);
                    if (!isSelectionOpponent)
                    {
                        NoSelectionAvailable();
                        return;
                    }
                    break;
            }
            SCMLEffect legalTarget = CreateEffect(UnityEngine.Vector3.zero, transform);
            legalTarget.Init(sType, "PuzzleEffectsText", 1f, 1f, 95);
        }
    }

    /// <summary>
    /// Reads UIMode before resetting it to PlayArea, to know whose troops to unhighlight; swapping
    /// these lines would always pick OtherPlayer. It then clears both players' selection highlights
    /// and ends the turn.
    /// </summary>
    private void NoSelectionAvailable()
    {
        PuzzlePlayer playerToHighlightLegalTargets = (UIMode == UIModes.AllySelection) ? CurrentPlayer : OtherPlayer;
        UIMode = UIModes.PlayArea;
        HighlightTroops(playerToHighlightLegalTargets, false);
        GetPlayer(0).HighlightSelectedTroop(false);
        GetPlayer(1).HighlightSelectedTroop(false);
        EndTurn();
    }

    public void ShowAICastSpell(PuzzleTroop troop)
    {
        // The Unity truth tests skip troops whose card, or the card's parent, is missing or
        // destroyed.
        if (EffectCastSpell != null && troop.GetTroopCard() && troop.GetTroopCard().Parent)
        {
            ParticleEffect pEffect = ParticleEffect.Create(EffectCastSpell, troop.GetTroopCard().Parent.transform, PARTICLE_EFFECT_DEPTH);
            pEffect.transform.localPosition = troop.EffectsPosition;
        }
    }

    /// <summary>
    /// Shows a hint for one available move. It does nothing if hints are off, a hint is already
    /// showing, the game has not started, or m_nPlayerDead is not -1. The chosen match stays cached
    /// in m_pMatchToShow until something else clears it. Each candidate scores a random value in
    /// [0,1], plus 1.5 per skull gem and the current player's mana weight for each other gem. The
    /// list is then sorted and its first entry taken, with the order set by MatchData's comparison.
    /// </summary>
    private void ShowSuggestedMatch(bool doShow)
    {
        if (GWGameState.Inst.PuzzleHints == false // Settings -> Game Settings -> Puzzle Hints -> Off
            || m_bShowingSuggestedMatch || m_bGameStarted == false || m_nPlayerDead != -1)
            return;

        if (m_pMatchToShow == null)
        {
            List<MatchData> matchesPossible = GetPossibleMatches(false);

            if (matchesPossible.Count > 0)
            {
                foreach (MatchData matchData in matchesPossible)
                {
                    // Example: a random draw of 0.3 with one skull and two gems of weight 0.2
                    // scores 0.3+1.5+0.2+0.2=2.2.
                    matchData.Random = UnityEngine.Random.value;
                    foreach (Point grid in matchData.Grids)
                    {
                        PuzzleGem tempGem = GetGem(grid);
                        if (tempGem != null)
                        {
                            if (tempGem.GemColor == GemColor.Skull)
                                matchData.Random += 1.5f;
                            else
                                matchData.Random += CurrentPlayer.GetManaWeight(tempGem.GemColor);
                        }
                    }
                }

                matchesPossible.Sort();
                m_pMatchToShow = matchesPossible[0];
            }
        }

        bool[,] grids = new bool[GRID_SIZE, GRID_SIZE];
        if (m_pMatchToShow != null)
        {
            // The bounds start outside the range of real coordinates, so the first gem sets them.
            // Here top tracks the largest Y and bottom the smallest.
            int left = GRID_SIZE;
            int right = 0;
            int top = 0;
            int bottom = GRID_SIZE;

            Point grid = new Point();
            for (int j = 0; j < m_pMatchToShow.Grids.Count; j++)
            {
                grid = m_pMatchToShow.Grids[j];
                PuzzleGem tempGem = GetGemYX(grid.Y, grid.X);
                if (tempGem != null)
                {
                    if (grid.X < left)
                        left = grid.X;
                    if (grid.X > right)
                        right = grid.X;
                    if (grid.Y < bottom)
                        bottom = grid.Y;
                    if (grid.Y > top)
                        top = grid.Y;

                    grids[grid.Y, grid.X] = true;
                }
            }

            int tutorialGridX, tutorialGridY;
            TutorialMenu.VerticalAlignments alignment = TutorialMenu.VerticalAlignments.Automatic;

            // With bottom=2 and top=5, integer division gives 2+2=4, which is above 3, so the
            // anchor takes row bottom with Below alignment.
            if ((bottom + (top / 2)) > 3)
            {
                tutorialGridY = bottom;
                alignment = TutorialMenu.VerticalAlignments.Below;
            }
            else
            {
                tutorialGridY = top;
                alignment = TutorialMenu.VerticalAlignments.Above;
            }

            // With left=5 and right=6, the average is 5, which is not under 4, so the right column
            // is used.
            if ((left + right) / 2 < 4)
            {
                tutorialGridX = left;
            }
            else
            {
                tutorialGridX = right;
            }

            bool foundOpenSpace = false;
            // For a match wider than it is tall, the chosen column is scanned between bottom and
            // top. The scan goes upward from bottom when tutorialGridY is above 3, and downward
            // from top otherwise. Other matches scan the chosen row instead. If no hint cell lies
            // on that line, the earlier choice stays.
            if (right - left > top - bottom)
            {

                if (tutorialGridY > 3 )
                {
                    for (int j = bottom; j <= top && foundOpenSpace == false; j++)
                    {
                        if (grids[j, tutorialGridX])
                        {
                            tutorialGridY = j;
                            foundOpenSpace = true;
                        }
                    }
                }
                else
                {
                    for (int j = top; j >= bottom && foundOpenSpace == false; j--)
                    {
                        if (grids[j, tutorialGridX])
                        {
                            tutorialGridY = j;
                            foundOpenSpace = true;
                        }
                    }
                }



            }
            else
            {

                if (tutorialGridX > 3 )
                {
                    for (int k = right; k >= left && foundOpenSpace == false; k --)
                    {
                        if (grids[tutorialGridY, k])
                        {
                            tutorialGridX = k;
                            foundOpenSpace = true;
                        }
                    }
                }
                else
                {
                    for (int k = left; k <= right && foundOpenSpace == false; k++)
                    {
                        if (grids[tutorialGridY, k])
                        {
                            tutorialGridX = k;
                            foundOpenSpace = true;
                        }
                    }
                }

            }

            PuzzleGem tutorialGem = GetGem(m_pMatchToShow.ToMatchGridLoc);
            if (tutorialGem == null) tutorialGem = GetGemYX(0, 0); // default to the upper left corner in case it's amysteriously being weird
            UnityEngine.Vector3 position = GetPositionOfChildRelativeToMenu(tutorialGem.gameObject);
            UnityEngine.Vector3 tutorialPosition = position;


            // TryLaunchTutorials returns an id. When it differs from m_nShowingTutorial, the gems
            // pulse even if doShow is false, and the first HintPulse argument is true.
            int tutorial = TryLaunchTutorials(tutorialGem, tutorialPosition, alignment);

            if (doShow || m_nShowingTutorial != tutorial)
            {
                m_bShowingSuggestedMatch = true;

                for (int j = 0; j < m_pMatchToShow.Grids.Count; j++)
                {
                    grid = m_pMatchToShow.Grids[j];
                    PuzzleGem tempGem = GetGemYX(grid.Y, grid.X);
                    if (tempGem != null)
                    {
                        // Only the last grid in Grids passes true as the second HintPulse
                        // argument.
                        if (j == m_pMatchToShow.Grids.Count - 1)
                            tempGem.HintPulse(tutorial != m_nShowingTutorial, true);
                        else
                            tempGem.HintPulse(tutorial != m_nShowingTutorial, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Does nothing in treasure mode. Otherwise an effect named after the gem color plays for
    /// skulls and doomskulls, or when AddedManaOfType reports that the current player added mana of
    /// that color.
    /// </summary>
    private void ShowGemExplosion(PuzzleGem gem)
    {
        if (IsTreasureMode)
            return;

        bool explosion = gem.GemColor == GemColor.Skull ||
                   gem.GemColor == GemColor.Doomskull ||
                   CurrentPlayer.AddedManaOfType(gem.GemColor);

        if (explosion)
        {
            SCMLEffect explosionEffect = CreateEffect(gem.transform.localPosition, null);
            explosionEffect.Init("GemExplosion" + gem.GemColor, "PuzzleEffects1", 0.5f, 1f, 49);
        }

    }

    public void ShowGemLootExplosion(PuzzleGem gem)
    {
    }

    private void StopPulsingGems()
    {
        for (int i = 0; i < GRID_SIZE; i++)
        {
            for (int j = 0; j < GRID_SIZE; j++)
            {
                PuzzleGem gemX = GetGem(new Point(j, i));
                if (gemX != null)
                {
                    gemX.StopPulse();
                }
            }
        }
    }

    /// <summary>
    /// Reshuffles the starting board off screen, keeping any preset cells, but only when a complete
    /// match exists or no move is possible. Yielding the Coroutine returned by RearrangeBoard makes
    /// the caller wait until the reshuffle finishes.
    /// </summary>
    public System.Collections.IEnumerator RearrangeStartBoardIfNecessary(string[] presetGemData = null)
    {
        bool completeMatchExists = CompleteMatchExists();
        List<MatchData> possibleMatches = GetPossibleMatches(false);
        if (completeMatchExists || possibleMatches.Count == 0)
            yield return RearrangeBoard(false, true, presetGemData: presetGemData);
    }

    //Shakes  the board to rearrange and makes sure no matches are there
    public UnityEngine.Coroutine RearrangeBoard(bool animate, bool startOffScreen = false, bool @async = true, string[] presetGemData = null)
    {
        // The coroutine is hosted on GWGameState.Inst, so its lifetime is tied to that object
        // rather than to this menu.
        return GWGameState.Inst.StartCoroutine(RearrangeBoardAsync(animate, startOffScreen, @async, presetGemData));
    }

    /// <summary>
    /// Keeps scattering the movable gems over their own cells until the board has no complete match
    /// and at least one possible move; there is no try limit. Gems whose color does not move in a
    /// reset, and cells fixed by a 64-entry preset, stay where they are. A shuffle only reorders
    /// the same gems, so the color counts stay the same. The exception is every 50th try on an
    /// off-screen start, which resets the movable gems and, when async is set, yields a frame.
    /// </summary>
    public System.Collections.IEnumerator RearrangeBoardAsync(bool animate, bool startOffScreen, bool @async, string[] presetGemData = null)
    {

        bool completeMatchExists = true;
        bool possibleMatchExists = false;

        int tries = 0;

        System.Func<int, int, bool> IsGemExplicitlyDefinedInPresetData = delegate(int x, int y)
        {
            // Preset entries are read with row 7 first, so x=3, y=0 maps to index 3 + 7*GRID_SIZE.
            // A "." entry leaves the cell free. A preset is honoured only when it has exactly 64
            // entries.
            int presetIndex = x + ((7 - y) * GRID_SIZE);

            if (presetGemData != null && presetGemData.Length == 64 && presetGemData[presetIndex] != ".")
                return true;

            return false;
        };

        while (completeMatchExists || possibleMatchExists == false)
        {
            tries++;

            // Both lists are rebuilt on every try from the current board, so each shuffle starts
            // from the previous one's result.
            List<Point> gridSpacesLeft = new List<Point>();
            List<PuzzleGem> gemPool = new List<PuzzleGem>();

            for (int i = 0; i < GRID_SIZE; i++)
            {
                for (int j = 0; j < GRID_SIZE; j++)
                {
                    PuzzleGem gemY = GetGemYX(i, j);
                    bool isExplicitlyDefined = IsGemExplicitlyDefinedInPresetData(j, i);

                    if (CheckGridExists(i, j) && gemY != null && GemColorFunctions.MovesInBoardReset(gemY.GemColor) && !isExplicitlyDefined)
                    {
                        gridSpacesLeft.Add(new Point(j, i));
                        gemPool.Add(GetGemYX(i, j));
                    }
                }
            }

            while (gemPool.Count > 0)
            {
                PuzzleGem next = gemPool[0];
                gemPool.Remove(next);

                // The index must stay below gridSpacesLeft.Count, so this relies on GetRandomRange
                // excluding its upper bound.
                int randomIndex = GetRandomRange(0, gridSpacesLeft.Count);
                Point grid = gridSpacesLeft[randomIndex];
                gridSpacesLeft.Remove(grid);
                // Both the gem's own grid and the board slot are updated here, but the on-screen
                // position is refreshed only after a shuffle is accepted.
                next.SetGrid(grid);
                SetGem(next, grid);
            }

            completeMatchExists = CompleteMatchExists();
            possibleMatchExists = GetPossibleMatches(false).Count > 0;


            //Reposition the gems so they slide into place
            if (!completeMatchExists && possibleMatchExists)
            {
                for (int i = 0; i < GRID_SIZE; i++)
                {
                    for (int j = 0; j < GRID_SIZE; j++)
                    {
                        PuzzleGem gemY = GetGemYX(i, j);
                        if (gemY != null)
                        {
                            // With animate set, each gem slides into its cell over 0.5 to 1
                            // second. With startOffScreen, the gem's grid is set GRID_SIZE rows
                            // higher, so a gem in row 2 sits at GRID_SIZE+2, and its position is
                            // updated there. Otherwise the gem's position is updated at its cell.
                            if (animate)
                            {
                                gemY.MoveToGridPosition(gemY.GetGrid(), null, 0.5f + (UnityEngine.Random.value * 0.5f));
                            }
                            else if (startOffScreen)
                            {
                                gemY.SetGrid(new Point(j, GRID_SIZE + i));
                                gemY.UpdatePosition(true);
                            }
                            else
                            {
                                gemY.UpdatePosition(true);
                            }
                        }
                    }
                }
            }
            else if (startOffScreen && tries != 0 && (tries % 50) == 0)
            {
                if (presetGemData != null)
                    Debug.LogWarning("Having difficulty generating a starting board. Does the preset layout already contain some gems that match?");

                for (int i = 0; i < GRID_SIZE; i++)
                {
                    for (int j = 0; j < GRID_SIZE; j++)
                    {
                        if (CheckGridExists(i, j))
                        {
                            PuzzleGem gemY = GetGemYX(i, j);

                            if (gemY == null)
                                continue;

                            if (!GemColorFunctions.MovesInBoardReset(gemY.GemColor))
                                continue;

                            bool isExplicitlyDefined = IsGemExplicitlyDefinedInPresetData(j, i);

                            if (isExplicitlyDefined)
                                continue;

                            // Skips empty cells, gems that do not move in a reset, and preset
                            // cells, so only the gems that get shuffled are set up again.
                            gemY.SetupPuzzleGem(GemColor.None, false, true);
                        }
                    }
                }

                if (@async)
                {
                    // Yielding a frame here keeps a long search from stalling the game when async
                    // is set.
                    yield return null;
                }
            }
        }

        // The scramble sound plays once, after a board is accepted, even when animate is false.
        PlaySound("Sounds/Puzzle/Scramble");
    }

    //This is to make sure that when the board is made (not done through RearrangeBoard) that there are no instant/complete matches on the board
    public bool CompleteMatchExists()
    {
        // Returns true if CheckMatch finds a match from any cell. The match arrays are reset once
        // per row, not per cell, and scanning continues after the first hit.
        bool match = false;

        for (int i = 0; i < GRID_SIZE; i++)
        {
            ResetMatchArrays();
            for (int j = 0; j < GRID_SIZE; j++)
            {
                MatchData data = CheckMatch(j, i, false, -1, -1, false);
                if (data != null)
                {
                    match = true;
                }
            }
        }

        return match;
    }

    /// <summary>
    /// The order of checks matters. A board with no moves is reshuffled first and marked as a
    /// started move, so the turn neither passes nor ends the game; only after that is m_nPlayerDead
    /// checked. In battles, an extra turn flips the turn index here and again below, which leaves
    /// play with the same player. For example, player 0 with an extra turn goes 0 to 1 and back to
    /// 0, and m_nTurnNumber still rises because the result is 0. m_bOpponentCannotTakeTurn forces
    /// play back to player 0.
    /// </summary>
    public void EndTurn()
    {
        DeselectAllGems();

        if (IsBattle)
        {
            CheckForGhostTroops();
        }

        if (CheckForBoardReset())
        {
            m_bStartedMove = true;
        }
        else if (m_nPlayerDead != -1)
        {
            // The game-over coroutine is started and no new turn follows.
            StartCoroutine(OnGameOver());
        }
        else if (IsBattle)
        {
            bool extraTurn = false;
            if (m_bExtraTurn || CurrentPlayer.HasExtraTurn() || UserData.IsFirstTutorialBattle() || (GoWApplication.CHEATS && GWGameState.NoAIMoveMode))
            {
                extraTurn = true;
            }
            // UseExtraTurn is called whether or not an extra turn was granted.
            CurrentPlayer.UseExtraTurn();
            if (extraTurn)
            {
                ActivateTraits("on_extra_turn", GetPlayer(m_nPlayerTurn), null);
                if (m_nPlayerTurn == 0)
                {
                    m_nPlayerTurn = 1;
                }
                else
                {
                    m_nPlayerTurn = 0;
                }
                m_bExtraTurn = false;
            }
            if (m_nPlayerTurn == 0)
            {
                m_nPlayerTurn = 1;
            }
            else
            {
                m_nPlayerTurn = 0;
            }
            if (m_bOpponentCannotTakeTurn)
            {
                m_nPlayerTurn = 0;
            }
            if (m_nPlayerTurn == 0)
            {
                m_nTurnNumber++;
            }
            if (m_nPlayerTurn == 1 && SelectedGem != null)
            {
                SelectedGem.IsHighlighted = false;
            }
            if (extraTurn)
            {
                m_nTurnsInARow++;
            }

            // The early-game color bias used by GetNewRandomGemType ends once the turn number
            // reaches 4.
            if (EarlyGameGemBias == true && m_nTurnNumber >= 4)
                EarlyGameGemBias = false;

            StartTurn(extraTurn);
        }
        else
        {
            // Without an extra turn the counter drops by one. An extra turn from five of a kind
            // adds one, and any other extra turn leaves it unchanged. The five-of-a-kind flag is
            // then cleared, and StartTurn always receives false here.
            if (!m_bExtraTurn)
            {
                AdjustTurn(-1);
            }
            else if (m_b5ofAKindGained)
            {
                AdjustTurn(1);
            }
            else
            {
                AdjustTurn(0);
            }
            AddToLootCounter();
            m_b5ofAKindGained = false;
            StartTurn(false);
        }
    }

    /// <summary>
    /// Sets the same flag that EndTurn sets after a board reset.
    /// </summary>
    public void StartedMove()
    {
        m_bStartedMove = true;
    }

    /// <summary>
    /// Started on this component, unlike RearrangeBoard, so its lifetime is tied to this menu.
    /// </summary>
    private UnityEngine.Coroutine StartTurn(bool bUsedExtraTurn)
    {
        return StartCoroutine(StartTurnAsync(bUsedExtraTurn));
    }
}
