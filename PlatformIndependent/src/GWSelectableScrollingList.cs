/*
 * Adds a controller-driven selection to the scrolling list. An icon is moved onto the selected
 * entry, and a UICenterOnChild added in Awake keeps a separate CenterObject centred so the view
 * follows the selection. In OnControllerEvent, D-pad up and down change the index, the select
 * button passes the entry to DoSelectCurrentEntry, and a left-stick click jumps to the last entry.
 * A snap-to-bottom icon shows whenever the selection is not the last entry. Centering is enabled
 * only under controller input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GWSelectableScrollingList : GWScrollingList
{
    public Transform SelectedItemIcon;
	public Transform CenterObject;

    /// <summary>
    /// Index into Entries of the selected entry; when it sits on the last entry, it moves to each
    /// newly appended one.
    /// </summary>
    protected int currentSelectedChatIndex;
    /// <summary>
    /// EntryParent's starting local offset, added to entry positions to place the icon and to bound
    /// CenterObject.
    /// </summary>
    protected Vector3 ListOffset;
    protected UICenterOnChild centerOnChild;
    /// <summary>
    /// Half of the panel's visible height.
    /// </summary>
    protected float scrollViewYDistance;
    protected Coroutine moveInstantlyCoroutine;
    /// <summary>
    /// Where the icon is heading; ShowSelectionOnScreen reads its y.
    /// </summary>
    protected Vector3 targetSelectorLocation;

    public bool BlockInput { get; set; }

    public UISprite SnapToBottomIcon;

    Vector3 initialSelectedItemLocation;

	// Use this for initialization
	protected override void Awake()
    {
        // centerOnChild is created before base.Awake, so the scheme callback that base.Awake
        // triggers can enable or disable it.
        ListOffset = EntryParent.transform.localPosition;
        centerOnChild = ScrollView.gameObject.AddComponent<UICenterOnChild>();
        centerOnChild.Recenter();
		centerOnChild.CenterOn(CenterObject);
        ScrollView.centerOnChild = centerOnChild;
        scrollViewYDistance = ScrollView.GetComponent<UIPanel>().GetViewSize().y * 0.5f;

		SnapToBottomIcon.alpha = 0;
        initialSelectedItemLocation = SelectedItemIcon.transform.localPosition;

		base.Awake();
	}

    public virtual GWMenuChild AddNewListItem(GWMenuChild prefabElement, bool updateSelection = true)
    {
        if(prefabElement == null)
        {
            return null;
        }

        GWMenuChild newElement = GameObject.Instantiate(prefabElement);
        // If the last entry is selected, the index moves to the entry about to be appended; e.g. 4
        // entries with index 3 become index 4.
        currentSelectedChatIndex += currentSelectedChatIndex == Entries.Count - 1 ? 1 : 0;
        AddNewEntry(newElement, false);	//made this false because there is already resetting in UpdateItemSelection which fights this one
        if (updateSelection)
        {
            // Selection is redone at end of frame and moves the icon instantly.
            HelperFunctions.DoActionAtEndOfFrame(UpdateItemSelectionAtEndOfFrame);
        }

        ItemSizer.ForceRefresh();

        return newElement;
    }

    public virtual void UpdatePanelDepth(int newDepth)
    {
        ScrollView.panel.depth = newDepth;
    }

    protected virtual GameController.Buttons DoSelectActionButton { get { return GameController.Buttons.West; } }
    public virtual bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (BlockInput)
            return true;

        if (controllerEvent.Button == GameController.Buttons.DPadUp || controllerEvent.Button == GameController.Buttons.DPadDown)
        {
            // Up lowers the index and down raises it; UpdateItemSelection ignores out-of-range
            // results, so the ends don't wrap.
            int addValue = (controllerEvent.Button == GameController.Buttons.DPadUp) ? -1 : 1;
            UpdateItemSelection(currentSelectedChatIndex + addValue);
        }
        else if (controllerEvent.Button == DoSelectActionButton)
        {
            if(Entries == null || Entries.Count == 0)
            {
                return true;
            }
            DoSelectCurrentEntry(Entries[currentSelectedChatIndex]);
        }
        else if (controllerEvent.Button == GameController.Buttons.LeftStickClick)
        {
            ResetItemSelectionToLastEntry();
        }
        // Always reports the event as handled, even when input is blocked.
        return true;
    }

    public virtual void DoSelectCurrentEntry(GWMenuChild SelectedEntry)
    {}

    /// <summary>
    /// An empty list reports false unless the index is -1.
    /// </summary>
    public virtual bool LastEntrySelected()
    {
        if(Entries == null)
        {
            return true;
        }

        return currentSelectedChatIndex == Entries.Count - 1;
    }

    public void UpdateItemSelectionAtEndOfFrame()
    {
        UpdateItemSelection(currentSelectedChatIndex, true);
    }

    public void ResetItemSelectionToLastEntry(bool moveInstantly = false)
    {
        UpdateItemSelection(Entries.Count - 1, moveInstantly);
    }

    public virtual void UpdateItemSelection(int index, bool moveInstantly = false, float duration = 0.15f)
    {
        // Out-of-range indices are ignored, except that an empty list resets the icon, hides the
        // snap icon and snaps the view.
        if (index < 0 || index >= Entries.Count)
        {
            if(Entries.Count == 0)
            {
                iTween.Stop(SelectedItemIcon.gameObject);
                SelectedItemIcon.transform.localPosition = initialSelectedItemLocation;
                targetSelectorLocation.y = initialSelectedItemLocation.y;

                // fade out for snap to bottom
                FadeSnapToBottomIcon(0);
                ShowSelectionOnScreen(true);
            }

            return;
        }

        currentSelectedChatIndex = index;
        GWMenuChild chat = Entries[currentSelectedChatIndex];
        if (chat == null)
        {
            return;
        }

        iTween.Stop(SelectedItemIcon.gameObject);
        //Seems like this is the place where the entry*y has to be negative.  The entry*x needs to be positive.
        targetSelectorLocation = ListOffset + chat.transform.localPosition;
        // Only y follows the entry; x and z stay where the icon already is.
        targetSelectorLocation.x = SelectedItemIcon.localPosition.x;
        targetSelectorLocation.z = SelectedItemIcon.localPosition.z;

        if (moveInstantly)
        {
            SelectedItemIcon.localPosition = targetSelectorLocation;
        }
        else
        {
            iTween.MoveTo(SelectedItemIcon.gameObject, iTween.Hash("islocal", true, "position", targetSelectorLocation, "time", duration,
                                                                   "easetype", iTween.EaseType.easeOutQuad));
        }

        // The snap-to-bottom icon shows at alpha 1 unless the last entry is selected.
        float fadeTarget = currentSelectedChatIndex != Entries.Count - 1 ? 1 : 0;
        FadeSnapToBottomIcon(fadeTarget);

        ShowSelectionOnScreen(moveInstantly);
    }
    
    public Coroutine FadeSnapToBottomIconAfterDelay(float targetAlpha, float delay)
    {
        return StartCoroutine(FadeSnapToBottomIconAfterDelayCoroutine(targetAlpha, delay));
    }

    IEnumerator FadeSnapToBottomIconAfterDelayCoroutine(float targetAlpha, float delay = 0)
    {
        yield return new WaitForSeconds(delay);
        FadeSnapToBottomIcon(targetAlpha);
    }

    protected virtual void FadeSnapToBottomIcon(float targetAlpha)
    {
        // Skipped when the alpha is already at the target, so repeated calls don't restart the
        // fade.
        if (SnapToBottomIcon.alpha != targetAlpha)
        {
            iTween.Stop(SnapToBottomIcon.gameObject);
            iTween.FadeTo(SnapToBottomIcon.gameObject, iTween.Hash("alpha", targetAlpha, "time", .15f, "easetype", iTween.EaseType.easeInQuad));
        }
    }
    
    /// <summary>
    /// Moves CenterObject by the icon's y step, then clamps it between 0 and minY, the first
    /// entry's top edge less half the view and 1. E.g. ListOffset.y 500, first entry y 0, height 40
    /// and half view 300 give minY 219, so y stays within 0..219. If minY is below 0, the 0 clamp
    /// wins.
    /// </summary>
    public virtual void ShowSelectionOnScreen(bool moveInstantly = false)
    {
        float targetY = targetSelectorLocation.y;
        float currentY = CenterObject.localPosition.y;

        float diffY = targetY - currentY;	//will be negative because Move To in Update has to be positive to scroll up the UIScrollView

        // With no entries, only the 0 floor applies.
        float minY = float.MaxValue;
        if (Entries != null && Entries.Count > 0)
        {
            // This is the primary item
            GWMenuChild firstChild = Entries[0];
            minY = (ListOffset.y + firstChild.transform.localPosition.y + GetEntryHeight(firstChild) * 0.5f) - scrollViewYDistance - 1f;
        }

		Vector3 centerObjectPos = CenterObject.localPosition;		
		centerObjectPos.y += diffY;		
		if(centerObjectPos.y > minY)
		{
			centerObjectPos.y = minY;
		}
		if(centerObjectPos.y < 0)
		{
			centerObjectPos.y = 0;
		}
		CenterObject.localPosition = centerObjectPos;
		
        if (moveInstantly)
        {
            // An instant move also snaps the bar through ShowEntry, keeping the current shown
            // entry.
            ShowEntry();
        }
        // Re-centring on CenterObject lets the spring scroll the view to it.
        centerOnChild.CenterOn(CenterObject);
    }

    protected virtual float GetEntryHeight(GWMenuChild entry)
    {
        if (entry == null)
        {
            return 0;
        }
        float height = 0;
        // Uses the height of the first UIWidget found under the entry, or 0 if there is none.
        UIWidget test = entry.GetComponentInChildren<UIWidget>();
        if (test != null)
        {
            height = test.height;
        }
        return height;
    }

    /// <summary>
    /// Raises the spring strength for one frame, then restores it and clears
    /// moveInstantlyCoroutine.
    /// </summary>
    protected virtual IEnumerator MoveInstantlyScroll()
    {
        float origSpring = centerOnChild.springStrength;
        centerOnChild.springStrength = float.MaxValue;

        yield return null;

        centerOnChild.springStrength = origSpring;
        moveInstantlyCoroutine = null;
    }

    public virtual void DisplayControllerComponents(bool show)
    {
        float alphaTarget = show ? 1 : 0;
        iTween.FadeTo(SelectedItemIcon.gameObject, alphaTarget, .15f);
        // The snap icon fades only when the selection is not on the last entry, where it stays
        // hidden.
        if (!LastEntrySelected())
        {
            FadeSnapToBottomIcon(alphaTarget);
        }
    }

    public override void OnControllerSchemeChanged(GameController.InputType newControlScheme)
    {
        base.OnControllerSchemeChanged(newControlScheme);
        if(centerOnChild != null)
        {
            centerOnChild.enabled = newControlScheme == GameController.InputType.Controller;
        }
    }
}
