// Stand-in for the game's server: the hero's functions (upgrade_weapon, hero_class_gain_wins, the classes a kingdom's quests give), another hero's profile (get_hero_profile) and honour (honor_player).
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		#region The hero's weapons and class

		/// <summary>
		/// Tempers an owned weapon up to the target level: each level up to it costs the economy's
		/// price for that level, in ingots of the weapon's rarity (forge scrolls of its colour for a
		/// doomed weapon).
		/// </summary>
		private JToken UpgradeWeapon(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			int weaponId = call.GetInt("WeaponId");
			Weapon weapon = Array.Find(Data.World.Weapons, w => w.Id == weaponId);
			JArray owned = call.Record.Hero["WeaponsOwned"] as JArray;
			if (weapon == null || owned == null || !owned.Values<int>().Contains(weaponId))
				throw FunctionError.Recoverable("The hero has no weapon " + weaponId + ".");

			int rarity = weapon.GetRarityIndex();
			bool doomed = weapon.IsDoomedWeapon();
			int[] levelCosts = doomed ? Data.Economy.WeaponLevelCost_ForgeScrolls : Data.Economy.WeaponLevelCost_Ingots;
			int maxLevel = Data.Economy.WeaponMaxLevelPerRarity[Math.Min(rarity, Data.Economy.WeaponMaxLevelPerRarity.Length - 1)];
			JObject progress = (call.Record.Hero["ProgressWeapons"] as JObject)?[weaponId.ToString()] as JObject;
			int level = (int?)progress?["Level"] ?? 0;
			int target = call.GetInt("TargetLevel");
			if (target <= level || target > maxLevel || target > levelCosts.Length)
				throw FunctionError.Recoverable("The weapon cannot be tempered to level " + target + ".");
			int cost = 0;
			for (int i = level; i < target; i++)
				cost += levelCosts[i];

			string currency = doomed ? "ForgeScrolls" : "Ingots";
			int currencyIndex = doomed ? weapon.GetForgeScrollUpgradeId() : rarity;
			JArray purse = (JArray)call.Record.Hero[currency].DeepClone();
			if (currencyIndex < 0 || currencyIndex >= purse.Count || (int)purse[currencyIndex] < cost)
				throw FunctionError.Recoverable(doomed ? "[NOT_ENOUGH_FORGE_SCROLLS]" : "[NOT_ENOUGH_INGOTS]");
			purse[currencyIndex] = (int)purse[currencyIndex] - cost;
			call.Changes.Set(currency, purse);
			call.Changes.SetEntry("ProgressWeapons", weaponId.ToString(), new JObject(
				new JProperty("Level", target),
				new JProperty("IngotsSpent", ((int?)progress?["IngotsSpent"] ?? 0) + (doomed ? 0 : cost)),
				new JProperty("ScrollsSpent", ((int?)progress?["ScrollsSpent"] ?? 0) + (doomed ? cost : 0))));
			call.Log("  weapon " + weaponId + " to level " + target + " for " + cost + " " + currency);
			return SimpleResult(call);
		}

		/// <summary>
		/// An ascension orb used on a class the hero has: the class gains the economy's wins for that
		/// orb, up to the most a class can have.
		/// </summary>
		private JToken HeroClassGainWins(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			string classCode = call.GetString("ClassCode") ?? string.Empty;
			JObject classProgress = (call.Record.Hero["ClassData"] as JObject)?[classCode] as JObject;
			int orb = call.GetInt("OrbUsed", -1);
			if (classProgress == null)
				throw FunctionError.Recoverable("The hero has no class " + classCode + ".");
			if (orb != (int)OrbType.Ascension && orb != (int)OrbType.AscensionMajor)
				throw FunctionError.Recoverable("Only an ascension orb gives a class wins.");
			int orbs = (int?)(call.Record.Hero["Orbs"] as JObject)?[orb.ToString()] ?? 0;
			if (orbs < 1)
				throw FunctionError.Recoverable("[NOT_ENOUGH_ORBS]");

			int wins = orb == (int)OrbType.Ascension ? Data.Economy.OrbPowerIncrementAscensionHero : Data.Economy.OrbPowerIncrementAscensionHeroMajor;
			JObject updated = (JObject)classProgress.DeepClone();
			updated["Wins"] = Math.Min(Data.Economy.MaxHeroClassWins, ((int?)classProgress["Wins"] ?? 0) + wins);
			call.Changes.SetEntry("Orbs", orb.ToString(), orbs - 1);
			call.Changes.SetEntry("ClassData", classCode, updated);
			return SimpleResult(call);
		}

		/// <summary>A class's rows of champion traits, none chosen at first (the champion menu's seven).</summary>
		private const int ChampionTraitRows = 7;

		/// <summary>
		/// The classes of a kingdom whose quest line is done (the line's last quest stands for its
		/// class) join the hero's, at their first level.
		/// </summary>
		private void GainKingdomClasses(FunctionCall call, int kingdomId)
		{
			foreach (HeroClassData heroClass in Data.World.HeroClasses ?? new HeroClassData[0])
			{
				if (heroClass.KingdomId != kingdomId || (call.Record.Hero["ClassData"] as JObject)?[heroClass.Code] != null)
					continue;
				call.Changes.SetEntry("ClassData", heroClass.Code, JObject.FromObject(new HeroClassProgress { Level = 1, Spell = -1, ChampionTraits = new int[ChampionTraitRows] }));
				call.Log("  class " + heroClass.Code + " gained");
			}
		}

		/// <summary>
		/// The armour the hero wears gives its bonuses (CostumeBonus), kept with the worn armour.
		/// </summary>
		private void KeepCostumeBonus(HeroChanges changes)
		{
			int skinId = changes.GetInt("Skin_Body");
			AvatarSkin skin = Array.Find(Data.World.AvatarSkins, s => s.Id == skinId);
			changes.Set("CostumeBonus", new JObject(
				new JProperty("Id", skinId),
				new JProperty("BonusGold", skin?.Bonus_Gold ?? 0),
				new JProperty("BonusSouls", skin?.Bonus_Souls ?? 0),
				new JProperty("BonusXP", skin?.Bonus_XP ?? 0)));
		}

		#endregion

		#region Other heroes

		/// <summary>
		/// Another player's hero (or the caller's own), by its id, as the profile shows it.
		/// </summary>
		private JToken GetHeroProfile(FunctionCall call)
		{
			Authenticate(call);
			UserRecord other = Users.Find(call.GetString("Id"));
			if (other == null || other.Hero == null)
				throw FunctionError.Recoverable("[PLAYER_NOT_FOUND]");
			JObject profile = WholeHero(other.Hero);
			JObject guild = FindGuild((string)other.Hero["GuildId"]);
			if (guild != null)
				profile["GuildRankTitleName"] = GuildRankTitleName(guild, (int)other.Hero["GuildRank"] - 1, (int?)other.Hero["Gender"] ?? 0);
			return new JObject(new JProperty("ProfileData", profile));
		}

		/// <summary>
		/// The title of a rank (from 0) in the guild, as the game's GuildData.GetGuildRankTitleName reads the guild's
		/// rank titles: the gender's, else the other gender's, else the guild's title set's text key for the rank.
		/// </summary>
		private static string GuildRankTitleName(JObject guild, int rank, int gender)
		{
			string[] fields = { "RankTitlesMale", "RankTitlesFemale" };
			JArray titles = gender < 0 || gender >= fields.Length ? null : (guild[fields[gender]] ?? guild[fields[1 - gender]]) as JArray;
			if (titles == null || rank < 0 || rank >= titles.Count)
				return string.Format("[GUILDRANK_{0}_{1}]", (int?)guild["RankTitle"] ?? 0, rank);
			return (string)titles[rank];
		}

		/// <summary>
		/// Honours another player (by UserId, and its NameCode when one is sent): the caller gives one of the honours it
		/// has to award, once to each player until its recent honours are cleared, and that player's record counts it by type.
		/// </summary>
		private JToken HonorPlayer(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			string userId = call.GetString("UserId");
			int honorType = call.GetInt("HonorType", -1);
			string nameCode = call.GetString("NameCode");
			UserRecord other = userId == call.Record.Username ? null : Users.Find(userId);
			if (other == null || other.Hero == null || (!string.IsNullOrEmpty(nameCode) && (string)other.Hero["NameCode"] != nameCode))
				throw FunctionError.Recoverable("[PLAYER_NOT_FOUND]");
			if (honorType < 0 || honorType >= other.HonorsReceived.Length)
				throw FunctionError.Recoverable("There is no honour " + honorType + ".");
			JObject recent = call.Record.Hero["RecentlyHonoredPlayers"] as JObject;
			if (call.Changes.GetInt("HonorToAward") < 1 || (recent != null && recent[userId] != null))
				throw FunctionError.Recoverable("[NO_HONOR_TO_AWARD]");

			call.Changes.Add("HonorToAward", -1);
			call.Changes.SetEntry("RecentlyHonoredPlayers", userId, honorType);
			other.HonorsReceived[honorType]++;
			Users.Save(other);
			call.Log("  " + call.Record.Username + " honours " + userId + " (" + (HonorType)honorType + ")");
			return new JObject(new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)));
		}

		#endregion
	}
}
