using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Builds the row of reward cards shown after a battle or an unlock, from the different forms the
/// server reports rewards in, and plays their drop-in animation. Cards are laid out by CardSizer.
/// </summary>
public class ResourceCardManager : MonoBehaviour
{
	/// <summary>
	/// Pause between one card landing and the next starting to drop.
	/// </summary>
	private const float CARD_STAGGER_SECS = 0.1f;

	/// <summary>
	/// How long a special card (see ResourceCard.IsSpecialAnimationCard) holds its effect text.
	/// </summary>
	private const float SPECIAL_CARD_HOLD_SECS = 1.5f;

	public ResourceCard ResourceCardPrefab;
	public GWSizer CardSizer;
	public UILabel NoRewardsLabel;
	public UILabel SpecialEffectLabel;

	private List<ResourceCard> _Cards = new List<ResourceCard>();
	public List<ResourceCard> Cards { get { return _Cards; } }

	public bool AnimationPlaying { get; private set; }
	public bool SpecialCardAnimationPlaying { get; private set; }

	private bool SkipRequested;
	private Coroutine AnimationCoroutine;

	private GWMenu _ParentMenu;
	private GWMenu ParentMenu
	{
		get
		{
			if (_ParentMenu == null)
			{
				_ParentMenu = GetComponentInParent<GWMenu>();
			}
			return _ParentMenu;
		}
	}

	#region Reward data

	/// <summary>
	/// Reads an unlock's reward type, amount and id. A shop reward type is converted directly;
	/// otherwise the kind comes from the unlock list type, with the id taken from the field that
	/// kind uses.
	/// </summary>
	public static void GetCardDataFromUnlockData(UnlockData data, out RewardType type, out int amount, out int id)
	{
		UnlocksListEntry.ListTypes listType = UnlocksListEntry.ResolveListType(data);
		amount = UnlocksListEntry.ResolveQuantity(data);

		if (data.RewardType != GWShopData.RewardTypes.None)
		{
			RewardTypeConverters.RewardTypeContainer container = RewardTypeConverters.ConvertRewardTypesToRewardType(data.RewardType, data.Id);
			if (container.RewardType != (RewardType)(-1))
			{
				type = container.RewardType;
				id = container.Id;
				return;
			}
		}

		type = RewardTypeConverters.ConvertListTypeToRewardType(listType);
		switch (type)
		{
			case RewardType.Troop:
				id = data.TroopId;
				break;
			case RewardType.Weapon:
				id = data.WeaponId;
				break;
			case RewardType.Skin:
				id = data.SkinId;
				break;
			case RewardType.Avatar:
				id = data.Race;
				break;
			case RewardType.Rune:
				id = data.RuneId;
				break;
			case RewardType.Jewel:
				id = data.JewelId;
				break;
			case RewardType.Orb:
				id = data.OrbId;
				break;
			case RewardType.LiveEventEnergy:
				id = data.LiveEventEnergyId;
				break;
			case RewardType.NewChallenges:
				id = data.ChallengeId;
				break;
			case RewardType.Minigame:
				id = data.MiniGameId;
				break;
			case RewardType.Keys:
				id = GetKeyTypeFromListType(data.ListType, data.Id);
				break;
			default:
				id = data.Id;
				break;
		}
	}

	/// <summary>
	/// The key number ends the list type, e.g. "[KEYTYPE_3]" gives 3.
	/// </summary>
	private static int GetKeyTypeFromListType(string listType, int defaultId)
	{
		if (string.IsNullOrEmpty(listType))
		{
			return defaultId;
		}

		string[] parts = listType.Replace("[", string.Empty).Replace("]", string.Empty).Split('_');
		int keyType;
		if (parts.Length > 0 && int.TryParse(parts[parts.Length - 1], out keyType))
		{
			return keyType;
		}
		return defaultId;
	}

