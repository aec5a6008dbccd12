/*
 * Shows the two players of a salty bet match with avatars, names, guilds, levels, platforms,
 * banners and win records, plays an intro animation, then closes itself. InitialiseMenuData takes
 * the result and time left from ResultsData. OnPush fills each player's widgets from SaltyBetMgr,
 * applies the result to each player's record and starts IntroAnimation. The animation slides and
 * fades the player panels in, spawns particle effects for the highlighted side or sides, fades in
 * the results heading and time, holds, and calls CloseMenu. Results are expressed from player 0's
 * point of view.
 */
using UnityEngine;
using System.Collections;
using System;

public class SaltyBetIntroOutroMenu : GWMenu {
	/// <summary>
	/// Menu data carrying the result and the battle time left; timeLeft defaults to zero.
	/// </summary>
	public class ResultsData : GWMenuData
	{
		public SaltyBetMgr.Results DisplayResults;
		public TimeSpan TimeLeftAtEndOfBattle;

		public ResultsData(SaltyBetMgr.Results results, TimeSpan timeLeft = default(TimeSpan))
		{
			DisplayResults = results;
			TimeLeftAtEndOfBattle = timeLeft;
		}
	}

	[System.Serializable]
	public class RecordsHolder
	{
		public UIWidget Parent;
		public UILabel Wins;
		public UILabel Losses;
		public UILabel Draws;
		public UILabel CurrentWinStreak;
		public UILabel LongestWinStreak;
        public UILabel LastResult;

		public void SetRecordsData(SaltyBetMgr.SaltyBetData.SaltyBetRecord SaltyBetRecord) {
			// A null record is replaced with a newly constructed one so the labels still receive
			// values.
			if (SaltyBetRecord == null)
                SaltyBetRecord = new SaltyBetMgr.SaltyBetData.SaltyBetRecord();

            Wins.text = HelperFunctions.LocalizeInt(SaltyBetRecord.Wins);
            Losses.text = HelperFunctions.LocalizeInt(SaltyBetRecord.Losses);
            Draws.text = HelperFunctions.LocalizeInt(SaltyBetRecord.Draws);
            CurrentWinStreak.text = HelperFunctions.LocalizeInt(SaltyBetRecord.CurrentWinStreak);
            LongestWinStreak.text = HelperFunctions.LocalizeInt(SaltyBetRecord.LongestWinStreak);
            LastResult.TextId(SaltyBetRecord.GetLastResultString());
        }
	}

	public UILabel[] PlayerNames;
	public UILabel[] PlayerGuildNames;
	public UILabel[] PlayerLevels;
    public UISprite[] PlayerPlatforms;
    public UITexture[] PlayerBanners;
    public RecordsHolder[] PlayerRecords;

	public UIWidget[] AvatarParentWidgets;
	public GameObject[] AvatarHolderGameObjects;
	public ParticleEffect[] PlayerParticleEffects;
	public UIWidget[] PlayerParticleParentWidgets;

	public UITexture Blocker;
	public Avatar AvatarPrefab;

	public float ScreenOffsetAmount = 1000;

	public UIWidget ResultsHolder;
	public UILabel ResultsHeading;
	public UILabel ResultsTimeRemaining;

	public SaltyBetMgr.Results DisplayResults;

	protected Avatar[] avatars;
	protected TimeSpan timeRemaining;

    public override void InitialiseMenuData(GWMenuData menuData)
    {
        base.InitialiseMenuData(menuData);

        ResultsData args = menuData as ResultsData;
        // Any other menu data type leaves DisplayResults and timeRemaining as they were.
        if (args == null)
            return;

        DisplayResults = args.DisplayResults;
        timeRemaining = args.TimeLeftAtEndOfBattle;
    }

