/*
 * Fetches one live event's current data and stores it in the game state, along with any new user
 * data. DoRequest waits until this loader is free, then sets EventType and loads, so queued calls
 * run one after another, each with its own type.
 */
using System.Collections;
using Port;
using UnityEngine;

/// <summary>
/// Requests "live_event_get_info" for one event type and stores the returned event in the game
/// state.
/// </summary>
public class GWLiveEventGetInfoLoader : GWParseLoader<GWLiveEventGetInfoLoader.Data>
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
	}

	public LiveEventsData.EventType EventType;

	public override string FunctionName { get { return "live_event_get_info"; } }

	public static GWLiveEventGetInfoLoader Inst
	{
		get { return (GWLiveEventGetInfoLoader)GWLoaderMgr.Inst.Loaders.Find(el => el is GWLiveEventGetInfoLoader); }
	}

	public Coroutine DoRequest(LiveEventsData.EventType eventType)
	{
		return StartCoroutine(DoRequestAsync(eventType));
	}

	private IEnumerator DoRequestAsync(LiveEventsData.EventType eventType)
	{
		// Waiting on Loading keeps a running request's EventType from being changed before
		// SetupRequestData reads it.
		while (Loading)
		{
			yield return null;
		}

		EventType = eventType;
		yield return Load();
	}

	protected override void SetupRequestData(GenericObject pData)
	{
		pData.Set("EventType", (int)EventType);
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
			// Done last, after the event is stored.
			yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
		}
	}
}
