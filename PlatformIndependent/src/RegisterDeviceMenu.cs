/*
 * Links the device's account to an email address entered twice. OnSubmit asks for confirmation
 * and, on yes, blocks input through messageDisplayed and starts the coroutine on the game state
 * object. The coroutine first checks that both entries match, then that the address is valid, then
 * sends both to the register loader. A mismatch, an invalid address, an existing account or a
 * failed request each shows an error and clears the block when dismissed. On success the menu
 * closes, and the success dialog's callback tells the settings menu the email is linked.
 */
using UnityEngine;
using System.Collections;

public class RegisterDeviceMenu : GWMenu
{
    public GWButton SubmitButton;
    public GWInputField EmailInput;
    public GWInputField ValidateEmailInput;

    protected bool messageDisplayed;

    public override void OnPush()
    {
        base.OnPush();
    }

    public override void OnEnter()
    {
        UnblockInput();

        base.OnEnter();
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if(InputBlocked || messageDisplayed)
            return true;

        // A confirm press on either input field is forwarded to that field; other confirm presses
        // fall through to the base menu.
        if(controllerEvent.IsConfirmButton)
        {
            if(SelectedElement == EmailInput)
                return EmailInput.OnControllerEvent(controllerEvent);
            else if(SelectedElement == ValidateEmailInput)
                return ValidateEmailInput.OnControllerEvent(controllerEvent);
        }

        return base.OnControllerEvent(controllerEvent);
    }

    public void OnSubmit()
    {
        if(messageDisplayed || InputBlocked)
            return;

        MessageDialog.ShowMessage("[CONFIRM]", "[EMAIL_REGISTRATION_CONFIRM]", "[NO]", "[YES]", (result) =>
        {
            // The buttons are [NO] then [YES], so 1 means yes; on no, input stays unblocked.
            if(result == 1)
            {
                messageDisplayed = true;

                string emailText = EmailInput.InputField.value;
                string validationEmailText = ValidateEmailInput.InputField.value;

                GWGameState.Inst.StartCoroutine(OnSubmitCoroutine(emailText, validationEmailText));
            }
        });
    }
    
    public IEnumerator OnSubmitCoroutine(string emailText, string validationEmailText)
    {
        if(!emailText.Equals(validationEmailText))
        {
            MessageDialog.ShowMessage( "[ERROR]", "[DIFFERENT_EMAIL_ERROR]", "[OK]", null, (results) =>
            {
                UnblockInput();
            } );

            yield break;
        }

        if(!HelperFunctions.IsValidEmailAddress(emailText))
        {
            MessageDialog.ShowMessage( "[ERROR]", "[INVALID_EMAIL_ERROR]", "[OK]", null, (results) =>
            {
                UnblockInput();
            } );

            yield break;
        }

        GWRegisterAccountLoader registerAccountLoader = GWRegisterAccountLoader.Inst;
        yield return DoWithLoadingScreen(registerAccountLoader.DoRequest(emailText, validationEmailText));

        // An existing account is checked before general failure, so it gets its own message.
        if(registerAccountLoader.AlreadyExists)
        {
            MessageDialog.ShowMessage( "[ERROR]", "[EXISTING_EMAIL_ERROR]", "[OK]", null, (results) =>
            {
                UnblockInput();
            } );

            yield break;
        }

        if(!registerAccountLoader.Success)
        {
            // Any other failure reuses the invalid email message.
            MessageDialog.ShowMessage( "[ERROR]", "[INVALID_EMAIL_ERROR]", "[OK]", null, (results) =>
            {
                UnblockInput();
            } );

            yield break;
        }

        // The menu closes first; the settings menu is told about the link only when the player
        // dismisses the dialog.
        CloseMenu();

        MessageDialog.ShowMessage("[LINK_ACCOUNT]", "[NEW_ACCOUNT_SUCCESS]", "[OK]", null, (results) =>
        {
            UnblockInput();

            SettingsMenu settingsMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType(typeof(SettingsMenu)) as SettingsMenu;

            if(settingsMenu != null)
            {
                settingsMenu.EmailLinked();
            }
        });
    }

    protected void UnblockInput()
    {
        messageDisplayed = false;
    }
}
