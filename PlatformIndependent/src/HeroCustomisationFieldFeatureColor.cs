/*
 * Customisation field that cycles the face feature colour through AvatarData.AVATAR_COLORS and
 * shows the current colour on a swatch.
 */
using UnityEngine;

public class HeroCustomisationFieldFeatureColor : HeroCustomisationField
{
	public UISprite ColorSwatch;
	
	protected override void PopulateCustomisationOptions()
	{
		// Each option value equals its index, so with N colours the values run from 0 to N-1. This
		// lets SetStartingOption use the stored colour directly as the index.
		CustomisationOptions = new int[AvatarData.AVATAR_COLORS.Length];
		for (int i = 0; i < CustomisationOptions.Length; i++)
		{
			CustomisationOptions[i] = i;
		}
	}
	
	protected override void SetStartingOption()
	{
		currentIndex = GWGameState.Inst.UserData.AvatarData.FaceFeatureColor;
		
		UpdateCustomisationOption(currentIndex, false);
	}

	protected override void UpdateCustomisationOption(int newOptionIndex, bool updateAvatarData)
	{
		// Apply new setting to swatch
		ColorSwatch.color = AvatarData.AVATAR_COLORS[newOptionIndex];
		
		// Only user changes write back. The starting call passes false.
		if (updateAvatarData)
		{
			GWGameState.Inst.UserData.AvatarData.FaceFeatureColor = CustomisationOptions[newOptionIndex];
		}
	}
}
