using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Tweens that step widgets and transforms over time with Time.deltaTime. Every tween takes the
/// same optional tail: a delay (0 or less starts at once), an ease, the behaviour that runs the
/// coroutine (the shared runner when null), preProcess (asked every frame; true jumps to the end
/// state) and finished (called once the end state is set). Positions and scales are local.
/// </summary>
public static partial class HelperFunctions
{
  #region Fades

  public static Coroutine FadeWidget( this UIWidget widget, float from, float to, float duration, float delay = -1f,
    Func<bool> preProcess = null, Action finished = null, MonoBehaviour owner = null )
  {
    if ( widget == null )
      return null;
    return StartOn( owner, RunTween( widget, duration, delay, iTween.EaseType.linear, preProcess, null,
      delegate( float t ) { widget.alpha = Mathf.Lerp( from, to, t ); }, finished ) );
  }

  public static Coroutine FadePanel( UIPanel panel, float from, float to, float duration = 0.2f, float delay = -1f,
    Func<bool> preProcess = null, Action finished = null, MonoBehaviour owner = null )
  {
    if ( panel == null )
      return null;
    return StartOn( owner, RunTween( panel, duration, delay, iTween.EaseType.linear, preProcess, null,
      delegate( float t ) { panel.alpha = Mathf.Lerp( from, to, t ); }, finished ) );
  }

  #endregion

  #region Moves and scales

  /// <summary>
  /// Moves to the given local position; the start is read when the move begins, after the delay.
  /// </summary>
  public static Coroutine MoveToTransform( this Transform target, Vector3 position, float duration, float delay = -1f,
    iTween.EaseType easetype = iTween.EaseType.linear, MonoBehaviour owner = null, Func<bool> preProcess = null,
    Action finished = null )
  {
    if ( target == null )
      return null;
    Vector3 start = Vector3.zero;
    return StartOn( owner, RunTween( target, duration, delay, easetype, preProcess,
      delegate { start = target.localPosition; },
      delegate( float t ) { target.localPosition = Vector3.LerpUnclamped( start, position, t ); }, finished ) );
  }

  /// <summary>
  /// Moves by the given amount from wherever the transform is when the move begins. started runs
  /// once at that moment, before the start position is read.
  /// </summary>
  public static Coroutine MoveTransform( this Transform target, Vector3 amount, float duration, float delay = -1f,
    iTween.EaseType easetype = iTween.EaseType.linear, MonoBehaviour owner = null, Func<bool> preProcess = null,
    Action finished = null, Action started = null )
  {
    if ( target == null )
      return null;
    Vector3 start = Vector3.zero;
    return StartOn( owner, RunTween( target, duration, delay, easetype, preProcess,
      delegate
      {
        if ( started != null )
          started();
        start = target.localPosition;
      },
      delegate( float t ) { target.localPosition = Vector3.LerpUnclamped( start, start + amount, t ); }, finished ) );
  }

  public static Coroutine ScaleTransform( this Transform target, float scale, float duration, float delay = -1f,
    iTween.EaseType easetype = iTween.EaseType.linear, MonoBehaviour owner = null, Func<bool> preProcess = null,
    Action finished = null )
  {
    return ScaleTransform( target, Vector3.one * scale, duration, delay, easetype, owner, preProcess, finished );
  }

  public static Coroutine ScaleTransform( this Transform target, Vector3 scale, float duration, float delay = -1f,
    iTween.EaseType easetype = iTween.EaseType.linear, MonoBehaviour owner = null, Func<bool> preProcess = null,
    Action finished = null )
  {
    if ( target == null )
      return null;
    Vector3 start = Vector3.one;
    return StartOn( owner, RunTween( target, duration, delay, easetype, preProcess,
      delegate { start = target.localScale; },
      delegate( float t ) { target.localScale = Vector3.LerpUnclamped( start, scale, t ); }, finished ) );
  }

  #endregion

  #region Waits

  /// <summary>
  /// A timed wait of delay plus duration that ends early when preProcess returns true.
  /// </summary>
  public static Coroutine WaitForDelayWithSkip( float duration, float delay = -1f, MonoBehaviour owner = null,
    Func<bool> preProcess = null, Action finished = null )
  {
    return StartOn( owner, RunTween( null, duration, delay, iTween.EaseType.linear, preProcess, null, null, finished ) );
  }

  #endregion

  /// <summary>
  /// The shared tween loop. apply gets the eased progress from 0 to 1 each frame and 1 at the end.
  /// When a target is given and gets destroyed, the tween stops without calling finished.
  /// </summary>
  private static IEnumerator RunTween( UnityEngine.Object target, float duration, float delay, iTween.EaseType easeType,
    Func<bool> preProcess, Action begin, Action<float> apply, Action finished )
  {
    bool hasTarget = !ReferenceEquals( target, null );
    bool skipped = false;

    // A tween of no length still ends on the next frame: its callers take its end after the call returns.
    if ( delay <= 0f && duration <= 0f )
    {
      yield return null;
      if ( hasTarget && target == null )
        yield break;
    }

    float waited = 0f;
    while ( waited < delay )
    {
      if ( preProcess != null && preProcess() )
      {
        skipped = true;
        break;
      }
      yield return null;
      if ( hasTarget && target == null )
        yield break;
      waited += Time.deltaTime;
    }

    if ( begin != null )
      begin();

    iTween.EasingFunction ease = iTween.GetEasingFunction( easeType );
    float elapsed = 0f;
    if ( !skipped && duration > 0f )
    {
      if ( apply != null )
        apply( 0f );
      while ( elapsed < duration )
      {
        if ( preProcess != null && preProcess() )
          break;
        yield return null;
        if ( hasTarget && target == null )
          yield break;
        elapsed += Time.deltaTime;
        float progress = Mathf.Clamp01( elapsed / duration );
        if ( apply != null )
          apply( ease != null ? ease( 0f, 1f, progress ) : progress );
      }
    }

    if ( apply != null )
      apply( 1f );
    if ( finished != null )
      finished();
  }
}
