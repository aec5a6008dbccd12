/*
 * Lets the player edit the troop collection's filter for troops, weapons, pets or banners, then
 * hands the result back to the collection menu. Init loads FilterData from the collection menu's
 * ActiveFilter and mirrors it onto the mana cycle buttons and toggles. For pet and banner filters
 * it also hides rows and relinks controller navigation around them. Button callbacks, dropdown
 * option delegates and controller buttons all write into the one shared FilterData, and
 * ApplyFilterAndClose passes that object to TroopCollectionMenu.OnApplyFilter before sliding the
 * panel out. InitialiseMenuData must succeed before the handlers run, because several of them read
 * CollectionMenu, which only Init sets.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using System.Linq;

public class TroopCollectionFilterMenu : GWMenu
{
    /// <summary>
    /// Carries the collection menu to filter. InitialiseMenuData ignores data of any other type, or
    /// data with a null CollectionMenu, and in that case leaves the menu uninitialised.
    /// </summary>
    public class InitData : GWMenuData
    {
        public TroopCollectionMenu CollectionMenu;
        public InitData(TroopCollectionMenu collectionMenu)
        {
            CollectionMenu = collectionMenu;
        }
    }
    /// <summary>
    /// UNSELECTED_ALPHA is also passed to the slide tween in SlideOn.
    /// </summary>
    public const float UNSELECTED_ALPHA = 0.25f;
    public const float SELECTED_ALPHA = 1f;
    /// <summary>
    /// Slot indexes into the two small arrays in OnSuggestABanner. Slot 0 holds the colour on the
    /// most troops and slot 1 the runner-up; the literal index 2 holds the least common colour.
    /// </summary>
    private const int MINUS_MANA_TROOP_COUNT = 0;
    private const int SECOND_MANA_TROOP_COUNT = 1;

    /// <summary>
    /// The filter being edited. Every handler here reads or writes it, and ApplyFilterAndClose
    /// hands this same object to the collection menu. Its ManaColors buttons, Keyword field and
    /// SaveFilterButton are also driven from here.
    /// </summary>
    public TroopCollectionMenu.FilterData FilterData;

    // Mana Filters
    public GameObject ToggleOnMustUseManaColoursParent;
    /// <summary>
    /// Index 0 means any listed colour and index 1 means all colours must be used, matching
    /// FilterUseAllManaColours false and true. Only element 1 gets the OnToggle handler, and that
    /// handler copies its toggled state into the filter.
    /// </summary>
    public GWToggle[] ToggleOnMustUseManaColours;
    /// <summary>
    /// Indexed by the integer value of FilterData.ShowType, so the order of these toggles must
    /// match that enum.
    /// </summary>
    public GWToggle[] ToggleOnVisibility;
    /// <summary>
    /// While one of these elements is selected, the West button reset does nothing.
    /// </summary>
    public GWMenuElement[] InvalidResetCurrentFilterItems;
    public GWSizer FilterOptionsSizer;

    // Kingdom Filter STart
    public GameObject KingdomDropParentObject;
    public GWButton KingdomDropMenu;
    /// <summary>
    /// Each options list is filled on the first open of its dropdown and reused afterwards.
    /// </summary>
    List<DropDownOptionsMenu.Option> KingdomMenuOptions = new List<DropDownOptionsMenu.Option>();

    // Troop Type Filter Start
    public GameObject TroopTypeParentObject;
    public UILabel TypeLabel;
    public GWButton TroopTypeDropMenu;
    List<DropDownOptionsMenu.Option> TroopTypeMenuOptions = new List<DropDownOptionsMenu.Option>();

    // Spell Effect Filter Start
    public GameObject SpellEffectParentObject;
    public GWButton SpellEffectDropMenu;
    List<DropDownOptionsMenu.Option> SpellEffectMenuOptions = new List<DropDownOptionsMenu.Option>();

    // Sort By Filters Start
    public GameObject SortByParentObject;
    public GWButton SortByDropMenu;
    List<DropDownOptionsMenu.Option> SortByMenuOptions = new List<DropDownOptionsMenu.Option>();

    // Keyword
    public GWInputField KeywordField;
    public GWButton SuggestABannerBtn;

    // Background Animation
    public UISprite BackgroundSprite;
    public UIWidget Backfill;

    public DropDownOptionsMenu DropDownMenuPrefab;

    public GameObject SaveFilterGroup;
    public GWButton ApplyFilterButton;
    public GWButton ResetFilterButton;

    TroopCollectionMenu CollectionMenu;

    /// <summary>
    /// Invoked by ResetCurrentFilter when the selected element is neither a mana button nor the
    /// keyword field. The public *Fn properties return reset methods that fit this slot.
    /// </summary>
    Action ResetCurrentFilterAction;

    /// <summary>
    /// True while SlideOn is animating. Any SlideOn call that starts during that time exits at
    /// once.
    /// </summary>
    bool Transitioning;

    #region Enums
    /// <summary>
    /// These values are the integer states of the GWButtonCycleState mana buttons and of the
    /// Cycle*Mana callbacks. Off must stay the lowest value, because CycleManaColour treats any
    /// state above Off as active.
    /// </summary>
    enum ManaFilterButtonStates
    {
        Off,
        Include,
        Exclude,
    }
    #endregion //Enums

    public override void InitialiseMenuData(GWMenuData menuData)
    {
        InitData initData = menuData as InitData;

        if (initData == null || initData.CollectionMenu == null)
        {
            return;
        }

        Init(initData.CollectionMenu);
    }

    private void Init(TroopCollectionMenu collectionMenu)
    {
        // Store Collection menu reference so we can apply filters to it
        CollectionMenu = collectionMenu;

		// The working filter is initialised from the collection's currently active filter. All
		// button states below are derived from it.
		FilterData.Init(CollectionMenu.ActiveFilter);

        if( FilterData.FilterShowWeapons)
        {
            // Need to use the weapon kingdom and type if the selected filter is creating weapons
            FilterData.FilterWeaponKingdom = FilterData.FilterWeaponKingdom;
            FilterData.FilterWeaponType = FilterData.FilterWeaponType;
        }

        // Lights the Include state for each included colour. The bounds check skips colour values
        // that have no button.
        for (int i = 0; i < FilterData.FilterManaColor.Count; i++)
        {
            if ((int)FilterData.FilterManaColor[i] < FilterData.ManaColors.Length)
            {
                FilterData.ManaColors[(int)FilterData.FilterManaColor[i]].SetState((int)ManaFilterButtonStates.Include);
            }
        }

        // This loop runs after the include loop, so a colour listed both as included and excluded
        // ends up showing Exclude.
        for (int i = 0; i < FilterData.FilterExcludeManaColor.Count; i++)
        {
            if ((int)FilterData.FilterExcludeManaColor[i] < FilterData.ManaColors.Length)
            {
                FilterData.ManaColors[(int)FilterData.FilterExcludeManaColor[i]].SetState((int)ManaFilterButtonStates.Exclude);
            }
        }

        // In troop mode, colours the troops require are forced to Include after both loops,
        // overriding any Exclude. In weapon mode they are left alone.
        bool findTroopMana = !FilterData.FilterShowWeapons;
        if (findTroopMana)
        {
            for (int i = 0; i < FilterData.RequiredTroopManaColors.Count; i++)
            {
                if ((int)FilterData.RequiredTroopManaColors[i] < FilterData.ManaColors.Length)
                {
                    FilterData.ManaColors[(int)FilterData.RequiredTroopManaColors[i]].SetState((int)ManaFilterButtonStates.Include);
                }
            }
        }

        // The handler is attached after the initial Toggled write. OnPop detaches it, so each Init
        // should be paired with a pop.
        ToggleOnMustUseManaColours[FilterData.FilterUseAllManaColours ? 1 : 0].Toggled = true;
        ToggleOnMustUseManaColours[1].OnToggle += ToggleOnMustUseAllColours;

        // A FilterVisible value with no matching toggle leaves every visibility toggle as it was.
        if ((int)FilterData.FilterVisible < ToggleOnVisibility.Length)
        {
            ToggleOnVisibility[((int)FilterData.FilterVisible)].Toggled = true;
        }

        SelectedElement = InitialSelectedElement;

        SuggestABannerBtn.gameObject.SetActive(FilterData.IsBannerFilter);
        // Chooses the localisation ID for the type row: pets first, then weapons, then troops.
        TypeLabel.TextId(FilterData.IsPetFilter ? "[PET_TYPE]" : FilterData.FilterShowWeapons ? "[FILTER_WEAPONTYPE]" : "[FILTER_TROOPTYPE]");

        // Pet filters hide the must-use toggles and the spell effect row. The mana buttons take
        // over the hidden toggles' down link, and the kingdom dropdown links up to the first mana
        // button.
        if(FilterData.IsPetFilter)
        {
            for (int i = 0; i < FilterData.ManaColors.Length; i++)
            {
                FilterData.ManaColors[i].LinkDown = ToggleOnMustUseManaColours[0].LinkDown;
            }
            KingdomDropMenu.LinkUp = FilterData.ManaColors[0];

            ToggleOnMustUseManaColoursParent.SetActive(false);
            // Joins the spell effect row's upper and lower neighbours to each other, so D-pad
            // movement skips the hidden row in both directions.
            if (SpellEffectDropMenu.LinkUp != null)
                SpellEffectDropMenu.LinkUp.LinkDown = SpellEffectDropMenu.LinkDown;
            if (SpellEffectDropMenu.LinkDown != null)
                SpellEffectDropMenu.LinkDown.LinkUp = SpellEffectDropMenu.LinkUp;
            SpellEffectParentObject.SetActive(false);
        }
        else if (FilterData.IsBannerFilter)
        {
            // Pairs the must-use toggles with the visibility toggles by index, clamping to the
            // last element of the shorter array. For example, with 2 must-use toggles and 3
            // visibility toggles, visibility toggle 2 links up to must-use toggle 1.
            for (int i = 0; i < ToggleOnMustUseManaColours.Length; i++)
            {
                ToggleOnMustUseManaColours[i].LinkDown = ToggleOnVisibility[Mathf.Min(i, ToggleOnVisibility.Length - 1)];
            }

            for (int i = 0; i < ToggleOnVisibility.Length; i++)
            {
                ToggleOnVisibility[i].LinkUp = ToggleOnMustUseManaColours[Mathf.Min(i, ToggleOnMustUseManaColours.Length - 1)];
            }

            // Banner filters keep only the mana, visibility and keyword controls. The four
            // dropdown rows are hidden.
            KingdomDropParentObject.gameObject.SetActive(false);
            TroopTypeParentObject.gameObject.SetActive(false);
            SpellEffectParentObject.gameObject.SetActive(false);
            SortByParentObject.gameObject.SetActive(false);
            FilterOptionsSizer.ItemSpacing = 45;

            // A team counts only when one is selected and it has team data. Suggest is unavailable
            // without it, or when the team has zero troops, which is the same check
            // OnSuggestABanner repeats.
            Team selectedTeam = CollectionMenu.TeamList.TeamIsSelected && CollectionMenu.TeamList.SelectedTeam != null ? CollectionMenu.TeamList.SelectedTeam.TeamData : null;
            SuggestABannerBtn.Disabled = selectedTeam == null || selectedTeam.GetNumTroops() == 0;

            // Navigation runs keyword, then Suggest, then the apply and reset buttons, because the
            // rows that sat between them are hidden.
            KeywordField.LinkDown = SuggestABannerBtn;
            ApplyFilterButton.LinkUp = SuggestABannerBtn;
            ResetFilterButton.LinkUp = SuggestABannerBtn;
        }

        DisableButtonsIfRequired();

        // Refreshes the layout after rows were hidden, so the remaining rows close up.
        FilterOptionsSizer.ForceRefresh();
    }

    public override void OnPush()
    {
        base.OnPush();
        // Slides the panel in whenever the menu is pushed.
        StartCoroutine(SlideOn(true));
    }

    public override void OnPop()
    {
        // Undoes the subscription made in Init, so a reused menu object does not keep a stale
        // handler.
        ToggleOnMustUseManaColours[1].OnToggle -= ToggleOnMustUseAllColours;
    }

    public override void CloseMenu()
    {
        // Closing is deferred: SlideOn animates the panel out and only then calls base.CloseMenu.
        StartCoroutine(SlideOn(false, true));
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (controllerEvent.IsBackButton)
        {
            CloseMenu();
            return true;
        }
        else if (controllerEvent.Button == GameController.Buttons.DPadDown)
        {
            // Gives us a circular linking of the current menu element that
            // guarantees links in both directions
            if (SelectedElement != null && SelectedElement.LinkDown != null)
            {
                SelectedElement.LinkDown.LinkUp = SelectedElement;
            }
        }
        else if (controllerEvent.Button == GameController.Buttons.DPadUp)
        {
            // Gives us a circular linking of the current menu element that
            // guarantees links in both directions
            if (SelectedElement != null && SelectedElement.LinkUp != null)
            {
                SelectedElement.LinkUp.LinkDown = SelectedElement;
            }
        }
        else
        {
            // Face buttons map to actions: North applies and closes, West resets whatever is
            // selected, and the right bumper saves. These are consumed and never reach the base
            // class.
            if (controllerEvent.Button == GameController.Buttons.North)
            {
                ApplyFilterAndClose();
                return true;
            }
            else if (controllerEvent.Button == GameController.Buttons.West)
            {
                ResetCurrentFilter();
                return true;
            }
            else if (controllerEvent.Button == GameController.Buttons.RightBumper)
            {
                // The bumper is consumed even when the save group is hidden, so the base class
                // never sees it here.
                if (SaveFilterGroup.activeSelf)
                {
                    OnSaveFilter();
                }
                return true;
            }
        }

        return base.OnControllerEvent(controllerEvent);
    }

    protected void DisableButtonsIfRequired()
    {
        if (FilterData == null)
            return;

        // A disable flag locks the kingdom or type dropdown only in troop mode. Weapon filters
        // keep both usable.
        KingdomDropMenu.Disabled = FilterData.DisableKingdoms && !FilterData.FilterShowWeapons;
        TroopTypeDropMenu.Disabled = FilterData.DisableTroopType && !FilterData.FilterShowWeapons;

        if (FilterData.DoTroopsHaveManaColorRequirements)
        {
            for (int i = 0; i < FilterData.ManaColors.Length; i++)
            {
                // In troop mode, each mana button for a required colour is disabled, so the
                // Include state forced in Init can't be cycled away.
                FilterData.ManaColors[i].Disabled = !FilterData.FilterShowWeapons && FilterData.RequiredTroopManaColors.Contains((GemColor)i);
            }
        }

        // Saving is offered only when no dropdown is locked and the troops carry no colour
        // requirements. A saved filter therefore never contains locked values.
        SaveFilterGroup.SetActive(!KingdomDropMenu.Disabled && !TroopTypeDropMenu.Disabled && !FilterData.DoTroopsHaveManaColorRequirements);
        if (SaveFilterGroup.activeInHierarchy && FilterData.SaveFilterButton != null)
        {
            // The save button starts disabled. OnSaveFilter writes only while it is enabled.
            FilterData.SaveFilterButton.Disabled = true;
        }
    }

    public void SetResetCurrentFilterFunction(Action resetCurrentFilterAction)
    {
        this.ResetCurrentFilterAction = resetCurrentFilterAction;
    }

    public void ResetCurrentFilter()
    {
        bool allowResetCurrent = true;
        // Any element in InvalidResetCurrentFilterItems blocks the reset entirely.
        foreach (GWMenuElement menuElement in InvalidResetCurrentFilterItems)
        {
            if (menuElement == SelectedElement)
            {
                allowResetCurrent = false;
                break;
            }
        }

        if (!allowResetCurrent)
            return;

        for (int i = 0; i < FilterData.ManaColors.Length; i++)
        {
            // A selected mana button resets all colours, but a required colour's button is
            // skipped. In that case the code falls through to the keyword check and then to
            // ResetCurrentFilterAction.
            if (SelectedElement == FilterData.ManaColors[i])
            {
                if (FilterData.RequiredTroopManaColors != null && FilterData.RequiredTroopManaColors.Contains((GemColor)i))
                    continue;

                ResetManaColors();
                return;
            }
        }

        if (SelectedElement == KeywordField)
        {
            ResetKeywordFilter();
            return;
        }

        if (ResetCurrentFilterAction != null)
        {
            ResetCurrentFilterAction();
            return;
        }
    }

    public void ResetAllFilters()
    {
        // Rebuilds FilterData defaults. The second argument is true only when the collection is in
        // weapon mode.
        FilterData.Init(true, CollectionMenu.UIMode == TroopCollectionMenu.UIModes.Weapons, false);

        // Clears every mana button, including required colours, unlike ResetManaColors. Then it
        // re-reads the toggle states from the freshly reset data.
        for (int i = 0; i < FilterData.ManaColors.Length; i++)
        {
            FilterData.ManaColors[i].SetState((int)ManaFilterButtonStates.Off);
        }

        ToggleOnMustUseManaColours[FilterData.FilterUseAllManaColours ? 1 : 0].Toggled = true;

        if ((int)FilterData.FilterVisible < ToggleOnVisibility.Length)
        {
            ToggleOnVisibility[((int)FilterData.FilterVisible)].Toggled = true;
        }
    }

    public void ApplyFilterAndClose()
    {
        // Copies the keyword text in last, so edits typed into the field are included without any
        // per-keystroke handler.
        FilterData.FilterKeyword = FilterData.Keyword.GetText();
        CollectionMenu.OnApplyFilter(FilterData);
        CloseMenu();
    }

    public void OnSaveFilter()
    {
        if (SaveFilterGroup.activeSelf && FilterData.SaveFilterButton != null && !FilterData.SaveFilterButton.Disabled)
        {
            // Pets are checked before banners, and anything else is saved as a troop filter. Each
            // kind has its own saved JSON slot holding the whole serialised FilterData.
            if (FilterData.IsPetFilter)
            {
                GWLocalSave.SavedPetsFilterJSON = GWJson.SerializeObject(FilterData);
            }
            else if (FilterData.IsBannerFilter)
            {
                GWLocalSave.SavedBannersFilterJSON = GWJson.SerializeObject(FilterData);
            }
            else
            {
                GWLocalSave.SavedTroopsFilterJSON = GWJson.SerializeObject(FilterData);
            }
            
            // Disabling the button after writing stops repeat saves while the button stays
            // disabled.
            FilterData.SaveFilterButton.Disabled = true;
        }
    }

    public void OnSuggestABanner()
    {
        // Does nothing without a selected team that has troops. The Suggest button is disabled in
        // Init for the same case.
        Team selectedTeam = CollectionMenu.TeamList.TeamIsSelected && CollectionMenu.TeamList.SelectedTeam != null ? CollectionMenu.TeamList.SelectedTeam.TeamData : null;
        if (selectedTeam == null || selectedTeam.GetNumTroops() == 0)
            return;

        // Starts from clean filters, so only the suggested colours below end up set.
        ResetAllFilters();
        
        // One counter per colour index 0 to 5, the six colours that have Cycle*Mana handlers. Each
        // counter records how many of the team's troops carry that colour.
        int[] banneredManaCounts = new int[6];

        for (int i = 0; i < selectedTeam.Troops.Length; i++)
        {
            // A null team slot is looked up as id 0.
            int troopId = selectedTeam.Troops[i] ?? 0;
            GWTroopData troopData = GWTroopDataMgr.Inst.GetTroopData(troopId);
            List<GemColor> manaColors;
            // An id with no troop data is tried as a weapon. If it is neither, it is skipped and
            // adds to no counter.
            if (troopData == null)
            {
                Weapon weapon = GWGameState.Inst.WorldData.GetWeapon(troopId);
                if (weapon != null)
                    manaColors = weapon.ManaColors.GetGemColorList();
                else
                    manaColors = null;
            }
            else
                manaColors = troopData.ManaColors.GetGemColorList();

            if (manaColors == null)
                continue;

            for (int mn = 0; mn < banneredManaCounts.Length; mn++)
            {
                if (manaColors.Contains((GemColor)mn))
                {
                    banneredManaCounts[mn]++;
                }
            }
        }

        // Slot 2's count starts at int.MaxValue so the first colour reaching that branch always
        // takes it. Slots 0 and 1 start at 0, and their colours start as the enum's zero value.
        GemColor[] filteredColors = new GemColor[3];
        int[] filteredColorCounts = new int[3] { 0, 0, int.MaxValue };

        // Strict comparisons mean ties keep the earlier index. For example, counts [3,1,0,2,0,1]
        // give slot 0 = index 0 (3), slot 1 = index 3 (2) and slot 2 = index 2 (0). Index 3
        // replaces index 1 in slot 1 because 2 > 1. Index 4's 0 does not beat slot 2's 0.
        for (int i = 0; i < banneredManaCounts.Length; i++)
        {
            if (banneredManaCounts[i] > filteredColorCounts[MINUS_MANA_TROOP_COUNT])
            {
                // When a colour takes slot 0, the old leader drops to slot 1 only if it beat slot
                // 1's count. A colour placed in slot 0 or 1 is never considered for slot 2.
                if (filteredColorCounts[MINUS_MANA_TROOP_COUNT] > filteredColorCounts[SECOND_MANA_TROOP_COUNT])
                {
                    filteredColors[SECOND_MANA_TROOP_COUNT] = filteredColors[MINUS_MANA_TROOP_COUNT];
                    filteredColorCounts[SECOND_MANA_TROOP_COUNT] = filteredColorCounts[MINUS_MANA_TROOP_COUNT];
                }

                filteredColors[MINUS_MANA_TROOP_COUNT] = (GemColor)i;
                filteredColorCounts[MINUS_MANA_TROOP_COUNT] = banneredManaCounts[i];
            }
            else if (banneredManaCounts[i] > filteredColorCounts[SECOND_MANA_TROOP_COUNT])
            {
                filteredColors[SECOND_MANA_TROOP_COUNT] = (GemColor)i;
                filteredColorCounts[SECOND_MANA_TROOP_COUNT] = banneredManaCounts[i];
            }
            else if (banneredManaCounts[i] < filteredColorCounts[2])
            {
                filteredColors[2] = (GemColor)i;
                filteredColorCounts[2] = banneredManaCounts[i];
            }
        }

        
        // The top colour is always included. The runner-up is included only when it is on at least
        // two troops. The rarest colour is excluded only when no troop carries it.
        FilterData.ManaColors[(int)filteredColors[MINUS_MANA_TROOP_COUNT]].SetState((int)ManaFilterButtonStates.Include);
        if (filteredColorCounts[SECOND_MANA_TROOP_COUNT] > 1)
        {
            FilterData.ManaColors[(int)filteredColors[SECOND_MANA_TROOP_COUNT]].SetState((int)ManaFilterButtonStates.Include);
        }
        if (filteredColorCounts[2] <= 0)
        {
            FilterData.ManaColors[(int)filteredColors[2]].SetState((int)ManaFilterButtonStates.Exclude);
        }

        // Try and stop us getting no banners when applying the filter if possible
        if (CountBannersInFilter(FilterData, true) == 0)
        {
            bool foundBanner = false;

            // Walks all six colours, starting just after slot 2's colour and wrapping round, so
            // the last step revisits slot 2's own colour. For example, starting from index 2 it
            // checks 3, 4, 5, 0, 1, 2.
            for (int i = (int)filteredColors[2] + 1, count = 0; count < banneredManaCounts.Length; count++)
            {
                int currentIndex = (i + count) % banneredManaCounts.Length;
                // A candidate must be no more common than the current slot 2 colour, which moves
                // with each swap. Before each swap, the old Exclude is cleared, and the new colour
                // is excluded only if its count is zero.
                if (banneredManaCounts[currentIndex] <= filteredColorCounts[2])
                {
                    if (filteredColorCounts[2] <= 0)
                    {
                        FilterData.ManaColors[(int)filteredColors[2]].SetState((int)ManaFilterButtonStates.Off);
                    }

                    filteredColors[2] = (GemColor)currentIndex;
                    filteredColorCounts[2] = banneredManaCounts[currentIndex];

                    if (filteredColorCounts[2] <= 0)
                    {
                        FilterData.ManaColors[(int)filteredColors[2]].SetState((int)ManaFilterButtonStates.Exclude);
                    }

                    if (CountBannersInFilter(FilterData, true) != 0)
                    {
                        foundBanner = true;
                        break;
                    }
                }
            }

            // If no exclusion helps, the last exclusion is dropped and mono banners are counted
            // too. If that still finds none, the filter loosens further: first the all-colours
            // rule is dropped, then ownership is set to show all.
            if (!foundBanner)
            {
                if (filteredColorCounts[2] <= 0)
                {
                    FilterData.ManaColors[(int)filteredColors[2]].SetState((int)ManaFilterButtonStates.Off);
                }

                if (CountBannersInFilter(FilterData) == 0)
                {
                    FilterData.FilterUseAllManaColours = false;
                    if (CountBannersInFilter(FilterData) == 0)
                    {
                        FilterData.FilterVisible = TroopCollectionMenu.FilterData.ShowType.All;
                    }
                }
            }
        }
        // Applies whatever suggestion was reached, even if it still matches no banner.
        ApplyFilterAndClose();
    }

    private int CountBannersInFilter(TroopCollectionMenu.FilterData filterData, bool excludeMonoBanners = false)
    {
        // The banner list is read from the third tab's panel. Without such a panel, the count is
        // 0, which makes OnSuggestABanner loosen its filter as far as it can.
        TroopCollectionTabPanelBanners bannerPanel = CollectionMenu.TabButtons[2] != null ? CollectionMenu.TabButtons[2].ActivatedPanel as TroopCollectionTabPanelBanners : null;
        if (bannerPanel == null)
            return 0;

        int count = 0;

        List<TroopCollectionBannerDisplayItem> bannerEntries = bannerPanel.BannerEntries;
        if (bannerEntries == null)
            return count;

        for (int i = 0; i < bannerEntries.Count; i++)
        {
            int bannerId = bannerEntries[i].BannerId;
            // A banner counts as owned when its id appears in the collection's Kingdoms list.
            bool hasBanner = CollectionMenu.Kingdoms.FindIndex(el => el.Id == bannerId) >= 0;
            if (TroopCollectionTabPanelBanners.IsBannerInFilter(filterData, bannerId, hasBanner, string.Empty, string.Empty, false))
            {
                // With excludeMonoBanners set, banners that IsMonoBanner reports are matched but
                // not counted.
                if (!excludeMonoBanners || !TroopCollectionTabPanelBanners.IsMonoBanner(bannerId))
                {
                    count++;
                }
            }
        }

        return count;
    }

    /// <summary>
    /// One handler per mana button, each forwarding its fixed colour along with the button's new
    /// and old cycle states.
    /// </summary>
    public void CycleBlueMana(int newState, int oldState)
    {
        CycleManaColour(GemColor.Blue, newState, oldState);
    }

    public void CycleGreenMana(int newState, int oldState)
    {
        CycleManaColour(GemColor.Green, newState, oldState);
    }

    public void CycleRedMana(int newState, int oldState)
    {
        CycleManaColour(GemColor.Red, newState, oldState);
    }

    public void CycleYellowMana(int newState, int oldState)
    {
        CycleManaColour(GemColor.Yellow, newState, oldState);
    }

    public void CyclePurpleMana(int newState, int oldState)
    {
        CycleManaColour(GemColor.Purple, newState, oldState);
    }

    public void CycleBrownMana(int newState, int oldState)
    {
        CycleManaColour(GemColor.Brown, newState, oldState);
    }

    void CycleManaColour(GemColor gemColor, int newState, int oldState)
    {
        // The colour is first removed from the list for its old state. It is then added to the
        // list for its new state, so it is never in both lists. The Contains checks prevent
        // duplicate entries.
        if (oldState == (int)ManaFilterButtonStates.Include && FilterData.FilterManaColor.Contains(gemColor))
        {
            FilterData.FilterManaColor.Remove(gemColor);
        }
        else if (oldState == (int)ManaFilterButtonStates.Exclude && FilterData.FilterExcludeManaColor.Contains(gemColor))
        {
            FilterData.FilterExcludeManaColor.Remove(gemColor);
        }

        if (newState > (int)ManaFilterButtonStates.Off)
        {
            // In troop mode, required colours are never added to either list. Their Include state
            // comes from RequiredTroopManaColors instead of FilterManaColor.
            bool trooptypeNotSelected = !FilterData.FilterShowWeapons && FilterData.RequiredTroopManaColors.Contains(gemColor);
            if (!trooptypeNotSelected)
            {
                if (newState == (int)ManaFilterButtonStates.Include && !FilterData.FilterManaColor.Contains(gemColor))
                {
                    FilterData.FilterManaColor.Add(gemColor);
                }
                else if (newState == (int)ManaFilterButtonStates.Exclude && !FilterData.FilterExcludeManaColor.Contains(gemColor))
                {
                    FilterData.FilterExcludeManaColor.Add(gemColor);
                }
            }
        }

        // Runs on every change, including a change back to Off.
        FilterData.UpdateFilterActiveSprite();
    }

    public void ToggleOnMustUseAllColours(bool toggled)
    {
        // Wired only to toggle 1, so the flag simply follows that toggle.
        FilterData.FilterUseAllManaColours = toggled;
    }

    public void ResetManaColors()
    {
        // Required colours return to Include and all others go Off. Here the only test is that the
        // required list is non-null, without the weapon-mode check Init makes.
        bool findTroopMana = FilterData.RequiredTroopManaColors != null;
        for (int i = 0; i < FilterData.ManaColors.Length; i++)
        {
            GWButtonCycleState manaColor = FilterData.ManaColors[i];
            if (findTroopMana && FilterData.RequiredTroopManaColors.Contains((GemColor)i))
            {
                manaColor.SetState((int)ManaFilterButtonStates.Include);
            }
            else
            {
                manaColor.SetState((int)ManaFilterButtonStates.Off);
            }
        }
    }

    #region Kingdom Filter
    public void InitKingdomOptions()
    {
        // Option 0 clears the kingdom filter by setting the id to -1. The kingdoms follow in
        // KingdomList order.
        KingdomMenuOptions.Add(new DropDownOptionsMenu.Option(
            "[ALL_KINGDOMS]",
            delegate()
            {
                SetKingdomFilter(-1);
            }
        ));

        List<KingdomData> kingdoms = FilterData.KingdomList;
        for (int i = 0; i < kingdoms.Count; i++)
        {
            AddKingdomMenuOption(i, ref KingdomMenuOptions);
        }
    }

    /// <summary>
    /// Taking the index as a parameter gives each delegate its own copy. The kingdom is read from
    /// KingdomList by that index when the option is clicked.
    /// </summary>
    void AddKingdomMenuOption(int kingdomIndex, ref List<DropDownOptionsMenu.Option> options)
    {
        options.Add(new DropDownOptionsMenu.Option(
            FilterData.KingdomList[kingdomIndex].Name, 
            delegate()
            {
                SetKingdomFilter(FilterData.KingdomList[kingdomIndex].Id);
            },
            string.Format("Graphics/{0}/TroopCardShields.png", GWAssetManager.ASSETS_QUALITY),
            FilterData.KingdomList[kingdomIndex].FileBase
            ));
    }

    public void OpenKingdomOptions()
    {
        if (KingdomMenuOptions.Count == 0)
        {
            InitKingdomOptions();
        }

        // Find which index is highlighted currently.
        List<KingdomData> kingdoms = FilterData.KingdomList;
        // The highlight is the position in KingdomList whose id matches the current filter, or -1
        // if none does. With duplicate ids, the last match wins.
        int currentKingdomIdx = -1;
        int currentKingdomId = FilterData.FilterShowWeapons ? FilterData.FilterWeaponKingdom : FilterData.FilterKingdom;
        for (int i = 0; i < kingdoms.Count; i++)
        {
            if (currentKingdomId == kingdoms[i].Id)
            {
                currentKingdomIdx = i;
            }
        }
        Vector3 position = GetDropMenuPosition(KingdomDropMenu);

        // Pushes the dropdown onto the primary menu system, placed under the button by
        // GetDropMenuPosition and as wide as the button's background.
        GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(DropDownMenuPrefab, null, false, false,
            new DropDownOptionsMenu.InitData(KingdomMenuOptions, position, KingdomDropMenu.Background.width, currentKingdomIdx));
    }

    void SetKingdomFilter(int kingdomId)
    {
        // Weapon mode and troop mode keep separate kingdom fields. Only the field for the current
        // mode is changed.
        if (FilterData.FilterShowWeapons)
            FilterData.FilterWeaponKingdom = kingdomId;
        else
            FilterData.FilterKingdom = kingdomId;

        // Pops only when the top menu is a dropdown, so calling this with no dropdown open leaves
        // the filter menu in place.
        DropDownOptionsMenu currentMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() as DropDownOptionsMenu;
        if (currentMenu != null)
        {
            GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopActiveMenu();
        }
    }

    /// <summary>
    /// Exposes the reset as an Action that fits SetResetCurrentFilterFunction. The same pattern is
    /// used for the type, spell effect and sort order resets.
    /// </summary>
    public System.Action ResetKingdomFilterFn { get { return ResetKingdomFilter; } }
    public void ResetKingdomFilter()
    {
        // The weapon kingdom is always cleared. The troop kingdom is cleared only when it is not
        // locked by DisableKingdoms.
        if (FilterData.FilterShowWeapons)
            FilterData.FilterWeaponKingdom = -1;
        else if(!FilterData.DisableKingdoms)
            FilterData.FilterKingdom = -1;
    }
    #endregion //Kingdom Filter

    #region TroopType Filter
    public void InitTroopTypeOptions()
    {
        List<string> TroopTypes = TroopCollectionMenu.TroopTypes;
        for (int i = 0; i < TroopTypes.Count; i++)
        {
            AddTroopTypeMenuOption(i, ref TroopTypeMenuOptions);
        }
    }

    void AddTroopTypeMenuOption(int troopTypeIndex, ref List<DropDownOptionsMenu.Option> options)
    {
        // The localisation key is built from the type name in upper case. For example, a type
        // "Dragon" gives "[TROOPTYPE_DRAGON]".
        options.Add(new DropDownOptionsMenu.Option(
            string.Format("[TROOPTYPE_{0}]", TroopCollectionMenu.TroopTypes[troopTypeIndex].ToUpperInvariant()),
            delegate()
            {
                SetTroopTypeFilter(TroopCollectionMenu.TroopTypes[troopTypeIndex]);
            }
            ));
    }

    public void InitWeaponTypeOptions()
    {
        List<string> WeaponTypes = TroopCollectionMenu.WeaponTypes;
        for (int i = 0; i < WeaponTypes.Count; i++)
        {
            AddWeaponTypeMenuOption(i, ref TroopTypeMenuOptions);
        }
    }

    void AddWeaponTypeMenuOption(int weaponTypeIndex, ref List<DropDownOptionsMenu.Option> options)
    {
        options.Add(new DropDownOptionsMenu.Option(
            string.Format("[WEAPONTYPE_{0}]", TroopCollectionMenu.WeaponTypes[weaponTypeIndex].ToUpperInvariant()),
            delegate ()
            {
                SetWeaponTypeFilter(TroopCollectionMenu.WeaponTypes[weaponTypeIndex]);
            }
            ));
    }

    public void InitPetTypeOptions()
    {
        List<PetData.EffectType> PetTypes = TroopCollectionMenu.PetTypes;
        for (int i = 0; i < PetTypes.Count; i++)
        {
            AddPetTypeMenuOption(PetTypes[i], ref TroopTypeMenuOptions);
        }
    }

    void AddPetTypeMenuOption(PetData.EffectType petType, ref List<DropDownOptionsMenu.Option> options)
    {
        options.Add(new DropDownOptionsMenu.Option(
            string.Format("[PETTYPE_{0}]", petType.ToString().ToUpperInvariant()),
            delegate ()
            {
                SetPetTypeFilter(petType);
            }
            ));
    }

    public void OpenTroopTypeOptions()
    {
        // Pet, weapon and troop types share one options list. It is filled only when empty, so the
        // kind picked on the first open stays for the life of this menu object.
        if (TroopTypeMenuOptions.Count == 0)
        {
            if (FilterData.IsPetFilter)
            {
                InitPetTypeOptions();
            }
            else if (FilterData.FilterShowWeapons)
            {
                InitWeaponTypeOptions();
            }
            else
            {
                InitTroopTypeOptions();
            }
        }

        // Find which index is highlighted currently.
        int currentTroopTypeIdx = -1;
        // The highlight index is found in the same list that was used to build the options for the
        // current mode.
        if (FilterData.IsPetFilter)
        {
            List<PetData.EffectType> petTypes = TroopCollectionMenu.PetTypes;
            for (int i = 0; i < petTypes.Count; i++)
            {
                if (FilterData.FilterPetType == petTypes[i])
                {
                    currentTroopTypeIdx = i;
                }
            }
        }
        else if (FilterData.FilterShowWeapons)
        {
            List<string> weaponTypes = TroopCollectionMenu.WeaponTypes;
            for (int i = 0; i < weaponTypes.Count; i++)
            {
                if (FilterData.FilterWeaponType == weaponTypes[i])
                {
                    currentTroopTypeIdx = i;
                }
            }
        }
        else
        {
            List<string> troopTypes = TroopCollectionMenu.TroopTypes;
            for (int i = 0; i < troopTypes.Count; i++)
            {
                if (FilterData.FilterTroopType == troopTypes[i])
                {
                    currentTroopTypeIdx = i;
                }
            }
        }

        Vector3 position = GetDropMenuPosition(TroopTypeDropMenu);

        GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(DropDownMenuPrefab, null, false, false,
            new DropDownOptionsMenu.InitData(TroopTypeMenuOptions, position, TroopTypeDropMenu.Background.width, currentTroopTypeIdx));
    }

    /// <summary>
    /// The troop, weapon and pet setters each write their own field and then close the dropdown if
    /// it is on top.
    /// </summary>
    void SetTroopTypeFilter(string troopType)
    {
        FilterData.FilterTroopType = troopType;

        DropDownOptionsMenu currentMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() as DropDownOptionsMenu;
        if (currentMenu != null)
        {
            GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopActiveMenu();
        }
    }

    void SetWeaponTypeFilter(string troopType)
    {
        FilterData.FilterWeaponType = troopType;

        DropDownOptionsMenu currentMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() as DropDownOptionsMenu;
        if (currentMenu != null)
        {
            GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopActiveMenu();
        }
    }

    void SetPetTypeFilter(PetData.EffectType petType)
    {
        FilterData.FilterPetType = petType;

        DropDownOptionsMenu currentMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() as DropDownOptionsMenu;
        if (currentMenu != null)
        {
            GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopActiveMenu();
        }
    }

    public System.Action ResetTypeFilterFn { get { return ResetTypeFilter; } }
    public void ResetTypeFilter()
    {
        // A locked pet type or troop type is kept. The weapon type has no lock and is always reset
        // to "All".
        if (FilterData.IsPetFilter)
        {
            if (!FilterData.DisablePetType)
                FilterData.FilterPetType = PetData.EffectType.All;
        }
        else
        {
            if (!FilterData.DisableTroopType)
                FilterData.FilterTroopType = "All";

            FilterData.FilterWeaponType = "All";
        }
    }

    #endregion //TroopType Filter

    #region Spell Effect Filter
    public void InitSpellEffectOptions()
    {
        List<string> SpellEffects = TroopCollectionMenu.SpellEffects;
        for (int i = 0; i < SpellEffects.Count; i++)
        {
            AddSpellEffectMenuOption(SpellEffects[i], ref SpellEffectMenuOptions);
        }
    }

    void AddSpellEffectMenuOption(string spellEffect, ref List<DropDownOptionsMenu.Option> options)
    {
        options.Add(new DropDownOptionsMenu.Option(
            string.Format("[SPELLEFFECT_{0}]", spellEffect.ToUpperInvariant()),
            delegate ()
            {
                SetSpellEffectFilter(spellEffect);
            }
            ));
    }

    public void OpenSpellEffectOptions()
    {
        if (SpellEffectMenuOptions.Count == 0)
        {
            InitSpellEffectOptions();
        }

        // Find which index is highlighted currently.
        int currentSpellEffectIdx = -1;
        List<string> effectTypes = TroopCollectionMenu.SpellEffects;
        for (int i = 0; i < effectTypes.Count; i++)
        {
            if (FilterData.FilterSpellEffect == effectTypes[i])
            {
                currentSpellEffectIdx = i;
            }
        }
        Vector3 position = GetDropMenuPosition(SpellEffectDropMenu);

        GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(DropDownMenuPrefab, null, false, false,
            new DropDownOptionsMenu.InitData(SpellEffectMenuOptions, position, SpellEffectDropMenu.Background.width, currentSpellEffectIdx));
    }

    void SetSpellEffectFilter(string spellEffect)
    {
        // Stored in lower case, the same form ResetSpellEffectFilter writes as "all".
        FilterData.FilterSpellEffect = spellEffect.ToLowerInvariant();

        DropDownOptionsMenu currentMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() as DropDownOptionsMenu;
        if (currentMenu != null)
        {
            GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopActiveMenu();
        }
    }

    public System.Action ResetSpellEffectFilterFn { get { return ResetSpellEffectFilter; } }
    public void ResetSpellEffectFilter()
    {
        FilterData.FilterSpellEffect = "all";
    }
    #endregion //Spell Effect Filter

    #region SortBy Filter
    public void InitSortByOptions()
    {
        // Lists every sort order below the Total marker (Total_Pets for pets) in enum order. In
        // weapon mode AbilityType is left out.
        int maxSortOrders = FilterData.IsPetFilter ? (int)TroopCollectionMenu.SortOrders.Total_Pets : (int)TroopCollectionMenu.SortOrders.Total;
        for (int i = 0; i < maxSortOrders; i++)
        {
            if (FilterData.FilterShowWeapons && i == (int)TroopCollectionMenu.SortOrders.AbilityType)
            {
                continue;
            }
            AddSortByMenuOption((TroopCollectionMenu.SortOrders)i, ref SortByMenuOptions);
        }
    }

    void AddSortByMenuOption(TroopCollectionMenu.SortOrders sortOrder, ref List<DropDownOptionsMenu.Option> options)
    {
        // Labels come from the filter's localisation dictionary, which must have an entry for
        // every listed sort order.
        options.Add(new DropDownOptionsMenu.Option(
            FilterData.SortOrdersLocalizationDictionary[sortOrder],
            delegate ()
            {
                SetSortByFilter(sortOrder);
            }
            ));
    }

    public void OpenSortByOptions()
    {
        if (SortByMenuOptions.Count == 0)
        {
            InitSortByOptions();
        }

        // Find which index is highlighted currently.
        int currentSortOrderIdx = -1;
        // The highlight index is the sort order's enum value.
        int maxSortOrders = FilterData.IsPetFilter ? (int)TroopCollectionMenu.SortOrders.Total_Pets : (int)TroopCollectionMenu.SortOrders.Total;
        for (int i = 0; i < maxSortOrders; i++)
        {
            if (FilterData.FilterOrder == (TroopCollectionMenu.SortOrders)i)
            {
                currentSortOrderIdx = i;
            }
        }
        Vector3 position = GetDropMenuPosition(SortByDropMenu);

        GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(DropDownMenuPrefab, null, false, false,
            new DropDownOptionsMenu.InitData(SortByMenuOptions, position, SortByDropMenu.Background.width, currentSortOrderIdx));
    }

    void SetSortByFilter(TroopCollectionMenu.SortOrders sortOrder)
    {
        FilterData.FilterOrder = sortOrder;

        DropDownOptionsMenu currentMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() as DropDownOptionsMenu;
        if (currentMenu != null)
        {
            GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopActiveMenu();
        }
    }

    public System.Action ResetSortOrderFilterFn { get { return ResetSortOrderFilter; } }
    /// <summary>
    /// Reset returns the sort order to card name A to Z.
    /// </summary>
    public void ResetSortOrderFilter()
    {
        FilterData.FilterOrder = TroopCollectionMenu.SortOrders.CardNameAZ;
    }
    #endregion //SortBy Filter

    #region ShowTypes
    /// <summary>
    /// Read-only wrappers that return the matching ShowType values.
    /// </summary>
    public TroopCollectionMenu.FilterData.ShowType ShowTypeOwned { get { return TroopCollectionMenu.FilterData.ShowType.Owned; } }
    public TroopCollectionMenu.FilterData.ShowType ShowTypeUnowned { get { return TroopCollectionMenu.FilterData.ShowType.Unowned; } }
    public TroopCollectionMenu.FilterData.ShowType ShowTypeAll { get { return TroopCollectionMenu.FilterData.ShowType.All; } }

    public void SetShowType(bool toggledOn, TroopCollectionMenu.FilterData.ShowType showType)
    {
        // A toggle group reports both the toggle turning off and the one turning on. Only the one
        // turning on writes FilterVisible.
        if (!toggledOn)
            return;

        FilterData.FilterVisible = showType;
    }
    #endregion //ShowTypes

    #region Keyword
    public void ResetKeywordFilter()
    {
        FilterData.FilterKeyword = string.Empty;
    }
    #endregion //Keyword Filter

    /// <summary>
    /// Returns a point at the horizontal centre of the button and half its height below its
    /// position, in the menu system's local space. The dropdown opens from there.
    /// </summary>
    Vector3 GetDropMenuPosition(GWButton dropMenuButton)
    {
        Vector3 position = MenuSystem.transform.InverseTransformPoint(dropMenuButton.transform.position);

        // Adjusts for the background's horizontal pivot. For example, width 200 with pivot x 0
        // gives -100, and subtracting it moves the point 100 right to the centre. A centred pivot
        // gives 0.
        float pivotOffset = (dropMenuButton.Background.pivotOffset.x - 0.5f) * dropMenuButton.Background.width;
        position -= new Vector3(pivotOffset, dropMenuButton.Background.height / 2f);

        return position;
    }

    IEnumerator SlideOn(bool slideIn, bool closeOnFinish = false)
    {
        // On slide-in, the background is hidden for one frame before it is positioned, so it does
        // not flash at its old spot.
        if (slideIn)
        {
            BackgroundSprite.gameObject.SetActive(false);
            yield return HelperFunctions.waitForEndOfFrame;
        }

        // A call that starts while another slide runs ends at once without closing, even if it was
        // a close request.
        if (Transitioning)
        {
            yield break;
        }
        Transitioning = true;

        // The panel slides in from the right edge of Backfill. For example, with Backfill width
        // 1000 and background width 400, it slides in from x 700 to x 300, so its right edge lines
        // up with Backfill's. Sliding out moves it from where it is back to x 700.
        float panelSide = Backfill.width / 2f;
        float halfBackgroundWidth = BackgroundSprite.width / 2f;


        Vector3 startPos = slideIn ? new Vector3(panelSide + halfBackgroundWidth, 0) : BackgroundSprite.transform.localPosition;
        float endPos = slideIn ? panelSide - halfBackgroundWidth : panelSide + halfBackgroundWidth;

        BackgroundSprite.gameObject.SetActive(true);
        BackgroundSprite.transform.localPosition = startPos;

        yield return HelperFunctions.MoveToTransform(BackgroundSprite.transform, new Vector3(endPos, startPos.y),
            UNSELECTED_ALPHA, easetype: iTween.EaseType.easeInExpo);

        Transitioning = false;

        if (closeOnFinish)
        {
            // Calls the base CloseMenu rather than this class's override, which would start
            // another slide instead of closing.
            base.CloseMenu();
        }
    }
    
}
