/*
 * Static helpers that read tuning values from the game state's economy model to work out AI troop
 * levels and traits, soul costs, level-up and hero-class stat bonuses, kingdom mana bonuses, and
 * conversions between rarity names, indexes and display keys. Array overloads build a list and
 * pass it to the list overload, and the soul-cost methods chain from troop progress to rarity name
 * to rarity index to a cost array. The arena weapon list is built once and cached in a static
 * field. GetAITraits reseeds UnityEngine.Random for its rolls and then puts the previous random
 * state back.
 */
#region References

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
#endregion


/// <summary>
/// Performs Equipment-calculations and other Commons Hero-related stuff
/// </summary>	
public class Hero
{
	/// <summary>
	/// Filled on the first GetArenaWeapons call and never reset, so later changes to world data do
	/// not reach it.
	/// </summary>
	private static List<Weapon> _ArenaWeapons = null;

	public static List<int> GetAIChallengeTroopLevels( int[] nTroopIds, int nBattleStatus, int nDifficulty )
	{
		List<int> idList = new List<int>( nTroopIds );
		return GetAIChallengeTroopLevels( idList, nBattleStatus, nDifficulty );
	}
	/// <summary>
	/// Battle status sets a base level: 1 for status 0 or a negative status, 3/6/9/12 for statuses
	/// 1–4, and the overall max for 5 and up. Difficulty is then added and the result is kept at 1
	/// or more. Each troop gets the smaller of that and its rarity's max level; e.g. status 2 with
	/// difficulty 1 gives 7, and a troop whose rarity max is 5 gets 5.
	/// </summary>
	public static List<int> GetAIChallengeTroopLevels( List<int> nTroopIds, int nBattleStatus, int nDifficulty )
	{
		int bonusLevel = 1;
		int[] troopMaxLevelPerRarity = GWGameState.Inst.EconomyModel.TroopMaxLevelPerRarity;
		// The last entry is used as the cap for status 5 and above, and as the starting cap before
		// any troop data is read.
		int troopMaxLevel = troopMaxLevelPerRarity[ (troopMaxLevelPerRarity.Length - 1) ];
		if ( nBattleStatus == 1 )
			bonusLevel = 3;
		else if ( nBattleStatus == 2 )
			bonusLevel = 6;
		else if ( nBattleStatus == 3 )
			bonusLevel = 9;
		else if ( nBattleStatus == 4 )
			bonusLevel = 12;
		else if ( nBattleStatus >= 5 )
			bonusLevel = troopMaxLevel;
		bonusLevel += nDifficulty;

		if ( bonusLevel < 1 )
			bonusLevel = 1;
		
		GWTroopData troopData = null;
		List<int> troopLevels = new List<int>();
		for ( int i = 0; i < nTroopIds.Count; i++ )
		{
			troopData = GWTroopDataMgr.Inst.GetTroopData( nTroopIds[ i ] );
			// A troop with no data keeps the cap from the previous troop, or the last-entry cap if
			// it is first in the list.
			if ( troopData != null )
				troopMaxLevel = troopMaxLevelPerRarity[ troopData.GetRarityIndex() ];
			troopLevels.Add( ( troopMaxLevel < bonusLevel ? troopMaxLevel : bonusLevel ) );
		}
		return troopLevels;
	}

	public static List<int> GetAIQuestTroopLevels(int[] nTroopIds, int nDifficulty)
	{
		List<int> troopIds = new List<int>(nTroopIds);
		return GetAIQuestTroopLevels( troopIds, nDifficulty );
	}
	/// <summary>
	/// Every troop gets the same level: the user's level divided by three and rounded, plus
	/// difficulty, clamped between 1 and the ascension max. For example, level 20 gives 6.67, which
	/// rounds to 7, and difficulty -2 then gives 5.
	/// </summary>
	public static List<int> GetAIQuestTroopLevels( List<int> nTroopIds, int nDifficulty )
	{
		int bonusLevel = GWGameState.Inst.UserData.Level;
		bonusLevel = Mathf.RoundToInt( bonusLevel / 3f );
		bonusLevel = Mathf.Clamp( bonusLevel + nDifficulty, 1, GWGameState.Inst.EconomyModel.TroopMaxLevel_WithAscension );
		List<int> troopLevels = new List<int>();
		for ( int i = 0; i < nTroopIds.Count; i++ )
		{
			troopLevels.Add( bonusLevel );
		}
		return troopLevels;
	}
	
