/*
 * Builds and runs the shop card for one bundle offer. Init binds the buttons to the parent menu,
 * then starts InitAsync on GWGameState.Inst. InitAsync fills the heading, price, discount, VIP,
 * stock and timer labels. It then builds reward icons, or a single-item popup, and finally a
 * background prefab and backdrop texture. State shared between calls lives in Data, focusType,
 * focusBundle, PurchaseAmounts, PurchaseCountIndex and PurchaseAmountsHelpLabels, so the quantity
 * methods only make sense after InitAsync has built them. RefreshData re-applies the purchase
 * button state, OnControllerEvent sends gamepad input to help, quantity stepping and reward icons,
 * and HasLoaded becomes true only at the very end of InitAsync.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OfferBundleDisplay : MonoBehaviour
{
		/// <summary>
		/// Each *_TROOP_ID and *_BACKGROUND_FILEBASE pair is read only by GetDefaultTroopInfo. That
		/// method picks one pair by the offer's focal reward type when no background prefab
		/// matches. The FINLEY and GENERAL pair is used for any type the switch does not list.
		/// </summary>
		public const int FINLEY_TROOP_ID = 6093;
		public const string GENERAL_BACKGROUND_FILEBASE = "TreasureHunt";

		public const int SOULS_TROOP_ID = 6074;
		public const string SOULS_BACKGROUND_FILEBASE = "Dungeon";

		public const int MAPS_TROOP_ID = 6084;
		public const string MAPS_BACKGROUND_FILEBASE = "K03";

		public const int TRAITSTONE_TROOP_ID = 6397;
		public const string TRAITSTONE_BACKGROUND_FILEBASE = "K10";

		public const int KEYS_TROOP_ID = 6086;
		public const string KEYS_BACKGROUND_FILEBASE = "K25";

		public const int GOLD_TROOP_ID = 6040;
		public const string GOLD_BACKGROUND_FILEBASE = "TreasureHunt";

		/// <summary>
		/// Both ends of this range are inclusive. GetDefaultTroopInfo adds 1 to the end value
		/// because UnityEngine.Random.Range with int arguments excludes its upper bound, so ids
		/// 6261 through 6266 (six values) can be picked.
		/// </summary>
		public const int GUILD_TROOP_START_ID = 6261;
		public const int GUILD_TROOP_END_ID = 6266;
		public const string GUILD_BACKGROUND_FILEBASE = "Guild";

		public const int INGOT_TROOP_ID = 6308;
		public const string INGOT_BACKGROUND_FILEBASE = "Soulforge";


    /// <summary>
    /// Template cloned under ResourceSizer once for every reward that gets its own icon, plus one
    /// clone for the grouped trait stones. It is deactivated after the reward loop in InitAsync.
    /// </summary>
    public RewardCycleOverridableDisplayItem ResourceDisplayIcon = null;
    /// <summary>
    /// Used when the pack resolves to at most one counted reward. SingleItemAvatarDisplayPopup
    /// replaces it when the shown bundle is a Skin and that prefab is assigned.
    /// </summary>
    public RewardSinglePopupDisplayItem SingleItemDisplayPopup = null;
    public RewardSinglePopupArmorDisplayItem SingleItemAvatarDisplayPopup = null;
    public UILabel Heading = null;
    public UILabel BundleName = null;
    public UILabel BundleSubText = null;
    public UITexture BundleBackground = null;
    /// <summary>
    /// Hidden along with VIPPoints when the shop data grants zero VIP points. It is only
    /// force-refreshed when the points are shown.
    /// </summary>
    public GWSizer VIPPointsSizer = null;
    public UILabel VIPPoints = null;
    public UITexture VIPIcon = null;
    public GWButtonCurrency PurchaseButton = null;
    /// <summary>
    /// When purchasing is disabled, this sprite is shown and assigned as PurchaseButton.Highlight.
    /// From then on, later depth calculations use its depth.
    /// </summary>
    public UISprite PurchasedHighlight = null;
    public UILabel TaxMessageText = null;
    /// <summary>
    /// Its activeSelf acts as the flag for "quantity selection available". InitAsync, RefreshData
    /// and OnControllerEvent all read it, so every change to its active state also changes which
    /// quantity logic runs.
    /// </summary>
    public GameObject QuantityGroup = null;
    public UILabel QuantityLabel = null;
    public GWSizer QtyLabelSizer = null;
    public UILabel TroopQuantityHelpLabel = null;
    /// <summary>
    /// Both skip buttons are shown or hidden by SetPurchaseQuantity. OnControllerEvent only treats
    /// the triggers as skips while the matching button is active.
    /// </summary>
    public GWButton SkipToPreviousImportantValueBtn = null;
    public GWButton SkipToNextImportantValueBtn = null;
    public UILabel PurchasedText = null;
    public GWSizer ResourceSizer = null;
    public UISprite DiscountBanner = null;
    public UILabel DiscountValue = null;
    public UILabel DiscountPercent = null;
    public GWButton HelpButton = null;
    public UILabel LimitText = null;
    public UILabel TimeRemainingText = null;
    /// <summary>
    /// Each entry is matched by its Type to the featured bundle's reward type, and the first match
    /// wins. When this is null or empty, SetImagesAndBackground sets only the backdrop texture.
    /// </summary>
    public ShopListIcon[] BundleOfferDisplayPrefabs = null;
    public UIWidget DisplayHolder = null;
    public UIWidget SingleItemHolder = null;
    /// <summary>
    /// When left null, SetImagesAndBackground sets it to BundleBackground the first time a
    /// background prefab is created.
    /// </summary>
    public UIWidget AnchorWidget = null;
    /// <summary>
    /// Refreshed by UpdateSizers once the backdrop coroutine has finished. Null entries are
    /// skipped.
    /// </summary>
    public GWSizer[] UsedSizers = null;
    /// <summary>
    /// When true, every TraitStones reward that is not the focus type is merged into one icon
    /// instead of one icon per stack.
    /// </summary>
    public bool ShouldGroupTraitstones = true;
    /// <summary>
    /// When true and the shop data has a FlavorTextLocId, that id replaces the offer
    /// short-description key as the subtext in UpdateFocusBundleText.
    /// </summary>
    public bool ShouldDisplayFlavorTextId = false;
    /// <summary>
    /// Every sprite here receives the same rarity color from SetColorElements. Null or empty means
    /// no recoloring happens.
    /// </summary>
    public UISprite[] RecolorObjects = null;
    /// <summary>
    /// Each non-null entry is bound to the parent menu in Init, in addition to PurchaseButton and
    /// HelpButton.
    /// </summary>
    public GWButton[] InitButtons = null;

    /// <summary>
    /// Starts as the negation of HasPurchased on the offer and is re-read from the shop data in
    /// RefreshData. The purchase click handler checks it at click time.
    /// </summary>
    public bool CanPurchase
    {
        get;
        protected set;
    }

    /// <summary>
    /// False from the start of InitAsync until its last step. If InitAsync receives null offer
    /// data, it stays false.
    /// </summary>
    public bool HasLoaded
    {
        get;
        protected set;
    }

    public BundleOfferData Data { get; protected set; }
    /// <summary>
    /// Set only when InitAsync picks the single-item layout, and null otherwise.
    /// SetPurchaseQuantity forwards quantity changes to it.
    /// </summary>
    public RewardSinglePopupDisplayItem CurrentSingleItemDisplay { get; protected set; }

    /// <summary>
    /// Holds one icon per non-grouped reward plus at most one grouped trait-stone icon. InitAsync
    /// waits for all of them to report HasLoaded.
    /// </summary>
    protected List<RewardCycleOverridableDisplayItem> rewardDisplayItemList = null;

    protected GWMenuElement parentMenu = null;
    /// <summary>
    /// Always the result of GetImageDisplayType, so it is either one of the image reward types or
    /// Bundle.
    /// </summary>
    protected GWShopData.RewardTypes focusType = GWShopData.RewardTypes.Gems;
    /// <summary>
    /// A new bundle built from the reward matching focusType. SetPurchaseQuantity overwrites its
    /// Reward field with BaseReward times the quantity, so it is not shared with the offer's own
    /// reward list.
    /// </summary>
    protected GWShopBundle focusBundle = null;
    /// <summary>
    /// Set by UpdatePurchaseAvailablity. It disables the button without marking the offer as
    /// purchased.
    /// </summary>
    protected bool isDisabled = false;
    /// <summary>
    /// Any non-empty value keeps the button disabled and wins over the other purchased texts.
    /// </summary>
    protected string PurchaseDisabledMessage = null;

    /// <summary>
    /// The quantity passed to the purchase callback. It is always a value taken from
    /// PurchaseAmounts.
    /// </summary>
    protected int PurchaseCount = 1;
    /// <summary>
    /// Index into PurchaseAmounts. The increase and decrease methods wrap it around both ends.
    /// </summary>
    private int PurchaseCountIndex = 0;
    /// <summary>
    /// Kept in ascending order. InitAsync inserts rarity-upgrade amounts at their sorted positions
    /// and trims everything above the remaining stock limit, so the first and last entries serve as
    /// the minimum and maximum.
    /// </summary>
    private List<int> PurchaseAmounts = new List<int>() { 1, 2, 3, 4, 5, 10, 20, 30, 40, 50, 100, 200 };
    /// <summary>
    /// Maps a quantity to the localized text naming the rarity that buying that many reaches. Every
    /// key is also an entry of PurchaseAmounts, because InitAsync only adds a label when it finds
    /// or inserts that amount.
    /// </summary>
    private Dictionary<int, string> PurchaseAmountsHelpLabels = null;

    /// <summary>
    /// Buttons are taken from the front as reward icons accept a controller callout. Each button
    /// goes to at most one icon, and later icons get none once the list is empty.
    /// </summary>
    protected List<GameController.Buttons> availableButtonMapping = new List<GameController.Buttons>()
    {
        GameController.Buttons.North,
        GameController.Buttons.LeftTrigger,
        GameController.Buttons.RightTrigger,
        GameController.Buttons.RightStickClick,
        GameController.Buttons.LeftStickClick,
    };

    /// <summary>
    /// Initialze this offer bundle display and populate the dynamic UI portions to match the inputs.
    /// </summary>
    /// <param name="offerData">The offer we want to display.</param>
    /// <returns>A coRoutineinstance for waiting on the initialization to be complete.</returns>
    public Coroutine Init(GWMenuElement parent, BundleOfferData offerData, System.Action<GWShopData, int> buttonCallback, string purchaseDisabledMessage = null)
    {
        // Stored first because InitAsync passes parentMenu to every icon and popup it creates.
        parentMenu = parent;
        PurchaseButton.Init(parent);
        HelpButton.Init(parent);
        if (InitButtons != null && InitButtons.Length > 0)
        {
            for (int i = 0; i < InitButtons.Length; i++)
            {
                if (InitButtons[i] == null)
                {
                    continue;
                }
                InitButtons[i].Init(parent);
            }
        }

        // The coroutine runs on GWGameState.Inst rather than on this component, so deactivating
        // this object's GameObject does not stop it. The returned Coroutine can be yielded on to
        // wait for loading.
        return GWGameState.Inst.StartCoroutine(InitAsync(offerData, buttonCallback, purchaseDisabledMessage));
	}

    protected virtual IEnumerator InitAsync(BundleOfferData offerData, System.Action<GWShopData, int> buttonCallback, string purchaseDisabledMessage)
    {
        // With null offer data the routine exits right away: HasLoaded stays false and none of the
        // labels or buttons are touched.
        HasLoaded = false;

        if (offerData == null)
        {
            yield break;
        }
        Data = offerData;
        CanPurchase = !offerData.HasPurchased;

        Heading.TextId(offerData.Heading);
        PurchaseDisabledMessage = purchaseDisabledMessage;

        // Cleared so that an earlier single-item popup is not updated by quantity changes unless
        // this run creates a new one.
        CurrentSingleItemDisplay = null;

        GWShopData thisShopData = offerData.ShopData;
        bool hasShopData = (thisShopData != null);
        // Hidden when there is no shop data. The hasShopData block below decides it again based on
        // the point count.
        VIPPoints.gameObject.SetActive(hasShopData);
        IconTextureHelper.SetTextureFromType(RewardType.VIPPoints, 0, VIPIcon);

        // Set up code for the purchase button press
        EventDelegate.Set(PurchaseButton.OnClick, delegate()
        {
            // The delegate reads CanPurchase and PurchaseCount when it is clicked, not when it is
            // set up. Later quantity changes and RefreshData therefore affect what gets passed to
            // the callback.
            if (!CanPurchase)
            {
                return;
            }
            buttonCallback(Data.ShopData, PurchaseCount);
        });

        // The discount percent and the undiscounted price are written even when the banner is
        // hidden, so turning the banner on later shows current values.
        DiscountBanner.gameObject.SetActive(offerData.HasDiscount());
        DiscountPercent.TextId("[DISCOUNT]", offerData.Discount);
        DiscountValue.TextId("[DISCOUNT_VALUE]", offerData.GetPriceWithoutDiscount());

        // Disabled when any one of three holds: no shop data, already purchased, or a non-empty
        // disable message. The isDisabled flag is handled separately in the else branch and leaves
        // the button's visuals alone.
        bool purchaseDisabled = !hasShopData || !CanPurchase || !string.IsNullOrEmpty(PurchaseDisabledMessage);
        if (purchaseDisabled)
        {
            // Disable it, the tutorial will reenable it
            PurchaseButton.Background.atlas = null;
            PurchaseButton.Label.gameObject.SetActive(false);
            PurchaseButton.Highlight.alpha = 0.0f;
            PurchasedHighlight.gameObject.SetActive(true);

            // After this swap, PurchaseButton.Highlight refers to PurchasedHighlight.
            // SetCurrencyDisplayItemUIDepths and the anchor updates below therefore work on that
            // sprite.
            PurchaseButton.Highlight = PurchasedHighlight;
            PurchaseButton.Disabled = true;
            if (PurchaseButton.DisabledBackground != null)
            {
                PurchaseButton.DisabledBackground.enabled = false;
            }
            if(PurchaseButton.CurrencyParent != null)
            {
                PurchaseButton.CurrencyParent.gameObject.SetActive(false);
            }
            if (QuantityGroup != null)
            {
                QuantityGroup.SetActive(false);
            }
        }
        else
        {
            PurchasedHighlight.gameObject.SetActive(false);
            // Enabled state follows isDisabled, which is false unless
            // UpdatePurchaseAvailablity(false) was called earlier.
            PurchaseButton.Disabled = isDisabled;

            if (QuantityGroup != null)
            {
                QuantityGroup.SetActive(!isDisabled);
            }
        }

        if (QuantityGroup != null)
        {
            // The AND keeps whatever the branch above decided. Example: group shown by the else
            // branch, but the offer cannot be bought multiple times, so the group is hidden.
            QuantityGroup.SetActive(QuantityGroup.activeSelf && Data.CanPurchaseMultiple());
            if (!QuantityGroup.activeSelf)
            {
                // With no quantity group, the button's right anchor offset becomes 0 so it fills
                // the freed space. Every part of the button is then re-anchored so it follows the
                // new background edge.
                PurchaseButton.Background.rightAnchor.absolute = 0;
                PurchaseButton.Background.UpdateAnchors();
                PurchaseButton.Label.UpdateAnchors();
                PurchaseButton.Highlight.UpdateAnchors();
                if (PurchaseButton.DisabledBackground != null)
                {
                    PurchaseButton.DisabledBackground.UpdateAnchors();
                }
            }
            else
            {
                // The quantity resets to the first amount without updating the display, because
                // icons and focusBundle do not exist yet. The full update happens near the end of
                // InitAsync.
                PurchaseCountIndex = 0;
                SetPurchaseQuantity(PurchaseAmounts[PurchaseCountIndex], false);
            }
        }

        // Shown in exactly the cases that disabled the button above. The text itself is chosen
        // further down.
        PurchasedText.gameObject.SetActive(purchaseDisabled);

        string limitDescription = string.Empty;
        bool timeRemainingSet = false;
        if (hasShopData)
        {
            // The amount label is written even when zero, but is hidden when there are no points.
            bool vipPointsExist = thisShopData.VIPPoints > 0;
            VIPPoints.TextId("[VIP_POINTS_AMOUNT]", thisShopData.VIPPoints);
            VIPPoints.gameObject.SetActive(vipPointsExist);

            if (VIPPointsSizer != null)
            {
                VIPPointsSizer.gameObject.SetActive(vipPointsExist);
                if (vipPointsExist)
                {
                    VIPPointsSizer.ForceRefresh();
                }
            }

            // Set up the price tags
            bool isCashPurchase = thisShopData.GetCostType() == GWShopData.CostTypes.Cash;
            // Special case for currency purchase line, as we have the CurrencyParent to not use the standard icon for USD
            PurchaseButton.CurrencyParent.gameObject.SetActive(!isCashPurchase && CanPurchase);
            // Both the label and the currency parent are hidden when CanPurchase is false.
            // Otherwise exactly one of them shows: the label for cash, the currency icon for other
            // cost types.
            PurchaseButton.Label.gameObject.SetActive(isCashPurchase && CanPurchase);

            if (isCashPurchase)
            {
                PurchaseButton.Label.TextId(thisShopData.GetCostString());
                TaxMessageText.TextId(thisShopData.TaxMessage);
            }
            else
            {
                // The cost type is converted to a reward type for the currency icon. Icons are
                // placed one depth above the highlight so they draw over it.
                PurchaseButton.SetCurrency(new GWButtonCurrency.RewardCost(RewardTypeConverters.ConvertCostTypeToRewardType(thisShopData.GetCostType()), thisShopData.GetCost()));
                PurchaseButton.SetCurrencyDisplayItemUIDepths(PurchaseButton.Highlight.depth + 1);
            }

            // Check for limited quantities
            if (thisShopData.Limit > 0)
            {
                // Remaining stock equals the limit minus the amount purchased. Example: Limit 5
                // and 3 bought gives "2" in green, while 5 bought gives "0" in red.
                int limitCount = thisShopData.Limit - thisShopData.GetPurchasedQuantity();
                Color limitColor = limitCount > 0 ? Color.green : Color.red;

                limitDescription = LocalizationMgr.GetText("[IN_STOCK_N]", HelperFunctions.ColourString(limitColor, HelperFunctions.LocalizeInt(limitCount)));
            }

            // Check for live time limits
            if (thisShopData.IsLimitedTime)
            {
                // Started on GWGameState.Inst and not stopped by anything in this class.
                GWGameState.Inst.StartCoroutine(HelperFunctions.UpdateTimerLabel(TimeRemainingText, thisShopData.EndTime));
                timeRemainingSet = true;
            }

        }

        // Update the limit range
        if (LimitText != null)
        {
            // An empty description (no shop data or no limit) hides the stock label.
            LimitText.text = limitDescription;
            LimitText.cachedGameObject.SetActive(!string.IsNullOrEmpty(limitDescription));
        }
        if (TimeRemainingText != null)
        {
            TimeRemainingText.cachedGameObject.SetActive(timeRemainingSet);
        }


        // Handle the purchased status of this offer
        if (!string.IsNullOrEmpty(PurchaseDisabledMessage))
        {
            // Priority order: an explicit disable message first, then the no-shop-data text, then
            // the offer's own purchased description. When none applies, the existing text is left
            // as it is.
            PurchasedText.TextId(PurchaseDisabledMessage);
        }
        else if (!hasShopData)
        {
            PurchasedText.TextId("[CANNOT_PURCAHSE]");
        }
        else if (!CanPurchase)
        {
            PurchasedText.TextId(offerData.GetPurchaseDescriptionMessage(true));
        }

        // Set up the offer broken-down items display

        focusType = GetImageDisplayType(offerData.FocalReward);

        bool kingdomBackdropSet = false;
        Coroutine setKingdomBackdropCoroutine = null;

        // Create the contents individually
        if (offerData.OfferRewards != null)
        {
            // Counts the rewards that decide single versus multiple layout. It includes focus
            // rewards even when they get no icon, but leaves out trait stones that are grouped.
            int rewardsInPack = 0;
            rewardDisplayItemList = new List<RewardCycleOverridableDisplayItem>(offerData.OfferRewards.Count);
            List<BaseOfferData.OfferRewardData> rewardDisplay = offerData.OfferRewards;
            List<GWShopBundle> TraitstoneRewards = new List<GWShopBundle>();

            // go backwards so we will copy the quantities starting at the focalType, and just copy any others
            for (int d = rewardDisplay.Count - 1; d >= 0; --d)
            {
                // Make sure there are rewards in the pack
                if (rewardDisplay[d].Rewards == null)
                {
                    continue;
                }

                for (int i = 0; i < rewardDisplay[d].Rewards.Length; i++)
                {
                    // Create a widget & attach to the reward display holder
					GWShopBundle reward = rewardDisplay [d].Rewards[i];
					GWShopData.RewardTypes ShopReward = reward.GetRewardType ();

					if (ShopReward == focusType) {
					switch (ShopReward) {
						case GWShopData.RewardTypes.LiveEventTroop:
							int guaranteedTroopId = 0;
							LiveEventsData eventData = null;
							// For this type, RewardData holds the live event type, which is cast
							// to look up the event.
							eventData = GWGameState.Inst.GetLiveEventData ((LiveEventsData.EventType)reward.RewardData);
							if (eventData != null) {
								guaranteedTroopId = eventData.GachaTroop;
							}
							// If we successfully got a troop id than set it
							if (guaranteedTroopId >= GWDataConstants.TroopData.MIN_TROOP_NUMBER) {
								// The guaranteed troop id replaces the event type in RewardData,
								// while the amount and the LiveEventTroop type are kept.
								focusBundle = new GWShopBundle (reward.Reward, guaranteedTroopId, (int)(ShopReward));
							}
							break;
						case GWShopData.RewardTypes.LiveEventPoolTroop:
							focusBundle = new GWShopBundle (reward); // RewardData is EventType
							break;
						default:
							focusBundle = new GWShopBundle (reward);
							// This continue applies to the inner for loop. Without an override
							// feature bundle, the focus reward is counted but gets no icon. With
							// an override it breaks out and also gets an icon below. Both
							// live-event cases always fall through to icon creation.
							if (Data.OverrideFeatureBundle == null) {
							rewardsInPack++;
							continue;
						}
							break;
					}
						
					}
					else if (ShouldGroupTraitstones && (ShopReward == GWShopData.RewardTypes.TraitStones))
					{
						// Grouped stacks are collected here and are neither counted in
						// rewardsInPack nor given their own icon.
						TraitstoneRewards.Add(new GWShopBundle(reward));

						continue;
					}

					string resourceDisplayIconInstance = null;
					var item = ResourceSizer.gameObject.InstantiateChild(ResourceDisplayIcon, resourceDisplayIconInstance);
                    // The menu is bound before the reward is assigned, the same order used for
                    // every created icon.
                    item.Init(parentMenu);
                    item.Init(rewardDisplay[d].Rewards[i]);
                    // Only icons that ask for a callout take a button. The button is removed from
                    // the front of the list only when the icon accepts it.
                    if (availableButtonMapping != null && availableButtonMapping.Count > 0 && item.ShouldShowControllerCallout())
                    {
                        GameController.Buttons topButton = availableButtonMapping[0];
                        if (item.InitControllerIcon(topButton))
                        {
                            availableButtonMapping.RemoveAt(0);
                        }
                    }
                    rewardDisplayItemList.Add(item);
                    rewardsInPack++;
                }
            }

            if (TraitstoneRewards.Count > 0)
            {
                var item = ResourceSizer.gameObject.InstantiateChild(ResourceDisplayIcon);
                string customQuantityText = null;
                // A single stack keeps the icon's own quantity text. For several stacks the
                // amounts are added up. Example: stacks of 10, 20 and 5 give "35" followed by the
                // localized trait stone label, because the format places argument 1 first.
                if (TraitstoneRewards.Count > 1)
                {
                    int traitStonesAmount = 0;
                    for (int i = 0; i < TraitstoneRewards.Count; i++)
                    {
                        traitStonesAmount += TraitstoneRewards[i].Reward;
                    }

                    customQuantityText = string.Format("{1} {0}", LocalizationMgr.GetText("[SOULFORGE_TAB_TRAITSTONES]"), HelperFunctions.LocalizeInt(traitStonesAmount));

                }
                item.Init(parentMenu);
                item.Init(TraitstoneRewards.ToArray(), customQuantityText);
                rewardDisplayItemList.Add(item);
            }

            // Show the single item display if we have only one, or it's a trait stone holder
            if (SingleItemDisplayPopup != null && SingleItemHolder != null)
            {
                // Example: one focus troop plus one trait-stone stack gives rewardsInPack 1 and
                // TraitstoneRewards.Count 1, so the single popup is used and ResourceSizer is
                // hidden. Two trait-stone stacks switch to the icon layout.
                bool setSingleItemDisplay = rewardsInPack <= 1 && TraitstoneRewards.Count <= 1;
                ResourceSizer.gameObject.SetActive(!setSingleItemDisplay);
                if (setSingleItemDisplay)
                {
                    // Different behaviour if we were only given one and it was a trait stone (not combined)
                    var showBundle = focusBundle;
                    if(showBundle == null)
                    {
                        // Checks the icon list itself. If all rewards were grouped or skipped,
                        // the icon list can be empty while OfferRewards is not.
                        showBundle = rewardDisplayItemList.Count >= 1 ? rewardDisplayItemList[0].Reward.ShopBundle : null;
                    }

                    // The avatar popup is used only for Skin bundles, and only when that prefab is
                    // assigned.
                    RewardSinglePopupDisplayItem usedSinglePopupPrefab = SingleItemDisplayPopup;
                    if (SingleItemAvatarDisplayPopup != null && showBundle != null && showBundle.GetRewardType() == GWShopData.RewardTypes.Skin)
                    {
                        usedSinglePopupPrefab = SingleItemAvatarDisplayPopup;
                    }

                    var singleItem = SingleItemHolder.gameObject.InstantiateChild(usedSinglePopupPrefab);
                    singleItem.Init(parentMenu);
                    // The icon texture and the subscription flag come from shop data when it
                    // exists; otherwise null and false are passed.
                    singleItem.Init(showBundle, hasShopData ? thisShopData.IconTexture : null, hasShopData ? thisShopData.IsSubscription : false);
                    CurrentSingleItemDisplay = singleItem;
                }
            }

            // Otherwise, setting up the multiple icons
            ResourceDisplayIcon.gameObject.SetActive(false);
            // These steps run for both the single and the multiple layout. SetColorElements and
            // UpdateFocusBundleText both read the focusBundle chosen by the loop above.
            SetColorElements();
            // Must run before SetImagesAndBackground: in the Weapon case it can overwrite
            // Data.BackgroundImage, and SetImagesAndBackground keeps that image when both of its
            // parts are non-empty.
            UpdateFocusBundleText();

            kingdomBackdropSet = true;
            // The returned coroutine is yielded later, after the icon and quantity setup. The
            // backdrop texture can therefore load while the rest of the setup continues.
            setKingdomBackdropCoroutine = SetImagesAndBackground(focusBundle);

            ResourceSizer.ForceRefresh();

            // Show or hide the help button
            if (!IsHelpButtonRequired())
            {
                // The help icon is only hidden here. Making it visible is left to later
                // ShowHelpIcon calls.
                ShowHelpIcon(false);
            }

            // Wait until all the reward items are loaded
            bool isReady = false;
            // Checks once per frame and always yields at least one frame, even with no icons. The
            // loop ends only when every icon reports HasLoaded.
            while (!isReady)
            {
                isReady = true;
                for (int i = 0; i < rewardDisplayItemList.Count; i++)
                {
                    if (!rewardDisplayItemList[i].HasLoaded)
                    {
                        isReady = false;
                        break;
                    }
                }
                yield return null;
            }
        }

        // If the bundle has no image, we have to set that now
        if (!kingdomBackdropSet)
        {
            // Reached when the offer has no reward list. A null bundle makes
            // SetImagesAndBackground use the override feature bundle or the default troop for the
            // focal reward.
            setKingdomBackdropCoroutine = SetImagesAndBackground(null);
        }

        // Show more rarity upgrades based on player's active ownership story in the UI
        //			We want show a maximum of one rarity upgrade.
        //			See GWTroopDataProgress.GetUpgradeCostForRarity(), ResourceCard.SetReservedDataValue()
        if (QuantityGroup != null && QuantityGroup.activeSelf)
        {

            // Rarity hints apply only when the focus bundle is a plain Troop. Troop data is looked
            // up by its RewardData id.
            GWTroopData bundleTroopData = focusBundle != null && focusBundle.RewardType == (int)GWShopData.RewardTypes.Troop ? GWTroopDataMgr.Inst.GetTroopData(focusBundle.RewardData) : null;
            if (bundleTroopData != null)
            {

                int ownedAmount = 0;
                // The base rarity from troop data. The rarity reached through progress is read
                // separately into upgradedRarity.
                int ownedRarityIndex = bundleTroopData.GetRarityIndex();
                int upgradedRarity = ownedRarityIndex;
                GWTroopDataProgress troopProgress = GWGameState.Inst.UserData.GetTroopProgress(focusBundle.RewardData);
                List<int> RarityUpgradeAmounts = new List<int>();
                if (troopProgress != null)
                {
                    ownedAmount = troopProgress.Amount;
                    upgradedRarity = troopProgress.CurrentRarity;

                    // Add amount left to upgrade for each rarity
                    int upgradeCost = 0;
                    // One entry for each rarity above the current ascended one, up to the maximum.
                    // Each entry is the upgrade cost plus one, minus the cards owned. Example:
                    // cost 9 and 4 owned give 6.
                    for (int i = ownedRarityIndex + troopProgress.AscendedLevels + 1; i <= GWGameState.Inst.EconomyModel.TroopFusion_MaxRarity; i++)
                    {
                        upgradeCost = troopProgress.GetUpgradeCostForRarity(i, ref GWGameState.Inst.EconomyModel.TroopFusionCost_Cards) + 1;
                        RarityUpgradeAmounts.Add(upgradeCost - troopProgress.Amount);
                    }
                }
                else
                {
                    // With no rarity upgradees (ascended levels)
                    for (int i = ownedRarityIndex + 1; i <= GWGameState.Inst.EconomyModel.TroopFusion_MaxRarity; i++)
                    {
                        // With no progress record nothing is owned, so each entry is the plain
                        // cost from the base rarity plus one.
                        RarityUpgradeAmounts.Add(GWTroopDataProgress.GetUpgradeCostForRarity(i, ownedRarityIndex, 0, ref GWGameState.Inst.EconomyModel.TroopFusionCost_Cards) + 1);
                    }
                }

                PurchaseAmountsHelpLabels = new Dictionary<int, string>();
                // Entry index 0 stands for one rarity above upgradedRarity, index 1 for two above,
                // and so on. Non-positive entries are skipped because the player can already reach
                // those rarities.
                for (int amount = 0; amount < RarityUpgradeAmounts.Count; amount++)
                {
                    int purchaseAmount = RarityUpgradeAmounts[amount];
                    if (purchaseAmount <= 0)
                    {
                        continue;
                    }

                    int rarityLevel = upgradedRarity + 1 + amount;
                    // The insertion keeps PurchaseAmounts sorted. An equal entry only gets a
                    // label, a smaller one is inserted before the first larger entry, and an
                    // amount above the last entry is neither inserted nor labelled.
                    for (int purchaseIndex = 0; purchaseIndex < PurchaseAmounts.Count; purchaseIndex++)
                    {
                        if (purchaseAmount == PurchaseAmounts[purchaseIndex])
                        {
                            PurchaseAmountsHelpLabels.Add(purchaseAmount, LocalizationMgr.GetText("[ASCENDABLE_TO_RARITY]", HelperFunctions.ColourString(HelperFunctions.RarityToColor(rarityLevel), LocalizationMgr.GetText(string.Format("[RARITY_{0}]", rarityLevel)))));
                            break;
                        }
                        else if (purchaseAmount < PurchaseAmounts[purchaseIndex])
                        {
                            PurchaseAmounts.Insert(purchaseIndex, purchaseAmount);
                            PurchaseAmountsHelpLabels.Add(purchaseAmount, LocalizationMgr.GetText("[ASCENDABLE_TO_RARITY]", HelperFunctions.ColourString(HelperFunctions.RarityToColor(rarityLevel), LocalizationMgr.GetText(string.Format("[RARITY_{0}]", rarityLevel)))));
                            break;
                        }
                    }
                }
            }

            // Is limited to a certain number?
            if (thisShopData.Limit > 0)
            {
                int limitCount = thisShopData.Limit - thisShopData.GetPurchasedQuantity();
                bool Inserted = false;
                for (int i = 0; i < PurchaseAmounts.Count; i++)
                {
                    if (limitCount == PurchaseAmounts[i])
                    {
                        Inserted = true;
                    }

                    if (limitCount < PurchaseAmounts[i])
                    {
                        PurchaseAmounts.RemoveRange(i, PurchaseAmounts.Count - i);
                        if (!Inserted)
                        {
                            PurchaseAmounts.Add(limitCount);
                        }
                        break;
                    }
                }
            }

            // PurchaseCountIndex is still 0 from the reset above, so the first amount is applied.
            // This time the cost, the icons and focusBundle are updated too.
            SetPurchaseQuantity(PurchaseAmounts[PurchaseCountIndex]);
        }

        // These should be loaded, now wait for the background to be loaded
        yield return setKingdomBackdropCoroutine;

        // Sizers are refreshed only after the backdrop is in place, so their layout reflects the
        // final content.
        UpdateSizers();

        var widget = GetComponent<UIWidget>();
        if (widget != null)
        {
            // Fades from the current alpha up to fully opaque before HasLoaded is set, so
            // HasLoaded also covers the fade.
            yield return HelperFunctions.FadeWidget(widget, widget.alpha, 1.0f, 0.1f);
            widget.Invalidate(true);
        }


        HasLoaded = true;
    }

    /// <summary>
    /// Force all our used sizers to update.
    /// </summary>
    public void UpdateSizers()
    {
        // Safe to call before InitAsync: a null array or null entries are skipped.
        if (UsedSizers != null)
        {
            for (int i = 0; i < UsedSizers.Length; i++)
            {
                if (UsedSizers[i] != null)
                {
                    UsedSizers[i].ForceRefresh();
                }
            }
        }
    }

    /// <summary>
    /// Update the color of elements to be colored by the reward type.
    /// </summary>
    protected void SetColorElements(Color? color = null)
    {
        // With no recolor targets the method returns before any reward lookup. Passing an explicit
        // color skips the derivation below.
        if (RecolorObjects == null || RecolorObjects.Length <= 0)
        {
            return;
        }

        if (color == null)
        {
            var focusReward = focusType;
            int rewardId = 0;
            if (focusBundle != null)
            {
                focusReward = focusBundle.GetRewardType();
                rewardId = focusBundle.RewardData;
            }

            // Only a Bundle focus reaches this scan. When FocalReward is a specific type, only
            // rewards of that type with a larger RewardData replace the choice, so a Gold focal
            // offer picks its Gold reward with the highest RewardData. When FocalReward is Bundle,
            // the first non-null reward is taken, and later rewards replace it only if their
            // RewardData is larger.
            if (focusReward == GWShopData.RewardTypes.Bundle && Data != null)
            {
                focusReward = Data.FocalReward;
                var rewards = Data.OfferRewards;
                if(rewards != null)
                {
                    for(int i = 0; i < rewards.Count; ++i)
                    {
                        var offerRewardData = rewards[i];
                        var rewardBundles = offerRewardData.Rewards;
                        if(rewardBundles == null)
                        {
                            continue;
                        }
                        for(int j = 0; j < rewardBundles.Length; ++j)
                        {
                            var shopReward = rewardBundles[j];
                            if(shopReward == null)
                            {
                                continue;
                            }

                            var rewardType = shopReward.GetRewardType();
                            if(rewardType != focusReward && Data.FocalReward != GWShopData.RewardTypes.Bundle)
                            {
                                continue;
                            }
                            if(shopReward.RewardData > rewardId || focusReward == GWShopData.RewardTypes.Bundle)
                            {
                                // If it is higher quality in the same reward type, set it.
                                focusReward = rewardType;
                                rewardId = shopReward.RewardData;
                            }
                        }
                    }
                }
            }



            // GetColorForRewardType turns the chosen type and id into a rarity color.
            color = GetColorForRewardType(focusReward, rewardId);
        }

		for (int i = 0; i < RecolorObjects.Length; i++) {
			// Every recolor target receives the same color.
			RecolorObjects[i].color = color ?? Color.white;
		}
    }
    
    protected int GetOfferId()
    {
        if(Data == null || Data.ShopData == null)
        {
            // -1 means no shop data. UpdateFocusBundleText builds the short-description key only
            // for ids greater than 0.
            return -1;
        }

        return Data.ShopData.OfferId;
    }

    public void UpdatePurchaseAvailablity(bool canPurchase, string purchaseDisabledMessage)
    {
        // The message is stored before refreshing. A non-empty message then keeps the button
        // disabled whatever canPurchase says.
        PurchaseDisabledMessage = purchaseDisabledMessage;
        PurchasedText.TextId(PurchaseDisabledMessage);
        UpdatePurchaseAvailablity(canPurchase);
    }

    /// <summary>
    /// Call this to update the purchase availablity.
    /// </summary>
    /// <param name="canPurchase">Should the player be able to purchase?</param>
    public void UpdatePurchaseAvailablity(bool canPurchase)
    {
        // Only the flag changes here; RefreshData re-applies all the button visuals from it.
        isDisabled = !canPurchase;
        RefreshData();
    }

    /// <summary>
    /// Call this to refresh all our display used elements using the last set shop data.
    /// </summary>
    public void RefreshData()
    {
        // Does nothing until InitAsync has stored offer data that has shop data.
        GWShopData shopData = Data != null ? Data.ShopData : null;
        if(shopData == null)
        {
            return;
        }

        // Read again from the shop data, so a purchase completed since InitAsync disables the
        // button here.
        CanPurchase = !shopData.HasPurchased();

        PurchasedText.gameObject.SetActive(!CanPurchase || !string.IsNullOrEmpty(PurchaseDisabledMessage));
        if (!CanPurchase || !string.IsNullOrEmpty(PurchaseDisabledMessage))
        {
            // Disable it, the tutorial will reenable it
			PurchaseButton.Background.atlas = null;
			PurchaseButton.Label.gameObject.SetActive(false);
			PurchaseButton.Highlight.alpha = 0.0f;
            PurchasedHighlight.gameObject.SetActive(true);

			PurchaseButton.Highlight = PurchasedHighlight;
            PurchaseButton.Disabled = true;
            if (PurchaseButton.DisabledBackground != null)
            {
                PurchaseButton.DisabledBackground.enabled = false;
            }
			if(PurchaseButton.CurrencyParent != null)
			{
				PurchaseButton.CurrencyParent.gameObject.SetActive(false);
			}
			if (QuantityGroup != null)
			{
				QuantityGroup.SetActive(false);
			}
        }
        else
        {
            PurchasedHighlight.gameObject.SetActive(false);
            PurchaseButton.Disabled = isDisabled;

            bool isCashPurchase = shopData.GetCostType() == GWShopData.CostTypes.Cash;
			// In this branch CanPurchase is true, so exactly one of the cash label and the
			// currency icon is shown, chosen by cost type.
			PurchaseButton.Label.gameObject.SetActive(isCashPurchase);
			if(PurchaseButton.CurrencyParent != null)
			{
            	PurchaseButton.CurrencyParent.gameObject.SetActive(!isCashPurchase);
			}

			if (QuantityGroup != null)
			{
				// Combined with the current state, so this line can hide the quantity group but
				// cannot turn it back on.
				QuantityGroup.SetActive(QuantityGroup.activeSelf && !isDisabled);
			}
        }
    }

    public void OnEnable()
    {
        // The reward icon layout is refreshed each time this object is enabled.
        ResourceSizer.ForceRefresh();
    }

    public void SetUIDragScrollView(UIDragScrollView dragScrollView)
    {
        if (PurchaseButton != null)
        {
            // Passing the scroll view down lets drags that start on the button, the reward icons
            // or the help button scroll the containing list.
            PurchaseButton.ParentDragScrollView = dragScrollView;
        }

        if (rewardDisplayItemList != null)
        {
            for (int i = rewardDisplayItemList.Count - 1; i >= 0; --i)
            {
                rewardDisplayItemList[i].ParentDragScrollView = dragScrollView;
            }
        }

        // HelpButton is only wired when it is actually a GWButtonDraggable.
        var draggableButton = HelpButton as GWButtonDraggable;
        if (draggableButton != null)
        {
            draggableButton.ParentDragScrollView = dragScrollView;
        }
    }

    public virtual bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // West always opens help and consumes the event, even when there is nothing to show.
        if (controllerEvent.Button == GameController.Buttons.West)
        {
            OnHelpButtonPressed();
            return true;
        }

        // The D-pad and trigger shortcuts work only while the quantity group is shown. D-pad left
        // and right always consume the event.
        if (QuantityGroup != null && QuantityGroup.activeSelf)
        {
            if (controllerEvent.Button == GameController.Buttons.DPadLeft)
            {
                DecreasePurchaseQuantity();
                return true;
            }
            else if (controllerEvent.Button == GameController.Buttons.DPadRight)
            {
                IncreasePurchaseQuantity();
                return true;
            }
            else if (controllerEvent.Button == GameController.Buttons.RightTrigger)
            {
                // When the skip button is hidden, the trigger is not consumed and falls through to
                // the icons. An icon that claimed that trigger from availableButtonMapping can
                // then use it.
                if (SkipToNextImportantValueBtn.gameObject.activeSelf)
                {
                    GoToNextHelpLabelValue();
                    return true;
                }
            }
            else if (controllerEvent.Button == GameController.Buttons.LeftTrigger)
            {
                if (SkipToPreviousImportantValueBtn.gameObject.activeSelf)
                {
                    GoToPreviousHelpLabelValue();
                    return true;
                }
            }
        }

        if (rewardDisplayItemList != null)
        {
            // Icons are checked from last to first. The first icon whose select button matches and
            // which launches consumes the event.
            for (int i = rewardDisplayItemList.Count - 1; i >= 0; --i)
            {
                if (controllerEvent.Button == rewardDisplayItemList[i].SelectControllerButton && rewardDisplayItemList[i].LaunchSelectedItem())
                {
                    return true;
                }
            }
        }

        return false;
    }

	public void OnHelpButtonPressed()
	{
        // Defaults to the focus bundle. The override feature bundle takes its place only when the
        // offer asks for feature help and that bundle has a help screen.
        GWShopBundle popupBundle = focusBundle;
        TroopInfoMenu.CardStates overrideCardState = Data.OverrideHelpCardState;
        if(Data.ShowHelpForFeatureBundle && Data.OverrideFeatureBundle != null)
        {
            bool focusBundleHasHelp = IsHelpButtonRequired(Data.OverrideFeatureBundle);
            if(focusBundleHasHelp)
            {
                popupBundle = Data.OverrideFeatureBundle;
            }
        }
		
        if(popupBundle == null)
        {
            return;
        }
        

        // Reward types not listed here do nothing.
        switch (popupBundle.GetRewardType())
        {
            case GWShopData.RewardTypes.Weapon:
            case GWShopData.RewardTypes.Troop:
            case GWShopData.RewardTypes.LiveEventTroop:
            case GWShopData.RewardTypes.Pet:
                int id = popupBundle.RewardData;
                // The id is checked in order: pet first, then weapon or troop range. An id
                // matching none of these opens nothing.
                if (HelperFunctions.IsPetId(id))
                {
                    GWMenuSuperSystem.Inst.LaunchPetInfoMenu(id, PetCard.CardStyles.Pet);
                }
                else if (HelperFunctions.IsWeaponId(id) || id >= GWDataConstants.TroopData.MIN_TROOP_NUMBER)
                {
                    // The card state is 0 for weapons and 1 otherwise. An OverrideHelpCardState
                    // other than NumStates replaces it, so NumStates means "no override".
                    var cardState = (TroopInfoMenu.CardStates)(HelperFunctions.IsWeaponId(id) ? 0 : 1);
                    cardState = overrideCardState != TroopInfoMenu.CardStates.NumStates ? overrideCardState : cardState;
					GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(id, TroopInfoMenu.ButtonFlags.Inspecting, -1, false, cardState);
                }
                break;
            case GWShopData.RewardTypes.TraitStones:
				GWMenuSuperSystem.Inst.LaunchTraitstoneRegionsMenu (popupBundle.RewardData);
                break;
            case GWShopData.RewardTypes.Skin:
                GWMenuSuperSystem.Inst.LaunchArmourBonusMenu(popupBundle.RewardData);
                break;
        }
	}

    public bool IsHelpButtonRequired(GWShopBundle checkFocusBundle = null)
    {
        // The override feature bundle is checked only when no bundle is passed in. The recursive
        // call passes one, so the recursion stops after one level.
        if(checkFocusBundle == null && Data.ShowHelpForFeatureBundle && Data.OverrideFeatureBundle != null)
        {
            bool focusBundleHasHelp = IsHelpButtonRequired(Data.OverrideFeatureBundle);
            if(focusBundleHasHelp)
            {
                return true;
            }
        }

        if(checkFocusBundle == null)
        {
            checkFocusBundle = focusBundle;
        }
        if(checkFocusBundle == null)
        {
            return false;
        }

        // Returns true for Skin, Weapon, Troop, LiveEventTroop, Pet and TraitStones, the types
        // that OnHelpButtonPressed can open a screen for. For LiveEventTroop, that depends on the
        // id.
        switch (checkFocusBundle.GetRewardType())
        {
            case GWShopData.RewardTypes.Skin:
            case GWShopData.RewardTypes.Weapon:
            case GWShopData.RewardTypes.Troop:
            case GWShopData.RewardTypes.LiveEventTroop:
			case GWShopData.RewardTypes.Pet:
            case GWShopData.RewardTypes.TraitStones:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Call this to set whether the help icon should be shown.
    /// </summary>
    /// <param name="showIcon">If the general conditions to show the icon are met.</param>
    public void ShowHelpIcon(bool showIcon)
    {
        // With touch input, the help button shows whenever help exists, whatever showIcon is. With
        // other input, showIcon must be true and the purchase button must be selected.
        HelpButton.gameObject.SetActive(((showIcon && PurchaseButton.Selected) || GameInput.Inst.PrimaryController.CurrentInputType == GameController.InputType.Touch) && IsHelpButtonRequired());
        

        if (rewardDisplayItemList != null)
        {
            for (int i = rewardDisplayItemList.Count - 1; i >= 0; --i)
            {
                // Each icon's callout follows showIcon and the purchase button's selection,
                // whatever the input type.
                rewardDisplayItemList[i].ShowHelpButtonCallout(showIcon && PurchaseButton.Selected);
            }
        }
    }

    /// <summary>
    /// Set the background and backdrop image using either the overrides, or fetched from the highest ranked in demand reward bundle.
    /// </summary>
    /// <param name="featuredBundle">The highest importance bundle to grab the background from.</param>
    /// <returns>Returns the background coroutine for yielding.</returns>
    protected Coroutine SetImagesAndBackground(GWShopBundle featuredBundle, bool useOverride = true)
    {
        // Figure out what the demand was for the background, if it wasn't used
        AssetBundleLink backGroundAssetLink = Data.BackgroundImage;
        
        // If we don't have a background bundle, then we just use the default
        if (BundleOfferDisplayPrefabs == null || BundleOfferDisplayPrefabs.Length <= 0)
        {
            // With no background prefabs, only the backdrop texture is set, taken straight from
            // Data.BackgroundImage.
            return BundleBackground.SetTextureName(backGroundAssetLink.FileName, backGroundAssetLink.FileBase);
        }

        GWShopBundle checkDefaultData = null;
        bool useTroopBat = false;
        if(useOverride && Data.OverrideFeatureBundle != null)
        {
            // When an override feature bundle is used, the passed bundle is kept in
            // checkDefaultData as a second choice, and the useTroopBat flag is passed on to the
            // prefab's Init.
            useTroopBat = true;
            checkDefaultData = featuredBundle;
            featuredBundle = Data.OverrideFeatureBundle;
        }

        // Try to find a corresponding background
        ShopListIcon useBackgroundPrefab = null;
        // A null featuredBundle skips the search and goes straight to the fallback below.
        if (featuredBundle != null)
        {
            GWShopData.RewardTypes demandCheck = featuredBundle.GetRewardType();
            for (int i = 0; i < BundleOfferDisplayPrefabs.Length; i++)
            {
                if (BundleOfferDisplayPrefabs[i].Type == demandCheck)
                {
                    useBackgroundPrefab = BundleOfferDisplayPrefabs[i];
                    break;
                }
            }
        }

        // If not found, use a default reward type
        if (useBackgroundPrefab == null)
        {
            // Recursive calls pass useOverride false, so the override feature bundle is tried at
            // most once per call chain.
            if(checkDefaultData != null)
            {
                return SetImagesAndBackground(checkDefaultData, false);
            }
            // The default troop bundle is given amount 0. Data.BackgroundImage is set first, so
            // its non-empty name and base are kept by the recursive call instead of the prefab's
            // kingdom link.
            DefaultTroopInfo defaultInformation = GetDefaultTroopInfo(Data.FocalReward);
            featuredBundle = new GWShopBundle(0, defaultInformation.TroopId, (int)GWShopData.RewardTypes.Troop);
            Data.BackgroundImage = defaultInformation.AssetBundleLink;
            return SetImagesAndBackground(featuredBundle, false);
        }

        // The prefab instance is placed under DisplayHolder, anchored to AnchorWidget, and starts
        // at DisplayHolder's depth.
        ShopListIcon createdBackground = DisplayHolder.gameObject.InstantiateChild(useBackgroundPrefab);
        if(AnchorWidget == null)
        {
            AnchorWidget = BundleBackground;
        }
        createdBackground.AnchorToWidget(AnchorWidget);
        createdBackground.SetStartDepth(DisplayHolder.depth);
        createdBackground.Init(featuredBundle, useTroopBat);

        // Try to get a backdrop image for this bundle, otherwise just keep the backgroundname
        if (string.IsNullOrEmpty(backGroundAssetLink.FileName) || string.IsNullOrEmpty(backGroundAssetLink.FileBase))
        {
            backGroundAssetLink = createdBackground.KingdomBackgroundLink;
        }
        // Stored back into the offer data, so later calls on the same data reuse this backdrop.
        Data.BackgroundImage = backGroundAssetLink;

        return BundleBackground.SetTextureName(backGroundAssetLink.FileName, backGroundAssetLink.FileBase);
    }

    /// <summary>
    /// Pairs a fallback troop id with the backdrop texture link used when no background prefab
    /// matches.
    /// </summary>
    public struct DefaultTroopInfo
    {
        public int TroopId;
        public AssetBundleLink AssetBundleLink;

        public DefaultTroopInfo(int troopId, string backgroundFileName, string backgroundFileBase)
        {
            TroopId = troopId;
            AssetBundleLink = new AssetBundleLink(backgroundFileName, backgroundFileBase);
        }
    }

    protected DefaultTroopInfo GetDefaultTroopInfo(GWShopData.RewardTypes focalReward)
    {
        // Returns the fallback troop and backdrop chosen by the focal reward type.
        switch (focalReward)
        {
            case GWShopData.RewardTypes.Souls:
                return new DefaultTroopInfo(SOULS_TROOP_ID, HelperFunctions.GetBackgroundTextureFilePath(SOULS_BACKGROUND_FILEBASE), SOULS_BACKGROUND_FILEBASE);
            case GWShopData.RewardTypes.Gold:
                return new DefaultTroopInfo(GOLD_TROOP_ID, HelperFunctions.GetBackgroundTextureFilePath(GOLD_BACKGROUND_FILEBASE), GOLD_BACKGROUND_FILEBASE);
            case GWShopData.RewardTypes.TreasureMaps:
                return new DefaultTroopInfo(MAPS_TROOP_ID, HelperFunctions.GetBackgroundTextureFilePath(MAPS_BACKGROUND_FILEBASE), MAPS_BACKGROUND_FILEBASE);
			case GWShopData.RewardTypes.TraitStones:
				return new DefaultTroopInfo (TRAITSTONE_TROOP_ID, HelperFunctions.GetBackgroundTextureFilePath (TRAITSTONE_BACKGROUND_FILEBASE), TRAITSTONE_BACKGROUND_FILEBASE);
			case GWShopData.RewardTypes.Ingots: 
				return new DefaultTroopInfo(INGOT_TROOP_ID, HelperFunctions.GetBackgroundTextureFilePath(INGOT_BACKGROUND_FILEBASE), INGOT_BACKGROUND_FILEBASE);
            case GWShopData.RewardTypes.GoldKeys:
            case GWShopData.RewardTypes.GloryKeys:
            case GWShopData.RewardTypes.GemKeys:
            case GWShopData.RewardTypes.EventKeys:
            case GWShopData.RewardTypes.VIPKeys:
                return new DefaultTroopInfo(KEYS_TROOP_ID, HelperFunctions.GetBackgroundTextureFilePath(KEYS_BACKGROUND_FILEBASE), KEYS_BACKGROUND_FILEBASE);
            case GWShopData.RewardTypes.GuildKeysForAll:
            case GWShopData.RewardTypes.GuildKeys:
                // Select a guild troop at random
                int guildTroopID = UnityEngine.Random.Range(GUILD_TROOP_START_ID, GUILD_TROOP_END_ID + 1);
                return new DefaultTroopInfo(guildTroopID, HelperFunctions.GetBackgroundTextureFilePath(GUILD_BACKGROUND_FILEBASE), GUILD_BACKGROUND_FILEBASE);
            // Falls back to the type of the first BundleData entry. If that entry is itself a
            // Bundle, or there is no entry, Gems is used instead. Gems has no case of its own
            // here, so it lands in the general default pair.
            case GWShopData.RewardTypes.Bundle:
                // go to the general background 
                if (Data != null && Data.ShopData != null
                    && Data.ShopData.BundleData != null && Data.ShopData.BundleData.Length >= 1)
                {
                    var firstReward = Data.ShopData.BundleData[0].GetRewardType();
                    return GetDefaultTroopInfo(firstReward != GWShopData.RewardTypes.Bundle ? firstReward : GWShopData.RewardTypes.Gems);
                }
                return GetDefaultTroopInfo(GWShopData.RewardTypes.Gems);
            default:
                return new DefaultTroopInfo(FINLEY_TROOP_ID, HelperFunctions.GetBackgroundTextureFilePath(GENERAL_BACKGROUND_FILEBASE), GENERAL_BACKGROUND_FILEBASE);
        }
    }

    /// <summary>
    /// Update the information displayed for the focus bundle, based on the shop data and focus bundle.
    /// </summary>
    private void UpdateFocusBundleText()
    {
        // Subtext precedence: start with the short-description key for a positive offer id,
        // replace it with the flavor id when enabled, then let the reward-type cases below fill it
        // in or replace it.
        GWShopData data = Data.ShopData;

        string name = string.Empty, subtext = string.Empty;
        int offerId = GetOfferId();
        if (offerId > 0)
        {
            subtext = string.Format("[OFFER_{0}_SHORT_DESCRIPTION]", offerId);
        }
        if (ShouldDisplayFlavorTextId && !string.IsNullOrEmpty(data.FlavorTextLocId))
        {
            subtext = data.FlavorTextLocId;
        }

        // With no focus bundle, the name stays empty and only the subtext from above is shown.
        if(focusBundle != null)
        { 
            // Calculate  the name and full text  
            switch (focusBundle.GetRewardType())
            {
                case GWShopData.RewardTypes.Troop:
					int rewardId = focusBundle.RewardData;
					name = RewardTypeHelperFunctions.GetTextFromType(RewardType.Troop, focusBundle.Reward, rewardId);

					// Use the troop data rarity instead, in case the data value is corrupt
					GWTroopData troop = GWGameState.Inst.TroopDataMgr.GetTroopData(rewardId);
					if (troop != null)
					{
						KingdomData kingdom = troop.GetKingdom();

						string kingdomName = string.Empty;
						// Kingdom and rarity are shown only when no description or flavor text has
						// already filled the subtext.
						if (string.IsNullOrEmpty(subtext))
						{
							if (kingdom != null)
							{
								kingdomName = LocalizationMgr.Inst.GetEntry(kingdom.Name);
							}
							int rarityIndex = troop.GetRarityIndex();
							string rarityString = LocalizationMgr.Inst.GetEntry(string.Format("[RARITY_{0}]", rarityIndex));

							subtext = string.Format("{0} {1}", kingdomName, HelperFunctions.ColourString(GWTroopDataMgr.Inst.GetRarityColor(rarityIndex), rarityString));
						}
                    }
                    break;
                case GWShopData.RewardTypes.LiveEventTroop:
                    int guaranteedTroopId = focusBundle.RewardData;
                    // The guaranteed reward is named as a pet when the id is a pet id, and as a
                    // troop otherwise. The subtext is always replaced by the flavor text.
                    name = LocalizationMgr.GetText("[N_GUARANTEED]", RewardTypeHelperFunctions.GetTextFromType((RewardType)(HelperFunctions.IsPetId(guaranteedTroopId) ? RewardType.Pet : RewardType.Troop), focusBundle.Reward, guaranteedTroopId));
                    subtext = data.FlavorTextLocId;
                    break;
                case GWShopData.RewardTypes.LiveEventPoolTroop:
                    LiveEventsData.EventType eventType = (LiveEventsData.EventType)focusBundle.RewardData;
                    LiveEventsData eventData = GWGameState.Inst.GetLiveEventData(eventType);
                    name = string.Empty;
                    // The event types not listed here, and PetRescue, leave the name empty.
                    // Invasion and RaidBoss names are built from the current event data.
                    switch (eventType)
                    {
                        case LiveEventsData.EventType.Bounty:
                            name = "[BOUNTY_TROOP_PACK]";
                            break;
                        case LiveEventsData.EventType.Invasion:
                            string kingdomTroopType = eventData.TroopType;
                            if (!string.IsNullOrEmpty(kingdomTroopType))
                            {
                                string kingdomType = LocalizationMgr.GetText(string.Format("[TROOPTYPE_{0}]", kingdomTroopType.ToUpperInvariant()));
                                name = LocalizationMgr.GetText("[N_TROOPS]", kingdomType);
                            }
                            break;
                        case LiveEventsData.EventType.RaidBoss:
                            KingdomData thisKingdom = KingdomDataMgr.Inst.GetKingdomData(eventData.Kingdom);
                            if (thisKingdom != null)
                            {
                                name = LocalizationMgr.GetText("[N_TROOPS]", LocalizationMgr.GetText(thisKingdom.Name));
                            }
                            break;
                        case LiveEventsData.EventType.PetRescue:

                            break;
                    }
                    subtext = data.FlavorTextLocId;
                    break;
                case GWShopData.RewardTypes.Weapon:
                    var weaponContainer = RewardTypeConverters.ConvertRewardTypesToRewardType(focusBundle.GetRewardType(), focusBundle.RewardData);
                    name = RewardTypeHelperFunctions.GetTextFromType(weaponContainer.RewardType, focusBundle.Reward, weaponContainer.Id);
                    Weapon weapon = GWGameState.Inst.WorldData.GetWeapon(focusBundle.RewardData);
                    // The weapon's kingdom and label are used only when no earlier text has filled
                    // the subtext.
                    if (weapon != null && string.IsNullOrEmpty(subtext))
                    {
                        var kingdomBelonged = KingdomDataMgr.Inst.GetKingdomData(weapon.KingdomId);
                        if (kingdomBelonged != null)
                        {
                            subtext = kingdomBelonged.LocalizedName + " " + LocalizationMgr.GetTextNonParams("[WEAPON]");
                        }
                    }

                    // Extract background from bonus troops
                    LiveEventsData eventDataForBonus = null;
                    // Finds the first live-event reward in the offer that has event data. The
                    // continue in the switch skips every other reward type.
                    if (Data != null && Data.OfferRewards != null)
                    {
                        var checkRewards = Data.OfferRewards;
                        for (int i = 0; i < checkRewards.Count; i++)
                        {
                            var offerRewardData = checkRewards[i];
                            if (offerRewardData.Rewards == null)
                            {
                                continue;
                            }
                            foreach (var reward in offerRewardData.Rewards)
                            {
                                if (reward == null)
                                {
                                    continue;
                                }
                                switch (reward.GetRewardType())
                                {
                                    case GWShopData.RewardTypes.LiveEventEnergy:
                                    case GWShopData.RewardTypes.LiveEventPoolTroop:
                                    case GWShopData.RewardTypes.LiveEventTroop:
                                        eventDataForBonus = GWGameState.Inst.GetLiveEventData(reward.RewardData);
                                        break;
                                    default:
                                        continue;
                                }
                                if (eventDataForBonus != null)
                                {
                                    break;
                                }
                            }

                            if (eventDataForBonus != null)
                            {
                                break;
                            }
                        }
                    }
                    
                    if(eventDataForBonus != null)
                    {
                        // Any live-event bonus replaces the weapon subtext with the flavor text.
                        // The backdrop is then taken from the kingdom of the event's gacha troop
                        // or, failing that, the gacha pet's kingdom.
                        subtext = data.FlavorTextLocId;
                        KingdomData bonusKingdom = null;
                        GWTroopData bonusTroop = GWTroopDataMgr.Inst.GetTroopData(eventDataForBonus.GachaTroop);
                        if(bonusTroop != null)
                        {
                            bonusKingdom = bonusTroop.GetKingdom();
                        }
                        else
                        {
                            PetData bonusPet = PetDataMgr.Inst.GetPetData(eventDataForBonus.GachaTroop);
                            if(bonusPet != null)
                            {
                                bonusKingdom = KingdomDataMgr.Inst.GetKingdomData(bonusPet.KingdomId);
                            }
                        }
                        
                        if (Data != null && bonusKingdom != null)
                        {
                            // Set here so that SetImagesAndBackground, which runs later in
                            // InitAsync, finds a complete link and keeps it.
                            Data.BackgroundImage = new AssetBundleLink
                            {
                                FileName = HelperFunctions.GetBackgroundTextureFilePath(bonusKingdom.FileBase),
                                FileBase = bonusKingdom.FileBase
                            };
                        }
                    }

                    break;
                default:
                    var typeContainer = RewardTypeConverters.ConvertRewardTypesToRewardType(focusBundle.GetRewardType(), focusBundle.RewardData);
                    name = RewardTypeHelperFunctions.GetTextFromType(typeContainer.RewardType, focusBundle.Reward, typeContainer.Id);
                    break;
            }
        }

		// Both labels are always rewritten, so leftover text from an earlier quantity or focus is
		// replaced.
		BundleName.TextId(name);
        BundleSubText.TextId(subtext);
    }

    public void IncreasePurchaseQuantity()
    {
        // Wraps from the last amount back to the first. Example: with 12 amounts, index 11 becomes
        // 0.
        PurchaseCountIndex = (PurchaseCountIndex + 1) % PurchaseAmounts.Count;
        SetPurchaseQuantity(PurchaseAmounts[PurchaseCountIndex]);
    }

    public void GoToNextHelpLabelValue()
    {
        // Picks the smallest labelled amount above the current count, or the largest amount when
        // no such label exists. Example: with the label at 7 and count 3, the result is 7; at 7 it
        // jumps to the last entry.
        int maxAmount = PurchaseAmounts[PurchaseAmounts.Count - 1];
        if (PurchaseAmountsHelpLabels != null)
        {
            foreach (KeyValuePair<int, string> pair in PurchaseAmountsHelpLabels)
            {
                if (pair.Key > PurchaseCount)
                {
                    maxAmount = Mathf.Min(maxAmount, pair.Key);
                }
            }
        }

        int index = PurchaseAmounts.FindIndex(el => { return el == maxAmount; });
        if (index >= 0)
        {
            PurchaseCountIndex = index;
            SetPurchaseQuantity(PurchaseAmounts[PurchaseCountIndex]);
        }
    }

    public void DecreasePurchaseQuantity()
    {
        // Count is added before subtracting so the index never goes negative. Example: with 12
        // amounts, index 0 becomes (0 + 12 - 1) % 12 = 11.
        PurchaseCountIndex = (PurchaseCountIndex + PurchaseAmounts.Count - 1) % PurchaseAmounts.Count;
        SetPurchaseQuantity(PurchaseAmounts[PurchaseCountIndex]);
    }

    public void GoToPreviousHelpLabelValue()
    {
        // Mirror of GoToNextHelpLabelValue: the largest labelled amount below the count, or the
        // first amount when no such label exists.
        int minAmount = PurchaseAmounts[0];
        if (PurchaseAmountsHelpLabels != null)
        {
            foreach (KeyValuePair<int, string> pair in PurchaseAmountsHelpLabels)
            {
                if (pair.Key < PurchaseCount)
                {
                    minAmount = Mathf.Max(minAmount, pair.Key);
                }
            }
        }

        // Every label key and both end values come from PurchaseAmounts, so the lookup is expected
        // to find an index; the guard only skips the update if it does not.
        int index = PurchaseAmounts.FindIndex(el => { return el == minAmount; });
        if (index >= 0)
        {
            PurchaseCountIndex = index;
            SetPurchaseQuantity(PurchaseAmounts[PurchaseCountIndex]);
        }
    }

    private void SetPurchaseQuantity(int purchaseQty, bool updateDisplay = true)
    {
        PurchaseCount = purchaseQty;
        if (QuantityLabel != null)
        {
            // The quantity label and its rarity hint are updated even when updateDisplay is false,
            // which is how InitAsync shows the quantity before icons exist.
            QuantityLabel.TextId("[QUANTITY_SHORT_N:]", PurchaseCount);
            if (PurchaseAmountsHelpLabels != null && PurchaseAmountsHelpLabels.ContainsKey(PurchaseCount))
            {
                TroopQuantityHelpLabel.TextId(PurchaseAmountsHelpLabels[PurchaseCount]);
                TroopQuantityHelpLabel.gameObject.SetActive(true);
            }
            else
            {
                TroopQuantityHelpLabel.gameObject.SetActive(false);
            }
            QtyLabelSizer.ForceRefresh();
        }

        if (!updateDisplay)
        {
            return;
        }

        // The price shown is the unit cost times the count. Example: cost 50 and quantity 3 show
        // 150.
        PurchaseButton.SetCurrency(new GWButtonCurrency.RewardCost(RewardTypeConverters.ConvertCostTypeToRewardType(Data.ShopData.GetCostType()), Data.ShopData.GetCost() * PurchaseCount));
        PurchaseButton.SetCurrencyDisplayItemUIDepths(PurchaseButton.Highlight.depth + 1);

        if (CurrentSingleItemDisplay != null)
        {
            CurrentSingleItemDisplay.UpdatePurchaseQuantity(PurchaseCount);
        }

        if (rewardDisplayItemList != null && rewardDisplayItemList.Count > 0)
        {
            RewardCycleOverridableDisplayItem reward;
            for (int i = 0, length = rewardDisplayItemList.Count; i < length; ++i)
            {
                reward = rewardDisplayItemList[i];
                if (reward == null)
                {
                    continue;
                }

                reward.UpdatePurchaseQuantity(PurchaseCount);
            }
        }

        if (focusBundle != null)
        {
            // The focus bundle amount is recomputed from BaseReward each time, not scaled again.
            // Example: BaseReward 10 and quantity 3 give 30, and the name text is then rebuilt.
            focusBundle.Reward = focusBundle.BaseReward * purchaseQty;
            UpdateFocusBundleText();
        }

        // Each skip button shows when the count is not yet at that end of the list, or when a
        // labelled amount lies beyond the count in that direction.
        bool canPurchaseMore = purchaseQty < PurchaseAmounts[PurchaseAmounts.Count - 1];
        bool canPurchaseLess = purchaseQty > PurchaseAmounts[0];
        if (PurchaseAmountsHelpLabels != null && PurchaseAmountsHelpLabels.Count > 0)
        {
            foreach (KeyValuePair<int, string> pair in PurchaseAmountsHelpLabels)
            {
                if (pair.Key > purchaseQty)
                {
                    canPurchaseMore = true;
                }
                else if (pair.Key < purchaseQty)
                {
                    canPurchaseLess = true;
                }
            }
        }
        SkipToNextImportantValueBtn.gameObject.SetActive(canPurchaseMore);
        SkipToPreviousImportantValueBtn.gameObject.SetActive(canPurchaseLess);
    }

    public static GWShopData.RewardTypes GetImageDisplayType(GWShopData.RewardTypes currentFeatureType)
    {
        // Troop-like, weapon, skin, pet and race types map to themselves; all other types become
        // Bundle, so currency offers never match a specific reward as their focus.
        switch (currentFeatureType)
        {
            case GWShopData.RewardTypes.Skin:
            case GWShopData.RewardTypes.Weapon:
            case GWShopData.RewardTypes.Troop:
            case GWShopData.RewardTypes.LiveEventPoolTroop:
            case GWShopData.RewardTypes.LiveEventTroop:
            case GWShopData.RewardTypes.Pet:
            case GWShopData.RewardTypes.Race:
                return currentFeatureType;
        }
        return GWShopData.RewardTypes.Bundle;
    }

    /// <summary>
    /// Convert the reward type(and if necessary the id of the reward) to the corresponding rarity display color.
    /// </summary>
    /// <param name="currentFeatureType">The reward type we are refering to.</param>
    /// <param name="id">Some reward types need some id nuances to determine what rarity we are are grabbing the color for.</param>
    /// <returns></returns>
    public static Color GetColorForRewardType(GWShopData.RewardTypes currentFeatureType, int id = 0)
    {
        // Troop looks up the troop's rarity by id, RandomTroop treats the id itself as a rarity
        // index, and Weapon uses the weapon's rarity, or index 0 when the weapon is not found.
        switch (currentFeatureType)
        {
            case GWShopData.RewardTypes.Troop:
				return GWTroopDataMgr.Inst.GetTroopRarityColor(id);
            case GWShopData.RewardTypes.RandomTroop:
                return GWTroopDataMgr.Inst.GetRarityColor(id);
            case GWShopData.RewardTypes.Weapon:
                var weapon = GWGameState.Inst.WorldData.GetWeapon(id);
                int rarity = weapon != null ? weapon.GetRarityIndex() : 0;
                return GWTroopDataMgr.Inst.GetRarityColor(rarity);
            case GWShopData.RewardTypes.Gems:
            case GWShopData.RewardTypes.Skin:
            case GWShopData.RewardTypes.Race:
            case GWShopData.RewardTypes.Pet:
                // Gems, Skin, Race and Pet always use the Mythic color, whatever id is passed.
                return GWTroopDataMgr.Inst.GetRarityColor(TroopRarity.Mythic);
            default:
                // Every other type is converted to a RewardType and id and colored by the border
                // rarity that ResourceCard assigns to it.
                var container = RewardTypeConverters.ConvertRewardTypesToRewardType(currentFeatureType, id);
                var borderRarity = ResourceCard.GetBorderSpriteRarity(container.RewardType, container.Id);
                return GWTroopDataMgr.Inst.GetRarityColor(borderRarity);
        }
    }
}
