/*
 * Shows the player's PvP rank result after a match: old and new rank icons, score, guild league
 * standing, a highlighted troop's stats and badge, and a button to honor the opponent. SetData
 * must run first, because it copies RankData from global game state and every later method reads
 * it. SetData fills the widgets, sets up the honor button and runs the achievement and trophy
 * checks. Animate then drives the Animator from the rank change. InputBlocked merges the base
 * block with the screenshot and closing flags, and gates controller events, closing and
 * screenshots.
 */
using UnityEngine;
using System;
using System.Collections;

public class PvPRankMenu : GWMenu
{
    #region Enums and Structs
    [Serializable]
    public struct PvPAnimationVariables
    {
        /// <summary>
        /// Receives the RankDifference integer, the HasHighlightTroop bool and the Open and Reset
        /// triggers from Animate and ReplayAnimations.
        /// </summary>
        public Animator MenuAnimator;
    }
    #endregion

    #region Properties
    /// <summary>
    /// Reads the global user data on every access instead of caching it, so it always reflects the
    /// current GWGameState instance.
    /// </summary>
    GWUserData UserData
    {
        get
        {
            return GWGameState.Inst.UserData;
        }
    }

    /// <summary>
    /// Set true when TakeScreenshotAsync begins and back to false only at the very end of
    /// EndScreenshotMode, so input stays blocked through both fades.
    /// </summary>
    public bool IsTakingScreenshot
    {
        get;
        private set;
    }

    /// <summary>
    /// True only during the 0.2 second fade in CloseUI, so a second close or a screenshot cannot
    /// start while the menu is leaving.
    /// </summary>
    public bool IsClosing
    {
        get;
        private set;
    }

    public override bool InputBlocked
    {
        get { return base.InputBlocked || IsTakingScreenshot || IsClosing; }
    }

    /// <summary>
    /// Null when the match had no highlighted troop; Animate and PlayTroopSound both check for that
    /// case.
    /// </summary>
    public PuzzleTroop.TroopStatDataBundle HighlightedTroop
    {
        get;
        private set;
    }
    #endregion

    #region Public Vars
    [Header("Rank Header")]
    public PvPAnimationVariables AnimationVariables;

    [Header("Player Header")]
    public ChatPortrait PlayerPortrait;
    public UILabel PlayerName;
    public UILabel PlayerChatTitle;

    public Transform GuildShieldHolder;
    public UILabel GuildName;
    public UILabel GuildRankTitle;
    /// <summary>
    /// Taken from the shield pool the first time a guild is shown, reused on later SetDisplayValues
    /// calls, and handed back to the pool in CloseUI.
    /// </summary>
    Shield GuildShield;

    [Header("Rank Box")]
    public UIWidget RankGroup;
    public UITexture OldRankIcon;
    public UITexture NewRankIcon;
    public UISprite RankFxRing; // an extra spinning ring that plays behind the rank icons
    public UILabel RankTitle;
    public UITexture GuildRankIcon;
    public UILabel GuildRank;
    public UILabel GuildTrophies;
    public UIWidget GuildPanel;
    public UILabel PvPScoreTotal;

    [Header("Highlighted Troop")]
    public UILabel TroopName;
    public UILabel TroopSkullDamageLabel;
    public UILabel TroopSpellDamageLabel;
    public UILabel TroopDamageTakenLabel;
    public UITexture TroopBadgeIcon;
    public UILabel TroopBadgeNameLabel;
    public UILabel TroopBadgeDescLabel;
    public UITexture TroopImage;
    public GameObject HighlightedTroopPanel;

    [Header("Navigation")]
    public UIWidget NavGroup;
    public GWButton CloseBtn;

    [Header("Honor")]
    public UILabel HonorRemaining;
    public GWButton HonorBtn;
    public UITexture HonorTexture;
    public UILabel HonorPlayerNameQuestion;
    public GameObject PlayerHonoredHeart;

    [Header("Screenshot")]
    public GWButton ScreenshotButton; // button users use to initiate screenshots
    public UIWidget ScreenshotGroup; // object representing all widgets that should only be shown in screenshot mode
    public UIWidget ScreenshotHelpGroup; // object representing all help widgets that show up when in screenshot mode
    public GWSizer ScreenshotHelpSizer;

