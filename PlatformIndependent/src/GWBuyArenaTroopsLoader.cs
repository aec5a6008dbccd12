/*
 * Calls buy_arena_troops with a fresh ParseRequestHeroData under the HeroData key and turns the
 * reply into public state for callers. OnLoadFinished first waits for the returned hero data to be
 * applied to GWGameState. It then rebuilds UnlockData from the reply's troop ids and sets
 * SimpleRewards.
 */
using System.Collections;
using System.Collections.Generic;

public class GWBuyArenaTroopsLoader : GWParseLoader<GWBuyArenaTroopsLoader.Data>
{
    public class Data
    {
        public string error;
        public Result result;
    }

    public class ArenaTroop
    {
        public int TroopId;
    }

    public class Result
    {
        public object       NewHeroData;
        public ArenaTroop[] UnlockData;
        public SimpleReward[] SimpleRewardArray;
    }
        
    public List<UnlockData> UnlockData;
    public SimpleReward[]  SimpleRewards;
    
    public override string FunctionName { get { return "buy_arena_troops"; } }

    protected override void SetupRequestData(Port.GenericObject pData)
    {
        pData.Set("HeroData", new ParseRequestHeroData());
    }

    protected override IEnumerator OnLoadFinished(Data loadResult)
    {
        yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);

        UnlockData = new List<UnlockData>();

        foreach (var arenaTroop in loadResult.result.UnlockData)
        {
            // Ids below GWTroopData.BASE_TROOP_ID are dropped. Each kept id becomes an UnlockData
            // entry with an empty Description, in reply order.
            if (arenaTroop.TroopId >= GWTroopData.BASE_TROOP_ID)
            {
                UnlockData.Add(new UnlockData { TroopId = arenaTroop.TroopId, Description = string.Empty });
            }
        }
        // SimpleRewards is null when the response has no rewards.
        SimpleRewards = null;
        // An empty array is treated the same as a missing one, so callers only need a null check.
        if (loadResult.result.SimpleRewardArray != null && loadResult.result.SimpleRewardArray.Length > 0)
        {
            SimpleRewards = loadResult.result.SimpleRewardArray;
        }
    }
}
