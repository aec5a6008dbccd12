using System.Collections;
using Port;
using UnityEngine;

/// <summary>
/// Base of every loader held by GWLoaderMgr. Load runs the subclass's LoadAsync as a coroutine;
/// only one loader runs its LoadAsync at a time, guarded by LoaderIsBusy, because Port.Parse keeps
/// a single completion callback for the request in flight.
/// </summary>
public abstract class GWLoader : MonoBehaviour
{
	/// <summary>
	/// True while a loader is inside its LoadAsync. Load waits for it to clear before starting; a
	/// loader that has to run another load from inside its own (an error dialog, a purchase) clears
	/// it first and takes it back afterwards.
	/// </summary>
	public static bool LoaderIsBusy { get; set; }

	/// <summary>
	/// When set, GetLoadDataFile reports that the reply is read from this resource instead of the
	/// server.
	/// </summary>
	public TextAsset DataFile;

	/// <summary>
	/// Seconds the loading screen expects this loader to take, before real progress is known.
	/// </summary>
	public float EstimatedDuration = 1f;

	public float LoadingProgress { get; set; }

	/// <summary>
	/// True from the call to Load until LoadAsync has finished, including the wait for other loaders.
	/// </summary>
	public bool Loading { get; private set; }

	/// <summary>
	/// True once a load has finished; Clear resets it so a once-only loader list loads it again.
	/// </summary>
	public bool Loaded { get; private set; }

	/// <summary>
	/// The last request sent and the last reply received, kept for error reports and debugging.
	/// </summary>
	public string RequestData { get; protected set; }
	public string ResponseData { get; protected set; }

	public virtual Coroutine Load()
	{
		Loading = true;
		Coroutine load = StartCoroutine(LoadWhenFree());
		if (load == null)
		{
			// The loader's object is inactive, so nothing was started.
			Loading = false;
		}
		return load;
	}

	private IEnumerator LoadWhenFree()
	{
		while (LoaderIsBusy)
		{
			yield return null;
		}

		LoaderIsBusy = true;
		LoadingProgress = 0f;
		try
		{
			yield return StartCoroutine(LoadAsync());
		}
		finally
		{
			LoaderIsBusy = false;
			LoadingProgress = 1f;
			Loaded = true;
			Loading = false;
		}
	}

	protected abstract IEnumerator LoadAsync();

	public void Clear()
	{
		Loaded = false;
		LoadingProgress = 0f;
	}

	public bool GetLoadDataFile()
	{
		return DataFile != null;
	}

	public string GetJsonFromResource(TextAsset resource)
	{
		return (resource == null) ? string.Empty : resource.text;
	}

	public string GetJsonFromResource(string resourcePath)
	{
		return GetJsonFromResource(Resources.Load<TextAsset>(resourcePath));
	}

	/// <summary>
	/// The fields every server function gets: the user's credentials, the session and server tokens
	/// handed out at login, and the time of the call in epoch milliseconds.
	/// </summary>
	public GenericObject CreateCommonParseFunction(string functionName)
	{
		GenericObject pData = new GenericObject();

		Credentials credentials = GWGameState.Inst.UserCredentials;
		if (credentials != null)
		{
			pData.Set("username", credentials.username);
			pData.Set("password", credentials.password);
			pData.Set("sessionToken", credentials.sessionToken);
		}

		if (!string.IsNullOrEmpty(GWGameState.Inst.ServerToken))
		{
			pData.Set("serverToken", GWGameState.Inst.ServerToken);
		}

		pData.Set("clientCallTime", (long)HelperFunctions.GetCurrentUTCTimeAsEpoch());

		return pData;
	}
}