    // Store a variable to control whether screenshot taking should occur via a unique coroutine or not
    Coroutine TakeScreenshotCoroutine;
    #endregion

    #region Private Vars
    /// <summary>
    /// Stays unassigned until SetData copies it from GWGameState, so Animate, the sound methods and
    /// the heading methods must not run before SetData.
    /// </summary>
    public RankData RankData;
    #endregion

    #region Unity Lifecycle
    // Use this for initialization
    void Start()
    {
        //Clear pvp highlighted troop widget.
        HighlightedTroopPanel.SetActive( false );

        // Clear data that SetData doesn't set.
        NavGroup.cachedGameObject.SetActive( false );
        RankGroup.gameObject.SetActive( false );
    }
    #endregion

    #region Class-specific Methods
    /// <summary>
    /// RankData and HighlightedTroop are stored before anything else because SetDisplayValues and
    /// CheckAchievementsAndAnnouncements read them. The honor button is reset to Fun before
    /// UpdateHonorDisplay runs, so that call can switch it to an honor type the player already
    /// awarded.
    /// </summary>
    public void SetData( PuzzleTroop.TroopStatDataBundle pvpHighlightTroop )
    {
        // Store arguments
        RankData = GWGameState.Inst.RankData;
        HighlightedTroop = pvpHighlightTroop;

        // Update display values
        SetDisplayValues( pvpHighlightTroop );
        SetHonorBtnData( HonorType.Fun );
        if ( GWGameState.Inst.PvPUserData != null )
        {
            UpdateHonorDisplay( GWGameState.Inst.PvPUserData.Id );
        }

        // Each call to SetData repeats these checks, including the rank 1 chat announcement.
        CheckAchievementsAndAnnouncements();
    }

    public void Animate()
    {
        // Play the sound effect.
        SoundManager.Inst.PlayByPath( "Sounds/FX/PvPWhooshIn" );

        // Trigger the animation.
        AnimationVariables.MenuAnimator.SetInteger( "RankDifference", RankData.RankNew - RankData.RankOld );
        AnimationVariables.MenuAnimator.SetBool( "HasHighlightTroop", HighlightedTroop != null );
        AnimationVariables.MenuAnimator.SetTrigger( "Open" );
    }

