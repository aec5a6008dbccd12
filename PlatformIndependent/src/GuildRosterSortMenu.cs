/*
 * Runs a slide-in panel that picks how the guild roster is sorted: a field, a direction and, for
 * gold, seals and trophies, a weekly or total timeframe. The toggle callbacks only record choices
 * in private fields. Nothing reaches the roster until ApplyFilterAndClose, which the North button
 * also triggers, calls Sort and then slides the panel out. Selecting a field that uses a timeframe
 * shows the timeframe row and rewires the controller links of the field toggles to it; other
 * fields hide that row and link back to the direction row. Back closes without applying anything.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GuildRosterSortMenu : GWMenu
{
	/// <summary>
	/// Carries the roster tab whose sort methods Sort calls. Null data or a null tab leaves the
	/// menu uninitialised.
	/// </summary>
	public class InitData : GWMenuData
	{
		public GuildMenuTabRoster CollectionMenu;

		public InitData(GuildMenuTabRoster collectionMenu)
		{
			CollectionMenu = collectionMenu;
		}
	}

	/// <summary>
	/// UNSELECTED_ALPHA doubles as the slide duration in SlideOn, which is 0.25 seconds.
	/// </summary>
	public const float UNSELECTED_ALPHA = .25f;
	public const float SELECTED_ALPHA = 1f;

	public GuildMenuTabRoster.FilterData FilterData;
	public GWToggle[] ToggleOnFilters;
	public GWToggle[] ToggleOnTimeframes;
	public GWToggle[] ToggleOnDirections;

	public GameObject TimeframeSorts;

	public GWButton KingdomDropMenu;
	public GWButton TroopTypeDropMenu;
	public GWButton SortByDropMenu;
	public GWInputField KeywordField;

	public UISprite BackgroundSprite;
	public DropDownOptionsMenu DropDownMenuPrefab;

	private GuildMenuTabRoster RosterMenu;
	/// <summary>
	/// Choices start as Level and Ascending. sortTimeframe starts at the enum member with value
	/// zero.
	/// </summary>
	private GuildMenuTabRoster.SortOrders sortType = GuildMenuTabRoster.SortOrders.Level;
	private GuildMenuTabRoster.SortDirection sortDirection = GuildMenuTabRoster.SortDirection.Ascending;
	private GuildMenuTabRoster.SortTimeframe sortTimeframe;
	private List<DropDownOptionsMenu.Option> SortByMenuOptions = new List<DropDownOptionsMenu.Option>();

	/// <summary>
	/// Guards SlideOn: a slide requested while one is running is dropped. For example, CloseMenu
	/// during the slide-in does nothing.
	/// </summary>
	private bool Transitioning;

	public override void InitialiseMenuData(GWMenuData menuData)
	{
		var data = menuData as InitData;

		if (data == null || data.CollectionMenu == null)
		{
			return;
		}

		this.RosterMenu = data.CollectionMenu;
		this.Init(data.CollectionMenu);
	}

	private void Init(GuildMenuTabRoster collectionMenu)
	{
		RosterMenu = collectionMenu;

		// Marks the first toggle of each group as selected; these assignments do not set the
		// recorded sort fields here.
		ToggleOnFilters[0].Toggled = true;
		ToggleOnDirections[0].Toggled = true;
		ToggleOnTimeframes[0].Toggled = true;

		// initial selected element is the closed menu button
		this.SelectedElement = InitialSelectedElement;
	}

	public override void OnPush()
	{
		base.OnPush();

		StartCoroutine(SlideOn(slideIn: true));
	}

	public override void OnPop()
	{
		// nothing to do because we don't want to keep state of filters from one time to the next
	}

	public override void CloseMenu()
	{
		// Slides out first. base.CloseMenu runs only when the slide finishes.
		StartCoroutine(SlideOn(closeOnFinish: true));
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		// for back, close the menu. No changes apply
		if (controllerEvent.IsBackButton)
		{
			CloseMenu();
			return true;
		}

		// Before the base class moves the selection, the neighbour in that direction gets its
		// reverse link pointed back at the current element. That way, moving down and then up
		// returns to the same toggle, even when several toggles share one neighbour.
		if (controllerEvent.Button == GameController.Buttons.DPadUp)
		{
			GWMenuElement selectedElement = this.SelectedElement;

			if ((selectedElement != null) && (selectedElement.LinkUp != null))
			{
				selectedElement.LinkUp.LinkDown = selectedElement;
			}
		}
		else if (controllerEvent.Button == GameController.Buttons.DPadDown)
		{
			GWMenuElement selectedElement = this.SelectedElement;

			if ((selectedElement != null) && (selectedElement.LinkDown != null))
			{
				selectedElement.LinkDown.LinkUp = selectedElement;
			}
		}
		else if (controllerEvent.Button == GameController.Buttons.North)
		{
			ApplyFilterAndClose();
			return true;
		}

		return base.OnControllerEvent(controllerEvent);
	}

	public void ApplyFilterAndClose()
	{
		Sort();
		CloseMenu();
	}

	/// <summary>
	/// SortByName receives true when the direction is not descending, while every other sort
	/// receives true when it is descending. Gold, Seal and Trophy sort only for Weekly or Total.
	/// LastActive and unknown values leave the roster unchanged.
	/// </summary>
	private void Sort()
	{
		switch (sortType)
		{
			case GuildMenuTabRoster.SortOrders.Name:
				RosterMenu.SortByName(sortDirection != GuildMenuTabRoster.SortDirection.Decending);
				break;
			case GuildMenuTabRoster.SortOrders.Rank:
				RosterMenu.SortByRank(sortDirection == GuildMenuTabRoster.SortDirection.Decending);
				break;
			case GuildMenuTabRoster.SortOrders.Level:
				RosterMenu.SortByLevel(sortDirection == GuildMenuTabRoster.SortDirection.Decending);
				break;
			case GuildMenuTabRoster.SortOrders.Gold:
				if (sortTimeframe == GuildMenuTabRoster.SortTimeframe.Weekly)
				{
					RosterMenu.SortByGoldWeekly(sortDirection == GuildMenuTabRoster.SortDirection.Decending);
				}
				else if (sortTimeframe == GuildMenuTabRoster.SortTimeframe.Total)
				{
					RosterMenu.SortByGoldTotal(sortDirection == GuildMenuTabRoster.SortDirection.Decending);
				}
				break;
			case GuildMenuTabRoster.SortOrders.Seal:
				if (sortTimeframe == GuildMenuTabRoster.SortTimeframe.Weekly)
				{
					RosterMenu.SortBySealsWeekly(sortDirection == GuildMenuTabRoster.SortDirection.Decending);
				}
				else if (sortTimeframe == GuildMenuTabRoster.SortTimeframe.Total)
				{
					RosterMenu.SortBySealsTotal(sortDirection == GuildMenuTabRoster.SortDirection.Decending);
				}
				break;
			case GuildMenuTabRoster.SortOrders.Trophy:
				if (sortTimeframe == GuildMenuTabRoster.SortTimeframe.Weekly)
				{
					RosterMenu.SortByTrophiesWeekly(sortDirection == GuildMenuTabRoster.SortDirection.Decending);
				}
				else if (sortTimeframe == GuildMenuTabRoster.SortTimeframe.Total)
				{
					RosterMenu.SortByTrophiesTotal(sortDirection == GuildMenuTabRoster.SortDirection.Decending);
				}
				break;
			case GuildMenuTabRoster.SortOrders.LastActive:
					break;
			 default:
				break;
		}
	}

	public void ToggleLevel(bool toggled)
	{
		// Level, Name and Rank use no timeframe, so they hide that row and relink to the
		// directions. The untoggle callback (false) changes nothing.
		if (TimeframeSorts.activeInHierarchy && toggled)
		{
			TimeframeSorts.SetActive(false);
			ChangeLinks(false);
		}

		if (toggled)
		{
			sortType = GuildMenuTabRoster.SortOrders.Level;
		}
	}

	public void ToggleAlphabetical(bool toggled)
	{
		if (TimeframeSorts.activeInHierarchy && toggled)
		{
			TimeframeSorts.SetActive(false);
			ChangeLinks(false);
		}
		if (toggled)
		{
			sortType = GuildMenuTabRoster.SortOrders.Name;
		}
	}

	public void ToggleRank(bool toggled)
	{
		if (TimeframeSorts.activeInHierarchy && toggled)
		{
			TimeframeSorts.SetActive(false);
			ChangeLinks(false);
		}

		if (toggled)
		{
			sortType = GuildMenuTabRoster.SortOrders.Rank;
		}

	}

	public void ToggleGold(bool toggled)
	{
		// Gold, Seals and Trophies show the timeframe row and relink to it when it was hidden.
		if (!TimeframeSorts.activeInHierarchy && toggled)
		{
			TimeframeSorts.SetActive(true);
			ChangeLinks(true);
		}
		if (toggled){
			sortType = GuildMenuTabRoster.SortOrders.Gold;
		}
	}

	public void ToggleSeals(bool toggled)
	{
		if (!TimeframeSorts.activeInHierarchy && toggled)
		{
			TimeframeSorts.SetActive(true);
			ChangeLinks(true);
		}
		if (toggled)
		{
			sortType = GuildMenuTabRoster.SortOrders.Seal;
		}
	}

	public void ToggleTrophies(bool toggled)
	{
		if (!TimeframeSorts.activeInHierarchy && toggled)
		{
			TimeframeSorts.SetActive(true);
			ChangeLinks(true);
		}
		if (toggled)
		{
			sortType = GuildMenuTabRoster.SortOrders.Trophy;
		}
	}

	/// <summary>
	/// Direction and timeframe toggles record only the toggled-on call.
	/// </summary>
	public void ToggleAscending(bool toggled)
	{
		if (toggled)
		{
			sortDirection = GuildMenuTabRoster.SortDirection.Ascending;
		}
	}

	public void ToggleDescending(bool toggled)
	{
		if (toggled)
		{
			sortDirection = GuildMenuTabRoster.SortDirection.Decending;
		}

	}

	public void ToggleWeekly(bool toggled)
	{
		if (toggled)
		{
			sortTimeframe = GuildMenuTabRoster.SortTimeframe.Weekly;
		}
	}

	public void ToggleTotal(bool toggled)
	{
		if (toggled)
		{
			sortTimeframe = GuildMenuTabRoster.SortTimeframe.Total;
		}
	}

	/// <summary>
	/// The field toggles are split by integer division into two groups. The first group links down
	/// to index 0 of the target row and the rest to index 1; the row's two toggles link up to the
	/// first and last field. For example, 6 fields and 2 timeframes gives 3 per group: fields 0 to
	/// 2 link to timeframe 0 and fields 3 to 5 to timeframe 1.
	/// </summary>
	private void ChangeLinks(bool timeframeTurnedOn)
	{
		if (timeframeTurnedOn)
		{
			var numFiltersPerTimeframe = ToggleOnFilters.Length / ToggleOnTimeframes.Length;

			for (var i = 0; i < ToggleOnFilters.Length; ++i)
			{
				if (i < numFiltersPerTimeframe)
				{
					ToggleOnFilters[i].LinkDown = ToggleOnTimeframes[0];
				}
				else
				{
					ToggleOnFilters[i].LinkDown = ToggleOnTimeframes[1];
				}
			}

			ToggleOnTimeframes[0].LinkUp = ToggleOnFilters[0];
			ToggleOnTimeframes[1].LinkUp = ToggleOnFilters[ToggleOnFilters.Length - 1];
		}
		else
		{
			var numFiltersPerDirection = ToggleOnFilters.Length / ToggleOnDirections.Length;

			for (var i = 0; i < ToggleOnFilters.Length; ++i)
			{
				if (i < numFiltersPerDirection)
				{
					ToggleOnFilters[i].LinkDown = ToggleOnDirections[0];
				}
				else
				{
					ToggleOnFilters[i].LinkDown = ToggleOnDirections[1];
				}
			}

			ToggleOnDirections[0].LinkUp = ToggleOnFilters[0];
			ToggleOnDirections[1].LinkUp = ToggleOnFilters[ToggleOnFilters.Length - 1];
		}
	}

	public void InitSortByOptions()
	{
		for (var i = 0; i < 11; ++i)
		{
			AddSortByMenuOption((TroopCollectionMenu.SortOrders)i, ref this.SortByMenuOptions);
		}
	}

	private void AddSortByMenuOption(TroopCollectionMenu.SortOrders sortOrder, ref List<DropDownOptionsMenu.Option> options)
	{
	}

	// -- these don't do anything, but need to be here for the TroopCollectionMenu filter menu prefab

	public TroopCollectionMenu.FilterData.ShowType ShowTypeOwned { get { return TroopCollectionMenu.FilterData.ShowType.Owned; } }
	public TroopCollectionMenu.FilterData.ShowType ShowTypeUnowned { get { return TroopCollectionMenu.FilterData.ShowType.Unowned; } }
	public TroopCollectionMenu.FilterData.ShowType ShowTypeAll { get { return TroopCollectionMenu.FilterData.ShowType.All; } }

	public void SetShowType(bool toggledOn, TroopCollectionMenu.FilterData.ShowType showType)
	{
		if (!toggledOn)
		{
			return;
		}
	}

	private Vector3 GetDropMenuPosition(GWButton dropMenuButton)
	{
		// convert the drop menu button's position into our frame of reference
		var pos = MenuSystem.transform.InverseTransformPoint(dropMenuButton.transform.position);

		// compensate for pivot shift
		var pivotShift = (dropMenuButton.Background.pivotOffset.x - .5f) * dropMenuButton.Background.width;
		pos -= new Vector3(pivotShift, dropMenuButton.Background.height / 2.0f);

		return pos;
	}

	/// <summary>
	/// The background moves along x between on-screen, flush with the right edge, and off-screen,
	/// past the edge by half its width plus 10. With a window 1600 wide and a background 400 wide,
	/// panelSide is 800, the on-screen x is 600 and the off-screen x is 1010. A slide-in starts
	/// off-screen; a slide-out starts from the current position.
	/// </summary>
	private IEnumerator SlideOn(bool slideIn = false, bool closeOnFinish = false)
	{
		if (Transitioning)
		{
			yield break;
		}

		Transitioning = true;

		var panelSide = GetComponent<UIPanel>().GetWindowSize().x / 2.0f;
		var halfBackgroundWidth = BackgroundSprite.width / 2f;
		var startPos = slideIn ? new Vector3(panelSide + (halfBackgroundWidth) + 10f, 0f) : BackgroundSprite.transform.localPosition;
		var endPos = slideIn ? panelSide - halfBackgroundWidth : panelSide + (halfBackgroundWidth) + 10f;
		BackgroundSprite.transform.localPosition = startPos;
		// iTween animates only local x, with easeOutExpo over 0.25 seconds, and the coroutine
		// waits the same time before closing or clearing Transitioning.
		iTween.MoveTo(BackgroundSprite.gameObject,
			iTween.Hash("islocal", true,
						"x", endPos,
						"time", UNSELECTED_ALPHA,
						"easetype", iTween.EaseType.easeOutExpo));

		yield return new WaitForSeconds(UNSELECTED_ALPHA);

		if (closeOnFinish)
		{
			base.CloseMenu();
		}

		Transitioning = false;
	}
}
