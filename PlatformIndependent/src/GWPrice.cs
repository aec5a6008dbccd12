/// <summary>
/// The currencies of a price, as the shop's cost types (GWShopData.CostTypes).
/// </summary>
public static class GWPrice
{
	public static class CurrencyTypes
	{
		/// <summary>
		/// Real money, paid through the platform's store.
		/// </summary>
		public const GWShopData.CostTypes Coins = GWShopData.CostTypes.Cash;
	}
}
