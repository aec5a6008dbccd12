/*
 * Help menu that, on close, shows the opponent tutorial of any open PvPv2Menu.
 */
using UnityEngine;

public class PvPHelpMenu : HelpMenu 
{
	public override void CloseMenu ()
	{
		base.CloseMenu();

		PvPv2Menu menu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType(typeof(PvPv2Menu)) as PvPv2Menu;
		if (menu != null)
		{
			menu.ShowOpponentTutorial();
		}
	}
}
