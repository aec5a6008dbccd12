using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

/// <summary>
/// This class handles all of the puzzle logic, and integrated between the puzzle, player and UI.
/// </summary>
public partial class PuzzleUI : GWMenu
{
    // returns true if the passed in points are the same as the points involved in the match
    public bool IsSuggestedMatch(Point grid1, Point grid2)
    {
        // True when either possible match from swapping these two cells equals the match currently
        // being suggested.
        bool bMatch = false;

        foreach (MatchData md in CheckMatchFromPoints(grid1, grid2))
        {
            if (md.IsSameMatch(m_pMatchToShow))
            {
                bMatch = true;
                break;
            }
        }

        return bMatch;
    }

    // swaps two gems
    public void SwapGems(Point grid1, Point grid2)
    {
        StartCoroutine(OnSwapGems(grid1, grid2));
    }

    // moves a gem from one grid to another
    // @param pGrid1 - original grid
    // @param pGrid2 - destination grid
    private IEnumerator OnSwapGems(Point pGrid1, Point pGrid2)
    {
        SwappingGems = true;

        if (SelectedGem != null)
            SelectedGem.IsHighlighted = false;

        PuzzleGem pGem1 = GetGem(pGrid1);
        PuzzleGem pGem2 = GetGem(pGrid2);

        // Both gems animate together, but the coroutine waits only for the second move. Both use
        // the same duration, so they finish together.
        pGem1.MoveToGridPosition(pGem2.GetGrid(), null, GEM_MOVE_DURATION);
        yield return pGem2.MoveToGridPosition(pGem1.GetGrid(), null, GEM_MOVE_DURATION);

        // The grid data is swapped before any match check. CheckMatch reads the board, so without
        // this step the swap could never produce a match.
        pGem1.SetGrid(pGrid2);
        pGem2.SetGrid(pGrid1);

        SetGem(pGem2, pGrid1);
        SetGem(pGem1, pGrid2);

        bool bTriggerMatchTraits = true;
        bool[] aTriggerColorMatchTraits = GetActivateMatchManaTraitArray();

        // The match-type flags are reset before each check, so the flags set by the first check
        // are cleared before the second one runs.
        ResetMatchArrays();
        MatchData oMatch1 = CheckMatch(pGrid1, false, pGrid2);
        ResetMatchArrays();
        MatchData oMatch2 = CheckMatch(pGrid2, false, pGrid1);

        // This must run before the valid-match test. It already marks the matched gems for
        // destruction and grants the rewards.
        DestroySwapGemMatches(oMatch1, oMatch2, pGrid1, pGrid2, ref bTriggerMatchTraits, ref aTriggerColorMatchTraits);

        bool bValidMatch = false;

        if (oMatch1 != null || oMatch2 != null)
        {
            PlaySound("Sounds/FX/Cascade1");
            m_nCascades = 1;
            m_bStartedMove = true;
            m_bDoneHeroicEffort = false;
            bValidMatch = true;
            if (IsTreasureMode == false)
            {
              bool cheatKeys = (CheatButtonsPuzzle.State == CheatButtonsPuzzle.CheatState.ManyKeys);
              bool cheatHeroics = (CheatButtonsPuzzle.State == CheatButtonsPuzzle.CheatState.ManyMaps);

              float chance = cheatKeys ? 1.0f : Economy.RandomKey_Chance;
              // Keys are given only on the player's turn and from level 10 up. The heroic-effort
              // cheat runs only when no key was given.
              if (chance >= UnityEngine.Random.value && IsPlayerTurn && UserData.Level >= 10)
              {
                CurrentPlayer.AddKey();
                ShowKey(GridToWorld(pGrid2));
              }
              else if (cheatHeroics)
              {
                ShowHeroicEffort(GridToWorld(pGrid2));
                m_bDoneHeroicEffort = true;
              }
            } else {
                bool bDropRune = false;
                bool cheatRunes = (CheatButtonsTreasure && CheatButtonsTreasure.State == CheatButtonsTreasure.CheatState.ManyTraitstones);
                bool cheatEvents = (CheatButtonsTreasure && CheatButtonsTreasure.State == CheatButtonsTreasure.CheatState.ManyEventPoints);
                // A rune drops on the last move of every Loot_RuneTurns-move cycle. With
                // Loot_RuneTurns 5, that is when m_nLootTurnTotal is 4, 9, 14 and so on.
                if (m_nLootTurnTotal % Economy.Loot_RuneTurns == Economy.Loot_RuneTurns - 1 || cheatRunes) {
                  bDropRune = true;
                  CurrentPlayer.AddRune();
                  ShowRune(GridToWorld(pGrid2));
                  m_nLootRunesGained++;
                }
                bool bDropEventPoint = false;
                for (int i = 0; i < lootMovesGainEventPoints.Count; i++) {
                    // Each interval in the list is tested on its own, so one move can show several
                    // event point effects. Each effect waits 0.75 seconds when a rune was also
                    // shown.
                    if (m_nLootTurnTotal % lootMovesGainEventPoints[i] == lootMovesGainEventPoints[i] - 1) {
                        ShowEventPointGainedEffectWithDelay(bDropRune ? 0.75f : 0, GridToWorld(pGrid2));
                        bDropEventPoint = true;
                    }
                }
                // The cheat adds an effect only when no scheduled event point fired, so at most
                // one extra shows.
                if (cheatEvents && !bDropEventPoint) {
                    ShowEventPointGainedEffectWithDelay(bDropRune ? 0.75f : 0, GridToWorld(pGrid2));
                }
            }
            CurrentPlayer.AddMatchMade();
        }

        // If the swap made no match, the gems are put back in both the grid data and the board,
        // and the selection highlight returns after a 0.3 second wait.
        if (bValidMatch == false)
        {
            pGem1.SetGrid(pGrid1);
            pGem2.SetGrid(pGrid2);
            pGem1.MoveToGridPosition(pGrid1, null, GEM_MOVE_DURATION);
            pGem2.MoveToGridPosition(pGrid2, null, GEM_MOVE_DURATION);

            SetGem(pGem1, pGrid1);
            SetGem(pGem2, pGrid2);

            yield return new WaitForSeconds(0.3f);

            if (SelectedGem != null)
                SelectedGem.IsHighlighted = true;
        }

        SwappingGems = false;

        yield break;
    }

