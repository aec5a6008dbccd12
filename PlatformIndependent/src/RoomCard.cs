using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class RoomCard : GWButtonDraggable
{
    public UITexture CardImage;
    public UISprite[] CardBorders;
    public CardStyles CardStyle;
    public bool BlockOnClick;

    protected Dictionary<UIWidget, int> WidgetDepths;

    /// <summary>
    /// Null means not yet decided; InitDataAsync treats null as true, and SetProfileUpdates keeps
    /// this matching the event subscription.
    /// </summary>
    public bool? UpdateWithProfile = null;

    private bool DisableUpdateWithProfile = false;

    /// <summary>
    /// Used to determine what card styles there are.
    /// We are currently using different styles in each scenario, sometimes show a quantity label.
    /// </summary>
    public enum CardStyles
    {
        Room = 0, //Normal room type with :|: border.
        Team, //Team where |:|: border.
        Effect, //Looks more like a triptych, with |:| fill, split twice per row.
        Hunt = Effect,
        Scroll, //Full size card, with |:| fill, no splits.
        Count
    }

    /// <summary>
    /// The room data for this RoomCard to show.
    /// </summary>
    public RoomData CurrentRoomData { get; protected set; }

    /// <summary>
    /// The user room progress for this RoomCard to show if there is an instance of them for this RoomData at a point in time (could exist in the past).
    /// </summary>
    public RoomDataProgress CurrentRoomDataProgress { get; protected set; }

    /// <summary>
    /// The user data to reference for RoomCard info (Defaults to GWGameState.Inst.UserData if not user specified).
    /// </summary>
    public GWUserData LinkedUserData { get; protected set; }

    /// <summary>
    /// If the card should show a quantity.
    /// In some scenarios we want to show quantities (Enchantments/Titles).
    /// </summary>
    public bool ShowQuantity { get; protected set; }

    /// <summary>
    /// Whether the card is a live event card.
    /// </summary>
    public bool IsLiveEventCard
    {
        get
        {
            // Count works as the "no event" value, which is the default in InitData.
            return LiveEventType != LiveEventsData.EventType.Count;
        }
    }

    /// <summary>
    /// If the card is ready to be displayed.
    /// (There are multiple load routines that must be run).
    /// </summary>
    public bool IsReady { get; protected set; }

    public LiveEventsData.EventType LiveEventType { get; protected set; }

    public SimpleReward[] ExtraRoomRewards { get; protected set; }

    /// <summary>
    /// Returns the current room name.
    /// </summary>
    public string GetRoomName()
    {
        if (CurrentRoomData == null)
        {
            return null;
        }

        return CurrentRoomData.Name;
    }

    /// <summary>
    /// Quantity of room that the user has discovered
    /// </summary>
    public virtual int Quantity
    {
        get
        {
            return CurrentRoomDataProgress != null ? CurrentRoomDataProgress.Amount : 0;
        }
    }

    /// <summary>
    /// Rarity based on the room data.
    /// </summary>
    public virtual TroopRarity Rarity
    {
        get
        {
            // Reads rarity from progress, not CurrentRoomData, and falls back to Common when there
            // is no progress.
            return CurrentRoomDataProgress != null ? CurrentRoomDataProgress.RoomData.GetCardRarity() : TroopRarity.Common;
        }
    }

    /// <summary>
    /// Returns the current room ID.
    /// </summary>
    public int GetRoomID()
    {
        if (CurrentRoomData == null)
        {
            return 0;
        }

        return CurrentRoomData.Id;
    }

    /// <summary>
    /// Base depths must be captured before any SetUIDepth call, so they are read in Awake.
    /// </summary>
    private void Awake()
    {
        GetWidgetDepths();
    }

    /// <summary>
    /// Unsubscribes so GWGameState does not keep calling a destroyed card.
    /// </summary>
    private void OnDestroy()
    {
        SetProfileUpdates(false);
    }

    /// <summary>
    /// Reset the RoomCard for repooling. This gets run from the RoomCardMgr.
    /// </summary>
    public virtual void ResetData()
    {
        CurrentRoomData = null;
        CurrentRoomDataProgress = null;
        LinkedUserData = null;

        SetProfileUpdates(false);
        UpdateWithProfile = null;
    }

    /// <summary>
    /// Initialises the card just using the roomId.
    /// </summary>
    public Coroutine InitData(int roomId, bool showQuantity = false, GWUserData linkedUserData = null, SimpleReward[] extraRoomRewards = null)
    {
        RoomData roomData = RoomDataMgr.Inst.GetRoomData(roomId);
        return InitData(roomData, showQuantity, linkedUserData, extraRoomRewards);
    }

    /// <summary>
    /// Initialises the card just using a RoomData.
    /// </summary>
    public Coroutine InitData(RoomData roomData, bool showQuantity = false, GWUserData linkedUserData = null, SimpleReward[] extraRoomRewards = null)
    {
        if (roomData == null)
        {
            return null;
        }

        // With no user given, the game's own user data is used.
        if (linkedUserData == null)
        {
            linkedUserData = GWGameState.Inst.UserData;
        }

        RoomDataProgress roomProgress = linkedUserData.GetRoomProgress(roomData.Id);

        // A room the user has no progress for is shown as one copy.
        if (roomProgress == null)
        {
            roomProgress = new RoomDataProgress(roomData.Id, 1);
        }

        return InitData(roomProgress, showQuantity, linkedUserData, extraRoomRewards);
    }

    /// <summary>
    /// Initialises the card using a RoomDataProgress.
    /// </summary>
    public Coroutine InitData(RoomDataProgress roomProgress, bool showQuantity = false, 
        GWUserData linkedUserData = null, SimpleReward[] extraRoomRewards = null, LiveEventsData.EventType liveEventType = LiveEventsData.EventType.Count)
    {
        LinkedUserData = linkedUserData;
        ShowQuantity = showQuantity;
        LiveEventType = liveEventType;
        ExtraRoomRewards = extraRoomRewards;
        // Runs on GWGameState so the load still goes ahead while this card's object is inactive.
        return GWGameState.Inst.StartCoroutine(InitDataAsync(roomProgress));
    }

    protected IEnumerator InitDataAsync(RoomDataProgress roomProgress)
    {
        // Stays false until the texture load ends; a null progress leaves it false and hides the
        // card.
        IsReady = false;

        if (roomProgress == null)
        {
            SetVisible(false);
            yield break;
        }

        CurrentRoomDataProgress = roomProgress;
        CurrentRoomData = roomProgress.RoomData;

        if (LinkedUserData == null)
        {
            LinkedUserData = GWGameState.Inst.UserData;
        }

        // Only the game's own profile raises OnUserDataChanged here, so other users' cards never
        // subscribe; UpdateWithProfile set to false opts out.
        if (LinkedUserData == GWGameState.Inst.UserData && UpdateWithProfile.GetValueOrDefault(true))
        {
            SetProfileUpdates(true);
        }

        RefreshData();

        // Waits for the loaders in turn, and null entries are waited on for one frame.
        List<Coroutine> runningCoroutines = new List<Coroutine>();
        runningCoroutines.Add(SetCardTexture());
        for (int i = 0; i < runningCoroutines.Count; i++)
        {
            yield return runningCoroutines[i];
        }

        IsReady = true;
    }

    /// <summary>
    /// Swaps the progress without redrawing; call RefreshData to update the view.
    /// </summary>
    public virtual void UpdateProgress(RoomDataProgress newProgress)
    {
        if(newProgress == null)
        {
            return;
        }

        CurrentRoomDataProgress = newProgress;
    }

    public override void OnEnter()
    {
        if (Highlight != null)
        {
            Highlight.alpha = 0;
        }

        if (ButtonHighlight != null)
        {
            ButtonHighlight.Active = false;
        }
    }

    /// <summary>
    /// Updates information with any new data on the LinkedUserData or CurrentRoomData.
    /// </summary>
    public virtual void RefreshData()
    {
        if (CurrentRoomData == null)
        {
            return;
        }

        // Border colour comes from the room data's rarity, not from the Rarity property.
        SetCardBorders((int)CurrentRoomData.GetCardRarity());

        SetText();
    }

    protected virtual Coroutine SetCardTexture()
    {
        return null;
    }

    protected virtual void SetText()
    {

    }

    protected virtual void SetCardBorders(int rarity)
    {
        Color color = HelperFunctions.RarityToColor(rarity);

        if (CardBorders != null)
        {
            for (int i = 0; i < CardBorders.Length; i++)
            {
                CardBorders[i].color = color;
            }
        }
    }

    public void SetVisible(bool value)
    {
        gameObject.SetActive(value);
    }

    /// <summary>
    /// Caches each child widget's depth only once, including inactive ones, so SetUIDepth offsets
    /// from the prefab values and never adds twice.
    /// </summary>
    protected void GetWidgetDepths()
    {
        if (WidgetDepths == null)
        {
            WidgetDepths = new Dictionary<UIWidget, int>();
            UIWidget[] widgets = gameObject.GetComponentsInChildren<UIWidget>(true);
            foreach (UIWidget widget in widgets)
            {
                WidgetDepths.Add(widget, widget.depth);
            }
        }
    }

    /// <summary>
    /// Each widget gets its cached depth plus baseDepth; destroyed widgets are skipped.
    /// </summary>
    public void SetUIDepth(int baseDepth)
    {
        foreach (UIWidget widget in WidgetDepths.Keys)
        {
            if (widget == null)
            {
                continue;
            }

            widget.depth = WidgetDepths[widget] + baseDepth;
        }
    }

    public void SetUIDirty()
    {
        foreach(UIWidget widget in WidgetDepths.Keys)
        {
            if (widget == null)
            {
                continue;
            }

            widget.SetDirty();
        }
    }

    public void ParentHasChanged()
    {
        foreach (UIWidget widget in WidgetDepths.Keys)
        {
            if (widget == null)
            {
                continue;
            }

            widget.ParentHasChanged();
        }
    }

    /// <summary>
    /// Subscribes or unsubscribes at most once, using UpdateWithProfile as the flag, so RefreshData
    /// is never added twice.
    /// </summary>
    public void SetProfileUpdates(bool updates)
    {
        if (updates)
        {
            if (DisableUpdateWithProfile)
            {
                return;
            }

            // A null or false value both count as not subscribed.
            if (UpdateWithProfile == null || UpdateWithProfile == false)
            {
                UpdateWithProfile = true;

                if (GWGameState.Inst != null)
                {
                    GWGameState.Inst.OnUserDataChanged += RefreshData;
                }
            }
        }

        else
        {
            if (UpdateWithProfile == true)
            {
                UpdateWithProfile = false;

                if (GWGameState.Inst != null)
                {
                    GWGameState.Inst.OnUserDataChanged -= RefreshData;
                }
            }
        }
    }

    /// <summary>
    /// A click is sent as a South controller press on this element.
    /// </summary>
    public virtual void OnClicked()
    {
        if (BlockOnClick)
        {
            return;
        }

        Menu.SelectedElement = this;
        Menu.OnControllerEvent(new ControllerEvent(GameController.Buttons.South));
    }

    public void ReturnCard()
    {
        RoomCardMgr.ReturnRoomCard(this);
    }

    protected override void OnPress(bool isDown)
    {
    }
}
