/*
 * Models a team of four troop slots, plus its name, banner, class and level, and computes its team
 * bonuses and team score. The constructors and FixupData pad Troops to four slots, keep the
 * override flags the same length and snapshot OriginalTroops. Per-slot level and rarity come from
 * the global defense-team override when it is active, else from this team's TeamOverrideData.
 * GetBonuses counts colors, kingdoms and types across distinct members, and GetTeamScore adds
 * member terms to account-wide stat terms.
 */
using Newtonsoft.Json;
using UnityEngine;
using System;
using System.Collections.Generic;

public class Team
{
	public string Name;
	public int Banner;
	public TeamOverride TeamOverrideData;

	/// <summary>
	/// Slot ids; the slot helpers treat both null and 0 as an empty slot.
	/// </summary>
	[JsonConverter(typeof(NullableIntArray))]
	public int?[] Troops;
	/// <summary>
	/// Per-slot flags set by OverrideTroopId; FixupData keeps this array at least as long as
	/// Troops.
	/// </summary>
	public bool[] TroopIndiciesOverriden;

	/// <summary>
	/// Snapshot of Troops taken by the constructors and FixupData; left out of JSON.
	/// </summary>
	[JsonIgnore]
	public int?[] OriginalTroops;

	public string Class;

	/// <summary>
	/// -1 means no team level is set; GetLevel falls back to this value.
	/// </summary>
	public int TeamLevel = -1;

	/// <summary>
	/// FixupData gives a new team four empty slots and matching false flags.
	/// </summary>
	public Team()
	{
		FixupData();
	}

	/// <summary>
	/// Clones the arrays so edits to one team don't change the other, and snapshots the copied
	/// troops. TeamOverrideData is not copied. Requires other.Troops and
	/// other.TroopIndiciesOverriden to be non-null.
	/// </summary>
	public Team(Team other)
	{
		Name = other.Name;
		Banner = other.Banner;
		TeamLevel = other.TeamLevel;
		Troops = (int?[])other.Troops.Clone();
		OriginalTroops = (int?[])Troops.Clone();
		TroopIndiciesOverriden = (bool[])other.TroopIndiciesOverriden.Clone();
		Class = other.Class;
	}

	/// <summary>
	/// Packs positive ids to the front and leaves the rest at 0, e.g. {0, 12, -1, 7} gives {12, 7,
	/// 0, 0}. Ids after the fourth are ignored.
	/// </summary>
	public Team(int[] troopIds)
	{
		FixupData();

		for (int i = 0; i < 4; ++i)
		{
			Troops[i] = 0;
		}

		int jPos = 0;
		for (int j = 0; j < 4; ++j)
		{
			if (j < troopIds.Length && troopIds[j] > 0)
			{
				Troops[jPos++] = troopIds[j];
			}
		}

		// Snapshots again after packing, because FixupData's snapshot held only zeros.
		OriginalTroops = (int?[])Troops.Clone();
	}

	[JsonIgnore]
	public bool HasClass
	{
		get
		{
			// A null or empty class, or the literal "none", all mean no class.
			return !(string.IsNullOrEmpty(Class) || Class == "none");
		}
	}

	public void SetLevel( int level )
	{
		TeamLevel = level;
	}

	/// <summary>
	/// For an index from 0 to 3, the active global defense override wins, then this team's
	/// TeamOverrideData. In every other case it returns TeamLevel. Assumes
	/// GWGameState.Inst.DefenseTeamOverride is non-null.
	/// </summary>
	public int GetLevel(int index = -1)
	{
		if (index >= 0 && index < 4)
		{
			if (GWGameState.Inst.DefenseTeamOverride.IsActive)
				return GWGameState.Inst.DefenseTeamOverride.Troops[index].Level;
			else if (TeamOverrideData != null)
				return TeamOverrideData.Troops[index].Level;
		}

		return TeamLevel;
	}

	/// <summary>
	/// Uses the same order as GetLevel; -1 means no rarity override.
	/// </summary>
	public int GetRarityOverride(int index = -1)
	{
		if (index >= 0 && index < 4)
		{
			if (GWGameState.Inst.DefenseTeamOverride.IsActive)
				return GWGameState.Inst.DefenseTeamOverride.Troops[index].RarityOverride;
			else if (TeamOverrideData != null)
				return TeamOverrideData.Troops[index].RarityOverride;
		}

		return -1;
	}

