/*
 * Disbands the player's guild and reports the outcome in Results. The request copies each public
 * field of a fresh ParseRequestHeroData as its own top-level entry, rather than nesting them under
 * a single HeroData key. On a reply with a result, the guild is cleared, hero data is applied and
 * chat settings are refreshed. Otherwise, the raw response text is checked for the members error.
 */
using System.Collections;
using System.Reflection;

public class GWDisbandGuildLoader : GWParseLoader<GWDisbandGuildLoader.Data>
{
    public class Data
    {
        public GWDisbandGuildLoader.Result result;
        public string error;
    }

    public class Result
    {
        public object NewHeroData;
    }

    public enum DisbandResults : int
    {
        Unknown = 0,
        GuildDisbanded,
        GuildHasMembers,
    }

    /// <summary>
    /// Reset to Unknown for every request, and stays Unknown after a failure whose text does not
    /// contain the members error.
    /// </summary>
    public GWDisbandGuildLoader.DisbandResults Results = DisbandResults.Unknown;

    public GWDisbandGuildLoader() : base() { }

    public override string FunctionName { get { return "disband_guild"; } }

    protected override void SetupRequestData(Port.GenericObject pData)
    {
        ParseRequestHeroData heroData = new ParseRequestHeroData();
        // GetFields with no arguments returns only public fields, so private fields of
        // ParseRequestHeroData are not sent.
        foreach (FieldInfo field in heroData.GetType().GetFields())
        {
            pData.Set(field.Name, field.GetValue(heroData));
        }
        Results = DisbandResults.Unknown;
    }

    protected override IEnumerator OnLoadFinished(Data loadResult)
    {
        // If we successfully disbanded the guild,
        //  null the GuildData and update HeroData.
        if (loadResult.result != null)
        {
            GWGameState.Inst.GuildData = null;
            yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
            Results = DisbandResults.GuildDisbanded;
            Chat.NewUpdateSettings(false);
        }
        // Otherwise, see if the reason we failed was because there are still members present
        else
        {
            // The check is a substring match, so any response text containing this error key
            // counts as the guild still having members.
            if (LastResultWWWText.Contains("ERROR_GUILD_DISBAND_MEMBERS"))
            {
                Results = DisbandResults.GuildHasMembers;
            }
        }
    }

    public static new GWDisbandGuildLoader Inst
    {
        get
        {
            return (GWDisbandGuildLoader)GWLoaderMgr.Inst.Loaders.Find(
                delegate (GWLoader el)
                {
                    return el is GWDisbandGuildLoader;
                });
        }
    }

    public static UnityEngine.Coroutine DoRequest()
    {
        var loader = Inst;
        return loader.StartCoroutine(loader.DoRequestAsync());
    }

    IEnumerator DoRequestAsync()
    {
        while (Loading) yield return null;
        yield return Load();
    }
}
