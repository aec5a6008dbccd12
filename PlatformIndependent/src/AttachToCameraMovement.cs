/*
 * Keeps this object at the world map camera's position plus OffsetPosition, and moves it each time
 * WorldMapManager raises OnCameraMoved. Each Ignore flag keeps the object's own coordinate on that
 * axis. Subscribing waits until WorldMapManager exists, and OnDestroy unsubscribes only if that
 * subscription happened.
 */
using UnityEngine;
using System.Collections;

public class AttachToCameraMovement : MonoBehaviour
{
    public bool IgnoreXPosition;
    public bool IgnoreYPosition;
    public bool IgnoreZPosition;

    public Vector3 OffsetPosition = Vector3.zero;

    protected bool IsInitialized = false;

    protected Transform cameraTransform;
    protected Transform cachedTransform;

    void Start()
    {
        // The coroutine runs on GWGameState's instance rather than on this component.
        GWGameState.Inst.StartCoroutine(AttachToMapCameraAsync());
    }

    protected IEnumerator AttachToMapCameraAsync()
    {
        if (IsInitialized)
            yield break;

        // Yields one frame at a time until the manager exists.
        while (WorldMapManager.Inst == null)
            yield return null;

        WorldMapManager.Inst.OnCameraMoved += OnCameraMovedAction;

        IsInitialized = true;
    }

    protected void OnDestroy()
    {
        if (!IsInitialized || WorldMapManager.Inst == null)
            return;

        WorldMapManager.Inst.OnCameraMoved -= OnCameraMovedAction;
    }

    protected void OnCameraMovedAction()
    {
        if (gameObject == null || gameObject.activeInHierarchy == false)
            return;

        // Both transforms are fetched on the first camera event and cached after that.
        if (cachedTransform == null)
            cachedTransform = transform;

        if (cameraTransform == null)
        {
            if (WorldMapManager.Inst == null)
                return;

            cameraTransform = WorldMapManager.Inst.MapCamera.transform;
        }

        // Example: a camera at (10, 5, 0) with offset (0, 0, 20), IgnoreYPosition set and an own y
        // of 2 gives (10, 2, 20).
        Vector3 newPosition = cameraTransform.position + OffsetPosition;

        if (IgnoreXPosition)
            newPosition.x = cachedTransform.position.x;

        if (IgnoreYPosition)
            newPosition.y = cachedTransform.position.y;

        if (IgnoreZPosition)
            newPosition.z = cachedTransform.position.z;

        cachedTransform.position = newPosition;
    }
}
