using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The game's shared helpers. This part holds the cached yield instructions, the delayed actions
/// and the small array, number and object helpers; the other parts of the class (HelperFunctions.*.cs)
/// hold the tweens, text, asset paths, colours, UI, settings and battle helpers.
/// </summary>
public static partial class HelperFunctions
{
  #region Cached yield instructions

  // One instance of each is shared, so coroutines that wait often do not allocate. The end of
  // frame wait is the platform layer's.
  public static readonly WaitForEndOfFrame waitForEndOfFrame = PlatformIndependent.PlatformHelperFunctions.waitForEndOfFrame;
  public static readonly WaitForSeconds WaitTenthSecond = new WaitForSeconds( 0.1f );
  public static readonly WaitForSeconds WaitQuarterSecond = new WaitForSeconds( 0.25f );
  public static readonly WaitForSeconds WaitZeroPointThreeFiveSeconds = new WaitForSeconds( 0.35f );
  public static readonly WaitForSeconds WaitHalfSecond = new WaitForSeconds( 0.5f );
  public static readonly WaitForSeconds WaitOneSecond = new WaitForSeconds( 1f );
  public static readonly WaitForSeconds WaitTwentySeconds = new WaitForSeconds( 20f );

  #endregion

  #region Coroutine runner

  /// <summary>
  /// Helpers started without an owner run on the game state, which lives for the whole session;
  /// before it exists they run on the command dispatcher.
  /// </summary>
  private static MonoBehaviour Runner
  {
    get
    {
      GWGameState gameState = GWGameState.Inst;
      if ( gameState != null )
        return gameState;
      return CommandDispatcher.Inst;
    }
  }

  private static Coroutine StartOn( MonoBehaviour owner, IEnumerator routine )
  {
    if ( owner == null )
      owner = Runner;
    return owner.StartCoroutine( routine );
  }

  #endregion

  #region Delayed actions

  public static Coroutine DoActionAtEndOfFrame( Action action )
  {
    return Runner.StartCoroutine( PlatformIndependent.PlatformHelperFunctions.DoActionAtEndOfFrameCoroutine( action ) );
  }

  /// <summary>
  /// With no action the coroutine is only a timed wait that callers can yield on.
  /// </summary>
  public static Coroutine DoActionAfterDelay( Action action = null, float delay = 0f )
  {
    return Runner.StartCoroutine( DoActionAfterDelayAsync( action, delay ) );
  }

  private static IEnumerator DoActionAfterDelayAsync( Action action, float delay )
  {
    if ( delay > 0f )
      yield return new WaitForSeconds( delay );
    else
      yield return null;
    if ( action != null )
      action();
  }

  /// <summary>
  /// Runs the action after the given number of frames; 0 or less waits one frame.
  /// </summary>
  public static Coroutine DoActionAfterCertainAmountOfFrames( Action action, int frames )
  {
    return Runner.StartCoroutine( DoActionAfterFramesAsync( action, frames ) );
  }

  private static IEnumerator DoActionAfterFramesAsync( Action action, int frames )
  {
    int framesLeft = Mathf.Max( 1, frames );
    while ( framesLeft > 0 )
    {
      yield return null;
      framesLeft--;
    }
    if ( action != null )
      action();
  }

  /// <summary>
  /// Lets an IEnumerator-based caller wait on a coroutine that was started elsewhere.
  /// </summary>
  public static IEnumerator WaitUntilCoroutineFinishes( Coroutine coroutine )
  {
    yield return coroutine;
  }

  #endregion

  #region Numbers

  public static bool FloatsEqualWithTolerance( float a, float b, float tolerance = 0.0001f )
  {
    return Math.Abs( a - b ) <= tolerance;
  }

  /// <summary>
  /// Index of the entry nearest to value; the first of two equally near entries wins. An empty or
  /// missing array gives -1.
  /// </summary>
  public static int ClosestIndex( ref int[] values, int value )
  {
    if ( values == null || values.Length == 0 )
      return -1;
    int bestIndex = 0;
    long bestDistance = Math.Abs( (long)values[0] - value );
    for ( int i = 1; i < values.Length; i++ )
    {
      long distance = Math.Abs( (long)values[i] - value );
      if ( distance < bestDistance )
      {
        bestDistance = distance;
        bestIndex = i;
      }
    }
    return bestIndex;
  }

  public static int ClosestIndex( ref float[] values, float value )
  {
    if ( values == null || values.Length == 0 )
      return -1;
    int bestIndex = 0;
    float bestDistance = Math.Abs( values[0] - value );
    for ( int i = 1; i < values.Length; i++ )
    {
      float distance = Math.Abs( values[i] - value );
      if ( distance < bestDistance )
      {
        bestDistance = distance;
        bestIndex = i;
      }
    }
    return bestIndex;
  }

