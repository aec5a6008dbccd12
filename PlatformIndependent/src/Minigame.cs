/// <summary>
/// The game modes beside the quests whose unlock GWUserData.IsMiniGameAvailable answers.
/// </summary>
public enum Minigame
{
	TreasureHunt,
	Arena,
	Explore,
	Soulforge,
	Dungeon,
	Vault,
	Delve,
}
