/*
 * Drives the tabbed PvP menu. When the game state says an update is due, it clears the cached
 * opponent, leaderboard and battle-log state and reloads it through GWGetPvPDataLoader; on exit it
 * validates the defense team and saves it if it changed. OnPush records the defense team index and
 * RefreshDataCoroutine records the defense preferences; SavePvPInformationIfRequired compares
 * against both snapshots, so those calls must come before closing. A background load can run while
 * the menu is up, and RefreshDataCoroutine waits on its flags instead of issuing a second request.
 * LoadingPvPData, savingDataAndExiting and the defender panel's IsBlocked feed InputBlocked, which
 * makes OnControllerEvent swallow all controller input.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Port;

public class PvPv2Menu : GWTabPanelMenu
{
    /// <summary>
    /// Optional data passed when the menu is pushed; InitialiseMenuData reads InitTab from it, and
    /// any other GWMenuData, or null, falls back to DEFAULT_TAB.
    /// </summary>
    public class PvPInitData : GWMenuData
    {
        public const PvPTabs DEFAULT_TAB = PvPTabs.Ranked;

        public PvPTabs InitTab;

        public PvPInitData(PvPTabs openTab)
        {
            InitTab = openTab;
        }

    }

    /// <summary>
    /// Order matters: each value is cast to and from the int that indexes TabButtons and serves as
    /// a panel's TabIndex, so Ranked is 0 and Leaders is 5; Count follows the six tabs and equals
    /// 6.
    /// </summary>
    public enum PvPTabs
    {
        Ranked,
        Casual,
        Stats,
        BattleLog,
        Defenders,
        Leaders,
        Count
    }

    // Incoming data
    public GameObject AvatarPrefab;
    public GWMenu PuzzleIntroPrefab;
    public GWMenu RewardCollectionMenuPrefab;
    public SetKingdomBackdrop KingdomBackdropSetter;

    // private properties
    private bool WaitForHelpToClose;
    public PvPTabs ActiveTab = PvPTabs.Ranked;
    public PvPTabs InitialTab = PvPTabs.Ranked;
    private bool LoadingPvPData;
    private bool PvPDataLoadedInBackground;    // Set to true when Casual data is loaded while on the Ranked menu.
    private bool PvPDataLoadingInBackground;   // Set to true when Casual data is loading while on the Ranked menu.
    public GWButton TierRewardsButton;
    public GWButton RankRewardsButton;

    /// <summary>
    /// Defense team index captured in OnPush; ValidateDefenseTeam reverts to it, and
    /// SavePvPInformationIfRequired compares against it to decide whether to save.
    /// </summary>
    private int defenseTeamOnPush = 0;
    /// <summary>
    /// Preferences taken at the end of RefreshDataCoroutine; DoesDefenseValuesNeedSaving compares
    /// the current preferences against them element by element.
    /// </summary>
    private int[] defensePreferencesOnPush;
    /// <summary>
    /// True while SaveAndPopMenuCoroutine runs; it stops a second save from starting, blocks input,
    /// and tells OnExit to skip its own validation.
    /// </summary>
    private bool savingDataAndExiting;

    [HideInInspector]
    public bool RefreshTeamList;

    public override int ActiveTabIndex
    {
        get
        {
            return (int)ActiveTab;
        }
        set
        {
            this.ActiveTab = (PvPTabs)value;
        }
    }

    public override int InitialTabIndex
    {
        get
        {
            return (int)this.InitialTab;
        }
        set
        {
            this.InitialTab = (PvPTabs)value;
        }
    }

    public override bool InputBlocked
    {
        get
        {
            // Only a defender panel can block input here; any other tab panel casts to null and is
            // ignored.
            GWPvPDefenderTabPanel panel = TabButtons[(int)ActiveTab].ActivatedPanel as GWPvPDefenderTabPanel;
            return LoadingPvPData || savingDataAndExiting || (panel != null && panel.IsBlocked) || base.InputBlocked;
        }
    }

    private GWUserData UserData { get { return GWGameState.Inst.UserData; } }

    public override void InitialiseMenuData(GWMenuData menuData)
    {
        PvPInitData initData = menuData as PvPInitData;
        if (initData != null)
        {
            InitialTab = initData.InitTab;
        } else
        {
            InitialTab = PvPInitData.DEFAULT_TAB;
        }
    }

    /// <summary>
    /// Loading the menu runs the same refresh, which also records defensePreferencesOnPush.
    /// </summary>
    public override IEnumerator HandleManualLoaders(List<GWLoader> loaders)
    {
        yield return RefreshData();
    }

    public override void OnPush()
    {
        base.OnPush();
        defenseTeamOnPush = UserData.DefenseTeam;       // Used in cases where we need to save pvp-related data
    }

    private IEnumerator LoadAllPvPDataCoroutine()
    {
        yield return RefreshData();
    }

    public override void OnEnter()
    {
        // Without ranked opponents the menu closes before base.OnEnter, so none of the setup below
        // runs, for example when RefreshDataCoroutine cleared the cached lists and no load
        // refilled them.
        if (GWGameState.Inst.RankedOpponents == null)
        {
            base.CloseMenu();
            return;
        }

        base.OnEnter();

        KingdomBackdropSetter.Mode = SetKingdomBackdrop.SetKingdomMode.Arena;
        KingdomBackdropSetter.Refresh();

        savingDataAndExiting = false;
        // If the current tab is the defender panel, its team list and revenge progress are
        // redrawn; otherwise only the Defenders tab's revenge progress is updated, and only if
        // that tab has a panel.
        GWPvPDefenderTabPanel defenderPanel = TabButtons[(int)ActiveTab].ActivatedPanel as GWPvPDefenderTabPanel;
        
        if (defenderPanel != null)
        {
            defenderPanel.RefreshTeamList();
            defenderPanel.UpdateRevengeWinsProgress();
        }
        else
        {
            defenderPanel = TabButtons[(int)PvPTabs.Defenders].ActivatedPanel as GWPvPDefenderTabPanel;
            if (defenderPanel != null)
            {
                defenderPanel.UpdateRevengeWinsProgress();
            }
        }

        if (UserData.HasPvPRewards)
        {
            // Started on GWMaster rather than on this menu, so the coroutine is not tied to this
            // menu's GameObject being active.
            GWMaster.Inst.StartCoroutine(CheckForRewardsCollection());
        }

        // The first visit shows an intro dialog; closing it opens help and marks the PvPHelp step
        // done, so later entries skip it.
        if (!UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.PvPHelp))
        {
            MessageDialog.ShowMessage("[TUTORIAL_TO_SHOW]", "[TUTORIAL_INTRODUCTION]", "[OKAY]", null,
                delegate (int result)
                {
                    LaunchHelp();
                    UserData.SetTutorialComplete(TutorialMenu.TutorialStep.PvPHelp);
                });
        }
    }

    // Loads battle data first and then refreshes opponent lists
    public Coroutine RefreshData()
    {
        return GWMaster.Inst.StartCoroutine(RefreshDataCoroutine());
    }

    /// <summary>
    /// Order: clear the stale cache when required, mark loading, then either wait for an in-flight
    /// background load under a loading screen or load directly, and finally take the defense
    /// preferences snapshot.
    /// </summary>
    private IEnumerator RefreshDataCoroutine()
    {
        bool shouldUpdatePvPData = GWGameState.Inst.IsPvPUpdateRequired();
        GWGameState gameState = GWGameState.Inst;
        if (shouldUpdatePvPData)
        {
            gameState.RankedOpponents = null;
            gameState.CasualOpponents = null;
            gameState.Leaderboard = null;
            gameState.HeroLeaderboardEntry = null;
            gameState.BattleLogs = null;
            gameState.EventKingdomId = 0;   
        }

        // LoadingPvPData blocks input through InputBlocked for the whole refresh.
        LoadingPvPData = true;
        PvPDataLoadedInBackground = false;
        // A background load already in flight is reused: the loop polls once per frame until
        // UpdatePvPDataBackground clears the flag.
        if (PvPDataLoadingInBackground)
        {
            // Wait for the data from background loading to complete
            GWMenuSuperSystem.Inst.PushLoadingScreen();

            do
            {
                yield return null;
            } while (PvPDataLoadingInBackground);

            GWMenuSuperSystem.Inst.PopLoadingScreen();
        }
        else
        {
            // Direct load with both refresh flags false, so UpdatePvPData reports no refresh
            // transaction.
            if (shouldUpdatePvPData && !PvPDataLoadedInBackground)
            {
                // Ranked and Casual data was not loaded in the background so we need to load here.
                yield return GWMaster.Inst.StartCoroutine(UpdatePvPData(false, false));
            }
        }

        // Snapshot that DoesDefenseValuesNeedSaving later uses to detect preference edits made
        // while the menu is open.
        defensePreferencesOnPush = UserData.DefenseTeamPreferences;
        LoadingPvPData = false;
    }

    /// <summary>
    /// Collects pending rewards under a loading screen; when defense rewards come back, it pushes
    /// the reward menu and waits each frame until no CollectRewardsMenu remains on the primary
    /// stack.
    /// </summary>
    public IEnumerator CheckForRewardsCollection()
    {
        // Collect rewards that may have been issued for manual defense
        GWCollectRewardsLoader collectLoader = GWLoaderMgr.Inst.GetLoader(typeof(GWCollectRewardsLoader)) as GWCollectRewardsLoader;
        
        yield return DoWithLoadingScreen(collectLoader.Load);

        // These should be shown here
        if (collectLoader.DefenseRewards != null)
        {
            yield return GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(RewardCollectionMenuPrefab);
            while (GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType(typeof(CollectRewardsMenu)) != null)
            {
                yield return HelperFunctions.waitForEndOfFrame;
            }
        }
    }

    // Refreshes opponent lists only
    public Coroutine RefreshUserList(bool refreshRanked)
    {
        // refreshRanked picks exactly one list: true refreshes ranked only and false refreshes
        // casual only. Unlike RefreshData, this runs on this menu.
        return this.StartCoroutine(this.RefreshUserListCoroutine(refreshRanked, !refreshRanked));
    }

    private IEnumerator RefreshUserListCoroutine(bool isRankedRefresh, bool isCasualRefresh)
    {
        LoadingPvPData = true;
        yield return GWMaster.Inst.StartCoroutine(UpdatePvPData(isRankedRefresh, isCasualRefresh));
        // Deactivating and then reactivating the current panel redraws it from the new data;
        // LoadingPvPData stays true until the redraw finishes.
        TabButtons[(int)ActiveTab].ActivatedPanel.Deactivate();  // Would like call OnEnter here but it does the refresh again.
        TabButtons[(int)ActiveTab].ActivatedPanel.Activate();
        LoadingPvPData = false;
    }

    // isRankedRefresh indicates if a visit to the server should occur to upddate the ranked opponent list. Update is called up on entry to PvP menu and when a fight occurs.
    // isCasualRefresh indicates if a visit to the server should occur to upddate the casual opponent list. Update is called up on entry to PvP menu and when a fight occurs.    
    public IEnumerator UpdatePvPData(bool isRankedRefresh = false, bool isCasualRefresh = false)
    {
        // Every loader property is set on each call, so values from an earlier UpdatePvPData or
        // UpdatePvPDataBackground call do not carry over.
        GWGetPvPDataLoader dataLoader = GWLoaderMgr.Inst.GetLoader(typeof(GWGetPvPDataLoader)) as GWGetPvPDataLoader;
        dataLoader.IsRankedRefresh = isRankedRefresh;
        dataLoader.IsCasualRefresh = isCasualRefresh;
        dataLoader.PvPMenu = this;
        dataLoader.OnError = HandleError;

        yield return DoWithLoadingScreen(dataLoader.Load);

        // Analytics run only after a successful load. Ranked takes priority: with both flags true,
        // only the gem cost of a ranked refresh is reported; with neither, virtualCurrencies stays
        // empty and no event is sent.
        if (!dataLoader.GetFailed())
        {
            // Report what happened
            List<GenericObject> virtualCurrencies = new List<GenericObject>();
            List<GenericObject> items = new List<GenericObject>();
            GenericObject actionDimensions = new GenericObject();
            GenericObject transactionDimensions = new GenericObject();

            // Item Id is the same as the action dimension id
            string itemId = string.Empty;
            string transactionAction = "REFRESH";
            if (isRankedRefresh)
            {
                // Add the gold
                virtualCurrencies.DeltaAddVirtualCurrencyGems(GWGameState.Inst.EconomyModel.PvPRankedRefresh_Cost);

                // Add the item
                Port.GoWUtilities.AddProductItem(items, "PvPRankedRefresh", 1, "PVP_REFRESH");

                itemId = "PvPRankedRefresh";
            }
            else if (isCasualRefresh)
            {
                // Add the gold
                virtualCurrencies.DeltaAddVirtualCurrencyGold(GWGameState.Inst.EconomyModel.PvPCasualRefresh_Cost);

                // Add the item
                Port.GoWUtilities.AddProductItem(items, "PvPCasualRefresh", 1, "PVP_REFRESH");
                itemId = "PvPCasualRefresh";
            }

            if (virtualCurrencies.Count > 0)
            {
                // Send the event
                transactionDimensions.Set("virtualCurrencies", virtualCurrencies);
                actionDimensions.Set("items", items);

                Port.GoWUtilities.SendTransactionEvent(transactionDimensions, actionDimensions, "PvPMenu", transactionAction, itemId);
            }
        }
    }

    // Load Casual data on the Ranked menu (and vice versa).
    
    // isRankedRefresh indicates if a visit to the server should occur to upddate the ranked opponent list. Update is called up on entry to PvP menu and when a fight occurs.
    // isCasualRefresh indicates if a visit to the server should occur to upddate the casual opponent list. Update is called up on entry to PvP menu and when a fight occurs.    
    public IEnumerator UpdatePvPDataBackground(bool isRankedRefresh = false, bool isCasualRefresh = false)
    {
        // Runs without a loading screen and sets the flags RefreshDataCoroutine checks: loading is
        // true until Load ends, and loaded becomes true afterwards.
        PvPDataLoadedInBackground = false;
        PvPDataLoadingInBackground = true;
        GWGetPvPDataLoader dataLoader = GWLoaderMgr.Inst.GetLoader(typeof(GWGetPvPDataLoader)) as GWGetPvPDataLoader;
        dataLoader.IsRankedRefresh = isRankedRefresh;
        dataLoader.IsCasualRefresh = isCasualRefresh;
        dataLoader.PvPMenu = this;
        dataLoader.OnError = HandleError;

        yield return dataLoader.Load();

        PvPDataLoadingInBackground = false;
        PvPDataLoadedInBackground = true;
    }

    /// <summary>
    /// Error callback for both load paths: if the primary stack holds more than one menu, it pops
    /// the active one; it always returns false.
    /// </summary>
    private bool HandleError(string error)
    {
        if (GWMenuSuperSystem.Inst.PrimaryMenuSystem.MenuStack.Count > 1)
        {
            GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopActiveMenu(true);
        }

        return false;
    }

    /// <summary>
    /// Priority order: blocked input is swallowed, the active panel gets the event first, then
    /// LeftStickClick opens help and back closes, and only then does the base class handle it.
    /// </summary>
    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (InputBlocked)
        {
            return true;
        }

        if (TabButtons[(int)ActiveTab].ActivatedPanel.OnControllerEvent(controllerEvent))
        {
            return true;
        }

        if (controllerEvent.Button == GameController.Buttons.LeftStickClick)
        {
            LaunchHelp();
            return true;
        }

        if (controllerEvent.IsBackButton)
        {
            CloseMenu();
            return true;
        }
        return base.OnControllerEvent(controllerEvent);
    }

    public override void OnExit()
    {
        base.OnExit();
        // On the save-and-exit path, SavePvPInformationIfRequired has already validated, so
        // validation is skipped here.
        if (!savingDataAndExiting)
        {
            ValidateDefenseTeam();
        }
    }

    public override void CloseMenu()
    {
        // Warns when the chosen defense team is empty or not full; choosing to go on still saves,
        // and ValidateDefenseTeam then reverts to the team from OnPush.
        Team[] teams = GWGameState.Inst.UserData.Teams;

        if (teams != null && UserData.DefenseTeam < teams.Length)
        {
            bool isEmpty = Team.IsEmptyTeam(teams[UserData.DefenseTeam]);
            bool isNotFull = !Team.IsFullTeam(teams[UserData.DefenseTeam]);
            if (isEmpty || isNotFull)
            {
                MessageDialog.ShowMessage("[DEFENSE_TEAM_INVALID]", isEmpty ? "[DEFENSE_TEAM_INVALID_EMPTY]" : "[DEFENSE_TEAM_INVALID_NOT_FULL]", "[CANCEL]", "[CONTINUE]", delegate (int results)
                {
                    // Only result 1 starts the save and close; any other result leaves the menu
                    // open.
                    if (results == 1)
                    {
                        GWGameState.Inst.StartCoroutine(SaveAndPopMenuCoroutine());
                    }
                });

                return;
            }
        }

        GWGameState.Inst.StartCoroutine(SaveAndPopMenuCoroutine());
    }

    public IEnumerator SaveAndPopMenuCoroutine()
    {
        // A second close while saving returns at once.
        if (savingDataAndExiting)
        {
            yield break;
        }

        savingDataAndExiting = true;
        GWPvPDefenderTabPanel defenderTabPanel = TabButtons[(int)ActiveTab].ActivatedPanel as GWPvPDefenderTabPanel;
        if (defenderTabPanel != null)
        {
            defenderTabPanel.Deactivate();
        }

        yield return this.StartCoroutine(SavePvPInformationIfRequired());
        ToggleAvatar(false);
        // savingDataAndExiting stays true across base.CloseMenu, so input stays blocked and
        // OnExit, if it runs then, skips ValidateDefenseTeam.
        base.CloseMenu();
        savingDataAndExiting = false;
    }

    public IEnumerator SavePvPInformationIfRequired()
    {
        // Validation runs first, so an invalid pick is reverted before the comparison; a reverted
        // pick then matches defenseTeamOnPush and needs no save on that account.
        ValidateDefenseTeam();
        bool saveRequired = (defenseTeamOnPush != UserData.DefenseTeam);

        // Defender card preferences changed
        if (!saveRequired)
        {
            saveRequired = DoesDefenseValuesNeedSaving();
        }

        // Save
        if (saveRequired)
        {
            GWSaveHeroLoader.Inst.DefenseTeamPreferences = UserData.DefenseTeamPreferences;
            yield return DoWithLoadingScreen(GWSaveHeroLoader.DoRequest);
        }
    }

    /// <summary>
    /// Keeps UserData.DefenseTeam pointing at a usable team. Example with 5 teams: index 3 holding
    /// a partial team reverts to the pushed index; index 7 becomes the pushed index 2, or 0 if the
    /// pushed index was also 5 or more.
    /// </summary>
    public void ValidateDefenseTeam()
    {
        Team[] teams = GWGameState.Inst.UserData.Teams;
        if (teams != null)
        {
            // Make sure the team is valid before continuing
            if (UserData.DefenseTeam < teams.Length)
            {
                if (Team.IsEmptyTeam(teams[UserData.DefenseTeam]) ||
                    !Team.IsFullTeam(teams[UserData.DefenseTeam]))
                {
                    UserData.DefenseTeam = defenseTeamOnPush;
                }
            }
            else
            {
                // Edge case: Can save with an "empty" (greyed out) team selection, let the preference system figure out what team to pick. 
                UserData.DefenseTeam = (defenseTeamOnPush < teams.Length) ? defenseTeamOnPush : 0;
            }
        }
    }

    /// <summary>
    /// Null current values never need saving; a missing snapshot or a length change always does;
    /// otherwise any differing element does. Example: [1,2,3] against [1,3,2] returns true at index
    /// 1.
    /// </summary>
    private bool DoesDefenseValuesNeedSaving()
    {
        int[] defenseValues = UserData.DefenseTeamPreferences;

        if (defenseValues == null)
        {
            return false;
        }

        if (defensePreferencesOnPush == null || defenseValues.Length != defensePreferencesOnPush.Length)
        {
            return true;
        }

        for (int i = 0; i < defenseValues.Length; i++)
        {
            if (defenseValues[i] != defensePreferencesOnPush[i])
            {
                return true;
            }
        }

        return false;
    }

    // For Defender Battles
    public IEnumerator FightPlayer(GWUserData opponent, bool isCasual)
    {
        // Fills the global battle state before the puzzle intro is pushed: PvP mode, the
        // opponent's defense team, invade unless this is a revenge fight, and casual or ranked;
        // training and guild war are cleared.
        opponent.IsPvPData = true;
        GWGameState.Inst.PvPUserData = opponent;
        GWGameState.Inst.SetDefendingTeam(opponent.GetDefenseTeam());
        GWGameState.Inst.BattleMode = GWGameState.BattleModes.PvP;
        GWGameState.Inst.IsInvade = !opponent.Revenge;
        GWGameState.Inst.IsCasual = isCasual;
        GWGameState.Inst.IsTraining = false;
        GWGameState.Inst.IsGuildWar = false;
        
        RefreshTeamList = true;
        
        yield return GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(PuzzleIntroPrefab, null, false, false, new PuzzleIntroMenu.InitData(PuzzleIntroMenu.Modes.Battle, false));     // Note the puzzle menu will requery for pvp data when we get far enough
    }

    public void LaunchTierRewards()             
    {
        GWMenuSuperSystem.Inst.LaunchPvPTierRewardsMenu();
    }
    
    public void LaunchPvPRewards()
    {
        // With no leaderboard entry loaded, DEFAULT_LEADERBOARD_RANK is passed instead of the
        // hero's rank.
        GWMenuSuperSystem.Inst.LaunchPvPLeaderboardsRewardsMenu(GWGameState.Inst.HeroLeaderboardEntry != null ? GWGameState.Inst.HeroLeaderboardEntry.GetRank : LeaderboardEntry.DEFAULT_LEADERBOARD_RANK);
    }

    public void LaunchHelp()
    {
        GWMenuSuperSystem.Inst.LaunchPvPHelpMenu();
    }

    public void ToggleAvatar(bool showAvatar)
    {
        // Scaling happens before the avatar becomes visible; hiding only deactivates it.
        if (showAvatar)
        {
            KingdomBackdrop.Inst.ScaleAvatarToAspectRatio();
        }

        KingdomBackdrop.Inst.BackgroundAvatar.gameObject.SetActive(showAvatar);
    }

    public void ShowOpponentTutorial()
    {
        if (!UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.PvPChooseOpponent))
        {
            // Targets the first opponent button of the active tab for the choose-opponent
            // tutorial, with its offset measured relative to this menu; the tutorial is shown
            // until that step is completed.
            GWPvPOpponentTabPanel opponentPanel = TabButtons[(int)ActiveTab].ActivatedPanel as GWPvPOpponentTabPanel;
            GWButton playerButton = opponentPanel.OpponentButtons[0];
            Vector3 offset = GetPositionOfChildRelativeToMenu(playerButton.gameObject);

            if (playerButton != null)
            {
                GWMenuSuperSystem.Inst.LaunchInteractionTutorialMenu(TutorialMenu.TutorialStep.PvPChooseOpponent, ref playerButton, offset.x, offset.y, true);
            }
        }
    }
}
