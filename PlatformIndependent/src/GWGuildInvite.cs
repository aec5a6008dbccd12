/*
 * Runs the guild invite flow on a prefab instance: it checks the name code, asks for confirmation,
 * sends the request behind a loading screen and reports success. Each dialog outcome ends in
 * CleanInvite, which destroys the instance either straight away or when the last dialog is closed.
 */
using UnityEngine;
using System.Collections;
using Port;

public class GWGuildInvite : MonoBehaviour
{
    private string Username;
    private GWMenuSystem MessageDialogMenuSystem;

    public static GameObject SendGuildInvite(GameObject invitePrefab, string userNameCode, string userName = "", GWMenuSystem parentMenuSystem = null)
    {
        GameObject invite = null;
        // Any exception while creating the instance or starting the flow is reported through
        // GoWUtilities.SendError. Whatever instance exists, possibly null, is still returned.
        try
        {
            invite = Instantiate(invitePrefab) as GameObject;
            GWGuildInvite invitor = invite.GetComponent<GWGuildInvite>();
            invitor.Send(userNameCode, userName, parentMenuSystem);
        }
        catch (System.Exception e)
        {
            GoWUtilities.SendError(e);
        }
        
        return invite;
    }
    
    private void Send(string userNameCode, string userName, GWMenuSystem parentMenuSystem)
    {
        this.MessageDialogMenuSystem = parentMenuSystem;
        // Only the name code is kept for the request; the display name is used just for the
        // confirmation text.
        Username = userNameCode;
        bool hasNotEnoughLetters = userNameCode.Length < 4;
        bool isSelf = userNameCode == GWGameState.Inst.UserData.NameCode;
        // The checks run in order and only the first failing one is reported: fewer than four
        // characters, inviting oneself, then a guild rank of 5 or higher.
        bool rankIsNotAdequate = GWGameState.Inst.UserData.GuildRank >= 5;

        if (hasNotEnoughLetters)
        {
            MessageDialog.ShowMessage("[SORRY]", "[MUST_BE_4_CHARACTERS_LONG]", "[OK]", null, this.CleanInvite, null, null, MessageDialogMenuSystem);
        }
        else if (isSelf)
        {
            MessageDialog.ShowMessage("[SORRY]", "[ERROR_GUILD_INVITE_SELF]", "[OK]", null, this.CleanInvite, null, null, MessageDialogMenuSystem);
        }
        else if (rankIsNotAdequate)
        {
            MessageDialog.ShowMessage("[SORRY]", "[ERROR_GUILD_PERMISSION]", "[OK]", null, this.CleanInvite, null, null, MessageDialogMenuSystem);
        }
        else
        {
            string confirmation = LocalizationMgr.GetText("[CONFIRM_GUILD_INVITE_TO]", (string.IsNullOrEmpty(userName) ? userNameCode : userName));
            MessageDialog.ShowMessage("[CONFIRM_INVITE]", confirmation, "[NO]", "[YES]", this.OnConfirmInviteResults, null, null, MessageDialogMenuSystem);
        }
    }

    void OnConfirmInviteResults(int results)
    {
        // A result of 1 starts the request; any other result destroys the object.
        if (results == 1)
        {
            StartCoroutine(InviteAsync());
        }
        else
        {
            this.CleanInvite();
        }
    }

    IEnumerator InviteAsync()
    {
        yield return GWMenuSuperSystem.Inst.DoWithLoadingScreen(GWGuildInviteLoader.DoRequest(this.Username));

        GWGuildInviteLoader inviteLoader = GWGuildInviteLoader.Inst;

        // Success needs a loader instance, no "error" text in the response and an empty request
        // error. A failure destroys the object without showing a message.
        if (inviteLoader != null && !inviteLoader.LastResultWWWText.Contains("error") && string.IsNullOrEmpty(inviteLoader.LastResultWWWError))
        {
            MessageDialog.ShowMessage("[GUILD_INVITE_SENT]", "[GUILD_INVITE_HAS_BEEN_SENT]", "[OK]", null, this.CleanInvite, null, null, MessageDialogMenuSystem);
        }
        else
        {
            this.CleanInvite();
        }
    }

    /// <summary>
    /// Takes an int so it can be passed as a dialog callback; the value is ignored.
    /// </summary>
    void CleanInvite( int results = 0 )
    {
        Destroy(gameObject);
    }
}
