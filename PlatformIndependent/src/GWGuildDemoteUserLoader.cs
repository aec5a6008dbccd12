/*
 * Demotes the guild member called Name to NextRank through guild_demote_user. ActionSucceeded is
 * false from the start of each request and becomes true only when OnLoadFinished runs.
 * OnLoadFinished then replaces the guild data and applies the returned hero data.
 */
using System.Collections;
using Dalnorex;
using UnityEngine;

public class GWGuildDemoteUserLoader : GWParseLoader<GWGuildDemoteUserLoader.Data>
{
	public override string FunctionName
	{
		get
		{
			return "guild_demote_user";
		}
	}

	public string Name;
	public int NextRank;

	public bool ActionSucceeded { get; private set; }

	protected override void SetupRequestData(Port.GenericObject pData)
	{
		ActionSucceeded = false;
		pData.Set("HeroData", new ParseRequestHeroData());
		pData.Set("Name", this.Name);
		pData.Set("NextRank", this.NextRank);
		// Errors go to CheckForUserNoLongerInGuildError; the handler is set again for each
		// request.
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
