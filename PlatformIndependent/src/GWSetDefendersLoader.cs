/*
 * Sends the chosen defense team index and a hero snapshot to set_defenders, then replaces the
 * game's user data with the hero data the server returns. Callers set Team before loading.
 */
using Dalnorex.Core;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GWSetDefendersLoader : GWParseLoader<GWSetDefendersLoader.Data>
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

	public override string FunctionName { get { return "set_defenders"; } }

	public int Team;

	protected override void SetupRequestData(Port.GenericObject pData)
	{
		pData.Set("Team", Team);
		pData.Set("HeroData", new ParseRequestHeroData());
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
	}
}
