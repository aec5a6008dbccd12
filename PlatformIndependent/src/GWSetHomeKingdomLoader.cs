/*
 * Asks the server to set the home kingdom to KingdomId, sending a hero snapshot alongside, then
 * applies the returned hero data. KingdomId must be set on the loader before loading, because
 * SetupRequestData reads it.
 */
using Dalnorex.Core;
using UnityEngine;
using System.Collections;

public class GWSetHomeKingdomLoader : GWParseLoader<GWSetHomeKingdomLoader.Data>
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

	public override string FunctionName { get { return "set_home_kingdom"; } }

	public int KingdomId;

	protected override void SetupRequestData(Port.GenericObject pData)
	{
		pData.Set("HeroData", new ParseRequestHeroData());
		pData.Set("KingdomId", KingdomId);
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		// On error, the failure is only logged and the user data is left unchanged.
		if (!string.IsNullOrEmpty(loadResult.error))
		{
			Debug.LogError(loadResult.error);
		}
		else
		{
			yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
		}
	}
}
