/*
 * Sends a "start_battle" request and applies the reply to the shared GWGameState. The caller sets
 * the public fields describing the battle, such as mode flags, opponent, kingdom, live event and
 * delve ids. SetupRequestData then copies them into the request, together with hero data and the
 * bonus traits, affixes and skills currently held in game state. OnLoadFinished first applies the
 * returned hero data, then the guild data, then any troop id overrides to the defending team.
 */
using System.Collections;
using Port;
using UnityEngine;

public class GWStartBattleLoader : GWParseLoader<GWStartBattleLoader.Data>
{
    public class Data
    {
        public string error;
        public Result result;
    }

    public class Result
    {
        public object NewHeroData;
        public GuildData GuildData;
        public int[] TroopIdOverrides;
        public string BattleToken;
        public GemWeightDataSet GemWeightings;
    }

    public override string FunctionName => "start_battle";

    /// <summary>
    /// Request inputs: each is sent under a matching key, so set them before loading. A field left
    /// unset goes out with its default, for example false or 0.
    /// </summary>
    public bool IsPvP;
    public BattleData BattleData;
    public bool IsQuest;
    public int[] ArenaTroops;
    public string OpponentName;
    public string OpponentId;
    public bool IsArena = false;
    public CollectionData[] CollectionData;
    public bool IsConquest;
    public bool Defending;
    public bool IsCasual;
    public int KingdomId;
    public int Tutorial;
    public bool GuildWar = false;
    public uint DungeonBattleId;
    public bool Training;
    public int VaultBattleIndex;
    public int LiveEventId;
    public int LiveEventProgress;
    public int LiveEventBattleIndex;
    public int CurrentBattleId;
    public int DelveId;
    public int BannerId;
    public string Class;
    public bool IsExplore = false;

    /// <summary>
    /// StartTime is copied from the "clientCallTime" entry already in pData, so that entry has to
    /// be set before this method runs, or StartTime is sent with whatever Get returns for a missing
    /// key.
    /// </summary>
    protected override void SetupRequestData(GenericObject pData)
    {
        pData.Set("HeroData", new ParseRequestHeroData());
        pData.Set("IsPvP", IsPvP);
        pData.Set("StartTime", pData.Get("clientCallTime"));
        pData.Set("BattleData", BattleData);
        pData.Set("IsQuest", IsQuest);
        pData.Set("ArenaTroops", ArenaTroops);
        pData.Set("OpponentName", OpponentName);
        pData.Set("OpponentId", OpponentId);
        pData.Set("IsArena", IsArena);
        pData.Set("CollectionData", CollectionData);
        pData.Set("IsConquest", IsConquest);
        pData.Set("Defending", Defending);
        // The key names differ from the field names in some places: IsCasual goes out as "Casual",
        // IsExplore as "Explore" and Class as "ClassCode".
        pData.Set("Casual", IsCasual);
        pData.Set("KingdomId", KingdomId);
        pData.Set("Tutorial", Tutorial);
        pData.Set("GuildWar", GuildWar);
        pData.Set("DungeonBattleId", DungeonBattleId);
        pData.Set("Training", Training);
        pData.Set("VaultBattleIndex", VaultBattleIndex);
        pData.Set("LiveEventId", LiveEventId);
        pData.Set("LiveEventProgress", LiveEventProgress);
        pData.Set("LiveEventBattleIndex", LiveEventBattleIndex);
        pData.Set("CurrentBattleId", CurrentBattleId);
        pData.Set("DelveId", DelveId);
        pData.Set("BannerId", BannerId);
        pData.Set("Explore", IsExplore);
        pData.Set("ClassCode", Class);
        // The chk vector is split into two separate numeric keys.
        pData.Set("chkx", chk.x);
        pData.Set("chky", chk.y);
        // These bonuses are read from game state when the request is built, not stored on the
        // loader, so they reflect the state at send time.
        pData.Set("BonusTraits", GWGameState.Inst.GetCurrentGlobalTraits(0, true));
        pData.Set("BonusAffix", GWGameState.Inst.GetCurrentAffixes(0));
        pData.Set("BonusSkills", GWGameState.Inst.GetCurrentSkillBonuses(0));
    }

    public Vector2 chk;

    protected override IEnumerator OnLoadFinished(Data loadResult)
    {
        // Hero data is applied before anything else and awaited, so the later steps see the
        // updated user data.
        yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
        // A null GuildData leaves the guild data already in game state in place.
        if (loadResult.result.GuildData != null)
        {
            GWGameState.Inst.GuildData = loadResult.result.GuildData;
        }
        // Overrides are applied only when the reply has them and a defending team already exists,
        // because the helper rewrites that team's random troops.
        if (loadResult.result.TroopIdOverrides != null && GWGameState.Inst.DefendingTeam != null)
        {
            // Fill out defensive team
            var overrideTeam = HelperFunctions.OverrideRandomTroopsInTeam(GWGameState.Inst.DefendingTeam, loadResult.result.TroopIdOverrides, IsPvP);
            GWGameState.Inst.SetDefendingTeam(overrideTeam);
            // If there is a team override, fill that out too
            if (GWGameState.Inst.DefenseTeamOverride.IsActive)
            {
                // The loop runs over the active override's length and indexes overrideTeam.Troops
                // with the same i, so the defending team must have at least that many slots. A
                // null troop id becomes 0.
                for (int i = 0; i < GWGameState.Inst.DefenseTeamOverride.Troops.Length; i += 1)
                {
                    GWGameState.Inst.DefenseTeamOverride.Troops[i].Id = overrideTeam.Troops[i] ?? 0;
                }
            }
        }
    }
}
