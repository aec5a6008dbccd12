/*
 * Holds the troop collection menu's filter state checks, its team rename panel and two coroutines
 * that run the add-troop and equip-weapon tutorials. FilterData compares every filter setting with
 * its default to decide whether a filter is active and tints the filter sprite to match.
 * SetFilterOverrides locks kingdom or troop type choices and clears chosen mana colours, and
 * ResetFilterOverrides undoes only the locks that were set. RenameTeamUI opens for one team,
 * routes controller input to its input field, and saves the new name to the server before it
 * closes. Each tutorial coroutine disables the tabs and filter button, polls menus frame by frame
 * until the player finishes each step, then turns the tabs and filter button back on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System; //Action, Enum

public partial class TroopCollectionMenu : GWTabPanelMenu, TeamListParent
{
    #region Enums and nested classes

    public partial class FilterData
    {
        public enum FilterType
        {
            Troops = 0,
            Pets,
            Banners,

            /// <summary>
            /// Count follows the last real type, so it equals the number of filter types (3).
            /// </summary>
            Count,
        }

        public enum ShowType
        {
            Owned = 0, 
            /// <summary>
            /// OwnedOnly is an alias of Owned (0), so Unowned is 1 and All is 2.
            /// </summary>
            OwnedOnly = Owned,
            Unowned, 
            All, 
        }

        /// <summary>
        /// Returns true when any setting differs from its default. Visibility defaults to Unowned
        /// for pet filters and Owned for all others, and FilterUseAllManaColours defaults to
        /// IsBannerFilter. Example: a pet filter set to Unowned with all else default is inactive,
        /// but switching it to All makes it active. Kingdom and type fields are checked only for
        /// the troop or weapon mode chosen by FilterShowWeapons.
        /// </summary>
        public bool Active()
        {
            return (FilterVisible != (IsPetFilter ? FilterData.ShowType.Unowned : FilterData.ShowType.Owned)
                || FilterOrder != SortOrders.ALPHABETICAL //Because that is now the default sorting order for alot of cases.. Other sorting order should have their own dedicated button somewhere else. 
                || FilterManaColor.Count > 0
                || FilterExcludeManaColor.Count > 0 
                || (!FilterShowWeapons && DoTroopsHaveManaColorRequirements)
                || FilterUseAllManaColours != IsBannerFilter
                || FilterSpellEffect != DEFAULT_FilterSpellEffect
                || FilterTrait != "All"
                || (!FilterShowWeapons && FilterKingdom != -1)
                || (FilterShowWeapons && FilterWeaponKingdom != -1)
                || (!FilterShowWeapons && FilterTroopType != "All")
                || (FilterShowWeapons && FilterWeaponType != "All")
                || FilterKeyword != String.Empty
                || FilterPetType != PetData.EffectType.All
            );
        }

        public void UpdateFilterActiveSprite()
        {
            if (FilterSprite != null)
            {
                // The sprite is tinted with the victory colour while the filter is active and
                // reset to white otherwise.
                FilterSprite.color = Active() ? HelperFunctions.COLOR_VICTORY : Color.white;
            }
            if (SaveFilterButton != null)
            {
                // The save button is enabled on every call, whether or not the filter is active.
                SaveFilterButton.Disabled = false; 
            }
        }
        
        /// <summary>
        /// Fields that receive a non-default value are locked through the Disable flags, so
        /// SetFilterOverrides(5) locks kingdom 5 and leaves troop type "All" unlocked. The mana
        /// colour lists are replaced with new empty lists, so colours the player picked earlier are
        /// dropped. The required colours are stored exactly as passed, including null.
        /// </summary>
        public void SetFilterOverrides(int filteredKingdomId = -1, string filteredTroopType = "All", int filteredWeaponKingdomId = -1, List<GemColor> filteredManaColors = null, bool filterUseAllManaColors = false)
        {
            this.DisableKingdoms = filteredKingdomId != -1;
            this.FilterKingdom = filteredKingdomId;
            this.FilterWeaponKingdom = filteredWeaponKingdomId;
            this.DisableTroopType = filteredTroopType != "All";
            this.FilterTroopType = filteredTroopType;
            
            this.RequiredTroopManaColors = filteredManaColors; 
            this.FilterManaColor = new List<GemColor>(); 
            this.FilterExcludeManaColor = new List<GemColor>();
            this.FilterUseAllManaColours = filterUseAllManaColors;
        }
        
        // Can be supplied with a defaultFilter
        // If left blank, the filter will reset itself.
        public void ResetFilterOverrides(TroopCollectionMenu.FilterData defaultFilter = null)
        {
            if (defaultFilter != null)
            {
                // A supplied default filter replaces all settings through Init, and the lock
                // checks below are skipped.
                this.Init(defaultFilter); 
            }else 
            {
                // Only the values that SetFilterOverrides locked are reset, so a kingdom the
                // player chose freely is kept. The weapon kingdom is cleared together with the
                // troop kingdom.
                if (DisableKingdoms)
                {
                    this.DisableKingdoms = false;
                    this.FilterKingdom = -1;
                    this.FilterWeaponKingdom = -1;
                }
                if (DisableTroopType)
                {
                    this.DisableTroopType = false;
                    this.FilterTroopType = "All";
                }
                // A non-null required colour list marks a mana override. Clearing it also restores
                // the banner default of using all colours, which is the same default that Active
                // compares against.
                if (this.RequiredTroopManaColors != null )
                {
                    this.RequiredTroopManaColors = null;
                    this.FilterManaColor = new List<GemColor>();
                    this.FilterExcludeManaColor = new List<GemColor>();
                    this.FilterUseAllManaColours = this.IsBannerFilter ? true : false;
                }
            }
        }

    }

    #endregion Enums and nested classes


    #region Rename Team UI

    /// <summary>
    /// Serializable so its UI references can be assigned on the owning menu. Init(menu) runs once
    /// to hide the panel, and Init(team) opens it for a specific team.
    /// </summary>
    [Serializable]
    public class RenameTeamUI
    {
        public UIPanel Parent;
        public GWInputField InputField;
        public UILabel NameLabel;

        public TroopCollectionMenu TroopCollectionMenu { get; private set; }
        public bool IsActive { get; private set; } 
        public Team Team { get; private set; }

        public void Init( TroopCollectionMenu troopCollectionMenu )
        {
            this.TroopCollectionMenu = troopCollectionMenu;

            this.Parent.gameObject.SetActive( false );
            this.IsActive = false; 
        }

        /// <summary>
        /// The label and the input field both start with the current name, or with the numbered
        /// fallback name from GetTeamName.
        /// </summary>
        public void Init( Team team )
        {
            this.Team = team;
            this.IsActive = true;

            this.Parent.gameObject.SetActive( true );

            this.NameLabel.TextId( GetTeamName() );
            this.InputField.InputField.value = GetTeamName();
        }

        /// <summary>
        /// An unnamed team gets the localized "[TEAM_N]" text with its 1-based position in the
        /// user's team array, so the team at index 2 is passed 3. A team missing from that array
        /// gets an empty string.
        /// </summary>
        private string GetTeamName()
        {
            if( string.IsNullOrEmpty( this.Team.Name ) )
            {
                int index = Array.IndexOf( GWGameState.Inst.UserData.Teams, this.Team );
                if( index != -1 )
                {
                    return LocalizationMgr.GetText("[TEAM_N]", (index + 1));
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                return this.Team.Name;
            }
        }

        public void OnControllerEvent( ControllerEvent controllerEvent )
        {
            // Don't handle events if the virtual native keyboard is displayed
            if( this.InputField.VirtualKeyboardDisplayed )
            { 
                return;
            }

            // West button or enter
            if (controllerEvent.Button == GameController.Buttons.West)
            {
                // The entered name is read from NameLabel, not from the input field's value.
                string enteredName = this.NameLabel.GetText();
                if( enteredName.Length > 0 )
                {
                    // RenameTeamUI is not a MonoBehaviour, so the coroutine is started on the
                    // owning menu.
                    this.TroopCollectionMenu.StartCoroutine( OnChangeTeamName() );
                }
                else
                {
                    // For an empty entry, the label and field go back to the team's stored name
                    // and nothing is saved.
                    this.NameLabel.TextId( this.Team.Name );
                    this.InputField.InputField.value = Team.Name;
                }
            }
            // East button or back
            else if (controllerEvent.IsBackButton)
            {
                this.IsActive = false;
                this.Parent.gameObject.SetActive( false );
            }
            // Other control events
            else
            { 
                // All other input goes to the input field so the player can edit the text.
                this.InputField.OnControllerEvent( controllerEvent );
            }
        }
        
        /// <summary>
        /// The name is set before saving so the save sends it. The panel stays open under the
        /// loading screen until the save coroutine finishes.
        /// </summary>
        private IEnumerator OnChangeTeamName()
        {
            this.Team.Name = this.NameLabel.GetText();
            yield return this.TroopCollectionMenu.DoWithLoadingScreen( this.TroopCollectionMenu.SaveTeamsToServerCoroutine() );

            this.IsActive = false;
            this.Parent.gameObject.SetActive( false );

            // Update team list objects
            this.TroopCollectionMenu.OnTeamListEvent(null, null, "RenameTeamCompleted");
        }
    }

    #endregion Rename Team UI

	/// <summary>
	/// Waits for any overlay tutorial to close, selects the team, and finds the card for troopId.
	/// On touch it highlights the card and a team slot and waits until the team holds the troop.
	/// With a controller it shows a tutorial on the card and waits for the tutorial and troop info
	/// menus to close. If the troop was added, it then shows the first recruited step not yet
	/// completed. If the card or a usable team slot is missing, it logs an error, clears
	/// IsShowingTutorial and closes the menu.
	/// </summary>
	public IEnumerator DoTutorialAddTroop(int troopId)
	{
		// Disable UI
		this.IsBusy = true; 
		this.IsShowingTutorial = true; 
		this.SetTabsButtonsDisabled( true );
        if (this.FilterButton)
        {
            this.FilterButton.gameObject.SetActive(false);
        }
		
		GWMenuSuperSystem menuSuper = GWMenuSuperSystem.Inst;
		GWMenuSystem menuSystem = menuSuper.OverlayMenuSystem;
		yield return null;
		
		// Wait for tutorial menu to close
		TutorialMenu tutorialMenu = menuSystem.GetTopMenu() as TutorialMenu;
		// Polls once per frame until the top overlay menu is no longer a TutorialMenu.
		while( tutorialMenu != null )
		{
			yield return null;
			tutorialMenu = menuSystem.GetTopMenu() as TutorialMenu;
		}

		// Force select 1st team
		this.TeamList.OnTeamSelected( this.TeamList.SelectedTeam );

		this.IsBusy = false;
		
		// Find the card in the list
		GWButton card = TroopCollectionMenu.TroopCards.Find(el => el.TroopId == troopId);
		if( card == null )
		{
			Debug.LogError("Failed to find tutorial troop!");
			this.IsShowingTutorial = false;
			this.CloseMenu();
			yield break;
		}   
		
		PuzzleIntroMenu puzzleIntroMenu = this.MenuSystem.FindMenuByType( typeof(PuzzleIntroMenu) ) as PuzzleIntroMenu;
		                       
		if( GameController.PrimaryController.CurrentInputType == GameController.InputType.Touch )
		{
			// The highlighted slot is the first empty team item, or item 2 from GetTroopListItem
			// when the team is full.
			TeamListItem teamItem = this.TeamList.GetFirstEmptyItem();
			if( teamItem == null )
			{
				teamItem = this.TeamList.GetTroopListItem( 2 );
				if( teamItem == null )
				{
					Debug.LogError("Team list is done bugged!");
					this.IsShowingTutorial = false;
					this.CloseMenu();
					yield break;
				}
			}

			yield return new WaitForSeconds( 1.0f );

			// Highlight the card and the team slot
			GameObject[] highlightObjects = new GameObject[] { card.gameObject, teamItem.gameObject };
			List<Hashtable> itweenArgs = new List<Hashtable>();
			List<float> scaleOverTime = new List<float>();
			itweenArgs.Add(iTween.Hash("islocal", true, "time", 1.5f, "delay", 0.35f, "easetype", iTween.EaseType.easeOutExpo));
			scaleOverTime.Add(2.5f);
			// The first tutorial step is used unless it is already done and the second is not.
			// Example: when both steps are done, TroopMenuAddTroop is still used.
			TutorialMenu.TutorialStep highlightStep = TutorialMenu.TutorialStep.TroopMenuAddTroop;
			if( this.UserData.HasCompletedTutorial( TutorialMenu.TutorialStep.TroopMenuAddTroop )
				&& !this.UserData.HasCompletedTutorial( TutorialMenu.TutorialStep.TroopMenuAddTroop2 ) )
			{
				highlightStep = TutorialMenu.TutorialStep.TroopMenuAddTroop2;
			}
			menuSuper.LaunchHighlightTutorialMenu(highlightStep, ref highlightObjects, itweenArgs.ToArray(), null, scaleOverTime.ToArray(), 0f, -500f, TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Center, null);

			// The tutorial menu is read only after the primary menu system finishes transitioning,
			// so it is the top menu.
			while( menuSuper.PrimaryMenuSystem.Transitioning )
			{
				yield return null;
			}

			tutorialMenu = this.MenuSystem.GetTopMenu() as TutorialMenu;
			// The message box is hidden, so only the highlight of the card and slot stays on
			// screen.
			tutorialMenu.MessageBox.gameObject.SetActive( false );

			// There is no timeout: this waits until the player drops the troop into the selected
			// team.
			while( !this.TeamList.SelectedTeamHasTroop( troopId ) )
			{
				yield return null;
			}
			tutorialMenu.CloseMenu();
			
			// Stop tutorial if team didn't update well..
			if( this.TeamList.SelectedTeamHasTroop( troopId ) )
			{
				if( !this.UserData.HasCompletedTutorial( TutorialMenu.TutorialStep.TroopMenuTroopRecruited ) )
				{
					// The follow-up tutorial points at the back button, which is passed by
					// reference as its interaction target.
					menuSuper.LaunchInteractionTutorialMenu( TutorialMenu.TutorialStep.TroopMenuTroopRecruited, ref this.BackButton, 0f, 0f, true );
				}
				else if( !this.UserData.HasCompletedTutorial( TutorialMenu.TutorialStep.TroopMenuTroopRecruited2 ) )
				{
					menuSuper.LaunchInteractionTutorialMenu( TutorialMenu.TutorialStep.TroopMenuTroopRecruited2, ref this.BackButton, 0f, 0f, true );
				}
			}
		}
		else 
		{
			// Focus and selection are taken from the team list before the tutorial targets the
			// card.
			this.TeamList.OnLostFocus();
			this.TeamList.SelectedTeam.Selected = false;

			// tutorial "recruit a troop" step would show here
			GameObject[] tutorialCard = new GameObject[] { card.gameObject };
			if( !this.UserData.HasCompletedTutorial( TutorialMenu.TutorialStep.TroopMenuAddTroop ) )
			{
				menuSuper.LaunchInteractionTutorialMenu( TutorialMenu.TutorialStep.TroopMenuAddTroop, ref card, -100, -1500, false, null, TutorialMenu.HorizontalAlignments.Automatic, TutorialMenu.VerticalAlignments.Automatic, tutorialCard );
			}
			else if( !this.UserData.HasCompletedTutorial( TutorialMenu.TutorialStep.TroopMenuAddTroop2 ) )
			{
				menuSuper.LaunchInteractionTutorialMenu( TutorialMenu.TutorialStep.TroopMenuAddTroop2, ref card, -100, -1500, false, null, TutorialMenu.HorizontalAlignments.Automatic, TutorialMenu.VerticalAlignments.Automatic, tutorialCard );
			}

			// Wait for tutorial menu to close
			tutorialMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() as TutorialMenu;
			while( tutorialMenu != null )
			{
				yield return null;
				tutorialMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() as TutorialMenu;
			}

			// Wait for troop info to close
			TroopInfoMenu troopInfo = menuSuper.PrimaryMenuSystem.GetTopMenu() as TroopInfoMenu;
			while( troopInfo != null )
			{
				yield return null;
				troopInfo = menuSuper.PrimaryMenuSystem.GetTopMenu() as TroopInfoMenu;
			}

			// The recruited step is shown only if the troop actually reached the selected team
			// after the menus closed.
			if( this.TeamList.SelectedTeamHasTroop( troopId ) )
			{
				if( puzzleIntroMenu != null )
				{
					// The puzzle intro's selection moves to its battle button so the player lands
					// there when returning.
					puzzleIntroMenu.SelectedElement = puzzleIntroMenu.BattleButton;
				}

				if( !this.UserData.HasCompletedTutorial( TutorialMenu.TutorialStep.TroopMenuTroopRecruited ) )
				{
					menuSuper.LaunchTutorialMenu( TutorialMenu.TutorialStep.TroopMenuTroopRecruited );
				}
				else if( !this.UserData.HasCompletedTutorial( TutorialMenu.TutorialStep.TroopMenuTroopRecruited2 ) )
				{
					menuSuper.LaunchTutorialMenu( TutorialMenu.TutorialStep.TroopMenuTroopRecruited2 );
				}
			}
		}

		// Set back the add button position and reenable
		if( puzzleIntroMenu != null )
		{
			puzzleIntroMenu.SetShowTutorialAddTroop();
		}
		this.SetTabsButtonsDisabled( false ); 
        if (this.FilterButton)
        {
            this.FilterButton.gameObject.SetActive(true);
        }
		this.IsShowingTutorial = false;
	}

	/// <summary>
	/// Shows the weapon intro, makes the player open the weapons tab, then rebuilds the list and
	/// finds a weapon card that is not yet equipped. On touch the player taps the card. With a
	/// controller the card and a team slot are highlighted until a different weapon fills that
	/// slot. Finally the card's weapon id is written into the hero slot of the user's team, and the
	/// tabs, filter button and card updates are restored.
	/// </summary>
	public IEnumerator DoTutorialEquipWeapon()
	{
		// Disable UI
		this.IsBusy = true; 
		this.IsShowingTutorial = true; 
		this.SetTabsButtonsDisabled( true );
        if (this.FilterButton)
        {
            this.FilterButton.gameObject.SetActive(false);
        }
		
		// Select the Card (might solve issue with backtracking flipping cards)
		if (!this.TeamList.TeamIsSelected) 
		{
			this.TeamList.OnTeamSelected( this.TeamList.SelectedTeam );
		}

		GWMenuSuperSystem menuSuper = GWMenuSuperSystem.Inst;
		GWMenuSystem menuSystem = menuSuper.OverlayMenuSystem;

        menuSuper.LaunchTutorialMenu(TutorialMenu.TutorialStep.WeaponMorePowerful, 0f, 0f, TutorialMenu.HorizontalAlignments.Right, TutorialMenu.VerticalAlignments.Below, false, null, null, true); // Force tutorial message box to be right, it respects the input box visually

		// Wait for tutorial menu to close
		TutorialMenu tutorialMenu = menuSystem.GetTopMenu() as TutorialMenu;
		while( tutorialMenu != null )
		{
			yield return null;
			tutorialMenu = menuSystem.GetTopMenu() as TutorialMenu;
		}

		// Wait for the menus to finish transitioning
		while (menuSuper.PrimaryMenuSystem.Transitioning)
		{
		    yield return null;	
		}

		this.IsBusy = false;
		
		// Disable and enable weapon tab, allow selection.
		this.TabButtons[1].Disabled = false; // Just enabling the second button to be clickable 
		// The tab's centre is read before the sizer is disabled, and it is used as the anchor for
		// the tab tutorial.
		Vector3 tabTrueCenter = this.GetPositionOfChildRelativeToMenu(this.TabButtons[1].ToggledSprite.gameObject);
		GWButton tabWeaponButton = this.TabButtons[1];
		this.TabButtonsSizer.enabled = false; // Freeze the cards
        // Runs while the launch call returns true. Each pass waits for the tutorial to close, and
        // the tutorial is closed early once the weapons tab is active. The loop exits when the
        // mode is Weapons, and otherwise launches the tutorial again. The callback passes bumper
        // presses on to this menu so they can switch tabs, and it always returns true.
        while (menuSuper.LaunchInteractionTutorialMenu(TutorialMenu.TutorialStep.WeaponSelectTab, ref tabWeaponButton, tabTrueCenter.x, tabTrueCenter.y, true, (controllerEvent) =>
		    {
		        // Bump through to the tab buttons
		        if (controllerEvent.IsBumperButton)
		        {
		            this.OnControllerEvent(controllerEvent);
		        }
		        return true;
		    }, TutorialMenu.HorizontalAlignments.Right, TutorialMenu.VerticalAlignments.Below, null, null))
		{
			tutorialMenu = menuSuper.PrimaryMenuSystem.GetTopMenu() as TutorialMenu;
			while( tutorialMenu != null )
			{
				if (this.UIMode == UIModes.Weapons)
				{
					tutorialMenu.CloseMenu();
				}
	            yield return null;
				tutorialMenu = menuSuper.PrimaryMenuSystem.GetTopMenu() as TutorialMenu;
			}
			yield return null;

	        // Ensure user has selected the weapon tab 
			if (this.UIMode == UIModes.Weapons)
			{
				break;
			}
		}

        // The sizer is turned back on and the weapon tab is moved to sibling index 2.
        this.TabButtonsSizer.enabled = true;
        tabWeaponButton.transform.SetSiblingIndex(2);
		// Build list
        yield return this.BuildTroopListCoroutine; 

		// Find a weapon card that isn't equipped yet
		int equippedWeaponId = 0;
		// The equipped weapon id is read only in TroopSelect mode with team data present;
		// otherwise it stays 0.
		if( this.TeamList.UIMode == global::TeamList.UIModes.TroopSelect && this.TeamList.SelectedTeam != null && this.TeamList.SelectedTeam.TeamData != null )
		{
			equippedWeaponId = this.TeamList.SelectedTeam.TeamData.GetWeapon();
		}
		TroopCard card = null;
		// Picks the first card holding a weapon id that differs from the equipped one. Example:
		// with weapon 7 equipped, a card for 7 is skipped.
		foreach( TroopCard troopCard in TroopCollectionMenu.TroopCards )
		{
			if( HelperFunctions.IsWeaponId( troopCard.WeaponIdOverride ) && troopCard.WeaponIdOverride != equippedWeaponId )
			{
				card = troopCard;
				break;
			}
		}

		float cardX = 0f;
		// With no card found, the tutorial is anchored at x 0 and a quarter of the screen height.
		float cardY = NGUITools.screenSize.y / 4f;
		if( card != null )
		{
			// The card's position relative to the menu becomes the tutorial anchor.
			Vector3 cardPosition = this.GetPositionOfChildRelativeToMenu(card.gameObject);
			cardX = cardPosition.x;
			cardY = cardPosition.y;

			// Stop the troop cards blocking highlight boxes
			card.DisableProfileUpdates();
		}

		if( GameController.PrimaryController.CurrentInputType == GameController.InputType.Touch )
		{
			this.TeamList.OnLostFocus();
			this.TeamList.SelectedTeam.Selected = false;

		    // The card is assigned to a GWButton variable because the interaction tutorial takes
		    // the button by reference.
		    GWButton button = card;
		    if (button != null)
		    {
				GameObject[] tutorialCard = new GameObject[] { button.gameObject };
		        menuSuper.LaunchInteractionTutorialMenu( TutorialMenu.TutorialStep.WeaponSelect, ref button, -100, -1500, false, null, TutorialMenu.HorizontalAlignments.Automatic, TutorialMenu.VerticalAlignments.Automatic, tutorialCard, null );

				tutorialMenu = menuSuper.PrimaryMenuSystem.GetTopMenu() as TutorialMenu;
				while( tutorialMenu != null )
				{
					yield return null;
					tutorialMenu = menuSuper.PrimaryMenuSystem.GetTopMenu() as TutorialMenu;
				}
            }
            else
            {
                // Without a card, a plain WeaponSelect tutorial is shown at the fallback position.
                menuSuper.LaunchTutorialMenu( TutorialMenu.TutorialStep.WeaponSelect, cardX, cardY, TutorialMenu.HorizontalAlignments.Automatic, TutorialMenu.VerticalAlignments.Automatic, card != null, null, null, false);

				tutorialMenu = menuSystem.GetTopMenu() as TutorialMenu;
				while( tutorialMenu != null )
				{
					yield return null;
					tutorialMenu = menuSystem.GetTopMenu() as TutorialMenu;
				}
            }
			
			// Wait for troop info to close
			TroopInfoMenu troopInfo = menuSuper.PrimaryMenuSystem.GetTopMenu() as TroopInfoMenu;
			while( troopInfo != null )
			{
				yield return null;
				troopInfo = menuSuper.PrimaryMenuSystem.GetTopMenu() as TroopInfoMenu;
			}

            PuzzleIntroMenu puzzleIntroMenu = this.MenuSystem.FindMenuByType( typeof(PuzzleIntroMenu) ) as PuzzleIntroMenu; 
            if (puzzleIntroMenu != null)
            {
                puzzleIntroMenu.SelectedElement = puzzleIntroMenu.BattleButton; 
            }
			// WeaponEquipped is shown only if the team's weapon now matches the chosen card.
			if( card != null && this.TeamList.SelectedTeam != null && this.TeamList.SelectedTeam.TeamData != null
				&& this.TeamList.SelectedTeam.TeamData.GetWeapon() == card.WeaponIdOverride )
			{
				menuSuper.LaunchTutorialMenu( TutorialMenu.TutorialStep.WeaponEquipped );
			}
		}
		else if( card != null )
		{
			// Find the 1st empty slot (fallback to hero slot / last selected slot)
			TeamListItem findEmptySlot = this.TeamList.SelectedTeam != null && this.TeamList.SelectedTeam.TeamData != null && this.TeamList.SelectedTeam.TeamData.GetHeroSlot() >= 0 ? this.TeamList.GetTeamListItem(this.TeamList.SelectedTeam.TeamData.GetHeroSlot() + 1) : null;
			// The candidate slot is the team item after the hero slot (hero slot 0 gives item 1).
			// If that is missing, the first empty item is used, then the selected item.
			if (findEmptySlot == null)
			{
				findEmptySlot = this.TeamList.GetFirstEmptyItem();
			}
			if (findEmptySlot == null)
			{
				findEmptySlot = this.TeamList.SelectedItem;
			}
			if (findEmptySlot == null)
			{
				Debug.LogError("Couldn't find suitable troop to replace");
				yield break;
			}
			// The slot is disabled and its drag-drop turned off while the highlight is up, and its
			// icon is forced visible. Both are restored after the weapon is placed.
			findEmptySlot.Disabled = true;
			TeamListTroop teamTroop = findEmptySlot as TeamListTroop;
			if (teamTroop)
			{
				teamTroop.DragDropController.enabled = false;
			}
			if (findEmptySlot.Icon)
			{
				findEmptySlot.Icon.cachedGameObject.SetActive(true);
			}

			// card is not null here, since this branch runs only when an unequipped weapon was
			// found.
			GameObject[] highlightObjects = new GameObject[] { card.gameObject, findEmptySlot.gameObject };
			List<Hashtable> itweenArgs = new List<Hashtable>();
			List<float> scaleOverTime = new List<float>();
			itweenArgs.Add(iTween.Hash("islocal", true, "time", 1.5f, "delay", 0.35f, "easetype", iTween.EaseType.easeOutExpo));
			scaleOverTime.Add(2.5f);
			menuSuper.LaunchHighlightTutorialMenu(TutorialMenu.TutorialStep.WeaponSelect, ref highlightObjects, itweenArgs.ToArray(), null, scaleOverTime.ToArray(), 0f, -500f, TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Center, null);

			// Wait for the player to add the weapon
			tutorialMenu = this.MenuSystem.GetTopMenu() as TutorialMenu;
			if (tutorialMenu)
			{
			    tutorialMenu.MessageBox.gameObject.SetActive(false);
			}
			
			// Waits until the slot holds a weapon whose id differs from the one equipped at the
			// start.
			while( findEmptySlot.IsWeapon == false || findEmptySlot.WeaponData.Id == equippedWeaponId )
			{
				yield return null;
			}
			findEmptySlot.Disabled = false;
			if (teamTroop)
            {
                teamTroop.DragDropController.enabled = true; 
            }

			tutorialMenu.CloseMenu();
			
			// If the user equipped the weapon, do the extra tutorial...
			if( this.TeamList.SelectedTeam.TeamData.GetWeapon() == card.WeaponIdOverride )
			{
				menuSuper.LaunchInteractionTutorialMenu( TutorialMenu.TutorialStep.WeaponEquipped, ref this.BackButton, 0f, 0f, true );
			}
		}

		// Set new teams
		Team data = GWGameState.Inst.UserData.Teams[this.TeamList.SelectedTeam.TeamIndex]; 
		// The card's weapon id is written into the hero slot of the user's team array. A hero slot
		// outside the troop array, such as -1, falls back to slot 0.
		if (data != null && card != null)
		{
			int heroSlot = data.GetHeroSlot();
			if (heroSlot < 0 || heroSlot >= data.Troops.Length)
			{
				heroSlot = 0;
			}
			data.Troops[heroSlot] = card.WeaponIdOverride;
		}
		this.SetTabsButtonsDisabled( false ); 
        if (this.FilterButton)
        {
            this.FilterButton.gameObject.SetActive(true);
        }
		if (card)
		{
			// Turns back on the profile updates that were disabled while the card was highlighted.
			card.EnableProfileUpdates();
		}
		this.IsShowingTutorial = false;
	}
}
