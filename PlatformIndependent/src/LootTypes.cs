/// <summary>
/// Kind of reward one treasure hunt gem gave, as numbered by the server (LootPerGem.Type). The
/// client only carries and prints the value, so no kind is named here.
/// </summary>
public enum LootTypes
{
}
