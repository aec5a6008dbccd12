/*
 * Fetches the gem cost of renaming, and whether it is free, from the "user_rename_get_info" server
 * function, sending no parameters. Each request first resets GemCost to -1, Free to false and the
 * static RequiresRefresh to true. Only a reply with a result fills the two values and clears
 * RequiresRefresh. After a failed request, the flag therefore stays set and -1 marks the cost as
 * unknown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GWUserRenameGetInfoLoader : GWParseLoader<GWUserRenameGetInfoLoader.Data>
{
    /// <summary>
    /// Static, so it is shared by all instances and is true before any request.
    /// </summary>
    public static bool RequiresRefresh = true;

    public class Data
    {
        public string error;
        public Result result;
    }

    public class Result
    {
        public int GemCost;
        public bool Free;
    }

    public override string FunctionName
    {
        get { return "user_rename_get_info"; }
    }

    public int GemCost;
    public bool Free;

    protected override void SetupRequestData(Port.GenericObject pData)
    {
        RequiresRefresh = true;
        GemCost = -1;
        Free = false;
    }

    protected override IEnumerator OnLoadFinished(GWUserRenameGetInfoLoader.Data loadResult)
    {
        if (loadResult != null && loadResult.result != null)
        {
            Free = loadResult.result.Free;
            GemCost = loadResult.result.GemCost;
            RequiresRefresh = false;
        }

        yield break;
    }

    public static GWUserRenameGetInfoLoader Inst
    {
        get { return (GWUserRenameGetInfoLoader)GWLoaderMgr.Inst.Loaders.Find(el => el is GWUserRenameGetInfoLoader); }
    }

    public Coroutine DoRequest()
    {
        return StartCoroutine(DoRequestAsync());
    }

    private IEnumerator DoRequestAsync()
    {
        while (Loading)
        {
            yield return null;
        }

        yield return Load();
    }
}
