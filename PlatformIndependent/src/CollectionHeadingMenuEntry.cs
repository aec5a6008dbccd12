using UnityEngine;

public class CollectionHeadingMenuEntry : GWButtonDraggable
{
	public UILabel NameLabel;
	public UILabel CollapsedLabel;	// - for expanded and + for collapsed
	public GWSizer ParentSizer;

	protected GWButtonScrollingList ParentScrollingList;	// The parent scroll list, so we can refresh it when expanding/collapsing the other buttons
	protected CollectionMenuEntry[] AssociatedButtons;		// The buttons that are effected when the parent is pressed

	/// <summary>
	/// If true, the ownership buttons are currently visible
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
	/// Same as the generic heading entry, but linked to collection entries. The label starts as "-"
	/// and HideButtons then sets the real state.
	/// </summary>
	public void InitData(string headingTag, CollectionMenuEntry[] linkedButtons, GWButtonScrollingList parentScrollingList, bool showButtons = true)
	{
		HeadingTag = headingTag;
		NameLabel.TextId(headingTag);
		CollapsedLabel.text = "-";

		AssociatedButtons = linkedButtons;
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
	/// Shows or hides the associated entries and refreshes the parent list
	/// </summary>
	/// <param name="isVisible">True to show the associated entries</param>
	/// <param name="instantly">Unused</param>
	public void HideButtons(bool isVisible, bool instantly = false)
	{
		// The visible flag and label always update, but without linked buttons the scroll list is
		// left as it is.
		ButtonsVisible = isVisible;
		CollapsedLabel.text = ButtonsVisible ? "-" : "+";
		
		if (AssociatedButtons == null)
		{
			return;
		}

		// Show or hide each entry
		for (int i = 0; i < AssociatedButtons.Length; i++)
		{
			// Each linked button must be non-null, and ParentScrollingList must be set before this
			// runs.
			AssociatedButtons[i].gameObject.SetActive(isVisible);
		}

		// Hooking up the active entries and the sizer refresh must come first, so the scrollbars,
		// updated at the end of the frame, reflect the new content size.
		ParentScrollingList.HookUpAllActiveEntries();
		ParentScrollingList.ItemSizer.ForceRefresh();

		// Refresh Scroll View
		HelperFunctions.DoActionAtEndOfFrame(ParentScrollingList.ScrollView.UpdateScrollbars);
	}

	/// <summary>
	/// Disables the drag scroll view and the sizer while the entry sits under another parent, and
	/// ObjectParentRestored reverses this.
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
