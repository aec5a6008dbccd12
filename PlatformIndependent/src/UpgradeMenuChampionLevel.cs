/*
 * Runs the champion talent board: 7 level rows by 3 talent trees, where the player picks one trait
 * per row for the rows their champion level unlocks. InitializeChampionMenu loads the class
 * progress, builds the rows and records the selections at the end of the first frame. Hovering or
 * selecting a trait fills the side panel, including how many levels remain before that row
 * unlocks. Closing compares the current selections with that record and, only if they differ,
 * sends "set_champion_traits" to the server under a connecting menu while input is blocked, then
 * closes.
 */
using System;
using System.Collections;
using UnityEngine;


public class UpgradeMenuChampionLevel : GWMenu
{
	private const string BACKGROUND_FILE_BASE = "AlchemyLab";

	public GWButtonScrollingList ScrollingList;
	public UIDragScrollView ParentDragScrollView;
	public UpgradeMenuChampionLevelButton ChampionLevelButtonPrefab;
	public UIWidget BackgroundImageAreaWidget;

	private UpgradeMenuChampionLevelButton[] TalentTreeButtons;
	public UILabel[] TalentTreeHeadings;

	// Right side panel
	public UILabel SidePanelTraitName;
	public UILabel SidePanelTraitDesc;
	public UILabel SidePanelTreeName;
	public UILabel SidePanelTreeLevel;
	public UILabel SidePanelLockedDescription;
	public UISprite SidePanelTreeIcon;
	public UITexture SidePanelBackground;
	public UIWidget SidePanelBackgroundDisplayArea;
	
	/// <summary>
	/// When this stays null, InitializeChampionMenu builds no buttons.
	/// </summary>
	[HideInInspector]
	private HeroClassProgress SelectedClassProgress;
	private string ClassCode;
	private int NumSelectableTraits;
	/// <summary>
	/// Per-row selections recorded just after opening, compared by SaveRequired.
	/// </summary>
	private int[] TreeSelectionsOnOpen;

	// input and value updating  blocked while we're committing the change onto our troop.
	private bool BlockInput;
	/// <summary>
	/// Per-row selection as a 1-based trait index, where 0 means none. It is replaced by the
	/// progress array on open.
	/// </summary>
	private int[] CurrentTraitSelections = new int[7];

	public override bool InputBlocked { get { return BlockInput || base.InputBlocked; } }

	public void InitializeChampionMenu(string sClassCode)
	{
		ClassCode = sClassCode;
		// The progress lookup uses the lowercased code, while the hero class lookups later use
		// ClassCode as given.
		SelectedClassProgress = GWGameState.Inst.UserData.GetClassProgress(ClassCode.ToLower());
		if (SelectedClassProgress == null)
		{
			Debug.LogError("Cannot get progress for class code " + sClassCode + ". Screen cannot abe set up.");
		}
		else
		{
			NumSelectableTraits = HeroClassProgress.GetNumTraitsForChampionLevel(SelectedClassProgress.ChampionLevel);
			CurrentTraitSelections = SelectedClassProgress.ChampionTraits;

			CreateLevelButtons();
			SelectedElement = InitialSelectedElement;

			// Recorded at the end of the frame. Until then TreeSelectionsOnOpen is null, so
			// SaveRequired reports that a save is needed.
			HelperFunctions.DoActionAtEndOfFrame(delegate { TreeSelectionsOnOpen = GetTraitSelectionIndices(); });
		}
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		// While a save is running, every controller event is swallowed.
		if (InputBlocked)
		{
			return true;
		}

		if (controllerEvent.IsBackButton)
		{
			CloseMenu();
			return true;
		}

		return base.OnControllerEvent(controllerEvent);
	}

	public override void CloseMenu()
	{
		// Runs on GWGameState.Inst, not on this menu. base.CloseMenu is called only after any save
		// finishes.
		GWGameState.Inst.StartCoroutine(SaveAndCloseMenu());
	}

	protected IEnumerator SaveAndCloseMenu()
	{
		if (SaveRequired())
		{
			yield return SaveTraits();
		}
		base.CloseMenu();
	}

