/*
 * Loads the user's guild data from get_guild_data and spreads the reply over game state.
 * SetupRequestData sends the GetUnlockData flag and installs an error handler. OnLoadFinished
 * clears the flag so that it applies to one request only, then stores guild wars data, new hero
 * data, guild data and chest info when each is present. Storing guild wars data also recounts the
 * user's guild wars battles for an achievement and a trophy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GWGetGuildDataLoader : GWParseLoader<GWGetGuildDataLoader.Data>
{
    public override string FunctionName
    {
        get { return "get_guild_data"; }
    }

    public bool GetUnlockData;

    public static GWGetGuildDataLoader Inst
    {
        get { return (GWGetGuildDataLoader)GWLoaderMgr.Inst.Loaders.Find(el => el is GWGetGuildDataLoader); }
    }
    
    protected override void SetupRequestData(Port.GenericObject pData)
    {
        pData.Set("GetUnlockData", GetUnlockData);
        // The handler is assigned again each time this loader builds a request.
        OnError = CheckForUserNoLongerInGuildError;
    }

    protected override IEnumerator OnLoadFinished(GWGetGuildDataLoader.Data loadResult)
    {
        GetUnlockData = false;

        if( loadResult.result.GuildWarsData != null)
        {
            GWGameState.Inst.GuildWarsData = loadResult.result.GuildWarsData;
            CheckGuildWarsBattlesFoughtAchievement();
        }

        if (loadResult.result.NewHeroData != null)
        {
            yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
        }

        if (loadResult.result.GuildData != null)
        {
            GWGameState.Inst.GuildData = loadResult.result.GuildData;
        }

        if( loadResult.result.ChestInfo != null )
        {
            GWGameState.Inst.Chests = loadResult.result.ChestInfo;
        }
    }

    protected void CheckGuildWarsBattlesFoughtAchievement()
    {
        GuildWarsDataClass guildWarsData = GWGameState.Inst.GuildWarsData;

        if( guildWarsData.GuildWarsSchedule != null && guildWarsData.GuildWarsUserResults != null )
        {
            int battles = 0;

            GuildWarsUserResultData userResults = guildWarsData.GetUserGuildWarsBattleResults( GWGameState.Inst.UserData.NameCode );

            // Wins and Losses may differ in length, so the loop runs to the longer one and adds
            // only the entries that exist; for example, Losses {1,2} and Wins {3} give 6.
            int maxLength =  userResults == null ? 0 : Mathf.Max( userResults.Losses.Length, userResults.Wins.Length );

            for(int i = 0; i < maxLength; i++)
            {
                if( i < userResults.Losses.Length )
                    battles += userResults.Losses[i];

                if( i < userResults.Wins.Length )
                    battles += userResults.Wins[i];
            }

            PlatformIndependent.AchievementManager.UpdateAchievementStatic(34, battles);

            int battlesPerWar = GWGameState.Inst.Features.DailyGuildWarsBattles;
            // The trophy is awarded when the battle count reaches the daily battle count times the
            // number of schedule entries; for example, 6 per day with 5 entries needs 30.
            if( battles >= ( battlesPerWar * guildWarsData.GuildWarsSchedule.Length ) )
            {
                GWTrophyMgr.Inst.AwardTrophyChecked( "The Other Side of Dawn", true );
            }
        }
    }

    public static Coroutine DoRequest(int keyType)
    {
        var inst = GWGetGuildDataLoader.Inst;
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
        public object NewHeroData;
        public GuildData GuildData;
        public GuildWarsDataClass GuildWarsData;
        public Dictionary<int, ChestData> ChestInfo;
    }
}
