/*
 * Collects a name code, password, master password and version, plus a target environment picked
 * from a drop-down, and submits them through GWCopyAccountLoader. OnEnter builds the three
 * environment options, defaults to Production and pre-fills the version. Picking an option runs
 * SetEnvironment, which closes any open drop-down and updates the stored environment and its
 * label. OnSubmit reads the field values and runs OnSubmitCoroutine, which checks password lengths
 * and runs the request behind a loading screen. On success it closes the menu and shows a dialog
 * whose confirmation reloads the main scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CopyAccountMenu : GWMenu {
    public GWButton SubmitButton;
    public GWInputField NameCodeInput;
    public GWInputField PasswordInput;
    public GWInputField MasterPasswordInput;
    public GWInputField VersionInput;
    public GameObject EnvironmentGroup;
    public GWButton EnvironmentButton;
    public DropDownOptionsMenu DropDownMenuPrefab;

    public UILabel DropDownLabel;
    
    /// <summary>
    /// Rebuilt on every OnEnter; each option's callback calls SetEnvironment with its own name,
    /// which also removes the open drop-down.
    /// </summary>
    List<DropDownOptionsMenu.Option> DropDownOptions;

    /// <summary>
    /// Sent with the copy request; holds the last option picked and is reset to Production on each
    /// OnEnter.
    /// </summary>
    string environment;

    /// <summary>
    /// True while OpenDropDownOptionsAsync is waiting on PushMenu, so a second open request during
    /// that push returns at once.
    /// </summary>
    private bool openingDropDown;

    public override void OnPush()
    {
        base.OnPush();
    }

    public override void OnEnter()
    {
        DropDownOptions = new List<DropDownOptionsMenu.Option>();
        DropDownOptions.Add(new DropDownOptionsMenu.Option("Development", () => { SetEnvironment("Development"); }));
        DropDownOptions.Add(new DropDownOptionsMenu.Option("Staging", () => { SetEnvironment("Staging"); }));
        DropDownOptions.Add(new DropDownOptionsMenu.Option("Production", () => { SetEnvironment("Production"); }));

        SetEnvironment("Production");

        // Keeps the first three characters of the game version, e.g. "1.24.0" becomes "1.2"; the
        // version string must be at least three characters long.
        VersionInput.SetText(GWGameState.Inst.Version.Substring(0, 3));

        base.OnEnter();
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // Confirm is handed straight to whichever input field is selected; every other event, and
        // confirm on any other element such as the buttons, falls through to the base menu.
        if (controllerEvent.IsConfirmButton)
        {
            if (SelectedElement == NameCodeInput)
            {
                return NameCodeInput.OnControllerEvent(controllerEvent);
            }
            else if (SelectedElement == PasswordInput)
            {
                return PasswordInput.OnControllerEvent(controllerEvent);
            }
            else if (SelectedElement == MasterPasswordInput)
            {
                return MasterPasswordInput.OnControllerEvent(controllerEvent);
            }
            else if(SelectedElement == VersionInput)
            {
                return VersionInput.OnControllerEvent(controllerEvent);
            }
        }

        return base.OnControllerEvent(controllerEvent);
    }

    public void OnSubmit()
    {
        string nameCodeText = NameCodeInput.InputField.value;
        string passwordText = PasswordInput.InputField.value;
        string masterPasswordText = MasterPasswordInput.InputField.value;
        string versionText = VersionInput.InputField.value;

        // Field values are read now, before the coroutine starts, and the coroutine is hosted on
        // GWGameState.Inst rather than on this menu.
        GWGameState.Inst.StartCoroutine(OnSubmitCoroutine(nameCodeText, passwordText, masterPasswordText, versionText));
    }

    public IEnumerator OnSubmitCoroutine(string nameCodeText, string passwordText, string masterPasswordText, string versionText)
    {
        // Both passwords need at least six characters, e.g. a five-character master password shows
        // the invalid-password dialog and nothing is sent.
        if (string.IsNullOrEmpty(passwordText) || passwordText.Length < 6 || masterPasswordText.Length < 6)
        {
            MessageDialog.ShowMessage("[ERROR]", "[INVALID_PASSWORD_ERROR]", "[OK]", null, (results) =>
            {
            });

            yield break;
        }
        
        GWCopyAccountLoader copyAccountLoader = GWCopyAccountLoader.Inst;
        yield return DoWithLoadingScreen(copyAccountLoader.DoRequest(nameCodeText, passwordText, masterPasswordText, environment, versionText));

        // A failed request ends here with the menu still open; this method shows no message for
        // it.
        if (!copyAccountLoader.Succeeded)
        {
            yield break;
        }

        CloseMenu();

        // Only once the player dismisses this dialog is the linked-account flag set and the main
        // scene reloaded.
        MessageDialog.ShowMessage("[LINK_ACCOUNT]", "[LINK_ACCOUNT_SUCCESS]", "[OK]", null, (results) =>
        {
            GWGameState.LoadedLinkedAccount = true;
            HelperFunctions.ReloadMainSceneSafe();
        });
    }

    private Vector3 GetDropMenuPosition(GWButton dropMenuButton)
    {
        // Converts the button's world position into MenuSystem space, then shifts it to the
        // button's horizontal centre and down by half its height: for a background with pivot x 0
        // and width 200, pivotOffset is -100, so x moves 100 right; with pivot x 0.5 only the
        // vertical shift applies.
        Vector3 position = MenuSystem.transform.InverseTransformPoint(dropMenuButton.transform.position);

        var pivotOffset = (dropMenuButton.Background.pivotOffset.x - 0.5f) * dropMenuButton.Background.width;

        position -= new Vector3(pivotOffset, dropMenuButton.Background.height / 2f);
        
        return position;
    }

    public void OpenDropDownOptions()
    {
        StartCoroutine(OpenDropDownOptionsAsync());
    }

    public IEnumerator OpenDropDownOptionsAsync()
    {
        // Returns without pushing if a push is already under way or a DropDownOptionsMenu is
        // already shown in the popup system.
        if (openingDropDown)
        {
            yield return null;
            yield break;
        }

		var popupMenu = GWMenuSuperSystem.Inst.PopupMenuSystem.FindMenuByType<DropDownOptionsMenu>();
		if (popupMenu != null)
        {
            yield return null;
            yield break;
        }

        openingDropDown = true;

        int startingIndex = 0;

        Vector3 menuPos = GetDropMenuPosition(EnvironmentButton);

        // The list always opens with the first option highlighted, placed under the environment
        // button and as wide as its background.
        yield return GWMenuSuperSystem.Inst.PopupMenuSystem.PushMenu(DropDownMenuPrefab, null, false, false,
            new DropDownOptionsMenu.InitData(DropDownOptions, menuPos, EnvironmentButton.Background.width, startingIndex));

        openingDropDown = false;
    }
	private void SetEnvironment(string option)
	{
		var popupMenu = GWMenuSuperSystem.Inst.PopupMenuSystem.FindMenuByType<DropDownOptionsMenu>();
		if (popupMenu != null) //Remove the currently displayed menu if it's up...
		{
			GWMenuSuperSystem.Inst.PopupMenuSystem.RemoveMenu(popupMenu);
		}
        environment = option;

        DropDownLabel.TextId(environment);
	}
}
