/*
 * Builds an offers tab that shows at most MAX_OFFER_ITEMS bundle displays. Special offers from
 * user data go into the list first, and featured weekly bundle codes are added only when slots
 * remain. Init creates a display under the sizer for each shown offer, sends purchases to the shop
 * manager, links gamepad navigation and picks the initial selection. It then calls OnEnable to set
 * the expiry text and the help icons. Controller events reach the selected bundle before the base
 * tab, and control scheme changes refresh the help icon on each display.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class OffersMenuBundleTab : OffersMenuBaseTab
{
    /// <summary>
    /// At most this many bundles are shown. Featured weekly bundles are added only when special
    /// offers do not already fill the slots.
    /// </summary>
    public const int MAX_OFFER_ITEMS = 2;

    public OfferBundleDisplay BundleOfferPrefab;
    public UILabel ExpireLabel;
    public GWSizer Sizer;
    public UILabel TabLabel;

    protected List<BundleOfferData> offerList;
    protected OfferBundleDisplay[] offerItems;


    #region UnityMethods
    private void Start()
    {
        GameController.OnPrimaryControlMethodChanged += OnControlSchemeChanged;
    }

    private void OnDestroy()
    {
        GameController.OnPrimaryControlMethodChanged -= OnControlSchemeChanged;
    }
    #endregion


    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);

        bool hasOffers = false;
        offerList = new List<BundleOfferData>();

        // Special offers are added first, so they take the display slots ahead of any featured
        // code.
        AddSpecialOffersToList(ref offerList);

        if (offerList.Count < MAX_OFFER_ITEMS)
        {
            // Every featured code is appended, but only the first MAX_OFFER_ITEMS entries of the
            // list are displayed.
            string[] featured = (GWGameState.Inst.Features != null && GWGameState.Inst.Features.Offer_Menu_Weekly_Bundle_Codes != null ? GWGameState.Inst.Features.Offer_Menu_Weekly_Bundle_Codes : null);
            if (featured != null)
            {
                for (int i = 0; i < featured.Length; ++i)
                    AddStoreDataToListUsingCode(ref offerList, featured[i]);
            }
        }
        else
        {
            // This runs only when special offers already fill every slot.
            TabLabel.TextId("[STARTER_PACKS]");
        }

        // The array holds only the shown entries; for example, three offers in the list give two
        // displays.
        offerItems = new OfferBundleDisplay[Mathf.Min(offerList.Count, MAX_OFFER_ITEMS)];
        GameObject sizerGameObj = Sizer.gameObject;
        string bundleName = null;
        bool assignedInitialSelection = false;
        GWButton fallbackSelection = null;

        int offerIndex = 0;
        int length = Mathf.Min(offerList.Count, MAX_OFFER_ITEMS);
        for (; offerIndex < length; ++offerIndex)
        {
            hasOffers = true;
            BundleOfferData offerData = offerList[offerIndex];
            offerItems[offerIndex] = sizerGameObj.InstantiateChild(BundleOfferPrefab, bundleName);
            // Local rotation and scale are reset so each display sits unrotated at unit scale
            // under the sizer.
            offerItems[offerIndex].transform.localRotation = Quaternion.identity;
            offerItems[offerIndex].transform.localScale = Vector3.one;
            // The count argument is ignored. Each purchase goes through GWShopDataMgr.PurchaseItem
            // with the tab's OnPurchaseStart.
            offerItems[offerIndex].Init(parent, offerData,
            (shopData, count) =>
            {
                GWShopDataMgr.PurchaseItem(shopData, OnPurchaseStart);
            });

            // Links neighbouring purchase buttons so the gamepad moves left and right between
            // bundles.
            if(offerIndex > 0)
            {
                OfferBundleDisplay fromBundle = offerItems[offerIndex - 1];
                offerItems[offerIndex].PurchaseButton.LinkLeft = fromBundle.PurchaseButton;
                fromBundle.PurchaseButton.LinkRight = offerItems[offerIndex].PurchaseButton;
            }

            // The first bundle is the fallback. The first purchasable bundle replaces it as the
            // initial selection.
            if (fallbackSelection == null)
                fallbackSelection = offerItems[offerIndex].PurchaseButton;

            if (!assignedInitialSelection && offerItems[offerIndex].CanPurchase)
            {
                fallbackSelection = offerItems[offerIndex].PurchaseButton;
                assignedInitialSelection = true;
            }
        }

        // With an empty list, no display is built and hasOffers stays false.
        EnableTabVisibility(hasOffers);

        // With no offers, the existing InitialSelection is left unchanged.
        if (fallbackSelection != null)
            InitialSelection = fallbackSelection;

        // Set synchronously, since every display has been created and initialised by this point.
        HasLoaded = true;

        // Called by hand because Unity's OnEnable may have already run before the offer list
        // existed.
        OnEnable();
    }

    protected void OnEnable()
    {
        // SetExpireText may start a coroutine, which needs an active object, so it is skipped
        // while the tab is hidden.
        if (gameObject.activeInHierarchy)
            SetExpireText();

        // The icon refresh is deferred to the end of the current frame.
        HelperFunctions.DoActionAtEndOfFrame(() => { ShowHelpControllerIcon(); });
    }

    public void SetExpireText()
    {
        // Before Init the list is null, so the label is simply cleared.
        if (offerList == null || offerList.Count <= 0)
        {
            ExpireLabel.text = string.Empty;
            return;
        }

        // Although named "next", this finds the latest expiry among the offers. Offers with no
        // expiry keep the default value and the label is cleared.
        DateTime nextExpireData = new DateTime();
        for (int i = 0; i < offerList.Count; ++i)
        {
            if (nextExpireData < offerList[i].ExpireTime)
                nextExpireData = offerList[i].ExpireTime;
        }

        // For example, offers expiring in one day and in three days give a countdown to the
        // three-day expiry.
        bool hasData = (nextExpireData != default(DateTime));
        if (hasData)
            StartCoroutine(HelperFunctions.SetExpiresInLabel(ExpireLabel, nextExpireData));
        else
            ExpireLabel.text = string.Empty;
    }

    public void AddSpecialOffersToList(ref List<BundleOfferData> offerList)
    {
        // A null result means there are no special offers, and the list is left as it is.
        List<GWShopData> specialOffers = GWGameState.Inst.UserData.GetCurrentSpecialOffers();
        if (specialOffers == null)
            return;

        for (int i = 0; i < specialOffers.Count; ++i)
            AddStoreDataToList(ref offerList, specialOffers[i]);
    }

    /// <summary>
    /// Returns null and adds nothing when the name is unknown or the shop data is invalid.
    /// </summary>
    public BundleOfferData AddStoreDataToListUsingReferenceName(ref List<BundleOfferData> offerList, string packName)
    {
        GWShopData shopData = GWShopDataMgr.Inst.GetShopData(packName);
        if (shopData == null)
            return null;

        return AddStoreDataToList(ref offerList, shopData);
    }

    /// <summary>
    /// Duplicates are not checked, so a code listed twice in the features adds two entries.
    /// </summary>
    public BundleOfferData AddStoreDataToListUsingCode(ref List<BundleOfferData> offerList, string packCode)
    {
        GWShopData shopData = GWShopDataMgr.Inst.GetShopDataFromCode(packCode);
        if (shopData == null)
            return null;

        return AddStoreDataToList(ref offerList, shopData);
    }

    /// <summary>
    /// Invalid shop data is skipped, so the list can end up shorter than the number of codes or
    /// offers supplied.
    /// </summary>
    public BundleOfferData AddStoreDataToList(ref List<BundleOfferData> offerList, GWShopData shopData)
    {
        if (shopData == null)
            return null;

        if (!shopData.IsValid)
            return null;

        BundleOfferData bundleOfferData = new BundleOfferData(shopData);
        offerList.Add(bundleOfferData);

        return bundleOfferData;
    }


    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // D-pad input can change which bundle is selected, so the icons are refreshed at the end
        // of the frame.
        if (controllerEvent.IsDPadButton)
            HelperFunctions.DoActionAtEndOfFrame(() => { ShowHelpControllerIcon(); });

        if (offerItems != null)
        {
            for (int i = 0, amount = offerItems.Length; i < amount; ++i)
            {
                // Only the selected bundle gets the event first. If it does not handle it, the
                // event falls through to the tab.
                if (offerItems[i].PurchaseButton.Selected && offerItems[i].OnControllerEvent(controllerEvent))
                    return true;
            }
        }

        // Reached when no selected bundle handled the event, or before Init when there are no
        // displays.
        return base.OnControllerEvent(controllerEvent);
    }

    protected void OnControlSchemeChanged(GameController.InputType newInputType)
    {
        ShowHelpControllerIcon();
    }

    public void ShowHelpControllerIcon(bool enabled = true)
    {
        // Before Init there are no displays to update.
        if (offerItems == null)
            return;

        for (int i = 0, amount = offerItems.Length; i < amount; ++i)
            offerItems[i].ShowHelpIcon(enabled);
    }
}
