/*
 * Asks the server function download_user_names for user names and ids that match a search text.
 * DoRequest waits on the registered instance until no load is running, sets SearchText and calls
 * Load. The payload also carries Limit and StartAt, which default to 500 and 0 and are not changed
 * here. OnLoadFinished does nothing with the result.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Username
{
    public string Name;
    public string Id;
}

public class GWDownloadUserNamesLoader : GWParseLoader<GWDownloadUserNamesLoader.Data>
{
    public override string FunctionName
    {
        get { return "download_user_names"; }
    }

    public int Limit = 500;
    public int StartAt = 0;
    public string SearchText = string.Empty;
    
    protected override void SetupRequestData(Port.GenericObject pData)
    {
        pData.Set("Limit", Limit);
        pData.Set("StartAt", StartAt);
        pData.Set("SearchText", SearchText);
    }

    protected override IEnumerator OnLoadFinished(GWDownloadUserNamesLoader.Data loadResult)
    {
        yield break;
    }

    public static GWDownloadUserNamesLoader Inst
    {
        get { return (GWDownloadUserNamesLoader)GWLoaderMgr.Inst.Loaders.Find(el => el is GWDownloadUserNamesLoader); }
    }

    public static Coroutine DoRequest(string searchText)
    {
        var inst = GWDownloadUserNamesLoader.Inst;
        return inst.StartCoroutine(inst.DoRequestAsync(searchText));
    }

    IEnumerator DoRequestAsync(string searchText)
    {
        // Polls once per frame until the previous load finishes, so SearchText is not overwritten
        // mid-request.
        while (Loading)
        {
            yield return null;
        }

        SearchText = searchText;

        yield return Load();
    }

    public new class Data
    {
        public Result result;
    }
    
    public class Result
    {
        public Username[] Usernames;
    }
}
