/*
 * Runs the main world-map screen. It is a menu that hosts the kingdom map, the button bars, the
 * daily-task panel, the flash-offer buttons, the chat popups and the tutorials and login popups
 * shown on arrival. HandleManualLoaders fetches server status, checks maintenance, runs the
 * loaders and initialises the maps. OnPush then wires the managers and the avatar, and each
 * OnEnter refreshes login data, labels and offers and schedules tutorials and daily popups for the
 * end of the frame. MapMode is the shared state that decides whether input goes to the button bars
 * (UI) or to the kingdom map (Map).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Port;
using Dalnorex.Utility;
using UnityEngine;

/// <summary>
/// A GWMenu, so the menu system calls its OnPush, OnEnter and OnExit hooks and routes controller
/// events to it. The public fields below are serialized references to scene objects and prefabs.
/// </summary>
public class WorldMap : GWMenu
{
    /// <summary>
    /// Chooses which layer receives input. UI sends controller events to the button bars. Map sends
    /// them to KingdomManager and lets Update move and zoom the map.
    /// </summary>
    public enum MapBehavior
    {
        UI,
        Map,
    }

    /// <summary>
    /// Position of the daily-task side panel. The TaskMenuState setter turns each value into a
    /// tween, a snap or a menu push.
    /// </summary>
    public enum TaskUIState
    {
        Disabled,
        Collapsed,
        Small,
        Full,
    }

    /// <summary>
    /// Pairs a pop-out submenu with the button that opened it, so that closing the submenu can hand
    /// selection back to that button.
    /// </summary>
    [Serializable]
    public class SubMenuData
    {
        public GWMenu Menu;
        public GWButton Button;
    }

    /// <summary>
    /// Widgets that the tutorial methods use as anchors for their callouts. The three buttons are
    /// passed by ref to the interaction tutorials.
    /// </summary>
    [Serializable]
    public class TutorialReferences
    {
        public UISprite ShopButtonBackground;
        public UISprite ChestButtonBackground;
        public UISprite PvPButtonBackground;
        public UISprite GuildButtonBackground;
        public UISprite TroopsButtonBackground;
        public UISprite HeroClassButtonBackground;
        public UISprite AllMinigamesButton;
        public UISprite EventButtonBackground;
        public UISprite DailyTasksButtonBackground;
        public UISprite MapChangeButtonBackground;
        public UISprite MailButtonBackground;
        public GameObject UIModeCallout;
        public GWButton ChestButton;
        public GWButton TroopsButton;
        public GWButton MailButton;
    }

    /// <summary>
    /// Labels and holders filled in by SetHeroInformation.
    /// </summary>
    [Serializable]
    public class HeroDataReferences
    {
        public UILabel HeroNameLabel;
        public UILabel HeroGuildLabel;
        public GameObject ClassHolder;
        public UILabel ClassLabel;
        public UITexture ClassIcon;
        public GameObject ChampionXPHolder;
        public UILabel ChampionLevelLabel;
    }

    /// <summary>
    /// Widgets faded in on every OnEnter and faded out on OnExit, each over HideWidgetTime seconds.
    /// </summary>
    public UIWidget[] HideUIWidgets;
    public UIWidget UIButtons;
    public UILabel NavigationButton;
    public UITexture MapLayer;
    public UISprite MapFill;
    /// <summary>
    /// The current input layer. Update, OnControllerEvent and the On...Selected handlers read it.
    /// ChangeMode, RefreshUIMode and OnControlSchemeChanged write it.
    /// </summary>
    public MapBehavior MapMode;
    public UIWidget TopButtons;
    public UIWidget TopRightButtons;
    public UIWidget RightButtonsHolder;
    public UIWidget BottomButtons;
    public UIWidget BottomCalloutHolder;
    /// <summary>
    /// Bottom-bar buttons. FixupGuildButton caches their original local positions and reorders
    /// them.
    /// </summary>
    public GWButton[] ActionButtons;
    public GWMenu KingdomMenu;
    public GWMenu FactionMenu;
    public CloudManager CloudManager;
    public MapKingdomManager KingdomManager;
    public MapManager MapManager;
    public GameObject AvatarPrefab;
    public Transform AvatarHolder;
    public Avatar Avatar;
    public UITexture AvatarBackdrop;
    public TaskSmallMenu TaskMenu;
    public ConquestMenu ConquestMenuPrefab;
    public EventsMenu EventsMenuPrefab;
    public DailyBonusMenu DailyBonusMenuPrefab;
    public LoginCalendarDailyRewardMenu LoginCalendarDailyRewardMenuPrefab;
    public LoginCalendarMenu LoginCalendarMenuPrefab;
    public QuestMenu QuestMenuPrefab;
    public TributeMenu TributeMenuPrefab;
    public TasksMenu TasksMenuPrefab;
    public KingdomPowerRankupMenu KingdomPowerRankUpMenu;
    public GameObject VIPHolder;
    public UILabel VIPLabel;
    public GWSizer SubsidiaryMenuSizer;
    public GameObject TutorialOverlay;
    public GWButton CalendarsButton;
    public GWButton GooglePlayButton;
    public UISprite TributeNotification;
    public GWMenu MinigameMenu;
    /// <summary>
    /// When set, ShowWorldTutorials returns early under its troop and chest conditions and then
    /// clears the flag, so it applies to one arrival only.
    /// </summary>
    public bool DisableNextEnterTutorials;
    /// <summary>
    /// GetActiveSubMenu checks these in array order. The first entry whose menu object is active
    /// counts as the open submenu.
    /// </summary>
    public SubMenuData[] SubMenus;
    public GWMenu MinigameSubMenu;
    public GWButtonChat ChatButton;
    public GameObject ActivityIcon;
    public GameObject GuildActivityIcon;
    public GameObject ShopActivityIcon;
    public GameObject MailActivityIcon;
    public GameObject EventActivityIcon;
    public GameObject PvPLockIcon;
    /// <summary>
    /// Duration of each half of the icon pulse that OnEnable starts.
    /// </summary>
    public float IconPulseTime;
    public UILabel IncomePerHourLabel;
    public GameObject ChatMessageLocation;
    public ChatMessagePopup ChatMessagePopup;
    public UIWidget FlashOfferButtonHolder;
    public FlashOfferButton FlashOfferButtonPrefab;
    /// <summary>
    /// Pool of instantiated flash-offer buttons. SetFlashOfferButtons grows it on demand and only
    /// deactivates the surplus buttons; it never removes them.
    /// </summary>
    private List<FlashOfferButton> FlashOfferButtons;
    public GWMenuChild ServerStatusHolder;
    public ServerStatusDisplay ServerStatusDisplayPrefab;
    protected ServerStatusDisplay serverStatusDisplay;
    public HeroDataReferences HeroDataReferenceHolder;
    public GWButtonSlideInOut DailyTaskButton;
    public UIWidget GradientWidget;
    public UISprite KingdomUIBlocker;
    public UISprite ShopUnavailableIcon;
    public float HideWidgetTime = 0.15f;
    public TutorialReferences TutorialRefs = new TutorialReferences();
    /// <summary>
    /// Chat messages waiting for the popup. Update shows them one at a time, and
    /// ClearChatMessagesQueue empties the queue when the room is left.
    /// </summary>
    private Queue<NewChat.Message> ChatMessageQueue = new Queue<NewChat.Message>();
    /// <summary>
    /// Set when the daily-bonus popups start, which makes ShowWorldTutorials return early so that
    /// no tutorial stacks on top of them. OnEnter clears it.
    /// </summary>
    private bool ShowingPopup;
    /// <summary>
    /// True while OnKingdomSelectedCoroutine runs. While it is set, OnControllerEvent swallows all
    /// input and any second kingdom selection is ignored.
    /// </summary>
    private bool LockKingdomInput;
    /// <summary>
    /// False until the first new-day popup sequence. The first ReloadLoginData in that sequence is
    /// not forced; later ones are.
    /// </summary>
    private bool initialOffersSeen;
    /// <summary>
    /// Stops Update from moving the map while a kingdom is being travelled to or while a tutorial
    /// pins the map.
    /// </summary>
    private bool lockMapMovement;
    private float chatMenuShownY;
    /// <summary>
    /// Local y that the chat popup anchor moves to when the bars slide off screen. chatMenuShownY
    /// is the on-screen y.
    /// </summary>
    private float chatMenuHiddenY = 143f;
    /// <summary>
    /// Gate for the automatic offer popups. OnPush and OnDisable set it back to true.
    /// ShowDailyBonusAndOffers clears it once a tutorial, the events menu or an offer has been
    /// shown.
    /// </summary>
    private bool shouldAttemptShowOfferMenu = true;
    /// <summary>
    /// Local x of the task panel when it is hidden. An x of 0 is its shown position.
    /// </summary>
    private float TaskMenuOffset = -550f;
    /// <summary>
    /// Server time before which CheckMaintenance does nothing. It is set after each check that
    /// completes without maintenance.
    /// </summary>
    private long nextCheckMaintenanceTime;
    /// <summary>
    /// When true, the next OnExit leaves HideUIWidgets visible. OnExit clears the flag again, so it
    /// covers a single exit.
    /// </summary>
    private bool StopHideUI;
    /// <summary>
    /// Raised by ChangeMapAsync for the whole map switch and folded into InputBlocked.
    /// </summary>
    private bool blockUI;
    public UILabel CurrentMapNameLabel;
    /// <summary>
    /// The visibility last computed by UpdateTributeNotification. It is also the loop condition of
    /// PulseTributeNotification.
    /// </summary>
    private bool TributeNotificationVisible;
    private Coroutine PulseTributeNotificationCoroutine;
    private Coroutine CheckTributeNotificationCoroutine;
    /// <summary>
    /// Parameters that OnTroopsSelected hands to the troops menu. Tutorials set them first, and
    /// OnTroopsSelected resets them to these defaults after use.
    /// </summary>
    private TroopCollectionMenu.UIModes TroopCollectionStartingUIMode = TroopCollectionMenu.UIModes.Troops;
    private TutorialMenu.TutorialStep RunTutorialStep = TutorialMenu.TutorialStep.Unset;
    /// <summary>
    /// A value of -1 means no troop or weapon is preselected.
    /// </summary>
    private int TutorialTroopId = -1;
    /// <summary>
    /// Opacity that MapFill returns to outside touch mode. OnPush overwrites it with the live
    /// alpha.
    /// </summary>
    private float mapFillAlpha = 0.5f;
    /// <summary>
    /// On top of the base rule, input is blocked while MapManager is recentring and while a map
    /// switch holds blockUI.
    /// </summary>
    public override bool InputBlocked
    {
        get
        {
                return base.InputBlocked || (MapManager != null && MapManager.Recentering) || blockUI;
        }
    }
    /// <summary>
    /// Backing field for TaskMenuState. The panel starts in the Collapsed state until OnPush sets
    /// Disabled.
    /// </summary>
    private TaskUIState _TaskMenuState = TaskUIState.Collapsed;
    public TaskUIState TaskMenuState
    {
        get
        {
            return _TaskMenuState;
        }
        set
        {
            // The field is stored before acting, so code that reads TaskMenuState during the tween
            // or the menu push sees the new state. Setting the same value again replays the
            // action.
            _TaskMenuState = value;
            switch (value)
            {
                case TaskUIState.Disabled:
                    // Disabled snaps the panel to the off-screen x with no tween and keeps its y.
                    TaskMenu.transform.localPosition = new Vector3(this.TaskMenuOffset, TaskMenu.transform.localPosition.y);
                    break;
                case TaskUIState.Collapsed:
                    ShowTaskMenu(false);
                    break;
                case TaskUIState.Small:
                    ShowTaskMenu(true); 
                    break;
                case TaskUIState.Full:
                    // Full slides the small panel away and then pushes the full tasks menu on top
                    // of it.
                    ShowTaskMenu(false, false);
                    PushMenu(TasksMenuPrefab);
                    break;
            }
        }
    }
    /// <summary>
    /// Both shortcuts read through GWGameState on every use, so they follow any UserData that a
    /// reload replaces.
    /// </summary>
    private GWUserData UserData { get { return GWGameState.Inst.UserData; } }
    private GWEconomyModel Economy { get { return GWGameState.Inst.EconomyModel; } }

    /// <summary>
    /// Static flag that is true only while HandleManualLoaders is running.
    /// </summary>
    public static bool LoadingManualLoaders = false;
    public void UpdateAvatar()
    {
        Avatar.Init();
    }

    /// <summary>
    /// The loading sequence the menu system runs with the loaders it hands in. The order matters:
    /// server status must arrive before maintenance is checked and the loaders run. The maps are
    /// initialised only after the loaders have filled user data, because InitWorldMap reads the
    /// unlocked maps from it.
    /// </summary>
    public override IEnumerator HandleManualLoaders(List<GWLoader> loaders)
    {
        LoadingManualLoaders = true;

        yield return GoWServerManager.LoadServerData("https://status.example/gemsofwar_pcmobunity_status_v2.txt", false);
        // Retries without limit. Each failure shows an error dialog, waits frame by frame until
        // the dialog's button clears bErroring, then requests the status again.
        while (!GoWServerManager.ServerStatusReceived)
        {
            bool bErroring = true;
            MessageDialog.ShowError("[ERROR]", "Unable to download server config.", "[RETRY]", null, delegate (int results)
            {
                bErroring = false;
            });
            while (bErroring)
            {
                yield return HelperFunctions.waitForEndOfFrame;
            }
            yield return GoWServerManager.LoadServerData("https://status.example/gemsofwar_pcmobunity_status_v2.txt", false);
        }

        // Started on the game state object and awaited here. It blocks for as long as the
        // maintenance dialog is up.
        yield return GWGameState.Inst.StartCoroutine(this.CheckMaintenance());

        yield return GWGameState.Inst.Loaders.Load(loaders);

        //load in maps
        Coroutine worldMapInit = InitWorldMap();
        yield return worldMapInit;

        //set post login data
        if (UserData.ChatRoomName == null || UserData.ChatRoomName == String.Empty)
        {
            UserData.ChatRoomName = Chat.GetGlobalRoomIdForCurrentLanguage();
        }
        // An empty or missing room name was replaced above by the global room for the current
        // language, so chat is always given a room id here.
        Chat.Inst.Set_GlobalRoomId(UserData.ChatRoomName);
        Chat.NewUpdateSettings(false);

        // We don't know if any of the bundle offers have changed
        OffersMenu.HasOpenedOffersMenu = false;

        LoadingManualLoaders = false;
    }

    protected Coroutine InitWorldMap()
    {
        // Walks every map type from Main up to Count, exclusive, and keeps those the user has
        // unlocked. With no user data the list passed to Init stays empty.
        List<WorldMapManager.MapType> mapsToEnable = new List<WorldMapManager.MapType>();

        // Only maps the user has unlocked are added to the list passed to Init. With no user
        // data the list stays empty.
        for (WorldMapManager.MapType mapType = WorldMapManager.MapType.Main; mapType < WorldMapManager.MapType.Count; ++mapType)
        {
            if (UserData == null || !UserData.IsMapUnlocked(mapType))
            {
                continue;
            }
            mapsToEnable.Add(mapType);
        }

        return WorldMapManager.Inst.Init(mapsToEnable);
    }

    /// <summary>
    /// Starts the coroutine on GWGameState so it keeps running if this menu is deactivated. Callers
    /// can yield on the returned Coroutine.
    /// </summary>
    public Coroutine ReloadLoginData(bool forceUpdate = false)
    {
        return GWGameState.Inst.StartCoroutine(ReloadLoginDataCoroutine(forceUpdate));
    }

    private IEnumerator ReloadLoginDataCoroutine(bool forceUpdate)
    {
        // Without forceUpdate this does nothing until NextRefreshTime has passed.
        if (GWGameState.Inst.NextRefreshTime > GWGameState.Inst.CurrentServerTime && !forceUpdate)
        {
            yield break;
        }

        // Waits for any menu transition to finish. It then gives up unless the map is still the
        // top, active menu of its system and no tutorial is running, so the loading screen is only
        // pushed over the map itself.
        while (MenuSystem.Transitioning)
        {
            yield return null;
        }

        if (MenuSystem == null || MenuSystem.GetTopMenu() != this || TutorialMenu.TutorialActive || !this.gameObject.activeInHierarchy)
        {
            yield break;
        }

        // Everything from here to the end runs under a loading screen, which is popped as the last
        // step.
        GWMenuSuperSystem.Inst.PushLoadingScreen();

        if (GWMaster.Inst.ServerStatusRequiresDownload())
        {
            yield return GWMaster.Inst.RequestServerStatus(true, false);
        }

    {
        // Check for new day before login loader
        bool cachedIsNewDay = UserData != null ? UserData.IsNewDay : false;

        // cachedIsNewDay was read before this loader runs. A new day noticed before the reload
        // therefore still triggers the shop reload below, even if the fresh data no longer reports
        // it.
        GWLoginLoader loginLoader = GWLoaderMgr.Inst.GetLoader(typeof(GWLoginLoader)) as GWLoginLoader;

        yield return loginLoader.Load();

            //do a fetch status after login data
            if (this.gameObject != null && this.gameObject.activeInHierarchy)
            {
                // The object may have been deactivated while loading, so activity icons are
                // refreshed only while it is still active.
                UpdateActivityIcons();
            }

            // We don't know if any of the bundle offers have changed
            OffersMenu.HasOpenedOffersMenu = false;

            // A full remote asset update runs if either relogin flag is set, before the separate
            // world and language checks.
            if (GWGameState.Inst.Features != null)
            {
                if (GWGameState.Inst.Features.Load_World_JSON_On_Relogin
                     || GWGameState.Inst.Features.Load_Language_On_Relogin)
                {
                    yield return GWAssetManager.Inst.UpdateAssetsRemote();
                }
            }

            // Records whether a HourlyDataCheck load segment has been opened. The world and
            // language downloads share one segment, and it is finished exactly once below.
            bool worldLocalizationDownloaded = false;

        if (GWGameState.Inst.Features != null && GWGameState.Inst.Features.Load_World_JSON_On_Relogin)
        {
            bool worldUpdateAvailable = GWWorldLoader.IsWorldUpdateAvailable();
            if (worldUpdateAvailable)
            {
                worldLocalizationDownloaded = true;
                GoWUtilities.InitServerLoadSegment("HourlyDataCheck");
                yield return GWWorldLoader.DoRequest();
            }
        }

        if (GWGameState.Inst.Features != null && GWGameState.Inst.Features.Load_Language_On_Relogin)
        {
            bool langUpdateAvailable = LocalizationMgr.IsLanguageUpdateAvailable();
            if (langUpdateAvailable)
            {
                // The segment is opened here only if the world download did not already open it.
                if (!worldLocalizationDownloaded)
                {
                    worldLocalizationDownloaded = true;
                    GoWUtilities.InitServerLoadSegment("HourlyDataCheck");
                }

                // Downloads the language, loads it and then notifies localization listeners, in
                // that order.
                yield return LocalizationMgr.UpdateCurrentLanguage(true);
                LocalizationMgr.Inst.LoadLanguage();
                GWLocalizationMgr.Inst.OnLocalizationChanged();
            }
        }

        if (worldLocalizationDownloaded)
        {
            GoWUtilities.FinishServerLoadSegment();
        }

            // On a new day, by either the fresh or the cached flag, shop data is reloaded. A
            // failed reload restarts the main scene and ends this coroutine there.
            if (UserData.IsNewDay || cachedIsNewDay)
            {
                GWShopDataLoader shopLoader = GWShopDataLoader.Inst;
                if (shopLoader != null)
                {
                    yield return shopLoader.Load();

                    if (shopLoader.GetFailed())
                    {
                        HelperFunctions.ReloadMainSceneSafe();
                        yield break;
                    }
                }
            }
        }

        // PvP data is reset after every reload that gets this far.
        GWGameState.Inst.ResetPVPData();

        GWMenuSuperSystem.Inst.PopLoadingScreen();
    }

    /// <summary>
    /// Guards against two maintenance checks running at once.
    /// </summary>
    private bool CheckingMaintenance = false;
    /// <summary>
    /// Seconds of frame time counted since the last maintenance poll while the maintenance dialog
    /// is up.
    /// </summary>
    private float LastMaintenanceCheck = 0.0f;
    /// <summary>
    /// Asks the server whether it is in maintenance. If it is, the coroutine shows a countdown
    /// dialog and keeps polling until maintenance ends. Otherwise it schedules the next allowed
    /// check.
    /// </summary>
    private IEnumerator CheckMaintenance()
    {
        // Skips the check when one is already running or when the next allowed time has not come
        // yet.
        if (CheckingMaintenance ||
            nextCheckMaintenanceTime > GWGameState.Inst.CurrentServerTime)
        {
            yield break;
        }

        CheckingMaintenance = true;
        yield return GWCheckMaintenanceLoader.DoRequest();

        // During maintenance an error dialog stays up and this loop runs once per frame. It polls
        // the server each time 180 seconds of frame time have built up.
        if (GWCheckMaintenanceLoader.Inst.Results.Maintenance)
        {
            MessageDialog.ShowError("[SERVER_MAINTENANCE]", "[SERVER_CURRENTLY_IN_MAINTENANCE]");
            // The dialog just shown is taken from the top of the error menu system so that its
            // countdown text can be updated.
            MessageDialog messageDialog = GWMenuSuperSystem.Inst.ErrorMenuSystem.GetTopMenu() as MessageDialog;

            while (true)
            {
                LastMaintenanceCheck += Time.deltaTime;
                // When the counter passes 180 it resets, the text shows 0 and the poll runs.
                if (LastMaintenanceCheck > 180.0f)
                {
                    LastMaintenanceCheck = 0.0f;
                    messageDialog.CustomMessage.TextId("[UPDATING_IN]", 0);
                    yield return GWSimpleLoader.LoadAction("check_maintenance");

                    // When maintenance is over, the dialog is dismissed and the coroutine exits
                    // without setting nextCheckMaintenanceTime, so the next call checks again at
                    // once.
                    if (!GWSimpleLoader.Inst.Results.Maintenance)
                    {
                        MessageDialog.DismissDialog();
                        CheckingMaintenance = false;
                        yield break;
                    }
                }
                else
                {
                    // Shows the whole seconds left. After 45.3 seconds have built up it shows
                    // (int)134.7, which is 134.
                    int secs = (int)(180.0f - LastMaintenanceCheck);
                    messageDialog.CustomMessage.TextId("[UPDATING_IN]", secs);
                }
                yield return HelperFunctions.waitForEndOfFrame;
            }
        }
        // The next check is allowed Maintenance_Interval times 1000 after the current server time;
        // an interval of 300 gives 300000 units later. Without feature data no delay is set.
        if (GWGameState.Inst.Features != null)
        {
            nextCheckMaintenanceTime = GWGameState.Inst.CurrentServerTime + GWGameState.Inst.Features.Maintenance_Interval * 1000;
        }
        CheckingMaintenance = false;
    }

    /// <summary>
    /// One-time setup when the map is pushed. It sends the game-started analytics event,
    /// initialises the cloud, map and kingdom managers, creates the avatar and subscribes to
    /// user-data and control-scheme changes. OnDestroy removes both subscriptions.
    /// </summary>
    public override void OnPush()
    {
        base.OnPush();

        PetData equippedPetData = PetDataMgr.Inst.GetPetData(UserData.EquippedPetId);
        // An unknown equipped pet id is reported as none.
        string equippedPetId = (equippedPetData != null) ? equippedPetData.ReferenceName : "none";

        // Closes the open server load segment before the analytics event is built from user data.
        GoWUtilities.FinishServerLoadSegment();
        GenericObject gameStartedEvent = new GenericObject(
            "clientVersion", GWGameState.Inst.Version,
            "serverVersion", UserData.ServerVersion,
            "vipPoints", UserData.VIPPoints,
            "soulForgeLevel", UserData.SoulForgeLevelForAnalytics,
            "questlinesCompleted", UserData.CountTotalCompletedKingdomQuests(),
            "questsCompleted", UserData.GetTotalObjectivesDone(),
            "noUniquePets", UserData.CountPets(),
            "noFactions", UserData.CountKingdomsOwned(1),
            "petMastery", UserData.PetMastery,
            "petEquipped", equippedPetId,
            "totalKingdomPower", UserData.TotalKingdomPower,
            "underworldRenown", UserData.TotalFactionRenown,
            "className", String.IsNullOrEmpty(UserData.RecentClass) ? "none" : UserData.RecentClass,
            "classTalents", DeltaDNA.GetTalentsSelectedString(UserData),
            "notificationEnrolledPlayer", UserData.AreNotificationsEnabledForPlayer(),
            "notificationEnrolledDevice", UserData.AreNotificationsEnabledForDevice(),
            "deviceModel", GoWUtilities.GetDeviceName(),
            "honor", UserData.HonorRank
        );
        // The chat timestamps are added only when they are zero or more; negative values are left
        // out of the event.
        if (UserData.ChatFirstMessageTimestamp >= 0L)
        {
            gameStartedEvent.Set("chatFirstMessageTimestamp", DeltaDNA.GetTimestamp(UserData.ChatFirstMessageTimestamp));
        }
        if (UserData.ChatFirstEmojiTimestamp >= 0L)
        {
            gameStartedEvent.Set("chatFirstEmojiTimestamp", DeltaDNA.GetTimestamp(UserData.ChatFirstEmojiTimestamp));
        }
        GoWUtilities.SendEvent("gameStarted", gameStartedEvent, false, true, true);

        // Registers this map with the super system before the managers are initialised.
        GWMenuSuperSystem.Inst.WorldMap = this;        
        CloudManager.Init();
        // MapManager and KingdomManager each receive the other, so both must be initialised here,
        // before any map input, zoom or selection.
        MapManager.Init(this, KingdomManager);
        KingdomManager.Init(this, MapManager);
        NavigationButton.TextId("[MAP_CONTROL_MAP]");
        MapFill.gameObject.SetActive(true);

        KingdomManager.SetSelectedHighlightActive(false);

        shouldAttemptShowOfferMenu = true;

        // The task panel starts snapped off screen.
        TaskMenuState = TaskUIState.Disabled;

        // A new avatar is created from the prefab on each push and replaces the serialized Avatar
        // reference.
        GameObject avatarObject = Instantiate(AvatarPrefab);
        Avatar = avatarObject.GetComponent<Avatar>();
        Avatar.Init(AvatarHolder, 0, 0, 1f);

        GWGameState.Inst.OnUserDataChanged += this.RefreshData;

        UpdateVIPIcons();

        // Subscribes to control changes and applies the current input type at once, so the layout
        // matches it from the start.
        GameController.OnPrimaryControlMethodChanged += OnControlSchemeChanged;
        OnControlSchemeChanged(GameController.PrimaryController.CurrentInputType);
        mapFillAlpha = MapFill.alpha;

        // During the battle tutorial the UI mode is not refreshed here. Otherwise the refresh is
        // deferred to the end of the frame.
        if (!GWGameState.Inst.UserData.IsBattleTutorial())
        {
            HelperFunctions.DoActionAtEndOfFrame(RefreshUIModeAtEndOfFrame);
        }

        GWGameState.Inst.HasGameLoaded = true;

        GWGameState.Inst.UpdateAchievements(null, UserData);
    }

    private void RefreshUIModeAtEndOfFrame()
    {
        RefreshUIMode(MapMode);
    }

    /// <summary>
    /// Original local positions of the ActionButtons, keyed by button. They are captured on the
    /// first call only.
    /// </summary>
    private Dictionary<GWButton, Vector3> ActionButtonPositions;

    /// <summary>
    /// Hides the Guild and PvP buttons for UGM-restricted users and closes the gap. It walks from
    /// the last button backwards; buttonOffset counts the hidden buttons passed so far, and each
    /// button takes the cached position of the button that many places to its right. With [A,
    /// Guild, B, PvP, C]: C keeps slot 4, PvP is hidden, B moves to slot 3, Guild is hidden and A
    /// moves to slot 2. For unrestricted users the loop changes nothing.
    /// </summary>
    private void FixupGuildButton()
    {
        // Cache the positions so we can update based on that
        if (ActionButtonPositions == null)
        {
            ActionButtonPositions = new Dictionary<GWButton, Vector3>();
            foreach (GWButton button in ActionButtons)
            {
                ActionButtonPositions.Add(button, button.transform.localPosition);
            }
        }

        // Reset back to the original state with the buttons in the original positions
        bool isUgmRestricted = GWGameState.Inst.UserData.IsUGMRestricted;
        // Number of Guild or PvP buttons already passed, which is how far the current button
        // shifts right.
        int buttonOffset = 0;
        for (int i = ActionButtons.Length - 1; i >= 0; --i)
        {
            GWButton button = ActionButtons[i];
            if (isUgmRestricted)
            {
                // Neighbours wrap around, so the first button's previous neighbour is the last
                // button and the last button's next neighbour is the first.
                int nextIndex = (i + 1) % ActionButtons.Length;
                int previousIndex = (i - 1 + ActionButtons.Length) % ActionButtons.Length;

                int buttonPositionIndex = i + buttonOffset;
                if (buttonPositionIndex < ActionButtons.Length)
                {
                    button.transform.localPosition = ActionButtonPositions[ActionButtons[buttonPositionIndex]];
                }

                // Buttons are recognised by their object name containing Guild or PvP.
                if (button.name.Contains("Guild") || button.name.Contains("PvP"))
                {
                    buttonOffset++;

                    button.gameObject.SetActive(!isUgmRestricted);
                    // Links the two neighbours directly to each other and points the element above
                    // at the next button, so controller navigation skips the hidden one.
                    ActionButtons[previousIndex].LinkRight = ActionButtons[nextIndex];
                    ActionButtons[nextIndex].LinkLeft = ActionButtons[previousIndex];
                    if (button.LinkUp != null)
                    {
                        button.LinkUp.LinkDown = ActionButtons[nextIndex];
                    }

                    // If the hidden button held the selection, the selection moves to its right
                    // link.
                    if (button.Selected)
                    {
                        button.Selected = false;
                        SelectedElement = button.LinkRight;
                    }
                }
            }
        }
    }


    /// <summary>
    /// Undoes what OnEnter set up and fades the map widgets away unless a caller asked to keep
    /// them.
    /// </summary>
    public override void OnExit()
    {
        base.OnExit();

        // The chat listeners added in OnEnter are removed here, so popups queue only while the map
        // is entered.
        Chat.Inst.RemoveMessageReceivedListener(NewChatMessageReceived);
        Chat.NewChatInst.RemoveRoomLeaveListener(ClearChatMessagesQueue);
        if (this.ChatMessagePopup != null)
        {
            this.ChatMessagePopup.HideChatMessage();
        }

        // With touch input, an open submenu is closed instantly on exit.
        if (GameController.PrimaryController.CurrentInputType == GameController.InputType.Touch)
        {
            CloseActiveSubMenu(true);
        }

        // Widgets fade out unless StopHideUI was set. The flag is cleared afterwards, so it covers
        // one exit only.
        if (!StopHideUI)
        {
            for (int i = 0; i < HideUIWidgets.Length; i++)
            {
                HelperFunctions.FadeWidget(HideUIWidgets[i], HideUIWidgets[i].alpha, 0, HideWidgetTime);
            }
        }
        StopHideUI = false;
    }

    /// <summary>
    /// Refreshes everything that depends on user state each time the map becomes the active menu.
    /// Several steps are started as coroutines on GWGameState, so they outlive this object being
    /// disabled.
    /// </summary>
    public override void OnEnter()
    {
        // Runs before the sign-out check, so the overlay and avatar holder match the user state
        // even when the method returns early.
        ToggleBattleTutorialOverlay();

        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        GWMaster.Inst.WorldMapIsEntered = true;

        ChatMessagePopup.Alpha = 0;

        lockMapMovement = false;

        for(int i = 0; i < HideUIWidgets.Length; i++)
        {
            HelperFunctions.FadeWidget(HideUIWidgets[i], HideUIWidgets[i].alpha, 1, HideWidgetTime);
        }

        CheckNetworkFunctionsThreadedJob.CheckNetworkFeaturesAvailable();

        //bail if were signing out
        if (GWMaster.Inst.RequestUserSignOut)
        {
            return;
        }

        // A requested sign-out returns above, before base.OnEnter. Missing user data returns just
        // below, skipping all of the user-dependent setup.
        base.OnEnter();

        //if we dont have any data from login, dont display
        if (GWGameState.Inst.UserData == null)
        {
            return;
        }

        // Starts a login reload. It does work only once NextRefreshTime has passed.
        ReloadLoginData();

        // Reset the battle mode
        GWGameState.Inst.BattleMode = GWGameState.BattleModes.Quest;
        ShowingPopup = false;

        if (UserData != null && !UserData.IsBattleTutorial())
        {
            GWMusicStateManager.Inst.State = GWMusicStateManager.eState.EVENT_WORLDMAP;
        }

        GWGameState.Inst.StartCoroutine(ShowCSMessages());

        // The button layout is fixed before RefreshUIMode moves the bars.
        FixupGuildButton();
        // Tutorials and daily popups are deferred to the end of the frame.
        // ShowTutorialsAndDailyBonus then waits out any menu transition itself.
        HelperFunctions.DoActionAtEndOfFrame(ShowTutorialsAndDailyBonus);

        RefreshUIMode(MapMode);
        UpdateActivityIcons();

        //enable chat button
        if (Chat.ChatEnabled)
        {
            ChatButton.ShouldEnableChatButton(true);
        }
        else
        {
            // With chat disabled the button object is deactivated rather than just disabled.
            ChatButton.cachedGameObject.SetActive(false);
        }

        // Keeps watching the shop data while this menu is inactive.
        GWGameState.Inst.StartCoroutine(MonitorShopStatus());

        GWMenuSystem.DisableSettingsMenu = false;
        GWMenuSystem.DisableChatMenu = false;
        ProfileMenu.CanFightOpponent = true;

        RichPresenceMgr.Inst.SetRichPresence("Shell");

        // Check for maintenance status
        GWGameState.Inst.StartCoroutine(this.CheckMaintenance());

        //listen for incoming chat messages, only when we're on this menu
        Chat.Inst.AddMessageReceivedListener(NewChatMessageReceived);
        // Listeners are added on every enter and removed in OnExit, so each add is paired with one
        // removal.
        Chat.NewChatInst.AddRoomLeaveListener(ClearChatMessagesQueue);

        if (GWMaster.Inst.ShouldDisplayServerStatus())
        {
            InitServerStatus();
        }

        SetIncomePerHourString();
        SetHeroInformation();
        SetAvatarInfo();
        SetFlashOfferButtons();

        // The calendar button is disabled when there are no calendars. OnCalendarSelected repeats
        // the same check.
        CalendarsButton.Disabled = (GWGameState.Inst.DailyLoginCalendarData == null
                                    || GWGameState.Inst.DailyLoginCalendarData.Length == 0);

        GooglePlayButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Builds one button per valid flash offer, reusing pooled buttons and hiding the rest, then
    /// starts cycling when more than one offer exists.
    /// </summary>
    protected void SetFlashOfferButtons()
    {
        List<GWOfferData> offers = UserData.GetValidFlashOffers();
        // Cycling is only needed when there is more than one offer.
        ShouldCycleFlashOffers = (offers.Count > 1);

        if (FlashOfferButtons == null)
        {
            FlashOfferButtons = new List<FlashOfferButton>(offers.Count);
        }

        int i = 0;
        for (; i < offers.Count; i++)
        {
            // Grows the pool until index i exists. Buttons created earlier are reused as they are.
            while (FlashOfferButtons.Count <= i)
            {
                string name = null;
                FlashOfferButton button = FlashOfferButtonHolder.gameObject.InstantiateChild(FlashOfferButtonPrefab, name);
                button.Init(this);
                FlashOfferButtons.Add(button);
            }
            
            FlashOfferButton offerButton = FlashOfferButtons[i];
            offerButton.gameObject.SetActive(true);
            // First callback: when it runs while offers cycle, it keeps the map widgets through
            // the next exit and collapses the task panel.
            offerButton.InitData(offers[i], () => {
                if (ShouldCycleFlashOffers)
                {
                    //we wanna pause the auto timer
                    StopHideUI = true;
                    TaskMenuState = TaskUIState.Collapsed;
                }
            }, ShouldCycleFlashOffers, (button) => {
                var refreshOffers = UserData.GetValidFlashOffers();
                if (refreshOffers.Count <= 0
                    && HasShownOfferButton)
                {
                    // We have no valid offers, so hide ourselves
                    FlashOfferModifier.ResetButtonMappings(this);
                    HasShownOfferButton = false;
                }

                if (button.Selected)
                {
                    SelectedElement = button.GetValidControllerTarget();
                }
            });

            // Each active button is mapped in turn, so the last offer stays mapped until the cycle
            // picks one.
            FlashOfferModifier.SetControllerButtons(offerButton);
            HasShownOfferButton = true;

            // With no cycle running every button is shown fully opaque. A running cycle controls
            // the alpha itself.
            if (!IsCyclingFlashOffers)
            {
                offerButton.Background.alpha = 1;
            }
        }

        //disable the rest
        for (; i < FlashOfferButtons.Count; i++)
        {
            // Buttons beyond the offer count are deactivated, not destroyed.
            FlashOfferButtons[i].gameObject.SetActive(false);
        }

        // HasShownOfferButton makes sure ResetButtonMappings runs once when the offer count goes
        // from some to none.
        if (offers.Count <= 0
            && HasShownOfferButton)
        {
            // We have no valid offers, so hide ourselves
            FlashOfferModifier.ResetButtonMappings(this);
            HasShownOfferButton = false;
        }

        // CycleFlashOffers returns null without starting anything when there is at most one offer
        // or a cycle is already running.
        CycleFlashOffers();
    }

    public ButtonControllerModifier FlashOfferModifier;
    /// <summary>
    /// Set by SetFlashOfferButtons when more than one valid offer exists.
    /// </summary>
    private bool ShouldCycleFlashOffers = false;
    /// <summary>
    /// True while CycleFlashOffersAsync runs. OnDisable clears it, since disabling the object stops
    /// coroutines started on it.
    /// </summary>
    private bool IsCyclingFlashOffers = false;
    /// <summary>
    /// Whether the controller mappings currently point at an offer button.
    /// </summary>
    private bool HasShownOfferButton = false;

    public Coroutine CycleFlashOffers()
    {
        if (!ShouldCycleFlashOffers || IsCyclingFlashOffers)
        {
            return null;
        }

        return StartCoroutine(CycleFlashOffersAsync());
    }

    /// <summary>
    /// Shows one offer button at a time and cross-fades to the next valid one after displayDuration
    /// seconds. It starts at a random index and scans forward, wrapping round, for a button that is
    /// active and still valid, then makes only that button opaque.
    /// </summary>
    protected IEnumerator CycleFlashOffersAsync(float fadeDuration = 0.25f, float displayDuration = 3)
    {
        IsCyclingFlashOffers = true;

        int currentIndex = UnityEngine.Random.Range(0, FlashOfferButtons.Count);

        for (int i = 0; i < FlashOfferButtons.Count; i++)
        {
            // With 3 buttons and a random start of 2, the checks run over 2, 0 and 1.
            int checkIndex = (currentIndex + i) % FlashOfferButtons.Count;
            if (FlashOfferButtons[checkIndex].gameObject.activeInHierarchy
                && FlashOfferButtons[checkIndex].IsOfferValid())
            {
                currentIndex = checkIndex;
                // We found a valid, displayable icon
                FlashOfferModifier.SetControllerButtons(FlashOfferButtons[currentIndex]);
                break;
            }
        }

        int nextIndex = currentIndex;
        for (int i = 0; i < FlashOfferButtons.Count; i++)
        {
            FlashOfferButtons[i].Background.alpha = (i == currentIndex)
                                                    ? 1
                                                    : 0;
        }

        // Each round waits out the display time, then looks for the next valid button. When no
        // other valid button is left, the loop ends.
        while(true)
        {
            float durationRemaining = displayDuration;
            while (durationRemaining >= 0)
            {
                yield return null;
                // The countdown restarts while the shown button is selected by controller, is
                // being touched, or while another menu is on top, so the offer does not switch
                // while the user is on it.
                if ((UICamera.currentScheme == UICamera.ControlScheme.Controller
                     && FlashOfferButtons[currentIndex].Selected)
                    || FlashOfferButtons[currentIndex].TouchIsDown
                    || MenuSystem.GetTopMenu() != this)
                {
                    durationRemaining = displayDuration;
                }
                durationRemaining -= Time.deltaTime;
            }
            
            bool nextIndexFound = false;
            for (int i = 0; i < FlashOfferButtons.Count; i++)
            {
                // Scans the following indices with wrap-around. The last step lands back on
                // currentIndex and is excluded by the check below.
                nextIndex = (currentIndex + i + 1) % FlashOfferButtons.Count;
                if (nextIndex != currentIndex
                    && FlashOfferButtons[nextIndex].gameObject.activeInHierarchy
                    && FlashOfferButtons[nextIndex].IsOfferValid())
                {
                    nextIndexFound = true;
                    break;
                }
            }

            if (!nextIndexFound)
            {
                break;
            }
            
            // The controller mapping moves to the new button before the fade starts.
            FlashOfferModifier.SetControllerButtons(FlashOfferButtons[nextIndex]);
            
            // The fade-out starts without being awaited and runs alongside the awaited fade-in.
            HelperFunctions.FadeWidget(FlashOfferButtons[currentIndex].Background, FlashOfferButtons[currentIndex].Background.alpha, 0, fadeDuration);
            yield return  HelperFunctions.FadeWidget(FlashOfferButtons[nextIndex].Background, FlashOfferButtons[nextIndex].Background.alpha, 1, fadeDuration);

            currentIndex = nextIndex;
        }

        // After cycling ends, each remaining valid button is faded in one after another with its
        // drop-down turned off.
        for (int i = 0; i < FlashOfferButtons.Count; i++)
        {
            if (FlashOfferButtons[i].gameObject.activeInHierarchy
                && FlashOfferButtons[i].IsOfferValid())
            {
                FlashOfferButtons[i].gameObject.SetActive(true);
                FlashOfferButtons[i].ShouldOpenDropDownMenu = false;

                FlashOfferModifier.SetControllerButtons(FlashOfferButtons[i]);

                yield return HelperFunctions.FadeWidget(FlashOfferButtons[i].Background, FlashOfferButtons[nextIndex].Background.alpha, 1, fadeDuration);
            }
        }

        // Cleared last, so CycleFlashOffers can start a new cycle afterwards.
        IsCyclingFlashOffers = false;
    }

    /// <summary>
    /// Shows the overlay and hides the avatar holder when there is no user data, during the battle
    /// tutorial, or while the user name is still unknown. In every other case it does the reverse.
    /// </summary>
    public void ToggleBattleTutorialOverlay()
    {
        if (GWGameState.Inst.UserData == null || GWGameState.Inst.UserData.IsBattleTutorial() || GWGameState.Inst.UserData.Name == "unknown")
        {
            TutorialOverlay.gameObject.SetActive(true);
            AvatarHolder.gameObject.SetActive(false);
        }
        else
        {
            TutorialOverlay.gameObject.SetActive(false);
            AvatarHolder.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Shows the unavailable icon while shop data is missing. It checks once per frame and retries
    /// the shop load each time more than 20 seconds of frame time have passed, then hides the icon
    /// once data arrives.
    /// </summary>
    IEnumerator MonitorShopStatus()
    {
        float ShowMonitorElapsed = 0;
        ShopUnavailableIcon.gameObject.SetActive(GWShopDataMgr.Inst.ShopDatas == null);
        while (GWShopDataMgr.Inst.ShopDatas == null)
        {
            ShowMonitorElapsed += Time.deltaTime;
            if (ShowMonitorElapsed > 20f)
            {
                yield return GWShopDataLoader.Inst.Load();
                ShowMonitorElapsed = 0;
            }
            yield return null;
        }
        ShopUnavailableIcon.gameObject.SetActive(false);
    }

    /// <summary>
    /// Turns on all maps and starts the pulse coroutines on this object. Disabling the object stops
    /// them, so each enable starts a fresh set.
    /// </summary>
    void OnEnable()
    {
        if(WorldMapManager.Inst != null)
        {
            WorldMapManager.Inst.EnableAllMaps(true);
        }

        StartCoroutine(PulseIcon(ActivityIcon, IconPulseTime));
        StartCoroutine(PulseIcon(GuildActivityIcon, IconPulseTime));
        StartCoroutine(PulseIcon(ShopActivityIcon, IconPulseTime));
        StartCoroutine(PulseIcon(MailActivityIcon, IconPulseTime));
        StartCoroutine(PulseIcon(EventActivityIcon, IconPulseTime));
        if (TaskMenu != null && TaskMenu.TaskNotificationGroup != null)
        {
            StartCoroutine(PulseIcon(TaskMenu.TaskNotificationGroup, IconPulseTime));
        }

        // Stops any previous tribute check before starting a new one, so only one runs at a time.
        StopCollectionCoroutine();
        CheckTributeNotificationCoroutine = StartCoroutine(CheckGoldCollectionAsync());
    }

    /// <summary>
    /// Turns off all maps and stops the tribute check when the object is disabled.
    /// </summary>
    protected void OnDisable()
    {
        if (WorldMapManager.Inst != null)
        {
            WorldMapManager.Inst.EnableAllMaps(false);
        }

        // Lets the offers pop up again on the next arrival.
        shouldAttemptShowOfferMenu = true;

        StopCollectionCoroutine();

        this.IsCyclingFlashOffers = false;
    }

    /// <summary>
    /// Loops until the icon is destroyed. While it is active it scales to 0.75 and back to 1, each
    /// over animTime; while it is inactive it waits a frame.
    /// </summary>
    public IEnumerator PulseIcon(GameObject icon, float animTime)
    {
        if (icon == null)
        {
            yield break;
        }

        Transform iconTransform = icon.transform;
        Vector3 lowestScale = new Vector3(.75f, .75f, .75f);
        Vector3 highestScale = Vector3.one;

        while (true)
        {
            // Unity's overloaded null check also returns true for a destroyed object, which ends
            // the loop.
            if (icon == null)
            {
                yield break;
            }

            if (icon.activeInHierarchy)
            {
                yield return iconTransform.ScaleTransform(lowestScale, animTime, -1, iTween.EaseType.easeInOutCirc, this);
                yield return iconTransform.ScaleTransform(highestScale, animTime, -1, iTween.EaseType.easeInOutCirc, this);
            }
            else
            {
                yield return HelperFunctions.waitForEndOfFrame;
            }
        }
    }

    /// <summary>
    /// Removes the handlers added in OnPush. GWGameState may already be gone during teardown, so it
    /// is checked first.
    /// </summary>
    void OnDestroy()
    {
        if (GWGameState.Inst != null)
        {
            GWGameState.Inst.OnUserDataChanged -= this.RefreshData;
        }

        GameController.OnPrimaryControlMethodChanged -= OnControlSchemeChanged;
    }

    /// <summary>
    /// Runs on every user-data change, refreshing the kingdoms, the activity and VIP icons and the
    /// tribute notification.
    /// </summary>
    void RefreshData()
    {
        KingdomManager.RefreshData();
        UpdateActivityIcons();
        UpdateVIPIcons();
        UpdateTributeNotification();
    }

    /// <summary>
    /// Each icon shows one user-data flag. The shop icon also lights during a sale, and the PvP
    /// lock shows while the level is below the PvP unlock level.
    /// </summary>
    void UpdateActivityIcons()
    {
        GWUserData userData = UserData;
        ActivityIcon.gameObject.SetActive(userData.HasPvPRewards);
        // Only a GuildMessage value of exactly 1 lights the guild icon.
        GuildActivityIcon.gameObject.SetActive(userData.GuildMessage == 1);
        ShopActivityIcon.gameObject.SetActive(userData.CanCollectSubscriptions
                                              || (GWShopDataMgr.Inst != null && GWShopDataMgr.Inst.IsSaleRunning));
        MailActivityIcon.gameObject.SetActive(userData.HasNewMail);
        EventActivityIcon.gameObject.SetActive(userData.HasAnyUnredeemedEventRewards());
        PvPLockIcon.gameObject.SetActive(userData.Level < GWGameState.Inst.Features.PvPUnlockLevel);
    }

    /// <summary>
    /// The VIP label text is built even when level 0 hides its holder.
    /// </summary>
    public void UpdateVIPIcons()
    {
        int vipLevel = UserData.VIPLevel;
        VIPHolder.SetActive(vipLevel > 0);

        string vipString = string.Format("{0} {1}", LocalizationMgr.GetText("[VIP]"), HelperFunctions.LocalizeInt(vipLevel));
        VIPLabel.TextId(vipString);

        // So that the menu sizer updates to accomadate if the VIP icon is displayed
        HelperFunctions.DoActionAtEndOfFrame(() =>
        {
            // The sizer refresh is deferred to the end of the frame, so it measures the holder
            // after its active state has changed.
            if (SubsidiaryMenuSizer != null)
            {
                SubsidiaryMenuSizer.ForceRefresh();
            }
        });
    }

    /// <summary>
    /// Polls the primary menu system each frame until its transition ends, waits one more end of
    /// frame, then calls the callback if there is one.
    /// </summary>
    IEnumerator WaitUntilTransitioningComplete(Action callback)
    {
        while(GWMenuSuperSystem.Inst.PrimaryMenuSystem.Transitioning)
        {
            yield return null;
        }

        yield return HelperFunctions.waitForEndOfFrame;

        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Decides what to show first on arriving at the map. During a transition it reschedules itself
    /// until the transition is over. It then takes one branch in priority order: safe-frame setup,
    /// asset reload after a linked account loads, the battle tutorial, character creation for an
    /// unnamed user, a pending deep link, and otherwise the daily bonus, tutorial and offer
    /// sequence.
    /// </summary>
    void ShowTutorialsAndDailyBonus()
    {
        // The top menu is read before the transition check. After waiting, the method runs again
        // and reads it again.
        WorldMap worldMap = GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() as WorldMap;
        if (GWMenuSuperSystem.Inst.PrimaryMenuSystem.Transitioning)
        {
            StartCoroutine(WaitUntilTransitioningComplete(ShowTutorialsAndDailyBonus));
            return;
        }

        // Nothing is shown when another menu is on top or while IsSaltyBetMode is true.
        if (worldMap == null || GWGameState.Inst.IsSaltyBetMode())
        {
            return;
        }

        // Reset the upgrade tutorial id in case the user backs out after some tutorials are displayed
        GWGameState.Inst.UserData.UpdateTutorialStatus();

        // On the XboxOne platform the safe-frame menu is pushed once, recorded in local save, and
        // this map is deactivated.
        if (GoWApplication.PLATFORM == GoWApplication.Platforms.XboxOne && !GWLocalSave.AspectRatioSet)
        {
            GWLocalSave.AspectRatioSet = true;
            MenuSystem.PushMenu(GWMenuSuperSystem.Inst.SafeframeMenuPrefab);
            this.gameObject.SetActive(false);
        }
        else if (GWGameState.LoadedLinkedAccount)
        {
            // The flag is cleared before all assets are re-initialised, so this branch runs once
            // per linked-account load.
            GWGameState.LoadedLinkedAccount = false;
            GWAssetManager.Inst.InitAllAssets(false);
        }
        else if (GWGameState.Inst.UserData.IsBattleTutorial())
        {
            GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(QuestMenuPrefab);
            this.gameObject.SetActive(false);
        }
        else if (GWGameState.Inst.UserData.Name == "unknown")
        {
            GWMenuSuperSystem.Inst.LaunchInitialCreateCharacterMenus();
        }
        else if (DeepLinkMgr.DeepLinkReceived != null)
        {
            // Deep links are handled after a delay of 1 rather than straight away.
            HelperFunctions.DoActionAfterDelay(() =>
            {
                GWGameState.Inst.HandleDeepLink(false, true);
            }, 1);
        }
        else
        {
            GWGameState.Inst.StartCoroutine(ShowDailyBonusAndOffers());
        }
    }

    /// <summary>
    /// Pushes the events menu and completes when no events menu remains.
    /// </summary>
    public IEnumerator ShowNewsMenu()
    {
        yield return GWGameState.Inst.StartCoroutine(PushMenuAndWait(EventsMenuPrefab));
    }

    /// <summary>
    /// Applies customer-service messages. ShowDailyBonusAndOffers waits for MessageMgr to be idle
    /// before it starts.
    /// </summary>
    IEnumerator ShowCSMessages()
    {
        yield return GWGameState.Inst.MessageMgr.ApplyCSMessages();
    }

    /// <summary>
    /// Waits until MessageMgr is idle. On a new day, once the second map quest is complete or more
    /// than one kingdom is owned, it reloads login data and shows the daily bonus, calendar reward
    /// and possibly the events menu, one after another. It then tries world tutorials, a pet rescue
    /// notice, a flash offer, the bundle offers menu, a content callout and a survey in order, each
    /// only if nothing earlier was shown. Last, it loads task data when needed.
    /// </summary>
    IEnumerator ShowDailyBonusAndOffers()
    {
        while (GWGameState.Inst.MessageMgr.IsBusy)
        {
            yield return HelperFunctions.waitForEndOfFrame;
        }

        // Captured before the reload below so that the task reload at the end still sees the new
        // day.
        bool isNewDay = UserData.IsNewDay;

        if (UserData.IsNewDay)
        {
            if (UserData.IsSecondMapQuestComplete() || GWGameState.Inst.UserData.CountKingdomsOwned() > 1)
            {
                // The first time this runs the reload is not forced; after that initialOffersSeen
                // forces each later one.
                yield return ReloadLoginData(initialOffersSeen);

                initialOffersSeen = true;
                // Marks a popup as shown, so ShowWorldTutorials will not stack a tutorial on it.
                ShowingPopup = true;
                yield return GWGameState.Inst.StartCoroutine(PushMenuAndWait(DailyBonusMenuPrefab));
                yield return GWGameState.Inst.StartCoroutine(PushMenuAndWait(LoginCalendarDailyRewardMenuPrefab));

                // Try to launch the new login calendar menu, if we've queued some events up
                LoginCalendarMenu calendarMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType<LoginCalendarMenu>();

                while (calendarMenu != null)
                {
                    yield return null;
                }

                // The events menu follows the login menus only from the feature's level upward.
                // Showing it also suppresses the automatic offer menu.
                int levelStartShowingNewsEvents = GWGameState.Inst.Features.NewsEventMenuLevelStartShowing;
                if (UserData.Level >= levelStartShowingNewsEvents)
                {
                    // Show the events menu directly after the login menus
                    shouldAttemptShowOfferMenu = false;
                    yield return GWGameState.Inst.StartCoroutine(PushMenuAndWait(EventsMenuPrefab));
                }
            }
        }

        if (!GWGameState.Inst.UserData.IsBattleTutorial() && !GWMenuSuperSystem.Inst.IsChatMenuActive)
        {
            while (GWMenuSuperSystem.Inst.PrimaryMenuSystem.Transitioning)
            {
                yield return null;
            }

            // ShowWorldTutorials also returns true on its early exit, which blocks everything
            // below for this arrival.
            bool menuShown = ShowWorldTutorials();

            // If a tutorial menu is displayed, we don't need to check the level up or pop offers
            if (menuShown)
            {
                shouldAttemptShowOfferMenu = false;
            }

            if (!menuShown && this == GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() && !TutorialMenu.TutorialActive)
            {
                menuShown = GWGameState.Inst.CheckForPetRescueNotification(true);
            }

            // A best flash offer, when one exists, takes the place of the bundle offers menu.
            if (!menuShown && shouldAttemptShowOfferMenu)
            {
                GWOfferData offerData = UserData.GetBestDisplayFlashOffer();
                if (offerData != null)
                {
                    AttemptToOpenFlashOfferMenu(offerData);
                    menuShown = true;
                    shouldAttemptShowOfferMenu = false;
                }
            }

            // The bundle menu additionally needs the map on top, the offers menu not yet opened
            // this session and the offers menu ready.
            if (!menuShown && this == GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() && !OffersMenu.HasOpenedOffersMenu && shouldAttemptShowOfferMenu && OffersMenu.IsOfferMenuReady)
            {
                // Make sure enough time has elapsed since the app started
                int firstShowTime = GWGameState.Inst.Features.OffersMenuFirstShowTime;
                // realtimeSinceStartup is in seconds, so the first-show time is compared as
                // seconds since app start.
                if (Time.realtimeSinceStartup > firstShowTime)
                {
                    // Check if the user's level is high enough to show an offer menu
                    int levelStartShowingOffers = GWGameState.Inst.Features.OffersMenuLevelStartShowing;
                    int offerTimeInterval = Economy.GrowthPathToGloryPopup_TimeInterval;
                    if (UserData.Level >= levelStartShowingOffers && offerTimeInterval > 0)
                    {
                        // Check if it's been enough time since the user last saw an offer menu
                        float nextShowOfferTime = UserData.OfferShownTime + offerTimeInterval * 60 * 1000;
                        // The interval is multiplied by 60 * 1000 and added to the last shown
                        // time. With an interval of 30 and a last time T, the next offer is due at
                        // T + 1,800,000 in server-time units. An interval of 0 or less turns this
                        // popup off.
                        bool showOffer = GWGameState.Inst.CurrentServerTime >= nextShowOfferTime;

                        if (showOffer)
                        {
                            //generalized OpenOfferMenu function uses iaps when they open
                            yield return GWGameState.Inst.StartCoroutine(OpenOfferMenu());
                            shouldAttemptShowOfferMenu = false;
                            menuShown = true;
                        }
                    }
                }
            }

            if (!menuShown && this == GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu())
            {
                int nextContentCalloutShowTime = GWGameState.Inst.NextContentCalloutShowTime;
                // A stored time of 0 means no callout has been scheduled yet, so the feature's
                // first-show time is used.
                if (nextContentCalloutShowTime == 0)
                {
                    //first time showing the menu
                    nextContentCalloutShowTime = GWGameState.Inst.Features.ContentCalloutFirstShowTime;
                }

                // When CheckIfNewTroopBaseRarity(0) is true and no callout type is queued, Rate is
                // queued and the wait is set to 0 so it can show now.
                if (UserData.CheckIfNewTroopBaseRarity(0) && string.IsNullOrEmpty(GWGameState.Inst.CalloutTypeToShow))
                {
                    GWGameState.Inst.CalloutTypeToShow = "Rate";
                    nextContentCalloutShowTime = 0;
                }

                // Check if enough time has passed since the application started
                if (Time.realtimeSinceStartup > nextContentCalloutShowTime)
                {
                    // Check if the user's level is high enough to show a content callout
                    int levelStartShowingContentCallouts = GWGameState.Inst.Features.ContentCalloutLevelStartShowing;
                    // Content callouts also need the user level to reach the feature's level.
                    if (UserData.Level >= levelStartShowingContentCallouts)
                    {
                        menuShown = GWGameState.Inst.CheckForContentCallout(false);
                        if (menuShown)
                        {
                            // After a callout shows, the next one waits until 7200 seconds of app
                            // time later, and the queued type is cleared.
                            GWGameState.Inst.NextContentCalloutShowTime = (int) Time.realtimeSinceStartup + 7200;
                            GWGameState.Inst.CalloutTypeToShow = null;
                        }
                    }
                }
            }

            if (!menuShown)
            {
                // The survey launches once its first-show time has passed, or at any time when
                // cheats are on.
                if (Time.realtimeSinceStartup > GWGameState.Inst.Features.SurveyFirstShowTime || GoWApplication.CHEATS)
                {
                    GWMenuSuperSystem.Inst.LaunchSurveyMenu();
                }
            }
        }

        // Task data is loaded when none is cached or on a new day. This step runs even during the
        // battle tutorial.
        if (!TaskManager.Inst.HasData || isNewDay)
        {
            yield return TaskManager.Inst.LoadTaskData();
        }
        yield break;
    }

    /// <summary>
    /// A popup may open only with this map on top of its menu system, active, with no tutorial
    /// running and no loading screen showing.
    /// </summary>
    private bool CanDisplayPopupMenu()
    {
        return MenuSystem != null
            && MenuSystem.GetTopMenu() == this
            && !TutorialMenu.TutorialActive
            && this.gameObject.activeInHierarchy
            && !(GWMenuSuperSystem.Inst != null && GWMenuSuperSystem.Inst.IsShowingLoadingScreen());
    }

    /// <summary>
    /// Waits delay seconds, then waits until all shop data is ready and no tutorial is running. It
    /// rechecks the popup conditions, opens the bundle packs tab, stamps OfferShownTime with the
    /// server time and saves the hero.
    /// </summary>
    IEnumerator OpenOfferMenu(float delay = 1f)
    {
        yield return new WaitForSeconds(delay);

        while (!GWShopDataMgr.IsAllShopDataReady || TutorialMenu.TutorialActive)
        {
            yield return null;
        }

        if (!CanDisplayPopupMenu())
        {
            yield break;
        }

        GWMenuSuperSystem.Inst.LaunchOffersMenu(OffersMenu.TabTypes.BundlePacks);
        UserData.OfferShownTime = GWGameState.Inst.CurrentServerTime;
        GWSaveHeroLoader.DoRequest();
    }

    /// <summary>
    /// With no offer given it picks the best display offer. The coroutine runs on GWGameState.
    /// </summary>
    public Coroutine AttemptToOpenFlashOfferMenu(GWOfferData offerData = null)
    {
        if (offerData == null)
        {
            offerData = UserData.GetBestDisplayFlashOffer();
        }
        return GWGameState.Inst.StartCoroutine(OpenFlashOfferMenu(offerData));
    }

    /// <summary>
    /// After the delay it checks the popup conditions and the offer's shop data again, since both
    /// can change while waiting. A null or invalid offer opens nothing.
    /// </summary>
    IEnumerator OpenFlashOfferMenu(GWOfferData offerData, float delay = 1f)
    {
        yield return new WaitForSeconds(delay);

        if (!CanDisplayPopupMenu())
        {
            yield break;
        }

        if (offerData == null || offerData.OfferShopData == null || !offerData.OfferShopData.IsValid)
        {
            yield break;
        }

        GWMenuSuperSystem.Inst.LaunchPopupOfferMenu(offerData.OfferShopData, "PURCHASE", true);
    }

    /// <summary>
    /// Pushes the menu, then waits until no menu of its type remains in this menu system.
    /// </summary>
    IEnumerator PushMenuAndWait(GWMenu menu)
    {
        yield return PushMenu(menu);
        yield return GWGameState.Inst.StartCoroutine(WaitForMenu(menu));
    }

    /// <summary>
    /// Matching is by type, so any menu of the same type still open keeps it waiting, checked once
    /// per end of frame.
    /// </summary>
    IEnumerator WaitForMenu(GWMenu menu)
    {
        Type menuType = menu.GetType();

        while (MenuSystem.FindMenuByType(menuType) != null)
        {
            yield return HelperFunctions.waitForEndOfFrame;
        }
    }

    /// <summary>
    /// Per-frame work: clouds, map movement in Map mode, the chat popup queue and the chat room
    /// name. Scroll or pinch zoom follows, but only while the pointer is inside the window and the
    /// map is the active, focused menu.
    /// </summary>
    public void Update()
    {
        this.CloudManager.Update();
        // Map movement runs only in Map mode and while no kingdom travel or tutorial has locked
        // it.
        if (this.MapMode == MapBehavior.Map && !lockMapMovement)
        {
            UpdateMapMode();
        }

        // One popup at a time. It gets a duration of 1.5 when more messages are waiting and 3 when
        // it is the last one.
        if (!this.ChatMessagePopup.IsShowing && ChatMessageQueue.Count > 0)
        {
            this.ChatMessagePopup.Show(ChatMessageQueue.Dequeue(), ChatMessageQueue.Count > 0 ? 1.5f : 3f);
        }

        // Set the chat room name to be 'global' because this is where we chat
        NewChat.Room globalRoom = Chat.NewChatInst.GetGlobalRoom();
        // Once the global room exists, ChatRoomName follows its id every frame.
        if (globalRoom != null)
        {
            UserData.ChatRoomName = globalRoom.RoomId;
        }

        // Ignore scroll module if the mouse is not within the bounds of the game - this is so we don't bump into the ScrollModule's auto follow functionality
        if (Input.mousePosition.x == 0 || Input.mousePosition.y == 0 ||
            Input.mousePosition.x >= Screen.width - 1 || Input.mousePosition.y >= Screen.height - 1)
        {
            // A pointer on the edge row or column of the screen also counts as outside the window.
            return;
        }

        // Zoom input is ignored unless the map is the top primary menu, no chat, dialog or
        // tutorial is active and the application has focus.
        if (GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() != this
            || ChatMenu.IsChatActive || MessageDialog.ShowingDialog || TutorialMenu.TutorialActive
            || !Application.isFocused)
        {
            return;
        }

        // Only nothing or a ChatMenu may sit on top of the chat menu system; any other menu there
        // blocks zoom.
        GWMenu chatMenu = GWMenuSuperSystem.Inst.ChatMenuSystem.GetTopMenu();
        if (chatMenu != null && chatMenu as ChatMenu == null)
        {
            return;
        }

        // The scroll wheel takes precedence over a pinch in the same frame.
        if (Mathf.Abs(Input.mouseScrollDelta.y) > 0)
        {
            OnMouseZoom(Input.mouseScrollDelta.y);
        }
        else if (Input.touchCount == 2)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Moved
                && Input.GetTouch(1).phase == TouchPhase.Moved)
            {
                // A pinch zooms by the change in distance between two moving touches. Fingers 100
                // apart now and 90 apart a frame ago give a delta of 10, which is scaled by
                // deltaTime before OnMouseZoom.
                Vector3 currentDelta = Input.GetTouch(0).position - Input.GetTouch(1).position;
                Vector3 previousDelta = Input.GetTouch(0).position - Input.GetTouch(0).deltaPosition - (Input.GetTouch(1).position - Input.GetTouch(1).deltaPosition);

                float delta = currentDelta.magnitude - previousDelta.magnitude;

                OnMouseZoom(delta * Time.deltaTime);
            }
        }
    }

    /// <summary>
    /// Moves to the map dir steps from the active one, for example 1 for the next. Wrapping happens
    /// in ChangeMapToLocation.
    /// </summary>
    protected void ChangeMapLocationDirection(int dir)
    {
        WorldMapManager wmm = WorldMapManager.Inst;
        if (wmm == null)
        {
            return;
        }

        // The enum is offset as an int, so it may leave the enum's range here.
        int nextMapLocation = (int)wmm.ActiveMap + dir;
        ChangeMapToLocation(nextMapLocation);
    }

    protected void ChangeMapToLocation(WorldMapManager.MapType mapType)
    {
        ChangeMapToLocation((int)mapType);
    }

    protected void ChangeMapToLocation(int mapLocation)
    {
        WorldMapManager wmm = WorldMapManager.Inst;
        if (wmm == null)
        {
            return;
        }

        // Count is added before the modulo so a step below zero wraps to the last map. With Count
        // 3, -1 becomes 2 and 3 becomes 0. Inputs from -Count upward end up in range.
        int wrappedLocation = (mapLocation + (int)WorldMapManager.MapType.Count) % (int)WorldMapManager.MapType.Count;
        //do nothing on the same location
        if (wrappedLocation == (int)wmm.ActiveMap)
        {
            return;
        }

        // Unlocked maps switch asynchronously. Locked ones show a callout dialog built from the
        // map's name.
        if (UserData.IsMapUnlocked(wrappedLocation))
        {
            GWGameState.Inst.StartCoroutine(ChangeMapAsync(wrappedLocation));
        }
        else
        {
            WorldMapManager.MapType mapType = (WorldMapManager.MapType)wrappedLocation;
            // Text ids come from the enum name in upper case; Underworld gives
            // [MAPNAME_UNDERWORLD] and [MAPNAME_UNDERWORLD_LOCKED_MESSAGE].
            string mapTextIdSuffix = mapType.ToString().ToUpperInvariant();
            string titleText = string.Format("[MAPNAME_{0}]", mapTextIdSuffix);
            string messageText = string.Format("[MAPNAME_{0}_LOCKED_MESSAGE]", mapTextIdSuffix);
            string leftButton = "[ILL_BE_BACK]";
            string rightButton = "[SHOW_ME]";
            AssetBundleLink backgroundLink;
            AssetBundleLink calloutLink;
            // Underworld has its own background and troop art. Main and every other map use the
            // default pair.
            switch (mapType)
            {
                case WorldMapManager.MapType.Underworld:
                    backgroundLink = new AssetBundleLink(HelperFunctions.GetBackgroundTextureFilePath("K34"), "K34");
                    calloutLink = new AssetBundleLink(HelperFunctions.GetTroopTextureFilePath("Troop_K34_10"), "Troop_K34_10");
                    break;
                case WorldMapManager.MapType.Main:
                default:
                    backgroundLink = new AssetBundleLink(HelperFunctions.GetBackgroundTextureFilePath("K00"), "K00");
                    calloutLink = new AssetBundleLink(HelperFunctions.GetTroopTextureFilePath("Troop_K04_07"), "Troop_K04_07");
                    break;

            }
            MessageDialog.ShowMessage(titleText, messageText, leftButton, rightButton, (results) =>
            {
                // Result 1 is the right-hand button. It selects kingdom 3037 through
                // OnKingdomSelected.
                if (results == 1)
                {
                    this.OnKingdomSelected(3037);
                }
            }, new MessageDialog.LayoutData()
            {
                DialogType = MessageDialog.LayoutData.DialogTypes.Callout,
                BackgroundLink = backgroundLink,
                CalloutLink = calloutLink
            });
        }
    }

    /// <summary>
    /// Switches maps with input blocked. OnMapChange is subscribed only for the length of the
    /// switch, so map changes made elsewhere do not reach it.
    /// </summary>
    protected IEnumerator ChangeMapAsync(int mapIndex)
    {
        blockUI = true;
        WorldMapManager.Inst.OnMapChanged += OnMapChange;

        yield return WorldMapManager.Inst.ChangeMap((WorldMapManager.MapType)mapIndex, KingdomUIBlocker);

        WorldMapManager.Inst.OnMapChanged -= OnMapChange;
        blockUI = false;
    }

    /// <summary>
    /// Callback from WorldMapManager during a switch. It selects the new map's kingdom, then sets
    /// the name label at once for a zero duration and a real map. Otherwise it returns a coroutine
    /// that fades the label, and MapType.Count fades it out.
    /// </summary>
    public Coroutine OnMapChange(WorldMapManager.MapType activeMapType, float transitionDuration = 0f)
    {
        KingdomManager.SetSelectedKingdom(activeMapType, true, false);

        // A zero or negative duration with a real map sets the label directly and returns null.
        if (transitionDuration <= 0 && activeMapType != WorldMapManager.MapType.Count)
        {
            CurrentMapNameLabel.TextId(string.Format("[MAPNAME_{0}]", activeMapType.ToString().ToUpperInvariant()));
        }
        else
        {
            return GWGameState.Inst.StartCoroutine(UpdateMapNameAsync(activeMapType, transitionDuration));
        }
        return null;
    }

    /// <summary>
    /// Fades the label, waits until WorldMapManager has finished its transition, then tries the
    /// location tutorials for the new map.
    /// </summary>
    private IEnumerator UpdateMapNameAsync(WorldMapManager.MapType activeMapType, float transitionDuration)
    {
        if (activeMapType == WorldMapManager.MapType.Count)
        {
            yield return HelperFunctions.FadeWidget(CurrentMapNameLabel, CurrentMapNameLabel.alpha, 0, transitionDuration);
        }
        else
        {
            CurrentMapNameLabel.TextId(string.Format("[MAPNAME_{0}]", activeMapType.ToString().ToUpperInvariant()));
            yield return HelperFunctions.FadeWidget(CurrentMapNameLabel, CurrentMapNameLabel.alpha, 1, transitionDuration);
        }
        while (WorldMapManager.Inst.IsTransitioning)
        {
            yield return null;
        }
        ShowLocationTutorials();
    }

    void MoveMapToSelectedKingdom()
    {
    }

    /// <summary>
    /// Selects the kingdom and, if the map is not already in Map mode, switches to it so the map is
    /// interactive. Returns null when the kingdom is not found.
    /// </summary>
    public MapKingdom MoveMapToKingdomID(int kingdomId, bool moveInstantly = false)
    {
        MapKingdom map = KingdomManager.SelectKingdomOnMap(kingdomId, moveInstantly, true);
        if (map != null && MapMode != MapBehavior.Map)
        {
            ChangeMode();
        }
        return map;
    }

    /// <summary>
    /// Tries tutorials in a fixed priority and stops at the first one that shows; the return value
    /// says whether one did. In UI mode it runs pending tutorials, location tutorials on touch,
    /// then the button tutorials. In Map mode it runs only the location tutorials. The UI-mode
    /// callout is the last fallback in both modes.
    /// </summary>
    bool ShowWorldTutorials()
    {
        // Quit out if there's another menu open
        if (ShowingPopup || GWGameState.Inst.UserData.Name == "unknown"
            || (DisableNextEnterTutorials && (UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.WorldMapGoToTroops)
                || !UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.WorldMapGoToGemChests))))
        {
            // This early exit returns true without showing anything, when a popup is up, the user
            // is unnamed, or the one-shot flag applies. Callers then skip offers as well.
            DisableNextEnterTutorials = false;
            return true;
        }

        bool bHandled = false;

        // Held for the duration of the calls so that a tutorial opening a menu does not fade the
        // map widgets on exit.
        StopHideUI = true;

        // The order below is the priority order, and each step runs only when nothing before it
        // has handled the arrival.
        if (MapMode == MapBehavior.UI)
        {
            if (!bHandled)
            {
                bHandled = ShowPendingTutorials();
            }

            if (!bHandled && GameController.PrimaryController.CurrentInputType == GameController.InputType.Touch)
            {
                bHandled = ShowLocationTutorials();
            }

            if (!bHandled)
            {
                bHandled = TryToShowTutorial_GoToChests();
            }

            if (!bHandled)
            {
                bHandled = TryToShowTutorial_WorldInvasion();
            }

            if (!bHandled)
            {
                bHandled = TryToShowTutorial_DailyTasks();
            }

            if (!bHandled)
            {
                bHandled = TryToShowTutorial_HeroInfo();
            }

            if (!bHandled)
            {
                bHandled = TryToShowTutorial_ClassIntro();
            }

            if (!bHandled)
            {
                bHandled = TryToShowTutorial_TreasureMap();
            }

            if (!bHandled)
            {
                bHandled = TryToShowTutorial_EventsMenu();
            }

            if (!bHandled)
            {
                bHandled = TryToShowTutorial_DungeonAndSoulforge();
            }

            if (!bHandled)
            {
                bHandled = TryToShowTutorial_Underworld();
            }
        }
        else
        {
            if (!bHandled)
            {
                bHandled = ShowLocationTutorials();
            }
        }

        // The UI-mode callout for keyboard users is the last thing tried in both modes.
        if (!bHandled)
        {
            bHandled = TryToShowTutorial_WorldUIMode();
        }

        StopHideUI = false;

        return bHandled;
    }

    /// <summary>
    /// Tutorials tied to the active map. Main runs four in order and Underworld runs only the
    /// faction unlock; other maps show nothing.
    /// </summary>
    bool ShowLocationTutorials()
    {
        WorldMapManager wmm = WorldMapManager.Inst;
        if (wmm == null)
        {
            return false;
        }

        bool bHandled = false;

        if (wmm.ActiveMap == WorldMapManager.MapType.Main)
        {
            if (!bHandled)
            {
                bHandled = TryToShowTutorial_WorldTapLocation();
            }

            if (!bHandled)
            {
                bHandled = TryToShowTutorial_WorldMoreQuests();
            }

            if (!bHandled)
            {
                bHandled = TryToShowTutorial_WorldGoldCollect();
            }

            if (!bHandled)
            {
                bHandled = TryToShowTutorial_WorldMoreKingdoms();
            }
        }
        else if (wmm.ActiveMap == WorldMapManager.MapType.Underworld)
        {
            if (!bHandled)
            {
                bHandled = TryToShowTutorial_UnlockFaction();
            }
        }

        return bHandled;
    }

    /// <summary>
    /// Walks the pending tutorial ids from user data in order and stops after the first one that
    /// shows. Unknown ids are logged and skipped.
    /// </summary>
    bool ShowPendingTutorials()
    {
        bool bHandled = false;
        int[] tutorials = UserData.PendingTutorials;
        if (tutorials == null || tutorials.Length <= 0)
        {
            return bHandled;
        }

        for (int i = 0; i < tutorials.Length; ++i)
        {
            if (bHandled)
            {
                break;
            }

            switch ((TutorialMenu.TutorialStep)tutorials[i])
            {
                case TutorialMenu.TutorialStep.WorldMapGoToMail:
                    bHandled = TryToShowTutorial_GoToMail();
                    break;
                case TutorialMenu.TutorialStep.WorldMapGoToTroops:
                    bHandled = TryToShowTutorial_GoToTroops();
                    break;
                case TutorialMenu.TutorialStep.WorldMapGoToTroopsTrait:
                    bHandled = TryToShowTutorial_Traits();
                    break;
                case TutorialMenu.TutorialStep.WorldMapGoToTroopsAscend:
                    bHandled = TryToShowTutorial_Ascension();
                    break;
                case TutorialMenu.TutorialStep.WorldMapGoToTroopsWeaponOfferPurchased:
                    // The purchased-offer step is marked complete before its weapon tutorial runs,
                    // so it is used up whether or not the tutorial shows.
                    UserData.SetTutorialComplete(TutorialMenu.TutorialStep.WorldMapGoToTroopsWeaponOfferPurchased);
                    bHandled = TryToShowTutorial_WeaponUpgrade(GWGameState.Inst.EconomyModel.WeaponUpgradeTutorialWeaponIdIfOwned);
                    break;
                case TutorialMenu.TutorialStep.WorldMapGoToTroopsWeapon:
                    bHandled = TryToShowTutorial_WeaponUpgrade(GWGameState.Inst.Features.Hero_Starting_Weapon);
                    break;
                default:
                    Debug.LogError("Could not parse " + tutorials[i] + " to a supported pending tutorial step enum");
                    break;
            }
        }
        return bHandled;
    }

    bool ShowSubMenuTutorials()
    {
        bool bHandled = false;

        if (!bHandled)
        {
            if (MinigameMenu.gameObject.activeSelf)
            {
            }
        }

        return bHandled;
    }

    /// <summary>
    /// Shows only in a level window from the free-key level up to twice it, exclusive. With a level
    /// of 5 that is 5 to 9, and only when enough gem keys are held.
    /// </summary>
    bool TryToShowTutorial_GoToChests()
    {
        if (UserData.Level >= Economy.TutorialFreeGemKeysLevel &&
            UserData.Level < Economy.TutorialFreeGemKeysLevel * 2 &&
            !UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.WorldMapGoToGemChests) &&
            UserData.KeyTypes[(int)RewardKeyType.GemKeys] >= Economy.TutorialFreeGemKeys
            )
        {
            Vector3 chestButtonPos = GetPositionOfChildRelativeToMenu(TutorialRefs.ChestButtonBackground.gameObject);
            // The horizontal anchor is offset by half the shop button's width; the troops and mail
            // tutorials use the same offset.
            float xPos = chestButtonPos.x + (TutorialRefs.ShopButtonBackground.width / 2.0f);
            float yPos = chestButtonPos.y;

            return GWMenuSuperSystem.Inst.LaunchInteractionTutorialMenu(TutorialMenu.TutorialStep.WorldMapGoToGemChests, ref TutorialRefs.ChestButton, xPos, yPos, true);
        }

        return false;
    }

    /// <summary>
    /// Shows only while the tutorial troop's progress exists and CanLevel is true.
    /// </summary>
    bool TryToShowTutorial_GoToTroops()
    {
        if (!UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.WorldMapGoToTroops))
        {
            GWTroopDataProgress progress = UserData.GetTroopProgress(GWGameState.Inst.Features.UpgradeTutorialsTroopId, false);
            if (progress != null && progress.CanLevel())
            {
                // Stores the troop id and the troop-menu step, which OnTroopsSelected passes on
                // when the troops button is pressed.
                TutorialTroopId = GWGameState.Inst.Features.UpgradeTutorialsTroopId;
                RunTutorialStep = TutorialMenu.TutorialStep.TroopMenuLevelTroopSelectTroop;

                Vector3 troopsButtonPos = GetPositionOfChildRelativeToMenu(TutorialRefs.TroopsButtonBackground.gameObject);
                float xPos = troopsButtonPos.x + (TutorialRefs.ShopButtonBackground.width / 2.0f);
                float yPos = troopsButtonPos.y;

                return GWMenuSuperSystem.Inst.LaunchInteractionTutorialMenu(TutorialMenu.TutorialStep.WorldMapGoToTroops, ref TutorialRefs.TroopsButton, xPos, yPos, true);
            }
        }

        return false;
    }

    /// <summary>
    /// Anchors at the right edge of the selected kingdom's icon and a sixth of its height lower. An
    /// icon 120 wide and 90 tall gives +60 and -15.
    /// </summary>
    Vector2 GetTutorialPositionForSelectedKingdom()
    {
        MapKingdom map = KingdomManager.SelectedKingdom;

        Vector3 missionButtonPos = GetPositionOfChildRelativeToMenu(map.gameObject);
        float xPos = missionButtonPos.x + (map.KingdomIcon.width * .5f);
        float yPos = missionButtonPos.y - map.KingdomIcon.height / 6f;
        return new Vector2(xPos, yPos);
    }

    /// <summary>
    /// Returns (-1, -1) when the kingdom is not on the map. Otherwise it offsets left and down by a
    /// sixth of the icon size.
    /// </summary>
    Vector2 GetTutorialPositionForKingdom(int kingdomId)
    {
        MapKingdom map = KingdomManager.FindMapKingdom(kingdomId);
        if (!map)
        {
            return new Vector2(-1f, -1f);
        }

        Vector3 missionButtonPos = GetPositionOfChildRelativeToMenu(map.gameObject);
        float xPos = missionButtonPos.x - map.KingdomIcon.width / 6f;
        float yPos = missionButtonPos.y - map.KingdomIcon.height / 6f;
        return new Vector2(xPos, yPos);
    }

    bool TryToShowTutorial_WorldTapLocation()
    {
        // With one kingdom owned on map 0 and the first map quest unfinished, the two tap steps
        // are marked incomplete again and the button bars are hidden.
        if (GWGameState.Inst.UserData.CountKingdomsOwned(0) == 1 && !UserData.IsFirstMapQuestComplete())
        {
            UserData.SetTutorialIncomplete(TutorialMenu.TutorialStep.WorldMapSelectBrokenSpire);
            UserData.SetTutorialIncomplete(TutorialMenu.TutorialStep.WorldMapBrokenSpireQuests);

            UIButtons.gameObject.SetActive(false);
        }
        else
        {
            UIButtons.gameObject.SetActive(true);
        }

        // The tap tutorial shows only below the free-key level and until it has been completed.
        if (!UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.WorldMapSelectBrokenSpire) &&
            UserData.Level < Economy.TutorialFreeGemKeysLevel)
        {
            Vector2 locationPos = GetTutorialPositionForSelectedKingdom();

            GameObject selectedObj = KingdomManager.SelectedKingdom.gameObject;

            // Map movement is locked until the tutorial's callback releases it.
            lockMapMovement = true;

            GWButton button = KingdomManager.SelectedKingdom;

            if (button != null)
            {
                // The current selection is saved and restored when the tutorial closes.
                GWMenuElement currentSelectedElement = SelectedElement;

                return GWMenuSuperSystem.Inst.LaunchInteractionTutorialMenu(TutorialMenu.TutorialStep.WorldMapSelectBrokenSpire, ref button, locationPos.x, locationPos.y, true, null, TutorialMenu.HorizontalAlignments.Automatic, TutorialMenu.VerticalAlignments.Below, new GameObject[] { selectedObj }, () =>
                {
                    lockMapMovement = false;
                    SelectedElement = currentSelectedElement;
                });
            }

            // Highlight fallback. The kingdom's collider is disabled while the highlight shows,
            // and the callback enables it again and unlocks the map.
            KingdomManager.SelectedKingdom.GetComponent<BoxCollider>().enabled = false;
            return GWMenuSuperSystem.Inst.LaunchHighlightTutorialMenu(TutorialMenu.TutorialStep.WorldMapSelectBrokenSpire, ref selectedObj, locationPos.x, locationPos.y, TutorialMenu.HorizontalAlignments.Automatic, TutorialMenu.VerticalAlignments.Below, () =>
            {
                KingdomManager.SelectedKingdom.GetComponent<BoxCollider>().enabled = true;
                lockMapMovement = false;
            });
        }


        return false;
    }

    /// <summary>
    /// Returns true without launching anything, hiding the button bars while exactly one kingdom is
    /// owned and the second map quest is open. This stops the later location tutorials.
    /// </summary>
    bool TryToShowTutorial_WorldMoreQuests()
    {
        if (GWGameState.Inst.UserData.CountKingdomsOwned() == 1 && !UserData.IsSecondMapQuestComplete())
        {
            UIButtons.gameObject.SetActive(false);
            return true;
        }
        else
        {
            UIButtons.gameObject.SetActive(true);
        }

        return false;
    }

    /// <summary>
    /// Shows when tribute can be collected from the current kingdom and the gold tutorial has not
    /// been completed.
    /// </summary>
    bool TryToShowTutorial_WorldGoldCollect()
    {
        if (GWGameState.Inst.UserData.CanCollectGoldFromKingdom(GWGameState.Inst.UserData.CurrentKingdomId)
              && !GWGameState.Inst.UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.WorldGoldCollect))
        {
            Vector2 locationPos = GetTutorialPositionForSelectedKingdom();

            return GWMenuSuperSystem.Inst.LaunchTutorialMenu(TutorialMenu.TutorialStep.WorldGoldCollect, locationPos.x, locationPos.y, TutorialMenu.HorizontalAlignments.Right, TutorialMenu.VerticalAlignments.Below, false, null);
        }

        return false;
    }

    bool TryToShowTutorial_WorldMoreKingdoms()
    {
        GWUserData userData = UserData;

        bool bIsConsortium = false;

        // A submit loader that did not fail and has iResult 0 sets the consortium case, which
        // replaces the quest-count condition.
        GWSubmitResultLoader consortiumSubmitLoader = GWLoaderMgr.Inst.GetLoader(typeof(GWSubmitResultLoader)) as GWSubmitResultLoader;
        if (consortiumSubmitLoader != null && !consortiumSubmitLoader.ResultsFailed && consortiumSubmitLoader.iResult == 0)
        {
            bIsConsortium = true;
        }

        // Only show this tutorial if we're in the first questline kingdom and this is the first kingdom we've completed
        if (userData.CurrentKingdomId == 3000 && userData.Level >= 8 && userData.CountKingdomsOwned() == 1 && (userData.CountQuestsDoneInKingdom(3000) >= 12 || bIsConsortium))
        {
            // Reached only in kingdom 3000 at level 8 or above with exactly one kingdom owned, and
            // with 12 quests done there or the consortium case.
            Vector2 locationPos = GetTutorialPositionForSelectedKingdom();
            return GWMenuSuperSystem.Inst.LaunchTutorialMenu(TutorialMenu.TutorialStep.WorldMoreKingdoms, locationPos.x, locationPos.y, TutorialMenu.HorizontalAlignments.Automatic, TutorialMenu.VerticalAlignments.Automatic, false, null);
        }

        return false;
    }

    bool TryToShowTutorial_UnlockFaction()
    {
        GWUserData userData = UserData;

        // CountKingdomsOwned takes a map index, so this counts kingdoms on the Underworld map. The
        // tutorial shows, centred, while that count is 0.
        if (userData.CountKingdomsOwned((int)WorldMapManager.MapType.Underworld) == 0)
        {
            return GWMenuSuperSystem.Inst.LaunchTutorialMenu(TutorialMenu.TutorialStep.FactionUnlock, 0, 0, TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Center, false, null);
        }

        return false;
    }

    bool TryToShowTutorial_TreasureMap()
    {
        GWUserData userData = UserData;

        bool isTutorialShown = false;

        if (userData.IsMiniGameAvailable(Minigame.TreasureHunt) && userData.TreasureMaps > 0)
        {
            Vector3 missionButtonPos = GetPositionOfChildRelativeToMenu(TutorialRefs.AllMinigamesButton.gameObject);
            float xPos = missionButtonPos.x;
            float yPos = missionButtonPos.y;

            isTutorialShown = GWMenuSuperSystem.Inst.LaunchTutorialMenu(TutorialMenu.TutorialStep.TreasureMapIntroUnlocked, xPos, yPos, TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Above, true, new GameController.Buttons[] { GameController.Buttons.North });

            // The step is marked complete here as soon as the tutorial shows.
            if (isTutorialShown)
            {
                userData.SetTutorialComplete(TutorialMenu.TutorialStep.TreasureMapIntroUnlocked);
            }
        }

        return isTutorialShown;
    }

    /// <summary>
    /// Keyboard users only. When it closes, ShowPostMapUIChangeTutorials may show a location
    /// tutorial or, failing that, the daily tasks one.
    /// </summary>
    bool TryToShowTutorial_WorldUIMode()
    {
        if (!GWGameState.Inst.UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.WorldUIMode) && GameController.PrimaryController.CurrentInputType == GameController.InputType.Keyboard)
        {
            Vector3 missionButtonPos = GetPositionOfChildRelativeToMenu(TutorialRefs.UIModeCallout.gameObject);
            // Anchored 200 to the right of and 10 below the mode callout.
            missionButtonPos.x += 200;
            missionButtonPos.y -= 10;

            return GWMenuSuperSystem.Inst.LaunchTutorialMenu(TutorialMenu.TutorialStep.WorldUIMode, missionButtonPos.x, missionButtonPos.y, TutorialMenu.HorizontalAlignments.Right, TutorialMenu.VerticalAlignments.Automatic, true, new GameController.Buttons[] { GameController.Buttons.North }, () =>
            {
                ShowPostMapUIChangeTutorials();
            });
        }

        return false;
    }

    /// <summary>
    /// Chained after the UI-mode tutorial closes, with location tutorials first and daily tasks as
    /// the fallback.
    /// </summary>
    void ShowPostMapUIChangeTutorials()
    {
        bool bShowingTutorial = ShowLocationTutorials();
        if (!bShowingTutorial)
        {
            TryToShowTutorial_DailyTasks();
        }
    }

    /// <summary>
    /// Requires the second map quest to be complete. The anchor sits at the right edge of the
    /// daily-tasks button.
    /// </summary>
    bool TryToShowTutorial_DailyTasks()
    {
        if (UserData.IsSecondMapQuestComplete() && !UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.DailyTasks))
        {
            Vector3 missionButtonPos = GetPositionOfChildRelativeToMenu(TutorialRefs.DailyTasksButtonBackground.gameObject);
            missionButtonPos.x += TutorialRefs.DailyTasksButtonBackground.width;

            return GWMenuSuperSystem.Inst.LaunchTutorialMenu(TutorialMenu.TutorialStep.DailyTasks, missionButtonPos.x, missionButtonPos.y, TutorialMenu.HorizontalAlignments.Right, TutorialMenu.VerticalAlignments.Below, true, new GameController.Buttons[] { GameController.Buttons.North, GameController.Buttons.RightBumper });
        }
        return false;
    }

    bool TryToShowTutorial_WorldInvasion()
    {
        // Shown from the PvP unlock level up to level 19, until completed.
        if (UserData.Level >= GWGameState.Inst.Features.PvPUnlockLevel && UserData.Level < 20 && !UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.WorldInvasion))
        {
            Vector3 missionButtonPos = GetPositionOfChildRelativeToMenu(TutorialRefs.PvPButtonBackground.gameObject);

            return GWMenuSuperSystem.Inst.LaunchTutorialMenu(TutorialMenu.TutorialStep.WorldInvasion, missionButtonPos.x, missionButtonPos.y, TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Above, true, new GameController.Buttons[] { GameController.Buttons.North });
        }
        return false;
    }

    /// <summary>
    /// Requires at least one class. It sets the troop-menu step that OnTroopsSelected passes on.
    /// </summary>
    bool TryToShowTutorial_ClassIntro()
    {
        GWUserData userData = GWGameState.Inst.UserData;

        if (!userData.HasCompletedTutorial(TutorialMenu.TutorialStep.WorldMapGoToTroopsClass)
            && userData.ClassData != null && userData.ClassData.Count > 0)
        {
            RunTutorialStep = TutorialMenu.TutorialStep.TroopsMenuClassGoToTab;

            Vector3 troopsButtonPos = GetPositionOfChildRelativeToMenu(TutorialRefs.TroopsButtonBackground.gameObject);
            troopsButtonPos.x += TutorialRefs.ShopButtonBackground.width / 2.0f;

            return GWMenuSuperSystem.Inst.LaunchInteractionTutorialMenu(TutorialMenu.TutorialStep.WorldMapGoToTroopsClass, ref TutorialRefs.TroopsButton, troopsButtonPos.x, troopsButtonPos.y, true);
        }

        return false;
    }

    /// <summary>
    /// The only condition checked here is a level of 12 or more.
    /// </summary>
    bool TryToShowTutorial_HeroInfo()
    {
        if (UserData.Level >= 12)
        {
            Vector3 missionButtonPos = GetPositionOfChildRelativeToMenu(TutorialRefs.HeroClassButtonBackground.gameObject);

            return GWMenuSuperSystem.Inst.LaunchTutorialMenu(TutorialMenu.TutorialStep.HeroInfo, missionButtonPos.x, missionButtonPos.y, TutorialMenu.HorizontalAlignments.Right, TutorialMenu.VerticalAlignments.Below, true, new GameController.Buttons[] { GameController.Buttons.North });
        }

        return false;
    }

    bool TryToShowTutorial_EventsMenu()
    {
        GWUserData userData = UserData;

        bool isTutorialShown = false;

        if (userData.Level >= GWGameState.Inst.EconomyModel.EventMenuTutorial_ShowLevel)
        {
            Vector3 eventsButtonPos = GetPositionOfChildRelativeToMenu(TutorialRefs.EventButtonBackground.gameObject);
            // Anchored 150 to the left of the events button, and marked complete once shown.
            float xPos = eventsButtonPos.x - 150;
            float yPos = eventsButtonPos.y;

            isTutorialShown = GWMenuSuperSystem.Inst.LaunchTutorialMenu(TutorialMenu.TutorialStep.EventMenuIntro, xPos, yPos, new GameController.Buttons[] { GameController.Buttons.North }, true);

            if (isTutorialShown)
            {
                userData.SetTutorialComplete(TutorialMenu.TutorialStep.EventMenuIntro);
            }
        }

        return isTutorialShown;
    }

    /// <summary>
    /// Quest ids checked by TryToShowTutorial_DungeonAndSoulforge.
    /// </summary>
    public const int UNLOCK_SOULFORGE_QUEST_LINE = 9392;
    public const int UNLOCK_DUNGEON_QUEST_LINE = 9393;

    /// <summary>
    /// At most one of three messages shows per call, checked in order. Each needs its location
    /// unlocked, its unlock quest open and its step not yet completed. The third shows when the
    /// Soulforge minigame is available but the Dungeon minigame is not.
    /// </summary>
    bool TryToShowTutorial_DungeonAndSoulforge()
    {
        GWUserData userData = UserData;
        if (userData == null)
        {
            return false;
        }

        bool isTutorialShown = false;
        int soulforgeKingdomId = 3021;
        int dungeonKingdomId = 3024;

        // Let the user know about the soulforge and dungeon for unlocking new quests
        if (userData.GetKingdomStatus(dungeonKingdomId) >= KingdomStatus.Unlocked && !userData.IsQuestCompleted(UNLOCK_DUNGEON_QUEST_LINE)
            && !userData.HasCompletedTutorial(TutorialMenu.TutorialStep.DungeonToBeUnlocked))
        {
            // Anchored to the dungeon kingdom, or at (-1, -1) if it is not on the map.
            Vector2 locationPos = GetTutorialPositionForKingdom(dungeonKingdomId);
            isTutorialShown = GWMenuSuperSystem.Inst.LaunchTutorialMenu(TutorialMenu.TutorialStep.DungeonToBeUnlocked, locationPos.x, locationPos.y, null, true);

            if (isTutorialShown)
            {
                userData.SetTutorialComplete(TutorialMenu.TutorialStep.DungeonToBeUnlocked);
            }
        }
        else if (userData.GetKingdomStatus(soulforgeKingdomId) >= KingdomStatus.Unlocked && !userData.IsQuestCompleted(UNLOCK_SOULFORGE_QUEST_LINE)
                 && !userData.HasCompletedTutorial(TutorialMenu.TutorialStep.SoulforgeToBeUnlocked))
        {
            Vector2 locationPos = GetTutorialPositionForKingdom(soulforgeKingdomId);
            isTutorialShown = GWMenuSuperSystem.Inst.LaunchTutorialMenu(TutorialMenu.TutorialStep.SoulforgeToBeUnlocked, locationPos.x, locationPos.y, null, true);

            if (isTutorialShown)
            {
                userData.SetTutorialComplete(TutorialMenu.TutorialStep.SoulforgeToBeUnlocked);
            }
        }
        // Let the user know that they've unlocked the soulforge mode
        else if (userData.IsMiniGameAvailable(Minigame.Soulforge)
                 && !userData.IsMiniGameAvailable(Minigame.Dungeon)
                 && userData.GetKingdomStatus(dungeonKingdomId) >= KingdomStatus.Unlocked
                 && !userData.HasCompletedTutorial(TutorialMenu.TutorialStep.SoulforgeUnlockedDungeonNotUnlocked))
        {
            Vector2 locationPos = GetTutorialPositionForKingdom(dungeonKingdomId);
            isTutorialShown = GWMenuSuperSystem.Inst.LaunchTutorialMenu(TutorialMenu.TutorialStep.SoulforgeUnlockedDungeonNotUnlocked, locationPos.x, locationPos.y, null, true);

            if (isTutorialShown)
            {
                userData.SetTutorialComplete(TutorialMenu.TutorialStep.SoulforgeUnlockedDungeonNotUnlocked);
            }
        }

        return isTutorialShown;
    }

    /// <summary>
    /// Shows whenever the Underworld map is unlocked, anchored 20 above the map-change button.
    /// </summary>
    bool TryToShowTutorial_Underworld()
    {
        if (UserData.IsMapUnlocked(WorldMapManager.MapType.Underworld))
        {
            Vector3 missionButtonPos = GetPositionOfChildRelativeToMenu(TutorialRefs.MapChangeButtonBackground.gameObject);
            missionButtonPos.y += 20;

            return GWMenuSuperSystem.Inst.LaunchTutorialMenu(TutorialMenu.TutorialStep.Underworld, missionButtonPos.x, missionButtonPos.y, TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Above, true, new GameController.Buttons[] { GameController.Buttons.North });
        }

        return false;
    }

    bool TryToShowTutorial_Traits()
    {
        if (UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.WorldMapGoToTroopsTrait))
        {
            return false;
        }

        // Needs only the tutorial troop's progress to exist. Unlike GoToTroops it does not require
        // CanLevel.
        GWTroopDataProgress progress = UserData.GetTroopProgress(GWGameState.Inst.Features.UpgradeTutorialsTroopId, false);
        if (progress == null)
        {
            return false;
        }

        TutorialTroopId = GWGameState.Inst.Features.UpgradeTutorialsTroopId;
        RunTutorialStep = TutorialMenu.TutorialStep.TroopMenuTraitTroopSelectTroop;

        Vector3 troopsButtonPos = GetPositionOfChildRelativeToMenu(TutorialRefs.TroopsButtonBackground.gameObject);
        float xPos = troopsButtonPos.x + (TutorialRefs.ShopButtonBackground.width / 2.0f);
        float yPos = troopsButtonPos.y;

        return GWMenuSuperSystem.Inst.LaunchInteractionTutorialMenu(TutorialMenu.TutorialStep.WorldMapGoToTroopsTrait, ref TutorialRefs.TroopsButton, xPos, yPos, true);
    }

    /// <summary>
    /// Same flow as the traits tutorial, with the ascend step handed on to the troops menu.
    /// </summary>
    bool TryToShowTutorial_Ascension()
    {
        if (UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.WorldMapGoToTroopsAscend))
        {
            return false;
        }

        GWTroopDataProgress progress = UserData.GetTroopProgress(GWGameState.Inst.Features.UpgradeTutorialsTroopId, false);
        if (progress == null)
        {
            return false;
        }

        TutorialTroopId = GWGameState.Inst.Features.UpgradeTutorialsTroopId;
        RunTutorialStep = TutorialMenu.TutorialStep.TroopMenuAscendTroopSelectTroop;

        Vector3 troopsButtonPos = GetPositionOfChildRelativeToMenu(TutorialRefs.TroopsButtonBackground.gameObject);
        float xPos = troopsButtonPos.x + (TutorialRefs.ShopButtonBackground.width / 2.0f);
        float yPos = troopsButtonPos.y;

        return GWMenuSuperSystem.Inst.LaunchInteractionTutorialMenu(TutorialMenu.TutorialStep.WorldMapGoToTroopsAscend, ref TutorialRefs.TroopsButton, xPos, yPos, true);
    }

    /// <summary>
    /// Picks a weapon to level for the tutorial and points the player at the troops button. With no
    /// weapon given it tries the last selected team's weapon, then the first qualifying team
    /// weapon, then owned weapons from the end of the list. A given weapon is dropped if it is not
    /// owned. A weapon qualifies when it can level, is at level 0 and is not doomed.
    /// </summary>
    bool TryToShowTutorial_WeaponUpgrade(int levelWeapon = -1)
    {
        if (UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.WorldMapGoToTroopsWeapon))
        {
            return false;
        }

        int[] ownedWeapons = UserData.WeaponsOwned;

        // If we don't have a specific weapon to level up, find some other cool one to level
        if (levelWeapon == -1)
        {
            // Select one that's already equipped on the last selected team, that we want them to focus on
            Team firstTeam = (UserData.Teams.Length > UserData.LastSelectedTeam && UserData.LastSelectedTeam >= 0) ? UserData.Teams[UserData.LastSelectedTeam] : null;
            // The last selected team is used only when its index is within the Teams array.
            if (firstTeam != null)
            {
                int weaponId = firstTeam.GetWeapon();
                // Team weapons must also have an id from 1000 up to 5999.
                if (weaponId >= 1000 &&
                    weaponId < 6000 &&
                    UserData.CanWeaponLevel(weaponId) &&
                    UserData.GetWeaponLevel(weaponId) == 0)
                {
                    Weapon weapon = GWGameState.Inst.WorldData.GetWeapon(weaponId);
                    if (weapon != null && !weapon.IsDoomedWeapon())
                    {
                        levelWeapon = weaponId;
                    }
                }
            }

            if (levelWeapon == -1)
            {
                // Select one that's already equipped on a team, that we want them to focus on
                for (int i = 0; i < UserData.Teams.Length; ++i)
                {
                    int weaponId = UserData.Teams[i].GetWeapon();
                    if (weaponId >= 1000 &&
                        weaponId < 6000 &&
                        UserData.CanWeaponLevel(weaponId) &&
                        UserData.GetWeaponLevel(weaponId) == 0)
                    {
                        Weapon weapon = GWGameState.Inst.WorldData.GetWeapon(weaponId);
                        if (weapon != null && !weapon.IsDoomedWeapon())
                        {
                            levelWeapon = weaponId;
                            break;
                        }
                    }
                }
            }

            // Find a weapon to level
            if (levelWeapon == -1)
            {
                // Owned weapons are searched from the end of the list, so later entries win.
                for (int i = ownedWeapons.Length - 1; i >= 0; --i)
                {
                    if (UserData.CanWeaponLevel(ownedWeapons[i]) && UserData.GetWeaponLevel(ownedWeapons[i]) == 0)
                    {
                        Weapon weapon = GWGameState.Inst.WorldData.GetWeapon(ownedWeapons[i]);
                        if (weapon != null && !weapon.IsDoomedWeapon())
                        {
                            levelWeapon = ownedWeapons[i];
                            break;
                        }
                    }
                }
            }
        }
        else
        {
            // Make sure we own the weapon
            if (Array.FindIndex(ownedWeapons, delegate (int weaponId) { return (weaponId == levelWeapon); }) < 0)
            {
                // A requested weapon that is not owned becomes -1, so nothing launches.
                levelWeapon = -1;
            }
        }

        // Any result of 1000 or more launches; a failed search leaves -1, which does not. The
        // troops menu then opens in Weapons mode with that weapon preselected.
        if (levelWeapon >= 1000)
        {
            TutorialTroopId = levelWeapon;
            RunTutorialStep = TutorialMenu.TutorialStep.TroopMenuWeaponUpgradeSelect;
            TroopCollectionStartingUIMode = TroopCollectionMenu.UIModes.Weapons;

            Vector3 troopsButtonPos = GetPositionOfChildRelativeToMenu(TutorialRefs.TroopsButtonBackground.gameObject);
            float xPos = troopsButtonPos.x + (TutorialRefs.ShopButtonBackground.width / 2.0f);
            float yPos = troopsButtonPos.y;

            return GWMenuSuperSystem.Inst.LaunchInteractionTutorialMenu(TutorialMenu.TutorialStep.WorldMapGoToTroopsWeapon, ref TutorialRefs.TroopsButton, xPos, yPos, true);
        }

        return false;
    }

    /// <summary>
    /// Shows while there is new mail and the step is not yet completed.
    /// </summary>
    bool TryToShowTutorial_GoToMail()
    {
        if (UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.WorldMapGoToMail))
        {
            return false;
        }

        if (UserData.HasNewMail)
        {
            Vector3 missionButtonPos = GetPositionOfChildRelativeToMenu(TutorialRefs.MailButtonBackground.gameObject);
            float xPos = missionButtonPos.x + (TutorialRefs.ShopButtonBackground.width / 2.0f);
            float yPos = missionButtonPos.y;

            return GWMenuSuperSystem.Inst.LaunchInteractionTutorialMenu(TutorialMenu.TutorialStep.WorldMapGoToMail, ref TutorialRefs.MailButton, xPos, yPos, true);
        }

        return false;
    }

    /// <summary>
    /// Always reports the event as handled. North toggles between UI and Map in either mode, and
    /// the bumpers collapse, open or expand the task panel once the second map quest is done. The
    /// remaining handling depends on MapMode.
    /// </summary>
    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        //stop all input while changing maps
        if (LockKingdomInput)
        {
            // While a kingdom selection runs, all input is swallowed.
            return true;
        }

        if (controllerEvent.Button == GameController.Buttons.North)
        {
            ChangeMode();
        }

        if (controllerEvent.Button == GameController.Buttons.LeftBumper || controllerEvent.Button == GameController.Buttons.RightBumper)
        {
            if (UserData != null && UserData.IsSecondMapQuestComplete())
            {
                if (controllerEvent.Button == GameController.Buttons.LeftBumper)
                {
                    if (TaskMenuState == TaskUIState.Small)
                    {
                        CollapseTaskMenu();
                    }
                }
                else
                {
                    if (TaskMenuState == TaskUIState.Collapsed)
                    {
                        ShowSmallTasksMenu();
                    }
                    else if (TaskMenuState == TaskUIState.Small)
                    {
                        ShowTaskDetailsMenu();
                    }
                }
            }
        }

        // In UI mode, input is swallowed while any loading screen is counted.
        if (MapMode == MapBehavior.UI)
        {
            if (GWMenuSuperSystem.Inst.LoadingScreenUsageCounter > 0)
            {
                return true;
            }

            // Back closes the open submenu and returns selection to its button. With no submenu
            // open, only Escape quits.
            if (controllerEvent.IsBackButton)
            {
                SubMenuData data = GetActiveSubMenu();

                if (data != null)
                {
                    CloseSubMenu(data.Menu.gameObject, data.Button, 0.1f);
                }
                else if (controllerEvent.Button == GameController.Buttons.KeyboardEscape)
                {
                    GWMaster.QuitApplication();
                }
            }
            else if (controllerEvent.Button == GameController.Buttons.DPadUp)
            {
                // Before moving up, the target's down link is pointed at the current element, so
                // pressing down returns to it.
                GWMenuElement nextSelectedElement = SelectedElement.LinkUp;
                if (nextSelectedElement != null)
                {
                    nextSelectedElement.LinkDown = SelectedElement;
                }

                base.OnControllerEvent(controllerEvent);
            }
            else
            {
                base.OnControllerEvent(controllerEvent);
            }
        }
        else if (MapMode == MapBehavior.Map)
        {
            // In Map mode the kingdom manager receives the event.
            KingdomManager.OnControllerEvent(controllerEvent);
        }
        return true;
    }

    public void CloseActiveSubMenu(bool instantly)
    {
        SubMenuData data = GetActiveSubMenu();
        if (data != null)
        {
            // An instant close uses a duration of 0, which skips the scale animation.
            CloseSubMenu(data.Menu.gameObject, data.Button, instantly ? 0 : 0.1f);
        }
    }

    public void BtnCloseSubMenu(GameObject subMenu, GWMenuElement onFinishSelectedElement)
    {
        CloseSubMenu(subMenu, onFinishSelectedElement, 0.1f);
    }

    public void CloseSubMenu(GameObject subMenu, GWMenuElement onFinishSelectedElement, float duration = .1f)
    {
        StartCoroutine(ShowCloseSubMenuAsync(subMenu, false, duration, onFinishSelectedElement));
    }

    /// <summary>
    /// Opening the submenu that is already active closes it instead, because show is false in that
    /// case.
    /// </summary>
    public void OpenSubMenu(GWMenu subMenu)
    {
        SoundManager.Inst.PlayByPath(MenuSystem.ButtonDownSound);
        SubMenuData activeData = GetActiveSubMenu();
        StartCoroutine(ShowCloseSubMenuAsync(subMenu.gameObject, (activeData == null || activeData.Menu != subMenu), 0.1f, subMenu.InitialSelectedElement, () =>
        {
            ShowSubMenuTutorials();
        }));
    }

    /// <summary>
    /// Hides the active submenu first, so only one is open at a time. With a positive duration,
    /// selection is cleared while the menu scales from 0 to 1 to show or from 1 to 0 to hide.
    /// Afterwards the active state and the final selection are set and OnFinish is called.
    /// </summary>
    private IEnumerator ShowCloseSubMenuAsync(GameObject popupMenu, bool show, float duration, GWMenuElement onFinishSelectedElement, Action OnFinish = null)
    {
        SubMenuData activeData = GetActiveSubMenu();
        if (activeData != null)
        {
            activeData.Menu.gameObject.SetActive(false);
        }

        if (duration > 0)
        {
            SelectedElement = null;
            popupMenu.SetActive(true);
            float startScale = (show) ? 0 : 1;
            float endScale = (show) ? 1 : 0;
            popupMenu.transform.localScale = new Vector3(startScale, startScale);
            iTween.ScaleTo(popupMenu, iTween.Hash("islocal", true,
                                                  "x", endScale,
                                                  "y", endScale,
                                                  "time", duration,
                                                  "easetype", iTween.EaseType.easeOutCubic));
            yield return new WaitForSeconds(duration);
        }
        // Runs for both durations. With 0 the menu switches at once with no scale change.
        popupMenu.SetActive(show);
        SelectedElement = onFinishSelectedElement;

        if (OnFinish != null)
        {
            OnFinish();
        }
    }

    public void OnGuildChoiceSelected()
    {
        if (!GWGameState.Inst.UserData.IsInGuild)
        {
            GWMenuSuperSystem.Inst.LaunchGuildNoneMenu();
        }
        else
        {
            GWMenuSuperSystem.Inst.LaunchGuildPopupMenu();
        }
    }

    public void OnGlorySelected()
    {
        // In Map mode with keyboard input, this handler and the ones below ignore the click; that
        // is the case in which MoveUIButtons slides the bars off screen.
        if (MapMode != MapBehavior.UI && GameController.PrimaryController.CurrentInputType == GameController.InputType.Keyboard)
        {
            return;
        }

        MessageDialog.ShowMessage("[BUYGLORY1]", "[BUYGLORY2]", "[OK]");
        SoundManager.Inst.PlayByPath(MenuSystem.ButtonDownSound);
    }

    public void OnGoldSelected()
    {
        if (MapMode != MapBehavior.UI && GameController.PrimaryController.CurrentInputType == GameController.InputType.Keyboard)
        {
            return;
        }

        GWMenuSuperSystem.Inst.LaunchStore(GWShopData.Tabs.Gold);
        SoundManager.Inst.PlayByPath(MenuSystem.ButtonDownSound);
    }

    public void OnGemsSelected()
    {
        if (MapMode != MapBehavior.UI && GameController.PrimaryController.CurrentInputType == GameController.InputType.Keyboard)
        {
            return;
        }

        GWMenuSuperSystem.Inst.LaunchStore(GWShopData.Tabs.Gems);
        SoundManager.Inst.PlayByPath(MenuSystem.ButtonDownSound);
    }

    public void OnChatSelected()
    {
        if (MapMode != MapBehavior.UI && GameController.PrimaryController.CurrentInputType == GameController.InputType.Keyboard)
        {
            return;
        }

        GWMenuSuperSystem.Inst.LaunchChatMenu();
        SoundManager.Inst.PlayByPath(MenuSystem.ButtonDownSound);
    }

    public void OnMailSelected()
    {
        if (MapMode != MapBehavior.UI && GameController.PrimaryController.CurrentInputType == GameController.InputType.Keyboard)
        {
            return;
        }

        GWMenuSuperSystem.Inst.LaunchMailMenu();
        SoundManager.Inst.PlayByPath(MenuSystem.ButtonDownSound);
    }

    public void OnShopSelected()
    {
        if (MapMode != MapBehavior.UI && GameController.PrimaryController.CurrentInputType == GameController.InputType.Keyboard)
        {
            return;
        }

        // Shows the unavailable message while shop data has not loaded. MonitorShopStatus keeps
        // retrying the load.
        if (GWShopDataMgr.Inst.ShopDatas == null)
        {
            MessageDialog.ShowMessage("[ERROR]", "[SHOP_UNAVAILABLE]", "[OK]");
        }
        else
        {
            GWMenuSuperSystem.Inst.LaunchStore(GWShopData.Tabs.Gems);
        }

        SoundManager.Inst.PlayByPath(MenuSystem.ButtonDownSound);
    }

    public void OnTroopsSelected()
    {
        if (MapMode != MapBehavior.UI && GameController.PrimaryController.CurrentInputType == GameController.InputType.Keyboard)
        {
            return;
        }

        // Passes the tutorial parameters on and then clears them, so a later press opens the plain
        // troops view.
        GWMenuSuperSystem.Inst.LaunchTroopsMenu(TroopCollectionStartingUIMode, TutorialTroopId, false, -1, "All", -1, null, false, RunTutorialStep, -1);
        SoundManager.Inst.PlayByPath(MenuSystem.ButtonDownSound);

        TutorialTroopId = -1;
        RunTutorialStep = TutorialMenu.TutorialStep.Unset;
        TroopCollectionStartingUIMode = TroopCollectionMenu.UIModes.Troops;
    }

    public void OnChestsSelected()
    {
        if (MapMode != MapBehavior.UI && GameController.PrimaryController.CurrentInputType == GameController.InputType.Keyboard)
        {
            return;
        }

        // The gem keys menu opens only in the chest tutorial's level window, after that tutorial
        // and before the open-chest one, with enough gem keys. In every other case the gold keys
        // menu opens.
        if (UserData.Level >= Economy.TutorialFreeGemKeysLevel &&
            UserData.Level < Economy.TutorialFreeGemKeysLevel * 2 &&
            UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.WorldMapGoToGemChests) &&
            !UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.GemChestsOpen) &&
            UserData.KeyTypes[(int)RewardKeyType.GemKeys] >= Economy.TutorialFreeGemKeys
            )
        {

            GWMenuSuperSystem.Inst.LaunchKeysMenu(RewardKeyType.GemKeys);
        }
        else
        {
            GWMenuSuperSystem.Inst.LaunchKeysMenu(RewardKeyType.GoldKeys);
        }

        SoundManager.Inst.PlayByPath(MenuSystem.ButtonDownSound);
    }

    public void OnPvPSelected()
    {
        if (MapMode != MapBehavior.UI && GameController.PrimaryController.CurrentInputType == GameController.InputType.Keyboard)
        {
            return;
        }

        GWMenuSuperSystem.Inst.LaunchPvPMenu(PvPv2Menu.PvPTabs.Ranked);
        SoundManager.Inst.PlayByPath(MenuSystem.ButtonDownSound);
    }

    public void OnMinigameSelected()
    {
        GWMenuSuperSystem.Inst.LaunchChoiceMenu(BaseChoiceMenu.MenuType.Minigames);
    }

    public void OnOffersSelected()
    {
        GWMenuSuperSystem.Inst.LaunchOffersMenu(OffersMenu.TabTypes.BundlePacks);
    }

    public void OnCalendarSelected()
    {
        if (GWGameState.Inst.DailyLoginCalendarData == null || GWGameState.Inst.DailyLoginCalendarData.Length == 0)
        {
            return;
        }

        MenuSystem.PushMenu(LoginCalendarMenuPrefab, null, false, false, new LoginCalendarMenu.InitData(GWGameState.Inst.DailyLoginCalendarData));
    }

    public void OnEventsSelected()
    {
        GWMenuSuperSystem.Inst.LaunchEventMenu(EventsMenu.TabTypes.News);
    }

    public void OnSettingsSelected()
    {
        GWMenuSuperSystem.Inst.TryLaunchSettingsMenu(false, SettingsMenu.TabType.General);
    }

    /// <summary>
    /// When the platform user manager is initialised and logged in, the achievement menu opens.
    /// Otherwise it logs out if logged in, or logs in if not, each behind a loading screen.
    /// </summary>
    public void OnGooglePlaySelected()
    {
        PlatformIndependent.UserManager userMan = PlatformIndependent.UserManager.Inst;
        PlatformIndependent.AchievementManager achievementMan = PlatformIndependent.AchievementManager.Inst;
        if (userMan != null)
        {
            if (userMan.IsInitialised && userMan.LoggedIn)
            {
                if (achievementMan != null)
                {
                    achievementMan.ShowAchievementMenu();
                }
            }
            else if (userMan != null)
            {
                if (userMan.LoggedIn)
                {
                    DoWithLoadingScreen(StartCoroutine(GooglePlayLogOutUserAsync(userMan)));
                }
                else
                {
                    DoWithLoadingScreen(StartCoroutine(GooglePlayLoginUserAsync(userMan)));
                }
            }
        }
    }

    /// <summary>
    /// Waits up to PlatformManager.TimeOutTime seconds of frame time for LoggedIn, then shows a
    /// timeout error and stops waiting.
    /// </summary>
    protected IEnumerator GooglePlayLoginUserAsync(PlatformIndependent.UserManager userManager = null)
    {
        if (userManager == null)
        {
            userManager = PlatformIndependent.UserManager.Inst;
        }

        if (userManager == null)
        {
            yield break;
        }

        yield return userManager.OnLogIn(false);

        float timer = PlatformIndependent.PlatformManager.TimeOutTime;
        while (!userManager.LoggedIn)
        {
            yield return null;

            timer -= Time.deltaTime;
            if (timer < 0)
            {
                MessageDialog.ShowError("[GOOGLE_PLAY]", "[CONNECTION_TIMEOUT]", "[OK]");
                break;
            }
        }
    }

    /// <summary>
    /// Requests logout, then waits waitDuration seconds, which holds the caller's loading screen
    /// that long.
    /// </summary>
    protected IEnumerator GooglePlayLogOutUserAsync(PlatformIndependent.UserManager userManager = null, float waitDuration = 1f)
    {
        if (userManager == null)
        {
            userManager = PlatformIndependent.UserManager.Inst;
        }

        if (userManager == null)
        {
            yield break;
        }

        userManager.OnLogOut();
        yield return new WaitForSeconds(waitDuration);
    }

    /// <summary>
    /// These three only set the state; the TaskMenuState setter does the animating.
    /// </summary>
    public void ShowTaskDetailsMenu()
    {
        TaskMenuState = TaskUIState.Full;
    }

    public void CollapseTaskMenu()
    {
        TaskMenuState = TaskUIState.Collapsed;
    }

    public void ShowSmallTasksMenu()
    {
        TaskMenuState = TaskUIState.Small;
    }

    public void OnBonusesSelected()
    {
        // Keeps the map widgets visible when the bonus menu is pushed over the map.
        StopHideUI = true;
        GWMenuSuperSystem.Inst.LaunchBonusMenu();
    }

    public void LaunchHeroProfileMenu()
    {
        GWMenuSuperSystem.Inst.LaunchHeroProfileMenu(UserData.Id, null, false);
    }

    /// <summary>
    /// If tribute is ready at home the button collects it. Otherwise it moves to the next map.
    /// </summary>
    public void OnLocationChangeSelected()
    {
        if (UserData.CanCollectGoldFromKingdom(UserData.HomeKingdomId))
        {
            StartCoroutine(CollectGoldAsync());
        }
        else
        {
            ChangeMapLocationDirection(1);
        }
    }

    /// <summary>
    /// Stamps the collection time and remembers the honor rank from before collecting. It then
    /// loads under a loading screen and passes the old rank to the tribute menu, so that menu can
    /// compare ranks.
    /// </summary>
    protected IEnumerator CollectGoldAsync()
    {
        GWGameState.Inst.LastKingdomCollectionTime = GWGameState.Inst.CurrentServerTime;
        int previousHonorRank = GWGameState.Inst.UserData.HonorRank;
        GWCollectGoldLoader collectLoader = GWLoaderMgr.Inst.GetLoader(typeof(GWCollectGoldLoader)) as GWCollectGoldLoader;
        yield return GWMenuSuperSystem.Inst.DoWithLoadingScreen(collectLoader.Load());

        yield return MenuSystem.PushMenu(TributeMenuPrefab, null, false, false, new TributeMenu.InitData(previousHonorRank));

        // Runs after the tribute menu push completes, so the notification reflects the collected
        // state.
        UpdateTributeNotification();
    }

    /// <summary>
    /// The Full and Disabled states are left unchanged.
    /// </summary>
    public void ToggleTaskMenuDisplay()
    {
        if (TaskMenuState == TaskUIState.Small)
        {
            CollapseTaskMenu();
        }
        else if (TaskMenuState == TaskUIState.Collapsed)
        {
            ShowSmallTasksMenu();
        }
    }

    public void OnHeroSelected()
    {
        GWMenuSuperSystem.Inst.TryLaunchHeroMenu(HeroMenu.HeroTabs.Skills);
    }

    /// <summary>
    /// Tweens the panel to x 0 to show it, or to TaskMenuOffset to hide it, over duration seconds.
    /// Showing uses ease-out and hiding uses ease-in.
    /// </summary>
    public void ShowTaskMenu(bool showUI, bool showCallout = true, float duration = 0.50f)
    {
        // Have to keep the taskmenu bookmark button open on the world map
        DailyTaskButton.EnableKeepButtonOpen(showUI);

        // only used by controller supported platforms
        if (showUI)
        {
            // Trigger an animation of the TaskMenu showing up
            iTween.MoveTo(TaskMenu.gameObject, iTween.Hash("isLocal", true, "x", 0, "time", duration, "easetype", iTween.EaseType.easeOutQuint));

            if (TaskMenu.TaskNotificationGroup != null)
            {
                // Showing the panel also hides its notification group.
                TaskMenu.TaskNotificationGroup.SetActive(false);
            }
        }
        else
        {
            iTween.MoveTo(TaskMenu.gameObject, iTween.Hash("isLocal", true, "x", TaskMenuOffset, "time", duration, "easetype", iTween.EaseType.easeInQuint));
        }
    }

    /// <summary>
    /// Any nonzero dialog result posts the current post through GWFacebook.
    /// </summary>
    void OnFacebookDialogResult(int results)
    {
        if (results != 0)
        {
            GWFacebook.Inst.PostCurrentPost();
        }
    }

    /// <summary>
    /// Leaving UI mode hides any open submenu and selects its button. RefreshUIMode can still
    /// override the chosen mode.
    /// </summary>
    void ChangeMode()
    {
        if (MapMode == MapBehavior.UI)
        {
            SubMenuData activeData = GetActiveSubMenu();
            if (activeData != null)
            {
                activeData.Menu.gameObject.SetActive(false);
                SelectedElement = activeData.Button;
            }

            MapMode = MapBehavior.Map;
        }
        else
        {
            MapMode = MapBehavior.UI;
        }
        RefreshUIMode(MapMode);
    }

    void RefreshUIMode(MapBehavior behaviorMode)
    {
        // UI layout applies when UI is requested or input is touch, and only once both the first
        // and second map quests are complete. Otherwise Map layout is forced, so a touch user
        // before the second quest stays in Map mode.
        if ((behaviorMode == MapBehavior.UI || GameController.PrimaryController.CurrentInputType == GameController.InputType.Touch)
            && UserData.IsFirstMapQuestComplete() && UserData.IsSecondMapQuestComplete())
        {
            MapMode = MapBehavior.UI;
            MapFill.gameObject.SetActive(true);
            KingdomManager.SetSelectedHighlightActive(false);
            NavigationButton.TextId("[MAP_CONTROL_MAP]");
            MoveUIButtons(true);
        }
        else
        {
            MapMode = MapBehavior.Map;
            MapFill.gameObject.SetActive(false);
            KingdomManager.SetSelectedHighlightActive(true);
            NavigationButton.TextId("[MAP_CONTROL_BUTTONS]");
            MoveUIButtons(false);
        }
    }

    /// <summary>
    /// Slides the bars back to 0 when onScreen is true. Moving them off screen happens only with
    /// keyboard input; other input types leave the bars in place.
    /// </summary>
    void MoveUIButtons(bool onScreen, float duration = 0.35f)
    {
        if (onScreen)
        {
            iTween.MoveTo(TopButtons.gameObject, iTween.Hash("islocal", true, "y", 0, "time", duration, "easetype", iTween.EaseType.easeOutQuint));
            iTween.MoveTo(TopRightButtons.gameObject, iTween.Hash("islocal", true, "y", 0, "time", duration, "easetype", iTween.EaseType.easeOutQuint));
            iTween.MoveTo(BottomButtons.gameObject, iTween.Hash("islocal", true, "y", 0, "time", duration, "easetype", iTween.EaseType.easeOutQuint));
            iTween.MoveTo(ChatMessageLocation, iTween.Hash("islocal", true, "y", this.chatMenuShownY, "time", duration, "easetype", iTween.EaseType.easeOutQuint));

            iTween.MoveTo(RightButtonsHolder.gameObject, iTween.Hash("islocal", true, "x", 0, "time", duration, "easetype", iTween.EaseType.easeOutQuint));
            iTween.MoveTo(BottomCalloutHolder.gameObject, iTween.Hash("islocal", true, "y", 0, "time", duration, "easetype", iTween.EaseType.easeOutQuint));
        }
        else if (GameController.PrimaryController.CurrentInputType == GameController.InputType.Keyboard)
        {
            // Off screen means the top bars go to y 400, the bottom bar to -500, the right bar to
            // x 500 and the callout to -180, at 80% of the duration.
            iTween.MoveTo(TopButtons.gameObject, iTween.Hash("islocal", true, "y", 400, "time", duration, "easetype", iTween.EaseType.easeInQuad));
            iTween.MoveTo(TopRightButtons.gameObject, iTween.Hash("islocal", true, "y", 400, "time", duration, "easetype", iTween.EaseType.easeInQuad));
            iTween.MoveTo(BottomButtons.gameObject, iTween.Hash("islocal", true, "y", -500, "time", duration, "easetype", iTween.EaseType.easeInQuad));
            iTween.MoveTo(ChatMessageLocation, iTween.Hash("islocal", true, "y", this.chatMenuHiddenY, "time", duration, "easetype", iTween.EaseType.easeInQuad));

            iTween.MoveTo(RightButtonsHolder.gameObject, iTween.Hash("islocal", true, "x", 500f, "time", duration, "easetype", iTween.EaseType.easeInQuad));
            iTween.MoveTo(BottomCalloutHolder.gameObject, iTween.Hash("islocal", true, "y", -180, "time", duration * 0.8f, "easetype", iTween.EaseType.easeInQuad));
        }
    }

    /// <summary>
    /// Kingdom zoom is recomputed only when MapManager reports a zoom change.
    /// </summary>
    void UpdateMapMode()
    {
        bool didUpdateZoom = this.MapManager.Update();
        if (didUpdateZoom)
        {
            this.KingdomManager.UpdateZoom();
        }
    }

    /// <summary>
    /// Switches to Map mode if needed before travelling. Unknown ids do nothing.
    /// </summary>
    public void OnKingdomSelected(int selectedKingdomId)
    {
        MapKingdom map = KingdomManager.SelectKingdomOnMap(selectedKingdomId, false, false);
        if (map == null)
        {
            return;
        }

        if (MapMode == MapBehavior.UI)
        {
            ChangeMode();
        }

        GWGameState.Inst.StartCoroutine(OnKingdomSelectedCoroutine(map));
    }

    public void OnKingdomSelected(MapKingdom selectedKindom)
    {
        GWGameState.Inst.StartCoroutine(OnKingdomSelectedCoroutine(selectedKindom));
    }

    /// <summary>
    /// Moves the map to a kingdom and opens what fits its state, with kingdom input locked
    /// meanwhile. Unlocked or unknown progress opens the conquest menu. Other states that are not
    /// Locked collect tribute if it is due, else show a power rank-up and report it, else open the
    /// kingdom or faction menu.
    /// </summary>
    public IEnumerator OnKingdomSelectedCoroutine(MapKingdom selectedKingdom)
    {
        // A second selection while one runs is ignored.
        if (LockKingdomInput)
        {
            yield break;
        }

        LockKingdomInput = true;
        lockMapMovement = true;
        GWProgress kingdomProgress = null;
        // Any exception while reading progress leaves it null, which takes the conquest branch.
        try
        {
            kingdomProgress = UserData.GetKingdomProgressData(selectedKingdom.Kingdom.Id);
        }
        catch
        {
        }

        // One frame passes before travel starts.
        yield return null;

        // Travel runs on MapLayer and is awaited before any menu opens.
        Coroutine movementCoroutine = MapLayer.StartCoroutine(this.MapManager.MoveToKingdom(selectedKingdom));
        if (movementCoroutine != null)
        {
            yield return movementCoroutine;
        }

        if (kingdomProgress == null || kingdomProgress.KingdomStatus == KingdomStatus.Unlocked)
        {
            yield return GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(ConquestMenuPrefab, null, false, false, new ConquestMenu.InitData(selectedKingdom.Kingdom));
        }
        else if (kingdomProgress.KingdomStatus != KingdomStatus.Locked)
        {
            if (UserData.CanCollectGoldFromKingdom(selectedKingdom.Kingdom.Id))
            {
                GWGameState.Inst.LastKingdomCollectionTime = GWGameState.Inst.CurrentServerTime;
                int previousHonorRank = GWGameState.Inst.UserData.HonorRank;
                GWCollectGoldLoader collectLoader = GWLoaderMgr.Inst.GetLoader(typeof(GWCollectGoldLoader)) as GWCollectGoldLoader;
                yield return GWMenuSuperSystem.Inst.DoWithLoadingScreen(collectLoader.Load());

                MenuSystem.PushMenu(TributeMenuPrefab, null, false, false, new TributeMenu.InitData(previousHonorRank));
            }
            else if (kingdomProgress.HasRankedUpPower)
            {
                MenuSystem.PushMenu(KingdomPowerRankUpMenu, null, false, false, new KingdomPowerRankupMenu.InitData(kingdomProgress.Kingdom.Id));

                Dictionary<string, object> loaderParams = new Dictionary<string, object>();
                loaderParams.Add("KingdomId", kingdomProgress.Kingdom.Id);

                // The viewed report is sent after the rank-up menu has been pushed.
                yield return GWSimpleLoader.LoadAction("kingdom_power_rankup_viewed", loaderParams);
            }
            else
            {
                LaunchKingdomMenu(selectedKingdom.Kingdom);
            }
        }
        else
        {
            // A locked kingdom opens nothing and only releases map movement.
            lockMapMovement = false;
        }

        LockKingdomInput = false;
        yield break;
    }

    private void LaunchKingdomMenu(KingdomData kingdomData)
    {
        // MapIndex picks the popup. Any index other than Underworld uses the main kingdom popup.
        WorldMapManager.MapType mapType = (WorldMapManager.MapType)kingdomData.MapIndex;
        switch (mapType)
        {
            default:
            case WorldMapManager.MapType.Main:
                {
                    LocationPopupMenu<KingdomPopupMenu>.Init(kingdomData);
                    GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(KingdomMenu);
                }
                break;
            case WorldMapManager.MapType.Underworld:
                {
                    LocationPopupMenu<FactionPopupMenu>.Init(kingdomData);
                    GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(FactionMenu);
                }
                break;
        }
    }

    Coroutine LaunchGuildWarsMenu()
    {
        return GWMenuSuperSystem.Inst.LaunchGuildWarsMenu(true);
    }

    public void NewChatMessageReceived(NewChat.Message chatMessage, NewChat.Room room)
    {
        if (GWMenuSuperSystem.Inst.IsChatMenuActive)
        {
            return;
        }

        if (chatMessage.Old)
        {
            return;
        }

        // Queues only fresh messages, and only while the chat menu is closed, map popups are
        // enabled and this map is on top.
        if (chatMessage != null && GWGameState.Inst.ShowWorldMapChatPopups && (MenuSystem.GetTopMenu() == this))
        {
            ChatMessageQueue.Enqueue(chatMessage);
        }
    }

    public void ClearChatMessagesQueue(NewChat.Room room)
    {
        // Empties the whole queue whenever any room is left.
        ChatMessageQueue.Clear();
    }

    /// <summary>
    /// An active object fades by tween. An inactive object that has a widget has its alpha set
    /// directly.
    /// </summary>
    void FadeObject(GameObject obj, float alpha, float time)
    {
        if (obj.activeSelf)
        {
            iTween.FadeTo(obj, iTween.Hash("a", alpha, "time", time));
        }
        else if (obj.GetComponent<UIWidget>() != null)
        {
            obj.GetComponent<UIWidget>().alpha = alpha;
        }
    }

    /// <summary>
    /// Returns the first submenu whose own object is active, using activeSelf and ignoring parents,
    /// or null.
    /// </summary>
    SubMenuData GetActiveSubMenu()
    {
        if (SubMenus == null)
        {
            return null;
        }

        for (int i = 0; i < SubMenus.Length; ++i)
        {
            if (SubMenus[i].Menu.gameObject.activeSelf)
            {
                return SubMenus[i];
            }
        }
        return null;
    }

    public void SetIncomePerHourString()
    {
        if (GWGameState.Inst.UserData == null)
        {
            IncomePerHourLabel.text = String.Empty;
            return;
        }

        float goldPerDay = GWGameState.Inst.UserData.GetTotalGoldPerDay();
        // Hourly income is daily gold divided by 24 and floored. 4800 a day shows 200 and 100 a
        // day shows 4.
        int income = Mathf.FloorToInt(goldPerDay / 24f);
        IncomePerHourLabel.TextId("[INCOME_PER_HOUR]", HelperFunctions.LocalizeInt(income));
    }

    public void SetHeroInformation()
    {
        // With no user data both holders are hidden and nothing else is set.
        if (UserData == null)
        {
            HeroDataReferenceHolder.ClassHolder.SetActive(false);
            HeroDataReferenceHolder.ChampionXPHolder.SetActive(false);
            return;
        }

        HeroDataReferenceHolder.HeroNameLabel.TextId(UserData.Name);
        // The guild label shows a dash when the user is not in a guild.
        HeroDataReferenceHolder.HeroGuildLabel.TextId(UserData.IsInGuild ? UserData.GuildName : "-");

        bool hasClass = UserData.HasClass();
        HeroDataReferenceHolder.ClassHolder.SetActive(hasClass);

        bool isChampion = false;
        if (hasClass)
        {
            HeroClassProgress progress = UserData.GetClassProgress();
            HeroDataReferenceHolder.ClassLabel.TextId(GWGameState.Inst.HeroClassName);
            GWGameState.Inst.StartCoroutine(IconTextureHelper.SetHeroClassImage(HeroDataReferenceHolder.ClassIcon, UserData.RecentClass, null, true));

            // The champion holder shows only for a class whose champion level is above 0.
            if (progress != null && progress.ChampionLevel > 0)
            {
                HeroDataReferenceHolder.ChampionLevelLabel.TextId(progress.ChampionLevel.ToString());
                isChampion = true;
            }
        }
        else
        {
            HeroDataReferenceHolder.ClassLabel.TextId(string.Empty);
        }

        HeroDataReferenceHolder.ChampionXPHolder.SetActive(isChampion);

        // So that the menu sizer updates to accomodate the hero information
        HelperFunctions.DoActionAtEndOfFrame(() =>
        {
            if (SubsidiaryMenuSizer != null)
            {
                SubsidiaryMenuSizer.ForceRefresh();
            }
        });
    }

    /// <summary>
    /// Loads the backdrop card for the home kingdom, falling back to K00 when there is no user or
    /// kingdom data. When the card comes from an atlas, the UVs are cropped to the card's width at
    /// the widget's aspect ratio.
    /// </summary>
    public void SetAvatarInfo()
    {
        string kingdomFileName = "K00";
        if (UserData != null)
        {
            int homeKingdomId = UserData.HomeKingdomId;
            KingdomData kingdomData = KingdomDataMgr.Inst.GetKingdomData(homeKingdomId);
            if (kingdomData != null)
            {
                kingdomFileName = kingdomData.FileBase;
            }
        }

        string cardFilebase = "HeroBackdrop_" + kingdomFileName;
        string cardFileName = HelperFunctions.GetTroopCardTextureFilePath(cardFilebase);
        AvatarBackdrop.SetTextureName(cardFileName, cardFilebase, false, false, new Rect(), () =>
        {
            GWTextureManager.Entry textureEntry;
            GWTextureAtlas.Entry atlasEntry;
            if (!GWTextureManager.Inst.GetTextureAndAtlasEntries(cardFileName, cardFilebase, out textureEntry, out atlasEntry))
            {
                return;
            }

            // Without an atlas entry the UVs are left as they are.
            if (atlasEntry != null)
            {
                Rect uvs = new Rect(0f, 0f, 1f, 1f);
                float atlasWidth = AvatarBackdrop.mainTexture.width;
                float atlasHeight = AvatarBackdrop.mainTexture.height;
                float cardWidth = atlasEntry.Width;
                float aspectRatio = ((float)AvatarBackdrop.width / (float)AvatarBackdrop.height);

                uvs.x = 0;
                uvs.width = cardWidth / atlasWidth;
                // With a 2048 by 2048 atlas, a card 512 wide and a 200 by 100 widget (aspect 2),
                // the width is 0.25, the height 512/2/2048 = 0.125 and y is 0.875, the top strip
                // of the atlas.
                uvs.height = cardWidth / aspectRatio / atlasHeight;
                uvs.y = 1f - uvs.height;

                AvatarBackdrop.uvRect = uvs;
            }
        }, false);
    }

    /// <summary>
    /// Creates the display once under the holder and splices it into controller navigation. It
    /// takes over each of the holder's links and points the neighbour back at it.
    /// </summary>
    public void InitServerStatus()
    {
        if (serverStatusDisplay != null)
        {
            return;
        }
        serverStatusDisplay = ServerStatusHolder.gameObject.InstantiateChild(ServerStatusDisplayPrefab);
        serverStatusDisplay.Init(this);
        serverStatusDisplay.InitServerStatus(ServerStatusDisplay.TextDisplayDirection.Left, 600);
        serverStatusDisplay.RemainClosedUntilSelected = true;

        // Assign the links based on those from the holder
        if (ServerStatusHolder.LinkLeft != null)
        {
            serverStatusDisplay.LinkLeft = ServerStatusHolder.LinkLeft;
            serverStatusDisplay.LinkLeft.LinkRight = serverStatusDisplay;
        }
        if (ServerStatusHolder.LinkRight != null)
        {
            serverStatusDisplay.LinkRight = ServerStatusHolder.LinkRight;
            serverStatusDisplay.LinkRight.LinkLeft = serverStatusDisplay;
        }
        if (ServerStatusHolder.LinkUp != null)
        {
            serverStatusDisplay.LinkUp = ServerStatusHolder.LinkUp;
            serverStatusDisplay.LinkUp.LinkDown = serverStatusDisplay;
        }
        if (ServerStatusHolder.LinkDown != null)
        {
            serverStatusDisplay.LinkDown = ServerStatusHolder.LinkDown;
            serverStatusDisplay.LinkDown.LinkUp = serverStatusDisplay;
        }
    }

    /// <summary>
    /// Stops the tribute check if it is running and clears the handle, so OnEnable can start a
    /// fresh one.
    /// </summary>
    void StopCollectionCoroutine()
    {
        if (CheckTributeNotificationCoroutine != null)
        {
            StopCoroutine(CheckTributeNotificationCoroutine);
            CheckTributeNotificationCoroutine = null;
        }
    }

    /// <summary>
    /// Refreshes the tribute icon at once and then every updateDuration seconds, reusing a single
    /// WaitForSeconds.
    /// </summary>
    IEnumerator CheckGoldCollectionAsync(float updateDuration = 60f)
    {
        WaitForSeconds updateDurationYield = new WaitForSeconds(updateDuration);
        while (true)
        {
            UpdateTributeNotification();
            yield return updateDurationYield;
        }
    }

    void UpdateTributeNotification()
    {
        bool wasVisible = this.TributeNotificationVisible;
        this.TributeNotificationVisible = UserData.CanCollectGoldFromKingdom(UserData.HomeKingdomId);

        this.TributeNotification.gameObject.SetActive(this.TributeNotificationVisible);

        // A pulse starts only on the change from hidden to visible, after any earlier pulse is
        // stopped. The pulse ends by itself once the visibility flag drops.
        if (!wasVisible && this.TributeNotificationVisible)
        {
            if (PulseTributeNotificationCoroutine != null)
            {
                GWGameState.Inst.StopCoroutine(PulseTributeNotificationCoroutine);
                PulseTributeNotificationCoroutine = null;
            }

            PulseTributeNotificationCoroutine = GWGameState.Inst.StartCoroutine(PulseTributeNotification());
        }
    }

    /// <summary>
    /// While the notification is visible it scales up to 1 over scaleUpTime and down to 0.8 over
    /// scaleDownTime, and it waits a frame while inactive. It clears its own handle when it
    /// finishes.
    /// </summary>
    IEnumerator PulseTributeNotification(float scaleUpTime = 0.1f, float scaleDownTime = 0.7f, float delay = 0.1f)
    {
        if (TributeNotification == null)
        {
            yield break;
        }

        Vector3 scaleDownVector = new Vector3(0.8f, 0.8f, 0.8f);
        Vector3 scaleUpVector = Vector3.one;

        GameObject goldNotificationGameObject = TributeNotification.gameObject;
        Transform goldNotificationTransform = TributeNotification.transform;

        while (TributeNotificationVisible)
        {
            if (TributeNotification == null)
            {
                yield break;
            }

            if (goldNotificationGameObject.activeInHierarchy)
            {
                yield return goldNotificationTransform.ScaleTransform(scaleUpVector, scaleUpTime, -1, iTween.EaseType.easeInOutQuad);
                yield return goldNotificationTransform.ScaleTransform(scaleDownVector, scaleDownTime, -1, iTween.EaseType.easeInOutQuad);
            }
            else
            {
                yield return null;
            }
        }

        PulseTributeNotificationCoroutine = null;
    }

    /// <summary>
    /// Touch input forces UI mode, fades the map fill to 0, hides the navigation button, turns the
    /// kingdom highlight on and shows the gradient at 0.5. Other inputs restore the fill, instantly
    /// in Map mode or by fading in UI mode, set the highlight to follow the mode, hide the gradient
    /// and show the navigation button.
    /// </summary>
    void OnControlSchemeChanged(GameController.InputType newInputType)
    {
        if (newInputType == GameController.InputType.Touch)
        {
            if (MapMode != MapBehavior.UI)
            {
                MapMode = MapBehavior.UI;
                RefreshUIMode(MapMode);
            }

            // Tweening the alpha to 0 instead of deactivating so the rectangle parents and other UI components stay active
            iTween.FadeTo(MapFill.gameObject, 0, 0.2f);
            NavigationButton.gameObject.SetActive(false);

            KingdomManager.SetSelectedHighlightActive(true);

            HelperFunctions.FadeWidget(GradientWidget, GradientWidget.alpha, 0.5f, 0.2f);
        }
        else
        {
            // In Map mode with a non-touch input, the bars are moved off screen again, which for
            // keyboard input slides them away.
            if (MapMode == MapBehavior.Map)
            {
                MoveUIButtons(false);
                MapFill.alpha = mapFillAlpha;
                KingdomManager.SetSelectedHighlightActive(true);
            }
            else
            {
                iTween.FadeTo(MapFill.gameObject, mapFillAlpha, 0.2f);
                KingdomManager.SetSelectedHighlightActive(false);
            }

            HelperFunctions.FadeWidget(GradientWidget, GradientWidget.alpha, 0f, 0.2f);
            NavigationButton.gameObject.SetActive(true);
        }
    }

    public float TouchDragSpeed = 70;
    public void OnDrag(Vector2 dragDelta)
    {
        // Drags are ignored with two or more touches, which is a pinch zoom, and while a tutorial
        // is running.
        if(Input.touches.Length >= 2 || TutorialMenu.TutorialActive)
        {
            return;
        }

        // Movement is scaled by TouchDragSpeed and applied at the end of the frame.
        HelperFunctions.DoActionAtEndOfFrame(()=>this.MapManager.Move(dragDelta * this.TouchDragSpeed));
    }

    public float MouseScrollSpeed = 30;
    public void OnMouseZoom(float delta)
    {
        // The scroll delta is scaled by MouseScrollSpeed. Only when the zoom actually changes are
        // the kingdoms rescaled and a zero move issued.
        if (this.MapManager.Zoom(delta * this.MouseScrollSpeed))
        {
            this.KingdomManager.UpdateZoom();
            this.MapManager.Move(Vector2.zero);
        }
    }
}
