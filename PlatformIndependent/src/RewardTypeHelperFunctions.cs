/*
 * Turns a reward type, with an id and an amount, into localization keys, player-facing text and
 * resource card sprite names. GetName picks the key for a reward's name, and GetNameLocalized runs
 * that key through LocalizationMgr.GetText. GetTextFromType builds amount-aware text, and the two
 * adapters at the end unpack a SimpleReward or an UnlockData into it. The card helpers build a
 * sprite base name from a two-digit index chosen per type and id. Data-backed types (hero classes,
 * troops, pets, weapons, kingdoms, emoji packs, live events) read from game singletons such as
 * GWGameState.Inst, so those must be loaded before these types are resolved.
 */
using UnityEngine;

/// <summary>
/// Stateless helpers; most are extension methods on RewardType, so a call reads as
/// type.GetName(id).
/// </summary>
public static class RewardTypeHelperFunctions
{
	/// <summary>
	/// Resolves the key from GetName and localizes it, returning an empty string when GetName has
	/// no entry for the type. For types where GetName already returns looked-up text rather than a
	/// bracketed key, that text is handed to GetText a second time.
	/// </summary>
	public static string GetNameLocalized(this RewardType type, int id = 0, int amount = 0)
	{
		string name = type.GetName(id, amount);
		if (!string.IsNullOrEmpty(name))
		{
			return LocalizationMgr.GetText(name);
		}
		return string.Empty;
	}