    public override void OnPush()
    {
        // Avatars are created once and reused on later pushes; their count follows
        // AvatarHolderGameObjects.
        if (avatars == null)
        {
            avatars = new Avatar[AvatarHolderGameObjects.Length];
            for (int i = 0; i < avatars.Length; i++)
            {
                avatars[i] = AvatarHolderGameObjects[i].InstantiateChild(AvatarPrefab, null);
            }
        }

        SaltyBetMgr SaltyBetMgr = SaltyBetMgr.Inst;

        GWUserData[] UserDatas = new GWUserData[] {
            SaltyBetMgr.GetUserDataForPlayerIndex(0),
            SaltyBetMgr.GetUserDataForPlayerIndex(1)
        };
        
        var SaltyBetDatas = new SaltyBetMgr.SaltyBetData[2] { SaltyBetMgr.SelectedTeams[0], SaltyBetMgr.SelectedTeams[1] };

        // Index i pairs avatar i with player i's user data, team data and the matching entry of
        // each per-player widget array.
        for (int i = 0; i < avatars.Length; i++)
        {
			var userData = UserDatas[i];

			avatars[i].InitialScale = 2.3f;
			avatars[i].Init(SaltyBetDatas[i].AvatarData);

			PlayerNames[i].TextId(userData.Name);
			PlayerLevels[i].TextId("Level " + HelperFunctions.LocalizeInt(userData.Level));
			// An empty guild name, or "none" in any letter case, shows "-" instead.
			bool hasGuild = !(string.IsNullOrEmpty(userData.GuildName) || userData.GuildName.Equals("none", StringComparison.InvariantCultureIgnoreCase));
			PlayerGuildNames[i].TextId(hasGuild ? userData.GuildName : "-");

            // Missing team data gives an empty platform sprite and looks up banner id 0; the
            // banner is hidden whenever no kingdom data is found.
            string platform = SaltyBetDatas[i] != null ? SaltyBetMgr.GetPlatformSprite(SaltyBetDatas[i].Platform) : string.Empty;
			PlayerPlatforms[i].spriteName = platform;

			KingdomData banner = KingdomDataMgr.Inst.GetKingdomData(SaltyBetDatas[i] != null ? SaltyBetDatas[i].BannerId : 0);
			bool hasData = banner != null;

			PlayerBanners[i].gameObject.SetActive(hasData);
			if(hasData)
				PlayerBanners[i].SetTextureName(string.Format("Graphics/{0}/Banners/Banners.png",GWAssetManager.ASSETS_QUALITY), banner.FileBase);

			SaltyBetMgr.SaltyBetData.SaltyBetRecord SaltyBetRecord = SaltyBetDatas[i].GetSaltyBetRecord();

			// If displaying a loss we need to look at the second player's 
			SaltyBetMgr.Results result = DisplayResults;
			// Win and Loss are swapped for player 1, while NotStarted and Draw apply to both
			// unchanged; e.g. a Loss records a loss for player 0 and a win for player 1.
			if (DisplayResults == SaltyBetMgr.Results.Loss && i == 1)
				result = SaltyBetMgr.Results.Win;
			else if (DisplayResults == SaltyBetMgr.Results.Win && i == 1)
				result = SaltyBetMgr.Results.Loss;
			// The record is updated first and then fetched again for display.
			SaltyBetRecord.UpdateResult(result);
            PlayerRecords[i].SetRecordsData(SaltyBetDatas[i].GetSaltyBetRecord());
        }
        
		SetResultsLabel(UserDatas);
		StartCoroutine(IntroAnimation());
	}

