using System.Collections;
using Port;
using UnityEngine;

/// <summary>
/// Requests "join_guild"; on success the player's guild is set and its chat joined.
/// </summary>
public class GWJoinGuildLoader : GWParseLoader<GWJoinGuildLoader.Data>
{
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

	public string GuildId;

	public override string FunctionName { get { return "join_guild"; } }

	public static GWJoinGuildLoader Inst
	{
		get { return (GWJoinGuildLoader)GWLoaderMgr.Inst.Loaders.Find(el => el is GWJoinGuildLoader); }
	}

	public static Coroutine TryJoinGuild(string guildId)
	{
		GWJoinGuildLoader loader = Inst;
		return loader.StartCoroutine(loader.TryJoinGuildAsync(guildId));
	}

	private IEnumerator TryJoinGuildAsync(string guildId)
	{
		while (Loading)
		{
			yield return null;
		}

		GuildId = guildId;
		yield return Load();
	}

	protected override void SetupRequestData(GenericObject pData)
	{
		pData.Set("GuildId", GuildId);
		pData.Set("HeroData", new ParseRequestHeroData());
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		if (loadResult.result == null)
		{
			yield break;
		}

		// As with a new guild: the guild is set before the hero data and the chat, which read it.
		GWGameState.Inst.GuildData = loadResult.result.GuildData;
		yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);

		Chat.Inst.Set_JoinGuildChat(true);
		Chat.NewUpdateSettings(false);
	}
}
