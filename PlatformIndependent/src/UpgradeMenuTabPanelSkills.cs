/*
 * Builds the skills tab of the upgrade menu as four stat cards: attack, armor, spell power and
 * health. Each card shows a total in its title and, below it, breakdown lines that explain where
 * the total comes from. RefreshData takes either a hero-class path or a troop path. Both paths
 * call Stats.UpdateValues on every card, which rebuilds the card's ReasonValues list from the
 * positive components and then calls ShowReasonValues to match a pool of UILabel clones to that
 * list. The hero-class path then appends extra reasons straight into ReasonValues and calls
 * ShowReasonValues again, so it relies on UpdateValues having created the list first.
 */
using System.Collections.Generic;

using UnityEngine;

public class UpgradeMenuTabPanelSkills : UpgradeMenuTabPanel {

	/// <summary>
	/// One stat card. It is serializable so its labels, sizer and textures can be assigned in the
	/// Unity inspector on the panel.
	/// </summary>
	[System.Serializable]
	public class Stats {
		public UILabel Title;
		public GWSizer BreakdownSizerParent;
		public UITexture StatBackground;

		public UITexture Background;
		public string BackgroundFileBase;

		/// <summary>
		/// The value labels of the breakdown. Lazy set in ShowReasonValues().
		/// </summary>
		private UILabel[] Values;

		/// <summary>
		/// Constructor for stat, sets the value list to null to be set 
		/// up in UpdateValues() when values should be known.
		/// </summary>
		public Stats() { ReasonValues = null; }

		/// <summary>
		/// Breakdown lines in display order. The list is null until the first UpdateValues, and
		/// ShowReasonValues reads its Count, so that call must come first.
		/// </summary>
		public List<StatReasons> ReasonValues { get; set; }
		public int ReasonValueIndex { get; set; }
		public int ReasonIndex { get; set; }
		public bool AnimationStarted { get; set; }

		/// <summary>
		/// Initialize this stat card data to the specific stat.
		/// </summary>
		public void Init(float xOffset = 0.5f, float yOffset = 0.5f) {
			// The stat circle always comes from the big mastery-card atlas in the current
			// asset-quality folder. The offsets only go to the background texture.
			StatBackground.SetTextureName(
				string.Format("Graphics/{0}/MasteryCards.png", GWAssetManager.ASSETS_QUALITY),
				"spell_mastery_circle_big");

			string backgroundPath = HelperFunctions.GetBackgroundTextureFilePath(BackgroundFileBase);
			HelperFunctions.SetTextureAndOffset(Background, backgroundPath, BackgroundFileBase, xOffset, yOffset);
		}
		
		/// <summary>
		/// Call this if you need to change the values of the stat breakdown for some reason.
		/// </summary>
		public void UpdateValues(string statTitle, int value, int baseAmount, int levelAmount, int kingdomAmount, int ascensionAmount, int guildBonus, int renownBonus, bool hasEventBonus, UILabel breakdownValuePrefab) {
			// Update the title of the stat.
			this.Title.text = string.Format("{0} {1}", HelperFunctions.LocalizeInt(value), LocalizationMgr.GetText(statTitle));
			
			// The existing list is cleared rather than replaced, so any code holding the same list
			// instance sees the new lines.
			if (ReasonValues == null) {
				ReasonValues = new List<StatReasons>();
			} else {
				ReasonValues.Clear();
			}

			// Only positive components add a line, and zero or negative ones are left out, so the
			// list can end up empty.
			if (baseAmount > 0) {
				ReasonValues.Add(new StatReasons(LocalizationMgr.GetText("[BASE_STAT]", baseAmount)));
			}
			if (levelAmount > 0) {
				ReasonValues.Add(new StatReasons(LocalizationMgr.GetText("[LEVEL_STAT]", levelAmount)));
			}
			if (kingdomAmount > 0) {
				ReasonValues.Add(new StatReasons(LocalizationMgr.GetText("[KINGDOM_STAT]", kingdomAmount)));
			}
			if (ascensionAmount > 0) {
				ReasonValues.Add(new StatReasons(LocalizationMgr.GetText("[FUSION_STAT]", ascensionAmount)));
			}

			GWUserData userData = GWGameState.Inst.UserData;
			// The guild bonus counts only when user data exists and the user is in a guild.
			// Otherwise it is zeroed, which matters for the event-bonus subtraction below.
			if (userData != null && userData.IsInGuild && guildBonus > 0) {
				ReasonValues.Add(new StatReasons(LocalizationMgr.GetText("[GUILD_BONUS_STAT]", guildBonus)));
			} else {
				guildBonus = 0;
			}

			if (renownBonus > 0) {
				ReasonValues.Add(new StatReasons(LocalizationMgr.GetText("[RENOWN_STAT]", renownBonus)));
			}

			if (hasEventBonus) {
				// The event bonus is whatever part of the total the listed components don't
				// explain, clamped at zero. For example, value 120 with base 50, level 40 and
				// kingdom 10 gives an event line of 20. A guild amount zeroed above is counted in
				// this remainder.
				int eventBonus = Mathf.Max(value - (baseAmount + levelAmount + kingdomAmount + ascensionAmount + guildBonus + renownBonus), 0);
				if (eventBonus != 0) {
					ReasonValues.Add(new StatReasons(LocalizationMgr.GetText("[EVENT_BONUS_STAT]", eventBonus)));
				}
			}

			// Update breakdown UI.
			ShowReasonValues(breakdownValuePrefab);
		}
		
