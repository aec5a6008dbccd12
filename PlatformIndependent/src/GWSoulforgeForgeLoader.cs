/*
 * Sends a forge request for a recipe and quantity under a soulforge token, then applies the reply.
 * New hero data is applied first; after that, when a SoulforgeMenu is attached, the soulforge
 * display is refreshed and the reward popup is shown. Callers set SoulforgeToken, RecipeId,
 * Quantity and optionally SoulforgeMenu before DoRequest, which waits for any running load of this
 * loader and then loads.
 */
using Dalnorex.Core;
using UnityEngine;
using System.Collections;



public class GWSoulforgeForgeLoader : GWParseLoader<GWSoulforgeForgeLoader.Data>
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
		public UnlockData[] pRewardArray;
		public SimpleReward[] SimpleRewardArray;
		public SoulforgeSummonTroopEntry[][] pSummonTroopArray;
	}
	
	public override string FunctionName { get { return "soulforge_forge"; } }

	public string SoulforgeToken;
	public int RecipeId;
	public int Quantity;
	
	public SoulforgeMenu SoulforgeMenu;

	public static GWSoulforgeForgeLoader Inst{get {return (GWSoulforgeForgeLoader)GWLoaderMgr.Inst.Loaders.Find((GWLoader el) => el is GWSoulforgeForgeLoader);}}

	protected override void SetupRequestData(Port.GenericObject pData)
	{
		pData.Set("sSoulforgeToken", SoulforgeToken);
		pData.Set("nRecipeId", RecipeId);
		pData.Set("nQuantity", Quantity);
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		// A reply without a result changes nothing, not even user data.
		if (loadResult.result == null)
		{
			yield break;
		}

		if (loadResult.result.NewHeroData != null)
		{
			yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
		}

		// Display and reward handling are skipped when no menu is attached, so rewards are then
		// neither pushed nor shown.
		if (this.SoulforgeMenu != null)
		{
			// Only the token, upgrade cost, levels, recipes and summon troops are copied into the
			// display data.
			SoulforgeData soulforgeData = new SoulforgeData();
			soulforgeData.sSoulforgeToken		= loadResult.result.sSoulforgeToken;
			soulforgeData.pUpgradeCost			= loadResult.result.pUpgradeCost;
			soulforgeData.pLevelArray			= loadResult.result.pLevelArray;
			soulforgeData.pRecipeArray			= loadResult.result.pRecipeArray;
			soulforgeData.pSummonTroopArray		= loadResult.result.pSummonTroopArray;
			this.SoulforgeMenu.UpdateSoulforgeDisplay(soulforgeData);
			
			// Rewards are pushed before the popup. SimpleRewardArray takes precedence, and the
			// popup with null appears only when pRewardArray has at least one entry.
			GWGameState.Inst.PushUnlockData(loadResult.result.pRewardArray);
            if (loadResult.result.SimpleRewardArray != null)
            {
                GWMenuSuperSystem.Inst.ShowAllUnlocks(loadResult.result.SimpleRewardArray, false, true, "[SOULFORGE_REWARDS_HEADING]");
            }
            else if (loadResult.result.pRewardArray != null && loadResult.result.pRewardArray.Length > 0)
            {
                GWMenuSuperSystem.Inst.ShowAllUnlocks(null, false, true, "[SOULFORGE_REWARDS_HEADING]");
            }
		}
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
