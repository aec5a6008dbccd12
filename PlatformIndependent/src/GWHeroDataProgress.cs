/*
 * Presents the local player's hero, or a PvP opponent's hero, as a troop so that battle and
 * upgrade code can treat it like any other troop. Stats, traits and level come from the hero's
 * user data and the progress record of the current class. The class is either a fixed override or
 * the user's most recent class. Attack, armor, health and spell power each add class, guild,
 * renown, guild-war and weapon bonuses outside arena mode, then apply the event percentage. The
 * spell and mana colours come from the team's equipped weapon unless WeaponOverride names another
 * weapon.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class GWHeroDataProgress : GWTroopDataProgress
{
  /// <summary>
  /// Shared instances: the non-PvP one belongs to the local player, and the PvP one is marked as
  /// not local.
  /// </summary>
  public static GWHeroDataProgress HeroProgress = new GWHeroDataProgress(false);
  public static GWHeroDataProgress PvPHeroProgress = new GWHeroDataProgress(true);
  /// <summary>
  /// When empty, ClassCode falls back to the user's most recent class.
  /// </summary>
  protected string ClassCodeOverride =  string.Empty;

	public GWHeroDataProgress(bool isPvP = false, string classCode = "") : base()
	{
		IsPvP = isPvP;
		BelongsToLocalPlayer = !isPvP;
		ClassCodeOverride = classCode;
	}

  public string ClassCode
  {
    get
    {
      return (string.IsNullOrEmpty(ClassCodeOverride)) ? UserData.RecentClass : ClassCodeOverride;
    }
  }

  public HeroClassProgress ClassProgress
  {
    get
    {
      return (UserData != null) ? UserData.GetClassProgress( ClassCode ) : null;
    }
  }

  public HeroClassData ClassData
  {
    get
    {
      return GWGameState.Inst.WorldData.GetHeroClass( ClassCode );
    }
  }

  public override bool IsHero { get { return true; } }
  /// <summary>
  /// A hero always counts as one unit, and the setter discards any assigned value.
  /// </summary>
  public override int Amount { get { return 1; } set {} }

  public override string[] TroopTypes
  {
    get
    {
      // Without user data, the hero reports the single type "Hero".
      return (UserData != null) ? UserData.GetHeroTypeArray(ClassCode) : new string[] { "Hero" };
    }
  }

  public override bool IsTroopType( string checkType )
  {
    string[] types = TroopTypes;
    for( int i = 0; i < types.Length; i++ )
    {
      // Only the stored types are lowercased, so a match needs checkType to be passed in
      // lowercase.
      if( types[i].ToLower() == checkType ) return true;
    }
    return false;
  }


  public override bool IsFromKingdom( int kingdomId )
  {
    // A missing class progress counts as level 0, which keeps the hero out of every kingdom until
    // the unlock level is reached.
    int heroVoiceLevel = (ClassProgress != null) ? ClassProgress.Level : 0;
    if( ClassData != null && heroVoiceLevel >= GWGameState.Inst.Features.HeroClassKingdomUnlockLevel )
    {
      return (ClassData.KingdomId == kingdomId);
    }
    return false;
  }

  public override bool HasEventBonuses()
  {
    // Arena battles turn event bonuses off, whatever the base class decides.
    if( GWGameState.Inst.IsArenaMode() ) return false;
    return base.HasEventBonuses();
  }

  /// <summary>
  /// Fixed troop id 1, which LevelUpAsync also sends to the train request.
  /// </summary>
  public override int GetTroopId() { return 1; }

  public override int Attack()
  {
    // Example: with a no-event attack of 200 and EventBonusPercentage 15, 200 * 15 * 0.01 = 30,
    // giving 230.
    int atk = GetAttackNoEvent();

    if( HasEventBonuses() )
      atk += UnityEngine.Mathf.RoundToInt( atk * EventBonusPercentage * 0.01f );
			
    return atk;
  }

  public override int GetAttackNoEvent()
  {
    int atk = UserData.Attack;

    // Arena mode uses only the user's base stat, so every troop, class, guild-war and weapon bonus
    // below is skipped.
    if( !GWGameState.Inst.IsArenaMode() )
    {
      atk += UserData.TroopAttackBonus;
      atk += UserData.GuildTroopAttackBonus;
      atk += UserData.RenownTroopAttackBonus;
      atk += Hero.GetHeroClassStats( UserData, ClassCode, -1, false ).Attack;
      // GuildWarsStatBonuses is indexed per stat: 0 attack, 1 health, 2 armor, 3 spell power.
      if( GWGameState.Inst.IsGuildWar && UserData.GuildWarsStatBonuses != null ) atk += UserData.GuildWarsStatBonuses[0];

      // The override weapon, when set, replaces the team weapon as the source of the stat bonus;
      // its gain grows with the user's level for that weapon.
      var weapon = GetWeaponOrOverride();
      if( weapon != null )
      {
        var level = UserData.GetWeaponLevel( weapon.Id );
        atk += weapon.AttackIncrease.CountUpValues( level );
      }
    }

    return atk;
  }

  public override int Armor()
  {
    // Same event scaling as Attack, applied to the no-event armor value.
    int atk = GetArmorNoEvent();

    if( HasEventBonuses() )
      atk += UnityEngine.Mathf.RoundToInt( atk * EventBonusPercentage * 0.01f );

    return atk;
  }

  public override int GetArmorNoEvent()
  {
    int armor = UserData.Armor;

    if( !GWGameState.Inst.IsArenaMode() )
    {
      armor += UserData.TroopArmorBonus;
      armor += UserData.GuildTroopArmorBonus;
      armor += UserData.RenownTroopArmorBonus;
      armor += Hero.GetHeroClassStats( UserData, ClassCode, -1, false ).Armor;
      if( GWGameState.Inst.IsGuildWar && UserData.GuildWarsStatBonuses != null ) armor += UserData.GuildWarsStatBonuses[2];

      var weapon = GetWeaponOrOverride();
      if( weapon != null )
      {
        var level = UserData.GetWeaponLevel( weapon.Id );
        armor += weapon.ArmorIncrease.CountUpValues( level );
      }
    }
		
    return armor;
  }

  public override int Health()
  {
    // Same event scaling as Attack, applied to the no-event health value.
    int hp = GetHealthNoEvent();

    if( HasEventBonuses() )
      hp += UnityEngine.Mathf.RoundToInt( hp * EventBonusPercentage * 0.01f );

    return hp;
  }

  public override int GetHealthNoEvent()
  {
    int hp = UserData.MaxHealth;

    if( !GWGameState.Inst.IsArenaMode() )
    {
      hp += UserData.TroopHealthBonus;
      hp += UserData.GuildTroopHealthBonus;
      hp += UserData.RenownTroopHealthBonus;
      hp += Hero.GetHeroClassStats( UserData, ClassCode, -1, false ).Health;
      if( GWGameState.Inst.IsGuildWar && UserData.GuildWarsStatBonuses != null ) hp += UserData.GuildWarsStatBonuses[1];

      var weapon = GetWeaponOrOverride();
      if( weapon != null )
      {
        var level = UserData.GetWeaponLevel( weapon.Id );
        hp += weapon.HealthIncrease.CountUpValues( level );
      }
    }

    return hp;
  }

  /// <summary>
  /// Builds the spell from the team's weapon only and ignores WeaponOverride;
  /// GetSpellOrWeaponOverride covers the override case.
  /// </summary>
  public override Spell Spell( int[] affixes=null )
  {
    var weapon = GetWeapon();
    if( weapon == null ) return null;

    var mgr = GWGameState.Inst.WorldData;
    var spell = mgr.GetSpell( weapon.SpellId );

    if( !GWGameState.Inst.IsArenaMode() )
    {
      // A negative affix level means no affixes are unlocked, so the weapon's base spell is used
      // unchanged.
      int maxLevel = UserData.GetWeaponAffixLevel( weapon );
      if( maxLevel >= 0 )
      {
        // Steps are assigned on the object returned by Copy(), so the spell fetched from WorldData
        // is never reassigned itself.
        var copySpell = spell.Copy();
        var steps = new List<SpellStep>( copySpell.SpellSteps );
        
        // The bound is inclusive. Example: maxLevel 1 appends the steps of Affixes[0] and then
        // Affixes[1] after the base steps.
        for( int l = 0; l <= maxLevel; l++ )
        {
          var affix = mgr.GetSpell( weapon.Affixes[l] );
          if( affix != null && affix.SpellSteps != null ) steps.AddRange( affix.SpellSteps );
        }

        copySpell.SpellSteps = steps.ToArray();
        spell = copySpell;
      }
    }

    return spell.AddAffixes( affixes );
  }

  public override int SpellPower()
  {
    int spellPower = GetSpellPowerNoEvent();

		if( HasEventBonuses() )
			spellPower += UnityEngine.Mathf.RoundToInt( spellPower * EventBonusPercentage * 0.01f );

    return spellPower;
  }

  public override int GetSpellPowerNoEvent()
  {
    int spellPower = UserData.SpellPower;

    if( !GWGameState.Inst.IsArenaMode() )
    {
      spellPower += UserData.TroopMagicBonus;
      spellPower += UserData.GuildTroopMagicBonus;
      spellPower += UserData.RenownTroopMagicBonus;
      // Unlike the other stats, the class-stat lookup here passes WeaponOverride instead of -1.
      spellPower += Hero.GetHeroClassStats( UserData, ClassCode, WeaponOverride, false ).SpellPower;
      if( GWGameState.Inst.IsGuildWar && UserData.GuildWarsStatBonuses != null ) spellPower += UserData.GuildWarsStatBonuses[3];

      var weapon = GetWeaponOrOverride();
      if( weapon != null )
      {
        var level = UserData.GetWeaponLevel( weapon.Id );
        spellPower += weapon.SpellPowerIncrease.CountUpValues( level );
      }
    }

    return spellPower;
  }

  public override int SpellCost()
  {
    // If no spell resolves, the fixed fallback cost below is returned instead.
    var spell = GetSpellOrWeaponOverride();
    if( spell != null ) return spell.Cost;
    return 100000;
  }

  public int WeaponOverride { get; set; }

  public Weapon GetWeaponOrOverride( bool returnDefault = true )
  {
    Weapon weapon = null;
    // Any positive override takes priority; if that id resolves to no weapon, the result is null
    // and the team weapon is not tried.
    if( WeaponOverride > 0 )
    {
      weapon = GWGameState.Inst.WorldData.GetWeapon( WeaponOverride );
    }
    else
    {
      weapon = GetWeapon( returnDefault );
    }
    return weapon;
  }

  public Weapon GetWeapon( bool returnDefault = true )
  {
    if( GWGameState.Inst.WorldData == null ) return null;

    Weapon weapon = null;

    // A PvP hero reads the defending team, and the local hero reads the attacking team.
    var team = IsPvP ? GWGameState.Inst.DefendingTeam : GWGameState.Inst.AttackingTeam;
    if( team != null ) weapon = GWGameState.Inst.WorldData.GetWeapon( team.GetWeapon() );

    // With returnDefault set, a missing team weapon falls back to the fixed weapon id 1000.
    if( weapon == null && returnDefault ) weapon = GWGameState.Inst.WorldData.GetWeapon( 1000 );

    return weapon;
  }
	
  public override ManaColors ManaColors()
  {
    var weapon = GetWeapon();
    // Colours come from the team weapon, ignoring WeaponOverride; with no weapon the base troop's
    // colours are used.
    return (weapon != null) ? weapon.ManaColors : base.ManaColors();
  }

  public int GemMastery( GemColor color, string classCode = "none" )
  {
    return UserData.GetGemMastery( color, true, classCode );
  }

  public int BaseGemMastery( GemColor color )
  {
    return UserData.GemMastery[ (int)color ];
  }

  public float ManaSurgeChance( GemColor color, string classCode = "none" )
  {
    return UserData.ManaSurgeChance( color, classCode );
  }
	
  public override string Name()
  {
    if( IsPvP )
    {
      // Placeholders are used if either the local user or this hero's user is restricted;
      // IsDefendData decides which placeholder token is returned.
      bool bIsRestricted = GWGameState.Inst.UserData.IsUGMRestricted || UserData.IsUGMRestricted;
			
      if( bIsRestricted )
      {
        return (UserData.IsDefendData) ? "[USER_INVADER]" : "[USER_DEFENDER]";
      }
    }

    return UserData.Name;
  }

  public override string Description()
	{
		return "[HERO_FLAVOR_TEXT]";
	}

  public override int GetLevel()
  {
    return UserData.Level;
  }
  
  public override int TraitsOwned
  {
    get { return (ClassProgress != null) ? ClassProgress.TraitsOwned : 0; }
  }
  
  public override int TraitsOwnedIncludingChampionTraits
  {
    get
    {
      int traitsOwned = TraitsOwned;
      if( ClassProgress != null )
      {
        // Champion levels grant extra traits on top of the ordinary owned count.
        traitsOwned += HeroClassProgress.GetNumTraitsForChampionLevel(ClassProgress.ChampionLevel);
      }
      return traitsOwned;
    }
  }
  
  public override TraitRecipe Traits
  {
    get
    {
      return (ClassData != null) ? GWGameState.Inst.TraitsMgr.GetClassRecipe( ClassData.Code ) : null;
    }
  }

  public override string GetActiveTrait( int nTraitIndex, bool bIncludeChampionTraits = false )
  {
    // Every miss returns the empty string rather than null.
    const string kEmptyTrait = "";
    string result = kEmptyTrait;
    
    if (nTraitIndex < 0)
      return result;
    
    HeroClassData heroClassInfo = ClassData;
    if( heroClassInfo == null || heroClassInfo.Traits == null ) return result;
    
    HeroClassProgress heroClassProgress = ClassProgress;
    if( heroClassProgress == null ) return result;
    
    // Owned class traits are capped at the class's trait count, and champion trait indices are
    // counted from that cap.
    int totalTraitsOwned = UnityEngine.Mathf.Min(heroClassProgress.TraitsOwned, heroClassInfo.Traits.Length);
    int traitsOwned = TraitsOwnedIncludingChampionTraits;
    
    if( nTraitIndex < totalTraitsOwned )
      return heroClassInfo.Traits[ nTraitIndex ];

    if (bIncludeChampionTraits && nTraitIndex < traitsOwned)
    {
      // Example: 3 class traits owned and 2 champion traits. Index 3 maps to champion slot 0 and
      // index 4 to champion slot 1.
      int championTraitIndex = UnityEngine.Mathf.Min(nTraitIndex - totalTraitsOwned, HeroClassProgress.GetNumTraitsForChampionLevel(heroClassProgress.ChampionLevel));
      if (championTraitIndex >= 0)
      {
        if (heroClassProgress == null || heroClassProgress.ChampionTraits == null) return result;
        // ChampionTraits holds 1-based talent-tree choices; a value of 0 or less gives a negative
        // tree index and the empty result.
        int treeIndex = heroClassProgress.ChampionTraits[championTraitIndex] - 1;
        if (treeIndex < 0 || treeIndex >= heroClassInfo.TalentTrees.Length) return result;
        string unlockedTree = heroClassInfo.TalentTrees[treeIndex];
        TalentTree splitStats = GWGameState.Inst.WorldData.GetTalentTree(unlockedTree);
        // Champion slot n takes trait n of the chosen talent tree, and only if that tree has
        // enough traits.
        if (splitStats != null && splitStats.Traits != null && splitStats.Traits.Length > championTraitIndex)
        
        return splitStats.Traits[championTraitIndex];
      }
    }
    
    return result;
  }
  
  public override string GetTrait(int traitIndex)
  {
    return ( ClassData != null && ClassData.Traits != null && traitIndex >= 0 && traitIndex < ClassData.Traits.Length ) ? ClassData.Traits[ traitIndex ] : string.Empty;
  }

  public override bool CanAscend()
  {
    return false;
  }

  public override bool CanLevel()
  {
    if( IsMaxLevel() ) return false;

    var economyModel = GWGameState.Inst.EconomyModel;
    int level = GetHeroClassLevel();
    // Compares the user's souls with the cost of raising the class from its current level to the
    // next one.
    return UserData.Souls >= Hero.GetSoulsToLevelUp( economyModel.TroopLevelCost_Souls_Hero, level, level + 1 );
  }
  
  public override int GetTotalTraits()
  {
    // "none" is treated like an empty class code: the hero has no traits.
    if( !string.IsNullOrEmpty( ClassCode ) && ClassCode != "none" )
    {
      return GWGameState.Inst.WorldData.GetHeroClass( ClassCode ).Traits.Length;
    }
    
    return 0;
  }
  
  public override int GetMaxLevel()
  {
    return GWGameState.Inst.EconomyModel.MaxHeroClassLevel;
  }
  
  public override bool IsMaxLevel()
  {
    return GetHeroClassLevel() >= GetMaxLevel();
  }
  
  public override int GetHeroClassLevel()
  {
    // Without class progress, the class reports max level, so IsMaxLevel is true and CanLevel
    // returns false.
    return (ClassProgress != null) ? ClassProgress.Level : GWGameState.Inst.EconomyModel.MaxHeroClassLevel;
  }

  public int GetChampionClassLevel()
  {
    return (ClassProgress != null) ? ClassProgress.ChampionLevel : 0;
  }

  public int[] GetChampionClassTraits()
  {
    return (ClassProgress != null) ? ClassProgress.ChampionTraits : null;
  }
  
  public override Spell GetSpellOrWeaponOverride( int[] affixes=null )
  {
    // Without an override, or when the override id resolves to no weapon, control falls through to
    // Spell(affixes).
    if( WeaponOverride > 0 )
    {
      //If there is a weapon override, ignore troops weapon completely, spell and all
      Weapon weapon = GWGameState.Inst.WorldData.GetWeapon( WeaponOverride );
      if( weapon != null )
      {
        Spell spell = GWGameState.Inst.WorldData.GetSpell( weapon.SpellId );
        
        if( !GWGameState.Inst.IsArenaMode() )
        {
          // Same affix expansion as in Spell, applied to the override weapon instead of the team
          // weapon.
          int maxLevel = UserData.GetWeaponAffixLevel( weapon );
          if( maxLevel >= 0 )
          {
            var copySpell = spell.Copy();
            var steps = new List<SpellStep>( copySpell.SpellSteps );
            
            for( int l = 0; l <= maxLevel; l++ )
            {
              var affix = GWGameState.Inst.WorldData.GetSpell( weapon.Affixes[l] );
              if( affix != null && affix.SpellSteps != null ) steps.AddRange( affix.SpellSteps );
            }
            
            copySpell.SpellSteps = steps.ToArray();
            spell = copySpell;
          }
        }
        
        return spell.AddAffixes( affixes );
      }
    }
    
    return Spell( affixes );
  }

  protected override IEnumerator AscendAsync( int sacrificeCount, OrbType orbUsed=OrbType.None )
  {
    Dictionary<string,object> heroClassGainWinsArgs = new Dictionary<string,object>();
    heroClassGainWinsArgs.Add( "ClassCode", ClassCode );
    heroClassGainWinsArgs.Add( "OrbUsed", (int)orbUsed );
    // Sends the current count of the chosen orb type together with the class code.
    heroClassGainWinsArgs.Add( "OrbUsedCount", UserData.GetNumOrbs( orbUsed ) );

    yield return GWSimpleLoader.LoadAction( "hero_class_gain_wins", heroClassGainWinsArgs );
  }

  protected override IEnumerator LevelUpAsync( int targetLevel, int upgradeCost, OrbType orbUsed )
  {
    // Troop id 1 matches GetTroopId; the class code tells the request which class to train.
    yield return GWTrainTroopLoader.DoRequest( 1, targetLevel, upgradeCost, orbUsed, ClassCode );
  }

  protected override IEnumerator UnlockTraitAsync( int upgradeTraitIndex, OrbType orbUsed )
  {
    // Trait counts taken before and after the request decide which traits get an upgrade event.
    int startingTraitsOwned = TraitsOwned;

    Dictionary<string, object> troop = new Dictionary<string, object>();
    troop.Add( "ClassCode", ClassCode );
    troop.Add( "TraitToUpgrade", upgradeTraitIndex );
    troop.Add( "OrbUsed", orbUsed );
    troop.Add( "OrbUsedCount", UserData.GetNumOrbs( orbUsed ) );

    yield return GWSimpleLoader.LoadAction( "upgrade_trait", troop);

    int finishedTraitsOwned = TraitsOwned;

    string troopName = "Hero";
    string troopRarity = ((TroopRarity)UserData.GetRarityIndex()).ToString();
    int troopLevel = (ClassProgress != null) ? ClassProgress.Level : Level;
    
    KingdomData classKingdomData = KingdomDataMgr.Inst.GetKingdomData( ClassData.KingdomId );
    // One event is sent per newly owned trait, and the tier is 1-based. Example: going from 2
    // owned to 3 sends a single event with traitTier 3.
    for( int traitIdx = startingTraitsOwned; traitIdx < finishedTraitsOwned; ++traitIdx )
    {
      Port.GoWUtilities.SendEvent( "troopTraitUpgraded",
                        new Port.GenericObject( new object[] {
                        "troopName", troopName,
                        "troopRarity", troopRarity,
                        "troopLevel", troopLevel,
                        "traitName", GetTrait(traitIdx),
                        "traitTier", traitIdx + 1,
                        "totalKingdomPower", UserData.TotalKingdomPower,
                        "kingdomName", classKingdomData != null ? classKingdomData.ReferenceName : "none",
                        "kingdomPower", UserData.GetKingdomPower( classKingdomData ) } ),
                        false, true, false );
    }
  }
}
