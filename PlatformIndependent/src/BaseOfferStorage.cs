/*
 * Builds the display data for one shop offer from a GWShopData: heading, subtitle, help-text keys,
 * price, discount, expiry, purchase state, validity and a list of reward rows. The first
 * constructor handles store bundles and makes one row per bundle entry. The second handles growth
 * packs and path to glory and expands PathToGloryGrowthPackData entries into rows. Both call
 * SetDataFromShopData first and stop early on null input, leaving the remaining fields at their
 * defaults. The other methods read this state to produce tooltip text, days left and
 * collected-reward counts, and the static helpers map a bundle's reward type to a localization
 * key.
 */
using System;
using System.Collections.Generic;
using Dalnorex.Utility;
using UnityEngine;

/// <summary>
/// One pack entry: growth packs read Level (above zero marks a level reward), path to glory reads
/// Day as the first day of the entry's range, and LootTables holds the rewards for the row or rows
/// it produces.
/// </summary>
public class PathToGloryGrowthPackData
{
	public int Level;
	public int Day;
	public LootTable[] LootTables;
}

public class BaseOfferStorage
{
    public BaseOfferStorage(GWShopData shopData)
    {
        // When shopData is null the short-circuit keeps ShopData from being read; with no
        // BundleData, OfferRewards stays null and IsValid stays false.
        if (!SetDataFromShopData(shopData) || ShopData.BundleData == null)
        {
            return;
        }

        //this is for the store's bundles
        OfferType = OfferItem.OfferType.StoreBundle;
        OfferRewards = new List<OfferRewardData>();
        Heading = ShopData.TitleId;

        HasPurchased = ShopData.HasReachedPurchaseLimit();

        // Each bundle entry gets its own row, wrapped in a one-element array and titled by reward
        // type, so a shop with a gems bundle and a gold bundle yields the rows "[GEMS]" and
        // "[GOLD]".
        for (int i = 0; i < ShopData.BundleData.Length; i++)
        {
            GWShopBundle[] shopRewards = new GWShopBundle[] { ShopData.BundleData[i] };
            string title = GetTitleFromBundle(shopRewards[0]);
            OfferRewards.Add(new OfferRewardData(title, shopRewards));
        }

        IsValid = ShopData.IsValid;
    }

