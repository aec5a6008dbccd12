/*
 * Shows one subscription offer with its heading, help texts, an optional resource line,
 * background, VIP points, a purchase button and a scrolling list of loot items, one per reward
 * group. Init binds the buttons and runs InitAsync on GWGameState.Inst. That coroutine fills the
 * widgets, waits for every loot item and the background texture, sets HasLoaded, then waits for
 * this object to become active and focuses the entry at showIndex. Update, OnControlSchemeChanged
 * and UpdateSelectedItemToIndex share showIndex, canScroll and buttonSelected. Together they let
 * an Xbox-style gamepad move the selection and scroll with the right stick while the purchase
 * button is selected.
 */
using UnityEngine;
using System.Collections;
using System;

public class OfferSubscriptionDisplay : MonoBehaviour
{
    public OfferLootItem LootItemPrefab;

    public UILabel Heading;
    public UILabel TopHelp;
    public UILabel BottomHelp;
    public UITexture KingdomBackground;
    public UILabel VIPPoints;
    public UITexture VIPIcon;
    public GWButton PurchaseButton;
    public UISprite PurchasedHighlight;
    public UILabel TaxMessageText;

    public UILabel TopHelpResourceText;
    public UILabel TopHelpResourceAmount;
    public UITexture TopHelpResourceImage;

    public UILabel PurchasedText;

    public GWScrollingList ScrollList;
    public GWButton HelpButton;

    protected OfferLootItem[] LootItemArray;

    /// <summary>
    /// Largest amount added to ScrollBarValue per frame, reached at full right-stick deflection.
    /// </summary>
    private const float MAX_SCROLL_SPEED = 0.005f;

    protected GWMenuElement parentMenu;
    /// <summary>
    /// Index of the focused loot entry. InitAsync points it at the last collected reward.
    /// </summary>
    protected int showIndex = 0;

    protected UIScrollView scrollView = null;
    protected bool canScroll = false;
    protected bool buttonSelected = false;

    public bool CanPurchase { get; protected set; }
    public bool HasLoaded { get; protected set; }
    public SubscriptionOfferData Data { get; protected set; }

    #region UnityMethods
    /// <summary>
    /// Paired with the unsubscribe in OnDestroy, so a destroyed display is no longer called on
    /// control scheme changes.
    /// </summary>
    private void Start()
    {
        GameController.OnPrimaryControlMethodChanged += OnControlSchemeChanged;
    }

    private void OnDestroy()
    {
        GameController.OnPrimaryControlMethodChanged -= OnControlSchemeChanged;
    }

    private void Awake()
    {
        scrollView = ScrollList.ScrollView;
    }
    #endregion


    /// <summary>
    /// Hosting InitAsync on GWGameState.Inst lets it run while this object is still inactive. The
    /// returned Coroutine lets a caller yield until InitAsync completes.
    /// </summary>
    public Coroutine Init(GWMenuElement parent, SubscriptionOfferData offerData, Action<GWShopData> buttonCallback)
    {
        parentMenu = parent;
        PurchaseButton.Init(parent);
        HelpButton.Init(parent);

        return GWGameState.Inst.StartCoroutine(InitAsync(offerData, buttonCallback));
    }


