/*
 * Lays out the direct children of a GameObject in a single row or column and reports the total
 * width and height, so sizers can nest inside each other. Each frame Update calls
 * RefreshPositions, which rebuilds the child list when ListDirty is set, remeasures the children
 * into SpacingData records when SizeDirty is set, and then writes each child's localPosition. A
 * child is measured from a nested GWSizer, a GWSizerBox, or an enabled UISprite, UILabel or
 * UITexture, and children with none of these are skipped. The Width and Height getters run the
 * same lazy measurement, so a parent that reads a child sizer's Width makes the child measure
 * first. Cached sizes are reused until ForceRefresh or BuildSizingList marks them dirty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ExecuteInEditMode makes Update and OnEnable run in the editor as well, so the layout follows
/// scene edits without entering play mode.
/// </summary>
[ExecuteInEditMode]
[AddComponentMenu("MELRAVIK/Gui/Sizer")]
public class GWSizer : MonoBehaviour {

    /// <summary>
    /// Per-child cache of component lookups, filled once by BuildSizeData so later remeasures skip
    /// the GetComponent calls.
    /// </summary>
    private class UIComponentTypes {
        public GWSizer Sizer;
        public UISprite Sprite;
        public UILabel Label;
        public GWSizerBox SizerBox;
        public UITexture Texture;
    }

    /// <summary>
    /// Holds the measured size, bounds offset and pivot-derived alignment of one child, plus the
    /// math that turns them into a position relative to the layout cursor.
    /// </summary>
    private class SpacingData : IComparable<SpacingData> {

        public GameObject Obj { get; set; }
        /// <summary>
        /// Width and height in local units, zeroed when the child does not count toward the layout.
        /// </summary>
        private Vector2 _Dim;
        /// <summary>
        /// Set only from a GWSizerBox: the center of its measured bounds, which positioning
        /// subtracts so the box's contents, not its transform origin, land in the slot.
        /// </summary>
        private Vector2 _Offset;
        public HorizontalAlignments HorizontalAlignment { get; set; }
        public VerticalAlignments VerticalAlignment { get; set; }

        public SpacingData(GameObject obj, GWSizer parent, bool sizeWhileInactive) {
            Obj = obj;
            BuildSizeData(sizeWhileInactive);
        }

        public Vector2 Dim {
            get { return _Dim; }
        }

        public Vector2 Offset {
            get { return _Offset; }
        }

        /// <summary>
        /// Orders children by GameObject name as strings, so Item10 sorts before Item2.
        /// </summary>
        public int CompareTo(SpacingData rhs) {
            return Obj.name.CompareTo(rhs.Obj.name);
        }

        public UIComponentTypes Components {
            get; private set;
        }

        /// <summary>
        /// Components are checked in priority order: nested sizer, sizer box, sprite, label,
        /// texture.
        /// </summary>
        public void BuildSizeData(bool sizeWhileInactive) {

            // First time setting the size data, cache all the component references
            if (Components == null) {
                Components = new UIComponentTypes() {
                    Sizer = Obj.GetComponent<GWSizer>(),
                    SizerBox = Obj.GetComponent<GWSizerBox>(),
                };

                // Only the first UIWidget found is cast, so a child with several widgets is
                // measured by that one alone.
                var widget = Obj.GetComponent<UIWidget>();
                Components.Sprite = widget as UISprite;
                Components.Label = widget as UILabel;
                Components.Texture = widget as UITexture;
            }

            // If the object is not active, just zero out the size data and then bail out
            // NOTE: Sometimes we want to do calculate size info for a disabled gameobject
            // in order to set its position so that when we do eventually enable it, it will
            // be in the correct spot.
            if (!Obj.activeInHierarchy && (!sizeWhileInactive || !Obj.activeSelf)) {
                ResetSizeData();
                return;
            }

            // Next check if it is another sizer
            if (Components.Sizer) {
                // Reading Width and Height runs the nested sizer's own lazy measurement, so nested
                // layouts resolve from the inside out.
                _Dim.Set(Components.Sizer.Width, Components.Sizer.Height);

                // A nested sizer's alignment comes from its grow and edge settings rather than a
                // pivot, and tells this sizer where its content sits relative to its origin.
                HorizontalAlignment = Components.Sizer.GetHorizontalAlignment();
                VerticalAlignment = Components.Sizer.GetVerticalAlignment();
            }

            // Next check if it is a sizer box
            else if (Components.SizerBox) {
                // The stored Size and Offset are read without being recomputed. Centered alignment
                // fits because Offset already moves the bounds center onto the slot.
                _Dim.Set(Components.SizerBox.Size.x, Components.SizerBox.Size.y);
                _Offset.Set(Components.SizerBox.Offset.x, Components.SizerBox.Offset.y);
                HorizontalAlignment = HorizontalAlignments.Center;
                VerticalAlignment = VerticalAlignments.Center;
            }

            // Else it may be a UI texture, sprite, or a label
            else if (Components.Sprite && Components.Sprite.enabled) {
                float width = Components.Sprite.width;
                float height = Components.Sprite.height;
                _Dim.Set(width, height);
                HorizontalAlignment = GetHorizontalAlignmentFromPivot(Components.Sprite.pivot);
                VerticalAlignment = GetVerticalAlignmentFromPivot(Components.Sprite.pivot);
            } else if (Components.Label && Components.Label.enabled) {
                // Labels are measured by printedSize, the extent of the rendered text, not by the
                // widget's width and height.
                _Dim = Components.Label.printedSize;
                HorizontalAlignment = GetHorizontalAlignmentFromPivot(Components.Label.pivot);
                VerticalAlignment = GetVerticalAlignmentFromPivot(Components.Label.pivot);
            } else if (Components.Texture && Components.Texture.enabled) {
                float width = Components.Texture.width;
                float height = Components.Texture.height;
                _Dim.Set(width, height);
                HorizontalAlignment = GetHorizontalAlignmentFromPivot(Components.Texture.pivot);
                VerticalAlignment = GetVerticalAlignmentFromPivot(Components.Texture.pivot);
            }
        }

        private void ResetSizeData() {
            _Dim.Set(0, 0);
            _Offset.Set(0, 0);
            HorizontalAlignment = HorizontalAlignments.Center;
            VerticalAlignment = VerticalAlignments.Center;
        }

        /// <summary>
        /// Maps each of the nine pivots to its column: BottomLeft gives Left, Top gives Center,
        /// anything unlisted gives Center.
        /// </summary>
        public static HorizontalAlignments GetHorizontalAlignmentFromPivot(UIWidget.Pivot pivot) {
            switch (pivot) {
                case UIWidget.Pivot.BottomLeft:
                case UIWidget.Pivot.Left:
                case UIWidget.Pivot.TopLeft:
                    return HorizontalAlignments.Left;
                case UIWidget.Pivot.Bottom:
                case UIWidget.Pivot.Center:
                case UIWidget.Pivot.Top:
                    return HorizontalAlignments.Center;
                case UIWidget.Pivot.BottomRight:
                case UIWidget.Pivot.Right:
                case UIWidget.Pivot.TopRight:
                    return HorizontalAlignments.Right;
                default:
                    return HorizontalAlignments.Center;
            }
        }

        public static VerticalAlignments GetVerticalAlignmentFromPivot(UIWidget.Pivot pivot) {
            switch (pivot) {
                case UIWidget.Pivot.BottomLeft:
                case UIWidget.Pivot.Bottom:
                case UIWidget.Pivot.BottomRight:
                    return VerticalAlignments.Bottom;
                case UIWidget.Pivot.Left:
                case UIWidget.Pivot.Center:
                case UIWidget.Pivot.Right:
                    return VerticalAlignments.Center;
                case UIWidget.Pivot.TopLeft:
                case UIWidget.Pivot.Top:
                case UIWidget.Pivot.TopRight:
                    return VerticalAlignments.Top;
                default:
                    return VerticalAlignments.Center;
            }
        }

        /// <summary>
        /// Distance from the child's left edge to its pivot, so adding it to the cursor puts the
        /// left edge on the cursor. For width 40 this is 0 for Left, 20 for Center and 40 for
        /// Right.
        /// </summary>
        public float OffsetFromLeftJustified() {
            switch (HorizontalAlignment) {
                case HorizontalAlignments.Center: return Dim.x / 2.0f;
                case HorizontalAlignments.Right: return Dim.x;
                default: return 0.0f;
            }
        }
        /// <summary>
        /// Distance from the child's top edge to its pivot, negative because y grows upward. For
        /// height 30 this is 0, -15 or -30 for Top, Center or Bottom.
        /// </summary>
        public float OffsetFromTopJustified() {
            switch (VerticalAlignment) {
                case VerticalAlignments.Center: return -Dim.y / 2.0f;
                case VerticalAlignments.Bottom: return -Dim.y;
                default: return 0.0f;
            }
        }
        /// <summary>
        /// This is checked against the horizontal alignment, so a left or right pivot shifts the
        /// child by half its width.
        /// </summary>
        public float OffsetFromCenteredHorizontalEdgeAlignment(EdgeAlignments edgeAlignment) {
            // Gives the child's local x in a column. MinEdge puts the child's left edge on x = 0,
            // MaxEdge its right edge, and Centered its center. With width 40, a Center pivot and
            // MinEdge give 20, a Left pivot gives 20 - 20 = 0, and the left edge lands on 0 in
            // both cases.
            float offset = 0.0f;
            float hw = Dim.x / 2.0f;
            switch (edgeAlignment) {
                case EdgeAlignments.MinEdge:
                    offset += hw;
                    break;
                case EdgeAlignments.MaxEdge:
                    offset -= hw;
                    break;
            }
            switch (HorizontalAlignment) {
                case HorizontalAlignments.Left:
                    offset -= hw;
                    break;
                case HorizontalAlignments.Right:
                    offset += hw;
                    break;
            }
            return offset;
        }
        /// <summary>
        /// Row counterpart: MinEdge rests the child's bottom edge on y = 0 and MaxEdge hangs its
        /// top edge from it. Height 30 with a Top pivot and MaxEdge gives -15 + 15 = 0.
        /// </summary>
        public float OffsetFromCenteredVerticalEdgeAlignment(EdgeAlignments edgeAlignment) {
            float offset = 0.0f;
            float hh = Dim.y / 2.0f;
            switch (edgeAlignment) {
                case EdgeAlignments.MinEdge:
                    offset += hh;
                    break;
                case EdgeAlignments.MaxEdge:
                    offset -= hh;
                    break;
            }
            switch (VerticalAlignment) {
                case VerticalAlignments.Bottom:
                    offset -= hh;
                    break;
                case VerticalAlignments.Top:
                    offset += hh;
                    break;
            }
            return offset;
        }

    }

    /// <summary>
    /// None keeps the children in transform order.
    /// </summary>
    public enum SortBehaviors {
        None,
        Forward,
        Backward
    }

    /// <summary>
    /// Picks row or column through Horizontal, and the anchor through GetHorizontalAlignment and
    /// GetVerticalAlignment. Children are still placed left to right or top to bottom in list
    /// order.
    /// </summary>
    public enum GrowDirections {
        LeftToRight,
        TopToBottom,
        BottomToTop,
        RightToLeft
    }

    public enum HorizontalAlignments {
        Left, Center, Right
    }

    public enum VerticalAlignments {
        Top, Center, Bottom
    }

    /// <summary>
    /// Placement of each child across the grow axis: MinEdge is left or bottom, MaxEdge is right or
    /// top, and DoNotAlign keeps the child's current coordinate on that axis.
    /// </summary>
    public enum EdgeAlignments {
        MinEdge, Centered, MaxEdge, DoNotAlign
    }

    /// <summary>
    /// Gap placed between consecutive counted children, never before the first or after the last.
    /// </summary>
    public float ItemSpacing;
    /// <summary>
    /// Centers the content on the origin along the grow axis instead of anchoring one end there.
    /// </summary>
    public bool GrowCentered;
    public GrowDirections GrowDirection = GrowDirections.RightToLeft;
    public SortBehaviors SortBehavior;
    public bool SizeWhileInactive;
    public EdgeAlignments EdgeAlignment = EdgeAlignments.Centered;
    public bool SpewDebugData;

    public bool Horizontal {
        get {
            return GrowDirection == GrowDirections.RightToLeft || GrowDirection == GrowDirections.LeftToRight;
        }
    }
    /// <summary>
    /// Raised after every remeasure, whether or not the size changed. The empty default delegate
    /// lets it be invoked with no subscribers.
    /// </summary>
    public event Action OnResize = delegate { };

    private float _Width;
    /// <summary>
    /// Reading Width or Height can rebuild the list, remeasure the children and raise OnResize.
    /// </summary>
    public float Width {
        get {
            if (SizeDirty) {
                UpdateSizingList();
            }
            return _Width;
        }
    }

    private float _Height;
    public float Height {
        get {
            if (SizeDirty) {
                UpdateSizingList();
            }
            return _Height;
        }
    }

    /// <summary>
    /// Measured children in layout order, rebuilt by BuildSizingList.
    /// </summary>
    private List<SpacingData> DisplayedChildren = new List<SpacingData>();

    /// <summary>
    /// ListDirty means the set of children must be found again, and SizeDirty means the sizes must
    /// be recomputed. Both start true so the first read does all the work.
    /// </summary>
    private bool ListDirty = true;
    private bool SizeDirty = true;

    /// <summary>
    /// Uses the same activity test as the size loop, so the spacing count matches the children that
    /// added size. It remeasures each child as it goes.
    /// </summary>
    int GetActiveElementCount() {
        // how many active elements to we have, to determine total item spacing

        int count = 0;
        for (int i = 0, iMax = DisplayedChildren.Count; i < iMax; ++i) {
            var child = DisplayedChildren[i];
            child.BuildSizeData(SizeWhileInactive);
            if (child.Obj.activeInHierarchy || (SizeWhileInactive && child.Obj.activeSelf)) {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Only direct children are examined, in transform order. Deeper objects count only through a
    /// nested sizer or sizer box.
    /// </summary>
    public void BuildSizingList() {
        DisplayedChildren.Clear();

        var thisTransform = transform;
        var childCount = thisTransform.childCount;
        for (var childIndex = 0; childIndex < childCount; ++childIndex) {

            var childObject = thisTransform.GetChild(childIndex).gameObject;

            // Only add the objects that can have size data.
            if (HasSizeData(childObject)) {
                var spacingData = new SpacingData(childObject, this, SizeWhileInactive);
                DisplayedChildren.Add(spacingData);
            }
        }

        // If you want to sort by name, then we put in the proper order now.
        if (SortBehavior != SortBehaviors.None) {
            DisplayedChildren.Sort();

            // If you are sorting backwards, then reverse the list here.
            if (SortBehavior == SortBehaviors.Backward) {
                DisplayedChildren.Reverse();
            }

        }

        // We built the list, so it is not dirty anymore, and it needs to be resized/repositioned
        SizeDirty = true;
        ListDirty = false;
    }

    /// <summary>
    /// A row sums the widths and takes the tallest height, and a column takes the widest width and
    /// sums the heights. For example, a row with widths 40 and 60, heights 20 and 30 and
    /// ItemSpacing 5 gives Width 40 + 60 + 5 = 105 and Height 30.
    /// </summary>
    void UpdateSizingList() {
        // Only need to build the list if it is dirty.
        if (ListDirty) {
            BuildSizingList();
        }

        // Then only need to recalculate the size if something has changed
        if (SizeDirty) {
            // Reset before accumulating, so the totals reflect only the current pass.
            _Width = 0.0f;
            _Height = 0.0f;

            for (int i = 0, iMax = DisplayedChildren.Count; i < iMax; ++i) {
                var child = DisplayedChildren[i];
                child.BuildSizeData(SizeWhileInactive);

                // Only consider the size of the child if the child is active, OR
                // if we are forced to consider the size even if inactive
                if (child.Obj.activeInHierarchy || (SizeWhileInactive && child.Obj.activeSelf)) {
                    float w = child.Dim.x;
                    float h = child.Dim.y;
                    if (Horizontal) {
                        _Width += w;
                        _Height = Mathf.Max(h, _Height);
                    } else {
                        _Width = Mathf.Max(w, _Width);
                        _Height += h;
                    }
                }
            }

            // Account for spacing between items too
            var activeElementCount = GetActiveElementCount();
            // With n counted children there are n - 1 gaps. With no counted children, the size
            // stays 0 with no spacing.
            if (activeElementCount > 0) {
                float totalSpacing = (float) (activeElementCount - 1) * ItemSpacing;

                if (Horizontal) {
                    _Width += totalSpacing;
                } else {
                    _Height += totalSpacing;
                }
            }

            // Listeners run once Width and Height hold the new totals.
            OnResize();

            SizeDirty = false;
        }
    }

    /// <summary>
    /// Accepts the same components that BuildSizeData can measure. Children without any of them
    /// stay out of the list and are never moved.
    /// </summary>
    bool HasSizeData(GameObject child) {
        var uiComponent = child.GetComponent<UIWidget>();
        bool isUIDisplayComponent = uiComponent is UISprite || uiComponent is UILabel || uiComponent is UITexture;
        if (isUIDisplayComponent) {
            return true;
        } else {
            return child.GetComponent<GWSizer>() != null || child.GetComponent<GWSizerBox>() != null;
        }
    }

    /// <summary>
    /// Both branches read Width or Height, which remeasures first if the sizes are still dirty.
    /// </summary>
    void PositionItems() {
        if (Horizontal) {
            PositionItemsHorizontally();
        } else {
            PositionItemsVertically();
        }
    }

    /// <summary>
    /// Walks a cursor x rightward from the content's left edge. The starting value puts the
    /// content's left edge, center or right edge on x = 0 for Left, Center or Right; a centered
    /// Width of 105 starts at -52.5.
    /// </summary>
    void PositionItemsHorizontally() {
        float x = 0.0f;

        // Start at the appropriate side
        switch (GetHorizontalAlignment()) {
            case HorizontalAlignments.Left:
                x = 0.0f;
                break;
            case HorizontalAlignments.Center:
                x = -Width / 2.0f;
                break;
            case HorizontalAlignments.Right:
                x = -Width;
                break;
        }

        for (int i = 0, iMax = DisplayedChildren.Count; i < iMax; ++i) {
            var child = DisplayedChildren[i];

            bool shouldProcess = child.Obj.activeInHierarchy || (SizeWhileInactive && child.Obj.activeSelf);
            if (!shouldProcess) {
                continue;
            }

            var childTransform = child.Obj.transform;
            // Continuing the example, a Center-pivot child 40 wide at cursor -52.5 gets x = -32.5,
            // which is its center.
            float newX = x + child.OffsetFromLeftJustified();
            float newY = childTransform.localPosition.y;

            // For many UI elements, we want a different alignment than the items themselves. This accounts for that
            if (EdgeAlignment != EdgeAlignments.DoNotAlign) {
                newY = child.OffsetFromCenteredVerticalEdgeAlignment(EdgeAlignment);
            }

            // parent transform offset correction
            newY -= child.Offset.y;
            // Offset is non-zero only for sizer boxes and shifts the box so its measured bounds
            // fill the slot.
            newX -= child.Offset.x;

            childTransform.localPosition = new Vector3(newX, newY, childTransform.localPosition.z);

            // Advances past the child and one gap. Skipped children leave no hole.
            x += child.Dim.x + ItemSpacing;
        }
    }

    /// <summary>
    /// The cursor y starts at the content's top edge and moves down. Top, Center and Bottom start
    /// at 0, Height / 2 and Height, which puts the content's top, center or bottom on y = 0.
    /// </summary>
    void PositionItemsVertically() {
        float y = 0.0f;

        // Start at the appropriate side
        switch (GetVerticalAlignment()) {
            case VerticalAlignments.Top:
                y = 0.0f;
                break;
            case VerticalAlignments.Center:
                y = Height / 2.0f;
                break;
            case VerticalAlignments.Bottom:
                y = Height;
                break;
        }

        for (int i = 0, iMax = DisplayedChildren.Count; i < iMax; ++i) {
            var child = DisplayedChildren[i];

            bool shouldProcess = child.Obj.activeInHierarchy || (SizeWhileInactive && child.Obj.activeSelf);
            if (!shouldProcess) {
                continue;
            }

            var childTransform = child.Obj.transform;
            // For example, a centered Height of 100 starts at 50, and a Center-pivot child 30 high
            // gets y = 50 - 15 = 35.
            float newY = y + child.OffsetFromTopJustified();
            float newX = childTransform.localPosition.x;

            // For many UI elements, we want a different alignment than the items themselves. This accounts for that
            if (EdgeAlignment != EdgeAlignments.DoNotAlign) {
                newX = child.OffsetFromCenteredHorizontalEdgeAlignment(EdgeAlignment);
            }

            // parent transform offset correction
            newY -= child.Offset.y;
            newX -= child.Offset.x;

            childTransform.localPosition = new Vector3(newX, newY, childTransform.localPosition.z);

            // Moves down by the child's height plus one gap.
            y -= child.Dim.y + ItemSpacing;
        }
    }

    /// <summary>
    /// Positions the children as soon as the component is enabled, before the next Update.
    /// </summary>
    void OnEnable() {
        PositionItems();
    }

    /// <summary>
    /// Runs every frame, including in edit mode. Once the sizes are clean it only rewrites
    /// positions.
    /// </summary>
    private void Update() {
        RefreshPositions();
    }

    public void ClearSizingList() {
        DisplayedChildren.Clear();
    }

    /// <summary>
    /// Call this after adding, removing, renaming or resizing children, because Update alone reuses
    /// the cached sizes.
    /// </summary>
    public void ForceRefresh() {
        ListDirty = true;
        SizeDirty = true;
        RefreshPositions();
    }

    public void RefreshPositions() {
        UpdateSizingList();
        PositionItems();
    }

    /// <summary>
    /// Reports where this sizer's content sits horizontally relative to its origin; it sets this
    /// sizer's starting cursor and is read by a parent sizer. A row uses its grow anchor, and a
    /// column follows EdgeAlignment, with MinEdge as Left and MaxEdge as Right.
    /// </summary>
    public HorizontalAlignments GetHorizontalAlignment() {

        switch (GrowDirection) {

            case GrowDirections.LeftToRight:
            case GrowDirections.RightToLeft:
                if (GrowCentered) {
                    return HorizontalAlignments.Center;
                } else {
                    return (GrowDirection == GrowDirections.LeftToRight ? HorizontalAlignments.Left : HorizontalAlignments.Right);
                }

            case GrowDirections.TopToBottom:
            case GrowDirections.BottomToTop:
                if (EdgeAlignment == EdgeAlignments.Centered || EdgeAlignment == EdgeAlignments.DoNotAlign) {
                    return HorizontalAlignments.Center;
                } else {
                    return (EdgeAlignment == EdgeAlignments.MinEdge ? HorizontalAlignments.Left : HorizontalAlignments.Right);
                }

            default:
                return HorizontalAlignments.Center;
        }
    }

    /// <summary>
    /// In a column, BottomToTop anchors the bottom and TopToBottom the top. In a row, MinEdge maps
    /// to Bottom and MaxEdge to Top, matching where OffsetFromCenteredVerticalEdgeAlignment puts
    /// the children.
    /// </summary>
    public VerticalAlignments GetVerticalAlignment() {

        switch (GrowDirection) {
            case GrowDirections.TopToBottom:
            case GrowDirections.BottomToTop:
                if (GrowCentered) {
                    return VerticalAlignments.Center;
                } else {
                    return ((GrowDirection == GrowDirections.BottomToTop) ? VerticalAlignments.Bottom : VerticalAlignments.Top);
                }
            case GrowDirections.LeftToRight:
            case GrowDirections.RightToLeft:
                if (EdgeAlignment == EdgeAlignments.Centered || EdgeAlignment == EdgeAlignments.DoNotAlign) {
                    return VerticalAlignments.Center;
                } else {
                    return (EdgeAlignment == EdgeAlignments.MinEdge ? VerticalAlignments.Bottom : VerticalAlignments.Top);
                }
        }
        return VerticalAlignments.Center;
    }
}
