/*
 * Keeps the player's task progress loaded, bound to task definitions, and synced with the server;
 * a single instance is kept in Inst. LoadTaskData waits until user, world and task data are ready,
 * then LoadCurrentTasks takes the task group from the user data, initializes it and resolves the
 * definition for the daily task and each of the three paths. The debug operations send a request
 * through the shared GWTasksLoader, reload the tasks and raise OnTaskChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TaskManager : MonoBehaviour
{
    public delegate void TaskChangedEvent(TaskProgressGroup progressGroup);
    public delegate void TaskCompletedEvent(List<UserTask> completedTasks);

    #region Server pull settings
    public static float ServerRefreshRate = 5f;
    #endregion

    #region Properties
    public static TaskManager Inst { get; private set; }
    public TaskData TaskData = new TaskData();
    public TaskProgressGroup TaskProgresses;

    /// <summary>
    /// Starts with an empty handler, so raising it never hits null even with no subscribers.
    /// </summary>
    public event TaskChangedEvent OnTaskChanged = delegate { };

    public bool ServerUpdateNeeded { get; private set; }
    public bool HasData { get; private set; }

    Dictionary<string, TaskProcessor> TaskProcessors;
    TaskBasic TaskBasicProcessor;
    float ServerRefreshElapsed;

    public bool StartUserUpdateChanges { get; set; }
    public bool ForcedShutDown { get; set; }

    #region Homebrew3 Properties
    // data from old-school systems
    GWUserData UserData { get { return GWGameState.Inst.UserData; } }

    #endregion
    #endregion

    #region Unity Functions
    public void Awake()
    {
        // A second instance destroys its own GameObject, leaving the first one in Inst.
        if (Inst != null)
        {
            Destroy(gameObject);
            return;
        }

        Inst = this;
        HasData = false;
    }
    #endregion

    #region Loading
    /// <summary>
    /// Returns the Coroutine so callers can yield until loading finishes.
    /// </summary>
    public Coroutine LoadTaskData()
    {
        return StartCoroutine(LoadDataAsync());
    }

    GWTasksLoader _TasksLoader;

    /// <summary>
    /// Created on first use and then reused by every request.
    /// </summary>
    GWTasksLoader TasksLoader
    {
        get
        {
            if (_TasksLoader == null)
            {
                _TasksLoader = GWTasksLoader.GetLoader();
            }
            return _TasksLoader;
        }
    }

    IEnumerator LoadDataAsync()
    {
        // wait for existing load to finish
        if (!HasData)
        {
            while (UserData == null || GWGameState.Inst.WorldData == null)
                yield return HelperFunctions.waitForEndOfFrame;

            TaskBasicProcessor = new TaskBasic();

            while (TaskData == null || WorldMap.LoadingManualLoaders)
                yield return HelperFunctions.waitForEndOfFrame;
        }

        // now, grab a local pointer for the existing task progresses
        LoadCurrentTasks(UserData.Tasks);
    }

    void LoadCurrentTasks(TaskProgressGroup taskProgresses)
    {
        // TaskData is pointed at the same group that is initialized and given its task definitions
        // below.
        TaskProgresses = taskProgresses;
        TaskData.TasksProgress = TaskProgresses;
        TaskProgresses.Init();
        
        FixupNewTasks();

        // The change event is raised only on reloads; the first load just sets HasData.
        if (HasData && OnTaskChanged != null)
            OnTaskChanged(TaskProgresses);

        HasData = true;
    }
    #endregion

    #region Operations

    public Coroutine GetNewTask(string taskPath, Action<TaskProgressGroup> onComplete = null)
    {
        return StartCoroutine(GetNewTaskAsync(taskPath, onComplete));
    }

    /// <summary>
    /// Get a new task for the given task path
    /// </summary>
    /// <param name="taskPath">Task path</param>
    /// <param name="onComplete">Called with the updated tasks when the request succeeded</param>
    public IEnumerator GetNewTaskAsync(string taskPath, Action<TaskProgressGroup> onComplete)
    {
        // The callback receives the user data's tasks only when the request did not fail; this
        // path does not call LoadCurrentTasks, so TaskProgresses is not rebound here.
        yield return TasksLoader.DoRequest("GetNewTask", null, null, taskPath);

        if (onComplete != null && !TasksLoader.GetFailed())
        {
            onComplete(GWGameState.Inst.UserData.Tasks);
        }
    }
    public void DebugResetTasks()
    {
        // The coroutine is started on GWGameState.Inst, so it runs under that object's lifetime
        // rather than this one's.
        GWGameState.Inst.StartCoroutine(OnResetTasks());
    }

    IEnumerator OnResetTasks()
    {
        yield return TasksLoader.DoRequest("ResetTasks", TaskProgresses);

        // With data already loaded, LoadCurrentTasks raises OnTaskChanged itself, so subscribers
        // are notified again by the next line.
        LoadCurrentTasks(UserData.Tasks);
        if(OnTaskChanged!=null)
            OnTaskChanged(TaskProgresses);
    }

    public void DebugGetNewDaily()
    {
        GWGameState.Inst.StartCoroutine(OnGetNewDaily());
    }

    IEnumerator OnGetNewDaily()
    {
        yield return TasksLoader.DoRequest("DebugGetNewDaily", TaskProgresses);

        LoadCurrentTasks(UserData.Tasks); 
        
        if (OnTaskChanged != null)
            OnTaskChanged(TaskProgresses);
    }

    public void DebugSetNewTask(UserTask newTask, TaskTracks trackId)
    {
        GWGameState.Inst.StartCoroutine(OnSetNewTaskAsync(newTask, trackId));
    }

    IEnumerator OnSetNewTaskAsync(UserTask newTask, TaskTracks trackId)
    {
        TaskProgress newProgress = new TaskProgress
        {
            Id = newTask.Id,
            Value0 = "0",
            Value1 = "0",
            UserTask = newTask,
            TrackId = trackId
        };

        // The new progress, with both values at "0", is stored locally before the request so it is
        // part of what gets sent.
        TaskProgresses.SetProgress(newProgress);

        yield return TasksLoader.DoRequest("SetNewTask", TaskProgresses);

        LoadCurrentTasks(UserData.Tasks);

        if (OnTaskChanged != null)
            OnTaskChanged(TaskProgresses);
    }
    #endregion

    #region Support Operations
    bool FixupNewTasks()
    {
        TaskProgresses.DailyTask.UserTask = TaskData.GetTask(TaskProgresses.DailyTask.Id);
        TaskProgresses.TaskPathA.UserTask = TaskData.GetTask(TaskProgresses.TaskPathA.Id);
        TaskProgresses.TaskPathB.UserTask = TaskData.GetTask(TaskProgresses.TaskPathB.Id);
        TaskProgresses.TaskPathC.UserTask = TaskData.GetTask(TaskProgresses.TaskPathC.Id);
        return false;
    }
    #endregion

    /// <summary>
    /// Every task gets the same TaskBasic processor, whatever the task.
    /// </summary>
    public TaskProcessor GetTaskProcessor(UserTask userTask)
    {
        return TaskBasicProcessor;
    }
}
