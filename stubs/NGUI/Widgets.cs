// Stand-in for the NGUI UI kit, written for this game's calls: rects, anchors and widgets keep their state; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of widgets and panels: cached transform, the four side anchors and when they are updated.
/// </summary>
public abstract class UIRect : MonoBehaviour
{
    /// <summary>
    /// One side's anchor: a point between the target's two opposite sides (relative 0..1) plus an
    /// offset in pixels.
    /// </summary>
    public class AnchorPoint
    {
        public Transform target;
        public float relative;
        public int absolute;

        public AnchorPoint() { }

        public AnchorPoint(float relative)
        {
            this.relative = relative;
        }

        public void Set(float relative, float absolute)
        {
            this.relative = relative;
            this.absolute = Mathf.FloorToInt(absolute + 0.5f);
        }

        public void Set(Transform target, float relative, float absolute)
        {
            this.target = target;
            Set(relative, absolute);
        }
    }

    public enum AnchorUpdate
    {
        OnEnable,
        OnUpdate,
        OnStart,
    }

    public AnchorPoint leftAnchor = new AnchorPoint(0f);
    public AnchorPoint rightAnchor = new AnchorPoint(1f);
    public AnchorPoint bottomAnchor = new AnchorPoint(0f);
    public AnchorPoint topAnchor = new AnchorPoint(1f);
    public AnchorUpdate updateAnchors = AnchorUpdate.OnUpdate;

    [SerializeField] Transform mTrans;
    [SerializeField] GameObject mGo;
    [SerializeField] UIRect mParent;
    [SerializeField] bool mParentFound;
    [SerializeField] bool mAnchorsPending;

    public Transform cachedTransform
    {
        get
        {
            if (mTrans == null) mTrans = transform;
            return mTrans;
        }
    }

    public GameObject cachedGameObject
    {
        get
        {
            if (mGo == null) mGo = gameObject;
            return mGo;
        }
    }

    /// <summary>The closest rect above this one in the hierarchy.</summary>
    public UIRect parent
    {
        get
        {
            if (!mParentFound)
            {
                mParentFound = true;
                Transform t = cachedTransform.parent;
                mParent = t != null ? NGUITools.FindInParents<UIRect>(t.gameObject) : null;
            }
            return mParent;
        }
    }

    public abstract float alpha { get; set; }

    /// <summary>Corners in world space: bottom-left, top-left, top-right, bottom-right.</summary>
    public abstract Vector3[] worldCorners { get; }

    internal bool isAnchored
    {
        get { return leftAnchor.target != null || rightAnchor.target != null || bottomAnchor.target != null || topAnchor.target != null; }
    }

    /// <summary>Moves and sizes this rect from the anchors that have a target.</summary>
    public void UpdateAnchors()
    {
        if (isAnchored) OnAnchor();
    }

    /// <summary>Forgets the cached parent and anchor state, then anchors again.</summary>
    public void ResetAndUpdateAnchors()
    {
        mParentFound = false;
        UpdateAnchors();
    }

    /// <summary>Anchors every side to the same sides of the target's rect, with no offset.</summary>
    public void SetAnchor(GameObject go)
    {
        SetAnchor(go, 0, 0, 0, 0);
    }

    /// <summary>Anchors every side to the same sides of the target's rect, offset by the given pixels.</summary>
    public void SetAnchor(GameObject go, int left, int bottom, int right, int top)
    {
        Transform t = go != null ? go.transform : null;
        leftAnchor.Set(t, 0f, left);
        rightAnchor.Set(t, 1f, right);
        bottomAnchor.Set(t, 0f, bottom);
        topAnchor.Set(t, 1f, top);
        ResetAndUpdateAnchors();
    }

    public virtual void ParentHasChanged()
    {
        mParentFound = false;
    }

