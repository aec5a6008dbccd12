/*
 * Fills the links tab: hides credits during battle, shows the SaltyBet button only when available,
 * and adds one button per configured community link. Each link button opens its URL through
 * OpenURL, which ignores empty strings. The link buttons are built once and appended as
 * single-element rows after the existing AllButtons entries.
 */
using System.Collections.Generic;
using UnityEngine;

public class SettingsMenuLinksTab : SettingsMenuTab
{
	public GWButton LinksButtonPrefab;

	public GWButton CreditsButton;
	public GWButton SaltyBetButton;
	public UILabel InviteCode;

	/// <summary>
	/// Set only after the link buttons are built. The early returns leave it false, so a later call
	/// can try again.
	/// </summary>
	protected bool InitialisedCommunityLinks = false;

	///////////////////
	// INITIALIZATION

	#region INITIALIZATION
	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);

		if (GWGameState.Inst.InBattle)
			CreditsButton.gameObject.SetActive(false);
		
		this.SaltyBetButton.gameObject.SetActive(SaltyBetMgr.IsSaltyBetAvailable());

		InitCommunityLinks();
	}

	protected void InitCommunityLinks()
	{
		if (InitialisedCommunityLinks)
			return;

		Features features = GWGameState.Inst.Features;
		if (features == null)
			return;

		CommunityLink[] links = features.Community_Links;
		if (links == null)
			return;

		// New link buttons become children of ElementSizer's GameObject.
		GameObject suggestedButtonLocation = ElementSizer.gameObject;

		// Create new buttons
		int newElementSize = (AllButtons != null ? AllButtons.Length : 0) + links.Length;
		// Existing rows come first, then one row per usable link.
		List<MenuElementArray> newElements = new List<MenuElementArray>(newElementSize);
		if (AllButtons != null)
			newElements.AddRange(AllButtons);

		for (int index = 0; index < links.Length; index++)
		{
			CommunityLink link = links[index];
			// Entries without a name or link are skipped, so the final row count can be below the
			// reserved capacity.
			if (link == null || link.Name == null || string.IsNullOrEmpty(link.Link))
				continue;

			GWButton newButton = GameObjectExtension.InstantiateChild<GWButton>(suggestedButtonLocation, LinksButtonPrefab, link.Name.GetEnglishString() + "Button");
			newButton.Init(Menu);
			newButton.Label.TextId( link.Name.GetLocalisedString() );
			// link is declared inside the loop, so each lambda captures its own entry and opens
			// that link's URL.
			newButton.OnClick.Add(new EventDelegate(() => { OpenURL(GoWApplication.GetExternalLink(link.Link)); }));
			newElements.Add(new MenuElementArray() { ElementArray = new GWMenuElement[] { newButton } });
		}

		AllButtons = newElements.ToArray();
		InitialisedCommunityLinks = true;

		InviteCode.TextId(GWGameState.Inst.UserData.NameCode);
	}
	#endregion



	///////////////////
	// OVERRIDES

	#region OVERRIDES
	public override void Activate()
	{
		base.Activate();
	}

	public override void Deactivate()
	{
		base.Deactivate();
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		base.OnControllerEvent(controllerEvent);
		return false;
	}
	#endregion


	///////////////////
	// METHODS

	#region METHODS
	public void ShowCredits()
	{
		GWMenuSuperSystem.Inst.LaunchCreditsMenu();
	}

	public void ShowWebsite()
	{
		string destURL = "http://www.game.example/";
		OpenURL(destURL);
	}

	public void ShowForum()
	{
		string destURL = "http://community.game.example/";
		OpenURL(destURL);
	}

	public void ShowSupport()
	{
		string destURL = "http://support.game.example/";
		OpenURL(destURL);
	}

	public void ShowWiki()
	{
		string destURL = "http://wiki.game.example/";
		OpenURL(destURL);
	}

	protected void OpenURL(string destURL)
	{
		if (!string.IsNullOrEmpty(destURL))
			WebBrowser.OpenURL(destURL);
	}

	public void OpenTwitch()
	{
        // Does nothing when SaltyBet is unavailable. Otherwise the current menu closes before the
        // prompt, and result 1 (YES) returns to the map and starts it.
        if (SaltyBetMgr.IsSaltyBetAvailable())
        {
			if( Menu!=null)
				Menu.CloseMenu();
			MessageDialog.ShowMessage("Twitch", "Do you want to start Twitch Mode?", "[NO]", "[YES]",
				delegate (int results)
                {
                    int yes = 1;
                    if (results == yes)
                    {
                        GWMenuSuperSystem.Inst.ReturnToMapAndStartSaltyBet();
                    }
                });
        }
    }

    public override void RefreshData()
	{

	}

    /// <summary>
    /// The tab has no settings, so nothing is ever pending.
    /// </summary>
    public override bool SaveRequired()
    {
        return false;
    }

    #endregion
}
