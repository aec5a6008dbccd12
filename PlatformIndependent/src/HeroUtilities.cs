using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the enemy side of the battles that are not a kingdom's own battles (explore, dungeon,
/// live events, vault, the SaltyBet exhibition and delve rooms): the KingdomBattle that names the
/// troops and the kingdom, and the TeamOverride that sets their level and rarity. Also picks the
/// troop to suggest for a team.
/// </summary>
public static class HeroUtilities
{
    private const int TEAM_SIZE = 4;

    #region Explore

    /// <summary>
    /// The explore battle the server set for the kingdom, or, when there is none yet, four random
    /// released troops of that kingdom. It is stored on the user either way, so leaving and coming
    /// back shows the same enemies until the battle is fought.
    /// </summary>
    public static KingdomBattle GetExploreData(int kingdomId)
    {
        GWUserData userData = GWGameState.Inst.UserData;
        KingdomBattle battle = userData.GetExploreKingdomBattle(kingdomId);
        if (battle == null || battle.TroopIds == null || battle.TroopIds.Length == 0)
        {
            KingdomData kingdom = GWGameState.Inst.KingdomDataMgr.GetKingdomData(kingdomId);
            battle = new KingdomBattle
            {
                Name = "[EXPLORE]",
                TroopIds = PickRandomTroops(kingdom != null ? kingdom.ReleasedTroopIds : null, TEAM_SIZE),
                ManaColors = kingdom != null ? new ManaColors(kingdom.ManaColors) : new ManaColors(),
                Type = "Explore"
            };
        }
        battle.KingdomId = kingdomId;
        userData.SetExploreKingdomBattle(battle, kingdomId);
        return battle;
    }

    /// <summary>
    /// Explore enemies are at the hero's level, within what troops can reach.
    /// </summary>
    public static TeamOverride GetExploreTeam(ref KingdomBattle kingdomBattle, int level)
    {
        int troopLevel = Mathf.Clamp(level, 1, MaxTroopLevel());
        return MakeTeam(kingdomBattle.TroopIds, troopLevel, -1, 0);
    }

    #endregion

    #region Dungeon

    /// <summary>
    /// The dungeon battle at battleIndex, fought in the current kingdom. Battles 0 and 1 are the
    /// mini battles and later ones the mega battle. The battle's Id is its index.
    /// </summary>
    public static KingdomBattle GetDungeonAsKingdomBattle(int battleIndex)
    {
        DungeonBattle dungeonBattle = GWGameState.Inst.DungeonData.BattleArray[battleIndex];
        int kingdomId = GWGameState.Inst.UserData.CurrentKingdomId;
        KingdomData kingdom = GWGameState.Inst.KingdomDataMgr.GetKingdomData(kingdomId);
        return new KingdomBattle
        {
            Id = battleIndex,
            KingdomId = kingdomId,
            Name = battleIndex < 2 ? "[DUNGEON_MINI]" : "[DUNGEON_MEGA]",
            TroopIds = (int[])dungeonBattle.TroopIdArray.Clone(),
            ManaColors = kingdom != null ? new ManaColors(kingdom.ManaColors) : new ManaColors(),
            Type = "Dungeon"
        };
    }

    /// <summary>
    /// Level and rarity come from the economy's tables for the battle's index.
    /// </summary>
    public static TeamOverride GetDungeonTeam(ref KingdomBattle kingdomBattle)
    {
        GWEconomyModel economy = GWGameState.Inst.EconomyModel;
        int index = kingdomBattle.Id;
        int level = ValueAt(economy.Dungeon_TroopLevels, index, 1);
        int rarity = ValueAt(economy.Dungeon_RarityOverride, index, -1);
        return MakeTeam(kingdomBattle.TroopIds, level, rarity, 0);
    }

    #endregion

    #region Live events

