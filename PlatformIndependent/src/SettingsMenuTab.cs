using System;

/// <summary>
/// Base class for a tab located in the settings menu
/// </summary>
public abstract class SettingsMenuTab : GWTabPanel
{
    /// <summary>
    /// Serializable so each row of elements can be edited as an array in the inspector.
    /// </summary>
    [Serializable]
    public struct MenuElementArray
    {
        public GWMenuElement[] ElementArray;
    }

    /// <summary>The tab type.</summary>
    public SettingsMenu.TabType TabType;

    /// <summary>The array of elements that use control buttons, organized into arrays.</summary>
    public MenuElementArray[] AllButtons;

    /// <summary>The element sizer.</summary>
    public GWSizer ElementSizer;

    /// <summary>The sizer box.</summary>
    public GWSizerBox SizerBox;

    /// <summary>
    /// Every sizer under ElementSizer, including itself, gathered once in Init. It stays null when
    /// there is no ElementSizer.
    /// </summary>
    protected GWSizer[] AllGWSizers;

    /// <summary>
    /// Refreshes the data shown on this tab
    /// </summary>
    public abstract void RefreshData();

    /// <summary>
    /// Returns whether the settings on this tab need to be saved
    /// </summary>
    /// <returns></returns>
    public abstract bool SaveRequired();

    /// <summary>
    /// Gets the settings menu.
    /// </summary>
    /// <value>The settings menu.</value>
    public SettingsMenu SettingsMenu { get; protected set; }

    /// <summary>
    /// Gets the tab index associated with this tab type
    /// </summary>
    protected override int TabIndex
    {
        get { return (int)TabType; }
    }

    /// <summary>
    /// Indicates whether the tab is exiting, e.g. when saving
    /// </summary>
    public bool Exiting { get; set; }