	/// <summary>
	/// The texture a card of this reward shows, as ResourceCard.SetupCard loads it: the troop or
	/// pet card art, the weapon's spell art, or else the shared resource card sheet.
	/// </summary>
	public static string GetRewardTypeTextureFilePath(RewardType type, int id)
	{
		switch (type)
		{
			case RewardType.Troop:
			{
				GWTroopData troopData = GWTroopDataMgr.Inst.GetTroopData(id);
				if (troopData != null)
				{
					return HelperFunctions.GetTroopCardTextureFilePath(troopData.FileBase);
				}
				break;
			}
			case RewardType.Weapon:
			{
				Weapon weapon = GWGameState.Inst.WorldData.GetWeapon(id);
				Spell weaponSpell = weapon != null ? GWGameState.Inst.WorldData.GetSpell(weapon.SpellId) : null;
				if (weaponSpell != null)
				{
					return HelperFunctions.GetSpellCardTextureFilePath(weaponSpell.Id.ToString());
				}
				break;
			}
			case RewardType.Pet:
			{
				PetData petData = PetDataMgr.Inst.GetPetData(id);
				if (petData != null)
				{
					return HelperFunctions.GetPetCardTextureFilePath(petData.FileBase);
				}
				break;
			}
		}

		return RewardTypeHelperFunctions.GetResourceCardFilename();
	}

	#endregion

	#region Adding cards

	public void AddCardsFromSimpleRewardList(List<SimpleReward> simpleRewards)
	{
		if (simpleRewards == null)
		{
			return;
		}

		foreach (SimpleReward reward in simpleRewards)
		{
			if (reward == null)
			{
				continue;
			}

			RewardTypeConverters.RewardTypeContainer container = reward.AsRewardTypeContainer;
			if (container.RewardType == (RewardType)(-1))
			{
				Debug.LogWarning("ResourceCardManager: no reward type for simple reward '" + reward.Type + "'");
				continue;
			}

			CreateResourceCard(container.RewardType, reward.Amount, container.Id, reward.New, null, null, reward.TreasureTroopId);
		}
	}

	public void AddCardsFromUnlockDataList(List<UnlockData> unlockDataList)
	{
		if (unlockDataList == null)
		{
			return;
		}

		foreach (UnlockData unlockData in unlockDataList)
		{
			if (unlockData == null)
			{
				continue;
			}

			RewardType type;
			int amount, id;
			GetCardDataFromUnlockData(unlockData, out type, out amount, out id);
			CreateResourceCard(type, amount, id, unlockData.New, null, null, unlockData.TreasureTroopId);
		}
	}

	/// <summary>
	/// One card for each positive amount of a battle or quest reward. Keys are gold keys.
	/// </summary>
	public void AddCardsFromRewards(Reward reward)
	{
		if (reward == null)
		{
			return;
		}

		CreateResourceCardIfPositive(RewardType.Gold, reward.Gold);
		CreateResourceCardIfPositive(RewardType.Souls, reward.Souls);
		CreateResourceCardIfPositive(RewardType.Glory, reward.Glory);
		CreateResourceCardIfPositive(RewardType.Gems, reward.Gems);
		CreateResourceCardIfPositive(RewardType.Keys, reward.Keys, (int)RewardKeyType.GoldKeys);
		CreateResourceCardIfPositive(RewardType.TreasureMaps, reward.TreasureMaps);
		CreateResourceCardIfPositive(RewardType.Trophies, reward.Trophies);
		CreateResourceCardIfPositive(RewardType.EventPoints, reward.EventPoints);
		CreateResourceCardIfPositive(RewardType.GuildWarsPoints, reward.GuildWarsScore);
		// No event type comes with the score, so the card shows the plain points.
		CreateResourceCardIfPositive(RewardType.LiveEventPoints, reward.LiveEventScore, -1);

		if (reward.FactionRenown != null)
		{
			CreateResourceCardIfPositive(RewardType.FactionRenown, reward.FactionRenown.Amount, reward.FactionRenown.Id);
		}
	}

	/// <summary>
	/// One card for each positive amount of the treasure hunt's loot. Keys are gold keys; event
	/// points are added by the caller.
	/// </summary>
	public void AddCardsFromTreasureRewards(TreasureGameRewards rewards)
	{
		if (rewards == null)
		{
			return;
		}

		CreateResourceCardIfPositive(RewardType.Gold, rewards.Gold);
		CreateResourceCardIfPositive(RewardType.Souls, rewards.Souls);
		CreateResourceCardIfPositive(RewardType.Glory, rewards.Glory);
		CreateResourceCardIfPositive(RewardType.Gems, rewards.Gems);
		CreateResourceCardIfPositive(RewardType.Keys, rewards.Keys, (int)RewardKeyType.GoldKeys);
	}

