/*
 * A Unity panel that shows one offer. Init stores the parent menu and a BaseOfferStorage, then
 * runs a coroutine that fills the labels, purchase button and help text. That coroutine creates
 * one OfferLootItem per reward row in the scroll list, waits until all of them report loaded, and
 * then selects the current row. Until HasLoaded is set, every controller event is swallowed.
 * Afterwards the D-pad moves the selection, confirm starts a purchase (a confirmation dialog for
 * in-game currency, a direct call for real money), and West goes to the selected loot item.
 * FadeScrollPanel keeps at most one fade of the scroll panel running.
 */
using System;
using System.Collections;
using UnityEngine;

public class OfferItem : MonoBehaviour
{
    public enum OfferType
    {
        StoreBundle,
        GrowthPack,
        PathToGlory,
        /// <summary>
        /// Used as the number of real values.
        /// </summary>
        Count // number of OfferTypes, keep at bottom
    }

    public OfferLootItem LootItemPrefab;
    public UILabel Heading;
    public UILabel SubTitle;
    public UILabel VIPPoints;
    public UILabel HelpText;
    public UITexture BackgroundTexture;
    public GWButtonScrollingList ScrollList;
    public UIPanel ScrollListPanel;
    public GameObject PurchaseGroup;
    public GWButton PurchaseButton;
    public GameObject HasPurchasedGroup;
    public UILabel HasPurchasedText;

    private GWMenu parentMenu;
    private BaseOfferStorage thisOffer;
    protected OfferLootItem[] LootItemArray;
    /// <summary>
    /// Index into LootItemArray of the selected row. It starts at the number of collected rewards.
    /// </summary>
    private int currentIndex;
    /// <summary>
    /// Handle of the running fade, kept so a new fade can stop it.
    /// </summary>
    private Coroutine fadingScrollPanel;

    public bool HasLoaded { get; set; }

    public bool IsBusy { get; set; }

    public bool CanPurchase { get; set; }

    public OfferType Type { get; set; }

    /// <summary>
    /// The button is set up before the coroutine starts. The returned coroutine lets callers yield
    /// until the panel is built.
    /// </summary>
    public Coroutine Init(GWMenu parent, BaseOfferStorage offer)
    {
        this.parentMenu = parent;
        this.thisOffer = offer;
        this.PurchaseButton.Init(this.parentMenu);

        return StartCoroutine(InitBaseCoroutine());
    }