		/// <summary>
		/// Matches the label pool to ReasonValues. If the count is the same, the existing labels
		/// are reused and only their text and colour are rewritten. If the count changed, every
		/// label is destroyed and the pool is rebuilt.
		/// </summary>
		public void ShowReasonValues(UILabel breakdownValuePrefab) {
			if ((Values != null) && (Values.Length != ReasonValues.Count)) {
				for (int i = 0; i < Values.Length; i++) {
					// The label is detached before Destroy because Unity defers destruction to the
					// end of the frame. Without this, the sizer refresh below would still see the
					// dying labels as children.
					Values[i].transform.parent = null;
					Object.Destroy(Values[i].gameObject);
				}
				Values = null;
				BreakdownSizerParent.ClearSizingList();
			}

			if (Values == null) {
				Values = new UILabel[ReasonValues.Count];
			}
			
			for (int i = 0; i < ReasonValues.Count; i++) {
				// Empty slots, whether from a fresh array or a rebuild, are filled by cloning the
				// prefab.
				if (Values[i] == null) {
					Values[i] = CreateNewValueEntry(breakdownValuePrefab);
				}

				Values[i].text = ReasonValues[i].Reason;
				// Bright lines are drawn white and the rest grey. In this code only the hero
				// weapon-colour reason is bright.
				Values[i].color = ReasonValues[i].BrightenString ? Color.white : Color.grey;
			}

			// The sizer re-lays out the breakdown after labels were added, removed or changed
			// text.
			BreakdownSizerParent.ForceRefresh();
		}
		
		private UILabel CreateNewValueEntry(UILabel newValueEntryPrefab) {
			UILabel newEntry = Object.Instantiate(newValueEntryPrefab);
			// SetParent keeps the world transform by default, so the local scale is reset to one
			// afterwards.
			newEntry.transform.SetParent(this.BreakdownSizerParent.transform);
			newEntry.transform.localScale = Vector3.one;

			return newEntry;
		}
		
		/// <summary>
		/// Detect if breakdown values are active.
		/// </summary>
		private bool IsActive() {
			for (int i = 0; i < Values.Length; i++) {
				if (Values[i].gameObject.activeInHierarchy) {
					return true;
				}
			}
			return false;
		}
	}

	public Stats Attack;
	public Stats Armor;
	public Stats SpellPower;
	public Stats Health;

	// The reusable breakdown label prefab.
	public UILabel BreakdownValuePrefab;

	/// <summary>
	/// Initializes the panel and its stat cards.
	/// </summary>
	/// <param name="parent">The parent menu element.</param>
	public override void Init(GWMenuElement parent) {
		base.Init(parent);

		Attack.Init();
		Armor.Init();
		SpellPower.Init();
		Health.Init();
	}

