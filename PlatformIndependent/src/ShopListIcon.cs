using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Displays the reward artwork for one shop entry and picks a single kingdom background for it; the
/// first background chosen wins.
/// </summary>
public class ShopListIcon : MonoBehaviour
{
    public AssetBundleLink KingdomBackgroundLink;

    public Avatar           AvatarPrefab;                                   //  Avatar prefab to work with.
    public GWShopData.RewardTypes Type;
    public UIWidget             WidgetToAnchor;                 //  The widget to anchor to another control.

    public UITexture[]          TroopImages;                    //  An array of the troop images.
    public UITexture[]          TraitstoneImages;               //  An array of the trait stone images.
    public UITexture[]          WeaponImages;                   //  An array of the spell card images.
    public UITexture[]          KingdomShieldImages;            //  An array of the kingdom shield images.
    public UITexture[]          PetImages;                      //  An array of the pet images.
    public UITexture[]          IngotImages;                    //  An array of the Ingot images.
    public UITexture[]          BasicImages;                    //  An array of the basic images.

    public UIWidget[]           OtherWidgets;                   //  A catch-all for other kinds of widgets.

    public UIWidget             AvatarHolder  = null;           //  A holder for the avatar prefab.

    protected GWShopBundle[]      bundleData        = null;           //  Shop data bundles.
    protected Avatar            usedAvatar        = null;           //  Avatar art used.

    protected bool              kingdomBackgroundSet  = false;      //  Tells whether or not the background has been set yet.

    /// <summary>
    /// Tells that the data we're trying to display is expecting to use offer art!
    /// </summary>
    protected bool              ShouldUseOffer      = false;


    /// <summary>
    /// Keep the widget anchored, otherwise it will double add.
    /// </summary>
    public void AnchorToWidget(UIWidget widget)
    {
        if (widget == null)
            return;

        if (WidgetToAnchor == null)
        {
            // Falls back to this object's own widget; with neither set, nothing is anchored.
            WidgetToAnchor = GetComponent<UIWidget>();
            if (WidgetToAnchor == null)
                return;
        }
        
        WidgetToAnchor.SetAnchor(widget.gameObject, 0, 0, 0, 0);
    }


    /// <summary>
    /// STarting depth settings.  Contiguous from start to finish.
    /// </summary>
    public void SetStartDepth(int startDepth)
    {
        // Depths are assigned in this fixed order, one per widget, so later arrays draw above
        // earlier ones; the avatar holder ends up on top.
        SetDepth(ref startDepth, TroopImages);
        SetDepth(ref startDepth, TraitstoneImages);
        SetDepth(ref startDepth, WeaponImages);
        SetDepth(ref startDepth, PetImages);
        SetDepth(ref startDepth, BasicImages);
        SetDepth(ref startDepth, KingdomShieldImages);
        SetDepth(ref startDepth, IngotImages);
        SetDepth(ref startDepth, OtherWidgets);

        if (AvatarHolder != null)
        {
            AvatarHolder.depth = startDepth;
            startDepth++;
        }
    }


    /// <summary>
    /// Short cut for setting the depth.
    /// </summary>
    protected void SetDepth(ref int targetDepth, UIWidget[] widgets)
    {
        if (widgets == null)
            return;

        // Each widget takes the current depth and bumps it, e.g. start 10 with three troop images
        // gives 10, 11, 12 and leaves 13 for the next array.
        for (int i = 0; i < widgets.Length; i++)
        {
            // A null slot in an assigned array throws here.
            widgets[i].depth = targetDepth;
            targetDepth++;
        }
    }
    
    #region Init

    /// <summary>
    /// Initialize the icon (single data)
    /// </summary>
    public void Init(GWShopData shopData, bool useOfferImage = false)
    {
        if (shopData == null)
        {
            gameObject.SetActive(false);
            return;
        }

        // The icon texture name is applied after the bundle art, so basic images are set even when
        // no bundle matches.
        Init(shopData.BundleData, useOfferImage);
        SetupBasicImages(shopData.IconTexture);
    }

