using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// This class manages the map kingdoms. It handles selection, links so the user can scroll between kingdoms, and how they scale with zooming.
/// </summary>
[Serializable]
public class MapKingdomManager
{
    /// <summary>
    /// Parent world map UI.
    /// </summary>
    private WorldMap WorldMap;

    /// <summary>
    /// Manager for managing the map. Used to update some parameters referring to the top terrain layer should something
    /// be unlocked through kingdom completion.
    /// </summary>
    private MapManager MapManager;

    /// <summary>
    /// A GameObject that holds all the kingdom nodes within its transform.
    /// </summary>
    public GameObject KingdomsLayer;

    /// <summary>
    /// A prefab that holds the MapKingdom UI element.
    /// </summary>
    public MapKingdom KingdomPrefab;

    /// <summary>
    /// The UI element that is used for kingdom selection.
    /// </summary>
    public MapKingdom SelectedKingdom;

    /// <summary>
    /// The 'highlighted' UI element that is used to show which kingdom is the selected kingdom.
    /// </summary>
    public UISprite SelectedHighlight;

    /// <summary>
    /// There are a list of references to all kingdom nodes instantiated on the map.
    /// </summary>
    public List<MapKingdom> Kingdoms;

    /// <summary>
    /// The max zoom value.
    /// </summary>
    public float ZoomMax;

    /// <summary>
    /// The min zoom value.
    /// </summary>
    public float ZoomMin;

    /// <summary>
    /// The actual zoom value determined by normalised zooming (this is the actual value used before clamping).
    /// </summary>
    public float ZoomValue;
    
    /// <summary>
    /// Remembers the last selected kingdom for each map so that it will then be based upon once returned to that
    /// map.
    /// </summary>
    public MapKingdom[] SelectedMapKingdoms = new MapKingdom[2];

    /// <summary>
    /// tracks the current movement coroutine used to move the kingdom selection around the map.
    /// </summary>
    public Coroutine MoveSelectionCoroutine { get; private set; }
    
    /// <summary>
    /// Init the map kingdom manager.
    /// </summary>
    /// <param name="worldMap"></param>
    public void Init(WorldMap worldMap, MapManager mapManager)
    {
        WorldMap = worldMap;
        MapManager = mapManager;

        // Kingdoms must exist before links, home selection and cloud hiding, which all look them
        // up.
        CreateKingdoms();
        LoadKingdomLinks();
        SetSelectedKingdom(GetHomeKingdom(), true, true);
        HideClouds(worldMap);

        // Zoom is tracked on each camera move; Update runs after it so the highlight follows the
        // moved kingdoms.
        WorldMapManager.Inst.OnCameraMoved += UpdateZoom;
        WorldMapManager.Inst.OnCameraMovedAfter += Update;

        UpdateZoom();
    }
    
    /// <summary>
    /// Refreshes cached data that this class references.
    /// </summary>
    public void RefreshData()
    {
        foreach (MapKingdom kingdom in Kingdoms)
        {
            kingdom.RefreshData();
        }
        HideClouds(WorldMap);
    }

    /// <summary>
    /// This instantiates each kingdom map node and adds it as a child of the specified parent.
    /// </summary>
    private void CreateKingdoms()
    {
        WorldMapManager.MapType mapType = WorldMapManager.MapType.Main;
        WorldMapManager.Inst.InitKingdomLocations(KingdomDataMgr.Inst.KingdomData, mapType);
        WorldMap.OnMapChange(mapType);

        var parent = KingdomsLayer.transform;
        // Kingdoms on the map come from the player's progress, so kingdoms without progress have
        // no marker.
        foreach (GWProgress progress in GWGameState.Inst.UserData.KingdomProgress.Values) {
            // skip tutorial kingdoms
            if (progress.Kingdom.Tutorial) {
                continue;
            }

            GameObject kingdomObject = UnityEngine.Object.Instantiate(KingdomPrefab.gameObject);
            MapKingdom kingdom = kingdomObject.GetComponent<MapKingdom>();
            KingdomData kingdomData = progress.Kingdom;
            Transform kingdomParent = WorldMapManager.Inst.GetMapKingdomTransform(kingdomData.Id, kingdomData.MapIndex);

            kingdom.Init(WorldMap, progress, parent, kingdomParent, OnTouchSelectKingdom);
            Kingdoms.Add(kingdom);
        }
    }

