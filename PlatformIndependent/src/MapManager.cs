using UnityEngine;
using System.Collections;

[System.Serializable]
public class MapManager
{
    #region Inspector Data

    public UITexture MapLayer;
    public GameObject KingdomsLayer;
    public UISprite KingdomArea;
    public Vector3 CurrentPosition;
    public float MinScale; // The smallest zoom scale that will be used.
    public float MaxScale; // The largest zoom scale that will be used.
    public float ScaleSpeed; // The speed that the zoom transition plays at.
    public GWBounds MapBounds;
    public Vector4 CurrentBounds;
    public UISprite SelectedHighlight;
    public float SelectedHighlightSpeed = 3000;
    public float MapControllerMovementSpeed = 3;
    public Camera Map3DCamera;
    public GWBounds Map3DBounds;
    public float Map3DScaleSpeed = 1;
    public float Map3DMovementSpeed = 1;
    protected float targetZoom;

	#endregion

	#region Instance Data

	/* This manager class is responsible for acting as a liason between the map's visual representation
     * and the underlying data structures. It handles user input, panning, zooming, etc. The map manager
     * works closely with its auxiliary data structure classes and the managers that keep track of them.
    */
	private UIPanel WorldMapPanel;
    private MapKingdomManager MapKingdomMgr;

    /// <summary>
    /// Zoom is the camera's local height, not a scale factor.
    /// </summary>
    public float CurrentZoom { get { return Map3DCamera.transform.localPosition.y; } }
    public bool Recentering { get; private set; }

    public Vector3 ShiftPosition;

    // WorldMap_MarkerAndNotificationPrefabs
    public GameObject Marker;

    private bool SelectionMoved;

    #endregion

    #region Methods

    public void Init(WorldMap worldMap, MapKingdomManager mkMgr)
    {
        // Falls back to the main camera when none is assigned.
        if (Map3DCamera == null)
            Map3DCamera = Camera.main;

        CurrentPosition = WorldMapManager.Inst.TargetCameraPosition;
        targetZoom = CurrentPosition.y;
           
        WorldMapPanel = worldMap.Panel;
        MapKingdomMgr = mkMgr;

        // WorldMap: MyHome: Hide the kingdom area sprite    
        KingdomArea.gameObject.SetActive( false );

        // WorldMap_MarkerAndNotificationPrefabs
        Marker.gameObject.SetActive( false );
    }

