/*
 * Debug tab for task cheats. At Init it reads the current daily task and the tasks on paths A, B
 * and C, finds each one's index, and builds a task list per track with the current task
 * preselected. Choosing an option passes its list index to a setter, which looks up the task by
 * that same index and track and hands it to TaskManager.Inst.DebugSetNewTask. The status label
 * shows only the active loaders.
 */
using System.Collections.Generic;

using UnityEngine;

public class DebugTabMenuTasksTab : DebugTabMenuTab
{
	public UILabel StatusText;

	//---------------------------------------//



	#region GWMenuElement Overrides
	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);

		InitializeCheatEntries();
	}

	public override void Activate()
	{
		base.Activate();

		RefreshCheatsList(0);
		SelectFirstElementForController();
	}
	#endregion



	#region MonoBehaviour Overrides
	public void Update()
	{
		DrawStatus();
	}
	#endregion



	#region Private
	private void DrawStatus()
	{
		if (StatusText)
		{
			StatusText.text = GetActiveLoadersStrings();
		}
	}

	private void InitializeCheatEntries()
	{
		// Determine current indices
		var taskProgresses = TaskManager.Inst.TaskProgresses;

		// Indices are computed once during Init, so the preselection reflects the tasks as they
		// were when the tab was built.
		int dailyTaskIndex = TaskManager.Inst.TaskData.DailyTasks.GetIndexOfTask(taskProgresses.DailyTask.Id);
		int pathAIndex = TaskManager.Inst.TaskData.GetIndexOfTask(taskProgresses.TaskPathA.Id, TaskTracks.TrackA);
		int pathBIndex = TaskManager.Inst.TaskData.GetIndexOfTask(taskProgresses.TaskPathB.Id, TaskTracks.TrackB);
		int pathCIndex = TaskManager.Inst.TaskData.GetIndexOfTask(taskProgresses.TaskPathC.Id, TaskTracks.TrackC);

		// These buttons call the TaskManager debug methods directly, with no wrapper in this tab.
		CreateCheatEntryButton("Reset Tasks", TaskManager.Inst.DebugResetTasks, "Reset your tasks back to the start of the linear paths.");
		CreateCheatEntryButton("Get new daily task", TaskManager.Inst.DebugGetNewDaily, "Randomly get a new daily task.");

		// Alter the Daily Task - MULTIPLE
		DailyTasks dailyTasks = TaskManager.Inst.TaskData.DailyTasks;
		int nDailyNumTotalTasks = dailyTasks.GetNumTasks();
		List<UserTask> dailyTaskOptions = new List<UserTask>();
		// Options are added in index order, so a list index equals the index SetTaskPathDaily
		// passes to GetTaskByIndex.
		for (int i = 0; i < nDailyNumTotalTasks; ++i)
		{
			dailyTaskOptions.Add(TaskManager.Inst.TaskData.DailyTasks.GetTaskByIndex(i));
		}
		CreateCheatEntryTaskList("Daily Task", dailyTaskOptions, TaskTracks.Daily, dailyTaskIndex, SetTaskPathDaily);

		// Alter Path A - SINGLE
		int nPathANumTasks = TaskManager.Inst.TaskData.TaskPathA.Length + TaskManager.Inst.TaskData.Repeatable.Length;
		// Each path's list spans the path's tasks plus the repeatable count, indexed through
		// GetTaskByIndex with that track; 10 path tasks and 3 repeatable tasks give 13 options.
		List<UserTask> pathATaskOptions = new List<UserTask>();
		for (int i = 0; i < nPathANumTasks; ++i)
		{
			pathATaskOptions.Add(TaskManager.Inst.TaskData.GetTaskByIndex(i, TaskTracks.TrackA));
		}
		CreateCheatEntryTaskList("Task Path A", pathATaskOptions, TaskTracks.TrackA, pathAIndex, SetTaskPathA);

		// Alter PathB - SINGLE
		int nPathBNumTasks = TaskManager.Inst.TaskData.TaskPathB.Length + TaskManager.Inst.TaskData.Repeatable.Length;
		List<UserTask> pathBTaskOptions = new List<UserTask>();
		for (int i = 0; i < nPathBNumTasks; ++i)
		{
			pathBTaskOptions.Add(TaskManager.Inst.TaskData.GetTaskByIndex(i, TaskTracks.TrackB));
		}
		CreateCheatEntryTaskList("Task Path B", pathBTaskOptions, TaskTracks.TrackB, pathBIndex, SetTaskPathB);

		// Alter PathC - SINGLE
		int nPathCNumTasks = TaskManager.Inst.TaskData.TaskPathC.Length + TaskManager.Inst.TaskData.Repeatable.Length;
		List<UserTask> pathCTaskOptions = new List<UserTask>();
		for (int i = 0; i < nPathCNumTasks; ++i)
		{
			pathCTaskOptions.Add(TaskManager.Inst.TaskData.GetTaskByIndex(i, TaskTracks.TrackC));
		}
		CreateCheatEntryTaskList("Task Path C", pathCTaskOptions, TaskTracks.TrackC, pathCIndex, SetTaskPathC);
	}

	private void SetTaskPathDaily(int selectionIndex)
	{
		DailyTasks taskOptions = TaskManager.Inst.TaskData.DailyTasks;
		// The selection index maps back to a task exactly as the list was filled in
		// InitializeCheatEntries.
		UserTask task = taskOptions.GetTaskByIndex(selectionIndex);

		TaskManager.Inst.DebugSetNewTask(task, TaskTracks.Daily);
	}

	public void SetTaskPathA(int selectionIndex)
	{
		// Looks up the task with the same index and track used to fill the Path A list, so the
		// chosen option and the task set always match.
		UserTask task = TaskManager.Inst.TaskData.GetTaskByIndex(selectionIndex, TaskTracks.TrackA);

		TaskManager.Inst.DebugSetNewTask(task, TaskTracks.TrackA);
	}

	public void SetTaskPathB(int selectionIndex)
	{
		UserTask task = TaskManager.Inst.TaskData.GetTaskByIndex(selectionIndex, TaskTracks.TrackB);

		TaskManager.Inst.DebugSetNewTask(task, TaskTracks.TrackB);
	}

	public void SetTaskPathC(int selectionIndex)
	{
		UserTask task = TaskManager.Inst.TaskData.GetTaskByIndex(selectionIndex, TaskTracks.TrackC);

		TaskManager.Inst.DebugSetNewTask(task, TaskTracks.TrackC);
	}
	#endregion
}
