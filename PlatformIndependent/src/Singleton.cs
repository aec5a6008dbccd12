using UnityEngine;

#region Singleton Extension
/// <summary>
/// Add this to any class to make it into a singleton!
/// Note - this Singleton behaviour assumes a true element of Persistence...a component added to a prefab.
/// Some refactoring to be done before this would work with a class that resets its state on creation.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T _instance;
    private static object _lockObject = new object();

    public static T Inst
	{
		get
		{
			// The component is made on first use; if its object is destroyed, Unity's null check
			// is true and the next read makes a fresh one.
			if (_instance == null)
			{
                lock (_lockObject)
                {
                    _instance = CreateInstance();
                }
			}
			return _instance;
		}
	}

	/// <summary>
	/// Each call adds a new object named after T, with no lookup of one already in the scene.
	/// </summary>
	private static T CreateInstance()
	{
		GameObject gob = new GameObject(typeof(T).Name);
		return gob.AddComponent<T>();
	}
}
#endregion // Singleton Extension
