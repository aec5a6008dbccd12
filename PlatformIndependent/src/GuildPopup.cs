/*
 * Guild hub popup that shows the guild name and shield and offers buttons for the guild menu, raid
 * boss, guild wars, invasion, tower of doom, and an admin or leave-guild action. OnPush hides the
 * buttons and passes InitialiseMenu to the background texture load, which runs behind a loading
 * screen. InitialiseMenu sizes the background to the button layout and, for each event, enables
 * the button only while the server time lies inside that event's window. It also links active
 * event buttons to the guild button for left and right navigation, and plays fly-in animations on
 * the first pass only. Each later OnEnter reruns InitialiseMenu to refresh button states without
 * animating them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PlatformIndependent;
using Dalnorex.Core;

public class GuildPopup : GWMenu
{
    public UILabel Title;
    public LocationPopupButton GuildBtn;
    public LocationPopupButton TowerOfDoomBtn;
    public LocationPopupButton RaidBossBtn;
    public LocationPopupButton GuildWarsBtn;
    public LocationPopupButton InvasionBtn;
    public LocationPopupButton AdminBtn;

    public UIWidget GuildWarsRegisterNowFlag;

    public GuildAdminMenu GuildAdminMenu;

    public Transform GuildShieldParent;
    /// <summary>
    /// Fetched from GuildShieldMgr the first time InitialiseMenu runs, then reused on every
    /// refresh.
    /// </summary>
    Shield GuildShield;

    private const string BACKGROUND_FILEBASE = "GuildWars";

    /// <summary>
    /// Set at the end of the first InitialiseMenu. After that, InitialiseMenu skips the texture
    /// lookup, the fly-in animations and the tutorial coroutine, and OnEnter starts using it to
    /// trigger refreshes.
    /// </summary>
    private bool Initialised = false;

    #region Events

    /// <summary>
    /// GuildRank values of 2 or lower get the admin action; any higher value gets the leave-guild
    /// action.
    /// </summary>
    private bool IsAdminButton { get { return GWGameState.Inst.UserData.GuildRank <= 2; } }

    void Awake()
    {

        SoundManager.Inst.PlayByPath( "Sounds/FX/MenuWhoosh.mp3" );

        // hide our buttons at the beginning
        GuildBtn.ButtonComponent.gameObject.SetActive( false );
        TowerOfDoomBtn.ButtonComponent.gameObject.SetActive( false );
        GuildWarsBtn.ButtonComponent.gameObject.SetActive( false );
        RaidBossBtn.ButtonComponent.gameObject.SetActive( false );
        InvasionBtn.ButtonComponent.gameObject.SetActive( false );
    }

    public override void OnPush()
    {
        // check for guild data and set the title
        string GuildNameCache = GWGameState.Inst.UserData.GuildName;
        // An empty name, or the literal "none", falls back to a generic localisation key.
        if ( string.IsNullOrEmpty( GuildNameCache ) || GuildNameCache == "none" )
        {
            GuildNameCache = "[YOUR_GUILD]";
        }
        Title.TextId( GuildNameCache );
        // hide our buttons at the beginning
        GuildBtn.ButtonComponent.gameObject.SetActive( false );
        TowerOfDoomBtn.ButtonComponent.gameObject.SetActive( false );
        GuildWarsBtn.ButtonComponent.gameObject.SetActive( false );
        RaidBossBtn.ButtonComponent.gameObject.SetActive( false );
        InvasionBtn.ButtonComponent.gameObject.SetActive( false );
        // Unlike Awake, this also hides the admin button, since InitialiseMenu sets it up as well.
        AdminBtn.ButtonComponent.gameObject.SetActive( false );

        // InitialiseMenu is handed to the texture load, so the buttons stay hidden until the
        // background texture has loaded.
        DoWithLoadingScreen( GWTextureManager.Inst.LoadTexture( HelperFunctions.GetBackgroundTextureFilePath( BACKGROUND_FILEBASE ), null, null, false, false, default( Rect ), InitialiseMenu, false ) );
    }

    public override bool OnControllerEvent( ControllerEvent controllerEvent )
    {
        if ( InputBlocked )
        {
            return true;
        }

        return base.OnControllerEvent( controllerEvent );
    }

    public override void OnEnter()
    {
        base.OnEnter();
        // Before the first initialisation finishes, the texture load callback builds the menu;
        // after that, each entry refreshes it here.
        if ( Initialised )
        {
            InitialiseMenu();
        }
    }

    #endregion

    #region Initialisation

    private void InitialiseMenu()
    {
        // get our background texture
        GWTextureManager.Entry textureEntry = null;
        GWTextureAtlas.Entry atlasEntry = null;

        // Only the first run looks up the texture entries, and the popup closes if that lookup
        // fails. On later runs both entries stay null, so imageRect below becomes an empty rect
        // and the buttons receive null entries.
        if ( !Initialised && !GWTextureManager.Inst.GetTextureAndAtlasEntries( HelperFunctions.GetBackgroundTextureFilePath( BACKGROUND_FILEBASE ), BACKGROUND_FILEBASE, out textureEntry, out atlasEntry ) )
        {
            CloseMenu();
            return;
        }

        // One server-time snapshot is used for every event window check below, so all the buttons
        // are judged at the same moment.
        long currentTime = GWGameState.Inst.CurrentServerTime;

        Rect imageRect = ( atlasEntry != null ?
                                CalculateKingdomBackgroundImageSize( true, atlasEntry ) :
                                new Rect( 0, 0, 0, 0 ) );


        string leftShieldTexPath = HelperFunctions.GetShieldTextureFilePath( true, 0 );

        // Each animated button starts delayBetweenFlyins after the previous one: guild at 0.15s,
        // raid boss at 0.20s, guild wars at 0.25s, invasion at 0.30s and tower of doom at 0.35s.
        float newButtonDelay = 0.25f;
        float childButtonDelay = 0.3f;
        float startFlyInDelay = 0.15f;
        float delayBetweenFlyins = 0.05f;

        string guildSpriteName = "Guild";

        // Init the guild button
        GuildBtn.SetupButton( BACKGROUND_FILEBASE, "[GUILD]", "[GUILD_BUTTON_DESCRIPTION]", leftShieldTexPath, guildSpriteName, imageRect, textureEntry, atlasEntry );

        if ( GuildShield == null )
        {
            // Fetched only when absent, so refreshes reuse one shield; it is re-initialised with
            // the current guild data on every run.
            GuildShield = GuildShieldMgr.Inst.GetGuildShieldFromStack( GuildShieldParent );
        }

        GuildShield.Init( GWGameState.Inst.GuildData );

        if ( !Initialised )
        {
            GuildBtn.AnimateButtonIn( childButtonDelay, startFlyInDelay );
            startFlyInDelay += delayBetweenFlyins;
        }

        // Label and icon are chosen by rank here, and OnGuildAdmin checks the same property when
        // the button is pressed.
        if ( IsAdminButton )
        {
            AdminBtn.SetupButton( BACKGROUND_FILEBASE, "[GUILD_ADMIN]", "[GUILD_ADMIN_SUBTITLE]", HelperFunctions.MENU_ICONS_FILE_PATH, "guild_admin_icon", imageRect, textureEntry, atlasEntry );
        }
        else
        {
            AdminBtn.SetupButton( BACKGROUND_FILEBASE, "[LEAVE_GUILD]", "[GUILD_LEAVE_SUBTITLE]", HelperFunctions.MENU_ICONS_FILE_PATH, "guild_leave_icon", imageRect, textureEntry, atlasEntry );
        }

        // always refresh the admin button on events in case the player's permissions change
        if ( !Initialised )
        {
            // The admin button uses the current delay plus 0.1s without advancing it: 0.20 + 0.1 =
            // 0.30s, the same moment as invasion.
            AdminBtn.AnimateButtonIn( childButtonDelay, startFlyInDelay + 0.1f );
        }

        // Init Raid Boss Button
        LiveEventsStartEndTime raidBossStartEndDates = GWGameState.Inst.GetLiveEventStartEndTime( LiveEventsData.EventType.RaidBoss );
        // When no dates exist, both times stay 0, the window check below is false and the button
        // is disabled.
        long raidBossStartTime = 0L;
        long raidBossEndTime = 0L;
        if ( raidBossStartEndDates != null )
        {
            raidBossStartTime = raidBossStartEndDates.StartDateMilliseconds;
            raidBossEndTime = raidBossStartEndDates.EndDateMilliseconds;
        }

        // Both bounds are exclusive, so a server time exactly at the start or the end counts as
        // inactive.
        bool raidIsActive = ( currentTime > raidBossStartTime && currentTime < raidBossEndTime );
        RaidBossBtn.SetupButton( BACKGROUND_FILEBASE, "[RAIDBOSS]", "[RAIDBOSS_ACTIVE]", leftShieldTexPath, "RaidBoss", imageRect, textureEntry, atlasEntry );
        RaidBossBtn.ButtonComponent.Disabled = ( !raidIsActive );

        if ( !Initialised )
        {
            RaidBossBtn.AnimateButtonIn( newButtonDelay, startFlyInDelay );
            startFlyInDelay += delayBetweenFlyins;
        }

        if ( raidIsActive )
        {
            // Each active event overwrites the guild button's links. With several events active,
            // the last one in the order raid boss, guild wars, invasion, tower of doom becomes the
            // guild button's neighbour.
            SetGuildButtonLink( RaidBossBtn.ButtonComponent );
            SetTimerText( RaidBossBtn.Subtitle, LiveEventsData.EventType.RaidBoss, raidIsActive ? raidBossEndTime : raidBossStartTime, raidIsActive );
        }
        else
        {
            // Update the dates still, as this button is automatically selected on the screen and may need to show the dates.
            SetTimerText( RaidBossBtn.DisabledSubtitle, LiveEventsData.EventType.RaidBoss, raidIsActive ? raidBossEndTime : raidBossStartTime, raidIsActive );
            // The normal subtitle is hidden, leaving the disabled subtitle to show the start time.
            RaidBossBtn.Subtitle.gameObject.SetActive( false );
        }

        // Init GuildWars Button
        LiveEventsStartEndTime gwStartEndDates = GWGameState.Inst.GetLiveEventStartEndTime( LiveEventsData.EventType.GuildWars );
        long gwStartTime = 0L;
        long gwEndTime = 0L;
        if ( gwStartEndDates != null )
        {
            gwStartTime = gwStartEndDates.StartDateMilliseconds;
            gwEndTime = gwStartEndDates.EndDateMilliseconds;
        }

        //  Guild Wars is never disabled
        bool gwIsActive = ( currentTime > gwStartTime && currentTime < gwEndTime );
        // Unlike the other events, no Disabled flag is set and the normal subtitle timer always
        // shows, counting to the end while active and to the start otherwise.
        GuildWarsBtn.SetupButton( BACKGROUND_FILEBASE, "[GUILD_WARS]", "[GUILD_WARS_ACTIVE]", leftShieldTexPath, BACKGROUND_FILEBASE, imageRect, textureEntry, atlasEntry );

        bool showRegisterFlag = false;
        SetTimerText( GuildWarsBtn.Subtitle, LiveEventsData.EventType.GuildWars, gwIsActive ? gwEndTime : gwStartTime, gwIsActive );

        if ( gwIsActive )
        {
            SetGuildButtonLink( GuildWarsBtn.ButtonComponent );
        }
        else
        {
            GuildWarsDataClass localGWData = GWGameState.Inst.GuildWarsData;
            if ( localGWData != null )
            {
                // The register-now flag shows only when the war is inactive, guild wars data
                // exists, and that data reports the guild as not registered.
                showRegisterFlag = ( !localGWData.GuildWarsRegistered );
            }
        }

        GuildWarsRegisterNowFlag.gameObject.SetActive( showRegisterFlag );

        if ( !Initialised )
        {
            GuildWarsBtn.AnimateButtonIn( newButtonDelay, startFlyInDelay );
            startFlyInDelay += delayBetweenFlyins;
        }

        // Init Invasion Button
        LiveEventsStartEndTime invasionDates = GWGameState.Inst.GetLiveEventStartEndTime( LiveEventsData.EventType.Invasion );
        long invasionStartTime = 0L;
        long invasionEndTime = 0L;
        if ( invasionDates != null )
        {
            invasionStartTime = invasionDates.StartDateMilliseconds;
            invasionEndTime = invasionDates.EndDateMilliseconds;
        }

        bool invasionIsActive = ( currentTime > invasionStartTime && currentTime < invasionEndTime );
        InvasionBtn.SetupButton( BACKGROUND_FILEBASE, "[INVASION]", "[INVASION_ACTIVE]", leftShieldTexPath, "Invasion", imageRect, textureEntry, atlasEntry );
        InvasionBtn.ButtonComponent.Disabled = ( !invasionIsActive );

        if ( !Initialised )
        {
            InvasionBtn.AnimateButtonIn( newButtonDelay, startFlyInDelay );
            startFlyInDelay += delayBetweenFlyins;
        }

        if ( invasionIsActive )
        {
            SetGuildButtonLink( InvasionBtn.ButtonComponent );
            SetTimerText( InvasionBtn.Subtitle, LiveEventsData.EventType.Invasion, invasionIsActive ? invasionEndTime : invasionStartTime, invasionIsActive );
        }
        else
        {

            // Update the dates still, as this button is automatically selected on the screen and may need to show the dates.
            SetTimerText( InvasionBtn.DisabledSubtitle, LiveEventsData.EventType.Invasion, invasionIsActive ? invasionEndTime : invasionStartTime, invasionIsActive );
            InvasionBtn.Subtitle.gameObject.SetActive( false );
        }

        // Init Tower of Doom button
        LiveEventsStartEndTime towerOfDoommDates = GWGameState.Inst.GetLiveEventStartEndTime( LiveEventsData.EventType.TowerOfDoom );
        long towerOfDoomStartTime = 0L;
        long towerOfDoomEndTime = 0L;
        if ( towerOfDoommDates != null )
        {
            towerOfDoomStartTime = towerOfDoommDates.StartDateMilliseconds;
            towerOfDoomEndTime = towerOfDoommDates.EndDateMilliseconds;
        }

        bool towerOfDoomIsActive = ( currentTime > towerOfDoomStartTime && currentTime < towerOfDoomEndTime );
        TowerOfDoomBtn.SetupButton( BACKGROUND_FILEBASE, "[TOWEROFDOOM]", "[TOWEROFDOOM_ACTIVE]", leftShieldTexPath, "TowerOfDoom", imageRect, textureEntry, atlasEntry );
        TowerOfDoomBtn.ButtonComponent.Disabled = ( !towerOfDoomIsActive );

        if ( !Initialised )
        {
            TowerOfDoomBtn.AnimateButtonIn( newButtonDelay, startFlyInDelay );
            startFlyInDelay += delayBetweenFlyins;
        }

        if ( towerOfDoomIsActive )
        {
            SetTimerText( TowerOfDoomBtn.Subtitle, LiveEventsData.EventType.TowerOfDoom, towerOfDoomIsActive ? towerOfDoomEndTime : towerOfDoomStartTime, towerOfDoomIsActive );
            SetGuildButtonLink( TowerOfDoomBtn.ButtonComponent );
        }
        else
        {
            // Update the dates still, as this button is automatically selected on the screen and may need to show the dates.
            SetTimerText( TowerOfDoomBtn.DisabledSubtitle, LiveEventsData.EventType.TowerOfDoom, towerOfDoomIsActive ? towerOfDoomEndTime : towerOfDoomStartTime, towerOfDoomIsActive );
            TowerOfDoomBtn.Subtitle.gameObject.SetActive( false );
        }

        // The tutorial coroutine is started only on the first initialisation; it yields until
        // MenuSystem stops transitioning.
        if ( !Initialised )
        {
            StartCoroutine( ShowTutorials() );
        }

        // Set last so every Initialised check above sees the first-run value for the whole pass.
        Initialised = true;
    }

    /// <summary>
    /// Links both directions on both buttons, so pressing left or right on the guild button reaches
    /// linkButton and vice versa.
    /// </summary>
    protected void SetGuildButtonLink( GWButton linkButton )
    {
        if ( linkButton == null )
            return;

        GWButton GuildButton = GuildBtn.ButtonComponent;
        GuildButton.LinkLeft = linkButton;
        GuildButton.LinkRight = linkButton;

        linkButton.LinkLeft = GuildButton;
        linkButton.LinkRight = GuildButton;
    }

    protected void SetTimerText( UILabel label, LiveEventsData.EventType eventType, long targetTime, bool hasStarted )
    {
        if ( label == null )
        {
            return;
        }

        long currentTime = GWGameState.Inst.CurrentServerTime;
        // The localisation keys are built from the upper-cased event type text and the phase. For
        // an event whose text is RaidBoss and which has started, this gives
        // "[RAIDBOSS_ENDS_IN_DAYS]" and "[RAIDBOSS_ENDS_IN_HOURS]".
        string eventTypeString = eventType.SafeToString().ToUpperInvariant();
        string endTypeString = ( hasStarted ? "ENDS" : "STARTS" );

        string startLabelDays = string.Format( "[{0}_{1}_IN_DAYS]", eventTypeString, endTypeString );
        string startLabelHours = string.Format( "[{0}_{1}_IN_HOURS]", eventTypeString, endTypeString );

        // A target at or before now, including the 0 used when dates are missing, falls back to
        // the days key filled with question marks.
        bool isValidDate = ( targetTime > currentTime );
        if ( isValidDate )
        {
            // calculate our readable string here b/c it can't be set on a certain thread
            DateTime EndTime = TimeUtil.EpochToDateTime( targetTime, true );
            // The label coroutine is deferred to end of frame and started on GWGameState, so that
            // object owns it rather than this popup.
            HelperFunctions.DoActionAtEndOfFrame( () =>
            {
                GWGameState.Inst.StartCoroutine( HelperFunctions.SetStartsInLabel( label, EndTime, startLabelDays, startLabelHours, null, null ) );
            }
            ); 
        }
        else
        {
            label.TextId( startLabelDays, "?", "?", "?" );
        }
    }

    private IEnumerator ShowTutorials()
    {
        while (MenuSystem.Transitioning)
        {
            yield return null;
        }
    }
    #endregion


    #region Buttons

    public void OpenGuildMenu()
    {
        GWMenuSuperSystem.Inst.LaunchGuildMenu( GuildMenu.GuildTabs.Statues );
    }

    public void OpenGuildWarsMenu()
    {
        GWMenuSuperSystem.Inst.LaunchGuildWarsMenu( true );
    }

    public void OpenRaidBossMenu()
    {
        GWMenuSuperSystem.Inst.LaunchRaidMenu( false );
    }

    public void OpenInvasionMenu()
    {
        GWMenuSuperSystem.Inst.LaunchInvasionMenu( false );
    }

    public void OpenTowerOfDoomMenu()
    {
        GWMenuSuperSystem.Inst.LaunchTowerOfDoomMenu();
    }

    public void OnGuildAdmin()
    {
        if ( IsAdminButton )
        {
            // Started on GWGameState, so that object owns the coroutine rather than this popup.
            GWGameState.Inst.StartCoroutine( UpdateGuildDataAndShowAdminMenu() );
        }
        else
        {
            MessageDialog.ShowMessage( "[GUILD_LEAVE_CONFIRMATION]", "[REALLY_LEAVE_GUILD]", "[NO]", "[YES]", ( result ) =>
            {
                // Index 1 is the second dialog button, "[YES]"; any other result keeps the player
                // in the guild.
                if ( result == 1 )
                {
                    GWLeaveGuildLoader.LeaveGuild();
                }
            } );
        }
    }

    private IEnumerator UpdateGuildDataAndShowAdminMenu()
    {
        GWGetGuildDataLoader getGuildDataLoader = GWGetGuildDataLoader.Inst;
        if ( getGuildDataLoader == null )
            yield break;

        // Asks for unlock data with the guild data before the admin menu opens.
        getGuildDataLoader.GetUnlockData = true;

        yield return DoWithLoadingScreen( getGuildDataLoader.Load );

        // If the load fails, the player returns to the world map instead of seeing the admin menu.
        if ( !getGuildDataLoader.GetFailed() )
            GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu( GuildAdminMenu );
        else
            yield return GWMenuSuperSystem.Inst.ReturnToWorldMap();

    }

    #endregion


    #region Menu Logic

    void GetTextureOffsetPercentages( LocationPopupButton childButton, Rect imageRect, out float leftStartPercent, out float bottomStartPercent, out float zoomFactor )
    {
        // figure out how far from the left we are
        float widgetXMin = childButton.ButtonComponent.transform.localPosition.x - ( childButton.Background.width / 2f );
        float imageDiff = widgetXMin - imageRect.xMin;
        leftStartPercent = imageDiff / imageRect.width;

        // figure out how far from the bottom we are
        widgetXMin = childButton.ButtonComponent.transform.localPosition.y - ( childButton.Background.height / 2f );
        imageDiff = widgetXMin - imageRect.yMin;
        bottomStartPercent = imageDiff / imageRect.height;

        // calculate up the zoom factor
        float zoom = childButton.Background.width / imageRect.width;
        zoomFactor = zoom;
    }

    /// <summary>
    /// Builds the bounding box of the button layout. It runs from the guild button's left edge to
    /// the guild wars button's right edge, and from half a guild-button height above the guild
    /// button's centre to the same distance below the admin button's centre. For example, a guild
    /// button at y 100 with height 80 and an admin button at y -200 give a top of 140, a bottom of
    /// -240 and a height of 380. That box is then passed to FitToAtlasAspectRatio with fitToWidth.
    /// </summary>
    Rect CalculateKingdomBackgroundImageSize( bool fitToWidth, GWTextureAtlas.Entry atlasEntry )
    {
        // figure out our button widths and heights
        float middleButtonHeight = GuildBtn.Background.height  / 2f;

        // calculate our bounds
        float widgetMinX = GuildBtn.ButtonComponent.transform.localPosition.x - (GuildBtn.Background.width / 2f);
        float widgetMaxX = GuildWarsBtn.ButtonComponent.transform.localPosition.x + (GuildWarsBtn.Background.width / 2f);
        float widgetMaxY = GuildBtn.ButtonComponent.transform.localPosition.y + (middleButtonHeight * 1f);
        float widgetMinY = AdminBtn.ButtonComponent.transform.localPosition.y - (middleButtonHeight * 1f);

        // calculate our width and height
        float widgetWidth = widgetMaxX - widgetMinX;
        float widgetHeight = widgetMaxY - widgetMinY;

        Rect whatHappened = GWTextureManager.FitToAtlasAspectRatio( fitToWidth, atlasEntry, widgetMinX, widgetMinY, widgetWidth, widgetHeight );

        return whatHappened;
    }

    #endregion
    
};