	protected bool SaveRequired()
	{
		int[] newSelectedTraits = GetTraitSelectionIndices();
		// GetTraitSelectionIndices always returns 7 entries, so in practice this branch is taken
		// only when the record on open hasn't been made yet.
		if (TreeSelectionsOnOpen == null || newSelectedTraits == null ||
			TreeSelectionsOnOpen.Length != newSelectedTraits.Length)
		{
			return true;
		}

		// Example: opened as [1,0,0,0,0,0,0] and now [3,0,0,0,0,0,0]. Row 0 differs, so a save is
		// needed.
		for (int i = 0; i < newSelectedTraits.Length; ++i)
		{
			if (newSelectedTraits[i] != TreeSelectionsOnOpen[i])
			{
				return true;
			}
		}

		return false;
	}

	private Coroutine SaveTraits()
	{
		Coroutine coroutine = GWGameState.Inst.StartCoroutine(SaveTraitSelections());
		return GWMenuSuperSystem.Inst.DoWithConnectingMenu(coroutine, "[UPDATING_TALENT_TREE_SELECTIONS]");
	}

	private IEnumerator SaveTraitSelections()
	{
		// Makes InputBlocked true until the server replies.
		BlockInput = true;

		System.Collections.Generic.Dictionary<string, object> classArgs = new System.Collections.Generic.Dictionary<string, object>();
		classArgs.Add("ClassCode", ClassCode);
		classArgs.Add("TraitSelections", GetTraitSelectionIndices());
		yield return GWSimpleLoader.LoadAction("set_champion_traits", classArgs);

		BlockInput = false;
	}

	private int[] GetTraitSelectionIndices()
	{
		// Rows at or beyond NumSelectableTraits stay 0. With NumSelectableTraits 2, where row 0
		// has its second trait toggled and row 1 has none, the result is [2,0,0,0,0,0,0].
		int[] traitSelectedIndexes = new int[7];
		for (int traitButtonIdx = 0; traitButtonIdx < NumSelectableTraits; ++traitButtonIdx)
		{
			UpgradeMenuChampionLevelButton talentButton = (traitButtonIdx < TalentTreeButtons.Length) ? TalentTreeButtons[traitButtonIdx] : null;
			if (talentButton)
			{
				traitSelectedIndexes[traitButtonIdx] = talentButton.GetSelectedTraitIndex();
			}
		}

		return traitSelectedIndexes;
	}

	private void CreateLevelButtons()
	{
		if (SelectedClassProgress == null)
		{
			Debug.LogError("No Class progress found for our user. We should not have been allowed in this menu");
			return;
		}

		int maxTraitCount = 7;
		int numTrees = 3;

		// Indexed [tree, row] and passed to LinkGamepadNavigationForButtonGrid for gamepad
		// movement.
		GWMenuChild[ , ] navigation = new GWMenuChild[numTrees, maxTraitCount];

		if (TalentTreeButtons == null)
		{
			TalentTreeButtons = new UpgradeMenuChampionLevelButton[maxTraitCount];
		}

		UpgradeMenuChampionLevelButton newButton;
		for (int traitIdx = 0; traitIdx < maxTraitCount; ++traitIdx)
		{
			newButton = Instantiate(ChampionLevelButtonPrefab);
			ScrollingList.AddNewEntry(newButton, false, true, true);
			newButton.Init(this);
			newButton.ParentDragScrollView = ParentDragScrollView;
			TalentTreeButtons[traitIdx] = newButton;

			string[] traitsForLevel = new string[numTrees];
			string[] talentTreesForLevel = new string[numTrees];
			for (int circleIdx = 0; circleIdx < numTrees; ++circleIdx)
			{
				string treeName = GWGameState.Inst.WorldData.GetHeroClass(ClassCode).TalentTrees[circleIdx];
				TalentTree tree = GWGameState.Inst.WorldData.GetTalentTree(treeName);
				// Row traitIdx takes the traitIdx-th trait of each of the class's three trees.
				traitsForLevel[circleIdx] = tree.Traits[traitIdx];
				talentTreesForLevel[circleIdx] = treeName;
			}

			// This milestone level is shown on the row and in the side panel when one of its
			// traits is hovered.
			int traitLevel = HeroClassProgress.GetChampionMilestoneLevelForIndex(traitIdx);
			newButton.SetData(traitsForLevel, talentTreesForLevel, traitLevel, CurrentTraitSelections[traitIdx], delegate(string traitName, string treeName)
			{
				UpdateSidePanel(traitName, treeName, traitLevel);
			});
			// Rows past the unlocked count are disabled. The row's Disabled setter also clears
			// CanActivate on its trait buttons.
			newButton.Disabled = traitIdx >= NumSelectableTraits;

			for (int groupIdx = 0; groupIdx < numTrees; ++groupIdx)
			{
				GWButtonDraggable buttonToAdd = newButton.GetTraitButton(groupIdx);
				navigation[groupIdx, traitIdx] = buttonToAdd;
			}
		}

		if (ScrollingList.ItemSizer != null)
		{
			ScrollingList.ItemSizer.ForceRefresh();
		}
		InitialSelectedElement = (TalentTreeButtons.Length > 0) ? TalentTreeButtons[0].GetTraitButton(0) : null;

		HelperFunctions.LinkGamepadNavigationForButtonGrid(navigation);

		HelperFunctions.DoActionAtEndOfFrame
		(
			delegate
			{
				if (ScrollingList.ShouldMove)
				{
					ScrollingList.ShowEntry(0); // we can end up with an issue with scrollview clipping and inconsistent button order, let's go back to the first one
				}
			}
		);

		SetupSidePanel();
		SetupHeading();
	}

