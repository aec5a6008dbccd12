using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Script to control guild recruit page.
/// </summary>
public class GuildAdminRecruitTab : GuildAdminMenuTab 
{
	///////////////////////////////////////////
	//////////////Public Memebers//////////
	/////////////////////////////////////////
	public const int NUM_GUILD_STYLES = 4;
	public GWButton RecruitMessageButton;
	public GWButton LevelRequirementDropDownButton;
	public DropDownOptionsMenu DropDownMenuPrefab;
	public GWToggle InviteOnlyToggle;

	public GWSlider GuildStyleSlider;

	public GWButton InviteButton;
	public GWMenu InviteMenuPrefab;

	///////////////////////////////////////////
	// Private Members //////////
	/////////////////////////////////////////
	protected int[] LevelRequirements;
	protected List<DropDownOptionsMenu.Option> LevelRequirementOptions;
	protected int RecruitmentMessageCharacterLimit; // Maximum characters of the recruit message.

	///////////////////////////////////////////
	//Values returned if the menu refreshes//////////
	/////////////////////////////////////////
	public string GuildRecruitmentMessageOnPush { get; protected set; }
	public int LevelRequirementOnPush { get; protected set; }
	public int GuildStyleOnPush { get; protected set; }
	public bool InviteOnlyOnPush { get; protected set; }
	
	protected bool IsBusy = false; // something that needs some time on its own, and delays input

	public override bool InputBlocked
	{
		get
		{
			return base.InputBlocked || IsBusy;
		}
	}