    /// <summary>
    /// Initialize the icon (single data)
    /// </summary>
    public void Init(GWShopBundle shopBundle, bool useOfferImage = false)
    {
        if (shopBundle == null)
        {
            gameObject.SetActive(false);
            return;
        }

        Init(new GWShopBundle[] { shopBundle }, useOfferImage);
    }

    /// <summary>
    /// Initialize the icon (multiple bundles)
    /// </summary>
    public void Init(GWShopBundle[] shopBundleArray, bool useOfferImage = false)
    {
        if (shopBundleArray == null)
        {
            gameObject.SetActive(false);
            return;
        }

        // Must be set before the setup calls below, since troop images read it.
        ShouldUseOffer = useOfferImage;

        bundleData = shopBundleArray;
        // Setup order decides the background: troop, then pet, then avatar, then hero class or
        // shield troops; weapons force Soulforge unless a troop already claimed it.
        SetupTroopImages(bundleData);
        SetupWeaponImages(bundleData);
        SetupPetImages(bundleData);
        SetupTraitstoneImages(bundleData);
        SetupIngotImages(bundleData);
        SetupAvatarImage(bundleData);
        SetupKingdomShieldImages(bundleData);


        // Used only when no reward supplied a kingdom, so every icon ends with some background.
        if (!kingdomBackgroundSet)
            SetKingdomTextureData("TreasureHunt");
    }
    #endregion


    #region Image Layout
    /// <summary>
    /// Sets up the basic images if present.
    /// </summary>
    /// <param name="shopIconTextureName"></param>
    protected void SetupBasicImages(string shopIconTextureName)
    {
        if (BasicImages == null || BasicImages.Length <= 0)
            return;

        for (int i = 0; i < BasicImages.Length; i++)
        {
            // A missing texture name hides every basic image rather than showing stale art.
            if(string.IsNullOrEmpty(shopIconTextureName))
            {
                BasicImages[i].gameObject.SetActive(false);
                continue;
            }

            // The loop variable is copied so the completion callback fits the image this iteration
            // loaded.
            int index = i;
            BasicImages[i].SetTextureName(HelperFunctions.GetShopIconTextureFilePath(), shopIconTextureName, false, true, default(Rect), () =>
            {
                BasicImages[index].FitInWidget(HelperFunctions.GetShopIconTextureFilePath(), shopIconTextureName, GWTextureManager_UITextureExtensions.HorizontalAnchor.Left, GWTextureManager_UITextureExtensions.VerticalAnchor.Bottom, false);
            }, true);
            
        }
    }


    /// <summary>
    /// Sets the troop images.
    /// </summary>
    protected void SetupTroopImages(GWShopBundle[] bundleData)
    {
        if (TroopImages == null || TroopImages.Length <= 0)
            return;

        //  Get the shop data relevant to this data
        List<GWTroopData> troopData = new List<GWTroopData>();

        if (bundleData != null)
        {
            for (int i = 0; i < bundleData.Length; i++)
            {
                switch (bundleData[i].GetRewardType())
                {
                    case GWShopData.RewardTypes.Troop:
                    // Live event troops count as troops here and are also looked up as pets in the
                    // pet setup.
                    case GWShopData.RewardTypes.LiveEventTroop:
                        break;
                    default:
                        continue;
                }

                GWTroopData td = GWTroopDataMgr.Inst.GetTroopData(bundleData[i].RewardData);
                if (td != null)
                    troopData.Add(td);
            }
        }

        for (int j = 0; j < TroopImages.Length; j++)
        {
            // No matching reward hides every slot of this kind.
            if (troopData.Count == 0)
            {
                TroopImages[j].gameObject.SetActive(false);
                continue;
            }

            //  Set up transient data.
            GWTroopData targetTroop = troopData[j % troopData.Count];

            string fileName, fileBase;
            GWTextureManager_UITextureExtensions.HorizontalAnchor horizontalAnchor;

            int index = j;
            fileBase = targetTroop.FileBase;
            fileName = HelperFunctions.GetTroopTextureFilePath(fileBase);
            horizontalAnchor = GWTextureManager_UITextureExtensions.HorizontalAnchor.Left;

            string offerFilePath = HelperFunctions.GetOfferTroopFilePath(fileBase);
            // Offer art replaces the normal art only when requested and present in the texture
            // manager, and it is centred rather than left aligned.
            if (ShouldUseOffer && GWTextureManager.Inst.HasEntry(offerFilePath))
            {
                fileName = offerFilePath;
                fileBase = HelperFunctions.GetOfferTroopFileBase(fileBase);
                horizontalAnchor = GWTextureManager_UITextureExtensions.HorizontalAnchor.Center;
            }

            TroopImages[j].SetTextureName(fileName, fileBase, false, true, default(Rect), () =>
            {
                TroopImages[index].FitInWidget(fileName,
                    fileBase,
                    horizontalAnchor,
                    GWTextureManager_UITextureExtensions.VerticalAnchor.Bottom,
                    true);
                }, true);

            // Only the first troop's kingdom takes effect; later calls return early once the
            // background is set.
            SetKingdomTextureData(targetTroop);
        }
    }