	/// <summary>
	/// Null ids are dropped, and each remaining troop gets the same level before this delegates
	/// with the override left enabled.
	/// </summary>
	public static List<int> GetAITraits( System.Nullable<int>[] nTroopIds, int nTroopLevels )
	{
		List<int> troopIds = new List<int>();
		foreach ( System.Nullable<int> troopId in nTroopIds )
			if ( troopId.HasValue )
				troopIds.Add( troopId.GetValueOrDefault() );
		List<int> troopLevels = new List<int>();
		for ( int i = 0; i < troopIds.Count; i++ )
			troopLevels.Add( nTroopLevels );
		return GetAITraits( troopIds, troopLevels );
	}
	/// <summary>
	/// Each troop gets 0–3 traits from three rolls against a chance built from the hero level,
	/// troop level and slot position. The seed comes from the team, so the same ids and levels
	/// always give the same traits. The caller's random sequence is restored afterwards.
	/// </summary>
	public static List<int> GetAITraits( List<int> nTroopIds, List<int> nTroopLevels, bool allowOverride = true )
	{
		int maxChance = GWGameState.Inst.EconomyModel.AITraitChance_Max;
		float troopLevelModifier = GWGameState.Inst.EconomyModel.AITraitTroopLevel_Modifier;
		float heroLevelModifier = GWGameState.Inst.EconomyModel.AITraitHeroLevel_Modifier;
		float troopOrderModifier = GWGameState.Inst.EconomyModel.AITraitTroopOrder_Modifier;
		float firstHeroLevel = GWGameState.Inst.EconomyModel.AITraitFirstHeroLevel;
		
		// Store current random state
		UnityEngine.Random.State initialState = UnityEngine.Random.state;
		
		// Construct unique hashcode for random initialization
		int nRandSeed = 0;
		// nTroopLevels must have at least as many entries as nTroopIds. The seed is the plain sum,
		// so different teams with equal sums share a seed.
		for ( int i = 0; i < nTroopIds.Count; i++ )
			nRandSeed += ( nTroopIds[ i ] + nTroopLevels[ i ] );
		UnityEngine.Random.InitState( nRandSeed );
		
		// Generate traits for each troop
		List<int> nTraits = new List<int>();
		int nHeroLevel = GWGameState.Inst.UserData.Level;
		// Example: hero level 30, first level 20 and modifier 0.5 give 5. The cast truncates
		// toward zero.
		int nLevelBonus = ( int )( ( nHeroLevel - firstHeroLevel ) * heroLevelModifier );
		
		// Save off the previous traits for each troop ID
		Dictionary<int,int> troopIdTraitMapping = new Dictionary<int, int>();
		
		// Every distinct id starts at -1, so a repeated id later copies the first occurrence's
		// result instead of rolling again, even when that result is 0.
		for ( int i = 0; i < nTroopIds.Count; i++ )
		{
			nTraits.Add( 0 );
			if ( !troopIdTraitMapping.ContainsKey( nTroopIds[ i ] ) )
				troopIdTraitMapping.Add( nTroopIds[ i ], -1 );
		}
		
		for ( int i = 0; i < nTroopIds.Count; i++ )
		{
			if ( troopIdTraitMapping[ nTroopIds[ i ] ] != -1 )
			{
				nTraits[ i ] = troopIdTraitMapping[ nTroopIds[ i ] ];
				continue;
			}
			nTraits[ i ] = 0;

			// Calculate trait chance between 0-100
			int nBonusChance = nLevelBonus + ( int )( nTroopLevels[ i ] * troopLevelModifier );
			// Later slots get a larger boost: the chance grows by chance × modifier × slot/4.
			// Example: chance 20, modifier 0.5 and slot 2 give 20 + (int)5 = 25.
			nBonusChance += ( int )( nBonusChance * ( troopOrderModifier * ( i / ( 4f ) ) ) );
			for ( int j = 0; j < 3; j++ )
			{
				// Heroes below the first trait level always get chance 0, and the cap at maxChance
				// is applied after the slot boost.
				if ( nHeroLevel < firstHeroLevel )
					nBonusChance = 0;
				if ( nBonusChance > maxChance )
					nBonusChance = maxChance;
				// The roll is truncated to a whole number and compared with <=, so a roll of 0
				// passes even at chance 0.
				if ( ( int )( UnityEngine.Random.value * 100 ) <= nBonusChance )
					nTraits[ i ]++;
			}
			troopIdTraitMapping[ nTroopIds[ i ] ] = nTraits[ i ];
		}
		
		// Restore random state
		UnityEngine.Random.state = initialState;


		// If defense team override exists, set those traits
		if ( allowOverride && GWGameState.Inst.DefenseTeamOverride.IsActive )
		{
			// The override replaces the first four slots after the random state is restored, so
			// nTraits needs at least four entries when it is active.
			for ( int i = 0; i < 4; i++ )
			{
				nTraits[ i ] = GWGameState.Inst.DefenseTeamOverride.Troops[ i ].Traits;
			}
		}
		return nTraits;
	}

