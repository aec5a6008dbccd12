/*
 * Fetches fresh hero data from the refresh_user function and hands it to GWGameState.SetUserData.
 * SetupRequestData adds nothing, so only the common request fields are sent. The static DoRequest
 * runs on the instance found in GWLoaderMgr and waits while a load is in progress.
 */
using System.Collections;
using System.Collections.Generic;

public class GWRefreshUserLoader : GWParseLoader<GWRefreshUserLoader.Data>
{

	public GWRefreshUserLoader()
	{
	}

	public override string FunctionName { get { return "refresh_user"; } }
	protected override void SetupRequestData(Port.GenericObject pData)
	{
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		yield return GWGameState.Inst.SetUserData(loadResult.result.RefreshHeroData);
	}

	#region Instance and automated request

	public static GWRefreshUserLoader Inst
	{
		get
		{
			return GWLoaderMgr.Inst.Loaders.Find(el => el is GWRefreshUserLoader) as GWRefreshUserLoader;
		}
	}

	public static UnityEngine.Coroutine DoRequest()
	{
		GWRefreshUserLoader inst = GWRefreshUserLoader.Inst;
		return inst.StartCoroutine(inst.DoRequestAsync());
	}

	private IEnumerator DoRequestAsync()
	{
		while (Loading) {
			yield return null;
		}

		yield return Load();
	}

	#endregion
	public class Data
	{
		public string error;
		public Result result;
	}

	public class Result
	{
		public object RefreshHeroData;
	}
}
