/*
 * Sends a sell request for one troop type, along with a hero snapshot, then applies the returned
 * hero data. DoRequest starts a coroutine on the shared instance. That coroutine waits until no
 * earlier request is loading, then copies the troop's current Amount and Limit from user data into
 * the request fields, so an in-flight request's values are not overwritten.
 */
using Dalnorex.Core;
using UnityEngine;
using System.Collections;

public class GWSellExtraTroopLoader : GWParseLoader<GWSellExtraTroopLoader.Data>
{
	public class Data
	{
		public string error;
		public Result result;
	}

	public class Result
	{
		public object NewHeroData;
	}
	
	public override string FunctionName { get { return "sell_extra_troop"; } }
	public int Amount;
	public int TroopId;
	public int Limit;

	protected override void SetupRequestData(Port.GenericObject pData)
	{
		pData.Set("HeroData", new ParseRequestHeroData());
		pData.Set("Amount", Amount);
		pData.Set("TroopId", TroopId);
		pData.Set("Limit", Limit);
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
	}
	
	public static GWSellExtraTroopLoader Inst{get {return (GWSellExtraTroopLoader)GWLoaderMgr.Inst.Loaders.Find((GWLoader el) => el is GWSellExtraTroopLoader);}}
	
	public static Coroutine DoRequest(int troopId)
	{
		return Inst.StartCoroutine(Inst.DoRequestAsync(troopId));
	}
	
	private IEnumerator DoRequestAsync(int troopId)
	{
		while(Loading)
		{
			yield return null;
		}


		// Looks up the troop by its id as a string key. The null check below only helps if the
		// indexer returns null for a missing key.
		var troop = GWGameState.Inst.UserData.Troops[troopId.ToString()];
		if (troop != null)
		{
			Amount = troop.Amount;
			TroopId = troopId;
			Limit = troop.Limit;
			
			// The fields are filled and the load runs only when the troop exists. Otherwise
			// nothing is sent and the coroutine simply ends.
			yield return Load();
		}
	}
}
