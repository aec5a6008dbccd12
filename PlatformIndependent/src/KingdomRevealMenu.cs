/*
 * Shows a newly unlocked kingdom or faction in three steps. SetKingdom fills the labels and
 * counter targets and waits on three texture loads, and ResetSequence starts the Icon step. Update
 * then moves to the next step each time MaxStepTime passes: TransitionToNextStep waits
 * ExitAnimationTime, increments UIStep and plays that step's intro, and the Counter intro starts a
 * count-up of the owned total and percentage. skipAnimations is shared by Update, the transitions,
 * the fades and the count-up, and once set they all finish early. After Counter, Update stops, and
 * a Continue or Back press sets skipAnimations first and only a later press closes the menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reveals an unlocked kingdom or faction in three timed steps (icon, banner, counter), then waits
/// for Continue.
/// </summary>
public class KingdomRevealMenu : GWMenu
{
    /// <summary>
    /// Icon step widgets. PlayIconIntroAnimations fades Group in as a whole, Background gets the
    /// shared kingdom background cutout, and Troop gets the character or boss art chosen in
    /// SetKingdom.
    /// </summary>
    [Serializable]
    public class KingdomIconElements
    {
        public UIWidget Group;
        public UITexture Background;
        public UITexture Troop;
        public float IconAnimationTime;
        public UILabel KingdomName;
        public float KingdomNameAnimationTime;
        public float KingdomNameAnimationDelay;
        public UILabel NewKingdomText;
        public float NewKingdomAnimationTime;
        public float NewKingdomAnimationDelay;
    }

    /// <summary>
    /// Banner step widgets. Group is faded in by PlayBannerIntroAnimations, BannerBackground shares
    /// the background cutout, and Banner is filled from the common banner sheet using the kingdom's
    /// FileBase as the entry name.
    /// </summary>
    [Serializable]
    public class KingdomBannerElements
    {
        public UIWidget Group;
        public UITexture BannerBackground;
        public UITexture Banner;
        public float BannerAnimationTime;
        public UILabel BannerName;
        public float BannerNameAnimationTime;
        public float BannerNameAnimationDelay;
        public UILabel NewBannerText;
        public float NewBannerAnimationTime;
        public float NewBannerAnimationDelay;
    }

    /// <summary>
    /// Counter step widgets and values. SetKingdom writes TargetCount and TargetPercentage and
    /// PlayCountUpAnimation reads them. SliderOffsetY is how far above its layout position the
    /// slider is placed. CountUpTime is the count-up length in seconds.
    /// </summary>
    [Serializable]
    public class KingdomCounterElements
    {
        public UIWidget Group;
        public UISlider CountSlider;
        public UITexture CounterBackground;
        public GWArcProgressBar ProgressBar;
        public float SliderOffsetY;
        public float SliderAnimationTime;
        public UILabel KingdomCountText;
        public UILabel KingdomPercentageText;
        public int CurrentCount;
        public int TargetCount;
        public float TargetPercentage;
        public float CountUpTime = 2.0f;
    }

    public float zoom;

    public GWButton continueButton;
    public UILabel continueLabel;

    private enum SequenceSteps
    {
        Icon,
        Banner,
        Counter
    }
    /// <summary>
    /// Current step. ResetSequence sets it to Icon and TransitionToNextStep increments it.
    /// </summary>
    private SequenceSteps UIStep;

    public KingdomIconElements                  IconReveal;
    public KingdomBannerElements                BannerReveal;
    public KingdomCounterElements               CounterReveal;

    public UIWidget BackgroundWidget;
    public UILabel Title;

    private KingdomData UnlockedKingdomData;

    /// <summary>
    /// Seconds spent in the current step, added up in Update and reset by ResetSequence and by both
    /// ends of each transition.
    /// </summary>
    private float CurrentStepTime;
    public float ExitAnimationTime = 0.2f;
    /// <summary>
    /// Time each step stays on screen before Update moves on. With the default ExitAnimationTime of
    /// 0.2 a step shows for 0.5 seconds and then waits 0.2 more before the next one.
    /// </summary>
    private float MaxStepTime = 0.5f;
    /// <summary>
    /// Set once the sequence has passed Counter. It stops Update from adding time, so no further
    /// transitions start. ResetSequence clears it.
    /// </summary>
    private bool Exitting;
    private bool Initted;
    /// <summary>
    /// True from the start of SetKingdom until GoToNextStep ends the sequence.
    /// </summary>
    public bool animating { get; protected set; }

    /// <summary>
    /// Set by the first Continue or Back press, or by the end of the count-up. Every wait loop and
    /// fade checks it so that all of them can end early.
    /// </summary>
    private bool skipAnimations;

    private List<GameObject> ShowGroups = new List<GameObject>();

    /// <summary>
    /// Only raises Initted. RefreshUI calls it once.
    /// </summary>
    private void Init()
    {
        Initted = true;
    }

    public override void OnEnter()
    {
        base.OnEnter();
        // The continue button starts selected so controller input lands on it.
        SelectedElement = continueButton;
    }

    private void Update()
    {
        if (!Exitting)
        {
            CurrentStepTime += Time.deltaTime;
            // skipAnimations moves forward every frame, so once it is set the remaining steps run
            // one after another until Exitting.
            if (CurrentStepTime >= MaxStepTime || skipAnimations)
                GoToNextStep();
        }
    }

    /// <summary>
    /// Runs as a coroutine and returns once all three texture loads have finished. The counter step
    /// reads UnlockedKingdomData and the targets set here, so this must run before the sequence
    /// reaches Counter.
    /// </summary>
    public IEnumerator SetKingdom(int kingdomId)
    {
        this.animating = true;
        List<Coroutine> runningCoroutines = new List<Coroutine>();

        this.UnlockedKingdomData = GWGameState.Inst.KingdomDataMgr.GetKingdomData(kingdomId);

        this.IconReveal.KingdomName.TextId(this.UnlockedKingdomData.Name);

        // MapIndex 0 means a kingdom; every other map is a faction, which changes the text tags
        // and the art paths.
        string kingdomType = this.UnlockedKingdomData.MapIndex == 0 ? "KINGDOM" : "FACTION";
        // A faction, for example, gives "[NEW_FACTION_UNLOCKED]". The same tag is used for the
        // title and the icon caption.
        string kingdomUnlockedText = string.Format("[NEW_{0}_UNLOCKED]", kingdomType);
        this.Title.TextId(kingdomUnlockedText);
        this.IconReveal.NewKingdomText.TextId(kingdomUnlockedText);

        // The callback looks up the loaded texture by both this path and the FileBase below.
        string backgroundFilePath = HelperFunctions.GetBackgroundTextureFilePath(this.UnlockedKingdomData.FileBase);
        string backgroundFileBase = this.UnlockedKingdomData.FileBase;

        // Loads are started together and awaited at the end, so the three textures load in
        // parallel.
        runningCoroutines.Add
        (
            GWTextureManager.Inst.LoadTexture
            (
                backgroundFilePath,
                null,
                null,
                false,
                false,
                new Rect(0f, 0f, 0f, 0f),
                () =>
                {
                    GWTextureManager.Entry entry;
                    GWTextureAtlas.Entry atlasEntry;
                    // If the loaded texture has no entry, the backgrounds keep their current
                    // texture.
                    if (!GWTextureManager.Inst.GetTextureAndAtlasEntries(backgroundFilePath, backgroundFileBase, out entry, out atlasEntry))
                        return;

                    // One cutout, sized against BackgroundWidget, is applied to all three step
                    // backgrounds.
                    UITexture[] textures = { IconReveal.Background, BannerReveal.BannerBackground, CounterReveal.CounterBackground };
                    HelperFunctions.SetTextureCutout(textures, BackgroundWidget, backgroundFilePath, backgroundFileBase);
                },
                true
            )
        );

        string imageName = this.UnlockedKingdomData.FileBase + "_Char";
        string filePath = string.Format("Graphics/{0}/Conversation/{1}.png", GWAssetManager.ASSETS_QUALITY, imageName);
        // Factions use their boss art instead of the conversation character.
        if (this.UnlockedKingdomData.MapIndex != 0)
        {
            imageName = this.UnlockedKingdomData.FileBase + "_Boss";
            filePath = string.Format("{0}Boss/{1}.png", GWAssetManager.ASSET_GRAPHICS_QUALITY_PATH, imageName);
        }
        runningCoroutines.Add
        (
            this.IconReveal.Troop.SetTextureName
            (
                filePath,
                imageName,
                false,
                false,
                new Rect(),
                () =>
                {
                    // The character art is fitted into the Troop widget and anchored to its
                    // bottom-left corner.
                    this.IconReveal.Troop.FitInWidget(filePath, imageName, GWTextureManager_UITextureExtensions.HorizontalAnchor.Left, GWTextureManager_UITextureExtensions.VerticalAnchor.Bottom, true);
                },
                false
            )
        );

        // All banners share one sheet. The kingdom's FileBase picks the entry, which is centred in
        // the widget.
        string bannersFilePath = string.Format("Graphics/{0}/Banners/Banners.png", GWAssetManager.ASSETS_QUALITY);
        runningCoroutines.Add
        (
            this.BannerReveal.Banner.SetTextureName
            (
                bannersFilePath,
                this.UnlockedKingdomData.FileBase,
                false,
                true,
                new Rect(),
                () =>
                {
                    this.BannerReveal.Banner.FitInWidget(bannersFilePath, this.UnlockedKingdomData.FileBase, GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Center, true);
                },
                true
            )
        );

        this.BannerReveal.BannerName.TextId(this.UnlockedKingdomData.BannerName);

        // Only owned kingdoms with the same MapIndex are counted.
        this.CounterReveal.TargetCount = GWGameState.Inst.UserData.GetKingdomsOwned(this.UnlockedKingdomData.MapIndex).Count;
        // Hidden kingdoms are counted in the total; for example, 3 owned of 12 gives 0.25, shown
        // as 25 percent.
        this.CounterReveal.TargetPercentage = (float)this.CounterReveal.TargetCount / (float)GWGameState.Inst.KingdomDataMgr.GetNumKingdomsUsed(this.UnlockedKingdomData.MapIndex, includeHidden: true);
        // The percentage label starts at "0" so that it does not show an earlier value before the
        // count-up runs.
        this.CounterReveal.KingdomPercentageText.TextId("[N_PERCENT]", "0");

        // The loads are already running, so these yields in turn end when the slowest load has
        // finished.
        for (int i = 0; i < runningCoroutines.Count; i++)
        {
            yield return runningCoroutines[i];
        }
    }

    /// <summary>
    /// Builds a cutout rectangle from the icon background's position and height and the continue
    /// button background's width. For example, with fitToWidth true and a new height 100 taller
    /// than the cutout, y moves down by 50 and the height grows by 50. In the other branch, x and
    /// width change the same way.
    /// </summary>
    private Rect CalculateKingdomBackgroundImageSize(bool fitToWidth, GWTextureAtlas.Entry atlasEntry)
    {
        Rect cutoutRect = new Rect();
        float cutoutX = this.IconReveal.Background.transform.localPosition.x - (this.IconReveal.Background.width / 2f);
        float cutoutY = this.IconReveal.Background.transform.localPosition.y - (this.IconReveal.Background.height / 2f);
        float cutoutWidth = this.continueButton.Background.width;
        float cutoutHeight = this.IconReveal.Background.height;
        float imageOriginalAspectRatio = atlasEntry.Width / atlasEntry.Height;
        if (fitToWidth)
        {
            // scale to width. Adjust y and height
            float newHeight = cutoutWidth * imageOriginalAspectRatio;
            float deltaHeight = newHeight - cutoutHeight;
            if (deltaHeight < 0.0f)
            {
                Debug.LogWarning(string.Format("The Kingdom Background texture has a smaller new height than previously."));
                newHeight = 0.0f;
            }

            cutoutRect = new Rect(cutoutX, cutoutY - (deltaHeight / 2f), cutoutWidth, cutoutHeight + (deltaHeight / 2f));
        }
        else
        {
            // scale to height. Adjust x and width
            float newWidth = cutoutHeight * imageOriginalAspectRatio;
            float deltaWidth = newWidth - cutoutWidth;
            if (deltaWidth < 0.0f)
            {
                Debug.LogWarning(string.Format("The Kingdom Background texture has a smaller new width than previously."));
                newWidth = 0.0f;
            }

            cutoutRect = new Rect(cutoutX - (deltaWidth / 2f), cutoutY, cutoutWidth + (deltaWidth / 2f), cutoutHeight);
        }

        return cutoutRect;
    }

    /// <summary>
    /// Restarts from the Icon step with the count and skip state cleared, then plays the unlock
    /// sound and the icon fade-in.
    /// </summary>
    public void ResetSequence()
    {
        this.UIStep = KingdomRevealMenu.SequenceSteps.Icon;
        this.CounterReveal.CurrentCount = 0;
        this.CurrentStepTime = 0.0f;
        this.Exitting = false;
        this.skipAnimations = false;
        this.RefreshUI();
        this.PlayStepIntroAnimations();
    }

    /// <summary>
    /// Back follows the same path as Continue: the first press skips and a later one closes. It
    /// returns true so the base menu does not also handle it.
    /// </summary>
    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (controllerEvent.IsBackButton)
        {
            this.OnContinuePressed();
            return true;
        }
        else
        {
            return base.OnControllerEvent(controllerEvent);
        }
    }

    /// <summary>
    /// Called from Update once a step has run out of time, or every frame while skipping.
    /// </summary>
    private void GoToNextStep()
    {
        // Counter is the last step, so the sequence stops here and the button switches to
        // Continue.
        if (this.UIStep >= SequenceSteps.Counter)
        {
            this.Exitting = true;
            this.animating = false;
            this.continueLabel.TextId("[CONTINUE]");
            return;
        }

        // Each call starts a coroutine; CurrentStepTime is reset right away so the next frame does
        // not start another.
        base.StartCoroutine(this.TransitionToNextStep());
    }

    public IEnumerator TransitionToNextStep()
    {
        // If skipAnimations is already set, the loop below exits before its first yield, so the
        // whole transition finishes inside the StartCoroutine call.
        this.CurrentStepTime = 0.0f;

        float delay = this.ExitAnimationTime;
        while (delay > 0.0f)
        {
            if (skipAnimations)
            {
                // Skipping drops the remaining exit delay so the next step begins on the next
                // frame.
                break;
            }

            yield return null;
            delay -= Time.deltaTime;
        }

        // Reset again so that the new step gets its full MaxStepTime, counted from its intro.
        this.CurrentStepTime = 0.0f;
        // Relies on the enum order Icon, Banner, Counter.
        this.UIStep++;
        this.RefreshUI();
        this.PlayStepIntroAnimations();
    }

    public void RefreshUI()
    {
        if (!this.Initted)
            this.Init();
    }

    /// <summary>
    /// Activates every GameObject in ShowGroups. With an empty list it does nothing.
    /// </summary>
    public void UpdateVisibility()
    {
        for (int i = 0; i < this.ShowGroups.Count; i++)
        {
            this.ShowGroups[i].SetActive(true);
        }
    }

    private void PlayStepIntroAnimations()
    {
        switch (this.UIStep)
        {
            // Icon and Banner play the unlock sound. Counter plays none.
            case KingdomRevealMenu.SequenceSteps.Icon: SoundManager.Inst.PlayByPath("Sounds/FX/Unlock"); this.PlayIconIntroAnimations(); break;
            case KingdomRevealMenu.SequenceSteps.Banner: SoundManager.Inst.PlayByPath("Sounds/FX/Unlock"); this.PlayBannerIntroAnimations(); break;
            case KingdomRevealMenu.SequenceSteps.Counter: this.PlayCounterIntroAnimations(); break;
        }
    }

    private void PlayIconIntroAnimations()
    {
        Func<bool> skipFunc = () => { return this.skipAnimations; };
        // Fades the group from 0 to 1 over 0.5 seconds. skipFunc lets the fade end as soon as
        // skipping starts.
        HelperFunctions.FadeWidget(this.IconReveal.Group, 0f, 1f, 0.5f, -1f, skipFunc);
    }

    private void PlayBannerIntroAnimations()
    {
        Func<bool> skipFunc = () => { return this.skipAnimations; };
        HelperFunctions.FadeWidget(this.BannerReveal.Group, 0f, 1f, 0.5f, -1f, skipFunc);
    }

    private void PlayCounterIntroAnimations()
    {
        Func<bool> skipFunc = () => { return this.skipAnimations; };

        HelperFunctions.FadeWidget(this.CounterReveal.Group, 0f, 1f, 0.5f, -1f, skipFunc);

        // The slider is moved SliderOffsetY above its current position, with its value and both
        // counter labels set to zero, before the count-up begins.
        Vector3 endPositon = this.CounterReveal.CountSlider.transform.localPosition;
        Vector3 startPosition = endPositon;
        startPosition.y += this.CounterReveal.SliderOffsetY;

        this.CounterReveal.CountSlider.transform.localPosition = startPosition;
        this.CounterReveal.CountSlider.value = 0.0f;
        this.CounterReveal.KingdomPercentageText.alpha = 0.0f;
        this.CounterReveal.KingdomCountText.alpha = 0.0f;

        // The count-up waits for SliderAnimationTime, which is meant to match the slider's
        // entrance.
        base.StartCoroutine(this.PlayCountUpAnimationAfterDelay(this.CounterReveal.SliderAnimationTime));

        // The percentage label fades in now. The count label stays at alpha 0 until
        // PlayCountUpAnimation sets it to 1.
        HelperFunctions.FadeWidget(this.CounterReveal.KingdomPercentageText, 0.0f, 1.0f, 0.5f, -1f, skipFunc);
    }

    /// <summary>
    /// Waits the given time unless skipping starts, then starts the count-up in a new coroutine.
    /// The count-up runs even after a skip, so the final values are still written.
    /// </summary>
    private IEnumerator PlayCountUpAnimationAfterDelay(float delay)
    {
        // Wait for the incoming animation time to let everything settle.
        while (delay > 0.0f)
        {
            if (this.skipAnimations)
                break;

            yield return null;
            delay -= Time.deltaTime;
        }

        base.StartCoroutine(this.PlayCountUpAnimation());
    }

    private IEnumerator PlayCountUpAnimation()
    {
        this.CounterReveal.KingdomCountText.alpha = 1.0f;

        float time = 0.0f;
        string kingdomType = this.UnlockedKingdomData.MapIndex == 0 ? "KINGDOM" : "FACTION" ;
        // Keeps a literal {0} for a second Format. For a kingdom this gives "[KINGDOMCOUNT_{0}]",
        // which becomes "[KINGDOMCOUNT_1]" or "[KINGDOMCOUNT_2]".
        string kingdomCountTag = string.Format("[{0}COUNT_{1}]", kingdomType, "{0}");

        while (time < this.CounterReveal.CountUpTime)
        {
            if (skipAnimations) break;

            // Progress runs linearly from 0 to 1 over CountUpTime; with target 5 and 2 seconds, 1
            // second shows 2 (truncated from 2.5).
            float timeFraction = time / this.CounterReveal.CountUpTime;

            // With a target of 0.25, halfway through the bar fills to 0.125 and the label shows 12
            // percent, truncated from 12.5.
            float currentPerecntage = timeFraction * this.CounterReveal.TargetPercentage;
            int currentKingdomCount = (int)(timeFraction * this.CounterReveal.TargetCount);

            // A count of exactly 1 uses the singular tag; every other count, including 0, uses the
            // plural one.
            string kingdomCountID = string.Format(kingdomCountTag, currentKingdomCount == 1 ? "1" : "2");

            this.CounterReveal.KingdomCountText.TextId(kingdomCountID, currentKingdomCount.ToString());
            this.CounterReveal.ProgressBar.FillAmountPercent = currentPerecntage;
            this.CounterReveal.KingdomPercentageText.TextId("[N_PERCENT]", HelperFunctions.LocalizeInt((int)(currentPerecntage * 100)));
            
            // Time is advanced after the values are drawn, so the first frame shows 0 and the loop
            // never draws the target itself. The code after the loop writes the target values.
            time += Time.deltaTime;
            yield return null;
        }

        // Counting is complete. Set the final text out so everything is correct.
        bool usePlural = this.UnlockedKingdomData.MapIndex == 0 ? true : this.CounterReveal.TargetCount > 1;
        string localText = LocalizationMgr.Inst.GetEntry("[" + kingdomType + ( usePlural ? "S" : "") + "_OWNED]");
        this.CounterReveal.KingdomCountText.text = this.CounterReveal.TargetCount + " " + localText;
        this.CounterReveal.ProgressBar.FillAmountPercent = this.CounterReveal.TargetPercentage;
        this.CounterReveal.KingdomPercentageText.TextId("[N_PERCENT]", HelperFunctions.LocalizeInt((int)(this.CounterReveal.TargetPercentage * 100)));

        // Count-up animation is complete. Exit.
        this.skipAnimations = true;
    }

    /// <summary>
    /// Picks the exit tweens for the current UIStep.
    /// </summary>
    private void PlayStepExitAnimations()
    {
        switch (this.UIStep)
        {
            case KingdomRevealMenu.SequenceSteps.Icon:
                this.PlayIconExitAnimations();
                break;

            case KingdomRevealMenu.SequenceSteps.Banner:
                this.PlayBannerExitAnimations();
                break;

            case KingdomRevealMenu.SequenceSteps.Counter:
                this.PlayCounterExitAnimations();
                break;
        }
    }

    private void PlayIconExitAnimations()
    {
        // The background fades out while scaling to twice its size over ExitAnimationTime. The
        // labels use 0.1 seconds less, which is 0.1 seconds with the default, and NewKingdomText
        // fades to full alpha rather than out.
        iTween.FadeTo(this.IconReveal.Background.gameObject, iTween.Hash("alpha", 0, "time", this.ExitAnimationTime, "easetype", iTween.EaseType.easeOutCirc));
        iTween.ScaleTo(this.IconReveal.Background.gameObject, iTween.Hash("scale", new Vector3(2.0f, 2.0f, 1.0f), "time", this.ExitAnimationTime, "easetype", iTween.EaseType.easeInCirc));

        iTween.FadeTo(this.IconReveal.KingdomName.gameObject, iTween.Hash("alpha", 0, "time", this.ExitAnimationTime - 0.1f, "easetype", iTween.EaseType.easeOutCirc));
        iTween.FadeTo(this.IconReveal.NewKingdomText.gameObject, iTween.Hash("alpha", 1, "time", this.ExitAnimationTime - 0.1f, "easetype", iTween.EaseType.easeOutCirc));
    }

    private void PlayBannerExitAnimations()
    {
        // Same pattern as the icon exit: the background fades and doubles in size, the name fades
        // out and NewBannerText fades in.
        iTween.FadeTo(this.BannerReveal.BannerBackground.gameObject, iTween.Hash("alpha", 0, "time", this.ExitAnimationTime, "easetype", iTween.EaseType.easeOutCirc));
        iTween.ScaleTo(this.BannerReveal.BannerBackground.gameObject, iTween.Hash("scale", new Vector3(2.0f, 2.0f, 1.0f), "time", this.ExitAnimationTime, "easetype", iTween.EaseType.easeInCirc));

        iTween.FadeTo(this.BannerReveal.BannerName.gameObject, iTween.Hash("alpha", 0, "time", this.ExitAnimationTime - 0.1f, "easetype", iTween.EaseType.easeOutCirc));
        iTween.FadeTo(this.BannerReveal.NewBannerText.gameObject, iTween.Hash("alpha", 1, "time", this.ExitAnimationTime - 0.1f, "easetype", iTween.EaseType.easeOutCirc));
    }

    private void PlayCounterExitAnimations()
    {
        // All three counter elements fade to alpha 0 over ExitAnimationTime.
        iTween.FadeTo(this.CounterReveal.CountSlider.gameObject, iTween.Hash("alpha", 0, "time", this.ExitAnimationTime, "easetype", iTween.EaseType.easeOutCirc));
        iTween.FadeTo(this.CounterReveal.KingdomCountText.gameObject, iTween.Hash("alpha", 0, "time", this.ExitAnimationTime, "easetype", iTween.EaseType.easeOutCirc));
        iTween.FadeTo(this.CounterReveal.KingdomPercentageText.gameObject, iTween.Hash("alpha", 0, "time", this.ExitAnimationTime, "easetype", iTween.EaseType.easeOutCirc));
    }

    private void ExitMenu()
    {
        // Pops the connecting menu first, then returns the primary menu system to its bottom menu.
        GWMenuSuperSystem.Inst.PopConnectingMenu();
        GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopToBottomMenu();
    }

    /// <summary>
    /// Shared by the continue button and Back.
    /// </summary>
    public void OnContinuePressed()
    {
        if (this.skipAnimations == false)
        {
            // The first press skips the animations; only a press after that closes the menu.
            this.skipAnimations = true;
        }
        else
        {
            base.CloseMenu();
        }
    }
}
