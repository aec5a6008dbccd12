/*
 * Drives the troop collection screen, where the player browses troops, weapons, pets, banners,
 * classes and bonuses on tabs next to an editable team list. Each tab is a UIModes value whose int
 * doubles as the tab index. Switching modes swaps which of three FilterData objects is active and
 * rebuilds the card grid through a single shared coroutine. Rebuilds start from the item
 * remembered for that mode, so the selection can be restored. OnPush starts PushAsync, which sets
 * up the backdrop, the team list, the filters and the first grid, then may launch one tutorial.
 * OnActivate and OnDeactivate must be paired because they subscribe to and unsubscribe from game
 * state events and save and restore shared flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Dalnorex.Utility;
using UnityEngine;

public partial class TroopCollectionMenu : GWTabPanelMenu, TeamListParent
{
    public const int TROOP_CARD_STACK_SIZE = 20;

    public const int HERO_LEVEL_MAX_FOR_TROOPS_TUTORIAL = 6;

    [HideInInspector]
    public FilterData ActiveFilter;

    [HideInInspector]
    public FilterData TroopsFilter;

    [HideInInspector]
    public FilterData PetsFilter;

    [HideInInspector]
    public FilterData BannersFilter;

    public UISprite FilterSprite;

    public UISprite BannersFilterSprite;

    public int SelectedTeam = -1;

    public int InitialSelectedCardID = -1;

    [HideInInspector]
    public TutorialMenu.TutorialStep TutorialStepRunOnEnter = TutorialMenu.TutorialStep.Unset;

    private TutorialMenu.TutorialStep NextTutorialStep = TutorialMenu.TutorialStep.Unset;

    /// <summary>
    /// Starts at UIModes.Count rather than a real mode, so the first assignment of any real mode
    /// passes the inequality check in the UIMode setter and runs the full switch.
    /// </summary>
    private UIModes _UIMode = UIModes.Count;

    /// <summary>
    /// Holds one remembered selection per mode, indexed by (int)UIMode, as either a TroopShim or a
    /// PetData; readers cast with "as", so an entry of the wrong type reads as null.
    /// </summary>
    private object[] PreviousSelectedItemData = new object[6];

    [HideInInspector]
    public int OverrideBackgroundKingdomId = -1;

    public TeamList TeamListPrefab;

    public GameObject TeamListObject;

    public GameObject CollectionParent;

    public GameObject TroopsGroup;

    public TroopLayoutData TroopLayoutData;

    public UIWidget CardDisplayArea;

    public GWButton FilterButton;

    public TroopCollectionFilterMenu FilterMenuPrefab;

    public UIPanel UIBlocker;

    public SetKingdomBackdrop BackdropSetter;

    public OnDragNotify DragNotifier;

    [HideInInspector]
    public Team OverrideTeam;

    public UILabel TroopLetter;

    public UIWidget ArrowUp;

    public UIWidget ArrowDown;

    public UIWidget ArrowValueUp;

    public UIWidget ArrowValueDown;

    public GWSizer TabButtonsSizer;

    public GWButton BackButton;

    public TroopCollectionBreakdownMenu TroopCollectionBreakdownMenuPrefab;

    public UISprite CollectionControllerCallout;

    public GameObject[] DisabledObjectsOnTeamListFocus;

    public GameObject NoItemsToDisplayGroup;

    public TasksMenu TasksMenuPrefab;

    public GameObject TasksButton;

    public GWButtonChat ChatButton;

    public GWArcProgressBar PetMasteryNextFiveLevelRewardProgressBar;

    public GWArcProgressBar PetMasteryCurrentProgressBar;

    public RewardCycleOverridableDisplayItem PetMasteryNextMajorRewardItem;

    public UILabel PetMasteryMilestoneRewardHelpText;

    private bool onEnterProfileState;

    public UIModes StartingUIMode;

    private TroopShim[] AllTroops;

    private Stack<TroopCard> TroopCardTroopsStack;

    private Stack<TroopCard> TroopCardSpellsStack;

    private List<char> ValidNameFirstLetters;

    private List<TroopCardPosition> FilteredTroopCards;

    private List<TroopCardPosition> ReverseFilteredTroopCards;

    private int TopTroopCardYIndex;

    private int LastKingdomID;

    private bool IsBusy;

    private bool IsBlocked;

    private bool IsDefendMode;

    public bool IsShowingTutorial;

    private bool AllowMouseTutorialTroopSelect;

    private bool SavingRenameTeam;

    public GameObject DraggedObject;

    private Coroutine BuildTroopListCoroutine;

    private bool forceSaveData;

    private Team[] startTeams;

    /// <summary>
    /// Pets is the only mode that uses PetsFilter and hides the team list.
    /// </summary>
    public bool IsDisplayingPets => UIMode == UIModes.Pets;

    public bool IsArenaMode
    {
        get;
        set;
    }

    public bool ShowSelectedTeam
    {
        get;
        set;
    }

    private GWUserData UserData => GWGameState.Inst.UserData;

    public override int ActiveTabIndex
    {
        get
        {
            return (int)UIMode;
        }
        set
        {
            UIMode = (UIModes)value;
        }
    }

    public override int InitialTabIndex
    {
        get
        {
            return (int)StartingUIMode;
        }
        set
        {
            StartingUIMode = (UIModes)value;
        }
    }

    /// <summary>
    /// Setting the mode is ignored when the value is unchanged or IsUIModeDisabled rejects it.
    /// Otherwise it switches filter, visibility and grid content in one step.
    /// </summary>
    public UIModes UIMode
    {
        get
        {
            return _UIMode;
        }
        set
        {
            if (_UIMode != value && !IsUIModeDisabled(value))
            {
                SoundManager.Inst.PlayByPath("Sounds/FX/ButtonDown.mp3");
                // Runs before _UIMode changes, so it acts while the outgoing mode is still
                // current.
                SetCachedElement();
                int modeIndex = (int)value;
                _UIMode = value;
                // Pets and Banners each keep their own filter; Troops, Weapons, Class and Bonuses
                // all share TroopsFilter, and only the weapons flag below tells Troops and Weapons
                // apart.
                ActiveFilter = ((_UIMode == UIModes.Pets) ? PetsFilter : ((_UIMode == UIModes.Banners) ? BannersFilter : TroopsFilter));
                ActiveFilter.FilterShowWeapons = (_UIMode == UIModes.Weapons);
                // The card grid is only shown for Troops, Weapons and Pets; Banners, Class and
                // Bonuses use their tab panels instead.
                CollectionParent.SetActive(_UIMode == UIModes.Troops || _UIMode == UIModes.Weapons || _UIMode == UIModes.Pets);
                TeamList.SuggestATroopAllowed = (_UIMode == UIModes.Troops || _UIMode == UIModes.Weapons);
                TeamListObject.SetActive(_UIMode != UIModes.Pets);
                NoItemsToDisplayGroup.SetActive(value: false);
                if (TabButtons[5].ActivatedPanel != null)
                {
                    TabButtons[5].ActivatedPanel.gameObject.SetActive(_UIMode == UIModes.Pets);
                }
                if (CollectionParent.activeSelf)
                {
                    // Rebuilds from the item last remembered for the new mode, cast to the type
                    // that mode stores.
                    if (_UIMode == UIModes.Pets)
                    {
                        BuildTroopList(PreviousSelectedItemData[modeIndex] as PetData);
                        if (TeamListActive)
                        {
                            // The team list is hidden in Pets mode, so it must also give up focus.
                            TeamList.OnLostFocus();
                        }
                    }
                    else
                    {
                        BuildTroopList(PreviousSelectedItemData[modeIndex] as TroopShim);
                    }
                    // If the selection is not a card, for example it is still in the team list,
                    // the first visible card becomes the selection; with an empty grid it becomes
                    // null.
                    if (!(SelectedElement is TroopCard) && !(SelectedElement is PetCard))
                    {
                        SelectedElement = ((FilteredTroopCards.Count == 0) ? null : FindFirstVisibleCard());
                    }
                    // While the team list keeps focus, the card stays selected for navigation but
                    // is not drawn as highlighted.
                    if (TeamListActive && SelectedElement != null)
                    {
                        SelectedElement.Selected = false;
                    }
                    JumpToSelectedCard();
                }
                else if (SelectedElement is TroopCard)
                {
                    SelectTeamList();
                }
            }
        }
    }

    public int GetCurrentDifficulty()
    {
        return UserData.Difficulty;
    }

    public static List<TroopCard> TroopCards
    {
        get;
        set;
    }

    public static List<PetCard> PetCards
    {
        get;
        set;
    }

    public static List<string> TroopTypes
    {
        get;
        set;
    }

    public static List<string> WeaponTypes
    {
        get;
        set;
    }

    public static List<string> SpellEffects
    {
        get;
        set;
    }

    public static List<string> Traits
    {
        get;
        set;
    }

    public static List<PetData.EffectType> PetTypes
    {
        get;
        set;
    }

    public List<KingdomData> Kingdoms
    {
        get;
        private set;
    }

    public TeamList TeamList
    {
        get;
        private set;
    }

    /// <summary>
    /// Integer division drops a partial last row: 45 cards with 8 per row gives 5 rows.
    /// </summary>
    private int NumRows => FilteredTroopCards.Count / TroopLayoutData.TroopsInRow;

    /// <summary>
    /// Reads as false when no team list has been created yet.
    /// </summary>
    public bool TeamListActive => (TeamList != null) ? TeamList.HasFocus : false;

    public UIModes UIModeTroops => UIModes.Troops;

    public UIModes UIModeWeapons => UIModes.Weapons;

    public UIModes UIModeBanners => UIModes.Banners;

    public UIModes UIModeClasses => UIModes.Class;

    public UIModes UIModeBonuses => UIModes.Bonuses;

    public UIModes UIModePets => UIModes.Pets;

    /// <summary>
    /// Each filter made in the inspector is kept; only missing ones are created. The troop and pet
    /// filters share one filter sprite, while banners use their own.
    /// </summary>
    public void Awake()
    {
        TroopCardTroopsStack = new Stack<TroopCard>();
        TroopCardSpellsStack = new Stack<TroopCard>();
        FilteredTroopCards = new List<TroopCardPosition>();
        if (TroopsFilter == null)
        {
            TroopsFilter = new FilterData();
        }
        if (PetsFilter == null)
        {
            PetsFilter = new FilterData();
        }
        if (BannersFilter == null)
        {
            BannersFilter = new FilterData();
        }
        TroopsFilter.FilterSprite = FilterSprite;
        PetsFilter.FilterSprite = FilterSprite;
        PetsFilter.FilterMode = FilterData.FilterType.Pets;
        BannersFilter.FilterSprite = BannersFilterSprite;
        BannersFilter.FilterMode = FilterData.FilterType.Banners;
    }

    public void Start()
    {
        StartCoroutine(DoPopulate());
    }

    /// <summary>
    /// Resets all three filters. If PushAsync has not already built the team list, this builds it,
    /// shifts it down by half its background height and starts it on team 0 of the user's data.
    /// </summary>
    public void PopulateComplete()
    {
        TroopsFilter.Init(reset: true, onlyShowwWeapons: false, closeDisableKingdom: false);
        PetsFilter.Init(reset: true, onlyShowwWeapons: false, closeDisableKingdom: false);
        BannersFilter.Init(reset: true, onlyShowwWeapons: false, closeDisableKingdom: false);
        if (TeamList == null)
        {
            UIPanel component = GetComponent<UIPanel>();
            TeamList = global::TeamList.Create(this, TeamListPrefab.gameObject, TeamListObject.transform, component.depth + 5);
            TeamList.transform.localPosition -= new Vector3(0f, TeamList.Background.height / 2f);
            TeamList.Init(UserData, 0, TeamList.ConfigFlags.ChangeTeamName | TeamList.ConfigFlags.ChangeTeamType | TeamList.ConfigFlags.NoRestraints | TeamList.ConfigFlags.DisplayAttackPoints | TeamList.ConfigFlags.DangerousShowOwnedTroopCounts);
        }
    }

    /// <summary>
    /// IsBusy stays true until the panel has faded in. The order matters: the team list and filters
    /// are prepared before the mode is set, because setting the mode starts the grid build that
    /// reads them.
    /// </summary>
    private IEnumerator PushAsync()
    {
        IsBusy = true;
        GWUserData userData = UserData;
        // The recruit tutorial needs a card to focus on, must be opened on the Troops tab, needs
        // either recruit step unfinished, and applies only up to level 6.
        bool runEquipTroopTutorial = InitialSelectedCardID > 0 && StartingUIMode == UIModes.Troops && (!userData.HasCompletedTutorial(TutorialMenu.TutorialStep.TroopMenuAddTroop) || !userData.HasCompletedTutorial(TutorialMenu.TutorialStep.TroopMenuAddTroop2)) && userData.Level <= 6;
        // The weapon tutorial needs at least two owned weapons and also applies only up to level
        // 6.
        bool runEquipWeaponTutorial = userData.WeaponsOwned.Length >= 2 && !userData.HasCompletedTutorial(TutorialMenu.TutorialStep.WeaponSelectTab) && userData.Level <= 6;
        bool runTutorial = TutorialStepRunOnEnter != TutorialMenu.TutorialStep.Unset;
        GWMenuSuperSystem.Inst.PushLoadingScreen();
        // The backdrop comes from the first source that applies: a kingdom locked by the active
        // filter, then OverrideBackgroundKingdomId, then the backdrop setter's own kingdom.
        if (ActiveFilter.DisableKingdoms && ActiveFilter.FilterKingdom != -1)
        {
            GWMenuSuperSystem.Inst.KingdomBackdrop.SetKingdom(KingdomDataMgr.Inst.GetKingdomData(ActiveFilter.FilterKingdom));
        }
        else if (OverrideBackgroundKingdomId != -1)
        {
            GWMenuSuperSystem.Inst.KingdomBackdrop.SetKingdom(KingdomDataMgr.Inst.GetKingdomData(OverrideBackgroundKingdomId));
        }
        else
        {
            BackdropSetter.RefreshKingdomId();
            BackdropSetter.Refresh();
        }
        if ((bool)FilterButton)
        {
            FilterButton.gameObject.SetActive(value: true);
        }
        // Creates the team list the same way PopulateComplete does, without its Init call, since
        // one of the Init calls below always runs.
        if (TeamList == null)
        {
            UIPanel component = GetComponent<UIPanel>();
            TeamList = global::TeamList.Create(this, TeamListPrefab.gameObject, TeamListObject.transform, component.depth + 5);
            TeamList.transform.localPosition -= new Vector3(0f, TeamList.Background.height / 2f);
        }
        // The tasks button appears only once the tutorial and the first two map quests are
        // complete.
        TasksButton.SetActive(userData.IsTutorialComplete() && userData.IsFirstMapQuestComplete() && userData.IsSecondMapQuestComplete());
        // Team source priority: an external team being edited, then the arena attacking team, then
        // the user's own teams.
        if (OverrideTeam != null)
        {
            TeamList.IsSelectingDefenseTeam = false;
            TeamList.Init(OverrideTeam, TeamList.ConfigFlags.ExternalPlayerEditTeam);
        }
        else if (IsArenaMode)
        {
            TeamList.IsSelectingDefenseTeam = false;
            TeamList.Init(GWGameState.Inst.AttackingTeam, TeamList.ConfigFlags.ArenaTeam);
        }
        else
        {
            // The saved team is used only when ShowSelectedTeam is set and LastSelectedTeam is in
            // range; with 5 teams and LastSelectedTeam 7, team 0 is used.
            int savedTeamIndex = ShowSelectedTeam ? userData.LastSelectedTeam : 0;
            savedTeamIndex = ((userData.LastSelectedTeam >= 0 && userData.LastSelectedTeam < userData.Teams.Length) ? savedTeamIndex : 0);
            // An explicit SelectedTeam wins, then the defense team in defend mode, then the saved
            // index.
            int selectedTeamId = (SelectedTeam >= 0) ? SelectedTeam : (IsDefendMode ? userData.DefenseTeam : savedTeamIndex);
            TeamList.IsSelectingDefenseTeam = IsDefendMode;
            TeamList.ShowTeamSelection = ShowSelectedTeam;
            TeamList.Init(userData, selectedTeamId, TeamList.ConfigFlags.ChangeTeamName | TeamList.ConfigFlags.ChangeTeamType | TeamList.ConfigFlags.NoRestraints | TeamList.ConfigFlags.DisplayAttackPoints | TeamList.ConfigFlags.DangerousShowOwnedTroopCounts);
        }
        // Arena mode hides tabs 0, 3, 4 and 5, leaving the others available.
        TabButtons[0].gameObject.SetActive(!IsArenaMode);
        TabButtons[4].gameObject.SetActive(!IsArenaMode);
        TabButtons[3].gameObject.SetActive(!IsArenaMode);
        TabButtons[5].gameObject.SetActive(!IsArenaMode);
        // Waits one frame so the team list and tab changes take effect before the filters are set
        // up.
        yield return null;
        // The troop filter is reset whenever it carries a restriction or a tutorial will run, so
        // tutorial cards are not hidden by leftover filtering. The same flag also decides
        // closeDisableKingdom.
        bool resetFilter = TroopsFilter.DisableKingdoms || TroopsFilter.DisablePetType || TroopsFilter.DisableTroopType || TroopsFilter.DoTroopsHaveManaColorRequirements || runEquipTroopTutorial || runEquipWeaponTutorial || runTutorial;
        TroopsFilter.Init(resetFilter, StartingUIMode == UIModes.Weapons, resetFilter);
        PetsFilter.Init(PetsFilter.DisableKingdoms || PetsFilter.DisablePetType || PetsFilter.DisableTroopType || PetsFilter.DoTroopsHaveManaColorRequirements, onlyShowwWeapons: false, closeDisableKingdom: false);
        BannersFilter.Init(BannersFilter.DisableKingdoms || BannersFilter.DisablePetType || BannersFilter.DisableTroopType || BannersFilter.DoTroopsHaveManaColorRequirements, onlyShowwWeapons: false, closeDisableKingdom: false);
        // Set here as well as in the UIMode setter, because the setter skips all its work when the
        // mode already equals StartingUIMode.
        ActiveFilter = ((StartingUIMode == UIModes.Pets) ? PetsFilter : ((StartingUIMode == UIModes.Banners) ? BannersFilter : TroopsFilter));
        ActiveFilter.FilterShowWeapons = (StartingUIMode == UIModes.Weapons);
        RefreshPetMasteryInfo();
        BuildKingdomList();
        // Stored before the mode is set so that the setter's grid build starts from this item.
        PreviousSelectedItemData[(int)StartingUIMode] = FindInitiallySelectedData();
        TabButtons[(int)StartingUIMode].Toggled = true;
        if (UIMode != StartingUIMode)
        {
            UIMode = StartingUIMode;
        }
        // If the setter already started a build, BuildTroopList returns that running coroutine and
        // these arguments are dropped. Either way this waits for the grid to finish.
        yield return BuildTroopList(PreviousSelectedItemData[(int)StartingUIMode] as TroopShim, PreviousSelectedItemData[(int)StartingUIMode] as PetData);
        for (int i = 0; i < TabButtons.Count; i++)
        {
            TabButtons[i].ActivatedPanel.Init(this);
        }
        // The first card becomes the selection but is left unhighlighted, because SelectTeamList
        // then gives focus to the team list.
        SelectedElement = FindFirstVisibleCard();
        if (SelectedElement != null)
        {
            SelectedElement.Selected = false;
            JumpToSelectedCard();
        }
        SelectTeamList();
        BlockUI(null, block: false);
        TroopLetter.alpha = 0f;
        UpdatePageArrowVisibilities();
        GWMenuSuperSystem.Inst.PopLoadingScreen();
        yield return HelperFunctions.FadePanel(Panel, Panel.alpha, 1f);
        IsBusy = false;
        // At most one tutorial starts: recruit, then weapon, then the step requested through
        // TutorialStepRunOnEnter.
        if (runEquipTroopTutorial)
        {
            StartCoroutine(RunRecruitTroopTutorial(InitialSelectedCardID));
            yield break;
        }
        if (runEquipWeaponTutorial)
        {
            StartCoroutine(RunEquipWeaponTutorial());
            yield break;
        }
        if (!runTutorial)
        {
            yield break;
        }
        switch (TutorialStepRunOnEnter)
        {
            // The level-up tutorial targets the troop id from the game features, not
            // InitialSelectedCardID.
            case TutorialMenu.TutorialStep.TroopMenuLevelTroopSelectTroop:
                {
                    RunSelectCraftTroopTutorial(GWGameState.Inst.Features.UpgradeTutorialsTroopId, TutorialMenu.TutorialStep.TroopMenuLevelTroopSelectTroop, TutorialMenu.TutorialStep.TroopMenuLevelTroopSelectCrafting, TutorialMenu.TutorialStep.UpgradeMenuLevelTroopsUpgradeGeneral);
                    TutorialStepRunOnEnter = TutorialMenu.TutorialStep.Unset;
                    break;
                }
            case TutorialMenu.TutorialStep.TroopMenuTraitTroopSelectTroop:
                {
                    RunSelectCraftTroopTutorial(InitialSelectedCardID, TutorialMenu.TutorialStep.TroopMenuTraitTroopSelectTroop, TutorialMenu.TutorialStep.TroopMenuTraitTroopSelectCrafting, TutorialMenu.TutorialStep.UpgradeMenuTraitTroopSelectTraits);
                    TutorialStepRunOnEnter = TutorialMenu.TutorialStep.Unset;
                    break;
                }
            case TutorialMenu.TutorialStep.TroopMenuAscendTroopSelectTroop:
                {
                    RunSelectCraftTroopTutorial(InitialSelectedCardID, TutorialMenu.TutorialStep.TroopMenuAscendTroopSelectTroop, TutorialMenu.TutorialStep.TroopMenuAscendTroopSelectCrafting, TutorialMenu.TutorialStep.UpgradeMenuAscendTroopSelectAscension);
                    TutorialStepRunOnEnter = TutorialMenu.TutorialStep.Unset;
                    break;
                }
            case TutorialMenu.TutorialStep.TroopMenuWeaponUpgradeSelect:
                {
                    // Weapon cards are matched by WeaponIdOverride. If none matches, an error is
                    // logged and TutorialStepRunOnEnter stays set.
                    GWButton gWButton = TroopCards.Find((TroopCard el) => el.WeaponIdOverride == InitialSelectedCardID);
                    if (gWButton == null)
                    {
                        Debug.LogError("Couldn't find Weapon: " + InitialSelectedCardID);
                    }
                    else
                    {
                        StartCoroutine(RunSelectCraftTroopTutorial(gWButton, TutorialMenu.TutorialStep.TroopMenuWeaponUpgradeSelect, TutorialMenu.TutorialStep.TroopMenuWeaponUpgradeSelectCrafting, TutorialMenu.TutorialStep.WeaponUpgradeMenuGeneral));
                        TutorialStepRunOnEnter = TutorialMenu.TutorialStep.Unset;
                    }
                    break;
                }
            // Unlike the other cases, this one leaves TutorialStepRunOnEnter unchanged.
            case TutorialMenu.TutorialStep.TroopsMenuClassGoToTab:
                {
                    StartCoroutine(RunEquipClassTutorial());
                    break;
                }
        }
    }

    public override void OnPush()
    {
        StartCoroutine(PushAsync());
    }

    /// <summary>
    /// If HelperFunctions.CheckTeamTroopAmounts reports a change to OverrideTeam, which it receives
    /// by ref, the team list is re-initialised with it under its current configuration.
    /// </summary>
    public override void OnEnter()
    {
        base.OnEnter();
        ChatButton.ShouldEnableChatButton(allowTurnOn: true);
        if (HelperFunctions.CheckTeamTroopAmounts(UserData, ref OverrideTeam))
        {
            TeamList.Init(OverrideTeam, TeamList.Configuration);
        }
    }

    public override void CloseMenu()
    {
        // Closing is ignored while a tutorial is showing or while the team list is changing its UI
        // mode.
        if (!IsShowingTutorial && !((TeamList != null) ? TeamList.ChangingUIMode : false))
        {
            // Any drag in progress is ended first so the dragged object is not left mid-drag after
            // the menu hides.
            if (DraggedObject != null)
            {
                UICamera.Notify(DraggedObject, "OnDragEnd", null);
            }
            StartCoroutine(HideTroopMenu());
        }
    }

    /// <summary>
    /// Must be paired with OnDeactivate. It saves ProfileMenu.CanFightOpponent for restoring and
    /// blocks fights while open. It also records the current backdrop kingdom so it can be put back
    /// afterwards.
    /// </summary>
    public void OnActivate()
    {
        onEnterProfileState = ProfileMenu.CanFightOpponent;
        ProfileMenu.CanFightOpponent = false;
        GWGameState.Inst.OnUserDataChanged += OnRefresh;
        GWLocalSave.Inst.OnSettingsChanged += OnSettingsChanged;
        OnSettingsChanged();
        LastKingdomID = GWMenuSuperSystem.Inst.KingdomBackdrop.Kingdom.Id;
        CacheSaveVariables();
    }

    public void OnDeactivate()
    {
        // Handlers are removed only from instances that still exist, since either manager may be
        // gone during shutdown.
        ProfileMenu.CanFightOpponent = onEnterProfileState;
        if (GWGameState.Inst != null)
        {
            GWGameState.Inst.OnUserDataChanged -= OnRefresh;
        }
        if (GWLocalSave.Inst != null)
        {
            GWLocalSave.Inst.OnSettingsChanged -= OnSettingsChanged;
        }
        // Stops profile updates on every card still in the filtered grid.
        for (int i = 0; i < FilteredTroopCards.Count; i++)
        {
            if (FilteredTroopCards[i].TroopCard != null)
            {
                FilteredTroopCards[i].TroopCard.DisableProfileUpdates();
            }
            if (FilteredTroopCards[i].PetCard != null)
            {
                FilteredTroopCards[i].PetCard.SetProfileUpdates(updates: false);
            }
        }
        KingdomData kingdomData = KingdomDataMgr.Inst.GetKingdomData(LastKingdomID);
        // The backdrop is not restored when the screen beneath is PvPv2Menu or GuildWarsMenu,
        // leaving their backdrop alone.
        if (kingdomData != null && !(GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() is PvPv2Menu) && !(GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() is GuildWarsMenu))
        {
            GWMenuSuperSystem.Inst.KingdomBackdrop.SetKingdom(kingdomData);
        }
        OverrideTeam = null;
    }

    /// <summary>
    /// Goes through the static TroopCards list, so it affects every card in that list, including
    /// cards the current filter hides.
    /// </summary>
    public void OnSettingsChanged()
    {
        foreach (TroopCard TroopCard in TroopCards)
        {
            TroopCard.UpdateManaValueVisibilty();
        }
    }

    /// <summary>
    /// Data changes are ignored during a tutorial and otherwise handled at the end of the frame, so
    /// several changes in one frame are seen after they have all been applied.
    /// </summary>
    public void OnRefresh()
    {
        if (!IsShowingTutorial)
        {
            HelperFunctions.DoActionAtEndOfFrame(OnRefreshEndOfFrame);
        }
    }

    /// <summary>
    /// Rebuilds the grid after a data change and tries to keep the same item selected. The
    /// selection then goes to that card or to the team list.
    /// </summary>
    private void OnRefreshEndOfFrame()
    {
        bool useTeamList = false;
        TroopCardPosition currentTroopData = FilteredTroopCards.Find((TroopCardPosition e) => e.IsSelectedElement(SelectedElement));
        TroopShim currentTroopShim = (currentTroopData != null) ? currentTroopData.TroopData : null;
        PetData currentPetData = (currentTroopData != null) ? currentTroopData.PetInfoData : null;
        if (SelectedElement != null)
        {
            SelectedElement.Selected = false;
        }
        int previousIndex = -1;
        if (currentTroopShim != null)
        {
            currentTroopShim.UpdateTroopProgress(GWGameState.Inst.UserData.GetTroopProgress(currentTroopShim.Id));
            // With the Upgradable sort, a refresh can move the selected item, so its index is kept
            // and a neighbour at index plus or minus one is passed to the rebuild. Find returns
            // whichever neighbour comes first in the list.
            if (ActiveFilter.FilterOrder == SortOrders.Upgradable)
            {
                previousIndex = currentTroopData.Index;
                currentTroopData = FilteredTroopCards.Find((TroopCardPosition e) => e.Index == currentTroopData.Index - 1 || e.Index == currentTroopData.Index + 1);
                currentTroopShim = ((currentTroopData != null) ? currentTroopData.TroopData : null);
            }
        }
        else if (currentPetData != null && ActiveFilter.FilterOrder == SortOrders.Upgradable)
        {
            previousIndex = currentTroopData.Index;
            currentTroopData = FilteredTroopCards.Find((TroopCardPosition e) => e.Index == currentTroopData.Index - 1 || e.Index == currentTroopData.Index + 1);
            currentPetData = ((currentTroopData != null) ? currentTroopData.PetInfoData : null);
        }
        foreach (TroopCardLarge TroopCard in TroopCards)
        {
            // Cards whose troop id is 6000 or more get TeamUsage reset to 0 and their quantity
            // redrawn.
            if (TroopCard.TroopData.Id >= 6000)
            {
                TroopCard.TroopData.TeamUsage = 0;
                TroopCard.UpdateQuantity();
            }
        }
        RefreshPetMasteryInfo();
        OnSettingsChanged();
        if (currentPetData != null)
        {
            BuildTroopList(currentPetData);
        }
        else
        {
            BuildTroopList(currentTroopShim);
        }
        // After an Upgradable rebuild, the card now at the old index is chosen, so the cursor
        // keeps its position rather than following the item.
        if (ActiveFilter.FilterOrder == SortOrders.Upgradable && previousIndex >= 0)
        {
            currentTroopData = FilteredTroopCards.Find((TroopCardPosition e) => e.Index == previousIndex);
            currentTroopShim = ((currentTroopData != null) ? currentTroopData.TroopData : null);
            currentPetData = ((currentTroopData != null) ? currentTroopData.PetInfoData : null);
        }
        if (currentPetData != null)
        {
            currentTroopData = FilteredTroopCards.Find((TroopCardPosition e) => e.PetInfoData == currentPetData);
        }
        else
        {
            currentTroopData = FilteredTroopCards.Find((TroopCardPosition e) => e.TroopData == currentTroopShim);
        }
        SelectedElement = ((currentTroopData != null) ? currentTroopData.GetCardSelectionElement() : null);
        if (!IsArenaMode)
        {
            TeamList.OnRefresh(UserData);
        }
        if (SelectedElement != null)
        {
            bool highlightCard = true;
            // Only a troop card is highlighted, and only when the team list lacks focus; pet cards
            // and the team-list-focused case hand selection to the team list.
            if (!(SelectedElement is TroopCard) || TeamListActive)
            {
                highlightCard = false;
            }
            if (highlightCard)
            {
                SelectedElement.Selected = true;
            }
            else
            {
                useTeamList = true;
            }
            JumpToSelectedCard();
        }
        else
        {
            useTeamList = true;
        }
        if (useTeamList)
        {
            if (null == SelectedElement)
            {
                // When nothing could be reselected and the grid is scrolled, it is rebuilt from
                // the top with no remembered item. Then the scroll is reset and the first visible
                // card is taken.
                if (TopTroopCardYIndex != 0)
                {
                    BuildTroopList((TroopShim)null, (PetData)null);
                }
                TroopsGroup.transform.localPosition = Vector3.zero;
                SelectedElement = ((FilteredTroopCards.Count == 0) ? null : FindFirstVisibleCard());
            }
            // The team list is hidden in Pets mode, so it is not given focus there.
            if (UIMode != UIModes.Pets)
            {
                SelectTeamList();
            }
        }
    }

    /// <summary>
    /// Runs on the GWGameState instance rather than this menu, so it keeps going even if this
    /// menu's object is disabled.
    /// </summary>
    public Coroutine ResetFilterOverrides()
    {
        return GWGameState.Inst.StartCoroutine(ResetFilterOverridesAsync());
    }

    /// <summary>
    /// The filters are restored one after another, with a frame between each, from their saved
    /// JSON.
    /// </summary>
    private IEnumerator ResetFilterOverridesAsync()
    {
        yield return ResetFilterOverrideAsync(GWLocalSave.SavedTroopsFilterJSON, TroopsFilter);
        yield return null;
        yield return ResetFilterOverrideAsync(GWLocalSave.SavedPetsFilterJSON, PetsFilter);
        yield return null;
        yield return ResetFilterOverrideAsync(GWLocalSave.SavedBannersFilterJSON, BannersFilter);
    }

    /// <summary>
    /// An empty string, a failed parse or a non-FilterData result all end with
    /// ResetFilterOverrides(null). Parsing runs as a threaded job, and the coroutine checks once
    /// per end of frame until it is done.
    /// </summary>
    private IEnumerator ResetFilterOverrideAsync(string savedJson, FilterData Filter)
    {
        FilterData filterData = null;
        if (!string.IsNullOrEmpty(savedJson))
        {
            ThreadedJob job = DeserializeJSONThreadedJob.DeserializeAsset<FilterData>(savedJson, delegate(object filter)
            {
                filterData = (filter as FilterData);
            }, delegate(Exception e, string report)
            {
                Debug.LogException(e);
                Debug.LogError(report);
                filterData = null;
            });
            while (!job.IsDone)
            {
                yield return HelperFunctions.waitForEndOfFrame;
            }
        }
        if (filterData != null)
        {
            // The target filter's mode is copied onto the parsed data, so saved JSON cannot change
            // a filter's type.
            filterData.FilterMode = Filter.FilterMode;
        }
        Filter.ResetFilterOverrides(filterData);
    }

    public void SetDefendMode(bool isDefendMode)
    {
        IsDefendMode = isDefendMode;
    }

    /// <summary>
    /// The teamList argument is not used; only the flag and the blocker panel change.
    /// </summary>
    public void BlockUI(TeamList teamList, bool block)
    {
        IsBlocked = block;
        UIBlocker.gameObject.SetActive(IsBlocked);
    }

    /// <summary>
    /// The kingdom list is replaced only when the owned count differs from the cached list. A null
    /// result keeps the old list. A new list is sorted by localized name with string.Compare.
    /// </summary>
    private void BuildKingdomList()
    {
        List<KingdomData> kingdomsFromStatus = UserData.GetKingdomsFromStatus(KingdomStatus.Owned);
        if (kingdomsFromStatus != null && (Kingdoms == null || kingdomsFromStatus.Count != Kingdoms.Count))
        {
            Kingdoms = kingdomsFromStatus;
            Kingdoms.Sort((KingdomData a, KingdomData b) => string.Compare(a.LocalizedName, b.LocalizedName));
        }
    }

    private Coroutine BuildTroopList(TroopShim cachedTroopData)
    {
        return BuildTroopList(cachedTroopData, null);
    }

    private Coroutine BuildTroopList(PetData cachedPetData)
    {
        return BuildTroopList(null, cachedPetData);
    }

    /// <summary>
    /// Only one grid build runs at a time, on GWGameState. While BuildTroopListCoroutine is
    /// non-null, the running coroutine is returned and these arguments are ignored, so callers who
    /// yield on it wait for that earlier build.
    /// </summary>
    private Coroutine BuildTroopList(TroopShim cachedTroopData = null, PetData cachedPetData = null)
    {
        if (BuildTroopListCoroutine == null)
        {
            BuildTroopListCoroutine = GWGameState.Inst.StartCoroutine(BuildTroopListAsync(cachedTroopData, cachedPetData));
        }
        return BuildTroopListCoroutine;
    }
}
