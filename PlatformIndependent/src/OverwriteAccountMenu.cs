/*
 * Lets the player choose between the account on this device and another account they have just
 * signed into. InitProfileData stores the other account's data and credentials plus two ownership
 * percentages, and fills both hero breakdowns. The two submit handlers pass 1 for the current
 * account or 0 for the other one to ChangeAccount. That method asks for confirmation and asks
 * again when the rejected account has a higher level. It then sends the other account's
 * credentials and the choice through the override loader. On success it closes the menu and
 * reloads the main scene once the player acknowledges.
 */
using UnityEngine;
using System.Collections.Generic;

public class OverwriteAccountMenu : GWMenu
{
    public GWButton SubmitButton;
    public HeroBreakdown ThisHeroBreakdown;
    public HeroBreakdown OtherHeroBreakdown;

    public GWUserData OtherUserData { get; set; }
    public string OtherUserName { get; set; }
    public string OtherPassword { get; set; }
    public int CurrentOwnedPercentage { get; set; }
    public int OtherOwnedPercentage { get; set; }

    [System.Serializable]
    public struct HeroBreakdown
    {
        public UILabel Name;
        public UILabel Level;
        public UILabel KingdomsOwned;
        public UILabel TroopsOwned;
        public UILabel CurrentProgress;

        public void SetHeroProfile(GWUserData heroData, string nameCode, int ownedPercentage)
        {
            if(heroData == null)
                return;

            Name.text = heroData.Name;
            Level.text = heroData.Level.ToString();
            // Counts are formatted through the localisation helper, while the level uses plain
            // ToString.
            KingdomsOwned.text = HelperFunctions.LocalizeInt(heroData.CountKingdomsOwned());
            TroopsOwned.text = HelperFunctions.LocalizeInt(heroData.GetNumberOfOwnedTroops());
            // A percentage of 42 shows as "42%".
            CurrentProgress.text = ownedPercentage.ToString() + "%";
        }
    }

    public override void OnPush()
    {
        base.OnPush();
    }

    public void InitProfileData(GWUserData otherUserData, string otherUserName, string otherPassword, int currentOwnedPercentage, int otherOwnedPercentage)
    {
        GWUserData userData = GWGameState.Inst.UserData;

        OtherUserData = otherUserData;
        OtherUserName = otherUserName;
        OtherPassword = otherPassword;
        CurrentOwnedPercentage = currentOwnedPercentage;
        OtherOwnedPercentage = otherOwnedPercentage;

        OtherHeroBreakdown.SetHeroProfile(userData, userData.NameCode, CurrentOwnedPercentage);
        ThisHeroBreakdown.SetHeroProfile(OtherUserData, otherUserName, OtherOwnedPercentage);
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // While input is blocked, every controller event is consumed.
        if(InputBlocked)
        {
            return true;
        }

        return base.OnControllerEvent(controllerEvent);
    }

    public void OnSubmitThisAccount()
    {
        ChangeAccount(1);
    }

    public void OnSubmitOtherAccount()
    {
        ChangeAccount(0);
    }

    public void ChangeAccount(int accountSelected)
    {
        // With no other account's data there is nothing to choose between, so an error ending in
        // code 0282 (282 padded to four digits) is shown and the menu closes.
        if(OtherUserData == null)
        {
            string message = LocalizationMgr.GetText("[INVALID_EML_PWD_ERROR]");
            message += "\n" + LocalizationMgr.GetText("[ERROR_CODE]") + ": " + 282.ToString("0000");

            MessageDialog.ShowMessage("[ERROR]", message, "[OK]");
            CloseMenu();

            return;
        }

        // 0 selects the other account and makes the current one the rejected side; any other value
        // selects the current one.
        GWUserData selectedUserData = (accountSelected == 0) ? OtherUserData : GWGameState.Inst.UserData;
        GWUserData notSelectedUserData = (accountSelected == 0) ? GWGameState.Inst.UserData: OtherUserData;

        // The buttons are [CANCEL] then [CONFIRM], so result 1 means confirm.
        MessageDialog.ShowMessage("[CHOOSE_ACCOUNT]", LocalizationMgr.GetText("[CHOOSE_ACCOUNT_CONFIRM]", selectedUserData.Name, selectedUserData.Level), "[CANCEL]", "[CONFIRM]", (results) =>
        {
            if(results == 1)
            {
                // Keeping the lower-level account needs a second confirmation, for example keeping
                // a level 10 account over a level 25 one; equal levels go straight through.
                if(notSelectedUserData.Level > selectedUserData.Level)
                {
                    MessageDialog.ShowMessage("[LOW_LEVEL_WARNING]", "[LOW_LEVEL_WARNING_MESSAGE]", "[CANCEL]", "[CONFIRM]",  (sureResults) =>
                    {
                        if(sureResults == 1)
                        {
                            // The other account's credentials are sent in both branches;
                            // accountSelected tells the loader which side to keep.
                            OnSubmit(OtherUserName, OtherPassword, accountSelected);
                        }
                    });
                }
                else
                {
                    OnSubmit(OtherUserName, OtherPassword, accountSelected);
                }
            }
        });
    }

    public Coroutine OnSubmit(string userName, string userPassword, int accountSelected)
    {
        // Started on the game state object so the request can outlive this menu, which the
        // coroutine itself closes.
        return GWGameState.Inst.StartCoroutine(OnSubmitCoroutine(userName, userPassword, accountSelected));
    }

    protected System.Collections.IEnumerator OnSubmitCoroutine(string userName, string userPassword, int accountSelected)
    {
        GWOverrideUserLoader registerAccountLoader = GWOverrideUserLoader.Inst;
        yield return DoWithLoadingScreen(registerAccountLoader.DoRequest(userName, userPassword, accountSelected));

        // On failure the menu stays open and nothing further happens here.
        if(!registerAccountLoader.Succeeded)
        {
            yield break;
        }

        CloseMenu();

        MessageDialog.ShowMessage("[LINK_ACCOUNT]", "[LINK_ACCOUNT_SUCCESS]", "[OK]", null, (results) =>
        {
            // Marks that a linked account was loaded, then reloads the main scene; both happen
            // only once the success dialog is dismissed.
            GWGameState.LoadedLinkedAccount = true;
            HelperFunctions.ReloadMainSceneSafe();
        });
    }
}