	/// <summary>
	/// Returns the key naming a reward, usually without its quantity. The id picks the variant (key
	/// number, class, kingdom, event type), and TeamSlot is the only case that reads amount.
	/// Several cases return the result of a lookup or a data object's name instead of a raw key,
	/// and any type not listed yields an empty string.
	/// </summary>
	public static string GetName(this RewardType type, int id = 0, int amount = 0)
	{
		switch (type)
		{
		// Plain and shop gold share one label.
		case RewardType.Gold:
		case RewardType.ShopGold:
			return "[GOLD]";
		case RewardType.Souls:
			return "[SOULS]";
		case RewardType.Gems:
			return "[GEMS]";
		case RewardType.XP:
			return "[XP]";
		case RewardType.GrowthPack:
			// The id is appended unpadded, so id 3 gives "[GROWTHPACK_GAINED_3]".
			return "[GROWTHPACK_GAINED_" + id + "]";
		case RewardType.NewChallenges:
			return "[CHALLENGE]";
		case RewardType.Minigame:
			return string.Format("[MINIGAME_{0}]", id);
		case RewardType.Income:
			return "[INCOME]";
		case RewardType.GuildSeals:
			return "[SEALS]";
		case RewardType.Glory:
			return "[GLORY]";
		case RewardType.Trophies:
			return "[TROPHIES]";
		case RewardType.TreasureMaps:
			return "[TREASURE_MAPS]";
		case RewardType.VaultKeys:
			return "[VAULT_KEYS]";
		case RewardType.SummonStone:
			return "[SUMMON_STONE]";
		case RewardType.PVPPoints:
			return "[PVP_POINTS]";
		case RewardType.EventPoints:
			return "[EVENT_POINTS]";
		case RewardType.DailyIngotIncome:
			return "[RANDOM_INGOT_PER_DAY]";
		case RewardType.HeroClass:
		{
			// Here the id is a kingdom id mapped to its hero class; GetTextFromType instead tries
			// it as a class id first. Returns empty when no class matches.
			HeroClassData heroClassForKingdom = GWGameState.Inst.WorldData.GetHeroClassForKingdom(id);
			if (heroClassForKingdom != null)
			{
				return LocalizationMgr.Inst.GetEntry("[HEROCLASS_" + heroClassForKingdom.Code + "_NAME]");
			}
			return string.Empty;
		}
		case RewardType.Keys:
			return string.Format("[KEYTYPE_{0}_TITLE]", id);
		case RewardType.GuildKeysForAll:
			return "[GUILDKEYS_FOR_ALL]";
		case RewardType.Troop:
			// Troop, Pet, Weapon and Skin return names taken from data objects instead of
			// bracketed keys.
			return GWTroopDataMgr.Inst.GetTroopData(id).GetTroopName();
		case RewardType.Pet:
			return PetDataMgr.Inst.GetPetData(id).LocalizedName;
		case RewardType.Weapon:
			return GWGameState.Inst.WorldData.GetWeapon(id).LocalizedName;
		case RewardType.Skin:
			return GWGameState.Inst.WorldData.GetAvatarSkin(id).Name;
		case RewardType.Avatar:
			// Key numbers are one higher than the id, so id 0 gives "[UNLOCK_RACE_1]".
			return string.Format("[UNLOCK_RACE_{0}]", id + 1);
		case RewardType.TeamSlot:
			// Already localized here; amount 2 selects "[NEW_TEAMS]", while 1 or less selects
			// "[NEW_TEAM]".
			return LocalizationMgr.GetText((amount > 1) ? "[NEW_TEAMS]" : "[NEW_TEAM]");
		case RewardType.ChampionLevelUp:
		{
			HeroClassData heroClass = GWGameState.Inst.WorldData.GetHeroClass(id);
			if (heroClass != null)
			{
				// The champion template is fetched with GetEntry and then filled with the
				// localized class name.
				return LocalizationMgr.GetText(LocalizationMgr.Inst.GetEntry("[CLASS_CHAMPION_LEVELUP]"), LocalizationMgr.GetText(heroClass.Name));
			}
			return string.Empty;
		}
		case RewardType.ChampionTraitsUnlocked:
		{
			HeroClassData heroClass = GWGameState.Inst.WorldData.GetHeroClass(id);
			if (heroClass != null)
			{
				return LocalizationMgr.GetText(LocalizationMgr.Inst.GetEntry("[CLASS_CHAMPION_TRAIT_UNLOCKED]"), LocalizationMgr.GetText(heroClass.Name));
			}
			return string.Empty;
		}
		case RewardType.FactionRenown:
		{
			KingdomData kingdomData = KingdomDataMgr.Inst.GetKingdomData(id);
			if (kingdomData != null)
			{
				// The renown key is filled with the kingdom's localized name; an unknown kingdom
				// id yields an empty string.
				return LocalizationMgr.GetText("[FACTION_RENOWN]", LocalizationMgr.GetText(kingdomData.Name));
			}
			return string.Empty;
		}
		case RewardType.Rune:
			// D2 zero-pads to two digits: id 3 gives "[RUNE03_NAME]" and id 12 gives
			// "[RUNE12_NAME]".
			return $"[RUNE{id:D2}_NAME]";
		case RewardType.Jewel:
			return $"[JEWEL{id:D2}_NAME]";
		case RewardType.JewelDiamond:
			return "[DIAMONDS_GAINED]";
		case RewardType.JewelShard:
			return "[SHARDS_GAINED]";
		case RewardType.VIPPoints:
			return "[VIP_POINTS]";
		case RewardType.TroopIcon:
			return $"[RARITY_{id}]";
		case RewardType.GuildWarsPoints:
			return "[GUILD_WARS_POINTS_LIST_ITEM]";
		case RewardType.Orb:
			return $"[ORB_{id:D2}_NAME]";
		case RewardType.ChaosOrb:
			// Both chaos orb types use fixed heading keys, ignoring id.
			return "[REWARD_HELP_HEADING_ORB_8]";
		case RewardType.ChaosOrbMajor:
			return "[REWARD_HELP_HEADING_ORB_9]";
		case RewardType.SubscriptionGem:
			return "[SUBSCRIPTION_GAINED_GEMS]";
		case RewardType.SubscriptionGold:
			return "[SUBSCRIPTION_GAINED_GOLD]";
		case RewardType.SubscriptionSoul:
			return "[SUBSCRIPTION_GAINED_SOULS]";
		case RewardType.SubscriptionTreasureMap:
			return "[SUBSCRIPTION_GAINED_TREASUREMAPS]";
		case RewardType.SubscriptionPathToGlory:
			return $"[SUBSCRIPTION_GAINED_PATHTOGLORY{id}]";
		case RewardType.SubscriptionRingOfWonder:
			return "[RING_OF_WONDER]";
		case RewardType.PetFood:
			return $"[PETFOOD{id:D2}_NAME]";
		case RewardType.ChampionXP:
			return $"[CHAMPION_XP_{id}_NAME]";
		case RewardType.Ingots:
			return $"[INGOT{id:D2}_NAME]";
		case RewardType.ChaosShards:
			return "[CHAOS_SHARDS]";
		case RewardType.DelveAttempts:
			return "[DELVE_ATTEMPTS]";
		case RewardType.Gift:
			return $"[GIFT{id:D2}_NAME]";
		case RewardType.ForgeScroll:
			return $"[FORGESCROLL{id:D2}_NAME]";
		case RewardType.LiveEventScroll:
			return $"[LIVEEVENTSCROLL{id:D2}_NAME]";
		case RewardType.LiveEventEnergy:
			return $"[LIVEEVENTENERGY{id}]";
		case RewardType.Attack:
			return "[ATTACK]";
		case RewardType.Life:
			return "[LIFE]";
		case RewardType.Magic:
			return "[MAGIC]";
		case RewardType.ChatPortrait:
			return "[PORTRAIT]";
		case RewardType.ChatTitle:
			// Ids below TITLE_START_INDEX are treated as offsets and shifted up by it; the 00000
			// format then pads the result to at least five digits.
			if (id < SocialMgr.TITLE_START_INDEX)
			{
				id += SocialMgr.TITLE_START_INDEX;
			}
			return $"[TITLE_{id:00000}]";
		case RewardType.ChatEmoji:
		{
			// A known emoji pack supplies its own name; otherwise the five-digit padded set key is
			// used.
			EmojiPack emojiPack = EmojiMgr.GetEmojiPack(id);
			if (emojiPack != null)
			{
				return emojiPack.Name;
			}
			return $"[EMOJISET_{id:00000}]";
		}
		case RewardType.ChatSticker:
			return $"[STICKER_{id:00000}]";
		case RewardType.LiveEventTroop:
			// For live event rewards the id is cast to an event type, not a troop id. Class and
			// Hijack share the generic label that the default also gives.
			switch ((LiveEventsData.EventType)id)
			{
			case LiveEventsData.EventType.Bounty:
				return "[BOUNTY_TROOP]";
			case LiveEventsData.EventType.Invasion:
				return "[INVASION_TROOP]";
			case LiveEventsData.EventType.RaidBoss:
				return "[RAID_TROOP]";
			case LiveEventsData.EventType.PetRescue:
				return "[PET_RESCUE_PET]";
			case LiveEventsData.EventType.Class:
			case LiveEventsData.EventType.Hijack:
				return "[TROOP]";
			case LiveEventsData.EventType.Delve:
				return "[FACTION_TROOP]";
			case LiveEventsData.EventType.TowerOfDoom:
				return "[TOWER_OF_DOOM_TROOP]";
			default:
				return "[TROOP]";
			}
		case RewardType.LiveEventPoolTroop:
			// Pool labels describe the kind of troop drawn; Hijack and any other type fall to the
			// generic label.
			switch ((LiveEventsData.EventType)id)
			{
			case LiveEventsData.EventType.Bounty:
				return "[BOUNTY_POOL_TROOP]";
			case LiveEventsData.EventType.Invasion:
				return "[TROOP_TYPE_TROOP]";
			case LiveEventsData.EventType.RaidBoss:
				return "[KINGDOM_TROOP]";
			case LiveEventsData.EventType.PetRescue:
				return "[PET_BASKET]";
			case LiveEventsData.EventType.Class:
				return "[CLASS_EVENT_TROOP]";
			case LiveEventsData.EventType.Delve:
				return "[TREASURE_TROOP]";
			case LiveEventsData.EventType.TowerOfDoom:
				return "[COLOR_TROOP]";
			default:
				return "[TROOP]";
			}
		case RewardType.LiveEventPoints:
			// PetRescue, Class, Hijack and unknown event types all share the generic points label.
			switch ((LiveEventsData.EventType)id)
			{
			case LiveEventsData.EventType.Bounty:
				return "[BOUNTY_POINTS]";
			case LiveEventsData.EventType.Invasion:
				return "[TOWER_DESTROYED]";
			case LiveEventsData.EventType.RaidBoss:
				return "[RAIDBOSS_DAMAGE]";
			case LiveEventsData.EventType.Delve:
				return "[FACTION_EVENT_POINTS]";
			case LiveEventsData.EventType.TowerOfDoom:
				return "[DOOM_DEFEATED]";
			default:
				return "[POINTS_EARNED]";
			}
		case RewardType.Armor:
			return "[ARMOR]";
		case RewardType.PlayerHonor:
			return $"[PLAYER_HONOR_{id:D2}]";
		case RewardType.LiveEventPotion:
			return $"[LIVEEVENTPOTION{id:D2}_NAME]";
		// An empty result makes GetNameLocalized return empty.
		default:
			return string.Empty;
		}
	}

