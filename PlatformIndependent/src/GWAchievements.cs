using PlatformIndependent;

/// <summary>
/// The game's platform achievements. Each one mirrors a trophy of the trophy table
/// (GWRequestTrophyInfoLoader): its in-game id is the trophy id, except the troop-count trophies,
/// which all count under Troops_ProgressTotal; its platform id is the trophy name.
/// </summary>
public static class GWAchievements
{
	public enum AchievementID
	{
		Troops_ProgressTotal = 8,
		PvPRankReached4 = 15,
		TreasureFindSafe = 18,
		Troops_MaxRarity = 19,
		Class_Equipped = 21,
		Class_Wins = 22,
		PvPRankReached3 = 23,
		Troops_Mongo = 30,
		SENTINEL_PRIME = 32,
		kGW_Ids_OPPONENTS_DEFEATED = 33,
		PvPRankReached = 34,
		PvPRankReached2 = 35,
		Troops_Xathenos = 38,
		BossSlayer = 42,
		Class_Champion = 48,
		DelvesCompleted = 50,
		Social_ProgressTotal = 60,
		AWD_ACH_RANK_MENU = 61,

		// Reported for the platform's statistics; no trophy goes with them.
		Troops_RarityCommon = 62,
		Troops_RarityUncommon = 63,
		Troops_RarityRare = 64,
		Troops_RarityUltraRare = 65,
		Troops_RarityUltraLegendary = 66,
	}

	public static BaseAchievement[] GetAchievements()
	{
		return new BaseAchievement[]
		{
			Create((int)AchievementType.LevelUp, "Double Digits", 10),
			Create((int)AchievementType.Awaken, "Silver Platter", 25),
			Create((int)AchievementType.Destroyer, "Golden Jubilee", 50),
			Create((int)AchievementType.MasterX, "Centurion", 100),
			Create((int)AchievementType.GreatLibrary, "Onwards and Upwards", 250),
			Create((int)AchievementType.LevelUpX, "Master of Strength", 500),
			Create((int)AchievementType.Archmage, "Millennial", 1000),

			Create((int)AchievementType.Achieve_0040, "Student", 1),
			Create((int)AchievementType.Achieve_0010, "Robber Baron", 2),
			Create((int)AchievementType.Achieve_0014, "Arch Duke", 5),
			Create((int)AchievementType.Achieve_0015, "Prince Regent", 10),
			Create((int)AchievementType.Achieve_0016, "King of Kings", 15),
			Create((int)AchievementType.Achieve_0041, "The Emperor", 20),
			Create((int)AchievementType.Achieve_0055, "A Whole New (Under)World", 1),
			Create((int)AchievementType.Achieve_0064, "The Land Down Under", 5),
			Create((int)AchievementType.Achieve_0065, "Kind of a Big Deal", 1000),
			Create((int)AchievementType.Achieve_0067, "People Know Me", 5000),

			Create((int)AchievementID.Troops_ProgressTotal, "Rabble Rouser", 10),
			Create((int)AchievementID.Troops_ProgressTotal, "Raid Leader", 25),
			Create((int)AchievementID.Troops_ProgressTotal, "General", 50),
			Create((int)AchievementID.Troops_ProgressTotal, "Hordemaster", 100),
			Create((int)AchievementID.Troops_ProgressTotal, "Soul Legion", 200),
			Create((int)AchievementID.Troops_ProgressTotal, "Colonel Muster'd", 300),
			// The troop's id is reported once the player owns it.
			Create((int)AchievementID.Troops_Mongo, "Game Breaker", 1),
			Create((int)AchievementID.Troops_Xathenos, "Dark Ritual", 1),
			// Rarity index 5 is Mythic.
			Create((int)AchievementID.Troops_MaxRarity, "Mythical Creature", 5),
			Create((int)AchievementID.Class_Equipped, "The Hero's Journey", 1),
			Create((int)AchievementID.Class_Wins, "Professor Campbell Would Be Proud...", GWDataConstants.HeroClass.CLASS_ACHIEVE_WINS_A),
			Create((int)AchievementID.Class_Champion, "We are the Champions", GWDataConstants.HeroClass.CLASS_ACHIEVE_CHAMPION_A),
			Create((int)AchievementID.Social_ProgressTotal, "Real Housewives of Krystara", 100),

			Create(12, "Team Player", 1),
			Create(16, "Fashionista", 1),
			Create(32, "Sentinel Prime", 1),
			// Opponents of guild war rank 4 and up are paragons.
			Create(33, "Olympus Has Fallen", 4),
			Create(41, "Siegebreaker", 50),
			Create(42, "Godslayer", 505),
			Create(45, "A Friend Indeed", 20),
			Create(54, "IDDQD", 6),
			// Badge levels go from 1 to 3.
			Create(61, "The Real MVP", 3),
		};
	}

	private static BaseAchievement Create(int inGameId, string trophyName, int target)
	{
		BaseAchievement achievement = new BaseAchievement(inGameId, trophyName, AchievementCondition.Max(target));
		achievement.AchievementName = trophyName;
		return achievement;
	}
}
