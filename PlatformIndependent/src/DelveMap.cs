/*
 * Shows a delve's room map with one node per room and lets a gamepad move a selector across it,
 * snapping to the nearest room when input stops. A menu implementing DelveMapParent calls Init,
 * which sizes and reuses the node array, then RefreshMapData, which passes each room's data to its
 * node, selects the current room and updates the labels and the finish button. Selecting a room,
 * by the confirm button or by a node's callback after the selector arrives, opens the room info
 * menu. Finishing submits the delve and plays the chest rewards, then reinitialises this map for
 * live-event delves or replaces the menu otherwise. While the selector animates or the submit
 * runs, InputBlocked is true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DelveMap : MonoBehaviour
{
    const string FilePathDirectory = "Delve/Maps/";
    const string FilePathExtension = ".png";

    /// <summary>
    /// Builds the map image path: for fileBase "Cave" it gives "Delve/Maps/Cave.png". InitAsync
    /// hands this path, with the same file base, to MapTexture.
    /// </summary>
    public static string GetFilePath(string fileBase)
    {
        return String.Format(FilePathDirectory + "{0}" + FilePathExtension, fileBase);
    }

    //  UI Prefabs
    [SerializeField] public UIWidget MapArea;
    [SerializeField] public UIWidget RoomsParent;
    [SerializeField] public UITexture MapTexture;
    [SerializeField] public UILabel LairNameLabel;
    [SerializeField] public UITexture ChestTexture;
    [SerializeField] public UILabel ChestLevel;
    [SerializeField] public UILabel TreasureMultiplierLabel;
    [SerializeField] public UILabel DelveLevelLabel;
    [SerializeField] public UISprite RoomSelector;
    [SerializeField] public GWButton CompleteDelveButton;

    [SerializeField] public DelveMapNode MapNodePrefab;

    /// <summary>
    /// Upper bound in seconds on the selector's animated move to a node. Shorter moves take 0.005 s
    /// per unit of distance.
    /// </summary>
    [SerializeField] public float MoveToSelectedNodeHighlightDuration = 0.5f;
    /// <summary>
    /// Selector travel speed at full stick deflection, further scaled by the global sensitivity in
    /// Update.
    /// </summary>
    [SerializeField] public float SelectedHighlightSpeed;

    /// <summary>
    /// One slot per room, indexed like DelveProgress.Rooms. A slot stays null when its room entry
    /// is null.
    /// </summary>
    private DelveMapNode[] DelveRoomObjects;
    /// <summary>
    /// Non-null while the selector is animating toward a node; the move's completion callback
    /// clears it.
    /// </summary>
    private Coroutine RoomSelectorMovementCoroutine;
    private DelveMapNode SelectedDelveMapNode;
    /// <summary>
    /// Set while the stick or D-pad moves the selector, so Update snaps to a node only once, on the
    /// first frame after input stops.
    /// </summary>
    private bool SelectionMoved;
    private DelveMapParent MapParent;
    /// <summary>
    /// Count serves as the no-live-event value, and RefreshMapData resets to it on each refresh.
    /// </summary>
    private LiveEventsData.EventType DelveEventType = LiveEventsData.EventType.Count;
    public DelveDataProgress DelveProgress { get; private set; }
    public bool InputBlocked { get { return RoomSelectorMovementCoroutine != null || SubmitDelveRunning; } }

    void Start()
    {
        // The handler is added to a static event, so OnDestroy must remove it or the event keeps
        // calling into a destroyed map.
        GameController.OnPrimaryControlMethodChanged += OnControllerInputMethodChanged;
    }

    void OnDestroy()
    {
        GameController.OnPrimaryControlMethodChanged -= OnControllerInputMethodChanged;
    }

    /// <summary>
    /// Runs InitAsync on the game state object. The returned Coroutine lets callers such as
    /// FinishCurrentDelveAsync yield until the map texture has been set.
    /// </summary>
    public Coroutine Init(DelveDataProgress delveProgress, DelveMapParent parent)
    {
        return GWGameState.Inst.StartCoroutine(InitAsync(delveProgress, parent));
    }

    protected IEnumerator InitAsync(DelveDataProgress delveProgress, DelveMapParent parent)
    {
        // A null progress leaves the map untouched. A null room list stops the setup after the
        // name and level labels are set.
        if (delveProgress == null)
        {
            Debug.LogWarning("No Delve progress passed to the map initialization");

            yield break;
        }

        LairNameLabel.TextId(delveProgress.Name);
        DelveLevelLabel.TextId("[LEVEL_NUMBER]", delveProgress.Level);

        var delveRoomData = delveProgress.Rooms;

        if (delveRoomData == null)
        {
            yield break;
        }

        MapParent = parent;

        if (CompleteDelveButton != null)
        {
            CompleteDelveButton.Init(MapParent.GetParentMenu());
        }

        // Reuses nodes from a previous Init. When the new delve has fewer rooms, nodes past the
        // new length are destroyed from the end before the array shrinks; when it has more,
        // Array.Resize keeps the existing nodes and adds null slots. For 8 old nodes and 5 rooms,
        // slots 7 down to 5 are destroyed.
        if (DelveRoomObjects != null)
        {
            if (delveRoomData.Length < DelveRoomObjects.Length)
            {
                for (var i = DelveRoomObjects.Length - 1; i >= delveRoomData.Length; --i)
                {
                    if (DelveRoomObjects[i] != null)
                        Destroy(DelveRoomObjects[i].gameObject);
                }
            }

            if (delveRoomData.Length != DelveRoomObjects.Length)
            {
                Array.Resize(ref DelveRoomObjects, delveRoomData.Length);
            }
        }
        else
        {
            DelveRoomObjects = new DelveMapNode[delveRoomData.Length];
        }

        var mapAreaGameObject = RoomsParent.gameObject;

        for (var i = 0; i < delveRoomData.Length; ++i)
        {
            //  If the entry is null then we're probably recycling the room data from a previous data set so we don't have to worry about it
            if (delveRoomData[i] == null || DelveRoomObjects[i] != null)
            {
                // Existing nodes are reused, and a null entry gets no node; RefreshMapData and
                // FindNearestNode skip that slot.
                continue;
            }

            // Children are named with a two-digit zero-padded index: Room00, Room01 and so on.
            var newNode = mapAreaGameObject.InstantiateChild(MapNodePrefab, "Room" + i.ToString("00"));

            newNode.Init(MapParent.GetParentMenu());

            DelveRoomObjects[i] = newNode;
        }

        RefreshMapData(delveProgress);

        // The texture request comes last, so the coroutine returned by Init finishes only after
        // the map image is set.
        yield return MapTexture.SetTextureNameFromGraphicsDir(GetFilePath(delveProgress.FileBase), delveProgress.FileBase);
    }

    /// <summary>
    /// Can run again without Init, as DelveMenu.RefreshDelveProgress does, but it only covers rooms
    /// that already have nodes. Slots beyond the room list, or with no node or no data, are
    /// skipped.
    /// </summary>
    public void RefreshMapData(DelveDataProgress delveProgress)
    {
        DelveEventType = LiveEventsData.EventType.Count;
        DelveProgress = delveProgress;

        var delveRoomData = DelveProgress.Rooms;

        if (delveRoomData == null)
        {
            return;
        }

        // For live-event delves the event type is looked up by delve Id and later passed to the
        // room info menu. If no event data is found, it stays Count.
        if (DelveProgress.IsLiveEventDelve)
        {
            var liveEventData = GWGameState.Inst.GetLiveEventDataFromId(DelveProgress.Id);

            if (liveEventData != null)
            {
                DelveEventType = liveEventData.Type;
            }
        }

        for (var i = 0; i < DelveRoomObjects.Length; ++i)
        {
            if (i < delveRoomData.Length && DelveRoomObjects[i] != null && delveRoomData[i] != null)
            {
                // Each node gets SetSelectedMapNode(int) as its callback, so pressing a node
                // animates the selector to it and then opens its room info.
                DelveRoomObjects[i].RefreshRoomData(delveRoomData[i], DelveProgress.Level, i, MapTexture, SetSelectedMapNode);
            }
        }

        // Jumps the selector straight to the saved current room with highlightOnly set, so a
        // refresh never opens a room menu.
        SetSelectedMapNode(DelveProgress.CurrentRoomIndex, true, true);

        if (TreasureMultiplierLabel != null)
        {
            TreasureMultiplierLabel.text = String.Format("x{0}", DelveProgress.TreasureMultiplier.LocalizeFloat('#'));
        }

        if (ChestTexture != null)
        {
            GWGameState.Inst.StartCoroutine(IconTextureHelper.SetDelveChestImage(ChestTexture, DelveProgress.ChestLevel));
        }

        if (ChestLevel != null)
        {
            // Shows the none text first; it is replaced by the level when the chest level is above
            // zero.
            ChestLevel.TextId("[NONE]");

            if (DelveProgress.ChestLevel > 0)
            {
                ChestLevel.TextId("[LEVEL_NUMBER]", DelveProgress.ChestLevel);
            }
        }

        if (CompleteDelveButton != null)
        {
            switch (DelveProgress.Status)
            {
                case DelveDataProgress.ProgressStatus.Complete:
                    // A complete delve offers to claim rewards when a chest was earned, or to
                    // leave when the chest level is zero. Any other status offers running away.
                    CompleteDelveButton.Label.TextId(DelveProgress.ChestLevel > 0 ? "[CLAIM_REWARDS]" : "[LEAVE_DELVE]");
                    break;
                default:
                    CompleteDelveButton.Label.TextId("[RUN_AWAY]");
                    break;
            }

            // Relies on the order of the status enum: every status up to and including Cleared
            // disables the button, matching the early return in FinishCurrentDelve.
            CompleteDelveButton.Disabled = DelveProgress.Status <= DelveDataProgress.ProgressStatus.Cleared;
        }

        // Reapplies the button's visibility, because Disabled may have just changed.
        OnControllerInputMethodChanged(GameController.PrimaryController.CurrentInputType);
    }

    private void OnControllerInputMethodChanged(GameController.InputType newControllerType)
    {
        if (CompleteDelveButton != null)
        {
            // With touch input the button is always shown; with any other input type it is hidden
            // while disabled.
            CompleteDelveButton.gameObject.SetActive(newControllerType == GameController.InputType.Touch || !CompleteDelveButton.Disabled);
        }
    }

    void Update()
    {
        // Free selector movement runs only with a gamepad. It stops while an animated move is in
        // progress or while another menu, chat, a dialog or a tutorial is in front.
        if (GameController.PrimaryController.CurrentInputType != GameController.InputType.Controller || RoomSelectorMovementCoroutine != null)
        {
            return;
        }

        if (GWMenuSuperSystem.Inst.IsChatMenuActive || GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() != MapParent.GetParentMenu() ||
            MessageDialog.ShowingDialog || TutorialMenu.TutorialActive)
        {
            return;
        }

        var controller = GameInput.Inst.PrimaryController;
        var normVec = controller.LeftStick;

        // The D-pad is read only when the stick is at rest. Opposite directions cancel, and the
        // vector is not normalized, so a diagonal moves about 1.41 times as fast as a single
        // direction.
        if (normVec.sqrMagnitude <= float.Epsilon)
        {
            if (controller.IsButtonPressed(GameController.Buttons.DPadDown))
            {
                normVec.y -= 1f;
            }
            if (controller.IsButtonPressed(GameController.Buttons.DPadLeft))
            {
                normVec.x -= 1f;
            }
            if (controller.IsButtonPressed(GameController.Buttons.DPadUp))
            {
                normVec.y += 1f;
            }
            if (controller.IsButtonPressed(GameController.Buttons.DPadRight))
            {
                normVec.x += 1f;
            }
        }

        if (normVec.sqrMagnitude > float.Epsilon)
        {
            SelectionMoved = true;

            // Frame-rate independent step: speed times sensitivity times frame time.
            float scale = SelectedHighlightSpeed * GWGameState.ControllerMapHighlightSensitivity * Time.deltaTime;
            var delta = normVec * scale;
            var targetPos = RoomSelector.cachedTransform.localPosition + (Vector3)delta;

            // The allowed range keeps the whole selector sprite on the map, from half the sprite's
            // size up to the texture size minus half the sprite's size. For a 1000 by 600 map and
            // a 40 by 40 selector, x stays within 20 to 980 and y within 20 to 580.
            var xExtent = new Vector2(MapTexture.width, MapTexture.height);
            var markerExtentX = RoomSelector.width / 2f;
            var markerExtentY = RoomSelector.height / 2f;

            xExtent.x -= markerExtentX;
            xExtent.y -= markerExtentY;


            if (targetPos.x < xExtent.x && targetPos.x > markerExtentX && targetPos.y < xExtent.y && targetPos.y > markerExtentY)
            {
                RoomSelector.cachedTransform.localPosition = targetPos;
            }
            else
            {
                // Outside that range each axis is clamped separately, so the selector can still
                // slide along an edge.
                targetPos.x = Mathf.Clamp(targetPos.x, markerExtentX, xExtent.x);
                targetPos.y = Mathf.Clamp(targetPos.y, markerExtentY, xExtent.y);
                RoomSelector.cachedTransform.localPosition = targetPos;
            }
        }
        else
        {
            // The first frame with no input after movement snaps the selector to the nearest room
            // with an animated, highlight-only move.
            if (SelectionMoved)
            {
                SelectionMoved = false;
                var nearestNode = FindNearestNode(RoomSelector.cachedTransform.localPosition);
                SetSelectedMapNode(nearestNode, false, true);
            }
        }
    }

    /// <summary>
    /// Linear scan comparing squared distance in x and y only, ignoring depth. It returns null if
    /// every slot is null, and the first of several equally near nodes wins.
    /// </summary>
    public DelveMapNode FindNearestNode(Vector3 localPosition)
    {
        DelveMapNode mapNode = null;
        var minSqrMagnitude = float.MaxValue;

        foreach (var node in DelveRoomObjects)
        {
            if (node == null)
                continue;

            var diff = (Vector2)(node.transform.localPosition - localPosition);

            if (diff.sqrMagnitude < minSqrMagnitude)
            {
                minSqrMagnitude = diff.sqrMagnitude;
                mapNode = node;
            }
        }

        return mapNode;
    }

    /// <summary>
    /// Overload used as the node callback: an animated move that opens the room info when it
    /// completes.
    /// </summary>
    public void SetSelectedMapNode(int mapNodeIndex)
    {
        SetSelectedMapNode(mapNodeIndex, false, false);
    }

    public void SetSelectedMapNode(int mapNodeIndex, bool moveInstantly, bool highlightOnly)
    {
        // Indexes at or past the node count are ignored.
        if (mapNodeIndex < DelveRoomObjects.Length)
        {
            SetSelectedMapNode(DelveRoomObjects[mapNodeIndex], moveInstantly, highlightOnly);
        }
    }

    public void SetSelectedMapNode(DelveMapNode mapNode, bool moveInstantly, bool highlightOnly)
    {
        var targetPos = mapNode.transform.localPosition;

        // An instant move updates the selection without starting a coroutine, so it triggers
        // neither InputBlocked nor OnNodeSelected.
        if (moveInstantly)
        {
            RoomSelector.cachedTransform.localPosition = targetPos;
            SelectedDelveMapNode = mapNode;
        }
        else
        {
            // The move is stopped on the parent menu, the same object MoveToTransform is told to
            // run it on below. A new move replaces any move already in flight.
            if (RoomSelectorMovementCoroutine != null)
            {
                MapParent.GetParentMenu().StopCoroutine(RoomSelectorMovementCoroutine);
            }

            var duration = 0f;
            var diff = (targetPos - RoomSelector.cachedTransform.localPosition).sqrMagnitude;

            if (diff > float.Epsilon)
            {
                // Duration grows with distance but is capped: 60 units gives 0.3 s, and 200 units
                // gives 1.0 s, capped to the default 0.5 s. A zero-length move keeps a duration of
                // 0.
                duration = Mathf.Min((targetPos - RoomSelector.cachedTransform.localPosition).magnitude * 0.005f, MoveToSelectedNodeHighlightDuration);
            }

            SelectedDelveMapNode = mapNode;

            RoomSelectorMovementCoroutine = RoomSelector.cachedTransform.MoveToTransform(targetPos, duration, -1, iTween.EaseType.easeInQuint, MapParent.GetParentMenu(), null, delegate
            {
                // Clearing the field unblocks input. The node that opens is whichever one is
                // selected when the move finishes.
                RoomSelectorMovementCoroutine = null;
                if (!highlightOnly)
                {
                    OnNodeSelected(SelectedDelveMapNode);
                }
            });
        }
    }

    /// <summary>
    /// Returns true to mark the event as handled. While input is blocked, every event is swallowed
    /// so DelveMenu does not pass it on.
    /// </summary>
    public bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (InputBlocked)
        {
            return true;
        }

        if (controllerEvent.IsConfirmButton)
        {
            OnNodeSelected(SelectedDelveMapNode);

            return true;
        }
        else if (controllerEvent.Button == GameController.Buttons.North)
        {
            // The North face button finishes the delve or runs away from it.
            FinishCurrentDelve();

            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Keeps FinishCurrentDelveAsync from running twice and also feeds InputBlocked.
    /// </summary>
    bool SubmitDelveRunning = false;

    public void OnNodeSelected(DelveMapNode mapNode)
    {
        // Nodes with no room progress or with a negative room Id cannot be opened.
        if (mapNode.DelveRoomProgress == null || mapNode.DelveRoomProgress.Id < 0)
        {
            return;
        }

        // Records the opened room as current, so a later RefreshMapData puts the selector back on
        // it.
        DelveProgress.CurrentRoomIndex = mapNode.DelveRoomIndex;

        var roomData = mapNode.DelveRoomProgress;

        // The unlocked flag passed to the room info menu is true only for rooms with Unlocked
        // status.
        GWMenuSuperSystem.Inst.LaunchRoomInfoMenu(new RoomInfoMenu.RoomInfoData(
            roomData.RoomProgress,
            mapNode.DelveRoomIndex,
            DelveProgress.KingdomId,
            RoomCard.CardStyles.Room,
            roomData.Status == DelveRoomData.RoomStatus.Unlocked,
            DelveEventType, DelveProgress.Id));
    }

    public void FinishCurrentDelve()
    {
        if (DelveProgress.IgnoreDelveMode || DelveProgress.Status <= DelveDataProgress.ProgressStatus.Cleared)
        {
            return;
        }

        if (DelveProgress.Status != DelveDataProgress.ProgressStatus.Complete)
        {
            // Before confirming a run-away, a troop for the dialog art is chosen from the feature
            // list plus the kingdom's released troops. The search starts at a random index and
            // stops at the first id with troop data. With no candidates, or no data found, the
            // dialog gets no layout.
            var delveRunAwayTroops = new List<int>(GWGameState.Inst.Features.DelveRunAwayTroopIds);

            var delveKingdomInfo = KingdomDataMgr.Inst.GetKingdomData(DelveProgress.KingdomId);

            if (delveKingdomInfo != null)
            {
                delveRunAwayTroops.AddRange(delveKingdomInfo.ReleasedTroopIds);
            }

            GWTroopData troopData = null;
            var startIndex = UnityEngine.Random.Range(0, delveRunAwayTroops.Count);

            for (var i = 0; i < delveRunAwayTroops.Count && troopData == null; ++i)
            {
                troopData = GWTroopDataMgr.Inst.GetTroopData(delveRunAwayTroops[startIndex]);
                startIndex = (startIndex + i) % delveRunAwayTroops.Count;
            }

            MessageDialog.ShowMessage("[RUN_AWAY]", DelveProgress.IsLiveEventDelve ? "[DELVE_RUN_AWAY_CONFIRM_LIVE_EVENT]" : "[DELVE_RUN_AWAY_CONFIRM]",
                "[STAY]", "[RUN_AWAY]", FinishDelveConfirm, troopData != null
                    ? new MessageDialog.LayoutData(DelveProgress.KingdomId, troopData.FileBase, HelperFunctions.GetTroopTextureFilePath(troopData.FileBase))
                    : null);
        }
        else
        {
            // A complete delve skips the confirmation and goes straight to the submit.
            FinishDelveConfirm(1);
        }
    }

    void FinishDelveConfirm(int results)
    {
        // Only result 1 starts the submit; any other result leaves the delve as it is.
        if (results == 1)
        {
            GWGameState.Inst.StartCoroutine(FinishCurrentDelveAsync());
        }
    }

    public IEnumerator FinishCurrentDelveAsync()
    {
        if (SubmitDelveRunning)
        {
            Debug.LogWarning("FinishCurrentDelveAsync called twice?");
            yield break;
        }

        SubmitDelveRunning = true;

        GWMenuSuperSystem.Inst.PushLoadingScreen();

        // Success, judged by the end room's status, and the chest level are both read before the
        // submit request is made.
        var delveSuccessful = DelveProgress.Rooms[DelveProgress.EndRoomIndex].Status == DelveRoomData.RoomStatus.Complete;
        var delveChestLevel = DelveProgress.ChestLevel;

        var submitDelveLoader = GWSubmitDelveLoader.Inst;
        submitDelveLoader.SetupDelveRequestData(DelveProgress.Id);
        yield return submitDelveLoader.Load();

        if (submitDelveLoader.GetFailed())
        {
            // On failure the loading screen is popped and SubmitDelveRunning cleared, so finishing
            // can be retried.
            GWMenuSuperSystem.Inst.PopLoadingScreen();
            SubmitDelveRunning = false;
            yield break;
        }

        // Achievements and the trophy are checked only when the end room was complete. The trophy
        // is awarded once the kingdom's no-death delve level reaches the delve start level.
        if (delveSuccessful)
        {
            var delveKingdomProgress = GWGameState.Inst.UserData.GetKingdomProgressData(DelveProgress.KingdomId);

            if (delveKingdomProgress != null)
            {
                PlatformIndependent.AchievementManager.UpdateAchievementStatic(GWAchievements.AchievementID.DelvesCompleted, delveKingdomProgress.CurrentDelveLevelNoDeaths);

                GWTrophyMgr.Inst.AwardTrophyChecked("Die Another Day", delveKingdomProgress.CurrentDelveLevelNoDeaths >= GWGameState.Inst.Features.DelveStartLevel);

                // Check new kingdom renown achievements
                KingdomDataMgr.CheckRenownAchievements(delveKingdomProgress);
            }
        }

        // Simple chest rewards take priority over plain chest rewards. Either path drops the
        // loading screen for the reward menus and waits while an unlocks list, chest reveal or
        // reward help popup is on top. It then waits one more frame and pushes the loading screen
        // again.
        if (submitDelveLoader.Results.ChestSimpleRewards != null && submitDelveLoader.Results.ChestSimpleRewards.Length > 0)
        {
            GWMenuSuperSystem.Inst.PopLoadingScreen();
            
            var simpleRewards = submitDelveLoader.Results.ChestSimpleRewards;

            yield return GWMenuSuperSystem.Inst.TryLaunchDelveChestContentsMenu(simpleRewards, delveChestLevel);

            var delveChestContentMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() as RevealDelveChestContentsMenu;

            while (delveChestContentMenu != null)
            {
                yield return null;
            }

            GWMenuSuperSystem.Inst.ShowAllUnlocks(simpleRewards, false, false, null, delegate
            {
                GWMenuSuperSystem.Inst.ReturnToMapOrQuest(false);
            });

            // Wait for confirmation
            var menuSystem = GWMenuSuperSystem.Inst.PrimaryMenuSystem;
            while (menuSystem.GetTopMenu().GetType() == typeof(UnlocksListMenu) || menuSystem.GetTopMenu().GetType() == typeof(RevealDelveChestContentsMenu) ||
                menuSystem.GetTopMenu().GetType() == typeof(RewardHelpPopup))
            {
                yield return null;
            }

            yield return null;

            GWMenuSuperSystem.Inst.PushLoadingScreen();
        }
        else if (submitDelveLoader.Results.ChestRewards != null && submitDelveLoader.Results.ChestRewards.Length > 0)
        {
            // Same sequence for plain chest rewards, except that the unlocks list is shown without
            // a reward list.
            GWMenuSuperSystem.Inst.PopLoadingScreen();
            yield return GWMenuSuperSystem.Inst.TryLaunchDelveChestContentsMenu(submitDelveLoader.Results.ChestRewards, delveChestLevel);

            var delveChestContentMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() as RevealDelveChestContentsMenu;

            while (delveChestContentMenu != null)
            {
                yield return null;
            }

            GWMenuSuperSystem.Inst.ShowAllUnlocks(null, false, false, null, delegate
            {
                GWMenuSuperSystem.Inst.ReturnToMapOrQuest(false);
            });

            var menuSystem = GWMenuSuperSystem.Inst.PrimaryMenuSystem;
            while (menuSystem.GetTopMenu().GetType() == typeof(UnlocksListMenu) || menuSystem.GetTopMenu().GetType() == typeof(RevealDelveChestContentsMenu) ||
                menuSystem.GetTopMenu().GetType() == typeof(RewardHelpPopup))
            {
                yield return null;
            }

            yield return null;

            GWMenuSuperSystem.Inst.PushLoadingScreen();
        }

        // A live-event delve reloads in place. The map fades out, Init rebuilds it from the latest
        // progress for this Id, the loading screen is removed, and the map fades back in over one
        // second.
        if (DelveProgress.IsLiveEventDelve)
        {
            yield return MapArea.FadeWidget(MapArea.alpha, 0f, 0.25f);

            yield return Init(GWGameState.Inst.GetDelveDataProgress(DelveProgress.Id), MapParent);

            GWMenuSuperSystem.Inst.PopLoadingScreen();

            yield return MapArea.FadeWidget(MapArea.alpha, 1f, 1f);
        }
        else
        {
            // Other delves open a fresh delve menu and then remove this map's menu from beneath
            // it.
            yield return GWMenuSuperSystem.Inst.LaunchDelveMenu(DelveProgress.Id);
            GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopBackgroundMenu(MapParent.GetParentMenu());
            GWMenuSuperSystem.Inst.PopLoadingScreen();
        }

        // Cleared only here and on the failure path, so InputBlocked stays true until the whole
        // flow ends.
        SubmitDelveRunning = false;
    }
}
