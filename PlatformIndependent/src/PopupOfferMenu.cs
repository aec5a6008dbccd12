/*
 * A purchase popup for a single flash, weapon or troop-upgrade offer. Init hides the popup, then
 * picks heading and bundle texts from the offer type. That type comes from the user's running
 * offer with the shop's reference name, or else is guessed from the bundle's rewards. On push,
 * AnimateIn waits for the display to load, lays it out, loads the background and any kingdom
 * particles, may tell the server the offer was seen, and fades in; input stays blocked until then.
 * Coin-priced offers also open and close the store, and impressions, purchases and dismissals each
 * send a popup event.
 */
#region Using Statements
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
#endregion

public class PopupOfferMenu : PurchasePopupMenu
{
	/// <summary>
	/// We need to animate out content holder and everything holder comesb ack
	/// </summary>
	public UIWidget EverythingHolder, CutoutWidget;

	// Animation variables
	public float FadeDuration = 0.2f;
	public float ScaleDuration = 0.5f;
	public iTween.EaseType easeType;

	public UISprite BackgroundSprite;
	public UITexture BackgroundTexture;

	/// <summary>
	/// This is a boolean that determines if we have initialised our menu. A bundle must be ready before we can initialise
	/// </summary>
	protected bool IsInitialized = false;

	public class OfferInitData : PurchasePopupMenu.InitData
	{
		public bool SendSeenNotification;

		public OfferInitData(GWShopData shopData, string transactionType="PURCHASE", bool sendSeenNotification=false) : base(shopData, transactionType)
		{
			SendSeenNotification = sendSeenNotification;
		}
	}

	protected bool SendSeenNotification;
	protected string headingText;
	protected string bundleText;
	protected bool isPurchasing;

	/// <summary>
	/// Input stays blocked until AnimateInAsync has finished.
	/// </summary>
	public override bool InputBlocked { get { return base.InputBlocked || !IsInitialized; } }

	public override void InitialiseMenuData(GWMenuData menuData)
	{
		// SendSeenNotification is set only from OfferInitData. Other data leave it unchanged, and
		// SetOfferFeaturedBundle may still turn it on.
		var initData = menuData as OfferInitData;
		if (initData != null)
		{
			SendSeenNotification = initData.SendSeenNotification;
		}

		base.InitialiseMenuData(menuData);
	}

	public override void Init(GWShopData shopData, string transactionType)
	{
		base.Init(shopData, transactionType);

		// Both holders start transparent; AnimateInAsync fades them in once loading is done.
		EverythingHolder.alpha = 0f;
		ContentHolder.alpha = 0f;

		OverrideBundleTextFields();
		// When a single item is shown, the bundle heading is hidden because ModifyOfferLayout
		// later moves the item's title into that area.
		if (offerDisplayObject.CurrentSingleItemDisplay != null)
		{
			offerDisplayObject.Heading.gameObject.SetActive(false);
		}
	}

	protected override void OverrideOfferDisplayItemValues(BundleOfferData offerData)
	{
		if (offerDisplayObject == null)
		{
			return;
		}
		if (offerDisplayObject.BundleBackground != null)
		{
			offerDisplayObject.BundleBackground.gameObject.SetActive(false);
		}
		// The popup's own background texture replaces the display's bundle background, which is
		// hidden.
		offerDisplayObject.BundleBackground = BackgroundTexture;

		bool shouldGroup = true;
		if (ShopData != null && ShopData.BundleData != null)
		{
			var tsCount = 0;
			// need to count the number of traits
			for (int i = 0; i < ShopData.BundleData.Length; i++)
			{
				if (ShopData.BundleData[i].GetRewardType() == GWShopData.RewardTypes.TraitStones)
				{
					tsCount++;
				}
			}

			// if only one item and it's tstones, don't combine
			shouldGroup = tsCount > 1;
		}

		// Traitstones are grouped when there is no bundle data, or when two or more bundle entries
		// are traitstones; with 0 or 1 they stay separate.
		offerDisplayObject.ShouldGroupTraitstones = shouldGroup;

		SetOfferFeaturedBundle(offerData);
	}

