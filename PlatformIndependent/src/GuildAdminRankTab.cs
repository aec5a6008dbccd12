using UnityEngine;

/// <summary>
/// Admin tab for renaming the guild's five ranks, each with a male and a female title edited
/// through an input dialog.
/// </summary>
public class GuildAdminRankTab : GuildAdminMenuTab
{
	// public members:

	// Connections to UI items in unity
	public GWSizer RankDisplaySizer;
	public GuildRankDisplay GuildRankDisplayPrefab;
	public RankFeature[] RankFeatures;
	public UIWidget BackgroundWidget;

	// values to return to if this menu ever refreshes it's data
	public string[] GuildRankTitlesMaleOnPush
	{
		get;
		protected set;
	}
	public string[] GuildRankTitlesFemaleOnPush
	{
		get;
		protected set;
	}

	[System.Serializable]
	
	public struct RankFeature
	{
		public string[] Features;
	}

	// Protected members:
	protected GuildRankDisplay[] GuildRankDisplays;
	protected int GuildRankCharacterLimit;

	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);

		if(GuildData == null)
		{
			return;
		}

		// grab the male and female titles nad store them off to check for difference on pop
		GuildRankTitlesMaleOnPush = GuildData.RankTitlesMale;
		GuildRankTitlesFemaleOnPush = GuildData.RankTitlesFemale;

		// used To limit characters. updated with features.
		GuildRankCharacterLimit = 16;


		// A positive feature limit overrides the default of 16; zero or less keeps 16.
		if(GWGameState.Inst != null && GWGameState.Inst.Features != null && GWGameState.Inst.Features.GuildRankNameLimit > 0)
		{
			GuildRankCharacterLimit = GWGameState.Inst.Features.GuildRankNameLimit;
		}

		SetUpButtons();
	}

	protected void SetUpButtons()
	{
		LocalizationMgr loc = LocalizationMgr.Inst;

		// keep track of how many ranks there are total.
		int numRanks = 5;
		GuildRankDisplays = new GuildRankDisplay[numRanks];

		// should be the grid where all the slots are parented
		GameObject rankDisplayGridSizer = RankDisplaySizer.gameObject;

		GWMenuElement firstRankElement = null;

		// keep track of the buttons in a grid.
		System.Collections.Generic.List<GWMenuElement>[] AdminButtonGrid = new System.Collections.Generic.List<GWMenuElement>[GuildRankDisplayPrefab.RankNameButtons.Length];

		for(int i = 0; i < numRanks; i++) // rank slots
		{
			int rankSlotIndex = i;

			string[] rankFeatures = null;

			GuildRankDisplay guildRankDisplay = rankDisplayGridSizer.InstantiateChild<GuildRankDisplay>(GuildRankDisplayPrefab);

			// set up the features of the rank
			if(RankFeatures != null && i < RankFeatures.Length)
			{
				rankFeatures = RankFeatures[i].Features;
			}

			// Make sure we have at least an empty array, so we don't need to check for null all the time.
			if(rankFeatures == null)
			{
				rankFeatures = new string[0];
			}

			// get titles of the rank.
			string[] rankTitles = new string[2];
			for(int titleIndex = 0; titleIndex < rankTitles.Length; titleIndex++)
			{
				rankTitles[titleIndex] = GuildData.GetGuildRankTitleName(rankSlotIndex, titleIndex);
			}


			// Init the rank button.
			guildRankDisplay.Init(this);
			// call init after init, so that only control stuff is left for init.
			guildRankDisplay.Init(Menu, i, rankFeatures, GuildData.GetCurrentMembersForRank(i), GuildData.GetMaxMembersForRank(i), rankTitles);

			// setup the rank name button click to open the input dialog.
			for(int buttonIndex = 0; buttonIndex < guildRankDisplay.RankNameButtons.Length; ++buttonIndex)
			{
				var rankButton = guildRankDisplay.RankNameButtons[buttonIndex];

				// rankButton is declared inside the loop, so each delegate keeps its own button
				// rather than the last one.
				EventDelegate.Add(rankButton.OnClick, delegate() {
					OnRankNameButtonPressed(rankButton.Label);
				});

				if(AdminButtonGrid[buttonIndex] == null)
				{
					AdminButtonGrid[buttonIndex] = new System.Collections.Generic.List<GWMenuElement>(numRanks);
				}

				// Only the first button of the first rank is kept as the initial selection.
				if(firstRankElement == null)
				{
					firstRankElement = rankButton as GWMenuElement;
				}

				AdminButtonGrid[buttonIndex].Add(rankButton);				
			}

			GuildRankDisplays[i] = guildRankDisplay;


		}//end of rank loop

		// select the first button.
		if(firstRankElement != null)
		{
			InitialSelection = firstRankElement;
		}

		HelperFunctions.LinkGamepadNavigationForButtonGrid(AdminButtonGrid, true, false , false);

		// The sizer is refreshed after all displays are created, before their background textures
		// are collected.
		RankDisplaySizer.ForceRefresh();

		UITexture[] guildRankDisplayTextures = new UITexture[GuildRankDisplays.Length];

		for(int i = 0; i < GuildRankDisplays.Length; ++i)
		{
			guildRankDisplayTextures[i] = GuildRankDisplays[i].BackgroundTexture;
		}

		SetBackgrounds(guildRankDisplayTextures, BackgroundWidget, "Guild");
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

	/// <summary>
	/// is there a change made vs the game state stored values when this menu was built?
	/// </summary>
	public override bool SaveRequired()
	{
		bool change = false;

		if(GuildRankDisplays == null)
		{
			return base.SaveRequired();
		}

		// Null snapshots become empty arrays so the comparison below reports every rank as changed
		// instead of throwing.
		if(GuildRankTitlesMaleOnPush == null)
		{
			GuildRankTitlesMaleOnPush = new string[0];
		}

		if(GuildRankTitlesFemaleOnPush == null)
		{
			GuildRankTitlesFemaleOnPush = new string[0];
		}

		string[] testMaleRanks = new string[GuildRankDisplays.Length];
		string[] testFemaleRanks = new string[GuildRankDisplays.Length];

		for(int rankIndex = 0; rankIndex < GuildRankDisplays.Length; rankIndex++)
		{
			var thisDisplay = GuildRankDisplays[rankIndex];

			// go through the labels and see if they are the same.
			for(int buttonIndex = 0; buttonIndex < thisDisplay.RankNameButtons.Length; ++buttonIndex)
			{
				var thisButton = thisDisplay.RankNameButtons[buttonIndex];

				// The button index is taken as the gender, so button 0 and 1 must stay in the
				// order of Avatar.Genders; any further button matches no case and is ignored.
				switch((Avatar.Genders)buttonIndex)
				{
				case Avatar.Genders.Male:
					testMaleRanks[rankIndex] = thisButton.Label.text;
					break;
				case Avatar.Genders.Female:
					testFemaleRanks[rankIndex] = thisButton.Label.text;
					break;
				}
			}

			// check to see if the male rank label is different.
			if(rankIndex >= GuildRankTitlesMaleOnPush.Length || GuildRankTitlesMaleOnPush[rankIndex] != testMaleRanks[rankIndex])
			{
				change = true;
			}
			// same with the female ranks
			else if(rankIndex >= GuildRankTitlesFemaleOnPush.Length || GuildRankTitlesFemaleOnPush[rankIndex] != testFemaleRanks[rankIndex])
			{
				change = true;
			}
		}


		// If there was a change, we need to save the data.

		if(change == true)
		{
			this.GuildData.RankTitlesMale = testMaleRanks;
			this.GuildData.RankTitlesFemale = testFemaleRanks;

			return true;
		}

		return base.SaveRequired();
	}

	/// <summary>
	/// When one of the rank name buttons is pressed, open up a popup to edit.
	/// </summary>
	public void OnRankNameButtonPressed(UILabel label)
	{
		OpenRankNameDialog(label.text, label);
	}

	// Open up a dialog to enter in new rank name.
	protected void OpenRankNameDialog(string defaultText, UILabel label)
	{
		MessageDialog.LayoutData dialogLayout = new MessageDialog.LayoutData();
		dialogLayout.DialogType = MessageDialog.LayoutData.DialogTypes.Input;
		dialogLayout.DefaultInputText = defaultText;
		dialogLayout.InputFieldCharacterLimit = GuildRankCharacterLimit;
		dialogLayout.InputFieldLength = 774;

		// pass in a reference back to the delegate
		MessageDialog.InputDelegate delegateRef = (result, textSentBack) =>
		{
			if(result == 1) // yes pressed
			{
				bool updateRankName = false;

				string newRankNameString = textSentBack;

				// Check if there is a name.
				if(!string.IsNullOrEmpty(newRankNameString))
				{
					// Trim Whitespace so that it doesn't count in length.
					newRankNameString = newRankNameString.Trim();

					bool validName = true;

					// Check size, profanity and invalid characters.
					if(newRankNameString.Length > GuildRankCharacterLimit)
					{
						// name is to long.
						validName = false;
					}
					else if(ProfanityCheck.IsProfane(newRankNameString))
					{
						// Person is naughty, bad, naughty, isn't he?

						validName = false;
					}
					else if(ProfanityCheck.HasInvalidCharacters(newRankNameString))
					{
						// Invalid characters, sorry.
						validName = false;
					}

					// if the name is valid, then update the rank.
					if(validName)
					{
						updateRankName = true;
					}
					else
					{
						// name is invalid.
						string invalidLengthMessage = LocalizationMgr.GetText("[RANK_TITLE_IS_INVALID]", GuildRankCharacterLimit);

						MessageDialog.ShowMessage("[ERROR]", invalidLengthMessage, "[OK]", null, (MessageDialog.Delegate) 
						                          ((results) =>
						 {
							// Reopens with the rejected text so the player can edit it rather than
							// start over.
							OpenRankNameDialog(newRankNameString, label);
						 }), null, null, null);
					}
				}
				else
				{
					// no name.
					MessageDialog.ShowMessage("[ERROR]", "[EMPTY_DESCRIPTION]", "[OK]", null, (MessageDialog.Delegate) 
					                          ((results) =>
					 {
						OpenRankNameDialog(newRankNameString, label);
					 }), null, null, null);
				}

				// If we are supposed to update the rank name.
				if(updateRankName)
				{
					// Only the label changes here; GuildData is updated later in SaveRequired.
					label.text = newRankNameString;
				}
			}
		};

		MessageDialog.ShowMessage("[RANK_TITLE]", LocalizationMgr.GetText("[RANK_TITLE_CHANGE_INFO]", GuildRankCharacterLimit), "[CANCEL]", "[OK]", null, dialogLayout, delegateRef, null);
	}
}
