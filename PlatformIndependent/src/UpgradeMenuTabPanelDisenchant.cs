/*
 * Drives the disenchant tab, where spare copies of a troop are sold for souls. A selected count is
 * stepped by buttons or controller input and previewed as a souls total. RefreshData also computes
 * two bulk options: selling extra copies across every Mythic troop, and selling this troop's
 * copies beyond a kept reserve. Confirmed sales go through a dialog, then a server action behind
 * the connecting overlay. The UI refreshes afterwards and closes when no copies remain.
 */
using System.Collections;
using System.Collections.Generic;
using Port;
using UnityEngine;

/// <summary>
/// Controls the disenchant panel of the popup_upgrademenu component
/// </summary>
public class UpgradeMenuTabPanelDisenchant : UpgradeMenuTabPanel
{
	[System.Serializable]
	public class DisenchantButton
	{
		public GWButton Button;
		public UILabel Subtitle;
		public UILabel SoulsLabel;

		public void SetSouls(int soulsGained)
		{
			// Prefixes the localized count with an "x", so 150 shows as "x150".
			SoulsLabel.text = "x" + HelperFunctions.LocalizeInt(soulsGained);
		}
	}
	
	public UILabel CurrentQuantity;
	public UILabel BaseRarityLabel;
	public UILabel CurrentRarityLabel;
	public UILabel DisenchantCountLabel;
	public GameObject DisenchantRarityWarning;
	public DisenchantButton DisenchantMaxButton;
	public DisenchantButton DisenchantSelectedButton;
	public DisenchantButton DisenchantAllButton;
	public UIWidget BackgroundArea;
	public UITexture[] ButtonTextures;

	public GWEconomyModel Economy { get { return GWGameState.Inst.EconomyModel; } }
	/// <summary>
	/// Indexed by the troop's base rarity, not its current rarity.
	/// </summary>
	public int SoulsPerDisenchant { get { return Economy.Disenchant_Souls[Troop.TroopData.GetRarityIndex()]; } }
	public int DisenchantCountPastMythic { get; private set; }

	private int _DisenchantCount = 0;
	private int AttemptedDisenchantCount = 0;
	
	private int GetSoulsGainedForNumDisenchanted(int disenchantCount)
	{
		return disenchantCount * SoulsPerDisenchant;
	}
	
	protected override bool InputBlocked
	{
		get
		{
			// Fading also blocks input, so counts cannot change mid-transition.
			return base.InputBlocked || IsFading;
		}
	}
	