    // returns a match at pGrid1
    // @param grid1 - grid position to check if a match would occur. 
    // @param otherGrid - the grid that we have just swapped
    public MatchData CheckMatch(Point grid1, bool cascade = false, Point otherGrid = null, bool forceDestroy = false)
    {
        // -1 marks that no other grid was given. The int overload never reads otherGridX or
        // otherGridY.
        return CheckMatch(grid1.X, grid1.Y, cascade, otherGrid != null ? otherGrid.X : -1, otherGrid != null ? otherGrid.Y : -1, forceDestroy);
    }
    public MatchData CheckMatch(int gridX, int gridY, bool cascade = false, int otherGridX = -1, int otherGridY = -1, bool forceDestroy = false)
    {
        GemColor nColor = GemColor.None;
        MatchData oMatch = null;
        int nMinMatchSize = 3;
        int nSize = 0;
        int nVSize = 0;
        MatchDirections nMatchDirection = MatchDirections.None;

        PuzzleGem pGem1 = GetGemYX(gridY, gridX);

        // && binds tighter than ||, so a null gem always returns null, and a marked gem returns
        // null unless forceDestroy is set.
        if (pGem1 == null || pGem1.MarkedForDestroy == true && forceDestroy == false)
            return null;

        if (pGem1.IsMoving == true && forceDestroy == false)
            return null; // i don't want the player to be able to make a match by moving gems against a gem currently falling

        if (pGem1.IsSwappable == false)
            return null;

        nColor = pGem1.GemColor;

        {
            // find col matches
            grids.Clear();
            // The window reaches only nMinMatchSize - 1 cells on each side of the gem. A run
            // longer than that can be counted short; for example, a gem at the end of a 5-run sees
            // only 3 of its cells.
            int minX = Mathf.Max(0, gridX - nMinMatchSize + 1);
            int maxX = Mathf.Min(GridWidth - 1, gridX + nMinMatchSize - 1);

            for (int i = minX; i <= maxX; i++)
            {
                PuzzleGem pGem2 = GetGemYX(gridY, i);

                if (pGem2 != null && pGem2.IsMoving == false && pGem2.IsSwappable && pGem2.MatchesColor(nColor))
                {
                    // A run only grows while cells match, and a gap resets it, so oMatch ends as
                    // the last run of 3 or more inside the window.
                    grids.Add(new Point(i, gridY));

                    // once the minimum match is reached, keep the match up to date as it grows
                    if (grids.Count >= nMinMatchSize)
                    {
                        MatchTypeHorizontal[(int)nColor] = true;

                        nMatchDirection = MatchDirections.Horizontal;
                        nSize = grids.Count;

                        oMatch = new MatchData();
                        oMatch.MatchDirection = MatchDirections.Horizontal;
                        oMatch.Size = nSize;
                        oMatch.Grids = new List<Point>(grids);
                        oMatch.GridLoc = new Point(gridX, gridY);
                        oMatch.MatchColor = nColor;
                    }
                }
                else
                {
                    // clear the grids if a space is blank
                    grids.Clear();
                }
            }
        }

        {
            // find row matches
            int minY = Mathf.Max(0, gridY - nMinMatchSize + 1);
            // The vertical bound is a fixed 7, unlike the horizontal bound, which uses GridWidth.
            // This assumes an 8-row board.
            int maxY = Mathf.Min(7, gridY + nMinMatchSize - 1);

            grids.Clear();
            for (int i = minY; i <= maxY; i++)
            {
                PuzzleGem pGem2 = GetGemYX(i, gridX);

                if (pGem2 != null && pGem2.IsMoving == false && pGem2.IsSwappable && pGem2.MatchesColor(nColor))
                {
                    grids.Add(new Point(gridX, i));

                    // once the minimum match is reached, keep the match up to date as it grows
                    if (grids.Count >= nMinMatchSize)
                    {
                        MatchTypeVertical[(int)nColor] = true;

                        nVSize = grids.Count;

                        if (nMatchDirection == MatchDirections.None)
                            nMatchDirection = MatchDirections.Vertical;
                        else if (nMatchDirection == MatchDirections.Horizontal)
                            nMatchDirection = MatchDirections.Both;

                        // A longer vertical run replaces the horizontal match, but its direction
                        // is kept as Both when a horizontal run also existed. Otherwise the
                        // vertical cells are merged into the horizontal ones without duplicates.
                        // In both cases Size stays the length of the longer run, not the merged
                        // count.
                        if (oMatch == null || nVSize > oMatch.Size)
                        {
                            oMatch = new MatchData();
                            oMatch.MatchDirection = nMatchDirection;
                            oMatch.Size = nVSize;
                            oMatch.Grids = new List<Point>(grids);
                            oMatch.GridLoc = new Point(gridX, gridY);
                            oMatch.MatchColor = nColor;
                        }
                        else if (oMatch != null)
                        {
                            oMatch.MatchDirection = MatchDirections.Both;

                            List<Point> newGrids = new List<Point>();
                            newGrids.AddRange(oMatch.Grids);

                            // check for new points to be added
                            for(int j = 0; j<grids.Count; j++)
                            {
                                bool bFound = false;
                                for(int k = 0; k<newGrids.Count && !bFound; k++)
                                {
                                    // This compares with ==, which for Point is either reference
                                    // or overloaded equality. The merge depends on that meaning
                                    // value equality.
                                    bFound = (newGrids[k] == grids[j]);
                                }
                                if (!bFound)
                                {
                                    newGrids.Add(grids[j]);
                                }
                            }

                            oMatch.Grids = newGrids;
                        }
                    }
                }
                else
                {
                    // clear the grids if a space is blank
                    grids.Clear();
                }
            }
        }
        return oMatch;
    }

