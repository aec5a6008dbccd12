/*
 * Forwards press, drag and scroll input on this object to a parent drag-scroll view, so the list
 * still scrolls when a child is touched. It also totals the drag distance while a touch is held.
 */
using UnityEngine;

public class GWScrollableObject : MonoBehaviour
{
    public UIDragScrollView ParentDragScrollView;
    
    const float DragTolerance = 10.0f;

    Vector2 DragAmount;
    bool TouchIsDown;

    protected void OnPress (bool isDown)
    {
        if (ParentDragScrollView) 
        {
            ParentDragScrollView.OnPress(isDown);
        }

        if (isDown)
        {
            // Each new press starts the drag total again from zero.
            DragAmount = Vector2.zero;
        }

        TouchIsDown = isDown;
    }

    protected void OnDrag (Vector2 dragDelta)
    {
        if (ParentDragScrollView)
        {
            ParentDragScrollView.OnDrag(dragDelta);
        }
        if (TouchIsDown)
        {
            DragAmount += dragDelta;
        }
    }

    protected virtual void OnScroll(float delta)
    {
        if (ParentDragScrollView)
        {
            ParentDragScrollView.SendMessage("OnScroll", delta);
        }
    }
}
