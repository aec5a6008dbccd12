/*
 * Shows the dungeon's two offers as tabs, one bought with gems and one tied to a shop product, and
 * carries out whichever one the player takes. Init must run first. It caches both offers from the
 * game state's DungeonData, stores the results callback, looks up the paid offer's shop entry and
 * picks the opening tab. AcceptOffer and PurchasePaidOffer start coroutines on GWGameState. These
 * close this menu, call the server through a loader and hand the resulting DungeonData to the
 * callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Port;


public class DungeonOffer : GWTabPanelMenu
{
    /// <summary>
    /// Receives the DungeonData that results from accepting or buying an offer.
    /// </summary>
    public delegate void Delegate(DungeonData dungeonData);

    /// <summary>
    /// Tab positions as the tab base class sees them: Paid is index 0 and Gems is index 1. This is
    /// the reverse of the OFFER_ constants below, which DungeonOfferTab compares with its own
    /// OfferType.
    /// </summary>
    public enum TabType
    {
        Paid,
        Gems,

        Count
    }

    public const int OFFER_GEMS = 0;
    public const int OFFER_PAID = 1;

    public GameObject[] RewardGroupGem;
    public UITexture[] RewardImageGem;

    public GameObject[] RewardGroupPaid;
    public UITexture[] RewardImagePaid;
    public UILabel[] RewardValuePaid;

    public UILabel[] RewardValueGem;
    public UITexture BackgroundGraphic;

    public GWTabPanel GemGroup;
    public GWTabPanel PaidGroup;

    public GWTabToggle GemTabButton;
    public GWTabToggle PaidTabButton;

    public GWButton BuyButtonGem;
    public GWButton BuyButtonPaid;

    public UILabel GemCost;

    public UILabel PurchasedText;
    public UILabel UnavailableText;
    public UISprite BuyButtonInactive;

    private DungeonGemOfferData DungeonGemOfferData; 
    private DungeonPaidOfferData DungeonPaidOfferData;

    private Delegate ResultsDelegate;

    private GWShopData dungeonPaidOfferShopData;

    public TabType InitialTab
    {
        get; private set;
    }

    public TabType ActiveTab
    {
        get; private set;
    }

    /// <summary>
    /// Maps the base class's int index to TabType by a plain cast, so 0 means Paid and 1 means
    /// Gems; no range check is made.
    /// </summary>
    public override int ActiveTabIndex
    {
        get
        {
            return (int)ActiveTab;
        }
        set
        {
            ActiveTab = (TabType)value;
        }
    }

    public override int InitialTabIndex
    {
        get
        {
            return (int)InitialTab;
        }
        set
        {
            InitialTab = (TabType)value;
        }
    }

    public void Init(Delegate resultsDelegate)
    {
        DungeonData dungeonData = GWGameState.Inst.DungeonData;
        DungeonGemOfferData = dungeonData.OfferData.GemOffer;
        DungeonPaidOfferData = dungeonData.OfferData.PaidOffer;

        ResultsDelegate = resultsDelegate;

        // The shop entry's IsValid decides whether the paid tab exists at all, and
        // PurchaseItemWithCash later reads its CostType.
        dungeonPaidOfferShopData = GWShopDataMgr.Inst.GetShopData(DungeonPaidOfferData.ReferenceName);

        if (dungeonPaidOfferShopData.IsValid)
        {
            // && binds before ||, so Paid opens when the paid offer is available and unpurchased,
            // or when the gem offer is unavailable or unpurchased. Gems opens only when the gem
            // offer is available and purchased and the paid offer is not open for purchase, e.g.
            // both offers already bought.
            if (DungeonPaidOfferData.Available && !DungeonPaidOfferData.Purchased || !DungeonGemOfferData.Available || !DungeonGemOfferData.Purchased)
            {
                InitialTab = TabType.Paid;
            }
            else
            {
                InitialTab = TabType.Gems;
            }
        }
        else
        {
            // With no valid shop entry the paid tab is disabled and hidden, and tab index 1 (Gems)
            // is switched on directly.
            PaidTabButton.Disabled = true;
            PaidTabButton.gameObject.SetActive(false);
            InitialTab = TabType.Gems;
            ToggleOnTab(1);
        }
        
        StartCoroutine(SetupUI());

    }

    private IEnumerator SetupUI()
    {
        yield return HelperFunctions.SetTextureAndCalculateUVs(BackgroundGraphic, HelperFunctions.GetBackgroundTextureFilePath("Soulforge"), "Soulforge", true);
        // The background is black when the texture didn't load, and white otherwise so the loaded
        // texture is drawn untinted.
        BackgroundGraphic.color = BackgroundGraphic.mainTexture == null ? Color.black : Color.white;
    }
    
    public void AcceptOffer()
    {
        // Runs on GWGameState so the coroutine's lifetime isn't tied to this menu, which it closes
        // partway through.
        GWGameState.Inst.StartCoroutine(AcceptOfferCoroutine());
    }
    
    private IEnumerator AcceptOfferCoroutine()
    {
        GWAcceptDungeonOfferLoader dungeonAcceptOfferLoader = GWAcceptDungeonOfferLoader.Inst;
        yield return DoWithLoadingScreen(dungeonAcceptOfferLoader.Load());
        // The callback gets the server's DungeonData before the menu closes and any unlocks are
        // shown.
        ResultsDelegate(dungeonAcceptOfferLoader.Results.DungeonData);

        OnBackButtonEvent(null);

        // Simple rewards take priority, and the unlock-data branch runs only when there are none.
        // When both are empty, nothing more happens.
        if (GWAcceptDungeonOfferLoader.Inst.Results.SimpleRewardArray != null && GWAcceptDungeonOfferLoader.Inst.Results.SimpleRewardArray.Length > 0)
        {
            // Any exception while building or sending the transaction event is caught, so the
            // unlocks below are still pushed and shown.
            try
            {
                GenericObject transactionProduct = new GenericObject();
                GoWUtilities.GetAllProductsFromSimpleReward(GWAcceptDungeonOfferLoader.Inst.Results.SimpleRewardArray, transactionProduct);

                GenericObject transactionEvent = new GenericObject();
                List<GenericObject> virtualCurrencies = new List<GenericObject>();
                // Records the gem offer's cost as the virtual currency spent.
                virtualCurrencies.DeltaAddVirtualCurrencyGems(DungeonGemOfferData.GemCost);
                transactionEvent.Set("virtualCurrencies", virtualCurrencies);

                GoWUtilities.DebugCompareProductsSimpleRewardUnlockData(transactionProduct, GWAcceptDungeonOfferLoader.Inst.Results.UnlockData);
                GoWUtilities.SendTransactionEvent(transactionEvent, transactionProduct, "Dungeon", "PURCHASE", "Daily Crafting Gem Deal");
            }
            catch(Exception e)
            {
                if (e != null) { }
            }

            GWGameState.Inst.PushUnlockData(GWAcceptDungeonOfferLoader.Inst.Results.UnlockData);
            GWMenuSuperSystem.Inst.ShowAllUnlocks(GWAcceptDungeonOfferLoader.Inst.Results.SimpleRewardArray);
        }
        else if (GWAcceptDungeonOfferLoader.Inst.Results.UnlockData != null && GWAcceptDungeonOfferLoader.Inst.Results.UnlockData.Length > 0)
        {
            try
            {
                GenericObject transactionProduct = new GenericObject();
                GoWUtilities.GetProductsFromUnlocks(GWAcceptDungeonOfferLoader.Inst.Results.UnlockData, transactionProduct);

                GenericObject transactionEvent = new GenericObject();
                List<GenericObject> virtualCurrencies = new List<GenericObject>();
                virtualCurrencies.DeltaAddVirtualCurrencyGems(DungeonGemOfferData.GemCost);
                transactionEvent.Set("virtualCurrencies", virtualCurrencies);

                GoWUtilities.SendTransactionEvent(transactionEvent, transactionProduct, "Dungeon", "PURCHASE", "Daily Crafting Gem Deal");
            }
            catch (Exception e) { }

            GWGameState.Inst.PushUnlockData(GWAcceptDungeonOfferLoader.Inst.Results.UnlockData);
            GWMenuSuperSystem.Inst.ShowAllUnlocks(null);
        }
    }

    public void PurchasePaidOffer()
    {
        GWGameState.Inst.StartCoroutine(PurchaseItemWithCash());
    }

    private IEnumerator PurchaseItemWithCash()
    {
        // Closes the menu and marks the paid offer purchased on the current DungeonData before the
        // purchase runs.
        OnBackButtonEvent(null);
        
        GWGameState.Inst.DungeonData.OfferData.PaidOffer.Purchased = true;

        DungeonData dungeonData = GWGameState.Inst.DungeonData;

        // CostType 0 marks a real-money product bought through the platform store; any other value
        // goes through the shop's own Purchase call.
        bool realMoneyItem = dungeonPaidOfferShopData.CostType == 0;
        if (realMoneyItem)
        {
            yield return GWShopData.PurchaseProductWithCash(dungeonPaidOfferShopData);
        }
        else
        {
            yield return dungeonPaidOfferShopData.Purchase("Shop", "PURCHASE", null, null, 1);
        }

        GWDungeonLoader dungeonInfoLoader = GWDungeonLoader.Inst;
        // Reloads dungeon info and replaces the game state's DungeonData with it. The purchased
        // flag is then set again on the new object before the callback sees it.
        yield return DoWithLoadingScreen(dungeonInfoLoader.Load());
        dungeonData = dungeonInfoLoader.DungeonData;

        GWGameState.Inst.DungeonData = dungeonData;
        GWGameState.Inst.DungeonData.OfferData.PaidOffer.Purchased = true;
        ResultsDelegate(GWGameState.Inst.DungeonData);
    }
    
    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // While input is blocked, every event is swallowed. The back button closes the menu, and
        // every other event goes to the tab base class.
        if (InputBlocked)
        {
            return true;
        }

        if (controllerEvent.IsBackButton)
        {
            CloseMenu();
            return true;
        }
        
        return base.OnControllerEvent(controllerEvent);
    }

    public override void OnPop()
    {
        // Closes the store that a real-money paid tab may have opened in DungeonOfferTab.Activate.
        GWShopDataMgr.CloseStore();

        base.OnPop();
    }
}
