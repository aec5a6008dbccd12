using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Popup explaining one reward. It can lift the tapped object above its fade blocker and must
/// return that object to its original place when it closes.
/// </summary>
public class RewardHelpPopup : GWMenu
{
    public enum PopupOrientation
    {
        Vertical,
        Horizontal
    }

    public Transform BoxParent;
    public UISprite BoxBackground;
    public UISprite FadeBlocker;
    public UILabel Heading;
    public UILabel Description;
    public GWSizer TextSizer;

    private Dictionary<GameObject, TutorialMenu.HighlightObjectData> HighlightedObjectsParents;
    
    void Awake()
    {

    }

    void OnDestroy()
    {
        // Reset the parents of all highlighted object parents to make sure they're cleaned up properly
        ReturnHighlightedObjects();
    }

    /// <summary>
    /// Shows the help text for the specified reward item.
    /// </summary>
    /// <param name="itemType">Item type.</param>
    /// <param name="id">Item Id.</param>
    /// <param name="highlightObject">Gameobject to position popup against.</param>
    /// <param name="orientation">Location of the popup in relation to the highlight object.</param>
    public bool ShowRewardHelp(RewardType itemType, int id, GameObject highlightObject = null, PopupOrientation orientation = PopupOrientation.Horizontal)
    {
        // Define heading using a blind guess (i.e. is there a custom localisation code for this reward) and revert to default if it doesn't exist
        string customLocID = string.Format("[REWARD_HELP_HEADING_{0}_{1}]", itemType.SafeToString().ToUpper(), id);
        string customField = LocalizationMgr.GetText(customLocID);

        if (customField == customLocID)
        {
            customField = LocalizationMgr.GetText(string.Format("[REWARD_HELP_HEADING_{0}]", itemType.SafeToString().ToUpper()));
        }

        Heading.text = customField;

        // Define body using a blind guess (i.e. is there a custom code for this reward type and id, then revert to default).
        customLocID = string.Format("[REWARD_HELP_DESC_{0}_{1}]", itemType.SafeToString().ToUpper(), id);
        customField = LocalizationMgr.GetText(customLocID);

        if (customField == customLocID)
        {
            customField = LocalizationMgr.GetText(string.Format("[REWARD_HELP_DESC_{0}]", itemType.SafeToString().ToUpper()));
        }

        Description.text = customField;

        if (highlightObject != null)
        {
            HighlightObject(highlightObject);
            AdjustPopupPosition(highlightObject, orientation);
        }

        return true;
    }

    private void AdjustPopupPosition(GameObject highlightObject, PopupOrientation orientation)
    {
        // The height is taken before the text resize. The flip above the object below uses this
        // old half-height.
        int preWidgetHeight = BoxBackground.height;

        // The text and anchors must be refreshed before the box's corners are read. Otherwise the
        // off-screen check uses the previous text's size.
        TextSizer.ForceRefresh();
        BoxBackground.UpdateAnchors();

        BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);

        Bounds highlightBounds = NGUIMath.CalculateRelativeWidgetBounds(highlightObject.transform);
        Vector3 position = BoxParent.transform.localPosition;