    void SetDisplayValues( PuzzleTroop.TroopStatDataBundle pvpHighlightTroop )
    {
        // Set player name and portrait.
        PlayerPortrait.SetData( UserData );
        PlayerName.text = UserData.Name;

        // Set player chat title.
        PlayerChatTitle.text = UserData.TitleId >= 0 ? RewardTypeHelperFunctions.GetNameLocalized( RewardType.ChatTitle, UserData.TitleId ) : string.Empty;

        // Set guild name and rank, if needed
        bool playerUsesGuild = !string.IsNullOrEmpty( UserData.GuildName ) && UserData.GuildName != "none";
        if ( playerUsesGuild )
        {
            GuildName.text = UserData.GuildName;
            // The stored guild rank is lowered by one before the lookup, so a stored rank of 1 is
            // looked up as 0.
            GuildRankTitle.TextId( GWGameState.Inst.GuildData.GetGuildRankTitleName( UserData.GuildRank - 1, UserData.Gender ) );

            //Load shield
            if ( GuildShield == null )
            {
                GuildShield = GuildShieldMgr.Inst.GetGuildShieldFromStack( GuildShieldHolder );
            }
            GuildShield.Init( GWGameState.Inst.GuildData );

        }
        else
        {
            GuildName.text = string.Empty;
            GuildRankTitle.text = string.Empty;
        }

        // Set highlighted troop information.
        if ( pvpHighlightTroop != null && pvpHighlightTroop.TroopData != null )
        {
            // Set troop name
            TroopName.TextId( pvpHighlightTroop.TroopData.Name );

            // Set troop image
            string troopFileBase = pvpHighlightTroop.TroopData.FileBase;
            // Fitting is turned off during the asynchronous load and done in the callback once the
            // texture exists, using the same file path and atlas name.
            TroopImage.SetTextureName(
                filePath: HelperFunctions.GetTroopTextureFilePath( troopFileBase ),
                nameInAtlas: troopFileBase,
                fitInWidgetAfterAsyncLoad: false,
                trimEmptyEdges: false,
                onTextureLoaded: () => TroopImage.FitInWidget( HelperFunctions.GetTroopTextureFilePath( troopFileBase ), troopFileBase ) );
            TroopImage.gameObject.SetActive( true );


            // Set troop damage, spell damage, and damage taken.
            TroopSkullDamageLabel.text = HelperFunctions.LocalizeInt( Math.Max( pvpHighlightTroop.GetStatValue( PuzzleTroop.TroopStatType.SkullDamageDealt ), 0 ) );
            TroopSpellDamageLabel.text = HelperFunctions.LocalizeInt( Math.Max( pvpHighlightTroop.GetStatValue( PuzzleTroop.TroopStatType.SpellDamageDealt ), 0 ) );
            TroopDamageTakenLabel.text = HelperFunctions.LocalizeInt( Math.Max( pvpHighlightTroop.GetStatValue( PuzzleTroop.TroopStatType.DamageTaken ), 0 ) );

            // Decide if any badges were awarded, and if so, if any achievements should be unlocked.
            PvPRankMenuBadges.AwardedBadge awardedBadge = null;
            // With no badge list the badge stays null. AwardAchievementForBadge is still called,
            // and it receives null.
            if ( pvpHighlightTroop.AwardedBadges != null )
            {
                awardedBadge = pvpHighlightTroop.GetAwardedBadge();
            }
            PvPRankMenuBadges.AwardAchievementForBadge( awardedBadge );

            // Set troop badge name and description.
            TroopBadgeNameLabel.text = awardedBadge != null ? awardedBadge.GetLocalizedName() : string.Empty;
            TroopBadgeDescLabel.text = awardedBadge != null ? awardedBadge.GetLocalizedDesc() : string.Empty;
            // The badge icon is only set when a badge exists. Otherwise the icon keeps whatever
            // texture and colour it already had.
            if ( awardedBadge != null )
            {
                GWGameState.Inst.StartCoroutine( IconTextureHelper.SetSimpleImage( TroopBadgeIcon, awardedBadge.GetIconName(), "GuildUI/GuildPVPIcons" ) );
                TroopBadgeIcon.color = awardedBadge.GetIconColor();
            }
        }
        else
        {
            // Only the name and image are hidden here. The stat and badge labels keep their
            // previous text.
            TroopName.gameObject.SetActive( false );
            TroopImage.gameObject.SetActive( false );

            // Deactivate screenshotting since no highlight means screenshots would't make sense
            ScreenshotButton.Disabled = true;
            ScreenshotButton.gameObject.SetActive( false );

            // Update navigation to ensure honor button behaves still
            CloseBtn.LinkRight = HonorBtn;
            HonorBtn.LinkLeft = CloseBtn;
        }

        // Set old player rank icon.
        GWGameState.Inst.StartCoroutine( IconTextureHelper.SetPvPRankImage( OldRankIcon, RankData.RankOld ) );

        // Set new player rank icon.
        GWGameState.Inst.StartCoroutine( IconTextureHelper.SetPvPRankImage( NewRankIcon, RankData.RankNew ) );

        // Set player rank text.
        RankTitle.TextId( string.Format( "[PVP_RANK_{0}]", RankData.RankOld ) );

        // Set player score.
        PvPScoreTotal.text = RankData.PvPScoreOld.ToString();

        // Set league rank icon and trophy values, if applicable.
        if ( playerUsesGuild && GWGameState.Inst.GuildData != null )
        {
            GuildPanel.gameObject.SetActive( true );
            // The post-match league rank is used only when trophies were gained. With zero or
            // negative gains, the guild's stored league rank is shown.
            int guildLeagueRank = RankData.TrophiesGained > 0 ? RankData.GuildRankNew : GWGameState.Inst.GuildData.LeagueRank;
            GuildRank.TextId( string.Format( "[LEAGUE_RANK_{0}]", guildLeagueRank ) );
            GWGameState.Inst.StartCoroutine( IconTextureHelper.SetSimpleImage( GuildRankIcon, GuildLeagueData.GetGuildLeagueIconName( guildLeagueRank ), "GuildUI/GuildPVPIcons" ) );
            string difference = string.Empty;
            if ( RankData.TrophiesGained != 0 )
            {
                // Only a positive change gets an added plus sign. For example, 1200 trophies after
                // gaining 15 reads "1,200 (+15)", and no change adds no suffix.
                difference = " (" + (RankData.TrophiesGained > 0 ? "+" : string.Empty) + HelperFunctions.LocalizeInt( RankData.TrophiesGained ) + ")";
            }
            GuildTrophies.text = HelperFunctions.LocalizeInt( RankData.GuildTrophies ) + difference;
        }
        else
        {
            GuildPanel.gameObject.SetActive( false );
        }
    }

