/*
 * Displays another player's profile so the viewer can honor them. When the menu is pushed, it
 * requests the profile for the ids given in InitialiseMenuData, refuses to show it if either
 * player has blocked the other, then fills the avatar, portrait, home-kingdom background and one
 * button per honor type before fading in. Honor buttons send the request through GWGameState and
 * then call UpdateHonorDisplay, which decides whether the buttons are enabled and marks an honor
 * already given. Subclasses can override the request, refresh, honor, report and view-profile
 * steps to supply data from elsewhere.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class ProfileHonorMenu : GWMenu
{
    public UIWidget BackgroundGroup;

    public Transform HeroAvatarAnchor;
    public GameObject AvatarPrefab;
    public UITexture BackgroundTexture;
    public UIWidget CutoutWidget;
    public UILabel MenuTitle;
    protected Avatar avatar;
    public GWButton ViewProfileBtn;
    public GWButton ReportBtn;

    public GWButton[] HonorBtns;
    public UITexture[] HonorIcons;
    public UILabel HonorRemaining;
    public ChatPortrait PlayerPortrait;

    private GWUserData HeroProfileData;
    /// <summary>
    /// Set while RequestHeroProfile runs.
    /// </summary>
    private bool requestingProfileData;

    public float AvatarScale = 2.5f;
    public GameObject PlayerHonoredPrefab;
    protected GameObject PlayerHonoredObject;

    /// <summary>
    /// Set by InitialiseMenuData and stays unset if that cast fails.
    /// </summary>
    protected ProfileMenu.IDs UserIDs;
    protected AssetBundleLink UserHomeKingdomBundleLink;

    public bool DidComeFromChatMenu
    { get; set; }

    public override void InitialiseMenuData(GWMenuData menuData)
    {
        try
        {
            // An explicit cast throws if menuData is not ProfileMenu.IDs; the catch logs the
            // problem and reports it.
            UserIDs = (ProfileMenu.IDs)menuData;
        }
        catch (Exception e)
        {
            Debug.LogError("Profile Menu initialise menu data exception: " + e.Message);
            Port.GoWUtilities.SendError(e);
        }
    }

    /// <summary>
    /// base.OnPush is not called here; RequestHeroProfile calls it only after the profile is shown,
    /// so it never runs on the failure or blocked paths.
    /// </summary>
    public override void OnPush()
    {
        StartCoroutine(RequestHeroProfile());
    }

    public override void OnEnter()
    {
        base.OnEnter();
        GWMenuSystem.DisableChatMenu = true;
    }

    public override void OnExit()
    {
        base.OnExit();
        GWMenuSystem.DisableChatMenu = false;
    }

    protected virtual IEnumerator RequestHeroProfile()
    {
        // Guards against overlapping requests. The flag is cleared on every exit path, including
        // the block checks.
        if (requestingProfileData)
            yield break;

        BackgroundGroup.alpha = 0.0f;
        requestingProfileData = true;

        GWGetHeroProfileLoader heroProfileLoader = GWLoaderMgr.Inst.GetLoader(typeof(GWGetHeroProfileLoader)) as GWGetHeroProfileLoader;
        heroProfileLoader.userID = UserIDs.UserID;

        yield return DoWithLoadingScreen(heroProfileLoader.Load());

        if (heroProfileLoader.ProfileData != null)
        {
            HeroProfileData = heroProfileLoader.ProfileData;

            // Being blocked by the target is reported as "player not found", and pressing OK
            // closes the menu.
            if (GWGameState.Inst.UserData.IsUserBlockedBy(HeroProfileData.Id))
            {
                MessageDialog.ShowMessage("[ERROR]", "[ERROR_COULD_NOT_FIND_PLAYER]", "[OK]", null, results =>
                {
                    OnBackButtonEvent(new ControllerEvent { Button = GameController.Buttons.East });
                }, null, null, MenuSystem);
                requestingProfileData = false;
                yield break;
            }

            if (GWGameState.Inst.UserData.IsUserBlocked(HeroProfileData.Id))
            {
                MessageDialog.ShowMessage("[PLAYER_BLOCKED]", "[PROFILE_BLOCK_ERROR]", "[OK]", null, results =>
                {
                    OnBackButtonEvent(new ControllerEvent { Button = GameController.Buttons.East });
                }, null, null, MenuSystem);
                requestingProfileData = false;
                yield break;
            }

            yield return StartCoroutine(UpdateProfileData(HeroProfileData));
            base.OnPush();
            yield return HelperFunctions.FadeWidget(BackgroundGroup, 0, 1f, 0.25f, -1f);
        }
        else
        {
            // No profile data closes the menu at once.
            OnBackButtonEvent(new ControllerEvent { Button = GameController.Buttons.East });
        }

        requestingProfileData = false;
    }

    protected virtual IEnumerator UpdateProfileData(GWUserData userData)
    {
        if (userData == null)
        {
            yield break;
        }

        if (null == avatar)
        {
            GameObject avatarGo = this.gameObject.InstantiateChildGameObject(AvatarPrefab);
            avatar = avatarGo.GetComponent<Avatar>();
        }
        avatar.Init(userData, HeroAvatarAnchor, 0, 0, AvatarScale);

        PlayerPortrait.SetData(userData);

        List<Coroutine> runningCoroutines = new List<Coroutine>();
        KingdomData userHomeKingdom = KingdomDataMgr.Inst.GetKingdomData(userData.HomeKingdomId);
        if (userHomeKingdom != null)
        {
            UserHomeKingdomBundleLink = new AssetBundleLink(HelperFunctions.GetBackgroundTextureFilePath(userHomeKingdom.FileBase), userHomeKingdom.FileBase);

            runningCoroutines.Add(GWTextureManager.Inst.LoadTexture(UserHomeKingdomBundleLink.FileName, null, null, false, false, default(Rect), new Action(() =>
            {
                HelperFunctions.SetTextureCutout(new UITexture[] { BackgroundTexture }, CutoutWidget, UserHomeKingdomBundleLink.FileName, UserHomeKingdomBundleLink.FileBase);
            }), true));
        }

        MenuTitle.text = userData.Name;

        // Button i is bound to HonorType i, so HonorIcons must be at least as long as HonorBtns.
        for (int i = 0; i < HonorBtns.Length; i++)
        {
            SetHonorBtnData(HonorBtns[i], HonorIcons[i], (HonorType)i);
        }

        UpdateHonorDisplay(userData.Id);

        for (int i = 0; i < runningCoroutines.Count; i++)
        {
            yield return runningCoroutines[i];
        }
        runningCoroutines.Clear();
    }

    protected void SetHonorBtnData(GWButton btn, UITexture textureIcon, HonorType honorType)
    {
        btn.Label.text = RewardTypeHelperFunctions.GetTextFromType(RewardType.PlayerHonor, 1, (int)honorType);
        IconTextureHelper.SetTextureFromType(RewardType.PlayerHonor, (int)honorType, textureIcon, new IconTextureOptions { FitInWidget = true, TrimEmptyEdges = true });
        // Set replaces any earlier click handler, so repeated refreshes do not stack honor
        // requests.
        EventDelegate.Set(btn.OnClick, new EventDelegate.Callback(() =>
        {
            HonorPlayer(honorType);
        }));
    }

    /// <summary>
    /// Buttons are enabled only if the viewer has honor left, has not recently honored this user
    /// and is not viewing themselves. For a recently honored user, the stored honor index picks the
    /// button that gets the marker; an out-of-range index shows no marker.
    /// </summary>
    protected void UpdateHonorDisplay(string userId, bool animateHonor = false)
    {
        HonorRemaining.TextId("[N_OF_REMAINING]", GWGameState.Inst.UserData.HonorToAward, GWGameState.Inst.EconomyModel.MaxStoredHonor);
        bool enabledButtons = GWGameState.Inst.UserData.HonorToAward > 0 && !GWGameState.Inst.UserData.RecentlyHonoredPlayers.ContainsKey(userId) && GWGameState.Inst.UserData.Id != userId;
        for (int i = 0; i < HonorBtns.Length; i++)
        {
            HonorBtns[i].Disabled = !enabledButtons;
        }

        if (GWGameState.Inst.UserData.RecentlyHonoredPlayers.ContainsKey(userId))
        {
            int honorIndex = GWGameState.Inst.UserData.RecentlyHonoredPlayers[userId];
            if (honorIndex < 0 || honorIndex >= HonorBtns.Length)
            {
                return;
            }

            if (PlayerHonoredObject == null)
            {
                // The marker is created once and re-parented on later calls.
                PlayerHonoredObject = this.gameObject.InstantiateChildGameObject(PlayerHonoredPrefab);
            }

            PlayerHonoredObject.transform.SetParent(HonorBtns[honorIndex].transform);

            // Positioned at end of frame from the disabled background's size: for width 200 and
            // height 100, the local position is (-160, 10).
            HelperFunctions.DoActionAtEndOfFrame(() =>
            {
                UISprite specBackground = HonorBtns[honorIndex].DisabledBackground;
                PlayerHonoredObject.transform.localPosition = new Vector3(-specBackground.width + 40, specBackground.height / 2f - 40f);

                // Only a fresh honor plays the sound and bounces the marker up from zero scale.
                if (animateHonor)
                {
                    PlaySound("FX/dingding.mp3");
                    PlayerHonoredObject.transform.localScale = Vector3.zero;
                    HelperFunctions.ScaleTransform(PlayerHonoredObject.transform, 1f, 0.5f, -1, iTween.EaseType.easeInBounce);
                }
            });
        }
    }

    public virtual void ShowReportPlayerDialog()
    {
        ReportDialog.ShowReportPlayerDialog(HeroProfileData.Name, HeroProfileData.NameCode, null, MenuSystem, (results) =>
        {
            if (results == 1)
            {
                MessageDialog.ShowMessage("[THANK_YOU]", "[THANK_YOU_FOR_YOUR_REPORT]", "[OK]", null, null, null, null, MenuSystem);
            }
        });
    }

    public void ViewPlayerProfile()
    {
        // Started on MenuSystem because the coroutine pops this menu before it launches the full
        // profile.
        MenuSystem.StartCoroutine(ViewPlayerProfileAsync());
    }

    protected virtual IEnumerator ViewPlayerProfileAsync()
    {
        yield return MenuSystem.PopActiveMenu(true);
        GWMenuSuperSystem.Inst.LaunchHeroProfileMenu(HeroProfileData, null, DidComeFromChatMenu);
    }

    protected Coroutine HonorPlayer(HonorType honorType)
    {
        // Runs on GWGameState, so the request keeps going after this menu closes.
        return GWGameState.Inst.StartCoroutine(HonorPlayerAsync(honorType));
    }

    protected virtual IEnumerator HonorPlayerAsync(HonorType honorType)
    {
        yield return DoWithLoadingScreen(GWHonorPlayerLoader.DoRequest(HeroProfileData.Id, honorType, HeroProfileData.NameCode));

        if (GWHonorPlayerLoader.Inst.GetFailed())
        {
            CloseMenu();
            yield break;
        }

        UpdateHonorDisplay(HeroProfileData.Id, true);
    }
}
