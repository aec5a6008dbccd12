/*
 * Sends a completed store purchase to the server function complete_purchase and applies the reply
 * to game and shop state. DoRequest or DoRequestLocal copies the shop item's reference name,
 * count, cost, currency, order id and receipt into fields and then calls Load. SetupRequestData
 * turns those fields into the request payload and records whether the user had purchased before.
 * OnLoadFinished updates user, guild, unlock, shop, subscription, growth-pack and limit data,
 * clears OrderId, and sends Adjust events for a first purchase and, when a transaction id comes
 * back, for revenue.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class GWDoItemPurchaseLoader : GWParseLoader<GWDoItemPurchaseLoader.Data>
{
    public override string FunctionName
    {
        get { return "complete_purchase"; }
    }

    public string ReferenceName;
    public string OrderId;
    public string Receipt;
    public int PurchaseCount = 1;
    public double Cost;
    public string Currency;

    /// <summary>
    /// Holds the data argument given to DoRequestLocal, which goes into the payload as it is.
    /// </summary>
    private object PlatformData;
    /// <summary>
    /// Recorded while the request is built; OnLoadFinished compares it with HasPurchased after
    /// SetUserData to tell whether this purchase was the first.
    /// </summary>
    private bool hasPurchasedBefore;

    protected override void SetupRequestData(Port.GenericObject pData)
    {
        bool publisherAccount = false;
        // The request is flagged as a publisher account when the app identifier contains a fixed
        // substring.
        if (Application.identifier.Contains("ixtetec")) publisherAccount = true;

        int platform = (int)GoWApplication.PLATFORM;

        pData.Set("Platform", (int)platform);
        pData.Set("Env", (int)GoWApplication.EnvironmentID);
        pData.Set("PublisherAccount", publisherAccount);
        pData.Set("ReferenceName", ReferenceName);
        pData.Set("HeroData", new ParseRequestHeroData());
        pData.Set("PlatformData", PlatformData);
        pData.Set("PurchaseCount", PurchaseCount);

        // Receipt is left out of the payload when it is null or empty.
        if (!string.IsNullOrEmpty(Receipt))
        {
            pData.Set("Receipt", Receipt);
        }

        hasPurchasedBefore = GWGameState.Inst.UserData.HasPurchased;
    }

    protected override IEnumerator OnLoadFinished(GWDoItemPurchaseLoader.Data loadResult)
    {
        if (loadResult.result.GuildData != null)
            GWGameState.Inst.GuildData.SealsWeekly = loadResult.result.GuildData.SealsWeekly;

        // User data must be set before the first-purchase check below, which reads HasPurchased
        // from it.
        yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);

        GWGameState.Inst.PushUnlockData(loadResult.result.UnlockData);

        if (loadResult.result.UpdatedRewardsData != null)
        {
            GWShopDataMgr.Inst.MergeShopDataChanges(loadResult.result.UpdatedRewardsData);
        }

        if (loadResult.result.SubscriptionData != null)
        {
            GWShopDataMgr.Inst.Subscriptions = loadResult.result.SubscriptionData;

            // Subscriptions can change their behaviors after they are purchased. Reset everything to ensure they refresh.
            if (GWShopDataMgr.Inst != null && GWShopDataMgr.Inst.ShopDatas != null)
            {
                for (int i = 0; i < GWShopDataMgr.Inst.ShopDatas.Length; i++)
                {
                    if (GWShopDataMgr.Inst.ShopDatas[i] != null)
                        GWShopDataMgr.Inst.ShopDatas[i].ClearSubscription();
                }
            }
        }

        if (loadResult.result.GrowthPacks != null)
        {
            GWGameState.Inst.GrowthPacks = loadResult.result.GrowthPacks;
        }

        if (loadResult.result.LimitData != null)
        {
            GWShopDataMgr.Inst.SetPCMobLimitData(loadResult.result.LimitData);
        }

        // OrderId is cleared once the reply is applied; DoRequestLocal sets it again only when the
        // shop item carries one.
        OrderId = null;

        if (!hasPurchasedBefore && GWGameState.Inst.UserData.HasPurchased)
        {
            com.adjust.sdk.Adjust.SendEvent(com.adjust.sdk.Adjust.AdjustTrackingEvents.first_purchase);
        }

        // A revenue event needs a non-empty transaction id; Cost and Currency are the values
        // DoRequestLocal stored for this purchase.
        if (loadResult.result.TransactionId != null && loadResult.result.TransactionId != string.Empty)
        {
            com.adjust.sdk.Adjust.SendEvent(com.adjust.sdk.Adjust.AdjustTrackingEvents.revenue, Cost, Currency, loadResult.result.TransactionId);
        }
    }

    public static GWDoItemPurchaseLoader Inst
    {
        // Finds the registered loader of this type in GWLoaderMgr's list; List.Find yields null
        // when none is registered.
        get { return (GWDoItemPurchaseLoader)GWLoaderMgr.Inst.Loaders.Find(el => el is GWDoItemPurchaseLoader); }
    }

    public Coroutine DoRequestLocal(GWShopData shopData, object data = null, int purchaseCount = 1)
    {
        // A null shop item returns null before any field is changed or any load is started.
        if (shopData == null)
            return null;
            
        this.ReferenceName = shopData.ReferenceName;
        this.PurchaseCount = purchaseCount;
        // The cost is divided by 100 for the revenue event, so 499 becomes 4.99.
        this.Cost = shopData.GetRealCashCost() / 100.0;
        this.Currency = shopData.StoreCurrencyType;

        // OrderID and Receipt replace the stored values only when the shop item has them;
        // otherwise the earlier values stay.
        if (!string.IsNullOrEmpty(shopData.OrderID))
        {
            OrderId = shopData.OrderID;
        }

        if (!string.IsNullOrEmpty(shopData.Receipt))
        {
            this.Receipt = shopData.Receipt;
        }

        PlatformData = data;

        return Load();
    }

    public static Coroutine DoRequest(GWShopData shopData)
    {
        // Uses no platform data and a purchase count of 1.
        return Inst.DoRequestLocal(shopData);
    }

    public class Data
    {
        public string error;
        public Result result;
    }
    
    public class Result
    {
        public object NewHeroData;
        public GuildData GuildData;
        public UnlockData[] UnlockData;
        public SimpleReward[] SimpleRewardArray;
        public GWShopData[] UpdatedRewardsData;
        public GWSubscription[] SubscriptionData;
        public GWGrowthPack[] GrowthPacks;
        public Dictionary<string, int>[] LimitData;
        public string TransactionId;
    }
}
