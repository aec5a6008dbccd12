/*
 * Sends a "start_loot" request with the hero data. The reply updates the user data, and its map
 * turn bonus is stored in MapBonusAmount for later readers.
 */
using System.Collections;
using Port;

public class GWStartLootLoader : GWParseLoader<GWStartLootLoader.Data>
{
    public class Data
    {
        public string error;
        public Result result;
    }

    public class Result
    {
        public object NewHeroData;
        public int MapTurnBonus;
        public string BattleToken;
        public GemWeightDataSet GemWeightings;
    }

    public override string FunctionName => "start_loot";

    /// <summary>
    /// Finds the loader in the manager's list; the result is null if none is registered.
    /// </summary>
    public static GWStartLootLoader Inst
    {
        get
        {
            return (GWStartLootLoader)GWLoaderMgr.Inst.Loaders.Find(el => el is GWStartLootLoader);
        }
    }

    public int MapBonusAmount;

    protected override void SetupRequestData(GenericObject pData)
    {
        pData.Set("HeroData", new ParseRequestHeroData());
    }

    protected override IEnumerator OnLoadFinished(Data loadResult)
    {
        yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
        // Set only after the hero data has been applied.
        MapBonusAmount = loadResult.result.MapTurnBonus;
    }
}