    /// <summary>
    /// The team the player fights the event with: the event's own team when the server sent one,
    /// otherwise the team the player last used.
    /// </summary>
    public static Team GetLiveEventsHeroTeam(int eventId)
    {
        LiveEventsData eventData = GWGameState.Inst.GetLiveEventDataFromId(eventId);
        Team source = eventData != null ? eventData.EventTeam : null;
        if (source == null || source.Troops == null)
        {
            GWUserData userData = GWGameState.Inst.UserData;
            Team[] teams = userData.Teams;
            int selected = userData.LastSelectedTeam;
            source = (teams != null && selected >= 0 && selected < teams.Length) ? teams[selected] : null;
        }
        if (source == null || source.Troops == null)
        {
            return new Team();
        }

        // The copy needs the override flags the copy constructor reads.
        source.FixupData();
        return new Team(source);
    }

    /// <summary>
    /// The event battle at battleIndex, or the event's next battle when the index is out of range.
    /// It is fought in the event's kingdom (the current kingdom when the event has none), and its
    /// Id is the battle's index.
    /// </summary>
    public static KingdomBattle GetLiveEventsAsKingdomBattle(int eventId, int battleIndex)
    {
        LiveEventsData eventData = GWGameState.Inst.GetLiveEventDataFromId(eventId);
        int index;
        LiveEventsBattle eventBattle = GetEventBattle(eventData, battleIndex, out index);

        int kingdomId = (eventData != null && eventData.Kingdom > 0) ? eventData.Kingdom : GWGameState.Inst.UserData.CurrentKingdomId;
        KingdomData kingdom = GWGameState.Inst.KingdomDataMgr.GetKingdomData(kingdomId);
        return new KingdomBattle
        {
            Id = index,
            KingdomId = kingdomId,
            Name = eventData != null ? eventData.Type.ToString() : string.Empty,
            TroopIds = eventBattle != null && eventBattle.Troops != null ? (int[])eventBattle.Troops.Clone() : new int[0],
            ManaColors = kingdom != null ? new ManaColors(kingdom.ManaColors) : new ManaColors(),
            Type = eventData != null && !string.IsNullOrEmpty(eventData.BattleType) ? eventData.BattleType : "LiveEvent"
        };
    }

    /// <summary>
    /// Level, rarity and traits of the event battle's enemies.
    /// </summary>
    public static TeamOverride GetLiveEventsEnemyTeam(int eventId, int battleIndex, ref KingdomBattle kingdomBattle)
    {
        LiveEventsData eventData = GWGameState.Inst.GetLiveEventDataFromId(eventId);
        int index;
        LiveEventsBattle eventBattle = GetEventBattle(eventData, battleIndex, out index);
        if (eventBattle == null)
        {
            return MakeTeam(kingdomBattle.TroopIds, 1, -1, 0);
        }
        return MakeTeam(kingdomBattle.TroopIds, Mathf.Max(1, eventBattle.Level), eventBattle.GetRarity(), eventBattle.GetTrait());
    }

    private static LiveEventsBattle GetEventBattle(LiveEventsData eventData, int battleIndex, out int index)
    {
        index = battleIndex;
        if (eventData == null || eventData.BattleArray == null || eventData.BattleArray.Length == 0)
        {
            return null;
        }
        if (battleIndex < 0 || battleIndex >= eventData.BattleArray.Length)
        {
            index = Mathf.Clamp(eventData.CurrentBattleIndex, 0, eventData.BattleArray.Length - 1);
        }
        return eventData.BattleArray[index];
    }

    #endregion

    #region Vault

    /// <summary>
    /// One of the vault battles the features list, chosen at random, fought in the vault kingdom.
    /// Its Id is the battle's index, which is sent back with the result.
    /// </summary>
    public static KingdomBattle GetVaultAsKingdomBattle()
    {
        Features features = GWGameState.Inst.Features;
        int[][] battles = features.VaultBattleTroops;
        int index = (battles != null && battles.Length > 0) ? Random.Range(0, battles.Length) : 0;
        int[] troops = (battles != null && index < battles.Length && battles[index] != null) ? (int[])battles[index].Clone() : new int[0];

        KingdomData kingdom = GWGameState.Inst.KingdomDataMgr.GetKingdomData(features.VaultKingdomId);
        return new KingdomBattle
        {
            Id = index,
            KingdomId = features.VaultKingdomId,
            Name = kingdom != null ? kingdom.Name : "[VAULT]",
            TroopIds = troops,
            ManaColors = kingdom != null ? new ManaColors(kingdom.ManaColors) : new ManaColors(),
            Type = "Vault"
        };
    }

