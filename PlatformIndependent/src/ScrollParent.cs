/*
 * Relays press and drag events from this object to the assigned ParentDragScrollView, so touching
 * this object drives the parent's scrolling.
 */
using UnityEngine;

public class ScrollParent : MonoBehaviour
{
	public UIDragScrollView ParentDragScrollView;

	protected void OnPress(bool isDown)
	{
		if (ParentDragScrollView)
		{
			ParentDragScrollView.OnPress(isDown);
		}
	}

	protected void OnDrag(Vector2 dragDelta)
	{
		if (ParentDragScrollView)
		{
			ParentDragScrollView.OnDrag(dragDelta);
		}
	}
}
