using UnityEngine;

/// <summary>
/// Scrolling list of menu elements that links neighbouring entries for navigation and scrolls to
/// keep the selected entry in view.
/// </summary>
public class GWButtonScrollingList : GWScrollingList
{
	public enum ListLayoutType
	{
		Horizontal,
		Vertical,

		Count,
	}

	public ListLayoutType LayoutType = ListLayoutType.Horizontal;

	[Tooltip("The lower the value, the faster the speed")]
	public float DragSpeed;

	public bool DragInstantly = true;

    public override void HookUpNewEntry()
	{
		// Joins only the two newest entries; the wrap link in HookUpEnteries closes the loop back
		// to the first entry.
		if (Entries.Count < 2)
			return;

		GWMenuElement lastElement = Entries[Entries.Count - 1];
		GWMenuElement secondToLast = Entries[Entries.Count - 2];

		HookUpEnteries(ref secondToLast, ref lastElement);
	}

	/// <summary>
	/// Skips inactive entries so that navigation goes from one active entry straight to the next.
	/// </summary>
	public override void HookUpAllActiveEntries(bool checkActiveSelfElements = false)
	{
		int currentIndex = FindFirstActiveEntryIndex(0, checkActiveSelfElements);
		
		// Loop until the last entry
		while (currentIndex >= 0)
		{
			GWMenuElement currentEntry = Entries[currentIndex];
			currentIndex = FindFirstActiveEntryIndex(currentIndex + 1, checkActiveSelfElements);
			if (currentIndex >= 0)
			{
				GWMenuElement nextEntry = Entries[currentIndex];
				HookUpEnteries(ref currentEntry, ref nextEntry);
			}
		}
	}

    /// <summary>
    /// Every pair rewrites the wrap link back to Entries[0], so after a full pass only the last
    /// linked entry wraps around. The wrap goes to Entries[0] even when that entry is inactive.
    /// </summary>
    public virtual void HookUpEnteries(ref GWMenuElement currentEntry, ref GWMenuElement nextEntry)
	{
		switch (LayoutType)
		{
			case ListLayoutType.Horizontal:
				currentEntry.LinkRight = nextEntry;
				nextEntry.LinkLeft = currentEntry;

				// Wrap around
				nextEntry.LinkRight = Entries[0];
				Entries[0].LinkLeft = nextEntry;

				break;
			case ListLayoutType.Vertical:
				currentEntry.LinkDown = nextEntry;
				nextEntry.LinkUp = currentEntry;

				// Wrap around
				nextEntry.LinkDown = Entries[0];
				Entries[0].LinkUp = nextEntry;

				break;
		}
	}

	public override void KeepShownEntryOnscreen()
	{
		FindSelectedEntry();
		// Scrolling is skipped when the content fits in the view.
		if (ScrollView.shouldMove)
			base.KeepShownEntryOnscreen();
	}

	// Assume index is the index in the active entry list
	protected override void ScrollToEntry(int index)
	{
		// Converts a position in the full list into a position among active entries, since the
		// scroll maths counts only active ones.
		int currentIndex = GetActiveIndexFromIndex(index);

		// Get the last index to be shown
		int rightMostIndex = OnscreenElementCount - 1;

		// The index should try to make it so we can see both borders

		// Clamp between the left and the right side of the index
		// We subtract the OnscreenElementCount-1 so we end up on the right side
		int clampedLeftMostIndex = Mathf.Clamp(currentIndex - rightMostIndex, 0, currentIndex);
		// Moves the window only as far as needed: with 4 on screen and target 6, a first element
		// below 3 becomes 3 and one above 6 becomes 6.
		int clampedRightMostIndex = currentIndex;
		int firstOnscreenElement = FirstOnscreenElement;

		if (firstOnscreenElement < clampedLeftMostIndex)
		{
			firstOnscreenElement = clampedLeftMostIndex;
		}
		else if (firstOnscreenElement > clampedRightMostIndex)
		{
			firstOnscreenElement = clampedRightMostIndex;
		}

		bool sameRow = false; // NOTE: The same row only applies to vertical button lists

		// Update the scrollbar position
		float scrollPercentage = CalculateScrollPercentage(ref firstOnscreenElement, out sameRow);
		// The scroll bar is only moved when the target differs, which avoids restarting a tween
		// that has already arrived.
		if (!HelperFunctions.FloatsEqualWithTolerance(ScrollBarValue, scrollPercentage, float.Epsilon))
		{
			SetTweenedDragAmount(scrollPercentage);
			ScrollView.UpdateScrollbars();
		}

		// Redo the index if we're going to be returning, so we can tell GWScrollingList which children are on screen
		// We don't do this before because we need to know the old value to recalculate the scroll percentage
		if (!sameRow)
		{
			// FirstOnscreenElement is kept the same when the target is on the current row, because
			// the vertical maths compares against its old position.
			FirstOnscreenElement = firstOnscreenElement;
		}
	}

