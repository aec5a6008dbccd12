/*
 * Shows one community item. Init stores the data and parent menu, sets up the rewards button and
 * starts a load coroutine. That coroutine starts the kingdom background and troop or pet portrait
 * loads together, sets the label and heading, then waits for every load before setting HasLoaded.
 * The time-remaining coroutines keep rewriting EventExpires from server time until stopped, and
 * the West controller button runs ButtonFunction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BaseCommunityItemElement : MonoBehaviour
{
    public UISprite Frame;
    public UITexture KingdomBackground;
    public UITexture TroopLeft;
    public UILabel Heading;
    public UILabel Message;
    public UILabel ButtonText;
    public GWButton GetRewardsButton;
    public GWSizer ButtonSizer;
    public UILabel EventExpires;
    /// <summary>
    /// Filled by InitBaseCoroutine from the data's KingdomId; stays null for an unknown kingdom,
    /// which SetBackgroundImage handles with a fallback.
    /// </summary>
    protected KingdomData kingdomData;

    protected BaseCommunityData thisData;

    /// <summary>
    /// Whether this control has loaded.
    /// </summary>
    /// <value>True if loaded.</value>
    public bool HasLoaded { get; set; }

    public bool IsBusy { get; set; }

    public GWMenu ParentMenu { get; protected set; }

    /// <summary>
    /// Data and parent are stored before loading starts, so GetMenuType and ButtonFunction work
    /// once Init returns; callers can yield the returned Coroutine to wait for loading.
    /// </summary>
    public Coroutine Init(GWMenu parent, BaseCommunityData baseData)
    {
        thisData = baseData;
        ParentMenu = parent;
        GetRewardsButton.Init(parent);
        return StartCoroutine(InitBaseCoroutine(baseData));
    }

    /// <summary>
    /// Returns this data's <see cref="BaseCommunityData.MenuType"/> value.
    /// </summary>
    public BaseCommunityData.MenuType GetMenuType()
    {
        return thisData.GetMenuType();
    }

    /// <summary>
    /// With loadComplete false the button label is skipped and HasLoaded stays false, so an
    /// override can run this shared part and finish loading itself.
    /// </summary>
    protected virtual IEnumerator InitBaseCoroutine(BaseCommunityData baseData, bool loadComplete = true)
    {
        HasLoaded = false;

        kingdomData = KingdomDataMgr.Inst.GetKingdomData(baseData.KingdomId);

        List<Coroutine> runningCoroutines = new List<Coroutine>();

        runningCoroutines.Add(SetBackgroundImage());

        int troopId = baseData.GetTroop();

        // Ids at or above START_PET_ID_INDEX are pets, ids from MIN_TROOP_NUMBER up to that are
        // troops, and lower ids load no portrait; an id with no data leaves TroopLeft as it was.
        if (troopId >= PetData.START_PET_ID_INDEX)
        {
            PetData troopData = PetDataMgr.Inst.GetPetData(troopId);
            if (troopData != null)
            {
                string troopFileBase = troopData.FileBase;

                runningCoroutines.Add(TroopLeft.SetTextureName(HelperFunctions.GetPetTextureFilePath(troopFileBase), troopFileBase, onTextureLoaded:
                    delegate 
                    { 
                        TroopLeft.FitInWidget(HelperFunctions.GetPetTextureFilePath(troopFileBase), troopFileBase, GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Center);
                    }, fitInWidgetAfterAsyncLoad: true));
            }
        }
        else if (troopId >= GWDataConstants.TroopData.MIN_TROOP_NUMBER)
        {
            GWTroopData troopData = GWTroopDataMgr.Inst.GetTroopData(troopId);
            if (troopData != null)
            {
                string troopFileBase = troopData.FileBase;

                runningCoroutines.Add(TroopLeft.SetTextureName(HelperFunctions.GetTroopTextureFilePath(troopFileBase), troopFileBase, onTextureLoaded:
                    delegate 
                    { 
                        // Troop art is anchored bottom-left, unlike pet art, which is centred.
                        TroopLeft.FitInWidget(HelperFunctions.GetTroopTextureFilePath(troopFileBase), troopFileBase, GWTextureManager_UITextureExtensions.HorizontalAnchor.Left, GWTextureManager_UITextureExtensions.VerticalAnchor.Bottom);
                    }, fitInWidgetAfterAsyncLoad: true));
            }
        }

        if (loadComplete)
        {
            SetButtonLabel();
        }

        Heading.TextId(baseData.GetHeading());

        // A null entry, as SetBackgroundImage can return, just waits one frame.
        for (int i = 0; i < runningCoroutines.Count; i++)
        {
            yield return runningCoroutines[i];
        }

        HasLoaded = loadComplete;
    }

    protected virtual Coroutine SetBackgroundImage()
    {
        KingdomData kingdomData = this.kingdomData;

        if (kingdomData == null)
        {
            // Unknown kingdoms fall back to the BrokenSpire background; if that is missing too, no
            // background is set and null is returned.
            kingdomData = KingdomDataMgr.Inst.GetKingdomData(KingdomIds.BrokenSpire);
        }
        if (kingdomData == null)
        {
            return null;
        }

        return HelperFunctions.SetTextureAndCalculateUVs(KingdomBackground, HelperFunctions.GetBackgroundTextureFilePath(kingdomData.FileBase), kingdomData.FileBase, true, null);
    }

    /// <summary>
    /// Refreshes once a minute until stopped. With 1 day 2 h 30 min left the ends-in tag gets 1, 2,
    /// 30; once TotalMinutes drops below zero the ended tag is shown.
    /// </summary>
    protected virtual IEnumerator UpdateTimeRemainingFull(DateTime endDate, string endsInTag = "[EVENT_ENDS_IN]",
        string endedTag = "[EVENT_HAS_ENDED]")
    {
        while (true)
        {
            TimeSpan eventExpires = endDate - GWGameState.Inst.ServerTime;
            if (eventExpires.TotalMinutes >= 0.0)
            {
                EventExpires.TextId(endsInTag, eventExpires.Days, eventExpires.Hours, eventExpires.Minutes);
            }
            else
            {
                EventExpires.TextId(endedTag);
            }
            yield return new WaitForSeconds(60f);
        }
    }

    /// <summary>
    /// Shows only the largest nonzero unit: 1 day 5 h shows days, 3 h 10 min shows hours. Past the
    /// end the parts turn negative, so 30 s past still shows 0 minutes and 90 s past shows the
    /// ended text.
    /// </summary>
    protected virtual IEnumerator UpdateTimeRemainingSale(DateTime endDate)
    {
        while (true)
        {
            TimeSpan eventExpires = endDate - GWGameState.Inst.ServerTime;
            if (eventExpires.Days > 0)
            {
                EventExpires.TextId("[SALE_ENDS_IN_DAYS]", eventExpires.Days);
            }
            else if (eventExpires.Hours > 0)
            {
                EventExpires.TextId("[SALE_ENDS_IN_HOURS]", eventExpires.Hours);
            }
            else if (eventExpires.Minutes >= 0)
            {
                EventExpires.TextId("[SALE_ENDS_IN_MINUTES]", eventExpires.Minutes);
            }
            else
            {
                EventExpires.TextId("[EVENT_HAS_ENDED]");
            }
            yield return HelperFunctions.WaitTwentySeconds;
        }
    }

    /// <summary>
    /// Sets the text on the button.
    /// </summary>
    /// <param name="buttonText">Text to use when displaying the button. Default: [CONTINUE]</param>
    public void SetButtonLabel(string buttonText = null)
    {
        if (string.IsNullOrEmpty(buttonText))
        {
            buttonText = "[CONTINUE]";
        }
        // The text is treated as a localisation key and looked up before display.
        buttonText = LocalizationMgr.Inst.GetEntry(buttonText);
        ButtonText.text = buttonText;
        ButtonSizer.ForceRefresh();
    }

    #region ControllerEvent and IControllerEventListener Implementation

    /// <summary>
    /// Only the West button is handled and consumed; returning false leaves other buttons to other
    /// handlers.
    /// </summary>
    public virtual bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (controllerEvent.Button == GameController.Buttons.West)
        {
            ButtonFunction();
            return true;
        }
        return false;
    }
    #endregion

    public virtual void ButtonFunction()
    {
        // Default action sends a blank event to the parent menu's back handler; ParentMenu is only
        // set once Init has run.
        ParentMenu.OnBackButtonEvent(new ControllerEvent());
    }

    #region Optional Overrides

    public virtual void OnItemEnter()
    {

    }

    public virtual void OnItemExit()
    {

    }

    #endregion
}
