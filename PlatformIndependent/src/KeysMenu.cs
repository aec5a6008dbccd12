/*
 * Shows the player's reward chests as a horizontally scrolling row of groups, each group one large
 * chest button above two small ones, all sharing one background image. InitialiseMenuData must run
 * first, because it fixes DisplayKeyOrder as the six base key types plus any extra ones passed in,
 * and OnPush later reads its length. At the end of the frame after a push, CreateButtons clones
 * the large and small template buttons into the scroll list and wires their controller navigation
 * links. The background texture load then calls back OnTextureLoaded, which hands the image to
 * every button and starts the gem chest tutorial check. OnEnter re-applies key data only once the
 * buttons exist and match the key list in length.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class KeysMenu : GWMenu
{
    /// <summary>
    /// Template buttons cloned for each chest; for each template, the larger of its background and
    /// highlight texture sizes sets the layout spacing in CreateButtons.
    /// </summary>
    public ChestButton ChestButtonLarge;
    public ChestButton ChestButtonSmall;
    /// <summary>
    /// Its width and height bound the chest layout and also define the rectangle the shared
    /// background image is fitted into.
    /// </summary>
    public UIWidget ChestButtonsArea;
    /// <summary>
    /// Created buttons are parented under its EntryParent and registered as entries, so all button
    /// positions are local to EntryParent.
    /// </summary>
    public GWButtonScrollingList ScrollList;
    public UIDragScrollView ParentDragScrollView;

    /// <summary>
    /// Filled by CreateButtons, index for index with DisplayKeyOrder; stays null until the
    /// end-of-frame action after OnPush has run.
    /// </summary>
    private ChestButton[] ChestButtons;
	/// <summary>
	/// The key types that are used for contents and number of chest buttons to show. Sequential starting after SILVER.
	/// </summary>
	private RewardKeyType[] DisplayKeyOrder;

    /// <summary>
    /// The filename (excluding suffix) without path for the background texture to be re-used for all chest buttons.
    /// </summary>
    const string BACKGROUND_TEXTURE_FILE_NAME = "TreasureHunt";

    public class InitData : GWMenuData
    {
		/// <summary>
		/// Appended after BASE_CHEST_DISPLAY_ORDER, so each extra type adds one more button; null
		/// is treated as none.
		/// </summary>
		public RewardKeyType[] AdditionalKeyTypes;
		public InitData(RewardKeyType[] additionalRewardKeyTypes)
        {
			AdditionalKeyTypes = additionalRewardKeyTypes;
        }
    }

    /// <summary>
    /// Runs the given loaders only when the player is in a guild but guild data has not been
    /// fetched yet; otherwise nothing is loaded.
    /// </summary>
    public override IEnumerator HandleManualLoaders(List<GWLoader> loaders)
    {
        if (GWGameState.Inst.GuildData == null && GWGameState.Inst.UserData.IsInGuild)
        {
            yield return GWGameState.Inst.Loaders.Load(loaders);
        }
    }

    public override void InitialiseMenuData(GWMenuData menuData)
    {
		// Menu data that is missing or of another type gives null here, which leaves only the base
		// chest types.
		InitData data = menuData as InitData;
		// Displayed chest types are base ones plus any additional ones specified
		var baseChestDisplayOrder = BASE_CHEST_DISPLAY_ORDER;
		RewardKeyType[] additionalChestTypes = data != null && data.AdditionalKeyTypes != null ? 
			data.AdditionalKeyTypes : new RewardKeyType[0];
		var chestDisplayOrderList = new List<RewardKeyType>(baseChestDisplayOrder);
		chestDisplayOrderList.AddRange(additionalChestTypes);
		DisplayKeyOrder = chestDisplayOrderList.ToArray();
    }

    public override void OnEnter()
    {
        base.OnEnter();

        // On the first enter the buttons are not built yet, since they are created at end of frame
        // after OnPush, so there is nothing to refresh.
        if (ChestButtons == null || DisplayKeyOrder == null || ChestButtons.Length != DisplayKeyOrder.Length)
        {
            return;
        }

        RefreshChestsData();
    }

    public override void OnPush()
    {
        // Deferred to the end of the frame; the texture load is started after CreateButtons
        // because its callback iterates ChestButtons.
        HelperFunctions.DoActionAtEndOfFrame(() =>
        {
            CreateButtons(DisplayKeyOrder.Length);
            GWTextureManager.Inst.LoadTexture(HelperFunctions.GetBackgroundTextureFilePath(BACKGROUND_TEXTURE_FILE_NAME), null, null,
                false, false, default(Rect), OnTextureLoaded);
        });
    }

    /// <summary>
    /// Lays buttons out in groups of three: each index with i%3 == 0 is a large chest, and the next
    /// two are small chests under it, left then right. With a large width of 200 and an area width
    /// of 700, three groups fit and paddingX is 100, so group k starts at x = k*300. With a small
    /// width of 90, two small chests fit per group and paddingY is 20, which puts the small centres
    /// at start+45 and start+155.
    /// </summary>
    private void CreateButtons(int creationAmount)
    {
		float chestButtonLargeSpriteWidth = Mathf.Max((float)ChestButtonLarge.BackgroundTexture.width, (float)ChestButtonLarge.Highlight.width);
		float chestButtonSmallSpriteWidth = Mathf.Max((float)ChestButtonSmall.BackgroundTexture.width, (float)ChestButtonSmall.Highlight.width);
        float chestButtonsAndPaddingWidth = chestButtonLargeSpriteWidth;

		float chestButtonLargeSpriteHeight = Mathf.Max((float)ChestButtonLarge.BackgroundTexture.height, (float)ChestButtonLarge.Highlight.height);
		float chestButtonSmallSpriteHeight = Mathf.Max((float)ChestButtonSmall.BackgroundTexture.height, (float)ChestButtonSmall.Highlight.height);

		// Group width is the large chest width alone, and paddingX is the whole width left over
		// after the fitted groups, used as the gap between each pair of groups.
		int chestGroupTotalCount = Mathf.FloorToInt((float)ChestButtonsArea.width / chestButtonsAndPaddingWidth);
        // need to calculate the amount of padding to achieve the correct sized display group of chests
        // calculate shortfall amount and divide by number of items (remainder compensated above on Y)
        float paddingX = Mathf.Max(ChestButtonsArea.width - chestButtonsAndPaddingWidth * chestGroupTotalCount, 0f);

		// paddingY is spent horizontally, as the gap between the two small chests of a group.
		int smallChestPerColumnCount = Mathf.FloorToInt(chestButtonsAndPaddingWidth / chestButtonSmallSpriteWidth);
        // need to calculate the amount of padding to achieve the correct sized column of small chest buttons
        // calculate shortfall amount and divide by number of items (remainder compensated above on X)
        float paddingY = Mathf.Max(chestButtonsAndPaddingWidth- chestButtonSmallSpriteWidth * smallChestPerColumnCount, 0f);

        int containerAreaRequiredHeight = ChestButtonsArea.height;
        // Vertical gap between the large chest and the small row: the area height left below both
        // rows, capped at paddingX.
        float paddingYSmallChest = Mathf.Min(paddingX, containerAreaRequiredHeight - (chestButtonLargeSpriteHeight + chestButtonSmallSpriteHeight));
        
        ChestButton chestButton;

        int containerIndex = 0;
        float startPositionX = 0f;
        float halfChestButtonLargeSpriteWidth = chestButtonLargeSpriteWidth / 2f;
		float halfChestButtonLargeSpriteHeight = chestButtonLargeSpriteHeight / 2f;
		float halfChestButtonSmallSpriteWidth = chestButtonSmallSpriteWidth / 2f;
		float halfChestButtonSmallSpriteHeight = chestButtonSmallSpriteHeight / 2f;

		int linkContainerIndex = 0;
        int linkDirectionIndex = 0;

        ChestButtons = new ChestButton[creationAmount];

        for(int i = 0; i < creationAmount; i++)
        {
            // Group index; for example i=5 gives group 1, whose large chest is at index 3.
            containerIndex = Mathf.FloorToInt((float)(i / 3));

            if(i % 3 == 0)
            {
                // startPositionX is only set on a large chest, so the two small chests that follow
                // reuse their group's start.
                startPositionX = containerIndex * (chestButtonsAndPaddingWidth + paddingX);

                chestButton = NGUITools.AddChild(ScrollList.EntryParent, ChestButtonLarge.gameObject).GetComponent<ChestButton>();
                chestButton.transform.localPosition = new Vector3(startPositionX + halfChestButtonLargeSpriteWidth,
					-halfChestButtonLargeSpriteHeight);

                // Links the previous group's large chest horizontally to this one; the first group
                // has none because i-3 is negative.
                linkContainerIndex = i - 3;
                if(linkContainerIndex >= 0 && ChestButtons[linkContainerIndex] != null)
                {
                    ChestButtons[linkContainerIndex].LinkRight = chestButton;
                    chestButton.LinkLeft = ChestButtons[linkContainerIndex];
                }
            }
            else
            {
                linkDirectionIndex = (i % 3) - 1; // 0-based index for top or bottom chest button

                chestButton = NGUITools.AddChild(ScrollList.EntryParent, ChestButtonSmall.gameObject).GetComponent<ChestButton>();
                chestButton.transform.localPosition = new Vector3(startPositionX + halfChestButtonSmallSpriteWidth + linkDirectionIndex * (chestButtonSmallSpriteWidth + paddingY),
					-(chestButtonLargeSpriteHeight + paddingYSmallChest + halfChestButtonSmallSpriteHeight));

                // Index of this group's large chest: i-1 for the left small chest, i-2 for the
                // right one. Both small chests point up to it, but only the left one becomes its
                // LinkDown.
                linkContainerIndex = i - (linkDirectionIndex + 1);
				if (linkContainerIndex >= 0 && ChestButtons[linkContainerIndex] != null)
                {
                    chestButton.LinkUp = ChestButtons[linkContainerIndex];
                    if(linkDirectionIndex == 0)
                    {
                        ChestButtons[linkContainerIndex].LinkDown = chestButton;
                    }
                }

                if (linkDirectionIndex == 0)
                {
                    // For the left small chest this is the previous group's right small chest, so
                    // i=4 links to 2; for i=1 it is -1 and no link is made.
                    linkContainerIndex = i - 2; // going backwards two as 0 based and has another button added
                }
                else
                {
                    // The right small chest links left to the left small chest of its own group.
                    linkContainerIndex = i - 1; // 0 based and has another button added
                }

                if (linkContainerIndex >= 0 && ChestButtons[linkContainerIndex] != null)
                {
                    chestButton.LinkLeft = ChestButtons[linkContainerIndex];
                    ChestButtons[linkContainerIndex].LinkRight = chestButton;
                }
            }

            ScrollList.AddNewEntry(chestButton, false, false /*invokeHandlerOnHover*/, true);

            chestButton.Init(this);
            chestButton.ParentDragScrollView = ParentDragScrollView;
            chestButton.SetData(DisplayKeyOrder[i]);
            ChestButtons[i] = chestButton;
        }

        // The first large chest starts selected; this reads index 0, so at least one key type is
        // needed.
        InitialSelectedElement = ChestButtons[0];
        SelectedElement = InitialSelectedElement;
    }

    /// <summary>
    /// Returns early, and then no tutorial check runs, if the texture or atlas entry cannot be
    /// found.
    /// </summary>
    private void OnTextureLoaded()
    {
        string imagePath = HelperFunctions.GetBackgroundTextureFilePath(BACKGROUND_TEXTURE_FILE_NAME);

        GWTextureManager.Entry textureEntry;
        GWTextureAtlas.Entry atlasEntry;
        if (GWTextureManager.Inst.GetTextureAndAtlasEntries(imagePath, BACKGROUND_TEXTURE_FILE_NAME, out textureEntry, out atlasEntry) == false)
        {
            return;
        }

		// The rectangle is expressed relative to EntryParent, the buttons' parent: the area's left
		// edge minus the parent's x offset, and half the area height below zero minus the parent's
		// y offset. Every button receives this same rectangle.
		Rect backgroundRect = GWTextureManager.FitToAtlasAspectRatio(isLive: true, textureEntry: atlasEntry,
				left: this.ChestButtonsArea.transform.localPosition.x - this.ChestButtonsArea.width / 2f - this.ScrollList.EntryParent.transform.localPosition.x,
				@bottom: -(this.ChestButtonsArea.height / 2f) - this.ScrollList.EntryParent.transform.localPosition.y,
				width: this.ChestButtonsArea.width, height: this.ChestButtonsArea.height);

        for(int i = 0; i < ChestButtons.Length; i++)
        {
            ChestButtons[i].SetData(imagePath, BACKGROUND_TEXTURE_FILE_NAME, backgroundRect, textureEntry, atlasEntry);
        }

        StartCoroutine(TryShowTutorials());
    }

    private void RefreshChestsData()
    {
        // Guards against calls before CreateButtons has run or after the key list changed length.
        if(ChestButtons == null || DisplayKeyOrder.Length != ChestButtons.Length)
        {
            return;
        }

        for (int i = 0; i < ChestButtons.Length; i++)
        {
            ChestButtons[i].SetData(DisplayKeyOrder[i]);
        }
    }

    /// <summary>
    /// Waits until no menu transition is running, then starts the gem chest pointer tutorial only
    /// if the player has reached the level threshold, finished the world map step leading here, not
    /// yet finished the open step, and holds at least the tutorial's free gem key count.
    /// </summary>
    private IEnumerator TryShowTutorials()

    {

        while (MenuSystem.Transitioning)
        {
            yield return null;
        }

        GWUserData userData = GWGameState.Inst.UserData;
        GWEconomyModel economy = GWGameState.Inst.EconomyModel;

        if (userData.Level >= economy.TutorialFreeGemKeysLevel
            && userData.HasCompletedTutorial(TutorialMenu.TutorialStep.WorldMapGoToGemChests)
            && !userData.HasCompletedTutorial(TutorialMenu.TutorialStep.GemChestsOpen)
            && userData.KeyTypes[(int)RewardKeyType.GemKeys] >= economy.TutorialFreeGemKeys)
        {
			int gemChestButtonIndex = System.Array.FindIndex(DisplayKeyOrder, el => el == RewardKeyType.GemKeys);
			// Logs and stops without a tutorial when the display order has no gem key chest.
			if (gemChestButtonIndex < 0)
			{
				Debug.LogError("Failed to find Gem Key button index when attempting to start gem key tutorial");
				yield break;
			}
			ChestButton gemChestButton = ChestButtons[gemChestButtonIndex];
            float arrowLocalPositionX = 0f;
            // The arrow sits at local x 0, and the button's local y is passed as its vertical
            // distance from the target.
            float verticalArrowDistanceFromTarget = gemChestButton.transform.localPosition.y;
            GWButton tutorialTarget = gemChestButton;

            GWMenuSuperSystem.Inst.LaunchInteractionTutorialMenu(TutorialMenu.TutorialStep.GemChestsGoTo,
                ref tutorialTarget, arrowLocalPositionX, verticalArrowDistanceFromTarget, true);
        }
    }

    /// <summary>
    /// Scans owned key counts from the highest index down, treating each index as a RewardKeyType
    /// value, and returns the first type whose count is above zero. Index 0 is never checked, and
    /// GoldKeys is returned when none of the others is owned; for example, counts {3,0,2,0} give
    /// the type with value 2.
    /// </summary>
    public static RewardKeyType GetHighestKeyValue()
    {
        RewardKeyType highestKeyType = RewardKeyType.GoldKeys;

        int[] keyTypes = GWGameState.Inst.UserData.KeyTypes;

        for (int i = keyTypes.Length - 1; i > 0; i--)
        {
            if(keyTypes[i] > 0)
            {
                highestKeyType = (RewardKeyType)i;
                break;
            }
            
        }

        return highestKeyType;
    }

    // Button callbacks

    public void OpenShopGoldTab()
    {
        GWMenuSuperSystem.Inst.LaunchStore(GWShopData.Tabs.Gold);
    }

    public void OpenShopGemsTab()
    {
        GWMenuSuperSystem.Inst.LaunchStore(GWShopData.Tabs.Gems);
    }

    public void ShowGloryMessage()
    {
        MessageDialog.ShowMessage("[BUYGLORY1]",
            "[BUYGLORY2]",
            "[OK]");
    }

    public void ShowHelp()
    {
        // Opens the web view on the external link registered under the name chests.
        GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink("chests"), null);
    }

    /// <summary>
    /// A left stick click opens help and the event still goes on to the base handler; while input
    /// is blocked nothing is handled and false is returned.
    /// </summary>
    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
		if (!this.InputBlocked && controllerEvent.IsPressedEvent &&
			controllerEvent.Button == GameController.Buttons.LeftStickClick)
		{
			ShowHelp();
		}

		if (!this.InputBlocked)
		{
			return base.OnControllerEvent(controllerEvent);
		}
		return false;
    }

	/// The order of key types, excluding Grey keys which are assigned to the first chest and added to the Silver keys
	private static readonly RewardKeyType[] BASE_CHEST_DISPLAY_ORDER = new[] { RewardKeyType.GemKeys, RewardKeyType.GloryKeys, 
		RewardKeyType.GoldKeys, RewardKeyType.EventKeys, RewardKeyType.GuildKeys, RewardKeyType.VIPKeys };
}
