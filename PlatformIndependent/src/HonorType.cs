/// <summary>
/// Honors one player can give another, in button order: the honor menus cast each button's index
/// to this type and send it as the PlayerHonor reward id. The order follows the honor counts the
/// server reports (GWCollectGoldLoader.Result: helpful, fun, high five). Values below
/// NonParticipant are real honors.
/// </summary>
public enum HonorType
{
	Helpful,
	Fun,
	HighFive,
	NonParticipant,
}
