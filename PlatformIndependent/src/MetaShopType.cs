/// <summary>
/// Sale type sent as an int with the shop data request.
/// </summary>
public enum MetaShopType
{
	Default = 0,
}