	/// <summary>
	/// Trophies gained, PvP points gained, and the new PvP tier when it changed.
	/// </summary>
	public void AddCardsFromRankData(RankData rankData)
	{
		if (rankData == null)
		{
			return;
		}

		CreateResourceCardIfPositive(RewardType.Trophies, rankData.TrophiesGained);
		CreateResourceCardIfPositive(RewardType.PVPPoints, rankData.PvPScoreDifference);

		if (rankData.RankNew > 0 && rankData.RankNew != rankData.RankOld)
		{
			CreateResourceCard(RewardType.PvPRankChange, rankData.RankNew, rankData.RankNew, false);
		}
	}

	private void CreateResourceCardIfPositive(RewardType type, int amount, int id = 0)
	{
		if (amount > 0)
		{
			CreateResourceCard(type, amount, id, false);
		}
	}

	/// <summary>
	/// Adds a card under the card sizer and sets it up; SortCardsAndAddToPanel lays the cards out.
	/// </summary>
	public ResourceCard CreateResourceCard(RewardType type, int amount, int id, bool isNew, IconTextureOptions options = null, string nameOverride = null, int treasureTroopId = 0)
	{
		GameObject parent = CardSizer != null ? CardSizer.gameObject : gameObject;
		ResourceCard card = NGUITools.AddChild(parent, ResourceCardPrefab.gameObject).GetComponent<ResourceCard>();
		if (ParentMenu != null)
		{
			card.Init(ParentMenu);
		}
		card.SetupCard(type, amount, id, ParentMenu, isNew, options, nameOverride, 0, treasureTroopId);
		Cards.Add(card);
		return card;
	}

	/// <summary>
	/// Logs every reward that is in one list and not in the other, to check that the unlock data
	/// and the simple rewards describe the same rewards.
	/// </summary>
	public void DebugCompareAllRewards(List<UnlockData> unlockDataList, List<SimpleReward> simpleRewards)
	{
		List<string> fromUnlocks = new List<string>();
		if (unlockDataList != null)
		{
			foreach (UnlockData unlockData in unlockDataList)
			{
				if (unlockData == null)
				{
					continue;
				}
				RewardType type;
				int amount, id;
				GetCardDataFromUnlockData(unlockData, out type, out amount, out id);
				fromUnlocks.Add(DescribeReward(type, id, amount));
			}
		}

		List<string> fromSimpleRewards = new List<string>();
		if (simpleRewards != null)
		{
			foreach (SimpleReward reward in simpleRewards)
			{
				if (reward == null)
				{
					continue;
				}
				RewardTypeConverters.RewardTypeContainer container = reward.AsRewardTypeContainer;
				fromSimpleRewards.Add(DescribeReward(container.RewardType, container.Id, reward.Amount));
			}
		}

		List<string> onlyInSimpleRewards = new List<string>(fromSimpleRewards);
		foreach (string unlock in fromUnlocks)
		{
			if (!onlyInSimpleRewards.Remove(unlock))
			{
				Debug.LogWarning("ResourceCardManager: unlock data reward missing from simple rewards: " + unlock);
			}
		}
		foreach (string reward in onlyInSimpleRewards)
		{
			Debug.LogWarning("ResourceCardManager: simple reward missing from unlock data: " + reward);
		}
	}

	private static string DescribeReward(RewardType type, int id, int amount)
	{
		return string.Format("{0}:{1} x{2}", type, id, amount);
	}

	#endregion

	#region Layout and animation

	/// <summary>
	/// Orders the cards with troops, weapons and pets first, then by rarity from highest, keeping
	/// the order they were added in otherwise, and lays them out in that order.
	/// </summary>
	public void SortCardsAndAddToPanel()
	{
		List<ResourceCard> sorted = Cards
			.OrderBy(card => IsCollectionCard(card.CardData.type) ? 0 : 1)
			.ThenByDescending(card => GetCardRarity(card.CardData))
			.ToList();

		Cards.Clear();
		Cards.AddRange(sorted);

		for (int i = 0; i < Cards.Count; i++)
		{
			Cards[i].transform.SetSiblingIndex(i);
		}

		if (CardSizer != null)
		{
			CardSizer.ForceRefresh();
		}
	}

