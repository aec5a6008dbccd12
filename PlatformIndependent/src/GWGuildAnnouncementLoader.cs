/*
 * Posts a guild announcement through guild_announcement and applies the returned hero and guild
 * data to GWGameState. The static DoRequest finds the registered instance and waits until no load
 * is running. Only then does it store the text in Announcement and call Load, so a request already
 * in flight is not changed under it.
 */
using System.Collections;
using Dalnorex;
using UnityEngine;

public class GWGuildAnnouncementLoader : GWParseLoader<GWGuildAnnouncementLoader.Data>
{
	public override string FunctionName
	{
		get
		{
			return "guild_announcement";
		}
	}

	public string Announcement;

	protected override void SetupRequestData(Port.GenericObject pData)
	{
		pData.Set("HeroData", new ParseRequestHeroData());
		pData.Set("Announcement", Announcement);
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
		// Assigned after the hero data is applied and without a null check, so a response with no
		// guild data sets GWGameState.GuildData to null.
		GWGameState.Inst.GuildData = loadResult.result.GuildData;
	}

	public static GWGuildAnnouncementLoader Inst
	{
		get
		{
			return GWLoaderMgr.Inst.Loaders.Find(el => el is GWGuildAnnouncementLoader) as GWGuildAnnouncementLoader;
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
	
	public static Coroutine DoRequest(string announcement)
	{
		GWGuildAnnouncementLoader inst = Inst;
		return inst.StartCoroutine(inst.DoRequestAsync(announcement));
	}

	private IEnumerator DoRequestAsync(string announcement)
	{
		while (this.Loading)
		{
			yield return null;
		}

		Announcement = announcement;
		
		yield return Load();
	}
}