    /// <summary>
    /// Sets the spell card images.
    /// </summary>
    protected void SetupWeaponImages(GWShopBundle[] bundleData)
    {
        if (WeaponImages == null || WeaponImages.Length <= 0)
            return;

        //  Get the shop data relevant to this data
        List<int> weaponData = new List<int>();
        if (bundleData != null)
        {
            for (int i = 0; i < bundleData.Length; i++)
            {
                GWShopData.RewardTypes type = bundleData[i].GetRewardType();
                if (type != GWShopData.RewardTypes.Weapon)
                    continue;

                Weapon weapon = GWGameState.Inst.WorldData.GetWeapon(bundleData[i].RewardData);
                if (weapon != null)
                    weaponData.Add(weapon.SpellId);
            }
        }

        for (int i = 0; i < WeaponImages.Length; i++)
        {
            if (weaponData.Count == 0)
            {
                WeaponImages[i].gameObject.SetActive(false);
                continue;
            }
            string spellCardFilebase = weaponData[i % weaponData.Count].SafeToString();
            WeaponImages[i].SetTextureName(HelperFunctions.GetSpellCardTextureFilePath(spellCardFilebase), spellCardFilebase);
        }

        // weapons always use the Soulforge background
        if (weaponData.Count > 0)
            SetKingdomTextureData("Soulforge");
    }


    /// <summary>
    /// Sets the pet images.
    /// </summary>
    protected void SetupPetImages(GWShopBundle[] bundleData)
    {
        if (PetImages == null || PetImages.Length <= 0)
            return;

        //  Get the shop data relevant to this data
        List<PetData> petData = new List<PetData>();
        if (bundleData != null)
        {
            for (int i = 0; i < bundleData.Length; i++)
            {
                switch (bundleData[i].GetRewardType())
                {
                    case GWShopData.RewardTypes.Pet:
                    case GWShopData.RewardTypes.LiveEventTroop:
                        break;
                    default:
                        continue;
                }

                PetData pd = PetDataMgr.Inst.GetPetData(bundleData[i].RewardData);
                if (pd != null)
                    petData.Add(pd);
            }
        }

        for (int j = 0; j < PetImages.Length; j++)
        {
            if (petData.Count == 0)
            {
                PetImages[j].gameObject.SetActive(false);
                continue;
            }

            PetData targetPet = petData[j % petData.Count];

            int index = j;
            string filebase = targetPet.FileBase;

            PetImages[j].SetTextureName(HelperFunctions.GetPetTextureFilePath(filebase), filebase, false, true, default(Rect), () =>
            {
                PetImages[index].FitInWidget(HelperFunctions.GetPetTextureFilePath(filebase),
                    filebase,
                    GWTextureManager_UITextureExtensions.HorizontalAnchor.Left,
                    GWTextureManager_UITextureExtensions.VerticalAnchor.Bottom,
                    true);
            }, true);

            SetKingdomTextureData(targetPet);
        }
    }


