/*
 * Fills one draggable row of an unlocks list from either an UnlockData record or a SimpleReward:
 * it sets a quantity label, a name label tinted by rarity, an icon and a new-item marker, then
 * runs achievement checks and sends a weaponGained event for known weapons. For UnlockData,
 * ResolveListType classifies the record first, and the quantity, name, colour and image helpers
 * all switch on that category; for SimpleReward the reward type from AsRewardTypeContainer plays
 * that role. The entry keeps whichever source it was given in Data or Reward, and OnSelection
 * later uses it to open a detail menu or a help popup. The static resolvers can be used without an
 * instance.
 */
using Dalnorex.Utility;
using System.Collections;
using UnityEngine;
using Port;
using System.Collections.Generic;

public class UnlocksListEntry : GWButtonDraggable
{
    /// <summary>
    /// Categories that ResolveListType assigns to an UnlockData record; ERROR is the fallback when
    /// no field or key matches, and is also the value an entry keeps until SetDataFromUnlockData
    /// runs.
    /// </summary>
    public enum ListTypes
    {
        Troop,
        Weapon,
        Rune,
        Jewel,
        JewelDiamond,
        JewelShard,
        Gold,
        Gems,
        Souls,
        Glory,
        TreasureMaps,
        Skin,
        Keys,
        GuildSeals,
        Race,
        Subscription,
        VIP,
        TeamSlot,
        Orb,
        VaultKeys,
        LiveEventEnergy,
        Pet,
        PetFood,
        Ingots,
        ChampionXP,
        ChampionLevelUp,
        ChampionTraitsUnlocked,
        ChaosShards,
        FactionRenown,
        DelveAttempts,
        Gift,
        LiveEventScroll,
        ForgeScroll,
        ChatPortrait,
        ChatTitle,
        ChatEmoji,
        ChatSticker,
        LiveEventPotion,
        ERROR
    }

    public UITexture Texture;
    public UILabel QuantityLabel;
    public UILabel NameLabel;
    public UILabel NewLabel;
    public GWSizer ParentSizer;
    /// <summary>
    /// Stays ERROR for entries filled through SetDataFromSimpleReward, since only the UnlockData
    /// path assigns it.
    /// </summary>
    private UnlocksListEntry.ListTypes ListType = UnlocksListEntry.ListTypes.ERROR;
    /// <summary>
    /// Reads and writes the alpha of the inherited Background widget, so fading the entry means
    /// fading that widget.
    /// </summary>
    private float Alpha
    {
        get
        {
            return this.Background.alpha;
        }
        set
        {
            this.Background.alpha = value;
        }
    }
    /// <summary>
    /// Entries start fully transparent once Unity calls Start; the alpha has to be raised elsewhere
    /// for the row to show.
    /// </summary>
    private void Start()
    {
        this.Alpha = 0f;
    }
    /// <summary>
    /// Exactly one of Data and Reward is filled, depending on which SetData method ran; OnSelection
    /// tests Data first, so Data wins if both were ever set.
    /// </summary>
    private UnlockData Data;
    private SimpleReward Reward;
    /// <summary>
    /// Order matters here: ListType must be resolved before the label, colour and image helpers
    /// read it, and the name label must be filled before UpdateImage, because for keys
    /// SetCommonImage trims the text already in NameLabel.
    /// </summary>
    public void SetDataFromUnlockData(UnlockData data)
    {
        this.Data = data;

        // Stored on the instance so UpdateImage and OnSelection reuse this classification instead
        // of recomputing it.
        this.ListType = ResolveListType();

        // Set Quantity and Name
        UILabelExtensionEx.TextId(this.QuantityLabel, ResolveQuantityString(this.ListType, this.Data));
        this.QuantityLabel.color = ResolveTextColor(this.ListType, data);
        if (this.ListType == ListTypes.Keys)
        {
            UILabelExtensionEx.TextId(this.NameLabel, this.ResolveName(), string.Empty);
        }
        else
        {
            UILabelExtensionEx.TextId(this.NameLabel, this.ResolveName());
        }
        // The name shares the quantity's colour, so both labels carry the same rarity tint (white
        // for most categories).
        this.NameLabel.color = this.QuantityLabel.color;

        // Call the appropriate image setter
        this.UpdateImage();

        // Set New
        this.NewLabel.gameObject.SetActive(this.Data.New);

        // Check Achievements
        CheckAchievements(); 

        // Tests WeaponId directly rather than ListType, so the event fires whenever a weapon id is
        // present and the weapon is known, even if a RewardType took priority in classification;
        // each call sends it again.
        if (data.WeaponId > 0)
        {
            Weapon weapon = GWGameState.Inst.WorldData.GetWeapon(data.WeaponId);
            if (weapon != null)
            {
                // Send weaponGained
                GoWUtilities.SendEvent(
                    "weaponGained",
                    new GenericObject(
                        "weaponName", weapon.ReferenceName,
                        "weaponRarity", Hero.GetRarityString(weapon.GetRarityIndex()))
                );
            }
        }
    }

