/*
 * Builds one choice card in a choice menu from a ChoiceButtonInfo and runs its help panel and
 * tutorial prompts. Init binds the parent and starts InitAsync. InitAsync fills the labels and
 * click handler straight away, then collects the coroutines that load the background, the icons
 * and the help rows. It waits for all of them and only then sets HasLoaded, which BaseChoiceMenu
 * polls before animating the card in. Controller confirm fires the click handlers, and West
 * toggles the help panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class BaseChoiceButton : GWMenuChild
{

    public UITexture Background;

    public UITexture Icon;

    public UITexture SubIcon;

    public UILabel Heading;

    public UILabel Description;

    public GWButtonCurrency Button;

    public GWButtonDraggable OpenHelpButton;

    public ControllerIcon HelpButtonIcon;

    public BaseChoiceHelpInfo ChoiceHelpPrefab;

    public GameObject HelpParent;

    public GWSizer HelpSizer;

    public UIDragScrollView HelpBlocker;

    public UILabel DisabledText;

    public UISprite DisabledHighlight;

    /// <summary>
    /// Set to true only at the end of InitAsync, after every load coroutine it started has
    /// finished; BaseChoiceMenu waits on this flag for each card.
    /// </summary>
    public bool HasLoaded;

    private void Start()
    {

        // Paired with the unsubscribe in OnDestroy so the static event stops calling into this
        // card once it is destroyed.
        GameController.OnPrimaryControlMethodChanged += OnControlSchemeChanged;

    }

    private void OnDestroy()
    {

        GameController.OnPrimaryControlMethodChanged -= OnControlSchemeChanged;

    }

    public virtual Coroutine Init(ChoiceButtonInfo choiceButtonInfo, GWMenu parent)
    {
        base.Init(parent);
        // Runs on the shared GWGameState instance rather than on this component. Everything in
        // InitAsync before its first yield still runs before this returns, so labels, the click
        // handler and help rows are set up when the caller continues.
        return GWGameState.Inst.StartCoroutine(InitAsync(choiceButtonInfo));
    }

    protected virtual IEnumerator InitAsync(ChoiceButtonInfo choiceButtonInfo)
    {

        // A null info is replaced by a default-constructed ChoiceButtonInfo so the steps below
        // still have fields to read.
        if (choiceButtonInfo == null)
        {
            choiceButtonInfo = new ChoiceButtonInfo();
        }

        // Read by the parameterless tutorial methods, which return null or false until this is
        // set.
        cachedChoiceData = choiceButtonInfo;

        isDisabled = choiceButtonInfo.Disabled;

        // A zero or negative width keeps the prefab's width; the value also reaches every help row
        // through Background.width in SetupHelpData.
        if (choiceButtonInfo.Width > 0)
        {
            Background.width = choiceButtonInfo.Width;
        }

        Heading.TextId(choiceButtonInfo.Heading);

        Description.TextId(choiceButtonInfo.Description);

        DisabledText.TextId(choiceButtonInfo.DisabledMessage);

        Button.Init(Parent);

        Button.Label.TextId(choiceButtonInfo.ButtonText);

        // With an expiry time, a countdown coroutine takes over whichever label is visible: the
        // disabled message when disabled, otherwise the button caption.
        if (choiceButtonInfo.ExpiresTime > 0)
        {
            if (isDisabled)
            {
                GWGameState.Inst.StartCoroutine(HelperFunctions.SetStartsInLabel(DisabledText, TimeUtil.EpochToDateTime(choiceButtonInfo.ExpiresTime), choiceButtonInfo.DisabledMessage, choiceButtonInfo.DisabledMessage));
            }
            else
            {
                GWGameState.Inst.StartCoroutine(HelperFunctions.SetStartsInLabel(Button.Label, TimeUtil.EpochToDateTime(choiceButtonInfo.ExpiresTime), choiceButtonInfo.ButtonText, choiceButtonInfo.ButtonText));                
            }
        }

        // A currency cost hides the plain caption, so the cost display replaces the button text.
        if (choiceButtonInfo.CurrencyCost != null)
        {
            Button.SetCurrencies(choiceButtonInfo.CurrencyCost.ToArray(), false);
            Button.Label.gameObject.SetActive(false);
        }

        // EventDelegate.Set replaces any earlier handlers, so re-initialising does not stack
        // clicks; the menu closes before the caller's callback runs.
        EventDelegate.Set(Button.OnClick, () =>
        {
            Menu.CloseMenu();
            if (choiceButtonInfo.OnClickCallback != null)
            {
                choiceButtonInfo.OnClickCallback();
            }
        });

        Button.gameObject.SetActive(!isDisabled);

        // Must be assigned before SetupHelpData, which copies it to the help button and reads its
        // scrollView; BaseChoiceMenu later replaces this value on Button with the list's own drag
        // view.
        Button.ParentDragScrollView = Parent.GetComponentInChildren<UIDragScrollView>();

        DisabledText.gameObject.SetActive(isDisabled);

        if (isDisabled)
        {
            Highlight = DisabledHighlight;
        }

        List<Coroutine> allCoroutines = new List<Coroutine>();

        allCoroutines.Add(SetBackground(choiceButtonInfo.BackgroundFileName, choiceButtonInfo.BackgroundFileBase, choiceButtonInfo.BackgroundOffset));

        allCoroutines.Add(Icon.SetTextureName(choiceButtonInfo.ShieldIconFileName, choiceButtonInfo.ShieldIconFileBase, false, true, default(Rect), () =>
        {
            Icon.FitInWidget(choiceButtonInfo.ShieldIconFileName, choiceButtonInfo.ShieldIconFileBase);
        }));

        if (SubIcon != null)
        {

            bool subIconActive = (choiceButtonInfo.SubShieldIcon != null);

            SubIcon.gameObject.SetActive(subIconActive);

            if (subIconActive)
            {

                allCoroutines.Add(SubIcon.SetTextureName(choiceButtonInfo.SubShieldIcon.FileName, choiceButtonInfo.SubShieldIcon.FileBase, false, true, default(Rect), () =>
                {
                    SubIcon.FitInWidget(choiceButtonInfo.SubShieldIcon.FileName, choiceButtonInfo.SubShieldIcon.FileBase);

                }));
            }

        }

        InitOverwrittenFunctionality(choiceButtonInfo);

        SetupHelpData(choiceButtonInfo, allCoroutines);

        // All coroutines are already running, so waiting on them one after another takes about as
        // long as the slowest load, not the sum.
        for (int i = 0; i < allCoroutines.Count; i++)
        {
            yield return allCoroutines[i];
        }

        // Re-measures the help layout now that icons and help rows have their final sizes.
        HelpSizer.ForceRefresh();
        HasLoaded = true;

    }

    /// <summary>
    /// EnableHelpText(false) only acts while shouldShowHelpIcon is still true, so on first setup it
    /// resets showingHelpText before the flag is recomputed from the number of help entries.
    /// </summary>
    protected virtual void SetupHelpData(ChoiceButtonInfo choiceButtonInfo, List<Coroutine> coroutineList)
    {
        HelpParent.gameObject.SetActive(false);
        EnableHelpText(false);
        int numHelpItems = choiceButtonInfo.HelpData.Length;
        shouldShowHelpIcon = (numHelpItems > 0);
        for (int i = 0; i < numHelpItems; i++)
        {
            // Each row is named with its index prefix, for example "0_" plus the prefab name, and
            // is sized to the card's background width.
            BaseChoiceHelpInfo instantiatedButton = HelpSizer.gameObject.InstantiateChild<BaseChoiceHelpInfo>(ChoiceHelpPrefab, i + "_" + ChoiceHelpPrefab.name);
            coroutineList.Add(instantiatedButton.Init(choiceButtonInfo.HelpData[i], Background.width));
        }
        OpenHelpButton.Init(Parent);
        OpenHelpButton.ParentDragScrollView = Button.ParentDragScrollView;
        HelpBlocker.scrollView = Button.ParentDragScrollView.scrollView;
        OpenHelpButton.gameObject.SetActive(shouldShowHelpIcon);
    }

    protected virtual void InitOverwrittenFunctionality(ChoiceButtonInfo choiceButtonInfo)
    {

    }

    public virtual Coroutine SetBackground(string fileName, string fileBase, float xOffsetPercent = 0, bool showDownloadNotification = true)
    {
        return GWGameState.Inst.StartCoroutine(SetBackgroundAsync(fileName, fileBase, xOffsetPercent, showDownloadNotification));
    }

    /// <summary>
    /// After loading, an atlas-backed image is cropped through uvRect to match the widget's aspect
    /// ratio instead of stretching; a texture without an atlas entry keeps its current UVs.
    /// </summary>
    protected virtual IEnumerator SetBackgroundAsync(string fileName, string fileBase, float xOffsetPercent, bool showDownloadNotification)
    {
        yield return Background.SetTextureName(fileName, fileBase, false, false, default(Rect), () =>
        {
            GWTextureManager.Entry entry;
            GWTextureAtlas.Entry atlasEntry;
            if (!GWTextureManager.Inst.GetTextureAndAtlasEntries(fileName, fileBase, out entry, out atlasEntry))
            {
                return;
            }

            if (atlasEntry != null)
            {
                Rect uvRect = new Rect();

                float width = Background.mainTexture.width;
                float height = Background.mainTexture.height;

                float sourceWidth = atlasEntry.Width;
                float sourceHeight = atlasEntry.Height;


                float targetRatio = (float)Background.width / Background.height;

                // The crop width in UV units is the source height times the widget's aspect ratio.
                // Example: texture 2048x1024, entry 1024x512, widget 200x200 (ratio 1) gives 512 *
                // 1 / 2048 = 0.25.
                uvRect.width = sourceHeight * targetRatio / width;

                // This is the spare horizontal UV range beside the crop; in the example it is
                // 1024/2048 - 0.25 = 0.25.
                float fullOffset = (sourceWidth / width) - uvRect.width;

                // xOffsetPercent slides the crop across that spare range, measured from the
                // texture's left edge: 0.5 gives x = 0.125, kept between 0 and 0.25.
                uvRect.x = Mathf.Clamp(uvRect.x + (fullOffset * xOffsetPercent), 0f, uvRect.x + fullOffset);

                // The crop takes the entry's full height from the top of the texture: 512/1024 =
                // 0.5, so y = 0.5.
                uvRect.height = sourceHeight / height;

                uvRect.y = 1 - uvRect.height;

                Background.uvRect = uvRect;
            }

        });
    }

    public Coroutine ShowTutorialIfAvailable()
    {
        if (cachedChoiceData == null)
        {
            return null;
        }
        return ShowTutorialIfAvailable(cachedChoiceData.TutorialInfoArray);
    }
    public bool CanShowTutorial()
    {
        if (cachedChoiceData == null)
        {
            return false;
        }
        return CanShowTutorial(cachedChoiceData.TutorialInfoArray);
    }

    /// <summary>
    /// True when any entry is eligible; a null array never is.
    /// </summary>
    public bool CanShowTutorial(ChoiceButtonInfo.TutorialInfo[] tutorialCheckArray)
    {
        if (tutorialCheckArray == null)
        {
            return false;
        }

        for (int i = 0; i < tutorialCheckArray.Length; i++)
        {
            if (CanShowTutorial(tutorialCheckArray[i]))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// An entry is eligible only when user data exists, its step is not yet completed, and the
    /// entry's own check agrees.
    /// </summary>
    public bool CanShowTutorial(ChoiceButtonInfo.TutorialInfo tutorialCheck)
    {

        if (tutorialCheck == null)
        {
            return false;
        }

        GWUserData userData = GWGameState.Inst.UserData;

        if (userData != null && !userData.HasCompletedTutorial(tutorialCheck.TutorialStep))
        {
            return tutorialCheck.CanShowTutorial();
        }
        return false;
    }

    public Coroutine ShowTutorialIfAvailable(ChoiceButtonInfo.TutorialInfo[] tutorialInfoArray)
    {
        // Started on this component, unlike Init, so it stops if this card's GameObject is
        // deactivated or destroyed.
        return StartCoroutine(ShowTutorialIfAvailableAsync(tutorialInfoArray));
    }

    protected IEnumerator ShowTutorialIfAvailableAsync(ChoiceButtonInfo.TutorialInfo[] tutorialInfoArray)
    {

        if (tutorialInfoArray == null)
        {
            yield break;
        }

        // Tutorials only run inside a BaseChoiceMenu, and once its HasShownTutorial flag is set,
        // no further tutorial starts from this method.
        BaseChoiceMenu choiceParent = Parent as BaseChoiceMenu;

        if (choiceParent == null)
        {
            Debug.LogWarning("Oops, our parent is not what we thought it was... exiting");
            yield break;
        }

        if (choiceParent.HasShownTutorial)
        {
            yield break;
        }

        for (int i = 0; i < tutorialInfoArray.Length; i++)
        {

            ChoiceButtonInfo.TutorialInfo tutorialInfo = tutorialInfoArray[i];

            if (tutorialInfo == null)
            {
                continue;
            }

            if (!CanShowTutorial(tutorialInfo))
            {
                continue;
            }

            GameObject targetObject = GetTargetTutorialObject(tutorialInfo.Target);

            if (targetObject == null)
            {
                continue;
            }

            // The bubble points at the target's position in menu space, shifted by the entry's
            // TargetOffset.
            Vector3 minigameButtonPos = choiceParent.GetPositionOfChildRelativeToMenu(targetObject);

            float posX = minigameButtonPos.x + tutorialInfo.TargetOffset.x;
            float posY = minigameButtonPos.y + tutorialInfo.TargetOffset.y;

            bool tutorialShown = GWMenuSuperSystem.Inst.LaunchTutorialMenu(tutorialInfo.TutorialStep, posX, posY, tutorialInfo.HorizontalAlignment, tutorialInfo.VerticalAlignment, tutorialInfo.ShowArrow, tutorialInfo.TutorialDismissButtons, tutorialInfo.onTutorialClose);

            if (tutorialShown)
            {
                yield return null;
                choiceParent.HasShownTutorial = true;
                GWGameState.Inst.UserData.SetTutorialComplete(tutorialInfo.TutorialStep);

                TutorialMenu menu = GWMenuSuperSystem.Inst.OverlayMenuSystem.GetTopMenu() as TutorialMenu;
                while (menu != null)
                {
                    yield return null;
                }
            }
        }
    }

    public GameObject GetTargetTutorialObject(ChoiceButtonInfo.TutorialInfo.TutorialTarget target)
    {
        switch (target)
        {
            case ChoiceButtonInfo.TutorialInfo.TutorialTarget.Button:
                return Button != null ? Button.gameObject : null;
            case ChoiceButtonInfo.TutorialInfo.TutorialTarget.Help:
                return HelpParent;
        }
        return null;
    }

    /// <summary>
    /// Confirm runs every click handler directly, but only for an enabled card whose help is
    /// hidden; otherwise it falls through to the base handler. West toggles help and is always
    /// consumed, even when the card has no help.
    /// </summary>
    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (controllerEvent.IsConfirmButton)
        {

            if (!isDisabled && !showingHelpText && Button.OnClick != null)
            {
                for (int i = 0; i < Button.OnClick.Count; i++)
                {
                    Button.OnClick[i].Execute();
                }
                return true;
            }

        }
        else if (controllerEvent.Button == GameController.Buttons.West)
        {
            ToggleHelpText();
            return true;
        }
        return base.OnControllerEvent(controllerEvent);
    }

    public void ToggleHelpText()
    {
        EnableHelpText(!showingHelpText);
    }

    /// <summary>
    /// Does nothing for cards without help entries or a help panel, so showingHelpText stays false
    /// and confirm keeps working for them.
    /// </summary>
    public void EnableHelpText(bool enable)
    {

        if (!shouldShowHelpIcon || HelpParent == null)
        {
            return;
        }

        HelpParent.gameObject.SetActive(enable);

        showingHelpText = enable;

        if (enable)
        {
            // Deferred to the end of the frame so the sizer measures the newly activated rows.
            HelperFunctions.DoActionAtEndOfFrame(HelpSizer.ForceRefresh);
        }

    }

    protected void OnControlSchemeChanged(GameController.InputType newInputType)
    {
        EnableHelpIcon(newInputType == GameController.InputType.Controller);
    }

    /// <summary>
    /// The action button is highlighted only while this card is selected and the primary input is a
    /// controller.
    /// </summary>
    public void SetSelected(bool isSelected)
    {
        EnableHelpIcon(isSelected);
        if (Button)
            Button.Selected = isSelected && GameController.PrimaryController.CurrentInputType == GameController.InputType.Controller;
    }

    /// <summary>
    /// The prompt icon needs the flag, this card's Selected state and controller input all at once.
    /// </summary>
    public void EnableHelpIcon(bool enabled)
    {
        if (HelpButtonIcon)
            HelpButtonIcon.gameObject.SetActive(enabled && Selected && GameController.PrimaryController.CurrentInputType == GameController.InputType.Controller);
    }

    /// <summary>
    /// Starts true so the first EnableHelpText(false) in SetupHelpData takes effect; afterwards it
    /// is true only when the info has help entries.
    /// </summary>
    protected bool shouldShowHelpIcon = true;

    protected bool isDisabled;
    protected bool showingHelpText;

    protected ChoiceButtonInfo cachedChoiceData;

}
