/*
 * Claims an event reward from the server and applies the reply: new hero data goes into game state
 * first, then any unlocks are pushed and shown. The request sends no extra fields. DoRequest is an
 * instance method whose coroutine waits for a running load to end before starting a new one.
 */
using System.Collections;

public class GWClaimEventRewardsLoader : GWParseLoader<GWClaimEventRewardsLoader.Data>
{
	public class Data
	{
		public string error;
		public Result result;
	}

	public class Result
	{
		public object NewHeroData;
		public UnlockData[] UnlockData;
		public SimpleReward[] SimpleRewardArray;
	}

	public GWClaimEventRewardsLoader() : base() { }

	public override string FunctionName { get { return "claim_event_reward"; } }

	protected override void SetupRequestData(Port.GenericObject pData) { }

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		if (loadResult.result.NewHeroData != null)
		{
			yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
		}

		// A reward array takes priority: the unlock data is pushed whatever it holds and the array
		// is shown. Only when there is no array are non-empty unlocks shown on their own.
		if (loadResult.result.SimpleRewardArray != null)
		{
			GWGameState.Inst.PushUnlockData(loadResult.result.UnlockData);
			GWMenuSuperSystem.Inst.ShowAllUnlocks(loadResult.result.SimpleRewardArray, false, true);
		}
		else if (loadResult.result.UnlockData != null && loadResult.result.UnlockData.Length > 0)
		{
			GWGameState.Inst.PushUnlockData(loadResult.result.UnlockData);
			GWMenuSuperSystem.Inst.ShowAllUnlocks(isTemporary: false, showNextUI: true);
		}
	}


	public static new GWClaimEventRewardsLoader Inst
	{
		get
		{
			return (GWClaimEventRewardsLoader)GWLoaderMgr.Inst.Loaders.Find(
				delegate (GWLoader el)
				{
					return el is GWClaimEventRewardsLoader;
				});
		}
	}

	public new UnityEngine.Coroutine DoRequest()
	{
		return StartCoroutine(DoRequestAsync());
	}

	IEnumerator DoRequestAsync()
	{
		while (Loading) yield return null;
		yield return Load();
	}
}
