/*
 * Runs a multi-question survey one question at a time, records each chosen answer, and submits the
 * results to the server together with a flag for whether it was finished too quickly.
 * InitialiseMenuData fills in defaults, starts the timer, loads background and troop art, shows
 * the first question and reward, and resets the answer slots before animating the menu open. The
 * five Answer buttons feed OnAnswerPress, which advances through QuestionsArray. Finishing the
 * last question or pressing skip builds a payload that SendResults posts behind a loading screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SurveyMenu : GWMenu
{
	public UILabel Question;
	public UISprite ProgressSprite;
	public UISprite[] Pips;
	public UISprite BackgroundSprite;

	public UIWidget BackgroundGroup;
	public UITexture Background;
	public UITexture Troop;
	public UILabel[] Answers;

	public RewardCycleOverridableDisplayItem Reward;

	public class SurveyData : GWMenuData
	{
		public int Id;
		public int Priority;
		public int TroopId;
		public string BackgroundFileBase;
		public Questions[] QuestionsArray;
		public int[] answers;

		public SimpleReward[] reward;

		public class Questions
		{
			public ServerLocalizedString Question;
			public ServerLocalizedString[] Answers;
		}
	}

	/// <summary>
	/// Real time at which the survey opened; SendResults subtracts it to get the time taken.
	/// </summary>
	float startTime = 0;

	#region Overrides

	/// <summary>
	/// Index into QuestionsArray of the question on screen; it also selects the answer slot written
	/// next.
	/// </summary>
	int currentQuestion = 0;
	SurveyData currentSurvey;

	public override void InitialiseMenuData(GWMenuData menuData)
	{
		currentSurvey = menuData as SurveyData;

		// Must run first, because the background path and troop lookup below read the defaults it
		// fills in.
		CheckOptionals();

		startTime = Time.realtimeSinceStartup;

		string backgroundFile = HelperFunctions.GetBackgroundTextureFilePath(currentSurvey.BackgroundFileBase);
		GWTextureManager.Inst.LoadTexture(backgroundFile, null, null, false, false, new Rect(), () =>
		{
			HelperFunctions.SetTextureCutout(new UITexture[] { Background }, Background, backgroundFile, currentSurvey.BackgroundFileBase);
			HelperFunctions.FadeWidget(Background, 0f, 1f, 0.2f);
		}, true);

		GWTroopData troop = GWTroopDataMgr.Inst.GetTroopData(currentSurvey.TroopId);
		if (troop != null)
		{
			Troop.SetTextureName(HelperFunctions.GetTroopTextureFilePath(troop.FileBase), troop.FileBase, false, false, new Rect(), () =>
			{
				Troop.FitInWidget(HelperFunctions.GetTroopTextureFilePath(troop.FileBase), troop.FileBase,
							GWTextureManager_UITextureExtensions.HorizontalAnchor.Left,
							GWTextureManager_UITextureExtensions.VerticalAnchor.Bottom);
			});
		}

		// Each answer label reads the same index from the question's Answers, so every question
		// needs at least as many answers as there are labels.
		for (int j = 0; j < Answers.Length; ++j)
		{
			Answers[j].TextId(currentSurvey.QuestionsArray[currentQuestion].Answers[j].GetLocalisedString(false));
		}

		for (int k = 0; k < Pips.Length; ++k)
		{
			Pips[k].gameObject.SetActive(false);
		}

		Question.TextId(currentSurvey.QuestionsArray[0].Question.GetLocalisedString(false));
		ProgressSprite.fillAmount = 0f;

		Reward.Init(currentSurvey.reward[0]);

		// Every slot starts at -1, so a skipped survey sends -1 for each question not yet
		// answered.
		currentSurvey.answers = new int[currentSurvey.QuestionsArray.Length];
		for (int i = 0; i < currentSurvey.answers.Length; ++i)
		{
			currentSurvey.answers[i] = -1;
		}
		base.InitialiseMenuData(menuData);

		GWGameState.Inst.StartCoroutine(AnimateMenuOpen());
	}

	public float fadeSpeed;
	/// <summary>
	/// Squashes the frame to zero height and makes it transparent, then grows it with an ease-in
	/// while fading it in over three quarters of the duration. After that it fades the inner group
	/// in at fadeSpeed. With the default 0.5 s, the frame fade takes 0.375 s.
	/// </summary>
	protected virtual IEnumerator AnimateMenuOpen(float duration = 0.5f)
	{
		if (BackgroundGroup != null)
			BackgroundGroup.alpha = 0;
		if (BackgroundSprite != null)
			BackgroundSprite.alpha = 0;

		BackgroundSprite.cachedTransform.localScale = new Vector3(1, 0f);
		HelperFunctions.ScaleTransform(BackgroundSprite.cachedTransform, 1f, duration, easetype: iTween.EaseType.easeInExpo);
		yield return HelperFunctions.FadeWidget(BackgroundSprite, BackgroundSprite.alpha, 1f, duration * .75f);
		yield return HelperFunctions.FadeWidget(BackgroundGroup, 0, 1f, fadeSpeed);
		yield return HelperFunctions.WaitQuarterSecond;
	}

    void OnEnable()
    {
    }

	#endregion Overrides
	/// <summary>
	/// Stores answerNum + 1, so recorded answers run from 1 to 5 and never collide with the -1
	/// unanswered marker. Reaching the end of QuestionsArray builds the unskipped payload;
	/// otherwise it shows the next question's text and answers and marks progress for the one just
	/// answered.
	/// </summary>
	void OnAnswerPress(int answerNum)
	{
		currentSurvey.answers[currentQuestion] = answerNum + 1;
		++currentQuestion;
		if (currentQuestion >= currentSurvey.QuestionsArray.Length)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", currentSurvey.Id);
			data.Add("questions", currentSurvey.QuestionsArray);
			data.Add("answers", currentSurvey.answers);
			data.Add("skipped", false);
			StartCoroutine(SendResults(data));
		}
		else
		{
			Question.TextId(currentSurvey.QuestionsArray[currentQuestion].Question.GetLocalisedString(false));
			for (int j = 0; j < Answers.Length; ++j)
			{
				Answers[j].TextId(currentSurvey.QuestionsArray[currentQuestion].Answers[j].GetLocalisedString(false));
			}
			Pips[currentQuestion - 1].gameObject.SetActive(true);
			// Each answer before the last adds 0.5 to the fill, so the bar is full after two
			// answers.
			ProgressSprite.fillAmount += 0.5f;
		}

	}

	/// <summary>
	/// Time is measured from InitialiseMenuData. For example, with a SurveySpeedCap of 10 and 6.2 s
	/// taken, "fast" is true. The menu closes only after the loading-screen action has finished.
	/// </summary>
	public IEnumerator SendResults(Dictionary<string, object> data)
	{
		float timeTaken = Time.realtimeSinceStartup - startTime;

		Debug.Log("Time Taken in Survey: " + timeTaken, null);
		if (timeTaken < GWGameState.Inst.Features.SurveySpeedCap)
		{
			data.Add("fast", true);
		}
		else
		{
			data.Add("fast", false);
		}

		yield return GWMenuSuperSystem.Inst.DoWithLoadingScreen(GWSimpleLoader.LoadAction("submit_survey", data));
		CloseMenu();
	}

	/// <summary>
	/// The payload carries the answers recorded so far, with -1 for the remaining questions.
	/// </summary>
	public void OnSkipPressed()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("id", currentSurvey.Id);
		data.Add("questions", currentSurvey.QuestionsArray);
		data.Add("answers", currentSurvey.answers);
		data.Add("skipped", true);
		StartCoroutine(SendResults(data));
		CloseMenu();
	}

	/// <summary>
	/// A troop id of 0 is treated as unset and replaced with a fixed troop id. A null background
	/// file base becomes "AlchemyLab". Questions without answers get five default text ids, ordered
	/// from [SURVEY_ANSWER_4] down to [SURVEY_ANSWER_0].
	/// </summary>
	void CheckOptionals()
	{
		if (currentSurvey.TroopId == 0)
		{
			currentSurvey.TroopId = 6005;
		}

		if (currentSurvey.BackgroundFileBase == null)
		{
			currentSurvey.BackgroundFileBase = "AlchemyLab";
		}

		for (int i = 0; i < currentSurvey.QuestionsArray.Length; ++i)
		{
			if (currentSurvey.QuestionsArray[i].Answers == null)
			{
				currentSurvey.QuestionsArray[i].Answers = new ServerLocalizedString[] {
													new ServerLocalizedString { en_US = "[SURVEY_ANSWER_4]" },
													new ServerLocalizedString { en_US = "[SURVEY_ANSWER_3]" },
													new ServerLocalizedString { en_US = "[SURVEY_ANSWER_2]" },
													new ServerLocalizedString { en_US = "[SURVEY_ANSWER_1]" },
													new ServerLocalizedString { en_US = "[SURVEY_ANSWER_0]" }
												};
			}
		}
	}
	#region ON_PRESSES

	/// <summary>
	/// Answer1 to Answer5 pass 4 down to 0, so Answer1 records 5 and Answer5 records 1.
	/// </summary>
	public void Answer1()
	{
		OnAnswerPress(4);
	}

	public void Answer2()
	{
		OnAnswerPress(3);
	}

	public void Answer3()
	{
		OnAnswerPress(2);
	}

	public void Answer4()
	{
		OnAnswerPress(1);
	}

	public void Answer5()
	{
		OnAnswerPress(0);
	}

	#endregion ON_PRESSES
}