    // since the match checking may include the original tile, but not the other tile (because we're about to switch these two), we need to replace this point with the original one;
    private MatchData ReplaceOriginalGrid(MatchData thisMatch, int originalGridX, int originalGridY, int swappedGridX, int swappedGridY)
    {
        for (int i = 0; i<thisMatch.Grids.Count; i++)
        {
            Point grid = thisMatch.Grids[i];
            if (grid.X == swappedGridX && grid.Y == swappedGridY)
            {
                thisMatch.Grids[i] = new Point(originalGridX, originalGridY);
                // The swapped cell is mapped back to the gem's current cell, so a suggested match
                // lists the cells the player will actually move. ToMatchGridLoc records where the
                // moving gem starts.
                thisMatch.ToMatchGridLoc = new Point(originalGridX, originalGridY);
            }
        }

        return thisMatch;
    }


    public List<MatchData> CheckPossibleMatch(int gridX, int gridY)
    {
        PuzzleGem pThis = GetGemYX(gridY, gridX);
        List<MatchData> matches = new List<MatchData>();

        // check the four directions
        for (int i = 0; i < MoveDirectionsArray.Length; i++)
        {
            // The loop casts the index to MoveDirections, so MoveDirectionsArray must list its
            // offsets in the order Up, Right, Down, Left.
            CheckMatchFromPosition(ref matches, ref pThis, ref gridX, ref gridY, (MoveDirections)i);
        }

        return matches;
    }

        private void CheckMatchFromPosition(ref List<MatchData> matches, ref PuzzleGem thisGem, ref int gridX, ref int gridY, MoveDirections moveDirection)
        {
            Point added = MoveDirectionsArray[(int)moveDirection];

            int newGridX = gridX + added.X;
            int newGridY = gridY + added.Y;


            // CheckGridExists guards the neighbour lookup, but GetGemYX may still return null for
            // an existing empty cell. pOtherGem is used without a null check.
            if (CheckGridExists(newGridY, newGridX))
            {
                PuzzleGem pOtherGem = GetGemYX(newGridY, newGridX);
                if (pOtherGem.IsSwappable && thisGem.IsSwappable)
                {

                    // set the gems to their new gird so the match checking works properly
                    {
                        // The two gems are swapped on the board temporarily so CheckMatch sees the
                        // position after the move. They must be swapped back on every path, or the
                        // board stays corrupted.
                        SetGemYX(pOtherGem, gridY, gridX);
                        SetGemYX(thisGem, newGridY, newGridX);
                    }

                    MatchData match = CheckMatch(newGridX, newGridY);

                    // if a match goes both directions, increment the size so it counds as 5 instead of 3
                    if (match != null && match.MatchDirection == MatchDirections.Both)
                    {
                        // A cross-shaped match is counted as Size plus 2, so a 3 plus 3 cross
                        // rates as a 5-match when suggestions are ranked.
                        match.Size += 2;
                    }

                    // this part is important, because the match checking may include the original tile, but not the other tile (because we're about to switch these two);
                    if (match != null)
                    {
                        match = ReplaceOriginalGrid(match, gridX, gridY, newGridX, newGridY);
                        match.MoveDirection = moveDirection;
                        matches.Add(match);
                    }

                    // set the gems back so we don't mess up the board
                    {
                        SetGemYX(pOtherGem, newGridY, newGridX);
                        SetGemYX(thisGem, gridY, gridX);
                    }
                }
            }

        }

        private MatchData[] CheckMatchFromPoints(Point point1, Point point2)
        {
            PuzzleGem pGem1 = GetGem(point1);
            PuzzleGem pGem2 = GetGem(point2);
            List<MatchData> matches = new List<MatchData>();

            // If either gem cannot be swapped, the board is left untouched and an empty array is
            // returned.
            if (pGem2.IsSwappable && pGem1.IsSwappable)
            {
                {
                    // put them in the other place so we can read the match properly
                    SetGemYX(pGem2, point1.Y, point1.X);
                    SetGemYX(pGem1, point2.Y, point2.X);
                }

                {
                    // check both sides of the match
                    MatchData match = CheckMatch(point2.X, point2.Y);

                    // if a match goes both directions, increment the size so it counds as 5 instead of 3
                    if (match != null && match.MatchDirection == MatchDirections.Both)
                    {
                        match.Size += 2;
                    }

                    // this part is important, because the match checking may include the original tile, but not the other tile (because we're about to switch these two);
                    if (match != null)
                    {
                        // Each check is mapped back to the cell its gem occupies before the swap.
                        match = ReplaceOriginalGrid(match, point1.X, point1.Y, point2.X, point2.Y);
                        matches.Add(match);
                    }

                    match = CheckMatch(point1.X, point1.Y);

                    // if a match goes both directions, increment the size so it counds as 5 instead of 3
                    if (match != null && match.MatchDirection == MatchDirections.Both)
                    {
                        match.Size += 2;
                    }

                    // this part is important, because the match checking may include the original tile, but not the other tile (because we're about to switch these two);
                    if (match != null)
                    {
                        match = ReplaceOriginalGrid(match, point2.X, point2.Y, point1.X, point1.Y);
                        matches.Add(match);
                    }
                }

                // set the gems back so we don't mess up the board
                SetGemYX(pGem2, point2.Y, point2.X);
                SetGemYX(pGem1, point1.Y, point1.X);
            }

            return matches.ToArray();
        }

