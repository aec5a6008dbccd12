/*
 * Keeps the loader components reachable through the game state, finds them by type or name, and
 * runs batches of them one after another in a coroutine. Every loader in a batch, or seen loading
 * during Update, is added to activeLoaders. DoingAsyncLoad is true while a batch coroutine runs.
 * Update empties activeLoaders only when no batch runs and none of its loaders still reports
 * Loading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Port;
using UnityEngine;

public class GWLoaderMgr : MonoBehaviour
{
	public static GWLoaderMgr Inst
	{
		get
		{
			// Gives null when there is no game state, so callers that dereference it need
			// GWGameState to exist.
			return !(GWGameState.Inst == null) ? GWGameState.Inst.Loaders : null;
		}
	}

	public void ClearAllLoadersStatus()
	{
		for (int i = 0; i < Loaders.Count; i++)
		{
			Loaders[i].Clear();
		}
	}

	public GWLoader GetLoader(Type loaderType)
	{
		foreach (GWLoader current in Loaders)
		{
			if (current.GetType() == loaderType)
			{
				return current;
			}
		}
		Debug.LogError(string.Format("GWLoaderMgr.GetLoader({0}) failed.", loaderType.ToString()), null);
		return null;
	}

	public List<GWLoader> GetLoadersFromNames(List<string> loaderNames, bool ignoreNull, bool ignoreLoaded)
	{
		List<GWLoader> loaders = new List<GWLoader>();
		for (int i = 0; i < loaderNames.Count; i++)
		{
			GWLoader loader = Loaders.Find((GWLoader el) => el.name == loaderNames[i]);
			// Find gives null for a name that matches no loader, and ignoreNull drops such
			// entries. ignoreLoaded drops loaders whose Loaded is set. A name listed twice adds
			// the same loader twice.
			if (!(ignoreNull && loader == null) && (!ignoreLoaded || !loader.Loaded))
			{
				loaders.Add(loader);
			}
		}
		return loaders;
	}

	public Coroutine LoadNamesOnce(List<string> loaderNames)
	{
		// Skips loaders that already finished, while LoadNamesEvery reloads them.
		return Load(GetLoadersFromNames(loaderNames, true, true));
	}

	public Coroutine LoadNamesEvery(List<string> loaderNames)
	{
		return Load(GetLoadersFromNames(loaderNames, true, false));
	}

	public Coroutine Load(List<GWLoader> loaders)
	{
		return StartCoroutine(LoadAsync(loaders));
	}

	private IEnumerator LoadAsync(List<GWLoader> loaders)
	{
		DoingAsyncLoad = true;
		for (int i = 0; i < loaders.Count; i++)
		{
			if (!activeLoaders.Contains(loaders[i]))
			{
				activeLoaders.Add(loaders[i]);
			}
		}
		for (int j = 0; j < loaders.Count; j++)
		{
			// Each loader starts only after the previous one's Load has finished, so a batch runs
			// strictly in list order.
			yield return loaders[j].Load();
		}
		DoingAsyncLoad = false;
		yield break;
	}

	private void Update()
	{
		for (int i = 0; i < Loaders.Count; i++)
		{
			if (Loaders[i].Loading && !activeLoaders.Contains(Loaders[i]))
			{
				activeLoaders.Add(Loaders[i]);
			}
		}
		if (!DoingAsyncLoad && activeLoaders.Find((GWLoader el) => el.Loading) == null)
		{
			activeLoaders.Clear();
		}
	}

	public bool DoingAsyncLoad { get; private set; }

	public List<GWLoader> Loaders;

	[NonSerialized]
	public List<GWLoader> activeLoaders = new List<GWLoader>();
}
