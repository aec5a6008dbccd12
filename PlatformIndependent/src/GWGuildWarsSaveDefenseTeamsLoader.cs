/*
 * Sends the chosen team ids with hero data to "guild_wars_team_change". It then applies any hero
 * data and guild data in the reply to the game state. Callers reach the single registered loader
 * through Inst.
 */
using System.Collections;
using Dalnorex;
using UnityEngine;

/// <summary>
/// Loader that saves the guild-war defense team selection.
/// </summary>
public class GWGuildWarsSaveDefenseTeamsLoader : GWParseLoader<GWGuildWarsSaveDefenseTeamsLoader.Data>
{
	public int[] GuildWarsTeams;
	
	public override string FunctionName
	{
		get
		{
			return "guild_wars_team_change";
		}
	}
	
	public static GWGuildWarsSaveDefenseTeamsLoader Inst
	{
		get
		{
			// The "as" cast gives null when no such loader is registered, instead of throwing.
			return GWLoaderMgr.Inst.Loaders.Find(el => el is GWGuildWarsSaveDefenseTeamsLoader) as GWGuildWarsSaveDefenseTeamsLoader;
		}
	}
	
	protected override void SetupRequestData(Port.GenericObject pData)
	{
		pData.Set("HeroData", new ParseRequestHeroData());
		// The array is sent as stored and must be set before Load.
		pData.Set("GuildWarsTeams", GuildWarsTeams);
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		// Each part of the reply is optional; a missing one leaves the current game state
		// unchanged.
		if (loadResult.result.NewHeroData != null)
		{
			yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
		}
		// Guild data is applied only after the hero data update has been awaited.
		if (loadResult.result.GuildData != null)
		{
			GWGameState.Inst.GuildData = loadResult.result.GuildData;
		}
	}

	public class Data
	{
		public string error;
		public Result result;
	}

	public class Result
	{
		public object NewHeroData;
		public GuildData GuildData;
	}
}
