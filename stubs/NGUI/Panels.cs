// Stand-in for the NGUI UI kit, written for this game's calls: panels, the root, draw order and scroll views; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A group of widgets drawn together in depth order, optionally clipped to a region. The region is
/// baseClipRegion (centre x, y and size z, w in the panel's space) moved by clipOffset.
/// </summary>
public class UIPanel : UIRect
{
    public enum Clipping
    {
        None,
        SoftClip,
    }

    public Clipping clipping = Clipping.None;

    [SerializeField] float mAlpha = 1f;
    [SerializeField] int mDepth;
    [SerializeField] int mSortingOrder;
    [SerializeField] int mStartingRenderQueue = 3000;
    [SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
    [SerializeField] Vector2 mClipOffset = Vector2.zero;
    [SerializeField] UIRoot mRoot;
    [SerializeField] bool mRebuild = true;
    readonly List<UIDrawCall> mDrawCalls = new List<UIDrawCall>();

    public override float alpha
    {
        get { return mAlpha; }
        set { mAlpha = Mathf.Clamp01(value); }
    }

    public int depth
    {
        get { return mDepth; }
        set
        {
            if (mDepth == value) return;
            mDepth = value;
            mRebuild = true;
        }
    }

    public int sortingOrder
    {
        get { return mSortingOrder; }
        set
        {
            if (mSortingOrder == value) return;
            mSortingOrder = value;
            for (int i = 0; i < mDrawCalls.Count; ++i) mDrawCalls[i].sortingOrder = value;
        }
    }

    /// <summary>Render queue of the panel's first draw call; the others follow one by one.</summary>
    public int startingRenderQueue
    {
        get { return mStartingRenderQueue; }
        set
        {
            if (mStartingRenderQueue == value) return;
            mStartingRenderQueue = value;
            for (int i = 0; i < mDrawCalls.Count; ++i) mDrawCalls[i].renderQueue = value + i;
        }
    }

    public Vector4 baseClipRegion
    {
        get { return mClipRange; }
        set { mClipRange = value; }
    }

    public Vector2 clipOffset
    {
        get { return mClipOffset; }
        set { mClipOffset = value; }
    }

    /// <summary>
    /// The region shown, in the panel's space. Without clipping it is the window, centred on the
    /// root.
    /// </summary>
    public Vector4 finalClipRegion
    {
        get
        {
            if (clipping != Clipping.None)
            {
                return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w);
            }
            Vector2 size = GetWindowSize();
            Vector3 centre = root != null ? cachedTransform.InverseTransformPoint(root.transform.position) : Vector3.zero;
            return new Vector4(centre.x, centre.y, size.x, size.y);
        }
    }

    public float width { get { return GetViewSize().x; } }
    public float height { get { return GetViewSize().y; } }

    public override Vector3[] worldCorners
    {
        get
        {
            Vector4 cr = finalClipRegion;
            float x0 = cr.x - 0.5f * cr.z;
            float y0 = cr.y - 0.5f * cr.w;
            float x1 = x0 + cr.z;
            float y1 = y0 + cr.w;
            Transform t = cachedTransform;
            return new Vector3[]
            {
                t.TransformPoint(x0, y0, 0f),
                t.TransformPoint(x0, y1, 0f),
                t.TransformPoint(x1, y1, 0f),
                t.TransformPoint(x1, y0, 0f),
            };
        }
    }

    internal UIRoot root
    {
        get
        {
            if (mRoot == null) mRoot = NGUITools.FindInParents<UIRoot>(cachedGameObject);
            return mRoot;
        }
    }

    /// <summary>Sets the clip region's centre and size.</summary>
    public void SetRect(float x, float y, float width, float height)
    {
        mClipRange = new Vector4(x, y, Mathf.Max(2f, width), Mathf.Max(2f, height));
    }

    /// <summary>The clip region's size, or the window's when the panel does not clip.</summary>
    public Vector2 GetViewSize()
    {
        if (clipping != Clipping.None) return new Vector2(mClipRange.z, mClipRange.w);
        return GetWindowSize();
    }

    /// <summary>The screen's size in the root's units.</summary>
    public Vector2 GetWindowSize()
    {
        Vector2 size = NGUITools.screenSize;
        UIRoot rt = root;
        if (rt != null) size *= rt.pixelSizeAdjustment;
        return size;
    }

