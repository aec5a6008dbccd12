/*
 * Fills one preview entry of an offer with an icon sprite and a description text, and hides the
 * entry when nothing can be shown. Path to Glory and Growth Pack offers get fixed content chosen
 * by the entry's index and the pack index. Other offers get a reward picked at random from the
 * offer's reward groups. The caller passes in a list of reward types already in use, and the
 * random picks try to avoid those types. The static helpers map a reward type to its preview
 * sprite.
 */
using System.Collections.Generic;
using UnityEngine;

public class OfferPreview : MonoBehaviour
{
  public UISprite Icon;
  public UILabel Description;

  /// <summary>
  /// Holds the reward type this entry ended up showing, or None if no random pick succeeded.
  /// Callers can read it to build their used-reward list.
  /// </summary>
  public GWShopData.RewardTypes ShownReward = GWShopData.RewardTypes.None;

  /// <summary>
  /// A null offer returns before any change, so the entry keeps its current active state and
  /// contents. A default-type offer with no reward groups stays active with whatever it showed
  /// before.
  /// </summary>
  public void Init(BaseOfferStorage offer, int index, ref List<GWShopData.RewardTypes> usedRewards)
  {
    if(offer == null)
    {
      return;
    }

    bool shouldBeActive = true;
    switch (offer.OfferType)
    {
      case OfferItem.OfferType.PathToGlory:
      {
        int packIndex = offer.PackIndex;
        if (index == 1)
        {
          ShownReward = GWShopData.RewardTypes.Troop;
          Icon.spriteName = GetSpriteString(ShownReward);
          Description.TextId(packIndex == 2 ? "[MYTHIC_TROOP]" : "[LEGENDARY_TROOP]");
        }
        else
        {
          ShownReward = GWShopData.RewardTypes.TraitStones;
          Icon.spriteName = packIndex == 2 ? GetSpriteString(ShownReward) : "offer_daily_rewards";
          Description.TextId(packIndex == 2 ? "[DAILY_TRAITSTONES]" : "[DAILY_REWARDS]");
        }
        break;
      }

      case OfferItem.OfferType.GrowthPack:
      {
        int packIndex = offer.PackIndex;
        if (index == 0)
        {
          ShownReward = GWShopData.RewardTypes.Gems;
          Icon.spriteName = GetSpriteString(ShownReward);
          Description.TextId("[INSTANT_REWARD]");
        }
        else
        {
          ShownReward = GWShopData.RewardTypes.Troop;
          Icon.spriteName = GetSpriteString(ShownReward);
          // The rarity key is localized first, and then "**" is added to the translated text.
          Description.TextId(packIndex == 2 ? "[RARITY_5]" : "[RARITY_4]");
          Description.text += "**";
        }
        break;
      }

      default:
      {
        if (offer.OfferRewards != null && offer.OfferRewards.Count > 0)
        {
          //Get a random reward item
          BaseOfferStorage.OfferRewardData offerReward = GetUniqueOfferReward(offer.OfferRewards, ref usedRewards);
          // Rewards that is null or empty gives None, and the entry is then hidden.
          ShownReward = GetUniqueRewards(offerReward.Rewards, ref usedRewards);
          if (ShownReward != GWShopData.RewardTypes.None)
          {
            Icon.spriteName = GetSpriteString(ShownReward);
            Description.TextId(offerReward.Title);
          }
          else
          {
            shouldBeActive = false;
          }
        }
        break;
      }
    }
    gameObject.SetActive(shouldBeActive);
  }


  /// <summary>
  /// Begins with the first group and accepts it once a random draw from its bundles gives an unused
  /// type. Otherwise it tries a random group, for up to maxAttempts tries in total, and returns the
  /// last candidate even if none was unique. An empty or null list gives a new default group.
  /// </summary>
  public static BaseOfferStorage.OfferRewardData GetUniqueOfferReward(List<BaseOfferStorage.OfferRewardData> availableOfferRewards, ref List<GWShopData.RewardTypes> usedRewards, int maxAttempts = 10)
  {
    if (availableOfferRewards == null || availableOfferRewards.Count <= 0)
      return new BaseOfferStorage.OfferRewardData();

    bool isUnique = false;
    int attempts = 0;
    BaseOfferStorage.OfferRewardData uniqueRewardObject = availableOfferRewards[0];

    do
    {
      GWShopData.RewardTypes reward = GetUniqueRewards(uniqueRewardObject.Rewards, ref usedRewards);
      if (!usedRewards.Contains(reward))
      {
        isUnique = true;
        break;
      }

      attempts++;
      uniqueRewardObject = availableOfferRewards[UnityEngine.Random.Range(0, availableOfferRewards.Count)];

    } while (!isUnique && attempts < maxAttempts);

    return uniqueRewardObject;
  }

  /// <summary>
  /// Draws random bundles, up to maxAttempts times, until one has a type not in usedRewards. If
  /// every draw hits a used type, the type from the last draw is returned anyway.
  /// </summary>
  public static GWShopData.RewardTypes GetUniqueRewards(GWShopBundle[] availableRewards, ref List<GWShopData.RewardTypes> usedRewards, int maxAttempts = 10)
  {
    if (availableRewards == null || availableRewards.Length <= 0)
      return GWShopData.RewardTypes.None;

    bool isUnique = false;
    int attempts = 0;
    GWShopData.RewardTypes uniqueRewardObject;

    do
    {
      uniqueRewardObject = availableRewards[UnityEngine.Random.Range(0, availableRewards.Length)].GetRewardType();
      if (!usedRewards.Contains(uniqueRewardObject))
      {
        isUnique = true;
        break;
      }

      attempts++;

    } while (!isUnique && attempts < maxAttempts);

    return uniqueRewardObject;
  }

  /// <summary>
  /// Several types share one sprite: Troop and RandomTroop share one, and all key kinds share
  /// "offer_keys". Any type not listed falls back to "offer_bundle".
  /// </summary>
  public static string GetSpriteString(GWShopData.RewardTypes rewardType)
  {
    switch (rewardType)
    {
      case GWShopData.RewardTypes.Gems:
      {
        return "offer_gems";
      }
      case GWShopData.RewardTypes.Gold:
      {
        return "offer_gold";
      }
      case GWShopData.RewardTypes.Souls:
      {
        return "offer_souls";
      }
      case GWShopData.RewardTypes.TreasureMaps:
      {
        return "offer_maps";
      }
      case GWShopData.RewardTypes.Glory:
      {
        return "offer_glory";
      }
      case GWShopData.RewardTypes.TraitStones:
      {
        return "offer_traitstones";
      }
      case GWShopData.RewardTypes.Troop:
      case GWShopData.RewardTypes.RandomTroop:
      {
        return "offer_troop";
      }
      case GWShopData.RewardTypes.GoldKeys:
      case GWShopData.RewardTypes.GloryKeys:
      case GWShopData.RewardTypes.GemKeys:
      case GWShopData.RewardTypes.EventKeys:
      case GWShopData.RewardTypes.VIPKeys:
      case GWShopData.RewardTypes.GuildKeysForAll:
      case GWShopData.RewardTypes.GuildKeys:
      {
        return "offer_keys";
      }

      default:
      {
        return "offer_bundle";
      }
    }
  }
}
