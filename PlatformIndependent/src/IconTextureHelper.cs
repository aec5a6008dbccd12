/*
 * Loads the icon for a reward kind into a UI texture, or sets a UI sprite's name, by pulling a
 * named image out of an atlas file. Callers usually go through SetTextureFromType, which looks up
 * the reward type in ResourceFunctions and starts the matching loader on the GWGameState instance.
 * SetSpriteFromType does the same with the smaller sprite table. Most loaders build an atlas path
 * and an image name from the id, yield to SetTextureName, and then call ApplyExtraIconOptions in
 * the load callback. Loaders given null options fall back to the shared EmptyOptions, or build
 * their own options with edge trimming. CycleImagesAsync rotates several images in one texture,
 * with fades between them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IconTextureHelper
{
    #region Loading Map
    /// <summary>
    /// Common shape of every ResourceFunctions entry. The type and id are passed to every lambda so
    /// one signature fits all entries, though many loaders ignore one or both of them.
    /// </summary>
    public delegate IEnumerator IconLoadingFunction(RewardType type, int id, UITexture texture, IconTextureOptions optionsSet);
    /// <summary>
    /// Shape of a SpriteResourceFunctions entry. It receives the reward type so an entry can pass
    /// it on to SetSprite and get a name built from that type.
    /// </summary>
    public delegate void SpriteIconLoadingFunction(RewardType type, UISprite sprite);
    
    /// <summary>
    /// Default options used by loaders called with null. One instance is shared by every such call,
    /// so a change to its fields would affect all of them.
    /// </summary>
    private static IconTextureOptions EmptyOptions = new IconTextureOptions();

    /// <summary>
    /// Each entry adapts the common signature to one loader. Some cast the id to an enum (Keys,
    /// Minigame), and some replace it with a constant: GuildKeysForAll always shows GuildKeys and
    /// DailyIngotIncome always shows ingot 0. Many types share a loader, for example every
    /// subscription variant and GrowthPack, or Trophies and Trophy. Troop passes the id to the
    /// troop card loader, while TroopIcon and RandomTroop show the generic reward_troop icon.
    /// PlayerHonor pads the id to two digits, so id 3 becomes "player_honor_03".
    /// </summary>
    private static Dictionary<RewardType, IconLoadingFunction> ResourceFunctions = new Dictionary<RewardType, IconLoadingFunction>
    {
        { RewardType.Gold, (type, id, texture, optionsSet) => { return SetGoldImage(texture, optionsSet); } },
        { RewardType.Gems, (type, id, texture, optionsSet) => { return SetGemsImage(texture, optionsSet); } },
        { RewardType.Glory, (type, id, texture, optionsSet) => { return SetGloryImage(texture, optionsSet); } },
        { RewardType.LevelUp, (type, id, texture, optionsSet) => { return SetLevelUpImage(texture, optionsSet); } },

        { RewardType.Jewel, (type, id, texture, optionsSet) => { return SetJewelImage(texture, id, optionsSet); } },
        { RewardType.JewelDiamond, (type, id, texture, optionsSet) => { return SetDiamondImage(texture, optionsSet); } },
        { RewardType.JewelShard, (type, id, texture, optionsSet) => { return SetShardImage(texture, optionsSet); } },
        { RewardType.Souls, (type, id, texture, optionsSet) => { return SetSoulsImage(texture, optionsSet); } },
        { RewardType.XP, (type, id, texture, optionsSet) => { return SetXPImage(texture, optionsSet); } },
        { RewardType.Rune, (type, id, texture, optionsSet) => { return SetRuneImage(texture, id, optionsSet); } },
        { RewardType.GuildSeals, (type, id, texture, optionsSet) => { return SetGuildSealImage(texture, optionsSet); } },
        { RewardType.TreasureMaps, (type, id, texture, optionsSet) => { return SetTreasureMapImage(texture, optionsSet); } },
        { RewardType.Trophies, (type, id, texture, optionsSet) => { return SetTrophyImage(texture, optionsSet); } },
        { RewardType.Trophy, (type, id, texture, optionsSet) => { return SetTrophyImage(texture, optionsSet); } },
        { RewardType.PVPPoints, (type, id, texture, optionsSet) => { return SetPVPPointsImage(texture, optionsSet); } },
        { RewardType.PvPRankChange, (type, id, texture, optionsSet) => { return SetPvPRankImage(texture, id, optionsSet); } },
        { RewardType.EventPoints, (type, id, texture, optionsSet) => { return SetEventPointsImage(texture, optionsSet); } },
        { RewardType.Keys, (type, id, texture, optionsSet) => { return SetKeysImage(texture, (RewardKeyType)id, optionsSet); } },
        { RewardType.GuildKeysForAll, (type, id, texture, optionsSet) => { return SetKeysImage(texture, RewardKeyType.GuildKeys, optionsSet); } },
        { RewardType.TroopIcon, (type, id, texture, optionsSet) => { return SetTroopImage(texture, optionsSet); } },
        { RewardType.Troop, (type, id, texture, optionsSet) => { return SetTroopImage(texture, id); } },
        { RewardType.GuildWarsPoints, (type, id, texture, optionsSet) => { return SetGuildWarsPointsImage(texture, optionsSet); } },
        { RewardType.NewChallenges, (type, id, texture, optionsSet) => { return SetChallengeImage(texture, optionsSet); } },
        { RewardType.Income, (type, id, texture, optionsSet) => { return SetIncomeImage(texture, optionsSet); } },
        { RewardType.VIPPoints, (type, id, texture, optionsSet) => { return SetVIPImage(texture, optionsSet); } },
        { RewardType.TeamSlot, (type, id, texture, optionsSet) => { return SetTeamSlotImage(texture, optionsSet); } },
        { RewardType.Minigame, (type, id, texture, optionsSet) => { return SetMinigameImage(texture, (MinigameUnlockId)id, optionsSet); } },
        { RewardType.HeroClass, (type, id, texture, optionsSet) => { return SetHeroClassImage(texture, id, optionsSet); } },
        { RewardType.Weapon, (type, id, texture, optionsSet) => { return SetWeaponImage(texture, id); } },
        { RewardType.SubscriptionRingOfWonder, (type, id, texture, optionsSet) => { return SetRingOfWonderImage(texture, optionsSet); } },
        { RewardType.Subscription, (type, id, texture, optionsSet) => { return SetSubscriptionImage(texture, optionsSet); } },
        { RewardType.SubscriptionGem, (type, id, texture, optionsSet) => { return SetSubscriptionImage(texture, optionsSet); } },
        { RewardType.SubscriptionGold, (type, id, texture, optionsSet) => { return SetSubscriptionImage(texture, optionsSet); } },
        { RewardType.SubscriptionSoul, (type, id, texture, optionsSet) => { return SetSubscriptionImage(texture, optionsSet); } },
        { RewardType.SubscriptionTreasureMap, (type, id, texture, optionsSet) => { return SetSubscriptionImage(texture, optionsSet); } },
        { RewardType.SubscriptionPathToGlory, (type, id, texture, optionsSet) => { return SetSubscriptionImage(texture, optionsSet); } },
        { RewardType.GrowthPack, (type, id, texture, optionsSet) => { return SetSubscriptionImage(texture, optionsSet); } },
        { RewardType.Skin, (type, id, texture, optionsSet) => { return SetSkinIconImage(texture, optionsSet); } },
        { RewardType.Avatar, (type, id, texture, optionsSet) => { return SetAvatarImage(texture, id, optionsSet); } },
        { RewardType.LiveEventPoolTroop, (type, id, texture, optionsSet) => { return SetLiveEventPoolTroopCardImage(texture, id, optionsSet); } },
        { RewardType.LiveEventTroop, (type, id, texture, optionsSet) => { return SetLiveEventTroopImage(texture, id, optionsSet); } },
        { RewardType.Orb, (type, id, texture, optionsSet) => { return SetOrbsImage(texture, id, optionsSet); } },
        { RewardType.ShopGold, (type, id, texture, optionsSet) => { return SetShopGoldImage(texture, id, optionsSet); } },
        { RewardType.LiveEventEnergy, (type, id, texture, optionsSet) => { return SetSigilImage(texture, id, optionsSet); } },
        { RewardType.LiveEventPoints, (type, id, texture, optionsSet) => { return SetLiveEventsPointsImage(texture, id, optionsSet); } },
        { RewardType.InvasionTower, (type, id, texture, optionsSet) => { return SetInvasionTowerImage(texture, id, optionsSet); } },
        { RewardType.SummonStone, (type, id, texture, optionsSet) => { return SetSummonStoneImage(texture, id, optionsSet); } },
        { RewardType.VaultKeys, (type, id, texture, optionsSet) => { return SetCommonRewardsImage(texture, "icon_vaultkey", optionsSet); }},
        { RewardType.Pet, (type, id, texture, optionsSet) => { return SetPetImage(texture, id, optionsSet); }},
        { RewardType.PetFood, (type, id, texture, optionsSet) => { return SetPetFoodImage(texture, id, optionsSet); }},
        { RewardType.PetRescueIcon, (type, id, texture, optionsSet) => { return SetPetRescueIcon(texture, optionsSet); }},
        { RewardType.Ingots, (type, id, texture, optionsSet) => { return SetIngotImage(texture, id, optionsSet); }},
        { RewardType.ChampionXP, (type, id, texture, optionsSet) => { return SetChampionXPImage(texture, id, optionsSet); }},
        { RewardType.ChampionLevelUp, (type, id, texture, optionsSet) => { return SetChampionLevelImage(texture, id, optionsSet); }},
        { RewardType.ChampionTraitsUnlocked, (type, id, texture, optionsSet) => { return SetHeroClassImage(texture, id, optionsSet); }},
        { RewardType.FactionRenown, (type, id, texture, optionsSet) => { return SetCommonRewardsImage(texture, "icon_renown", optionsSet); }},
        { RewardType.TotalFactionRenown, (type, id, texture, optionsSet) => { return SetCommonRewardsImage(texture, "icon_renown_total", optionsSet); }},
        { RewardType.XPBonus, (type, id, texture, optionsSet) => { return SetXPImage(texture, optionsSet); }},
        { RewardType.ChaosShards, (type, id, texture, optionsSet) => { return SetCommonRewardsImage(texture, "icon_chaosshard", optionsSet); }},
        { RewardType.DailyIngotIncome, (type, id, texture, optionsSet) => { return SetIngotImage(texture, 0, optionsSet); }},
        { RewardType.DelveChestUpgrade, (type, id, texture, optionsSet) => { return SetDelveChestImage(texture, id, optionsSet); }},
        { RewardType.TreasureMultiplier, (type, id, texture, optionsSet) => { return SetCommonRewardsImage(texture, "icon_treasure_multiplier", optionsSet); }},
        { RewardType.DelveAttempts, (type, id, texture, optionsSet) => { return SetCommonRewardsImage(texture, "icon_delve", optionsSet); }},
        { RewardType.LiveEventScroll, (type, id, texture, optionsSet) => { return SetScrollsImage(texture, id, optionsSet); } },
        { RewardType.ForgeScroll, (type, id, texture, optionsSet) => { return SetForgeScrollsImage(texture, id, optionsSet); } },
        { RewardType.Gift, (type, id, texture, optionsSet) => { return SetCommonRewardsImage(texture, "icon_gift", optionsSet); } },
        { RewardType.RandomTroop, (type, id, texture, optionsSet) => { return SetTroopImage(texture, optionsSet); } },
        { RewardType.GuildLevel, (type, id, texture, optionsSet) => { return SetCommonRewardsImage(texture, "icon_guild_level", optionsSet); } },
        { RewardType.ChatPortrait, (type, id, texture, optionsSet) => { return SetChatPortaitImage(texture, id, optionsSet); } },
        { RewardType.ChatFlair, (type, id, texture, optionsSet) => { return SetChatFlairImage(texture, id, optionsSet); } },
        { RewardType.ChatTitle, (type, id, texture, optionsSet) => { return SetChatTitleImage(texture, optionsSet); } },
        { RewardType.ChatSticker, (type, id, texture, optionsSet) => { return SetChatStickerImage(texture, id, optionsSet); } },
        { RewardType.ChatEmoji, (type, id, texture, optionsSet) => { return SetChatEmojiImage(texture, id, optionsSet); } },        
        { RewardType.PlayerHonor, (type, id, texture, optionsSet) => { return SetCommonRewardsImage(texture, "player_honor_" + id.ToString("00"), optionsSet); } },
        { RewardType.LiveEventPotion, (type, id, texture, optionsSet) => { return SetPotionsImage(texture, id, optionsSet); } }
    };

    /// <summary>
    /// Holds only six types. Income reuses the Gold sprite and DailyIngotIncome reuses the Ingots
    /// sprite. Any other type makes SetSpriteFromType log an error and leave the sprite unchanged.
    /// </summary>
    private static Dictionary<RewardType, SpriteIconLoadingFunction> SpriteResourceFunctions = new Dictionary<RewardType, SpriteIconLoadingFunction>
    {
        { RewardType.Gold, (type, sprite) => { SetSprite(sprite, type); } },
        { RewardType.Glory, (type, sprite) => { SetSprite(sprite, type); } },
        { RewardType.Souls, (type, sprite) => { SetSprite(sprite, type); } },
        { RewardType.Income, (type, sprite) => { SetSprite(sprite, RewardType.Gold); } },
        { RewardType.Ingots, (type, sprite) => { SetSprite(sprite, type); } },
        { RewardType.DailyIngotIncome, (type, sprite) => { SetSprite(sprite, RewardType.Ingots); } }
    };
    #endregion

    public static void SetSprite(UISprite sprite, RewardType type)
    {        
        // The name comes from the enum member's text in lower case, so Gold gives
        // "icon_gold_flat". Renaming an enum member changes the sprite name that is looked up.
        sprite.spriteName = string.Format("icon_{0}_flat", type.ToString().ToLowerInvariant());
    }

    public static void SetSpriteFromType(UISprite sprite, RewardType type)
    {
        // A type with no entry, or with a null entry, leads to the error branch. The sprite keeps
        // whatever name it had before.
        if (SpriteResourceFunctions.ContainsKey(type) && SpriteResourceFunctions[type] != null)
        {
            SpriteResourceFunctions[type].Invoke(type, sprite);
        }
        else
        {
            Debug.LogError("No function defined in SpriteResourceFunctions dictionary for ResourceType " + type.ToString());
        }
    }

    /// <summary>
    /// Returns the started Coroutine so the caller can yield on it until the icon is loaded. It
    /// returns null when the type has no entry (after logging an error) and also, without logging,
    /// when the entry is null. Null options are passed through, and each loader picks its own
    /// defaults.
    /// </summary>
    public static Coroutine SetTextureFromType(RewardType type, int id, UITexture texture, IconTextureOptions optionsSet = null)
    {
        if (ResourceFunctions.ContainsKey(type))
        {
            IconLoadingFunction func = ResourceFunctions[type];
            if (func != null)
            {
                // The coroutine runs on the game-state behaviour, so its lifetime is tied to that
                // object rather than to the GameObject that owns the texture.
                return GWGameState.Inst.StartCoroutine(func(type, id, texture, optionsSet));
            }
        }
        else
        {
            Debug.LogError("No function defined in ResourceFunctions dictionary for ResourceType " + type.ToString());
        }
        // Also reached after a found entry turns out to be null, so a null return does not always
        // mean an error was logged.
        return null;
    }

    #region Rune Icons
    /// <summary>
    /// Shows one rune or a generic group image, and is also the target of the Rune table entry. The
    /// group option changes both the image name and the atlas.
    /// </summary>
    public static IEnumerator SetRuneImage(UITexture texture, int RuneId, IconTextureOptions optionsSet = null)
    {
        if (optionsSet == null)
            optionsSet = EmptyOptions;

        // Without the group option the id is padded to two digits: id 7 gives "Rune07". D2 only
        // pads, so id 123 gives "Rune123".
        string runeName = optionsSet.Traits_UseImageOfAGroupOfTraitstones ? "traitstones_group" : string.Format("Rune{0:D2}", RuneId);
        string atlasName = optionsSet.Traits_UseImageOfAGroupOfTraitstones ? string.Format("Graphics/{0}/CommonRewards.png", GWAssetManager.ASSETS_QUALITY) : string.Format("Graphics/{0}/Runes.png", GWAssetManager.ASSETS_QUALITY);

        // The callback captures atlasName and runeName, so the fitting step measures the same
        // atlas entry that was just loaded.
        yield return GWTextureManager_UITextureExtensions.SetTextureName(texture, atlasName, runeName, onTextureLoaded: () =>
        {
            ApplyExtraIconOptions(atlasName, runeName, texture, optionsSet);
        }, showDownloadNotification: optionsSet.ShowDownloadingPopup);
    }
    #endregion

    /// <summary>
    /// Has no ResourceFunctions entry, so it is reached only by calling it directly. The
    /// common-rewards path is computed again inside the callback instead of being stored first.
    /// </summary>
    public static IEnumerator SetWeeklyBonusImage(UITexture texture, IconTextureOptions optionsSet = null)
    {
        if (optionsSet == null)
            optionsSet = EmptyOptions;
        string imageName = "icon_bonus_skills";

        yield return GWTextureManager_UITextureExtensions.SetTextureName(texture, HelperFunctions.GetCommonRewardsFilePath(), imageName, onTextureLoaded: () =>
        {
            ApplyExtraIconOptions(HelperFunctions.GetCommonRewardsFilePath(), imageName, texture, optionsSet);
        }, showDownloadNotification: optionsSet.ShowDownloadingPopup);
    }

    #region Summon Stone Icons
    /// <summary>
    /// The id is padded to two digits within the SummonStones atlas, so id 4 gives "SummonStone04".
    /// </summary>
    public static IEnumerator SetSummonStoneImage(UITexture texture, int SummonStoneId, IconTextureOptions optionsSet = null)
    {
        if (optionsSet == null)
            optionsSet = EmptyOptions;

        string summonStoneName = string.Format("SummonStone{0:D2}", SummonStoneId);

        string filePath = string.Format("Graphics/{0}/SummonStones.png", GWAssetManager.ASSETS_QUALITY);
        
        yield return GWTextureManager_UITextureExtensions.SetTextureName(texture, filePath, summonStoneName, onTextureLoaded: () =>
        {
            ApplyExtraIconOptions(filePath, summonStoneName, texture, optionsSet);
        }, showDownloadNotification: optionsSet.ShowDownloadingPopup);
    }
    #endregion

    #region Souls Icon (Common Rewards)
    /// <summary>
    /// With the group option set the image is "icon_soul"; otherwise it is "icon_soul_small". Both
    /// come from the common-rewards atlas.
    /// </summary>
    public static IEnumerator SetSoulsImage(UITexture texture, IconTextureOptions optionsSet = null)
    {
        if (optionsSet == null)
            optionsSet = EmptyOptions;

        string soulImageName = optionsSet.Souls_UseImageOfAGroupOfSouls ? "icon_soul" : "icon_soul_small";

        yield return GWTextureManager_UITextureExtensions.SetTextureName(texture, HelperFunctions.GetCommonRewardsFilePath(), soulImageName, onTextureLoaded: () =>
        {
            ApplyExtraIconOptions(HelperFunctions.GetCommonRewardsFilePath(), soulImageName, texture, optionsSet);
        }, showDownloadNotification: optionsSet.ShowDownloadingPopup);
    }
    #endregion

    #region Gems Icon (Common Rewards)
    /// <summary>
    /// Fixed-name loader. The atlas path comes from HelperFunctions.GetCommonRewardsFilePath, both
    /// for the load and again for the fitting step.
    /// </summary>
    public static IEnumerator SetGemsImage(UITexture texture, IconTextureOptions optionsSet = null)
    {
        if (optionsSet == null)
            optionsSet = EmptyOptions;
        string imageName = "icon_gem";
        
        yield return GWTextureManager_UITextureExtensions.SetTextureName(texture, HelperFunctions.GetCommonRewardsFilePath(), imageName, onTextureLoaded: () =>
        {
            ApplyExtraIconOptions(HelperFunctions.GetCommonRewardsFilePath(), imageName, texture, optionsSet);
        }, showDownloadNotification: optionsSet.ShowDownloadingPopup);
    }
    #endregion

    #region Glory Icon (Common Rewards)
    /// <summary>
    /// Fixed-name common-rewards loader, with the same load-then-fit sequence as the gems loader.
    /// </summary>
    public static IEnumerator SetGloryImage(UITexture texture, IconTextureOptions optionsSet = null)
    {
        if (optionsSet == null)
            optionsSet = EmptyOptions;
        string imageName = "icon_glory";

        yield return GWTextureManager_UITextureExtensions.SetTextureName(texture, HelperFunctions.GetCommonRewardsFilePath(), imageName, onTextureLoaded: () =>
        {
            ApplyExtraIconOptions(HelperFunctions.GetCommonRewardsFilePath(), imageName, texture, optionsSet);
        }, showDownloadNotification: optionsSet.ShowDownloadingPopup);
    }
    #endregion

    #region Level Up Icon (Common Rewards)
    /// <summary>
    /// Fixed-name common-rewards loader used by the LevelUp entry.
    /// </summary>
    public static IEnumerator SetLevelUpImage(UITexture texture, IconTextureOptions optionsSet = null)
    {
        if (optionsSet == null)
            optionsSet = EmptyOptions;
        string imageName = "icon_levelup";

        yield return GWTextureManager_UITextureExtensions.SetTextureName(texture, HelperFunctions.GetCommonRewardsFilePath(), imageName, onTextureLoaded: () =>
        {
            ApplyExtraIconOptions(HelperFunctions.GetCommonRewardsFilePath(), imageName, texture, optionsSet);
        }, showDownloadNotification: optionsSet.ShowDownloadingPopup);
    }
    #endregion

    #region Gold Icon (Common Rewards)
    /// <summary>
    /// Fixed-name common-rewards loader used by the Gold entry; the sprite table covers Gold
    /// separately through SetSprite.
    /// </summary>
    public static IEnumerator SetGoldImage(UITexture texture, IconTextureOptions optionsSet = null)
    {
        if (optionsSet == null)
            optionsSet = EmptyOptions;
        string imageName = "icon_gold";

        yield return GWTextureManager_UITextureExtensions.SetTextureName(texture, HelperFunctions.GetCommonRewardsFilePath(), imageName, onTextureLoaded: () =>
        {
            ApplyExtraIconOptions(HelperFunctions.GetCommonRewardsFilePath(), imageName, texture, optionsSet);
        }, showDownloadNotification: optionsSet.ShowDownloadingPopup);
    }
    #endregion

    #region Troop Icon (Common Rewards)
    /// <summary>
    /// This overload takes options and shows the generic troop reward icon. The overload with an
    /// int troop id loads a specific troop card instead. Overload resolution picks between them by
    /// the second argument's type.
    /// </summary>
    public static IEnumerator SetTroopImage(UITexture texture, IconTextureOptions optionsSet = null)
    {
        if (optionsSet == null)
            optionsSet = EmptyOptions;
        string imageName = "reward_troop";

        yield return GWTextureManager_UITextureExtensions.SetTextureName(texture, HelperFunctions.GetCommonRewardsFilePath(), imageName, onTextureLoaded: () =>
        {
            ApplyExtraIconOptions(HelperFunctions.GetCommonRewardsFilePath(), imageName, texture, optionsSet);
        }, showDownloadNotification: optionsSet.ShowDownloadingPopup);
    }
    #endregion

    #region GuildWars Points Icon (Guild Wars)
    public static IEnumerator SetGuildWarsPointsImage(UITexture texture, IconTextureOptions optionsSet = null)
    {
        string imageName = "MinigameShields";
        string atlasName = "GuildWars";

        return SetSimpleImage(texture, atlasName, imageName, optionsSet);
    }
    #endregion

    #region Challenge Icon (Common Rewards)
    /// <summary>
    /// Like the other short loaders below, this one has no yield and just returns SetSimpleImage's
    /// enumerator. Nothing loads until the caller starts or iterates it, and SetSimpleImage
    /// supplies defaults when the options are null.
    /// </summary>
    public static IEnumerator SetChallengeImage(UITexture texture, IconTextureOptions optionsSet = null)
    {
        string imageName = "icon_newchallenge";
        string atlasName = "CommonRewards";

        return SetSimpleImage(texture, imageName, atlasName, optionsSet);
    }
    #endregion

    #region Income Icon (Common Rewards)
    public static IEnumerator SetIncomeImage(UITexture texture, IconTextureOptions optionsSet = null)
    {
        string imageName = "icon_treasure";
        string atlasName = "CommonRewards";

        return SetSimpleImage(texture, imageName, atlasName, optionsSet);
    }
    #endregion

    #region Vip Icon (Shop)
    /// <summary>
    /// Atlas names here can contain a folder ("Shop/Shop_Icons"). SetSimpleImage appends ".png" to
    /// the name and puts the quality path in front of it.
    /// </summary>
    public static IEnumerator SetVIPImage(UITexture texture, IconTextureOptions optionsSet = null)
    {
        string imageName = "icon_vip";
        string atlasName = "Shop/Shop_Icons";

        return SetSimpleImage(texture, imageName, atlasName, optionsSet);
    }
    #endregion

    #region Team Slots Icon (Common Rewards)
    public static IEnumerator SetTeamSlotImage(UITexture texture, IconTextureOptions optionsSet = null)
    {
        string imageName = "icon_teamslot";
        string atlasName = "CommonRewards";

        return SetSimpleImage(texture, imageName, atlasName, optionsSet);
    }
    #endregion

    #region Ring Of Wonder Icon (Shop)
    public static IEnumerator SetRingOfWonderImage(UITexture texture, IconTextureOptions optionsSet = null)
    {
        string imageName = "ring_of_wonder";
        string atlasName = "Shop/Shop_Icons";

        return SetSimpleImage(texture, imageName, atlasName, optionsSet);
    }
    #endregion

    #region Subscription Icon (Shop)
    public static IEnumerator SetSubscriptionImage(UITexture texture, IconTextureOptions optionsSet = null)
    {
        string imageName = "icon_subscription";
        string atlasName = "Shop/Shop_Icons";

        return SetSimpleImage(texture, imageName, atlasName, optionsSet);
    }
    #endregion

    #region ShopGold Icon(Shop)
    /// <summary>
    /// Unlike the padded loaders, the id is appended as is: id 3 gives "item_gold3" and id 12 gives
    /// "item_gold12".
    /// </summary>
    public static IEnumerator SetShopGoldImage(UITexture texture, int id, IconTextureOptions optionsSet = null)
    {
        string imageName = string.Format("item_gold{0}", id);
        string atlasName = "Shop/Shop_Icons";

        return SetSimpleImage(texture, imageName, atlasName, optionsSet);
    }
    #endregion

    #region Sigil Icon (Live Events)
    /// <summary>
    /// Used by the LiveEventEnergy entry. The unpadded id picks "sigil_{id}" in the LiveEvents
    /// atlas.
    /// </summary>
    public static IEnumerator SetSigilImage(UITexture texture, int id, IconTextureOptions optionsSet = null)
    {
        string imageName = string.Format("sigil_{0}", id);
        string atlasName = "LiveEvents/LiveEvents";

        return SetSimpleImage(texture, imageName, atlasName, optionsSet);
    }
    #endregion

    #region LiveEvents Points Icon (Live Events)
    /// <summary>
    /// Builds the unpadded name "event_point_{id}" in the same LiveEvents atlas as the sigils.
    /// </summary>
    public static IEnumerator SetLiveEventsPointsImage(UITexture texture, int id, IconTextureOptions optionsSet = null)
    {
        string imageName = string.Format("event_point_{0}", id);
        string atlasName = "LiveEvents/LiveEvents";

        return SetSimpleImage(texture, imageName, atlasName, optionsSet);
    }
    #endregion

    #region InvasionTower Icon (Live Events)
    /// <summary>
    /// Builds the unpadded name "invasion_tower_{id}" in the LiveEvents atlas.
    /// </summary>
    public static IEnumerator SetInvasionTowerImage(UITexture texture, int id, IconTextureOptions optionsSet = null)
    {
        string imageName = string.Format("invasion_tower_{0}", id);
        string atlasName = "LiveEvents/LiveEvents";

        return SetSimpleImage(texture, imageName, atlasName, optionsSet);
    }
    #endregion

    #region Skin Icon (Shop)
    /// <summary>
    /// Shows one generic image for every skin reward, so the id from the table is not used. The
    /// per-skin image comes from SetSkinImage instead.
    /// </summary>
    public static IEnumerator SetSkinIconImage(UITexture texture, IconTextureOptions optionsSet = null)
    {
        string imageName = "icon_generic_armor";
        string atlasName = "Shop/Shop_Icons";

        return SetSimpleImage(texture, imageName, atlasName, optionsSet);
    }
    #endregion

    #region Avatar Icon (RaceIcons)
    /// <summary>
    /// The race id is appended without padding, so race 2 gives "race2" in the RaceIcons atlas. The
    /// extension method at the end of the document wraps this loader.
    /// </summary>
    public static IEnumerator SetAvatarImage(UITexture texture, int raceId, IconTextureOptions optionsSet = null)
    {
        string imageName = string.Format("race{0}", raceId);
        string atlasName = "RaceIcons";

        return SetSimpleImage(texture, imageName, atlasName, optionsSet);
    }
    #endregion

    #region Unknown TroopCard(CommonRewards)
    /// <summary>
    /// The troop id is ignored and the result is always "icon_cards" from CommonRewards. The troop,
    /// weapon, pet and live-event loaders fall back to it when their data lookup fails.
    /// </summary>
    public static IEnumerator SetUnknownTroopCardImage(UITexture texture, int troopId = 0, IconTextureOptions optionsSet = null)
    {
        return SetSimpleImage(texture, "icon_cards", "CommonRewards", optionsSet);
    }
    #endregion

    #region Live Events Troop
    public static IEnumerator SetLiveEventTroopImage(UITexture texture, int troopId = 0, IconTextureOptions optionsSet = null)
    {
        // An id of 5 is first used as the key for live-event data, and the id is then replaced by
        // that event's gacha troop before the range checks below.
        if (troopId == 5)
        {
            //Gacha needs to handle either type.  
            LiveEventsData liveEventsData = GWGameState.Inst.GetLiveEventData(troopId);
            troopId = liveEventsData.GachaTroop;
        }

        // The pet threshold is tested before the troop threshold, so an id that meets both is
        // shown as a pet.
        if (troopId >= PetData.START_PET_ID_INDEX)
            return SetPetImage(texture, troopId, optionsSet);

        // This call goes to the int overload of SetTroopImage, which takes no options, so any
        // optionsSet given here is not applied to troop cards.
        if (troopId >= GWDataConstants.TroopData.MIN_TROOP_NUMBER)
            return SetTroopImage(texture, troopId);

        // Ids below both thresholds, including 0 (the default), end up on the generic card image.
        return SetUnknownTroopCardImage(texture, troopId, optionsSet);
    }
    #endregion

    #region Live Event Pool Troop Pool(live event game board)
    /// <summary>
    /// Only id 5 has its own image here. Every other id, including the default 0, gets the generic
    /// card.
    /// </summary>
    public static IEnumerator SetLiveEventPoolTroopCardImage(UITexture texture, int troopId = 0, IconTextureOptions optionsSet = null)
    {
        if (troopId == 5)
        {
            //Rescue Pet
            return SetSimpleImage(texture, "icon_rescue", "PetIcons/Icons", optionsSet);
        }

        //Troops are not support in Core, so defaulting to unknown Troop card.
        return SetUnknownTroopCardImage(texture, troopId, optionsSet);
    }
    #endregion

    #region Hero Class Icon
    /// <summary>
    /// The class code is used directly as the image name in the class shield atlas, and "_small" is
    /// appended when useSmallImage is set.
    /// </summary>
    public static IEnumerator SetHeroClassImage(UITexture texture, string classCode, IconTextureOptions optionsSet = null, bool useSmallImage = false)
    {
        if (optionsSet == null)
            optionsSet = EmptyOptions;

        string imageName = classCode;
        if (useSmallImage)
            imageName += "_small";

        yield return GWTextureManager_UITextureExtensions.SetTextureName(texture, HelperFunctions.GetClassShieldFilePath(), imageName, onTextureLoaded: () =>
        {
            ApplyExtraIconOptions(HelperFunctions.GetClassShieldFilePath(), imageName, texture, optionsSet);
        }, showDownloadNotification: optionsSet.ShowDownloadingPopup);
    }

    /// <summary>
    /// Looks the id up as a hero class first and then, if that fails, through the kingdom mapping.
    /// When a class is found it hands off to the string overload with that class's code.
    /// </summary>
    public static IEnumerator SetHeroClassImage(UITexture texture, int classId, IconTextureOptions optionsSet = null, bool useSmallImage = false)
    {
        HeroClassData heroClass = GWGameState.Inst.WorldData.GetHeroClass(classId);
        if (heroClass == null)
            heroClass = GWGameState.Inst.WorldData.GetHeroClassForKingdom(classId);

        if (heroClass != null)
        {
            return SetHeroClassImage(texture, heroClass.Code, optionsSet, false);
        }

        // Returns null, not an empty enumerator, when neither lookup finds a class.
        return null;
    }
    #endregion

    #region Minigame Icon
    public static IEnumerator SetMinigameImage(UITexture texture, MinigameUnlockId MinigameId, IconTextureOptions optionsSet = null)
    {
        if (optionsSet == null)
            optionsSet = EmptyOptions;
        // Stays empty for any minigame id outside the four cases below. The coroutine then ends
        // without touching the texture.
        string imageName = string.Empty;
        switch (MinigameId)
        {
            case MinigameUnlockId.Soulforge:
                imageName = "Soulforge";
                break;
            case MinigameUnlockId.Arena:
                imageName = "Arena";
                break;
            case MinigameUnlockId.TreasureHunt:
                imageName = "TreasureHunt";
                break;
            case MinigameUnlockId.Dungeon:
                imageName = "Dungeon";
                break;
        }
        if (!string.IsNullOrEmpty(imageName))
        {
            // Every minigame image comes from the atlas that GetShieldTextureFilePath(true)
            // returns, the same path that the fitting step uses.
            yield return GWTextureManager_UITextureExtensions.SetTextureName(texture, HelperFunctions.GetShieldTextureFilePath(true), imageName, onTextureLoaded: () =>
            {
                ApplyExtraIconOptions(HelperFunctions.GetShieldTextureFilePath(true), imageName, texture, optionsSet);
            }, showDownloadNotification: optionsSet.ShowDownloadingPopup);
        }
    }
    #endregion

    #region XP Icon (CommonRewards)
    /// <summary>
    /// Used by both the XP and XPBonus entries. The common-rewards path is built inline with
    /// string.Format rather than through HelperFunctions.
    /// </summary>
    public static IEnumerator SetXPImage(UITexture texture, IconTextureOptions optionsSet = null)
    {
        if (optionsSet == null)
            optionsSet = EmptyOptions;
        string imageName = "icon_xp";
        string filePath = string.Format("Graphics/{0}/CommonRewards.png", GWAssetManager.ASSETS_QUALITY);

        yield return GWTextureManager_UITextureExtensions.SetTextureName(texture, filePath, imageName, onTextureLoaded: () =>
        {
            ApplyExtraIconOptions(filePath, imageName, texture, optionsSet);
        }, showDownloadNotification: optionsSet.ShowDownloadingPopup);
    }
    #endregion

    #region Jewel Icon (Jewels)
    /// <summary>
    /// Jewels share the Runes atlas with runes, shards and diamonds. The id is padded to two
    /// digits, so id 5 gives "Jewel05".
    /// </summary>
    public static IEnumerator SetJewelImage(UITexture texture, int jewelId, IconTextureOptions optionsSet = null)
    {
        if (optionsSet == null)
            optionsSet = EmptyOptions;

        string textureName = string.Format("Jewel{0:D2}", jewelId);

        string filePath = string.Format("Graphics/{0}/Runes.png", GWAssetManager.ASSETS_QUALITY);

        yield return GWTextureManager_UITextureExtensions.SetTextureName(texture, filePath, textureName, onTextureLoaded: () =>
        {
            ApplyExtraIconOptions(filePath, textureName, texture, optionsSet);
        }, showDownloadNotification: optionsSet.ShowDownloadingPopup);
    }
    #endregion

    #region Jewel Shard Icon (Jewels)
    /// <summary>
    /// Fixed entry "JewelShard" in the Runes atlas, with the same load-then-fit sequence as the
    /// jewel loader.
    /// </summary>
    public static IEnumerator SetShardImage(UITexture texture, IconTextureOptions optionsSet = null)
    {
        if (optionsSet == null)
            optionsSet = EmptyOptions;

        string jewelName = "JewelShard";

        string filePath = string.Format("Graphics/{0}/Runes.png", GWAssetManager.ASSETS_QUALITY);

        yield return GWTextureManager_UITextureExtensions.SetTextureName(texture, filePath, jewelName, onTextureLoaded: () =>
        {
            ApplyExtraIconOptions(filePath, jewelName, texture, optionsSet);
        }, showDownloadNotification: optionsSet.ShowDownloadingPopup);
    }
    #endregion

    #region Diamond Icon (Jewels)
    /// <summary>
    /// Fixed entry "JewelDiamond" in the Runes atlas, reached from the JewelDiamond table entry.
    /// </summary>
    public static IEnumerator SetDiamondImage(UITexture texture, IconTextureOptions optionsSet = null)
    {
        if (optionsSet == null)
            optionsSet = EmptyOptions;

        string jewelName = "JewelDiamond";

        string filePath = string.Format("Graphics/{0}/Runes.png", GWAssetManager.ASSETS_QUALITY);

        yield return GWTextureManager_UITextureExtensions.SetTextureName(texture, filePath, jewelName, onTextureLoaded: () =>
        {
            ApplyExtraIconOptions(filePath, jewelName, texture, optionsSet);
        }, showDownloadNotification: optionsSet.ShowDownloadingPopup);
    }
    #endregion

    #region GuildSeal Icon (CommonRewards)
    /// <summary>
    /// Fixed-name common-rewards loader for guild seals, with the path built inline.
    /// </summary>
    public static IEnumerator SetGuildSealImage(UITexture texture, IconTextureOptions optionsSet = null)
    {
        if (optionsSet == null)
            optionsSet = EmptyOptions;
        string imageName = "icon_guildseal";
        string filePath = string.Format("Graphics/{0}/CommonRewards.png", GWAssetManager.ASSETS_QUALITY);

        yield return GWTextureManager_UITextureExtensions.SetTextureName(texture, filePath, imageName, onTextureLoaded: () =>
        {
            ApplyExtraIconOptions(filePath, imageName, texture, optionsSet);
        }, showDownloadNotification: optionsSet.ShowDownloadingPopup);
    }
    #endregion

    #region TreasureMap Icon (CommonRewards)
    /// <summary>
    /// Fixed-name common-rewards loader for treasure maps.
    /// </summary>
    public static IEnumerator SetTreasureMapImage(UITexture texture, IconTextureOptions optionsSet = null)
    {
        if (optionsSet == null)
            optionsSet = EmptyOptions;
        string imageName = "icon_map";
        string filePath = string.Format("Graphics/{0}/CommonRewards.png", GWAssetManager.ASSETS_QUALITY);

        yield return GWTextureManager_UITextureExtensions.SetTextureName(texture, filePath, imageName, onTextureLoaded: () =>
        {
            ApplyExtraIconOptions(filePath, imageName, texture, optionsSet);
        }, showDownloadNotification: optionsSet.ShowDownloadingPopup);
    }
    #endregion    

    #region Trophy Icon (CommonRewards)
    /// <summary>
    /// Shared by the Trophies and Trophy table entries.
    /// </summary>
    public static IEnumerator SetTrophyImage(UITexture texture, IconTextureOptions optionsSet = null)
    {
        if (optionsSet == null)
            optionsSet = EmptyOptions;
        string imageName = "icon_trophy";
        string filePath = string.Format("Graphics/{0}/CommonRewards.png", GWAssetManager.ASSETS_QUALITY);

        yield return GWTextureManager_UITextureExtensions.SetTextureName(texture, filePath, imageName, onTextureLoaded: () =>
        {
            ApplyExtraIconOptions(filePath, imageName, texture, optionsSet);
        }, showDownloadNotification: optionsSet.ShowDownloadingPopup);
    }
    #endregion    

    #region Tribute Icon (CommonRewards)
    /// <summary>
    /// Has no table entry, so it is only reached by a direct call.
    /// </summary>
    public static IEnumerator SetTributeImage(UITexture texture, IconTextureOptions optionsSet = null)
    {
        if (optionsSet == null)
            optionsSet = EmptyOptions;
        string imageName = "icon_tribute";
        string filePath = string.Format("Graphics/{0}/CommonRewards.png", GWAssetManager.ASSETS_QUALITY);

        yield return GWTextureManager_UITextureExtensions.SetTextureName(texture, filePath, imageName, onTextureLoaded: () =>
        {
            ApplyExtraIconOptions(filePath, imageName, texture, optionsSet);
        }, showDownloadNotification: optionsSet.ShowDownloadingPopup);
    }
    #endregion    

    #region PVPPoints Icon (PVP_MinigameShields)
    /// <summary>
    /// Loads "PVPPoints" from the atlas named MinigameShields through SetSimpleImage.
    /// </summary>
    public static IEnumerator SetPVPPointsImage(UITexture texture, IconTextureOptions optionsSet = null)
    {
        string imageName = "PVPPoints";
        string atlasName = "MinigameShields";

        return SetSimpleImage(texture, imageName, atlasName, optionsSet);
    }
    #endregion    
    #region PVPRank Icon (PVP)
    /// <summary>
    /// Null options are replaced with a new instance that has trimming turned on, rather than with
    /// the shared EmptyOptions. That keeps the shared default unchanged.
    /// </summary>
    public static IEnumerator SetPvPRankImage(UITexture texture, int rankNumber, IconTextureOptions optionsSet = null)
    {
        if (optionsSet == null)
        {
            optionsSet = new IconTextureOptions();
            optionsSet.TrimEmptyEdges = true;
        }
        if (rankNumber == 0) //this is intentionally bad code used to always display the top tier reward.
        {
            rankNumber = 15;
        }
        // Rank 3 gives "tier03", and rank 0 becomes 15 first and so gives "tier15".
        string imageName = string.Format("tier{0:D2}", rankNumber);
        string atlasName = "PVP";

        return SetSimpleImage(texture, imageName, atlasName, optionsSet);
    }
    #endregion    

    #region EventPoints Icon (CommonRewards)
    /// <summary>
    /// Fixed-name common-rewards loader used by the EventPoints entry.
    /// </summary>
    public static IEnumerator SetEventPointsImage(UITexture texture, IconTextureOptions optionsSet = null)
    {
        if (optionsSet == null)
            optionsSet = EmptyOptions;
        string imageName = "icon_snotstone";
        string filePath = string.Format("Graphics/{0}/CommonRewards.png", GWAssetManager.ASSETS_QUALITY);

        yield return GWTextureManager_UITextureExtensions.SetTextureName(texture, filePath, imageName, onTextureLoaded: () =>
        {
            ApplyExtraIconOptions(filePath, imageName, texture, optionsSet);
        }, showDownloadNotification: optionsSet.ShowDownloadingPopup);
    }
    #endregion    

    /// <summary>
    /// The key type's integer value is appended without padding. The table casts the raw id to
    /// RewardKeyType, so id 2 gives "icon_key2", and GuildKeysForAll always uses the GuildKeys
    /// value.
    /// </summary>
    public static IEnumerator SetKeysImage(UITexture texture, RewardKeyType id, IconTextureOptions optionsSet = null)
    {
        if (optionsSet == null)
            optionsSet = EmptyOptions;
        string textureName = string.Format("icon_key{0}", (int)id);
        string filePath = string.Format("Graphics/{0}/CommonRewards.png", GWAssetManager.ASSETS_QUALITY);

        yield return GWTextureManager_UITextureExtensions.SetTextureName(texture, filePath, textureName, onTextureLoaded: () =>
        {
            ApplyExtraIconOptions(filePath, textureName, texture, optionsSet);
        }, showDownloadNotification: optionsSet.ShowDownloadingPopup);
    }

    #region Simple Image

    /// <summary>
    /// The imageName parameter is the entry inside the atlas, and textureName is the atlas file's
    /// name without an extension. For example, ("icon_gift", "CommonRewards") loads entry icon_gift
    /// from ASSET_GRAPHICS_QUALITY_PATH + "CommonRewards.png". The download popup follows the
    /// options, and ApplyExtraIconOptions runs once the texture is loaded.
    /// </summary>
    public static IEnumerator SetSimpleImage(UITexture texture, string imageName, string textureName, IconTextureOptions optionsSet = null)
    {
        if (optionsSet == null)
            optionsSet = EmptyOptions;
        string filePath = GWAssetManager.ASSET_GRAPHICS_QUALITY_PATH + textureName + ".png";
        
        yield return GWTextureManager_UITextureExtensions.SetTextureName(texture, filePath, imageName,
        onTextureLoaded: () =>
        {
            ApplyExtraIconOptions(filePath, imageName, texture, optionsSet);
        }, showDownloadNotification: optionsSet.ShowDownloadingPopup);

    }
    #endregion


    /// <summary>
    /// Loads a whole troop card file, not an atlas entry, so there is no image name and no fitting
    /// step. The card's framing comes from the uvRect that is set after loading.
    /// </summary>
    public static IEnumerator SetTroopImage(UITexture texture, int TroopId)
    {
        GWTroopData troopData = GWTroopDataMgr.Inst.GetTroopData(TroopId);
        // A troop id with no data leaves the path null, which sends the method into the fallback
        // branch.
        string troopImageName = troopData != null ? HelperFunctions.GetTroopCardTextureFilePath(troopData.FileBase) : null;
        if (troopImageName == null)
        {
            // Yielding on the started coroutine waits for the generic card to finish loading
            // before this coroutine ends.
            yield return GWGameState.Inst.StartCoroutine(SetUnknownTroopCardImage(texture));
            yield break;
        }

        yield return GWTextureManager_UITextureExtensions.SetTextureName(texture, troopImageName, false, true, onTextureLoaded: () =>
        {
            // The offset is computed only after loading because it needs the texture the widget
            // now holds.
            texture.uvRect = HelperFunctions.GetTroopOffsetPosition(ref troopData, ref texture);
        }, showDownloadNotification: false);
    }

    #region Weapon
    /// <summary>
    /// Follows weapon to spell to spell card, and the card path is keyed by the spell's id. A
    /// missing weapon, a missing spell or an empty path all lead to the generic card.
    /// </summary>
    public static IEnumerator SetWeaponImage(UITexture texture, int weaponId)
    {
        Weapon weaponData = GWGameState.Inst.WorldData.GetWeapon(weaponId);
        Spell weaponSpell = weaponData != null ? GWGameState.Inst.WorldData.GetSpell(weaponData.SpellId) : null;
        string weaponImageName = weaponSpell != null ? HelperFunctions.GetSpellCardTextureFilePath(weaponSpell.Id.ToString()) : null;
        if (string.IsNullOrEmpty(weaponImageName))
        {
            yield return GWGameState.Inst.StartCoroutine(SetUnknownTroopCardImage(texture));
            yield break;
        }

        yield return GWTextureManager_UITextureExtensions.SetTextureName(texture, weaponImageName, false, true, onTextureLoaded: () =>
        {
            // If there is no manager entry, no atlas, or no atlas entry with the main texture's
            // name, the uvRect is left as it was.
            var entry = GWTextureManager.Inst.FindEntry(weaponImageName);
            var atlas = entry?.Atlas;
            var textureEntry = atlas?.Entries.Find(el=>el.Name == entry.MainTexture.name);
            if (textureEntry != null)
            {
                // Crops a square whose side is the entry's height. For a 512x512 texture and an
                // entry 300 wide and 200 tall: x = (100/2)/512 ≈ 0.098, y = 312/512 ≈ 0.609, and
                // width = height = 200/512 ≈ 0.391. The crop is centred across the entry's width
                // and ends at y = 1.0, the top of the texture.
                Rect rect = new Rect();
                float widgetWidth = texture.mainTexture.width;
                float widgetHeight = texture.mainTexture.height;
                rect.x = ((textureEntry.Width - textureEntry.Height) / 2f) / widgetWidth;
                rect.y = (widgetHeight - textureEntry.Height) / widgetHeight;
                rect.width = textureEntry.Height / widgetWidth;
                rect.height = textureEntry.Height / widgetHeight;
                texture.uvRect = rect;
            }
        }, showDownloadNotification: false);
    }
    #endregion

    #region Pets
    /// <summary>
    /// Unknown pet ids fall back to the generic card. Otherwise the pet card file is loaded whole
    /// and framed through a computed uvRect. The options are passed only to the fallback.
    /// </summary>
    public static IEnumerator SetPetImage(UITexture texture, int petId, IconTextureOptions optionsSet = null)
    {
        PetData petData = PetDataMgr.Inst.GetPetData(petId);
        if (petData == null)
        {
            yield return GWGameState.Inst.StartCoroutine(SetUnknownTroopCardImage(texture, petId, optionsSet));
            yield break;
        }

        string petImageName = HelperFunctions.GetPetCardTextureFilePath(petData.FileBase);

        yield return GWTextureManager_UITextureExtensions.SetTextureName(texture, petImageName, false, true, onTextureLoaded: () =>
        {
            // Computes the UV for a small card style from the widget's current size. The uvRect is
            // set only when the helper reports success, so on failure the widget keeps its
            // previous framing.
            if (HelperFunctions.CalculateTroopImageUV(
                texture.mainTexture, 
                petData.FileBase, 
                new Point(texture.width, texture.height), 
                TroopCard.CardStyles.Small, 
                out Rect uvRect))
            {
                texture.uvRect = uvRect;
            }
        }, showDownloadNotification: false);
    }

    /// <summary>
    /// Fixed image "petrescue_icon" from the LiveEvents atlas, used by the PetRescueIcon entry.
    /// </summary>
    public static IEnumerator SetPetRescueIcon(UITexture texture, IconTextureOptions optionsSet = null)
    {
        string imageName = "petrescue_icon";
        string atlasName = "LiveEvents/LiveEvents";

        return SetSimpleImage(texture, imageName, atlasName, optionsSet);
    }
    #endregion

    #region Skins
    /// <summary>
    /// Loads the whole "Skins/Skin{id}.png" file with no entry name and no fitting step. It has no
    /// table entry; the Skin entry uses the generic armor icon instead.
    /// </summary>
    public static IEnumerator SetSkinImage(UITexture texture, int skinId, IconTextureOptions optionsSet = null)
    {
        if (optionsSet == null)
            optionsSet = EmptyOptions;

        string skinImage = string.Format("Graphics/{0}/Skins/Skin{1}.png", GWAssetManager.ASSETS_QUALITY, skinId);

        yield return GWTextureManager_UITextureExtensions.SetTextureName(texture, skinImage, showDownloadNotification: optionsSet.ShowDownloadingPopup);
    }
    #endregion

    #region Orbs
    public static IEnumerator SetOrbsImage(UITexture texture, int OrbId, IconTextureOptions optionsSet = null)
    {
        // Uses the OrbType member's name, so an id that names no enum member is formatted as its
        // number, for example "Orb_99".
        string imageName = string.Format("Orb_{0}", (OrbType)OrbId);
        string atlasName = "Orbs/Orbs";

        // As in the PvP rank and chat flair loaders, a null options value becomes a fresh, trimmed
        // instance rather than the shared default.
        if (optionsSet == null)
        {
            optionsSet = new IconTextureOptions();
            optionsSet.TrimEmptyEdges = true;
        }

        return SetSimpleImage(texture, imageName, atlasName, optionsSet);
    }
    #endregion

    /// <summary>
    /// Shortcut used by many table entries that give the image name inline. The atlas path goes
    /// through SetSimpleImage's quality-path prefix.
    /// </summary>
    public static IEnumerator SetCommonRewardsImage(UITexture texture, string imageName, IconTextureOptions optionsSet = null)
    {
        return SetSimpleImage(texture, imageName, "CommonRewards", optionsSet);
    }

    /// <summary>
    /// Returns the Coroutine that SetTextureName gives back, not an enumerator, so the caller gets
    /// loading that has already started. The callback is empty, so no fitting step is applied to
    /// the background.
    /// </summary>
    public static Coroutine SetLiveEventsRewardBackgroundImage(UITexture texture, LiveEventsData.EventType eventType, LiveEventsData.ScoreType scoreType, IconTextureOptions optionsSet = null)
    {
        if (optionsSet == null)
            optionsSet = EmptyOptions;

        string path = string.Format("Graphics/{0}/LiveEvents/LiveEventsBackgrounds.png", GWAssetManager.ASSETS_QUALITY);
        // Both enum texts are turned to lower case and joined, giving
        // "background_{eventtype}_{scoretype}" in the backgrounds atlas.
        string fileBase = string.Format("background_{0}_{1}", eventType.SafeToString().ToLowerInvariant(), scoreType.SafeToString().ToLowerInvariant());

        return GWTextureManager_UITextureExtensions.SetTextureName(texture, path, fileBase, onTextureLoaded: () =>
        {
        }, showDownloadNotification: optionsSet.ShowDownloadingPopup);
    }

    #region Pet Foods
    public static IEnumerator SetPetFoodImage(UITexture texture, int petFoodId, IconTextureOptions optionsSet = null)
    {
        if (optionsSet == null)
            optionsSet = EmptyOptions;

        // The id is cast to FoodType and its name is turned to lower case. An id that is not a
        // defined member is formatted as its number.
        string petFoodName = string.Format("pet_food_{0}", ((PetData.FoodType)petFoodId).ToString().ToLowerInvariant());

        yield return GWTextureManager_UITextureExtensions.SetTextureName(texture, HelperFunctions.GetPetFilePath(false), petFoodName, onTextureLoaded: () =>
        {
            ApplyExtraIconOptions(HelperFunctions.GetPetFilePath(false), petFoodName, texture, optionsSet);
        }, showDownloadNotification: optionsSet.ShowDownloadingPopup);
    }
    #endregion

    #region Ingots
    public static IEnumerator SetIngotImage(UITexture texture, int ingotId, IconTextureOptions optionsSet = null)
    {
        if (optionsSet == null)
            optionsSet = EmptyOptions;

        // The id is padded to two digits, so id 0 (the DailyIngotIncome entry) gives "Ingot00" and
        // id 7 gives "Ingot07".
        string ingotName = string.Format("Ingot{0}", ingotId.ToString("00"));

        yield return GWTextureManager_UITextureExtensions.SetTextureName(texture, HelperFunctions.GetIngotsFilePath(), ingotName, onTextureLoaded: () =>
        {
            ApplyExtraIconOptions(HelperFunctions.GetIngotsFilePath(), ingotName, texture, optionsSet);
        }, showDownloadNotification: optionsSet.ShowDownloadingPopup);
    }
    #endregion

    #region Delve
    /// <summary>
    /// The chest level is appended without padding, so level 3 gives "delve_chest_3".
    /// </summary>
    public static IEnumerator SetDelveChestImage(UITexture texture, int chestLevel, IconTextureOptions optionsSet = null)
    {
        string imagename = "delve_chest_" + chestLevel;
        string atlasName = "Delve/Chests/DelveChests";

        return SetSimpleImage(texture, imagename, atlasName, optionsSet);
    }
    #endregion

    #region Champions
    /// <summary>
    /// The class id is ignored; every call shows the same champion XP icon.
    /// </summary>
    public static IEnumerator SetChampionXPImage(UITexture texture, int classId, IconTextureOptions optionsSet = null)
    {
        if (optionsSet == null)
            optionsSet = EmptyOptions;
        string imageName = "icon_champion_xp";
        string filePath = string.Format("Graphics/{0}/CommonRewards.png", GWAssetManager.ASSETS_QUALITY);

        yield return GWTextureManager_UITextureExtensions.SetTextureName(texture, filePath, imageName, onTextureLoaded: () =>
        {
            ApplyExtraIconOptions(filePath, imageName, texture, optionsSet);
        }, showDownloadNotification: optionsSet.ShowDownloadingPopup);
    }

    /// <summary>
    /// The class id is ignored; every call loads "champion_level" from the Classes atlas.
    /// </summary>
    public static IEnumerator SetChampionLevelImage(UITexture texture, int classId, IconTextureOptions optionsSet = null)
    {
        string imagename = "champion_level";
        string atlasName = "Classes";

       return SetSimpleImage(texture, imagename, atlasName, optionsSet);
    }
    #endregion

    #region Scrolls
    /// <summary>
    /// Live-event scrolls pad the id to two digits, so 4 gives "scroll_04", in the same atlas as
    /// the forge scrolls.
    /// </summary>
    public static IEnumerator SetScrollsImage(UITexture texture, int scrollId, IconTextureOptions optionsSet = null)
    {
       return SetSimpleImage(texture, string.Format("scroll_{0:D2}", scrollId), "Scrolls/Scrolls", optionsSet);
    }

    /// <summary>
    /// Forge scrolls use the same atlas with a "forge_scroll_" prefix, so 4 gives
    /// "forge_scroll_04".
    /// </summary>
    public static IEnumerator SetForgeScrollsImage(UITexture texture, int scrollId, IconTextureOptions optionsSet = null)
    {
        return SetSimpleImage(texture, string.Format("forge_scroll_{0:D2}", scrollId), "Scrolls/Scrolls", optionsSet);
    }
    #endregion

    #region Chat
    public static IEnumerator SetChatPortaitImage(UITexture texture, int portraitId, IconTextureOptions optionsSet = null)
    {
        if (portraitId >= SocialMgr.PORTRAIT_START_INDEX)  //On the server it's sent with a 19000 offset for rewards, it receives the data from the client, without the offset.
            portraitId -= SocialMgr.PORTRAIT_START_INDEX;
        // Portraits are split into atlases of 400 each by integer division. For example, 857 loads
        // "Icon_857" from "Chat/Portraits2", and 5 loads "Icon_005" from "Chat/Portraits0".
        int folderDiv = Mathf.FloorToInt(portraitId / 400);
        return SetSimpleImage(texture, string.Format("Icon_{0:D3}", portraitId), "Chat/Portraits" + folderDiv.ToString(), optionsSet);
    }

    /// <summary>
    /// A null options value becomes a fresh, trimmed instance. Names are padded to three digits, so
    /// 7 gives "HonorFlairs_007".
    /// </summary>
    public static IEnumerator SetChatFlairImage(UITexture texture, int flairId, IconTextureOptions optionsSet = null)
    {
        if (optionsSet == null)
        {
            optionsSet = new IconTextureOptions();
            optionsSet.TrimEmptyEdges = true;
        }

        return SetSimpleImage(texture, string.Format("HonorFlairs_{0:D3}", flairId), "Chat/Frames", optionsSet);
    }

    /// <summary>
    /// Fixed common-rewards image for chat title rewards; the table passes no id.
    /// </summary>
    public static IEnumerator SetChatTitleImage(UITexture texture, IconTextureOptions optionsSet = null)
    {
        return SetCommonRewardsImage(texture, "icon_chattitle", optionsSet);
    }

    public static IEnumerator SetChatStickerImage(UITexture texture, int stickerId, IconTextureOptions optionsSet = null)
    {
        if (stickerId >= SocialMgr.STICKER_START_INDEX)  //On the server it's sent with a 20000 offset for rewards, it receives the data from the client, without the offset.
            stickerId -= SocialMgr.STICKER_START_INDEX;
        // Once the offset is removed, the id is padded to three digits, so 42 gives
        // "stickers_042".
        return SetSimpleImage(texture, string.Format("stickers_{0:D3}", stickerId), "Chat/Stickers", optionsSet);
    }

    /// <summary>
    /// Returns an enumerator that does nothing when there is no emoji manager, no pack, or an empty
    /// emoji list, so callers always get something they can start. Otherwise it either starts
    /// cycling through the pack's images or shows the single emoji at emojiIndex.
    /// </summary>
    public static IEnumerator SetChatEmojiImage(UITexture texture, int emojiPackId, IconTextureOptions optionsSet = null, int emojiIndex = 0,
        bool cycleEmojis = false, float fadeDuration = 0.25F, float displayDuration = 2F)
    {
        EmojiMgr mgr = EmojiMgr.Inst;
        if (null == mgr)
            return EmptyIEnumerator();

        if (emojiPackId < 18000)  //On the server it's sent with a 18000 offset for rewards, it receives the data from the client, without the offset.
            emojiPackId += 18000;

        EmojiPack pack = mgr.GetEmojiPackData(emojiPackId);
        if (null == pack || pack.Emojis == null)
            return EmptyIEnumerator();

        EmojiPack.Emoji[] emojis = pack.Emojis;
        if (emojis.Length <= 0)
            return EmptyIEnumerator();

        // Cycling is requested either through the options or through the cycleEmojis argument, but
        // it is only attempted when the pack holds more than one emoji.
        if ((null != optionsSet && optionsSet.CycleIconsWhenPossible) || cycleEmojis)
        {
            if (emojis.Length > 1)
            {
                //Extra house keeping in case the asset bundle for this pack is not downloaded yet.
                AssetBundleEmojiProvider asbEmojiProvider = mgr.GetEmojiProvider() as AssetBundleEmojiProvider;

                // When the provider is backed by an asset bundle, its file path names the atlas;
                // otherwise the built-in "Chat/Emojis" atlas is used. Either way the name is
                // wrapped in the Graphics/quality path with ".png".
                string fileName = null != asbEmojiProvider ? asbEmojiProvider.AssetBundleFilePath
                    : "Chat/Emojis";
                string bundlePath = string.Format("Graphics/{0}/{1}.png", GWAssetManager.ASSETS_QUALITY, fileName);

                List<string> emojiNames = new List<string>(emojis.Length);
                for (int i = 0; i < emojis.Length; i++)
                {
                    // Null entries in the pack are skipped, so the list of names can be shorter
                    // than the emoji array.
                    if (null == emojis[i])
                        continue;

                    emojiNames.Add(emojis[i].SpriteName);
                }

                // If every entry was null, the method falls through to the single-emoji path
                // below.
                if (emojiNames.Count > 0)
                {
                    // Cycling runs as its own coroutine and is not returned, so it goes on after
                    // this method's enumerator has finished.
                    GWGameState.Inst.StartCoroutine(CycleImagesAsync(texture, bundlePath, emojiNames.ToArray(), optionsSet, fadeDuration, displayDuration));

                    // The caller's enumerator only waits for the atlas to load, not for the
                    // cycling, which runs for as long as the texture exists.
                    return HelperFunctions.WaitUntilCoroutineFinishes(GWTextureManager.Inst.LoadTexture(bundlePath));
                }
            }
        }

        // The index is clamped into range, so index 7 in a pack of three shows the last emoji and
        // index -1 shows the first. This path always uses the "Chat/Emojis" atlas.
        string fileBase = emojis[Mathf.Clamp(emojiIndex, 0, emojis.Length - 1)].SpriteName;

        return SetSimpleImage(texture, fileBase, "Chat/Emojis", optionsSet);
    }

    /// <summary>
    /// Runs after each load. It does something only when an options object is present and
    /// FitInWidget is set, in which case it calls FitInWidget with the options' anchors and trim
    /// flag for the same atlas entry.
    /// </summary>
    private static void ApplyExtraIconOptions(string filePath, string imageName, UITexture texture, IconTextureOptions optionsSet = null)
    {
        if (optionsSet != null)
        {
            if (optionsSet.FitInWidget)
            {
                if (optionsSet != null)
                {
                    GWTextureManager_UITextureExtensions.FitInWidget(texture, filePath, imageName,
                        optionsSet.HorizontalAnchor, optionsSet.VerticalAnchor, optionsSet.TrimEmptyEdges);
                }
                else
                {
                    GWTextureManager_UITextureExtensions.FitInWidget(texture, filePath, imageName,
                        GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Center, false);
                }
            }
        }
    }

    /// <summary>
    /// Shows one image when given a single name. With several, it loads, fades in, holds for
    /// displayDuration, fades out and moves to the next name, wrapping around, until the texture is
    /// destroyed. An empty path or an empty list ends it at once.
    /// </summary>
    public static IEnumerator CycleImagesAsync(UITexture texture, string filePath, string[] fileBases,
        IconTextureOptions optionsSet = null, float fadeDuration = 0.25F, float displayDuration = 2F, int startingIndex = -1)
    {
        if (string.IsNullOrEmpty(filePath) || fileBases == null || fileBases.Length <= 0)
            yield break;

        // With no options object the download popup stays off.
        bool showDownloadNotification = optionsSet != null ? optionsSet.ShowDownloadingPopup : false;

        // A single image is loaded once with no fading, and the coroutine ends.
        if (fileBases.Length == 1)
        {
            yield return GWTextureManager_UITextureExtensions.SetTextureName(texture, filePath, fileBases[0], false, false,
                onTextureLoaded: () =>
                {
                    ApplyExtraIconOptions(filePath, fileBases[0], texture, optionsSet);
                }, showDownloadNotification: showDownloadNotification);
            yield break;
        }

        // One WaitForSeconds object is made and reused on every pass, so each pass does not
        // allocate a new one.
        WaitForSeconds yieldDuration = new WaitForSeconds(displayDuration);
        // A start index below zero or past the end (the default is -1) picks a random start.
        // Random.Range on ints excludes its upper bound, so the result is always a valid index.
        int currentIndex = startingIndex < 0 || startingIndex >= fileBases.Length
            ? Random.Range(0, fileBases.Length) : startingIndex;
        // Checked once per pass. A texture destroyed in the middle of a pass ends the loop only at
        // the start of the next one.
        while (texture != null)
        {
            string thisFileBase = fileBases[currentIndex];

            yield return GWTextureManager_UITextureExtensions.SetTextureName(texture, filePath, thisFileBase, false, false,
                onTextureLoaded: () =>
                {
                    ApplyExtraIconOptions(filePath, thisFileBase, texture, optionsSet);
                }, showDownloadNotification: showDownloadNotification);

            //Fade In
            yield return HelperFunctions.FadeWidget(texture, texture.alpha, 1, fadeDuration);

            // The hold begins after the fade-in has finished, so each image takes about two fade
            // durations plus displayDuration.
            yield return yieldDuration;

            //Fade Out
            yield return HelperFunctions.FadeWidget(texture, texture.alpha, 0, fadeDuration);

            // Wraps around: with three names and a start of 2, the order is 2, 0, 1, 2, and so on.
            currentIndex = (currentIndex + 1) % fileBases.Length;
        }
    }

    /// <summary>
    /// Finishes on its first step. It lets SetChatEmojiImage return a non-null enumerator when it
    /// has nothing to load.
    /// </summary>
    private static IEnumerator EmptyIEnumerator()
    {
        yield break;
    }
    #endregion

    #region Potions
    /// <summary>
    /// The id is padded to two digits, so 3 gives "potion_03" in the LiveEvents/Potions atlas.
    /// </summary>
    public static IEnumerator SetPotionsImage(UITexture texture, int potionId, IconTextureOptions optionsSet = null)
    {
        string imageName = "potion_" + potionId.ToString("00");
        string atlasName = "LiveEvents/Potions";

        return SetSimpleImage(texture, imageName, atlasName, optionsSet);
    }
    #endregion
}

/// <summary>
/// IconTextureHelper's loaders as calls on the texture they fill.
/// </summary>
public static class IconTextureHelperExtensions
{
    /// <summary>
    /// Extension form that returns the same enumerator as IconTextureHelper.SetRuneImage. The
    /// caller still has to start or yield on it for anything to load.
    /// </summary>
    public static IEnumerator SetRuneImage(this UITexture texture, int RuneId, IconTextureOptions optionsSet = null)
    {
        return IconTextureHelper.SetRuneImage(texture, RuneId, optionsSet);
    }

    /// <summary>
    /// Extension form of IconTextureHelper.SetAvatarImage. Like the rune wrapper, it does nothing
    /// until the returned enumerator is run.
    /// </summary>
    public static IEnumerator SetAvatarImage(this UITexture texture, int raceId, IconTextureOptions optionsSet = null)
    {
        return IconTextureHelper.SetAvatarImage(texture, raceId, optionsSet);
    }
}
