/*
 * Account tab of the settings menu. Each activation enables the show-password button only when an
 * email is linked, shows the achievements button only when the user manager reports a logged-in
 * user, and labels or hides the sign-in/out button. Sign-in and sign-out run as coroutines behind
 * the menu's loading screen, and both call Activate again when they finish so the buttons match
 * the new login state. After sign-in, a cloud-save check is started on the game state object.
 * While a profile-switch confirmation is pending, switchingUser makes this tab let controller
 * input pass through unhandled.
 */
using System.Collections;
using PlatformIndependent;
using UnityEngine;

public class SettingsMenuAccountTab : SettingsMenuTab
{
    public UILabel XboxLiveUsername;
    public GWButton ShowPasswordButton;
    public GWButton AchievementButton;
    public GWButton SignInOutButton;

    /// <summary>
    /// Set when the switch-profile dialog opens and cleared only if the player declines; accepting
    /// reloads the main scene instead.
    /// </summary>
    protected bool switchingUser;

    /// <summary>
    /// Activates this tab.
    /// </summary>
    public override void Activate()
    {
        base.Activate();
        ShowPasswordButton.Disabled = !GWGameState.Inst.UserData.EmailLinked;

        var achievementDisplayObj = AchievementButton.GetComponent<DisplayObjectPerPlatform>();
        // The achievement button is only changed when its per-platform component says it should
        // show; otherwise its active state is left as it was.
        if (achievementDisplayObj != null && achievementDisplayObj.ShouldTargetBeDisplayed())
        {
            var userMngr = UserManager.Inst;
            var userLoggedInWithGpgs = userMngr != null && userMngr.IsInitialised && userMngr.LoggedIn;
            AchievementButton.gameObject.SetActive(userLoggedInWithGpgs);
            if (AchievementButton.Icon != null)
            {
                AchievementButton.Icon.spriteName = "googleplay_achievements";
            }
        }

        var signInOutDisplayObj = SignInOutButton.GetComponent<DisplayObjectPerPlatform>();
        // Without a per-platform component, or when that component says not to display, the button
        // is hidden.
        if (signInOutDisplayObj != null && signInOutDisplayObj.ShouldTargetBeDisplayed())
        {
            var userMngr = UserManager.Inst;
            if (userMngr != null)
            {
                SignInOutButton.Label.TextId(userMngr.LoggedIn ? "[SIGN_OUT]" : "[SIGN_IN]");
                SignInOutButton.Icon.spriteName = "googleplay_icon";
            }
            else
            {
                SignInOutButton.gameObject.SetActive(false);
            }
        }
        else
        {
            SignInOutButton.gameObject.SetActive(false);
        }

        if (ElementSizer != null)
        {
            ElementSizer.ForceRefresh();
        }
    }

    /// <summary>
    /// Deactivates this tab.
    /// </summary>
    public override void Deactivate()
    {
        base.Deactivate();
    }

    /// <summary>
    /// Handles a controller event.
    /// </summary>
    /// <param name="controllerEvent">The controller event that happened.</param>
    /// <returns><c>true</c> if this should continue to process the event, <c>false</c> otherwise.</returns>
    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // While the switch dialog is pending, true is returned before the base d-pad link handling
        // runs.
        if (switchingUser)
        {
            return true;
        }

        // The base result is ignored; once handled here, the event always reports false.
        base.OnControllerEvent(controllerEvent);