    protected virtual IEnumerator InitAsync(SubscriptionOfferData offerData, Action<GWShopData> buttonCallback)
    {
        HasLoaded = false;

        // With no offer the coroutine ends here and HasLoaded stays false.
        if (offerData == null)
            yield break;

        Data = offerData;
        CanPurchase = !offerData.HasPurchased;

        Heading.TextId(offerData.Heading);
        BottomHelp.TextId(offerData.BottomHelpText);

        bool showTopDisplay = (offerData.topDataDisplay != null);
        TopHelpResourceText.gameObject.SetActive(showTopDisplay);
        TopHelpResourceAmount.gameObject.SetActive(showTopDisplay);
        TopHelpResourceImage.gameObject.SetActive(showTopDisplay);
        TopHelp.TextId(offerData.TopHelpText);

        // With a top resource, the help text moves out of TopHelp into the resource label, next to
        // an "x"-prefixed amount and the reward's icon.
        if (showTopDisplay)
        {
            TopHelp.TextId(string.Empty);
            TopHelpResourceText.TextId(offerData.TopHelpText);
            TopHelpResourceAmount.TextId(string.Format("x{0}", offerData.topDataDisplay.Reward.LocalizeInt()));

            var r = RewardTypeConverters.ConvertRewardTypesToRewardType(offerData.topDataDisplay.GetRewardType(), offerData.topDataDisplay.RewardData);
            IconTextureHelper.SetTextureFromType(r.RewardType, r.Id, TopHelpResourceImage);
        }

        // Started here and awaited only at the end, so the background loads while the loot items
        // are being created.
        Coroutine setKingdomBackdropCoroutine = KingdomBackground.SetTextureName(offerData.BackgroundImage.FileName, offerData.BackgroundImage.FileBase, false, false, default(Rect), null, true);

        GWShopData thisShopData = offerData.ShopData;
        bool hasShopData = (thisShopData != null);

        VIPPoints.gameObject.SetActive(hasShopData);
        IconTextureHelper.SetTextureFromType(RewardType.VIPPoints, 0, VIPIcon);

        // CanPurchase and Data are read when the button is clicked, not when the handler is set.
        EventDelegate.Set(PurchaseButton.OnClick, delegate ()
            {
                if (!CanPurchase)
                    return;

                buttonCallback(Data.ShopData);
            });

        // An owned or unavailable offer gets a stripped, disabled button that uses
        // PurchasedHighlight as its highlight. Otherwise that highlight is hidden.
        if (!hasShopData || !CanPurchase)
        {
            PurchaseButton.Background.atlas = null;
            PurchaseButton.Label.gameObject.SetActive(false);
            PurchaseButton.Highlight = PurchasedHighlight;
            PurchaseButton.Disabled = true;
        }
        else
        {
            PurchasedHighlight.gameObject.SetActive(false);
        }

        PurchasedText.gameObject.SetActive(!hasShopData || !CanPurchase);

        if (thisShopData != null)
        {
            VIPPoints.TextId("[VIP_POINTS_AMOUNT]", thisShopData.VIPPoints);
            PurchaseButton.Label.TextId(thisShopData.GetCostString());
            TaxMessageText.TextId(thisShopData.TaxMessage);
        }

        if (!hasShopData)
            PurchasedText.TextId("[CANNOT_PURCAHSE]");
        else if (!CanPurchase)
            PurchasedText.TextId(offerData.GetPurchaseDescriptionMessage(true));

        showIndex = 0;
        if (offerData.OfferRewards != null)
        {
            // Rewards below itemsCollected are marked collected, and focus goes to the last of
            // them. With 3 collected, entries 0, 1 and 2 are collected and showIndex is 2.
            int itemsCollected = offerData.GetAmountItemsPurchased();
            showIndex = itemsCollected - 1;

            LootItemArray = new OfferLootItem[offerData.OfferRewards.Count];

            // Only when there are more rewards than fit on screen does the list keep its shown
            // entry visible and start on the last entry.
            bool keepEntryOnScreen = offerData.OfferRewards.Count > ScrollList.OnscreenElementCount;
            ScrollList.OverrideKeepItemOnScreen(offerData.OfferRewards.Count > ScrollList.OnscreenElementCount);

            UIDragScrollView dragScrollParent = ScrollList.GetComponent<UIDragScrollView>();
            for (int i = 0; i < offerData.OfferRewards.Count; ++i)
            {
                OfferLootItem itemSlot = ScrollList.gameObject.InstantiateChild(LootItemPrefab, LootItemPrefab.name + "_" + i);
                ScrollList.AddNewEntry(itemSlot);
                // Each slot gets the parent menu first, then its reward group.
                itemSlot.Init(parentMenu);
                itemSlot.Init(offerData.PackIndex, offerData.OfferRewards[i].Title, offerData.OfferRewards[i].Rewards, (i < itemsCollected), dragScrollParent);
                LootItemArray[i] = itemSlot;
            }

            if (keepEntryOnScreen)
            {
                ScrollList.SetShownEntryIndex(LootItemArray.Length - 1);
                ScrollList.KeepShownEntryOnscreen();
            }
            ScrollList.ItemSizer.ForceRefresh();
            OnControlSchemeChanged(GameController.PrimaryController.CurrentInputType);

            // Checks once per frame until every loot item reports HasLoaded, and always yields at
            // least one frame.
            bool isReady = false;
            while (!isReady)
            {
                isReady = true;
                for (int i = 0; i < LootItemArray.Length; i++)
                {
                    if (!LootItemArray[i].HasLoaded)
                    {
                        isReady = false;
                        break;
                    }
                }
                yield return null;
            }

            // Out-of-range values fall back to the first entry, such as -1 when nothing is
            // collected or -2 from the base item count.
            if (showIndex < 0 || showIndex >= LootItemArray.Length)
                showIndex = 0;

            if (LootItemArray.Length > 0)
                LootItemArray[showIndex].SetItemSelected(true);
        }

        yield return setKingdomBackdropCoroutine;

        // Set once items and background are ready, which can be before the object is active.
        HasLoaded = true;

        GameObject thisObject = (this.gameObject != null ? this.gameObject : null);
        // Waits until the object is active in the hierarchy. If it is destroyed meanwhile, Unity's
        // null comparison ends the wait and the coroutine exits without focusing.
        while (thisObject != null && !thisObject.activeInHierarchy)
            yield return null;

        if (thisObject == null)
            yield break;

        ScrollList.ItemSizer.ForceRefresh();

        StartCoroutine(ForceFocusOnIndexAsync(showIndex));
    }

