// Stand-in for the game's server: the shop (get_store_data, complete_purchase). Items for gems are paid from the record and delivered; items for real money are never paid.
using System;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		/// <summary>
		/// The shop's items and the VIP levels from the data; no subscriptions, growth packs or limits.
		/// </summary>
		private JToken GetStoreData(FunctionCall call)
		{
			Authenticate(call);
			return new JObject(
				new JProperty("ShopData", Data.ShopJson["ShopData"].DeepClone()),
				new JProperty("Subscriptions", new JArray()),
				new JProperty("VIPData", Data.ShopJson["VIPData"].DeepClone()),
				new JProperty("GrowthPacks", new JArray()),
				new JProperty("LimitData", new JArray()));
		}

		/// <summary>
		/// Buys PurchaseCount of the item named ReferenceName (names compare as GWShopDataMgr.GetShopData
		/// does). An item for gems costs its Cost in gems each and gives its Reward each; an item
		/// for real money is not paid, as no store pays here.
		/// </summary>
		private JToken CompletePurchase(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);

			string name = (call.GetString("ReferenceName") ?? string.Empty).Replace(" ", string.Empty);
			JObject item = null;
			foreach (JObject shopItem in Data.ShopJson["ShopData"])
			{
				if (string.Equals(((string)shopItem["ReferenceName"]).Replace(" ", string.Empty), name, StringComparison.OrdinalIgnoreCase))
					item = shopItem;
			}
			int count = call.GetInt("PurchaseCount", 1);
			if (item == null || count < 1)
				throw FunctionError.Recoverable("There is no such item in the shop.");
			if ((int)item["CostType"] != (int)GWShopData.CostTypes.Gems)
				return Unpaid(call);

			int cost = (int)item["Cost"] * count;
			if (call.Changes.GetInt("Gems") < cost)
				throw FunctionError.Recoverable("Not enough gems to buy " + item["Name"] + ".");
			call.Changes.Add("Gems", -cost);

			JObject reward = ShopReward((GWShopData.RewardTypes)(int)item["RewardType"], (int)item["Reward"] * count);
			GiveReward(call.Changes, reward);
			call.Log("  bought " + count + " " + item["ReferenceName"] + " for " + cost + " gems");
			return new JObject(
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)),
				new JProperty("UnlockData", new JArray()),
				new JProperty("SimpleRewardArray", new JArray(reward)));
		}

		/// <summary>
		/// The payload a store purchase carries, which the game asks for until it has one. It pays
		/// for nothing: the store never pays, and complete_purchase answers a real-money item unpaid.
		/// </summary>
		private JToken InitAndroidPurchase(FunctionCall call)
		{
			Authenticate(call);
			return new JObject(new JProperty("Payload", NewToken()));
		}

		/// <summary>
		/// A shop item's reward as a SimpleReward: gems, gold, souls or keys.
		/// </summary>
		private static JObject ShopReward(GWShopData.RewardTypes type, int amount)
		{
			string simpleType;
			int data = 0;
			switch (type)
			{
				case GWShopData.RewardTypes.Gems: simpleType = "gem"; break;
				case GWShopData.RewardTypes.Gold: simpleType = "gold"; break;
				case GWShopData.RewardTypes.Souls: simpleType = "soul"; break;
				case GWShopData.RewardTypes.GoldKeys: simpleType = "key"; data = (int)RewardKeyType.GoldKeys; break;
				case GWShopData.RewardTypes.GloryKeys: simpleType = "key"; data = (int)RewardKeyType.GloryKeys; break;
				case GWShopData.RewardTypes.GemKeys: simpleType = "key"; data = (int)RewardKeyType.GemKeys; break;
				default: throw FunctionError.Recoverable("The shop cannot deliver this item.");
			}
			return new JObject(new JProperty("Type", simpleType), new JProperty("Data", data), new JProperty("Amount", amount));
		}
	}
}
