/*
 * Shows a pop-up for one hero class with Screenshot, Customize and Change buttons. It either sits
 * at the team list's class button or, in class-event mode, stays unplaced with the backdrop and
 * Change hidden. InitialiseMenuData stores the mode before SetClass lays out the buttons for it.
 * OnPush animates the buttons in while IsBusy blocks input. Each action passes the class on (its
 * code to the selection callback, the class to the upgrade menu, its Id to photo mode) and,
 * outside class-event mode, pops the dialog.
 */
using UnityEngine;

public class ClassDialog : GWMenu
{
    public UISprite Backfill;

    /// <summary>
    /// Each button starts at this offset from its resting spot and slides back; (0, -100) starts it
    /// 100 units below.
    /// </summary>
    public Vector3 StartPositionOffset = new Vector3(0f, -100f);

    public class InitData : GWMenuData
    {
        public HeroClassData ClassData;
        public HeroClassButton HeroClassButtonParent;
        public bool ClassEvent;
        public System.Action<string> OnClassSelectedEvent;
        public bool CanChange;
        /// <summary>
        /// Defaults to true; only the team-list constructor below overwrites it.
        /// </summary>
        public bool LinkedTeamList = true;
        
        public InitData(HeroClassData classData, HeroClassButton heroClassButtonParent, bool classEvent = false,
            System.Action<string> onClassSelectedEvent = null, bool canChange = true)
        {
            ClassData = classData;
            HeroClassButtonParent = heroClassButtonParent;
            ClassEvent = classEvent;
            OnClassSelectedEvent = onClassSelectedEvent;
            CanChange = canChange;
        }

        /// <summary>
        /// From a team list's class button: linkedTeamList tells that the list has a team selected, whose
        /// class Change sets; without one the dialog offers no Change.
        /// </summary>
        public InitData(HeroClassData classData, HeroClassButton heroClassButtonParent, System.Action<string> onClassSelected, bool linkedTeamList)
            : this(classData, heroClassButtonParent, false, onClassSelected, linkedTeamList)
        {
            // The same flag was passed as canChange, so a list without a team also disables
            // Change.
            LinkedTeamList = linkedTeamList;
        }
    }

    public GameObject DialogGroup;
    public UISprite BackgroundSprite;
    public GWButton CustomizeBtn;
    public GWButton ChangeBtn;
    public GWButton ScreenshotBtn;

    System.Action<string> OnClassSelectedEvent;
    
    bool classEvent = false;
    
    /// <summary>
    /// Set by SetClass and read by all three actions, so each needs SetClass to have run with a
    /// class.
    /// </summary>
    HeroClassData DisplayedClass;

    bool ChangingClasses;

    bool IsBusy = false;
    
    /// <summary>
    /// Input is blocked during the push animation (IsBusy), while ChangingClasses is set, or
    /// whenever the base menu blocks it.
    /// </summary>
    public override bool InputBlocked { get { return base.InputBlocked || ChangingClasses || IsBusy; } }
    
    public override void InitialiseMenuData(GWMenuData menuData)
    {
        // A menuData that is not an InitData leaves the dialog untouched.
        ClassDialog.InitData classDialogData = menuData as InitData;
        if (classDialogData != null)
        {
            // classEvent must be set before SetClass, which reads it to hide the backdrop and
            // Change; a non-event dialog is placed at its button instead.
            if (classDialogData.ClassEvent)
            {
                classEvent = classDialogData.ClassEvent;
            }
            else
            {
                PositionMenuRelativeToButton(classDialogData.HeroClassButtonParent);
            }

            SetClass(classDialogData.ClassData);
            OnClassSelectedEvent = classDialogData.OnClassSelectedEvent;

            // Runs after SetClass, so CanChange decides Change's disabled state even where
            // SetClass already disabled it.
            ChangeBtn.Disabled = !classDialogData.CanChange;
        }
    }

    void PositionMenuRelativeToButton(HeroClassButton heroClassButton)
    {
        // Converts the button's world position into Parent's local space; the two-argument Vector3
        // drops z to 0.
        Vector3 HeroClassButtonPosition = Parent.transform.InverseTransformPoint(heroClassButton.transform.position);
        DialogGroup.transform.localPosition = new Vector3(HeroClassButtonPosition.x, HeroClassButtonPosition.y);
    }

    public override void OnPush()
    {
        // Busy lasts until ChangeBtn's fade ends at 0.1 + 0.15 = 0.25s, after Screenshot (0.1s),
        // Customize (0.05 + 0.15 = 0.2s) and the 0.15s background fade.
        IsBusy = true;

        HelperFunctions.FadeWidget(BackgroundSprite, 0f, 1f, 0.15f);

        AnimateButtonIn(ScreenshotBtn, 0.1f, 0f);
        AnimateButtonIn(CustomizeBtn, 0.15f, 0.05f);
        AnimateButtonIn(ChangeBtn, 0.15f, 0.1f, delegate { IsBusy = false; });
    }

    void AnimateButtonIn(GWButton btn, float duration, float delay, System.Action onComplete = null)
    {
        // The resting position is read before the offset is added, so the tween returns the button
        // to its laid-out spot.
        Vector3 buttonPosition = btn.transform.localPosition;
        btn.transform.localPosition = buttonPosition + StartPositionOffset;
        btn.Background.alpha = 0f;

        HelperFunctions.MoveToTransform(btn.transform, buttonPosition, duration, delay,
            iTween.EaseType.linear);

        HelperFunctions.FadeWidget(btn.Background, 0f, 1f, duration, delay, null, onComplete);
    }

    public void SelectClass()
    {
        // Reports the displayed class code, then closes unless in class-event mode.
        if (OnClassSelectedEvent != null)
        {
            OnClassSelectedEvent(DisplayedClass.Code);
        }

        if(!classEvent)
            GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopActiveMenu(true);
    }

    public void CustomizeClass()
    {
        if (!classEvent)
            GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopActiveMenu(true);

        GWMenuSuperSystem.Inst.LaunchUpgradeMenu(DisplayedClass, TutorialMenu.TutorialStep.Unset);
    }

    public void ScreenshotClass()
    {
        // Only this action checks InputBlocked itself; the left bumper also routes here.
        if (InputBlocked)
            return;

        if (!classEvent)
            GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopActiveMenu(true);

        GWMenuSuperSystem.Inst.LaunchPhotoModeMenu(DisplayedClass.Id);
    }

    public void SetClass(HeroClassData classData)
    {
        DisplayedClass = classData;

        if (classEvent)
        {
            // Class-event mode hides backdrop, Change and background; if the user lacks the class,
            // Change and Customize are disabled too.
            Backfill.gameObject.SetActive(false);
            ChangeBtn.gameObject.SetActive(false);
            BackgroundSprite.enabled = false;

            if (!GWGameState.Inst.UserData.HasClass(DisplayedClass.Code))
            {
                ChangeBtn.Disabled = true;
                CustomizeBtn.Disabled = true;
            }
        }
        DialogGroup.SetActive(true);

        // Customize takes the selection only when enabled; otherwise SelectedElement is left
        // unchanged.
        if(!CustomizeBtn.Disabled)
            SelectedElement = CustomizeBtn;
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // While blocked, every controller event is swallowed by returning true.
        if (InputBlocked)
            return true;

        if(controllerEvent.Button == GameController.Buttons.LeftBumper)
        {
            ScreenshotClass();
            return true;
        }

        return base.OnControllerEvent(controllerEvent);
    }
}
