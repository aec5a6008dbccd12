/*
 * Base for menu transitions: DoTransition returns a coroutine that callers yield on.
 */
using UnityEngine;

public abstract class GWMenuTransition : MonoBehaviour
{
  public UIPanel Panel;
  
  public abstract Coroutine DoTransition();
}
