/*
 * Collects gold and tribute by sending hero data. The reply's counts of gold, tribute resources
 * and honors are kept in Results for callers to read once the load ends. Results is replaced only
 * after the new hero data has been applied, and only when the reply actually carries a result.
 */
using System.Collections;
using System.Collections.Generic;

public class GWCollectGoldLoader : GWParseLoader<GWCollectGoldLoader.Data>
{
    public class Data
    {
        public Result result;
    }

    public class Result
    {
        public int GoldToCollect;
        public int HomeGoldToCollect;
        public int OtherGoldToCollect;
        public bool Tribute;
        public int TributeGemsToCollect;
        public int TributeGloryToCollect;
        public int TributeGoldToCollect;
        public int TributeKeysToCollect;
        public int[] TributeKingdoms;
        public int TributeSoulsToCollect;
        public Dictionary<int, KingdomTributeData> DetailedTributeData;
        public int HelpfulHonorCount;
        public int FunHonorCount;
        public int HighFiveHonorCount;
        public bool HonorRankUpRewarded;
        public string DishonorReason;
        public object NewHeroData;
    }

    /// <summary>
    /// Null until the first reply carrying a result; after that it holds the latest such result.
    /// </summary>
    public GWCollectGoldLoader.Result Results = null;

    public GWCollectGoldLoader() : base() { }

    public override string FunctionName { get { return "collect_gold"; } }

    protected override void SetupRequestData(Port.GenericObject pData)
    {
        pData.Set("HeroData", new ParseRequestHeroData());
    }

    protected override IEnumerator OnLoadFinished(Data loadResult)
    {
        if (loadResult.result != null)
        {
            yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
            Results = loadResult.result;
        }
    }
}
