using UnityEngine;

public class HeroCustomisationFieldHairColor : HeroCustomisationField
{
	public UISprite ColorSwatch;

	#region Overrides

	/// <summary>
	/// Setup customisation options in the hair field, this mirrors the number of colors in the avatar files
	/// </summary>
	protected override void PopulateCustomisationOptions()
	{
		// The count follows the length of AVATAR_COLORS, so adding a colour adds an option.
		CustomisationOptions = new int[AvatarData.AVATAR_COLORS.Length];
		for (int i = 0; i < CustomisationOptions.Length; i++)
		{
			CustomisationOptions[i] = i;
		}
	}

	/// <summary>
	/// Uses the config data to set the current users hair color as the starting option
	/// </summary>
	protected override void SetStartingOption()
	{
		// The stored colour value is used as the index, since values equal indices here.
		currentIndex = GWGameState.Inst.UserData.AvatarData.HairColor;

		UpdateCustomisationOption(currentIndex, false);
	}


	/// <summary>
	/// Updates the swatch color, and applies the new hair color to the avatar if required
	/// </summary>
	/// <param name="newOptionIndex"></param>
	/// <param name="updateAvatarData"></param>
	protected override void UpdateCustomisationOption(int newOptionIndex, bool updateAvatarData)
	{
		// Apply new setting to swatch
		ColorSwatch.color = AvatarData.AVATAR_COLORS[newOptionIndex];

		if (updateAvatarData)
		{
			GWGameState.Inst.UserData.AvatarData.HairColor = CustomisationOptions[newOptionIndex];
		}
	}
	#endregion
}
