/*
 * Abstract pool that reuses deactivated copies of a prototype object across scene loads. Alloc
 * takes the first free object or instantiates a new one; Free unparents, deactivates and queues
 * it; Clear destroys only queued objects. On each level load, the allocs made since the last load
 * are compared with the free count, and the counter is reset.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public abstract class GameObjectPool : MonoBehaviour
{
	[SerializeField]
	protected GameObject _prototype;
	List<GameObject> _freeList = new List< GameObject >();
	int _allocCount = 0;

	public abstract void Init();

	void Awake()
	{
		Init();
		GameObject.DontDestroyOnLoad(gameObject);
		GameObject.DontDestroyOnLoad(_prototype);
	}

	void OnDestroy()
	{
		Clear();
		GameObject.Destroy(_prototype);
		_prototype = null;
	}

	void OnLevelWasLoaded(int lvl)
	{
		if(_allocCount != _freeList.Count)
			Debug.LogError(string.Format("GameObjectPool: Possible leak detected.  {0} allocs versus {1} frees.",_allocCount,_freeList.Count));
		_allocCount = 0;
	}

	public GameObject Alloc()
	{
		_allocCount++;
		if(_freeList.Count == 0) {
			var go = GameObject.Instantiate(_prototype);
			GameObject.DontDestroyOnLoad(go);
			return go;
		}

		GameObject pooled = _freeList[0];
		pooled.SetActive(true);
		_freeList.RemoveAt(0);

		return pooled;
	}

	public void Free(GameObject go)
	{
		// Unparenting keeps a pooled object from being destroyed along with its former parent.
		go.transform.parent = null;
		go.SetActive(false);
		_freeList.Add(go);
	}

	public void Clear()
	{
		foreach(var go in _freeList)
			GameObject.Destroy(go);
		_freeList.Clear();
	}
}
