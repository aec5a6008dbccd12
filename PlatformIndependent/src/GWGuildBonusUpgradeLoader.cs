/*
 * Buys a guild bonus upgrade through guild_bonus_upgrade, sending the bonus type and the cost the
 * client expects. DoRequest waits for any running load, then writes both fields and calls Load.
 * SetupRequestData also routes errors to CheckForUserNoLongerInGuildError. When a result has no
 * error, the guild data is replaced first and the returned hero data is applied after it.
 */
using System.Collections;
using Dalnorex;
using UnityEngine;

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
		pData.Set("ExpectedCost", this.ExpectedCost);
		pData.Set("BonusType", this.BonusType);
		pData.Set("HeroData", new ParseRequestHeroData());
		// The error handler is set again on every request, while the request data is built.
		OnError = CheckForUserNoLongerInGuildError;
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		// A response with a non-empty error changes no state.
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
		// Fields are set only after any pending request has finished loading.
		var inst = Inst;
		return inst.StartCoroutine(inst.DoRequestAsync(expectedCost, bonusType));
	}

	private IEnumerator DoRequestAsync(int expectedCost, string bonusType)
	{
		while (this.Loading)
		{
			yield return null;
		}

		this.ExpectedCost = expectedCost;
		this.BonusType = bonusType;
		yield return Load();
	}
}
