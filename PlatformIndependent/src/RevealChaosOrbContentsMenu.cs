/*
 * Reveals the contents of chaos orbs page by page, where a page holds as many orbs as there are
 * RevealOrbEffects slots. InitialiseMenuData gathers one SimpleReward per chaos orb that has
 * something inside. Confirm presses drive a ShowState machine: Idle starts the reveals, Revealing
 * skips them, and EndIdle is reached when every orb on the page has finished. From EndIdle a press
 * closes the menu if all orbs are revealed, or fades in the next page. A timer coroutine measures
 * time since the reveals started, so EndIdle ignores presses that come too soon.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RevealChaosOrbContentsMenu : GWMenu
{
    // Const.
    public float TimeBetweenOrbReveals = 1f;
    /// <summary>
    /// Seconds after the reveals start, or after the last skip, before an EndIdle press may close
    /// the menu or advance.
    /// </summary>
    public float OrbsRevealedInputLockTime = 1f;
    /// <summary>
    /// Split evenly between fading the old page out and the next one in.
    /// </summary>
    public float OrbRefreshTime = 1f;

    // Settings
    public GWSizer OrbSizer;
    public UIWidget OrbParentWidget;
    public RevealChaosOrbEffect[] RevealOrbEffects;
    public UILabel ChaosOrbsReminaingLabel;

    // Misc.
    public UISprite BackgroundSprite;
    public UIWidget ContentWidget;
    public UILabel ContinueLabel;

    // Data
    private List<SimpleReward> OrbUnlockData = new List<SimpleReward>();

    // State.
    private float OrbsRevealedTimer = 0f;    
    private Coroutine OrbTimerCoroutine = null;
    /// <summary>
    /// Reveals finished across all pages; this is also the start index of the next page.
    /// </summary>
    private int RevealCompleteCounter = 0;
    /// <summary>
    /// Index just past the current page's last orb.
    /// </summary>
    private int DisplayCount = 0;

    public class InitData : GWMenuData
    {
        public UnlockData[] OrbUnlockData;
        public SimpleReward[] OrbSimpleRewards;
        public InitData(UnlockData[] unlockData, SimpleReward[] simpleRewards) { OrbUnlockData = unlockData; OrbSimpleRewards = simpleRewards; }
    }

    private enum ShowState { Opening, Idle, Revealing, EndIdle, Refreshing, Count }
    /// <summary>
    /// OnPush sets Opening before the open animation, so this value holds only until then.
    /// </summary>
    private ShowState CurrentState = ShowState.Idle;

    public override void InitialiseMenuData(GWMenuData menuData)
    {
        InitData initData = menuData as InitData;
        if (initData != null) {
            UnlockData[] unlockedCharms = initData.OrbUnlockData;
            SimpleReward[] simpleRewards = initData.OrbSimpleRewards;

            // Simple rewards take precedence, and unlock data is read only when there are none.
            // Rewards of any other type are ignored.
            if (simpleRewards != null && simpleRewards.Length > 0) {
                for (int i = 0; i < simpleRewards.Length; ++i) {
                    SimpleReward reward = simpleRewards[i];

                    if (reward.Type == "chaosOrb" || reward.Type == "chaosOrbMajor") {                        
                        // Data holds the inner orb type. An entry whose inner type is invalid, or
                        // is itself a chaos charm, has nothing to reveal and is dropped.
                        if (reward.Data == (int)OrbType.INVALID_ORB || reward.Data == (int)OrbType.CHAOSCHARM || reward.Data == (int)OrbType.CHAOSMAJORCHARM) {
                            Debug.LogError("We have a chaos orb but no revealing orb to go along with it! What do here?");
                        } else {
                            OrbUnlockData.Add(reward);
                        }
                    }
                }
            } else if (unlockedCharms != null && unlockedCharms.Length > 0) {

                for (int i = 0; i < unlockedCharms.Length; ++i) {
                    UnlockData data = unlockedCharms[i];

                    // Only chaos charm unlocks are converted into the same SimpleReward form:
                    // "chaosOrbMajor" for the major charm, "chaosOrb" otherwise, with the inner
                    // orb id as Data.
                    if (data.OrbId == (int)OrbType.CHAOSMAJORCHARM || data.OrbId == (int)OrbType.CHAOSCHARM) {
                        if (data.OrbChaosId == (int)OrbType.INVALID_ORB || data.OrbChaosId == (int)OrbType.CHAOSCHARM || data.OrbChaosId == (int)OrbType.CHAOSMAJORCHARM) {
                            Debug.LogError("We have a chaos orb but no revealing orb to go along with it! What do here?");
                        } else {
                            SimpleReward reward = new SimpleReward();
                            reward.Type = data.OrbId == (int)OrbType.CHAOSMAJORCHARM ? "chaosOrbMajor" : "chaosOrb";
                            reward.Data = data.OrbChaosId;
                            OrbUnlockData.Add(reward);
                        }
                    }
                }
            }
        }
    }

    public override void OnPush()
    {
        CurrentState = ShowState.Opening;
        RevealCompleteCounter = 0;

        RefreshRevealOrbEffects(RevealCompleteCounter);

        StartCoroutine(AnimateMenuOpen());
    }

    /// <summary>
    /// Confirm presses are ignored in Opening until the background has scaled up from zero height
    /// and the content has faded in.
    /// </summary>
    protected IEnumerator AnimateMenuOpen()
    {
        float fadeDelay = 0.2f;
        float fadeSpeed = 0.2f;
        float scaleSpeed = 0.5f;

        ContentWidget.alpha = 0f;

        iTween.ScaleFrom(BackgroundSprite.gameObject, new Vector3(1.0f, 0.0f, 0.0f), scaleSpeed);
        yield return new WaitForSeconds(fadeDelay);

        yield return HelperFunctions.FadeWidget(ContentWidget, 0.0f, 1.0f, fadeSpeed);

        CurrentState = ShowState.Idle;
    }

    public override void OnPop() {
        // The reveal timer loops until stopped, so it is stopped here.
        if (OrbTimerCoroutine != null) {
            StopCoroutine(OrbTimerCoroutine);
        }
        OrbTimerCoroutine = null;
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // Every confirm press is consumed here, in any state.
        if (controllerEvent.IsConfirmButton) {
            Continue();
            return true;
        }

        return base.OnControllerEvent(controllerEvent);
    }

    private void RefreshRevealOrbEffects(int startIndex) {

        int orbDataIndex;
        // Pages after the first are shown in grey.
        bool displayInGrey = startIndex >= RevealOrbEffects.Length;

        for (int i = 0; i < RevealOrbEffects.Length; ++i) {
            orbDataIndex = startIndex + i;

            if (orbDataIndex >= OrbUnlockData.Count) {
                RevealOrbEffects[i].gameObject.SetActive(false);
                continue;
            }
            
            RevealOrbEffects[i].SetData(OrbUnlockData[orbDataIndex].Type == "chaosOrbMajor", (OrbType)OrbUnlockData[orbDataIndex].Data, OnOrbRevealComplete, displayInGrey);

        }


        // Example with 3 slots and 7 orbs. At start 0 the label shows 4 and DisplayCount is 3. At
        // start 3 it shows 1 and DisplayCount is 6. At start 6 one orb remains, so the label is
        // hidden, DisplayCount is 7 and the last two slots are hidden.
        int remainingCount = OrbUnlockData.Count - startIndex; 
        ChaosOrbsReminaingLabel.TextId("[N_CHAOS_ORBS_REMAINING]", remainingCount - RevealOrbEffects.Length);
        ChaosOrbsReminaingLabel.gameObject.SetActive(remainingCount > RevealOrbEffects.Length ? true : false);

        ContinueLabel.TextId("[TAP_TO_REVEAL_CHAOS_ORB]");

        // DisplayCount is the number of orbs up to the end of this page, and it decides when EndIdle is reached.
        DisplayCount = startIndex + Mathf.Min(RevealOrbEffects.Length, remainingCount);

        OrbSizer.ForceRefresh();
    }

    public void Continue() {
        switch (CurrentState) {
            case ShowState.Idle:
                // The null check stops a second timer from starting. RefreshOrbs clears the handle
                // for the next page.
                if (OrbTimerCoroutine == null) {
                    OrbTimerCoroutine = StartCoroutine(StartOrbsRevealTimer());
                }
                break;
            case ShowState.Revealing:

                for (int i = 0; i < RevealOrbEffects.Length; ++i) {
                    if (!RevealOrbEffects[i].gameObject.activeSelf) {
                        continue;
                    }
                    RevealOrbEffects[i].SkipToEnd();
                }
                // Skipping restarts the lock time from the skip.
                OrbsRevealedTimer = 0f;
                break;
            case ShowState.EndIdle:
                if (OrbsRevealedTimer >= OrbsRevealedInputLockTime) {
                    // CloseMenu may advance to the next page instead of closing.
                    CloseMenu();
                }
                break;
            case ShowState.Opening:
            case ShowState.Refreshing:
                break;
        }
    }

    public override void CloseMenu()
    {
        // Closes once every orb is revealed; otherwise the next page starts at the number revealed
        // so far.
        if (RevealCompleteCounter >= OrbUnlockData.Count) {
            base.CloseMenu();
        } else {
            StartCoroutine(RefreshOrbs());
        }
    }

    public void OnOrbRevealComplete() {
        RevealCompleteCounter++;
        
        // RevealCompleteCounter keeps growing across pages, and DisplayCount counts the orbs up to
        // the end of the current page, so EndIdle is reached once this page's reveals finish.
        if (RevealCompleteCounter >= DisplayCount) {
            CurrentState = ShowState.EndIdle;
            ContinueLabel.TextId("[TAP_TO_CONTINUE]");
        }
    }

    private IEnumerator RefreshOrbs() {
        CurrentState = ShowState.Refreshing;
        float halfRefreshTime = OrbRefreshTime / 2f;

        // This fade is not awaited, so it runs alongside the orb fade.
        HelperFunctions.FadeWidget(ChaosOrbsReminaingLabel, ChaosOrbsReminaingLabel.alpha, 0f, halfRefreshTime);

        yield return HelperFunctions.FadeWidget(OrbParentWidget, OrbParentWidget.alpha, 0f, halfRefreshTime);

        RefreshRevealOrbEffects(RevealCompleteCounter);

        // Clearing the old timer lets the next Idle press start a fresh one.
        if (OrbTimerCoroutine != null) {
            StopCoroutine(OrbTimerCoroutine);
        }
        OrbTimerCoroutine = null;

        HelperFunctions.FadeWidget(ChaosOrbsReminaingLabel, ChaosOrbsReminaingLabel.alpha, 1f, halfRefreshTime);
        yield return HelperFunctions.FadeWidget(OrbParentWidget, OrbParentWidget.alpha, 1f, halfRefreshTime);

        CurrentState = ShowState.Idle;
    }

    private IEnumerator StartOrbsRevealTimer() {

        for (int i = 0; i < RevealOrbEffects.Length; ++i) {
            if (!RevealOrbEffects[i].gameObject.activeSelf) {
                continue;
            }

            // The delay uses the slot index, so with 1 second between reveals slots 0, 1 and 2
            // start at 0, 1 and 2 seconds. Hidden slots are skipped but keep their place in the
            // timing.
            HelperFunctions.DoActionAfterDelay(new Action(RevealOrbEffects[i].PlayRevealEffect), i * TimeBetweenOrbReveals);
        }

        // The effects are only queued by this point. Each one that completes calls
        // OnOrbRevealComplete.
        CurrentState = ShowState.Revealing;
        OrbsRevealedTimer = 0f;

        // Adds each frame's time until RefreshOrbs or OnPop stops the coroutine.
        while (true) {
            OrbsRevealedTimer += Time.deltaTime;

            yield return null;
        }
    }
}
