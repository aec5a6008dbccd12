/*
 * Sends "submit_loot" with the final gem grid, runes gained, moves, battle token and stats pair,
 * which the caller sets beforehand. The reply's hero data is applied, and then the per-gem loot,
 * totals, unlocks and simple rewards are exposed as read-only properties. LootPerGem and
 * TreasureGameRewards are the serializable reply types.
 */
using System.Collections;
using Port;

[System.Serializable]
public class LootPerGem
{
    public int Type;
    public int Amount;

    /// <summary>
    /// Reinterprets the raw Type integer as LootTypes; a value with no named member still casts and
    /// prints as its number.
    /// </summary>
    public LootTypes LootType
    {
        get { return (LootTypes)this.Type; }
    }

    /// <summary>
    /// With Amount 3, this gives "Loot: 3 " followed by the LootTypes name for Type.
    /// </summary>
    public override string ToString()
    {
        return string.Format("Loot: {0} {1}", Amount, LootType);
    }
}

[System.Serializable]
public class TreasureGameRewards
{
    public int Moves;
    public int Score;
    public int Glory;
    public int Gold;
    public int Souls;
    public int Gems;
    public int Keys;
    public int Keys2;
    public int Runes;
    public int EventPoints;
}

public class GWSubmitLootLoader : GWParseLoader<GWSubmitLootLoader.Data>
{
    public class Data
    {
        public string error;
        public Result result;
    }

    public class Result
    {
        public object NewHeroData;
        public LootPerGem[][] LootPerGem;
        public TreasureGameRewards RewardData;
        public UnlockData[] UnlockData;
        public SimpleReward[] SimpleRewardArray;
    }

	public override string FunctionName => "submit_loot";

    /// <summary>
    /// Filled only from the latest reply and settable only by this loader.
    /// </summary>
    public LootPerGem[][] LootPerGem { get; private set; }

    public TreasureGameRewards LootRewardData { get; private set; }

    public UnlockData[] UnlockData { get; private set; }
    public SimpleReward[] SimpleRewards { get; private set; }

    /// <summary>
    /// Request inputs, copied into the request by SetupRequestData; set them before loading.
    /// </summary>
    public int[][] FinalGems;
    public int RunesGained;
    public int Moves;
    public string BattleToken;

    public string Stats;
    public int StatsCRC;

    protected override void SetupRequestData(GenericObject pData)
	{
        pData.Set("HeroData", new ParseRequestHeroData());

        pData.Set("FinalGems", FinalGems);
		pData.Set("RunesGained", RunesGained);
        pData.Set("Moves", Moves);
		pData.Set("BattleToken", BattleToken);

        // Stats and StatsCRC are sent under the short keys "D" and "DC".
        pData.Set("D", Stats);
        pData.Set("DC", StatsCRC);
	}

    protected override IEnumerator OnLoadFinished(Data loadResult)
    {
        // Hero data is applied before the reward properties are replaced, so readers see the new
        // rewards only after user data is updated.
        yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
        LootPerGem = loadResult.result.LootPerGem;
        LootRewardData = loadResult.result.RewardData;
        UnlockData = loadResult.result.UnlockData;
        SimpleRewards = loadResult.result.SimpleRewardArray;
    }
}
