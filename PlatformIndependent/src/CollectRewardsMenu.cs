using System.Collections;
using UnityEngine;

/// <summary>
/// Shows PvP rewards after clicking through the winning menu.
/// </summary>
public class CollectRewardsMenu : GWMenu {

	/// <summary>
	/// Texture for the results window (from whoosh)
	/// </summary>
	public UITexture ResultsTexture;
	public UITexture GoldBack;
	public UITexture GemsBack;
	public UITexture SoulsBack;
	public UITexture KeysBack;
	public UITexture GloryBack;

	/// <summary>
	/// Key icon
	/// </summary>
	public UITexture KeyIcon;
	
	/// <summary>
	/// Shield.
	/// </summary>
	public UITexture Shield;

	/// <summary>
	/// Victory/loss counts.
	/// </summary>
	public UILabel VictoryText;
	public UILabel DefeatText;
	
	/// <summary>
	/// Continue/Skip button.
	/// </summary>
	public GWButton ContinueButton;
	
	// totals
	public UISprite IncomeGroup;
	public UILabel TotalSouls;
	public UILabel TotalGems;
	public UILabel TotalGlory;
	public UILabel TotalKeys;
	public UILabel TotalGold;
	
	/// <summary>
	/// Track rewards data.
	/// </summary>
	GWPvPRewardData Data;
	
	/// <summary>
	/// Wether or not to skip to the end values.
	/// </summary>
	bool skipToEnd = false;

	/// <summary>
	/// Current Values to start the count up animations from
	/// </summary>
	private int currentGold = 0;
	private int currentSouls = 0;
	private int currentGems = 0;
	private int currentGlory = 0;
	private int currentKeys = 0;
	
	public void Start() {
		
		// Get data from loader.
		GWCollectRewardsLoader loaded = GWLoaderMgr.Inst.GetLoader(typeof(GWCollectRewardsLoader)) as GWCollectRewardsLoader;
		// Without defence rewards, the flag is set first so that CloseMenu closes at once instead
		// of only skipping.
		if(loaded.DefenseRewards != null) {
			Data = loaded.DefenseRewards;
			Data.SendRewardDataToAnalytics("PvPDefenseRewards", "PVP_DEFENSE_REWARD", "CollectPvPDefenseRewards");
			
			if(Data.Victories > 0) {
				GWTrophyMgr.Inst.AwardTrophyChecked("Defender", true);
			}
			
			// Count up quest updated
			PlatformIndependent.AchievementManager.UpdateAchievementStatic(18, Data.Victories);
		}
		else {
			skipToEnd = true;
			CloseMenu();
			return;
		}
		
		//Set the "continue" button to read "skip"
		ContinueButton.Label.TextId("[SKIP]");
		
		// SetupBackground ends by running CountUpValues as well, after the textures and icons are
		// ready.
		StartCoroutine(SetupBackground());
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent) {
		// Back goes through CloseMenu. The first press skips the animations and a later press
		// closes.
		if (controllerEvent.IsBackButton) {
			CloseMenu();
			return true;
		}
		
		base.OnControllerEvent(controllerEvent);
		return true;
	}
	
	public override void CloseMenu() {
		if (!skipToEnd) {
			// Skip to the end.
			skipToEnd = true;
			return;
		}
		
		base.CloseMenu();
	}
	
