/*
 * Requests a soulforge upgrade using the stored token and applies any returned hero data. When a
 * menu is attached, it builds a SoulforgeData from the result and hands it to the menu for
 * display. DoRequest runs on the shared instance and waits for any in-flight request before
 * loading. A null result stops processing and leaves both the hero data and the menu untouched.
 */
using UnityEngine;
using Dalnorex.Core;
using System.Collections;
using System.Collections.Generic;

public class GWSoulforgeUpgradeLoader : GWParseLoader<GWSoulforgeUpgradeLoader.Data>
{
	public class Data
	{
		public string error;
		public Result result;
	}

	public class Result
	{
		public string sSoulforgeToken;
		
		public object NewHeroData;
		
		public SoulforgeDataUpgradeCost pUpgradeCost;
		public SoulforgeLevelData[] pLevelArray;
		public SoulforgeRecipe[] pRecipeArray;		
		public SoulforgeSummonTroopEntry[][] pSummonTroopArray;
	}
	
	public override string FunctionName { get { return "soulforge_upgrade"; } }

	public string SoulforgeToken;
	
	public SoulforgeMenu SoulforgeMenu;

	public static GWSoulforgeUpgradeLoader Inst{get {return (GWSoulforgeUpgradeLoader)GWLoaderMgr.Inst.Loaders.Find((GWLoader el) => el is GWSoulforgeUpgradeLoader);}}

	protected override void SetupRequestData(Port.GenericObject pData)
	{
		// The token is the only request field, and no hero snapshot is sent.
		pData.Set("sSoulforgeToken", SoulforgeToken);
	}

	/// <summary>
	/// Same handling as the forge loader, but with no reward display. The token for the next
	/// request comes from the returned data.
	/// </summary>
	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		if (loadResult.result == null)
		{
			yield break;
		}

		// Hero data is applied, and awaited, before the menu update runs.
		if (loadResult.result.NewHeroData != null)
		{
			yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
		}

		if (this.SoulforgeMenu != null)
		{
			// Only these five result fields are copied into the fresh SoulforgeData that is passed
			// to the menu.
			SoulforgeData soulforgeData = new SoulforgeData();
			soulforgeData.sSoulforgeToken		= loadResult.result.sSoulforgeToken;
			soulforgeData.pUpgradeCost			= loadResult.result.pUpgradeCost;
			soulforgeData.pLevelArray			= loadResult.result.pLevelArray;
			soulforgeData.pRecipeArray			= loadResult.result.pRecipeArray;
			soulforgeData.pSummonTroopArray		= loadResult.result.pSummonTroopArray;
			this.SoulforgeMenu.UpdateSoulforgeDisplay(soulforgeData);
		}
	}
	
	
	
	/// <summary>
	/// keyType is ignored. SoulforgeToken must be set on the instance before calling.
	/// </summary>
	public static Coroutine DoRequest(int keyType)
	{
		return Inst.StartCoroutine(Inst.DoRequestAsync());
	}
	
	private IEnumerator DoRequestAsync()
	{
		// Yields one frame at a time while this loader is busy.
		while(Loading)
		{
			yield return null;
		}
		
		yield return Load();
	}
}
