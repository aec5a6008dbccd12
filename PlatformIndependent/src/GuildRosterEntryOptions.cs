/*
 * Drives a popup of actions for one guild roster row: open the profile, promote, demote, kick, or
 * send a gift. InitialiseMenuData takes the roster tab and the row. OnPush then sets each button's
 * enabled state and stored refusal reason from the viewer's rights and the target's rank and
 * activity, places the panel beside the row, and starts loading the button backgrounds. Each
 * action either shows its refusal reason or runs ConfirmGuildAction, which keeps IsBusy set while
 * a dialog is answered and the chosen loader runs behind a loading screen. While IsBusy is set,
 * controller input is swallowed.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class GuildRosterEntryOptions : GWMenu
{
	/// <summary>
	/// Carries the roster tab that owns the loading screen and the row this menu was opened for.
	/// </summary>
	public class InitData : GWMenuData
	{
		public GuildMenuTabRoster ParentRosterMenu;
		public GuildRosterEntry ParentRosterEntry;

		public InitData(GuildMenuTabRoster menu, GuildRosterEntry entry)
		{
			ParentRosterMenu = menu;
			ParentRosterEntry = entry;
		}
	}

	/// <summary>
	/// Answer from the confirmation dialog. Unknown means no answer yet, and ConfirmGuildAction
	/// polls until the value changes.
	/// </summary>
	private enum VerificationResults
	{
		Unknown = 0,
		Fail = 1,
		Success = 2
	}

	public UITexture ProfileBackground;
	public UITexture PromoteBackground;
	public UITexture DemoteBackground;
	public UITexture KickBackground;
	public UITexture GiftBackground;

	public GWButton Profile;
	public GWButton Promote;
	public GWButton Demote;
	public GWButton Kick;
	public GWButton Gift;
	public UILabel GiftCount;

	public UISprite MenuBackground;
	public GameObject OptionsMenu;
	public GameObject InactiveInfoSection;
	public GWSizerBox SizerBox;

	public GuildData GuildData { get { return GWGameState.Inst.GuildData; } }
	public GuildMenuTabRoster RosterMenu { get; private set; }
	public GuildRosterEntry RosterEntry { get; private set; }
	/// <summary>
	/// Looked up again from the shared guild data on every access by the row's user id, so it
	/// reflects changes made by the loaders. It is null when the id is not found, which
	/// UpdateButtonText checks.
	/// </summary>
	public UserGuildResponseUsers RosterUser { get { return GWGameState.Inst.GuildData.FindUserByUserId(RosterEntry.GuildUserData.Id); } }
	public bool IsBusy { get; private set; }

	/// <summary>
	/// Fixed local x that PositionMenu gives OptionsMenu; only y follows the row.
	/// </summary>
	public float WidthOffsetFromCenter = 600f;

	/// <summary>
	/// Localisation ids of the reason shown when a disabled button is pressed. UpdateButtonText
	/// writes them only on the disabling branches.
	/// </summary>
	string PromoteDisabledMessage = string.Empty;
	string DemoteDisabledMessage = string.Empty;
	string KickDisabledMessage = string.Empty;
	string GiftDisabledMessage = string.Empty;

	/// <summary>
	/// Written by OnActionConfirm and read by the wait loop in ConfirmGuildAction.
	/// </summary>
	VerificationResults ActionVerification;

	public override void InitialiseMenuData(GWMenuData menuData)
	{
		var validData = menuData as InitData;
		if (validData != null)
		{
			RosterMenu = validData.ParentRosterMenu;
			RosterEntry = validData.ParentRosterEntry;
		}
		else
		{
			// Any menu data that is not InitData closes the menu at once, leaving RosterMenu and
			// RosterEntry unset.
			MenuSystem.PopActiveMenu();
		}
	}

	public override void OnPush()
	{
		base.OnPush();

		UpdateButtonText();
		PositionMenu();

		// The coroutine is started on GWGameState.Inst, so its lifetime is tied to that object
		// rather than to this menu.
		GWGameState.Inst.StartCoroutine(InitButtonBackgrounds());
	}

	protected IEnumerator InitButtonBackgrounds()
	{
		// All five loads are started before any is awaited, so they run together, and this
		// coroutine finishes only after the last one has.
		var runningCoroutines = new List<Coroutine>();
		var backgroundFileName = HelperFunctions.GetGuildStatuePath();

		ProfileBackground.ClearAnchors();
		PromoteBackground.ClearAnchors();
		DemoteBackground.ClearAnchors();
		KickBackground.ClearAnchors();
		GiftBackground.ClearAnchors();

		runningCoroutines.Add(ProfileBackground.SetTextureName(backgroundFileName, "roster_profile"));
		runningCoroutines.Add(PromoteBackground.SetTextureName(backgroundFileName, "roster_promote"));
		runningCoroutines.Add(DemoteBackground.SetTextureName(backgroundFileName, "roster_demote"));
		runningCoroutines.Add(KickBackground.SetTextureName(backgroundFileName, "roster_kick"));
		runningCoroutines.Add(GiftBackground.SetTextureName(backgroundFileName, "roster_gift"));

		for (var i = 0; i < runningCoroutines.Count; ++i)
		{
			yield return runningCoroutines[i];
		}
	}
    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // Returning true marks the event as handled, so no second action can start while a
        // confirmation or loader is in progress.
        if (IsBusy)
        {
            // do nothing, the button is busy
            return true;
        }

        return base.OnControllerEvent(controllerEvent);
    }
    /// <summary>
    /// Used as the fallback for demote and kick. It needs the viewer to hold the best rank among
    /// recently active members and the target to be inactive. The parameter hides the property of
    /// the same name.
    /// </summary>
    private bool DoIHaveAuthorityToRemoveMember(UserGuildResponseUsers RosterUser)
	{
		return AmIHighestRankedActiveGuildMember() && !RosterUser.RecentlyActive;
	}

	/// <summary>
	/// A lower GuildRank number is a higher rank. The smallest rank among recently active users is
	/// compared with the viewer's rank. For example, active ranks 2, 3 and 4 with a viewer at rank
	/// 2 gives true. With no active users the minimum stays int.MaxValue.
	/// </summary>
	private bool AmIHighestRankedActiveGuildMember()
	{
		int highestGuildRank = int.MaxValue;
		Array.ForEach(
			this.GuildData.Users,
			delegate (UserGuildResponseUsers user)
			{
				if (user.RecentlyActive)
				{
					highestGuildRank = Mathf.Min(highestGuildRank, user.GuildRank);
				}
			}
		);

		return highestGuildRank == GWGameState.Inst.UserData.GuildRank;
	}

	private void UpdateButtonText()
	{
		if (RosterUser == null)
		{
			// this is called before RosterMenu is actually set, but UpdateButtonText won't be called until after OnPush is called. It will, however, be called
			// by the RosterMenu when it is set to a roster entry
			return;
		}

		// Promote Button State
		if (RosterUser.GuildRank <= 1)
		{
			// Rank 1 is the top. Promotion moves a member to GuildRank - 1, so rank 3 becomes 2,
			// and CanPromoteToRank is asked about that target rank.
			Promote.Disabled = true;
			PromoteDisabledMessage = "[GUILD_PROMOTE_NO_FURTHER]";
		}
		else if (!this.GuildData.CanPromoteToRank(RosterUser.GuildRank - 1))
		{
			Promote.Disabled = true;
			PromoteDisabledMessage = "[GUILD_PROMOTE_ERROR_FULL]";
		}
        else if (!GWGameState.Inst.UserData.GuildCanPromote && !this.AmIHighestRankedActiveGuildMember())
        {
            // The viewer needs either the GuildCanPromote flag or to be the highest ranked active
            // member.
            Promote.Disabled = true;
            PromoteDisabledMessage = "[GUILD_PROMOTE_NO_AUTHORITY]";
        }
		else
		{
			Promote.Disabled = false;
			Promote.Label.TextId("[PROMOTE]");
		}

		// Demote Button State
		if (RosterUser.GuildRank == 5)
		{
			// Rank 5 is the bottom, so demotion, which moves to GuildRank + 1, stops there. Unlike
			// promotion, authority is checked here before CanPromoteToRank.
			Demote.Disabled = true;
			DemoteDisabledMessage = "[ERROR_GUILD_ONLY_5_RANKS]";
		}
        else if (!GWGameState.Inst.UserData.GuildCanDemote && !this.DoIHaveAuthorityToRemoveMember(RosterUser))
        {
            Demote.Disabled = true;
            DemoteDisabledMessage = "[GUILD_DEMOTE_NO_AUTHORITY]";
        }
		else if (!this.GuildData.CanPromoteToRank(RosterUser.GuildRank + 1))
		{
			Demote.Disabled = true;
			DemoteDisabledMessage = "[GUILD_DEMOTE_ERROR_FULL]";
		}
		else
		{
			Demote.Disabled = false;
			Demote.Label.TextId("[DEMOTE]");
		}

		// Kick Button State
		if (RosterUser.NameCode == GWGameState.Inst.UserData.NameCode)
		{
			// Kick and gift both spot the viewer's own row by comparing NameCode.
			Kick.Disabled = true;
			KickDisabledMessage = "[GUILD_CANNOT_KICK_YOURSELF]";
		}
        else if (!GWGameState.Inst.UserData.GuildCanKick && !this.DoIHaveAuthorityToRemoveMember(RosterUser))
        {
            Kick.Disabled = true;
            KickDisabledMessage = "[GUILD_KICK_NO_AUTHORITY]";
        }
		else
		{
			Kick.Disabled = false;
			Kick.Label.TextId("[KICK]");
		}

		// Sending Gifts
		var availableGifts = GWGameState.Inst.UserData.Gifts;
		// The gift count is the value under key 0 of the viewer's gift table. A null table or a
		// missing key counts as 0, which disables gifting below.
		int giftCount = availableGifts != null && availableGifts.ContainsKey(0) ? availableGifts[0] : 0;
		GiftCount.text = giftCount.LocalizeInt();

		if (RosterUser.NameCode == GWGameState.Inst.UserData.NameCode)
		{
			this.Gift.Disabled = true;
			this.GiftDisabledMessage = "[GUILD_CANNOT_GIFT_YOURSELF]";
		}
		else if (giftCount <= 0)
		{
			Gift.Disabled = true;
			GiftDisabledMessage = "[NOT_ENOUGH_GIFTS]";
		}
		else
		{
			// Gifting Enabled
			Gift.Disabled = false;
			Gift.Label.TextId("[GIVE_A_GIFT]");
		}

		// Hide previously active stuff
		InactiveInfoSection.SetActive(!RosterUser.RecentlyActive);
		// The inactive section is toggled before the sizer measures its children, so the
		// background height includes it. A sizer height of 300 gives a background of 340.
		SizerBox.CalculateBoundsOfAllChildObjects();

		// Resize options background
		MenuBackground.height = (int)(SizerBox.Size.y + 40);
	}

	private void PositionMenu()
	{
		// The row's world position is converted into the parent menu's space. Its y is then
		// clamped so the panel stays inside the window: with a window height of 1000 and
		// menuBounds.min.y of -150, y is kept within -350 to 350.
		Vector3 rosterEntryPos = this.Parent.transform.InverseTransformPoint(RosterEntry.transform.position);

		Vector2 windowSize = Panel.GetWindowSize();
		float windowCenter = windowSize.y / 2;

		var menuBounds = NGUIMath.CalculateRelativeWidgetBounds(OptionsMenu.transform.parent.transform, OptionsMenu.transform);
		float offset = Math.Abs(menuBounds.min.y);
		OptionsMenu.transform.localPosition = new Vector3(WidthOffsetFromCenter, Mathf.Clamp(rosterEntryPos.y, -windowCenter + offset, windowCenter - offset));
	}

	private IEnumerator ConfirmGuildAction(string messageTitle, string messageBody, string btn0Text, string btn1Text, IEnumerator OnConfirm)
	{
		// IsBusy and DisableSettingsMenu stay set for the whole flow and are cleared at the end,
		// whether the user confirms or declines.
		IsBusy = true;
		GWMenuSystem.DisableSettingsMenu = true;
		ActionVerification = VerificationResults.Unknown;

		yield return MessageDialog.ShowMessage(messageTitle, messageBody, btn0Text, btn1Text, OnActionConfirm);
		while (ActionVerification == VerificationResults.Unknown) { yield return HelperFunctions.waitForEndOfFrame; }

		if (ActionVerification == VerificationResults.Success)
		{
			// OnConfirm was created by the caller but has not started yet. It runs only on Success
			// and is started on this menu.
			yield return StartCoroutine(OnConfirm);
		}

		IsBusy = false;
		GWMenuSystem.DisableSettingsMenu = false;
	}

	public void OpenHeroProfile()
	{
		if (!Profile.Disabled)
		{
			GWGameState.Inst.StartCoroutine(OpenHeroProfileCoroutine(this.RosterUser.Id));
		}
	}

	private IEnumerator OpenHeroProfileCoroutine(string UserId)
	{
		// This menu is popped first, and the profile is launched only after the pop completes.
		yield return GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopActiveMenu();
		GWMenuSuperSystem.Inst.LaunchHeroProfileMenu(UserId);
	}

	public void PromoteUser()
	{
		if (Promote.Disabled)
		{
			MessageDialog.ShowMessage("[PROMOTE]", PromoteDisabledMessage, "[OK]");
		}
		else if (this.GuildData.CanPromoteToRank(RosterUser.GuildRank - 1))
		{
			// CanPromoteToRank is checked again at press time. If it now fails, nothing is shown.
			GWGameState.Inst.StartCoroutine(ConfirmGuildAction("[PROMOTE]",
				"[GUILD_PROMOTE_CONFIRMATION]",
				"[NO]",
				"[PROMOTE]",
				PromoteUserCoroutine()));
		}
	}

	private IEnumerator PromoteUserCoroutine()
	{
		// The target rank and NameCode must be set on the loader before Load runs.
		var loader = GWLoaderMgr.Inst.GetLoader(typeof(GWGuildPromoteUserLoader)) as GWGuildPromoteUserLoader;
        loader.NextRank = RosterUser.GuildRank - 1;
		loader.Name = RosterUser.NameCode;

		yield return RosterMenu.Menu.DoWithLoadingScreen(loader.Load());

		if (loader.ActionSucceeded)
		{
			MessageDialog.ShowMessage("[PROMOTE]", "[USER_WAS_PROMOTED]", "[OK]");
		}

		// Buttons are recomputed a frame later, with the member looked up again from the refreshed
		// guild data.
		yield return HelperFunctions.waitForEndOfFrame;
		UpdateButtonText();
	}

	public void DemoteUser()
	{
		if (Demote.Disabled)
		{
			MessageDialog.ShowMessage("[DEMOTE]", DemoteDisabledMessage, "[OK]");
		}
		else if (this.GuildData.CanPromoteToRank(RosterUser.GuildRank + 1))
		{
			GWGameState.Inst.StartCoroutine(ConfirmGuildAction("[DEMOTE]",
				"[GUILD_DEMOTE_CONFIRMATION]",
				"[NO]",
				"[DEMOTE]",
				DemoteUserCoroutine()));
		}
	}

	private IEnumerator DemoteUserCoroutine()
	{
		var loader = GWLoaderMgr.Inst.GetLoader(typeof(GWGuildDemoteUserLoader)) as GWGuildDemoteUserLoader;
		// Mirrors promotion, but moves the member one rank down.
		loader.NextRank = RosterUser.GuildRank + 1;
		loader.Name = RosterUser.NameCode;

		yield return RosterMenu.Menu.DoWithLoadingScreen(loader.Load());

		if (loader.ActionSucceeded)
		{
			MessageDialog.ShowMessage("[DEMOTE]", "[USER_WAS_DEMOTED]", "[OK]");
		}

		yield return HelperFunctions.waitForEndOfFrame;
		UpdateButtonText();
	}

	public void KickUser()
	{
		if (Kick.Disabled)
		{
			MessageDialog.ShowMessage("[KICK]", KickDisabledMessage, "[OK]");
		}
		else
		{
			GWGameState.Inst.StartCoroutine(ConfirmGuildAction("[KICK]",
				"[REALLY_KICK_MEMBER]",
				"[NO]",
				"[KICK]",
				KickUserCoroutine()));
		}
	}

	private IEnumerator KickUserCoroutine()
	{
		var loader = GWLoaderMgr.Inst.GetLoader(typeof(GWGuildKickUserLoader)) as GWGuildKickUserLoader;
		loader.Name = RosterUser.NameCode;

		yield return RosterMenu.Menu.DoWithLoadingScreen(loader.Load());
		// OnUserKicked is called and the menu popped after every attempt, whether or not it
		// succeeded.
		RosterMenu.OnUserKicked();
		if (loader.ActionSucceeded)
		{
			MessageDialog.ShowMessage("[USER_KICKED]", "[USER_WAS_KICKED_FROM_GUILD]", "[OK]");
		}
		MenuSystem.PopActiveMenu();
	}

	public void GiftUser()
	{
		if (Gift.Disabled)
		{
			MessageDialog.ShowMessage("[GIFT]", GiftDisabledMessage, "[OK]");
		}
		else
		{
			GWGameState.Inst.StartCoroutine(ConfirmGuildAction("[GIFT]",
				LocalizationMgr.GetText("[REALLY_GIFT_MEMBER]"),
				"[NO]",
				"[YES]",
				GiftUserCoroutine()));
		}
	}

	private IEnumerator GiftUserCoroutine()
	{
		// Unlike the other actions, this uses the GWGiftUserLoader singleton and always sends
		// GiftType.GuildBase. The menu is popped after each attempt.
		var loader = GWGiftUserLoader.Inst;
		loader.NameCode = RosterUser.NameCode;
		loader.DesiredGiftType = GiftType.GuildBase;

		yield return RosterMenu.Menu.DoWithLoadingScreen(loader.Load());

		if (loader.ActionSucceeded)
		{
			MessageDialog.ShowMessage("[GIFT]", "[GIFT_SENT]", "[OK]");
		}

		MenuSystem.PopActiveMenu();
	}

	private void OnActionConfirm(int results)
	{
		// Index 1 is the second dialog button, the one carrying the action label, so it means
		// Success. Any other index, including 0 ("[NO]"), means Fail.
		ActionVerification = results == 1 ? VerificationResults.Success : VerificationResults.Fail;
	}
}
