/*
 * Builds one tab of the offers menu that lists subscription packs. Init picks two reward sets by
 * tab type and adds each only if a valid shop entry exists for it. If none survive, the tab is
 * hidden and nothing else is built. Otherwise it creates one display per offer under the sizer,
 * links their purchase buttons left and right, and picks the initial selection. Activate refreshes
 * the sizer once at end of frame and resets each display's selected index; ScrollSelectedItem
 * passes a direction to every display.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class OffersMenuSubscriptionTab : OffersMenuBaseTab
{
	public OfferSubscriptionDisplay   SubscriptionOfferPrefab;
	public GWSizer Sizer;
	public UIWidget Background;
	public UILabel[] HelpTextArray;

	/// <summary>
	/// Filled fresh by each Init call and passed by ref to AddGrowthGloryPackToList, which appends
	/// at most one entry per call.
	/// </summary>
	protected List<SubscriptionOfferData> offerList; // Need list available at class scope
	/// <summary>
	/// Parallel to offerList: entry i displays offerList[i]. It stays null when Init hides the tab,
	/// which is why Activate checks it.
	/// </summary>
	protected OfferSubscriptionDisplay[] offerItems;

	/// <summary>
	/// Set on the first Activate so the end-of-frame sizer refresh is scheduled only once per
	/// instance.
	/// </summary>
	protected bool setSizer = false;

	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);

		// Build the array of offers.
		offerList = new List<SubscriptionOfferData>();

 		// GrowthPacks uses growth packs 1 and 2, PathToPower uses glory packs 3 and 4, and every
 		// other tab type falls back to glory packs 1 and 2.
 		if (TabType == OffersMenu.TabTypes.GrowthPacks) {
			AddGrowthGloryPackToList(ref offerList, GWGameState.Inst.EconomyModel.GrowthPack1_Rewards, BaseOfferData.OfferType.GrowthPack, 1);
			AddGrowthGloryPackToList(ref offerList, GWGameState.Inst.EconomyModel.GrowthPack2_Rewards, BaseOfferData.OfferType.GrowthPack, 2);
			SetHelpText("[GROWTH_PACKS_HELP_TEXT_{0}]");
		} else if (TabType == OffersMenu.TabTypes.PathToPower) {
			AddGrowthGloryPackToList(ref offerList, GWGameState.Inst.EconomyModel.PathToGlory3Sub_Rewards, BaseOfferData.OfferType.PathToGlory, 3);
			AddGrowthGloryPackToList(ref offerList, GWGameState.Inst.EconomyModel.PathToGlory4Sub_Rewards, BaseOfferData.OfferType.PathToGlory, 4);
			SetHelpText("[PATH_TO_POWER_HELP_TEXT_{0}]");
		} else {
			AddGrowthGloryPackToList(ref offerList, GWGameState.Inst.EconomyModel.PathToGlory1Sub_Rewards, BaseOfferData.OfferType.PathToGlory, 1);
			AddGrowthGloryPackToList(ref offerList, GWGameState.Inst.EconomyModel.PathToGlory2Sub_Rewards, BaseOfferData.OfferType.PathToGlory, 2);
			SetHelpText("[PATH_TO_GLORY_HELP_TEXT_{0}]");
		}

		// This return comes before offerItems is allocated and HasLoaded is set.
		if (offerList.Count <= 0) {
			EnableTabVisibility(false); // hide the tab.
			return;
		} else {
			EnableTabVisibility(true);
		}

		offerItems = new OfferSubscriptionDisplay[offerList.Count];

		const string ProductChildName = null;
		bool setInitialSelection = false;
		GWButton prevProductButton = null;
		for (int index = 0 ; index < offerList.Count ; ++index) {
			SubscriptionOfferData offer = offerList[index];

			offerItems[index] = GameObjectExtension.InstantiateChild<OfferSubscriptionDisplay>(Sizer.gameObject, SubscriptionOfferPrefab, ProductChildName);
			// Rotation and scale are reset after the child is created under the sizer.
			offerItems[index].transform.localRotation = Quaternion.identity;
			offerItems[index].transform.localScale = Vector3.one;
			// Each display's purchase callback sends the clicked shop data to the shop manager,
			// with OnPurchaseStart as the start callback.
			offerItems[index].Init(
					parent,
					offer,
					(GWShopData shopData) =>
			{
				GWShopDataMgr.PurchaseItem(shopData, OnPurchaseStart, false, "Shop", "PURCHASE", null, 1);
			});

			// Each button links to the one before it, so the first button has no left link and the
			// last has no right link.
			if (index > 0) { // handle linking up the left/right nav
				OfferSubscriptionDisplay prevOffer = offerItems[index - 1];

				offerItems[index].PurchaseButton.LinkLeft  = prevOffer.PurchaseButton;
				prevOffer.PurchaseButton.LinkRight = offerItems[index].PurchaseButton;
			}

			if (prevProductButton == null) {
				// If no offer can be bought, the first offer's button stays the selection.
				prevProductButton = offerItems[index].PurchaseButton; // At minimum, use the first button as the initial selection
			}

			// Only the first purchasable offer wins. For example, with offers [not purchasable,
			// purchasable, purchasable], the selection is index 1.
			if (!setInitialSelection && offerItems[index].CanPurchase) { // We found one we can buy, set it as the selection
				prevProductButton = offerItems[index].PurchaseButton;
				setInitialSelection = true;
			}
		}

		if (prevProductButton != null) {
			InitialSelection = prevProductButton;
		}

		HasLoaded = true;
	}

	private void SetHelpText(string baseHelpText)
	{
		if (HelpTextArray == null)
		{
			return;
		}

		for (int i = 0; i < HelpTextArray.Length; i++)
		{
			// Labels are numbered from 1. For example, the base "[GROWTH_PACKS_HELP_TEXT_{0}]"
			// gives "[GROWTH_PACKS_HELP_TEXT_1]" for label 0.
			HelpTextArray[i].TextId(string.Format(baseHelpText, i + 1));
		}
	}
	
	public override void Activate()
	{
		base.Activate();

		if (!setSizer) { // Hack for need to wait to set sizer till after the scene is initialized 
			HelperFunctions.DoActionAtEndOfFrame(Sizer.ForceRefresh);
			setSizer = true;
		}

		// Reset Offer Selected Index.
		if (offerItems != null){
			for (int index = 0 ; index < offerItems.Length ; ++index) {
				offerItems[index].ResetSelectedIndex();
			}
		}
	}

	public override void Deactivate()
	{
		base.Deactivate();
	}
	
	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		return base.OnControllerEvent(controllerEvent);
	}
	
	/// <summary>
	/// Needs Init to have built offerItems.
	/// </summary>
	public void ScrollSelectedItem(int dir)
	{
		for (int index = 0 ; index < offerItems.Length ; ++index) {
			offerItems[index].UpdateSelectedItem(dir);
		}
	}

	/// <summary>
	/// Indexed by packIndex - 1, so packs 1 to 4 map to these four entries in order.
	/// </summary>
	protected static string[] BACKGROUND_IMAGE_FILEBASES = new string[] { "K00", "K31", "K26", "Soulforge" };
	public void AddGrowthGloryPackToList(ref List<SubscriptionOfferData> offerList, PathToGloryGrowthPackData[] addPack, BaseOfferData.OfferType type, int packIndex)
	{
		// The shop key is the upper-cased enum name plus the pack index. For example, GrowthPack
		// and 2 give "GROWTHPACK2".
		string packOfferType = type.ToString().ToUpper();
		// A null reward set, a missing shop entry or an invalid one each return without adding
		// anything, so the list can end up shorter than two.
		if (addPack == null)
			return;

		GWShopData tempShopData = GWShopDataMgr.Inst.GetShopData(packOfferType + "" + packIndex);
		if (tempShopData == null)
			return;

		if (!tempShopData.IsValid)
			return;

		SubscriptionOfferData newOfferData = new SubscriptionOfferData(tempShopData, addPack, type, packIndex);

		// The clamp keeps any pack index in range. For example, packIndex 3 gives index 2, and
		// packIndex 0 or 9 gives index 0 or 3.
		int imageIndex = Mathf.Clamp(packIndex - 1, 0, BACKGROUND_IMAGE_FILEBASES.Length - 1);
		string imageName = BACKGROUND_IMAGE_FILEBASES[imageIndex];
		newOfferData.BackgroundImage = new AssetBundleLink(HelperFunctions.GetBackgroundTextureFilePath(imageName), imageName);

		offerList.Add(newOfferData);
	}
}
