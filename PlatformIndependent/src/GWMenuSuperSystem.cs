/*
 * Holds each layered menu stack (background, primary, overlay, loading, popup, chat, error, debug,
 * web view) along with the menu prefabs and reused scene menus, and offers launch and return
 * helpers that push a menu onto the right stack and set it up. Controller input passes down the
 * layers in a fixed priority order and stops at the first one that takes it. A shared counter
 * keeps the loading screen up while any task needs it, so PushLoadingScreen and PopLoadingScreen
 * calls must pair. Battle launchers write battle state into GWGameState before pushing the puzzle
 * intro. Return helpers pop the primary stack back to a target menu and then wait until it stops
 * transitioning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// This class manages all the menus in the game.
/// </summary>
public class GWMenuSuperSystem : MonoBehaviour
{
	// copied from singleton class so we don't break the hundreds of GWMenuSuperSystem.Inst references in the code
	private static GWMenuSuperSystem _inst = null;
	/// <summary>
	/// Awake assigns the cached instance. Until then, and also after Unity destroys the object (its
	/// overloaded == null is then true), the getter searches the loaded scene with
	/// FindObjectOfType. That search returns null when no such component exists, and callers then
	/// fail on their first member access.
	/// </summary>
	public static GWMenuSuperSystem Inst
	{
		get
		{
			if (_inst == null)
				_inst = FindObjectOfType(typeof(GWMenuSuperSystem)) as GWMenuSuperSystem;
			return _inst;
		}
	}

	#region battle mode
	/// <summary>
	/// RecruitingTroops is 0 and Battling follows as 1. LaunchArena takes one of these values, but
	/// LaunchArenaAsync always sets BattleMode to Arena and picks the intro mode from the arena
	/// progress data.
	/// </summary>
	public enum ArenaModes : int
	{
		RecruitingTroops = 0, // not in battle
		Battling
	}
	#endregion

	/// <summary>
	/// Awake makes its transform the parent of pooled objects, so the scene must assign it before
	/// Awake runs.
	/// </summary>
	public UIRoot UIRoot;
	/// <summary>
	/// Each of these fields is a separate GWMenuSystem stack. GetMenuSystemFromType maps the enum
	/// onto them. OnControllerEvent offers input to the web view, debug, error, chat, popup,
	/// loading, overlay and primary stacks in that order, and never to the background stack.
	/// </summary>
	public GWMenuSystem BackgroundMenuSystem;
	public GWMenuSystem PrimaryMenuSystem;
	/// <summary>
	/// Tutorial layer. In OnControllerEvent it only sees press events, and the return value of its
	/// handler is ignored.
	/// </summary>
	public GWMenuSystem OverlayMenuSystem;
	/// <summary>
	/// Hosts the connecting menu. LoadingMenu is instantiated here as a child but is not pushed, so
	/// it never sits in this stack.
	/// </summary>
	public GWMenuSystem LoadingMenuSystem;
	public GWMenuSystem PopupMenuSystem;
	public GWMenuSystem ChatMenuSystem;
	public GWMenuSystem ErrorMenuSystem;
	public GWMenuSystem DebugMenuSystem;
	public GWMenuSystem WebViewMenuSystem;

	/// <summary>
	/// When the troops menu is hidden, it is reparented under this panel.
	/// </summary>
	public GameObject TroopCardPanel;
	/// <summary>
	/// Prefab references. Launchers hand one of these to PushMenu and then read the live menu back
	/// with GetTopMenu or FindMenuByType, or pass the setup data as the last PushMenu argument.
	/// </summary>
	public MessageDialog MessageDialogPrefab;
	public MessageDialogNews MessageNewsPrefab;
	public MessageDialogInput MessageInputPrefab;
	public MessageDialog MessageCalloutPrefab;
    public MessageDialog MessageCenteredCalloutPrefab;
	public KingdomBackdrop KingdomBackdrop;
	public DebugLoginMenu DebugLoginMenuPrefab;
	public WorldMap WorldMapPrefab;
	public QuestMenu QuestMenuPrefab;
	public KingdomMenu KingdomMenuPrefab;
	public TroopInfoMenu TroopInfoMenuPrefab;
	public UnlockCardMenu UnlockCardMenuPrefab;
	public SettingsMenu SettingsMenuPrefab;
	public LoadingMenu DefaultLoadingMenuPrefab;
	public NameCharacterMenu NameCharacterMenuPrefab;
	public LoadingPopup LoadingPopupPrefab;
	public MasteryChoiceMenu MasteryChoiceMenuPrefab;
	public ConnectingMenu ConnectingMenuPrefab;
	public EngagementMenu EngagementMenuPrefab;
	public PuzzleIntroMenu PuzzleIntroMenuPrefab;
	public PuzzleUI PuzzleUIPrefab;
	public HeroMenu HeroMenuPrefab;
	public ChatMenu ChatMenuPrefab;
	public PvPv2Menu PvPMenuPrefab;
	public EventsMenu EventMenuPrefab;
	public OffersMenu OfferMenuPrefab;
	public BaseChoiceMenu ChoiceMenuPrefab;
	public MinigameChoiceMenu MinigameChoiceMenuPrefab;
	public ChallengesChoiceMenu ChallengesChoiceMenuPrefab;
	public SoulforgeMenu SoulforgeMenuPrefab;
	public DungeonMenu DungeonMenuPrefab;
	public InitialCharacterCreationMenu InitialCharacterCreationMenuPrefab;
	public PetInfoMenu PetInfoMenuPrefab;
	public PetUpgradeMenu PetUpgradeMenuPrefab;
	public WeaponUpgradeMenu WeaponUpgradeMenuPrefab;
	public SCMLEffect SCMLEffectPrefab;
	public LevelUpMenu LevelUpMenuPrefab;
	public DebugTabMenu DebugTabMenuPrefab;
	public TutorialMenu TutorialMenuPrefab;
	public RewardHelpPopup RewardHelpPopupPrefab;
	public ShopMenu ShopMenuPrefab;
	public KeysMenu KeysMenuPrefab;
	public SafeframeMenu SafeframeMenuPrefab;
	public UpgradeMenu CraftingMenuPrefab;
	public PurchasePopupMenu PurchasePopupPrefab;
	public PopupOfferMenu PopupOfferPrefab;
	public VIPInfoMenu VIPInfoMenuPrefab;
	public UnlocksListMenu UnlocksListMenuPrefab;
	public MailMenu MailMenuPrefab;
	public GuildNoneMenu GuildNonePrefab;
	public GuildJoinMenu GuildJoinPrefab;
	public CreateGuildMenu GuildCreatePrefab;
	public GuildWarsMenu GuildWarsPrefab;
	public LiveEventsMenu RaidPrefab;
	public LiveEventsMenu InvasionPrefab;
	public GuildPopup GuildPopupMenuPrefab;
	public GuildMenu GuildMenuPrefab;
	public RoundResultsMenu ResultsMenuPrefab;
	public PvPRankMenu PvPRankMenuPrefab;
	public ProfileMenu ProfileMenuPrefab;
	public ProfileHonorMenu ProfileHonorMenuPrefab;
	public RewardBannersMenu RewardBannersMenuPrefab;
	public CreditsMenu CreditsMenuPrefab;
	public TraitstoneRegionMenu TraitstoneRegionMenuPrefab;
	public ArmorBonusesMenu ArmorBonusesMenuPrefab;
	public DownloadingNotificationMenu DownloadingNotificationMenuPrefab;
	public BonusesMenu BonusMenuPrefab;
	public SaltyBetIntroOutroMenu SaltyBetIntroOutroMenuPrefab;
	public DelveMenu DelveMenuPrefab;
	public DelveChoiceMenu DelveChoiceMenuPrefab;
	public DelveHelpMenu DelveHelpMenu;
	public TowerOfDoomHelpMenu TowerOfDoomHelpMenu;
	public RoomInfoMenu RoomInfoMenuPrefab;
	public FactionTreasureHoardMenu FactionTreasureHoardMenuPrefab;
	public RevealDelveChestContentsMenu RevealDelveChestContentsMenuPrefab;
	public ChaosPortalMenu ChaosPortalMenuPrefab;
    public GuildProfileMenu GuildProfileMenuPrefab;
    public GuildActivityLog GuildActivityLogPrefab;

    /// <summary>
    /// Overwritten in WaitForLoadingMenuInit with an instance of DefaultLoadingMenuPrefab.
    /// PushLoadingScreen and PopLoadingScreen need it to be set first.
    /// </summary>
    public LoadingSpinMenu LoadingMenu;
	/// <summary>
	/// A single scene instance that is reused rather than instantiated per push.
	/// LaunchTroopsMenuAsync activates it and pushes it, and HideTroopsMenu deactivates it and
	/// moves it back under TroopCardPanel.
	/// </summary>
	public TroopCollectionMenu TroopsMenu;
	/// <summary>
	/// Scene instances that are pushed directly, written as this.X in the launchers below, with no
	/// prefab field behind them.
	/// </summary>
	public RegisterDeviceMenu RegisterDeviceMenu;
	public LinkAccountMenu LinkAccountMenu;
	public OverwriteAccountMenu OverwriteAccountMenu;
	public RecoverAccountMenu RecoverAccountMenu;
	public CopyAccountMenu CopyAccountMenu;
	public ShowPasswordMenu ShowPasswordMenu;
	public AlertsWebMenu AlertsWebMenu;
	public ChestsMenu ChestsMenuPrefab;
	public RateMenu RateMenuPrefab;
	public LinkPromptMenu LinkPromptMenuPrefab;
	public AlertPromptMenu AlertPromptMenuPrefab;
	public RevealChaosOrbContentsMenu RevealChaosOrbContentsMenuPrefab;
	public LiveEventsMenu BountyMenuPrefab;
	public LiveEventsMenu PetRescuePrefab;
	public LiveEventsMenu ClassEventPrefab;
	public LiveEventsMenu DelveEventPrefab;
	public LiveEventsMenu TowerOfDoomPrefab;
	public EmojiPopupMenu EmojiPopupMenu;
	public SurveyMenu SurveyPrefab;
	public ReportDialog ReportDialogMenuPrefab;
	public PvPHelpMenu PvPHelpMenu;
	public GuildHelpMenu GuildHelpMenu;
	public DownloadHelpMenu DownloadHelpMenu;
	public WebViewMenu WebViewMenu;
	public DebugAlertsMenu DebugAlertsMenu;
    public CalloutActionMenu CalloutActionMenu;
    public PhotoModeMenu PhotoModeMenu;

    /// <summary>
    /// Counts the PushLoadingScreen calls that have not yet been matched by a PopLoadingScreen.
    /// Zero means the loading screen is hidden. The field is public, so a direct write skips the
    /// animate-in and animate-out steps and the settings lock.
    /// </summary>
    public int LoadingScreenUsageCounter = 0;


    public WorldMap WorldMap { get; set; }
    /// <summary>
    /// Assigned by the push callback in LaunchChatMenuConfirm. While it is non-null, LaunchChatMenu
    /// reactivates this menu instead of pushing another one.
    /// </summary>
    public ChatMenu ChatMenu { get; set; }

    /// <summary>
    /// Stays false until a chat menu has been pushed and stored, and then follows that menu's
    /// IsChatActive.
    /// </summary>
    public bool IsChatMenuActive
    {
        get { return ChatMenu != null && ChatMenu.IsChatActive; }
    }

    /// <summary>
    /// Set to true at the start of LaunchTroopsMenuAsync and to false in HideTroopsMenu. This makes
    /// a second hide call return at once.
    /// </summary>
    public bool TroopMenuActive { get; private set; }

    /// <summary>
    /// Registers the instance, sets the pool parent and starts building the loading menu. _inst is
    /// assigned first, so any Inst access from here on skips the scene search.
    /// </summary>
    private void Awake()
    {
        _inst = this;

        ObjectPoolController.PoolParent = UIRoot.transform;

        // The loading menu is only ready after this coroutine has polled through at least until
        // the loading stack exists. Loading-screen calls made before then find LoadingMenu in
        // whatever state the scene left it.
        StartCoroutine(WaitForLoadingMenuInit());
    }

    private void OnEnable()
    {

    }

	/// <summary>
	/// This coroutine and the next one end on their first step, so starting them changes nothing.
	/// </summary>
	protected IEnumerator CheckPS4RequiresAspectRatioUpdate()
	{
		yield break; //Removed by consoles

	}

	protected IEnumerator SetPS4AspectRatio(int timesToCheck = 5, float intervalTime = 5f)
	{
		yield break; //Removed by consoles

	}

	/// <summary>
	/// Runs only on resume (pause is false). It starts the aspect-ratio coroutine with its defaults
	/// of 5 checks at 5-second intervals, and that coroutine ends at once.
	/// </summary>
	private void OnApplicationPause(bool pause)
	{
		if (!pause)
		{
			StartCoroutine(SetPS4AspectRatio());
		}
	}

	/// <summary>
	/// Start runs after every Awake in the scene, so the main-scene hook already sees Inst assigned
	/// and the loading-menu coroutine already started.
	/// </summary>
	private void Start()
    {
        GWMaster.Inst.OnMainSceneLoad();
    }

    /// <summary>
    /// The debug shortcuts only work with CHEATS on and a primary controller present, and nothing
    /// fires while an EngagementMenu is anywhere in the primary stack. Holding West and then
    /// tapping RightBumper toggles the debug tab menu. Holding North and tapping LeftBumper dumps
    /// the stacks. The held-plus-just-pressed check fires once per bumper tap, not on every frame
    /// the buttons are down.
    /// </summary>
    private void Update()
    {
        if (GameInput.Inst != null && GameInput.Inst.PrimaryController != null && GoWApplication.CHEATS)
        {
            if (PrimaryMenuSystem.FindMenuByType(typeof(EngagementMenu)) != null)
            {
                return;
            }

            GameController primaryController = GameInput.Inst.PrimaryController;
            if (primaryController.ButtonPressed(GameController.Buttons.West) && primaryController.ButtonJustPressed(GameController.Buttons.RightBumper))
            {
                ToggleDebugTabMenu();
            }
            if (primaryController.ButtonPressed(GameController.Buttons.North) && primaryController.ButtonJustPressed(GameController.Buttons.LeftBumper))
            {
                DumpMenusStack();
            }
        }
    }

    /// <summary>
    /// Repeats the CHEATS and engagement-menu checks from Update, so callers outside Update get the
    /// same limits. If the debug stack is empty it pushes the tab menu. If anything is already
    /// there, it starts a coroutine that pops every debug menu.
    /// </summary>
    public void ToggleDebugTabMenu()
    {
        if (!GoWApplication.CHEATS)
        {
            // Only do stuff if we're in debug mode or the tops are on
            return;
        }

        if (PrimaryMenuSystem.FindMenuByType(typeof(EngagementMenu)) != null)
        {
            return;
        }

        // The debug stack counts as open whenever it holds any menu, so a toggle while one is open
        // always closes all of them rather than adding another.
        if (DebugMenuSystem.MenuStack.Count == 0)
        {
            // Open the debug menu
            DebugMenuSystem.PushMenu(DebugTabMenuPrefab);
        }
        else
        {
            StartCoroutine(DebugMenuSystem.PopAllMenus());
        }
    }

    /// <summary>
    /// Logs the primary, loading, popup and error stacks in list order, index 0 first, along with
    /// each menu's own activeSelf flag. The overlay, chat, debug, web view and background stacks
    /// are not logged.
    /// </summary>
    private void DumpMenusStack()
    {
        foreach (var menu in PrimaryMenuSystem.MenuStack)
        {
            Debug.Log(string.Format("### PrimaryMS: {0} - IsActive({1})", menu.name, menu.gameObject.activeSelf));
        }
        foreach (var menu in LoadingMenuSystem.MenuStack)
        {
            Debug.Log(string.Format("### LoadingMS: {0} - IsActive({1})", menu.name, menu.gameObject.activeSelf));
        }
        foreach (var menu in PopupMenuSystem.MenuStack)
        {
            Debug.Log(string.Format("### PopupMS: {0} - IsActive({1})", menu.name, menu.gameObject.activeSelf));
        }
        foreach (var menu in ErrorMenuSystem.MenuStack)
        {
            Debug.Log(string.Format("### ErrorMS: {0} - IsActive({1})", menu.name, menu.gameObject.activeSelf));
        }
    }

    /// <summary>
    /// Every enum value without a case, including any the enum has that are not listed here,
    /// returns null. OverlayMenuSystem has no case, so this lookup cannot reach it.
    /// </summary>
    public GWMenuSystem GetMenuSystemFromType(GWMenuSystem.MenuSystemTypes checkType)
    {
        switch (checkType)
        {
            case GWMenuSystem.MenuSystemTypes.Background:
                return BackgroundMenuSystem;
            case GWMenuSystem.MenuSystemTypes.Primary:
                return PrimaryMenuSystem;
            case GWMenuSystem.MenuSystemTypes.Loading:
                return LoadingMenuSystem;
            case GWMenuSystem.MenuSystemTypes.Popup:
                return PopupMenuSystem;
            case GWMenuSystem.MenuSystemTypes.Chat:
                return ChatMenuSystem;
            case GWMenuSystem.MenuSystemTypes.Error:
                return ErrorMenuSystem;
            case GWMenuSystem.MenuSystemTypes.Debug:
                return DebugMenuSystem;
            case GWMenuSystem.MenuSystemTypes.WebView:
                return WebViewMenuSystem;
            default:
                return null;
        }
    }

    /// <summary>
    /// The loading stack's MenuStack stays null until that menu system initialises, so this polls
    /// once per frame. It then instantiates the default loading menu as a child without pushing it.
    /// Visibility is left to PushLoadingScreen and PopLoadingScreen, and the spin animation runs as
    /// a coroutine on GWGameState rather than on this component.
    /// </summary>
    private IEnumerator WaitForLoadingMenuInit()
    {
        // Wait for menu stack init
        while (LoadingMenuSystem.MenuStack == null)
        {
            yield return null;
        }
        // The cast gives null unless the new child is a LoadingSpinMenu, and the next line needs a
        // non-null value.
        LoadingMenu = LoadingMenuSystem.InstantiateChildMenu(DefaultLoadingMenuPrefab) as LoadingSpinMenu;
        LoadingMenu.name = "LoadingMenu";
        GWGameState.Inst.StartCoroutine(LoadingMenu.Animate());
    }

    /// <summary>
    /// Returns true as soon as a layer consumes the event, so any higher layer holding a menu that
    /// takes the input blocks every lower one. For example, a confirm press handled by an open
    /// popup never reaches the primary stack. A false result means no layer used the event.
    /// </summary>
    public bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // Try them in this order:
        // 0. Web View Menu
        // 1. Debug Menu
        // 2. Error Menu
        // 3. Chat Menu
        // 4. Popup Menu
        // 5. Loading Menu
        // 6. Overlay Menu
        // 7. Primary Menu

        if (WebViewMenuSystem.OnControllerEvent(controllerEvent))
        {
            return true;
        }

        if (DebugMenuSystem.OnControllerEvent(controllerEvent))
        {
            return true;
        }

        if (ErrorMenuSystem.OnControllerEvent(controllerEvent))
        {
            return true;
        }

        if (ChatMenuSystem.OnControllerEvent(controllerEvent))
        {
            return true;
        }

        if (PopupMenuSystem.OnControllerEvent(controllerEvent))
        {
            return true;
        }

        if (LoadingMenuSystem.OnControllerEvent(controllerEvent))
        {
            return true;
        }

        // The overlay layer only sees press events, and only while the settings menu is not on top
        // of the primary stack. A tutorial overlay watches presses without taking them, so the
        // primary menu gets them as well, except a confirm or back that closes the tutorial (a
        // dismiss button the tutorial names, such as the map's Y, still acts beneath it too).
        if (controllerEvent.IsPressedEvent && OverlayMenuSystem.MenuStack.Count > 0 && !(PrimaryMenuSystem.GetTopMenu() is SettingsMenu))
        {
            // The overlay top is captured before dispatch, so a reference comparison afterwards
            // can tell whether this press closed the tutorial.
            GWMenu overlayMenu = OverlayMenuSystem.GetTopMenu();
            OverlayMenuSystem.OnControllerEvent(controllerEvent);
            // Trace: an interactive tutorial is on the overlay and the player presses confirm. The
            // tutorial pops, the new top differs from the captured one, and the press is consumed.
            // If a non-confirm press is handled while the tutorial stays open, it carries on to
            // the primary stack.
            if ((controllerEvent.IsConfirmButton || controllerEvent.IsBackButton) && OverlayMenuSystem.GetTopMenu() != overlayMenu)
            {
                return true;
            }
            // A tutorial launched with interactiveTutorial false takes every press itself.
            if (overlayMenu is TutorialMenu && !((TutorialMenu)overlayMenu).InteractiveTutorial)
            {
                return true;
            }
        }

        // The primary stack is tried last. It still receives presses the overlay saw unless one of
        // the two returns above fired.
        if (PrimaryMenuSystem.OnControllerEvent(controllerEvent))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Pops an overlay tutorial whenever one is on top. A tutorial on top of the primary stack is
    /// removed only when isPop is false, and OnUserSignOut passes true. The null and count checks
    /// let this run before the menu systems have built their stacks.
    /// </summary>
    public void CloseTutorial(bool isPop)
    {
        if (OverlayMenuSystem != null && OverlayMenuSystem.MenuStack != null && OverlayMenuSystem.MenuStack.Count > 0 && OverlayMenuSystem.GetTopMenu() is TutorialMenu)
        {
            OverlayMenuSystem.PopActiveMenu(true);
        }
        if (!isPop && PrimaryMenuSystem != null && PrimaryMenuSystem.MenuStack != null && PrimaryMenuSystem.GetTopMenu() is TutorialMenu)
        {
            PrimaryMenuSystem.RemoveMenu(PrimaryMenuSystem.GetTopMenu());
        }
    }

    /// <summary>
    /// Every LaunchTroopInfoMenu overload follows the same order: use the primary stack unless
    /// another is given, push the prefab, read the top menu back, call Init, then call RefreshUI.
    /// The read-back relies on PushMenu placing the new instance on top before it returns. The
    /// Coroutine PushMenu returns is dropped, so callers cannot wait on it.
    /// </summary>
    public void LaunchTroopInfoMenu(TroopShim troopShim, TroopInfoMenu.ButtonFlags showState, int slotIndex = -1, bool showingAddTutorial = false, TutorialMenu.TutorialStep runTutorialStep = TutorialMenu.TutorialStep.Unset, GWMenuSystem menuSystem = null)
	{
        if (menuSystem == null)
        {
            menuSystem = PrimaryMenuSystem;
        }

        menuSystem.PushMenu(TroopInfoMenuPrefab);
        TroopInfoMenu menu = menuSystem.GetTopMenu() as TroopInfoMenu;
		// -1 fills the Init argument that the GWTroopDataProgress overload fills with
		// weaponOverride.
		menu.Init(troopShim, showState, slotIndex, -1, runTutorialStep);
        menu.RefreshUI();
	}

    /// <summary>
    /// The id chooses the Init form. An id at or above GWTroopData.BASE_TROOP_ID is passed as the
    /// troop, with -1 in the fourth slot. A smaller id goes into the fourth slot (the
    /// weaponOverride position), with 1 as the troop and classCode passed along. For example,
    /// BASE_TROOP_ID minus 1 becomes Init(1, ..., BASE_TROOP_ID minus 1, ...).
    /// </summary>
    public void LaunchTroopInfoMenu(int troopID, TroopInfoMenu.ButtonFlags showState = TroopInfoMenu.ButtonFlags.Inspecting, int slotIndex = -1, bool showingAddTutorial = false, TroopInfoMenu.CardStates onOpenCardShown = TroopInfoMenu.CardStates.Troop, TutorialMenu.TutorialStep runTutorialStep = TutorialMenu.TutorialStep.Unset, string classCode = "", GWMenuSystem menuSystem = null)
    {
        if (menuSystem == null)
        {
            menuSystem = PrimaryMenuSystem;
        }

        menuSystem.PushMenu(TroopInfoMenuPrefab);
        TroopInfoMenu menu = menuSystem.GetTopMenu() as TroopInfoMenu;
        if (troopID < GWTroopData.BASE_TROOP_ID)
        {
            menu.Init(1, showState, slotIndex, troopID, runTutorialStep, classCode);
        }
        else
        {
            menu.Init(troopID, showState, slotIndex, -1, runTutorialStep);
        }
        // onOpenCardShown chooses which card face is shown first, and it defaults to Troop.
        menu.RefreshUI(onOpenCardShown);
    }


    public void LaunchTroopInfoMenu(GWTroopDataProgress troopProgress, TroopInfoMenu.ButtonFlags showState, int slotIndex = -1, int weaponOverride = -1, TutorialMenu.TutorialStep runTutorialStep = TutorialMenu.TutorialStep.Unset, GWMenuSystem menuSystem = null)
    {
        if (menuSystem == null)
        {
            menuSystem = PrimaryMenuSystem;
        }

        menuSystem.PushMenu(TroopInfoMenuPrefab);
        TroopInfoMenu menu = menuSystem.GetTopMenu() as TroopInfoMenu;
        // weaponOverride goes into the same fourth Init slot that the int overload uses for ids
        // below BASE_TROOP_ID.
        menu.Init(troopProgress, showState, slotIndex, weaponOverride, runTutorialStep);
        menu.RefreshUI();
    }

    public void LaunchTroopInfoMenu(UserGuildResponseUsers guildTroop, TroopInfoMenu.ButtonFlags showState, TutorialMenu.TutorialStep runTutorialStep = TutorialMenu.TutorialStep.Unset, GWMenuSystem menuSystem = null)
    {
        if (menuSystem == null)
        {
            menuSystem = PrimaryMenuSystem;
        }

        menuSystem.PushMenu(TroopInfoMenuPrefab);
        TroopInfoMenu menu = menuSystem.GetTopMenu() as TroopInfoMenu;
        // The guild-member form of Init has no slot index; -1 fills its third argument.
        menu.Init(guildTroop, showState, -1, runTutorialStep);
        menu.RefreshUI();
    }

    /// <summary>
    /// Used from battle. It opens on the Spell face by default and hands Init the PuzzleUI. The
    /// handlers are subscribed after Init and RefreshUI, so anything those raise synchronously does
    /// not reach them. Adding a null onCast with += leaves the event unchanged. onBackOut is only
    /// subscribed when it is given.
    /// </summary>
    public void LaunchTroopInfoMenu(PuzzleTroop puzzleTroop, TroopInfoMenu.ButtonFlags showState, Action<PuzzleTroop> onCast, Action onBackOut = null, TroopInfoMenu.CardStates onOpenCardShown = TroopInfoMenu.CardStates.Spell, PuzzleUI puzzleUI = null, TutorialMenu.TutorialStep runTutorialStep = TutorialMenu.TutorialStep.Unset, GWMenuSystem menuSystem = null)
    {
        if (menuSystem == null)
        {
            menuSystem = PrimaryMenuSystem;
        }

        menuSystem.PushMenu(TroopInfoMenuPrefab);
        TroopInfoMenu menu = menuSystem.GetTopMenu() as TroopInfoMenu;
        menu.Init(puzzleTroop, showState, -1, puzzleUI, runTutorialStep);
        menu.RefreshUI(onOpenCardShown);
        menu.OnCastButtonPressed += onCast;
        if (onBackOut != null)
        {
            menu.OnBackButtonPressed += onBackOut;
        }
    }

    /// <summary>
    /// Shows the pet info menu. Return the Coroutine to make sure model and other functionality has time to work correctly.
    /// </summary>
    public Coroutine LaunchPetInfoMenu(int petId, PetCard.CardStyles initialState = PetCard.CardStyles.Pet, bool showCalloutButtons = false)
    {
        PetInfoMenu.PetInfoData petInfoData = new PetInfoMenu.PetInfoData(petId, initialState, showCalloutButtons);
        return LaunchPetInfoMenu(petInfoData);
    }

    public Coroutine LaunchPetInfoMenu(PetData petData, PetCard.CardStyles initialState = PetCard.CardStyles.Pet, bool showCalloutButtons = false)
    {
        PetInfoMenu.PetInfoData petInfoData = new PetInfoMenu.PetInfoData(petData, initialState, showCalloutButtons);
        return LaunchPetInfoMenu(petInfoData);
    }

    public Coroutine LaunchPetInfoMenu(PetDataProgress petDataProgress, PetCard.CardStyles initialState = PetCard.CardStyles.Pet, bool showCalloutButtons = false)
    {
        PetInfoMenu.PetInfoData petInfoData = new PetInfoMenu.PetInfoData(petDataProgress, initialState, showCalloutButtons);
        return LaunchPetInfoMenu(petInfoData);
    }

    protected Coroutine LaunchPetInfoMenu(PetInfoMenu.PetInfoData petInfoData)
    {
        // The setup object travels as the last PushMenu argument, after a null callback and two
        // false flags. Every data-carrying prefab launcher here uses this same pattern.
        return PrimaryMenuSystem.PushMenu(PetInfoMenuPrefab, null, false, false, petInfoData);
    }

    /// <summary>
    /// Shows the upgrade confirm menu. Return the Coroutine to make sure model and other functionality has time to work correctly.
    /// </summary>
    public Coroutine LaunchPetUpgradeMenu(int petId)
    {
        // Looks up the player's progress record for the id and passes it to the progress overload.
        // No ownership check is made here.
        PetDataProgress petDataProgress = GWGameState.Inst.UserData.GetPetProgress(petId);
        return LaunchPetUpgradeMenu(petDataProgress);
    }

    public Coroutine LaunchPetUpgradeMenu(PetDataProgress petDataProgress)
    {
        var petUpgradeData = new PetUpgradeMenu.PetUpgradeData(petDataProgress);
        return PrimaryMenuSystem.PushMenu(PetUpgradeMenuPrefab, null, false, false, petUpgradeData);
    }

    /// <summary>
    /// Pushes the scene instance held in PhotoModeMenu, which has no Prefab-suffixed field, with
    /// the display item id as setup data.
    /// </summary>
    public Coroutine LaunchPhotoModeMenu(int displayItemId)
    {
        var initData = new PhotoModeMenu.InitData(displayItemId);
        return PrimaryMenuSystem.PushMenu(PhotoModeMenu, null, false, false, initData);
    }

    /// <summary>
    /// Determines wether or not to run the unlock screen, grabbing the currently cached unlock
    /// data if present.  If successful it shows the unlock menu(s).
    /// </summary>
    /// <returns>Returns true if the unlock menu was launched, otherwise false.</returns>
    public bool ShowAllUnlocks(SimpleReward[] simpleRewards = null, bool disableDeltaDNA = false, bool useCardMenu = false, string overwriteHeading = null, Action onCloseNextScreenAction = null)
    {
        GWGameState.Inst.CacheUnlockData();
        if (((GWGameState.Inst.UnlockData != null && GWGameState.Inst.UnlockData.Count > 0) || (simpleRewards != null && simpleRewards.Length > 0)))
        {
            LaunchUnlockMenu(simpleRewards, disableDeltaDNA, useCardMenu, overwriteHeading, onCloseNextScreenAction);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Shows the unlock data pushed before, on the cards. A temporary unlock is not logged (deltaDNA) as the
    /// hero's; with showNextUI, unlock data pushed while the cards show is shown next, once they close.
    /// </summary>
    public bool ShowAllUnlocks(bool isTemporary, bool showNextUI)
    {
        // Always uses the card menu and no heading override. When showNextUI is true, the close
        // action calls this same method again, and that call re-caches first. The chain shows each
        // new batch in turn and ends on the first call that finds nothing, because that call
        // returns false without pushing a menu or a further close action.
        return ShowAllUnlocks(null, isTemporary, true, null, showNextUI ? () => { ShowAllUnlocks(isTemporary, showNextUI); } : (Action)null);
    }

    /// <summary>
    /// The chat's purchases: markAsSeen leaves them unlogged (deltaDNA), markBuildingSlotsAsFree shows them on
    /// the cards' free slots; onLoadedCallback runs once the unlock menu is up, onClosedCallback once it closes.
    /// </summary>
    public bool ShowAllUnlocks(SimpleReward[] simpleRewards, Action onClosedCallback, bool markAsSeen, bool markBuildingSlotsAsFree, Action onLoadedCallback)
    {
        // The flags are positional. markAsSeen fills the second ShowAllUnlocks flag and
        // markBuildingSlotsAsFree fills useCardMenu, so false takes the list-menu path.
        // onLoadedCallback runs right after the launch call returns, and only when something was
        // launched.
        bool shown = ShowAllUnlocks(simpleRewards, markAsSeen, markBuildingSlotsAsFree, null, onClosedCallback);
        if (shown && onLoadedCallback != null)
        {
            onLoadedCallback();
        }
        return shown;
    }

    /// <summary>
    /// The card path pushes UnlockCardMenu and passes it the rewards, the second flag and the close
    /// action. The heading is replaced only when overwriteHeading is non-empty. The list path
    /// clears the cached unlock data and then pushes the list menu with simpleRewards alone, so the
    /// heading and close action are not passed on that path.
    /// </summary>
    public void LaunchUnlockMenu(SimpleReward[] simpleRewards = null, bool disableDeltaDNA = false, bool useCardMenu = false, string overwriteHeading = null, Action onCloseNextScreenAction = null)
    {
        if (useCardMenu)
        {
            PrimaryMenuSystem.PushMenu(UnlockCardMenuPrefab);
            UnlockCardMenu menu = Inst.PrimaryMenuSystem.GetTopMenu() as UnlockCardMenu;
            if (menu != null)
            {
                menu.Init(simpleRewards, disableDeltaDNA, onCloseNextScreenAction);
                if (!string.IsNullOrEmpty(overwriteHeading))
                {
                    menu.OverwriteHeading(overwriteHeading);
                }
            }
        }
        else
        {
            GWGameState.Inst.UnlockData.Clear();
            LaunchUnlocksListMenu(simpleRewards);
        }
    }

    /// <summary>
    /// Runs as a coroutine on GWMaster, not on this component.
    /// </summary>
    public void LaunchInitialCreateCharacterMenus()
    {
        GWMaster.Inst.StartCoroutine(LaunchInitialCreateCharacterMenusAsync());
    }

    private IEnumerator LaunchInitialCreateCharacterMenusAsync()
    {
        // Waits until the character-creation menu has been pushed before sending the
        // "downloadCompleted" event with an empty GenericObject payload.
        yield return PrimaryMenuSystem.PushMenu(InitialCharacterCreationMenuPrefab);
        var go = new Port.GenericObject();

        Port.GoWUtilities.SendEvent("downloadCompleted", go);
    }

    /// <summary>
    /// Launches the Name Character Menu.
    /// </summary>
    public void LaunchNameCharacterMenu()
    {
        PrimaryMenuSystem.PushMenu(NameCharacterMenuPrefab);
    }

    /// <summary>
    /// Right now this is a pass through to the function below
    /// </summary>
    /// <returns> Success of the launch</returns>
    public bool LaunchTutorialMenu(TutorialMenu.TutorialStep id, float posX, float posY, GameController.Buttons[] TutorialDismissButtons, bool showArrow = true)
    {
        // A shorter form that moves the dismiss buttons ahead of the optional argument and fixes
        // both alignments to Automatic. Its showArrow defaults to true, while the full overload
        // defaults it to false.
        return LaunchTutorialMenu(id, posX, posY, TutorialMenu.HorizontalAlignments.Automatic, TutorialMenu.VerticalAlignments.Automatic, showArrow, TutorialDismissButtons);
    }

    /// <summary>
    /// Launch a new Tutorial Menu, after ensureing it's valid to do so.
    /// </summary>
    /// <returns> Success of the launch</returns>
    public bool LaunchTutorialMenu(TutorialMenu.TutorialStep id, float posX = 0, float posY = 0, TutorialMenu.HorizontalAlignments horizontalAlignment = TutorialMenu.HorizontalAlignments.Automatic, TutorialMenu.VerticalAlignments verticalAlignment = TutorialMenu.VerticalAlignments.Automatic, bool showArrow = false
                                             , GameController.Buttons[] TutorialDismissButtons = null, Action onTutorialClose = null, bool fadeEnabled = false, bool parentOnTop = false, bool interactiveTutorial = true, Action onConfirm = null)
    {
        // An already completed step returns false and pushes nothing. Every tutorial launcher
        // below starts with this check.
        if (GWGameState.Inst.UserData.HasCompletedTutorial(id))
        {
            return false;
        }

        // With parentOnTop the step goes on the primary stack over the menu that launched it, as the
        // highlight and interaction tutorials do, so that menu's next steps follow it there. A push
        // running there (the menu launching the step as it is pushed) holds the tutorial menu's push
        // back, so the step is shown on it as it is pushed. A step that is not interactive, or waits
        // for its confirm (onConfirm), is shown with them.
        if (parentOnTop || !interactiveTutorial || onConfirm != null)
        {
            // Only parentOnTop puts the step on the primary stack. Non-interactive and
            // confirm-waiting steps go on the overlay.
            GWMenuSystem menuSystem = parentOnTop ? PrimaryMenuSystem : OverlayMenuSystem;
            Func<GWMenu, bool> show = shown => ((TutorialMenu)shown).ShowTutorial(id, posX, posY, horizontalAlignment, verticalAlignment, showArrow, TutorialDismissButtons, onTutorialClose, fadeEnabled, interactiveTutorial, onConfirm);
            // While the chosen stack is transitioning and has no tutorial on top, the push gets a
            // callback that calls ShowTutorial on the new instance once the push lands. The method
            // returns true at once, without waiting for ShowTutorial's own result.
            if (!(menuSystem.GetTopMenu() is TutorialMenu) && menuSystem.Transitioning)
            {
                menuSystem.PushMenu(TutorialMenuPrefab, pushed => show(pushed));
                return true;
            }
            // When the stack is not transitioning, a tutorial already on top is reused, or one is
            // pushed and then read back. The result is whatever ShowTutorial returns.
            if (!(menuSystem.GetTopMenu() is TutorialMenu))
                menuSystem.PushMenu(TutorialMenuPrefab);
            return show(menuSystem.GetTopMenu());
        }

        // Reached only with parentOnTop false, interactiveTutorial true and onConfirm null. The
        // shorter ShowTutorial call therefore leaves out exactly the arguments this path would
        // pass with those values. An overlay tutorial on top is reused rather than stacking a
        // second one.
        TutorialMenu menu = Inst.OverlayMenuSystem.GetTopMenu() as TutorialMenu;
        if (menu == null)
        {
            OverlayMenuSystem.PushMenu(TutorialMenuPrefab);
            menu = Inst.OverlayMenuSystem.GetTopMenu() as TutorialMenu;
        }

        return menu.ShowTutorial(id, posX, posY, horizontalAlignment, verticalAlignment, showArrow, TutorialDismissButtons, onTutorialClose, fadeEnabled);
    }

    /// <summary>
    /// Launch a new match gems tutorial menu, after ensuring it's valid to do so.
    /// </summary>
    public bool LaunchMatchGemsTutorialMenu(TutorialMenu.TutorialStep id, PuzzleUI puzzleBoard, PuzzleUI.MatchData puzzleMatch, out Action OnMatchMade, float textBubblePosX = 0.0f, float textBubblePosY = 0.0f,
        TutorialMenu.HorizontalAlignments hAlign = TutorialMenu.HorizontalAlignments.Automatic, TutorialMenu.VerticalAlignments vAlign = TutorialMenu.VerticalAlignments.Automatic)
    {
        // The out delegate must be assigned before the early return, so it starts as null. Callers
        // that get false have no match callback to wire up.
        OnMatchMade = null;

        if (GWGameState.Inst.UserData.HasCompletedTutorial(id))
        {
            return false;
        }

        // Like the default tutorial path, this uses the overlay stack and reuses a tutorial
        // already on top.
        TutorialMenu menu = OverlayMenuSystem.GetTopMenu() as TutorialMenu;
        if (menu == null)
        {
            OverlayMenuSystem.PushMenu(TutorialMenuPrefab);
            menu = Inst.OverlayMenuSystem.GetTopMenu() as TutorialMenu;
        }

        return menu.ShowGemMatchTutorial(id, puzzleBoard, puzzleMatch, out OnMatchMade, textBubblePosX, textBubblePosY, hAlign, vAlign);
    }

    /// <summary>
    /// Launches a tutorial that not only highlights some area of the screen with a red box, but waits until a button is pressed
    /// before removing the highlight and closing the tutorial.
    /// </summary>
    /// <param name="interactionButtons">A GWButton object; can put a GWWidget in for testing purposes.</param>
    public bool LaunchInteractionTutorialMenu(TutorialMenu.TutorialStep id, ref GWButton interactionButtons, float textBubblePosX = 0.0f, float textBubblePosY = 0.0f, bool showHighlightArrow = true, TutorialMenu.OnTutorialControllerEventDelegate onTutorialControllerEvent = null,
        TutorialMenu.HorizontalAlignments horizontalAlignment = TutorialMenu.HorizontalAlignments.Automatic, TutorialMenu.VerticalAlignments verticalAlignment = TutorialMenu.VerticalAlignments.Automatic, GameObject[] highlightObjects = null, Action onTutorialComplete = null)
    {
        // Wraps the one button in an array. Any array the callee stores back through ref is not
        // copied back into interactionButtons.
        GWButton[] buttonArray = new GWButton[] { interactionButtons };
        return LaunchInteractionTutorialMenu(id, ref buttonArray, textBubblePosX, textBubblePosY, showHighlightArrow, onTutorialControllerEvent, horizontalAlignment, verticalAlignment, highlightObjects, onTutorialComplete);
    }

    public bool LaunchInteractionTutorialMenu(TutorialMenu.TutorialStep id, ref GWButton[] interactionButtons, float textBubblePosX = 0.0f, float textBubblePosY = 0.0f, bool showHighlightArrow = true, TutorialMenu.OnTutorialControllerEventDelegate onTutorialControllerEvent = null,
        TutorialMenu.HorizontalAlignments horizontalAlignment = TutorialMenu.HorizontalAlignments.Automatic, TutorialMenu.VerticalAlignments verticalAlignment = TutorialMenu.VerticalAlignments.Automatic, GameObject[] highlightObjects = null, Action onTutorialComplete = null)
    {
        if (GWGameState.Inst.UserData.HasCompletedTutorial(id))
        {
            return false;
        }

        // Unlike LaunchTutorialMenu's default path, interaction tutorials go on the primary stack,
        // reusing a tutorial already on top there.
        TutorialMenu menu = PrimaryMenuSystem.GetTopMenu() as TutorialMenu;
        if (menu == null)
        {
            PrimaryMenuSystem.PushMenu(TutorialMenuPrefab);
            menu = PrimaryMenuSystem.GetTopMenu() as TutorialMenu;
        }

        return menu.ShowInteractionTutorial(id, ref interactionButtons, highlightObjects, textBubblePosX, textBubblePosY, showHighlightArrow, onTutorialControllerEvent, horizontalAlignment, verticalAlignment, onTutorialComplete);
    }

    /// <summary>
    /// Launches a tutorial that highlights a certain point on the screen and lets the user know what to do.  Never expires on its own.
    /// </summary>
    /// <param name="highlightObject">The game object to highlight.  Should be something simple, like an empty object with a simple anchor on it.</param>
    public bool LaunchHighlightTutorialMenu(TutorialMenu.TutorialStep id, ref GameObject highlightObject, float textBubblePosX = 0, float textBubblePosY = 0,
        TutorialMenu.HorizontalAlignments horizontalAlignment = TutorialMenu.HorizontalAlignments.Automatic, TutorialMenu.VerticalAlignments verticalAlignment = TutorialMenu.VerticalAlignments.Automatic, Action onTutorialComplete = null, Action onConfirm = null)
    {
        // Wraps the one object in an array and calls the array overload without arrow motion. The
        // single-object ref is not updated from the array afterwards.
        GameObject[] highlightObjects = new GameObject[] { highlightObject };
        return LaunchHighlightTutorialMenu(id, ref highlightObjects, textBubblePosX, textBubblePosY, horizontalAlignment, verticalAlignment, onTutorialComplete, onConfirm);
    }

    public bool LaunchHighlightTutorialMenu(TutorialMenu.TutorialStep id, ref GameObject[] highlightObjects, float textBubblePosX = 0, float textBubblePosY = 0,
        TutorialMenu.HorizontalAlignments horizontalAlignment = TutorialMenu.HorizontalAlignments.Automatic, TutorialMenu.VerticalAlignments verticalAlignment = TutorialMenu.VerticalAlignments.Automatic, Action onTutorialComplete = null, Action onConfirm = null)
    {
        // Passes null for the arrow move path, rotate path and wait times, so the arrow has no
        // scripted motion.
        return LaunchHighlightTutorialMenu(id, ref highlightObjects, null, null, null, textBubblePosX, textBubblePosY, horizontalAlignment, verticalAlignment, onTutorialComplete, onConfirm);
    }

    /// <summary>
    /// Launches a tutorial that lifts the object above the tutorial's mask, so the player sees and reaches it.
    /// </summary>
    public bool LaunchUnmaskedTutorialMenu(TutorialMenu.TutorialStep id, ref GameObject unmaskedObject)
    {
        // The same call as LaunchHighlightTutorialMenu with every default: bubble at 0,0,
        // automatic alignment and no callbacks.
        return LaunchHighlightTutorialMenu(id, ref unmaskedObject);
    }

    /// <summary>
    /// Launches a tutorial that highlights a certain point on the screen and lets the user know what to do.  Never expires on its own.
    /// </summary>
    /// <param name="highlightObject">The game object to highlight.  Should be something simple, like an empty object with a simple anchor on it.</param>
    /// <param name="iTweenArrowMoveToArgs">The motion of the highlight arrow controlled by a iTween path.</param>
    public bool LaunchHighlightTutorialMenu(TutorialMenu.TutorialStep id, ref GameObject highlightObject, Hashtable[] iTweenArrowMoveToArgs, Hashtable[] iTweenArrowRotateToArgs, float[] waitTimes, float textBubblePosX = 0, float textBubblePosY = 0, TutorialMenu.HorizontalAlignments horizontalAlignment = TutorialMenu.HorizontalAlignments.Automatic, TutorialMenu.VerticalAlignments verticalAlignment = TutorialMenu.VerticalAlignments.Automatic, Action onTutorialComplete = null, Action onConfirm = null)
    {
        GameObject[] highlightObjects = new GameObject[] { highlightObject };
        return LaunchHighlightTutorialMenu(id, ref highlightObjects, iTweenArrowMoveToArgs, iTweenArrowRotateToArgs, waitTimes, textBubblePosX, textBubblePosY, horizontalAlignment, verticalAlignment, onTutorialComplete, onConfirm);
    }

    public bool LaunchHighlightTutorialMenu(TutorialMenu.TutorialStep id, ref GameObject[] highlightObjects, Hashtable[] iTweenArrowMoveToArgs, Hashtable[] iTweenArrowRotateToArgs, float[] waitTimes, float textBubblePosX = 0, float textBubblePosY = 0,
        TutorialMenu.HorizontalAlignments horizontalAlignment = TutorialMenu.HorizontalAlignments.Automatic, TutorialMenu.VerticalAlignments verticalAlignment = TutorialMenu.VerticalAlignments.Automatic, Action onTutorialComplete = null, Action onConfirm = null)
    {
        if (GWGameState.Inst.UserData.HasCompletedTutorial(id))
        {
            return false;
        }

        // Primary stack, reusing a tutorial already on top, as the interaction tutorial does.
        TutorialMenu menu = PrimaryMenuSystem.GetTopMenu() as TutorialMenu;
        if (menu == null)
        {
            PrimaryMenuSystem.PushMenu(TutorialMenuPrefab);
            menu = PrimaryMenuSystem.GetTopMenu() as TutorialMenu;
        }

        return menu.ShowHighlightTutorial(id, ref highlightObjects, iTweenArrowMoveToArgs, iTweenArrowRotateToArgs, waitTimes, textBubblePosX, textBubblePosY, horizontalAlignment, verticalAlignment, onTutorialComplete, onConfirm);
    }

    /// <summary>
    /// Launch a new reward help menu.
    /// </summary>
    public void LaunchRewardHelpPopup(RewardType type, int id, GameObject highlightObject = null, RewardHelpPopup.PopupOrientation orientation = RewardHelpPopup.PopupOrientation.Horizontal)
    {
        // Checked with as and a null test, so nothing is shown if the pushed menu is not what ends
        // up on top.
        PrimaryMenuSystem.PushMenu(RewardHelpPopupPrefab);
        RewardHelpPopup menu = PrimaryMenuSystem.GetTopMenu() as RewardHelpPopup;
        if (menu != null)
        {
            menu.ShowRewardHelp(type, id, highlightObject, orientation);
        }
    }

    /// <summary>
    /// Add or remove the reward help menu.
    /// </summary>
    public void ToggleRewardHelpPopup(RewardType type, int id, GameObject highlightObject = null, RewardHelpPopup.PopupOrientation orientation = RewardHelpPopup.PopupOrientation.Horizontal)
    {
        // Only the top of the primary stack is checked. If a reward help popup sits under another
        // menu, it is not found and a second one is pushed.
        RewardHelpPopup menu = PrimaryMenuSystem.GetTopMenu() as RewardHelpPopup;
        if (menu == null)
        {
            LaunchRewardHelpPopup(type, id, highlightObject, orientation);
        }
        else
        {
            PrimaryMenuSystem.PopActiveMenu(true);
        }
    }

    /// <summary>
    /// Removes any settings menu from the primary stack before pushing the popup. This is an
    /// iterator, so nothing runs until a caller starts it as a coroutine or yields it from one.
    /// </summary>
    public IEnumerator LaunchLoadingPopup()
    {
        CloseSettingsMenu();

        yield return PrimaryMenuSystem.PushMenu(LoadingPopupPrefab);
    }


    public Coroutine LaunchQuestMenu()
    {
        return PrimaryMenuSystem.PushMenu(QuestMenuPrefab);
    }

    public Coroutine LaunchKingdomMenu()
    {
        return PrimaryMenuSystem.PushMenu(KingdomMenuPrefab);
    }

    /// <summary>
    /// Closes the Settings Menu if this exists at the Primary MenuR Level
    /// </summary>
    public void CloseSettingsMenu()
    {
        // FindMenuByType searches the whole primary stack, not just its top, and only the one
        // match it returns is removed.
        GWMenu menu = PrimaryMenuSystem.FindMenuByType(typeof(SettingsMenu));
        if (menu != null)
        {
            PrimaryMenuSystem.RemoveMenu(menu);
        }
    }

    /// <summary>
    /// Closes the current menu, returns to the world map, then pushes the PetRescueMission
    /// </summary>
    public Coroutine GoToPetRescueMenu()
    {
        return StartCoroutine(GoToPetRescueMenuAsync());
    }

    private IEnumerator GoToPetRescueMenuAsync()
    {
        yield return ReturnToWorldMap();
        yield return LaunchPetRescueMenu();
    }

    /// <summary>
    /// Pops the menus until the WorldMap Menu is at the top of the stack
    /// </summary>
    public IEnumerator ReturnToWorldMap()
    {
        // PopToMenu starts the pops, and the loop then waits one frame at a time until the stack
        // stops transitioning.
        PrimaryMenuSystem.PopToMenu(typeof(WorldMap));

        while (PrimaryMenuSystem.Transitioning)
        {
            yield return null;
        }

        // "unknown" is the placeholder name that TryLaunchSettingsMenu also treats as unnamed.
        // Reaching the map with it starts character creation.
        if (GWGameState.Inst.UserData.Name == "unknown")
        {
            Inst.LaunchInitialCreateCharacterMenus();
        }
    }
    /// <summary>
    /// Pops the menus until the QuestMenu Menu is at the top of the stack
    /// </summary>
    public IEnumerator ReturnToQuestMenu()
    {
        // A finished quest has its data reset before the pops, so the quest menu is already reset
        // when it becomes the top again.
        QuestMenu questMenu = Inst.PrimaryMenuSystem.FindMenuByType(typeof(QuestMenu)) as QuestMenu;
        if (questMenu != null)
        {
            if (questMenu.QuestComplete)
            {
                questMenu.ResetData();
            }
        }

        PrimaryMenuSystem.PopToMenu(typeof(QuestMenu));

        while (PrimaryMenuSystem.Transitioning)
        {
            yield return null;
        }

        // Requires a QuestMenu somewhere in the stack. After the pops it has to be the top, or the
        // cast gives null and the call that follows fails.
        QuestMenu menu = PrimaryMenuSystem.GetTopMenu() as QuestMenu;
        menu.ShowStepBeginAnimations();
    }

    /// <summary>
    /// Pops the menus until the PvPMenu Menu is at the top of the stack
    /// </summary>
    private IEnumerator ReturnToPvPMenu()
    {

        PrimaryMenuSystem.PopToMenu(typeof(PvPv2Menu));

        while (PrimaryMenuSystem.Transitioning)
        {
            yield return null;
        }
        // Set before the refresh so the reloaded PvP data is fetched rather than reused. The tabs
        // stay hidden while RefreshData runs.
        GWGameState.Inst.ForcePvPUpdate = true;
        PvPv2Menu pvpMenu = PrimaryMenuSystem.GetTopMenu() as PvPv2Menu;
        pvpMenu.HideActiveTabs();
        yield return pvpMenu.RefreshData();

        // Casual play reopens tab index 1 and ranked play reopens index 0. For example, IsCasual
        // true calls SetActiveTab(1).
        if (GWGameState.Inst.IsCasual)
        {
            pvpMenu.SetActiveTab(1);
        }
        else
        {
            pvpMenu.SetActiveTab(0);
        }
    }

    /// <summary>
    /// Pops the menus until the GuildWars Menu is at the top of the stack
    /// </summary>
    private IEnumerator ReturnToGuildWarsMenu()
    {
        GWGetGuildDataLoader guildDataLoader = GWGetGuildDataLoader.Inst;

        // The guild data is reloaded behind the loading screen before popping. When no loader
        // instance exists, the pop goes ahead with the data as it is.
        if (guildDataLoader != null)
        {
            yield return DoWithLoadingScreen(guildDataLoader.Load());
        }

        PrimaryMenuSystem.PopToMenu(typeof(GuildWarsMenu));

        while (PrimaryMenuSystem.Transitioning)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Pops the menus until the Puzzle Intro Menu is at the top of the stack
    /// </summary>
    private IEnumerator ReturnToPuzzleIntroMenu()
    {
        PrimaryMenuSystem.PopToMenu(typeof(PuzzleIntroMenu));

        while (PrimaryMenuSystem.Transitioning)
        {
            yield return null;
        }

        PuzzleIntroMenu menu = PrimaryMenuSystem.GetTopMenu() as PuzzleIntroMenu;
        // Only fades in while an arena run is still in progress. The menu is then always re-armed
        // with ActionStarted false and re-initialised in Arena mode.
        if (GWGameState.Inst.UserData.IsArenaInProgress())
        {
            menu.FadeIn();
        }
        menu.ActionStarted = false;
        menu.Init(PuzzleIntroMenu.Modes.Arena);
    }

    /// <summary>
    /// Pops the menus until the DungeonMenu Menu is on the top of the stack
    /// </summary>
    public IEnumerator ReturnToDungeonMenu()
    {
        GWDungeonLoader dungeonDataLoader = GWDungeonLoader.Inst;

        if (dungeonDataLoader != null)
        {
            // The dungeon data is reloaded first, so the display update after the pop reads fresh
            // GWGameState.DungeonData.
            yield return DoWithLoadingScreen(dungeonDataLoader.Load());
        }

        PrimaryMenuSystem.PopToMenu(typeof(DungeonMenu));

        while (PrimaryMenuSystem.Transitioning)
        {
            yield return null;
        }

        DungeonMenu menu = PrimaryMenuSystem.GetTopMenu() as DungeonMenu;
        menu.UpdateDungeonDisplay(GWGameState.Inst.DungeonData);
    }

    /// <summary>
    /// Pops the menus until the LiveEventsMenu Menu is on the top of the stack
    /// </summary>
    public IEnumerator ReturnToLiveEventsMenu()
    {
        // With no live-events menu in the stack this falls back to the world map. Otherwise the
        // menu's data is refreshed, with true passed, before the stack is popped down to it.
        LiveEventsMenu liveEventsMenu = PrimaryMenuSystem.FindMenuByType(typeof(LiveEventsMenu)) as LiveEventsMenu;
        if (liveEventsMenu == null)
        {
            yield return StartCoroutine(ReturnToWorldMap());
            yield break;
        }

        // else
        yield return liveEventsMenu.RefreshData(true);

        PrimaryMenuSystem.PopToMenu(typeof(LiveEventsMenu));

        while (PrimaryMenuSystem.Transitioning)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Pops the menus until the DelveMenu is on the top of the stack
    /// </summary>
    public IEnumerator ReturnToDelveMenu()
    {
        DelveMenu delveMenu = PrimaryMenuSystem.FindMenuByType(typeof(DelveMenu)) as DelveMenu;
        if (delveMenu == null)
        {
            yield return StartCoroutine(ReturnToWorldMap());
            yield break;
        }

        // else
        GWGetDelveDataProgressLoader delveProgressLoader = GWGetDelveDataProgressLoader.Inst;
        // The progress loader is keyed by the current delve id, so that id must already be set
        // from the delve the battle came from.
        delveProgressLoader.DelveId = GWGameState.Inst.CurrentDelveDataId;

        yield return DoWithLoadingScreen(delveProgressLoader.Load());
        // A failed load ends the return here without any pops, leaving the player on the current
        // menu.
        if (delveProgressLoader.GetFailed())
        {
            yield break;
        }

        delveMenu.RefreshDelveProgress(GWGameState.Inst.GetCurrentDelveDataProgress());

        PrimaryMenuSystem.PopToMenu(typeof(DelveMenu));

        while (PrimaryMenuSystem.Transitioning)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Branch order decides the target. Arena comes first, then any quest, then the other battle
    /// modes. For example, BattleMode Dungeon with isQuest true returns to the quest menu. PvP in
    /// training and every unlisted mode fall through to the world map. OnComplete runs after
    /// whichever branch finishes.
    /// </summary>
    public IEnumerator ReturnToMapOrQuestAsync(bool isQuest, Action OnComplete = null)
    {
        if (GWGameState.Inst.BattleMode == GWGameState.BattleModes.Arena)
        {
            yield return StartCoroutine(ReturnToPuzzleIntroMenu());
        }
        else if (isQuest)
        {
            yield return StartCoroutine(ReturnToQuestMenu());
        }
        else if (GWGameState.Inst.BattleMode == GWGameState.BattleModes.Dungeon)
        {
            yield return StartCoroutine(ReturnToDungeonMenu());
        }
        else if (GWGameState.Inst.BattleMode == GWGameState.BattleModes.LiveEvents)
        {
            yield return StartCoroutine(ReturnToLiveEventsMenu());
        }
        else if (GWGameState.Inst.BattleMode == GWGameState.BattleModes.Delve)
        {
            yield return StartCoroutine(ReturnToDelveMenu());
        }
        else if (GWGameState.Inst.BattleMode == GWGameState.BattleModes.PvP && !GWGameState.Inst.IsTraining)
        {
            if (GWGameState.Inst.IsGuildWar)
            {
                yield return StartCoroutine(ReturnToGuildWarsMenu());
            }
            else
            {
                yield return StartCoroutine(ReturnToPvPMenu());
            }
        }
        else if (GWGameState.Inst.BattleMode == GWGameState.BattleModes.Challenge)
        {
            // Waits on PopToMenu's own return value here, where the other branches poll
            // Transitioning. Then it removes the menus stacked above the kingdom popup and reopens
            // the challenge choice for the kingdom of the current battle, if that kingdom is
            // known.
            yield return PrimaryMenuSystem.PopToMenu(typeof(KingdomPopupMenu));
            PopBackgroundMenusToMenu(typeof(KingdomPopupMenu));

            if (GWGameState.Inst.CurrentBattle != null)
            {
                KingdomData kd = KingdomDataMgr.Inst.GetKingdomData(GWGameState.Inst.CurrentBattle.KingdomId);
                if (kd != null)
                {
                    LaunchChallengesChoiceMenu(kd);
                }
            }
        }
        else
        {
            yield return StartCoroutine(ReturnToWorldMap());
        }

        if (OnComplete != null)
        {
            OnComplete();
        }
    }

    /// <summary>
    /// Returns to the quest menu when one is open under the current menus, else to the map (or the battle mode's menu).
    /// </summary>
    public Coroutine ReturnToMapOrQuest()
    {
        // isQuest is true whenever a QuestMenu is anywhere in the primary stack, not just on top.
        return ReturnToMapOrQuest(PrimaryMenuSystem.FindMenuByType(typeof(QuestMenu)) != null);
    }

    public Coroutine ReturnToMapOrQuest(bool isQuest, Action OnComplete = null)
    {
        return StartCoroutine(ReturnToMapOrQuestAsync(isQuest, OnComplete));
    }

    public Coroutine ReturnToMapAndStartExplore()
    {
        return StartCoroutine(ReturnToMapAndStartExploreAsync());
    }

    /// <summary>
    /// Pushes a new explore intro first, then trims the stack above the world map through
    /// PopBackgroundMenusToMenu.
    /// </summary>
    private IEnumerator ReturnToMapAndStartExploreAsync()
    {
        // go straight back to the explore battle
        yield return LaunchExploreMode();

        PopBackgroundMenusToMenu(typeof(WorldMap));
    }

    public Coroutine ReturnToMapAndStartChallenge(KingdomBattle lastBattleData)
    {
        return StartCoroutine(ReturnToMapAndStartChallengeAsync(lastBattleData));
    }

    private IEnumerator ReturnToMapAndStartChallengeAsync(KingdomBattle lastBattleData)
    {
        // Team levels are taken from the last battle with 0 as the second argument. The battle is
        // then set as the current Challenge before the intro is pushed.
        var teamLevel = ChallengesChoiceMenu.GetTeamLevels(lastBattleData, 0);
        GWGameState.Inst.SetCurrentBattle(lastBattleData, GWGameState.BattleModes.Challenge, teamLevel);

        yield return LaunchPuzzleIntro();

        PopBackgroundMenusToMenu(typeof(KingdomPopupMenu));
    }

    public Coroutine ReturnToMapAndStartTreasureHunt()
    {
        return StartCoroutine(ReturnToMapAndStartTreasureHuntAsync());
    }

    private IEnumerator ReturnToMapAndStartTreasureHuntAsync()
    {
        // The cost check compares the player's treasure maps with the minigame cost. For example,
        // holding 2 maps against a cost of 3 shows the not-enough message, and nothing is
        // launched.
        if (GWGameState.Inst.UserData.TreasureMaps >= GWGameState.Inst.EconomyModel.MiniGameCost3029_TreasureMaps)
        {
            // Every PuzzleUI in the primary stack is removed one at a time, each removal awaited,
            // before the new hunt starts.
            PuzzleUI[] PuzzleMenus = PrimaryMenuSystem.GetAllMenusOfType<PuzzleUI>();
            foreach (PuzzleUI menu in PuzzleMenus)
            {
                yield return PrimaryMenuSystem.RemoveMenu(menu);
            }

            yield return LaunchTreasureHuntMinigame();

            PopBackgroundMenusToMenu(typeof(WorldMap));
        }
        else
        {
            MessageDialog.ShowMessage("[MORE_TREASUREMAPS]", "[NOT_ENOUGH_TREASUREMAPS]", "[OK]");
        }
    }

    public Coroutine ReturnToMapAndStartVault()
    {
        return StartCoroutine(ReturnToMapAndStartVaultAsync());
    }

    private IEnumerator ReturnToMapAndStartVaultAsync()
    {
        // Same gate with vault keys. The vault battle is launched and the stack trimmed only when
        // the player holds enough keys.
        if (GWGameState.Inst.UserData.VaultKeys >= GWGameState.Inst.EconomyModel.MiniGameCostVault_VaultKeys)
        {
            yield return LaunchVaultBattle();
            PopBackgroundMenusToMenu(typeof(WorldMap));
        }
        else
        {
            MessageDialog.ShowMessage("[MINIGAME_VAULT]", "[NOT_ENOUGH_VAULT_KEYS]", "[OK]");
        }
    }

    public void PopBackgroundMenusToMenu(Type menuType)
    {
        // Index math: the target at index 0 with Count 5 gives start 1, so indices 4, 3, 2 and 1
        // are passed to PopBackgroundMenu. No match makes FindIndex -1 and start 0, so every entry
        // is passed. The walk runs downward, so removing an entry during the loop does not shift
        // the indices still to come.
        int start = Mathf.Max(PrimaryMenuSystem.MenuStack.FindIndex(e => e.GetType() == menuType) + 1, 0);
        for (int i = PrimaryMenuSystem.MenuStack.Count - 1; i >= start; i--)
        {
            PrimaryMenuSystem.PopBackgroundMenu(PrimaryMenuSystem.MenuStack[i]);
        }
    }

    /// <summary>
    /// (GW-8ZW) 1) Ignore the power stuff, 2) call when a new explore target makes your kingdom unlock.
    /// </summary>
    public LevelUpMenu LaunchLevelUp(LevelUpMenu.StatGroup oldStats, LevelUpMenu.StatGroup newStats, bool isHero = false, bool isQuest = false,
        bool ignoreRewardsScreen = false, int level = 0)
    {
        PrimaryMenuSystem.PushMenu(LevelUpMenuPrefab);
        LevelUpMenu menu = PrimaryMenuSystem.GetTopMenu() as LevelUpMenu;
        if (menu != null)
        {
            menu.Init(oldStats, newStats, isHero, isQuest, ignoreRewardsScreen, level);
            menu.StartStatAnimations();
        }

        return menu;
    }

    /// <summary>
    /// (GW-8ZW) Call when there is a mastery choice to make. IIRC the newest mastery is supposed to go
    /// on the left.
    /// </summary>
    public void LaunchMasteryChoice(GemColor leftColor, GemColor rightColor, bool isQuest, bool ignoreRewardsScreen)
    {
        // The choices are set on the menu before the masteries are written to the user.
        PrimaryMenuSystem.PushMenu(MasteryChoiceMenuPrefab);
        MasteryChoiceMenu menu = PrimaryMenuSystem.GetTopMenu() as MasteryChoiceMenu;
        if (menu != null)
        {
            menu.SetChoices(leftColor, rightColor, isQuest, ignoreRewardsScreen);
            menu.SetMasteriesToUser();
        }
    }

    public void LaunchStore(GWShopData.Tabs value = GWShopData.Tabs.Gems)
    {
        // Opens on the given tab, Gems by default.
        PrimaryMenuSystem.PushMenu(ShopMenuPrefab, null, false, false, new ShopMenu.ShopInitData(value));
    }

    public void LaunchStore(GWShopData.Tabs value, GWMenu.ePushType overridingPushType)
    {
        // Instantiated without pushing so its PushType can be changed first. The fourth PushMenu
        // flag is true in every push here that hands over an already built instance (this one,
        // TroopsMenu and the puzzle board).
        GWMenu tmpMenu = PrimaryMenuSystem.InstantiateChildMenu(ShopMenuPrefab, false);
        tmpMenu.PushType = overridingPushType;
        PrimaryMenuSystem.PushMenu(tmpMenu, null, false, true, new ShopMenu.ShopInitData(value));
    }

    public void LaunchKeysMenu(RewardKeyType keyType = RewardKeyType.GoldKeys)
    {
        PrimaryMenuSystem.PushMenu(KeysMenuPrefab);
    }

    public void LaunchChestMenu(RewardKeyType keyType, int kingdomId = -1)
    {
        PrimaryMenuSystem.PushMenu(ChestsMenuPrefab, null, false, false, new ChestsMenu.InitData(keyType, kingdomId));
    }

    public void LaunchChaosPortalMenu(RewardKeyType keyType, int kingdomId = -1)
    {
        // The setup data is always built with RewardKeyType.ChaosKeys, and it reuses ChestsMenu's
        // InitData type.
        PrimaryMenuSystem.PushMenu(ChaosPortalMenuPrefab, null, false, false, new ChestsMenu.InitData(RewardKeyType.ChaosKeys, kingdomId));
    }

    /// <summary>
    /// The menu goes on the loading stack. Once its push finishes, Launch is called with the
    /// message.
    /// </summary>
    public Coroutine LaunchConnectingMenu(string message, bool waitForOtherConnectingMenu = false)
    {
        return StartCoroutine(LaunchConnectingMenuAsync(message, waitForOtherConnectingMenu));
    }

    private IEnumerator LaunchConnectingMenuAsync(string message, bool waitForOtherConnectingMenu = false)
    {
        if (waitForOtherConnectingMenu)
        {
            ConnectingMenu otherMenu = Inst.LoadingMenuSystem.GetTopMenu() as ConnectingMenu;
            while (otherMenu != null)
            {
                yield return null;
            }
        }

        yield return LoadingMenuSystem.PushMenu(ConnectingMenuPrefab);
        ConnectingMenu menu = LoadingMenuSystem.GetTopMenu() as ConnectingMenu;
        if (menu != null)
        {
            menu.Launch(message);
        }
    }

    public Coroutine PopConnectingMenu()
    {
        return StartCoroutine(PopConnectingMenuAsync());
    }

    /// <summary>
    /// Acts only when a ConnectingMenu is the top of the loading stack. It waits for the hide
    /// animation before popping, and when another menu is on top it does nothing.
    /// </summary>
    public IEnumerator PopConnectingMenuAsync()
    {
        ConnectingMenu menu = LoadingMenuSystem.GetTopMenu() as ConnectingMenu;
        if (menu != null)
        {
            yield return menu.Hide();
            LoadingMenuSystem.PopActiveMenu(true);
        }
    }

    /// <summary>
    /// cr is already running when it arrives, because a Coroutine starts at StartCoroutine. The
    /// task therefore runs alongside the menu's push. The pop is started without waiting, so this
    /// finishes before the hide animation does.
    /// </summary>
    public Coroutine DoWithConnectingMenu(Coroutine cr, string connectingMenuMessage = "[CONNECTING...]", bool waitForOtherConnectingMenu = false)
    {
        return StartCoroutine(DoWithConnectingMenuAsync(cr, connectingMenuMessage, waitForOtherConnectingMenu));
    }

    private IEnumerator DoWithConnectingMenuAsync(Coroutine cr, string connectingMenuMessage, bool waitForOtherConnectingMenu)
    {
        yield return LaunchConnectingMenu(connectingMenuMessage, waitForOtherConnectingMenu);
        yield return cr;
        PopConnectingMenu();
    }

    /// <summary>
    /// A task that starts its own work and returns the Coroutine to wait on, or null.
    /// </summary>
    public delegate Coroutine SimpleAsyncDelegate();
    /// <summary>
    /// Run a task with a loading screen up. This can be run at any time.
    /// </summary>
    /// <param name="del">Async function that should be executed with the loading screen. Return null if nothing async should happen.</param>
    public Coroutine DoWithLoadingScreen(SimpleAsyncDelegate del)
    {
        // del runs right away, before the loading screen is pushed. Its coroutine has therefore
        // already reached its first yield by then.
        return DoWithLoadingScreen(del());
    }

    /// <summary>
    /// Run a task with a loading screen up. This can be run at any time.
    /// </summary>
    /// <param name="cr">Waits for this async task to complete. Return null if nothing async should happen.</param>
    public Coroutine DoWithLoadingScreen(Coroutine cr)
    {
        // Runs on Inst, not necessarily this component.
        return Inst.StartCoroutine(DoWithLoadingScreenAsync(cr));
    }

    /// <summary>
    /// Push and pop wrap the wait so they always pair. A null cr makes yield return wait a single
    /// frame, so the screen is still pushed and popped. If the host stops this coroutine mid-wait,
    /// the pop never runs and the counter stays raised.
    /// </summary>
    private IEnumerator DoWithLoadingScreenAsync(Coroutine cr)
    {
        PushLoadingScreen();

        yield return cr;

        PopLoadingScreen();
    }

    /// <summary>
    /// Keeps track of how many times the loading screen has been demanded to be on. Every call must be matched with a matching PopLoadingScreen call.
    /// </summary>
    public void PushLoadingScreen()
    {
        // Trace: two overlapping tasks take the counter from 0 to 1 (animate in, settings locked)
        // and then to 2 (nothing more). The pops take it to 1 (still shown) and then to 0 (animate
        // out, settings unlocked). The object is reactivated on every push in case something
        // disabled it.
        LoadingScreenUsageCounter++;
        LoadingMenu.gameObject.SetActive(true);
        if (LoadingScreenUsageCounter == 1)
        {
            LoadingMenu.AnimateIn(0.15f);
            GWMenuSystem.DisableSettingsMenu = true;
        }
    }

    /// <summary>
    /// Removes one 'ask' of a PushLoadingSceen. Once they are matched, it will hide
    /// </summary>
    public void PopLoadingScreen()
    {
        // Clamps at zero. An extra pop when the counter is already zero still runs AnimateOut and
        // unlocks settings again.
        if (LoadingScreenUsageCounter > 0)
        {
            LoadingScreenUsageCounter--;
        }
        if (LoadingScreenUsageCounter == 0)
        {
            LoadingMenu.AnimateOut(0.15f);
            GWMenuSystem.DisableSettingsMenu = false;
        }
    }

    //Public for runtime script tester function
    public bool IsShowingLoadingScreen()
    {
        return LoadingScreenUsageCounter > 0;
    }

    /// <summary>
    /// Invokes the Engagement Menu for Attacking or for Opening chests
    /// </summary>
    public void LaunchEngagementMenu()
    {
        PrimaryMenuSystem.PushMenu(EngagementMenuPrefab);
    }

    /// <summary>
    /// Launches the puzzle intro for starting puzzle battasl that are triggered out of the engagement menu
    /// </summary>
    public Coroutine LaunchPuzzleIntro(PuzzleIntroMenu.Modes mode = PuzzleIntroMenu.Modes.Battle)
    {
        // The mode defaults to Battle. The Coroutine ends when the push does.
        return PrimaryMenuSystem.PushMenu(PuzzleIntroMenuPrefab, null, false, false, new PuzzleIntroMenu.InitData(mode));
    }

    /// <summary>
    /// Initializes the puzzle intro menu based on the mode
    /// </summary>
    public Coroutine LaunchArena(ArenaModes mode)
    {
        return StartCoroutine(LaunchArenaAsync(mode));
    }

    private IEnumerator LaunchArenaAsync(ArenaModes mode)
    {
        GWGameState.Inst.BattleMode = GWGameState.BattleModes.Arena;
        RichPresenceMgr.Inst.SetRichPresence("Arena");
        // The arena team gets a fixed banner value and a localisation tag as its name.
        Team arenaTeam = new Team();
        arenaTeam.Banner = 3000;
        arenaTeam.Name = "[ARENA]";

        // When troops have been drafted, the four stored encoded ids fill slots 0 to 3 in order.
        // Otherwise the team is set as the attacker with no troops recruited.
        if (GWGameState.Inst.UserData.HaveArenaTroopsBeenChosen())
        {
            int encodedTroopID = GWGameState.Inst.UserData.ArenaTroops[0];
            arenaTeam.RecruitTroop(0, encodedTroopID);
            encodedTroopID = GWGameState.Inst.UserData.ArenaTroops[1];
            arenaTeam.RecruitTroop(1, encodedTroopID);
            encodedTroopID = GWGameState.Inst.UserData.ArenaTroops[2];
            arenaTeam.RecruitTroop(2, encodedTroopID);
            encodedTroopID = GWGameState.Inst.UserData.ArenaTroops[3];
            arenaTeam.RecruitTroop(3, encodedTroopID);
        }

        GWGameState.Inst.SetAttackingTeam(arenaTeam);

        // Troop selection data still there means the arena draft is not done, so the intro opens
        // in recruit mode. Without it, the intro opens in arena mode.
        PuzzleIntroMenu.Modes puzzleMode = GWGameState.Inst.UserData.ProgressArena.TroopSelectionData == null ? PuzzleIntroMenu.Modes.Arena : PuzzleIntroMenu.Modes.RecruitTroops;

        yield return Inst.PrimaryMenuSystem.PushMenu(PuzzleIntroMenuPrefab, null, false, false, new PuzzleIntroMenu.InitData(puzzleMode));
    }

    /// <summary>
    /// Initializes the puzzle intro menu based on explore data
    /// polls server for data
    /// </summary>
    public Coroutine LaunchExploreMode()
    {
        return StartCoroutine(LaunchExploreModeAsync());
    }

    private IEnumerator LaunchExploreModeAsync()
    {
        GWUserData userData = GWGameState.Inst.UserData;
        GWGameState.Inst.BattleMode = GWGameState.BattleModes.Explore;
        RichPresenceMgr.Inst.SetRichPresence("Explore");

        // Explore data comes from the player's current kingdom, and the team override is scaled by
        // the player's level. Both are stored as the current battle before the intro push.
        KingdomBattle kingdomBattle = HeroUtilities.GetExploreData(userData.CurrentKingdomId);

        TeamOverride exploreTeamOverride = HeroUtilities.GetExploreTeam(ref kingdomBattle, userData.Level);

        GWGameState.Inst.SetCurrentBattle(kingdomBattle, GWGameState.BattleModes.Explore, exploreTeamOverride);

        yield return Inst.PrimaryMenuSystem.PushMenu(PuzzleIntroMenuPrefab, null, false, false, new PuzzleIntroMenu.InitData(PuzzleIntroMenu.Modes.Battle));

    }

    /// <summary>
    /// Initializes the puzzle intro menu based on dungeon data
    /// </summary>
    public Coroutine LaunchDungeonMode(int battleIndex)
    {
        return StartCoroutine(LaunchDungeonModeAsync(battleIndex));
    }

    private IEnumerator LaunchDungeonModeAsync(int battleIndex)
    {
        DungeonData dungeonData = GWGameState.Inst.DungeonData;
        GWGameState.Inst.BattleMode = GWGameState.BattleModes.Dungeon;
        // battleIndex must be a valid index into the dungeon's BattleArray, since it is read
        // before anything else uses it.
        GWGameState.Inst.DungeonBattleId = dungeonData.BattleArray[battleIndex].DungeonBattleId;

        KingdomBattle kingdomBattle = HeroUtilities.GetDungeonAsKingdomBattle(battleIndex);

        TeamOverride dungeonTeamOverride = HeroUtilities.GetDungeonTeam(ref kingdomBattle);

        GWGameState.Inst.SetCurrentBattle(kingdomBattle, GWGameState.BattleModes.Dungeon, dungeonTeamOverride);

        yield return Inst.PrimaryMenuSystem.PushMenu(PuzzleIntroMenuPrefab, null, false, false, new PuzzleIntroMenu.InitData(PuzzleIntroMenu.Modes.Dungeon));
    }

    /// <summary>
    /// Initializes the puzzle intro menu based on battle index provided.
    /// </summary>
    public Coroutine LaunchLiveEventsPuzzleIntroMode(LiveEventsData.EventType eventType, int eventId, int eventBattleIndex = -1)
    {
        return StartCoroutine(LaunchLiveEventsPuzzleIntroModeAsync(eventType, eventId, eventBattleIndex));
    }

    private IEnumerator LaunchLiveEventsPuzzleIntroModeAsync(LiveEventsData.EventType eventType, int eventId, int eventBattleIndex = -1)
    {
        GWGameState.Inst.BattleMode = GWGameState.BattleModes.LiveEvents;
        GWGameState.Inst.LiveEventId = eventId;

        Team EventTeam = null;

        // Delve events set only the event and delve ids and open the intro in Delve mode, without
        // setting any team or battle here.
        if (eventType == LiveEventsData.EventType.Delve)
        {
            GWGameState.Inst.CurrentDelveDataId = eventId;
            yield return Inst.PrimaryMenuSystem.PushMenu(PuzzleIntroMenuPrefab, null, false, false, new PuzzleIntroMenu.InitData(PuzzleIntroMenu.Modes.Delve));
            yield break;
        }
        else if (eventType == LiveEventsData.EventType.TowerOfDoom)
        {
            // Tower of Doom sets the hero team as the attacker and also stores eventId as the
            // current delve id, then opens the intro in LiveEvents mode.
            EventTeam = HeroUtilities.GetLiveEventsHeroTeam(eventId);
            GWGameState.Inst.SetAttackingTeam(EventTeam);
            GWGameState.Inst.CurrentDelveDataId = eventId;
            yield return Inst.PrimaryMenuSystem.PushMenu(PuzzleIntroMenuPrefab, null, false, false, new PuzzleIntroMenu.InitData(PuzzleIntroMenu.Modes.LiveEvents));
            yield break;
        }

        // else
        KingdomBattle liveEventsKingdomBattle = HeroUtilities.GetLiveEventsAsKingdomBattle(eventId, eventBattleIndex);

        // The remaining event types build the battle and the enemy override from eventBattleIndex,
        // which stays -1 when none is given. Then they set the hero team.
        TeamOverride liveEventTeamOverride = HeroUtilities.GetLiveEventsEnemyTeam(eventId, eventBattleIndex, ref liveEventsKingdomBattle);
        GWGameState.Inst.SetCurrentBattle(liveEventsKingdomBattle, GWGameState.BattleModes.LiveEvents, liveEventTeamOverride);

        EventTeam = HeroUtilities.GetLiveEventsHeroTeam(eventId);
        GWGameState.Inst.SetAttackingTeam(EventTeam);

        yield return Inst.PrimaryMenuSystem.PushMenu(PuzzleIntroMenuPrefab, null, false, false, new PuzzleIntroMenu.InitData(PuzzleIntroMenu.Modes.LiveEvents));
    }

    public Coroutine LaunchTroopsMenu(TroopCollectionMenu.UIModes mode = TroopCollectionMenu.UIModes.Troops, int initialSelectedCardID = -1, bool isArena = false, int filteredKingdomId = -1, string filteredTroopType = "All",
        int filteredWeaponKingdomId = -1, List<GemColor> filteredManaColors = null, bool filterUseAllManaColors = false, TutorialMenu.TutorialStep tutorialToRun = TutorialMenu.TutorialStep.Unset, int overrideBackgroundKindomId = -1)
    {
        // The troops coroutine is started first, and it runs up to its first yield
        // (ResetFilterOverrides) before DoWithLoadingScreen pushes the screen, all within this
        // call. The screen stays up until the push and OnActivate are done.
        return DoWithLoadingScreen(StartCoroutine(LaunchTroopsMenuAsync(mode, initialSelectedCardID, isArena, filteredKingdomId, filteredTroopType,
            filteredWeaponKingdomId, filteredManaColors, filterUseAllManaColors, tutorialToRun, overrideBackgroundKindomId)));
    }

    /// <summary>
    /// The team list's form: forceAddTutorialTroop runs the troops menu's add-troop tutorial for the troop
    /// selected first (initialSelectedCardID).
    /// </summary>
    public Coroutine LaunchTroopsMenu(TroopCollectionMenu.UIModes mode, int initialSelectedCardID, bool forceAddTutorialTroop, int activeKingdom, string filterClass, List<GemColor> colorFilters, bool filterByColor)
    {
        // The add-troop tutorial runs only when forced and a card is preselected. For example,
        // true with id -1 gives Unset. This form never uses arena mode or a weapon-kingdom filter,
        // and it keeps the default background.
        return LaunchTroopsMenu(mode, initialSelectedCardID, false, activeKingdom, filterClass, -1, colorFilters, filterByColor,
            (forceAddTutorialTroop && initialSelectedCardID >= 0) ? TutorialMenu.TutorialStep.TroopMenuAddTroop : TutorialMenu.TutorialStep.Unset);
    }

    private IEnumerator LaunchTroopsMenuAsync(TroopCollectionMenu.UIModes mode, int initialSelectedCardID, bool isArena, int filteredKingdomId, string filteredTroopType,
        int filteredWeaponKingdomId, List<GemColor> filteredManaColors, bool filterUseAllManaColors, TutorialMenu.TutorialStep tutorialToRun, int overrideBackgroundKindomId)
    {
        TroopMenuActive = true;
        // Alpha 0 keeps the panel invisible while it is activated and set up behind the loading
        // screen.
        TroopsMenu.Panel.alpha = 0;

        //Panel needs to be active through this process to get the AWS component's OnEnable to trigger in order to set its proper parameters, otherwise we could just always call ScaleToAspectRatio
        string profilerName = "TroopCollectionMenu Push - Scale Aspect Ratio Profiler";
        if (TroopsMenu.gameObject.GetComponent<GWAspectRatioScaler>() != null)
        {
            TroopsMenu.gameObject.SetActive(false);
            TroopsMenu.ScaleToAspectRatio(TroopsMenu.gameObject.GetComponent<GWAspectRatioScaler>());
            TroopsMenu.gameObject.SetActive(true);
        }
        else
        {
            TroopsMenu.gameObject.SetActive(true);
        }

        TroopsMenu.name = "TroopCollectionMenu";

        TroopsMenu.StartingUIMode = mode;
		TroopsMenu.InitialSelectedCardID = initialSelectedCardID;
        TroopsMenu.IsArenaMode = isArena;

        yield return TroopsMenu.ResetFilterOverrides();

        // The filter follows the mode. Its overrides are applied only when some argument differs
        // from its default, such as a troop type other than "All" or a tutorial step that is set.
        // A call with every default keeps the reset filter.
        TroopsMenu.ActiveFilter = (mode == TroopCollectionMenu.UIModes.Pets) ? TroopsMenu.PetsFilter : TroopsMenu.TroopsFilter;
        if (filteredKingdomId != -1 || filteredWeaponKingdomId != -1 || filteredTroopType != "All" || filteredManaColors != null || filterUseAllManaColors || tutorialToRun != TutorialMenu.TutorialStep.Unset)
        {
            TroopsMenu.ActiveFilter.SetFilterOverrides(filteredKingdomId, filteredTroopType, filteredWeaponKingdomId, filteredManaColors, filterUseAllManaColors);
        }
        TroopsMenu.TutorialStepRunOnEnter = tutorialToRun;
        TroopsMenu.OverrideBackgroundKingdomId = overrideBackgroundKindomId;

        // The reused instance is pushed with the instance flag, and OnActivate runs only after the
        // push has finished.
        yield return PrimaryMenuSystem.PushMenu(TroopsMenu, null, false, true);
        TroopsMenu.OnActivate();

    }

    /// <summary>
    /// Returns at once unless a troops launch is active, so repeated hides are harmless.
    /// </summary>
    public void HideTroopsMenu(bool immediate = false, bool removeFromMenuStack = true)
    {
        if (!TroopMenuActive)
        {
            return;
        }

        TroopMenuActive = false;

        TroopsMenu.SetDefendMode(false);
        TroopsMenu.ShowSelectedTeam = false;

        // we're going move all their depths down
        UIPanel ourPanel = TroopsMenu.GetComponent<UIPanel>();
        // Every UIPanel under the menu, inactive ones included, drops by the menu panel's old
        // depth. For example, with the menu panel at 40, a child at 42 ends up at 2.
        int diff = ourPanel.depth;
        ourPanel.depth = 0;
        UIPanel[] children = ourPanel.GetComponentsInChildren<UIPanel>(true);
        foreach (UIPanel child in children)
        {
            child.depth -= diff;
        }
        // Immediate removal takes the menu straight out of the MenuStack list, with no pop
        // transition, unless removeFromMenuStack is false. It is then reparented, deactivated and
        // told it was deactivated.
        if (immediate)
        {
            if (removeFromMenuStack)
            {
                PrimaryMenuSystem.MenuStack.Remove(TroopsMenu);
            }
            TroopsMenu.transform.parent = TroopCardPanel.transform;
            TroopsMenu.gameObject.SetActive(false);
            TroopsMenu.OnDeactivate();
        }
        else
        {
            // The non-immediate path pops whichever menu is active on the primary stack, then
            // parks the troops menu the same way.
            Inst.StartCoroutine(HideTroopsMenuAsync());
        }
    }

    private IEnumerator HideTroopsMenuAsync()
    {
        yield return PrimaryMenuSystem.PopActiveMenu(false);
        TroopsMenu.transform.parent = TroopCardPanel.transform;
        TroopsMenu.gameObject.SetActive(false);
        TroopsMenu.OnDeactivate();
    }

    public void OnUserSignOut()
    {
        // The troops menu is taken out of the list first, so the pops below never handle it. Only
        // an overlay tutorial is closed here, because CloseTutorial is passed true.
        HideTroopsMenu(true, true);
        CloseTutorial(true);

        // Pops down to the bottom menu and then pops that one as well.
        PrimaryMenuSystem.PopToBottomMenu();
        PrimaryMenuSystem.PopActiveMenu(true);
    }

    public void LaunchUpgradeMenu(int troopId, TutorialMenu.TutorialStep runTutorial = TutorialMenu.TutorialStep.Unset)
    {
        // Both upgrade forms push the crafting prefab, given either a troop id or class data plus
        // an optional tutorial step.
        PrimaryMenuSystem.PushMenu(CraftingMenuPrefab, null, false, false, new UpgradeMenu.InitData(troopId, runTutorial));
    }

    public void LaunchUpgradeMenu(HeroClassData classData, TutorialMenu.TutorialStep runTutorial = TutorialMenu.TutorialStep.Unset)
    {
        PrimaryMenuSystem.PushMenu(CraftingMenuPrefab, null, false, false, new UpgradeMenu.InitData(classData, runTutorial));
    }

    public void LaunchPurchasePopup(GWShopData shopData, string transactionType = "PURCHASE")
    {
        // The transaction type defaults to "PURCHASE".
        PrimaryMenuSystem.PushMenu(PurchasePopupPrefab, null, false, false, new PurchasePopupMenu.InitData(shopData, transactionType));
    }

    public void LaunchPopupOfferMenu(GWShopData shopData, string transactionType = "PURCHASE", bool sendSeenNotification = false)
    {
        PrimaryMenuSystem.PushMenu(PopupOfferPrefab, null, false, false, new PopupOfferMenu.OfferInitData(shopData, transactionType, sendSeenNotification));
    }

    public void LaunchVIPMenu()
    {
        PrimaryMenuSystem.PushMenu(VIPInfoMenuPrefab);
    }

    public void LaunchUnlocksListMenu(SimpleReward[] simpleRewards = null)
    {
        PrimaryMenuSystem.PushMenu(UnlocksListMenuPrefab);
        // Read back with FindMenuByType rather than the top of the stack.
        UnlocksListMenu menu = PrimaryMenuSystem.FindMenuByType(typeof(UnlocksListMenu)) as UnlocksListMenu;
        if (menu != null)
        {
            menu.Initialize(simpleRewards);
        }
    }

    public void LaunchMailMenu()
    {
        PrimaryMenuSystem.PushMenu(MailMenuPrefab);
    }

    public Coroutine LaunchGuildNoneMenu()
    {
        return LaunchChoiceMenu(BaseChoiceMenu.MenuType.GuildNone);
    }

    public void LaunchGuildJoinMenu()
    {
        PrimaryMenuSystem.PushMenu(GuildJoinPrefab);
    }

    public void LaunchGuildCreateMenu()
    {
        PrimaryMenuSystem.PushMenu(GuildCreatePrefab);
    }

    public void LaunchHeroProfileMenu(string userId, GWMenuSystem menuSystem = null, bool openedFromChat = false)
    {
        ProfileMenu.IDs data = new ProfileMenu.IDs(userId);
        if (menuSystem == null)
        {
            menuSystem = PrimaryMenuSystem;
        }

        // The callback runs on the pushed instance and records whether the profile was opened from
        // chat.
        menuSystem.PushMenu(ProfileMenuPrefab, (GWMenu menu) =>
        {
            var profileMenu = menu as ProfileMenu;
            profileMenu.DidComeFromChatMenu = openedFromChat;
            return;
        }, false, false, data);

    }

    public void LaunchHeroProfileMenu(GWUserData userData, GWMenuSystem menuSystem = null, bool openedFromChat = false)
    {
        ProfileMenu.IDs data = new ProfileMenu.IDs(userData);
        if (menuSystem == null)
        {
            menuSystem = PrimaryMenuSystem;
        }

        menuSystem.PushMenu(ProfileMenuPrefab, (GWMenu menu) =>
        {
            var profileMenu = menu as ProfileMenu;
            profileMenu.DidComeFromChatMenu = openedFromChat;
            return;
        }, false, false, data);
    }

    public void LaunchHonorHeroProfileMenu(string userId, GWMenuSystem menuSystem = null, bool openedFromChat = false)
    {
        ProfileMenu.IDs data = new ProfileMenu.IDs(userId);

        // Players below the honor level, or viewing their own profile, get the plain profile. That
        // fallback passes null, so it always lands on the primary stack even when menuSystem was
        // given.
        if (GWGameState.Inst.UserData.Level < GWGameState.Inst.EconomyModel.GrantHonorAfterPlayerLevel || GWGameState.Inst.UserData.Id == userId)
        {
            LaunchHeroProfileMenu(userId, null, openedFromChat);
        }
        else
        {
            if (menuSystem == null)
            {
                menuSystem = PrimaryMenuSystem;
            }

            menuSystem.PushMenu(ProfileHonorMenuPrefab, (GWMenu menu) =>
            {
                var profileMenu = menu as ProfileHonorMenu;
                profileMenu.DidComeFromChatMenu = openedFromChat;
                return;
            }, false, false, data);
        }
    }
    public Coroutine LaunchGuildProfileMenu(string id, GWMenuSystem menuSystem = null)
    {
        return StartCoroutine(LaunchGuildProfileMenuAsync(id, menuSystem));
    }

    private IEnumerator LaunchGuildProfileMenuAsync(string id, GWMenuSystem menuSystem)
    {
        if (menuSystem == null)
        {
            menuSystem = PrimaryMenuSystem;
        }
        // The loader comes from the loader manager and is pointed at the guild id before it loads
        // behind the loading screen. On failure nothing is pushed.
        GWGetGuildProfileLoader guildProfileLoader = GWLoaderMgr.Inst.GetLoader(typeof(GWGetGuildProfileLoader)) as GWGetGuildProfileLoader;
        guildProfileLoader.guildID = id;
        yield return DoWithLoadingScreen(guildProfileLoader.Load());

        if (!guildProfileLoader.GetFailed())
        {
            menuSystem.PushMenu(GuildProfileMenuPrefab, null, false, false, new GuildProfileMenu.InitData(guildProfileLoader.GuildProfileData, guildProfileLoader.GuildWarsProfileData));
        }
    }

    public void LaunchGuildActivityLogMenu()
    {
        PrimaryMenuSystem.PushMenu(GuildActivityLogPrefab);
    }

    public void LaunchResultsMenu(bool isVictory = false, int treasureMoves = 0, int treasureScore = 0, PuzzleTroop.TroopStatDataBundle pvpHighlightedTroop = null)
    {
        PrimaryMenuSystem.PushMenu(ResultsMenuPrefab);
        // Read back by type and then initialised with the battle outcome and treasure numbers.
        RoundResultsMenu menu = PrimaryMenuSystem.FindMenuByType(typeof(RoundResultsMenu)) as RoundResultsMenu;
        if (menu != null)
        {
            menu.Init(isVictory, treasureMoves, treasureScore, pvpHighlightedTroop);
        }
    }

    /// <summary>
    /// Launches the PvPMenu, if it's not locked.
    /// </summary>
    public Coroutine LaunchPvPMenu(PvPv2Menu.PvPTabs initialTab = PvPv2Menu.PvPTabs.Ranked)
    {
        // UnlockAllGameModes bypasses the level gate. For example, with an unlock level of 10 a
        // level 9 player gets the locked dialog with 10 filled into the text, and that dialog's
        // Coroutine is returned.
        if (GWGameState.Inst.UserData.Level >= GWGameState.Inst.Features.PvPUnlockLevel || GWGameState.UnlockAllGameModes)
        {
            return PrimaryMenuSystem.PushMenu(PvPMenuPrefab, null, false, false, new PvPv2Menu.PvPInitData(initialTab));
        }
        else
        {
            return MessageDialog.ShowMessage("[LOCKED]", LocalizationMgr.GetText("[PVP_IS_LOCKED]", GWGameState.Inst.Features.PvPUnlockLevel), "[OK]");
        }
    }

    public Coroutine LaunchPvPRankMenu(PuzzleTroop.TroopStatDataBundle highlightedTroop)
    {
        // The push Coroutine is returned, but SetData and Animate run at once on the found
        // instance.
        Coroutine menuLaunch = PrimaryMenuSystem.PushMenu(PvPRankMenuPrefab);
        PvPRankMenu menu = PrimaryMenuSystem.FindMenuByType(typeof(PvPRankMenu)) as PvPRankMenu;
        if (null != menu)
        {
            menu.SetData(highlightedTroop);
            menu.Animate();
        }

        return menuLaunch;
    }

    /// <summary>
    /// Launches the Rewards Banner Menu with PVP Tier Rewards
    /// </summary>
    public void LaunchPvPTierRewardsMenu()
    {
        PrimaryMenuSystem.PushMenu(RewardBannersMenuPrefab);
        RewardBannersMenu menu = PrimaryMenuSystem.FindMenuByType(typeof(RewardBannersMenu)) as RewardBannersMenu;
        if (null != menu)
        {
            // Reads the weekly rewards from the PvP loader's last result, so a PvP data load must
            // have succeeded beforehand.
            menu.InitPvPTierRewards(
                "[REWARDS]",
                "[PVP_REWARDS_HELP]",
                GWGetPvPDataLoader.Inst.LoadResult.result.WeeklyRewards
            );
        }
    }

    /// <summary>
    /// Launches the Rewards Banner Menu with PVP Leaderboards Rewards
    /// </summary>
    public void LaunchPvPLeaderboardsRewardsMenu(int pvpLeaderboardRank)
    {
        PrimaryMenuSystem.PushMenu(RewardBannersMenuPrefab);
        RewardBannersMenu menu = PrimaryMenuSystem.FindMenuByType(typeof(RewardBannersMenu)) as RewardBannersMenu;
        if (null != menu)
        {
            menu.InitPvPLeaderboardRewards(
                "[RANK_REWARDS]",
                "[PVP_RANK_REWARDS_HELP]",
                GWGetPvPDataLoader.Inst.LoadResult.result.RankingRewards,
                pvpLeaderboardRank
            );
        }
    }

    /// <summary>
    /// Launches the Rewards Banner Menu with PVP Revenge Rewards
    /// </summary>
    public void LaunchPvPRevengeRewardsMenu()
    {
        PrimaryMenuSystem.PushMenu(RewardBannersMenuPrefab);
        RewardBannersMenu menu = PrimaryMenuSystem.FindMenuByType(typeof(RewardBannersMenu)) as RewardBannersMenu;
        if (null != menu)
        {
            var gameState = GWGameState.Inst;
            var userData = gameState.UserData;
            var current = userData.DefendWins;
            var required = gameState.EconomyModel.DefendWinsRequired;

            // The progress line formats the current defend wins and the required wins into its
            // tag, for example 3 and 5.
            string progress = LocalizationMgr.GetText("[DEFEND_WINS_PROGRESS]", current, required);

            menu.InitPvPRevengeRewards(
                "[DEFENSE_REWARDS]",
                progress,
                gameState.EconomyModel.DefenceRewards
            );
        }
    }

    /// <summary>
    /// Launches the Rewards Banner Menu with Arena Rewards
    /// </summary>
    public void LaunchArenaRewardsMenu()
    {
        PrimaryMenuSystem.PushMenu(RewardBannersMenuPrefab);
        RewardBannersMenu menu = PrimaryMenuSystem.FindMenuByType(typeof(RewardBannersMenu)) as RewardBannersMenu;
        if (null != menu)
        {
            menu.InitArenaRewards(
                "[ARENA_REWARDS]",
                "[ARENA_REWARDS_BYLINE]",
                GWGameState.Inst.EconomyModel.ArenaRewards
            );
        }
    }

    /// <summary>
    /// Launches the Rewards Banner Menu with Guild War Rewards
    /// </summary>
    public void LaunchGuildWarRewardsMenu()
    {
        // int.MaxValue is used as the rank unless the player is in a guild that is currently
        // playing guild wars.
        int rank = GWGameState.Inst.UserData.IsInGuild && GWGameState.Inst.GuildWarsData != null && GWGameState.Inst.GuildWarsData.IsPlayingGuildWars ? GWGameState.Inst.GuildWarsData.GuildWarsData.Rank : int.MaxValue;
        LaunchGuildWarRewardsMenu(rank, false);
    }

    public void LaunchGuildWarRewardsMenu(int guildWarRank, bool showClaimed)
    {
        PrimaryMenuSystem.PushMenu(RewardBannersMenuPrefab);
        RewardBannersMenu menu = PrimaryMenuSystem.FindMenuByType(typeof(RewardBannersMenu)) as RewardBannersMenu;

        if (null != menu)
        {
            // Fallback reward troop id for when no guild wars data is loaded. Otherwise
            // showClaimed chooses last week's reward troop over this week's.
            int currentWeekTroopId = 6000;
            if(GWGameState.Inst.GuildWarsData != null)
            {
                currentWeekTroopId = showClaimed ? GWGameState.Inst.GuildWarsData.GuildWarsTroopIdRewardLastWeek : GWGameState.Inst.GuildWarsData.GuildWarsTroopIdReward;
            }

            menu.InitGuildWarRewards(
                "[GUILD_WAR_REWARDS]",
                "[GUILD_WAR_REWARDS_BYLINE]",
                GWGameState.Inst.EconomyModel.GuildWarsRankRewards,
                guildWarRank,
                showClaimed,
                currentWeekTroopId
            );
        }
    }

    public void LaunchTowerOfDoomRewardsMenu(LiveEventsData leData, bool showClaimed)
    {
        PrimaryMenuSystem.PushMenu(RewardBannersMenuPrefab);
        RewardBannersMenu menu = PrimaryMenuSystem.FindMenuByType(typeof(RewardBannersMenu)) as RewardBannersMenu;

        if (null != menu)
        {
            // Uses the event's global leaderboard rewards and the player's ranking, and passes
            // false as the claimed flag.
            menu.InitTowerOfDoomRewards(
                "[TOWER_OF_DOOM]",
                "[TOWER_OF_DOOM_REWARDS_BYLINE]",
                leData.GlobalLeaderboardRewardArray,
                false,
                leData.PlayerRanking
            );
        }
    }

    public void LaunchCreditsMenu()
    {
        PrimaryMenuSystem.PushMenu(CreditsMenuPrefab);
    }

    /// <summary>
    /// Launches the events *TAB* of the events menu.
    /// </summary>
    /// <param name="initialTab"> Which tab do we want to open on</param>
    public void LaunchEventMenu(EventsMenu.TabTypes initialTab = EventsMenu.TabTypes.News)
    {
        // Opens on the News tab unless another is given.
        PrimaryMenuSystem.PushMenu(EventMenuPrefab, null, false, false, new EventsMenu.EventsInitData(initialTab));
    }

    /// <summary>
    /// Launches the offers *TAB* of the events menu
    /// </summary>
    /// <param name="initialTab"> Which tab do we want to open on</param>
    public void LaunchOffersMenu(OffersMenu.TabTypes initialTab = OffersMenu.TabTypes.BundlePacks)
    {
        PrimaryMenuSystem.PushMenu(OfferMenuPrefab, null, false, false, new OffersMenu.OffersInitData(initialTab));
    }

    public void LaunchRegisterDeviceMenuMenu()
    {
        // The account menus below are scene instances pushed directly.
        PrimaryMenuSystem.PushMenu(this.RegisterDeviceMenu);
    }

    public void LaunchLinkAccountMenu()
    {
        PrimaryMenuSystem.PushMenu(this.LinkAccountMenu);
    }

    public void LaunchOverwriteAccountMenu(GWUserData otherUserData, string otherUserName, string otherPassword,
        int currentOwnedPercentage, int otherOwnedPercentage)
    {
        PrimaryMenuSystem.PushMenu(this.OverwriteAccountMenu);
        OverwriteAccountMenu menu = PrimaryMenuSystem.FindMenuByType(typeof(OverwriteAccountMenu)) as OverwriteAccountMenu;
        if (null != menu)
        {
            menu.InitProfileData(otherUserData, otherUserName, otherPassword, currentOwnedPercentage, otherOwnedPercentage);
        }

    }

    public void LaunchRecoverAccountMenu()
    {
        PrimaryMenuSystem.PushMenu(this.RecoverAccountMenu);
    }

    public void LaunchShowPasswordMenu()
    {
        PrimaryMenuSystem.PushMenu(this.ShowPasswordMenu);
    }

    public void LaunchWebAlertsMenu()
    {
        PrimaryMenuSystem.PushMenu(this.AlertsWebMenu);
    }

    public Coroutine LaunchPvPHelpMenu()
    {
        return PrimaryMenuSystem.PushMenu(this.PvPHelpMenu);
    }

    public Coroutine LaunchGuildHelpMenu()
    {
        // Records the GuildHelp step as complete before pushing the help menu.
        GWGameState.Inst.UserData.SetTutorialComplete(TutorialMenu.TutorialStep.GuildHelp);
        return PrimaryMenuSystem.PushMenu(this.GuildHelpMenu);
    }

    public Coroutine LaunchDownloadHelpMenu()
    {
        // Help for downloads goes on the popup layer, not the primary one.
        return PopupMenuSystem.PushMenu(this.DownloadHelpMenu);
    }

    /// <summary>
    /// Launch a new Chat Menu
    /// </summary>
    /// <returns> Success of the launch</returns>
    public bool LaunchChatMenu()
    {
        // With chat disabled, the message depends on communication privileges and the method
        // returns false.
        if (!Chat.ChatEnabled)
        {
            // We aren't disabled to use it? Show friendly message to say it's not prod ready yet!
            if (Chat.UserHasCommunicationPrivileges)
            {
                MessageDialog.ShowMessage("[SORRY]", "[CHAT_NOT_ENABLED]", "[OK]");
            }
            else
            {
                MessageDialog.ShowMessage("[SORRY]", "[CHAT_NO_PERMISSIONS]", "[OK]");
            }

            return false;
        }

        // If chat was active, re-using the menu
        if (ChatMenu == null)
        {
            // If we've never connected to chat, let's ask the user for permission.
            bool shouldShowDialog = true;
            if (!Chat.Inst.Connected)
            {
                // The buttons are NO then YES, so result 1 is YES. It saves the consent flag and
                // pushes the chat menu. The method still returns true when the dialog is shown,
                // whatever the player later answers.
                MessageDialog.ShowMessage("[CONNECT_TO_CHAT]", "[CONNECT_TO_CHAT_CONFIRM]", "[NO]", "[YES]", (result =>
                {
                    if (result == 1)
                    {
                        GWLocalSave.ConnectToChat = true;

                        LaunchChatMenuConfirm();
                    }
                }));
                shouldShowDialog = false;
            }

            if (shouldShowDialog)
            {
                LaunchChatMenuConfirm();
            }
        }
        else if (!ChatMenu.IsChatActive)
        {
            // An existing but inactive chat menu is reactivated. One that is already active is
            // left as it is.
            ChatMenu.OnActivated();
        }

        return true;
    }

    private void LaunchChatMenuConfirm()
    {
        // The pushed instance is stored in ChatMenu, so later launches reuse it.
        ChatMenuSystem.PushMenu(ChatMenuPrefab, (GWMenu chatMenu) =>
        {
            ChatMenu = (ChatMenu)chatMenu;
            return;
        });
    }

    /// <summary>
    /// Launches the emoji menu.
    /// </summary>
    public void LaunchEmojiPopupMenu(UIWidget target, int width = -1, Action<string> callback = null, GWMenuSystem menuSystem = null,
        int startingOptionIndex = -1, int minimumHeight = -1, bool popupUp = true)
    {
        if (menuSystem == null)
        {
            menuSystem = PrimaryMenuSystem;
        }


        // The drop position is computed against the given or defaulted menu system, before the
        // layer is chosen.
        Vector3 worldPos = HelperFunctions.GetDropMenuPosition(target, menuSystem, popupUp);

        // The emoji menu goes on the chat layer only when the caller passed the chat system. Every
        // other case, including the primary default, uses the popup layer.
        GWMenuSystem thisMenuSystem = menuSystem == ChatMenuSystem ? ChatMenuSystem : PopupMenuSystem;

        thisMenuSystem.PushMenu(EmojiPopupMenu, null, false, false, new EmojiPopupMenu.InitData(null, worldPos, width, callback, startingOptionIndex, 0, minimumHeight, popupUp));
    }

    public void TryLaunchSettingsMenu(bool touchAllowed = false, SettingsMenu.TabType tabType = SettingsMenu.TabType.General)
    {
        // Blocked while the loading screen holds DisableSettingsMenu.
        if (!GWMenuSystem.DisableSettingsMenu)
        {
            bool showSettings = true;
            // Before the tutorial is done, or while the name is empty or "unknown", settings open
            // only outside battle and only when touch is allowed. For example, tutorial
            // incomplete, in battle and touch allowed gives no settings.
            if (!GWGameState.Inst.UserData.IsTutorialComplete() || string.IsNullOrEmpty(GWGameState.Inst.UserData.Name) || GWGameState.Inst.UserData.Name == "unknown")
            {
                showSettings = false;
                if (!GWGameState.Inst.InBattle && touchAllowed)
                    showSettings = true;
            }

            // Never pushes a second settings menu while one is anywhere in the primary stack.
            if (showSettings && PrimaryMenuSystem.FindMenuByType(typeof(SettingsMenu)) == null)
            {
                PrimaryMenuSystem.PushMenu(SettingsMenuPrefab, null, false, false, new SettingsMenu.SettingsInitData(tabType));
            }
        }
    }

    public Coroutine LaunchGuildPopupMenu() // this is also the pop for guild boss taunts
    {
        // Players outside a guild get the no-guild choice menu instead. The guild-gated launchers
        // below use this same check.
        if (!GWGameState.Inst.UserData.IsInGuild)
        {
            return LaunchGuildNoneMenu();
        }

        return PrimaryMenuSystem.PushMenu(GuildPopupMenuPrefab);
    }

    public Coroutine LaunchGuildMenu(GuildMenu.GuildTabs initialTab = GuildMenu.GuildTabs.Statues)
    {
        return PrimaryMenuSystem.PushMenu(GuildMenuPrefab, null, false, false, new GuildMenu.GuildInitData(initialTab));
    }

    /// <summary>
    /// Launches the GuildWars main menu
    /// </summary>
    public Coroutine LaunchGuildWarsMenu(bool runGetGuildDataLoader = true)
    {
        return !GWGameState.Inst.UserData.IsInGuild ? LaunchGuildNoneMenu() : StartCoroutine(LaunchGuildWarsMenuAsync(runGetGuildDataLoader));
    }
    /// <summary>
    /// Launches the Raid menu
    /// </summary>
    public Coroutine LaunchRaidMenu(bool runGetGuildDataLoader = false)
    {
        return !GWGameState.Inst.UserData.IsInGuild ? LaunchGuildNoneMenu() : StartCoroutine(LaunchRaidMenuAsync(runGetGuildDataLoader));
    }

    /// <summary>
    /// Launches the Invasion menu
    /// </summary>
    public Coroutine LaunchInvasionMenu(bool runGetGuildDataLoader = false)
    {
        return !GWGameState.Inst.UserData.IsInGuild ? LaunchGuildNoneMenu() : StartCoroutine(LaunchInvasionMenuAsync(runGetGuildDataLoader));
    }

    private IEnumerator LaunchGuildWarsMenuAsync(bool runGetGuildDataLoader)
    {
        // Loads guild data when forced or when no guild wars data exists yet. Guild membership is
        // checked again after the load before pushing, then the method waits for the stack to
        // settle.
        if (runGetGuildDataLoader || GWGameState.Inst.GuildWarsData == null)
        {
            GWGetGuildDataLoader guildDataLoader = GWGetGuildDataLoader.Inst;
            if (guildDataLoader != null)
            {
                yield return DoWithLoadingScreen(guildDataLoader.Load());
            }
        }

        if (GWGameState.Inst.UserData.IsInGuild)
        {
            yield return PrimaryMenuSystem.PushMenu(GuildWarsPrefab);
        }

        while (PrimaryMenuSystem.Transitioning)
        {
            yield return null;
        }
    }

    private IEnumerator LaunchRaidMenuAsync(bool runGetGuildDataLoader)
    {
        // Raid and invasion load guild data only when asked, since they default to not loading.
        if (runGetGuildDataLoader)
        {
            GWGetGuildDataLoader guildDataLoader = GWGetGuildDataLoader.Inst;
            if (guildDataLoader != null)
            {
                yield return DoWithLoadingScreen(guildDataLoader.Load());
            }
        }

        yield return PrimaryMenuSystem.PushMenu(RaidPrefab);

        while (PrimaryMenuSystem.Transitioning)
        {
            yield return null;
        }
    }

    private IEnumerator LaunchInvasionMenuAsync(bool runGetGuildDataLoader)
    {
        if (runGetGuildDataLoader)
        {
            GWGetGuildDataLoader guildDataLoader = GWGetGuildDataLoader.Inst;
            if (guildDataLoader != null)
            {
                yield return DoWithLoadingScreen(guildDataLoader.Load());
            }
        }

        yield return PrimaryMenuSystem.PushMenu(InvasionPrefab);

        while (PrimaryMenuSystem.Transitioning)
        {
            yield return null;
        }
    }

    public void LaunchTraitstoneRegionsMenu(int traitstoneId)
    {
        PrimaryMenuSystem.PushMenu(TraitstoneRegionMenuPrefab, null, false, false, new TraitstoneRegionMenu.InitData(traitstoneId));
    }

    public void LaunchArmourBonusMenu(int armourId)
    {
        PrimaryMenuSystem.PushMenu(ArmorBonusesMenuPrefab, null, false, false, new ArmorBonusesMenu.InitData(armourId));
    }

    public Coroutine LaunchDownloadingNotificationMenu(Port.URLLoader DownloadingLoader, bool manuallyUpdated = false, long downloadByteSize = 0)
    {
        return StartCoroutine(LaunchDownloadingNotificationMenuAsync(DownloadingLoader, manuallyUpdated, downloadByteSize));
    }

    private IEnumerator LaunchDownloadingNotificationMenuAsync(Port.URLLoader DownloadingLoader, bool manuallyUpdated, long downloadByteSize)
    {
        // Waits until the end of the frame before looking up existing notification menus.
        yield return HelperFunctions.waitForEndOfFrame; //Crappy work around but requires this wait in-order to avoid a race condition on launching the download notification menu
        DownloadingNotificationMenu notificationMenuToUpdate = null;
        DownloadingNotificationMenu[] notificationMenus = Inst.PopupMenuSystem.GetAllMenusOfType<DownloadingNotificationMenu>();

        // This loader form always passes true for the notification flag.
        DownloadingNotificationMenu.InitData initData = new DownloadingNotificationMenu.InitData(
            DownloadingLoader,
            manuallyUpdated,
            downloadByteSize,
            true
            );

        // Get rid of old menus and set the first menu as our Notification Menu to update
        for (int menuIndex = 0; menuIndex < notificationMenus.Length; menuIndex++)
        {
            // Trace over [closing, open, open]: index 0 is closing, so it goes to RemoveMenu.
            // Index 1 becomes the menu to update. Index 2 is removed. If no menu qualifies, a new
            // one is pushed with the setup data.
            if (notificationMenuToUpdate == null && notificationMenus[menuIndex] != null && !notificationMenus[menuIndex].Closing)
            {
                notificationMenuToUpdate = notificationMenus[menuIndex];
            }
            else if (notificationMenus[menuIndex] != null)
            {
                notificationMenus[menuIndex].RemoveMenu();
            }
        }

        if (notificationMenuToUpdate != null)
        {
            notificationMenuToUpdate.InitialiseMenuData(initData);
        }
        else
        {
            yield return PopupMenuSystem.PushMenu(DownloadingNotificationMenuPrefab, null, false, false, initData);
        }
    }

    public Coroutine LaunchDownloadingNotificationMenu(UnityEngine.Networking.UnityWebRequestAsyncOperation webRequest, bool manuallyUpdated = false, long downloadByteSize = 0, bool showNotification = false)
    {
        return StartCoroutine(LaunchDownloadingNotificationMenuAsync(webRequest, manuallyUpdated, downloadByteSize, showNotification));
    }

    private IEnumerator LaunchDownloadingNotificationMenuAsync(UnityEngine.Networking.UnityWebRequestAsyncOperation webRequest, bool manuallyUpdated, long downloadByteSize, bool showNotification)
    {
        yield return HelperFunctions.waitForEndOfFrame; //Crappy work around but requires this wait in-order to avoid a race condition on launching the download notification menu
        DownloadingNotificationMenu notificationMenuToUpdate = null;
        DownloadingNotificationMenu[] notificationMenus = Inst.PopupMenuSystem.GetAllMenusOfType<DownloadingNotificationMenu>();

        // The web-request form takes the notification flag from the caller and otherwise follows
        // the same reuse and removal steps.
        DownloadingNotificationMenu.InitData initData = new DownloadingNotificationMenu.InitData(
            webRequest,
            manuallyUpdated,
            downloadByteSize,
            showNotification
            );

        // Get rid of old menus and set the first menu as our Notification Menu to update
        for (int menuIndex = 0; menuIndex < notificationMenus.Length; menuIndex++)
        {
            if (notificationMenuToUpdate == null && notificationMenus[menuIndex] != null && !notificationMenus[menuIndex].Closing)
            {
                notificationMenuToUpdate = notificationMenus[menuIndex];
            }
            else if (notificationMenus[menuIndex] != null)
            {
                notificationMenus[menuIndex].RemoveMenu();
            }
        }

        if (notificationMenuToUpdate != null)
        {
            notificationMenuToUpdate.InitialiseMenuData(initData);
        }
        else
        {
            yield return PopupMenuSystem.PushMenu(DownloadingNotificationMenuPrefab, null, false, false, initData);
        }
    }

    public void UpdateDownloadingNotificationMenu()
    {
        // Updates only the one menu FindMenuByType returns.
        DownloadingNotificationMenu menu = PopupMenuSystem.FindMenuByType(typeof(DownloadingNotificationMenu)) as DownloadingNotificationMenu;
        if (null != menu)
        {
            menu.UpdateStandaloneParts();
        }
    }

    public void CloseDownloadNotificationMenus()
    {
        DownloadingNotificationMenu menu = Inst.PopupMenuSystem.FindMenuByType<DownloadingNotificationMenu>();
        // Removes menus one after another while the one found is neither closing nor blocked by
        // CanClose. The loop stops at the first that fails either check, even if others remain.
        while (menu != null && !menu.Closing && menu.CanClose)
        {
            menu.RemoveMenu();
            menu = Inst.PopupMenuSystem.FindMenuByType<DownloadingNotificationMenu>();
        }
    }

    public Coroutine LaunchSoulforgeMenu()
    {
        return PrimaryMenuSystem.PushMenu(SoulforgeMenuPrefab);
    }

    public Coroutine LaunchDungeonMenu()
    {
        return PrimaryMenuSystem.PushMenu(DungeonMenuPrefab);
    }

    public Coroutine LaunchTreasureHuntMinigame()
    {
        return StartCoroutine(LaunchTreasureHuntAsync());
    }

    private IEnumerator LaunchTreasureHuntAsync()
    {
        RichPresenceMgr.Inst.SetRichPresence("Treasure");
        // The battle kingdom is set to the treasure hunt kingdom, whose data must exist for the
        // analytics event below.
        GWGameState.Inst.BattleKingdomId = GWDataConstants.KINGDOM_ID_TREASURE_HUNT;

        GWUserData userData = GWGameState.Inst.UserData;
        KingdomData pKingdomData = userData.GetKingdomData(GWGameState.Inst.BattleKingdomId);

        string sMissionType = "TREASURE";
        string sMissionId = "Treasure";
        string sMissionName = "Treasure Hunt";
        string sOpponentId = null;
        string[] sTroopNames = new string[] { "none", "none", "none", "none" };
        string sOpponentClassName = "none";

        // The analytics event uses fixed values for the fields that have no treasure hunt
        // equivalent, and "none" for an empty guild name or when the player has no class.
        Port.GenericObject analyticsEvent = new Port.GenericObject
                (
            "missionType", sMissionType,
            "missionID", sMissionId,
            "missionName", sMissionName,
            "kingdomName", pKingdomData.ReferenceName,
            "opponentID", string.IsNullOrEmpty(sOpponentId) ? "none" : sOpponentId,
            "troop1Name", sTroopNames[0],
            "troop2Name", sTroopNames[1],
            "troop3Name", sTroopNames[2],
            "troop4Name", sTroopNames[3],
            "opponentTroop1Name", "none",
            "opponentTroop2Name", "none",
            "opponentTroop3Name", "none",
            "opponentTroop4Name", "none",
            "opponentWeapon", "none",
            "opponentClass", sOpponentClassName,
            "isTutorial", false,
            "difficulty", userData.Difficulty,
            "className", userData.HasClass() ? userData.RecentClass : "none",
            "guildName", string.IsNullOrEmpty(userData.GuildName) ? "none" : userData.GuildName,
            "guildWarEnergy", userData.GuildWarsTokens,
            "guildWarRank", -1,
            "opponentGuildWarRank", -1
                );

        Port.GoWUtilities.SendEvent("missionStarted", analyticsEvent);

        // Pushed by hand. It is popped on the failure path and again after the battle launch, so
        // both paths pair it.
        PushLoadingScreen();

        GWStartLootLoader lootLoader = GWLoaderMgr.Inst.GetLoader(typeof(GWStartLootLoader)) as GWStartLootLoader;
        yield return lootLoader.Load();
        if (lootLoader.GetFailed())
        {
            PopLoadingScreen();
            yield break;
        }
        // The battle mode switches to Treasure only after the loot load succeeds, and it must be
        // set before the battle launch.
        GWGameState.Inst.BattleMode = GWGameState.BattleModes.Treasure;
        yield return LaunchPuzzleBattle(lootLoader.LoadResult.result.BattleToken, lootLoader.LoadResult.result.GemWeightings);

        PopLoadingScreen();
    }

    public Coroutine LaunchVaultBattle()
    {
        return StartCoroutine(LaunchVaultBattleAsync());
    }

    public IEnumerator LaunchVaultBattleAsync()
    {
        // This overwrites the player's current kingdom with the vault kingdom before building the
        // vault battle.
        GWGameState.Inst.UserData.CurrentKingdomId = GWGameState.Inst.Features.VaultKingdomId;
        KingdomBattle kingdomBattle = HeroUtilities.GetVaultAsKingdomBattle();

        TeamOverride vaultTeamOverride = HeroUtilities.GetVaultTeam(ref kingdomBattle);

        GWGameState.Inst.SetCurrentBattle(kingdomBattle, GWGameState.BattleModes.Vault, vaultTeamOverride);

        yield return Inst.PrimaryMenuSystem.PushMenu(PuzzleIntroMenuPrefab, null, false, false, new PuzzleIntroMenu.InitData(PuzzleIntroMenu.Modes.Vault));
    }

    public Coroutine LaunchPuzzleBattle(string battleToken, GemWeightDataSet gemWeightingData, LoadingPopup loadingPopup = null)
    {
        return StartCoroutine(LaunchPuzzleBattleAsync(battleToken, gemWeightingData, loadingPopup));
    }

    private IEnumerator LaunchPuzzleBattleAsync(string battleToken, GemWeightDataSet gemWeightingData, LoadingPopup loadingPopup = null)
    {
        // The board is instantiated without pushing so it can be set up first. It is initialised
        // with the gem weightings and 8, the loading popup is hidden, and then it is activated and
        // pushed as an instance. Gem animation starts only after the push.
        PuzzleUI puzzleGame = PrimaryMenuSystem.InstantiateChildMenu(PuzzleUIPrefab) as PuzzleUI;
        if (puzzleGame == null)
        {
            Debug.LogError("No puzzle game as the top menu?!");
        }
        yield return puzzleGame.InitBoard(gemWeightingData, 8);

        if (loadingPopup != null)
        {
            yield return loadingPopup.HidePopup();
        }

        puzzleGame.gameObject.SetActive(true);
        yield return PrimaryMenuSystem.PushMenu(puzzleGame, null, false, true, new PuzzleUI.InitData(battleToken));
        puzzleGame.StartGemAnimation();
    }

    public Coroutine LaunchBountyMenu()
    {
        return PrimaryMenuSystem.PushMenu(BountyMenuPrefab);
    }

    public Coroutine LaunchPetRescueMenu()
    {
        return PrimaryMenuSystem.PushMenu(PetRescuePrefab);
    }

    public Coroutine LaunchClassEventMenu()
    {
        return PrimaryMenuSystem.PushMenu(ClassEventPrefab);
    }

    public Coroutine LaunchDelveEventMenu()
    {
        return PrimaryMenuSystem.PushMenu(DelveEventPrefab);
    }

    public Coroutine LaunchDelveHelpMenu()
    {
        GWGameState.Inst.UserData.SetTutorialComplete(TutorialMenu.TutorialStep.DelveHelpPopup);
        return PrimaryMenuSystem.PushMenu(this.DelveHelpMenu);
    }

    public Coroutine LaunchTowerOfDoomHelpMenu()
    {
        GWGameState.Inst.UserData.SetTutorialComplete(TutorialMenu.TutorialStep.TowerOfDoomHelpPopup);
        return PrimaryMenuSystem.PushMenu(this.TowerOfDoomHelpMenu);
    }

    public Coroutine LaunchTowerOfDoomMenu()
    {
        return !GWGameState.Inst.UserData.IsInGuild ? LaunchGuildNoneMenu() : PrimaryMenuSystem.PushMenu(TowerOfDoomPrefab);
    }

    public Coroutine LaunchHijackEventTargetMenu()
    {
        LiveEventsData event_data = GWGameState.Inst.GetLiveEventData(LiveEventsData.EventType.Hijack);
        if (event_data == null)
        {
            return null;
        }

        // The battle type is matched case-insensitively. A type containing "pvp" or "all" opens
        // the ranked PvP tab, and anything else returns null.
        string battle_type = event_data.BattleType.ToLowerInvariant();
        if (string.IsNullOrEmpty(battle_type))
        {
            return null;
        }

        if (battle_type.ContainsCaseInsenitive("pvp") || battle_type.ContainsCaseInsenitive("all"))
        {
            return LaunchPvPMenu(PvPv2Menu.PvPTabs.Ranked);
        }

        return null;
    }

    public Coroutine LaunchChallengesChoiceMenu(KingdomData kingdomData)
    {
        return LaunchChoiceMenu(BaseChoiceMenu.MenuType.Challenges, kingdomData);
    }

    public Coroutine LaunchKingdomPopupChoiceMenu(KingdomData kingdomData)
    {
        return LaunchChoiceMenu(BaseChoiceMenu.MenuType.KingdomPopup, kingdomData);
    }

    public Coroutine LaunchSurveyMenu()
    {
        var surveys = GWGameState.Inst.UserData.Surveys;
        if (surveys != null && surveys.Length > 0)
        {
            // OrderBy is ascending and stable, so the lowest Priority wins, and ties keep their
            // array order. The as cast gives null data if that entry is not a
            // SurveyMenu.SurveyData.
            var sortedSurveys = surveys.OrderBy(x => x.Priority).ToList();

            return PrimaryMenuSystem.PushMenu(SurveyPrefab, null, false, false, sortedSurveys[0] as SurveyMenu.SurveyData);
        }

        return null;
    }

    public Coroutine LaunchChoiceMenu(BaseChoiceMenu.MenuType menuType, KingdomData kingdomData = null)
    {
        // Starts with the base prefab and data. Each case may replace the prefab, the data or
        // both. Types without a case push the base menu with only its MenuType set.
        BaseChoiceMenu.ChoiceMenuData data = new BaseChoiceMenu.ChoiceMenuData(menuType);
        BaseChoiceMenu choiceMenuPrefab = ChoiceMenuPrefab;

        switch (menuType)
        {
            case BaseChoiceMenu.MenuType.KingdomPopup:
                if (kingdomData == null)
                {
                    return null;
                }
                // Opening a kingdom popup also makes that kingdom the player's current one. The
                // subtitle tag is built from the id; for example, id 3 gives "[3_BYLINE]".
                GWGameState.Inst.UserData.CurrentKingdomId = kingdomData.Id;
                data.HeadingTag = kingdomData.Name;
                data.SubtitleTag = string.Format("[{0}_BYLINE]", kingdomData.Id);
                data.ButtonInfo = ChoiceMenuLayoutData.GetKingdomPopupButtons(kingdomData);
                break;

            case BaseChoiceMenu.MenuType.Minigames:
                choiceMenuPrefab = MinigameChoiceMenuPrefab;
                data.HeadingTag = "[CHOOSE_A_GAME]";
                data.ButtonInfo = ChoiceMenuLayoutData.GetMinigameButtons();
                break;

            case BaseChoiceMenu.MenuType.GuildNone:
                data.HeadingTag = LocalizationMgr.GetText("[NOT_IN_A_GUILD]");
                data.ButtonInfo = ChoiceMenuLayoutData.GetGuildNoneButtons();
                // Both guild variants widen the button spacing to 100.
                data.Spacing = 100;
                break;

            case BaseChoiceMenu.MenuType.Guild:
                data.HeadingTag = GWGameState.Inst.UserData.GuildName;
                data.ButtonInfo = ChoiceMenuLayoutData.GetGuildButtons();
                data.Spacing = 100;
                break;

            case BaseChoiceMenu.MenuType.Challenges:
                choiceMenuPrefab = ChallengesChoiceMenuPrefab;
                // Challenges replace the data with the challenge-specific type, and they read
                // kingdomData without a null check, so a kingdom must be passed.
                data = new ChallengesChoiceMenu.ChallengeChoiceMenuData(menuType);
                data.HeadingTag = "[CHALLENGES]";
                data.SubtitleTag = LocalizationMgr.GetText("[" + kingdomData.Id + "_NAME]") + " : " + LocalizationMgr.GetText("[" + kingdomData.Id + "_BYLINE]");
                break;

            case BaseChoiceMenu.MenuType.UseClanOrb:
                data.HeadingTag = HelperExtensions.GetLocalizedName(OrbType.Clans);
                data.ButtonInfo = ChoiceMenuLayoutData.GetUseClanOrbButtons();
                break;
        }

        // If we're going to the minigame choice menu we want to preload the textures for the relevant kingdoms
        if (menuType == BaseChoiceMenu.MenuType.Minigames)
        {
            // Minigames go through the preload coroutine instead of a direct push.
            return StartCoroutine(LoadMinigameMenuAndPreloadBackgroundsAsync(choiceMenuPrefab, data));
        }

        return PrimaryMenuSystem.PushMenu(choiceMenuPrefab, null, false, false, data);
    }

    private IEnumerator LoadMinigameMenuAndPreloadBackgroundsAsync(BaseChoiceMenu choiceMenuPrefab, BaseChoiceMenu.ChoiceMenuData choiceMenuData)
    {
        // The reason we check the prefabs is to avoid calling this method from its own coroutine
        if (LoadingMenuSystem.MenuStack.Count > 0 || PrimaryMenuSystem.GetTopMenu() is MinigameChoiceMenu)
        {
            yield break;
        }

        // The set removes duplicate texture names before they are copied to an array for the
        // preload. The loading screen is up for the whole preload, and the menu is pushed only
        // after it is taken down.
        HashSet<string> filenames = new HashSet<string>();

        MinigameChoiceMenu.DeterminePreloadedTextures(filenames, choiceMenuData);

        // Start loading screen
        Inst.PushLoadingScreen();

        // Load all backgrounds
        string[] filenameArr = new string[filenames.Count];
        filenames.CopyTo(filenameArr);
        yield return GWTextureManager.Inst.PreloadTextures(filenameArr, true);

        // Stop loading screen
        Inst.PopLoadingScreen();

        // Load minigame menu
        yield return PrimaryMenuSystem.PushMenu(choiceMenuPrefab, null, false, false, choiceMenuData);
    }

    public void LaunchBonusMenu()
    {
        PrimaryMenuSystem.PushMenu(BonusMenuPrefab);
    }

    public Coroutine LaunchFactionTreasureHoardMenu(int kingdomId = -1)
    {
        // Only kingdoms with MapIndex 1 become the current kingdom. A negative id or an unknown
        // kingdom leaves it unchanged, and the menu is pushed in every case.
        if (kingdomId >= 0)
        {
            KingdomData kingdomData = KingdomDataMgr.Inst.GetKingdomData(kingdomId);
            if (kingdomData != null)
            {
                if (kingdomData.MapIndex == 1)
                {
                    GWGameState.Inst.UserData.CurrentKingdomId = kingdomId;
                }
            }
        }

        return PrimaryMenuSystem.PushMenu(FactionTreasureHoardMenuPrefab);
    }

    public Coroutine TryLaunchChaosOrbContentsMenu(UnlockData[] unlockData, SimpleReward[] simpleRewards)
    {
        // if we don't have an unlockdata array we can't make an unlock list
        if (unlockData == null && simpleRewards == null)
        {
            return null;
        }

        bool LaunchOrbSummary = false;

        // Non-empty simpleRewards decide alone, and unlockData is only checked when the rewards
        // are null or empty. For example, a reward of type "chaosOrbMajor" launches the menu even
        // when unlockData holds no matching orb.
        if (simpleRewards != null && simpleRewards.Length > 0)
        {
            for (int i = 0; i < simpleRewards.Length; i++)
            {
                if (simpleRewards[i].Type == "chaosOrb" || simpleRewards[i].Type == "chaosOrbMajor")
                {
                    LaunchOrbSummary = true;
                    break;
                }
            }
        }
        else if (unlockData != null)
        {
            for (int i = 0; i < unlockData.Length; i++)
            {
                if (unlockData[i].OrbId == (int)OrbType.Unholy || unlockData[i].OrbId == (int)OrbType.Wild)
                {
                    LaunchOrbSummary = true;
                    break;
                }
            }
        }

        // The reveal menu opens only when an unholy or wild orb appears among the rewards (or, with
        // none, among the unlocks), which the menu then reveals. Otherwise nothing is shown.
        if (!LaunchOrbSummary)
        {
            return null;
        }

        //Open up Search result window
        return PrimaryMenuSystem.PushMenu(RevealChaosOrbContentsMenuPrefab, null, false, false, new RevealChaosOrbContentsMenu.InitData(unlockData, simpleRewards));
    }

    public Coroutine TryLaunchDelveChestContentsMenu(int chestLevel)
    {
        // ToArray on the cached list returns an array even when the list is empty, so this form
        // always reaches the push.
        return TryLaunchDelveChestContentsMenu(GWGameState.Inst.CachedUnlockList.ToArray(), chestLevel);
    }

    public Coroutine TryLaunchDelveChestContentsMenu(UnlockData[] unlockData, int chestLevel)
    {
        if (unlockData == null)
        {
            return null;
        }

        return PrimaryMenuSystem.PushMenu(RevealDelveChestContentsMenuPrefab, null, false, false, new RevealDelveChestContentsMenu.InitData(unlockData, chestLevel));
    }

    public Coroutine TryLaunchDelveChestContentsMenu(SimpleReward[] simpleRewards, int chestLevel)
    {
        if (simpleRewards == null)
        {
            return null;
        }

        return PrimaryMenuSystem.PushMenu(RevealDelveChestContentsMenuPrefab, null, false, false, new RevealDelveChestContentsMenu.InitData(simpleRewards, chestLevel));
    }

    /// <summary>
    /// Launches a hero menu. If hero menu isn't unlocked, it shows a message about that.
    /// </summary>
    /// <param name="openTab">Which tab of the menu to open</param>
    public Coroutine TryLaunchHeroMenu(HeroMenu.HeroTabs openTab)
    {
        // Below the unlock level, the locked dialog's Coroutine is returned with the required
        // level formatted in.
        if (GWGameState.Inst.UserData.Level >= GWGameState.Inst.Features.HeroMenuUnlockLevel)
        {
            return PrimaryMenuSystem.PushMenu(HeroMenuPrefab, null, false, false, new HeroMenu.InitData(openTab));
        }

        return MessageDialog.ShowMessage("[LOCKED]", LocalizationMgr.GetText("[HERO_MENU_IS_LOCKED]", GWGameState.Inst.Features.HeroMenuUnlockLevel), "[OK]");
    }

    public Coroutine LaunchWeaponUpgradeMenu(Weapon weaponData, TutorialMenu.TutorialStep tutorialToRun = TutorialMenu.TutorialStep.Unset)
    {
        // A null weapon becomes id -1.
        int weaponId = weaponData != null ? weaponData.Id : -1;
        return LaunchWeaponUpgradeMenu(weaponId, tutorialToRun);
    }

    public Coroutine LaunchWeaponUpgradeMenu(int weaponId, TutorialMenu.TutorialStep tutorialToRun = TutorialMenu.TutorialStep.Unset)
    {
        return PrimaryMenuSystem.PushMenu(WeaponUpgradeMenuPrefab, null, false, false, new WeaponUpgradeMenu.InitData(weaponId, tutorialToRun));
    }

    /// <summary>
    /// Launches Delve menu for delveId. If delveId is -1, it pulls up the current delve. (Checks if current delve is started/finished)
    /// </summary>
    public Coroutine LaunchDelveMenu(int delveId = -1)
    {
        return StartCoroutine(LaunchDelveMenuAsync(delveId));
    }

    private IEnumerator LaunchDelveMenuAsync(int delveId)
    {
        // -1 takes the player's current kingdom id as the delve id. Either way, the id is stored
        // as the current delve before branching.
        if (delveId == -1)
        {
            delveId = GWGameState.Inst.UserData.CurrentKingdomId;
        }
        GWGameState.Inst.CurrentDelveDataId = delveId;

        if (GWGameState.Inst.IsDelveActive(delveId))
        {
            // if the delve is started then we just head over to DelveMenu to continue
            DelveDataProgress delveProgress = GWGameState.Inst.GetDelveDataProgress(delveId);
            // Progress that is missing for an active delve is loaded behind the loading screen. A
            // failed load ends the launch with nothing pushed.
            if (delveProgress == null)
            {
                GWGetDelveDataProgressLoader delveProgressLoader = GWGetDelveDataProgressLoader.Inst;
                delveProgressLoader.DelveId = delveId;

                yield return DoWithLoadingScreen(delveProgressLoader.Load());
                if (delveProgressLoader.GetFailed())
                {
                    yield break;
                }
                delveProgress = GWGameState.Inst.GetDelveDataProgress(delveId);
            }

            // this can happen when debugging. Drop down to DelveChoiceMenu so other dialog comes up
            if (delveProgress == null || delveProgress.Status == DelveDataProgress.DelveStatus.NotStarted)
            {
                yield return PrimaryMenuSystem.PushMenu(DelveChoiceMenuPrefab, null, false, false, new DelveChoiceMenu.InitData(delveId));
            }
            else
            {
                // Reads the progress through the dictionary indexer, so an entry for delveId must
                // exist by this point.
                yield return PrimaryMenuSystem.PushMenu(DelveMenuPrefab, null, false, false, new DelveMenu.InitData(GWGameState.Inst.DelveDataProgressDictionary[delveId]));
            }
        }
        else
        {
            yield return PrimaryMenuSystem.PushMenu(DelveChoiceMenuPrefab, null, false, false, new DelveChoiceMenu.InitData(delveId));
        }
    }

    /// <summary>
    /// Launches the room info menu for the delve.
    /// </summary>
    public Coroutine LaunchRoomInfoMenu(RoomInfoMenu.RoomInfoData roomInfoData)
    {
        return PrimaryMenuSystem.PushMenu(RoomInfoMenuPrefab, null, false, false, roomInfoData);
    }

    public void LaunchCalloutActionMenu(string title, string subTitle, string message, string subMessage, string button0Text = "[OK]", string button1Text = null, CalloutActionMenu.InitData.Delegate resultsDelegate = null, CalloutActionMenu.LayoutData layoutData = null)
    {
        // Pushes the scene instance with all texts, both button labels, the result delegate and
        // the layout in its setup data.
        PrimaryMenuSystem.PushMenu(CalloutActionMenu, null, false, false, new CalloutActionMenu.InitData(title, subTitle, message, subMessage, button0Text, button1Text, resultsDelegate, layoutData));
    }

    /// <summary>
    /// Start Salty Bet MiniGame
    /// </summary>
    public Coroutine ReturnToMapAndStartSaltyBet()
    {
        return StartCoroutine(ReturnToMapAndStartSaltyBetAsync());
    }

    private IEnumerator ReturnToMapAndStartSaltyBetAsync()
    {
        yield return LaunchSaltyBetBattle();

        // The world map trim runs after the Salty Bet launch completes.
        PopBackgroundMenusToMenu(typeof(WorldMap));
    }

    public Coroutine LaunchSaltyBetBattle()
    {
        return StartCoroutine(LaunchSaltyBetBattleAsync());
    }

    public IEnumerator LaunchSaltyBetBattleAsync()
    {
        SaltyBetMgr saltyBetMgr = GWGameState.Inst.SaltyBetMgr;

		// The flag is recorded before any loading, so it stays set even if the start fails below.
		GWGameState.Inst.HasEverStartedSaltyBet = true;

		yield return DoWithConnectingMenu(saltyBetMgr.GetTeamsAndResult(), "Loading Next Fight!");

        // A manager that is not ready after loading shows an error and stops before any battle
        // state is written.
        if (!SaltyBetMgr.IsReady)
        {
            yield return MessageDialog.ShowError("[ERROR]", "Unable to start SaltyBet");
            yield break;
        }

        // Fix System time mis read bug.
        System.TimeSpan timeRemaining = new System.TimeSpan(0, 0, (int)SaltyBetMgr.GameLength);

		// The cast to int drops fractions, so a GameLength of 90.7 becomes a 90-second span. The
		// intro is launched with true for waitForMenuToClose, and this coroutine waits on it.
		yield return LaunchSaltyBetIntroOutroMenu(true, SaltyBetMgr.Results.NotStarted, timeRemaining);

        // FindMenuByType returns a Unity object, so its implicit bool is true only when one is
        // found and still alive. The puzzle is popped to and then popped itself, and a frame end
        // is awaited.
        if (PrimaryMenuSystem.FindMenuByType(typeof(PuzzleUI)))
        {
            PrimaryMenuSystem.PopToMenu(typeof(PuzzleUI));
            PrimaryMenuSystem.PopActiveMenu(true);
            yield return HelperFunctions.waitForEndOfFrame;
        }

        GWUserData userData = GWGameState.Inst.UserData;

        // Player index 0 becomes the attacking team and sets the battle kingdom and banner. Index
        // 1 becomes the enemy battle with its own team override.
        SaltyBetMgr.SaltyBetData playerData = saltyBetMgr.GetDataForPlayerIndex(0);
        GWGameState.Inst.BattleKingdomId = playerData.BannerId;

        KingdomBattle playerKingdomData = HeroUtilities.GetSaltyBetAsKingdomBattle(playerData);
        Team SaltyBetTeam = new Team(playerKingdomData.TroopIds);
        SaltyBetTeam.Banner = playerData.BannerId;

        TeamOverride saltyBetPlayerTeamOverride = HeroUtilities.GetSaltyBetTeam(ref playerKingdomData);
        SaltyBetTeam.TeamOverrideData = saltyBetPlayerTeamOverride;
        GWGameState.Inst.SetAttackingTeam(SaltyBetTeam);

        SaltyBetMgr.SaltyBetData opponentData = saltyBetMgr.GetDataForPlayerIndex(1);

        KingdomBattle kingdomBattle = HeroUtilities.GetSaltyBetAsKingdomBattle(opponentData);

        TeamOverride saltyBetTeamOverride = HeroUtilities.GetSaltyBetTeam(ref kingdomBattle);
        GWGameState.Inst.SetCurrentBattle(kingdomBattle, GWGameState.BattleModes.SaltyBet, saltyBetTeamOverride);

        GWGameState.Inst.BattleMode = GWGameState.BattleModes.SaltyBet;
        // Unlike LaunchPuzzleBattleAsync, the PuzzleUI prefab is pushed directly with the
        // "SALTYBET" token and true, with no board setup beforehand.
        yield return Inst.PrimaryMenuSystem.PushMenu(PuzzleUIPrefab, null, false, false, new PuzzleUI.InitData("SALTYBET", true));
    }
    /// <summary>
    /// Launch SaltyBet Intro Outro Menu
    /// </summary>
    /// <returns>the couroutine object in case you need to wait for this</returns>
    public Coroutine LaunchSaltyBetIntroOutroMenu(bool waitForMenuToClose = false, SaltyBetMgr.Results results = SaltyBetMgr.Results.NotStarted, System.TimeSpan timeSpan = default(System.TimeSpan))
    {
        return StartCoroutine(LaunchSaltyBetIntroOutroMenuAsync(waitForMenuToClose, results, timeSpan));
    }

    private IEnumerator LaunchSaltyBetIntroOutroMenuAsync(bool waitForMenuToClose, SaltyBetMgr.Results results, System.TimeSpan timeSpan)
    {
        SaltyBetIntroOutroMenu.ResultsData resultsData = new SaltyBetIntroOutroMenu.ResultsData(results, timeSpan);
        yield return PrimaryMenuSystem.PushMenu(SaltyBetIntroOutroMenuPrefab, null, false, false, resultsData);

        // Waits a frame end and then for any primary transition before it looks up the intro menu.
        if (waitForMenuToClose)
        {
            yield return HelperFunctions.waitForEndOfFrame;

            while (PrimaryMenuSystem.Transitioning)
            {
                yield return null;
            }

            SaltyBetIntroOutroMenu saltyBetMenu = PrimaryMenuSystem.FindMenuByType(typeof(SaltyBetIntroOutroMenu)) as SaltyBetIntroOutroMenu;
            while (saltyBetMenu != null)
            {
                yield return null;
            }

            while (PrimaryMenuSystem.Transitioning)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Launches the WebView menu, connecting to the passed in URL. An error message will be added to the passed in menu system.
    /// </summary>
    public Coroutine LaunchWebViewMenu(string url, GWMenuSystem popupMessageMenuSystem = null)
    {
        return StartCoroutine(LaunchWebViewMenuAsync(url, popupMessageMenuSystem));
    }

    private IEnumerator LaunchWebViewMenuAsync(string url, GWMenuSystem popupMessageMenuSystem)
    {
        bool isWebViewShowing = false;
        bool isLoaded = false;
        bool hasErrored = false;

        // The loading screen is pushed only when web views are supported.
        if (WebViewMgr.Inst.IsSupported)
        {
            PushLoadingScreen();
        }

        // Loading can finish before or after ShowWebViewAsync returns. isWebViewShowing decides
        // which side reveals the view. This callback acts only when showing is already done,
        // otherwise the code after the yield does it. Either way the menu push, visibility and
        // loading pop happen once.
        System.Action loadedCallback = () =>
        {
            if (!hasErrored)
            {
                isLoaded = true;
                if (isWebViewShowing)
                {
                    WebViewMenu webViewMenu = WebViewMenuSystem.FindMenuByType(typeof(WebViewMenu)) as WebViewMenu;
                    if (webViewMenu == null && WebViewMgr.Inst.IsSupported)
                    {
                        WebViewMenuSystem.PushMenu(WebViewMenu);
                    }
                    WebViewMgr.Inst.SetVisibility(true);
                    PopLoadingScreen();
                }
            }
        };

        // An error marks the view as failed, so a later loaded callback is ignored. It closes the
        // menu and the view, pops the loading screen and shows the timeout message on the web view
        // layer.
        System.Action<string> errorCallback = (string msg) =>
        {
            Debug.Log("WebView: error: " + msg);
            hasErrored = true;

            WebViewMenu webViewMenu = WebViewMenuSystem.FindMenuByType(typeof(WebViewMenu)) as WebViewMenu;

            if (webViewMenu != null)
            {
                webViewMenu.CloseMenu();
            }

            WebViewMgr.Inst.CloseWebView();
            PopLoadingScreen();

            MessageDialog.ShowMessage("[ERROR]", "[CONNECTION_TIMEOUT]", "[OK]", null, null, null, null, WebViewMenuSystem);
        };

        // Open the WebView
        yield return WebViewMgr.Inst.ShowWebViewAsync(url, loadedCallback, errorCallback, false, popupMessageMenuSystem);

        // Done showing BUT it might not have loaded yet
        isWebViewShowing = true;
        // The view finished loading during ShowWebViewAsync, so it is revealed here. Otherwise it
        // stays hidden until the loaded callback reveals it.
        if (isLoaded)
        {
            WebViewMenu webViewMenu = WebViewMenuSystem.FindMenuByType(typeof(WebViewMenu)) as WebViewMenu;
            if (webViewMenu == null && WebViewMgr.Inst.IsSupported)
            {
                yield return WebViewMenuSystem.PushMenu(WebViewMenu);
            }
            WebViewMgr.Inst.SetVisibility(true);
            PopLoadingScreen();
        }
        else
        {
            // Hide the WebView
            WebViewMgr.Inst.SetVisibility(false);
        }
    }

    public void LaunchCopyAccount()
    {
        // Pushed only if no copy-account menu is anywhere in the primary stack.
        if (PrimaryMenuSystem.FindMenuByType(typeof(CopyAccountMenu)) == null)
        {
            PrimaryMenuSystem.PushMenu(this.CopyAccountMenu);
        }
    }

    public void LaunchDebugAlertsMenu()
    {
        // The debug alerts menu goes on the popup layer, and only once at a time.
        if (PopupMenuSystem.FindMenuByType(typeof(DebugAlertsMenu)) == null)
        {
            PopupMenuSystem.PushMenu(this.DebugAlertsMenu);
        }
    }
}
