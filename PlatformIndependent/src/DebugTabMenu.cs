/*
 * A debug tab panel whose tabs are indexed by the TabType enum. It holds the cheat entry prefabs
 * used to build cheat rows, disables tab buttons that have no panel, and shows version and server
 * text. The active tab is saved in a static field on pop and restored as the initial tab on the
 * next push. Input is swallowed while the log reporter is showing.
 */
using System;
using UnityEngine;

public class DebugTabMenu : GWTabPanelMenu
{
    [Serializable]
    public class CheatElements
    {
        public CheatEntryNumber CheatNumberEntryPrefab;
        public CheatEntryButton CheatButtonEntryPrefab;
        public CheatEntryCheckbox CheatCheckboxEntryPrefab;
        public CheatEntryList CheatListEntryPrefab;
        public CheatEntryTaskList CheatTaskListEntryPrefab;
    }
    public enum TabType
    {
        General,
        Troops,
        Tasks,
        Classes,
        Soulforge,
        LiveEvents,
        Xbone,

        /// <summary>
        /// Count follows the real tabs, so its value equals their number.
        /// </summary>
        Count,
    }

    public DebugTabMenu.CheatElements CheatUIElements;

    public UILabel Version;
    public TabType InitialTab { get; private set; }
    public TabType ActiveTab { get; private set; }

    // last tab saved the next time the panel is opened
    private static int LastSavedTabIndex = -1;

	public override int ActiveTabIndex { get { return (int)ActiveTab; } set { ActiveTab = (TabType)value; } }
    public override int InitialTabIndex { get { return (int)InitialTab; } set { InitialTab = (TabType)value; } }

    public override bool InputBlocked => base.InputBlocked || LogReporter.Reporter.ShowReporter;

    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);

        // A tab button with no ActivatedPanel is disabled rather than removed, which keeps the
        // indices aligned with TabType.
        for (int i = 0; i < TabButtons.Count; i++)
        {
            if (TabButtons[i] != null)
            {
                if (TabButtons[i].ActivatedPanel == null)
                {
                    TabButtons[i].Disabled = true;
                }
            }
            else
            {
                Debug.LogError(string.Format("DebugTabMenu::Init TabButton or ActivatedPanel at index {0} is null", i));
            }
        }

        SetVersionLabelData();
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // Returning true reports the event as handled, so blocked input never reaches base
        // handling.
        if (InputBlocked) { return true; }

        return base.OnControllerEvent(controllerEvent);
    }

    public override void OnPush()
    {
        if(LastSavedTabIndex > 0)
        {
            InitialTabIndex = LastSavedTabIndex;
        }

        base.OnPush();

    }

    public override void OnPop()
    {
        base.OnPop();

        LastSavedTabIndex = ActiveTabIndex;

    }

    private void SetVersionLabelData()
    {
        // Reads a "Version" text asset from Resources, falling back to "Unknown" when it is
        // missing. The server id is appended on a new line.
        TextAsset versionFile = Resources.Load<TextAsset>("Version");

        if (versionFile != null)
        {
            Version.text = "Version: " + versionFile.text;
        }
        else
        {
            Version.text = "Version: Unknown";
        }

        Version.text += "\nServer: " + GoWApplication.EnvironmentID;
    }
}
