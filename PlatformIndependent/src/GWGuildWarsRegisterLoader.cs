/*
 * Registers the guild for guild wars through guild_wars_register. SetupRequestData records whether
 * the guild was already registered, and OnLoadFinished compares that with the response. It copies
 * the new registration state into GWGameState.GuildWarsData when that exists. On a first-time
 * registration with no error, it takes the guild's base event and tags it with the guild's rank.
 * Returned guild and hero data are applied only when non-null.
 */
using System.Collections;
using Dalnorex;
using UnityEngine;

public class GWGuildWarsRegisterLoader : GWParseLoader<GWGuildWarsRegisterLoader.Data>
{
	private bool GuildWarsRegisteredBefore;
	
	public override string FunctionName
	{
		get
		{
			return "guild_wars_register";
		}
	}
	
	public static GWGuildWarsRegisterLoader Inst
	{
		get
		{
			return GWLoaderMgr.Inst.Loaders.Find(el => el is GWGuildWarsRegisterLoader) as GWGuildWarsRegisterLoader;
		}
	}
	
	protected override void SetupRequestData(Port.GenericObject pData)
	{
		pData.Set("HeroData", new ParseRequestHeroData());
		// A null GuildWarsData counts as not registered, so the first-registration branch can
		// still run.
		this.GuildWarsRegisteredBefore = GWGameState.Inst.GuildWarsData != null ? GWGameState.Inst.GuildWarsData.GuildWarsRegistered : false;
	}
	
	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		var guildWarsData = GWGameState.Inst.GuildWarsData;
		if(guildWarsData != null)
		{
			guildWarsData.GuildWarsRegistered = loadResult.result.GuildWarsRegistered;
		}
		
		if(string.IsNullOrEmpty(LoadResult.error) && !this.GuildWarsRegisteredBefore && loadResult.result.GuildWarsRegistered)
		{
			var dnaEvent = GWGameState.Inst.GuildData.GetBaseDeltaDNAEvent();
			// The rank comes from the current guild wars data when present, otherwise from last
			// week's results, otherwise it is -1. For example, with no current data and a
			// last-week rank of 7, guildRank is set to "7".
			var currentRank = guildWarsData != null && guildWarsData.GuildWarsData != null ? guildWarsData.GuildWarsData.Rank : guildWarsData != null && guildWarsData.LastWeekResults != null ? guildWarsData.LastWeekResults.Rank : -1;
			dnaEvent.Set("guildRank", currentRank.ToString());
		}
		
		if (loadResult.result.GuildData != null)
		{
			GWGameState.Inst.GuildData = loadResult.result.GuildData;
		}
		if (loadResult.result.NewHeroData != null)
		{
			yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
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
		public bool GuildWarsRegistered;
	}
}
