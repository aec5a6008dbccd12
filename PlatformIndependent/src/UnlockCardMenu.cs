using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows the cards unlocked by a result and reports each gain to analytics; the continue button
/// doubles as skip while cards are still animating.
/// </summary>
public class UnlockCardMenu : GWMenu {
    public ResourceCardManager CardManager;
    public UILabel Header;
    public GWButton ContinueButton;

    private Action NextScreenAction;

    private const float OFFSCREEN_Y_VAL_PX = 2000;
    private SimpleReward[] UncollapsedSimpleRewards;

    /// <summary>
    /// Initializes the unlock card menu. This is called to setup things before showing the menu.
    /// </summary>
    /// <param name="simpleRewards"></param>
    /// <param name="disableDeltaDNA"></param>
    /// <param name="nextScreenAction"></param>
    public void Init(SimpleReward[] simpleRewards, bool disableDeltaDNA, Action nextScreenAction) {
        // The uncollapsed rewards are kept for the chaos orb contents menu opened on close, since
        // the list below is collapsed and consolidated.
        UncollapsedSimpleRewards = simpleRewards;

        // A null reward array makes the cards come from the cached unlock list instead.
        List<SimpleReward> simpleRewardsList = simpleRewards != null ? simpleRewards.CollapseSimpleRewards().ConsolidateChaosOrbs() : null;
        NextScreenAction = nextScreenAction;

        SetupRewardCards(simpleRewardsList);

        UpdateButtonText();

        // The continue button starts selected so confirm always has a target, even before any card
        // exists.
        InitialSelectedElement = ContinueButton;
        SelectedElement = ContinueButton;

        // Starts after the cards are set up because the animation moves the card manager and reads
        // its card list.
        StartCoroutine(AnimateElements());
    }

    /// <summary>
    /// Can be called if you want to overwritte the heading that is set in the PMM.
    /// </summary>
    /// <param name="newHeading"></param>
    public void OverwriteHeading(string newHeading) {
        if (Header) {
            Header.TextId(newHeading);
        }
    }

    /// <summary>
    /// Setup the reward cards to be used in this menu.
    /// </summary>
    private void SetupRewardCards(List<SimpleReward> simpleRewards) {
        if (simpleRewards == null) {
            // Used only when no simple rewards were passed in.
            List<UnlockData> unlockDataList = GWGameState.Inst.CachedUnlockList.ConsolidateChaosOrbs();
            // Flip the rewards because the UnlockData is added in a r-t-l order.
            unlockDataList.Reverse();

            CardManager.AddCardsFromUnlockDataList(unlockDataList);

            SendEventsForUnlockList(unlockDataList);
        }
        else {
            CardManager.AddCardsFromSimpleRewardList(simpleRewards);

            SendEventsForSimpleRewardsList(simpleRewards);

            // Runs only on the simple reward path, comparing its cards against the cached unlock
            // list.
            CardManager.DebugCompareAllRewards(
                GWGameState.Inst.CachedUnlockList.ConsolidateChaosOrbs(), simpleRewards
            );
        }

        // Sort and reposition the cards as needed.
        CardManager.SortCardsAndAddToPanel();

        // Setup card link downs.
        UpdateCardControllerLinksDowns(ContinueButton);

        // Setup card link up.
        SetCardControllerLinkUp(CardManager.Cards.Count - 1);
    }

    /// <summary>
    /// Animate the screen in (moves cards in to screen -> then animates them in).
    /// </summary>
    /// <returns></returns>
    private IEnumerator AnimateElements(bool isReplay = false) {
        // Stops any tween still running on this menu so a replay does not fight an earlier one.
        iTween.Stop(this.gameObject);

        // Moves the cards off screen while they settle, then back after the short wait, so the
        // first frame never shows them in place before their animation.
        CardManager.transform.Translate(new Vector3(0, OFFSCREEN_Y_VAL_PX, 0));

        yield return new WaitForSeconds(0.2f);

        CardManager.transform.Translate(new Vector3(0, -1 * OFFSCREEN_Y_VAL_PX, 0));

        // With isReplay set, the same cards animate again instead of new ones being added.
        CardManager.AnimateInResourceCards(CardManager.Cards, isReplay);

        // The label is set again after the animation starts so it reads skip; the loop below then
        // polls until it ends and sets continue.
        UpdateButtonText();

        while (CardManager.AnimationPlaying) {
            yield return new WaitForSeconds(0.3f);
        }

        UpdateButtonText();
    }

    /// <summary>
    /// Update the buttons text.
    /// </summary>
    public void UpdateButtonText() {
        // Set the continue button text appropriately.
        if (ContinueButton && ContinueButton.Label) {
            ContinueButton.Label.TextId(CardManager.AnimationPlaying ? "[SKIP]" : "[CONTINUE]");
        }
    }