	public IEnumerator IntroAnimation(float initialDuration = 1, float holdDuration = 5, float fadeDuration = 0.5f)
	{
		// Waits for the end of the frame before reading the widgets' resting positions.
		yield return HelperFunctions.waitForEndOfFrame;

		var targetPosArray = new Vector3[AvatarParentWidgets.Length];
		for (int i = 0; i < AvatarParentWidgets.Length; i++) {
			targetPosArray[i] = AvatarParentWidgets[i].transform.localPosition;

			var startPos = targetPosArray[i];
			// Even indices start to the left and odd ones to the right; e.g. a target x of 200
			// with an offset of 1000 starts player 0 at -800 and moves it +1000 over
			// initialDuration.
			startPos.x = startPos.x + (ScreenOffsetAmount * ((i%2==0) ? -1 : 1));

			AvatarParentWidgets[i].transform.localPosition = startPos;
			AvatarParentWidgets[i].alpha = 0;

			AvatarParentWidgets[i].FadeWidget(AvatarParentWidgets[i].alpha, 1, initialDuration);
			AvatarParentWidgets[i].cachedTransform.MoveTransform(targetPosArray[i] - startPos, initialDuration, -1f, iTween.EaseType.easeOutQuad, this);

			// The labels fade in staggered, with delays of 0.2 to 1.0 times fadeDuration, which is
			// 0.1 s to 0.5 s with the defaults.
			PlayerNames[i].FadeWidget(0, 1, fadeDuration, fadeDuration * 0.2f);
			PlayerGuildNames[i].FadeWidget(0, 1, fadeDuration, fadeDuration * 0.4f);
			PlayerLevels[i].FadeWidget(0, 1, fadeDuration, fadeDuration * 0.6f);
			PlayerRecords[i].Parent.FadeWidget(0, 1, fadeDuration, fadeDuration * 0.8f);
			PlayerPlatforms[i].FadeWidget(0, 1, fadeDuration, fadeDuration * 1.0f);
			PlayerBanners[i].FadeWidget(0, 1, fadeDuration, fadeDuration * 1.0f);
		}

		ResultsHolder.alpha = 0;
		ResultsHeading.alpha = 0;
		ResultsTimeRemaining.alpha = 0;
		for (int i = 0; i < PlayerParticleParentWidgets.Length; i++)
		{
			// Player 0's effect plays for NotStarted, Win or Draw, and player 1's for NotStarted,
			// Loss or Draw, so a draw or an unstarted match shows both.
			if (i == 0 && DisplayResults != SaltyBetMgr.Results.NotStarted && DisplayResults != SaltyBetMgr.Results.Win && DisplayResults != SaltyBetMgr.Results.Draw)
				continue;

			if (i == 1 && DisplayResults != SaltyBetMgr.Results.NotStarted && DisplayResults != SaltyBetMgr.Results.Loss && DisplayResults != SaltyBetMgr.Results.Draw)
				continue;

			var effect = ParticleEffect.Create(PlayerParticleEffects[i], PlayerParticleParentWidgets[i].cachedTransform, Blocker, -1);
			// The lifetime covers the whole sequence: 6.5 s with the defaults.
			effect.LifeTime = holdDuration + initialDuration + fadeDuration;
		}

		yield return new WaitForSeconds(initialDuration);

		// These fades run during the hold wait below, so the menu closes holdDuration after they
		// start, about 6 s after the first frame with the defaults.
		ResultsHolder.FadeWidget(ResultsHolder.alpha, 1, initialDuration);
		ResultsHeading.FadeWidget(ResultsHeading.alpha, 1, initialDuration);
		ResultsTimeRemaining.FadeWidget(ResultsTimeRemaining.alpha, 1, initialDuration);

		yield return new WaitForSeconds(holdDuration);

		CloseMenu();
	}

	public void SetResultsLabel(GWUserData[] userDatas) {
		// Shows minutes, seconds and milliseconds, e.g. 1 min 5 s 42 ms gives "01:05:042";
		// TimeSpan.Minutes leaves out whole hours.
		ResultsTimeRemaining.text = string.Format("{0}:{1}:{2}", timeRemaining.Minutes.ToString("D2"), timeRemaining.Seconds.ToString("D2"), timeRemaining.Milliseconds.ToString("D3"));
		
		switch (DisplayResults) {
		case SaltyBetMgr.Results.NotStarted:
                ResultsHeading.TextId(userDatas[0].Name + "\nvs.\n" + userDatas[1].Name);
			break;
		case SaltyBetMgr.Results.Win:
                ResultsHeading.TextId(userDatas[0].Name + "\nWins!");
			break;
		case SaltyBetMgr.Results.Loss:
                // A Loss means player 1 won, so their name is used; any unlisted result leaves the
                // heading unchanged.
                ResultsHeading.TextId(userDatas[1].Name + "\nWins!");
			break;
		case SaltyBetMgr.Results.Draw:
                ResultsHeading.TextId("DRAW!");
			break;
		default:
			break;
		}
	}
}
