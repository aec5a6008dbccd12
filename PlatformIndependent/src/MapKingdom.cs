/*
 * Places a kingdom shield for the world map as an NGUI widget, draws it to match the player's
 * progress, and forwards touch selection. Init must run first: it stores the progress, positions
 * the widget, subscribes to map changes and camera moves, and then calls RefreshData to set the
 * icon, banner, rank, stars and notifications for the kingdom's status. Fades between maps and the
 * gold-notification pulse run as coroutines on GWGameState, so they keep running while this object
 * is inactive. For the home kingdom only, a coroutine owned by this object re-checks gold
 * collection every 60 seconds while it is enabled. Neighbouring kingdoms are kept in Links, keyed
 * by Direction, for navigation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Loc = LocalizationMgr;

public class MapKingdom : WorldMapTouchMovement
{
    public KingdomData Kingdom
    {
        get
        {
            return KingdomProgress.Kingdom;
        }
    }

    private Coroutine checkGoldCollectCoroutine = null;
    private Coroutine pulseGoldCollectCoroutine = null;

    private bool isInitialised = false;

    protected Camera worldMapCamera = null;
    protected Camera uiCamera = null;

    public UIWidget KingdomWidget;
    public UITexture KingdomIcon;
    public GameObject BannerGroup;
    public UISprite Nameplate;
    public UISprite Stars;
    public UILabel Title;
    public GameObject RankGroup;
    public UILabel Rank;
    public UISprite RankIcon;
    public GameObject RenownGroup;
    public GWSizer RenownSizer;
    public UILabel RenownLabel;
    public UISprite QuestAvailableIcon;
    public UISprite GoldNotification;
    public UISprite Notification;
    public GameObject NotificationGroup;
    public GWProgress KingdomProgress;

    public Vector3 GetDimensions()
    {
        // Width and negated height of the icon, scaled by the uniform scale; with the 0.75 scale
        // set in Init, a 200x100 icon gives (150, -75, 0).
        return new Vector3(KingdomIcon.width, -KingdomIcon.height) * transform.localScale.x;
    }

    /// <summary>
    /// Straight directions are 0 to 3 and their Alt counterparts are 4 to 7, so adding 4 to a
    /// straight direction gives its Alt one; GetLink relies on this.
    /// </summary>
    public enum Direction
    {
        //Straight
        Up,
        Right,
        Down,
        Left,
        //Diagonal
        AltUp,
        AltRight,
        AltDown,
        AltLeft
    };

    /// <summary>
    /// Replaced with an empty dictionary on every Init, so links must be added after Init.
    /// </summary>
    public Dictionary<Direction, MapKingdom> Links = new Dictionary<Direction, MapKingdom>();

    public bool GoldNotificationVisible { get; private set; }

    public Transform Map3DLocation { get; protected set; }

    /// <summary>
    /// Set only by the five-argument Init; when it is null, OnSelectedKingdom does nothing.
    /// </summary>
    private System.Action<MapKingdom> OnSelection;

    private GWUserData UserData
    {
        get
        {
            return GWGameState.Inst.UserData;
        }
    }

    public void Init(WorldMap worldMapParent, GWProgress progress, Transform parent, Transform mapTarget, System.Action<MapKingdom> onTouchSelection)
    {
        this.OnSelection = onTouchSelection;

        this.Init(worldMapParent, progress, parent, mapTarget);
    }

    /// <summary>
    /// The Kingdom property reads through KingdomProgress, so progress must be assigned before the
    /// name and position are read below.
    /// </summary>
    public void Init(WorldMap worldMapParent, GWProgress progress, Transform parent, Transform mapTarget)
    {
        this.WorldMapParent = worldMapParent;
        this.Map3DLocation = mapTarget;

        this.Init(this.WorldMapParent);

        this.KingdomProgress = progress;

        // The object name combines the kingdom's file base with its localized name.
        string kingdomName = LocalizationMgr.Inst.GetEntry(this.Kingdom.Name);
        name = string.Format("{0} - {1}", this.Kingdom.FileBase, kingdomName);

        Links = new Dictionary<Direction, MapKingdom>();

        // If the object becomes active here, OnEnable runs before isInitialised is set, so its
        // EnableCameraMoving call returns early; the call further down subscribes once
        // initialisation is done.
        gameObject.SetActive(true);

        // Position
        transform.parent = parent;
        transform.position = Vector3.zero;
        // Kingdom YPos is negated because NGUI local Y grows upward.
        transform.localPosition = new Vector3(Kingdom.XPos, -Kingdom.YPos);
        transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);

        UILabelExtensionEx.TextId(Title, Kingdom.Name);

        WorldMapManager.Inst.OnMapChanged += OnMapChanged;

        // Must be set before the calls below, because EnableCameraMoving and DisableCameraMoving
        // do nothing until it is true.
        isInitialised = true;

        UpdateUIPosition();

        // Jump to the current visibility state on this map.
        OnMapChanged(WorldMapManager.Inst.ActiveMap, 0.0f);
        EnableCameraMoving();

        RefreshData();
    }

    /// <summary>
    /// Re-reads progress from user data by kingdom id, so it needs an existing KingdomProgress to
    /// find that id.
    /// </summary>
    public void RefreshData()
    {
        // Update user data in case we've refreshed the menu.
        this.KingdomProgress = UserData.GetKingdomProgressData(KingdomProgress.Kingdom.Id);

        bool isCapitol = UserData.HomeKingdomId == Kingdom.Id;

        QuestAvailableIcon.gameObject.SetActive(false);

        switch (KingdomProgress.KingdomStatus)
        {
            case KingdomStatus.Locked:
            {
                // Locked kingdoms are hidden completely; the other branches show the object only
                // when Kingdom.Used is true.
                gameObject.SetActive(false);

                break;
            }
            case KingdomStatus.Unlocked:
            {
                gameObject.SetActive(Kingdom.Used);

                Title.alpha = 0.5f;

                // The shield and rank icon show whether the player's level already meets the
                // kingdom's required level.
                bool hasAvailableLevel = Kingdom.LevelRequired <= UserData.Level;

                SetKingdomIcon(hasAvailableLevel ? "shield_unconquered_available" : "shield_unconquered", 0);
                Nameplate.spriteName = "location_banner_not_owned";
                RankIcon.spriteName = hasAvailableLevel ? "location_rank_unlocked" : "location_rank_locked";
                RenownGroup.SetActive(false);

                Rank.gameObject.SetActive(false);
                Stars.gameObject.SetActive(false);

                NotificationGroup.gameObject.SetActive(false);

                break;
            }
            case KingdomStatus.Owned:
            {
                gameObject.SetActive(Kingdom.Used);

                BannerGroup.gameObject.SetActive(true);

                Stars.gameObject.SetActive(true);
                Rank.gameObject.SetActive(true);

                SetKingdomIcon(Kingdom.FileBase, Kingdom.MapIndex);
                Nameplate.spriteName = isCapitol ? "location_banner_home" : "location_banner_owned";
                RankIcon.spriteName = isCapitol ? "location_rank_home" : "location_rank_owned";

                bool isFaction = Kingdom.IsFaction;

                // Faction kingdoms show renown in place of the rank group.
                RankGroup.SetActive(!isFaction);
                RenownGroup.SetActive(isFaction);

                if (isFaction)
                {
                    RenownLabel.text = HelperFunctions.LocalizeInt(KingdomProgress.Renown);
                    RenownSizer.ForceRefresh();
                }

                int powerRank = GWGameState.Inst.UserData.KingdomProgress[Kingdom.Id.ToString()].PowerRank;
                // A power rank of zero hides the stars, though the sprite name below is still set.
                if (powerRank == 0)
                {
                    Stars.enabled = false;
                }
                else
                {
                    Stars.enabled = true;
                }

                // D2 pads the rank to two digits, e.g. rank 3 gives "power_03".
                Stars.spriteName = "power_" + powerRank.ToString("D2");
                UILabelExtensionEx.TextId(Rank, GetKingdomRank().ToString());
                QuestAvailableIcon.gameObject.SetActive(UserData.GetKingdomQuestId(Kingdom.Id) != 0);
                Title.alpha = 1.0f;

                NotificationGroup.SetActive(KingdomProgress != null && KingdomProgress.HasRankedUpPower);
                if (NotificationGroup.activeSelf)
                {
                    int NUM_CRITICAL_RANK = 5;
                    // Groups power ranks in fives using integer division before the floor:
                    // PowerRank 7 gives (6)/5 = 1, so "star1"; ranks 1 to 5 give "star0", and rank
                    // 0 gives -1/5 = 0, so also "star0".
                    Notification.spriteName = "star" + Mathf.Max(0, Mathf.FloorToInt((KingdomProgress.PowerRank - 1) / NUM_CRITICAL_RANK));
                }

                break;
            }
        }

        UpdateGoldNotification();
    }

    /// <summary>
    /// Moves the NGUI widget so it sits over its 3D anchor as seen by the map camera; it is
    /// subscribed to OnCameraMoved and also runs on every frame of a fade.
    /// </summary>
    public void UpdateUIPosition()
    {
        // A fully transparent widget is not repositioned; OnMapChangedAsync calls this again when
        // it sets the alpha.
        if (Map3DLocation == null ||
            gameObject == null ||
            KingdomWidget.alpha <= 0.0f)
        {
            return;
        }

        // Cameras are cached on first success; if either is still missing, the method leaves and
        // tries again on the next call.
        if (worldMapCamera == null)
        {
            worldMapCamera = WorldMapManager.Inst.MapCamera;

            if (worldMapCamera == null)
            {
                return;
            }
        }

        if (uiCamera == null)
        {
            uiCamera = UICamera.mainCamera;

            if (uiCamera == null)
            {
                uiCamera = UICamera.currentCamera;
            }

            if (uiCamera == null)
            {
                return;
            }
        }

        Vector3 worldPosition = Map3DLocation.position;

        // Converts the 3D world position through both cameras into this transform's position in UI
        // space.
        NGUIMath.OverlayPosition(transform, worldPosition, worldMapCamera, uiCamera);

        Vector3 nguiPosition = transform.localPosition;
        // Zeroes the local depth so the widget stays on the UI plane after the overlay conversion.
        nguiPosition.z = 0.0f;
        transform.localPosition = nguiPosition;
    }

    /// <summary>
    /// Starts a fade only when the widget is clearly in the opposite state: in when it belongs to
    /// the active map and alpha is at most 0.1, out when it does not and alpha is at least 0.9.
    /// Between those values nothing starts, because a fade is already running; that fade calls this
    /// again when it ends.
    /// </summary>
    protected Coroutine OnMapChanged(WorldMapManager.MapType mapType, float duration)
    {
        if (Kingdom == null &&
            gameObject != null)
        {
            return null;
        }

        // The map type's integer value is compared with Kingdom.MapIndex.
        int mapIndex = (int)mapType;

        if (Kingdom.MapIndex == mapIndex &&
            KingdomWidget.alpha <= 0.1f)
        {
            // Started on GWGameState rather than on this object, so the fade is not stopped when
            // this object is deactivated.
            return GWGameState.Inst.StartCoroutine(this.OnMapChangedAsync(true, duration));
        }
        else if (Kingdom.MapIndex != mapIndex &&
            KingdomWidget.alpha >= 0.9f)
        {
            return GWGameState.Inst.StartCoroutine(this.OnMapChangedAsync(false, duration));
        }

        return null;
    }

    protected IEnumerator OnMapChangedAsync(bool shouldDisplay, float duration)
    {
        float targetAlpha = shouldDisplay ? 1.0f : 0.0f;

        if (duration <= 0.0f)
        {
            KingdomWidget.alpha = targetAlpha;
            UpdateUIPosition();

            yield break;
        }

        // FadeWidget reports the end through a callback, so the coroutine waits on a flag and
        // keeps the position updated each frame until it is set.
        bool isComplete = false;
        HelperFunctions.FadeWidget(KingdomWidget, KingdomWidget.alpha, targetAlpha, duration, -1f, null,
        () =>
        {
            isComplete = true;
        } );

        while (!isComplete)
        {
            UpdateUIPosition();

            yield return null;
        }

        // Forces the exact target alpha once the fade ends.
        KingdomWidget.alpha = targetAlpha;

        // The rank-up notification is shown only when the widget is visible and the progress
        // records a power rank-up.
        NotificationGroup.SetActive(targetAlpha > 0.0f && KingdomProgress != null && KingdomProgress.HasRankedUpPower);

        // The active map may have changed again while fading; settle on its current state.
        if (WorldMapManager.Inst != null)
        {
            OnMapChanged(WorldMapManager.Inst.ActiveMap, duration);
        }
    }

    protected Coroutine SetKingdomIcon(string fileBase, int mapIndex = 0)
    {
        return GWGameState.Inst.StartCoroutine(this.SetKingdomIconAsync(fileBase, mapIndex));
    }

    /// <summary>
    /// Loads the shield atlas for the map index, then fits the named sprite inside the widget once
    /// the texture arrives.
    /// </summary>
    protected IEnumerator SetKingdomIconAsync(string fileBase, int mapIndex)
    {
        string shieldFileName = HelperFunctions.GetShieldTextureFilePath(false, mapIndex);

        yield return KingdomIcon.SetTextureName(shieldFileName, fileBase, false, true, onTextureLoaded:
        () =>
        {
            KingdomIcon.FitInWidget(shieldFileName, fileBase, GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Center, false);
        } );
    }

    /// <summary>
    /// Level stored for this kingdom in user data, or 0 when there is no entry.
    /// </summary>
    int GetKingdomRank()
    {
        int rank = 0;
        if(GWGameState.Inst.UserData.KingdomLevels.ContainsKey(KingdomProgress.Kingdom.Id))
        {
            rank = GWGameState.Inst.UserData.KingdomLevels[KingdomProgress.Kingdom.Id];
        }
        return rank;
    }

    string GetRankIcon()
    {
        int rank = GetKingdomRank();
        // Maps level to shield tier: 10 and up gives 3, 8 to 9 gives 2, 5 to 7 gives 1, below 5
        // gives 0, so level 9 gives "levelshield_2".
        if (rank >= 10)
        {
            rank = 3;
        }
        else if (rank >= 8)
        {
            rank = 2;
        }
        else if (rank >= 5)
        {
            rank = 1;
        }
        else
        {
            rank = 0;
        }

        return "levelshield_" + rank;
    }

    /// <summary>
    /// Fraction of completed power tasks; 3 of 4 completed gives 0.75. An empty task array divides
    /// 0 by 0 as floats, which gives NaN.
    /// </summary>
    float GetKingdomProgress()
    {
        int numTasksCompleted = 0;
        TaskProgress[] tasks = GWGameState.Inst.UserData.KingdomProgress[KingdomProgress.Kingdom.Id.ToString()].Tasks;
        if(tasks != null)
        {
            for(int i = 0; i < tasks.Length; i++)
            {
                if(tasks[i].Completed)
                {
                    numTasksCompleted++;
                }
            }

            return (float)numTasksCompleted / (float)tasks.Length;
        }
        else
        {
            Debug.LogError("No kingdom power tasks for kingdom: " + KingdomProgress.Kingdom.Id + ". Defaulting to old way");
        }

        // Used only when the task list is null: the fraction of the way from the current rank's
        // points to the next rank's, e.g. 150 points with thresholds 100 and 200 gives 50 / 100 =
        // 0.5.
        KingdomPower power = GWGameState.Inst.UserData.KingdomPower[KingdomProgress.Kingdom.Id.ToString()];
        int pointsInCurrentRank = power.Points - power.CurrentRankRequiredPoints;
        int pointsForNextRank = power.NextRankRequiredPoints - power.CurrentRankRequiredPoints;

        float percent = (float)pointsInCurrentRank / (float)pointsForNextRank;
        return percent;
    }

    /// <summary>
    /// Restarts the gold check on every enable, stopping any earlier one first so only one check
    /// runs.
    /// </summary>
    private void OnEnable()
    {
        StopCollectionCoroutine();

        int SHIELD_UPDATE_INTERVAL = 60;
        checkGoldCollectCoroutine = StartCoroutine(CheckGoldCollectionAsync(SHIELD_UPDATE_INTERVAL));

        EnableCameraMoving();
    }

    /// <summary>
    /// Subscribes UpdateUIPosition to camera moves and asks for a position update at the end of the
    /// frame.
    /// </summary>
    protected void EnableCameraMoving()
    {
        if (!isInitialised ||
            WorldMapManager.Inst == null)
        {
            return;
        }

        WorldMapManager mapManager = WorldMapManager.Inst;
        mapManager.OnCameraMoved += this.UpdateUIPosition;
        mapManager.ForceUpdateCameraPositionAtEndOfFrame();
    }

    /// <summary>
    /// Unsubscribes from map changes only; camera-move unsubscription is done in OnDisable.
    /// </summary>
    protected void OnDestroy()
    {
        if (!isInitialised ||
            WorldMapManager.Inst == null)
        {
            return;
        }

        WorldMapManager.Inst.OnMapChanged -= OnMapChanged;
    }

    protected void DisableCameraMoving()
    {
        if (!isInitialised ||
            WorldMapManager.Inst == null)
        {
            return;
        }

        WorldMapManager.Inst.OnCameraMoved -= this.UpdateUIPosition;
    }

    private void StopCollectionCoroutine()
    {
        if (checkGoldCollectCoroutine != null)
        {
            StopCoroutine(checkGoldCollectCoroutine);
            checkGoldCollectCoroutine = null;
        }
    }

    /// <summary>
    /// Waits each frame until progress is assigned, then ends straight away unless this is the home
    /// kingdom; for the home kingdom it checks forever at the given interval until stopped on
    /// disable.
    /// </summary>
    private IEnumerator CheckGoldCollectionAsync(float updateDuration = 60)
    {
        while (KingdomProgress == null)
        {
            yield return null;
        }

        if (UserData.HomeKingdomId != Kingdom.Id)
        {
            // Cleared so that StopCollectionCoroutine does not try to stop a coroutine that has
            // already ended.
            checkGoldCollectCoroutine = null;
            yield break;
        }

        // One WaitForSeconds instance is reused for every wait in the loop.
        WaitForSeconds updateDurationYield = new WaitForSeconds(updateDuration);

        while (true)
        {
            UpdateGoldNotification();

            yield return updateDurationYield;
        }
    }

    /// <summary>
    /// Shows the gold badge when gold can be collected, and starts a pulse only when the badge goes
    /// from hidden to shown, so repeated checks do not restart it.
    /// </summary>
    private void UpdateGoldNotification()
    {
        if (KingdomProgress == null)
        {
            return;
        }

        bool wasVisible = GoldNotificationVisible;

        GoldNotificationVisible = UserData.CanCollectGoldFromKingdom(Kingdom.Id);
        GoldNotification.gameObject.SetActive(GoldNotificationVisible);

        if (!wasVisible && GoldNotificationVisible)
        {
            // began showing gold notification, pulse it indefinitely
            if (pulseGoldCollectCoroutine != null)
            {
                GWGameState.Inst.StopCoroutine(pulseGoldCollectCoroutine);
                pulseGoldCollectCoroutine = null;
            }

            pulseGoldCollectCoroutine = GWGameState.Inst.StartCoroutine(PulseGoldNotification());
        }
    }

    /// <summary>
    /// Pulses between full and 0.8 scale while GoldNotificationVisible stays true; while the badge
    /// is inactive in the hierarchy it waits one frame per loop instead.
    /// </summary>
    private IEnumerator PulseGoldNotification(float scaleUpTime = 0.1f, float scaleDownTime = 0.7f, float delay = 0.1f)
    {
        if (GoldNotification == null)
        {
            yield break;
        }

        Vector3 scaleDownVector = new Vector3(0.8f, 0.8f, 0.8f);
        Vector3 scaleUpVector = Vector3.one;

        GameObject goldNotificationGameObject = GoldNotification.gameObject;
        Transform goldNotificationTransform = GoldNotification.transform;

        while(GoldNotificationVisible)
        {
            if (GoldNotification == null)
            {
                yield break;
            }

            if (goldNotificationGameObject.activeInHierarchy)
            {
                yield return HelperFunctions.ScaleTransform(goldNotificationTransform, scaleUpVector, scaleUpTime, -1f, iTween.EaseType.easeInOutQuad);
                yield return HelperFunctions.ScaleTransform(goldNotificationTransform, scaleDownVector, scaleDownTime, -1f, iTween.EaseType.easeInOutQuad);
            }
            else
            {
                yield return null;
            }
        }

        // Clears the handle so the next hidden-to-shown change starts a new pulse.
        pulseGoldCollectCoroutine = null;
    }

    public void SetScale(float value)
    {
        transform.localScale = new Vector3(value, value, value);
    }

    /// <summary>
    /// The integer is cast straight to Direction, so 0 to 7 map to Up to AltLeft.
    /// </summary>
    public void AddLink(int directionIndex, MapKingdom kingdom)
    {
        if (kingdom == null)
        {
            return;
        }

        // Dictionary.Add throws an ArgumentException if this direction already has a link.
        Links.Add((Direction)directionIndex, kingdom);
    }

    public void AddLink(Direction direction, MapKingdom kingdom)
    {
        if (kingdom == null)
        {
            return;
        }

        Links.Add(direction, kingdom);
    }

    /// <summary>
    /// Returns the linked kingdom in a direction unless it is locked; if it is locked, tries the
    /// link four enum values higher, e.g. a locked Right (1) falls back to AltRight (5). It returns
    /// null when no usable link is found.
    /// </summary>
    public MapKingdom GetLink(Direction direction)
    {
        if (Links.ContainsKey(direction))
        {
            if (Links[direction].KingdomProgress.KingdomStatus != KingdomStatus.Locked)
            {
                return Links[direction];
            }

            //We are just checking in the opposite diagonal direction since the given direction is locked.
            if (Links.ContainsKey(direction + 4) && Links[direction + 4].KingdomProgress.KingdomStatus != KingdomStatus.Locked)
            {
                return Links[direction + 4];
            }
        }

        return null;
    }

    public void OnSelectedKingdom()
    {
        if (OnSelection != null)
        {
            OnSelection(this);
        }
    }

    protected override void OnPress(bool isDown)
    {

    }

    public override void OnEnter()
    {

    }

    /// <summary>
    /// Stops the gold polling and the camera-move subscription while disabled; OnEnable restores
    /// both.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();

        StopCollectionCoroutine();
        DisableCameraMoving();
    }
}