    /// <summary>
    /// Vault troops are at the hero's level, and the treasure gnomes among them are marked as such.
    /// </summary>
    public static TeamOverride GetVaultTeam(ref KingdomBattle kingdomBattle)
    {
        int level = Mathf.Clamp(GWGameState.Inst.UserData.Level, 1, MaxTroopLevel());
        TeamOverride team = MakeTeam(kingdomBattle.TroopIds, level, -1, 0);
        for (int i = 0; i < TEAM_SIZE; i++)
        {
            team.Troops[i].IsTreasureGnome = team.Troops[i].Id > 0 && HelperFunctions.IsTreasureGnomeId(team.Troops[i].Id);
        }
        return team;
    }

    #endregion

    #region SaltyBet

    /// <summary>
    /// One side of a SaltyBet match: its troops, fought under its banner.
    /// </summary>
    public static KingdomBattle GetSaltyBetAsKingdomBattle(SaltyBetMgr.SaltyBetData data)
    {
        KingdomData kingdom = GWGameState.Inst.KingdomDataMgr.GetKingdomData(data.BannerId);
        return new KingdomBattle
        {
            Id = 0,
            KingdomId = data.BannerId,
            Name = data.Name,
            TroopIds = data.TroopIds != null ? (int[])data.TroopIds.Clone() : new int[0],
            ManaColors = kingdom != null ? new ManaColors(kingdom.ManaColors) : new ManaColors(),
            Type = "SaltyBet"
        };
    }

    /// <summary>
    /// SaltyBet troops are all at full strength: top level with ascension, top rarity, all
    /// traits (as troops summoned during a SaltyBet match are).
    /// </summary>
    public static TeamOverride GetSaltyBetTeam(ref KingdomBattle kingdomBattle)
    {
        return MakeTeam(kingdomBattle.TroopIds, MaxTroopLevel(), (int)TroopRarity.Mythic, 3);
    }

    #endregion

    #region Delve rooms

    /// <summary>
    /// A delve room's battle in the given kingdom. Its Id is the room's index in the delve, which
    /// is how the battle finds its room again.
    /// </summary>
    public static KingdomBattle GetRoomAsKingdomBattle(RoomData room, int kingdomId, int roomIndex)
    {
        KingdomData kingdom = GWGameState.Inst.KingdomDataMgr.GetKingdomData(kingdomId);
        return new KingdomBattle
        {
            Id = roomIndex,
            KingdomId = kingdomId,
            Name = room.Name,
            TroopIds = room.TroopIds != null ? (int[])room.TroopIds.Clone() : new int[0],
            ManaColors = kingdom != null ? new ManaColors(kingdom.ManaColors) : new ManaColors(),
            Type = "Delve"
        };
    }

    /// <summary>
    /// Room enemies are at the room's level, which can go past the normal troop levels.
    /// </summary>
    public static TeamOverride GetRoomTeam(RoomData room, int level)
    {
        return MakeTeam(room.TroopIds, Mathf.Max(1, level), -1, 0);
    }

    #endregion

    #region Suggested troop

    /// <summary>
    /// The highest-rarity troop among the ids (ties are broken at random), skipping weapons and,
    /// when excludeTeamTroops is set, the troops already on the team. -1 when there is none.
    /// </summary>
    public static int GetSuggestedTroop(GWUserData userData, int?[] troopsOnTeam, int?[] possibleTroops, bool excludeTeamTroops)
    {
        if (possibleTroops == null)
        {
            return -1;
        }

        int bestId = -1;
        int bestRarity = int.MinValue;
        foreach (int? possible in possibleTroops)
        {
            int troopId = possible.GetValueOrDefault();
            // Ids below 6000 are weapons (the hero), not troops.
            if (troopId < GWTroopData.BASE_TROOP_ID)
            {
                continue;
            }
            if (excludeTeamTroops && troopsOnTeam != null && System.Array.IndexOf(troopsOnTeam, possible) >= 0)
            {
                continue;
            }

            GWTroopDataProgress progress = userData != null ? userData.GetTroopProgress(troopId) : null;
            GWTroopData troopData = GWTroopDataMgr.Inst.GetTroopData(troopId);
            if (troopData == null)
            {
                continue;
            }
            int rarity = progress != null ? progress.CurrentRarity : troopData.GetRarityIndex();
            if (rarity > bestRarity || (rarity == bestRarity && Random.value > 0.5f))
            {
                bestRarity = rarity;
                bestId = troopId;
            }
        }
        return bestId;
    }

