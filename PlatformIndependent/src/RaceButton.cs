/*
 * Race selection button. Pressing confirm writes its Race into the user's avatar data, and each
 * frame its selected sprite is shown only while the avatar's race matches; other controller events
 * go to the base button.
 */
using UnityEngine;

public class RaceButton : GWButton 
{
    public UISprite SelectedSprite;
    public Avatar.Races Race;

    protected override void Update()
    {
        base.Update();
        AvatarData avatardata = GWGameState.Inst.UserData.AvatarData;
        SelectedSprite.gameObject.SetActive(Race == avatardata.Race);
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (controllerEvent.IsPressedEvent && controllerEvent.IsConfirmButton)
        {
            AvatarData avatarData = GWGameState.Inst.UserData.AvatarData;
            avatarData.Race = Race;
            return true;
        }
        return base.OnControllerEvent(controllerEvent);
    }
	
}
