/*
 * Fetches the soulforge state through soulforge_get_info, with no request fields, and keeps the
 * reply in SoulforgeData. DoRequest waits for any running load of this loader before loading.
 * DumpSoulforgeData turns a given reply into one multi-line debug log covering the token, upgrade
 * cost, per-level costs and recipe text, and summon stone troops.
 */
using Dalnorex.Core;
using UnityEngine;
using System.Collections;

public class GWSoulforgeLoader : GWParseLoader<GWSoulforgeLoader.Data>
{
	public class Data
	{
		public string error;
		public SoulforgeData result;
	}
	
	public override string FunctionName { get { return "soulforge_get_info"; } }

	/// <summary>
	/// Set only from a non-null reply, so a failed load leaves earlier data in place; null until
	/// the first successful load.
	/// </summary>
	public SoulforgeData SoulforgeData { get; private set; }
	private void DumpSoulforgeData(SoulforgeData result)
	{
		string strData = "----- Soulforge Info -----\n";
		strData += " Soulforge Token: " + result.sSoulforgeToken + "\n";
		// A null pUpgradeCost is logged as no level-up being available.
		if (result.pUpgradeCost != null)
		{
			strData += " Num Gems to Level-up: " + result.pUpgradeCost.nNumGem + "\n";
			strData += " Num Troops to kill to Level up: " + GWGameState.Inst.UserData.SoulforgeNumTroopDefeated + "/" + result.pUpgradeCost.nNumTroopDefeated + "\n";
		}
		else
		{
			strData += " No soulforge level up available";
		}

		strData += " Level Data: \n"; 
		if (result.pLevelArray != null)
		{
			// Levels are printed from 1, so pLevelArray[0] appears as Level 1.
			var levelNumber = 0;
			foreach (var level in result.pLevelArray)
			{
				// Each cost prints as null when that level has no pUpgradeCost.
				strData += "  Level " + (levelNumber + 1) + " Upgrade Cost Gems: " + ((level.pUpgradeCost != null) ? level.pUpgradeCost.nNumGem.ToString() : "null") + ", Upgrade Cost Troops: " + ((level.pUpgradeCost != null) ? level.pUpgradeCost.nNumTroopDefeated.ToString() : "null") + "\n";
				if (level.sRecipeDescriptionArray != null)
				{
					foreach (var desc in level.sRecipeDescriptionArray)
					{
						strData += "   " + LocalizationMgr.GetText(desc) + "\n";
					}
				}
				else
				{
					strData += "  No Recipe Info available for this level\n";
				}

				levelNumber += 1;
			}
		}
		else
		{
			strData += "  Level Data is null\n";
		}
		strData += " Summon Stone Troop Data: \n";
		if (result.pSummonTroopArray != null)
		{
			for (int i = 0; i < result.pSummonTroopArray.Length; i += 1)
			{
				// The outer index is cast to GemColor, so entry i is labelled with the colour
				// whose value is i.
				strData += "  Summon Stone Type " + i + " (" + ((GemColor)i).SafeToString() + ")\n";
				for (int j = 0; j < result.pSummonTroopArray[i].Length; j += 1)
				{
					var troop = result.pSummonTroopArray[i][j];
					// Null entries are logged by position instead of stopping the dump.
					if (troop != null)
					{
						// Unknown troop ids print "Name not found" in place of the name.
						GWTroopData troopData = GWTroopDataMgr.Inst.GetTroopData(troop.nTroopId);
						strData += "   Troop " + j + " id: " + troop.nTroopId + " (" + (troopData != null ? LocalizationMgr.GetText(troopData.Name) : "Name not found") + ") quantity: " + troop.nQuantity + "\n";
					}
					else
					{
						strData += "   Null troop data in pos " + j + "\n";
					}
				}
			}
		}
		else
		{
			strData += "  Summon Stone Troop Data is null\n";
		}
		strData += "----- End Soulforge Info -----\n";
		Debug.Log(strData);
	}
	
	public static GWSoulforgeLoader Inst{get {return (GWSoulforgeLoader)GWLoaderMgr.Inst.Loaders.Find((GWLoader el) => el is GWSoulforgeLoader);}}

	protected override void SetupRequestData(Port.GenericObject pData)
	{
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		if (loadResult.result == null)
		{
			yield break;
		}

		SoulforgeData = loadResult.result;
	}
	
	
	
	public static Coroutine DoRequest(int keyType)
	{
		return Inst.StartCoroutine(Inst.DoRequestAsync());
	}
	
	private IEnumerator DoRequestAsync()
	{
		while(Loading)
		{
			yield return null;
		}
		
		yield return Load();
	}
}