    /// <summary>
    /// Pass the specific controller event to the correct place.
    /// Can decide what the controller button presses will do.
    /// </summary>
    /// <param name="controllerEvent"></param>
    public override bool OnControllerEvent(ControllerEvent controllerEvent) {
        // Back never closes at once: it skips running card animations first, like the continue
        // button.
        if (controllerEvent.IsBackButton) {
            OnContinuePressed();

            return true;
        }

        if (controllerEvent.IsDPadButton) {
            // D-pad input is swallowed during card animations so the selection cannot move off a
            // card mid-reveal.
            if (CardManager.AnimationPlaying) {
                return true;
            }

            if (controllerEvent.Button == GameController.Buttons.DPadUp) {
                // Screen was moved -> set up card links.
                UpdateCardControllerLinksDowns(SelectedElement);
            }
            else if (controllerEvent.Button == GameController.Buttons.DPadDown) {
                int index = CardManager.Cards.FindIndex(el => el == SelectedElement);
                if (index >= 0) {
                    SetCardControllerLinkUp(index);
                }
            }
        }

        // Disable all(?) controller events if there is an active reward animation.
        if (CardManager.AnimationPlaying && !controllerEvent.IsBackButton && !controllerEvent.IsConfirmButton) {
            return true;
        }

        return base.OnControllerEvent(controllerEvent);
    }

    /// <summary>
    /// Special case on behavior for when the continue button is pressed.
    /// </summary>
    public void OnContinuePressed() {
        if (CardManager.AnimationPlaying) {
            SkipRewardAnimations();
        }
        else {
            CloseMenu();
        }
    }

    /// <summary>
    /// Call this when you want to skip the animations of the reward cards.
    /// </summary>
    public void SkipRewardAnimations() {
        if (!CardManager || !CardManager.AnimationPlaying) {
            return;
        }

        CardManager.SkipRunningAnimation();
    }

    /// <summary>
    /// Special case for closing the unlock Card Menu when the UI animation (if there is one) is finished
    /// </summary>
    public override void CloseMenu() {
        // Cards are disabled first so they cannot be used while the close coroutine waits.
        CardManager.SetAllCardsDisabled(true);

        // Runs on the game state object, not this menu, so the coroutine keeps going after the
        // menu is popped.
        GWGameState.Inst.StartCoroutine(OnCloseUI());
    }

    /// <summary>
    /// Replays the animations of the resource cards that were part of this result here.
    /// </summary>
    public void ReplayAnimations() {
        StartCoroutine(AnimateElements(true));
    }

    private IEnumerator OnCloseUI() {
        // Try to open the chaos orb content menu if we can. It's inside here because events could have given back chaos orbs through a quest and we needed to wait for the results of those before trying to open the chaos orb contents.
        UnlockData[] unlockData = GWGameState.Inst.CachedUnlockList.ToArray();
        // Waits for the chaos orb menu launch before reading the top menu, so a menu opened by it
        // is seen below.
        yield return GWMenuSuperSystem.Inst.TryLaunchChaosOrbContentsMenu(unlockData, UncollapsedSimpleRewards);

        RevealChaosOrbContentsMenu chaosOrbContentMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() as RevealChaosOrbContentsMenu;
        // This local is never reassigned, so if the top menu was a RevealChaosOrbContentsMenu this
        // loop does not end.
        while(chaosOrbContentMenu != null) {
            yield return null;
        }

        // Then finish this and close the menu
        GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopActiveMenu();

        // Cached unlocks are cleared only after the chaos orb menu has read them above.
        GWGameState.Inst.ClearCachedUnlockData();
        GWGameState.Inst.ClearUnlockData();

        // The next screen runs last, after this menu is popped and the unlock data is gone.
        if (NextScreenAction != null) {
            NextScreenAction();
        }
    }

    public void SendEventsForUnlockList(List<UnlockData> unlockDataList, bool disableDeltaDNA=false) {
        foreach(UnlockData unlockData in unlockDataList) {
            SendEventsForUnlock(unlockData, disableDeltaDNA);
        }
    }

