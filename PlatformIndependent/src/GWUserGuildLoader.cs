/*
 * Fetches the user's guild through the "get_user_guild" server function and stores the reply's
 * GuildData on the game state; the reply's GloryData is not used here. Load skips the request when
 * the user is not in a guild. Each request build installs CheckForUserNoLongerInGuildError as the
 * error handler. DoRequest waits for any running load before calling Load.
 */
using System.Collections;
using System.Collections.Generic;
using Port;
using UnityEngine;

public class GWUserGuildLoader : GWParseLoader<GWUserGuildLoader.Data>
{
    public class Data
    {
        public string error;
        public Result result;
    }

    public class Result
    {
        public GloryData[] GloryData;
        public GuildData GuildData;
    }

    public override string FunctionName { get { return "get_user_guild"; } }

    public override Coroutine Load()
    {
        if (!GWGameState.Inst.UserData.IsInGuild)
        {
            // Returns a null Coroutine; a caller yielding it resumes on the next frame.
            return null;
        }

        return base.Load();
    }

    protected override void SetupRequestData(GenericObject pData)
    {
        pData.Set("HeroData", new ParseRequestHeroData());

        OnError = CheckForUserNoLongerInGuildError;
    }

    protected override IEnumerator OnLoadFinished(GWUserGuildLoader.Data loadResult)
    {
        GWGameState.Inst.GuildData = loadResult.result.GuildData;
        yield break;
    }

    public static GWUserGuildLoader Inst
    {
        get { return (GWUserGuildLoader)GWLoaderMgr.Inst.Loaders.Find(el => el is GWUserGuildLoader); }
    }

    public static Coroutine DoRequest()
    {
        return GWUserGuildLoader.Inst.StartCoroutine(GWUserGuildLoader.Inst.DoRequestAsync());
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
