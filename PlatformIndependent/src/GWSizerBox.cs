using UnityEngine;

[AddComponentMenu("MELRAVIK/Gui/SizerBox")]
public class GWSizerBox : MonoBehaviour {
    public bool CalculateTextOnly;

    [SerializeField]
    private Vector3 _size;
    public Vector3 Size {
        get { return _size; }
        set { _size = value; }
    }

    [SerializeField]
    private Vector3 _offset;
    public Vector3 Offset {
        get { return _offset; }
        set { _offset = value; }
    }

    /// <summary>
    /// Measures all enabled widgets under this object, itself included, in this object's local
    /// space and stores size and center as Size and Offset.
    /// </summary>
    public void CalculateBoundsOfAllChildObjects() {

        var childWidgets = gameObject.GetComponentsInChildren<UIWidget>();
        // A default Bounds starts at the origin with zero size; the first measured widget replaces
        // it, so the local origin is not enclosed unless a widget covers it.
        Bounds bounds = new Bounds();
        bool hasBounds = false;

        for (int i = 0; i < childWidgets.Length; ++i) {

            var widget = childWidgets[i];
            if (!widget.enabled) {
                continue;
            }

            var widgetBounds = widget.CalculateBounds(transform);

            // Special handling for labels, when you are using invisible labels but want the valid bounds for the text.
            UILabel label = widget as UILabel;
            // With CalculateTextOnly, empty labels are skipped and the printed text size replaces
            // the widget size; the bounds center is kept.
            if (label != null && CalculateTextOnly) {

                // Cull empty labels
                if (string.IsNullOrEmpty(label.text)) {
                    continue;
                }

                // Use the printed size of the text as the widget size
                var printedSize = label.printedSize;
                widgetBounds.size = new Vector3(printedSize.x, printedSize.y, widgetBounds.size.z);
            }

            if (!hasBounds) {
                bounds = widgetBounds;
                hasBounds = true;
            } else {
                bounds.Encapsulate(widgetBounds);
            }
        }

        Size = bounds.size;
        Offset = bounds.center;

        // Refresh parent size if it is a sizer
        var parent = transform.parent;
        // A parent sizer caches its size, so it must be forced to remeasure with the new box.
        if (parent != null) {
            var parentSizer = parent.GetComponent<GWSizer>();
            if (parentSizer != null) {
                parentSizer.ForceRefresh();
            }
        }
    }

}
