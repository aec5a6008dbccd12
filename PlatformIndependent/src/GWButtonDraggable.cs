/*
 * A button that passes press, drag and scroll input on to an optional parent scroll view. It
 * cancels its own press once the drag since the press passes a small threshold.
 */
using UnityEngine;

public class GWButtonDraggable : GWButton
{
    [HideInInspector]
    public UIDragScrollView ParentDragScrollView;
    private Vector2 DragAmount;
    
    const float DragTolerance = 10f; //NOTE: This is no longer the pixel amount, but square distance

    protected override void OnPress(bool isDown)
    {
        if (ParentDragScrollView)
            ParentDragScrollView.OnPress(isDown);

        if (isDown)
            DragAmount = Vector2.zero;
        
        base.OnPress(isDown);
    }

    protected override void OnDrag(Vector2 dragDelta)
    {
        if (ParentDragScrollView)
            ParentDragScrollView.OnDrag(dragDelta);

        if (TouchIsDown)
        {
            DragAmount += dragDelta;

            // The threshold is compared with squared length: a drag of (3, 2) gives 13, above 10,
            // so the press is released.
            if (DragAmount.sqrMagnitude > DragTolerance)
            {
                base.OnPress(false);
            }
        }
    }

    protected virtual void OnScroll(float delta)
    {
        if (ParentDragScrollView)
            ParentDragScrollView.SendMessage("OnScroll", delta);
    }
}
