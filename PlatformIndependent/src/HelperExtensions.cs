/*
 * Static extension helpers used across the game: wrapping enumerators in SafeCoroutine<T>,
 * shuffling lists, parsing reward names into enums, building localized orb names, merging and
 * ordering reward lists, summing int arrays and appending analytics currency objects to a list.
 * Most methods stand alone. Overloads forward to one another, and GetLocalizedName builds its keys
 * through ToStringIndex. Every reward-list helper copies its input into a new list before
 * removing, replacing or sorting, so the caller's list keeps its length and order. The only shared
 * state is the static random generator that Shuffle draws from.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class HelperExtensions
{
  /// <summary>
  /// Wraps the enumerator in a SafeCoroutine&lt;T&gt; owned by this behaviour, with no completion
  /// callback and 0f as the last constructor argument; CoroutineManager.StartNew builds one the
  /// same way.
  /// </summary>
  public static ValvaLor.SafeCoroutine<T> StartCoroutine<T>( this MonoBehaviour _this, IEnumerator coroutine )
  {
    return new ValvaLor.SafeCoroutine<T>( _this, coroutine, null, 0f );
  }

  /// <summary>
  /// Same as the overload above but also passes completionCallback, which is typed to receive the
  /// SafeCoroutine&lt;T&gt; itself.
  /// </summary>
  public static ValvaLor.SafeCoroutine<T> StartCoroutine<T>( this MonoBehaviour _this, IEnumerator coroutine, Action<ValvaLor.SafeCoroutine<T>> completionCallback )
  {
    return new ValvaLor.SafeCoroutine<T>( _this, coroutine, completionCallback, 0f );
  }

  /// <summary>
  /// One generator is shared by every Shuffle call, so repeated shuffles continue a single random
  /// sequence instead of reseeding each time.
  /// </summary>
  private static System.Random rng = new System.Random();

  // http://stackoverflow.com/questions/273313/randomize-a-listt
  public static void Shuffle<T>( this IList<T> list )
  {
    // Fisher–Yates in place: n walks down from Count-1 to 1, and each slot n is swapped with a
    // random slot in 0..n, itself included. For three items, slot 2 swaps with one of 0..2, then
    // slot 1 with 0 or 1. Lists of zero or one item are left untouched.
    int n = list.Count;
    while ( n > 1 )
    {
      n--;
      int k = rng.Next( n + 1 );
      T value = list[k];
      list[k] = list[n];
      list[n] = value;
    }
  }

  public static bool ContainsCaseInsenitive( this string text, string value, StringComparison stringComparison = StringComparison.CurrentCultureIgnoreCase )
  {
    // True when value occurs anywhere in text under the given comparison, which defaults to
    // case-insensitive current culture; an empty value gives true because IndexOf returns 0 for
    // it.
    return text.IndexOf( value, stringComparison ) >= 0;
  }

  public static PuzzleUI.MatchData FindMatch( this List<PuzzleUI.MatchData> matchList, GemColor desiredMatchColor, int minGemCount = 3 )
  {
    // Returns the first entry in list order whose colour equals desiredMatchColor (any colour when
    // GemColor.None is passed) and whose Size is at least minGemCount; Find returns the type's
    // default when nothing qualifies.
    return matchList.Find( delegate( PuzzleUI.MatchData el )
    {
      return ( el.MatchColor == desiredMatchColor || desiredMatchColor == GemColor.None ) && ( el.Size >= minGemCount );
    } );
  }

  public static RewardType ToRewardType( this string rewardTypeString )
  {
    // Matching is done on lowercased text, so "GOLD" and "gold" both reach RewardType.Gold.
    string lowerRewardTypeString = rewardTypeString.ToLowerInvariant();

    // Special cases, where if they got past this point meant that they're not in the RewardType
    if ( lowerRewardTypeString == "seals" ) return RewardType.GuildSeals;

    if ( lowerRewardTypeString == "petfood" ) return RewardType.PetFood;

    // Tries each integer from the lower to the upper bound of the Enum.GetValues array, casts it
    // to RewardType and compares its lowercased name with the input; the first equal name wins.
    for ( int enumIndex = Enum.GetValues( typeof( RewardType ) ).GetLowerBound( 0 ); enumIndex <= Enum.GetValues( typeof( RewardType ) ).GetUpperBound( 0 ); enumIndex++ )
    {
      if ( lowerRewardTypeString == ( (RewardType)enumIndex ).ToString().ToLowerInvariant() )
      {
        return (RewardType)enumIndex;
      }
    }

    // Unrecognized strings are logged and fall back to Gold, so callers always get a RewardType
    // back.
    Debug.LogWarning( "Failed to find Reward Type for string: " + rewardTypeString );

    return RewardType.Gold;
  }

  public static UnlocksListEntry.ListTypes ToUnlocksListType( this string rewardTypeString )
  {
    // Same lowercasing and special cases as ToRewardType, but mapped onto
    // UnlocksListEntry.ListTypes.
    string lowerRewardTypeString = rewardTypeString.ToLowerInvariant();

    // Special cases, where if they got past this point meant that they're not in the RewardType
    if ( lowerRewardTypeString == "seals" )
      return UnlocksListEntry.ListTypes.GuildSeals;

    if ( lowerRewardTypeString == "petfood" )
      return UnlocksListEntry.ListTypes.PetFood;

    for ( int enumIndex = Enum.GetValues( typeof( UnlocksListEntry.ListTypes ) ).GetLowerBound( 0 ); enumIndex <= Enum.GetValues( typeof( UnlocksListEntry.ListTypes ) ).GetUpperBound( 0 ); enumIndex++ )
    {
      // Contains makes this a substring match: the first enum name in index order that appears
      // anywhere in the input wins. An input holding two names therefore resolves to the
      // lower-indexed one.
      if ( lowerRewardTypeString.Contains( ( (UnlocksListEntry.ListTypes)enumIndex ).ToString().ToLowerInvariant() ) )
      {
        return (UnlocksListEntry.ListTypes)enumIndex;
      }
    }
    Debug.LogWarning( "Failed to find Reward Type for string: " + rewardTypeString );

    // Unmatched input is logged and yields ListTypes.ERROR instead of a real category.
    return UnlocksListEntry.ListTypes.ERROR;
  }

  public static string ToStringIndex( this OrbType orbType, string format = "00" )
  {
    // Formats the orb's integer value with the given format; with "00" a value of 7 becomes "07",
    // while 12 and 123 keep all their digits.
    return ( (int)orbType ).ToString( format );
  }

  public static string GetLocalizedName( this OrbType orbType, bool isPlural = false, bool showAmount = false, int amount = 0 )
  {
    // When showAmount is set, isPlural is ignored. An amount above 1 selects the "_NAMES_N" key
    // and passes amount to LocalizationMgr.GetText; otherwise the singular key is used without an
    // amount, so 0, 1 and negatives all read as singular. Example: orb value 3 with amount 5 looks
    // up "[ORB_03_NAMES_N]" with 5.
    if ( showAmount )
    {
      if ( amount > 1 ) return LocalizationMgr.GetText( string.Format( "[ORB_{0}_NAMES_N]", orbType.ToStringIndex( "00" ) ), amount );
      else return LocalizationMgr.GetText( string.Format( "[ORB_{0}_NAME]", orbType.ToStringIndex( "00" ) ) );
    }
    // Without showAmount, isPlural alone picks between the singular and plural keys.
    string format = "[ORB_{0}_NAME]";
    if ( isPlural ) format = "[ORB_{0}_NAMES]";
    return LocalizationMgr.GetText( string.Format( format, orbType.ToStringIndex( "00" ) ) );
  }

  public static List<UnlockData> ConsolidateChaosOrbs( this UnlockData[] otherUnlockData )
  {
    // Null input gives null, not an empty list; otherwise the array is copied into a list and the
    // list overload does the merging.
    if ( otherUnlockData == null ) return null;
    List<UnlockData> newUnlockData = new List<UnlockData>();
    newUnlockData.AddRange( otherUnlockData );

    return newUnlockData.ConsolidateChaosOrbs();
  }

  public static List<UnlockData> ConsolidateChaosOrbs( this List<UnlockData> otherUnlockData )
  {
    // Merges every Chaos entry into one and every ChaosMajor entry into one. The list is new, but
    // UnlockData is a reference type, so the surviving entry is the same object the caller passed
    // in and the added OrbAmount shows there too.
    List<UnlockData> newUnlockData = new List<UnlockData>();
    newUnlockData.AddRange( otherUnlockData );
    UnlockData normalPile = null;
    UnlockData majorPile = null;

    // Walking from the end lets RemoveAt drop merged entries without shifting any index still to
    // be visited, and the kept entry is the last of its kind. Example: [Chaos 2, Gold, Chaos 3]
    // becomes [Gold, Chaos 5].
    for ( int i = newUnlockData.Count - 1; i >= 0; i-- )
    {
      if ( newUnlockData[i].OrbId == (int)OrbType.Chaos )
      {
        if ( normalPile != null )
        {
          normalPile.OrbAmount += newUnlockData[i].OrbAmount;
          newUnlockData.RemoveAt( i );
        }
        else
        {
          normalPile = newUnlockData[i];
        }
      }
      else if ( newUnlockData[i].OrbId == (int)OrbType.ChaosMajor )
      {
        if ( majorPile != null )
        {
          majorPile.OrbAmount += newUnlockData[i].OrbAmount;
          newUnlockData.RemoveAt( i );
        }
        else
        {
          majorPile = newUnlockData[i];
        }
      }
    }
    return newUnlockData;
  }

  public static List<SimpleReward> ConsolidateChaosOrbs( this SimpleReward[] otherSimpleRewardData )
  {
    // Null input gives null; otherwise the copy is handed to the list overload.
    if ( otherSimpleRewardData == null )
      return null;
    List<SimpleReward> newSimpleRewardData = new List<SimpleReward>();
    newSimpleRewardData.AddRange( otherSimpleRewardData );
    return ConsolidateChaosOrbs( newSimpleRewardData );
  }

  public static List<SimpleReward> ConsolidateChaosOrbs( this List<SimpleReward> otherRewards )
  {
    // Same backward merge as the UnlockData version, keyed on the Type strings "chaosOrb" and
    // "chaosOrbMajor".
    List<SimpleReward> newSimpleRewardData = new List<SimpleReward>();
    newSimpleRewardData.AddRange( otherRewards );
    SimpleReward normalPile = null;
    SimpleReward majorPile = null;

    for ( int i = newSimpleRewardData.Count - 1; i >= 0; i-- )
    {
      SimpleReward reward = newSimpleRewardData[i];
      // Only entries sharing the TreasureTroopId of the first pile found (the last such entry in
      // the list) join it. Entries of the same type with another id stay separate and never start
      // a second pile.
      if ( reward.Type == "chaosOrb" && ( normalPile == null || reward.TreasureTroopId == normalPile.TreasureTroopId ) )
      {
        if ( normalPile != null )
        {
          normalPile.Amount += reward.Amount;
          newSimpleRewardData.RemoveAt( i );
        }
        else
        {
          // The kept slot is replaced with a new SimpleReward built from the entry, and later
          // amounts are added to that new object rather than to the entry taken from the input.
          normalPile = new SimpleReward( reward );
          newSimpleRewardData[i] = normalPile;
        }
      }
      else if ( reward.Type == "chaosOrbMajor" && ( majorPile == null || reward.TreasureTroopId == majorPile.TreasureTroopId ) )
      {
        if ( majorPile != null )
        {
          majorPile.Amount += reward.Amount;
          newSimpleRewardData.RemoveAt( i );
        }
        else
        {
          majorPile = new SimpleReward( reward );
          newSimpleRewardData[i] = majorPile;
        }
      }
    }

    return newSimpleRewardData;
  }

  /// <summary>
  /// Sorts the rewards by rarity (primarily) then alphabetically (secondarily)
  /// Note: might lose info if input rewards are just copies of other data
  /// </summary>
  /// <returns>The by rarity.</returns>
  /// <param name="otherRewards">Other rewards.</param>
  public static List<SimpleReward> SortByRarity( this List<SimpleReward> otherRewards )
  {
    List<SimpleReward> newRewards = new List<SimpleReward>();
    newRewards.AddRange( otherRewards );
    // Entries flagged New come first because the bool comparison is negated. Next come higher
    // GetRarity values, then localized names in ascending order, each name built from the reward's
    // type, Id and Amount. Sorting happens on a new list, so the caller's order is left as is.
    newRewards.Sort( delegate( SimpleReward a, SimpleReward b )
    {
      int ret = a.New.CompareTo( b.New );
      if ( ret != 0 )
        return -ret;
      ret = a.GetRarity().CompareTo( b.GetRarity() );
      if ( ret != 0 )
        return -ret;
      return a.AsRewardTypeContainer.RewardType.GetNameLocalized( a.AsRewardTypeContainer.Id, a.Amount ).CompareTo( b.AsRewardTypeContainer.RewardType.GetNameLocalized( b.AsRewardTypeContainer.Id, b.Amount ) );
    } );
    return newRewards;
  }

  public static List<SimpleReward> CollapseSimpleRewards( this SimpleReward[] otherSimpleRewardData, HashSet<RewardType> fullCategoriesToCollapse = null )
  {
    if ( otherSimpleRewardData == null )
      return null;
    List<SimpleReward> newSimpleRewardData = new List<SimpleReward>();
    newSimpleRewardData.AddRange( otherSimpleRewardData );

    // TreasureTroopId values of 6000 and above are never merged, either as the outer or the inner
    // entry, and they keep their place.
    const int GEMTIMED_MIN_ID = 6000;

    // Each entry i absorbs every later entry j with the same Type and either the same Data or,
    // when the outer entry's RewardType is in fullCategoriesToCollapse, any Data.
    for ( int i = 0; i < newSimpleRewardData.Count; i++ )
    {
      SimpleReward outerReward = newSimpleRewardData[i];
      if ( outerReward.TreasureTroopId >= GEMTIMED_MIN_ID )
        continue;
      for ( int j = i + 1; j < newSimpleRewardData.Count; j++ )
      {
        SimpleReward innerReward = newSimpleRewardData[j];
        if ( innerReward.TreasureTroopId >= GEMTIMED_MIN_ID )
          continue;
        bool collapseEntireCategory = fullCategoriesToCollapse != null && fullCategoriesToCollapse.Contains( outerReward.AsRewardTypeContainer.RewardType );
        if ( innerReward.Type == outerReward.Type && ( collapseEntireCategory || innerReward.Data == outerReward.Data ) )
        {
          int newAmount = 0;
          // championLevelUp keeps the larger Amount instead of summing: 3 and 5 give 5, where
          // other types would give 8.
          if ( outerReward.Type == "championLevelUp" )
            newAmount = Math.Max( innerReward.Amount, outerReward.Amount );
          else
            newAmount = outerReward.Amount + innerReward.Amount;
          // A new SimpleReward built from the outer entry replaces slot i, so merges write to it
          // and not to the object from the input array. Data is reset to 0 when the whole category
          // was merged, and New is set when either side was New.
          SimpleReward copyForMerged = new SimpleReward( outerReward );
          if ( collapseEntireCategory )
            copyForMerged.Data = 0;
          copyForMerged.New = outerReward.New || innerReward.New;
          copyForMerged.Amount = newAmount;
          newSimpleRewardData[i] = copyForMerged;
          // outerReward now points at the merged object, so later matches in this pass add to the
          // running total.
          outerReward = copyForMerged;
          newSimpleRewardData.Remove( innerReward );
          // After the removal the next entry shifts into slot j, so j-- makes the loop look at it
          // instead of skipping it.
          j--;
        }
      }
    }
    return newSimpleRewardData;
  }

  public static int CountUpValues( this int[] intArray )
  {
    if ( intArray == null )
      return 0;
    // Sums the whole array; null yields 0.
    return intArray.CountUpValues( intArray.Length - 1 );
  }

  public static int CountUpValues( this int[] intArray, int indexToCountTo )
  {
    // Sums elements 0 through indexToCountTo inclusive, with the index clamped into the array. For
    // {2,4,6}, index 1 gives 6, index 10 gives 12 and index -3 gives 2. Null or empty arrays yield
    // 0.
    int tally = 0;
    if ( intArray == null || intArray.Length == 0 )
    {
      return tally;
    }

    indexToCountTo = Mathf.Clamp( indexToCountTo, 0, intArray.Length - 1 );

    for ( int index = 0; index <= indexToCountTo; index++ )
    {
      tally += intArray[index];
    }

    return tally;
  }

  public static List<int> ToIntList( this List<int?> list )
  {
    // Copies each element in order and turns null entries into 0, so {1, null, 3} becomes {1, 0,
    // 3}.
    List<int> ret = new List<int>();
    for ( int i = 0; i < list.Count; i++ )
      ret.Add( list[i].GetValueOrDefault( 0 ) );
    return ret;
  }

  public static int[] ToIntArray( this List<int?> list )
  {
    // Same conversion as ToIntList, but into an array of equal length.
    int[] ret = new int[list.Count];
    for ( int i = 0; i < list.Count; i++ )
      ret[i] = list[i].GetValueOrDefault( 0 );
    return ret;
  }

  /// <summary>
  /// Checks if this is a valid attack target
  /// </summary>
  /// <returns>True if the target is not dead, false otherwise</returns>
  /// <param name="troop">The troop to check validity on</param>
  public static bool IsValidTarget( this PuzzleTroop troop )
  {
    // A troop counts as a target only when it exists, its health is above 0 and IsDead is false;
    // either death signal alone rejects it.
    if ( troop == null || troop.GetHealth() <= 0 || troop.IsDead )
        return false;
    
    
    return true;
  }


  #region DeltaDNA Helpers

  /// <summary>
  /// Each helper below appends one currency object built by the matching Port.DeltaDNA factory,
  /// passing the amount straight through.
  /// </summary>
  public static void DeltaAddVirtualCurrencyXP( this List<Port.GenericObject> list, int amount )
  {
    list.Add( Port.DeltaDNA.CreateXPVirtualCurrencyObject( amount ) );
  }

  public static void DeltaAddVirtualCurrencyGold( this List<Port.GenericObject> list, int amount )
  {
    list.Add( Port.DeltaDNA.CreateGoldVirtualCurrencyObject( amount ) );
  }

  public static void DeltaAddVirtualCurrencySouls( this List<Port.GenericObject> list, int amount )
  {
    list.Add( Port.DeltaDNA.CreateSoulsVirtualCurrencyObject( amount ) );
  }

  public static void DeltaAddVirtualCurrencyGlory( this List<Port.GenericObject> list, int amount )
  {
    list.Add( Port.DeltaDNA.CreateGloryVirtualCurrencyObject( amount ) );
  }

  public static void DeltaAddVirtualCurrencyTreasureMaps( this List<Port.GenericObject> list, int amount )
  {
    list.Add( Port.DeltaDNA.CreateTreasureMapVirtualCurrencyObject( amount ) );
  }

  public static void DeltaAddVirtualCurrencyEventPoints( this List<Port.GenericObject> list, int amount )
  {
    list.Add( Port.DeltaDNA.CreateEventPointsVirtualCurrencyObject( amount ) );
  }

  public static void DeltaAddVirtualCurrencyGuildWarsPoints( this List<Port.GenericObject> list, int amount )
  {
    list.Add( Port.DeltaDNA.CreateGuildWarsPointsVirtualCurrencyObject( amount ) );
  }

  public static void DeltaAddVirtualCurrencyPvPPoints( this List<Port.GenericObject> list, int amount )
  {
    list.Add( Port.DeltaDNA.CreatePvPPointsVirtualCurrencyObject( amount ) );
  }

  public static void DeltaAddVirtualCurrencyTrophies( this List<Port.GenericObject> list, int amount )
  {
    list.Add( Port.DeltaDNA.CreateTrophiesVirtualCurrencyObject( amount ) );
  }

  public static void DeltaAddVirtualCurrencyGems( this List<Port.GenericObject> list, int amount )
  {
    list.Add( Port.DeltaDNA.CreateGemsVirtualCurrencyObject( amount ) );
  }

  public static void DeltaAddVirtualCurrencyKeyType( this List<Port.GenericObject> list, RewardKeyType keyType, int amount )
  {
    // This variant also passes keyType, so one helper covers every RewardKeyType.
    list.Add( Port.DeltaDNA.CreateKeyTypeVirtualCurrencyObject( keyType, amount ) );
  }

  #endregion
}
