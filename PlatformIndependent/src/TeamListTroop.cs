/*
 * Extends the list item for one troop or weapon slot and adds drag-to-reorder. On drag start it
 * takes a pooled TroopCard into CardHolder, raises all child widget depths by 100 and registers
 * itself with a TroopCollectionMenu on top. While dragging, the slot switches between the compact
 * list display and the card depending on whether its x position has passed CardSwapXValue. On drag
 * end it reports the hovered item to TeamList.OnTroopItemDragSort, returns the card and restores
 * the depths after a short delay. Weapon slots also run a game-state coroutine that alternates the
 * label between the weapon name and the owner's name.
 */
using UnityEngine;
using System.Collections;

public class TeamListTroop : TeamListItem
{
	public GameObject ListItemParent;
	public GameObject CardHolder;
	public UISprite EventTroopIcon;
	public UIDragDropItem DragDropController;
	
	public bool Reordering { get; private set; }

	private Coroutine cycleNameCoroutine;
	/// <summary>
	/// Pooled card shown while dragging; it is handed back to TroopCardMgr rather than destroyed.
	/// </summary>
	private TroopCard TroopCard;
	private GameObject _cachedGameObject;
	/// <summary>
	/// The list's x position plus half its background width; a slot whose x reaches this shows the
	/// card instead of the list row.
	/// </summary>
	private float CardSwapXValue = 0.0f;
	/// <summary>
	/// Cached on first need so the depth raise and the later lowering hit the same widget set.
	/// </summary>
	private UIWidget[] childWidgets;
	public GameObject cachedGameObject
	{
		get
		{
			if (_cachedGameObject == null)
			{
				_cachedGameObject = this.gameObject;
			}

			return _cachedGameObject;
		}
	}

	/// <summary>
	/// During a drag a widget at depth 5 sits at 105, drawing above neighbouring slots.
	/// </summary>
	const int DRAG_WIDGET_DEPTH_ADJUSTMENT = 100;

	public override void Init( TeamList teamList, Team team, int teamIndex )
	{
		// Stops any name cycle left from earlier weapon use before the item is reused as a team
		// slot.
		ResetCycleNameCoroutine();
		base.Init(teamList, team, teamIndex);

		if ( ButtonHighlight != null )
		{
			ButtonHighlight.Init(true);
		}

		Alpha = 1f;
		Selected = false;
		Reordering = false;
        SetListItemDisplayActive( true );

		DragDropController.enabled = false;

		// For example, a list at x -200 with a 400-wide background gives 0.
		CardSwapXValue = teamList.transform.localPosition.x + teamList.Background.width * 0.5f;
	}

	public override void Init( TeamList teamList, int? troopId, int depth = -1, bool showSelectedTroop = false, int teamIndex = 0)
	{
		ResetCycleNameCoroutine();
		base.Init(teamList, troopId, depth, showSelectedTroop, teamIndex);

		if ( ButtonHighlight != null )
		{
			ButtonHighlight.Init(true);
		}

		Alpha = 1f;
		Selected = false;
		bool enableDragSort = false;
		CardSwapXValue = teamList.transform.localPosition.x + teamList.Background.width * 0.5f;

		// Defending and scouting lists are never editable, and neither are guild war defense
		// lists.
		bool isDefendingTeam = teamList.AreAllFlagsSet(global::TeamList.ConfigFlags.DefendingTeam) || teamList.AreAllFlagsSet(global::TeamList.ConfigFlags.ScoutMode) ;
		bool isEditableTeamTroop = ( IsWeapon || IsTroop ) && ( ( teamList.IsAnyFlagSet(global::TeamList.ConfigFlags.CanEditTeams) || teamList.AreAllFlagsSet(global::TeamList.ConfigFlags.ArenaTeam) ) && !isDefendingTeam  && !teamList.IsAnyFlagSet(global::TeamList.ConfigFlags.GuildWarsDefenseTeams) );
		if( isEditableTeamTroop )
		{
			childWidgets = GetComponentsInChildren<UIWidget>(true);
			int id = troopId ?? 0;
			// A troop counts as owned when its progress amount is above zero; a weapon asks the
			// user data.
			bool owns = IsTroop ? TroopData.GetProgress() != null && TroopData.GetProgress().Amount > 0 : IsWeapon ? GWGameState.Inst.UserData.OwnsWeapon(id) : false;
			// In arena teams a troop is also draggable when its id appears in the user's arena
			// troop list.
			bool validArenaTroop = IsTroop && teamList.AreAllFlagsSet(global::TeamList.ConfigFlags.ArenaTeam) && GWGameState.Inst.UserData.ArenaTroops != null &&
				System.Array.FindIndex(GWGameState.Inst.UserData.ArenaTroops, (int el) => { return el == id; } ) >= 0;
			// only enable drag sort if values equal and own the troop selected
			if ( owns || validArenaTroop )
			{
				enableDragSort = isEditableTeamTroop;
			}
		}
		// Picks list row or card from the slot's current x, so a slot placed past the swap line
		// starts as a card.
		SetListItemDisplayActive(transform.localPosition.x < CardSwapXValue);
		DragDropController.enabled = enableDragSort;
		Reordering = false;
	}

