/*
 * Each frame, Update rewrites the status label with the active loader strings, preceded by a
 * newline, but only once user data exists. Init and Activate follow the same sequence as other
 * debug tabs, though no entries are registered.
 */
using UnityEngine;
using HeroData = GWUserData;

/// <summary>
/// Debug tab that only shows loader status; it defines no cheat entries.
/// </summary>
public class DebugTabMenuXboneTab : DebugTabMenuTab
{
    public UILabel StatusText;

    public DebugTabMenuXboneTab()
    {
    }

    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);
        InitializeCheatEntries();
    }

    public override void Activate()
    {
        base.Activate();
        RefreshCheatsList(0);
        SelectFirstElementForController();
    }

    public void Update()
    {
        DrawStatus();
    }
   
    void InitializeCheatEntries()
    {
    }

    void DrawStatus()
    {
        // Unity's implicit bool check on the label also skips a label whose object has been
        // destroyed, not just a null reference.
        if (StatusText)
        {
            StatusText.text = GetStatusText();
        }
    }

    string GetStatusText()
    {
        HeroData heroData = GWGameState.Inst.UserData;
        // Shows nothing until user data exists.
        if (heroData == null)
        {
            return (string.Empty);
        }

        string statusStr = string.Empty;
        // The leading newline starts the loader lines one row below the top of the label.
        statusStr += "\n" + GetActiveLoadersStrings();
        return statusStr;
    }
}
