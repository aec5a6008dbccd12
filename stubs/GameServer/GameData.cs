// Stand-in for the game's server: the server's own data files (world, economy, features, the new hero, gem weightings).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	/// <summary>
	/// The data folder's files, read once at start. The economy model, the features and the gem
	/// weightings are handed to the game as they stand in their files; the world and the economy are
	/// also read into the game's own classes for the server's rules.
	/// </summary>
	public class GameData
	{
		/// <summary>
		/// pEconomyModel at login (GWEconomyModel's format).
		/// </summary>
		public readonly JObject EconomyModelJson;

		/// <summary>
		/// pFeatures at login (Features' format).
		/// </summary>
		public readonly JObject FeaturesJson;

		/// <summary>
		/// The hero a new user starts with (GWUserData's format).
		/// </summary>
		public readonly JObject NewHeroJson;

		/// <summary>
		/// GemWeightings handed out with each battle (GemWeightDataSet's format).
		/// </summary>
		public readonly JObject GemWeightingsJson;

		/// <summary>
		/// The chests (ChestInfo at login, ChestData's format, by key type) and the weights of each
		/// troop rarity that a key draws.
		/// </summary>
		public readonly JObject ChestsJson;

		/// <summary>
		/// The login calendar (LoginCalendarData's format, without the player's day).
		/// </summary>
		public readonly JObject LoginCalendarJson;

		/// <summary>
		/// The shop's items (GWShopData's format), handed out by get_store_data.
		/// </summary>
		public readonly JObject ShopJson;

		/// <summary>
		/// pTasksData at login (TaskData's format): the tasks update_tasks_v2 hands out.
		/// </summary>
		public readonly JObject TasksJson;

		/// <summary>
		/// The events (EventData's format) handed out while they run.
		/// </summary>
		public readonly JObject EventsJson;

		/// <summary>
		/// The soulforge's levels (the cost to reach the next) and recipes (SoulforgeRecipe's format).
		/// </summary>
		public readonly JObject SoulforgeJson;

		/// <summary>
		/// The treasure hunt: the weights its board's loot gems are drawn with (GemWeightDataSet's
		/// format), the hero fields its loot types name, and the loot of each tier of gem.
		/// </summary>
		public readonly JObject LootJson;

		/// <summary>
		/// PvP: the points, gold and glory an invasion won gives.
		/// </summary>
		public readonly JObject PvPJson;

		/// <summary>
		/// The dungeon's three battles of the day (DungeonBattle's format) and its gem and paid offers.
		/// </summary>
		public readonly JObject DungeonJson;

		/// <summary>
		/// The factions' delves: the attempts a day, the chest's reward a chest level, and each faction's layout
		/// of rooms (DelveDataProgress' format; a room's Next are the rooms its win unlocks).
		/// </summary>
		public readonly JObject DelveJson;

		/// <summary>
		/// pTraitsTable at login: the traitstones each troop's (or class's) traits cost, a tier a trait.
		/// </summary>
		public readonly JArray TraitRecipesJson;
		public readonly TraitRecipe[] TraitRecipes;

		/// <summary>
		/// The mail the server files: NewUser, a new hero's welcome (MailData's format, with DaysToExpire).
		/// </summary>
		public readonly JObject MailJson;

		/// <summary>
		/// The surveys the server puts to a hero (SurveyMenu.SurveyData's format), under Surveys.
		/// </summary>
		public readonly JObject SurveysJson;

		/// <summary>
		/// The guilds' statues: StatueData (GuildStatueData's format, a statue a mana colour) in each guild's data.
		/// </summary>
		public readonly JObject GuildsJson;

		/// <summary>
		/// The names an unnamed hero is offered at random, by gender (Male, Female).
		/// </summary>
		public readonly JObject NamesJson;

		public readonly WorldData World;
		public readonly GWEconomyModel Economy;

		public GameData(string folder)
		{
			EconomyModelJson = ReadObject(folder, "EconomyModel.json");
			FeaturesJson = ReadObject(folder, "Features.json");
			NewHeroJson = ReadObject(folder, "NewHero.json");
			GemWeightingsJson = ReadObject(folder, "GemWeightings.json");
			ChestsJson = ReadObject(folder, "Chests.json");
			LoginCalendarJson = ReadObject(folder, "LoginCalendar.json");
			ShopJson = ReadObject(folder, "Shop.json");
			TasksJson = ReadObject(folder, "Tasks.json");
			EventsJson = ReadObject(folder, "Events.json");
			SoulforgeJson = ReadObject(folder, "Soulforge.json");
			LootJson = ReadObject(folder, "Loot.json");
			PvPJson = ReadObject(folder, "PvP.json");
			DungeonJson = ReadObject(folder, "Dungeon.json");
			DelveJson = ReadObject(folder, "Delve.json");
			TraitRecipesJson = JArray.Parse(File.ReadAllText(Path.Combine(folder, "TraitRecipes.json")));
			TraitRecipes = TraitRecipesJson.ToObject<TraitRecipe[]>();
			MailJson = ReadObject(folder, "Mail.json");
			SurveysJson = ReadObject(folder, "Surveys.json");
			GuildsJson = ReadObject(folder, "Guilds.json");
			NamesJson = ReadObject(folder, "Names.json");
			World = JsonConvert.DeserializeObject<WorldData>(File.ReadAllText(Path.Combine(folder, "World.json")));
			Economy = EconomyModelJson.ToObject<GWEconomyModel>();
		}

		private static JObject ReadObject(string folder, string name)
		{
			return JObject.Parse(File.ReadAllText(Path.Combine(folder, name)));
		}

		/// <summary>
		/// The world's kingdom; ids below the first kingdom's (the game's stand-ins for the player's
		/// current kingdoms) name none here.
		/// </summary>
		public KingdomData GetKingdom(int kingdomId)
		{
			return kingdomId < KingdomIds.BaseKingdomId ? null : World.GetKingdom(kingdomId);
		}

		/// <summary>
		/// A kingdom's battle by its battle id: the kingdom's block of 100 ids from 3000 up, as the game
		/// numbers them (GWUserData.UpdateKingdomBattleLinks).
		/// </summary>
		public KingdomBattle GetBattle(int kingdomId, int battleId)
		{
			KingdomData kingdom = GetKingdom(kingdomId);
			if (kingdom == null || kingdom.Battles == null)
				return null;
			int index = battleId - (KingdomIds.BaseKingdomId + (kingdomId - KingdomIds.BaseKingdomId) * 100);
			return (index >= 0 && index < kingdom.Battles.Length) ? kingdom.Battles[index] : null;
		}

		public QuestData GetQuest(int questId)
		{
			foreach (QuestData quest in World.Quests)
			{
				if (quest.Id == questId)
					return quest;
			}
			return null;
		}

		/// <summary>
		/// The kingdom's quests in the order they are played.
		/// </summary>
		public List<QuestData> GetKingdomQuests(int kingdomId)
		{
			List<QuestData> quests = new List<QuestData>();
			foreach (QuestData quest in World.Quests)
			{
				if (quest.KingdomId == kingdomId)
					quests.Add(quest);
			}
			quests.Sort();
			return quests;
		}

		/// <summary>
		/// The links between kingdoms the world map moves its cursor along (pKingdomLinks at login).
		/// </summary>
		public JArray KingdomLinks()
		{
			JArray links = new JArray();
			foreach (KingdomData kingdom in World.Kingdoms)
			{
				if (kingdom.Links == null)
					continue;
				links.Add(new JObject(
					new JProperty("Kingdom", kingdom.Id),
					new JProperty("Links", new JArray(kingdom.Links)),
					new JProperty("Level", kingdom.LevelRequired)));
			}
			return links;
		}
	}
}
