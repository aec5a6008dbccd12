/*
 * Sends a level-up to the "train_troop_v2" server function, either for a troop or for a hero
 * class. The static DoRequest runs DoRequestAsync on the registered instance. That coroutine waits
 * for any running load, then picks the troop branch when the id is at or above
 * GWTroopData.BASE_TROOP_ID and the class branch otherwise. It records the current level as
 * PreviousLevel and calls Load. OnLoadFinished applies the new hero data. For troops only, it then
 * raises a troopTrained event and refreshes achievements and trophies.
 */
using System.Collections;
using System.Collections.Generic;
using Dalnorex.Utility;
using Port;
using UnityEngine;

public class GWTrainTroopLoader : GWParseLoader<GWTrainTroopLoader.Data>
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
    public override string FunctionName { get { return "train_troop_v2"; } }

    public int TroopId;
    public int Souls;
    public int TargetLevel;
    public int PreviousLevel;
    public string ClassCode;
    public OrbType OrbUsed;

    protected override void SetupRequestData(GenericObject pData)
    {
        pData.Set("HeroData", new ParseRequestHeroData());
        pData.Set("TroopId", TroopId);
        pData.Set("Souls", Souls);
        pData.Set("TargetLevel", TargetLevel);
        pData.Set("ClassCode", ClassCode);

        pData.Set("OrbUsed", (int)OrbUsed);
        // The count comes from the user data as it stands when the request is built, before the
        // server's reply updates it.
        pData.Set("OrbUsedCount", GWGameState.Inst.UserData.GetNumOrbs(OrbUsed));
    }

    protected override IEnumerator OnLoadFinished(GWTrainTroopLoader.Data loadResult)
    {
        yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);

        // Same test as the troop branch in DoRequestAsync; class requests set ClassCode, so they
        // skip the event, achievements and trophies.
        if (TroopId >= GWTroopData.BASE_TROOP_ID && string.IsNullOrEmpty(ClassCode))
        {
            // Looked up after SetUserData, so Level here is the new level, while PreviousLevel
            // still holds the level from before the request.
            GWTroopDataProgress troopProgress = GWGameState.Inst.UserData.GetTroopProgress(TroopId);
            if (troopProgress != null && troopProgress.TroopData != null)
            {
                GWTroopData troopData = troopProgress.TroopData;
                // May be null; the event then reports "none" as the kingdom name and passes null
                // to GetKingdomPower.
                KingdomData kingdomData = troopData.GetKrystaraKingdom();
                Port.GoWUtilities.SendEvent(
                    "troopTrained",
                    new GenericObject(
                        "troopName", troopData.ReferenceName,
                        "troopRarity", troopData.TroopRarity,
                        "troopLevel", troopProgress.Level,
                        "troopPreviousLevel", PreviousLevel,
                        "soulCost", Souls,
                        "totalKingdomPower", GWGameState.Inst.UserData.TotalKingdomPower,
                        "kingdomName", kingdomData != null ? kingdomData.ReferenceName : "none",
                        "kingdomPower", GWGameState.Inst.UserData.GetKingdomPower(kingdomData)
                    ),
                    false
                );
            }

            // Read once, and the same maximum is reported to both achievements.
            int maximumTroopLevel = GWGameState.Inst.UserData.GetMaximumTroopLevel();
            PlatformIndependent.AchievementManager.UpdateAchievementStatic(17, maximumTroopLevel);
            PlatformIndependent.AchievementManager.UpdateAchievementStatic(28, maximumTroopLevel);

            GWTrophyMgr.Inst.AwardTroopLevelAward("Mentor", 10);
            GWTrophyMgr.Inst.AwardTroopLevelAward("Counselor", 20);
        }
    }

    public static GWTrainTroopLoader Inst
    {
        get { return (GWTrainTroopLoader)GWLoaderMgr.Inst.Loaders.Find(el => el is GWTrainTroopLoader); }
    }

    public static Coroutine DoRequest(int troopId, int targetLevel, int souls, OrbType orbUsed, string classCode = null)
    {
        return GWTrainTroopLoader.Inst.StartCoroutine(GWTrainTroopLoader.Inst.DoRequestAsync(troopId, targetLevel, souls, orbUsed, classCode));
    }

    private IEnumerator DoRequestAsync(int troopId, int targetLevel, int souls, OrbType orbUsed, string classCode)
    {
        while (Loading)
            yield return null;

        // Ids at or above BASE_TROOP_ID are troops; a lower id needs a class code, and with an
        // empty code neither branch runs and nothing is sent.
        if (troopId >= GWTroopData.BASE_TROOP_ID)
        {
            GWTroopDataProgress troopData = GWGameState.Inst.UserData.GetTroopProgress(troopId, false);
            if (troopData != null)
            {
                TroopId = troopId;
                Souls = souls;
                TargetLevel = targetLevel;
                PreviousLevel = troopData.Level;
                OrbUsed = orbUsed;
                // Cleared so a code left from an earlier class request cannot make this troop
                // request look like class training in SetupRequestData or OnLoadFinished.
                ClassCode = null;
                yield return Load();
            }
            else
            {
                // No request is made here; the coroutine ends after logging.
                Debug.LogError("GWTrainTroopLoader: No troop " + troopId + " found.");
            }
        }
        else if (!string.IsNullOrEmpty(classCode))
        {
            HeroClassProgress classProgress = GWGameState.Inst.UserData.GetClassProgress(classCode);
            if (classProgress != null)
            {
                TroopId = troopId;
                Souls = souls;
                TargetLevel = targetLevel;
                PreviousLevel = classProgress.Level;
                OrbUsed = orbUsed;
                ClassCode = classCode;
                yield return Load();
            }
            else
            {
                Debug.LogError("GWTrainTroopLoader: No class " + classCode + " found.");
            }
        }
    }
}
