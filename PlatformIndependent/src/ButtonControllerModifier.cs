/*
 * Reroutes the controller navigation of a menu element to the neighbors listed in
 * NewButtonMapping, and can undo it. Awake first records, for each neighbor, which element it
 * links to in the opposite direction, then links Target to each neighbor. ResetButtonMappings
 * relinks each neighbor back to its recorded element.
 */
using UnityEngine;

public class ButtonControllerModifier : MonoBehaviour
{
    #region Inner Classes

    /// <summary>
    /// One navigation link: pressing ButtonDirection on the element moves to ButtonTarget.
    /// </summary>
    [System.Serializable]
    public struct ControllerButtonMapper
    {
        public GWMenuElement ButtonTarget;
        public GameController.Buttons ButtonDirection;

        public ControllerButtonMapper(GWMenuElement target, GameController.Buttons direction)
        {
            ButtonTarget = target;
            ButtonDirection = direction;
        }
    }

    #endregion


    #region Inspector Vars

    public ControllerButtonMapper[] NewButtonMapping;
    public GWMenuElement Target;

    /// <summary>
    /// Parallel to NewButtonMapping by index: each entry holds the neighbor's original link and the
    /// opposite direction it was read from.
    /// </summary>
    protected ControllerButtonMapper[] OriginalButtonMapping;

    #endregion

    #region Public Methods

    public void SetControllerButtons()
    {
        SetControllerButtons(Target);
    }

    /// <summary>
    /// A null element leaves Target and all links unchanged; otherwise it becomes the Target used
    /// by the parameterless overload.
    /// </summary>
    public void SetControllerButtons(GWMenuElement targetElement)
    {
        if (targetElement == null)
        {
            return;
        }

        Target = targetElement;

        for (int i = 0; i < NewButtonMapping.Length; i++)
        {
            HelperFunctions.LinkControllerButtons(targetElement, NewButtonMapping[i].ButtonTarget, NewButtonMapping[i].ButtonDirection);
        }
    }

    #endregion

    #region Private Methods

	void Awake()
	{
        CacheInitialButtonMappings();
        SetControllerButtons();
	}

    /// <summary>
    /// Must run before any linking so it records the links that were in place beforehand; Awake
    /// keeps that order.
    /// </summary>
    protected void CacheInitialButtonMappings()
    {
        OriginalButtonMapping = new ControllerButtonMapper[NewButtonMapping.Length];
        for (int i = 0; i < NewButtonMapping.Length; i++)
        {
            GameController.Buttons buttonDirection = HelperFunctions.GetOppositeControllerDirection(NewButtonMapping[i].ButtonDirection);
            GWMenuElement targetElement = HelperFunctions.GetLinkedMenuElement(NewButtonMapping[i].ButtonTarget, buttonDirection);

            OriginalButtonMapping[i] = new ControllerButtonMapper(targetElement, buttonDirection);
        }
    }

    public void ResetButtonMappings(GWMenu parentMenu)
    {
        if (OriginalButtonMapping == null)
        {
            return;
        }

        // If Target is selected and a parent menu is found, the selection moves to the first
        // active neighbor before links are restored. The flag is then cleared, so only one move
        // happens.
        bool isElementSelected = false;
        if (Target != null && Target.Selected)
        {
            if (parentMenu == null)
            {
                parentMenu = GetComponentInParent<GWMenu>();
            }

            isElementSelected = parentMenu != null;
        }

        for (int i = 0; i < OriginalButtonMapping.Length; i++)
        {
            GWMenuElement oldTargetElement = NewButtonMapping[i].ButtonTarget;
            if (oldTargetElement == null)
            {
                continue;
            }

            if(isElementSelected && oldTargetElement.gameObject.activeInHierarchy)
            {
                parentMenu.SelectedElement = oldTargetElement;
                isElementSelected = false;
            }

            GameController.Buttons buttonDirection = HelperFunctions.GetOppositeControllerDirection(NewButtonMapping[i].ButtonDirection);
            HelperFunctions.LinkControllerButtons(oldTargetElement, OriginalButtonMapping[i].ButtonTarget, buttonDirection);
        }
    }

	#endregion
}
