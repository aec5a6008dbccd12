/// <summary>
/// Key kinds. The values index UserData.KeyTypes and ChestTypePanel's background table, and are the
/// Id of a RewardType.Keys reward (0 to 5 for gold, glory, gem, event, VIP and guild keys, as
/// RewardTypeConverters sets them); chaos keys follow at 6. Menu tabs name them by these names.
/// </summary>
public enum RewardKeyType
{
	GoldKeys = 0,
	GloryKeys = 1,
	GemKeys = 2,
	EventKeys = 3,
	VIPKeys = 4,
	GuildKeys = 5,
	ChaosKeys = 6,
}