    /// <summary>
    /// Counterpart of SetDataFromUnlockData for SimpleReward input; it leaves ListType at ERROR and
    /// routes everything through the reward's type and id, using SetImage rather than UpdateImage.
    /// </summary>
    public void SetDataFromSimpleReward(SimpleReward reward)
    {
        this.Reward = reward;

        // Set Quantity and Name
        UILabelExtensionEx.TextId(this.QuantityLabel, ResolveQuantityString(reward));
        this.QuantityLabel.color = ResolveTextColor(reward);
        // The localized name comes straight from the reward type, id and amount, so no ListTypes
        // mapping is involved on this path.
        this.NameLabel.text = RewardTypeHelperFunctions.GetNameLocalized(reward.AsRewardTypeContainer.RewardType, reward.AsRewardTypeContainer.Id, reward.Amount);
        this.NameLabel.color = this.QuantityLabel.color;

        // Call the appropriate image setter
        this.SetImage(reward);

        // Set New
        this.NewLabel.gameObject.SetActive(reward.New);

        // Check Achievements
        CheckAchievements(reward);

        if (reward.AsRewardTypeContainer.RewardType == RewardType.Weapon)
        {
            Weapon weapon = GWGameState.Inst.WorldData.GetWeapon(reward.AsRewardTypeContainer.Id);
            if (weapon != null)
            {
                // Send weaponGained
                GoWUtilities.SendEvent(
                    "weaponGained",
                    new GenericObject(
                        "weaponName", weapon.ReferenceName,
                        "weaponRarity", Hero.GetRarityString(weapon.GetRarityIndex()))
                );
            }
        }
    }

    /// <summary>
    /// Instance shortcut over the static resolver; it needs Data to be set, so it only works after
    /// SetDataFromUnlockData.
    /// </summary>
    public UnlocksListEntry.ListTypes ResolveListType()
    {
        return UnlocksListEntry.ResolveListType(this.Data);
    }

    /// <summary>
    /// Checks run in a fixed priority and the first hit wins: an explicit RewardType beats every id
    /// or amount field, and for example a record with TroopId 5 and RuneAmount 2 becomes Troop.
    /// Diamonds are checked before shards, and shards before plain jewels.
    /// </summary>
    public static UnlocksListEntry.ListTypes ResolveListType(UnlockData Data)
    {
        if (Data.RewardType != GWShopData.RewardTypes.None)
        {
            // Turns the enum name into lowercase text and maps it through the ToUnlocksListType
            // string extension.
            return Data.RewardType.ToString().ToLowerInvariant().ToUnlocksListType();
        }
        else if (Data.TroopId > 0)
        {
            return UnlocksListEntry.ListTypes.Troop;
        }
        else if (Data.RuneAmount > 0)
        {
            return UnlocksListEntry.ListTypes.Rune;
        }
        else if (Data.DiamondAmount > 0)
        {
            return UnlocksListEntry.ListTypes.JewelDiamond;
        }
        else if (Data.JewelShards > 0)
        {
            return UnlocksListEntry.ListTypes.JewelShard;
        }
        else if (Data.JewelAmount > 0)
        {
            return UnlocksListEntry.ListTypes.Jewel;
        }
        else if (Data.WeaponId > 0)
        {
            return UnlocksListEntry.ListTypes.Weapon;
        }
        else if (Data.SkinId > 0)
        {
            return UnlocksListEntry.ListTypes.Skin;
        }
        else if (Data.Race > 0)
        {
            return UnlocksListEntry.ListTypes.Race;
        }
        else if (Data.Team > 0)
        {
            return UnlocksListEntry.ListTypes.TeamSlot;
        }
        else if (Data.OrbAmount > 0)
        {
            return UnlocksListEntry.ListTypes.Orb;
        }
        else if (Data.LiveEventEnergyId >= 0)
        {
            return UnlocksListEntry.ListTypes.LiveEventEnergy;
        }

        // Last resort: classify by the localization key held in ListType.
        switch (Data.ListType)
        {
            case "[GOLD]":
                return UnlocksListEntry.ListTypes.Gold;
            case "[GEMS]":
                return UnlocksListEntry.ListTypes.Gems;
            case "[SOULS]":
                return UnlocksListEntry.ListTypes.Souls;
            case "[GLORY]":
                return UnlocksListEntry.ListTypes.Glory;
            case "[TREASURE_MAPS]":
                return UnlocksListEntry.ListTypes.TreasureMaps;
            case "[SEALS]":
                return UnlocksListEntry.ListTypes.GuildSeals;
            case "[GROWTHPACK]":
            case "[SUBSCRIPTION]":
                return UnlocksListEntry.ListTypes.Subscription;
            case "[VIP_POINTS]":
                return UnlocksListEntry.ListTypes.VIP;
            case "[VAULT_KEYS]":
                return UnlocksListEntry.ListTypes.VaultKeys;
            case "[EMOJI_PACK]":
                return UnlocksListEntry.ListTypes.ChatEmoji;
            case "[PORTRAIT]":
                return UnlocksListEntry.ListTypes.ChatPortrait;
            case "[TITLE]":
                return UnlocksListEntry.ListTypes.ChatTitle;
            case "[STICKER]":
                return UnlocksListEntry.ListTypes.ChatSticker;
            default:
                // Any key containing KEYTYPE, such as "[KEYTYPE_3]", counts as a key;
                // SetCommonImage and OnSelection parse the number out of it later.
                if (Data.ListType.Contains("KEYTYPE"))
                {
                    return UnlocksListEntry.ListTypes.Keys;
                }
                break;
        }

        return UnlocksListEntry.ListTypes.ERROR;
    }