    public override void ParentHasChanged()
    {
        base.ParentHasChanged();
        mRoot = null;
        mRebuild = true;
    }

    /// <summary>
    /// Sorts the panel's widgets by depth and gives each one a draw call with its render queue and
    /// sorting order.
    /// </summary>
    public void Refresh()
    {
        mRebuild = false;
        for (int i = 0; i < mDrawCalls.Count; ++i) UIDrawCall.Release(mDrawCalls[i]);
        mDrawCalls.Clear();

        List<UIWidget> widgets = new List<UIWidget>();
        UIWidget[] all = GetComponentsInChildren<UIWidget>(false);
        for (int i = 0; i < all.Length; ++i)
        {
            if (all[i].enabled && all[i].panel == this) widgets.Add(all[i]);
        }
        // Stable sort, so widgets of equal depth keep their hierarchy order.
        List<UIWidget> sorted = new List<UIWidget>(widgets.Count);
        for (int i = 0; i < widgets.Count; ++i)
        {
            int at = sorted.Count;
            while (at > 0 && sorted[at - 1].depth > widgets[i].depth) --at;
            sorted.Insert(at, widgets[i]);
        }

        for (int i = 0; i < sorted.Count; ++i)
        {
            UIDrawCall dc = UIDrawCall.Create();
            dc.renderQueue = mStartingRenderQueue + i;
            dc.sortingOrder = mSortingOrder;
            mDrawCalls.Add(dc);
            sorted[i].drawCall = dc;
        }
    }

    /// <summary>False when the panel clips and the widget lies wholly outside the clip region.</summary>
    internal bool IsVisible(UIWidget w)
    {
        if (clipping == Clipping.None) return true;
        Vector4 cr = finalClipRegion;
        Vector3[] c = w.worldCorners;
        Transform t = cachedTransform;
        float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
        for (int i = 0; i < 4; ++i)
        {
            Vector3 p = t.InverseTransformPoint(c[i]);
            minX = Mathf.Min(minX, p.x);
            maxX = Mathf.Max(maxX, p.x);
            minY = Mathf.Min(minY, p.y);
            maxY = Mathf.Max(maxY, p.y);
        }
        float hx = cr.z * 0.5f;
        float hy = cr.w * 0.5f;
        return maxX >= cr.x - hx && minX <= cr.x + hx && maxY >= cr.y - hy && minY <= cr.y + hy;
    }

    /// <summary>False when the panel clips and the world point is outside the clip region.</summary>
    internal bool IsVisible(Vector3 worldPos)
    {
        if (clipping == Clipping.None) return true;
        Vector4 cr = finalClipRegion;
        Vector3 p = cachedTransform.InverseTransformPoint(worldPos);
        return Mathf.Abs(p.x - cr.x) <= cr.z * 0.5f && Mathf.Abs(p.y - cr.y) <= cr.w * 0.5f;
    }

    internal void MarkForRebuild()
    {
        mRebuild = true;
    }

    /// <summary>Anchoring a clipping panel moves the sides of its clip region.</summary>
    protected override void OnAnchor()
    {
        if (clipping == Clipping.None) return;
        Transform t = cachedTransform;
        Transform parentT = t.parent;
        Vector3 pos = t.localPosition;
        Vector4 cr = finalClipRegion;

        // Sides in the parent's space.
        float lt = pos.x + cr.x - 0.5f * cr.z;
        float rt = lt + cr.z;
        float bt = pos.y + cr.y - 0.5f * cr.w;
        float tt = bt + cr.w;

        if (leftAnchor.target != null) lt = GetAnchorX(leftAnchor, parentT);
        if (rightAnchor.target != null) rt = GetAnchorX(rightAnchor, parentT);
        if (bottomAnchor.target != null) bt = GetAnchorY(bottomAnchor, parentT);
        if (topAnchor.target != null) tt = GetAnchorY(topAnchor, parentT);

        float w = Mathf.Max(2f, rt - lt);
        float h = Mathf.Max(2f, tt - bt);
        mClipRange = new Vector4(lt + 0.5f * w - pos.x - mClipOffset.x, bt + 0.5f * h - pos.y - mClipOffset.y, w, h);
    }

    protected virtual void LateUpdate()
    {
        if (mRebuild) Refresh();
    }