	protected void SetOfferFeaturedBundle(BundleOfferData offerData)
	{
		var userData = GWGameState.Inst.UserData;
		if (offerData == null || offerData.ShopData == null || userData == null || userData.RunningOffers == null)
		{
			return;
		}

		var runningOffers = userData.RunningOffers;

		var referenceName = offerData.ShopData.ReferenceName;
		if (string.IsNullOrEmpty(referenceName) || !runningOffers.ContainsKey(referenceName))
		{
			return;
		}

		var runningOffer = runningOffers[referenceName];
		if (runningOffer == null)
		{
			return;
		}

		// Only troop offers that are not weapon offers get a featured troop bundle, built from (0,
		// the troop id, 5). Upgrade types also show help cards in the Upgrade state; other types
		// keep their existing card state.
		if (runningOffer.TroopId >= GWDataConstants.TroopData.MIN_TROOP_NUMBER
			&& runningOffer.Type != GWOfferData.OfferType.WeaponOffer1
			&& runningOffer.Type != GWOfferData.OfferType.WeaponOffer2)
		{
			bool showHelpCards = false;
			switch (runningOffer.Type)
			{
				case GWOfferData.OfferType.TroopUpgrade1:
				case GWOfferData.OfferType.TroopUpgrade2:
					showHelpCards = true;
					break;
			}

			offerData.ShowHelpForFeatureBundle = showHelpCards;
			offerData.OverrideHelpCardState = showHelpCards ? TroopInfoMenu.CardStates.Upgrade : offerData.OverrideHelpCardState;
			offerData.OverrideFeatureBundle = new GWShopBundle(0, runningOffer.TroopId, 5);
		}

		//  If we don't already have sendSeenNotification as a variable, we need to double check it here. 
		//  This function gets called every time the offer is loaded, so be extra careful about sending notifications
		if (SendSeenNotification == false && runningOffer.DisplaysRemaining > 0)
		{
			// The threshold comes from the feature settings, or 60 when they are missing. The
			// notification is turned on when the next display time minus the current server time
			// is below that threshold, or when the offer has no next display time.
			var flashOfferDisplayTime = GWGameState.Inst.Features != null ? GWGameState.Inst.Features.FlashOfferManualSeenSeconds : 60;
			var millisSinceLastOfferNotification = (runningOffer.NextDisplayTimeMilliseconds - GWGameState.Inst.CurrentServerTime);
			SendSeenNotification = millisSinceLastOfferNotification < flashOfferDisplayTime || runningOffer.NextDisplayTime <= 0;
		}
	}

	/// <summary>
	/// Tries to return an offer that is in a users running offers that is tied with the supplied store data.
	/// </summary>
	/// <returns>The offer if one is found; otherwise null.</returns>
	/// <param name="shopData">Shop data that may contain an offer.</param>
	public GWOfferData GetRunningOfferFromStoreData(GWShopData shopData)
	{
		if (shopData == null)
		{
			return null;
		}

		var runningOffers = GWGameState.Inst.UserData.RunningOffers;
		if (runningOffers == null || runningOffers.Count <= 0)
		{
			return null;
		}

		// We may have a running offer here that contains a feature troop.
		var referenceName = shopData.ReferenceName;
		if (string.IsNullOrEmpty(referenceName) || !runningOffers.ContainsKey(referenceName))
		{
			return null;
		}

		// A key that is present but holds a null value also gives null.
		return runningOffers[referenceName];
	}