    /// <summary>
    /// A troop takes priority over a weapon in one unlock; a hero class is reported as well as
    /// either.
    /// </summary>
    public void SendEventsForUnlock(UnlockData unlock, bool disableDeltaDNA = false) {
        if (!disableDeltaDNA) {
             if (unlock.TroopId > 0) {
                GWTroopData troopData = GWTroopDataMgr.Inst.GetTroopData(unlock.TroopId);

                if (troopData != null) {
                    // Only the troop's first kingdom is reported; "none" is sent when it has none.
                    KingdomData troopKingdom = troopData.GetKingdom(0);

                    Port.GoWUtilities.SendEvent("troopGained", new Port.GenericObject(
                        "action", "QUEST_REWARD",
                        "troopName", troopData.ReferenceName,
                        "troopRarity", troopData.TroopRarity,
                        "troopLevel", troopData.GetLevel(),
                        "totalKingdomPower", GWGameState.Inst.UserData.TotalKingdomPower,
                        "kingdomName", (troopKingdom != null) ? troopKingdom.ReferenceName : "none",
                        "kingdomPower", GWGameState.Inst.UserData.GetKingdomPower(troopKingdom)
                    ));
                }
            }
            else if (unlock.WeaponId > 0) {
                Weapon weapon = GWGameState.Inst.WorldData.GetWeapon(unlock.WeaponId);
                if (weapon != null) {
                    Port.GoWUtilities.SendEvent("weaponGained", new Port.GenericObject(
                        "weaponName", weapon.ReferenceName,
                        "weaponRarity", weapon.WeaponRarity
                    ));
                }
            }

            if (!string.IsNullOrEmpty(unlock.HeroClass)) {
                // The kingdom comes from GetKingdomData(-1); an empty name is sent when it returns
                // null.
                KingdomData kingdomData = GWGameState.Inst.UserData.GetKingdomData(-1);
                string kingdomName = kingdomData != null ? kingdomData.ReferenceName : string.Empty;

                Port.GoWUtilities.SendEvent("unlockClass", new Port.GenericObject(
                    "className", unlock.HeroClass,
                    "kingdomName", kingdomName
                ));
            }
        }
    }

    public void SendEventsForSimpleRewardsList(List<SimpleReward> simpleRewardList, bool disableDeltaDNA = false) {
        foreach (SimpleReward simpleReward in simpleRewardList) {
            SendEventsForSimpleReward(simpleReward, disableDeltaDNA);
        }
    }

    /// <summary>
    /// Same events as SendEventsForUnlock, but the reward type picks the event and the reward id is
    /// sent as the class name.
    /// </summary>
    public void SendEventsForSimpleReward(SimpleReward reward, bool disableDeltaDNA = false) {
        if (!disableDeltaDNA) {
            if (reward.AsRewardTypeContainer.RewardType == RewardType.Troop) {
                GWTroopData troopData = GWTroopDataMgr.Inst.GetTroopData(reward.AsRewardTypeContainer.Id);

                if (troopData != null) {
                    KingdomData troopKingdom = troopData.GetKingdom(0);

                    Port.GoWUtilities.SendEvent("troopGained", new Port.GenericObject(
                        "action", "QUEST_REWARD",
                        "troopName", troopData.ReferenceName,
                        "troopRarity", troopData.TroopRarity,
                        "troopLevel", troopData.GetLevel(),
                        "totalKingdomPower", GWGameState.Inst.UserData.TotalKingdomPower,
                        "kingdomName", (troopKingdom != null) ? troopKingdom.ReferenceName : "none",
                        "kingdomPower", GWGameState.Inst.UserData.GetKingdomPower(troopKingdom)
                    ));
                }
            }
            else if (reward.AsRewardTypeContainer.RewardType == RewardType.Weapon) {
                Weapon weapon = GWGameState.Inst.WorldData.GetWeapon(reward.AsRewardTypeContainer.Id);

                if (weapon != null) {
                    Port.GoWUtilities.SendEvent("weaponGained", new Port.GenericObject(
                        "weaponName", weapon.ReferenceName,
                        "weaponRarity", weapon.WeaponRarity
                    ));
                }
            }

            if (reward.AsRewardTypeContainer.RewardType == RewardType.HeroClass) {
                KingdomData kingdomData = GWGameState.Inst.UserData.GetKingdomData(-1);
                string kingdomName = kingdomData != null ? kingdomData.ReferenceName : string.Empty;

                Port.GoWUtilities.SendEvent("unlockClass", new Port.GenericObject(
                    "className", reward.AsRewardTypeContainer.Id,
                    "kingdomName", kingdomName
                ));
            }
        }
    }

    /// <summary>
    /// Links every card down to the given element when it is the continue button.
    /// </summary>
    /// <param name="cardLinkDownElement"></param>
    private void UpdateCardControllerLinksDowns(GWMenuElement cardLinkDownElement) {
        // Only the continue button is taken as a link down target; any other element leaves the
        // card links as they are.
        if (cardLinkDownElement != ContinueButton) {
            return;
        }

        foreach (ResourceCard card in CardManager.Cards) {
            card.LinkDown = cardLinkDownElement;
        }
    }

    private void SetCardControllerLinkUp(int dpadUpLinkCardIndex) {
        // Out of range indexes, including -1 from an empty card list, leave the continue button's
        // link up unchanged.
        if (CardManager.Cards == null || CardManager.Cards.Count == 0 || dpadUpLinkCardIndex < 0 || dpadUpLinkCardIndex >= CardManager.Cards.Count) {
            return;
        }

        ContinueButton.LinkUp = CardManager.Cards[dpadUpLinkCardIndex];
    }
}
