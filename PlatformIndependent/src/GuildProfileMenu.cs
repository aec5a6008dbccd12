using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GuildProfileMenu : GWMenu
{
    /// <summary>
    /// Specialized data class for handling generic dialog data
    /// </summary>
    public class LayoutData
    {
        /// <summary>
        /// Enumeration of the different special dialog types
        /// </summary>
        public enum DialogTypes
        {
            Generic,
            News,
            Input,
            Callout,
        }

        /// <summary>
        /// Delegate handling the behaviour when the player presses the help button
        /// </summary>
        public delegate void HelpButtonDelegate();

        public DialogTypes DialogType;
        public Texture Texture;
        public string Title;
        public string Message;
        public string TopMessage;
        public string Countdown;
        public string BottomMessage;
        public string Button0;
        public int InputFieldLength = 600;
        public int InputFieldCharacterLimit = 255;
        public string DefaultInputText = string.Empty;
        public UIInput.Validation InputValidationType = UIInput.Validation.None;
        public AssetBundleLink? BackgroundLink;
        public AssetBundleLink? CalloutLink;
        
        public List<GWButtonCurrency.RewardCost> CurrencyCost;
        public List<DropDownOptionsMenu.Option> DropDownOptions;
        public HelpButtonDelegate DropDownHelpButtonDelegate;

        /// <summary>
        /// Constructor for an empty data instance
        /// </summary>
        public LayoutData()
        {
        }

        /// <summary>
        /// Constructor for creating a specific data instance to show a kingdom background with a kingdom character on top
        /// </summary>
        /// <param name="backgroundKingdomId">kingdom id to use for the actual background of the dialog</param>
        /// <param name="characterFilebase">filebase for the character to appear on top of the dialog</param>
        /// <param name="characterFilePath">filepath for the character to appear on top of the dialog</param>
        public LayoutData(int backgroundKingdomId, string characterFilebase, string characterFilePath)
        {
            var backgroundKingdom = KingdomDataMgr.Inst.GetKingdomData(backgroundKingdomId);
            // An unknown kingdom id falls back to an empty filebase instead of throwing.
            var backgroundKingdomFilebase = (backgroundKingdom != null) ? backgroundKingdom.FileBase : string.Empty;

            CalloutLink = new AssetBundleLink(characterFilePath, characterFilebase);
            BackgroundLink = new AssetBundleLink(HelperFunctions.GetBackgroundTextureFilePath(backgroundKingdomFilebase), backgroundKingdomFilebase);

            //this is setup for callout background style
            DialogType = DialogTypes.Callout;
            
        }
    }
    
    public class InitData : GWMenuData
    {
        public GuildData GuildProfileData;
        public GuildWarsDataClass GuildWarsData;

        public InitData(GuildData guildData, GuildWarsDataClass guildWarsData)
        {
            GuildProfileData = guildData;
            GuildWarsData = guildWarsData;
        }
    }

    #region Enumerations
    public enum ProfileTabs
    {
        Stats,
        PvP,
        Underworld,
        /// <summary>
        /// Count is the number of tabs, not a tab.
        /// </summary>
        Count
    }

    #endregion

    [HideInInspector]
    public ProfileTabs ActiveTab = ProfileTabs.Stats;
    public ProfileTabs InitialTab = ProfileTabs.Stats;

    /// <summary>
    /// the fully customized title
    /// </summary>
    public UILabel MenuTitle;

    public UIWidget BackgroundGroup;
    public UITexture Blocker;
    public UISprite BackgroundSprite;
    public UITexture BackgroundTexture;
    public UITexture ForegroundImageTexture;
    public UIWidget CutoutWidget;
    public Transform ShieldHolder;

    public float fadeDelay;
    public float fadeSpeed;

    protected bool AllowInput;

    public UILabel GuildName;
    public UILabel Description;
    public UILabel GuildLevel;
    public UILabel MemberCount;
    public UILabel Trophies;
    public UILabel TrophyRank;
    public UILabel GuildWarsRank;
    public UILabel GoldWeeklyRequirement;
    public UILabel SealsWeeklyRequirement;
    public UILabel TrophyWeeklyRequirement;
    public UILabel LevelRequirement;
    public Color CountsColour = Color.yellow;
    public GWButton JoinButton;

    public bool DidComeFromChatMenu { get; set; }

    /// <summary>
    /// track if we are requesting data for profiles, to block input
    /// </summary>
    private bool requestingProfileData = false;

    /// <summary>
    /// track if a dialog box is active
    /// </summary>
    private GameObject activeGuildInvite = null;

    /// <summary>
    /// watch if we should block input
    /// </summary>
    private bool blockInput = false;

    /// <summary>
    /// Reference to the guild profile that we are looking at
    /// </summary>
    private GuildData GuildProfileData;

    /// <summary>
    /// Reference to the guild wars data of the guild
    /// </summary>
    private GuildWarsDataClass GuildWarsData;

    /// <summary>
    /// reference to the menus guild shield
    /// </summary>
    private Shield GuildShield;

    /// <summary>
    /// Asset bundle link of the user's home kingdom background
    /// </summary>
    private AssetBundleLink UserHomeKingdomBundleLink;


    #region Menu Events
    /// <summary>
    /// This static is shared by every instance of the menu.
    /// </summary>
    public static bool CanFightOpponent = true;

    /// <summary>
    /// Provides the data for the menu to populate itself
    /// </summary>
    /// <param name="menuData">Menu data with information we need to answer a guild invite</param>
    public override void InitialiseMenuData(GWMenuData menuData)
    {
        // A direct cast throws on the wrong data type rather than yielding null; only a null
        // menuData reaches the null check.
        var data = (GuildProfileMenu.InitData)menuData;
        if (data != null)
        {
            GuildProfileData = data.GuildProfileData;
            GuildWarsData = data.GuildWarsData;
        }
    }


    /// <summary>
    /// Called when a menu has been added to the top of the stack
    /// </summary>
    public override void OnPush()
    {
        DidComeFromChatMenu = false;
        // Setup runs as a coroutine and calls base.OnPush itself, so this override deliberately
        // skips the base call.
        StartCoroutine(SetupGuildInfo());
    }

    public override void OnEnter()
    {
        base.OnEnter();

        // Chat is disabled while this menu is active and re-enabled in OnExit.
        GWMenuSystem.DisableChatMenu = true;

        if (DidComeFromChatMenu)
            GWMenuSuperSystem.Inst.ChatMenu.OnDeactivated();

        //if the player is already in a guild, dont show the join button
        JoinButton.gameObject.SetActive(GWGameState.Inst.UserData.IsInGuild == false && GuildProfileData != null && GWGameState.Inst.UserData.Level >= GuildProfileData.PlayerLevelRequirement);
    }

    public override void OnExit()
    {
        base.OnExit();

        GWMenuSystem.DisableChatMenu = false;
    }

    /// <summary>
    /// Called when a menu is popped off the manager, and will render the top menu
    /// </summary>
    public override void OnPop()
    {
        base.OnPop();

        //return the guild shield in the UI back into its pool
        GuildShieldMgr.ReturnShieldToPool(GuildShield);
        GuildShield = null;

        if (DidComeFromChatMenu)
            GWMenuSuperSystem.Inst.ChatMenu.OnActivated();

    }

    /// <summary>
    /// Event that's executed when the player presses A/Enter button
    /// </summary>
    /// <param name="controllerEvent"></param>
    public override void OnConfirmButtonEvent(ControllerEvent controllerEvent)
    {
        base.OnConfirmButtonEvent(controllerEvent);
    }

    /// <summary>
    /// Controller event processed by the menu that either handles it or passes it 
    /// down to the currently selected element to handle
    /// </summary>
    /// <param name="controllerEvent">Controller event to handle or pass to the selected element</param>
    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // activeGuildInvite converts implicitly to bool through Unity's object test, so a
        // destroyed invite counts as absent.
        if (InputBlocked || activeGuildInvite ||  requestingProfileData || blockInput)
        {
            return true;
        }

        if (controllerEvent.IsPressedEvent)
        {
            // The back button is handled here so it still works when the selected element would
            // take the event.
            if (controllerEvent.IsBackButton)
            {
                OnBackButtonEvent(controllerEvent);
                return true;
            }
        }

        return base.OnControllerEvent(controllerEvent);
    }

    #endregion

    #region begin setup and initialization
    /// <summary>
    /// Animates backgrounds and widgets open
    /// </summary>
    /// <returns></returns>
    protected virtual IEnumerator AnimateMenuOpen(float duration = 0.5f)
    {
        AllowInput = false;

        //Make them sliding backgrounds initially invisible.
        if (BackgroundTexture != null) this.BackgroundTexture.alpha = 0;
        if (BackgroundGroup != null) this.BackgroundGroup.alpha = 0;
        if (BackgroundSprite != null) this.BackgroundSprite.alpha = 0;

        //wait until the profile data request has finished
        while (requestingProfileData)
        {
            yield return null;
        }
        // The shield is redrawn only after the backdrop cutout has finished, so it is drawn over
        // the loaded art.
        GuildShield.ForceRedrawShield();

        // The sprite starts with a y scale of zero and grows to full height during the scale
        // tween.
        BackgroundSprite.cachedTransform.localScale = new Vector3(1f, 0f);

        //scale up setting it to 1
        HelperFunctions.ScaleTransform(BackgroundSprite.cachedTransform, 1f, duration, -1f, iTween.EaseType.easeInExpo, null);

        // The fades run in sequence; with the default duration of 0.5 the sprite fades in over
        // 0.375 seconds.
        yield return HelperFunctions.FadeWidget(BackgroundSprite, BackgroundSprite.alpha, 1, duration * 0.75f);
        yield return HelperFunctions.FadeWidget(BackgroundGroup, 0, 1, fadeSpeed);

        //Small delay before allowing user input.
        yield return HelperFunctions.WaitQuarterSecond;

        AllowInput = true;
       
    }

    /// <summary>
    /// Setup guild specific parts of the UI, and start loading in data.
    /// </summary>
    IEnumerator SetupGuildInfo()
    {
        // Stops a second setup from starting while an earlier one is still loading.
        if (requestingProfileData)
            yield break;

        // base.OnPush is called here because OnPush replaces it with this coroutine.
        base.OnPush();

        //Set the illustration based on the guild's backdrop
        var GuildBackgroundFileBase = GuildProfileData.BackdropNameSafe;
        var GuildBackgroundFilePath = HelperFunctions.GetBackgroundTextureFilePath(GuildBackgroundFileBase);

        //lock until the backdrop has loaded; a backdrop missing from the assets never calls back
        requestingProfileData = GWTextureManager.Inst.FindEntry(GuildBackgroundFilePath) != null;

        // requestingProfileData is cleared only in the nested cutout callback, so AnimateMenuOpen
        // waits for the backdrop to finish.
        GWTextureManager.Inst.LoadTexture(GuildBackgroundFilePath, null, null, OnComplete: new System.Action(() =>
        {
            HelperFunctions.SetTextureCutout(new UITexture[] { ForegroundImageTexture }, Blocker, GuildBackgroundFilePath, GuildBackgroundFileBase, true, new System.Action(() =>
            {
                //unlock
                requestingProfileData = false;
            }));
        }));

        //fetch the guild shield if we need one
        if (GuildShield == null)
            GuildShield = GuildShieldMgr.Inst.GetGuildShieldFromStack(ShieldHolder);

        GuildShield.Init(GuildProfileData);

        GuildName.text = GuildProfileData.Name;

        Description.TextId(GuildProfileData.GetRecruitmentMessage());

        GuildLevel.TextId("[LEVEL_NUMBER]", HelperFunctions.LocalizeInt(GuildProfileData.Level));

        SetRequirementLabelText(GoldWeeklyRequirement, GuildProfileData.WeeklyGoldRequirement);
        SetRequirementLabelText(SealsWeeklyRequirement, GuildProfileData.WeeklySealRequirement);
        SetRequirementLabelText(TrophyWeeklyRequirement, GuildProfileData.WeeklyTrophyRequirement);
        SetRequirementLabelText(LevelRequirement, GuildProfileData.PlayerLevelRequirement);

        Trophies.text = HelperFunctions.LocalizeInt(GuildProfileData.Trophies);
        TrophyRank.text = HelperFunctions.LocalizeInt(GuildProfileData.LeagueData.Rank);
        // Guild wars data is optional, so its rank shows a not-available text when it is missing.
        if(GuildWarsData != null && GuildWarsData.GuildWarsData != null) {
            GuildWarsRank.text = HelperFunctions.LocalizeInt(GuildWarsData.GuildWarsData.Rank);
        }
        else
        {
            GuildWarsRank.TextId("[N_A]");
        }

        // Shown as "current/max", for example 12/30.
        MemberCount.text = string.Format("{0}/{1}", GuildProfileData.TotalMembers, GuildProfileData.MembersMax);

        // Runs on the game state object so the animation keeps going whatever happens to this
        // menu's own coroutines.
        GWGameState.Inst.StartCoroutine(AnimateMenuOpen());
    }


    /// <summary>
    /// Updates the user specific data
    /// </summary>
    /// <returns></returns>
    IEnumerator UpdateProfileData(GWUserData userData)
    {   
        if (userData == null)
            yield break;

        //we want to do a few things at once, so we'll track them and yield till they're all done
        List<UnityEngine.Coroutine> runningCoroutines = new List<UnityEngine.Coroutine>();

        // Sets our background to the user's home kingdom if it is known
        KingdomData userHomeKingdom = KingdomDataMgr.Inst.GetKingdomData(userData.HomeKingdomId);
        if (userHomeKingdom != null)
        {
            // Stores the asset bundle link for the user's background
            UserHomeKingdomBundleLink = new AssetBundleLink(HelperFunctions.GetBackgroundTextureFilePath(userHomeKingdom.FileBase), userHomeKingdom.FileBase);

            //set the background to that user's home kingdom
            runningCoroutines.Add(GWTextureManager.Inst.LoadTexture(UserHomeKingdomBundleLink.FileName, null, null, OnComplete: new System.Action(() =>
            {
                HelperFunctions.SetTextureCutout(new UITexture[] { BackgroundTexture }, CutoutWidget, UserHomeKingdomBundleLink.FileName, UserHomeKingdomBundleLink.FileBase, true, null);
            })));
            
            //Check our KingdomParticleEffectMgr for a particle effect associated with that user's home kingdom
            KingdomParticleEffect kingdomParticleEffect = KingdomParticleEffectMgr.Inst.GetKingdomParticleEffect(UserHomeKingdomBundleLink.FileBase);

            // Not every kingdom has a particle effect; kingdoms without one only get the
            // background.
            if (kingdomParticleEffect != null)
            {
                //Spawn in particle gameobject prefab into the background sprite
                KingdomParticleEffect kingdomPE = BackgroundTexture.gameObject.InstantiateChild<KingdomParticleEffect>(kingdomParticleEffect);

                //Call Init function to start the particle effect which places it in the correct depth
                runningCoroutines.Add(kingdomPE.Init(BackgroundTexture, -1));
            }
        }

        // Displays the player's name above their profile
        MenuTitle.text = userData.Name;

        //wait till all background loads are done. Not necessary, but nice just for queueing
        for (int i = 0; i < runningCoroutines.Count; ++i)
        {
            // Each load is yielded in turn; because they all started earlier, the total wait is
            // about as long as the slowest one.
            yield return runningCoroutines[i];
        }
        runningCoroutines.Clear();
    }

    private string GetProfileTitle(string characterName, int level)
    {
        string title = string.Empty;

        //determine which profile title to use
        int typeIndex = 0;
        // Level thresholds: 100 and above use title 3, 50 to 99 use 2, 10 to 49 use 1, and below
        // 10 use 0.
        if (100 <= level)
            typeIndex = 3;
        else if (50 <= level)
            typeIndex = 2;
        else if (10 <= level)
            typeIndex = 1;

        //get the appropriate profile title
        title = LocalizationMgr.GetText("[PROFILE_HEADING_" + typeIndex.ToString() + "]", characterName);

        return title;
    }

    /// <summary>
    /// Constructs a basic description for GuildProfileMenu 
    /// </summary>
    /// <returns></returns>
    private string GetDescription(GWUserData userData)
    {
        string description = string.Empty;
        string guildName = userData.GuildName;
        string timePeriodString;

        //add guild info if the player is in one
        if (!string.IsNullOrEmpty(guildName) && guildName != "none")
        {
            // A missing join time falls back to 0.
            description += LocalizationMgr.GetText("[MEMBER_OF_GUILD]", guildName, HelperFunctions.UTCTimeToShortTimePeriodString(userData.GuildJoinTime ?? 0)) + " ";
        }

        //add when/where the player was last seen 
        if (userData.LastPlayed > 0)
        {
            timePeriodString = HelperFunctions.UTCTimeToShortTimePeriodString(userData.LastPlayed);
            var lastKingdom = KingdomDataMgr.Inst.GetKingdomData(userData.CurrentKingdomId);
            if (lastKingdom != null)
                description += LocalizationMgr.GetText("[LAST_SEEN_IN]", timePeriodString, LocalizationMgr.GetText(lastKingdom.Name)) + " ";
        }

        return description;
    }

    /// <summary>
    /// Attempts to join the guild
    /// </summary>
    public void JoinGuild()
    {
        // Uses the super system's loading screen, so the join runs independently of this menu.
        GWMenuSuperSystem.Inst.DoWithLoadingScreen(GWJoinGuildLoader.TryJoinGuild(GuildProfileData.Id));
    }
    #endregion

    #region Helpers

    protected void SetRequirementLabelText(UILabel label, int requirementValue)
    {
        if (label == null)
            return;

        // A requirement of zero or less is shown as none rather than as a number.
        label.TextId(requirementValue <= 0 ? "[NONE]" : HelperFunctions.LocalizeInt(requirementValue));
    }
    #endregion
}
