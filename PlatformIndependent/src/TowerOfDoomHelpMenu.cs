/*
 * Tower of Doom help menu. When pushed, it starts loading three panel images and fades the panel
 * in. It can also open an external help page.
 */
using UnityEngine;

public class TowerOfDoomHelpMenu : HelpMenu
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
		// Each image loads in its own coroutine, so the menu may show before the images finish
		// loading.
		StartCoroutine(IconTextureHelper.SetSimpleImage(Panel1Texture, "TowerOfDoom", "MinigameShields", new IconTextureOptions { TrimEmptyEdges = true }));
		StartCoroutine(IconTextureHelper.SetSimpleImage(Panel2Texture, string.Empty, "Troops/Troop_Dungeon_23", new IconTextureOptions { TrimEmptyEdges = true }));
		StartCoroutine(IconTextureHelper.SetSimpleImage(Panel3Texture, "scroll_09", "Scrolls/Scrolls", new IconTextureOptions { TrimEmptyEdges = true }));
	}

	private void PlayOpenAnimation()
	{
		HelperFunctions.FadePanel(Panel, 0f, 1f, 0.15f, -1f);
	}

    public void OpenHelpCenter()
    {
        GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink("tower_of_doom"));
    }

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if (InputBlocked)
		{
			return true;
		}

		// North opens the help page, but the event still goes on to the base HelpMenu handler.
		if (controllerEvent.Button == GameController.Buttons.North)
		{
            OpenHelpCenter();
		}

		return base.OnControllerEvent(controllerEvent);
	}
}