	/// <summary>
	/// Unknown names, and null, map to 0, and "Mythic" and "Hero" share index 5.
	/// </summary>
	public static int GetRarityIndex( string rarity )
	{
		switch ( rarity )
		{
		case "Common": return 0;
		case "Uncommon": return 1;
		case "Rare": return 2;
		case "UltraRare": return 3;
		case "Epic": return 4;
		case "Mythic": return 5;
		case "Hero": return 5;
		case "Doomed": return 6;

		default:
			return 0;
		}


	}

	/// <summary>
	/// Gets the rarity string for the specified index.
	/// </summary>
	/// <returns>The rarity string.</returns>
	/// <param name="rarity">Rarity index.</param>
	public static string GetRarityString( int rarity )
	{
		// These names do not mirror GetRarityIndex: index 1 gives "Rare" and 4 gives "Legendary",
		// so converting a name to an index and back can give a different name.
		switch ( rarity )
		{
		case 0: return "Common";
		case 1: return "Rare";
		case 2: return "UltraRare";
		case 3: return "Epic";
		case 4: return "Legendary";
		case 5: return "Mythic";
		case 6: return "Doomed";
		default: return "Common";
		}
	}


	/// <summary>
	/// Heroes use the hero cost table and other troops use their rarity's table. With no troop data
	/// the result stays int.MaxValue.
	/// </summary>
	public static int GetSoulsToLevelUp( GWTroopDataProgress troopProgress, int fromLevel, int toLevel )
	{
		int soulsRequired = int.MaxValue;
		if ( troopProgress.IsHero )
		{
			soulsRequired = GetSoulsToLevelUp( GWGameState.Inst.EconomyModel.TroopLevelCost_Souls_Hero, fromLevel, toLevel );
		}
		else if ( troopProgress.TroopData != null )
		{
			soulsRequired = GetSoulsToLevelUp( troopProgress.TroopData.TroopRarity, fromLevel, toLevel );
		}
		return soulsRequired;
	}