    /// <summary>
    /// index becomes PackIndex, which goes into the heading key; ArrayPackIndex subtracts one from
    /// it to look up GWGameState.Inst.GrowthPacks, so pack 1 is array element 0.
    /// </summary>
    public BaseOfferStorage(GWShopData shopData, PathToGloryGrowthPackData[] packData, OfferItem.OfferType offerType, int index)
    {
        if (!SetDataFromShopData(shopData))
        {
            return;
        }

        //this is for growth packs and path to glory
        OfferType = offerType;

        PackIndex = index;

        GWUserData userData = GWGameState.Inst.UserData;
        // A null packData yields no reward rows, but the heading, help text and validity are still
        // set.
        int packDataLength = packData != null ? packData.Length : 0;
        OfferRewards = new List<OfferRewardData>();
        // Two slots, filled below with keys ending in 1 and 2. For any other offer type they stay
        // null and IsValid stays false.
        HelpText = new string[2];

        // The enum name in upper case: GrowthPack with index 2 gives "[GROWTHPACK_GAINED_2]", and
        // PathToGlory with index 1 gives "[SUBSCRIPTION_GAINED_PATHTOGLORY1]".
        string internalOfferType = OfferType.ToString().ToUpper();

        if (OfferType == OfferItem.OfferType.GrowthPack)
        {
            Heading = string.Format("[{0}_GAINED_{1}]", internalOfferType, PackIndex);
            SubTitle = "[GROWTH_PACKS_DESCRIPTION]";
            for (int i = 0; i < HelpText.Length; ++i)
            {
                HelpText[i] = string.Format("[GROWTH_PACKS_HELP_TEXT_{0}]", i + 1);
            }

            HasPurchased = userData.OwnsGrowthPack(index);
            IsValid = userData.CanSeeGrowthPack();
        }
        else if (OfferType == OfferItem.OfferType.PathToGlory)
        {
            Heading = string.Format("[SUBSCRIPTION_GAINED_{0}{1}]", internalOfferType, PackIndex);
            SubTitle = "[PATH_TO_GLORY_DESCRIPTION]";
            for (int i = 0; i < HelpText.Length; ++i)
            {
                HelpText[i] = string.Format("[PATH_TO_GLORY_HELP_TEXT_{0}]", i + 1);
            }

            HasPurchased = ShopData.IsOwnedSubscription;
            IsValid = userData.CanSeePathToGloryPack();
        }

        // Growth packs produce one row per entry that merges all its loot tables; path to glory
        // produces one row per day, from the entry's Day up to the next entry's Day.
        for (int i = 0; i < packDataLength; i++)
        {
            List<GWShopBundle> tempShopData = new List<GWShopBundle>();
            int lootTableCount = packData[i].LootTables != null ? packData[i].LootTables.Length : 0;
            string title = string.Empty;
            bool isLevelReward = false;
            bool isGoDayXReward = false;

            if (offerType == OfferItem.OfferType.GrowthPack)
            {
                // A level row is titled with the bare level number and passes ShowLevelIcon true;
                // any other row gets the already localized instant-reward text.
                isLevelReward = packData[i].Level > 0;
                title = isLevelReward
                    ? packData[i].Level.ToString()
                    : LocalizationMgr.GetText("[INSTANT_REWARD]");
            }
            else if (offerType == OfferItem.OfferType.PathToGlory)
            {
                // With entries at Day 1 and Day 4, the first covers days 1, 2 and 3, and the last
                // covers only day 4 because nextDay falls back to 5. If the next Day is not
                // larger, this entry adds no rows.
                int nextIndex = i + 1;
                int currentDay = packData[i].Day;
                int nextDay = currentDay + 1; // range should be current day + 1 by default (in case we're at the end)
                int lootTableIndex = 0;

                if (nextIndex < packDataLength) // if we're in range, we set it otherwise the nextDay should to be currentDay+1
                {
                    nextDay = packData[nextIndex].Day;
                }

                for (int day = currentDay; day < nextDay; day++)
                {
                    // A fresh list for each day keeps every row limited to that day's rewards.
                    tempShopData = new List<GWShopBundle>();
                    title = LocalizationMgr.GetText("[DAY]") + " " + day;

                    if (lootTableCount > 0)
                    {
                        tempShopData.AddRange(LootTable.ConvertLootTableToShopBundleArray(packData[i].LootTables[lootTableIndex]).ToArray());
                        // Days past the number of loot tables wrap around, so with 2 tables, days 1–3
                        // use tables 0, 1, 0. A null or empty LootTables gives rows with no rewards.
                        lootTableIndex = (lootTableIndex + 1) % lootTableCount;
                    }
                    OfferRewards.Add(new OfferRewardData(title, tempShopData.ToArray(), isLevelReward));
                }

                // The per-day rows are already added, so this skips the merged single-row step
                // below.
                isGoDayXReward = true;
            }

            if (!isGoDayXReward)
            {
                // All of the entry's loot tables are flattened into one row's bundles.
                for (int j = 0; j < lootTableCount; j++)
                {
                    tempShopData.AddRange(LootTable.ConvertLootTableToShopBundleArray(packData[i].LootTables[j]).ToArray());
                }

                OfferRewards.Add(new OfferRewardData(title, tempShopData.ToArray(), isLevelReward));
            }
        }

        // Validity needs both the user visibility check above and the shop data's own validity.
        if (IsValid)
        {
            IsValid = shopData.IsValid;
        }
    }

    /// <summary>
    /// One row in the offer's reward list: a title (a localization key, a level number or localized
    /// text), the bundles it shows, and whether a level icon is drawn.
    /// </summary>
    public struct OfferRewardData
    {
        public string Title;
        public GWShopBundle[] Rewards;
        public bool ShowLevelIcon;

        public OfferRewardData(string title, GWShopBundle[] rewards, bool showLevelIcon = false)
        {
            this.Title = title;
            this.Rewards = rewards;
            this.ShowLevelIcon = showLevelIcon;
        }
    }

    /// <summary>
    /// Set only through SetDataFromShopData, so it stays null when a constructor received null.
    /// </summary>
    public GWShopData ShopData { get; private set; }
    public string Heading;
    public string SubTitle;
    public string[] HelpText;
    public int DisplayValue;
    public int Discount;
    public int Price;
    public bool HasPurchased { get; set; }
    public DateTime ExpireTime;
    public OfferItem.OfferType OfferType;
  
