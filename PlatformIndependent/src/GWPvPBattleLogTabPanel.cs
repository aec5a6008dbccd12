/*
 * Builds a fixed pool of 20 battle-log rows on Init, stacked vertically in a scrolling list. On
 * each activation it copies the game state's battle logs into them, showing one row per entry and
 * hiding the rest. The logs array is cached by reference, so reactivating with the same array
 * skips rebinding. Clicking a row opens the profile of the player whose id that row stores.
 */
using System.Collections.Generic;
using UnityEngine;

public class GWPvPBattleLogTabPanel : GWPvPTabPanel
{
    public GWPvPBattleLogButton BattleLogButtonPrefab;
    public GWScrollingList BattleLogScrollingList;

    public UILabel NoFightsAvailableLabel;

    private List<GWPvPBattleLogButton> BattleLogButtons;

    private BattleLogEntry[] cachedBattleLogs;

    private GWUserData UserData
    {
        get
        {
            return GWGameState.Inst.UserData;
        }
    }

    /// <summary>
    /// Set to the last filled row index, at least 0, when rows are left hidden, and reset to -1 on
    /// deactivation.
    /// </summary>
    private int BattleLogStoppedIndex = -1;

    #region extends GWMenuPanel
    #region Initialisation

    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);

        BattleLogButtons = new List<GWPvPBattleLogButton>();

        float height = -1.0f;
        bool isFirst = true;

        // get the drag scroll reference
        UIDragScrollView dragScrollView = BattleLogScrollingList.GetComponent<UIDragScrollView>();

        // Twenty rows are created, so logs beyond the twentieth are never shown.
        for (int i = 0; i < 20; i++)
        {
            GWPvPBattleLogButton battleLogButton = Instantiate(BattleLogButtonPrefab);
            BattleLogButtons.Add(battleLogButton);
            BattleLogScrollingList.AddNewEntry(battleLogButton);
            battleLogButton.Init(parent);
            battleLogButton.ParentDragScrollView = dragScrollView;

            // calculate the interval size
            height = isFirst ? HelperFunctions.CalculateHeightInterval(battleLogButton.Background, 20.0f) : height;

            isFirst = false;

            Vector3 localPos1 = battleLogButton.transform.localPosition;
            localPos1.x = 0.0f;
            battleLogButton.transform.localPosition = localPos1;

            // After its x is zeroed, row i moves down by i times the spacing. For example, row 3
            // sits 3 spacings below its start.
            battleLogButton.transform.localPosition -= new Vector3(0.0f, i * height, 0.0f);

            // The lambda captures the loop's own battleLogButton, so each row's click passes that
            // row itself.
            EventDelegate.Set(battleLogButton.OnClick, () => { ViewPlayerProfile(battleLogButton); });
        }

        // set selected
        InitialSelection = BattleLogButtons[0];
    }

    #endregion

    #region Activation

    public override void Activate()
    {
        base.Activate();

        BattleLogEntry[] battleLogs = GWGameState.Inst.BattleLogs;

        // Null or empty logs become an empty array, so the binding loop runs zero times and every
        // row is hidden.
        if (battleLogs == null || battleLogs.Length <= 0)
        {
            battleLogs = new BattleLogEntry[0];
            NoFightsAvailableLabel.gameObject.SetActive(true);
        }
        else
        {
            NoFightsAvailableLabel.gameObject.SetActive(false);
        }

        // This is a reference comparison: the same array instance means the rows already show
        // these entries.
        if (cachedBattleLogs == battleLogs)
        {
            return;
        }

        cachedBattleLogs = battleLogs;

        int battleLogIndex = 0;
        // Stops at whichever is shorter, the log count or the row count.
        for (; battleLogIndex < battleLogs.Length && battleLogIndex < BattleLogButtons.Count; battleLogIndex++)
        {
            GWPvPBattleLogButton battleLog = BattleLogButtons[battleLogIndex];
            battleLog.SetResults(ref battleLogs[battleLogIndex]);

            if (!battleLog.gameObject.activeSelf)
            {
                battleLog.gameObject.SetActive(true);
            }
        }

        // if not all are active
        if (battleLogIndex < BattleLogButtons.Count)
        {
            // Example: 5 logs leave battleLogIndex at 5, so the stored index is 4. With 0 logs it
            // would be -1, which is clamped to 0.
            BattleLogStoppedIndex = battleLogIndex - 1;
            BattleLogStoppedIndex = BattleLogStoppedIndex < 0 ? 0 : BattleLogStoppedIndex;

            // reset
            for (; battleLogIndex < BattleLogButtons.Count; battleLogIndex++)
            {
                BattleLogButtons[battleLogIndex].gameObject.SetActive(false);
            }
        }
    }

    public override void Deactivate()
    {
        base.Deactivate();
        BattleLogStoppedIndex = -1;
    }

    #endregion
    #endregion


    #region Input

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // The base handler runs, but false is always returned, so the event counts as unhandled.
        base.OnControllerEvent(controllerEvent);

        return false;
    }

    public void ViewPlayerProfile(GWPvPBattleLogButton battleLogButton)
    {
        GWMenuSuperSystem.Inst.LaunchHonorHeroProfileMenu(battleLogButton.UserId, null, false);
    }
    #endregion
}