    protected override void OnDisable()
    {
        for (int i = 0; i < mDrawCalls.Count; ++i) UIDrawCall.Release(mDrawCalls[i]);
        mDrawCalls.Clear();
        mRebuild = true;
        base.OnDisable();
    }
}

/// <summary>One batch of a panel's widgets with its render order. Released ones are kept for reuse.</summary>
public class UIDrawCall
{
    static readonly List<UIDrawCall> mInactive = new List<UIDrawCall>();

    public int renderQueue { get; set; }
    public int sortingOrder { get; set; }

    internal static UIDrawCall Create()
    {
        if (mInactive.Count > 0)
        {
            UIDrawCall dc = mInactive[mInactive.Count - 1];
            mInactive.RemoveAt(mInactive.Count - 1);
            return dc;
        }
        return new UIDrawCall();
    }

    internal static void Release(UIDrawCall dc)
    {
        if (dc != null && !mInactive.Contains(dc)) mInactive.Add(dc);
    }

    /// <summary>Drops the draw calls kept for reuse.</summary>
    public static void ReleaseInactive()
    {
        mInactive.Clear();
    }
}

/// <summary>
/// Top of the UI. The UI is laid out for manualHeight units (taller when the screen is narrower than
/// manualWidth by manualHeight); the root's scale turns that height into two world units.
/// </summary>
public class UIRoot : MonoBehaviour
{
    public static List<UIRoot> list = new List<UIRoot>();

    public int manualWidth = 1280;
    public int manualHeight = 720;

    public int activeHeight
    {
        get
        {
            float sw = Screen.width;
            float sh = Screen.height;
            if (sw <= 0f || sh <= 0f || manualWidth <= 0 || manualHeight <= 0) return Mathf.Max(manualHeight, 2);
            float screenAspect = sw / sh;
            float designAspect = (float)manualWidth / manualHeight;
            if (screenAspect < designAspect) return Mathf.RoundToInt(manualWidth / screenAspect);
            return manualHeight;
        }
    }

    /// <summary>UI units per screen pixel.</summary>
    internal float pixelSizeAdjustment
    {
        get
        {
            int sh = Screen.height;
            return sh > 0 ? (float)activeHeight / sh : 1f;
        }
    }

    protected virtual void OnEnable()
    {
        if (!list.Contains(this)) list.Add(this);
    }

    protected virtual void OnDisable()
    {
        list.Remove(this);
    }

    protected virtual void Update()
    {
        float s = 2f / activeHeight;
        Transform t = transform;
        Vector3 ls = t.localScale;
        if (Mathf.Abs(ls.x - s) > 1e-6f || Mathf.Abs(ls.y - s) > 1e-6f || Mathf.Abs(ls.z - s) > 1e-6f) t.localScale = new Vector3(s, s, s);
    }
}

/// <summary>
/// Scrolls its content by moving its own transform while moving its panel's clip offset back, so
/// the clip region stays where it is. Scroll bar values run 0..1 from left and from top.
/// </summary>
public class UIScrollView : MonoBehaviour
{
    public enum Movement
    {
        Horizontal,
        Vertical,
    }

    public Movement movement = Movement.Horizontal;
    public UIProgressBar horizontalScrollBar;
    public UIProgressBar verticalScrollBar;
    public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;
    public UICenterOnChild centerOnChild;

    const float DragThreshold = 0.01f;
    const float MomentumDamping = 0.9f;
    const float RestrictStrength = 13f;

    [SerializeField] UIPanel mPanel;
    [SerializeField] Bounds mBounds;
    [SerializeField] bool mCalculatedBounds;
    [SerializeField] bool mPressed;
    [SerializeField] bool mIgnoreCallbacks;
    [SerializeField] Vector3 mMomentum = Vector3.zero;
    [SerializeField] bool mSpring;
    [SerializeField] Vector3 mSpringTarget;
    [SerializeField] UICenterOnChild mSpringSource;
    [SerializeField] UIProgressBar mLinkedH;
    [SerializeField] UIProgressBar mLinkedV;

    public UIPanel panel
    {
        get
        {
            if (mPanel == null) mPanel = GetComponent<UIPanel>();
            return mPanel;
        }
    }

    /// <summary>Bounds of the content in the scroll view's own space.</summary>
    public Bounds bounds
    {
        get
        {
            if (!mCalculatedBounds)
            {
                mCalculatedBounds = true;
                mBounds = NGUIMath.CalculateRelativeWidgetBounds(transform, transform);
            }
            return mBounds;
        }
    }

