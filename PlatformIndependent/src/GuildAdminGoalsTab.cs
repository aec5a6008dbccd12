/*
 * Builds one goal row per gem colour, six in all, each a group of priority toggles, and lays the
 * toggles out as a grid for gamepad navigation. The priorities held at setup are kept as
 * GoalPrioritiesOnPush. SaveRequired reads each row's CurrentPriority, writes them to
 * GuildData.TaskPriorities and reports whether any of them differs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GuildAdminGoalsTab : GuildAdminMenuTab
{
	public GuildTaskGoalDisplay GuildTaskGoalDisplayPrefab;
	public GWSizer GoalHolder;

	protected GuildTaskGoalDisplay[] GuildTaskGoalDisplays;
	protected int[] GoalPrioritiesOnPush;


	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);
		GWGameState.Inst.StartCoroutine(InitGoalDisplayButtons());
	}

	protected IEnumerator InitGoalDisplayButtons()
	{
		const int numColors = 6;
		GoalPrioritiesOnPush = GuildData.TaskPriorities;
		// Normalises the stored priorities to exactly six entries: {2, 1} becomes {2, 1, 0, 0, 0,
		// 0}, eight entries keep only the first six, and null gives all zeros.
		if (GoalPrioritiesOnPush == null || GoalPrioritiesOnPush.Length != numColors)
		{
			List<int> tempGoals = new List<int>(numColors);
			if (GoalPrioritiesOnPush != null)
			{
				tempGoals.AddRange(GoalPrioritiesOnPush);
			}
			GoalPrioritiesOnPush = new int[numColors];
			for (int i = 0; i < tempGoals.Count; i++)
			{
				if (i >= GoalPrioritiesOnPush.Length)
				{
					break;
				}
				GoalPrioritiesOnPush[i] = tempGoals[i];
			}
		}

		var runningCoroutines = new List<Coroutine>(numColors);

		GameObject goalHolderGameObject = GoalHolder.gameObject;
		GuildTaskGoalDisplays = new GuildTaskGoalDisplay[numColors];

		bool bestFitFound = false;
		GWMenuElement initialSelection = null;
		// One list per toggle column, sized from the prefab's toggle count, so each row instance
		// can have no more toggles than the prefab.
		List<GWMenuElement>[] buttonGrid = new List<GWMenuElement>[GuildTaskGoalDisplayPrefab.Toggles.Count];

		for (int i = 0; i < numColors; i++)
		{
			string name = null;
			GuildTaskGoalDisplay instantiatedGoalDisplay = goalHolderGameObject.InstantiateChild<GuildTaskGoalDisplay>(GuildTaskGoalDisplayPrefab, name);
			runningCoroutines.Add(instantiatedGoalDisplay.Init(Menu, i, GoalPrioritiesOnPush[i]));
			GuildTaskGoalDisplays[i] = instantiatedGoalDisplay;

			List<GWToggle> goalToggels = instantiatedGoalDisplay.Toggles;
			for (int j = 0; j < goalToggels.Count; j++)
			{
				// Columns run in reverse toggle order: with four toggles, toggle 0 goes into
				// column 3 and toggle 3 into column 0. Each column gets one toggle per row, from
				// top to bottom.
				int column = goalToggels.Count - 1 - j;
				if (buttonGrid[column] == null)
				{
					buttonGrid[column] = new List<GWMenuElement>(numColors);
				}
				// The first toggle scanned becomes the fallback initial selection; the first
				// toggled one found replaces it and ends the search.
				if (!bestFitFound)
				{
					if (initialSelection == null)
					{
						initialSelection = goalToggels[j];
					}
					if (goalToggels[j].Toggled)
					{
						initialSelection = goalToggels[j];
						bestFitFound = true;
					}
				}
				buttonGrid[column].Add(goalToggels[j]);
			}
		}

		if (initialSelection != null)
		{
			InitialSelection = initialSelection;
		}

		// Link buttons
		HelperFunctions.LinkGamepadNavigationForButtonGrid(buttonGrid, true);

		// The layout is refreshed before waiting, so the row Init coroutines keep running while
		// this one yields on each of them in turn.
		GoalHolder.ForceRefresh();

		for (int i = 0; i < runningCoroutines.Count; i++)
		{
			yield return runningCoroutines[i];
		}
	}

	public override bool SaveRequired()
	{
		int[] currentGoalPriorities = new int[GuildTaskGoalDisplays.Length];
		bool goalsChanged = false;
		for (int i = 0; i < GuildTaskGoalDisplays.Length; i++)
		{
			currentGoalPriorities[i] = GuildTaskGoalDisplays[i].CurrentPriority;
			if (currentGoalPriorities[i] != GoalPrioritiesOnPush[i])
			{
				goalsChanged = true;
			}
		}
		// GuildData.TaskPriorities is replaced with a new array even when nothing changed; the
		// snapshot array itself is not modified.
		GuildData.TaskPriorities = currentGoalPriorities;
		if (goalsChanged)
		{
			return true;
		}
		return base.SaveRequired();
	}

	public override void Activate()
	{
		base.Activate();
	}

	public override void Deactivate()
	{
		base.Deactivate();
	}

	public override void RefreshData()
	{
		base.RefreshData();
	}
}
