using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Collection tab panel that displays the available classes for the user to view
/// </summary>
public class TroopCollectionTabPanelClasses : TroopCollectionTabPanel 
{
	public HeroClassButton ButtonPrefab;
	public GWScrollingList ScrollingList;
	[HideInInspector]
	public List<HeroClassButton> Buttons = new List<HeroClassButton>();
	
	private int SelectedClassIndex;
	private bool IsBusy;
	
	private HeroClassData[] HeroClasses;
	private bool ListResized;
	
#region Menu overrides
	
	public override void Init (GWMenuElement parent)
	{
		base.Init (parent);
		
		InitializeHeroClasses();
	}
	
	public override void Activate ()
    {
		base.Activate();
		
		gameObject.SetActive(true);

		int index = -1;
		// ItemSizer is refreshed only on the first activation; after that index stays -1 unless a
		// team's class matches a button, so the list is not scrolled on later visits.
		if(!ListResized)
		{
			ScrollingList.ItemSizer.ForceRefresh();
            index = 0;
            ListResized = true;
        }
		
		if (!CollectionMenuParent.TeamList.TeamIsSelected)
		{
			// If there is no team selected in the team list, default selection to the first class
            if (Buttons.Count > 0)
            {
                InitialSelection = Buttons[0];
            }
        }
        else
        {
			// There is a team selected in the team list, set it's corresponding class panel as selected and make it's class the initial selection
			Team team = CollectionMenuParent.TeamList.Team;
			bool hasClass = team.HasClass;
			
			// If there is a class on the team selected, it is a hero, update it's class button to be selected
			for (int i=0; i < Buttons.Count; i++)
			{
				if(hasClass && Buttons[i].ButtonClassName == team.Class)
				{
					// Update the selected hero class button to be selected
					SelectedClassIndex = i;
					Buttons[i].UpdateClassIsSelected(true);
					index = i;
				}
				else 
				{
					Buttons[i].UpdateClassIsSelected(false);
				}
			}
			// With no class on the team, InitialSelection is kept unless it is still null;
			// SelectedClassIndex then still holds the last class picked, or 0.
			if(hasClass || InitialSelection == null)
			{
				InitialSelection = Buttons[SelectedClassIndex];
			}
        }
		
		Menu.SelectedElement = InitialSelection;
		// Selected is left false while the team list has focus, so the class panel does not show
		// as selected under it.
		Menu.SelectedElement.Selected = !CollectionMenuParent.TeamList.HasFocus;     //does not activate until controller event comes in
		
		if (index >= 0)
		{
			ScrollingList.ShowEntry(index);
		}
	}
	
	public override void Deactivate ()
	{
		gameObject.SetActive(false);
	}

	public override void TeamListTeamChanged(bool teamUnselected)
	{
		// Only the previously selected button is cleared here; SelectedClassIndex is kept so the
		// same button can be cleared again later.
		if (teamUnselected)
		{
			Buttons[SelectedClassIndex].UpdateClassIsSelected(false);
			return;
		}

		Buttons[SelectedClassIndex].UpdateClassIsSelected(false);
		int classIndex = FindSelectedClassIndex();
		if (classIndex >= 0)
		{
			Buttons[classIndex].UpdateClassIsSelected(true);
		}
		// A team without a matching class gives -1; clamping to 0 keeps the Buttons index and
		// ShowEntry in range, and no button is marked selected.
		SelectedClassIndex = Mathf.Max(classIndex, 0);
		ScrollingList.ShowEntry(SelectedClassIndex);
		Menu.SelectedElement = InitialSelection = Buttons[SelectedClassIndex];
		
		CollectionMenuParent.TeamList.OnLostFocus();
	}
	
