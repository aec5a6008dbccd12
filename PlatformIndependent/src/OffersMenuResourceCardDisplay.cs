/*
 * Fills a resource card with a reward's text, its icon on each texture slot and an optional
 * backdrop. All texture loads start at once, and InitAsync finishes only when all of them have
 * finished. The two Init overloads run the same coroutine on the global game state, one taking a
 * converted reward container.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OffersMenuResourceCardDisplay : MonoBehaviour
{
  public UILabel ResourceDisplay;
  public UITexture[] ResourceTextures;
  public UITexture ResourceCardBackdrop;
  public RewardType PreferredType;

  public Coroutine Init(RewardType rewardType, int id, int quantity)
  {
    return GWGameState.Inst.StartCoroutine(InitAsync(rewardType, id, quantity));
  }

  public Coroutine Init(RewardTypeConverters.RewardTypeContainer reward, int quantity)
  {
    return GWGameState.Inst.StartCoroutine(InitAsync(reward.RewardType, reward.Id, quantity));
  }

  public IEnumerator InitAsync(RewardType rewardType, int id, int quantity)
  {
    ResourceDisplay.TextId(RewardTypeHelperFunctions.GetTextFromType(rewardType, quantity, id));

    List<Coroutine> corouintes = new List<Coroutine>();
    if (ResourceTextures != null)
    {
      for (int i = 0; i < ResourceTextures.Length; i++)
      {
        corouintes.Add(IconTextureHelper.SetTextureFromType(rewardType, id, ResourceTextures[i]));
      }
    }

    if (ResourceCardBackdrop != null)
    {
      string fileBase = RewardTypeHelperFunctions.GetResourceCardFileBaseFromType(rewardType, id);
      corouintes.Add(HelperFunctions.SetTextureAndOffset(ResourceCardBackdrop, RewardTypeHelperFunctions.GetResourceCardFilename(), fileBase));
    }

    for (int i = 0; i < corouintes.Count; i++)
      yield return corouintes[i];
  }
}
