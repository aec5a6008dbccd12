/*
 * Displays one chat entry in an NGUI widget. SetMessageData first clears the entry, then formats
 * and shows the text, tints the icons, anchors the widget and, for time messages, starts a
 * coroutine that keeps a relative "ago" label and its flanking separator lines current. Child
 * widgets whose anchors update every frame are cached. After each text or size change they
 * re-anchor every frame for a few frames, then switch back to start-only anchoring. Each layout
 * change schedules an end-of-frame background resize, and the box collider is resized once the
 * widget is active. ClearData undoes what SetMessageData set, so an instance can take new data.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class is for displaying text and timestamps on a chat screen
/// </summary>
public class ChatLogMessage : GWButtonDraggable
{
    /// <summary>
    /// Callers pass useLightBackground to choose one of these two tints, and HasLightBackground
    /// records which one was applied.
    /// </summary>
    public static readonly Color LightBackgroundColor = new Color( 0.25f, 0.26f, 0.27f, 1.0f );
    public static readonly Color DarkBackgroundColor = new Color( 0.16f, 0.17f, 0.17f, 1.0f );

    public NewChat.Message MessageData = null;
    public UIWidget Widget = null;

    // Chat Log Message Separator Settings
    public enum SeparatorSides { Left, Right, Count }
    public UISprite SeparatorSpritePrefab = null;

    public BoxCollider Collider = null;
    public GWSizer MessageSizer = null;
    public UISprite[] MessageIcons = null;

    // Message Spacer
    public int MessageSpace = 5; //in pixels from edge of background for spacing messages

    public bool IsAppendedMessage = false; // Used to toggle whether a message is an appended message
    /// <summary>
    /// Set by SetMessageData to the passed index only when IsAppendedMessage is true, and to -1
    /// otherwise.
    /// </summary>
    public int AppendedMessageIndex { get; protected set; } // Index of the appended message if applicable

    /// <summary>
    /// Runs on Parent rather than on this component, so it is always started and stopped through
    /// Parent.
    /// </summary>
    protected Coroutine updateTimeMessageCoroutine = null;

    protected UISprite[] separators = null;

    public bool HasLightBackground { get; protected set; }
    
    /// <summary>
    /// Background height captured in Awake; UpdateChatBackground never makes the background shorter
    /// than this plus MessageSpace.
    /// </summary>
    protected int BackgroundHeight = 0;
    
    protected UIWidget[] _OnUpdateWidgets = null;
    /// <summary>
    /// Built lazily: only widgets whose updateAnchors is OnUpdate at scan time are kept. Later
    /// calls switch them to OnStart, so a rescan would find nothing unless they are first restored
    /// to OnUpdate, which ClearData does before dropping the cache.
    /// </summary>
    protected UIWidget[] OnUpdateWidgets { get {
        if ( _OnUpdateWidgets == null ) {
            // All children that update their anchors every frame
            List<UIWidget> targetWidgets = new List<UIWidget>();
            UIWidget[] widgets = Widget.cachedGameObject.GetComponentsInChildren<UIWidget>();
            for ( int j = 0; j < widgets.Length; j++ ) {
                if ( widgets[j].updateAnchors == UIRect.AnchorUpdate.OnUpdate )
                    targetWidgets.Add( widgets[j] );
            }
            _OnUpdateWidgets = targetWidgets.ToArray();
        }
        return _OnUpdateWidgets;
    } }

    /// <summary>
    /// Number of frames that anchors keep updating every frame after a text, size or data change.
    /// </summary>
    protected const int FRAME_ANCHOR_REPEATS = 5;

    /// <summary>
    /// Records the prefab's background height as the minimum, then builds the widget cache and
    /// switches those widgets to start-only anchoring.
    /// </summary>
    private void Awake()
    {
        if ( Background != null ) {
            BackgroundHeight = Background.height;
        }
        
        UIWidget[] widgets = OnUpdateWidgets;
        if ( widgets.Length > 0 )
            UpdateAnchors( UIRect.AnchorUpdate.OnStart );
    }

    // Sets the message to this label
    public virtual void SetMessageData( NewChat.Message data, bool useLightBackground, int appendedMsgIndex = -1, Transform leftAnchorTarget = null, Transform rightAnchorTarget = null )
    {
        // Clear All Chat Text First
        ClearData();

        // Set Label Data
        MessageData = data;

        Color textColor;
        // Formatting also returns the text colour, which is reused to tint the icons below.
        string message = HelperFunctions.FormatChatMessage(MessageData, out textColor);
        
        // Turned on only when the new text contains emojis; AppendMessage can later turn it on but
        // never off.
        Label.useEmojis = EmojiMgr.Inst.StringHasEmojis( message );
        Label.alignment = NGUIText.Alignment.Left;
        
        Label.text = message;
        
        if ( MessageIcons != null ) {
            for ( int i = 0; i < MessageIcons.Length; i++ ) {
                if ( MessageIcons[i] == null )
                    continue;
                MessageIcons[i].color = textColor;
            }
        }

        // Set Anchors
        if ( leftAnchorTarget != null ) {
            // A zero offset puts the widget edge exactly on the target. Without a target the
            // anchor stays cleared by ClearData.
            Widget.leftAnchor.target = leftAnchorTarget;
            Widget.leftAnchor.absolute = 0;
        }

        if ( rightAnchorTarget != null ) {
            Widget.rightAnchor.target = rightAnchorTarget;
            Widget.rightAnchor.absolute = 0;
        }

        if ( updateTimeMessageCoroutine != null )
        {
            if ( Parent != null )
                Parent.StopCoroutine( updateTimeMessageCoroutine );

            updateTimeMessageCoroutine = null;
        }

        // Time messages need a non-null Parent to host the coroutine; system and announcement
        // messages are only centered.
        if ( MessageData.IsTimeMessage ) {
            Label.alignment = NGUIText.Alignment.Center;
            updateTimeMessageCoroutine = Parent.StartCoroutine( UpdateTimeMessage() );
        }
        else if ( MessageData.IsSystemMessage() || MessageData.IsAnnouncementMessage() ) {
            Label.alignment = NGUIText.Alignment.Center;
        }

        if ( MessageSizer != null )
            MessageSizer.ForceRefresh();

        HasLightBackground = useLightBackground;

        // Update the background
        if ( Background != null ) {
            Background.color = useLightBackground ? LightBackgroundColor : DarkBackgroundColor;
            UpdateChatBackground();
        }

        if ( IsAppendedMessage )
            AppendedMessageIndex = appendedMsgIndex;
        else
            AppendedMessageIndex = -1;
    
        // Runs last so the rescan and re-anchoring see the final text, alignment and anchor
        // targets.
        InitAnchors();
    }

    // Init Anchors for all children that update their anchors every frame
    protected void InitAnchors()
    {
        // Dropping the cache makes OnUpdateWidgets rescan the current children.
        _OnUpdateWidgets = null;
        UpdateAnchorsToUpdateForNumFrames();
    }
    
    /// <summary>
    /// Switches cached widgets to per-frame anchoring now and back to OnStart after numFrames
    /// frames (5 by default), so the layout follows the new text size and then settles.
    /// </summary>
    protected void UpdateAnchorsToUpdateForNumFrames( int numFrames = FRAME_ANCHOR_REPEATS, bool includeEmojiTextures = false ) {
        UpdateAnchors( UIRect.AnchorUpdate.OnUpdate, includeEmojiTextures );
        HelperFunctions.DoActionAfterCertainAmountOfFrames( () => {
            UpdateAnchors( UIRect.AnchorUpdate.OnStart, includeEmojiTextures );
        }, numFrames );
    }

    // Appends a message
    public virtual void AppendMessage(string message)
    {
        // The flag stays true once any part of the combined text needs emojis.
        Label.useEmojis = Label.useEmojis || EmojiMgr.Inst.StringHasEmojis( message );
        // A blank line separates the appended text, and the emoji texture joins the anchor pass
        // because new emojis may have been added.
        Label.text += ( "\n\n" + message );
        
        UpdateAnchorsToUpdateForNumFrames( includeEmojiTextures: true );
        
        UpdateChatBackground();
    }
    
    // clears the text out
    public virtual void ClearData()
    {
        // Stops any iTween running on this object before the content is reset.
        iTween.Stop(gameObject);

        // Restores the cached widgets to OnUpdate before forgetting them, so the next scan finds
        // them again.
        if ( _OnUpdateWidgets != null )
            UpdateAnchors( UIRect.AnchorUpdate.OnUpdate );
        _OnUpdateWidgets = null;

        ClearSeparators();

        Label.text = string.Empty;
        Label.color = Color.white;

        // Clear anchors
        Widget.leftAnchor.target = null;
        Widget.rightAnchor.target = null;

        if ( updateTimeMessageCoroutine != null )
        {
            if ( Parent != null )
                Parent.StopCoroutine( updateTimeMessageCoroutine );

            updateTimeMessageCoroutine = null;
        }

        MessageData = null;
    }

    // Sets text size of the chat log message label
    public virtual void SetFontSize(int textSize)
    {
        Label.fontSize = textSize;
        UpdateAnchorsToUpdateForNumFrames( includeEmojiTextures: true );
        ForceResizeCollider( Widget );
        UpdateChatBackground();

        // Separator positions depend on the printed label width, so time messages rebuild them
        // after a size change.
        if (MessageData != null && MessageData.IsTimeMessage)
            InitSeparators(20);
    }

    /// <summary>
    /// Shared by all instances. Indexes 0, 1 and 2 are returned by GetTimeDifferenceReturnWaitIndex
    /// for the minute, hour and day ranges.
    /// </summary>
    protected static readonly WaitForSeconds[] TimeMessageYields = new WaitForSeconds[] { new WaitForSeconds( 61 ), new WaitForSeconds( 3601 ), new WaitForSeconds( 86401 ) }; // 1 minute // 1 hour // 1 day
    /// <summary>
    /// The start time is fixed from the message's epoch milliseconds. Each pass reads the current
    /// server time, relabels, re-anchors the separators to the new label width and waits the
    /// interval for that range, until this object is destroyed.
    /// </summary>
    protected IEnumerator UpdateTimeMessage()
    {
        GWGameState currGameState = GWGameState.Inst;
        System.DateTime startTime = TimeUtil.EpochToDateTime( MessageData.DateMs );
        GameObject checkObject = gameObject;
        while ( checkObject != null )
        {
            int yieldIndex = GetTimeDifferenceReturnWaitIndex( ref Label, ref startTime, currGameState.ServerTime );
            InitSeparators(20);
            yield return TimeMessageYields[yieldIndex];
        }
    }

    /// <summary>
    /// Uses the largest non-zero unit. For example, 2 days 5 hours gives DAYS_AGO with 2 and index
    /// 2; 1 hour 30 minutes gives HOUR_AGO with 1 and index 1; 90 seconds has Minutes 1, so it
    /// shows JUST_NOW with index 0.
    /// </summary>
    private int GetTimeDifferenceReturnWaitIndex( ref UILabel label, ref System.DateTime checkTime, System.DateTime currentTime )
    {
        System.TimeSpan timeDif = currentTime - checkTime;
        if ( timeDif.Days > 0 )
        {
            label.TextId( timeDif.Days > 1 ? "[ROSTER_DAYS_AGO]" : "[ROSTER_DAY_AGO]", timeDif.Days );
            return 2;
        }
        if ( timeDif.Hours > 0 )
        {
            label.TextId( timeDif.Hours > 1 ? "[ROSTER_HOURS_AGO]" : "[ROSTER_HOUR_AGO]", timeDif.Hours );
            return 1;
        }
        if ( timeDif.Minutes > 1 )
            label.TextId( "[ROSTER_MINUTES_AGO]", timeDif.Minutes );
        else label.TextId( "[JUST_NOW]" );
        return 0;
    }

    /// <summary>
    /// Does nothing under the controller scheme; under any other scheme it opens the profile.
    /// </summary>
    public void LaunchMessageOwnerProfileIfNotController() {
        if ( UICamera.currentScheme == UICamera.ControlScheme.Controller )
            return;

        LaunchMessageOwnerProfile();
    }

    public void LaunchMessageOwnerProfile()
    {
        if ( Menu.InputBlocked )
            return;

        // Requires MessageData to be set. An empty sender id or the player's own id opens the
        // player's hero profile; any other id opens that user's profile inside the chat menu
        // system.
        if ( string.IsNullOrEmpty(MessageData.UserId) || MessageData.UserId == GWGameState.Inst.UserData.Id ) {
            GWMenuSuperSystem.Inst.LaunchHeroProfileMenu( GWGameState.Inst.UserData.Id );
        }
        else {
            GWMenuSuperSystem.Inst.LaunchHonorHeroProfileMenu( MessageData.UserId, ChatMenu.Inst.MenuSystem );
        }
    }

    /// <summary>
    /// Places two lines on either side of the label text and reuses existing sprites. Example: a
    /// printed width of 200 gives a half width of 100; with distFromEdge 20, the left line runs
    /// from the label's left edge +20 to its center -120, and the right line from center +120 to
    /// the right edge -20.
    /// </summary>
    protected void InitSeparators( int distFromEdge = 20 )
    {
        if ( SeparatorSpritePrefab == null )
            return;

        if ( separators == null )
            separators = new UISprite[ (int)SeparatorSides.Count ];
        
        Transform labelTransform = Label.transform;
        Vector2 labelPrintedSize = Label.printedSize;
        int halfLabelWidth = Mathf.RoundToInt( Label.printedSize.x * 0.5f );
        const int separatorHeight = 4;
        
        // Without message data, both lines take the Normal type's colour.
        NewChat.MessageType msgType = ( MessageData != null ) ? MessageData.Type : NewChat.MessageType.Normal;
        for ( int i = 0; i < (int)SeparatorSides.Count; i++ ) {
            if ( separators[i] == null )
                separators[i] = GameObjectExtension.InstantiateChild<UISprite>( Label.gameObject, SeparatorSpritePrefab );
            
            bool isLeft = ( i == (int)SeparatorSides.Left );
            
            separators[i].leftAnchor.Set( labelTransform, isLeft ? 0f : 0.5f, distFromEdge + ( isLeft ? 0 : halfLabelWidth ) );
            separators[i].rightAnchor.Set( labelTransform, isLeft ? 0.5f : 1f, ( distFromEdge + ( isLeft ? halfLabelWidth : 0 ) ) * -1 );
            
            separators[i].color = Chat.GetFontColorForMessageType( msgType );
            separators[i].height = separatorHeight;
            
            // The left line is drawn mirrored relative to the right one.
            separators[i].flip = isLeft ? UIBasicSprite.Flip.Horizontally : UIBasicSprite.Flip.Nothing;
            
            separators[i].UpdateAnchors();
        }
    }

    /// <summary>
    /// Destroys the sprites and drops the array, so the next InitSeparators allocates a new one.
    /// </summary>
    public void ClearSeparators()
    {
        if ( separators == null )
            return;

        for ( int i = 0; i < separators.Length; i++ )
        {
            UISprite curSprite = separators[i];
            if ( curSprite == null )
                continue;

            Destroy( curSprite.gameObject );
            separators[i] = null;
        }
        separators = null;
    }

    protected virtual void UpdateChatBackground() {
        if ( Background == null )
            return;
        
        // Deferred to the end of the frame so the label's position and height reflect the new
        // text. Example: label y -30, height 50, pivotOffset.y 1 and BackgroundHeight 60 give
        // max(80, 60) + 5 = 85.
        HelperFunctions.DoActionAtEndOfFrame(() => {
            Background.height = Mathf.Max( Mathf.CeilToInt( Mathf.Abs( Label.transform.localPosition.y ) + Label.height * Label.pivotOffset.y ), BackgroundHeight ) + MessageSpace;
        } );
    }

    /// <summary>
    /// Settles anchors only when the cache already exists, so this call never triggers a scan.
    /// </summary>
    public void UpdateAnchors() {
        if ( _OnUpdateWidgets != null )
            UpdateAnchors( UIRect.AnchorUpdate.OnStart );
    }

    public void UpdateAnchors( UIRect.AnchorUpdate anchorType, bool includeEmojiTexture = false ) {
        // Reading OnUpdateWidgets rebuilds the cache when it is null, and destroyed entries are
        // skipped. Every call also schedules a background resize.
        foreach ( UIWidget widget in OnUpdateWidgets ) {
            if ( widget == null )
                continue;

            widget.updateAnchors = anchorType;
        }

        if ( includeEmojiTexture && Label.emojiTexture != null )
            Label.emojiTexture.updateAnchors = anchorType;

        UpdateChatBackground();
    }
    
    /// <summary>
    /// Only one wait runs at a time; a second call returns the pending coroutine. It is hosted on
    /// GWGameState.Inst so it can keep waiting while this object is inactive.
    /// </summary>
    protected Coroutine IsAttemptingForceResizeCoroutine = null;
    public Coroutine ForceResizeCollider( UIWidget targetWidget )
    {
        if ( targetWidget == null || !targetWidget.autoResizeBoxCollider )
            return null;

        if ( IsAttemptingForceResizeCoroutine == null )
            IsAttemptingForceResizeCoroutine = GWGameState.Inst.StartCoroutine( ForceResizeColliderAsync( targetWidget ) );
        return IsAttemptingForceResizeCoroutine;
    }

    protected IEnumerator ForceResizeColliderAsync( UIWidget targetWidget ) {
        // Checks every frame until the widget is active in the hierarchy or destroyed, then
        // resizes and clears the handle so a later call can start a new wait.
        while ( targetWidget != null && !targetWidget.cachedGameObject.activeInHierarchy )
        {
            yield return null;
        }

        if ( targetWidget != null )
            Widget.ResizeCollider();

        IsAttemptingForceResizeCoroutine = null;
    }
}
