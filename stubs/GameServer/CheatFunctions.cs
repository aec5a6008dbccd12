// Stand-in for the game's server: submit_cheat, the debug menu's cheats (a development build's only), applied to the record.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		/// <summary>
		/// One cheat of the debug menu (GWSubmitCheatLoader): Name, IntValue0, IntValue1, StringValue0.
		/// "field_N" sets one of the hero's counts (gold_N, gems_N, souls_N, glory_N, TreasureMaps_N ...)
		/// to N; setglory_N the week's glory; addtrophies_N adds guild trophies; addtroop_ID adds
		/// IntValue0 of a troop of the world's (5999: of every troop); addpet_ID of a pet (12999: of every pet); setlevel, awardkeys, awardorb,
		/// awardingots, awardjewels, awardforgescrolls, awardpetfood, awardtraitstones (of the trait recipes)
		/// and setunixdateoffset as their names say; setheroclassdata the classes of the debug menu's classes tab; triggerdummysurvey puts the server's surveys to the hero.
		/// addguildseals_N, addweapon_ID (999: every weapon), setgnomeprobability_N (a fraction), awardgifts, setguildlevel,
		/// giverandomhonors (honours of each kind in turn, as the record counts them), sethonorrank, dishonorself (a rank
		/// down), setkingdompower, sethighestdelvelevel, sethoardlevel, sethoardquality (kingdom, value), modifyArena
		/// (wins, losses), makedummyreports (report kind, count), resetquests (each quest started over), liveeventenergy
		/// (a day's energy in each running event) and liveeventscrollstowerofdoom as the debug menu's labels say.
		/// A cheat this server does not know, or a value out of range, is refused.
		/// </summary>
		private JToken SubmitCheat(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			HeroChanges changes = call.Changes;
			string name = call.GetString("Name") ?? string.Empty;
			int value0 = call.GetInt("IntValue0");
			int value1 = call.GetInt("IntValue1");

			int cut = name.LastIndexOf('_');
			string head = cut > 0 ? name.Substring(0, cut) : name;
			int number = 0;
			bool numbered = cut > 0 && int.TryParse(name.Substring(cut + 1), out number) && number >= 0;

			if (numbered && head == "setglory")
				changes.Set("WeeklyTokens", new JObject(new JProperty("Amount", number)));
			else if (numbered && head == "addtrophies")
				changes.Add("GuildTrophiesTotal", number);
			else if (numbered && head == "addtroop")
				AddTroops(changes, number, value0);
			else if (numbered && head == "addpet")
				AddPets(changes, number, value0);
			else if (numbered && head == "addguildseals")
				AddGuildSeals(call, number);
			else if (numbered && head == "addweapon")
				AddWeapons(changes, number);
			else if (head == "setgnomeprobability" && float.TryParse(name.Substring(cut + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out float chance) && chance >= 0f && chance <= 1f)
				changes.Set("TreasureGnomeSpawnChance", chance);
			else if (numbered && HeroCount(head) != null)
				changes.Set(HeroCount(head), number);
			else if (name == "setlevel")
				SetLevel(changes, value0);
			else if (name == "awardkeys")
				AddToList(changes, "KeyTypes", value0, value1);
			else if (name == "awardingots")
				AddToList(changes, "Ingots", value0, value1);
			else if (name == "awardjewels")
				AddToList(changes, "Jewels", value0, value1);
			else if (name == "awardforgescrolls")
				AddToList(changes, "ForgeScrolls", value0, value1);
			else if (name == "awardpetfood")
				for (int i = 0; i < 6; i++)
					AddToList(changes, "PetFood", i, CheatAward);
			else if (name == "awardtraitstones")
				foreach (int rune in Data.TraitRecipes.SelectMany(r => r.Runes.SelectMany(tier => tier)).Select(r => r.Id).Distinct())
					changes.SetEntry("Runes", rune.ToString(), ((int?)(changes.Hero["Runes"] as JObject)?[rune.ToString()] ?? 0) + CheatAward);
			else if (name == "awardorb" && value0 >= 0 && value0 < Enum.GetValues(typeof(OrbType)).Length && value1 > 0)
				changes.SetEntry("Orbs", value0.ToString(), ((int?)(changes.Hero["Orbs"] as JObject)?[value0.ToString()] ?? 0) + value1);
			else if (name == "triggerdummysurvey")
				FileSurveys(changes, call.Record.SurveysAnswered);
			else if (name == "setheroclassdata")
				SetHeroClassData(changes, call.GetString("StringValue0"));
			else if (name == "setunixdateoffset")
				changes.Set("UnixDateOffset", value0);
			else if (name == "awardgifts")
				changes.SetEntry("Gifts", ((int)GiftType.GuildBase).ToString(), ((int?)(changes.Hero["Gifts"] as JObject)?[((int)GiftType.GuildBase).ToString()] ?? 0) + CheatAward);
			else if (name == "setguildlevel" && value0 >= 1)
			{
				JObject guild = CallersGuild(call);
				guild["Level"] = value0;
				SaveGuild(guild);
			}
			else if (name == "giverandomhonors" && value0 > 0)
				for (int i = 0; i < value0; i++)
					call.Record.HonorsReceived[call.Record.HonorsReceived.Sum() % (int)HonorType.NonParticipant]++;
			else if (name == "sethonorrank" && value0 >= 0 && value0 <= HighestHonorRank)
				changes.Set("HonorRank", value0);
			else if (name == "dishonorself")
				changes.Set("HonorRank", Math.Max(0, changes.GetInt("HonorRank") - 1));
			else if (name == "setkingdompower" && value1 >= 0 && value1 <= Data.FeaturesJson.ToObject<Features>().NumKingdomPowerLevels)
				SetProgress(changes, value0, "PowerRank", value1);
			else if (name == "sethighestdelvelevel" && value1 >= 0 && value1 <= Data.FeaturesJson.ToObject<Features>().DelveMaxLevel)
				SetProgress(changes, value0, "RenownTaskLevels", value1);
			else if (name == "sethoardlevel" && value1 >= 1 && value1 <= Data.Economy.TreasureHoardMaxLevel)
				SetProgress(changes, value0, "TreasureHoardLevel", value1);
			else if (name == "sethoardquality" && value1 >= 1 && value1 <= Data.Economy.TreasureHoardMaxQuality)
				SetProgress(changes, value0, "TreasureHoardQuality", value1);
			else if (name == "modifyArena" && ArenaOf(changes.Hero) != null && value0 >= 0 && value0 < Data.Economy.ArenaRewards.Length && value1 >= 0 && value1 <= ArenaMaxLosses)
			{
				JObject run = (JObject)ArenaOf(changes.Hero).DeepClone();
				run["Wins"] = value0;
				run["Losses"] = value1;
				run["Reward"] = value0 >= Data.Economy.ArenaRewards.Length - 1 || value1 >= ArenaMaxLosses ? 1 : 0;
				changes.Set("ProgressArena", run);
			}
			else if (name == "makedummyreports" && value0 >= 0 && value0 < Data.FeaturesJson.ToObject<Features>().ReportOptions.Length && value1 > 0)
			{
				// The reports' reporter is the hero itself: no other player is made up for them.
				int category = Data.FeaturesJson.ToObject<Features>().ReportOptions[value0].Type;
				for (int i = 0; i < value1; i++)
					call.Record.Reports.Add(new JObject(new JProperty("By", call.Record.Username), new JProperty("Category", category), new JProperty("Time", call.Now)));
			}
			else if (name == "resetquests")
				foreach (QuestData quest in ((changes.Hero["ProgressQuest"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>()).Select(q => Data.GetQuest(int.Parse(q.Name))).Where(q => q != null).ToList())
					changes.SetEntry("ProgressQuest", quest.Id.ToString(), QuestProgressEntry(new JObject(), quest));
			else if (name == "liveeventenergy" && RunningLiveEvents(call.Now).Count > 0)
				foreach (JObject ev in RunningLiveEvents(call.Now).Children<JObject>())
				{
					JObject progress = LiveEventProgress(call, ev);
					progress["Energy"] = (int)progress["Energy"] + (int)ev["EnergyPerDay"];
				}
			else if (name == "liveeventscrollstowerofdoom")
			{
				JObject scrolls = (JObject)LiveEventProgress(call, RunningLiveEvent(call, "Type", (int)LiveEventsData.EventType.TowerOfDoom))["Scrolls"];
				foreach (string scroll in new[] { "8", "9" })
					scrolls[scroll] = ((int?)scrolls[scroll] ?? 0) + CheatAward;
			}
			else
				throw FunctionError.Recoverable("This server does not offer the cheat " + name + " with " + value0 + ", " + value1 + ".");

			call.Log("  cheat " + name + " " + value0 + " " + value1);
			return new JObject(new JProperty("NewHeroData", changes.NewHeroData(call.Now)));
		}

		/// <summary>What awardpetfood gives of each food, awardgifts of gifts to give and liveeventscrollstowerofdoom of each scroll.</summary>
		private const int CheatAward = 100;

		/// <summary>The highest honour rank, as the debug menu's help line gives it.</summary>
		private const int HighestHonorRank = 14;

		/// <summary>
		/// addguildseals_N: N seals where claim_seals puts them, the hero's (Seals, the chest's currency, and
		/// GuildSealsWeekly, GuildSealsTotal) and its guild's week (SealsWeekly, ChestLevel), without the week's caps.
		/// </summary>
		private void AddGuildSeals(FunctionCall call, int seals)
		{
			call.Changes.Add("Seals", seals);
			call.Changes.Add("GuildSealsWeekly", seals);
			call.Changes.Add("GuildSealsTotal", seals);
			JObject guild = FindGuild((string)call.Record.Hero["GuildId"]);
			if (guild == null)
				return;
			guild["SealsWeekly"] = ((int?)guild["SealsWeekly"] ?? 0) + seals;
			guild["ChestLevel"] = Data.Economy.GuildSealsChestUpgrades.Count(needed => (int)guild["SealsWeekly"] >= needed);
			SaveGuild(guild);
		}

		/// <summary>Adds a world weapon to the hero's weapons; 999 (the troops tab's "All Weapons") stands for every weapon.</summary>
		private void AddWeapons(HeroChanges changes, int weaponId)
		{
			const int AllWeapons = 999;
			Weapon[] weapons = Array.FindAll(Data.World.Weapons ?? new Weapon[0], w => w.Id == weaponId || weaponId == AllWeapons);
			if (weapons.Length == 0)
				throw FunctionError.Recoverable("There is no weapon " + weaponId + ".");
			JArray owned = (JArray)((changes.Hero["WeaponsOwned"] as JArray) ?? new JArray()).DeepClone();
			foreach (Weapon weapon in weapons)
				if (!owned.Values<int>().Contains(weapon.Id))
					owned.Add(weapon.Id);
			changes.Set("WeaponsOwned", owned);
		}

		/// <summary>
		/// One field of a kingdom's progress the hero has (RenownTaskLevels: its delve level, and with it the kingdom's
		/// renown and the hero's renown rewards); the debug menu's kingdom entries.
		/// </summary>
		private void SetProgress(HeroChanges changes, int kingdomId, string field, int value)
		{
			JObject entry = (JObject)ProgressEntry(changes.Hero, kingdomId)?.DeepClone();
			if (entry == null)
				throw FunctionError.Recoverable("The hero has no progress in the kingdom " + kingdomId + ".");
			if (field == "RenownTaskLevels")
			{
				JArray levels = entry[field] as JArray ?? new JArray();
				while (levels.Count <= GWProgress.RENOWN_TASK_INDEX_DELVE_LEVEL)
					levels.Add(0);
				levels[GWProgress.RENOWN_TASK_INDEX_DELVE_LEVEL] = value;
				entry[field] = levels;
				SetRenown(entry);
			}
			else
				entry[field] = value;
			if (field == "TreasureHoardLevel")
				entry["TreasureHoardXP"] = FactionTreasureHoardMenuTab.GetXPForLevel(value);
			changes.SetEntry("Progress", kingdomId.ToString(), entry);
			SetRenownRewards(changes);
		}

		/// <summary>
		/// The hero's count field (an int field of GWUserData) a "field_N" cheat names, in any case.
		/// </summary>
		private static string HeroCount(string name)
		{
			FieldInfo field = typeof(GWUserData).GetField(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
			return field != null && field.FieldType == typeof(int) ? field.Name : null;
		}

		private static void AddToList(HeroChanges changes, string field, int index, int amount)
		{
			JArray list = (JArray)((changes.Hero[field] as JArray) ?? new JArray()).DeepClone();
			// awardkeys' last entry (past the key types) asks for the new keys' reset: nothing is new here.
			if (field == "KeyTypes" && index == list.Count)
				return;
			if (index < 0 || index >= list.Count || amount <= 0)
				throw FunctionError.Recoverable("There is no " + field + " " + index + " to give " + amount + " of.");
			list[index] = (int)list[index] + amount;
			changes.Set(field, list);
		}

		/// <summary>
		/// The hero at a level, with the glory it starts at; levels gained raise their stats and give
		/// their team slots as submit_levelup does.
		/// </summary>
		private void SetLevel(HeroChanges changes, int level)
		{
			int maxLevel = Data.Economy.HeroMaxLevel > 0 ? Data.Economy.HeroMaxLevel : int.MaxValue;
			if (level < 1 || level > maxLevel)
				throw FunctionError.Recoverable("There is no level " + level + ".");
			int from = Math.Max(changes.GetInt("LevelNew"), changes.GetInt("Level"));
			for (int l = from + 1; l <= level; l++)
			{
				string stat = LevelUpStat(l);
				if (stat != null)
					changes.Add(stat + "New", 1);
			}
			foreach (string stat in new[] { "Attack", "Armor", "MaxHealth", "SpellPower" })
				changes.Set(stat, Math.Max(changes.GetInt(stat), changes.GetInt(stat + "New")));
			changes.Set("Level", level);
			changes.Set("LevelNew", level);
			AddTeamSlots(changes, level);
			changes.Set("Glory", GloryForLevel(level));
			changes.Set("GloryTargetPrev", GloryForLevel(level));
			changes.Set("GloryTargetNext", GloryForLevel(level + 1));
		}

		/// <summary>Adds copies of a world pet to the hero's pets; 12999 stands for every pet.</summary>
		private void AddPets(HeroChanges changes, int petId, int amount)
		{
			const int AllPets = 12999;
			PetData[] pets = Array.FindAll(Data.World.Pets ?? new PetData[0], p => p.Id == petId || petId == AllPets);
			if (pets.Length == 0 || amount <= 0)
				throw FunctionError.Recoverable("There is no pet " + petId + " to give " + amount + " of.");
			foreach (PetData pet in pets)
			{
				JObject owned = (JObject)(((changes.Hero["Pets"] as JObject)?[pet.Id.ToString()] as JObject) ?? new JObject(
					new JProperty("PetId", pet.Id), new JProperty("Amount", 0), new JProperty("Level", 1), new JProperty("XP", 0), new JProperty("AscensionLevel", 0))).DeepClone();
				owned["Amount"] = (int)owned["Amount"] + amount;
				changes.SetEntry("Pets", pet.Id.ToString(), owned);
			}
		}

		/// <summary>Adds copies of a world troop to the collection; 5999 stands for every troop.</summary>
		private void AddTroops(HeroChanges changes, int troopId, int amount)
		{
			const int AllTroops = 5999;
			bool any = false;
			foreach (GWTroopData troop in Data.World.Troops)
			{
				if (troop.Id != troopId && troopId != AllTroops)
					continue;
				if (amount <= 0)
					break;
				JObject owned = (JObject)(((changes.Hero["Troops"] as JObject)?[troop.Id.ToString()] as JObject) ?? new JObject(
					new JProperty("TroopId", troop.Id), new JProperty("Level", 1), new JProperty("Amount", 0))).DeepClone();
				owned["Amount"] = ((int?)owned["Amount"] ?? 0) + amount;
				changes.SetEntry("Troops", troop.Id.ToString(), owned);
				any = true;
			}
			if (!any)
				throw FunctionError.Recoverable("There is no troop " + troopId + " to give " + amount + " of.");
		}
	}
}
