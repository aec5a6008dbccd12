/*
 * Fills one tab of the dungeon offer menu, either the paid offer or the gem offer as chosen by
 * OfferType. It also keeps the platform store open only while a real-money paid tab is active.
 * Init caches the game state's DungeonData and the parent menu, then runs one setup method. That
 * method sets the troop art, the cost label, the purchased, unavailable or buy state, and the
 * reward slots. Both setup paths end in SetupRewardsList, which turns shop bundle entries into
 * icons and labels.
 */
using UnityEngine;

public class DungeonOfferTab : GWTabPanel
{
    public UITexture Troop;

    public DungeonOffer DungeonOffer;

    public DungeonOffer.TabType TabType;

    /// <summary>
    /// Compared with DungeonOffer.OFFER_PAID and OFFER_GEMS; any other value runs neither setup
    /// method.
    /// </summary>
    public int OfferType;

    public GameObject[] RewardGroup;

    public UITexture[] RewardImage;

    public UILabel[] RewardValue;

    public UILabel PurchaseCost;

    public UILabel PurchasedText;

    public UILabel UnavailableText;

    public GWButton BuyButton;

    public GameObject GemIcon;

    public UILabel TaxMessageText;

    private DungeonData DungeonData;

    private GWShopData GemsShopData;

    /// <summary>
    /// The tab's position comes from TabType, which is numbered separately from OfferType.
    /// </summary>
    protected override int TabIndex
    {
        get
        {
            return (int)TabType;
        }
    }

    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);

        DungeonData = GWGameState.Inst.DungeonData;

        // Null when the parent is not a DungeonOffer.
        DungeonOffer = parent as DungeonOffer;

        if(OfferType == DungeonOffer.OFFER_PAID)
        {
            SetupPaidUI();
        }
        else if(OfferType == DungeonOffer.OFFER_GEMS)
        {
            SetupGemsUI();
        }
    }

    public override void Activate()
    {
        base.Activate();

        // Reads the paid offer through null checks and falls back to an empty reference name when
        // there is no offer data.
        DungeonPaidOfferData offerData = (DungeonData != null && DungeonData.OfferData != null) ? DungeonData.OfferData.PaidOffer : null;
        GWShopData shopData = GWShopDataMgr.Inst.GetShopData(offerData != null ? offerData.ReferenceName : string.Empty);
        // The store opens only on the paid tab when its product costs real money (CostType 0). On
        // every other tab or cost type it is closed.
        if (OfferType == DungeonOffer.OFFER_PAID && shopData != null && shopData.CostType == 0)
        {
            GWShopDataMgr.OpenStore();
        }
        else
        {
            GWShopDataMgr.CloseStore(false);
        }
    }

    private void SetupPaidUI()
    {
        DungeonPaidOfferData offerData = DungeonData.OfferData.PaidOffer;
        // Uses two shop entries: ReferenceName gives the price and cost type, and
        // DisplayReferenceName gives the bundle whose rewards are listed.
        GWShopData shopData = GWShopDataMgr.Inst.GetShopData(offerData.ReferenceName);
        GWShopData bundleShopData = GWShopDataMgr.Inst.GetShopData(offerData.DisplayReferenceName);


        bool available     = offerData.Available;
        bool purchased     = offerData.Purchased;
        bool realMoneyItem = shopData.CostType == 0;
        
        // The tab art uses a fixed troop id's FileBase.
        GWTroopData td = GWTroopDataMgr.Inst.GetTroopData(6170);
        Troop.SetTextureName(HelperFunctions.GetTroopTextureFilePath(td.FileBase));

        // The gem icon appears only beside a gem price. A real-money price shows the shop's cost
        // string and tax message instead.
        GemIcon.SetActive(!realMoneyItem);
        if (realMoneyItem)
        {
            PurchaseCost.text = shopData.GetCostString();

            TaxMessageText.TextId(shopData.TaxMessage);
        }
        else
        {
            PurchaseCost.text = HelperFunctions.LocalizeInt(shopData.GetCost());
        }
    
        // Purchased is checked first, so an offer that is both purchased and unavailable shows the
        // purchased text.
        if (purchased)
        {
            BuyButton.gameObject.SetActive(false);
            UnavailableText.gameObject.SetActive(false);
            PurchasedText.gameObject.SetActive(true);
        }
        else if (!available)
        {
            BuyButton.gameObject.SetActive(false);
            UnavailableText.gameObject.SetActive(true);
            PurchasedText.gameObject.SetActive(false);
        }
        else //user valid
        {
            // Real-money items are always buyable here, while a gem price needs enough gems. For
            // example, 80 gems against a cost of 100 disables the button, and 100 gems enables it.
            bool gemCountOk = realMoneyItem || (GWGameState.Inst.UserData.Gems >= shopData.GetCost());
            BuyButton.Disabled = !gemCountOk;
            UnavailableText.gameObject.SetActive(false);
            PurchasedText.gameObject.SetActive(false);
        }

        GWShopBundle[] shopBundleData = bundleShopData.BundleData;
        SetupRewardsList(shopBundleData);
    }

    private void SetupGemsUI()
    {
        // Reads DungeonData from the game state again instead of using the field set in Init.
        DungeonData dungeonData = GWGameState.Inst.DungeonData;

        DungeonGemOfferData offerData = dungeonData.OfferData.GemOffer;
        GemsShopData = GWShopDataMgr.Inst.GetShopData(offerData.ReferenceName);
        
        bool available = offerData.Available;
        bool purchased = offerData.Purchased;
        
        GWTroopData td = GWTroopDataMgr.Inst.GetTroopData(6182);
        Troop.SetTextureName(HelperFunctions.GetTroopTextureFilePath(td.FileBase));

        // The label shows the offer's own GemCost, which is also the amount tested below; the shop
        // entry only supplies the reward bundle.
        PurchaseCost.text = offerData.GemCost.ToString();

        GemIcon.SetActive(true);

        if (purchased)
        {
            BuyButton.gameObject.SetActive(false);
            UnavailableText.gameObject.SetActive(false);
            PurchasedText.gameObject.SetActive(true);
        }
        else if (!available)
        {
            BuyButton.gameObject.SetActive(false);
            UnavailableText.gameObject.SetActive(true);
            PurchasedText.gameObject.SetActive(false);
        }
        else //user valid
        {
            bool gemCountOk = (GWGameState.Inst.UserData.Gems >= offerData.GemCost);
            BuyButton.Disabled = !gemCountOk;
            UnavailableText.gameObject.SetActive(false);
            PurchasedText.gameObject.SetActive(false);
        }

        GWShopBundle[] shopBundleData = GemsShopData.BundleData;
        SetupRewardsList(shopBundleData);
    }
    
    private void SetupRewardsList(GWShopBundle[] bundleArray)
    {
        if (bundleArray != null)
        {
            // Stops at the shorter of the bundle list and RewardGroup, e.g. five bundles with
            // three slots fill three. RewardImage and RewardValue must be at least as long as
            // RewardGroup.
            for (int i = 0; i < bundleArray.Length && i < RewardGroup.Length; ++i)
            {
                GWShopBundle bundle = bundleArray[i];

                // Icons load asynchronously on GWGameState coroutines, while the label text is set
                // at once.
                IconTextureOptions textureOptions = new IconTextureOptions()
                {
                    TrimEmptyEdges = true,
                };

                switch (bundle.GetRewardType())
                {
                    case GWShopData.RewardTypes.Gems:
                        GWGameState.Inst.StartCoroutine(IconTextureHelper.SetGemsImage(RewardImage[i], textureOptions));
                        // Gems, gold and souls show a localized amount followed by the localized
                        // currency name.
                        RewardValue[i].TextId(string.Format("{0} {1}", LocalizationMgr.Inst.LocalizeInt(bundle.Reward), LocalizationMgr.Inst.GetEntry("[GEMS]")));
                        break;
                    case GWShopData.RewardTypes.Gold:
                        GWGameState.Inst.StartCoroutine(IconTextureHelper.SetGoldImage(RewardImage[i], textureOptions));
                        RewardValue[i].TextId(string.Format("{0} {1}", LocalizationMgr.Inst.LocalizeInt(bundle.Reward), LocalizationMgr.Inst.GetEntry("[GOLD]")));
                        break;
                    case GWShopData.RewardTypes.Souls:
                        // Souls use a fresh options object so the icon shows a group of souls.
                        textureOptions = new IconTextureOptions()
                        {
                            TrimEmptyEdges = true,
                            Souls_UseImageOfAGroupOfSouls = true,
                        };
                        GWGameState.Inst.StartCoroutine(IconTextureHelper.SetSoulsImage(RewardImage[i], textureOptions));
                        RewardValue[i].TextId(string.Format("{0} {1}", LocalizationMgr.Inst.LocalizeInt(bundle.Reward), LocalizationMgr.Inst.GetEntry("[SOULS]")));
                        break;
                    case GWShopData.RewardTypes.GemKeys:
                        GWGameState.Inst.StartCoroutine(IconTextureHelper.SetKeysImage(RewardImage[i], RewardKeyType.GemKeys, textureOptions));
                        RewardValue[i].TextId("[KEYTYPE_2]", bundle.Reward);
                        break;
                    case GWShopData.RewardTypes.TraitStones:
                        GWGameState.Inst.StartCoroutine(IconTextureHelper.SetRuneImage(RewardImage[i], bundle.RewardData, textureOptions));
                        // RewardData picks the rune name key, zero-padded to two digits, e.g. 3
                        // gives [RUNE03_NAME]. Jewels below follow the same pattern.
                        RewardValue[i].TextId(string.Format("x{0} {1}", bundle.Reward, LocalizationMgr.Inst.GetEntry(string.Format("[RUNE{0:D2}_NAME]", bundle.RewardData))));
                        break;
                    case GWShopData.RewardTypes.Shards:
                        GWGameState.Inst.StartCoroutine(IconTextureHelper.SetShardImage(RewardImage[i], textureOptions));
                        RewardValue[i].TextId(string.Format("x{0} {1}", bundle.Reward, LocalizationMgr.Inst.GetEntry("[SHARD_NAME]")));
                        break;
                    case GWShopData.RewardTypes.Diamonds:
                        GWGameState.Inst.StartCoroutine(IconTextureHelper.SetDiamondImage(RewardImage[i], textureOptions));
                        RewardValue[i].TextId(string.Format("x{0} {1}", bundle.Reward, LocalizationMgr.Inst.GetEntry("[DIAMOND_NAME]")));
                        break;
                    case GWShopData.RewardTypes.Jewels:
                        GWGameState.Inst.StartCoroutine(IconTextureHelper.SetJewelImage(RewardImage[i], bundle.RewardData, textureOptions));
                        RewardValue[i].TextId(string.Format("x{0} {1}", bundle.Reward, LocalizationMgr.Inst.GetEntry(string.Format("[JEWEL{0:D2}_NAME]", bundle.RewardData))));
                        break;
                }

                // A reward type outside the cases above gets no new image or text, yet its slot is
                // still shown. Slots are only ever switched on here.
                RewardImage[i].gameObject.SetActive(true);
                RewardGroup[i].SetActive(true);
            }
        }

    }
}
