/*
 * Asks the server function download_guild_names for guild names that match a search text.
 * DoRequest starts a coroutine on the registered instance that waits until no load is in progress,
 * stores the text and runs Load. SetupRequestData sends only that text, and OnLoadFinished does
 * nothing with the result.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GuildName
{
    public string Name;
}

public class GWDownloadGuildNamesLoader : GWParseLoader<GWDownloadGuildNamesLoader.Data>
{
    public override string FunctionName
    {
        get { return "download_guild_names"; }
    }

    public string SearchText = string.Empty;
    
    protected override void SetupRequestData(Port.GenericObject pData)
    {
        pData.Set("SearchText", SearchText);
    }

    protected override IEnumerator OnLoadFinished(GWDownloadGuildNamesLoader.Data loadResult)
    {
        yield break;
    }

    public static GWDownloadGuildNamesLoader Inst
    {
        get { return (GWDownloadGuildNamesLoader)GWLoaderMgr.Inst.Loaders.Find(el => el is GWDownloadGuildNamesLoader); }
    }

    public static Coroutine DoRequest(string searchText)
    {
        var inst = GWDownloadGuildNamesLoader.Inst;
        return inst.StartCoroutine(inst.DoRequestAsync(searchText));
    }

    IEnumerator DoRequestAsync(string searchText)
    {
        // Waiting first keeps SearchText from changing while an earlier request is still loading.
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
        public GuildName[] GuildNames;
    }
}
