/*
 * Plays an expand-in: a sprite's width eases from zero to its original width while it and a set of
 * widgets fade in from transparent. Child widgets are re-anchored at every width step so they
 * follow the sprite. SetupForTransition runs on Awake and again before each transition; it
 * collects the child widgets once and zeroes the alphas.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GWMenuTransitionExpand : GWMenuTransition
{
  public float ExpandDuration = 0.2f;
  public UISprite ExpansionSprite;
  public float FadeInDuration = 0.15f;
  public float FadeInDelay = 0.1f;
  public UIWidget[] FadeInObjects;
  /// <summary>
  /// Descendant widgets except ExpansionSprite; this stays null when UpdateChildWidgetsOnExpansion
  /// is false.
  /// </summary>
  private UIWidget[] ChildWidgets;
  public bool UpdateChildWidgetsOnExpansion = true;
  public iTween.EaseType ExpansionEaseType = iTween.EaseType.easeOutExpo;
  
  void Awake()
  {
    SetupForTransition();
  }

  public void SetupForTransition()
  {
    if (ChildWidgets == null && UpdateChildWidgetsOnExpansion)
    {
      // Collected only once; later calls reuse the cached array.
      ChildWidgets = this.GetComponentsInDescendants<UIWidget>();
      int spriteIndex = System.Array.FindIndex(ChildWidgets, (UIWidget el) => el == ExpansionSprite);
      if (spriteIndex >= 0)
      {
        // Swap-remove: the last element overwrites the sprite's slot and the array shrinks by one,
        // so [a, S, b, c] becomes [a, c, b].
        ChildWidgets[spriteIndex] = ChildWidgets[ChildWidgets.Length - 1];
        
        System.Array.Resize(ref ChildWidgets, ChildWidgets.Length - 1);
      }
    }
    
    ExpansionSprite.alpha = 0;
    for (int i = 0; i < FadeInObjects.Length; i++)
      FadeInObjects[i].alpha = 0;
  }
  
  public override Coroutine DoTransition()
  {
    // Coroutines cannot start on an inactive object, so callers get null and their yield returns
    // right away.
    if (!this.gameObject.activeInHierarchy)
      return null;
    
    SetupForTransition();
    return StartCoroutine(DoTransitionAsync());
  }

  private IEnumerator DoTransitionAsync()
  {
    yield return null;
    List<Coroutine> coroutines = new List<Coroutine>();
    // The full width is saved, then the sprite collapses to zero to grow back.
    int spriteWidth = ExpansionSprite.width;
    ExpansionSprite.width = 0;
    // The sprite fade takes 75 percent of the expand time, so 0.15 s for the default 0.2 s.
    coroutines.Add(HelperFunctions.FadeWidget(ExpansionSprite, ExpansionSprite.alpha, 1, ExpandDuration*0.75f, -1, null, null, this));
    for (int i = 0; i < FadeInObjects.Length; i++)
      coroutines.Add(HelperFunctions.FadeWidget(FadeInObjects[i], FadeInObjects[i].alpha, 1, FadeInDuration, FadeInDelay, null, null, this));
    float widthLerpTimer = 0;
    iTween.EasingFunction lerpEasingFn = iTween.GetEasingFunction(ExpansionEaseType);
    while (widthLerpTimer < ExpandDuration)
    {
      // The eased fraction is clamped to 1 and rounded to whole pixels.
      SetExpansionSpriteWidth(Mathf.RoundToInt(lerpEasingFn(0, spriteWidth, Mathf.Min(1.0f, widthLerpTimer / ExpandDuration))));
      widthLerpTimer += Time.deltaTime;
      yield return null;
    }
    // Sets the exact final width, since the last loop step can fall short of it.
    SetExpansionSpriteWidth(spriteWidth);
    for (int i = 0; i < coroutines.Count; i++)
      yield return coroutines[i];
    ExpansionSprite.UpdateAnchors();
  }

  private void SetExpansionSpriteWidth(int width)
  {
    ExpansionSprite.width = width;
    if (ChildWidgets != null)
    {
      for (int j = 0; j < ChildWidgets.Length; j++)
        ChildWidgets[j].UpdateAnchors();
    }
  }
}
