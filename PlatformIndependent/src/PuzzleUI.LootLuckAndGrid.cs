/*
 * Gives the puzzle screen its board queries, targeted block destruction, gem and troop
 * highlighting, the end of a treasure round, a timed countdown and the luck tracking used to rate
 * moves. The board lives in Gems, indexed [y][x], and most scans read it through GetGem, which
 * returns null off the board, so neighbour and window probes need no bounds checks. A treasure
 * round ends through EndLoot, whose coroutine submits the final board and stats through the loot
 * loader and sends a completion event; ShowLootRewards then sorts, scores and destroys the loot
 * gems before opening the results menu. m_bGameOver stops that sequence from running twice and
 * also ends the SaltyBetUpdate countdown. m_nEffectsPlayingTimer is raised by EffectsPlaying and
 * CausePuzzleStorm, and m_luckTracker is written here by RegisterLuck and RemoveLuck and read by
 * AllowLuck.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class PuzzleUI : GWMenu
{
    /// <summary>
    /// For every occupied cell, builds the nAmount by nAmount window whose top-left corner is that
    /// cell, then clears one window. Each window's key is its gem count plus a random value from 0
    /// to 1, and the ascending sort puts the lowest key first, so the window with the fewest gems
    /// wins and the random part only orders windows with equal counts. With nAmount 3, a full
    /// interior window scores 9 to 10, while a window starting on the last row and column covers
    /// one cell and scores 1 to 2. The board must hold at least one gem, because the first sorted
    /// entry is read directly.
    /// </summary>
    public void DestroyBlock(int nAmount = 3, bool bGiveEffect = true, PuzzleTroop pDestroyer = null)
    {
        List<PuzzleSpell.TargetData> listGems = new List<PuzzleSpell.TargetData>();
        List<PuzzleSpell.TargetData> listGrids = new List<PuzzleSpell.TargetData>();

        for (int nY = 0; nY < GRID_SIZE; nY++)
        {
            for (int nX = 0; nX < GRID_SIZE; nX++)
            {
                if (GetGemYX(nY, nX) != null)
                {
                    int nGemCount = 0;
                    // Each window gets a fresh list, so each TargetData keeps its own cells. Cells
                    // past the board edge read as null from GetGemYX and are left out of both the
                    // list and the count.
                    listGrids = new List<PuzzleSpell.TargetData>();
                    for (int nNewY = nY; nNewY < nY + nAmount; nNewY++)
                    {
                        for (int nNewX = nX; nNewX < nX + nAmount; nNewX++)
                        {
                            if (GetGemYX(nNewY, nNewX) != null)
                            {
                                listGrids.Add(new PuzzleSpell.TargetData() { nGridX = nNewX, nGridY = nNewY });
                                nGemCount++;
                            }
                        }
                    }

                    // Insert target with appropriate randomness added to it.
                    listGems.Add(new PuzzleSpell.TargetData() { pGridsToDestroy = listGrids, fRandom = nGemCount + UnityEngine.Random.value });
                }
            }
        }

        listGems.Sort((PuzzleSpell.TargetData a, PuzzleSpell.TargetData b) =>
        {
            return a.fRandom.CompareTo(b.fRandom);
        });
        listGrids = listGems[0].pGridsToDestroy;

        // Mana tally indexed by the numeric GemColor value, with nine slots. Each destroyed gem
        // adds its GetManaAmount(false) to the slot for its colour.
        int[] nAmountOfGemColorGrabbedArray = new int[9];
        for (int i = 0; i < listGrids.Count; i++)
        {
            // GetGemYX takes its parameters in y, x order, while DestroyGemAt below gets them in
            // x, y order.
            PuzzleGem pGem = GetGemYX(listGrids[i].nGridY, listGrids[i].nGridX);
            // Gems are only tallied and destroyed when bGiveEffect is set. With it false the board
            // is left as it is, but the destroyer's stat below still counts the window's cells and
            // AdjustPlayerMana still runs with an all-zero tally.
            if (pGem != null && bGiveEffect)
            {
                nAmountOfGemColorGrabbedArray[(int)pGem.GemColor] += pGem.GetManaAmount(false);

                // If this was a skull, add to damage. Otherwise add to mana.
                if (pGem.GemColor == GemColor.Skull)
                {
                    // Skulls set a damage origin at the gem's world position, and every other
                    // colour registers as a mana origin.
                    SetDamageOrigin(GridToWorld(pGem.Grid));
                }
                else
                {
                    AddToManaOrigin(pGem);
                }

                DestroyGemAt(listGrids[i].nGridX, listGrids[i].nGridY);
            }
        }

        if (pDestroyer != null)
        {
            // listGrids.Count is the number of gems found in the chosen window when that window
            // was built.
            pDestroyer.TroopStats.AddToStat(PuzzleTroop.TroopStatType.GemsDestroyed, listGrids.Count);
        }

        // The whole tally is sent at once, for the player whose turn index is m_nPlayerTurn, after
        // every gem in the window has been handled.
        AdjustPlayerMana(m_nPlayerTurn, nAmountOfGemColorGrabbedArray, true, false, pDestroyer);
    }

    public bool HasMatchOfType(GemColor nType)
    {
        // Returns true at the first gem of exactly nType in any cell of any possible match.
        // Subtypes are not considered, and empty cells are skipped.
        List<MatchData> pMatches = GetPossibleMatches(false);
        foreach (MatchData pMatch in pMatches)
        {
            foreach (Point grid in pMatch.Grids)
            {
                PuzzleGem gem = GetGem(grid);
                if (gem != null)
                {
                    if (gem.GemColor == nType)
                        return true;
                }
            }
        }

        return false;
    }

    public bool HasMatchOfSize(int size, bool checkGreaterThan = true)
    {
        // With checkGreaterThan set, any match of at least size counts; with it cleared, only an
        // exact size does. For example, size 4 accepts a five-gem match only when checkGreaterThan
        // is true.
        List<MatchData> pMatches = GetPossibleMatches(false);
        foreach (MatchData pMatch in pMatches)
        {
            if (pMatch.Size == size || (pMatch.Size > size && checkGreaterThan))
                return true;
        }

        return false;
    }

    public void EffectsPlaying(float delay)
    {
        // Only ever raises the timer. With 0.5 left, a call with 0.3 leaves 0.5, and a call with
        // 1.2 sets 1.2.
        m_nEffectsPlayingTimer = Mathf.Max(m_nEffectsPlayingTimer, delay);
    }

    public bool AreEffectsPlaying()
    {
        // Copies the answer into GemStateCheckData before returning it, so that record holds the
        // result of the last query.
        GemStateCheckData.AreEffectsPlaying = (m_nEffectsPlayingTimer > 0.0f);
        return m_nEffectsPlayingTimer > 0.0f;
    }

    public List<PuzzleSpell.TargetData> GetGridsOfType(GemColor nType = GemColor.None, bool bIncludeSubtypes = true)
    {
        // Scans the board row by row and returns one target per occupied cell whose gem is nType
        // or, when bIncludeSubtypes is set, a subtype of it. GemColor.None selects every gem. Each
        // target gets a fresh random value in fRandom.
        List<PuzzleSpell.TargetData> listTargets = new List<PuzzleSpell.TargetData>();

        for (int y = 0; y < GRID_SIZE; y++)
        {
            for (int x = 0; x < GRID_SIZE; x++)
            {
                PuzzleGem pGem = GetGemYX(y, x);
                // The delegate captures this cell's pGem and is only called after the null check
                // below, so it never reads an empty cell.
                Func<GemColor, bool> MatchesColor = delegate (GemColor compareColor)
                {
                    if (pGem.GemColor == compareColor || (bIncludeSubtypes && GemColorFunctions.IsSubtypeGemOf(pGem.GemColor, compareColor)))
                        return true;

                    return false;
                };

                if (pGem != null)
                {
                    if (MatchesColor(nType) || nType == GemColor.None)
                    {
                        listTargets.Add(new PuzzleSpell.TargetData() { nGridX = x, nGridY = y, fRandom = UnityEngine.Random.value });
                    }
                }
            }
        }

        return listTargets;
    }

    public List<PuzzleSpell.TargetData> GetGridsOfNotType(List<GemColor> nTypes, bool bIncludeSubtypes = true)
    {
        // Inverse selection: keeps occupied cells whose gem matches none of nTypes, counting
        // subtypes as matches when bIncludeSubtypes is set. An empty nTypes list returns every
        // gem, in row order, each with a fresh random fRandom.
        List<PuzzleSpell.TargetData> listTargets = new List<PuzzleSpell.TargetData>();

        for (int y = 0; y < GRID_SIZE; y++)
        {
            for (int x = 0; x < GRID_SIZE; x++)
            {
                PuzzleGem pGem = GetGemYX(y, x);
                Predicate<GemColor> MatchesColor = delegate (GemColor compareColor)
                {
                    if (pGem.GemColor == compareColor || (bIncludeSubtypes && GemColorFunctions.IsSubtypeGemOf(pGem.GemColor, compareColor)))
                        return true;

                    return false;
                };

                if (pGem != null && !nTypes.Exists(MatchesColor))
                {
                    listTargets.Add(new PuzzleSpell.TargetData() { nGridX = x, nGridY = y, fRandom = UnityEngine.Random.value });
                }
            }
        }

        return listTargets;
    }

    public GemColor GetGemType(int gridX, int gridY)
    {
        // The cell must hold a gem. An empty or off-board cell makes GetGemYX return null, which
        // is then dereferenced.
        return GetGemYX(gridY, gridX).GemColor;
    }

    public void SetSpellCasting(bool casting)
    {
        m_bSpellCasting = casting;
    }

    public bool IsSpellCasting()
    {
        // Like AreEffectsPlaying, copies the flag into GemStateCheckData on each query.
        GemStateCheckData.IsSpellCasting = m_bSpellCasting;
        return m_bSpellCasting;
    }

    public void HighlightGrids(List<PuzzleSpell.TargetData> pGridsToHighlight)
    {
        // Stores the selectable list and raises both blockers, then lifts each listed gem above
        // them. The icon, pulse overlay and highlight take three consecutive depths from
        // UIDepthForSelection, so they keep their stacking order. Listed cells without a gem are
        // skipped.
        SelectableGems = pGridsToHighlight;
        PlayAreaBlocker.SetActive(true);
        TroopAreaBlocker.SetActive(true);
        foreach (PuzzleSpell.TargetData targetData in pGridsToHighlight)
        {
            PuzzleGem gem = GetGemYX(targetData.nGridY, targetData.nGridX);
            if (gem != null)
            {
                gem.Icon.depth = UIDepthForSelection;
                gem.PulseIconOverlay.depth = UIDepthForSelection + 1;
                gem.Highlight.depth = UIDepthForSelection + 2;
            }
        }
    }

    public void UnhighlightGrids()
    {
        // Resets every gem on the board to the normal depths, not only the ones passed to
        // HighlightGrids. SelectableGems keeps its old value.
        PlayAreaBlocker.SetActive(false);
        TroopAreaBlocker.SetActive(false);

        for (int y = 0; y < GRID_SIZE; y++)
        {
            for (int x = 0; x < GRID_SIZE; x++)
            {
                PuzzleGem gem = GetGemYX(y, x);
                if (gem != null)
                {
                    gem.Icon.depth = UIDepthNormal;
                    gem.PulseIconOverlay.depth = UIDepthNormal + 1;
                    gem.Highlight.depth = UIDepthGemNormal;
                }
            }
        }
    }

    public void HighlightTroops(PuzzlePlayer player, bool forSelection, bool ignoreStealth = false)
    {
        // The blockers follow forSelection, so a call with false also hides them.
        PlayAreaBlocker.SetActive(forSelection);
        TroopAreaBlocker.SetActive(forSelection);

        // Troops at zero or less health are skipped and keep their depth and spell-ready effect
        // unchanged.
        foreach (PuzzleTroop troop in player.Troops)
        {
            if (troop.GetHealth() <= 0)
                continue;

            // During selection, stealth is cleared before the select_spell_target traits run. A
            // troop that still reports stealth after that shows the stealth effect, unless
            // ignoreStealth is set.
            if (forSelection)
            {
                // show stealth off
                troop.MakeTraitStealth(false);

                ActivateTraits("select_spell_target", troop, null);

                // see if stealthy/hidden
                if (troop.IsTraitStealth() && !ignoreStealth)
                {
                    troop.ShowStealthEffect(0f);
                }
            }

            // The troop at CannotSelectTroopOfIndex keeps its depth and effect unchanged. Other
            // troops rise to selection depth only while selecting and when not stealthy or stealth
            // is ignored. They show the spell-ready effect only outside selection and when their
            // spell is ready.
            if (troop.GetTroopIndex() != player.CannotSelectTroopOfIndex)
            {
                // check if must keep character hidden
                troop.SetUIDepth((forSelection && (!troop.IsTraitStealth() || ignoreStealth)) ? UIDepthForSelection : UIDepthNormal);
                troop.GetTroopCard().SpellReadyEffect.gameObject.SetActive(!forSelection && troop.SpellReady);
            }
        }
    }

    // Called after win or loss treasure round.
    private void EndLoot()
    {
        // Runs the end sequence as a coroutine on this component, so it can wait across later
        // frames.
        StartCoroutine(OnEndLoot());
    }

    private IEnumerator OnEndLoot()
    {
        // Logic in this function must only be run once.
        if (m_bGameOver)
        {
            yield break;
        }
        // The flag is set before the first yield, so a second EndLoot started while this one waits
        // on the loader returns at once. The same flag also ends the SaltyBetUpdate loop.
        m_bGameOver = true;
        IsShowingLootReward = true;

        // All fields are filled before Load runs. The reward fields read after the wait come from
        // this same loader instance, which ShowLootRewards fetches again for LootPerGem.
        GWSubmitLootLoader lootLoader = GWLoaderMgr.Inst.GetLoader(typeof(GWSubmitLootLoader)) as GWSubmitLootLoader;
        lootLoader.FinalGems = GetGemTypes();
        lootLoader.RunesGained = HumanPlayer.Runes;
        lootLoader.Moves = m_nLootTurnTotal;
        lootLoader.BattleToken = BattleToken;
        lootLoader.Stats = GetEncodedLootStats();
        // The CRC is computed over the encoded stats, so Stats must be assigned before this line.
        lootLoader.StatsCRC = StatsData.GetStatsCRC(UserData, lootLoader.Stats);

        // Nothing below runs until the load behind the loading screen has finished.
        yield return DoWithLoadingScreen(lootLoader.Load());

        SendTreasureGameEndEvent(lootLoader.LootRewardData, lootLoader.UnlockData, lootLoader.SimpleRewards);

        yield return StartCoroutine(ShowLootRewards());
    }

    /// <summary>
    /// Builds a missionCompleted event for a treasure round. Troop, opponent, weapon and
    /// class-of-opponent fields are fixed to none, and the reward entry is a nested dictionary
    /// holding the reward name and the product list.
    /// </summary>
    private void SendTreasureGameEndEvent(TreasureGameRewards lootRewards, UnlockData[] rewardItems, SimpleReward[] simpleRewards)
    {
        Port.GenericObject theEvent = new Port.GenericObject();

        KingdomData kingdom = UserData.GetKingdomData(KingdomIdentifier.Treasure);

        string missionID = "Treasure";

        // Put extra data into a Dictionary.
        Port.GenericObject products = new Port.GenericObject();

        // When any simple rewards exist, products are built from them and the unlock data is
        // passed alongside for comparison. Otherwise the products come from the unlock data alone.
        if (simpleRewards != null && simpleRewards.Length > 0)
        {
            Port.GoWUtilities.GetAllProductsFromSimpleReward(simpleRewards, products);
            Port.GoWUtilities.DebugCompareProductsSimpleRewardUnlockData(products, rewardItems);
        }
        else
        {
            // fallback
            Port.GoWUtilities.GetProductsFromUnlocks(rewardItems, products);
        }

        Dictionary<string, object> rewardData = new Dictionary<string, object>();
        rewardData.Add("rewardName", "REWARD_MISSION_" + missionID);
        rewardData.Add("rewardProducts", products);

        // Add parameters to the event.

        theEvent.Set("missionType", "TREASURE");
        theEvent.Set("missionID", missionID);
        theEvent.Set("missionName", "Treasure Hunt");
        theEvent.Set("kingdomName", kingdom.ReferenceName);
        theEvent.Set("opponentID", "none");
        theEvent.Set("troop1Name", "none");
        theEvent.Set("troop2Name", "none");
        theEvent.Set("troop3Name", "none");
        theEvent.Set("troop4Name", "none");
        theEvent.Set("opponentTroop1Name", "none");
        theEvent.Set("opponentTroop2Name", "none");
        theEvent.Set("opponentTroop3Name", "none");
        theEvent.Set("opponentTroop4Name", "none");
        theEvent.Set("opponentWeapon", "none");
        theEvent.Set("opponentClass", "none");
        theEvent.Set("isTutorial", false);
        theEvent.Set("className", UserData.HasClass() ? UserData.RecentClass : "none");
        theEvent.Set("totalMatches", HumanPlayer.GetTotalMatchesMade());
        // Four-of-a-kind and five-of-a-kind totals are reported together as one count.
        theEvent.Set("totalMatchFour", (HumanPlayer.GetTotalFourOfAKinds() + HumanPlayer.GetTotalFiveOfAKinds()));
        theEvent.Set("totalCascadeMatches", HumanPlayer.GetTotalCascades());
        theEvent.Set("guildName", (string.IsNullOrEmpty(UserData.GuildName)) ? "none" : UserData.GuildName);
        theEvent.Set("reward", rewardData);

        // Send the event.
        Port.GoWUtilities.SendEvent("missionCompleted", theEvent, false, true, false);
    }

    private IEnumerator ShowLootRewards()
    {
        // Resets to normal speed. Every wait below is scaled by this multiplier.
        LootRewardSpeedMult = 1.0f;

        GWSubmitLootLoader lootLoader = GWLoaderMgr.Inst.GetLoader(typeof(GWSubmitLootLoader)) as GWSubmitLootLoader;

        // Loot is grouped by colour in enum order from LootBronze to LootSafe and shuffled within
        // each group. A null LootPerGem gives an empty list, which skips the loop and the closing
        // pause.
        List<PuzzleGem> lootData = GetSortedLoot(lootLoader.LootPerGem);

        int safeCount = 0;

        // The selected gem loses its selection and highlight before the board is emptied.
        if (SelectedGem != null)
        {
            SelectedGem.IsSelected = false;
            SelectedGem.IsHighlighted = false;
        }

        // Because nPrevColor starts at LootBronze, a bronze first group gets no group pause, while
        // any other first colour waits once before its first gem. For example, silver, silver,
        // gold plays as pause, silver, silver, pause, gold, with the collect sound on the first
        // silver and on the gold.
        GemColor nPrevColor = GemColor.LootBronze;
        int nScore = 0;
        for (int i = 0; i < lootData.Count; i++)
        {
            AddTreasureScorePerGem(lootData[i], ref nScore);
            if (lootData[i].GemColor == GemColor.LootSafe)
                safeCount++;

            bool playCollectSound = (i == 0);

            if (lootData[i].GemColor != nPrevColor)
            {
                yield return new WaitForSeconds(LootEndTimeBetweenEachGemGroup * LootRewardSpeedMult);
                nPrevColor = lootData[i].GemColor;
                playCollectSound = true;
            }

            if (playCollectSound)
                SoundManager.Inst.PlayByPath("Sounds/FX/CollectGold");

            // Spawns the collect effect at the gem's position, using the end-of-game variant of
            // its explosion prefab, before the gem is destroyed.
            GameObject lootObject = CreateGameObject(TreasureLootEffectPrefab.gameObject, transform);
            TreasureLootEffect lootEffect = lootObject.GetComponent<TreasureLootEffect>();
            lootEffect.transform.localPosition = GetObjectPosition(lootData[i].gameObject);
            lootEffect.Init(lootData[i], GetGemExplosionPrefab(lootData[i].GemColor, true));

            // Collapse the loot dead.
            DestroyGem(lootData[i]);

            yield return new WaitForSeconds(LootEndTimeBetweenEachReward * LootRewardSpeedMult);
        }

        // Reports how many safe gems were looted this round.
        PlatformIndependent.AchievementManager.UpdateAchievementStatic(GWAchievements.AchievementID.TreasureFindSafe, safeCount);

        // The extra two-second pause only happens when something was looted.
        if (lootData.Count > 0)
        {
            yield return new WaitForSeconds(2.0f * LootRewardSpeedMult);
        }

        // The final score is the sum of the per-gem scores plus 50 per move. For example, two gems
        // with ColorIndex 2 and 8 moves give 9 + 9 + 400 = 418.
        AddTreasureScoreForMoves(m_nLootTurnTotal, ref nScore);

        // Returns the menu stack to this menu and waits for the transition to end. It then opens
        // the results menu with the move total and score, and waits for its intro before fading
        // the play area.
        GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopToMenu(typeof(PuzzleUI));
        while (GWMenuSuperSystem.Inst.PrimaryMenuSystem.Transitioning)
            yield return null;

        OnRoundResultsOpened();
        GWMenuSuperSystem.Inst.LaunchResultsMenu(false, m_nLootTurnTotal, nScore, null);
        while (RoundResultsMenu.IntroAnimationRunning)
            yield return null;

        FadeOutPlayArea();
    }

    /// <summary>
    /// Only the six mana colours have a fill effect. Any other colour, including skulls, gives
    /// null.
    /// </summary>
    public ParticleEffect GetManaFillParticlePrefab(GemColor GemColor)
    {
        switch (GemColor)
        {
            case GemColor.Blue:
                return ManaFillBluePrefab;

            case GemColor.Green:
                return ManaFillGreenPrefab;

            case GemColor.Red:
                return ManaFillRedPrefab;

            case GemColor.Yellow:
                return ManaFillYellowPrefab;

            case GemColor.Purple:
                return ManaFillPurplePrefab;

            case GemColor.Brown:
                return ManaFillBrownPrefab;
        }

        return null;
    }

    /// <summary>
    /// isEndOfGame only matters for loot colours, where it picks the end-of-round variant. Match
    /// colours and skull types ignore it, and unlisted colours give null.
    /// </summary>
    public ParticleEffect GetGemExplosionPrefab(GemColor GemColor, bool isEndOfGame)
    {
        switch (GemColor)
        {
            case GemColor.LootBronze:
                return (isEndOfGame) ? LootEndCoinBronzePrefab : LootCoinBronzePrefab;
            case GemColor.LootSilver:
                return (isEndOfGame) ? LootEndCoinSilverPrefab : LootCoinSilverPrefab;
            case GemColor.LootGold:
                return (isEndOfGame) ? LootEndCoinGoldPrefab : LootCoinGoldPrefab;
            case GemColor.LootBag:
                return (isEndOfGame) ? LootEndBagPrefab : LootBagPrefab;
            case GemColor.LootChest0:
                return (isEndOfGame) ? LootEndWoodenChestPrefab : LootWoodenChestPrefab;
            case GemColor.LootChest1:
                return (isEndOfGame) ? LootEndGreenChestPrefab : LootGreenChestPrefab;
            case GemColor.LootChest2:
                return (isEndOfGame) ? LootEndRedChestPrefab : LootRedChestPrefab;
            case GemColor.LootSafe:
                return (isEndOfGame) ? LootEndVaultPrefab : LootVaultPrefab;
            case GemColor.Blue:
                return GemMatchBluePrefab;
            case GemColor.Green:
                return GemMatchGreenPrefab;
            case GemColor.Red:
                return GemMatchRedPrefab;
            case GemColor.Yellow:
                return GemMatchYellowPrefab;
            case GemColor.Purple:
                return GemMatchPurplePrefab;
            case GemColor.Brown:
                return GemMatchBrownPrefab;
            case GemColor.Skull:
                return GemMatchSkullPrefab;
            case GemColor.Doomskull:
                return GemMatchDoomSkullPrefab;
            case GemColor.Block:
                return GemMatchBlockPrefab;
        }

        return null;
    }

    public ParticleEffect GetGemIdleEffectPrefab(GemColor GemColor)
    {
        // Only Doomskull has an idle effect; every other colour gets null.
        switch (GemColor)
        {
            case GemColor.Doomskull:
                return GemIdleEffectDoomskull;
        }

        return null;
    }

    private List<PuzzleGem> GetSortedLoot(LootPerGem[][] lootData)
    {
        // Create a list of the gems in the order they should be looted.
        // Order of color should be from lowest to highest index.
        // Order of gem should be random.

        List<PuzzleGem> gems = new List<PuzzleGem>();
        if (lootData != null)
        {
            // Steps the enum from LootBronze through LootSafe inclusive, so each enum value
            // between them forms one group, in numeric order.
            for (GemColor color = GemColor.LootBronze; color <= GemColor.LootSafe; color++)
            {
                // Create a list of all the gems of the current loot type.
                List<PuzzleGem> tempList = new List<PuzzleGem>();
                for (int y = 0; y < GRID_SIZE; y++)
                {
                    for (int x = 0; x < GRID_SIZE; x++)
                    {
                        PuzzleGem gem = GetGemYX(y, x);
                        if (gem != null && gem.GemColor == color)
                        {
                            tempList.Add(gem);
                            // Attaches each gem's loot entry from lootData, which is indexed
                            // [y][x] like the board.
                            gem.LootData = lootData[y][x];
                        }
                    }
                }

                // Randomly select from tempList and add it to gems.
                while (tempList.Count > 0)
                {
                    // Picking a random remaining index and then removing it shuffles the group
                    // without repeats. The group's size sets how many picks are made.
                    int nIndex = GetRandomRange(0, tempList.Count);
                    gems.Add(tempList[nIndex]);
                    tempList.RemoveAt(nIndex);
                }
            }
        }

        return gems;
    }

    private void AddTreasureScorePerGem(PuzzleGem pGem, ref int nScore)
    {
        // The score per gem triples with each colour index, so ColorIndex 3 adds 27. Indexes below
        // 0 count as 0 and indexes above 7 count as 7, so the largest award is 2187.
        int[] nScoreArray = new int[] { 1, 3, 9, 27, 81, 243, 729, 2187 };
        int nIndex = pGem.ColorIndex;
        if (nIndex < 0)
        {
            nIndex = 0;
        }

        if (nIndex > nScoreArray.Length - 1)
        {
            nIndex = nScoreArray.Length - 1;
        }

        nScore += nScoreArray[nIndex];
    }

    private void AddTreasureScoreForMoves(int nMoves, ref int nScore)
    {
        // Each move is worth 50, so 12 moves add 600.
        nScore += nMoves * 50;
    }

    private int[][] GetGemTypes()
    {
        // Builds a row-major [y][x] grid of colour values for the loot submission. Empty cells
        // stay 0, the same as a gem whose value is 0. Values above 9 lose 10, so 10 becomes 0 and
        // 12 becomes 2.
        int[][] nColors = new int[GRID_SIZE][];

        for (int i = 0; i < GRID_SIZE; i++)
        {
            nColors[i] = new int[GRID_SIZE];

            for (int j = 0; j < GRID_SIZE; j++)
            {
                PuzzleGem gem = GetGemYX(i, j);
                if (gem != null)
                {
                    int nColor = (int)gem.GemColor;
                    if ((int)gem.GemColor > 9)
                        nColor = (int)gem.GemColor - 10;

                    nColors[i][j] = nColor;
                }
            }
        }

        return nColors;
    }

    public void CausePuzzleStorm(GemColor StormColor, int turnDuration = 0)
    {
        // A zero or negative duration falls back to the feature's default storm length.
        if (turnDuration <= 0)
            turnDuration = GWGameState.Inst.Features.PuzzleStormDuration;

        // The colour is clamped to values 0 through 7 before it is stored and passed to the storm
        // effect.
        GemStormColor = (GemColor)Mathf.Clamp((int)StormColor, 0, 7);
        PuzzleStormController.StartStormEffect((int)GemStormColor, turnDuration);
        // Extends the effects timer by the storm's duration, so AreEffectsPlaying reports true
        // while the storm plays.
        EffectsPlaying(PuzzleStormController.Duration);
    }

    private bool[] GetActivateMatchManaTraitArray()
    {
        // One flag per colour slot, nine in all, matching the nine-slot mana arrays, and every
        // slot is enabled.
        return new bool[] { true, true, true, true, true, true, true, true, true };
    }

    private void CheckForGhostTroops()
    {
        foreach (PuzzlePlayer player in Players)
        {
            List<PuzzleTroop> playerTroops = player.Troops;
            foreach (PuzzleTroop ttt in playerTroops)
            {
                if (ttt != null) // nullcheck
                {
                    // A troop at zero or less health that is not yet marked dead gets its health
                    // display refreshed, and a warning is logged for it.
                    if (ttt.GetHealth() <= 0 && !ttt.IsDead) // dead but not acknowledged
                    {
                        Debug.LogWarning("GHOST TROOP! Calling the ghost busters on " + ttt.GetReferenceName());
                        ttt.UpdateHealthDisplay();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rates a move that places a gemType gem at (gemX, gemY). It checks offset tables around that
    /// cell in priority order and returns on the first hit: a four-match scores 3 (5 for skulls), a
    /// three-match scores 1 (3 for skulls), and a potential four-match scores plus or minus 2 (4
    /// for skulls). For skull types only, a potential three-match scores plus or minus 2. No hit
    /// gives 0, and offsets off the board read as null and never match.
    /// </summary>
    public int LuckyMoveRating(int playerIdx, GemColor gemType, int gemX, int gemY)
    {
        for (int i = 0; i < lookupArray_match4.Length; i++)
        {
            int xAxis1 = gemX + lookupArray_match4[i][0].X;
            int xAxis2 = gemX + lookupArray_match4[i][1].X;
            int xAxis3 = gemX + lookupArray_match4[i][2].X;
            int yAxis1 = gemY + lookupArray_match4[i][0].Y;
            int yAxis2 = gemY + lookupArray_match4[i][1].Y;
            int yAxis3 = gemY + lookupArray_match4[i][2].Y;
            PuzzleGem gem1 = GetGemYX(yAxis1, xAxis1);
            PuzzleGem gem2 = GetGemYX(yAxis2, xAxis2);
            PuzzleGem gem3 = GetGemYX(yAxis3, xAxis3);
            if
            (
                gem1 != null &&
                gem2 != null &&
                gem3 != null &&
                (gem1.GemColor == gemType) &&
                (gem2.GemColor == gemType) &&
                (gem3.GemColor == gemType)
            )
            {
                if ((gemType == GemColor.Skull) || (gemType == GemColor.Doomskull))
                {
                    return 5;
                }

                return 3;
            }
        }
        for (int i = 0; i < lookupArray_match3.Length; i++)
        {
            int xAxis1 = gemX + lookupArray_match3[i][0].X;
            int xAxis2 = gemX + lookupArray_match3[i][1].X;
            int yAxis1 = gemY + lookupArray_match3[i][0].Y;
            int yAxis2 = gemY + lookupArray_match3[i][1].Y;

            PuzzleGem gem1 = GetGemYX(yAxis1, xAxis1);
            PuzzleGem gem2 = GetGemYX(yAxis2, xAxis2);
            if
            (
                gem1 != null &&
                gem2 != null &&
                (gem1.GemColor == gemType) &&
                (gem2.GemColor == gemType)
            )
            {
                if ((gemType == GemColor.Skull) || (gemType == GemColor.Doomskull))
                {
                    return 3;
                }

                return 1;
            }
        }
        for (int i = 0; i < lookupArray_potentialMatch4.Length; i++)
        {
            int xAxis1 = gemX + lookupArray_potentialMatch4[i][0].X;
            int xAxis2 = gemX + lookupArray_potentialMatch4[i][1].X;
            int xAxis3 = gemX + lookupArray_potentialMatch4[i][2].X;
            int yAxis1 = gemY + lookupArray_potentialMatch4[i][0].Y;
            int yAxis2 = gemY + lookupArray_potentialMatch4[i][1].Y;
            int yAxis3 = gemY + lookupArray_potentialMatch4[i][2].Y;
            PuzzleGem gem1 = GetGemYX(yAxis1, xAxis1);
            PuzzleGem gem2 = GetGemYX(yAxis2, xAxis2);
            PuzzleGem gem3 = GetGemYX(yAxis3, xAxis3);
            if
            (
                gem1 != null &&
                gem2 != null &&
                gem3 != null &&
                (gem1.GemColor == gemType) &&
                (gem2.GemColor == gemType) &&
                (gem3.GemColor == gemType)
            )
            {
                // The sign follows m_bExtraTurn: when it is set the score is positive, and when it
                // is clear the score is the negative of the same size.
                if (m_bExtraTurn == true)
                {
                    return (gemType == GemColor.Skull || gemType == GemColor.Doomskull) ? 4 : 2;
                }
                else
                {
                    return (gemType == GemColor.Skull || gemType == GemColor.Doomskull) ? -4 : -2;
                }
            }
        }

        // Only skull types get the potential three-match check; other colours fall through to 0.
        if (gemType == GemColor.Skull || gemType == GemColor.Doomskull)
        {
            // 	CHECK MATCH7/6/5 i.e., 3-match
            for (int i = 0; i < lookupArray_potentialMatch3.Length; i++)
            {
                int xAxis1 = gemX + lookupArray_potentialMatch3[i][0].X;
                int xAxis2 = gemX + lookupArray_potentialMatch3[i][1].X;
                int yAxis1 = gemY + lookupArray_potentialMatch3[i][0].Y;
                int yAxis2 = gemY + lookupArray_potentialMatch3[i][1].Y;
                PuzzleGem gem1 = GetGemYX(yAxis1, xAxis1);
                PuzzleGem gem2 = GetGemYX(yAxis2, xAxis2);
                if (
                    gem1 != null &&
                   gem2 != null &&
                   (gem1.GemColor == gemType) &&
                   (gem2.GemColor == gemType)
                   )
                {
                    if (m_bExtraTurn == true)
                    {
                        return 2;
                    }
                    else
                    {
                        return -2;
                    }
                }
            }
        }

        return 0;
    }

    public void RegisterLuck(int playerIdx, int luck)
    {
        // Negative indexes such as -1 are treated as player 0.
        playerIdx = Math.Max(0, playerIdx); // player index is 0 when index is -1 (holdover from when index -1 was the single player AI)
                                            // player index is 1 when index is 0, these can be changed if it is found out that player index will never be -1

        if (luck > 0)
        {
            // Positive luck is credited to playerIdx. Zero or negative luck credits its absolute
            // value to the other player, because subtracting a negative adds. For example,
            // RegisterLuck(0, -2) adds 2 to m_luckTracker[1].
            m_luckTracker[playerIdx] += luck;
        }
        else
        {
            m_luckTracker[(playerIdx == 0) ? 1 : 0] -= luck;
        }
    }

    public void RemoveLuck(int playerIdx, int luck)
    {
        // Reverses RegisterLuck when given the same arguments. For example, RemoveLuck(0, -2) adds
        // -2 to m_luckTracker[1], taking back the 2 credited earlier.
        playerIdx = Math.Max(0, playerIdx);

        if (luck > 0)
        {
            m_luckTracker[playerIdx] -= luck;
        }
        else
        {
            m_luckTracker[(playerIdx == 0) ? 1 : 0] += luck;
        }
    }

    public bool AllowLuck(int playerIdx, int luck)
    {
        // With the combo breaker off, every luck value is allowed.
        if (!m_comboBreakerOn)
            return true;

        playerIdx = Math.Max(0, playerIdx);

        // Check luck vs luck tracker to not get too lucky
        if ((playerIdx == 1 && luck > 0) || (playerIdx == 0 && luck < 0)) // Stealing move, or human matching a 4 when bot had been finding them..
        {
            // Both cases in the condition are ones RegisterLuck would credit to m_luckTracker[1].
            // They are refused once that tracker reaches the floor of m_luckTracker[0] times
            // m_adaptiveAIFactor. For example, with 10 and a factor of 0.5 the limit is 5, so a
            // tracker of 4 allows the move and 5 refuses it.
            if (m_luckTracker[1] >= Mathf.FloorToInt((float)m_luckTracker[0] * m_adaptiveAIFactor))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Refreshes gem states on Controller Event Scheme Changed, which in turn updates the bottom button icons.
    /// </summary>
    void OnControllerEventSchemeChanged(GameController.InputType newInputType)
    {
        if (SelectedGem != null)
        {
            // Assigning the property to itself runs its setter again without changing the value.
            // Nothing happens when no gem is selected.
            SelectedGem.IsHighlighted = SelectedGem.IsHighlighted;
        }
    }

    /// <summary>
    /// Runs a per-frame countdown to expireDate, measured against server time. Thresholds at a
    /// half, a third and a sixth of the starting time each raise the animation speed one step,
    /// capped at the fastest, recolour the label and run an empty hook. With 600 seconds the
    /// thresholds fall at 300, 200 and 100, and at most one threshold is taken per frame.
    /// </summary>
    public IEnumerator SaltyBetUpdate(UILabel label, DateTime expireDate, string timerString = "{0}:{1}:{2}")
    {
        yield return HelperFunctions.waitForEndOfFrame;

        ModifyAnimationSpeed(true);
        // The speed is set between the ModifyAnimationSpeed(true) and ModifyAnimationSpeed(false)
        // calls, to the index HelperFunctions.ClosestIndex returns for StartGameSpeed.
        animationSpeed = HelperFunctions.ClosestIndex(ref animationSpeedArray, SaltyBetMgr.StartGameSpeed);
        ModifyAnimationSpeed(false);

        timeRemaining = expireDate - GWGameState.Inst.ServerTime;

        double totalSeconds = timeRemaining.TotalSeconds;

        // The last entry, -1, is never passed, because non-positive time exits first. checkIndex
        // stays on that entry once the third threshold has fired.
        double[] checkTimes = new double[] { totalSeconds / 2.0, totalSeconds / 3.0, totalSeconds / 6.0, -1 };
        Action[] atTimeFunctions = new Action[] { () => { }, () => { }, () => { }, () => { } };
        Color32[] timeColors = new Color32[] { new Color32(244, 241, 66, 255), new Color32(244, 163, 65, 255), new Color32(244, 65, 65, 255), Color.red };
        int checkIndex = 0;

        while (!m_bGameOver)
        {
            timeRemainingSeconds = timeRemaining.TotalSeconds;

            if (timeRemainingSeconds <= 0)
            {
                // At expiry, CheatWinGame is called each frame until m_bGameOver is set, and then
                // the coroutine ends.
                while (!m_bGameOver)
                {
                    CheatWinGame();
                    yield return null;
                }

                yield break;
            }

            if (timeRemainingSeconds < checkTimes[checkIndex])
            {
                ModifyAnimationSpeed(true);
                animationSpeed = Mathf.Min(animationSpeedArray.Length - 1, animationSpeed + 1);
                ModifyAnimationSpeed(false);
                if (label != null)
                    label.color = timeColors[checkIndex];
                if (atTimeFunctions[checkIndex] != null)
                    atTimeFunctions[checkIndex]();

                checkIndex = Mathf.Min(checkTimes.Length - 1, checkIndex + 1);
            }

            if (label != null)
            {
                // Shows the Minutes, Seconds and Milliseconds components, so a time of an hour or
                // more shows only the minutes past the hour.
                label.text = string.Format(timerString, 
                    timeRemaining.Minutes.ToString("D2"), 
                    timeRemaining.Seconds.ToString("D2"),
                    timeRemaining.Milliseconds.ToString("D3"));
            }

            yield return null;
            // Recomputed after the yield so the next pass uses the new frame's server time.
            timeRemaining = expireDate - GWGameState.Inst.ServerTime;
        }
    }

    public bool CheckGridExists(int gridY, int gridX)
    {
        // Checks the bounds against m_bGridExists itself, whose rows may differ in length, before
        // reading the flag. Out-of-range cells count as missing.
        if (gridY < 0 || gridY >= m_bGridExists.Length)
        {
            return false;
        }

        if (gridX < 0 || gridX >= m_bGridExists[gridY].Length)
        {
            return false;
        }

        return m_bGridExists[gridY][gridX];
    }

    private void SetManaBonusData()
    {
        // Gives each of the two players a nine-slot bonus array, one slot per colour. m_nManaBonus
        // must already hold at least two entries.
        m_nManaBonus[0] = new int[9];
        m_nManaBonus[1] = new int[9];
    }

    public PuzzleGem.FestiveGem FestiveGemType { get; protected set; }
    public bool EnableFestiveGems { get; protected set; }

    public PuzzleGem GetGem(Point grid) { return GetGem(grid.X, grid.Y); }
    public PuzzleGem GetGem(int gridX, int gridY)
    {
        // Off-board coordinates give null, which lets scanners probe neighbouring offsets without
        // their own bounds checks. Gems is stored row first, as [y][x].
        if (gridX < 0 || gridX >= GRID_SIZE || gridY < 0 || gridY >= GRID_SIZE)
        {
            return null;
        }

        return Gems[gridY][gridX];
    }
    /// <summary>
    /// The same lookup with the row argument first, for loops that iterate y outside x.
    /// </summary>
    public PuzzleGem GetGemYX(int gridY, int gridX) { return GetGem(gridX, gridY); } // swaps points to match C loops

    public void SetGem(PuzzleGem gem, Point grid) { SetGem(gem, grid.X, grid.Y); }
    public void SetGem(PuzzleGem gem, int gridX, int gridY)
    {
        // There is no bounds check here, so the coordinates must be on the board.
        Gems[gridY][gridX] = gem;
    }
    public void SetGemYX(PuzzleGem gem, int gridY, int gridX) { SetGem(gem, gridX, gridY); } // swaps points to match C loops

    public bool ValidGemPosition(Point grid) { return ValidGemPosition(grid.X, grid.Y); }
    public bool ValidGemPosition(int x, int y)
    {
        // Tests only the board bounds, not m_bGridExists.
        if (x < 0 || x >= GRID_SIZE || y < 0 || y >= GRID_SIZE)
        {
            return false;
        }

        return true;
    }

    public int[] CountGemsOnBoard()
    {
        // Counts gems per ColorIndex over the actual lengths of the Gems arrays. Every gem's
        // ColorIndex must be 0 to 8 to fit the nine slots.
        int[] result = new int[9];
        for (int idxY = 0; idxY < Gems.Length; idxY++)
        {
            for (int idxX = 0; idxX < Gems[idxY].Length; idxX++)
            {
                if (Gems[idxY][idxX] != null)
                    result[Gems[idxY][idxX].ColorIndex]++;
            }
        }

        return result;
    }

    GWUserData UserData
    {
        // Read from GWGameState on every access rather than stored here, as are Economy and
        // WorldData below.
        get { return GWGameState.Inst.UserData; }
    }

    GWEconomyModel Economy
    {
        get { return GWGameState.Inst.EconomyModel; }
    }

    WorldData WorldData
    {
        get { return GWGameState.Inst.WorldData; }
    }

    public bool IsPlayerTurn
    {
        get { return m_nPlayerTurn == 0; }
    }

    public PuzzleGem GetSelectedGem()
    {
        return SelectedGem;
    }

    public void MarkGameResults(int playerIndex)
    {
        m_nPlayerDead = playerIndex;
    }

    public bool IsArenaMode { get { return GWGameState.Inst.BattleMode == GWGameState.BattleModes.Arena; } }
    public bool IsTreasureMode { get { return GWGameState.Inst.BattleMode == GWGameState.BattleModes.Treasure;} }
    public bool IsGuildWar { get { return GWGameState.Inst.IsGuildWar; } }
    /// <summary>
    /// Treasure mode is the only mini game. Every other mode, including Arena and Dungeon, counts
    /// as a battle.
    /// </summary>
    public bool IsMiniGame { get { return IsTreasureMode; } }
    public bool IsBattle { get { return !IsTreasureMode; } }
    /// <summary>
    /// False when no other user's data is loaded.
    /// </summary>
    public bool IsDefending { get { return OtherUserData != null && OtherUserData.IsDefendData; } }
    public bool IsDungeon { get { return GWGameState.Inst.BattleMode == GWGameState.BattleModes.Dungeon; } }
}