	public bool HasDefenseTeamOverride()
	{
		return (GWGameState.Inst.DefenseTeamOverride != null && GWGameState.Inst.DefenseTeamOverride.IsActive) || TeamOverrideData != null;
	}

	/// <summary>
	/// Normalizes the arrays: a short Troops is padded to four slots with 0, and a longer one is
	/// kept. The flag array is created or grown to Troops' length. OriginalTroops is then
	/// snapshotted again. E.g. Troops {5} becomes {5, 0, 0, 0} with four false flags.
	/// </summary>
	public void FixupData()
	{
		if (Troops == null)
		{
			Troops = new int?[] { 0, 0, 0, 0 };
		}
		if (Troops.Length < 4)
		{
			int origLength = Troops.Length;
			Array.Resize(ref Troops, 4);
			for (int i = origLength; i < 4; ++i)
			{
				Troops[i] = 0;
			}
		}

		// If the flag array is already long enough, origIndex stays 0 and every flag is reset to
		// false. Old flags are kept only when the array is resized.
		int origIndex = 0;
		if (TroopIndiciesOverriden == null)
		{
			TroopIndiciesOverriden = new bool[Troops.Length];
		}
		else if (TroopIndiciesOverriden.Length < Troops.Length)
		{
			origIndex = TroopIndiciesOverriden.Length;
			Array.Resize(ref TroopIndiciesOverriden, Troops.Length);
		}
		for (int i = origIndex; i < TroopIndiciesOverriden.Length; ++i)
		{
			TroopIndiciesOverriden[i] = false;
		}

		OriginalTroops = (int?[])Troops.Clone();
	}

	/// <summary>
	/// Returns null when the index is past the last slot.
	/// </summary>
	public int? GetTroop(int index)
	{
		if (index < Troops.Length)
		{
			return Troops[index];
		}
		return null;
	}

