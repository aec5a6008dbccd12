/*
 * Holds shop entries and their reward lines. GWShopBundle is one reward line, and
 * GWShopBundleToLootTable folds an array of them into a LootTable. GWShopData carries per-store
 * product codes, cost, reward and time windows, and judges whether it can be shown from its
 * release window and store availability. Purchased counts come from two sources, and the larger
 * one is used. Purchase runs a coroutine on the game state that drives the purchase loader, shows
 * unlocks and records the transaction; the cost helpers convert between store prices and cent
 * values.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

public class GWShopBundle
{
	public int Reward;
	public int RewardData;
	public int RewardType;
	
	/// <summary>
	/// Not serialized; in the parameterless constructor Reward is still 0 at that point, so
	/// BaseReward starts at 0 there.
	/// </summary>
	[JsonIgnore] public int BaseReward;

	
	public GWShopBundle()
	{
		BaseReward = this.Reward;
	}
	
	public GWShopBundle(int reward, int rewardData, int rewardType)
	{
		Reward = reward;
		BaseReward = this.Reward;
		RewardData = rewardData;
		RewardType = rewardType;
	}
	
	/// <summary>
	/// BaseReward is taken from the copied Reward, not from other.BaseReward.
	/// </summary>
	public GWShopBundle(GWShopBundle other)
	{
		Reward = other.Reward;
		BaseReward = this.Reward;
		RewardData = other.RewardData;
		RewardType = other.RewardType;
	}

	public GWShopData.RewardTypes GetRewardType()
	{
		return (GWShopData.RewardTypes) this.RewardType;
	}

	/// <summary>
	/// shopBundles must be non-null, but null entries are skipped. Currencies and keys are summed
	/// across entries. Skin, Weapon, Troop, ChaosShards, Shards and Diamonds are overwritten, so
	/// the last such entry wins; Troop reads RewardData, while Skin and Weapon read Reward.
	/// TraitStones, Jewels and Orbs each add a list entry with RewardData as the id and Reward as
	/// the amount. Race and unlisted types add nothing.
	/// </summary>
	public static LootTable GWShopBundleToLootTable(GWShopBundle[] shopBundles)
	{
		LootTable lootTable = new LootTable();
		List<LootTable.RuneData> runes = new List<LootTable.RuneData>();
		List<LootTable.JewelData> jewels = new List<LootTable.JewelData>();
		List<LootTable.OrbData> orbs = new List<LootTable.OrbData>();
		for (int i=0; i<shopBundles.Length; ++i)
		{
			GWShopBundle shopBundle = shopBundles[i];
			if(shopBundle == null)
			{
				continue;
			}
			
			switch(shopBundle.GetRewardType())
			{
			case GWShopData.RewardTypes.Gems:
				lootTable.ShopGems += shopBundle.Reward;
				break;
			case GWShopData.RewardTypes.Gold:
				lootTable.ShopGold += shopBundle.Reward;
				break;
			case GWShopData.RewardTypes.Souls:
				lootTable.ShopSouls += shopBundle.Reward;
				break;
			case GWShopData.RewardTypes.TreasureMaps:
				lootTable.ShopTreasureMaps += shopBundle.Reward;
				break;
			case GWShopData.RewardTypes.GuildSeals:
				lootTable.ShopSeals += shopBundle.Reward;
				break;
			case GWShopData.RewardTypes.Glory:
				lootTable.Glory += shopBundle.Reward;
				break;
			case GWShopData.RewardTypes.GoldKeys:
				lootTable.ShopKeyType0 += shopBundle.Reward;
				break;
			case GWShopData.RewardTypes.GloryKeys:
				lootTable.ShopKeyType1 += shopBundle.Reward;
				break;
			case GWShopData.RewardTypes.GemKeys:
				lootTable.ShopKeyType2 += shopBundle.Reward;
				break;
			case GWShopData.RewardTypes.EventKeys:
				lootTable.ShopKeyType3 += shopBundle.Reward;
				break;
			case GWShopData.RewardTypes.VIPKeys:
				lootTable.ShopKeyType4 += shopBundle.Reward;
				break;
			case GWShopData.RewardTypes.GuildKeys:
				lootTable.ShopKeyType5 += shopBundle.Reward;
				break;
			case GWShopData.RewardTypes.TraitStones:
				LootTable.RuneData newRuneData = new LootTable.RuneData();
				newRuneData.RuneId = shopBundle.RewardData;
				newRuneData.RuneAmount = shopBundle.Reward;
				runes.Add(newRuneData);
				break;
			case GWShopData.RewardTypes.Skin:
				lootTable.SkinId = shopBundle.Reward;
				break;
			case GWShopData.RewardTypes.Race:
				break;
			case GWShopData.RewardTypes.Weapon:
				lootTable.WeaponId = shopBundle.Reward;
				break;
			case GWShopData.RewardTypes.Troop:
				lootTable.TroopId = shopBundle.RewardData;
				break;
			case GWShopData.RewardTypes.ChaosShards:
				lootTable.ChaosShards = shopBundle.Reward;
				break;
			case GWShopData.RewardTypes.Shards:
				lootTable.JewelShards = shopBundle.Reward;
				break;
			case GWShopData.RewardTypes.Diamonds:
				lootTable.Diamonds = shopBundle.Reward;
				break;
			case GWShopData.RewardTypes.Jewels:
				LootTable.JewelData newJewelData = new LootTable.JewelData();
				newJewelData.JewelId = shopBundle.RewardData;
				newJewelData.JewelAmount = shopBundle.Reward;
				jewels.Add(newJewelData);
				break;
			case GWShopData.RewardTypes.Orbs:
				LootTable.OrbData newOrbData = new LootTable.OrbData();
				newOrbData.OrbId = shopBundle.RewardData;
				newOrbData.OrbAmount = shopBundle.Reward;
				orbs.Add(newOrbData);
				break;
			default:
				break;
			}
		}

		// The three arrays are always set, and are empty when no matching entries were seen.
		lootTable.Runes = runes.ToArray();
		lootTable.Jewels = jewels.ToArray();
		lootTable.Orbs = orbs.ToArray();
		return lootTable;
	}
}

public class GWShopData
{
	/// <summary>
	/// Values are cast from the int RewardType fields, so the explicit numbers and the gaps matter;
	/// Subscriptions is another name for Subscription.
	/// </summary>
	public enum RewardTypes
	{
		None = -1,
		Gems = 0,
		Gold,
		Skin = 3,
		Weapon,
		Troop,
		Souls,
		TreasureMaps = 8,
		Bundle = 11,
		Subscription,
		GoldKeys,
		GloryKeys,
		GemKeys,
		EventKeys,
		VIPKeys,
		TraitStones,
		GuildSeals,
		GuildKeysForAll,
		GuildKeys,
		Race,
		PathToGlory1,
		PathToGlory2,
		GrowthPack,
		Diamonds,
		Shards,
		Jewels,
		RingOfWonder,
		Glory,
		LiveEventPoolTroop,
		LiveEventTroop,
		Pet,
		PetFood,
		Orbs,
		LiveEventEnergy,
		VaultKeys,
		Ingots,
		ChampionXP,
		ChaosShards,
		PathToGlory3,
		PathToGlory4,
		Gift,
		LiveEventScroll,
		ForgeScroll,
		ChatPortrait,
		ChatTitle,
		ChatEmoji,
		ChatSticker,
		LiveEventPotion,
		RandomTroop,
		ChampionLevelUp,
		ChampionTraitsUnlocked,
		DelveChestUpgrade,
		DelveAttempts,
		FactionRenown,
		LiveEventPoints,
		Subscriptions = Subscription,
	}
	
	/// <summary>
	/// Cash, Bux, Normal and RealMoney all equal 0, so any comparison with Cash matches each of
	/// them.
	/// </summary>
	public enum CostTypes
	{
		Cash = 0,
		Bux = Cash,
		Normal = Cash,
		RealMoney = Cash,
		Gems,
		Glory,
		
		Count,
	}
	
	public enum Tabs
	{
		Gems = 0,
		Gold,
		Subscription,
		WeeklyEvent,
		Rewards,
		Specials,
		Guild,
		Armor,
		FlashOffer,
		
		Count,
	}
	
	public bool Visible = true;
	public string Code;
	public string PS4Code;
	public string PS4CodeAlt;
	public string XboxOneCode;
	public string SwitchConsumableCode;
	public string SwitchItemCode;
	public int SteamItemId;
	public string ReferenceName; // same as Name at the moment
	public string Name;
	public int Cost;
	public int SteamCost;
	public CostTypes CostType;
	public int RewardType;
	public int Reward;
	public int RewardNormal;
	public int Limit;
	public int LimitedTime;
	public int BonusSaleAmount;
	public int VIPPoints;
	public int Discount;
	public int BonusVIPAmount;
	public int SubTime;
	public RewardTypes SubString;
	public string IconFile;
	public string IconTexture;
	public Tabs Tab;
	public string TitleId;
	public DateTime SaleStartTime; // client calculated
	public DateTime SaleEndTime;	// client calculated to where the display should occur.
	public DateTime StartTime; // server
	public DateTime EndTime; // server
	public GWShopBundle[] BundleData;
	public int OfferId;

	public int AssociatedOfferId;	// Id of offer that should be marked as purchased when this is bought
	public string BundleType;		//TDP-12474

	public string FlavorTextLocId;
	
	/// <summary>
	/// Null means the subscription has not been looked up yet; ClearSubscription resets it so the
	/// next read queries the manager again.
	/// </summary>
	private bool? _IsOwnedSubscription = null;
	private GWSubscription _OwnedSubscription = null;
	
	private string _OrderID;
	private string _Receipt;

	public GWShopData()
	{
	}

	/// <summary>
	/// Null unless both parts are non-empty; "a" and "b" give "a:b".
	/// </summary>
	public string SwitchCode
	{
		get
		{
			if (string.IsNullOrEmpty(SwitchConsumableCode) || string.IsNullOrEmpty(SwitchItemCode))
			{
				return null;
			}
			return SwitchConsumableCode + ":" + SwitchItemCode;
		}
	}

	public bool PurchaseSucceeded { get; private set; }

	/// <summary>
	/// Because &amp;&amp; binds tighter than ||, a StartTime before year 2000, such as the default
	/// DateTime, counts as released regardless of EndTime; otherwise both bounds are inclusive.
	/// </summary>
	public bool IsReleased
	{
		get
		{
			return  StartTime.Year < 2000 || 
					StartTime <= GWGameState.Inst.ServerTime && 
					EndTime >= GWGameState.Inst.ServerTime;
		}
	}
	
	/// <summary>
	/// The year check treats default dates as unset; a positive BonusSaleAmount makes this possible
	/// and rules out IsLimitedTime.
	/// </summary>
	public bool IsOnSale
	{
		get { return BonusSaleAmount > 0 && SaleEndTime.Year > 2000; }
	}
	
	/// <summary>
	/// Negative once SaleEndTime has passed; RemainingLimitedTime behaves the same with EndTime.
	/// </summary>
	public TimeSpan RemainingSaleTime
	{
		get { return SaleEndTime - GWGameState.Inst.ServerTime; }
	}
	public bool IsLimitedTime
	{
		get { return BonusSaleAmount == 0 && EndTime.Year > 2000; }
	}
	
	public TimeSpan RemainingLimitedTime
	{
		get { return EndTime - GWGameState.Inst.ServerTime; }
	}
	
	public RewardTypes GetRewardType()
	{
		return ( RewardTypes ) this.RewardType;
	}
	
	public CostTypes GetCostType()
	{
		return ( CostTypes ) CostType;
	}

	public bool IsBundle
	{
		get { return GetRewardType() == RewardTypes.Bundle; }
	}

	public void ClearSubscription() {
		_IsOwnedSubscription = null;
	}

	/// <summary>
	/// This and OwnedSubscription share one lookup, so the first read of either fills both cached
	/// fields.
	/// </summary>
	public bool IsOwnedSubscription
	{
		get
		{
			if (_IsOwnedSubscription == null)
			{
				_OwnedSubscription = GWGameState.Inst.ShopDataMgr.GetSubscription(Code);
				_IsOwnedSubscription = _OwnedSubscription != null ? true : false;
			}
			
			return (bool)_IsOwnedSubscription;
		}
	}
	
	public GWSubscription OwnedSubscription
	{
		get
		{
			if (_IsOwnedSubscription == null)
			{
				_OwnedSubscription = GWGameState.Inst.ShopDataMgr.GetSubscription(Code);
				_IsOwnedSubscription = _OwnedSubscription != null ? true : false;
			}
			
			return (GWSubscription)_OwnedSubscription;
		}
	}
	
	public string OrderID
	{
		get { return _OrderID; }

		set { _OrderID = value; }
	}
	
	public string Receipt
	{
		get { return _Receipt; }
		
		set { _Receipt = value; }
	}
	
	public bool IsSubscription
	{
		get { return GetRewardType() == RewardTypes.Subscription; }
	}
	
	public int GetDaysLeftOfSubscription
	{
		get
		{
			GWSubscription sub = OwnedSubscription;
			return sub != null ? sub.DaysLeft : 0;
		}
	}
	
	/// <summary>
	/// Falls back to USD when the store has no item for ProductCode.
	/// </summary>
	public string StoreCurrencyType
	{
		get 
		{
			PlatformIndependent.PurchasableItem purchasableItem = GetPurchasableItem();
			if (purchasableItem != null)
			{
				return purchasableItem.CurrencyType;
			}
			
			return "USD";
		}
	}

	/// <summary>
	/// For matching application identifiers, a substring of Code is replaced; only the other branch
	/// maps an empty Code to "None".
	/// </summary>
	public string ProductCode
	{
		get 
		{
			if (Application.identifier.Contains("ixtetec"))
			{
				return Code.Replace("ixraro","braberel");
			}
			else
				return string.IsNullOrEmpty(Code) ? "None" : Code; 
		}
	}
	
	public string TaxMessage
	{
		get
		{
			return string.Empty;
		}
	}
	
	/// <summary>
	/// Checks run in order: unreleased entries fail, and non-cash costs pass without a store. Steam
	/// only needs a non-zero SteamItemId; other platforms need an available store item.
	/// </summary>
	public bool IsValid
	{
		get
		{
			if (IsReleased == false)
			{
				return false;
			}

			if ( GetCostType() != CostTypes.Cash)
			{
				return true;
			}

			// Steam does some voodoo, so we'll just check for this flag to ensure we have a valid localised cost
			if(GoWApplication.PLATFORM == GoWApplication.Platforms.Steam)
			{
				return (SteamItemId != 0);
			}			
			
			PlatformIndependent.PurchasableItem purchasableItem = GetPurchasableItem();
			if (purchasableItem == null)
			{
				return false;
			}

			return purchasableItem.Available;
		}
	}
	
	public bool HasPurchased()
	{
		return GetPurchasedQuantity() > 0;
	}
	
	/// <summary>
	/// Each source counts only its first matching record, because of the break: purchase records
	/// match on ReferenceName and PC/mobile limits match on Code. With 3 and 1, the result is 3.
	/// </summary>
	public int GetPurchasedQuantity()
	{
		int RulesEnginePurchaseAmount = 0;
		if( GWGameState.Inst.UserData.RMTPurchases != null )
		{
			foreach( RMTPurchase rmtp in GWGameState.Inst.UserData.RMTPurchases )
			{
				if( rmtp.Id == ReferenceName)
				{
					RulesEnginePurchaseAmount += rmtp.Quantity;
					break;
				}
			}
		}

		int PCMobPurchaseAmount = 0;
		if(GWShopDataMgr.Inst.PCMobLimits != null)
		{
			List<GWPCMobLimitData> Limits = GWShopDataMgr.Inst.PCMobLimits;
			for(int i=0; i<Limits.Count; ++i)
			{
				if(Code.Equals(Limits[i].Code))
				{
					PCMobPurchaseAmount += Limits[i].PurchasedQuantity;
					break;
				}
			}
		}
		
		//take the larger of the rules engine and pc/mob limits numbers
		//please note:
		//rules engine limits only get updated on session start
		//these can be out of sync due to purchases on other platforms
		
		//pcmoblimits are update upon purchase
		return Mathf.Max(RulesEnginePurchaseAmount, PCMobPurchaseAmount);
	}
	
	/// <summary>
	/// A Limit of 0 means unlimited.
	/// </summary>
	public bool HasReachedPurchaseLimit()
	{
		if (Limit == 0)
			return false;
		
		return GetPurchasedQuantity() >= Limit;
	}
	
	public PlatformIndependent.PurchasableItem GetPurchasableItem()
	{
		PlatformIndependent.IAPManager IAPMgr = PlatformIndependent.IAPManager.Inst;
		if (IAPMgr == null)
		{
			return null;
		}
		
		return IAPMgr.GetPurchasableItem(ProductCode);
	}
	
	/// <summary>
	/// A store price of 4.99 floors to 4; without a store item, or for non-cash costs, Cost is
	/// returned.
	/// </summary>
	public int GetCost()
	{
		if (GetCostType() == CostTypes.Cash)
		{
			PlatformIndependent.PurchasableItem purchasableItem = GetPurchasableItem();
			if (purchasableItem != null)
			{
				return Mathf.FloorToInt(purchasableItem.Price);
			}
		}
		
		// Failed to be from native store, return default
		return Cost;
	}

	/// <summary>
	/// A store price of 4.99 becomes 499; otherwise Cost is returned as it is.
	/// </summary>
	public int GetRealCashCost ()
	{
		int cost = Cost;

		if (GetCostType() == CostTypes.Cash)
		{
			PlatformIndependent.PurchasableItem purchasableItem = GetPurchasableItem();
			if (purchasableItem != null)
			{
				cost = Mathf.RoundToInt(purchasableItem.Price * 100);
			}
		}

		return cost;
	}

	public string GetCostString()
	{
		// Without a store item, Cost 499 formats as 4.99 in the current culture's currency; a
		// store item replaces this with its own localized string.
		float fcost = GetCost() / 100f;
		string stringCost = fcost.ToString("C", LocalizationMgr.Inst.Culture);
		
		if (GetCostType() == CostTypes.Cash)
		{
			PlatformIndependent.PurchasableItem purchasableItem = GetPurchasableItem();
			if (purchasableItem != null)
			{
				stringCost = purchasableItem.GetLocalizedPriceString(LocalizationMgr.Inst.Culture);
			}
		}
		
		return stringCost;
	}
	
	/// <summary>
	/// Reward 120 with RewardNormal 100 gives 20.
	/// </summary>
	public int Bonus
	{
		get { return Reward - RewardNormal; }
	}
	
	/// <summary>
	/// PurchaseSucceeded is cleared first, so a caller can yield the returned Coroutine and then
	/// read it.
	/// </summary>
	public Coroutine Purchase(string transactorID = "Shop", string transactionType = "PURCHASE", Port.GenericObject pEventData = null, object data = null, int count = 1)
	{
		PurchaseSucceeded = false;
		return GWGameState.Inst.StartCoroutine(DoPurchase(transactorID, transactionType, pEventData, data, count));
	}
	
	/// <summary>
	/// The loading screen is pushed and popped around the whole flow. Success needs a result with
	/// unlock or reward data, and ShowAllUnlocks must return true. Failures while recording or
	/// validating are swallowed, so they do not stop PurchaseSucceeded from being set. A null
	/// result shows no dialog.
	/// </summary>
	System.Collections.IEnumerator DoPurchase(string transactorID, string transactionType, Port.GenericObject pEventData, object data = null, int count = 1)
	{
		GWMenuSuperSystem.Inst.PushLoadingScreen();
		
		// run the purchase logic, it grabs the new data before the current data is replaced.
		GWDoItemPurchaseLoader Loader = GWDoItemPurchaseLoader.Inst;
		yield return Loader.DoRequestLocal(this, data, count);
		
		// Should we show unlocks and let the player know something has been rewarded?
		if(Loader.LoadResult.result != null
			&& (Loader.LoadResult.result.UnlockData != null
			|| Loader.LoadResult.result.SimpleRewardArray != null)
		)
		{
			if(GWMenuSuperSystem.Inst.ShowAllUnlocks(Loader.LoadResult.result.SimpleRewardArray, false, false))
			{
				try
				{
					List<UnlockData> freshUnlocks = GWGameState.Inst.CachedUnlockList;

					// Only multi-item purchases add transactionCount, creating the event data
					// object when none was passed.
					if (count > 1)
					{
						// If the transactionData already includes a property named "transactionCount", then
						// that should be considered to be the actual number of items in this transaction
						if (pEventData == null)
							pEventData = new Port.GenericObject();
						pEventData.Set("transactionCount", count);
					}

					Port.GoWUtilities.RecordPurchase(this, freshUnlocks.ToArray(), Loader.LoadResult.result.SimpleRewardArray, transactorID, transactionType, pEventData);
				}
				catch (Exception)
				{
				}

				// ADJUST PURCHASE
				try
				{
					// Only cash purchases are sent to the purchase validation call.
					if ( CostType == ( int )CostTypes.Cash )
					{
						com.adjust.sdk.Adjust.ValidatePurchaseEvent( this ) ;
					}
				}
				catch( Exception )
				{
				}
				PurchaseSucceeded = true;
			}
			else		// Unlock data was empty
			{
				MessageDialog.ShowError("[SORRY]", LocalizationMgr.GetText("[PURCHASE_ERROR_NO_UNLOCKS]", LocalizationMgr.GetText(this.Name)));
			}
		}
		else		// Unlock data was null
		{
			if(Loader.LoadResult.result != null)
			{
				MessageDialog.ShowError("[SORRY]", LocalizationMgr.GetText("[PURCHASE_ERROR_SERVER_NO_UNLOCK_DATA]", LocalizationMgr.GetText(this.Name)));
			}
		}
		
		GWMenuSuperSystem.Inst.PopLoadingScreen();
	}

	/// <summary>
	/// Starts the store purchase and returns a coroutine that waits for the store to finish, with a
	/// loading screen; it reports no outcome.
	/// </summary>
	public static Coroutine PurchaseProductWithCash(GWShopData shopData)
	{
		Coroutine purchaseOperation = null;

		PlatformIndependent.PlatformManager.Inst.IAPManager.DoPurchase(shopData.ProductCode, 1);
		purchaseOperation = GWGameState.Inst.StartCoroutine(WaitUntilPurchaseResponseAsync(true));
		return purchaseOperation;
	}

	protected static System.Collections.IEnumerator PurchaseProductWithCashAndCheckEntitlements(GWShopData shopData)
	{
		yield break;
	}
	/// <summary>
	/// A timeout that is not positive becomes the feature Parse_Timeout, or 15 seconds when
	/// features are missing. The timer counts down by frame time and the loop stops when the store
	/// stops purchasing or time runs out. If there is no IAP manager, it returns before pushing a
	/// loading screen, so push and pop stay paired.
	/// </summary>
	protected static System.Collections.IEnumerator WaitUntilPurchaseResponseAsync(bool showLoadingScreen = false, float maxTimeOutTime = -1f)
	{
		PlatformIndependent.IAPManager iapManager = PlatformIndependent.IAPManager.Inst;
		if (iapManager == null)
		{
			yield break;
		}

		if (showLoadingScreen)
			GWMenuSuperSystem.Inst.PushLoadingScreen();

		if (maxTimeOutTime <= 0.0f)
			maxTimeOutTime = GWGameState.Inst.Features != null ? (float)GWGameState.Inst.Features.Parse_Timeout : 15.0f;

		float timer = maxTimeOutTime;
		while(iapManager.IsPurchasing == true)
		{
			timer -= Time.deltaTime;
			if(timer <= 0.0f)
			{
				break;
			}
			
			yield return null;
		}	
		
		if (showLoadingScreen)
			GWMenuSuperSystem.Inst.PopLoadingScreen();
	}
	
	public bool HasDiscount()
	{
		return Discount > 0;
	}
	
	/// <summary>
	/// Undoes a percentage discount on the cent cost and returns currency units: 499 cents at 50
	/// gives 499 / 0.5 * 0.01 = 9.98.
	/// </summary>
	public float GetCostWithoutDiscount()
	{
		if(!HasDiscount())
		{
			return GetRealCashCost() * 0.01f;
		}
		
		float CostNoDiscount = GetRealCashCost() / (1.0f - ((float)Discount * 0.01f)) * 0.01f;
		return CostNoDiscount;
	}
	
	/// <summary>
	/// Rounds the undiscounted cost to decimalPlaces; an empty cost string falls back to the
	/// culture's currency format, otherwise the symbol from that string is kept around the rounded
	/// number.
	/// </summary>
	public string GetCostWithoutDiscountString(int decimalPlaces = 2)
	{
		double centsCost = System.Math.Round(GetCostWithoutDiscount(), decimalPlaces);

		string currencyStringFormat = GetCostString();

		if (string.IsNullOrEmpty(currencyStringFormat))
		{
			string formatString = string.Format("C{0}", decimalPlaces);

			return centsCost.ToString(formatString, LocalizationMgr.Inst.Culture);
		}

		// Api for currency formatting does not support round value frmat, so roll manually
		return HelperFunctions.ExtractCurrencySymbolFromString(currencyStringFormat, HelperFunctions.LocalizeDouble(centsCost, '#', decimalPlaces));
	}
}