    public bool Update()
    {
        // Only allow zooming of the map if not in the middle of a display transition.
        if ( Recentering || GWMenuSuperSystem.Inst.IsChatMenuActive
            || GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu().GetType() != typeof( WorldMap )
            || MessageDialog.ShowingDialog 
            || TutorialMenu.TutorialActive) // * 3D map changes
            return false;

        bool zoomed = false;

        // Handle the trigger state for zooming in and out.
        Vector2 triggerValue = GameInput.Inst.PrimaryController.Triggers;
        // Exactly one trigger must be past the 0.05 dead zone; pressing both cancels out and no
        // zoom happens this frame.
        if ( triggerValue.x > 0.05f ^ triggerValue.y > 0.05f )
        {
            // Left trigger zooms with a positive value, right trigger with a negative one; Zoom
            // flips the sign again, so a positive value lowers the camera's Y.
            float zoomValue = triggerValue.x > 0.05f ? triggerValue.x : -triggerValue.y;
            zoomed = Zoom( zoomValue * ScaleSpeed );
        }


        Vector2 moveDelta = Vector2.zero;
        // Use this value to move the map with the controller's stick state, which need applying.

        // Handle controller input
        if ( GameController.PrimaryController.CurrentInputType == GWInputType.Standard )
        {
            GameController gameController = GameInput.Inst.PrimaryController;
            Vector2 leftStickState = gameController.LeftStick;
            Vector2 rightStickState = gameController.RightStick;

            // Handle alternative directional inputs from the d-pad.
            if ( leftStickState.sqrMagnitude <= float.Epsilon )
            {
                if ( gameController.IsButtonPressed( GameController.Buttons.DPadDown ) )
                    leftStickState.y--;
                if ( gameController.IsButtonPressed( GameController.Buttons.DPadLeft ) )
                    leftStickState.x--;
                if ( gameController.IsButtonPressed( GameController.Buttons.DPadUp ) )
                    leftStickState.y++;
                if ( gameController.IsButtonPressed( GameController.Buttons.DPadRight ) )
                    leftStickState.x++;
            }

            if ( leftStickState.sqrMagnitude > float.Epsilon )
            {
                // Do a quick update of the selected highlight's position.
                SelectionMoved = true;
                // Highlight speed is scaled by deltaTime, so it is frame-rate independent; the pan
                // speed in moveDelta is scaled later in Move.
                float changeMagnitude = SelectedHighlightSpeed
                    * GWGameState.ControllerMapHighlightSensitivity * Time.deltaTime;
                Vector3 deltaMove = leftStickState * changeMagnitude;

                // Determine where the active highlight is.
                Vector3 localPosition = WorldMapPanel.cachedTransform.InverseTransformPoint(
                    SelectedHighlight.cachedTransform.position );
                Vector3 targetLocation = localPosition + deltaMove;

                // Apply boundaries to attempted movement so stick state pans the map.
                Vector2 windowSize = WorldMapPanel.GetWindowSize();
                // The limit is shrunk by half the highlight size before halving, so the highlight
                // stops a quarter of its size in from the panel edge.
                float selHalfW = SelectedHighlight.width / 2f;
                float selHalfH = SelectedHighlight.height / 2f;
                windowSize.x -= selHalfW;
                windowSize.y -= selHalfH;
                float windowSizeHalfW = windowSize.x / 2;
                float windowSizeHalfH = windowSize.y / 2;
                // Reaching the edge pans the map opposite to the stick and holds the highlight at
                // the edge instead of letting it leave the panel.
                if ( targetLocation.x >= windowSizeHalfW || targetLocation.x <= -windowSizeHalfW ||
                    targetLocation.y >= windowSizeHalfH || targetLocation.y <= -windowSizeHalfH )
                {
                    moveDelta += ( -leftStickState * ( MapControllerMovementSpeed
                        * GWGameState.ControllerMapHighlightSensitivity)
                        );
                    targetLocation.x = Mathf.Clamp( targetLocation.x, -windowSizeHalfW, windowSizeHalfW );
                    targetLocation.y = Mathf.Clamp( targetLocation.y, -windowSizeHalfH, windowSizeHalfH );
                }

                // Move the selected highlight's position towards the new position.
                SelectedHighlight.cachedTransform.localPosition
                    = SelectedHighlight.cachedTransform.parent.InverseTransformPoint(
                    WorldMapPanel.cachedTransform.TransformPoint( targetLocation ) );
            }
            else if ( SelectionMoved )
            {
                // Deal with a change in position of the selection highlight once.
                SelectionMoved = false;
                // Check for closest kingdom in direction of the geometric spot and select it.
                MapKingdom newKingdom = MapKingdomMgr.FindNearestKingdom(
                    SelectedHighlight.cachedTransform.localPosition );
                MapKingdomMgr.SetSelectedKingdom( newKingdom, false, true );
            }
            else if ( rightStickState.sqrMagnitude > 0.05f )
            {
                // Each axis has its own 0.05 dead zone and is negated, matching the reversed
                // direction used for edge panning.
                float xValue = Mathf.Abs( rightStickState.x ) > 0.05f ? -rightStickState.x : 0f;
                float yValue = Mathf.Abs( rightStickState.y ) > 0.05f ? -rightStickState.y : 0f;
                moveDelta += new Vector2( xValue, yValue )
                    * ( MapControllerMovementSpeed * GWGameState.ControllerMapHighlightSensitivity );
            }
        }

        // Update our position if need be.
        if ( moveDelta != Vector2.zero || zoomed )
            Move( moveDelta );

        return zoomed;
    }

    public bool Zoom( float zoomValue )
    {
        // Example: zoomValue 0.5, Map3DScaleSpeed 2, deltaTime 0.02 gives a change of -0.02 in
        // camera height before clamping to the zoom range.
        float zoomChange = zoomValue * Map3DScaleSpeed * Time.deltaTime * -1;
        // Builds on the manager's target position rather than the live camera, so repeated calls
        // during an ongoing move accumulate instead of restarting from a lagging position.
        float proposedZoom = WorldMapManager.Inst.TargetCameraPosition.y + zoomChange;
        Vector2 zoomRange = Map3DBounds.ZoomRange;
        targetZoom = Mathf.Clamp( proposedZoom, zoomRange.x, zoomRange.y );
        Vector3 targetZoomPosition = WorldMapManager.Inst.TargetCameraPosition;
        targetZoomPosition.y = targetZoom;
        WorldMapManager.Inst.MoveCameraToPosition( targetZoomPosition, false, true, false, -1f, 1f );

        // Always reports a zoom, even when the clamp left the height unchanged, so Update still
        // runs Move to re-clamp against the new bounds.
        return true;
    }

