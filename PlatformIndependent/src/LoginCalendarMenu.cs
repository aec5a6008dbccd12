/*
 * Builds a tabbed menu from an array of login calendars, one tab button and one content panel per
 * calendar. InitialiseMenuData unpacks the init data and hands the array to
 * InitialiseCalendarData, which builds every tab and then picks the initial tab. Missing or
 * wrong-typed data logs an error and closes the menu instead. Tab buttons already in the prefab
 * are reused by index and extra ones are cloned from the first, so at least one toggle must exist.
 * Once the tabs are built, the daily reward menu is popped from the background.
 */
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public class LoginCalendarMenu : GWTabPanelMenu
{
    public class InitData : GWMenuData
    {
        public LoginCalendarData[] DailyLoginCalendarData;
        public InitData(LoginCalendarData[] dailyLoginCalendarData)
        {
            this.DailyLoginCalendarData = dailyLoginCalendarData;
        }
    }
    protected int ActiveTab;
    protected LoginCalendarData[] DailyLoginCalendarData;

    /// <summary>
    /// Starts at int.MaxValue so that Mathf.Min in CreateNewLoginCalendarTab keeps the lowest
    /// in-progress index. If no calendar is in progress it stays out of range and
    /// InitialiseCalendarData resets it to 0.
    /// </summary>
    protected int InitialTab = int.MaxValue;
    public override int ActiveTabIndex { get { return ActiveTab; } set { ActiveTab = value; } }
    public override int InitialTabIndex { get { return InitialTab; } set { InitialTab = value; } }

    public GWFlatTabButtons TabButtonController;
    public Transform TabContentParent;
    public LoginCalendarMenuTabCalendar TabContentPrefab;
    public UILabel CalendarHelpLabel;

    public override void InitialiseMenuData(GWMenuData menuData)
    {
        InitData adventureInitData = menuData as InitData;

        if(adventureInitData != null)
        {
            InitialiseCalendarData(adventureInitData.DailyLoginCalendarData);
        }
        else
        {
            Debug.LogError("Failed to get daily login data");
            CloseMenu();
        }
    }

    private void InitialiseCalendarData(LoginCalendarData[] loginData)
    {
        DailyLoginCalendarData = loginData;

        if(DailyLoginCalendarData == null)
        {
            Debug.LogError("No daily login calendary data whoop");
            CloseMenu();
            return;
        }

        for(int calendarIndex = 0; calendarIndex < DailyLoginCalendarData.Length; calendarIndex++)
        {
            CreateNewLoginCalendarTab(DailyLoginCalendarData[calendarIndex], calendarIndex);
        }

        if(InitialTab >= DailyLoginCalendarData.Length)
        {
            InitialTab = 0;
        }

        //Remove the daily reward menu from the background now the Login Calendar menu is opened
        GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopBackgroundMenu(GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType(typeof(LoginCalendarDailyRewardMenu)));
    }

    private void CreateNewLoginCalendarTab(LoginCalendarData calendarData, int calendarIndex)
    {
        // Toggles beyond those already present are cloned from the first one. E.g. with 2 toggles
        // and 3 calendars, index 2 clones a new button and registers it with the controller and
        // TabButtons.
        var createNewTab = calendarIndex >= TabButtonController.Toggles.Count;
        GWTabToggle activateButton = createNewTab
            ? Instantiate((GWTabToggle)TabButtonController.Toggles[0], TabButtonController.transform)
            : (GWTabToggle)TabButtonController.Toggles[calendarIndex];
        
        if (createNewTab)
        {
            // Put new button over on the right
            activateButton.transform.SetSiblingIndex(TabButtonController.Toggles.Count + 1);

            TabButtonController.EnsureInToggleList(activateButton);
            TabButtonController.ToggleNames.Add(calendarData.Name.GetLocalisedString());
            TabButtons.Add(activateButton);
            activateButton.Init(this);
        }
        else
        {
            TabButtonController.ToggleNames[calendarIndex] = calendarData.Name.GetLocalisedString();
        }

        activateButton.ToggleLabel.TextId(calendarData.Name.GetLocalisedString()); 

        //Special Case - Adding Icon
        Transform iconTransform = activateButton.transform.Find("Icon");
        UISprite tabIconSprite = null;
        // The Icon child is optional. When found, its sprite is shown only if the calendar names
        // one and is hidden otherwise, so a reused button does not keep an icon it should not
        // show.
        if(iconTransform != null)
        {
            tabIconSprite = iconTransform.GetComponent<UISprite>();
        }
        
        if(tabIconSprite != null)
        {
            if(!string.IsNullOrEmpty(calendarData.TabIconSpriteName))
            {
                tabIconSprite.spriteName = calendarData.TabIconSpriteName;
                tabIconSprite.gameObject.SetActive(true);
            }
            else
            {
                tabIconSprite.gameObject.SetActive(false);
            }
        }

        LoginCalendarMenuTabCalendar dailyLoginTabContent = Instantiate(TabContentPrefab, TabContentParent);
        dailyLoginTabContent.name = "CalendarTab" + LocalizationMgr.GetText(calendarData.Name.GetLocalisedString());
        dailyLoginTabContent.Init(this);

        dailyLoginTabContent.SetCalendarData(calendarData, calendarIndex);

        // Each panel starts hidden and is tied to its button through ActivatedPanel below.
        dailyLoginTabContent.gameObject.SetActive(false);

        // InProgress is set inside SetCalendarData, so this check must come after that call.
        if(dailyLoginTabContent.InProgress)
        {
            InitialTab = Mathf.Min(InitialTab, calendarIndex);
        }

        activateButton.ActivatedPanel = dailyLoginTabContent;
    }
}
