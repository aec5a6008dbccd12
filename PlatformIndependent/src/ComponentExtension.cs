using UnityEngine;

public static class ComponentExtension
{
    public static string GetNameSafe(this Component self)
    {
        // Uses Unity's null check, so a destroyed component also shows as "<null>".
        return self == null ? "<null>" : self.name;
    }

    /// <summary>
    /// Attempts to find the component at or above the current component and returns it.
    /// 
    /// NOTE: only works for components that do not allow multiple instances on the same GameObject
    /// </summary>
    /// <returns></returns>
    public static T FindComponentInParentsRecursively<T>(this Component self) where T : Component
    {
        // Walks from this object up to the root and returns the first T found; GetComponent
        // returns only the first T on each object.
        if (self == null)
        {
            return null;
        }

        GameObject go = self.gameObject;

        while (go != null)
        {
            T component = go.GetComponent<T>();

            if (component == null)
            {
                go = go.transform.parent == null ? null : go.transform.parent.gameObject;
            }
            else
            {
                return component;
            }
        }

        return null;
    }

    public static string GetNamePath(this Component self)
    {
        // Builds a path like "Root/Child/Leaf". A null component throws here.
        if (self.transform.parent == null)
        {
            return self.name;
        }
        else
        {
            return GetNamePath(self.transform.parent) + "/" + self.gameObject.name;
        }
    }
}
