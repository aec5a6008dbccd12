using UnityEngine;

public class HeroCustomisationFieldHat : HeroCustomisationField
{
	protected override void PopulateCustomisationOptions()
	{
		// Unlike armor, -1 comes first so the default hat can be chosen.
		CustomisationOptions = GetOwnedArmorSets(true);
	}
	
	protected override void SetStartingOption()
	{
		int currentHat = GWGameState.Inst.UserData.AvatarData.CostumeHelmet;
		
		// Hats draw from the same owned skin list as armor.
		currentIndex = HelperFunctions.GetIndexByValue(CustomisationOptions, currentHat);
		
		UpdateCustomisationOption(currentIndex, false);
	}
	
	/// <summary>
	/// Updates the text on screen with the new hat, and applies it to the avatar if required
	/// </summary>
	/// <param name="newOptionIndex"></param>
	/// <param name="updateAvatarData"></param>
	protected override void UpdateCustomisationOption(int newOptionIndex, bool updateAvatarData)
	{
		AvatarSkin newSkin = null;
		
		if (CustomisationOptions[newOptionIndex] != -1)
		{
			// -1 is the default asset
			newSkin = GWGameState.Inst.WorldData.GetAvatarSkin(CustomisationOptions[newOptionIndex]);
		}

		ValueLabel.TextId((newSkin != null) ? newSkin.Name : "[NONE]");
		
		// Apply new setting to avatar
		if (updateAvatarData)
		{
			// The raw skin id is stored, and -1 keeps the default helmet.
			GWGameState.Inst.UserData.AvatarData.CostumeHelmet = CustomisationOptions[newOptionIndex];
		}
	}
}
