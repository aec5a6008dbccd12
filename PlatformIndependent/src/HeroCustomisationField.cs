using UnityEngine;

public class HeroCustomisationField : GWMenuChild 
{
	/// <summary>
	/// Static, so it is shared by all fields. The race field reads it to restore gender after
	/// leaving a single-gender race.
	/// </summary>
	protected static Avatar.Genders LastGenderSelected; // We store a static reference to the last gender selected, so that re-entering the pane remembers the last gender selected
	public UILabel ValueLabel;
	public UISprite[] SelectionArrows;
	
	protected int[] CustomisationOptions;
	/// <summary>
	/// Position in CustomisationOptions, not the option value. In the feature list, value 0 is at
	/// index 1.
	/// </summary>
	protected int currentIndex = 0;		// This is used to track where in the row of options we are, because "5" might be in position 1 or 2
	protected bool CanChangeOption = true;	// This is false if the option is disabled, used for gender and race which impact eachother

	#region Initialisation

	public void Init()
	{
		PopulateCustomisationOptions();
		
		SetStartingOption();
	}
	#endregion

	#region Event Responses

	public override bool OnControllerEvent (ControllerEvent controllerEvent)
	{
		if (controllerEvent.Button == GameController.Buttons.DPadLeft)
		{
			PreviousValue();
			return true;
		}
		else if (controllerEvent.Button == GameController.Buttons.DPadRight)
		{
			NextValue();
			return true;
		}

		return base.OnControllerEvent (controllerEvent);
	}

	/// <summary>
	/// The option values are owned skin ids in world-data order, with an optional leading -1 for
	/// the default asset.
	/// </summary>
	protected int[] GetOwnedArmorSets(bool startAtNegativeOne)
	{
		System.Collections.Generic.List<int> ownedArmor = new System.Collections.Generic.List<int>();
		AvatarSkin[] skins = GWGameState.Inst.WorldData.AvatarSkins;

		if (startAtNegativeOne)
		{
			ownedArmor.Add(-1);
		}

		// Get a list of which skins are owned
		for (int i = 0; i < skins.Length; i++)
		{
			if (skins[i].Owned)
			{
				ownedArmor.Add(skins[i].Id);
			}
		}

		return ownedArmor.ToArray();
	}

	public void SetOptionEnabled(bool enabled)
	{
		// Returns early when nothing changes, so the arrow fade is not restarted.
		if (CanChangeOption == enabled)
		{
			// No change, so do nothing
			return;
		}

		CanChangeOption = enabled;
		for (int i = 0; i < SelectionArrows.Length; i++)
		{
			// Disabled arrows fade to 40% opacity over 0.2 seconds.
			iTween.FadeTo(SelectionArrows[i].gameObject, enabled ? 1f : 0.4f, 0.2f);
		}
	}

	/// <summary>
	/// Makes the next option the option that was selected
	/// </summary>
	public virtual void NextValue()
	{
		if (!CanChangeOption)
		{
			return;
		}

		// Wraps to the first option after the last one. With no options, index 0 is still used.
		currentIndex++;
		if (currentIndex >= CustomisationOptions.Length)
		{
			currentIndex = 0;
		}

		UpdateCustomisationOption(currentIndex, true);

		// Set the focus to this button when we change someting, only need single click with mouse then
		if (Menu.SelectedElement != this)
		{
			Menu.SelectedElement = this;
		}
	}

	/// <summary>
	/// Makes the previous option the option that is selected
	/// </summary>
	public virtual void PreviousValue()
	{
		if (!CanChangeOption)
		{
			return;
		}

		// Wraps to the last option when moving back past the first.
		currentIndex--;
		if (currentIndex < 0)
		{
			currentIndex = CustomisationOptions.Length - 1;
		}

		UpdateCustomisationOption(currentIndex, true);

		// Set the focus to this button when we change someting, only need single click with mouse then
		if (Menu.SelectedElement != this)
		{
			Menu.SelectedElement = this;
		}
	}
	#endregion

	// Called after initialisation to setup the options that can be applied to this field
	protected virtual void PopulateCustomisationOptions()
	{
	}

	// After initialising, this determines what the starting value is
	protected virtual void SetStartingOption()
	{
	}

	/// <summary>
	/// Applies the new option by calling all the child classes code
	/// </summary>
	/// <param name="newOptionIndex">Index of the option to show</param>
	/// <param name="updateAvatarData">If true, the option is also written to the avatar data</param>
	protected virtual void UpdateCustomisationOption(int newOptionIndex, bool updateAvatarData)
	{
	}
}
