/*
 * Calls the open_web_alert server function and opens the link it returns through
 * WebBrowser.OpenURL. DoRequest starts a coroutine that waits frame by frame while an earlier load
 * is still running, then runs Load. Success is cleared when the request data is set up and becomes
 * true only once a non-null reply arrives, so callers can check it after yielding on the returned
 * Coroutine.
 */
using System.Collections;
using UnityEngine;

public class GWAlertsWebLinkLoader: GWParseLoader<GWAlertsWebLinkLoader.Data>
{
	public class Data
	{
		public string error;
		public Result result;
	}

	public class Result
	{
        public string Link;
	}	

	public override string FunctionName { get { return "open_web_alert"; } }

    public bool Success { get; protected set; }

    protected override void SetupRequestData(Port.GenericObject pData)
    {
        Success = false;
    }

    protected override IEnumerator OnLoadFinished(Data loadResult)
    {
        if (null == loadResult) yield break;

        Success = true;

        WebBrowser.OpenURL(loadResult.result.Link);
    }

    public static GWAlertsWebLinkLoader Inst
    {
        get { return (GWAlertsWebLinkLoader)GWLoaderMgr.Inst.Loaders.Find(el => el is GWAlertsWebLinkLoader); }
    }

    public Coroutine DoRequest()
    {
        return StartCoroutine(DoRequestAsync());
    }

    private IEnumerator DoRequestAsync()
    {
        while (Loading)
        {
            yield return null;
        }
        
        yield return Load();

        yield break;
    } 
}
