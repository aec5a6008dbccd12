using UnityEngine;

public static class GameObjectExtension
{
    /// <summary>
    /// Instantiates the child and uses the optional name to name it,
    /// then parents it to this gameobject's transform. It then resets its position and rotation etc and finally returns the component of type T
    /// </summary>
    /// <returns>The child.</returns>
    /// <param name="prefab">Prefab.</param>
    /// <param name="name">Name.</param>
    /// <typeparam name="T">The 1st type parameter.</typeparam>
    public static T InstantiateChild<T>(this GameObject self, T prefab, string name = null) where T : Component
    {
        // The copy goes under self and its local transform is reset, so it sits at the parent's
        // origin at unit scale, not where the prefab was placed.
        T item = (T)Object.Instantiate(prefab);
        GameObject temp = item == null ? null : item.gameObject;

        if (temp != null)
        {
            Transform t = temp.transform;
            t.parent = self.transform;

            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;

			if (name != null)
			{
            	temp.name = name;
			}
        }

        return item;
    }
    /// <summary>
    /// Instantiates the child, parents it to this gameobject's transform,
    /// then resets its position and rotation etc and finally returns it
    /// </summary>
    /// <returns>The child.</returns>
    /// <param name="prefab">Prefab.</param>
    public static GameObject InstantiateChildGameObject(this GameObject self, GameObject prefab)
    {
        GameObject item = (GameObject)Object.Instantiate(prefab);

        if (item != null)
        {
            Transform t = item.transform;
            t.parent = self.transform;

            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
        }

        return item;
    }
    /// <summary>
    /// Creates an empty gameobject with the passed in name, parents it to this one, then returns it
    /// </summary>
    /// <returns>The child.</returns>
    /// <param name="name">Name.</param>
    public static GameObject CreateChild(this GameObject self, string name)
    {
        GameObject child = new GameObject(name);
        Transform t = child.transform;

        t.parent = self.transform;
        // Only CreateChild copies the parent's layer; the instantiate helpers keep the prefab's
        // layer.
        child.layer = self.layer;
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;

        return child;
    }

    /// <summary>
    /// Calls Destroy if the app is in play mode, and DestroyImmediate if its not
    /// </summary>
    public static void SafeDestroy(this GameObject self)
    {
        if (self == null)
        {
            return;
        }
        
        // Destroy cannot be used outside play mode, so the object is removed at once instead.
        if (!Application.isPlaying)
        {
            Object.DestroyImmediate(self);
        }
        else
        {
            Object.Destroy(self);
        }
    }

    /// <summary>
    /// Calls DestroyImmediate if the app runs in the editor, and Destroy otherwise
    /// </summary>
    public static void SafeDestroyComponent<T>(this GameObject self) where T : Component
    {
        if (self == null)
        {
            return;
        }

        T component = self.GetComponent<T>();

        if (component == null)
        {
            return;
        }

        // This checks isEditor, not isPlaying, so in editor play mode the component is also
        // destroyed at once.
        if (Application.isEditor)
        {
            Object.DestroyImmediate(component);
        }
        else
        {
            Object.Destroy(component);
        }
    }

    public static string GetNameSafe(this GameObject self)
    {
        return self == null ? "<null>" : self.name;
    }

    /// <summary>
    /// Attempts to find the component at or above the current gameobject
    /// 
    /// NOTE: only works for components that do not allow multiple instances on the same GameObject
    /// </summary>
    /// <returns></returns>
    public static T FindComponentInParentsRecursively<T>(this GameObject self) where T : Component
    {
        if (self == null)
        {
            return null;
        }

        GameObject go = self;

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
}
