/*
 * Describes one set of rewards as flat counts, id fields and arrays of id/amount pairs, and turns
 * it into a list of GWShopBundle entries. ConvertLootTableToShopBundleArray reads the reward
 * fields in a fixed order and passes each one to AddLootItemToShopBundle, which drops entries with
 * no quantity or without a needed id. The nested classes are the element types of the reward
 * arrays. The result keeps the order of the calls: currency and key counts first, then the
 * id-based items and shards, then each array in turn.
 */
using System.Collections.Generic;
using System.ComponentModel;

public class LootTable
{
    [DefaultValue(false)]
    public bool CasketOfSouls;
    [DefaultValue(0)]
    public int HomeKingdomId;
    public int Id;
    [DefaultValue(false)]
    public bool IncomeBonus;
    [DefaultValue(false)]
    public bool MiniGame;
    public string Name;
    [DefaultValue(0)]
    public int TroopAmount;
    public RuneData[] Runes;
    public JewelData[] Jewels;
    public OrbData[] Orbs;
    public LiveEventEnergyData[] LiveEventEnergyArray;
    public LiveEventEnergyData[] LiveEventTroopArray;
    public LiveEventEnergyData[] LiveEventPoolArray;
    public RewardData[] PetFood;
    public RewardData[] Pets;
    public RewardData[] Ingots;
    public RewardData[] ChampionXP;
    public RewardData[] Gifts;
    public RewardData[] LiveEventScrolls;
    public RewardData[] ForgeScrolls;
    public RewardData[] ChatPortraits;
    public RewardData[] ChatTitles;
    public RewardData[] ChatEmojis;
    public RewardData[] ChatStickers;
    [DefaultValue(0)]
    public int ShopKeyType0;
    [DefaultValue(0)]
    public int ShopKeyType1;
    [DefaultValue(0)]
    public int ShopKeyType2;
    [DefaultValue(0)]
    public int ShopKeyType3;
    [DefaultValue(0)]
    public int ShopKeyType4;
    [DefaultValue(0)]
    public int ShopKeyType5;
    [DefaultValue(0)]
    public int ShopGold;
    [DefaultValue(0)]
    public int Gold;
    [DefaultValue(0)]
    public int ShopSouls;
    [DefaultValue(0)]
    public int ShopGems;
    [DefaultValue(0)]
    public int Glory;
    [DefaultValue(0)]
    public int ShopTreasureMaps;
    [DefaultValue(0)]
    public int ShopSeals;
    [DefaultValue(0)]
    public int RandomTroop;
    [DefaultValue(0)]
    public int Diamonds;
    [DefaultValue(0)]
    public int JewelShards;
    [DefaultValue(0)]
    public int VaultKeys;
    [DefaultValue(0)]
    public int ChaosShards;
    [DefaultValue(0)]
    public int VIPPoints;
    [DefaultValue(0)]
    public int Trophies;
    [DefaultValue(0)]
    public int DelveAttempts;
    /// <summary>
    /// The id fields below default to -1 because 0 counts as "no item" in AddLootItemToShopBundle.
    /// A -1 id is also skipped there, so -1 suppresses that reward.
    /// </summary>
    [DefaultValue(-1)]
    public int Challenge = -1;
    /// <summary>
    /// The DefaultValue attribute does not set a field by itself, so each -1 field also needs its
    /// initializer; without it a new LootTable would hold 0 in these ids.
    /// </summary>
    [DefaultValue(-1)]
    public int KingdomId = -1;
    [DefaultValue(-1)]
    public int SkinId = -1;
    [DefaultValue(-1)]
    public int TroopId = -1;
    [DefaultValue(-1)]
    public int WeaponId = -1;