    /// <summary>
    /// Builds the quantity text: troops, runes, weapons and ingots get an "x" prefix, so a troop
    /// with TroopAmount 3 shows "x3" (digits localized by LocalizeInt), other categories show the
    /// bare number, and races and subscriptions show nothing at all.
    /// </summary>
    public static string ResolveQuantityString(ListTypes ListType, UnlockData data)
    {
        string quantityString = string.Empty;
        if ((ListType == ListTypes.Troop || ListType == ListTypes.Rune || ListType == ListTypes.Weapon || ListType == ListTypes.Ingots))
        {
            quantityString = "x";
        }

        quantityString += ResolveQuantity(data).LocalizeInt();

        // The count is computed first and then discarded for these types, because they read as a
        // single unlock rather than an amount.
        if (ListType == ListTypes.Race || ListType == ListTypes.Subscription)
        {
            quantityString = string.Empty;
        }

        return quantityString;
    }

    /// <summary>
    /// Same rules as the UnlockData overload, keyed on the reward type; avatars, growth packs and
    /// every subscription reward type get an empty quantity.
    /// </summary>
    public static string ResolveQuantityString(SimpleReward reward)
    {
        string quantityString = string.Empty;
        if (reward.AsRewardTypeContainer.RewardType == RewardType.Troop ||
            reward.AsRewardTypeContainer.RewardType == RewardType.Rune ||
            reward.AsRewardTypeContainer.RewardType == RewardType.Weapon ||
            reward.AsRewardTypeContainer.RewardType == RewardType.Ingots)
        {
            quantityString = "x";
        }

        quantityString += ResolveQuantity(reward).LocalizeInt();

        if (reward.AsRewardTypeContainer.RewardType == RewardType.Avatar ||
            reward.AsRewardTypeContainer.RewardType == RewardType.GrowthPack ||
            reward.AsRewardTypeContainer.RewardType == RewardType.Subscription ||
            reward.AsRewardTypeContainer.RewardType == RewardType.SubscriptionGem ||
            reward.AsRewardTypeContainer.RewardType == RewardType.SubscriptionGold ||
            reward.AsRewardTypeContainer.RewardType == RewardType.SubscriptionPathToGlory ||
            reward.AsRewardTypeContainer.RewardType == RewardType.SubscriptionRingOfWonder ||
            reward.AsRewardTypeContainer.RewardType == RewardType.SubscriptionSoul ||
            reward.AsRewardTypeContainer.RewardType == RewardType.SubscriptionTreasureMap)
        {
            quantityString = string.Empty;
        }

        return quantityString;
    }

    /// <summary>
    /// Instance shortcut; like ResolveListType it depends on Data already being set.
    /// </summary>
    public int ResolveQuantity()
    {
        return UnlocksListEntry.ResolveQuantity(this.Data);
    }

    public static int ResolveQuantity(SimpleReward Data)
    {
        return Data.Amount;
    }

