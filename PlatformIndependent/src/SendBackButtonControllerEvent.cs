/*
 * Turns a click on this widget into an East controller button event sent to its menu, making the
 * widget act as a back control.
 */
using UnityEngine;

public class SendBackButtonControllerEvent : GWMenuChild
{
	/// <summary>
	/// Makes the box collider follow the widget's size, keeping the clickable area matched to what
	/// is drawn.
	/// </summary>
	void Awake()
	{
		UIWidget widget = gameObject.GetComponent<UIWidget>();
		Collider collider = gameObject.GetComponent<Collider>();
		// Enable auto resize if the widget and collider are both present
		if ((widget != null) && (collider != null) && !widget.autoResizeBoxCollider)
		{
			widget.autoResizeBoxCollider = true;
		}
	}

	protected override void OnClick()
	{
		// Clicks reported with touch ID -2 or -3 are ignored.
		if (UICamera.currentTouchID == -2 || UICamera.currentTouchID == -3)
		{
			return;
		}

		if (Menu != null)
		{
			if( Menu.InputBlocked )
			{
				return;
			}

			// Selecting this element first means the menu handles the East event with this element
			// as its current selection.
			Menu.SelectedElement = this;
			Menu.OnControllerEvent(new ControllerEvent(GameController.Buttons.East));
		}
		else
		{
			Debug.LogWarning("Menu variable not set! " + gameObject.name);
		}
	}

	/// <summary>
	/// The empty body replaces the base hover handling, so hovering over this element does nothing.
	/// </summary>
	protected override void OnHover(bool isOver)
	{

	}
}