    /// <summary>
    /// Builds the list with one AddLootItemToShopBundle call per field or array entry; lootTable
    /// must be non-null because its fields are read without a check. Nothing is merged, so two
    /// array entries with the same id give two bundles. Example: ShopGems 50, Gold 100, ShopGold 20
    /// and every other field at its default gives two bundles, Gems 50 and then Gold 120.
    /// </summary>
    public static List<GWShopBundle> ConvertLootTableToShopBundleArray(LootTable lootTable)
    {
        var gwShopBundleList = new List<GWShopBundle>();

        AddLootItemToShopBundle(ref gwShopBundleList, GWShopData.RewardTypes.Gems, lootTable.ShopGems);
        // Gold and ShopGold are summed into a single Gold bundle; when both are 0 the sum is 0 and
        // no bundle is added.
        AddLootItemToShopBundle(ref gwShopBundleList, GWShopData.RewardTypes.Gold, lootTable.Gold + lootTable.ShopGold);
        AddLootItemToShopBundle(ref gwShopBundleList, GWShopData.RewardTypes.Souls, lootTable.ShopSouls);
        AddLootItemToShopBundle(ref gwShopBundleList, GWShopData.RewardTypes.TreasureMaps, lootTable.ShopTreasureMaps);
        AddLootItemToShopBundle(ref gwShopBundleList, GWShopData.RewardTypes.GuildSeals, lootTable.ShopSeals);
        AddLootItemToShopBundle(ref gwShopBundleList, GWShopData.RewardTypes.Glory, lootTable.Glory);

        // ShopKeyType0 to ShopKeyType5 map by position onto the six key reward types, so the digit
        // in the field name decides which key type is granted.
        AddLootItemToShopBundle(ref gwShopBundleList, GWShopData.RewardTypes.GoldKeys, lootTable.ShopKeyType0);
        AddLootItemToShopBundle(ref gwShopBundleList, GWShopData.RewardTypes.GloryKeys, lootTable.ShopKeyType1);
        AddLootItemToShopBundle(ref gwShopBundleList, GWShopData.RewardTypes.GemKeys, lootTable.ShopKeyType2);
        AddLootItemToShopBundle(ref gwShopBundleList, GWShopData.RewardTypes.EventKeys, lootTable.ShopKeyType3);
        AddLootItemToShopBundle(ref gwShopBundleList, GWShopData.RewardTypes.VIPKeys, lootTable.ShopKeyType4);
        AddLootItemToShopBundle(ref gwShopBundleList, GWShopData.RewardTypes.GuildKeys, lootTable.ShopKeyType5);

        // Troop, weapon and skin always pass quantity 1 with the id. They are skipped when
        // the id is 0 or -1.
        AddLootItemToShopBundle(ref gwShopBundleList, GWShopData.RewardTypes.Troop, 1, lootTable.TroopId);
        AddLootItemToShopBundle(ref gwShopBundleList, GWShopData.RewardTypes.Weapon, 1, lootTable.WeaponId);
        AddLootItemToShopBundle(ref gwShopBundleList, GWShopData.RewardTypes.Skin, 1, lootTable.SkinId);
        // RandomTroop goes in the id slot with quantity 1, and RandomTroop is in the id-required
        // set, so its default 0 adds nothing; any value other than 0 or -1 adds one bundle whose
        // id is that value.
        AddLootItemToShopBundle(ref gwShopBundleList, GWShopData.RewardTypes.RandomTroop, 1, lootTable.RandomTroop);

        AddLootItemToShopBundle(ref gwShopBundleList, GWShopData.RewardTypes.ChaosShards, lootTable.ChaosShards);
        AddLootItemToShopBundle(ref gwShopBundleList, GWShopData.RewardTypes.Shards, lootTable.JewelShards);
        AddLootItemToShopBundle(ref gwShopBundleList, GWShopData.RewardTypes.Diamonds, lootTable.Diamonds);

        // Each array is skipped when null, but its entries are read without a null check. An entry
        // whose amount is 0 or less is dropped by AddLootItemToShopBundle. Jewels, runes and orbs
        // are not in the id-required set, so an entry with id 0 and amount 5 is still added.
        if (lootTable.Jewels != null)
        {
            for (int i = 0; i < lootTable.Jewels.Length; ++i)
            {
                AddLootItemToShopBundle(ref gwShopBundleList, GWShopData.RewardTypes.Jewels, lootTable.Jewels[i].JewelAmount, lootTable.Jewels[i].JewelId);
            }
        }

        if (lootTable.Runes != null)
        {
            for (int i = 0; i < lootTable.Runes.Length; ++i)
            {
                // Runes become TraitStones bundles.
                AddLootItemToShopBundle(ref gwShopBundleList, GWShopData.RewardTypes.TraitStones, lootTable.Runes[i].RuneAmount, lootTable.Runes[i].RuneId);
            }
        }

        if (lootTable.Orbs != null)
        {
            for (int i = 0; i < lootTable.Orbs.Length; ++i)
            {
                AddLootItemToShopBundle(ref gwShopBundleList, GWShopData.RewardTypes.Orbs, lootTable.Orbs[i].OrbAmount, lootTable.Orbs[i].OrbId);
            }
        }

        if (lootTable.LiveEventEnergyArray != null)
        {
            for (int i = 0; i < lootTable.LiveEventEnergyArray.Length; ++i)
            {
                // For live event energy, LiveEventType is passed in the item id slot.
                AddLootItemToShopBundle(ref gwShopBundleList, GWShopData.RewardTypes.LiveEventEnergy, lootTable.LiveEventEnergyArray[i].Amount, lootTable.LiveEventEnergyArray[i].LiveEventType);
            }
        }

        if (lootTable.Pets != null)
        {
            for (int i = 0; i < lootTable.Pets.Length; ++i)
            {
                 // The same id/amount pattern repeats for every RewardData array below, each
                 // mapped to its own reward type.
                 AddLootItemToShopBundle(ref gwShopBundleList, GWShopData.RewardTypes.Pet, lootTable.Pets[i].Amount, lootTable.Pets[i].Id);
            }
        }
        if (lootTable.PetFood != null)
        {
            for (int i = 0; i < lootTable.PetFood.Length; ++i)
            {
                 AddLootItemToShopBundle(ref gwShopBundleList, GWShopData.RewardTypes.PetFood, lootTable.PetFood[i].Amount, lootTable.PetFood[i].Id);
            }
        }
        if (lootTable.Ingots != null)
        {
            for (int i = 0; i < lootTable.Ingots.Length; ++i)
            {
                AddLootItemToShopBundle(ref gwShopBundleList, GWShopData.RewardTypes.Ingots, lootTable.Ingots[i].Amount, lootTable.Ingots[i].Id);
            }
        }
        if (lootTable.Gifts != null)
        {
            for (int i = 0; i < lootTable.Gifts.Length; ++i)
            {
                AddLootItemToShopBundle(ref gwShopBundleList, GWShopData.RewardTypes.Gift, lootTable.Gifts[i].Amount, lootTable.Gifts[i].Id);
            }
        }

        if (lootTable.LiveEventScrolls != null)
        {
            for (int i = 0; i < lootTable.LiveEventScrolls.Length; ++i)
            {
                AddLootItemToShopBundle(ref gwShopBundleList, GWShopData.RewardTypes.LiveEventScroll, lootTable.LiveEventScrolls[i].Amount, lootTable.LiveEventScrolls[i].Id);
            }
        }

        if (lootTable.ForgeScrolls != null)
        {
            for (int i = 0; i < lootTable.ForgeScrolls.Length; ++i)
            {
                AddLootItemToShopBundle(ref gwShopBundleList, GWShopData.RewardTypes.ForgeScroll, lootTable.ForgeScrolls[i].Amount, lootTable.ForgeScrolls[i].Id);
            }
        }

        if (lootTable.ChatPortraits != null)
        {
            for (int i = 0; i < lootTable.ChatPortraits.Length; ++i)
            {
                AddLootItemToShopBundle(ref gwShopBundleList, GWShopData.RewardTypes.ChatPortrait, lootTable.ChatPortraits[i].Amount, lootTable.ChatPortraits[i].Id);
            }
        }

        if (lootTable.ChatTitles != null)
        {
            for (int i = 0; i < lootTable.ChatTitles.Length; ++i)
            {
                AddLootItemToShopBundle(ref gwShopBundleList, GWShopData.RewardTypes.ChatTitle, lootTable.ChatTitles[i].Amount, lootTable.ChatTitles[i].Id);
            }
        }

        if (lootTable.ChatEmojis != null)
        {
            for (int i = 0; i < lootTable.ChatEmojis.Length; ++i)
            {
                AddLootItemToShopBundle(ref gwShopBundleList, GWShopData.RewardTypes.ChatEmoji, lootTable.ChatEmojis[i].Amount, lootTable.ChatEmojis[i].Id);
            }
        }

        if (lootTable.ChatStickers != null)
        {
            for (int i = 0; i < lootTable.ChatStickers.Length; ++i)
            {
                AddLootItemToShopBundle(ref gwShopBundleList, GWShopData.RewardTypes.ChatSticker, lootTable.ChatStickers[i].Amount, lootTable.ChatStickers[i].Id);
            }
        }

        return gwShopBundleList;
    }


