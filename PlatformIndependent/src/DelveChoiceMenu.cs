/*
 * Shows a set of delve level choices for one kingdom, built from the player's delve progress and
 * the feature config. A timer label counts down to the next day until the menu is destroyed.
 * Picking a level checks the remaining attempts, asks the server to generate the delve, then opens
 * the delve menu and removes this one.
 */
using UnityEngine;
using System.Collections;

public class DelveChoiceMenu : GWMenu 
{
	#region Menu Init Data

	public class InitData : GWMenuData
	{
		public int KingdomId;
		public InitData(int kingdomId)
		{
			KingdomId = kingdomId;
		}
	}

	#endregion

	#region Properties
	public DelveChoiceButton [] DelveChoiceButtons;
	public UILabel DelveHelpText;
	public GameObject NoDelvesLeft;

	// private
	Coroutine TimeLabelUpdateCoroutine;
	#endregion
	#region Kingdom data
	int DelveKingdomId = 3000;
	#endregion

	#region Unity methods
	/// <summary>
	/// Stops the countdown coroutine started in InitialiseMenuData so it doesn't outlive the menu.
	/// </summary>
	void OnDestroy()
	{
		if(TimeLabelUpdateCoroutine != null)
		{
			this.StopCoroutine(TimeLabelUpdateCoroutine);
		}
	}
	#endregion
	#region member functions
	public override void InitialiseMenuData(GWMenuData menuData)
	{
		InitData initData = menuData as InitData;

		// Without menu data, the player's current kingdom is used.
		if(initData == null)
			initData = new InitData(GWGameState.Inst.UserData.CurrentKingdomId);

		DelveKingdomId = initData.KingdomId;

		GWProgress progress = GWGameState.Inst.UserData.GetKingdomProgressData(DelveKingdomId);

		// With no progress record for the kingdom there is nothing to list, so the menu closes
		// itself.
		if(progress == null)
		{
			Debug.Log("No kingdom progress for " + DelveKingdomId + "?!");
			CloseMenu();
			return;
		}

		Features configData = GWGameState.Inst.Features;
		GWEconomyModel econModel = GWGameState.Inst.EconomyModel;

		// Extract data
		int bracket = configData.DelveLevelIncrement;
		int currentDelveLevel = progress.CurrentDelveLevel;

		// The buttons start one increment below the current level, or below the start level if
		// that is higher. With start 10, increment 5 and current 20, three buttons show 15, 20 and
		// 25, with the previous, current and progression multipliers.
		int level = Mathf.Max(configData.DelveStartLevel, currentDelveLevel) - bracket;
		int attempts = GWGameState.Inst.UserData.DelveAttempts;

		NoDelvesLeft.SetActive(attempts <= 0);

		if(attempts <= 0)
		{
			InitialSelectedElement = null;
			SelectedElement = null;
		}

		for(int i = 0; i < DelveChoiceButtons.Length; i++)
		{
			// A player who hasn't reached the start level can only pick the start level itself.
			// With start 10, increment 5 and current 0, the buttons read 5, 10 and 15, and only 10
			// is enabled.
			bool disabled = level < configData.DelveStartLevel || 
							level > configData.DelveMaxLevel || 
							attempts <= 0 || 
							((currentDelveLevel < configData.DelveStartLevel) && level > configData.DelveStartLevel);
			float mult = level < currentDelveLevel ? 
							econModel.PreviousDelveStartTreasureMultiplier : 
							level > currentDelveLevel ? 
								econModel.ProgressionDelveStartTreasureMultiplier : 
								econModel.CurrentDelveStartTreasureMultiplier;
			DelveChoiceButtons[i].InitData(level, disabled, mult);
			level += bracket;
		}
		System.DateTime nextDayDateTime = TimeUtil.EpochToDateTime(GWGameState.Inst.UserData.NextStartDayTime, true);
		TimeLabelUpdateCoroutine = StartCoroutine(HelperFunctions.UpdateTimerLabel(DelveHelpText, nextDayDateTime, "[DELVE_CHOICE_MENU_HELP_0]", "[DELVE_CHOICE_MENU_HELP_0_COMPLETE]"));
	}

	public void StartDelve(int delveLevel)
	{
		if(GWGameState.Inst.UserData.DelveAttempts <= 0)
		{
			MessageDialog.ShowMessage("[SORRY]", "[NO_DELVE_ATTEMPTS_REMAINING]", "[OK]");
			return;
		}

		// The coroutine runs on the game state object, not this menu, so popping this menu at its
		// end doesn't stop it.
		GWGameState.Inst.StartCoroutine(StartDelveAsync(delveLevel));
	}

	private IEnumerator StartDelveAsync(int delveLevel)
	{
		// Setup request data
		GWStartDelveLoader startDelveLoader = GWStartDelveLoader.Inst;
		startDelveLoader.SetupDelveRequestData(DelveKingdomId, delveLevel);
		yield return GWMenuSuperSystem.Inst.DoWithConnectingMenu(startDelveLoader.Load(), "[GENERATING_DELVE]", false);

		// On a failed request the menu stays open and no delve is launched.
		if(startDelveLoader.GetFailed())
			yield break;

		yield return GWMenuSuperSystem.Inst.LaunchDelveMenu(DelveKingdomId);
		MenuSystem.PopBackgroundMenu(this);
	}

	public void ShowHelp()
	{
		GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink("delve"));
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if (controllerEvent.IsPressedEvent && controllerEvent.Button == GameController.Buttons.LeftStickClick)
		{
			ShowHelp();
			return true;
		}
		return base.OnControllerEvent(controllerEvent);
	}

	#endregion

}