    /// <summary>
    /// Initialises settings tab elements
    /// </summary>
    /// <param name="parent"></param>
    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);

        // Null when the parent is not a SettingsMenu. OnControllerEvent reads it without a check.
        this.SettingsMenu = parent as SettingsMenu;

        if (ElementSizer != null)
        {
            AllGWSizers = ElementSizer.GetComponentsInChildren<GWSizer>();
        }
    }

    /// <summary>
    /// Activates this tab.
    /// </summary>
    public override void Activate()
    {
        base.Activate();

        // Data is refreshed once now and then again whenever user data changes, until Deactivate
        // removes the handler. Each Activate adds the handler again, so calling Activate twice
        // with no Deactivate in between subscribes it twice.
        RefreshData();
        GWGameState.Inst.OnUserDataChanged += RefreshData;

        SetUpButtons();
        // Links and InitialSelection must be set up before the selection is applied.
        this.Menu.SelectedElement = InitialSelection;
    }

    /// <summary>
    /// Deactivates this tab.
    /// </summary>
    public override void Deactivate()
    {
        base.Deactivate();

        GWGameState.Inst.OnUserDataChanged -= RefreshData;
    }

    /// <summary>
    /// Handles a controller event.
    /// </summary>
    /// <param name="controllerEvent">The controller event that happened.</param>
    /// <returns><c>true</c> if this should continue to process the event, <c>false</c> otherwise.</returns>
    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (controllerEvent.Button == GameController.Buttons.DPadUp)
        {
            // Before moving, the target's link back is pointed at the current element, so the
            // opposite direction returns to the same spot.
            GWMenuElement currentSelection = SettingsMenu.SelectedElement;

            if (currentSelection != null && currentSelection.LinkUp != null)
            {
                currentSelection.LinkUp.LinkDown = currentSelection;
            }
        }
        else if (controllerEvent.Button == GameController.Buttons.DPadDown)
        {
            GWMenuElement currentSelection = SettingsMenu.SelectedElement;

            if (currentSelection != null && currentSelection.LinkDown != null)
            {
                currentSelection.LinkDown.LinkUp = currentSelection;
            }
        }

        // Always returns false, so derived tabs decide for themselves whether to stop the event.
        return false;
    }

    /// <summary>
    /// Sets up the linkages between control buttons.  Priotizes horizontal and then down links.
    /// </summary>
    public virtual void SetUpButtons()
    {
        if (AllButtons == null)
        {
            return;
        }

        // An existing InitialSelection is kept. Otherwise the first displayed element found
        // becomes the initial selection.
        bool hasSelection = InitialSelection != null;

        bool hasInitialSelection = hasSelection;

        GWMenuElement[] topUI = null;

        for (int y = 0; y < AllButtons.Length; y++)
        {
            GWMenuElement[] currentUI = AllButtons[y].ElementArray;

            if (currentUI == null || currentUI.Length <= 0)
            {
                continue;
            }

            // check from right to left for active buttons to link right and left
            bool uiRowActive = false;
            // Goes right to left, so the element picked as initial selection is the rightmost
            // displayed one in the first active row.
            for (int x = currentUI.Length - 1; x >= 0; x--)
            {
                GWMenuElement element = IsElementDisplayed(currentUI[x]);
                if (element == null)
                {
                    continue;
                }

                // Finds the nearest displayed element to the left, skipping hidden ones, and links
                // the two in both directions.
                GWMenuElement prevSelectable = GetNextElement(currentUI, x);
                if (prevSelectable != null)
                {
                    element.LinkLeft = prevSelectable;
                    prevSelectable.LinkRight = element;
                }

                // check from the right of our current UI up to our left alignment in the previous UI group
                // to link up and down.
                if (topUI != null)
                {
                    // The column is clamped to the last index of the upper row. For example, x = 4
                    // under a 3-wide row starts at 2.
                    uint startRight = (uint)(x >= topUI.Length ? topUI.Length - 1 : x);

                    // The loop walks leftwards, so LinkUp ends up as the leftmost match at or
                    // right of startRight. The uint bound stops xTop below 0, since an int
                    // compared with a uint is compared as a long.
                    for (int xTop = topUI.Length - 1; xTop >= startRight; xTop--)
                    {
                        GWMenuElement topUiInCurrentColumn = GetNextElement(topUI, xTop, false);

                        if (topUiInCurrentColumn != null)
                        {
                            element.LinkUp = topUiInCurrentColumn;

                            if (topUiInCurrentColumn.LinkDown == null)
                            {
                                topUiInCurrentColumn.LinkDown = element;
                            }
                        }
                    }

                    // assume there's always an up option pointing at us in this case, if not make sure that happens
                    if (element.LinkUp != null)
                    {
                        // The upper element's LinkDown is overwritten, so the last element linked
                        // under it wins.
                        element.LinkUp.LinkDown = element;
                    }
                }

                if (!hasSelection)
                {
                    // Only runs in the first row that has a displayed element. hasSelection is set
                    // after the row, so every element in that row overwrites it, leaving the
                    // leftmost one.
                    InitialSelection = element;
                    hasInitialSelection = true;
                }

                uiRowActive = true;
            }

            if (hasInitialSelection)
            {
                hasSelection = true;
            }

            if (uiRowActive)
            {
                // Hidden rows are skipped, so vertical links connect the nearest visible rows.
                topUI = currentUI;
            }
        }

        if (AllGWSizers == null)
        {
            return;
        }

        for (int i = 0; i < AllGWSizers.Length; ++i)
        {
            GWSizer currentSizer = AllGWSizers[i];
            // Inactive sizers are skipped. Only sizers active in the hierarchy are refreshed after
            // links change.
            if (!currentSizer.gameObject.activeInHierarchy)
            {
                continue;
            }

            currentSizer.ForceRefresh();
        }
    }

    /// <summary> Gets the next element to inspect if desired.</summary>
    /// <remarks>
    /// Visible to derived classes so they can use this function to safely get a link for the next element and
    /// perform additional operations on that given element.
    /// </remarks>
    /// <param name="elements">        The elements.</param>
    /// <param name="startIndex">      Index of the start.</param>
    /// <param name="incrementFirst">
    /// (Optional) true to increment first, this allows repeated checks from a given index in the given
    /// direction.
    /// </param>
    /// <param name="checkLeft">(Optional) true to check left, false to check right.</param>
    /// <param name="checkLimit">(Optional) the maximum number of time to check a spot in a given direction.</param>
    /// <returns>The next element.</returns>
    protected GWMenuElement GetNextElement(GWMenuElement[] elements, int startIndex, bool incrementFirst = true,
        bool checkLeft = true, int checkLimit = 10)
    {
        if (elements == null)
        {
            return null;
        }

        int checkDirection = checkLeft ? -1 : 1;
        int spaceChecked = startIndex;

        GWMenuElement result = null;
        // Checks at most checkLimit + 1 spots. With the default of 10, elements further than 11
        // slots away are never found.
        while (checkLimit >= 0)
        {
            if (incrementFirst)
            {
                spaceChecked += checkDirection;
            }

            // Stops at the array edge in the search direction.
            if (checkLeft && spaceChecked < 0 || !checkLeft && spaceChecked >= elements.Length)
            {
                break;
            }

            if (spaceChecked < elements.Length && spaceChecked >= 0)
            {
                GWMenuElement element = IsElementDisplayed(elements[spaceChecked]);
                if (element != null)
                {
                    result = element;
                    break;
                }
            }

            --checkLimit;
            // Only the first check may stay on startIndex. This lets callers test the start slot
            // itself when incrementFirst is false.
            incrementFirst = true; // always increment first when iterating
        }

        return result;
    }

    /// <summary> Queries if an element is displayed.</summary>
    /// <remarks>
    /// Visible to derived classes so they can use this function to check if a given element is displayed without
    /// requiring complicated casting and/or checks.
    /// </remarks>
    /// <param name="element">The element.</param>
    /// <returns>element if displayed, null, otherwise.</returns>
    protected GWMenuElement IsElementDisplayed(GWMenuElement element)
    {
        // An element counts as displayed only when its GameObject is active in the hierarchy.
        if (element == null || !element.gameObject.activeInHierarchy)
        {
            return null;
        }

        return element;
    }

    /// <summary>
    /// Determines if a prompt should show to confirm if the player wants to save their current progress on a given tab
    /// </summary>
    /// <returns></returns>
    public virtual bool PromptBeforeClose()
    {
        return false;
    }

    /// <summary>
    /// Returns if the server needs to be updated for all settings on this tab
    /// </summary>
    /// <returns></returns>
    public virtual bool ServerSaveRequired()
    {
        return false;
    }
}