	/// <summary>
	/// Overrides some fields of the bundle offer text to be different than defaults
	/// </summary>
	protected void OverrideBundleTextFields()
	{
		// Both texts are reset first so an earlier value never carries over.
		var type = DetermineBundleType();

		headingText = string.Empty;
		bundleText = string.Empty;

		switch (type)
		{
			case GWOfferData.OfferType.TroopUpgrade1:
			case GWOfferData.OfferType.TroopUpgrade2:
				headingText = "[UPGRADE_OFFER]";
				if (offerDisplayObject != null && offerDisplayObject.Data != null && offerDisplayObject.Data.OverrideFeatureBundle != null)
				{
					var troopData = GWTroopDataMgr.Inst.GetTroopData(offerDisplayObject.Data.OverrideFeatureBundle.RewardData);
					if (troopData != null)
					{
						// Rarity index 5 uses the text without an upgrade number. Other rarities
						// get a level of 2 for TroopUpgrade2 and 1 otherwise, filled in after the
						// troop name.
						var intBaseName = "[N_UPGRADE_N]";
						if (troopData.GetRarityIndex() == 5)
						{
							intBaseName = "[N_UPGRADE]";
						}

						var upgradeLevel = (type == GWOfferData.OfferType.TroopUpgrade2) ? 2 : 1;
						bundleText = LocalizationMgr.GetText(intBaseName, new object[] { troopData.LocalizedName, upgradeLevel });

						if (offerDisplayObject.BundleName != null)
						{
							// The bundle name is cleared because the upgrade text is shown in the
							// heading instead.
							offerDisplayObject.BundleName.text = string.Empty;
						}
					}
				}

				break;
			case GWOfferData.OfferType.WeaponOffer1:
			case GWOfferData.OfferType.WeaponOffer2:
				headingText = "[WEAPON_OFFER]";
				break;
			case GWOfferData.OfferType.FlashOffer:
			default:
				headingText = "[FLASH_OFFER]";
				break;
		}

		Heading.TextId(headingText);

		if (offerDisplayObject != null && offerDisplayObject.Heading != null)
		{
			if (!string.IsNullOrEmpty(bundleText))
			{
				offerDisplayObject.Heading.TextId(bundleText);
			}
			// bundleText takes the heading's final text, so the popup event reports what is shown
			// even when no override text was made.
			bundleText = offerDisplayObject.Heading.text;
		}
	}

	protected GWOfferData.OfferType DetermineBundleType()
	{
		if (offerDisplayObject == null || offerDisplayObject.Data == null)
		{
			return GWOfferData.OfferType.FlashOffer;
		}

		// A running offer that matches the shop's reference name decides the type outright.
		var offer = GetRunningOfferFromStoreData(offerDisplayObject.Data.ShopData);
		if (offer != null)
		{
			return offer.Type;
		}

		// This bundle is not containing a feature troop, but may still contain a single troop or weapon.
		if (offerDisplayObject.Data.OfferRewards == null || offerDisplayObject.Data.OfferRewards.Count <= 1)
		{
			// Zero or one reward group counts as a plain flash offer without scanning.
			return GWOfferData.OfferType.FlashOffer;
		}

		var rewards = offerDisplayObject.Data.OfferRewards;
		// Across all groups, whichever comes first decides the type: a troop or random-troop entry
		// makes it an upgrade offer, and a weapon or ingots entry makes it a weapon offer.
		for (int i = 0; i < rewards.Count; ++i)
		{
			var bundle = rewards[i].Rewards;
			if (bundle == null)
			{
				continue;
			}

			for (int j = 0; j < bundle.Length; ++j)
			{
				// Detect if it is a weapon upgrade
				if (bundle[j].GetRewardType() == GWShopData.RewardTypes.Troop || bundle[j].GetRewardType() == GWShopData.RewardTypes.RandomTroop)
				{
					return GWOfferData.OfferType.TroopUpgrade1;
				}
				else if (bundle[j].GetRewardType() == GWShopData.RewardTypes.Weapon || bundle[j].GetRewardType() == GWShopData.RewardTypes.Ingots)
				{
					return GWOfferData.OfferType.WeaponOffer1;
				}
			}
		}

		// if we got here, the bundle data wasn't useful, but the 
		// shop data may still be
		if (offerDisplayObject.Data.ShopData != null 
			&& offerDisplayObject.Data.ShopData.ReferenceName.ContainsCaseInsenitive("upgrade", System.StringComparison.CurrentCultureIgnoreCase))
		{
			// A reference name containing "upgrade", in any case, still counts as an upgrade
			// offer.
			return GWOfferData.OfferType.TroopUpgrade1;
		}

		return GWOfferData.OfferType.FlashOffer;
	}