    /// <summary>
    /// This is for setting up the kingdom links. Links are to determine which direction the cursor will move after 
    /// left or right is pressed the corresponding map kingdom is found by searching the specified array.
    /// </summary>
    private void LoadKingdomLinks()
    {
        KingdomLink[] kingdomLinks = GWGameState.Inst.KingdomLinks;
        if (kingdomLinks != null) {
            KingdomLink link;
            MapKingdom mapKingdom;
            MapKingdom linkKingdom;

            float xDelta;
            float yDelta;

            // from and to are reused for every link; to keeps the value from the last branch that
            // set it.
            MapKingdom.Direction from = MapKingdom.Direction.Down;
            MapKingdom.Direction to = MapKingdom.Direction.Up;
            for (int i = 0; i < kingdomLinks.Length; i++) {
                link = kingdomLinks[i];
                if (link == null) {
                    continue;
                }

                mapKingdom = GetKingdom(link.Kingdom);
                if (mapKingdom == null) {
                    continue;
                }

                var x = mapKingdom.Kingdom.XPos;
                var y = mapKingdom.Kingdom.YPos;

                foreach (int linkInt in link.Links) {
                    linkKingdom = GetKingdom(linkInt);
                    if (linkKingdom == null) {
                        continue;
                    }

                    xDelta = Mathf.Abs(x - linkKingdom.Kingdom.XPos);
                    yDelta = Mathf.Abs(y - linkKingdom.Kingdom.YPos);

                    // The larger axis picks the direction, so a tie counts as vertical.
                    if (xDelta > yDelta) {
                        from = x < linkKingdom.Kingdom.XPos ? MapKingdom.Direction.Right : MapKingdom.Direction.Left;
                    }
                    else {
                        from = y < linkKingdom.Kingdom.YPos ? MapKingdom.Direction.Up : MapKingdom.Direction.Down;
                    }

                    // A taken direction moves to its Alt slot; if the Alt slot is also taken, the
                    // link is dropped.
                    if (mapKingdom.Links.ContainsKey(from)) {
                        switch (from) {
                            case MapKingdom.Direction.Down:
                                from = MapKingdom.Direction.AltDown;
                                break;
                            case MapKingdom.Direction.Up:
                                from = MapKingdom.Direction.AltUp;
                                break;
                            case MapKingdom.Direction.Right:
                                from = MapKingdom.Direction.AltRight;
                                break;
                            case MapKingdom.Direction.Left:
                                from = MapKingdom.Direction.AltLeft;
                                break;
                            default:
                                Debug.LogWarning(String.Format("No more link space available in the {0} on {1}",
                                    from.ToString(), mapKingdom.name));
                                break;
                        }
                    }

                    if (!mapKingdom.Links.ContainsKey(from)) {
                        mapKingdom.AddLink(from, linkKingdom);
                    }

                    // Lower numbers will always be the target.
                    if (linkInt < link.Kingdom) {
                        switch (from) {
                            case MapKingdom.Direction.Up:
                                to = MapKingdom.Direction.Down;
                                break;
                            case MapKingdom.Direction.AltUp:
                                to = MapKingdom.Direction.AltDown;
                                break;
                            case MapKingdom.Direction.Down:
                                to = MapKingdom.Direction.Up;
                                break;
                            case MapKingdom.Direction.AltDown:
                                to = MapKingdom.Direction.AltUp;
                                break;
                            case MapKingdom.Direction.Right:
                                to = MapKingdom.Direction.Left;
                                break;
                            case MapKingdom.Direction.AltRight:
                                to = MapKingdom.Direction.AltLeft;
                                break;
                            case MapKingdom.Direction.Left:
                                to = MapKingdom.Direction.Right;
                                break;
                            case MapKingdom.Direction.AltLeft:
                                to = MapKingdom.Direction.AltRight;
                                break;
                        }

                        if (!linkKingdom.Links.ContainsKey(to)) {
                            linkKingdom.AddLink(to, mapKingdom);
                        }
                    }
                }
            }
        }
        else {
            // Fallback when no link data is loaded: a CSV resource where the header line contains
            // "Kingdom", and each later column is the link for direction index i - 1.
            TextAsset textAsset = Resources.Load("KingdomLinks") as TextAsset;
            var csv = textAsset.text.Replace("\r", string.Empty).Split('\n');
            foreach (var line in csv) {
                if (line.Contains("Kingdom") || string.IsNullOrEmpty(line)) {
                    continue;
                }

                string[] split = line.Split(',');
                int mapKingdomId;
                if (int.TryParse(split[0], out mapKingdomId)) {
                    MapKingdom mapKingdom = GetKingdom(mapKingdomId);
                    if (mapKingdom != null) {
                        for (int i = 1; i < split.Length; i++) {
                            int linkKingdomId;
                            if (int.TryParse(split[i], out linkKingdomId)) {
                                // A link id with no map kingdom still passes null to AddLink.
                                mapKingdom.AddLink(i - 1, GetKingdom(linkKingdomId));
                            }
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Hides clouds for all kingdoms that are currently unlocked.
    /// </summary>
    /// <param name="worldMap"></param>
    private void HideClouds(WorldMap worldMap)
    {
        foreach (MapKingdom kingdom in Kingdoms)
        {
            // Any status other than 0 counts as unlocked and clears that kingdom's clouds.
            if (kingdom.KingdomProgress.Status != 0)
            {
                worldMap.CloudManager.HideClouds(kingdom.Kingdom.Id);
            }
        }
    }

    /// <summary>
    /// Returns the home kingdom (otherwise null);
    /// </summary>
    /// <returns></returns>
    private MapKingdom GetHomeKingdom()
    {
        foreach (MapKingdom kingdom in Kingdoms)
        {
            if (kingdom.Kingdom.Id == GWGameState.Inst.UserData.HomeKingdomId)
            {
                return kingdom;
            }
        }
        return null;
    }

    /// <summary>
    /// Gets a kingdom that has the corresponding kingdom Id.
    /// </summary>
    /// <param name="kingdomId"></param>
    /// <returns>MapKingdom or null if not found.</returns>
    private MapKingdom GetKingdom(int kingdomId) {
        foreach (MapKingdom kingdom in Kingdoms) {
            if (kingdom.Kingdom.Id == kingdomId) {
                return kingdom;
            }
        }

        return null;
    }

    /**
     * Attempts to find a kingdom with the matching id.
     */
    public MapKingdom FindMapKingdom(int kingdomId) {
        MapKingdom foundKingdom = null;
        for (int i = 0; i < Kingdoms.Count; i++) {
            if (Kingdoms[i].Kingdom.Id == kingdomId) {
                foundKingdom = Kingdoms[i];
                break;
            }
        }

        return foundKingdom;
    }

    /**
     * Looks for a map kingdom that corresponds to the given id. If found we set the selected kingdom to that item.
     *
     * @param kingdomId
     *     The Id of the kingdom we are looking for.
     * @param moveInstantly (optional) default = false
     *     True if the selection should be moved instantly. False if it should be animated.
     * @param checkInView (optional) default = true
     *     True if we should also check that the new kingdom is on screen. We might disable this cases where we want to
     *     focus the camera on the kingdom but do not want it to instantly move back to the kingdom.
     *
     * @return MapKingdom
     *     Returns the map kindoms that was present for the given Id. Can be null if it was not found in the list of
     *     existing map kingdoms.
     */
    public MapKingdom SelectKingdomOnMap(int kingdomId, bool moveInstantly = false, bool checkInView = true) {
        MapKingdom mapKindom = FindMapKingdom(kingdomId);
        if (mapKindom != null) {
            // Locked kingdoms are not selected; the camera moves to them instead.
            if (mapKindom.KingdomProgress.KingdomStatus != KingdomStatus.Locked) {
                SetSelectedKingdom(mapKindom, moveInstantly, checkInView);
            }
            else {
                // we perform a longer animation to go to the kingdom
                GWGameState.Inst.StartCoroutine(MapManager.MoveToKingdom(mapKindom));
            }

            return mapKindom;
        }

        return mapKindom;
    }
    
    /// <summary>
    /// Sets the selected kingdom to the corresponding map index that was used to find it.
    /// This is used specifically when we use a scrolling container that clamps itself to the bounds of the Kingdoms.
    /// </summary>
    public void SetSelectedKingdom(WorldMapManager.MapType mapType, bool moveInstantly = false, bool checkInView = true)
    {
        // The map type indexes SelectedMapKingdoms, which holds two entries.
        if (mapType >= WorldMapManager.MapType.Count)
        {
            return;
        }
        // We need to test which world tree this kingdom is closest to. We store this data under 'selected MapKingdoms'
        int index = (int)mapType;
        if (SelectedMapKingdoms[index] == null)
        {
            // The first visit to a map picks the kingdom nearest the highlight and remembers it
            // for later visits.
            SelectedMapKingdoms[index] = FindNearestKingdom(SelectedHighlight.cachedTransform.localPosition, index);
        }

        if (SelectedMapKingdoms[index] != null)
        {
            // A remembered kingdom is snapped to without checking view, whatever the arguments
            // passed in.
            SetSelectedKingdom(SelectedMapKingdoms[index], true, false);
        }
    }

    /// <summary>
    /// Sets the kingdom to be the selected one, and moves the highlight
    /// to the selected kingdom.
    /// Note: This will perform a CheckKingdomInView call with the target kingdom.
    /// </summary>
    /// <param name="kingdom"></param>
    public void SetSelectedKingdom(MapKingdom kingdom, bool moveInstantly = false, bool checkInView = true)
    {
        if (kingdom == null)
        {
            return;
        }

        SelectedKingdom = kingdom;
        // The selection is stored under the active map, not the kingdom's own map index.
        SelectedMapKingdoms[(int) WorldMapManager.Inst.ActiveMap] = SelectedKingdom;
        if (moveInstantly)
        {
            SelectedHighlight.transform.localPosition = SelectedKingdom.transform.localPosition;
        }
        else
        {
            // Only one highlight move runs at a time; a new selection restarts from the
            // highlight's current spot.
            if (MoveSelectionCoroutine != null)
            {
                GWGameState.Inst.StopCoroutine(MoveSelectionCoroutine);
            }
            MoveSelectionCoroutine = GWGameState.Inst.StartCoroutine(MoveSelectionToKingdomTarget(0.35f, iTween.EaseType.easeOutExpo));
        }
        
        if (checkInView)
        {
            MapManager.CheckKingdomInView(SelectedKingdom);
        }
    }

    /// <summary>
    /// Performs an eased movement of the map highlight from it's current position to the SelectedKingdom position.
    /// </summary>
    /// <param name="time">
    /// The duration (in seconds) that the movement will take to complete.
    /// </param>
    /// <returns>yield</returns>
    private IEnumerator MoveSelectionToKingdomTarget(float time, iTween.EaseType easeType)
    {
        float timer = 0;
        Vector3 startPos = SelectedHighlight.cachedTransform.localPosition;

        iTween.EasingFunction easingFunction = iTween.GetEasingFunction(easeType);
        while (timer <= time)
        {
            // The target is read every frame so the highlight tracks the kingdom if it moves
            // during the tween.
            Vector3 kingdomLocalPos = SelectedKingdom.transform.localPosition;
            SelectedHighlight.cachedTransform.localPosition = Vector3.Lerp(startPos, kingdomLocalPos, easingFunction.Invoke(0, 1, timer / time));
            timer += Time.deltaTime;
            yield return null;
        }
        // Snaps to the exact end, since the timer loop can stop just short of it.
        SelectedHighlight.cachedTransform.localPosition = SelectedKingdom.transform.localPosition;
        // Clearing this lets Update follow the kingdom again.
        MoveSelectionCoroutine = null;
    }

    /// <summary>
    /// Process controller events for kingdom selection and moving between kingdoms.
    /// </summary>
    /// <param name="controllerEvent"></param>
    public void OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (controllerEvent.IsConfirmButton)
        {
            WorldMap.OnKingdomSelected(SelectedKingdom);
            return;
        }
    }
    
    /// <summary>
    /// Normalized zoom into 0f-1f using the map manager's zoom.
    /// </summary>
    public void UpdateZoom()
    {
        if (MapManager == null || Kingdoms == null)
        {
            return;
        }

        float zoom = MapManager.GetNormalizedZoom();
        // Inverts the zoom: normalized 0 gives ZoomMax, 1 gives ZoomMin; e.g. max 1.2, min 0.6,
        // zoom 0.5 gives 0.9.
        ZoomValue = ZoomMax - (zoom * (ZoomMax - ZoomMin));

        for (int i = 0; i < Kingdoms.Count; i++)
        {
            Kingdoms[i].SetScale(ZoomValue);
        }
        SelectedHighlight.transform.localScale = new Vector3(ZoomValue, ZoomValue, ZoomValue);
    }

    /// <summary>
    /// Toggle if we would like to show the SelectedHighlight or not.
    /// NOTE: if touch is enabled then we always show the selected highlight graphics.
    /// </summary>
    /// <param name="active"></param>
    public void SetSelectedHighlightActive(bool active)
    {
        // Touch input always shows the highlight, whatever is passed in.
        SelectedHighlight.gameObject.SetActive(active || GameController.PrimaryController.CurrentInputType == GameController.InputType.Touch);
    }

    /// <summary>
    /// For when you touch a kingdom on the map.
    /// </summary>
    /// <param name="selectedKindom"></param>
    private void OnTouchSelectKingdom(MapKingdom selectedKindom) {
        WorldMap.CloseActiveSubMenu(true);
        SetSelectedKingdom(selectedKindom, false, false);
        WorldMap.OnKingdomSelected(SelectedKingdom);
    }

    /// <summary>
    /// Finds the nearest kingdom to the target position. This is used primarily when changing between maps.
    /// </summary>
    /// <param name="localPosition"></param>
    /// <returns></returns>
    public MapKingdom FindNearestKingdom(Vector3 localPosition)
    {
        return FindNearestKingdom(localPosition, (int) WorldMapManager.Inst.ActiveMap);
    }

    /// <summary>
    /// Finds the nearest kingdom on the map with the given index that can be reached from the given position.
    /// </summary>
    /// <param name="localPosition"></param>
    /// <param name="activeMapIndex"></param>
    /// <returns></returns>
    public MapKingdom FindNearestKingdom(Vector3 localPosition, int activeMapIndex)
    {
        MapKingdom closestKingdom = null;
        float closestDistance = float.MaxValue;

        foreach (MapKingdom mapKingdom in Kingdoms) {
            if (mapKingdom.Kingdom == null || mapKingdom.Kingdom.MapIndex != activeMapIndex) {
                continue;
            }

            // Unused or unreleased kingdoms are skipped unless the debug flags allow them.
            if (!mapKingdom.Kingdom.Used || !(mapKingdom.Kingdom.IsReleased
                  || GWGameState.ShowUnreleasedTroopsAndKingdoms
                  || GWGameState.IgnoreKingdomLockedCondition)) {
                continue;
            }

            GWProgress progress = GWGameState.Inst.UserData.GetKingdomProgressData(mapKingdom.Kingdom.Id);

            // Kingdoms without progress, or with status 0 or below, are skipped unless the locked
            // condition is ignored.
            if (progress == null
                || (progress.Status <= 0 && !GWGameState.IgnoreKingdomLockedCondition)) {
                continue;
            }

            // Distance is taken in x and y only; the squared length is enough to compare.
            Vector2 distance =
                (Vector2)(mapKingdom.transform.localPosition - localPosition);
            if (distance.sqrMagnitude < closestDistance)
            {
                closestDistance = distance.sqrMagnitude;
                closestKingdom = mapKingdom;
            }
        }

        return closestKingdom;
    }

    public void Update()
    {
        // For managing highlighting of a kingdom - this works like a controller.
        // Makes it look 'normal' when moving the map with a controller as well as touch.
        if (MoveSelectionCoroutine == null)
        {
            GameController inputController = GameInput.Inst.PrimaryController;
            Vector2 controllerDir = inputController.LeftStick;
            // The d-pad counts only when the stick is idle, so the two are never added together.
            if (controllerDir.sqrMagnitude <= float.Epsilon)
            {
                if (inputController.IsButtonPressed(GameController.Buttons.DPadDown))
                {
                    controllerDir.y -= 1;
                }

                if (inputController.IsButtonPressed(GameController.Buttons.DPadLeft))
                {
                    controllerDir.x -= 1;
                }

                if (inputController.IsButtonPressed(GameController.Buttons.DPadUp))
                {
                    controllerDir.y += 1;
                }

                if (inputController.IsButtonPressed(GameController.Buttons.DPadRight))
                {
                    controllerDir.x += 1;
                }
            }

            // With no stick or d-pad input, the highlight is pinned to the selected kingdom.
            if (controllerDir.sqrMagnitude <= float.Epsilon)
            {
                SelectedHighlight.cachedTransform.localPosition =
                    SelectedKingdom.transform
                        .localPosition; // the highlight should follow the location of the kingdoms (useful for when we are moving the map).
            }
        }
    }
}
