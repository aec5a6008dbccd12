using UnityEngine;

public class HeroCustomisationFieldArmor : HeroCustomisationField {
	protected override void PopulateCustomisationOptions()
	{
		// Armor has no -1 default entry, so only owned skins can be chosen.
		CustomisationOptions = GetOwnedArmorSets(false);
	}
	
	protected override void SetStartingOption()
	{
		int currentArmor = GWGameState.Inst.UserData.AvatarData.CostumeArmor;
		
		// If the current armor is not in the owned list, the index comes from GetIndexByValue's
		// not-found result.
		currentIndex = HelperFunctions.GetIndexByValue(CustomisationOptions, currentArmor);
		
		UpdateCustomisationOption(currentIndex, false);
	}
	
	/// <summary>
	/// Updates the text on screen with the new armor, and applies it to the avatar if required
	/// </summary>
	/// <param name="newOptionIndex"></param>
	/// <param name="updateAvatarData"></param>
	protected override void UpdateCustomisationOption(int newOptionIndex, bool updateAvatarData)
	{
		AvatarSkin newSkin = null;
		
		// -1 marks the default asset. A skin that is not found also shows "[NONE]".
		if (CustomisationOptions[newOptionIndex] != -1)
		{
			// -1 is the default asset
			newSkin = GWGameState.Inst.WorldData.GetAvatarSkin(CustomisationOptions[newOptionIndex]);
		}

		ValueLabel.TextId((newSkin != null) ? newSkin.Name : "[NONE]");
		
		// Apply new setting to avatar
		if (updateAvatarData)
		{
			// The raw skin id is stored, not the list index.
			GWGameState.Inst.UserData.AvatarData.CostumeArmor = CustomisationOptions[newOptionIndex];
		}
	}
}
