/*
 * Sends a drag to either the vertical scrollView or horizontalScrollView, choosing once per press.
 * The first OnDrag only picks a direction and sets Locked, and later drags go to the chosen view.
 * OnPress clears Locked on every press or release, so each gesture picks again.
 */
using UnityEngine;

public class UIDragScrollViewMultiple : UIDragScrollView
{
    public UIScrollView horizontalScrollView;

    bool UseHorizontal = false;
    bool Locked = false;

    public override void OnDrag(Vector2 delta)
    {
        if (!Locked)
        {
            // A first delta of (5, 2) picks horizontal, while a tie such as (3, 3) or a missing
            // horizontal view keeps the vertical scrollView.
            if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)
             && horizontalScrollView != null)
            {
                UseHorizontal = true;
                if (scrollView != null)
                {
                    // Releasing the vertical view before pressing the horizontal one hands the
                    // gesture over.
                    scrollView.Press(false);
                }
                if (horizontalScrollView != null)
                {
                    horizontalScrollView.Press(true);
                }
            }
            else
            {
                UseHorizontal = false;
            }

            Locked = true;
        }
        else if (NGUITools.GetActive(this))
        {
            if (UseHorizontal
             && horizontalScrollView != null
             && NGUITools.GetActive(this))
            {
                horizontalScrollView.Drag();
            }
            else if (scrollView)
            {
                scrollView.Drag();
            }
        }
    }

    public override void OnPress(bool pressed)
    {
        base.OnPress(pressed);

        if (!pressed && Locked)
        {
            if (UseHorizontal)
            {
                if (horizontalScrollView && enabled && NGUITools.GetActive(gameObject))
                {
                    horizontalScrollView.Press(pressed);
                }
            }
        }

        Locked = false;
    }
}
