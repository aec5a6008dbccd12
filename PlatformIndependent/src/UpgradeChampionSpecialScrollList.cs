/*
 * Keeps the parent menu's selected element in view. It takes the grandparent transform of that
 * element and, when it extends past the top or bottom of the panel's clip region, sets a new
 * tweened drag amount.
 */
using UnityEngine;

public class UpgradeChampionSpecialScrollList : GWButtonScrollingList {

    public GWMenu parentMenu;

    public override void KeepShownEntryOnscreen()
    {
        Transform selected = parentMenu.SelectedElement.transform.parent.parent;

        if (selected)
        {
            float localY = selected.localPosition.y;
            Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(selected);

            // The bounds are relative to the transform, so adding its local y gives the object's
            // extent in the content's space.
            float objectMin = localY + bounds.min.y;
            float objectMax = localY + bounds.max.y;

            Vector4 clipRange = ScrollView.panel.finalClipRegion;
            float windowHeight = clipRange.w;

            float bottomEdge = clipRange.y - windowHeight / 2;
            float topEdge = clipRange.y + windowHeight / 2;

            if (objectMax > topEdge)
            {
                Bounds owningBounds = NGUIMath.CalculateRelativeWidgetBounds(ScrollView.transform);
                // Example: clip centre 0 and height 400 give edges -200 and 200; objectMax 300 is
                // past the top, and with a content height of 1000 the drag amount becomes 300 /
                // 600 = 0.5.
                SetTweenedDragAmount(Mathf.Abs(objectMax) / (owningBounds.size.y - windowHeight));
                ScrollView.UpdateScrollbars();
            }
            else if (objectMin < bottomEdge)
            {
                Bounds owningBounds = NGUIMath.CalculateRelativeWidgetBounds(ScrollView.transform);
                SetTweenedDragAmount((Mathf.Abs(objectMin) - windowHeight) / (owningBounds.size.y - windowHeight));
                ScrollView.UpdateScrollbars();
            }
        }
    }


}
