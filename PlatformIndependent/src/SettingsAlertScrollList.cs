/*
 * Scrolls the alert list vertically so that the selected row stays inside the panel's clip region.
 */
using UnityEngine;

public class SettingsAlertScrollList : GWScrollingList
{
    public GWMenu parentMenu;

    public override void KeepShownEntryOnscreen()
    {
        // The row is taken as the grandparent of the selected control, two levels above it.
        Transform targetChild = parentMenu.SelectedElement.transform.parent.transform.parent;

        if(targetChild)
        {
            Vector4 clipRegion = ScrollView.panel.finalClipRegion;

            Bounds scrollViewBounds = NGUIMath.CalculateRelativeWidgetBounds(ScrollView.transform, targetChild);
            float scrollViewScreenMin = scrollViewBounds.min.y;
            float scrollViewScreenMax = scrollViewBounds.max.y;

            
            float clipHeight = clipRegion.w;

            // NGUI's clip region holds a centre and a size, so a centre of 0 and a height of 400
            // give a visible span of -200 to 200.
            float screenMin = clipRegion.y - clipHeight/2f;
            float screenMax = clipRegion.y + clipHeight/2f;

            if(scrollViewScreenMax > screenMax)
            {
                Bounds fullBounds = NGUIMath.CalculateRelativeWidgetBounds(ScrollView.transform);
                // The drag amount is the row's top over the scrollable extent: a top of 250,
                // content of 1000 and clip of 400 give 250/600 ≈ 0.42. The first entry snaps to 0.
                float scrollBarValue = Mathf.Abs(scrollViewScreenMax) / (fullBounds.size.y - clipHeight);

                if(Entries != null && Entries.Count > 0 && targetChild == Entries[0].transform)
                    scrollBarValue = 0f;

                ScrollView.SetDragAmount(0f, scrollBarValue, false);
                ScrollView.UpdateScrollbars();
            }
            else if(scrollViewScreenMin < screenMin)
            {
                Bounds fullBounds = NGUIMath.CalculateRelativeWidgetBounds(ScrollView.transform);
                // For a row below the view, a bottom of -500 with the same sizes gives (500 −
                // 400)/600 ≈ 0.17.
                float difference = Mathf.Abs(scrollViewScreenMin) - clipHeight;
                float scrollBarValue = difference / (fullBounds.size.y - clipHeight);

                ScrollView.SetDragAmount(0f, scrollBarValue, false);
                ScrollView.UpdateScrollbars();
            }
        }
    }
}
