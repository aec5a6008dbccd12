/*
 * Handles Tab presses inside a GWMenu, moving focus to the next element. OnKey takes the target
 * from onTab, or else from the base class's neighbour lookups. It then marks that target hovered
 * under the controller scheme, selects any UIInput on it and makes it the menu's selected element.
 * InputValid blocks the move while chat owns input or while another menu system holds an active
 * selection.
 */
using Dalnorex.Core;
using UnityEngine;

public class GWKeyNavigation : UIKeyNavigation
{
	private void Awake()
	{
		this.Menu = base.GetComponentInParent<GWMenu>();
	}

	public override void OnKey(KeyCode key)
	{
		if (this.Menu == null)
		{
			return;
		}
		if (UIPopupList.isOpen)
		{
			return;
		}
		// mLastFrame is static and shared by all navigation components, so only the first one to
		// see a key in a frame acts on it.
		if (UIKeyNavigation.mLastFrame == Time.frameCount)
		{
			return;
		}
		UIKeyNavigation.mLastFrame = Time.frameCount;
		if (key == KeyCode.Tab)
		{
			if (!this.InputValid())
			{
				return;
			}
			GameObject target = this.onTab;
			if (target == null)
			{
				// Shift+Tab searches left, up, down, then right; plain Tab searches right, down,
				// up, then left.
				if (UICamera.GetKey(KeyCode.LeftShift) || UICamera.GetKey(KeyCode.RightShift))
				{
					target = base.GetLeft();
					if (target == null)
					{
						target = base.GetUp();
					}
					if (target == null)
					{
						target = base.GetDown();
					}
					if (target == null)
					{
						target = base.GetRight();
					}
				}
				else
				{
					target = base.GetRight();
					if (target == null)
					{
						target = base.GetDown();
					}
					if (target == null)
					{
						target = base.GetUp();
					}
					if (target == null)
					{
						target = base.GetLeft();
					}
				}
			}
			if (target != null)
			{
				UICamera.currentScheme = UICamera.ControlScheme.Controller;
				UICamera.hoveredObject = target;
				UIInput input = target.GetComponent<UIInput>();
				if (input != null)
				{
					input.isSelected = true;
				}
				GWMenuElement element = target.GetComponent<GWMenuElement>();
				if (element != null)
				{
					this.Menu.SelectedElement = element;
				}
			}
		}
	}

	protected bool InputValid()
	{
		if (this.Menu == null)
		{
			return false;
		}
		GWMenuSuperSystem inst = GWMenuSuperSystem.Inst;
		GWMenuSystem menuSystem = this.Menu.MenuSystem;
		// While chat is active, only the chat menu system, or the chat system's top menu, may move
		// focus.
		if (inst.IsChatMenuActive && menuSystem != inst.ChatMenuSystem && this.Menu != inst.ChatMenuSystem.GetTopMenu())
		{
			return false;
		}
		GWMenuSystem.MenuSystemTypes menuSystemTypes = menuSystem.MenuSystemType;
		// Walks menu system types upward from this menu's own type until GetMenuSystemFromType
		// returns null. Tab is blocked by any system whose top menu is another menu, is not the
		// Chat type, and has a selected element that is Selected.
		for (;;)
		{
			GWMenuSystem menuSystemFromType = inst.GetMenuSystemFromType(menuSystemTypes);
			if (menuSystemFromType == null)
			{
				break;
			}
			GWMenu topMenu = menuSystemFromType.GetTopMenu();
			if (topMenu != null && topMenu != this.Menu && menuSystemTypes != GWMenuSystem.MenuSystemTypes.Chat && topMenu.SelectedElement != null && topMenu.SelectedElement.Selected)
			{
				return false;
			}
			menuSystemTypes++;
		}
		return true;
	}

	protected GWMenu Menu;
}
