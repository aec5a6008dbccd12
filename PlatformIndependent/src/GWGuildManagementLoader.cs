/*
 * Saves the guild's settings by sending every editable field of the local
 * GWGameState.Inst.GuildData, such as shield parts and colors, rank titles, recruitment rules,
 * weekly requirements, backdrop and task priorities, together with hero data. DoRequest finds the
 * loader through Inst, and DoRequestAsync waits until no load is running before calling Load. When
 * a reply arrives, OnLoadFinished applies the returned hero data and then replaces the local guild
 * data with the server's copy. Errors from the call go to CheckForUserNoLongerInGuildError.
 */
using System.Collections;
using Dalnorex;
using UnityEngine;

/// <summary>
/// Loader that saves all guild settings held in the local GuildData.
/// </summary>
public class GWGuildManagementLoader : GWParseLoader<GWGuildManagementLoader.Data>
{
	public override string FunctionName
	{
		get
		{
			return "guild_management";
		}
	}

	protected override void SetupRequestData(Port.GenericObject pData)
	{
		// Sends the whole local GuildData state, so edits must be written to
		// GWGameState.Inst.GuildData before calling.
		pData.Set("HeroData", new ParseRequestHeroData());

		// GuildData must not be null here, or request setup throws.
		GuildData guildData = GWGameState.Inst.GuildData;
		pData.Set("Shield", guildData.Shield);
		pData.Set("ShieldColor", guildData.ShieldColor);
		pData.Set("ShieldMask", guildData.ShieldMask);
		pData.Set("ShieldMaskColor", guildData.ShieldMaskColor);
		pData.Set("ShieldFrame", guildData.ShieldFrame);
		pData.Set("ShieldFrameColor", guildData.ShieldFrameColor);
		pData.Set("ShieldEmblem", guildData.ShieldEmblem);
		pData.Set("ShieldEmblemColor", guildData.ShieldEmblemColor);
		pData.Set("RankTitlesMale", guildData.RankTitlesMale);
		pData.Set("RankTitlesFemale", guildData.RankTitlesFemale);

		pData.Set("PlayerLevelRequirement", guildData.PlayerLevelRequirement);
		pData.Set("InviteOnly", guildData.InviteOnly);
		pData.Set("RecruitmentMessage", guildData.RecruitmentMessage);
		pData.Set("GuildStyle", guildData.GuildStyle);
		pData.Set("Announcement", guildData.Announcement);
		pData.Set("WeeklyGoldRequirement", guildData.WeeklyGoldRequirement);
		pData.Set("WeeklySealRequirement", guildData.WeeklySealRequirement);
		pData.Set("WeeklyTrophyRequirement", guildData.WeeklyTrophyRequirement);
		pData.Set("Backdrop", guildData.Backdrop);
		pData.Set("TaskPriorities", guildData.TaskPriorities);
		// The handler is assigned on each setup, so every request through this loader uses the
		// not-in-guild check.
		OnError = CheckForUserNoLongerInGuildError;
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		// A null reply leaves both hero and guild state as they were.
		if (loadResult != null)
		{
			// Hero data is applied before guild data is replaced.
			yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
			GWGameState.Inst.GuildData = loadResult.result.GuildData;
		}
		else
		{
			loadResult = new Data();
			loadResult.error = "loadResult = null";
		}
	}

	public static GWGuildManagementLoader Inst
	{
		get
		{
			return GWLoaderMgr.Inst.Loaders.Find(el => el is GWGuildManagementLoader) as GWGuildManagementLoader;
		}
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

	/// <summary>
	/// There are no parameters; the values saved are whatever GuildData holds when the request data
	/// is built.
	/// </summary>
	public static Coroutine DoRequest()
	{
		GWGuildManagementLoader inst = Inst;
		return inst.StartCoroutine(inst.DoRequestAsync());
	}

	private IEnumerator DoRequestAsync()
	{
		// Checks once per frame while a previous request is still loading, so a new save waits for
		// the one in flight.
		while (this.Loading)
		{
			yield return null;
		}
		
		yield return Load();
	}
}