    /// <summary>
    /// Plays the troop's cast-spell sound only when the troop, its data and its sound path are all
    /// present.
    /// </summary>
    public void PlayTroopSound()
    {
        if ( HighlightedTroop != null &&
             HighlightedTroop.TroopData != null &&
             HighlightedTroop.TroopData.SoundCastSpell != null )
        {
            SoundManager.Inst.PlayByPath( string.Format( "Sounds/Troops/{0}", HighlightedTroop.TroopData.SoundCastSpell ) );
        }
    }

    /// <summary>
    /// Lower numbers are better ranks, so a drop in the number plays the gain sound. An unchanged
    /// rank plays nothing.
    /// </summary>
    public void PlayRankChangeSound()
    {
        // Decide which type of sound to play based on ranking change.
        if ( RankData.RankNew < RankData.RankOld )
        {
            SoundManager.Inst.PlayByPath( "Sounds/FX/PvPGainRank" );
        }
        else if ( RankData.RankNew > RankData.RankOld )
        {
            SoundManager.Inst.PlayByPath( "Sounds/FX/PvPLoseRank" );
        }
    }

    /// <summary>
    /// Counts the displayed score one point per step from PvPScoreOld toward the new score,
    /// spreading the steps across maxDuration. For example, a difference of +4 with a maxDuration
    /// of 2 gives increments of 0.5. The score then rises by 1 every half second for four steps.
    /// </summary>
    IEnumerator AnimatePvPScore( float maxDuration )
    {
        // Store variables
        int initialDifference = RankData.PvPScoreDifference;
        int currentScore = RankData.PvPScoreOld;
        int scoreDifference = initialDifference;
        int scoreDirection = scoreDifference < 0 ? 1 : -1;
        float minDuration = 0f;

        // Store variables used to check duration and rate of change
        float durationProgress = 0f;
        // This is the length of each step in seconds. With a zero difference the loop below never
        // runs, so this value is never used.
        float increments = ( maxDuration - minDuration ) / ( scoreDifference );


        // Update score while the difference is not 0.
        while( scoreDifference != 0 && durationProgress <= maxDuration )
        {
            // Update variables
            currentScore -= scoreDirection;
            scoreDifference += scoreDirection;
            durationProgress += increments;

            // Perform animations
            PvPScoreTotal.text = HelperFunctions.LocalizeInt( currentScore );

            // Have the coroutine wait until the next action should occur
            yield return new WaitForSeconds( increments );
        }

        // Do a last check to ensure the animation ended on current value
        string differenceString = string.Empty;
        if ( initialDifference != 0 )
        {
            differenceString = " (" + (initialDifference > 0 ? "+" : string.Empty) + HelperFunctions.LocalizeInt( initialDifference ) + ")";
        }
        // The final text is always PvPScoreNew, whatever the loop reached, followed by the signed
        // starting difference, for example "1,204 (+4)".
        PvPScoreTotal.text = HelperFunctions.LocalizeInt( RankData.PvPScoreNew ) + differenceString;
    }

    void CheckAchievementsAndAnnouncements()
    {
        // Check new rank for increasing achievement progress.
        PlatformIndependent.AchievementManager.UpdateAchievementStatic( (int)GWAchievements.AchievementID.PvPRankReached, RankData.RankNew );
        PlatformIndependent.AchievementManager.UpdateAchievementStatic( (int)GWAchievements.AchievementID.PvPRankReached2, RankData.RankNew );
        PlatformIndependent.AchievementManager.UpdateAchievementStatic( (int)GWAchievements.AchievementID.PvPRankReached3, RankData.RankNew );
        PlatformIndependent.AchievementManager.UpdateAchievementStatic( (int)GWAchievements.AchievementID.PvPRankReached4, RankData.RankNew );

        // Check new rank for unlocking location trophy.
        bool unlockTenRankTrophy = RankData.RankNew <= 10;
        bool unlockFiveRankTrophy = RankData.RankNew <= 5;
        GWTrophyMgr.Inst.AwardTrophyChecked( "Gladiator", unlockTenRankTrophy );
        GWTrophyMgr.Inst.AwardTrophyChecked( "Reaver", unlockFiveRankTrophy );

        // Check for Rank 1 achievements: trophy and announcement
        if ( RankData.RankNew == 1 )
        {
            GWTrophyMgr.Inst.AwardTrophyChecked( "Champion of PvP", true );
            // The player's name is the only argument passed to the localized rank 1 announcement.
            Chat.SendMessage( "[CHAT_PVP_RANK_1]", NewChat.ChatType.All, new string[] { UserData.Name }, NewChat.MessageType.Special );
        }
    }

