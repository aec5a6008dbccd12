/*
 * Popup menu showing a single shop offer. Init builds an OfferBundleDisplay under ContentHolder
 * from the shop data and hands the display's heading over to this menu's Heading label. It also
 * wires the display's purchase callback to GWShopDataMgr.PurchaseItem with the given transaction
 * type. Controller events go to the display first, then to the base menu.
 */
using UnityEngine;

public class PurchasePopupMenu : GWMenu
{
    public UILabel Heading;
    public UIWidget ContentHolder;
    public OfferBundleDisplay OfferBundleDisplayPrefab;

    public GWShopData ShopData { get; protected set; }

    protected OfferBundleDisplay offerDisplayObject;

    public override void InitialiseMenuData(GWMenuData menuData)
    {
        // menuData must be an InitData, since the as cast gives null for any other type.
        InitData initData = menuData as InitData;
        Init(initData.ShopData, initData.TransactionType);
    }

    public virtual void Init(GWShopData shopData, string transactionType)
    {
        ShopData = shopData;

        BundleOfferData bundleData = new BundleOfferData(shopData);

        offerDisplayObject = ContentHolder.gameObject.InstantiateChild(OfferBundleDisplayPrefab);
        offerDisplayObject.ShouldGroupTraitstones = false;

        // Runs before the display's Init, so the display is initialised with this menu's heading
        // already in place.
        OverrideOfferDisplayItemValues(bundleData);

        offerDisplayObject.Init(this, bundleData,
            (purchaseShopData, purchaseCount) =>
                GWShopDataMgr.PurchaseItem(purchaseShopData, OnPurchaseStart, purchaseCount > 1, "Shop", transactionType, null, purchaseCount)
        );

        InitialSelectedElement = offerDisplayObject.PurchaseButton;
        SelectedElement = InitialSelectedElement;
    }

    protected virtual void OverrideOfferDisplayItemValues(BundleOfferData offerData)
    {
        if (offerDisplayObject == null)
        {
            return;
        }
        // The display's own heading is hidden and its reference is replaced, so heading text the
        // display writes lands in this popup's label.
        if (offerDisplayObject.Heading != null)
        {
            offerDisplayObject.Heading.gameObject.SetActive(false);
        }

        //replace game object used by heading
        offerDisplayObject.Heading = Heading;
    }

    public override void OnPush()
    {
        base.OnPush();
    }

    public override void OnPop()
    {
        base.OnPop();
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // While input is blocked, every event is reported as handled without reaching the display.
        if (InputBlocked)
        {
            return true;
        }

        if (offerDisplayObject != null
            && offerDisplayObject.OnControllerEvent(controllerEvent))
        {
            return true;
        }

        return base.OnControllerEvent(controllerEvent);
    }

    /// <summary>
    /// Passed into the purchase call. It closes the popup through the back-button path only when
    /// shouldClose is true.
    /// </summary>
    protected virtual void OnPurchaseStart(bool shouldClose)
    {
        if (!shouldClose)
        {
            return;
        }

        OnBackButtonEvent(null);
    }

    public class InitData : GWMenuData
    {
        public GWShopData ShopData;
        /// <summary>
        /// Defaults to "PURCHASE" when no transaction type is given.
        /// </summary>
        public string TransactionType = "PURCHASE";

        public InitData(GWShopData shopData, string transactionType = "PURCHASE")
        {
            ShopData = shopData;
            TransactionType = transactionType;
        }
    }
}