    public void Move( Vector2 moveDelta )
    {
        // Pan limits depend on the zoom level, so they are taken from targetZoom, which Zoom may
        // have just changed this frame.
        CurrentBounds = Map3DBounds.Bounds( targetZoom );
        CurrentPosition = WorldMapManager.Inst.TargetCameraPosition;
        float newX = CurrentPosition.x;
        float newZ = CurrentPosition.z;

        if ( moveDelta.sqrMagnitude > float.Epsilon )
        {
            // The movement delta is in perspective of the player.
            // But the map's version of the X and Y axes are reversed, so swap the 'ords.
            newX = ( CurrentPosition.x - ( moveDelta.x * Map3DMovementSpeed * Time.deltaTime ) );
            newZ = ( CurrentPosition.z - ( moveDelta.y * Map3DMovementSpeed * Time.deltaTime ) );
        }

        // Runs even with no movement so a zoom change pulls the camera back inside the narrower
        // bounds.
        newX = Mathf.Clamp( newX, CurrentBounds.x, CurrentBounds.z );
        newZ = Mathf.Clamp( newZ, CurrentBounds.y, CurrentBounds.w );

        CurrentPosition = new Vector3( newX, CurrentPosition.y, newZ );
        WorldMapManager.Inst.MoveCameraToPosition( CurrentPosition, true, false, true, -1f, 1f );
    }

    public IEnumerator MoveToKingdom( MapKingdom kingdom )
    {
        if ( kingdom == null )
            yield break;

        // Waits for any running recenter to finish so two camera moves never overlap.
        while ( Recentering )
            yield return null;

        // World Map changes for smart recentering targets parts of the map for recenter move destinations.
        Transform targetTransform = WorldMapManager.Inst.GetMapKingdomTransform( 
            kingdom.Kingdom.Id, WorldMapManager.Inst.ActiveMap );
        Camera cameraToMove = WorldMapManager.Inst.MapCamera;
        if (targetTransform == null || cameraToMove == null )
            yield break;

        // Determine what the local position of target is relative to the camera's local space.
        Vector3 cameraLocalPosition = cameraToMove.transform.localPosition;
        // See if the camera has a parent, and if not, just use the camera's transform.
        Transform cameraTransformParent = cameraToMove.transform.parent;
        if ( cameraTransformParent == null )
            cameraTransformParent = cameraToMove.transform;
        // Utilize the transform of the camera's parent to invert the targetTransform's position.
        Vector3 targetLocalLocation = cameraTransformParent.InverseTransformPoint( 
            targetTransform.transform.position );
        // Only the horizontal plane matters, so the camera keeps its height.
        targetLocalLocation.y = cameraLocalPosition.y; // Preserve the Y value of the camera.

        // Figure out the distance to the target for camera movement, and roll with it.
        Vector3 distanceVector = targetLocalLocation - cameraLocalPosition;
        // Skips moves under about 0.32 units, since the squared length is compared with 0.1.
        if ( distanceVector.sqrMagnitude < 0.1f )
            yield break;

        // This is helpful for navigating multiple targets, as the process will stay active
        // until both assigned movements are completed.
        yield return WorldMapManager.Inst.StartCoroutine( RecenterMap( targetLocalLocation ) );
    }

