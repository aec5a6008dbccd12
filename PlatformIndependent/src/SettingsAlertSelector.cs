/*
 * Builds one row of alert toggles for a notification type: a label indented by level, plus a
 * button slot each for device and web alerts. Each created button's reflector toggle targets this
 * selector's Device or Web property, and its initial state is read from the notification by
 * reflection. Toggling a button writes the new value back to the notification and raises OnToggle
 * with the slot index. The row is registered with the settings menu's alert tab for controller
 * navigation before the initial states are applied.
 */
using UnityEngine;

public class SettingsAlertSelector : GWMenuChild
{
    public GWSizer Sizer;
    public GWSizerBox SizerBox;
    public GWButton AlertButtonPrefab;

    /// <summary>
    /// Starts with an empty handler, so invoking it never hits a null delegate when nothing has
    /// subscribed.
    /// </summary>
    public event System.Action<bool, int> OnToggle = (a, b) =>
    {
        return;
    };


    public UILabel SelectorName;

    /// <summary>
    /// Slot 0 is device and slot 1 is web; slots without a created button are null, and every loop
    /// checks for that.
    /// </summary>
    public GWButton[] NotificationButtons;

    /// <summary>
    /// Targets for the reflector toggles, named through propName in Init.
    /// </summary>
    public bool Device { get; set; }
    public bool Web { get; set; }

    public NotificationData ThisNotificationData;

    protected void OnEnable()
    {

    }

    public override void OnEnter()
    {
        base.OnEnter();

        // Reapplies the 0.85 scale at the end of the frame, after the base OnEnter has run.
        HelperFunctions.DoActionAtEndOfFrame(() => {
            for(int i = 0; i < NotificationButtons.Length; i++)
            {
                if(NotificationButtons[i] != null)
                {
                    GWButton button = NotificationButtons[i];
                    button.transform.localScale = new Vector3(0.85f, 0.85f);
                }
            }
        });
    }

    public void Init(GWMenu menu, NotificationData notificationType, int level = -1)
    {
        if((notificationType == null) || (notificationType.Name == null) || !notificationType.Active)
        {
            return;
        }

        SettingsMenu settingsMenu = menu as SettingsMenu;
        SettingsMenuAlertTab settingsMenuAlertTab = null;
        // Takes the first tab whose activated panel is an alert tab; menu must be a SettingsMenu
        // with such a tab for the later AddRowForController call.
        for(int i = 0; i < settingsMenu.TabButtons.Count; i++)
        {
            settingsMenuAlertTab = settingsMenu.TabButtons[i].ActivatedPanel as SettingsMenuAlertTab;
            if(settingsMenuAlertTab != null)
            {
                break;
            }
        }

        ThisNotificationData = notificationType;

        // A snapshot of the values on entry, kept next to the live ones on the same notification
        // object.
        ThisNotificationData.WebOriginal = ThisNotificationData.Web;
        ThisNotificationData.DeviceOriginal = ThisNotificationData.Device;

        string indent = string.Empty;

        // Level 1 adds short grey dots and level 2 longer ones, using NGUI colour tags that switch
        // back to white. Any other level, including the default -1, adds no indent.
        switch(level)
        {
            case 1:
                indent = "[666666].... [ffffff]";
            break;

            case 2:
                indent = "[666666]......... [ffffff]";
            break;
        }

        SelectorName.TextId(indent + LocalizationMgr.GetText(notificationType.Name));

        string[] buttonTextIds = { "[DEVICE]", "[WEB_ALERTS]"};
        string[] propName = { "Device", "Web"};

        // Both slots are allocated, but index 1 is skipped below, so only the device button is
        // created.
        NotificationButtons = new GWButton[buttonTextIds.Length];
        for(int i = 0; i < NotificationButtons.Length; i++)
        {
            if(i == 1)
            {
                continue;
            }

            GWButton newButton = GameObjectExtension.InstantiateChild(Sizer.gameObject, AlertButtonPrefab);
            // The two-argument Vector3 keeps x and y and sets z to 0.
            newButton.transform.position = new Vector3(newButton.transform.position.x, newButton.transform.position.y);
            newButton.transform.localScale = new Vector3(0.85f, 0.85f);
            newButton.Init(menu);

            GWReflectorToggle reflectorToggle = newButton.GetComponent<GWReflectorToggle>();
            GWObjectPropertyReflector reflector = reflectorToggle.Reflector;
            // The reflector reads and writes the property named propName[i] on this selector.
            reflector.TargetObject = this;
            reflector.PropertyName = propName[i];

            reflectorToggle.OnToggle += OnButtonToggle;
            // Starts toggled on; the real value is applied in the second loop, after the row is
            // registered.
            reflectorToggle.Toggled = true;

            newButton.Label.TextId(LocalizationMgr.GetText(buttonTextIds[i]));
    
            NotificationButtons[i] = newButton;
        }

        settingsMenuAlertTab.AddRowForController(NotificationButtons);


        for(int i = 0; i < NotificationButtons.Length; i++)
        {
            if(NotificationButtons[i] != null)
            {
                GWReflectorToggle reflectorToggle = NotificationButtons[i].GetComponent<GWReflectorToggle>();
                if(reflectorToggle != null)
                {
                    // Looks for a property with the slot's name first, and falls back to a public
                    // field of that name on the notification type.
                    System.Type notificationClassType = notificationType.GetType();

                    System.Reflection.PropertyInfo properyInfo = notificationClassType.GetProperty(propName[i]);
                    bool toggleValue = false;

                    if(properyInfo != null)
                    {
                        toggleValue = (bool)properyInfo.GetValue(notificationType, null);
                    }
                    else
                    {
                        System.Reflection.FieldInfo fieldInfo = notificationClassType.GetField(propName[i]);
                        toggleValue = (bool)fieldInfo.GetValue(notificationType);
                    }

                    reflectorToggle.Toggled = toggleValue;
                }
            }
        }

        SizerBox.CalculateBoundsOfAllChildObjects();
        Sizer.ForceRefresh();
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        return false;
    }

    private void OnButtonToggle(bool toggled, string propertyName)
    {
        for(int i = 0; i < NotificationButtons.Length; i++)
        {
            if(NotificationButtons[i] != null)
            {
                GWReflectorToggle reflectorToggle = NotificationButtons[i].GetComponent<GWReflectorToggle>();
                GWObjectPropertyReflector propReflector = reflectorToggle.Reflector;

                // Matches the toggle by property name to find its slot, then reports the slot
                // index before storing the value on the notification.
                if(propReflector.PropertyName == propertyName)
                {
                    OnToggle(toggled, i);

                    switch(propReflector.PropertyName)
                    {
                        case "Device":
                            ThisNotificationData.Device = toggled;
                        break;
                        case "Web":
                            ThisNotificationData.Web = toggled;
                        break;
                    }
                }
            }
        }
    }
    
    public void Toggle(bool toggled)
    {
        
    }
}
