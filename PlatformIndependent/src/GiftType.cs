/// <summary>
/// Kinds of gift, keyed by value in UserData.Gifts and sent as an int when gifting. The normal
/// unpacked gift is 0: the inventory lists it with id NormalUnpacked under "[GIFT00_NAME]", the
/// key RewardType.Gift builds from its id.
/// </summary>
public enum GiftType
{
	NormalUnpacked = 0,
	GuildBase = 1,
}