	protected override void SetupWeapon()
	{
		base.SetupWeapon();

		ResetCycleNameCoroutine();
		// Runs on the game state, so the coroutine itself waits while this item is inactive.
		cycleNameCoroutine = GWGameState.Inst.StartCoroutine( ShowPlayerNameAndWeapon() );

		{
			// flip hero weapon image & card name
			FlipTroopWeaponImage();
		}
		// The event icon appears only for TeamIndex 1, outside training, when killing the PvP hero
		// yields an event point.
		if ( EventTroopIcon != null )
		{
			// set the event icon
			EventTroopIcon.gameObject.SetActive( TeamIndex == 1 && 
										 	!GWGameState.Inst.IsTraining &&
										 	GWGameState.Inst.DoesKillingTroopGiveEventPoint(GWHeroDataProgress.PvPHeroProgress) );
		}
	}

	protected override void SetupTroop()
	{
		base.SetupTroop();
		
		FlipTroopWeaponImage();

		GWTroopDataProgress troopProgress = null;
		if (GWGameState.Inst.PvPUserData != null && GWGameState.Inst.PvPUserData.Troops != null)
		{
			// find the opponent troop (just in case this is opponent troop)
			troopProgress = GWGameState.Inst.PvPUserData.GetTroopProgress(TroopData.Id, false, TeamData != null ? TeamData.Class : string.Empty);
		}
		if (troopProgress == null)
		{
			// just use the player troop
			troopProgress = new GWTroopDataProgress();
			troopProgress.TroopData = TroopData;
		}

		// set the event icon
		if ( EventTroopIcon != null )
		{
			EventTroopIcon.gameObject.SetActive( TeamIndex == 1 && 
										 	!GWGameState.Inst.IsTraining &&
										 	GWGameState.Inst.DoesKillingTroopGiveEventPoint(troopProgress) );
		}
	}

	/// <summary>
	/// For TeamIndex 1 it negates the image's x scale and the x positions of the label and icon, so
	/// each call toggles the mirroring rather than setting it.
	/// </summary>
	void FlipTroopWeaponImage()
	{
		if (TeamIndex == 1)
		{
			var scale = Image.transform.localScale;
			scale.x *= -1f;
			Image.transform.localScale = scale;
			Name.alignment = NGUIText.Alignment.Right;
			Name.transform.localPosition = new Vector3(-Name.transform.localPosition.x, Name.transform.localPosition.y);
			Icon.transform.localPosition = new Vector3(-Icon.transform.localPosition.x, Icon.transform.localPosition.y);
		}
	}