	public override bool OnControllerEvent (ControllerEvent controllerEvent)
	{
		// While a selection coroutine runs, every controller event is swallowed so focus and
		// scroll position cannot change under it.
		if(IsBusy)
		{
			return true;
		}
		
		if(!CollectionMenuParent.TeamList.HasFocus)
		{
			// Left only leaves the panel from the first button; up and down always hand focus back
			// to the team list.
			if( (controllerEvent.Button == GameController.Buttons.DPadLeft && Menu.SelectedElement == Buttons[0]) ||	//top left hero class
				controllerEvent.Button == GameController.Buttons.DPadUp || 
				controllerEvent.Button == GameController.Buttons.DPadDown)
			{
				//if you go right, current controller focus doen't need to change
				
				CollectionMenuParent.SelectTeamList();
				
				return true;
			}
		}
		return base.OnControllerEvent(controllerEvent);
	}
	
#endregion	
	
	private int FindSelectedClassIndex()
	{
		Team team = CollectionMenuParent.TeamList.Team;
		bool hasClass = team.HasClass;

		// If there is a class on the team selected, it is a hero, find it's class button
		for (int i=0; i < Buttons.Count; i++)
		{
			if(hasClass && Buttons[i].ButtonClassName == team.Class)
			{
				return i;
			}
		}
		return -1;
	}
	
	private void InitializeHeroClasses()
	{
		bool hasClassAlwaysLocked = false;
		GWEconomyModel Economy = GWGameState.Inst.EconomyModel;
		// The copy is made only when the world class count changes, so the existing array order
		// from the last sort is re-sorted in place.
		if(HeroClasses == null ||
			HeroClasses.Length != GWGameState.Inst.WorldData.HeroClasses.Length)
		{
			HeroClasses = new HeroClassData[GWGameState.Inst.WorldData.HeroClasses.Length];
			System.Array.Copy(GWGameState.Inst.WorldData.HeroClasses, HeroClasses, GWGameState.Inst.WorldData.HeroClasses.Length);
		}
		
		// Adding the entries
		int index = 0;
		
		// Sorting first keeps released classes in front, so index counts only released classes and
		// lines up with the Buttons slots.
		System.Array.Sort(HeroClasses, SortHeroClasses);
		for (int i = 0; i < HeroClasses.Length; i++)
		{
			HeroClassData heroClass = HeroClasses[i];
			if(!Economy.IsClassReleased(heroClass.Code))
			{
				hasClassAlwaysLocked = true;
			}
			else 
			{
				// Init list
				if (Buttons.Count > index)
				{
					// re-use old controls if possible, this resets them in the correct sorted order
					Buttons[index].SetClass(heroClass, OnClassSelected, CollectionMenuParent.TeamList);
				}
				else
				{
					CreateHeroClassButton(heroClass);
				}
				
				index++;
			}
		}
		
		// Unreleased classes share one placeholder button made with null, added after all released
		// ones and only if no spare button already fills that slot.
		if(hasClassAlwaysLocked && Buttons.Count <= index)
		{
			CreateHeroClassButton(null);
		}
	}
	
	private int SortHeroClasses(HeroClassData a, HeroClassData b)
	{
	    GWUserData userData = GWGameState.Inst.UserData;
        // Place released first
        int order = -GWGameState.Inst.EconomyModel.IsClassReleased(a.Code).CompareTo(GWGameState.Inst.EconomyModel.IsClassReleased(b.Code));
		
		if (order == 0)
		{
		    // place owned in front of unowned
		    order = -userData.HasClass(a.Code).CompareTo(userData.HasClass(b.Code));
		}

        if (order == 0)
        {
            // if released and owned is tied, sort by name
            order = (LocalizationMgr.GetText(a.Name)).CompareTo(LocalizationMgr.GetText(b.Name));
        }
        
        return order;
	}
	
	private void CreateHeroClassButton(HeroClassData heroClass)
	{
		HeroClassButton button = Instantiate(ButtonPrefab);
		ScrollingList.AddNewEntry(button, true, true, true);
		button.Init(Parent);
		button.ParentDragScrollView = ScrollingList.GetComponent<UIDragScrollView>();
		
		button.SetClass(heroClass, OnClassSelected, CollectionMenuParent.TeamList);
		
		// The index is captured before Add, so it equals this button's position in Buttons.
		SetClassOnClickEvent(button, Buttons.Count);
		
		Buttons.Add(button);
	}
	