	/// <summary>
	/// Modifies the offer layout in late start.
	/// </summary>
	protected void ModifyOfferLayout()
	{
		if (offerDisplayObject == null)
		{
			return;
		}

		if (offerDisplayObject.CurrentSingleItemDisplay != null && offerDisplayObject.Heading != null && offerDisplayObject.CurrentSingleItemDisplay.Title != null)
		{
			// Bring the /single/ item title up to the region of the "bundle" title

			var itemTitleTransform = offerDisplayObject.CurrentSingleItemDisplay.Title.cachedTransform;
			// Setting parent keeps the title's world position; it becomes the first child and the
			// sizers then lay the display out again.
			itemTitleTransform.parent = offerDisplayObject.Heading.cachedTransform.parent;
			itemTitleTransform.SetAsFirstSibling();
			offerDisplayObject.UpdateSizers();
		}
	}

	public override void OnPush()
	{
		base.OnPush();

		AnimateIn();

		// Coin-priced offers open the store here and close it in OnPop, so the two calls stay
		// paired.
		if (ShopData != null && ShopData.GetCostType() == GWPrice.CurrencyTypes.Coins)
		{
			GWShopDataMgr.OpenStore();
		}
	}

	public override void OnPop()
	{
		base.OnPop();
		// A dismiss event is sent only when no purchase has started and the offer counted as seen.
		if (isPurchasing == false && SendSeenNotification)
		{
			SendDeltaDNAEvent("Dismiss");
		}

		if (ShopData != null && ShopData.GetCostType() == GWPrice.CurrencyTypes.Coins)
		{
			GWShopDataMgr.CloseStore(false);
		}
	}

	protected override void OnPurchaseStart(bool shouldClose)
	{
		// Set before the base call so that OnPop, if it runs, sees the purchase and sends no
		// dismiss event.
		isPurchasing = true;
		base.OnPurchaseStart(shouldClose);

		SendDeltaDNAEvent("Purchase");
	}

	public Coroutine AnimateIn()
	{
		// Runs on the game-state object, so it is not tied to this menu being active.
		return GWGameState.Inst.StartCoroutine(AnimateInAsync());
	}

	/// <summary>
	/// Animates the menu in
	/// </summary>
	public IEnumerator AnimateInAsync()
	{
		// Fade widgets in
		EverythingHolder.alpha = 0;
		ContentHolder.alpha = 0;

		// Wait for the bundle to be ready
		while (!offerDisplayObject.HasLoaded)
		{
			// Polls once per frame until the display reports it has loaded; there is no time
			// limit.
			yield return null;
		}

		ModifyOfferLayout();

		// Load the background
		var backgroundBundle = offerDisplayObject.Data.BackgroundImage;
		// The texture is loaded before the cutout is applied to it.
		yield return GWTextureManager.Inst.LoadTexture(backgroundBundle.FileName);
		HelperFunctions.SetTextureCutout(new UITexture[] { BackgroundTexture }, CutoutWidget, backgroundBundle.FileName, backgroundBundle.FileBase);

		// Check for optional particle system
		var kingdomParticlesPrefab = KingdomParticleEffectMgr.Inst.GetKingdomParticleEffect(backgroundBundle.FileBase);
		if (kingdomParticlesPrefab != null)
		{
			var kingdomParticles = BackgroundTexture.gameObject.InstantiateChild(kingdomParticlesPrefab);
			// Waits for the particles to initialise before anything fades in.
			yield return kingdomParticles.Init(BackgroundTexture, -1);
		}


		// Kick off notifying the server for an impression if necessary
		if (SendSeenNotification)
		{
			NotifyServerOfferSeen();
		}

		// When loaded, fade in
		HelperFunctions.FadeWidget(EverythingHolder, 0, 1, FadeDuration);

		// Animate the middle new thing
		BackgroundSprite.cachedTransform.localScale = new Vector3(0f, 1f, 1f);
		// The sprite starts flat on X and scales to full size while the texture fades in.
		HelperFunctions.FadeWidget(BackgroundTexture, 0, 1, FadeDuration);
		HelperFunctions.ScaleTransform(BackgroundSprite.cachedTransform, Vector3.one, ScaleDuration, -1f, easeType);

		// The content starts fading after three quarters of the fade duration, overlapping the
		// first fade; a FadeDuration of 0.2 gives a 0.15 second wait.
		yield return new WaitForSeconds(FadeDuration * 0.75f);
		yield return HelperFunctions.FadeWidget(ContentHolder, ContentHolder.alpha, 1.0f, FadeDuration);

		// Only from here on is input unblocked.
		IsInitialized = true;
	}