	/////////////////////////////////////////
	//Parent Menu Overrides//////////
	/////////////////////////////////////////

	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);

		if(GuildData == null)
		{
			return;
		}

		// Set up the current data.
		GuildRecruitmentMessageOnPush = GuildData.GetRecruitmentMessage();
		LevelRequirementOnPush        = GuildData.PlayerLevelRequirement;
		GuildStyleOnPush              = GuildData.GuildStyle;
		InviteOnlyOnPush              = GuildData.InviteOnly > 0 ? true : false;

		RecruitmentMessageCharacterLimit = 100;

		if(GWGameState.Inst != null && GWGameState.Inst.Features != null && GWGameState.Inst.Features.GuildRecruitMessageLimit > 0)
		{
			RecruitmentMessageCharacterLimit = GWGameState.Inst.Features.GuildRecruitMessageLimit;
		}

		SetUpButtons();
	}
	
	protected void SetUpButtons()
	{
		GWUserData user = GWGameState.Inst.UserData;
		LocalizationMgr loc  = LocalizationMgr.Inst; // shortcut to localize with

		// Setup recruit message button.
		RecruitMessageButton.Init(Menu);
		RecruitMessageButton.Label.TextId(GuildRecruitmentMessageOnPush);

		if(LevelRequirements == null || LevelRequirements.Length <= 0)
		{
			// The level list is taken from the features only when none is set already, so a list
			// assigned beforehand is kept.
			LevelRequirements = GWGameState.Inst.Features.GetGuildLevelRequirement();
		}

		// create options for drop down.
		LevelRequirementOptions = new List<DropDownOptionsMenu.Option>(LevelRequirements.Length);

		// set up our options.
		for(int i = 0; i < LevelRequirements.Length; ++i)
		{
			// copy in value as closure.
			int levelRequirement = LevelRequirements[i];

			LevelRequirementOptions.Add(new DropDownOptionsMenu.Option(HelperFunctions.LocalizeInt(levelRequirement), ()=>
			{
				// User select level requirement.
				GuildData.PlayerLevelRequirement = levelRequirement;

				// Update label
				LevelRequirementDropDownButton.Label.text = HelperFunctions.LocalizeInt(levelRequirement);

				// Close menu.
				if(GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() as DropDownOptionsMenu != null)
				{
					GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopActiveMenu();
				}
				
			}));
		}

		// Level Requirements
		LevelRequirementDropDownButton.Init(Menu);
		LevelRequirementDropDownButton.Label.text = HelperFunctions.LocalizeInt(LevelRequirementOnPush);

		// Guild Style.
		GuildStyleSlider.Init(Menu);
		// Style maps to slider value as style / 4, so style 2 gives 0.5; SaveRequired reverses
		// this with rounding.
		GuildStyleSlider.SliderValue = (float)GuildStyleOnPush / (float)NUM_GUILD_STYLES;

		// InviteOnly button.
		InviteOnlyToggle.Toggled = InviteOnlyOnPush;
		// The toggle writes straight to GuildData; SaveRequired only detects the difference.
		InviteOnlyToggle.OnToggle += (toggled) => { GuildData.InviteOnly = toggled ? 1 : 0; };

		// Invite button

		bool hasRecruitPermission = user.GuildRank <= 4;

		InviteButton.Disabled = !hasRecruitPermission;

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
		// We dont need to refresh any data
	}
	
	public override bool SaveRequired()
	{
		// Get the slider amount.
		var style = Mathf.RoundToInt(GuildStyleSlider.SliderValue * NUM_GUILD_STYLES);
		GuildData.GuildStyle = style;

		// Check if any change was made
		if(GuildData.RecruitmentMessage != GuildRecruitmentMessageOnPush)
		{
			GuildData.RecruitmentMessage = RecruitMessageButton.Label.text;
			
			return true;
		}
		
		if(GuildData.GuildStyle != GuildStyleOnPush)
		{
			return true;
		}
		
		if(GuildData.PlayerLevelRequirement != LevelRequirementOnPush)
		{
			return true;
		}
		
		
		// InviteOnly is stored as an int; any positive value counts as on.
		if(GuildData.InviteOnly  > 0 != InviteOnlyOnPush)
		{
			return true;
		}
		
		return base.SaveRequired();
	}

	/// <summary>
	/// Overrode to update the dpad buttons after entering menu.
	/// </summary>
	public override bool OnControllerEvent (ControllerEvent controllerEvent)
	{
		// Performing linking of dpad, maybe not need it since this is performed on activate.
		if(controllerEvent.IsDPadButton)
		{
			GameController.Buttons d = controllerEvent.Button;
			GWMenuElement thisElement = Menu.SelectedElement;

			if(thisElement != null)
			{
				HelperFunctions.LinkControllerButtons(thisElement, HelperFunctions.GetLinkedMenuElement(thisElement, d), d);
			}
		}

		// Check the guild slider
		if(GuildStyleSlider.Selected)
		{
			if(controllerEvent.Button == GameController.Buttons.DPadLeft || controllerEvent.Button == GameController.Buttons.DPadRight)
			{
				int sign = controllerEvent.Button == GameController.Buttons.DPadLeft ? -1 : 1;
				// One step is 1 / 4 = 0.25 of the slider, one guild style per d-pad press.
				float move = (1f / GuildAdminRecruitTab.NUM_GUILD_STYLES) * sign;
				GuildStyleSlider.SliderValue += move;
			}
		}

		return base.OnControllerEvent (controllerEvent);
	}

	///////////////////////////////////////////
	//Unity Interface Callbacks//////////
	/////////////////////////////////////////
	
	public void OnRecruitMessageButtonPressed()
	{
		OpenRecruitMessageDialog(RecruitMessageButton.Label.text);
	}

	// new dialog to edit the recruit message.
	protected void OpenRecruitMessageDialog(string defaultText)
	{
		MessageDialog.LayoutData dialogLayout = new MessageDialog.LayoutData();
		dialogLayout.DialogType = MessageDialog.LayoutData.DialogTypes.Input;
		dialogLayout.DefaultInputText = defaultText;
		dialogLayout.InputFieldCharacterLimit = RecruitmentMessageCharacterLimit;
		dialogLayout.InputFieldLength = 1300;

		MessageDialog.ShowMessage("[GUILD_RECRUIT_HEADING]",LocalizationMgr.GetText("[GUILD_RECRUIT_CHANGE_INFO]", RecruitmentMessageCharacterLimit), "[CANCEL]", "[OK]", null, dialogLayout, OnRecruitMessageUpdated);
	}

	/// <summary>
	/// Called when recruit message is updated.
	/// </summary>
	protected void OnRecruitMessageUpdated(int result, string textSentBack)
	{
		if(result != 1)
		{
			return;
		}
		
		bool updateRecruitMessage = false;
		
		string recruitMessageString = textSentBack;

		// An empty result shows an error and reopens the dialog with the same empty text.
		if(!string.IsNullOrEmpty(recruitMessageString))
		{
			// Trim Whitespace so that it doesn't count in length.
			recruitMessageString = recruitMessageString.Trim();
			
			bool validMessage = true;

			// Check size, profanity and invalid characters.
			if(recruitMessageString.Length > RecruitmentMessageCharacterLimit)
			{
				// Not a valid message
				validMessage = false;
			}
			else if(ProfanityCheck.IsProfane(recruitMessageString))
			{
				// Person is naughty, bad, naughty, isn't he?
				validMessage = false;
			}
			else if(ProfanityCheck.HasInvalidCharacters(recruitMessageString))
			{
				// Invalid characters, sorry.
				validMessage = false;
			}
			
			// if the message is valid, then update the recruit message.
			if(validMessage)
			{
				// A valid message equal to the current one is not written, so no change is
				// recorded.
				if(recruitMessageString != GWGameState.Inst.GuildData.RecruitmentMessage)
				{
					updateRecruitMessage = true;
				}
			}
			// if the message is invalid, display information about the limit.
			else
			{
				// message is invalid.
				string invalidLengthMessage = LocalizationMgr.GetText("[GUILD_RECRUIT_IS_INVALID]", RecruitmentMessageCharacterLimit);

				MessageDialog.ShowMessage("[ERROR]", invalidLengthMessage, "[OK]", null, (MessageDialog.Delegate)
				                          ((results) =>
				 {
					// Open up guild recruit message dialog.
					OpenRecruitMessageDialog(recruitMessageString);
				 }), null, null, null);
			}
		}
		else
		{
			// empty description.
			MessageDialog.ShowMessage("[ERROR]", "[EMPTY_DESCRIPTION]", "[OK]", null, (MessageDialog.Delegate) ((results) =>
			{
				// Open up guild recruit message dialog.
				OpenRecruitMessageDialog(recruitMessageString);
			}), null, null, null);
		}

		// If we are supposed to update the recruit message, do so here.
		if(updateRecruitMessage)
		{
			GuildData.RecruitmentMessage = recruitMessageString;
			RecruitMessageButton.Label.text = recruitMessageString;
		}
	}

	// on level req button pressed.
	public void OnLevelRequirementsButtonPressed()
	{
		// Pass Last Default button index.
		var closestIndex = HelperFunctions.ClosestIndex(ref LevelRequirements, GuildData.PlayerLevelRequirement);

		// We want to open a drop down menu at the button position.
		Vector3 dropMenuPosition = GetDropMenuPosition(LevelRequirementDropDownButton);


		DropDownOptionsMenu.InitData data = new DropDownOptionsMenu.InitData(LevelRequirementOptions, dropMenuPosition, LevelRequirementDropDownButton.Background.width, closestIndex);

		GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(DropDownMenuPrefab, null, false, false, data);
	}

	public void OnInviteButtonPressed()
	{
		GWUserData user = GWGameState.Inst.UserData;

		bool hasRecruitPermission = user.GuildRank <= 4;

		if(!hasRecruitPermission)
		{
			// Show a message saying to talk to guild leader.
			MessageDialog.ShowMessage("[SORRY]", "[ERROR_GUILD_PERMISSION]", "[OK]");		
			return;
		}

		int maxMembers = GuildData.GetMaxMembers();
		int totalMembers  = GuildData.TotalMembers;
		
		// determine if the guild is already full
		bool guildFull = totalMembers >= maxMembers;

		if(guildFull)
		{
			// Show a message saying the guild is full.
			MessageDialog.ShowMessage("[GUILD_FULL]", "[CANNOT_SEND_INVITE_AS_GUILD_IS_FULL]", "[OK]");		
			return;
		}
		
		if(InviteMenuPrefab != null)
		{
			ParentGuildAdminMenu.MenuSystem.PushMenu(InviteMenuPrefab);
		}
	}

	private Vector3 GetDropMenuPosition(GWButton dropMenuButton)
	{
		// We want to open a drop down menu at the button position.
		
		// Get position.
		Vector3 position = Menu.MenuSystem.transform.InverseTransformPoint(dropMenuButton.transform.position);
		
		// Adjust Position.
		var xOffset = (dropMenuButton.Background.pivotOffset.x - 0.5f) * dropMenuButton.Background.width;
		position -= new Vector3(xOffset, dropMenuButton.Background.height / 2f);
		
		return position;
	}
}
