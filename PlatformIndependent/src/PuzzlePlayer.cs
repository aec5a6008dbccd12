/*
 * Represents one side of a puzzle battle. It builds that side's Troops list from the local user's
 * data, the PvP opponent's data or the battle's team data, and then applies board effects aimed at
 * that side by indexing into Troops by slot: damage, healing, mana, stat changes, status effects,
 * summons, transforms and reordering. Most effect methods take a list of slot indices, turn a null
 * list into living slots through ValidateTargetArray, and recheck each troop's health before
 * touching it. Shared state includes the selected slot, the damage-restriction slot, the Dead flag
 * and the earned gold, souls and maps. Init must run first, because it creates the troop list and
 * the kill, summon and stats lists. GatherAllCollectedTroopStats closes the battle by taking each
 * troop's stats once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PuzzlePlayer : MonoBehaviour
{
    /// <summary>
    /// Filter used by GetTroopsAlive. FullHealth and FullMana count troops at their cap, with no
    /// separate check that the troop is alive.
    /// </summary>
    public enum TroopOptions
    {
        AllTroops = 0,
        FullHealth = 1,
        FullMana = 2
    }
    /// <summary>
    /// Selects how Init builds the troop list. TutorialPlayer builds from the local user's data
    /// just as LocalPlayer does, and any unlisted value logs a line and falls back to battle data.
    /// The value 0 of LocalPlayer is also compared against PlayerIndex in InitFromUserData.
    /// </summary>
    public enum TroopSources
    {
        LocalPlayer = 0,
        BattleData = 1,
        PvPPlayer = 2,
        TutorialPlayer = 3
    }
    public GameObject TroopsGroup;

    /// <summary>
    /// Raised by TroopDied with this player and the dead troop's index, after the death traits have
    /// run. It starts with an empty delegate, so invoking it needs no subscriber.
    /// ResetTroopDiedEvents sets it to null, which is why TroopDied checks for null before raising
    /// it.
    /// </summary>
    public event System.Action<PuzzlePlayer, int> OnTroopDied = delegate { };
    public UISprite TurnIndicator;

    /// <summary>
    /// Troop index that the selection methods skip, with -1 meaning no troop is barred. It is
    /// compared against each troop's own GetTroopIndex value, not against its list position.
    /// </summary>
    public int CannotSelectTroopOfIndex = -1;
    /// <summary>
    /// Slot that damage with no explicit targets must hit, with -1 letting it fall on the first
    /// living troop. RestrictDamageToTopTroop sets it and RemoveRestrictDamageToTopTroop clears it.
    /// </summary>
    public int TroopTargetedForDamage = -1;
    /// <summary>
    /// Battle counters raised by the Add methods and read by GetReward and the GetTotal accessors.
    /// InitBaseData resets the bonus, match, effort and key counters, and Init resets MatchesMade
    /// and TotalCascades. Nothing here resets Runes.
    /// </summary>
    public int BonusGold = 0;
    public int BonusSouls = 0;
    public int FourOfAKinds = 0;
    public int FiveOfAKinds = 0;
    public int HeroicEfforts = 0;
    public int Keys = 0;
    public int Runes = 0;
    public int MatchesMade = 0;
    public int TotalCascades = 0;

    /// <summary>
    /// Running battle earnings. The Add methods raise them with no limit, and ModifyEarned clamps
    /// them to the range 0 to the cap. The GetEarned getters clamp the stored value to the cap and
    /// then apply the bonus percentage. SetupPuzzlePlayerEarnings sets the _Max and _Bonus fields,
    /// so before it runs every cap is 0 and any getter call clamps earnings to 0.
    /// </summary>
    private int m_nEarnedGold = 0;
    private int m_nEarnedGold_Bonus = 0;
    private int m_nEarnedSouls = 0;
    private int m_nEarnedSouls_Bonus = 0;
    private int m_nEarnedMaps = 0;
    private int m_nEarnedGold_Max = 0;
    private int m_nEarnedSouls_Max = 0;
    private int m_nEarnedMaps_Max = 0;

    public int TroopsKilled = 0;
    /// <summary>
    /// Ids of the troops this player killed and the troops it summoned. Init creates both lists,
    /// and their getters create them again if they are still null.
    /// </summary>
    private List<int> troopIdsKilled = null;
    private List<int> troopIdsSummoned = null;

    public List<PuzzleTroop> Troops;
    /// <summary>
    /// Flags read by other code. ExtraTurn is set by GiveExtraTurn and cleared by UseExtraTurn.
    /// DieOnHit makes AdjustHealth strip all armor and health. Dead is set by CheckEndGame and
    /// cleared by Summon. Dodge is toggled by ActivateDodge and DeactivateDodge.
    /// </summary>
    public bool ExtraTurn;
    public bool DieOnHit;
    public bool Dead;
    public bool WaitingForTargetTroop;
    public bool Dodge;
    public string[] StartingTroopNames;
    public bool IsAI = false;
    public int PlayerIndex;
    public PuzzleUI PuzzleUI;
    public GWUserData UserData;
    /// <summary>
    /// Per-color mastery values sized by GemColor.Total. InitBaseData replaces the array with a new
    /// six-entry array, InitFromUserData then replaces it with a copy of the user's masteries, and
    /// GetManaSurgeChance reads it by color index.
    /// </summary>
    public int[] GemMasteries = new int[(int)GemColor.Total];
    /// <summary>
    /// Troops built for team slots flagged as hijack troops. They are kept apart from Troops, and
    /// the list stays null when the team has no such slot.
    /// </summary>
    public List<PuzzleTroop> HijackKillTroops = null;
    /// <summary>
    /// Per-battle totals that other code writes. AdjustHealth and CharmTroops credit the opposing
    /// player's m_nSpellDamageDone, while Consume credits this player's own total.
    /// </summary>
    public int m_nCombatDamageDone = 0;
    public int m_nSpellsCast = 0;
    public int m_nSpellDamageDone = 0;
    public int m_nTurnsTaken = 0;
    public int m_nManaEarned = 0;

    /// <summary>
    /// Stat bundles gathered for the end-of-battle report. Summon adds the bundle of each troop it
    /// replaces, and ResolveEndOfRoundTroopData adds the bundles of the troops still present at the
    /// end. IsEndOfRoundTroopDataCollected makes that last step run only once.
    /// </summary>
    public List<PuzzleTroop.TroopStatDataBundle> StatsForAllTroops;
    private bool IsEndOfRoundTroopDataCollected = false;

    /// <summary>
    /// Drops every subscriber, including the initial empty delegate. TroopDied's null check keeps
    /// later deaths from throwing after this reset.
    /// </summary>
    public void ResetTroopDiedEvents()
    {
        OnTroopDied = null;
    }

    public PuzzleUI GetBoard()
    {
        return PuzzleUI;
    }

    /// <summary>
    /// Shortcut to the board's spell object, used by DoAISpellV1 to score spells.
    /// </summary>
    PuzzleSpell PuzzleSpell
    {
        get
        {
            return PuzzleUI.PuzzleSpell;
        }
    }

    public int GetIndex()
    {
        return PlayerIndex;
    }

    /// <summary>
    /// Maps this side to one of the game state's teams through IsAI, so IsAI must be set before
    /// Team is read. InitBaseData sets IsAI before InitFromUserData reads Team, and
    /// InitFromBattleData forces IsAI to true before reading Team.
    /// </summary>
    public Team Team
    {
        get
        {
            return IsAI ? GWGameState.Inst.DefendingTeam : GWGameState.Inst.AttackingTeam;
        }
    }

    /// <summary>
    /// CastTroopSpell sets this flag when a hero casts. No method in this class clears it.
    /// </summary>
    public bool HeroUsedWeapon
    {
        get;
        set;
    }
    /// <summary>
    /// Reads the slot stored in SelectedIndex. UpdateTroopCombatOrder moves SelectedIndex after a
    /// reorder so that it still points at the same troop.
    /// </summary>
    public PuzzleTroop SelectedTroop
    {
        get
        {
            return Troops[SelectedIndex];
        }
    }
    /// <summary>
    /// Slot index of the selected troop, reset to 0 by Init.
    /// </summary>
    int SelectedIndex;
    /// <summary>
    /// A troop can be selected when it is alive, is not barred by CannotSelectTroopOfIndex, and is
    /// not stealthed (stealth is allowed when ignoreStealth is set). With the direction None, the
    /// current troop is kept if it can be selected; otherwise the search steps forward. The search
    /// walks the other slots in a circle. If no slot qualifies, SelectedIndex stays where it is and
    /// that troop is returned anyway.
    /// </summary>
    public PuzzleTroop ChangeTroopSelection(PuzzleUI.UIDirection direction, bool ignoreStealth)
    {
        if (direction == PuzzleUI.UIDirection.None)
        {
            if (Troops[SelectedIndex].Health > 0 && Troops[SelectedIndex].GetTroopIndex() != CannotSelectTroopOfIndex)
            {
                if (!Troops[SelectedIndex].IsTraitStealth() || ignoreStealth)
                {
                    return Troops[SelectedIndex];
                }
            }
            direction = PuzzleUI.UIDirection.Next;
        }
        int newIndex = SelectedIndex;
        for (int nextTroop = 1; nextTroop < Troops.Count; nextTroop += 1)
        {
            // Tries offsets 1 to Count-1 in the chosen direction. Adding Count before the modulo
            // keeps backward steps in range: with four troops, slot 0 selected and the direction
            // Previous, the slots tried are 3, then 2, then 1.
            int nextIndex = SelectedIndex + (nextTroop * (direction == PuzzleUI.UIDirection.Previous ? -1 : 1));
            nextIndex = (nextIndex + Troops.Count) % Troops.Count;
            if (Troops[nextIndex].Health > 0 && Troops[nextIndex].GetTroopIndex() != CannotSelectTroopOfIndex)
            {
                if (!Troops[nextIndex].IsTraitStealth() || ignoreStealth)
                {
                    newIndex = nextIndex;
                    break;
                }
            }
        }

        SelectedIndex = newIndex;
        return Troops[SelectedIndex];
    }
    /// <summary>
    /// Matches the troop by reference and stores that troop's own GetTroopIndex value, not the loop
    /// position. If no troop matches, the selection is left unchanged.
    /// </summary>
    public void SelectTroop(PuzzleTroop selectedTroop)
    {
        foreach (PuzzleTroop gameTroop in Troops)
        {
            if (gameTroop == selectedTroop)
            {
                SelectedIndex = gameTroop.GetTroopIndex();
                break;
            }
        }
    }
    /// <summary>
    /// The bounds check skips the highlight when SelectedIndex points past the end of the troop
    /// list.
    /// </summary>
    public void HighlightSelectedTroop(bool highlight)
    {
        if (SelectedIndex >= 0 && SelectedIndex < Troops.Count)
        {
            Troops[SelectedIndex].GetTroopCard().Selected = highlight;
        }
    }
    /// <summary>
    /// Shows or hides the quick-cast button on every troop card, dead troops included.
    /// </summary>
    public void ShowQuickCastButtons(bool show)
    {
        foreach(PuzzleTroop troop in Troops)
        {
            troop.GetTroopCard().ShowQuickCastButton(show);
        }
    }

    /// <summary>
    /// Clears the highlight on every card, then selects and highlights the first troop that can be
    /// selected. If every candidate is stealthed, the method calls itself once with ignoreStealth
    /// set, so a stealthed troop is chosen rather than none. It returns false only when no living
    /// troop outside the barred index exists.
    /// </summary>
    public bool SelectFirstTroop(bool ignoreStealth)
    {
        PuzzleTroop firstTroop = null;
        foreach (PuzzleTroop troop in Troops)
        {
            // The firstTroop == null test keeps the first match. The loop keeps going only to
            // clear the highlight on each later card.
            if (troop.Health > 0 && firstTroop == null && troop.GetTroopIndex() != CannotSelectTroopOfIndex)
            {
                if (!troop.IsTraitStealth() || ignoreStealth)
                {
                    firstTroop = troop;
                }

            }
            troop.GetTroopCard().Selected = false;
        }
        if (firstTroop != null)
        {
            SelectedIndex = firstTroop.GetTroopIndex();
            SelectedTroop.GetTroopCard().Selected = true;
        }
        else if (!ignoreStealth)
        {
            return SelectFirstTroop(true);
        }
        return firstTroop != null;
    }
    /// <summary>
    /// Order matters here. The kill, summon and stats lists and SelectedIndex are reset first. The
    /// builder for the chosen source then fills Troops. Hijack troops are built next, only for
    /// player 1, because they read the built troops by slot. StartingTroopNames is filled last from
    /// the finished list.
    /// </summary>
    public void Init(TroopSources troopSource, PuzzleUI puzzleUI, int playerIndex)
    {
        troopIdsKilled = new List<int>();
        troopIdsSummoned = new List<int>();
        StatsForAllTroops = new List<PuzzleTroop.TroopStatDataBundle>();
        IsEndOfRoundTroopDataCollected = false;

        PuzzleUI = puzzleUI;
        PlayerIndex = playerIndex;
        SelectedIndex = 0;
        CannotSelectTroopOfIndex = -1;

        MatchesMade = 0;
        TotalCascades = 0;

        switch (troopSource)
        {
            case TroopSources.LocalPlayer:
                InitFromLocalPlayer();
                break;
            case TroopSources.BattleData:
                InitFromBattleData();
                break;
            case TroopSources.PvPPlayer:
                InitFromPvPData();
                break;
            case TroopSources.TutorialPlayer:
                InitFromLocalPlayer();
                break;
            default:
                Debug.Log(string.Format("PuzzlePlayer.Init({0}) not implemented.", troopSource), null);
                InitFromBattleData();
                break;
        }

        // Only the second player gets hijack troops, and SetupHijackedTroops itself also refuses
        // player 0.
        if (playerIndex == 1) {
            SetupHijackedTroops(troopSource);
        }

        // Four fixed entries. Each living troop writes its reference name at its own troop index,
        // so slots with no living troop keep "none".
        StartingTroopNames = new string[]{"none", "none", "none", "none"};
        foreach (PuzzleTroop t in Troops)
        {
            if (t != null && !t.IsDead)
            {
                StartingTroopNames[t.GetTroopIndex()] = t.GetReferenceName();
            }
        }
    }
    /// <summary>
    /// Shared first step of every user-data and battle-data build. It clears the counters, sets
    /// IsAI from the player index so that player 1 is the AI side, and creates an empty Troops
    /// list.
    /// </summary>
    void InitBaseData()
    {
        BonusGold = 0;
        BonusSouls = 0;
        FourOfAKinds = 0;
        FiveOfAKinds = 0;
        HeroicEfforts = 0;
        Keys = 0;
        GemMasteries = new int[6];
        IsAI = (PlayerIndex == 1);
        Troops = new List<PuzzleTroop>();
    }

    /// <summary>
    /// Builds from the local user's data. Init also uses it for the tutorial source.
    /// </summary>
    void InitFromLocalPlayer()
    {
        InitBaseData();
        InitFromUserData(GWGameState.Inst.UserData);
    }

    /// <summary>
    /// Same build as the local player, but from the PvP opponent's user data.
    /// </summary>
    void InitFromPvPData()
    {
        InitBaseData();
        InitFromUserData(GWGameState.Inst.PvPUserData);
    }

    /// <summary>
    /// Picks the troop list by battle mode: arena troops in Arena, team-override troops in SaltyBet
    /// and delve modes, and otherwise the user's regular team. Each call also fills
    /// treasureGnomeFlags, which is indexed in step with that list. Every entry, including null
    /// ones, advances nTroopIndex, so each troop index matches its list position.
    /// </summary>
    void InitFromUserData(GWUserData userData)
    {
        UserData = userData;
        // Clone gives this player its own copy of the masteries, so later changes to GemMasteries
        // do not write into the user data's array.
        GemMasteries = (int[])UserData.GemMastery.Clone();
        int nTroopIndex = -1;
        List<GWTroopDataProgress> troopProgressList;
        bool[] treasureGnomeFlags;
        if(GWGameState.Inst.BattleMode == GWGameState.BattleModes.Arena)
        {
            troopProgressList = UserData.GetArenaTroops(Team, out treasureGnomeFlags);
        } else if(GWGameState.Inst.BattleMode == GWGameState.BattleModes.SaltyBet || GWGameState.Inst.IsDelveMode())
        {
            troopProgressList = UserData.GetTeamOverrideTroops(Team, out treasureGnomeFlags, true);
        } else
        {
            troopProgressList = UserData.GetTroops(Team, true, out treasureGnomeFlags);
        }
        bool isEmptyTroop = false;
        for (int progressIndex = 0; progressIndex < troopProgressList.Count; progressIndex += 1)
        {
            GWTroopDataProgress troopProgress = troopProgressList[progressIndex];
            isEmptyTroop = false;
            nTroopIndex += 1;

            //In delver/gauntlet, the first opponent in with 0 troops causes a hard crash
            //hack so the game doesn't crash & burn
            if(troopProgress == null && GWGameState.Inst.IsDelveMode())
            {
                // Placeholder progress at level 1, using the troop id from the same team slot.
                // When that slot has no id or a non-positive id, 6000 is used instead.
                troopProgress = new GWTroopDataProgress();
                troopProgress.Level = 1;
                int tid = Team.Troops[nTroopIndex].GetValueOrDefault(6000);
                if(tid <= 0)
                {
                    tid = 6000;
                }
                troopProgress.TroopData = GWTroopDataMgr.Inst.GetTroopData(tid);
                isEmptyTroop = true;
            }

            PuzzleTroop troop = new PuzzleTroop();
            // The fourth argument is true only for player index 0, which is the value of
            // TroopSources.LocalPlayer.
            troop.Init(PuzzleUI, this, troopProgress, PlayerIndex == (int)TroopSources.LocalPlayer, nTroopIndex, false, false, treasureGnomeFlags[progressIndex], isEmptyTroop);
            
            Troops.Add(troop);
            // The placeholder is added so that indices stay aligned, then made dead: health -1, a
            // hidden card, and TroopDied with ignoreOnDeathEffects set. As a result no kill
            // credit, death traits or died event follow.
            if (isEmptyTroop)
            {
                troop.SetHealth(-1, true);
                troop.GetTroopCard().SetVisible(false);
                TroopDied(troop, true);
            }
        }
    }
    /// <summary>
    /// Builds the AI side from the team's troop ids. Empty slots (a null or non-positive id) are
    /// skipped, so the built troops get compact indices 0, 1 and so on, while rarity, level, traits
    /// and gnome flags are read by team slot. For example, ids {0, 5, 7, 0} give two troops at
    /// indices 0 and 1, taking their data from team slots 1 and 2.
    /// </summary>
    void InitFromBattleData()
    {
        InitBaseData();
        IsAI = true;

        // Trait counts for every team slot, computed from all slot ids and the team level. The
        // loop below indexes them by teamIndex.
        List<int> troopTraits = Hero.GetAITraits(Team.Troops, Team.GetLevel(-1));

        List<GWTroopDataProgress> troopProgressList = new List<GWTroopDataProgress>();
        List<bool> treasureGnomeFlags = new List<bool>();
        for (int teamIndex = 0; teamIndex < Team.Troops.Length; teamIndex += 1)
        {
            int? troopId = Team.Troops[teamIndex];
            if (troopId == null || troopId <= 0) continue;

            GWTroopDataProgress troopProgress = new GWTroopDataProgress();
            troopProgress.TroopData = GWGameState.Inst.TroopDataMgr.GetTroopData(troopId.Value);
            int rarity = Team.GetRarityOverride(teamIndex);
            if (rarity != -1)
            {
                troopProgress.CurrentRarity = rarity;
            }
            // With a defense-team override the team's level is used as it is. Otherwise the level
            // is capped by the economy model's maximum for the troop's rarity: team level 20 with
            // a rarity cap of 15 gives 15.
            if (Team.HasDefenseTeamOverride())
            {
                troopProgress.Level = Team.GetLevel(teamIndex);
            } else
            {
                troopProgress.Level = Mathf.Min(Team.GetLevel(teamIndex), GWGameState.Inst.EconomyModel.TroopMaxLevelPerRarity[troopProgress.CurrentRarity]);
            }
            troopProgress.TraitsOwned = troopTraits[teamIndex];

            treasureGnomeFlags.Add(Team.GetTroopIndexIsTreasureGnome(teamIndex));
            troopProgressList.Add(troopProgress);
        }

        int troopIdx = 0;
        foreach (GWTroopDataProgress troopProgress in troopProgressList)
        {
            PuzzleTroop troop = new PuzzleTroop();
            troop.Init(PuzzleUI, this, troopProgress, PlayerIndex == 0, troopIdx, false, false, treasureGnomeFlags[troopIdx], false);
            
            Troops.Add(troop);
            troopIdx += 1;
        }

        // In the first tutorial battle, the AI's front troop starts with 8 health and 5 armor.
        if (GWGameState.Inst.UserData.IsFirstTutorialBattle())
        {
            Troops[0].SetHealth(8);
            Troops[0].SetArmor(5);
        }
    }

    /// <summary>
    /// Public entry point that computes the earnings caps and bonuses from the current troop list.
    /// </summary>
    public void SetupPuzzlePlayerEarnings(string[] bonusTraits)
    {
        SetupPuzzlePlayerEarnings(Troops.ToArray(), bonusTraits);
    }

    /// <summary>
    /// Resets the earned amounts to 0 and loads the caps from the economy model, then scans the
    /// troops. A hero's equipped weapon id stands in for its troop id, and either id equal to 6084
    /// doubles the map cap. Every trait the troop owns is gathered for the bonus pass below.
    /// </summary>
    void SetupPuzzlePlayerEarnings(PuzzleTroop[] pTroopData, string[] bonusTraits = null)
    {
        GWEconomyModel econModel = GWGameState.Inst.EconomyModel;

        int i;
        m_nEarnedGold = 0;
        m_nEarnedSouls = 0;
        m_nEarnedMaps = 0;

        m_nEarnedGold_Max = (int)econModel.Battle_Max_Gold;
        m_nEarnedSouls_Max = (int)econModel.Battle_Max_Souls;
        m_nEarnedMaps_Max = (int)econModel.Battle_Max_TreasureMaps;
        m_nEarnedGold_Bonus = 0;
        m_nEarnedSouls_Bonus = 0;

        bool isArcTroop = false;
        int nTraitsOwned = 0;

        GWTroopDataProgress pTroopProgress = null;

        List<string> traitList = new List<string>();

        for (i = 0; i < pTroopData.Length; ++i)
        {
            pTroopProgress = pTroopData[i].TroopProgress;
            int id = pTroopProgress.GetTroopId();
            if (pTroopProgress.IsHero)
            {
                GWHeroDataProgress heroProgress = pTroopProgress as GWHeroDataProgress;
                if (heroProgress != null)
                {
                    Weapon weapon = heroProgress.GetWeapon(true);
                    if (weapon != null)
                    {
                        id = weapon.Id;
                    }
                }
            }

            if (pTroopProgress.TroopId == 6084 || id == 6084)
            {
                isArcTroop = true;
            }

            nTraitsOwned = pTroopProgress.TraitsOwned;
            if (nTraitsOwned > 0)
            {
                for (int j = 0; j < nTraitsOwned; j += 1)
                {
                    traitList.Add(pTroopProgress.GetTrait(j));
                }
            }

            if(bonusTraits != null)
            {
                traitList.AddRange(bonusTraits);
            }
        }

        // Each bonus_gold_end or bonus_souls_end trait adds its modifier as a whole percentage,
        // floored. Gold modifiers of 0.1 and 0.25 give a gold bonus of 10 + 25 = 35, so
        // GetEarnedGold returns the earned gold times 135 / 100.
        for (int j = 0; j < traitList.Count; ++j)
        {
            TraitDescription td = GWGameState.Inst.TraitsMgr.GetDescription(traitList[j]);
            if (td != null)
            {
                if (td.TraitType == "bonus_gold_end")
                {
                    m_nEarnedGold_Bonus += Mathf.FloorToInt(td.Modifier * 100.0f);
                }
                if (td.TraitType == "bonus_souls_end")
                {
                    m_nEarnedSouls_Bonus += Mathf.FloorToInt(td.Modifier * 100.0f);
                }
            }
        }

        // The map cap is doubled once, after all troops are scanned, so a single matching troop is
        // enough.
        if (isArcTroop)
        {
            m_nEarnedMaps_Max = m_nEarnedMaps_Max * 2;
        }
    }

    /// <summary>
    /// For each team slot flagged as a hijack troop, builds a replacement PuzzleTroop from the
    /// team's original troop list and adds it to HijackKillTroops, which is created on first use.
    /// PvP data uses the opponent's own progress for the original troops. Battle data copies level
    /// and traits from the current troop in the same slot and keeps the higher of the two rarities.
    /// When that slot has no troop, it computes the values the way InitFromBattleData does, with no
    /// traits.
    /// </summary>
    void SetupHijackedTroops(TroopSources troopSource) {
        if(PlayerIndex == 0) {
            Debug.LogWarning("Creating hijack troops on the player side - is this intended??");
            return;
        }

        var numTroops = Team.GetNumTroops();
        List<GWTroopDataProgress> userTroops = null;
        for(int i = 0; i < numTroops; ++i) {
            var hijackTroop = Team.GetTroopIndexIsHijackTroop(i);
            if(hijackTroop) {
                if(HijackKillTroops == null) {
                    HijackKillTroops = new List<PuzzleTroop>();
                }

                switch(troopSource) {
                    case TroopSources.PvPPlayer:
                        // The list is fetched once and reused for later hijack slots. Its entries
                        // are read by team slot and may be null, which skips that slot.
                        if(userTroops == null) {
                            userTroops = GWGameState.Inst.PvPUserData.GetTroops(Team.OriginalTroops, true, Team.Class);
                        }

                        if(i < userTroops.Count && userTroops[i] != null) {
                            var hijackKillTroop = new PuzzleTroop();
                            hijackKillTroop.Init(PuzzleUI, this, userTroops[i], false, i, false, false, false, true);
                            HijackKillTroops.Add(hijackKillTroop);
                        }
                        break;
                    case TroopSources.BattleData:
                        var originalTeamID = Team.OriginalTroops[i];
                        if(originalTeamID != null && originalTeamID > 0) {
                            var progData = new GWTroopDataProgress();
                            progData.TroopData = GWGameState.Inst.TroopDataMgr.GetTroopData(originalTeamID.Value);
                            var puzzleTroop = GetTroop(i);
                            if(puzzleTroop != null && puzzleTroop.TroopProgress != null) {
                                progData.Level = puzzleTroop.TroopProgress.Level;
                                progData.TraitsOwned = puzzleTroop.TroopProgress.TraitsOwned;
                                // Mathf.Max keeps the higher rarity: the default rarity of the
                                // original troop's new progress, or the rarity of the current
                                // troop.
                                progData.CurrentRarity = Mathf.Max(progData.CurrentRarity, puzzleTroop.TroopProgress.CurrentRarity);
                            }
                            else {
                                int rarity = Team.GetRarityOverride(i);
                                if (rarity != -1)
                                {
                                    progData.CurrentRarity = rarity;
                                }
                                if (Team.HasDefenseTeamOverride())
                                {
                                    progData.Level = Team.GetLevel(i);
                                } else
                                {
                                    progData.Level = Mathf.Min(Team.GetLevel(i), GWGameState.Inst.EconomyModel.TroopMaxLevelPerRarity[progData.CurrentRarity]);
                                }
                                progData.TraitsOwned = 0;
                            }
                            var hijackKillTroop = new PuzzleTroop();
                            hijackKillTroop.Init(PuzzleUI, this, progData, false, i, false, false, false, true);
                            HijackKillTroops.Add(hijackKillTroop);
                        }
                        break;
                    default:
                        Debug.Log(string.Format("PuzzlePlayer.Init({0}) battle crasher not implemented.", troopSource), null);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Returns the live list itself, so a caller that changes it changes this player's troops.
    /// </summary>
    public List<PuzzleTroop> GetTroops()
    {
        return Troops;
    }
    /// <summary>
    /// Returns null instead of throwing for an index outside the list.
    /// </summary>
    public PuzzleTroop GetTroop(int index)
    {
        if (index >= 0 && index < Troops.Count)
        {
            return Troops[index];
        }
        return null;
    }

    /// <summary>
    /// Debug helper that passes every living troop to PuzzleTroop.DebugNukeHealth. DebugHulkTroops
    /// below does the same with DebugHulkHealth.
    /// </summary>
    public void DebugNukeTroops()
    {
        foreach (PuzzleTroop troop in Troops)
        {
            if (troop.Health > 0)
            {
                troop.DebugNukeHealth();
            }
        }
    }
    public void DebugHulkTroops()
    {
        foreach (PuzzleTroop troop in Troops)
        {
            if (troop.Health > 0)
            {
                troop.DebugHulkHealth();
            }
        }
    }

    /// <summary>
    /// Player indices are 0 and 1, so the other side is found by flipping the index and asking the
    /// board.
    /// </summary>
    public PuzzlePlayer GetOtherPlayer()
    {
        int otherIndex = PlayerIndex == 0 ? 1 : 0;

        return PuzzleUI.GetPlayer(otherIndex);
    }

    /// <summary>
    /// Counts the IsDead flag that TroopDied sets. GetTroopsLost counts health of 0 or less
    /// instead.
    /// </summary>
    public int GetNumberOfDeadTroops()
    {
        int numTroops = 0;
        foreach (PuzzleTroop troop in Troops)
        {
            if (troop.IsDead)
            {
                ++numTroops;
            }
        }
        return numTroops;
    }
    /// <summary>
    /// Only a null list is replaced. It becomes the slot of every living troop, or only the first
    /// living slot when addAllTroops is false. A non-null list is returned unchanged, even when it
    /// is empty or names dead troops, so callers recheck health themselves.
    /// </summary>
    public List<int> ValidateTargetArray(List<int> nTargetIndex, bool addAllTroops = true)
    {
        //if the target is empty, add all troops
        if (nTargetIndex == null)
        {
            nTargetIndex = new List<int>();
            for (int i = 0; i < Troops.Count; ++i)
            {
                if (Troops[i] != null && Troops[i].GetHealth() > 0)
                {
                    nTargetIndex.Add(i);
                    if (!addAllTroops)
                    {
                        break;
                    }
                }
            }
        }
        return nTargetIndex;
    }
    /// <summary>
    /// With no targets given, only the front living troop is healed, because ValidateTargetArray is
    /// called with addAllTroops false. Healing is capped at max health, and only the real gain is
    /// passed on: a troop at 7 of 10 healed by 5 gains 3. The heal sound plays once whenever the
    /// target list is non-empty.
    /// </summary>
    public void Heal(int nAdjust, List<int> nTargetIndex = null, PuzzleTroop pHealer = null)
    {
        nTargetIndex = ValidateTargetArray(nTargetIndex, false);
        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            PuzzleTroop troop = Troops[nTargetIndex[i]];
            if (troop.GetHealth() > 0)
            {
                int nNewHealth = troop.GetHealth() + nAdjust;
                if (nNewHealth > troop.GetMaxHealth())
                {
                    nNewHealth = troop.GetMaxHealth();
                }

                int nRealHealing = nNewHealth - troop.GetHealth();
                troop.AdjustHealth(nRealHealing, false, false, false, 0, false, pHealer, false);

                SCMLEffect effect = PuzzleUI.CreateEffect(troop.EffectsPosition, PuzzleUI.transform);
                effect.Init("HealEffect", "PuzzleEffects1", 1.0f, 1.0f, 95);
            }
        }

        if (nTargetIndex.Count > 0)
        {
            SoundManager.Inst.PlayByPath("Sounds/FX/Heal");
        }
    }

    /// <summary>
    /// Uses the same target rule as Heal: a null list means only the front living troop.
    /// </summary>
    public void AdjustMaxHealth(int nAdjust, List<int> nTargetIndex = null, PuzzleTroop pAdjustmentCause = null)
    {
        nTargetIndex = ValidateTargetArray(nTargetIndex, false);
        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            PuzzleTroop troop = Troops[nTargetIndex[i]];
            if (troop.GetHealth() > 0)
            {
                troop.AdjustMaxHealth(nAdjust, pAdjustmentCause);
            }
        }
    }

    /// <summary>
    /// Spreads nHits single points of damage over random picks from nTargetIndex. Each troop's
    /// total then goes through one AdjustHealth call with the attack effect turned off, and
    /// afterwards one combined damage display is shown and the method checks whether the side is
    /// defeated.
    /// </summary>
    public void ScatterDamage(int nHits, List<int> nTargetIndex, bool bTrueDamage = false, PuzzleTroop pTroopCausingDamage = null)
    {
        if (nTargetIndex.Count == 0) return;

        List<int> nHitsPerTarget = new List<int>();
        List<int?> nCombatDamageDone = new List<int?>();

        for (int troopIndex = 0; troopIndex < Troops.Count; troopIndex += 1)
        {
            nHitsPerTarget.Add(0);
            nCombatDamageDone.Add(null);
        }

        // A pick counts only while the chosen troop can still absorb a hit, meaning its health
        // plus armor (health alone for true damage) is greater than the hits already given to it.
        // It also counts once no troop with nonzero health has room left. Example: two troops with
        // 1 health and 1 armor each, as the only troops on this side, and 5 hits. The first four
        // counted hits fill both troops to 2, and the fifth lands on whichever troop is picked.
        while (true)
        {
            int targetIndex = UnityEngine.Random.Range(0, nTargetIndex.Count);
            int troopIndex = nTargetIndex[targetIndex];
            PuzzleTroop puzTroop = Troops[troopIndex];
            bool noOtherValidTarget = false;

            // Despite its name, noOtherValidTarget becomes true when some troop still has room.
            // That is the state in which picks must land on a troop with room.
            for (int additionalTroop = 0; additionalTroop < Troops.Count; additionalTroop += 1)
            {
                if (Troops[additionalTroop].GetHealth() != 0)
                {
                    if (Troops[additionalTroop].GetHealth() + (bTrueDamage ? 0 : Troops[additionalTroop].GetArmor()) > nHitsPerTarget[additionalTroop])
                    {
                        noOtherValidTarget = true;
                        break;
                    }
                }
            }
            int armor = bTrueDamage ? 0 : puzTroop.GetArmor();
            if ((puzTroop.GetHealth() + armor > nHitsPerTarget[troopIndex]) || !noOtherValidTarget)
            {
                --nHits;
                ++nHitsPerTarget[troopIndex];
            }

            if (nHits <= 0) break;
        }

        for (int troopIndex = 0; troopIndex < Troops.Count; troopIndex += 1)
        {
            // AdjustHealth returns one entry per troop, so its result is read at troopIndex.
            // Troops that drew no hits are reported as null in the display array.
            nCombatDamageDone[troopIndex] = AdjustHealth(-nHitsPerTarget[troopIndex], new List<int>() { troopIndex }, true, bTrueDamage, false, 1, false, false, true, false, pTroopCausingDamage)[troopIndex];
            if(nHitsPerTarget[troopIndex] == 0) {
                nCombatDamageDone[troopIndex] = null;
            }
        }
        PuzzleUI.ShowDamageEffect(this, nCombatDamageDone.ToArray(), -1);
        CheckEndGame();
    }

    /// <summary>
    /// Looks only at the front living troop. It returns true if that troop carries the hunter's
    /// mark and false as soon as that troop is found without it.
    /// </summary>
    public bool IsFirstTroopAffectedByHuntersMark()
    {
        for (int i = 0; i < Troops.Count; ++i)
        {
            if (Troops[i] != null)
            {
                PuzzleTroop troop = Troops[i];
                if (troop.GetHealth() > 0)
                {
                    if(troop.HasHuntersMark())
                    {
                        return true;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// True when the front living troop may take skull damage, meaning no restriction is set or the
    /// restriction points at that front slot. Returns false when no troop is alive or another slot
    /// is restricted.
    /// </summary>
    public bool IsFirstTroopEligibleForSkullDamage()
    {
        for (int i = 0; i < Troops.Count; ++i)
        {
            if (Troops[i] != null)
            {
                PuzzleTroop troop = Troops[i];
                if (troop.GetHealth() > 0)
                {
                    if(TroopTargetedForDamage == i || TroopTargetedForDamage == -1)
                    {
                        return true;
                    } else
                    {
                        break;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Applies a signed health change to each listed troop, running armor, barrier, submerge,
    /// faerie fire and spell-damage traits first, and returns the combat damage per troop index.
    /// Dead and -1 entries are skipped, and the returned list always has one entry per troop, all
    /// zero when there are no targets. bDelay holds the board while the damage's effects play; bUpdateDisplay
    /// updates each hit troop's health display.
    /// </summary>
    public List<int> AdjustHealth(int nAdjust, List<int> nTargetIndex = null, bool isAoEDamage = false, bool bTrueDamage = false, bool bSplashDamage = false, int nSplashDamageAmount = 1, bool forceDisplayUpdate = false, bool playAttackEffect = true, bool isSpellDamage = false, bool bSkullMatchDamage = false, PuzzleTroop pAdjustmentCause = null, bool bDelay = false, bool bUpdateDisplay = false)
    {
        int[] nCombatDamageDone = new int[Troops.Count];
        bool bDoEnemyFatalEffect = false;

        //Eg, Artemis's weapon: Damage only occurs if the first troop is chosen as the target.
        if (nTargetIndex == null)
        {
            // With no targets given, the restricted slot is taken if that troop is alive; when no
            // restriction is set, the first living troop is taken. A restricted slot whose troop
            // is dead yields no target, and the call returns all zeros.
            nTargetIndex = new List<int>();
            for (int i = 0; i < Troops.Count; ++i)
            {
                if (Troops[i] != null && Troops[i].Health > 0)
                {
                    if (TroopTargetedForDamage == -1 || TroopTargetedForDamage == i)
                    {
                        nTargetIndex.Add(i);
                        break;
                    }
                }
            }
        }

        // nCombatDamageMsgs drives the damage display and keeps null for untouched slots.
        // nCombatDamageDone2 is the per-slot damage that is returned, with 0 as its default.
        List<int?> nCombatDamageMsgs = new List<int?>();

        List<int> nCombatDamageDone2 = new List<int>();

        // initialize arrays to all zero
        for (int i = 0; i < Troops.Count; ++i)
        {
            nCombatDamageMsgs.Add(null);
            nCombatDamageDone2.Add(0);
        }

        if (nTargetIndex.Count == 0)
        {
            return nCombatDamageDone2;
        }

        // Kept so that each target starts from the same base amount. nAdjust itself is rewritten
        // for each troop by spell scaling and armor.
        int nOriginalDamage = nAdjust;

        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            if (nTargetIndex[i] == -1) //if this is an invalid index, continue
            {
                continue;
            }

            int thisTroopsDamageDone = 0;
            bool applyDamageReduction = false;
            // For splash damage, the first entry keeps the main amount and every later entry takes
            // nSplashDamageAmount instead. CharmTroops relies on this with a main amount of 0.
            if (bSplashDamage && i > 0)
            {
                nOriginalDamage = -nSplashDamageAmount;
            }

            PuzzleTroop pPuzzleTroop = Troops[nTargetIndex[i]];
            // A barrier blocks any damage, while submerged blocks only area damage. Either one
            // turns the armor and health changes below into 0, although the damage is still worked
            // out for the bookkeeping.
            bool troopHasBarrier = pPuzzleTroop.HasBarrier() && nOriginalDamage < 0;
            bool troopHasSubmerged = pPuzzleTroop.HasSubmerged() && nOriginalDamage < 0 && isAoEDamage;

            if (pPuzzleTroop.Health > 0)
            {
                // Faerie fire scales spell damage by 1.5 and rounds the result: -6 becomes -9. The
                // opposing player's spell-damage total gains the extra 3, then swaps the scaled 9
                // for whatever amount the received_spell_damage traits return. When the traits
                // leave the amount alone, the net credit is 3.
                if (isSpellDamage && nOriginalDamage < 0)
                {
                    nAdjust = Mathf.RoundToInt(nOriginalDamage * (pPuzzleTroop.HasFaerieFire() ? 1.5f : 1.0f));
                    GetOtherPlayer().m_nSpellDamageDone += Mathf.Abs(nAdjust - nOriginalDamage);
                    GetOtherPlayer().m_nSpellDamageDone -= Mathf.Abs(nAdjust);

                    // The traits may change both the damage amount and whether it counts as true
                    // damage.
                    TraitParams result = PuzzleUI.ActivateTraits("received_spell_damage", pPuzzleTroop, new TraitParams { nDamageAmount = Mathf.Abs(nAdjust), bTrueDamage = bTrueDamage, pPuzzleTroop = pPuzzleTroop });
                    nAdjust = -result.nDamageAmount;
                    bTrueDamage = result.bTrueDamage;

                    GetOtherPlayer().m_nSpellDamageDone += Mathf.Abs(nAdjust);
                }
                else
                {
                    nAdjust = nOriginalDamage;
                }

                int nCurrentArmor = pPuzzleTroop.Armor;
                bool bHasNoArmor = false;
                // DieOnHit removes all armor and then all health, and the damage counted is the
                // sum of the two.
                if (DieOnHit)
                {
                    thisTroopsDamageDone = thisTroopsDamageDone + pPuzzleTroop.Armor + pPuzzleTroop.Health;   //Since the troop will die from the attack, combat damage will be = to the health + armor of the troop

                    bHasNoArmor = pPuzzleTroop.AdjustArmor(-pPuzzleTroop.Armor, false, false, false, bSkullMatchDamage, pAdjustmentCause);
                    pPuzzleTroop.AdjustHealth(-pPuzzleTroop.Health, bHasNoArmor: bHasNoArmor, pAdjustmentCause: pAdjustmentCause);
                }
                else if (!bTrueDamage)
                {
                    // The armor cannot absorb the whole hit. All of the armor counts as damage,
                    // AdjustArmor receives the full hit, and the rest carries on to health. With
                    // armor 3 and a hit of -5, 3 is counted and nAdjust becomes -2.
                    if (nCurrentArmor + nAdjust <= 0)
                    {
                        thisTroopsDamageDone = thisTroopsDamageDone + pPuzzleTroop.Armor;   //Since the armor is healdout, the combat damage we have done includes pPuzzleTroop's armor

                        bHasNoArmor = pPuzzleTroop.AdjustArmor((troopHasBarrier || troopHasSubmerged) ? 0 : nAdjust, false, false, false, bSkullMatchDamage, pAdjustmentCause);
                        nAdjust += nCurrentArmor;
                        applyDamageReduction = true;
                    }
                    else
                    {
                        // The armor absorbs the whole hit. With armor 6 and a hit of -5, 5 is
                        // counted and nothing is left for health.
                        thisTroopsDamageDone = thisTroopsDamageDone + -nAdjust;    //Since all the damage is healed by the armor, the combat damage is the damage we are adjusting for

                        bHasNoArmor = pPuzzleTroop.AdjustArmor((troopHasBarrier || troopHasSubmerged) ? 0 : nAdjust, false, false, false, bSkullMatchDamage, pAdjustmentCause);
                        nAdjust = 0;
                    }
                }

                // Health damage counts only up to the troop's current health, so overkill is not
                // counted. Continuing the armor 3 example with a troop at 1 health, the total is 3
                // + 1 = 4.
                thisTroopsDamageDone = thisTroopsDamageDone + Mathf.Min(-nAdjust, pPuzzleTroop.GetHealth() > 0 ? pPuzzleTroop.GetHealth() : -nAdjust); // Max thisTroopsDamageDone is the original health (or the original nAdjust if the troop has < 0 health), so add the minimum of those two

                pPuzzleTroop.AdjustHealth((troopHasBarrier || troopHasSubmerged) ? 0 : nAdjust, false, forceDisplayUpdate, false, 0, bHasNoArmor, pAdjustmentCause, bSkullMatchDamage);
                if (bUpdateDisplay)
                    pPuzzleTroop.UpdateHealthDisplay();

                // Queues the shield-down sound when the armor was broken through and the troop is
                // still standing without a barrier or submerge protecting it.
                int totalHitPoints = pPuzzleTroop.Health + pPuzzleTroop.Armor;
                if (totalHitPoints > 0 && applyDamageReduction && !troopHasBarrier && !troopHasSubmerged)
                {
                    bDoEnemyFatalEffect = true;
                }

                // Protected troops still go through the damage math, but their shown and returned
                // damage is reset to 0. Then the submerged effect plays or the barrier is used up.
                if (thisTroopsDamageDone > 0)
                {
                    nCombatDamageDone[nTargetIndex[i]] = thisTroopsDamageDone;
                    nCombatDamageMsgs[nTargetIndex[i]] = thisTroopsDamageDone;
                    nCombatDamageDone2[nTargetIndex[i]] = thisTroopsDamageDone;

                    if (troopHasSubmerged)
                    {
                        // Noone should have gotten healed, so remove whatever we added
                        nCombatDamageMsgs[nTargetIndex[i]] = 0;
                        nCombatDamageDone2[nTargetIndex[i]] = 0;

                        pPuzzleTroop.PlaySubmergedAvoidDamageEffect(PlayerIndex, i);
                    }
                    else if (troopHasBarrier)
                    {
                        // Noone should have gotten healed, so remove whatever we added
                        nCombatDamageMsgs[nTargetIndex[i]] = 0;
                        nCombatDamageDone2[nTargetIndex[i]] = 0;

                        pPuzzleTroop.RemoveBarrier(true);
                    }
                }
                else if (totalHitPoints <= 0 && !forceDisplayUpdate && !playAttackEffect)
                {
                    // Covers a troop left at 0 hit points with no damage counted, no forced update
                    // and no attack effect: its display is refreshed here and a warning is logged.
                    pPuzzleTroop.UpdateHealthDisplay();
                    Debug.LogWarning("INVISIBLE TROOP DESTROYED");
                }
            }
        }

        // Splash damage anchors the damage display at the first target, and other damage passes
        // -1.
        if (playAttackEffect) {
            if(bSplashDamage) {
                PuzzleUI.ShowDamageEffect(this, nCombatDamageMsgs.ToArray(), nTargetIndex[0]);
            } else {
                PuzzleUI.ShowDamageEffect(this, nCombatDamageMsgs.ToArray(), -1);
            }
            PuzzleUI.ShowTroopAttack(this, nCombatDamageMsgs.ToIntArray());
        }

        // Holds the board for one second while the effects play.
        if (bDelay)
        {
            PuzzleUI.EffectsPlaying(1f);
        }

        if (bDoEnemyFatalEffect)
        {
            SoundManager.Inst.PlayByPath("Sounds/FX/ShieldDown");
        }

        return nCombatDamageDone2;
    }

    /// <summary>
    /// Offers the per-color mana counts to each living troop in slot order. PuzzleTroop.AdjustMana
    /// returns what it could not take, and that remainder goes to the next troop, so front troops
    /// fill first. For example, 5 red with the first red troop needing 3 leaves 2 for the next red
    /// troop. The amounts given are stored by color and slot, one mana effect is shown for each
    /// color that moved, and a no-mana sound plays when nothing was taken.
    /// </summary>
    public void AdjustMana(int[] nAdjust, int[] targetIndex, int[] bonusMana = null)
    {
        bool manaAdjusted = false;

        targetIndex = ValidateTargetArray(null).ToArray();
        int[][] nAdjusted = new int[(int)GemColor.Total][];
        for (int i = 0; i < (int)GemColor.Total; i += 1)
        {
            nAdjusted[i] = new int[(int)Player.Total];
        }

        bool[] wasBonusMana = new bool[(int)Player.Total];

        for (int i = 0; i < targetIndex.Length; ++i)
        {
            PuzzleTroop trp = Troops[targetIndex[i]];
            if (trp.Health > 0)
            {
                // Copy of the counts before this troop takes any, compared with the remainder to
                // find how much it took.
                var originalAdjust = new int[nAdjust.Length];
                System.Array.Copy(nAdjust, originalAdjust, nAdjust.Length);

                //sets nAdjust to the remainder after fitting into this trooper's mana spaces
                nAdjust = trp.AdjustMana(nAdjust);

                // If anything was added
                for (int color = 0; color < (int)GemColor.Total; color += 1)
                {
                    if (!GemColorFunctions.IsManaGemType((GemColor)color))
                    {
                        continue;
                    }

                    // Counted only when the troop uses that color and the remainder went down
                    // without going negative.
                    if(nAdjust[color] >= 0 && nAdjust[color] < originalAdjust[color] && trp.NeedsManaOfType((GemColor)color))
                    {
                        manaAdjusted = true;
                        nAdjusted[color][targetIndex[i]] = originalAdjust[color] - nAdjust[color];

                        if (bonusMana != null && bonusMana[color] > 0) {
                            wasBonusMana[targetIndex[i]] = true;
                            bonusMana[color] -= nAdjust[color];
                        }
                    }
                }
            }
        }

        // If anything was adjusted
        for (int color = 0; color < (int)GemColor.Total; color += 1) {
            if (!GemColorFunctions.IsManaGemType((GemColor)color)) {
                continue;
            }

            foreach(int value in nAdjusted[color]) {
                if(value != 0) {
                    PuzzleUI.ShowManaEffect(this, nAdjusted[color], (GemColor)color, wasBonusMana);
                    break;
                }
            }
        }

        if (!manaAdjusted)
        {
            SoundManager.Inst.PlayByPath("Sounds/FX/ManaNone");
        }
    }

    /// <summary>
    /// Applies a flat mana change to the targets (every living troop when the list is null).
    /// Returns the amount that could be removed: for each troop, the smaller of |nAmount| and its
    /// mana before the change. Draining 5 from troops holding 3 and 8 returns 3 + 5 = 8. With
    /// manaDrain set, immune troops are skipped and not counted.
    /// </summary>
    public int AdjustManaTotal(int nAmount, List<int> nTargetIndex = null, bool manaDrain = false)
    {
        int totalAdjusted = 0;
        nTargetIndex = ValidateTargetArray(nTargetIndex); //only add trops alive to the target array
        
        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            PuzzleTroop trp = Troops[nTargetIndex[i]];
            if (trp.GetHealth() > 0)
            {
                if(manaDrain && trp.IsImmuneToManaDrain())
                {
                    continue;
                }
                totalAdjusted += Mathf.Min(Mathf.Abs(nAmount), trp.GetMana());
                trp.AdjustManaTotal(nAmount);
            }
        }

        return totalAdjusted;
    }

    /// <summary>
    /// Falls back to the selected troop. The enchanted, submerged and blessed states are cleared
    /// before the cast_spell traits run. Mana is zeroed only after those traits, so they still see
    /// the full bar. The spell itself runs last through PuzzleUI.DoSpell, followed by a sound
    /// chosen by side.
    /// </summary>
    public void CastTroopSpell(PuzzleTroop pTroop = null, AISpellMove spellMove = null)
    {
        if (pTroop == null)
        {
            pTroop = SelectedTroop;
        }

        if (pTroop != null)
        {
            if (pTroop.IsHero) {
                HeroUsedWeapon = true;
            }
            if (pTroop.HasEnchanted())
            {
                pTroop.PopEnchanted();
                pTroop.RemoveEnchanted();
            }
            if (pTroop.HasSubmerged())
            {
                pTroop.RemoveSubmerged(false);
            }
            if (pTroop.HasBlessed())
            {
                pTroop.RemoveBlessed();
            }
        }

        PuzzleUI.ActivateTraits("cast_spell", pTroop);

        if (pTroop != null)
        {
            pTroop.SetMana(0);
        }

        PuzzleUI.DoSpell(this, pTroop, spellMove);
        SoundManager.Inst.PlayByPath(PlayerIndex == 0 ? "Sounds/FX/Spell" : "Sounds/FX/SpellEnemy");
    }

    /// <summary>
    /// First living troop by slot, or null when no troop is alive.
    /// </summary>
    public PuzzleTroop GetActiveTroop()
    {
        for (int i = 0; i < Troops.Count; ++i)
        {
            PuzzleTroop trp = Troops[i];
            if (trp != null && trp.Health > 0)
            {
                return trp;
            }
        }
        return null;
    }

    /// <summary>
    /// Last living troop by slot, or null when no troop is alive.
    /// </summary>
    public PuzzleTroop GetLastTroop()
    {
        for (int i = Troops.Count-1; i >= 0; --i)
        {
            PuzzleTroop trp = Troops[i];
            if (trp != null && trp.Health > 0)
            {
                return trp;
            }
        }
        return null;
    }

    /// <summary>
    /// For each living target on pTargetPlayer, a barrier absorbs the consume and is removed.
    /// Otherwise the target's immunities are reset and the devour traits run, unless the target is
    /// cursed. If the target is still not immune, the caster gains its armor, its health as max
    /// health, and its attack. The target is then hit for its health plus armor through its own
    /// player's AdjustHealth, and that amount is counted as this player's spell damage. The gains
    /// are read before that hit, so they match the target's values.
    /// </summary>
    public void Consume(int nCasterIndex, List<int> nTargetIndex, PuzzlePlayer pTargetPlayer)
    {
        PuzzleTroop pCaster = Troops[nCasterIndex];

        bool bConsumed = false;

        for (int nCurrentTarget = 0; nCurrentTarget < nTargetIndex.Count; ++nCurrentTarget)
        {
            PuzzleTroop pCurrTarget = pTargetPlayer.Troops[nTargetIndex[nCurrentTarget]];

            if (pCurrTarget.GetHealth() > 0)
            {
                if (pCurrTarget.HasBarrier())
                {
                    pCurrTarget.RemoveBarrier(true);
                }
                else
                {
                    pCurrTarget.MakeTraitImmunedToAll(false);
                    if (!pCurrTarget.HasCursed())
                    {
                        TraitParams T = new TraitParams();
                        T.sString = "devour";
                        TraitParams result = PuzzleUI.ActivateTraits("received_devour", pCurrTarget, T);
                        result = PuzzleUI.ActivateTraits("status_effect_received", pCurrTarget, T);
                    }

                    // Check after the trait activates to see if we're immune
                    if (!pCurrTarget.IsImmuneToDevour())
                    {
                        pCaster.AdjustArmor(pCurrTarget.GetArmor(), false, false, false, false, pCaster);

                        pCaster.AdjustMaxHealth(pCurrTarget.GetHealth(), pCaster);

                        pCaster.AdjustAttack(pCurrTarget.GetAttack(), false, pCaster);

                        // The devour stat counts enemies only, not allies that were consumed.
                        if(pCaster.GetPlayer() != pTargetPlayer)
                        {
                            pCaster.TroopStats.AddToStat(PuzzleTroop.TroopStatType.EnemiesDevoured, 1);
                        }

                        List<int> additionalTarget = new List<int>() { nTargetIndex[nCurrentTarget] };
                        // fake combat damage (use this trooper's armor + health)
                        bConsumed = true;
                        int fakeCombatDamage = pCurrTarget.GetHealth() + pCurrTarget.GetArmor();
                        m_nSpellDamageDone += fakeCombatDamage;
                        pTargetPlayer.AdjustHealth(-fakeCombatDamage, additionalTarget, false, false, false, 1, false, true, false, false, pCaster);

                        pCurrTarget.GetTroopCard().PlayConsumeEffect();
                    }
                }
            }
        }

        if (bConsumed)
        {
            SoundManager.Inst.PlayByPath("Sounds/FX/ConsumeEffect");
        }
    }

    /// <summary>
    /// Adjusts armor on the targets. A null list means every living troop, and each living target
    /// is changed. One buff or debuff sound plays according to the sign of nAmount, and zero plays
    /// no sound. AdjustSpellPower, AdjustAttack and AdjustRandomStat below follow the same pattern.
    /// </summary>
    public void AdjustArmor(int nAmount, List<int> nTargetIndex = null, bool bForcePlayEffect = false, PuzzleTroop pAdjustmentCause = null)
    {
        bool bPlayedSound = false;

        nTargetIndex = ValidateTargetArray(nTargetIndex); //only add trops alive to the target array

        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            PuzzleTroop trp = Troops[nTargetIndex[i]];
            if (trp.GetHealth() > 0)
            {                
                trp.AdjustArmor(nAmount, true, false, bForcePlayEffect, false, pAdjustmentCause);
                bPlayedSound = true;
            }
        }

        if (bPlayedSound)
        {
            if (nAmount > 0)
            {
                SoundManager.Inst.PlayByPath("Sounds/FX/Buff");
            }
            else if (nAmount < 0)
            {
                SoundManager.Inst.PlayByPath("Sounds/FX/Debuff");
            }
        }
    }

    /// <summary>
    /// Same pattern as AdjustArmor, for spell power.
    /// </summary>
    public void AdjustSpellPower(int nAmount, List<int> nTargetIndex = null, PuzzleTroop pAdjustmentCause = null)
    {
        bool bPlayedSound = false;

        nTargetIndex = ValidateTargetArray(nTargetIndex); //only add trops alive to the target array

        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            PuzzleTroop trp = Troops[nTargetIndex[i]];
            if (trp.GetHealth() > 0)
            {
                trp.AdjustSpellPower(nAmount, pAdjustmentCause);
                bPlayedSound = true;
            }
        }

        if (bPlayedSound)
        {
            if (nAmount > 0)
            {
                SoundManager.Inst.PlayByPath("Sounds/FX/Buff");
            }
            else if (nAmount < 0)
            {
                SoundManager.Inst.PlayByPath("Sounds/FX/Debuff");
            }
        }
    }

    /// <summary>
    /// Same pattern as AdjustArmor, for attack, with bForcePlayEffect passed through to each troop.
    /// </summary>
    public void AdjustAttack(int nAmount, List<int> nTargetIndex = null, bool bForcePlayEffect = false, PuzzleTroop pAdjustmentCause = null)
    {
        bool bPlayedSound = false;

        nTargetIndex = ValidateTargetArray(nTargetIndex); //only add trops alive to the target array

        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            PuzzleTroop trp = Troops[nTargetIndex[i]];
            if (trp.GetHealth() > 0)
            {
                trp.AdjustAttack(nAmount, bForcePlayEffect, pAdjustmentCause);
                bPlayedSound = true;
            }
        }

        if (bPlayedSound)
        {
            if (nAmount > 0)
            {
                SoundManager.Inst.PlayByPath("Sounds/FX/Buff");
            }
            else if (nAmount < 0)
            {
                SoundManager.Inst.PlayByPath("Sounds/FX/Debuff");
            }
        }
    }

    /// <summary>
    /// Same pattern as AdjustArmor. Each troop picks its own random stat to change.
    /// </summary>
    public void AdjustRandomStat(int nAmount, List<int> nTargetIndex = null, bool bForcePlayEffect = false, PuzzleTroop pTroopChangingStat = null)
    {
        bool bPlayedSound = false;

        nTargetIndex = ValidateTargetArray(nTargetIndex); //only add trops alive to the target array

        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            PuzzleTroop trp = Troops[nTargetIndex[i]];
            if (trp.GetHealth() > 0)
            {
                trp.AdjustRandomStat(nAmount, true, bForcePlayEffect, pTroopChangingStat);
                bPlayedSound = true;
            }
        }

        if (bPlayedSound)
        {
            if (nAmount > 0)
            {
                SoundManager.Inst.PlayByPath("Sounds/FX/Buff");
            }
            else if (nAmount < 0)
            {
                SoundManager.Inst.PlayByPath("Sounds/FX/Debuff");
            }
        }
    }

    //AoE spells do not effect submerged
    public void ManaBurn(int nAmount, bool isAoESpell, List<int> nTargetIndex = null, PuzzleTroop pBurnCause = null)
    {
        bool bBurned = false;
        nTargetIndex = ValidateTargetArray(nTargetIndex);
        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            PuzzleTroop target = Troops[nTargetIndex[i]];
            if (isAoESpell && target.HasSubmerged())
            {
                target.PlaySubmergedAvoidDamageEffect(PlayerIndex, i);
            }
            else
            {
                target.MakeTraitImmunedToAll(false);
                if (!target.HasCursed())
                {
                    TraitParams T = new TraitParams();
                    T.sString = "manaburn";
                    TraitParams result = PuzzleUI.ActivateTraits("received_mana_burn", target, T);
                    result = PuzzleUI.ActivateTraits("status_effect_received", target, T);
                }

                // Check after trait grants immunity
                if (target.GetHealth() > 0 && !target.IsImmuneToManaBurn())
                {
                    target.ManaBurn(nAmount, pBurnCause);
                    bBurned = true;
                }
            }
        }

        if (bBurned)
        {
            SoundManager.Inst.PlayByPath("Sounds/FX/ManaBurn");
        }
    }

    /// <summary>
    /// Total armor of the living troops. The list overloads below sum over the given slots and skip
    /// null entries.
    /// </summary>
    public int GetArmor()
    {
        int total = 0;
        foreach (PuzzleTroop trp in Troops)
        {
            if (trp.GetHealth() > 0)
            {
                total += trp.GetArmor();
            }
        }
        return total;
    }

    public int GetArmor(List<int> nTargetIndex)
    {
        int nTotal = 0;
        foreach (int i in nTargetIndex)
        {
            PuzzleTroop trp = Troops[i];
            if (trp != null && trp.GetHealth() > 0)
            {
                nTotal += trp.GetArmor();
            }
        }
        return nTotal;
    }

    public int GetSpellPower()
    {
        int total = 0;
        foreach (PuzzleTroop trp in Troops)
        {
            if (trp.GetHealth() > 0)
            {
                total += trp.GetSpellPower();
            }
        }
        return total;
    }

    public int GetSpellPower(List<int> nTargetIndex)
    {
        int nTotal = 0;
        foreach (int i in nTargetIndex)
        {
            PuzzleTroop trp = Troops[i];
            if (trp != null && trp.GetHealth() > 0)
            {
                nTotal += trp.GetSpellPower();
            }
        }
        return nTotal;
    }

    public int GetAttack()
    {
        int attack = 0;
        foreach (PuzzleTroop trp in Troops)
        {
            if (trp.GetHealth() > 0)
            {
                attack += trp.GetAttack();
            }
        }
        return attack;
    }

    public int GetAttack(List<int> nTargetIndex)
    {
        int nTotal = 0;
        foreach (int i in nTargetIndex)
        {
            PuzzleTroop trp = Troops[i];
            if (trp != null && trp.GetHealth() > 0)
            {
                nTotal += trp.GetAttack();
            }
        }
        return nTotal;
    }
    public int GetHealth(List<int> nTargetIndex)
    {
        int nTotal = 0;
        foreach (int i in nTargetIndex)
        {
            PuzzleTroop trp = Troops[i];
            if (trp != null && trp.GetHealth() > 0)
            {
                nTotal += trp.GetHealth();
            }
        }
        return nTotal;
    }

    /// <summary>
    /// Runs the reorder as a coroutine, so callers can wait on the returned Coroutine until every
    /// card's move animation has ended.
    /// </summary>
    public Coroutine MoveCombatOrder(int nAmount, List<int> nTargetIndex)
    {
        return StartCoroutine(MoveCombatOrderAsync(nAmount, nTargetIndex));
    }

    /// <summary>
    /// Moves each targeted troop nAmount slots, clamped to the line, by bubbling it one slot at a
    /// time so the troops in between shift one place the other way. Example: moving A at slot 0 by
    /// +2 in A,B,C,D gives B,C,A,D. A dead or missing target ends the coroutine at once.
    /// </summary>
    private IEnumerator MoveCombatOrderAsync(int nAmount, List<int> nTargetIndex)
    {
        PuzzleTroop curSelectedTroop = SelectedTroop;
        PuzzleTroop pTroopToMove = null;

        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            pTroopToMove = Troops[nTargetIndex[i]];

            //pTroopToMove should not be null
            if (pTroopToMove == null || pTroopToMove.GetHealth() <= 0 || pTroopToMove.IsDead)
            {
                yield break;
            }


            //get the index from where the object gets moved and calc where it should go
            int fromIndex = nTargetIndex[i];
            // The destination is worked out from fromIndex, the troop's current slot, plus
            // nAmount.
            int toIndex = Mathf.Clamp(fromIndex + nAmount, 0, (int)Player.Total - 1);

            //if no moving, don't move - return
            if (fromIndex == toIndex)
            {
                continue;
            }

            //get direction so we know where it's going and pass the rest off
            int dir = (nAmount < 0) ? -1 : 1;

            //update the indexes of the troops not being moved; the proper value for the indexes will be updated within the loop
            for (int j = fromIndex; j != toIndex; j += dir)
            {
                // Steps that would reach past the end of the list are skipped, so the troop stops
                // at the last occupied slot.
                int idx = j + dir;
                if (idx >= Troops.Count || idx < 0) { continue; }
                PuzzleTroop temp = Troops[idx];
                Troops[j] = temp;
                Troops[idx] = pTroopToMove;
            }
        }

        // Starts the move animations for the new order and points SelectedIndex back at the troop
        // that was selected before the move.
        List<Coroutine> aniCoroutines = UpdateTroopCombatOrder(curSelectedTroop);


        SoundManager.Inst.PlayByPath("Sounds/FX/Summoning");

        for (int i = 0; i < aniCoroutines.Count; ++i)
        {
            yield return aniCoroutines[i];
        }
    }

    /// <summary>
    /// Finds the first and last living troops and swaps them. Returns null without starting
    /// anything when fewer than two distinct living troops exist.
    /// </summary>
    public Coroutine SwapFirstLastTroopPositions()
    {
        PuzzleTroop[] swapTroops = new PuzzleTroop[2];

        for (int i = 0; i < Troops.Count; ++i)
        {
            if(Troops[i] == null || Troops[i].GetHealth() <= 0 || Troops[i].IsDead)
            {
                continue;
            }
            swapTroops[0] = Troops[i];
            break;
        }

        for (int i = Troops.Count -1; i >= 0; --i)
        {
            if (Troops[i] == null || Troops[i].GetHealth() <= 0 || Troops[i].IsDead)
            {
                continue;
            }
            swapTroops[1] = Troops[i];
            break;
        }

        if (swapTroops[0] == swapTroops[1] || swapTroops[0] == null || swapTroops[1] == null)
        {
            return null;
        }

        return StartCoroutine(SwapTroops(swapTroops[0], swapTroops[1]));
    }

    /// <summary>
    /// Uses each troop's stored index as its slot, so those indices must match the list positions
    /// when this runs.
    /// </summary>
    private IEnumerator SwapTroops(PuzzleTroop troopA, PuzzleTroop troopB)
    {
        PuzzleTroop curSelectedTroop = SelectedTroop;

        int aIndex = troopA.GetTroopIndex();
        int bIndex = troopB.GetTroopIndex();
        if (aIndex == bIndex)
        {
            yield break;
        }
        Troops[aIndex] = troopB;
        Troops[bIndex] = troopA;

        List<Coroutine> aniCoroutines = UpdateTroopCombatOrder(curSelectedTroop);

        SoundManager.Inst.PlayByPath("Sounds/FX/Summoning");

        for (int i = 0; i < aniCoroutines.Count; ++i)
        {
            yield return aniCoroutines[i];
        }
    }

    public Coroutine JumbleTroops()
    {
        return StartCoroutine(JumbleTroopsAsync());
    }

    /// <summary>
    /// Shuffles all troop cards, dead ones included, into new slots when at least two troops are
    /// valid targets. The permutation covers four slots and is reshuffled until at least one entry
    /// moves. The troop at list position i goes to slot newTroopIndicies[i].
    /// </summary>
    private IEnumerator JumbleTroopsAsync()
    {
        int aliveCount = 0;
        List<PuzzleTroop> puzzleTroops = new List<PuzzleTroop>();

        for (int i = 0; i < Troops.Count; i += 1)
        {
            puzzleTroops.Add(Troops[i]);
            if (Troops[i].IsValidTarget())
            {
                 ++aliveCount;
            }
        }

        if (aliveCount <= 1)
        {
            yield break;
        }

        List<int> newTroopIndicies = new List<int>() { 0, 1, 2, 3 };

        bool isValid = false;
        do 
        {
            newTroopIndicies.Shuffle();
            for (int j = 0; j < newTroopIndicies.Count; j += 1)
            {
                if (j != newTroopIndicies[j])
                {
                    isValid = true;
                    break;
                }
            }

        } while (!isValid);

        PuzzleTroop curSelectedTroop = SelectedTroop;

        for (int i = 0; i < puzzleTroops.Count; i += 1)
        {
            Troops[newTroopIndicies[i]] = puzzleTroops[i];
        }

        List<Coroutine> aniCoroutines = UpdateTroopCombatOrder(curSelectedTroop);

        SoundManager.Inst.PlayByPath("Sounds/FX/Summoning");

        for (int i = 0; i < aniCoroutines.Count; ++i)
        {
            yield return aniCoroutines[i];
        }
    }

    /// <summary>
    /// Starts a move animation for each troop toward its list position and collects the coroutines
    /// that PuzzleTroop.MoveCombatOrder returns. Then it finds curSelectedTroop in the new order
    /// and updates SelectedIndex; if that troop is not found, the index is left as it was.
    /// </summary>
    private List<Coroutine> UpdateTroopCombatOrder(PuzzleTroop curSelectedTroop)
    {
        List<Coroutine> aniCoroutines = new List<Coroutine>();

        for (int i = 0; i < Troops.Count; ++i)
        {
            PuzzleTroop pTroopShifted = Troops[i];
            if (pTroopShifted != null)
            {
                Coroutine singleAniCoroutine = pTroopShifted.MoveCombatOrder(i);
                if (singleAniCoroutine != null)
                {
                    aniCoroutines.Add(singleAniCoroutine);
                }
            }
        }

        for (int i = 0; i < Troops.Count; ++i)
        {
            if (Troops[i] == curSelectedTroop)
            {
                SelectedIndex = i;
                break;
            }
        }

        return aniCoroutines;
    }

    public bool HasExtraTurn()
    {
        return ExtraTurn;
    }

    public void GiveExtraTurn()
    {
        ExtraTurn = true;
    }

    /// <summary>
    /// Reads and clears the flag in one step, so each granted extra turn is used only once.
    /// </summary>
    public bool UseExtraTurn()
    {
        bool hasExtra = ExtraTurn;
        ExtraTurn = false;
        return hasExtra;
    }

    /// <summary>
    /// A living frozen troop denies the extra turn in three cases: it is the spell caster, the
    /// matched color is one it takes mana from, or the match is skull or doomskull and it is the
    /// front living troop. Each denying troop plays its frozen effect, one debuff sound follows,
    /// and the method returns false. With bPlayEffect false, it is a silent check.
    /// </summary>
    public bool IsEligibleForExtraTurn(GemColor nColor, int nSpellCasterIdx = -1, bool bPlayEffect = true)
    {
        bool bReturnVal = true;
        bool bPlayed = false;
        for (int i = 0; i < Troops.Count; ++i)
        {
            if (Troops[i].GetHealth() > 0 && Troops[i].HasFrozen())
            {
                // extra turn denied
                if((nSpellCasterIdx >= 0 && nSpellCasterIdx == i) || (nColor >= GemColor.Red && nColor < GemColor.Total && Troops[i].NeedsManaOfType(nColor)) || ((nColor >= GemColor.Red && (nColor == GemColor.Skull || nColor == GemColor.Doomskull) && i == GetActiveTroop().GetTroopIndex())))
                {
                    if (bPlayEffect)
                    {
                        //Frozen VFX
                        GetTroop(i).GetTroopCard().PlayFrozenEffect(true);
                    }
                    bPlayed = true;
                    bReturnVal = false;
                }
            }
        }
        if (bPlayed && bPlayEffect)
        {
            SoundManager.Inst.PlayByPath("Sounds/FX/Debuff");
        }

        return bReturnVal;
    }

    public void CauseStatusEffect(PuzzleTroop.StatusEffect statusEffect, int nAmount, List<int> nTargetIndex = null, PuzzleTroop pStatusEffectCause = null)
    {
        CauseStatusEffect(new PuzzleTroop.StatusEffect[1] {statusEffect}, nAmount, nTargetIndex, pStatusEffectCause);
    }
    /// <summary>
    /// Applies each listed effect, in order, to every living target.
    /// </summary>
    public void CauseStatusEffect(PuzzleTroop.StatusEffect[] statusEffect, int nAmount, List<int> nTargetIndex = null, PuzzleTroop pStatusEffectCause = null)
    {
        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            PuzzleTroop pPuzzleTroop = Troops[nTargetIndex[i]];
            if (pPuzzleTroop.GetHealth() > 0)
            {
                // For now, its okay for each troop to roll their own check
                for(int j = 0; j < statusEffect.Length; j++)
                {
                    pPuzzleTroop.CauseStatusEffect(statusEffect[j], nAmount, pStatusEffectCause);
                }
            }
        }
    }

    /// <summary>
    /// Draws up to numTroops distinct targets at random from a copy of nTargetIndex. A dead troop
    /// that is drawn is removed but does not use up a pick: with targets {0, 1, 2}, slot 1 dead and
    /// numTroops 2, both living troops are chosen. Every effect parsed from the effect string is
    /// then applied to each chosen troop with an amount of 2.
    /// </summary>
    public void InflictEffectOnRandomTroops(int numTroops, string effect, List<int> nTargetIndex = null, PuzzleTroop pEffectCause = null)
    {
        if(numTroops <= 0)
        {
            return;
        }

        List<int> possibleTargets = new List<int>(nTargetIndex);
        List<PuzzleTroop> troopsToAffect = new List<PuzzleTroop>();

        

        for(int i = 0; i < numTroops; ++i)
        {
            if(possibleTargets.Count <= 0)
            {
                break;
            }

            int targetIndex = UnityEngine.Random.Range(0, possibleTargets.Count);
            PuzzleTroop target = Troops[possibleTargets[targetIndex]];
            possibleTargets.RemoveAt(targetIndex);

            if(target != null && target.GetHealth() > 0)
            {
                troopsToAffect.Add(target);
            } else
            {
                --i;
            }
        }

        PuzzleTroop.StatusEffect[] results = PuzzleTroop.StringToStatusEffectEnum(effect);
        for (int i = 0; i < results.Length; ++i)
        {
            for (int j = 0; j < troopsToAffect.Count; ++j)
            {
                troopsToAffect[j].CauseStatusEffect(results[i], 2, pEffectCause);
            }
        }
    }

    /// <summary>
    /// Passes effectsThatApplied to each living troop's own status-effect processing.
    /// </summary>
    public void DoStatusEffects(AppliedEffects effectsThatApplied)
    {
        foreach (PuzzleTroop trp in Troops)
        {
            if (trp.Health > 0)
            {
                trp.DoStatusEffects(effectsThatApplied);
            }
        }
    }

    /// <summary>
    /// Runs status_effect_received with "lethaldamage" on each living target first, so traits can
    /// grant immunity, then keeps only the targets that are still not immune.
    /// </summary>
    public List<int> GetLethalDamageImmuneFilteredTargetList(List<int> nTargetIndex)
    {
        List<int> nFilteredTargetIndex = new List<int>();

        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            PuzzleTroop pTroop = Troops[nTargetIndex[i]];
            if (pTroop != null && pTroop.GetHealth() > 0)
            {
                TraitParams results = PuzzleUI.ActivateTraits("status_effect_received", pTroop, new TraitParams() { sString = "lethaldamage" });
                if (!pTroop.IsImmuneToLethalDamage())
                {
                    nFilteredTargetIndex.Add(nTargetIndex[i]);
                }
            }
        }

        return nFilteredTargetIndex;
    }

    /// <summary>
    /// Scores each living troop that can cast, using the spell's usefulness and the troop's own
    /// adjustment, and keeps the highest positive score. It then casts with that score as a percent
    /// chance. Random.Range(0, 100) yields 0 to 99, so a score of 30 casts on 30 of 100 rolls and a
    /// score of 100 or more always casts. Returns whether a spell was cast.
    /// </summary>
    public bool DoAISpellV1()
    {
        int maxSpellCastValue = 0;
        PuzzleTroop pBestTroop = null;
        foreach (PuzzleTroop troop in Troops)
        {
            if (troop.Health <= 0 || !troop.CanCastSpell())
            {
                continue;
            }
            int spellCastValue = PuzzleSpell.GetSpellUsefulness(this, troop);
            spellCastValue = troop.GetAdjustedSpellCastValue(spellCastValue);
            if (spellCastValue > maxSpellCastValue)
            {
                maxSpellCastValue = spellCastValue;
                pBestTroop = troop;
            }
        }

        if (maxSpellCastValue > 0 && maxSpellCastValue > Random.Range(0, 100))
        {
            pBestTroop.AICastSpell();

            return true;
        }

        return false;
    }

    /// <summary>
    /// Resets every troop's ManaAdded flag, which AddedManaOfType reads for living troops of a
    /// given color.
    /// </summary>
    public void ClearManaAdded()
    {
        foreach (PuzzleTroop troop in Troops)
        {
            troop.ManaAdded = false;
        }
    }
    public bool AddedManaOfType(GemColor color)
    {
        foreach (PuzzleTroop troop in Troops)
        {
            if (troop.GetHealth() > 0 && troop.NeedsManaOfType(color) && troop.ManaAdded)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// True when a living troop of this color is below its mana requirement. HeroNeedsManaOfType
    /// applies the same test to heroes only.
    /// </summary>
    public bool NeedsManaOftype(GemColor color)
    {
        foreach (PuzzleTroop troop in Troops)
        {
            if (troop.GetHealth() > 0 && troop.GetMana() < troop.GetManaRequired() && troop.NeedsManaOfType(color))
            {
                return true;
            }
        }
        return false;
    }
    public bool HeroNeedsManaOfType(GemColor color)
    {
        foreach (PuzzleTroop troop in Troops)
        {
            if (troop.IsHero && 0 < troop.GetHealth() && troop.GetMana() < troop.GetManaRequired() && troop.NeedsManaOfType(color))
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// The weapon comes from the shared hero progress (the PvP progress for player 1), and only
    /// when a hero is on this side.
    /// </summary>
    public Weapon GetHeroWeapon()
    {
        Weapon weapon = null;
        foreach (PuzzleTroop troop in Troops)
        {
            if (troop.IsHero)
            {
                GWHeroDataProgress heroData = PlayerIndex == 1 ? GWHeroDataProgress.PvPHeroProgress : GWHeroDataProgress.HeroProgress;
                weapon = heroData.GetWeapon(false);
                break;
            }
        }

        return weapon;
    }

    /// <summary>
    /// Returns 0 when there is no user data; otherwise returns the user's rank for the team's
    /// banner.
    /// </summary>
    public int GetKingdomRank()
    {
        if(UserData == null)
        {
            return 0;
        }

        return UserData.GetKingdomRank(Team.Banner);
    }

    /// <summary>
    /// Returns the highest need weight among living troops that use this color. A troop below 10
    /// percent full weighs 0.5, a troop from 10 up to 100 percent weighs (25 + 0.75 × percent) /
    /// 100, and a full troop weighs 0. A troop at 40 percent weighs (25 + 30) / 100 = 0.55.
    /// Treasure mode and a missing board give 0.
    /// </summary>
    public float GetManaWeight(GemColor color)
    {
        if (PuzzleUI == null || PuzzleUI.IsTreasureMode)
        {
            return 0.0f;
        }

        float maxMana = 0.0f;
        foreach (PuzzleTroop troop in Troops)
        {
            if (troop.GetHealth() <= 0)
                continue;

            if (troop.NeedsManaOfType(color))
            {
                float manaWeight = (100.0f - troop.GetManaPercentage()) / 100.0f;
                float manaPercent = troop.GetManaPercentage();
                if (manaPercent >= 100)
                {
                    manaWeight = 0;
                } else if (manaPercent < 10)
                {
                    manaWeight = 0.5f;
                } else
                {
                    manaWeight = (25 + manaPercent * 0.75f) / 100;
                }
                
                if (manaWeight > maxMana)
                {
                    maxMana = manaWeight;
                }
            }
        }
        return maxMana;
    }

    /// <summary>
    /// Returns Vector3.zero for a slot outside the list.
    /// </summary>
    public Vector3 GetTroopPos(int index)
    {
        if (index >= 0 && index < Troops.Count)
        {
            return Troops[index].EffectsPosition;
        }
        return Vector3.zero;
    }
    public void UpdateTroopHealthDisplay(int nIndex)
    {
        Troops[nIndex].UpdateHealthDisplay();
    }
    public void UpdateTroopManaDisplay(int nIndex)
    {
        Troops[nIndex].UpdateManaDisplay();
    }

    /// <summary>
    /// Health-based count of every troop at 0 or less, placeholders included.
    /// </summary>
    public int GetTroopsLost()
    {
        int nTroopsLost = 0;
        foreach (PuzzleTroop troop in Troops)
        {
            if (troop.GetHealth() <= 0)
            {
                nTroopsLost += 1;
            }
        }
        return nTroopsLost;
    }

    public int GetNumberOfDamagedTroops()
    {
        int damagedTroopCount = 0;
        foreach (PuzzleTroop troop in Troops)
        {
            if (troop.GetHealth() > 0 && troop.GetHealth() < troop.GetMaxHealth() )
            {
                damagedTroopCount += 1;
            }
        }
        return damagedTroopCount;
    }

    /// <summary>
    /// AllTroops counts living troops. FullHealth counts troops with Health equal to HealthMax, and
    /// FullMana counts troops with Mana equal to ManaRequired.
    /// </summary>
    public int GetTroopsAlive(TroopOptions nOption = TroopOptions.AllTroops)
    {
        int nTroopsAlive = 0;
        foreach (PuzzleTroop troop in Troops)
        {
            if (nOption == TroopOptions.AllTroops && troop.Health > 0)
            {
                ++nTroopsAlive;
            }
            else if (nOption == TroopOptions.FullHealth && troop.Health == troop.HealthMax)
            {
                ++nTroopsAlive;
            }
            else if (nOption == TroopOptions.FullMana && troop.Mana == troop.ManaRequired)
            {
                ++nTroopsAlive;
            }
        }
        return nTroopsAlive;
    }

    /// <summary>
    /// True when at least one living troop is not stealthed.
    /// </summary>
    public bool HasTroopsWithoutStealth()
    {
        for (int i = 0; i < Troops.Count; ++i)
        {
            PuzzleTroop trp = Troops[i];
            if (trp != null && trp.GetHealth() > 0 && !trp.IsTraitStealth())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Marks this player dead and reports the result only when no troop has health above 0. It
    /// never clears Dead; Summon does that when a troop is brought back.
    /// </summary>
    public void CheckEndGame()
    {
        bool bDead = true;
        foreach (PuzzleTroop trp in Troops)
        {
            if (trp.GetHealth() > 0)
            {
                bDead = false;
                break;
            }
        }

        if (bDead)
        {
            Dead = bDead;
            PuzzleUI.MarkGameResults(PlayerIndex);
        }
    }

    public bool IsDead()
    {
        return Dead;
    }

    public void SetWaitingForTargetTroop(bool bWaiting)
    {
        WaitingForTargetTroop = bWaiting;
    }

    public void SetCannotSelectTroopOfIndex(int nCannotSelectIndex)
    {
        CannotSelectTroopOfIndex = nCannotSelectIndex;
    }

    /// <summary>
    /// Picks uniformly from living slots other than nIgnoreIndex. When nIgnoreIndex was the only
    /// living troop, the fallback still returns it, because the fallback loop does not skip
    /// nIgnoreIndex. Returns int.MinValue when nothing is alive.
    /// </summary>
    public int GetRandomTroopIndex(int nIgnoreIndex = -1, bool bExcludeStealth = false)
    {
        List<int> validTargetIndexList = new List<int>();
        for (int troopIndex = 0; troopIndex < Troops.Count; troopIndex += 1)
        {
            PuzzleTroop troop = Troops[troopIndex];

            //get the list of valid targets
            if (troop.GetHealth() > 0 && (troopIndex != nIgnoreIndex) &&
                !(bExcludeStealth && troop.IsTraitStealth() && GetTroopsAlive() != 1)) //C) If we have to exclude stealth targets, check if we have anything else alive. If all we have is a Stealth'd troop, ignore the stealth state
            {
                validTargetIndexList.Add(troopIndex);
            }

            //A) If we have to exclude stealth targets, exclude all of them from the valid target list
            //B) If we have to exclude stealth targets, remove stealth from all of them for the valid target list
            if (bExcludeStealth && troop.IsTraitStealth())
            {
                troop.ShowStealthEffect(0f);
            }
        }

        //D) ensure a valid target index, even if all we have are stealthed troops
        if (GetTroopsAlive() > 0 && validTargetIndexList.Count == 0)
        {
            for (int i = 0; i < Troops.Count; i += 1)
            {
                if (Troops[i].GetHealth() > 0)
                {
                    validTargetIndexList.Add(i);
                    break;
                }
            }
        }

        //select a random target index.  
        //if there are none, 'int.MinValue'
        //D) returns an index regardless of stealth status, because D) ensures the list has at least 1 valid target
        return validTargetIndexList.Count > 0 ? validTargetIndexList[Random.Range(0, validTargetIndexList.Count)] : int.MinValue;
    }

    /// <summary>
    /// Counts living targets that carry any status effect. The Count helpers below follow the same
    /// shape, counting or summing over the living troops in the given slots.
    /// </summary>
    public int CountStatusEffects(List<int> nTargetIndex)
    {
        int nCount = 0;

        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            PuzzleTroop trp = Troops[nTargetIndex[i]];

            if (trp.GetHealth() > 0 && trp.HasStatusEffect())
            {
                nCount++;
            }
        }
        return nCount;
    }

    public int CountSpecificStatusEffects(List<int> nTargetIndex, PuzzleTroop.StatusEffect effect)
    {
        int nCount = 0;
        PuzzleTroop currTarget = null;

        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            currTarget = Troops[nTargetIndex[i]];

            if (currTarget.GetHealth() > 0 && currTarget.HasStatusEffect(effect))
            {
                nCount++;
            }
        }
        return nCount;
    }

    public int CountEntangle(List<int> nTargetIndex)
    {
        int nCount = 0;

        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            PuzzleTroop trp = Troops[nTargetIndex[i]];

            if (trp.GetHealth() > 0 && trp.HasEntangle())
            {
                nCount++;
            }
        }
        return nCount;
    }

    /// <summary>
    /// With countDrainableMana set, troops immune to mana drain add nothing.
    /// </summary>
    public int CountMana(List<int> nTargetIndex, bool countDrainableMana = false)
    {
        int nCount = 0;

        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            PuzzleTroop trp = Troops[nTargetIndex[i]];

            if (trp.GetHealth() > 0)
            {
                if(!countDrainableMana || !trp.IsImmuneToManaDrain())
                {
                    nCount += trp.GetMana();
                }
                
            }
        }
        return nCount;
    }

    public int CountManaCost(List<int> nTargetIndex)
    {
        int nCount = 0;

        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            PuzzleTroop trp = Troops[nTargetIndex[i]];

            if (trp.GetHealth() > 0)
            {
                nCount += trp.GetManaRequired();
            }
        }
        return nCount;
    }

    /// <summary>
    /// A null list means every troop. In both cases only living troops at or above their mana
    /// requirement are counted.
    /// </summary>
    public int CountFullMana(List<int> nTargetIndex = null)
    {
        int nCount = 0;

        if (nTargetIndex == null)
        {
            foreach (PuzzleTroop trp in Troops)
            {
                if (trp.GetHealth() > 0 && trp.GetMana() >= trp.GetManaRequired())
                {
                    nCount++;
                }
            }
            return nCount;
        }
        else
        {
            for (int i = 0; i < nTargetIndex.Count; ++i)
            {
                PuzzleTroop trp = Troops[nTargetIndex[i]];

                if (trp.GetHealth() > 0 && trp.GetMana() >= trp.GetManaRequired())
                {
                    nCount++;
                }
            }
            return nCount;
        }
    }

    public int CountLife(List<int> nTargetIndex)
    {
        int nCount = 0;

        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            PuzzleTroop trp = Troops[nTargetIndex[i]];

            if (trp.GetHealth() > 0)
            {
                nCount += trp.GetHealth();
            }
        }
        return nCount;
    }

    public int CountAttack(List<int> nTargetIndex)
    {
        int nCount = 0;

        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            PuzzleTroop trp = Troops[nTargetIndex[i]];

            if (trp.GetHealth() > 0)
            {
                nCount += trp.GetAttack();
            }
        }
        return nCount;
    }

    /// <summary>
    /// Missing health is max health minus current health: a troop at 6 of 10 adds 4.
    /// </summary>
    public int CountMissingHealth(List<int> nTargetIndex)
    {
        int nCount = 0;

        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            PuzzleTroop trp = Troops[nTargetIndex[i]];

            if (trp.GetHealth() > 0)
            {
                nCount += trp.GetMaxHealth() - trp.GetHealth();
            }
        }
        return nCount;
    }


    public int CountArmor(List<int> nTargetIndex)
    {
        int nCount = 0;

        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            PuzzleTroop trp = Troops[nTargetIndex[i]];

            if (trp != null && trp.GetHealth() > 0)
            {
                nCount += trp.GetArmor();
            }
        }
        return nCount;
    }

    public int CountSpellPower(List<int> nTargetIndex)
    {
        int nCount = 0;

        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            PuzzleTroop trp = Troops[nTargetIndex[i]];

            if (trp.GetHealth() > 0)
            {
                nCount += trp.GetSpellPower();
            }
        }
        return nCount;
    }

    /// <summary>
    /// Adds the armor, attack and health of each living target into one sum.
    /// </summary>
    public int CountAttackArmorLife(List<int> nTargetIndex)
    {
        int nCount = 0;

        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            PuzzleTroop trp = Troops[nTargetIndex[i]];

            if (trp != null && trp.GetHealth() > 0)
            {
                nCount += trp.GetArmor();
                nCount += trp.GetAttack();
                nCount += trp.GetHealth();
            }
        }
        return nCount;
    }

    /// <summary>
    /// Counts living targets of the given troop type. CountArmyKingdom and CountArmyColor below
    /// count by kingdom id and by mana color.
    /// </summary>
    public int CountArmyType(List<int> nTargetIndex, string troopType)
    {
        int counter = 0;
        for (int i = 0; i < nTargetIndex.Count; i++)
        {
            PuzzleTroop trp = Troops[nTargetIndex[i]];

            if (trp.GetHealth() > 0)
            {
                if (trp.IsTroopType(troopType))
                {
                    counter++;
                }
            }
        }

        return counter;
    }

    public int CountArmyKingdom(List<int> nTargetIndex, int kid)
    {
        int counter = 0;
        for (int i = 0; i < nTargetIndex.Count; i++)
        {
            PuzzleTroop trp = Troops[nTargetIndex[i]];

            if (trp.GetHealth() > 0)
            {
                if (trp.IsFromKingdom(kid))
                {
                    counter++;
                }
            }
        }

        return counter;
    }

    public int CountArmyColor(List<int> nTargetIndex, GemColor col)
    {
        int counter = 0;
        for (int i = 0; i < nTargetIndex.Count; i++)
        {
            PuzzleTroop trp = Troops[nTargetIndex[i]];

            if (trp.GetHealth() > 0)
            {
                if (trp.NeedsManaOfType(col))
                {
                    counter++;
                }
            }
        }

        return counter;
    }

    /// <summary>
    /// A null list here means only the front living troop, because ValidateTargetArray receives
    /// addAllTroops false. The array overload below checks every living troop instead.
    /// </summary>
    public bool HasStatusEffect(List<int> nTargetIndex, PuzzleTroop.StatusEffect statusEffect)
    {
        nTargetIndex = ValidateTargetArray(nTargetIndex, false);
        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            PuzzleTroop trp = GetTroop(nTargetIndex[i]);

            if (trp.GetHealth() > 0 && trp.HasStatusEffect(statusEffect))
            {
                return true;
            }
        }
        return false;
    }

    public bool HasStatusEffect(List<int> nTargetIndex)
    {
        nTargetIndex = ValidateTargetArray(nTargetIndex, false);
        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            PuzzleTroop trp = GetTroop(nTargetIndex[i]);

            if (trp.GetHealth() > 0 && trp.HasStatusEffect())
            {
                return true;
            }
        }
        return false;
    }

    public bool HasStatusEffect(PuzzleTroop.StatusEffect statusEffect)
    {
        return HasStatusEffect(new PuzzleTroop.StatusEffect[1] { statusEffect });
    }

    public bool HasStatusEffect(PuzzleTroop.StatusEffect[] statusEffects)
    {
        List<int> nTargetIndex = ValidateTargetArray(null);
        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            PuzzleTroop trp = GetTroop(nTargetIndex[i]);

            if (trp.GetHealth() > 0 && trp.HasStatusEffect(statusEffects))
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Percentage tests. They return true when any living target is on the given side of
    /// fPercentage, with equality included.
    /// </summary>
    public bool HasHealthPercentageLessOrEqual(List<int> nTargetIndex, float fPercentage)
    {
        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            PuzzleTroop trp = GetTroop(nTargetIndex[i]);

            if (trp.GetHealth() > 0 && trp.GetHealthPercentage() <= fPercentage)
            {
                return true;
            }
        }
        return false;
    }
    public bool HasHealthPercentageGreaterOrEqual(List<int> nTargetIndex, float fPercentage)
    {
        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            PuzzleTroop trp = GetTroop(nTargetIndex[i]);

            if (trp.GetHealth() > 0 && trp.GetHealthPercentage() >= fPercentage)
            {
                return true;
            }
        }
        return false;
    }

    public bool HasManaPercentageLessOrEqual(List<int> nTargetIndex, float fPercentage)
    {
        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            PuzzleTroop trp = GetTroop(nTargetIndex[i]);

            if (trp.GetHealth() > 0 && trp.GetManaPercentage() <= fPercentage)
            {
                return true;
            }
        }
        return false;
    }

    public bool HasManaPercentageGreaterOrEqual(List<int> nTargetIndex, float fPercentage)
    {
        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            PuzzleTroop trp = GetTroop(nTargetIndex[i]);

            if (trp.GetHealth() > 0 && trp.GetManaPercentage() >= fPercentage)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True when the first living troop's own index is in the list. Only that troop is checked.
    /// </summary>
    public bool IsFrontTroop(List<int> nTargetIndex)
    {
        foreach (PuzzleTroop trp in Troops)
        {
            if (trp.GetHealth() > 0)
            {
                for (int i = 0; i < nTargetIndex.Count; ++i)
                {
                    if (trp.GetTroopIndex() == nTargetIndex[i])
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        return false;
    }

    public bool IsTroopColor(List<int> nTargetIndex, GemColor color)
    {
        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            PuzzleTroop trp = Troops[nTargetIndex[i]];

            if (trp.GetHealth() > 0 && trp.NeedsManaOfType(color))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Fixed thresholds: an attack of 10 or more counts as strong, and health of 15 or more counts
    /// as healthy.
    /// </summary>
    public bool IsStrong(List<int> nTargetIndex)
    {
        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            PuzzleTroop trp = Troops[nTargetIndex[i]];

            if (trp.GetHealth() > 0 && trp.GetAttack() >= 10)
            {
                return true;
            }
        }
        return false;
    }
    public bool IsHealthy(List<int> nTargetIndex)
    {
        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            PuzzleTroop trp = Troops[nTargetIndex[i]];

            if (trp.GetHealth() >= 15)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Skips indices past the end of the list before reading them.
    /// </summary>
    public bool IsTroopType(List<int> nTargetIndex, string troopType)
    {
        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            if (nTargetIndex[i] >= Troops.Count)
            {
                continue;
            }

            PuzzleTroop trp = Troops[nTargetIndex[i]];

            if (trp != null && trp.GetHealth() > 0 && trp.IsTroopType(troopType))
            {
                return true;
            }
        }
        return false;
    }

    public bool HasTroopType(string troopType)
    {
        for (int i = 0; i < Troops.Count; i += 1)
        {
            PuzzleTroop trp = Troops[i];
            if (trp != null && trp.GetHealth() > 0 && trp.IsTroopType(troopType))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A null list means every living troop. Each living target that has status effects loses them
    /// and plays a cleanse effect if it has a card.
    /// </summary>
    public void RemoveStatusEffects(List<int> nTargetIndex = null)
    {
        if (nTargetIndex == null)
        {
            nTargetIndex = new List<int>();
            for (int i = 0; i < Troops.Count; ++i)
            {
                if (Troops[i].GetHealth() > 0)
                {
                    nTargetIndex.Add(i);
                }
            }
        }

        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            PuzzleTroop trp = Troops[nTargetIndex[i]];
            if (trp.GetHealth() > 0 && trp.HasStatusEffect())
            {
                trp.RemoveStatusEffects();

                TroopCardPuzzle pTroopCard = trp.GetTroopCard();
                if (pTroopCard != null)
                {
                    pTroopCard.PlayCleanseEffect();
                }
            }
        }    
    }

    /// <summary>
    /// Ignores indices outside the list and dead troops.
    /// </summary>
    public void AddToStatForTroop(int nTroopIndex, PuzzleTroop.TroopStatType stat, int nAmount)
    {
        List<PuzzleTroop> aryTroops = GetTroops();
        if (aryTroops != null && nTroopIndex >= 0 && nTroopIndex < aryTroops.Count)
        {
            PuzzleTroop troop = aryTroops[nTroopIndex];
            if (troop.Health > 0)
            {
                troop.TroopStats.AddToStat(stat, nAmount);
            }
        }
    }

    /// <summary>
    /// Adds each troop's starting health, max health, magic, armor and attack to its stats, dead
    /// troops included.
    /// </summary>
    public void RecordStartBattleStats()
    {
        List<PuzzleTroop> aryTroops = GetTroops();

        foreach(PuzzleTroop troop in aryTroops)
        {
            troop.TroopStats.AddToStat(PuzzleTroop.TroopStatType.StartBattleHealth, troop.GetHealth());
            troop.TroopStats.AddToStat(PuzzleTroop.TroopStatType.StartBattleMaxHealth, troop.GetMaxHealth());
            troop.TroopStats.AddToStat(PuzzleTroop.TroopStatType.StartBattleMagic, troop.GetSpellPower());
            troop.TroopStats.AddToStat(PuzzleTroop.TroopStatType.StartBattleArmor, troop.GetArmor());
            troop.TroopStats.AddToStat(PuzzleTroop.TroopStatType.StartBattleAttack, troop.GetAttack());
        }
    }

    /// <summary>
    /// Same as RemoveStatusEffects, but only for positive status effects.
    /// </summary>
    public void RemovePositiveStatusEffects(List<int> nTargetIndex = null)
    {
        if (nTargetIndex == null)
        {
            nTargetIndex = new List<int>();
            for (int i = 0; i < Troops.Count; ++i)
            {
                if (Troops[i].GetHealth() > 0)
                {
                    nTargetIndex.Add(i);
                }
            }
        }

        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            PuzzleTroop trp = Troops[nTargetIndex[i]];
            if (trp.GetHealth() > 0 && trp.HasPositiveStatusEffect())
            {
                trp.RemovePositiveStatusEffects();

                TroopCardPuzzle pTroopCard = trp.GetTroopCard();
                if (pTroopCard != null)
                {
                    pTroopCard.PlayCleanseEffect();
                }
            }
        }
    }

    /// <summary>
    /// Returns the living troops at the given slots, in list order. The More and Less helpers below
    /// return true when any of them is strictly above or below the threshold, and false when none
    /// are.
    /// </summary>
    public List<PuzzleTroop> GetTargetedTroops(List<int> nTargetIndex)
    {
        List<PuzzleTroop> troopList = new List<PuzzleTroop>();
        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            PuzzleTroop target = Troops[nTargetIndex[i]];
            if (target != null && target.GetHealth() > 0)
            {
                troopList.Add(target);
            }
        }
        return troopList;
    }

    public bool MoreAttackOnTarget(int attack, List<int> nTargetIndex = null)
    {
        List<PuzzleTroop> troopList = GetTargetedTroops(nTargetIndex);
        for (int i = 0; i < troopList.Count; i++)
        {
            if (troopList[i].GetAttack() > attack)
            {
                return true;
            }
        }

        return false;
    }

    public bool LessAttackOnTarget(int attack, List<int> nTargetIndex = null)
    {
        List<PuzzleTroop> troopList = GetTargetedTroops(nTargetIndex);
        for (int i = 0; i < troopList.Count; i++)
        {
            if (troopList[i].GetAttack() < attack)
            {
                return true;
            }
        }

        return false;
    }

    public bool MoreArmorOnTarget(int armor, List<int> nTargetIndex = null)
    {
        List<PuzzleTroop> troopList = GetTargetedTroops(nTargetIndex);
        for (int i = 0; i < troopList.Count; i++)
        {
            if (troopList[i].GetArmor() > armor)
            {
                return true;
            }
        }

        return false;
    }

    public bool LessArmorOnTarget(int armor, List<int> nTargetIndex = null)
    {
        List<PuzzleTroop> troopList = GetTargetedTroops(nTargetIndex);
        for (int i = 0; i < troopList.Count; i++)
        {
            if (troopList[i].GetArmor() < armor)
            {
                return true;
            }
        }

        return false;
    }

    public bool MoreLifeOnTarget(int life, List<int> nTargetIndex = null)
    {
        List<PuzzleTroop> troopList = GetTargetedTroops(nTargetIndex);
        for (int i = 0; i < troopList.Count; i++)
        {
            if (troopList[i].GetHealth() > life)
            {
                return true;
            }
        }

        return false;
    }

    public bool LessLifeOnTarget(int life, List<int> nTargetIndex = null)
    {
        List<PuzzleTroop> troopList = GetTargetedTroops(nTargetIndex);
        for (int i = 0; i < troopList.Count; i++)
        {
            if (troopList[i].GetHealth() < life)
            {
                return true;
            }
        }

        return false;
    }

    public bool MoreMagicOnTarget(int magic, List<int> nTargetIndex = null)
    {
        List<PuzzleTroop> troopList = GetTargetedTroops(nTargetIndex);
        for (int i = 0; i < troopList.Count; i++)
        {
            if (troopList[i].GetSpellPower() > magic)
            {
                return true;
            }
        }

        return false;
    }

    public bool LessMagicOnTarget(int magic, List<int> nTargetIndex = null)
    {
        List<PuzzleTroop> troopList = GetTargetedTroops(nTargetIndex);
        for (int i = 0; i < troopList.Count; i++)
        {
            if (troopList[i].GetSpellPower() < magic)
            {
                return true;
            }
        }

        return false;
    }

    public bool MoreManaOnTarget(int mana, List<int> nTargetIndex = null)
    {
        List<PuzzleTroop> troopList = GetTargetedTroops(nTargetIndex);
        for (int i = 0; i < troopList.Count; i++)
        {
            if (troopList[i].GetMana() > mana)
            {
                return true;
            }
        }

        return false;
    }

    public bool LessManaOnTarget(int mana, List<int> nTargetIndex = null)
    {
        List<PuzzleTroop> troopList = GetTargetedTroops(nTargetIndex);
        for (int i = 0; i < troopList.Count; i++)
        {
            if (troopList[i].GetMana() < mana)
            {
                return true;
            }
        }

        return false;
    }
    /// <summary>
    /// Disables the troop's associated traits with string.Empty as the exception, the same call
    /// TroopDied makes after the death event.
    /// </summary>
    public void TroopRemoved(int nIndex)
    {
        Troops[nIndex].DisableAssociatedTraitsExceptFor(string.Empty);
    }
    /// <summary>
    /// Credits the kill to the other player, using a hero's weapon override id instead of the troop
    /// id. It then shakes the screen, shows the death effect, runs OnDeath, disables every trait
    /// but the death ones, runs the death traits, and raises OnTroopDied.
    /// </summary>
    public void TroopDied(PuzzleTroop troop, bool ignoreOnDeathEffects = false)
    {
        //the event may be called more than 1 time, so ignore redundant calls
        if (troop.IsDead)
        {
            return;
        }

        //first set the 'isDead' flag.  this prevents us entering this function twice on accident; however tho it still may be called multiple times
        troop.IsDead = true;

        //if we don't call the global on-death effects we're done here
        if (ignoreOnDeathEffects)
        {
            return;
        }

        PuzzleUI.GetOtherPlayer(troop.PuzzlePlayer).AddTroopKilled(troop.TroopProgress is GWHeroDataProgress ? (troop.TroopProgress as GWHeroDataProgress).WeaponOverride : troop.Id);
        //shake!
        PuzzleUI.StartScreenShake(GWMenu.ShakeAmount.Large);

        //show effect
        PuzzleUI.ShowTroopDiedEffect(troop);
        troop.OnDeath();
        troop.DisableAssociatedTraitsExceptFor("death");

        PuzzleUI.ActivateTraits("death", troop);

        //dispatch event
        if (OnTroopDied != null)
        {
            OnTroopDied(this, troop.GetTroopIndex());
        }

        //if the event activated something that recalled the troop we need to deactivate things again
        if (troop.IsDead)
        {
            //removes anything that could still be on the troop due to a effect *after* the Death trait
            troop.DisableAssociatedTraitsExceptFor(string.Empty);
        }
    }

    /// <summary>
    /// The bonus counter and the earned amount rise together, and the getters apply the caps later.
    /// A pickup is shown at the source troop, which is null for an unknown slot. AddBonusSouls
    /// below does the same for souls.
    /// </summary>
    public void AddBonusGold(int nAmount, int nSourceIndex)
    {
        BonusGold += nAmount;
        m_nEarnedGold += nAmount;

        PuzzleUI.ShowGold(GetTroop(nSourceIndex));
    }
    public void AddBonusSouls(int nAmount, int nSourceIndex)
    {
        BonusSouls += nAmount;
        m_nEarnedSouls += nAmount;

        PuzzleUI.ShowSoul(GetTroop(nSourceIndex));
    }

    /// <summary>
    /// Maps are also counted as HeroicEfforts. The pickup shows 100 units below the front living
    /// troop's card.
    /// </summary>
    public void AddBonusTreasureMaps(int nAmount, int nSourceIndex)
    {
        HeroicEfforts += nAmount;
        m_nEarnedMaps += nAmount;

        Vector3 pos = new Vector3(0, -100);
        PickupEffect pickup = PuzzleUI.CreatePickupEffect(pos, GetActiveTroop().GetTroopCard().transform);
        pickup.Init(PickupEffect.Types.TreasureMap, 0);
    }

    public void AddMatchMade()
    {
        MatchesMade += 1;
    }

    public void AddCascade()
    {
        ++TotalCascades;
    }

    /// <summary>
    /// Each four-match adds 4 earned gold, each five-match adds 5, and each heroic effort adds 1
    /// map. The caps apply in the getters.
    /// </summary>
    public void AddFourOfAKind()
    {
        FourOfAKinds++;
        m_nEarnedGold += 4;
    }
    public void AddFiveOfAKind()
    {
        FiveOfAKinds++;
        m_nEarnedGold += 5;
    }
    public void AddHeroicEffort()
    {
        HeroicEfforts++;
        m_nEarnedMaps += 1;
    }
    public void AddKey()
    {
        Keys++;
    }
    public void AddRune()
    {
        Runes++;
    }
    /// <summary>
    /// Each kill is also worth one earned soul.
    /// </summary>
    public void AddTroopKilled(int troopId)
    {
        troopIdsKilled.Add(troopId);
        TroopsKilled += 1;
        m_nEarnedSouls += 1;
    }
    /// <summary>
    /// Adds a kingdom-rank boost to the user's mastery for the color and class. Outside Arena, each
    /// of the ranks 3, 5, 7, 9 and 10 that has been reached adds 5, so rank 7 gives 15 and rank 10
    /// or above gives 25. Returns 0 with no user data, with no board, or in treasure mode.
    /// </summary>
    public float GetGemMastery(GemColor gemColor, string classCode)
    {
        if(UserData == null)
        {
            return 0.0f;
        }

        if (PuzzleUI == null || PuzzleUI.IsTreasureMode)
        {
            return 0.0f;
        }

        int kingdomMasteryBoost = 0;
        if(GWGameState.Inst.BattleMode != GWGameState.BattleModes.Arena)
        {
            int rank = GetKingdomRank();
            for(int i = 0; i < 10; ++i)
            {
                int checkRank = i + 1;
                if(rank >= checkRank)
                {
                    //3, 5, 7, 9, 10
                    if(checkRank == 3 || checkRank == 5 || checkRank == 7 || checkRank == 9 || checkRank == 10)
                    {
                        kingdomMasteryBoost += 5;
                    }
                }
            }
        }

        return kingdomMasteryBoost + UserData.GetGemMastery(gemColor, true, classCode: classCode);
    }
    public int[] GetGemMasteries()
    {
        return GemMasteries;
    }

    public void SetGemMasteries(int[] masteries)
    {
        GemMasteries = masteries;
    }

    /// <summary>
    /// XP is the base amount when nothing was killed, or kills times the per-kill XP otherwise: 3
    /// kills at 10 each give 30. Battle tutorials fix XP at 3. Maps, keys, four- and five-matches
    /// and kills are copied into the reward.
    /// </summary>
    public Reward GetReward()
    {
        GWEconomyModel econMod = GWGameState.Inst.EconomyModel;

        int xp = econMod.Base_XP;
        if (TroopsKilled > 0)
        {
            xp = TroopsKilled * econMod.Kill_XP;
        }

        if (UserData.IsBattleTutorial())
        {
            xp = 3;
        }

        Reward r = new Reward(xp);
        r.AddMaps(HeroicEfforts);
        r.AddKeys(Keys);
        r.AddFourOfAKinds(FourOfAKinds);
        r.AddFiveOfAKinds(FiveOfAKinds);
        r.AddTroopsKilled(TroopsKilled);

        return r;
    }

    /// <summary>
    /// Locks damage onto the front living slot unless a lock is already set. AdjustHealth and
    /// IsFirstTroopEligibleForSkullDamage honor the lock.
    /// </summary>
    public void RestrictDamageToTopTroop()
    {
        if(TroopTargetedForDamage == -1)
        {
            for(int i = 0; i < Troops.Count; ++i)
            {
                PuzzleTroop maybeTarget = Troops[i];
                if(maybeTarget.GetHealth() > 0)
                {
                    TroopTargetedForDamage = i;
                    break;
                }
            }
        }
    }

    public void RemoveRestrictDamageToTopTroop()
    {
        TroopTargetedForDamage = -1;
    }

    public bool HasRoomToSummon()
    {
        if(GetSummonTargetIndex() >= 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the first slot below Player.Total that is past the end of the list, empty, or at 0
    /// health, or -1 when every slot holds a living troop. HasRoomToSummon checks this result for 0
    /// or more.
    /// </summary>
    public int GetSummonTargetIndex()
    {
        for(int i = 0; i < (int)Player.Total; ++i)
        {
            if(i >= Troops.Count)
            {
                return i;
            }
            PuzzleTroop trp = Troops[i];
            if (trp == null || trp.GetHealth() <= 0)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Replaces each living, non-immune target in place by summoning into its slot with
    /// wasTransform set, so on_summon traits do not fire. Immunity is checked after
    /// status_effect_received runs with "transform", and immune blessed troops play their blessed
    /// effect. Enemy transforms credit the other player with a kill and build progress at a scaled
    /// level. Ally transforms with SummonWithBuffs start from the user's own progress for the new
    /// troop.
    /// </summary>
    public void Transform(List<int> nTargetIndex, int troopId, int level, bool transformEnemy, bool forceBaseRarity = false, PuzzleTroop pCaster = null)
    {
        int summonLevel = level;
        int[] levelCaps = GWGameState.Inst.EconomyModel.TroopMaxLevelPerRarity;

        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            PuzzleTroop trp = Troops[nTargetIndex[i]];

            if (trp != null && trp.GetHealth() > 0)
            {
                PuzzleUI.ActivateTraits("status_effect_received", trp, new TraitParams() { sString = "transform" });
                if (trp.IsImmuneToTransform())
                {
                    if (trp.HasBlessed() && trp.GetTroopCard() != null) {
                        trp.GetTroopCard().PlayBlessedEffect();
                    }
                    continue;
                }

                int savedIndex = nTargetIndex[i];
                GWTroopDataProgress transformProgress = null;

                GWTroopData troopBaseData = GWTroopDataMgr.Inst.GetTroopData(troopId);
                if (transformEnemy)
                {
                    GetOtherPlayer().AddTroopKilled(trp.TroopProgress is GWHeroDataProgress ? (trp.TroopProgress as GWHeroDataProgress).WeaponOverride : trp.Id);
                    // The level is the old level (the ascension maximum for heroes) times the
                    // enemy transform modifier, floored and at least 1: level 20 with a modifier
                    // of 0.5 gives 10.
                    transformProgress = new GWTroopDataProgress
                                {
                                    TroopId = troopId,
                                    TroopData = GWGameState.Inst.WorldData.GetTroop(troopId),
                                    Level = Mathf.Max(Mathf.FloorToInt((trp.IsHero ? (GWGameState.Inst.EconomyModel.TroopMaxLevel_WithAscension) : trp.Level) * GWGameState.Inst.Features.EnemyTransformLevelModifier), 1),
                                    TraitsOwned = 0
                                };
                    if (pCaster != null && pCaster.GetPlayer() == GetOtherPlayer())
                    {
                        pCaster.TroopStats.AddToStat(PuzzleTroop.TroopStatType.EnemiesTransformed, 1);
                    }
                }
                else if (GWGameState.Inst.Features.SummonWithBuffs && UserData != null)
                {
                    transformProgress = new GWTroopDataProgress(UserData.GetTroopProgress(troopId, false, Team.Class));
                    // When the copied progress belongs to another troop id, it is reset to the new
                    // id at level 1 with no traits.
                    if (transformProgress != null) {
                        // Copy data from current troop
                        if(transformProgress.TroopId != troopId) {
                            transformProgress.TroopId = troopId;
                            transformProgress.TroopData = GWGameState.Inst.WorldData.GetTroop(troopId);
                            transformProgress.Level = 1;
                            transformProgress.TraitsOwned = 0;
                        }

                        // Base rarity forces the level under that rarity's cap. The capped
                        // summonLevel also feeds the id-based summon below.
                        if(forceBaseRarity)
                        {
                            transformProgress.CurrentRarity = troopBaseData.GetRarityIndex();
                            summonLevel = Mathf.Min(summonLevel, levelCaps[transformProgress.CurrentRarity]);
                            transformProgress.Level = summonLevel;
                        }

                        if(GWGameState.Inst.IsArenaMode())
                        {
                            transformProgress.TraitsOwned = 0;
                            transformProgress.Level = Mathf.Min(GWGameState.Inst.EconomyModel.ArenaTroopLevels, transformProgress.Level);
                        }
                    }
                }
                // The id-based summon is the fallback when no progress was built, and it is always
                // used in SaltyBet mode.
                if (transformProgress == null || GWGameState.Inst.IsSaltyBetMode())
                {
                    trp = Summon(troopId, summonLevel, savedIndex, true, true, pCaster);
                }
                else
                {
                    trp = Summon(transformProgress, savedIndex, true, true, pCaster);
                }
            }
        }
    }

    /// <summary>
    /// Summons into the first open slot.
    /// </summary>
    public PuzzleTroop Summon(int troopId, int level, bool setTroopSummoned = true, bool wasTransform = false, PuzzleTroop pTransformInitiator = null)
    {
        int summonIdx = GetSummonTargetIndex();

        return Summon(troopId, level, summonIdx, setTroopSummoned, wasTransform, pTransformInitiator);
    }

    /// <summary>
    /// Builds progress by mode. Arena caps the level at the arena troop level. SaltyBet uses the
    /// ascension maximum level, rarity 5 and 3 traits. Otherwise the user's progress for the troop
    /// is copied and capped by rarity, or built fresh when there is no user data.
    /// </summary>
    public PuzzleTroop Summon(int troopId, int level, int summonIndex, bool setTroopSummoned, bool wasTransform, PuzzleTroop pTransformInitiator = null)
    {
        GWTroopData troopData = null;
        GWTroopDataProgress troopProgress = null;

        if (GWGameState.Inst.IsArenaMode())
        {
            troopData = GWGameState.Inst.WorldData.GetTroop(troopId);
            troopProgress =  new GWTroopDataProgress
                {
                    TroopId = troopId,
                    TroopData = troopData,
                    Level = Mathf.Min(level, GWGameState.Inst.EconomyModel.ArenaTroopLevels)
                };
        }
        else if(GWGameState.Inst.IsSaltyBetMode())
        {
            troopData = GWGameState.Inst.WorldData.GetTroop(troopId);
            troopProgress =  new GWTroopDataProgress
                {
                    TroopId = troopId,
                    TroopData = troopData,
                    Level = GWGameState.Inst.EconomyModel.TroopMaxLevel_WithAscension,
                    CurrentRarity = 5,
                    TraitsOwned = 3
                };
        }
        else 
        {
            if (UserData != null)
            {
                troopProgress = new GWTroopDataProgress(UserData.GetTroopProgress(troopId, false, Team.Class));
            }

            if (troopProgress == null)
            {
                troopData = GWGameState.Inst.WorldData.GetTroop(troopId);
                // A fresh troop gets the fewest traits among the current troops, treated as 0 when
                // outside 0 to 3. Troops with 2, 3 and 1 traits give 1, and an empty list leaves
                // int.MaxValue, which becomes 0.
                int minTraits = int.MaxValue;
                for (int i = 0; i < Troops.Count; i += 1)
                {
                    if (Troops[i] != null)
                    {
                        minTraits = Mathf.Min(Troops[i].TraitsOwned, minTraits);
                    }
                }
                if (minTraits > 3 || minTraits < 0)
                {
                    minTraits = 0;
                }
                troopProgress = new GWTroopDataProgress
                {
                    TroopId = troopId,
                    TroopData = troopData,
                    Level = level,
                    TraitsOwned = minTraits
                };
            }
            else
            {
                // Copy data from current troop
                if(troopProgress.TroopId != troopId) {
                    troopProgress.TroopId = troopId;
                    troopProgress.TroopData = GWGameState.Inst.WorldData.GetTroop(troopId);
                    troopProgress.Level = 1;
                    troopProgress.TraitsOwned = 0;
                }

                //calculate the level cap based on the rarity of the troop
                int[] levelCaps = GWGameState.Inst.EconomyModel.TroopMaxLevelPerRarity;
                troopProgress.Level = Mathf.Min(level, levelCaps[troopProgress.CurrentRarity]);
            }
        }
        return Summon(troopProgress, summonIndex, setTroopSummoned, wasTransform, pTransformInitiator);
    }

    public PuzzleTroop Summon(GWTroopDataProgress troopProgress, bool setTroopSummoned = true, bool wasTransform = false, PuzzleTroop pTransformInitiator = null)
    {
        int summonIdx = GetSummonTargetIndex();

        return Summon(troopProgress, summonIdx, setTroopSummoned, wasTransform, pTransformInitiator);
    }
    /// <summary>
    /// Returns null for a negative slot. It reuses the PuzzleTroop in the slot, or appends a new
    /// one at the end of the list, so an appending summonIdx has to equal Troops.Count. A replaced
    /// troop's stats are closed with 0 end health and filed in StatsForAllTroops before Init
    /// overwrites the troop.
    /// </summary>
    public PuzzleTroop Summon(GWTroopDataProgress troopProgress, int summonIdx, bool setTroopSummoned, bool wasTransformed, PuzzleTroop pTransformInitiator = null)
    {
        if(summonIdx < 0)
        {
            return null;
        }

        PuzzleTroop pSummonMe = GetTroop(summonIdx);
        // A slot at 0 health that is not yet marked dead gets its health display refreshed before
        // the troop is reused.
        if(pSummonMe != null && pSummonMe.Health <= 0 && !pSummonMe.IsDead)
        {
            pSummonMe.UpdateHealthDisplay();
        }

        PuzzleTroop trp;
        if (Troops.Count <= summonIdx)
        {
            trp = new PuzzleTroop();
            Troops.Add(trp);
        }
        else
        {
            trp = Troops[summonIdx];
        }

        if(trp.TroopStats != null) {
            trp.TroopStats.AddToStat(PuzzleTroop.TroopStatType.EndOfRoundHealth, 0);
            trp.TroopStats.AddToStat(PuzzleTroop.TroopStatType.EndOfRoundMaxHealth, trp.GetMaxHealth());
            trp.TroopStats.AddToStat(PuzzleTroop.TroopStatType.EndOfRoundMagic, trp.GetSpellPower());
            trp.TroopStats.AddToStat(PuzzleTroop.TroopStatType.EndOfRoundArmor, trp.GetArmor());
            trp.TroopStats.AddToStat(PuzzleTroop.TroopStatType.EndOfRoundAttack, trp.GetAttack());

            StatsForAllTroops.Add(trp.TroopStats);
        }
        

        trp.Init(PuzzleUI, this, troopProgress, PlayerIndex == 0, summonIdx, setTroopSummoned, true, false, false);
        PuzzleUI.ApplyBonuses(PlayerIndex, summonIdx);

        // This must happen after bonuses are applied
        PuzzleUI.AddTraitsToPlayer(this, GWGameState.Inst.GetCurrentGlobalTraits(PlayerIndex, true), summonIdx);

        trp.GetTroopCard().PlaySummoningEffect();

        // Event points are shown only for player 0 outside training.
        if (PlayerIndex == 0 && !GWGameState.Inst.IsTraining)
        {
            if (GWGameState.Inst.DoesSummonTroopGiveEventPoint(troopProgress))
            {
                PuzzleUI.ShowEventPointGainedEffect(trp, true);
            }
        }

        troopIdsSummoned.Add(trp.Id);

        // Counts toward the initiator's allies-summoned stat only when the initiator is on the
        // same side as the new troop.
        if (pTransformInitiator != null && pTransformInitiator.GetPlayer() == trp.GetPlayer())
        {
            pTransformInitiator.TroopStats.AddToStat(PuzzleTroop.TroopStatType.AlliesSummoned, 1);
        }

        //if we where dead recover after summoning
        if (Dead)
        {
            Dead = false;
            PuzzleUI.MarkGameResults(-1);
        }

        if (!wasTransformed)
        {
            PuzzleUI.ActivateTraits("on_summon", this, new TraitParams() { pPuzzleTroop = trp });
        }

        return trp;
    }

    /// <summary>
    /// Colors with an index of 9 or above give 0. Otherwise chance = mastery × limit / (decay +
    /// mastery) × 100, truncated: with mastery 50, limit 0.5 and decay 50 it is 25. The chance
    /// rises with mastery toward limit × 100.
    /// </summary>
    public int GetManaSurgeChance(GemColor gemColor)
    {
        if ((int)gemColor >= 9)
        {
            return 0;
        }

        float mastery = GemMasteries[(int)gemColor];
        float decay = GWGameState.Inst.EconomyModel.MasteryDecay;
        float limit = GWGameState.Inst.EconomyModel.MasteryLimit;

        float chance = mastery * limit / (decay + mastery) * 100.0f;
        return (int)chance;
    }

    /// <summary>
    /// Dodge flag, set and cleared by callers and read through IsDodgeActive.
    /// </summary>
    public void ActivateDodge()
    {
        Dodge = true;
    }

    public void DeactivateDodge()
    {
        Dodge = false;
    }

    public bool IsDodgeActive()
    {
        return Dodge;
    }

    public int GetTotalFourOfAKinds()
    {
        return FourOfAKinds;
    }

    public int GetTotalFiveOfAKinds()
    {
        return FiveOfAKinds;
    }

    public int GetTotalMatchesMade()
    {
        return MatchesMade;
    }

    public int GetTotalCascades()
    {
        return TotalCascades;
    }

    /// <summary>
    /// Walks the troops in order, clearing stealth and rerunning the select_spell_target traits on
    /// each, which may restore it. It stops at the first living troop left visible and returns
    /// false, or returns true when none is found. Troops after the one where it stops keep their
    /// current stealth state.
    /// </summary>
    public bool AreOnlyStealthTroopsRemaining()
    {
        bool bReturnVal = true;
        for (int troopIndex = 0; troopIndex < Troops.Count; troopIndex += 1)
        {
            PuzzleTroop troop = Troops[troopIndex];

            //temp remove all stealth statuses - cheaper than what it would take to track if the troop isnt already stealthed prior to this
            troop.MakeTraitStealth(false);

            PuzzleUI.ActivateTraits("select_spell_target", troop);

            if (troop.GetHealth() > 0 && !troop.IsTraitStealth())
            {
                bReturnVal = false;
                break;
            }
        }

        return bReturnVal;
    }

    /// <summary>
    /// Clamps the stored gold to its cap, which changes the field, and then applies the bonus
    /// percent with integer division. With 120 earned, a cap of 100 and a bonus of 25, it returns
    /// 100 × 125 / 100 = 125. Souls work the same way, and maps have a cap but no bonus.
    /// </summary>
    public int GetEarnedGold()
    {
        if (m_nEarnedGold > m_nEarnedGold_Max)
        {
            m_nEarnedGold = m_nEarnedGold_Max;
        }

        return (m_nEarnedGold * (100 + m_nEarnedGold_Bonus))/100;
    }

    public int GetEarnedSouls()
    {
        if (m_nEarnedSouls > m_nEarnedSouls_Max)
        {
            m_nEarnedSouls = m_nEarnedSouls_Max;
        }

        return (m_nEarnedSouls * (100 + m_nEarnedSouls_Bonus))/100;
    }

    public int GetEarnedMaps()
    {
        if (m_nEarnedMaps > m_nEarnedMaps_Max)
        {
            m_nEarnedMaps = m_nEarnedMaps_Max;
        }

        return m_nEarnedMaps;
    }

    /// <summary>
    /// The cap is scaled by the same bonus percent, so the text shows earned gold over the boosted
    /// cap.
    /// </summary>
    public int GetEarnedGoldMax()
    {
        return (m_nEarnedGold_Max * (100 + m_nEarnedGold_Bonus))/100;
    }

    public int GetEarnedSoulsMax()
    {
        return (m_nEarnedSouls_Max * (100 + m_nEarnedSouls_Bonus))/100;
    }

    public int GetEarnedMapsMax()
    {
        return m_nEarnedMaps_Max;
    }

    /// <summary>
    /// Formats the earned amount and the cap with HelperFunctions.LocalizeInt, joined by a slash.
    /// </summary>
    public string GetEarnedGoldText()
    {
        int nEarnedGold = GetEarnedGold();
        int nMaxGold = GetEarnedGoldMax();

        return HelperFunctions.LocalizeInt(nEarnedGold) + "/" + HelperFunctions.LocalizeInt(nMaxGold);
    }
    public string GetEarnedSoulsText()
    {
        int nEarnedSouls = GetEarnedSouls();
        int nMaxSouls = GetEarnedSoulsMax();

        return HelperFunctions.LocalizeInt(nEarnedSouls) + "/" + HelperFunctions.LocalizeInt(nMaxSouls);
    }

    public string GetEarnedMapsText()
    {
        int nEarnedMaps = GetEarnedMaps();
        int nMaxMaps = GetEarnedMapsMax();
        return HelperFunctions.LocalizeInt(nEarnedMaps) + "/" + HelperFunctions.LocalizeInt(nMaxMaps);
    }

    /// <summary>
    /// Clamps to the range 0 to the cap after the change, so a negative amount cannot drive
    /// earnings below 0.
    /// </summary>
    public void ModifyEarnedGold( int amt)
    {
        m_nEarnedGold += amt;

        if (m_nEarnedGold < 0)
        {
            m_nEarnedGold = 0;
        }

        if (m_nEarnedGold > m_nEarnedGold_Max)
        {
            m_nEarnedGold = m_nEarnedGold_Max;
        }
    }

    public void ModifyEarnedSouls(int amt)
    {
        m_nEarnedSouls += amt;

        if (m_nEarnedSouls < 0)
        {
            m_nEarnedSouls = 0;
        }

        if (m_nEarnedSouls > m_nEarnedSouls_Max)
        {
            m_nEarnedSouls = m_nEarnedSouls_Max;
        }
    }

    public void ModifyEarnedMaps(int amt)
    {
        m_nEarnedMaps += amt;

        if (m_nEarnedMaps < 0)
        {
            m_nEarnedMaps = 0;
        }

        if (m_nEarnedMaps > m_nEarnedMaps_Max)
        {
            m_nEarnedMaps = m_nEarnedMaps_Max;
        }
    }

    /// <summary>
    /// Creating the list on demand covers a call made before Init.
    /// </summary>
    public List<int> GetTroopIdsKilled()
    {
        if (troopIdsKilled == null)
        {
            troopIdsKilled = new List<int>();
        }

        return troopIdsKilled;
    }

    /// <summary>
    /// Clears the kill list and count, while the earned souls from those kills stay.
    /// </summary>
    public void ResetTroopsKilled()
    {
        troopIdsKilled = new List<int>();
        TroopsKilled = 0;
    }

    public List<int> GetTroopsSummoned()
    {
        if (troopIdsSummoned == null)
        {
            troopIdsSummoned = new List<int>();
        }

        return troopIdsSummoned;
    }

    /// <summary>
    /// Takes the first two stat words in exchangeString, split on underscores, as the source and
    /// the destination: "attack_to_armor" moves attack into armor. Each target not marked dead
    /// loses up to modifierInt of the source, limited by what it has, and gains that much of the
    /// destination. Returns true if any troop moved more than 0.
    /// </summary>
    public bool ExchangeTroopSkills(List<int> nTargetIndex, int modifierInt, string exchangeString)
    {
        bool bExchangeValues = false;

        string[] exchangeType = exchangeString.Split('_');
        int exchangeAmount = modifierInt;

        PuzzleTroop nTargetTroop;

        string fromPropery = string.Empty;
        string toProperty = string.Empty;

        foreach(string type in exchangeType)
        {
            if (type == "attack" || type == "magic" || type == "life" || type == "armor")
            {
                if (!string.IsNullOrEmpty(fromPropery))
                {
                    toProperty = type;
                    break;
                }
                else
                {
                    fromPropery = type;
                }
            }
        }

        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            nTargetTroop = Troops[nTargetIndex[i]];
            if (nTargetTroop == null || nTargetTroop.IsDead) { continue; }
            // skip if a debuff would affect a buff trait
            if (nTargetTroop.HasEntangle() && (fromPropery == "attack" || toProperty == "attack") || nTargetTroop.HasWeb() && (fromPropery == "magic" || toProperty == "magic")) continue;

            switch (fromPropery)
            {
                case "attack":
                    exchangeAmount = Mathf.Min(modifierInt, nTargetTroop.Attack);
                    nTargetTroop.AdjustAttack(-exchangeAmount);
                    break;
                case "life":
                    // Life can be taken only down to 1: health 4 with a modifierInt of 5 moves 3,
                    // and health 1 moves 0.
                    exchangeAmount = nTargetTroop.Health > 1 ? Mathf.Min(modifierInt, nTargetTroop.Health - 1) : 0;
                    nTargetTroop.SetHealth(nTargetTroop.Health - exchangeAmount);
                    nTargetTroop.UpdateHealthDisplay();
                    break;
                case "magic":
                    exchangeAmount = Mathf.Min(modifierInt, nTargetTroop.SpellPower);
                    nTargetTroop.AdjustSpellPower(-exchangeAmount);
                    break;
                case "armor":
                    exchangeAmount = Mathf.Min(modifierInt, nTargetTroop.Armor);
                    nTargetTroop.AdjustArmor(-exchangeAmount, true, false, false, false, null);
                    break;
            }

            switch (toProperty)
            {
                case "attack":
                    nTargetTroop.AdjustAttack(exchangeAmount);
                    break;
                case "life":
                    // Gained life raises max health through AdjustMaxHealth, while lost life
                    // lowered current health through SetHealth.
                    nTargetTroop.AdjustMaxHealth(exchangeAmount);
                break;
                case "magic":
                    nTargetTroop.AdjustSpellPower(exchangeAmount);
                    break;
                case "armor":
                    nTargetTroop.AdjustArmor(exchangeAmount, false, false, false, false, null);
                    break;
            }

            if(exchangeAmount > 0)
            {
                bExchangeValues = true;
            }
        }
        return bExchangeValues;
    }

    /// <summary>
    /// A null list means slots 0 to 3. Picks one random living target with attack above 0 and charm
    /// targets, then hits its living neighbours with its attack as splash damage whose main amount
    /// is 0, so the charmed troop itself takes none. The opposing player is credited with twice
    /// that attack as spell damage, and the damage origin is set at the charmed troop's card first.
    /// Returns false when no target qualifies.
    /// </summary>
    public bool CharmTroops(List<int> nTargetIndex, bool isAoESpell, PuzzleTroop pCaster = null)
    {
        if(nTargetIndex == null)
        {
            nTargetIndex = new List<int>() { 0, 1, 2, 3 };
        }

        PuzzleTroop target = null;
        List<int> charmTroops = new List<int>();
        for (int i = 0; i < nTargetIndex.Count; ++i)
        {
            target = GetTroop(nTargetIndex[i]);
            if (target != null && target.GetHealth() > 0 && target.GetAttack() > 0 && target.HasCharmTargets())
            {
                charmTroops.Add(nTargetIndex[i]);
            }
        }

        if (charmTroops.Count > 0)
        {
            int charmTroop = charmTroops[UnityEngine.Random.Range(0, charmTroops.Count)];
            int charmAttack = GetTroop(charmTroop).GetAttack();

            nTargetIndex = new List<int>();

            //middle target
            nTargetIndex.Add(charmTroop); 

            //left target
            if(charmTroop > 0 && GetTroop(charmTroop - 1) != null && GetTroop(charmTroop - 1).GetHealth() > 0)
            {
                nTargetIndex.Add(charmTroop - 1);
            }

            //right target
            if(charmTroop < (int)Player.Total - 1 && GetTroop(charmTroop + 1) != null && GetTroop(charmTroop + 1).GetHealth() > 0)
            {
                nTargetIndex.Add(charmTroop + 1);
            }

            GetOtherPlayer().m_nSpellDamageDone += charmAttack * 2;
            PuzzleUI.SetDamageOrigin(PuzzleUI.transform.InverseTransformPoint(GetTroop(nTargetIndex[0]).GetTroopCard().transform.position));

            AdjustHealth(0, nTargetIndex, isAoESpell, false, true, charmAttack, false, true, false, false, pCaster);

            //play effect
            CharmEffect charmEffect = new CharmEffect();
            charmEffect.Init(PuzzleUI, GetTroop(nTargetIndex[0]));

            return true;
        }
        return false;
    }

    /// <summary>
    /// Triggers the one-time end-of-round snapshot, then returns every bundle gathered, including
    /// those of troops replaced by summons.
    /// </summary>
    public List<PuzzleTroop.TroopStatDataBundle> GatherAllCollectedTroopStats()
    {
        ResolveEndOfRoundTroopData();
        return StatsForAllTroops;
    }

    /// <summary>
    /// Runs once per Init. The flag keeps a second call from adding the same bundles twice.
    /// </summary>
    void ResolveEndOfRoundTroopData()
    {
        if (IsEndOfRoundTroopDataCollected) return;

        List<PuzzleTroop> aryTroops = GetTroops();

        foreach (PuzzleTroop troop in aryTroops)
        {
            troop.TroopStats.AddToStat(PuzzleTroop.TroopStatType.EndOfRoundHealth, troop.GetHealth());
            troop.TroopStats.AddToStat(PuzzleTroop.TroopStatType.EndOfRoundMaxHealth, troop.GetMaxHealth());
            troop.TroopStats.AddToStat(PuzzleTroop.TroopStatType.EndOfRoundMagic, troop.GetSpellPower());
            troop.TroopStats.AddToStat(PuzzleTroop.TroopStatType.EndOfRoundArmor, troop.GetArmor());
            troop.TroopStats.AddToStat(PuzzleTroop.TroopStatType.EndOfRoundAttack, troop.GetAttack());

            StatsForAllTroops.Add(troop.TroopStats);
        }

        IsEndOfRoundTroopDataCollected = true;
    }
}
