/*
 * Builds a debug login screen that lists saved accounts taken from the config's entries and from
 * the locally saved users, and lets the player log in as one of them. RefreshAsync waits for local
 * save data and rebuilds DataEntries, merging records that share username, password and
 * environment and dropping environments the config hides. It then sorts the records and
 * instantiates one linked row per record. The North button moves focus between the list and the
 * other menu elements, and each side remembers its last selection. Confirming a row writes its
 * credentials and environment into game state and swaps this menu for the world map, while the
 * three labels let a new local user be logged in and added.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class DebugLoginMenu : GWMenu
{
	#region General Info

	/// <summary>
	/// Row to restore when focus returns to the list; RefreshAsync points it at the top row.
	/// </summary>
	public DebugLoginEntry MostRecentListSelection { get; private set; }
	public GWMenuElement MostRecentNonListSelection { get; private set; }
	/// <summary>
	/// True while controller focus is in the list rather than on the other menu elements.
	/// </summary>
	public bool ListSelected { get; private set; }

	#endregion

	#region Data Objects

	/// <summary>
	/// Merged login records, kept in display order after RefreshAsync sorts them; ListEntries holds
	/// the matching row for each index.
	/// </summary>
	public List<LoginEntry> DataEntries { get; private set; }
	public List<DebugLoginEntry> ListEntries { get; private set; }

	#endregion

	#region Loaded GameObjects/Components

	public DebugLoginEntry EntryPrefab;

	// List
	public UIScrollView ListView;
	public GameObject ListRoot;

	// New User
	public UILabel UsernameLabel;
	public UILabel PasswordLabel;
	public UILabel EnvironmentLabel;
	#endregion
	#region Unity Functions
	
	/// <summary>
	/// The template row is hidden so only instantiated copies show. Both lists are created before
	/// the refresh starts because Update walks ListEntries every frame.
	/// </summary>
	private void Start()
	{
		EntryPrefab.gameObject.SetActive(false);
		DataEntries = new List<LoginEntry>();
		ListEntries = new List<DebugLoginEntry>();

		// Get most recent selections
		DoWithLoadingScreen(StartCoroutine(RefreshAsync()));
		MostRecentNonListSelection = InitialSelectedElement;
	}

	/// <summary>
	/// Swaps SelectedElement between the list and the rest of the menu, storing the side being left
	/// so a later toggle returns to it. On the way out of the list, the initial element is used if
	/// nothing outside the list was selected before.
	/// </summary>
	public void ToggleListSelected()
	{
		ListSelected = !ListSelected;
		if(ListSelected)
		{
			MostRecentNonListSelection = SelectedElement;
			SelectedElement = MostRecentListSelection;
		}
		else
		{
			if(SelectedElement is DebugLoginEntry)	// Whatever it is now, we don't want to revert to it later
				MostRecentListSelection = (DebugLoginEntry)SelectedElement;
			SelectedElement = (MostRecentNonListSelection == null) 
								? InitialSelectedElement 
								: MostRecentNonListSelection;
		}
	}
	/// <summary>
	/// The boolean flags sort true first because the comparison is b against a; environment and
	/// names sort ascending. For example, a local user is placed before any config-only account,
	/// and among local users the main one comes first.
	/// </summary>
	int CompareDataEntries(LoginEntry a, LoginEntry b)
	{
		if(a.LocalUser != b.LocalUser) return b.LocalUser.CompareTo(a.LocalUser);
		if(a.MainLocalUser != b.MainLocalUser) return b.MainLocalUser.CompareTo(a.MainLocalUser);
		if(a.IsDefaultConfigEntry != b.IsDefaultConfigEntry) return b.IsDefaultConfigEntry.CompareTo(a.IsDefaultConfigEntry);
		if(a.BelongsToMe != b.BelongsToMe) return b.BelongsToMe.CompareTo(a.BelongsToMe);
		if(a.Environment != b.Environment) return a.Environment.CompareTo(b.Environment);
		if(a.HeroName != b.HeroName) return string.Compare(a.HeroName, b.HeroName);
		return a.UserName.CompareTo(b.UserName);
	}

	/// <summary>
	/// Merges one config account into DataEntries. A new record takes the config's name, while an
	/// existing record only takes it when it has none. The two flags are OR-ed, so a true from any
	/// source for the same account is never cleared.
	/// </summary>
	void AddConfigEntry(GoWConfigEntry cfgEntry)
	{
		GoWConfigData configData = GoWConfig.Inst.Data;
		LoginEntry entry = DataEntries.Find(el => el.UserName == cfgEntry.Username && el.Password == cfgEntry.Password && el.Environment == cfgEntry.Environment);
		if(!configData.EnvironmentsShownInDebugLoginMenu.Contains(cfgEntry.Environment))
		{
			return;
		}

		if(entry == null)
		{
			entry = new LoginEntry();
			entry.UserName = cfgEntry.Username;
			entry.Password = cfgEntry.Password;
			entry.Environment = cfgEntry.Environment;
			entry.HeroName = cfgEntry.RefName;
			DataEntries.Add(entry);
		}
		else if(string.IsNullOrEmpty(entry.HeroName) && !string.IsNullOrEmpty(cfgEntry.RefName))
		{
			entry.HeroName = cfgEntry.RefName;
		}
		// The default flag matches on username only, so records of that username in other
		// environments are flagged too.
		entry.IsDefaultConfigEntry |= GoWConfig.Inst.ActiveEntry.Username == cfgEntry.Username;
		entry.BelongsToMe |= cfgEntry.BelongsToMe;
	}

	/// <summary>
	/// Runs after all config entries in RefreshAsync, so local save data overwrites the hero name
	/// and always marks the record as the player's own local user.
	/// </summary>
	void AddLocalUser(LocalUser localUser)
	{
		GoWConfigData configData = GoWConfig.Inst.Data;
		if(!configData.EnvironmentsShownInDebugLoginMenu.Contains(localUser.Environment))
			return;

		LoginEntry entry = DataEntries.Find(el => el.UserName == localUser.Username && el.Password == localUser.Password && el.Environment == localUser.Environment);
		if(entry == null)
		{
			entry = new LoginEntry();
			entry.UserName = localUser.Username;
			entry.Password = localUser.Password;
			entry.Environment = localUser.Environment;
			DataEntries.Add(entry);
		}
		entry.HeroName = localUser.HeroName;
		entry.BelongsToMe = true;
		entry.LocalUser = true;
		entry.MainLocalUser = localUser.Main;
	}

	/// <summary>
	/// Waits a frame at a time until local save is ready, destroys the old rows, rebuilds and sorts
	/// the data, then lays out new rows.
	/// </summary>
	private IEnumerator RefreshAsync()
	{
		// Load local users
		while (!GWLocalSave.Inst.Ready)
		{
			yield return null;
		}
		GWLocalSave.Inst.LoadUsers();

		// Destroy existing list
		if(ListEntries == null)
			ListEntries = new List<DebugLoginEntry>();
		for(int i = 0; i < ListEntries.Count; i++)
			Destroy(ListEntries[i].gameObject);
		ListEntries.Clear();

		// Generate data objects from local users and config user and env settings lists
		DataEntries = new List<LoginEntry>();
		if(GoWConfig.Inst.Data.Entries != null)
		{
			for(int i = 0; i < GoWConfig.Inst.Data.Entries.Count; i++)
				AddConfigEntry(GoWConfig.Inst.Data.Entries[i]);
		}
		if(GWLocalSave.Inst.UserList.UserList != null)
		{
			for(int i = 0; i < GWLocalSave.Inst.UserList.UserList.Count; i++)
				AddLocalUser(GWLocalSave.Inst.UserList.UserList[i]);
		}
		DataEntries.Sort(CompareDataEntries);

		// Instantiate new list
		for(int i = 0; i < DataEntries.Count; i++)
		{
			DebugLoginEntry entry = ListRoot.InstantiateChild(EntryPrefab);
			entry.InitFromData(DataEntries[i]);
			entry.OnClick.Add(new EventDelegate(OnConfirmSelectedEntry));
			// Rows are placed 140 units apart going down: row 2 sits at y = -280.
			Vector3 position = new Vector3(0f, i * -140f, 0f);
			entry.transform.localPosition = position;
			entry.gameObject.SetActive(true);
			entry.Selected = false;
			ListEntries.Add(entry);
			// Neighbouring rows are linked for up/down navigation; the first row has no LinkUp and
			// the last has no LinkDown.
			if(i > 0)
			{
				ListEntries[i].LinkUp = ListEntries[i-1];
				ListEntries[i-1].LinkDown = ListEntries[i];
			}
		}
		if(ListEntries.Count > 0)
			MostRecentListSelection = ListEntries[0];
		ListView.UpdateScrollbars(true);
		ListView.ResetPosition();
	}

	#endregion
	#region Input

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if (controllerEvent.IsPressedEvent && controllerEvent.Button == GameController.Buttons.North)
		{
			ToggleListSelected();
			return true;
		}
		return base.OnControllerEvent(controllerEvent);
	}

	#endregion
	#region Update
	/// <summary>
	/// Shows a row's display group only while its world-space y is under 0.55, so rows scrolled
	/// above that line are hidden.
	/// </summary>
	protected void Update()
	{
		// Enable only the entries you can see and only if they're not (too) below the scroll view
		for (int i = ListEntries.Count, j = 0; j < i; j++)
		{
			DebugLoginEntry entry = ListEntries[j];
			float y = entry.transform.position.y;
			entry.DisplayGroup.SetActive(y < 0.55f);
		}
	}
	#endregion
	#region On Button Handlers

	/// <summary>
	/// Acts only when the selection is a list row; a confirm while a non-list element is selected
	/// does nothing. Old user data and loader status are cleared before the new credentials and
	/// environment are set. After that the menu is popped and the world map pushed.
	/// </summary>
	public void OnConfirmSelectedEntry()
	{
		DebugLoginEntry listEntry = SelectedElement as DebugLoginEntry;
		if (listEntry != null)
		{
			//this is a deserialize operation.
			//Need to make sure the json wrong user's progress all will be removed.
			GWGameState.Inst.NullifyUserData();
            GWLoaderMgr.Inst.ClearAllLoadersStatus();
            if (GWGameState.Inst.UserCredentials == null)
				GWGameState.Inst.UserCredentials = new Credentials();
			GWGameState.Inst.UserCredentials.username = listEntry.Data.UserName;
			GWGameState.Inst.UserCredentials.password = listEntry.Data.Password;
			GoWApplication.SetEnvironment(listEntry.Data.Environment);
			MenuSystem.PopActiveMenu(true);
			GWMusicStateManager.Inst.State = GWMusicStateManager.eState.EVENT_WORLDMAP;
			GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(GWMenuSuperSystem.Inst.WorldMapPrefab);
		}
	}

	public void OnLaunchLocalMain()
	{
		GWMaster.Inst.LaunchLocalMain();
	}

	/// <summary>
	/// A new user always starts in the config's default new-user environment.
	/// </summary>
	public void OnCreateNewUser()
	{
		GoWApplication.eEnvironment newEnv = GoWConfig.Inst.Data.DefaultNewUserEnvironment;
		GoWApplication.SetEnvironment(newEnv);
		DoWithLoadingScreen(GWMaster.Inst.CreateNewUser());
	}

	public void OnRefreshList()
	{
		DoWithLoadingScreen( StartCoroutine(RefreshAsync()) );
	}

	public void OnAddLocalUser()
	{
		DoWithLoadingScreen(StartCoroutine(AddLocalUserAsync()));
	}

	/// <summary>
	/// Reads the username, password and environment from the labels, logs in with them through the
	/// login loader, then rebuilds the list.
	/// </summary>
	private IEnumerator AddLocalUserAsync()
	{
		string envText = EnvironmentLabel.GetText();
		string usernameText = UsernameLabel.GetText();
		string passwordText = PasswordLabel.GetText();
		if(usernameText.Length != 12)
		{
			MessageDialog.ShowMessage("Invalid Username Length", string.Format("Usernames have 12 alphanumeric characters. You passed in a Username name with {0} characters.", usernameText.Length), "[OK]");
		}
		if(passwordText.Length != 12)
		{
			MessageDialog.ShowMessage("Invalid Password Length", string.Format("Passwords have 12 alphanumeric characters. You passed in a Password with {0} characters.", passwordText.Length), "[OK]");
		}
		GoWApplication.eEnvironment env = GoWApplication.eEnvironment.Dev;
		int envidx;
		// A number is cast straight to the enum if it lies between Local and Production inclusive.
		// Otherwise the first letter is checked case-insensitively, so "staging" gives Staging and
		// "x" shows an error and stops.
		if(int.TryParse(envText, out envidx))
		{
			if(envidx < (int)GoWApplication.eEnvironment.Local || envidx > (int)GoWApplication.eEnvironment.Production)
			{
				MessageDialog.ShowMessage("Invalid Environment Index", string.Format("You passed in an environment index of '{0}'. Only valid values for indices are -1(Local) 0(Dev) 1(Staging) 2(Production)", envidx), "[OK]");
				yield break;
			}
			env = (GoWApplication.eEnvironment)envidx;
		}
		else if(envText.ToUpper().StartsWith("L"))
		{
			env = GoWApplication.eEnvironment.Local;
		}
		else if(envText.ToUpper().StartsWith("D"))
		{
			env = GoWApplication.eEnvironment.Dev;
		}
		else if(envText.ToUpper().StartsWith("S"))
		{
			env = GoWApplication.eEnvironment.Staging;
		}
		else if(envText.ToUpper().StartsWith("P"))
		{
			env = GoWApplication.eEnvironment.Production;
		}
		else
		{
			MessageDialog.ShowMessage("Invalid Environment Name", string.Format("You passed in an environment name of {0}. Valid values should start with L(Local) D(Dev) S(Staging) or P(Production", envText), "[OK]");
			yield break;
		}
		// A local user with the same username, password and environment already saved stops the
		// add with a dialog.
		var existingUser = GWLocalSave.Inst.UserList.UserList.Find(el => el.Username == usernameText && el.Password == passwordText && el.Environment == env);
		if(existingUser != null)
		{
			MessageDialog.ShowMessage("Local User Exists", string.Format("The local with Username {0} and Password {1} already exists. Their hero's name is {2}", usernameText, passwordText, existingUser.HeroName), "[OK]");
			yield break;
		}

		GWGameState.Inst.UserCredentials = new Credentials();
		GWGameState.Inst.UserCredentials.username = usernameText;
		GWGameState.Inst.UserCredentials.password = passwordText;
		GoWApplication.SetEnvironment(env);

		// Call login loader
		GWLoginLoader loginLoader = GWLoginLoader.Inst;
		yield return loginLoader.Load();

		yield return StartCoroutine(RefreshAsync());
	}
	#endregion
}
