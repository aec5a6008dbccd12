/*
 * Menu for registering a guild for the next guild war. It shows registration status, last week's
 * results, a five-step how-to-play carousel and a countdown timer. OnPush subscribes RefreshData
 * to user-data changes, refreshes once and starts the timer coroutine; OnPop removes the
 * subscription. While a registration request runs, the Registering flag blocks closing and all
 * controller input. The carousel cycles through HowToPlayStepObjects, sliding the shown object out
 * while the next one, set up for the new step, slides in.
 */
using System;
using System.Collections;
using UnityEngine;
using Dalnorex;

public class GuildWarsRegisterMenu : GWMenu
{
	[Serializable]
	public class HowToPlaySteps
	{
		public GameObject Parent;

		public UISprite Icon;

		public UILabel Label;

		private const string HOW_TO_PLAY_LOCALIZATION_CODE_FORMAT = "[GUILD_WARS_HELP_{0}]";

		private const string HOW_TO_PLAY_ICON_SPRITE_FORMAT = "icon_howtoplay{0}";

		public void Setup(int stepIndex)
		{
			// Step indices are 0-based but the names are 1-based. Step 0 uses "icon_howtoplay1"
			// and "[GUILD_WARS_HELP_1]".
			Icon.spriteName = string.Format("icon_howtoplay{0}", stepIndex + 1);
			Label.text = LocalizationMgr.GetText(string.Format("[GUILD_WARS_HELP_{0}]", stepIndex + 1));
		}
	}

	[Serializable]
	public class Results
	{
		public UILabel Value;

		public UILabel ChangeValue;

		public UISprite ChangeSprite;

		public bool UsePercentChange = true;

		/// <summary>
		/// A positive change gets a "+" prefix, plus "%" when UsePercentChange is set, so 12 shows
		/// "+12%". It sits at y -55 by an unflipped arrow in victory colour. A negative change gets
		/// no added sign, sits at y -15, and uses a vertically flipped arrow in defeat colour. Zero
		/// shows a yellow "-" with no arrow.
		/// </summary>
		public void UpdateValues(int newValue, int newChangeValue)
		{
			Value.text = HelperFunctions.LocalizeInt(newValue);
			if (newChangeValue > 0)
			{
				ChangeValue.text = string.Format(UsePercentChange ? "+{0}%" : "+{0}", HelperFunctions.LocalizeInt(newChangeValue));
				((Component)ChangeValue).transform.localPosition = new Vector3(((Component)ChangeSprite).transform.localPosition.x, -55f);
				ChangeSprite.enabled = true;
				ChangeSprite.flip = UIBasicSprite.Flip.Nothing;
				((UIWidget)ChangeSprite).color = HelperFunctions.COLOR_VICTORY;
			}
			else if (newChangeValue < 0)
			{
				ChangeValue.text = string.Format(UsePercentChange ? "{0}%" : "{0}", HelperFunctions.LocalizeInt(newChangeValue));
				((Component)ChangeValue).transform.localPosition = new Vector3(((Component)ChangeSprite).transform.localPosition.x, -15f);
				ChangeSprite.enabled = true;
				ChangeSprite.flip = UIBasicSprite.Flip.Vertically;
				((UIWidget)ChangeSprite).color = HelperFunctions.COLOR_DEFEAT;
			}
			else
			{
				ChangeValue.text = "-";
				((UIWidget)ChangeValue).color = Color.yellow;
				ChangeSprite.enabled = false;
			}
		}
	}

	public class InitData : GWMenuData
	{
		public GuildWarsMenu ParentGuildWarsMenu;

		public InitData(GuildWarsMenu parentGuildWarsMenu)
		{
			ParentGuildWarsMenu = parentGuildWarsMenu;
		}
	}

	public float HowToPlayTransitionDuration = 0.2f;

	/// <summary>
	/// Distance a step object slides to leave or enter the view.
	/// </summary>
	public float HowToPlayStepObjectOffsceenXOffset = 540f;

	public UISprite[] HowToPlayStepArrows;

	public HowToPlaySteps[] HowToPlayStepObjects;

	public Results LastWeekMyPoints;

	public Results LastWeekGuildPoints;

	public Results LastWeekRanking;

	public UILabel NextGuildWarsStartLabel;

	public GameObject RegisterButton;

	public UILabel RegisteredLabel;

