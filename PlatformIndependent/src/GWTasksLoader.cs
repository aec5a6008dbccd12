/*
 * Sends task progress to the "update_tasks_v2" server function and keeps the reply for callers.
 * DoRequest turns the completed UserTask list into id strings and starts a coroutine. That
 * coroutine waits until no load is running and sets TaskTrack. It then sets Action, the progress
 * and the completed ids, and calls Load. SetupRequestData reads those fields into the request.
 * OnLoadFinished stores the result in Results and applies any new hero data.
 */
using System.Collections;
using System.Collections.Generic;
using Dalnorex.Utility;
using Port;
using PlatformIndependent;
using System;
using UnityEngine;

public class GWTasksLoader : GWParseLoader<GWTasksLoader.Data>
{
    public class Data
    {
        public string error;
        public Result result;
    }

    public class Result
    {
        public TaskProgressGroup Tasks;
        public TaskReward[] Rewards;
        public object NewHeroData;
    }

    public override string FunctionName { get { return "update_tasks_v2"; } }

    public string Action;
    public TaskProgressGroup TaskProgress;
    public List<string> CompletedTasks;
    public string TaskTrack;
    public Result Results;

	protected override void SetupRequestData(GenericObject pData)
	{
        pData.Set("HeroData", new ParseRequestHeroData());
		pData.Set("Action", Action);
		pData.Set("Progress", TaskProgress);
        pData.Set("TaskTrack", TaskTrack);

        // Omitted rather than sent as null, so the key only appears when DoRequest was given a
        // list; an empty list is still sent.
        if (CompletedTasks != null)
        {
            pData.Set("CompletedTasks", CompletedTasks);
        }
	}

	protected override IEnumerator OnLoadFinished(GWTasksLoader.Data loadResult)
	{

        // Kept on the loader so a caller can read Tasks and Rewards once the returned coroutine
        // completes; each finished load replaces it.
        Results = loadResult.result;
        if (Results.NewHeroData != null) {
            yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
        }
	}

	public static GWTasksLoader GetLoader()
	{
		// Searches the manager's loader list on every call; the cast yields null if no
		// GWTasksLoader is registered.
		return (GWTasksLoader)GWLoaderMgr.Inst.Loaders.Find(el => el is GWTasksLoader);
	}

    public Coroutine DoRequest(string action, TaskProgressGroup taskProgress, List<UserTask> completedTasks = null, string track = "")
    {

        List<string> tmpStrs = null;
        if (completedTasks!= null){
            tmpStrs = new List<string>();
            foreach (UserTask task in completedTasks) {
                tmpStrs.Add(task.Id);
            }
        }
        // TaskTrack is set only after any earlier load finishes, so it cannot change the track
        // of a request still in flight.
        return (StartCoroutine(DoRequestAsync(action, taskProgress, tmpStrs, track)));
    }

    private IEnumerator DoRequestAsync(string action, TaskProgressGroup taskProgress, List<string> completedTasks, string track)
    {
        while (Loading)
            yield return HelperFunctions.waitForEndOfFrame;

        this.TaskTrack = track;
        yield return DoRequestAsync(action, taskProgress, completedTasks);
    }

    IEnumerator DoRequestAsync(string action, TaskProgressGroup taskProgress, List<string> completedTasks)
    {
        while (Loading)
            yield return HelperFunctions.waitForEndOfFrame;

        this.Action = action;
        this.TaskProgress = taskProgress;
        this.CompletedTasks = completedTasks;

        yield return Load();
    }
}