    public bool IsLevel
    {
        get
        {
            return OfferType == OfferItem.OfferType.GrowthPack;
        }
    }

    public List<OfferRewardData> OfferRewards;
    public bool IsValid { get; set; }
    public int PackIndex { get; private set; }
    /// <summary>
    /// Zero-based position in GWGameState.Inst.GrowthPacks for this pack.
    /// </summary>
    public int ArrayPackIndex { get { return PackIndex - 1; } }
    public int Priority { get; set; }

    /// <summary>
    /// Copies cost, discount and end time. It returns false on null so the constructors stop before
    /// touching ShopData.
    /// </summary>
    private bool SetDataFromShopData(GWShopData shopData)
    {
        if (shopData == null)
        {
            return false;
        }

        ShopData = shopData;
        Price = ShopData.Cost;
        Discount = ShopData.Discount;
        ExpireTime = ShopData.EndTime;

        return true;
    }

    /// <summary>
    /// Replaces the shop's end time with one converted from an epoch value by TimeUtil.
    /// </summary>
    public void OverrideExpireTime(long epochOverride)
    {
        this.ExpireTime = TimeUtil.EpochToDateTime(epochOverride, true);
    }

    /// <summary>
    /// Provides the string for Purchase tooltip on the OfferListItem.
    /// Longer message is used for the OfferItem's MOTOD panel.
    /// </summary>
    public string GetPurchaseDescriptionMessage(bool longMessage = false)
    {
        // Purchased subscriptions with days left show a day count, other purchased offers show an
        // owned message, and unpurchased offers show the discount tag or an empty string.
        string result = string.Empty;

        if (HasPurchased)
        {
            if (this.OfferType == OfferItem.OfferType.PathToGlory ||
                (this.OfferType == OfferItem.OfferType.StoreBundle && ShopData != null && ShopData.IsSubscription))
            {
                int daysLeft = GetDaysLeft();

                // Zero days left falls through to the owned message below.
                if (daysLeft > 0)
                {
                    string key = longMessage ? "[DAYS_LEFT_OF_SUBSCRIPTION]" : "[DAYS_LEFT_N]";
                    result = LocalizationMgr.GetText(key, GetDaysLeft());
                }
            }

            // Still empty for non-subscription offers or for subscriptions without remaining days.
            if (result == string.Empty)
            {
                string key = longMessage ? "[YOU_ALREADY_OWN_THIS]" : "[PURCHASED]";
                result = LocalizationMgr.GetText(key);
            }
        }
        else
        {
            result = GetDiscountString();
        }

        return result;
    }

    public string GetDiscountString()
    {
        // A discount of zero or less gives no tag; otherwise the value, for example 20, is passed
        // as the format argument.
        if (Discount <= 0)
        {
            return string.Empty;
        }

        return LocalizationMgr.GetText("[DISCOUNT]", Discount);
    }

    /// <summary>
    /// Returns 0 when there is no shop data or no owned subscription.
    /// </summary>
    public int GetDaysLeft()
    {
        int result = 0;

        if (ShopData != null)
        {
            GWSubscription subscription = ShopData.OwnedSubscription;

            if (subscription != null)
            {
                result = subscription.DaysLeft;
            }
        }

        return result;
    }

    /// <summary>
    /// Returns -1 when the count can't be worked out. For path to glory it is rows minus days left,
    /// so 30 rows with 25 days left gives 5.
    /// </summary>
    public int GetAmountItemsPurchased()
    {
        switch (this.OfferType)
        {
            case OfferItem.OfferType.PathToGlory:
                if (ShopData != null)
                {
                    GWSubscription gloryPack = ShopData.OwnedSubscription;

                    if (gloryPack != null)
                    {
                        return OfferRewards.Count - gloryPack.DaysLeft;
                    }
                }

                break;
            case OfferItem.OfferType.GrowthPack:
                GWGrowthPack[] growthPacks = GWGameState.Inst.GrowthPacks;

                if (growthPacks != null && ArrayPackIndex < growthPacks.Length)
                {
                    GWGrowthPack growthPack = growthPacks[ArrayPackIndex];

                    if (growthPack != null && growthPack.Owned == 1 && growthPack.Rewards != null)
                    {
                        // Scans the reward flags from the end and returns the position after the
                        // last flag equal to 1: flags {1,1,0,0} give 2. With no such flag it falls
                        // through to -1.
                        for (int i = growthPack.Rewards.Length - 1; i >= 0; i--)
                        {
                            if (growthPack.Rewards[i] == 1)
                            {
                                return i + 1;
                            }
                        }
                    }
                }

                break;
        }

        return -1;
    }

