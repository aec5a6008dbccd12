/*
 * Fits a kingdom's particle effects to a target UI widget. It anchors its own widget to the
 * target, measures how much that changed its size, and multiplies every child particle shape's x
 * and y scale by that ratio. The coroutine runs on the global game state object.
 */
using UnityEngine;
using System.Collections;

[RequireComponent( typeof( UIWidget ) )]
public class KingdomParticleEffect : MonoBehaviour
{
  public UIWidget TargetWidget;
  public ParticleEffect[] ParticleEffects;
  private UIWidget _ThisWidget;
  /// <summary>
  /// Cached lookup of the required UIWidget on this object.
  /// </summary>
  private UIWidget ThisWidget { get { if ( _ThisWidget == null ) _ThisWidget = GetComponent<UIWidget>(); return _ThisWidget; } }

  /// <summary>
  /// Parents to the target's transform by default, or to none when there is no target.
  /// </summary>
  public Coroutine Init( UIWidget targetWidget, int depth = -1 )
  {
    Transform parent = null;
    if ( targetWidget != null )
    {
      parent = targetWidget.cachedTransform;
    }
    return Init( targetWidget, parent, depth );
  }

  public Coroutine Init( UIWidget targetWidget, Transform parent, int depth = -1 )
  {
    return GWGameState.Inst.StartCoroutine( InitAsync( targetWidget, parent, depth ) );
  }

  /// <summary>
  /// Has no yield before the end, so all of the work is done during the StartCoroutine call in
  /// Init.
  /// </summary>
  public IEnumerator InitAsync( UIWidget targetWidget, Transform parent, int depth )
  {
    TargetWidget = targetWidget;


    Vector3 scaleFactor = Vector3.one;
    if ( TargetWidget != null )
    {
      if ( depth >= 0 )
      {
        // A negative depth leaves the target's depth unchanged.
        TargetWidget.depth = depth;
      }
      Vector2 previousSize = ThisWidget.localSize;
      ThisWidget.ClearAnchors();
      ThisWidget.SetAnchor( TargetWidget.cachedGameObject );
      Vector2 newSize = ThisWidget.localSize;
      // Ratio of the size after anchoring to the size before. For example, 100×50 becoming 300×50
      // gives (3, 1). A zero previous size divides by 1, and with no target the ratio stays (1,
      // 1).
      scaleFactor.x = newSize.x / ( previousSize.x > 0 ? previousSize.x : 1 );
      scaleFactor.y = newSize.y / ( previousSize.y > 0 ? previousSize.y : 1 );
    }

    for ( int i = 0; i < ParticleEffects.Length; i++ )
    {
      if ( ParticleEffects[ i ] == null )
      {
        continue;
      }

      ParticleEffects[ i ].m_target = TargetWidget;

      ParticleSystem[] particleSystems = ParticleEffects[ i ].ParticleSystems;
      if ( particleSystems == null )
      {
        continue;
      }

      for ( int j = 0; j < particleSystems.Length; j++ )
      {
        if ( particleSystems[ j ] == null )
        {
          continue;
        }

        ParticleSystem.ShapeModule shape = particleSystems[ j ].shape;
        Vector3 shapeScale = shape.scale;

        shapeScale.x *= scaleFactor.x;
        shapeScale.y *= scaleFactor.y;

        shape.scale = shapeScale;
      }
    }
    yield break;
  }

}