	private static bool IsCollectionCard(RewardType type)
	{
		return type == RewardType.Troop || type == RewardType.Weapon || type == RewardType.Pet;
	}

	private static int GetCardRarity(ResourceCard.ResourceCardData cardData)
	{
		switch (cardData.type)
		{
			case RewardType.Troop:
			{
				GWTroopData troopData = GWTroopDataMgr.Inst.GetTroopData(cardData.id);
				return troopData != null ? troopData.GetRarityIndex() : 0;
			}
			case RewardType.Weapon:
			{
				Weapon weapon = GWGameState.Inst.WorldData.GetWeapon(cardData.id);
				return weapon != null ? weapon.GetRarityIndex() : 0;
			}
			default:
				return (int)ResourceCard.GetBorderSpriteRarity(cardData.type, cardData.id);
		}
	}

	/// <summary>
	/// Drops the cards in one after another. A replay plays the same cards again from the start.
	/// </summary>
	public Coroutine AnimateInResourceCards(List<ResourceCard> cards, bool isReplay)
	{
		if (AnimationCoroutine != null)
		{
			StopCoroutine(AnimationCoroutine);
		}
		AnimationCoroutine = StartCoroutine(AnimateInResourceCardsAsync(cards, isReplay));
		return AnimationCoroutine;
	}

	private IEnumerator AnimateInResourceCardsAsync(List<ResourceCard> cards, bool isReplay)
	{
		AnimationPlaying = true;
		SpecialCardAnimationPlaying = false;
		SkipRequested = false;

		ShowNoRewardsMessageIfNeeded(cards);

		if (cards != null)
		{
			foreach (ResourceCard card in cards)
			{
				if (isReplay)
				{
					card.ResetDisplayForTweenRestart();
				}
				card.gameObject.SetActive(false);
			}

			WaitForSeconds dropYield = new WaitForSeconds(ResourceCard.CARD_DROP_TIME_SECS);
			WaitForSeconds staggerYield = new WaitForSeconds(CARD_STAGGER_SECS);
			for (int i = 0; i < cards.Count; i++)
			{
				ResourceCard card = cards[i];
				card.gameObject.SetActive(true);

				// After a skip the remaining cards are shown at once, except the unskippable ones.
				if (SkipRequested && !card.IsUnskippable())
				{
					continue;
				}

				card.PlayDropAnimation(i, 0f, null, null, null, null);
				yield return dropYield;

				if (card.IsSpecialAnimationCard())
				{
					yield return PlaySpecialCardAnimation(card);
				}
				else if (!SkipRequested)
				{
					yield return staggerYield;
				}
			}
		}

		AnimationPlaying = false;
		AnimationCoroutine = null;
	}

	private IEnumerator PlaySpecialCardAnimation(ResourceCard card)
	{
		SpecialCardAnimationPlaying = true;

		string effectText = card.GetSpecialEffectText();
		bool showText = SpecialEffectLabel != null && !string.IsNullOrEmpty(effectText);
		if (showText)
		{
			SpecialEffectLabel.text = effectText;
			SpecialEffectLabel.gameObject.SetActive(true);
		}

		yield return new WaitForSeconds(SPECIAL_CARD_HOLD_SECS);

		if (showText)
		{
			SpecialEffectLabel.gameObject.SetActive(false);
		}

		SpecialCardAnimationPlaying = false;
	}

	/// <summary>
	/// Finishes the drops under way and shows the remaining cards without animation; special cards
	/// still play theirs.
	/// </summary>
	public void SkipRunningAnimation()
	{
		if (!AnimationPlaying)
		{
			return;
		}

		SkipRequested = true;
		foreach (ResourceCard card in Cards)
		{
			if (card.gameObject.activeInHierarchy && !card.IsUnskippable())
			{
				card.StartCoroutine(card.EndAnimation());
			}
		}
	}

	public void SetAllCardsDisabled(bool disabled)
	{
		foreach (ResourceCard card in Cards)
		{
			card.Disabled = disabled;
		}
	}

	public void ShowNoRewardsMessageIfNeeded(List<ResourceCard> cards)
	{
		if (NoRewardsLabel != null)
		{
			NoRewardsLabel.gameObject.SetActive(cards == null || cards.Count == 0);
		}
	}

	#endregion
}