    /// <summary>
    /// Sets the trait stone images.
    /// </summary>
    protected void SetupTraitstoneImages(GWShopBundle[] bundleData)
    {
        if (TraitstoneImages == null || TraitstoneImages.Length <= 0)
            return;

        //  Get the shop data relevant to this data
        List<int> shopData = new List<int>();
        if (bundleData != null)
        {
            for (int i = 0; i < bundleData.Length; i++)
            {
                if (bundleData[i].GetRewardType() != GWShopData.RewardTypes.TraitStones)
                    continue;

                shopData.Add(bundleData[i].RewardData);
            }
        }

        // Stones sort in ascending id order, with the comparer's special case for id 39 applied.
        shopData.Sort(SortTraitStones);

        //  Loop through the texture array and set the picture...
        for (int i = 0; i < TraitstoneImages.Length; i++)
        {
            if (shopData.Count == 0)
            {
                TraitstoneImages[i].gameObject.SetActive(false);
                continue;
            }

            // Coroutines run on the game state object, so loading continues even if this icon is
            // disabled.
            GWGameState.Inst.StartCoroutine(IconTextureHelper.SetRuneImage(TraitstoneImages[i], shopData[i % shopData.Count], null));
        }
    }


    /// <summary>
    /// Sets up the avatar image for race and skin rewards.
    /// </summary>
    protected void SetupAvatarImage(GWShopBundle[] bundleData)
    {
        if (AvatarHolder == null || AvatarPrefab == null)
            return;

        //  Get the shop data relevant to this data
        int race = -1;
        int skin = -1;
        if (bundleData != null)
        {
            for (int i = 0; i < bundleData.Length; i++)
            {
                // With several race or skin rewards, the last one of each type wins.
                if (bundleData[i].GetRewardType() == GWShopData.RewardTypes.Race)
                {
                    race = bundleData[i].RewardData;
                }
                else if (bundleData[i].GetRewardType() == GWShopData.RewardTypes.Skin)
                {
                    skin = bundleData[i].RewardData;
                }
            }
        }

        // Neither race nor skin found hides the avatar holder.
        if (race < 0 && skin < 0)
        {
            AvatarHolder.gameObject.SetActive(false);
            return;
        }

        // The avatar instance is reused across calls so re-initialising does not add another
        // child.
        if (usedAvatar == null)
            usedAvatar = AvatarHolder.gameObject.InstantiateChild<Avatar>(AvatarPrefab, null);

        // Starts from a copy of the player's avatar so unrewarded parts match the player.
        AvatarData avatarData = new AvatarData(GWGameState.Inst.UserData.AvatarData);

        if (race >= 0)
        {
            avatarData.Race       = (Avatar.Races)race;
            // The alternate race look is reset since it may not exist for the new race.
            avatarData.RaceAlt    = 0;

            // These two races force a fixed gender, so the preview never shows a combination the
            // player's gender would otherwise carry over.
            if (avatarData.Race == Avatar.Races.Lapina)
                avatarData.Gender = Avatar.Genders.Female;
            else if (avatarData.Race == Avatar.Races.Dwarf)
                avatarData.Gender = Avatar.Genders.Male;
        }

        if (skin >= 0)
        {
            // One skin value drives both armour and helmet.
            avatarData.CostumeArmor = skin;
            avatarData.CostumeHelmet = skin;
        }

        usedAvatar.Init(avatarData);
        // Drawn at the holder's depth, which SetStartDepth places above the other widgets.
        usedAvatar.SetDepth(AvatarHolder.depth);
        
        SetKingdomTextureData(usedAvatar);
    }