    /// <summary>
    /// Reclassifies the record on each call and picks the matching amount field; weapons, skins,
    /// races and subscriptions always count as 1, team slots report the slot number in Team, and
    /// every category without a case here, gold for instance, falls back to the generic Amount.
    /// </summary>
    public static int ResolveQuantity(UnlockData Data)
    {
        switch (UnlocksListEntry.ResolveListType(Data))
        {
            case UnlocksListEntry.ListTypes.Troop:
                return Data.TroopAmount;
            case UnlocksListEntry.ListTypes.Rune:
                return Data.RuneAmount;
            case UnlocksListEntry.ListTypes.Weapon:
                return 1;
            case UnlocksListEntry.ListTypes.Skin:
                return 1;
            case UnlocksListEntry.ListTypes.Race:
                return 1;
            case UnlocksListEntry.ListTypes.Subscription:
                return 1;
            case UnlocksListEntry.ListTypes.TeamSlot:
                return Data.Team;
            case UnlocksListEntry.ListTypes.Jewel:
                return Data.JewelAmount;
            case UnlocksListEntry.ListTypes.JewelDiamond:
                return Data.DiamondAmount;
            case UnlocksListEntry.ListTypes.JewelShard:
                return Data.JewelShards;
            case UnlocksListEntry.ListTypes.Orb:
                return Data.OrbAmount;
            default:
                break;
        }

        return Data.Amount;
    }
    
    public string ResolveName()
    {
        return UnlocksListEntry.ResolveName(this.Data);
    }
    
    /// <summary>
    /// Returns either a display string or a localization key: troops, pets, weapons, skins,
    /// champion and faction entries and emoji packs are looked up in their data managers,
    /// currency-like categories use the record's Name, and anything else falls through to the raw
    /// ListType key such as "[GOLD]".
    /// </summary>
    public static string ResolveName(UnlockData data)
    {
        switch (UnlocksListEntry.ResolveListType(data))
        {
            case UnlocksListEntry.ListTypes.Troop:
                // Troop, pet, weapon and skin lookups dereference the result directly, so they
                // rely on the id existing in the loaded data; the champion, faction and emoji
                // cases below check for null and return an empty string instead.
                return GWTroopDataMgr.Inst.GetTroopData(data.TroopId).GetTroopName();
            case UnlocksListEntry.ListTypes.Pet:
                return PetDataMgr.Inst.GetPetData(data.Id).LocalizedName;
            case UnlocksListEntry.ListTypes.Weapon:
                return GWGameState.Inst.WorldData.GetWeapon(data.WeaponId).LocalizedName;
            case UnlocksListEntry.ListTypes.Skin:
                return GWGameState.Inst.WorldData.GetAvatarSkin(data.SkinId).Name;
            case UnlocksListEntry.ListTypes.Race:
                // Race is stored zero-based but the key is one-based: Race 2 gives
                // "[UNLOCK_RACE_3]".
                return string.Format("[UNLOCK_RACE_{0}]", data.Race + 1);
            case UnlocksListEntry.ListTypes.TeamSlot:
                // Plural key when more than one slot is granted: Team 2 gives "[NEW_TEAMS]", Team
                // 1 gives "[NEW_TEAM]".
                return LocalizationMgr.GetText((data.Team > 1) ? "[NEW_TEAMS]" : "[NEW_TEAM]", new object[0]);
            case UnlocksListEntry.ListTypes.ChampionLevelUp:
                HeroClassData heroClassData = GWGameState.Inst.WorldData.GetHeroClass(data.Id);
                if(heroClassData != null)
                {
                    // Fetches the template entry and fills it with the localized class name as its
                    // single argument.
                    return LocalizationMgr.GetText(LocalizationMgr.Inst.GetEntry("[CLASS_CHAMPION_LEVELUP]"), new object[]
                    {
                        LocalizationMgr.GetText(heroClassData.Name)
                    });
                }
                return string.Empty;
            case UnlocksListEntry.ListTypes.ChampionTraitsUnlocked:
                HeroClassData heroClassData1 = GWGameState.Inst.WorldData.GetHeroClass(data.Id);
                if(heroClassData1 != null)
                {
                    return LocalizationMgr.GetText(LocalizationMgr.Inst.GetEntry("[CLASS_CHAMPION_TRAIT_UNLOCKED]"), new object[]
                    {
                        LocalizationMgr.GetText(heroClassData1.Name)
                    });
                }
                return string.Empty;
            case UnlocksListEntry.ListTypes.FactionRenown:
                KingdomData kingdomData = KingdomDataMgr.Inst.GetKingdomData(data.Id);
                if(kingdomData != null)
                {
                    return LocalizationMgr.GetText("[FACTION_RENOWN]", new object[]
                    {
                        LocalizationMgr.GetText(kingdomData.Name)
                    });
                }
                return string.Empty;
            case UnlocksListEntry.ListTypes.ChatEmoji:
                EmojiPack emojiPack = EmojiMgr.GetEmojiPack(data.Id);
                if(emojiPack != null)
                {
                    return emojiPack.LocalizedName;
                }
                return string.Empty;
            case UnlocksListEntry.ListTypes.Rune:
            case UnlocksListEntry.ListTypes.Jewel:
            case UnlocksListEntry.ListTypes.JewelDiamond:
            case UnlocksListEntry.ListTypes.JewelShard:
            case UnlocksListEntry.ListTypes.Subscription:
            case UnlocksListEntry.ListTypes.Orb:
            case UnlocksListEntry.ListTypes.LiveEventEnergy:
            case UnlocksListEntry.ListTypes.PetFood:
            case UnlocksListEntry.ListTypes.Ingots:
            case UnlocksListEntry.ListTypes.ChampionXP:
            case UnlocksListEntry.ListTypes.ChaosShards:
            case UnlocksListEntry.ListTypes.DelveAttempts:
            case UnlocksListEntry.ListTypes.Gift:
            case UnlocksListEntry.ListTypes.LiveEventScroll:
            case UnlocksListEntry.ListTypes.ForgeScroll:
            case UnlocksListEntry.ListTypes.LiveEventPotion:
                return data.Name;
            default:
                break;
        }

        // The unmatched key is returned unchanged, so categories like Gold, Gems or Keys rely on
        // their ListType key for the name.
        return data.ListType;
    }