	/// <summary>
	/// Set up heading panel based the current class's talent trees
	/// </summary>
	private void SetupHeading()
	{
		string[] treeResourceNames = GWGameState.Inst.WorldData.GetHeroClass(ClassCode).TalentTrees;
		// Stops at whichever of the two arrays is shorter. Unity's null check skips headings that
		// aren't assigned.
		for (int i = 0; i < Mathf.Min(treeResourceNames.Length, TalentTreeHeadings.Length); i++)
		{
			UILabel treeHeading = TalentTreeHeadings[i];
			if(treeHeading)
			{
				UILabelExtensionEx.TextId(treeHeading, HelperFunctions.GetLocalizedTalentTreeName(treeResourceNames[i]));
			}
		}
	}

	/// <summary>
	/// Initialize and Clear the Side Panel Data
	/// </summary>
	private void SetupSidePanel()
	{
		HelperFunctions.SetTextureCutout(new UITexture[]{ SidePanelBackground }, BackgroundImageAreaWidget, HelperFunctions.GetBackgroundTextureFilePath(BACKGROUND_FILE_BASE), BACKGROUND_FILE_BASE, true);

		// For now we default the side panel to be empty on open.
		UpdateSidePanel(null, null, 0);
	}

	/// <summary>
	/// Updates the side panel.
	/// </summary>
	/// <param name="traitName">Our new Trait to describe.</param>
	/// <param name="treeName">The Tree we selected.</param>
	/// <param name="treeLevel">The level of this talent tree that we have opened.</param>
	private void UpdateSidePanel(string traitName, string treeName, int treeLevel)
	{
		// A null or empty trait hides every side-panel element. SetupSidePanel uses this to start
		// with an empty panel.
		bool enableControls = !string.IsNullOrEmpty(traitName);

		SidePanelTraitName.gameObject.SetActive(enableControls);
		SidePanelTraitDesc.gameObject.SetActive(enableControls);
		SidePanelTreeName.gameObject.SetActive(enableControls);
		SidePanelTreeLevel.gameObject.SetActive(enableControls);
		SidePanelTreeIcon.gameObject.SetActive(enableControls);
		SidePanelLockedDescription.gameObject.SetActive(enableControls);

		if(enableControls)
		{
			UILabelExtensionEx.TextId(SidePanelTraitName, HelperFunctions.GetLocalizedTraitNameTag(traitName));
			UILabelExtensionEx.TextId(SidePanelTraitDesc, HelperFunctions.GetLocalizedTraitDescTag(traitName));
			UILabelExtensionEx.TextId(SidePanelTreeName, HelperFunctions.GetLocalizedTalentTreeName(treeName));
			SidePanelTreeIcon.spriteName = "talent_" + treeName.ToLower();
			SidePanelTreeLevel.text = LocalizationMgr.GetText("[LEVEL_NUMBER]", treeLevel.ToString());

			int levelRemaining = -1;
			if (SelectedClassProgress != null)
			{
				// Example: row level 20 and champion level 18 give 2, which uses the plural tag. A
				// result of 1 uses the singular tag, and 0 or less, or -1 with no progress, shows
				// no text.
				levelRemaining = treeLevel - SelectedClassProgress.ChampionLevel;
			}
			string lockedTextTag = (levelRemaining > 0) ? ((levelRemaining > 1) ? "[TALENT_TREE_UNLOCK_REMAINING_LEVELS]" : "[TALENT_TREE_UNLOCK_REMAINING_LEVEL]") : string.Empty;
			UILabelExtensionEx.TextId(SidePanelLockedDescription, lockedTextTag, levelRemaining);
		}
	}
}