	/// <returns>The background.</returns>
	private IEnumerator SetupBackground() {
		// Play sound.
		SoundManager.Inst.PlayByPath("Sounds/FX/LoadWhoosh");
		
		int homeKingdomId = GWGameState.Inst.UserData.HomeKingdomId;
		var homeKingdomData = KingdomDataMgr.Inst.GetKingdomData(homeKingdomId);
		
		GWTextureManager.Entry kingdomBackgroundEntry;
		GWTextureAtlas.Entry atlasEntry;
		// If the kingdom background cannot be found, the cutouts and icons are left out and only
		// the count-up runs.
		if(!GWTextureManager.Inst.GetTextureAndAtlasEntries(HelperFunctions.GetBackgroundTextureFilePath(homeKingdomData.FileBase), homeKingdomData.FileBase, out kingdomBackgroundEntry, out atlasEntry)) {
			yield return CountUpValues();
			yield break;
		}
		
		Rect imageRect = CalculateKingdomBackgroundImageSize(true, atlasEntry);
		
		HelperFunctions.SetTextureCutout(ResultsTexture, HelperFunctions.GetBackgroundTextureFilePath(homeKingdomData.FileBase), 
			homeKingdomData.FileBase, imageRect, kingdomBackgroundEntry, atlasEntry);

		HelperFunctions.SetTextureCutout(GoldBack, HelperFunctions.GetBackgroundTextureFilePath(homeKingdomData.FileBase),
			homeKingdomData.FileBase, imageRect, kingdomBackgroundEntry, atlasEntry);
		
		HelperFunctions.SetTextureCutout(GemsBack, HelperFunctions.GetBackgroundTextureFilePath(homeKingdomData.FileBase),
			homeKingdomData.FileBase, imageRect, kingdomBackgroundEntry, atlasEntry);
		
		HelperFunctions.SetTextureCutout(SoulsBack, HelperFunctions.GetBackgroundTextureFilePath(homeKingdomData.FileBase),
			homeKingdomData.FileBase, imageRect, kingdomBackgroundEntry, atlasEntry);
		
		HelperFunctions.SetTextureCutout(KeysBack, HelperFunctions.GetBackgroundTextureFilePath(homeKingdomData.FileBase),
			homeKingdomData.FileBase, imageRect, kingdomBackgroundEntry, atlasEntry);
		
		HelperFunctions.SetTextureCutout(GloryBack, HelperFunctions.GetBackgroundTextureFilePath(homeKingdomData.FileBase),
			homeKingdomData.FileBase, imageRect, kingdomBackgroundEntry, atlasEntry);

		// Panels start transparent so that AnimateComponentIn can fade them in.
		ResultsTexture.alpha = 0.0f;
		GoldBack.alpha = 0.0f;
		GemsBack.alpha = 0.0f;
		SoulsBack.alpha = 0.0f;
		KeysBack.alpha = 0.0f;
		GloryBack.alpha = 0.0f;
		
		yield return IconTextureHelper.SetPVPPointsImage(Shield);
		yield return IconTextureHelper.SetKeysImage(KeyIcon, RewardKeyType.GoldKeys);

		yield return CountUpValues();
	}
	
	/// <summary>
	/// Starts each animation in order, sets a flag if everything has been shown already (and enables the continue button)
	/// </summary>
	/// <returns>The up values.</returns>
	private IEnumerator CountUpValues() {
		
		// Each step waits only for its own delay, so the count-ups of earlier steps keep running
		// while later ones start.
		yield return StartCoroutine(VictoriesAnimation());
		yield return StartCoroutine(DefeatsAnimation());
		
		// Resource Animations
		yield return StartCoroutine(ResourcesAnimation(GoldBack, TotalGold, currentGold, currentGold + Data.Gold, "Sounds/FX/CollectGold", 0.5f));
		yield return StartCoroutine(ResourcesAnimation(GemsBack, TotalGems, currentGems, currentGems + Data.Gems, string.Empty, 0.5f));
		yield return StartCoroutine(ResourcesAnimation(SoulsBack, TotalSouls, currentSouls, currentSouls + Data.Souls));
		yield return StartCoroutine(ResourcesAnimation(KeysBack, TotalKeys, currentKeys, currentKeys + Data.Keys));
		yield return StartCoroutine(ResourcesAnimation(GloryBack, TotalGlory, currentGlory, currentGlory + Data.Glory));
		
		// Finished playing the win sequence, set the skip button to continue now
		skipToEnd = true;
		ContinueButton.Label.TextId("[CONTINUE]");
	}
	
