/*
 * Builds one settings block for a notification type: a header selector for the type and an
 * indented selector for each active subtype, placed in the sizer. Toggling a header button raises
 * its OnToggle, which disables or enables the matching button in every subtype selector. Init
 * records the type's Web and Device values as originals and asks the alert tab to resize
 * afterwards. Null, unnamed or inactive types and subtypes produce nothing.
 */
using UnityEngine;

public class SettingsAlertSection : GWMenuChild
{
    public GWSizer Sizer;
    public GWSizerBox SizerBox;
    public SettingsAlertSelector AlertSelectorPrefab;

    /// <summary>
    /// The header selector for the type; its buttons drive the enabled state of the subtype
    /// selectors' buttons.
    /// </summary>
    public SettingsAlertSelector SectionAlertSelector;

    private bool _SectionEnabled = false;
    public bool SectionEnabled
    {
        get
        {
            return _SectionEnabled;
        }
        set
        {
            _SectionEnabled = value;
        }
    }
    /// <summary>
    /// Sized to the full subtype array; slots for skipped subtypes stay null and are checked before
    /// use.
    /// </summary>
    private SettingsAlertSelector[] AlertSelectors;

    /// <summary>
    /// Set by Init and used here only to lay the tab out again once the selectors exist.
    /// </summary>
    private SettingsMenuAlertTab SettingsMenuAlertTab;

    protected void OnEnable()
    {
    }

    public void Init(GWMenu menu, SettingsMenuAlertTab alertTab, NotificationData notificationType)
    {
        if((notificationType == null) || (notificationType.Name == null) || !notificationType.Active)
        {
            return;
        }

        SettingsMenuAlertTab = alertTab;

        // The header is parented to this object directly, not to the sizer that holds the
        // subtypes.
        SectionAlertSelector = GameObjectExtension.InstantiateChild(gameObject, AlertSelectorPrefab);
        SectionAlertSelector.OnToggle += OnSectionToggle;
        SectionAlertSelector.Init(menu, notificationType, 1);
         
        // save so we know what they were upon entry
        notificationType.WebOriginal = notificationType.Web;
        notificationType.DeviceOriginal = notificationType.Device;


        if(notificationType.SubTypes != null && notificationType.SubTypes.Length > 0)
        {
            AlertSelectors = new SettingsAlertSelector[notificationType.SubTypes.Length];
            for(int index = 0; index < notificationType.SubTypes.Length; ++index)
            {
                NotificationData subTypeNotification = notificationType.SubTypes[index];
                if((subTypeNotification == null) || (subTypeNotification.Name == null) || !subTypeNotification.Active)
                {
                    continue;
                }

                // Subtype selectors go under the sizer at indent level 2, while the header uses
                // level 1.
                SettingsAlertSelector alertSelector = GameObjectExtension.InstantiateChild(Sizer.gameObject, AlertSelectorPrefab);
                alertSelector.Init(menu, subTypeNotification, 2);

                AlertSelectors[index] = alertSelector;
            }
        }

        SettingsMenuAlertTab.RefreshSizer();
    }

    /// <summary>
    /// Returns false, so the section never consumes controller events.
    /// </summary>
    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        return false;
    }

    public void EnableDisableSection(bool toggled, int index)
    {
        // Index 0 is the device button and index 1 the web button; a null slot is left alone.
        if(SectionAlertSelector.NotificationButtons[index] != null)
        {
            SectionAlertSelector.NotificationButtons[index].Disabled = !toggled;
        }
    }

    private  void OnSectionToggle(bool toggled, int index)
    {
        EnableDisableSelectorButtons(toggled, index);
    }

    public void EnableDisableSelectorButtons(bool toggled, int index, bool initialSetup = false)
    {
        // Walks every button slot that exists on both a subtype and the header. With initialSetup,
        // slot 0 mirrors the header's Device value and slot 1 its Web value. Otherwise only the
        // slot equal to index changes, so toggling index 0 off disables every subtype's device
        // button.
        if(AlertSelectors != null)
        {
            for(int j = 0; j < AlertSelectors.Length; j++)
            {
                if(AlertSelectors[j] != null)
                {
                    for(int i = 0; i < SectionAlertSelector.NotificationButtons.Length; i++)
                    {
                        if(AlertSelectors[j].NotificationButtons[i] != null && SectionAlertSelector.NotificationButtons[i] != null)
                        {
                            if(initialSetup)
                            {
                                if(i == 0) // device
                                {
                                    AlertSelectors[j].NotificationButtons[i].Disabled = !SectionAlertSelector.ThisNotificationData.Device;
                                }
                                else if(i == 1) // web alert
                                {
                                    AlertSelectors[j].NotificationButtons[i].Disabled = !SectionAlertSelector.ThisNotificationData.Web;
                                }
                            }
                            else
                            {
                                if(index == i)
                                {
                                    AlertSelectors[j].NotificationButtons[i].Disabled = !toggled;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    public void RefreshSizer()
    {
        SizerBox.CalculateBoundsOfAllChildObjects();
        // Adds 60 units of height after measuring the children, so a measured 300 becomes 360
        // before the sizer refreshes.
        SizerBox.Size = new Vector3(SizerBox.Size.x, SizerBox.Size.y + 60);
        Sizer.ForceRefresh();
    }
}
