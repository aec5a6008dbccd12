/*
 * Builds one level row of the talent board: a trait button for each tree, all in one toggle group.
 * Toggling, selecting or hovering a trait reports its trait and tree names through a callback. The
 * row reports its choice as a 1-based index, and disabling the row stops its trait buttons from
 * being activated.
 */
using UnityEngine;

public class UpgradeMenuChampionLevelButton : GWButtonDraggable
{
	public UpgradeChampionTraitToggleGroup ToggleGroup;
	public UpgradeMenuChampionTraitButton TraitButtonPrefab;
	public GWSizer TraitButtonParent;
	private UpgradeMenuChampionTraitButton[] TraitButtonList;
	public UILabel LevelLabel;

	// Reference to a callback to updated the choice description panel.
	public delegate void UpdateTraitDisplayFunc(string traitName, string treeName);
	private UpdateTraitDisplayFunc UpdateDisplayCallback;

	public void SetData(string[] traitNames, string[] treeNames, int playerChampionLevel, int currentSelectedIndex, UpdateTraitDisplayFunc updateDisplayCallback)
	{
		// Each SetData call creates a new array and new trait buttons.
		TraitButtonList = new UpgradeMenuChampionTraitButton[traitNames.Length];
		UpdateDisplayCallback = updateDisplayCallback;

		LevelLabel.text = playerChampionLevel.ToString();
		for (int traitIdx = 0; traitIdx < traitNames.Length; ++traitIdx)
		{
			UpgradeMenuChampionTraitButton thisButton = Instantiate(TraitButtonPrefab);
			thisButton.SetParent(TraitButtonParent.transform);
			thisButton.Init(Parent);
			thisButton.ParentDragScrollView = ParentDragScrollView;

			ToggleGroup.Toggles.Add(thisButton);
			thisButton.ToggleGroup = ToggleGroup;

			string traitName = (traitIdx < traitNames.Length) ? traitNames[traitIdx] : null;
			string treeName = (traitIdx < treeNames.Length) ? treeNames[traitIdx]  : null;

			bool showButton = traitName != null;

			thisButton.gameObject.SetActive(showButton);
			if (showButton)
			{
				thisButton.SetData(traitName, treeName, 1);
				// currentSelectedIndex is 1-based, so 0 matches no button. The OnToggle handler is
				// added after this assignment, so the preselected trait doesn't update the
				// display.
				thisButton.Toggled = (currentSelectedIndex - 1) == traitIdx;

				// When the value has been toggled, update the display.
				thisButton.OnToggle += delegate(bool toggled) { if (toggled) { UpdateDisplayCallback(traitName, treeName); } };

				// When the button is selected or hovered over while not visibly toggled, update the display, showing the information.
				EventDelegate.Add(thisButton.OnSelected, delegate { UpdateDisplayCallback(traitName, treeName); });
				EventDelegate.Add(thisButton.OnHoverOver, delegate { UpdateDisplayCallback(traitName, treeName); });
			}

			TraitButtonList[traitIdx] = thisButton;
		}
	}

	public override bool Disabled
	{
		get
		{
			return base.Disabled;
		}

		// Iterates TraitButtonList, so SetData must run before Disabled is set, as
		// CreateLevelButtons does.
		set
		{
			base.Disabled = value;

			foreach(UpgradeMenuChampionTraitButton traitButton in TraitButtonList)
			{
				if(traitButton != null)
				{
					traitButton.CanActivate = !value;
				}
			}
		}
	}

	public GWButtonDraggable GetTraitButton(int i)
	{
		if (i < TraitButtonList.Length)
		{
			return TraitButtonList[i];
		}
		return null;
	}

	public int GetSelectedTraitIndex()
	{
		// Returns the 1-based position of the first toggled button, or 0 when none is toggled.
		for (int traitButtonIdx = 0; traitButtonIdx < TraitButtonList.Length; ++traitButtonIdx)
		{
			if (TraitButtonList[traitButtonIdx].Toggled)
			{
				return traitButtonIdx + 1;
			}
		}

		return 0;
	}
}
