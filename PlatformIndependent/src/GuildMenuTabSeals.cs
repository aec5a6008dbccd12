using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GuildMenuTabSeals : GuildMenuTab
{
  [Header("Seal Chest")]
  public UISprite[] SealChestIcons;
  public UILabel[] SealChestUpgradeText;

  [Header("Daily Collection")]
  public UILabel PlayerWeeklySeals;
  public UILabel GuildWeeklySeals;

  [Header("Seal Task Table")]
  public GWButton BtnClaimAll;
  public GuildSealTaskDisplay SealTaskDisplayPrefab;
  public Transform SealTasksParent;

  public static Color TaskWaitingColor = new Color32(153, 153, 153, 255);
  public static Color TaskReadyColor = new Color32(255, 255, 255, 255);

  int[] GuildSealChestUpgrades;

  private List<GuildSealTaskDisplay> SealTasks = new List<GuildSealTaskDisplay>();
  const float TASK_SPACING = -40.0f;

  private int GuildChestLevelPrevious;
  private bool Busy = false;

  public OrbType OrbOfClans { get { return OrbType.Clans; } }
  public OrbType MajorOrbOfClans { get { return OrbType.ClansMajor; } }

  public override void RefreshData()
  {
    GWEconomyModel emodel = GWGameState.Inst.EconomyModel;
    GuildSealChestUpgrades = emodel.GuildSealsChestUpgrades;

    int[] userTasksComplete = GWGameState.Inst.UserData.SealsTasksCompleteWeekly;
    // A missing array is treated as zero completions for every reward, which leaves all tasks
    // unclaimable and Claim All disabled.
    if(userTasksComplete == null)
    {
      userTasksComplete = new int[emodel.GuildSealsRewards.Length];
    }

    UpdateChestUpgradeValues(GuildData.SealsWeekly);

    UpdateWeeklyCollectedSeals();
    UpdateSealTasks(emodel.GuildSealsRewards, userTasksComplete);


    if(GuildChestLevelPrevious != 0 && GuildChestLevelPrevious < GuildData.ChestLevel)
    {
    }

    GuildChestLevelPrevious = GuildData.ChestLevel;

    // In case the weekly tasks finished by other members, disabling the claim button,
    // we need to move selection off of the claim button if it is currently the selected
    // element, which will happen when the user is navigating the menu using the controller.
    //
    // For touch controls, we mostly don't care, since nothing will be highlighted (we're
    // assuming, though, that touch isn't being used at the same time as other controls).
    if (Menu.SelectedElement == BtnClaimAll && BtnClaimAll.Disabled)
    {
      // Give selection to the left side of the claim button.
      if (BtnClaimAll.LinkLeft != null)
        Menu.SelectedElement = BtnClaimAll.LinkLeft;
      else if (BtnClaimAll.LinkRight != null)
        Menu.SelectedElement = BtnClaimAll.LinkRight;
    }
  }

  public override void Activate()
  {
    base.Activate();
    // In case the weekly tasks finished by other members, disabling the claim button,
    // we need to move selection off of the claim button if it is currently the selected
    // element, which will happen when the user is navigating the menu using the controller.
    //
    // For touch controls, we mostly don't care, since nothing will be highlighted (we're
    // assuming, though, that touch isn't being used at the same time as other controls).
    if (Menu.SelectedElement == BtnClaimAll && BtnClaimAll.Disabled)
    {
      // Give selection to the left side of the claim button.
      if (BtnClaimAll.LinkLeft != null)
        Menu.SelectedElement = BtnClaimAll.LinkLeft;
      else if (BtnClaimAll.LinkRight != null)
        Menu.SelectedElement = BtnClaimAll.LinkRight;
    }
  }

  public override bool OnControllerEvent(ControllerEvent controllerEvent)
  {
    if (Busy)
    {
      return true;
    }

    // Obey disabled buttons links by ignoring the event.
    if (controllerEvent.IsDPadButton)
    {
      GWButton nextButton = HelperFunctions.GetLinkedMenuElement(Menu.SelectedElement, controllerEvent.Button) as GWButton;
      if (nextButton != null && nextButton.Disabled)
        return true;    //Ignore the event
    }

    return base.OnControllerEvent(controllerEvent);
  }

  /// <summary>
  /// Claims all available seals. 
  /// </summary>
  public void ClaimSeals()
  {
    StartCoroutine(ClaimSealsAsync());
  }

  /// <summary>
  /// Opens the use orb menu.
  /// </summary>
  public void OpenUseOrbMenu()
  {
    GWMenuSuperSystem.Inst.LaunchChoiceMenu(BaseChoiceMenu.MenuType.UseClanOrb);
  }

  /// <summary>
  /// Navigates to the guild shop
  /// </summary>
  public void GoToShop()
  {
    GuildMenu.ToggleOnTab(4);
  }

  private IEnumerator ClaimSealsAsync()
  {
    Busy = true;
    // Data is refreshed only after the claim request finishes, so task counts and the button state
    // reflect the result.
    yield return GWMenuSuperSystem.Inst.DoWithLoadingScreen(GWClaimSealsLoader.DoRequest(OrbType.None));
    RefreshData();
    Busy = false;
  }

  private void UpdateSealTasks(GuildSealReward[] sealRewards, int[] userTasksComplete)
  {
    bool hasAnyTasksToClaim = false;
    GuildSealTaskDisplay task = null;
    int tasksForToday = 0;
    for (int i = 0; i < sealRewards.Length; ++i)
    {
      // Displays are reused across refreshes and created only when there are more rewards than
      // existing displays; surplus displays are kept.
      if (i >= SealTasks.Count)
      {
        task = GameObject.Instantiate(SealTaskDisplayPrefab) as GuildSealTaskDisplay;
        task.transform.parent = SealTasksParent;
        // Tasks stack downward 40 units apart; task 2 is at y = -80.
        task.transform.localPosition = new Vector3(0, i * TASK_SPACING, 0);
        task.transform.localScale = Vector3.one;
        task.transform.localRotation = Quaternion.identity;
        SealTasks.Add(task);
      }
      else
      {
        task = SealTasks[i];
      }

      if (userTasksComplete.Length <= i)
      {
        tasksForToday = 0;
        Debug.LogWarning("userTasksComplete array is shorter than sealRewards array!");
      }
      else
      {
        // Claim All is enabled if any single task has a completion count above zero.
        hasAnyTasksToClaim = userTasksComplete[i] > 0 ? true : hasAnyTasksToClaim;
        tasksForToday = userTasksComplete[i];
      }

      // The last argument is true on even rows, alternating row styling.
      task.Init(sealRewards[i].Amount, string.Format("[SEALS_TASK_{0}]", sealRewards[i].Type.ToUpper()), tasksForToday, i % 2 == 0 ? true : false);
    }

    BtnClaimAll.Disabled = !hasAnyTasksToClaim;
  }

  private void UpdateWeeklyCollectedSeals()
  {
    int playerWeeklyCollectedSeals = GWGameState.Inst.UserData.GuildSealsWeekly;
    int maxGuildEarnableSeals = GWGameState.Inst.EconomyModel.GuildSealsWeeklyMaxGuild;

    // The cap shown is the larger of collected and the user maximum, so the count never exceeds
    // the cap; 12 collected against a cap of 10 reads "12 / 12".
    PlayerWeeklySeals.text = string.Format("{0} / {1}", HelperFunctions.LocalizeInt(playerWeeklyCollectedSeals), HelperFunctions.LocalizeInt(Mathf.Max(playerWeeklyCollectedSeals, GWGameState.Inst.UserData.GuildSealsWeeklyMaxUser)));
    // The guild count is clamped to the guild maximum, so it never reads past "max / max".
    GuildWeeklySeals.text = string.Format("{0} / {1}", HelperFunctions.LocalizeInt(Mathf.Min(GuildData.SealsWeekly,maxGuildEarnableSeals)), HelperFunctions.LocalizeInt(maxGuildEarnableSeals));
  }

  private void UpdateChestUpgradeValues(int guildCollectedSeals)
  {
    UpdateSealChestValues(guildCollectedSeals, GuildSealChestUpgrades);
  }

  private void UpdateSealChestValues(int collectedSeals, int[] chestUpgradeValues)
  {
    // Iterates by label count, so chestUpgradeValues and SealChestIcons must be at least that
    // long.
    for (int i = 0; i < SealChestUpgradeText.Length; ++i)
    {
      // A tier counts as unlocked once the seals reach its threshold exactly.
      bool IsUnlocked = collectedSeals >= chestUpgradeValues[i];
      SealChestUpgradeText[i].text = string.Format("{0} {1}", chestUpgradeValues[i].ToString("N0"), LocalizationMgr.GetText("[SEALS]"));
      SealChestUpgradeText[i].color = IsUnlocked ? TaskReadyColor : TaskWaitingColor;
      SealChestIcons[i].color = IsUnlocked ? TaskReadyColor : TaskWaitingColor;
    }
  }
}
