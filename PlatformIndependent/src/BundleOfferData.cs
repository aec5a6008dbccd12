/*
 * Builds a store-bundle offer from a GWShopData record by turning each bundle entry, a
 * subscription, or a single reward into OfferRewardData entries, each with a display name. The
 * constructor depends on the base constructor having set dataSet and ShopData. When dataSet is
 * false it returns early and skips all of its own setup. The properties then read expiry, discount
 * and the pre-discount price from ShopData. CanPurchaseMultiple decides from the cost type, the
 * subscription flag, the purchase limit and the reward kinds whether more than one unit may be
 * bought.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Public data for offers consisting of more than one internal item, sold as a unit. 
/// Primary example. Starter Pack when player doesn't already have gold spinner.
/// </summary>
public class BundleOfferData : BaseOfferData
{
    public BundleOfferData(GWShopData shopData)
        : base(shopData)
    {
        // When the base rejected the shop data, Type, OfferRewards, Heading, HasPurchased and
        // FocalReward keep whatever values they had before this constructor ran.
        if (!dataSet) return;
        Type = OfferType.StoreBundle;
        OfferRewards = new List<OfferRewardData>();
        Heading = ShopData.TitleId;
        HasPurchased = ShopData.HasReachedPurchaseLimit();
        FocalReward = ShopListEntry.GetFocusRewardType(ShopData);
        //Determine ordering of rewards and names for rewards
        if (ShopData.BundleData != null)
        {
            // Each bundle entry becomes its own OfferRewardData wrapping a one-element array, so
            // the rewards keep the order of BundleData.
            for (int i = 0; i < ShopData.BundleData.Length; i++)
            {
                // build an array like {ShopData.BundleData[i]}
                GWShopBundle[] rewardBundles = new GWShopBundle[1];
                rewardBundles[0] = ShopData.BundleData[i];

                string name = GetTitleFromBundle(rewardBundles[0], false);
                OfferRewards.Add(new OfferRewardData(name, rewardBundles));
            }
        }
        else
        {//For single reward bundles
            if (ShopData.IsSubscription)
            {
                GWShopBundle[] subBundles = new GWShopBundle[1];
                // A subscription is wrapped in a bundle built from Reward, 0 and SubString cast to
                // int. It is the only path that passes true to GetTitleFromBundle.
                subBundles[0] = new GWShopBundle(ShopData.Reward, 0, (int)ShopData.SubString);
                string name = BaseOfferData.GetTitleFromBundle(subBundles[0], true);
                OfferRewards.Add(new OfferRewardData(name, subBundles));
            }
            else
            {
                GWShopBundle[] bundles = new GWShopBundle[1]; // bundles length 1
                GWShopData.RewardTypes rewardType = shopData.GetRewardType();
                int p1 = 0;
                // By default the reward value becomes the first GWShopBundle argument and the
                // second argument stays 0.
                int p2 = shopData.Reward;
                switch (rewardType)
                {
                    case GWShopData.RewardTypes.Skin:
                    case GWShopData.RewardTypes.Weapon:
                    case GWShopData.RewardTypes.Troop:
                    case GWShopData.RewardTypes.Race:
                        // For skin, weapon, troop and race rewards the values swap. A skin with
                        // Reward 42 gives GWShopBundle(1, 42, RewardType), while any other reward
                        // of 42 gives GWShopBundle(42, 0, RewardType).
                        p2 = 1;
                        p1 = shopData.Reward;

                        break;
                    default:
                        // do nothing
                        break;
                }
                bundles[0] = new GWShopBundle(p2, p1, ShopData.RewardType);
                string name = BaseOfferData.GetTitleFromBundle(bundles[0], false);

                OfferRewards.Add(new OfferRewardData(name, bundles));
            }
        }
    }

    public DateTime ExpireTime
    {
        // Returns default(DateTime) when there is no shop data.
        get { return ShopData != null ? ShopData.EndTime : default(DateTime); }
    }

    public int Discount
    {
        get { return ShopData != null ? ShopData.Discount : 0; }
    }

    public GWShopData.RewardTypes FocalReward { get; protected set; }

    public bool HasDiscount()
    {
        return Discount > 0;
    }

    public string GetPriceWithoutDiscount(int decimalPlaces = 2)
    {
        // When Discount is 0, including when there is no shop data, this returns an empty string
        // without touching ShopData.
        return HasDiscount() ? ShopData.GetCostWithoutDiscountString(decimalPlaces) : string.Empty;
    }

    public bool CanPurchaseMultiple()
    {
        // The branches are checked in order and only the first one that matches is applied.
        // Bux-cost offers and subscriptions never allow multiple purchases.
        bool allowMultiplePurchases = true;

        if (ShopData.GetCostType() == GWShopData.CostTypes.Bux)
        {
            allowMultiplePurchases = false;
        }
        else if (ShopData.IsSubscription)
        {
            allowMultiplePurchases = false;
        }
        else if (ShopData.Limit > 1 && ShopData.GetPurchasedQuantity() >= ShopData.Limit - 1)
        {
            // This rule applies only when Limit is above 1 and at most one purchase remains. With
            // Limit 5 and 4 bought, 4 >= 4 turns multiples off; with 3 bought they stay allowed.
            allowMultiplePurchases = false;
        }
        else if (ShopData.IsBundle)
        {
            foreach (GWShopBundle bundle in ShopData.BundleData)
            {
                
                // Any single skin, weapon, race or troop entry blocks multiples. GrowthPack is not
                // in this list, unlike the single-reward branch below.
                if (bundle.RewardType == (int)GWShopData.RewardTypes.Skin || bundle.RewardType == (int)GWShopData.RewardTypes.Weapon || bundle.RewardType == (int)GWShopData.RewardTypes.Race || bundle.RewardType == (int)GWShopData.RewardTypes.Troop)
                {
                    allowMultiplePurchases = false;
                }
            }
        }
        else
        {
            GWShopData.RewardTypes rewardType = ShopData.GetRewardType();

            // For a single reward, GrowthPack also blocks multiple purchases.
            if (rewardType == GWShopData.RewardTypes.Skin ||
                rewardType == GWShopData.RewardTypes.Weapon ||
                rewardType == GWShopData.RewardTypes.Troop ||
                rewardType == GWShopData.RewardTypes.GrowthPack ||
                rewardType == GWShopData.RewardTypes.Race)
            {
                allowMultiplePurchases = false;
            }
        }
        return allowMultiplePurchases;
    }

}
