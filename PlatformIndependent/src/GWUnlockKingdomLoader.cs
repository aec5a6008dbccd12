/*
 * Asks the "unlock_kingdom" server function to unlock a kingdom with a given loot table, then
 * applies the returned hero data. When the reply carries an error, that error is logged and the
 * user data is left unchanged.
 */
using System.Collections;
using System.Collections.Generic;
using Dalnorex.Utility;
using UnityEngine;

public class GWUnlockKingdomLoader : GWParseLoader<GWUnlockKingdomLoader.Data>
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

    public override string FunctionName { get { return "unlock_kingdom"; } }

    /// <summary>
    /// These initial ids are sent unless a caller assigns others before loading.
    /// </summary>
    public int KingdomId = 3001;
    public int LootTableId = 4019;

    protected override void SetupRequestData(Port.GenericObject pData)
    {

        pData.Set("KingdomId", KingdomId);
        pData.Set("LootTableId", LootTableId);
    }

    protected override IEnumerator OnLoadFinished(GWUnlockKingdomLoader.Data loadResult)
    {
        if (!string.IsNullOrEmpty(loadResult.error)) {
            Debug.LogError(loadResult.error);
        }
        else {
            yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
        }
    }

}
