/*
 * Unlock-style pet card. It shows a mana-colour background, a locked or unlocked icon, and a title
 * and description chosen from ownership and from how the pet is obtained. Both textures load in
 * parallel on the game state, and the coroutine waits for both.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PetCardUnlock : PetCard
{
  public UITexture CardForegroundImage;
  public UILabel Title;
  public UILabel UnlockDescription;

  protected override Coroutine SetCardTexture()
  {
    return GWGameState.Inst.StartCoroutine(SetCardTexturesAsync());
  }

  protected IEnumerator SetCardTexturesAsync()
  {

    List<Coroutine> runningCoroutines = new List<Coroutine>();

    AssetBundleLink backgroundLink = PetData.GetBackgroundColorName( CurrentPetData.ManaColors );
    runningCoroutines.Add( CardImage.SetTextureName( backgroundLink.FileName, backgroundLink.FileBase ) );
    string fileName = HelperFunctions.GetPetFilePath();
    // The icon follows ownership of the pet, not its level.
    string fileBase = CurrentPetDataProgress.OwnsPet()
      ? "icon_pet_unlocked"
      : "icon_pet_locked";

    runningCoroutines.Add(CardForegroundImage.SetTextureName(fileName, fileBase, false, true, default(Rect),
      () => CardForegroundImage.FitInWidget(fileName, fileBase)));

    for (int i = 0; i < runningCoroutines.Count; ++i)
    {
      yield return runningCoroutines[i];
    }
  }

  protected override void SetText()
  {
    var petOwnState = CurrentPetDataProgress.OwnsPet()
      ? "UNLOCKED"
      : "LOCKED";

    Title.TextId( string.Format("[{0}]",petOwnState) );

    bool isEventPet = !string.IsNullOrEmpty(CurrentPetData.EventName);
    // The reason key is EVENT for pets with an event name; otherwise it is LockedHelpText, or
    // RESCUE when that is null. For example, a locked non-event pet with no help text gives
    // [PET_LOCKED_DESCRIPTION_RESCUE].
    string lockedReasonForUnowned = isEventPet 
      ? "EVENT" 
      : CurrentPetData.LockedHelpText ?? "RESCUE";

    string eventName = isEventPet
      ? LocalizationMgr.GetText(CurrentPetData.EventName)
      : string.Empty;

    // Faction-locked pets without event text pass the kingdom's localized name as the description
    // argument.
    if ( string.IsNullOrEmpty( eventName ) && "FACTION" == CurrentPetData.LockedHelpText )
    {
      eventName = this.KingdomData.LocalizedName;
    }

    UnlockDescription.TextId( 
      string.Format("[PET_{0}_DESCRIPTION_{1}]", petOwnState, lockedReasonForUnowned), eventName );
  
  }
}
