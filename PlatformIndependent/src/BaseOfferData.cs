/*
 * Holds the display data for one shop offer, taking its price, validity and owned subscription
 * from a GWShopData. It also has static helpers that turn a reward bundle into a title string.
 * Subclasses can reuse SetDataFromShopData and override GetPurchaseDescriptionMessage and
 * GetAmountItemsPurchased.
 */
using System.Collections.Generic;

public class BaseOfferData
{
    public enum OfferType
    {
        StoreBundle,
        GrowthPack,
        PathToGlory,
    }

    /// <summary>
    /// One titled group of reward bundles; OfferSubscriptionDisplay creates one loot item for each
    /// entry of OfferRewards.
    /// </summary>
    public struct OfferRewardData
    {
        public string Title;
        public GWShopBundle[] Rewards;

        public OfferRewardData(string title, GWShopBundle[] rewards)
        {
            Title = title;
            Rewards = rewards;
        }
    }

    public string Heading;
    public string TopHelpText;
    public string BottomHelpText;
    public int Price;
    public OfferType Type = OfferType.StoreBundle;

    public List<OfferRewardData> OfferRewards;

    private bool _ShowHelpForFeatureBundle = false;
    private TroopInfoMenu.CardStates _OverrideHelpCardState = TroopInfoMenu.CardStates.NumStates;

    protected bool dataSet = false;

    public GWShopData ShopData { get; protected set; }
    public bool HasPurchased { get; set; }
    public bool ShowHelpForFeatureBundle { get { return _ShowHelpForFeatureBundle; } set { _ShowHelpForFeatureBundle = value; } }
    public TroopInfoMenu.CardStates OverrideHelpCardState { get { return _OverrideHelpCardState; } set { _OverrideHelpCardState = value; } }
    public GWShopBundle OverrideFeatureBundle { get; set; }
    public AssetBundleLink BackgroundImage { get; set; }
    public bool IsValid { get; protected set; }

    public BaseOfferData(GWShopData shopData)
    {
        if (!SetDataFromShopData(shopData))
            return;
    }

    /// <summary>
    /// Copies the shop item, price and validity and returns true. On null it returns false and
    /// leaves ShopData null, Price 0, dataSet false and IsValid false.
    /// </summary>
    protected bool SetDataFromShopData(GWShopData shopData)
    {
        if (shopData == null)
            return false;

        ShopData = shopData;
        Price = ShopData.Cost;
        dataSet = true;
        IsValid = ShopData.IsValid;
        return true;
    }



    /// <summary>
    /// The base only has text for owned offers: "[YOU_ALREADY_OWN_THIS]" when longMessage is true,
    /// otherwise "[PURCHASED]". An unpurchased offer gets an empty string.
    /// </summary>
    public virtual string GetPurchaseDescriptionMessage(bool longMessage = false)
    {
        string offerMessage = string.Empty;

        if (HasPurchased && offerMessage == string.Empty)
            offerMessage = LocalizationMgr.GetText((longMessage ? "[YOU_ALREADY_OWN_THIS]" : "[PURCHASED]"));

        return offerMessage;
    }

    /// <summary>
    /// Returns 0 when there is no shop data or no owned subscription.
    /// </summary>
    public int GetDaysLeft()
    {
        int daysLeft = 0;

        if (ShopData != null)
        {
            GWSubscription sub = ShopData.OwnedSubscription;
            if (sub != null)
                daysLeft = sub.DaysLeft;
        }

        return daysLeft;
    }

    /// <summary>
    /// Maps a bundle's reward type to a bracketed localization key. The rune, jewel and skin cases
    /// return text looked up through the localization manager instead, and unmapped types return an
    /// empty string.
    /// </summary>
    public static string GetTitleFromBundle(GWShopBundle bundleData, bool isSubscription = false)
    {
        // Subscriptions skip the switch: the reward type name is upper-cased into a per-day key,
        // so a Gold reward gives "[GOLD_PER_DAY]".
        if (isSubscription)
        {
            string resource = bundleData.GetRewardType().ToString().ToUpperInvariant();
            return string.Format("[{0}_PER_DAY]", resource);
        }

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
                // RewardData is shifted up by one before naming the race, so a RewardData of 0
                // names Races value 1, upper-cased and bracketed.
                return string.Format("[{0}]", ((Avatar.Races)bundleData.RewardData + 1).ToString().ToUpper());
            case GWShopData.RewardTypes.GuildSeals:
                return "[GUILD_SEALS]";
            case GWShopData.RewardTypes.GuildKeysForAll:
                return "[GUILDKEYS_FOR_ALL]";

            case GWShopData.RewardTypes.TraitStones:
                // D2 zero-pads the id, so a RewardData of 3 looks up "[RUNE03_NAME]". The jewel
                // case below works the same way.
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
    /// Returns "[ARMOR]" when world data or its skin list is unavailable, or when no skin has
    /// armorId. Otherwise it looks up that skin's Name.
    /// </summary>
    public static string GetArmorLocalisedName(int armorId)
    {
        if (GWGameState.Inst.WorldData == null || GWGameState.Inst.WorldData.AvatarSkins == null)
            return "[ARMOR]";

        AvatarSkin foundSkin = System.Array.Find(GWGameState.Inst.WorldData.AvatarSkins, (AvatarSkin el) => { return el.Id == armorId; });

        if (foundSkin == null)
            return "[ARMOR]";

        return LocalizationMgr.Inst.GetEntry(foundSkin.Name);
    }

    /// <summary>
    /// Base value of -1. OfferSubscriptionDisplay turns this into a showIndex of -2, clamps that to
    /// 0, and marks no reward entry as collected.
    /// </summary>
    public virtual int GetAmountItemsPurchased()
    {
        return -1;
    }
}