    /// <summary>
    /// Sets the kingdom shield images.
    /// </summary>
    protected void SetupKingdomShieldImages(GWShopBundle[] bundleData)
    {
        if (KingdomShieldImages == null || KingdomShieldImages.Length <= 0)
            return;

        //  Create diferent lists of the different types of images we need.
        List<GWTroopData>   troopData = new List<GWTroopData>();
        List<AssetBundleLink> shieldData = new List<AssetBundleLink>();


        //  Collect the troops and shields for each bundle.
        if (bundleData != null)
        {
            for (int i = 0; i < bundleData.Length; i++)
            {
                GWShopData.RewardTypes type = bundleData[i].GetRewardType();
                switch (type)
                {
                    case GWShopData.RewardTypes.Troop:
                    case GWShopData.RewardTypes.LiveEventPoolTroop:
                    case GWShopData.RewardTypes.LiveEventTroop: 
                        break;
                    default:                
                        continue;
                }

                int rewardData = bundleData[i].RewardData;
                int rewardTroopId = rewardData;

                if (type == GWShopData.RewardTypes.LiveEventPoolTroop)
                {
                    // Pool troops carry a live event id; the shown troop is that event's gacha
                    // troop, or the raw id if the event is missing.
                    LiveEventsData LEData = GWGameState.Inst.GetLiveEventData(bundleData[i].RewardData);
                    if (LEData != null)
                        rewardTroopId = LEData.GachaTroop;
                }

                GWTroopData troop = GWTroopDataMgr.Inst.GetTroopData(rewardTroopId);
                if (troop != null)
                {
                    troopData.Add(troop);

                    //add the troop's kingdom shield for plain troops and for live event types 1 and 7
                    if (type == GWShopData.RewardTypes.Troop || rewardData == 1 || rewardData == 7)
                    {
                        KingdomData kd = troop.GetKingdom(0);
                        shieldData.Add(new AssetBundleLink(HelperFunctions.GetShieldTextureFilePath(false, kd.MapIndex), kd.FileBase));
                    }
                }

                // The same id is also tried as a hero class; a match adds a class shield and its
                // kingdom background.
                HeroClassData heroClass = GWGameState.Inst.WorldData.GetHeroClass(rewardTroopId);
                if (heroClass != null)
                {
                    shieldData.Add(new AssetBundleLink(HelperFunctions.GetClassShieldFilePath(), heroClass.Code));
                    SetKingdomTextureData(heroClass);
                }

                // Other live event values from 0 to 9, except 1, 5 and 7, get that event's shield;
                // 5 gets the PetRescue shield below. This also matches plain troops whose id falls
                // in that range.
                if((rewardData >= 0 && rewardData < 10) && (rewardData != 1 && rewardData != 5 && rewardData != 7))
                {
                    //add live event initial shields and logos
                    shieldData.Add(new AssetBundleLink(HelperFunctions.GetShieldTextureFilePath(true, 0), SetKingdomBackdrop.GetLiveEventsBackgroundName((LiveEventsData.EventType)bundleData[i].RewardData)));
                }

                if(rewardData == 5)
                {
                    shieldData.Add(new AssetBundleLink(HelperFunctions.GetShieldTextureFilePath(true, 0), "PetRescue"));
                }
            }
        }

        for (int i = 0; i < KingdomShieldImages.Length; i++)
        {
            if (shieldData.Count == 0)
            {
                KingdomShieldImages[i].gameObject.SetActive(false);
                continue;
            }

            var thisShieldDisplay = shieldData[i % shieldData.Count];

            int index = i;
            // The slot cycles through shields as the troop slots do, centred both ways.
            KingdomShieldImages[i].SetTextureName(thisShieldDisplay.FileName, thisShieldDisplay.FileBase, false, true, default(Rect), () =>
            {
                KingdomShieldImages[index].FitInWidget(thisShieldDisplay.FileName,
                    thisShieldDisplay.FileBase,
                    GWTextureManager_UITextureExtensions.HorizontalAnchor.Center,
                    GWTextureManager_UITextureExtensions.VerticalAnchor.Center,
                    true);
            }, true);
            
        }

        // Troop kingdoms are applied after the loop, so a hero class background set above takes
        // priority.
        for (int i = 0; i < troopData.Count; i++)
        {
            SetKingdomTextureData(troopData[i]);
        }
    }


