/*
 * Holds the shop catalogue (ShopDatas), subscriptions and per-code purchase counts, and routes
 * purchases by cost type. InitShopData must run after ShopDatas is assigned: it groups and sorts
 * entries per tab into SortedTabShopData, restarts a coroutine that waits for the IAP manager to
 * initialise (or time out) before raising the ready flags, and hands cash-priced entries to the
 * platform IAP manager with OnPurchaseComplete as callback. Shop entry lookups scan ShopDatas
 * linearly, while tab queries read the pre-sorted dictionary, so they stay empty until
 * InitShopDataTabs has run. Static PurchaseItem sends cash items through a readiness check and
 * in-game currency items through a balance check with an optional confirmation dialog.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using PlatformIndependent;

/// <summary/>
public class GWShopDataMgr : MonoBehaviour
{
    /// <summary/>
    protected Dictionary<int, GWShopData[]> SortedTabShopData = new Dictionary<int, GWShopData[]>();
    /// <summary/>
    public GWShopData[] ShopDatas;
    /// <summary/>
    public GWSubscription[] Subscriptions;
    /// <summary/>
    public List<GWPCMobLimitData> PCMobLimits;

    /// <summary>
    /// Set to -1 when the Reverse_Shop_Items feature is on, otherwise 1, and multiplied into the
    /// cost comparison of ShopDataSort, so it flips cost order to descending; it is static because
    /// ShopDataSort is static.
    /// </summary>
    protected static int costItemMultiplier = 1;
    /// <summary/>
    private Coroutine initStoreDataCoroutine;

    /// <summary/>
    public static GWShopDataMgr Inst { get { return GWGameState.Inst.ShopDataMgr; } }

    /// <summary/>
    public static bool IsVisibleShopDataReady
    {
        get
        {
            var inst = Inst;
            // False when there is no manager, ShopDatas is null, or InitializeStoreData has not
            // yet finished waiting.
            return inst != null && inst.HasData && inst.VisibleDataReady;
        }
    }

    /// <summary/>
    public static bool IsAllShopDataReady
    {
        get
        {
            var inst = Inst;
            return inst != null && inst.HasData && inst.AllDataReady;
        }
    }

    /// <summary/>
    public bool HasData
    {
        get { return ShopDatas != null; }
    }

    /// <summary/>
    public bool AllDataReady { get; protected set; }

    /// <summary/>
    public bool VisibleDataReady { get; protected set; }

    /// <summary/>
    public bool IsSaleRunning { get; protected set; }

    /// <summary/>
    public void InitShopData()
    {
        // Reset before the null check, so IsSaleRunning ends false when there is no catalogue and
        // otherwise reflects only the current ShopDatas.
        IsSaleRunning = false;
        if (ShopDatas == null) { return; }

        InitShopDataTabs();

        // A previous wait is stopped so two coroutines never set the ready flags; the coroutine
        // runs on GWGameState, not on this component.
        if (initStoreDataCoroutine != null)
        {
            GWGameState.Inst.StopCoroutine(initStoreDataCoroutine);
            initStoreDataCoroutine = null;
        }
        initStoreDataCoroutine = GWGameState.Inst.StartCoroutine(InitializeStoreData());

        // One pass both raises IsSaleRunning if any entry is on sale and collects the cash-priced
        // entries for the IAP manager.
        List<GWShopData> cashProducts = new List<GWShopData>();
        for (int i = 0; i < ShopDatas.Length; i++)
        {
            var shopData = ShopDatas[i];
            if (shopData.IsOnSale) { IsSaleRunning = true; }

            if (shopData.GetCostType() == GWShopData.CostTypes.Cash)
            {
                cashProducts.Add(shopData);
            }
        }

        // With no cash products the IAP manager is not initialised and no purchase callback is
        // added, though the readiness coroutine still runs.
        if (cashProducts.Count <= 0) { return; }

        PurchasableItem[] purchasableItems = new PurchasableItem[cashProducts.Count];
        for (int i = 0; i < cashProducts.Count; i++)
        {
            purchasableItems[i] = ShopDataConverters.ConvertShopDataToPurchasableItem(cashProducts[i]);
        }

        IAPManager iapManager = PlatformManager.Inst.IAPManager;
        if (iapManager != null)
        {
            // The callback is added on every InitShopData call that reaches this point.
            iapManager.Init(purchasableItems);
            iapManager.AddOnPurchaseCompleteCallback(OnPurchaseComplete);
        }
    }

    /// <summary/>
    protected IEnumerator InitializeStoreData()
    {
        // Cleared first so PurchaseItemWithCash refuses cash purchases until the wait below ends.
        VisibleDataReady = false;
        AllDataReady = false;
        float timer = 0f;
        yield return HelperFunctions.waitForEndOfFrame;

        IAPManager iapManager = IAPManager.Inst;
        if (iapManager != null)
        {
            // Polls once per frame, adding Time.deltaTime, and gives up after
            // DURATION_BEFORE_TIMEOUT seconds; with no IAP manager the loop is skipped and data is
            // flagged ready after one frame.
            while (!iapManager.IsInitialised)
            {
                yield return null;

                timer += Time.deltaTime;
                if (timer >= URLRequestManager.DURATION_BEFORE_TIMEOUT)
                {
                    break;
                }
            }
        }

        // Both flags are raised together whether initialisation succeeded or timed out.
        VisibleDataReady = true;
        AllDataReady = true;
        initStoreDataCoroutine = null;
    }

    /// <summary/>
    public GWShopData GetShopData(string referenceName)
    {
        if (ShopDatas == null) { return null; }

        // Ignores spaces and case on both sides, so "Gem Pack" matches "gempack"; the first match
        // in array order is returned.
        return Array.Find(ShopDatas, e => e.ReferenceName.Replace(" ", string.Empty).ToLower() == referenceName.Replace(" ", string.Empty).ToLower());
    }

    /// <summary/>
    public GWShopData GetShopDataFromOfferId(int offerId, bool checkAssociated = false)
    {
        // An offerId of zero or below counts as no offer; null entries are skipped and the first
        // entry in array order that matches either OfferId or, when checkAssociated is set,
        // AssociatedOfferId wins.
        if (ShopDatas == null || offerId <= 0) { return null; }

        for (int i = 0; i < ShopDatas.Length; i++)
        {
            GWShopData shopData = ShopDatas[i];
            if (shopData != null)
            {
                if (shopData.OfferId == offerId
                    || (checkAssociated && shopData.AssociatedOfferId == offerId))
                {
                    return shopData;
                }
            }
        }

        return null;
    }

    /// <summary/>
    public GWShopData GetShopDataFromCode(string code)
    {
        if (ShopDatas == null || string.IsNullOrEmpty(code)) { return null; }

        for (int i = 0; i < ShopDatas.Length; i++)
        {
            GWShopData shopData = ShopDatas[i];
            // Entries with an empty Code are skipped; the first entry in array order that passes
            // ContainsCaseInsenitive with a culture-aware ignore-case comparison is returned.
            if (!string.IsNullOrEmpty(shopData.Code) && shopData.Code.ContainsCaseInsenitive(code, StringComparison.CurrentCultureIgnoreCase))
            {
                return shopData;
            }
        }

        return null;
    }

    /// <summary/>
    public GWShopData GetBundleData(string bundleType)
    {
        // Exact, case-sensitive match on BundleType; first match wins.
        return Array.Find(ShopDatas, e => e.BundleType == bundleType);
    }

    /// <summary/>
    public GWShopData[] GetShopDataForTab(GWShopData.Tabs tab)
    {
        return GetShopDataForTab((int)tab);
    }

    /// <summary/>
    public GWShopData[] GetShopDataForTab(int tab)
    {
        // A missing tab, including before InitShopDataTabs has run, logs and returns a new empty
        // array rather than null.
        if (SortedTabShopData == null || !SortedTabShopData.ContainsKey(tab))
        {
            if (SortedTabShopData == null)
            {
                Debug.Log("No sorted tab shop data!");
            }
            else
            {
                Debug.Log("No sorted tab shop data for tab: " + tab);
            }
            return new GWShopData[0];
        }

        // Returns the cached array itself, so a caller that reorders it changes what later calls
        // see.
        return SortedTabShopData[tab];
    }


    /// <summary/>
    protected void InitShopDataTabs()
    {
        if (ShopDatas == null) { return; }

        // Read on every init, so a change to the feature takes effect on the next InitShopData.
        costItemMultiplier = GWGameState.Inst.Features.Reverse_Shop_Items ? -1 : 1;

        // Rebuilt from scratch so entries removed from ShopDatas do not linger in a tab.
        SortedTabShopData.Clear();
        Dictionary<int, List<GWShopData>> tabShopData = new Dictionary<int, List<GWShopData>>(10);
        for (int i = 0; i < ShopDatas.Length; i++)
        {
            GWShopData shopData = ShopDatas[i];
            int tab = (int)shopData.Tab;

            // Each tab gets its own bucket, filled in ShopDatas order before sorting.
            if (!tabShopData.ContainsKey(tab)) { tabShopData.Add(tab, new List<GWShopData>(15)); }

            tabShopData[tab].Add(shopData);
        }

        foreach (KeyValuePair<int, List<GWShopData>> item in tabShopData)
        {
            List<GWShopData> items = item.Value;
            // List.Sort is not stable, so entries equal on every key, including localized name,
            // may come out in any order.
            items.Sort(ShopDataSort);

            GWShopData[] sortedTabData = items.ToArray();
            SortedTabShopData.Add(item.Key, sortedTabData);
        }
    }

    /// <summary/>
    public static int ShopDataSort(GWShopData a, GWShopData b)
    {
        // tab / category
        int val = a.Tab.CompareTo(b.Tab);
        // Always zero within one tab bucket, but keeps the comparer usable on mixed lists.
        if (val != 0) { return val; }

        // subscriptions always at top
        val = (!a.IsSubscription).CompareTo(!b.IsSubscription);
        // Negating puts subscriptions first: a subscription yields false, and false sorts before
        // true.
        if (val != 0) { return val; }

        // show time limited offers before non-time limited ones
        val = b.IsLimitedTime.CompareTo(a.IsLimitedTime);
        // Comparing b to a sorts true before false, so limited-time offers lead.
        if (val != 0) { return val; }

        // bundles before individual reward types
        val = b.IsBundle.CompareTo(a.IsBundle);
        if (val != 0) { return val; }

        // group by reward type (so Gems and Glory stay together)
        val = a.RewardType.CompareTo(b.RewardType);
        // Ordered by the RewardType enum's own ordering.
        if (val != 0) { return val; }

        // cost ascending for packages with same reward type
        val = a.GetCost().CompareTo(b.GetCost()) * costItemMultiplier;
        // For costs 100 and 500 this gives -1, so 100 comes first; with the multiplier at -1 it
        // gives 1 and 500 comes first.
        if (val != 0) { return val; }

        // otherwise sort by localized name (for things like packs and goo powers that share reward type and cost)
        return LocalizationMgr.Inst.GetEntry(a.Name).CompareTo(LocalizationMgr.Inst.GetEntry(b.Name));
    }

    /// <summary/>
    public GWSubscription GetSubscription(string code)
    {
        // Returns null when there are no subscriptions; otherwise the first subscription whose
        // Code is a substring of the given code, so "AB1" matches Code "AB".
        if (Subscriptions == null || Subscriptions.Length == 0) { return null; }

        return Array.Find(Subscriptions, e => code.Contains(e.Code));
    }

    /// <summary/>
    public void MergeShopDataChanges(GWShopData[] newShopData)
    {
        // Only BonusVIPAmount and Reward are copied onto entries found through GetShopData's
        // space- and case-insensitive name match; unknown items are dropped and tabs are not
        // re-sorted.
        foreach (GWShopData newShopItem in newShopData)
        {
            if (newShopItem == null) { continue; }

            GWShopData existingItem = GetShopData(newShopItem.ReferenceName);
            if (existingItem != null)
            {
                // bonus vip amounts
                existingItem.BonusVIPAmount = newShopItem.BonusVIPAmount;

                // reward amounts
                existingItem.Reward = newShopItem.Reward;
            }
        }
    }

    /// <summary/>
    public void MergeShopDataChanges(GWSubscription[] newShopData)
    {
        // A null array or one holding exactly one subscription is replaced wholesale; otherwise
        // fields are copied onto matches found by GetSubscription and unmatched new items are
        // dropped.
        if (Subscriptions == null || Subscriptions.Length == 1)
        {
            Subscriptions = newShopData;
        }
        else
        {
            foreach (GWSubscription newItem in newShopData)
            {
                if (newItem == null) { continue; }

                GWSubscription oldItem = GetSubscription(newItem.Code);
                if (oldItem != null)
                {
                    oldItem.Amount = newItem.Amount;
                    oldItem.Code = newItem.Code;
                    oldItem.DaysLeft = newItem.DaysLeft;
                    oldItem.RewardType = newItem.RewardType;
                }
            }
        }

        // ClearSubscription is called on every subscription-reward shop entry whichever branch ran
        // above.
        foreach (GWShopData shopData in ShopDatas)
        {
            if (shopData.GetRewardType() == GWShopData.RewardTypes.Subscription)
            {
                shopData.ClearSubscription();
            }
        }
    }

    /// <summary/>
    public void OnPurchaseComplete(IAPManager.IAPResult result, PurchasedItem purchasedItem)
    {
        // Any result other than Success is ignored.
        if (result != IAPManager.IAPResult.Success)
        {
            return;
        }

        // One platform purchase may map to several shop entries, granted in order below.
        List<GWShopData> purchasedStoreData = ShopDataConverters.GetShopDataFromPurchasedItem(purchasedItem);
        if (purchasedStoreData == null) { return; }

        PurchaseItemsOneAtATime(purchasedStoreData);
    }

    /// <summary/>
    public Coroutine PurchaseItemsOneAtATime(List<GWShopData> purchasedStoreData)
    {
        // Runs on GWGameState; the returned Coroutine lets a caller yield until all grants finish.
        return GWGameState.Inst.StartCoroutine(PurchaseItemsOneAtATimeCoroutine(purchasedStoreData));
    }

    /// <summary/>
    private IEnumerator PurchaseItemsOneAtATimeCoroutine(List<GWShopData> purchasedStoreData)
    {
        for (int i = 0; i < purchasedStoreData.Count; i++)
        {
            // Each Purchase result is yielded before the next starts, so grants are sequential,
            // each with count 1 and no event data.
            yield return purchasedStoreData[i].Purchase("Shop", "PURCHASE", null, null, 1);
        }
    }

    /// <summary/>
    public void SetPCMobLimitData(Dictionary<string, int>[] limitData)
    {
        // Always replaced with a new list, so null input leaves PCMobLimits empty rather than
        // stale.
        PCMobLimits = new List<GWPCMobLimitData>();
        if (limitData == null) { return; }

        for (int i = 0; i < limitData.Length; i++)
        {
            Dictionary<string, int> limit = limitData[i];
            if (limit == null) { continue; }

            foreach (KeyValuePair<string, int> code in limit)
            {
                // Each key is resolved by GetShopDataFromCode and unknown codes are skipped; the
                // stored Code is the shop entry's own Code, not the key, and the value is the
                // purchased quantity.
                GWShopData shopData = GetShopDataFromCode(code.Key);
                if (shopData == null) { continue; }

                GWPCMobLimitData pcMobLimit = new GWPCMobLimitData();
                pcMobLimit.Code = shopData.Code;
                pcMobLimit.PurchasedQuantity = code.Value;

                PCMobLimits.Add(pcMobLimit);
            }
        }
    }

    /// <summary>
    /// Open the Store
    /// </summary>
    public static void OpenStore()
    {
    }

    /// <summary/>
    public static void CloseStore(bool getEntitlements = false)
    {
    }

    /// <summary/>
    public static void ShowEmptyStoreMessage(MessageDialog.Delegate onErrorDelegate = null)
    {
    }

    /// <summary/>
    public static void PurchaseItem(GWShopData shopData, Action<bool> purchaseStartedCallback = null, bool showInGamePurchaseWarning = false, string transactorID = "Shop", string transactionType = "PURCHASE", Port.GenericObject pEventData = null, int count = 1)
    {
        // A null item shows an error dialog and never invokes purchaseStartedCallback.
        if (shopData == null)
        {
            MessageDialog.ShowMessage("[ERROR]", "[SHOP_PURHCASE_ERROR]", "[OK]");
            return;
        }

        if (shopData.GetCostType() == GWShopData.CostTypes.Cash)
        {
            PurchaseItemWithCash(shopData, purchaseStartedCallback);
        }
        else
        {
            if (showInGamePurchaseWarning)
            {
                PurchaseItemWithIngameCurrencyWithWarning(shopData, purchaseStartedCallback, transactorID, transactionType, pEventData, count);
            }
            else
            {
                PurchaseItemWithIngameCurrency(shopData, purchaseStartedCallback, transactorID, transactionType, pEventData, count);
            }
        }
    }

    /// <summary/>
    protected static void PurchaseItemWithIngameCurrencyWithWarning(GWShopData shopData, Action<bool> purchaseStartedCallback, string transactorID = "Shop", string transactionType = "PURCHASE", Port.GenericObject pEventData = null, int count = 1)
    {
        if (shopData == null) { return; }

        // The total shown is Cost times count, so Cost 50 with count 3 displays 150; the singular
        // or plural text key is picked by count.
        string messageText = count > 1 ? "[SHOP_PURCHASE_MULTIPLE_IN_GAME_CURRENCY]" : "[SHOP_PURCHASE_IN_GAME_CURRENCY]";
        string messageBody = LocalizationMgr.GetText(messageText, 
            LocalizationMgr.GetText(shopData.TitleId), 
            HelperFunctions.LocalizeInt(shopData.Cost * count), 
            LocalizationMgr.GetText(GetCostTypeString(shopData.GetCostType())),
            HelperFunctions.LocalizeInt(count));

        MessageDialog.ShowMessage("[PURCHASE]", messageBody, "[NO_THANKS]", "[CONFIRM]", (results) =>
        {
            // Result 1 continues to the real purchase; any other result reports false to the
            // callback.
            if (results == 1)
            {
                PurchaseItemWithIngameCurrency(shopData, purchaseStartedCallback, transactorID, transactionType, pEventData, count);
            }
            else if (purchaseStartedCallback != null)
            {
                purchaseStartedCallback(false);
            }
        });
    }

    /// <summary/>
    protected static void PurchaseItemWithIngameCurrency(GWShopData shopData, Action<bool> purchaseStartedCallback, string transactorID = "Shop", string transactionType = "PURCHASE", Port.GenericObject pEventData = null, int count = 1)
    {
        bool purchased = false;
        // Balance is checked against GetCost() times count: with cost 50, count 3 and 120 held,
        // 120 < 150 so the purchase is refused.
        if (GWGameState.Inst.UserData.GetCurrencyAmount(shopData.GetCostType()) < (shopData.GetCost() * count))
        {
            String currencyName = LocalizationMgr.Inst.GetEntry(GetCostTypeString(shopData.GetCostType()));
            String message = LocalizationMgr.GetText("[NOT_ENOUGH_RESOURCES]", currencyName);

            // Only a gem shortfall offers a second button, and result 1 opens the store on the
            // Gems tab.
            if (shopData.GetCostType() == GWShopData.CostTypes.Gems)
            {
                MessageDialog.ShowMessage(
                    "[CANNOT_PURCAHSE]",
                    message, "[OK]", "[GET_MORE_GEMS]",
                    (result) =>
                    {
                        if (result == 1)
                        {
                            GWMenuSuperSystem.Inst.LaunchStore(GWShopData.Tabs.Gems);
                        }
                    }
                );
            }
            else
            {
                MessageDialog.ShowMessage("[CANNOT_PURCAHSE]", message, "[OK]");
            }
        }
        else
        {
            purchased = true;
            shopData.Purchase(transactorID, transactionType, pEventData, null, count);
        }

        // Called right after the dialog is shown or Purchase is called, not when the dialog
        // closes; true only when Purchase was called.
        if (purchaseStartedCallback != null)
        {
            purchaseStartedCallback(purchased);
        }
    }

    /// <summary/>
    protected static void PurchaseItemWithCash(GWShopData shopData, Action<bool> purchaseStartedCallback)
    {
        if (shopData == null) { return; }

        bool purchased = false;
        // && binds tighter than ||, so visible items need VisibleDataReady and hidden items need
        // AllDataReady; both are set together in InitializeStoreData.
        if (shopData.Visible && GWShopDataMgr.IsVisibleShopDataReady == false || 
            shopData.Visible == false && GWShopDataMgr.IsAllShopDataReady == false)
        {
            MessageDialog.ShowMessage("[CANNOT_PURCAHSE]",
                "[SHOP_PURHCASE_ERROR]",
                "[OK]");
        }
        else
        {
            // purchased here means the cash request was handed off, not that payment finished.
            GWShopData.PurchaseProductWithCash(shopData);
            purchased = true;
        }

        if(purchaseStartedCallback != null)
        {
            purchaseStartedCallback(purchased);
        }
    }

    /// <summary/>
    public static string GetCostTypeString(GWShopData.CostTypes costType)
    {
        // Only Gems and Glory have a localization key; any other cost type yields an empty string.
        switch (costType)
        {
            case GWShopData.CostTypes.Gems:
                return "[GEMS]";
            case GWShopData.CostTypes.Glory:
                return "[GLORY]";
            default:
                return string.Empty;
        }
    }

    /// <summary/>
    public GWShopData[] GetAllShopDataForRewardType(GWShopData.RewardTypes rewardType)
    {
        List<GWShopData> shopDatas = new List<GWShopData>();
        GWShopData shopData;
        for (int i = 0; i < ShopDatas.Length; i++)
        {
            shopData = ShopDatas[i];

            // Entries are skipped when invalid, at their purchase limit, without a cost string, or
            // whose focus reward type differs.
            if (!shopData.IsValid) { continue; }
            if (shopData.HasReachedPurchaseLimit()) { continue; }
            if (string.IsNullOrEmpty(shopData.GetCostString())) { continue; }
            if (ShopListEntry.GetFocusRewardType(shopData) != rewardType) { continue; }

            // Cash-priced entries are only listed once visible data is ready; in-game currency
            // entries are listed at any time.
            if (IsVisibleShopDataReady || shopData.GetCostType() != GWShopData.CostTypes.Cash)
            {
                shopDatas.Add(ShopDatas[i]);
            }
        }

        return shopDatas.ToArray();
    }

}