	/// <summary>
	/// The hero slot is the first non-empty slot whose id is below GWTroopData.BASE_TROOP_ID;
	/// returns -1 if there is none.
	/// </summary>
	public int GetHeroSlot()
	{
		for (int i = 0; i < 4; ++i)
		{
			if (i < Troops.Length && Troops[i] != null && Troops[i] != 0 && Troops[i] < GWTroopData.BASE_TROOP_ID)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Returns the first slot that is null or 0, or -1 when all four slots are filled.
	/// </summary>
	public int GetEmptySlot()
	{
		for (int i = 0; i < 4; ++i)
		{
			if (i < Troops.Length && (Troops[i] == null || Troops[i] == 0))
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Reads the first four slots directly, so Troops must have at least four entries, as FixupData
	/// ensures.
	/// </summary>
	public int GetNumTroops()
	{
		int numTroops = 0;
		for (int i = 0; i < 4; ++i)
		{
			if (Troops[i] != null && Troops[i] != 0)
			{
				numTroops++;
			}
		}
		return numTroops;
	}

	/// <summary>
	/// An index past the end is ignored, and the id is stored as given.
	/// </summary>
	public void RecruitTroop(int index, int troopId)
	{
		if (index < Troops.Length)
		{
			Troops[index] = troopId;
		}
	}

	/// <summary>
	/// Shifts the later slots left and zeroes the last one, e.g. {1, 2, 3, 4} with index 1 gives
	/// {1, 3, 4, 0}.
	/// </summary>
	public void DismissTroop(int index)
	{
		for (int i = index; i < Troops.Length - 1; ++i)
		{
			Troops[i] = Troops[i + 1];
		}
		Troops[Troops.Length - 1] = 0;
	}

	/// <summary>
	/// Returns the id in the slot GetHeroSlot finds, or 0 when there is no hero slot.
	/// </summary>
	public int GetWeapon()
	{
		int heroSlot = GetHeroSlot();
		if (heroSlot != -1)
		{
			return Troops[heroSlot].GetValueOrDefault(0);
		}
		return 0;
	}

	/// <summary>
	/// Null slots count as 0 here, so an id of 0 counts the empty slots.
	/// </summary>
	public int GetUsageCount( int id )
	{
		int count = 0;
		for (int i = 0; i < 4; ++i)
		{
			if (Troops[i].GetValueOrDefault(0) == id)
			{
				++count;
			}
		}
		return count;
	}

	/// <summary>
	/// With no userData, this returns only the game-mode bonus for playerIndex. Otherwise each
	/// distinct member that can be resolved adds to counts per color, kingdom and type. One color
	/// shared by all four members (unless only troop bonuses are wanted), two or more members of a
	/// kingdom, or three or more of a type each add a bonus. The bonus manager then fills each
	/// bonus's Data, and the game-mode bonuses are appended.
	/// </summary>
	public List<TeamBonus> GetBonuses(GWUserData userData, bool bTroopBonusesOnly = false, int playerIndex = 1)
	{
		List<TeamBonus> bonuses = new List<TeamBonus>();
		
		List<TeamBonus> powerBonus = null;
		
		if(userData == null)
		{
			powerBonus = GWGameState.Inst.GetGameModeTeamBonus(playerIndex);
			
			if(powerBonus != null && powerBonus.Count > 0)
			{
				bonuses.AddRange(powerBonus);
			}
			
			return bonuses;
		}

		int[] checkedTroopIds = { -1, -1, -1, -1 };
		int[] numColors = new int[6];
		Dictionary<int, int> numKingdoms = new Dictionary<int, int>();
		Dictionary<string, int> numTypes = new Dictionary<string, int>();

		for (int i = 0; i < Troops.Length; i++)
		{
			bool netHero = false;
			// Null slots become -1 for the lookups.
			int troopId = Troops[i].GetValueOrDefault(-1);

			// Ids without troop progress are tried as weapons, and netHero marks such a member as
			// the hero.
			ManaColorOwner troop = userData.GetTroopProgress(troopId);
			if (troop == null)
			{
				troop = GWGameState.Inst.WorldData.GetWeapon(troopId);
				netHero = true;
			}

			// A repeated id is dropped so each member counts once, e.g. {10, 10, 12, 15} counts
			// 10, 12 and 15.
			if (troop != null)
			{
				checkedTroopIds[i] = troopId;
				for (int j = 0; j < i; j++)
				{
					if (checkedTroopIds[i] == checkedTroopIds[j])
					{
						troop = null;
						break;
					}
				}
			}

			if(troop != null)
			{
				// Color indices 0 to 5 are blue, green, red, yellow, purple and brown; later an
				// index is cast to GemColor to find the file base.
				ManaColors troopColors = troop.GetManaColors();
				if(troopColors.ColorBlue) numColors[0]++;
				if(troopColors.ColorGreen) numColors[1]++;
				if(troopColors.ColorRed) numColors[2]++;
				if(troopColors.ColorYellow) numColors[3]++;
				if(troopColors.ColorPurple) numColors[4]++;
				if(troopColors.ColorBrown) numColors[5]++;

				KingdomData[] troopKingdoms = null;

				// The hero adds its class's kingdom only once the class level reaches
				// ClassLevelForKingdomBonus; troops add their own kingdoms.
				if (netHero)
				{
					var classProgress = userData.GetClassProgress(Class);
					if (classProgress != null && classProgress.Level >= GWGameState.Inst.EconomyModel.ClassLevelForKingdomBonus)
					{
						var classData = GWGameState.Inst.WorldData.GetHeroClass(Class);
						troopKingdoms = GWGameState.Inst.KingdomDataMgr.GetKingdomDataAsArray(classData.KingdomId);
					}
				}
				else
				{
					troopKingdoms = GWGameState.Inst.KingdomDataMgr.GetTroopKingdoms(troopId);
				}

				if (troopKingdoms != null)
				{
					for (int t = 0; t < troopKingdoms.Length; t++)
					{
						if (troopKingdoms[t] == null) continue;
						int checkID = troopKingdoms[t].Id;
						if (numKingdoms.ContainsKey(checkID) == false) numKingdoms.Add(checkID, 0);
						numKingdoms[checkID]++;
					}
				}

				// Ids at or above BASE_TROOP_ID are cast to GWTroopDataProgress and use their
				// troop types; others use the class's hero types. Empty and "None" types are
				// skipped.
				string[] types = troopId >= GWTroopData.BASE_TROOP_ID ? ((GWTroopDataProgress)troop).TroopTypes : userData.GetHeroTypeArray(Class);
				for (int h = 0; h < types.Length; ++h)
				{
					if (string.IsNullOrEmpty(types[h]) || types[h] == "None") continue;

					if (numTypes.ContainsKey(types[h]) == false) numTypes.Add(types[h], 0);
					numTypes[types[h]]++;
				}
			}
		}

		if (!bTroopBonusesOnly)
		{
			for (int c = 0; c < numColors.Length; c++)
			{
				// The keys are built from the color index, e.g. index 2 gives "[BONUS_COLOR_2]".
				if (numColors[c] == 4)
				{
				  bonuses.Add(new TeamBonus() { Heading = "[BONUS_COLOR_" + c + "]", Description = "[BONUS_COLOR_DESCRIPTION_" + c + "]", Icon = "icon_bonuses_troopcolor", DisplayKingdomFileBase = HelperFunctions.GetKingdomFileBaseForManaColour((GemColor)c), PetBonusEffectType = PetData.EffectType.BuffTeamColor, PetBonusEffectFilter = c });
				}
			}
		}

		foreach (int checkKingdomId in numKingdoms.Keys)
		{
			// The member count is part of the key, e.g. kingdom 7 with 3 members gives
			// "[BONUS_KINGDOM_7_3]".
			if (numKingdoms[checkKingdomId] >= 2)
			{
				KingdomData kingdomData = KingdomDataMgr.Inst.GetKingdomData(checkKingdomId);
				bonuses.Add(new TeamBonus() { Heading = "[BONUS_KINGDOM_" + checkKingdomId + "_" + numKingdoms[checkKingdomId] + "]", Description = "[BONUS_KINGDOM_DESCRIPTION_" + checkKingdomId + "_" + numKingdoms[checkKingdomId] + "]", Icon = "icon_bonuses_troopkingdom", DisplayKingdomFileBase = kingdomData != null ? kingdomData.FileBase : string.Empty, PetBonusEffectType = PetData.EffectType.BuffTeamKingdom, PetBonusEffectFilter = checkKingdomId });
			}
		}

		foreach (string checkType in numTypes.Keys)
		{
			// The key uses the upper-cased type and the member count.
			if (numTypes[checkType] >= 3)
			{
        bonuses.Add(new TeamBonus() { Heading = "[BONUS_TROOPTYPE_" + checkType.ToUpper() + "_" + numTypes[checkType] + "]", Description = "[BONUS_TROOPTYPE_DESCRIPTION_" + checkType.ToUpper() + "_" + numTypes[checkType] + "]", Icon = "icon_bonuses_trooptype", DisplayKingdomFileBase = HelperFunctions.GetKingdomFileBaseForTroopType(checkType), PetBonusEffectType = PetData.EffectType.BuffTeamTroopType, PetBonusEffectStringFilter = checkType });
			}
		}

		// Data is resolved only for the bonuses built here; the game-mode bonuses appended after
		// this keep their own Data.
		foreach (var bonus in bonuses)
		{
			bonus.Data = GWGameState.Inst.TeamBonusMgr.GetBonus(userData, bonus, true);
		}
		
		// Player index 0 is used when userData is the local user, else 1.
		powerBonus = GWGameState.Inst.GetGameModeTeamBonus(userData.NameCode == GWGameState.Inst.UserData.NameCode ? 0 : 1);
		
		if(powerBonus != null && powerBonus.Count > 0)
		{
			bonuses.AddRange(powerBonus);
		}
		
		return bonuses;
	}

	/// <summary>
	/// Uses the given user, or the current one. In Arena mode the user's arena troops are scored
	/// instead, but teamId is still range-checked. Returns -1 for a missing team list or an
	/// out-of-range id.
	/// </summary>
	public static int GetTeamScore(int teamId, bool useEstimatedScore = false, GWUserData alternateUserData = null)
	{
		GWUserData userData = alternateUserData != null ? alternateUserData : GWGameState.Inst.UserData;
		Team[] userTeams = userData.Teams;
		if (userTeams == null || teamId < 0 || teamId >= userTeams.Length)
		{
			return -1;
		}

		Team team;
		if(GWGameState.Inst.BattleMode != GWGameState.BattleModes.Arena)
        {
            team = userTeams[teamId];
        }
        else
        {
        	team = new Team(userData.ArenaTroops);
        }

        return GetTeamScore(team, useEstimatedScore, alternateUserData);
	}

	//Set useEstimatedScore to use this to calculate what the score might be like for a troop training kingdom clear battle
	public static int GetTeamScore(Team thisTeam, bool useEstimatedScore = false, GWUserData alternateUserData = null)
	{
		// Each non-hero troop adds Level×35 + Traits²×50 + Rarity×25; e.g. level 20 with 3 traits
		// at rarity 2 adds 700 + 450 + 50 = 1200. A hero slot holding a weapon id adds its own
		// terms, and account-wide terms follow.
		int score = 0;

		GWUserData userData = alternateUserData != null ? alternateUserData : GWGameState.Inst.UserData;

		int traitsScore = 0;
		if (thisTeam != null && thisTeam.Troops != null)
		{
			// The else branch reads thisTeam.Troops[i], so it relies on members lining up with the
			// slots by index.
			List<GWTroopDataProgress> members = userData.GetTroops(thisTeam.Troops, false, thisTeam.Class);

			if (members == null || members.Count <= 0)
			{
				return -1;
			}

			for (int i = 0; i < members.Count; ++i)
			{
				GWTroopDataProgress maddie = members[i];
				if (maddie != null && !maddie.IsHero)
				{
					// Level, traits and rarity are read between setting and resetting the scoring
					// user's data.
					maddie.SetAlternateUserData(userData);
					score += maddie.Level * 35;
					int traits = maddie.TraitsOwned;
					int rarity = maddie.CurrentRarity;

					traitsScore = traits * traits * 50 + rarity * 25;
					score += traitsScore;

					maddie.ResetAlternateUserData();
				}
				else
				{
					// Only a member whose slot id is in the weapon range scores here: 60 +
					// 4×min(user level, 100), plus weapon level²×3 and class terms.
					if(thisTeam.Troops[i] != null && thisTeam.Troops[i] >= GWDataConstants.Weapon_ID_Min && thisTeam.Troops[i] <= GWDataConstants.Weapon_ID_Max)
					{
						score += 60 + Math.Min (userData.Level, 100) * 4;
						int weaponLevel = userData.GetWeaponLevel(thisTeam.Troops[i].Value);

						if(weaponLevel > 0)
						{
							score += weaponLevel * weaponLevel * 3;
						}

						HeroClassProgress heroClassProgress = userData.GetClassProgress(thisTeam.Class);
						if(heroClassProgress != null)
						{
							score += heroClassProgress.TraitsOwned * heroClassProgress.TraitsOwned * 50;
							score += heroClassProgress.Level * 17;					

							if(heroClassProgress.ChampionTraits != null && heroClassProgress.ChampionTraits.Length > 0)
							{
								for(int j = 0; j < heroClassProgress.ChampionTraits.Length; j++)
								{
									if(heroClassProgress.ChampionTraits[j] > 0)
									{
										// Each owned champion trait adds max(j×30, 30): 30 for
										// indices 0 and 1, then 60, 90 and so on.
										score += Mathf.Max(j * 30, 30);
									}
								}
							}
						}
					}
				}
			}
		}

		float baseBonusScore = 0.0f;

		int armourBonus = userData.TroopArmorBonus + userData.RenownTroopArmorBonus;
		int healthBonus = userData.TroopHealthBonus + userData.RenownTroopHealthBonus;
		int attackBonus = userData.TroopAttackBonus + userData.RenownTroopAttackBonus;
		int magicBonus = userData.TroopMagicBonus + userData.RenownTroopMagicBonus;

		// Integer division happens before the float assignment, e.g. level 100 gives 225000 / 240
		// = 937.
		baseBonusScore = userData.Level * 2250 / (userData.Level + 140);
		baseBonusScore += healthBonus * 40 + armourBonus * 40 + attackBonus * 60 + magicBonus * 80;

		// Statue levels are summed and capped at 500. The guild stat bonuses are then added
		// uncapped, with the same 40/40/60/80 weights.
		int guildStatueLevelSum = 0;
		if (userData.GuildStatueLevels != null)
		{
			for (int i = 0; i < userData.GuildStatueLevels.Length; i++)
			{
				guildStatueLevelSum += userData.GuildStatueLevels[i];
			}
			guildStatueLevelSum = Mathf.Min(guildStatueLevelSum, 500);
		}

		guildStatueLevelSum += userData.GuildTroopArmorBonus * 40 + userData.GuildTroopHealthBonus * 40 + userData.GuildTroopAttackBonus * 60 + userData.GuildTroopMagicBonus * 80;

		// clamping here as for day training battles, we cap at the max for skills even if no points used up
		int effectiveTroopLevel = Math.Min(userData.Level, 500);

		// E.g. level 85 gives floor(493000 / 170) = 2900; at the cap of 500 it is floor(2900000 /
		// 585) = 4957.
		float estimatedTroopTrainingDifficultyScore = Mathf.Floor(effectiveTroopLevel * 5800f / (effectiveTroopLevel + 85f));

		if (useEstimatedScore)
		{
			// In the troop training kingdom clear, the enemies generally scale with your level, so use that rather than the level of teams.
			score = Mathf.RoundToInt(estimatedTroopTrainingDifficultyScore + (float)baseBonusScore + (float)guildStatueLevelSum);
		}
		else
		{
			score = Mathf.RoundToInt(score + (float)baseBonusScore + (float)guildStatueLevelSum);
		}

		return score;
	}

	/// <summary>
	/// Compares banner, name, team level, class and slot ids only. Override data, flags and
	/// OriginalTroops are ignored, and a null slot differs from a 0 slot.
	/// </summary>
	public bool IsTeamSame( Team other )
	{
		if ( other == null )
		{
			return false;
		}
		if (other.Banner != Banner || other.Name != Name || other.TeamLevel != TeamLevel || other.Troops.Length != Troops.Length || other.Class != Class)
		{
			return false;
		}
		for ( int i = 0; i < Troops.Length; ++i )
		{
			if ( other.Troops[i] != Troops[i] )
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// A null team, or one with no positive id in any slot, counts as empty.
	/// </summary>
	public static bool IsEmptyTeam(Team checkTeam)
	{
		if (checkTeam == null) return true;

		bool foundTroop = false;

		for (int i = 0; i < checkTeam.Troops.Length; i++)
		{
			if (checkTeam.Troops[i].GetValueOrDefault(0) > 0)
			{
				foundTroop = true;
				break;
			}
		}

		return !foundTroop; 
	}

	/// <summary>
	/// A null team also counts as full. Otherwise a null or 0 slot makes it not full, and a
	/// negative id counts as filled.
	/// </summary>
	public static bool IsFullTeam(Team checkTeam)
	{
		if (checkTeam == null) return true;

		bool troopEmpty = false;

		for (int i = 0; i < checkTeam.Troops.Length; i++)
		{
			if (checkTeam.Troops[i].GetValueOrDefault(0) == 0)
			{
				troopEmpty = true;
				break;
			}
		}

		return !troopEmpty;
	}

	/// <summary>
	/// The index must be valid in both arrays. OriginalTroops keeps the id from before the
	/// override.
	/// </summary>
	public void OverrideTroopId(int troopIndex, int newTroopId)
	{
		Troops[troopIndex] = newTroopId;
		TroopIndiciesOverriden[troopIndex] = true;
	}

	/// <summary>
	/// True if the slot was overridden with a treasure gnome id, or if the active global defense
	/// override marks that slot as a gnome.
	/// </summary>
	public bool GetTroopIndexIsTreasureGnome(int index)
	{
		bool isTreasureGnome = TroopIndiciesOverriden[index] && HelperFunctions.IsTreasureGnomeId(Troops[index].Value);
		if(GWGameState.Inst.DefenseTeamOverride.IsActive)
			isTreasureGnome |= GWGameState.Inst.DefenseTeamOverride.Troops[index].IsTreasureGnome;

		return isTreasureGnome;
	}

	/// <summary>
	/// A missing array or an out-of-range index gives false; otherwise both the override flag and a
	/// hijack id are needed.
	/// </summary>
	public bool GetTroopIndexIsHijackTroop(int index)
	{
		if (TroopIndiciesOverriden == null || Troops == null || index < 0 || index >= TroopIndiciesOverriden.Length || index >= Troops.Length)
			return false;

		return TroopIndiciesOverriden[index] && HelperFunctions.IsHijackTroopId(Troops[index].Value);
	}
}