	public static int GetSoulsToLevelUp( string baseRarity, int fromLevel, int toLevel )
	{
		return GetSoulsToLevelUp( GetRarityIndex( baseRarity ), fromLevel, toLevel );
	}
	/// <summary>
	/// Indexes 0–5 select a cost table. Index 6 ("Doomed") and anything else return 999999999.
	/// </summary>
	public static int GetSoulsToLevelUp( int baseRarity, int fromLevel, int toLevel )
	{
		switch ( baseRarity )
		{
		case 0:
			return GetSoulsToLevelUp( GWGameState.Inst.EconomyModel.TroopLevelCost_Souls, fromLevel, toLevel );
		case 1:
			return GetSoulsToLevelUp( GWGameState.Inst.EconomyModel.TroopLevelCost_Souls_R1, fromLevel, toLevel );
		case 2:
			return GetSoulsToLevelUp( GWGameState.Inst.EconomyModel.TroopLevelCost_Souls_R2, fromLevel, toLevel );
		case 3:
			return GetSoulsToLevelUp( GWGameState.Inst.EconomyModel.TroopLevelCost_Souls_R3, fromLevel, toLevel );
		case 4:
			return GetSoulsToLevelUp( GWGameState.Inst.EconomyModel.TroopLevelCost_Souls_R4, fromLevel, toLevel );
		case 5:
			return GetSoulsToLevelUp( GWGameState.Inst.EconomyModel.TroopLevelCost_Souls_R5, fromLevel, toLevel );
		default:
			return 999999999;
		}
	}

	/// <summary>
	/// Adds entries fromLevel through toLevel-1 and stops at the end of the array. Example: costs
	/// {10,20,30} from 1 to 5 give 20+30 = 50. The result is 0 when fromLevel &gt;= toLevel.
	/// </summary>
	public static int GetSoulsToLevelUp( int[] costArray, int fromLevel, int toLevel )
	{
		int soulsRequired = 0;
		int[] currentCosts = costArray;
		//
		// Note: This now adds together all the needed souls to that level rather than just the difference. They need to be there so this is more accurate.
		// It also looks wrong to display the cost to upgrade when it's dynamic and what you already have counts towards what's needed!
		//
		for ( int i = fromLevel; i < toLevel && i < costArray.Length; i++ )
			soulsRequired += currentCosts[ i ];
		return soulsRequired;
	}

	public static TroopStatBonuses GetLevelUpBonus( int nTroopId, int nCurrentLevel, int nNewLevel )
	{
		GWTroopData troopData = GWGameState.Inst.WorldData.GetTroop( nTroopId );
		return GetLevelUpBonus( troopData, nCurrentLevel, nNewLevel );
	}
	/// <summary>
	/// The target level is capped at the ascension max. Past the end of an increase array each
	/// level adds 1 to attack, armor and health and 0 to spell power. Going from level 2 to 4 reads
	/// indexes 2 and 3.
	/// </summary>
	public static TroopStatBonuses GetLevelUpBonus( GWTroopData pTroopData, int nCurrentLevel, int nNewLevel )
	{
		TroopStatBonuses levelUpBonus = new TroopStatBonuses();
		nNewLevel = Mathf.Min( nNewLevel, GWGameState.Inst.EconomyModel.TroopMaxLevel_WithAscension );

		for ( int i = nCurrentLevel; i < nNewLevel; i++ )
		{
			levelUpBonus.Attack += ( ( i < pTroopData.AttackIncrease.Length ) ? pTroopData.AttackIncrease[ i ] : 1 );
			levelUpBonus.Armor += ( ( i < pTroopData.ArmorIncrease.Length ) ? pTroopData.ArmorIncrease[ i ] : 1 );
			levelUpBonus.SpellPower += ( ( i < pTroopData.SpellPowerIncrease.Length ) ? pTroopData.SpellPowerIncrease[ i ] : 0 );
			levelUpBonus.Health += ( ( i < pTroopData.HealthIncrease.Length ) ? pTroopData.HealthIncrease[ i ] : 1 );
		}
		return levelUpBonus;
	}

	/// <summary>
	/// Keeps weapons whose mastery requirement is not the unreleased marker, that have a localized
	/// spell name, and whose rarity is UltraRare or Epic, then sorts them by ascending Id.
	/// </summary>
	public static List<Weapon> GetArenaWeapons()
	{
		if ( _ArenaWeapons == null )
		{
			_ArenaWeapons = new List<Weapon>();

			foreach ( Weapon weapon in GWGameState.Inst.WorldData.Weapons )
			{
				// Mastery weapons are not available in Arena
				if ( weapon.MasteryRequirement == Weapon.UNRELEASED_MASTERY_REQUIREMENT )
					continue;

                // The spell id is formatted into a localization key, and weapons without that
                // entry are left out.
                if ( !LocalizationMgr.Inst.EntryExists( string.Format( "[SPELL{0}_NAME]", weapon.SpellId ) ) )
                    continue;

				if ( weapon.WeaponRarity== "UltraRare" || weapon.WeaponRarity == "Epic" )
					_ArenaWeapons.Add( weapon );
			}
			_ArenaWeapons.Sort( delegate ( Weapon a, Weapon b )
			{
				return a.Id.CompareTo( b.Id );
			} );
		}
		return _ArenaWeapons;
	}

