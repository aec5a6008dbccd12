/*
 * Sends "submit_delve" for the delve id set through SetupDelveRequestData, along with the
 * remaining attempts and hero data. The reply is kept in Results. Chest rewards are pushed as
 * unlock data, the active delve ids and that delve's progress are written to GWGameState, and hero
 * data is applied last when present.
 */
using System.Collections;
using System.Collections.Generic;
using Port;

public class GWSubmitDelveLoader : GWParseLoader<GWSubmitDelveLoader.Data>
{
    public class Data
    {
        public string error;
        public Result result;
    }

    public class Result
    {
        public object NewHeroData;
        public DelveDataProgress DelveDataProgress;
        public UnlockData[] ChestRewards;
        public SimpleReward[] ChestSimpleRewards;
        public int[] ActiveDelveIdArray;
    }

    public override string FunctionName => "submit_delve";

    /// <summary>
    /// Null when the manager returns nothing of this type.
    /// </summary>
    public static GWSubmitDelveLoader Inst => GWLoaderMgr.Inst.GetLoader(typeof(GWSubmitDelveLoader)) as GWSubmitDelveLoader;
    public Result Results { get; set; }

    private int DelveId;

    protected override void SetupRequestData(GenericObject pData)
    {
        pData.Set("DelveId", DelveId);
        // Read from current user data when the request is built, so UserData must already be
        // loaded.
        pData.Set("DelveAttemptsRemaining", GWGameState.Inst.UserData.DelveAttempts);
        pData.Set("HeroData", new ParseRequestHeroData());
    }

    public void SetupDelveRequestData(int delveId)
    {
        DelveId = delveId;
    }

    protected override IEnumerator OnLoadFinished(Data loadResult)
    {
        Results = loadResult.result;
        // Only ChestRewards are pushed. ChestSimpleRewards stays available through Results for
        // callers.
        GWGameState.Inst.PushUnlockData(loadResult.result.ChestRewards);
        // Assigned unconditionally; a reply with no array leaves ActiveDelveIds null.
        GWGameState.Inst.ActiveDelveIds = loadResult.result.ActiveDelveIdArray;

        DelveDataProgress delveDataProgress = loadResult.result.DelveDataProgress;

        if(delveDataProgress != null)
            GWGameState.Inst.SetDelveData(delveDataProgress.Id, delveDataProgress);

        if (loadResult.result.NewHeroData != null)
            yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
    }
}
