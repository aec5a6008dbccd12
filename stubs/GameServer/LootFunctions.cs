// Stand-in for the game's server: the treasure hunt (start_loot, submit_loot), paid with treasure maps, its loot paid by the gems on the final board.
using System;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		private const int BoardSize = 8;

		/// <summary>
		/// Takes a treasure hunt's treasure maps (MiniGameCost3029_TreasureMaps) and hands out its token
		/// and the weights of the board's loot gems. MapTurnBonus is the guild statues' extra turns,
		/// which no hero of this server has.
		/// </summary>
		private JToken StartLoot(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			int cost = Data.Economy.MiniGameCost3029_TreasureMaps;
			if (call.Changes.GetInt("TreasureMaps") < Math.Max(cost, 1))
				throw FunctionError.Recoverable("Not enough treasure maps.");
			call.Changes.Add("TreasureMaps", -cost);

			call.Record.Battle = new BattleTicket
			{
				Token = NewToken(),
				KingdomId = KingdomIds.ZhulKari,
			};
			call.Log("  treasure hunt for " + cost + " treasure maps");

			return new JObject(
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)),
				new JProperty("MapTurnBonus", 0),
				new JProperty("BattleToken", call.Record.Battle.Token),
				new JProperty("GemWeightings", Data.LootJson["GemWeightings"].DeepClone()));
		}

		/// <summary>
		/// Pays a treasure hunt by its final board (FinalGems: 8 rows of 8 loot tiers, bronze 0 to
		/// safe 7): each gem its tier's loot, a hero field named by its loot type. The score counts each
		/// gem as the game does (3 to the power of its tier) and 50 for each move.
		/// </summary>
		private JToken SubmitLoot(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			UserRecord record = call.Record;
			BattleTicket ticket = record.Battle;
			if (ticket == null || ticket.KingdomId != KingdomIds.ZhulKari || ticket.Token != call.GetString("BattleToken"))
				throw FunctionError.Recoverable("This treasure hunt was not started on this server, or its loot is in already.");
			JArray rows = call.Request["FinalGems"] as JArray;
			int moves = call.GetInt("Moves", -1);
			if (rows == null || rows.Count != BoardSize || moves < 0)
				throw FunctionError.Recoverable("The treasure hunt's board or moves are missing.");

			JArray lootTypes = (JArray)Data.LootJson["LootTypes"];
			JArray lootPerTier = (JArray)Data.LootJson["LootPerTier"];
			int[] paid = new int[lootTypes.Count];
			int score = moves * 50;
			JArray lootPerGem = new JArray();
			foreach (JToken row in rows)
			{
				JArray gems = row as JArray;
				if (gems == null || gems.Count != BoardSize)
					throw FunctionError.Recoverable("The treasure hunt's board is not " + BoardSize + " by " + BoardSize + ".");
				JArray lootRow = new JArray();
				foreach (JToken gem in gems)
				{
					int tier = gem.Type == JTokenType.Integer ? (int)gem : -1;
					if (tier < 0 || tier >= lootPerTier.Count)
						throw FunctionError.Recoverable("The treasure hunt's board holds a gem that is no treasure.");
					JObject loot = (JObject)lootPerTier[tier];
					paid[(int)loot["Type"]] += (int)loot["Amount"];
					score += (int)Math.Pow(3, tier);
					lootRow.Add(loot.DeepClone());
				}
				lootPerGem.Add(lootRow);
			}

			JObject rewardData = new JObject(new JProperty("Moves", moves), new JProperty("Score", score));
			for (int i = 0; i < paid.Length; i++)
			{
				call.Changes.Add((string)lootTypes[i], paid[i]);
				rewardData[(string)lootTypes[i]] = paid[i];
			}
			record.Battle = null;
			call.Log("  treasure hunt of " + moves + " moves: " + rewardData.ToString(Newtonsoft.Json.Formatting.None));

			return new JObject(
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)),
				new JProperty("LootPerGem", lootPerGem),
				new JProperty("RewardData", rewardData),
				new JProperty("UnlockData", new JArray()),
				new JProperty("SimpleRewardArray", new JArray()));
		}
	}
}
