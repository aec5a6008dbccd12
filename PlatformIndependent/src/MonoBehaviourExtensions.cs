/*
 * Finds a direct child by name, or reparents while zeroing local position and rotation.
 */
using UnityEngine;

public static class MonoBehaviourExtensions
{
    public static GameObject FindChild(this MonoBehaviour _this, string name)
    {
		// Only direct children are searched; the first match wins, and the result is null if none
		// match.
		foreach (Transform t in _this.transform) {
			if (t.name == name) {
				return t.gameObject;
			}
		}
		return null;
    }
    
    public static void SetParent(this MonoBehaviour _this, Transform parent)
    {
		_this.transform.parent = parent;
        _this.transform.localPosition = Vector3.zero;
        _this.transform.localRotation = Quaternion.identity;
    }
}
