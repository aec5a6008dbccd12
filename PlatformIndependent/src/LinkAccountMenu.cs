/*
 * Lets the player enter the email and password of another account and checks them before handing
 * off to the overwrite-account menu. messageDisplayed works as an input lock: OnSubmit sets it,
 * and each error dialog's callback clears it through UnblockInput, as does OnEnter.
 * OnSubmitCoroutine checks password length, email format and that the credentials differ from the
 * current user's, then asks GWGetOtherAccountLoader for the other account. Only when hero data
 * comes back does the menu close and launch the overwrite menu with that data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LinkAccountMenu : GWMenu {
    public GWButton SubmitButton;
    public GWInputField EmailInput;
    public GWInputField PasswordInput;
    public GameObject RecoverGroup;

    // Used for blocking input
    protected bool messageDisplayed;

    public override void OnPush()
    {
        base.OnPush();
    }

    public override void OnEnter()
    {        
        // The recovery controls are shown only when account recovery is enabled in the game's
        // features.
        RecoverGroup.SetActive(GWGameState.Inst.Features.AccountRecoveryEnabled);

        UnblockInput();

        base.OnEnter();
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // While locked, every controller event is reported as handled, so nothing reaches the
        // fields or the base menu.
        if (InputBlocked || messageDisplayed)
            return true;

        if (controllerEvent.IsConfirmButton)
        {
            if (SelectedElement == EmailInput)
            {
                return EmailInput.OnControllerEvent(controllerEvent);
            }
            else if(SelectedElement == PasswordInput)
            {
                return PasswordInput.OnControllerEvent(controllerEvent);
            }
        }

        return base.OnControllerEvent(controllerEvent);
    }

    public void OnSubmit()
    {
        if (messageDisplayed || InputBlocked)
            return;

        // Set before any check runs, so repeated submits are ignored until a dialog callback or
        // OnEnter clears the lock.
        messageDisplayed = true;

        string emailText = EmailInput.InputField.value;
        string passwordText = PasswordInput.InputField.value;

        GWGameState.Inst.StartCoroutine(OnSubmitCoroutine(emailText, passwordText));
    }

    public void ShowAccountRecovery()
    {
        if ( messageDisplayed || InputBlocked)
            return;

        GWMenuSuperSystem.Inst.LaunchRecoverAccountMenu();
    }

    public IEnumerator OnSubmitCoroutine(string emailText, string passwordText)
    {
        if (string.IsNullOrEmpty(passwordText) || passwordText.Length < 6 )
        {
            MessageDialog.ShowMessage("[ERROR]", "[INVALID_PASSWORD_ERROR]", "[OK]", null, (results) =>
            {
                UnblockInput();
            });

            yield break;
        }

        if (!HelperFunctions.IsValidEmailAddress(emailText))
        {
            MessageDialog.ShowMessage("[ERROR]", "[INVALID_EMAIL_ERROR]", "[OK]", null, (results) =>
            {
                UnblockInput();
            });

            yield break;
        }

        string currentUserEmail = GWGameState.Inst.UserData.Email;
        // Entering exactly the current user's email and password is rejected; both must match for
        // this error to appear.
        if ( passwordText.Equals(GWGameState.Inst.UserCredentials.password) && emailText.Equals(currentUserEmail) )
        {
            MessageDialog.ShowMessage("[ERROR]", "[INVALID_EML_PWD_MINE]", "[OK]", null, (results) =>
            {
                UnblockInput();
            });

            yield break;

        }
        GWGetOtherAccountLoader getOtherAccountLoader = GWGetOtherAccountLoader.Inst;
        yield return DoWithLoadingScreen(getOtherAccountLoader.DoRequest(emailText, passwordText) );

        // A lookup that returns no hero data is reported to the player as a wrong email or
        // password.
        if(!getOtherAccountLoader.HasOtherHeroData)
        {
            MessageDialog.ShowMessage("[ERROR]", "[INVALID_EML_PWD_ERROR]", "[OK]", null, (results) =>
            {
                UnblockInput();
            });

            yield break;
        }

        // The lock stays set on this path; the menu closes and the overwrite menu receives the
        // other account's data, this password and both ownership percentages.
        CloseMenu();

        GWMenuSuperSystem.Inst.LaunchOverwriteAccountMenu( getOtherAccountLoader.OtherHeroData, getOtherAccountLoader.OtherUserName, passwordText, 
                                                            getOtherAccountLoader.CurrentOwnedPercentage, getOtherAccountLoader.OtherOwnedPercentage );
    }
     
    protected void UnblockInput()
    {
        messageDisplayed = false;
    }
}
