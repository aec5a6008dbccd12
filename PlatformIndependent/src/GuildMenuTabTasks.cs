/*
 * Shows guild tasks by gem color. While any color has fewer completed tasks than its total, each
 * statue display shows either its current task or its completion bonus, and the grid is shown.
 * Once every color is done, the grid is hidden and a legendary task display is shown and selected,
 * and an achievement and a trophy are awarded. The statue color last reached by D-pad is stored in
 * defaultSelectedTask, read at the end of the frame, and reselected on the next refresh; West
 * presses go straight to the selected element.
 */
using UnityEngine;

public class GuildMenuTabTasks : GuildMenuTab
{
    [Tooltip("This should be in order of the GemColor enum (Blue, Green, Red, Yellow, Purple, Brown)")]
    public GuildTaskDisplayStatue[] TaskDisplays = new GuildTaskDisplayStatue[0];

    public GuildTaskDisplayLegendary LegendaryTaskDisplay;
    public GameObject TaskDisplayParent;
    public GWButton LegendaryTaskContributeButton;

    private GemColor defaultSelectedTask;

    public override void Activate()
    {
        base.Activate();
    }

    public override void RefreshData()
    {
        if (Exiting)
        {
            return;
        }

        bool allTasksDone = true;
        for (int i = 0; i < TaskDisplays.Length; i++)
        {
            // Index i addresses both TaskDisplays and the GuildData arrays, so the display order
            // must match the data order given in the tooltip.
            if (GuildData.TasksCompleted[i] >= GuildData.TasksTotal[i])
            {
                TaskDisplays[i].ShowTasksCompleteBonuses(GuildData.StatueData[i].TaskSkillBonus, GuildData.StatueData[i].TaskSkillBonusAmount);
            }
            else
            {
                // The task number passed is completed plus one: with 2 of 5 done, the display is
                // set up for task 3.
                TaskDisplays[i].SetTask(GuildData.TaskDataCurrent[i], GuildData.TaskProgress[i], GuildData.TasksCompleted[i] + 1, GuildData.IsColorTaskRecommended(i));
                allTasksDone = false;
            }
        }

        if (allTasksDone)
        {
            TaskDisplayParent.SetActive(false);
            LegendaryTaskDisplay.gameObject.SetActive(true);
            // Slot 6 of the task arrays holds the legendary task, past the per-color slots.
            LegendaryTaskDisplay.SetTask(GuildData.TaskDataCurrent[6], GuildData.TaskProgress[6], GWGameState.Inst.UserData);
            Menu.SelectedElement = LegendaryTaskDisplay;
            // This runs on every refresh that finds all tasks done, not only the first one.
            PlatformIndependent.AchievementManager.UpdateAchievementStatic(30, 1);
            GWTrophyMgr.Inst.AwardTrophyChecked("Team Synergy");
        }
        else
        {
            LegendaryTaskDisplay.gameObject.SetActive(false);
            TaskDisplayParent.SetActive(true);

            bool defaultFound = false;
            for (int i = 0; i < TaskDisplays.Length; ++i)
            {
                if (TaskDisplays[i].StatueColor == defaultSelectedTask)
                {
                    Menu.SelectedElement = TaskDisplays[i];
                    defaultFound = true;
                    break;
                }
            }

            // If no display has the remembered color, the first display is selected.
            if (!defaultFound)
            {
                Menu.SelectedElement = TaskDisplays[0];
            }
        }
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        //only need to check our tasks for the west button
        if (controllerEvent.Button == GameController.Buttons.West)
        {
            // West is always consumed by returning true, even with nothing selected, so base
            // handling never sees it.
            if (Menu.SelectedElement != null)
            {
                Menu.SelectedElement.OnControllerEvent(controllerEvent);
            }

            return true;
        }
        else
        {
            if (controllerEvent.IsDPadButton)
            {
                // Deferred to end of frame so the color is read from the selection after the D-pad
                // move has been applied.
                HelperFunctions.DoActionAtEndOfFrame(GetSelectedTaskColorFromSelectedElement);
            }
            
            // While a TroopCardLargeTroop is selected, every non-West event is swallowed here and
            // base handling is skipped.
            if (Menu.SelectedElement as TroopCardLargeTroop != null)
            {
                return true;
            }

            return base.OnControllerEvent(controllerEvent);
        }
    }

    private void GetSelectedTaskColorFromSelectedElement()
    {
        if (Menu != null)
        {
            GuildTaskDisplayStatue task = Menu.SelectedElement as GuildTaskDisplayStatue;
            if (task != null)
            {
                defaultSelectedTask = task.StatueColor;
            }
        }
    }

    public void GoToShopGoldTab()
    {
        GWMenuSuperSystem.Inst.LaunchStore(GWShopData.Tabs.Gold);
    }
}