  /// <summary>
  /// Level reached with the given XP when level n costs n XP more than level n - 1, so level n
  /// needs n(n+1)/2 in total: 0 gives 0, 1 gives 1, 3 gives 2, 6 gives 3.
  /// </summary>
  public static int GetLevelForXPTriangular( int xp )
  {
    return FactionTreasureHoardMenuTab.GetLevelForXP( xp );
  }

  public static int GetXPForLevelTriangular( int level )
  {
    return FactionTreasureHoardMenuTab.GetXPForLevel( level );
  }

  /// <summary>
  /// The skill loop names one stat per level and repeats; each of the first targetLevel levels
  /// adds amountPerLevel to its stat. Stats are indexed in the order they first appear in the loop.
  /// </summary>
  public static int[] GetStatBonusArrayForLevel( string[] skillLoop, int targetLevel, int amountPerLevel )
  {
    if ( skillLoop == null || skillLoop.Length == 0 )
      return new int[0];

    List<string> statOrder = new List<string>();
    for ( int i = 0; i < skillLoop.Length; i++ )
    {
      if ( !statOrder.Contains( skillLoop[i] ) )
        statOrder.Add( skillLoop[i] );
    }

    int[] bonuses = new int[statOrder.Count];
    for ( int level = 0; level < targetLevel; level++ )
    {
      string stat = skillLoop[level % skillLoop.Length];
      bonuses[statOrder.IndexOf( stat )] += amountPerLevel;
    }
    return bonuses;
  }

  /// <summary>
  /// The smallest whole-number ratio, e.g. 50 and 100 give "1:2".
  /// </summary>
  public static string CalculateRatio( int first, int second )
  {
    int divisor = GreatestCommonDivisor( Math.Abs( first ), Math.Abs( second ) );
    if ( divisor == 0 )
      return string.Format( "{0}:{1}", first, second );
    return string.Format( "{0}:{1}", first / divisor, second / divisor );
  }

  private static int GreatestCommonDivisor( int a, int b )
  {
    while ( b != 0 )
    {
      int remainder = a % b;
      a = b;
      b = remainder;
    }
    return a;
  }

  public static long GetCurrentUTCTimeAsEpoch()
  {
    return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
  }

  #endregion

  #region Arrays and collections

  public static T GetRandomValue<T>( IList<T> values )
  {
    if ( values == null || values.Count == 0 )
      return default( T );
    return values[UnityEngine.Random.Range( 0, values.Count )];
  }

  /// <summary>
  /// Position of value in the array, or -1 when it is not there.
  /// </summary>
  public static int GetIndexByValue( int[] values, int value )
  {
    return values == null ? -1 : Array.IndexOf( values, value );
  }

  /// <summary>
  /// Picks random entries from candidates until one is found that is not already in existing,
  /// trying at most maxAttempts times; -1 when none is found.
  /// </summary>
  public static int GetUniqueIntInArray( int[] existing, int[] candidates, int maxAttempts )
  {
    if ( candidates == null || candidates.Length == 0 )
      return -1;
    for ( int attempt = 0; attempt < maxAttempts; attempt++ )
    {
      int candidate = candidates[UnityEngine.Random.Range( 0, candidates.Length )];
      if ( existing == null || Array.IndexOf( existing, candidate ) < 0 )
        return candidate;
    }
    return -1;
  }

  /// <summary>
  /// Distinct values in first-seen order; with includeZero false, zeros (empty slots) are dropped.
  /// </summary>
  public static int[] GetUniqueValues( int[] values, bool includeZero )
  {
    if ( values == null )
      return new int[0];
    List<int> unique = new List<int>( values.Length );
    for ( int i = 0; i < values.Length; i++ )
    {
      if ( !includeZero && values[i] == 0 )
        continue;
      if ( !unique.Contains( values[i] ) )
        unique.Add( values[i] );
    }
    return unique.ToArray();
  }

  /// <summary>
  /// Empty slots become 0.
  /// </summary>
  public static int[] NullableIntArrayToIntArray( int?[] values )
  {
    if ( values == null )
      return new int[0];
    return new List<int?>( values ).ToIntArray();
  }

  #endregion

  #region Objects

  /// <summary>
  /// A deep copy made by writing the object to JSON and reading it back.
  /// </summary>
  public static T Clone<T>( T source )
  {
    if ( source == null )
      return default( T );
    string json = JsonConvert.SerializeObject( source );
    return (T)JsonConvert.DeserializeObject( json, source.GetType() );
  }

  /// <summary>
  /// Applies the JSON onto the existing object, so members missing from the JSON keep their values.
  /// </summary>
  public static void DeserializeVariables<T>( ref T target, string json ) where T : class
  {
    if ( string.IsNullOrEmpty( json ) )
      return;
    if ( target == null )
    {
      target = JsonConvert.DeserializeObject<T>( json );
      return;
    }
    JsonConvert.PopulateObject( json, target );
  }

  #endregion
}