    public void CheckKingdomInView( MapKingdom kingdom )
    {
        // Ignored while a recenter is in progress so the view checks do not start competing
        // recenters.
        if ( Recentering )
            return;

        if ( kingdom == null )
            return;

        // Establish positions of the map and kingdom.
        Transform mapTransform = MapLayer.transform;
        Transform kingdomsTransform = KingdomsLayer.transform;
        Transform kingdomTransform = kingdom.transform;
        // The kingdom's offset is scaled by the map layer's X scale only, which assumes uniform
        // scaling of the map.
        Vector3 kingdomPosition = mapTransform.localPosition 
            + ( kingdomsTransform.localPosition + kingdomTransform.localPosition ) * mapTransform.localScale.x;
        Vector3 releventNewPosition = new Vector3( kingdomPosition.x, kingdomPosition.y );

        Vector3 kingdomDimensions = kingdom.GetDimensions();
        // Fixed at 1, so the multiplications by it leave the edge values unchanged.
        float cameraHalfHeight = 1f;
        bool correctionApplied = false;

        // Determine if the kingdom's target position, which was a local point from its extends on the map,
        // is too far left, right, up, or down. If so, make a relevant adjustment to the new position.
        if ( kingdomPosition.x - kingdomDimensions.x / 2 < -KingdomArea.width / 2f )
        {
            // Too far left.
            correctionApplied = true;
            releventNewPosition.x = -KingdomArea.width / 2f * cameraHalfHeight + kingdomDimensions.x / 2;
        }

        if ( kingdomPosition.x + kingdomDimensions.x / 2 > ( KingdomArea.width / 2f ) )
        {
            // Too far right.
            correctionApplied = true;
            releventNewPosition.x = ( KingdomArea.width / 2f ) * cameraHalfHeight - kingdomDimensions.x / 2;
        }

        // The down and up tests compare the kingdom's far edge, so they fire only once the kingdom
        // is entirely outside vertically, unlike the left and right tests.
        if ( kingdomPosition.y + kingdomDimensions.y / 2 < -KingdomArea.height / 2f )
        {
            // Too far down
            correctionApplied = true;
            releventNewPosition.y 
                = -KingdomArea.height / 2f * cameraHalfHeight + kingdomDimensions.y / 2;
        }

        if ( kingdomPosition.y - kingdomDimensions.y / 2 > ( KingdomArea.height / 2f ) )
        {
            // Too far up
            correctionApplied = true;
            releventNewPosition.y
                = ( KingdomArea.height / 2f ) * cameraHalfHeight - kingdomDimensions.y / 2;
        }

        // Reposition the marker accordingly.
        Marker.transform.localPosition = releventNewPosition;

        // Store the shift position as well.
        ShiftPosition = new Vector3( releventNewPosition.x - kingdomPosition.x, 0,
            releventNewPosition.y - kingdomPosition.y );

        // Recalculate the position of the map itself, if necessary.
        if ( correctionApplied )
        {
            // The shift is in UI units and is converted by the UI root scale before being
            // subtracted from the camera position.
            WorldMapManager.Inst.StartCoroutine( RecenterMap( CurrentPosition
                - ShiftPosition * GWMenuSuperSystem.Inst.UIRoot.transform.localScale.x ) );

            // Debugging/preview tool
            KingdomArea.color = new Color( 1f, 0f, 0f, .5f );
        }
        else
        {
            KingdomArea.color = new Color( 0f, 1f, 0f, .5f );
        }
    }

    public IEnumerator RecenterMap( Vector3 position )
    {
        // Set first so Update ignores input and other recenters wait until this finishes.
        Recentering = true;

        CurrentBounds = Map3DBounds.Bounds( targetZoom );
        Vector3 currentCameraPosition = WorldMapManager.Inst.TargetCameraPosition;

        position.x = Mathf.Clamp( position.x, CurrentBounds.x, CurrentBounds.z );
        // Any Y passed in is dropped, so a recenter never changes the zoom.
        position.y = currentCameraPosition.y; // Preserve the Y position, regardless of whatever is passed in.
        position.z = Mathf.Clamp( position.z, CurrentBounds.y, CurrentBounds.w );

        WorldMapManager manager = WorldMapManager.Inst;
        manager.MoveCameraToPosition( position, true, true, true, 0.45f, 1f );

        // Wait for the camera to finish moving, with a timeout.
        yield return manager.WaitForCameraWithTimeout( .3f );

        // After the camera is done moving, update the camera position.
        CurrentPosition = manager.TargetCameraPosition;

        Recentering = false;
    }

    /// <summary>
    /// Uses the current camera zoom and the 3D bounds for getting the zoom slider reading.
    /// </summary>
    /// <returns>The normalized zoom.</returns>
    public float GetNormalizedZoom()
    {
        Vector2 zoomRange = Map3DBounds.ZoomRange;
        // Gives 0 at the low end of the zoom range and 1 at the high end; a range with equal ends
        // divides by zero.
        return ( CurrentZoom - zoomRange.x ) / ( zoomRange.y - zoomRange.x );
    }

    #endregion
}
