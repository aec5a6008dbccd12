/*
 * A PvP leaderboard tab with a fixed pool of 100 entry buttons in a scrolling list and a separate
 * hero button for the player's own entry. Init creates and stacks the buttons and links the last
 * one down to the hero button. Activate fills buttons from the game state only when the
 * leaderboard array has changed, then hides unused ones. It relinks the hero button to the last
 * filled entry and records that entry in LeaderboardStoppedIndex so the next fill can undo the
 * trim. North jumps to the hero button, DPadUp returns from it, and any click opens that player's
 * profile.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class GWPvPRankingTabPanel : GWPvPTabPanel
{

	public PvPLeaderboardButton LeaderboardButtonPrefab;
	public GWScrollingList LeaderboardScrollingList;
	private PvPLeaderboardButton HeroLeaderboardButton;
	public GameObject HeroLeaderboardHolder;

	public const int MAX_LEADERBOARD_BUTTONS = 100;
	private PvPLeaderboardButton[] OpponentLeaderboardButtons;
	// Used for code backward trace, scroll view requires refer to internal memory rather than clones (because unity)
	private PvPLeaderboardButton shortcutPreviousSelection;
	/// <summary>
	/// -1 means no trim is pending; otherwise it is the index of the last filled button, whose
	/// links were redirected to the hero button.
	/// </summary>
	private int LeaderboardStoppedIndex = -1;

	private LeaderboardEntry[] cachedLeaderboard;
	
	private GWUserData UserData
	{
		get
		{
			return GWGameState.Inst.UserData;
		}
	}
	
	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);

		OpponentLeaderboardButtons = new PvPLeaderboardButton[MAX_LEADERBOARD_BUTTONS];

		UIDragScrollView scrollView = LeaderboardScrollingList.GetComponent<UIDragScrollView>();
		float intervalHeight = -1.0f;
		// The height is measured only on the first iteration and reused after that. For example, a
		// height of 80 places button i at y = -80·i.
		bool intervalHasBeenCalculated = true;
		HeroLeaderboardButton = HeroLeaderboardHolder.InstantiateChild(LeaderboardButtonPrefab);
		HeroLeaderboardButton.Init(parent);
		// Instantiate Button Prefabs to leaderboard list
		for (int i = 0; i < MAX_LEADERBOARD_BUTTONS; ++i)
		{
			PvPLeaderboardButton opponentButton = UnityEngine.Object.Instantiate(LeaderboardButtonPrefab);
			LeaderboardScrollingList.AddNewEntry(opponentButton);
			opponentButton.Init(parent);

			opponentButton.ParentDragScrollView = scrollView;

			intervalHeight = intervalHasBeenCalculated ? opponentButton.Background.CalculateHeightInterval(20.0f, true) : intervalHeight;
			intervalHasBeenCalculated = false;

			Vector3 torient = opponentButton.transform.localPosition;
			torient.x = 0.0f;
			opponentButton.transform.localPosition = torient;
			opponentButton.transform.localPosition -= new Vector3(0, i * intervalHeight);
			// opponentButton is declared inside the loop, so each delegate captures its own
			// button.
			EventDelegate.Set(opponentButton.OnClick, delegate() { ViewPlayerProfile(opponentButton);});

			OpponentLeaderboardButtons[i] = opponentButton;
		}

		// Link first and last index BEFORE the Hero button (wrap around)
		PvPLeaderboardButton lastButton = OpponentLeaderboardButtons[OpponentLeaderboardButtons.Length - 1];
		HeroLeaderboardButton.LinkUp = lastButton;
		lastButton.LinkDown = HeroLeaderboardButton;

		// Until Activate trims the list, moving up from the hero button returns to the last
		// button.
		shortcutPreviousSelection = lastButton;
		EventDelegate.Set(HeroLeaderboardButton.OnClick, delegate() { ViewPlayerProfile(HeroLeaderboardButton);});

		InitialSelection = OpponentLeaderboardButtons[0];
	}
	
	public override void Activate()
	{
		base.Activate();

		// Refresh only if our cached list is different
		LeaderboardEntry[] newList = GWGameState.Inst.Leaderboard;
		LeaderboardEntry newHeroEntry = GWGameState.Inst.HeroLeaderboardEntry;
		if (newList == null || newHeroEntry == null)
		{
			Debug.LogError("Leaderboard Information has not been initialised");
			return;
		}

		// Temporary sanity check
		if(newList.Length <= 0)
		{
			InitialSelection = HeroLeaderboardButton;
		}

		// This is a reference comparison, so the same array object skips the refill. The
		// empty-list check above still runs first.
		if(cachedLeaderboard == newList)
		{
			return;
		}
		else
		{
			cachedLeaderboard = newList;
		}

		int leaderboardCounter = 0;
		for(; leaderboardCounter < newList.Length &&
			leaderboardCounter < OpponentLeaderboardButtons.Length; leaderboardCounter++)
		{
			PvPLeaderboardButton opponentButton = OpponentLeaderboardButtons[leaderboardCounter];
			InitialiseOpponentButtonData (ref opponentButton, ref newList[leaderboardCounter], leaderboardCounter);
		}

		// Deactivate any irrelevant buttons
		if (leaderboardCounter < OpponentLeaderboardButtons.Length)
		{
			// With 30 entries, the stopped index is 29: button 29 links down to the hero button
			// and buttons 30 to 99 are hidden. An empty list gives -1, which is clamped to 0.
			LeaderboardStoppedIndex = leaderboardCounter - 1;
			LeaderboardStoppedIndex = LeaderboardStoppedIndex < 0 ? 0 : LeaderboardStoppedIndex;

			// Chronological linking for the last element on the list for selecting last element (you can get here by going left since potential selectable boxes are unlimited)
			shortcutPreviousSelection = OpponentLeaderboardButtons[LeaderboardStoppedIndex];
			OpponentLeaderboardButtons[LeaderboardStoppedIndex].LinkDown = HeroLeaderboardButton;
			HeroLeaderboardButton.LinkUp = OpponentLeaderboardButtons[LeaderboardStoppedIndex];

			for (; leaderboardCounter < OpponentLeaderboardButtons.Length; leaderboardCounter++)
			{
				OpponentLeaderboardButtons[leaderboardCounter].gameObject.SetActive(false);
			}
		}
			
		// The hero entry is rebound only when the leaderboard array has changed.
		HeroLeaderboardButton.SetLeaderboardButtonData(ref newHeroEntry, true);
	}

	public override void Deactivate()
	{
		base.Deactivate();
	}
	
	/// <summary>
	/// Runs for each filled button, but the restore step runs once per fill because it resets
	/// LeaderboardStoppedIndex to -1. That step undoes the previous trim by relinking the stopped
	/// button to its successor, pointing the hero button at the last button and reactivating
	/// buttons from that index on. Activate trims again afterwards if the new list is still short.
	/// </summary>
	protected void InitialiseOpponentButtonData(ref PvPLeaderboardButton button, ref LeaderboardEntry leaderboardEntry, int index)
	{
		button.SetLeaderboardButtonData(ref leaderboardEntry, false);

		// Remove artifacts
		if(LeaderboardStoppedIndex != -1)
		{
			if (LeaderboardStoppedIndex + 1 < OpponentLeaderboardButtons.Length)
			{
				OpponentLeaderboardButtons[LeaderboardStoppedIndex].LinkDown = OpponentLeaderboardButtons[LeaderboardStoppedIndex + 1];
				HeroLeaderboardButton.LinkUp = OpponentLeaderboardButtons[OpponentLeaderboardButtons.Length - 1];

				for(int i = LeaderboardStoppedIndex; i < OpponentLeaderboardButtons.Length; i++)
				{
					if(!OpponentLeaderboardButtons[i].gameObject.activeSelf)
					{
						OpponentLeaderboardButtons[i].gameObject.SetActive(true);
					}
				}
			}
			LeaderboardStoppedIndex = -1;
		}
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		base.OnControllerEvent(controllerEvent);
		// North from a list button remembers it, moves the selection to the hero button and links
		// the hero's up direction back to it. Nothing happens if no list button is selected.
		if(controllerEvent.Button == GameController.Buttons.North && !HeroLeaderboardButton.Selected)
		{
			PvPLeaderboardButton selectedButton = GetSelectedButton();
			if(selectedButton != null)
			{
				shortcutPreviousSelection = selectedButton;
				Menu.SelectedElement = HeroLeaderboardButton;
				HeroLeaderboardButton.LinkUp = shortcutPreviousSelection;
			}
		}
		else if(HeroLeaderboardButton.Selected && controllerEvent.Button == GameController.Buttons.DPadUp)
		{
			// IF someone clicks on hero button, go either back to previous selection, if you press up again (leaderboardstoppedindex could have changed), it has to update
			// (hence coroutine)
			StartCoroutine(ResetHeroButtonUp());
		}
		return false;
	}

	protected IEnumerator ResetHeroButtonUp()
	{
		// Waits for the end of the frame before relinking, then points the hero's up link at the
		// trimmed last entry, or at the last button when no trim is pending.
		yield return HelperFunctions.waitForEndOfFrame;
		shortcutPreviousSelection = (LeaderboardStoppedIndex != -1) ? (OpponentLeaderboardButtons[LeaderboardStoppedIndex]) : (OpponentLeaderboardButtons[OpponentLeaderboardButtons.Length - 1]);
		HeroLeaderboardButton.LinkUp = shortcutPreviousSelection;
	}

	protected PvPLeaderboardButton GetSelectedButton()
	{
		for (int i = 0; i < OpponentLeaderboardButtons.Length; i++)
		{
			if (OpponentLeaderboardButtons[i].Selected)
			{
				return OpponentLeaderboardButtons[i];
			}
		}

		return null;
	}

	/// <summary>
	/// The profile is looked up by the button's UserId, so the hero button and the list buttons
	/// share this handler.
	/// </summary>
	public void ViewPlayerProfile(PvPLeaderboardButton leaderboardButton)
	{
		// Open the profile of the player
		GWMenuSuperSystem.Inst.LaunchHonorHeroProfileMenu(leaderboardButton.UserId, null, false);
	}
}