	public override void RefreshData() {
		if (IsHeroClass) {
			RefreshDataHeroClass();
		} else {
			RefreshDataTroop();
		}
	}

	/// <summary>
	/// Splits a hero class's totals into level, resonance, weapon-colour and augment parts.
	/// </summary>
	private void RefreshDataHeroClass() {
		GWUserData userData = GWGameState.Inst.UserData;
		// Get the base stat bonuses from the hero.
		// Total Bonus = Level Bonus + Augment Bonus + Resonance Bonus
		TroopStatBonuses totalBonuses = userData.GetHeroStatsAs(ClassData.Code, -1);

		// Level Bonus = Resonance Bonus + Level Bonus - Resonance Bonus
		TroopStatBonuses levelBonuses = userData.GetHeroStatsAs(ClassData.Code, 1);

		TroopStatBonuses activeAugmentBonus = ClassData.GetActiveAugmentBonuses(ClassProgress);

		// Totam Bonus = Resonance(Level Bonus + Weapon Bonus) + Level Bonus - Resonance Bonus
		TroopStatBonuses resonanceBonuses = totalBonuses - levelBonuses;

		int weaponMagicBonus = ClassData.GetWeaponMagicBonus(ClassProgress.Level, true);

		// The augment bonus and the weapon magic bonus are removed from the level part so they can
		// be listed as separate reasons instead of being counted twice.
		levelBonuses -= activeAugmentBonus;
		levelBonuses.SpellPower -= weaponMagicBonus;

		// The subtraction can go negative. For example, level spell power 10 minus augment 3 minus
		// weapon 8 gives -1, which is clamped to 0.
		levelBonuses.SpellPower = Mathf.Max(0, levelBonuses.SpellPower);
		resonanceBonuses.SpellPower = Mathf.Max(0, resonanceBonuses.SpellPower);

		// Level and resonance go into the levelAmount and kingdomAmount slots of UpdateValues.
		// Base, fusion, guild and renown are passed as 0 and the event bonus is off.
		Attack.UpdateValues("[ATTACK]", totalBonuses.Attack, 0, levelBonuses.Attack, resonanceBonuses.Attack, 0, 0, 0, false, BreakdownValuePrefab);
		Armor.UpdateValues("[ARMOR]", totalBonuses.Armor, 0, levelBonuses.Armor, resonanceBonuses.Armor, 0, 0, 0, false, BreakdownValuePrefab);
		SpellPower.UpdateValues("[MAGIC]", totalBonuses.SpellPower, 0, levelBonuses.SpellPower, resonanceBonuses.SpellPower, 0, 0, 0, false, BreakdownValuePrefab);
		Health.UpdateValues("[LIFE]", totalBonuses.Health, 0, levelBonuses.Health, resonanceBonuses.Health, 0, 0, 0, false, BreakdownValuePrefab);

		// Resonance bonus reasons.
		int weaponColorMagicIndex = 0;
		// The weapon colour picks an index that is used both as a GemColor and in the MAGIC_BONUS
		// localization key. Brown and orange share index 5, and any other colour stays at 0.
		switch (ClassData.BonusWeapon) {
			case "blue":
				weaponColorMagicIndex = 0;
				break;
			case "green":
				weaponColorMagicIndex = 1;
				break;
			case "red":
				weaponColorMagicIndex = 2;
				break;
			case "yellow":
				weaponColorMagicIndex = 3;
				break;
			case "purple":
				weaponColorMagicIndex = 4;
				break;
            case "brown":
			case "orange":
				weaponColorMagicIndex = 5;
				break;
		}

		// For example, a green weapon with a bonus of 8 gives "+8" followed by the [MAGIC_BONUS_1]
		// text, coloured with GemColor 1.
		string weaponColorMagicReason = HelperFunctions.ColourString((GemColor)weaponColorMagicIndex,
			string.Format("{0} {1}",
				string.Format("+{0}", weaponMagicBonus),
				LocalizationMgr.GetText("[MAGIC_BONUS_" + weaponColorMagicIndex + "]"))
			);

		// This line is always added and is the only one drawn white.
		SpellPower.ReasonValues.Add(new StatReasons(weaponColorMagicReason, true));

		// Augment bonus reasons.
		if (activeAugmentBonus.SpellPower > 0) {
			SpellPower.ReasonValues.Add(new StatReasons(LocalizationMgr.GetText("[AUGMENT_BONUS_STAT]", activeAugmentBonus.SpellPower, LocalizationMgr.GetText(ClassData.GetAugmentName("Mana")))));
		}
		if (activeAugmentBonus.Health > 0) {
			Health.ReasonValues.Add(new StatReasons(LocalizationMgr.GetText("[AUGMENT_BONUS_STAT]", activeAugmentBonus.Health, LocalizationMgr.GetText(ClassData.GetAugmentName("Life")))));
		}
		if (activeAugmentBonus.Attack > 0) {
			Attack.ReasonValues.Add(new StatReasons(LocalizationMgr.GetText("[AUGMENT_BONUS_STAT]", activeAugmentBonus.Attack, LocalizationMgr.GetText(ClassData.GetAugmentName("Attack")))));
		}
		if (activeAugmentBonus.Armor > 0) {
			Armor.ReasonValues.Add(new StatReasons(LocalizationMgr.GetText("[AUGMENT_BONUS_STAT]", activeAugmentBonus.Armor, LocalizationMgr.GetText(ClassData.GetAugmentName("Armor")))));
		}

		// The lines appended after UpdateValues are shown only through this second pass. It
		// rebuilds the labels of any card whose count changed.
		Attack.ShowReasonValues(BreakdownValuePrefab);
		Armor.ShowReasonValues(BreakdownValuePrefab);
		SpellPower.ShowReasonValues(BreakdownValuePrefab);
		Health.ShowReasonValues(BreakdownValuePrefab);
	}

