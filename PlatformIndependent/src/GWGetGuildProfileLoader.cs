/*
 * Fetches a guild's profile by guildID from get_guild_profile, so guildID must be set before
 * DoRequest is called. SetupRequestData clears ProfileData and sends the id. OnLoadFinished copies
 * the returned guild and guild wars data into public fields. DoRequest waits until no load is
 * running before it calls Load.
 */
using UnityEngine;
using System.Collections;

public class GWGetGuildProfileLoader : GWParseLoader<GWGetGuildProfileLoader.Data>
{
    public override string FunctionName
    {
        get { return "get_guild_profile"; }
    }

    public object ProfileData { get; private set; }

    public string guildID;

    public GuildData GuildProfileData;
    public GuildWarsDataClass GuildWarsProfileData;

    public static GWGetGuildProfileLoader Inst
    {
        get { return (GWGetGuildProfileLoader)GWLoaderMgr.Inst.Loaders.Find(el => el is GWGetGuildProfileLoader); }
    }

    protected override void SetupRequestData(Port.GenericObject pData)
    {
        ProfileData = null;
        pData.Set("Id", guildID);
    }

    protected override IEnumerator OnLoadFinished(GWGetGuildProfileLoader.Data loadResult)
    {
        // With no result, both fields still hold the data of the previously loaded guild.
        if( loadResult.result != null )
        {
            GuildProfileData = loadResult.result.guildData;
            GuildWarsProfileData = loadResult.result.guildWarsData;
        }

        yield break;
    }

    public static Coroutine DoRequest(int keyType)
    {
        var inst = GWGetGuildProfileLoader.Inst;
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
    }

    public class Result
    {
        public GuildData guildData;
        public GuildWarsDataClass guildWarsData;
    }
}
