/*
 * Invites a player, by name, to the guild through guild_invite. The response's result is a plain
 * string, and OnLoadFinished changes no client state with it. Errors are routed to
 * CheckForUserNoLongerInGuildError. DoRequest waits for any running load before it sets
 * InviteeName and calls Load.
 */
using System.Collections;
using Dalnorex;
using UnityEngine;
using PlayerPrefs=UnityEngine.PlayerPrefs;

public class GWGuildInviteLoader : GWParseLoader<GWGuildInviteLoader.Data>
{
	public static GWGuildInviteLoader Inst
	{
		get
		{
			return GWLoaderMgr.Inst.Loaders.Find(el => el is GWGuildInviteLoader) as GWGuildInviteLoader;
		}
	}

	public override string FunctionName
	{
		get
		{
			return "guild_invite";
		}
	}

	public string InviteeName;

	protected override void SetupRequestData(Port.GenericObject pData)
	{
		// Only the name is sent; unlike the other guild calls, no HeroData is attached.
		pData.Set("Name", InviteeName);
		OnError = CheckForUserNoLongerInGuildError;
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		yield break;
	}

	public class Data
	{
		public string error;
		public string result;
	}

	public static Coroutine DoRequest(string inviteeName)
	{
		GWGuildInviteLoader inst = Inst;
		return inst.StartCoroutine(inst.DoRequestAsync(inviteeName));
	}

	private IEnumerator DoRequestAsync(string inviteeName)
	{
		while (this.Loading)
		{
			yield return null;
		}
		
		InviteeName = inviteeName;
		
		yield return Load();
	}
}
