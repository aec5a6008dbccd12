/*
 * Claims the ready rewards of one live event and applies the reply to the game state.
 * SetupRequestData sends the event type, the stored event's id and hero data. OnLoadFinished
 * stores the returned event, waits for the user data update, then queues unlocks and opens the
 * unlock screen. EventType must be set before the load starts, because SetupRequestData reads it.
 */
using System.Collections;
using Port;

/// <summary>
/// Requests "live_event_collect_rewards" to claim the ready rewards of one live event, then shows
/// them.
/// </summary>
public class GWLiveEventCollectRewardsLoader : GWParseLoader<GWLiveEventCollectRewardsLoader.Data>
{
	public class Data
	{
		public string error;
		public Result result;
	}

	public class Result
	{
		public object NewHeroData;
		public LiveEventsData LiveEventData;
		public UnlockData[] UnlockData;
		public SimpleReward[] SimpleRewardArray;
	}

	public LiveEventsData.EventType EventType;

	public override string FunctionName { get { return "live_event_collect_rewards"; } }

	public static GWLiveEventCollectRewardsLoader Inst
	{
		get { return (GWLiveEventCollectRewardsLoader)GWLoaderMgr.Inst.Loaders.Find(el => el is GWLiveEventCollectRewardsLoader); }
	}

	protected override void SetupRequestData(GenericObject pData)
	{
		LiveEventsData eventData = GWGameState.Inst.GetLiveEventData(EventType);
		pData.Set("EventType", (int)EventType);
		// -1 is sent when the game state holds no event of this type.
		pData.Set("EventId", (eventData != null) ? eventData.Id : -1);
		pData.Set("HeroData", new ParseRequestHeroData());
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		// A null result leaves all game state unchanged.
		if (loadResult.result == null)
		{
			yield break;
		}

		LiveEventsData eventData = loadResult.result.LiveEventData;
		if (eventData != null)
		{
			eventData.Init();
			GWGameState.Inst.SetLiveEventData(eventData);
		}

		if (loadResult.result.NewHeroData != null)
		{
			// Waited on so the user data is updated before any unlocks are queued or shown.
			yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
		}

		// Reward entries take priority. UnlockData is pushed as it is here, unchecked. Without
		// rewards, the screen opens only for a non-empty unlock array.
		if (loadResult.result.SimpleRewardArray != null)
		{
			GWGameState.Inst.PushUnlockData(loadResult.result.UnlockData);
			GWMenuSuperSystem.Inst.ShowAllUnlocks(loadResult.result.SimpleRewardArray, false, true);
		}
		else if (loadResult.result.UnlockData != null && loadResult.result.UnlockData.Length > 0)
		{
			GWGameState.Inst.PushUnlockData(loadResult.result.UnlockData);
			GWMenuSuperSystem.Inst.ShowAllUnlocks(null, false, true);
		}
	}
}
