/// <summary>
/// Ids and data values that GWUserData tests game data against. Where another class already
/// defines the value, the constant refers to it. The ids marked "not in the tree" come with the
/// world data and are not known here; they hold INVALID_ID, which matches no troop, kingdom or
/// battle.
/// </summary>
public static class GWDataConstants
{
	public const int INVALID_ID = -1;

	public const int Troop_Hero_ID = GWTroopDataProgress.HeroId;

	/// <summary>
	/// Weapon ids lie below the troop ids: 1000 up to, not including, 2000.
	/// </summary>
	public const int Weapon_ID_Min = 1000;
	public const int Weapon_ID_Max = 2000;

	/// <summary>
	/// The first kingdom, where the player goes once the battle tutorial is done.
	/// </summary>
	public const int KINGDOM_ID_1 = KingdomIds.BrokenSpire;

	/// <summary>
	/// The tutorial kingdom: its battles are the battle tutorial, and its troops are kept under
	/// KINGDOM_ID_1.
	/// </summary>
	public const int KINGDOM_ID_TUTORIAL_BATTLES = KingdomIds.BrokenSpireTutorial;
	public const int KINGDOM_ID_TUTORIAL_1 = KingdomIds.BrokenSpireTutorial;

	/// <summary>
	/// Not in the tree.
	/// </summary>
	public const int KINGDOM_ID_TUTORIAL_2 = INVALID_ID;

	/// <summary>
	/// The kingdom whose mini game is the treasure hunt (GWEconomyModel.MiniGameCost3029_TreasureMaps).
	/// </summary>
	public const int KINGDOM_ID_TREASURE_HUNT = KingdomIds.ZhulKari;

	/// <summary>
	/// Battle ids of the tutorial battles; not in the tree.
	/// </summary>
	public const int TUTORIAL_FIRST_BATTLE_ID = INVALID_ID;
	public const int TUTORIAL_SECOND_BATTLE_ID = INVALID_ID;
	public const int TUTORIAL_OGRE_ID = INVALID_ID;
	public const int TUTORIAL_THIRD_BATTLE_ID = INVALID_ID;
	public const int TUTORIAL_FOURTH_BATTLE_ID = INVALID_ID;

	public static class BattleModes
	{
		/// <summary>
		/// The mode the tutorial battles are fought in.
		/// </summary>
		public const GWGameState.BattleModes BATTLE = GWGameState.BattleModes.Quest;
	}

	public static class TroopData
	{
		/// <summary>
		/// Troop ids start at 6000; lower ids are the hero and weapons.
		/// </summary>
		public const int MIN_TROOP_NUMBER = 6000;

		/// <summary>
		/// The treasure gnomes' id range, common to legendary, and the troops with their own
		/// achievements; not in the tree.
		/// </summary>
		public const int TREASURE_GNOME_COMMON = INVALID_ID;
		public const int TREASURE_GNOME_LEGENDARY = INVALID_ID;
		public const int MONGOOSE_RIDER = INVALID_ID;
		public const int XATHENOS = INVALID_ID;
	}

	/// <summary>
	/// GWTroopData.TroopRarity names, as Hero.GetRarityIndex reads them, and the highest rarity
	/// index.
	/// </summary>
	public static class TroopRarity
	{
		public const string Common = "Common";
		public const string Uncommon = "Uncommon";
		public const string Rare = "Rare";
		public const string Ultrarare = "UltraRare";

		public const int Troop_Rarity_Ultralegendary = (int)global::TroopRarity.Legendary;
	}

	public static class TroopType
	{
		/// <summary>
		/// The troop type filter that lets every troop through.
		/// </summary>
		public const string ALL = "All";
	}

	public static class HeroClass
	{
		/// <summary>
		/// The class code of a hero with no class.
		/// </summary>
		public const string NONE = "none";

		/// <summary>
		/// Thresholds of the class trophies: 250 wins, and champion level 50, in one class.
		/// </summary>
		public const int CLASS_ACHIEVE_WINS_A = 250;
		public const int CLASS_ACHIEVE_CHAMPION_A = 50;
	}

	public static class KingdomData
	{
		/// <summary>
		/// No kingdom given; callers pass -1 for the current kingdom.
		/// </summary>
		public const int INVALID = INVALID_ID;

		/// <summary>
		/// Quests whose completion opens the Soulforge and the dungeon.
		/// </summary>
		public const int SOLUFORGE_UNLOCK_ID = WorldMap.UNLOCK_SOULFORGE_QUEST_LINE;
		public const int DUNGEON_UNLOCK_ID = WorldMap.UNLOCK_DUNGEON_QUEST_LINE;
	}

	/// <summary>
	/// Values of QuestCondition.Type, named like its default "None".
	/// </summary>
	public static class QuestCondition
	{
		public const string QUEST_DONE = "QuestDone";
		public const string KINGDOM_OWNED = "KingdomOwned";
		public const string CLASS_RELEASED = "ClassReleased";
	}

	public static class QuestData
	{
		/// <summary>
		/// The quest id meaning no quest (GetKingdomQuestId returns it when none is left).
		/// </summary>
		public const int NULL = 0;
	}
}
