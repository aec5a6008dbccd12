/*
 * Sends a "start_delve" request for a delve id and level, which are set beforehand through one of
 * the two setup methods. The reply is kept in Results and written into GWGameState: the active
 * delve id list, one delve progress entry keyed by its Id, and new hero data when present.
 */
using System.Collections;
using System.Collections.Generic;
using Port;

public class GWStartDelveLoader : GWParseLoader<GWStartDelveLoader.Data>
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
        public int[] ActiveDelveIdArray;
    }

    public override string FunctionName => "start_delve";

    /// <summary>
    /// Looks the loader up by type through the loader manager. The "as" cast gives null if what
    /// comes back is not this type.
    /// </summary>
    public static GWStartDelveLoader Inst => GWLoaderMgr.Inst.GetLoader(typeof(GWStartDelveLoader)) as GWStartDelveLoader;
    public Result Results { get; set; }

    private int DelveId;
    private int DelveLevel;

    /// <summary>
    /// DelveAttemptsRemaining comes from the current user data, so UserData must be loaded before
    /// this request is built.
    /// </summary>
    protected override void SetupRequestData(GenericObject pData)
    {
        pData.Set("DelveId", DelveId);
        pData.Set("DelveLevel", DelveLevel);
        pData.Set("DelveAttemptsRemaining", GWGameState.Inst.UserData.DelveAttempts);
        pData.Set("HeroData", new ParseRequestHeroData());
    }

    public void SetupDelveRequestData(int delveId, int delveLevel)
    {
        DelveId = delveId;
        DelveLevel = delveLevel;
    }

    /// <summary>
    /// Sets DelveId to 0 and stores only the level.
    /// </summary>
    public void SetupLiveEventDelveRequestData(int liveEventId, int delveLevel)
    {
        DelveId = 0;
        DelveLevel = delveLevel;
    }

    protected override IEnumerator OnLoadFinished(Data loadResult)
    {
        Results = loadResult.result;
        // Assigned without a null check, so a reply with no array sets ActiveDelveIds to null.
        GWGameState.Inst.ActiveDelveIds = loadResult.result.ActiveDelveIdArray;
        DelveDataProgress delveDataProgress = loadResult.result.DelveDataProgress;

        if(delveDataProgress != null)
        {
            // Inserts or replaces by Id, so a repeated start of the same delve overwrites its old
            // progress entry instead of throwing on a duplicate key.
            if (GWGameState.Inst.DelveDataProgressDictionary.ContainsKey(delveDataProgress.Id))
                GWGameState.Inst.DelveDataProgressDictionary[delveDataProgress.Id] = delveDataProgress;
            else
                GWGameState.Inst.DelveDataProgressDictionary.Add(delveDataProgress.Id, delveDataProgress);
        }

        // Hero data is optional in this reply and is skipped when absent.
        if (loadResult.result.NewHeroData != null)
            yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
    }

}
