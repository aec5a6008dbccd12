using System.Collections;
using Port;
using UnityEngine;

/// <summary>
/// Requests "leave_guild"; on success the guild is cleared and the player is taken back to the
/// map, away from the guild menus.
/// </summary>
public class GWLeaveGuildLoader : GWParseLoader<GWLeaveGuildLoader.Data>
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

	public override string FunctionName { get { return "leave_guild"; } }

	public static GWLeaveGuildLoader Inst
	{
		get { return (GWLeaveGuildLoader)GWLoaderMgr.Inst.Loaders.Find(el => el is GWLeaveGuildLoader); }
	}

	public static Coroutine LeaveGuild()
	{
		GWLeaveGuildLoader loader = Inst;
		return GWMenuSuperSystem.Inst.DoWithLoadingScreen(loader.StartCoroutine(loader.LeaveGuildAsync()));
	}

	private IEnumerator LeaveGuildAsync()
	{
		while (Loading)
		{
			yield return null;
		}

		yield return Load();

		if (!GetFailed())
		{
			yield return GWMenuSuperSystem.Inst.ReturnToMapOrQuest(false);
		}
	}

	protected override void SetupRequestData(GenericObject pData)
	{
		pData.Set("HeroData", new ParseRequestHeroData());
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		if (loadResult.result == null)
		{
			yield break;
		}

		// As with a disbanded guild: the guild is cleared before the hero data update.
		GWGameState.Inst.GuildData = null;
		yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
		Chat.NewUpdateSettings(false);
	}
}
