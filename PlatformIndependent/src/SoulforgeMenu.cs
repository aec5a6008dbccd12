/*
 * A tabbed soulforge menu. At Start it refreshes the kingdom backdrop and loads soulforge data
 * behind a loading screen, hiding the center content and top buttons until the load ends. Loaded
 * data is stored in CurrentSoulforgeData and passed to each tab panel that is a SoulforgeTab.
 * Missing data is handled as an East-button back event. For controller input, North toggles the
 * jewel counter, a left stick click opens help, and any other press closes an open counter before
 * the base menu handles the event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SoulforgeMenu : GWTabPanelMenu
{
    public SetKingdomBackdrop KingdomBackdropSetter;
    public SoulforgeJewelCounter JewelCounterDialog;
    public SoulforgeSummonStonesMenu SoulforgeSummonStonesMenuPrefab;

    private const float MAX_CENTER_CONTENT_SCALE_PERCENT = 1.2f;

    public enum TabType
    {
        Level,
        Jewels,
		Traitstones,
        Troops,
        Weapons,
        Other,

        /// <summary>
        /// Count marks the number of tabs and is not itself a tab.
        /// </summary>
        Count,
    }
    public TabType InitialTab { get; private set; }
    public TabType ActiveTab { get; private set; }

    public override int ActiveTabIndex
    {
        // Tab indices map onto TabType in declaration order, so 0 is Level and 5 is Other.
        get { return (int)ActiveTab; }
        set { ActiveTab = (TabType)value; }
    }
    public override int InitialTabIndex
    {
        get { return (int)InitialTab; }
        set { InitialTab = (TabType)value; }
    }

    public SoulforgeData CurrentSoulforgeData;

	public GameObject CenterContent;
    public GameObject TopButtons;

    //--=== Unity Functions ==--
    private void Start()
    {
		if(KingdomBackdropSetter!=null)
			KingdomBackdropSetter.Refresh();

		StartCoroutine( RequestSoulforgeData() );
    }

    /// <summary>
    /// Keeps a second request from starting while one is still loading.
    /// </summary>
    bool requestingSoulforgeData = false;
    private IEnumerator RequestSoulforgeData()
    {
        if (requestingSoulforgeData) { yield break; }
        requestingSoulforgeData = true;

        //--=== Populate the Level Tab ===--
        GWSoulforgeLoader soulforgeInfoLoader = GWSoulforgeLoader.Inst;

        if (CenterContent)
        {
            CenterContent.SetActive(false);
        }

        if (TopButtons)
        {
            TopButtons.SetActive( false );
        }

        yield return DoWithLoadingScreen(soulforgeInfoLoader.Load());


        if (CenterContent)
        {
            CenterContent.SetActive(true);
        }

        if (TopButtons)
        {
            TopButtons.SetActive( true );
        }

        SoulforgeData soulforgeData = soulforgeInfoLoader.SoulforgeData;
        if (soulforgeData != null)
        {
            UpdateSoulforgeDisplay(soulforgeData);
        }
        else
        {
            // With no data, the menu routes a synthetic East press through its back-button
            // handling.
            OnBackButtonEvent(new ControllerEvent(){Button = GameController.Buttons.East});
        }

        requestingSoulforgeData = false;
    }

    public void UpdateSoulforgeDisplay(SoulforgeData soulforgeData)
    {
        CurrentSoulforgeData = soulforgeData;
        
        //--=== Update the UI ===--
        foreach (var tab in TabButtons)
        {
            // Only panels that derive from SoulforgeTab receive the data; other tab panels are
            // left alone.
            if (tab.ActivatedPanel && tab.ActivatedPanel is SoulforgeTab)
            {
                SoulforgeTab stab = tab.ActivatedPanel as SoulforgeTab;
                stab.UpdateSoulforgeDisplay(soulforgeData);
            }
        }
    }

    //--=== Update Functions ===--
    private void Update()
    {

    }
    

    //--=== Input functions ===--
    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        //--=== North Button, Open/Close the popup ===--
        if (!InputBlocked)
        {
            if (controllerEvent.IsPressedEvent && controllerEvent.Button == GameController.Buttons.North)
            {
                if (JewelCounterDialog)
                {
                    JewelCounterDialog.ToggleVisibility();
                }
            }
            else if ( controllerEvent.IsPressedEvent && controllerEvent.Button == GameController.Buttons.LeftStickClick )
            {
                ShowHelp();
            }//--=== Any other button closes the popup ===--
            else if (controllerEvent.IsPressedEvent && JewelCounterDialog && JewelCounterDialog.IsActive())
            {
                JewelCounterDialog.ToggleVisibility();
            }
        }
        ///////////////////////////
        return InputBlocked ? false : base.OnControllerEvent(controllerEvent);
    }

    public void ShowHelp()
    {
        GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink("soulforge"));
    }
}
