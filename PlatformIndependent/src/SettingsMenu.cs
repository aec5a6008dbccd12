using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// This is the in-game settings menu
/// It allows the user to change settings e.g. for sound and turning on effects
/// </summary>
public class SettingsMenu : GWTabPanelMenu
{
    /// <summary>
    /// This holds the initialisation data used to initialise the settings menu
    /// </summary>
    public class SettingsInitData : GWMenuData
    {
        /// <summary>
        /// The default tab that is selected
        /// </summary>
        public const TabType DEFAULT_TAB = TabType.General;

        /// <summary>
        /// Type of tab to display upon startup
        /// </summary>
        public TabType InitTab;

        /// <summary>
        /// Creates an instance of SettingsMenu.SettingsInitData.
        /// </summary>
        /// <param name="openTab">Open tab.</param>
        public SettingsInitData(TabType openTab)
        {
            this.InitTab = openTab;
        }
    }

    /// <summary>
    /// The different TabTypes
    /// </summary>
    public enum TabType
    {
        /// <summary>
        /// General settings tab
        /// </summary>
        General,

        /// <summary>
        /// Graphics settings tab
        /// </summary>
        Graphics,

        /// <summary>
        /// Includes important links, e.g. Terms and Conditions
        /// </summary>
        Links,

        /// <summary>
        /// Contains options for the account
        /// </summary>
        Account,

        /// <summary>
        /// Contains options for setting up notifications
        /// </summary>
        Alert,

        /// <summary>
        /// Contains language settings
        /// </summary>
        Language,

        /// <summary>
        /// The amount of tabs
        /// </summary>
        Count
    }

    public UISprite Background;
    public UILabel VersionText;
    public GWSizer TabButtonSizer;

    public ServerStatusDisplay ServerStatusDisplayPrefab;
    public UIWidget ServerStatusHolder;
    protected ServerStatusDisplay serverStatusDisplay;

    public static bool DownloadingMissingAssets = false;

    /// <summary>
    /// True if should allow limited options - only options that need no server comms.
    /// </summary>
    public bool ShowLimitedOptions;

    /// <summary>
    /// Used to hide the cheat button when cheats are off
    /// </summary>
    public GameObject CheatsButton;

    /// <summary>
    /// Object that is associated with the account copy button
    /// </summary>
    public GameObject AccountCopyGroup;

    // cached temporary space
    static GWMenuSuperSystem.SimpleAsyncDelegate _DownloadMissingAssetsAsyncDelegate;
    static GWMenuSuperSystem.SimpleAsyncDelegate _SecondForceCheckForUpdatesAsyncDelegate;

    /// <summary>
    /// Creates an instance of the SettingsMenu class.
    /// </summary>
    public SettingsMenu()
    {
    }

    /// <summary>
    /// Gets the tab index that the user started the menu with.
    /// </summary>
    public TabType InitialTab { get; private set; }

    /// <summary>
    /// Gets the current tab
    /// </summary>
    public TabType ActiveTab { get; private set; }

    /// <summary>
    /// Returns the active tab's index
    /// </summary>
    public override int ActiveTabIndex
    {
        get { return (int)this.ActiveTab; }
        set { this.ActiveTab = (TabType)value; }
    }

