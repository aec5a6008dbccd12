/*
 * Fades Panel from StartAlpha to TargetAlpha over Duration. It can also fade the kingdom
 * backdrop's background panel alongside it, drawn just beneath Panel, and afterwards restore that
 * panel's depth, render queue, active state and full alpha.
 */
using UnityEngine;
using System.Collections;

public class GWMenuTransitionFade : GWMenuTransition
{
  public float StartAlpha;
  public float TargetAlpha;
  public bool FadeKingdomBackground;
  public bool FadeFromCurrentAlpha;
  
  public float Duration = 0.4f;
  
  public override Coroutine DoTransition()
  {
    if (!this.gameObject.activeInHierarchy)
      return null;
    
    return StartCoroutine(DoTransitionAsync());
  }
  
  private IEnumerator DoTransitionAsync()
  {
    // FadeFromCurrentAlpha overwrites the StartAlpha field with the panel's current alpha, and
    // that value remains for later runs.
    if (FadeFromCurrentAlpha)
      StartAlpha = Panel.alpha;
    else
      Panel.alpha = StartAlpha;
    // Keeps the duration at 0.01 s or more.
    float duration = Mathf.Max(Duration, 0.01f);
    Coroutine panelFade = HelperFunctions.FadePanel(Panel, StartAlpha, TargetAlpha, duration, -1, null, null, null);
    KingdomBackdrop kingdomBackdrop = KingdomBackdrop.Inst;
    UIPanel kingdomBackgroundPanel = FadeKingdomBackground ? kingdomBackdrop.KingdomBackgroundMenu.Panel : null;
    int previousKingdomDepth = 0;
    int previousKingdomBackgroundRenderQueue = 0;
    // The backdrop's active state is saved before it is forced on, so it can be restored
    // afterwards.
    bool previousKingdomBackgroundActive = kingdomBackdrop.gameObject.activeSelf;
    if (null != kingdomBackgroundPanel)
    {
      kingdomBackdrop.gameObject.SetActive(true);
      previousKingdomDepth = kingdomBackgroundPanel.depth;
      previousKingdomBackgroundRenderQueue = kingdomBackdrop.RenderQueue;
      // One depth below Panel, and sharing Panel's starting render queue, the background draws
      // directly beneath the menu.
      kingdomBackgroundPanel.depth = Panel.depth - 1;
      kingdomBackdrop.RenderQueue = Panel.startingRenderQueue;
      // The panel fade is already running, so both fades overlap; the background fade is awaited
      // first.
      yield return HelperFunctions.FadePanel(kingdomBackgroundPanel, StartAlpha, TargetAlpha, duration, -1, null, null, null);
    }
    yield return panelFade;
    if (null != kingdomBackgroundPanel)
    {
      kingdomBackdrop.gameObject.SetActive(previousKingdomBackgroundActive);
      // The background returns to full alpha whatever TargetAlpha was.
      kingdomBackgroundPanel.alpha = 1;
      kingdomBackgroundPanel.depth = previousKingdomDepth;
      kingdomBackdrop.RenderQueue = previousKingdomBackgroundRenderQueue;
    }
  }
}