	/// <summary>
	/// Difficulty 2 and up maps to a warlord key one lower, so 2 gives [DIFF_WARLORD1]. Negative
	/// values give the not-applicable key.
	/// </summary>
	public static string GetDifficultyString( int difficulty )
	{
		switch ( difficulty )
		{
		case 0:
		{
			return "[DIFF_NORMAL]";
		}
		case 1:
		{
			return "[DIFF_HARD]";
		}
		default:
			if ( difficulty > 0 )
				return string.Format( "[DIFF_WARLORD{0}]", difficulty - 1 );
			else
				return "[ARENA_DIFFICULTY_NA]";
		}
	}

	/// <summary>
	/// Two fixed kingdom ids are skipped. Unused kingdoms are included only when the unreleased
	/// flag is set, and only kingdoms the user owns are kept, with no duplicates.
	/// </summary>
	public static List<KingdomData> GetOwnedKingdomList()
	{
		List<KingdomData> ownedKingdoms = new List<KingdomData>();

		foreach ( KingdomData kingdom in GWGameState.Inst.KingdomDataMgr.KingdomData )
		{
            if ( kingdom.Id == 3031 ) continue;	// Don't show summoning creatures in Kingdom List of Bonuses
			if ( kingdom.Id == 3032 ) continue;	// Don't show quest-only creatures in Kingdom List of Bonuses

			if ( !kingdom.Used )
				if ( !GWGameState.ShowUnreleasedTroopsAndKingdoms ) continue;
			
			// Does player own this kingdom's troop? The user data is saved in Kingdom TroopIDs order.
			if ( !GWGameState.Inst.UserData.IsKingdomsOwned( kingdom.Id ) )
				continue;

			// Add kingdom to list
			if ( !ownedKingdoms.Contains( kingdom ) )
				ownedKingdoms.Add( kingdom );
		}
		return ownedKingdoms;
	}
	/// <summary>
	/// Slots 0–5 stand for blue, green, red, yellow, purple and brown. When BannerColors is set,
	/// the kingdom's own array is returned, not a copy. An unknown id gives six zeros.
	/// </summary>
	public static int[] GetKingdomManaBonuses( int nBannerId )
	{
		int[] nBonuses = new int[ 6 ];
		
		KingdomData kingdom = GWGameState.Inst.WorldData.GetKingdom( nBannerId );
		if ( kingdom != null )
		{
			if ( kingdom.BannerColors != null )
			{
				nBonuses = kingdom.BannerColors;
			}
			else
			if ( kingdom.PassiveManaBonusPercentage == 1 || kingdom.PassiveManaBonusPercentage == 2 )
			{
				// +1 or +2 mana with specific color
				if ( kingdom.ManaColors.ColorBlue )
					nBonuses[ 0 ] = kingdom.PassiveManaBonusPercentage;
				if ( kingdom.ManaColors.ColorGreen )
					nBonuses[ 1 ] = kingdom.PassiveManaBonusPercentage;
				if ( kingdom.ManaColors.ColorRed )
					nBonuses[ 2 ] = kingdom.PassiveManaBonusPercentage;
				if ( kingdom.ManaColors.ColorYellow )
					nBonuses[ 3 ] = kingdom.PassiveManaBonusPercentage;
				if ( kingdom.ManaColors.ColorPurple )
					nBonuses[ 4 ] = kingdom.PassiveManaBonusPercentage;
				if ( kingdom.ManaColors.ColorBrown )
					nBonuses[ 5 ] = kingdom.PassiveManaBonusPercentage;
			}
			else
			if ( kingdom.PassiveManaBonusPercentage >= 10 )
			{
				// +1 mana to any color, but excluding its own faction color (too easy)
				if ( kingdom.ManaColors.ColorBlue )
					nBonuses[ 0 ] = 1;
				if ( kingdom.ManaColors.ColorGreen )
					nBonuses[ 1 ] = 1;
				if ( kingdom.ManaColors.ColorRed )
					nBonuses[ 2 ] = 1;
				if ( kingdom.ManaColors.ColorYellow )
					nBonuses[ 3 ] = 1;
				if ( kingdom.ManaColors.ColorPurple )
					nBonuses[ 4 ] = 1;
				if ( kingdom.ManaColors.ColorBrown )
					nBonuses[ 5 ] = 1;

				Dictionary<int, KingdomLevelData> kingdoml = GWGameState.Inst.EconomyModel.KingdomLevelData;
				// For percentages of 10 and up, one slot is raised by the kingdom-level color and
				// one is lowered at index percentage-10. So 12 lowers red, and KingdomLevelData
				// must hold nBannerId.
				nBonuses[ kingdoml[ nBannerId ].Color ]++;
				nBonuses[ kingdom.PassiveManaBonusPercentage - 10 ]--;
			}
		}

		return nBonuses;
	}

