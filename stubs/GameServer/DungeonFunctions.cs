// Stand-in for the game's server: the dungeon (dungeon_get_info, dungeon_accept_offer, its battles), from the data's Dungeon.json and the record's dungeon day; the vault's battles, from the features' vault battles.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		/// <summary>
		/// The hero's dungeon day, started anew (no battle won, the gem offer not taken) each day.
		/// </summary>
		private JObject DungeonDay(FunctionCall call)
		{
			long startDay = call.Now - call.Now % DayMilliseconds;
			JObject day = call.Record.Dungeon;
			if ((long?)day["Day"] != startDay)
			{
				day["Day"] = startDay;
				day["BattleIndex"] = 0;
				day["GemOfferTaken"] = false;
			}
			return day;
		}

		/// <summary>
		/// DungeonData: the day's battles, those before the battle index defeated; the day's colour
		/// follows the days (one of the six mana colours); and the offers.
		/// </summary>
		private JObject DungeonData(FunctionCall call)
		{
			JObject day = DungeonDay(call);
			int battleIndex = (int)day["BattleIndex"];
			JArray battles = (JArray)Data.DungeonJson["Battles"].DeepClone();
			for (int i = 0; i < battles.Count; i++)
				battles[i]["Defeated"] = i < battleIndex;
			JObject gemOffer = (JObject)Data.DungeonJson["GemOffer"].DeepClone();
			gemOffer.Remove("RewardArray");
			gemOffer["Available"] = true;
			gemOffer["Purchased"] = (bool)day["GemOfferTaken"];
			JObject paidOffer = (JObject)Data.DungeonJson["PaidOffer"].DeepClone();
			paidOffer["Available"] = false;
			paidOffer["Purchased"] = false;
			return new JObject(
				new JProperty("BattleArray", battles),
				new JProperty("BattleIndex", battleIndex),
				new JProperty("DayColor", (int)(((long)day["Day"] / DayMilliseconds) % (int)GemColor.Total)),
				new JProperty("OfferData", new JObject(
					new JProperty("GemOffer", gemOffer),
					new JProperty("PaidOffer", paidOffer))));
		}

		/// <summary>
		/// dungeon_get_info answers the dungeon data itself (GWDungeonLoader's result).
		/// </summary>
		private JToken DungeonGetInfo(FunctionCall call)
		{
			Authenticate(call);
			return DungeonData(call);
		}

		/// <summary>
		/// The day's gem offer: its rewards for its gem cost, once a day.
		/// </summary>
		private JToken DungeonAcceptOffer(FunctionCall call)
		{
			Authenticate(call);
			JObject day = DungeonDay(call);
			JObject offer = (JObject)Data.DungeonJson["GemOffer"];
			if ((bool)day["GemOfferTaken"])
				throw FunctionError.Recoverable("The dungeon's offer was taken today already.");
			int cost = (int)offer["GemCost"];
			if (call.Changes.GetInt("Gems") < cost)
				throw FunctionError.Recoverable("Not enough gems for the dungeon's offer.");
			call.Changes.Add("Gems", -cost);
			JArray rewards = PayDungeonRewards(call, (JArray)offer["RewardArray"]);
			day["GemOfferTaken"] = true;
			call.Log("  dungeon offer taken for " + cost + " gems");
			return new JObject(
				new JProperty("DungeonData", DungeonData(call)),
				new JProperty("UnlockData", new JArray()),
				new JProperty("SimpleRewardArray", rewards),
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)));
		}

		/// <summary>
		/// Pays the rewards (shards, diamonds, or the jewel of the reward's Data) into the hero, and
		/// answers them as simple rewards.
		/// </summary>
		private static JArray PayDungeonRewards(FunctionCall call, JArray rewards)
		{
			JArray paid = new JArray();
			foreach (JToken reward in rewards)
			{
				string type = (string)reward["Type"];
				int amount = (int)reward["Amount"];
				int data = (int?)reward["Data"] ?? 0;
				if (type == "shard")
					call.Changes.Add("JewelShards", amount);
				else if (type == "diamond")
					call.Changes.Add("Diamonds", amount);
				else
				{
					JArray jewels = (JArray)((call.Changes.Hero["Jewels"] as JArray) ?? new JArray()).DeepClone();
					while (jewels.Count <= data)
						jewels.Add(0);
					jewels[data] = (int)jewels[data] + amount;
					call.Changes.Set("Jewels", jewels);
					type = "jewel";
				}
				paid.Add(new JObject(new JProperty("Type", type), new JProperty("Amount", amount), new JProperty("Data", data)));
			}
			return paid;
		}

		/// <summary>
		/// start_battle in Dungeon mode: the day's current battle, fought in the dungeon's kingdom,
		/// while the day has one left.
		/// </summary>
		private JToken StartDungeonBattle(FunctionCall call)
		{
			int kingdomId = call.GetInt("KingdomId");
			if (kingdomId != (int)Data.DungeonJson["KingdomId"])
				throw FunctionError.Recoverable("The dungeon's battles are fought in its own kingdom.");
			int battleIndex = (int)DungeonDay(call)["BattleIndex"];
			JArray battles = (JArray)Data.DungeonJson["Battles"];
			if (battleIndex >= battles.Count)
				throw FunctionError.Recoverable("[DUNGEON_RETURN_TOMORROW]");
			if ((int)battles[battleIndex]["DungeonBattleId"] != call.GetInt("DungeonBattleId"))
				throw FunctionError.Recoverable("This is not the dungeon's next battle.");
			call.Record.Battle = new BattleTicket
			{
				Token = NewToken(),
				KingdomId = kingdomId,
				BattleId = battleIndex,
				DungeonBattleId = call.GetInt("DungeonBattleId"),
			};
			call.Log("  dungeon battle " + battleIndex + " in kingdom " + kingdomId);
			return BattleStarted(call);
		}

		/// <summary>
		/// A dungeon, vault, delve or live event room's battle's line-up, which its kills are counted from; null for other battles.
		/// </summary>
		private KingdomBattle MinigameBattle(BattleTicket ticket)
		{
			if (ticket.DungeonBattleId > 0)
				return new KingdomBattle { TroopIds = Data.DungeonJson["Battles"][ticket.BattleId]["TroopIdArray"].ToObject<int[]>() };
			if (ticket.IsVault)
				return new KingdomBattle { TroopIds = Data.FeaturesJson["VaultBattleTroops"][ticket.BattleId].ToObject<int[]>() };
			if (ticket.DelveId > 0)
				return new KingdomBattle { TroopIds = Data.World.Rooms.First(r => r.Id == (int)Data.DelveJson["Layouts"][ticket.DelveId.ToString()]["Rooms"][ticket.BattleId]["Id"]).TroopIds };
			// A tower's or a delve event's room: the room of the event's floor (BattleId, its index).
			if (ticket.LiveEventId > 0 && Data.EventsJson["LiveEvents"].Children<JObject>().First(e => (int)e["Id"] == ticket.LiveEventId)["Floor"] is JObject floor)
				return new KingdomBattle { TroopIds = Data.World.Rooms.First(r => r.Id == (int)floor["Rooms"][ticket.BattleId]["Id"]).TroopIds };
			return null;
		}

		/// <summary>
		/// start_battle in Vault mode: one of the features' vault battles, fought in the vault's
		/// kingdom, for the economy's vault keys.
		/// </summary>
		private JToken StartVaultBattle(FunctionCall call)
		{
			int index = call.GetInt("VaultBattleIndex");
			JArray battles = (JArray)Data.FeaturesJson["VaultBattleTroops"];
			if (call.GetInt("KingdomId") != (int)Data.FeaturesJson["VaultKingdomId"] || index >= battles.Count)
				throw FunctionError.Recoverable("There is no such vault battle.");
			int cost = Data.Economy.MiniGameCostVault_VaultKeys;
			if (call.Changes.GetInt("VaultKeys") < cost)
				throw FunctionError.Recoverable("Not enough vault keys.");
			call.Changes.Add("VaultKeys", -cost);
			call.Record.Battle = new BattleTicket
			{
				Token = NewToken(),
				KingdomId = call.GetInt("KingdomId"),
				BattleId = index,
				IsVault = true,
			};
			call.Log("  vault battle " + index + " for " + cost + " vault keys");
			return BattleStarted(call);
		}

		/// <summary>
		/// A won dungeon battle pays its rewards and moves the day on to its next battle.
		/// </summary>
		private JArray AddDungeonWin(FunctionCall call, BattleTicket ticket, bool victory)
		{
			if (!victory || ticket.DungeonBattleId <= 0)
				return new JArray();
			JObject day = DungeonDay(call);
			if ((int)day["BattleIndex"] != ticket.BattleId)
				return new JArray();
			day["BattleIndex"] = ticket.BattleId + 1;
			return PayDungeonRewards(call, (JArray)Data.DungeonJson["Battles"][ticket.BattleId]["RewardArray"]);
		}
	}
}
