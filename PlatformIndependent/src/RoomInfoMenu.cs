/*
 * Drives a menu that shows one room as three stacked cards: room, team, and an effect card that is
 * either a hunt or a scroll card. It also animates which card is in front. InitialiseMenuData
 * copies the menu data into fields and starts InitAsync on the global game state. That coroutine
 * fetches pooled cards, fills them, records their rest positions and scales, and sets
 * IsInitialized only once every load has finished. Controller input changes CardState, and
 * SetNewCardState turns each change into bounce animations, panel depth changes and help callouts.
 * For scroll rooms in a delve, a confirm dialog leads to UseScroll, which sends a request and then
 * removes the menu.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


public class RoomInfoMenu : GWMenu
{
    #region Events
    /// <summary>
    /// Starts with an empty handler, so raising it needs no subscriber.
    /// </summary>
    public event Action OnBackButtonPressed = delegate { };

    #endregion


    #region Variables
    /// <summary>
    /// These panels host the three cards; UpdateCardDepths rewrites their depths and the card
    /// animations move and scale their transforms.
    /// </summary>
    public UIPanel CardRoomPanel;
    public UIPanel CardTeamPanel;
    public UIPanel CardEffectPanel;

    /// <summary>
    /// Gradient overlays that fade out and back in while their card moves; FadeGradients picks one
    /// by card style.
    /// </summary>
    public UISprite RoomCardGradient;
    public UISprite TeamCardGradient;
    public UISprite EffectCardGradient;
    public GWSizer ButtonSizer;


    /// <summary>
    /// Cards taken from RoomCardMgr in InitAsync and given back in OnPop.
    /// </summary>
    protected RoomCard RoomSide;
    protected RoomCard TeamSide;
    protected RoomCard EffectSide;

	//CALLOUTS
	public TroopInfoMenu.Callout EquipCallout;
	public TroopInfoMenu.Callout CraftingCallout;
    public GWSizer HelpCalloutGroup;
    public TroopInfoMenu.HelpInfo HelpInfoCallout1;   
    public TroopInfoMenu.HelpInfo HelpInfoCallout2; 

    public GWButtonCurrency FightCallout;
    public GWButtonCurrency UseScrollCallout;   	
    public GameObject UserScrollInventoryGroup;
    public UITexture UserScrollInventoryItem;
    public UILabel UserScrollInventoryLabel;
    
    /// <summary>
    /// Rest positions and starting scales, captured once in InitAsync; every animation returns a
    /// card to these values.
    /// </summary>
    Vector3 RoomCardPosition;
    Vector3 TeamCardPosition;
	Vector3 EffectCardPosition;
    Vector3 TeamCardStartScale;
    Vector3 EffectCardStartScale;

    /// <summary>
    /// Offsets added to a card's rest position for the first half of its move, so the card swings
    /// out and comes back.
    /// </summary>
    Vector3 RoomCardMovementBounce = new Vector3(0, 400);
	Vector3 TeamCardMovementBounce = new Vector3(-300, 200);
	Vector3 EffectCardMovementBounce = new Vector3(300, 200);
	/// <summary>
	/// Scale given to the team or effect card while it is in front; the room card is never scaled.
	/// </summary>
	Vector3 SideCardFocusScale = new Vector3(0.95f, 0.95f);

    /// <summary>
    /// Handle of the help rotation coroutine, which runs on the global game state; ShowHelpCallouts
    /// and OnDestroy use it to stop that coroutine.
    /// </summary>
    Coroutine SwapInfoCoroutine = null;
    /// <summary>
    /// Parallel arrays built by UpdateHelpCalloutStrings; both have the same length, at least two,
    /// with null slots when fewer texts exist.
    /// </summary>
    string[] HelpTitleStrings = null;
    string[] HelpDescStrings = null;

    /// <summary>
    /// True when the effect card is a scroll card rather than a hunt card; it gates the scroll
    /// inventory, the use-scroll button and the scroll request.
    /// </summary>
    bool HasScrollCard = false;
    /// <summary>
    /// Stays -1 until InitAsync finds live event data for the delve; after that it is one of two
    /// ids, picked by whether this is the end room.
    /// </summary>
    int ScrollId = -1;
    /// <summary>
    /// -1 means the room is not shown as part of a delve; the fight and scroll actions require a
    /// value of 0 or more.
    /// </summary>
    int DelveRoomIndex = -1;
    int KingdomId = -1;

    /// <summary>
    /// Count acts as the "no live event" marker that IsLiveEvent tests.
    /// </summary>
    LiveEventsData.EventType LiveEventType = LiveEventsData.EventType.Count;
    int DelveId = -1;

    /// <summary>
    /// Set in InitAsync when DelveRoomIndex equals the delve's end room index; it picks boss points
    /// and the scroll id.
    /// </summary>
    bool IsEndRoom = false;
    #endregion

    #region Properties
    public TroopUsageHandler TroopUsageHandler { get; set; }

    public RoomCard.CardStyles CardState { get; protected set; }
	public bool IsInitialized { get; set; }
	protected int BasePanelDepth { get; set; }
	bool Busy { get; set; }
    bool IsOtherPlayersCard { get; set; }

    /// <summary>
    /// Adds Busy to the base blocking, so OnControllerEvent swallows input while Busy is set.
    /// </summary>
    public override bool InputBlocked
    {
        get
        {
            return base.InputBlocked || Busy;
        }
    }


    public int RoomId { get; protected set; }

    public RoomData RoomData { get; protected set; }

    public RoomDataProgress RoomDataProgress { get; protected set; }

    public bool _showCalloutButtons = false;

    /// <summary>
    /// Same as _showCalloutButtons &amp;&amp; RoomDataProgress != null: true only when the menu
    /// data asked for callouts and progress exists.
    /// </summary>
    public bool ShowCalloutButtons
    {
        get
        {
            return !(!_showCalloutButtons || RoomDataProgress == null);
        }        
    }

    private bool IsLiveEvent
    {
        get
        {
            return LiveEventType != LiveEventsData.EventType.Count;
        }
    }
    #endregion

    #region Overrides

    /// <summary>
    /// Copies the menu data into fields and starts initialisation. Data of any other type returns
    /// before Init, so nothing is set up here. Without callout buttons or a delve room, no element
    /// is selected at first.
    /// </summary>
    public override void InitialiseMenuData(GWMenuData menuData)
    {
        base.InitialiseMenuData(menuData);

        var roomInfoData = menuData as RoomInfoData;

        if (roomInfoData == null)
        {
            return;
        }

        RoomId = roomInfoData.RoomId;
        RoomData = roomInfoData.RoomData;
        RoomDataProgress = roomInfoData.RoomDataProgress;
        _showCalloutButtons = roomInfoData.ShowCalloutButtons;

        DelveRoomIndex = roomInfoData.DelveRoomIndex;
        KingdomId = roomInfoData.KingdomId;
        LiveEventType = roomInfoData.LiveEventType;
        DelveId = roomInfoData.DelveId;

        if (!ShowCalloutButtons || DelveRoomIndex < 0)
        {
            InitialSelectedElement = null;
        }

        Init(roomInfoData.InitialState);
    }

    /// <summary>
    /// Runs InitAsync on the global game state, not on this menu, so the menu's own
    /// StopAllCoroutines does not stop it. Unity runs a coroutine up to its first yield inside
    /// StartCoroutine, and InitAsync assigns the cards before that yield, so they exist by the time
    /// this returns.
    /// </summary>
    protected Coroutine Init(RoomCard.CardStyles onOpenCardState = RoomCard.CardStyles.Room)
    {
        return GWGameState.Inst.StartCoroutine(InitAsync(onOpenCardState));
    }
    protected IEnumerator InitAsync(RoomCard.CardStyles onOpenCardState = RoomCard.CardStyles.Room)
    {
        // Progress falls back from the menu data to the user's saved progress, then to a new
        // progress built from RoomId and 1. The cards therefore never get a null progress.
        if (RoomDataProgress == null)
        {
            RoomDataProgress = GWGameState.Inst.UserData.GetRoomProgress(RoomId);
        }        
        if (RoomDataProgress == null)
        {
            RoomDataProgress = new RoomDataProgress(RoomId, 1);
        }

        CardState = onOpenCardState;

        //Setup help strings
        UpdateHelpCalloutStrings();

        var runningCoroutines = new List<Coroutine>();


        // Card panel depths are offsets from this menu's own panel depth.
        BasePanelDepth = GetComponent<UIPanel>().depth;


        //Get and setup room card
        RoomSide = RoomCardMgr.GetRoomCard (CardRoomPanel.gameObject, RoomCard.CardStyles.Room, "CardRoom");
        TeamSide = RoomCardMgr.GetRoomCard (CardTeamPanel.gameObject, RoomCard.CardStyles.Team, "CardTeam");     

        //Get and setup room card
        var effectCardStyle = LiveEventType == LiveEventsData.EventType.TowerOfDoom ? RoomCard.CardStyles.Hunt : RoomCard.CardStyles.Scroll;

        EffectSide = RoomCardMgr.GetRoomCard(CardEffectPanel.gameObject, effectCardStyle, "Card" + effectCardStyle.ToString());
        HasScrollCard = effectCardStyle == RoomCard.CardStyles.Scroll;

        UserScrollInventoryGroup.SetActive(HasScrollCard);

        var extraRoomRewards = new List<SimpleReward>();
        // When no delve progress is found, IsEndRoom stays false and no bonus reward is added.
        var delveProgress = GWGameState.Inst.GetDelveDataProgress(DelveId);
        if (delveProgress != null)
        {
            IsEndRoom = DelveRoomIndex == delveProgress.EndRoomIndex;

            if (IsLiveEvent)
            {
                var liveEventData = GWGameState.Inst.GetLiveEventDataFromId(delveProgress.Id);
                if (liveEventData != null)
                {
                    if (liveEventData.Type == LiveEventsData.EventType.Delve)
                    {
                        var bonusSimpleReward = new SimpleReward();
                        bonusSimpleReward.Type = "liveEventPoints";
                        bonusSimpleReward.Data = (int)liveEventData.Type;
                        // Bonus live event points scale with the delve level, using boss points
                        // for the end room and base points otherwise. For example, 10 base points
                        // at level 3 give 30.
                        bonusSimpleReward.Amount = (IsEndRoom ? GWGameState.Inst.EconomyModel.DelveEventRoomPointsBoss : GWGameState.Inst.EconomyModel.DelveEventRoomPointsBase) * delveProgress.Level;
                        extraRoomRewards.Add(bonusSimpleReward);
                    }
                }
            }
        }

        if (HasScrollCard)
        {
            if (delveProgress != null)
            {
                var liveEventData = GWGameState.Inst.GetLiveEventDataFromId(delveProgress.Id);
                if (liveEventData != null)
                {
                    // The scroll id depends only on whether this is the end room. The label shows
                    // the user's count of that id, or "0" when none is recorded.
                    ScrollId = IsEndRoom ? 8 : 9;
                    runningCoroutines.Add(IconTextureHelper.SetTextureFromType(RewardType.LiveEventScroll, ScrollId, UserScrollInventoryItem));

                    UserScrollInventoryLabel.text = liveEventData.UserEventScrolls != null && liveEventData.UserEventScrolls.ContainsKey(ScrollId) ? liveEventData.UserEventScrolls[ScrollId].ToString() : "0";
                }
            }
            
            // The label keeps its earlier text when no live event data was found; if that text is
            // empty, the inventory group is hidden.
            if(string.IsNullOrEmpty(UserScrollInventoryLabel.text))
            {
                UserScrollInventoryGroup.SetActive(false);
            }

            // The use-scroll button starts disabled. It is enabled only for a live event whose
            // DelveId is above 3999 and whose user holds at least one scroll of ScrollId.
            UseScrollCallout.gameObject.SetActive(true);
            UseScrollCallout.SetCurrency(new GWButtonCurrency.RewardCost(RewardType.LiveEventScroll, ScrollId, 1), false);
            UseScrollCallout.Label.TextId("[USE_SCROLL]");
            UseScrollCallout.Disabled = true;

            if(IsLiveEvent && DelveId > 3999)
            {
                var liveEventData = GWGameState.Inst.GetLiveEventDataFromId(DelveId);
                if(liveEventData != null && liveEventData.UserEventScrolls != null && liveEventData.UserEventScrolls.ContainsKey(ScrollId) && liveEventData.UserEventScrolls[ScrollId] > 0)
                {
                    UseScrollCallout.Disabled = false;
                }
            }

            HelperFunctions.DoActionAtEndOfFrame(UseScrollCallout.CurrencyParent.ForceRefresh);
        }
        else
        {        
            // Hiding the button also splices it out of the controller navigation links, like
            // removing a node from a doubly linked list, so moving up or down skips it.
            UseScrollCallout.gameObject.SetActive(false);
            if (UseScrollCallout.LinkDown != null)
            {
                UseScrollCallout.LinkDown.LinkUp = UseScrollCallout.LinkUp;
            }
            if (UseScrollCallout.LinkUp != null)
            {
                UseScrollCallout.LinkUp.LinkDown = UseScrollCallout.LinkDown;
            }
        }



        // Each card is bound to this menu before its data is filled. All three InitData calls get
        // the same progress, and the same extra rewards or null when there are none.
        RoomSide.Init (this);
        TeamSide.Init (this);
        EffectSide.Init (this);

        var extraRoomRewardsArray = extraRoomRewards.Count > 0 ? extraRoomRewards.ToArray() : null;

        runningCoroutines.Add(RoomSide.InitData (RoomDataProgress, false, null, extraRoomRewardsArray, LiveEventType));
        runningCoroutines.Add(TeamSide.InitData (RoomDataProgress, false, null, extraRoomRewardsArray, LiveEventType));
        // A scroll card also needs the delve id and room index; the type check guards the cast in
        // case the pool returned another card type.
        if (HasScrollCard && EffectSide is RoomCardScroll)
        {
            runningCoroutines.Add((EffectSide as RoomCardScroll).InitData(RoomDataProgress, DelveId, DelveRoomIndex, false, null, extraRoomRewardsArray, LiveEventType));
        }
        else
        { 
            runningCoroutines.Add(EffectSide.InitData (RoomDataProgress, false, null, extraRoomRewardsArray, LiveEventType));
        }        
        RoomCardPosition = CardRoomPanel.transform.localPosition;
        TeamCardPosition = CardTeamPanel.transform.localPosition;
        EffectCardPosition = CardEffectPanel.transform.localPosition;
        TeamCardStartScale = CardTeamPanel.transform.localScale;
        EffectCardStartScale = CardEffectPanel.transform.localScale;

        RoomSide.gameObject.SetActive(true);
        TeamSide.gameObject.SetActive(true);
        EffectSide.gameObject.SetActive(true);

        // Depths, buttons and help are set up before the collected coroutines are awaited, so the
        // menu is laid out while textures and card data are still loading.
        UpdateCardDepths(onOpenCardState);
        UpdateButtonElements();
        ShowHelpCallouts();

        // Both subscriptions are removed in OnDestroy; UseScroll also removes the user data one
        // before its request.
        GWGameState.Inst.OnUserDataChanged += RefreshUI;

        GameController.OnPrimaryControlMethodChanged += OnControlMethodChanged;

        // Waiting on each coroutine in turn ends only after all of them are done, and only then is
        // IsInitialized set.
        for(var i = 0; i < runningCoroutines.Count; i++)
        {
            yield return runningCoroutines[i];
        }

        IsInitialized = true;
    }

    public bool IsShowingTutorials()
    {
        return false;
    }
        
    /// <summary>
    /// Stops both the menu's own coroutines and the help rotation running on the global game state.
    /// The null checks cover the case where the game state is already gone when the menu is
    /// destroyed.
    /// </summary>
    public void OnDestroy()
    {
        GameController.OnPrimaryControlMethodChanged -= OnControlMethodChanged;

        if (GWGameState.Inst != null)
        {
            GWGameState.Inst.OnUserDataChanged -= RefreshUI;
        }

        StopAllCoroutines();

        if (SwapInfoCoroutine != null && GWGameState.Inst != null)
        {
            GWGameState.Inst.StopCoroutine(SwapInfoCoroutine);
            SwapInfoCoroutine = null;
        }

        TroopUsageHandler = null;
    }


    public override void OnEnter()
    {
        base.OnEnter();

        ButtonSizer.ForceRefresh();
    }

    /// <summary>
    /// Returns the three pooled cards taken in InitAsync.
    /// </summary>
    public override void OnPop()
    {
        RoomSide.ReturnCard();
        TeamSide.ReturnCard();
        EffectSide.ReturnCard();
    }

    /// <summary>
    /// Always reports the event as handled; while input is blocked, the event is dropped without
    /// any action.
    /// </summary>
    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (InputBlocked)
        {
            return true;
        }

        if (controllerEvent.Button == GameController.Buttons.North)
        {
            OnClickCraftRoom();
        }
        if (controllerEvent.Button == GameController.Buttons.West)
        {
            OnClickEquipRoom();
        }
        else if (controllerEvent.Button == GameController.Buttons.DPadLeft || controllerEvent.Button == GameController.Buttons.DPadRight ||
            controllerEvent.Button == GameController.Buttons.LeftTrigger || controllerEvent.Button == GameController.Buttons.RightTrigger)
        {
            var newCardState = CardState;

            //Theres a hunt/scroll card so cycle through all three
            if(EffectSide.gameObject.activeSelf)
            {
                var invert = controllerEvent.Button == GameController.Buttons.DPadLeft || controllerEvent.Button == GameController.Buttons.LeftTrigger;
                var direction = invert ? 1 : -1;
                newCardState = (RoomCard.CardStyles)(((int)CardState + direction + 3) % 3);
            }
            else
            {
                //just toggle
                if(TeamSide.gameObject.activeSelf)
                {
                    newCardState = CardState == RoomCard.CardStyles.Room ? RoomCard.CardStyles.Team : RoomCard.CardStyles.Room;
                }
            }


            if (newCardState != CardState)
            {
                SetNewCardState(newCardState);
            }
        }
        else if (controllerEvent.IsConfirmButton)
        {
			
            // Confirming on a selected card brings it to the front. Its style is clamped into the
            // Room..Effect range of integer values, so a style outside that range maps to the
            // nearest end. The selection then goes back to the initial element.
            var roomCard = SelectedElement as RoomCard;
            if (roomCard != null)
            {
                var cardState = (RoomCard.CardStyles) Mathf.Clamp((int)roomCard.CardStyle, (int)RoomCard.CardStyles.Room, (int)RoomCard.CardStyles.Effect);

                if (cardState != CardState)
                {
                    SetNewCardState(cardState);
                }

                SelectedElement = InitialSelectedElement;
            }
            else
            {
                base.OnControllerEvent(controllerEvent);
            }
        }
        else if (controllerEvent.IsBackButton)
        {            
            // The base back handling runs before subscribers are told.
            OnBackButtonEvent(controllerEvent);
            if (OnBackButtonPressed != null) 
            {
                OnBackButtonPressed();
            }
        } 
        else
        {
			base.OnControllerEvent(controllerEvent);
		}
        return true;
    }



    /// <summary>
    /// CardState is updated first because ShowHelpCallouts reads it, while MoveCards receives both
    /// the new and the old state so it can animate from one to the other.
    /// </summary>
    void SetNewCardState(RoomCard.CardStyles newCardState)
    {
        var oldState = CardState;
        CardState = newCardState;
        MoveCards(CardState, oldState);

        ShowHelpCallouts();
    }
    #endregion


    #region MenuLogicFunctions

    /// <summary>
    /// If initialisation never started, Init runs first. The following RefreshUI then finds
    /// RoomSide set, because InitAsync assigns it before its first yield.
    /// </summary>
    public void RefreshUI(RoomCard.CardStyles onInitCardState)
    {
        if (!IsInitialized && RoomSide == null)
        {
            Init(onInitCardState);
        }

        RefreshUI();
    }

    /// <summary>
    /// Also the handler for OnUserDataChanged. It refreshes card data, restores the focus scale of
    /// a side card that is in front, reapplies rest depths for the current state, and updates the
    /// buttons and help.
    /// </summary>
    public void RefreshUI()
    {		
        if (!IsInitialized && RoomSide == null)
        {
            Init(RoomCard.CardStyles.Room);
        }

        // Unless the card is flagged as another player's, progress is read fresh from user data
        // each time. The lookup can give null, as the fallback in InitAsync shows, and that value
        // is passed on as is.
        if (!IsOtherPlayersCard)
        {
            var newProgress = GWGameState.Inst.UserData.GetRoomProgress(RoomId);
            RoomSide.UpdateProgress(newProgress);
            TeamSide.UpdateProgress(newProgress);
            EffectSide.UpdateProgress(newProgress);
        }

        RoomSide.RefreshData();
        TeamSide.RefreshData();        
        EffectSide.RefreshData();
        switch (CardState)
        {
            case RoomCard.CardStyles.Team:
			CardTeamPanel.transform.localScale = SideCardFocusScale;
			break;
            case RoomCard.CardStyles.Effect:
			CardEffectPanel.transform.localScale = SideCardFocusScale;
			break;

		default:
			break;
		}

        UpdateCardDepths(CardState);

        UpdateButtonElements();
        ShowHelpCallouts();
    }

    /// <summary>
    /// With callout buttons, the fight and scroll buttons appear only for delve rooms. Otherwise
    /// the fight button is hidden, and the scroll button shows only for a delve room that is not
    /// complete, taking the selection. The equip and crafting callouts are hidden in both cases.
    /// </summary>
    public void UpdateButtonElements()
    {
        var showButtons = ShowCalloutButtons;
        if(showButtons)
        {
            FightCallout.gameObject.SetActive(DelveRoomIndex >= 0);
            UseScrollCallout.gameObject.SetActive(DelveRoomIndex >= 0 && HasScrollCard);
        }
        else
        {
            var delveProgress = GWGameState.Inst.GetDelveDataProgress(DelveId);
            if (delveProgress != null)
            {                
                // DelveRoomIndex indexes the delve's Rooms; the >= 0 test comes first, so && skips
                // the lookup for -1.
                UseScrollCallout.gameObject.SetActive(DelveRoomIndex >= 0 && HasScrollCard && delveProgress.Rooms[DelveRoomIndex].Status != DelveRoomData.RoomStatus.Complete);
                if(UseScrollCallout.gameObject.activeSelf)
                {
                    SelectedElement = UseScrollCallout;
                }
            }
            else
            {
                UseScrollCallout.gameObject.SetActive(false);
            }
            FightCallout.gameObject.SetActive(false);
        }


        EquipCallout.SetActive (false);
        CraftingCallout.SetActive (false);

        HelperFunctions.DoActionAtEndOfFrame(ButtonSizer.ForceRefresh);
    }
    /// <summary>
    /// Moves one card in two equal halves: out to the rest position plus the bounce offset with
    /// ease-in, then back with ease-out. Depths switch at the midpoint, so the card passes in front
    /// while it is swung out. Example with moveDuration 0.2: each half is 0.1 and the gradient
    /// fade-out lasts 0.06; in the second half the fade-in waits 0.04 and lasts 0.15.
    /// </summary>
    IEnumerator MoveCards(GameObject target, Vector3 endPosition, Vector3 moveAmount, float moveDuration, Vector3 scaleTarget, RoomCard.CardStyles currCardState, RoomCard.CardStyles lastCardState, bool fadeGradients)
    {
        float eachMoveDuration = moveDuration / 2f;
        iTween.MoveTo(target, iTween.Hash("islocal", true, "x", endPosition.x + moveAmount.x, "y", endPosition.y + moveAmount.y, "easetype", iTween.EaseType.easeInQuad, "time", eachMoveDuration));
		
        SoundManager.Inst.PlayByPath("Sounds/FX/CardChange");
        // Vector3.zero means no scaling; moves of the room card pass zero.
        if (scaleTarget != Vector3.zero)
        {
            ScaleCard(target, scaleTarget, moveDuration);
        }

        float fadeDuration = eachMoveDuration * 0.6f;
        if (fadeGradients)
        {
            FadeGradients(currCardState, 0, fadeDuration, 0);
            // When the room card comes back to the front from a side card, that side card's
            // gradient fades along with it.
            if(currCardState != lastCardState && currCardState == RoomCard.CardStyles.Room)
            {
                FadeGradients(lastCardState, 0, fadeDuration, 0);
            }
        }
        yield return new WaitForSeconds(eachMoveDuration);

        // This runs on the global game state, so the menu may be destroyed during the wait.
        // Unity's overloaded == reports a destroyed object as null, and the rest is then skipped.
        if(null == target)
        {
            yield break;
        }
        UpdateCardDepths(currCardState, lastCardState);

        iTween.MoveTo(target, iTween.Hash("islocal", true, "x", endPosition.x, "y", endPosition.y, "easetype", iTween.EaseType.easeOutQuad, "time", eachMoveDuration));

        if (fadeGradients)
        {
            var fadeDelay = eachMoveDuration - fadeDuration;
            fadeDuration = moveDuration * 0.75f;
            FadeGradients(currCardState, 1, fadeDuration, fadeDelay);
            if(currCardState != lastCardState && currCardState == RoomCard.CardStyles.Room)
            {
                FadeGradients(lastCardState, 1, fadeDuration, 0);
            }
        }
    }

    /// <summary>
    /// Starts the animations for a state change. previousState keeps the real old state, which is
    /// used to scale the old card back; lastState may be replaced below and is what the depth logic
    /// sees.
    /// </summary>
    void MoveCards(RoomCard.CardStyles currentState, RoomCard.CardStyles lastState)
	{
        var lastCardScaleTime = 0.2f;
        var previousState = lastState;

        //If we change from one side card directly to another we need a special case
        if (currentState == RoomCard.CardStyles.Team && lastState == RoomCard.CardStyles.Effect ||
            currentState == RoomCard.CardStyles.Effect && lastState == RoomCard.CardStyles.Team)
        {
            lastState = RoomCard.CardStyles.Room;
            lastCardScaleTime = 0.15f;

            //Move the room card backward for a bit
            GWGameState.Inst.StartCoroutine(MoveCards(CardRoomPanel.gameObject, RoomCardPosition, RoomCardMovementBounce, 0.15f, Vector3.zero, currentState, lastState, false));

            //Fade out
            var lastCardScaleTimeHalf = lastCardScaleTime * 0.5f;
            FadeGradients(RoomCard.CardStyles.Room, 0f, lastCardScaleTimeHalf * 0.6f, 0f);

            //Fade back in
            HelperFunctions.DoActionAfterDelay(() =>
            {
                FadeGradients(RoomCard.CardStyles.Room, 1, lastCardScaleTime * 0.75f, 0);        
            }, lastCardScaleTimeHalf + (lastCardScaleTimeHalf - lastCardScaleTime * 0.6f));

        }

        // Only a side card is scaled back; leaving Room needs no scaling.
        switch (previousState)
        {
            case RoomCard.CardStyles.Team:
            ScaleCard(CardTeamPanel.gameObject, TeamCardStartScale, lastCardScaleTime);
            break;
            case RoomCard.CardStyles.Effect:
            ScaleCard(CardEffectPanel.gameObject, EffectCardStartScale, lastCardScaleTime);
            break;
        }
        // Each move lasts 0.2 seconds, and only side cards get the focus scale.
        switch (currentState)
        {
            case RoomCard.CardStyles.Room:
			GWGameState.Inst.StartCoroutine(MoveCards(CardRoomPanel.gameObject, RoomCardPosition, RoomCardMovementBounce, 0.2f, Vector3.zero, currentState, lastState, true));
			break;
            case RoomCard.CardStyles.Team:
			GWGameState.Inst.StartCoroutine(MoveCards(CardTeamPanel.gameObject, TeamCardPosition, TeamCardMovementBounce, 0.2f, SideCardFocusScale, currentState, lastState, true));
			break;
            case RoomCard.CardStyles.Effect:
			GWGameState.Inst.StartCoroutine(MoveCards(CardEffectPanel.gameObject, EffectCardPosition, EffectCardMovementBounce, 0.2f, SideCardFocusScale, currentState, lastState, true));
			break;
		}
	}

    /// <summary>
    /// Fades all three gradients with one shared set of iTween parameters.
    /// </summary>
    void FadeGradients (float alpha, float duration, float delay)
	{
		Hashtable hash = iTween.Hash("alpha", alpha, "delay", delay, "time", duration);
		iTween.FadeTo (RoomCardGradient.gameObject, hash);
		iTween.FadeTo (TeamCardGradient.gameObject, hash);
		iTween.FadeTo (EffectCardGradient.gameObject, hash);
	}

    /// <summary>
    /// Fades one gradient chosen by card style; a style that matches none of the three cases fades
    /// nothing.
    /// </summary>
    void FadeGradients(RoomCard.CardStyles cardState, float alpha, float duration, float delay)
    {
        Hashtable hash = iTween.Hash("alpha", alpha, "delay", delay, "time", duration);
        switch (cardState)
        {
            case RoomCard.CardStyles.Room:
                iTween.FadeTo(RoomCardGradient.gameObject, hash);
                break;
            case RoomCard.CardStyles.Team:
                iTween.FadeTo(TeamCardGradient.gameObject, hash);
                break;
            case RoomCard.CardStyles.Effect:
                iTween.FadeTo(EffectCardGradient.gameObject, hash);
                break;
        }
    }

    /// <summary>
    /// Only x and y are animated; z keeps its current value.
    /// </summary>
    void ScaleCard(GameObject target, Vector3 scaleTarget, float time)
    {
        iTween.ScaleTo(target, iTween.Hash("islocal", true, "x", scaleTarget.x, "y", scaleTarget.y, "easetype", iTween.EaseType.easeOutQuad, "time", time));
    }



	/// <summary>
	/// Depths during a move: all three start at base + 1, the previous front card gets + 1 and the
	/// new one + 2. Example with base 10 going from Room to Team: team 13, room 12, effect 11. If
	/// both states are the same, that card ends at base + 4.
	/// </summary>
	void UpdateCardDepths(RoomCard.CardStyles cardState, RoomCard.CardStyles lastCardState)
	{
		CardTeamPanel.depth = BasePanelDepth + 1;
		CardRoomPanel.depth = BasePanelDepth + 1;
		CardEffectPanel.depth = BasePanelDepth + 1;

		switch (lastCardState)
		{
            case RoomCard.CardStyles.Team:
			CardTeamPanel.depth += 1;
			break;
            case RoomCard.CardStyles.Room:
			CardRoomPanel.depth += 1;
			break;
            case RoomCard.CardStyles.Effect:
			CardEffectPanel.depth += 1;
			break;
		default:
			break;
		}

		switch (cardState)
		{
            case RoomCard.CardStyles.Team:
			CardTeamPanel.depth += 2;
			break;
            case RoomCard.CardStyles.Room:
			CardRoomPanel.depth += 2;
			break;
            case RoomCard.CardStyles.Effect:
			CardEffectPanel.depth += 2;
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Rest depths put the chosen card on top at base + 3, and the room card at base + 2 whenever
	/// it is not on top; a style outside the three cases changes nothing.
	/// </summary>
	void UpdateCardDepths (RoomCard.CardStyles cardState)
	{
		switch (cardState)
		{
            case RoomCard.CardStyles.Room:
			CardTeamPanel.depth = BasePanelDepth + 2;
			CardRoomPanel.depth = BasePanelDepth + 3;
			CardEffectPanel.depth = BasePanelDepth + 1;
			break;
            case RoomCard.CardStyles.Team:
			CardTeamPanel.depth = BasePanelDepth + 3;
			CardRoomPanel.depth = BasePanelDepth + 2;
			CardEffectPanel.depth = BasePanelDepth + 1;
			break;
            case RoomCard.CardStyles.Effect:
			CardTeamPanel.depth = BasePanelDepth + 1;
			CardRoomPanel.depth = BasePanelDepth + 2;
			CardEffectPanel.depth = BasePanelDepth + 3;
			break;
		}
	}

	public void OnClickCraftRoom()
    {
		

	}

	public void OnClickEquipRoom()
    {
        
	}

    /// <summary>
    /// Runs only for callout rooms inside a delve. The battle mode depends on IsLiveEvent, and the
    /// launch path reads the mode back from the game state. A live event with no data for
    /// LiveEventType launches nothing.
    /// </summary>
    public void OnClickFightDelve()
    {
        if (ShowCalloutButtons && DelveRoomIndex >= 0)
        {
            var battle = HeroUtilities.GetRoomAsKingdomBattle(RoomDataProgress.RoomData, KingdomId, DelveRoomIndex);

            GWGameState.Inst.SetCurrentBattle(battle, IsLiveEvent ? GWGameState.BattleModes.LiveEvents : GWGameState.BattleModes.Delve, HeroUtilities.GetRoomTeam(RoomDataProgress.RoomData, RoomDataProgress.Level));
            if (GWGameState.Inst.BattleMode == GWGameState.BattleModes.LiveEvents)
            {                    
                var liveEventData = GWGameState.Inst.GetLiveEventData(LiveEventType);
                if(liveEventData != null)
                {
                    GWMenuSuperSystem.Inst.LaunchLiveEventsPuzzleIntroMode(LiveEventType, liveEventData.Id, DelveRoomIndex);
                }
            }
            else
            {
                GWMenuSuperSystem.Inst.LaunchPuzzleIntro(PuzzleIntroMenu.Modes.Delve);
            }
        }
    }

    public void OnClickUseScroll()
    {
        if(UseScrollCallout.gameObject.activeInHierarchy && HasScrollCard && DelveRoomIndex >= 0)
        {
            // The message key is built with ScrollId as two digits; for example, 9 gives
            // "[USE_SCROLL09_CONFIRM]".
            MessageDialog.ShowMessage("[CONFIRM]", string.Format("[USE_SCROLL{0:D2}_CONFIRM]", ScrollId), "[NO]", "[YES]", OnConfirmUseScroll);
        }
    }

    #endregion


    #region HelpFunction

    /// <summary>
    /// Help text shows only while the effect card is in front and it is not a scroll card. Any
    /// running rotation and its fades are stopped first, so repeated state changes never stack
    /// rotations.
    /// </summary>
    void ShowHelpCallouts()
    {
        var showHelpInfo = CardState == RoomCard.CardStyles.Effect;

        if(SwapInfoCoroutine != null)
        {
            iTween.Stop(HelpInfoCallout1.Background.gameObject, true);
            iTween.Stop(HelpInfoCallout2.Background.gameObject, true);
            GWGameState.Inst.StopCoroutine(SwapInfoCoroutine);
            SwapInfoCoroutine = null;
        }

        HelpCalloutGroup.gameObject.SetActive (showHelpInfo && !HasScrollCard);
        if (showHelpInfo)
        {
            // This runs on the global game state and not on this menu, so StopAllCoroutines in
            // OnDestroy does not stop it. Only the handle stored here can stop it, through the
            // global game state.
            SwapInfoCoroutine = GWGameState.Inst.StartCoroutine(SwapHelpInfo());
        }
    }

    /// <summary>
    /// Collects ally then enemy traits, then ally then enemy affix spells, skipping affixes with no
    /// spell. The arrays get at least two slots; for example, one trait and no affixes gives length
    /// 2 with a null second slot, which hides the second callout. Only the first two entries go to
    /// the callouts here; SwapHelpInfo rotates through the rest.
    /// </summary>
    void UpdateHelpCalloutStrings()
    {
        var allTraits = new List<string>(RoomData.AllyTraits);
        allTraits.AddRange(RoomData.EnemyTraits);
        var allAffixIds = new List<int>(RoomData.AllyAffixes);
        allAffixIds.AddRange(RoomData.EnemyAffixes);

        var titles = new List<string>();
        var descriptions = new List<string>();

        for(var traitPos = 0; traitPos < allTraits.Count; traitPos++)
        {
            titles.Add(LocalizationMgr.Inst.GetEntry (HelperFunctions.GetLocalizedTraitNameTag(allTraits[traitPos])));
            descriptions.Add(LocalizationMgr.Inst.GetEntry (HelperFunctions.GetLocalizedTraitDescTag(allTraits[traitPos])));
        }

        for(var affixPos = 0; affixPos < allAffixIds.Count; affixPos++)
        {
            var spell = GWGameState.Inst.WorldData.GetSpell(allAffixIds[affixPos]);
            if (spell != null)
            {
                titles.Add(spell.LocalizedName);

                descriptions.Add(LocalizationMgr.Inst.GetEntry (spell.Description));
            }
        }

        HelpTitleStrings = new string[Mathf.Max(2,titles.Count)];
        HelpDescStrings = new string[HelpTitleStrings.Length];

        for(var i = 0; i < HelpTitleStrings.Length; i++)
        {
            if (titles.Count > i)
            {
                HelpTitleStrings[i] = titles[i];
            }
            if (descriptions.Count > i)
            {
                HelpDescStrings[i] = descriptions[i];
            }            

            TroopInfoMenu.HelpInfo helpInfo = null;
            switch(i)
            {
                case 0: helpInfo = HelpInfoCallout1; break;
                case 1: helpInfo = HelpInfoCallout2; break;
            }

            if(helpInfo != null)
            {
                if(string.IsNullOrEmpty(HelpTitleStrings[i]))
                {
                    helpInfo.SetActive(false);
                }
                else
                {
                    helpInfo.SetActive(true);
                    helpInfo.Init(HelpTitleStrings[i], HelpDescStrings[i]);
                }
            }
        }

        HelpCalloutGroup.ForceRefresh();
    }

    /// <summary>
    /// Rotates help text through the two callouts every delay seconds, with fades. With two or
    /// fewer entries it resets the alphas and ends. With four entries the callouts show 0,1 then
    /// 2,3 then 0,1 again. With three entries only the second callout fades: it alternates between
    /// 1 and 2 while the first keeps 0.
    /// </summary>
    IEnumerator SwapHelpInfo(float delay = 5f, float fadeDuration = 0.35f)
    {
        var SpellHelp1Object = HelpInfoCallout1.Background.gameObject;
        var SpellHelp2Object = HelpInfoCallout2.Background.gameObject;

        iTween.Stop(SpellHelp1Object, true);
        iTween.Stop(SpellHelp2Object, true);

        HelpInfoCallout1.ResetAlpha();
        HelpInfoCallout2.ResetAlpha();

        if (HelpTitleStrings.Length <= 2)
        {
            // Clearing the handle records that no rotation is running.
            SwapInfoCoroutine = null;            
            yield break;
        }
        else
        {           
            var countIs3 = (HelpTitleStrings.Length == 3);                        

            var currentIndex = 1;
            while (true)
            {
                yield return new WaitForSeconds(delay);

                // swapBothImages is false when currentIndex is second to last, so only the second
                // callout advances, onto the last entry.
                var swapBothImages = !(currentIndex == HelpTitleStrings.Length - 2);

                if(swapBothImages && !countIs3)
                {
                    iTween.FadeTo(SpellHelp1Object, 0f, fadeDuration);
                }
                iTween.FadeTo(SpellHelp2Object, 0f, fadeDuration);

                yield return new WaitForSeconds(fadeDuration);

                if (swapBothImages)
                {                    
                    currentIndex = (currentIndex + 1) % HelpTitleStrings.Length;
                    HelpInfoCallout1.Init(HelpTitleStrings[currentIndex], HelpDescStrings[currentIndex]);
                    iTween.FadeTo(SpellHelp1Object, 1f, fadeDuration);
                }
                currentIndex = (currentIndex + 1) % HelpTitleStrings.Length;
                HelpInfoCallout2.Init(HelpTitleStrings[currentIndex], HelpDescStrings[currentIndex]);
                iTween.FadeTo(SpellHelp2Object, 1f, fadeDuration);

                yield return new WaitForSeconds(fadeDuration);
            }
        }
	}
    #endregion

    /// <summary>
    /// Only result 1 starts the request, which runs behind a loading screen; any other result does
    /// nothing.
    /// </summary>
    void OnConfirmUseScroll(int results)
    {
        if(results == 1)
        {
            GWMenuSuperSystem.Inst.DoWithLoadingScreen(GWGameState.Inst.StartCoroutine(UseScroll()));
        }
    }

    /// <summary>
    /// Sends the scroll request, then removes this menu and waits for menu transitions to end
    /// before showing rewards. Without a loader, or with a negative DelveId, it stops at once. The
    /// user data subscription is dropped first, so data changes caused by the request no longer
    /// refresh this menu while it is being removed.
    /// </summary>
    IEnumerator UseScroll()
    {
        var useScrollLoader = GWLiveEventUseScrollLoader.Inst;

        if(useScrollLoader == null || DelveId < 0)
        {
            yield break;
        }

        if (GWGameState.Inst != null)
        {
            GWGameState.Inst.OnUserDataChanged -= RefreshUI;
        }

        yield return useScrollLoader.DoRequest(DelveId, ScrollId, DelveRoomIndex);

        // On a failed request the menu stays open and no rewards are shown.
        if (useScrollLoader.GetFailed())
        {
            yield break;
        }

        yield return MenuSystem.RemoveMenu(this);
        while(MenuSystem.Transitioning){ yield return null; }

        // Rewards are shown from the simple reward list when present; when only unlock data
        // exists, ShowAllUnlocks gets null.
        if (useScrollLoader.LoadResult.result.SimpleRewardArray != null)
        {
            GWMenuSuperSystem.Inst.ShowAllUnlocks(useScrollLoader.LoadResult.result.SimpleRewardArray);
        }
        else if(useScrollLoader.LoadResult.result.UnlockDataArray != null)
        {
            GWMenuSuperSystem.Inst.ShowAllUnlocks(null);
        }
        
    }



    #region Static Helper Functions

    /// <summary>
    /// Deferred through DoActionAtEndOfFrame; each callout's visibility then follows its parent's
    /// active state, and the button row is refreshed.
    /// </summary>
    public void OnControlMethodChanged(GameController.InputType newControlScheme)
    {
        HelperFunctions.DoActionAtEndOfFrame(()=>
        {
            if(EquipCallout.Parent != null)
            {
                EquipCallout.SetActive(EquipCallout.Parent.gameObject.activeSelf);
            }
            if(CraftingCallout.Parent != null)
            {
                CraftingCallout.SetActive(CraftingCallout.Parent.gameObject.activeSelf);
            }

            ButtonSizer.ForceRefresh();
        });
    }

    /// <summary>
    /// Menu data read by InitialiseMenuData. The three constructors start from a room id, room data
    /// or progress. Only the progress one sets the delve, kingdom and live event fields, which
    /// otherwise keep their -1 and Count defaults.
    /// </summary>
    public class RoomInfoData : GWMenuData
    {
        public int RoomId;
        public RoomData RoomData;
        public RoomDataProgress RoomDataProgress;

        public RoomCard.CardStyles InitialState;

        public bool ShowCalloutButtons;

        public int DelveRoomIndex = -1;
        public int KingdomId = -1;

        public LiveEventsData.EventType LiveEventType = LiveEventsData.EventType.Count;
        public int DelveId = -1;

        public RoomInfoData(int roomId, RoomCard.CardStyles initialState = RoomCard.CardStyles.Room, bool showCalloutButtons = false)
        {
            InitialState = initialState;

            RoomId = roomId;
            RoomData = RoomDataMgr.Inst.GetRoomData(RoomId);
            RoomDataProgress = GWGameState.Inst.UserData.GetRoomProgress(RoomId);

            ShowCalloutButtons = showCalloutButtons;
        }

        /// <summary>
        /// Null room data returns early and leaves every field at its default, including RoomId 0
        /// and RoomData null.
        /// </summary>
        public RoomInfoData(RoomData roomData, RoomCard.CardStyles initialState = RoomCard.CardStyles.Room, bool showCalloutButtons = false)
        {
            if (roomData == null)
            {
                return;
            }

            InitialState = initialState;

            RoomData = roomData;
            RoomId = roomData.Id;
            RoomDataProgress = GWGameState.Inst.UserData.GetRoomProgress(RoomId);

            ShowCalloutButtons = showCalloutButtons;
        }

        /// <summary>
        /// Null progress returns early, as in the constructor above. Otherwise RoomId and RoomData
        /// are taken from the progress, so they always match it.
        /// </summary>
        public RoomInfoData(RoomDataProgress roomDataProgress, int delveRoomIndex = -1, int kingdomId = -1, RoomCard.CardStyles initialState = RoomCard.CardStyles.Room, bool showCalloutButtons = false, LiveEventsData.EventType liveEventType = LiveEventsData.EventType.Count, int delveId = -1)
        {
            if (roomDataProgress == null)
            {
                return;
            }

            InitialState = initialState;

            RoomDataProgress = roomDataProgress;
            RoomData = roomDataProgress.RoomData;
            RoomId = roomDataProgress.RoomId;

            KingdomId = kingdomId;

            ShowCalloutButtons = showCalloutButtons;

            DelveRoomIndex = delveRoomIndex;
            LiveEventType = liveEventType;
            DelveId = delveId;
        }
    }
    #endregion
}