    // traverses the board and adds gems to GemsInMatch array.  If GemExplodes is passed in, it is a doomskull, and we need to broaden our
    // search
    private void GetGemsFromMatch(Point grid, MatchDirections nDirection, PuzzleGem pOriginalGem, PuzzleGem pOtherGem, ref List<PuzzleGem> pGemsInMatch, ref List<PuzzleGem> pDoomskullExplosionGems)
    {
        GemColor nColor = pOriginalGem.GemColor;

        // search directions

        // the main two we need to search for explosions are vertical and horizontal

        // horizontal
        if (nDirection == MatchDirections.Horizontal || nDirection == MatchDirections.Both)
        {
            int nGridX = grid.X;

            // grid.X is never negative here, so the scan always starts at the original cell. That
            // cell is added first, even though the loop still checks its colour.
            if (nGridX >= 0)
                pOtherGem = GetGemYX(grid.Y, nGridX);

            // find matches to the left
            while (pOtherGem != null && pOtherGem.IsMoving == false && pOtherGem.MatchesColor(nColor))
            {
                if (pGemsInMatch.Contains(pOtherGem) == false)
                    pGemsInMatch.Add(pOtherGem);

                nGridX--;
                if (nGridX >= 0)
                    pOtherGem = GetGemYX(grid.Y, nGridX);
                else
                    pOtherGem = null;
            }

            nGridX = grid.X + 1;

            if (nGridX < GridWidth)
                pOtherGem = GetGemYX(grid.Y, nGridX);

            // find matches to the right
            while (pOtherGem != null && pOtherGem.IsMoving == false && pOtherGem.MatchesColor(nColor))
            {
                if (pGemsInMatch.Contains(pOtherGem) == false)
                    pGemsInMatch.Add(pOtherGem);

                nGridX++;
                if (nGridX < GridWidth)
                    pOtherGem = GetGemYX(grid.Y, nGridX);
                else
                    pOtherGem = null;
            }
        }

        //vertical
        if (nDirection == MatchDirections.Vertical || nDirection == MatchDirections.Both)
        {
            int nGridY = grid.Y;

            if (nGridY >= 0)
                pOtherGem = GetGemYX(nGridY, grid.X);

            while (pOtherGem && pOtherGem.IsMoving == false && pOtherGem.MatchesColor(nColor))
            {
                if (pGemsInMatch.Contains(pOtherGem) == false)
                    pGemsInMatch.Add(pOtherGem);

                nGridY--;
                if (nGridY >= 0)
                    pOtherGem = GetGemYX(nGridY, grid.X);
                else
                    pOtherGem = null;
            }

            nGridY = grid.Y + 1;

            // The vertical bound uses GridWidth, which assumes a square board.
            if (nGridY < GridWidth)
                pOtherGem = GetGemYX(nGridY, grid.X);

            while (pOtherGem && pOtherGem.IsMoving == false && pOtherGem.MatchesColor(nColor))
            {
                if (pGemsInMatch.Contains(pOtherGem) == false)
                    pGemsInMatch.Add(pOtherGem);

                nGridY++;
                if (nGridY < GridWidth)
                    pOtherGem = GetGemYX(nGridY, grid.X);
                else
                    pOtherGem = null;
            }
        }

        // collect doomskull explosions and flag the matched gems
        foreach (PuzzleGem gem in pGemsInMatch)
        {
            // Exploding gems collect their blast area into the explosion list. The matched gems
            // are passed in so that area can exclude them.
            if (GemColorFunctions.ExplodesOnMatch(gem.GemColor) == true)
                GetExplodingGemsRecursively(gem, ref pDoomskullExplosionGems, pGemsInMatch);

            // Every gem in the list is flagged here, including gems added by an earlier call that
            // shares the list.
            gem.Matched = true;
        }
    }

