// Stand-in for the game's server: the arena (start_arena, save_arena_troops, get_invade_player_v2, its battles, complete_arena, buy_arena_troops), its opponents the other players in the data folder.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		private const int ArenaInProgress = (int)ArenaProgress.In_Progress;
		private const int ArenaMaxLosses = 3;
		private const int ArenaTroopChoices = 3;

		/// <summary>
		/// Takes the arena's entry (MiniGameCost3000_Gold) and hands out its draft: for each of the three
		/// troop picks three world troops of the pick's rarity (the economy's ArenaTroopRarities), the
		/// nearest rarities below filling in where the world has too few.
		/// </summary>
		private JToken StartArena(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			if (ArenaOf(call.Record.Hero) != null)
				throw FunctionError.Recoverable("An arena run is in progress already.");
			Pay(call.Changes, "Gold", Data.Economy.MiniGameCost3000_Gold);

			Random random = new Random();
			JArray selection = new JArray();
			foreach (int rarity in Data.Economy.ArenaTroopRarities)
			{
				List<GWTroopData> choices = new List<GWTroopData>();
				for (int r = rarity; r >= 0 && choices.Count < ArenaTroopChoices; r--)
					choices.AddRange(Data.World.Troops.Where(t => Hero.GetRarityIndex(t.TroopRarity) == r).OrderBy(t => random.Next()).Take(ArenaTroopChoices - choices.Count));
				selection.Add(new JArray(choices.Select(t => t.Id)));
			}
			call.Changes.Set("ProgressArena", new JObject(
				new JProperty("Status", ArenaInProgress),
				new JProperty("Wins", 0),
				new JProperty("Losses", 0),
				new JProperty("Reward", 0),
				new JProperty("Difficulty", call.Changes.GetInt("Difficulty")),
				new JProperty("Opponents", new JArray()),
				new JProperty("TroopSelectionData", selection),
				new JProperty("WeaponSeed", 0)));
			call.Changes.Set("ArenaTroops", new JArray(0, 0, 0, 0));
			call.Log("  arena started for " + Data.Economy.MiniGameCost3000_Gold + " gold: " + selection.ToString(Newtonsoft.Json.Formatting.None));

			return new JObject(
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)),
				new JProperty("TroopData", selection.DeepClone()));
		}

		/// <summary>The hero's arena run in progress, or null.</summary>
		private static JObject ArenaOf(JObject hero)
		{
			JObject arena = hero["ProgressArena"] as JObject;
			return arena != null && (int?)arena["Status"] == ArenaInProgress ? arena : null;
		}

		/// <summary>
		/// Keeps the drafted team (ArenaTroops): an owned weapon first, then one troop of each pick's
		/// three; the draft is done.
		/// </summary>
		private JToken SaveArenaTroops(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			JObject arena = ArenaOf(call.Record.Hero);
			JArray selection = arena?["TroopSelectionData"] as JArray;
			JArray troops = call.Request["ArenaTroops"] as JArray;
			if (selection == null || troops == null || troops.Count != selection.Count + 1 || troops.Any(t => t.Type != JTokenType.Integer))
				throw FunctionError.Recoverable("There is no arena draft for these troops.");
			if (!(call.Record.Hero["WeaponsOwned"] as JArray ?? new JArray()).Any(w => (int)w == (int)troops[0]))
				throw FunctionError.Recoverable("The arena's weapon is not the hero's.");
			for (int i = 0; i < selection.Count; i++)
			{
				if (!selection[i].Any(t => (int)t == (int)troops[i + 1]))
					throw FunctionError.Recoverable("Troop " + troops[i + 1] + " was not offered in the draft.");
			}
			arena = (JObject)arena.DeepClone();
			arena["TroopSelectionData"] = null;
			call.Changes.Set("ProgressArena", arena);
			call.Changes.Set("ArenaTroops", troops.DeepClone());
			call.Log("  arena team " + troops.ToString(Newtonsoft.Json.Formatting.None));
			return new JObject(new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)));
		}

		/// <summary>
		/// An opponent to invade: in the arena (Arena) the other named player with a drafted arena team nearest
		/// in level whom the run has not met yet, with the arena team they last drafted; else the other player with a full
		/// defence team nearest in PvP score, not PreviousOpponent.
		/// </summary>
		private JToken GetInvadePlayer(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			JObject hero = call.Record.Hero;
			bool arena = call.GetBool("Arena");
			JObject run = ArenaOf(hero);
			if (arena && (run == null || run["TroopSelectionData"].Type != JTokenType.Null || (int?)run["Reward"] > 0))
				throw FunctionError.Recoverable("There is no arena team to fight with.");
			string previous = call.GetString("PreviousOpponent") ?? string.Empty;
			IEnumerable<UserRecord> players = Users.Heroes(r => r.Username != call.Record.Username && (string)r.Hero["Name"] != "unknown");
			UserRecord opponent = arena
				? players.Where(r => !run["Opponents"].Any(o => (string)o == r.Username) && (r.Hero["ArenaTroops"] as JArray ?? new JArray()).Skip(1).Any(t => (int)t > 0)).OrderBy(r => Math.Abs(((int?)r.Hero["Level"] ?? 1) - ((int?)hero["Level"] ?? 1))).ThenBy(r => r.Username).FirstOrDefault()
				: players.Where(r => r.Username != previous && DefenseTroops(r.Hero).Count(t => t != null) == 4).OrderBy(r => Math.Abs(((int?)r.Hero["PvPScore"] ?? 0) - ((int?)hero["PvPScore"] ?? 0))).ThenBy(r => r.Username).FirstOrDefault();
			if (opponent == null)
				throw FunctionError.Recoverable("[NO_OPPONENTS_FOUND]");
			if (arena)
			{
				run = (JObject)run.DeepClone();
				((JArray)run["Opponents"]).Add(opponent.Username);
				call.Changes.Set("ProgressArena", run);
			}
			call.Log("  " + (arena ? "arena" : "PvP") + " opponent " + opponent.Username);
			return new JObject(
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)),
				new JProperty("InvadePlayer", Opponent(opponent.Hero)));
		}

		/// <summary>Hands out a token for a battle against the arena run's last opponent, with its drafted team.</summary>
		private JToken StartArenaBattle(FunctionCall call)
		{
			JObject run = ArenaOf(call.Record.Hero);
			JArray opponents = run?["Opponents"] as JArray;
			if (opponents == null || opponents.Count == 0 || opponents.Count != (int)run["Wins"] + (int)run["Losses"] + 1)
				throw FunctionError.Recoverable("The arena has no opponent to fight.");
			call.Record.Battle = new BattleTicket
			{
				Token = NewToken(),
				KingdomId = call.GetInt("KingdomId"),
				OpponentId = (string)opponents.Last,
				IsArena = true,
			};
			call.Log("  arena battle against " + call.Record.Battle.OpponentId);
			return BattleStarted(call);
		}

		/// <summary>
		/// Counts an arena battle's win or loss; the run is over (its Reward set) at the last win the
		/// economy's ArenaRewards pay for or at ArenaMaxLosses losses.
		/// </summary>
		private JToken SubmitArenaResult(FunctionCall call, BattleTicket ticket)
		{
			bool victory = call.GetInt("Result") > 0;
			JObject run = (JObject)ArenaOf(call.Record.Hero).DeepClone();
			run[victory ? "Wins" : "Losses"] = (int)run[victory ? "Wins" : "Losses"] + 1;
			if ((int)run["Wins"] >= Data.Economy.ArenaRewards.Length - 1 || (int)run["Losses"] >= ArenaMaxLosses)
				run["Reward"] = 1;
			call.Changes.Set("ProgressArena", run);
			call.Record.Results.Add(new BattleResult { Result = victory ? 1 : 0, Time = call.Now });
			call.Record.Battle = null;
			call.Log("  arena " + (victory ? "victory" : "defeat") + " against " + ticket.OpponentId + ": " + run["Wins"] + " wins, " + run["Losses"] + " losses");
			return new JObject(
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)),
				new JProperty("RewardData", new JObject()),
				new JProperty("UnlockData", new JArray()),
				new JProperty("SimpleRewardArray", new JArray()),
				new JProperty("BasicLiveEventArray", new JArray()));
		}

		/// <summary>
		/// Ends the arena run (over, or retired) and pays the economy's ArenaRewards for its wins (gold,
		/// souls, keys and trophies). From ArenaWinsRequiredForOffer wins the drafted troops are offered,
		/// for ArenaOfferTroop_Gems gems each less the ArenaTroopCostDiscount (buy_arena_troops). What it paid is
		/// answered as simple rewards, which the game shows on its cards (the keys as the arena's banners show them).
		/// </summary>
		private JToken CompleteArena(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			JObject run = ArenaOf(call.Record.Hero);
			if (run == null || run["TroopSelectionData"].Type != JTokenType.Null)
				throw FunctionError.Recoverable("There is no arena run to complete.");
			int wins = (int)run["Wins"];
			ArenaRewards reward = Data.Economy.ArenaRewards[Math.Min(wins, Data.Economy.ArenaRewards.Length - 1)];
			call.Changes.Add("Gold", reward.Gold);
			call.Changes.Add("Souls", reward.Souls);
			call.Changes.Add("Keys", reward.Keys);
			call.Changes.Add("Trophies", reward.Trophies);
			run = (JObject)run.DeepClone();
			run["Status"] = 0;
			call.Changes.Set("ProgressArena", run);

			JObject offer = null;
			int[] troops = call.Record.Hero["ArenaTroops"].Skip(1).Select(t => (int)t).ToArray();
			if (wins >= Data.Economy.ArenaWinsRequiredForOffer)
				offer = new JObject(
					new JProperty("Gems", (int)Math.Round(troops.Length * (int)Data.PvPJson["ArenaOfferTroop_Gems"] * (1f - Data.Economy.ArenaTroopCostDiscount))),
					new JProperty("Troops", new JArray(troops)));
			call.Record.ArenaOffer = offer;
			call.Log("  arena completed with " + wins + " wins: " + reward.Gold + " gold, " + reward.Souls + " souls, " + reward.Keys + " keys" + (offer != null ? ", offer " + offer.ToString(Newtonsoft.Json.Formatting.None) : string.Empty));

			return new JObject(
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)),
				new JProperty("OfferData", offer?.DeepClone()),
				new JProperty("UnlockData", new JArray()),
				new JProperty("SimpleRewardArray", new JArray(new[] { ("gold", 0, reward.Gold), ("soul", 0, reward.Souls), ("key", (int)RewardKeyType.GloryKeys, reward.Keys), ("trophy", 0, reward.Trophies) }
					.Where(r => r.Item3 > 0).Select(r => new JObject(new JProperty("Type", r.Item1), new JProperty("Data", r.Item2), new JProperty("Amount", r.Item3))))));
		}

		/// <summary>Buys the troops the last completed arena run offered, for the offer's gems.</summary>
		private JToken BuyArenaTroops(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			JObject offer = call.Record.ArenaOffer;
			if (offer == null)
				throw FunctionError.Recoverable("There are no arena troops on offer.");
			Pay(call.Changes, "Gems", (int)offer["Gems"]);
			foreach (int troop in offer["Troops"])
				AddTroops(call.Changes, troop, 1);
			call.Record.ArenaOffer = null;
			call.Log("  arena troops bought: " + offer.ToString(Newtonsoft.Json.Formatting.None));
			return new JObject(
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)),
				new JProperty("UnlockData", new JArray(offer["Troops"].Select(t => new JObject(new JProperty("TroopId", t))))),
				new JProperty("SimpleRewardArray", new JArray()));
		}
	}
}
