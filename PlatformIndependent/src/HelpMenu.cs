/*
 * Paged help menu that shows one panel at a time. The user steps through the panels with the arrow
 * buttons, the bumpers or the D-pad, and the paging wraps at either end.
 */
using UnityEngine;
using System.Collections.Generic;

public class HelpMenu : GWMenu
{
	public UISprite Background;
	public GWButton ScrollButtonLeft;
	public GWButton ScrollButtonRight;
	
	public int PanelSelected = 0;
	public List<HelpPanel> Panels = new List<HelpPanel>();

	#region Event Responses

	void Start()
	{
		// Add button handler actions
		EventDelegate.Set(ScrollButtonLeft.OnClick, () => { UpdatePanelDisplay(-1); });
		EventDelegate.Set(ScrollButtonRight.OnClick, () => { UpdatePanelDisplay(1); });
	}

	public override void OnPush()
	{
		UpdatePanelDisplay();
		base.OnPush();
	}
	#endregion

	/// <summary>
	/// Moves the selection by increment and wraps it. With 3 panels, -1 from 0 gives 2, and +1 from
	/// 2 gives 0. An increment of 0 just re-applies the current page.
	/// </summary>
	private void UpdatePanelDisplay(int increment = 0)
	{
		PanelSelected += increment;
		if (PanelSelected >= Panels.Count)
		{
			PanelSelected = 0;
		}
		else if (PanelSelected < 0)
		{
			PanelSelected = Panels.Count - 1;
		}

		for (int i = 0; i < Panels.Count; i++)
		{
			if (i == PanelSelected)
			{
				Panels[i].gameObject.SetActive(true);
			}
			else
			{
				Panels[i].gameObject.SetActive(false);
			}
		}
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		// While input is blocked, the event is consumed without paging.
		if (InputBlocked)
		{
			return true;
		}

		if (controllerEvent.Button == GameController.Buttons.LeftBumper ||
			controllerEvent.Button == GameController.Buttons.DPadLeft)
		{
			UpdatePanelDisplay(-1);
		}
		else if(controllerEvent.Button == GameController.Buttons.RightBumper ||
			controllerEvent.Button == GameController.Buttons.DPadRight)
		{
			UpdatePanelDisplay(1);
		}

		// Paging buttons still fall through to the base handler.
		return base.OnControllerEvent(controllerEvent);
	}
}
