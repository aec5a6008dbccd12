/*
 * Builds and runs the alerts page of the settings menu. It has one master selector with a device
 * switch and a web switch, plus one section per active notification type in the game state.
 * InitNotificationToggles must run before the tab is used, because it creates the master selector,
 * the sections and the shared master NotificationData. A click on a master switch goes through
 * ToggleAlerts. That method enables or disables every section, writes the flag into
 * UserData.NotificationsEnabled, and for a device click starts a server save. Changes are detected
 * by comparing each Device and Web value with its recorded Original value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SettingsMenuAlertTab : SettingsMenuTab
{
    public SettingsAlertSection AlertSectionPrefab;

    public GWScrollingList ScrollingList;

    public SettingsAlertSelector AlertSelectorPrefab;

    private SettingsAlertSection[] AlertSections;

    private SettingsAlertSelector EnableAllAlertsSelector;

    private GWButton[][] SubNotificationButtons;

    public bool CanOpenAlertsWebMenu;

    private int SaveSettingsTries;

    protected bool InitialisedNotificationToggles;

    private NotificationData AllAlertNotificationData;

    private List<SettingsMenuTab.MenuElementArray> ButtonMenuElements;

    public SettingsMenuAlertTab() : base()
    {
    }

    /// <summary>
    /// Wraps the first two buttons of a row into one controller navigation row, so buttons must
    /// hold at least two entries. ButtonMenuElements is created in InitNotificationToggles, so this
    /// must not be called before that. Rows added after InitNotificationToggles has copied the list
    /// into AllButtons do not appear in that array.
    /// </summary>
    public void AddRowForController(GWButton[] buttons)
    {
        SettingsMenuTab.MenuElementArray menuElementArray = new SettingsMenuTab.MenuElementArray()
        {
            ElementArray = new GWMenuElement[2]
        };
        menuElementArray.ElementArray[0] = buttons[0];
        menuElementArray.ElementArray[1] = buttons[1];
        this.ButtonMenuElements.Add(menuElementArray);
    }

    /// <summary>
    /// Reapplies the stored master flags to the sections without counting them as clicks, so
    /// neither a save nor the web menu is triggered. The web flag is reapplied only when the web
    /// feature is on. OpenWebAlertsMenu stays blocked until the end of the frame in which the tab
    /// activates.
    /// </summary>
    public override void Activate()
    {
        this.CanOpenAlertsWebMenu = false;
        if (this.AllAlertNotificationData != null)
        {
            this.ToggleAlerts(this.AllAlertNotificationData.Device, 0, false);
            if (GWGameState.Inst.Features.NotificaitonsWebEnabled)
            {
                this.ToggleAlerts(this.AllAlertNotificationData.Web, 1, false);
            }
        }
        base.Activate();
        HelperFunctions.DoActionAtEndOfFrame(() => this.CanOpenAlertsWebMenu = true);
    }

    public override void Deactivate()
    {
        base.Deactivate();
    }

    /// <summary>
    /// SizeWhileInactive is set before the toggles are built, so the sizers can measure the new
    /// entries while the tab is still hidden.
    /// </summary>
    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);
        this.ElementSizer.SizeWhileInactive = true;
        this.InitNotificationToggles();
    }

    /// <summary>
    /// Runs its body once, and only the path that builds the UI sets the guard flag. A null
    /// Features or a null NotificationData returns early without touching AllButtons, so a later
    /// call can retry. With notifications switched off, AllButtons becomes whatever rows were
    /// collected, which is an empty array here.
    /// </summary>
    protected void InitNotificationToggles()
    {
        if (this.InitialisedNotificationToggles)
        {
            return;
        }
        Features features = GWGameState.Inst.Features;
        if (features == null)
        {
            return;
        }
        this.ButtonMenuElements = new List<SettingsMenuTab.MenuElementArray>();
        if (features.NotificationsEnabled && features.Notification_Types != null)
        {
            NotificationData[] navigationData = GWGameState.Inst.NotificationData;
            if (navigationData == null)
            {
                return;
            }
            GameObject gameObject = this.ElementSizer.gameObject;
            this.EnableAllAlertsSelector = UnityEngine.Object.Instantiate<SettingsAlertSelector>(this.AlertSelectorPrefab);
            this.ScrollingList.AddNewEntry(this.EnableAllAlertsSelector, true, false, true);
            this.EnableAllAlertsSelector.OnToggle += new Action<bool, int>(this.OnAlertsToggle);
            // The master selector gets its own NotificationData, taken from the stored flags:
            // index 0 is device and index 1 is web. Its Original copies are what
            // ServerSaveRequired compares against.
            this.AllAlertNotificationData = new NotificationData()
            {
                Name = "[ENABLE_ALERTS]",
                Active = true,
                Device = GWGameState.Inst.UserData.NotificationsEnabled[0] == 1,
                Web = GWGameState.Inst.UserData.NotificationsEnabled[1] == 1
            };
            this.AllAlertNotificationData.DeviceOriginal = this.AllAlertNotificationData.Device;
            this.AllAlertNotificationData.WebOriginal = this.AllAlertNotificationData.Web;
            this.EnableAllAlertsSelector.Init(this.Menu, this.AllAlertNotificationData, 0);
            // AlertSections is indexed the same way as NotificationData. Null, unnamed or inactive
            // entries leave null slots, which RefreshSizer and ToggleAlerts skip.
            this.AlertSections = new SettingsAlertSection[navigationData.Length];
            for (int i = 0; i < navigationData.Length; i++)
            {
                NotificationData notificationDatum = navigationData[i];
                if (notificationDatum != null && notificationDatum.Name != null && notificationDatum.Active)
                {
                    SettingsAlertSection settingsAlertSection = UnityEngine.Object.Instantiate<SettingsAlertSection>(this.AlertSectionPrefab);
                    this.ScrollingList.AddNewEntry(settingsAlertSection, true, false, true);
                    settingsAlertSection.Init(this.Menu, this, notificationDatum);
                    this.AlertSections[i] = settingsAlertSection;
                }
            }
            this.InitialisedNotificationToggles = true;
            this.RefreshSizer();
        }
        this.AllButtons = this.ButtonMenuElements.ToArray();
    }

    private void OnAlertsToggle(bool toggled, int index)
    {
        this.ToggleAlerts(toggled, index, true);
    }

    /// <summary>
    /// Resets the device switch to the stored flag, which may have changed during the save, and
    /// tells the user how to enable alerts. Result 0 is the first button, "[SUPPORT]", and it opens
    /// the alerts help page.
    /// </summary>
    private void ShowEnableAlertsMessage()
    {
        this.EnableAllAlertsSelector.Device = GWGameState.Inst.UserData.NotificationsEnabled[0] == 1;
        this.ToggleAlerts(this.EnableAllAlertsSelector.Device, 0, false);
        MessageDialog.ShowMessage("[ENABLE_ALERTS]", LocalizationMgr.GetText("[SETTINGS_ALERT_HELP]", new object[0]), "[SUPPORT]", "[OKAY]", (int results) => {
            if (results == 0)
            {
                GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink("alerts"), null);
            }
        }, null, null, null);
    }

    /// <summary>
    /// Waits for the server settings update to finish. If the stored device flag then differs from
    /// the value captured before the save, the change did not hold, so the alert help message is
    /// shown.
    /// </summary>
    private IEnumerator SaveNotificationSettings(int enabledValueBeforeSave)
    {
        this.SaveSettingsTries++;
        yield return GWGameState.Inst.StartCoroutine(this.SettingsMenu.UpdateSettingsOnServerAsync());
        if (enabledValueBeforeSave != GWGameState.Inst.UserData.NotificationsEnabled[0])
        {
            this.ShowEnableAlertsMessage();
        }
    }

    /// <summary>
    /// The base class handles every event first and its result is ignored. Only a press of the left
    /// stick click is consumed here, and it opens the help page.
    /// </summary>
    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        base.OnControllerEvent(controllerEvent);
        if (!controllerEvent.IsPressedEvent || controllerEvent.Button != GameController.Buttons.LeftStickClick)
        {
            return false;
        }
        this.ShowHelp();
        return true;
    }

    public void OpenWebAlertsMenu()
    {
        if (this.CanOpenAlertsWebMenu)
        {
            AlertsWebMenu activeMenuByType = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType(typeof(AlertsWebMenu)) as AlertsWebMenu;
            if (activeMenuByType != null)
            {
                activeMenuByType.Refresh();
            }
            else
            {
                GWMenuSuperSystem.Inst.LaunchWebAlertsMenu();
            }
        }
    }

    /// <summary>
    /// Brings the web switch in line with the stored web flag, then refreshes the web alerts menu
    /// if it is already open.
    /// </summary>
    public override void RefreshData()
    {
        this.UpdateWebAlerts(GWGameState.Inst.UserData.NotificationsEnabled[1] == 1);
        AlertsWebMenu activeMenuByType = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType(typeof(AlertsWebMenu)) as AlertsWebMenu;
        if (activeMenuByType != null)
        {
            activeMenuByType.Refresh();
        }
    }

    /// <summary>
    /// The children are sized first, and the master selector gets 60 extra units of height. The tab
    /// box is then fixed at 800 wide. Its x offset is saved before recalculating the bounds and
    /// restored afterwards, so the horizontal position does not move.
    /// </summary>
    public void RefreshSizer()
    {
        for (int i = 0; i < this.AlertSections.Length; i++)
        {
            if (this.AlertSections[i] != null)
            {
                this.AlertSections[i].RefreshSizer();
            }
        }
        this.EnableAllAlertsSelector.SizerBox.CalculateBoundsOfAllChildObjects();
        this.EnableAllAlertsSelector.SizerBox.Size = new Vector3(this.EnableAllAlertsSelector.SizerBox.Size.x, this.EnableAllAlertsSelector.SizerBox.Size.y + 60f);
        this.EnableAllAlertsSelector.SizerBox.Offset = new Vector3(this.EnableAllAlertsSelector.SizerBox.Offset.x, this.EnableAllAlertsSelector.SizerBox.Offset.y);
        this.EnableAllAlertsSelector.Sizer.ForceRefresh();
        float x = this.SizerBox.Offset.x;
        this.SizerBox.CalculateBoundsOfAllChildObjects();
        this.SizerBox.Size = new Vector3(800f, this.SizerBox.Size.y);
        this.SizerBox.Offset = new Vector3(x, this.SizerBox.Offset.y);
        this.ElementSizer.ForceRefresh();
    }

    public override bool SaveRequired()
    {
        return false;
    }

    /// <summary>
    /// Reports a server save when a master switch changed, or when the Device value of any active
    /// type or active sub type differs from its original. Web values are compared only for the
    /// master switch.
    /// </summary>
    public override bool ServerSaveRequired()
    {
        if (this.AllAlertNotificationData == null)
        {
            return false;
        }
        if (this.AllAlertNotificationData.Web != this.AllAlertNotificationData.WebOriginal || this.AllAlertNotificationData.Device != this.AllAlertNotificationData.DeviceOriginal)
        {
            return true;
        }
        for (int i = 0; i < GWGameState.Inst.NotificationData.Length; i++)
        {
            if (GWGameState.Inst.NotificationData[i] != null && GWGameState.Inst.NotificationData[i].Active)
            {
                if (GWGameState.Inst.NotificationData[i].Device != GWGameState.Inst.NotificationData[i].DeviceOriginal)
                {
                    return true;
                }
                if (GWGameState.Inst.NotificationData[i].SubTypes != null)
                {
                    for (int j = 0; j < GWGameState.Inst.NotificationData[i].SubTypes.Length; j++)
                    {
                        if (GWGameState.Inst.NotificationData[i].SubTypes[j] != null && GWGameState.Inst.NotificationData[i].SubTypes[j].Active && GWGameState.Inst.NotificationData[i].SubTypes[j].Device != GWGameState.Inst.NotificationData[i].SubTypes[j].DeviceOriginal)
                        {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    public void ShowHelp()
    {
        GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink("alerts"), null);
    }

    /// <summary>
    /// Index 0 is the device switch and index 1 is the web switch. A real device click registers
    /// the change with UrbanAirshipUtilities, and a web click opens the web alerts menu. Only a
    /// device click leads to a save.
    /// </summary>
    private void ToggleAlerts(bool toggled, int index, bool wasClick = false)
    {
        if (this.AlertSections == null)
        {
            return;
        }
        bool deviceClicked = false;
        if (wasClick)
        {
            if (index == 0)
            {
                deviceClicked = true;
                UrbanAirshipUtilities.ToggleNotifications(toggled);
            }
            else if (index == 1)
            {
                this.OpenWebAlertsMenu();
            }
        }
        for (int i = 0; i < this.AlertSections.Length; i++)
        {
            if (this.AlertSections[i] != null)
            {
                // When a switch turns off, every selector button for that index is disabled. When
                // it turns back on, each section's buttons follow that section's own toggle state.
                // The third argument is true only for changes that were not clicks.
                this.AlertSections[i].EnableDisableSection(toggled, index);
                if (!toggled)
                {
                    this.AlertSections[i].EnableDisableSelectorButtons(false, index, false);
                }
                else if (this.AlertSections[i].SectionAlertSelector.NotificationButtons[index] != null)
                {
                    this.AlertSections[i].EnableDisableSelectorButtons(this.AlertSections[i].SectionAlertSelector.NotificationButtons[index].GetComponent<GWReflectorToggle>().Toggled, index, !wasClick);
                }
                // The stored flag is written inside the loop, so it changes only when at least one
                // section exists.
                GWGameState.Inst.UserData.NotificationsEnabled[index] = (toggled ? 1 : 0);
            }
        }
        if (!deviceClicked)
        {
            return;
        }
        this.SaveSettingsTries = 0;
        int enabledValueBeforeSave = GWGameState.Inst.UserData.NotificationsEnabled[0];
        // The flag is captured after it has been updated, so SaveNotificationSettings can tell
        // whether the server save changed it.
        GWMenuSuperSystem.Inst.DoWithLoadingScreen(GWGameState.Inst.StartCoroutine(this.SaveNotificationSettings(enabledValueBeforeSave)));
    }

    public void UpdateWebAlerts(bool toggled)
    {
        // The web toggle is set at the end of the frame rather than at once.
        HelperFunctions.DoActionAtEndOfFrame(() => {
            // The selector makes no web button (its slot stays null), as the other readers of the array allow for.
            GWButton webButton = this.EnableAllAlertsSelector.NotificationButtons[1];
            if (webButton != null)
            {
                webButton.GetComponent<GWReflectorToggle>().Toggled = toggled;
            }
        });
    }
}
