/*
 * Requests progress for the delve in DelveId from delve_get_info and sends hero data along with
 * it. OnLoadFinished keeps the raw result in Results, stores any returned delve progress in game
 * state under its own Id, and then applies new hero data when it is present.
 */
using System.Collections;

public class GWGetDelveDataProgressLoader : GWParseLoader<GWGetDelveDataProgressLoader.Data>
{
    public int DelveId;

    public override string FunctionName
    {
        get { return "delve_get_info"; }
    }

    public static GWGetDelveDataProgressLoader Inst
    {
        get { return GWLoaderMgr.Inst.GetLoader( typeof(GWGetDelveDataProgressLoader) ) as GWGetDelveDataProgressLoader; }
    }

    public Result Results { get; set; }

    protected override void SetupRequestData(Port.GenericObject pData)
    {
        pData.Set("HeroData", new ParseRequestHeroData());
        pData.Set("DelveId", DelveId);
    }

    protected override IEnumerator OnLoadFinished(GWGetDelveDataProgressLoader.Data loadResult)
    {
        Results = loadResult.result;

        DelveDataProgress delveProgress = loadResult.result.DelveDataProgress;

        // Progress is keyed by the Id in the reply, not by the DelveId that was requested.
        if ( delveProgress != null )
        {
            // Organize data of newly loaded delve progress
            GWGameState.Inst.SetDelveData( delveProgress.Id, delveProgress );
        }
        if ( loadResult.result.NewHeroData != null )
        {
            yield return GWGameState.Inst.SetUserData( loadResult.result.NewHeroData );
        }
    }

    public new class Data
    {
        public string error;
        public Result result;
    }

    public class Result
    {
        public object NewHeroData;
        public DelveDataProgress DelveDataProgress;
    }
}
