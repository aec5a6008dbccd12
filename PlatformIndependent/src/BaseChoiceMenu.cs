/*
 * Turns a list of ChoiceButtonInfo into BaseChoiceButton cards in a scrolling list.
 * InitialiseMenuData copies the heading, subtitle, spacing, type and button infos from
 * ChoiceMenuData. OnPush then runs InitMenuAsync, which creates one card per non-null info, picks
 * an initial selection and waits for each card to load. It staggers their fade-in, scrolls to the
 * last card that can show a tutorial and shows that tutorial after its animation. The
 * SelectedElement override keeps each card's selection visuals in step with the menu's selection.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BaseChoiceMenu : GWMenu
{

    public GWButtonScrollingList ScrollingList;

    public GWButton HelpButton;

    /// <summary>
    /// Indexed by the integer value of each ChoiceButtonInfo.Type, so every type in use needs a
    /// prefab at that index.
    /// </summary>
    public BaseChoiceButton[] ButtonTypePrefabs = new BaseChoiceButton[2];

    public bool HasShownTutorial;

    public enum MenuType
    {
        Minigames,
        KingdomPopup,
        Guild,
        Challenges,
        UseClanOrb,
        GuildNone,
    }

    public MenuType Type;

    public UILabel Heading;

    public UILabel Subtitle;

    protected List<ChoiceButtonInfo> buttonInfo;

    /// <summary>
    /// A negative value, the default, keeps the sizer's existing item spacing.
    /// </summary>
    protected float listSpacing = -1;

    public class ChoiceMenuData : GWMenuData
    {

        public string HeadingTag;

        public string SubtitleTag;

        public float Spacing = -1;

        public MenuType Type = MenuType.KingdomPopup;

        public List<ChoiceButtonInfo> ButtonInfo = new List<ChoiceButtonInfo>();

        public ChoiceMenuData(MenuType type)
        {
            Type = type;
        }
    }

    public BaseChoiceButton[] Buttons { get; set; }


    public override GWMenuElement SelectedElement
    {
        get
        {
            return base.SelectedElement;
        }
        // Deselects the previously selected card before the base assignment and selects the new
        // one after; elements that are not cards get neither call.
        set
        {
            {
                BaseChoiceButton button = SelectedElement as BaseChoiceButton;

                if (button != null)
                {
                    button.SetSelected(false);
                }
            }

            base.SelectedElement = value;

            {
                BaseChoiceButton button = value as BaseChoiceButton;

                if (button != null)
                {
                    button.SetSelected(true);
                }
            }
        }
    }

    public override void InitialiseMenuData(GWMenuData menuData)
    {

        // Data of another type leaves the current fields unchanged; a null button list is then
        // replaced by an empty one.
        ChoiceMenuData derivedData = menuData as ChoiceMenuData;

        if (derivedData != null)
        {
            Type = derivedData.Type;
            Heading.TextId(derivedData.HeadingTag.SafeToString());
            Subtitle.TextId(derivedData.SubtitleTag.SafeToString());
            listSpacing = derivedData.Spacing;
            buttonInfo = derivedData.ButtonInfo;
        }

        if (buttonInfo == null)
        {
            buttonInfo = new List<ChoiceButtonInfo>();
        }
    }

    public override void OnPush()
    {
        InitMenu();
    }

    protected virtual Coroutine InitMenu()
    {
        return StartCoroutine(InitMenuAsync());
    }

    protected virtual IEnumerator InitMenuAsync()
    {
        if (buttonInfo == null)
        {
            yield break;
        }

        GWSizer listSizer = ScrollingList.ItemSizer;
        
        if (listSizer && listSpacing >= 0)
        {
            listSizer.ItemSpacing = listSpacing;
        }

        bool firstButtonFound = false;
        bool hasInitialSelected = false;

        BaseChoiceButton initialSelectedButton = null;

        // Sized to every info, so null infos leave null slots that the later loops skip.
        Buttons = new BaseChoiceButton[buttonInfo.Count];

        UIDragScrollView dragView = ScrollingList.GetComponent<UIDragScrollView>();

        for (int i = 0; i < buttonInfo.Count; i++)
        {

            ChoiceButtonInfo currentChoiceInfo = buttonInfo[i];

            if (currentChoiceInfo == null)
            {
                continue;
            }

            string fullName = null;

            BaseChoiceButton instantiatedButton = ScrollingList.gameObject.InstantiateChild<BaseChoiceButton>(ButtonTypePrefabs[(int)currentChoiceInfo.Type], fullName);

            ScrollingList.AddNewEntry(instantiatedButton, false, true, true);

            // Not awaited here; each card finishes loading on its own and reports through
            // HasLoaded.
            instantiatedButton.Init(currentChoiceInfo, this);

            SetButtonPosition(instantiatedButton, currentChoiceInfo, i);

            if (instantiatedButton.Button != null)
            {
                // Replaces the drag view the card set on its own button with the list's drag view.
                instantiatedButton.Button.ParentDragScrollView = dragView;
            }

            // Selection falls back to the first card but moves to the first enabled one. For infos
            // [disabled, enabled, enabled] the second card is selected; if all are disabled, the
            // first is.
            if (!firstButtonFound)
            {
 
                initialSelectedButton = instantiatedButton;
                firstButtonFound = true;
            }

            if (!hasInitialSelected && !currentChoiceInfo.Disabled)
            {
                initialSelectedButton = instantiatedButton;
                hasInitialSelected = true;
            }

            Buttons[i] = instantiatedButton;

            // Kept invisible until SetupFadeinAnimationForButton fades it in.
            if (instantiatedButton.Background)
                instantiatedButton.Background.alpha = 0;

        }

        if (initialSelectedButton != null)
        {
            SelectedElement = initialSelectedButton;
        }

        if (listSizer)
        {
            listSizer.ForceRefresh();
        }

        int focusIndex = 0;
        BaseChoiceButton showTutorialButton = null;
        float moveCompleteToTutorialTime = -1;

        for (int i = 0; i < Buttons.Length; i++)
        {

            BaseChoiceButton button = Buttons[i];

            if (button == null)
            {
                continue;
            }

            // Cards are awaited in list order, so a slow early card delays the animation of every
            // later one.
            while (!button.HasLoaded)
            {
                yield return null;
            }

            float animationTime = SetupFadeinAnimationForButton(i, button);

            // Reapplies selection visuals now that the card has loaded.
            button.SetSelected(button.Selected);

            // When several cards can show a tutorial, the last one wins: it becomes selected, the
            // list focuses on it, and the wait is its animation end time.
            if (button.CanShowTutorial())
            {
                focusIndex = i;
                showTutorialButton = button;
                SelectedElement = button;
                moveCompleteToTutorialTime = animationTime;
            }
        }

        // The tutorial appears only after the focus frames and then the card's fade-in time.
        yield return StartCoroutine(ForceFocusOnIndexAsync(focusIndex));

        if (moveCompleteToTutorialTime > 0)
        {
            yield return new WaitForSeconds(moveCompleteToTutorialTime);
        }

        if (showTutorialButton != null)
        {
            showTutorialButton.ShowTutorialIfAvailable();
        }

        if (Type == MenuType.GuildNone)
        {
            HelpButton.gameObject.SetActive(true);
        }
    }

    protected virtual float SetupFadeinAnimationForButton(int index, BaseChoiceButton button)
    {
        // The delay grows by 0.075 s per index: index 3 starts after 0.225 s and returns 0.15 +
        // 0.225 = 0.375 s, the moment its animation ends.
        const float duration = 0.15f;
        float delay = (index * 0.075f);
        float distanceToMove = 50f;

        switch (Type)
        {
            case BaseChoiceMenu.MenuType.Minigames:
            case BaseChoiceMenu.MenuType.Guild:
                distanceToMove *= -1;
                break;
        }

        HelperFunctions.FadeWidget(button.Background, 0, 1, duration, delay);

        // At the delay the card jumps 50 units up (down for Minigames and Guild) and eases to
        // local y 0, so it always lands at y 0.
        HelperFunctions.DoActionAfterDelay(() =>
        {
            Vector3 localPos = button.transform.localPosition;

            localPos.y += distanceToMove;
            button.transform.localPosition = localPos;

            iTween.MoveTo(button.gameObject, iTween.Hash("islocal", true, "y", 0f, "time", duration, "easetype", iTween.EaseType.easeOutQuad));


        },
        delay);

        return (duration + delay);
    }

    protected virtual void SetButtonPosition(GWMenuChild instantiatedButton, ChoiceButtonInfo buttoninfo, int index)
    {

    }

    /// <summary>
    /// Reapplies the scroll to the entry at the end of each of five frames, but only on frames when
    /// the scroll view reports it can move.
    /// </summary>
    IEnumerator ForceFocusOnIndexAsync(int focusIndex = 0, int frameRepeats = 5)
    {

        WaitForEndOfFrame endOfFrame = HelperFunctions.waitForEndOfFrame;
        for (int i = 0; i < frameRepeats; i++)
        {

            if (ScrollingList.ScrollView.shouldMove)
            {
                ScrollingList.ShowEntry(focusIndex);
            }

            yield return endOfFrame;

        }
    }



    /// <summary>
    /// Chains the cards' inner buttons left to right in array order, skipping null cards and cards
    /// without a button. It selects the first inner button itself rather than its card.
    /// </summary>
    protected virtual void InitConsoleButtonLayout()
    {

        if ( Buttons == null )
        {
            return;
        }

        BaseChoiceButton prevButton = null;

        bool hasSetFirstItemSelected = false;

        for (int i = 0; i < Buttons.Length; i++)
        {
            BaseChoiceButton currentButton = Buttons[i];

            if (currentButton == null || currentButton.Button == null)
            {
                continue;
            }

            if ( ! hasSetFirstItemSelected )
            {
                SelectedElement = currentButton.Button;
                hasSetFirstItemSelected = true;
            }

            if (prevButton != null)
            {

                prevButton.Button.LinkRight = currentButton.Button;
                currentButton.Button.LinkLeft = prevButton.Button;

            }

            prevButton = currentButton;

        }

    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // West goes to the selected element, where a card toggles its help; left stick click is
        // consumed for every menu type, though LaunchHelp acts only for GuildNone.
        if (controllerEvent.Button == GameController.Buttons.West && SelectedElement != null)
        {
            return SelectedElement.OnControllerEvent(controllerEvent);
        }
        else if (controllerEvent.Button == GameController.Buttons.LeftStickClick)
        {
            LaunchHelp();
            return true;
        }

        return base.OnControllerEvent(controllerEvent);
    }

    public void LaunchHelp()
    {
        switch(Type)
        {
            case BaseChoiceMenu.MenuType.GuildNone:
                GWMenuSuperSystem.Inst.LaunchGuildHelpMenu();
                break;
        }
    }
}
