/*
 * Wraps a troop's progress with a list of team bonuses, so its attack, health, armor and spell
 * power include each bonus's Data amount. The overrides with no parameter always apply the
 * bonuses; passing false returns the base value.
 */
using System.Collections.Generic;

public class TroopBonusProgress : GWTroopDataProgress
{
	public TroopBonusProgress() {}

	/// <summary>
	/// Copies the listed progress fields from source and keeps Bonuses by reference; Bonuses must
	/// be non-null whenever bonuses are applied.
	/// </summary>
	public TroopBonusProgress(GWTroopDataProgress source, List<TeamBonus> bonuses)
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
		BelongsToLocalPlayer = source.BelongsToLocalPlayer;
		IsPvP = source.IsPvP;
	}

	#region Accessors

	public List<TeamBonus> Bonuses { get; set; }

	public override int Attack()
	{
		return Attack(true);
	}

	public int Attack(bool applyBonuses)
	{
		int attack = base.Attack();

		if (applyBonuses)
		{
			// Bonuses without Data add nothing, e.g. base attack 10 with bonus attacks 2 and 3
			// gives 15.
			foreach (var bonus in Bonuses)
			{
				if (bonus.Data == null) continue;

				attack += bonus.Data.Attack;
			}
		}

		return attack;
	}

	public override int Health()
	{
		return Health(true);
	}

	public int Health(bool applyBonuses)
	{
		int health = base.Health();

		if (applyBonuses)
		{
			foreach (var bonus in Bonuses)
			{
				if (bonus.Data == null) continue;

				health += bonus.Data.Health;
			}
		}

		return health;
	}

	public override int Armor()
	{
		return Armor(true);
	}

	public int Armor(bool applyBonuses)
	{
		int armor = base.Armor();

		if (applyBonuses)
		{
			foreach (var bonus in Bonuses)
			{
				if (bonus.Data == null) continue;

				armor += bonus.Data.Armor;
			}
		}

		return armor;
	}

	public override int SpellPower()
	{
		return SpellPower(true);
	}

	public int SpellPower(bool applyBonuses)
	{
		int spellPower = base.SpellPower();

		if (applyBonuses)
		{
			foreach (var bonus in Bonuses)
			{
				if (bonus.Data == null) continue;

				spellPower += bonus.Data.SpellPower;
			}
		}

		return spellPower;
	}
	#endregion
}