    /// <summary>
    /// Only troops, runes, weapons and ingots are tinted by rarity; every other category is white.
    /// </summary>
    public static Color ResolveTextColor(ListTypes listType, UnlockData data)
    {
        switch (listType)
        {
            case ListTypes.Troop:
                return GWTroopDataMgr.Inst.GetTroopRarityColor(data.TroopId);
            case ListTypes.Rune:
                return GWGameState.Inst.GetRuneRarityColor(data.RuneId);
            case ListTypes.Weapon:
                {
                    // Starts at rarity 0 so a weapon id that is not found still gets the lowest
                    // rarity colour instead of failing.
                    int rarityIndex = 0;
                    Weapon weapon = GWGameState.Inst.WorldData.GetWeapon(data.WeaponId);
                    if(weapon != null)
                        rarityIndex = weapon.GetRarityIndex();
                    return GWTroopDataMgr.Inst.GetRarityColor(rarityIndex);
                }
            case ListTypes.Ingots:
                // The ingot's Id is passed directly as the rarity index.
                return GWTroopDataMgr.Inst.GetRarityColor(data.Id);
            default:
                return Color.white;
        }
    }

    /// <summary>
    /// Mirrors the UnlockData overload, taking the id from the reward container for every lookup.
    /// </summary>
    public static Color ResolveTextColor(SimpleReward reward)
    {
        switch (reward.AsRewardTypeContainer.RewardType)
        {
            case RewardType.Troop:
                return GWTroopDataMgr.Inst.GetTroopRarityColor(reward.AsRewardTypeContainer.Id);
            case RewardType.Rune:
                return GWGameState.Inst.GetRuneRarityColor(reward.AsRewardTypeContainer.Id);
            case RewardType.Weapon:
                {
                    int rarityIndex = 0;
                    Weapon weapon = GWGameState.Inst.WorldData.GetWeapon(reward.AsRewardTypeContainer.Id);
                    if (weapon != null)
                        rarityIndex = weapon.GetRarityIndex();
                    return GWTroopDataMgr.Inst.GetRarityColor(rarityIndex);
                }
            case RewardType.Ingots:
                return GWTroopDataMgr.Inst.GetRarityColor(reward.AsRewardTypeContainer.Id);
            default:
                return Color.white;
        }
    }

    /// <summary>
    /// Always shows the texture object and leaves icon choice entirely to IconTextureHelper based
    /// on reward type and id.
    /// </summary>
    public void SetImage(SimpleReward reward)
    {
        this.Texture.gameObject.SetActive(true);
        IconTextureHelper.SetTextureFromType(reward.AsRewardTypeContainer.RewardType, reward.AsRewardTypeContainer.Id, this.Texture, null);
    }

