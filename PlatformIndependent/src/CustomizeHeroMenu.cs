/*
 * Lets the user edit their avatar through a set of customisation fields and takes a snapshot of
 * the avatar data when the menu is pushed. On close, the live data is compared with that snapshot.
 * If they differ, a dialog is shown, and its result decides whether the snapshot is restored
 * before the menu really closes.
 */
using UnityEngine;

public class CustomizeHeroMenu : GWMenu 
{
	public Avatar AvatarPrefab;
	public Transform CustomizedAvatarAnchor;

	public HeroCustomisationField[] CustomizationFields;

	private Avatar CustomizedUserAvatar;

	private AvatarData AvatarDataOnPush;

	#region Initialisation
	public override void Init (GWMenuElement parent)
	{
		base.Init (parent);

		// Create the customized avatar
		GameObject newObject = HelperFunctions.CreatePoolableGameObject(AvatarPrefab.gameObject, CustomizedAvatarAnchor);
		// If the avatar can't be created, the fields are never initialised either.
		if (newObject == null)
		{
			Debug.LogError("Failed to create AvatarObject for customization");
			return;
		}

		CustomizedUserAvatar = newObject.GetComponent<Avatar>();
		CustomizedUserAvatar.InitialScale = 1.875f;
		CustomizedUserAvatar.Init();

		for (int i = 0; i < CustomizationFields.Length; i++)
		{
			CustomizationFields[i].Init();
		}
	}

	public override void OnPush()
	{
		// This is the baseline that CloseMenu compares against and that CloseMenuConfirm restores.
		AvatarDataOnPush = new AvatarData(GWGameState.Inst.UserData.AvatarData);
	}
	#endregion

	#region Event Callbacks

	public override void CloseMenu ()
	{
		bool changesFound = !GWGameState.Inst.UserData.AvatarData.IsSame(AvatarDataOnPush);
		if (changesFound) //Ask if they want to save before closing
		{
			MessageDialog.ShowMessage("[WARNING]", "[UNSAVED_CHANGES_FOUND]","[NO]","[YES]", CloseMenuConfirm);
		}
		else 
		{
			CloseMenuConfirm(1);
		}
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if (controllerEvent.IsBackButton)
		{
			CloseMenu();
			return true;
		}

		return base.OnControllerEvent(controllerEvent);
	}

	public void OnContinueButton()
	{
        // Calls the base close directly, which skips the unsaved-changes check in the override.
        base.CloseMenu();
	}

	/// <summary>
	/// A result of 0 restores the snapshot. Any other value, such as the 1 passed when nothing
	/// changed, keeps the current edits.
	/// </summary>
	private void CloseMenuConfirm(int result)
	{
		if (result == 0)
		{
			// Set changes back to original
			GWGameState.Inst.UserData.SetAvatarData(AvatarDataOnPush);			
		}

		OnContinueButton();
	}
	#endregion
}
