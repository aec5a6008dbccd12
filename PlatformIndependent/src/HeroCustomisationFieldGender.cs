using UnityEngine;

public class HeroCustomisationFieldGender : HeroCustomisationField 
{
	private Avatar.Genders CurrentGender;

	/// <summary>
	/// Polled every frame, so the label follows gender changes made by the race field even while
	/// this field is disabled.
	/// </summary>
	protected override void Update()
	{
		base.Update();

		// Monitor properties, not done using callbacks because the field starts disabled until the user owns more than 1 race and we need the
		// logic to work then which it will not if this only triggers on a gender change
		if (CurrentGender != GWGameState.Inst.UserData.AvatarData.Gender)
		{
			CurrentGender = GWGameState.Inst.UserData.AvatarData.Gender;
			// Only the label is updated, and LastGenderSelected stays the player's own choice.
			UpdateCustomisationOption((int)CurrentGender, false);
		}		
	}

	protected override void PopulateCustomisationOptions()
	{
		// Two options, and the values are cast to Avatar.Genders, so they must match that enum's
		// first two values.
		CustomisationOptions = new int[2];
		for (int i = 0; i < CustomisationOptions.Length; i++)
		{
			CustomisationOptions[i] = i;
		}
	}
	
	protected override void SetStartingOption()
	{
		LastGenderSelected = GWGameState.Inst.UserData.AvatarData.Gender;
		currentIndex = (int)LastGenderSelected;
		
		UpdateCustomisationOption(currentIndex, false);

		// Set after the label so the first Update sees no change.
		CurrentGender = LastGenderSelected;
	}
	
	/// <summary>
	/// Updates the gender text, and applies the new gender to the avatar if required
	/// </summary>
	/// <param name="newOptionIndex"></param>
	/// <param name="updateAvatarData"></param>
	protected override void UpdateCustomisationOption(int newOptionIndex, bool updateAvatarData)
	{
		// Set the text
		ValueLabel.TextId(string.Format("[{0}]", ((Avatar.Genders)CustomisationOptions[newOptionIndex]).ToString().ToUpper()));
		
		if (updateAvatarData)
		{
			GWGameState.Inst.UserData.AvatarData.Gender = (Avatar.Genders)CustomisationOptions[newOptionIndex];
			// Only a gender the player picks is remembered, not one forced by the race field.
			LastGenderSelected = GWGameState.Inst.UserData.AvatarData.Gender;
		}
	}
}
