/*
 * Bonus-style pet card. It draws a mana-colour background with the pet type's icon on top, and
 * fills in a title, the bonus name and a description key. SetCardTexture starts both texture loads
 * on the game state and waits for both. The foreground icon is fitted to its widget once it has
 * loaded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PetCardBonus : PetCard
{

  public UITexture CardForegroundImage;
  public UILabel Title;
  public UILabel BonusName;
  public UILabel BonusDescription;

  protected override Coroutine SetCardTexture()
  {
    return GWGameState.Inst.StartCoroutine(SetCardTexturesAsync());
  }

  protected IEnumerator SetCardTexturesAsync()
  {
    
    List<Coroutine> runningCoroutines = new List<Coroutine>();

    // The background is picked from the pet's mana colours, independent of its progress.
    AssetBundleLink backgroundLink = PetData.GetBackgroundColorName( CurrentPetData.ManaColors );
    runningCoroutines.Add( CardImage.SetTextureName( backgroundLink.FileName, backgroundLink.FileBase ) );

    AssetBundleLink foregroundLink = PetData.GetTypeIconName( CurrentPetData.PetType, CurrentPetData.Effect );
    // The callback fits the loaded icon to the widget so icons of any size fill it.
    runningCoroutines.Add( CardForegroundImage.SetTextureName( foregroundLink.FileName, foregroundLink.FileBase, false, true, default(Rect), 
      () => CardForegroundImage.FitInWidget( foregroundLink.FileName, foregroundLink.FileBase ) ) );

    for ( int i = 0; i < runningCoroutines.Count; ++i )
    {
      yield return runningCoroutines[i];
    }
  }

  protected override void SetText()
  {
    Title.TextId("[BONUS]");
    BonusName.TextId( CurrentPetDataProgress.GetBonusString());
    string bonusDescriptionString = string.Empty;
    // Exclusive pets take precedence over type, and one-time pets get the event text. Any other
    // type shows COMPLETE at max level, otherwise IN_PROGRESS, e.g.
    // [PET_BONUS_DESCRIPTION_COMPLETE].
    if (CurrentPetData.Exclusive)
    {
      bonusDescriptionString = "[PET_BONUS_DESCRIPTION_EXCLUSIVE]";
    }
    else{
      switch (CurrentPetData.PetType)
      {
        case PetData.Type.ONE_TIME:{
              bonusDescriptionString = "[PET_BONUS_DESCRIPTION_EVENT]";
              break;
            }                     
        default:{
              bonusDescriptionString = string.Format("[PET_BONUS_DESCRIPTION_{0}]", CurrentPetDataProgress.IsMaxLevel() ? "COMPLETE" : "IN_PROGRESS");
              break;
            }
      }
    }
    BonusDescription.TextId( bonusDescriptionString );
  }
}
