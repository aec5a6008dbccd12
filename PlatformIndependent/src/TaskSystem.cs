/*
 * Defines how task progress is started, updated, checked and displayed. Start zeroes both integer
 * counters, GetProgress shows the first counter against the task's IntValueX total, and subclasses
 * supply Update; TaskBasic's Update always reports true.
 */
using System;
using System.Linq;
using UnityEngine;

public abstract class TaskProcessor
{
    public TaskProcessor()
    {
    }

    public TaskProcessor(TaskManager taskManager)
    {
        TaskManager = taskManager;
    }

    #region Properties
    public TaskManager TaskManager { get; protected set; }
    public GWUserData UserData { get { return GWGameState.Inst.UserData; } }
    public WorldData WorldData { get { return GWGameState.Inst.WorldData; } }
    #endregion

    #region Event Hooks
    public abstract bool Update(TaskProgress taskProgress, params object[] parameters);

    public virtual void Start(TaskProgress progress)
    {
        progress.IntValue0 = 0;
        progress.IntValue1 = 0;
    }

    public virtual bool IsCompleted(TaskProgress taskProgress)
    {
        Debug.LogWarning("TaskProcessor.IsCompleted() has been called on Skippable object. Override this function!");
        return false;
    }

    public virtual string GetProgress(TaskProgress taskProgress)
    {
        return FormatProgress(taskProgress.IntValue0, taskProgress.UserTask.IntValueX);
    }

    public static string FormatProgress(int current, int total)
    {
        string progressFormat = LocalizationMgr.Inst.GetEntry("[TaskProgress]");
        // A zero total gives an empty string; otherwise current is capped at total, so 7 of 5
        // fills both placeholders of the localized template with 5.
        string result = total == 0 ? string.Empty : progressFormat
            .Replace("{CurrentProgress}", HelperFunctions.LocalizeInt(Mathf.Min(current, total)))
            .Replace("{TotalProgress}", HelperFunctions.LocalizeInt(total));

        return result;
    }
    #endregion
}

public class TaskBasic : TaskProcessor
{
    /// <summary>
    /// Uses the parameterless base constructor, so TaskManager stays null.
    /// </summary>
    public TaskBasic() : base()
    {
    }

    public override bool Update(TaskProgress taskProgress, params object[] parameters)
    {
        return true;
    }
}