    /// <summary>
    /// Troops, runes, jewels, weapons, skins and races load through coroutines started on this
    /// component, so their icons arrive over later frames; subscriptions and the default branch set
    /// the texture in the same call.
    /// </summary>
    public void UpdateImage()
    {
        switch (this.ListType)
        {
            case ListTypes.Troop:
                StartCoroutine(this.SetTroopImage());
                break;
            case ListTypes.Rune:
                this.Texture.gameObject.SetActive(true);
                StartCoroutine(this.Texture.SetRuneImage(this.Data.RuneId, new IconTextureOptions() { TrimEmptyEdges = true }));
                break;
            case ListTypes.Jewel:
            case ListTypes.JewelDiamond:
            case ListTypes.JewelShard:
                StartCoroutine(this.SetJewelImage(this.ListType));
                break;
            case ListTypes.Weapon:
                StartCoroutine(this.SetWeaponImage());
                break;            
            case ListTypes.Skin:
                StartCoroutine(SetSkinImage());
                break;
            case ListTypes.Subscription:
                {
                    // Hack to bypass the removal of the ring of wonder growth pack
                    RewardType t = (Data != null && Data.Name == "[RING_OF_WONDER]") ? RewardType.SubscriptionRingOfWonder : RewardType.Subscription;

                    IconTextureHelper.SetTextureFromType(t, 0, this.Texture, null);
                }
                break;
            case ListTypes.Race:
                // Race is passed as the avatar index for the icon.
                StartCoroutine(this.Texture.SetAvatarImage(this.Data.Race, null));
                break;
            default:
                SetCommonImage();
                break;
        }
    }

    /// <summary>
    /// Yields on the helper's result so the coroutine finishes only once the troop icon is set.
    /// </summary>
    public IEnumerator SetTroopImage()
    {
        Texture.gameObject.SetActive(true);
        yield return IconTextureHelper.SetTextureFromType(RewardType.Troop, this.Data.TroopId, Texture, null);
    }

    public IEnumerator SetWeaponImage()
    {
        this.Texture.gameObject.SetActive(true);
        yield return IconTextureHelper.SetTextureFromType(RewardType.Weapon, this.Data.WeaponId, this.Texture, null);
    }

    /// <summary>
    /// Picks a sprite name inside the runes atlas: diamonds and shards use fixed names, while
    /// jewels use a two-digit suffix, so JewelId 7 gives "Jewel07" and 12 gives "Jewel12". Any
    /// other type leaves the name null and nothing is loaded.
    /// </summary>
    public IEnumerator SetJewelImage(UnlocksListEntry.ListTypes type)
    {
        this.Texture.gameObject.SetActive(true);
        string atlasImageName = null;
        switch (type)
        {
            case UnlocksListEntry.ListTypes.JewelDiamond:
                atlasImageName = "JewelDiamond";
                break;
            case UnlocksListEntry.ListTypes.JewelShard:
                atlasImageName = "JewelShard";
                break;
            case UnlocksListEntry.ListTypes.Jewel:
                atlasImageName = string.Format("Jewel{0:D2}", this.Data.JewelId);
                break;
        }

        if (!string.IsNullOrEmpty(atlasImageName))
        {
            bool alterTextureSize = false;
            bool alterRotation = true;
            // The atlas path includes the asset quality folder, so each quality level loads its
            // own copy of the atlas.
            string filePath = string.Format("Graphics/{0}/Runes.png", GWAssetManager.ASSETS_QUALITY);
            // Fitting must wait for this load to finish, since FitInWidget sizes the widget to the
            // sprite just applied.
            yield return Texture.SetTextureName(filePath, atlasImageName, alterTextureSize, alterRotation, default(Rect), null, false);
            Texture.FitInWidget(filePath, atlasImageName, GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Center, false);
        }
    }


    public IEnumerator SetSkinImage()
    {
        this.Texture.gameObject.SetActive(true);
        // Passed as the UV region, so only a 0.45-by-0.45 part of the skin image starting at
        // (0.24, 0.45) is shown.
        Rect uvRect = new Rect(0.24f, 0.45f, 0.45f, 0.45f);
        yield return this.Texture.SetTextureName(string.Format("Graphics/{0}/Skins/Skin{1}.png", GWAssetManager.ASSETS_QUALITY, this.Data.SkinId), null, false, false, uvRect, null, false);
    }

