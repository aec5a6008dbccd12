/*
 * Collects an email address and asks the server to send password recovery to it. OnSubmit sets
 * messageDisplayed to block input, then the coroutine rejects invalid addresses and the current
 * user's own email. Each rejection clears the block when its dialog is dismissed, and otherwise
 * the request is sent behind a loading screen. On success the menu closes and the block clears
 * with the confirmation dialog; on failure it clears at once.
 */
using UnityEngine;
using System.Collections;

public class RecoverAccountMenu : GWMenu
{
    public GWButton SubmitButton;
    public GWInputField EmailInput;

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

        if(controllerEvent.IsConfirmButton)
        {
            // A confirm press on the email field is handed to the field itself rather than to the
            // base menu.
            if(SelectedElement == EmailInput)
                return EmailInput.OnControllerEvent(controllerEvent);
        }

        return base.OnControllerEvent(controllerEvent);
    }

    public void OnSubmit()
    {
        if(messageDisplayed || InputBlocked)
            return;

        messageDisplayed = true;

        string emailText = EmailInput.InputField.value;

        GWGameState.Inst.StartCoroutine(OnSubmitCoroutine(emailText));
    }

    public IEnumerator OnSubmitCoroutine(string emailText)
    {
        string currentUserEmail = GWGameState.Inst.UserData.Email;

        if(!HelperFunctions.IsValidEmailAddress(emailText))
        {
            MessageDialog.ShowMessage( "[ERROR]", "[INVALID_EMAIL_ERROR]", "[OK]", null, (results) =>
            {
                UnblockInput();
            } );

            yield break;
        }

        // The == comparison is exact, so an address that differs only in letter case counts as a
        // different address.
        if(emailText == currentUserEmail)
        {
            MessageDialog.ShowMessage( "[ERROR]", "[ACCOUNT_RECOVER_SAME_EMAIL_ERROR]", "[OK]", null, (results) =>
            {
                UnblockInput();
            } );

            yield break;
        }

        GWRecoverAccountLoader recoverAccountLoader = GWRecoverAccountLoader.Inst;
        yield return DoWithLoadingScreen(recoverAccountLoader.DoRequest(emailText));

        if(recoverAccountLoader.Success)
        {
            MessageDialog.ShowMessage("[EMAIL_SENT]", "[PASSWORD_RECOVERY_EMAIL_SENT]", "[OK]", null, (results) =>
            {
                UnblockInput();
            });

            // The menu closes at once; the dialog callback clears the flag later.
            CloseMenu();
        }
        else
        {
            UnblockInput();
        }
    }

    protected void UnblockInput()
    {
        messageDisplayed = false;
    }
}