        return false;
    }

    /// <summary>
    /// Called when the switch profile button is pressed
    /// </summary>
    public void OnSwitchProfileButton()
    {
        switchingUser = true;
        MessageDialog.ShowMessage("[SWITCH_USER]", "[SWITCH_USER_CONFIRM]", "[NO]", "[YES]", delegate(int results)
        {
            if (results == (int)MessageDialog.Results.Yes)
            {
                HelperFunctions.ReloadMainSceneSafe();
            }
            else
            {
                switchingUser = false;
            }
        });
    }

    /// <summary>
    /// Called when the account register button is pressed
    /// </summary>
    public void OnAccountRegisterButton()
    {
        var userData = GWGameState.Inst.UserData;
        if (userData.EmailLinked && !string.IsNullOrEmpty(userData.Email))
        {
            MessageDialog.ShowMessage("[REGISTER_DEVICE]",
                LocalizationMgr.GetText("[DEVICE_ALREADY_REG_MSG]", userData.Email), "[NO_THANKS]", "[CONTINUE]",
                delegate(int results)
                {
                    if (results == (int)MessageDialog.Results.Yes)
                    {
                        GWMenuSuperSystem.Inst.LaunchRegisterDeviceMenuMenu();
                    }
                });
        }
        else
        {
            GWMenuSuperSystem.Inst.LaunchRegisterDeviceMenuMenu();
        }
    }

    /// <summary>
    /// Called when the account link button is pressed
    /// </summary>
    public void OnAccountLinkButton()
    {
        GWMenuSuperSystem.Inst.LaunchLinkAccountMenu();
    }

    /// <summary>
    /// Called when the show password button is pressed
    /// </summary>
    public void OnShowPasswordButton()
    {
        GWMenuSuperSystem.Inst.LaunchShowPasswordMenu();
    }

    public void OnShowAchievementsButton()
    {
        var manager = AchievementManager.Inst;
        if (manager != null)
        {
            manager.ShowAchievementMenu();
        }
    }

    public void OnSignInOutButton()
    {
        var userMgr = UserManager.Inst;

        if (userMgr != null)
        {
            if (userMgr.LoggedIn)
            {
                // The coroutine is started on this tab, and its Coroutine handle is given to the
                // menu's loading screen.
                Menu.DoWithLoadingScreen(StartCoroutine(LogOutUserAsync(userMgr)));
            }
            else
            {
                Menu.DoWithLoadingScreen(StartCoroutine(LoginUserAsync(userMgr)));
            }
        }
    }

    /// <summary>
    /// userManager falls back to the singleton; with neither available the coroutine ends without
    /// re-activating the tab.
    /// </summary>
    protected IEnumerator LoginUserAsync(UserManager userManager = null)
    {
        if (userManager == null)
        {
            userManager = UserManager.Inst;
        }

        if (userManager == null)
        {
            yield break;
        }

        yield return userManager.OnLogIn();

        // Polls once per frame, subtracting frame time from PlatformManager.TimeOutTime. For
        // example, with a value of 10 at about 60 frames per second, the loop gives up after
        // roughly 600 frames. On timeout it shows an error and stops waiting, but Activate and the
        // cloud-save check still run.
        var timer = PlatformManager.TimeOutTime;
        while (!userManager.LoggedIn)
        {
            yield return null;

            timer -= Time.deltaTime;
            if (timer < 0)
            {
                var title = "[GOOGLE_PLAY]";
                var message = "[CONNECTION_TIMEOUT]";
                MessageDialog.ShowError(title, message);
                break;
            }
        }

        Activate();

        // Started on GWGameState rather than this tab, so the check does not depend on this tab's
        // GameObject staying active.
        GWGameState.Inst.StartCoroutine(CheckForCloudSave());
    }

    protected IEnumerator CheckForCloudSave()
    {
        var saveDataMgr = PlatformIndependent.SaveDataManager.Inst;
        if (saveDataMgr == null)
        {
            yield break;
        }

        // Waits with no time limit until the cloud layer reports it is initialised.
        while (!saveDataMgr.IsCloudInitialised)
        {
            yield return null;
        }

        if (GWLocalSave.Inst != null)
        {
            yield return GWLocalSave.Inst.CheckCloudSave();
        }
    }

    protected IEnumerator LogOutUserAsync(UserManager userManager = null, float waitDuration = 1f)
    {
        if (userManager == null)
        {
            userManager = UserManager.Inst;
        }

        if (userManager == null)
        {
            yield break;
        }

        userManager.OnLogOut();

        // OnLogOut is not yielded, so a fixed delay (1 second by default) passes before the
        // buttons are refreshed.
        yield return new WaitForSeconds(waitDuration);

        Activate();
    }

    /// <summary>
    /// Refreshes data on account
    /// </summary>
    public override void RefreshData()
    {
        // Also runs whenever user data changes, through the subscription the base tab adds during
        // activation.
        ShowPasswordButton.Disabled = !GWGameState.Inst.UserData.EmailLinked;
    }

    /// <summary>
    /// Returns whether the settings on this tab require a save
    /// </summary>
    /// <returns></returns>
    public override bool SaveRequired()
    {
        // Always false, so this tab never triggers the local settings save in SettingsMenu.OnPop.
        return false;
    }
}
