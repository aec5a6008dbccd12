/// <summary>
/// The id an unlock reward gives for a mini game (UnlockData.MiniGameId): the id of the kingdom
/// the mini game stands in, as the "[MINIGAME_{id}]" texts and GetMinigameForKingdom use them.
/// </summary>
public enum MinigameUnlockId
{
	Arena = KingdomIds.BrokenSpire,
	Soulforge = KingdomIds.BlightedLands,
	Dungeon = KingdomIds.DriftingSands,
	TreasureHunt = KingdomIds.ZhulKari,
}
