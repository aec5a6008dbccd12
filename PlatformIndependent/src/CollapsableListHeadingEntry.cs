using UnityEngine;

public class CollapsableListHeadingEntry : GWButtonDraggable
{
	public UILabel NameLabel;
	public UILabel CollapsedLabel;	// - for expanded and + for collapsed
	public GWSizer ParentSizer;

	[SerializeField]
	protected GWButtonScrollingList ParentScrollingList;	// The parent scroll list, so we can refresh it when expanding/collapsing the other buttons

	[SerializeField]
	protected GameObject[] ChildEntries;			// The buttons that are effected when the parent is pressed

	/// <summary>
	/// If true, the child entries are currently visible
	/// </summary>
	public bool ButtonsVisible
	{
		get;
		protected set;
	}

	public string HeadingTag
	{
		get;
		protected set;
	}

	#region methods

	/// <summary>
	/// The label is set to "-" first, then HideButtons sets it to match showButtons. The instantly
	/// flag has no effect.
	/// </summary>
	public void InitData(string headingTag, GameObject[] linkedButtons, GWButtonScrollingList parentScrollingList, bool showButtons = true)
	{
		HeadingTag = headingTag;
		NameLabel.TextId(headingTag);
		CollapsedLabel.text = "-";

		ChildEntries = linkedButtons;
		ParentScrollingList = parentScrollingList;
		HideButtons(showButtons, true);
	}

	/// <summary>
	/// Triggered when the heading entry is pressed. We need to open/hide the completed entries
	/// </summary>
	public void OnButtonPressed()
	{
		HideButtons(!ButtonsVisible);
	}

	/// <summary>
	/// Shows or hides the child entries and refreshes the parent list
	/// </summary>
	/// <param name="isVisible">True to show the child entries</param>
	/// <param name="instantly">Unused</param>
	public void HideButtons(bool isVisible, bool instantly = false)
	{
		// The state and the "+" or "-" label change even when there are no child entries, but the
		// list is only refreshed when there are.
		ButtonsVisible = isVisible;
		CollapsedLabel.text = ButtonsVisible ? "-" : "+";
		
		if (ChildEntries == null)
		{
			return;
		}

		// Show or hide each entry
		for (int i = 0; i < ChildEntries.Length; i++)
		{
			// Every child entry must be non-null, and the parent list must be set once
			// ChildEntries is non-null.
			ChildEntries[i].SetActive(isVisible);
		}

		// The list re-links its active entries and resizes before the scrollbars are updated at
		// the end of the frame, once the layout has settled.
		ParentScrollingList.HookUpAllActiveEntries();
		ParentScrollingList.ItemSizer.ForceRefresh();

		// Refresh Scroll View
		HelperFunctions.DoActionAtEndOfFrame(ParentScrollingList.ScrollView.UpdateScrollbars);
	}

	/// <summary>
	/// While re-parented, dragging and sizing are turned off; ObjectParentRestored turns both back
	/// on.
	/// </summary>
	public void ObjectHasNewParent()
	{
		if (ParentDragScrollView)
		{
			ParentDragScrollView.enabled = false;
		}

		if (ParentSizer)
		{
			ParentSizer.enabled = false;
		}
	}

	public void ObjectParentRestored()
	{
		if (ParentDragScrollView)
		{
			ParentDragScrollView.enabled = true;
		}

		if(ParentSizer)
		{
			ParentSizer.enabled = true;
		}
	}
	#endregion
}
