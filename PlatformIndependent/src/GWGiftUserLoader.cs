/*
 * Sends a gift of DesiredGiftType through gift_user to the player identified by NameCode, along
 * with the sender's current count of that gift type. ActionSucceeded is reset while the request is
 * built and set when a result is handled, so callers can read it after the load. Returned guild
 * data replaces GWGameState.GuildData only when present, and is applied before the hero data.
 */
using System.Collections;
using Dalnorex;
using UnityEngine;

public class GWGiftUserLoader : GWParseLoader<GWGiftUserLoader.Data>
{
	public static GWGiftUserLoader Inst
	{
		get
		{
			return GWLoaderMgr.Inst.Loaders.Find(el => el is GWGiftUserLoader) as GWGiftUserLoader;
		}
	}

	public override string FunctionName
	{
		get
		{
			return "gift_user";
		}
	}

	public string NameCode;

	public GiftType DesiredGiftType;

	public bool ActionSucceeded { get; private set; }

	protected override void SetupRequestData(Port.GenericObject pData)
	{
		ActionSucceeded = false;
		pData.Set("HeroData", new ParseRequestHeroData());

		pData.Set("NameCode", this.NameCode);
		pData.Set("GiftType", (int)DesiredGiftType);
		pData.Set("UserGiftCount", GWGameState.Inst.UserData.GetGiftCount(DesiredGiftType));
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		// Set before any state is applied, so it reports that a result arrived even while the
		// updates below are still running.
		ActionSucceeded = true;
		if (loadResult.result.GuildData != null)
		{
			GWGameState.Inst.GuildData = loadResult.result.GuildData;
		}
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
