/*
 * Wraps a hero's progress with a list of team bonuses and adds each bonus's attack, health, armor
 * and spell power on top of the base stats. The parameterless overrides always apply bonuses,
 * while the bool overloads let callers ask for base values only.
 */
using System.Collections.Generic;

public class HeroBonusProgress : GWHeroDataProgress
{
	public HeroBonusProgress() : base( false, string.Empty )
	{}

	/// <summary>
	/// Values are read from the source once, here. The source's ClassCode is stored as
	/// ClassCodeOverride.
	/// </summary>
	public HeroBonusProgress( GWHeroDataProgress source, List<TeamBonus> bonuses ) : base( false, string.Empty )
	{
		Bonuses = bonuses;
		Level = source.Level;
		Limit = source.Limit;
		CurrentRarity = source.CurrentRarity;
		FusionCards = source.FusionCards;
		TraitsOwned = source.TraitsOwned;
		TroopId = source.TroopId;
		Amount = source.Amount;
		TroopData = source.TroopData;
		WeaponOverride = source.WeaponOverride;
		BelongsToLocalPlayer = source.BelongsToLocalPlayer;
		IsPvP = source.IsPvP;
		ClassCodeOverride = source.ClassCode;
		OtherUserData = source.OtherUserData;
	}


	/// <summary>
	/// The parameterless constructor leaves this null, so it must be set before any stat is read
	/// with bonuses applied.
	/// </summary>
	public List<TeamBonus> Bonuses { get; set; }

	public override int Attack()
	{
		return Attack( true );
	}
	/// <summary>
	/// Bonuses whose Data is null are skipped, and the same pattern repeats for health, armor and
	/// spell power.
	/// </summary>
	public int Attack( bool applyBonuses )
	{
		int baseAttack = base.Attack();

		if ( applyBonuses )
			foreach ( TeamBonus bonus in Bonuses )
			{
				if ( bonus.Data == null )
					continue;
				baseAttack += bonus.Data.Attack;
			}

		return baseAttack;
	}

	public override int Health( )
	{
		return Health( true );
	}
	public int Health(  bool applyBonuses )
	{
		int baseHealth = base.Health();
		if ( applyBonuses )
		foreach ( TeamBonus bonus in Bonuses )
		{
			if ( bonus.Data == null )
				continue;
			baseHealth += bonus.Data.Health;
		}
		return baseHealth;
	}

	public override int Armor()
	{
		return Armor( true );
	}
	public int Armor(  bool applyBonuses )
	{
		int baseArmor = base.Armor();
		if ( applyBonuses )
			foreach ( TeamBonus bonus in Bonuses )
			{
				if ( bonus.Data == null )
					continue;
				baseArmor += bonus.Data.Armor;
			}
		return baseArmor;
	}

	public override int SpellPower()
	{
		return SpellPower( true );
	}
	public int SpellPower(  bool applyBonuses )
	{
		int baseMagic = base.SpellPower();
		if ( applyBonuses )
			foreach ( TeamBonus bonus in Bonuses )
			{
				if ( bonus.Data == null )
					continue;
				baseMagic += bonus.Data.SpellPower;
			}
		return baseMagic;
	}
}