    /// <summary>
    /// Appends a bundle unless the quantity is 0 or negative. Weapon, Troop, RandomTroop and Skin
    /// are also skipped when their id is 0 or -1, because they need a real id. The ref modifier is not
    /// required, because the list is only added to and never replaced.
    /// </summary>
    public static void AddLootItemToShopBundle(ref List<GWShopBundle> bundleList,
        GWShopData.RewardTypes rewardType, int quantity, int itemId = 0)
    {
        // itemId defaults to 0, so the plain currency calls pass 0 as their id. Example: (Troop,
        // 1, -1) and (Gems, 0) both return without adding, while (Jewels, 3, 0) is added because
        // Jewels needs no id.
        if (quantity <= 0
            || (((rewardType == GWShopData.RewardTypes.Weapon) || (rewardType == GWShopData.RewardTypes.Troop) || (rewardType == GWShopData.RewardTypes.RandomTroop) || (rewardType == GWShopData.RewardTypes.Skin)) && (itemId == 0 || itemId == -1))) //These items HAVE to have an ID.
        {
            return;
        }

        // The constructor takes quantity, then item id, then the reward type as its int enum
        // value; keep that order when changing the call.
        var bundle = new GWShopBundle(quantity, itemId, (int)rewardType);
        bundleList.Add(bundle);
    }

