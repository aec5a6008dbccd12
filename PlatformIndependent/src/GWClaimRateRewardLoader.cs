/*
 * Claims a rating reward by sending the current hero data. When the reply carries new hero data,
 * that data is loaded into game state. The static DoRequest runs on the registered instance and
 * waits for any load in progress before calling Load.
 */
using System.Collections;

public class GWClaimRateRewardLoader : GWParseLoader<GWClaimRateRewardLoader.Data>
{
	public class Data
	{
		public string error;
		public Result result;
	}

	public class Result
	{
		public object NewHeroData;
	}

	public GWClaimRateRewardLoader() : base() { }

	public override string FunctionName { get { return "claim_rate_reward"; } }

	public static new GWClaimRateRewardLoader Inst
	{
		get
		{
			return (GWClaimRateRewardLoader)GWLoaderMgr.Inst.Loaders.Find(
				delegate (GWLoader el)
				{
					return el is GWClaimRateRewardLoader;
				});
		}
	}

	protected override void SetupRequestData(Port.GenericObject pData)
	{
		pData.Set("HeroData", new ParseRequestHeroData());
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		// Without new hero data, the reply changes nothing locally.
		if (loadResult.result.NewHeroData != null)
		{
			yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
		}
	}

	public static UnityEngine.Coroutine DoRequest(int keyType)
	{
		var loader = Inst;
		return loader.StartCoroutine(loader.DoRequestAsync());
	}

	IEnumerator DoRequestAsync()
	{
		while (Loading) yield return null;
		yield return Load();
	}
}