	/// <summary>
	/// Builds the player-facing quantity text. Most types pick a singular key for amount 1 or less
	/// and a plural key above, so 0 and negative amounts read as singular; PVPPoints and
	/// LiveEventPoints for Invasion treat every amount but exactly 1 as plural. alwaysShowQuantity
	/// forces a count onto TeamSlot, Troop, TroopIcon and Pet even when amount is 1. Without useType the text is
	/// the reward's name alone (GetName), with no amount.
	/// </summary>
	public static string GetTextFromType(RewardType type, int amount, int id = 0, bool didGainItem = true, bool alwaysShowQuantity = false, bool useType = true)
	{
		// Passes the name key to GetText even when it is empty, unlike GetNameLocalized, which
		// returns empty without calling GetText.
		if (!useType)
			return LocalizationMgr.GetText(type.GetName(id, amount));
		switch (type)
		{
		case RewardType.LevelUp:
			// The label and the localized level number are joined by a newline, giving two lines.
			return LocalizationMgr.GetText("[LEVEL_UP]") + "\n" + HelperFunctions.LocalizeInt(amount);
		case RewardType.NewChallenges:
		{
			// The id names a challenge battle within the player's current kingdom. If the kingdom
			// or battle is missing, only the heading is returned.
			KingdomData kingdomData = GWGameState.Inst.KingdomDataMgr.GetKingdomData(GWGameState.Inst.UserData.CurrentKingdomId);
			KingdomBattle challengeBattle = ((kingdomData != null) ? kingdomData.GetChallengeBattle(id) : null);
			string challengeText = LocalizationMgr.GetText("[CHALLENGE]");
			if (challengeBattle != null)
			{
				// The battle name goes on a second line, wrapped in the [sub] and [-] tags.
				challengeText = challengeText + "\n[sub]" + LocalizationMgr.Inst.GetEntry(challengeBattle.Name) + "[-]";
			}
			return challengeText;
		}
		case RewardType.XP:
			return LocalizationMgr.GetText("[XP_GAIN]", HelperFunctions.LocalizeInt(amount));
		case RewardType.Glory:
			return LocalizationMgr.GetText("[GLORY_GAINED_AMOUNT]", HelperFunctions.LocalizeInt(amount));
		case RewardType.Gems:
			// Amount both selects the key and fills it: 5 gives "[GEMS_GAINED]" with the localized
			// "5".
			return LocalizationMgr.GetText((amount > 1) ? "[GEMS_GAINED]" : "[GEM_GAINED]", HelperFunctions.LocalizeInt(amount));
		case RewardType.Souls:
			return LocalizationMgr.GetText((amount > 1) ? "[SOULS_GAINED]" : "[SOUL_GAINED]", HelperFunctions.LocalizeInt(amount));
		case RewardType.Gold:
			return LocalizationMgr.GetText("[GOLD_GAINED]", HelperFunctions.LocalizeInt(amount));
		case RewardType.JewelDiamond:
			return LocalizationMgr.GetText((amount > 1) ? "[DIAMONDS_GAINED_PLURAL]" : "[DIAMOND_GAINED]", HelperFunctions.LocalizeInt(amount));
		case RewardType.JewelShard:
			return LocalizationMgr.GetText((amount > 1) ? "[SHARDS_GAINED_PLURAL]" : "[SHARD_GAINED]", HelperFunctions.LocalizeInt(amount));
		case RewardType.Jewel:
			// The plural key inserts an S after JEWEL: id 2 and amount 3 give "[JEWELS02_GAINED]".
			return LocalizationMgr.GetText(string.Format((amount > 1) ? "[JEWELS{0:D2}_GAINED]" : "[JEWEL{0:D2}_GAINED]", id), HelperFunctions.LocalizeInt(amount));
		case RewardType.Rune:
		{
			// A single rune is shown by name alone, with no amount argument; id 1 and amount 4
			// give "[RUNE01_NAME_PLURAL_N]" filled with "4".
			string runeKey = string.Format((amount > 1) ? "[RUNE{0:D2}_NAME_PLURAL_N]" : "[RUNE{0:D2}_NAME]", id);
			if (amount > 1)
			{
				return LocalizationMgr.GetText(runeKey, HelperFunctions.LocalizeInt(amount));
			}
			return LocalizationMgr.GetText(runeKey);
		}
		case RewardType.TreasureMaps:
			return LocalizationMgr.GetText((amount > 1) ? "[TREASURE_MAPS_GAINED]" : "[TREASURE_MAP_GAINED]", HelperFunctions.LocalizeInt(amount));
		case RewardType.GuildSeals:
			return LocalizationMgr.GetText((amount > 1) ? "[SEALS_GAINED]" : "[SEAL_GAINED]", HelperFunctions.LocalizeInt(amount));
		case RewardType.Trophies:
			return LocalizationMgr.GetText((amount > 1) ? "[TROPHY_GAINED_PLURAL]" : "[TROPHY_GAINED]", HelperFunctions.LocalizeInt(amount));
		case RewardType.PVPPoints:
			return LocalizationMgr.GetText((amount != 1) ? "[PVP_POINTS_GAINED]" : "[PVP_POINT_GAINED]", HelperFunctions.LocalizeInt(amount));
		case RewardType.PvPRankChange:
			return LocalizationMgr.GetText("[PVP_TIER_N]", HelperFunctions.LocalizeInt(amount));
		case RewardType.EventPoints:
			return LocalizationMgr.GetText((amount > 1) ? "[EVENT_POINTS_GAINED]" : "[EVENT_POINT_GAINED]", HelperFunctions.LocalizeInt(amount));
		case RewardType.VIPPoints:
			// didGainItem is read only here, choosing "gained" wording over the plain amount
			// label; elsewhere it is only forwarded.
			if (didGainItem)
			{
				return LocalizationMgr.GetText((amount > 1) ? "[VIP_POINTS_GAINED]" : "[VIP_POINT_GAINED]", HelperFunctions.LocalizeInt(amount));
			}
			return LocalizationMgr.GetText("[VIP_POINTS_AMOUNT]", HelperFunctions.LocalizeInt(amount));
		case RewardType.Keys:
			// The singular key carries a _SINGLE suffix and the plural is the base key, so id 2
			// and amount 5 give "[KEYTYPE_2]".
			return LocalizationMgr.GetText(string.Format((amount > 1) ? "[KEYTYPE_{0}]" : "[KEYTYPE_{0}_SINGLE]", id), HelperFunctions.LocalizeInt(amount));
		case RewardType.GuildKeysForAll:
			return LocalizationMgr.GetText("[N_GUILDKEYS_FOR_ALL]", HelperFunctions.LocalizeInt(amount));
		case RewardType.GuildWarsPoints:
			return LocalizationMgr.GetText("[GUILD_WARS_POINTS]", HelperFunctions.LocalizeInt(amount));
		case RewardType.Income:
			return LocalizationMgr.GetText("[INCOME_REWARD]", HelperFunctions.LocalizeInt(amount));
		case RewardType.TeamSlot:
			// The count precedes the label with a space and no "x", unlike the troop and pet
			// cases.
			if (amount <= 1 && !alwaysShowQuantity)
			{
				return LocalizationMgr.GetText("[NEW_TEAM]");
			}
			return $"{HelperFunctions.LocalizeInt(amount)} {LocalizationMgr.GetText("[NEW_TEAMS]")}";
		case RewardType.Minigame:
			return LocalizationMgr.Inst.GetEntry($"[MINIGAME_{id}]");
		case RewardType.Skin:
			// The id comes before BODY_NAME: id 7 gives "[7BODY_NAME]". This differs from GetName,
			// which uses the avatar skin's Name.
			return LocalizationMgr.Inst.GetEntry("[" + id + "BODY_NAME]");
		case RewardType.Avatar:
			// Same id + 1 key numbering as in GetName.
			return LocalizationMgr.Inst.GetEntry(string.Format("[UNLOCK_RACE_{0}]", id + 1));
		case RewardType.HeroClass:
		{
			// The id is tried first as a class id, then as a kingdom id, so either kind of id
			// resolves.
			HeroClassData heroClass = GWGameState.Inst.WorldData.GetHeroClass(id);
			if (heroClass == null)
			{
				heroClass = GWGameState.Inst.WorldData.GetHeroClassForKingdom(id);
			}
			if (heroClass != null)
			{
				return LocalizationMgr.Inst.GetEntry("[HEROCLASS_" + heroClass.Code + "_NAME]");
			}
			return string.Empty;
		}
		case RewardType.GrowthPack:
			return LocalizationMgr.Inst.GetEntry("[GROWTHPACK_GAINED_" + id + "]");
		case RewardType.Troop:
		{
			GWTroopData troopData = GWGameState.Inst.TroopDataMgr.GetTroopData(id);
			// A missing troop passes an empty key to GetText. With a quantity the text is "x" plus
			// the count, so amount 3 reads "x3 " followed by the troop name.
			string key = ((troopData == null) ? string.Empty : troopData.Name);
			string troopName = LocalizationMgr.GetText(key);
			if (amount <= 1 && !alwaysShowQuantity)
			{
				return troopName;
			}
			return $"x{HelperFunctions.LocalizeInt(amount)} {troopName}";
		}
		case RewardType.TroopIcon:
		{
			string rarityName = LocalizationMgr.GetText("[RARITY_" + id + "]");
			if (amount <= 1 && !alwaysShowQuantity)
			{
				return rarityName;
			}
			return $"x{HelperFunctions.LocalizeInt(amount)} {rarityName}";
		}
		case RewardType.Weapon:
		{
			// A weapon is shown by its spell's name. If the weapon or its spell is not found, the
			// key stays empty.
			string spellNameKey = string.Empty;
			Weapon weapon = GWGameState.Inst.WorldData.GetWeapon(id);
			if (weapon != null)
			{
				Spell spell = GWGameState.Inst.WorldData.GetSpell(weapon.SpellId);
				if (spell != null)
				{
					spellNameKey = spell.Name;
				}
			}
			return LocalizationMgr.GetText(spellNameKey);
		}
		case RewardType.LiveEventPoolTroop:
		{
			// Ids at or above MIN_TROOP_NUMBER are concrete troops and reuse the Troop case,
			// keeping both flags; ids below it are read as a live event type.
			if (id >= GWDataConstants.TroopData.MIN_TROOP_NUMBER)
			{
				return GetTextFromType(RewardType.Troop, amount, id, didGainItem, alwaysShowQuantity);
			}
			LiveEventsData.EventType eventType = (LiveEventsData.EventType)id;
			string troopKey;
			switch (eventType)
			{
			default:
				// These keys contain no {0} placeholder, so the id argument has no effect; only
				// TowerOfDoom formats a value into its key.
				troopKey = string.Format((amount > 1) ? "[N_TROOPS]" : "[N_TROOP]", id);
				break;
			case LiveEventsData.EventType.Bounty:
				troopKey = string.Format((amount > 1) ? "[N_BOUNTY_POOL_TROOPS]" : "[N_BOUNTY_POOL_TROOP]", id);
				break;
			case LiveEventsData.EventType.Invasion:
				troopKey = string.Format((amount > 1) ? "[N_TROOP_TYPE_TROOPS]" : "[N_TROOP_TYPE_TROOP]", id);
				break;
			case LiveEventsData.EventType.RaidBoss:
				troopKey = string.Format((amount > 1) ? "[N_KINGDOM_TROOPS]" : "[N_KINGDOM_TROOP]", id);
				break;
			case LiveEventsData.EventType.PetRescue:
				troopKey = string.Format((amount > 1) ? "[N_PET_BASKETS]" : "[N_PET_BASKET]", id);
				break;
			case LiveEventsData.EventType.Class:
				troopKey = string.Format((amount > 1) ? "[N_CLASS_EVENT_TROOPS]" : "[N_CLASS_EVENT_TROOP]", id);
				break;
			case LiveEventsData.EventType.Delve:
				troopKey = string.Format((amount > 1) ? "[N_TREASURE_TROOPS]" : "[N_TREASURE_TROOP]", id);
				break;
			case LiveEventsData.EventType.TowerOfDoom:
			{
				// The key embeds the current Tower of Doom event's Color, falling back to the id
				// when no event data exists. A value of 3 with amount 2 gives
				// "[N_COLOR_3_TROOPS]".
				LiveEventsData liveEventData = GWGameState.Inst.GetLiveEventData(eventType);
				troopKey = string.Format((amount > 1) ? "[N_COLOR_{0}_TROOPS]" : "[N_COLOR_{0}_TROOP]", (liveEventData != null) ? liveEventData.Color : id);
				break;
			}
			}
			// Each key is filled with the localized amount.
			return LocalizationMgr.GetText(troopKey, HelperFunctions.LocalizeInt(amount));
		}
		case RewardType.LiveEventTroop:
		{
			if (id >= GWDataConstants.TroopData.MIN_TROOP_NUMBER)
			{
				return GetTextFromType(RewardType.Troop, amount, id, didGainItem, alwaysShowQuantity);
			}
			// Same split as the pool case, but with labels for the event's own troop. Class uses
			// the generic key, and Hijack falls to the default.
			LiveEventsData.EventType eventType = (LiveEventsData.EventType)id;
			string troopKey;
			switch (eventType)
			{
			default:
				troopKey = string.Format((amount > 1) ? "[N_TROOPS]" : "[N_TROOP]", id);
				break;
			case LiveEventsData.EventType.Bounty:
				troopKey = string.Format((amount > 1) ? "[N_BOUNTY_TROOPS]" : "[N_BOUNTY_TROOP]", id);
				break;
			case LiveEventsData.EventType.Invasion:
				troopKey = string.Format((amount > 1) ? "[N_INVASION_TROOPS]" : "[N_INVASION_TROOP]", id);
				break;
			case LiveEventsData.EventType.RaidBoss:
				troopKey = string.Format((amount > 1) ? "[N_RAID_TROOPS]" : "[N_RAID_TROOP]", id);
				break;
			case LiveEventsData.EventType.PetRescue:
				troopKey = string.Format((amount > 1) ? "[N_PET_RESCUE_PETS]" : "[N_PET_RESCUE_PET]", id);
				break;
			case LiveEventsData.EventType.Class:
				troopKey = string.Format((amount > 1) ? "[N_TROOPS]" : "[N_TROOP]", id);
				break;
			case LiveEventsData.EventType.Delve:
				troopKey = string.Format((amount > 1) ? "[N_FACTION_TROOPS]" : "[N_FACTION_TROOP]", id);
				break;
			case LiveEventsData.EventType.TowerOfDoom:
				troopKey = string.Format((amount > 1) ? "[N_TOWER_OF_DOOM_TROOPS]" : "[N_TOWER_OF_DOOM_TROOP]", id);
				break;
			}
			return LocalizationMgr.GetText(troopKey, HelperFunctions.LocalizeInt(amount));
		}
		case RewardType.Orb:
			// Orb naming is delegated to the OrbType extension, with a plural flag for amounts
			// above 1 and the amount itself.
			return ((OrbType)id).GetLocalizedName(amount > 1, true, amount);
		case RewardType.LiveEventEnergy:
			// The plural key inserts an S before the id: id 2 and amount 5 give
			// "[N_LIVEEVENTENERGYS2]".
			return LocalizationMgr.GetText(string.Format((amount > 1) ? "[N_LIVEEVENTENERGYS{0}]" : "[N_LIVEEVENTENERGY{0}]", id), HelperFunctions.LocalizeInt(amount));
		case RewardType.LiveEventPoints:
		{
			// A negative id skips the event-specific wording and returns only the localized
			// number.
			if (id >= 0)
			{
				string pointsKey;
				switch ((LiveEventsData.EventType)id)
				{
				default:
					// Event types without a specific key, including PetRescue, Class and Hijack,
					// share this generic points key.
					pointsKey = "[%_POINTS_EARNED]";
					break;
				case LiveEventsData.EventType.Bounty:
					pointsKey = "[N_BOUNTY_POINTS]";
					break;
				case LiveEventsData.EventType.Invasion:
					pointsKey = ((amount != 1) ? "[N_TOWERS_DESTROYED]" : "[N_TOWER_DESTROYED]");
					break;
				case LiveEventsData.EventType.RaidBoss:
					pointsKey = "[N_RAIDBOSS_DAMAGE]";
					break;
				case LiveEventsData.EventType.Delve:
					pointsKey = "[N_FACTION_EVENT_POINTS]";
					break;
				case LiveEventsData.EventType.TowerOfDoom:
					// Unlike Invasion above, this uses amount > 1, so amount 0 takes the singular
					// key.
					pointsKey = ((amount > 1) ? "[N_DOOMS_DEFEATED]" : "[N_DOOM_DEFEATED]");
					break;
				}
				return LocalizationMgr.GetText(pointsKey, HelperFunctions.LocalizeInt(amount));
			}
			return HelperFunctions.LocalizeInt(amount);
		}
		case RewardType.VaultKeys:
			return LocalizationMgr.GetText((amount > 1) ? "[N_VAULT_KEYS]" : "[N_VAULT_KEY]", HelperFunctions.LocalizeInt(amount));
		case RewardType.Pet:
		{
			PetData petData = PetDataMgr.Inst.GetPetData(id);
			// Mirrors the Troop case: an unknown pet gives an empty key, and a shown quantity
			// becomes an "x" prefix.
			string key = ((petData == null) ? string.Empty : petData.Name);
			string petName = LocalizationMgr.GetText(key);
			if (amount <= 1 && !alwaysShowQuantity)
			{
				return petName;
			}
			return $"x{HelperFunctions.LocalizeInt(amount)} {petName}";
		}
		case RewardType.PetFood:
			// The singular key ends in _NAME_N, not the _NAME that GetName uses, and both keys
			// receive the amount.
			return LocalizationMgr.GetText((amount > 1) ? string.Format("[PETFOOD{0:D2}_NAME_PLURAL_N]", id) : string.Format("[PETFOOD{0:D2}_NAME_N]", id), HelperFunctions.LocalizeInt(amount));
		case RewardType.Ingots:
			return LocalizationMgr.GetText(string.Format((amount > 1) ? "[INGOT{0:D2}_NAME_PLURAL]" : "[INGOT{0:D2}_NAME]", id), HelperFunctions.LocalizeInt(amount));
		case RewardType.ChampionXP:
			// One key covers every amount; the key number is the unpadded id.
			return LocalizationMgr.GetText($"[CHAMPION_XP_{id}_NAME_N]", HelperFunctions.LocalizeInt(amount));
		case RewardType.ChampionLevelUp:
		{
			HeroClassData heroClass = GWGameState.Inst.WorldData.GetHeroClass(id);
			if (heroClass != null)
			{
				// The template receives the class name first and then the amount.
				return LocalizationMgr.GetText(LocalizationMgr.Inst.GetEntry("[CLASS_CHAMPION_LEVELUP_N]"), LocalizationMgr.GetText(heroClass.Name), HelperFunctions.LocalizeInt(amount));
			}
			return string.Empty;
		}
		case RewardType.ChampionTraitsUnlocked:
		{
			HeroClassData heroClass = GWGameState.Inst.WorldData.GetHeroClass(id);
			if (heroClass != null)
			{
				// Exactly 1 uses the same key as GetName and drops the amount. Every other amount,
				// including 0, uses the plural key with the count.
				if (amount == 1)
				{
					return LocalizationMgr.GetText("[CLASS_CHAMPION_TRAIT_UNLOCKED]", LocalizationMgr.GetText(heroClass.Name));
				}
				return LocalizationMgr.GetText("[CLASS_CHAMPION_TRAITS_UNLOCKED]", LocalizationMgr.GetText(heroClass.Name), HelperFunctions.LocalizeInt(amount));
			}
			return string.Empty;
		}
		case RewardType.DelveChestUpgrade:
			return LocalizationMgr.GetText("[DELVE_CHEST_UPGRADED_MULTIPLIER]", HelperFunctions.LocalizeInt(amount));
		case RewardType.FactionRenown:
		{
			KingdomData kingdomData = KingdomDataMgr.Inst.GetKingdomData(id);
			if (kingdomData != null)
			{
				// The arguments here are ordered amount first and kingdom name second, the reverse
				// of the champion cases.
				return LocalizationMgr.GetText("[N_KINGDOM_FACTION_RENOWN]", HelperFunctions.LocalizeInt(amount), LocalizationMgr.GetText(kingdomData.Name));
			}
			return string.Empty;
		}
		case RewardType.XPBonus:
			return LocalizationMgr.GetText("[COSTUME_XP_BONUS]", HelperFunctions.LocalizeInt(amount));
		case RewardType.ChaosShards:
			return LocalizationMgr.GetText((amount > 1) ? "[N_CHAOS_SHARDS]" : "[N_CHAOS_SHARD]", HelperFunctions.LocalizeInt(amount));
		case RewardType.DailyIngotIncome:
			// From here on, these cases test amount == 1 for the singular key, so an amount of 0
			// or below takes the plural key.
			return LocalizationMgr.GetText((amount == 1) ? "[INGOT_INCOME_REWARD]" : "[INGOTS_INCOME_REWARD]", HelperFunctions.LocalizeInt(amount));
		case RewardType.DelveAttempts:
			return LocalizationMgr.GetText((amount == 1) ? "[DELVE_ATTEMPT_REWARD]" : "[DELVE_ATTEMPTS_REWARD]", HelperFunctions.LocalizeInt(amount));
		case RewardType.ForgeScroll:
			return LocalizationMgr.GetText((amount == 1) ? string.Format("[FORGESCROLL{0:D2}_NAME]", id) : string.Format("[FORGESCROLL{0:D2}_NAME_PLURAL]", id), HelperFunctions.LocalizeInt(amount));
		case RewardType.LiveEventScroll:
			return LocalizationMgr.GetText((amount == 1) ? string.Format("[LIVEEVENTSCROLL{0:D2}_NAME]", id) : string.Format("[LIVEEVENTSCROLL{0:D2}_NAME_PLURAL]", id), HelperFunctions.LocalizeInt(amount));
		case RewardType.Gift:
			return LocalizationMgr.GetText((amount == 1) ? string.Format("[GIFT{0:D2}_NAME]", id) : string.Format("[GIFT{0:D2}_NAME_PLURAL]", id), HelperFunctions.LocalizeInt(amount));
		case RewardType.GuildLevel:
			// The level is passed as a raw int, not through LocalizeInt.
			return LocalizationMgr.GetText("[LEVEL_NUMBER]", amount);
		case RewardType.ChatPortrait:
			return LocalizationMgr.GetText("[PORTRAIT]");
		case RewardType.ChatTitle:
			if (id < SocialMgr.TITLE_START_INDEX)
			{
				id += SocialMgr.TITLE_START_INDEX;
			}
			// Applies the same offset rule as GetName, then embeds the localized title in the "new
			// title" sentence.
			return LocalizationMgr.GetText("[NEW_TITLE_N]", LocalizationMgr.GetText($"[TITLE_{id:00000}]"));
		case RewardType.ChatEmoji:
		{
			EmojiPack emojiPack = EmojiMgr.GetEmojiPack(id);
			if (emojiPack != null)
			{
				// Uses the pack's LocalizedName here, whereas GetName uses its Name.
				return emojiPack.LocalizedName;
			}
			return LocalizationMgr.GetText($"[EMOJISET_{id:00000}]");
		}
		case RewardType.ChatSticker:
			return LocalizationMgr.GetText($"[STICKER_{id:00000}]");
		case RewardType.PlayerHonor:
			return LocalizationMgr.GetText($"[PLAYER_HONOR_{id:D2}]");
		case RewardType.LiveEventPotion:
			return LocalizationMgr.GetText((amount == 1) ? string.Format("[LIVEEVENTPOTION{0:D2}_NAME]", id) : string.Format("[LIVEEVENTPOTION{0:D2}_NAME_PLURAL]", id), HelperFunctions.LocalizeInt(amount));
		default:
			// Any other type still shows the localized amount, so an unlisted type is never blank
			// unless its text is empty.
			return HelperFunctions.LocalizeInt(amount);
		}
	}

