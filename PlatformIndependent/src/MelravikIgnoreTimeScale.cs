using UnityEngine;

/**
 * A singleton that measures realtime duration independently
 * of current timeScale. Primary function in this namespace is to be used
 * instead of Time.deltaTime for animation rates independently from timeScale adjustment.
 */
public class MelravikIgnoreTimeScale : Singleton< MelravikIgnoreTimeScale >
{
  private float Elapsed;
  private float Actual;
  private float Delta;

  /**
   * Time.deltaTime isn't real - it's affected by timeScale adjustment.
   * This is the correct time delta, which will always be 0.0166666... on a display
   * that is refreshed at 60fps.
   */
  public float RealTimeDelta { get { return Delta; } }

  private void Awake()
  {
    Elapsed = Time.realtimeSinceStartup;
  }

  private void Update()
  {
    float elapsed = Time.realtimeSinceStartup;
    float deltaTime = elapsed - Elapsed;
    // Negative steps are clamped to zero so the accumulated time never runs backwards.
    Actual += Mathf.Max( 0, deltaTime );

    // Whole milliseconds only; the rounding leftover stays in Actual for the next frame, e.g.
    // Actual 0.0167 gives Delta 0.017 and carries -0.0003.
    Delta = (0.001f) * Mathf.Round( Actual * 1000.0f );
    Actual -= Delta;

    Elapsed = elapsed;
  }

}