    bool canMoveHorizontally { get { return movement == Movement.Horizontal; } }
    bool canMoveVertically { get { return movement == Movement.Vertical; } }

    /// <summary>True when the content is larger than the view along the scrolling direction.</summary>
    public bool shouldMove
    {
        get
        {
            UIPanel p = panel;
            if (p == null) return false;
            Vector4 clip = p.finalClipRegion;
            Bounds b = bounds;
            if (canMoveHorizontally) return b.size.x > clip.z + 0.5f;
            return b.size.y > clip.w + 0.5f;
        }
    }

    /// <summary>True while held, gliding or springing back.</summary>
    public bool isScrolling
    {
        get { return mPressed || mSpring || mMomentum.sqrMagnitude > 0.0001f; }
    }

    public void InvalidateBounds()
    {
        mCalculatedBounds = false;
    }

    /// <summary>Moves the content and the clip region's offset against each other.</summary>
    internal void MoveRelative(Vector3 relative)
    {
        UIPanel p = panel;
        if (p == null) return;
        transform.localPosition += relative;
        Vector2 co = p.clipOffset;
        co.x -= relative.x;
        co.y -= relative.y;
        p.clipOffset = co;
        UpdateScrollbars(false);
    }

    /// <summary>
    /// Scrolls to x (0 left, 1 right) and y (0 top, 1 bottom) of the room the content leaves; only
    /// along the movement's axis.
    /// </summary>
    public void SetDragAmount(float x, float y, bool updateScrollbars)
    {
        UIPanel p = panel;
        if (p == null) return;
        Vector4 clip = p.finalClipRegion;
        Bounds b = bounds;
        float hx = clip.z * 0.5f;
        float hy = clip.w * 0.5f;

        Vector3 move = Vector3.zero;
        if (canMoveHorizontally) move.x = clip.x - Mathf.Lerp(b.min.x + hx, b.max.x - hx, x);
        if (canMoveVertically) move.y = clip.y - Mathf.Lerp(b.max.y - hy, b.min.y + hy, y);

        mMomentum = Vector3.zero;
        mSpring = false;
        bool ignore = mIgnoreCallbacks;
        mIgnoreCallbacks = true;
        MoveRelative(move);
        mIgnoreCallbacks = ignore;
        if (updateScrollbars) UpdateScrollbars(false);
    }

    public void UpdateScrollbars()
    {
        UpdateScrollbars(true);
    }

    /// <summary>Sets the scroll bars to where the view is, without the bars moving the view back.</summary>
    public void UpdateScrollbars(bool recalculateBounds)
    {
        if (recalculateBounds) InvalidateBounds();
        LinkScrollBars();
        UIPanel p = panel;
        if (p == null) return;
        Vector4 clip = p.finalClipRegion;
        Bounds b = bounds;

        bool ignore = mIgnoreCallbacks;
        mIgnoreCallbacks = true;
        if (horizontalScrollBar != null)
        {
            float excess = b.size.x - clip.z;
            horizontalScrollBar.value = excess > 0f ? Mathf.Clamp01((clip.x - clip.z * 0.5f - b.min.x) / excess) : 0f;
        }
        if (verticalScrollBar != null)
        {
            float excess = b.size.y - clip.w;
            verticalScrollBar.value = excess > 0f ? Mathf.Clamp01((b.max.y - (clip.y + clip.w * 0.5f)) / excess) : 0f;
        }
        mIgnoreCallbacks = ignore;
    }

    /// <summary>Scrolls to where the scroll bars say; an axis without a bar goes to the content pivot.</summary>
    public void UpdatePosition()
    {
        if (mIgnoreCallbacks || (horizontalScrollBar == null && verticalScrollBar == null)) return;
        InvalidateBounds();
        Vector2 pv = NGUIMath.GetPivotOffset(contentPivot);
        float x = horizontalScrollBar != null ? horizontalScrollBar.value : pv.x;
        float y = verticalScrollBar != null ? verticalScrollBar.value : 1f - pv.y;
        SetDragAmount(x, y, false);
    }

    /// <summary>Scrolls back to the content pivot, e.g. the top left for TopLeft.</summary>
    public void ResetPosition()
    {
        InvalidateBounds();
        Vector2 pv = NGUIMath.GetPivotOffset(contentPivot);
        SetDragAmount(pv.x, 1f - pv.y, true);
    }

