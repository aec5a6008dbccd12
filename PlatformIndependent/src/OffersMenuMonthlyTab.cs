/*
 * Builds the monthly subscription tab from the shop item named by the
 * Offer_Menu_Monthly_Bundle_Code feature setting, and hides the tab when that item is missing or
 * invalid. Init fills the heading, discount, VIP, price and tax labels, shows the daily bonuses
 * and day limit, and assigns the offer's reward groups to the resource card displays. It disables
 * the purchase button when a subscription is active or the purchase limit is reached. GetDaysLeft,
 * which also decides ownership, reads the item's own subscription or falls back to the player's
 * subscription list.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class OffersMenuMonthlyTab : OffersMenuBaseTab
{
    public OffersMenuResourceCardDisplay[] RewardDisplays;

    public UITexture FeatureImage;
    public UITexture Background;
    public UILabel Heading;
    public UILabel GoldIncrease;
    public UILabel SoulsIncrease;
    public UILabel XPIncrease;
    public UILabel IncreaseHelp;

    public GWButton PurchaseButton;

    public GWSizer ResourceSizer;

    public UILabel HelpText;

    public UISprite DiscountBanner;
    public UILabel DiscountValue;
    public UILabel DiscountPercent;
    public UILabel VIPPoints;
    public UITexture VIPIcon;
    public UILabel HasPurchasedText;
    public UILabel TaxMessageText;

    public bool CanPurchase { get; protected set; }

    protected GWShopData shopData;

    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);

        string offerCode = GWGameState.Inst.Features.Offer_Menu_Monthly_Bundle_Code;
        shopData = GWShopDataMgr.Inst.GetShopDataFromCode(offerCode);

        if (shopData == null || !shopData.IsValid)
        {
            EnableTabVisibility(false);
            return;
        }

        GWShopBundle[] bundleArray = shopData.BundleData;

        GWShopBundle subShopBundleData = null;
        // Walking backwards and overwriting keeps the Subscriptions bundle with the lowest index.
        for (int i = bundleArray.Length - 1; i >= 0; --i)
        {
            if (bundleArray[i].RewardType == (int)GWShopData.RewardTypes.Subscriptions)
                subShopBundleData = bundleArray[i];
        }

        HasPurchasedText.text = string.Empty;
        Heading.text = string.Empty;
        DiscountBanner.gameObject.SetActive(false);
        VIPPoints.text = string.Empty;
        IconTextureHelper.SetTextureFromType(RewardType.VIPPoints, 0, VIPIcon);

        CanPurchase = !shopData.HasReachedPurchaseLimit();


        Heading.TextId(shopData.TitleId);
        DiscountBanner.gameObject.SetActive(shopData.HasDiscount());
        DiscountPercent.TextId("[DISCOUNT]", shopData.Discount);
        DiscountValue.TextId("[DISCOUNT_VALUE]", shopData.GetCostWithoutDiscountString(0));
        VIPPoints.TextId("[VIP_POINTS_AMOUNT]", shopData.VIPPoints);
        PurchaseButton.Label.TextId(shopData.GetCostString());
        TaxMessageText.TextId(shopData.TaxMessage);

        bool ownsSubscription = OwnsSubscription();

        // With 12 days left the label shows "[DAYS_LEFT_OF_SUBSCRIPTION]" with 12. At the purchase
        // limit with no days left it shows "[PURCHASED]".
        if (ownsSubscription || !CanPurchase)
        {
            int daysLeft = GetDaysLeft();
            HasPurchasedText.TextId(daysLeft > 0 ? "[DAYS_LEFT_OF_SUBSCRIPTION]" : "[PURCHASED]", daysLeft);

            PurchaseButton.Background.atlas = null;
            PurchaseButton.Label.gameObject.SetActive(false);
            PurchaseButton.Disabled = true;
        }

        // Defaults to 28 days unless a Subscriptions bundle supplies its Reward as the limit. Both
        // help texts use this value.
        int subDayLimit = 28;
        if (subShopBundleData != null) subDayLimit = subShopBundleData.Reward;
        HelpText.TextId("[LIMIT_DAYS_HELP]", 1, subDayLimit);
        IncreaseHelp.TextId("[RING_OF_WONDER_HELP]", subDayLimit);

        CostumeBonuses dayAmount = GWGameState.Inst.EconomyModel.RingOfWonderDayBonusAmount;
        // A missing day bonus is replaced by a new CostumeBonuses, so the three labels can still
        // be filled.
        dayAmount = dayAmount != null ? dayAmount : new CostumeBonuses();
        GoldIncrease.TextId("[COSTUME_GOLD_BONUS]", dayAmount.BonusGold);
        SoulsIncrease.TextId("[COSTUME_SOUL_BONUS]", dayAmount.BonusSouls);
        XPIncrease.TextId("[COSTUME_XP_BONUS]", dayAmount.BonusXP);

        BundleOfferData offerData = new BundleOfferData(shopData);

        IconTextureHelper.SetTextureFromType(RewardType.SubscriptionRingOfWonder, 0, FeatureImage);
        SetBackground(HelperFunctions.GetBackgroundTextureFilePath("AlchemyLab"), "AlchemyLab");

        // HasLoaded is set only inside this block, so an offer with no reward groups leaves it
        // false.
        if (offerData.OfferRewards != null)
        {
            List<BaseOfferData.OfferRewardData> rewardsArray = new List<BaseOfferData.OfferRewardData>(offerData.OfferRewards);
            List<OffersMenuResourceCardDisplay> displaysToFill = new List<OffersMenuResourceCardDisplay>(RewardDisplays);

            // First pass: each group goes to the first free display whose PreferredType matches
            // its first bundle's type. Groups are taken from the end so RemoveAt(i) cannot shift
            // an unvisited entry, and groups with no bundles are skipped.
            for (int i = rewardsArray.Count - 1; i >= 0; --i)
            {
                if (displaysToFill.Count <= 0)
                    break;

                if (rewardsArray[i].Rewards == null || rewardsArray[i].Rewards.Length < 1)
                    continue;

                GWShopBundle shopBundle = rewardsArray[i].Rewards[0];
                RewardTypeConverters.RewardTypeContainer reward = RewardTypeConverters.ConvertRewardTypesToRewardType(shopBundle.GetRewardType(), shopBundle.RewardData);

                for (int j = 0; j < displaysToFill.Count; ++j)
                {
                    if (displaysToFill[j].PreferredType != reward.RewardType)
                        continue;

                    displaysToFill[j].Init(reward, shopBundle.Reward);
                    displaysToFill.RemoveAt(j);
                    rewardsArray.RemoveAt(i);
                    break;
                }
            }

            // Second pass puts the unmatched groups into the remaining displays in list order,
            // ignoring PreferredType.
            for (int i = rewardsArray.Count - 1; i >= 0; --i)
            {
                if (displaysToFill.Count <= 0)
                    break;

                if (rewardsArray[i].Rewards == null || rewardsArray[i].Rewards.Length < 1)
                    continue;

                GWShopBundle shopBundle = rewardsArray[i].Rewards[0];
                RewardTypeConverters.RewardTypeContainer reward = RewardTypeConverters.ConvertRewardTypesToRewardType(shopBundle.GetRewardType(), shopBundle.RewardData);

                for(int j = 0; j < displaysToFill.Count; ++j)
                {
                    displaysToFill[j].Init(reward, shopBundle.Reward);
                    displaysToFill.RemoveAt(j);
                    rewardsArray.RemoveAt(i);
                    break;
                }
            }

            // Displays left without a reward are hidden; three displays and two groups leave one
            // hidden.
            for (int i = 0; i < displaysToFill.Count; ++i)
                displaysToFill[i].gameObject.SetActive(false);

            HasLoaded = true;
        }

        EventDelegate.Set(PurchaseButton.OnClick, delegate ()
        {
            if (!CanPurchase)
                return;

            // OnPurchaseStart is passed to the purchase call as its callback.
            GWShopDataMgr.PurchaseItem(shopData, OnPurchaseStart);
        });

        ResourceSizer.ForceRefresh();
    }

    public bool OwnsSubscription()
    {
        return GetDaysLeft() > 0;
    }

    /// <summary>
    /// Unlike BaseOfferData.GetDaysLeft, a missing owned subscription falls back to the last entry
    /// in GWShopDataMgr.Inst.Subscriptions whose Code equals RingOfWonderSubCode. Returns 0 when
    /// none is found.
    /// </summary>
    public int GetDaysLeft()
    {
        int daysLeft = 0;

        if (shopData != null)
        {
            GWSubscription sub = shopData.OwnedSubscription;
            if (sub == null)
            {
                GWSubscription[] subs = GWShopDataMgr.Inst.Subscriptions;
                if (subs != null)
                {
                    for (int i = 0; i < subs.Length; ++i)
                    {
                        if (subs[i].Code == GWGameState.Inst.EconomyModel.RingOfWonderSubCode)
                            sub = subs[i];
                    }
                }
            }

            if (sub != null)
                daysLeft = sub.DaysLeft;
        }

        return daysLeft;
    }

    /// <summary>
    /// Refreshes the resource layout each time the tab is enabled.
    /// </summary>
    protected void OnEnable()
    {
        ResourceSizer.ForceRefresh();
    }

    public Coroutine SetBackground(string fileName, string fileBase)
    {
        return HelperFunctions.SetTextureAndOffset(Background, fileName, fileBase, 0.0f, 0.3f);
    }
}
