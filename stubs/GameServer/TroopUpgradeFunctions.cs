// Stand-in for the game's server: the upgrade menu's other functions (traits, orbs, champion traits, disenchanting, refunds, ascension), ruled by the world data, the trait recipes and the economy.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		private void BeginTroopCall(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
		}

		/// <summary>The record's progress of a hero class (HeroClassProgress's format).</summary>
		private static JObject OwnedClass(FunctionCall call, string classCode)
		{
			JObject progress = call.Record.Hero["ClassData"]?[classCode ?? string.Empty] as JObject;
			if (progress == null)
				throw FunctionError.Recoverable("The hero has no class " + classCode + ".");
			return progress;
		}

		private int OrbIncrement(OrbType orb)
		{
			return Data.Economy.OrbPowerIncrements[(int)orb];
		}

		/// <summary>
		/// Cards fused into a troop past the costs of its ascensions so far (as GWTroopDataProgress
		/// reckons them).
		/// </summary>
		private int SacrificedCards(JObject progress, int ascended)
		{
			return ((int?)progress["FusionCards"] ?? 0) - SumOf(Data.Economy.TroopFusionCost_Cards, ascended + 1);
		}

		/// <summary>
		/// upgrade_trait: the troop's (or with ClassCode the class's) traits up to TraitToUpgrade, for the
		/// traitstones of their recipe's tiers, or a wisdom orb's traits.
		/// </summary>
		private JToken UpgradeTrait(FunctionCall call)
		{
			BeginTroopCall(call);
			string classCode = call.GetString("ClassCode");
			JObject progress;
			TraitRecipe recipe;
			int total;
			string field, key;
			if (classCode != null)
			{
				progress = OwnedClass(call, classCode);
				recipe = Array.Find(Data.TraitRecipes, r => r.ClassCode == classCode);
				total = Array.Find(Data.World.HeroClasses ?? new HeroClassData[0], c => c.Code == classCode)?.Traits?.Length ?? 0;
				field = "ClassData";
				key = classCode;
			}
			else
			{
				GWTroopData troop;
				int troopId = call.GetInt("TroopId");
				progress = OwnedTroop(call, troopId, out troop);
				recipe = Array.Find(Data.TraitRecipes, r => r.Troop == troopId);
				total = troop.Traits?.Length ?? 0;
				field = "Troops";
				key = troopId.ToString();
			}
			int owned = (int?)progress["TraitsOwned"] ?? 0;
			if (owned >= total)
				throw FunctionError.Recoverable("All the traits are owned.");
			OrbType orb = (OrbType)call.GetInt("OrbUsed", -1);
			if (orb == OrbType.Wisdom || orb == OrbType.WisdomMajor)
			{
				SpendOrb(call, orb);
				owned = Math.Min(owned + OrbIncrement(orb), total);
			}
			else
			{
				// The trait's number (from 1) brings the unowned traits before it, for their tiers' traitstones too.
				int target = call.GetInt("TraitToUpgrade", -1);
				if (recipe == null || target <= owned || target > total)
					throw FunctionError.Recoverable("That trait cannot be upgraded.");
				var runes = Enumerable.Range(owned, target - owned).SelectMany(tier => recipe.GetRunes(tier) ?? new TraitRecipe.Rune[0])
					.GroupBy(rune => rune.Id.ToString()).Select(g => new { Id = g.Key, Required = g.Sum(rune => rune.Required) }).ToList();
				foreach (var rune in runes)
				{
					int have = (int?)call.Record.Hero["Runes"]?[rune.Id] ?? 0;
					if (have < rune.Required)
						throw FunctionError.Recoverable("Not enough traitstones.");
				}
				foreach (var rune in runes)
					call.Changes.SetEntry("Runes", rune.Id, (int)call.Record.Hero["Runes"][rune.Id] - rune.Required);
				owned = target;
			}
			progress["TraitsOwned"] = owned;
			call.Changes.SetEntry(field, key, progress);
			return SimpleResult(call);
		}

		/// <summary>
		/// use_power_orb: a power orb raises a troop to its last rarity, that rarity's last level and all
		/// its traits; a class (its code as ProgressId) to the economy's MaxHeroClassLevel and all its traits.
		/// </summary>
		private JToken UsePowerOrb(FunctionCall call)
		{
			BeginTroopCall(call);
			GWTroopData troop = null;
			int troopId = call.GetInt("ProgressId", -1);
			string classCode = troopId < 0 ? call.GetString("ProgressId") : null;
			JObject progress = classCode != null ? OwnedClass(call, classCode) : OwnedTroop(call, troopId, out troop);
			if ((OrbType)call.GetInt("OrbUsed", -1) != OrbType.Power)
				throw FunctionError.Recoverable("That is not a power orb.");
			SpendOrb(call, OrbType.Power);
			if (classCode != null)
			{
				progress["Level"] = Math.Max((int?)progress["Level"] ?? 1, Data.Economy.MaxHeroClassLevel);
				progress["TraitsOwned"] = Array.Find(Data.World.HeroClasses ?? new HeroClassData[0], c => c.Code == classCode)?.Traits?.Length ?? 0;
				call.Changes.SetEntry("ClassData", classCode, progress);
				return SimpleResult(call);
			}
			int rarity = Math.Max(CurrentRarity(progress, troop), Data.Economy.TroopFusion_MaxRarity);
			progress["CurrentRarity"] = rarity;
			progress["Level"] = Math.Max((int?)progress["Level"] ?? 1, Data.Economy.GetTroopMaxLevel(rarity));
			progress["TraitsOwned"] = troop.Traits?.Length ?? 0;
			call.Changes.SetEntry("Troops", troopId.ToString(), progress);
			return SimpleResult(call);
		}

		/// <summary>
		/// set_champion_traits: a class's choice (1 to 3, or 0 for none) in each of the seven rows, of
		/// which only the rows its champion level has reached may be chosen.
		/// </summary>
		private JToken SetChampionTraits(FunctionCall call)
		{
			BeginTroopCall(call);
			string classCode = call.GetString("ClassCode");
			JObject progress = OwnedClass(call, classCode);
			int[] selections = call.Request["TraitSelections"]?.ToObject<int[]>();
			int level = (int?)progress["ChampionLevel"] ?? 0;
			int rows = (Data.Economy.ChampionMilestoneLevels ?? new int[0]).Count(l => level >= l);
			if (selections == null || selections.Length != 7 || selections.Where((s, i) => s < 0 || s > 3 || (i >= rows && s != 0)).Any())
				throw FunctionError.Recoverable("Those traits cannot be chosen.");
			progress["ChampionTraits"] = new JArray(selections);
			call.Changes.SetEntry("ClassData", classCode, progress);
			return SimpleResult(call);
		}

		/// <summary>
		/// The champion XP at which a champion level starts: 100 a level (level 0 at none).
		/// </summary>
		private static int ChampionXPForLevel(int level)
		{
			return 100 * level;
		}

		/// <summary>
		/// The debug menu's classes tab (the setheroclassdata cheat): each class it sends, by its code,
		/// takes the sent progress, at the champion level its champion XP reaches, up to the last of
		/// the economy's champion milestones.
		/// </summary>
		private void SetHeroClassData(HeroChanges changes, string classesJson)
		{
			JObject classes;
			try { classes = JObject.Parse(classesJson ?? string.Empty); }
			catch (Newtonsoft.Json.JsonException) { throw FunctionError.Recoverable("Those classes cannot be read."); }
			int[] milestones = Data.Economy.ChampionMilestoneLevels;
			int maxLevel = milestones != null && milestones.Length > 0 ? milestones[milestones.Length - 1] : 0;
			foreach (JProperty sent in classes.Properties())
			{
				if (!(Data.World.HeroClasses ?? new HeroClassData[0]).Any(c => c.Code == sent.Name) || !(sent.Value is JObject))
					throw FunctionError.Recoverable("There is no class " + sent.Name + ".");
				HeroClassProgress progress = sent.Value.ToObject<HeroClassProgress>();
				progress.ChampionTraits = progress.ChampionTraits ?? new int[ChampionTraitRows];
				progress.ChampionLevel = 0;
				while (progress.ChampionLevel < maxLevel && progress.ChampionXP >= ChampionXPForLevel(progress.ChampionLevel + 1))
					progress.ChampionLevel++;
				progress.ChampionXPTargetPrev = ChampionXPForLevel(progress.ChampionLevel);
				progress.ChampionXPTargetNext = ChampionXPForLevel(progress.ChampionLevel + 1);
				changes.SetEntry("ClassData", sent.Name, JObject.FromObject(progress));
			}
		}

		/// <summary>Sells copies of a troop for the economy's souls for its base rarity.</summary>
		private JToken SellCopies(FunctionCall call, int troopId, Func<JObject, GWTroopData, int> count)
		{
			GWTroopData troop;
			JObject progress = OwnedTroop(call, troopId, out troop);
			int amount = (int)progress["Amount"];
			int sold = count(progress, troop);
			if (sold <= 0 || sold > amount)
				throw FunctionError.Recoverable("Those copies cannot be sold.");
			progress["Amount"] = amount - sold;
			call.Changes.SetEntry("Troops", troopId.ToString(), progress);
			call.Changes.Add("Souls", sold * Data.Economy.Disenchant_Souls[Hero.GetRarityIndex(troop.TroopRarity)]);
			return SimpleResult(call);
		}

		/// <summary>sell_troops_of_amount: SellAmount copies.</summary>
		private JToken SellTroopsOfAmount(FunctionCall call)
		{
			BeginTroopCall(call);
			return SellCopies(call, call.GetInt("TroopId"), (p, t) => call.GetInt("SellAmount"));
		}

		/// <summary>sell_troop: every copy.</summary>
		private JToken SellTroop(FunctionCall call)
		{
			BeginTroopCall(call);
			return SellCopies(call, call.GetInt("TroopId"), (p, t) => (int)p["Amount"]);
		}

		/// <summary>sell_extra_troop: the copies past the troop's limit.</summary>
		private JToken SellExtraTroop(FunctionCall call)
		{
			BeginTroopCall(call);
			return SellCopies(call, call.GetInt("TroopId"), (p, t) => (int)p["Amount"] - ((int?)p["Limit"] ?? 0));
		}

		/// <summary>
		/// sell_extra_all_troop: of every mythic troop (but those the disenchant menu leaves out), the
		/// copies past four.
		/// </summary>
		private JToken SellExtraAllTroop(FunctionCall call)
		{
			BeginTroopCall(call);
			int mythic = Hero.GetRarityIndex("Mythic");
			int sold = 0;
			foreach (JProperty entry in ((JObject)call.Record.Hero["Troops"]).Properties().ToList())
			{
				GWTroopData troop = Data.World.GetTroop(int.Parse(entry.Name));
				int amount = (int?)entry.Value["Amount"] ?? 0;
				if (troop != null && amount > 4 && CurrentRarity((JObject)entry.Value, troop) == mythic && (troop.Id < 6614 || troop.Id > 6619))
				{
					SellCopies(call, troop.Id, (p, t) => amount - 4);
					sold++;
				}
			}
			if (sold == 0)
				throw FunctionError.Recoverable("There are no extra copies to sell.");
			return SimpleResult(call);
		}

		/// <summary>
		/// refund_troop: a troop on the hero's refund list gives back the souls of its levels and the
		/// traitstones of its traits, back to level 1 with none.
		/// </summary>
		private JToken RefundTroop(FunctionCall call)
		{
			BeginTroopCall(call);
			GWTroopData troop;
			int troopId = call.GetInt("TroopId");
			JObject progress = OwnedTroop(call, troopId, out troop);
			JArray refunds = call.Record.Hero["Refunds"] as JArray;
			int level = (int?)progress["Level"] ?? 1, traits = (int?)progress["TraitsOwned"] ?? 0;
			if (refunds == null || !refunds.Any(r => (int)r == troopId) || (level <= 1 && traits <= 0))
				throw FunctionError.Recoverable("The troop cannot be refunded.");
			int[][] costs = { Data.Economy.TroopLevelCost_Souls, Data.Economy.TroopLevelCost_Souls_R1, Data.Economy.TroopLevelCost_Souls_R2,
				Data.Economy.TroopLevelCost_Souls_R3, Data.Economy.TroopLevelCost_Souls_R4, Data.Economy.TroopLevelCost_Souls_R5 };
			call.Changes.Add("Souls", Hero.GetSoulsToLevelUp(costs[Math.Min(Hero.GetRarityIndex(troop.TroopRarity), costs.Length - 1)], 1, level));
			TraitRecipe recipe = Array.Find(Data.TraitRecipes, r => r.Troop == troopId);
			for (int tier = 0; recipe != null && tier < traits; tier++)
				foreach (TraitRecipe.Rune rune in recipe.GetRunes(tier) ?? new TraitRecipe.Rune[0])
					call.Changes.SetEntry("Runes", rune.Id.ToString(), ((int?)call.Record.Hero["Runes"]?[rune.Id.ToString()] ?? 0) + rune.Required);
			progress["Level"] = 1;
			progress["TraitsOwned"] = 0;
			call.Changes.SetEntry("Troops", troopId.ToString(), progress);
			call.Changes.Set("Refunds", new JArray(refunds.Where(r => (int)r != troopId)));
			return SimpleResult(call);
		}

		/// <summary>
		/// Fuses copies of a troop into it (one copy always stays); each ascension's card cost that the
		/// fused cards reach raises its rarity. Returns the ascensions gained.
		/// </summary>
		private int FuseCopies(FunctionCall call, int troopId, JObject progress, GWTroopData troop, int fused)
		{
			int amount = (int)progress["Amount"];
			if (fused <= 0 || fused > amount - 1)
				throw FunctionError.Recoverable("Not enough copies of the troop.");
			progress["Amount"] = amount - fused;
			progress["FusionCards"] = ((int?)progress["FusionCards"] ?? 0) + fused;
			int rarity = CurrentRarity(progress, troop), baseRarity = Hero.GetRarityIndex(troop.TroopRarity), gained = 0;
			int[] costs = Data.Economy.TroopFusionCost_Cards;
			while (rarity < Data.Economy.TroopFusion_MaxRarity && SacrificedCards(progress, rarity - baseRarity) >= costs[rarity - baseRarity + 1])
			{
				rarity++;
				gained++;
			}
			progress["CurrentRarity"] = rarity;
			call.Changes.SetEntry("Troops", troopId.ToString(), progress);
			return gained;
		}

		/// <summary>fuse_troop: FuseAmount copies, or an ascension orb's rarities.</summary>
		private JToken FuseTroop(FunctionCall call)
		{
			BeginTroopCall(call);
			GWTroopData troop;
			int troopId = call.GetInt("TroopId");
			JObject progress = OwnedTroop(call, troopId, out troop);
			int rarity = CurrentRarity(progress, troop);
			if (rarity >= Data.Economy.TroopFusion_MaxRarity)
				throw FunctionError.Recoverable("The troop is at its last rarity.");
			OrbType orb = (OrbType)call.GetInt("OrbUsed", -1);
			if (orb == OrbType.Ascension || orb == OrbType.AscensionMajor)
			{
				SpendOrb(call, orb);
				int baseRarity = Hero.GetRarityIndex(troop.TroopRarity);
				int raised = Math.Min(rarity + OrbIncrement(orb), Data.Economy.TroopFusion_MaxRarity);
				// The orb pays the cards of the ascensions it gives.
				for (int step = rarity - baseRarity + 1; step <= raised - baseRarity; step++)
					progress["FusionCards"] = ((int?)progress["FusionCards"] ?? 0) + Data.Economy.TroopFusionCost_Cards[step];
				progress["CurrentRarity"] = raised;
				call.Changes.SetEntry("Troops", troopId.ToString(), progress);
			}
			else if (FuseCopies(call, troopId, progress, troop, call.GetInt("FuseAmount")) == 0)
				throw FunctionError.Recoverable("Not enough copies to ascend the troop.");
			return SimpleResult(call);
		}

		/// <summary>fuse_all_troops: every troop whose spare copies reach its next ascensions.</summary>
		private JToken FuseAllTroops(FunctionCall call)
		{
			BeginTroopCall(call);
			int gained = 0;
			int[] costs = Data.Economy.TroopFusionCost_Cards;
			foreach (JProperty entry in ((JObject)call.Record.Hero["Troops"]).Properties().ToList())
			{
				GWTroopData troop = Data.World.GetTroop(int.Parse(entry.Name));
				JObject progress = (JObject)entry.Value;
				if (troop == null || ((int?)progress["Amount"] ?? 0) <= 1 || CurrentRarity(progress, troop) >= Data.Economy.TroopFusion_MaxRarity)
					continue;
				int ascended = CurrentRarity(progress, troop) - Hero.GetRarityIndex(troop.TroopRarity);
				int needed = costs[ascended + 1] - SacrificedCards(progress, ascended);
				if (needed > 0 && needed <= (int)progress["Amount"] - 1)
					gained += FuseCopies(call, troop.Id, progress, troop, needed);
			}
			if (gained == 0)
				throw FunctionError.Recoverable("No troop can be ascended.");
			return SimpleResult(call);
		}
	}
}
