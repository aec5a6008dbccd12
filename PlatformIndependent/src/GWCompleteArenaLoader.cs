/*
 * Completes an arena run: sends hero data, applies the returned hero data, then keeps the whole
 * result in ArenaResults. That result includes any offer of gems and troops.
 */
using System.Collections;

public class OfferData
{
    public int Gems;
    public int[] Troops;
}

public class GWCompleteArenaLoader : GWParseLoader<GWCompleteArenaLoader.Data>
{
    public class Data
    {
        public string error;
        public Result result;
    }

    public class Result
    {
        public object NewHeroData;
        public OfferData OfferData;
        public UnlockData[] UnlockData;
        public SimpleReward[] SimpleRewardArray;
    }

    public GWCompleteArenaLoader.Result ArenaResults;

    public GWCompleteArenaLoader() : base() { }

    public override string FunctionName { get { return "complete_arena"; } }

    protected override void SetupRequestData(Port.GenericObject pData)
    {
        pData.Set("HeroData", new ParseRequestHeroData());
    }

    protected override IEnumerator OnLoadFinished(Data loadResult)
    {
        yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
        // Assigned only after SetUserData finishes, so by the time ArenaResults changes, the user
        // data is already updated.
        ArenaResults = loadResult.result;
    }
}
