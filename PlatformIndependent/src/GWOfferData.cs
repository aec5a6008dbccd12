/*
 * Describes one server-delivered offer: start, end and next-display times arrive in seconds and
 * are scaled by 1000 to compare with the millisecond server time. OfferShopData lazily builds a
 * copy of the base shop entry found by ReferenceName, applies the offer's bundle, times, limit,
 * texts and discount, and caches it. IsValid needs that copy to exist and be valid, and the server
 * time to fall inside the offer window. GetHeadingTag picks a localization key from the offer
 * type.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;

public class GWOfferData
{
	public GWOfferData()
	{
	}
	
	public enum OfferType
	{
		FlashOffer = 0
		, TroopUpgrade1
		, TroopUpgrade2
		, WeaponOffer1
		, WeaponOffer2
		, Count
	}

	// NOTE: All of these fields must match the ServerFramework defines!
	public OfferType Type;
	/// <summary>
	/// StartTime, EndTime and NextDisplayTime are in seconds; the Milliseconds properties below
	/// multiply them by 1000, so 90 becomes 90000.
	/// </summary>
	public long StartTime;
	public long EndTime;
	public string ReferenceName;
	public ServerLocalizedString TitleText;
	public ServerLocalizedString FlavorText;
	public int TroopId;
	/// <summary>
	/// Zero or below makes OfferShopData return null, which in turn makes IsValid false.
	/// </summary>
	public int RemainingPurchases;
	public int Discount;
	public int Priority;
	public long NextDisplayTime;
	public int DisplaysRemaining;
	public int StartPopupDelayTime; // in SECONDS!!! (incoming from Server)
	public bool IgnoreStartSessionDelay;
	public GWShopBundle[] BundleData;

	// Converted milliseconds.
	public long StartTimeMilliseconds
	{
		get { return StartTime * 1000; }
	}
	public long EndTimeMilliseconds
	{
		get { return EndTime * 1000; }
	}
	public long NextDisplayTimeMilliseconds
	{
		get { return NextDisplayTime * 1000; }
	}
	public long StartPopupDelayTimeMilliseconds
	{
		get { return StartPopupDelayTime * 1000; } // convert seconds 
	}
	
	public DateTime EndDateTime
	{
		// Uses the same millisecond value as EndTimeMilliseconds, read as UTC because the second
		// argument is true.
		get { return TimeUtil.EpochToDateTime(EndTime * 1000, true); }
	}
	public DateTime StartDateTime
	{
		get { return TimeUtil.EpochToDateTime(StartTimeMilliseconds, true); }
	}

	/// <summary>
	/// True only for the first variant of the troop and weapon offers; FlashOffer and the second
	/// variants give false.
	/// </summary>
	public bool IsFirstOffer
	{
		get { return Type == OfferType.TroopUpgrade1 || Type == OfferType.WeaponOffer1; }
	}
	
	/// <summary>
	/// With StartTime 100 and EndTime 200, this holds for server times from 100001 to 199999 ms:
	/// the start is exclusive and the end bound fails once server time reaches 200000.
	/// </summary>
	public bool IsValid()
	{
		// If we don't have an Offer ShopData or the ShopData is invalid, then we're not ready
		if(OfferShopData == null
			|| !OfferShopData.IsValid)
		{
			return false;
		}
		
		long ServerTime = GWGameState.Inst.CurrentServerTime;
		bool IsAfterOfferEnd = ServerTime >= EndTimeMilliseconds;
		return StartTimeMilliseconds < ServerTime && !IsAfterOfferEnd;
	}

	/// <summary>
	/// Built on the first read that finds base data, then reused; later changes to the offer fields
	/// do not rebuild it, though RemainingPurchases is rechecked on every read.
	/// </summary>
	private GWShopData _OfferShopData;
	public GWShopData OfferShopData
	{
		get
		{
			if (RemainingPurchases <= 0)
			{
				// if there are no remaining purchases, then no shop data
				return null;
			}

			if(_OfferShopData == null)
			{
				GWShopData BaseData = GWShopDataMgr.Inst.GetShopData(ReferenceName);
				
				if(BaseData != null)
				{
					// clone the data
					_OfferShopData = HelperFunctions.Clone(BaseData);
					
					// A non-empty bundle list turns the entry into a Bundle reward that uses the
					// offer's bundles.
					if(BundleData != null
						&& BundleData.Length > 0)
					{
						_OfferShopData.RewardType = (int)GWShopData.RewardTypes.Bundle;
						_OfferShopData.BundleData = BundleData;
					}
					
					// override the start/end times
					_OfferShopData.StartTime = StartDateTime;
					_OfferShopData.EndTime = EndDateTime;
					
					int PurchaseLimit = RemainingPurchases;
					
					// A base Limit of 0 means unlimited, so purchases already made are added back;
					// with 2 remaining and 5 bought, Limit becomes 7 and HasReachedPurchaseLimit
					// allows two more buys.
					if(BaseData.Limit == 0)
					{
						// Stupid increment for "unlimited" base products
						PurchaseLimit += _OfferShopData.GetPurchasedQuantity();
					}
					
					_OfferShopData.Limit = PurchaseLimit;
					
					if(FlavorText != null
						&& !string.IsNullOrEmpty(FlavorText.GetLocalisedString(false)))
					{
						string TroopName = string.Empty;
						// If no troop matches TroopId, the flavor text is formatted with an empty
						// name.
						GWTroopData OfferTroopData = GWTroopDataMgr.Inst.GetTroopData(TroopId);
						
						if (OfferTroopData != null)
						{
							TroopName = OfferTroopData.LocalizedName;
						}
						
						_OfferShopData.FlavorTextLocId = LocalizationMgr.GetText(FlavorText.GetLocalisedString(false), TroopName);
					}
					
					if(TitleText != null
						&& !string.IsNullOrEmpty(TitleText.GetLocalisedString(false)))
					{
						_OfferShopData.TitleId = LocalizationMgr.GetText(TitleText.GetLocalisedString(false));
					}
					
					// A zero or negative offer discount leaves the base entry's Discount
					// unchanged.
					if(Discount > 0)
					{
						_OfferShopData.Discount = Discount;
					}
				}
			}
			
			return _OfferShopData;
		}
	}

	/// <summary>
	/// Troop upgrades use the troop-specific key only when useTroopText is set and the troop is
	/// found; FlashOffer, Count and any other value fall through to the flash offer key.
	/// </summary>
	public string GetHeadingTag(bool useTroopText = false)
	{
		switch(Type)
		{
			case OfferType.TroopUpgrade1:
			case OfferType.TroopUpgrade2:
				if (useTroopText)
				{
					GWTroopData OfferTroopData = GWTroopDataMgr.Inst.GetTroopData(TroopId);

					if (OfferTroopData != null)
					{
						return LocalizationMgr.GetText("[N_UPGRADE]", OfferTroopData.LocalizedName);
					}
				}

				return "[UPGRADE_OFFER]";
			
			case OfferType.WeaponOffer1:
			case OfferType.WeaponOffer2:
				return "[WEAPON_OFFER]";
		}
		return "[FLASH_OFFER]";
	}
}