    /// <summary>Left, top, right and bottom side midpoints of this rect, in the space of relativeTo.</summary>
    internal Vector3[] GetSides(Transform relativeTo)
    {
        Vector3[] c = worldCorners;
        Vector3[] sides = new Vector3[4];
        sides[0] = (c[0] + c[1]) * 0.5f;
        sides[1] = (c[1] + c[2]) * 0.5f;
        sides[2] = (c[2] + c[3]) * 0.5f;
        sides[3] = (c[3] + c[0]) * 0.5f;
        if (relativeTo != null)
        {
            for (int i = 0; i < 4; ++i) sides[i] = relativeTo.InverseTransformPoint(sides[i]);
        }
        return sides;
    }

    /// <summary>The anchored position of a horizontal (left/right) side in the parent's space.</summary>
    protected float GetAnchorX(AnchorPoint ap, Transform relativeTo)
    {
        Vector3[] sides = GetTargetSides(ap.target, relativeTo);
        return Mathf.Lerp(sides[0].x, sides[2].x, ap.relative) + ap.absolute;
    }

    /// <summary>The anchored position of a vertical (bottom/top) side in the parent's space.</summary>
    protected float GetAnchorY(AnchorPoint ap, Transform relativeTo)
    {
        Vector3[] sides = GetTargetSides(ap.target, relativeTo);
        return Mathf.Lerp(sides[3].y, sides[1].y, ap.relative) + ap.absolute;
    }

    static Vector3[] GetTargetSides(Transform target, Transform relativeTo)
    {
        UIRect rect = target.GetComponent<UIRect>();
        if (rect != null) return rect.GetSides(relativeTo);

        Vector3 p = relativeTo != null ? relativeTo.InverseTransformPoint(target.position) : target.position;
        return new Vector3[] { p, p, p, p };
    }

    protected abstract void OnAnchor();

    protected virtual void OnEnable()
    {
        mParentFound = false;
        if (updateAnchors == AnchorUpdate.OnEnable) mAnchorsPending = true;
    }

    protected virtual void OnDisable() { }

    protected virtual void Start()
    {
        if (updateAnchors == AnchorUpdate.OnStart || updateAnchors == AnchorUpdate.OnEnable) UpdateAnchors();
    }

    protected virtual void Update()
    {
        if (updateAnchors == AnchorUpdate.OnUpdate || mAnchorsPending)
        {
            mAnchorsPending = false;
            UpdateAnchors();
        }
    }
}

