/*
 * Snaps MoveObject to From, then tweens its local position to To with iTween over Duration.
 */
using UnityEngine;
using System.Collections;

public class GWMenuTransitionMove : GWMenuTransition
{
  public GameObject MoveObject;
  public Vector3 From;
  public Vector3 To;
  
  public float Duration = 1;
  public iTween.EaseType EaseType;
  
  public override Coroutine DoTransition()
  {
    if (!this.gameObject.activeInHierarchy)
      return null;
    
    return StartCoroutine(DoTransitionAsync());
  }
  
  private IEnumerator DoTransitionAsync()
  {
    MoveObject.transform.localPosition= From;
    iTween.MoveTo(MoveObject, iTween.Hash("position", To, "islocal", true, "time", Duration, "easetype", EaseType));
    // The coroutine ends on a timer of Duration seconds rather than on the tween's own completion.
    yield return new WaitForSeconds(Duration);
  }
}
