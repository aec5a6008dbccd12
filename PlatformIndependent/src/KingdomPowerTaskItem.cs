/*
 * Shows one power task as a row: a completion mark, the description, a progress count, text
 * colours and a not-achievable marker. The task type is read from substrings of UserTask.Task,
 * tested in the order "Troops", "Weapon", "Pets", "Classes", and the first match wins. That type
 * decides whether the task is achievable, whether the row is enabled and which menu ButtonFunction
 * opens. SetData stores the task before the checks that read it, so it must run before
 * IsTaskAchievable or ButtonFunction.
 */
using UnityEngine;

public class KingdomPowerTaskItem : GWButtonDraggable
{
    public UISprite CompletedSprite;
    public UILabel TaskDescriptionLabel;
    public UILabel TaskProgressLabel;
    public GameObject NotAchievableGroup;

    public Color TaskCompletedTextColour;
    public Color TaskIncompleteTextColour;

    private TaskProgress TaskProgressData;

    public void SetData(TaskProgress task) {
        CompletedSprite.gameObject.SetActive(task.Completed);
        TaskDescriptionLabel.TextId(task.GetTaskString());
        // In this case the target is IntValueC rather than IntValueX: with X = 1, C = 3 and
        // progress 2, the label formats 2 against 3.
        if (task.UserTask.Task.Contains("Own{x}Classes") && task.UserTask.IntValueX == 1 &&
            !string.IsNullOrEmpty(task.UserTask.Condition) && task.UserTask.IntValueC > 0) {
            // Check in whether they are looking for unique hero classes
            TaskProgressLabel.TextId(TaskProcessor.FormatProgress(task.IntValue0, task.UserTask.IntValueC));
        }
        else {
            TaskProgressLabel.TextId(TaskProcessor.FormatProgress(task.IntValue0, task.UserTask.IntValueX));
        }

        // Stored here because IsTaskAchievable and HasButtonFunction both read TaskProgressData.
        TaskProgressData = task;

        NotAchievableGroup.SetActive(!IsTaskAchievable());

        if (task.Completed) {
            TaskDescriptionLabel.color = TaskCompletedTextColour;
            TaskProgressLabel.color = TaskCompletedTextColour;
        }
        else {
            TaskDescriptionLabel.color = Color.white;
            TaskProgressLabel.color = TaskIncompleteTextColour;
        }

        // Rows whose task type opens no menu are disabled.
        Disabled = !HasButtonFunction();
    }

    public bool IsTaskAchievable() {
        string taskString = TaskProgressData.UserTask.Task;
        // A task that matches none of the substrings counts as achievable.
        bool useful = true;
        // IntValue1 is used as the kingdom id in each branch; because the branches are tested in
        // order, a task string containing both "Troops" and "Classes" is handled as troops.
        if (taskString.ContainsCaseInsenitive("Troops")) {
            // Check if they have enough troops
            KingdomData kingdomData = KingdomDataMgr.Inst.GetKingdomData(TaskProgressData.IntValue1);
            // With IntValueX of 10, the kingdom must list at least 10 released troop ids.
            useful = kingdomData != null && kingdomData.ReleasedTroopIds.Length >= TaskProgressData.UserTask.IntValueX;
            // Check if they have a conditional option
            if (useful &&
                !string.IsNullOrEmpty(TaskProgressData.UserTask.Condition) &&
                TaskProgressData.UserTask.Condition.ContainsCaseInsenitive("BaseRarity")) {

                // Check whether they can obtain enough troops of the required base rarity
                useful = false;
                int[] troopIds = kingdomData.ReleasedTroopIds;
                int troopsFound = 0;
                GWTroopData tempTroopData;
                for (int i = 0; !useful && i < troopIds.Length; ++i) {
                    // Troop ids with no troop data are skipped and not counted.
                    tempTroopData = GWTroopDataMgr.Inst.GetTroopData(troopIds[i]);
                    if (tempTroopData == null) {
                        continue;
                    }
                    // With X = 5 and C = 3, at least five released troops with a rarity index of 3
                    // or more are needed.
                    if (tempTroopData.GetRarityIndex() >= TaskProgressData.UserTask.IntValueC) {
                        troopsFound++;
                    }
                }
                useful = troopsFound >= TaskProgressData.UserTask.IntValueX;
            }
        }
        else if (taskString.ContainsCaseInsenitive("Weapon")) {
            KingdomData kingdomData = KingdomDataMgr.Inst.GetKingdomData(TaskProgressData.IntValue1);
            useful = kingdomData != null && kingdomData.WeaponIds.Length >= TaskProgressData.UserTask.IntValueX;
        }
        else if (taskString.ContainsCaseInsenitive("Pets")) {
            KingdomData kingdomData = KingdomDataMgr.Inst.GetKingdomData(TaskProgressData.IntValue1);
            useful = kingdomData != null && kingdomData.PetIds.Length >= TaskProgressData.UserTask.IntValueX;
        }
        else if (taskString.ContainsCaseInsenitive("Classes")) {
            // Check to see whether the class is available to unlock
            HeroClassData heroClassData = GWGameState.Inst.WorldData.GetHeroClassForKingdom(TaskProgressData.IntValue1);
            // A class task is achievable only when the kingdom has a hero class and that class is
            // released.
            useful = heroClassData != null &&
                GWGameState.Inst.EconomyModel.IsClassReleased(heroClassData.Code);
        }

        return useful;
    }

    private bool HasButtonFunction() {
        string taskString = TaskProgressData.UserTask.Task;
        // Because && binds tighter than ||, the hero class lookup applies only to "Classes" tasks.
        return taskString.ContainsCaseInsenitive("Troops") ||
            taskString.ContainsCaseInsenitive("Weapon") ||
            taskString.ContainsCaseInsenitive("Pets") ||
            taskString.ContainsCaseInsenitive("Classes") &&
                GWGameState.Inst.WorldData.GetHeroClassForKingdom(TaskProgressData.IntValue1) != null;
    }

    public void ButtonFunction() {
        string taskString = TaskProgressData.UserTask.Task;
        if (taskString.ContainsCaseInsenitive("Troops")) {
            GWMenuSuperSystem.Inst.LaunchTroopsMenu(TroopCollectionMenu.UIModes.Troops, filteredKingdomId: TaskProgressData.IntValue1);
        }
        else if (taskString.ContainsCaseInsenitive("Weapon")) {
            // Weapons use the long overload with IntValue1 passed in two places; troops and pets
            // use the named kingdom filter.
            GWMenuSuperSystem.Inst.LaunchTroopsMenu(TroopCollectionMenu.UIModes.Weapons, -1, false, -1, "All", TaskProgressData.IntValue1,
                null, false, TutorialMenu.TutorialStep.Unset, TaskProgressData.IntValue1);
        }
        else if (taskString.ContainsCaseInsenitive("Pets")) {
            GWMenuSuperSystem.Inst.LaunchTroopsMenu(TroopCollectionMenu.UIModes.Pets, filteredKingdomId: TaskProgressData.IntValue1);
        }
        else if (taskString.ContainsCaseInsenitive("Classes")) {
            HeroClassData heroClassData = GWGameState.Inst.WorldData.GetHeroClassForKingdom(TaskProgressData.IntValue1);
            // A class task opens the upgrade menu only when the user already owns the class;
            // otherwise the press does nothing.
            if (heroClassData != null && GWGameState.Inst.UserData.HasClass(heroClassData.Code)) {
                GWMenuSuperSystem.Inst.LaunchUpgradeMenu(heroClassData);
            }
        }
    }
}
