using UnityEngine;

public class HeroCustomisationFieldFeature : HeroCustomisationField
{
	public static string[] FEATURE_FIELD_NAMES = { "[FEATURE_NONE]", "[FEATURE_0]", "[FEATURE_1]", "[FEATURE_2]" };

	protected override void PopulateCustomisationOptions()
	{
		// -1 is None, so we need an index: value 1 smaller
		CustomisationOptions = new int[FEATURE_FIELD_NAMES.Length];
		for (int i = 0; i < CustomisationOptions.Length; i++)
		{
			CustomisationOptions[i] = i-1;
		}
	}
	
	protected override void SetStartingOption()
	{
		// Get the index of the users current face feature
		currentIndex = HelperFunctions.GetIndexByValue(CustomisationOptions, GWGameState.Inst.UserData.AvatarData.FaceFeature);
		
		UpdateCustomisationOption(currentIndex, false);
	}
	
	/// <summary>
	/// Updates the feature with a new style, and populates the text
	/// </summary>
	/// <param name="newOptionIndex"></param>
	/// <param name="updateAvatarData"></param>
	protected override void UpdateCustomisationOption (int newOptionIndex, bool updateAvatarData)
	{
		// Index and name position line up, so index 0 shows "[FEATURE_NONE]" for value -1.
		ValueLabel.TextId(FEATURE_FIELD_NAMES[newOptionIndex]);
		
		// Apply new setting to avatar
		if (updateAvatarData)
		{
			GWGameState.Inst.UserData.AvatarData.FaceFeature = CustomisationOptions[newOptionIndex];
		}
	}
}
