using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Zip;
using System.Security.Cryptography;
using GooglePlayGames;
using Facebook.Unity;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.GZip;
using UnityEngine.Purchasing;


public partial class TroopCollectionMenu : GWTabPanelMenu, TeamListParent
{
	#region enums
	public enum UIModes
	{
		Troops = 0,
		Weapons,
		Banners,
		Class,
		Bonuses,
		Pets,
		
		Count,
	}

	public enum SortOrders
	{
		CardNameAZ	= 0,
		ALPHABETICAL = CardNameAZ,
		CardNameZA	,
		Level		,
		Upgradable	,
		Amount		,
		Rarity		,
		BaseRarity	,
		/// <summary>
		/// NumPetSortOrders shares BaseRarity's value, so Attack and the sort orders after it count
		/// on from BaseRarity and NumPetSortOrders is not a separate entry.
		/// </summary>
		NumPetSortOrders = BaseRarity,
		Total_Pets = NumPetSortOrders,
		Attack		,
		Life		,
		Defense		,
		Magic		,

		NumSortOrders,
		Total = NumSortOrders,

		/// <summary>
		/// The filter menu leaves this order out while weapons are shown. There is no such order
		/// to offer, so it lies past NumSortOrders, where the option lists never reach.
		/// </summary>
		AbilityType,
	}
	#endregion

	#region TutorialMethods

	/// <summary>
	/// Locks the tabs and hides the filter button while the select-troop tutorial step runs, then
	/// restores them. Each exit path resets IsShowingTutorial, NextTutorialStep and
	/// AllowMouseTutorialTroopSelect.
	/// </summary>
	IEnumerator FreezeCollectionAndLaunchCardTutorial(GWMenuSuperSystem menuSystem, TutorialMenu.TutorialStep whileTutorialStepIsNotComplete, TutorialMenu.TutorialStep tutorialStepSelectTroop,GWButton tutorialCard,  TutorialMenu.TutorialStep tutorialStepSelectCrafting)
	{
		IsShowingTutorial = true;
		SetTabsButtonsDisabled (true);
		if (FilterButton) {
			FilterButton.gameObject.SetActive (false);
		}

		GWMenuSuperSystem superSystem = GWMenuSuperSystem.Inst;

		TeamList.OnLostFocus ();
		TeamList.SelectedTeam.Selected = false;

		GameObject[] tutorialDontHideTheseObjects = new GameObject[]{tutorialCard.gameObject};

		if(!UserData.HasCompletedTutorial(whileTutorialStepIsNotComplete))
		{
			//Need to yield a frame or more so all the deselection events can process and not get in the way of the tutorials selections.
			// ie. IsVisiblie false, onClicks etc.
			while (MenuSystem.Transitioning || MenuSystem.GetTopMenu() != this) {
				yield return null; //This is 1 frame.
			}

			// Checked again after the wait because the step may have been completed while the
			// coroutine was yielding.
			if(!UserData.HasCompletedTutorial(whileTutorialStepIsNotComplete))
			{
				AllowMouseTutorialTroopSelect = true;
				IsBusy = false;

				superSystem.LaunchInteractionTutorialMenu(
					tutorialStepSelectTroop,ref tutorialCard,
					-100.0f,-1500.0f,false,null,
					TutorialMenu.HorizontalAlignments.Automatic,
					TutorialMenu.VerticalAlignments.Automatic,
					tutorialDontHideTheseObjects);

				// Set after the tutorial menu is launched, so a troop click made during the
				// tutorial moves on to the crafting step.
				NextTutorialStep = tutorialStepSelectCrafting; 
				
				while(superSystem.PrimaryMenuSystem.Transitioning){	yield return null; }
				
				// Read once when the transition ends. The loop below yields until this reference
				// becomes null.
				TutorialMenu waitForTutorialMenuToReleaseFocus = MenuSystem.GetTopMenu() as TutorialMenu;
				
				while(waitForTutorialMenuToReleaseFocus != null){ yield return null; }
			}
		}
		
		SetTabsButtonsDisabled (false);
		NextTutorialStep = TutorialMenu.TutorialStep.Unset;
		AllowMouseTutorialTroopSelect = false;

		if (FilterButton) {
			FilterButton.gameObject.SetActive (true);
		}
		IsShowingTutorial = false;
	}
	#endregion //TutorialMethods
}
