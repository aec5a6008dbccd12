/*
 * Creates a guild with the given name, sending the name together with hero data. The reply's guild
 * data replaces the game state's guild and the new hero data is applied. Chat is then switched to
 * join guild chat and its settings are refreshed. The static DoRequest waits for any load in
 * progress before setting GuildName and calling Load.
 */
using System.Collections;

public class GWCreateGuildLoader : GWParseLoader<GWCreateGuildLoader.Data>
{
    public class Data
    {
        public string error;
        public Result result;
    }

    public class Result
    {
        public GuildData GuildData;
        public object NewHeroData;
    }

    public string GuildName;

    public GWCreateGuildLoader() : base() { }

    public override string FunctionName { get { return "create_guild"; } }

    protected override void SetupRequestData(Port.GenericObject pData)
    {
        pData.Set("Name", GuildName);
        pData.Set("HeroData", new ParseRequestHeroData());
    }

    protected override IEnumerator OnLoadFinished(Data loadResult)
    {
        // Guild data is set before hero data is applied, and chat is updated only after both
        // steps.
        GWGameState.Inst.GuildData = loadResult.result.GuildData;
        yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);

        Chat.Inst.Set_JoinGuildChat(true);
        Chat.NewUpdateSettings(false);

    }

    public static new GWCreateGuildLoader Inst
    {
        get
        {
            return (GWCreateGuildLoader)GWLoaderMgr.Inst.Loaders.Find(
                delegate (GWLoader el)
                {
                    return el is GWCreateGuildLoader;
                });
        }
    }

    public static UnityEngine.Coroutine DoRequest(
        string guildName
        )
    {
        var loader = Inst;
        return loader.StartCoroutine(loader.DoRequestAsync(guildName));
    }

    IEnumerator DoRequestAsync(
        string guildName
        )
    {
        while (Loading) yield return null;

        GuildName = guildName;
        yield return Load();
    }
}
