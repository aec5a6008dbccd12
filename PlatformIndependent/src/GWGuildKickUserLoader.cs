/*
 * Removes the guild member called Name through guild_kick_user, then replaces
 * GWGameState.GuildData and applies the returned hero data. ActionSucceeded is cleared while each
 * request is built and set at the start of OnLoadFinished, before the state updates finish. Errors
 * go to CheckForUserNoLongerInGuildError.
 */
using System.Collections;
using Dalnorex;
using UnityEngine;

public class GWGuildKickUserLoader : GWParseLoader<GWGuildKickUserLoader.Data>
{
	public override string FunctionName
	{
		get
		{
			return "guild_kick_user";
		}
	}

	public string Name;

	public bool ActionSucceeded { get; private set; }

	protected override void SetupRequestData(Port.GenericObject pData)
	{
		ActionSucceeded = false;
		pData.Set("HeroData", new ParseRequestHeroData());
		pData.Set("Name", this.Name);
		OnError = CheckForUserNoLongerInGuildError;
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		ActionSucceeded = true;
		GWGameState.Inst.GuildData = loadResult.result.GuildData;
		yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
	}

	public class Data
	{
		public string error;
		public Result result;
	}
	
	public class Result
	{
		public GuildData GuildData;
		public object NewHeroData;
	}
}
