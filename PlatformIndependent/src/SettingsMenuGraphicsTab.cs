/*
 * Presents graphics options as lists and toggles, keeps a baseline of the last applied value for
 * each option, and applies the selection when the player confirms. Init records each baseline from
 * local save, Screen and QualitySettings, then fills the controls. Every control hooks
 * CheckEnableApplyButton, which enables Apply only while SaveRequired finds a control that differs
 * from its baseline. ApplyChanges may first warn about a quality level above the recommended one.
 * SaveChanges then runs the Set methods; each applies its setting, moves its baseline, and several
 * share one queued panel refresh. A resolution change also starts a timed dialog that reverts it
 * unless confirmed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SettingsMenuGraphicsTab : SettingsMenuTab
{
    public GWButtonListOptions ScreenResolutionOptions;
    public GWButtonListOptions QualitySettingsOptions;
    public GWButtonListOptions AnimationSpeedOptions;
    public GWButtonListOptions BlurQualityOptions;

    public GWToggle FullscreenOption;
    public GWToggle PowerSavingOption;
    public GWToggle FestiveGemOption;
    public GWToggle WaterQualityOption;

    public GWButton ApplyButton;

    /// <summary>
    /// Parallel to resolutionNames: entry i is the resolution behind option i of
    /// ScreenResolutionOptions, so a selection index reads back here directly.
    /// </summary>
    protected List<Resolution> supportedResolutions;
    protected List<string> resolutionNames, qualityNames;

    /// <summary>
    /// These OnEnter fields hold the last applied value of each setting, not only the value when
    /// the tab opened. Each Set method and the resolution revert overwrite them, and SaveRequired
    /// compares the controls against them.
    /// </summary>
    protected Resolution resolutionOnEnter;
    protected bool fullscreenOnEnter;
    protected bool powerSavingOptionOnEnter, festiveGemOptionOnEnter, waterQualityOptionOnEnter;

    protected int qualitySettingsOnEnter;
    protected int animationSpeedIndexOnEnter;
    protected int blurQualityOnEnter;

    /// <summary>
    /// Set by SetResolution when its resolution call succeeds, because that call also passes the
    /// fullscreen flag. SaveChanges then skips its separate SetFullScreen call and clears the flag.
    /// </summary>
    protected bool fullScreenAlreadyChanged;


    // Coroutines:
    protected Coroutine refreshSceneCoroutine;
    protected Coroutine checkEnableApplyButton;

    protected bool hasShownPowerSavingWarning;

    ///////////////////
    // INITIALIZATION

    #region INITIALIZATION
    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);

        // Get values
        {
            // These become the baselines SaveRequired compares against, so they are read before
            // the controls are filled.
            powerSavingOptionOnEnter = GWLocalSave.PowerSavingMode;
            festiveGemOptionOnEnter = GWLocalSave.FestiveGem;
            waterQualityOptionOnEnter = GWLocalSave.WaterQuality;
            fullscreenOnEnter = Screen.fullScreen;
            resolutionOnEnter = HelperFunctions.GetCurrentResolution();
            qualitySettingsOnEnter = QualitySettings.GetQualityLevel();
        }

        // Set Button Values
        {
            FullscreenOption.Toggled = fullscreenOnEnter;
            PowerSavingOption.Toggled = powerSavingOptionOnEnter;
            WaterQualityOption.Toggled = waterQualityOptionOnEnter;
            // Below the required level the festive toggle is hidden and keeps its default state;
            // SaveRequired also ignores it in that case.
            if (GWGameState.Inst.UserData.Level >= GWGameState.Inst.EconomyModel.FestiveGames_Minimum_Level)
                FestiveGemOption.Toggled = festiveGemOptionOnEnter;
            else
                FestiveGemOption.gameObject.SetActive(false);

            // Starts disabled because the controls were just set to match the baselines.
            ApplyButton.Disabled = true;

            EventDelegate.Add(FullscreenOption.OnClick, delegate () { CheckEnableApplyButton(); });
            EventDelegate.Add(FestiveGemOption.OnClick, delegate () { CheckEnableApplyButton(); });
            EventDelegate.Add(WaterQualityOption.OnClick, delegate () { CheckEnableApplyButton(); });
            EventDelegate.Add(PowerSavingOption.OnClick, delegate () { CheckEnableApplyButton(); });

            InitScreenResolutionButton();
            InitQualitySettingsButton();
            InitAnimationSpeedButton();
            InitBlurQualityButton();
        }
    }

    protected void InitScreenResolutionButton()
    {
        this.resolutionNames = new List<string>();
        int currentIndex = -1;
        Resolution currentResolution = resolutionOnEnter;
        Resolution[] Resolutions = Screen.resolutions;
        List<Resolution> inputResolutions = new List<Resolution>(Resolutions);
        // The current resolution is added in case Screen.resolutions lacks it, so the list can
        // show the active mode.
        inputResolutions.Add(currentResolution);
        // Sorting by width, then height, then refresh rate puts equal sizes next to each other
        // before duplicates are dropped.
        inputResolutions.Sort(ResolutionComparer);

        this.supportedResolutions = new List<Resolution>();
        // Keeps the first of any entries that DoesResolutionsMatch treats as the same. Example:
        // Screen.resolutions 1280x720 and 1920x1080 plus the current 1920x1080 sort to three
        // entries; the repeated 1920x1080 is skipped, leaving two options and currentIndex 1.
        for (int i = 0; i < inputResolutions.Count; i++)
        {
            Resolution resolution = inputResolutions[i];
            bool alreadyExists = false;
            for (int supportedIndex = 0; supportedIndex < supportedResolutions.Count; supportedIndex++)
            {
                Resolution supportedResolution = supportedResolutions[supportedIndex];
                if (HelperFunctions.DoesResolutionsMatch(ref resolution, ref supportedResolution))
                {
                    alreadyExists = true;
                    break;
                }
            }
            if (alreadyExists)
                continue;

            // Only the first kept match sets currentIndex, using the index the new entry is about
            // to take.
            if (currentIndex < 0 && HelperFunctions.DoesResolutionsMatch(ref resolution, ref currentResolution))
                currentIndex = this.supportedResolutions.Count;

            string label = string.Format($"{resolution.width} x {resolution.height}");
            this.supportedResolutions.Add(resolution);
            this.resolutionNames.Add(label);
        }
        this.ScreenResolutionOptions.Init(this.resolutionNames, currentIndex);

        EventDelegate.Add(this.ScreenResolutionOptions.OnValueChanged, delegate () { CheckEnableApplyButton(); });
    }

    protected void InitQualitySettingsButton()
    {
        string[] availableQualityArray = QualitySettings.names;
        this.qualityNames = new List<string>(availableQualityArray.Length);
        // Builds one label per Unity quality level in QualitySettings order, so an option index is
        // the quality level later passed to SetQualitySettings. Indices from 5 up use RARITY keys.
        for (int i = 0; i < availableQualityArray.Length; i++)
        {
            string qualityLabel = LocalizationMgr.GetText(string.Format("[GRAPHICS_QUALITY_{0}]", i));
            if( i >= 5)
                qualityLabel = LocalizationMgr.GetText(string.Format("[RARITY_{0}]", i));

            this.qualityNames.Add(qualityLabel);
        }

        int currentQualitySettingsLevel = QualitySettings.GetQualityLevel();
        this.QualitySettingsOptions.Init(this.qualityNames, currentQualitySettingsLevel);

        EventDelegate.Add(this.QualitySettingsOptions.OnValueChanged, delegate () { CheckEnableApplyButton(); });
    }

    protected void InitAnimationSpeedButton()
    {
        float[] validValueArray = GWGameState.Inst.GetAnimationSpeeds();

        // The saved speed is mapped through ClosestIndex to an index into the valid speeds. That
        // index is both the initial selection and the baseline.
        int currentAnimationSpeedIndex = HelperFunctions.ClosestIndex(ref validValueArray, GWLocalSave.AnimationSpeed);
        currentAnimationSpeedIndex = Mathf.Clamp(currentAnimationSpeedIndex, 0, validValueArray.Length);
        animationSpeedIndexOnEnter = currentAnimationSpeedIndex;

        List<string> animationSpeedOptions = new List<string>(validValueArray.Length);
        for (int i = 0; i < validValueArray.Length; i++)
        {
            // Each label is an x followed by the LocalizeFloat text of the speed.
            animationSpeedOptions.Add("x" + HelperFunctions.LocalizeFloat(validValueArray[i]));
        }
        this.AnimationSpeedOptions.Init(animationSpeedOptions, currentAnimationSpeedIndex);

        EventDelegate.Add(this.AnimationSpeedOptions.OnValueChanged, delegate () { CheckEnableApplyButton(); });
    }

    protected void InitBlurQualityButton()
    {
        // Gives one option per blur shader. The saved blur quality is used directly as the
        // selected index and as the baseline.
        int blurQualityCount = GWMaster.Inst.BlurShaders.Length;
        int currentBlurQuality = GWLocalSave.BlurQuality;
        blurQualityOnEnter = currentBlurQuality;

        List<string> blurQualityOptions = new List<string>(blurQualityCount);
        for (int i = 0; i < blurQualityCount; i++)
        {
            blurQualityOptions.Add(string.Format("[BLUR_QUALITY_{0}]", i));
        }
        this.BlurQualityOptions.Init(blurQualityOptions, currentBlurQuality);

        EventDelegate.Add(this.BlurQualityOptions.OnValueChanged, delegate () { CheckEnableApplyButton(); });
    }
    #endregion



    ///////////////////
    // OVERRIDES

    #region OVERRIDES
    public override void Activate()
    {
        base.Activate();
    }

    public override void Deactivate()
    {
        base.Deactivate();
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // The base result is ignored: only North is reported as handled, and it applies the
        // pending changes.
        base.OnControllerEvent(controllerEvent);

        if (controllerEvent.Button == GameController.Buttons.North)
        {
            ApplyChanges();
            return true;
        }

        return false;
    }

    public override void RefreshData()
    {

    }
    #endregion




    ///////////////////
    // METHODS

    #region METHODS
    public void OnAspectRatioButton()
    {
        this.SettingsMenu.PushMenu(GWMenuSuperSystem.Inst.SafeframeMenuPrefab);
    }

    public void ApplyChanges()
    {
        // A selected quality index above the recommended level needs confirmation; at or below it,
        // the changes are saved directly.
        int bestQuality = HelperFunctions.GetRecommendedGraphicsQualityLevel();
        int optionQuality = QualitySettingsOptions.GetCurrentSelectionIndex();
        if (optionQuality < 0 && optionQuality >= qualityNames.Count)
            return;

        if (optionQuality > bestQuality)
        {
            // Result 1 is the second button, labelled YES. With NO nothing is saved, but the menu
            // still closes when CloseMenuImmediately is set.
            int confirmIndex = 1;
            MessageDialog.ShowMessage("[WARNING]", "[GRAPHICS_QUALITY_MAY_CAUSE_STABILITY_ISSUES]", "[NO]", "[YES]",
                delegate (int result)
                {
                    if (result == confirmIndex)
                        SaveChanges();

                    if (SettingsMenu.CloseMenuImmediately)
                        SettingsMenu.CloseMenu();
                });
        }
        else
        {
            SaveChanges();
            if (SettingsMenu.CloseMenuImmediately)
                SettingsMenu.CloseMenu();
        }
    }

    public void SaveChanges()
    {
        // Each Set method returns early when its control still equals its baseline, so only
        // changed settings are applied.
        SetResolution();
        SetPowerSavingSettings();
        SetWaterQualitySetting();
        SetQualitySettings();
        SetBlurSettings();
        SetPowerSavingSettings();
        SetAnimationSpeed();
        SetFestiveGemSetting();

        // Ideally we won't need to handle this, but Unity has a bug when switching to fullscreen from windowed mode
        //  both at the same time: http://issuetracker.unity3d.com/issues/change-resolution-and-fullscreen-mode-from-script-freezes-application
        if (!fullScreenAlreadyChanged)
            SetFullScreen();

        fullScreenAlreadyChanged = false;

        // Rechecks Apply after the baselines have moved, so it normally ends disabled.
        CheckEnableApplyButton();
    }

    /// <summary>
    /// Applies the selected resolution together with the fullscreen toggle. Passing
    /// showRevertMessage as false skips the timed confirmation.
    /// </summary>
    public void SetResolution(bool showRevertMessage = true)
    {
        if(this.supportedResolutions == null)
            return;

        int index = ScreenResolutionOptions.GetCurrentSelectionIndex();
        if (index < 0 || index >= supportedResolutions.Count)
            return;

        bool toggleFullscreen = FullscreenOption.Toggled;
        Resolution currentResolution = supportedResolutions[index];

        if (HelperFunctions.SetResolution(currentResolution, toggleFullscreen))
        { 
            if( showRevertMessage)
                GWGameState.Inst.StartCoroutine( ConfirmResolutionDialog() );
            resolutionOnEnter = currentResolution;
            fullscreenOnEnter = Screen.fullScreen;
            fullScreenAlreadyChanged = true;
        }

        RefreshScene();
    }
    /// <summary>
    /// Shows a dialog lasting timeOutTime seconds. Unless the callback reports result 1 (YES), the
    /// captured resolution, fullscreen state and baselines are restored.
    /// </summary>
    protected IEnumerator ConfirmResolutionDialog(float timeOutTime = 15f)
    {
        Resolution revertResolution = resolutionOnEnter;
        bool revertFullscreen = fullscreenOnEnter;

        bool shouldRevertResolution = true;
        yield return MessageDialog.ShowTimedMessage("[WARNING]", "[CHANGE_RESOLUTION_WARNING]", timeOutTime, "[NO]", "[YES]", 
            delegate (int results)
            {
                int yesIndex = 1;
                if (results == yesIndex)
                    shouldRevertResolution = false;
            });
        
        if( shouldRevertResolution)
        {
            HelperFunctions.SetResolution(revertResolution, revertFullscreen);
            resolutionOnEnter = revertResolution;
            fullscreenOnEnter = revertFullscreen;
        }
    }

    public void SetFullScreen()
    {
        bool toggleFullscreen = FullscreenOption.Toggled;
        // Nothing is changed when the toggle already matches the live fullscreen state.
        if (toggleFullscreen == Screen.fullScreen)
            return;

        Screen.fullScreen = toggleFullscreen;
        // The new baseline is read back from Screen.fullScreen rather than from the toggle.
        fullscreenOnEnter = Screen.fullScreen;
    }

    public void SetQualitySettings()
    {
        int index = QualitySettingsOptions.GetCurrentSelectionIndex();
        if (index < 0 && index >= qualityNames.Count)
            return;

        // The baseline moves only when the helper reports success, so after a failed change
        // SaveRequired still reports a difference and Apply stays enabled.
        if (HelperFunctions.SetQualitySettings(index))
            qualitySettingsOnEnter = index;

        RefreshScene();
    }

    public void SetBlurSettings()
    {
        int index = BlurQualityOptions.CurrentIndex;
        // Compares against the baseline, not the live shader, so an unchanged selection does no
        // work.
        if (index == blurQualityOnEnter)
            return;

        GWMaster.Inst.SetBlurShaderQuality(index);
        blurQualityOnEnter = index;

        RefreshScene();
    }

    public void SetPowerSavingSettings()
    {
        bool powerSavingMode = PowerSavingOption.Toggled;
        if (powerSavingMode == powerSavingOptionOnEnter)
            return;

        GWMaster.Inst.SetPowerSavingMode(powerSavingMode);
        powerSavingOptionOnEnter = powerSavingMode;

        RefreshScene();
    }

    public void SetFestiveGemSetting()
    {
        bool setting = FestiveGemOption.Toggled;
        if (setting == festiveGemOptionOnEnter)
            return;

        GWLocalSave.FestiveGem = setting;
        // The baseline is read back from GWLocalSave after the write.
        festiveGemOptionOnEnter = GWLocalSave.FestiveGem;

        // An open PuzzleUI, if found, redraws its gems with the new setting; a random unplayed
        // track for the current music state then starts.
        PuzzleUI puzzleUI = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType(typeof(PuzzleUI)) as PuzzleUI;
        if (puzzleUI != null)
            puzzleUI.UpdateGemSprites();

        GWMusicStateManager.Inst.PlayRandomUnplayedMusic(GWMusicStateManager.Inst.State);
    }

    public void SetWaterQualitySetting()
    {
        bool setting = WaterQualityOption.Toggled;
        if (setting == waterQualityOptionOnEnter)
            return;

        GWLocalSave.WaterQuality = setting;
        waterQualityOptionOnEnter = GWLocalSave.WaterQuality;

        HelperFunctions.SetWaterQualitySettings();
    }

    public void SetAnimationSpeed()
    {
        int index = AnimationSpeedOptions.CurrentIndex;
        if (index == animationSpeedIndexOnEnter)
            return;

        float[] validValueArray = GWGameState.Inst.GetAnimationSpeeds();
        // The float speed is saved, not the index. The index is clamped into the array, so an
        // out-of-range selection saves the first or last speed.
        GWLocalSave.AnimationSpeed = validValueArray[Mathf.Clamp(index, 0, validValueArray.Length-1)];

        animationSpeedIndexOnEnter = index;
    }

    /// <summary>
    /// Returns the pending refresh when one exists, so the several Set calls in SaveChanges produce
    /// one panel refresh.
    /// </summary>
    protected Coroutine RefreshScene()
    {
        if (refreshSceneCoroutine != null)
            return refreshSceneCoroutine;

        refreshSceneCoroutine = StartCoroutine(RefreshSceneAsync());
        return refreshSceneCoroutine;
    }
    protected IEnumerator RefreshSceneAsync()
    {
        // Waiting to the end of the frame lets the refresh see every setting applied in that
        // frame. The field is cleared on every exit so later calls can start a new refresh.
        yield return HelperFunctions.waitForEndOfFrame;

        if (Menu == null)
        {
            refreshSceneCoroutine = null;
            yield break;
        }

        UIPanel MenuPanel = Menu.GetComponent<UIPanel>();
        if (MenuPanel == null)
        {
            refreshSceneCoroutine = null;
            yield break;
        }

        MenuPanel.Refresh();
        refreshSceneCoroutine = null;
    }

    /// <summary>
    /// HasResolutionBeenModified covers resolution, fullscreen and quality. The festive toggle only
    /// counts when the player's level makes it visible.
    /// </summary>
    public override bool SaveRequired()
    {
        if (HasResolutionBeenModified())
            return true;

        if (BlurQualityOptions.CurrentIndex != blurQualityOnEnter)
            return true;

        if (AnimationSpeedOptions.CurrentIndex != animationSpeedIndexOnEnter)
            return true;

        if (powerSavingOptionOnEnter != PowerSavingOption.Toggled)
            return true;

        if (festiveGemOptionOnEnter != FestiveGemOption.Toggled && GWGameState.Inst.UserData.Level >= GWGameState.Inst.EconomyModel.FestiveGames_Minimum_Level) 
            return true;

        if (waterQualityOptionOnEnter != WaterQualityOption.Toggled)
            return true;

        return false;
    }

    public bool HasResolutionBeenModified()
    {
        Resolution selectedResolution = GetSelectedResolution();
        // If the selection index is invalid, GetSelectedResolution returns the live resolution, so
        // this compares the baseline with the current mode.
        if (!HelperFunctions.DoesResolutionsMatch(ref resolutionOnEnter, ref selectedResolution))
            return true;

        if (FullscreenOption.Toggled != fullscreenOnEnter)
            return true;

        if (QualitySettingsOptions.GetCurrentSelectionIndex() != qualitySettingsOnEnter)
            return true;

        return false;
    }

    /// <summary>
    /// When changes are pending, shows a dialog and returns true; otherwise it returns false with
    /// no dialog. CloseMenuImmediately is set first so ApplyChanges closes the menu after saving,
    /// while declining closes without saving.
    /// </summary>
    public override bool PromptBeforeClose()
    {
        bool saveRequired = SaveRequired();
        if (saveRequired)
        {
            int confirmIndex = 1;
            MessageDialog.ShowMessage("[WARNING]", LocalizationMgr.GetText("[UNSAVED_CHANGES_FOUND]"), "[NO_THANKS]", "[CONFIRM]",
                delegate (int results)
                {
                    SettingsMenu.CloseMenuImmediately = true;
                    if (results == confirmIndex)
                        ApplyChanges();
                    else
                        SettingsMenu.CloseMenu();
                });
        }
        return saveRequired;
    }

    /// <summary>
    /// Falls back to the current resolution when the list is missing or the selection is out of
    /// range.
    /// </summary>
    protected Resolution GetSelectedResolution()
    {
        int index = ScreenResolutionOptions.GetCurrentSelectionIndex();
        if (this.supportedResolutions == null || index < 0 || index >= supportedResolutions.Count)
            return HelperFunctions.GetCurrentResolution();

        Resolution currentResolution = supportedResolutions[index];
        return currentResolution;
    }
    #endregion





    ///////////////////
    // STATIC METHODS

    #region STATIC METHODS
    public static int ResolutionComparer(Resolution a, Resolution b)
    {
        int result = a.width.CompareTo(b.width);

        if (result == 0)
        {
            result = a.height.CompareTo(b.height);
            if (result == 0)
                result = a.refreshRate.CompareTo(b.refreshRate);
        }

        return result;
    }
    #endregion



    ///////////////////
    // COROUTINES

    #region COROUTINES
    protected void CheckEnableApplyButton()
    {
        // Runs at most one check at a time; calls made while one is pending are dropped, and the
        // pending check still reads every control.
        if (checkEnableApplyButton != null)
            return;

        checkEnableApplyButton = Menu.StartCoroutine(CheckEnableApplyButtonAsync());
    }
    protected IEnumerator CheckEnableApplyButtonAsync()
    {
        // Waits to the end of the frame, so the check reads the controls after the current frame's
        // changes.
        yield return HelperFunctions.waitForEndOfFrame;

        this.ApplyButton.Disabled = !SaveRequired();

        checkEnableApplyButton = null;
    }
    #endregion
}
