#region Usings
using System.Collections.Generic;

#endregion // Usings

public class GWSaltyBetGetLoader : GWParseLoader<GWSaltyBetGetLoader.Data>
{
	public bool GenerateCodes;
	/// <summary>
	/// Default count of teams asked for per request.
	/// </summary>
	public int TeamsNeeded = 10;
	public SaltyBetMgr.SaltyBetData[] RoundResults;
	public SaltyBetMgr.SaltyBetData[] NewFights;
	public Dictionary<string, int> UpcomingFighters;
	public string[] GameCodes;

	public GWSaltyBetGetLoader()
	{
	}
    
	public override string FunctionName
	{ get { return "saltybet_get_teams"; } }

	/// <param name="pData">The object to send to the server in the data arguement to the call.</param>
	protected override void SetupRequestData(Port.GenericObject pData)
	{
		// Cleared before each request so stale fights or codes are not read after a failed load.
		NewFights = null;
		GameCodes = null;
        
		pData.Set("Secret", SaltyBetMgr.RandomKey);

		pData.Set("GenerateCodes", this.GenerateCodes);
		pData.Set("TeamsNeeded", this.TeamsNeeded);

		pData.Set("UpcomingFighters", this.UpcomingFighters);

		//Figure out which results we want to send.
		var resultsData = new List<Port.GenericObject>();
		// Null entries are skipped; Results is only sent when at least one entry remains.
		if (this.RoundResults != null) {
			// send filled in results.
			for (int i = 0; i < this.RoundResults.Length; ++i) {
				var resultData = this.RoundResults[i];
				if (resultData == null)
					continue;

				resultsData.Add(resultData.ServerReturnData());
			}
		}
		if (resultsData.Count > 0)
			pData.Set("Results", resultsData);
	}

	protected override System.Collections.IEnumerator OnLoadFinished(Data loadResult)
	{
		// Also runs on a null result, so results are cleared and codes not regenerated even then.
		this.RoundResults = null;    //Result data has been sent, so set it to null so it's not sent next time.
		this.GenerateCodes = false;

		if (loadResult == null)
		{
			yield break;
		}
		// Assumes result is present whenever error is empty.
		NewFights = loadResult.result.SaltyBetData;
		GameCodes = loadResult.result.Codes;
		yield break;
	}

	#region Instance and automated request
	public static GWSaltyBetGetLoader Inst
	{
		get
		{
			return GWLoaderMgr.Inst.Loaders.Find(el => el is GWSaltyBetGetLoader) as GWSaltyBetGetLoader;
		}
	}

	public UnityEngine.Coroutine DoRequest()
	{
		return StartCoroutine(DoRequestAsync());
	}

	private System.Collections.IEnumerator DoRequestAsync()
	{
		while (Loading) {
			yield return null;
		}

		yield return Load();
	}

	#endregion

	public class Data
	{
		public string error;
		public Result result;
	}

	public class Result
	{
		public SaltyBetMgr.SaltyBetData[] SaltyBetData;
		public string[] Codes;
	}
}
