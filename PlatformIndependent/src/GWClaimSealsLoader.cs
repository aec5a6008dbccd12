/*
 * Claims seals, sending hero data along with the orb type used and how many orbs of that type the
 * player holds. The static DoRequest passes the orb type into the coroutine. The coroutine waits
 * for any load in progress, records the type and count on the instance, then calls Load so
 * SetupRequestData can read them. The reply updates guild data, hero data and unlocks, each only
 * when present.
 */
using System.Collections;

using UnityEngine;

using PlatformIndependent;

public class GWClaimSealsLoader : GWParseLoader<GWClaimSealsLoader.Data>
{
	public class Data
	{
		public string error;
		public Result result;
	}

	public class Result
	{
		public object NewHeroData;
		public GuildData GuildData;
		public UnlockData[] UnlockData;
		public SimpleReward[] SimpleRewardArray;
	}

	public GWClaimSealsLoader() : base() { }

	public override string FunctionName { get { return "claim_seals"; } }

	public static new GWClaimSealsLoader Inst
	{
		get
		{
			return (GWClaimSealsLoader)GWLoaderMgr.Inst.Loaders.Find(
				delegate (GWLoader el)
				{
					return el is GWClaimSealsLoader;
				});
		}
	}

	protected override void SetupRequestData(Port.GenericObject pData)
	{
		pData.Set("HeroData", new ParseRequestHeroData());
		pData.Set("OrbUsed", OrbUsed);
		pData.Set("OrbUsedCount", OrbUsedCount);
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		if (loadResult.result.GuildData != null)
		{
			GWGameState.Inst.GuildData = loadResult.result.GuildData;
		}

		if (loadResult.result.NewHeroData != null)
		{
			yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
		}

		// A reward array wins over bare unlock data, and bare unlock data is shown only when it is
		// non-empty.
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

	public static Coroutine DoRequest(OrbType orbType = OrbType.None)
	{
		var loader = Inst;
		return loader.StartCoroutine(loader.DoRequestAsync(orbType));
	}

	/// <summary>
	/// These request parameters live on the shared instance, and the coroutine sets them only after
	/// the previous load has finished.
	/// </summary>
	OrbType OrbUsed = OrbType.None;
	int OrbUsedCount = 0;

	IEnumerator DoRequestAsync(OrbType orbType)
	{
		while (Loading) yield return null;
		OrbUsed = orbType;
		OrbUsedCount = GWGameState.Inst.UserData.GetNumOrbs((int)OrbUsed);
		yield return Load();
	}
}
