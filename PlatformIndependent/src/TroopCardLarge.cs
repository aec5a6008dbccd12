/*
 * Builds the large troop-card views: a shared base and three subclasses for spell, trait and troop
 * faces. InitCard calls the base InitCard and then InitCommon, stops for null cards, sends heroes
 * to InitHero, and otherwise refreshes quantity and spell power. Each subclass calls the base
 * first and then fills its own labels, so its values overwrite the shared ones. Dragging adds up
 * pointer deltas since OnDragStart. Past a threshold, a mostly horizontal drag spawns a
 * TeamListTroop; any other drag is handed to ParentDragNotifier.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Dalnorex;

public class TroopCardLarge : TroopCard
{
	public GameObject IconGroup;
	public GameObject QuantityLocator;
	public UISprite UnownedOverlay;
	public TeamListTroop TeamListTroopPrefab;
	public GameObject ParentDragNotifier;

	/// <summary>
	/// Created on the first UpdateQuantity call that gets past its guard, then reused for later
	/// updates.
	/// </summary>
	protected QuantityContainer quantityContainer;
	/// <summary>
	/// Running sum of drag deltas since the last OnDragStart.
	/// </summary>
	protected Vector2 scrollAmounts = Vector2.zero;

	public override Rect TroopImageUV { get { return new Rect(0, 0.3408203f, 0.8964844f, 0.6591797f); } }
	public override float AvatarClipTorsoPct { get { return 1.0f; } }
	public override float AvatarClipBlankPct { get { return 1.0f; } }

	public override void InitHeroWeapon(GWMenu parentMenu, int weaponId)
	{
		base.InitHeroWeapon(parentMenu, weaponId);
		// Shows the cost as a localized integer; TroopCardLargeSpell later overwrites it with
		// plain ToString.
		if (WeaponManaValue != null) { WeaponManaValue.TextId(HelperFunctions.LocalizeInt(GetSpell().Cost)); }
	}

	protected override void InitCard()
	{
		base.InitCard();
		InitCommon();

		// Null cards stop after the shared init. Heroes go to InitHero, so they skip the
		// Quantity-based update below.
		if (IsNull) { return; }
		if (IsHero) { InitHero(); return; }
		UpdateQuantity();

		if (SpellPowerValue != null) { SpellPowerValue.TextId(HelperFunctions.LocalizeInt(SpellPowerCurrent)); }
		if (HeroSpellPowerValue != null) { HeroSpellPowerValue.TextId(HelperFunctions.LocalizeInt(SpellPowerCurrent)); }
	}

	protected override void InitHero()
	{
		base.InitHero();

		// Heroes always show a quantity of 1, whatever Quantity holds.
		UpdateQuantity(1);
		if (SpellPowerValue != null) { SpellPowerValue.TextId(HelperFunctions.LocalizeInt(SpellPowerCurrent)); }
		if (HeroSpellPowerValue != null) { HeroSpellPowerValue.TextId(HelperFunctions.LocalizeInt(SpellPowerCurrent)); }
	}

	protected override void InitCommon()
	{
		base.InitCommon();
		// Every init clears the parent link. It has to be assigned again after init, or vertical
		// drags and scrolls have nowhere to go.
		ParentDragNotifier = null;
	}

	public virtual void UpdateQuantity()
	{
		UpdateQuantity(Quantity);
	}

	public virtual void UpdateQuantity(int quantity)
	{
		// With no locator or ShowQuantity false, nothing happens and no container is created.
		if (QuantityLocator == null || !ShowQuantity) { return; }

		if (quantityContainer == null)
		{
			quantityContainer = TroopCardMgr.InitialiseQuantityContainer(QuantityLocator);
		}

		quantityContainer.UpdateQuantity(quantity);
	}

	public override void SetUnownedOverlayActive(bool active)
	{
		if (UnownedOverlay != null)
		{
			UnownedOverlay.gameObject.SetActive(active);
		}
		base.SetUnownedOverlayActive(active);
	}

	public void SetStatsVisible(bool visible)
	{
		if (IconGroup != null)
		{
			IconGroup.SetActive(visible);
		}
	}

	protected virtual void OnDragStart()
	{
		// Resetting here makes the threshold in OnDrag measure only the current gesture.
		scrollAmounts = Vector2.zero;
	}

	protected override void OnDrag(Vector2 delta)
	{
		scrollAmounts += delta;
		// sqrMagnitude 50 is about 7.07 pixels of total travel; for example, deltas summing to
		// (5,5) give 25+25=50 and trigger.
		if (scrollAmounts.sqrMagnitude >= 50f)
		{
			// Horizontal means |x| > |y|/1.75, which covers up to about 60° from horizontal. For
			// (6,4): 6 > 2.29, so a team-list object is made. For (2,7): 2 > 4 fails, so the
			// parent takes the drag.
			if (Mathf.Abs(scrollAmounts.x) > Mathf.Abs(scrollAmounts.y / 1.75f))
			{
				CreateTeamListDragObject();
			}
			else if (ParentDragNotifier != null)
			{
				// Reassigning the touch's dragged object hands the rest of the gesture to the
				// parent. OnDragStart then lets the parent start its own drag handling.
				UICamera.currentTouch.dragged = ParentDragNotifier;
				ParentDragNotifier.BroadcastMessage("OnDragStart");
			}
		}
	}

	protected virtual void OnScroll(float delta)
	{
		if (ParentDragNotifier != null)
		{
			// Scroll-wheel input goes to the same parent that receives vertical drags.
			ParentDragNotifier.SendMessage("OnScroll", delta);
		}
	}

	void CreateTeamListDragObject()
	{
		// No drag object is made without a prefab or when none of this troop is held.
		if (TeamListTroopPrefab == null || Quantity <= 0) { return; }
		TroopCollectionMenu menu = Parent as TroopCollectionMenu;
		// Unity's bool conversion also treats a destroyed menu as false.
		if (!menu || !menu.isActiveAndEnabled) { return; }
		TeamList teamList = menu.TeamListObject.GetComponentInChildren<TeamList>();
		if (!teamList.TeamIsSelected) { return; }
		// During the tutorial the object is placed under this card's parent instead of the team
		// list's troop group.
		GameObject root = menu.IsShowingTutorial ? transform.parent.gameObject : teamList.TroopsGroup.gameObject;
		var child = root.InstantiateChild(TeamListTroopPrefab);
		if (child != null)
		{
			SoundManager.Inst.PlayByPath("Sounds/FX/Tick");
            // Converts the mouse position into root's local space so the new object appears under
            // the pointer.
            child.transform.localPosition = UICamera.currentCamera.ScreenPointToLocalPoint(Input.mousePosition, root.transform);
			// Heroes are identified by their weapon override id, other cards by troop id.
			child.Init(teamList, IsHero ? WeaponOverride.Id : TroopData.Id, initialImageAlpha: 100, resetTransform : false, 0);
			// Making the new object the dragged target, then sending OnPress and OnDragStart,
			// makes it behave as if the press had started on it.
			UICamera.currentTouch.dragged = child.gameObject;
			child.BroadcastMessage("OnPress", true);
			child.BroadcastMessage("OnDragStart");
		}
	}

}

public class TroopCardLargeSpell : TroopCardLarge
{
	public UISprite WeaponManaIcon;
	public UISprite UpgradeIcon;
	public GameObject WeaponInfoGroup;
	public UILabel WeaponKingdom;
	public UILabel WeaponType;
	public UILabel SpellName;
	public UILabel SpellDescription;
	public UILabel AffixLabel;
	public GameObject AffixGroup;

	/// <summary>
	/// Set only in InitHeroWeapon, true when the parent menu is a TroopCollectionMenu. The value
	/// stays for later InitCard and InitHero runs.
	/// </summary>
	bool ShowWeaponManaIcon = false;

	public override void InitHeroWeapon(GWMenu parentMenu, int weaponId)
	{
		ShowWeaponManaIcon = parentMenu as TroopCollectionMenu != null;
		base.InitHeroWeapon(parentMenu, weaponId);
		WeaponManaIcon.gameObject.SetActive(ShowWeaponManaIcon);

		// Replaces the localized cost written by the base with the plain number.
		WeaponManaValue.TextId(GetSpell().Cost.ToString());

		if (UpgradeIcon != null)
		{
			// Shown only in the collection menu, for a weapon the user owns and can level.
			UpgradeIcon.gameObject.SetActive(ShowWeaponManaIcon && GWGameState.Inst.UserData.CanWeaponLevel(weaponId) && GWGameState.Inst.UserData.OwnsWeapon(weaponId));
		}
	}

	protected override void InitCard()
	{
		// Both groups start hidden. The InitCommon call inside base.InitCard runs SetAffixText,
		// which sets AffixGroup again, and InitHero shows WeaponInfoGroup only when a kingdom is
		// found.
		AffixGroup.SetActive(false);
		WeaponInfoGroup.SetActive(false);
		base.InitCard();

		if (IsNull) { return; }
		SetCardBorders(RarityIndex);

		if (IsHero) { return; }
		SpellName.TextId(GetSpell().Name);
		if (SpellPowerValue != null) { SpellPowerValue.TextId(SpellPowerCurrent.ToString()); }
		UpdateSpellText();

		if (WeaponManaIcon != null)
		{
			WeaponManaIcon.gameObject.SetActive(ShowWeaponManaIcon);
			if (WeaponOverride != null)
			{
				WeaponManaIcon.spriteName = WeaponOverride.ManaColors.GetColorsString();
			}
		}
		UpdateHighlight(false);
	}

	protected override void InitHero()
	{
		base.InitHero();

		Weapon weapon = GetWeapon();
		if (TroopProgress != null)
		{
			if (SpellName != null)
			{
				Spell spell = GetSpell();
				// Tempered names need user progress and are not used in arena mode; otherwise the
				// spell name, or an empty string, is shown.
				if (weapon != null && TroopProgress != null && TroopProgress.UserData != null && !GWGameState.Inst.IsArenaMode())
				{
					SpellName.TextId(weapon.GetTemperedName(TroopProgress.UserData));
				}
				else
				{
					SpellName.TextId(spell == null ? string.Empty : spell.Name);
				}
			}

			UpdateSpellText();
		}
		UpdateHighlight(false);
		if (SpellPowerValue != null) { SpellPowerValue.TextId(SpellPowerCurrent.ToString()); }

		if (WeaponManaIcon != null)
		{
			// Falls back to the troop data's weapon when GetWeapon gives none.
			if (weapon == null) { weapon = TroopData.GetWeapon(); }

			WeaponManaIcon.gameObject.SetActive(ShowWeaponManaIcon);
			if (weapon != null && ShowWeaponManaIcon)
			{
				var spell = GetSpell();
				WeaponManaIcon.spriteName = weapon.ManaColors.GetColorsString();
				// Shows mana as "held/cost"; for example Mana 3 and Cost 12 give "3/12". Whether
				// the value is visible follows ShowManaValues.
				WeaponManaValue.TextId(string.Format("{0}/{1}", TroopData.Mana, spell.Cost));
				WeaponManaValue.gameObject.SetActive(GWGameState.Inst.ShowManaValues);
			}
		}
		if (weapon != null)
		{
			var kingdom = KingdomDataMgr.Inst.GetKingdomData(weapon.KingdomId);
			if (kingdom != null)
			{
				WeaponInfoGroup.SetActive(true);
				WeaponKingdom.TextId(kingdom.Name);
				// Builds a localization key from the weapon type; for example "Staff" becomes
				// "[WEAPONTYPE_STAFF]".
				WeaponType.TextId(string.Format("[WEAPONTYPE_{0}]", weapon.Type.ToUpperInvariant()));
			}
		}
	}

	protected override void InitCommon()
	{
		base.InitCommon();
		SetAffixText();
	}

	/// <summary>
	/// Collects affix names from two sources: the weapon's unlocked affixes, then the current
	/// game's affixes for the owning player. The result is joined into AffixLabel, and AffixGroup
	/// is hidden when there are none.
	/// </summary>
	protected void SetAffixText()
	{
		var affixNames = new List<string>();
		Weapon weapon = GetWeapon();
		if (weapon != null && weapon.Affixes != null && TroopProgress != null && TroopProgress.UserData != null && !GWGameState.Inst.IsArenaMode())
		{
			int affixLevel = TroopProgress.UserData.GetWeaponAffixLevel(weapon);
			if (affixLevel >= 0)
			{
				// Inclusive bound: affixLevel 1 takes Affixes[0] and Affixes[1].
				for (int i = 0; i <= affixLevel; ++i)
				{
					Spell affixSpell = GWGameState.Inst.WorldData.GetSpell(weapon.Affixes[i]);
					if (affixSpell != null)
					{
						affixNames.Add(affixSpell.Name);
					}
				}
			}
		}

		// Uses the puzzle player's index when there is one; otherwise 0 for the local player and 1
		// for anyone else. It stays -1, and no game affixes are added, when neither source exists.
		int playerIndex = -1;
		PuzzleTroop puzzleTroop = GetPuzzleTroop();
		if (puzzleTroop != null && puzzleTroop.PuzzlePlayer != null) { playerIndex = puzzleTroop.PuzzlePlayer.PlayerIndex; }
		if (playerIndex < 0 && TroopProgress != null) { playerIndex = TroopProgress.BelongsToLocalPlayer ? 0 : 1; }
		if (playerIndex >= 0)
		{
			var gameAffixIds = GWGameState.Inst.GetCurrentAffixes(playerIndex);
			if (gameAffixIds != null)
			{
				for (int i = 0; i < gameAffixIds.Length; ++i)
				{
					Spell gameAffix = GWGameState.Inst.WorldData.GetSpell(gameAffixIds[i]);
					if (gameAffix != null)
					{
						affixNames.Add(gameAffix.Name);
					}
				}
			}
		}

		if (affixNames.Count > 0)
		{
			string affixes = string.Empty;
			// Chinese uses the ideographic comma; other languages use ", ".
			var sep = LocalizationMgr.Inst.Language != LocalizationMgr.Languages.Chinese ? ", " : "、";
			for (int i = 0; i < affixNames.Count; i++)
			{
				affixes += LocalizationMgr.GetText(affixNames[i]) + sep;
			}

			if (!string.IsNullOrEmpty(affixes))
			{
				// Removes the trailing separator; for example "A, B, " becomes "A, B".
				affixes = affixes.Remove(affixes.Length - sep.Length);
			}
			AffixLabel.text = affixes;
			AffixGroup.SetActive(true);
		}
		else
		{
			AffixGroup.SetActive(false);
		}
	}

	/// <summary>
	/// This version does not call the base. Borders drop to index 0 while unowned and return to
	/// RarityIndex otherwise.
	/// </summary>
	public override void SetUnownedOverlayActive(bool active)
	{
		if (UnownedOverlay != null)
		{
			UnownedOverlay.gameObject.SetActive(active);
		}
		if (active)
		{
			SetCardBorders(0);
		}
		else
		{
			SetCardBorders(RarityIndex);
		}
	}

	protected void UpdateSpellText()
	{
		// A troop's description takes priority over a spell's. The [000000] prefix is an NGUI
		// colour tag for black. With neither, the text is left as it was.
		if (TroopData.Troop != null)
		{
			string desc = TroopData.Troop.GetSpellDescription(TroopData.SpellPower);
			SpellDescription.text = "[000000]" + desc;
		}
		else if (TroopData.Spell != null)
		{
			var spell = TroopData.Spell.GetSpellDescription(TroopData.SpellPower);
			SpellDescription.text = "[000000]" + spell;
		}
	}
}

public class TroopCardLargeTrait : TroopCardLarge
{
	/// <summary>
	/// Needs at least three entries, as does TroopData.TraitNames.
	/// </summary>
	public TraitItem[] TraitItems;

	protected override void InitCard()
	{
		base.InitCard();
		if (IsNull) { return; }
		SetCardBorders(RarityIndex);

		if (IsHero) { return; }
		for (var i = 0; i < 3; ++i)
		{
			// The first TraitsOwned traits count as owned; for example TraitsOwned 2 marks items 0
			// and 1 owned and item 2 not.
			bool isOwned = i < TroopData.TraitsOwned;
			TraitItems[i].Init(TroopData.TraitNames[i], isOwned, i);
		}
	}

	protected override void InitHero()
	{
		base.InitHero();

		for (var i = 0; i < 3; ++i)
		{
			bool isOwned = i < TroopData.TraitsOwned;
			TraitItems[i].Init(TroopData.TraitNames[i], isOwned, i);
		}
	}

	protected override void InitCommon()
	{
		base.InitCommon();
	}

	public override void SetUnownedOverlayActive(bool active)
	{
		if (UnownedOverlay != null)
		{
			UnownedOverlay.gameObject.SetActive(active);
		}
		base.SetUnownedOverlayActive(active);
	}
}

public class TroopCardLargeTroop : TroopCardLarge
{
	public UILabel LevelValue;
	public UILabel TroopName;
	public UILabel TypeValue;
	public UILabel KingdomValue;
	public UISprite HeroClassIcon;
	public UISprite[] AscensionPips;
	public UISprite UpgradeIcon;
	public UISprite RefundIcon;
	public GameObject TroopInfoGroup;
	public GameObject LevelGroup;

	/// <summary>
	/// Both are read in InitCommon, so they must be set before the card is initialized.
	/// </summary>
	public bool ShowUpgradeIcon { get; set; }
	public bool ShowRefundIcon { get; set; }

	public override Rect TroopImageUV { get { return new Rect(0, 0.3408203f, 0.8964844f, 0.6591797f); } }
	public override float AvatarClipTorsoPct { get { return 0.95f; } }
	public override float AvatarClipBlankPct { get { return 1.0f; } }

	protected override void InitCard()
	{
		base.InitCard();

		if (IsNull) { return; }
		SetCardBorders(RarityIndex);
		UpdateTraits();

		if (IsHero) { return; }
		LevelValue.TextId(HelperFunctions.LocalizeInt(Level));
		// The level group is hidden whenever the level text comes out empty.
		LevelGroup.SetActive(!string.IsNullOrEmpty(LevelValue.text));
		TroopName.TextId(TroopData.Name);

		var kingdoms = TroopData.KingdomData;
		string allKingdoms = string.Empty;
		if (kingdoms != null)
		{
			for (int i = 0; i < kingdoms.Length; ++i)
			{
				var kingdom = LocalizationMgr.GetText(kingdoms[i].Name);
				// Adds " / " only between names, giving for example "A / B".
				allKingdoms += !string.IsNullOrEmpty(allKingdoms) ? " / " : string.Empty;
				allKingdoms += kingdom;
			}
		}
		KingdomValue.text = allKingdoms;

		var troopTypes = TroopData.Troop.GetTroopTypeArray();
		var troopTypesLocalizeCodes = new string[troopTypes.Length];
		for (int i = 0; i < troopTypes.Length; ++i)
		{
			// Uppercases each type into a key; for example "Dragon" becomes "[TROOPTYPE_DRAGON]".
			troopTypesLocalizeCodes[i] = string.Format("[TROOPTYPE_{0}]", troopTypes[i].ToUpper());
		}

		SetTroopTypes(troopTypesLocalizeCodes);
		UpdateHighlight(true);
	}

	/// <summary>
	/// Localizes each non-empty code and joins them with " / ". The flag named empty becomes true
	/// once any code is added, and the label is shown only then.
	/// </summary>
	protected void SetTroopTypes(string[] troopTypesLocalizeCodes)
	{
		bool empty = false;
		if (TypeValue != null)
		{
			string typeText = string.Empty;
			for (var i = 0; i < troopTypesLocalizeCodes.Length; ++i)
			{
				if (!string.IsNullOrEmpty(troopTypesLocalizeCodes[i]))
				{
					if (i != 0) { typeText += " / "; }
					empty = true;
					typeText += LocalizationMgr.Inst.GetEntry(troopTypesLocalizeCodes[i]);
				}
			}

			TypeValue.text = typeText;
		}

		if (TypeValue != null) { TypeValue.gameObject.SetActive(empty); }
	}

	protected override void InitHeroCommon()
	{
		// Creates the avatar on first use, under TroopInfoGroup if present or else under the card,
		// before the base hero setup needs it.
		if (Avatar == null)
		{
			Avatar = (TroopInfoGroup == null ? gameObject : TroopInfoGroup)
				.InstantiateChildGameObject(AvatarPrefab).GetComponent<Avatar>();
		}
		base.InitHeroCommon();
	}

	protected override void InitHero()
	{
		base.InitHero();

		// Without progress data the card shows "?" and a single Hero type.
		string levelText = "?", troopName = "?";
		string[] troopTypes = { "Hero" };
		if (TroopProgress != null)
		{
			levelText = TroopProgress.GetLevel().ToString();
			troopName = LocalizationMgr.Inst.GetEntry(TroopProgress.Name());
			troopTypes = TroopProgress.TroopTypes;
		}
		LevelValue.text = levelText;
		UpdateQuantity(1);

		// A progress name that localizes to "unknown" is replaced by the tutorial hero text.
		if (troopName == "unknown")
		{
			troopName = LocalizationMgr.Inst.GetEntry("[TUTORIAL_YOUR_HERO]");
		}
		TroopName.TextId(troopName);

		for (var i = 0; i < troopTypes.Length; ++i)
		{
			// "Hero" maps to [HERO]; any other type maps to a [TROOPTYPE_X] key.
			troopTypes[i] = troopTypes[i] == "Hero" ? "[HERO]" : string.Format("[TROOPTYPE_{0}]", troopTypes[i].ToUpper());
		}
		SetTroopTypes(troopTypes);
		UpdateHighlight(true);

		if (HeroSpellPowerValue != null) { HeroSpellPowerValue.TextId(SpellPowerCurrent.ToString()); }
		// The kingdom is cleared first and filled in only once the hero's class progress reaches
		// the unlock level from Features.
		if (KingdomValue != null) { KingdomValue.text = string.Empty; }
		if (HeroClassIcon != null)
		{
			var gwTroopProgress = TroopData.Progress as GWHeroDataProgress;
			if (gwTroopProgress != null)
			{
				string heroClass = gwTroopProgress.ClassCode;
				if (!string.IsNullOrEmpty(heroClass) && heroClass != "none")
				{
					HeroClassIcon.gameObject.SetActive(true);
					// The sprite name is the class code plus "_small"; for example "X" becomes
					// "X_small".
					HeroClassIcon.spriteName = heroClass + "_small";

					var heroClassProgress = TroopData.Progress.UserData.GetClassProgress(heroClass);
					if (heroClassProgress != null && heroClassProgress.Level >= GWGameState.Inst.Features.HeroClassKingdomUnlockLevel)
					{
						var classData = GWGameState.Inst.WorldData.GetHeroClass(heroClass);
						if (classData != null)
						{
							var kingdom = KingdomDataMgr.Inst.GetKingdomData(classData.KingdomId);
							if (kingdom != null)
							{
								KingdomValue.TextId(kingdom.Name);
							}
						}
					}
				}
			}
		}
	}

	protected override void InitCommon()
	{
		base.InitCommon();

		if (HeroClassIcon != null) { HeroClassIcon.gameObject.SetActive(false); }
		// Tracks whether the upgrade icon ends up visible, which decides how the refund icon is
		// shown below.
		var upgradeIconActive = false;
		if (UpgradeIcon != null && ShowUpgradeIcon)
		{
			if (TroopData != null && TroopProgress != null && TroopProgress.Amount > 0)
			{
				var canUpgradeTraits = TroopProgress.CanUpgradeTraits();
				var canAscend = TroopProgress.CanAscend();
				if (canUpgradeTraits || canAscend)
				{
					UpgradeIcon.gameObject.SetActive(true);
					var spriteCode = "can";
					// The sprite name grows with each flag: both true gives "can_upgrade_ascend",
					// only ascend gives "can_ascend".
					if (canUpgradeTraits) { spriteCode += "_upgrade"; }
					if (canAscend) { spriteCode += "_ascend"; }
					UpgradeIcon.spriteName = spriteCode;
					upgradeIconActive = true;
				}
			}
			// Hides the icon again when the troop isn't held or has nothing to upgrade.
			UpgradeIcon.gameObject.SetActive(upgradeIconActive);
		}

		if (RefundIcon != null && ShowRefundIcon)
		{
			var userData = GWGameState.Inst.UserData;
			if (userData.IsRefundAvailable(TroopId))
			{
				// When the upgrade icon is also visible, the refund icon pulses its alpha between
				// 0 and 1 every 0.75 s. Otherwise it shows steadily. Stop is called first in both
				// branches so earlier tweens don't keep running.
				if (upgradeIconActive)
				{
					RefundIcon.alpha = 0f;
					iTween.Stop(RefundIcon.gameObject);
					iTween.FadeTo(RefundIcon.gameObject, iTween.Hash("alpha", 1f, "time", .75f, "looptype", iTween.LoopType.pingPong));
				}
				else
				{
					iTween.Stop(RefundIcon.gameObject);
					RefundIcon.alpha = 1f;
				}
				RefundIcon.gameObject.SetActive(true);
			}
			else
			{
				RefundIcon.gameObject.SetActive(false);
			}
		}
	}

	protected override void SetCardBorders(int rarity)
	{
		base.SetCardBorders(rarity);

		// Heroes, and cards without troop data, use the passed rarity as the tier. Pip i gets the
		// base sprite when i <= tier and the rarity colour when i <= rarity. For example, with
		// rarity 2 and tier 3 on five pips, pips 0–3 get the base sprite, pips 0–2 are coloured
		// and pips 3–4 are inactive.
		int ascensionTier = IsHero || TroopData == null ? rarity : TroopData.GetRarityIndex();
		Color rarityColor = HelperFunctions.RarityToColor(rarity);
		for (int i = 0; i < AscensionPips.Length; ++i)
		{
			AscensionPips[i].spriteName = i <= ascensionTier ? BASE_ASCENSION_PIP_NAME : ASCENSION_PIP_NAME;
			AscensionPips[i].color = i <= rarity ? rarityColor : INACTIVE_ASCENSION_PIP_COLOR;
		}
	}

	public override void SetUnownedOverlayActive(bool active)
	{
		if (UnownedOverlay != null)
		{
			UnownedOverlay.gameObject.SetActive(active);
		}
		if (active)
		{
			// Rarity -1 makes every pip use the inactive colour; sprites still follow the troop's
			// own tier. This version does not call the base either.
			SetCardBorders(-1);
		}
		else
		{
			SetCardBorders(RarityIndex);
		}
		// While the card is unowned, the level group stays hidden.
		LevelGroup.SetActive(!active);
	}

	public override void UpdateQuantity()
	{
		base.UpdateQuantity();

		// The level is shown only while at least one of the troop is held; otherwise the text is
		// cleared and the group hidden.
		if (TroopProgress != null && TroopProgress.Amount > 0)
		{
			LevelValue.TextId(Level.ToString());
		}
		else
		{
			LevelValue.TextId(String.Empty);
		}
		LevelGroup.SetActive(!string.IsNullOrEmpty(LevelValue.text));
	}
}
