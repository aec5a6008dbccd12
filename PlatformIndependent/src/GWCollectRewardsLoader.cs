/*
 * Collects PvP rewards with an empty request and applies the returned hero data. The defense and
 * tier rewards, and the collected tier, are exposed through read-only properties.
 */
using System.Collections;

public class GWCollectRewardsLoader : GWParseLoader<GWCollectRewardsLoader.Data>
{
	public class Data
	{
		public string error;
		public Result result;
	}

	public class Result
	{
		public GWPvPRewardData DefenseData;
		public GWPvPRewardData TierData;
		public int PvPTierRewardCollected;
		public object NewHeroData;
	}

	public GWCollectRewardsLoader() : base() { }

	public override string FunctionName { get { return "collect_pvp_rewards"; } }



	/// <summary>
	/// These properties read the base loader's LoadResult rather than fields set in this class, so
	/// they only make sense after a load whose reply held a result.
	/// </summary>
	public GWPvPRewardData DefenseRewards
	{
		get { return LoadResult.result.DefenseData; }
	}

	public GWPvPRewardData TierRewards
	{
		get { return LoadResult.result.TierData; }
	}

	public int RewardTierCollected
	{
		get { return LoadResult.result.PvPTierRewardCollected; }
	}

	public static new GWCollectRewardsLoader Inst
	{
		get
		{
			return (GWCollectRewardsLoader)GWLoaderMgr.Inst.Loaders.Find(
				delegate (GWLoader el)
				{
					return el is GWCollectRewardsLoader;
				});
		}
	}

	protected override void SetupRequestData(Port.GenericObject pData)
	{
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		// Hero data is applied on every finished load; nothing else from the reply is copied here.
		yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
	}
}
