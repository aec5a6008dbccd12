/*
 * Sends report_error calls whose request fields are copied from a caller-supplied dictionary, and
 * keeps the server's result string in Results. LoadAction waits while LoaderIsBusy, yielding until
 * the end of each frame, and then stores the arguments and calls Load.
 */
#region Usings
using System.Collections.Generic;

#endregion // Usings

public class GWReportErrorLoader : GWParseLoader<GWReportErrorLoader.Data>
{
	private Dictionary<string, object>  Arguements;

	public GWReportErrorLoader()
	{
	}
    
	public override string FunctionName
	{ get { return "report_error"; } }

	public string Results { get; private set; }

	/// <param name="pData">The object to send to the server in the data arguement to the call.</param>
	protected override void SetupRequestData(Port.GenericObject pData)
	{
		// With null arguments, only the common request fields go out; every key in the dictionary
		// becomes a top-level request field.
		if (Arguements != null) {
			foreach (var arguement in Arguements.Keys) {
				pData.Set(arguement, Arguements[arguement]);
			}
		}
        
	}

	protected override System.Collections.IEnumerator OnLoadFinished(Data loadResult)
	{
		// Overwritten on each finished load, so it holds the latest report's result.
		Results = loadResult.result;
		yield break;
	}

	private System.Collections.IEnumerator SafeLoad(Dictionary<string, object> arguements)
	{
		while (LoaderIsBusy) {
			yield return HelperFunctions.waitForEndOfFrame;
		}
		Arguements = arguements;
		yield return Load();
	}

	#region Instance and automated request

	public static GWReportErrorLoader Inst
	{
		get { return GWLoaderMgr.Inst.GetLoader(typeof(GWReportErrorLoader)) as GWReportErrorLoader; }
	}

	public static UnityEngine.Coroutine LoadAction(string action, Dictionary<string, object> arguements)
	{
		GWReportErrorLoader inst = GWReportErrorLoader.Inst;
		return inst.StartCoroutine(inst.SafeLoad(arguements));
	}

	#endregion

	#region Data Structure
	public class Data
	{

		public string error;

		public string result;

	}
	#endregion
}
