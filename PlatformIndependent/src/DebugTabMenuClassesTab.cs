/*
 * Builds a debug tab for editing each hero class's progress and sending it to the server as a
 * cheat. Init builds one HeroInfo per class in the world data, taken from the user's saved class
 * data or from defaults. It then adds a collapsible heading with five cheat entries for each
 * class, grouped so any edit calls OnClassDataChanged. That handler clamps the values into the
 * shared HeroInfo records, and SaveData sends every enabled class as one JSON dictionary through a
 * coroutine. Update refreshes a status label each frame with the user's class data as indented
 * JSON.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class DebugTabMenuClassesTab : DebugTabMenuTab
{
	public UILabel StatusText;

	public CollapsableListHeadingEntry HeadingPrefab;

	public GWSizer ListParent;

	/// <summary>
	/// One record per hero class, in world-data order. Edits change these records, and each save
	/// rebuilds the whole payload from all of them, so one edit resends every enabled class.
	/// </summary>
	private List<HeroInfo> HeroData = new List<HeroInfo>();
  
	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);
		InitializeCheatEntries();
	}

	public override void Activate()
	{
		base.Activate();
		RefreshCheatsList();
		ListParent.ForceRefresh();
		SelectFirstElementForController();
	}

	public void Update()
	{
		DrawStatus();
	}

	private void DrawStatus()
	{
		if (StatusText)
		{
			StatusText.text =  GetStatusText();
		}
	}
	
	private string GetStatusText()
	{
		// Blanks the label until user data exists, rather than showing a bare heading.
		if (GWGameState.Inst.UserData == null)
			return string.Empty;

		string text = "Class Progress:\n";
      
		if (GWGameState.Inst.UserData.ClassData != null)
		{
			string dataString = JsonConvert.SerializeObject(GWGameState.Inst.UserData.ClassData, Formatting.Indented);
			text += $"{dataString}\n";
		}

		text += "\n--------------------------------\n";

		text += $"\n{GetActiveLoadersStrings()}";

		return text;
	}

	private GWUserData UserData => GWGameState.Inst.UserData;

	private void InitializeCheatEntries()
	{
		foreach (HeroClassData heroClass in GWGameState.Inst.WorldData.HeroClasses)
		{
			HeroClassProgress progress = null;
			bool enabled = false; 
			// A class missing from the saved data starts unchecked at level 1 with no traits or
			// wins; ChampionXP keeps its field default.
			if (UserData.ClassData.ContainsKey(heroClass.Code))
			{
				progress = UserData.ClassData[heroClass.Code];
				enabled = true;
			}
			else
			{
				progress = new HeroClassProgress()
				{
					Level = 1, 
					Spell = -1, 
					TraitsOwned = 0, 
					Wins = 0, 
				};
			}
			
			HeroData.Add(new HeroInfo()
			{
				ClassData = heroClass,
				ClassProgress = progress,
				IsEnabled = enabled
			});
		}
		
		foreach (HeroInfo classData in HeroData)
		{
			bool isEnabled = classData.IsEnabled;
         
         //add heading
         CollapsableListHeadingEntry heading = ListParent.gameObject.InstantiateChild(HeadingPrefab, LocalizationMgr.Inst.GetEntry(classData.ClassData.Name));
         ScrollInfo.ButtonScrollingList.AddNewEntry(heading, true, true);
			heading.Init(Parent);
			heading.ParentSizer = ListParent;
			heading.ParentDragScrollView = ScrollInfo.ButtonScrollingList.GetComponent<UIDragScrollView>();
         
         List<GameObject> entries = new List<GameObject>();
         // Each loop pass captures its own classData, so edits under one heading update only that
         // class's record.
         CheatEntryGroup settingsGroup = new CheatEntryGroup(dataEntries => OnClassDataChanged(dataEntries, classData));

         CheatEntry unlockedEntry = CreateCheatEntryCheckbox("Unlocked", isEnabled);
         settingsGroup.AddEntry(unlockedEntry);
         entries.Add(unlockedEntry.gameObject);
         
         CheatEntry experienceEntry = CreateCheatEntryNumber("Level", classData.ClassProgress.Level);
         settingsGroup.AddEntry(experienceEntry);
         entries.Add(experienceEntry.gameObject);
         
         CheatEntry traitsOwnedEntry = CreateCheatEntryNumber("Traits Owned", classData.ClassProgress.TraitsOwned);
         settingsGroup.AddEntry(traitsOwnedEntry);
         entries.Add(traitsOwnedEntry.gameObject);
		 
		 CheatEntry winsEntry = CreateCheatEntryNumber("Wins", classData.ClassProgress.Wins);
		 settingsGroup.AddEntry(winsEntry);
		 entries.Add(winsEntry.gameObject);
		 
		 CheatEntry championXpEntry = CreateCheatEntryNumber("Champion XP", classData.ClassProgress.ChampionXP);
		 settingsGroup.AddEntry(championXpEntry);
		 entries.Add(championXpEntry.gameObject);
         
         heading.InitData(LocalizationMgr.Inst.GetEntry(classData.ClassData.Name), entries.ToArray(), ScrollInfo.ButtonScrollingList, false);
		}
	}

	private void OnClassDataChanged(List<CheatEntry> entries, HeroInfo classData)
	{
		if (classData == null)
			return;
		
		// Entries are read by position, so their order must match the AddEntry calls in
		// InitializeCheatEntries: Unlocked, Level, Traits Owned, Wins, Champion XP. An entry that
		// is not the expected type falls back to the default below.
		CheatEntryCheckbox isEnabledEntry = entries[0] as CheatEntryCheckbox;
		CheatEntryNumber levelEntry = entries[1] as CheatEntryNumber;
		CheatEntryNumber traitsOwnedEntry = entries[2] as CheatEntryNumber;
		CheatEntryNumber winsEntry = entries[3] as CheatEntryNumber;
		CheatEntryNumber championXpEntry = entries[4] as CheatEntryNumber;
		
		bool isEnabled = isEnabledEntry != null ? isEnabledEntry.CurrentToggleState : false;
		int level = levelEntry != null ? levelEntry.Number : 1;
		int traitsOwned = traitsOwnedEntry != null ? traitsOwnedEntry.Number : 0;
		int wins = winsEntry != null ? winsEntry.Number : 0;
		int championXP = championXpEntry != null ? championXpEntry.Number : 0;
		
		classData.IsEnabled = isEnabled;
		// Clamping keeps the values in range: a typed level of 25 is stored as 20, and 0 becomes
		// 1. Traits Owned is kept between 0 and 3.
		classData.ClassProgress.Level = Mathf.Clamp(level, 1, 20);
		classData.ClassProgress.TraitsOwned = Mathf.Clamp(traitsOwned, 0, 3);
		classData.ClassProgress.Wins = Mathf.Clamp(wins, 0, 100000);
		classData.ClassProgress.ChampionXP = Mathf.Clamp(championXP, 0, 100000);
		
		SaveData();
	}

	private void SaveData()
	{
		// The coroutine runs on the game-state object rather than this tab, so the request keeps
		// going if the tab's GameObject is disabled.
		GWGameState.Inst.StartCoroutine(SaveClassData());
	}

	private IEnumerator SaveClassData()
	{
		string jsonString = GetClassDataJsonString();
		
		yield return GWSubmitCheatLoader.DoRequest("setheroclassdata", jsonString);
	}

	private string GetClassDataJsonString()
	{
		Dictionary<string, HeroClassProgress> heroClasses = new Dictionary<string, HeroClassProgress>();
		foreach (HeroInfo classData in HeroData)
		{
			//only add the enabled ones
			if (classData.IsEnabled)
			{
				// Unchecking Unlocked leaves the class out of the payload. A class code that
				// appears twice in the world data would make Add throw.
				heroClasses.Add(classData.ClassData.Code, classData.ClassProgress);
			}
		}

		string classDataString = JsonConvert.SerializeObject(heroClasses);

		return classDataString;
	}

	private class HeroInfo
	{
		public HeroClassData ClassData;
		public HeroClassProgress ClassProgress;
		public bool IsEnabled;
	}
}
