/*
 * Runs the browser-alerts sub-menu of the settings screen. Refresh shows either the email form or
 * the opt-in group, prints how many web alert channels the user has and, at the end of the frame,
 * sets the second notification flag to match. The messageDisplayed flag and the base InputBlocked
 * together gate controller input and both submit handlers. The flag is set while the external-link
 * request runs and is cleared on enter, after that request and when an invalid email's dialog is
 * dismissed. Both flows start coroutines on the game state object and mark the settings menu for
 * refresh, and CloseMenu tells the settings menu before closing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AlertsWebMenu : GWMenu
{
    public GWButton SendButton;
    public GWButton SubmitButton;
    public UILabel DeviceCountLabel;
    public GameObject EmailGroup;
    public GameObject OptInGroup;
    public GWInputField EmailInput;

    /// <summary>
    /// Chooses which of EmailGroup and OptInGroup Refresh activates; exactly one of the two is
    /// shown at a time.
    /// </summary>
    private bool showEmailInstead = false;
    /// <summary>
    /// True while a dialog or request is in flight; controller events are swallowed and submits
    /// ignored until UnblockInput clears it.
    /// </summary>
    protected bool messageDisplayed;

    public override void OnPush()
    {
        Refresh();
        base.OnPush();
    }

    public override void OnEnter()
    {
        UnblockInput();

        base.OnEnter();
    }

    public void Refresh()
    {
        EmailGroup.SetActive(showEmailInstead);
        OptInGroup.SetActive(!showEmailInstead);

        // A null channel array counts as zero; three channel ids give a count of 3, which enables
        // web alerts below.
        int webAlertsCount = 0;

        if(GWGameState.Inst.UserData.WebAlertChannelIds != null)
        {
            webAlertsCount = GWGameState.Inst.UserData.WebAlertChannelIds.Length;
        }

        if(DeviceCountLabel != null)
            DeviceCountLabel.TextId("[WEB_ALERTS_BROWSER_COUNT]", webAlertsCount);

        // The flag at index 1 is written at the end of the frame, not immediately: any count above
        // zero stores 1, otherwise 0.
        HelperFunctions.DoActionAtEndOfFrame(() =>
        {       
            if(webAlertsCount > 0)
            {
                GWGameState.Inst.UserData.NotificationsEnabled[1] = (byte)1;
            }
            else
            {
                GWGameState.Inst.UserData.NotificationsEnabled[1] = (byte)0;
            }
        });
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // Returning true consumes the event, so nothing reaches the base menu while a dialog or
        // request is pending.
        if(InputBlocked || messageDisplayed)
            return true;

        if(controllerEvent.IsBackButton)
        {
            CloseMenu();
            return true;
        }
        if(controllerEvent.IsPressedEvent && controllerEvent.Button == GameController.Buttons.LeftStickClick)
        {
            ShowHelp();
            return true;
        }

        return base.OnControllerEvent(controllerEvent);
    }

    public void OnSubmit()
    {
        if(messageDisplayed || InputBlocked)
            return;

        // Dialog results index the buttons in order, so 0 is the first one, [CONTINUE]; cancelling
        // leaves input unblocked.
        MessageDialog.ShowMessage("[EXTERNAL_LINK]", "[EXTERNAL_LINK_MESSAGE]", "[CONTINUE]", "[CANCEL]", (result) =>
        {
            if(result == 0)
            {
                messageDisplayed = true;
                SettingsMenu settingsMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType(typeof(SettingsMenu)) as SettingsMenu;
                if(settingsMenu != null)
                {
                    settingsMenu.NeedsRefresh = true;
                }

                // Runs on the game state object rather than on this menu, so the coroutine does
                // not depend on this menu staying active.
                GWGameState.Inst.StartCoroutine(OnSubmitCoroutine()); 
            }
        });
    }

    public IEnumerator OnSubmitCoroutine()
    {
        GWAlertsWebLinkLoader alertsWebLinkLoader = GWAlertsWebLinkLoader.Inst;
        yield return DoWithLoadingScreen(alertsWebLinkLoader.DoRequest());

        UnblockInput();
    }

    protected void UnblockInput()
    {
        messageDisplayed = false;
    }

    public override void CloseMenu()
    {

        // The settings menu is told first, then the base close runs.
        SettingsMenu settingsMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType(typeof(SettingsMenu)) as SettingsMenu;

        if(settingsMenu != null)
        {
            settingsMenu.AlertsWebMenuClosed();
        }

        base.CloseMenu();
    }

    public void ShowHelp()
    {
        GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink("alerts"), null);
    }

    public void OnSendEmail()
    {
        if(messageDisplayed || InputBlocked)
            return;

        string emailText = EmailInput.InputField.value;

        GWGameState.Inst.StartCoroutine(OnSendEmailCoroutine(emailText));
    }

    public IEnumerator OnSendEmailCoroutine(string emailText)
    {
        // An invalid address stops the flow here, and the dialog's callback clears
        // messageDisplayed.
        if(!HelperFunctions.IsValidEmailAddress(emailText))
        {
            MessageDialog.ShowMessage( "[ERROR]", "[INVALID_EMAIL_ERROR]", "[OK]", null, (results) =>
            {
                UnblockInput();
            } );

            yield break;
        }

        GWSimpleLoader sendEmailLoaderLoader = GWSimpleLoader.Inst;

        Dictionary<string, object> emailArgs = new Dictionary<string, object>();
        emailArgs.Add("email", emailText);

        // Sends the entered address under the "email" key with the send action, behind the loading
        // screen.
        yield return GWMenuSuperSystem.Inst.DoWithLoadingScreen(GWSimpleLoader.LoadAction("send_web_alert_email", emailArgs, null));

        // Flags the settings menu so it redraws, then closes this menu, which also notifies it
        // through CloseMenu.
        SettingsMenu settingsMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType(typeof(SettingsMenu)) as SettingsMenu;
        if(settingsMenu != null)
        {
            settingsMenu.NeedsRefresh = true;
        }

        CloseMenu();
    }

}
