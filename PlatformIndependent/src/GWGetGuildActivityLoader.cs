/*
 * Fetches the activity log of the user's guild from get_guild_activity in pages, which build up
 * AllActivityLogs. Load returns null without a request when the user has no guild, no guild data
 * is held, or the cooldown since the last fetch has not passed. A fetch without a positive predate
 * time clears the accumulated list first. Load(long) sets the predate time for one request and
 * restores the old value if the load is refused.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GWGetGuildActivityLoader : GWParseLoader<GWGetGuildActivityLoader.Data>
{
    public List<GuildActivityLogData> AllActivityLogs = new List<GuildActivityLogData>();

    public int LogCount = 100;
    public GuildActivityLogData[] GuildActivityLog;
    public long LogPredateTime = 0;
    public long GuildActivityLogTime = 0;

    public override string FunctionName
    {
        get { return "get_guild_activity"; }
    }

    protected override void SetupRequestData(Port.GenericObject pData)
    {
        pData.Set("GuildId", GWGameState.Inst.UserData.GuildId);
        if ( LogPredateTime > 0 ) pData.Set( "Predate", LogPredateTime );
        pData.Set( "LogCount", LogCount );
    }

    protected override IEnumerator OnLoadFinished(GWGetGuildActivityLoader.Data loadResult)
    {
        if (loadResult == null || loadResult.result == null)
            yield break;
        GuildActivityLog = loadResult.result.GuildActivityLog;
        AllActivityLogs.AddRange( loadResult.result.GuildActivityLog );

        GuildActivityLogTime = GWGameState.Inst.CurrentServerTime;

        // A NewLogCount above 0 replaces the page size; the default of -1 leaves it unchanged.
        if (loadResult.result.NewLogCount > 0)
            LogCount = loadResult.result.NewLogCount;

        // With -1, the next plain Load clears AllActivityLogs and sends no Predate.
        LogPredateTime = -1;
    }

    public Coroutine Load(long PredateTime)
    {
        long previousPredateTime = this.LogPredateTime;
        this.LogPredateTime = PredateTime;
        Coroutine co = Load();
        if (co == null)
            this.LogPredateTime = previousPredateTime;
        return co;
    }

    public override Coroutine Load()
    {
        // For example, with a cooldown of 60 and a last fetch at 1000, any call before server time
        // 1060 returns null.
        if ( GWGameState.Inst.UserData.GuildId == "none" || GWGameState.Inst.GuildData == null || GWGameState.Inst.CurrentServerTime < GuildActivityLogTime + GWGameState.Inst.Features.GuildActivityLogCooldownTime)
            return null;
        else 
        {
            if( LogPredateTime <= 0 )
                AllActivityLogs.Clear();

            return base.Load();
        }
    }

    public static GWGetGuildActivityLoader Inst
    {
        get { return (GWGetGuildActivityLoader)GWLoaderMgr.Inst.Loaders.Find(el => el is GWGetGuildActivityLoader); }
    }

    public new class Data
    {
        public string error;
        public Result result;
    }

    public class Result
    {
        public GuildActivityLogData[] GuildActivityLog;
        public int NewLogCount = -1;
    }

}