    public void DestroySwapGemMatches(MatchData match1, MatchData match2, Point pGrid1, Point pGrid2, ref bool triggerMatchTraits, ref bool[] triggerColorMatchTraits)
    {
        List<PuzzleGem>[] aGemsInMatch = new List<PuzzleGem>[2];
        List<PuzzleGem>[] aExplosionGems = new List<PuzzleGem>[2];
        PuzzleGem[] aOriginalGem = new PuzzleGem[2];
        PuzzleGem[] aOtherGem = new PuzzleGem[2];

        if (match1 != null)
        {
            aGemsInMatch[0] = new List<PuzzleGem>();
            aExplosionGems[0] = new List<PuzzleGem>();

            aOriginalGem[0] = GetGem(pGrid1);
            aOtherGem[0] = pGrid2 == null ? null : GetGem(pGrid2);

            GetGemsFromMatch(pGrid1, match1.MatchDirection, aOriginalGem[0], aOtherGem[0], ref aGemsInMatch[0], ref aExplosionGems[0]);
        }

        if (match2 != null)
        {
            aGemsInMatch[1] = new List<PuzzleGem>();
            aExplosionGems[1] = new List<PuzzleGem>();

            aOriginalGem[1] = GetGem(pGrid2);
            aOtherGem[1] = pGrid1 == null ? null : GetGem(pGrid1);

            GetGemsFromMatch(pGrid2, match2.MatchDirection, aOriginalGem[1], aOtherGem[1], ref aGemsInMatch[1], ref aExplosionGems[1]);
        }

        // manually remove gems from explosion arrays if they are already found by another gem.

        for (int i = 0; i < aGemsInMatch.Length; i++)
        {
            if (aGemsInMatch[i] != null)
            {
                if (aExplosionGems[i] != null && aExplosionGems[i].Count > 0)
                {
                    // A gem matched by the other swapped gem is dropped from this gem's
                    // explosions, so it is not counted twice as both match and explosion mana.
                    for (int j = 0; j < aGemsInMatch.Length; j++)
                    {
                        if (j == i || aGemsInMatch[j] == null)
                            continue;

                        for (int k = 0; k < aGemsInMatch[j].Count; k++)
                        {
                            if (aExplosionGems[i].Contains(aGemsInMatch[j][k]))
                            {
                                aExplosionGems[i].Remove(aGemsInMatch[j][k]);
                            }
                        }
                    }
                }

                DestroyMatch(aGemsInMatch[i], aOriginalGem[i], ref triggerMatchTraits, ref triggerColorMatchTraits, aExplosionGems[i], aOtherGem[i]);
            }
        }

    }

    // expands a match.  PrimaryGridX and PrimaryGridY are the original gem in the match
    // calls the overloaded function with updated params
    public void DestroyMatch(Point grid, MatchDirections nDirection, ref bool trigger4or5MatchTraits, ref bool[] triggerColorTraits, Point otherGrid = null, bool bCascade = false)
    {
        List<PuzzleGem> pGemsInMatch = new List<PuzzleGem>();
        List<PuzzleGem> pExplosions = new List<PuzzleGem>();
        PuzzleGem pOriginalGem = GetGem(grid);
        PuzzleGem pOtherGem = otherGrid == null ? null : GetGem(otherGrid);

        GetGemsFromMatch(grid, nDirection, pOriginalGem, pOtherGem, ref pGemsInMatch, ref pExplosions);

        DestroyMatch(pGemsInMatch, pOriginalGem, ref trigger4or5MatchTraits, ref triggerColorTraits, pExplosions, pOtherGem, bCascade);
    }

