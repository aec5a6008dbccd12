/*
 * Lets a guild admin edit the announcement and the weekly gold, seal and trophy requirements, and
 * leave or disband the guild. Init snapshots the current values and the input length limits, then
 * SetUpButtons fills in the labels and enables Leave and Disband. Each edit opens an input dialog
 * whose callback validates the text. Valid text is written to GuildData and the button label;
 * otherwise an error is reported and the dialog reopens with the entered text. SaveRequired
 * compares GuildData with the snapshots, and disbanding runs a server request under a loading
 * screen and reacts to its result.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GuildAdminManageTab : GuildAdminMenuTab
{
	public GWButton AnnouncementButton;
	public GWButton GoldRequirementButton;
	public GWButton SealRequirementButton;
	public GWButton TrophyRequirementButton;

	public GWButton LeaveButton;
	public GWButton DisbandButton;

	protected string AnnouncementOnPush;
	protected int GoldRequirementOnPush;
	protected int SealRequirementOnPush;
	protected int TrophyRequirementOnPush;
	/// <summary>
	/// Maximum announcement length: 140 unless the features data gives a positive value.
	/// </summary>
	protected int AnnouncementCharacterLimit;
	/// <summary>
	/// Maximum number of characters in a requirement entry: 7 unless the features data gives a
	/// positive value.
	/// </summary>
	protected int RequirementCharacterLimit;

	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);

		if (GuildData == null)
		{
			// Without guild data, the snapshots, the limits and the button setup are all skipped.
			return;
		}

		AnnouncementOnPush = GuildData.Announcement;
		GoldRequirementOnPush = GuildData.WeeklyGoldRequirement;
		SealRequirementOnPush = GuildData.WeeklySealRequirement;
		TrophyRequirementOnPush = GuildData.WeeklyTrophyRequirement;

		AnnouncementCharacterLimit = 140;
		RequirementCharacterLimit = 7;
		Features FeatureRef = GWGameState.Inst != null ? GWGameState.Inst.Features : null;
		if (FeatureRef != null)
		{
			if (FeatureRef.Guild_Announcement_Limit > 0)
			{
				AnnouncementCharacterLimit = FeatureRef.Guild_Announcement_Limit;
			}
			if (FeatureRef.GuildRequirementCharLimit > 0)
			{
				RequirementCharacterLimit = FeatureRef.GuildRequirementCharLimit; 
			}
		}

		SetUpButtons();
	}

	protected void SetUpButtons()
	{
		GWUserData userData = GWGameState.Inst.UserData;

		int myRank = userData.GuildRank;
		int totalMembers = GuildData.TotalMembers;

		AnnouncementButton.Label.TextId(AnnouncementOnPush);

		GoldRequirementButton.Init(Menu);
		SetRequirementLabelText(GoldRequirementButton.Label, GoldRequirementOnPush);

		SealRequirementButton.Init(Menu);
		SetRequirementLabelText(SealRequirementButton.Label, SealRequirementOnPush);

		TrophyRequirementButton.Init(Menu);
		SetRequirementLabelText(TrophyRequirementButton.Label, TrophyRequirementOnPush);


		bool hasMembers = totalMembers > 1;
		// Leave is disabled when the guild has one member or fewer.
		LeaveButton.Disabled = !hasMembers;

		bool isLastMember = myRank <= 1;
		// Disband is enabled only when the user's GuildRank is 1 or less.
		DisbandButton.Disabled = !isLastMember;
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

	public override bool SaveRequired()
	{
		// Copies the label text into GuildData before comparing, so calling this also stores the
		// shown announcement. Requirement edits are already in GuildData, written by their dialog
		// callbacks.
		GuildData.Announcement = AnnouncementButton.Label.text;
		if(GuildData.Announcement != AnnouncementOnPush)
		{
			return true;
		}

		if(GuildData.WeeklyGoldRequirement != GoldRequirementOnPush ||
			GuildData.WeeklySealRequirement != SealRequirementOnPush ||
			GuildData.WeeklyTrophyRequirement != TrophyRequirementOnPush)
		{
			return true;
		}
		return base.SaveRequired();
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if (controllerEvent.IsDPadButton)
		{
			var direction = controllerEvent.Button;
			GWMenuElement currentSelectedMenuElement = Menu.SelectedElement;

			if(currentSelectedMenuElement != null)
			{
				// Before the base handling moves the selection, the element linked in the pressed
				// direction is looked up and linked to the current one.
				var linkedMenuElement = HelperFunctions.GetLinkedMenuElement(currentSelectedMenuElement, direction);
				HelperFunctions.LinkControllerButtons(currentSelectedMenuElement, linkedMenuElement, direction);
			}
		}
		return base.OnControllerEvent(controllerEvent);
	}

	// Editing Goals
	public void OnAnnouncementButtonPressed()
	{
		OpenAnnouncementDialog(AnnouncementButton.Label.text);
	}

	protected void OpenAnnouncementDialog(string defaultText)
	{
		MessageDialog.LayoutData data = new MessageDialog.LayoutData();
		data.DialogType = MessageDialog.LayoutData.DialogTypes.Input;
		data.DefaultInputText = defaultText;
		data.InputFieldCharacterLimit = AnnouncementCharacterLimit;
		data.InputFieldLength = 100 * 13;
		// Cancel is passed as the first button and OK as the second; the character limit is passed
		// into the localized explanation text.
		MessageDialog.ShowMessage("[ANNOUNCEMENT]", LocalizationMgr.GetText("[ANNOUNCEMENT_CHANGE_INFO]", AnnouncementCharacterLimit), "[CANCEL]", "[OK]", null, data, OnAnnouncementUpdated);
	}

	protected void OnAnnouncementUpdated(int result, string textSentBack)
	{
		if (result != (int)MessageDialog.Results.OK)
		{
			// Cancel Clicked - just close
			return;
		}

		bool successfulAnnouncement = false;
		string announcementString = textSentBack;
		if (!string.IsNullOrEmpty(announcementString))
		{
			// Trimming happens before the length check, so surrounding spaces do not count toward
			// the limit; with a limit of 140, 140 characters plus two spaces passes.
			announcementString = announcementString.Trim();

			bool validAnnouncement = true;
			if (announcementString.Length > AnnouncementCharacterLimit)
			{
				validAnnouncement = false;
			}
			else if (ProfanityCheck.IsProfane(announcementString))
			{
				validAnnouncement = false;
			}
			else if (ProfanityCheck.HasInvalidCharacters(announcementString))
			{
				validAnnouncement = false;
			}

			if (validAnnouncement)
			{
				// Valid text counts as a change only when it differs from the announcement in the
				// game state's guild data; unchanged text closes silently.
				if (announcementString != GWGameState.Inst.GuildData.Announcement)
				{
					successfulAnnouncement = true;
				}
			}
			else
			{
				string announcementError = LocalizationMgr.GetText("[ANNOUNCEMENT_IS_INVALID]", AnnouncementCharacterLimit);
				// The error dialog's callback reopens the input dialog with the trimmed text, so
				// the user can edit it.
				MessageDialog.ShowMessage("[INVALID_ANNOUNCEMENT]", announcementError, "[OK]", null, delegate(int results) { OpenAnnouncementDialog(announcementString); });
			}
		}
		else
		{
			// Empty or null input shows an error, and its callback reopens the dialog.
			MessageDialog.ShowMessage("[GUILD_ANNOUNCEMENT_ERROR]", "[INVALID_ANNOUNCEMENT]", "[OK]", null, delegate (int results) { OpenAnnouncementDialog(announcementString); });
		}

		if (!successfulAnnouncement)
			return;

		// The new text goes to both GuildData and the label; SaveRequired later compares it with
		// AnnouncementOnPush.
		GuildData.Announcement = announcementString;
		AnnouncementButton.Label.text = announcementString;
	}

	public void OnGoldRequirementPressed()
	{
		// Each requirement button opens the same dialog with the current value formatted as the
		// default text; the callback stores the accepted number and updates the label.
		OpenRequirementDialog("[GOLD_REQUIREMENT]", HelperFunctions.LocalizeInt(GuildData.WeeklyGoldRequirement), delegate (int setRequirement)
			{
				GuildData.WeeklyGoldRequirement = setRequirement;
				SetRequirementLabelText(GoldRequirementButton.Label, setRequirement);
			});
	}

	public void OnSealRequirementPressed()
	{
		OpenRequirementDialog("[SEAL_REQUIREMENT]", HelperFunctions.LocalizeInt(GuildData.WeeklySealRequirement), delegate (int setRequirement)
			{
				GuildData.WeeklySealRequirement = setRequirement;
				SetRequirementLabelText(SealRequirementButton.Label, setRequirement);
			});
	}

	public void OnTrophyRequirementPressed()
	{
		OpenRequirementDialog("[TROPHY_REQUIREMENT]", HelperFunctions.LocalizeInt(GuildData.WeeklyTrophyRequirement), delegate (int setRequirement)
			{
				GuildData.WeeklyTrophyRequirement = setRequirement;
				SetRequirementLabelText(TrophyRequirementButton.Label, setRequirement);
			});
	}

	protected void OpenRequirementDialog(string title, string defaultText, System.Action<int> callback)
	{
		MessageDialog.LayoutData data = new MessageDialog.LayoutData();
		data.DialogType = MessageDialog.LayoutData.DialogTypes.Input;
		// Integer validation and the character limit restrict what can be typed, but the callback
		// still parses the text and checks its range.
		data.InputValidationType = UIInput.Validation.Integer;
		data.DefaultInputText = defaultText;
		data.InputFieldCharacterLimit = RequirementCharacterLimit;
		MessageDialog.ShowMessage(title, "[WEEKLY_REQUIREMENT_CHANGE_INFO]", "[CANCEL]", "[OK]", null, data, delegate (int result, string textSentBack)
			{
				if (result != (int)MessageDialog.Results.OK)
				{
					// Cancel Clicked - just close
					return;
				}

				bool newValueSet = false;
				string newRequirementString = textSentBack;
				int newRequirement = 0;
				if (!string.IsNullOrEmpty(newRequirementString))
				{
					newRequirementString.Trim();

					bool validRequirement = true;
					// Text that does not parse, or that parses below zero, is rejected: "250"
					// yields 250, "-5" is rejected, and "0" is accepted.
					if (!int.TryParse(newRequirementString, out newRequirement))
					{
						validRequirement = false;
					}
					else if (newRequirement < 0)
					{
						validRequirement = false;
					}

					if (validRequirement)
					{
						newValueSet = true;
					}
					else
					{
						string guildRankInvalid = LocalizationMgr.GetText("[GUILD_REQUIREMENT_IS_INVALID]", RequirementCharacterLimit);
						// The error dialog is shown at the end of the frame, while the input
						// dialog is reopened right away below with the entered text.
						HelperFunctions.DoActionAtEndOfFrame(delegate()
						{
							MessageDialog.ShowMessage("[ERROR]", guildRankInvalid);
						});
					}
				}
				else
				{
					HelperFunctions.DoActionAtEndOfFrame(delegate()
					{
						MessageDialog.ShowMessage("[ERROR]", "[EMPTY_DESCRIPTION]");
					});
				}

				if (!newValueSet)
				{
					// On any rejection the dialog reopens with the same title, text and callback,
					// so the loop ends only on OK with a valid value or on Cancel.
					OpenRequirementDialog(title, newRequirementString, callback);
				}
				else
				{
					if (callback != null)
					{
						callback(newRequirement);
					}
				}
			});
	}

	protected void SetRequirementLabelText(UILabel label, int requirementValue)
	{
		if (label == null)
		{
			return;
		}
		// Zero or negative values display as "[NONE]" and others as localized numbers; for
		// example, 0 shows "[NONE]" and 1500 shows the formatted 1500.
		label.TextId(requirementValue <= 0 ? "[NONE]" : HelperFunctions.LocalizeInt(requirementValue));
	}

	// Leaving / Disbanding
	public void OnLeaveButtonPressed()
	{
		MessageDialog.ShowMessage("[GUILD_LEAVE_CONFIRMATION]", "[REALLY_LEAVE_GUILD]", "[NO]", "[YES]", delegate (int result)
		{
			// Button02 is the second button, passed as "[YES]".
			if (result == (int)MessageDialog.Results.Button02)
			{
				// User Confirmed
				GWLeaveGuildLoader.LeaveGuild();
			}
		});
	}

	public void OnDisbandButtonPressed()
	{
		MessageDialog.ShowMessage("[GUILD_DISBAND_CONFIRMATION]", "[REALLY_DISBAND_GUILD]", "[NO]", "[YES]", delegate (int result)
		{
			if (result == (int)MessageDialog.Results.Button02)
			{
				// User Confirmed
				DisbandGuild();
			}
		});
	}

	private Coroutine DisbandGuild()
	{
		return GWGameState.Inst.StartCoroutine(DisbandGuildAsync());
	}

	IEnumerator DisbandGuildAsync()
	{
		// Waits for the disband request under the loading screen before reading the loader's
		// result; results other than the two handled below show nothing.
		yield return GWMenuSuperSystem.Inst.DoWithLoadingScreen(GWDisbandGuildLoader.DoRequest);

		if (GWDisbandGuildLoader.Inst.Results == GWDisbandGuildLoader.DisbandResults.GuildDisbanded)
		{
			// Exit guild admin menu
			GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopToBottomMenu();
			// Show Popup
			MessageDialog.ShowMessage("[DISBAND]", "[DISBANDED_GUILD]");
		}
		else if (GWDisbandGuildLoader.Inst.Results == GWDisbandGuildLoader.DisbandResults.GuildHasMembers)
		{
			// Show Popup
			MessageDialog.ShowMessage("[GUILD_DISBAND_ERROR]", "[ERROR_GUILD_DISBAND_MEMBERS]");
		}
	}
}
