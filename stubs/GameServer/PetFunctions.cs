// Stand-in for the game's server: the pets' functions (feeding, ascension, naming, trading for food, equipping), from the world's pets, the economy and the user's record.
using System;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		/// <summary>The record's progress of a pet the hero owns (PetDataProgress's format), and the world's pet.</summary>
		private JObject OwnedPet(FunctionCall call, out PetData pet)
		{
			int petId = call.GetInt("PetId");
			pet = Array.Find(Data.World.Pets ?? new PetData[0], p => p.Id == petId);
			JObject progress = call.Record.Hero["Pets"]?[petId.ToString()] as JObject;
			if (pet == null || progress == null || ((int?)progress["Amount"] ?? 0) <= 0)
				throw FunctionError.Recoverable("The hero owns no pet " + petId + ".");
			return progress;
		}

		/// <summary>
		/// The XP a food gives a pet: the economy's food XP, times its colour multiplier when the food is of
		/// the pet's colours, else its other colours' multiplier (the generic food keeps the plain XP).
		/// </summary>
		private int FoodXP(PetData pet, int food)
		{
			int amount = Data.Economy.PetFoodXPValue;
			if (food == (int)PetData.FoodType.Generic)
				return amount;
			bool match = pet.ManaColors != null && pet.ManaColors.HasColor((GemColor)food);
			return (int)(amount * (match ? Data.Economy.PetFoodColorMultiplier : Data.Economy.PetFoodNonMatchColorMultiplier));
		}

		/// <summary>
		/// Feeds a pet the food counts sent (one a food type): the food is taken from the hero's, and its XP
		/// raises the pet's levels (PetLevelCost_Food a level) up to its ascension's last level.
		/// </summary>
		private JToken FeedPet(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			PetData pet;
			JObject progress = OwnedPet(call, out pet);
			int[] food = call.Request["Food"]?.ToObject<int[]>() ?? new int[0];
			JArray owned = (JArray)call.Record.Hero["PetFood"].DeepClone();
			int xp = (int?)progress["XP"] ?? 0;
			for (int i = 0; i < food.Length; i++)
			{
				if (food[i] < 0 || (food[i] > 0 && (i >= owned.Count || (int)owned[i] < food[i])))
					throw FunctionError.Recoverable("Not enough pet food.");
				if (food[i] > 0)
				{
					owned[i] = (int)owned[i] - food[i];
					xp += food[i] * FoodXP(pet, i);
				}
			}
			int[] costs = Data.Economy.PetLevelCost_Food;
			int maxLevel = Data.Economy.PetMaxLevelPerRarity[Math.Min((int?)progress["AscensionLevel"] ?? 0, Data.Economy.PetMaxLevelPerRarity.Length - 1)];
			int level = (int?)progress["Level"] ?? 1;
			if (level >= maxLevel || xp == ((int?)progress["XP"] ?? 0))
				throw FunctionError.Recoverable("The pet cannot be fed now.");
			// The XP that reaches a level is the sum of the level costs below it.
			while (level < maxLevel && level < costs.Length && xp >= SumOf(costs, level + 1))
				level++;
			progress["XP"] = Math.Min(xp, SumOf(costs, maxLevel));
			progress["Level"] = level;
			call.Changes.Set("PetFood", owned);
			call.Changes.SetEntry("Pets", pet.Id.ToString(), progress);
			return SimpleResult(call);
		}

		private static int SumOf(int[] values, int count)
		{
			int sum = 0;
			for (int i = 0; i < Math.Min(count, values.Length); i++)
				sum += values[i];
			return sum;
		}

		/// <summary>Raises a pet's ascension for the copies its next ascension costs (PetFusionCost_Cards).</summary>
		private JToken FusePet(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			PetData pet;
			JObject progress = OwnedPet(call, out pet);
			int ascension = (int?)progress["AscensionLevel"] ?? 0;
			int amount = (int)progress["Amount"];
			if (ascension >= Data.Economy.PetFusion_MaxRarity)
				throw FunctionError.Recoverable("The pet is at its last ascension.");
			int cost = Data.Economy.PetFusionCost_Cards[Math.Min(ascension + 1, Data.Economy.PetFusionCost_Cards.Length - 1)];
			// One copy always stays.
			if (amount <= cost)
				throw FunctionError.Recoverable("Not enough copies of the pet.");
			progress["Amount"] = amount - cost;
			progress["AscensionLevel"] = ascension + 1;
			call.Changes.SetEntry("Pets", pet.Id.ToString(), progress);
			return SimpleResult(call);
		}

		/// <summary>Names a pet: 4 to 20 letters, digits or spaces.</summary>
		private JToken NamePet(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			PetData pet;
			JObject progress = OwnedPet(call, out pet);
			string name = (call.GetString("CustomName") ?? string.Empty).Trim();
			if (name.Length < 4 || name.Length > HeroNameMaxLength || !Array.TrueForAll(name.ToCharArray(), c => char.IsLetterOrDigit(c) || c == ' '))
				throw FunctionError.Recoverable("[NAME_HAS_INVALID_CHARACTERS]");
			progress["CustomName"] = name;
			call.Changes.SetEntry("Pets", pet.Id.ToString(), progress);
			return SimpleResult(call);
		}

		/// <summary>
		/// Trades a pet's spare copies (all but one) for the food of its colour, one a copy.
		/// </summary>
		private JToken TradePetForFood(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			PetData pet;
			JObject progress = OwnedPet(call, out pet);
			int spare = (int)progress["Amount"] - 1;
			int colour = (int)pet.GetBonusFoodType();
			if (spare <= 0 || colour >= ((JArray)call.Record.Hero["PetFood"]).Count)
				throw FunctionError.Recoverable("The pet has no spare copies.");
			progress["Amount"] = 1;
			call.Changes.SetEntry("Pets", pet.Id.ToString(), progress);
			JArray food = (JArray)call.Record.Hero["PetFood"].DeepClone();
			food[colour] = (int)food[colour] + spare;
			call.Changes.Set("PetFood", food);
			JObject result = SimpleResult(call);
			result["SimpleRewardArray"] = new JArray(new JObject(new JProperty("Type", "petfood"), new JProperty("Data", colour), new JProperty("Amount", spare)));
			return result;
		}

		/// <summary>Equips a pet the hero owns, or with -1 takes the equipped one off.</summary>
		private JToken UserEquipPet(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			PetData pet = null;
			if (call.GetInt("PetId", -1) != -1)
				OwnedPet(call, out pet);
			call.Changes.Set("EquippedPetId", pet == null ? -1 : pet.Id);
			return SimpleResult(call);
		}
	}
}