	/// <summary>
	/// Path of the card atlas, placed under the quality folder given by
	/// GWAssetManager.ASSETS_QUALITY.
	/// </summary>
	public static string GetResourceCardFilename()
	{
		return $"Graphics/{GWAssetManager.ASSETS_QUALITY}/ResourceCards.png";
	}

	/// <summary>
	/// Fixed back sprite, matching the "08" index that other types map to.
	/// </summary>
	public static string GetResourceCardFileBaseTreasureGnome()
	{
		return "rescard_back08";
	}

	/// <summary>
	/// Appends the two-character index to the base name: Gems gives "rescard_back05".
	/// </summary>
	public static string GetResourceCardFileBaseFromType(RewardType type, int id = 0)
	{
		return $"rescard_back{GetResourceCardIndexFromType(type, id)}";
	}

	/// <summary>
	/// Picks the card back index. Most types map to a fixed value, Orb, PvPRankChange,
	/// LiveEventScroll, LiveEventPotion and Ingots vary with id, and unlisted types get "00".
	/// </summary>
	private static string GetResourceCardIndexFromType(RewardType type, int id)
	{
		switch (type)
		{
		case RewardType.EventPoints:
		case RewardType.TreasureMaps:
		case RewardType.ChampionXP:
			return "08";
		case RewardType.LevelUp:
		case RewardType.LiveEventPoints:
		case RewardType.GuildLevel:
			return "07";
		case RewardType.Glory:
		case RewardType.PVPPoints:
			return "06";
		case RewardType.Gems:
			return "05";
		case RewardType.Trophies:
		case RewardType.NewChallenges:
		case RewardType.GuildSeals:
		case RewardType.GuildWarsPoints:
		case RewardType.ChampionLevelUp:
		case RewardType.ChampionTraitsUnlocked:
			return "04";
		case RewardType.XP:
		case RewardType.VIPPoints:
		case RewardType.XPBonus:
		case RewardType.ChaosShards:
			return "03";
		case RewardType.Souls:
			return "02";
		case RewardType.Gold:
		case RewardType.Income:
		case RewardType.VaultKeys:
		case RewardType.DailyIngotIncome:
		case RewardType.DelveChestUpgrade:
			return "01";
		case RewardType.Keys:
		case RewardType.Jewel:
		case RewardType.JewelShard:
		case RewardType.JewelDiamond:
		case RewardType.Rune:
		case RewardType.TeamSlot:
		case RewardType.Minigame:
		case RewardType.HeroClass:
		case RewardType.Skin:
		case RewardType.GrowthPack:
		case RewardType.Subscription:
		case RewardType.SubscriptionRingOfWonder:
		case RewardType.LiveEventEnergy:
		case RewardType.SubscriptionGem:
		case RewardType.SubscriptionGold:
		case RewardType.SubscriptionSoul:
		case RewardType.SubscriptionTreasureMap:
		case RewardType.SubscriptionPathToGlory:
			return "00";
		case RewardType.Ingots:
			// Ingots leave this switch and reach the id mapping below, the only path that does.
			break;
		case RewardType.Orb:
			// Minor and major orbs of a kind share a card; Power has a single entry, and any other
			// orb gets "00".
			switch ((OrbType)id)
			{
			case OrbType.Ascension:
			case OrbType.AscensionMajor:
				return "04";
			case OrbType.Wisdom:
			case OrbType.WisdomMajor:
				return "01";
			case OrbType.Growth:
			case OrbType.GrowthMajor:
				return "08";
			case OrbType.Chaos:
			case OrbType.ChaosMajor:
				return "06";
			case OrbType.Clans:
			case OrbType.ClansMajor:
				return "02";
			case OrbType.Power:
				return "07";
			default:
				return "00";
			}
		case RewardType.PvPRankChange:
			// Ranks are grouped into tiers: 1 gives "01", 2–3 give "03", 4–6 give "02", 7–9 give
			// "05", 10–12 give "08", and 0 or 13 and above give "00".
			switch (id)
			{
			case 1:
				return "01";
			case 2:
			case 3:
				return "03";
			case 4:
			case 5:
			case 6:
				return "02";
			case 7:
			case 8:
			case 9:
				return "05";
			case 10:
			case 11:
			case 12:
				return "08";
			default:
				return "00";
			}
		case RewardType.LiveEventScroll:
			// Scroll ids map in pairs; ids outside 0–9 fall back to "00".
			switch (id)
			{
			case 0:
			case 1:
				return "00";
			case 2:
			case 3:
				return "08";
			case 4:
			case 5:
				return "05";
			case 6:
			case 7:
				return "02";
			case 8:
			case 9:
				return "01";
			default:
				return "00";
			}
		case RewardType.ForgeScroll:
			return "07";
		case RewardType.ChatPortrait:
			return "06";
		case RewardType.ChatTitle:
			return "01";
		case RewardType.ChatEmoji:
			return "07";
		case RewardType.ChatSticker:
			return "05";
		case RewardType.LiveEventPotion:
			// Pairs as for scrolls, but 6 alone gives "02", and every id from 7 up, plus any
			// negative id, gives "01".
			switch (id)
			{
			case 0:
			case 1:
				return "00";
			case 2:
			case 3:
				return "08";
			case 4:
			case 5:
				return "05";
			case 6:
				return "02";
			default:
				return "01";
			}
		default:
			return "00";
		}
		// Ingot ids 1, 2, 4 and 5 are remapped, and any other id is used as its own index, padded:
		// id 3 gives "03" and id 12 gives "12".
		switch (id)
		{
		case 1:
			return "08";
		case 2:
			return "05";
		case 4:
			return "01";
		case 5:
			return "07";
		default:
			return id.ToString("00");
		}
	}

	/// <summary>
	/// Returns empty for null. Type and id come from the container form and amount from
	/// data.Amount, and alwaysShowQuantity is forced on, so a single troop or pet still reads "x1".
	/// </summary>
	public static string GetTextFromSimpleReward(SimpleReward data)
	{
		if (data == null)
		{
			return string.Empty;
		}
		RewardTypeConverters.RewardTypeContainer asRewardTypeContainer = data.AsRewardTypeContainer;
		return GetTextFromType(asRewardTypeContainer.RewardType, data.Amount, asRewardTypeContainer.Id, true, true);
	}

	/// <summary>
	/// Returns empty for null. ResourceCardManager fills in type, amount and id, which are passed
	/// on with the same two flags as for a simple reward.
	/// </summary>
	public static string GetTextFromUnlockData(UnlockData data)
	{
		if (data == null)
		{
			return string.Empty;
		}
		ResourceCardManager.GetCardDataFromUnlockData(data, out var type, out var amount, out var id);
		return GetTextFromType(type, amount, id, true, true);
	}
}