	private void ResetCycleNameCoroutine()
	{
		if ( cycleNameCoroutine != null )
		{
			GWGameState.Inst.StopCoroutine( cycleNameCoroutine);  
			cycleNameCoroutine = null;

			// The cycle may have been stopped partway through a fade, so the label's alpha is put
			// back to 1.
			if (Name != null)
			{
				Color textColor = Name.color;
				textColor.a = 1f;
				Name.color = textColor;
			}
		}
	}

	/// <summary>
	/// Ends at once without user data or a name. Otherwise it loops forever: it polls once a second
	/// while the slot is inactive, shows the text for 5 seconds, fades out over 0.5 seconds, swaps
	/// to the other entry (0, 1, 0, ...) and fades back in.
	/// </summary>
	IEnumerator ShowPlayerNameAndWeapon(float showDuration = 5f, float fadeDuration = 0.5f)
	{
		if ( TeamList == null || TeamList.UserData == null || string.IsNullOrEmpty( TeamList.UserData.Name ) )
		{
			cycleNameCoroutine = null;
			yield break;
		}

		int index = 0;
		string[] cycleNames = new string[]
		{
			Name.GetText(),
			LocalizationMgr.GetText( TeamList.UserData.Name ) // username
		};

		var showDurationYield = new WaitForSeconds(showDuration);
		while (true)
		{
			// only show name & weapon when active
			while ( !cachedGameObject.activeInHierarchy )
			{
				yield return HelperFunctions.WaitOneSecond;
			}

			// wait
			yield return showDurationYield;

			// fade out
			yield return HelperFunctions.FadeWidget(Name, Name.alpha, 0.0f, fadeDuration );

			// change text
			index = (index + 1) % cycleNames.Length;
			Name.text = cycleNames[index];

			// fade in
			yield return HelperFunctions.FadeWidget(Name, Name.alpha, 1.0f, fadeDuration);
		}
	}

	/// <summary>
	/// The card goes back to the pool only while its manager still exists, and the coroutine is
	/// stopped only while the game state exists, since either may already be gone during teardown.
	/// </summary>
	void OnDestroy()
	{
		if ( TroopCard != null && TroopCardMgr.Inst != null)
		{
			TroopCardMgr.ReturnTroopCard(TroopCard);
			TroopCard = null;
		}

		if ( GWGameState.Inst != null )
		{
			ResetCycleNameCoroutine();
		}
	}

	/// <summary>
	/// Exactly one of the card holder and the list row is active at a time.
	/// </summary>
	protected void SetListItemDisplayActive( bool showListItem )
	{
		CardHolder.SetActive(!showListItem);
		ListItemParent.SetActive(showListItem);
	}

	/// <summary>
	/// Returns any previous card first. Ids below BASE_TROOP_ID get the small arena style with
	/// hero-weapon content; others get the large style with troop content. The card is placed at
	/// CardHolder's origin at 0.55 scale.
	/// </summary>
	void CreateTroopCard( int troopId )
	{
		if (TroopCard != null)
		{
			TroopCardMgr.ReturnTroopCard(TroopCard);
			TroopCard = null;
		}

		TroopCard = TroopCardMgr.InitTroopCard(CardHolder, troopId < GWTroopData.BASE_TROOP_ID ?	 global::TroopCard.CardStyles.ArenaCardSmall : global::TroopCard.CardStyles.ArenaCardLarge, null, false);
		TroopCard.transform.localPosition = Vector3.zero;
		TroopCard.transform.localScale = new Vector3(0.55f, 0.55f, 0.55f);
		if (troopId < GWTroopData.BASE_TROOP_ID)
		{
			Weapon weapon = GWGameState.Inst.WorldData.GetWeapon(troopId);
			TroopCard.InitHeroWeapon(TeamList.Parent as GWMenu, weapon.Id);
		}
		else
		{
			TroopCard.Init(TeamList.Parent as GWMenu, troopId, global::TroopCard.CardStyles.LargeTroop, 0, false, false);
		}
	}

