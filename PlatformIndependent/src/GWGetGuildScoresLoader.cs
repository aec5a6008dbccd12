/*
 * Requests the guild score tables from get_guild_scores with an empty payload. When a reply has no
 * error, OnLoadFinished stamps the loader's LoadResult with the current server time, which records
 * when the top-guild and own-guild lists were received. DoRequest waits until no load is running
 * before it calls Load.
 */
using UnityEngine;
using System.Collections;

public class GWGetGuildScoresLoader : GWParseLoader<GWGetGuildScoresLoader.Data>
{
    public override string FunctionName
    {
        get { return "get_guild_scores"; }
    }

    public static GWGetGuildScoresLoader Inst
    {
        get { return (GWGetGuildScoresLoader)GWLoaderMgr.Inst.Loaders.Find(el => el is GWGetGuildScoresLoader); }
    }

    protected override void SetupRequestData(Port.GenericObject pData)
    {
    }

    protected override IEnumerator OnLoadFinished(GWGetGuildScoresLoader.Data loadResult)
    {
        if ( loadResult != null)
        {
            if ( string.IsNullOrEmpty( loadResult.error ) == false)
            {

            }
            else
            {
                LoadResult.timeStamp = GWGameState.Inst.CurrentServerTime;
            }
        }
        yield break;
    }
    
    public static Coroutine DoRequest()
    {
        var inst = GWGetGuildScoresLoader.Inst;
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

    public new class Data
    {
        public string error;
        public Result result;
        /// <summary>
        /// OnLoadFinished sets this to the server time of a load that returned no error.
        /// </summary>
        public long timeStamp;
    }

    public class Result
    {
        public GuildData[] TopGuildData;
        public GuildData[] YourGuildData;
    }
}
