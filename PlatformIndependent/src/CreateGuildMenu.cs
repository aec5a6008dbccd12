/*
 * Lets the player type a guild name, checks it as they type, and creates a guild with it for a
 * gold cost. A coroutine started in Start watches the label every frame, trims the name and caps
 * it at 20 characters. When the lowercased name changes, it runs local checks and then, for names
 * not yet confirmed, a server lookup whose returned names are cached in FoundGuildNames.
 * ProcessingName blocks input while a check is in flight, and NameIsGood plus the three status
 * groups report the outcome. Creation waits for any check to finish, requires NameIsGood, then
 * sends the request and replaces this menu with the guild popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CreateGuildMenu : GWMenu
{
	public UILabel GuildNameLabel;
	public GWInputField InputField;
	public GWButton Button0;
	public GWButton Button1;
	public GameObject TooShortGroup;
	public GameObject UnavailableGroup;
	public GameObject AvailableGroup;

	public GWMenu GuildHubPrefab;

	public GWButtonCurrency CreateButton;

	/// <summary>
	/// Lowercased names the server reported as existing; CheckName rejects any name in this list.
	/// </summary>
	public List<string> FoundGuildNames { get; private set; }
	/// <summary>
	/// Lowercased names that already passed a server lookup, so retyping one skips the request.
	/// </summary>
	public List<string> CheckedGuildNames { get; private set; }
	public bool NameIsGood { get; private set; }
	/// <summary>
	/// True while UpdateLoop is checking a changed name, including while it waits on the server; it
	/// blocks controller input and makes CreateAsync wait.
	/// </summary>
	public bool ProcessingName { get; private set; }


	public override bool InputBlocked
	{
		get { return base.InputBlocked || ProcessingName; }
	}


	void Start()
	{
		GuildNameLabel.TextId(string.Empty);
		FoundGuildNames = new List<string>();
		CheckedGuildNames = new List<string>();
		
		CreateButton.SetCurrency(new GWButtonCurrency.RewardCost(RewardType.Gold, GWGameState.Inst.EconomyModel.CreateGuild_Gold), false);
		StartCoroutine(UpdateLoop());
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if (InputBlocked)
		{
			return true;
		}

		if (controllerEvent.IsConfirmButton)
		{
			// if the keyboard is open, make sure this passes through
			if (SelectedElement == InputField)
			{
				return InputField.OnControllerEvent(controllerEvent);
			}

			return base.OnControllerEvent(controllerEvent);
		}
		else if (controllerEvent.IsBackButton)
		{
			// Back while the input field is selected is consumed without closing. The close
			// coroutine runs on GWMaster rather than this menu, so removing this menu does not
			// stop it.
			if (SelectedElement != InputField)
			{
				GWMaster.Inst.StartCoroutine(CallResultsDelegateAfterPopping(-1));
			}
		}
		else
		{
			return base.OnControllerEvent(controllerEvent);
		}

		return true;
	}

	protected virtual IEnumerator CallResultsDelegateAfterPopping(int result)
	{
		// pop up the very top menu
		if (MenuSystem.GetTopMenu() == this)
		{
			yield return MenuSystem.PopActiveMenu(true);
		}
		// if the top is another menu, just remove it without changing the active one
		else
		{
			yield return MenuSystem.RemoveMenu(this);
		}
	}

	IEnumerator UpdateLoop()
	{
		string prevName = GuildNameLabel.GetText().ToLower();
		bool nameIsGoodish = false;
		while (true)
		{
			string currentGuildName = GuildNameLabel.GetText().Trim();
			// A 23-character entry is cut to its first 20 characters, trimmed again and written
			// back to the label.
			if (currentGuildName.Length > 20)
			{
				currentGuildName = currentGuildName.Substring(0, 20).Trim();
				GuildNameLabel.text = currentGuildName;
			}
			string curName = currentGuildName.ToLower();
			
			// Work happens only when the lowercased name changes, so edits that only change letter
			// case never trigger a new check.
			if (prevName != curName)
			{
				ProcessingName = true;
				NameIsGood = false;

				// A name failing length, character, profanity or cached-name rules never reaches
				// the server.
				nameIsGoodish = CheckName(curName);
				prevName = curName;

				if (nameIsGoodish)
				{
					if (!CheckedGuildNames.Contains(curName))
					{
						// The player may keep typing while this request is pending.
						yield return GWDownloadGuildNamesLoader.DoRequest(curName);
						GWDownloadGuildNamesLoader.Data result = GWDownloadGuildNamesLoader.Inst.LoadResult;
						// Every returned name is cached lowercased, so the CheckName call below
						// can reject the typed name if the server listed it.
						foreach (GuildName guildName in result.result.GuildNames)
						{
							if (!FoundGuildNames.Contains(guildName.Name.ToLower()))
							{
								FoundGuildNames.Add(guildName.Name.ToLower());
							}
						}

						// make sure this result matches what we're currently typing
						if (prevName == GuildNameLabel.GetText().ToLower().Trim() &&
						    CheckName(prevName))
						{
							NameIsGood = true;
							CheckedGuildNames.Add(prevName);
							AvailableGroup.SetActive(true);
						}
					}
					else
					{
						NameIsGood = true;
						AvailableGroup.SetActive(true);
					}
				}
				
			}

			// Reached every frame, including frames with no change, which releases input once a
			// check ends.
			ProcessingName = false;

			yield return HelperFunctions.waitForEndOfFrame;
		}
	}

	/// <summary>
	/// Hides all three status groups, then shows one when a rule fails; TooShortGroup covers both
	/// fewer than 6 characters and disallowed characters. Callers pass a lowercased name to match
	/// the cache.
	/// </summary>
	bool CheckName(string name)
	{
		TooShortGroup.SetActive(false);
		UnavailableGroup.SetActive(false);
		AvailableGroup.SetActive(false);
		if (name.Length < 6 || HasInvalidCharacters(name))
		{
			TooShortGroup.SetActive(true);
			return false;
		}
		if (ProfanityCheck.IsProfane(name))
		{
			UnavailableGroup.SetActive(true);
			return false;
		}
		if (FoundGuildNames.Contains(name))
		{
			UnavailableGroup.SetActive(true);
			return false;
		}

		return true;
	}

	/// <summary>
	/// Returns true if any character is outside the allowed set below or appears in the banned list
	/// from Features; with no game state, no Features or an empty list, only the allowed set
	/// applies.
	/// </summary>
	bool HasInvalidCharacters(string guildName)
	{
		// step 1: check for invalid characters
		const string FontCharacterString = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ 0123456789!#$%&\'()*+,-.\\/:;<=>?{|}`^_ÀÁÂÄÃÅÇÈÉÊËÌÍÎÏÑÒÓÔÖÕÙÚÛÜÝàáâäãåçèéêëìíîïñòóôöõùúûüýÿÆæßØøÞþµÐð¢£¥¿¡©®";
		string banned = (GWGameState.Inst != null && GWGameState.Inst.Features != null) ? GWGameState.Inst.Features.Invalid_Characters : string.Empty;
		if (string.IsNullOrEmpty(banned))
		{
			banned = string.Empty;
		}

		for (int c = 0; c < guildName.Length; ++c)
		{
			string thisChar = guildName[c].ToString();
			if (!FontCharacterString.Contains(thisChar))
			{
				return true;
			}
			if (banned.Contains(thisChar))
			{
				return true;
			}
		}

		return false;
	}

	public void OnClickCreate()
	{
		// A null Id or the value "none" counts as not being in a guild.
		if (GWGameState.Inst.GuildData != null &&
			GWGameState.Inst.GuildData.Id != null &&
			GWGameState.Inst.GuildData.Id != "none")
		{
			MessageDialog.ShowMessage("DEBUG", "You're in a guild already.", "[OK]", null);
			return;
		}

		// Runs on GWGameState, so the coroutine keeps going after this menu is popped.
		GWGameState.Inst.StartCoroutine(CreateAsync());
	}

	IEnumerator CreateAsync()
	{
		// Waits for a pending name check so NameIsGood matches the current text.
		while (ProcessingName)
		{
			yield return HelperFunctions.waitForEndOfFrame;
		}

		if (!NameIsGood)
		{
			MessageDialog.ShowMessage("[ERROR]", "[INVALID_GUILD_NAME]", "[OK]", null);
			yield break;
		}

		yield return DoWithLoadingScreen(GWCreateGuildLoader.DoRequest(GuildNameLabel.GetText().Trim()));


		GuildData guild = GWGameState.Inst.GuildData;

		// A non-null GuildData after the request is taken as success: an analytics event is sent,
		// the guild popup opens, and the guild-none menu and this menu are removed from the
		// background. Otherwise the menu stack returns to its bottom menu.
		if (guild != null)
		{
			Port.GenericObject guildEventParm = guild.GetBaseDeltaDNAEvent();
			Port.GoWUtilities.SendEvent("guildCreated", guildEventParm);

			GWMenuSystem menuSystem = GWMenuSuperSystem.Inst.PrimaryMenuSystem;
			yield return GWMenuSuperSystem.Inst.LaunchGuildPopupMenu();
			GWMenu guildNoneMenu = menuSystem.FindMenuByType(typeof(GuildNoneMenu));
			if (null != guildNoneMenu)
			{
				menuSystem.PopBackgroundMenu(guildNoneMenu);
			}
			
			menuSystem.PopBackgroundMenu(this);
		}
		else
		{
			MenuSystem.PopToBottomMenu();
		}
	}
}
