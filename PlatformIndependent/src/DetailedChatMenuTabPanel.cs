using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the detailed chat menu's tabs. It links the panel's left column to the side menu of
/// tabs, and finds the chat tasks whose reward is one of the items a tab lists.
/// </summary>
public abstract class DetailedChatMenuTabPanel : GWTabPanel
{
    public DetailedChatMenu.TabType TabType;

    /// <summary>
    /// Task icon sprite names, highest priority first; an icon not listed has the lowest priority.
    /// </summary>
    public string[] TaskIconPriorities = new string[0];

    [SerializeField]
    private GWMenuElement[] _LeftLinkToSideMenuElements = new GWMenuElement[0];

    /// <summary>
    /// The elements whose d-pad left goes to this tab's button in the side menu. Setting them on an
    /// active panel links them at once.
    /// </summary>
    public GWMenuElement[] LeftLinkToSideMenuElements
    {
        get { return _LeftLinkToSideMenuElements; }
        set
        {
            _LeftLinkToSideMenuElements = value ?? new GWMenuElement[0];
            if (gameObject.activeInHierarchy)
            {
                LinkToSideMenu();
            }
        }
    }

    /// <summary>
    /// The task found for each item id, filled by GetTasksWithRewards.
    /// </summary>
    protected Dictionary<int, TaskProgress> FoundTaskProgress;

    public bool IsInitialized { get; private set; }

    protected override int TabIndex
    {
        get { return (int)TabType; }
    }

    public DetailedChatMenu DetailedChatMenuParent
    {
        get { return ParentTabPanelMenu as DetailedChatMenu; }
    }

    /// <summary>
    /// The user data the tabs show ownership from.
    /// </summary>
    protected GWUserData TempUserData
    {
        get { return GWGameState.Inst.UserData; }
    }

    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);
        IsInitialized = true;
    }

    public override void Activate()
    {
        base.Activate();
        LinkToSideMenu();
    }

    /// <summary>
    /// Called when the detailed chat menu closes.
    /// </summary>
    public virtual void OnMenuHidden()
    {
    }

    /// <summary>
    /// Whether the hero must be saved for what changed on this tab.
    /// </summary>
    public virtual bool SaveRequired()
    {
        return false;
    }

    public virtual void OnChatChannelChanged(NewChat.ChatType chatType, string roomId)
    {
    }

    protected void LinkToSideMenu()
    {
        GWTabPanelMenu tabMenu = ParentTabPanelMenu;
        GWMenuElement tabButton = null;
        if (tabMenu != null && tabMenu.TabButtons != null && TabIndex >= 0 && TabIndex < tabMenu.TabButtons.Count)
        {
            tabButton = tabMenu.TabButtons[TabIndex];
        }

        for (int i = 0; i < _LeftLinkToSideMenuElements.Length; i++)
        {
            if (_LeftLinkToSideMenuElements[i] != null)
            {
                _LeftLinkToSideMenuElements[i].LinkLeft = tabButton;
            }
        }

        if (DetailedChatMenuParent != null)
        {
            DetailedChatMenuParent.SetSideMenuLinkRightElements(InitialSelection);
        }
    }

    #region Tasks
    /// <summary>
    /// The tasks whose reward is of the given type. Each one is also put in foundTasks under the
    /// reward's id, the first task winning when two give the same item.
    /// </summary>
    protected List<TaskProgress> GetTasksWithRewards(TaskProgress[] tasks, RewardType rewardType, Dictionary<int, TaskProgress> foundTasks)
    {
        List<TaskProgress> tasksWithRewards = new List<TaskProgress>();
        if (tasks == null)
        {
            return tasksWithRewards;
        }

        for (int i = 0; i < tasks.Length; i++)
        {
            SimpleReward reward = GetReward(tasks[i]);
            if (reward == null || reward.AsRewardTypeContainer.RewardType != rewardType)
            {
                continue;
            }

            tasksWithRewards.Add(tasks[i]);
            int rewardId = reward.AsRewardTypeContainer.Id;
            if (foundTasks != null && !foundTasks.ContainsKey(rewardId))
            {
                foundTasks.Add(rewardId, tasks[i]);
            }
        }
        return tasksWithRewards;
    }

    /// <summary>
    /// The first task that gives the item of that type and id, or null.
    /// </summary>
    protected TaskProgress GetTaskWithReward(List<TaskProgress> tasks, RewardType rewardType, int rewardId)
    {
        if (tasks == null)
        {
            return null;
        }

        for (int i = 0; i < tasks.Count; i++)
        {
            SimpleReward reward = GetReward(tasks[i]);
            if (reward != null && reward.AsRewardTypeContainer.RewardType == rewardType && reward.AsRewardTypeContainer.Id == rewardId)
            {
                return tasks[i];
            }
        }
        return null;
    }

    protected TaskProgress GetTaskFromId(List<TaskProgress> tasks, string taskId)
    {
        if (tasks == null || string.IsNullOrEmpty(taskId))
        {
            return null;
        }

        for (int i = 0; i < tasks.Count; i++)
        {
            if (tasks[i] != null && tasks[i].Id == taskId)
            {
                return tasks[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Higher is more important: the first icon in TaskIconPriorities has the most; unlisted 0.
    /// </summary>
    protected int GetTaskIconPriority(string icon)
    {
        if (string.IsNullOrEmpty(icon) || TaskIconPriorities == null)
        {
            return 0;
        }

        int index = System.Array.IndexOf(TaskIconPriorities, icon);
        return index < 0 ? 0 : TaskIconPriorities.Length - index;
    }

    private static SimpleReward GetReward(TaskProgress task)
    {
        if (task == null || task.UserTask == null)
        {
            return null;
        }
        return task.UserTask.Reward;
    }
    #endregion

    /// <summary>
    /// Shows the entry at index for several end-of-frame passes, since the list may still be laying
    /// itself out.
    /// </summary>
    protected Coroutine ForceFocusOnScrollListIndex(GWScrollingList scrollList, int index, int frameRepeats = 5)
    {
        return GWGameState.Inst.StartCoroutine(ForceFocusOnScrollListIndexAsync(scrollList, index, frameRepeats));
    }

    private System.Collections.IEnumerator ForceFocusOnScrollListIndexAsync(GWScrollingList scrollList, int index, int frameRepeats)
    {
        for (int i = 0; i < frameRepeats; i++)
        {
            if (scrollList == null)
            {
                yield break;
            }
            if (scrollList.ScrollView.shouldMove)
            {
                scrollList.ShowEntry(index);
            }
            yield return HelperFunctions.waitForEndOfFrame;
        }
    }
}
