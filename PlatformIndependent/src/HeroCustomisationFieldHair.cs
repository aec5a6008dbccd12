using UnityEngine;

public class HeroCustomisationFieldHair : HeroCustomisationField
{
	#region Variables	
	public static string[] HAIR_STYLE_FIELD_NAMES = {"[HAIR_STYLE_NONE]", "[HAIR_STYLE_0]", "[HAIR_STYLE_1]", "[HAIR_STYLE_2]" };
	#endregion
	#region Overrides

	/// <summary>
	/// Setup customisation options in the hair field, this is determined by the
	/// list of hair style names. -1 is an option
	/// </summary>
	protected override void PopulateCustomisationOptions()
	{
		// -1 is None, so we need an index: value 1 smaller
		CustomisationOptions = new int[HAIR_STYLE_FIELD_NAMES.Length];
		for (int i = 0; i < CustomisationOptions.Length; i++)
		{
			CustomisationOptions[i] = i-1;
		}
	}

	/// <summary>
	/// Uses the config data to set the current users hair style as the starting option
	/// </summary>
	protected override void SetStartingOption()
	{
		// Get the index of the users current hair style
		currentIndex = HelperFunctions.GetIndexByValue(CustomisationOptions, GWGameState.Inst.UserData.AvatarData.Hair);

		UpdateCustomisationOption(currentIndex, false);
	}

	/// <summary>
	/// Updates the hair object with a new style, and populates the text
	/// </summary>
	/// <param name="newOptionIndex"></param>
	/// <param name="updateAvatarData"></param>
	protected override void UpdateCustomisationOption(int newOptionIndex, bool updateAvatarData)
	{
		// The name comes from the index, while the value written below is index minus one.
		ValueLabel.TextId(HAIR_STYLE_FIELD_NAMES[newOptionIndex]);
		
		// Apply new setting to avatar
		if (updateAvatarData)
		{
			GWGameState.Inst.UserData.AvatarData.Hair = CustomisationOptions[newOptionIndex];
		}
	}
	#endregion
}