	/// <summary>
	/// Fills the cards for a regular troop. The user's troop bonuses go into the kingdom slot and
	/// the rarity bonuses go into the ascension slot, and the event bonus is derived from each
	/// Troop total.
	/// </summary>
	private void RefreshDataTroop() {
		GWUserData userData = GWGameState.Inst.UserData;
		TroopStatBonuses rarityBonuses = Troop.RarityBonuses;
		TroopStatBonuses levelBonuses = Hero.GetLevelUpBonus(Troop.TroopData, 0, Troop.Level);
		
		Attack.UpdateValues("[ATTACK]", Troop.Attack(), Troop.TroopData.Attack_Base, levelBonuses.Attack, userData.TroopAttackBonus, rarityBonuses.Attack, userData.GuildTroopAttackBonus, userData.RenownTroopAttackBonus, Troop.HasEventBonuses(), BreakdownValuePrefab);
		Armor.UpdateValues("[ARMOR]", Troop.Armor(), Troop.TroopData.Armor_Base, levelBonuses.Armor, userData.TroopArmorBonus, rarityBonuses.Armor, userData.GuildTroopArmorBonus, userData.RenownTroopArmorBonus, Troop.HasEventBonuses(), BreakdownValuePrefab);
		SpellPower.UpdateValues("[MAGIC]", Troop.SpellPower(), Troop.TroopData.SpellPower_Base, levelBonuses.SpellPower, userData.TroopMagicBonus, rarityBonuses.SpellPower, userData.GuildTroopMagicBonus, userData.RenownTroopMagicBonus, Troop.HasEventBonuses(), BreakdownValuePrefab);
		Health.UpdateValues("[LIFE]", Troop.Health(), Troop.TroopData.Health_Base, levelBonuses.Health, userData.TroopHealthBonus, rarityBonuses.Health, userData.GuildTroopHealthBonus, userData.RenownTroopHealthBonus, Troop.HasEventBonuses(), BreakdownValuePrefab);
	}

	/// <summary>
	/// One breakdown line: its text plus a flag that draws it white instead of grey.
	/// </summary>
	public class StatReasons {
		public string Reason;
		public bool BrightenString;

		public StatReasons(string reason) {
			this.BrightenString = false;
			this.Reason = reason;
		}

		public StatReasons(string reason, bool brightenString) {
			this.BrightenString = brightenString;
			this.Reason = reason;
		}
	}
}