    /// <summary>
    /// The troop that would best join the team: strength counts as in the team score (level, traits
    /// and rarity), and newColorWeight times 100 is added for each mana colour the troop uses that
    /// no troop on the team uses yet, with the hero class's bonus colour counting double. Ties are
    /// broken at random. -1 when there is none.
    /// </summary>
    public static int GetSuggestedTroop(GWUserData userData, List<GWTroopDataProgress> troopsOnTeam, List<GWTroopDataProgress> possibleTroops, bool excludeTeamTroops, float newColorWeight, string classCode)
    {
        if (possibleTroops == null || possibleTroops.Count == 0)
        {
            return -1;
        }

        List<int> teamIds = new List<int>();
        List<GemColor> teamColors = new List<GemColor>();
        if (troopsOnTeam != null)
        {
            foreach (GWTroopDataProgress member in troopsOnTeam)
            {
                if (member == null)
                {
                    continue;
                }
                teamIds.Add(member.GetTroopId());
                foreach (GemColor color in member.GetManaColors().GetGemColorList())
                {
                    if (!teamColors.Contains(color))
                    {
                        teamColors.Add(color);
                    }
                }
            }
        }

        GemColor classColor = GemColor.None;
        if (!string.IsNullOrEmpty(classCode) && GWGameState.Inst.WorldData != null)
        {
            HeroClassData heroClass = GWGameState.Inst.WorldData.GetHeroClass(classCode);
            if (heroClass != null)
            {
                classColor = heroClass.BonusGemColor;
            }
        }

        int bestId = -1;
        float bestScore = float.MinValue;
        foreach (GWTroopDataProgress troop in possibleTroops)
        {
            if (troop == null)
            {
                continue;
            }
            int troopId = troop.GetTroopId();
            if (excludeTeamTroops && teamIds.Contains(troopId))
            {
                continue;
            }

            int traits = troop.TraitsOwned;
            float score = troop.Level * 35 + traits * traits * 50 + troop.CurrentRarity * 25;
            foreach (GemColor color in troop.GetManaColors().GetGemColorList())
            {
                if (!teamColors.Contains(color))
                {
                    score += newColorWeight * 100f * (color == classColor ? 2f : 1f);
                }
            }

            if (score > bestScore || (score == bestScore && Random.value > 0.5f))
            {
                bestScore = score;
                bestId = troopId;
            }
        }
        return bestId;
    }

    #endregion

    #region Helpers

    private static TeamOverride MakeTeam(int[] troopIds, int level, int rarity, int traits)
    {
        TeamOverride team = new TeamOverride();
        for (int i = 0; i < TEAM_SIZE; i++)
        {
            TeamOverride.Data data = team.Troops[i];
            data.Id = (troopIds != null && i < troopIds.Length) ? troopIds[i] : 0;
            data.Level = level;
            data.RarityOverride = rarity;
            data.Traits = traits;
        }
        return team;
    }

    private static int MaxTroopLevel()
    {
        return Mathf.Max(1, GWGameState.Inst.EconomyModel.TroopMaxLevel_WithAscension);
    }

    private static int ValueAt(int[] values, int index, int fallback)
    {
        return (values != null && index >= 0 && index < values.Length) ? values[index] : fallback;
    }

    /// <summary>
    /// count distinct ids picked at random (fewer when there are fewer).
    /// </summary>
    private static int[] PickRandomTroops(int[] troopIds, int count)
    {
        List<int> pool = troopIds != null ? new List<int>(troopIds) : new List<int>();
        List<int> picked = new List<int>();
        while (picked.Count < count && pool.Count > 0)
        {
            int index = Random.Range(0, pool.Count);
            picked.Add(pool[index]);
            pool.RemoveAt(index);
        }
        return picked.ToArray();
    }

    #endregion
}