	protected Coroutine NotifyServerOfferSeen(string referenceName = null)
	{
		// When no name is given, it falls back to the displayed shop data's reference name; when
		// neither exists, nothing is sent.
		if (string.IsNullOrEmpty(referenceName) && offerDisplayObject != null && offerDisplayObject.Data != null && offerDisplayObject.Data.ShopData != null)
		{
			referenceName = offerDisplayObject.Data.ShopData.ReferenceName;
		}

		if (string.IsNullOrEmpty(referenceName))
		{
			return null;
		}

		return GWGameState.Inst.StartCoroutine(NotifyServerOfferSeenAsync(referenceName));
	}

	protected IEnumerator NotifyServerOfferSeenAsync(string referenceName)
	{
		var flashOfferSeenArgs = new Dictionary<string, object>();
		flashOfferSeenArgs.Add("ReferenceName", referenceName);

		// The impression event is sent only after the server action's coroutine completes.
		yield return GWSimpleLoader.LoadAction("flash_offer_seen", flashOfferSeenArgs);

		SendDeltaDNAEvent("Impression");
	}

	private void SendDeltaDNAEvent(string actionType)
	{
		// Values 0 and "N/A" are sent when there is no shop data.
		long duration = 0;
		string assetReferenced = "N/A";
		if (offerDisplayObject != null && offerDisplayObject.Data != null && offerDisplayObject.Data.ShopData != null)
		{
			var shopData = offerDisplayObject.Data.ShopData;
			if (shopData != null)
			{
				var localRewardType = shopData.GetRewardType();
				if (localRewardType == GWShopData.RewardTypes.Bundle && shopData.BundleData != null && shopData.BundleData.Length > 0)
				{
					// For a bundle, the first entry's reward type is reported.
					localRewardType = shopData.BundleData[0].GetRewardType();
				}

				duration = (long)shopData.RemainingLimitedTime.TotalSeconds;
				assetReferenced = localRewardType.ToString();
			}

			var runningOffer = GetRunningOfferFromStoreData(shopData);
			if (runningOffer != null)
			{
				// A running offer overrides both values with the whole seconds until its end time
				// and its troop id; an end time 90,500 ms ahead gives 90.
				duration = (runningOffer.EndTimeMilliseconds - GWGameState.Inst.CurrentServerTime) / 1000L;
				assetReferenced = runningOffer.TroopId.ToString();
			}

		}

		// Keys and values alternate in one flat array.
		var arguments = new object[]
		{
			"messageAsset",
			assetReferenced,
			"messageAction",
			actionType,
			"messageBody",
			bundleText,
			"messageHeaderId",
			headingText,
			"messageHeaderText",
			LocalizationMgr.Inst.GetEntry(headingText),
			"timeRemaining",
			duration,
			"messageType", "Offer",
			"vipPoints",GWGameState.Inst.UserData != null ? GWGameState.Inst.UserData.VIPPoints : 0,
			"notificationEnrolledPlayer", GWGameState.Inst.UserData.AreNotificationsEnabledForPlayer(),
			"notificationEnrolledDevice", GWGameState.Inst.UserData.AreNotificationsEnabledForDevice(),
			"notificationEnrolledPlayer", GWGameState.Inst.UserData.AreNotificationsEnabledForPlayer(),
			"notificationEnrolledDevice", GWGameState.Inst.UserData.AreNotificationsEnabledForDevice(),
			"deviceModel", Port.GoWUtilities.GetDeviceName()
		};
		// Every action type goes out under the same "popup" event name.
		Port.GoWUtilities.SendEvent("popup", new Port.GenericObject(arguments));
	}
}
