using System.Collections;
using System.Collections.Generic;
using Port;

/// <summary>
/// Requests "levelup_treasure_hoard" to feed treasures to a faction's treasure hoard. The XP and
/// upgrade chance the client showed are sent along.
/// </summary>
public class GWLevelupTreasureHoardLoader : GWParseLoader<GWLevelupTreasureHoardLoader.Data>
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

	private int KingdomId;
	/// <summary>
	/// Amount used of each treasure, by troop id.
	/// </summary>
	private Dictionary<int, int> CardsUsed;
	private int TargetXP;
	private int UpgradeChance;

	public override string FunctionName { get { return "levelup_treasure_hoard"; } }

	public static GWLevelupTreasureHoardLoader Inst
	{
		get { return (GWLevelupTreasureHoardLoader)GWLoaderMgr.Inst.Loaders.Find(el => el is GWLevelupTreasureHoardLoader); }
	}

	public void SetupHoardLevelUpRequestData(int kingdomId, Dictionary<int, int> cardsUsed, int targetXP, int upgradeChance)
	{
		KingdomId = kingdomId;
		CardsUsed = cardsUsed;
		TargetXP = targetXP;
		UpgradeChance = upgradeChance;
	}

	protected override void SetupRequestData(GenericObject pData)
	{
		pData.Set("KingdomId", KingdomId);
		pData.Set("CardsUsed", CardsUsed);
		pData.Set("TargetXP", TargetXP);
		pData.Set("UpgradeChance", UpgradeChance);
		pData.Set("HeroData", new ParseRequestHeroData());
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		if (loadResult.result != null && loadResult.result.NewHeroData != null)
		{
			yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
		}
	}
}
