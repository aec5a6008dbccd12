/*
 * Shows the kingdom's power tasks as reusable rows, plus labels for the current and next rank, and
 * opens the bonuses menu for this kingdom. RefreshData runs on activation and on every user data
 * change, growing the row array but never shrinking it. The tutorial is a chain of callbacks: the
 * general step, then a highlight of all task rows, then a highlight of the view bonuses button,
 * then a completion step. While TutorialRunning is set, controller input is swallowed.
 */
using UnityEngine;

public class KingdomMenuTabPanelPower : KingdomMenuTabPanel
{
    public UILabel Title;
    public UILabel Subtitle;
    public KingdomPowerTaskItem[] KingdomPowerTaskItems { get; private set; }
    public KingdomPowerTaskItem KingdomPowerTaskPrefab;
    public GWScrollingList ScrollList;
    public UIDragScrollView ScrollView;
    public GWButton ViewBonusesButton;
    public KingdomPowerBonusesMenu KingdomPowerBonusesMenuPrefab;
    public bool TutorialRunning { get; private set; }

    public override void RefreshData() {
        TaskProgress[] taskData = KingdomProgress.Tasks;
        int tasks = taskData.Length;

        // The array only grows: if the task count shrinks, existing rows stay and the rows past
        // the end of the shorter task array are hidden below.
        if (KingdomPowerTaskItems == null || tasks > KingdomPowerTaskItems.Length) {
            KingdomPowerTaskItem[] oldList = KingdomPowerTaskItems;
            KingdomPowerTaskItems = new KingdomPowerTaskItem[tasks];
            if (oldList != null) {
                for (int i = 0; i < oldList.Length; ++i) {
                    KingdomPowerTaskItems[i] = oldList[i];
                }
            }
        }

        for (int i = 0; i < KingdomPowerTaskItems.Length; ++i) {
            KingdomPowerTaskItem powerTaskItem;
            // An empty slot gets a new row from the prefab, and only then is it added to the
            // scroll list, so reused rows are never added twice.
            if (KingdomPowerTaskItems[i] == null) {
                powerTaskItem = Instantiate(KingdomPowerTaskPrefab) as KingdomPowerTaskItem;
                powerTaskItem.Init(Menu);
                powerTaskItem.ParentDragScrollView = ScrollView;
                ScrollList.AddNewEntry(powerTaskItem);
            }
            else {
                powerTaskItem = KingdomPowerTaskItems[i];
            }

            KingdomPowerTaskItems[i] = powerTaskItem;
            // With 6 rows and 4 tasks, rows 0 to 3 get data and rows 4 and 5 stay hidden but keep
            // their place in the list.
            powerTaskItem.gameObject.SetActive(i < tasks);
            if (i < tasks) {
                powerTaskItem.SetData(taskData[i]);
            }
        }

        // The first row links up and the last visible row links down to the bonuses button; with
        // no tasks this is skipped, because tasks - 1 would be -1.
        if (tasks > 0) {
            HelperFunctions.LinkControllerButtons(KingdomPowerTaskItems[0], ViewBonusesButton, GameController.Buttons.DPadUp);
            HelperFunctions.LinkControllerButtons(KingdomPowerTaskItems[tasks - 1], ViewBonusesButton, GameController.Buttons.DPadDown);
        }
        // Force update since the size of the item may have changed
        ScrollList.ItemSizer.ForceRefresh();
        Title.TextId("[POWER_LEVEL_N]", KingdomPowerRank);
        // The subtitle shows the next rank, so at rank 3 it describes the tasks for rank 4.
        Subtitle.TextId("[KINGDOM_POWER_TASKS_DESC]", KingdomPowerRank + 1);
    }

    public void ShowKingdomBonuses() {
        GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(KingdomPowerBonusesMenuPrefab, null, false, false, new KingdomPowerBonusesMenu.InitData(KingdomProgress.Kingdom.Id));
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent) {
        // Returning true consumes the event, so base handling never runs while the tutorial is
        // active.
        if (TutorialRunning) {
            return true;
        }
        return base.OnControllerEvent(controllerEvent);
    }

    public void RunKingdomPowerTutorial() {
        TutorialRunning = true;

        Menu.SelectedElement = null;
        GWMenuSuperSystem.Inst.LaunchTutorialMenu(TutorialMenu.TutorialStep.KingdomPowerGeneral, 0f, 0f,
            TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Center,
            false, null, KingdomPowerTutorial_Tasks);
    }

    private void KingdomPowerTutorial_Tasks() {
        // Every row is highlighted and disabled, including rows hidden by RefreshData; the item
        // sizer stays off until the next step turns it back on.
        GameObject[] gos = new GameObject[KingdomPowerTaskItems.Length];
        for (int i = 0; i < gos.Length; ++i) {
            KingdomPowerTaskItems[i].Disabled = true;
            gos[i] = KingdomPowerTaskItems[i].gameObject;
        }
        ScrollList.ItemSizer.enabled = false;
        GWMenuSuperSystem.Inst.LaunchHighlightTutorialMenu(TutorialMenu.TutorialStep.KingdomPowerTasks, 
            ref gos, -100, 0, TutorialMenu.HorizontalAlignments.Left, TutorialMenu.VerticalAlignments.Below,
            KingdomPowerTutorial_ViewBonuses);
    }
    
    private void KingdomPowerTutorial_ViewBonuses() {
        ScrollList.ItemSizer.enabled = true;
        // Refreshing calls SetData on each row again, which resets Disabled from HasButtonFunction
        // and undoes the disabling done in the tasks step.
        RefreshData();
        GameObject go = ViewBonusesButton.gameObject;
        Vector3 bonusButtonPos = ParentKingdomMenu.GetPositionOfChildRelativeToMenu(go);
        float posX = bonusButtonPos.x;
        // The highlight anchor is raised from the button's position by half its background height.
        float posY = bonusButtonPos.y + ViewBonusesButton.Background.height / 2f;
        // The button is disabled so it cannot be pressed during the highlight, but its normal
        // background is shown so it does not look disabled.
        ViewBonusesButton.Disabled = true;
        ViewBonusesButton.DisabledBackground.enabled = false;
        ViewBonusesButton.Background.enabled = true;
        GWMenuSuperSystem.Inst.LaunchHighlightTutorialMenu(TutorialMenu.TutorialStep.KingdomPowerViewBonuses, 
            ref go, posX, posY, TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Above,
            KingdomPowerTutorial_Complete);
    }

    private void KingdomPowerTutorial_Complete() {
        ViewBonusesButton.Disabled = false;
        GWMenuSuperSystem.Inst.LaunchTutorialMenu(TutorialMenu.TutorialStep.KingdomPowerComplete, 0f, 0f,
            TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Center,
            false, null, null, false);
        // Clearing the flag lets controller events through again, and selection returns to the
        // panel's initial element.
        TutorialRunning = false;
        Menu.SelectedElement = InitialSelection;
    }
}