	/// <summary>
	/// Gets the name of the troop or weapon.
	/// </summary>
	/// <returns>The troop or weapon string.</returns>
	/// <param name="value">If lower than 6000, it's a weapon, otherwise troop.</param>
	public static string GetTroopOrWeaponString( int value )
	{
		// Ids below BASE_TROOP_ID are looked up as weapons and the rest as troops. If neither is
		// found, the result is an empty string.
		if( value < GWTroopData.BASE_TROOP_ID )
		{
			Weapon weapon = GWGameState.Inst.WorldData.GetWeapon( value );
			if ( weapon != null )
				return LocalizationMgr.Inst.GetEntry( weapon.Name );
		}
		else
		{
			GWTroopData troop = GWGameState.Inst.WorldData.GetTroop( value );
			if ( troop != null )
				return LocalizationMgr.Inst.GetEntry( troop.Name );	
		}
		return string.Empty;
	}

	/// <summary>
	/// Returns zero bonuses in arena mode, for an empty or "none" class, for an unknown class, or
	/// when the user has no progress in it. Otherwise it adds armor, attack and health for each
	/// class level, then augment bonuses, then the weapon magic bonus.
	/// </summary>
	public static TroopStatBonuses GetHeroClassStats( GWUserData user, 
	                                                  string className = "", 
	                                                  int weaponId = -1, 
	                                                  bool pretendWeaponMatches = false )
	{
		TroopStatBonuses bonuses = new TroopStatBonuses();

		if ( GWGameState.Inst.IsArenaMode() )
		{
			return bonuses;
		}

		if ( string.IsNullOrEmpty( className ) || className == "none" )
			return bonuses;
		
		HeroClassData classData = GWGameState.Inst.WorldData.GetHeroClass( className );
		if ( classData == null || user.ClassData == null || !user.ClassData.ContainsKey( className ) )
			return bonuses;

		HeroClassProgress classProgress = user.ClassData[ className ];

		// The class increase arrays must have at least classProgress.Level entries, and levels
		// here add no spell power.
		for ( int i = 0; i < classProgress.Level; i++ )
		{
			bonuses.Armor += classData.ArmorIncrease[ i ];
			bonuses.Attack += classData.AttackIncrease[ i ];
			bonuses.Health += classData.HealthIncrease[ i ];
		}

		TroopStatBonuses augmentBonuses = classData.GetActiveAugmentBonuses( classProgress );
		bonuses.Armor += augmentBonuses.Armor;
		bonuses.Attack += augmentBonuses.Attack;
		bonuses.Health += augmentBonuses.Health;
		bonuses.SpellPower += augmentBonuses.SpellPower;

		bonuses.SpellPower += classData.GetWeaponMagicBonus( classProgress.Level, pretendWeaponMatches, weaponId );

		return bonuses;
	}
}