    /// <summary>
    /// Fallback for every category without its own loader; it converts ListType to a RewardType and
    /// picks the id the icon helper expects: a parsed key number, OrbId, LiveEventEnergyId, or
    /// Data.Id for the rest.
    /// </summary>
    public void SetCommonImage()
    {
        this.Texture.gameObject.SetActive(true);
        RewardType t = RewardTypeConverters.ConvertListTypeToRewardType(this.ListType);
        if (t == RewardType.Keys)
        {
            int keyType = 0;

            // Strips the brackets and splits on underscores, so "[KEYTYPE_3]" becomes "KEYTYPE"
            // and "3", and the last piece is parsed as the key type.
            var strings = !string.IsNullOrEmpty(Data.ListType)
                ? Data.ListType.Replace("[", string.Empty).Replace("]", string.Empty).Split('_')
                : null;

            // A failed TryParse writes 0 into keyType, so when neither the parse nor the literal
            // cases below match, the key icon for type 0 is used.
            if (strings == null || strings.Length == 0 || !int.TryParse(strings[strings.Length - 1], out keyType))
            {
                Debug.LogWarning("Failed to get the key type through string split means, falling back");
                switch (this.Data.ListType)
                {
                    case "[KEYTYPE_0]":
                        keyType = 0;
                        break;
                    case "[KEYTYPE_1]":
                        keyType = 1;
                        break;
                    case "[KEYTYPE_2]":
                        keyType = 2;
                        break;
                    case "[KEYTYPE_3]":
                        keyType = 3;
                        break;
                    case "[KEYTYPE_4]":
                        keyType = 4;
                        break;
                    case "[KEYTYPE_5]":
                        keyType = 5;
                        break;
                    default:
                        break;
                }
            }

            // Strip off extra whitespace.
            this.NameLabel.text = this.NameLabel.text.Trim();

            // Keys use the parsed key type as the icon id instead of Data.Id.
            IconTextureHelper.SetTextureFromType(t, keyType, this.Texture, null);
        }
        else if (t == RewardType.Orb)
        {
            IconTextureHelper.SetTextureFromType(t, this.Data.OrbId, this.Texture, null);
        }
        else if (t == RewardType.LiveEventEnergy)
        {
            IconTextureHelper.SetTextureFromType(t, this.Data.LiveEventEnergyId, this.Texture, null);
        }
        else
        {
            IconTextureHelper.SetTextureFromType(t, this.Data.Id, this.Texture, null);
        }
    }

    /// <summary>
    /// Marks this entry as the menu's selected element, then opens a detail view from whichever
    /// source was stored: pets, troops and weapons get full info menus, and everything else toggles
    /// a reward help popup anchored to this entry.
    /// </summary>
    public void OnSelection()
    {
        if (Menu.SelectedElement != this)
        {
            Menu.SelectedElement = this;
        }

        if (this.Data != null)
        {
            // Ids inside this range open the pet card ahead of any troop or weapon check.
            if (this.Data.Id >= PetData.START_PET_ID_INDEX &&
                this.Data.Id <= 13999)
            {
                GWMenuSuperSystem.Inst.LaunchPetInfoMenu(this.Data.Id, PetCard.CardStyles.Pet, false);
            }
            else if (this.Data.TroopId > 0)
            {
                GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(this.Data.TroopId, TroopInfoMenu.ButtonFlags.Inspecting, -1, false, TroopInfoMenu.CardStates.Troop, TutorialMenu.TutorialStep.Unset, string.Empty, null);
            }
            else if (this.Data.WeaponId > 0)
            {
                GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(this.Data.WeaponId, TroopInfoMenu.ButtonFlags.Inspecting, -1, false, TroopInfoMenu.CardStates.Troop, TutorialMenu.TutorialStep.Unset, string.Empty, null);
            }
            else
            {
                // Data.Id is the default popup id; the branches below swap in the type-specific id
                // field the popup needs for that reward type.
                RewardType t = RewardTypeConverters.ConvertListTypeToRewardType(this.ListType);
                int id = this.Data.Id;
                if (t == RewardType.Keys)
                {
                    var strings = !string.IsNullOrEmpty(Data.ListType)
                        ? Data.ListType.Replace("[", string.Empty).Replace("]", string.Empty).Split('_')
                        : null;

                    // As in SetCommonImage, "[KEYTYPE_2]" yields id 2; a failed parse leaves id at
                    // 0, not at Data.Id.
                    if (strings == null || strings.Length == 0 || !int.TryParse(strings[strings.Length - 1], out id))
                    {
                        Debug.LogWarning("Failed to get the key type through string split means, falling back");
                        switch (this.Data.ListType)
                        {
                            case "[KEYTYPE_0]":
                                id = 0;
                                break;
                            case "[KEYTYPE_1]":
                                id = 1;
                                break;
                            case "[KEYTYPE_2]":
                                id = 2;
                                break;
                            case "[KEYTYPE_3]":
                                id = 3;
                                break;
                            case "[KEYTYPE_4]":
                                id = 4;
                                break;
                            case "[KEYTYPE_5]":
                                id = 5;
                                break;
                            default:
                                break;
                        }
                    }
                }
                else if (t == RewardType.LiveEventEnergy)
                {
                    id = this.Data.LiveEventEnergyId;
                }
                else if (t == RewardType.Orb)
                {
                    id = this.Data.OrbId;
                }
                else if (t == RewardType.Jewel)
                {
                    id = this.Data.JewelId;
                }
                else if (t == RewardType.Rune)
                {
                    id = this.Data.RuneId;
                }
                else if (t == RewardType.NewChallenges)
                {
                    id = this.Data.ChallengeId;
                }
                else if (t == RewardType.Minigame)
                {
                    id = this.Data.MiniGameId;
                }
                else if (t == RewardType.ChampionXP)
                {
                    id = this.Data.Id;
                }

                GWMenuSuperSystem.Inst.ToggleRewardHelpPopup(t, id, this.gameObject, RewardHelpPopup.PopupOrientation.Vertical);
            }
        }
        else if(Reward != null)
        {
            int id = Reward.AsRewardTypeContainer.Id;
            RewardType t = Reward.AsRewardTypeContainer.RewardType;
            if (t == RewardType.Pet)
            {
                GWMenuSuperSystem.Inst.LaunchPetInfoMenu(id, PetCard.CardStyles.Pet, false);
            }
            else if (t == RewardType.Troop)
            {
                GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(id, TroopInfoMenu.ButtonFlags.Inspecting, -1, false, TroopInfoMenu.CardStates.Troop, TutorialMenu.TutorialStep.Unset, string.Empty, null);
            }
            else if (t == RewardType.Weapon)
            {
                GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(id, TroopInfoMenu.ButtonFlags.Inspecting, -1, false, TroopInfoMenu.CardStates.Troop, TutorialMenu.TutorialStep.Unset, string.Empty, null);
            }
            else
            {
                GWMenuSuperSystem.Inst.ToggleRewardHelpPopup(t, id, this.gameObject, RewardHelpPopup.PopupOrientation.Vertical);
            }
        }
    }

