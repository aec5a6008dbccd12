/*
 * Lays out a row of GWToggle tabs and keeps their look in step with the toggles. In any frame
 * where the list is marked dirty, it finds or creates the base sprite, highlight and label for
 * every active toggle. It then picks end or middle sprites by position, sizes everything and
 * places L1/R1 controller icons at both ends of the row. Start configures the required GWSizer as
 * a centred left-to-right row and subscribes to each toggle's OnActiveChanged, so showing or
 * hiding a tab triggers a relayout. When scaling is on, tab width comes from the screen aspect
 * ratio and the UIRoot's active height, capped per tab and in total.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//Class that does the proper setup of buttons attached and the look of those buttons

[ExecuteInEditMode]
[RequireComponent(typeof(GWSizer))]
public class GWFlatTabButtons : GWToggleGroup 
{
    private const int DEFAULT_TOGGLE_WIDTH_PX = 253;
    private const int DEFAULT_TOGGLE_HEIGHT_PX = 80;

    /// <summary>
    /// Sprite names looked up in mAtlas; the end pair is used for the first and last active tab,
    /// the main pair for every tab in between.
    /// </summary>
    [HideInInspector] [SerializeField] private string mMainSpriteName = "tab_mid";
    [HideInInspector] [SerializeField] private string mMainSpriteHighlightedName = "tab_mid_hi";

    [HideInInspector] [SerializeField] private string mEndSpriteName = "tab_end";
    [HideInInspector] [SerializeField] private string mEndSpriteHighlightedName = "tab_end_hi";

    /// <summary>
    /// Atlas for every tab sprite; UpdateToggleSprite reassigns it whenever a sprite's atlas
    /// differs.
    /// </summary>
    [HideInInspector] [SerializeField] private UIAtlas mAtlas;
    /// <summary>
    /// Atlas the L1/R1 bumper icons are drawn from.
    /// </summary>
    [HideInInspector] [SerializeField] private UIAtlas mBumperIconAtlas;
    [HideInInspector] [SerializeField] private UIFont mFont;

    /// <summary>
    /// Base tab size; mToggleWidth is the width used when screen-width scaling is off or no UIRoot
    /// is found.
    /// </summary>
    [HideInInspector] [SerializeField] private int mToggleWidth = DEFAULT_TOGGLE_WIDTH_PX;
    [HideInInspector] [SerializeField] private int mToggleHeight = DEFAULT_TOGGLE_HEIGHT_PX;
    [HideInInspector] [SerializeField] private int mFontSize = 40;

    /// <summary>
    /// When set, labels get mTextDefaultColor as their starting and original color;
    /// mTextSelectedColor is always handed to the toggle as its label text color.
    /// </summary>
    [HideInInspector] [SerializeField] private bool mToggleLabelChangesTextColor = true;
    [HideInInspector] [SerializeField] private Color mTextDefaultColor = new Color(1f, 1f, 1f, 1f);
    [HideInInspector] [SerializeField] private Color mTextSelectedColor = new Color(0f, 0f, 0f, 1f);

    /// <summary>
    /// Text ids for the labels, matched to Toggles by list index, inactive toggles included; a
    /// toggle past the end of this list gets an empty id.
    /// </summary>
    public List<string> ToggleNames = new List<string>();

    //Widget Depth Settings-------------
    [HideInInspector] [SerializeField] private int bTabButtonStartDepth = 0;
    /// <summary>
    /// The label depth ends up at least start depth + 5, above the highlight at start depth + 2 and
    /// the base sprite at start depth.
    /// </summary>
    [HideInInspector] [SerializeField] private int bTabButtonLabelDepth = 10;
    //--------------------------------

    [HideInInspector] [SerializeField] private bool mScaleWidthOnScreenWidth = true;
    /// <summary>
    /// Caps used only when scaling by screen width: no tab wider than mMaxToggleWidth, and all
    /// active tabs together sharing at most mMaxTotalWidth.
    /// </summary>
    [HideInInspector] [SerializeField] private int mMaxToggleWidth = 253;
    [HideInInspector] [SerializeField] private int mMaxTotalWidth = 1520;

    /// <summary>
    /// When true, sizes, colliders and label styling are left alone; sprite names, atlas, flip and
    /// the toggle wiring still update on every pass.
    /// </summary>
    [HideInInspector] [SerializeField] private bool mTurnOffStyleUpdating = false;

    /// <summary>
    /// Width applied in the latest layout pass; it is reset to mToggleWidth at the start of each
    /// pass before any scaling.
    /// </summary>
    [HideInInspector] [SerializeField] private int mCurrentToggleWidth = DEFAULT_TOGGLE_WIDTH_PX;
    private GWSizer Sizer;
    private UIRoot UIRoot;

    /// <summary>
    /// Settings written onto the GWSizer in Start, replacing whatever the inspector holds for it.
    /// </summary>
    private const int GWSIZER_ITEM_SPACING = -3;
    private const GWSizer.GrowDirections GWSIZER_GROW_DIRECTION = GWSizer.GrowDirections.LeftToRight;
    private const bool GWSIZER_GROW_CENTERED = true;
    private const GWSizer.EdgeAlignments GWSIZER_EDGE_ALIGNMENT = GWSizer.EdgeAlignments.Centered;
    /// <summary>
    /// Fixed pixel size of each bumper icon sprite; its GWSizerBox gets the wider
    /// CONTROLLER_ICON_GWSIZER_WIDTH as the width the row reserves for it.
    /// </summary>
    private const int CONTROLLER_ICON_SPRITE_WIDTH_PX = 82;
    private const int CONTROLLER_ICON_SPRITE_HEIGHT_PX = 48;
    private const float CONTROLLER_ICON_GWSIZER_WIDTH = 130;

    /// <summary>
    /// Labels are this many pixels narrower than their tab, so a 253 wide tab gets a 237 wide
    /// label.
    /// </summary>
    private const int LABEL_WIDTH_DIFFERENCE_PX = 16;

    /// <summary>
    /// Set by Start and by any subscribed toggle's OnActiveChanged; UpdateToggleDisplay does its
    /// work only while it is set and clears it at the end of a full pass.
    /// </summary>
    private bool ListDirty = true;

    private void Start()
    {
        // set tab positions and style appropriately for current number of children
        ListDirty = true;
        // Only toggles in the list when Start runs are subscribed; showing or hiding any of them
        // forces a relayout on the next Update.
        foreach (GWToggle toggle in this.Toggles)
        {
            if (toggle)
            {
                toggle.OnActiveChanged += SetListDirty;
            }
        }

        // If the GWSizer is missing, layout still runs but the final ForceRefresh is skipped.
        this.Sizer = GetComponent<GWSizer>();
        if (Sizer)
        {
            Sizer.ItemSpacing = GWSIZER_ITEM_SPACING;
            Sizer.GrowDirection = GWSIZER_GROW_DIRECTION;
            Sizer.GrowCentered = GWSIZER_GROW_CENTERED;
            Sizer.EdgeAlignment = GWSIZER_EDGE_ALIGNMENT;
        }
        else
        {
            Debug.LogError("GWFlatTabButtons can't find its GWSizer Component. It needs one to provide the proper tab button look.");
        }

        // UIRoot may not be found yet; UpdateToggleDisplay retries the lookup on each pass while
        // it is unset.
        this.UIRoot = NGUITools.FindInParents<UIRoot>(this.gameObject);
    }

    /// <summary>
    /// The active state passed in is ignored; any change marks the whole list for relayout.
    /// </summary>
    private void SetListDirty(bool childActive)
    {
        ListDirty = true;
    }

    /// <summary>
    /// With ExecuteInEditMode this also runs in the editor, which is where the style fields are
    /// applied.
    /// </summary>
    private void Update()
    {
        UpdateToggleDisplay();
    }

    private void UpdateToggleDisplay()
    {
        if (!ListDirty)
        {
            return;
        }
        // Nothing to lay out; ListDirty stays set, so the pass runs again on later frames until
        // toggles exist.
        if (null == this.Toggles || this.Toggles.Count == 0)
        {
            return;
        }

        // Editor-only check that the enclosing GWTabPanelMenu has its TabButtons list filled; it
        // only logs a warning and layout continues.
        if (!Application.isPlaying)
        {
            GWTabPanelMenu tabParentMenu = GetTabParentMenu();
            if (tabParentMenu != null)
            {
                if (null == tabParentMenu.TabButtons || tabParentMenu.TabButtons.Count == 0)
                {
                    Debug.LogWarning("The Parent menu needs to have its tab buttons set in the inspector");
                }
            }
        }

        #region Controller "L1"/"R1" Button Display
        // The first pass creates these children; later passes find them by name and reuse them.
        UISprite bumperL1 = CreateBumperButton("CalloutL1", "ps4_l1", ControllerIconMapper.Icons.LeftBumper);
        UISprite bumperR1 = CreateBumperButton("CalloutR1", "ps4_r1", ControllerIconMapper.Icons.RightBumper);

        // Keeps L1 as the first child and R1 at index Toggles.Count + 1, just past the toggles
        // when they are the other children; with 3 toggles, R1 goes to index 4.
        if (bumperL1.transform.GetSiblingIndex() != 0)
            bumperL1.transform.SetSiblingIndex(0);

        if (bumperR1.transform.GetSiblingIndex() != Toggles.Count + 1)
            bumperR1.transform.SetSiblingIndex(Toggles.Count + 1);
        #endregion

        //The tab width should scale based on the screen width
        int numToggles = 0;
        // count only toggles that are active as they are the only ones in the song and dance of this component
        int totalActiveToggles = Toggles.CountMatches( toggle => toggle != null && toggle.gameObject.activeSelf );
        mCurrentToggleWidth = mToggleWidth;

        //Get the roots that are needed for the localization of the scale of the width
        if (!this.UIRoot)
        {
            this.UIRoot = NGUITools.FindInParents<UIRoot>(this.gameObject);
        }

        if (mScaleWidthOnScreenWidth && this.UIRoot)
        {
            // This 260 wide strip is held back from the screen width before the rest is shared
            // among the tabs.
            int tabGazeWidth = Mathf.RoundToInt(260);
            Vector2 ScreenSize = NGUITools.screenSize;
            float aspectRatio = ScreenSize.x / ScreenSize.y;
            int totalWidth = Mathf.RoundToInt(aspectRatio * this.UIRoot.activeHeight);

            int totalAvailableWidthForToggles = Mathf.Min(mMaxTotalWidth, totalWidth - tabGazeWidth);
            // Example: a 1920x1080 screen with activeHeight 1080 gives a totalWidth of 1920;
            // subtracting 260 leaves 1660, capped to 1520; split over 5 tabs that is 304, capped
            // to 253. With 8 tabs each gets 190.
            this.mCurrentToggleWidth = Mathf.RoundToInt(Mathf.Min(mMaxToggleWidth, (float)totalAvailableWidthForToggles / totalActiveToggles));
        }

        // i walks every toggle so it stays aligned with ToggleNames, while numToggles counts only
        // the tabs actually laid out.
        for (int i = 0; i < this.Toggles.Count; i++)
        {
            GWToggle currToggle = this.Toggles[i];
            if (!currToggle || !currToggle.gameObject.activeInHierarchy)
            {
                continue;
            }

            // The toggle's own object carries the base sprite; the highlight and the label live in
            // children named "highlight" and "label", created on first use.
            UISprite toggleSprite = GetOrCreateComponent<UISprite>(currToggle.gameObject, false);
            UISprite highlightSelectSprite = GetOrCreateComponent<UISprite>(currToggle.gameObject, true, "highlight");
            UILabel toggleLabel = GetOrCreateComponent<UILabel>(currToggle.gameObject, true, "label");

            // A toggle skipped here does not advance numToggles, so the end sprites go to the
            // remaining tabs.
            if (!toggleSprite || !highlightSelectSprite || !toggleLabel)
            {
                Debug.LogWarning("Could not create or find a sprite, highlight sprite, or label for this Toggle in GWFlatTabButtons. Ignoring Button: " + (i < ToggleNames.Count ? ToggleNames[i] : "Unknown"));
                continue;
            }
            
            // Both sprites get the same position, so the highlight uses the matching end or middle
            // shape and the same flip.
            UpdateToggleSprite(toggleSprite, numToggles, totalActiveToggles);
            UpdateToggleSprite(highlightSelectSprite, numToggles, totalActiveToggles, true);

            currToggle.ToggledSprite = highlightSelectSprite;

            currToggle.ToggleLabel = toggleLabel;
            currToggle.ToggleGroup = this;
            currToggle.ToggleLabelLocalization = false;

            if (!this.mTurnOffStyleUpdating)
            {
                // The collider is sized to the tab sprite, with zero depth.
                toggleSprite.width = highlightSelectSprite.width = mCurrentToggleWidth;
                toggleSprite.height = highlightSelectSprite.height = mToggleHeight;
                toggleLabel.width = mCurrentToggleWidth - LABEL_WIDTH_DIFFERENCE_PX;

                BoxCollider toggleCollider = GetOrCreateComponent<BoxCollider>(toggleSprite.gameObject, false);
                toggleCollider.size = new Vector3(toggleSprite.width, toggleSprite.height);
            }

            // In play mode these values are not reapplied; the label and depth settings stay as
            // they were saved from the editor.
            if (!Application.isPlaying && !this.mTurnOffStyleUpdating)
            {
                currToggle.ToggleLabelChangesTextColor = mToggleLabelChangesTextColor;

                // The toggle is given the selected color, while the label itself starts in the
                // default color set below.
                currToggle.ToggleLabelTextColor = this.mTextSelectedColor;

                toggleLabel.height = this.mToggleHeight;
                toggleLabel.pivot = UIWidget.Pivot.Center;
                toggleLabel.transform.localPosition = Vector3.zero;
                toggleLabel.alignment = NGUIText.Alignment.Center;
                toggleLabel.TextId(i < ToggleNames.Count ? ToggleNames[i] : String.Empty);
                toggleLabel.bitmapFont = mFont;
                toggleLabel.fontSize = mFontSize;
                // Text too long for the label's width and height is shrunk to fit rather than
                // overflowing.
                toggleLabel.overflowMethod = UILabel.Overflow.ShrinkContent;
                if (this.mToggleLabelChangesTextColor)
                {
                    toggleLabel.color = mTextDefaultColor;
                    currToggle.ToggleLabelTextColorOriginal = mTextDefaultColor;
                }
                toggleLabel.effectStyle = UILabel.Effect.None;
                toggleLabel.applyGradient = false;

                //Widget Depth Updates
                toggleSprite.depth = bTabButtonStartDepth;
                highlightSelectSprite.depth = bTabButtonStartDepth + 2;
                toggleLabel.depth = Mathf.Max(bTabButtonLabelDepth, bTabButtonStartDepth + 5);

                // The highlight is hidden here and handed to the toggle as its ToggledSprite
                // above.
                highlightSelectSprite.gameObject.SetActive(false);
            }

            numToggles++;
        }

        if (this.Sizer != null)
        {
            // Refreshed once after all tabs are resized, so the row is laid out with the new
            // widths.
            this.Sizer.ForceRefresh();
        }
        ListDirty = false;
    }

    /// <summary>
    /// With createNewChild false, returns the T on target and adds one if absent. With true, it
    /// first finds the direct child named childName, or creates it with zero position, identity
    /// rotation and unit scale, then does the same on that child. It returns null and logs an error
    /// if a child is requested without a name.
    /// </summary>
    private T GetOrCreateComponent<T>(GameObject target, bool createNewChild, string childName = "") where T : Component
    {
        if (createNewChild && string.IsNullOrEmpty(childName))
        {
            Debug.LogError("Called GetOrCreateComponent with createNewChild set to true but no childName provided. Childname is needed to create a child");
            return null;
        }

        if (createNewChild && !string.IsNullOrEmpty(childName))
        {
            Transform foundChildTransform = target.transform.Find(childName);
            if (foundChildTransform != null)
            {
                target = foundChildTransform.gameObject;
            }
            else
            {
                GameObject childObj = NGUITools.AddChild(target);
                childObj.name = childName;
                Transform childTransform = childObj.transform;

                childTransform.parent = target.transform;
                childTransform.localPosition = Vector3.zero;
                childTransform.localRotation = Quaternion.identity;
                childTransform.localScale = Vector3.one;

                target = childObj;
            }
        }

        T foundComp = target.GetComponent<T>();
        if (foundComp == null)
        {
            foundComp = target.AddComponent<T>();
        }

        return foundComp;
    }

    /// <summary>
    /// Name and atlas are written only when one of them differs. The first tab's sprite is mirrored
    /// horizontally, so one end image serves both ends of the row.
    /// </summary>
    private void UpdateToggleSprite(UISprite sprite, int index, int totalNum, bool isHighlight = false)
    {
        string spriteName = this.GetSpriteNameForIndex(index, totalNum, isHighlight);
        if (sprite.spriteName != spriteName || sprite.atlas != mAtlas)
        {
            sprite.spriteName = this.GetSpriteNameForIndex(index, totalNum, isHighlight);
            sprite.atlas = mAtlas;
        }
        sprite.flip = index == 0 ? UIBasicSprite.Flip.Horizontally : UIBasicSprite.Flip.Nothing;
    }

    /// <summary>
    /// Example: with 4 active tabs, indices 0 and 3 get end sprites and indices 1 and 2 get main
    /// sprites; a single tab at index 0 gets an end sprite.
    /// </summary>
    private string GetSpriteNameForIndex(int index, int totalNum, bool isHighlight)
    {
        if (index == 0 || index == (totalNum-1))
        {
            return isHighlight ? this.mEndSpriteHighlightedName : this.mEndSpriteName;
        }
        return isHighlight ? this.mMainSpriteHighlightedName : this.mMainSpriteName;
    }

    /// <summary>
    /// Finds or creates a child named objectName carrying a UISprite, a ControllerIcon and a
    /// GWSizerBox. It then sets the atlas, default sprite and fixed size, passes the icon type to
    /// SetIcon, and sets the width the row reserves for the icon.
    /// </summary>
    private UISprite CreateBumperButton(string objectName, string spriteName, ControllerIconMapper.Icons iconType)
    {
        UISprite bumperSprite = GetOrCreateComponent<UISprite>(this.gameObject, true, objectName);

        ControllerIcon controllerIcon = GetOrCreateComponent<ControllerIcon>(bumperSprite.gameObject, false);
        GWSizerBox sizerBox = GetOrCreateComponent<GWSizerBox>(bumperSprite.gameObject, false);

        bumperSprite.atlas = mBumperIconAtlas;
        bumperSprite.spriteName = spriteName;
        bumperSprite.width = CONTROLLER_ICON_SPRITE_WIDTH_PX;
        bumperSprite.height = CONTROLLER_ICON_SPRITE_HEIGHT_PX;
        controllerIcon.SetIcon(iconType);       
        sizerBox.Size = new Vector3(CONTROLLER_ICON_GWSIZER_WIDTH, 0, 0);

        return bumperSprite;
    }

    /// <summary>
    /// Searches up the hierarchy for the enclosing GWTabPanelMenu; it is used only by the editor
    /// warning.
    /// </summary>
    private GWTabPanelMenu GetTabParentMenu()
    {
        return this.FindComponentInParentsRecursively<GWTabPanelMenu>();
    }
}
