/*
 * Asks the server whether the game is in maintenance and where assets are served from, and keeps
 * the parsed reply in Results. The static DoRequest finds the registered instance of this loader,
 * waits until it is not already loading, then calls Load. When the reply has a result, the result
 * is stored and the asset query string is rebuilt as "?" followed by the remote asset timestamp.
 */
using System.Collections;

using UnityEngine;

public class GWCheckMaintenanceLoader : GWParseLoader<GWCheckMaintenanceLoader.Data>
{
	public class Data
	{
		public string error;
		public Result result;
	}

	public class Result
	{
		public bool Maintenance;
		public string Assets_URL;
		public bool Assets_CDNEnabled;
	}

	/// <summary>
	/// Null until a reply with a result arrives, and keeps its last value if a later reply has
	/// none.
	/// </summary>
	public Result Results = null;

	public GWCheckMaintenanceLoader() : base() { }

	public override string FunctionName { get { return "check_maintenance"; } }

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		// If we got a result, return the data.
		if (loadResult.result != null)
		{
			Results = loadResult.result;
			GWAssetManager.ASSETS_QUERY_STRING = "?" + GWAssetManager.ASSETS_REMOTE_TIMESTAMP;
		}
		yield break;
	}

	protected override void SetupRequestData(Port.GenericObject pData)
	{
	}


	public static new GWCheckMaintenanceLoader Inst
	{
		get
		{
			return (GWCheckMaintenanceLoader)GWLoaderMgr.Inst.Loaders.Find(
				delegate (GWLoader el)
				{
					return el is GWCheckMaintenanceLoader;
				});
		}
	}

	// Load the maintenance data.
	public static Coroutine DoRequest()
	{
		GWCheckMaintenanceLoader loader = Inst;
		return loader.StartCoroutine(loader.DoRequestAsync());
	}

	IEnumerator DoRequestAsync()
	{
		while (Loading) yield return null;
		yield return Load();
	}
}
