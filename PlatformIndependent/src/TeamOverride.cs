/*
 * Replaces a team's four members with fixed ids, levels, rarity overrides and traits, and IsActive
 * controls whether the override is used. Fixup moves valid entries to the front and resets the
 * rest.
 */
using System.Collections.Generic;

public class TeamOverride
{
	public class Data
	{
		public int Id;
		public int Level;
		public int RarityOverride;
		public int Traits;
		public bool IsTreasureGnome;
		
		public Data()
		{
			Reset();
		}

		public Data(Data copy)
		{
			Copy(copy);
		}

		/// <summary>
		/// Id 0 means empty, and rarity -1 matches the no-override value Team.GetRarityOverride
		/// returns.
		/// </summary>
		public void Reset()
		{
			Id = 0;
			Level = 1;
			RarityOverride = -1;
			Traits = 0;
			IsTreasureGnome = false;
		}
		
		public void Copy(Data copy)
		{
			Id = copy.Id;
			Level = copy.Level;
			RarityOverride = copy.RarityOverride;
			Traits = copy.Traits;
			IsTreasureGnome = copy.IsTreasureGnome;
		}
		
		public override string ToString()
		{
			return string.Format("{0} - Level: {1}, Traits: {2}", Id, Level, Traits);
		}
	}
	
	public Data[] Troops = { new Data(), new Data(), new Data(), new Data() };
	
	public TeamOverride()
	{ }
	
	/// <summary>
	/// Copies values into this override's own four Data objects, then Fixup compacts them.
	/// </summary>
	public TeamOverride(TeamOverride copy)
	{
		IsActive = copy.IsActive;
		
		for (int i = 0; i < 4; i++)
		{
			Troops[i].Copy(copy.Troops[i]);
		}
		Fixup();
	}
	
	public bool IsActive { get; set; }
	
	/// <summary>
	/// Keeps, in order, each entry whose id resolves to a troop, or to a weapon when weapons are
	/// allowed, and resets the trailing slots. E.g. {invalid, troop A, weapon B, 0} becomes {A, B,
	/// empty, empty}. The kept entries are copied to a list first, so copying back in place can't
	/// overwrite an entry that hasn't moved yet.
	/// </summary>
	public void Fixup(bool allowWeapons = true)
	{
		var remainingTroops = new List<Data>();

		foreach (var t in Troops)
		{
			var weapon = t.Id >= GWDataConstants.Weapon_ID_Min && t.Id < GWTroopData.BASE_TROOP_ID ? GWGameState.Inst.WorldData.GetWeapon(t.Id) : null;
			var troop = t.Id >= GWTroopData.BASE_TROOP_ID ? GWGameState.Inst.WorldData.GetTroop(t.Id) : null;

			if ((allowWeapons && weapon != null) || troop != null)
				remainingTroops.Add(new Data(t));
		}
		
		for (int i = 0; i < remainingTroops.Count; i++)
		{
			Troops[i].Copy(remainingTroops[i]);
		}

		for (int i = remainingTroops.Count; i < 4; i++)
		{
			Troops[i].Reset();
		}
	}
}
