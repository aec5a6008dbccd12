using UnityEngine;

/// <summary>
/// Finds the scroll view whose panel clips a menu element, and tells whether it is still moving.
/// </summary>
public static class MenuClipDepthWorker
{
    /// <summary>
    /// The object with the scroll view that holds target among its children (or is target), or null.
    /// </summary>
    public static GameObject FindPanelScrollViewInChildren(GameObject target)
    {
        for (Transform t = target != null ? target.transform : null; t != null; t = t.parent)
        {
            if (t.GetComponent<UIScrollView>() != null)
            {
                return t.gameObject;
            }
        }
        return null;
    }

    /// <summary>
    /// Whether the scroll view on the object is still springing or gliding into place.
    /// </summary>
    public static bool IsSpringRunning(GameObject scrollViewObject)
    {
        UIScrollView scrollView = scrollViewObject != null ? scrollViewObject.GetComponent<UIScrollView>() : null;
        return scrollView != null && scrollView.isScrolling;
    }
}
