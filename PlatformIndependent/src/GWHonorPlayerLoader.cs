using System.Collections;
using Port;
using UnityEngine;

/// <summary>
/// Requests "honor_player" to give another player one kind of honor. Also holds the colours of
/// the honor ranks, set on the loader object.
/// </summary>
public class GWHonorPlayerLoader : GWParseLoader<GWHonorPlayerLoader.Data>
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

	/// <summary>
	/// Indexed by honor rank; callers clamp the rank into the table and use white when it is empty.
	/// </summary>
	public Color[] HonorRankColours = new Color[0];

	public string UserId;
	public HonorType HonorType;
	public string NameCode;

	public override string FunctionName { get { return "honor_player"; } }

	public static GWHonorPlayerLoader Inst
	{
		get { return (GWHonorPlayerLoader)GWLoaderMgr.Inst.Loaders.Find(el => el is GWHonorPlayerLoader); }
	}

	public static Coroutine DoRequest(string userId, HonorType honorType, string nameCode)
	{
		GWHonorPlayerLoader loader = Inst;
		return loader.StartCoroutine(loader.DoRequestAsync(userId, honorType, nameCode));
	}

	private IEnumerator DoRequestAsync(string userId, HonorType honorType, string nameCode)
	{
		while (Loading)
		{
			yield return null;
		}

		UserId = userId;
		HonorType = honorType;
		NameCode = nameCode;
		yield return Load();
	}

	protected override void SetupRequestData(GenericObject pData)
	{
		pData.Set("UserId", UserId);
		pData.Set("HonorType", (int)HonorType);
		pData.Set("NameCode", NameCode);
		pData.Set("HeroData", new ParseRequestHeroData());
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		if (loadResult.result != null && loadResult.result.NewHeroData != null)
		{
			yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
		}
	}
}
