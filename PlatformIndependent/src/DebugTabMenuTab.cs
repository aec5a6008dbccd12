/*
 * Abstract base for debug menu tabs. It owns the scrolling list that cheat entries go into and
 * offers helpers that build each kind of entry from the prefabs on the parent DebugTabMenu and add
 * it to that list. It also builds the active-loader text that subclasses append to their status
 * labels. Init must run before any CreateCheatEntry helper, because the helpers reach the prefabs
 * through DebugTabMenu, which Init sets; subclasses call base.Init first and then build their
 * entries. The panel's tab index comes from TabType.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public abstract class DebugTabMenuTab : GWTabPanel
{
	[Serializable]
	public class ScrollListInfo
	{
		/// <summary>
		/// The list that PutEntryInList fills and that RefreshCheatsList and
		/// SelectFirstElementForController scroll and select within.
		/// </summary>
		public GWButtonScrollingList ButtonScrollingList;
		public float SlowScrollSpeed = 1.0f;
		public float FastScrollSpeed = 5.0f;
		public float SuperFastScrollSpeed = 8.0f;
	}

//---------------------------------------//

	public DebugTabMenu.TabType TabType;

	public DebugTabMenu DebugTabMenu;

	public ScrollListInfo ScrollInfo;

	[HideInInspector]
	public bool Exiting = false;

	/// <summary>
	/// Kept between calls, so the last loader seen loading stays listed as "Most Recent" after it
	/// finishes.
	/// </summary>
	private GWLoader mostRecentLoader = null;

//---------------------------------------//	



	#region GWTabPanel Overrides
	protected override int TabIndex { get { return (int)TabType; } }
	#endregion



	#region GWMenuElement Overrides
	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);

		// The parent must be a DebugTabMenu; otherwise this is null and the CreateCheatEntry
		// helpers cannot reach the prefabs.
		DebugTabMenu = parent as DebugTabMenu;
	}

	public override void Deactivate()
	{
		base.Deactivate();
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		// Reports every controller event as unhandled and does not pass it to the base handler.
		return false;
	}
	#endregion



	#region Public
	public void RefreshCheatsList(int selectedEntryIndex = 0)
	{
		// Positions are refreshed before the bounds are updated, and both happen before the
		// scroll, so the chosen entry is kept onscreen against the current layout.
		ScrollInfo.ButtonScrollingList.SetShownEntryIndex(selectedEntryIndex);
		ScrollInfo.ButtonScrollingList.ItemSizer.RefreshPositions();
		ScrollInfo.ButtonScrollingList.UpdateBounds();
		ScrollInfo.ButtonScrollingList.KeepShownEntryOnscreen();
	}

	public void SelectFirstElementForController()
	{
		// With no active entries nothing is selected, and the previous InitialSelection is left
		// unchanged.
		if (ScrollInfo.ButtonScrollingList.GetActiveEntryCount() > 0)
		{
			GWMenuChild firstElement = ScrollInfo.ButtonScrollingList.FindFirstActiveEntry(0, false);
			InitialSelection = firstElement;
			Menu.SelectedElement = firstElement;
		}
	}
	#endregion



	#region Protected
	protected string GetActiveLoadersStrings()
	{
		string status = "Active Loaders:\n";

		GWLoaderMgr mgr = GWLoaderMgr.Inst;

		for (int i = 0; i < mgr.Loaders.Count; ++i)
		{
			GWLoader loader = mgr.Loaders[i];

			// Only loaders still loading are listed; among them, the last one in the manager's
			// order becomes the most recent.
			if (loader.Loading)
			{
				status += GetLoaderString(loader) + "\n";

				// Always update the most recent loader
				mostRecentLoader = loader;
			}
		}

		if (mostRecentLoader != null)
		{
			status += "\nMost Recent: " + GetLoaderString(mostRecentLoader) + "\n";
		}

		return status;
	}

	private string GetLoaderString(GWLoader loader)
	{
		if (loader == null)
		{
			return "<null>";
		}

		string loaderString = loader.name;

		// Cheat loaders add their cheat name after the object name, for example "Name
		// (liveeventenergy)".
		if (loader is GWSubmitCheatLoader)
		{
			var cheatLoader = loader as GWSubmitCheatLoader;
			loaderString += string.Format(" ({0})", cheatLoader.CheatName);
		}

		return loaderString;
	}
	#endregion



	#region Cheat Entry Helpers
	public CheatEntry CreateCheatEntryButton(string sButtonText, CheatEntryButton.CheatFn cheatFn, string sHelpText = null)
	{
		CheatEntry newEntry = CheatEntry.CreateCheatEntryButton(DebugTabMenu.CheatUIElements.CheatButtonEntryPrefab, sButtonText, cheatFn, sHelpText);

		PutEntryInList(newEntry);

		return newEntry;
	}

	public CheatEntry CreateCheatEntryCheckbox(string sButtonText, bool isCheckedByDefault, CheatEntryCheckbox.CheatFn cheatFn = null, string sHelpText = null)
	{
		CheatEntry newEntry = CheatEntry.CreateCheatEntryCheckbox(DebugTabMenu.CheatUIElements.CheatCheckboxEntryPrefab, sButtonText, cheatFn, isCheckedByDefault, sHelpText);

		PutEntryInList(newEntry);

		return newEntry;
	}

	public CheatEntry CreateCheatEntryNumber(string sButtonText, int nDefaultNumber, CheatEntryNumber.CheatFn cheatFn = null, string desc = null)
	{
		CheatEntry newEntry = CheatEntry.CreateCheatEntryNumber(DebugTabMenu.CheatUIElements.CheatNumberEntryPrefab, sButtonText, cheatFn, nDefaultNumber, desc);

		PutEntryInList(newEntry);

		return newEntry;
	}

	public CheatEntry CreateCheatEntryList(string sButtonText, List<string> entries, CheatEntryList.CheatFn cheatFn)
	{
		// Convenience overload that preselects the first option.
		return CreateCheatEntryList(sButtonText, entries, 0, cheatFn);
	}

	public CheatEntry CreateCheatEntryList(string sButtonText, List<string> entries, int nDefaultSelected = 0, CheatEntryList.CheatFn cheatFn = null, CheatEntryList.CheatFn onChangeFn = null, string sHelpText = null)
	{
		CheatEntry newEntry = CheatEntry.CreateCheatEntryList(DebugTabMenu.CheatUIElements.CheatListEntryPrefab, sButtonText, entries, nDefaultSelected, cheatFn, onChangeFn, sHelpText);

		PutEntryInList(newEntry);

		return newEntry;
	}

	public CheatEntry CreateCheatEntryTaskList(string sButtonText, List<UserTask> tasks, TaskTracks track, int nDefaultSelected, CheatEntryList.CheatFn cheatFn, CheatEntryList.CheatFn onChangeFn = null, string sHelpText = null)
	{
		CheatEntry newEntry = CheatEntry.CreateCheatEntryTaskList(DebugTabMenu.CheatUIElements.CheatTaskListEntryPrefab, sButtonText, tasks, track, nDefaultSelected, cheatFn, onChangeFn, sHelpText);

		PutEntryInList(newEntry);

		return newEntry;
	}

	private void PutEntryInList(CheatEntry entry)
	{
		// All cheat entries have the CheatEntry as the base class so this generic function works for all

		if (entry)
		{
			// Scale and rotation are reset so the entry appears at its prefab size inside the
			// list. The entry is then initialised with this tab's menu and linked to the list's
			// drag scroll view, so dragging an entry scrolls the list. A missing entry is not
			// added, but the caller still gets the null value back.
			entry.transform.localScale = Vector3.one;
			entry.transform.localRotation = Quaternion.identity;
			entry.Init(Menu);

			entry.ParentDragScrollView = ScrollInfo.ButtonScrollingList.GetComponent<UIDragScrollView>();
				
			entry.gameObject.SetActive(true);

			ScrollInfo.ButtonScrollingList.AddNewEntry(entry, true, true, true);
		}
	}
	#endregion
}