	/// <summary>
	/// Widgets added after the cache was filled are not adjusted. The card receives the same
	/// offset.
	/// </summary>
	void AdjustWidgetDepths( int depthAdjustment )
	{
		if ( childWidgets == null )
		{
			childWidgets = GetComponentsInChildren<UIWidget>(true);
		}

		// adjust widget depths
		foreach (UIWidget widget in childWidgets) 
		{
			widget.depth += depthAdjustment;
		}

		if (TroopCard != null) 
		{
			TroopCard.SetUIDepth( depthAdjustment );
		}
	}

	/// <summary>
	/// Right- and middle-button drags are ignored. Reordering mirrors whether drag sorting was
	/// enabled by Init, and it gates OnDrag and OnDragEnd.
	/// </summary>
	public virtual void OnDragStart()
	{
		if (UICamera.currentTouchID == -2 || UICamera.currentTouchID == -3) // -2 is rightMouseButton, -3 is middleMouseButton
		{
			return;
		}
		Reordering = DragDropController.enabled;
		if ( !Reordering )
		{
			return;
		}

		// create the troop card to display during re-order
		CreateTroopCard( IsWeapon ? WeaponData.Id : TroopData.Id );

		AdjustWidgetDepths( DRAG_WIDGET_DEPTH_ADJUSTMENT );

		// let the top screens troopCollection script know we are dragging something.
		var menu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() as TroopCollectionMenu;
		if (menu != null)
		{
			//Check if we are already dragging something before we begin our drag operation.
			if (menu.DraggedObject != null)
			{
				// Ends any drag already in progress by sending it OnDragEnd before this one claims
				// the menu.
				UICamera.Notify(menu.DraggedObject, "OnDragEnd", null); //cancel it
			}
			
			menu.DraggedObject = this.gameObject;
		}
	}

	/// <summary>
	/// Inside a scroll view the drag goes to the base handling and is not treated as a reorder.
	/// </summary>
	protected override void OnDrag(Vector2 dragDelta)
	{
		if (ParentDragScrollView != null)
		{
			base.OnDrag(dragDelta);
			return;
		}

		if (!Reordering)
		{
			return;
		}

		// deactivate/activate drag and drop list items if hero card is being displayed
		if( transform.localPosition.x < CardSwapXValue )
		{
			if( CardHolder.activeSelf )
			{
				SetListItemDisplayActive( true );
			}
		} else if( !CardHolder.activeSelf ) {
			SetListItemDisplayActive( false );
		}
	}

	/// <summary>
	/// The drop target is the TeamListTroop under the pointer, if any. The final flag is true when
	/// the drop lands on no item while the card is showing.
	/// </summary>
	protected virtual void OnDragEnd()
	{
		if ( !Reordering )
		{
			return;
		}
		Reordering = false;

		// send message to teamlist 
		TeamListTroop dropTeamItem = (UICamera.hoveredObject != null) ? UICamera.hoveredObject.GetComponent<TeamListTroop>() : null;
		TeamList.OnTroopItemDragSort(this, dropTeamItem, dropTeamItem == null && CardHolder.activeSelf );
		SetListItemDisplayActive(true);
		
		// Depths are lowered only after 0.15 seconds rather than at once.
		HelperFunctions.DoActionAfterDelay(()=>
		{				
			AdjustWidgetDepths( -DRAG_WIDGET_DEPTH_ADJUSTMENT );
		}, 0.15f );

		// Destroy the troop card
		if (TroopCard != null)
		{
			TroopCardMgr.ReturnTroopCard(TroopCard);
			TroopCard = null;
		}

		// notify troop collection that the dragged object is no longer being dragged
		var menu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() as TroopCollectionMenu;
		if (menu != null)
		{
			// Clears the menu's dragged object only if it still refers to this item.
			if (menu.DraggedObject == this.gameObject)
			{
				menu.DraggedObject = null;
			}
		}
	}

}
