using UnityEngine;

public class HeroCustomisationFieldRace : HeroCustomisationField 
{
	/// <summary>
	/// Race 2 has two alternates. Forward goes 1, 2, 2 alt, 3, and backward goes 3, 2 alt, 2, 1.
	/// </summary>
	private int raceAlt = 0;	// This is used as a way of choosing what race to go to next. For example: At race 2, if alt is zero, go to 2a, if alt is 1, go to 3
	public HeroCustomisationFieldGender genderField;

	// Gets the next valid race fields as per the below rules
	private void GetNextRace(int changeDirection)
	{
		// Moves one step without any ownership check, and wraps at the ends of the eight options.
		if (changeDirection < 0)
		{
			// Coming back from race 3, so switch to the other alt of race 2
			if (currentIndex == 3)
			{
				raceAlt = 1;
				currentIndex--;
			}
			// At race 2 with alt set, switch alt and do not change index
			else if (currentIndex == 2 && raceAlt == 1)
			{
				raceAlt = 0;
			}
			else
			{
				currentIndex--;
			}
		}
		else if (changeDirection > 0)
		{
			// At race 2, switch alt if required
			if (currentIndex == 2)
			{
				// Toggle alt setting
				if (raceAlt == 0)
				{
					raceAlt = 1;
				}
				else 
				{
					raceAlt = 0;
					currentIndex++;
				}

			}
			else
			{
				currentIndex++;
			}			
		}


		// Wraps around, for example from race 7 forward to 0.
		if (currentIndex < 0)
		{
			currentIndex = CustomisationOptions.Length - 1;
		}
		else if (currentIndex >= CustomisationOptions.Length)
		{
			currentIndex = 0;
		}
	}

	/// <summary>
	/// Returns true if the player owns the given race. The standard races can always be used.
	/// </summary>
	/// <returns><c>true</c>, if the race is owned, <c>false</c> otherwise.</returns>
	/// <param name="race">The race index.</param>
	private bool DoesOwnRace(int race)
	{
		// Races 0 to 5 are always available. Higher races must be in RacesOwned, and null means
		// none are owned.
		bool ownsRace = race < 6; // Players always get the first six races
		
		// If not a standard race, check if the player owns it
		if (!ownsRace)
		{
			int[] ownedRaces = GWGameState.Inst.UserData.RacesOwned;
			
			// If there are any races owned, search them
			if (ownedRaces != null)
			{
				for (int ii = 0; ii < ownedRaces.Length; ii++)
				{
					if (ownedRaces[ii] == race)
					{
						ownsRace = true;
						break;
					}
				}
			}
		}

		return ownsRace;
	}

	protected override void PopulateCustomisationOptions()
	{
		// Eight fixed races, and each value casts straight to Avatar.Races.
		CustomisationOptions = new int[8];

		for (int i = 0; i < CustomisationOptions.Length; i++)
		{
			CustomisationOptions[i] = i;
		}
	}
	
	protected override void SetStartingOption()
	{
		currentIndex = (int)GWGameState.Inst.UserData.AvatarData.Race;
		// The alt is restored together with the race, so stepping from race 2 starts from the
		// saved alt.
		raceAlt = GWGameState.Inst.UserData.AvatarData.RaceAlt;
		
		UpdateCustomisationOption(currentIndex, false);
	}
	
	/// <summary>
	/// Updates the text on screen and the available genders, and applies the new race to the avatar if required
	/// </summary>
	/// <param name="newOptionIndex"></param>
	/// <param name="updateAvatarData"></param>
	protected override void UpdateCustomisationOption(int newOptionIndex, bool updateAvatarData)
	{
		// Make sure the option is in the valid range..
		if (newOptionIndex >= CustomisationOptions.Length || newOptionIndex < 0)
		{
			// Out-of-range stored races fall back to 0, but currentIndex keeps its old value.
			newOptionIndex = 0;
		}

		ValueLabel.TextId(string.Format("[{0}]", ((Avatar.Races)CustomisationOptions[newOptionIndex]).ToString().ToUpper()));
		
		// Runs even on the initial non-writing call, so a single-gender race forces gender as soon
		// as the menu opens.
		UpdateGendersAvailableForRace((Avatar.Races)newOptionIndex);
		
		if (updateAvatarData)
		{
			GWGameState.Inst.UserData.AvatarData.Race = (Avatar.Races)CustomisationOptions[newOptionIndex];
			// The alt is stored even for races other than 2, where it has no effect on stepping.
			GWGameState.Inst.UserData.AvatarData.RaceAlt = raceAlt;
		}
	}
	
	public override void NextValue()
	{
		if (!CanChangeOption)
		{
			return;
		}

		// Skips unowned races. The loop ends because races 0 to 5 are always owned.
		do 
		{
			GetNextRace(1);
		}
		while (!DoesOwnRace(currentIndex));
		
		UpdateCustomisationOption(currentIndex, true);
		
		// Set the focus to this button when we change someting, only need single click with mouse then
		if (Menu.SelectedElement != this)
		{
			Menu.SelectedElement = this;
		}
	}
	
	public override void PreviousValue()
	{
		if (!CanChangeOption)
		{
			return;
		}
		
		// Backward search ends the same way, since some standard race is always reached.
		do 
		{
			GetNextRace(-1);
		}
		while (!DoesOwnRace(currentIndex));
		
		UpdateCustomisationOption(currentIndex, true);
		
		// Set the focus to this button when we change someting, only need single click with mouse then
		if (Menu.SelectedElement != this)
		{
			Menu.SelectedElement = this;
		}
	}
	
	/// <summary>
	/// Some races only have one gender. This method checks the selected option and disables the gender field if it is one of those races
	/// </summary>
	/// <param name="newRace">New race.</param>
	private void UpdateGendersAvailableForRace(Avatar.Races newRace)
	{
		// Lapina is always female and gender field is disabled
		if (newRace == Avatar.Races.Lapina)
		{
			// Writes the gender directly, and the gender field picks this up through its Update
			// polling.
			GWGameState.Inst.UserData.AvatarData.Gender = Avatar.Genders.Female;
			genderField.SetOptionEnabled(false);
		}
		// Dwarf is always male, and gender field is disabled
		else if (newRace == Avatar.Races.Dwarf)
		{
			GWGameState.Inst.UserData.AvatarData.Gender = Avatar.Genders.Male;
			genderField.SetOptionEnabled(false);
		}
		else
		{
			// Set back to the last gender selected
			if (GWGameState.Inst.UserData.AvatarData.Gender != LastGenderSelected)
			{
				// Puts back the player's last chosen gender after leaving a forced-gender race.
				GWGameState.Inst.UserData.AvatarData.Gender = LastGenderSelected;
			}

			genderField.SetOptionEnabled(true);
		}
	}
}
