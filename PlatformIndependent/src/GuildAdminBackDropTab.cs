/*
 * Builds the list of guild backdrops the admin can pick from and tracks which one is selected.
 * Init records the guild's current backdrop as BackdropOnPush and then builds the list. Picking an
 * entry writes its name into GuildData.Backdrop and updates the kingdom backdrop display.
 * SaveRequired compares GuildData.Backdrop with BackdropOnPush, and UndoChanges, also bound to the
 * West controller button, restores it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class GuildAdminBackdropTab : GuildAdminMenuTab
{
	/// <summary>
	/// Backdrop name the guild held when Init ran; SaveRequired and UndoChanges both compare
	/// against or restore this value.
	/// </summary>
	public string BackdropOnPush
	{
		get;
		protected set;
	}

	public GuildBackdropDisplayItem BackdropDisplayPrefab;
	public GWButtonScrollingList ScrollingList;
	public UIDragScrollView DragScrollParent;

	List<GuildBackdropDisplayItem> ListEntries = new List<GuildBackdropDisplayItem>();
	/// <summary>
	/// Position in ListEntries, which follows the sorted order, of the entry currently shown as
	/// selected.
	/// </summary>
	int SelectedBannerIndex;
	/// <summary>
	/// Makes Activate scroll to the selected entry only on the first activation.
	/// </summary>
	bool ListPositioned = false;

	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);
		BackdropOnPush = GuildData.Backdrop;
		SetupListOfBackdrops();
	}

	public override void Activate()
	{
		if (!ListPositioned)
		{
			ScrollingList.ShowEntry(SelectedBannerIndex);
			ListPositioned = true;
		}
		base.Activate();
	}

	private int FindBackdropIndexForName(string BackdropName)
	{
		// FindIndex gives -1 when no entry has that name, and Max turns that into 0, so a missing
		// name selects the first entry.
		return Mathf.Max(ListEntries.FindIndex(x => x.BackdropName == BackdropName), 0);
	}

	public override void Deactivate()
	{
		base.Deactivate();
	}

	public override void RefreshData()
	{
		base.RefreshData();
	}

	void SetupListOfBackdrops()
	{
		// Works on a copy of the server's progress list, so the locked entries added below do not
		// go into GuildData.UnlockData.
		List<GuildBackdropUnlocksData> BackdropsList = new List<GuildBackdropUnlocksData>(GuildData.UnlockData.BackdropProgress);

		GWGameState gws = GWGameState.Inst;
		if (gws.WorldData != null)
		{
			foreach (var kData in gws.WorldData.Kingdoms)
			{
				// Only add if ready and not already added
				if (!kData.IsReleased || BackdropsList.Exists(x => x.Name == kData.FileBase))
				{
					continue;
				}

				// If not in the server list, add backdrop a default locked one
				GuildBackdropUnlocksData DefaultBackdrop = new GuildBackdropUnlocksData()
				{
					Id = BackdropsList.Count,
					Name = kData.FileBase,
					Unlocked = false,
					TargetProgress = -1,
				};

				// With cheats on and the ignore flag set, the added entry is shown unlocked.
				if (GoWApplication.CHEATS && GWGameState.IgnoreGuildUnlockDataStatus)
				{
					DefaultBackdrop.Unlocked = true;
				}

				BackdropsList.Add(DefaultBackdrop);
			}
		}

		// Sorting happens after the locked entries are added, so list positions, and the indices
		// captured below, follow the comparer's order rather than the server order.
		BackdropsList.Sort(GuildUnlocksData.GuildUnlockComparer);

		for (int i = 0; i < BackdropsList.Count; i++)
		{
			// Copies i into a per-iteration local so each click delegate selects its own entry
			// instead of the loop's final value.
			int closure = i;
			string closureName = BackdropsList[i].Name;
			GuildBackdropDisplayItem newEntryGuildBackdropDisplayItem = Instantiate(BackdropDisplayPrefab);

			ScrollingList.AddNewEntry(newEntryGuildBackdropDisplayItem);
			newEntryGuildBackdropDisplayItem.ParentDragScrollView = DragScrollParent;

			newEntryGuildBackdropDisplayItem.Init(Parent);
			ListEntries.Add(newEntryGuildBackdropDisplayItem);


			newEntryGuildBackdropDisplayItem.SetData(closureName, BackdropsList[i], delegate()
			{
				SelectBackdrop(closure);
			});

		}

		ScrollingList.ShowEntry(0);

		// Set Current Guild Banner Selected
		string bannerNameToCheck = string.IsNullOrEmpty(BackdropOnPush) ? GuildData.BackdropNameDefault : BackdropOnPush;
		// An empty BackdropOnPush falls back to the default backdrop name; for example, if that
		// name sorts third, SelectedBannerIndex becomes 2.
		SelectedBannerIndex = FindBackdropIndexForName(bannerNameToCheck);
		ScrollingList.SetShownEntryIndex(SelectedBannerIndex);
		ListEntries[SelectedBannerIndex].SetBackdropSelected(true);

		InitialSelection = ListEntries[SelectedBannerIndex];
		Menu.SelectedElement = InitialSelection;
	}

	private void SelectBackdrop(int entryIndex)
	{
		// Reselecting the current entry does nothing, so GuildData and the kingdom backdrop are
		// not rewritten.
		if(SelectedBannerIndex == entryIndex)
		{
			return;
		}
		ListEntries[SelectedBannerIndex].SetBackdropSelected(false);
		SelectedBannerIndex = entryIndex;
		ListEntries[SelectedBannerIndex].SetBackdropSelected(true);

		string backdropName = ListEntries[SelectedBannerIndex].BackdropName;
		GuildData.Backdrop = backdropName;
		GWMenuSuperSystem.Inst.KingdomBackdrop.SetKingdom(backdropName);
	}

	public override bool SaveRequired()
	{
		if(GuildData.Backdrop != BackdropOnPush)
		{
			return true;
		}

		return base.SaveRequired();
	}

	/// <summary>
	/// Reverts to the backdrop held when the tab was set up (the default entry if none was held);
	/// if that name is missing, entry 0 is selected.
	/// </summary>
	public void UndoChanges()
	{
		string resetName = string.IsNullOrEmpty(BackdropOnPush) ? GuildData.BackdropNameDefault : BackdropOnPush;
		int resetIndex = FindBackdropIndexForName(resetName);
		SelectBackdrop(resetIndex);
		// SelectBackdrop wrote the entry's name, which differs from BackdropOnPush when that was
		// empty, and it returns early when the index is unchanged. Writing BackdropOnPush back in
		// both cases makes SaveRequired report no change.
		GuildData.Backdrop = BackdropOnPush;
		Menu.SelectedElement = ListEntries[resetIndex];
		ScrollingList.KeepShownEntryOnscreen();
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if(controllerEvent.Button == GameController.Buttons.West)
		{
			UndoChanges();
		}
		return base.OnControllerEvent(controllerEvent);
	}
}
