/*
 * Builds a per-source breakdown of a troop's or hero's attack, armor, health and magic.
 * InitialiseMenuData takes the troop progress from InitData, creates one TroopStatBonusesRow under
 * BonusRowsSizerParent for each source (base, level or class, ascension, events, team bonuses,
 * guild, kingdom, renown, and sentinels during guild wars), and collects each source's
 * TeamBonusData in a list. The sums of that list are compared with the troop's own stat methods,
 * and the total labels are coloured to show whether the breakdown accounts for the full value.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Mennu that displays the bonuses on a troop/hero
/// </summary>
public class TroopStatBonusesBreakdownMenu : GWMenu
{
	/// <summary>
	/// Data object for initializing this menu
	/// This mono class is pooled and cached, this class can't reference 
	/// gameObjects used in the scene before it is loaded and active, but 
	/// it can cache data.
	/// </summary>
	public class InitData : GWMenuData
	{
		/// <summary>
		/// Troop or hero progress whose stats are broken down; its runtime type decides which bonus
		/// rows are built.
		/// </summary>
		public GWTroopDataProgress Troop;
		public InitData(GWTroopDataProgress troopProgress)
		{
			Troop = troopProgress;
		}
    }
	public UILabel TotalAttack;
	public UILabel TotalArmor;
	public UILabel TotalLife;
	public UILabel TotalMagic;
	public GWSizer BonusRowsSizerParent;
	public TroopStatBonusesRow BonusesRowPrefab;
	
	/// <summary>
	/// Holds only the rows created from team bonuses; the other rows are not stored after they are
	/// created.
	/// </summary>
	TroopStatBonusesRow[] BonusRows;
	
	public override void InitialiseMenuData (GWMenuData menuData)
	{
		InitData data = menuData as InitData;
		if(data == null)
		{
			Debug.LogError("error with menu data passing into TroopStatBonusesBreakdownMenu");
			return;
		}
		
		// Every TeamBonusData added here counts toward the totals checked against the troop's real
		// stats.
		List<TeamBonusData> rows = new List<TeamBonusData>();
		
		GWTroopData baseData = data.Troop.TroopData;
		GWTroopDataProgress troopProg = data.Troop;
		// Null when the troop is not a GWHeroDataProgress, in which case the class code below
		// falls back to the user's most recent class.
		GWHeroDataProgress heroProg = data.Troop as GWHeroDataProgress;
		GWUserData userData = GWGameState.Inst.UserData;
		
		
		TeamBonusData bonus = null;
		// Heroes take their base stats from the user's profile, while regular troops use the
		// values from their troop data.
		if (data.Troop.IsHero)
		{
			// class base stats = User Attack and Health, user spell power, user attack
			bonus = new TeamBonusData(new []{
								userData.Attack,
								userData.MaxHealth,
								userData.Armor,
								userData.SpellPower
			});
		}
		else
		{
			bonus = new TeamBonusData(new []{
							baseData.Attack_Base,
			                  	  	baseData.Health_Base,
                                    baseData.Armor_Base,
                                    baseData.SpellPower_Base
			});
		}
		
		bonus.Name = "Base Stats";
		
		// Each row is named after its source, for example "Base Stats Row", and parented to the
		// sizer, which is refreshed once at the end.
		TroopStatBonusesRow row = BonusRowsSizerParent.gameObject.InstantiateChild(BonusesRowPrefab, string.Format("{0} Row", bonus.Name));
		row.SetData(bonus);
		
		rows.Add(bonus);
		
		int level = troopProg.GetLevel();
		int attackIncrease = 0;
		int armorIncrease = 0;
		int healthIncrease = 0;
		int spellPowerIncrease = 0;
		if (data.Troop.IsHero == false)
		{
			// Adds up the per-level increments for indices 0 to level-1, so level 3 sums entries
			// 0, 1 and 2. Each increase array needs at least level entries.
			for (int i = 0; i < level; i++)
			{
				attackIncrease += baseData.AttackIncrease[i];
				armorIncrease += baseData.ArmorIncrease[i];
				healthIncrease += baseData.HealthIncrease[i];
				spellPowerIncrease += baseData.SpellPowerIncrease[i];
			}
			
			bonus = new TeamBonusData(new []{
							  attackIncrease,
			                      healthIncrease,
			  						armorIncrease,
			  						spellPowerIncrease
			});
			
			bonus.Name = "Level Stats";
			
			row = BonusRowsSizerParent.gameObject.InstantiateChild(BonusesRowPrefab, string.Format("{0} Row", "Level stats"));
			row.SetData(bonus);
			rows.Add(bonus);
			
			int rarityStep = troopProg.CurrentRarity;
			attackIncrease = 0;
			armorIncrease = 0;
			healthIncrease = 0;
			spellPowerIncrease = 0;
			
			// Ascension adds no spell power, so spellPowerIncrease keeps the zero from the reset
			// above and the row shows +0 magic.
			for (int i = 0; i < rarityStep; i++)
			{
				attackIncrease += baseData.Ascension_Attack[i];
				armorIncrease += baseData.Ascension_Armor[i];
				healthIncrease += baseData.Ascension_Health[i];
			}
			
			bonus = new TeamBonusData(new []{
							  attackIncrease,
			                      healthIncrease,
			  						armorIncrease,
			  						spellPowerIncrease
			});
			
			bonus.Name = "Ascension Stats";
			
			row = BonusRowsSizerParent.gameObject.InstantiateChild(BonusesRowPrefab, string.Format("{0} Row", "Ascension stats"));
			row.SetData(bonus);
			rows.Add(bonus);
		}
		else
		{
			HeroClassProgress classProg = null;
			string classCode = (heroProg != null) ? heroProg.ClassCode : userData.RecentClass;
			HeroClassData heroClass = GWGameState.Inst.WorldData.GetHeroClass(classCode);
			if(!string.IsNullOrEmpty(classCode) && userData.ClassData.ContainsKey(classCode))
			{
				classProg = userData.ClassData[classCode];
			}
			
			if(heroClass != null)
			{
				TroopStatBonuses classBonuses = Hero.GetHeroClassStats(userData, heroClass.Code, heroProg.WeaponOverride, false);
				bonus = new TeamBonusData(new []{
								  classBonuses.Attack,
								  classBonuses.Health,
								  classBonuses.Armor,
								  classBonuses.SpellPower
				});
				bonus.Name = "Class Stats";
				
				row = BonusRowsSizerParent.gameObject.InstantiateChild(BonusesRowPrefab, string.Format("{0} Row", "Class stats"));
				row.SetData(bonus);
				rows.Add(bonus);
			}
		}
		
        List<EventData> eventBonuses = troopProg.EventBonuses;
		if (troopProg != null && troopProg.HasEventBonuses())
		{
			int[] totalEventBonuses;
			// The event share of each stat is the stat with events minus the stat without them;
			// TroopBonusProgress uses its Attack(false)-style overloads for the with-event value.
			TroopBonusProgress troopBonusProgress = troopProg as TroopBonusProgress;
			if (troopBonusProgress != null)
			{
				totalEventBonuses = new []{
								troopBonusProgress.Attack(false) - troopBonusProgress.GetAttackNoEvent(),
								troopBonusProgress.Health(false) - troopBonusProgress.GetHealthNoEvent(),
								troopBonusProgress.Armor(false) - troopBonusProgress.GetArmorNoEvent(),
								troopBonusProgress.SpellPower(false) - troopBonusProgress.GetSpellPowerNoEvent()
				};
			}
			else
			{
				totalEventBonuses = new []{
								troopProg.Attack() - troopProg.GetAttackNoEvent(),
								troopProg.Health() - troopProg.GetHealthNoEvent(),
								troopProg.Armor() - troopProg.GetArmorNoEvent(),
								troopProg.SpellPower() - troopProg.GetSpellPowerNoEvent()
				};
			}
			
			for(int i = 0; i < troopProg.EventBonuses.Count; i++)
			{
				EventData bonusData = troopProg.EventBonuses[i];
				int[] unitBonus = new int[totalEventBonuses.Length];
				// Every event except the last gets its floored share of the remaining total, and
				// the last takes whatever is left, so the event rows add up exactly to the event
				// total. For example, with a total of 30, two events at 10 and 20, and
				// EventBonusPercentage 30, the first gets floor(30*10/30)=10 and the second gets
				// the remaining 20.
				if(i < troopProg.EventBonuses.Count -1)
				{
					for(int j = 0; j < unitBonus.Length; j++)
					{
						unitBonus[j] = Mathf.FloorToInt(totalEventBonuses[j] * ((float)bonusData.Bonus / (float)troopProg.EventBonusPercentage));
						totalEventBonuses[j] -= unitBonus[j];
					}
				}
				else 
				{
					unitBonus = totalEventBonuses;
				}
					
				bonus = new TeamBonusData(new []{
								  unitBonus[0],
								  unitBonus[1],
								  unitBonus[2],
								  unitBonus[3]
				});
				bonus.Name = bonusData.NameLocalised;
				
				row = BonusRowsSizerParent.gameObject.InstantiateChild(BonusesRowPrefab, string.Format("{0} Row", "Event stats"));
				row.SetData(bonus);
				rows.Add(bonus);
			}
		}
		
		
		GWEconomyModel economy = GWGameState.Inst.EconomyModel;
		TroopBonusProgress troopBonus = data.Troop as TroopBonusProgress;
		HeroBonusProgress heroBonus = heroProg as HeroBonusProgress;
		// Team bonus rows come from the hero's or troop's Bonuses list, depending on IsHero; if
		// the cast fails, no team bonus rows are added.
		if (data.Troop.IsHero)
		{
			
			if (heroBonus != null)
			{
				BonusRows = new TroopStatBonusesRow[heroBonus.Bonuses.Count];
				for (int i = 0; i < BonusRows.Length; i++)
				{
					BonusRows[i] = BonusRowsSizerParent.gameObject.InstantiateChild(BonusesRowPrefab, string.Format("{0} Row", "Team Bonuses"));
					BonusRows[i].SetData(heroBonus.Bonuses[i].Data);
					rows.Add(heroBonus.Bonuses[i].Data);
				}
			}
		}
		else
		{
			if (troopBonus != null)
			{
				BonusRows = new TroopStatBonusesRow[troopBonus.Bonuses.Count];
				for (int i = 0; i < BonusRows.Length; i++)
				{
					BonusRows[i] = BonusRowsSizerParent.gameObject.InstantiateChild(BonusesRowPrefab, string.Format("{0} Row", "Team Bonuses"));
					BonusRows[i].SetData(troopBonus.Bonuses[i].Data);
					rows.Add(troopBonus.Bonuses[i].Data);
				}
			}
		}
		
		// Guild, kingdom and renown bonuses come from the user's profile and are added for heroes
		// and troops alike.
		bonus = new TeamBonusData(new []{
						userData.GuildTroopAttackBonus,
						userData.GuildTroopHealthBonus,
						userData.GuildTroopArmorBonus,
						userData.GuildTroopMagicBonus
		});
		bonus.Name = "Guild Statue Bonuses";
		
		row = BonusRowsSizerParent.gameObject.InstantiateChild(BonusesRowPrefab, string.Format("{0} Row", "Guild Bonuses"));
		row.SetData(bonus);
		rows.Add(bonus);
		
		bonus = new TeamBonusData(new []{
						userData.TroopAttackBonus,
						userData.TroopHealthBonus,
						userData.TroopArmorBonus,
						userData.TroopMagicBonus
		});
		bonus.Name = "Kingdom Bonuses";
		
		row = BonusRowsSizerParent.gameObject.InstantiateChild(BonusesRowPrefab, string.Format("{0} Row", "Kingdom Bonuses"));
		row.SetData(bonus);
		rows.Add(bonus);
		
		bonus = new TeamBonusData(new []{
						userData.RenownTroopAttackBonus,
						userData.RenownTroopHealthBonus,
						userData.RenownTroopArmorBonus,
						userData.RenownTroopMagicBonus
		});
		bonus.Name = "Renown Bonuses";
		
		row = BonusRowsSizerParent.gameObject.InstantiateChild(BonusesRowPrefab, string.Format("{0} Row", "Renown Bonuses"));
		row.SetData(bonus);
		rows.Add(bonus);
		
		if (GWGameState.Inst.BattleMode == GWGameState.BattleModes.PvP && GWGameState.Inst.IsGuildWar)
		{
			GuildWarsDataClass guildWarsData = GWGameState.Inst.GuildWarsData;
			int[] sentinelBonuses = new []
			{
				0,0,0,0
			};
			
			for (int i = 0; i < sentinelBonuses.Length; i++)
			{
				// A sentinel at level L contributes BonusAmount[L-1], so level 2 reads index 1;
				// level 0 contributes nothing.
				sentinelBonuses[i] = 
					guildWarsData.UserGuildWarsSentinelLevels[i] > 0 ? 
					economy.GuildWarsSentinels[i].BonusAmount[guildWarsData.UserGuildWarsSentinelLevels[i] - 1] : 0;
			}
			
			bonus = new TeamBonusData(new []{
							sentinelBonuses[0],
							sentinelBonuses[1],
							sentinelBonuses[2],
							sentinelBonuses[3]
			});
			bonus.Name = "My Sentinels";
			
			row = BonusRowsSizerParent.gameObject.InstantiateChild(BonusesRowPrefab, string.Format("{0} Row", "My Sentinel Bonuses"));
			row.SetData(bonus);
		}
		
		int totalAttack = 0;
		int totalArmor = 0;
		int totalLife = 0;
		int totalMagic = 0;
		
		foreach (TeamBonusData bonusData in rows)
		{
			totalAttack += bonusData.Attack;
			totalLife += bonusData.Health;
			totalArmor += bonusData.Armor;
			totalMagic += bonusData.SpellPower;
		}
		
		// Each total is checked against the troop's actual stat to see whether the listed sources
		// explain all of it.
		bool attackCorrect = totalAttack == data.Troop.Attack();
		bool armorCorrect = totalArmor == data.Troop.Armor();
		bool healthCorrect = totalLife == data.Troop.Health();
		bool magicCorrect = totalMagic == data.Troop.SpellPower();
		
		// A match shows "+total" in green with the number localized. A mismatch shows the
		// shortfall and then the raw sum in red; for example, a sum of 95 against an actual 100
		// reads "(-5) 95".
		TotalAttack.text = (attackCorrect ? string.Format("+{0}", HelperFunctions.LocalizeInt(totalAttack)) : string.Format("(-{1}) {0}", totalAttack, data.Troop.Attack() - totalAttack));
		TotalArmor.text =  (armorCorrect ? string.Format("+{0}", HelperFunctions.LocalizeInt(totalArmor)) : string.Format("(-{1}) {0}", totalArmor, data.Troop.Armor() - totalArmor));
		TotalLife.text =   (healthCorrect ? string.Format("+{0}", HelperFunctions.LocalizeInt(totalLife)) : string.Format("(-{1}) {0}", totalLife, data.Troop.Health() - totalLife));
		TotalMagic.text =  (magicCorrect ? string.Format("+{0}", HelperFunctions.LocalizeInt(totalMagic)) : string.Format("(-{1}) {0}", totalMagic, data.Troop.SpellPower() - totalMagic));
		
		TotalAttack.color = attackCorrect ? Color.green : Color.red;
		TotalArmor.color = armorCorrect ? Color.green : Color.red;
		TotalLife.color = healthCorrect ? Color.green : Color.red;
		TotalMagic.color = magicCorrect ? Color.green : Color.red;
		
		BonusRowsSizerParent.ForceRefresh();
	}
}
