/*
 * Uses a scroll on one room of a delve and applies the reply. DoRequest waits until this loader is
 * free, sets the delve, scroll and room index, then loads. On the reply, the returned delve
 * progress goes into the game state's dictionary and unlocks are queued. User data is updated
 * last.
 */
using System.Collections;
using Port;
using UnityEngine;

/// <summary>
/// Requests "live_event_use_scroll" to use a scroll on a room of a delve, then stores the delve's
/// new progress and queues the unlocks it gave.
/// </summary>
public class GWLiveEventUseScrollLoader : GWParseLoader<GWLiveEventUseScrollLoader.Data>
{
	public class Data
	{
		public string error;
		public Result result;
	}

	public class Result
	{
		public object NewHeroData;
		public DelveDataProgress DelveDataProgress;
		public SimpleReward[] SimpleRewardArray;
		public UnlockData[] UnlockDataArray;
	}

	public int DelveId;
	public int ScrollId;
	public int RoomIndex;

	public override string FunctionName { get { return "live_event_use_scroll"; } }

	public static GWLiveEventUseScrollLoader Inst
	{
		get { return (GWLiveEventUseScrollLoader)GWLoaderMgr.Inst.Loaders.Find(el => el is GWLiveEventUseScrollLoader); }
	}

	public Coroutine DoRequest(int delveId, int scrollId, int roomIndex)
	{
		return StartCoroutine(DoRequestAsync(delveId, scrollId, roomIndex));
	}

	private IEnumerator DoRequestAsync(int delveId, int scrollId, int roomIndex)
	{
		// Waiting on Loading keeps a running request's ids from being overwritten before
		// SetupRequestData reads them.
		while (Loading)
		{
			yield return null;
		}

		// The fields are set only after the wait, so the request carries this call's values.
		DelveId = delveId;
		ScrollId = scrollId;
		RoomIndex = roomIndex;
		yield return Load();
	}

	protected override void SetupRequestData(GenericObject pData)
	{
		pData.Set("DelveId", DelveId);
		pData.Set("ScrollId", ScrollId);
		pData.Set("RoomIndex", RoomIndex);
		pData.Set("HeroData", new ParseRequestHeroData());
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		if (loadResult.result == null)
		{
			yield break;
		}

		DelveDataProgress delveDataProgress = loadResult.result.DelveDataProgress;
		if (delveDataProgress != null)
		{
			// The indexer adds the entry or replaces an existing one under the progress's own Id.
			GWGameState.Inst.DelveDataProgressDictionary[delveDataProgress.Id] = delveDataProgress;
		}

		if (loadResult.result.UnlockDataArray != null)
		{
			// Unlocks are only queued here; this loader does not open the unlock screen.
			GWGameState.Inst.PushUnlockData(loadResult.result.UnlockDataArray);
		}

		if (loadResult.result.NewHeroData != null)
		{
			// Waited on, so the coroutine ends only after the user data is applied.
			yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
		}
	}
}
