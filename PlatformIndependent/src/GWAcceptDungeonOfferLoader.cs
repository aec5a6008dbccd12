/*
 * Sends the dungeon_accept_offer server function with no extra request fields and applies its
 * reply. The parsed result is kept in Results, and its DungeonData replaces the dungeon data on
 * GWGameState. The coroutine then waits until the returned hero data has been applied through
 * SetUserData.
 */
using System.Collections;

public class GWAcceptDungeonOfferLoader : GWParseLoader<GWAcceptDungeonOfferLoader.Data>
{
    public class Data
    {
        public string error;
        public Result result;
    }

    public class Result
    {
        public DungeonData   DungeonData;
        public UnlockData[]  UnlockData;        //this is not used

        // Rewards
        public SimpleReward[] SimpleRewardArray;

        public object NewHeroData;
    }
	
	public override string FunctionName { get { return "dungeon_accept_offer"; } }

    public Result Results { get; set; }

    public static GWAcceptDungeonOfferLoader Inst
    {
        // List.Find returns null when no loader of this type is registered in GWLoaderMgr, so Inst
        // can be null.
        get { return (GWAcceptDungeonOfferLoader)GWLoaderMgr.Inst.Loaders.Find(el => el is GWAcceptDungeonOfferLoader); }
    }

    protected override void SetupRequestData(Port.GenericObject pData)
    {
    }

    protected override IEnumerator OnLoadFinished(Data loadResult)
    {
        Results = loadResult.result;

        GWGameState.Inst.DungeonData = loadResult.result.DungeonData;
        
        yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
    }
}