    public override bool OnControllerEvent( ControllerEvent controllerEvent )
    {
        //Ignore input while waiting for any UI to finish loading before playing sound
        if ( InputBlocked )
        {
            // While blocked, the event is reported as handled and never reaches the base menu.
            return true;
        }

        return base.OnControllerEvent( controllerEvent );
    }

    /// <summary>
    /// Replaces the heading set in SetDisplayValues with the title for RankNew.
    /// </summary>
    public void SetNewRankHeading()
    {
        // Set player rank text.
        RankTitle.TextId( string.Format( "[PVP_RANK_{0}]", RankData.RankNew ) );
    }

    public void CloseButtonPressed()
    {
        // Do not allow common button interactions when input is blocked.
        if( InputBlocked )
        {
            return;
        }

        // The close coroutine runs on GWGameState, so popping this menu does not cut it short.
        GWGameState.Inst.StartCoroutine( CloseUI() );
    }

    #endregion

    #region Screenshot Method
    public void ReplayAnimations()
    {
        // The Reset trigger is fired and any pending Open trigger is cleared first. Animate then
        // sets fresh parameters and a single new Open trigger.
        AnimationVariables.MenuAnimator.SetTrigger( "Reset" );
        AnimationVariables.MenuAnimator.ResetTrigger( "Open" );
        Animate();
    }

    public void OnTakeScreenshot()
    {
        // Do not allow common button interactions when input is blocked.
        if ( InputBlocked )
        {
            return;
        }

        // Cancel any existing screenshotting coroutine if it exists.
        if ( TakeScreenshotCoroutine != null )
        {
            GWGameState.Inst.StopCoroutine( TakeScreenshotCoroutine );
            TakeScreenshotCoroutine = null;
        }

        // Start the coroutine that performs the actual screenshotting process.
        TakeScreenshotCoroutine = GWGameState.Inst.StartCoroutine( TakeScreenshotAsync() );
    }


    IEnumerator TakeScreenshotAsync( float duration = 0.25f, float crossoverDelay = 0.075f )
    {
        // Deactivate existing interactions and prepare to take screenshot.
        IsTakingScreenshot = true;
        // Alpha is zeroed before the group is activated, so it fades in from invisible instead of
        // popping in at full opacity.
        ScreenshotGroup.alpha = 0;
        ScreenshotGroup.cachedGameObject.SetActive( true );

        // Temporarily hide chat element.
        if ( GWMenuSuperSystem.Inst.ChatMenu )
        {
            GWMenuSuperSystem.Inst.ChatMenu.TemporarilyHideLiteChat( 0.05f );
        }

        // Create transition effect to hide non-screenshot elements.
        HelperFunctions.FadeWidget( NavGroup, NavGroup.alpha, 0 , duration );
        yield return HelperFunctions.FadeWidget( ScreenshotGroup, ScreenshotGroup.alpha, 1, duration, crossoverDelay );

        // Store text that is used in taking a screenshot from this menu.
        string troopName = string.Empty;
        string mvpBadgeName = string.Empty;
        string mvpBadgeDescription = string.Empty;
        string skullDamage = string.Empty;
        string spellDamage = string.Empty;
        string damageTaken = string.Empty;
        // The labels are read in order. If one throws, the strings already read keep their text
        // and the rest stay empty.
        try
        {
            troopName         = TroopName               .text;
            mvpBadgeName      = TroopBadgeNameLabel     .text;
            mvpBadgeDescription = TroopBadgeDescLabel   .text;
            skullDamage       = TroopSkullDamageLabel   .text;
            spellDamage       = TroopSpellDamageLabel   .text;
            damageTaken       = TroopDamageTakenLabel   .text;
        }
        catch( Exception )
        {
        }

        // Perform screenshot taking action on iOS and Android. 
        bool didSucceed = false;
        string title = LocalizationMgr.GetText( "[SHARE]" );

        string subject = LocalizationMgr.GetText( "[SHARE_SUBJECT_MVP]", troopName,
                                                                         mvpBadgeName,
                                                                         mvpBadgeDescription,
                                                                         skullDamage,
                                                                         spellDamage,
                                                                         damageTaken );
        string body    = LocalizationMgr.GetText( "[SHARE_MESSAGE_MVP]", troopName,
                                                                         mvpBadgeName,
                                                                         mvpBadgeDescription,
                                                                         skullDamage,
                                                                         spellDamage,
                                                                         damageTaken );
        PlatformIndependent.UtilityManager util = PlatformIndependent.UtilityManager.Inst;
        // With no UtilityManager this yields null, which waits one frame. Otherwise the callback
        // stores the capture result in didSucceed.
        yield return ( util != null ) ? util.TakeAndShareScreenshot( ( bool result ) => { didSucceed = result; }, title, body, subject, 1 ) : null;

        // Perform transitions to end screenshot mode.
        GWGameState.Inst.StartCoroutine( EndScreenshotMode( duration, crossoverDelay ) );

        TakeScreenshotCoroutine = null;
        yield break;
    }