	public UILabel UnableToParticipateLabel;

	public GameObject LastWeekResultsStatsParent;

	public GameObject NoResultsMessageObject;

	/// <summary>
	/// Logical step shown, kept within 0..4 by ShowNextHowToPlayStep.
	/// </summary>
	private int CurrentHowToPlayStepIndex;

	private bool Registering;

	private const int NUM_HOW_TO_PLAY_STEPS = 5;

	/// <summary>
	/// Index into HowToPlayStepObjects of the object currently on screen.
	/// </summary>
	private int CurrentStepObjectIndex;

	private GuildWarsMenu ParentGuildWarsMenu;
	/// <summary>
	/// Next and Previous equal the direction values that ShowNextHowToPlayStep accepts.
	/// </summary>
	public int Next => 1;

	public int Previous => -1;

	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);
		// Only the first object is set up here; the others are set up as they slide in.
		HowToPlayStepObjects[0].Setup(0);
	}

	public override void InitialiseMenuData(GWMenuData menuData)
	{
		// Any other data type leaves ParentGuildWarsMenu null, so the timer skips its start-of-war
		// dialog.
		if (menuData is InitData initData)
		{
			ParentGuildWarsMenu = initData.ParentGuildWarsMenu;
		}
	}

	public override void OnPush()
	{
		GWGameState.Inst.OnUserDataChanged += RefreshData;
		RefreshData();
		StartCoroutine(UpdateGuildWarsTimers());
	}

	public override void OnPop()
	{
		GWGameState.Inst.OnUserDataChanged -= RefreshData;
	}

	public override void CloseMenu()
	{
		// Closing is ignored until the registration coroutine clears the flag.
		if (Registering)
		{
			return;
		}
		base.CloseMenu();
	}

	public void RefreshData()
	{
		GuildWarsDataClass guildWarsData = GWGameState.Inst.GuildWarsData;
		if (guildWarsData == null)
		{
			return;
		}
		bool guildWarsRegistered = guildWarsData.GuildWarsRegistered;
		// Registration is allowed when GuildRank is at or below the feature threshold, the same
		// test RegisterForGuildWarsAsync repeats.
		bool canRegister = GWGameState.Inst.UserData.GuildRank <= GWGameState.Inst.Features.MinGuildRankRequiredForGuildWarsRegister;
		// The register button shows only when the guild is unregistered and registration is
		// allowed; otherwise the status label takes its place.
		bool active = !guildWarsRegistered && canRegister;
		((Component)RegisteredLabel).gameObject.SetActive(!active);
		RegisterButton.SetActive(active);
		// Priority order is job-processing text, then the server's reason, then not playing, else
		// an empty label.
		if (guildWarsData.GuildWarsJobProcessing && !string.IsNullOrEmpty(guildWarsData.JobProcessingText))
		{
			UnableToParticipateLabel.TextId(guildWarsData.JobProcessingText);
		}
		else if (!string.IsNullOrEmpty(guildWarsData.UnableToParticipateReason))
		{
			UnableToParticipateLabel.TextId(guildWarsData.UnableToParticipateReason);
		}
		else if (!guildWarsData.IsPlayingGuildWars)
		{
			UnableToParticipateLabel.TextId("[NOT_REGISTERED_FOR_THIS_GUILD_WAR]");
		}
		else
		{
			UnableToParticipateLabel.TextId(string.Empty);
		}
		if (guildWarsData.GuildWarsRegistered)
		{
			RegisteredLabel.TextId("[REGISTERED_FOR_NEXT_GUILD_WAR]");
		}
		else
		{
			// When registration is allowed this label is hidden, so only the high-rank message is
			// visible text in this branch.
			RegisteredLabel.TextId(canRegister ? "[REGISTERED_FOR_NEXT_GUILD_WAR]" : "[ONLY_HIGH_RANKED_PLAYERS_CAN_REGISTER]");
		}
		int myPoints = 0;
		int myPointsChange = 0;
		int guildPoints = 0;
		int guildPointsChange = 0;
		int rank = 0;
		int rankChange = 0;
		GuildWarsPreviousWeekResults lastWeekResults = guildWarsData.LastWeekResults;
		// Without results every value stays 0, so each Results row shows "-".
		if (lastWeekResults != null)
		{
			LastWeekResultsStatsParent.SetActive(true);
			NoResultsMessageObject.SetActive(false);
			guildPoints = lastWeekResults.GuildWarsScoreTotal;
			guildPointsChange = lastWeekResults.GuildWarsScoreTotalIncrease;
			rank = lastWeekResults.Rank;
			rankChange = lastWeekResults.RankIncrease;
			myPoints = lastWeekResults.MyPoints;
			myPointsChange = lastWeekResults.MyIncrease;
		}
		else
		{
			LastWeekResultsStatsParent.SetActive(false);
			NoResultsMessageObject.SetActive(true);
		}
		LastWeekGuildPoints.UpdateValues(guildPoints, guildPointsChange);
		LastWeekRanking.UpdateValues(rank, rankChange);
		LastWeekMyPoints.UpdateValues(myPoints, myPointsChange);
		if (guildWarsData.GuildWarsRegistered)
		{
			// Selection is cleared once registered, because the register button is then hidden.
			SelectedElement = null;
		}
		// The arrows are set immediately here rather than faded.
		UpdateHowToPlayStepArrows(true);
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if (Registering)
		{
			return true;
		}
		if (controllerEvent.Button == GameController.Buttons.DPadLeft)
		{
			ShowNextHowToPlayStep(-1);
			return true;
		}
		if (controllerEvent.Button == GameController.Buttons.DPadRight)
		{
			ShowNextHowToPlayStep(1);
			return true;
		}
		return base.OnControllerEvent(controllerEvent);
	}

	public void ShowNextHowToPlayStep(int direction)
	{
		// Any direction is reduced to -1, 0 or 1. Moves that would leave steps 0..4 are ignored
		// and start no animation.
		direction = Mathf.Clamp(direction, -1, 1);
		if (CurrentHowToPlayStepIndex + direction < 5 && CurrentHowToPlayStepIndex + direction >= 0)
		{
			CurrentHowToPlayStepIndex += direction;
			StartCoroutine(ShowNextHowToPlayStepAsync(direction));
		}
	}

	private IEnumerator ShowNextHowToPlayStepAsync(int direction)
	{
		UpdateHowToPlayStepArrows();
		int displayedStepObjectIndex = CurrentStepObjectIndex;
		// Advances through the objects modulo their count, so the outgoing object keeps its
		// content while the incoming one is set up.
		CurrentStepObjectIndex = (CurrentStepObjectIndex + 1) % HowToPlayStepObjects.Length;
		HowToPlaySteps currentStepObject = HowToPlayStepObjects[displayedStepObjectIndex];
		HowToPlaySteps nextStepObject = HowToPlayStepObjects[CurrentStepObjectIndex];
		nextStepObject.Setup(CurrentHowToPlayStepIndex);
		iTween.Stop(currentStepObject.Parent);
		iTween.Stop(nextStepObject.Parent);
		// The shown object slides off opposite to the direction, and the next one starts on the
		// direction side and slides to 0. For direction 1 and offset 540, the old one goes to x
		// -540 and the new one comes from x 540.
		iTween.MoveTo(currentStepObject.Parent, iTween.Hash("x", HowToPlayStepObjectOffsceenXOffset * (float)(direction * -1), "y", 0, "islocal", true, "time", HowToPlayTransitionDuration, "easetype", iTween.EaseType.easeOutCubic));
		nextStepObject.Parent.transform.localPosition = new Vector3(HowToPlayStepObjectOffsceenXOffset * (float)direction, 0f);
		iTween.MoveTo(nextStepObject.Parent, iTween.Hash("x", 0, "y", 0, "islocal", true, "time", HowToPlayTransitionDuration, "easetype", iTween.EaseType.easeOutCubic));
		yield return new WaitForSeconds(HowToPlayTransitionDuration);
	}

	private void UpdateHowToPlayStepArrows(bool immediate = false)
	{
		// On the first step only the left arrow ([0]) is faded out, and on step 4 only the right
		// arrow ([1]). Any other step fades every arrow to full alpha.
		if (CurrentHowToPlayStepIndex <= 0)
		{
			iTween.Stop(((Component)HowToPlayStepArrows[0]).gameObject);
			if (immediate)
			{
				((UIRect)HowToPlayStepArrows[0]).alpha = 0f;
			}
			else
			{
				iTween.FadeTo(((Component)HowToPlayStepArrows[0]).gameObject, 0f, 0.2f);
			}
			((Component)HowToPlayStepArrows[0]).transform.localScale = Vector3.one;
		}
		else if (CurrentHowToPlayStepIndex == 4)
		{
			iTween.Stop(((Component)HowToPlayStepArrows[1]).gameObject);
			if (immediate)
			{
				((UIRect)HowToPlayStepArrows[1]).alpha = 0f;
			}
			else
			{
				iTween.FadeTo(((Component)HowToPlayStepArrows[1]).gameObject, 0f, 0.2f);
			}
			((Component)HowToPlayStepArrows[1]).transform.localScale = Vector3.one;
		}
		else
		{
			FadeAllArrows(1f, immediate ? 0f : 0.2f);
		}
	}

	private void FadeAllArrows(float targetAlpha, float duration)
	{
		for (int i = 0; i < HowToPlayStepArrows.Length; i++)
		{
			// Arrows already at the target alpha are skipped, so their running tweens are not
			// restarted.
			if (((UIRect)HowToPlayStepArrows[i]).alpha != targetAlpha)
			{
				iTween.Stop(((Component)HowToPlayStepArrows[i]).gameObject);
				iTween.FadeTo(((Component)HowToPlayStepArrows[i]).gameObject, targetAlpha, duration);
			}
		}
	}

	public void RegisterForGuildWars()
	{
		// The flag is set before the coroutine starts and cleared at its end on every path.
		Registering = true;
		StartCoroutine(RegisterForGuildWarsAsync());
	}

	private IEnumerator RegisterForGuildWarsAsync()
	{
		// The rank check is repeated at request time; failing it shows a permission message
		// instead of sending a request.
		if (GWGameState.Inst.UserData.GuildRank <= GWGameState.Inst.Features.MinGuildRankRequiredForGuildWarsRegister)
		{
			GWGuildWarsRegisterLoader registerLoader = GWLoaderMgr.Inst.GetLoader(typeof(GWGuildWarsRegisterLoader)) as GWGuildWarsRegisterLoader;
			if (registerLoader != null)
			{
				// Waits for the loader's Load to finish behind a connecting menu labelled
				// "[REGISTERING]".
				yield return GWMenuSuperSystem.Inst.DoWithConnectingMenu(registerLoader.Load(), "[REGISTERING]", false);
			}
			else
			{
				Debug.LogError("Failed to find GWGuildWarsRegisterLoader for guild wars registration");
			}
		}
		else
		{
			MessageDialog.ShowMessage("[SORRY]", "[ERROR_GUILD_PERMISSION]", "[OK]");
		}
		Registering = false;
	}

	private IEnumerator UpdateGuildWarsTimers()
	{
		long serverTime = 0L;
		// One WaitForSeconds is reused across passes of the 20-second loop.
		WaitForSeconds waitTime = new WaitForSeconds(20f);
		while (true)
		{
			GuildWarsDataClass guildWarsData = GWGameState.Inst.GuildWarsData;
			serverTime = GWGameState.Inst.CurrentServerTime;
			// Once the start time is reached the loop ends, showing the just-starting dialog when
			// a parent menu was supplied.
			if (guildWarsData.GuildWarsStartTime - serverTime <= 0)
			{
				if (ParentGuildWarsMenu != null)
				{
					ParentGuildWarsMenu.ShowGuildWarsNotAvailableErrorDialog("[GUILD_WARS_JUST_STARTING]");
				}
				break;
			}
			// A registered guild sees time until the war starts; otherwise the countdown is to the
			// setup time, shown as the registration deadline.
			if (guildWarsData.GuildWarsRegistered)
			{
				long diff2 = guildWarsData.GuildWarsStartTime - serverTime;
				HelperFunctions.GetTimeRemainingBreakdown(diff2, out var nDays2, out var nHours2, out var nMins2);
				NextGuildWarsStartLabel.TextId(LocalizationMgr.GetText("[NEXT_GUILD_WAR_STARTS_IN]", nDays2, nHours2, nMins2));
			}
			else
			{
				long diff = guildWarsData.GuildWarsSetupTime - serverTime;
				HelperFunctions.GetTimeRemainingBreakdown(diff, out var nDays, out var nHours, out var nMins);
				NextGuildWarsStartLabel.TextId(LocalizationMgr.GetText("[GUILD_WARS_REGISTRATION_ENDS]", nDays, nHours, nMins));
			}
			yield return waitTime;
		}
	}
}
