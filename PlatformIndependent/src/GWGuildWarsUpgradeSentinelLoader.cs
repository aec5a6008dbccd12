/*
 * The request carries the sentinel type, the wanted level and hero data. The reply first replaces
 * the guild data and then awaits the hero data update, skipping whichever part is missing.
 */
using System.Collections;
using Port;

/// <summary>
/// Requests "guild_wars_upgrade_sentinel" to buy levels of one guild wars sentinel up to
/// TargetLevel.
/// </summary>
public class GWGuildWarsUpgradeSentinelLoader : GWParseLoader<GWGuildWarsUpgradeSentinelLoader.Data>
{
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

	public GuildWarsSentinelDisplay.SentinelType SentinelToUpgradeType;
	public int TargetLevel;

	public override string FunctionName { get { return "guild_wars_upgrade_sentinel"; } }

	public static GWGuildWarsUpgradeSentinelLoader Inst
	{
		get { return (GWGuildWarsUpgradeSentinelLoader)GWLoaderMgr.Inst.Loaders.Find(el => el is GWGuildWarsUpgradeSentinelLoader); }
	}

	protected override void SetupRequestData(GenericObject pData)
	{
		// The enum goes out as its integer value, not its name.
		pData.Set("SentinelType", (int)SentinelToUpgradeType);
		pData.Set("TargetLevel", TargetLevel);
		pData.Set("HeroData", new ParseRequestHeroData());
		// OnError is reassigned each time a request is built, so errors of this loader go to
		// CheckForUserNoLongerInGuildError.
		OnError = CheckForUserNoLongerInGuildError;
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		// With no result, nothing in the game state changes.
		if (loadResult.result == null)
		{
			yield break;
		}

		// Guild data is set before the hero data update, the reverse of the defense-teams loader.
		if (loadResult.result.GuildData != null)
		{
			GWGameState.Inst.GuildData = loadResult.result.GuildData;
		}

		if (loadResult.result.NewHeroData != null)
		{
			yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
		}
	}
}
