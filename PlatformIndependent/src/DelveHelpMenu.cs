/*
 * Shows the Delve help panel. On push it starts three coroutines that load trimmed icon images
 * into the panel textures, then fades the panel in before the base push runs. The North controller
 * button opens a web view, and the link it uses depends on whether a LiveEventsMenu is found in
 * the primary menu system.
 */
using UnityEngine;

public class DelveHelpMenu : HelpMenu
{
	public UITexture Panel1Texture;
	public UITexture Panel2Texture;
	public UITexture Panel3Texture;
	
	
	public override void OnPush()
	{
		InitialiseMenu();
		PlayOpenAnimation();
		base.OnPush();
	}
	
	private void InitialiseMenu()
	{
		// Each load runs as its own coroutine, so OnPush returns before the images arrive and the
		// fade can start right away.
		StartCoroutine(IconTextureHelper.SetSimpleImage(Panel1Texture, "delve_choice_skull", "Delve/Chests/DelveChests", new IconTextureOptions() {TrimEmptyEdges=true}));
		StartCoroutine(IconTextureHelper.SetSimpleImage(Panel2Texture, "delve_chest_10", "Delve/Chests/DelveChests", new IconTextureOptions() {TrimEmptyEdges=true}));
		StartCoroutine(IconTextureHelper.SetSimpleImage(Panel3Texture, "icon_treasure_hoard", "MenuIcons/MenuIcons", new IconTextureOptions() {TrimEmptyEdges=true}));
	}
	
	private void PlayOpenAnimation()
	{
		HelperFunctions.FadePanel(Panel, 0, 1f, .15f);
	}
	
	public void OpenHelpCenter()
	{
		// If we're in the LiveEvents menu when opening the Help Menu, open the Help Center to the Faction Event Page
		LiveEventsMenu legacyEventsMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType(typeof(LiveEventsMenu)) as LiveEventsMenu;
		if (null != legacyEventsMenu)
		{
			GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink("faction_event"));
		}
		else
		{
			GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink("delve"));
		}
	}
	
	public override bool OnControllerEvent ( ControllerEvent controllerEvent )
	{
		// While input is blocked, every event is reported as handled, so neither the help link nor
		// the base handler sees it.
		if (InputBlocked)
		{
			return true;
		}
		
		if (controllerEvent.Button == GameController.Buttons.North)
		{
			OpenHelpCenter();
		}
		// North still falls through to the base handler after the help center is launched.
		return base.OnControllerEvent(controllerEvent);
	}

}
