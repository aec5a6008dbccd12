/*
 * Fetches store data through get_store_data and hands it to the shop, VIP and growth-pack holders
 * in GWShopDataMgr and GWGameState, then has the shop manager rebuild from it. The request carries
 * only the default sale type and a steamid field.
 */
using Dalnorex.Core;
using System.Collections;
using System.Collections.Generic;

public class GWShopDataLoader : GWParseLoader<GWShopDataLoader.Data>
{
	public class Data
	{
				public Result result;
	}

	public class Result
	{
				public GWShopData[] ShopData;		//All non subscription items
				public GWSubscription[] Subscriptions;
				public VIPData[] VIPData;
				public GWGrowthPack[] GrowthPacks;
		public Dictionary<string, int>[] LimitData;
	}
	
	public override string FunctionName { get { return "get_store_data"; } }

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		if (loadResult != null && loadResult.result != null)
		{
			GWShopDataMgr.Inst.ShopDatas = loadResult.result.ShopData;
			GWShopDataMgr.Inst.Subscriptions = loadResult.result.Subscriptions;
			GWGameState.Inst.VIPDataMgr.VIPData = loadResult.result.VIPData;
			GWGameState.Inst.GrowthPacks = loadResult.result.GrowthPacks;
			GWShopDataMgr.Inst.SetPCMobLimitData(loadResult.result.LimitData);
		}
		else
		{
			// On a missing reply only ShopDatas is cleared; subscriptions, VIP data, growth packs
			// and limits keep their earlier values.
			GWShopDataMgr.Inst.ShopDatas = null;
		}
		
		// Runs on success and failure alike, so the shop is rebuilt even after ShopDatas is
		// cleared.
		GWShopDataMgr.Inst.InitShopData();
		
		yield break;
	}

	protected override void SetupRequestData (Port.GenericObject pData)
	{
		string steamid = string.Empty;
		pData.Set("SaleType", (int)MetaShopType.Default);
		pData.Set("steamid", steamid);
	}

	
	public static GWShopDataLoader Inst{get {return (GWShopDataLoader)GWLoaderMgr.Inst.Loaders.Find((GWLoader el) => el is GWShopDataLoader);}}

	public class SteamCurrencyData
	{
		public string response;
		public string result;
		public SteamStoreParams @params;
	}

	public class SteamStoreParams
	{
		public string state;
		public string country;
		public string currency;
		public string status;
	}
}
