/*
 * Edits the guild shield's base, mask, frame and emblem parts and each part's colour, and previews
 * each choice in a scrolling row of buttons. Init snapshots the game state's eight shield values,
 * takes a large shield from the manager's pool and builds one unlock table per part type. It then
 * starts a coroutine that creates one preview button per slot of the largest part list and sets up
 * the part and colour selectors. Choosing a part tab refills the visible buttons, and pressing a
 * button or changing the colour writes into GuildData, redraws the large shield and refreshes
 * every preview. SaveRequired compares GuildData against the snapshot, and OnPop hands the pooled
 * shield back.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GuildAdminShieldTab : GuildAdminMenuTab
{
	public Transform GuildShieldHolder;
	
	public GameObject ShieldScrollListHolder;
	public GWButtonScrollingList ShieldScrollingList;
	
	public GWButtonListOptions PartsButton;
	
	public GWButtonListOptions ColorButton;
	public UISprite ColorButtonSelectedColor;
	
	public GuildShieldPreviewButton ShieldPreviewButtonPrefab;
	protected Shield GuildShield;
	protected GuildShieldPreviewButton[] ShieldPreviewButtons;
	/// <summary>
	/// Indexed first by ShieldType, then by position after sorting with GuildUnlockComparer;
	/// position need not equal the part Id, so button slots are mapped back to Ids through this
	/// table.
	/// </summary>
	protected GuildUnlocksData[][] ShieldUnlockData;

	private static Comparison<GuildUnlocksData> cxn;

	/// <summary>
	/// Snapshot taken from the game state's guild data in Init; each value stays -1 if there was
	/// none, and SaveRequired compares the current GuildData against these eight values.
	/// </summary>
	protected int ShieldOnPush = -1;
	protected int ShieldColorOnPush = -1;

	protected int ShieldMaskOnPush = -1;
	protected int ShieldMaskColorOnPush = -1;

	protected int ShieldFrameOnPush = -1;
	protected int ShieldFrameColorOnPush = -1;

	protected int ShieldEmblemOnPush = -1;
	protected int ShieldEmblemColorOnPush = -1;
	
	
	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);

		GuildData gd = GWGameState.Inst.GuildData;
		if (gd != null)
		{
			ShieldOnPush = gd.Shield;
			ShieldColorOnPush = gd.ShieldColor;

			ShieldMaskOnPush = gd.ShieldMask;
			ShieldMaskColorOnPush = gd.ShieldMaskColor;

			ShieldFrameOnPush = gd.ShieldFrame;
			ShieldFrameColorOnPush = gd.ShieldFrameColor;

			ShieldEmblemOnPush = gd.ShieldEmblem;
			ShieldEmblemColorOnPush = gd.ShieldEmblemColor;
		}

		if (GuildShield == null)
		{
			// The shield is taken from the manager's pool when none is held. OnPop
			// hands it back.
			GuildShield = GuildShieldMgr.Inst.GetGuildShieldFromStack(GuildShieldHolder);
		}

		// The large shield is drawn from the same guild data that was snapshotted above.
		GuildShield.Init(gd);
		
		// Order matters here: InitScrollList reads ShieldUnlockData, so the tables are built
		// first. Unity runs a started coroutine synchronously up to its first yield, so
		// ShieldPreviewButtons is already filled when InitButtons runs.
		InitStorageData();
		GWGameState.Inst.StartCoroutine(InitScrollList());
		InitButtons();
	}
	
	protected void InitStorageData()
	{
		// There is one row per ShieldType value below Count, and each row gets exactly one entry
		// for every Id from 0 to that part's available count minus one.
		ShieldUnlockData = new GuildUnlocksData[(int)GuildShieldMgr.ShieldType.Count][];

		GuildShieldMgr gsMgr = GuildShieldMgr.Inst;
		for (int i = 0; i < ShieldUnlockData.Length; i++)
		{
			GuildShieldMgr.ShieldType shieldType = (GuildShieldMgr.ShieldType)i;

			int totalAvailable = 0;
			switch (shieldType)
			{
				case GuildShieldMgr.ShieldType.Base:
					totalAvailable = gsMgr.ShieldsAvailable;
					break;
				case GuildShieldMgr.ShieldType.Mask:
					totalAvailable = gsMgr.MasksAvailable;
					break;
				case GuildShieldMgr.ShieldType.Frame:
					totalAvailable = gsMgr.FramesAvailable;
					break;
				case GuildShieldMgr.ShieldType.Emblem:
					totalAvailable = gsMgr.EmblemsAvailable;
					break;
			}

			// Stored entries are matched by Id; null entries are skipped, and stored Ids at or
			// beyond the available count are never picked up.
			GuildUnlocksData[] initList = GuildData.GetUnlockDataForShieldPart(shieldType);
			bool hasInitList = (initList != null);

			List<GuildUnlocksData> unlockedItems = new List<GuildUnlocksData>(totalAvailable);
			for (int j = 0; j < totalAvailable; j++)
			{
				GuildUnlocksData unlockData = null;
				if (initList != null)
				{
					for (int k = 0; k < initList.Length; k++)
					{
						if (initList[k] == null)
							continue;
						
						if (initList[k].Id == j)
						{
							unlockData = initList[k];
							break;
						}
					}
				}

				// An Id with no stored entry is created locked when a stored list exists, and
				// unlocked when there is none. For example, with 3 frames available and stored
				// entries for Ids 0 and 2, Id 1 is created locked, while a null list makes all
				// three unlocked.
				if (unlockData == null)
				{
					unlockData = new GuildUnlocksData()
					             {
						             Id = j,
						             Unlocked = (hasInitList == false),
						             TargetProgress = -1
					             };
				}

				// The cheat switch forces every part unlocked, and stored entries are changed in
				// place.
				if (GoWApplication.CHEATS && GWGameState.IgnoreGuildUnlockDataStatus)
				{
					unlockData.Unlocked = true;
				}
	
				unlockedItems.Add(unlockData);
			}
			
			// Sorting reorders the entries, so from here on an array position no longer has to
			// match the Id.
			unlockedItems.Sort(GuildUnlocksData.GuildUnlockComparer);
			ShieldUnlockData[i] = unlockedItems.ToArray();
		}
	}

	protected IEnumerator InitScrollList()
	{
		GuildShieldMgr gsMgr = GuildShieldMgr.Inst;
		// The pool size is the largest of the four available counts; the loop also takes in any
		// unlock row that is longer.
		int maxShieldItems = Mathf.Max(gsMgr.EmblemsAvailable, gsMgr.FramesAvailable, gsMgr.MasksAvailable, gsMgr.ShieldsAvailable);
		for (int i = 0; i < ShieldUnlockData.Length; i++)
		{
			int unlockLength = ShieldUnlockData[i].Length;
			if (maxShieldItems < unlockLength)
			{
				maxShieldItems = unlockLength;
			}
		}
		
		
		List<Coroutine> runningCoroutines = new List<Coroutine>(maxShieldItems);
		ShieldPreviewButtons = new GuildShieldPreviewButton[maxShieldItems];
		GameObject buttonHolderObject = this.ShieldScrollingList.ItemSizer.gameObject;
		UIDragScrollView dragScrollView = this.ShieldScrollingList.GetComponent<UIDragScrollView>();

		for (int i = 0; i < ShieldPreviewButtons.Length; i++)
		{
			// Each button is created under the list's item sizer and started with its slot index
			// and ShieldButtonPressed as its callback. Its Init returns a coroutine, which is
			// collected so this coroutine can wait for all of them.
			GuildShieldPreviewButton opponentButton = buttonHolderObject.InstantiateChild<GuildShieldPreviewButton>(this.ShieldPreviewButtonPrefab);
			opponentButton.Init(Menu);
			runningCoroutines.Add(opponentButton.Init(i, GuildData, GuildData.BackdropNameSafe, ShieldButtonPressed));
			opponentButton.ParentDragScrollView = dragScrollView;

			this.ShieldScrollingList.AddNewEntry(opponentButton);
			
			// Every button gets the same d-pad links to the parts and colour selectors;
			// OnShieldPartsChanged relinks the selected button later.
			HelperFunctions.LinkControllerButtons(opponentButton, PartsButton, GameController.Buttons.DPadDown);
			HelperFunctions.LinkControllerButtons(opponentButton, ColorButton, GameController.Buttons.DPadUp);
			ShieldPreviewButtons[i] = opponentButton;
		}

		// Waits on each button's coroutine in turn, so this coroutine ends only after every button
		// has finished initialising.
		for (int i = 0; i < runningCoroutines.Count; i++)
		{
			yield return runningCoroutines[i];
		}
		
		yield break;
	}

	protected void InitButtons()
	{
		// The parts selector opens on the Frame tab. Part label keys come from the enum names, for
		// example "[SHIELD_FRAME]".
		int defaultPartId = (int)GuildShieldMgr.ShieldType.Frame;
		GuildShieldMgr.ShieldType defaultPart = (GuildShieldMgr.ShieldType)defaultPartId;
		
		int totalParts = (int)GuildShieldMgr.ShieldType.Count;
		List<string> partButtonList = new List<string>(totalParts);
		for (int i = 0; i < totalParts; i++)
		{
			GuildShieldMgr.ShieldType part = (GuildShieldMgr.ShieldType)i;
			partButtonList.Add(string.Format("[SHIELD_{0}]", part.ToString().ToUpperInvariant()));
		}
		this.PartsButton.Init(Menu);
		this.PartsButton.Init(partButtonList, defaultPartId);
		EventDelegate.Add(this.PartsButton.OnValueChanged, OnShieldPartsChanged);
		// The first fill of the list for the default tab runs at the end of the frame; the handler
		// does nothing while ShieldPreviewButtons is null.
		HelperFunctions.DoActionAtEndOfFrame(OnShieldPartsChanged);
		
		int totalColors = GuildShieldMgr.Inst.ColorsAvailable;
		List<string> colorList = new List<string>(totalColors);
		for (int i = 0; i < totalColors; i++)
		{
			// There is one option per available colour, keyed "[SHIELD_RIM_0]", "[SHIELD_RIM_1]"
			// and so on.
			colorList.Add(string.Format("[SHIELD_RIM_{0}]", i.ToString()));
		}
		int defaultColorIndex = 0;
		// The default part is fixed to Frame, so the colour selector opens on the frame colour
		// read in Init, which is -1 if there was no guild data.
		switch (defaultPart)
		{
			case GuildShieldMgr.ShieldType.Base:
				defaultColorIndex = ShieldColorOnPush;
				break;
			case GuildShieldMgr.ShieldType.Mask:
				defaultColorIndex = ShieldMaskColorOnPush;
				break;
			case GuildShieldMgr.ShieldType.Frame:
				defaultColorIndex = ShieldFrameColorOnPush;
				break;
			case GuildShieldMgr.ShieldType.Emblem:
				defaultColorIndex = ShieldEmblemColorOnPush;
				break;
		}
		this.ColorButton.Init(Menu);
		this.ColorButton.Init(colorList, defaultColorIndex);
		EventDelegate.Add(this.ColorButton.OnValueChanged, OnColorPartsChanged);

		SetColorButtonColor();
	}

	/// <summary>
	/// Re-renders every active preview button. For the current tab, each button's own Id replaces
	/// that part's index, and all other arguments, -1 by default, are passed through unchanged. A
	/// button is marked selected when its Id equals the guild's current part for the tab, and the
	/// colour selector is then disabled if IsValidColorForPart rejects that part.
	/// </summary>
	protected void UpdateAllShields(int shieldIndex = -1, int maskIndex = -1, int frameIndex = -1, int emblemIndex = -1,
		int shieldColorIndex = -1, int maskColorIndex = -1, int frameColorIndex = -1, int emblemColorIndex = -1)
	{
		if (ShieldPreviewButtons == null)
		{
			return;
		}
		
		int currSelectedTabId = this.PartsButton.CurrentIndex;
		GuildShieldMgr.ShieldType shieldType = (GuildShieldMgr.ShieldType)currSelectedTabId;
		
		int partId = -1;
		switch(shieldType)
		{
			case GuildShieldMgr.ShieldType.Base:
				partId = GuildData.Shield;
				break;
			case GuildShieldMgr.ShieldType.Mask:
				partId = GuildData.ShieldMask;
				break;
			case GuildShieldMgr.ShieldType.Frame:
				partId = GuildData.ShieldFrame;
				break;
			case GuildShieldMgr.ShieldType.Emblem:
				partId = GuildData.ShieldEmblem;
				break;
		}
		
		GuildUnlocksData[] unlockDataList = ShieldUnlockData[currSelectedTabId];
		for (int i = 0; i < ShieldPreviewButtons.Length; i++)
		{
			// Buttons hidden by OnShieldPartsChanged lie past the tab's unlock list and are
			// skipped.
			if (ShieldPreviewButtons[i].gameObject.activeSelf == false)
				continue;

			int id = unlockDataList[i].Id;
			switch(shieldType)
			{
				case GuildShieldMgr.ShieldType.Base:
					shieldIndex = id;
					break;
				case GuildShieldMgr.ShieldType.Mask:
					maskIndex = id;
					break;
				case GuildShieldMgr.ShieldType.Frame:
					frameIndex = id;
					break;
				case GuildShieldMgr.ShieldType.Emblem:
					emblemIndex = id;
					break;
			}
			
			this.ShieldPreviewButtons[i].UpdateGuildShield(null, null, id == partId, shieldIndex, maskIndex, 
				frameIndex, emblemIndex, shieldColorIndex, maskColorIndex, frameColorIndex, emblemColorIndex);
		}

		this.ColorButton.Disabled = (GuildShieldMgr.Inst.IsValidColorForPart(partId, shieldType) == false);
	}

	/// <summary>
	/// Refills the list for the newly chosen part tab. Each visible button previews the guild's
	/// current shield with only this tab's part swapped for the button's Id, and shows an icon key
	/// built from the type and Id, for example "[SHIELD_MASK_4]" for mask Id 4. Buttons past the
	/// tab's unlock list are hidden.
	/// </summary>
	protected void OnShieldPartsChanged()
	{
		if (ShieldPreviewButtons == null)
		{
			return;
		}
		
		int currSelectedTabId = this.PartsButton.CurrentIndex;
		GuildShieldMgr.ShieldType shieldType = (GuildShieldMgr.ShieldType)currSelectedTabId;
		string typeString = shieldType.ToString().ToUpperInvariant();
		
		int shieldIndex = this.GuildData.Shield;
		int maskIndex = this.GuildData.ShieldMask;
		int frameIndex = this.GuildData.ShieldFrame;
		int emblemIndex = this.GuildData.ShieldEmblem;
		
		int shieldColorIndex = this.GuildData.ShieldColor;
		int maskColorIndex = this.GuildData.ShieldMaskColor;
		int frameColorIndex = this.GuildData.ShieldFrameColor;
		int emblemColorIndex = this.GuildData.ShieldEmblemColor;
		GuildUnlocksData[] unlockDataList = ShieldUnlockData[currSelectedTabId];
		
		int numPlayerShields = unlockDataList.Length;

		int selectedId = 0;
		int selectedColorIndex = 0;
		switch(shieldType)
		{
			case GuildShieldMgr.ShieldType.Base:
				selectedId = this.GuildData.Shield;
				selectedColorIndex = this.GuildData.ShieldColor;
				break;
			case GuildShieldMgr.ShieldType.Mask:
				selectedId = this.GuildData.ShieldMask;
				selectedColorIndex = this.GuildData.ShieldMaskColor;
				break;
			case GuildShieldMgr.ShieldType.Frame:
				selectedId = this.GuildData.ShieldFrame;
				selectedColorIndex = this.GuildData.ShieldFrameColor;
				break;
			case GuildShieldMgr.ShieldType.Emblem:
				selectedId = this.GuildData.ShieldEmblem;
				selectedColorIndex = this.GuildData.ShieldEmblemColor;
				break;
		}
		
		// Records whether any visible button holds the guild's current part, which decides below
		// which button gets the d-pad links.
		bool isButtonScrolling = false;
		int availableButtons = 0;
		for (int i = 0; i < ShieldPreviewButtons.Length; i++)
		{
			if (i >= numPlayerShields)
			{
				ShieldPreviewButtons[i].gameObject.SetActive(false);
				continue;
			}
			
			int id = unlockDataList[i].Id;
			bool isSelectedButton = false;
			
			string iconSpriteName = string.Format("[SHIELD_{0}_{1}]", typeString, id.ToString());
			
			switch(shieldType)
			{
				case GuildShieldMgr.ShieldType.Base:
					shieldIndex = id;
					isSelectedButton = (this.GuildData.Shield == id);
					break;
				case GuildShieldMgr.ShieldType.Mask:
					maskIndex = id;
					isSelectedButton = (this.GuildData.ShieldMask == id);
					break;
				case GuildShieldMgr.ShieldType.Frame:
					frameIndex = id;
					isSelectedButton = (this.GuildData.ShieldFrame == id);
					break;
				case GuildShieldMgr.ShieldType.Emblem:
					emblemIndex = id;
					isSelectedButton = (this.GuildData.ShieldEmblem == id);
					break;
			}
			
			ShieldPreviewButtons[i].gameObject.SetActive(true);
			ShieldPreviewButtons[i].UpdateGuildShield(unlockDataList[i], iconSpriteName, isSelectedButton, shieldIndex, maskIndex, frameIndex, emblemIndex,
				shieldColorIndex, maskColorIndex, frameColorIndex, emblemColorIndex);
			
			if (isSelectedButton)
			{
				HelperFunctions.LinkControllerButtons(ShieldPreviewButtons[i], PartsButton, GameController.Buttons.DPadDown);
				HelperFunctions.LinkControllerButtons(ShieldPreviewButtons[i], ColorButton, GameController.Buttons.DPadUp);
				isButtonScrolling = true;
			}

			availableButtons++;
		}

		// With one button or none, the list is hidden and the two selectors are linked to each
		// other for both d-pad directions, so d-pad movement bypasses the list.
		if (availableButtons <= 1)
		{
			ShieldScrollListHolder.SetActive(false);
			
			HelperFunctions.LinkControllerButtons(PartsButton, ColorButton, GameController.Buttons.DPadDown);
			HelperFunctions.LinkControllerButtons(PartsButton, ColorButton, GameController.Buttons.DPadUp);
		}
		else
		{
			ShieldScrollListHolder.SetActive(true);
			
			// If no visible button matches the current part, the first button takes the links
			// instead.
			if (isButtonScrolling == false)
			{
				HelperFunctions.LinkControllerButtons(ShieldPreviewButtons[0], PartsButton, GameController.Buttons.DPadDown);
				HelperFunctions.LinkControllerButtons(ShieldPreviewButtons[0], ColorButton, GameController.Buttons.DPadUp);
			}
		}
		
		// Scrolls to the guild's current part and sets the colour selector's display to that
		// part's colour.
		this.ShieldScrollingList.ItemSizer.ForceRefresh();
		this.ShieldScrollingList.SetShownEntryIndex(selectedId);
		this.ShieldScrollingList.HookUpAllActiveEntries(true);
		ShowSelectedItemOnScreen(selectedId);
		ColorButton.SetOptionDisplay(selectedColorIndex);
		
		// A final pass with all -1 arguments, which also updates whether the colour selector is
		// enabled for the current part.
		UpdateAllShields();
	}
	
	/// <summary>
	/// Writes the colour selector's index into GuildData for the current tab's part and redraws the
	/// large shield and the swatch. It then refreshes the previews, passing only that part's colour
	/// and leaving the other colour arguments at -1.
	/// </summary>
	protected void OnColorPartsChanged()
	{
		int currSelectedTabId = this.PartsButton.CurrentIndex;
		GuildShieldMgr.ShieldType shieldType = (GuildShieldMgr.ShieldType)currSelectedTabId;
		
		int partColorIndex = this.ColorButton.CurrentIndex;

		// passed into update all shields
		int shieldColor = -1;
		int maskColor = -1;
		int frameColor = -1;
		int emblemColor = -1;
		
		switch(shieldType)
		{
			case GuildShieldMgr.ShieldType.Base:
				this.GuildData.ShieldColor = partColorIndex;
				shieldColor = partColorIndex;
				break;
			case GuildShieldMgr.ShieldType.Mask:
				this.GuildData.ShieldMaskColor = partColorIndex;
				maskColor = partColorIndex;
				break;
			case GuildShieldMgr.ShieldType.Frame:
				this.GuildData.ShieldFrameColor = partColorIndex;
				frameColor = partColorIndex;
				break;
			case GuildShieldMgr.ShieldType.Emblem:
				this.GuildData.ShieldEmblemColor = partColorIndex;
				emblemColor = partColorIndex;
				break;
		}
		
		GuildShield.Init(this.GuildData);
		SetColorButtonColor();
		UpdateAllShields(-1, -1, -1, -1, shieldColor, maskColor, frameColor, emblemColor);
	}

	/// <summary>
	/// Shows the chosen colour on the swatch sprite. An index outside the part's colour array falls
	/// back to the first colour, so with eight colours both -1 and 8 give colour 0. Nothing changes
	/// when the manager or the colour array is missing.
	/// </summary>
	protected void SetColorButtonColor()
	{
		int currSelectedTabId = this.PartsButton.CurrentIndex;
		GuildShieldMgr.ShieldType shieldType = (GuildShieldMgr.ShieldType)currSelectedTabId;
		
		if (GuildShieldMgr.Inst == null)
			return;
		
		// catch to account for no data
		Color[] colorArray = GuildShieldMgr.Inst.GetColorArrayForPart(shieldType);
		if (colorArray == null)
			return;

		int index = this.ColorButton.CurrentIndex;
		if (index < 0 || index >= colorArray.Length)
		{
			index = 0;
		}

		this.ColorButtonSelectedColor.color = colorArray[index];
	}
	
	/// <summary>
	/// Maps the pressed button's slot to a part Id through the sorted unlock row for the current
	/// tab, stores that Id in GuildData, then redraws the large shield and refreshes the previews'
	/// selected states.
	/// </summary>
	public void ShieldButtonPressed(int buttonIndex)
	{
		int currSelectedTabId = this.PartsButton.CurrentIndex;
		GuildShieldMgr.ShieldType shieldType = (GuildShieldMgr.ShieldType)currSelectedTabId;
		int partId = GetPartIdFromIndex(shieldType, buttonIndex);
		
		switch(shieldType)
		{
			case GuildShieldMgr.ShieldType.Base:
				GuildData.Shield = partId;
				break;
			case GuildShieldMgr.ShieldType.Mask:
				GuildData.ShieldMask = partId;
				break;
			case GuildShieldMgr.ShieldType.Frame:
				GuildData.ShieldFrame = partId;
				break;
			case GuildShieldMgr.ShieldType.Emblem:
				GuildData.ShieldEmblem = partId;
				break;
		}
		
		GuildShield.Init(this.GuildData);
		UpdateAllShields();
	}

	/// <summary>
	/// Falls back to the index itself when no unlock entry exists, so slot N is treated as Id N.
	/// </summary>
	public int GetPartIdFromIndex(GuildShieldMgr.ShieldType type, int index)
	{
		GuildUnlocksData retVal = GetUnlockForShield(type, index);
		return (retVal != null) ? retVal.Id : index;
	}

	protected GuildUnlocksData GetUnlockForShield(GuildShieldMgr.ShieldType type, int index)
	{
		return GetUnlockForShield((int) type, index);
	}
	
	/// <summary>
	/// Returns null, instead of throwing, for a missing table or row or for any index outside its
	/// bounds.
	/// </summary>
	protected GuildUnlocksData GetUnlockForShield(int typeIndex, int index)
	{
		if (ShieldUnlockData == null || typeIndex < 0 || typeIndex >= ShieldUnlockData.Length)
		{
			return null;
		}
		
		GuildUnlocksData[] sUnlockData = ShieldUnlockData[typeIndex];
		if (sUnlockData == null || index < 0 || index >= sUnlockData.Length)
		{
			return null;
		}

		return sUnlockData[index];
	}

	/// <summary>
	/// True when any of the eight shield values in GuildData differs from the snapshot taken in
	/// Init; false when there is no guild data.
	/// </summary>
	public override bool SaveRequired()
	{
		if (GuildData == null)
		{
			return false;
		}

		return (ShieldOnPush != GuildData.Shield || ShieldColorOnPush != GuildData.ShieldColor ||
		        ShieldMaskOnPush != GuildData.ShieldMask || ShieldMaskColorOnPush != GuildData.ShieldMaskColor ||
		        ShieldFrameOnPush != GuildData.ShieldFrame || ShieldFrameColorOnPush != GuildData.ShieldFrameColor ||
		        ShieldEmblemOnPush != GuildData.ShieldEmblem || ShieldEmblemColorOnPush != GuildData.ShieldEmblemColor);
	}

	public override void Activate()
	{
		base.Activate();
		// Scrolls the list back to the guild's current part for the open tab each time this tab is
		// activated.
		ShowSelectedItemOnScreen();
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		// Before the base handles a d-pad up or down press, the focused preview button, if there
		// is one, gets the same links to the parts and colour selectors that OnShieldPartsChanged
		// gives the selected button.
		if (controllerEvent.Button == GameController.Buttons.DPadUp ||
		    controllerEvent.Button == GameController.Buttons.DPadDown)
		{
			GuildShieldPreviewButton activeShieldButton = Menu.SelectedElement as GuildShieldPreviewButton;
			if (activeShieldButton != null)
			{
				HelperFunctions.LinkControllerButtons(activeShieldButton, PartsButton, GameController.Buttons.DPadDown);
				HelperFunctions.LinkControllerButtons(activeShieldButton, ColorButton, GameController.Buttons.DPadUp);
			}
		}
		
		return base.OnControllerEvent(controllerEvent);
	}

	/// <summary>
	/// This redraw and the step helpers below work on the game state's guild data, not on this
	/// tab's GuildData.
	/// </summary>
	protected void UpdateShieldLook()
	{
		this.GuildShield.Init(GWGameState.Inst.GuildData);
	}
	
	public void IncrementShield() { UpdateShield(1); }
	public void DecrementShield() { UpdateShield(-1); }
	public void UpdateShield(int dif)
	{
		GuildData gd = GWGameState.Inst.GuildData;
		int maxShields = GuildShieldMgr.Inst.ShieldsAvailable;
		// Adding the count before the modulo keeps the result in range for a step of -1, because
		// C#'s % keeps the sign of the left operand. With 5 shields, stepping back from 0 gives (5
		// + 0 - 1) % 5 = 4, and stepping forward from 4 gives (5 + 4 + 1) % 5 = 0.
		gd.Shield = (maxShields + gd.Shield + dif) % maxShields;
		
		UpdateShieldLook();
	}

	public void IncrementShieldColor() { UpdateShieldColor(1); }
	public void DecrementShieldColor() { UpdateShieldColor(-1); }
	public void UpdateShieldColor(int dif)
	{
		GuildData gd = GWGameState.Inst.GuildData;
		int maxColor = GuildShieldMgr.Inst.ColorsAvailable;
		// Uses the same wrap-around as UpdateShield, over the single colour count that all parts
		// share.
		gd.ShieldColor = (maxColor + gd.ShieldColor + dif) % maxColor;
		
		UpdateShieldLook();
	}
	
	public void IncrementMask() { UpdateMask(1); }
	public void DecrementMask() { UpdateMask(-1); }
	public void UpdateMask(int dif)
	{
		GuildData gd = GWGameState.Inst.GuildData;
		int maxMask = GuildShieldMgr.Inst.MasksAvailable;
		gd.ShieldMask = (maxMask + gd.ShieldMask + dif) % maxMask;
		
		UpdateShieldLook();
	}

	public void IncrementMaskColor() { UpdateMaskColor (1); }
	public void DecrementMaskColor() { UpdateMaskColor (-1); }
	public void UpdateMaskColor (int dif)
	{
		GuildData gd = GWGameState.Inst.GuildData;
		int maxColor = GuildShieldMgr.Inst.ColorsAvailable;
		gd.ShieldMaskColor = (maxColor + gd.ShieldMaskColor + dif) % maxColor;
		
		UpdateShieldLook();
	}

	public void IncrementFrame() { UpdateFrame(1); }
	public void DecrementFrame() { UpdateFrame(-1); }
	public void UpdateFrame (int dif)
	{
		GuildData gd = GWGameState.Inst.GuildData;
		int maxFrame = GuildShieldMgr.Inst.FramesAvailable;
		gd.ShieldFrame = (maxFrame + gd.ShieldFrame + dif) % maxFrame;
		
		UpdateShieldLook();
	}

	public void IncrementFrameColor() { UpdateFrameColor (1); }
	public void DecrementFrameColor() { UpdateFrameColor (-1); }
	public void UpdateFrameColor (int dif)
	{
		GuildData gd = GWGameState.Inst.GuildData;
		int maxColor = GuildShieldMgr.Inst.ColorsAvailable;
		gd.ShieldFrameColor = (maxColor + gd.ShieldFrameColor + dif) % maxColor;
		
		UpdateShieldLook();
	}

	public void IncrementEmblem() { UpdateEmblem(1); }
	public void DecrementEmblem() { UpdateEmblem(-1); }
	public void UpdateEmblem (int dif)
	{
		GuildData gd = GWGameState.Inst.GuildData;
		int maxEmblem = GuildShieldMgr.Inst.EmblemsAvailable;
		gd.ShieldEmblem = (maxEmblem + gd.ShieldEmblem + dif) % maxEmblem;
		
		UpdateShieldLook();
	}

	public void IncrementEmblemColor() { UpdateEmblemColor (1); }
	public void DecrementEmblemColor() { UpdateEmblemColor (-1); }
	public void UpdateEmblemColor (int dif)
	{
		GuildData gd = GWGameState.Inst.GuildData;
		int maxColor = GuildShieldMgr.Inst.ColorsAvailable;
		gd.ShieldEmblemColor = (maxColor + gd.ShieldEmblemColor + dif) % maxColor;
		
		UpdateShieldLook();
	}

	/// <summary>
	/// With no element given, this uses the guild's current part Id for the open tab. The list is
	/// then focused one entry earlier, clamped at 0, so 3 focuses entry 2 and 0 stays 0.
	/// </summary>
	public void ShowSelectedItemOnScreen(int selectedListElement = -1)
	{
		if (selectedListElement < 0)
		{
			int shieldTabId = this.PartsButton.CurrentIndex;
			GuildShieldMgr.ShieldType shieldType = (GuildShieldMgr.ShieldType)shieldTabId;
			selectedListElement = 0;

			switch (shieldType)
			{
				case GuildShieldMgr.ShieldType.Base:
					selectedListElement = GuildData.Shield;
					break;
				case GuildShieldMgr.ShieldType.Mask:
					selectedListElement = GuildData.ShieldMask;
					break;
				case GuildShieldMgr.ShieldType.Frame:
					selectedListElement = GuildData.ShieldFrame;
					break;
				case GuildShieldMgr.ShieldType.Emblem:
					selectedListElement = GuildData.ShieldEmblem;
					break;
			}
		}

		GWGameState.Inst.StartCoroutine(ForceFocusOnIndexAsync(Mathf.Max(selectedListElement - 1, 0)));
	}
	
	/// <summary>
	/// Returns the large shield to the pool and clears the field, so a later Init takes a fresh
	/// one, then calls OnCloseMenu on each preview button that still exists.
	/// </summary>
	public override void OnPop()
	{
		base.OnPop();

		if (GuildShield != null)
		{
			GuildShieldMgr.ReturnShieldToPool(GuildShield);
			GuildShield = null;
		}

		if (ShieldPreviewButtons != null)
		{
			for (int i = 0; i < ShieldPreviewButtons.Length; i++)
			{
				if (ShieldPreviewButtons[i] == null)
					continue;
				
				ShieldPreviewButtons[i].OnCloseMenu();
			}
		}
	}
	
	/// <summary>
	/// Repeats for frameRepeats frames, five by default. Each time it asks the list to show the
	/// entry only while the scroll view reports it should move, then waits for the end of the
	/// frame.
	/// </summary>
	IEnumerator ForceFocusOnIndexAsync(int focusIndex = 0, int frameRepeats = 5)
	{
		for (int i = 0; i < frameRepeats; i++)
		{
			if (ShieldScrollingList.ScrollView.shouldMove)
			{
				ShieldScrollingList.ShowEntry(focusIndex);
			}

			yield return HelperFunctions.waitForEndOfFrame;
		}
	}
}