    /// <summary>
    /// Brings the content back so that it leaves no gap in the view; content smaller than the view
    /// lines up by the content pivot. Returns false when nothing had to move.
    /// </summary>
    public bool RestrictWithinBounds(bool instant)
    {
        Vector3 offset = CalculateConstrainOffset();
        if (offset.sqrMagnitude < 0.01f) return false;
        if (instant)
        {
            mSpring = false;
            mMomentum = Vector3.zero;
            MoveRelative(offset);
        }
        else
        {
            SpringBy(offset, null);
        }
        return true;
    }

    Vector3 CalculateConstrainOffset()
    {
        UIPanel p = panel;
        if (p == null) return Vector3.zero;
        Vector4 clip = p.finalClipRegion;
        Bounds b = bounds;
        Vector2 pv = NGUIMath.GetPivotOffset(contentPivot);
        Vector3 offset = Vector3.zero;
        if (canMoveHorizontally) offset.x = ConstrainAxis(clip.x - clip.z * 0.5f, clip.z, b.min.x, b.size.x, pv.x);
        if (canMoveVertically) offset.y = ConstrainAxis(clip.y - clip.w * 0.5f, clip.w, b.min.y, b.size.y, pv.y);
        return offset;
    }

    static float ConstrainAxis(float viewMin, float viewSize, float contentMin, float contentSize, float pivot)
    {
        if (contentSize <= viewSize) return (viewMin + pivot * viewSize) - (contentMin + pivot * contentSize);
        if (contentMin > viewMin) return viewMin - contentMin;
        float contentMax = contentMin + contentSize;
        float viewMax = viewMin + viewSize;
        if (contentMax < viewMax) return viewMax - contentMax;
        return 0f;
    }

    /// <summary>Starts moving the content by offset over the next frames; source's strength drives it when given.</summary>
    internal void SpringBy(Vector3 offset, UICenterOnChild source)
    {
        Vector3 start = mSpring ? mSpringTarget : transform.localPosition;
        mSpringTarget = start + offset;
        mSpringSource = source;
        mMomentum = Vector3.zero;
        mSpring = true;
    }

    /// <summary>Pressing stops any glide; releasing lets the content settle (or re-centre on a child).</summary>
    public void Press(bool pressed)
    {
        if (!enabled || !gameObject.activeInHierarchy) return;
        if (pressed)
        {
            mPressed = true;
            mSpring = false;
            mMomentum = Vector3.zero;
            InvalidateBounds();
            return;
        }
        if (!mPressed) return;
        mPressed = false;
        if (centerOnChild != null && centerOnChild.enabled) centerOnChild.Recenter();
        else if (mMomentum.sqrMagnitude <= 0.0001f) RestrictWithinBounds(false);
    }

    /// <summary>Follows the current touch's movement along the scrolling axis.</summary>
    public void Drag()
    {
        if (!mPressed || !enabled || !gameObject.activeInHierarchy) return;
        UICamera.MouseOrTouch touch = UICamera.currentTouch;
        if (touch == null) return;
        Vector3 d = UICamera.ScreenDeltaToLocal(transform.parent, touch.pos, touch.delta);
        Vector3 move = new Vector3(canMoveHorizontally ? d.x : 0f, canMoveVertically ? d.y : 0f, 0f);
        if (move.sqrMagnitude < DragThreshold * DragThreshold) return;
        MoveRelative(move);
        mMomentum = Vector3.Lerp(mMomentum, move, 0.5f);
    }

    /// <summary>A wheel turn scrolls a quarter of the view; up shows what is above or to the left.</summary>
    internal void Scroll(float delta)
    {
        if (!enabled || !gameObject.activeInHierarchy || !shouldMove) return;
        UIPanel p = panel;
        Vector4 clip = p.finalClipRegion;
        Vector3 move = Vector3.zero;
        if (canMoveVertically) move.y = -delta * clip.w * 0.25f;
        if (canMoveHorizontally) move.x = delta * clip.z * 0.25f;
        mSpring = false;
        MoveRelative(move);
        RestrictWithinBounds(true);
    }

