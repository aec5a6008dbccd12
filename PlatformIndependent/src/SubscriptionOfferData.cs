/*
 * Builds the data for a Growth Pack or Path to Glory offer from shop data and an array of pack
 * entries. The constructor sets the heading and help text keys, works out whether the offer is
 * owned, and turns each pack entry's loot tables into titled OfferRewardData groups. Growth Pack
 * entries give one group per level, while Path to Glory entries give one group per day. The two
 * methods at the end report ownership text and progress, using the subscription days left or the
 * growth pack's claimed rewards.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

public class SubscriptionOfferData : BaseOfferData
{
  /// <summary>
  /// Filled from the first bundle of a level-zero Growth Pack entry's first loot table. If several
  /// such entries exist, the last one wins.
  /// </summary>
  public GWShopBundle topDataDisplay;

  public SubscriptionOfferData(GWShopData shopData, PathToGloryGrowthPackData[] packData, OfferType offerType, int index)
    : base(shopData)
  {
    // When the base class did not set the data, the constructor stops here and leaves OfferRewards
    // and the text unset.
    if (!dataSet)
      return;

    Type = offerType;
    PackIndex = index;
    GWUserData userData = GWGameState.Inst.UserData;

    int numPacks = packData != null ? packData.Length : 0;
    OfferRewards = new List<OfferRewardData>();


    // The enum name is uppercased into keys, so pack 2 of a GrowthPack gives
    // "[GROWTHPACK_GAINED_2]".
    string offerString = Type.ToString().ToUpper();
    if (Type == OfferType.GrowthPack)
    {
      Heading = string.Format("[{0}_GAINED_{1}]", offerString, PackIndex);
      TopHelpText = "[INSTANT_REWARD]";
      BottomHelpText = string.Format("[GROWTH_PACK_{0}_TROOP]", PackIndex);
      HasPurchased = userData.OwnsGrowthPack(index);
    }
    else if (Type == OfferType.PathToGlory)
    {
      Heading = string.Format("[SUBSCRIPTION_GAINED_{0}{1}]", offerString, PackIndex);
      TopHelpText = string.Format("[PATH_TO_GLORY_{0}_DESCRIPTION]", PackIndex);
      BottomHelpText = string.Format("[PATH_TO_GLORY_{0}_TROOP]", PackIndex);
      HasPurchased = ShopData.IsOwnedSubscription;
    }

    for (int i = 0; i < numPacks; i++)
    {
      List<GWShopBundle> ourBundle = new List<GWShopBundle>();
      int numLoot = packData[i].LootTables != null ? packData[i].LootTables.Length : 0;

      string title = string.Empty;

      bool isLeveledData = false;
      bool useDaysMod = false;
      // Growth Pack entries at level zero or below only provide topDataDisplay and add no group.
      // Leveled entries are titled with the abbreviation and the level, and all their loot tables
      // are merged into one group.
      if (offerType == OfferType.GrowthPack)
      {
        if (packData[i].Level <= 0)
        {
          if (packData[i].LootTables != null && packData[i].LootTables.Length > 0)
          {
            List<GWShopBundle> displayBundles = LootTable.ConvertLootTableToShopBundleArray(packData[i].LootTables[0]);
            if (displayBundles != null && displayBundles.Count > 0)
              topDataDisplay = displayBundles[0];
          }
          continue;
        }

        isLeveledData = packData[i].Level > 0;
        title = isLeveledData ? string.Format("{0} {1}", LocalizationMgr.GetText("[LEVEL_ABBREVIATED]"), packData[i].Level.ToString()) : LocalizationMgr.GetText("[INSTANT_REWARD]");
      }
      else if (offerType == OfferType.PathToGlory)
      {
        // Each entry covers the days from its Day up to the next entry's Day, with the next day
        // excluded; the last entry covers one day. For example, Days 1 and 4, with two tables in
        // the first entry, give day 1 table 0, day 2 table 1, day 3 table 0 and day 4 its own
        // first table.
        int nextIndex = i + 1;
        int currentDayValue = packData[i].Day;

        int endingDayValue = currentDayValue + 1;
        if (nextIndex < numPacks)
          endingDayValue = packData[nextIndex].Day;

        int currentLootTableIndex = 0;
        for (int d = currentDayValue; d < endingDayValue; d++)
        {
          ourBundle = new List<GWShopBundle>();
          title = LocalizationMgr.GetText("[DAY]") + " " + d;
          ourBundle.AddRange(LootTable.ConvertLootTableToShopBundleArray(packData[i].LootTables[currentLootTableIndex]).ToArray());
          currentLootTableIndex = (currentLootTableIndex + 1) % packData[i].LootTables.Length;
          OfferRewards.Add(new OfferRewardData(title, ourBundle.ToArray()));
        }

        useDaysMod = true;
      }

      // Offer types other than these two get one untitled group per entry with every loot table
      // merged.
      if (!useDaysMod)
      {
        for (int lootTableIndex = 0; lootTableIndex < numLoot; lootTableIndex++)
        {
          ourBundle.AddRange(LootTable.ConvertLootTableToShopBundleArray(packData[i].LootTables[lootTableIndex]).ToArray());
        }

        OfferRewards.Add(new OfferRewardData(title, ourBundle.ToArray()));
      }
    }
  }

  //Growth pack & PtG
  public bool IsLevel
  {
    get { return Type == OfferType.GrowthPack; }
  }

  public int PackIndex { get; private set; }
  /// <summary>
  /// PackIndex counts from 1, so PackIndex 2 reads GrowthPacks slot 1.
  /// </summary>
  public int ArrayPackIndex { get { return PackIndex - 1; } }

  /// <summary>
  /// Gives an empty string when not purchased. A Path to Glory offer with no days left, or an empty
  /// base message, falls back to the owned or purchased text.
  /// </summary>
  public override string GetPurchaseDescriptionMessage(bool longMessage = false)
  {
    string message = string.Empty;

    if (HasPurchased)
    {
      if (Type == OfferType.PathToGlory)
      {
        int daysLeft = GetDaysLeft();
        if (daysLeft > 0)
          message = LocalizationMgr.GetText(longMessage ? "[DAYS_LEFT_OF_SUBSCRIPTION]" : "[DAYS_LEFT_N]", daysLeft);
      }
      else
      {
        message = base.GetPurchaseDescriptionMessage(longMessage);
      }

      if (message == string.Empty)
        message = LocalizationMgr.GetText(longMessage ? "[YOU_ALREADY_OWN_THIS]" : "[PURCHASED]");
    }

    return message;
  }

  /// <summary>
  /// Gives -1 when unknown. Path to Glory gives the days used, so 30 day groups with 12 days left
  /// gives 18. An owned Growth Pack gives the position of the last claimed reward, so flags
  /// [1,1,0,0] give 2.
  /// </summary>
  public override int GetAmountItemsPurchased()
  {
    int typeValue = -1;

    switch (Type)
    {
      case OfferType.PathToGlory:
      {
        if (ShopData != null)
        {
          GWSubscription ownedSub = ShopData.OwnedSubscription;
          if (ownedSub != null)
          {
            typeValue = OfferRewards.Count - ownedSub.DaysLeft;
          }
        }
        break;
      }

      case OfferType.GrowthPack:
      {
        GWGrowthPack[] packs = GWGameState.Inst.GrowthPacks;
        if (packs != null && ArrayPackIndex < packs.Length)
        {
          GWGrowthPack growthPack = packs[ArrayPackIndex];
          if (growthPack != null)
          {
            if (growthPack.Owned == 1 && growthPack.Rewards != null)
            {
              for (int rewardIndex = growthPack.Rewards.Length - 1; rewardIndex >= 0; rewardIndex--)
              {
                if (growthPack.Rewards[rewardIndex] == 1)
                {
                  typeValue = rewardIndex + 1;
                  break;
                }
              }
            }
          }
        }
        break;
      }
    }

    return typeValue;
  }
}
