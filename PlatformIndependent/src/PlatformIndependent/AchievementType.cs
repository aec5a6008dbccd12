namespace PlatformIndependent
{
	/// <summary>
	/// Achievements reported by name; each value is the id of its trophy in the trophy table
	/// (GWRequestTrophyInfoLoader).
	/// </summary>
	public enum AchievementType
	{
		// Hero level 10, 25, 50, 100, 250, 500 and 1000.
		LevelUp = 0,
		Awaken = 1,
		Destroyer = 2,
		MasterX = 3,
		GreatLibrary = 39,
		LevelUpX = 40,
		Archmage = 55,

		// Kingdoms owned on the main map: 1, 2, 5, 10, 15 and 20.
		Achieve_0040 = 11,
		Achieve_0010 = 4,
		Achieve_0014 = 5,
		Achieve_0015 = 6,
		Achieve_0016 = 7,
		Achieve_0041 = 26,

		// Factions owned in the underworld: 1 and 5.
		Achieve_0055 = 49,
		Achieve_0064 = 57,

		// Renown: the highest possible in one faction, 1000 and 5000 in total.
		Achieve_0056 = 53,
		Achieve_0065 = 51,
		Achieve_0067 = 58,
	}
}
