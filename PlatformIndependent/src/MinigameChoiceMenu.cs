/*
 * Lays out the minigame choice menu: a big button and a sub button, then choice buttons in a grid
 * starting past BigButtonWidth, all animated in and linked for gamepad navigation.
 * DeterminePreloadedTextures picks the big and sub button data into static fields, so preloading
 * and InitialiseMenuData use the same random pick; OnPop clears them. SetButtonPosition places
 * each choice button and records it in ButtonGrid, which InitConsoleButtonLayout links to the big
 * and sub buttons. MinigameScrollingList scrolls horizontally to keep the selected entry inside
 * the clip region.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MinigameChoiceMenu : BaseChoiceMenu
{
    /// <summary>
    /// MaxNumRows sets how many lists ButtonGrid has and the modulus in SetButtonPosition;
    /// MaxNumColumns is only each list's starting capacity.
    /// </summary>
    public int MaxNumColumns = 2;
    public int MaxNumRows = 2;
    public float BigButtonWidth = 590;
    public float MinigameButtonWidth = 380;
    public float MinigameButtonHeight = 400;
    public float MinigameButtonPaddingHoriz = 10;
    public float MinigameButtonPaddingVert = 10;
    public float MinigameButtonAnimationDuration = 0.4f;
    public float MinigameButtonAnimationDelayIncrement = 0.1f;
    /// <summary>
    /// InitialiseMenuData replaces this with the time just after the sub button starts animating.
    /// </summary>
    private float MinigameButtonAnimationDelayStart = 0.5f;
    public int MinigameButtonAnimationMovePxY = 50;

    /// <summary>
    /// One list per value of index % MaxNumRows; list 0 lies above list 1 on screen.
    /// </summary>
    private List<GWMenuElement>[] ButtonGrid;


    public MinigameBigButton BigButton;
    public MinigameChoiceButton SubButton;
    public UIWidget ButtonArea;

    /// <summary>
    /// Reused by InitialiseMenuData, so the randomly picked big button that was preloaded is the
    /// one shown.
    /// </summary>
    static ChoiceButtonInfo StaticSubButtonInfo;
    static MinigameBigButton.MinigameBigButtonData StaticBigButtonInfo;

    public static void DeterminePreloadedTextures(HashSet<string> assetFilenames, ChoiceMenuData choiceMenuData)
    {
        StaticBigButtonInfo = GetBigButtonDisplayData();
        StaticSubButtonInfo = GetSubButtonDisplayData();

        if (StaticBigButtonInfo != null)
        {
            assetFilenames.Add(StaticBigButtonInfo.BackgroundFileName);
            AssetBundleLink? bigButtonTroopData = MinigameBigButton.GetFileNamesForTroopId(StaticBigButtonInfo.TroopId);
            if (bigButtonTroopData != null)
            {
                assetFilenames.Add(bigButtonTroopData.Value.FileName);
            }
        }

        if ( StaticSubButtonInfo != null)
        {
            assetFilenames.Add(StaticSubButtonInfo.BackgroundFileName);
            assetFilenames.Add(StaticSubButtonInfo.ShieldSubIconFileName);
            assetFilenames.Add(StaticSubButtonInfo.ShieldIconFileName);
        }

        foreach (ChoiceButtonInfo choice in choiceMenuData.ButtonInfo)
        {
            assetFilenames.Add(choice.BackgroundFileName);
            assetFilenames.Add(choice.ShieldIconFileName);
            assetFilenames.Add(choice.ShieldSubIconFileName);

            foreach (BaseChoiceHelpData helpData in choice.HelpData)
            {
                if (helpData == null || helpData.Icon == null)
                    continue;

                assetFilenames.Add(helpData.Icon.FileName);
            }
        }

        // A sub icon is optional (only explore's shield has one): a button without one adds no file name.
        assetFilenames.Remove(null);
    }

    public override void InitialiseMenuData(GWMenuData menuData)
    {
        if (StaticBigButtonInfo == null)
        {
            StaticBigButtonInfo = GetBigButtonDisplayData();
        }
        BigButton.SetupBigButton(StaticBigButtonInfo);

        if (StaticSubButtonInfo == null)
        {
            StaticSubButtonInfo = GetSubButtonDisplayData();
        }
        SubButton.Init(StaticSubButtonInfo, this);
        ScrollingList.AddNewEntry(BigButton, false, true);
        ScrollingList.AddNewEntry(SubButton,false, true);

        // The grid must exist before any button is placed, since SetButtonPosition adds to it.
        ButtonGrid = new List<GWMenuElement>[MaxNumRows];
        for (int i = 0; i < ButtonGrid.Length; ++i)
        {
            ButtonGrid[i] = new List<GWMenuElement>(MaxNumColumns);
        }

        base.InitialiseMenuData(menuData);

        // The sub button starts at the big button's returned delay; its return (e.g. 0.5 + 0.1 =
        // 0.6) becomes the choice buttons' start.
        float BigButtonAnimationDelay = BigButton.AnimateIn();
        MinigameButtonAnimationDelayStart = SetupFadeinAnimationForSubButton(SubButton, BigButtonAnimationDelay);
    }

    public override void OnPop()
    {
        base.OnPop();
        StaticSubButtonInfo = null;
        StaticBigButtonInfo = null;
    }


    static MinigameBigButton.MinigameBigButtonData GetBigButtonDisplayData()
    {
        // The lowest Priority value wins and ties are picked at random: priorities 3, 1, 1 give
        // one of the two with 1. No candidates give null.
        var result = new List<MinigameBigButton.MinigameBigButtonData>();
        MinigameBigButton.PopulateArenaBigButtonData(result);
        MinigameBigButton.PopulateTreasureHuntBigButtonData(result);
        MinigameBigButton.PopulateVaultBigButtonData(result);
        MinigameBigButton.PopulateDungeonBigButtonData(result);
        MinigameBigButton.PopulateDefaultButtonData(result);
        MinigameBigButton.PopulateBountyBigButtonData(result);
        MinigameBigButton.PopulatePetRescueBigButtonData(result);
        MinigameBigButton.PopulateClassEventBigButtonData(result);
        MinigameBigButton.PopulateDelveEventBigButtonData(result);

        if (result.Count > 0)
        {
            int highestPriority = int.MaxValue;
            foreach (MinigameBigButton.MinigameBigButtonData bigData in result)
            {
                if (bigData.Priority < highestPriority)
                {
                    highestPriority = bigData.Priority;
                }
            }

            List<MinigameBigButton.MinigameBigButtonData> matches = result.FindAll(delegate (MinigameBigButton.MinigameBigButtonData bigData)
            {
                return bigData.Priority == highestPriority;
            });

            return HelperFunctions.GetRandomValue(matches);
        }

        return null;
    }

    static ChoiceButtonInfo GetSubButtonDisplayData()
    {
        return ChoiceMenuLayoutData.SoulForgeButton();
    }

    protected override void SetButtonPosition(GWMenuChild button, ChoiceButtonInfo choiceButtonInfo, int index)
    {
        // row (index / MaxNumRows) moves along x, column (index % MaxNumRows) along y. With
        // defaults, index 3 gives x = 590 + 10 + 390 + 195 = 1185, y = -410 + 205 = -205; index 0
        // gives x = 795, y = 205.
        int row = index / MaxNumRows;
        int column = index % MaxNumRows;

        // Each list holds the buttons sharing one y position, left to right in index order.
        ButtonGrid[column].Add(button);

        float RowHeight = (MinigameButtonHeight + MinigameButtonPaddingVert);
        float CellWidth = (MinigameButtonWidth + MinigameButtonPaddingHoriz);

        float posX = BigButtonWidth + MinigameButtonPaddingHoriz +
            row * CellWidth + CellWidth / 2;

        float posY = -column * RowHeight + RowHeight / 2;

        button.transform.localPosition = new Vector3(
             posX, posY, 1
            );


    }

    protected float SetupFadeinAnimationForSubButton(BaseChoiceButton button, float delay)
    {
        // A missing button or background gets no animation and a delay of 0.
        if (!button || !button.Background)
        {
            return 0;
        }
        button.Background.alpha = 0;

        // The button rises from 50 units below its laid-out y as it fades in, without its
        // children.
        float posY = MinigameButtonAnimationMovePxY;
        posY = button.transform.localPosition.y - posY;

        iTween.MoveFrom(button.gameObject, iTween.Hash("delay", delay, "islocal",
           true, "y", posY, "time",
           MinigameButtonAnimationDuration, "easetype", iTween.EaseType.easeOutExpo));

        iTween.FadeTo(button.gameObject, iTween.Hash("delay", delay, "islocal",
            true, "includechildren", false, "alpha",
            1f, "time", MinigameButtonAnimationDuration,
            "easetype", iTween.EaseType.easeOutExpo));

        return delay + MinigameButtonAnimationDelayIncrement;
    }



    protected override float SetupFadeinAnimationForButton(int index,
        BaseChoiceButton button)
    {
        // Each button starts one increment after the previous: with start 0.6, index 3 begins at
        // 0.9 and returns 0.9 + 0.4 = 1.3, its end time.
        float animationDelay = index * MinigameButtonAnimationDelayIncrement + MinigameButtonAnimationDelayStart;


        float posY = MinigameButtonAnimationMovePxY;
        // Buttons with index % MaxNumRows of 1 (the lower line by default) rise from 50 below; all
        // others drop from 50 above.
        if (index % MaxNumRows == 1)
        {
            posY *= -1;
        }
        posY = button.transform.localPosition.y + posY;

        iTween.MoveFrom(button.gameObject, iTween.Hash("delay", animationDelay, "islocal",
            true, "y", posY, "time",
            MinigameButtonAnimationDuration, "easetype", iTween.EaseType.easeOutExpo));

        iTween.FadeTo(button.gameObject, iTween.Hash("delay", animationDelay, "islocal",
            true, "includechildren", false, "alpha",
            1f, "time", MinigameButtonAnimationDuration,
            "easetype", iTween.EaseType.easeOutExpo));

        return MinigameButtonAnimationDuration + animationDelay;
    }

    public override void OnPush()
    {
        InitMenu();
        InitConsoleButtonLayout();
    }

    protected override IEnumerator InitMenuAsync()
    {
        return base.InitMenuAsync();
    }

    protected override void InitConsoleButtonLayout()
    {
        if (ButtonGrid != null)
        {
            HelperFunctions.LinkGamepadNavigationForButtonGrid(ButtonGrid);
            // Links the sub button's DPadUp to the big button, and each one's DPadRight to the
            // first button of list 0 or 1 when that list has any.
            HelperFunctions.LinkControllerButtons(SubButton, BigButton, GameController.Buttons.DPadUp);

            if (ButtonGrid.Length > 0 && ButtonGrid[0] != null && ButtonGrid[0].Count > 0)
            {
                HelperFunctions.LinkControllerButtons(BigButton, ButtonGrid[0][0], GameController.Buttons.DPadRight);
            }
            if (ButtonGrid.Length > 1 && ButtonGrid[1] != null && ButtonGrid[1].Count > 0)
            {
                HelperFunctions.LinkControllerButtons(SubButton, ButtonGrid[1][0], GameController.Buttons.DPadRight);
            }

            // Left links go to the grid's far end and are set at the end of the frame, after the
            // links above.
            HelperFunctions.DoActionAtEndOfFrame(delegate
            {
            GWMenuElement SubButton_DPadLeft = GetBestLoopAroundButtonForRow(ButtonGrid, 1);
            GWMenuElement BigButton_DPadLeft = GetBestLoopAroundButtonForRow(ButtonGrid, 0);

            HelperFunctions.LinkControllerButtons(SubButton, SubButton_DPadLeft, GameController.Buttons.DPadLeft);
            
                HelperFunctions.LinkControllerButtons(BigButton, BigButton_DPadLeft, GameController.Buttons.DPadLeft);
            });
        }

        // The big button is selected first even when there is no grid.
        SelectedElement = BigButton;
        InitialSelectedElement = BigButton;
    }

    /// <summary>
    /// Returns the button with the highest index in any list, preferring the requested list on
    /// ties. Lists [A,B] and [C,D] give D for row 1 but B for row 0; [A,B,C] and [D,E] give C for
    /// either. Null entries are skipped.
    /// </summary>
    protected GWMenuElement GetBestLoopAroundButtonForRow(List<GWMenuElement>[] checkButtons, int row)
    {
        if(checkButtons == null)
        {
            return null;
        }
        int maxButtons = 0;
        GWMenuElement foundButton = null;
        for (int i = 0; i < checkButtons.Length; ++i)
        {
            List<GWMenuElement> checkButtonsRow = checkButtons[i];
            if (checkButtons == null)
            {
                continue;
            }

            for(int j = checkButtonsRow.Count - 1; j >= 0; --j)
            {
                if (checkButtonsRow[j] == null)
                {
                    continue;
                }

                // The i == row test lets the requested list win ties, including at index 0, where
                // the strict test alone would never pick.
                if (j > maxButtons || (j >= maxButtons && i == row)){
                    foundButton = checkButtonsRow[j];
                    maxButtons = j;
                }
            }
        }

        return foundButton;
    }
}

public class MinigameScrollingList : GWButtonScrollingList
{
    public override void KeepShownEntryOnscreen()
    {
        FindSelectedEntry();
        GWMenuChild selectedChildEntry = Entries[ShownEntry];

        if (selectedChildEntry)
        {
            float entryPositionX = selectedChildEntry.transform.localPosition.x;

            
            // Entry edges are its x position plus its widget bounds measured relative to itself.
            Bounds selectedChildEntryBounds = NGUIMath.CalculateRelativeWidgetBounds(selectedChildEntry.transform);
            float entryLowerX = entryPositionX + selectedChildEntryBounds.min.x;
            float entryUpperX = entryPositionX + selectedChildEntryBounds.max.x;
            
            // finalClipRegion holds centre x, y and width, height, so the visible span is centre x
            // ± width / 2.
            Vector4 clipBounds = ScrollView.panel.finalClipRegion;
            float clipWidth = clipBounds.z;

            float viewableLowerX = clipBounds.x - clipWidth / 2;
            float viewableUpperX = clipBounds.x + clipWidth / 2;

            if (entryLowerX < viewableLowerX)
            {
                Bounds scrollingListBounds = NGUIMath.CalculateRelativeWidgetBounds(ScrollView.transform);

                // Drag amount is a fraction of the scrollable width (content minus clip): content
                // 2000 wide, clip 1000 and left edge 300 give 0.3.
                SetTweenedDragAmount(entryLowerX / (scrollingListBounds.size.x - clipWidth));

                ScrollView.UpdateScrollbars();
            }
            else if (entryUpperX > viewableUpperX)
            {
                Bounds scrollingListBounds = NGUIMath.CalculateRelativeWidgetBounds(ScrollView.transform);

                // Puts the right edge at the view's right side: right edge 1400 with the same
                // sizes gives (1400 - 1000) / 1000 = 0.4.
                SetTweenedDragAmount((entryUpperX - clipWidth) / (scrollingListBounds.size.x - clipWidth));
                ScrollView.UpdateScrollbars();
            }
        }
    }
}