    /// <summary>
    /// Turns off the parent drag scroll view and sizer while the entry is under another parent, so
    /// they do not scroll or re-layout around it; ObjectParentRestored turns them back on and the
    /// two are expected to be called in pairs.
    /// </summary>
    public void ObjectHasNewParent()
    {
        // The Unity object test skips references that are unassigned or destroyed.
        if (this.ParentDragScrollView)
        {
            this.ParentDragScrollView.enabled = false;
        }
        if (this.ParentSizer)
        {
            this.ParentSizer.enabled = false;
        }
    }

    public void ObjectParentRestored()
    {
        if (this.ParentDragScrollView)
        {
            this.ParentDragScrollView.enabled = true;
        }
        if (this.ParentSizer)
        {
            this.ParentSizer.enabled = true;
        }
    }

    public void CheckAchievements()
    {
        UnlocksListEntry.CheckAchievements(this.Data);
    }

    /// <summary>
    /// Only champion level-ups trigger a check: the record's Id is looked up as a hero class, and
    /// its Code is passed to the user data's achievement check; unknown classes and every other
    /// category do nothing.
    /// </summary>
    public static void CheckAchievements(UnlockData unlockData)
    {
        if (unlockData == null)
            return;

        UnlocksListEntry.ListTypes listType = ResolveListType(unlockData);
        switch (listType)
        {
            case UnlocksListEntry.ListTypes.ChampionLevelUp:
                HeroClassData heroClassData = GWGameState.Inst.WorldData.GetHeroClass(unlockData.Id);
                if (heroClassData != null)
                {
                    GWGameState.Inst.UserData.CheckHeroClassChampionLevelAchievement(heroClassData.Code);
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Same check for SimpleReward input, keyed on the reward type and the container's id.
    /// </summary>
    public static void CheckAchievements(SimpleReward data)
    {
        if (data == null)
            return;

        var rtContainer = data.AsRewardTypeContainer;
        RewardType rewardType = rtContainer.RewardType;
        switch (rewardType)
        {
            case RewardType.ChampionLevelUp:
                HeroClassData heroClassData = GWGameState.Inst.WorldData.GetHeroClass(data.AsRewardTypeContainer.Id);
                if (heroClassData != null)
                {
                    GWGameState.Inst.UserData.CheckHeroClassChampionLevelAchievement(heroClassData.Code);
                }
                break;
            default:
                break;
        }
    }

}
