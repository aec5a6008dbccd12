/*
 * A button for one avatar gender: pressing confirm writes its Gender into the user's avatar data,
 * and every frame SelectedSprite is shown only while that gender is the current one.
 */
using UnityEngine;


public class GenderButton : GWButton 
{
	public UISprite SelectedSprite;
	public Avatar.Genders Gender;

	protected override void Update() 
	{
		base.Update();

		var avatarData = GWGameState.Inst.UserData.AvatarData;
		SelectedSprite.gameObject.SetActive(Gender == avatarData.Gender);
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if (controllerEvent.IsPressedEvent && controllerEvent.IsConfirmButton)
		{
			var avatarData = GWGameState.Inst.UserData.AvatarData;
			avatarData.Gender = Gender;
			return true;
		}
		return base.OnControllerEvent(controllerEvent);
	}
}
