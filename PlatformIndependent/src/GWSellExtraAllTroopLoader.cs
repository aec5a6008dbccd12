/*
 * Server loader for the sell_extra_all_troop call. DoRequest waits until this loader is no longer
 * loading, reads the total extra souls from the troop manager, and sends that total with a fresh
 * hero snapshot. When the reply carries no error, the returned hero data replaces the game's user
 * data.
 */
using Dalnorex.Core;
using UnityEngine;
using System.Collections;

public class GWSellExtraAllTroopLoader : GWParseLoader<GWSellExtraAllTroopLoader.Data>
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
	
	public override string FunctionName { get { return "sell_extra_all_troop"; } }

	public int SoulsGained;

	protected override void SetupRequestData(Port.GenericObject pData)
	{
		pData.Set("HeroData", new ParseRequestHeroData());
		pData.Set("SoulsGained", SoulsGained);
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		if (loadResult != null)
		{
			if (string.IsNullOrEmpty(loadResult.error))
			{
				yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
			}
		}
		else
		{
			loadResult = new Data();
			loadResult.error = "loadResult == null";
		}
	}
	
	public static GWSellExtraAllTroopLoader Inst{get {return (GWSellExtraAllTroopLoader)GWLoaderMgr.Inst.Loaders.Find((GWLoader el) => el is GWSellExtraAllTroopLoader);}}
	
	public static Coroutine DoRequest()
	{
		return Inst.StartCoroutine(Inst.DoRequestAsync());
	}
	
	private IEnumerator DoRequestAsync()
	{
		while(Loading)
		{
			yield return null;
		}
		// Read at request time so the count matches the troops held at that moment.
		SoulsGained = GWTroopDataMgr.Inst.AllExtraSouls;
		yield return Load();
	}
}
