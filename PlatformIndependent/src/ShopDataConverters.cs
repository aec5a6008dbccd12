using System.Collections.Generic;
using PlatformIndependent;

/// <summary>
/// Converts between the game's shop data and the platform store's items, which are matched by
/// store id (GWShopData.ProductCode).
/// </summary>
public static class ShopDataConverters
{
	/// <summary>
	/// Describes a cash shop item for the store. Cost is in cents; Available stays false until the
	/// store lists the item.
	/// </summary>
	public static PurchasableItem ConvertShopDataToPurchasableItem(GWShopData shopData)
	{
		return new PurchasableItem
		{
			StoreId = shopData.ProductCode,
			DisplayName = shopData.Name,
			Price = shopData.Cost / 100f,
			CurrencyType = "USD",
			Type = shopData.GetRewardType() == GWShopData.RewardTypes.Subscription
				? PurchasableItem.PurchasableType.Subscription
				: PurchasableItem.PurchasableType.Consumable,
		};
	}

	/// <summary>
	/// The shop data of each item bought, with the store's order id and receipt attached so they
	/// go with the purchase request. Items the shop does not list are skipped; null when nothing
	/// was bought.
	/// </summary>
	public static List<GWShopData> GetShopDataFromPurchasedItem(PurchasedItem purchasedItem)
	{
		if (purchasedItem == null || purchasedItem.ItemsPurchased == null)
		{
			return null;
		}

		GWShopData[] shopDatas = GWShopDataMgr.Inst.ShopDatas;
		if (shopDatas == null)
		{
			return null;
		}

		List<GWShopData> purchased = new List<GWShopData>();
		foreach (PurchasableItem item in purchasedItem.ItemsPurchased)
		{
			if (item == null)
			{
				continue;
			}

			GWShopData shopData = System.Array.Find(shopDatas, el => el.ProductCode == item.StoreId);
			if (shopData == null)
			{
				continue;
			}

			shopData.OrderID = purchasedItem.OrderId;
			shopData.Receipt = purchasedItem.Receipt;
			purchased.Add(shopData);
		}

		return purchased;
	}
}
