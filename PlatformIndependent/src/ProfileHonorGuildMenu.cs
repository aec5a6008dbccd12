/*
 * Shows a guild member's profile using that member's record from the shared guild data, with no
 * separate profile request, and adds promote, demote, kick and gift actions on top of the honor
 * buttons. RequestHeroProfile fills the avatar, portrait, background and honor buttons, then fades
 * the background layers in one after another. UpdateGuildButtonText decides whether each action
 * button is enabled and stores a message key for each disabled case, which the matching handler
 * shows when the button is pressed. An enabled action first passes through ConfirmGuildAction,
 * which waits for the dialog answer before running the server request and then rebuilds the button
 * states.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class ProfileHonorGuildMenu : ProfileHonorMenu
{
    public GWButton Promote;
    public GWButton Demote;
    public GWButton Kick;
    public GWButton Gift;
    public UILabel GiftCount;
    /// <summary>
    /// The whole array receives the home-kingdom cutout, but the hide and fade loops start at index
    /// 1, so element 0 keeps its current alpha.
    /// </summary>
    public UITexture[] BackgroundTextures;

    /// <summary>
    /// Each field is written by UpdateGuildButtonText when it disables a button, and read by the
    /// matching handler to explain the refusal.
    /// </summary>
    private string PromoteDisabledMessage = string.Empty;
    private string DemoteDisabledMessage = string.Empty;
    private string KickDisabledMessage = string.Empty;
    private string GiftDisabledMessage = string.Empty;

    public GuildData GuildData
    {
        get { return GWGameState.Inst.GuildData; }
    }

    /// <summary>
    /// Looked up again on every access, so after a server action it reflects whatever GuildData
    /// currently holds for UserIDs.UserID; callers check it for null only in RequestHeroProfile and
    /// UpdateGuildUserProfileData.
    /// </summary>
    private UserGuildResponseUsers GuildUserData
    {
        get
        {
            return GWGameState.Inst.GuildData.FindUserByUserId(this.UserIDs.UserID);
        }
    }

    /// <summary>
    /// True from the start of ConfirmGuildAction until its confirmed action, if any, has finished.
    /// </summary>
    public bool IsBusy
    { get; private set; }

    /// <summary>
    /// Replaces the base profile request: the data comes from the guild roster, so no loader round
    /// trip is made.
    /// </summary>
    protected override IEnumerator RequestHeroProfile()
    {
        if (GuildUserData == null)
        {
            // The coroutine does not stop here, so the steps below still run;
            // UpdateGuildUserProfileData returns early for a null member.
            OnBackButtonEvent(new ControllerEvent { Button = GameController.Buttons.East });
        }

        // Everything starts hidden so the fades below begin from zero.
        BackgroundGroup.alpha = 0f;

        for (int i = 1; i < BackgroundTextures.Length; i++)
        {
            if (BackgroundTextures[i] != null)
            {
                BackgroundTextures[i].alpha = 0f;
            }
        }

        yield return StartCoroutine(UpdateGuildUserProfileData(GuildUserData));
        yield return HelperFunctions.FadeWidget(BackgroundGroup, 0, 1f, 0.2f, -1f);

        // One wait object is reused for every step. Each fade is started without being awaited, so
        // the fades overlap: with layers at indices 1 to 3, they start at 0, 0.05 and 0.10 seconds
        // and each lasts 0.2 seconds.
        WaitForSeconds waitTime = new WaitForSeconds(0.05f);
        for (int i = 1; i < BackgroundTextures.Length; i++)
        {
            if (BackgroundTextures[i] != null)
            {
                HelperFunctions.FadeWidget(BackgroundTextures[i], 0, 1f, 0.2f, -1f);
                yield return waitTime;
            }
        }
    }

    /// <summary>
    /// Follows the base UpdateProfileData but takes a guild roster record. The button states are
    /// set before the null check because UpdateGuildButtonText handles null itself.
    /// </summary>
    protected IEnumerator UpdateGuildUserProfileData(UserGuildResponseUsers userData)
    {
        UpdateGuildButtonText(userData);

        if (userData == null)
        {
            yield break;
        }

        if (null == avatar)
        {
            // Created once, under HeroAvatarAnchor, and reused on later refreshes.
            GameObject avatarGo = HeroAvatarAnchor.gameObject.InstantiateChildGameObject(AvatarPrefab);
            avatar = avatarGo.GetComponent<Avatar>();
        }

        AvatarData avatarData = new AvatarData(userData);
        avatar.Init(avatarData, HeroAvatarAnchor, 0, 0, this.AvatarScale);

        PlayerPortrait.SetData(userData.Level, userData.PortraitId, userData.FlairId);

        List<Coroutine> runningCoroutines = new List<Coroutine>();
        KingdomData userHomeKingdom = KingdomDataMgr.Inst.GetKingdomData(userData.HomeKingdomId);
        if (userHomeKingdom != null)
        {
            UserHomeKingdomBundleLink = new AssetBundleLink(HelperFunctions.GetBackgroundTextureFilePath(userHomeKingdom.FileBase), userHomeKingdom.FileBase);

            // The load coroutine is collected so that the loop at the end waits for it; the cutout
            // is applied to every background layer once the texture is available.
            runningCoroutines.Add(GWTextureManager.Inst.LoadTexture(UserHomeKingdomBundleLink.FileName, null, null, false, false, default(Rect), new Action(() =>
            {
                HelperFunctions.SetTextureCutout(BackgroundTextures, CutoutWidget, UserHomeKingdomBundleLink.FileName, UserHomeKingdomBundleLink.FileBase);
            }), true));
        }

        MenuTitle.text = userData.Name;

        for (int i = 0; i < HonorBtns.Length; i++)
        {
            SetHonorBtnData(HonorBtns[i], HonorIcons[i], (HonorType)i);
        }

        UpdateHonorDisplay(userData.Id);

        // Waiting here means RequestHeroProfile's fade-in starts only after the home-kingdom
        // texture has loaded.
        for (int i = 0; i < runningCoroutines.Count; i++)
        {
            yield return runningCoroutines[i];
        }
        runningCoroutines.Clear();
    }

    protected override IEnumerator HonorPlayerAsync(HonorType honorType)
    {
        // The id is captured before the request so that the display update below uses the same
        // member, even though GuildUserData is looked up again on each access.
        string userId = GuildUserData.Id;
        yield return DoWithLoadingScreen(GWHonorPlayerLoader.DoRequest(userId, honorType, GuildUserData.NameCode));

        // On failure the menu closes and the honor display is left unchanged.
        if (GWHonorPlayerLoader.Inst.GetFailed())
        {
            CloseMenu();
            yield break;
        }

        UpdateHonorDisplay(userId, true);
    }

    private bool DoIHaveAuthorityToRemoveMember(UserGuildResponseUsers RosterUser)
    {
        // Removal authority: the viewer holds the top active rank and the target has not been
        // recently active. Demote and kick use it only when the matching permission flag is false.
        return AmIHighestRankedActiveGuildMember() && RosterUser.RecentlyActive == false;
    }

    /// <summary>
    /// A lower GuildRank number is the higher rank, since rank 1 cannot be promoted and rank 5
    /// cannot be demoted. Takes the minimum rank among recently active members: with active ranks
    /// {2, 3, 3} and the viewer at rank 2, it returns true. The viewer's own activity is not
    /// checked, and with no active members the minimum stays int.MaxValue.
    /// </summary>
    private bool AmIHighestRankedActiveGuildMember()
    {
        int highestGuildRank = int.MaxValue;
        Array.ForEach(this.GuildData.Users, (UserGuildResponseUsers user) =>
        {
            if (user.RecentlyActive)
                highestGuildRank = Mathf.Min(highestGuildRank, user.GuildRank);
        });

        return highestGuildRank == GWGameState.Inst.UserData.GuildRank;
    }

    /// <summary>
    /// For each button the checks run in order and the first match decides. Only the enabled branch
    /// sets the label text; the disabled branches leave the previous label in place.
    /// </summary>
    private void UpdateGuildButtonText(UserGuildResponseUsers guildUser)
    {
        if (guildUser == null)
        {
            return;
        }

        if (guildUser.GuildRank <= 1)
        {
            Promote.Disabled = true;
            PromoteDisabledMessage = this.PromoteDisabledMessage = "[GUILD_PROMOTE_NO_FURTHER]";
        }
        else if (this.GuildData.CanPromoteToRank(guildUser.GuildRank - 1) == false)
        {
            Promote.Disabled = true;
            PromoteDisabledMessage = "[GUILD_PROMOTE_ERROR_FULL]";
        }
        else if (GWGameState.Inst.UserData.GuildCanPromote == false && AmIHighestRankedActiveGuildMember() == false)
        {
            Promote.Disabled = true;
            PromoteDisabledMessage = "[GUILD_PROMOTE_NO_AUTHORITY]";
        }
        else
        {
            Promote.Disabled = false;
            Promote.Label.TextId("[PROMOTE]");
        }

        if (guildUser.GuildRank == 5)
        {
            Demote.Disabled = true;
            DemoteDisabledMessage = "[ERROR_GUILD_ONLY_5_RANKS]";
        }
        else if (GWGameState.Inst.UserData.GuildCanDemote == false && DoIHaveAuthorityToRemoveMember(guildUser) == false)
        {
            Demote.Disabled = true;
            DemoteDisabledMessage = "[GUILD_DEMOTE_NO_AUTHORITY]";
        }
        else if (this.GuildData.CanPromoteToRank(guildUser.GuildRank + 1) == false)
        {
            Demote.Disabled = true;
            DemoteDisabledMessage = "[GUILD_DEMOTE_ERROR_FULL]";
        }
        else
        {
            Demote.Disabled = false;
            Demote.Label.TextId("[DEMOTE]");
        }

        // Members are identified as the viewer by matching NameCode.
        if (guildUser.NameCode == GWGameState.Inst.UserData.NameCode)
        {
            Kick.Disabled = true;
            KickDisabledMessage = "[GUILD_CANNOT_KICK_YOURSELF]";
        }
        else if (GWGameState.Inst.UserData.GuildCanKick == false && DoIHaveAuthorityToRemoveMember(guildUser) == false)
        {
            Kick.Disabled = true;
            KickDisabledMessage = "[GUILD_KICK_NO_AUTHORITY]";
        }
        else
        {
            Kick.Disabled = false;
            Kick.Label.TextId("[KICK]");
        }

        Dictionary<int, int> gifts = GWGameState.Inst.UserData.Gifts;
        int guildBaseIndex = 0;

        // The count comes from key 0 of the viewer's Gifts; a missing dictionary or key counts as
        // 0, which disables gifting below.
        int giftCount = (gifts == null || !gifts.ContainsKey(guildBaseIndex)) ? 0 : gifts[guildBaseIndex];
        GiftCount.text = HelperFunctions.LocalizeInt(giftCount);

        if (guildUser.NameCode == GWGameState.Inst.UserData.NameCode)
        {
            Gift.Disabled = true;
            GiftDisabledMessage = "[GUILD_CANNOT_GIFT_YOURSELF]";
        }
        else if (giftCount <= 0)
        {
            Gift.Disabled = true;
            GiftDisabledMessage = "[NOT_ENOUGH_GIFTS]";
        }
        else
        {
            Gift.Disabled = false;
            Gift.Label.TextId("[GIVE_A_GIFT]");
        }
    }

    enum VerificationResults
    {
        Unknown,
        Fail,
        Success,
    }

    /// <summary>
    /// Reset to Unknown at the start of each confirmation and set by OnActionConfirm when the
    /// dialog answers.
    /// </summary>
    VerificationResults ActionVerification = VerificationResults.Unknown;

    /// <summary>
    /// Polls every end of frame until the dialog callback records an answer. The OnConfirm iterator
    /// is built by the caller, but its body does not run until it is started here, which happens
    /// only on Success. IsBusy and the settings-menu block are cleared whether the action ran or
    /// was declined.
    /// </summary>
    private IEnumerator ConfirmGuildAction(string messageTitle, string messageBody, string btn0Text, string btn1Text, IEnumerator OnConfirm)
    {
        IsBusy = true;
        GWMenuSystem.DisableSettingsMenu = true;
        ActionVerification = VerificationResults.Unknown;

        yield return MessageDialog.ShowMessage(messageTitle, messageBody, btn0Text, btn1Text, OnActionConfirm);

        while (ActionVerification == VerificationResults.Unknown)
        {
            yield return HelperFunctions.waitForEndOfFrame;
        }

        if (ActionVerification == VerificationResults.Success)
        {
            yield return StartCoroutine(OnConfirm);
        }

        IsBusy = false;
        GWMenuSystem.DisableSettingsMenu = false;
    }

    public void PromoteUser()
    {
        if (Promote.Disabled)
        {
            MessageDialog.ShowMessage("[PROMOTE]", PromoteDisabledMessage);
            return;
        }

        // Room is checked again at press time; if the rank has filled since the buttons were set,
        // nothing happens and no message appears.
        if (GuildData.CanPromoteToRank(GuildUserData.GuildRank - 1))
        {
            GWGameState.Inst.StartCoroutine(ConfirmGuildAction("[PROMOTE]", "[GUILD_PROMOTE_CONFIRMATION]", "[NO]", "[PROMOTE]", PromoteUserCoroutine()));
        }
    }

    private IEnumerator PromoteUserCoroutine()
    {
        GWGuildPromoteUserLoader loader = GWLoaderMgr.Inst.GetLoader(typeof(GWGuildPromoteUserLoader)) as GWGuildPromoteUserLoader;
        // Read when the coroutine runs, which is after confirmation, so it uses the member's rank
        // at that moment.
        loader.NextRank = GuildUserData.GuildRank - 1;
        loader.Name = GuildUserData.NameCode;

        yield return DoWithLoadingScreen(loader.Load());
        if (loader.ActionSucceeded)
            MessageDialog.ShowMessage("[PROMOTE]", "[USER_WAS_PROMOTED]");

        // One frame passes before the buttons are rebuilt from the roster.
        yield return HelperFunctions.waitForEndOfFrame;

        UpdateGuildButtonText(GuildUserData);
    }

    public void DemoteUser()
    {
        if (Demote.Disabled)
        {
            MessageDialog.ShowMessage("[DEMOTE]", DemoteDisabledMessage);
            return;
        }

        if (GuildData.CanPromoteToRank(GuildUserData.GuildRank + 1))
        {
            GWGameState.Inst.StartCoroutine(ConfirmGuildAction("[DEMOTE]", "[GUILD_DEMOTE_CONFIRMATION]", "[NO]", "[DEMOTE]", DemoteUserCoroutine()));
        }
    }

    private IEnumerator DemoteUserCoroutine()
    {
        GWGuildDemoteUserLoader loader = GWLoaderMgr.Inst.GetLoader(typeof(GWGuildDemoteUserLoader)) as GWGuildDemoteUserLoader;
        loader.NextRank = GuildUserData.GuildRank + 1;
        loader.Name = GuildUserData.NameCode;

        yield return DoWithLoadingScreen(loader.Load());
        if (loader.ActionSucceeded)
            MessageDialog.ShowMessage("[DEMOTE]", "[USER_WAS_DEMOTED]");

        yield return HelperFunctions.waitForEndOfFrame;

        UpdateGuildButtonText(GuildUserData);
    }

    public void KickUser()
    {
        if (Kick.Disabled)
        {
            MessageDialog.ShowMessage("[KICK]", KickDisabledMessage);
            return;
        }

        GWGameState.Inst.StartCoroutine(ConfirmGuildAction("[KICK]", "[REALLY_KICK_MEMBER]", "[NO]", "[KICK]", KickUserCoroutine()));
    }

    private IEnumerator KickUserCoroutine()
    {
        GWGuildKickUserLoader loader = GWLoaderMgr.Inst.GetLoader(typeof(GWGuildKickUserLoader)) as GWGuildKickUserLoader;
        loader.Name = GuildUserData.NameCode;

        // The roster tab is notified whether or not the kick succeeded, and this menu is popped
        // either way.
        yield return DoWithLoadingScreen(loader.Load());
        
        GuildMenu guildMenu = MenuSystem.FindMenuByType<GuildMenu>();
        if (guildMenu != null)
        {
            GuildMenuTabRoster rosterTab = guildMenu.ActivePanel as GuildMenuTabRoster;
            if (rosterTab != null)
            {
                rosterTab.OnUserKicked();
            }
        }

        if (loader.ActionSucceeded)
            MessageDialog.ShowMessage("[USER_KICKED]", "[USER_WAS_KICKED_FROM_GUILD]");

        MenuSystem.PopActiveMenu(true);
    }

    public void GiftUser()
    {
        if (Gift.Disabled)
        {
            MessageDialog.ShowMessage("[GIFT]", GiftDisabledMessage);
            return;
        }
        else
        {
            GWGameState.Inst.StartCoroutine(ConfirmGuildAction("[GIFT]", LocalizationMgr.GetText("[REALLY_GIFT_MEMBER]"), "[NO]", "[YES]", GiftUserCoroutine()));
        }
    }

    private IEnumerator GiftUserCoroutine()
    {
        GWGiftUserLoader loader = GWGiftUserLoader.Inst;
        loader.NameCode = GuildUserData.NameCode;
        loader.DesiredGiftType = GiftType.GuildBase;
        yield return DoWithLoadingScreen(loader.Load());

        if (loader.ActionSucceeded)
            MessageDialog.ShowMessage("[GIFT]", "[GIFT_SENT]");

        // Refreshes the gift count and button state after the request, whatever its outcome.
        UpdateGuildButtonText(GuildUserData);
    }

    void OnActionConfirm(int results)
    {
        // Button 1 carries the action label (button 0 is "[NO]"), so only 1 confirms; any other
        // value ends the wait in ConfirmGuildAction as Fail.
        ActionVerification = results == 1 ? VerificationResults.Success : VerificationResults.Fail;
    }

    public override void ShowReportPlayerDialog()
    {
        // Uses the roster record because HeroProfileData is never loaded on this menu's path.
        ReportDialog.ShowReportPlayerDialog(GuildUserData.Name, GuildUserData.NameCode, null, MenuSystem, (results) =>
        {
            if (results == 1)
            {
                MessageDialog.ShowMessage("[THANK_YOU]", "[THANK_YOU_FOR_YOUR_REPORT]", "[OK]", null, null, null, null, MenuSystem);
            }
        });
    }

    protected override IEnumerator ViewPlayerProfileAsync()
    {
        yield return MenuSystem.PopActiveMenu(true);
        // Launches by member Id, since no loaded profile object exists here.
        GWMenuSuperSystem.Inst.LaunchHeroProfileMenu(GuildUserData.Id, null, DidComeFromChatMenu);
    }

}