	private void OnClassSelected(string classCode)
	{
		if (!CollectionMenuParent.TeamList.TeamIsSelected)
		{
			return;
		}
		
		CollectionMenuParent.TeamList.ChangeTeamClass(classCode);

		// Update the list renderings
		Buttons[SelectedClassIndex].UpdateClassIsSelected(false);
		for (int i=0; i < Buttons.Count; i++)
		{
			if(Buttons[i].ButtonClassName == classCode)
			{
				SelectedClassIndex = i;
				break;
			}
		}
		Buttons[SelectedClassIndex].UpdateClassIsSelected(true);
	}
	
	private void SetClassOnClickEvent(HeroClassButton classButton, int btnIndex)
	{
		EventDelegate.Add(classButton.OnClick, () => {
			OnClassSelected(classButton, btnIndex);
		});
	}
	
	private void OnClassSelected(HeroClassButton btn, int btnIndex)
	{
		if(IsBusy)
		{
			return;
		}
		
		GWGameState.Inst.StartCoroutine(OnClassSelectedAsync(btn, btnIndex));
	}
	
	IEnumerator OnClassSelectedAsync(HeroClassButton btn, int btnIndex)
	{
		// The placeholder button has no class name, so tapping it does nothing.
		if (btn == null || string.IsNullOrEmpty(btn.ButtonClassName))
		{
			yield break;
		}
		CollectionMenuParent.TeamList.OnLostFocus();
		
	    IsBusy = true;
		ScrollingList.ScrollView.enabled = false;
		
        ScrollingList.SetShownEntryIndex(btnIndex);
		
		// The loop waits until the entry is on screen, the list stops moving, or the team list
		// becomes busy.
		while (ScrollingList.ShouldMove && !ScrollingList.IsEntryOnScreen(btnIndex, 0.0001f) && !CollectionMenuParent.TeamList.IsBusy)
		{
			ScrollingList.KeepShownEntryOnscreen();
			
			yield return null;
		}
		
		// If the team list went busy while scrolling, the click is dropped and the busy state and
		// scroll view are restored.
		if (CollectionMenuParent.TeamList.IsBusy)
		{
			IsBusy = false;
			ScrollingList.ScrollView.enabled = true;
			yield break;
		}

        // The class code is read after scrolling so the action matches the button now on screen.
        string classCode = btn.ButtonClassName;//set here to make sure they are selecting the button they scrolled to
		// A second tap on the class the selected team already has opens its upgrade menu instead
		// of its dialog.
		if (CollectionMenuParent.TeamList.TeamIsSelected &&
		    classCode == CollectionMenuParent.TeamList.Team.Class &&
		    GWGameState.Inst.UserData.HasClass(classCode))
        {
            // If you already have this class selected, open it's upgrade menu
            HeroClassData heroClass = GWGameState.Inst.WorldData.GetHeroClass(classCode);
            GWMenuSuperSystem.Inst.LaunchUpgradeMenu(heroClass);
        }
        else if (GWGameState.Inst.UserData.HasClass(classCode))
        {
            // The user owns this class, show it's dialog
            btn.ShowDialog();
        }
        else if (!string.IsNullOrEmpty(classCode))
        {
            // Show the kingdom unlocking message
            HeroClassData locked = GWGameState.Inst.WorldData.GetHeroClass(classCode);
			KingdomData kingdom = KingdomDataMgr.Inst.GetKingdomData(locked.KingdomId);
            string name = LocalizationMgr.Inst.GetEntry(kingdom.Name);
            string msg = LocalizationMgr.Inst.GetEntry("[CLASS_LOCKED_MESSAGE]").Replace("%1", name);
            MessageDialog.ShowMessage("[LOCKED]", msg);
        }

        ScrollingList.ScrollView.enabled = true;
		IsBusy = false;
	}
	
	public HeroClassButton GetClassButton(string classCode, out int entryIndex)
	{
		// entryIndex is -1 whenever null is returned.
		entryIndex = -1;
		for (int i = 0; i < Buttons.Count; i++)
		{
            if (Buttons[i].ButtonClassName == classCode)
			{
				entryIndex = i;
				return Buttons[i];
			}
		}
		return null;
	}
}
