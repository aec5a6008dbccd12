using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns the 3D world maps and the camera that looks at them. The camera moves towards
/// TargetCameraPosition (in its parent's space; y is the zoom height) and announces every move;
/// ChangeMap flies it through the portals from one map to another.
/// </summary>
public class WorldMapManager : MonoBehaviour
{
    /// <summary>
    /// The maps; the value is the map index that kingdoms carry, and Count sizes the per-map arrays.
    /// </summary>
    public enum MapType
    {
        Main,
        Underworld,

        Count,
    }

    /// <summary>
    /// Told about a map change. MapType.Count means the change has started and no map is shown;
    /// the returned coroutine, if any, is waited for before the change goes on.
    /// </summary>
    public delegate Coroutine MapChangedDelegate(MapType mapType, float duration);

    public static WorldMapManager Inst { get; private set; }

    public Camera MapCamera;

    /// <summary>
    /// One map per MapType; taken from the children when left empty.
    /// </summary>
    public Map[] Maps;

    /// <summary>
    /// Seconds a map change takes: half to leave the old map, half to arrive on the new one.
    /// </summary>
    public float MapTransitionDuration = 1f;

    /// <summary>
    /// How fast the camera catches up with its target on untimed moves; larger is faster.
    /// </summary>
    public float CameraFollowSharpness = 10f;

    public event Action OnCameraMoved;

    /// <summary>
    /// Raised after OnCameraMoved, for listeners that need the others to have updated first.
    /// </summary>
    public event Action OnCameraMovedAfter;

    public event MapChangedDelegate OnMapChanged;

    public MapType ActiveMap { get; private set; }

    public Vector3 TargetCameraPosition { get; private set; }

    public bool IsTransitioning { get; private set; }

    public bool IsCameraMoving
    {
        get { return MapCamera != null && MapCamera.transform.localPosition != TargetCameraPosition; }
    }

    private readonly bool[] EnabledMaps = new bool[(int)MapType.Count];
    private readonly Vector3?[] SavedCameraPositions = new Vector3?[(int)MapType.Count];

    // A timed move runs from MoveStart to TargetCameraPosition over MoveDuration seconds; an
    // untimed one (MoveDuration < 0) follows the target at CameraFollowSharpness * MoveSpeedScale.
    private Vector3 MoveStart;
    private float MoveDuration = -1f;
    private float MoveElapsed;
    private float MoveSpeedScale = 1f;

    void Awake()
    {
        Inst = this;

        if (Maps == null || Maps.Length == 0)
        {
            Maps = GetComponentsInChildren<Map>(true);
        }

        if (MapCamera == null)
        {
            MapCamera = Camera.main;
        }

        TargetCameraPosition = MapCamera != null ? MapCamera.transform.localPosition : Vector3.zero;
    }

    void OnDestroy()
    {
        if (Inst == this)
        {
            Inst = null;
        }
    }

    void LateUpdate()
    {
        if (!IsCameraMoving)
        {
            return;
        }

        Transform cameraTransform = MapCamera.transform;
        Vector3 current = cameraTransform.localPosition;
        Vector3 next;
        if (MoveDuration > 0f)
        {
            MoveElapsed += Time.deltaTime;
            float t = Mathf.Clamp01(MoveElapsed / MoveDuration);
            next = Vector3.Lerp(MoveStart, TargetCameraPosition, Mathf.SmoothStep(0f, 1f, t));
        }
        else
        {
            // Closes the same share of the remaining distance every second, whatever the frame rate.
            float t = 1f - Mathf.Exp(-CameraFollowSharpness * MoveSpeedScale * Time.deltaTime);
            next = Vector3.Lerp(current, TargetCameraPosition, t);
        }

        // The last hundredth of a unit is snapped, so an untimed follow ends.
        if ((TargetCameraPosition - next).sqrMagnitude < 0.0001f)
        {
            next = TargetCameraPosition;
        }

        cameraTransform.localPosition = next;
        RaiseCameraMoved();
    }

    #region Maps
    /// <summary>
    /// Enables the listed maps, disables the others, and loads the textures of the enabled ones.
    /// </summary>
    public Coroutine Init(List<MapType> mapsToEnable)
    {
        for (int i = 0; i < EnabledMaps.Length; i++)
        {
            EnabledMaps[i] = mapsToEnable != null && mapsToEnable.Contains((MapType)i);
        }

        return StartCoroutine(InitAsync());
    }