    /// <summary>
    /// Most cases return a raw key for the label to translate, but TraitStones and Jewels return
    /// localized text looked up with a two-digit id, so RewardData 5 gives "[RUNE05_NAME]". Unknown
    /// types return an empty string.
    /// </summary>
    public static string GetTitleFromBundle(GWShopBundle bundleData)
    {
        switch (bundleData.GetRewardType())
        {
            case GWShopData.RewardTypes.Gems:
                return "[GEMS]";
            case GWShopData.RewardTypes.Gold:
                return "[GOLD]";
            case GWShopData.RewardTypes.Souls:
                return "[SOULS]";
            case GWShopData.RewardTypes.TreasureMaps:
                return "[TREASURE_MAPS]";
            case GWShopData.RewardTypes.GoldKeys:
                return "[KEYTYPE_0_TITLE]";
            case GWShopData.RewardTypes.GloryKeys:
                return "[KEYTYPE_1_TITLE]";
            case GWShopData.RewardTypes.GemKeys:
                return "[KEYTYPE_2_TITLE]";
            case GWShopData.RewardTypes.EventKeys:
                return "[KEYTYPE_3_TITLE]";
            case GWShopData.RewardTypes.VIPKeys:
                return "[KEYTYPE_4_TITLE]";
            case GWShopData.RewardTypes.GuildKeys:
                return "[KEYTYPE_5_TITLE]";
            case GWShopData.RewardTypes.Glory:
                return "[GLORY]";
            case GWShopData.RewardTypes.Race:
                // RewardData is shifted up by one before the cast, so RewardData 0 names the
                // Avatar.Races value 1, upper-cased in brackets.
                return string.Format("[{0}]", ((Avatar.Races)(bundleData.RewardData + 1)).ToString().ToUpper());
            case GWShopData.RewardTypes.GuildSeals:
                return "[GUILD_SEALS]";
            case GWShopData.RewardTypes.GuildKeysForAll:
                return "[GUILDKEYS_FOR_ALL]";
            case GWShopData.RewardTypes.TraitStones:
                return LocalizationMgr.Inst.GetEntry(string.Format("[RUNE{0:D2}_NAME]", bundleData.RewardData));
            case GWShopData.RewardTypes.Weapon:
                return "[WEAPON]";
            case GWShopData.RewardTypes.Troop:
                return "[TROOPS]";
            case GWShopData.RewardTypes.Shards:
                return "[SHARD_NAME]";
            case GWShopData.RewardTypes.Diamonds:
                return "[DIAMOND_NAME]";
            case GWShopData.RewardTypes.Jewels:
                return LocalizationMgr.Inst.GetEntry(string.Format("[JEWEL{0:D2}_NAME]", bundleData.RewardData));
            case GWShopData.RewardTypes.Skin:
                return GetArmorLocalisedName(bundleData.RewardData);
            case GWShopData.RewardTypes.ChaosShards:
                return "[CHAOS_SHARDS]";
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Looks up the skin by id in the world data. It falls back to the "[ARMOR]" key when the world
    /// data, its skin list or a matching skin is missing; otherwise it returns the localized skin
    /// name.
    /// </summary>
    public static string GetArmorLocalisedName(int armorId)
    {
        if (GWGameState.Inst.WorldData == null || GWGameState.Inst.WorldData.AvatarSkins == null)
        {
            return "[ARMOR]";
        }

        AvatarSkin skin = Array.Find(GWGameState.Inst.WorldData.AvatarSkins, el => el.Id == armorId);

        if (skin == null)
        {
            return "[ARMOR]";
        }

        return LocalizationMgr.Inst.GetEntry(skin.Name);
    }
}
