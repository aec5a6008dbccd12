/// <summary>
/// The hero's gender as GWUserData.Gender holds it (Avatar.Genders as an int).
/// </summary>
public static class GenderType
{
	public const int FEMALE = (int)Avatar.Genders.Female;
}
