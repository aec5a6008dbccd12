/*
 * A drop-down or drop-up list of options built from InitData, sized to fit its entries and clipped
 * so it stays inside the panel. InitialiseMenuData creates one DropDownMenuOption per Option in
 * the scrolling list and picks the entry selected first. OnPush refreshes the layout, scrolls to
 * that entry and starts SlideMenu. While the menu is open it forces
 * GWMenuSystem.DisableSettingsMenu on and restores the earlier value in OnPop. The back button and
 * CloseMenu slide the list out before the base close runs.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class DropDownOptionsMenu : GWMenu
{
    public UIPanel PanelMask;
    public UISprite DropDownMenuBackground;
    public UISprite DropDownMenuBackgroundOutline;
    public GWButtonScrollingList MenuOptionsScrollingList;
    public UIDragScrollView MenuDragScrollViewParent;
    public DropDownMenuOption OptionPrefab;
    /// <summary>
    /// When true, the list extends upward from MenuLocalPosition instead of downward.
    /// </summary>
    public bool DropUp = false;

    /// <summary>
    /// True while SlideMenu runs; it blocks overlapping slides and makes CloseMenu do nothing.
    /// </summary>
    public bool Transitioning { get { return _Transitioning; } set { _Transitioning = value; } }
    private bool _Transitioning = false;

    /// <summary>
    /// Length of each slide in seconds.
    /// </summary>
    public float Duration { get { return _Duration; } set { _Duration = value; } }
    private float _Duration = 0.25f;

    private int IntialSelectedIndex;

    /// <summary>
    /// The DisableSettingsMenu value seen at push, restored on pop.
    /// </summary>
    private bool BlockSettingsMenuOnPush;

    public class Option
    {
        public string OptionName;
        public string IconTextureFilePath;
        public string IconNameInTexture;
        public System.Action OnSelected;
        public int OptionFontSize;

        public Option(string name, System.Action onSelected, string textureFilePath = null, string nameInTexture = null, int fontSize = -1)
        {
            OptionName = name;
            IconTextureFilePath = textureFilePath;
            IconNameInTexture = nameInTexture;
            OnSelected = onSelected;
            OptionFontSize = fontSize;
        }
    }

    public class InitData : GWMenuData
    {
        public List<Option> MenuOptions;
        public Vector3 MenuLocalPosition;
        public int StartingOptionIndex;
        public int MenuWidth;
        public int OptionHeight;
        public int MinimumHeight;

        /// <summary>
        /// Leaving startingOptionIndex at -1 keeps the first option selected; a zero optionHeight
        /// or minimumHeight keeps the computed defaults.
        /// </summary>
        public InitData(List<Option> menuOptions, Vector3 menuPosition, int menuWidth, int startingOptionIndex = -1, int optionHeight = 0, int minimumHeight = 0)
        {
            if (menuOptions != null)
            {
                // Copies the list so later changes to the caller's list do not alter this menu's
                // options.
                MenuOptions = new List<Option>(menuOptions);
            }
            MenuLocalPosition = menuPosition;
            MenuWidth = menuWidth;
            OptionHeight = optionHeight;
            StartingOptionIndex = startingOptionIndex;
            MinimumHeight = minimumHeight;

        }
    }

    public override void InitialiseMenuData(GWMenuData menuData)
    {
        InitData initData = menuData as InitData;
        if (initData == null || initData.MenuOptions == null)
        {
            return;
        }

        List<Option> menuOptions = initData.MenuOptions;
        int optionCount = menuOptions.Count;
        // Defaults to the prefab's option height unless InitData gives a positive one.
        int optionHeight = OptionPrefab.Background.height;
        float optionFontScale = 1;
        float optionSpacing = 0;

        if (initData.OptionHeight > 0)
        {
            optionHeight = initData.OptionHeight;
            // The font scales with the height. Example: a prefab height of 40 and OptionHeight 60
            // give 1.5, so a 20-point label becomes 30.
            optionFontScale = (float)initData.OptionHeight / (float)(OptionPrefab.Background.height);
        }
        if (MenuOptionsScrollingList.ItemSizer != null)
        {
            optionSpacing = MenuOptionsScrollingList.ItemSizer.ItemSpacing;
        }

        //Set menu size accordingly
        float panelTopYPosition = -(PanelMask.GetWindowSize().y) / 2;
        float maximumHeight;
        if (initData.MinimumHeight == 0)
        {
            // Fits the list to its options but no taller than the background's current height.
            // Example: 5 options * (40 + 4 spacing) = 220, so a 300-high background shrinks to
            // 220.
            maximumHeight = Mathf.Min(optionCount * (optionHeight + optionSpacing), DropDownMenuBackground.height);
        }
        else
        {
            // A nonzero MinimumHeight is used as the height outright, without the fit above.
            maximumHeight = initData.MinimumHeight;
        }
        
        // panelTopYPosition is minus half the window height. Example with a 720 window (-360): a
        // drop-up at y 200 and 220 high reaches 420 > 360, so it is cut to |-360 + 200| = 160. A
        // drop-down at y -200 is likewise cut to 160.
        if (DropUp && (initData.MenuLocalPosition.y + maximumHeight) > (-panelTopYPosition))
        {
            maximumHeight = Mathf.Abs(panelTopYPosition + initData.MenuLocalPosition.y);
        }
        else if (!DropUp && (initData.MenuLocalPosition.y - maximumHeight) < (panelTopYPosition))
        {
            maximumHeight = Mathf.Abs(panelTopYPosition - initData.MenuLocalPosition.y);
        }

        // Only the clip width changes; the clip's position and height stay as they were.
        PanelMask.SetRect(PanelMask.baseClipRegion.x, PanelMask.baseClipRegion.y, initData.MenuWidth, PanelMask.baseClipRegion.w);

        float panelViewHeightToUse = PanelMask.GetViewSize().y / 2;
        // Shifts the mask by half its view height so its near edge sits at MenuLocalPosition,
        // above it for drop-up and below it otherwise.
        PanelMask.cachedTransform.localPosition = initData.MenuLocalPosition + new Vector3(0f, DropUp ? panelViewHeightToUse : -panelViewHeightToUse, 0);
        DropDownMenuBackground.height = Mathf.FloorToInt(maximumHeight);
        // The background is 10 narrower than the menu, each option 30 narrower, and each label 10
        // narrower than its option.
        DropDownMenuBackground.width = initData.MenuWidth - 10;

        //Set menu options
        InitialSelectedElement = null;
        for (int i = 0; i < menuOptions.Count; ++i)
        {
            DropDownMenuOption dropDownMenuOption = GameObject.Instantiate(OptionPrefab);
            dropDownMenuOption.Init(this);
            dropDownMenuOption.InitOption(menuOptions[i]);
            dropDownMenuOption.name = string.Format("{0}: {1}", i, dropDownMenuOption.OptionName.text);
            dropDownMenuOption.ParentDragScrollView = MenuDragScrollViewParent;
            dropDownMenuOption.Background.width = initData.MenuWidth - 30;
            dropDownMenuOption.Background.height = optionHeight;
            dropDownMenuOption.OptionName.width = dropDownMenuOption.Background.width - 10;

            if (optionFontScale != 1)
            {
                dropDownMenuOption.OptionName.fontSize = (int) (dropDownMenuOption.OptionName.fontSize * optionFontScale);
            }

            MenuOptionsScrollingList.AddNewEntry(dropDownMenuOption, true, true, true);
            // The first option becomes the default and is replaced by the one at
            // StartingOptionIndex, so an index of -1 or out of range leaves the first option
            // selected.
            if (InitialSelectedElement == null || initData.StartingOptionIndex == i)
            {
                InitialSelectedElement = dropDownMenuOption;
                IntialSelectedIndex = i;
            }
        }
        SelectedElement = InitialSelectedElement;
    }

    public override void OnPush()
    {
        base.OnPush();
        // Saves the current value before forcing it on, so OnPop can restore it.
        BlockSettingsMenuOnPush = GWMenuSystem.DisableSettingsMenu;
        GWMenuSystem.DisableSettingsMenu = true;
        MenuOptionsScrollingList.ItemSizer.ForceRefresh();
        MenuOptionsScrollingList.ShowEntry(IntialSelectedIndex);
        // Slides the list in from beyond the view edge.
        StartCoroutine(SlideMenu(true));
    }

    public override void OnPop()
    {
        base.OnPop();
        GWMenuSystem.DisableSettingsMenu = BlockSettingsMenuOnPush;
    }

    public override void CloseMenu()
    {
        // A close during a slide is dropped rather than queued.
        if (!Transitioning)
        {
            StartCoroutine(SlideMenu(false, true));
            
        }
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (controllerEvent.IsBackButton)
        {
            CloseMenu();
            return true;
        }
        return base.OnControllerEvent(controllerEvent);
    }

    /// <summary>
    /// Moves the background between its shown position at the view edge and a hidden one a full
    /// background height plus 10 beyond it, using an easeInCubic move over Duration. With
    /// closeOnFinish it then runs the base close.
    /// </summary>
    IEnumerator SlideMenu(bool slideIn, bool closeOnFinish = false)
    {
        if (Transitioning)
        {
            // A second slide started while one runs ends at once.
            yield break;
        }
        Transitioning = true;
        Vector3 startPos;
        float endPos;
        if (DropUp)
        {
            // For drop-up this value is the lower edge of the view, since it is negative.
            var top = -(PanelMask.GetViewSize().y) / 2;
            startPos = slideIn ? new Vector3(0, top - DropDownMenuBackground.height - 10) : DropDownMenuBackground.cachedTransform.localPosition;
            endPos = slideIn ? top : top - DropDownMenuBackground.height - 10;
        }
        else
        {
            var top = (PanelMask.GetViewSize().y) / 2;
            startPos = slideIn ? new Vector3(0, top + DropDownMenuBackground.height + 10) : DropDownMenuBackground.cachedTransform.localPosition;
            endPos = slideIn ? top : top + DropDownMenuBackground.height + 10;
        }
        DropDownMenuBackground.cachedTransform.localPosition = startPos;
        var endPosVector = startPos;
        endPosVector.y = endPos;
        yield return HelperFunctions.MoveToTransform(DropDownMenuBackground.cachedTransform, endPosVector, Duration, easetype: iTween.EaseType.easeInCubic);
        if (closeOnFinish)
        {
            base.CloseMenu();
        }
        Transitioning = false;
    }
}
