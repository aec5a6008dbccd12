/*
 * Relays drag and scroll events to inspector-hidden lists of EventDelegate callbacks, running each
 * list in order. The drag and scroll variants pass the movement delta to every callback as its
 * first parameter.
 */
using System.Collections.Generic;
using UnityEngine;

public class OnDragNotify : MonoBehaviour
{
	[HideInInspector]
	public List<EventDelegate> OnDraggedStart;
	[HideInInspector]
	public List<EventDelegate> OnDragged;
	[HideInInspector]
	public List<EventDelegate> OnDraggedEnd;
	[HideInInspector]
	public List<EventDelegate> OnScrolled;

	public virtual void OnDragStart()
	{
		foreach (EventDelegate eventDelegate in OnDraggedStart)
		{
			eventDelegate.Execute();
		}
	}

	public virtual void OnDrag(Vector2 scrollDelta)
	{
		foreach (EventDelegate eventDelegate in OnDragged)
		{
			// Slot zero is overwritten before each call, so every delegate here must already have
			// at least one parameter entry.
			eventDelegate.parameters[0] = new EventDelegate.Parameter(scrollDelta);
			eventDelegate.Execute();
		}
	}

	public virtual void OnDragEnd()
	{
		foreach (EventDelegate eventDelegate in OnDraggedEnd)
		{
			eventDelegate.Execute();
		}
	}

	public virtual void OnScroll(float delta)
	{
		foreach (EventDelegate eventDelegate in OnScrolled)
		{
			eventDelegate.parameters[0] = new EventDelegate.Parameter(delta);
			eventDelegate.Execute();
		}
	}
}
