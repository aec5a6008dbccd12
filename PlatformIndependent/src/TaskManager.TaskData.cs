/*
 * Describes task definitions and a player's progress on them, with Json.NET attributes controlling
 * what is serialized. UserTask holds one definition and builds its localized text. DailyTasks
 * groups daily tasks by player level and hands out random ones. TaskData holds every track's tasks
 * and resolves ids or positions within a track, falling back to the repeatable list. TaskProgress
 * records the player's state on one task, finds its UserTask lazily through
 * TaskManager.Inst.TaskData and fills placeholders from game state; TaskProgressGroup keeps one
 * progress per track and must have Init called to restore the track ids that are not serialized.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[Serializable]
public class UserTask
{
    /// <summary>
    /// XValue, YValue, CValue and DValue are stored as strings; the IntValue properties below parse
    /// them for text formatting.
    /// </summary>
    public string Id;
    public string Task;
    public string XValue;
    public string YValue;
    public string CValue;
    public string DValue;
    public string Condition;
    public bool Skippable;
    public SimpleReward Reward;
    public string Icon;
    public string TaskName;

    public bool IsRepeatable
    {
        // Decided from the id text alone: any id containing "Repeatable" or "Daily".
        get { return Id.Contains("Repeatable") || Id.Contains("Daily"); }
    }

    public int IntValueX
    {
        // Yields 0 when XValue is null or not an integer, since TryParse leaves value at 0; the
        // other three parse the same way.
        get
        {
            int value;
            int.TryParse(XValue, out value);
            return value;
        }
    }

    public int IntValueY
    {
        get
        {
            int value;
            int.TryParse(YValue, out value);
            return value;
        }
    }

    public int IntValueC
    {
        get
        {
            int value;
            int.TryParse(CValue, out value);
            return value;
        }
    }

    public int IntValueD
    {
        get
        {
            int value;
            int.TryParse(DValue, out value);
            return value;
        }
    }

    /// <summary>
    /// Looks up text under locId, which defaults to "[TaskName]", or "[Id]" when TaskName is null.
    /// It then fills the numbered slots {0} with X, {1} with C, {2} with Y and {3} with D, each
    /// with group separators.
    /// </summary>
    public string GetTaskString(string locId = null)
    {
        if (string.IsNullOrEmpty(locId))
        {
            locId = string.Format("[{0}]", TaskName ?? Id);
        }

        string localizedText = LocalizationMgr.Inst.GetEntry(locId);
        // Named placeholders other than {Difficulty} become bracketed text because string.Format
        // below throws a FormatException on a brace that holds a name.
        if (localizedText.Contains("{Kingdom}"))
        {
            localizedText = localizedText.Replace("{Kingdom}", "[Kingdom]");
        }
        if (localizedText.Contains("{TroopType}"))
        {
            localizedText = localizedText.Replace("{TroopType}", "[TroopType]");
        }
        if (localizedText.Contains("{Difficulty}"))
        {
            // The difficulty text comes from CValue through Hero.GetDifficultyString.
            localizedText = localizedText.Replace("{Difficulty}", LocalizationMgr.GetText(Hero.GetDifficultyString(IntValueC)));
        }
        if (localizedText.Contains("{Class}"))
        {
            localizedText = localizedText.Replace("{Class}", "[Class]");
        }

        // Example: "Win {0} battles" with XValue "1500" gives "Win 1,500 battles" under a culture
        // whose group separator is a comma.
        localizedText = string.Format(localizedText, IntValueX.ToString("N0"), IntValueC.ToString("N0"), IntValueY.ToString("N0"), IntValueD.ToString("N0"));

        return localizedText;
    }
    /// <summary>
    /// Uses the "_Long" variant of the key when the localization table has it, otherwise the normal
    /// text.
    /// </summary>
    public string GetLongTaskString()
    {
        string longTaskLocId = string.Format("[{0}_Long]", TaskName ?? Id);
        if (LocalizationMgr.Inst.EntryExists(longTaskLocId))
        {
            return GetTaskString(longTaskLocId);
        }
        else
        {
            return GetTaskString();
        }
    }

}


/// <summary>
/// Daily task pool split by player level; GetTaskByIndex and GetIndexOfTask treat the three arrays
/// as one list in low, mid, high order.
/// </summary>
[Serializable]
public class DailyTasks
{
    public TaskTracks TrackId;
    public UserTask[] LowLevel;
    public UserTask[] MidLevel;
    public UserTask[] HighLevel;

    /// <summary>
    /// Collects the Task field, not Id, of every entry in low, mid, high order, keeping duplicates.
    /// </summary>
    public List<string> GetTaskIds()
    {
        List<string> allTaskIds = new List<string>();

        foreach (UserTask lowUserTask in LowLevel)
        {
            allTaskIds.Add(lowUserTask.Task);
        }
        foreach (UserTask midUserTask in MidLevel)
        {
            allTaskIds.Add(midUserTask.Task);
        }
        foreach (UserTask highUserTask in HighLevel)
        {
            allTaskIds.Add(highUserTask.Task);
        }

        return allTaskIds;
    }

    /// <summary>
    /// Searches each level array in turn; an id found nowhere gets a newly picked random task for
    /// the player's level instead of null.
    /// </summary>
    public UserTask GetTask(string taskId)
    {
        //search for the current task by name
        UserTask userTask = Array.Find(this.LowLevel, task => task.Id == taskId);
        if (userTask == null)
        {
            userTask = Array.Find(this.MidLevel, task => task.Id == taskId);
        }
        if (userTask == null)
        {
            userTask = Array.Find(this.HighLevel, task => task.Id == taskId);
        }

        if (userTask != null)
        {
            return userTask;
        }
        else
        {
            return GetNewTask(taskId);
        }
    }

    /// <summary>
    /// Level 25 or below picks from LowLevel, 26 to 50 from MidLevel, and above 50 from HighLevel;
    /// level 30, for example, uses MidLevel.
    /// </summary>
    public UserTask GetNewTask(string currentTaskId)
    {
        int playerLevel = GWGameState.Inst.UserData.Level;
        if (playerLevel <= 25)
        {
            return PickRandomTask(this.LowLevel, currentTaskId);
        }
        if (playerLevel <= 50)
        {
            return PickRandomTask(this.MidLevel, currentTaskId);
        }
        return PickRandomTask(this.HighLevel, currentTaskId);
    }

    /// <summary>
    /// Picks another random task for the player's level, avoiding the one the progress holds when
    /// the pool has more than one task.
    /// </summary>
    public UserTask GetNextTask(TaskProgress progress)
    {
        return GetNewTask(progress.Id);
    }

    /// <summary>
    /// Redraws until the pick differs from excludeTaskId. With a single task the loop is skipped
    /// and that task is returned even if it is the excluded one. Random.Range with ints excludes
    /// its upper bound, so each draw is a valid index.
    /// </summary>
    private UserTask PickRandomTask(UserTask[] taskArray, string excludeTaskId)
    {
        int randomTaskIndex = UnityEngine.Random.Range(0, taskArray.Length);
        while (taskArray.Length > 1 && taskArray[randomTaskIndex].Id == excludeTaskId)
        {
            randomTaskIndex = UnityEngine.Random.Range(0, taskArray.Length);
        }

        return taskArray[randomTaskIndex];
    }

    /// <summary>
    /// Example with 3 low, 4 mid and 2 high tasks: index 5 gives MidLevel[2], index 7 gives
    /// HighLevel[0], and index 9 gives null.
    /// </summary>
    public UserTask GetTaskByIndex(int index)
    {
        if (index < this.LowLevel.Length)
        {
            return this.LowLevel[index];
        }
        index -= this.LowLevel.Length;
        if (index < this.MidLevel.Length)
        {
            return this.MidLevel[index];
        }
        index -= this.MidLevel.Length;
        if (index < this.HighLevel.Length)
        {
            return this.HighLevel[index];
        }

        return null;
    }

    public int GetNumTasks()
    {
        return LowLevel.Length + MidLevel.Length + HighLevel.Length;
    }

    /// <summary>
    /// Inverse of GetTaskByIndex: the running index counts through low, mid and high in order, and
    /// the result is -1 when no array holds the id.
    /// </summary>
    public int GetIndexOfTask(string id)
    {
        int index = 0;
        foreach (UserTask userTask in this.LowLevel)
        {
            if (userTask.Id == id)
            {
                return index;
            }
            index++;
        }

        foreach (UserTask userTask in this.MidLevel)
        {
            if (userTask.Id == id)
            {
                return index;
            }
            index++;
        }

        foreach (UserTask userTask in this.HighLevel)
        {
            if (userTask.Id == id)
            {
                return index;
            }
            index++;
        }
        return -1;
    }
}


/// <summary>
/// All task definitions grouped by track, plus the player's progress group.
/// </summary>
[Serializable]
public class TaskData
{
    public DailyTasks DailyTasks;
    public UserTask[] TaskPathA;
    public UserTask[] TaskPathB;
    public UserTask[] TaskPathC;
    public UserTask[] Repeatable;
    public UserTask[] Kingdom;
    public UserTask[] Emoji;
    public UserTask[] Title;
    public UserTask[] Portrait;
    public UserTask[] Sticker;

    public TaskProgressGroup TasksProgress { get; set; }

    /// <summary>
    /// Searches only the array for the given track, or with TaskTracks.None every array in the
    /// order shown. Daily tasks are searched only when the id contains "Daily", and
    /// DailyTasks.GetTask then picks a random daily task if the id is not in its pools. When
    /// nothing matches, Repeatable is tried, so a TrackB id missing from TaskPathB can still
    /// resolve to a repeatable task.
    /// </summary>
    public UserTask GetTask(string taskId, TaskTracks track = TaskTracks.None)
    {
        UserTask userTask = null;
        if (track == TaskTracks.None || track == TaskTracks.Daily)
        {
            if (taskId.Contains("Daily"))
            {
                userTask = this.DailyTasks.GetTask(taskId);
            }
        }
        if (userTask == null)
        {
            if (track == TaskTracks.None || track == TaskTracks.TrackA)
            {
                userTask = Array.Find(this.TaskPathA, task => task.Id == taskId);
            }
        }
        if (userTask == null)
        {
            if (track == TaskTracks.None || track == TaskTracks.TrackB)
            {
                userTask = Array.Find(this.TaskPathB, task => task.Id == taskId);
            }
        }
        if (userTask == null)
        {
            if (track == TaskTracks.None || track == TaskTracks.TrackC)
            {
                userTask = Array.Find(this.TaskPathC, task => task.Id == taskId);
            }
        }
        if (userTask == null)
        {
            if (track == TaskTracks.None || track == TaskTracks.Kingdom)
            {
                userTask = Array.Find(this.Kingdom, task => task.Id == taskId);
            }
        }
        if (userTask == null)
        {
            if (track == TaskTracks.None || track == TaskTracks.Emoji)
            {
                userTask = Array.Find(this.Emoji, task => task.Id == taskId);
            }
        }
        if (userTask == null)
        {
            if (track == TaskTracks.None || track == TaskTracks.Title)
            {
                userTask = Array.Find(this.Title, task => task.Id == taskId);
            }
        }
        if (userTask == null)
        {
            if (track == TaskTracks.None || track == TaskTracks.Portrait)
            {
                userTask = Array.Find(this.Portrait, task => task.Id == taskId);
            }
        }
        if (userTask == null)
        {
            if (track == TaskTracks.None || track == TaskTracks.Sticker)
            {
                userTask = Array.Find(this.Sticker, task => task.Id == taskId);
            }
        }

        return userTask ?? Array.Find(this.Repeatable, task => task.Id == taskId); //no task found, default to the repeatable task
    }

    /// <summary>
    /// For the three path tracks the index runs past the path into Repeatable: with 10 tasks in
    /// TaskPathA, index 12 gives Repeatable[2]. For any track other than Daily and the paths it
    /// indexes Repeatable directly.
    /// </summary>
    public UserTask GetTaskByIndex(int taskIndex, TaskTracks track)
    {
        if (track == TaskTracks.Daily)
        {
            return DailyTasks.GetTaskByIndex(taskIndex);
        }

        int numUsedTasks = 0;
        if (track == TaskTracks.TrackA)
        {
            if (taskIndex < this.TaskPathA.Length)
            {
                return this.TaskPathA[taskIndex];
            }
            numUsedTasks = this.TaskPathA.Length;
        }
        if (track == TaskTracks.TrackB)
        {
            if (taskIndex < this.TaskPathB.Length)
            {
                return this.TaskPathB[taskIndex];
            }
            numUsedTasks = this.TaskPathB.Length;
        }
        if (track == TaskTracks.TrackC)
        {
            if (taskIndex < this.TaskPathC.Length)
            {
                return this.TaskPathC[taskIndex];
            }
            numUsedTasks = this.TaskPathC.Length;
        }
        return this.Repeatable[taskIndex - numUsedTasks];
    }

    /// <summary>
    /// Inverse of GetTaskByIndex: an id found in the path returns its position there, otherwise its
    /// Repeatable position plus the path length, so Repeatable[2] after a 10-task path gives 12.
    /// </summary>
    public int GetIndexOfTask(string taskId, TaskTracks track)
    {
        if (track == TaskTracks.Daily)
        {
            return DailyTasks.GetIndexOfTask(taskId);
        }

        int lastIndexOfTask = 0;
        int taskIndex = -1;
        if (track == TaskTracks.TrackA)
        {
            taskIndex = Array.FindIndex(this.TaskPathA, task => task.Id == taskId);
            if (taskIndex == -1)
            {
                lastIndexOfTask = this.TaskPathA.Length;
            }
        }
        if (track == TaskTracks.TrackB)
        {
            taskIndex = Array.FindIndex(this.TaskPathB, task => task.Id == taskId);
            if (taskIndex == -1)
            {
                lastIndexOfTask = this.TaskPathB.Length;
            }
        }
        if (track == TaskTracks.TrackC)
        {
            taskIndex = Array.FindIndex(this.TaskPathC, task => task.Id == taskId);
            if (taskIndex == -1)
            {
                lastIndexOfTask = this.TaskPathC.Length;
            }
        }
        if (taskIndex == -1)
        {
            taskIndex = Array.FindIndex(this.Repeatable, task => task.Id == taskId);
        }

        return (lastIndexOfTask + taskIndex);
    }
}

[Serializable]
public class TaskProgress
{
    /// <summary>
    /// Not serialized; TaskProgressGroup.Init sets it after loading.
    /// </summary>
    [JsonIgnore]
    public TaskTracks TrackId;
    /// <summary>
    /// Value0 and Value1 are strings read as ints by IntValue0 and IntValue1; Value1 also supplies
    /// the troop type text in GetTaskString.
    /// </summary>
    public string Id;
    public string Value0;
    public string Value1;
    public bool Completed;

    [JsonIgnore]
    private UserTask _UserTask;

    [JsonIgnore]
    public string LocOverride = null;

    public bool CanSkip
    {
        get
        {
            // True when the last task reset happened before the current day's start time.
            return GWGameState.Inst.UserData.LastTaskResetTime < GWGameState.Inst.UserData.StartDayTime;
        }
    }

    [JsonIgnore]
    public bool IsRepeatable
    {
        get { return Id.Contains("Repeatable") || Id.Contains("Daily"); }
    }

    [JsonIgnore]
    public bool IsNew
    {
        // An empty or unparsable Value0 reads as 0, so it does not count as new.
        get { return IntValue0 <= -1; }
    }

    [JsonIgnore]
    public UserTask UserTask
    {
        get
        {
            // Resolved on first access with no track filter, then cached; a null result is not
            // kept, so the lookup repeats on later reads.
            if (_UserTask == null)
            {
                _UserTask = TaskManager.Inst.TaskData.GetTask(this.Id);
            }
            return this._UserTask;
        }
        set
        {
            this._UserTask = value;
        }
    }

    [JsonIgnore]
    public string LocId
    {
        get
        {
            // LocOverride wins when set; otherwise the task's TaskName is used, or the id when
            // that is null.
            if(!string.IsNullOrEmpty(LocOverride))
            {
                return LocOverride;
            }
            return this.UserTask.TaskName ?? Id;
        }
    }

    [JsonIgnore]
    public int IntValue0
    {
        get
        {
            int value;
            int.TryParse(Value0, out value);
            return value;
        }
        // Setting stores the number as text, so -1 becomes "-1".
        set { Value0 = value.ToString(); }
    }

    [JsonIgnore]
    public int IntValue1
    {
        get
        {
            int value;
            int.TryParse(Value1, out value);
            return value;
        }
        set { Value1 = value.ToString(); }

    }

    /// <summary>
    /// Works like UserTask.GetTaskString, but named placeholders are filled from this progress:
    /// IntValue1 selects the kingdom or class and Value1 the troop type, while the numbered slots
    /// still come from the UserTask definition.
    /// </summary>
    public string GetTaskString(string locId = null)
    {
        if (string.IsNullOrEmpty(locId))
        {
            locId = string.Format("[{0}]", LocId);
        }

        string localizedText = LocalizationMgr.Inst.GetEntry(locId);
        if (localizedText.Contains("{Kingdom}"))
        {
            KingdomData kingdomData = GWGameState.Inst.WorldData.GetKingdom(IntValue1);
            if(kingdomData != null)
            {
                localizedText = localizedText.Replace("{Kingdom}", LocalizationMgr.GetText(kingdomData.Name));
            }
            else
            {
                // Falls back to the raw kingdom number when WorldData has no kingdom for it.
                localizedText = localizedText.Replace("{Kingdom}", IntValue1.ToString());
            }
        }
        if (localizedText.Contains("{Class}"))
        {
            string name = string.Empty;
            HeroClassData heroClass = GWGameState.Inst.WorldData.GetHeroClassForKingdom(IntValue1);
            // A class name is used only when the kingdom has a class that the economy model lists
            // as released; otherwise the kingdom name is used, or empty text when there is
            // neither.
            if (heroClass != null && GWGameState.Inst.EconomyModel.IsClassReleased(heroClass.Code))
            {
                name = LocalizationMgr.GetText(heroClass.Name);
            }
            else
            {
                KingdomData kingdom = GWGameState.Inst.WorldData.GetKingdom(IntValue1);
                if (kingdom != null)
                {
                    name = LocalizationMgr.GetText(kingdom.Name);
                }
            }
            localizedText = localizedText.Replace("{Class}", name);
        }
        if (localizedText.Contains("{TroopType}"))
        {
            // Builds a key from Value1 upper-cased, so "beast" becomes "[TROOPTYPE_BEAST]".
            localizedText = localizedText.Replace("{TroopType}", LocalizationMgr.GetText(string.Format("[TROOPTYPE_{0}]", Value1.ToUpper())));
        }

        localizedText = string.Format(localizedText, UserTask.IntValueX.ToString("N0"), UserTask.IntValueC.ToString("N0"), UserTask.IntValueY.ToString("N0"), UserTask.IntValueD.ToString("N0"));

        return localizedText;
    }

    public string GetLongTaskString()
    {

        // Prefers the "_Long" key built from LocId when the localization table has it.
        string longTaskLocId = string.Format("[{0}_Long]", LocId);
        if (LocalizationMgr.Inst.EntryExists(longTaskLocId))
        {
            return GetTaskString(longTaskLocId);
        }
        else
        {
            return GetTaskString();
        }
    }
}

/// <summary>
/// One progress slot per track, stored as four fields.
/// </summary>
[Serializable]
public class TaskProgressGroup
{
    public TaskProgress DailyTask;
    public TaskProgress TaskPathA;
    public TaskProgress TaskPathB;
    public TaskProgress TaskPathC;


    public void Init()
    {
        // Restores the TrackId values that JSON skips; all four slots must be non-null.
        DailyTask.TrackId = TaskTracks.Daily;
        TaskPathA.TrackId = TaskTracks.TrackA;
        TaskPathB.TrackId = TaskTracks.TrackB;
        TaskPathC.TrackId = TaskTracks.TrackC;
    }

    [JsonIgnore]
    public List<TaskProgress> Tasks
    {
        get
        {
            // Builds a new list on each read, in Daily, A, B, C order; changing the list does not
            // change the slots.
            return new List<TaskProgress> { DailyTask, TaskPathA, TaskPathB, TaskPathC };
        }
    }

    /// <summary>
    /// Routes the progress to the slot named by its TrackId; any other track leaves the group
    /// unchanged.
    /// </summary>
    public void SetProgress(TaskProgress taskProgress)
    {
        if (taskProgress.TrackId == TaskTracks.Daily)
        {
            this.DailyTask = taskProgress;
        }
        else if (taskProgress.TrackId == TaskTracks.TrackA)
        {
            this.TaskPathA = taskProgress;
        }
        else if (taskProgress.TrackId == TaskTracks.TrackB)
        {
            this.TaskPathB = taskProgress;
        }
        else if (taskProgress.TrackId == TaskTracks.TrackC)
        {
            this.TaskPathC = taskProgress;
        }
    }

    /// <summary>
    /// Matches by task id across the four slots; reading each slot's UserTask may trigger its lazy
    /// lookup.
    /// </summary>
    public bool IsTaskAssigned(UserTask userTask)
    {
        if (userTask == null)
        {
            return false;
        }

        if (this.DailyTask.UserTask != null && this.DailyTask.UserTask.Id == userTask.Id)
        {
            return true;
        }
        if (this.TaskPathA.UserTask != null && this.TaskPathA.UserTask.Id == userTask.Id)
        {
            return true;
        }
        if (this.TaskPathB.UserTask != null && this.TaskPathB.UserTask.Id == userTask.Id)
        {
            return true;
        }
        if (this.TaskPathC.UserTask != null && this.TaskPathC.UserTask.Id == userTask.Id)
        {
            return true;
        }
        return false;
    }
}


public class TaskReward
{
    public string RewardType;
    public int RewardAmount;
}
