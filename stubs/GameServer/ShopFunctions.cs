// Stand-in for the game's server: the shop (get_store_data, complete_purchase), the flash offers seen (flash_offer_seen) and the VIP level's daily reward (collect_vip). Items for gems are paid from the record and delivered; items for real money are never paid.
using System;
using System.Linq;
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

			// The guild shop's guild keys for all go to each member of the buyer's guild.
			string guildId = (int)item["RewardType"] == (int)GWShopData.RewardTypes.GuildKeysForAll ? (string)CallersGuild(call)["Id"] : null;
			int cost = (int)item["Cost"] * count;
			if (call.Changes.GetInt("Gems") < cost)
				throw FunctionError.Recoverable("Not enough gems to buy " + item["Name"] + ".");
			call.Changes.Add("Gems", -cost);
			BuyLiveEventStoreStep(call, item, count);

			JObject reward = ShopReward((GWShopData.RewardTypes)(int)item["RewardType"], (int)item["Reward"] * count);
			GiveReward(call.Changes, reward);
			foreach (UserRecord member in Users.Heroes(r => guildId != null && r.Username != call.Record.Username && (string)r.Hero["GuildId"] == guildId))
			{
				GiveReward(new HeroChanges(member.Hero), reward);
				Users.Save(member);
			}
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
		/// A flash offer shown (ReferenceName): the record's running offer of that name has one display
		/// fewer, and shows again after the economy's offer interval. An offer the record does not
		/// run is refused.
		/// </summary>
		private JToken FlashOfferSeen(FunctionCall call)
		{
			Authenticate(call);
			string name = call.GetString("ReferenceName") ?? string.Empty;
			JObject offer = (call.Record.Hero["RunningOffers"] as JObject)?[name] as JObject;
			if (offer == null)
				throw FunctionError.Recoverable("There is no offer " + name + " running.");
			offer = (JObject)offer.DeepClone();
			offer["DisplaysRemaining"] = Math.Max(0, ((int?)offer["DisplaysRemaining"] ?? 0) - 1);
			offer["NextDisplayTime"] = call.Now / 1000 + Data.Economy.Offer_TimeInterval;
			call.Changes.SetEntry("RunningOffers", name, offer);
			return new JObject(new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)));
		}

		/// <summary>
		/// Whether the hero's VIP level has a daily reward not yet collected this UTC day.
		/// </summary>
		private bool CanCollectVIP(UserRecord record, long now)
		{
			return VIPLevelData((int?)record.Hero["VIPLevel"] ?? 0) != null && record.LastVIPCollectTime < now - now % DayMilliseconds;
		}

		private JObject VIPLevelData(int level)
		{
			return Data.ShopJson["VIPData"].Children<JObject>().FirstOrDefault(v => (int)v["Level"] == level);
		}

		/// <summary>
		/// The VIP level's daily reward (its DailyGloryKeys, DailyGemKeys and DailyGlory), once a UTC day.
		/// A hero with no VIP level, or a second call the same day, is refused.
		/// </summary>
		private JToken CollectVIP(FunctionCall call)
		{
			Authenticate(call);
			UserRecord record = call.Record;
			JObject vip = VIPLevelData(call.Changes.GetInt("VIPLevel"));
			if (vip == null)
				throw FunctionError.Recoverable("The hero has no VIP level to collect for.");
			if (!CanCollectVIP(record, call.Now))
				throw FunctionError.Recoverable("Today's VIP reward has been collected already.");
			record.LastVIPCollectTime = call.Now;

			JArray unlocks = new JArray();
			foreach ((string field, GWShopData.RewardTypes type) in new[] { ("DailyGloryKeys", GWShopData.RewardTypes.GloryKeys), ("DailyGemKeys", GWShopData.RewardTypes.GemKeys), ("DailyGlory", GWShopData.RewardTypes.Glory) })
			{
				int amount = (int?)vip[field] ?? 0;
				if (amount <= 0)
					continue;
				if (type == GWShopData.RewardTypes.Glory)
					AddGlory(call.Changes, amount);
				else
					GiveReward(call.Changes, ShopReward(type, amount));
				unlocks.Add(new JObject(new JProperty("RewardType", (int)type), new JProperty("Amount", amount)));
			}
			call.Changes.Set("CanCollectVIP", false);
			call.Log("  VIP level " + vip["Level"] + " daily reward collected");
			return new JObject(
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)),
				new JProperty("UnlockData", unlocks));
		}

		/// <summary>
		/// A shop item's reward as a SimpleReward: gems, gold, souls or keys (the guild shop's guild keys for all among them).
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
				case GWShopData.RewardTypes.GuildKeys:
				case GWShopData.RewardTypes.GuildKeysForAll: simpleType = "key"; data = (int)RewardKeyType.GuildKeys; break;
				default: throw FunctionError.Recoverable("The shop cannot deliver this item.");
			}
			return new JObject(new JProperty("Type", simpleType), new JProperty("Data", data), new JProperty("Amount", amount));
		}
	}
}
