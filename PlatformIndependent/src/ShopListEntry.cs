/*
 * Fills a shop list button from one GWShopData record: title, a cost shown either as a real-money
 * string or as an in-game currency, an owned state that swaps the button visuals, a subtitle that
 * can show a struck-through normal reward, and banners. PopulateData is the entry point;
 * RefreshData re-runs it with the stored record. Banners are created once per type under
 * BannerSizer and kept in a dictionary, then hidden or shown on later calls. Every banner change
 * schedules one end-of-frame sizer refresh through a shared coroutine. Static helpers choose the
 * reward type that a bundle's art is based on, and the texture file base name for it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShopListEntry : GWButtonCurrency
{
    public GWShopData.RewardTypes ButtonType;
    public ShopListBanner ShopListBannerPrefab;
    public GWSizer BannerSizer;
    public Dictionary<ShopListBanner.BannerTypes, ShopListBanner> ShopListBanners;
    public UILabel Title;
    public UILabel SubTitle;
    public UITexture StoreBackground;
    public UITexture StoreIcon;
    public UILabel PurchasedLabel;
    public UISprite PurchasedHighlight;
    public UILabel SubTextLabel;

    public GWShopData ShopData { get; protected set; }
    public bool HasLoaded { get; protected set; }
    /// <summary>
    /// True only for data whose cost type is Cash; such prices are shown as a text string, not
    /// through the currency display.
    /// </summary>
    public bool IsRealMoneyPurchase
    {
        get
        {
            return (ShopData != null) && (ShopData.GetCostType () == GWShopData.CostTypes.Cash);
        }
    }

    protected bool _canPurchase = true;
    /// <summary>
    /// Reports false whenever no ShopData is set, whatever the stored flag says.
    /// </summary>
    public bool CanPurchase
    {
        get
        {
            if(ShopData == null)
            {
                return false;
            }
            return _canPurchase;
        }
        protected set
        {
            _canPurchase = value;
        }
    }

    public bool IsInitialized { get; protected set; }

    public override void Init (GWMenuElement parent)
    {
        base.Init (parent);
    }

    public void RefreshData()
    {
        PopulateData (ShopData);
    }

    /// <summary>
    /// Null data hides the entry. Otherwise it recomputes purchasability, cost display and owned
    /// state, then banners; background and icon art are chosen only on the first successful call,
    /// so later calls with a different record keep the first record's art.
    /// </summary>
    public virtual void PopulateData (GWShopData shopData)
    {
        if (shopData == null)
        {
            gameObject.SetActive (false);
            return;
        }

        gameObject.SetActive (true);
        ShopData = shopData;
        // The entry is purchasable only while under its purchase limit, not an owned subscription,
        // and flagged valid.
        CanPurchase = ((ShopData.HasReachedPurchaseLimit () == false)
                       && (ShopData.IsOwnedSubscription == false)
                       && (ShopData.IsValid));

        Title.TextId(ShopData.TitleId);

        bool isRealMoneyPurchase = IsRealMoneyPurchase;

        CurrencyParent.gameObject.SetActive(!isRealMoneyPurchase);
        Label.gameObject.SetActive(isRealMoneyPurchase);

        if (SubTextLabel != null)
        {
            SubTextLabel.gameObject.SetActive(false);
        }

        if (isRealMoneyPurchase)
        {
            Label.TextId(ShopData.GetCostString());
        }
        else
        {
            // Update currency info
            SetCurrency(new RewardCost(RewardTypeConverters.ConvertCostTypeToRewardType(ShopData.GetCostType()), ShopData.GetCost()));
            // Set these currencies even higher so they don't show up behind purchased sprite
            	SetCurrencyDisplayItemUIDepths(Highlight.depth+1);
        }

        // Undoes the owned-state swap of a previous call before deciding again. This must come
        // before the block below, or a second call on an owned entry would cache the
        // already-cleared null atlas and lose the original.
        if (buttonAtlas != null)
        {
            Background.atlas = buttonAtlas;
            buttonAtlas = null;
            Highlight = highlightSprite;
            highlightSprite = null;
            Disabled = false;
        }

        PurchasedHighlight.gameObject.SetActive (!CanPurchase);
        PurchasedLabel.gameObject.SetActive (!CanPurchase);
        if (!CanPurchase)
        {
            Label.gameObject.SetActive (false);
            // Caches the normal atlas and highlight so a later PopulateData can restore them when
            // the item becomes purchasable again.
            buttonAtlas = Background.atlas;
            highlightSprite = Highlight;
            Background.atlas = null;
            Highlight = PurchasedHighlight;
            Disabled = true;
            CurrencyParent.gameObject.SetActive (false);

            string locId = string.Empty;
            // A subscription with days remaining shows the day count; any other unpurchasable case
            // falls back to the already-owned text.
            if (ShopData.IsSubscription)
            {
                int daysLeft = ShopData.GetDaysLeftOfSubscription;
                if (daysLeft > 0)
                {
                    locId = LocalizationMgr.GetText ("[DAYS_LEFT_OF_SUBSCRIPTION]", daysLeft);
                }
            }
            if (string.IsNullOrEmpty (locId))
            {
                locId = LocalizationMgr.GetText ("[YOU_ALREADY_OWN_THIS]");
            }
            PurchasedLabel.TextId (locId);
        }

        SetSubText ();
        SetShopBanners();

        if (!IsInitialized)
        {
            // iconType is stored for SetImage, which passes it to SetDynamicImageElements for
            // bundles.
            iconType = GetFocusRewardType (shopData);
            int rewardData = GetRewardDataFromShopType (shopData, iconType);
            string isSubStr = GetStandardBackgroundIconFileBase (iconType, rewardData, shopData.IsSubscription);
            SetBackground (isSubStr);
            SetImage (isSubStr);
        }

        SetExtraData ();

        IsInitialized = true;
    }

    public virtual void SetExtraData()
    {
    }

    /// <summary>
    /// The first call caches the widget's rotation and size; any later call puts those back before
    /// applying the new texture.
    /// </summary>
    public virtual void SetBackground (string backgroundType)
    {
        if (ShopData== null)
        {
            return;
        }

        if (backgroundRotation.HasValue == false || backgroundWidthHeight.HasValue == false)
        {
            backgroundRotation = StoreBackground.transform.localEulerAngles;
            backgroundWidthHeight = new Vector2 (StoreBackground.width, StoreBackground.height);
        }
        else
        {
            StoreBackground.transform.localEulerAngles = (Vector3)backgroundRotation;
            StoreBackground.width = (int)(((Vector2)backgroundWidthHeight).x);
            StoreBackground.height = (int)(((Vector2)backgroundWidthHeight).y);
        }


        string texturePath = HelperFunctions.GetShopBackgroundTextureFilePath ();
        StoreBackground.ClearAnchors ();
        StoreBackground.SetTextureName(texturePath, backgroundType);
    }

    /// <summary>
    /// Bundles hand off to SetDynamicImageElements (empty here, for subclasses), subscriptions hide
    /// the icon, gems, gold and souls use the record's own IconTexture, fitted centred and
    /// bottom-aligned once loaded, and every other reward type gets the generic icon for its
    /// converted type.
    /// </summary>
    public virtual void SetImage (string backgroundType)
    {
        StoreIcon.gameObject.SetActive(true);

        // Same cache-then-restore pattern as SetBackground, for the icon widget.
        if (iconRotation.HasValue == false || iconWidthHeight.HasValue == false)
        {
            iconRotation = StoreIcon.transform.localEulerAngles;
            iconWidthHeight = new Vector2 (StoreIcon.width, StoreIcon.height);
        }
        else
        {
            StoreIcon.transform.localEulerAngles = (Vector3)iconRotation;
            StoreIcon.width = (int)(((Vector2)iconWidthHeight).x);
            StoreIcon.height = (int)(((Vector2)iconWidthHeight).y);
        }


        StoreIcon.ClearAnchors ();


        if (ShopData.IsBundle)
        {
            SetDynamicImageElements (iconType);
        }
        else if (ShopData.IsSubscription)
        {
            StoreIcon.gameObject.SetActive(false);
        }
        else
        {
            var reward = ShopData.GetRewardType ();
            switch (reward)
            {
                case GWShopData.RewardTypes.Gems:
                case GWShopData.RewardTypes.Gold:
                case GWShopData.RewardTypes.Souls:
                    StoreIcon.SetTextureName (HelperFunctions.GetShopIconTextureFilePath (), ShopData.IconTexture, false, true, default(Rect), delegate
                        {
                            StoreIcon.FitInWidget (HelperFunctions.GetShopIconTextureFilePath (), ShopData.IconTexture,
                                GWTextureManager_UITextureExtensions.HorizontalAnchor.Center,
                                GWTextureManager_UITextureExtensions.VerticalAnchor.Bottom, true);
                        }, false);
                    break;
                default:
                    var convert = RewardTypeConverters.ConvertRewardTypesToRewardType (reward);
                    IconTextureHelper.SetTextureFromType (convert.RewardType, -1, StoreIcon, new IconTextureOptions
                        {
                            TrimEmptyEdges = true,
                            VerticalAnchor = GWTextureManager_UITextureExtensions.VerticalAnchor.Bottom
                        });
                    break;
            }
        }
    }

    /// <summary>
    /// Null until the first SetBackground or SetImage call records the widget's starting layout.
    /// </summary>
    protected Vector3? backgroundRotation;
    protected Vector2? backgroundWidthHeight;

    protected Vector3? iconRotation;
    protected Vector2? iconWidthHeight;

    /// <summary>
    /// Non-null only while the entry is in its owned state; holds the button's original atlas and
    /// highlight for restoration.
    /// </summary>
    private UIAtlas buttonAtlas;
    private UISprite highlightSprite;

    protected virtual void SetDynamicImageElements(GWShopData.RewardTypes extraDataType)
    {
    }

    /// <summary>
    /// When RewardNormal is set and differs from Reward, the normal amount is prefixed in
    /// strikethrough using the subtitle colour darkened to 75% brightness. Example: RewardNormal
    /// 100, Reward 150 gives "[s][hex]100[-][/s]" followed by the text for 150.
    /// </summary>
    protected virtual void SetSubText ()
    {
        var convert = RewardTypeConverters.ConvertRewardTypesToRewardType (ShopData.GetRewardType ());

        string subText = RewardTypeHelperFunctions.GetTextFromType (convert.RewardType, ShopData.Reward, 0);
        if (ShopData.RewardNormal > 0 && ShopData.RewardNormal != ShopData.Reward)
        {
            float h, s, v;
            Color subTitleColor = SubTitle.color;
            Color.RGBToHSV (subTitleColor, out h, out s, out v);
            subTitleColor = Color.HSVToRGB (h, s, v * 0.75f);
            var hex = HelperFunctions.ColourToHex(subTitleColor);

            subText = string.Format ("[s][{0}]{1}[-][/s] {2}", hex, HelperFunctions.LocalizeInt(ShopData.RewardNormal), subText);
        }
        SubTitle.TextId (subText);
    }

    protected GWShopData.RewardTypes iconType;

    /// <summary>
    /// The limit banner appears only while a limit exists and has not been reached. BestValue is
    /// never added by this method.
    /// </summary>
    protected virtual void SetShopBanners()
    {
        bool hasLimitBanner = ShopData.Limit > 0 && !ShopData.HasReachedPurchaseLimit ();
        AddRemoveBanner(ShopListBanner.BannerTypes.Limit, hasLimitBanner);

        bool hasTimedBanner = ShopData.IsLimitedTime;
        AddRemoveBanner(ShopListBanner.BannerTypes.Expires, hasTimedBanner);

        bool hasSaleBanner = ShopData.IsOnSale;
        AddRemoveBanner(ShopListBanner.BannerTypes.Sale, hasSaleBanner);

        bool hasVIPBanner = ShopData.BonusVIPAmount > 0;
        AddRemoveBanner(ShopListBanner.BannerTypes.VIP, hasVIPBanner);
    }

    private Coroutine refreshSizerCoroutine = null;
    /// <summary>
    /// Several calls in one frame share a single pending RefreshSizers run, because a new one
    /// starts only when the handle is null.
    /// </summary>
    protected void AddRemoveBanner(ShopListBanner.BannerTypes type, bool condition)
    {
        if (condition)
        {
            AddNewBanner(type);
        }
        else
        {
            RemoveBanner(type);
        }

        if (refreshSizerCoroutine == null)
        {
            refreshSizerCoroutine = GWGameState.Inst.StartCoroutine(RefreshSizers());
        }
    }

    private void AddNewBanner(ShopListBanner.BannerTypes type)
    {
        if (ShopListBanners == null)
        {
            // Capacity is Count minus one, which is 4, one slot per real banner type.
            ShopListBanners = new Dictionary<ShopListBanner.BannerTypes, ShopListBanner>((int)(ShopListBanner.BannerTypes.Count-1));
        }
        // A banner object is made once per type and reused afterwards; Init is re-run on every add
        // so its text follows the current record.
        if (ShopListBanners.ContainsKey (type) == false)
        {
            var parent = "";
            var child = BannerSizer.gameObject.InstantiateChild<ShopListBanner>(ShopListBannerPrefab, parent);
            ShopListBanners.Add (type, child);
        }
        ShopListBanners[type].gameObject.SetActive(true);
        ShopListBanners[type].Init (type, ShopData);
    }

    /// <summary>
    /// Hides the banner instead of destroying it, so a later AddNewBanner can reuse it.
    /// </summary>
    private void RemoveBanner(ShopListBanner.BannerTypes type)
    {
        if (ShopListBanners == null) { return; }
        if (ShopListBanners.ContainsKey (type))
        {
            ShopListBanners [type].gameObject.SetActive (false);
        }
    }

    /// <summary>
    /// Re-lays out the banners when the entry becomes active again, using the same single-run guard
    /// as AddRemoveBanner.
    /// </summary>
    public virtual void OnEnable()
    {
        if (refreshSizerCoroutine == null)
          {
            refreshSizerCoroutine = GWGameState.Inst.StartCoroutine(RefreshSizers());
        }
    }

    /// <summary>
    /// Waits until the end of the frame so every banner shown or hidden this frame is included,
    /// then clears the handle so the next change can schedule another refresh.
    /// </summary>
    private IEnumerator RefreshSizers()
    {
        yield return HelperFunctions.waitForEndOfFrame;
        BannerSizer.ForceRefresh();
        refreshSizerCoroutine = null;
    }

    public virtual void LaunchPurchaseDialog()
    {
        if (CanPurchase == false)
        {
            return;
        }

        GWMenuSuperSystem.Inst.LaunchPurchasePopup(ShopData, "PURCHASE");
    }

    /// <summary>
    /// Decides which reward type a record's art is based on. Subscriptions use SubString, and
    /// bundles on the Guild tab always give GuildKeysForAll. For other bundles, the first entry of
    /// a type such as Troop, Weapon or Pet wins at once. TraitStones wins when there is at least
    /// one TraitStones entry and nothing but currencies alongside it; VIPKeys wins likewise.
    /// Examples: [Gems, TraitStones] gives TraitStones, [Gold, VIPKeys] gives VIPKeys, and
    /// [TraitStones, VIPKeys] or an empty array gives Bundle.
    /// </summary>
    public static GWShopData.RewardTypes GetFocusRewardType(GWShopData shopData)
    {
        if (shopData == null)
        {
            return GWShopData.RewardTypes.None;
        }
        if (shopData.IsSubscription)
        {
            return shopData.SubString;
        }
        if (shopData.IsBundle)
        {
            if (shopData.Tab == GWShopData.Tabs.Guild)
            {
                return GWShopData.RewardTypes.GuildKeysForAll;
            }
            GWShopBundle[] bundles = shopData.BundleData;
            if (bundles == null)
            {
                return GWShopData.RewardTypes.Bundle;
            }

            bool allItems = true;
            bool allCurrency = true;
            bool hasGoldKeys = false;
            bool hasMiniVIPKeys = false;
            for (int i = 0; i < bundles.Length; ++i)
            {
                GWShopBundle bundle = bundles[i];
                // Null bundle entries are skipped and affect neither flag.
                if (bundle == null) { continue; }
                switch (bundle.GetRewardType ())
                {
                    case GWShopData.RewardTypes.Troop:
                        return GWShopData.RewardTypes.Troop;
                    case GWShopData.RewardTypes.Weapon:
                        return GWShopData.RewardTypes.Weapon;
                    case GWShopData.RewardTypes.Pet:
                        return GWShopData.RewardTypes.Pet;
                    case GWShopData.RewardTypes.Race:
                        return GWShopData.RewardTypes.Race;
                    case GWShopData.RewardTypes.Skin:
                        return GWShopData.RewardTypes.Skin;
                    case GWShopData.RewardTypes.Orbs:
                        return GWShopData.RewardTypes.Orbs;
                    case GWShopData.RewardTypes.Ingots:
                        return GWShopData.RewardTypes.Ingots;
                    case GWShopData.RewardTypes.LiveEventPoolTroop:
                        return GWShopData.RewardTypes.LiveEventPoolTroop;
                    case GWShopData.RewardTypes.LiveEventTroop:
                        return GWShopData.RewardTypes.LiveEventTroop;
                    // TraitStones clears allCurrency, and VIPKeys clears allItems, so a bundle
                    // holding both can only fall through to Bundle.
                    case GWShopData.RewardTypes.TraitStones:
                        allCurrency = false;
                        hasGoldKeys = true;
                        break;
                    case GWShopData.RewardTypes.VIPKeys:
                        allItems = false;
                        hasMiniVIPKeys = true;
                        break;
                    case GWShopData.RewardTypes.Gems:
                    case GWShopData.RewardTypes.Gold:
                    case GWShopData.RewardTypes.Souls:
                    case GWShopData.RewardTypes.TreasureMaps:
                    case GWShopData.RewardTypes.Glory:
                    case GWShopData.RewardTypes.GuildSeals:
                        break;
                    default:
                        allItems = false;
                        allCurrency = false;
                        break;
                }
            }
            if (allItems && hasGoldKeys)
            {
                return GWShopData.RewardTypes.TraitStones;
            }
            if (allCurrency && hasMiniVIPKeys)
            {
                return GWShopData.RewardTypes.VIPKeys;
            }
            return GWShopData.RewardTypes.Bundle;
        }
        return shopData.GetRewardType ();
    }

    /// <summary>
    /// Maps a reward type to a texture file base name. Subscriptions use their own set, with
    /// unknown types going to the generic bundle art, while non-subscription types not listed here
    /// get the generic item art.
    /// </summary>
    public static string GetStandardBackgroundIconFileBase(GWShopData.RewardTypes rewardType, int rewardData = -1, bool isSubscription = false)
    {
        if (isSubscription)
        {
            switch (rewardType)
            {
                case GWShopData.RewardTypes.Gold:
                    return "shopsub_gold";
                case GWShopData.RewardTypes.Gems:
                    return "shopsub_gems";
                case GWShopData.RewardTypes.TreasureMaps:
                    return "shopsub_maps";
                case GWShopData.RewardTypes.Souls:
                    return "shopsub_souls";
                case GWShopData.RewardTypes.Ingots:
                    return "shopsub_ingots";
                default:
                    return "shopbundle_other";
            }
        }
        switch (rewardType)
        {
            case GWShopData.RewardTypes.GuildKeysForAll:
                return "shopbundle_guild";
            case GWShopData.RewardTypes.Troop:
                return "shopbundle_troop";
            case GWShopData.RewardTypes.Weapon:
            case GWShopData.RewardTypes.Ingots:
                return "shopbundle_weapon";
            case GWShopData.RewardTypes.Race:
                // Only rewardData 0 to 7 is turned into a race name through Avatar.Races,
                // lowercased; -1 or anything larger uses the generic bundle art.
                return ((rewardData < 0) || (rewardData >= 8))
                    ? "shopbundle_other"
                    : string.Format ("shopbundle_race_{0}", ((Avatar.Races)rewardData).SafeToString ().ToLowerInvariant ());
            case GWShopData.RewardTypes.TraitStones:
                return "shopbundle_runes";
            case GWShopData.RewardTypes.VIPKeys:
                return "shopbundle_minivip";
            case GWShopData.RewardTypes.Bundle:
                return "shopbundle_other";
            case GWShopData.RewardTypes.Skin:
                // Only rewardData 20 selects its own skin art; every other skin uses the generic
                // bundle art.
                return (rewardData == 20)
                    ? "shopbundle_dkarmor"
                    : "shopbundle_other";
            case GWShopData.RewardTypes.Gems:
                return "shopitem_gems";
            case GWShopData.RewardTypes.Gold:
                return "shopitem_gold";
            case GWShopData.RewardTypes.Souls:
                return "shopitem_souls";
            case GWShopData.RewardTypes.Pet:
                return "shopbundle_weapon";
            default:
                return "shopitem_other";
        }
    }

    /// <summary>
    /// For a non-bundle record it returns Reward whatever type is asked for. For a bundle it
    /// returns the RewardData of the first entry whose type matches, or -1 when none matches or the
    /// bundle data is missing. This value feeds the Race and Skin choices in
    /// GetStandardBackgroundIconFileBase.
    /// </summary>
    public static int GetRewardDataFromShopType(GWShopData shopData, GWShopData.RewardTypes type)
    {
        if ((shopData == null) || (shopData.IsBundle && (shopData.BundleData == null)))
        {
            return -1;
        }
        if (shopData.IsBundle == false)
        {
            return shopData.Reward;
        }
        GWShopBundle[] bundle = shopData.BundleData;
        for (int i = 0; i < bundle.Length; ++i)
        {
            if (type == bundle [i].GetRewardType ())
            {
                return bundle [i].RewardData;
            }
        }
        return -1;
    }
}
