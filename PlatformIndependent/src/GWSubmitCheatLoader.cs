/*
 * Sends "submit_cheat" requests made of a cheat name, two ints and a string. Static DoRequest
 * calls queue on the registered loader: they wait for any running load, store the values in
 * fields, then load, and SetupRequestData copies those fields into the request. On reply, a name
 * containing "createlevel99user" shuts down tasks, closes the debug menu, applies the hero data
 * and shows a restart message. Any other cheat only applies hero data when the reply carries some.
 */
using UnityEngine;
using System.Collections;
using Port;
using System;
using System.Collections.Generic;


public class GWSubmitCheatLoader : GWParseLoader<GWSubmitCheatLoader.Data>
{
    public class Data
    {
        public Result result;
    }
    public class Result
    {
        public object NewHeroData;
        public CheatData CheatData;
    }
    public class CheatData
    {
        public NewsData SelectedNews;
        public EventData SelectedEvent;

        public GWUserData TestUser;
    }
    public class NewsData
    {
        public string Title;
        public string News;
    }
    public class EventData
    {
        public GWShopData[] Rewards;
    }

    public override string FunctionName => "submit_cheat";

    public static GWSubmitCheatLoader Inst
    {
        get
        {
            return (GWSubmitCheatLoader)GWLoaderMgr.Inst.Loaders.Find(el => el is GWSubmitCheatLoader);
        }
    }

    public string CheatName;

    public int IntValue0;
    public int IntValue1;

    public string StringValue0;

    /// <summary>
    /// Turns a null string into empty before delegating, so "StringValue0" is never sent as null
    /// through this overload.
    /// </summary>
    public static Coroutine DoRequest(string cheat, string stringValue0)
    {
        if (stringValue0 == null)
        {
            stringValue0 = string.Empty;
        }
        return DoRequest(cheat, 0, 0, stringValue0);
    }

    /// <summary>
    /// Uses Inst, so a GWSubmitCheatLoader must be registered with the loader manager, otherwise
    /// loader is null here.
    /// </summary>
    public static Coroutine DoRequest(string cheat, int intValue0 = 0, int intValue1 = 0, string stringValue0 = "")
    {
        var loader = Inst;
        return loader.StartCoroutine(loader.DoRequestAsync(cheat, intValue0, intValue1, stringValue0));
    }

    private IEnumerator DoRequestAsync(string cheat, int intValue0, int intValue1, string stringValue0)
    {
        while (Loading)
        {
            yield return null;
        }

        // The fields are written only after the previous load ends, so values for a request still
        // in flight are not changed.
        CheatName = cheat;
        IntValue0 = intValue0;
        IntValue1 = intValue1;
        StringValue0 = stringValue0;

        yield return Load();
    }

    protected override void SetupRequestData(GenericObject pData)
    {
        pData.Set("Name", CheatName);
        pData.Set("IntValue0", IntValue0);
        pData.Set("IntValue1", IntValue1);
        pData.Set("StringValue0", StringValue0);
    }

    protected override IEnumerator OnLoadFinished(Data loadResult)
    {
        // Both the reply and its result are null-checked here, so an empty reply does nothing.
        if (loadResult != null && loadResult.result != null)
        {
            // This is a substring match, so any cheat name that contains this text takes this
            // branch.
            if (CheatName.Contains("createlevel99user"))
            {
                TaskManager.Inst.ForcedShutDown = true;
                GWMenuSuperSystem.Inst.DebugMenuSystem.PopActiveMenu(true);
                yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
                MessageDialog.ShowMessage("Level99 User Created.", "This user has been leveled to 99. Restart the game.", null, null, null, null, null, null);
            }
            else if (loadResult.result.NewHeroData != null)
            {
                yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
            }
        }
    }
}
