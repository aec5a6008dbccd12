/*
 * Positions and orients a transform toward a viewpoint, either at once or by easing part of the
 * way on each call, and finds components on parents or direct children. DoLookAt picks the
 * snapping or easing path. Easing advances only by deltaTime times a speed, so it has to be called
 * every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public static class TransformExtension
{
    public static void SlerpLookAt(this Transform xf, Vector3 desiredLookFromPos, Vector3 desiredLookAtPos, float slerpPosSpeed = 2.1f, float slerpQuatSpeed = 8.1f)
    {
        Vector3 oldLookAtPos = desiredLookAtPos;
        Vector3 oldLookFromPos = desiredLookFromPos;

        Vector3 tmpLookAtPos = xf.transform.position;
        // The current pose is saved before LookAt overwrites the rotation; the LookAt result
        // serves only as the slerp target.
        Quaternion tmpLookFromQuat = xf.transform.rotation;

        xf.transform.LookAt(oldLookAtPos);

        Vector3 newLookFromPos = oldLookFromPos;
        Quaternion newLookFromQuat = xf.transform.rotation;

        // LookAt ran from the old position, so the target rotation faces desiredLookAtPos from
        // where the transform was, not where it is moving. At 60 fps with speed 2.1, t is about
        // 0.035.
        xf.transform.position = Vector3.Slerp(tmpLookAtPos, newLookFromPos, Time.deltaTime * slerpPosSpeed);
        xf.transform.rotation = Quaternion.Slerp(tmpLookFromQuat, newLookFromQuat, Time.deltaTime * slerpQuatSpeed);


    }
    public static void SnapLookAt(this Transform xf, Vector3 desiredLookFromPos, Vector3 desiredLookAtPos) 
    {
        // Position is set first so that LookAt aims from the new location.
        xf.transform.position = desiredLookFromPos;
        xf.transform.LookAt(desiredLookAtPos);
    }
    public static void DoLookAt(this Transform xf, bool snap, Vector3 desiredLookFromPos, Vector3 desiredLookAtPos, float slerpPosSpeed = 2.1f, float slerpQuatSpeed = 8.1f) 
	{

        if (snap)
        {
            xf.SnapLookAt(desiredLookFromPos, desiredLookAtPos);
        }
        else
        {
            xf.SlerpLookAt(desiredLookFromPos, desiredLookAtPos, slerpPosSpeed, slerpQuatSpeed);
        }
    }

    // Walks up the parent chain until a matching component is found (or the root is reached).
    public static T GetNearestParentComponent<T>(this Transform xf) where T : Component
    {
        // The search starts at the parent, so components on xf itself are never returned.
        Transform p = xf.parent;

        if (p == null) 
        {
            return null;
        }

        T t = p.GetComponent<T>();

        if (t != null)
        {
            return t;
        }

        return GetNearestParentComponent<T>(p);
    }

    /// <summary>
    /// Direct children only, in sibling order.
    /// </summary>
    public static List<Transform> GetChildren(this Transform xf)
    {
        // Every child has a Transform, so this lists all direct children.
        return xf.GetChildren<Transform>();
    }

    public static List<T> GetChildren<T>(this Transform xf) where T:Component
    {
        List<T> result = new List<T>();

        int childCount = xf.childCount;

        for (int i=0; i<childCount; ++i)
        {
            Transform child = xf.GetChild(i);
            T childT = child.GetComponent<T>();
            if (childT != null)
            {
                result.Add(childT);
            }
        }
        return result;
    }
}