    /// <summary>
    /// Element of Runes, read as item id and quantity of TraitStones.
    /// </summary>
    public class RuneData
    {
        public int RuneId;
        public int RuneAmount;
    }

    public class JewelData
    {
        public int JewelId;
        public int JewelAmount;
    }

    /// <summary>
    /// Element of Orbs. Besides id and amount it carries OrbChaosId, which gets -1 from its
    /// initializer and is also carried over by the copy constructor.
    /// </summary>
    public class OrbData
    {
        public int OrbId;
        public int OrbAmount;
        [DefaultValue(-1)]
        public int OrbChaosId = -1;

        /// <summary>
        /// Declaring the copy constructor removes the implicit parameterless one, so it is written
        /// out for code that creates instances without a source.
        /// </summary>
        public OrbData() {}

        /// <summary>
        /// Copies the three fields into the new instance; copy must be non-null.
        /// </summary>
        public OrbData(OrbData copy)
        {
            OrbId = copy.OrbId;
            OrbAmount = copy.OrbAmount;
            OrbChaosId = copy.OrbChaosId;
        }
    }

    /// <summary>
    /// Element of the live event arrays; when converted, LiveEventType becomes the bundle id.
    /// </summary>
    public class LiveEventEnergyData
    {
        public int LiveEventType;
        public int Amount;
    }

    /// <summary>
    /// Shared element type for the id/amount reward arrays; Id becomes the bundle item id and
    /// Amount the quantity.
    /// </summary>
    public class RewardData
    {
        public int Id;
        public int Amount;
    }
}