    void OnScrollBar()
    {
        if (mIgnoreCallbacks) return;
        float x = horizontalScrollBar != null ? horizontalScrollBar.value : 0f;
        float y = verticalScrollBar != null ? verticalScrollBar.value : 0f;
        SetDragAmount(x, y, false);
    }

    /// <summary>Lets moving a scroll bar scroll this view.</summary>
    void LinkScrollBars()
    {
        if (horizontalScrollBar != null && horizontalScrollBar != mLinkedH)
        {
            mLinkedH = horizontalScrollBar;
            EventDelegate.Add(horizontalScrollBar.onChange, OnScrollBar);
        }
        if (verticalScrollBar != null && verticalScrollBar != mLinkedV)
        {
            mLinkedV = verticalScrollBar;
            EventDelegate.Add(verticalScrollBar.onChange, OnScrollBar);
        }
    }

    protected virtual void OnEnable()
    {
        LinkScrollBars();
    }

    protected virtual void LateUpdate()
    {
        float dt = Time.deltaTime;
        if (mSpring)
        {
            float strength = mSpringSource != null ? mSpringSource.springStrength : RestrictStrength;
            Vector3 pos = transform.localPosition;
            Vector3 next = Vector3.Lerp(pos, mSpringTarget, 1f - Mathf.Exp(-strength * dt));
            if ((next - mSpringTarget).sqrMagnitude < 0.01f)
            {
                next = mSpringTarget;
                mSpring = false;
            }
            MoveRelative(next - pos);
        }
        else if (!mPressed && mMomentum.sqrMagnitude > 0.0001f)
        {
            MoveRelative(mMomentum);
            mMomentum *= Mathf.Pow(MomentumDamping, dt * 60f);
            if (mMomentum.sqrMagnitude <= 0.0001f)
            {
                mMomentum = Vector3.zero;
                RestrictWithinBounds(false);
            }
        }
    }
}

/// <summary>Hands presses, drags and wheel turns on its object to a scroll view.</summary>
public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;

    protected virtual void OnEnable()
    {
        if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
    }

    public virtual void OnPress(bool pressed)
    {
        if (scrollView != null && enabled && NGUITools.GetActive(gameObject)) scrollView.Press(pressed);
    }

    public virtual void OnDrag(Vector2 delta)
    {
        if (scrollView != null && NGUITools.GetActive(this)) scrollView.Drag();
    }

    public virtual void OnScroll(float delta)
    {
        if (scrollView != null && NGUITools.GetActive(this)) scrollView.Scroll(delta);
    }
}

/// <summary>A slider used as a scroll view's bar.</summary>
public class UIScrollBar : UISlider
{
}

/// <summary>Springs its scroll view so that a child sits at the centre of the view.</summary>
public class UICenterOnChild : MonoBehaviour
{
    public float springStrength = 8f;

    UIScrollView scrollView
    {
        get
        {
            UIScrollView sv = GetComponent<UIScrollView>();
            return sv != null ? sv : NGUITools.FindInParents<UIScrollView>(gameObject);
        }
    }

    /// <summary>Centres on the active child closest to the view's centre.</summary>
    public void Recenter()
    {
        UIScrollView sv = scrollView;
        if (sv == null || sv.panel == null) return;
        Vector4 clip = sv.panel.finalClipRegion;
        Vector3 centre = sv.panel.cachedTransform.TransformPoint(clip.x, clip.y, 0f);

        Transform t = transform;
        Transform closest = null;
        float best = float.MaxValue;
        for (int i = 0; i < t.childCount; ++i)
        {
            Transform child = t.GetChild(i);
            if (!child.gameObject.activeInHierarchy) continue;
            float d = (child.position - centre).sqrMagnitude;
            if (d < best)
            {
                best = d;
                closest = child;
            }
        }
        if (closest != null) CenterOn(closest);
    }

    /// <summary>Starts springing the scroll view until target is at the centre of the view.</summary>
    public void CenterOn(Transform target)
    {
        UIScrollView sv = scrollView;
        if (target == null || sv == null || sv.panel == null) return;
        Vector4 clip = sv.panel.finalClipRegion;
        Vector3 local = sv.transform.InverseTransformPoint(target.position);
        Vector3 offset = new Vector3(clip.x - local.x, clip.y - local.y, 0f);
        if (sv.movement == UIScrollView.Movement.Horizontal) offset.y = 0f;
        else offset.x = 0f;
        sv.SpringBy(offset, this);
    }
}
