/*
 * Runs the screen where the player picks one of two gem-colour mastery cards. SetChoices assigns
 * the two colours and the return flags. SetMasteriesToUser fills six mastery slots with the user's
 * values, tinted circles and icons. ChooseCard accepts only the first pick: it disables both
 * cards, plays the select and fade effects and fades the mastery panels. DoCloseSequence then
 * submits the colour, waits CloseDelay and pops the menu, going on to the unlock screens or back
 * to the map or quest. ColorChoice and choiceSelected work together so that no second pick and no
 * controller input get through while this runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MasteryChoiceMenu : GWMenu
{
	public List<UILabel> MasteryValues = new List<UILabel>();
	public List<UITexture> MasteryIconsBack = new List<UITexture>();
	public List<UITexture> MasteryIcons = new List<UITexture>();
	public float StarAnimationTime;
	public MasteryCard LeftChoice;
	public MasteryCard RightChoice;
	public float ChoiceAnimationTime;
	public UIWidget OuterGroup;
	public UIWidget MasteryGroup;
	public UISprite Effects;
	public float MasteryGroupAnimationDelay;
	public float MasteryGroupAnimationTime;
	public float MasteryGroupOffsetX;
	/// <summary>
	/// Seconds to wait after the choice is submitted and before the menu is popped.
	/// </summary>
	public float CloseDelay = 3.0f;
	public List<ParticleEffect> SelectEffects = new List<ParticleEffect>();
	
	/// <summary>
	/// Passed to ReturnToMapOrQuest so that it knows which screen to return to.
	/// </summary>
	private bool IsQuest;
	/// <summary>
	/// When true, CloseAfterDelay only pops this menu, with no unlock screens and no return to the
	/// map or quest.
	/// </summary>
	private bool IgnoreRewardsScreen;
    /// <summary>
    /// Stays None until a card is chosen. Any other value makes ChooseCard ignore later calls.
    /// </summary>
    private GemColor ColorChoice = GemColor.None;
    /// <summary>
    /// True from the start of DoCloseSequence until the menu has been popped, and it blocks input
    /// through InputBlocked.
    /// </summary>
    private bool choiceSelected;

    public override bool InputBlocked
    {
        get
        {
            return choiceSelected || base.InputBlocked;
        }
    }

	public override void OnEnter()
	{
		base.OnEnter();
		AnimateIn();
	}

	public void SetChoices(GemColor leftColor, GemColor rightColor, bool isQuest, bool ignoreRewardsScreen)
	{
		// Only integer values 0 through 5 pass, so a colour of 6 leaves both cards and both flags
		// unchanged.
		if (!IsGemColorValid(leftColor) || !IsGemColorValid(rightColor))
		{
			return;
		}

        LeftChoice.SetColor(leftColor);
        RightChoice.SetColor(rightColor);
		IsQuest = isQuest;
        IgnoreRewardsScreen = ignoreRewardsScreen;
    }

	private bool IsGemColorValid(GemColor color)
	{
		return (int) color > -1 && (int) color < 6;
	}

	public void SetMasteriesToUser()
	{
		// The loop counts up to integer value 5 and uses each colour's integer value as a list
		// index. The three lists therefore need entries for indices up to 5, in the same order as
		// the enum.
		for (GemColor currentGemColor = GemColor.Blue; (int)currentGemColor < 6; currentGemColor++)
		{
			// The loop variable is shared across iterations. These per-iteration copies let each
			// load callback below tint its own slot with its own colour.
			GemColor thisGemColor = currentGemColor;
            int colorAsInt = (int)currentGemColor;
			MasteryValues[colorAsInt].TextId(GWGameState.Inst.UserData.GetGemMastery(thisGemColor).ToString());
			// The tint is applied in the load callback, so it is set once the circle texture has
			// arrived.
			MasteryIconsBack[colorAsInt].SetTextureName(string.Format("Graphics/{0}/MasteryCards.png", GWAssetManager.ASSETS_QUALITY), "spell_mastery_circle_big", false, true, default(Rect), () =>
			{
				switch (thisGemColor)
				{
					case GemColor.Blue:
						MasteryIconsBack[colorAsInt].color = new Color(0.07f, 0.05f, 0.48f, 1f);
						break;
					case GemColor.Green:
                        MasteryIconsBack[colorAsInt].color = new Color(0.05f, 0.46f, 0.22f, 1f);
                        break;
					case GemColor.Red:
                        MasteryIconsBack[colorAsInt].color = new Color(0.48f, 0.05f, 0.08f, 1f);
                        break;
					case GemColor.Yellow:
                        MasteryIconsBack[colorAsInt].color = new Color(0.68f, 0.64f, 0.15f, 1f);
                        break;
					case GemColor.Purple:
                        MasteryIconsBack[colorAsInt].color = new Color(0.42f, 0.05f, 0.46f, 1f);
                        break;
					case GemColor.Brown:
                        MasteryIconsBack[colorAsInt].color = new Color(0.42f, 0.24f, 0.11f, 1f);
                        break;
				}
			}, false);
			// The icon name is built from the index: colour value 3 gives "icon_sm_03".
			GWGameState.Inst.StartCoroutine(IconTextureHelper.SetSimpleImage(MasteryIcons[colorAsInt], "icon_sm_0" + colorAsInt, "MasteryCards"));
        }
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // The back button is swallowed, and so is everything while nothing is selected or input is
        // blocked. Once ChooseCard clears SelectedElement, no further events get through.
        if (controllerEvent.IsBackButton || (UnityEngine.Object)SelectedElement == (UnityEngine.Object)null || InputBlocked)
        {
            return true;
        }

        // The help page opens, but the event still goes on to the base handler.
        if (controllerEvent.IsPressedEvent && controllerEvent.Button == GameController.Buttons.LeftStickClick)
        {
            ShowHelp();
        }

        return base.OnControllerEvent(controllerEvent);
    }

    public void AnimateIn()
	{
		SoundManager.Inst.PlayByPath("Sounds/FX/LoadWhoosh");
	}

	public void AnimateChoices()
	{
		// Both cards grow from zero scale, and the right card starts 0.1 seconds after the left.
		LeftChoice.transform.localScale = Vector3.zero;
		iTween.ScaleTo(LeftChoice.gameObject, iTween.Hash("scale", Vector3.one, "time", ChoiceAnimationTime, "easetype", iTween.EaseType.easeOutBack));
		RightChoice.transform.localScale = Vector3.zero;
		iTween.ScaleTo(RightChoice.gameObject, iTween.Hash("delay", 0.1f, "scale", Vector3.one, "time", ChoiceAnimationTime, "easetype", iTween.EaseType.easeOutBack));
	}

	public void AnimateMasteries()
	{
		// The group is moved MasteryGroupOffsetX to the side and then tweened back to where it
		// was. For example, with the group at x 0 and an offset of 200, it starts at 200 and
		// slides to 0.
		Vector3 localPosition = MasteryGroup.transform.localPosition;
		Vector3 startPosition = localPosition;
		startPosition.x += MasteryGroupOffsetX;
		MasteryGroup.transform.localPosition = startPosition;
		iTween.MoveTo(MasteryGroup.gameObject, iTween.Hash("delay", MasteryGroupAnimationDelay, "islocal", true, "position", localPosition, "time", MasteryGroupAnimationTime, "easetype", iTween.EaseType.linear));
	}

	public void ChooseCard(MasteryCard card)
	{
		if (ColorChoice != GemColor.None || InputBlocked)
        {
            return;
		}

		SelectedElement = null;
		ColorChoice = card.GetColor();
		LeftChoice.Disabled = true;
		RightChoice.Disabled = true;
		// The colour's integer value indexes SelectEffects, so that list needs an entry for each
		// colour that can be chosen.
		int colorInt = (int)ColorChoice;
		if (card == LeftChoice)
		{
			LeftChoice.PlaySelected();
			RightChoice.PlayFade();
			ParticleEffect.Create(SelectEffects[colorInt], LeftChoice.ManaIcon.transform, LeftChoice.ManaIcon, 150);
		}
		else
		{
			RightChoice.PlaySelected();
			LeftChoice.PlayFade();
			ParticleEffect.Create(SelectEffects[colorInt], RightChoice.ManaIcon.transform, RightChoice.ManaIcon, 150);
		}
		FadeMasteries();
		SoundManager.Inst.PlayByPath("Sounds/FX/SelectMastery");
		card.PlayPulse();
		// The chosen card pulses now and fades 0.4 seconds later.
		StartCoroutine(GWMaster.CallAfterDelay(card.PlayFade, 0.4f));
		StartCoroutine(DoCloseSequence());
	}

	private void FadeMasteries()
	{
		// Both groups fade from their current alpha down to 0.
		MasteryGroup.FadeWidget(MasteryGroup.alpha, 0f, 0.3f);
		OuterGroup.FadeWidget(OuterGroup.alpha, 0f, 0.3f, 0.2f);
	}

	private IEnumerator DoCloseSequence()
	{
        // This is set before the request, so input stays blocked while waiting for the server as
        // well as during the close delay.
        choiceSelected = true;
		// Waits for the request to finish before the post flag is set and the close delay begins.
		yield return GWSubmitLevelupLoader.DoRequest((int)ColorChoice);
		GWFacebook.MakeFBPostAvailable_ReachedCurrentLevel();
		yield return StartCoroutine(CloseAfterDelay());
        choiceSelected = false;
	}

	private IEnumerator CloseAfterDelay()
	{
		yield return new WaitForSeconds(CloseDelay);
		// The menu is popped first, and the next screen is decided afterwards.
		GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopActiveMenu(true);
		bool returnToMapOrQuest = !IgnoreRewardsScreen;
		if (returnToMapOrQuest)
		{
			Stack<UnlockData> unlocks = GWGameState.Inst.UnlockData;
			// The unlock screens are shown only if the stack is non-empty, its top is not null and
			// ShowAllUnlocks returns true. Their final callback performs the return to the map or
			// quest, so the direct return below is skipped. If ShowAllUnlocks returns false, the
			// direct return still happens.
			if (unlocks != null && unlocks.Count > 0 && unlocks.Peek() != null && GWMenuSuperSystem.Inst.ShowAllUnlocks(null, false, false, null, () => GWMenuSuperSystem.Inst.ReturnToMapOrQuest(IsQuest)))
			{
				returnToMapOrQuest = false;
			}
		}

        if (returnToMapOrQuest)
        {
            GWMenuSuperSystem.Inst.ReturnToMapOrQuest(IsQuest);
        }
	}

	public void ShowHelp()
	{
		GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink("hero_masteries"));
	}
}
