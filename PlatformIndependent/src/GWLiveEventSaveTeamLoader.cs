using System.Collections;
using Port;

/// <summary>
/// Requests "live_event_save_team" to store the team used for one live event.
/// </summary>
public class GWLiveEventSaveTeamLoader : GWParseLoader<GWLiveEventSaveTeamLoader.Data>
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

	public int EventId;
	public Team EventTeam;

	public override string FunctionName { get { return "live_event_save_team"; } }

	public static GWLiveEventSaveTeamLoader Inst
	{
		get { return (GWLiveEventSaveTeamLoader)GWLoaderMgr.Inst.Loaders.Find(el => el is GWLiveEventSaveTeamLoader); }
	}

	protected override void SetupRequestData(GenericObject pData)
	{
		pData.Set("EventId", EventId);
		pData.Set("Team", EventTeam);
		pData.Set("HeroData", new ParseRequestHeroData());
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		if (loadResult.result == null)
		{
			yield break;
		}

		// The event as the server returns it replaces the stored one; without it the saved team is
		// put on the stored event.
		LiveEventsData eventData = loadResult.result.LiveEventData;
		if (eventData != null)
		{
			eventData.Init();
			GWGameState.Inst.SetLiveEventData(eventData);
		}
		else
		{
			LiveEventsData storedData = GWGameState.Inst.GetLiveEventDataFromId(EventId);
			if (storedData != null)
			{
				storedData.EventTeam = EventTeam;
			}
		}

		if (loadResult.result.NewHeroData != null)
		{
			yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
		}
	}
}