    private IEnumerator InitAsync()
    {
        List<Coroutine> loading = new List<Coroutine>();
        for (int i = 0; i < Maps.Length; i++)
        {
            Map map = Maps[i];
            if (map == null)
            {
                continue;
            }

            bool enable = IsMapEnabled(map.MapType);
            map.gameObject.SetActive(enable);
            if (enable && !map.IsTexturesInitialized)
            {
                loading.Add(map.Init());
            }
        }

        for (int i = 0; i < loading.Count; i++)
        {
            yield return loading[i];
        }
    }

    /// <summary>
    /// Shows (true) or hides (false) the maps together, for when the world map menu comes and goes.
    /// Maps that Init left disabled stay hidden.
    /// </summary>
    public void EnableAllMaps(bool enable)
    {
        for (int i = 0; i < Maps.Length; i++)
        {
            if (Maps[i] != null)
            {
                Maps[i].gameObject.SetActive(enable && IsMapEnabled(Maps[i].MapType));
            }
        }
    }

    /// <summary>
    /// Places the kingdom markers on every map, and makes the given map the active one.
    /// </summary>
    public void InitKingdomLocations(KingdomData[] kingdomDataArray, MapType activeMap)
    {
        for (int i = 0; i < Maps.Length; i++)
        {
            if (Maps[i] != null)
            {
                Maps[i].InitKingdomLocations(kingdomDataArray);
            }
        }

        ActiveMap = activeMap;
    }

    public Transform GetMapKingdomTransform(int kingdomId, int mapIndex)
    {
        return GetMapKingdomTransform(kingdomId, (MapType)mapIndex);
    }

    public Transform GetMapKingdomTransform(int kingdomId, MapType mapType)
    {
        Map map = GetMap(mapType);
        return map != null ? map.GetMapKingdomTransform(kingdomId) : null;
    }

    /// <summary>
    /// Leaves the active map through its nearest portal and arrives on the new one where the camera
    /// last was there (its centre on the first visit). The blocker is shown meanwhile. Listeners of
    /// OnMapChanged hear MapType.Count as the old map goes and the new map as it comes.
    /// </summary>
    public Coroutine ChangeMap(MapType mapType, UIWidget blocker)
    {
        return StartCoroutine(ChangeMapAsync(mapType, blocker));
    }

    private IEnumerator ChangeMapAsync(MapType mapType, UIWidget blocker)
    {
        if (IsTransitioning || mapType == ActiveMap || mapType < MapType.Main || mapType >= MapType.Count)
        {
            yield break;
        }

        IsTransitioning = true;
        if (blocker != null)
        {
            blocker.gameObject.SetActive(true);
        }

        float halfDuration = MapTransitionDuration * 0.5f;
        SavedCameraPositions[(int)ActiveMap] = TargetCameraPosition;

        // Leave: the shown map fades while the camera flies to its nearest portal.
        Map fromMap = GetMap(ActiveMap);
        Transform exitPortal = fromMap != null ? fromMap.GetClosestPortalEnterance(MapCamera.transform) : null;
        if (exitPortal != null)
        {
            Vector3 exitPosition = ToCameraSpace(fromMap.GetZoomPositionWithinBounds(exitPortal, MapCamera.aspect));
            MoveCameraToPosition(exitPosition, true, true, true, halfDuration, 1f);
        }
        RaiseMapChanged(MapType.Count, halfDuration);
        yield return new WaitForSeconds(halfDuration);
        yield return WaitForCameraWithTimeout(halfDuration);

        ActiveMap = mapType;
        EnabledMaps[(int)mapType] = true;
        Map toMap = GetMap(mapType);
        if (toMap != null && !toMap.gameObject.activeSelf)
        {
            toMap.gameObject.SetActive(true);
            if (!toMap.IsTexturesInitialized)
            {
                yield return toMap.Init();
            }
        }

        // Arrive: the camera appears at the new map's portal nearest to where it is going, then
        // flies there while the new map fades in.
        Vector3 destination = TargetCameraPosition;
        if (SavedCameraPositions[(int)mapType].HasValue)
        {
            destination = SavedCameraPositions[(int)mapType].Value;
        }
        else if (toMap != null && toMap.MapArea != null)
        {
            destination = ToCameraSpace(toMap.MapArea.transform.position);
            destination.y = TargetCameraPosition.y;
        }

        Transform entryPortal = toMap != null ? toMap.GetClosestPortalEnterance(ToWorldSpace(destination)) : null;
        if (entryPortal != null)
        {
            MoveCameraToPosition(ToCameraSpace(toMap.GetZoomPositionWithinBounds(entryPortal, MapCamera.aspect)), true, true, true, 0f, 1f);
        }
        MoveCameraToPosition(destination, true, true, true, halfDuration, 1f);
        RaiseMapChanged(mapType, halfDuration);
        yield return new WaitForSeconds(halfDuration);
        yield return WaitForCameraWithTimeout(halfDuration);

        if (blocker != null)
        {
            blocker.gameObject.SetActive(false);
        }
        IsTransitioning = false;
    }