	// Need to have a 4 set of conditions for horizontal/vertical lists
	// e.g., index is on screen
	// e.g., greater than the last index shown on screen
	// e.g., less than the current index last shown on screen
	// none of the above, this one should be based on sameRow
	protected virtual float CalculateScrollPercentage(ref int leftmostIndex, out bool sameRow)
	{
		sameRow = false;

		int elementCount = GetActiveEntryCount();
		// When every active entry fits on screen the list stays at the start.
		if (elementCount <= OnscreenElementCount)
			return 0;

		float percentage = 0;

		switch (LayoutType)
		{
			case ListLayoutType.Horizontal:
				// Horizontal scroll is the leftmost index over the number of scroll steps, e.g.
				// index 2 of 10 entries with 4 shown gives 2/6.
				percentage = ((float)leftmostIndex) / (elementCount - OnscreenElementCount);
				break;
			case ListLayoutType.Vertical:
				int realLeftMostIndex = GetIndexFromActiveIndex(leftmostIndex);
				float targetYPosition = Entries[Mathf.Clamp(realLeftMostIndex, 0, Entries.Count - 1)].transform.localPosition.y;
				int clampedFirstIndex = Mathf.Clamp(FirstOnscreenElement, 0, Entries.Count - 1);
				float firstYPosition = Entries[clampedFirstIndex].transform.localPosition.y;

				// if they are different, it means we are going up/down
				if (targetYPosition != firstYPosition)
				{
					// Get the index we would be showing anyway
					int direction = targetYPosition < firstYPosition ? 1 : -1;
					// Walks along entries sharing the target's y position so the scroll stops at
					// the edge of that row.
					int nextIndex = realLeftMostIndex + direction;
					while (nextIndex < Entries.Count && nextIndex >= 0)
					{
						if (Entries[nextIndex].transform.localPosition.y != targetYPosition)
							break;

						nextIndex += direction;
					}
					leftmostIndex = GetActiveIndexFromIndex(nextIndex - direction);
					percentage = ((float)leftmostIndex) / (elementCount - OnscreenElementCount);
				}
				else
				{
					// we are just going to the next one
					percentage = ((float)FirstOnscreenElement) / (elementCount - OnscreenElementCount);
					sameRow = true;
				}
				break;
		}

		return percentage;
	}

	protected void SetTweenedDragAmount(float targetScroll)
	{
		float velocity = 0;

		switch (LayoutType)
		{
			case ListLayoutType.Horizontal:
				float horiStartingScroll = ScrollView.horizontalScrollBar.value;
				// SmoothDamp is called with a fresh zero velocity on each call, so each call moves
				// only part of the way to the target. DragSpeed scales the smoothing time.
				float horiSetScroll = DragInstantly ? targetScroll : Mathf.SmoothDamp(horiStartingScroll, targetScroll, ref velocity, DragSpeed * Time.deltaTime);
				ScrollView.SetDragAmount(horiSetScroll, 0, false);
				break;
			case ListLayoutType.Vertical:
				float vertStartingScroll = ScrollView.verticalScrollBar.value;
				float vertSetScroll = DragInstantly ? targetScroll : Mathf.SmoothDamp(vertStartingScroll, targetScroll, ref velocity, DragSpeed * Time.deltaTime);
				ScrollView.SetDragAmount(0, vertSetScroll, false);
				break;
		}
	}

	protected void FindSelectedEntry()
	{
		// When ShownEntry is out of range the first selected entry is used, jumping there at once
		// and turning on smooth dragging at the end of the frame.
		if (ShownEntry >= Entries.Count || ShownEntry < 0)
		{
			// Try to set the first entry to the newly selected entry
			for (int index = 0; index < Entries.Count; ++index)
			{
				if (Entries[index].Selected)
				{
					DragInstantly = true;
					SetShownEntryIndex(index);
					HelperFunctions.DoActionAtEndOfFrame(() => {
						DragInstantly = false;
					});
					break;
				}
			}

			if (ShownEntry >= Entries.Count || ShownEntry < 0)
				return;
		}

		GWMenuElement menuElement = Entries[ShownEntry];
		// If the shown entry is no longer selected, nearby entries are searched outward in turn,
		// left first, so the nearest selected entry wins.
		if (!menuElement.Selected)
		{
			// Search outward...
			bool leftEndReached = false;
			bool rightEndReached = false;
			int center = ShownEntry;
			int increment = 1;

			// Search around the current selection until something is found or both ends of the list are reached
			while (!leftEndReached || !rightEndReached)
			{
				if (!leftEndReached)
				{
					int leftIndex = center - increment;
					// Once one end is reached the loop continues without increasing the step, and
					// the next pass only checks the other side.
					if (leftIndex < 0)
					{
						leftEndReached = true;
						continue;
					}

					menuElement = Entries[leftIndex];
					if (menuElement.Selected)
					{
						ShownEntry = leftIndex;
						break;
					}
				}

				if (!rightEndReached)
				{
					int rightIndex = center + increment;
					if (rightIndex >= Entries.Count)
					{
						rightEndReached = true;
						continue;
					}

					menuElement = Entries[rightIndex];
					if (menuElement.Selected)
					{
						ShownEntry = rightIndex;
						break;
					}
				}

				increment++;
			}
		}
	}

	public virtual void UpdatePanelDepth(int newDepth)
	{
		ScrollView.panel.depth = newDepth;
	}
}