/// <summary>
/// A rectangle of the UI with colour, size, depth and pivot. Its panel decides its draw order and
/// clipping.
/// </summary>
public class UIWidget : UIRect
{
    public enum Pivot
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight,
    }

    public enum AspectRatioSource
    {
        Free,
        BasedOnWidth,
        BasedOnHeight,
    }

    /// <summary>Enabled widgets, for the input hit test.</summary>
    internal static readonly List<UIWidget> list = new List<UIWidget>();

    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected Pivot mPivot = Pivot.Center;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth;
    [SerializeField] protected float mAspectRatio = 1f;
    [SerializeField] protected Vector4 mDrawRegion = new Vector4(0f, 0f, 1f, 1f);

    public AspectRatioSource keepAspectRatio = AspectRatioSource.Free;
    public bool autoResizeBoxCollider;

    [SerializeField] UIPanel mPanel;

    /// <summary>The draw call the panel put this widget in at its last refresh.</summary>
    public UIDrawCall drawCall { get; internal set; }

    public Color color
    {
        get { return mColor; }
        set
        {
            mColor = value;
            Invalidate(false);
        }
    }

    public override float alpha
    {
        get { return mColor.a; }
        set
        {
            mColor.a = value;
            Invalidate(false);
        }
    }

    /// <summary>The widget's own alpha times its panel's.</summary>
    internal float finalAlpha
    {
        get { return panel != null ? mColor.a * panel.alpha : mColor.a; }
    }

    public virtual int minWidth { get { return 2; } }
    public virtual int minHeight { get { return 2; } }

    public int width
    {
        get { return mWidth; }
        set
        {
            value = Mathf.Max(value, minWidth);
            if (keepAspectRatio == AspectRatioSource.Free) SetSize(value, mHeight, true);
            else SetSize(value, Mathf.RoundToInt(value / mAspectRatio), false);
        }
    }

    public int height
    {
        get { return mHeight; }
        set
        {
            value = Mathf.Max(value, minHeight);
            if (keepAspectRatio == AspectRatioSource.Free) SetSize(mWidth, value, true);
            else SetSize(Mathf.RoundToInt(value * mAspectRatio), value, false);
        }
    }

    /// <summary>Width over height. Kept while keepAspectRatio is set; follows the size while free.</summary>
    public float aspectRatio
    {
        get { return mAspectRatio; }
        set
        {
            if (value > 0f) mAspectRatio = value;
        }
    }

    public int depth
    {
        get { return mDepth; }
        set
        {
            if (mDepth == value) return;
            mDepth = value;
            MarkAsChanged();
        }
    }

    /// <summary>Changing the pivot keeps the widget's rectangle where it is.</summary>
    public Pivot pivot
    {
        get { return mPivot; }
        set
        {
            if (mPivot == value) return;
            Vector2 before = NGUIMath.GetPivotOffset(mPivot);
            Vector2 after = NGUIMath.GetPivotOffset(value);
            mPivot = value;
            Vector3 pos = cachedTransform.localPosition;
            pos.x += (after.x - before.x) * mWidth;
            pos.y += (after.y - before.y) * mHeight;
            cachedTransform.localPosition = pos;
            MarkAsChanged();
        }
    }

    public Vector2 pivotOffset
    {
        get { return NGUIMath.GetPivotOffset(mPivot); }
    }

    public Vector2 localSize
    {
        get { return new Vector2(mWidth, mHeight); }
    }

    /// <summary>Part of the rectangle that is shown: left, bottom, right, top as fractions 0..1.</summary>
    public Vector4 drawRegion
    {
        get { return mDrawRegion; }
        set
        {
            mDrawRegion = value;
            MarkAsChanged();
        }
    }

    /// <summary>Corners in the widget's own space: bottom-left, top-left, top-right, bottom-right.</summary>
    internal Vector3[] localCorners
    {
        get
        {
            Vector2 po = pivotOffset;
            float x0 = -po.x * mWidth;
            float y0 = -po.y * mHeight;
            float x1 = x0 + mWidth;
            float y1 = y0 + mHeight;
            return new Vector3[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
        }
    }

    public override Vector3[] worldCorners
    {
        get
        {
            Vector3[] c = localCorners;
            Transform t = cachedTransform;
            for (int i = 0; i < 4; ++i) c[i] = t.TransformPoint(c[i]);
            return c;
        }
    }

    public UIPanel panel
    {
        get
        {
            if (mPanel == null) mPanel = NGUITools.FindInParents<UIPanel>(cachedGameObject);
            return mPanel;
        }
    }

    /// <summary>Enabled, active, not faded out and inside its panel's clip region.</summary>
    public bool isVisible
    {
        get
        {
            if (!enabled || !cachedGameObject.activeInHierarchy || finalAlpha < 0.001f) return false;
            UIPanel p = panel;
            return p == null || p.IsVisible(this);
        }
    }

    public void SetDimensions(int w, int h)
    {
        SetDimensions(w, h, true);
    }

    /// <summary>
    /// Sets both sizes. With applyAspectRatio and a kept aspect ratio, the ratio's source side
    /// decides the other; otherwise both are taken as given.
    /// </summary>
    public void SetDimensions(int w, int h, bool applyAspectRatio)
    {
        w = Mathf.Max(w, minWidth);
        h = Mathf.Max(h, minHeight);
        if (applyAspectRatio && keepAspectRatio == AspectRatioSource.BasedOnWidth) SetSize(w, Mathf.RoundToInt(w / mAspectRatio), false);
        else if (applyAspectRatio && keepAspectRatio == AspectRatioSource.BasedOnHeight) SetSize(Mathf.RoundToInt(h * mAspectRatio), h, false);
        else SetSize(w, h, true);
    }

    void SetSize(int w, int h, bool updateRatio)
    {
        w = Mathf.Max(w, minWidth);
        h = Mathf.Max(h, minHeight);
        if (updateRatio && h > 0) mAspectRatio = (float)w / h;
        if (w == mWidth && h == mHeight) return;
        mWidth = w;
        mHeight = h;
        OnResize();
        MarkAsChanged();
        if (autoResizeBoxCollider) ResizeCollider();
    }

    protected virtual void OnResize() { }

    /// <summary>Fits a box collider on this object to the widget's rectangle.</summary>
    public void ResizeCollider()
    {
        BoxCollider box = GetComponent<BoxCollider>();
        if (box == null) return;
        Vector3[] c = localCorners;
        box.center = (c[0] + c[2]) * 0.5f;
        box.size = new Vector3(mWidth, mHeight, box.size.z);
    }

    public Bounds CalculateBounds()
    {
        return CalculateBounds(null);
    }

    /// <summary>Bounds of the rectangle in relativeParent's space, or in the widget's own space.</summary>
    public Bounds CalculateBounds(Transform relativeParent)
    {
        Vector3[] c;
        if (relativeParent == null)
        {
            c = localCorners;
        }
        else
        {
            c = worldCorners;
            for (int i = 0; i < 4; ++i) c[i] = relativeParent.InverseTransformPoint(c[i]);
        }
        Bounds b = new Bounds(c[0], Vector3.zero);
        for (int i = 1; i < 4; ++i) b.Encapsulate(c[i]);
        return b;
    }

    public void SetDirty()
    {
        MarkAsChanged();
    }

    public virtual void MarkAsChanged()
    {
        if (mPanel != null) mPanel.MarkForRebuild();
    }

    /// <summary>Marks this widget, and with includeChildren the widgets below it, as changed.</summary>
    public void Invalidate(bool includeChildren)
    {
        MarkAsChanged();
        if (!includeChildren) return;
        UIWidget[] children = GetComponentsInChildren<UIWidget>(true);
        for (int i = 0; i < children.Length; ++i) children[i].MarkAsChanged();
    }

    /// <summary>Drops the cached panel and parent so they are looked up again under the new parent.</summary>
    public override void ParentHasChanged()
    {
        base.ParentHasChanged();
        if (mPanel != null) mPanel.MarkForRebuild();
        mPanel = null;
        MarkAsChanged();
    }

    protected override void OnAnchor()
    {
        Transform t = cachedTransform;
        Transform parentT = t.parent;
        Vector3 pos = t.localPosition;
        Vector2 po = pivotOffset;

        float lt = pos.x - po.x * mWidth;
        float rt = lt + mWidth;
        float bt = pos.y - po.y * mHeight;
        float tt = bt + mHeight;

        if (leftAnchor.target != null) lt = GetAnchorX(leftAnchor, parentT);
        if (rightAnchor.target != null) rt = GetAnchorX(rightAnchor, parentT);
        if (bottomAnchor.target != null) bt = GetAnchorY(bottomAnchor, parentT);
        if (topAnchor.target != null) tt = GetAnchorY(topAnchor, parentT);

        int w = Mathf.Max(Mathf.FloorToInt(rt - lt + 0.5f), minWidth);
        int h = Mathf.Max(Mathf.FloorToInt(tt - bt + 0.5f), minHeight);
        pos.x = lt + po.x * w;
        pos.y = bt + po.y * h;
        if (pos != t.localPosition) t.localPosition = pos;
        SetSize(w, h, true);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        mPanel = null;
        if (!list.Contains(this)) list.Add(this);
        UIPanel p = panel;
        if (p != null) p.MarkForRebuild();
    }

    protected override void OnDisable()
    {
        list.Remove(this);
        if (mPanel != null) mPanel.MarkForRebuild();
        base.OnDisable();
    }
}