    /// <summary>
    /// Returns the initial tab's index
    /// </summary>
    public override int InitialTabIndex
    {
        get { return (int)this.InitialTab; }
        set { this.InitialTab = (TabType)value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="SettingsMenu" /> menu should close immediately.
    /// If true, closing skips the save prompts of the tabs.
    /// </summary>
    public bool CloseMenuImmediately { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="SettingsMenu" /> menu should refresh its settings
    /// from the server. If set to true, Refresh reloads the settings from the server.
    /// </summary>
    public bool NeedsRefresh { get; set; }

    /// <summary>
    /// Current controller
    /// </summary>
    GameController Controller
    {
        get { return GameInput.Inst.PrimaryController; }
    }

    /// <summary>
    /// Whether in battle or not
    /// </summary>
    bool InBattle { get { return GWGameState.Inst.InBattle; } }

    /// <summary>
    /// Current user data
    /// </summary>
    GWUserData UserData { get { return GWGameState.Inst.UserData; } }

    /// <summary>
    /// Initialises the references for this base menu.
    /// </summary>
    /// <param name="parent">The reference to the parent for this element to use and send control events to.</param>
    public override void Init(GWMenuElement parent)
    {
        // Battle tutorial, or either of the first two map quests unfinished, puts the menu in
        // limited mode; the Alert and Account tabs are then hidden below.
        if (GWGameState.Inst.UserData.IsBattleTutorial() || !GWGameState.Inst.UserData.IsFirstMapQuestComplete() ||
            !GWGameState.Inst.UserData.IsSecondMapQuestComplete())
        {
            ShowLimitedOptions = true;
        }
        else
        {
            ShowLimitedOptions = false;
        }

        GWMenuSystem.DisableChatMenu = true;

        // Runs after ShowLimitedOptions is set so the base setup and the tab hiding below both see
        // the final value.
        base.Init(parent);

        // Indexing TabButtons by the TabType value assumes the buttons are laid out in the same
        // order as the enum.
        GWTabToggle tabButton = this.TabButtons[(int)TabType.Alert];

        if (!GWGameState.Inst.Features.NotificationsEnabled || ShowLimitedOptions)
        {
            tabButton.gameObject.SetActive(false);
        }

        tabButton = this.TabButtons[(int)TabType.Account];
        if (ShowLimitedOptions)
        {
            tabButton.gameObject.SetActive(false);
        }

        // A button whose panel is missing stays visible but is disabled. A null entry is only
        // logged, so the later loops must keep their own null checks.
        for (int i = 0; i < TabButtons.Count; i++)
        {
            if (TabButtons[i] != null)
            {
                // If no panel is attached, disable the button
                if (TabButtons[i].ActivatedPanel == null)
                {
                    TabButtons[i].Disabled = true;
                }
            }
            else
            {
                Debug.LogError($"SettingsMenu::Init TabButton or ActivatedPanel at index {i} is null");
            }
        }

        // The cheat button only shows when cheats are compiled in, and the account copy group only
        // when the game state allows account copying.
        CheatsButton.SetActive(GoWApplication.CHEATS);
        AccountCopyGroup.SetActive(GWGameState.Inst.AllowAccountCopying);
        VersionText.text = GWGameState.Inst.Version.SafeToString();

        // force refresh so tab buttons will work on first launch
        this.TabButtonSizer.ForceRefresh();
    }

    /// <summary>
    /// stores any initialisation data to be used when initialising the menu
    /// </summary>
    /// <param name="menuData">Menu initialisation data</param>
    public override void InitialiseMenuData(GWMenuData menuData)
    {
        // Any other data type, or null, falls back to DEFAULT_TAB, so the menu always opens on a
        // valid tab.
        SettingsInitData battleInitData = menuData as SettingsInitData;

        if (battleInitData != null)
        {
            InitialTab = battleInitData.InitTab;
        }
        else
        {
            InitialTab = SettingsInitData.DEFAULT_TAB;
        }
    }

    /// <summary>
    /// Called by GWMenu.  Encapsulates the logic normally in Awake.  This is done so that prefabs can receive
    /// initialization information between its instantiation and Awake calls.
    /// </summary>
    public override void OnEnter()
    {
        // Chat is disabled for as long as this menu is open and turned back on in OnPop.
        GWMenuSystem.DisableChatMenu = true;

        base.OnEnter();
        
        // Runs after base.OnEnter. It only builds the status display once and only when the master
        // has a server status.
        InitServerStatus();
    }

    /// <summary>
    /// Performed when the menu is exiting.
    /// </summary>
    public override void OnPop()
    {
        GWMenuSystem.DisableChatMenu = false;

        // Save settings when exiting menu
        bool saveSettings = false;

        // Checks every tab, not only the active one, so a change made on any tab visited before
        // closing is still written to the local save.
        for (int i = 0; i < TabButtons.Count; i++)
        {
            if (TabButtons[i] != null && TabButtons[i].ActivatedPanel != null)
            {
                SettingsMenuTab currentGWTab = TabButtons[i].ActivatedPanel as SettingsMenuTab;

                if (currentGWTab != null && currentGWTab.SaveRequired())
                {
                    saveSettings = true;
                }
            }
        }

        if (saveSettings)
        {
            // The local save is written once, however many tabs report changes.
            GWLocalSave.Inst.SaveSettings();
        }

        bool saveSettingsToServer = false;

        // A separate pass from the local save: a tab can need a local save, a server save, both or
        // neither.
        for (int i = 0; i < TabButtons.Count; i++)
        {
            if (TabButtons[i] != null && TabButtons[i].ActivatedPanel != null)
            {
                SettingsMenuTab currentGWTab = TabButtons[i].ActivatedPanel as SettingsMenuTab;

                if (currentGWTab != null && currentGWTab.ServerSaveRequired())
                {
                    saveSettingsToServer = true;
                }
            }
        }

        if (saveSettingsToServer)
        {
            // Started on the game state rather than on this menu, so the request keeps running
            // after the menu is popped.
            GWGameState.Inst.StartCoroutine(UpdateSettingsOnServerAsync());
        }

        base.OnPop();
    }

    /// <summary>
    /// Updates the server settings.
    /// </summary>
    /// <returns><see cref="IEnumerator" />.</returns>
    public IEnumerator UpdateSettingsOnServerAsync()
    {
        yield return DoWithLoadingScreen(GWUpdateSettingsLoader.DoRequest);
    }

    /// <summary>
    /// Closes this menu.
    /// </summary>
    public override void CloseMenu()
    {
        // Setting CloseMenuImmediately skips every tab prompt and closes at once.
        if (!CloseMenuImmediately)
        {
            for (int i = 0; i < TabButtons.Count; i++)
            {
                if (TabButtons[i] == null || TabButtons[i].ActivatedPanel == null)
                {
                    continue;
                }

                SettingsMenuTab currentGWTab = TabButtons[i].ActivatedPanel as SettingsMenuTab;

                if (currentGWTab == null)
                {
                    continue;
                }

                // Shows a prompt to confirm if you want to save if something in the specified tab has changed from your saved player data
                if (currentGWTab.PromptBeforeClose())
                {
                    // The first tab that shows a prompt stops the close. Later tabs are not asked
                    // until the menu is closed again.
                    return;
                }
            }
        }

        base.CloseMenu();
    }

    /// <summary>
    /// Opens the cheat menu window
    /// </summary>
    public void OpenCheatMenu()
    {
        // The menu is closed before the debug menu is toggled. If a tab prompt stops the close,
        // the debug menu still toggles.
        CloseMenu();
        if (GWMenuSuperSystem.Inst)
        {
            GWMenuSuperSystem.Inst.ToggleDebugTabMenu();
        }
    }

    /// <summary>
    /// Runs when a controller button is pressed.
    /// </summary>
    /// <param name="controllerEvent">The controller event.</param>
    /// <returns><c>true</c> if the menu should continue to pass on the event, otherwise <c>false</c>.</returns>
    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (controllerEvent.IsBackButton)
        {
            CloseMenu();
            return true;
        }

        // if they are trying to interact with server status and we know they have a server status that will allow interaction it
        if (serverStatusDisplay != null && controllerEvent.Button == GameController.Buttons.West)
        {
            // West is passed to the status display as a South press, so its own confirm handling
            // runs.
            serverStatusDisplay.OnControllerEvent(new ControllerEvent(GameController.Buttons.South));
            return true;
        }

        // Both trigger shortcuts are only handled when account copying is allowed; otherwise the
        // triggers fall through to the base menu.
        if (GWGameState.Inst.AllowAccountCopying && controllerEvent.Button == GameController.Buttons.LeftTrigger)
        {
            ShowPassword();
            return true;
        }
        else if (GWGameState.Inst.AllowAccountCopying &&
                 controllerEvent.Button == GameController.Buttons.RightTrigger)
        {
            OpenAccountCopy();
            return true;
        }

        return base.OnControllerEvent(controllerEvent);
    }

    /// <summary>
    /// Sets the gamma.
    /// </summary>
    /// <param name="value">The value.</param>
    public static void SetGamma(float value)
    {
        GWGameState.Inst.GammaValue = value;
    }

    protected void InitServerStatus()
    {
        if ((serverStatusDisplay == null) && (GWMaster.Inst.ServerStatus != null))
        {
            this.ServerStatusHolder.alpha = 1f;

            serverStatusDisplay =
                ServerStatusHolder.gameObject.InstantiateChild(this.ServerStatusDisplayPrefab);

            serverStatusDisplay.Init(this);
            // 420 is passed straight to the status display's InitServerStatus.
            serverStatusDisplay.InitServerStatus(ServerStatusDisplay.TextDisplayDirection.Right, 420);
        }
    }

    public void DownloadMissingAssets()
    {
        GWAssetManager assMan = GWAssetManager.Inst;
        string[] missingAssetBundles = assMan.GetOutOfDateAssetBundleNames();

        ulong totalDownloadAssetSize = 0;

        for (int i = 0; i < missingAssetBundles.Length; i++)
        {
            totalDownloadAssetSize += assMan.GetAssetBundleDownloadSize(missingAssetBundles[i]);
        }

        // Divides by 1048576 (1024 × 1024), so the value is in megabytes even though the variable
        // is named approxKb. For example, 5242880 bytes shows as 5.00 MB.
        float approxKb = (float)totalDownloadAssetSize / 1048576f;

        MessageDialog.ShowMessage("[CAUTION]",
            string.Format(
                $"This will download all the missing assets to your device, instead of downloading them on demand.\nContinuing will download {missingAssetBundles.Length} assets ({approxKb:0.00} MB)."),
            "[CANCEL]", "[CONTINUE]",
            new MessageDialog.Delegate(DownloadMissingAssetsConfirm));
    }

    public void DownloadMissingAssetsConfirm(int results)
    {
        if (results == (int)MessageDialog.Results.Yes)
        {
            // Runs on the game state so the download outlives this menu.
            GWGameState.Inst.StartCoroutine(DownloadMissingAssetsAsync());
        }
    }

    IEnumerator DownloadMissingAssetsAsync()
    {
        // Static flag so other code can see a bulk download in progress. Every exit path below
        // must reset it.
        DownloadingMissingAssets = true;

        GWAssetManager assMan = GWAssetManager.Inst;
        // The load queue is cleared and any current bundle download is allowed to finish before
        // the bulk loop starts.
        yield return assMan.ClearAssetLoadQueue();

        while (assMan.DownloadingAssetBundle)
        {
            yield return null;
        }

        // The list is fetched again because the count shown in the dialog may be out of date by
        // now. If it is empty, nothing is downloaded.
        string[] missingAssetBundles = assMan.GetOutOfDateAssetBundleNames();

        if (missingAssetBundles.Length == 0)
        {
            DownloadingMissingAssets = false;
            yield break;
        }

        for (int i = 0; i < missingAssetBundles.Length; i++)
        {
            // Bundles are loaded one at a time, each showing the loading UI.
            yield return assMan.LoadAssetBundle(missingAssetBundles[i], showDownloadingNotification: true);
        }

        DownloadingMissingAssets = false;
    }

    /// <summary>
    /// Called when email is linked
    /// </summary>
    public void EmailLinked()
    {
        for (int i = 0; i < TabButtons.Count; i++)
        {
        }
    }

    /// <summary>
    /// Shows password
    /// </summary>
    public void ShowPassword()
    {
        GWMenuSuperSystem.Inst.LaunchShowPasswordMenu();
    }

    /// <summary>
    /// Opens the account copy menu
    /// </summary>
    public void OpenAccountCopy()
    {
        GWMenuSuperSystem.Inst.LaunchCopyAccount();
    }

    /// <summary>
    /// Refreshes the settings menu in case they are out of sync
    /// </summary>
    public void Refresh()
    {
        if (NeedsRefresh)
        {
            // Only runs when NeedsRefresh was set. The flag is not cleared here.
            GWGameState.Inst.StartCoroutine(RefreshSettingsFromServer());
        }
    }

    /// <summary>
    /// Refreshes the settings from server.
    /// </summary>
    /// <returns><see cref="IEnumerator" />.</returns>
    public IEnumerator RefreshSettingsFromServer()
    {
        yield return DoWithLoadingScreen(GWRefreshUserLoader.DoRequest);
    }

    /// <summary>
    /// Called when the alerts web menu is closed.
    /// </summary>
    public void AlertsWebMenuClosed()
    {
        for (int i = 0; i < this.TabButtons.Count; i++)
        {
            // Assumes every entry in TabButtons is non-null, unlike the other loops.
            SettingsMenuAlertTab alertTab = this.TabButtons[i].ActivatedPanel as SettingsMenuAlertTab;
            if (alertTab != null)
            {
                // Opening the alerts web menu is blocked until the end of the frame, so the same
                // input that closed it cannot reopen it straight away.
                alertTab.CanOpenAlertsWebMenu = false;
                // The alerts tab is synced to the stored WebAlerts notification state.
                alertTab.UpdateWebAlerts(GWGameState.Inst.UserData.NotificationsEnabled[(int)NotificationType.WebAlerts] == (int)NotificationState.On);

                HelperFunctions.DoActionAtEndOfFrame(() => { alertTab.CanOpenAlertsWebMenu = true; });
            }
        }
    }
}