        if (orientation == PopupOrientation.Vertical)
        {
            position.x = 0;
            position.y = highlightObject.transform.localPosition.y + highlightBounds.min.y - (BoxBackground.height * 0.5f);
            BoxParent.transform.localPosition = position;

            Vector3[] boxCorners = BoxBackground.worldCorners;
            Vector3[] panelCorners = Panel.worldCorners;

            // Check if has gone off screen and move to above object
            float boxBottom = boxCorners[0].y;
            float panelBottom = panelCorners[0].y;

            // If the box falls below the panel when placed under the object, it moves above the
            // object instead. There is no second check after the move.
            if (boxBottom < panelBottom)
            {
                position.y = highlightObject.transform.localPosition.y - highlightBounds.min.y + BoxBackground.height - (preWidgetHeight * 0.5f);
                BoxParent.transform.localPosition = position;
            }
        }
        else
        {
            position.y = highlightObject.transform.localPosition.y;
            position.x = highlightObject.transform.localPosition.x + highlightBounds.max.x + (BoxBackground.width * 0.5f);
            BoxParent.transform.localPosition = position;

            Vector3[] boxCorners = BoxBackground.worldCorners;
            Vector3[] panelCorners = Panel.worldCorners;

            // Check if has gone off screen and move to the left of object
            float boxRight = boxCorners[2].x;
            float panelRight = panelCorners[2].x;

            if (boxRight > panelRight)
            {
                position.x = highlightObject.transform.localPosition.x - highlightBounds.max.x - (BoxBackground.width * 0.5f);
                BoxParent.transform.localPosition = position;
            }
        }
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // Any controller input closes the popup.
        CloseMenu();
        return true;
    }

    public override void CloseMenu()
    {
        // Highlighted objects must go back to their original parents before the menu is torn down,
        // or they would be left under this popup's fade blocker.
        ReturnHighlightedObjects();
        base.CloseMenu();
    }

    private void HighlightObject(GameObject obj)
    {
        if (obj == null)
        {
            Debug.LogError("monoObject is null!");
            return;
        }

        if (HighlightedObjectsParents == null)
        {
            HighlightedObjectsParents = new Dictionary<GameObject, TutorialMenu.HighlightObjectData>();
        }

        // Store the object together with its original parent. We will use this when we need to put the
        // objects back to their original parents
        if (!HighlightedObjectsParents.ContainsKey(obj))
        {
            HighlightedObjectsParents.Add(obj, new TutorialMenu.HighlightObjectData(obj.transform.parent, obj.transform.GetSiblingIndex(), obj.transform.localPosition));

            // Broadcast message on object
            obj.BroadcastMessage("ObjectAboutToGetNewParent", SendMessageOptions.DontRequireReceiver);

            // Re-assign the parent of the object passed as parameter to this popup's fade blocker.
            // This will remove the object from the parent panel that limits clipping and make it
            // visible outside of the panel.
            obj.transform.SetParent(FadeBlocker.transform, true);

            obj.BroadcastMessage("ParentHasChanged", SendMessageOptions.DontRequireReceiver);

            // Broadcast message on object
            obj.BroadcastMessage("ObjectHasNewParent", SendMessageOptions.DontRequireReceiver);
        }
    }

    private void ReturnHighlightedObjects()
    {
        if (HighlightedObjectsParents == null)
        {
            return;
        }

        // Return the parent of the objects back to their original parents
        foreach (KeyValuePair<GameObject, TutorialMenu.HighlightObjectData> entry in HighlightedObjectsParents)
        {
            // All parents are restored first. Sibling indices are only set in a second pass,
            // because an index is only meaningful once every sibling is back under its parent.
            entry.Key.transform.SetParent(entry.Value.Parent, true);
            if (entry.Value.LocalPosition.HasValue)
            {
                entry.Key.transform.localPosition = entry.Value.LocalPosition.Value;
            }
            
            // Broadcast message on object
            entry.Key.BroadcastMessage("ParentHasChanged", SendMessageOptions.DontRequireReceiver);
        }

        // Restore the sibling index once the Hierarchy is restored.
        foreach (KeyValuePair<GameObject, TutorialMenu.HighlightObjectData> entry in HighlightedObjectsParents)
        {
            if (entry.Value.SiblingIndex >= 0)
            {
                entry.Key.transform.SetSiblingIndex(entry.Value.SiblingIndex);
            }

            // Broadcast message on object
            entry.Key.BroadcastMessage("ObjectParentRestored", SendMessageOptions.DontRequireReceiver);
        }

        // Cleared so a later CloseMenu or OnDestroy does not reparent the objects a second time.
        HighlightedObjectsParents.Clear();
    }
}
