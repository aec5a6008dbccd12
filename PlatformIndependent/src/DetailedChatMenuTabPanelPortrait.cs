/*
 * Lays out the released chat portraits as a centred grid of selectable entries and lets the player
 * equip one. Init and InitData record the equipped id as PortraitIdOnPush. InitData fills
 * FoundTaskProgress from chat tasks that reward portraits before sorting the ids with
 * PortraitDisplaySort, which reads it, then positions each display, wires grid gamepad navigation
 * and focuses the equipped entry. Clicking an entry sets the user's PortraitId and refreshes every
 * display's equipped flag. SaveRequired compares against PortraitIdOnPush, and OnMenuHidden
 * unloads the grid so the next Activate rebuilds it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DetailedChatMenuTabPanelPortrait : DetailedChatMenuTabPanel
{
  // Referenced within the prefab and the scene.
  public GWButtonScrollingList PortraitScollView = null;
  public PortraitPackDisplay PortraitDisplayPrefab = null;

  protected PortraitPackDisplay[] PortraitDisplays = null;

  protected GWMenuElement[] InitialLinkToLeftElements = null;

  protected bool IsDataInitialized = false;

  /// <summary>
  /// Portrait id that was equipped when the panel last loaded or when SaveRequired last ran; -1
  /// until Init.
  /// </summary>
  protected Int32 PortraitIdOnPush = -1;

  #region Init
  public override void Init(GWMenuElement parent)
  {
    if (IsInitialized) { return; }

    InitialLinkToLeftElements = (GWMenuElement[])LeftLinkToSideMenuElements.Clone();

    PortraitIdOnPush = GWGameState.Inst.UserData.PortraitId;

    base.Init(parent);
  }

  /// <summary>
  /// spacing is the gap in local units between neighbouring entries, applied both across and down.
  /// </summary>
  protected void InitData(float spacing = 10f)
  {
    if (IsDataInitialized) { return; }

    // Re-reading the id here resets the SaveRequired baseline each time the grid is rebuilt.
    PortraitIdOnPush = GWGameState.Inst.UserData.PortraitId;

    int[] releasedPortraitIds = SocialMgr.Inst.GetReleasedPortraitIds();
    GameObject entryParent = PortraitScollView.EntryParent;

    InitialSelection = null;

    TaskProgress[] chatTasks = GWGameState.Inst.UserData.ChatTasks;
    if (FoundTaskProgress == null) { FoundTaskProgress = new Dictionary<int, TaskProgress>(); }
    FoundTaskProgress.Clear();
    List<TaskProgress> tasksWithPortraitRewards = GetTasksWithRewards(chatTasks, RewardType.ChatPortrait, FoundTaskProgress);

    List<GWMenuElement> linkToLeftMenuElements = new List<GWMenuElement>(InitialLinkToLeftElements);

    if(releasedPortraitIds != null)
    {
      List<int> portraitIds = new List<int>(releasedPortraitIds);
      portraitIds.Sort(PortraitDisplaySort);

      int numPortraits = portraitIds.Count;

      // For grid gamepad navigation it is important that all entries are equal size.
      UISprite example = PortraitDisplayPrefab.Background;
      // Every entry is taken to be the size of the prefab's background, rounded to whole units.
      int itemWidth = Mathf.RoundToInt(example.width);
      int itemHeight = Mathf.RoundToInt(example.height);

      // Worked example with a width of 400, an item width of 100 and a spacing of 10:
      // entriesPerLine = floor(400/100) = 4. Ten portraits give ceil(2.5 - 0.005) = 3 lines and
      // eight give ceil(1.995) = 2, because the subtraction stops a quotient within 0.005 above a
      // whole number from adding a line. initialOffset = (400 - 100 - 10) / 2 = 145. Spacing is
      // not counted when fitting entries per line.
      float scrollViewWidth = PortraitScollView.GetComponent<UIWidget>().width;

      // Determine how many entries fit per line.
      int entriesPerLine = Mathf.FloorToInt(scrollViewWidth / itemWidth);

      // Determine number of lines by dividing total number of items by number per line.
      int totalLines = Mathf.CeilToInt((((float)releasedPortraitIds.Length) / ((float)entriesPerLine)) - 0.005f);

      // Determine the initial offset. This should moves all entries to the center of the assigned grid.
      float initialOffset = ((scrollViewWidth - itemWidth - spacing) * 0.5f);

      // Index of the entry to scroll to; it ends as the equipped portrait's index, or 0 if that
      // portrait is absent.
      int focusedIndex = 0;

      PortraitDisplays = new PortraitPackDisplay[numPortraits];

      // One list per grid row, filled left to right and handed to the grid navigation helper.
      List<GWMenuElement>[] buttonMatrix = new List<GWMenuElement>[totalLines];

      UIDragScrollView dragScrollView = PortraitScollView.GetComponent<UIDragScrollView>();

      for (int i = 0; i < numPortraits; i++)
      {
        int portraitId = portraitIds[i];
        String name = null;
        TaskProgress taskProgress = GetTaskWithReward(tasksWithPortraitRewards, RewardType.ChatPortrait, portraitId);

        // Placement is row-major, and the position set below is x = column·(itemWidth+spacing) −
        // initialOffset, y = −row·(itemHeight+spacing). With 4 per line, items of 100 by 100, a
        // spacing of 10 and an offset of 145, i = 7 falls in row 1, column 3, at (185, −110).
        int row = (i / entriesPerLine);
        int column = (i % entriesPerLine);

        PortraitPackDisplay scrollEntry = entryParent.InstantiateChild<PortraitPackDisplay>(PortraitDisplayPrefab, name);
        scrollEntry.Init(Menu);
        // The click handler captures this iteration's portraitId, and it only writes PortraitId
        // and refreshes the equipped flags when a different portrait is chosen.
        scrollEntry.InitData(portraitId, taskProgress, (portraitId == PortraitIdOnPush), delegate 
        {
          GWUserData userData = GWGameState.Inst.UserData;
          if (portraitId != userData.PortraitId)
          {
            GWGameState.Inst.UserData.PortraitId = portraitId;
            UpdateEquippedStatus();
          }
        });
        PortraitScollView.AddNewEntry(scrollEntry);
        scrollEntry.ParentDragScrollView = dragScrollView;
        PortraitDisplays[i] = scrollEntry;

        // The offset is incorporated into the local positions of the display.
        scrollEntry.transform.localPosition = new Vector3((itemWidth * column + spacing * column - initialOffset), -(itemHeight * row + spacing * row));

        // Only the first entry of each row is linked to the side menu on the left.
        if(column == 0)
        {
          linkToLeftMenuElements.Add(scrollEntry);
        }

        if(buttonMatrix[row] == null) { buttonMatrix[row] = new List<GWMenuElement>(entriesPerLine); }
        buttonMatrix[row].Add(scrollEntry);

        // The first entry is the default selection, but the equipped portrait overrides it
        // wherever it falls in the order.
        if (InitialSelection == null || portraitId == PortraitIdOnPush)
        {
          InitialSelection = scrollEntry;
          focusedIndex = i;
        }
      }

      HelperFunctions.LinkGamepadNavigationForButtonGrid(buttonMatrix, true, false, true);

      LeftLinkToSideMenuElements = linkToLeftMenuElements.ToArray();

      ForceFocusOnScrollListIndex(PortraitScollView, focusedIndex);
    }

    IsDataInitialized = true;
  }

  #endregion

  #region Activate / Deactivate
  public override void Activate()
  {
    if (!IsDataInitialized)
    {
      InitData();
    }
    else if(PortraitDisplays != null)
    {
      // Later activations keep the existing order and positions, rebinding each display to the
      // fresh task with the same id and re-marking which portrait is equipped.
      int currentPortraitId = GWGameState.Inst.UserData.PortraitId;

      TaskProgress[] chatTasks = GWGameState.Inst.UserData.ChatTasks;
      if (FoundTaskProgress == null) { FoundTaskProgress = new Dictionary<int, TaskProgress>(); }
      FoundTaskProgress.Clear();
      List<TaskProgress> tasksWithPortraitRewards = GetTasksWithRewards(chatTasks, RewardType.ChatPortrait, FoundTaskProgress);

      for (int i = 0; i < PortraitDisplays.Length; i++)
      {
        String taskId = null;
        if (PortraitDisplays[i].TaskProgress != null)
        {
          taskId = PortraitDisplays[i].TaskProgress.Id;
        }

        TaskProgress taskProgress = GetTaskFromId(tasksWithPortraitRewards, taskId);

        PortraitDisplays[i].RefreshData(taskProgress, (PortraitDisplays[i].PortraitIndex == currentPortraitId));
      }
    }

    base.Activate();
  }

  public override void Deactivate()
  {
    base.Deactivate();
  }
  #endregion

  /// <summary>
  /// Reports whether the equipped portrait changed since the last baseline, then moves the baseline
  /// to the current id, so a second call with no change in between returns false.
  /// </summary>
  public override Boolean SaveRequired()
  {
    Boolean isSaveRequired = false;

    GWUserData userData = GWGameState.Inst.UserData;
    if(userData.PortraitId != PortraitIdOnPush)
    {
      isSaveRequired = true;
    }
    PortraitIdOnPush = userData.PortraitId;

    return isSaveRequired;
  }

  #region OnMenuHidden
  public override void OnMenuHidden()
  {
    base.OnMenuHidden();
    
    UnloadData();
  }
  #endregion

  #region Portrait Equipped
  /// <summary>
  /// Pushes the equipped flag to every display, true only for the one whose PortraitIndex equals
  /// the user's current portrait id.
  /// </summary>
  protected void UpdateEquippedStatus()
  {
    if (PortraitDisplays == null || PortraitDisplays.Length <= 0) { return; }

    Int32 currentPortraitId = GWGameState.Inst.UserData.PortraitId;

    for (int i = 0; i < PortraitDisplays.Length; i++)
    {
      PortraitDisplays[i].UpdateEquippedStatus(currentPortraitId == PortraitDisplays[i].PortraitIndex);
    }
  }
  #endregion

  #region Unload
  protected void UnloadData()
  {
    if (!IsDataInitialized) { return; }

    InitialSelection = null;

    LeftLinkToSideMenuElements = new GWMenuElement[0];

    // Removes entries from the last index down, so the indices still to be removed stay valid.
    for (int portraitIndex = PortraitDisplays.Length - 1; portraitIndex >= 0; portraitIndex--)
    {
      GWMenuChild entry = PortraitScollView.RetrieveEntryAndRemove(portraitIndex);
      UnityEngine.Object.Destroy(entry.gameObject);
    }

    PortraitDisplays = null;

    IsDataInitialized = false;
  }
  #endregion

  #region Portrait Sorting
  // First compares by unlocked, then by the reward task icon and finally by portrait ids.
  protected int PortraitDisplaySort(int portraitIdA, int portraitIdB)
  {
    bool isUnlockedA = TempUserData.IsChatPortraitUnlocked(portraitIdA);
    bool isUnlockedB = TempUserData.IsChatPortraitUnlocked(portraitIdB);

    // Want to sort the portraits in descending order of whether they are unlocked.
    int comparison = -isUnlockedA.CompareTo(isUnlockedB);
    if (comparison == 0)
    {
      bool taskFoundA = FoundTaskProgress.ContainsKey(portraitIdA);
      bool taskFoundB = FoundTaskProgress.ContainsKey(portraitIdB);

      comparison = -taskFoundA.CompareTo(taskFoundB);
      // When both portraits have a reward task, higher icon priority comes first, then icon
      // strings in descending order, then the smaller IntValueX; a missing task or UserTask counts
      // as an empty icon and 0.
      if (comparison == 0 && taskFoundA && taskFoundB)
      {
        TaskProgress taskProgressA = FoundTaskProgress[portraitIdA];
        TaskProgress taskProgressB = FoundTaskProgress[portraitIdB];
        UserTask userTaskA = (taskProgressA == null) ? null : taskProgressA.UserTask;
        UserTask userTaskB = (taskProgressB == null) ? null : taskProgressB.UserTask;
        string iconStrA = (userTaskA == null) ? String.Empty : userTaskA.Icon;
        string iconStrB = (userTaskB == null) ? String.Empty : userTaskB.Icon;
        int taskIconPriorityA = GetTaskIconPriority(iconStrA);
        int taskIconPriorityB = GetTaskIconPriority(iconStrB);

        comparison = -taskIconPriorityA.CompareTo(taskIconPriorityB);

        // Secondary ordering for the icons if their priorities are the same.
        if(comparison == 0)
        {
          comparison = -iconStrA.CompareTo(iconStrB);
        }

        // Tertiary ordering for the icons if their priorities are the same use RequiredAmount (if TaskProgress exists)
        if (comparison == 0)
        {
          Int32 requiredAmountA = (userTaskA == null) ? 0 : userTaskA.IntValueX;
          Int32 requiredAmountB = (userTaskB == null) ? 0 : userTaskB.IntValueX;
          comparison = requiredAmountA.CompareTo(requiredAmountB);
        }
      }
    }

    // Next, purchasable portraits follow unlockable portraits.
    if (comparison == 0)
    {
      SocialMgr socialMgr = SocialMgr.Inst;
      bool isPurchasableA = socialMgr.IsPortraitPurchasable(portraitIdA);
      bool isPurchasableB = socialMgr.IsPortraitPurchasable(portraitIdB);

      comparison = -isPurchasableA.CompareTo(isPurchasableB);
    }

    // Lastly, the ids themselves are used for sorting.
    if (comparison == 0)
    {
      comparison = portraitIdA.CompareTo(portraitIdB);
    }

    return comparison;
  }
  #endregion
}