	/// <summary>
	/// Victories animation.
	/// </summary>
	private IEnumerator VictoriesAnimation() {
		float delay = 0.15f;
		AnimateComponentIn(ResultsTexture, delay, false);
		
		if(Data.Victories > 0) {
			StartCoroutine(CountUpValue(VictoryText, delay, 0, Data.Victories, "+", "Sounds/FX/SoulTravel", 0.25f));
		} else {
			VictoryText.text = "0";
		}
		
		// The wait is counted down by frame time and stops early once a skip is requested.
		while (delay >= 0.0f) {
			if(skipToEnd) {
				break;
			}
			delay -= Time.deltaTime;
			yield return null;
		}		
	}
	
	/// <summary>
	/// Defeats animation.
	/// </summary>
	private IEnumerator DefeatsAnimation() {
		// Defeats
		float delay = 0.3f;
		if(Data.Defeats > 0) {
			StartCoroutine(CountUpValue(DefeatText, delay, 0, Data.Defeats, "+", string.Empty, 0.25f));
		} else {
			DefeatText.text = "0";
		}
		
		while (delay >= 0.0f) {
			if(skipToEnd) {
				break;
			}
			delay -= Time.deltaTime;
			yield return null;
		}
	}
	
	/// <summary>
	/// Scale in the resource background, start the value going from current to target values
	/// </summary>
	/// <param name="Component"></param>
	/// <param name="TextField"></param>
	/// <param name="current"></param>
	/// <param name="target"></param>
	/// <param name="delay"></param>
	private IEnumerator ResourcesAnimation(UITexture Component, UILabel TextField, int current, int target, string sound = "", float delay = 0.1f) {
		AnimateComponentIn(Component, delay, false);
		
		// A zero or negative target shows "0" with no count-up.
		if(target > 0) {
			StartCoroutine(CountUpValue(TextField, delay, current, target, "+", sound, 0.25f));
		} else {
			TextField.text = "0";
		}
		
		while (delay >= 0.0f) {
			if(skipToEnd) {
				break;
			}
			delay -= Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// Coroutine that restarts the count up animations after a short wait.
	/// </summary>
	private IEnumerator UpdateToTierRewards() {
		float duration = 0.5f;

		yield return new WaitForSeconds(duration);
		
		//Need to wait at least one frame for the update call for the UI text folding
		yield return HelperFunctions.waitForEndOfFrame;
		StartCoroutine(CountUpValues());
	}
	
	#region Animation Helpers
	
	/// <summary>
	/// Scales to the specified endScale.
	/// </summary>
	/// <param name="gameObject">Game object to scale</param>
	/// <param name="startScale">Start scale (usually near-zero, I like 0.01)</param>
	/// <param name="endScale">End scale (usually 1)</param>
	/// <param name="duration">Time to easeOut</param>
	/// <param name="delay">Delay before easeOut</param>
	/// <param name="easeType">iTween easetype type.</param>
	private void ScaleTo(GameObject gameObject, float startScale, float endScale, float duration, float delay, iTween.EaseType easeType = iTween.EaseType.easeOutBack) {
		gameObject.transform.localScale = Vector3.one * startScale;
		iTween.ScaleTo(gameObject, iTween.Hash (
			"islocal", true,
			"scale", Vector3.one * endScale,	// local used so I can make things smaller than 1
			"time", duration,
			"easetype", easeType,
			"delay", delay
		));
	}

	/// <summary>
	/// Tweek the widget to animate its apperance. 
	/// </summary>
	/// <param name="widget"></param>
	/// <param name="start"></param>
	/// <param name="end"></param>
	/// <param name="duration"></param>
	/// <param name="delay"></param>
	private void FadeTo(UIWidget widget, float start, float end, float duration, float delay) {
		widget.alpha = start;

		// The fade helper is handed a check on skipToEnd, so a skip can end the fade early.
		HelperFunctions.FadeWidget(widget, start, end, duration, delay, () => { return this.skipToEnd; });
	}
	
	/// <summary>
	/// Coroutine that counts up a label to the final value
	/// </summary>
	/// <returns>The up value.</returns>
	/// <param name="label">Label to count up</param>
	/// <param name="delay">Delay before beginning count up.</param>
	/// <param name="startValue">Start value of the count up.</param>
	/// <param name="endValue">End value of the count up.</param>
	/// <param name="prefix">Prefix to add to the value.</param>
	/// <param name="sound">Sound to play when counting up.</param>
	private IEnumerator CountUpValue(UILabel label, float delay, int startValue, int endValue, string prefix, string sound, float duration) {
		yield return new WaitForSeconds(delay);
		
		// Play sound.
		SoundManager.Inst.PlayByPath(sound);
		
		float progress = 0;
		// Progress is capped at 1 but the loop stops once it reaches duration. With duration 0.25
		// and 0 to 100, the label climbs to about 25 and then the final line sets 100. A skip ends
		// the loop at once.
		while (progress < duration && !skipToEnd) {	// Don't skip to end for this duration amount.
			progress = Mathf.Min(1, Time.deltaTime + progress);
			int curval = startValue + (int)(progress * (endValue - startValue));
			label.TextId(prefix + curval.ToString());
			yield return HelperFunctions.waitForEndOfFrame;
		}
		
		// make it's final value is correct.
		label.TextId(prefix + endValue.ToString());
	}

	/// <summary>
	/// Stores the target values so the next animation has a reference to how high the value should count to.
	/// </summary>
	/// <param name="lastReward">Last reward.</param>
	private void UpdateCurrentRewardValues(GWPvPRewardData lastReward) {
		// The totals kept here become the start values for the next count-up, which runs from
		// current to current plus the new reward.
		currentKeys = lastReward.Keys;
		currentSouls = lastReward.Souls;
		currentGold = lastReward.Gold;
		currentGlory = lastReward.Glory;
		currentGems = lastReward.Gems;
	}
	
	/// <summary>
	/// Determind the dimensions of the side panel element containing the results, keeping it within the region
	/// start defined by the other assets
	/// </summary>
	/// <returns>The kingdom background image size.</returns>
	/// <param name="fitToWidth">If set to <c>true</c> fit to width, else fit to height.</param>
    private Rect CalculateKingdomBackgroundImageSize(bool fitToWidth, GWTextureAtlas.Entry atlasEntry) {
        // For example, a ResultsTexture 400 high at y 0 gives a top of 200 and a bottom of -400, a
        // span of 600. The width runs from the left edge of ResultsTexture to the right edge of
        // GoldBack.
        float backBorderTopDelta = ResultsTexture.height / 2f;
        float x1 = ResultsTexture.transform.localPosition.x - ResultsTexture.width / 2f;
        float x2 = GoldBack.transform.localPosition.x + GoldBack.width / 2f;

        float y1 = ResultsTexture.transform.localPosition.y + backBorderTopDelta;
        float y2 = ResultsTexture.transform.localPosition.y - backBorderTopDelta * 2f;

        float width = x2 - x1;
        float height = y1 - y2;

        // The rectangle is fitted to the atlas entry's aspect ratio, by width when fitToWidth is
        // set.
        var rect = GWTextureManager.FitToAtlasAspectRatio(fitToWidth, atlasEntry, x1, y2, width, height);

        return rect;
    }

	/// <summary>
	/// Handles the fade in and scale in of each rewards area
	/// </summary>
	/// <param name="GroupComponent"></param>
	/// <param name="delay"></param>
	/// <param name="fromRight"></param>
	private void AnimateComponentIn(UITexture GroupComponent, float delay = 0, bool fromRight = true) {
		float duration = 0.3f;
		float fadeAlpha = 0.0f;
		// During a skip, panels appear at once at full alpha.
		if(skipToEnd == true) {
			delay = 0;
			duration = 0;
			fadeAlpha = 1;
		}
		
		FadeTo(GroupComponent, fadeAlpha, 1, duration, delay);
	}
	#endregion
}
