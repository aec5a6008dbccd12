using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Id classifiers, team overrides and the troop and hero names that battle analytics record.
/// </summary>
public static partial class HelperFunctions
{
  #region Id classifiers

  public static bool IsWeaponId( int id )
  {
    return id >= GWDataConstants.Weapon_ID_Min && id < GWDataConstants.Weapon_ID_Max;
  }

  public static bool IsPetId( int id )
  {
    return id >= PetData.START_PET_ID_INDEX && id < RoomData.START_ROOM_ID_INDEX;
  }

  /// <summary>
  /// The treasure gnomes: the gnome troop range and the gnomes the economy spawns.
  /// </summary>
  public static bool IsTreasureGnomeId( int id )
  {
    if ( id >= (int)GWDataConstants.TroopData.TREASURE_GNOME_COMMON && id <= (int)GWDataConstants.TroopData.TREASURE_GNOME_LEGENDARY )
      return true;
    GWEconomyModel economy = GWGameState.Inst != null ? GWGameState.Inst.EconomyModel : null;
    return economy != null && economy.TreasureGnomeSpawnIds != null && System.Array.IndexOf( economy.TreasureGnomeSpawnIds, id ) >= 0;
  }

  /// <summary>
  /// The troop of the running hijack event.
  /// </summary>
  public static bool IsHijackTroopId( int id )
  {
    LiveEventsData hijackEvent = GWGameState.Inst != null ? GWGameState.Inst.GetLiveEventData( LiveEventsData.EventType.Hijack ) : null;
    return hijackEvent != null && hijackEvent.GachaTroop > 0 && hijackEvent.GachaTroop == id;
  }

  #endregion

  #region Teams

  /// <summary>
  /// A copy of the team with the override troops put into random slots, one slot each. In PvP only
  /// slots that hold a troop are replaced, so the hero and empty slots stay; otherwise any slot
  /// not yet overridden can be filled. Overrides beyond the free slots are dropped.
  /// </summary>
  public static Team OverrideRandomTroopsInTeam( Team team, int[] troopIdOverrides, bool isPvP )
  {
    Team overridden = new Team( team );
    if ( troopIdOverrides == null || overridden.Troops == null )
      return overridden;

    List<int> freeSlots = new List<int>();
    for ( int i = 0; i < overridden.Troops.Length; i++ )
    {
      if ( overridden.TroopIndiciesOverriden != null && i < overridden.TroopIndiciesOverriden.Length && overridden.TroopIndiciesOverriden[i] )
        continue;
      if ( isPvP && overridden.Troops[i].GetValueOrDefault( 0 ) < GWTroopData.BASE_TROOP_ID )
        continue;
      freeSlots.Add( i );
    }

    for ( int i = 0; i < troopIdOverrides.Length && freeSlots.Count > 0; i++ )
    {
      if ( troopIdOverrides[i] <= 0 )
        continue;
      int pick = UnityEngine.Random.Range( 0, freeSlots.Count );
      overridden.OverrideTroopId( freeSlots[pick], troopIdOverrides[i] );
      freeSlots.RemoveAt( pick );
    }
    return overridden;
  }

  /// <summary>
  /// Empties the slots that use more copies of a troop than the player owns, keeping the first
  /// ones. The team is replaced by an edited copy; true when anything changed.
  /// </summary>
  public static bool CheckTeamTroopAmounts( GWUserData userData, ref Team team )
  {
    if ( userData == null || userData.Troops == null || team == null || team.Troops == null )
      return false;

    Dictionary<int, int> used = new Dictionary<int, int>();
    Team checkedTeam = null;
    for ( int i = 0; i < team.Troops.Length; i++ )
    {
      int troopId = team.Troops[i].GetValueOrDefault( 0 );
      if ( troopId < GWTroopData.BASE_TROOP_ID )
        continue;

      int count;
      used.TryGetValue( troopId, out count );
      count++;
      used[troopId] = count;

      GWTroopDataProgress progress;
      int owned = userData.Troops.TryGetValue( troopId.ToString(), out progress ) && progress != null ? progress.Amount : 0;
      if ( count > owned )
      {
        if ( checkedTeam == null )
          checkedTeam = new Team( team );
        checkedTeam.Troops[i] = null;
      }
    }

    if ( checkedTeam == null )
      return false;
    team = checkedTeam;
    return true;
  }

  #endregion

  #region Analytics names

  private const string NO_NAME = "none";
  private const int ANALYTICS_TEAM_SIZE = 4;