    /// <summary>
    /// Sets up the ingot images.
    /// </summary>
    /// <param name="bundleData">Bundle data.</param>
    protected void SetupIngotImages(GWShopBundle[] bundleData)
    {
        if (IngotImages == null || IngotImages.Length <= 0)
            return;

        //  Get the shop data relevant to this data
        List<int> iconIds = new List<int>();
        if (bundleData != null)
        {
            for (int i = 0; i < bundleData.Length; i++)
            {
                if (bundleData[i].GetRewardType() != GWShopData.RewardTypes.Ingots)
                    continue;

                iconIds.Add(bundleData[i].RewardData);
            }
        }

        //  Sort shop ids by highest cost shown first (always next to back button)
        iconIds.Sort((int a, int b) => { return -a.CompareTo(b); });

        //  Loop through the texture array and set the picture...
        for (int i = 0; i < IngotImages.Length; i++)
        {
            if (iconIds.Count == 0)
            {
                IngotImages[i].gameObject.SetActive(false);
                continue;
            }
            GWGameState.Inst.StartCoroutine(IconTextureHelper.SetIngotImage(IngotImages[i], iconIds[i % iconIds.Count], null));
        }
    }


    /// <summary>
    /// Sorts the traitstones.
    /// </summary>
    public static int SortTraitStones(int a, int b)
    {
        //  Frozen Heart always shows first.
        if (a == 39 && b != 39)
            return -1;
        if (b == 39 && a != 39)
            return 1;

        return a.CompareTo(b);
    }
    #endregion


    #region Background Image Setting
    /// <summary>
    /// Sets the backround texture data.  Useful for knowing what data should be used for the icon's background.
    /// </summary>
    public void SetHomeKingdomTextureData()
    {
        // Like every overload below, this is a no-op once any background has been set.
        if (kingdomBackgroundSet)
            return;

        SetKingdomTextureData(KingdomDataMgr.Inst.GetKingdomData(GWGameState.Inst.UserData.HomeKingdomId));
    }


    /// <summary>
    /// Sets the kingdom texture data specifically.  Useful for opening your shop from the Kingdom Map Panel
    /// </summary>
    public void SetKingdomTextureData(GWTroopData troopData)
    {
        if (kingdomBackgroundSet)
            return;

        if (troopData == null)
            return;

        SetKingdomTextureData(troopData.GetKingdom(0));
    }


    /// <summary>
    /// Sets the kingdom texture data specifically.  Useful for opening your shop from the Kingdom Map Panel
    /// </summary>
    public void SetKingdomTextureData(PetData petdata)
    {
        if (kingdomBackgroundSet)
            return;

        if (petdata == null)
            return;

        SetKingdomTextureData(KingdomDataMgr.Inst.GetKingdomData(petdata.KingdomId));
    }

    /// <summary>
    /// Sets the kingdom texture data.
    /// </summary>
    public void SetKingdomTextureData(Avatar avatar)
    {
        if (kingdomBackgroundSet)
            return;

        if (avatar == null)
            return;

        AvatarSkin currentSkin = avatar.CurrentSkin;
        if (currentSkin != null)
        {
            SetKingdomTextureData(KingdomDataMgr.Inst.GetKingdomData(currentSkin.KingdomId));
        }
    }


    /// <summary>
    /// Sets the kingdom texture data specifically.
    /// </summary>
    public void SetKingdomTextureData(KingdomData kingdomData)
    {
        if (kingdomBackgroundSet)
            return;

        if (kingdomData == null)
            return;

        SetKingdomTextureData(kingdomData.FileBase);
    }


    /// <summary>
    /// Sets the kingdom texture data specifically.
    /// </summary>
    public void SetKingdomTextureData(HeroClassData classData)
    {
        if (kingdomBackgroundSet)
            return;

        if (classData == null)
            return;

        SetKingdomTextureData(KingdomDataMgr.Inst.GetKingdomData(classData.KingdomId));
    }


    /// <summary>
    /// Sets the kingdom texture data specifically.
    /// </summary>
    public void SetKingdomTextureData(string fileBase)
    {
        // Single point that commits the background; null or empty file bases leave it unset so a
        // later source can still supply one.
        if (kingdomBackgroundSet)
            return;

        if (string.IsNullOrEmpty(fileBase))
            return;

        KingdomBackgroundLink.FileName = HelperFunctions.GetBackgroundTextureFilePath(fileBase);
        KingdomBackgroundLink.FileBase = fileBase;

        kingdomBackgroundSet = true;
    }
    #endregion
}
