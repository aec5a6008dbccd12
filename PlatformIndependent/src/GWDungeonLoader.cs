/*
 * Loads dungeon state from the server function dungeon_get_info, whose request carries no fields.
 * DoRequest waits until no load is running and then calls Load. OnLoadFinished keeps the returned
 * DungeonData on the loader and in GWGameState. It then builds a DungeonDataSmall that holds the
 * battle index and the display troop of the current battle.
 */
using UnityEngine;
using System.Collections;

public class GWDungeonLoader : GWParseLoader<GWDungeonLoader.Data>
{
    public override string FunctionName
    {
        get { return "dungeon_get_info"; }
    }

    public DungeonData DungeonData { get; private set; }

    public static GWDungeonLoader Inst
    {
        get { return (GWDungeonLoader)GWLoaderMgr.Inst.Loaders.Find(el => el is GWDungeonLoader); }
    }

    protected override void SetupRequestData(Port.GenericObject pData)
    {
    }

    protected override IEnumerator OnLoadFinished(GWDungeonLoader.Data loadResult)
    {
        //skip here if the results are not defined
        if (loadResult.result == null)
        {
            yield break;
        }

        DungeonData = loadResult.result;
        //store it in game state
        GWGameState.Inst.DungeonData = loadResult.result;

        // extract the small dungeon data from the larger data and store it in game state
        int battleIndex = GWGameState.Inst.DungeonData.BattleIndex;
        DungeonBattle[] battleArray = GWGameState.Inst.DungeonData.BattleArray;
        GWGameState.Inst.DungeonDataSmall = new DungeonDataSmall();
        GWGameState.Inst.DungeonDataSmall.BattleIndex = GWGameState.Inst.DungeonData.BattleIndex;
        // Falls back to troop id 0 when there is no battle array or the index is past its end; for
        // example, index 3 with 3 battles gives 0.
        GWGameState.Inst.DungeonDataSmall.CurrentBossTroopId = (battleArray != null && battleIndex < battleArray.Length) ? battleArray[battleIndex].DisplayTroopId : 0;
    }

    public static Coroutine DoRequest(int keyType)
    {
        var inst = GWDungeonLoader.Inst;
        return inst.StartCoroutine(inst.DoRequestAsync());
    }

    IEnumerator DoRequestAsync()
    {
        while (Loading)
        {
            yield return null;
        }

        yield return Load();
    }

    private void DumpDungeonData(DungeonData result) {}
    
    public new class Data
    {
        public string error;
        public DungeonData result;
    }
}
