/*
 * Asks the server to start an Android purchase ("init_android_purchase") and keeps the returned
 * Payload for callers to read. DoRequest runs a coroutine on this loader that waits until the
 * loader is no longer loading, then runs Load. The coroutine it returns ends when that load ends.
 */
using System.Collections;
using UnityEngine;

public class GWAndroidPurchaseLoader: GWParseLoader<GWAndroidPurchaseLoader.Data>
{
	public class Data
	{
		public string error;
		public Result result;
	}

	public class Result
	{
        public string Payload;
	}	

	public override string FunctionName { get { return "init_android_purchase"; } }

    public string Payload { get; protected set; }

    /// <summary>
    /// Clears the previous payload so a failed request leaves it null.
    /// </summary>
    protected override void SetupRequestData(Port.GenericObject pData)
    {
        Payload = null;
    }

    protected override IEnumerator OnLoadFinished(Data loadResult)
    {
        // With no response or no result, the payload stays null, as SetupRequestData left it.
        if (null == loadResult || loadResult.result == null) yield break;

        Payload = loadResult.result.Payload;
    }

    public static GWAndroidPurchaseLoader Inst
    {
        get { return (GWAndroidPurchaseLoader)GWLoaderMgr.Inst.Loaders.Find(el => el is GWAndroidPurchaseLoader); }
    }

    public Coroutine DoRequest()
    {
        return StartCoroutine(DoRequestAsync());
    }

    private IEnumerator DoRequestAsync()
    {
        // Polls once per frame while this loader is busy, so the new Load does not start during
        // one already running.
        while (Loading)
        {
            yield return null;
        }
        
        yield return Load();

        yield break;
    } 
}