    IEnumerator EndScreenshotMode( float duration = 0.25f, float crossoverDelay = 0.075f )
    {
        // Reverses the entry fades: the screenshot group fades out while the navigation fade,
        // offset by crossoverDelay, is awaited.
        HelperFunctions.FadeWidget( ScreenshotGroup, ScreenshotGroup.alpha, 0, duration );
        yield return HelperFunctions.FadeWidget( NavGroup, NavGroup.alpha, 1, duration, crossoverDelay );

        // Make chat element reappear (if it isn't being force-hidden for other reasons)
        if ( GWMenuSuperSystem.Inst.ChatMenu )
        {
            GWMenuSuperSystem.Inst.ChatMenu.ShowFromTemporaryHide( 0.05f );
        }

        // Make the change.
        ScreenshotGroup.alpha = 0;
        ScreenshotHelpGroup.gameObject.SetActive( false );
        ScreenshotGroup.cachedGameObject.SetActive( false );
        IsTakingScreenshot = false;
    }

    /// <summary>
    /// Shows the help widgets in a repeating cycle while screenshot mode lasts. With the defaults,
    /// each cycle is a 0.2 second fade in, a 2 second hold, a 0.2 second fade out and a 5 second
    /// wait. The flag is only checked at the top of each cycle.
    /// </summary>
    IEnumerator GiveScreenshotHintsAsync( float duration = 0.2f, float waitTime = 5f )
    {
        ScreenshotHelpGroup.gameObject.SetActive( true );
        ScreenshotHelpGroup.alpha = 0f;
        // Wait for a sec so that the sizer activation is delayed from some normal loads.
        ScreenshotHelpSizer.ForceRefresh();
        yield return new WaitForSeconds( 1f );

        while ( IsTakingScreenshot )
        {
            // Fade in.
            yield return HelperFunctions.FadeWidget( ScreenshotHelpGroup, ScreenshotHelpGroup.alpha, 1, duration );
            yield return new WaitForSeconds( 2f );

            // Fade out.
            yield return HelperFunctions.FadeWidget( ScreenshotHelpGroup, ScreenshotHelpGroup.alpha, 0, duration );
            yield return new WaitForSeconds( waitTime );
        }
        ScreenshotHelpGroup.gameObject.SetActive( false );
        yield break;
    }

    #endregion

    IEnumerator CloseUI()
    {
        // The shield goes back to the pool before the fade, so SetDisplayValues must fetch a new
        // one if this menu is shown again.
        GuildShieldMgr.ReturnShieldToPool(GuildShield);

        IsClosing = true;
        iTween.FadeTo( this.gameObject, 0.0f, 0.2f );
        SoundManager.Inst.PlayByPath( "Sounds/FX/PvPWhooshOut" );

        // This wait matches the 0.2 second fade, so the menu is popped only after it has faded
        // out.
        yield return new WaitForSeconds( 0.2f );

        GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopActiveMenu( true );
        IsClosing = false;
    }

