/*
 * Shows one reward, built from a shop bundle or a simple reward, as a title label and icon texture
 * on a draggable button. Init wraps the source in a RewardTypeHolder and runs InitCoroutine on
 * GWGameState.Inst, which fills the title, waits for the icon, adds the particle effect and sets
 * HasLoaded. Clicks, wired in Awake, and a matching controller button both go to
 * LaunchSelectedItem, which opens a menu chosen by reward type. InitControllerIcon assigns that
 * button and shows its callout, and UpdatePurchaseQuantity rescales the quantity and refreshes the
 * title.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RewardDisplayItem : GWButtonDraggable
{
    public UILabel Title;
    public UITexture IconTexture;
    public bool IsReward;
    public ControllerIcon ControllerIcon;
    public bool ShowMultiplySymbol;
    public bool ShowResourceTypeText = true;
    public ParticleEffect ParticlePrefab;
    public GameObject RewardHelpParent;

    /// <summary>
    /// Set true only by InitControllerIcon when ControllerIcon exists, so ShowHelpButtonCallout
    /// keeps the callout hidden until that has run.
    /// </summary>
    protected bool showControllerIcon;

    #region Properties

    /// <summary>
    /// None until InitControllerIcon assigns a button; OnControllerEvent compares incoming presses
    /// against it.
    /// </summary>
    public GameController.Buttons SelectControllerButton { get; protected set; }
    public RewardTypeHolder Reward { get; protected set; }
    public bool HasLoaded { get; protected set; }
    public virtual RewardType CurrentRewardType
    {
        get { return Reward.RewardType; }
    }

    /// <summary>
    /// Will be true if the current reward type of this item is a selectable type
    /// </summary>
    public virtual bool IsButtonSelectable
    {
        // Six types count as selectable here, but ShouldShowControllerCallout accepts only four of
        // them: Rune and Pet can be clicked yet never get a controller callout.
        get
        {
            return CurrentRewardType == RewardType.Troop || CurrentRewardType == RewardType.Weapon ||
                CurrentRewardType == RewardType.Skin || CurrentRewardType == RewardType.Rune ||
                CurrentRewardType == RewardType.Pet || CurrentRewardType == RewardType.LiveEventPotion;
        }
    }

    /// <summary>
    /// Awake fills in a default only when nothing was assigned earlier, so options set before Awake
    /// are kept.
    /// </summary>
    public IconTextureOptions IconOptions { get; set; }

    #endregion
    #region Holder

    /// <summary>
    /// A struct, so reading Reward yields a copy; changes must be written back through the
    /// property, as UpdatePurchaseQuantity does.
    /// </summary>
    public struct RewardTypeHolder
    {
        public RewardTypeConverters.RewardTypeContainer RewardTypeContainer;
        /// <summary>
        /// Quantity at construction; UpdatePurchaseQuantity scales from this value, so Quantity can
        /// change while BaseQuantity stays fixed.
        /// </summary>
        public int BaseQuantity;
        public int Quantity;
        public GWShopBundle ShopBundle;
        public RewardType RewardType
        {
            get { return RewardTypeContainer.RewardType; }
        }
        public int RewardId
        {
            get { return RewardTypeContainer.Id; }
        }

        public RewardTypeHolder(RewardTypeConverters.RewardTypeContainer reward, int quantity)
        {
            RewardTypeContainer = reward;
            Quantity = quantity;
            BaseQuantity = Quantity;
            ShopBundle = null;
        }
        public RewardTypeHolder(GWShopBundle reward)
        {
            // Type and id come from converting the bundle's reward type and data, and the amount
            // from reward.Reward.
            RewardTypeContainer = RewardTypeConverters.ConvertRewardTypesToRewardType(reward.GetRewardType(), reward.RewardData);
            Quantity = reward.Reward;
            BaseQuantity = Quantity;
            ShopBundle = reward;
        }
        public RewardTypeHolder(SimpleReward simpleReward)
        {
            RewardTypeContainer = RewardTypeConverters.ConvertSimpleRewardToRewardType(simpleReward.Type, simpleReward.Data);
            Quantity = simpleReward.Amount;
            BaseQuantity = Quantity;
            ShopBundle = null;
        }
    }
    #endregion
    #region Init

    private void Awake()
    {
        OnHoverCursorMode = MouseCursorMode.Default;
        SelectControllerButton = GameController.Buttons.None;
        // NGUI's EventDelegate.Set replaces any delegates already on OnClick, so a click only
        // launches the selected item.
        EventDelegate.Set(OnClick, () =>
        {
            LaunchSelectedItem();
        });

        if (IconOptions == null)
        {
            IconOptions = new IconTextureOptions
            {
                CycleIconsWhenPossible = true
            };
        }
    }

    public virtual Coroutine Init(GWShopBundle reward)
    {
        Reward = new RewardTypeHolder(reward);
        // Started on GWGameState.Inst rather than on this component, so deactivating this item
        // does not stop the load.
        return GWGameState.Inst.StartCoroutine(InitCoroutine(Reward));
    }

    public virtual Coroutine Init(SimpleReward resource)
    {
        Reward = new RewardTypeHolder(resource);
        return GWGameState.Inst.StartCoroutine(InitCoroutine(Reward));
    }

    public IEnumerator InitCoroutine(RewardTypeHolder reward)
    {
        // Stays false until the icon has finished loading, so callers can tell whether the display
        // is complete.
        HasLoaded = false;
        Reward = reward;

        // Hides the controller callout while loading; a false argument always deactivates it.
        ShowHelpButtonCallout(false);

        // Only ever switches the cursor to Button; nothing here sets it back to Default for a
        // non-selectable reward.
        if (IsButtonSelectable)
        {
            OnHoverCursorMode = MouseCursorMode.Button;
        }

        yield return SetDisplayValues(Reward);

        InitParticleEffect();

        HasLoaded = true;
        // Called explicitly after loading so an override of OnEnable can act on the finished
        // display.
        OnEnable();
    }

    protected virtual void InitParticleEffect()
    {
        if (ParticlePrefab == null) { return; }

        InitParticleEffectOnWidget(IconTexture, ParticlePrefab);
    }

    protected static void InitParticleEffectOnWidget(UIWidget targetWidget, ParticleEffect effectPrefab)
    {
        if (targetWidget == null) { return; }
        // The effect is attached to the widget's transform and given its depth, so it draws
        // together with that widget.
        ParticleEffect.Create(effectPrefab, targetWidget.cachedTransform, targetWidget, targetWidget.depth);
    }

    protected virtual void OnEnable()
    {

    }

    /// <summary>
    /// The title is set at once; the icon coroutine is returned so InitCoroutine can wait for it.
    /// </summary>
    protected virtual Coroutine SetDisplayValues(RewardTypeHolder rewardDisplay)
    {
        SetTitleText(rewardDisplay);
        return SetIcon(rewardDisplay.RewardTypeContainer);
    }

    protected virtual void SetTitleText(RewardTypeHolder rewardDisplay)
    {
        if (Title != null)
        {
            // By default the title is localized text built from type, quantity, id and IsReward;
            // otherwise it shows only the number, for example quantity 5 with ShowMultiplySymbol
            // gives "x5".
            if (ShowResourceTypeText)
            {
                Title.TextId(RewardTypeHelperFunctions.GetTextFromType(rewardDisplay.RewardType,
                    rewardDisplay.Quantity, rewardDisplay.RewardId, IsReward));
            }
            else
            {
                Title.text = ShowMultiplySymbol ? "x" + HelperFunctions.LocalizeInt(rewardDisplay.Quantity) : HelperFunctions.LocalizeInt(rewardDisplay.Quantity);
            }
        }
    }

    /// <summary>
    /// Sets our icon texture to the provided values.
    /// </summary>
    protected virtual Coroutine SetIcon(RewardTypeConverters.RewardTypeContainer rewardContainer)
    {
        // The icon object is activated before its texture has loaded.
        IconTexture.gameObject.SetActive(true);
        return IconTextureHelper.SetTextureFromType(rewardContainer.RewardType, rewardContainer.Id, IconTexture, IconOptions);
    }
    #endregion

    /// <summary>
    /// Called when the player selects this reward display item via Xbox 360 controller. External
    /// button assignments decide what buttons can select this item.
    /// </summary>
    /// <returns>Returns true if control was taken by this button, false if it should be passed on to the next handler.</returns>
    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // A matching press consumes the event and returns true even when LaunchSelectedItem opened
        // nothing.
        if (controllerEvent.Button == SelectControllerButton)
        {
            LaunchSelectedItem();
            return true;
        }
        return base.OnControllerEvent(controllerEvent);
    }

    /// <summary>
    /// Will Launch the selected item if it is a selectable object and its selectbale.
    /// </summary>
    public bool LaunchSelectedItem()
    {
        // Skin, Weapon and Rune return true after opening their menus; Troop, Pet and
        // LiveEventPotion break out of the switch and reach the final false even though they open
        // a menu or popup.
        if (IsButtonSelectable)
        {
            switch (CurrentRewardType)
            {
                case RewardType.Skin:
                    {
                        int skinID = Reward.RewardId;
                        GWMenuSuperSystem.Inst.LaunchArmourBonusMenu(skinID);
                        return true;
                    }
                case RewardType.Troop:
                    {
                        int troopID = Reward.RewardId;
                        GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(troopID,
                            TroopInfoMenu.ButtonFlags.Inspecting,
                            -1, false, TroopInfoMenu.CardStates.Troop,
                            TutorialMenu.TutorialStep.Unset, string.Empty);

                        break;
                    }
                case RewardType.Weapon:
                    {
                        int weaponID = Reward.RewardId;
                        GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(weaponID,
                            TroopInfoMenu.ButtonFlags.Inspecting,
                            -1, false, TroopInfoMenu.CardStates.Spell,
                            TutorialMenu.TutorialStep.Unset, string.Empty);

                        return true;
                    }
                case RewardType.Rune:
                    {
                        int runeId = Reward.RewardId;
                        GWMenuSuperSystem.Inst.LaunchTraitstoneRegionsMenu(runeId);
                        return true;
                    }
                case RewardType.Pet:
                    {
                        int petId = Reward.RewardId;
                        GWMenuSuperSystem.Inst.LaunchPetInfoMenu(petId, PetCard.CardStyles.Pet, false);

                        break;
                    }
                case RewardType.LiveEventPotion:
                    {
                        // The popup is anchored on RewardHelpParent, falling back to this item's
                        // own GameObject when that is unassigned.
                        GWMenuSuperSystem.Inst.ToggleRewardHelpPopup(CurrentRewardType, Reward.RewardId, RewardHelpParent ?? gameObject, RewardHelpPopup.PopupOrientation.Vertical);
                        break;
                    }
            }
        }
        return false;
    }


    // Doing this so our uifeedbackOnEnable component works properly
    public void OnPressLaunchSelectedItem()
    {
        this.LaunchSelectedItem();
    }

    /// <summary>
    /// Called by an external object to display the controller callout.
    /// </summary>
    public bool InitControllerIcon(GameController.Buttons buttonType)
    {
        // Checked before the button is stored, so a Rune or Pet reward gets no select button and
        // the call returns false.
        if (!ShouldShowControllerCallout())
        {
            return false;
        }

        SelectControllerButton = buttonType;
        // Without a ControllerIcon the button is still assigned and true is returned; only the
        // visual callout is skipped.
        if (ControllerIcon != null)
        {
            showControllerIcon = true;
            ShowHelpButtonCallout(true);
            ControllerIconMapper.Icons iconType = ControllerIconMapper.ConvertGameControllerButtonToIcon(buttonType);
            ControllerIcon.SetIcon(iconType);
        }

        return true;
    }

    /// <summary>
    /// Determines if the controller callout should display for the held reward.
    /// </summary>
    public bool ShouldShowControllerCallout()
    {
        switch (CurrentRewardType)
        {
            case RewardType.Troop:
            case RewardType.Weapon:
            case RewardType.Skin:
            case RewardType.LiveEventPotion:
                // Valid types to be displayed.
                return true;
        }
        return false;
    }

    /// <summary>
    /// Enables or disables the display of our help button
    /// </summary>
    public void ShowHelpButtonCallout(bool enable)
    {
        if (ControllerIcon == null) { return; }
        // Visible only when InitControllerIcon has run, enable is true and the primary controller
        // is not using touch input.
        ControllerIcon.gameObject.SetActive(showControllerIcon && enable && GameInput.Inst.PrimaryController.CurrentInputType != GameController.InputType.Touch);
    }

    public void UpdatePurchaseQuantity(int purchaseQuantity)
    {
        RewardTypeHolder reward = Reward;
        // Scaling always starts from BaseQuantity, so repeated calls don't compound: a base of 10
        // with purchaseQuantity 3 gives 30, and a later call with 2 gives 20.
        reward.Quantity = reward.BaseQuantity * purchaseQuantity;
        Reward = reward;
        // Only the title is refreshed; the icon is left as it was.
        SetTitleText(Reward);
    }
}