  /// <summary>
  /// The troops' names (at least four, "none" for missing ones) and their health, as a fraction,
  /// keyed by troop id.
  /// </summary>
  public static StringFloatKvpList RecordTroopNames( PuzzleTroop[] troops, out string[] troopNames )
  {
    StringFloatKvpList health = new StringFloatKvpList();
    List<string> names = new List<string>();
    if ( troops != null )
    {
      for ( int i = 0; i < troops.Length; i++ )
      {
        PuzzleTroop troop = troops[i];
        if ( troop == null )
        {
          names.Add( NO_NAME );
          continue;
        }
        names.Add( GetAnalyticsName( troop.TroopData ) );
        health.Add( troop.Id.ToString(), troop.GetHealthPercentage() );
      }
    }
    troopNames = PadNames( names );
    return health;
  }

  public static void RecordTroopNames( int?[] troopIds, out string[] troopNames )
  {
    string weaponName;
    List<string> fileBases = null;
    RecordTroopNames( troopIds, out troopNames, out weaponName, ref fileBases );
  }

  public static void RecordTroopNames( int[] troopIds, out string[] troopNames )
  {
    RecordTroopNames( ToNullable( troopIds ), out troopNames );
  }

  public static void RecordTroopNames( int[] troopIds, out string[] troopNames, out string weaponName, ref List<string> troopFileBases )
  {
    RecordTroopNames( ToNullable( troopIds ), out troopNames, out weaponName, ref troopFileBases );
  }

  /// <summary>
  /// Names from team ids: troops by their reference names, the hero's weapon as "Hero" (its name
  /// goes to weaponName, "none" without one). The troops' file bases are added to troopFileBases
  /// when a list is given.
  /// </summary>
  public static void RecordTroopNames( int?[] troopIds, out string[] troopNames, out string weaponName, ref List<string> troopFileBases )
  {
    weaponName = NO_NAME;
    List<string> names = new List<string>();
    if ( troopIds != null )
    {
      for ( int i = 0; i < troopIds.Length; i++ )
      {
        int id = troopIds[i].GetValueOrDefault( 0 );
        if ( id <= 0 )
        {
          names.Add( NO_NAME );
        }
        else if ( IsWeaponId( id ) || id == GWDataConstants.Troop_Hero_ID )
        {
          names.Add( "Hero" );
          Weapon weapon = IsWeaponId( id ) ? GWGameState.Inst.WorldData.GetWeapon( id ) : null;
          if ( weapon != null )
            weaponName = string.IsNullOrEmpty( weapon.ReferenceName ) ? weapon.Name : weapon.ReferenceName;
        }
        else
        {
          GWTroopData troopData = GWTroopDataMgr.Inst.GetTroopData( id );
          names.Add( GetAnalyticsName( troopData ) );
          if ( troopData != null && troopFileBases != null && !troopFileBases.Contains( troopData.FileBase ) )
            troopFileBases.Add( troopData.FileBase );
        }
      }
    }
    troopNames = PadNames( names );
  }

  /// <summary>
  /// The class of the player's team ("none" without one) and the reference name of the weapon in
  /// the team ("none" without one).
  /// </summary>
  public static void RecordHeroData( PuzzlePlayer player, out string className, out string weaponName )
  {
    className = NO_NAME;
    weaponName = NO_NAME;
    if ( player == null || player.Team == null )
      return;
    if ( !string.IsNullOrEmpty( player.Team.Class ) )
      className = player.Team.Class;

    string[] ignoredNames;
    List<string> fileBases = null;
    RecordTroopNames( player.Team.Troops, out ignoredNames, out weaponName, ref fileBases );
  }

  private static string GetAnalyticsName( GWTroopData troopData )
  {
    if ( troopData == null )
      return NO_NAME;
    return string.IsNullOrEmpty( troopData.ReferenceName ) ? troopData.Name : troopData.ReferenceName;
  }

  private static string[] PadNames( List<string> names )
  {
    while ( names.Count < ANALYTICS_TEAM_SIZE )
      names.Add( NO_NAME );
    return names.ToArray();
  }

  private static int?[] ToNullable( int[] ids )
  {
    if ( ids == null )
      return null;
    int?[] result = new int?[ids.Length];
    for ( int i = 0; i < ids.Length; i++ )
      result[i] = ids[i];
    return result;
  }

  /// <summary>
  /// On Xbox One, reports how many different troops the player now owns, for the platform's troop
  /// collection stat. Other platforms have no such stat.
  /// </summary>
  public static void SendXboxTroopGainedEvents()
  {
    if ( GoWApplication.PLATFORM != GoWApplication.Platforms.XboxOne || GWGameState.Inst == null || GWGameState.Inst.UserData == null )
      return;
    Port.GoWUtilities.SendEvent( "troopsGained",
      new Port.GenericObject( "uniqueTroopsOwned", GWGameState.Inst.UserData.GetNumberOfOwnedTroops( true ) ) );
  }

  #endregion
}
