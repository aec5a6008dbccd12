/*
 * When pushed, shows the account's linked email and stored password. Without a linked email, the
 * email field shows a red registration prompt instead, and an empty password leaves its field
 * unchanged.
 */
using UnityEngine;

public class ShowPasswordMenu : GWMenu
{
    public GWInputField EmailDisplay;
    public GWInputField PasswordDisplay;

    public override void OnPush()
    {
        base.OnPush();

        GWUserData userData = GWGameState.Inst.UserData;

        if(userData.EmailLinked && !string.IsNullOrEmpty(userData.Email))
        {
            EmailDisplay.SetText(userData.Email);
        }
        else
        {
            EmailDisplay.SetText(HelperFunctions.ColourString(Color.red, LocalizationMgr.GetText("[REGISTER_DEVICE_BYLINE]")));
        }

        string password = GWGameState.Inst.UserCredentials.password;
        if(!string.IsNullOrEmpty(password))
        {
            PasswordDisplay.SetText(password);
        }
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // Every controller event is consumed while input is blocked.
        if(InputBlocked)
        {
            return true;
        }

        return base.OnControllerEvent(controllerEvent);
    }
}