    /// <summary>
    /// Refocuses the stored showIndex. Ignored until InitAsync has set HasLoaded.
    /// </summary>
    public void ResetSelectedIndex()
    {
        if (HasLoaded)
        {
            StartCoroutine(ForceFocusOnIndexAsync(showIndex));
        }
    }

    /// <summary>
    /// Scrolling is on only for an Xbox-style gamepad, while the purchase button is selected and
    /// the list can move. The help button is shown exactly when scrolling is on.
    /// </summary>
    protected void OnControlSchemeChanged(GameController.InputType newInputType)
    {
        canScroll = newInputType == GameController.InputType.gamepad_xbox && buttonSelected && ScrollList.ShouldMove;
        HelpButton.gameObject.SetActive(canScroll);
    }

    public void UpdateSelectedItem(int dir)
    {
        UpdateSelectedItemToIndex(showIndex + dir);
    }

    /// <summary>
    /// Does nothing unless canScroll. The index is clamped to the entry range, so with 5 entries 7
    /// becomes 4 and -1 becomes 0.
    /// </summary>
    public void UpdateSelectedItemToIndex(int index)
    {
        if (!canScroll)
            return;

        if (index < 0)
            index = 0;
        else if (index >= ScrollList.EntryCount)
            index = ScrollList.EntryCount - 1;

        showIndex = index;

        if (ScrollList.ScrollView.shouldMove)
            ScrollList.ShowEntry(showIndex);
    }

    /// <summary>
    /// Keeps the list's shown-entry override on while calling ShowEntry(focusIndex) at the end of
    /// each of frameRepeats frames (five by default), then releases the override.
    /// </summary>
    private IEnumerator ForceFocusOnIndexAsync(int focusIndex = 0, int frameRepeats = 5)
    {
        WaitForEndOfFrame endOfFrame = HelperFunctions.waitForEndOfFrame;
        ScrollList.OverrideKeepItemOnScreen(true);

        ScrollList.SetShownEntryIndex(int.MaxValue);
        ScrollList.KeepShownEntryOnscreen();
        for (int i = 0; i < frameRepeats; ++i)
        {
            if (ScrollList.ScrollView.shouldMove)
                ScrollList.ShowEntry(focusIndex);
            yield return endOfFrame;
        }

        ScrollList.OverrideKeepItemOnScreen(false);
    }

    protected void Update()
    {
        // The purchase button's selection is checked every frame, and a change re-runs
        // OnControlSchemeChanged to update canScroll.
        if (buttonSelected != PurchaseButton.Selected)
        {
            buttonSelected = PurchaseButton.Selected;
            OnControlSchemeChanged(GameInput.Inst.PrimaryController.CurrentInputType);
        }

        // DRAG SCROLL CONTAINERS DON'T WORK CORRECTLY WITH CONTROLLERS. THIS IS A WORK AROUND
        if (canScroll
            && GameInput.Inst.PrimaryController.CurrentInputType == GameController.InputType.gamepad_xbox)
        {
            GameController input = GameInput.Inst.PrimaryController;
            float amount = input.RightStick.x;

            // Right-stick x past the LeftStickDPadTolerance dead zone scales the step. At 0.5
            // deflection it adds 0.0025 to ScrollBarValue each frame, negated for negative x.
            float r = Mathf.Abs(amount);
            if (r >= input.LeftStickDPadTolerance)
            {
                float s = Mathf.Lerp(0, MAX_SCROLL_SPEED, r) * Mathf.Sign(amount);
                ScrollList.ScrollBarValue += s;
            }
        }
    }
}