	public int DisenchantCount
	{
		get
		{
			return _DisenchantCount;
		}
		set
		{
			_DisenchantCount = value;

			// Set count text
			DisenchantCountLabel.TextId(HelperFunctions.LocalizeInt(_DisenchantCount));

			// Set buttons
			DisenchantSelectedButton.Button.Disabled = _DisenchantCount == 0;
			// Previews the souls for the selection; with 3 selected and 25 souls each, the label
			// reads "x75".
			DisenchantSelectedButton.SetSouls(GetSoulsGainedForNumDisenchanted(_DisenchantCount));
		}
	}

	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);

		GWTextureManager.Inst.LoadTexture(HelperFunctions.GetBackgroundTextureFilePath(BACKGROUND_FILE_BASE),
			null, null, false, false, new Rect(), () =>
		{
			HelperFunctions.SetTextureCutout(ButtonTextures, BackgroundArea,
				HelperFunctions.GetBackgroundTextureFilePath(BACKGROUND_FILE_BASE), BACKGROUND_FILE_BASE, false, null);
		}, false);
	}

	public override void Activate()
	{
		base.Activate();
		RefreshData();
	}

	public override void RefreshData()
	{
		// Setting the property also resets the selected button to disabled with a zero preview.
		DisenchantCount = 0;
		
		CurrentQuantity.TextId(HelperFunctions.LocalizeInt(Troop.Amount));
		CurrentRarityLabel.TextId(string.Format("{0}: [{1}]{2}[-]",
			LocalizationMgr.Inst.GetEntry("[CURRENT_RARITY]"),
			ColorUtility.ToHtmlStringRGB(HelperFunctions.RarityToColor(Troop.CurrentRarity)),
			LocalizationMgr.Inst.GetEntry(string.Format("[RARITY_{0}]", Troop.CurrentRarity))));
		BaseRarityLabel.TextId(string.Format("{0} {1}",
			LocalizationMgr.Inst.GetEntry("[BASE_RARITY]"),
			LocalizationMgr.Inst.GetEntry(string.Format("[RARITY_{0}]", Troop.TroopData.GetRarityIndex()))));
		DisenchantCountLabel.TextId("0");
		
		int soulsGained = 0;
		// Account-wide total across all troops, not just this one.
		int extraDisenchantCount = GetDisenchantAllSoulsGained(out soulsGained);
		
		DisenchantAllButton.SetSouls(soulsGained);
		DisenchantAllButton.Button.Disabled = extraDisenchantCount <= 0;
		
		// Per-troop figure kept in a property so other code can read how many copies the max
		// button would sell.
		DisenchantCountPastMythic = GetDisenchantMaxSoulsGained(Troop, out soulsGained);
		
		DisenchantMaxButton.SetSouls(soulsGained);
		DisenchantMaxButton.Button.Disabled = DisenchantCountPastMythic <= 0;

		if (DisenchantMaxButton.Button.Disabled)
		{
			// The subtitle explains why the max button is disabled, depending on whether the troop
			// is still below Mythic.
			DisenchantMaxButton.Subtitle.TextId(
				Troop.CurrentRarity < (int)TroopRarity.Mythic ?
					"[DISENCHANT_NOT_ENOUGH_COPIES_TO_MYTHIC_YET]" : "[DISENCHANT_MAX_NOT_ENOUGH_COPIES]"
			);
		}
		else
		{
			DisenchantMaxButton.Subtitle.TextId("[DISENCHANT_SELL_EXTRA_COPIES]");
		}

		DisenchantRarityWarning.SetActive(Troop.CurrentRarity < (int)TroopRarity.Mythic);
	}
	
	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if (InputBlocked)
		{
			// Returns true so blocked input is consumed rather than passed on.
			return true;
		}
		
		if (controllerEvent.IsTriggerButton)
		{
			// Left trigger steps down and any other trigger steps up; the D-pad below follows the
			// same rule.
			int change = controllerEvent.Button == GameController.Buttons.LeftTrigger ? -1 : 1;
			DisenchantCount = ChangeDisenchantCount(change);
			return true;
		}

		if (controllerEvent.Button == GameController.Buttons.DPadLeft ||
			controllerEvent.Button == GameController.Buttons.DPadRight)
		{
			int change = controllerEvent.Button == GameController.Buttons.DPadLeft ? -1 : 1;
			DisenchantCount = ChangeDisenchantCount(change);
			return true;
		}
		
		return false;
	}

	private int ChangeDisenchantCount(int change)
	{
		// Stepping wraps around the range 0 to Amount: with Amount 3, going down from 0 gives 3,
		// and going up from 3 gives 0.
		if (change < 0)
		{
			if (DisenchantCount > 0)
			{
				return DisenchantCount + change;
			}

			return Troop.Amount;
		}

		if (change > 0)
		{
			if (DisenchantCount < Troop.Amount)
			{
				return DisenchantCount + change;
			}

			return 0;
		}

		return DisenchantCount;
	}
	
	private void OnConfirmDisenchantTroops(int results)
	{
		// Result 1 is the second button, labelled "[DISENCHANT]"; any other result cancels.
		if (results == 1)
		{
			UpgradeMenu.StartCoroutine(DisenchantTroops(AttemptedDisenchantCount));
		}
		// Cleared after the coroutine has received the count as an argument, so the reset does not
		// affect the sale.
		AttemptedDisenchantCount = 0;
	}
	
	private IEnumerator DisenchantTroops(int disenchantCount)
	{
		IsBusy = true;
		
		Dictionary<string, object> disenchantArgs = new Dictionary<string, object>();
		disenchantArgs.Add("TroopId", Troop.TroopId);
		// Sends the current copy count along with the amount to sell.
		disenchantArgs.Add("Amount", Troop.Amount);
		disenchantArgs.Add("SellAmount", disenchantCount);
		
		int numDisenchanted = disenchantCount;
		yield return LaunchConnectingMenu(GWSimpleLoader.LoadAction("sell_troops_of_amount", disenchantArgs, null), 
			"[SELLING...]", true);
		
		// report disenchant event
		if (numDisenchanted > 0)
		{
			GWTroopData troopData = Troop.TroopData;
			KingdomData kingdom = troopData.GetKrystaraKingdom();
			Port.GoWUtilities.SendEvent(
				"troopDisenchanted",
				new Port.GenericObject(new object[]
					{
						"troopName", troopData.ReferenceName,
						"troopRarity", troopData.TroopRarity,
						"troopLevel", troopData.GetLevel(),
						"noTroops", numDisenchanted,
						"soulsGained", numDisenchanted * SoulsPerDisenchant,
						"totalKingdomPower", UserData.TotalKingdomPower,
						"kingdomName", kingdom != null ? kingdom.ReferenceName : "none",
						"kingdomPower", UserData.GetKingdomPower(kingdom)
					}),
				false,
				true,
				false
				);
		}
		
		RefreshData();
		IsBusy = false;
		
		// If the sale removed the last copy there is nothing left to show, so the whole upgrade UI
		// closes.
		if (Troop.Amount == 0)
		{
			UpgradeMenu.CloseUI();
		}
	}
	
	public void TryDisenchantTroops(int disenchantCount)
	{
		// Selling every copy gets a separate last-troop warning before the normal confirmation
		// path.
		if (Troop.Amount == disenchantCount)
		{
			AttemptedDisenchantCount = disenchantCount;
			MessageDialog.ShowMessage("[WARNING]", "[LAST_TROOP_WARNING]", "[CANCEL]", "[DISENCHANT]", OnConfirmDisenchantTroops, null, null, null);
		}
		else if (disenchantCount > 0)
		{
			AttemptedDisenchantCount = disenchantCount;
			string message = LocalizationMgr.GetText("[DISENCHANT_MESSAGE]", disenchantCount, LocalizationMgr.GetText(Troop.Name()));
			MessageDialog.ShowMessage("[DISENCHANT]", message, "[CANCEL]", "[DISENCHANT]", OnConfirmDisenchantTroops, null, null, null);
		}
	}
	
	public void IncreaseDisenchantCount()
	{
		DisenchantCount = ChangeDisenchantCount(1);
	}
	
	public void DecreaseDisenchantCount()
	{
		DisenchantCount = ChangeDisenchantCount(-1);
	}
	
	public void DisenchantAllExtraTroops()
	{
		int soulsGained = 0;
		int extraDisenchantCount = GetDisenchantAllSoulsGained(out soulsGained);
		
		// With nothing to sell, shows an information dialog with only an OK button.
		if (extraDisenchantCount <= 0)
		{
			MessageDialog.ShowMessage("[DISENCHANT_MESSAGE_1]", "[DISENCHANT_MESSAGE_3]", "[OK]", null, null, null, null, null);
			return;
		}

		string body = LocalizationMgr.GetText("[DISENCHANT_MESSAGE_2]", HelperFunctions.LocalizeInt(extraDisenchantCount), HelperFunctions.LocalizeInt(soulsGained));
		MessageDialog.ShowMessage("[DISENCHANT_MESSAGE_1]", body, "[NO]", "[DISENCHANT]", OnDisenchantAllDialogResults, null, null, null);
	}
	
	private int GetDisenchantAllSoulsGained(out int soulsGained)
	{
		soulsGained = 0;
		int extraDisenchantCount = 0;
		int[] disenchantSouls = GWGameState.Inst.EconomyModel.Disenchant_Souls;
		
		// Scans every available troop, not only the one on screen.
		List<GWTroopDataProgress> allTroops = GWGameState.Inst.UserData.GetAvailableTroops(-1, -1, "All", null, false);
		GWTroopDataProgress troop = null;
		
		int MythicRarity = Hero.GetRarityIndex("Mythic");
		for (int i = 0; i < allTroops.Count; i++)
		{
			troop = allTroops[i];
			// Only troops at Mythic current rarity with more than 4 copies count, and each keeps 4
			// copies.
			if (troop != null && troop.Amount > 4 && troop.CurrentRarity == MythicRarity)
			{
				// Troop ids 6614 through 6619 inclusive are left out of the bulk sale.
				if (troop.TroopId < 6614 || troop.TroopId > 6619)
				{
					int disenchantSoulsForRarity = 0;
					int troopRarityIndex = troop.TroopData.GetRarityIndex();
					// A base rarity outside the souls table still counts its copies, but adds no
					// souls.
					if (troopRarityIndex < disenchantSouls.Length)
					{
						disenchantSoulsForRarity = disenchantSouls[troopRarityIndex];
					}
					
					extraDisenchantCount += (troop.Amount - 4);

					// For example, 7 copies at 5 souls each add 3 to the count and 15 to the
					// souls.
					soulsGained += (troop.Amount - 4) * disenchantSoulsForRarity;
				}
			}
		}

		return extraDisenchantCount;
	}
	
	private int GetDisenchantMaxSoulsGained(GWTroopDataProgress troopProgress, out int soulsGained)
	{
		soulsGained = 0;
		int extraDisenchantCount = 0;
		
		// The upgrade cost for rarity argument 5 is taken from the fusion card table, and 4 more
		// copies are kept on top of it.
		int cardsToMythic = troopProgress.GetUpgradeCostForRarity(5, ref GWGameState.Inst.EconomyModel.TroopFusionCost_Cards);
		// With 20 copies and a cost of 10, 6 copies are extra; any result of zero or less is
		// clamped to 0 with no souls.
		extraDisenchantCount = troopProgress.Amount - (cardsToMythic + 4);

		if (extraDisenchantCount > 0)
		{
			soulsGained = GetSoulsGainedForNumDisenchanted(extraDisenchantCount);
		}
		else
		{
			extraDisenchantCount = 0;
		}

		return extraDisenchantCount;
	}
	
	public void OnDisenchantAllDialogResults(int results)
	{
		if (results == 1)
		{
			// Runs on the upgrade menu, and sells extra copies server-side without sending any
			// arguments.
			UpgradeMenu.StartCoroutine(TryDisenchantAllExtraTroops());
		}
	}
	
	private IEnumerator TryDisenchantAllExtraTroops()
	{
		IsBusy = true;

		yield return LaunchConnectingMenu(GWSimpleLoader.LoadAction("sell_extra_all_troop", null, null), "[SELLING...]", true);

		RefreshData();
		IsBusy = false;
		
		if (Troop.Amount == 0)
		{
			UpgradeMenu.CloseUI();
		}
	}
}