    /// <summary>
    /// loadComplete is what HasLoaded becomes at the end; passing false leaves controller input
    /// blocked after setup.
    /// </summary>
    protected virtual IEnumerator InitBaseCoroutine(bool loadComplete = true)
    {
        // While this is false, OnControllerEvent swallows every event, so nothing acts on a
        // half-built panel.
        this.HasLoaded = false;

        if (thisOffer == null)
        {
            Debug.LogWarning("Offer is Null, breaking out early");
            yield break;
        }

        CanPurchase = !thisOffer.HasPurchased;
        currentIndex = 0;
        LootItemArray = new OfferLootItem[0];

        // Setup Labels
        Heading.TextId(thisOffer.Heading);
        SubTitle.TextId(thisOffer.SubTitle);
        GWShopData thisShopData = thisOffer.ShopData;
        bool showVIPPoints = false;

        if (thisShopData != null)
        {
            // The VIP label is shown only for a positive point count. The button shows a formatted
            // cost string for real money and the numeric cost otherwise.
            showVIPPoints = thisShopData.VIPPoints > 0;

            VIPPoints.TextId("[VIP_POINTS_AMOUNT]", thisShopData.VIPPoints);

            if (thisShopData.GetCostType() == GWShopData.CostTypes.RealMoney)
            {
                PurchaseButton.Label.TextId(thisShopData.GetCostString());
            }
            else
            {
                PurchaseButton.Label.TextId(thisShopData.Cost.SafeToString());
            }
        }

        this.VIPPoints.gameObject.SetActive(showVIPPoints);

        string helpString = string.Empty;

        if (thisOffer.HelpText != null)
        {
            // Joins the localized non-empty entries with newlines; a null or empty entry is
            // skipped.
            for (int i = 0; i < thisOffer.HelpText.Length; i++)
            {
                if (!string.IsNullOrEmpty(thisOffer.HelpText[i]))
                {
                    helpString += LocalizationMgr.GetText(thisOffer.HelpText[i]) + (i != thisOffer.HelpText.Length - 1 ? "\n" : string.Empty);
                }
            }
        }

        HelpText.TextId(helpString);
        HelpText.gameObject.SetActive(!string.IsNullOrEmpty(helpString));
        {
            // Setup Purchase
            HasPurchasedGroup.SetActive(!CanPurchase);
            PurchaseGroup.SetActive(CanPurchase);

            if (!CanPurchase)
            {
                HasPurchasedText.TextId(thisOffer.GetPurchaseDescriptionMessage(true));
            }
        }

        // Setup Loot
        if (thisOffer.OfferRewards != null)
        {
            // The collected count picks the first selected row; the -1 "unknown" result is reset
            // to 0 further down.
            int itemsCollected = thisOffer.GetAmountItemsPurchased();
            currentIndex = itemsCollected;
            LootItemArray = new OfferLootItem[thisOffer.OfferRewards.Count];

            // When the rows don't all fit on screen, the list keeps the shown entry visible, and
            // centered growing is turned off because the two don't mix.
            bool keepEntryOnScreen = thisOffer.OfferRewards.Count > this.ScrollList.OnscreenElementCount;
            this.ScrollList.OverrideKeepItemOnScreen(thisOffer.OfferRewards.Count > this.ScrollList.OnscreenElementCount);
            this.ScrollList.ItemSizer.GrowCentered = !keepEntryOnScreen; //if we do KeepItemOnScreen, we don't want GrowCentered.

            for (int i = 0; i < thisOffer.OfferRewards.Count; i++)
            { 
                OfferLootItem lootItemPrefabClone = ScrollList.gameObject.InstantiateChild<OfferLootItem>(this.LootItemPrefab, this.LootItemPrefab.name + "_" + i);

                this.ScrollList.AddNewEntry(lootItemPrefabClone);
                lootItemPrefabClone.Init(parentMenu);

                LootItemArray[i] = lootItemPrefabClone;
            }

            if (keepEntryOnScreen)
            {
                ScrollList.DragInstantly = true;
                // The list is moved to its last entry at once, before loading finishes.
                ScrollList.SetShownEntryIndex(LootItemArray.Length - 1); //the 0 index element is the leftmost. Move towards the right.
                ScrollList.KeepShownEntryOnscreen();
                ScrollList.DragInstantly = false;

            }

            // Wait for all items to be ready
            bool isReady = false;

            // Polls once per frame until every loot item reports HasLoaded, so an item that never
            // loads keeps this coroutine running.
            while (!isReady)
            {
                isReady = true;

                for (int i = 0; i < LootItemArray.Length; i++)
                {
                    if (LootItemArray[i].HasLoaded == false)
                    {
                        isReady = false;
                        break;
                    }
                }

                yield return null;
            }

            // With 5 rows and 5 collected, index 5 is out of range and resets to 0, as does -1.
            if (currentIndex < 0 || currentIndex >= LootItemArray.Length)
            {
                currentIndex = 0;
            }

            // An empty rewards list has no entry to select.
            if (LootItemArray.Length > 0)
            {
                LootItemArray[currentIndex].SetItemSelected(true);
            }
        }

        HasLoaded = loadComplete;
    }

    /// <summary>
    /// Returns true when the event is used. While loading it claims every event.
    /// </summary>
    public virtual bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (HasLoaded)
        {
            // Only a press of DPadLeft or DPadRight moves the selection.
            if (controllerEvent.IsPressedEvent && (controllerEvent.Button == GameController.Buttons.DPadLeft ||
                controllerEvent.Button == GameController.Buttons.DPadRight))
            {
                int dir = controllerEvent.Button == GameController.Buttons.DPadRight ? 1 : -1;

                ChangeLootItemSelection(dir);
                return true;
            }
            else if (controllerEvent.IsConfirmButton && CanPurchase)
            {
                PurchaseItem();
                return true;
            }
            else if (controllerEvent.Button == GameController.Buttons.West)
            {
                // West is passed on to the selected loot item.
                LootItemArray[currentIndex].OnControllerEvent(controllerEvent);
                return true;
            }
        }
        else
        {
            return true;
        }