    private Map GetMap(MapType mapType)
    {
        for (int i = 0; i < Maps.Length; i++)
        {
            if (Maps[i] != null && Maps[i].MapType == mapType)
            {
                return Maps[i];
            }
        }
        return null;
    }

    private bool IsMapEnabled(MapType mapType)
    {
        return mapType >= MapType.Main && mapType < MapType.Count && EnabledMaps[(int)mapType];
    }

    /// <summary>
    /// Every listener is told; each fades over the duration on its own (the map's name waits for the
    /// change to end, so the change waits the duration, not for them).
    /// </summary>
    private void RaiseMapChanged(MapType mapType, float duration)
    {
        if (OnMapChanged != null)
        {
            OnMapChanged(mapType, duration);
        }
    }

    #endregion

    #region Camera
    /// <summary>
    /// Sets the camera's target on the chosen axes only. A positive duration moves it there in that
    /// many seconds, zero puts it there at once, and a negative one lets it catch up smoothly;
    /// speedScale makes the move faster (above 1) or slower.
    /// </summary>
    public void MoveCameraToPosition(Vector3 position, bool moveX, bool moveY, bool moveZ, float duration, float speedScale)
    {
        if (MapCamera == null)
        {
            return;
        }

        Vector3 target = TargetCameraPosition;
        if (moveX)
        {
            target.x = position.x;
        }
        if (moveY)
        {
            target.y = position.y;
        }
        if (moveZ)
        {
            target.z = position.z;
        }
        TargetCameraPosition = target;

        float scale = speedScale > 0f ? speedScale : 1f;
        MoveSpeedScale = scale;
        MoveStart = MapCamera.transform.localPosition;
        MoveElapsed = 0f;
        MoveDuration = duration > 0f ? duration / scale : -1f;

        if (duration == 0f)
        {
            MapCamera.transform.localPosition = TargetCameraPosition;
            RaiseCameraMoved();
        }
    }

    /// <summary>
    /// Waits until the camera has reached its target, but no longer than timeout seconds.
    /// </summary>
    public Coroutine WaitForCameraWithTimeout(float timeout)
    {
        return StartCoroutine(WaitForCameraAsync(timeout));
    }

    private IEnumerator WaitForCameraAsync(float timeout)
    {
        float elapsed = 0f;
        while (IsCameraMoving && elapsed < timeout)
        {
            elapsed += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Announces a camera move at the end of this frame even if the camera stays put, so newly
    /// placed listeners take their positions from it.
    /// </summary>
    public void ForceUpdateCameraPositionAtEndOfFrame()
    {
        StartCoroutine(ForceUpdateCameraPositionAsync());
    }

    private IEnumerator ForceUpdateCameraPositionAsync()
    {
        yield return HelperFunctions.waitForEndOfFrame;
        RaiseCameraMoved();
    }

    private void RaiseCameraMoved()
    {
        if (OnCameraMoved != null)
        {
            OnCameraMoved();
        }
        if (OnCameraMovedAfter != null)
        {
            OnCameraMovedAfter();
        }
    }

    private Vector3 ToCameraSpace(Vector3 worldPosition)
    {
        Transform parent = MapCamera.transform.parent;
        return parent != null ? parent.InverseTransformPoint(worldPosition) : worldPosition;
    }

    private Vector3 ToWorldSpace(Vector3 cameraSpacePosition)
    {
        Transform parent = MapCamera.transform.parent;
        return parent != null ? parent.TransformPoint(cameraSpacePosition) : cameraSpacePosition;
    }
    #endregion
}