    #region Honor Methods
    protected void SetHonorBtnData( HonorType honorType )
    {
        // Sets the label, icon and click action for the given honor type. EventDelegate.Set
        // replaces earlier handlers, so only the latest type is sent when the button is clicked.
        HonorBtn.Label.text = RewardTypeHelperFunctions.GetTextFromType( RewardType.PlayerHonor, 1, (int)honorType, useType: false );
        IconTextureHelper.SetTextureFromType( RewardType.PlayerHonor, (int)honorType, HonorTexture, new IconTextureOptions { FitInWidget = true, TrimEmptyEdges = true } );

        // Reset click.
        EventDelegate.Set( HonorBtn.OnClick, () => HonorPlayer( honorType ) );
    }

    protected Coroutine HonorPlayer( HonorType honorType )
    {
        // Runs on GWGameState so the request outlives this menu's coroutine host.
        return GWGameState.Inst.StartCoroutine( HonorPlayerAsync( honorType ) );
    }

    protected IEnumerator HonorPlayerAsync( HonorType honorType )
    {
        // Get userId.
        if ( GWGameState.Inst.PvPUserData == null )
        {
            // Without an opponent there is no one to honor, and nothing is requested.
            yield break;
        }
        string userId = GWGameState.Inst.PvPUserData.Id;

        // Do request.
        yield return DoWithLoadingScreen( GWHonorPlayerLoader.DoRequest( userId, honorType, GWGameState.Inst.PvPUserData.NameCode ) );
        // A failed request leaves the honor display as it was.
        if ( GWHonorPlayerLoader.Inst.GetFailed() )
        {
            yield break;
        }

        // End success state and update display.
        UpdateHonorDisplay( userId, animateHonor: true );
    }

    protected void UpdateHonorDisplay( string userId, bool animateHonor = false )
    {
        // Shows how much honor the player has left out of the economy maximum.
        HonorRemaining.TextId( "[N_OF_REMAINING]", GWGameState.Inst.UserData.HonorToAward, GWGameState.Inst.EconomyModel.MaxStoredHonor );
        HonorPlayerNameQuestion.text = string.Empty;
        if ( GWGameState.Inst.PvPUserData != null )
        {
            HonorPlayerNameQuestion.TextId( "[HONOR_PLAYER_NAME_QUESTION]", GWGameState.Inst.PvPUserData.Name );
        }

        // A missing dictionary counts as already honored, which disables the button. For example,
        // 2 honor left and an opponent not in the dictionary enables it.
        bool justHonored = GWGameState.Inst.UserData.RecentlyHonoredPlayers?.ContainsKey( userId ) ?? true;
        bool canBeHonored = GWGameState.Inst.UserData.HonorToAward > 0 && !justHonored;
        HonorBtn.Disabled = !canBeHonored;
        PlayerHonoredHeart.SetActive( justHonored );
        if( justHonored )
        {
            // The heart is already shown at this point. A missing or out-of-range stored type
            // returns before the button is changed.
            int honorType = GWGameState.Inst.UserData.RecentlyHonoredPlayers?[userId] ?? -1;
            if( honorType < 0 || honorType >= (int)HonorType.NonParticipant )
            {
                return;
            }
            // A stored type other than Fun switches the button to that type and replaces the
            // remaining-honor text with the recently-honored message.
            if( (HonorType)honorType != HonorType.Fun )
            {
                SetHonorBtnData( (HonorType)honorType );
                HonorRemaining.TextId( "[RECENTLY_HONORED_PLAYER_SHORT]" );
            }

            // At the end of the frame the heart is scaled from zero up to full size over 0.5
            // seconds with a bounce, but only when animateHonor is set.
            HelperFunctions.DoActionAtEndOfFrame( () =>
            {
                if ( animateHonor )
                {
                    PlayerHonoredHeart.transform.localScale = Vector3.zero;
                    HelperFunctions.ScaleTransform( PlayerHonoredHeart.transform, 1.0f, 0.5f, -1, iTween.EaseType.easeOutBounce );
                }
            });
        }
    }
    #endregion

}