        return false;
    }

    public void PurchaseItem()
    {
        GWShopData thisShopData = thisOffer != null ? thisOffer.ShopData : null;

        // Nothing happens after purchase or without shop data.
        if (!CanPurchase || thisShopData == null)
        {
            return;
        }

        if (thisShopData.GetCostType() == GWShopData.CostTypes.RealMoney)
        {
            PurchaseItemWithCash();
        }
        else
        {
            PurchaseItemWithIngameCurrency();
        }
    }

    private void PurchaseItemWithIngameCurrency()
    {
        // Only result 1 from the dialog acts. The funds check compares the user's amount of the
        // cost's currency with the cost, and the shortfall message names glory for Glory costs and
        // gems otherwise.
        MessageDialog.ShowMessage("[PURCHASE]", LocalizationMgr.GetText("Would you like to purchase " + LocalizationMgr.GetText(thisOffer.Heading) + "?"),
            "[NO_THANKS]", "[CONFIRM]",
            (int results) =>
            {
                if (results == 1)
                {
                    GWShopData thisShopData = this.thisOffer.ShopData;
                    GWUserData currentUser = GWGameState.Inst.UserData;
                    bool notEnoughFunds = currentUser.GetCurrencyAmount(thisShopData.GetCostType()) < thisShopData.GetCost();

                    if (notEnoughFunds)
                    {
                        // Not enough resources
                        string resourceName = LocalizationMgr.Inst.GetEntry(thisShopData.GetCostType() == GWShopData.CostTypes.Glory ? "[GLORY]" : "[GEMS]");
                        string notEnoughTranslated = LocalizationMgr.GetText("[NOT_ENOUGH_RESOURCES]", resourceName);

                        MessageDialog.ShowMessage("[CANNOT_PURCAHSE]", notEnoughTranslated, "[OK]");
                    }
                    else
                    {
                        thisShopData.Purchase("Shop", "PURCHASE");
                    }

                    // The menu backs out whether the purchase went ahead or the not-enough message
                    // was shown.
                    parentMenu.OnBackButtonEvent();
                }
            });
    }

    private void PurchaseItemWithCash()
    {
        GWShopData thisShopData = this.thisOffer.ShopData;

        // The menu backs out right after the cash purchase is started, without waiting for its
        // outcome.
        GWShopData.PurchaseProductWithCash(thisShopData);
        parentMenu.OnBackButtonEvent();
    }

    /// <summary>
    /// Moves the selection by dir without wrapping: at index 0 with dir -1, the target -1 is
    /// rejected, the index is unchanged, and no highlight changes.
    /// </summary>
    private void ChangeLootItemSelection(int dir)
    {
        int currentIndexTemp = currentIndex;
        int tempPrizeIndex = currentIndex + dir;

        if (tempPrizeIndex >= 0 && tempPrizeIndex < LootItemArray.Length)
        {
            currentIndex = tempPrizeIndex;
        }

        if (currentIndex != currentIndexTemp)
        {
            LootItemArray[currentIndexTemp].SetItemSelected(false);
            LootItemArray[tempPrizeIndex].SetItemSelected(true);
        }
    }

    /// <summary>
    /// Stops any running tween on the help text, then fades it in over 0.25s after a 0.375s delay.
    /// </summary>
    public virtual void OnItemEnter()
    {
        if (this.HelpText.gameObject.activeInHierarchy)
        {
            iTween.Stop(this.HelpText.gameObject, true);
            iTween.FadeTo(this.HelpText.gameObject, iTween.Hash("alpha", 1f, "time", 0.25f, "delay", 0.375f));
        }

        this.PurchaseButton.Selected = true;
    }

    public virtual void OnItemExit()
    {
        // Fades out faster than OnItemEnter fades in, with no delay.
        if (this.HelpText.gameObject.activeInHierarchy)
        {
            iTween.Stop(this.HelpText.gameObject, true);
            iTween.FadeTo(HelpText.gameObject, 0f, 0.15f);
        }

        this.PurchaseButton.Selected = false;
    }

    /// <summary>
    /// Stops any earlier fade so two coroutines never write the panel alpha at once.
    /// </summary>
    private Coroutine FadeScrollPanel(float targetAlpha, bool fadeDown, float delay = 0, Action finishedCallback = null, float fadeDuration = 0.25f)
    {
        if (fadingScrollPanel != null)
        {
            StopCoroutine(fadingScrollPanel);
            fadingScrollPanel = null;
        }

        fadingScrollPanel = StartCoroutine(FadeScrollPanelCoroutine(targetAlpha, fadeDown, delay, finishedCallback, fadeDuration));

        return fadingScrollPanel;
    }

    /// <summary>
    /// After the delay, alpha is lerped from its starting value by elapsed time over duration:
    /// going from 1 to 0 over 0.25s gives 0.6 after 0.1s. Then it snaps to the target and the
    /// callback runs.
    /// </summary>
    private IEnumerator FadeScrollPanelCoroutine(float targetAlpha, bool fadeDown, float delay, Action finishedCallback, float fadeDuration)
    {
        yield return new WaitForSeconds(delay);

        // Prevents division by zero; such a fade finishes within one frame.
        if (fadeDuration <= 0)
        {
            fadeDuration = 0.001f;
        }

        float currentTime = 0;
        float startFadeValue = ScrollListPanel.alpha;

        // If alpha already starts past the target in the chosen direction, the loop is skipped and
        // the snap below sets it directly.
        while ((fadeDown && this.ScrollListPanel.alpha > targetAlpha) || (!fadeDown && this.ScrollListPanel.alpha < targetAlpha))
        {
            yield return null;
            currentTime += Time.deltaTime;
            ScrollListPanel.alpha = Mathf.Lerp(startFadeValue, targetAlpha, (currentTime / fadeDuration));
        }

        ScrollListPanel.alpha = targetAlpha;

        if (finishedCallback != null)
        {
            finishedCallback();
        }

        fadingScrollPanel = null;
    }
}
