/*
 * Builds a scrolling list of emoji pack entries on the first activation and tears it down when the
 * menu is hidden. Init saves the inspector-set left-navigation links. InitData fills
 * FoundTaskProgress with chat tasks that reward emoji, sorts the released packs with EmojiPackSort
 * (which reads that dictionary), creates one display per pack and appends the displays to the left
 * links. Later activations only rebind each display to fresh task progress. OnMenuHidden calls
 * UnloadData, so the next activation rebuilds and re-sorts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DetailedChatMenuTabPanelEmojiPacks : DetailedChatMenuTabPanel
{
  // Referenced within the prefab and the scene.
  public GWButtonScrollingList EmojiPackScollView = null;
  public EmojiPackDisplay EmojiPackDisplayPrefab = null;

  /// <summary>
  /// Pack displays in sorted order, where index i matches the i-th entry added to the scroll list;
  /// null until InitData runs and again after UnloadData.
  /// </summary>
  protected EmojiPackDisplay[] EmojiPackDisplays = null;

  /// <summary>
  /// Base left-navigation links copied once in Init, so every InitData starts from these rather
  /// than from a list that still holds displays from an earlier load.
  /// </summary>
  protected GWMenuElement[] InitialLinkToLeftElements = null;

  protected bool IsDataInitialized = false;

  #region Init
  public override void Init(GWMenuElement parent)
  {
    if (IsInitialized) { return; }

    InitialLinkToLeftElements = (GWMenuElement[])LeftLinkToSideMenuElements.Clone();

    base.Init(parent);
  }

  protected void InitData()
  {
    if (IsDataInitialized) { return; }

    EmojiPack[] releasedEmojiPacks = EmojiMgr.Inst.ReleasedEmojiPacks;
    GWSizer sizer = EmojiPackScollView.ItemSizer;
    GameObject entryParent = sizer.gameObject;

    InitialSelection = null;

    TaskProgress[] chatTasks = GWGameState.Inst.UserData.ChatTasks;
    // FoundTaskProgress must be cleared and refilled before the sort below, because EmojiPackSort
    // looks packs up in it by id; stale entries from a previous load would skew the order.
    if(FoundTaskProgress == null) { FoundTaskProgress = new Dictionary<int, TaskProgress>(); }
    FoundTaskProgress.Clear();
    List<TaskProgress> tasksWithEmojiRewards = GetTasksWithRewards(chatTasks, RewardType.ChatEmoji, FoundTaskProgress);

    List<GWMenuElement> linkToLeftMenuElements = new List<GWMenuElement>(InitialLinkToLeftElements);

    if(releasedEmojiPacks != null)
    {
      List<EmojiPack> emojiPacks = new List<EmojiPack>(releasedEmojiPacks);
      // Sorts a copy, leaving the manager's array in its own order.
      emojiPacks.Sort(EmojiPackSort);

      int numEmojiPacks = emojiPacks.Count;
      EmojiPackDisplays = new EmojiPackDisplay[numEmojiPacks];

      UIDragScrollView dragScrollView = EmojiPackScollView.GetComponent<UIDragScrollView>();

      for (int i = 0; i < numEmojiPacks; i++)
      {
        EmojiPack emojiPack = emojiPacks[i];
        String name = null;
        TaskProgress taskProgress = GetTaskWithReward(tasksWithEmojiRewards, RewardType.ChatEmoji, emojiPack.Id);

        EmojiPackDisplay scrollEntry = entryParent.InstantiateChild<EmojiPackDisplay>(EmojiPackDisplayPrefab, name);
        scrollEntry.Init(Menu);
        scrollEntry.InitData(emojiPack, taskProgress);
        EmojiPackScollView.AddNewEntry(scrollEntry);
        scrollEntry.ParentDragScrollView = dragScrollView;
        EmojiPackDisplays[i] = scrollEntry;

        linkToLeftMenuElements.Add(scrollEntry);

        // The first entry after sorting becomes the initial selection, which is an unlocked pack
        // whenever any pack is unlocked.
        if (InitialSelection == null)
        {
          InitialSelection = scrollEntry;
        }
      }

      LeftLinkToSideMenuElements = linkToLeftMenuElements.ToArray();
    }

    EmojiPackScollView.ItemSizer.ForceRefresh();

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
    else if (EmojiPackDisplays != null)
    {
      TaskProgress[] chatTasks = GWGameState.Inst.UserData.ChatTasks;
      if (FoundTaskProgress == null) { FoundTaskProgress = new Dictionary<int, TaskProgress>(); }
      FoundTaskProgress.Clear();
      List<TaskProgress> tasksWithRewards = GetTasksWithRewards(chatTasks, RewardType.ChatEmoji, FoundTaskProgress);

      for (int i = 0; i < EmojiPackDisplays.Length; i++)
      {
        String taskId = null;
        if (EmojiPackDisplays[i].TaskProgress != null)
        {
          taskId = EmojiPackDisplays[i].TaskProgress.Id;
        }

        TaskProgress taskProgress = GetTaskFromId(tasksWithRewards, taskId);

        EmojiPackDisplays[i].RefreshData(taskProgress, false);
      }
    }

    base.Activate();
  }

  public override void Deactivate()
  {
    base.Deactivate();
  }
  #endregion

  #region OnMenuHidden
  public override void OnMenuHidden()
  {
    base.OnMenuHidden();
    
    // Dropping the displays here makes the next Activate run InitData again and re-sort with the
    // current unlock and task state.
    UnloadData();
  }
  #endregion

  #region EmojiPack Sorting
  // First compares by unlocked, then by the reward task icon and finally by EmojiPack Ids.
  protected int EmojiPackSort(EmojiPack emojiPackA, EmojiPack emojiPackB)
  {
    Int32 emojiPackIdA = emojiPackA.Id;
    Int32 emojiPackIdB = emojiPackB.Id;

    bool isUnlockedA = TempUserData.IsChatEmojiPackUnlocked(emojiPackIdA);
    bool isUnlockedB = TempUserData.IsChatEmojiPackUnlocked(emojiPackIdB);

    // Want to sort the emojiPacks in descending order of whether they are unlocked.
    int comparison = -isUnlockedA.CompareTo(isUnlockedB);
    if(comparison == 0)
    {
      bool taskFoundA = FoundTaskProgress.ContainsKey(emojiPackIdA);
      bool taskFoundB = FoundTaskProgress.ContainsKey(emojiPackIdB);

      comparison = -taskFoundA.CompareTo(taskFoundB);
      // When both packs have a reward task, higher icon priority comes first, then icon strings in
      // descending order; a missing task or UserTask counts as an empty icon.
      if(comparison == 0 && taskFoundA && taskFoundB)
      {
        TaskProgress taskProgressA = FoundTaskProgress[emojiPackIdA];
        TaskProgress taskProgressB = FoundTaskProgress[emojiPackIdB];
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
      }
    }

    // Remaining ties put purchasable packs ahead of non-purchasable ones.
    if(comparison == 0)
    {
      EmojiMgr emojiMgr = EmojiMgr.Inst;
      bool isPurchasableA = emojiMgr.IsEmojiPackPurchasable(emojiPackIdA);
      bool isPurchasableB = emojiMgr.IsEmojiPackPurchasable(emojiPackIdB);

      comparison = -isPurchasableA.CompareTo(isPurchasableB);
    }

    if(comparison == 0)
    {
      comparison = emojiPackIdA.CompareTo(emojiPackIdB);
    }

    return comparison;
  }
  #endregion

  #region Unload
  protected void UnloadData()
  {
    if (!IsDataInitialized) { return; }
    
    InitialSelection = null;

    LeftLinkToSideMenuElements = new GWMenuElement[0];

    // Removes entries from the last index down, so the indices still to be removed stay valid.
    for (int portraitIndex = EmojiPackDisplays.Length - 1; portraitIndex >= 0; portraitIndex--)
    {
      GWMenuChild entry = EmojiPackScollView.RetrieveEntryAndRemove(portraitIndex);
      UnityEngine.Object.Destroy(entry.gameObject);
    }

    // Object.Destroy only takes effect at the end of the frame, so the sizer's list is cleared
    // then rather than while the removed entries still exist.
    HelperFunctions.DoActionAtEndOfFrame(EmojiPackScollView.ItemSizer.ClearSizingList);
    EmojiPackDisplays = null;

    IsDataInitialized = false;
  }
  #endregion
}
