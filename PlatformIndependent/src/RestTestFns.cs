/*
 * Debug actions that DebugAutoMenu shows as buttons; each writes its output into the requests and
 * responses fields that TestFns draws on screen.
 */
using System.Collections;
using System.Collections.Generic;

public class RestTestFns : TestFns
{
	public void LoginUser()
	{
		GWGameState.Inst.StartCoroutine( LoginUserAsync() );
	}

	private IEnumerator LoginUserAsync()
	{
		GWLoader loader = GWGameState.Inst.LoginLoader;
		loader.Load();
		// Copies the loader's request and response data every frame so the boxes update while it
		// loads. It copies once more after loading finishes to show the final state.
		while ( !loader.Loaded )
		{
			this.requests = loader.RequestData;
			this.responses = loader.ResponseData;
			yield return null;
		}

		this.requests = loader.RequestData;
		this.responses = loader.ResponseData;

		yield break;
	}

	public void BundleyBoo()
	{
		GWBundleMgr b = GWBundleMgr.Inst;
		requests = string.Empty;
		requests += string.Format("BundlesPath = {0}\n", b.GetBundlesPath());
		requests += string.Format("cwd = {0}\n", System.IO.Directory.GetCurrentDirectory());
		string[] fileEntries = System.IO.Directory.GetFiles(System.IO.Directory.GetCurrentDirectory());
		foreach ( string fileStr in fileEntries )
			requests += fileStr + ",";
		requests += "\n";
	}
}