    // destroys a match of tiles and activates any activated traits
    public void DestroyMatch(List<PuzzleGem> pGemsInMatch, PuzzleGem pOriginalGem, ref bool trigger4or5MatchTraits, ref bool[] triggerColorTraits, List<PuzzleGem> pExplosionGems, PuzzleGem pOtherGem = null, bool bCascade = false)
    {
        m_nLastActiveTime = Time.time;
        m_bShowingSuggestedMatch = false;
        StopPulsingGems();

        bool bOriginalGem = false;

        // If the original gem is already marked for destruction, no mana, activators or traits are
        // granted, but the conversion and extra-turn logic still runs.
        if (pOriginalGem.MarkedForDestroy == false)
            bOriginalGem = true;

        PuzzlePlayer pCurrentPlayer = GetPlayer(m_nPlayerTurn);
        bool isPlayer = (m_nPlayerTurn == 0);
        // pOriginalGem is read before this null check, so a null original gem fails earlier.
        if (pOriginalGem != null && pOriginalGem.IsMoving == false)
        {
            GemColor nColor = pOriginalGem.GemColor;
            GemColor nOldColor;
            int nSize = pGemsInMatch.Count;

            foreach (PuzzleGem gem in pGemsInMatch)
            {
                gem.MarkForDestroy(0.0f, false);
            }

            foreach (PuzzleGem gem in pExplosionGems)
            {
                gem.MarkForDestroy(0.0f, false);
            }


            PuzzleGem convertGem = pOriginalGem;
            bool bDoExtraTurn = pCurrentPlayer.IsEligibleForExtraTurn(convertGem.GemColor);
            nOldColor = nColor;

            bool b3OfAKind = false;

            bool bDamageGem = GemColorFunctions.IsDamageGemType(nColor);

            bool bManaSurge = false;
            bool bExtraTurn = false;
            int nGemSizeForIndexing = 0;
            int nHightPriorityToConvert = 0;

            // Records the highest conversion priority in the match. An upgrade to treasure happens
            // only when this match size outranks it.
            for (int i = 0; i<pGemsInMatch.Count; i++)
            {
              pOtherGem = pGemsInMatch[i];
              if (pOtherGem.PriorityToConvert > nHightPriorityToConvert)
                  nHightPriorityToConvert = pOtherGem.PriorityToConvert;
            }

            if (nSize >= 5)
            {
                bManaSurge = true;
                nGemSizeForIndexing = 3;

                if (bCascade == true)
                {
                    // if this is a cascade, the gem replaced will be the 3rd gem in the match
                    convertGem = pGemsInMatch[2];
                }

                Vector3 grid = GridToWorld(convertGem.Grid);

                if (bDamageGem == true)
                {
                    m_pShowCriticalHitAt = grid;
                }
                else if (IsTreasureMode)
                {
                    m_pTreasureHuntExtraTurnAt = grid;
                }
                else
                {
                    m_pShowManaSurgeAt = grid;
                }

                if (bCascade == false)
                {
                    if (bDamageGem == true)
                    {
                        ShowCriticalHit(m_pShowCriticalHitAt, isPlayer);
                    }
                    else if (IsTreasureMode)
                    {
                        ShowTreasureHuntExtraTurn(m_pTreasureHuntExtraTurnAt);
                    }
                    else
                    {
                        ShowManaSurge(m_pShowManaSurgeAt, isPlayer);
                    }
                }
            }
            else if (nSize == 4)
            {
                // if this is a cascade, the gem replaced will be a random one in the 2nd or 3rd position.
                if (bCascade == true)
                {
                    if (UnityEngine.Random.value > 0.5)
                        convertGem = pGemsInMatch[2];
                    else
                        convertGem = pGemsInMatch[1];
                }


                Vector3 grid = GridToWorld(convertGem.Grid);

                if (bDoExtraTurn == true)
                {
                    m_pShowExtraTurnAt = grid;

                    if (bCascade == false)
                    {
                        ShowExtraTurn(m_pShowExtraTurnAt, isPlayer);
                    }
                }

                // Any 4-match counts as the extra-turn size here, but m_bExtraTurn is set further
                // down only if the player is eligible for that colour.
                bExtraTurn = true;
                nGemSizeForIndexing = 2;
            }
            else
            {
                // if this is a cascade, the gem replaced will be the 2nd gem in the match
                if (bCascade == true)
                {
                    convertGem = pGemsInMatch[1];
                }

                b3OfAKind = true;
                nGemSizeForIndexing = 1;
            }


            // Upgrades the treasure one tier by colour plus 1. This relies on the loot colours
            // being consecutive, below LootSafe, and starting at 10 for the sound index; for
            // example, a colour of 12 plays Loot2.
            if (IsTreasureMode && nGemSizeForIndexing > nHightPriorityToConvert && (int)nColor < (int)GemColor.LootSafe) {
                int currentLootLevel = (int)nColor - 10;
                convertGem.MakeAnotherType(nColor + 1, nGemSizeForIndexing);
                SoundManager.Inst.PlayByPath("Sounds/FX/Loot" + currentLootLevel);
            }

            if (bOriginalGem)
            {
                // Sized 18 and indexed by the colour value, so every GemColor used here must be
                // below 18.
                int[] nMana = new int[18];
                // check for mana doubles
                for (int i = 0; i < pGemsInMatch.Count; i++)
                {
                    PuzzleGem gem = pGemsInMatch[i];
                    nMana[(int)gem.GemColor] += gem.GetManaAmount();
                }

                int[] nExplosionMana = new int[18];
                for (int i = 0; i < pExplosionGems.Count; i++)
                {
                    PuzzleGem gem = pExplosionGems[i];
                    nExplosionMana[(int)gem.GemColor] += gem.GetManaAmount();
                }

                // loop through each color
                for (GemColor nColorLoop = GemColor.Blue; nColorLoop < GemColor.MagicMana; nColorLoop++)
                {
                    // double mana for mana types
                    if (nMana[(int)nColorLoop] != 0)
                    {
                        List<Vector3> pGems = new List<Vector3>();
                        for(int i = 0; i<pGemsInMatch.Count; i++)
                            pGems.Add(GetObjectPosition(pGemsInMatch[i].gameObject));

                        if (pGems.Count <= 0)
                            pGems.Add(GetObjectPosition(convertGem.gameObject));

                        SetManaOrigin(pGems, nColorLoop);

                        // check to see if we surged
                        int nRandom = CurrentPlayer.GetManaSurgeChance(nColorLoop);
                        bool surgeCheat = UserData.IsSecondTutorialBattle() && !UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.SecondBattleManaSurge) && nColorLoop == GemColor.Purple;
                        bool canManaSurge = (b3OfAKind || (GWGameState.Inst.Features.Surge_4_Of_A_Kind && bExtraTurn == true));

                        // A 5-match or the tutorial cheat always surges. A 3-match, or a 4-match
                        // when that feature is on, surges when the chance in percent beats a
                        // random 0 to 99, so a chance of 25 succeeds about 25% of the time. A
                        // surge doubles that colour's mana.
                        if ((canManaSurge && nRandom > (int)(UnityEngine.Random.value * 100.0f)) || (bManaSurge == true || surgeCheat))
                        {
                            nMana[(int)nColorLoop] = nMana[(int)nColorLoop] * 2;
                            m_pShowManaSurgeAt = GridToWorld(convertGem.Grid);
                            ShowManaSurge(m_pShowManaSurgeAt, false);

                            if (bManaSurge == true && IsTreasureMode == true)
                            {
                                ShowTreasureHuntExtraTurn(m_pTreasureHuntExtraTurnAt);
                            }

                            if (surgeCheat) {
                                HelperFunctions.DoActionAfterDelay(() => {
                                    m_nShowingTutorial = GWMenuSuperSystem.Inst.LaunchTutorialMenu(TutorialMenu.TutorialStep.SecondBattleManaSurge, 0, 0, new GameController.Buttons[] { GameController.Buttons.RStickDown, GameController.Buttons.RStickLeft, GameController.Buttons.RStickRight, GameController.Buttons.RStickUp }) ? 1 : 0;
                                }, 1.5f);
                            }
                        }
                    }
                }

                // explosion mana
                for (GemColor nColorLoop = GemColor.Blue; nColorLoop < GemColor.LASTMANA; nColorLoop++)
                {
                    // Explosion mana is scaled by ExploderReduction and rounded. For example, 0.5
                    // times 5 is 2.5, which RoundToInt rounds to 2 (banker's rounding). Damage
                    // colours are pooled into DamageMatch1 of the match mana.
                    int nInflatedExplosionMana = GetEconomyScaledExplosionMana(nExplosionMana[(int)nColorLoop]);
                    // floating damage (doomskulls) usese mana type :/
                    if (GemColorFunctions.IsManaGemType(nColorLoop))
                    {
                        nExplosionMana[(int)nColorLoop] = nInflatedExplosionMana;
                    }
                    else if (GemColorFunctions.IsDamageGemType(nColorLoop))
                    {
                        nMana[(int)GemColor.DamageMatch1] += nInflatedExplosionMana;
                    }
                }

                // go through the doomskull mana, and give the origins to mana gems
                for (int i = 0; i < pExplosionGems.Count; i++)
                {
                    PuzzleGem gem = pExplosionGems[i];
                    if (GemColorFunctions.IsManaGemType(gem.GemColor) == true)
                    {
                        AddToManaOrigin(gem);
                    }
                }

                // make mana
                if (m_bDisableMana == false || bDamageGem)
                {
                    if (IsBattle == true)
                    {
                        AdjustPlayerMana(m_nPlayerTurn, nMana, ref triggerColorTraits[(int)nOldColor], true, true);
                        AdjustPlayerMana(m_nPlayerTurn, nExplosionMana, true, false, null);
                    }
                }

                if (m_bDisableMana == true && nSize >= 3)
                {
                    PlaySound("Sounds/FX/ManaNone");
                }

                // trigger activators
                if (bExtraTurn == true)
                {
                    pCurrentPlayer.AddFourOfAKind();
                }
                if (bManaSurge == true)
                {
                    pCurrentPlayer.AddFiveOfAKind();
                }
                if (bCascade == true)
                {
                    pCurrentPlayer.AddCascade();
                }

                // trait activators
                if (bExtraTurn == true || bManaSurge == true)
                {
                    // The ref flag makes four-or-five traits fire at most once across all matches
                    // in one swap.
                    if (trigger4or5MatchTraits == true)
                    {
                        ActivateTraits("four_or_five_of_a_kind", pCurrentPlayer, new TraitParams() { pGems = pGemsInMatch });
                        trigger4or5MatchTraits = false;
                    }
                }
            }

            // The extra turn is decided by the colour before any conversion.
            if (nSize >= 4 && pCurrentPlayer.IsEligibleForExtraTurn(nOldColor, -1, true) == true)
            {
                m_bExtraTurn = true;
            }

            if (nSize >= 5)
            {
                m_b5ofAKindGained = true;
            }
        }
    }

    private int GetEconomyScaledExplosionMana(int manaCollected) {
      return Mathf.RoundToInt(Economy.ExploderReduction * manaCollected);
    }

    public void DestroyGemAt(int gridX, int gridY)
    {
        DestroyGem(GetGemYX(gridY, gridX));
    }

    public void DestroyGem(PuzzleGem gem)
    {
        // don't destroy the loot safe
        if (gem != null && !(gem.GemColor == GemColor.LootSafe && m_bGameOver == false))
        {
            // if the gem should convert, make it so
            if (gem.ReplaceWithType != GemColor.None)
            {
                // The replacement is placed into the board array right away, so DestroyGemCallback
                // will not clear the cell later, because the gem stored there is no longer the
                // destroyed one.
                PuzzleGem pOther = CreateGem();
                pOther.SetupPuzzleGem(gem.ReplaceWithType, true);
                pOther.SetGrid(gem.Grid);
                pOther.UpdatePosition(true);
                SetGem(pOther, gem.Grid);
            }

            gem.DoDestroyAnimation(0.4f);
            ShowGemExplosion(gem);
            PlayGemDestroySoundEffect(gem.GemColor);
        }
    }

    private void PlayGemDestroySoundEffect(GemColor color)
    {
        if (GemColorFunctions.ExplodesOnMatch(color))
        {
            PlaySound("Sounds/FX/Explosion");
        }
    }

    public void DestroyGemCallback(PuzzleGem gem)
    {
        // Clears the cell only if it still holds this gem, so a gem that has already taken the
        // cell is not removed.
        if (GetGem(gem.Grid) == gem)
        {
            SetGem(null, gem.Grid);
        }

        if (SelectedGem == gem)
        {
            SelectedGem = null;
        }
    }

    // converts a gem to a particular type after nDelay seconds
    private Coroutine ConvertGemAt(int gridX, int gridY, List<GemColor> nType, float fDelay)
    {

        List<GemColor> gemTypes = new List<GemColor>(nType);
        GemColor gemType = HelperFunctions.GetRandomValue(gemTypes);
        PuzzleGem current = GetGemYX(gridY, gridX);

        // if we're randomly creating our gem types for a random skull (tutorial) we need to avoid making 5 in a rows randomly
        if (current != null)
        {
            // The chosen colour is removed and then redrawn while it equals the current colour. If
            // every option equals the current colour, the last pick is kept.
            gemTypes.Remove(gemType);

            while (gemTypes.Count > 0 && gemType == current.GemColor)
            {
                gemType = HelperFunctions.GetRandomValue(gemTypes);
                gemTypes.Remove(gemType);
            }

        }


        return StartCoroutine(ConvertGemAt(gridX, gridY, gemType, fDelay));
    }

    private IEnumerator ConvertGemAt(int gridX, int gridY, GemColor nType, float fDelay)
    {
        if (fDelay > 0.0f)
        {
            yield return new WaitForSeconds(fDelay);
        }

        // A conversion that was scheduled does nothing once the game has ended.
        if (m_bGameOver == false)
        {
            PuzzleGem pGem = GetGemYX(gridY, gridX);

            if (pGem != null)
            {
                pGem.ConvertGem(nType);
            }
        }

        yield break;
    }


    // returns true if any of the gems are moving
    public bool AreGemsMoving()
    {
        PuzzleGem tempGem;

        // Scans a fixed 8 by 8 board and also records the result in GemStateCheckData.
        for (int i = 0; i < GRID_SIZE; i++)
        {
            for (int j = 0; j < GRID_SIZE; j++)
            {
                tempGem = GetGemYX(i, j);

                if (tempGem != null && tempGem.IsMoving == true)
                {
                    GemStateCheckData.AreGemsMoving = true;
                    return true;
                }
            }
        }

        GemStateCheckData.AreGemsMoving = false;
        return false;
    }

    // returns true if any of the gems are marked for destruction
    public bool AreGemsWaitingForDestroy()
    {
        PuzzleGem tempGem;

        for (int i = 0; i < GRID_SIZE; i++)
        {
            for (int j = 0; j < GRID_SIZE; j++)
            {
                tempGem = GetGemYX(i, j);

                if (tempGem != null && tempGem.MarkedForDestroy == true)
                {
                    GemStateCheckData.WaitingForDestroy = true;
                    return true;
                }
            }
        }

        GemStateCheckData.WaitingForDestroy = false;
        return false;
    }

    // returns true if any of the gems need to be converted
    public bool AreGemsWaitingForConversion()
    {
        PuzzleGem tempGem;

        for (int i = 0; i < GRID_SIZE; i++)
        {
            for (int j = 0; j < GRID_SIZE; j++)
            {
                tempGem = GetGemYX(i, j);

                if (tempGem != null && tempGem.NewType != GemColor.None)
                {
                    GemStateCheckData.WaitingForConversion = true;
                    return true;
                }
            }
        }

        GemStateCheckData.WaitingForConversion = false;
        return false;
    }

    public void DropFinished(PuzzleGem gem)
    {
        // if we've moved off, set our selected gem to the new grid
        if (gem == SelectedGem)
        {
            // The same gem is set again so the selection follows the gem's new grid after it
            // falls.
            SetSelectedGem(gem);
        }
    }

    public void DropGems()
    {
        PuzzleGem currentGem;
        int gemFellTo;

        // go through rows
        for (int gridY = 0; gridY < GridHeight; gridY++)
        {
            // go through columns
            for (int gridX = 0; gridX < GridWidth; gridX++)
            {
                currentGem = GetGemYX(gridY, gridX);
                if (currentGem != null)
                {
                    // Set falling variables
                    gemFellTo = gridY;
                    // Looks at every cell below, not just the next one, and keeps the lowest empty
                    // cell that exists. Rows are processed from the bottom up, so the cells below
                    // are already settled when this gem is checked.
                    for (int j = gridY - 1; j >= 0; j--)
                    {
                        // move down until we hit something
                        if (CheckGridExists(j, gridX) && GetGemYX(j, gridX) == null)
                        {
                            gemFellTo = j;
                        }
                    }

                    // Move gem if it needs to fall
                    if (gridY != gemFellTo)
                    {

                        // The gem's own grid and the board array are both updated here.
                        // DestroyGemCallback compares the two, so they must agree.
                        currentGem.SetGrid(new Point(gridX, gemFellTo));

                        currentGem.DropToGridPos(new Point(gridX, gemFellTo), gridY - gemFellTo, true, 0);

                        // move it to its new position in the grid array
                        SetGemYX(currentGem, gemFellTo, gridX);
                        // Clears the old cell only after the move. Since gemFellTo is below gridY,
                        // the two cells are never the same one.
                        SetGemYX(null, gridY, gridX);
                    }
                }
            }


        }

        // new gems!
        // go through the columns to create necessary gems
        for (int gridX = 0; gridX < GridWidth; gridX++)
        {
            // find out how many to create
            int blankSpace = GRID_SIZE;
            PuzzleGem tempGem = null;
            // Scans down from the top row and stops at the first occupied cell. blankSpace ends as
            // the lowest existing empty cell above that gem, and it stays 8 when the top cell is
            // filled, so no gems are created.
            for (int j = 7; j >= 0 && tempGem == null; j--)
            {
                tempGem = GetGemYX(j, gridX);
                if (CheckGridExists(j, gridX) && tempGem == null)
                {
                    blankSpace = j;
                }
            }

            // create them off screen, then drop them to the right spot
            for (int j = blankSpace; j < GRID_SIZE; j++)
            {
                if (CheckGridExists(j, gridX))
                {
                    // create them at a grid that is off the board...
                    GemColor nType = GetNewRandomGemType(gridX, j);
                    // Spawn row is 8 plus the gem's rank in the refill plus a buffer of 2, so with
                    // blankSpace 5 the gems for rows 5, 6 and 7 start at rows 10, 11 and 12 and
                    // each drops 5 rows. Every new gem falls the same distance and their order in
                    // the column is kept.
                    int nStartGridY = GRID_SIZE + j - blankSpace + 2;   // GRID_SIZE is how many gems are on the board, 2 is the buffer

                    tempGem = CreateGem();
                    tempGem.SetupPuzzleGem(nType, false);
                    tempGem.SetGrid(new Point(gridX, nStartGridY));

                    // update position, then slide it onto the grid nice and smoothly...					
                    tempGem.UpdatePosition(false);
                    SetGemYX(tempGem, j, gridX);

                    int nRows = nStartGridY - j;
                    // Staggers the drops by 0.05 seconds per gem above the lowest blank. With
                    // blankSpace 5, row 7 starts 0.1 seconds after row 5.
                    float fDelay = ((j - blankSpace) * 0.05f);

                    tempGem.SetGrid(new Point(gridX, j));

                    tempGem.DropToGridPos(new Point(gridX, j), nRows, true, fDelay);
                }
            }
        }
    }
}
