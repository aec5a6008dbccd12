using System.Collections;
using Dalnorex;
using UnityEngine;

/// <summary>
/// Loader that buys a guild bonus upgrade.
/// </summary>
public class GWGuildBonusUpgradeLoader : GWParseLoader<GWGuildBonusUpgradeLoader.Data>
{
	public override string FunctionName
	{
		get
		{
			return "guild_bonus_upgrade";
		}
	}

	public int ExpectedCost;
	public string BonusType;

	protected override void SetupRequestData(Port.GenericObject pData)
	{
		// The cost the client displayed is sent along with the request.
		pData.Set("ExpectedCost", this.ExpectedCost);
		pData.Set("BonusType", this.BonusType);
		pData.Set("HeroData", new ParseRequestHeroData());
		// Errors are routed to the not-in-guild check for this request.
		OnError = CheckForUserNoLongerInGuildError;
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		// A reply with an error changes no state.
		if (!string.IsNullOrEmpty(loadResult.error))
		{
		}
		else
		{
			GWGameState.Inst.GuildData = loadResult.result.GuildData;
			yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
		}
	}

	public static GWGuildBonusUpgradeLoader Inst
	{
		get
		{
			return GWLoaderMgr.Inst.Loaders.Find(el => el is GWGuildBonusUpgradeLoader) as GWGuildBonusUpgradeLoader;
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

	public static Coroutine DoRequest(int expectedCost, string bonusType)
	{
		// Fields are set before waiting for a pending request, so an earlier request that has not
		// yet called SetupRequestData sends these new values.
		var inst = Inst;
		inst.ExpectedCost = expectedCost;
		inst.BonusType = bonusType;
		return inst.StartCoroutine(inst.DoRequestAsync());
	}

	private IEnumerator DoRequestAsync()
	{
		while (this.Loading)
		{
			yield return null;
		}

		yield return Load();
	}
}
