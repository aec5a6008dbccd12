/*
 * Full-screen reveal of delve chest rewards, driven by ShowState. The menu is Opening while the
 * background scales in and the content fades in, Idle until a confirm starts the reveal timer,
 * Revealing while the effect plays, and EndIdle once the effect reports completion. Rewards arrive
 * through InitData as SimpleReward or UnlockData arrays and go, with the chest level, to
 * RevealChestEffect, which calls OnChestRevealComplete back. Confirm presses go to Continue, which
 * starts the reveal or closes the menu depending on the state.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A full-screen menu that displays the reward chest rolls in full screen.
/// </summary>
public class RevealDelveChestContentsMenu : GWMenu
{
    /// <summary>
    /// Delay in seconds between the confirm press and the reveal effect starting.
    /// </summary>
    public float TimeBetweenChestReveals = 1f;
    /// <summary>
    /// In EndIdle, a confirm closes the menu only after this many seconds have passed since the
    /// reveal started.
    /// </summary>
    public float ChestsRevealedInputLockTime = 1f;
    /// <summary>
    /// Total time of RefreshChests, split evenly between fading out and fading back in.
    /// </summary>
    public float ChestRefreshTime = 1f;

    public GWSizer ChestSizer;
    public UIWidget ChestParentWidget;

    public RevealDelveChestEffect RevealChestEffect;
    public UILabel ChestsReminaingLabel;
    public UISprite BackgroundSprite;
    public UIWidget ContentWidget;
    public UILabel ContinueLabel;

    private List<UnlockData> ChestUnlockData = new List<UnlockData>();
    private List<SimpleReward> ChestSimpleRewards = new List<SimpleReward>();
    private ShowState CurrentState = ShowState.Idle;
    /// <summary>
    /// Non-null once a reveal has started, which stops Continue from starting a second timer.
    /// </summary>
    private Coroutine ChestTimerCoroutine = null;
    /// <summary>
    /// Seconds since the reveal started, counted each frame by StartChestsRevealTimer.
    /// </summary>
    private float ChestsRevealedTimer;
    /// <summary>
    /// Each completion callback raises this counter, and reaching DisplayCount moves the menu to
    /// EndIdle.
    /// </summary>
    private int RevealCompleteCounter = 0;
    private int DisplayCount = 0;
    /// <summary>
    /// Stays -1 unless InitData supplies a level.
    /// </summary>
    private int chestLevel = -1;

    public override void InitialiseMenuData(GWMenuData menuData)
    {
        InitData initData = menuData as InitData;
        if (initData != null)
        {
            UnlockData[] chestData = initData.ChestUnlockData;
            SimpleReward[] chestSimpleData = initData.ChestSimpleRewards;
            // Simple rewards take precedence; unlock data is used only when no simple rewards were
            // given.
            if (chestSimpleData != null && chestSimpleData.Length > 0)
            {
                ChestSimpleRewards.AddRange(chestSimpleData);
            }
            else if (chestData != null)
            {
                ChestUnlockData.AddRange(chestData);
            }

            chestLevel = initData.ChestLevel;
        }
    }

    public override void OnPush()
    {
        // Confirm presses are ignored in Opening until AnimateMenuOpen switches to Idle.
        CurrentState = ShowState.Opening;
        RevealCompleteCounter = 0;
        RefreshRevealChestEffects(RevealCompleteCounter);
        StartCoroutine(AnimateMenuOpen());
    }

    protected System.Collections.IEnumerator AnimateMenuOpen()
    {
        float fadeDelay = 0.2f;
        float fadeSpeed = 0.2f;
        float scaleSpeed = 0.5f;
        ContentWidget.alpha = 0;
        // The background grows from zero height while the content stays invisible until the fade
        // that follows.
        iTween.ScaleFrom(BackgroundSprite.gameObject, new Vector3(1f, 0), scaleSpeed);
        yield return new WaitForSeconds(fadeDelay);
        yield return HelperFunctions.FadeWidget(ContentWidget, 0, 1, fadeSpeed);
        CurrentState = ShowState.Idle;
    }

    public override void OnPop()
    {
        // Stops the frame counter so it does not keep running after the menu leaves.
        if (ChestTimerCoroutine != null)
        {
            StopCoroutine(ChestTimerCoroutine);
        }
        ChestTimerCoroutine = null;
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (controllerEvent.IsConfirmButton)
        {
            Continue();
            return true;
        }

        return base.OnControllerEvent(controllerEvent);
    }

    private void RefreshRevealChestEffects(int startIndex)
    {
        // Passes the current rewards and completion callback to the effect, resets the prompt to
        // the reveal text and re-lays out the chests.
        RevealChestEffect.SetData(chestLevel, ChestUnlockData, ChestSimpleRewards, OnChestRevealComplete);
        ContinueLabel.TextId("[TAP_TO_REVEAL_DELVE_CHEST]");
        ChestSizer.ForceRefresh();
    }

    public void Continue()
    {
        switch (CurrentState)
        {
            case ShowState.Idle:
                if (ChestTimerCoroutine == null)
                {
                    ChestTimerCoroutine = StartCoroutine(StartChestsRevealTimer());
                }
                break;
            // A confirm while the effect plays closes the menu at once.
            case ShowState.Revealing:
                CloseMenu();
                ChestsRevealedTimer = 0;
                break;
            case ShowState.EndIdle:
                if (ChestsRevealedTimer >= ChestsRevealedInputLockTime)
                {
                    CloseMenu();
                }
                break;
            case ShowState.Opening:
                break;
            case ShowState.Refreshing:
                break;
        }
    }

    public override void CloseMenu()
    {
        base.CloseMenu();
    }

    public void OnChestRevealComplete()
    {
        RevealCompleteCounter++;
        if (RevealCompleteCounter >= DisplayCount)
        {
            CurrentState = ShowState.EndIdle;
            ContinueLabel.TextId("[TAP_TO_CONTINUE]");
        }
    }

    private System.Collections.IEnumerator RefreshChests()
    {
        CurrentState = ShowState.Refreshing;
        float halfRefreshTime = ChestRefreshTime / 2f;
        // The label fade runs alongside the widget fade, and only the widget fade is waited on.
        HelperFunctions.FadeWidget(ChestsReminaingLabel, ChestsReminaingLabel.alpha, 0, halfRefreshTime);
        yield return HelperFunctions.FadeWidget(ChestParentWidget, ChestParentWidget.alpha, 0, halfRefreshTime);
        RefreshRevealChestEffects(RevealCompleteCounter);

        //Cancel this routine, when we restart it will set up the chests correctly
        if (ChestTimerCoroutine != null)
        {
            // Clears the timer so the next confirm in Idle starts a fresh reveal.
            StopCoroutine(ChestTimerCoroutine);
        }
        ChestTimerCoroutine = null;
        HelperFunctions.FadeWidget(ChestsReminaingLabel, ChestsReminaingLabel.alpha, 1, halfRefreshTime);
        yield return HelperFunctions.FadeWidget(ChestParentWidget, ChestParentWidget.alpha, 1, halfRefreshTime);
        CurrentState = ShowState.Idle;
    }

    private System.Collections.IEnumerator StartChestsRevealTimer()
    {
        // The effect is scheduled after the delay, but the state switches to Revealing at once, so
        // a confirm during the delay already closes the menu.
        HelperFunctions.DoActionAfterDelay(RevealChestEffect.PlayRevealEffect, TimeBetweenChestReveals);
        CurrentState = ShowState.Revealing;
        ChestsRevealedTimer = 0;

        // Counts frame time until the coroutine is stopped by OnPop or RefreshChests.
        while (true)
        {
            ChestsRevealedTimer += Time.deltaTime;
            yield return null;
        }
    }

    public class InitData : GWMenuData
    {
        public UnlockData[] ChestUnlockData;
        public SimpleReward[] ChestSimpleRewards;
        public int ChestLevel;

        public InitData(UnlockData[] unlockData, int chestLevel)
        {
            this.ChestUnlockData = unlockData;
            this.ChestLevel = chestLevel;
        }

        public InitData(SimpleReward[] simpleRewards, int chestLevel)
        {
            this.ChestSimpleRewards = simpleRewards;
            this.ChestLevel = chestLevel;
        }
    }

    private enum ShowState
    {
        Opening,
        Idle,
        Revealing,
        EndIdle,
        Refreshing,

        Count
    }
}
