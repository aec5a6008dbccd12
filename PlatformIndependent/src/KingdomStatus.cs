/// <summary>
/// A kingdom's progress state, stored as an int in GWProgress.Status (0 = locked, 1 = unlocked,
/// 2 = owned); callers compare the values in this order.
/// </summary>
public enum KingdomStatus
{
	Locked = 0,
	Unlocked = 1,
	Owned = 2,
}
