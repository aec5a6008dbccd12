/*
 * Reports a retreat to the "submit_retreat" server function and applies the hero data it returns.
 * Callers fill the public fields before loading, and SetupRequestData copies each one into the
 * request under a key of the same name. When the reply arrives, OnLoadFinished records the current
 * glory, replaces the user data, then writes that earlier value back as OldGlory.
 */
using System.Collections;
using System.Collections.Generic;
using Dalnorex.Utility;
using Port;
using UnityEngine;

public class GWSubmitRetreatLoader : GWParseLoader<GWSubmitRetreatLoader.Data>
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

    public override string FunctionName
    {
        get { return "submit_retreat"; }
    }

    public StringFloatKvpList TroopHealth;
    public int BattleIndex;
    public int KingdomId;
    public int DelveId;
    public bool IsArena;
    public bool IsLoot;
    public string OpponentName;
    public string BattleToken;

    protected override void SetupRequestData(GenericObject pData)
    {
        pData.Set("TroopHealth", TroopHealth);
        pData.Set("BattleIndex", BattleIndex);
        pData.Set("KingdomId", KingdomId);
        pData.Set("IsArena", IsArena);
        pData.Set("OpponentName", OpponentName);
        pData.Set("IsLoot", IsLoot);
        pData.Set("BattleToken", BattleToken);
        pData.Set("DelveId", DelveId);
    }

    protected override IEnumerator OnLoadFinished(GWSubmitRetreatLoader.Data loadResult)
    {
        // Read before SetUserData so that the value reflects the state before the update.
        int oldGlory = GWGameState.Inst.Glory;

        yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);

        GWGameState.Inst.UserData.OldGlory = oldGlory;
    }
}
